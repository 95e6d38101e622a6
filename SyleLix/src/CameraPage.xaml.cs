/*
 * Code-behind for the camera page, which locks its resolution selector and settings button while
 * capture runs, reacting to the main window's capture start/stop event. A resolution change is
 * applied through the window's camera settings with the frame handler detached for the duration. A
 * new vision director can be built and initialised; on an initialisation error the application
 * window is closed.
 */
using PxVisionDirector;
using System.Windows;
using System.Windows.Controls;

namespace SyleLix
{
    /// <summary>
    /// Interaction logic for CameraPage.xaml
    /// </summary>
    public partial class CameraPage : Page
    {

        private readonly MainWindow MyWindow;

        public CameraPage(MainWindow _MyWindow)
        {
            MyWindow = _MyWindow;
            InitializeComponent();
            // Subscribed once per page instance; the flag passed by the window is true while
            // capture is running.
            MyWindow.CaptureStartStop += MyWindow_CaptureStartStop;
        }

        // CAPTURE START
        private void MyWindow_CaptureStartStop(object sender, bool e)
        {
            ComboResolution.IsEnabled = !e;
            BtnCameraSet.IsEnabled = !e;
        }

        //COMBO BOX RESOLUTION
        internal void ComboResolution_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The grab handler is detached before the resolution is applied and reattached
            // afterwards, so MyWindow.CaptureFrame is not attached while SetResolution runs.
            MyWindow.MyVisionDirector.MyPxCamera.ImageGrabbed -= MyWindow.CaptureFrame;
            // Reads AddedItems[0] without a check, so it relies on the event carrying the newly
            // selected entry.
            MyWindow.MyCameraSettings.SetResolution(e.AddedItems[0].ToString());
            MyWindow.MyVisionDirector.MyPxCamera.ImageGrabbed += MyWindow.CaptureFrame;
        }

        //BUTTON SETTINGS
        private void BtnCameraSet_Click(object sender, RoutedEventArgs e)
        {
            // START FORM CAMERA
            NoCameraFound _MyCameras = new NoCameraFound(MyWindow);
            _MyCameras.ShowDialog();

        }

        // SET NEW CAMERA
        internal void _SetNewCamera()
        {

            // SET NEW PXVISION
            {
                // The old director reference is dropped before the replacement is created and
                // initialised.
                MyWindow.MyVisionDirector = null;
                MyWindow.MyVisionDirector = new PxDirector();
                NorreVo.PxCore.PxVisionError _Error = MyWindow.MyVisionDirector.InitPxVision();

                if (_Error != NorreVo.PxCore.PxVisionError.VisionNoError)
                {
                    string _Message = "PX VISION ERROR";
                    _Message = _Message + "\n" + _Error.ToString();
                    // Any code other than VisionNoError is reported with its enum name on a second
                    // line, then the main window is closed instead of continuing with an
                    // uninitialised director.
                    MessageBox.Show(_Message, "SYLELIX", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Yes, MessageBoxOptions.ServiceNotification);
                    MyWindow.Close();
                }
                else MyWindow.SetCls();


            }
        }
    }
}
