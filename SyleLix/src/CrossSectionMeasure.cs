/*
 * Runs the cross-section measuring tab: the user adds, removes and selects cross-section lines,
 * places them by coordinates, angle, mouse drag or handle move, and tunes their probe sliders.
 * Activate wires the page's button handlers and starts a test loop whose frame callback,
 * _GetFrames, runs the vision library's cross-section measurement and stores the result image.
 * _ShowDraw then paints every line, red intersection crosses and the selected line's readings onto
 * the shown image. Selection state lives in IndexCrossSection, where -1 means none and hides the
 * editing grid. The cross-section list itself belongs to the window's vision director and is
 * shared with it.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using PxCameraManager;
using NorreVo;
using System;
using System.Windows;
using System.Windows.Controls;
using static SyleLix.MouseFunctions;
using static NorreVo.PxCore;
using System.Collections.Generic;
using ImageDraw;

namespace SyleLix
{
    public class CrossSectionMeasure : BaseTab
    {
        //
        // PARAMETERS
        private SliderSetting _SliderPressureLow;
        /// <summary>
        /// Each slider is bound to one parameter of the selected cross section in _ShowData,
        /// through SetTarget with the property name.
        /// </summary>
        private SliderSetting _SliderPixelNoise;
        private SliderSetting _SliderPressureHigh;
        private SliderSetting _SliderGray;
        private StandardButtons _BtnDef;
        private ComboCount _ComboCount;


        //
        // VARIABLES
        private readonly MainWindow MyWindow;
        /// <summary>
        /// Holds the window's current frame when multi-frame mode is on; passed as input to the
        /// measurement.
        /// </summary>
        private Mat _FrameCapture;
        private bool _Activate;
        /// <summary>
        /// Backing store for IndexCrossSection; -1 means no cross section is selected.
        /// </summary>
        private int _IndexCrossSection;
        /// <summary>
        /// Last click position on the image, stored by _GetClickIdx and read by _ShowDraw(true) to
        /// hit-test the handles.
        /// </summary>
        private int _MouseClickX;
        private int _MouseClickY;
        /// <summary>
        /// Copy of the last measured output image; it is the drawing base when multi-frame mode is
        /// on and capture is not running, and _ShowDraw draws nothing until it has been set.
        /// </summary>
        private Image<Bgr, Byte> _OffImage = null;

        // INITIALIZETION
        #region Initialization

        public CrossSectionMeasure(MainWindow _MyWindow) : base(_MyWindow)
        {
            // Must be assigned before IndexCrossSection is set, because the setter reaches the
            // page through MyWindow.
            MyWindow = _MyWindow;
            _FrameCapture = new Mat();
            _Translate();
            // Runs the setter's -1 branch, so the page starts with the editing grid hidden and
            // Remove and By Mouse disabled.
            IndexCrossSection = -1;
            //
            _SetCombo();
            _SetSlider();
            _SetDefaultBtn();
            // Unlike the page buttons, this subscription is not removed by _DisableEvents and
            // stays attached for the object's lifetime.
            MyWindow.MenuClose += MyWindow_MenuClose;
        }

        // PLACE DEFAULT FOR ALL WINDOWS
        private void MyWindow_MenuClose(object sender, EventArgs e)
        {
            if (Activate) Activate = false;
        }


        // GET ON DRAW DOWN BY USER
        private void BtnSetAngle_Click(object sender, RoutedEventArgs e)
        {
            _SetPositionByAngle();
        }

        // CLICK ON MOVE OBJECT
        private void BtnMove_Click(object sender, RoutedEventArgs e)
        {
            // Enters move mode sized to the current number of cross sections; clicks on the image
            // are routed to _GetMouseDown.
            ElementManipulation.SetMoveObj(GetCrossSectionSet.Count, new MouseFunctions.DMouseDown(_GetMouseDown), MyPage.BtnMove, null);
            _ShowDraw(false);
        }

        // RESET DATA
        private void BtnResetData_Click(object sender, RoutedEventArgs e)
        {
            // Clears the stored data of the selected cross section and the shared utility data
            // together.
            GetCrossSectionSet[IndexCrossSection].ResetData();
            Utility.ResetInternalData();
        }

        // SET POSITION
        private void BtnSetPosition_Click(object sender, RoutedEventArgs e)
        {
            _SetCrossPosition();
        }

        // CLICK BY MOUSE
        private void BtnGetByMouse_Click(object sender, RoutedEventArgs e)
        {
            _GetByMouse();
        }

        // CLICK ADD
        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            _AddCrossSection();
        }

        // WRITE INSIDE
        private void CheckInside_Click(object sender, RoutedEventArgs e)
        {
            _WriteInside();
        }

        // WRITE DARK
        private void CheckBlack_Click(object sender, RoutedEventArgs e)
        {
            _WriteDark();
        }

        // CAPTURE START
        private void MyWindow_CaptureStartStop(object sender, bool e)
        {
            MyPage.BtnAdd.IsEnabled = !e;
            MyPage.BtnRemove.IsEnabled = !e;
            // By Mouse needs both a stopped capture and a selected cross section.
            MyPage.BtnGetByMouse.IsEnabled = !e && IndexCrossSection != -1;
            // Starting capture ends any active move mode.
            if (e) ElementManipulation.NoMoveObj(MyPage.BtnMove);
        }

        // CAPTURE FINISH
        private void MyWindow_CaptureIsFinished(object sender, bool e)
        {
            _ShowDraw(false);
        }


        // CLICK REMOVE
        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            _RemoveCrossSection();
        }
        #endregion




        //
        // PROPERIETS

        #region Properties

        // CROSS POINTER
        internal List<PxCrossSectionSet> GetCrossSectionSet
        {
            // Live list owned by the vision director; adding or removing here changes what the
            // measurement processes.
            get { return MyWindow.MyVisionDirector.MyCrossSection.GetCrossSectionSetted; }
        }

        // SET COORDINATE
        private int IndexCrossSection
        {
            get { return _IndexCrossSection; }
            set
            {
                // The -1 branch does not return early, so choosing "none" always resets the labels
                // and re-runs _ShowData, which then returns at once.
                if (value == -1)
                {
                    MyPage.GridSetCrossSection.Visibility = Visibility.Hidden;
                    MyPage.BtnRemove.IsEnabled = false;
                    MyPage.LblIdxCrossSection.Content = "**";
                    MyPage.BtnGetByMouse.IsEnabled = false;

                }
                else
                {
                    // Reselecting the same index returns before _ShowData, so the text boxes and
                    // sliders are not rebound.
                    if (value == _IndexCrossSection) return;
                    MyPage.GridSetCrossSection.Visibility = Visibility.Visible;

                    // While capture runs, only the grid and label change; Remove and By Mouse stay
                    // disabled to match MyWindow_CaptureStartStop.
                    if (!MyWindow.CaptureIsStart)
                    {
                        MyPage.BtnRemove.IsEnabled = true;
                        MyPage.BtnGetByMouse.IsEnabled = true;
                    }

                    // The label is one-based: index 0 shows "1".
                    MyPage.LblIdxCrossSection.Content = (value + 1).ToString();
                }

                _IndexCrossSection = value;
                _ShowData();
            }
        }

        // ACTIVATE
        internal new bool Activate
        {
            get { return _Activate; }
            set
            {
                // The base class is informed first; the local flag is only updated at the end,
                // after the enable or disable work is done.
                base.Activate = value;
                if (value == false)
                {
                    _DisableEvents();
                }
                else
                {
                    // Clears the selection before the test loop is started, so no stale index is
                    // used while the page is reloaded.
                    IndexCrossSection = -1;
                    // Registers _StartCrossSectionTest as this tab's test starter with the window.
                    MyWindow.StartAll(_StartCrossSectionTest, MyWindow.CrossSectionTab);
                    // Refreshes the filter parameters and subscribes all page handlers through
                    // _EnableEvents.
                    _SetParamatersValues();
                    MyWindow.AllFilters = true;
                    if (MyWindow.MyVisionDirector.MyCrossSection.CrossSectionNumber > 0)
                    {
                        _ComboCount.SelectedIndex = 0;
                        // _IndexChanged is called directly as well as setting the combo, so index
                        // 0 is selected even if the combo does not report the change.
                        _IndexChanged(0);
                    }
                    _ShowDraw(false);
                    // Lets the element manipulation code ask this tab to repaint, for instance
                    // after a handle has been moved.
                    ElementManipulation.Redraw = Redraw;
                    MyWindow.DisableAllRegion();
                }

                _Activate = value;
            }
        }

        private CrossSectionPage MyPage
        {
            get { return MyWindow.MyCrossSectionPage; }
        }
        #endregion


        //
        // METHODS

        #region Methods

        // CLOSE
        private void _Exit()
        {
            Activate = false;
        }

        // RESET DEFAULT
        private void _Default()
        {
            SetDefaultCrossSection();
        }

        // SET DEFAULT BUTTON
        private void _SetDefaultBtn()
        {
            _BtnDef = new StandardButtons(MyWindow, MyPage.BtnDefGrid, _Exit, _Default);
        }

        // SET SLIDERS
        private void _SetSlider()
        {
            // Pixel Noise and both pressure sliders run from 1 to 100; the gray slider covers the
            // full 8-bit range 0 to 255.
            _SliderPixelNoise = new SliderSetting(MyWindow, null, MyPage.GridPixelNoise, null, "Pixel Noise", 1, 100, 1, 0);
            _SliderPressureHigh = new SliderSetting(MyWindow, null, MyPage.GridPressureHigh, null, "Pressure High", 1, 100, 1, 0);
            _SliderPressureLow = new SliderSetting(MyWindow, null, MyPage.GridPressureLow, null, "Pressure Low", 1, 100, 1, 0);

            _SliderGray = new SliderSetting(MyWindow, null, MyPage.GridGray, null, "Gray Value", 0, 255, 2, 0);

            // A black-to-white diagonal gradient behind the gray slider shows the gray level that
            // each position stands for.
            var gradientBrush = new System.Windows.Media.LinearGradientBrush(
            System.Windows.Media.Color.FromRgb(0, 0, 0), System.Windows.Media.Color.FromRgb(255, 255, 255),
            new System.Windows.Point(0, 0), new System.Windows.Point(1, 1));

            _SliderGray.SliderValue.Background = gradientBrush;
        }

        // RE DRAW
        internal void Redraw()
        {
            _ShowDraw(false);
            _ShowData();
        }

        // SET POSITION BY ANGLE
        private void _SetPositionByAngle()
        {
            // A text that does not parse with the window's number format, or a call with no
            // selection (index -1 throws on the list), is ignored and leaves the line unchanged.
            try
            {
                double _Angle = double.Parse(MyPage.TxtBaseAngle.Text, MyWindow.NewProvider);
                // The parsed angle is applied to the selected line, then the drawing and the text
                // boxes are refreshed from the new position.
                GetCrossSectionSet[IndexCrossSection].SetPositionByAngle(_Angle, true);
                _ShowDraw(false);
                _ShowData();
            }
            catch
            {
                // NOT SET
            }
        }

        // GET CLICK OF DRAW
        private void _GetMouseDown(System.Drawing.Point _P)
        {
            // Converts the click into image coordinates before the handle hit-test.
            MouseFunctions.ConvertPoint(_P, out int _x, out int _y);
            _GetClickIdx(_x, _y);
        }

        // GET CLICK ON DRAW
        private void _GetClickIdx(int _X, int _Y)
        {
            _MouseClickX = _X;
            _MouseClickY = _Y;
            // Passing true makes _ShowDraw test the stored click against the handles of each cross
            // section.
            _ShowDraw(true);
        }

        // WRITE INSIDE
        private void _WriteInside()
        {
            // IsChecked is a nullable bool; comparing with true treats an indeterminate state as
            // unchecked.
            if (MyPage.CheckInside.IsChecked == true) GetCrossSectionSet[IndexCrossSection].Inside = true;
            else GetCrossSectionSet[IndexCrossSection].Inside = false;
            _ShowDraw(false);
        }

        // WRITE DARK
        private void _WriteDark()
        {
            if (MyPage.CheckBlack.IsChecked == true) GetCrossSectionSet[IndexCrossSection].ProbePar.Dark = true;
            else GetCrossSectionSet[IndexCrossSection].ProbePar.Dark = false;
            _ShowDraw(false);
        }

        // SET CROSS BY POSITION
        private void _SetCrossPosition()
        {
            // Reads the four coordinate boxes and applies them to the selected cross section.
            Utility.SetObjectPosition(MyPage.TxtStartX, MyPage.TxtStartY, MyPage.TxtEndX, MyPage.TxtEndY, GetCrossSectionSet[IndexCrossSection]);
            _ShowDraw(false);
        }

        // ADD CROSS
        private void _AddCrossSection()
        {
            // The list is only changed while capture is stopped.
            if (MyWindow.CaptureIsStart)
                return;

            PxCrossSectionSet _NewCross = new PxCrossSectionSet();
            MyWindow.MyVisionDirector.MyCrossSection.GetCrossSectionSetted.Add(_NewCross);

            _ShowDraw(false);
            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyCrossSection.CrossSectionNumber);
            // Selects the new entry, which is always the last one: with 3 cross sections, index 2.
            _ComboCount.SelectedIndex = MyWindow.MyVisionDirector.MyCrossSection.CrossSectionNumber - 1;
        }

        // GET BY MOUSE
        private void _GetByMouse()
        {
            ElementManipulation.NoMoveObj(MyPage.BtnMove);
            // Cancels move mode first so the two mouse modes do not both handle the image;
            // _GetLine receives the drawn line.
            Utility.GetByMouse(MyPage.BtnGetByMouse, _GetLine, 3);
        }

        // GET LINE
        private bool _GetLine(int _X, int _Y, int _X1, int _Y1)
        {
            // The last two arguments are offsets from the start point: start (100, 50) with (40,
            // -10) gives end (140, 40).
            _X1 = _X + _X1;
            _Y1 = _Y + _Y1;

            MyPage.BtnGetByMouse.Content = "By Mouse";
            GetCrossSectionSet[IndexCrossSection].StartX = _X;
            GetCrossSectionSet[IndexCrossSection].StartY = _Y;
            GetCrossSectionSet[IndexCrossSection].EndX = _X1;
            GetCrossSectionSet[IndexCrossSection].EndY = _Y1;
            _ShowDraw(false);
            _ShowData();

            // Returns false in every case once the line is stored.
            return false;
        }

        // REMOVE CROSS
        private void _RemoveCrossSection()
        {
            if (IndexCrossSection == -1)
                return;

            // The prompt uses the one-based number shown in the label.
            string _Title = "Remove the Cross Section [" + (IndexCrossSection + 1).ToString() + "] ?";
            MessageBoxResult _Result = MessageBox.Show(_Title, "SYLELIX", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxOptions.ServiceNotification);
            if (_Result == MessageBoxResult.Yes)
            {
                GetCrossSectionSet.RemoveAt(IndexCrossSection);
                // The selection is cleared right after removal, because the old index may now
                // point to a different entry or past the end.
                IndexCrossSection = -1;
                _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyCrossSection.CrossSectionNumber);
                // When entries remain, the first one is selected; otherwise the grid stays hidden.
                if (MyWindow.MyVisionDirector.MyCrossSection.CrossSectionNumber > 0) _ComboCount.SelectedIndex = 0;
                _ShowDraw(false);
            }
        }

        // SHOW DATA
        private void _ShowData()
        {
            if (IndexCrossSection == -1) return;
            // Text values come from ReadCrossSectionSetting, while the sliders below bind directly
            // to the list entry, so slider moves write into the live settings.
            PxCrossSectionSet _CrossSection = MyWindow.MyVisionDirector.MyCrossSection.ReadCrossSectionSetting(IndexCrossSection);

            // Positions
            MyPage.TxtStartX.Text = _CrossSection.StartX.ToString();
            MyPage.TxtStartY.Text = _CrossSection.StartY.ToString();
            MyPage.TxtEndX.Text = _CrossSection.EndX.ToString();
            MyPage.TxtEndY.Text = _CrossSection.EndY.ToString();
            // Angle shown with one decimal in the window's number format, e.g. 12.34 displays as
            // "12.3".
            MyPage.TxtBaseAngle.Text = Math.Round(_CrossSection.GetAngleStartToEnd(true), 1).ToString(MyWindow.NewProvider);


            if (_CrossSection.ProbePar.Dark) MyPage.CheckBlack.IsChecked = true;
            else MyPage.CheckBlack.IsChecked = false;
            if (_CrossSection.Inside) MyPage.CheckInside.IsChecked = true;
            else MyPage.CheckInside.IsChecked = false;


            // Set values
            _SliderPixelNoise.SetTarget(GetCrossSectionSet[IndexCrossSection].ProbePar, "PixelNoise", GetCrossSectionSet[IndexCrossSection].ProbePar.PixelNoise);
            _SliderPressureHigh.SetTarget(GetCrossSectionSet[IndexCrossSection], "PixelPressureHigh", GetCrossSectionSet[IndexCrossSection].PixelPressureHigh);
            _SliderPressureLow.SetTarget(GetCrossSectionSet[IndexCrossSection], "PixelPressureLow", GetCrossSectionSet[IndexCrossSection].PixelPressureLow);
            _SliderGray.SetTarget(GetCrossSectionSet[IndexCrossSection].ProbePar, "GrayValue", GetCrossSectionSet[IndexCrossSection].ProbePar.GrayValue);
        }

        // SHOW DRAW CROSS
        private void _ShowDraw(bool _IsGetClick)
        {

            // With no cross sections nothing is drawn and the shown image is not replaced.
            if (MyWindow.MyVisionDirector.MyCrossSection.CrossSectionNumber == 0)
                return;

            // Check if live capture or picture multiframe grab
            Image<Bgr, Byte> _ImageOut;
            // During live capture or single-frame mode, the lines are drawn on the image now
            // shown; in multi-frame mode with capture stopped, a copy of the last measured image
            // is used so repeated redraws start from a clean frame.
            if (MyWindow.CaptureIsStart || !Utility.MultiFrame)
            {
                _ImageOut = (Image<Bgr, Byte>)MyWindow.PxVisionImage.Image;
            }
            else
            {
                if (_OffImage != null) _ImageOut = _OffImage.Clone();
                else return;
            }
            
            if (_ImageOut == null)
                return;

            PxCrossSectionSet _CrossSection;



            // Iteration to compile intersection points
            for (int x = 0; x < MyWindow.MyVisionDirector.MyCrossSection.CrossSectionNumber; x++)
            {
                // Read the crosses
                _CrossSection = MyWindow.MyVisionDirector.MyCrossSection.ReadCrossSectionSetting(x);

                // Show the crosses
                ImageDraw.MeasureDraw.DrawCrossSection(_ImageOut, _CrossSection, x, MyWindow.CaptureIsStart || !Utility.MultiFrame, ElementManipulation.MoveObject);

                // Gel index click
                if (_IsGetClick)
                {
                    // A handle counts as hit within a tolerance of 7; after the first hit, later
                    // cross sections are not tested for this click.
                    if (ElementManipulation.GetHandleClick(_MouseClickX, _MouseClickY, x, 7))
                    {
                        _IsGetClick = false;
                    }
                }

                // Show only selected and only if image is acquired
                if (_CrossSection.GetOk && (MyWindow.CaptureIsStart || !Utility.MultiFrame))
                {
                    // Bgr(0, 0, 255) is red in BGR order; each cross is 30 by 30 with thickness 2.
                    ImageDraw.GenericDraw.DrawCross(ref _ImageOut, _CrossSection.BaseIntersectionPoint.X, _CrossSection.BaseIntersectionPoint.Y, 30, 30, new Bgr(0, 0, 255), 2);
                    ImageDraw.GenericDraw.DrawCross(ref _ImageOut, _CrossSection.OpeningIntersectionPoint.X, _CrossSection.OpeningIntersectionPoint.Y, 30, 30, new Bgr(0, 0, 255), 2);

                    // write values
                    if (x == IndexCrossSection && _CrossSection.Measure != double.MinValue)
                    {

                        // Convert.ToInt32 rounds half to even: 12.5 becomes 12 and 13.5 becomes
                        // 14.
                        int _ValPixel = Convert.ToInt32(_CrossSection.Measure);
                        // Pixel length times the camera's millimetre factor, rounded to three
                        // decimals: 120.4 pixels at 0.05 gives 6.02.
                        double _ValDm = Math.Round(_CrossSection.Measure * MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM, 3);

                        int _AcqOk = _CrossSection.TotalAcqOk;
                        int _AcqErr = _CrossSection.TotalAcqErr;

                        // Start find deviation
                        double _RawDevPixel = GetCrossSectionSet[x].GetDeviation();
                        double _DevMM = Math.Round(_RawDevPixel * MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM, 3);
                        // The cast truncates, so a deviation of 2.9 pixels shows as 2.
                        int _DevPixelI = (int)_RawDevPixel;

                        // Find time and fps number

                        Utility.GetTimes(_AcqOk, out string _Time, out string _FpsS);

                        // Values are copied into locals first; the label update is queued on the
                        // label's dispatcher at Background priority instead of being set directly.
                        MyPage.LblPixelCrossSection.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MyPage.LblPixelCrossSection.Content = (_ValPixel.ToString(MyWindow.NewProvider) + " (D: " + _DevPixelI.ToString() + ")");
                            MyPage.LblMMCrossSection.Content = (_ValDm.ToString(MyWindow.NewProvider) + " (D: " + _DevMM.ToString(MyWindow.NewProvider) + ")");
                            MyPage.LblOkCrossSection.Content = (_AcqOk.ToString() + "    " + _Time + " " + _FpsS);
                            MyPage.LblErrCrossSection.Content = (_AcqErr.ToString());
                        }), System.Windows.Threading.DispatcherPriority.Background);
                    }
                }
                else
                {
                    // A failed or non-live reading still updates the counters for the selected
                    // line, with "***" in place of both measurements.
                    if (x == IndexCrossSection)
                    {
                        int _AcqOk = _CrossSection.TotalAcqOk;
                        int _AcqErr = _CrossSection.TotalAcqErr;

                        MyPage.LblPixelCrossSection.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MyPage.LblPixelCrossSection.Content = "***";
                            MyPage.LblMMCrossSection.Content = "***";
                            MyPage.LblOkCrossSection.Content = _AcqOk.ToString();
                            MyPage.LblErrCrossSection.Content = (_AcqErr.ToString());
                        }), System.Windows.Threading.DispatcherPriority.Background);
                    }
                }
            }
            // The annotated image replaces the window's displayed image.
            MyWindow.PxVisionImage.Image = _ImageOut;
        }
        #endregion


        // COMBO
        #region Combo
        // _SET COMBO
        private void _SetCombo()
        {
            // The combo reports selection changes to _IndexChanged.
            _ComboCount = new ComboCount(MyWindow, MyPage.GridCombo, "Cross Section Selected", _IndexChanged);
            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyCrossSection.CrossSectionNumber);
        }


        // INDEX CHANGED
        private void _IndexChanged(int _Index)
        {
            IndexCrossSection = _Index;
        }

        #endregion


        // SET DEFAULT
        internal void SetDefaultCrossSection()
        {
            // Handlers are detached while defaults load and parameters refresh, then reattached,
            // so afterwards they are subscribed regardless of the prior state.
            _DisableEvents();
            MyWindow.MyVisionDirector.MyPxCore.MyCrossSection.SetDefault();
            _SetCrossSectionParametersValues();
            _EnableEvents();
        }


        // GET FRAMES
        private void _StartCrossSectionTest()
        {
            // Hands _GetFrames to the test runner as the per-frame work of this tab.
            Utility.StartTest(_GetFrames);
        }

        // GET FRAME CROSS
        private void _GetFrames()
        {
            try
            {
                // DATA CROSS SECTION
                PxCrossSectionSet[] _CrossSection;
                Image<Bgr, Byte> _ImageOutBgr;
                PxVisionError _Error;
                if (Utility.MultiFrame)
                {
                    // In multi-frame mode the window's current frame is measured; otherwise null
                    // is passed and no input frame is supplied.
                    _FrameCapture = MyWindow.FrameCapture;
                    _Error = GetDataCrossSection(_FrameCapture, out _CrossSection, out _ImageOutBgr);
                }
                else _Error = GetDataCrossSection(null, out _CrossSection, out _ImageOutBgr);
                // The output copy is kept before the error check, so a failed measurement still
                // updates the image that later redraws use.
                _OffImage = _ImageOutBgr.Clone();
                if (_Error != PxVisionError.VisionNoError) return;
                MyWindow.PutImageInVision(_ImageOutBgr);
                // Draws on the image just put into the vision view, adding intersection points and
                // readings.
                _ShowDraw(false);

            }
            catch
            {

            }
        }



        // DATA CROSS SECTION
        private PxVisionError GetDataCrossSection(Mat InputImage, out PxCrossSectionSet[] CrossSection, out Image<Bgr, Byte> ImageOut)
        {
            PxVisionError _Error = MyWindow.MyVisionDirector.MyCrossSection.GetCrossSection(InputImage, out CrossSection, out Mat _SaveImage);
            // The library returns a Mat; it is converted to a BGR byte image for drawing.
            ImageOut = _SaveImage.ToImage<Bgr, Byte>();
            // A separate copy is kept in the window, so lines drawn later on ImageOut do not alter
            // it.
            MyWindow.SaveOriginalImageOut = ImageOut.Clone();
            return _Error;
        }




        // SET PARAMETERS
        private void _SetParamatersValues()
        {
            _SetCrossSectionParametersValues();
            // Parameters are loaded before the handlers are attached.
            _EnableEvents();
        }

        // SET PARAMETERS VALUES
        private void _SetCrossSectionParametersValues()
        {
            MyWindow.SetFilterPar();
        }



        // DISABLE EVENTS
        private void _DisableEvents()
        {
            // Each handler removed here is added back by _EnableEvents; the two lists must be kept
            // in step.
            MyWindow.DisableEvents();
            MyPage.BtnRemove.Click -= BtnRemove_Click;
            MyPage.BtnAdd.Click -= BtnAdd_Click;
            MyPage.CheckBlack.Click -= CheckBlack_Click;
            MyPage.CheckInside.Click -= CheckInside_Click;
            MyPage.BtnGetByMouse.Click -= BtnGetByMouse_Click;
            MyPage.BtnSetPosition.Click -= BtnSetPosition_Click;
            MyPage.BtnResetData.Click -= BtnResetData_Click;
            MyPage.BtnMove.Click -= BtnMove_Click;
            MyPage.BtnSetAngle.Click -= BtnSetAngle_Click;
            
            MyWindow.CaptureIsFinished -= MyWindow_CaptureIsFinished;
            MyWindow.CaptureStartStop -= MyWindow_CaptureStartStop;
        }

        // ENABLE EVENTS
        private void _EnableEvents()
        {
            MyWindow.EnableEvents();
            MyPage.BtnRemove.Click += BtnRemove_Click;
            MyPage.BtnAdd.Click += BtnAdd_Click;
            MyPage.CheckBlack.Click += CheckBlack_Click;
            MyPage.CheckInside.Click += CheckInside_Click;
            MyPage.BtnGetByMouse.Click += BtnGetByMouse_Click;
            MyPage.BtnSetPosition.Click += BtnSetPosition_Click;
            MyPage.BtnResetData.Click += BtnResetData_Click;
            MyPage.BtnMove.Click += BtnMove_Click;
            MyPage.BtnSetAngle.Click += BtnSetAngle_Click;
            
            MyWindow.CaptureIsFinished += MyWindow_CaptureIsFinished;
            MyWindow.CaptureStartStop += MyWindow_CaptureStartStop;
        }

        private void _Translate()
        {
        }
    }
}
