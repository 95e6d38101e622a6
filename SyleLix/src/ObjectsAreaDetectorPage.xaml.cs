/*
 * Code-behind for a WPF page that flips the object area detector's PixelMM flag from a button and
 * passes typed text in its boxes through the shared input check.
 */
using System.Windows;
using System.Windows.Controls;
using Emgu.CV.Structure;
using NorreVo;


namespace SyleLix
{
    public partial class ObjectsAreaDetectorPage : Page
    {
        private readonly MainWindow MyWindow;
        public ObjectsAreaDetectorPage(MainWindow _MyWindow)
        {
            this.MyWindow = _MyWindow;

            this.InitializeComponent();
        }

        private void BtnPixelMM_Click(object sender, RoutedEventArgs e)
        {
            MyWindow.MyObjectsAreaDetector.PixelMM = !MyWindow.MyObjectsAreaDetector.PixelMM;

            // The caption shows the unit now in force: "mm" when PixelMM is true, "Pixel"
            // otherwise.
            if (MyWindow.MyObjectsAreaDetector.PixelMM) BtnPixelMM.Content = "mm";
            else BtnPixelMM.Content = "Pixel";
        }

        private void Txt_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            Utility.TxtDataInput(sender, e);
        }
    }
}
