/*
 * Page with three buttons that change state kept on Utility: two flip the deviation and pixel/mm
 * display flags, and the third resets Utility's internal data.
 */
using System.Windows;
using System.Windows.Controls;

namespace SyleLix
{
    public partial class AcqValuesPage : Page
    {
        private readonly MainWindow MyWindow;
        public AcqValuesPage(MainWindow _MyWindow)
        {
            MyWindow = _MyWindow;
            InitializeComponent();
        }

        private void BtnShowDeviation_Click(object sender, RoutedEventArgs e)
        {
            // Each click inverts the current value, so a second click restores the previous
            // display.
            Utility.ShowDeviation = !Utility.ShowDeviation;
        }

        private void BtnMmPixel_Click(object sender, RoutedEventArgs e)
        {
            Utility.PixelMm = !Utility.PixelMm;
        }

        private void BtnResetDataCircle_Click(object sender, RoutedEventArgs e)
        {
            Utility.ResetInternalData();
        }
    }
}
