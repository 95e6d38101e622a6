/*
 * Code-behind for a page whose controls feed the main window's objects color detector. The HSV and
 * RGB slider sets are built on demand. After each build the detector's ShowData runs, and then its
 * matching event hookup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyleLix {
    public partial class ObjectsColorDetectorPage : Page {
        private readonly MainWindow MyWindow;
        // Hsv and Rgb sliders
        internal HsvColors HsvColors;
        internal RgbColors RgbColors;

        public ObjectsColorDetectorPage(MainWindow _MyWindow) {
            MyWindow = _MyWindow;
            InitializeComponent();
        }
        private void BtnPixelMM_Click(object sender, RoutedEventArgs e) {
            // Flips the detector's PixelMM flag, then labels the button from the new value: true
            // shows "mm", false shows "Pixel".
            MyWindow.MyObjectsColorDetector.PixelMM = !MyWindow.MyObjectsColorDetector.PixelMM;
            if (MyWindow.MyObjectsColorDetector.PixelMM) BtnPixelMM.Content = "mm";
            else BtnPixelMM.Content = "Pixel";
        }


        /// <summary>
        /// Each call replaces HsvColors with a new set over the H, S and V grids. SetRgbSliders
        /// keeps the same order: build, ShowData, then enable events.
        /// </summary>
        internal void SetHsvSliders() {
            HsvColors = new HsvColors(GridH, GridS, GridV, GridHresult, true);
            MyWindow.MyObjectsColorDetector.ShowData();
            MyWindow.MyObjectsColorDetector.EnableHSVEventDataChanged();
        }

        private void Txt_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            Utility.TxtDataInput(sender, e);
        }

        internal void SetRgbSliders() {
            RgbColors = new RgbColors(GridR, GridG, GridB, GridRGBresult, true);
            MyWindow.MyObjectsColorDetector.ShowData();
            MyWindow.MyObjectsColorDetector.EnableRGBEventDataChanged();
        }
    }
}
