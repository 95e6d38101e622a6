/*
 * Drives the probe-angle measurement tab: it edits a shared list of PxProbeAngleSet entries held
 * by the vision director, draws every entry over the current image and reports the selected
 * entry's results on the page. Activating the tab resets the selection, starts capture with
 * _StartProbeAngleTest, wires the page's button and capture handlers and selects the first entry;
 * deactivating unwires them. Each processing pass measures in _GetFrames, keeps a copy of the
 * output in _OffImage and redraws through _ShowDraw. IndexProbeAngle is the shared selection: -1
 * means none, and most editing handlers index the list with it, so they expect an entry to be
 * selected.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using NorreVo;
using PxVisionDirector;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static SyleLix.MainWindow;
using Math = System.Math;
using Color = System.Windows.Media.Color;

namespace SyleLix
{
    public class ProbeAngleMeasure : BaseTab
    {
        /// <summary>
        /// Created in _SetSlider and rebound to the selected entry's ProbePar in _ShowData each
        /// time the selection changes.
        /// </summary>
        private SliderSetting _SliderPressure;
        private SliderSetting _SliderPixelNoise;
        private SliderSetting _SliderGray;

        private StandardButtons _BtnDef;

        /// <summary>
        /// Index picker whose selection callback is _IndexChanged, so setting SelectedIndex moves
        /// IndexProbeAngle.
        /// </summary>
        private ComboCount _ComboCount;
        /// <summary>
        /// The list itself: adding and removing act on it directly, while loops and the combo take
        /// their count from ProbeAngleNumber.
        /// </summary>
        internal List<PxProbeAngleSet> GetProbeAngleSet { get => MyWindow.MyVisionDirector.MyProbeAngle.GetProbeAngleSetted; }
        private readonly MainWindow MyWindow;
        /// <summary>
        /// Starts as an empty Mat and is replaced by the window's frame on each multi-frame pass in
        /// _GetFrames.
        /// </summary>
        private Mat _FrameCapture;
        private bool _Activate;
        internal int IndexProbeAngle
        {
            get => _IndexProbeAngle;
            set
            {
                // -1 is applied even when it is already current, so the grid is hidden and the
                // remove and mouse-pick buttons disabled every time.
                if (value == -1)
                {
                    MyPage.GridSetProbeAngle.Visibility = Visibility.Hidden;
                    MyPage.BtnRemove.IsEnabled = false;
                    MyPage.LblIdxProbeAngle.Content = "**";
                    MyPage.BtnGetByMouse.IsEnabled = false;
                }
                else
                {
                    // Reselecting the current entry does nothing, not even a data refresh; callers
                    // that need a refresh set -1 first.
                    if (value == _IndexProbeAngle) return;
                    MyPage.GridSetProbeAngle.Visibility = Visibility.Visible;
                    // Remove and mouse-pick are only enabled while capture is stopped;
                    // MyWindow_CaptureStartStop toggles them later.
                    if (!MyWindow.CaptureIsStart)
                    {
                        MyPage.BtnRemove.IsEnabled = true;
                        MyPage.BtnGetByMouse.IsEnabled = true;
                    }
                    // The label is 1-based: index 0 shows 1.
                    MyPage.LblIdxProbeAngle.Content = (value + 1).ToString();
                }
                _IndexProbeAngle = value;
                // Refreshes the text boxes and sliders; _ShowData returns at once for -1.
                _ShowData();
            }
        }
        /// <summary>
        /// Hides BaseTab's Activate with this class's own flag while still forwarding every value
        /// to base.Activate.
        /// </summary>
        internal bool Activate
        {
            get { return _Activate; }
            set
            {
                base.Activate = value;
                if (!value) _DisableEvents();
                else
                {
                    // Reset first so that selecting index 0 below is not skipped as unchanged by
                    // the IndexProbeAngle setter.
                    IndexProbeAngle = -1;
                    MyWindow.StartAll(_StartProbeAngleTest, MyWindow.ProbeAngleTab);
                    // Applies filter parameters and wires the page handlers; _DisableEvents on
                    // deactivation is its counterpart, so activation and deactivation must
                    // alternate or each handler would be attached twice.
                    _SetParamatersValues();
                    MyWindow.AllFilters = true;
                    // With at least one entry the first is selected through the combo and also set
                    // directly, so its fields are filled.
                    if (MyWindow.MyVisionDirector.MyProbeAngle.ProbeAngleNumber > 0)
                    {
                        _ComboCount.SelectedIndex = 0;
                        _IndexChanged(0);
                    }
                    _ShowDraw(false);
                    // Registers Redraw as the delegate the element manipulation code calls to
                    // refresh the overlay and the fields.
                    ElementManipulation.Redraw = new ElementManipulation.DRedraw(Redraw);

                    MyWindow.DisableAllRegion();
                }
                _Activate = value;
            }
        }

        private ProbeAnglePage MyPage { get => MyWindow.MyProbeAnglePage; }
        /// <summary>
        /// MyWindow is assigned first because MyPage reads through it; IndexProbeAngle is set to -1
        /// before the sliders exist, which works because _ShowData returns early for -1.
        /// </summary>
        public ProbeAngleMeasure(MainWindow _MyWindow) : base(_MyWindow)
        {
            MyWindow = _MyWindow;
            _FrameCapture = new Mat();
            _Translate();
            IndexProbeAngle = -1;
            _SetCombo();
            _SetSlider();
            _SetDefaultBtn();
            // Closing the menu deactivates the tab, but only when it is active.
            MyWindow.MenuClose += MyWindow_MenuClose;
        }

        private void MyWindow_MenuClose(object sender, System.EventArgs e)
        {
            if (Activate) Activate = false;
        }
        #region EVENTS

        #region BUTTON
        private void BtnSetAngle_Click(object sender, RoutedEventArgs e)
        {
            _SetPositionByAngle();
        }
        private void BtnMove_Click(object sender, RoutedEventArgs e)
        {
            // Enters move mode with the entry count; mouse presses are handed to _GetMouseDown,
            // which runs the handle test.
            ElementManipulation.SetMoveObj(GetProbeAngleSet.Count, _GetMouseDown, MyPage.BtnMove);
            _ShowDraw(false);
        }


        private void BtnSetWidth_Click(object sender, RoutedEventArgs e)
        {
            _SetWidth();
        }
        private void BtnResetData_Click(object sender, RoutedEventArgs e)
        {
            // Clears the selected entry's data and Utility's internal data; needs a selected
            // entry.
            GetProbeAngleSet[IndexProbeAngle].ResetData();
            Utility.ResetInternalData();
        }
        private void BtnSetPosition_Click(object sender, RoutedEventArgs e)
        {
            _SetProbeAnglePosition();
        }
        private void BtnGetByMouse_Click(object sender, RoutedEventArgs e)
        {
            _GetByMouse();
        }
        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            _AddProbeAngle();
        }

        private void CheckBlack_Click(object sender, RoutedEventArgs e)
        {
            _WriteDark();
        }
        /// <summary>
        /// e is true when capture starts: adding, removing and mouse-picking are disabled and move
        /// mode is ended; when capture stops they are enabled again.
        /// </summary>
        private void MyWindow_CaptureStartStop(object sender, bool e)
        {
            MyPage.BtnAdd.IsEnabled = !e;
            MyPage.BtnRemove.IsEnabled = !e;
            MyPage.BtnGetByMouse.IsEnabled = !e;
            if (e) ElementManipulation.NoMoveObj(MyPage.BtnMove);
        }
        private void MyWindow_CaptureIsFinished(object sender, bool e)
        {
            _ShowDraw(false);
        }
        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            _RemoveProbeAngle();
        }


        #endregion
        #endregion

        #region PRIVATE FUNCTIONS
        private void _Exit()
        {
            Activate = false;
        }
        private void _Default()
        {
            SetDefaultProbeAngle();
        }
        #endregion

        #region STANDARD SETTINGS
        private void _SetDefaultBtn()
        {
            // Exit deactivates the tab through _Exit and the default button resets parameters
            // through _Default.
            _BtnDef = new StandardButtons(MyWindow, MyPage.BtnDefGrid, _Exit, _Default);
        }
        #endregion

        #region ELEMENTS SETTINGS
        private void _SetSlider()
        {
            // Pixel Noise and Pressure range 1 to 100, Gray Value 0 to 255, each bound later to a
            // ProbePar property by name.
            _SliderPixelNoise = new SliderSetting(MyWindow, null, MyPage.GridPixelNoise, null, "Pixel Noise", 1, 100, 1);
            _SliderPressure = new SliderSetting(MyWindow, null, MyPage.GridPixelPressure, null, "Pressure", 1, 100, 1);
            _SliderGray = new SliderSetting(MyWindow, null, MyPage.GridGray, null, "Gray Value", 0, 255, 2);

            // A diagonal black-to-white gradient behind the gray slider.
            LinearGradientBrush myLinearGradientBrush = new LinearGradientBrush(Color.FromRgb(0, 0, 0), Color.FromRgb(255, 255, 255), new System.Windows.Point(0, 0), new System.Windows.Point(1, 1));
            _SliderGray.SliderValue.Background = myLinearGradientBrush;
        }
        #endregion

        #region FUNCTIONS
        /// <summary>
        /// Called through the ElementManipulation.Redraw delegate set in Activate.
        /// </summary>
        internal void Redraw()
        {
            _ShowDraw(false);
            _ShowData();
        }
        void _SetPositionByAngle()
        {
            try
            {
                // Parsed with NewProvider, the provider _ShowData formats the angle with, so the
                // shown value parses back; text that fails to parse leaves the entry unchanged.
                double _NewAngle = double.Parse(MyPage.TxtBaseAngle.Text, MyWindow.NewProvider);
                GetProbeAngleSet[IndexProbeAngle].SetPositionByAngle(_NewAngle, true);
                _ShowDraw(false);
                _ShowData();
            }
            catch
            {

            }
        }
        private void _GetMouseDown(System.Drawing.Point _P)
        {
            // Converts the raw mouse point with MouseFunctions.ConvertPoint before it is stored
            // for the handle test.
            MouseFunctions.ConvertPoint(_P, out int NewX, out int NewY);
            _GetClickIdx(NewX, NewY);
        }
        private void _GetClickIdx(int _X, int _Y)
        {
            // Kept in fields because _ShowDraw reads them during its handle test.
            _MouseClickX = _X;
            _MouseClickY = _Y;
            _ShowDraw(true);
        }

        private void _SetWidth()
        {
            try
            {
                // Parsed with the current culture, unlike the angle; text that is not an integer
                // is ignored.
                int _Val = int.Parse(MyPage.TxtWidth.Text);
                GetProbeAngleSet[IndexProbeAngle].Width = _Val;
                _ShowDraw(false);
            }
            catch
            {

            }
        }
        private void _WriteDark()
        {
            // IsChecked is nullable, so only true sets Dark; false or null clear it.
            if (MyPage.CheckBlack.IsChecked == true) GetProbeAngleSet[IndexProbeAngle].ProbePar.Dark = true;
            else GetProbeAngleSet[IndexProbeAngle].ProbePar.Dark = false;
            _ShowDraw(false);
        }
        #region EXTERNAL WINDOW BY PX_CORE
        private void _SetProbeAnglePosition()
        {
            // Utility reads the four text boxes into the selected entry's start and end points.
            Utility.SetObjectPosition(MyPage.TxtStartX, MyPage.TxtStartY, MyPage.TxtEndX, MyPage.TxtEndY, GetProbeAngleSet[IndexProbeAngle]);
            _ShowDraw(false);
        }
        private void _AddProbeAngle()
        {
            // No entry can be added while capture runs.
            if (MyWindow.CaptureIsStart) return;
            PxProbeAngleSet _New = new PxProbeAngleSet();
            MyWindow.MyVisionDirector.MyProbeAngle.GetProbeAngleSetted.Add(_New);
            _ShowDraw(false);
            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyProbeAngle.ProbeAngleNumber);
            // Selects the new last entry: with 2 entries, adding makes 3, selects index 2 and the
            // label shows 3.
            _ComboCount.SelectedIndex = MyWindow.MyVisionDirector.MyProbeAngle.ProbeAngleNumber - 1;
        }
        void _GetByMouse()
        {
            // Ends move mode before the mouse pick starts; the picked line arrives in _GetLine.
            ElementManipulation.NoMoveObj(MyPage.BtnMove);
            Utility.GetByMouse(MyPage.BtnGetByMouse, _GetLine, 3);
        }
        /// <summary>
        /// The last two arguments are offsets from the start point, turned into an end point here:
        /// start (100, 50) with offsets (30, -10) gives end (130, 40).
        /// </summary>
        bool _GetLine(int _X, int _Y, int _X1, int _Y1)
        {
            _X1 = _X + _X1;
            _Y1 = _Y + _Y1;
            MyPage.BtnGetByMouse.Content = "By Mouse";
            GetProbeAngleSet[IndexProbeAngle].StartX = _X;
            GetProbeAngleSet[IndexProbeAngle].StartY = _Y;
            GetProbeAngleSet[IndexProbeAngle].EndX = _X1;
            GetProbeAngleSet[IndexProbeAngle].EndY = _Y1;
            _ShowDraw(false);
            _ShowData();
            return false;
        }
        private void _RemoveProbeAngle()
        {
            if (IndexProbeAngle == -1) return;
            // The prompt shows the 1-based index, matching the label.
            string MessageBoxText = "Remove the ProbeAngle [" + (IndexProbeAngle + 1) + "] ?";
            MessageBoxResult _Result = MessageBox.Show(MessageBoxText, "SYLELIX", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxOptions.ServiceNotification);
            if (_Result == MessageBoxResult.Yes)
            {
                GetProbeAngleSet.RemoveAt(IndexProbeAngle);
                // Reset to -1 before the combo is rebuilt so that selecting index 0 afterwards
                // counts as a change and refreshes the fields.
                IndexProbeAngle = -1;
                _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyProbeAngle.ProbeAngleNumber);
                // When the last entry is removed nothing is selected and the setting grid stays
                // hidden.
                if (MyWindow.MyVisionDirector.MyProbeAngle.ProbeAngleNumber > 0)
                    _ComboCount.SelectedIndex = 0;
                _ShowDraw(false);
            }
        }
        internal void _ShowData()
        {
            if (IndexProbeAngle == -1) return;
            // Text fields come from ReadProbeAngleSetting, while the sliders are bound to the list
            // entry itself.
            PxProbeAngleSet _Temp = MyWindow.MyVisionDirector.MyProbeAngle.ReadProbeAngleSetting(IndexProbeAngle);
            MyPage.TxtStartX.Text = _Temp.StartX.ToString();
            MyPage.TxtStartY.Text = _Temp.StartY.ToString();
            MyPage.TxtEndX.Text = _Temp.EndX.ToString();
            MyPage.TxtEndY.Text = _Temp.EndY.ToString();
            MyPage.TxtWidth.Text = _Temp.Width.ToString();
            // Rounded to one decimal and formatted with NewProvider so _SetPositionByAngle can
            // parse it back.
            MyPage.TxtBaseAngle.Text = Math.Round(_Temp.GetAngleStartToEnd(true), 1).ToString(MyWindow.NewProvider);
            if (_Temp.ProbePar.Dark) MyPage.CheckBlack.IsChecked = true;
            else MyPage.CheckBlack.IsChecked = false;
            // Each slider is bound to a ProbePar property by name and given that property's
            // current value.
            _SliderPixelNoise.SetTarget(GetProbeAngleSet[IndexProbeAngle].ProbePar, "PixelNoise", GetProbeAngleSet[IndexProbeAngle].ProbePar.PixelNoise);
            _SliderPressure.SetTarget(GetProbeAngleSet[IndexProbeAngle].ProbePar, "PixelPressure", GetProbeAngleSet[IndexProbeAngle].ProbePar.PixelPressure);
            _SliderGray.SetTarget(GetProbeAngleSet[IndexProbeAngle].ProbePar, "GrayValue", GetProbeAngleSet[IndexProbeAngle].ProbePar.GrayValue);
        }
        /// <summary>
        /// Output of the last processing pass, used as the drawing base when capture is stopped in
        /// multi-frame mode.
        /// </summary>
        Image<Bgr, byte> _OffImage = null;
        /// <summary>
        /// When _IsGetClick is true, also tests the stored click point against each entry's
        /// handles.
        /// </summary>
        void _ShowDraw(bool _IsGetClick)
        {
            // With no entries nothing is drawn and the image is left as it is.
            if (MyWindow.MyVisionDirector.MyProbeAngle.ProbeAngleNumber == 0) return;
            Image<Bgr, byte> _Image;
            // Live mode (capture running, or single-frame) draws on the image currently shown;
            // otherwise a clone of _OffImage is used so overlays do not pile up on the stored
            // output, and nothing is drawn before a first pass has run.
            if (MyWindow.CaptureIsStart || !Utility.MultiFrame) _Image = (Image<Bgr, byte>)MyWindow.PxVisionImage.Image;
            else
            {
                if (_OffImage != null) 
                   _Image = _OffImage.Clone();
                else
                   return;
            }
            if (_Image == null) return;
            for (int i = 0; i < MyWindow.MyVisionDirector.MyProbeAngle.ProbeAngleNumber; i++)
            {
                PxProbeAngleSet _Temp = MyWindow.MyVisionDirector.MyProbeAngle.ReadProbeAngleSetting(i);
                // Draws each entry with its index, the live-mode flag and the current move object.
                ImageDraw.MeasureDraw.DrawProbeAngle(_Image, _Temp, i, MyWindow.CaptureIsStart || 
                    !Utility.MultiFrame, ElementManipulation.MoveObject);
                if (_IsGetClick)
                {
                    // The first entry whose handle matches turns the test off, so later entries
                    // are not tested for the same click.
                    if (ElementManipulation.GetHandleClick(_MouseClickX, _MouseClickY, i, 18)) _IsGetClick = false;
                }
                // Result labels are only updated in live mode and only for the selected entry.
                if (MyWindow.CaptureIsStart || !Utility.MultiFrame)
                {
                    if (_Temp.GetOk)
                    {
                        if (i == IndexProbeAngle)
                        {
                            // double.MinValue marks an entry with no angle; its labels are left
                            // unchanged.
                            if (_Temp.LineAngle != double.MinValue)
                            {
                                double _Angle = System.Math.Round(_Temp.LineAngle, 1);
                                int _ValPixelX = System.Convert.ToInt32(_Temp.ProbeAcqPointX1);
                                int _ValPixelY = System.Convert.ToInt32(_Temp.ProbeAcqPointY1);
                                int _ValPixelX1 = System.Convert.ToInt32(_Temp.ProbeAcqPointX2);
                                int _ValPixelY1 = System.Convert.ToInt32(_Temp.ProbeAcqPointY2);
                                // Pixel to millimetre: coordinate times ConversionFactorMM,
                                // rounded to 3 decimals, e.g. 250 px with a factor of 0.02 gives
                                // 5.0.
                                double _ValDmX = System.Math.Round(_Temp.ProbeAcqPointX1 * MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM, 3);
                                double _ValDmY = System.Math.Round(_Temp.ProbeAcqPointY1 * MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM, 3);
                                double _ValDmX1 = System.Math.Round(_Temp.ProbeAcqPointX2 * MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM, 3);
                                double _ValDmY1 = System.Math.Round(_Temp.ProbeAcqPointY2 * MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM, 3);
                                // Values are read into locals before BeginInvoke, so the queued
                                // update shows this pass's numbers.
                                int _AcqOk = _Temp.TotalAcqOk;
                                int _AcqErr = _Temp.TotalAcqErr;
                                double _DevAngle = Math.Round(GetProbeAngleSet[i].GetDeviationAngle(), 1);
                                string _Time, _FpsS;
                                Utility.GetTimes(_AcqOk, out _Time, out _FpsS);

                                // Queued at Background priority on the label's dispatcher instead
                                // of being set in place.
                                MyPage.LblPixelProbeAngle.Dispatcher.BeginInvoke(new System.Action(() =>
                                {
                                    string _Label = "X: " + _ValPixelX.ToString(MyWindow.NewProvider);
                                    _Label += " Y: " + _ValPixelY.ToString(MyWindow.NewProvider);
                                    _Label += " X1: " + _ValPixelX1.ToString() + " Y1: " + _ValPixelY1.ToString() + ")";
                                    MyPage.LblPixelProbeAngle.Content = _Label;

                                    _Label = "A: " + _Angle.ToString(MyWindow.NewProvider) + " (Da:)" + _DevAngle.ToString(MyWindow.NewProvider);
                                    MyPage.LblValProbeAngle.Content = _Label;

                                    _Label = "X: " + _ValDmX.ToString(MyWindow.NewProvider);
                                    _Label += " Y: " + _ValDmY.ToString(MyWindow.NewProvider);
                                    _Label += " X1 :" + _ValDmX1.ToString(MyWindow.NewProvider);
                                    _Label += " Y1 :" + _ValDmY1.ToString(MyWindow.NewProvider) + ")";
                                    MyPage.LblMMProbeAngle.Content = _Label;

                                    MyPage.LblOkProbeAngle.Content = _AcqOk.ToString() + "    " + _Time + " " + _FpsS;
                                    MyPage.LblErrProbeAngle.Content = _AcqErr.ToString();
                                }), System.Windows.Threading.DispatcherPriority.Background);
                            }
                        }
                    }
                    else
                    {
                        // A failed measurement shows *** in the value labels and only updates the
                        // counters.
                        if (i == IndexProbeAngle)
                        {
                            int _AcqOk = _Temp.TotalAcqOk;
                            int _AcqErr = _Temp.TotalAcqErr;
                            MyPage.LblPixelProbeAngle.Dispatcher.BeginInvoke(new System.Action(() =>
                            {
                                MyPage.LblValProbeAngle.Content = "***";
                                MyPage.LblPixelProbeAngle.Content = "***";
                                MyPage.LblMMProbeAngle.Content = "***";

                                MyPage.LblOkProbeAngle.Content = _AcqOk.ToString();
                                MyPage.LblErrProbeAngle.Content = _AcqErr.ToString();
                            }), System.Windows.Threading.DispatcherPriority.Background);
                        }
                    }
                }
            }
            // Puts the drawn image back into the viewer.
            MyWindow.PxVisionImage.Image = _Image;
        }

        private void _SetCombo()
        {
            // The combo reports selections to _IndexChanged and is filled with one item per entry.
            _ComboCount = new ComboCount(MyWindow, MyPage.GridCombo, "Probe Index Selected", _IndexChanged);
            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyProbeAngle.ProbeAngleNumber);
        }
        private void _IndexChanged(int _Index)
        {
            IndexProbeAngle = _Index;
        }
        internal void SetDefaultProbeAngle()
        {
            // Handlers are unwired while the core resets its probe-angle defaults and filter
            // parameters are reapplied, then wired again.
            _DisableEvents();
            MyWindow.MyVisionDirector.MyPxCore.MyProbeAngle.SetDefault();
            _SetProbeAngleParametersValues();
            _EnableEvents();
        }

        #endregion
        #endregion
        void _StartProbeAngleTest()
        {
            // Passed to StartAll in Activate; hands _GetFrames to Utility.StartTest as the routine
            // it runs.
            Utility.StartTest(_GetFrames);
        }
        void _GetFrames()
        {
            try
            {
                PxProbeAngleSet[] _SetPaEach;
                Image<Bgr, byte> _ImageOut;
                PxCore.PxVisionError _Error;
                // In multi-frame mode the window's captured frame is measured; otherwise null is
                // passed as the input image.
                if (Utility.MultiFrame)
                {
                    _FrameCapture = MyWindow.FrameCapture;
                    _Error = GetDataProbeAngle(_FrameCapture, out _SetPaEach, out _ImageOut);
                }
                else _Error = GetDataProbeAngle(null, out _SetPaEach, out _ImageOut);
                // Stored before the error check, so later offline redraws use this output even
                // when the measurement failed.
                _OffImage = _ImageOut.Clone();
                // Only an error-free result is shown and drawn.
                if (_Error != PxCore.PxVisionError.VisionNoError) return;
                MyWindow.PutImageInVision(_ImageOut);
                _ShowDraw(false);
            }
            catch
            {

            }
        }

        private PxCore.PxVisionError GetDataProbeAngle(Mat InputImage, out PxProbeAngleSet[] ProbeAngle, out Image<Bgr, byte> ImageOut)
        {
            // Runs the measurement in the vision director, converts its Mat output to a Bgr image
            // and stores a clone of it on the window.
            PxCore.PxVisionError _Error = MyWindow.MyVisionDirector.MyProbeAngle.GetProbeAngle(InputImage, out ProbeAngle, out Mat _ImageOut);
            ImageOut = _ImageOut.ToImage<Bgr, byte>();
            MyWindow.SaveOriginalImageOut = ImageOut.Clone();
            return _Error;
        }
        #region PARAMETERS
        private void _SetParamatersValues()
        {
            _SetProbeAngleParametersValues();
            _EnableEvents();
        }
        private void _SetProbeAngleParametersValues()
        {
            MyWindow.SetFilterPar();
        }
        private void _DisableEvents()
        {
            // Must mirror _EnableEvents handler for handler, since each enable adds one
            // subscription per handler.
            MyWindow.DisableEvents();
            MyPage.BtnRemove.Click -= new RoutedEventHandler(BtnRemove_Click);
            MyPage.BtnAdd.Click -= new RoutedEventHandler(BtnAdd_Click);
            MyPage.CheckBlack.Click -= new RoutedEventHandler(CheckBlack_Click);
            MyPage.BtnGetByMouse.Click -= new RoutedEventHandler(BtnGetByMouse_Click);
            MyPage.BtnSetPosition.Click -= new RoutedEventHandler(BtnSetPosition_Click);
            MyPage.BtnResetData.Click -= new RoutedEventHandler(BtnResetData_Click);
            MyPage.BtnSetWidth.Click -= new RoutedEventHandler(BtnSetWidth_Click);
            MyPage.BtnMove.Click -= new RoutedEventHandler(BtnMove_Click);
            MyPage.BtnSetAngle.Click -= BtnSetAngle_Click;
            MyWindow.CaptureIsFinished -= MyWindow_CaptureIsFinished;
            MyWindow.CaptureStartStop -= MyWindow_CaptureStartStop;
        }
        private void _EnableEvents()
        {
            MyWindow.EnableEvents();
            MyPage.BtnRemove.Click += new RoutedEventHandler(BtnRemove_Click);
            MyPage.BtnAdd.Click += new RoutedEventHandler(BtnAdd_Click);
            MyPage.CheckBlack.Click += new RoutedEventHandler(CheckBlack_Click);
            MyPage.BtnGetByMouse.Click += new RoutedEventHandler(BtnGetByMouse_Click);
            MyPage.BtnSetPosition.Click += new RoutedEventHandler(BtnSetPosition_Click);
            MyPage.BtnResetData.Click += new RoutedEventHandler(BtnResetData_Click);
            MyPage.BtnSetWidth.Click += new RoutedEventHandler(BtnSetWidth_Click);
            MyPage.BtnMove.Click += new RoutedEventHandler(BtnMove_Click);
            MyPage.BtnSetAngle.Click += BtnSetAngle_Click;
            MyWindow.CaptureIsFinished += MyWindow_CaptureIsFinished;
            MyWindow.CaptureStartStop += MyWindow_CaptureStartStop;
        }
        #endregion

        /// <summary>
        /// Backing field of IndexProbeAngle; -1 means no entry is selected.
        /// </summary>
        private int _IndexProbeAngle;
        /// <summary>
        /// Last converted click position, written by _GetClickIdx and read by _ShowDraw.
        /// </summary>
        int _MouseClickX;
        int _MouseClickY;

        private void _Translate()
        {

        }
    }
}
