/*
 * Code-behind for the gap cross-section page: it builds the page's controls and sends typed
 * text-box input through Utility.TxtDataInput.
 */
using System.Windows.Controls;

namespace SyleLix
{
    /// <summary>
    /// Interaction logic for GapCrossSectionPage.xaml
    /// </summary>
    public partial class GapCrossSectionPage : Page
    {
        public GapCrossSectionPage(MainWindow _MyWindow)
        {
            InitializeComponent();
        }

        private void Txt_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            Utility.TxtDataInput(sender, e);
        }
    }
}
