using System;
using Emgu.CV;
using Emgu.CV.Structure;
using NorreVo;
using PxVisionDirector;

namespace SyleLix
{
    /// <summary>
    /// Settings tab for hole detection: binds sliders to the hole parameters, streams annotated
    /// frames while active and wires region and border handlers into the main window.
    /// </summary>
    public class HoleDetection : BaseTab
    {
        private SliderSetting _SliderTolerance;
        internal SliderSetting SliderHoleDiameter;
        private StandardButtons _BtnDef;

        private readonly MainWindow MyWindow;
        private Mat _FrameCapture;
        private bool _Activate = false;

        /// <summary>
        /// The page must already exist on the window, because the sliders and default buttons are
        /// placed into its grids.
        /// </summary>
        public HoleDetection(MainWindow _MyWindow) : base(_MyWindow)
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

        private HolePage MyPage => MyWindow.MyHolePage;

        private PxHoleDetection MyPxHoleDetection => MyWindow.MyVisionDirector.MyPxCore.MyPxHoleDetection;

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
                    // The grid circle follows the hole diameter.
                    MyWindow.MyPxGrid.GetRadius(MyPxHoleDetection, "HoleDiameter");
                    MyWindow.StartAll(StartHoleTest, MyWindow.HoleMarkerTab);
                    _SetParamatersValues();
                    MyWindow.AllFilters = true;
                    MyWindow.MyDrawCameraRegion = DrawCameraRegion;
                    MyWindow.SetCameraRegion = SetCameraRegion;
                    MyWindow.SetBorder = SetBorder;
                    Utility.ResetDataFrame = MyWindow.MyVisionDirector.MyHole.DataFrame.ResetData;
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
            SetDefaultHole();
        }

        private void _SetDefaultBtn()
        {
            _BtnDef = new StandardButtons(MyWindow, MyPage.BtnDefGrid, _Exit, _Default);
        }

        private void _SetSlider()
        {
            // The diameter slider is internal because the page's circle pick writes to it.
            SliderHoleDiameter = new SliderSetting(MyWindow, MyPxHoleDetection, MyPage.GridHoleDiameter, "HoleDiameter", "Hole Diameter", 1, 3000, 1);
            _SliderTolerance = new SliderSetting(MyWindow, MyPxHoleDetection, MyPage.GridTolerance, "Tolerance", "Tolerance", 0, 100, 0);
        }

        internal bool SetBorder()
        {
            PxBorder _Border;
            if (!MyWindow.MyBorderManager.PutBorder(out _Border)) return false;
            MyPxHoleDetection.Border = _Border;
            return true;
        }

        internal bool SetCameraRegion()
        {
            System.Drawing.Rectangle _Rect;
            if (!MyWindow.MyRegionManager.PutRegion(out _Rect)) return false;
            MyPxHoleDetection.CameraRegion = _Rect;
            return true;
        }

        internal void DrawCameraRegion()
        {
            MyWindow.MyRegionManager.DrawCameraRegion(MyPxHoleDetection.CameraRegion);
        }

        private void _DisableEvents()
        {
            MyWindow.DisableEvents();
        }

        private void _EnableEvents()
        {
            MyWindow.EnableEvents();
        }

        internal void StartHoleTest()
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
                    MyWindow.MyVisionDirector.MyHole.GetHole(_ImageIn, out _Data, out _ImageIn);
                }
                else MyWindow.MyVisionDirector.MyHole.GetHole(out _Data, out _ImageIn);

                MyWindow.GetDataFrame(_ImageIn, out _ImageOut);
                if (_Data != null && _Data.AcqOk) _DrawElements(ref _ImageOut, _Data);
                Utility.ShowDataValues(_Data, ref _ImageOut);
                MyWindow.MyRegionManager.DrawCameraRegionInImage(ref _ImageOut, MyPxHoleDetection.CameraRegion);
                MyWindow.PutImageInVision(_ImageOut);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Draws the hole outline in red and moves the grid centre to the detected hole.
        /// </summary>
        private void _DrawElements(ref Image<Bgr, byte> _ImageOut, PxDataFrame Frame)
        {
            MyWindow.MyPxGrid.CenterX = Frame.XpixelDistance;
            MyWindow.MyPxGrid.CenterY = Frame.YpixelDistance;
            ImageDraw.GenericDraw.DrawLines(ref _ImageOut, MyWindow.MyVisionDirector.MyHole.MyRect.Lines, new Bgr(System.Drawing.Color.Red), 2);
        }

        /// <summary>
        /// Events are off while defaults load, so the control updates do not feed back as edits.
        /// </summary>
        internal void SetDefaultHole()
        {
            _DisableEvents();
            MyPxHoleDetection.SetDefault();
            // The sliders are pointed at the same properties again, so they show the defaults.
            SliderHoleDiameter.SetTarget(MyPxHoleDetection, "HoleDiameter", MyPxHoleDetection.HoleDiameter);
            _SliderTolerance.SetTarget(MyPxHoleDetection, "Tolerance", MyPxHoleDetection.Tolerance);
            _SetHoleParametersValues();
            _EnableEvents();
        }

        private void _SetHoleParametersValues()
        {
            MyWindow.SetFilterPar();
            MyWindow.MyRegionManager.WriteParRegion(MyPxHoleDetection.CameraRegion);
            MyWindow.MyBorderManager.WriteParBorder(MyPxHoleDetection.Border);
        }

        private void _SetParamatersValues()
        {
            _SetHoleParametersValues();
            _EnableEvents();
        }
    }
}
