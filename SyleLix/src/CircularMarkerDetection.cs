/*
 * Drives the circular-marker tab: the constructor binds sliders to named parameters of the
 * marker-circle detector and adds exit/default buttons, and the Activate setter attaches or
 * detaches this class from the window's capture loop, drawing callbacks and frame-reset hook.
 * While active, _GetFrames runs detection on each frame, draws markers, overlays data values and
 * the camera region, and shows the image. Resetting to defaults disables window events while
 * detector values are reset and written back, then enables them again. The detector is not cached
 * here; it is read through MyWindow each time.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using Emgu.CV;
using ImageDraw;
using NorreVo;
using PxVisionDirector;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;

namespace SyleLix
{
    public class CircularMarkerDetection
    {
        #region Slider

        /// <summary>
        /// Each slider is built in _SetSlider from the detector, a page grid, a parameter name and
        /// a display label.
        /// </summary>
        private SliderSetting _SliderToleranceCM;
        private SliderSetting _SliderAccuracyCM;
        private SliderSetting _SliderPercentageDiameter;
        private SliderSetting _SliderPixelNoise;
        private SliderSetting _SliderPixelPressure;
        private SliderSetting _SliderBlack;
        private SliderSetting _SliderWhite;
        /// <summary>
        /// Internal because CircularMarkerPage._GetCircle writes the mouse-measured diameter into
        /// this slider's value.
        /// </summary>
        internal SliderSetting SliderSampleCM;

        #endregion

        #region Standar Btn

        private StandardButtons _BtnDef;
        #endregion

        private readonly MainWindow MyWindow;
        private bool _Activate = false;
        private Mat _FrameCapture;

        /// <summary>
        /// _SetSlider and _SetDefaultBtn read MyPage, so MyWindow.MyCircularMarkerPage must already
        /// be set when this constructor runs.
        /// </summary>
        public CircularMarkerDetection(MainWindow _MyWindow)
        {
            MyWindow = _MyWindow;
            _FrameCapture = new Mat();
            _SetSlider();
            _SetDefaultBtn();
        }

        /// <summary>
        /// Both are resolved through MyWindow on every read, so whatever page or detector the
        /// window holds at that moment is used.
        /// </summary>
        private CircularMarkerPage MyPage => MyWindow.MyCircularMarkerPage;
        private PxMarkerCircleDetection MyPxMarkerCircleDetection => MyWindow.MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection;
        /// <summary>
        /// Deactivating stops capture, disables events and clears the reset hook. Activating passes
        /// StartCMTest to StartAll, loads parameters (which re-enables events) and installs the
        /// drawing callbacks. _Activate is updated only after either branch finishes.
        /// </summary>
        internal bool Activate
        {
            get => _Activate;
            set
            {
                if (!value)
                {
                    MyWindow.StopAll(true);
                    _DisableEvents();
                    Utility.ResetDataFrame = null;
                }
                else
                {
                    // Uses the same parameter name that SliderSampleCM is bound to.
                    MyWindow.MyPxGrid.GetRadius(MyPxMarkerCircleDetection,"MarkerCircleDiameter");
                    MyWindow.StartAll(StartCMTest, MyWindow.MarkerCircularTab);
                    _SetParamatersValues();
                    MyWindow.AllFilters = true;
                    MyWindow.MyDrawCameraRegion = DrawCameraRegion;
                    MyWindow.SetCameraRegion = SetCameraRegion;
                    MyWindow.SetBorder = SetBorder;
                    // Points at the marker-circle data frame's reset only while this tab is
                    // active; deactivation sets it back to null.
                    Utility.ResetDataFrame = MyWindow.MyVisionDirector.MyMarkerCircle.DataFrame.ResetData;
                }

                _Activate = value;
            }
        }

        #region Standard Buttons

        private void _Exit()
        {
            Activate = false;
        }

        private void _Default()
        {
            SetDefaultCM();
        }

        private void _SetDefaultBtn()
        {
            _BtnDef = new StandardButtons(MyWindow, MyPage.BtnDefGrid, _Exit, _Default);
        }

        #endregion

        #region Slider Setting

        private void _SetSlider()
        {
            SliderSampleCM = new SliderSetting(MyWindow, MyPxMarkerCircleDetection, MyPage.GridSampleCM,
                "MarkerCircleDiameter", "Marker Diameter", 1, 3000, 1);
            _SliderToleranceCM = new SliderSetting(MyWindow, MyPxMarkerCircleDetection, MyPage.GridToleranceCM,
                "Tolerance", "Tolerance", 0, 100);
            // SmallChange of 0.000001 makes an arrow-key step move the sixth decimal, matching the
            // lower bound of the range.
            _SliderAccuracyCM = new SliderSetting(MyWindow, MyPxMarkerCircleDetection, MyPage.GridAccuracyCM, "Accuracy",
                "Accuracy", 0.000001, 0.1, 0, 6) {SliderValue = {SmallChange = 0.000001, LargeChange = 0.0001}};
            _SliderPercentageDiameter = new SliderSetting(MyWindow, MyPxMarkerCircleDetection, MyPage.GridPercentageDiameter,
                "PercentageDiameter", "Diameter %", 10, 200, 1);
            _SliderPixelNoise = new SliderSetting(MyWindow, MyPxMarkerCircleDetection, MyPage.GridPixelNoise, "PixelNoise",
                "Pixel Noise", 1, 100, 1);
            _SliderPixelPressure = new SliderSetting(MyWindow, MyPxMarkerCircleDetection, MyPage.GridPixelPressure,
                "PixelPressure", "Pixel Pressure", 1, 100, 1);
            _SliderBlack = new SliderSetting(MyWindow, MyPxMarkerCircleDetection, MyPage.GridBlack, "BlackValue",
                "Black Value", 0, 255, 2);
            // One brush is shared by the black and white sliders; with relative points (0,0) to
            // (1,1) it fades from black at top-left to white at bottom-right.
            var _BlackWhiteBrush = new LinearGradientBrush(Color.FromRgb(0, 0, 0),
                Color.FromRgb(255, 255, 255), new Point(0, 0), new Point(1, 1));
            _SliderBlack.SliderValue.Background = _BlackWhiteBrush;
            _SliderWhite = new SliderSetting(MyWindow, MyPxMarkerCircleDetection, MyPage.GridWhite,
                "WhiteValue", "White Value", 0, 255, 2);
            _SliderWhite.SliderValue.Background = _BlackWhiteBrush;
        }

        #endregion

        #region Draw & Filters

        /// <summary>
        /// Installed as MyWindow.SetBorder; when PutBorder fails it returns false and the
        /// detector's border is left unchanged.
        /// </summary>
        private bool SetBorder()
        {
            PxBorder Border;
            if (!MyWindow.MyBorderManager.PutBorder(out Border))
                return false;
            MyPxMarkerCircleDetection.Border = Border;
            return true;
        }

        /// <summary>
        /// Installed as MyWindow.SetCameraRegion; the detector's region is replaced only when
        /// PutRegion succeeds.
        /// </summary>
        private bool SetCameraRegion()
        {
            Rectangle Rect;
            var _Ret = MyWindow.MyRegionManager.PutRegion(out Rect);
            if (!_Ret)
                return false;
            MyPxMarkerCircleDetection.CameraRegion = Rect;
            return true;
        }

        private void DrawCameraRegion()
        {
            MyWindow.MyRegionManager.DrawCameraRegion(MyPxMarkerCircleDetection.CameraRegion);
        }

        #endregion

        #region Native Events

        private void _DisableEvents()
        {
            MyWindow.DisableEvents();
        }

        private void _EnableEvents()
        {
            MyWindow.EnableEvents();
        }

        #endregion

        #region Test

        internal void StartCMTest()
        {
            Utility.StartTest(_GetFrames);
        }


        /// <summary>
        /// Per-frame callback started through StartCMTest. Any exception is swallowed, so a failing
        /// frame is dropped and the loop carries on.
        /// </summary>
        private void _GetFrames()
        {
            try
            {
                PxDataFrame Frame;
                // This Mat is replaced in both branches below, since GetMarkerCircle always
                // assigns _FrameOut.
                Mat _FrameOut = new Mat();
                // In multi-frame mode the window's latest capture is stored and used as detection
                // input; otherwise the detector acquires its own frame.
                if (Utility.MultiFrame)
                {
                    _FrameCapture = MyWindow.FrameCapture;
                    _FrameOut = _FrameCapture;
                    MyWindow.MyVisionDirector.MyMarkerCircle.GetMarkerCircle(_FrameOut,out Frame,out _FrameOut);
                }
                else
                    MyWindow.MyVisionDirector.MyMarkerCircle.GetMarkerCircle(out Frame, out _FrameOut);

                MyWindow.GetDataFrame(_FrameOut,out Image<Emgu.CV.Structure.Bgr,byte> _ImageOut);
                // Markers are drawn only for a non-null frame whose acquisition succeeded; data
                // values and the region outline are overlaid in every case.
                if(!(Frame is null))
                    if (Frame.AcqOk)
                        _DrawElements(ref _ImageOut, Frame);

                Utility.ShowDataValues(Frame, ref _ImageOut);
                MyWindow.MyRegionManager.DrawCameraRegionInImage(ref _ImageOut,MyPxMarkerCircleDetection.CameraRegion);
                MyWindow.PutImageInVision(_ImageOut);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Moves the window grid's centre to the frame's X/Y pixel distances, then draws the marker
        /// circle on the image.
        /// </summary>
        private void _DrawElements(ref Image<Emgu.CV.Structure.Bgr, byte> _ImageOut, PxDataFrame Frame)
        {
            MyWindow.MyPxGrid.CenterX = Frame.XpixelDistance;
            MyWindow.MyPxGrid.CenterY = Frame.YpixelDistance;
            MarkerDraw.DrawMarkerCircle(ref _ImageOut, Frame);
        }

        #endregion

        #region Load and default parameters
        /// <summary>
        /// Restores detector defaults and pushes them to the window's filter, region and border
        /// controls, with window events off during the writes.
        /// </summary>
        internal void SetDefaultCM()
        {
            _DisableEvents();
            MyPxMarkerCircleDetection.SetDefault();
            _SetCMParametersValues();
            _EnableEvents();
        }

        /// <summary>
        /// Writes detector values out to the window: filter settings, camera region and border.
        /// </summary>
        private void _SetCMParametersValues()
        {
            MyWindow.SetFilterPar();
            MyWindow.MyRegionManager.WriteParRegion(MyPxMarkerCircleDetection.CameraRegion);
            MyWindow.MyBorderManager.WriteParBorder(MyPxMarkerCircleDetection.Border);
        }

        /// <summary>
        /// Used on activation; unlike SetDefaultCM it keeps the detector's current values and only
        /// enables events once they are written.
        /// </summary>
        private void _SetParamatersValues()
        {
            _SetCMParametersValues();
            _EnableEvents();
        }

        #endregion
    }
}
