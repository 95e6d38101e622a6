using System.Windows;
using System.Windows.Controls;

namespace SyleLix
{
    /// <summary>
    /// Interaction logic for SquarePage.xaml
    /// </summary>
    public partial class SquarePage : Page
    {
        private readonly MainWindow MyWindow;

        public SquarePage(MainWindow _MyWindow)
        {
            MyWindow = _MyWindow;
            InitializeComponent();
            MyWindow.CaptureStartStop += MyWindow_CaptureStartStop;
        }

        /// <summary>
        /// Picking by mouse works on a still image, so the button is off while capture runs.
        /// </summary>
        private void MyWindow_CaptureStartStop(object sender, bool e)
        {
            BtnGetByMouse.IsEnabled = !e;
        }

        private void BtnGetByMouse_Click(object sender, RoutedEventArgs e)
        {
            // A second click while the rectangle pick is active cancels it.
            if (MouseFunctions.MouseFunctionActivated == MouseFunctions.GETRECTANGLE + 100)
            {
                BtnGetByMouse.Content = "By Mouse";
                MouseFunctions.RectangleFunction(null, null);
                return;
            }
            if (MouseFunctions.MouseFunctionActivated != MouseFunctions.None || MyWindow.CaptureIsStart) return;
            BtnGetByMouse.Content = "Get";
            MouseFunctions.RectangleFunction(_GetRect, MouseFunctions.GetRectangleMouseMove);
            MyWindow.RestoreOriginal();
        }

        /// <summary>
        /// The dragged rectangle gives the square size; a drag up or left gives negative sizes,
        /// so their absolute values are used.
        /// </summary>
        private bool _GetRect(int _X, int _Y, int _W, int _H)
        {
            MyWindow.MySquareDetection.SliderSquareWidth.SliderValue.Value = System.Math.Abs(_W);
            MyWindow.MySquareDetection.SliderSquareHeight.SliderValue.Value = System.Math.Abs(_H);
            BtnGetByMouse.Content = "By Mouse";
            return true;
        }
    }
}
