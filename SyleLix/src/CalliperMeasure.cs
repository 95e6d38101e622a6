/*
 * Runs the calliper settings page: it shows the selected calliper's parameters in page controls,
 * writes edits back into the calliper list held by the vision director, and draws every calliper
 * over the current image. Setting Activate to true hooks the handlers and starts a test loop; each
 * pass runs GetDataCalliper, keeps the result image in _OffImage, shows it and redraws. Setting
 * Activate to false unhooks the handlers. IndexCalliper (-1 for none) picks which calliper the
 * handlers edit and whose results fill the labels. _DisableEvents and _EnableEvents must stay
 * paired so each handler is hooked only once.
 */
using NorreVo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Drawing;
using System.Windows.Threading;
using static System.Math;
using static SyleLix.MainWindow;
using System.Windows.Controls;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using Emgu.CV.UI;

namespace SyleLix
{
    public class CalliperMeasure : BaseTab
    {
        #region Variables .................................................................

        private SliderSetting _SliderPressureLow;
        private SliderSetting _SliderPixelNoise;
        private SliderSetting _SliderPressureHigh;
        private SliderSetting _SliderGray;
        private StandardButtons _BtnDef;
        private ComboCount _ComboCount;
        private readonly MainWindow MyWindow;
        /// <summary>
        /// Replaced by the window's FrameCapture on each multi-frame pass of _GetFrames before it
        /// is passed to GetDataCalliper.
        /// </summary>
        private Mat _FrameCapture;
        private bool _Activate;
        private int _IndexCalliper;     // -1 no Calliper Selected.
        /// <summary>
        /// Last clicked point, converted by MouseFunctions; _ShowDraw(true) tests calliper handles
        /// against it.
        /// </summary>
        private int _MouseClickX;
        private int _MouseClickY;

        //... offline
        private Image<Bgr, byte> _OffImage = null;

        #endregion

        public CalliperMeasure(MainWindow _MyWindow) : base(_MyWindow)
        {
            this.MyWindow = _MyWindow;
            this._FrameCapture = new Mat();
            _Translate();
            // Going through the setter hides the settings grid and disables Remove and By Mouse.
            // _ShowData returns at once for -1, so the sliders can be built afterwards.
            this.IndexCalliper = -1;
            _SetCombo();
            _SetSlider();
            _SetDefaultBtn();

            // Closing the menu deactivates the page, which unhooks all page and capture handlers.
            MyWindow.MenuClose += MyWindow_MenuClose; ;
        }

        private void MyWindow_MenuClose(object sender, EventArgs e)
        {
            if(this.Activate)
                this.Activate = false;
        }

        #region Page Events *****************************************************************

        private void BtnSetAngle_Click(object sender, RoutedEventArgs e)
        {
            _SetPositionByAngle();
        }

        private void BtnMove_Click(object sender, RoutedEventArgs e)
        {
            // Hands the calliper count and _GetMouseDown to ElementManipulation, so later clicks
            // on the image come back through _GetMouseDown.
            ElementManipulation.SetMoveObj(this.GetCalliperSet.Count, _GetMouseDown, MyPage.BtnMove, null);
            this._ShowDraw(false);
        }

        private void BtnSetBaseWidth_Click(object sender, RoutedEventArgs e)
        {
            _SetWidth();
        }

        private void BtnResetData_Click(object sender, RoutedEventArgs e)
        {
            this.GetCalliperSet[IndexCalliper].ResetData();
            Utility.ResetInternalData();
        }

        private void BtnSetPosition_Click(object sender, RoutedEventArgs e)
        {
            _SetCalliperPosition();
        }

        private void BtnGetByMouse_Click(object sender, RoutedEventArgs e)
        {
            _GetByMouse();
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            _AddCalliper();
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
        /// e is true while capture runs. Add and Remove are locked during capture, and By Mouse is
        /// enabled only when capture is stopped and a calliper is selected. Starting capture also
        /// cancels any move mode.
        /// </summary>
        private void MyWindow_CaptureStartStop(object sender, bool e)
        {
            MyPage.BtnAdd.IsEnabled = !e;
            MyPage.BtnRemove.IsEnabled = !e;
            MyPage.BtnGetByMouse.IsEnabled = !e && IndexCalliper != -1;
            if (e)
                ElementManipulation.NoMoveObj(MyPage.BtnMove);
        }

        private void MyWindow_CaptureIsFinished(object sender, bool e)
        {
            _ShowDraw(false);
        }

        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            _RemoveCalliper();
        }

        #endregion

        #region Properties ******************************************************************

        CalliperPage MyPage
        {
            get { return MyWindow.MyCalliperPage; }
        }

        internal List<PxCalliperSet> GetCalliperSet
        {
            get { return MyWindow.MyVisionDirector.MyCalliper.GetCalliperSetted; }
        }

        /// <summary>
        /// Selecting -1 always resets the page to "no selection". A non-negative index equal to the
        /// current one returns early without refreshing anything. Otherwise the label shows the
        /// 1-based number (index 2 shows "3"), and Remove and By Mouse are enabled only when
        /// capture is stopped. The stored value then drives _ShowData.
        /// </summary>
        internal int IndexCalliper
        {
            get { return _IndexCalliper; }

            set
            {
                if (value == -1)
                {
                    MyPage.GridSetCalliper.Visibility = Visibility.Hidden;
                    MyPage.BtnRemove.IsEnabled = false;
                    MyPage.LblIdxCalliper.Content = "**";
                    MyPage.BtnGetByMouse.IsEnabled = false;
                }
                else
                {
                    if (value == _IndexCalliper)
                        return;
                    MyPage.GridSetCalliper.Visibility = Visibility.Visible;
                    if (!MyWindow.CaptureIsStart)
                    {
                        MyPage.BtnRemove.IsEnabled = true;
                        MyPage.BtnGetByMouse.IsEnabled = true;
                    }
                    MyPage.LblIdxCalliper.Content = (value + 1).ToString();
                }

                _IndexCalliper = value;
                _ShowData();
            }
        }

        /// <summary>
        /// base.Activate is set first. Activation clears the selection, starts the test loop
        /// through StartAll, loads parameters and hooks the handlers, turns on all filters, selects
        /// the first calliper if any exist, and draws. _Activate is stored last.
        /// </summary>
        internal bool Activate
        {
            get { return _Activate; }

            set
            {
                base.Activate = value;

                if (!value)
                    _DisableEvents();
                else
                {
                    this.IndexCalliper = -1;            
                    MyWindow.StartAll(_StartCalliperTest, MyWindow.CalliperTab);
                    _SetParamatersValues();
                    MyWindow.AllFilters = true;

                    if (MyWindow.MyVisionDirector.MyCalliper.CalliperNumber > 0)
                    {
                        _ComboCount.SelectedIndex = 0;
                        // Calls the combo callback directly as well. Because IndexCalliper was
                        // just set to -1, selecting 0 here always goes through the setter and
                        // fills the controls.
                        _IndexChanged(0);
                    }
                    this._ShowDraw(false);
                    // Lets ElementManipulation trigger this page's redraw plus data refresh after
                    // it moves a calliper.
                    ElementManipulation.Redraw = this.Redraw;   // Measures.
                    MyWindow.DisableAllRegion();
                }

                _Activate = value;
            }
        }

        #endregion

        #region private & internal methods **************************************************

        private void _Exit()
        {
            this.Activate = false;
        }

        private void _Default()
        {
            SetDefaultCalliper();
        }

        private void _SetDefaultBtn()
        {
            // The shared default/exit buttons call _Exit, which deactivates the page, and
            // _Default, which restores default calliper settings.
            _BtnDef = new StandardButtons(MyWindow, MyPage.BtnDefGrid, _Exit, _Default);
        }

        private void _SetSlider()
        {
            // Pixel Noise and both pressure sliders span 1 to 100; the gray slider below spans 0
            // to 255.
            _SliderPixelNoise = new SliderSetting(MyWindow, null, MyPage.GridPixelNoise, null, "Pixel Noise", 1d, 100d, 1, 0);
            _SliderPressureHigh = new SliderSetting(MyWindow, null, MyPage.GridPressureHigh, null, "Pressure High", 1d, 100d, 1, 0);
            _SliderPressureLow = new SliderSetting(MyWindow, null, MyPage.GridPressureLow, null, "Pressure Low", 1d, 100d, 1, 0);
            _SliderGray = new SliderSetting(MyWindow, null, MyPage.GridGray, null, "Gray Value", 0d, 255d, 2, 0);

            // A black-to-white diagonal gradient behind the gray slider shows the level the value
            // stands for.
            var _Brush = new LinearGradientBrush(System.Windows.Media.Color.FromRgb(0, 0, 0), System.Windows.Media.Color.FromRgb(255, 255, 255), new System.Windows.Point(0, 0), new System.Windows.Point(1, 1));
            _SliderGray.SliderValue.Background = _Brush;
        }

        internal void Redraw()
        {
            this._ShowDraw(false);
            this._ShowData();
        }

        /// <summary>
        /// Parses the angle with the window's NewProvider (for example "12.5"). Any parse or
        /// indexing exception is swallowed, so the calliper and the drawing stay unchanged.
        /// </summary>
        private void _SetPositionByAngle()
        {
            try
            {
                var _Angle = double.Parse(MyPage.TxtBaseAngle.Text, MyWindow.NewProvider);
                this.GetCalliperSet[IndexCalliper].SetPositionByAngle(_Angle, true);
                this._ShowDraw(false);
                this._ShowData();
            }
            catch
            {
                return;
            }
        }

        private void _GetMouseDown(System.Drawing.Point _P)
        {
            MouseFunctions.ConvertPoint(_P, out int _X, out int _Y);
            _GetClickIdx(_X, _Y);
        }

        /// <summary>
        /// Stores the click and redraws in click mode, so the draw loop can test each calliper's
        /// handles against this point.
        /// </summary>
        private void _GetClickIdx(int _X, int _Y)
        {
            _MouseClickX = _X;
            _MouseClickY = _Y;
            this._ShowDraw(true);
        }

        /// <summary>
        /// int.Parse uses the current culture and accepts integers only, so "10.5" throws. The
        /// exception is swallowed, leaving the old width in place.
        /// </summary>
        private void _SetWidth()
        {
            try
            {
                var _X = int.Parse(MyPage.TxtBaseWidth.Text);
                this.GetCalliperSet[IndexCalliper].Width = _X;
                this._ShowDraw(false);
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// IsChecked is nullable, so comparing it with true treats an indeterminate state as false.
        /// </summary>
        private void _WriteInside()
        {
            if (MyPage.CheckInside.IsChecked == true)
                this.GetCalliperSet[IndexCalliper].Inside = true;
            else this.GetCalliperSet[IndexCalliper].Inside = false;

            this._ShowDraw(false);
        }

        private void _WriteDark()
        {
            if (MyPage.CheckBlack.IsChecked == true)
                this.GetCalliperSet[IndexCalliper].ProbePar.Dark = true;
            else this.GetCalliperSet[IndexCalliper].ProbePar.Dark = false;

            this._ShowDraw(false);
        }

        /// <summary>
        /// Utility.SetObjectPosition takes the four start/end text boxes and applies them to the
        /// selected calliper.
        /// </summary>
        private void _SetCalliperPosition()
        {
            Utility.SetObjectPosition(MyPage.TxtStartX, MyPage.TxtStartY, MyPage.TxtEndX, MyPage.TxtEndY,
                GetCalliperSet[IndexCalliper]);

            this._ShowDraw(false);
        }

        /// <summary>
        /// Refused while capture runs. The new calliper starts with PxCalliperSet defaults. The
        /// combo is refilled with the new count, and the last entry is selected; with 3 callipers
        /// that is index 2.
        /// </summary>
        private void _AddCalliper()
        {
            if (MyWindow.CaptureIsStart)
                return;

            var _ClSet = new PxCalliperSet();
            MyWindow.MyVisionDirector.MyCalliper.GetCalliperSetted.Add(_ClSet);
            _ShowDraw(false);

            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyCalliper.CalliperNumber);
            _ComboCount.SelectedIndex = MyWindow.MyVisionDirector.MyCalliper.CalliperNumber - 1;
        }

        private void _GetByMouse()
        {
            ElementManipulation.NoMoveObj(MyPage.BtnMove);
            // Leaves move mode before the mouse line pick so the two click modes don't overlap.
            // _GetLine receives the picked line.
            Utility.GetByMouse(MyPage.BtnGetByMouse, _GetLine, 3);
        }

        /// <summary>
        /// _X1 and _Y1 arrive as offsets from the start point: a start of (100,50) with an offset
        /// of (40,-10) gives an end of (140,40). The button caption is restored, then start and end
        /// are written and the page redrawn. The method always returns false.
        /// </summary>
        private bool _GetLine(int _X, int _Y, int _X1, int _Y1)
        {
            _X1 = _X + _X1;
            _Y1 = _Y + _Y1;

            MyPage.BtnGetByMouse.Content = "By Mouse";
            this.GetCalliperSet[IndexCalliper].StartX = _X;
            this.GetCalliperSet[IndexCalliper].StartY = _Y;

            this.GetCalliperSet[IndexCalliper].EndX = _X1;
            this.GetCalliperSet[IndexCalliper].EndY = _Y1;
            this._ShowDraw(false);
            this._ShowData();
            return false;
        }

        /// <summary>
        /// Asks for confirmation using the 1-based number. Nothing changes unless the answer is
        /// Yes.
        /// </summary>
        private void _RemoveCalliper()
        {
            if (IndexCalliper == -1)
                return;
            var _Msg = "Remove the Calliper [" + (IndexCalliper + 1).ToString() + "] ?";
            var _Set = MessageBox.Show(_Msg, "SYLELIX", MessageBoxButton.YesNo,
                MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxOptions.ServiceNotification);

            if (_Set == MessageBoxResult.Yes)
            {
                this.GetCalliperSet.RemoveAt(IndexCalliper);

                // Resets to -1 before the combo is refilled. If index 0 had been removed, the
                // setter would otherwise treat a new selection of 0 as unchanged and skip the
                // refresh.
                IndexCalliper = -1;
                _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyCalliper.CalliperNumber);
                if (MyWindow.MyVisionDirector.MyCalliper.CalliperNumber > 0)
                    _ComboCount.SelectedIndex = 0;

                this._ShowDraw(false);
            }
        }

        /// <summary>
        /// Reads the selected calliper through ReadCalliperSetting and fills the text boxes. The
        /// angle is rounded to one decimal and formatted with NewProvider, so _SetPositionByAngle
        /// can parse it back.
        /// </summary>
        internal void _ShowData()
        {
            if (IndexCalliper == -1)
                return;

            var _ClSet = MyWindow.MyVisionDirector.MyCalliper.ReadCalliperSetting(IndexCalliper);

            MyPage.TxtStartX.Text = _ClSet.StartX.ToString();
            MyPage.TxtStartY.Text = _ClSet.StartY.ToString();
            MyPage.TxtEndX.Text = _ClSet.EndX.ToString();
            MyPage.TxtEndY.Text = _ClSet.EndY.ToString();
            MyPage.TxtBaseWidth.Text = _ClSet.Width.ToString();
            MyPage.TxtBaseAngle.Text = Math.Round(_ClSet.GetAngleStartToEnd(true), 1).ToString(MyWindow.NewProvider);

            if (_ClSet.ProbePar.Dark == true)
                MyPage.CheckBlack.IsChecked = true;
            else MyPage.CheckBlack.IsChecked = false;

            if (_ClSet.Inside == true)
                MyPage.CheckInside.IsChecked = true;
            else MyPage.CheckInside.IsChecked = false;

            // Each slider is bound to an object, a property name and its current value. Some
            // targets are on ProbePar and some on the calliper set itself.
            _SliderPixelNoise.SetTarget(GetCalliperSet[IndexCalliper].ProbePar, "PixelNoise", GetCalliperSet[IndexCalliper].ProbePar.PixelNoise);
            _SliderPressureHigh.SetTarget(GetCalliperSet[IndexCalliper], "PixelPressureHigh", 
                GetCalliperSet[IndexCalliper].PixelPressureHigh);
            _SliderPressureLow.SetTarget(GetCalliperSet[IndexCalliper], "PixelPressureLow", 
                GetCalliperSet[IndexCalliper].PixelPressureLow);
            _SliderGray.SetTarget(GetCalliperSet[IndexCalliper].ProbePar, "GrayValue", GetCalliperSet[IndexCalliper].ProbePar.GrayValue);

        }

        /// <summary>
        /// Does nothing when there are no callipers. While capturing, or in single-frame mode, it
        /// draws straight onto the image in the vision view. Otherwise it draws on a clone of
        /// _OffImage, so each redraw starts from the unmarked last frame; without one it returns.
        /// Results and labels are shown only in the live case.
        /// </summary>
        private void _ShowDraw(bool _IsGetClick)
        {
            if (MyWindow.MyVisionDirector.MyCalliper.CalliperNumber == 0)
                return;

            Image<Bgr, byte> _Draw;
            if (MyWindow.CaptureIsStart || !Utility.MultiFrame)
                _Draw = (Image<Bgr, byte>)MyWindow.PxVisionImage.Image;
            else
            {
                if (_OffImage != null)
                    _Draw = _OffImage.Clone();
                else return;

            }

            if (_Draw == null)
                return;

            PxCalliperSet _ClSet;
            //... test more one calliper
            for (int i = 0; i < MyWindow.MyVisionDirector.MyCalliper.CalliperNumber; i++)
            {
                _ClSet = MyWindow.MyVisionDirector.MyCalliper.ReadCalliperSetting(i);
                ImageDraw.MeasureDraw.DrawCalliper(_Draw, _ClSet, i, MyWindow.CaptureIsStart || !Utility.MultiFrame, 
                    ElementManipulation.MoveObject);

                // The handle hit test uses a 5 pixel tolerance. It stops after the first calliper
                // whose handle is hit, so one click selects at most one handle.
                if (_IsGetClick)
                {
                    if (ElementManipulation.GetHandleClick(_MouseClickX, _MouseClickY, i, 5))
                        _IsGetClick = false;
                }

                if (MyWindow.CaptureIsStart || !Utility.MultiFrame)
                {
                    // For a successful acquisition, red crosses (Bgr is blue, green, red order),
                    // 30 by 30 with thickness 2, mark the base and opening points.
                    if (_ClSet.GetOk == true)
                    {
                        ImageDraw.GenericDraw.DrawCross(ref _Draw, _ClSet.BaseAcqPoint.X, _ClSet.BaseAcqPoint.Y, 30, 30,
                                new Bgr(0, 0, 255), 2);
                        ImageDraw.GenericDraw.DrawCross(ref _Draw, _ClSet.OpeningAcqPoint.X, _ClSet.OpeningAcqPoint.Y,
                            30, 30, new Bgr(0, 0, 255), 2);

                        if (i == IndexCalliper)
                        {
                            // double.MinValue means no measure was produced, so the labels keep
                            // their previous text.
                            if (_ClSet.Measure != double.MinValue)
                            {
                                // Convert.ToInt32 rounds to the nearest integer, ties to even.
                                // Millimetres are pixels times ConversionFactorMM rounded to 3
                                // decimals: 250.4 px at 0.02 gives 5.008 mm. The pixel deviation
                                // is cast, which truncates toward zero.
                                var _ValPixel = Convert.ToInt32(_ClSet.Measure);
                                var _ValDm = Math.Round(_ClSet.Measure * MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM, 3);

                                var _AcqOk = _ClSet.TotalAcqOk;
                                var _AcqErr = _ClSet.TotalAcqErr;
                                double _ValDeviation = GetCalliperSet[i].GetDeviation();
                                var _DevMM = Math.Round(_ValDeviation * MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM, 3);
                                var _DevPixelI = (int)_ValDeviation;
                                Utility.GetTimes(_AcqOk, out string _Time, out string _FpsS);

                                // Label updates are queued on the labels' dispatcher at Background
                                // priority, so they can run from whichever thread draws.
                                MyPage.LblPixelCalliper.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    MyPage.LblPixelCalliper.Content = _ValPixel.ToString(MyWindow.NewProvider) + " (D: " + _DevPixelI.ToString() + ")";
                                    MyPage.LblMMCalliper.Content = _ValDm.ToString(MyWindow.NewProvider) + " (D: " + _DevMM.ToString(MyWindow.NewProvider) + ")";

                                    MyPage.LblOkCalliper.Content = _AcqOk.ToString() + "    " + _Time + " " + _FpsS;
                                    MyPage.LblErrCalliper.Content = _AcqErr.ToString();

                                }), System.Windows.Threading.DispatcherPriority.Background);
                            }
                        }
                    }
                    else
                    {
                        // A failed acquisition on the selected calliper shows "***" for both
                        // measures but still shows the ok and error counts.
                        if (i == IndexCalliper)
                        {
                            var _AcqOk = _ClSet.TotalAcqOk;
                            var _AcqErr = _ClSet.TotalAcqErr;

                            MyPage.LblPixelCalliper.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                MyPage.LblPixelCalliper.Content = "***";
                                MyPage.LblMMCalliper.Content = "***";

                                MyPage.LblOkCalliper.Content = _AcqOk.ToString();
                                MyPage.LblErrCalliper.Content = _AcqErr.ToString();
                            }), System.Windows.Threading.DispatcherPriority.Background);
                        }
                    }
                }
            }

            // Puts the drawn image back into the view. In the live case it is the same object that
            // was drawn on.
            MyWindow.PxVisionImage.Image = _Draw;
        }

        private void _SetCombo()
        {
            // Combo changes go through _IndexChanged into the IndexCalliper setter.
            _ComboCount = new ComboCount(MyWindow, MyPage.GridCombo, "Calliper Index Selected", _IndexChanged);
            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyCalliper.CalliperNumber);
        }

        private void _IndexChanged(int _Index)
        {
            this.IndexCalliper = _Index;
        }

        /// <summary>
        /// Handlers are unhooked while the defaults are applied and the parameters reloaded into
        /// the window, then hooked again. The defaults go to MyPxCore.MyCalliper, not the
        /// MyVisionDirector.MyCalliper list the page edits.
        /// </summary>
        internal void SetDefaultCalliper()
        {
            _DisableEvents();
            MyWindow.MyVisionDirector.MyPxCore.MyCalliper.SetDefault();
            _SetCalliperParametersValues();
            _EnableEvents();
        }

        //.................................................................... Start Test.
        private void _StartCalliperTest()
        {
            // Utility.StartTest calls _GetFrames for each test pass.
            Utility.StartTest(_GetFrames);
        }

        /// <summary>
        /// In multi-frame mode the window's captured frame is the input; otherwise GetCalliper gets
        /// null. _OffImage is stored before the error check, so offline redraws use the latest
        /// image even when the pass failed. Any exception ends the pass without showing anything.
        /// </summary>
        private void _GetFrames()
        {
            try
            {
                PxCalliperSet[] _ClSet;
                Image<Bgr, byte> _ImageBgr;
                PxCore.PxVisionError _PxError;

                if (Utility.MultiFrame)
                {
                    this._FrameCapture = MyWindow.FrameCapture;
                    _PxError = this.GetDataCalliper(this._FrameCapture, out _ClSet, out _ImageBgr);
                }
                else _PxError = this.GetDataCalliper(null, out _ClSet, out _ImageBgr);

                _OffImage = _ImageBgr.Clone();

                if (_PxError != PxCore.PxVisionError.VisionNoError)
                    return;

                MyWindow.PutImageInVision(_ImageBgr);
                _ShowDraw(false);

            }
            catch
            { 

            }
        }

        /// <summary>
        /// Converts the output Mat to a Bgr image. A clone is saved to SaveOriginalImageOut, so
        /// drawing on the returned image does not change the saved copy.
        /// </summary>
        private PxCore.PxVisionError GetDataCalliper(Mat InputImage, out PxCalliperSet[] Calliper, out Image<Bgr, byte> ImageOut)
        {
            var _Error = MyWindow.MyVisionDirector.MyCalliper.GetCalliper(InputImage, out Calliper, out Mat _ImageOut);
            ImageOut = _ImageOut.ToImage<Bgr, byte>(false);
            MyWindow.SaveOriginalImageOut = ImageOut.Clone();
            return _Error;
        }

        /// <summary>
        /// Loads the window's filter parameters first, then hooks the handlers, so loading values
        /// does not fire page handlers.
        /// </summary>
        private void _SetParamatersValues()
        {
            this._SetCalliperParametersValues();
            this._EnableEvents();
        }

        private void _SetCalliperParametersValues()
        {
            MyWindow.SetFilterPar();
        }

        /// <summary>
        /// Removing a handler that is not attached does nothing in C#, so calling this twice is
        /// harmless.
        /// </summary>
        private void _DisableEvents()
        {
            MyWindow.DisableEvents();
            MyPage.BtnRemove.Click -= BtnRemove_Click;
            MyPage.BtnAdd.Click -= BtnAdd_Click;
            MyPage.CheckBlack.Click -= CheckBlack_Click;
            MyPage.CheckInside.Click -= CheckInside_Click;
            MyPage.BtnGetByMouse.Click -= BtnGetByMouse_Click;
            MyPage.BtnSetPosition.Click -= BtnSetPosition_Click;
            MyPage.BtnResetData.Click -= BtnResetData_Click;
            MyPage.BtnSetBaseWidth.Click -= BtnSetBaseWidth_Click;
            MyPage.BtnMove.Click -= BtnMove_Click;
            MyPage.BtnSetAngle.Click -= BtnSetAngle_Click;

            MyWindow.CaptureIsFinished -= MyWindow_CaptureIsFinished;
            MyWindow.CaptureStartStop -= MyWindow_CaptureStartStop;
        }

        /// <summary>
        /// Each call adds one more subscription per handler. It must follow a matching
        /// _DisableEvents, or every handler runs once per extra call.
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
            MyPage.BtnSetBaseWidth.Click += BtnSetBaseWidth_Click;
            MyPage.BtnMove.Click += BtnMove_Click;
            MyPage.BtnSetAngle.Click += BtnSetAngle_Click;

            MyWindow.CaptureIsFinished += MyWindow_CaptureIsFinished;
            MyWindow.CaptureStartStop += MyWindow_CaptureStartStop;

        }
        #endregion

        #region translate
        private void _Translate()
        {
        }

        #endregion
    }
}
