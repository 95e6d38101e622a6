/*
 * Code-behind for a WPF page: the constructor builds the page's XAML content, and typed text in
 * its boxes is passed to Utility.TxtDataInput before it is accepted.
 */
namespace SyleLix
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ImageDraw;
    using NorreVo;

    /// <summary>
    /// Interaction logic for ProbeAnglePage.xaml
    /// </summary>
    public partial class ProbeAnglePage : Page
    {
        public ProbeAnglePage(MainWindow _MyWindow)
        {
            InitializeComponent();
        }

        private void Txt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Utility.TxtDataInput(sender, e);
        }
    }
}
