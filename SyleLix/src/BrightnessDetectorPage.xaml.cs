/*
 * WPF page that stores the main window passed to its constructor and hands its text-input preview
 * events to a shared utility handler.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace SyleLix
{
    /// <summary>
    /// BrightnessDetectorPage
    /// </summary>
    public partial class BrightnessDetectorPage : Page
    {
        private readonly MainWindow MyWindow;

        public BrightnessDetectorPage(MainWindow _MyWindow)
        {
            MyWindow = _MyWindow;
            InitializeComponent();
        }

        private void Txt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Passes sender and event unchanged, so any filtering or marking as handled comes from
            // Utility.TxtDataInput.
            Utility.TxtDataInput(sender, e);
        }
    }
}
