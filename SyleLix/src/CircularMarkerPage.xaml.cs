/*
 * Code-behind for the circular-marker page, letting the user measure the marker diameter with the
 * mouse. The mouse button is disabled while capture runs. A click toggles circle mode, and the
 * mouse-up callback sets the diameter slider.
 */
using System.Windows;
using System.Windows.Controls;


namespace SyleLix
{
    /// <summary>
    /// Interaction logic for CircularMarkerPage.xaml
    /// </summary>
    public partial class CircularMarkerPage : Page
    {
        private readonly MainWindow MyWindow;

        public CircularMarkerPage(MainWindow _MyWindow)
        {
            MyWindow = _MyWindow;
            InitializeComponent();
            MyWindow.CaptureStartStop += MyWindow_CaptureStartStop;
        }

        private void MyWindow_CaptureStartStop(object sender, bool e)
        {
            // The button is disabled whenever the event reports true and enabled when it reports
            // false.
            BtnGetByMouse.IsEnabled = !e;
        }

        /// <summary>
        /// A second click while circle mode is active cancels it by passing null callbacks. A new
        /// measurement starts only if no other mouse function is active and capture is stopped.
        /// </summary>
        private void BtnGetByMouse_Click(object sender, RoutedEventArgs e)
        {
            if (MouseFunctions.MouseFunctionActivated == MouseFunctions.Circle)
            {
                BtnGetByMouse.Content = "By Mouse";
                MouseFunctions.CircleFunction(null, null);
                return;
            }
            if (MouseFunctions.MouseFunctionActivated != MouseFunctions.None)
                return;
            if (MyWindow.CaptureIsStart)
                return;
            BtnGetByMouse.Content = "Get";
            MouseFunctions.CircleFunction(new MouseFunctions.GetRectangleDMouseUp(_GetCircle),
                new MouseFunctions.DMouseMove(MouseFunctions.GetCircleMouseMove));
            MyWindow.RestoreOriginal();
        }

        private bool _GetCircle(int _X, int _Y, int _W, int _H)
        {
            var _Len = MouseFunctions.GetSquareLen(_W, _H);
            // The length is doubled, so a measured length of 40 sets the diameter slider to 80.
            MyWindow.MyCircularMarkerDetection.SliderSampleCM.SliderValue.Value = _Len * 2;
            BtnGetByMouse.Content = "Mouse";
            return true;
        }
    }
}
