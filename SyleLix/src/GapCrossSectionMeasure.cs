/*
 * Lets the user edit the gap cross-section probes kept in the vision director's list, and draws
 * their results over the camera image. Activating the tab does several things: it clears the
 * selection, starts the test loop through StartAll, loads filter parameters, subscribes the page
 * handlers and selects the first probe if one exists. Deactivating it removes those handlers. The
 * editing handlers write into the set picked by IndexGapCrossSection, then call _ShowDraw and
 * _ShowData to repaint the overlay and refresh the fields and sliders. While a test runs,
 * _GetFrames measures each frame and keeps a clone in _OffImage, so the overlay can be redrawn
 * after capture stops in multi-frame mode. Result labels are updated through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using ImageDraw;
using NorreVo;

namespace SyleLix
{
    public class GapCrossSectionMeasure : BaseTab
    {
        /// <summary>
        /// _ShowData binds each slider with SetTarget to a named property of the selected set or of
        /// its ProbePar, so moving a slider edits that set directly.
        /// </summary>
        private SliderSetting _SliderPressureLow;
        private SliderSetting _SliderPixelNoise;
        private SliderSetting _SliderPressureHigh;
        private SliderSetting _SliderMinGap;
        private SliderSetting _SliderGray;
        private StandardButtons _BtnDef;

        /// <summary>
        /// The combo has one entry per set, and its selection callback _IndexChanged feeds
        /// IndexGapCrossSection.
        /// </summary>
        private ComboCount _ComboCount;

        private readonly MainWindow MyWindow;

        /// <summary>
        /// In multi-frame mode _GetFrames replaces this with the window's current frame every cycle
        /// before measuring.
        /// </summary>
        private Mat _FrameCapture;
        /// <summary>
        /// Holds a clone of the last measured frame. _ShowDraw draws on a copy of it when capture
        /// is stopped in multi-frame mode. While it is null, _ShowDraw draws nothing in that mode.
        /// </summary>
        private Image<Bgr, Byte> _OffImage = null;

        /// <summary>
        /// The setter assigns this at its end, so during activation the getter still returns the
        /// previous state.
        /// </summary>
        private bool _Activate;
        /// <summary>
        /// A value of -1 means no set is selected. The default of 0 means the constructor's -1
        /// assignment counts as a change.
        /// </summary>
        private int _IndexGapCrossSection;
        /// <summary>
        /// The last click position in image coordinates, which _ShowDraw(true) uses to hit-test the
        /// probe handles.
        /// </summary>
        private int _MouseClickX, _MouseClickY;

        public GapCrossSectionMeasure(MainWindow _MyWindow) : base(_MyWindow)
        {
            MyWindow = _MyWindow;

            _FrameCapture = new Mat();

            _Translate();

            // Setting -1 hides the editing grid and disables the selection-dependent buttons.
            // _ShowData returns early on -1, so no set is read before the combo and sliders exist.
            IndexGapCrossSection = -1;

            _SetCombo();
            _SetSlider();
            _SetDefaultBtn();

            // This subscription lasts for the object's lifetime. The page and capture handlers are
            // instead added and removed in _EnableEvents and _DisableEvents.
            MyWindow.MenuClose += MyWindow_MenuClose;
        }

        private void MyWindow_MenuClose(object sender, EventArgs e)
        {
            // Deactivates only when the tab is active, so closing the menu from another tab leaves
            // this tab untouched.
            if (Activate)
                Activate = false;
        }

        private void BtnSetAngle_Click(object sender, RoutedEventArgs e)
        {
            _SetPositionByAngle();
        }
        private void BtnMove_Click(object sender, RoutedEventArgs e)
        {
            // Gives the set count and _GetMouseDown to ElementManipulation, so presses on the
            // image come back here as click positions for handle hit-testing.
            ElementManipulation.SetMoveObj(GetGapCrossSectionSet.Count, _GetMouseDown, MyPage.BtnMove, null);

            _ShowDraw(false);
        }

        private void BtnResetData_Click(object sender, RoutedEventArgs e)
        {
            // Clears the stored measurement data of the selected set and also calls
            // Utility.ResetInternalData.
            GetGapCrossSectionSet[IndexGapCrossSection].ResetData();

            Utility.ResetInternalData();
        }

        private void BtnSetPosition_Click(object sender, RoutedEventArgs e)
        {
            _SetGapCrossPosition();
        }

        private void BtnGetByMouse_Click(object sender, RoutedEventArgs e)
        {
            _GetByMouse();
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            _AddGapCrossSection();
        }

        private void CheckInside_Click(object sender, RoutedEventArgs e)
        {
            _WriteInside();
        }

        private void CheckBlack_Click(object sender, RoutedEventArgs e)
        {
            _WriteDark();
        }

        /// <summary>
        /// The flag e is true when capture starts. Add, remove and mouse capture stay disabled
        /// while it runs, and any move mode is cancelled.
        /// </summary>
        private void MyWindow_CaptureStartStop(object sender, bool e)
        {
            // Writes the inverse of e, so stopping capture re-enables these buttons even when no
            // set is selected.
            MyPage.BtnAdd.IsEnabled = !e;
            MyPage.BtnRemove.IsEnabled = !e;
            MyPage.BtnGetByMouse.IsEnabled = !e;
            if (e)
                ElementManipulation.NoMoveObj(MyPage.BtnMove);
        }

        private void MyWindow_CaptureIsFinished(object sender, bool e)
        {
            _ShowDraw(false);
        }

        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            _RemoveGapCrossSection();
        }

        #region PROPERTIES

        /// <summary>
        /// Returns the live list owned by the vision director, so Add and RemoveAt here change
        /// which sets get measured.
        /// </summary>
        internal List<PxGapCrossSectionSet> GetGapCrossSectionSet
        {
            get { return MyWindow.MyVisionDirector.MyGapCrossSection.GetGapCrossSectionSetted; }
        }

        /// <summary>
        /// Picking -1 always reapplies the hidden state. Any other value returns early if it is
        /// already selected, so reselecting the same index does not refresh the fields.
        /// </summary>
        private int IndexGapCrossSection
        {
            get { return _IndexGapCrossSection; }
            set
            {
                if (value == -1)
                {
                    MyPage.GridSetGapCrossSection.Visibility = Visibility.Hidden;
                    MyPage.BtnRemove.IsEnabled = false;
                    MyPage.LblIdxCrossSection.Content = "**";
                    MyPage.BtnGetByMouse.IsEnabled = false;
                }
                else
                {
                    if (value == _IndexGapCrossSection)
                        return;

                    MyPage.GridSetGapCrossSection.Visibility = Visibility.Visible;
                    // Remove and By Mouse are enabled only when no capture is running, matching
                    // MyWindow_CaptureStartStop.
                    if (!MyWindow.CaptureIsStart)
                    {
                        MyPage.BtnRemove.IsEnabled = true;
                        MyPage.BtnGetByMouse.IsEnabled = true;
                    }

                    // The label is 1-based, so index 2 shows "3".
                    MyPage.LblIdxCrossSection.Content = (value + 1).ToString();
                }

                _IndexGapCrossSection = value;

                _ShowData();
            }
        }

        internal bool Activate
        {
            get { return _Activate; }
            set
            {
                // Updates the base class before the tab-specific work, on both activation and
                // deactivation.
                base.Activate = value;

                if (!value)
                    _DisableEvents();
                else
                {
                    // Resetting to -1 first makes the later selection of 0 a real change in the
                    // setter, so the fields are refreshed.
                    IndexGapCrossSection = -1;

                    MyWindow.StartAll(_StartGapCrossSectionTest, MyWindow.GapCrossSectionTab);

                    // Loads the filter parameters and then subscribes the page and capture
                    // handlers.
                    _SetParamatersValues();
                    MyWindow.AllFilters = true;

                    if (MyWindow.MyVisionDirector.MyGapCrossSection.GapCrossSectionNumber > 0)
                    {
                        _ComboCount.SelectedIndex = 0;
                        _IndexChanged(0);
                    }

                    _ShowDraw(false);

                    // Move operations in ElementManipulation repaint through this tab's Redraw.
                    ElementManipulation.Redraw = Redraw;

                    MyWindow.DisableAllRegion();
                }

                _Activate = value;
            }
        }

        private GapCrossSectionPage MyPage
        {
            get { return MyWindow.MyGapCrossSectionPage; }
        }

        #endregion

        #region OBJECT WAY

        private void _Exit()
        {
            // StandardButtons calls this through its exit button.
            Activate = false;
        }

        private void _Default()
        {
            SetDefaultCrossSection();
        }

        #endregion

        #region INIT

        private void _SetDefaultBtn()
        {
            // Gives the shared exit/default button bar the _Exit and _Default callbacks.
            _BtnDef = new StandardButtons(MyWindow, MyPage.BtnDefGrid, _Exit, _Default);
        }

        private void _SetSlider()
        {
            _SliderPixelNoise = new SliderSetting(MyWindow, null, MyPage.GridPixelNoise, null, "Pixel Noise", 1, 100, 1, 0);
            _SliderPressureHigh = new SliderSetting(MyWindow, null, MyPage.GridPressureHigh, null, "Pressure High", 1, 100, 1, 0);
            _SliderPressureLow = new SliderSetting(MyWindow, null, MyPage.GridPressureLow, null, "Pressure Low", 1, 100, 1, 0);
            _SliderMinGap = new SliderSetting(MyWindow, null, MyPage.GridMinGap, null, "Min Gap", 0, 500, 0, 0);
            _SliderGray = new SliderSetting(MyWindow, null, MyPage.GridGray, null, "Gray Value", 0, 255, 2, 0);

            // Paints the gray slider's background as a diagonal black-to-white gradient.
            System.Windows.Media.LinearGradientBrush _MyBrush = new System.Windows.Media.LinearGradientBrush(System.Windows.Media.Color.FromRgb(0, 0, 0), System.Windows.Media.Color.FromRgb(255, 255, 255), new System.Windows.Point(0, 0), new System.Windows.Point(1, 1));

            _SliderGray.SliderValue.Background = _MyBrush;
        }

        internal void Redraw()
        {
            _ShowDraw(false);
            _ShowData();
        }

        #endregion

        #region ALGORITM

        /// <summary>
        /// Any parse failure or bad index is swallowed by the empty catch. Width is written before
        /// the angle is parsed, so a bad angle leaves the new width set but not redrawn.
        /// </summary>
        private void _SetPositionByAngle()
        {
            try
            {
                int _OpeningMM = int.Parse(MyPage.TxtOpening.Text);

                GetGapCrossSectionSet[IndexGapCrossSection].Width = _OpeningMM;

                // Parses with the window's NewProvider, the same format provider _ShowData uses to
                // write this field.
                double _Angle = double.Parse(MyPage.TxtBaseAngle.Text, MyWindow.NewProvider);

                GetGapCrossSectionSet[IndexGapCrossSection].SetPositionByAngle(_Angle, true);

                _ShowDraw(false);
                _ShowData();
            }
            catch { }
        }

        /// <summary>
        /// Converts the control point into image coordinates before hit-testing.
        /// </summary>
        private void _GetMouseDown(System.Drawing.Point _P)
        {
            int _X, _Y;
            MouseFunctions.ConvertPoint(_P, out _X, out _Y);

            _GetClickIdx(_X, _Y);
        }

        private void _GetClickIdx(int _X, int _Y)
        {
            _MouseClickX = _X;
            _MouseClickY = _Y;

            // Redraws with click testing on, so the handle under the stored point can be picked.
            _ShowDraw(true);
        }

        private void _WriteInside()
        {
            // IsChecked is a nullable bool, so an indeterminate state counts as false.
            if (MyPage.CheckInside.IsChecked == true)
                GetGapCrossSectionSet[IndexGapCrossSection].Inside = true;
            else
                GetGapCrossSectionSet[IndexGapCrossSection].Inside = false;

            _ShowDraw(false);
        }

        private void _WriteDark()
        {
            // Same nullable handling as _WriteInside: only an explicit true sets Dark.
            if (MyPage.CheckBlack.IsChecked == true)
                GetGapCrossSectionSet[IndexGapCrossSection].ProbePar.Dark = true;
            else
                GetGapCrossSectionSet[IndexGapCrossSection].ProbePar.Dark = false;

            _ShowDraw(false);
        }

        private void _SetGapCrossPosition()
        {
            // Utility reads the four coordinate text boxes into the selected set.
            Utility.SetObjectPosition(MyPage.TxtStartX, MyPage.TxtStartY, MyPage.TxtEndX, MyPage.TxtEndY, GetGapCrossSectionSet[IndexGapCrossSection]);

            _ShowDraw(false);
        }

        private void _AddGapCrossSection()
        {
            // Adding is refused during capture, which also disables this button.
            if (MyWindow.CaptureIsStart)
                return;

            PxGapCrossSectionSet _PxGapCrossSectionSet = new PxGapCrossSectionSet();

            // The new set keeps its constructor defaults until edited.
            MyWindow.MyVisionDirector.MyGapCrossSection.GetGapCrossSectionSetted.Add(_PxGapCrossSectionSet);

            _ShowDraw(false);

            // Rebuilds the combo and selects the last entry, which selects the new set through
            // _IndexChanged. For example, with two sets the count becomes 3 and index 2 is
            // selected, shown as "3".
            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyGapCrossSection.GapCrossSectionNumber);
            _ComboCount.SelectedIndex = MyWindow.MyVisionDirector.MyGapCrossSection.GapCrossSectionNumber - 1;
        }

        private void _GetByMouse()
        {
            // Cancels move mode first so that handle dragging and line capture do not both react
            // to the mouse.
            ElementManipulation.NoMoveObj(MyPage.BtnMove);

            Utility.GetByMouse(MyPage.BtnGetByMouse, _GetLine, 3);

        }

        /// <summary>
        /// The last two arguments are offsets from the start point and are turned into absolute end
        /// coordinates. For example, a start of (100,50) with an offset of (40,-10) gives an end of
        /// (140,40).
        /// </summary>
        private bool _GetLine(int _X, int _Y, int _X1, int _Y1)
        {
            _X1 = _X + _X1;
            _Y1 = _Y + _Y1;

            // Restores the button caption once a line has been captured.
            MyPage.BtnGetByMouse.Content = "By Mouse";

            GetGapCrossSectionSet[IndexGapCrossSection].StartX = _X;
            GetGapCrossSectionSet[IndexGapCrossSection].StartY = _Y;
            GetGapCrossSectionSet[IndexGapCrossSection].EndX = _X1;
            GetGapCrossSectionSet[IndexGapCrossSection].EndY = _Y1;

            _ShowDraw(false);
            _ShowData();

            return false;
        }

        /// <summary>
        /// Asks for confirmation. On Yes it removes the set, clears the selection and rebuilds the
        /// combo. Later sets move down one index, and the first remaining set is selected if any
        /// are left.
        /// </summary>
        private void _RemoveGapCrossSection()
        {
            if (IndexGapCrossSection == -1)
                return;

            string _Str = "Remove the Gap Cross Section [" + (IndexGapCrossSection + 1).ToString() + "] ?";

            MessageBoxResult ResultMessage = MessageBox.Show(_Str, "SYLELIX", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxOptions.ServiceNotification);

            if (ResultMessage == MessageBoxResult.Yes)
            {
                GetGapCrossSectionSet.RemoveAt(IndexGapCrossSection);
                IndexGapCrossSection = -1;

                _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyGapCrossSection.GapCrossSectionNumber);

                if (MyWindow.MyVisionDirector.MyGapCrossSection.GapCrossSectionNumber > 0)
                    _ComboCount.SelectedIndex = 0;

                _ShowDraw(false);
            }
        }

        /// <summary>
        /// The text fields come from ReadGapCrossSectionSetting, while the sliders are bound to the
        /// list entry at the same index.
        /// </summary>
        private void _ShowData()
        {
            if (IndexGapCrossSection == -1)
                return;

            PxGapCrossSectionSet _PxGapCrossSectionSet = MyWindow.MyVisionDirector.MyGapCrossSection.ReadGapCrossSectionSetting(IndexGapCrossSection);

            MyPage.TxtStartX.Text = _PxGapCrossSectionSet.StartX.ToString();
            MyPage.TxtStartY.Text = _PxGapCrossSectionSet.StartY.ToString();
            MyPage.TxtEndX.Text = _PxGapCrossSectionSet.EndX.ToString();
            MyPage.TxtEndY.Text = _PxGapCrossSectionSet.EndY.ToString();

            // The angle is rounded to one decimal with NewProvider, so 37.46 shows as "37.5",
            // which _SetPositionByAngle parses back with the same provider.
            MyPage.TxtBaseAngle.Text = Math.Round(_PxGapCrossSectionSet.GetAngleStartToEnd(true), 1).ToString(MyWindow.NewProvider);
            MyPage.TxtOpening.Text = _PxGapCrossSectionSet.Width.ToString();

            if (_PxGapCrossSectionSet.ProbePar.Dark)
                MyPage.CheckBlack.IsChecked = true;
            else
                MyPage.CheckBlack.IsChecked = false;

            if (_PxGapCrossSectionSet.Inside)
                MyPage.CheckInside.IsChecked = true;
            else
                MyPage.CheckInside.IsChecked = false;

            _SliderPixelNoise.SetTarget(GetGapCrossSectionSet[IndexGapCrossSection].ProbePar, "PixelNoise", GetGapCrossSectionSet[IndexGapCrossSection].ProbePar.PixelNoise);
            _SliderPressureHigh.SetTarget(GetGapCrossSectionSet[IndexGapCrossSection], "PixelPressureHigh", GetGapCrossSectionSet[IndexGapCrossSection].PixelPressureHigh);
            _SliderPressureLow.SetTarget(GetGapCrossSectionSet[IndexGapCrossSection], "PixelPressureLow", GetGapCrossSectionSet[IndexGapCrossSection].PixelPressureLow);
            _SliderMinGap.SetTarget(GetGapCrossSectionSet[IndexGapCrossSection], "GapMinValue", GetGapCrossSectionSet[IndexGapCrossSection].GapMinValue);
            _SliderGray.SetTarget(GetGapCrossSectionSet[IndexGapCrossSection].ProbePar, "GrayValue", GetGapCrossSectionSet[IndexGapCrossSection].ProbePar.GrayValue);
        }

        /// <summary>
        /// Takes the live vision image when capture runs or multi-frame mode is off. Otherwise it
        /// draws on a clone of _OffImage, so overlays do not build up on the stored frame over
        /// repeated redraws. Nothing is drawn when there are no sets or no stored frame.
        /// </summary>
        private void _ShowDraw(bool _IsGetClick)
        {
            if (MyWindow.MyVisionDirector.MyGapCrossSection.GapCrossSectionNumber == 0)
                return;

            Image<Bgr, Byte> _Image;

            if (MyWindow.CaptureIsStart || !Utility.MultiFrame)
                _Image = (Image<Bgr, Byte>)MyWindow.PxVisionImage.Image;
            else
            {
                if (_OffImage != null)
                    _Image = _OffImage.Clone();
                else
                    return;
            }

            if (_Image == null)
                return;

            for (int _Idx = 0; _Idx < MyWindow.MyVisionDirector.MyGapCrossSection.GapCrossSectionNumber; _Idx++)
            {
                PxGapCrossSectionSet _GapCrossSection = MyWindow.MyVisionDirector.MyGapCrossSection.ReadGapCrossSectionSetting(_Idx);

                // Every set is drawn, not only the selected one, so all probes stay visible while
                // one is edited.
                MeasureDraw.DrawGapCrossSection(_Image, _GapCrossSection, _Idx, MyWindow.CaptureIsStart || !Utility.MultiFrame, ElementManipulation.MoveObject);

                // Click testing stops after the first set whose handle is hit, so overlapping
                // handles resolve to the lowest index.
                if (_IsGetClick)
                    if (ElementManipulation.GetHandleClick(_MouseClickX, _MouseClickY, _Idx, 11))
                        _IsGetClick = false;

                // Results are shown only for a successful measurement on a live or single-frame
                // image. Stale results are not shown over a stored multi-frame image.
                if (_GapCrossSection.GetOk && (MyWindow.CaptureIsStart || !Utility.MultiFrame))
                {
                    if (_Idx == IndexGapCrossSection)
                        if (_GapCrossSection.MeasureMin != double.MinValue && _GapCrossSection.MeasureMax != double.MinValue)
                        {
                            // Convert.ToInt32 rounds to the nearest even integer, so 12.5 becomes
                            // 12, while the deviations below are truncated by the cast.
                            int _ValMinPixel = Convert.ToInt32(_GapCrossSection.MeasureMin);
                            int _ValMaxPixel = Convert.ToInt32(_GapCrossSection.MeasureMax);

                            // Millimetres are pixels times the camera conversion factor, rounded
                            // to three decimals. For example, 120.4 px at 0.05 gives 6.02.
                            double _ValMinMM = Math.Round(_GapCrossSection.MeasureMin * MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM, 3);
                            double _ValMaxMM = Math.Round(_GapCrossSection.MeasureMax * MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM, 3);

                            int _AcqOk = _GapCrossSection.TotalAcqOk;
                            int _AcqErr = _GapCrossSection.TotalAcqErr;

                            string _Time, _FpsS;

                            double _DeviationMin = _GapCrossSection.GetDeviationGapMin();
                            double _DeviationMax = _GapCrossSection.GetDeviationGapMax();

                            double _DevMinMM = Math.Round(_DeviationMin * MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM, 3);
                            double _DevMaxMM = Math.Round(_DeviationMax * MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM, 3);

                            int _DevPixelMinI = (int)_DeviationMin;
                            int _DevPixelMaxI = (int)_DeviationMax;

                            // Utility derives the time and frame-rate texts from the OK
                            // acquisition count.
                            Utility.GetTimes(_AcqOk, out _Time, out _FpsS);

                            // Values are copied into locals first, and the labels are set with
                            // BeginInvoke at Background priority, so the UI update does not read
                            // the set later.
                            MyPage.LblPixelCrossSection.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                MyPage.LblPixelCrossSection.Content = "Min: " + _ValMinPixel + " Max: " + _ValMaxPixel + " (Dmin: " + _DevPixelMinI + ") (Dmax: " + _DevPixelMaxI + ")";
                                MyPage.LblMMCrossSection.Content = "Min: " + _ValMinMM.ToString(MyWindow.NewProvider) + " Max: " + _ValMaxMM.ToString(MyWindow.NewProvider) + " (Dmin: " + _DevMinMM.ToString(MyWindow.NewProvider) + ") (Dmax: " + _DevMaxMM.ToString(MyWindow.NewProvider) + ")";

                                MyPage.LblOkCrossSection.Content = (_AcqOk).ToString() + "    " + _Time + " " + _FpsS;
                                MyPage.LblErrCrossSection.Content = (_AcqErr).ToString();
                            }), System.Windows.Threading.DispatcherPriority.Background);
                        }
                }
                else
                {
                    // For the selected set without a usable result, the measurement labels show
                    // "***" but the OK and error counts are still updated.
                    if (_Idx == IndexGapCrossSection)
                    {
                        int _AcqOk = _GapCrossSection.TotalAcqOk;
                        int _AcqErr = _GapCrossSection.TotalAcqErr;

                        MyPage.LblPixelCrossSection.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MyPage.LblPixelCrossSection.Content = "***";
                            MyPage.LblMMCrossSection.Content = "***";

                            MyPage.LblOkCrossSection.Content = (_AcqOk).ToString();
                            MyPage.LblErrCrossSection.Content = (_AcqErr).ToString();
                        }), System.Windows.Threading.DispatcherPriority.Background);
                    }
                }
            }

            // Writes the drawn image back so the viewer shows the overlays.
            MyWindow.PxVisionImage.Image = _Image;
        }

        private void _SetCombo()
        {
            // The combo reports selection changes through _IndexChanged.
            _ComboCount = new ComboCount(MyWindow, MyPage.GridCombo, "GapCross Index Selected", _IndexChanged);

            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyGapCrossSection.GapCrossSectionNumber);
        }

        private void _IndexChanged(int _Index)
        {
            IndexGapCrossSection = _Index;
        }


        internal void SetDefaultCrossSection()
        {
            // Handlers are detached while defaults are written and parameters reloaded, so the
            // programmatic updates do not run the click handlers. They are reattached afterwards.
            _DisableEvents();

            // Reaches the gap cross-section object through MyPxCore, not through MyVisionDirector
            // as elsewhere in this class.
            MyWindow.MyVisionDirector.MyPxCore.MyGapCrossSection.SetDefault();

            _SetCrossSectionParametersValues();

            _EnableEvents();
        }

        private void _StartGapCrossSectionTest()
        {
            // Utility.StartTest is given _GetFrames as the routine that processes each frame.
            Utility.StartTest(_GetFrames);
        }

        private void _GetFrames()
        {
            try
            {
                Image<Bgr, Byte> _ImageOut;

                PxCore.PxVisionError _Error;
                PxGapCrossSectionSet[] _GapCrossSection;

                // In multi-frame mode the window's captured frame is measured. Otherwise null is
                // passed as the input image.
                if (Utility.MultiFrame)
                {
                    _FrameCapture = MyWindow.FrameCapture;

                    _Error = GetDataGapCrossSection(_FrameCapture, out _GapCrossSection, out _ImageOut);
                }
                else
                    _Error = GetDataGapCrossSection(null, out _GapCrossSection, out _ImageOut);

                // The clone is taken before the error check, so even a failed frame becomes the
                // source for redraws after capture stops.
                _OffImage = _ImageOut.Clone();

                // On a vision error the frame is not shown and no overlay is drawn. Exceptions are
                // swallowed by the empty catch.
                if (_Error != PxCore.PxVisionError.VisionNoError)
                    return;

                MyWindow.PutImageInVision(_ImageOut);

                _ShowDraw(false);
            }
            catch { }
        }

        private PxCore.PxVisionError GetDataGapCrossSection(Mat InputImage, out PxGapCrossSectionSet[] GapCrossSection, out Image<Bgr, Byte> ImageOut)
        {
            Mat _ImageOut;
            PxCore.PxVisionError _Ret = MyWindow.MyVisionDirector.MyGapCrossSection.GetGapCrossSection(InputImage, out GapCrossSection, out _ImageOut);

            // Converts the Mat result to an Emgu Image for drawing and display.
            ImageOut = _ImageOut.ToImage<Bgr, Byte>();
            // Keeps a separate clone, so later drawing on ImageOut does not alter the saved copy.
            MyWindow.SaveOriginalImageOut = ImageOut.Clone();

            return _Ret;
        }

        private void _SetParamatersValues()
        {
            // The parameters are loaded before handlers are attached, so loading does not trigger
            // them.
            _SetCrossSectionParametersValues();

            _EnableEvents();
        }

        private void _SetCrossSectionParametersValues()
        {
            // Filter parameters are loaded through the window, not per set.
            MyWindow.SetFilterPar();
        }

        private void _DisableEvents()
        {
            // This must mirror _EnableEvents handler for handler. A handler left attached here
            // would be attached twice on the next activation and then run twice per click.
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

        /// <summary>
        /// Each call adds one subscription per handler, so it must always pair with a
        /// _DisableEvents call, as in SetDefaultCrossSection and the Activate setter.
        /// </summary>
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

        #endregion

        private void _Translate()
        {
        }
    }
}
