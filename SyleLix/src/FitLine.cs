/*
 * Edits and shows the fit line measurements the vision director holds, each a PxFitLineSet in a
 * shared list that this tab adds to, removes from and changes in place. A selection flows from the
 * combo through _IndexChanged into IndexFitLine, whose setter shows or hides the settings grid and
 * refills the fields with _ShowData. Activating the tab hands _StartFitLineTest to the window and
 * attaches the page handlers with _EnableEvents; deactivating it, or closing the menu, detaches
 * them with _DisableEvents. Each run of _GetFrames fits the lines on one frame, keeps a copy in
 * _OffImage and calls _ShowDraw. While capture runs or in single-frame mode, _ShowDraw draws on
 * the live image; otherwise it draws on a copy of _OffImage.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Emgu.CV;
using Emgu.CV.Structure;
using ImageDraw;
using NorreVo;

namespace SyleLix
{
    /// <summary>
    /// Drives the fit line tab: keeps the selected fit line, attaches the page handlers only while
    /// the tab is active, and draws every fit line with its fitted result on each new frame.
    /// </summary>
    public class FitLine : BaseTab
    {
        /// <summary>
        /// _ShowData rebinds all four sliders to the selected line.
        /// </summary>
        private SliderSetting _SliderPressure;
        private SliderSetting _SliderPixelNoise;
        private SliderSetting _SliderGray;
        private SliderSetting _SliderStep;
        private StandardButtons _BtnDef;
        private ComboCount _ComboCount;
        private readonly MainWindow MyWindow;
        /// <summary>
        /// The window's frame that is passed to the fit in multi-frame mode; it is an empty Mat
        /// until the first such frame.
        /// </summary>
        private Mat _FrameCapture;
        private bool _Activate;
        private int _IndexFitLine;
        /// <summary>
        /// Image coordinates of the last mouse down, already converted by MouseFunctions; _ShowDraw
        /// reads them when it tests for handle hits.
        /// </summary>
        private int _MouseClickX;
        private int _MouseClickY;
        /// <summary>
        /// Copy of the last fitted output image. It stays null until _GetFrames has run once, and
        /// while it is null a stopped multi-frame redraw draws nothing.
        /// </summary>
        private Image<Bgr, byte> _OffImage = null;

        public FitLine(MainWindow _MyWindow) : base(_MyWindow)
        {
            MyWindow = _MyWindow;
            _FrameCapture = new Mat();
            // The modes follow PxFitLineSet.TypeMethod: 0 fits every Step-th transect, 1 to 3 draw
            // the line through two transects.
            foreach (string _Mode in new string[] { "Fit All", "First-Last", "First-Middle", "Middle-Last" })
                MyPage.CmbMode.Items.Add(_Mode);
            // Through the property, so the settings grid starts hidden until a line is chosen.
            IndexFitLine = -1;
            // For -1 the setter's _ShowData returned at once, so the sliders it rebinds can be
            // built after that.
            _SetCombo();
            _SetSlider();
            _SetDefaultBtn();
            MyWindow.MenuClose += MyWindow_MenuClose;
        }

        private void MyWindow_MenuClose(object sender, EventArgs e)
        {
            // Only an active tab is deactivated, so the handlers are not detached a second time.
            if (Activate) Activate = false;
        }

        private void BtnSetAngle_Click(object sender, RoutedEventArgs e)
        {
            _SetPositionByAngle();
        }

        private void BtnMove_Click(object sender, RoutedEventArgs e)
        {
            // Hands the line count and _GetMouseDown to the move helper, then redraws so the lines
            // show their move state.
            ElementManipulation.SetMoveObj(GetFitLineSet.Count, _GetMouseDown, MyPage.BtnMove, null);
            _ShowDraw(false);
        }

        private void BtnSetWidth_Click(object sender, RoutedEventArgs e)
        {
            _SetWidth();
        }

        private void BtnResetData_Click(object sender, RoutedEventArgs e)
        {
            GetFitLineSet[IndexFitLine].ResetData();
            Utility.ResetInternalData();
        }

        private void BtnSetPosition_Click(object sender, RoutedEventArgs e)
        {
            // Reads the four position boxes into the selected line, then redraws it at its new
            // place.
            Utility.SetObjectPosition(MyPage.TxtStartX, MyPage.TxtStartY, MyPage.TxtEndX, MyPage.TxtEndY, GetFitLineSet[IndexFitLine]);
            _ShowDraw(false);
        }

        private void BtnGetByMouse_Click(object sender, RoutedEventArgs e)
        {
            // Any move in progress ends before the mouse is taken for a new line.
            ElementManipulation.NoMoveObj(MyPage.BtnMove);
            Utility.GetByMouse(MyPage.BtnGetByMouse, _GetLine, 3);
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            _AddFitLine();
        }

        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            _RemoveFitLine();
        }

        private void CheckBlack_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, so only true sets Dark; null counts as false.
            GetFitLineSet[IndexFitLine].ProbePar.Dark = MyPage.CheckBlack.IsChecked == true;
            _ShowDraw(false);
        }

        private void CmbMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skipped when no line is selected or the combo has no selection, so TypeMethod never
            // receives -1.
            if (IndexFitLine == -1 || MyPage.CmbMode.SelectedIndex == -1) return;
            GetFitLineSet[IndexFitLine].TypeMethod = MyPage.CmbMode.SelectedIndex;
        }

        /// <summary>
        /// While capture runs, lines cannot be added, removed or drawn by mouse, and any move ends.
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
            // A last redraw when capture ends; in multi-frame mode it draws on a copy of
            // _OffImage.
            _ShowDraw(false);
        }

        /// <summary>
        /// The fit line settings the mouse functions move (MouseFunctions MOVEFITLINE).
        /// </summary>
        internal List<PxFitLineSet> GetFitLineSet => MyWindow.MyVisionDirector.MyFitLine.GetFitLineSetted;

        /// <summary>
        /// -1 hides the settings grid and disables the actions that need a line; re-selecting the
        /// same line skips the refresh, so typed text is kept.
        /// </summary>
        private int IndexFitLine
        {
            get => _IndexFitLine;
            set
            {
                if (value == -1)
                {
                    MyPage.GridSetFitLine.Visibility = Visibility.Hidden;
                    MyPage.BtnRemove.IsEnabled = false;
                    MyPage.LblIdxFitLine.Content = "**";
                    MyPage.BtnGetByMouse.IsEnabled = false;
                }
                else
                {
                    if (value == _IndexFitLine) return;
                    MyPage.GridSetFitLine.Visibility = Visibility.Visible;
                    // During capture, Remove and Mouse stay disabled, as MyWindow_CaptureStartStop
                    // left them.
                    if (!MyWindow.CaptureIsStart)
                    {
                        MyPage.BtnRemove.IsEnabled = true;
                        MyPage.BtnGetByMouse.IsEnabled = true;
                    }
                    // Shown 1-based.
                    MyPage.LblIdxFitLine.Content = (value + 1).ToString();
                }
                // Stored before _ShowData, which reads IndexFitLine to pick the line to show.
                _IndexFitLine = value;
                _ShowData();
            }
        }

        internal new bool Activate
        {
            get => _Activate;
            set
            {
                base.Activate = value;
                if (!value) _DisableEvents();
                else
                {
                    IndexFitLine = -1;
                    MyWindow.StartAll(_StartFitLineTest, MyWindow.FitLineTab);
                    // Writes the filter parameters and attaches the page handlers, once for each
                    // activation.
                    _SetParamatersValues();
                    MyWindow.AllFilters = true;
                    if (MyWindow.MyVisionDirector.MyFitLine.FitLineNumber > 0)
                    {
                        // When any line exists, both the combo and the index move to the first
                        // one.
                        _ComboCount.SelectedIndex = 0;
                        _IndexChanged(0);
                    }
                    _ShowDraw(false);
                    // The element manipulation helper calls back into this tab's Redraw.
                    ElementManipulation.Redraw = Redraw;
                    MyWindow.DisableAllRegion();
                }
                // Stored last, so the getter still reports the old state while the steps above
                // run.
                _Activate = value;
            }
        }

        private FitLinePage MyPage => MyWindow.MyFitLinePage;

        private void _Exit()
        {
            Activate = false;
        }

        private void _Default()
        {
            SetDefaultFitLine();
        }

        private void _SetDefaultBtn()
        {
            _BtnDef = new StandardButtons(MyWindow, MyPage.BtnDefGrid, _Exit, _Default);
        }

        private void _SetSlider()
        {
            _SliderPixelNoise = new SliderSetting(MyWindow, null, MyPage.GridPixelNoise, null, "Pixel Noise", 1, 100, 1, 0);
            _SliderPressure = new SliderSetting(MyWindow, null, MyPage.GridPixelPressure, null, "Pressure", 1, 100, 1, 0);
            _SliderGray = new SliderSetting(MyWindow, null, MyPage.GridGray, null, "Gray Value", 0, 255, 2, 0);
            _SliderGray.SliderValue.Background = new LinearGradientBrush(Color.FromRgb(0, 0, 0), Color.FromRgb(255, 255, 255), new Point(0, 0), new Point(1, 1));
            // Step is the transect spacing used by the "Fit All" mode.
            _SliderStep = new SliderSetting(MyWindow, null, MyPage.GridStep, null, "Step", 1, 100, 1, 0);
        }

        internal void Redraw()
        {
            _ShowDraw(false);
            _ShowData();
        }

        private void _SetPositionByAngle()
        {
            try
            {
                // Parsed with NewProvider, the same provider _ShowData uses to print the angle, so
                // a shown value parses back. Text that does not parse throws, and the catch leaves
                // the line unchanged.
                double _Angle = double.Parse(MyPage.TxtBaseAngle.Text, MyWindow.NewProvider);
                GetFitLineSet[IndexFitLine].SetPositionByAngle(_Angle, true);
                _ShowDraw(false);
                // Refreshes the boxes from the line after the angle change.
                _ShowData();
            }
            catch
            {
            }
        }

        private void _GetMouseDown(System.Drawing.Point _P)
        {
            MouseFunctions.ConvertPoint(_P, out int _X, out int _Y);
            _MouseClickX = _X;
            _MouseClickY = _Y;
            // Redraws with hit testing on, so the stored click is checked against the handles of
            // each line.
            _ShowDraw(true);
        }

        private void _SetWidth()
        {
            try
            {
                // Parsed with the current culture; text that is not an integer throws, and the
                // width stays as it was.
                GetFitLineSet[IndexFitLine].Width = int.Parse(MyPage.TxtWidth.Text);
                _ShowDraw(false);
            }
            catch
            {
            }
        }

        private void _AddFitLine()
        {
            if (MyWindow.CaptureIsStart) return;
            // A new PxFitLineSet is appended to the shared list the director reads.
            GetFitLineSet.Add(new PxFitLineSet());
            _ShowDraw(false);
            // With two lines, adding a third gives the combo 3 entries and selects index 2.
            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyFitLine.FitLineNumber);
            // The new line is last, so it is selected.
            _ComboCount.SelectedIndex = MyWindow.MyVisionDirector.MyFitLine.FitLineNumber - 1;
        }

        /// <summary>
        /// The second pair arrives as an offset from the start point.
        /// </summary>
        private bool _GetLine(int _X, int _Y, int _X1, int _Y1)
        {
            // Restores the button caption.
            MyPage.BtnGetByMouse.Content = "Mouse";
            GetFitLineSet[IndexFitLine].StartX = _X;
            GetFitLineSet[IndexFitLine].StartY = _Y;
            // A start of (100, 50) with an offset of (40, -10) gives an end of (140, 40).
            GetFitLineSet[IndexFitLine].EndX = _X + _X1;
            GetFitLineSet[IndexFitLine].EndY = _Y + _Y1;
            _ShowDraw(false);
            _ShowData();
            return false;
        }

        private void _RemoveFitLine()
        {
            if (IndexFitLine == -1) return;
            // Shown 1-based, as in the index label.
            string _Title = "Remove the Fit Line [" + (IndexFitLine + 1).ToString() + "] ?";
            MessageBoxResult _Result = MessageBox.Show(_Title, "SYLELIX", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxOptions.ServiceNotification);
            if (_Result != MessageBoxResult.Yes) return;
            GetFitLineSet.RemoveAt(IndexFitLine);
            IndexFitLine = -1;
            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyFitLine.FitLineNumber);
            if (MyWindow.MyVisionDirector.MyFitLine.FitLineNumber > 0) _ComboCount.SelectedIndex = 0;
            _ShowDraw(false);
        }

        private void _ShowData()
        {
            if (IndexFitLine == -1) return;
            PxFitLineSet _FitLine = MyWindow.MyVisionDirector.MyFitLine.ReadFitLineSetting(IndexFitLine);
            MyPage.TxtStartX.Text = _FitLine.StartX.ToString();
            MyPage.TxtStartY.Text = _FitLine.StartY.ToString();
            MyPage.TxtEndX.Text = _FitLine.EndX.ToString();
            MyPage.TxtEndY.Text = _FitLine.EndY.ToString();
            MyPage.TxtWidth.Text = _FitLine.Width.ToString();
            // Rounded to one decimal, so 12.34 degrees shows as 12.3.
            MyPage.TxtBaseAngle.Text = Math.Round(_FitLine.GetAngleStartToEnd(true), 1).ToString(MyWindow.NewProvider);
            MyPage.CheckBlack.IsChecked = _FitLine.ProbePar.Dark;
            // When the index changes, this raises CmbMode_SelectionChanged if handlers are
            // attached, and that handler writes the same value back.
            MyPage.CmbMode.SelectedIndex = _FitLine.TypeMethod;
            // Each slider is pointed at the selected line's object and property by name, with its
            // current value: three at ProbePar and Step at the line itself.
            _SliderPixelNoise.SetTarget(_FitLine.ProbePar, "PixelNoise", _FitLine.ProbePar.PixelNoise);
            _SliderPressure.SetTarget(_FitLine.ProbePar, "PixelPressure", _FitLine.ProbePar.PixelPressure);
            _SliderGray.SetTarget(_FitLine.ProbePar, "GrayValue", _FitLine.ProbePar.GrayValue);
            _SliderStep.SetTarget(_FitLine, "Step", _FitLine.Step);
        }

        /// <summary>
        /// Draws every fit line area, the fitted line of each good result, and the values of the
        /// selected one. Handle hits are tested while drawing when _IsGetClick is set.
        /// </summary>
        private void _ShowDraw(bool _IsGetClick)
        {
            if (MyWindow.MyVisionDirector.MyFitLine.FitLineNumber == 0) return;
            // Live means capture is running or single-frame mode is on, and then the window's
            // current image is drawn on directly.
            bool _Live = MyWindow.CaptureIsStart || !Utility.MultiFrame;
            Image<Bgr, byte> _Img;
            // Stopped multi-frame redraws start from a clean copy of the last frame.
            if (_Live) _Img = (Image<Bgr, byte>)MyWindow.PxVisionImage.Image;
            else
            {
                if (_OffImage == null) return;
                _Img = _OffImage.Clone();
            }
            if (_Img == null) return;
            // Factor from pixels to millimetres, used only by the length labels.
            double _Factor = MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM;
            for (int i = 0; i < MyWindow.MyVisionDirector.MyFitLine.FitLineNumber; i++)
            {
                PxFitLineSet _FitLine = MyWindow.MyVisionDirector.MyFitLine.ReadFitLineSetting(i);
                MeasureDraw.DrawFitLine(_Img, _FitLine, i, _Live, ElementManipulation.MoveObject);
                // Hit testing stops after the first line whose handle was clicked, so when handles
                // overlap the lowest index wins.
                if (_IsGetClick && ElementManipulation.GetHandleClick(_MouseClickX, _MouseClickY, i, MouseFunctions.MOVEFITLINE)) _IsGetClick = false;
                // A stopped redraw shows only the line areas; the fitted results are not drawn on
                // the copy.
                if (!_Live) continue;
                if (_FitLine.GetOk)
                {
                    // Fitted end points are truncated to int, so 120.8 becomes 120. The segment is
                    // drawn in red (Bgr order), 2 px thick.
                    LineSegment2D[] _Found = { new LineSegment2D(new System.Drawing.Point((int)_FitLine.FitLineStartX, (int)_FitLine.FitLineStartY),
                        new System.Drawing.Point((int)_FitLine.FitLineEndX, (int)_FitLine.FitLineEndY)) };
                    GenericDraw.DrawLines(ref _Img, _Found, new Bgr(0, 0, 255), 2);
                }
                // Only the selected line fills the value labels; -1 matches no line.
                if (i != IndexFitLine) continue;
                int _AcqOk = _FitLine.TotalAcqOk;
                int _AcqErr = _FitLine.TotalAcqErr;
                // When the fit failed, the *** values remain and _Time stays empty, so the OK
                // label shows only the count.
                string _Angle = "***", _Length = "***", _Time = "", _FpsS = "";
                if (_FitLine.GetOk)
                {
                    _Angle = Math.Round(_FitLine.FitLineAngleDrg, 2).ToString(MyWindow.NewProvider) + " (D: " + Math.Round(_FitLine.GetDeviationAngle(), 2).ToString(MyWindow.NewProvider) + ")";
                    // Length in pixels and millimetres: 250 px at 0.04 gives 10.000 mm.
                    _Length = Convert.ToInt32(_FitLine.FitLineLength).ToString() + " px  " + Math.Round(_FitLine.FitLineLength * _Factor, 3).ToString(MyWindow.NewProvider)
                        + " (D: " + Math.Round(_FitLine.GetDeviationLength() * _Factor, 3).ToString(MyWindow.NewProvider) + ")";
                    Utility.GetTimes(_AcqOk, out _Time, out _FpsS);
                }
                // Posted to the label's dispatcher at Background priority, so the labels are
                // written on the UI thread using the values taken here.
                MyPage.LblFitLineAngleValue.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MyPage.LblFitLineAngleValue.Content = _Angle;
                    MyPage.LblMMFitLine.Content = _Length;
                    MyPage.LblOkFitLine.Content = _Time == "" ? _AcqOk.ToString() : _AcqOk.ToString() + "    " + _Time + " " + _FpsS;
                    MyPage.LblErrFitLine.Content = _AcqErr.ToString();
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
            // The drawn image goes back to the vision control; a stopped redraw replaces it with
            // the fresh copy.
            MyWindow.PxVisionImage.Image = _Img;
        }

        private void _SetCombo()
        {
            // Combo selections reach IndexFitLine through _IndexChanged.
            _ComboCount = new ComboCount(MyWindow, MyPage.GridCombo, "Fit Line Selected", _IndexChanged);
            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyFitLine.FitLineNumber);
        }

        private void _IndexChanged(int _Index)
        {
            IndexFitLine = _Index;
        }

        internal void SetDefaultFitLine()
        {
            // The handlers are detached while the defaults and filter values are written, and
            // attached again afterwards.
            _DisableEvents();
            MyWindow.MyVisionDirector.MyPxCore.MyFitLine.SetDefault();
            MyWindow.SetFilterPar();
            _EnableEvents();
        }

        private void _StartFitLineTest()
        {
            Utility.StartTest(_GetFrames);
        }

        /// <summary>
        /// Multi-frame passes the window's captured frame; otherwise the director grabs one.
        /// </summary>
        private void _GetFrames()
        {
            try
            {
                Mat _Input = null;
                if (Utility.MultiFrame)
                {
                    // The window's frame object itself is passed to the fit, not a copy, and is
                    // also kept in _FrameCapture.
                    _FrameCapture = MyWindow.FrameCapture;
                    _Input = _FrameCapture;
                }
                PxCore.PxVisionError _Error = MyWindow.MyVisionDirector.MyFitLine.GetFitLine(_Input, out PxFitLineSet[] _FitLines, out Mat _ImageOut);
                Image<Bgr, byte> _Img = _ImageOut.ToImage<Bgr, byte>();
                // Two separate clones, one for the window's saved output and one for _OffImage, so
                // later drawing on either leaves the other untouched.
                MyWindow.SaveOriginalImageOut = _Img.Clone();
                // Kept before the error check, so stopped redraws have a base image.
                _OffImage = _Img.Clone();
                // After a vision error the frame is still kept in _OffImage, but it is neither
                // shown nor drawn.
                if (_Error != PxCore.PxVisionError.VisionNoError) return;
                MyWindow.PutImageInVision(_Img);
                _ShowDraw(false);
            }
            catch
            {
            }
        }

        private void _SetParamatersValues()
        {
            // The window's filter parameters are written before this tab's handlers attach.
            MyWindow.SetFilterPar();
            _EnableEvents();
        }

        private void _DisableEvents()
        {
            // Detaches the window's events before the page handlers.
            MyWindow.DisableEvents();
            MyPage.BtnRemove.Click -= BtnRemove_Click;
            MyPage.BtnAdd.Click -= BtnAdd_Click;
            MyPage.CheckBlack.Click -= CheckBlack_Click;
            MyPage.BtnGetByMouse.Click -= BtnGetByMouse_Click;
            MyPage.BtnSetPosition.Click -= BtnSetPosition_Click;
            MyPage.BtnResetData.Click -= BtnResetData_Click;
            MyPage.BtnSetWidth.Click -= BtnSetWidth_Click;
            MyPage.BtnMove.Click -= BtnMove_Click;
            MyPage.BtnSetAngle.Click -= BtnSetAngle_Click;
            MyPage.CmbMode.SelectionChanged -= CmbMode_SelectionChanged;
            MyWindow.CaptureIsFinished -= MyWindow_CaptureIsFinished;
            MyWindow.CaptureStartStop -= MyWindow_CaptureStartStop;
        }

        /// <summary>
        /// Mirror of _DisableEvents; each activation adds one subscription per handler.
        /// </summary>
        private void _EnableEvents()
        {
            MyWindow.EnableEvents();
            MyPage.BtnRemove.Click += BtnRemove_Click;
            MyPage.BtnAdd.Click += BtnAdd_Click;
            MyPage.CheckBlack.Click += CheckBlack_Click;
            MyPage.BtnGetByMouse.Click += BtnGetByMouse_Click;
            MyPage.BtnSetPosition.Click += BtnSetPosition_Click;
            MyPage.BtnResetData.Click += BtnResetData_Click;
            MyPage.BtnSetWidth.Click += BtnSetWidth_Click;
            MyPage.BtnMove.Click += BtnMove_Click;
            MyPage.BtnSetAngle.Click += BtnSetAngle_Click;
            MyPage.CmbMode.SelectionChanged += CmbMode_SelectionChanged;
            MyWindow.CaptureIsFinished += MyWindow_CaptureIsFinished;
            MyWindow.CaptureStartStop += MyWindow_CaptureStartStop;
        }
    }
}
