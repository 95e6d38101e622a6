/*
 * Drives a live line-detection test on the same pattern as the circle test. Nine sliders and a
 * default/exit button strip on the lines page are bound to the shared line detection settings.
 * When activated, the main window gets a per-frame callback and region, border and drawing
 * delegates. Each frame goes through _GetFrames, which detects lines, draws them and the camera
 * region, posts a count and timing line and shows the image. Events are toggled only on the window
 * here, and the constructor needs MyWindow.MyGenericLinesPage to already exist.
 */
using System;
using System.Drawing;
using NorreVo;

namespace SyleLix
{
    public class GenericLinesDetection
    {
        private SliderSetting _SliderMinLen;
        private SliderSetting _SliderMaxLen;
        private SliderSetting _SliderMinAngle;
        private SliderSetting _SliderMaxAngle;
        private SliderSetting _SliderMaxGap;
        private SliderSetting _SliderThreshold;
        private SliderSetting _SliderDistLines;
        private SliderSetting _SliderAngleTolerance;
        private SliderSetting _SliderParallelism;
        private StandardButtons _BtnDef;

        private readonly MainWindow MyWindow;

        /// <summary>
        /// Re-read through the vision director on every access, so all settings go to whatever line
        /// detection object the core currently holds.
        /// </summary>
        private PxGenericLinesDetection MyPxGenericLinesDetection => MyWindow.MyVisionDirector.MyPxCore.MyPxGenericLinesDetection;

        /// <summary>
        /// Assigned only in multi-frame mode from the window's shared capture.
        /// </summary>
        private Emgu.CV.Mat _FrameCapture;
        private int _TotalAcq = 0;

        public GenericLinesDetection(MainWindow _MyWindow)
        {
            MyWindow = _MyWindow;
            _FrameCapture = new Emgu.CV.Mat();
            _SetSlider();
            _SetDefaultBtn();
        }

        /// <summary>
        /// Restarts the frame count and Utility's internal data.
        /// </summary>
        private void MyWindow_CaptureStartStop(object sender, bool e)
        {
            _TotalAcq = 0;
            Utility.ResetInternalData();
        }

        private GenericLinesPage MyPage => MyWindow.MyGenericLinesPage;

        private bool _Activate = false;
        internal bool Activate
        {
            get { return _Activate; }
            // Stopping halts capture before disabling events; starting registers the frame
            // callback, writes parameters and enables events, then installs the region and border
            // delegates. The backing field is set last.
            set
            {
                if (!value)
                {
                    MyWindow.StopAll(true);
                    _DisableEvents();
                }
                else
                {
                    MyWindow.StartAll(StartGenericLinesTest, MyWindow.GenericLinesTab);
                    _SetParamatersValues();
                    MyWindow.AllFilters = true;
                    // These replace the delegates another test may have set, so the window's
                    // region and border actions now target the line detection object.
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
            SetDefaultGenericLines();
        }


        private void _SetDefaultBtn()
        {
            // Exit and default handlers become delegates the shared button strip in BtnDefGrid
            // calls back into.
            _BtnDef = new StandardButtons(
                MyWindow, MyPage.BtnDefGrid,
                new StandardButtons.ButtonExtiD(_Exit),
                new StandardButtons.ButtonDefaultD(_Default));
        }

        private void _SetSlider()
        {
            // Each slider binds a page grid to a named line-detection setting with a label and
            // numeric values, such as Min Len with 5 and 1000; Max Len alone passes the extra "10"
            // and null arguments, and Dist and Parallelism use 0 then 1 in the last pair.
            _SliderMinLen = new SliderSetting(MyWindow, MyPxGenericLinesDetection, MyPage.GridMinLen,
                "LinesMinLength", "Min Len", 5, 1000, 1, 0);
            _SliderMaxLen = new SliderSetting(MyWindow, MyPxGenericLinesDetection, MyPage.GridMaxLen,
                "LinesMaxLength", "Max Len", 10, 5000, 1, 0, "10", null);
            _SliderMinAngle = new SliderSetting(MyWindow, MyPxGenericLinesDetection, MyPage.GridMinAngle,
                "LinesMinAngle", "Min Angle", 0, 180, 1, 0);
            _SliderMaxAngle = new SliderSetting(MyWindow, MyPxGenericLinesDetection, MyPage.GridMaxAngle,
                "LinesMaxAngle","Max Angle",0,180,1,0);
            _SliderMaxGap = new SliderSetting(MyWindow, MyPxGenericLinesDetection, MyPage.GridMaxGap,
                "LinesMaxGap", "Max Gap", 1, 50, 1, 0);
            _SliderThreshold = new SliderSetting(MyWindow, MyPxGenericLinesDetection, MyPage.GridThreShold,
                "LinesThreshold", "ThreShold", 1, 2000, 1, 0);
            _SliderDistLines = new SliderSetting(MyWindow, MyPxGenericLinesDetection, MyPage.GridDistLines,
                "LinesDist", "Dist", 1, 50, 0,1);
            _SliderAngleTolerance = new SliderSetting(MyWindow, MyPxGenericLinesDetection, MyPage.GridAngleTolerance,
                "LinesAngleTolerance", "Angle Tolerance", 1, 45, 1, 0);
            _SliderParallelism = new SliderSetting(MyWindow, MyPxGenericLinesDetection, MyPage.GridParallelism,
                "LinesParallelism", "Parallelism", 0.1, 50, 0, 1);
        }

        private bool SetBorder()
        {
            bool status;
            PxBorder myPxBorder;
            // A failed read returns false and leaves the stored border as it was.
            status = MyWindow.MyBorderManager.PutBorder(out myPxBorder);
            if (!status) return false;
            MyPxGenericLinesDetection.Border = myPxBorder;
            return true;
        }

        private bool SetCameraRegion()
        {
            bool _Result;
            Rectangle _CameraRegion;
            // Only a successful read replaces the stored camera region.
            _Result = MyWindow.MyRegionManager.PutRegion(out _CameraRegion);
            if (!_Result) return false;
            MyPxGenericLinesDetection.CameraRegion = _CameraRegion;
            return true;
        }

        private void DrawCameraRegion()
        {
            MyWindow.MyRegionManager.DrawCameraRegion(MyPxGenericLinesDetection.CameraRegion);
        }

        private void _DisableEvents()
        {
            // Only the window's events are switched here; no capture start/stop handler is added
            // or removed.
            MyWindow.DisableEvents();
        }

        private void _EnableEvents()
        {
            MyWindow.EnableEvents();
        }


        // Generic Lines functions
        internal void StartGenericLinesTest()
        {
            // Registers _GetFrames as the per-frame capture callback through Utility.
            Utility.StartTest(new MainWindow.CaptureVideoFrameD(_GetFrames));
        }

        private void _GetFrames()
        {
            // Any exception in detection, drawing or display is swallowed and that frame is
            // skipped.
            try
            {

                PxGenericLines[] Frame;
                string _Time, _FpsS;
                Emgu.CV.Mat _SrcFrame = new Emgu.CV.Mat();
                Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte> _DstFrame;
                PxCore.PxVisionError status;

                // In multi-frame mode the window's shared capture is passed in as input; otherwise
                // the detector acquires its own frame, and either way _SrcFrame becomes the frame
                // it returns.
                if (Utility.MultiFrame)
                {
                    _FrameCapture = MyWindow.FrameCapture;
                    _SrcFrame = _FrameCapture;
                    status = MyWindow.MyVisionDirector.MyGenericLinesDetector.GetGenericLinesDetector(_SrcFrame,
                        out Frame, out _SrcFrame);
                }
                else status = MyWindow.MyVisionDirector.MyGenericLinesDetector.GetGenericLinesDetector(out Frame, out _SrcFrame);
                // Converted to a BGR image so lines and the region can be drawn before display.
                MyWindow.GetDataFrame(_SrcFrame, out _DstFrame);

                ImageDraw.DetectorDraw.DrawGenericLines(_DstFrame, Frame);

                // GetTimes receives the count before the increment, while the label shows the
                // field's value when the dispatcher runs, for example 0 passed and 1 or more shown
                // on the first frame.
                Utility.GetTimes(_TotalAcq++, out _Time, out _FpsS);
                // BeginInvoke at background priority keeps the frame callback from blocking on the
                // UI thread.
                MyPage.NrLinesFoundValue.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MyPage.NrLinesFoundValue.Content = Frame.Length.ToString() + "        Total Acq: " +
                                                       this._TotalAcq + "   " + _Time + "-->" + _FpsS;
                }), System.Windows.Threading.DispatcherPriority.Background);

                MyWindow.MyRegionManager.DrawCameraRegionInImage(ref _DstFrame, MyPxGenericLinesDetection.CameraRegion);
                MyWindow.PutImageInVision(_DstFrame);
            }
            catch (Exception)
            { }
        }

        internal void SetDefaultGenericLines()
        {
            // Events stay off while defaults are applied and written back to the window, then come
            // back on.
            _DisableEvents();

            MyPxGenericLinesDetection.SetDefault();
            _SetGenericLinesParametersValues();

            _EnableEvents();
        }

        private void _SetGenericLinesParametersValues()
        {
            // Copies the detection's current filter, region and border values into the window and
            // the region and border managers.
            MyWindow.SetFilterPar();
            MyWindow.MyRegionManager.WriteParRegion(MyPxGenericLinesDetection.CameraRegion);
            MyWindow.MyBorderManager.WriteParBorder(MyPxGenericLinesDetection.Border);
        }

        private void _SetParamatersValues()
        {
            _SetGenericLinesParametersValues();
            _EnableEvents();
        }
    }
}
