using System;
using Emgu.CV;
using Emgu.CV.Structure;
using NorreVo;
using PxVisionDirector;

namespace SyleLix
{
    /// <summary>
    /// Settings tab for square marker detection: binds sliders to the square parameters, streams
    /// annotated frames while active and wires region and border handlers into the main window.
    /// </summary>
    public class SquareDetection : BaseTab
    {
        private SliderSetting _SliderAccuracy;
        private SliderSetting _SliderTolerance;
        private SliderSetting _SliderBoundingBox;
        internal SliderSetting SliderSquareWidth;
        internal SliderSetting SliderSquareHeight;
        private StandardButtons _BtnDef;

        private readonly MainWindow MyWindow;
        private Mat _FrameCapture;
        private bool _Activate = false;

        /// <summary>
        /// The page must already exist on the window, because the sliders and default buttons are
        /// placed into its grids.
        /// </summary>
        public SquareDetection(MainWindow _MyWindow) : base(_MyWindow)
        {
            MyWindow = _MyWindow;
            _FrameCapture = new Mat();
            _SetSlider();
            _SetDefaultBtn();
            MyWindow.MenuClose += MyWindow_MenuClose;
        }

        private void MyWindow_MenuClose(object sender, EventArgs e)
        {
            if (Activate) Activate = false;
        }

        private SquarePage MyPage => MyWindow.MySquarePage;

        private PxSquareDetection MyPxSquareDetection => MyWindow.MyVisionDirector.MyPxCore.MyPxSquareDetection;

        /// <summary>
        /// Setting true hooks this tab's test loop, region, border and data reset callbacks into
        /// the shared window slots; the flag is stored last, so the getter reports the old state
        /// while switching.
        /// </summary>
        internal new bool Activate
        {
            get => _Activate;
            set
            {
                base.Activate = value;
                if (!value) _DisableEvents();
                else
                {
                    // The grid circle follows the square width.
                    MyWindow.MyPxGrid.GetRadius(MyPxSquareDetection, "SquareWidth");
                    MyWindow.StartAll(StartSquareTest, MyWindow.SquareMarkerTab);
                    _SetParamatersValues();
                    MyWindow.AllFilters = true;
                    MyWindow.MyDrawCameraRegion = DrawCameraRegion;
                    MyWindow.SetCameraRegion = SetCameraRegion;
                    MyWindow.SetBorder = SetBorder;
                    Utility.ResetDataFrame = MyWindow.MyVisionDirector.MySquares.DataFrame.ResetData;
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
            SetDefaultSquare();
        }

        private void _SetDefaultBtn()
        {
            _BtnDef = new StandardButtons(MyWindow, MyPage.BtnDefGrid, _Exit, _Default);
        }

        private void _SetSlider()
        {
            // Width and height are internal because the page's rectangle pick writes to them.
            SliderSquareWidth = new SliderSetting(MyWindow, MyPxSquareDetection, MyPage.GridSquareWidth, "SquareWidth", "Square Width", 1, 3000, 1);
            SliderSquareHeight = new SliderSetting(MyWindow, MyPxSquareDetection, MyPage.GridSquareHeight, "SquareHeight", "Square Height", 1, 3000, 1);
            _SliderTolerance = new SliderSetting(MyWindow, MyPxSquareDetection, MyPage.GridTolerance, "Tolerance", "Tolerance", 0, 100, 0);
            // Accuracy runs from 0.000001 to 0.1 with six decimals, as for the other markers.
            _SliderAccuracy = new SliderSetting(MyWindow, MyPxSquareDetection, MyPage.GridAccuracy, "Accuracy", "Accuracy", 0.000001, 0.1, 0, 6);
            _SliderAccuracy.SliderValue.SmallChange = 0.000001;
            _SliderAccuracy.SliderValue.LargeChange = 0.0001;
            // The bounding box travels as one byte on the network, so it stays within 0 to 255.
            _SliderBoundingBox = new SliderSetting(MyWindow, MyPxSquareDetection, MyPage.GridBoundingBox, "BoundingBox", "Bounding Box", 0, 255, 1);
        }

        internal bool SetBorder()
        {
            PxBorder _Border;
            if (!MyWindow.MyBorderManager.PutBorder(out _Border)) return false;
            MyPxSquareDetection.Border = _Border;
            return true;
        }

        internal bool SetCameraRegion()
        {
            System.Drawing.Rectangle _Rect;
            if (!MyWindow.MyRegionManager.PutRegion(out _Rect)) return false;
            MyPxSquareDetection.CameraRegion = _Rect;
            return true;
        }

        internal void DrawCameraRegion()
        {
            MyWindow.MyRegionManager.DrawCameraRegion(MyPxSquareDetection.CameraRegion);
        }

        private void _DisableEvents()
        {
            MyWindow.DisableEvents();
        }

        private void _EnableEvents()
        {
            MyWindow.EnableEvents();
        }

        internal void StartSquareTest()
        {
            Utility.StartTest(_GetFrames);
        }

        /// <summary>
        /// Runs once per test cycle; an exception only drops that frame.
        /// </summary>
        private void _GetFrames()
        {
            try
            {
                PxDataFrame _Data;
                Mat _ImageIn = new Mat();
                Image<Bgr, byte> _ImageOut;
                // In multi-frame mode the window's captured frame is analysed; otherwise the
                // director takes its own frame.
                if (Utility.MultiFrame)
                {
                    _FrameCapture = MyWindow.FrameCapture;
                    _ImageIn = _FrameCapture;
                    MyWindow.MyVisionDirector.MySquares.GetSquare(_ImageIn, out _Data, out _ImageIn);
                }
                else MyWindow.MyVisionDirector.MySquares.GetSquare(out _Data, out _ImageIn);

                MyWindow.GetDataFrame(_ImageIn, out _ImageOut);
                if (_Data != null && _Data.AcqOk) _DrawElements(ref _ImageOut, _Data);
                Utility.ShowDataValues(_Data, ref _ImageOut);
                MyWindow.MyRegionManager.DrawCameraRegionInImage(ref _ImageOut, MyPxSquareDetection.CameraRegion);
                MyWindow.PutImageInVision(_ImageOut);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Draws the square outline in red and moves the grid centre to the detected square.
        /// </summary>
        private void _DrawElements(ref Image<Bgr, byte> _ImageOut, PxDataFrame Frame)
        {
            MyWindow.MyPxGrid.CenterX = Frame.XpixelDistance;
            MyWindow.MyPxGrid.CenterY = Frame.YpixelDistance;
            ImageDraw.GenericDraw.DrawLines(ref _ImageOut, MyWindow.MyVisionDirector.MySquares.MyRect.Lines, new Bgr(System.Drawing.Color.Red), 2);
        }

        /// <summary>
        /// Events are off while defaults load, so the control updates do not feed back as edits.
        /// </summary>
        internal void SetDefaultSquare()
        {
            _DisableEvents();
            MyPxSquareDetection.SetDefault();
            // The sliders are pointed at the same properties again, so they show the defaults.
            SliderSquareWidth.SetTarget(MyPxSquareDetection, "SquareWidth", MyPxSquareDetection.SquareWidth);
            SliderSquareHeight.SetTarget(MyPxSquareDetection, "SquareHeight", MyPxSquareDetection.SquareHeight);
            _SliderTolerance.SetTarget(MyPxSquareDetection, "Tolerance", MyPxSquareDetection.Tolerance);
            _SliderAccuracy.SetTarget(MyPxSquareDetection, "Accuracy", MyPxSquareDetection.Accuracy);
            _SliderBoundingBox.SetTarget(MyPxSquareDetection, "BoundingBox", MyPxSquareDetection.BoundingBox);
            _SetSquareParametersValues();
            _EnableEvents();
        }

        private void _SetSquareParametersValues()
        {
            MyWindow.SetFilterPar();
            MyWindow.MyRegionManager.WriteParRegion(MyPxSquareDetection.CameraRegion);
            MyWindow.MyBorderManager.WriteParBorder(MyPxSquareDetection.Border);
        }

        private void _SetParamatersValues()
        {
            _SetSquareParametersValues();
            _EnableEvents();
        }
    }
}
