/*
 * Edits the fit circle settings held by the vision director and draws their results over the
 * camera image. Activate(true) attaches the page handlers, and Activate(false) or a menu close
 * detaches them. The combo chooses, through IndexFitCircle, which circle the text boxes, check
 * boxes and sliders edit. Each test frame runs through _GetFrames, which calls the director's fit
 * and then _ShowDraw. _ShowDraw paints every ring and, on live frames, each fitted circle and the
 * selected circle's figures. Move and mouse picks come back through _GetMouseDown, _GetCircle and
 * Redraw.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Emgu.CV;
using Emgu.CV.Structure;
using ImageDraw;
using NorreVo;

namespace SyleLix
{
    /// <summary>
    /// Drives the fit circle tab: keeps the selected fit circle, attaches the page handlers only
    /// while the tab is active, and draws every fit circle ring with its fitted circle on each
    /// new frame.
    /// </summary>
    public class FitCircle : BaseTab
    {
        /// <summary>
        /// _ShowData retargets each slider to a property of the selected circle, so moving a slider
        /// edits that circle's settings.
        /// </summary>
        private SliderSetting _SliderPressure;
        private SliderSetting _SliderPixelNoise;
        private SliderSetting _SliderGray;
        private SliderSetting _SliderStepAngle;
        private StandardButtons _BtnDef;
        private ComboCount _ComboCount;
        private readonly MainWindow MyWindow;
        /// <summary>
        /// Holds the window's frame in multi-frame mode; otherwise the director grabs its own
        /// frame.
        /// </summary>
        private Mat _FrameCapture;
        private bool _Activate;
        /// <summary>
        /// Zero-based index into GetFitCircleSet, or -1 for none. It is written only through
        /// IndexFitCircle, so the page follows every change.
        /// </summary>
        private int _IndexFitCircle;
        /// <summary>
        /// Image coordinates of the last press in move mode; _ShowDraw(true) tests them against
        /// each ring's handles.
        /// </summary>
        private int _MouseClickX;
        private int _MouseClickY;
        /// <summary>
        /// Copy of the last processed frame. When capture is stopped in multi-frame mode, redraws
        /// paint a fresh clone of it, so overlays do not pile up. While it is null, those redraws
        /// draw nothing.
        /// </summary>
        private Image<Bgr, byte> _OffImage = null;

        public FitCircle(MainWindow _MyWindow) : base(_MyWindow)
        {
            MyWindow = _MyWindow;
            _FrameCapture = new Mat();
            // Through the property, so the settings grid starts hidden until a circle is chosen.
            IndexFitCircle = -1;
            _SetCombo();
            _SetSlider();
            _SetDefaultBtn();
            MyWindow.MenuClose += MyWindow_MenuClose;
        }

        /// <summary>
        /// Closing the menu deactivates the tab, which detaches its handlers.
        /// </summary>
        private void MyWindow_MenuClose(object sender, EventArgs e)
        {
            if (Activate) Activate = false;
        }

        private void BtnMove_Click(object sender, RoutedEventArgs e)
        {
            // Starts move mode for every circle, with press points routed to _GetMouseDown, then
            // redraws with the current move state.
            ElementManipulation.SetMoveObj(GetFitCircleSet.Count, _GetMouseDown, MyPage.BtnMove, null);
            _ShowDraw(false);
        }

        private void BtnResetData_Click(object sender, RoutedEventArgs e)
        {
            // Clears the selected circle's stored results, then the shared internal data in
            // Utility.
            GetFitCircleSet[IndexFitCircle].ResetData();
            Utility.ResetInternalData();
        }

        private void BtnSetPosition_Click(object sender, RoutedEventArgs e)
        {
            _SetCirclePosition();
        }

        private void BtnGetByMouse_Click(object sender, RoutedEventArgs e)
        {
            // Ends any running move mode before the circle is picked by mouse; the pick arrives in
            // _GetCircle.
            ElementManipulation.NoMoveObj(MyPage.BtnMove);
            Utility.GetByMouse(MyPage.BtnGetByMouse, _GetCircle, 4);
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            _AddFitCircle();
        }

        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            _RemoveFitCircle();
        }

        private void CheckBlack_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked == true maps the unset state to false as well.
            GetFitCircleSet[IndexFitCircle].ProbePar.Dark = MyPage.CheckBlack.IsChecked == true;
            _ShowDraw(false);
        }

        /// <summary>
        /// AcqDirection 0 probes from the internal radius outwards, 1 from the external inwards.
        /// </summary>
        private void CheckInside_Click(object sender, RoutedEventArgs e)
        {
            GetFitCircleSet[IndexFitCircle].AcqDirection = MyPage.CheckInside.IsChecked == true ? 0 : 1;
            _ShowDraw(false);
        }

        /// <summary>
        /// While capture runs, circles cannot be added, removed or drawn by mouse, and any move
        /// ends.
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
            // Repaints the rings once capture ends, on whatever image _ShowDraw chooses for the
            // stopped state.
            _ShowDraw(false);
        }

        /// <summary>
        /// The fit circle settings the mouse functions move (MouseFunctions MOVEFITCIRCLE).
        /// </summary>
        internal List<PxFitCircleSet> GetFitCircleSet => MyWindow.MyVisionDirector.MyFitCircle.GetFitCircleSetted;

        /// <summary>
        /// -1 hides the settings grid and disables the actions that need a circle; re-selecting
        /// the same circle skips the refresh, so typed text is kept.
        /// </summary>
        private int IndexFitCircle
        {
            get => _IndexFitCircle;
            set
            {
                // -1 always runs the refresh, but _ShowData returns at once, so the hidden boxes
                // keep their last values.
                if (value == -1)
                {
                    MyPage.GridSetFitCircle.Visibility = Visibility.Hidden;
                    MyPage.BtnRemove.IsEnabled = false;
                    MyPage.LblIdxFitCircle.Content = "**";
                    MyPage.BtnGetByMouse.IsEnabled = false;
                }
                else
                {
                    if (value == _IndexFitCircle) return;
                    MyPage.GridSetFitCircle.Visibility = Visibility.Visible;
                    // While capture runs, Remove and By Mouse stay disabled, matching
                    // MyWindow_CaptureStartStop.
                    if (!MyWindow.CaptureIsStart)
                    {
                        MyPage.BtnRemove.IsEnabled = true;
                        MyPage.BtnGetByMouse.IsEnabled = true;
                    }
                    // The label is one-based, so index 0 shows "1".
                    MyPage.LblIdxFitCircle.Content = (value + 1).ToString();
                }
                _IndexFitCircle = value;
                _ShowData();
            }
        }

        internal new bool Activate
        {
            get => _Activate;
            set
            {
                // The base state is set first. On false, the handlers are detached. On true, the
                // selection is reset and the test started before the handlers are attached.
                base.Activate = value;
                if (!value) _DisableEvents();
                else
                {
                    // Reset to -1 so that the later selection of circle 0 is never skipped by the
                    // same-index check in IndexFitCircle.
                    IndexFitCircle = -1;
                    MyWindow.StartAll(_StartFitCircleTest, MyWindow.FitCircleTab);
                    _SetParamatersValues();
                    MyWindow.AllFilters = true;
                    if (MyWindow.MyVisionDirector.MyFitCircle.FitCircleNumber > 0)
                    {
                        _ComboCount.SelectedIndex = 0;
                        // Also called directly: if the combo already showed entry 0, setting
                        // SelectedIndex raises no SelectionChanged, and no circle would be
                        // selected.
                        _IndexChanged(0);
                    }
                    _ShowDraw(false);
                    // Hands ElementManipulation this tab's redraw.
                    ElementManipulation.Redraw = Redraw;
                    MyWindow.DisableAllRegion();
                }
                _Activate = value;
            }
        }

        private FitCirclePage MyPage => MyWindow.MyFitCirclePage;

        private void _Exit()
        {
            Activate = false;
        }

        private void _Default()
        {
            SetDefaultFitCircle();
        }

        private void _SetDefaultBtn()
        {
            _BtnDef = new StandardButtons(MyWindow, MyPage.BtnDefGrid, _Exit, _Default);
        }

        private void _SetSlider()
        {
            // One probe line every StepAngle degrees along the arc.
            _SliderStepAngle = new SliderSetting(MyWindow, null, MyPage.GridStepAngle, null, "Step Angle", 0.1, 30, 0, 1);
            _SliderPixelNoise = new SliderSetting(MyWindow, null, MyPage.GridPixelNoise, null, "Pixel Noise", 1, 100, 1, 0);
            _SliderPressure = new SliderSetting(MyWindow, null, MyPage.GridPixelPressure, null, "Pressure", 1, 100, 1, 0);
            _SliderGray = new SliderSetting(MyWindow, null, MyPage.GridGray, null, "Gray Value", 0, 255, 2, 0);
            // A black-to-white gradient behind the slider, matching its 0..255 gray range.
            _SliderGray.SliderValue.Background = new LinearGradientBrush(Color.FromRgb(0, 0, 0), Color.FromRgb(255, 255, 255), new Point(0, 0), new Point(1, 1));
        }

        internal void Redraw()
        {
            _ShowDraw(false);
            _ShowData();
        }

        private void _GetMouseDown(System.Drawing.Point _P)
        {
            // Converts the control point to image coordinates; _ShowDraw(true) then looks for a
            // handle under it.
            MouseFunctions.ConvertPoint(_P, out int _X, out int _Y);
            _MouseClickX = _X;
            _MouseClickY = _Y;
            _ShowDraw(true);
        }

        /// <summary>
        /// Unparsable text leaves the circle as it was.
        /// </summary>
        private void _SetCirclePosition()
        {
            try
            {
                // Fields are written in order. If one box fails to parse, the boxes before it are
                // already applied and the rest keep their old values. The redraw and _ShowData
                // then show the stored state.
                PxFitCircleSet _Set = GetFitCircleSet[IndexFitCircle];
                _Set.CenterX = double.Parse(MyPage.TxtCenterX.Text, MyWindow.NewProvider);
                _Set.CenterY = double.Parse(MyPage.TxtCenterY.Text, MyWindow.NewProvider);
                _Set.ExternalRadius = double.Parse(MyPage.TxtExternalRadius.Text, MyWindow.NewProvider);
                _Set.InternalRadius = double.Parse(MyPage.TxtInternalRadius.Text, MyWindow.NewProvider);
                _Set.StartAngle = double.Parse(MyPage.TxtStartAngle.Text, MyWindow.NewProvider);
                _Set.EndAngle = double.Parse(MyPage.TxtEndAngle.Text, MyWindow.NewProvider);
            }
            catch
            {
            }
            _ShowDraw(false);
            _ShowData();
        }

        /// <summary>
        /// The press point is the centre and the drag length the external radius; the internal
        /// radius keeps half of it, so the ring spans the edge being dragged to.
        /// </summary>
        private bool _GetCircle(int _X, int _Y, int _W, int _H)
        {
            MyPage.BtnGetByMouse.Content = "By Mouse";
            // The radius comes from the drag size. The internal radius is an integer half, so 41
            // gives 20.
            int _Radius = MouseFunctions.GetSquareLen(_W, _H);
            GetFitCircleSet[IndexFitCircle].CenterX = _X;
            GetFitCircleSet[IndexFitCircle].CenterY = _Y;
            GetFitCircleSet[IndexFitCircle].ExternalRadius = _Radius;
            GetFitCircleSet[IndexFitCircle].InternalRadius = _Radius / 2;
            _ShowDraw(false);
            _ShowData();
            return false;
        }

        private void _AddFitCircle()
        {
            // Adding is refused while capture runs, like the disabled Add button.
            if (MyWindow.CaptureIsStart) return;
            GetFitCircleSet.Add(new PxFitCircleSet());
            _ShowDraw(false);
            // Refilling clears the selection, which is reported as -1 and dropped. Selecting the
            // last entry then reaches IndexFitCircle through _IndexChanged.
            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyFitCircle.FitCircleNumber);
            _ComboCount.SelectedIndex = MyWindow.MyVisionDirector.MyFitCircle.FitCircleNumber - 1;
        }

        private void _RemoveFitCircle()
        {
            if (IndexFitCircle == -1) return;
            string _Title = "Remove the Fit Circle [" + (IndexFitCircle + 1).ToString() + "] ?";
            MessageBoxResult _Result = MessageBox.Show(_Title, "SYLELIX", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxOptions.ServiceNotification);
            if (_Result != MessageBoxResult.Yes) return;
            GetFitCircleSet.RemoveAt(IndexFitCircle);
            // Set to -1 before refilling, so selecting entry 0 afterwards still refreshes the
            // boxes even when circle 0 was the one removed.
            IndexFitCircle = -1;
            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyFitCircle.FitCircleNumber);
            if (MyWindow.MyVisionDirector.MyFitCircle.FitCircleNumber > 0) _ComboCount.SelectedIndex = 0;
            _ShowDraw(false);
        }

        private void _ShowData()
        {
            if (IndexFitCircle == -1) return;
            PxFitCircleSet _Set = MyWindow.MyVisionDirector.MyFitCircle.ReadFitCircleSetting(IndexFitCircle);
            MyPage.TxtCenterX.Text = _Set.CenterX.ToString(MyWindow.NewProvider);
            MyPage.TxtCenterY.Text = _Set.CenterY.ToString(MyWindow.NewProvider);
            MyPage.TxtExternalRadius.Text = _Set.ExternalRadius.ToString(MyWindow.NewProvider);
            MyPage.TxtInternalRadius.Text = _Set.InternalRadius.ToString(MyWindow.NewProvider);
            MyPage.TxtStartAngle.Text = _Set.StartAngle.ToString(MyWindow.NewProvider);
            MyPage.TxtEndAngle.Text = _Set.EndAngle.ToString(MyWindow.NewProvider);
            MyPage.CheckBlack.IsChecked = _Set.ProbePar.Dark;
            MyPage.CheckInside.IsChecked = _Set.AcqDirection == 0;
            // Points each slider at the named property of the selected circle or of its probe
            // parameters.
            _SliderStepAngle.SetTarget(_Set, "StepAngle", _Set.StepAngle);
            _SliderPixelNoise.SetTarget(_Set.ProbePar, "PixelNoise", _Set.ProbePar.PixelNoise);
            _SliderPressure.SetTarget(_Set.ProbePar, "PixelPressure", _Set.ProbePar.PixelPressure);
            _SliderGray.SetTarget(_Set.ProbePar, "GrayValue", _Set.ProbePar.GrayValue);
        }

        /// <summary>
        /// Draws every ring, the fitted circle of each good result, and the values of the
        /// selected one. Handle hits are tested while drawing when _IsGetClick is set.
        /// </summary>
        private void _ShowDraw(bool _IsGetClick)
        {
            // With no circles, the shown image is left untouched.
            if (MyWindow.MyVisionDirector.MyFitCircle.FitCircleNumber == 0) return;
            // Live means capture is running or single-frame mode, and drawing goes in place on the
            // image now shown. Otherwise a clone of _OffImage is painted, so the stored frame
            // stays clean for the next redraw.
            bool _Live = MyWindow.CaptureIsStart || !Utility.MultiFrame;
            Image<Bgr, byte> _Img;
            if (_Live) _Img = (Image<Bgr, byte>)MyWindow.PxVisionImage.Image;
            else
            {
                if (_OffImage == null) return;
                _Img = _OffImage.Clone();
            }
            if (_Img == null) return;
            double _Factor = MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM;
            for (int i = 0; i < MyWindow.MyVisionDirector.MyFitCircle.FitCircleNumber; i++)
            {
                PxFitCircleSet _Set = MyWindow.MyVisionDirector.MyFitCircle.ReadFitCircleSetting(i);
                MeasureDraw.DrawFitCircle(_Img, _Set, i, _Live, ElementManipulation.MoveObject);
                // Once GetHandleClick returns true the flag drops, so at most one circle, the
                // first hit in index order, takes the press.
                if (_IsGetClick && ElementManipulation.GetHandleClick(_MouseClickX, _MouseClickY, i, MouseFunctions.MOVEFITCIRCLE)) _IsGetClick = false;
                // Fitted circles and figures need a live frame; stopped redraws show the rings
                // only.
                if (!_Live) continue;
                if (_Set.GetOk)
                {
                    // For a good fit, draws a red circle (Bgr 0,0,255) of FitRadius around the
                    // fitted centre, plus a 30 by 30 cross.
                    _Img.Draw(new CircleF(new System.Drawing.PointF((float)_Set.FitCenterX, (float)_Set.FitCenterY), (float)_Set.FitRadius), new Bgr(0, 0, 255), 2);
                    GenericDraw.DrawCross(ref _Img, (float)_Set.FitCenterX, (float)_Set.FitCenterY, 30, 30, new Bgr(0, 0, 255), 2);
                }
                // Only the selected circle fills the result labels.
                if (i != IndexFitCircle) continue;
                int _AcqOk = _Set.TotalAcqOk;
                int _AcqErr = _Set.TotalAcqErr;
                // "***" marks a failed fit, and the time and fps stay empty.
                string _Pixel = "***", _MM = "***", _Time = "", _FpsS = "";
                if (_Set.GetOk)
                {
                    // Pixel values are rounded to one decimal and millimetre values to three. For
                    // example, FitCenterX 120.44 with ConversionFactorMM 0.05 shows X: 120.4 and
                    // X: 6.022.
                    _Pixel = "X: " + Math.Round(_Set.FitCenterX, 1).ToString(MyWindow.NewProvider) + " Y: " + Math.Round(_Set.FitCenterY, 1).ToString(MyWindow.NewProvider)
                        + " R: " + Math.Round(_Set.FitRadius, 1).ToString(MyWindow.NewProvider) + " (D: " + Math.Round(_Set.GetDeviationRadius(), 1).ToString(MyWindow.NewProvider) + ")";
                    // Millimetres = pixels x ConversionFactorMM.
                    _MM = "X: " + Math.Round(_Set.FitCenterX * _Factor, 3).ToString(MyWindow.NewProvider) + " Y: " + Math.Round(_Set.FitCenterY * _Factor, 3).ToString(MyWindow.NewProvider)
                        + " R: " + Math.Round(_Set.FitRadius * _Factor, 3).ToString(MyWindow.NewProvider) + " (D: " + Math.Round(_Set.GetDeviationRadius() * _Factor, 3).ToString(MyWindow.NewProvider) + ")";
                    Utility.GetTimes(_AcqOk, out _Time, out _FpsS);
                }
                // The labels are set through a queued Background-priority call on their dispatcher
                // rather than directly, using values captured in locals first.
                MyPage.LblPixelFitCircle.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MyPage.LblPixelFitCircle.Content = _Pixel;
                    MyPage.LblMMFitCircle.Content = _MM;
                    // The time and fps text are appended only when GetTimes produced a time.
                    MyPage.LblOkFitCircle.Content = _Time == "" ? _AcqOk.ToString() : _AcqOk.ToString() + "    " + _Time + " " + _FpsS;
                    MyPage.LblErrFitCircle.Content = _AcqErr.ToString();
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
            // Assigning the image back shows the overlays; in live mode it is the same object that
            // was just painted.
            MyWindow.PxVisionImage.Image = _Img;
        }

        private void _SetCombo()
        {
            // Combo picks are forwarded as a zero-based index to IndexFitCircle.
            _ComboCount = new ComboCount(MyWindow, MyPage.GridCombo, "Fit Circle Selected", _IndexChanged);
            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyFitCircle.FitCircleNumber);
        }

        private void _IndexChanged(int _Index)
        {
            IndexFitCircle = _Index;
        }

        internal void SetDefaultFitCircle()
        {
            _DisableEvents();
            // Defaults come from the core's fit circle object, then the window pushes the filter
            // parameters. The handlers stay detached meanwhile, so control changes made there
            // reach none of them.
            MyWindow.MyVisionDirector.MyPxCore.MyFitCircle.SetDefault();
            MyWindow.SetFilterPar();
            _EnableEvents();
        }

        private void _StartFitCircleTest()
        {
            Utility.StartTest(_GetFrames);
        }

        /// <summary>
        /// Multi-frame passes the window's captured frame; otherwise the director grabs one.
        /// </summary>
        private void _GetFrames()
        {
            // Any exception ends the frame silently, leaving the view as it was.
            try
            {
                // A null input lets the director grab the frame itself.
                Mat _Input = null;
                if (Utility.MultiFrame)
                {
                    _FrameCapture = MyWindow.FrameCapture;
                    _Input = _FrameCapture;
                }
                // Fits all circles on the frame; the image to display comes back in _ImageOut.
                PxCore.PxVisionError _Error = MyWindow.MyVisionDirector.MyFitCircle.GetFitCircle(_Input, out PxFitCircleSet[] _FitCircles, out Mat _ImageOut);
                Image<Bgr, byte> _Img = _ImageOut.ToImage<Bgr, byte>();
                MyWindow.SaveOriginalImageOut = _Img.Clone();
                // Kept before the error check, so stopped redraws have a base image.
                _OffImage = _Img.Clone();
                // On an error, the frame is kept for stopped redraws but is neither shown nor
                // overlaid.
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
            // The window loads its filter values before the handlers are attached.
            MyWindow.SetFilterPar();
            _EnableEvents();
        }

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
            MyPage.BtnMove.Click -= BtnMove_Click;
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
            MyPage.CheckInside.Click += CheckInside_Click;
            MyPage.BtnGetByMouse.Click += BtnGetByMouse_Click;
            MyPage.BtnSetPosition.Click += BtnSetPosition_Click;
            MyPage.BtnResetData.Click += BtnResetData_Click;
            MyPage.BtnMove.Click += BtnMove_Click;
            MyWindow.CaptureIsFinished += MyWindow_CaptureIsFinished;
            MyWindow.CaptureStartStop += MyWindow_CaptureStartStop;
        }
    }
}
