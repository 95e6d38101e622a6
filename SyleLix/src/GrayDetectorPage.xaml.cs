using System.Windows.Controls;
using System.Windows.Input;

namespace SyleLix
{
    /// <summary>
    /// GrayDetectorPage: the controls GrayDetector drives; it only filters the typed numbers.
    /// </summary>
    public partial class GrayDetectorPage : Page
    {
        private readonly MainWindow MyWindow;

        public GrayDetectorPage(MainWindow _MyWindow)
        {
            MyWindow = _MyWindow;
            InitializeComponent();
        }

        /// <summary>
        /// Shared by the four parameter boxes.
        /// </summary>
        private void Txt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Utility.TxtDataInput(sender, e);
        }
    }
}
