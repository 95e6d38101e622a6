/*
 * Drives a live circle-detection test. It binds six sliders and a default/exit button strip on the
 * circles page to the shared circle detection settings, and when activated gives the main window a
 * per-frame callback plus region, border and drawing delegates. Each captured frame goes through
 * _GetFrames, which runs the detector, draws the circles and the camera region on a BGR copy,
 * posts a count and timing line to the page and shows the image. Setting Activate to false stops
 * capture and unhooks events, and the default button resets the settings with events paused. The
 * constructor reads MyWindow.MyGenericCirclesPage, so that page must already exist.
 */
using System;
using System.Drawing;
using NorreVo;

namespace SyleLix
{
    public class GenericCirclesDetection
    {
        private SliderSetting _SliderDp;
        private SliderSetting _SliderMinDist;
        private SliderSetting _SliderMinRadius;
        private SliderSetting _SliderMaxRadius;
        private SliderSetting _SliderParam1;
        private SliderSetting _SliderParam2;
        private StandardButtons _BtnDef;

        private readonly MainWindow MyWindow;

        /// <summary>
        /// Resolved on every access through the vision director, so sliders, region, border and
        /// frames all act on whatever detection object the core holds at that moment.
        /// </summary>
        private PxGenericCirclesDetection MyPxGenericCirclesDetection => MyWindow.MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection;

        /// <summary>
        /// Assigned only in multi-frame mode, where it takes the window's shared capture before the
        /// detector reads it.
        /// </summary>
        private Emgu.CV.Mat _FrameCapture;
        /// <summary>
        /// Frame counter for the status line; reset to zero by the capture start/stop handler while
        /// that handler is subscribed.
        /// </summary>
        private int _TotalAcq = 0;

        public GenericCirclesDetection(MainWindow _MyWindow)
        {
            MyWindow = _MyWindow;
            _FrameCapture = new Emgu.CV.Mat();
            _SetSlider();
            _SetDefaultBtn();
        }

        /// <summary>
        /// Subscribed only between _EnableEvents and _DisableEvents, so the count and Utility's
        /// internal data restart on each capture start or stop during an active test.
        /// </summary>
        private void MyWindow_CaptureStartStop(object sender, bool e)
        {
            _TotalAcq = 0;
            Utility.ResetInternalData();
        }

        private GenericCirclesPage MyPage => MyWindow.MyGenericCirclesPage;

        private bool _Activate = false;
        internal bool Activate
        {
            get { return _Activate; }
            // Stopping runs before events are unhooked; starting first registers the frame
            // callback with the window, then pushes parameters and subscribes events, then
            // installs the delegates. The backing field is updated last on either path.
            set
            {
                if (!value)
                {
                    MyWindow.StopAll(true);
                    _DisableEvents();
                }
                else
                {
                    MyWindow.StartAll(StartGenericCirclesTest, MyWindow.GenericCirclesTab);
                    _SetParamatersValues();
                    MyWindow.AllFilters = true;
                    MyWindow.EnableSliderGenericCircles(false);
                    // From here the main window calls back into this instance to draw, read and
                    // store the camera region and border, replacing the delegates any other test
                    // installed.
                    MyWindow.MyDrawCameraRegion = new MainWindow.DrawCameraRegionD(DrawCameraRegion);
                    MyWindow.SetCameraRegion = new MainWindow.SetCameraRegionD(SetCameraRegion);
                    MyWindow.SetBorder = new MainWindow.SetBorderD(SetBorder);
                }
                _Activate = value;
            }
        }

        private void _Exit()
        {
            Activate = false;
        }

        private void _Default()
        {
            SetDefaultGenericCircles();
        }


        private void _SetDefaultBtn()
        {
            // Exit and default handlers are wrapped as delegates so the shared button strip in
            // BtnDefGrid can call back into this test.
            _BtnDef = new StandardButtons(
                MyWindow, MyPage.BtnDefGrid,
                new StandardButtons.ButtonExtiD(_Exit),
                new StandardButtons.ButtonDefaultD(_Default));
        }

        private void _SetSlider()
        {
            // Each slider ties one grid on the page to a named circle-detection setting with a
            // label and numeric values, for example Dp with 0.1 and 5 or Min Radius with 0 and
            // 3000; MyPage must be non-null when this runs.
            _SliderDp = new SliderSetting(MyWindow, MyPxGenericCirclesDetection, MyPage.GridDp,
                "CirclesDp", "Dp", 0.1, 5, 0, 1);
            _SliderMinDist = new SliderSetting(MyWindow, MyPxGenericCirclesDetection, MyPage.GridMinDist,
                "CirclesMinDistance", "Min Dist", 1, 1000, 0, 0);
            _SliderParam1 = new SliderSetting(MyWindow, MyPxGenericCirclesDetection, MyPage.GridParam1,
                "CirclesParam1", "Param 1", 1, 500, 0, 0);
            _SliderParam2 = new SliderSetting(MyWindow, MyPxGenericCirclesDetection, MyPage.GridParam2,
                "CirclesParam2", "Param 2", 1, 500, 0, 0);
            _SliderMinRadius = new SliderSetting(MyWindow, MyPxGenericCirclesDetection, MyPage.GridMinRadius,
                "CirclesMinRadius", "Min Radius", 0, 3000, 1, 0);
            _SliderMaxRadius = new SliderSetting(MyWindow, MyPxGenericCirclesDetection, MyPage.GridMaxRadius,
                "CirclesMaxRadius", "Max Radius", 0, 3000, 1, 0);
        }

        private bool SetBorder()
        {
            bool status;
            PxBorder myPxBorder;
            // On failure false is returned and the detection keeps its previous border; only a
            // successful read replaces it.
            status = MyWindow.MyBorderManager.PutBorder(out myPxBorder);
            if (!status) return false;
            MyPxGenericCirclesDetection.Border = myPxBorder;
            return true;
        }

        private bool SetCameraRegion()
        {
            bool _Result;
            Rectangle _CameraRegion;
            // As with the border, a failed read leaves the stored camera region unchanged.
            _Result = MyWindow.MyRegionManager.PutRegion(out _CameraRegion);
            if (!_Result) return false;
            MyPxGenericCirclesDetection.CameraRegion = _CameraRegion;
            return true;
        }

        private void DrawCameraRegion()
        {
            MyWindow.MyRegionManager.DrawCameraRegion(MyPxGenericCirclesDetection.CameraRegion);
        }

        private void _DisableEvents()
        {
            MyWindow.DisableEvents();
            // Paired with the += in _EnableEvents, so a disable then enable cycle leaves the same
            // number of subscriptions.
            MyWindow.CaptureStartStop -= MyWindow_CaptureStartStop;
        }

        private void _EnableEvents()
        {
            MyWindow.EnableEvents();
            MyWindow.CaptureStartStop += MyWindow_CaptureStartStop;
        }


        // Generic Circles functions
        internal void StartGenericCirclesTest()
        {
            // Registers _GetFrames as the per-frame capture callback through Utility.
            Utility.StartTest(new MainWindow.CaptureVideoFrameD(_GetFrames));
        }

        private void _GetFrames()
        {
            // Any exception in detection, drawing or display is swallowed, so _GetFrames returns
            // and that frame is not shown.
            try
            {

                PxGenericCircles[] Frame;
                string _Time, _FpsS;
                Emgu.CV.Mat _SrcFrame = new Emgu.CV.Mat();
                Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte> _DstFrame;
                PxCore.PxVisionError status;

                // In multi-frame mode the window's shared capture is the detector's input;
                // otherwise the detector acquires its own frame. Either way _SrcFrame is replaced
                // by the frame the detector returns.
                if (Utility.MultiFrame)
                {
                    _FrameCapture = MyWindow.FrameCapture;
                    _SrcFrame = _FrameCapture;
                    status = MyWindow.MyVisionDirector.MyGenericCirclesDetector.GetGenericCirclesDetector(_SrcFrame, out Frame, out _SrcFrame);
                }
                else status = MyWindow.MyVisionDirector.MyGenericCirclesDetector.GetGenericCirclesDetector(out Frame, out _SrcFrame);
                // The returned frame is converted into a BGR image so circles and the region can
                // be drawn on it before display.
                MyWindow.GetDataFrame(_SrcFrame, out _DstFrame);

                ImageDraw.DetectorDraw.DrawGenericCircles(_DstFrame, Frame);

                // Post-increment: GetTimes gets the count before this frame, while the label
                // lambda reads the field when the dispatcher runs it, so on the first frame
                // GetTimes sees 0 and the label shows 1 or more.
                Utility.GetTimes(_TotalAcq++, out _Time, out _FpsS);
                // Queued at background priority with BeginInvoke so the frame callback does not
                // wait for the UI thread.
                MyPage.NrCirclesFoundValue.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MyPage.NrCirclesFoundValue.Content = Frame.Length.ToString() + "        Total Acq: " +
                                                         this._TotalAcq + "   " + _Time + "-->" + _FpsS;
                }), System.Windows.Threading.DispatcherPriority.Background);

                MyWindow.MyRegionManager.DrawCameraRegionInImage(ref _DstFrame, MyPxGenericCirclesDetection.CameraRegion);
                MyWindow.PutImageInVision(_DstFrame);
            }
            catch (Exception)
            { }
        }

        internal void SetDefaultGenericCircles()
        {
            // Events are off while the settings reset and their values are written back to the
            // window's controls, then turned on again.
            _DisableEvents();

            MyPxGenericCirclesDetection.SetDefault();
            _SetGenericCirclesParametersValues();

            _EnableEvents();
        }

        private void _SetGenericCirclesParametersValues()
        {
            // Pushes the detection's current filter, region and border values into the window and
            // the region and border managers.
            MyWindow.SetFilterPar();
            MyWindow.MyRegionManager.WriteParRegion(MyPxGenericCirclesDetection.CameraRegion);
            MyWindow.MyBorderManager.WriteParBorder(MyPxGenericCirclesDetection.Border);
        }

        private void _SetParamatersValues()
        {
            _SetGenericCirclesParametersValues();
            _EnableEvents();
        }
    }
}
