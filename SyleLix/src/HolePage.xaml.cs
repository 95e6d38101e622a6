using System.Windows;
using System.Windows.Controls;

namespace SyleLix
{
    /// <summary>
    /// Interaction logic for HolePage.xaml
    /// </summary>
    public partial class HolePage : Page
    {
        private readonly MainWindow MyWindow;

        public HolePage(MainWindow _MyWindow)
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
            // A second click while the circle pick is active cancels it.
            if (MouseFunctions.MouseFunctionActivated == MouseFunctions.GETCIRCLE + 100)
            {
                BtnGetByMouse.Content = "By Mouse";
                MouseFunctions.CircleFunction(null, null);
                return;
            }
            if (MouseFunctions.MouseFunctionActivated != MouseFunctions.None || MyWindow.CaptureIsStart) return;
            BtnGetByMouse.Content = "Get";
            MouseFunctions.CircleFunction(_GetCircle, MouseFunctions.GetCircleMouseMove);
            MyWindow.RestoreOriginal();
        }

        /// <summary>
        /// The drag length is the radius, so the diameter slider gets twice it.
        /// </summary>
        private bool _GetCircle(int _X, int _Y, int _W, int _H)
        {
            MyWindow.MyHoleDetection.SliderHoleDiameter.SliderValue.Value = MouseFunctions.GetSquareLen(_W, _H) * 2;
            BtnGetByMouse.Content = "By Mouse";
            return true;
        }
    }
}
