using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyleLix
{
    /// <summary>
    /// The program's common look, put into the application resources before the main window
    /// builds its controls: every button shows the hand cursor.
    /// </summary>
    public class PxVisionStyle
    {
        public PxVisionStyle()
        {
            if (Application.Current == null) return;
            Style _Button = new Style(typeof(Button));
            _Button.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Hand));
            Application.Current.Resources[typeof(Button)] = _Button;
        }
    }
}
