/*
 * Code-behind for the marker type 1 page. It keeps the mouse-pick button disabled while capture
 * runs, and it toggles a circle-drawing mouse mode. When the user finishes a circle, the measured
 * size is turned into a diameter and written into the detection tab's sample slider.
 */
using System.Windows;
using System.Windows.Controls;



namespace SyleLix
{
    /// <summary>
    /// Interaction logic for MarkerType1Page.xaml
    /// </summary>
    public partial class MarkerType1Page : Page
    {
        private readonly MainWindow MyWindow;
        public MarkerType1Page(MainWindow _MyWindow)
        {
            MyWindow = _MyWindow;
            InitializeComponent();
            
            MyWindow.CaptureStartStop += MyWindow_CaptureStartStop;
        }


        private void MyWindow_CaptureStartStop(object sender, bool e)
            {
            BtnGetByMouse.IsEnabled = !e;
            }

        private void BtnGetByMouse_Click(object sender, RoutedEventArgs e)
        {
         
            // A click while circle mode is active cancels it by passing null callbacks.
            if (MouseFunctions.MouseFunctionActivated == MouseFunctions.Circle)
                {
                BtnGetByMouse.Content = "By Mouse";
                MouseFunctions.CircleFunction(null, null);
                }
            else
                {
                // The button does nothing if another mouse function is active or a capture is
                // running.
                if (MouseFunctions.MouseFunctionActivated != MouseFunctions.None || MyWindow.CaptureIsStart) return;
                BtnGetByMouse.Content = "Get";
                MouseFunctions.CircleFunction(_GetCircle, MouseFunctions.GetCircleMouseMove);
                MyWindow.RestoreOriginal();
                }

        }

        private bool _GetCircle(int _X, int _Y, int _W, int _H)
        {
         // The slider receives twice this length; for example, a length of 25 sets a diameter of
         // 50.
         int _Len=MouseFunctions.GetSquareLen(_W, _H);
         MyWindow.MyMarkerType1Detection.SliderSampleMarker.SliderValue.Value =_Len * 2;
         BtnGetByMouse.Content = "Mouse";
        return true;
        }

      }
}
