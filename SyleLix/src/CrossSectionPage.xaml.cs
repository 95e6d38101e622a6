/*
 * Code-behind for the cross-section page; its text boxes send preview text input through
 * Utility.TxtDataInput.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace SyleLix
{
    /// <summary>
    /// Interaction logic for CrossSectionPage.xaml
    /// </summary>
    public partial class CrossSectionPage : Page
    {
        private readonly MainWindow MyWindow;

        public CrossSectionPage(MainWindow _MyWindow)
        {
            MyWindow = _MyWindow;
            InitializeComponent();
        }

        /// <summary>
        /// Shared handler: every input decision is left to Utility.TxtDataInput.
        /// </summary>
        private void Txt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Utility.TxtDataInput(sender, e);
        }
    }
}
