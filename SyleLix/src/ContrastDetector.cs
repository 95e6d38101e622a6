/*
 * Runs a WPF tab that creates, selects, edits and removes contrast-detector settings and draws
 * them over the current frame. The settings live in a list owned by the vision director. Setting
 * Activate to true clears the selection, starts a test loop that runs _GetFrames, loads parameters
 * and hooks the page handlers; setting it to false unhooks them. Selection is held in
 * IndexContrastDetector and IndexPoly, whose setters update the page and then reload data, so most
 * handlers expect a detector to be selected. Rectangle, circle, polygon and move mouse tools
 * report back through callbacks that write into the selected set, and every change ends in
 * _ShowDraw.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Emgu.CV;
using Emgu.CV.Structure;
using NorreVo;

namespace SyleLix
{

    public class ContrastDetector : BaseTab
    {
        /// <summary>
        /// Rebound in _ShowData to the ThMin and ThMax of whichever detector is selected.
        /// </summary>
        SliderSetting _SliderThMin;
        SliderSetting _SliderThMax;
        /// <summary>
        /// Standard page buttons whose two callbacks are _Exit and _Default.
        /// </summary>
        StandardButtons _BtnDef;
        /// <summary>
        /// Detector selector; its change callback _IndexChanged sets IndexContrastDetector.
        /// </summary>
        ComboCount _ComboCount;
        readonly MainWindow MyWindow;
        /// <summary>
        /// Holds the window's captured frame, and is used only when MultiFrame is on.
        /// </summary>
        Mat _FrameCapture;
        readonly int[] _MouseDown = new int[2];
        bool _Activate;
        /// <summary>
        /// Backing field for IndexContrastDetector; -1 means no detector is selected.
        /// </summary>
        int _IndexContrastDetector;
        /// <summary>
        /// Index of the selected invalid-region polygon inside the selected detector, or -1 for
        /// none; five BtnI_ buttons cap it at 0..4.
        /// </summary>
        int _IndexPoly;
        /// <summary>
        /// Original background of the first BtnI_ button, used to repaint polygon buttons that are
        /// no longer selected.
        /// </summary>
        readonly Brush _SaveColor;
        /// <summary>
        /// Clone of the last processed output, used as the drawing base when capture is stopped and
        /// MultiFrame is on; while it is null, _ShowDraw draws nothing in that mode.
        /// </summary>
        Image<Bgr, byte> _OffImage = null;
        /// <summary>
        /// Last click position in image coordinates, stored for the handle hit test in _ShowDraw.
        /// </summary>
        int _MouseClickX;
        int _MouseClickY;
        /// <summary>
        /// Region type names whose index matches the stored TypeRegion value (0 Rect, 1 Circle) and
        /// the item order added to CmbType.
        /// </summary>
        string[] _ComboString;

        public ContrastDetector(MainWindow _MyWindow) : base(_MyWindow)
        {
            MyWindow = _MyWindow;
            _FrameCapture = new Mat();
            _SetSlider();
            _SetDefaultBtn();
            _Translate();
            // Setting -1 here hides the settings grid and disables the remove and mouse-tool
            // buttons; _ShowData then returns at once because nothing is selected.
            IndexContrastDetector = -1;
            _SetCombo();
            IndexPoly = -1;
            // Hooked once for the life of the tab, unlike the page handlers that come and go with
            // Activate.
            _SetBtnEvents();
            _SetComboValues();
            Button Btn0 = Utility.GetBtn(MyPage.GridInvalidRegion, 0, "BtnI_");
            // Captured after the buttons exist so the IndexPoly setter can restore unselected
            // polygon buttons to this colour.
            _SaveColor = Btn0.Background;
            // Closing the menu deactivates the tab, which unhooks its page handlers.
            MyWindow.MenuClose += MyWindow_MenuClose;
        }

        /// <summary>
        /// Works as a toggle: while a polygon capture is running (GetPoly is set), a click cancels
        /// it; otherwise, with a detector selected, it installs the completion and overlay
        /// callbacks, starts polyline capture and relabels the button, and _CancelPoly later
        /// restores the label.
        /// </summary>
        private void BtnGetInvalidByMouse_Click(object sender, RoutedEventArgs e)
        {
            if (MouseFunctions.GetPoly != null)
            {
                _CancelPoly();
                return;
            }
            if (IndexContrastDetector == -1) return;
            MouseFunctions.GetPoly = _GetPoly;
            MouseFunctions.ImagePoly = _ImagePoly;
            MouseFunctions.GetPolyLine();
            MyPage.BtnGetInvalidByMouse.Content = "Get";
        }

        private void BtnCircleByMouse_Click(object sender, RoutedEventArgs e)
        {
            _GetCircleByMouse();
        }

        private void BtnRectByMouse_Click(object sender, RoutedEventArgs e)
        {
            _GetRectByMouse();
        }

        private void BtnAddInvalid_Click(object sender, RoutedEventArgs e)
        {
            _AddInvalidRegion();
        }

        private void BtnRemoveInvalid_Click(object sender, RoutedEventArgs e)
        {
            _RemoveInvalidRegion();
        }

        private void BtnSetRegion_Click(object sender, RoutedEventArgs e)
        {
            int Type;
            // Any type text other than "Rect" is treated as a circle (1).
            if (MyPage.CmbType.Text == "Rect") Type = 0; else Type = 1;
            // All four fields must parse with the window's format provider, even for a circle,
            // which leaves the fourth unused; any parse failure abandons the edit without change.
            // Example: Rect with 10, 20, 30, 40 gives SetNewRegion(0, [10,20,30,40]).
            double[] Par = new double[4];
            try
            {
                Par[0] = double.Parse(MyPage.TxtPar1.Text, MyWindow.NewProvider);
                Par[1] = double.Parse(MyPage.TxtPar2.Text, MyWindow.NewProvider);
                Par[2] = double.Parse(MyPage.TxtPar3.Text, MyWindow.NewProvider);
                Par[3] = double.Parse(MyPage.TxtPar4.Text, MyWindow.NewProvider);
            }
            catch
            {
                return;
            };

            GetContrastDetectorSet[IndexContrastDetector].SetNewRegion(Type, Par);
            // Relabels the parameter fields in case the region type changed.
            _SetText();
            _ShowDraw(false);
        }

        /// <summary>
        /// The four channel boxes act as one exclusive choice: 0 gray, 1 red, 2 green, 3 blue, the
        /// same mapping _ShowData uses to restore the check.
        /// </summary>
        private void CheckRed_Click(object sender, RoutedEventArgs e)
        {
            MyPage.CheckGray.IsChecked = false;
            MyPage.CheckGreen.IsChecked = false;
            MyPage.CheckBlue.IsChecked = false;
            GetContrastDetectorSet[IndexContrastDetector].RgbChannel = 1;
        }

        private void CheckGreen_Click(object sender, RoutedEventArgs e)
        {
            MyPage.CheckGray.IsChecked = false;
            MyPage.CheckRed.IsChecked = false;
            MyPage.CheckBlue.IsChecked = false;
            GetContrastDetectorSet[IndexContrastDetector].RgbChannel = 2;
        }

        private void CheckBlue_Click(object sender, RoutedEventArgs e)
        {
            MyPage.CheckGray.IsChecked = false;
            MyPage.CheckRed.IsChecked = false;
            MyPage.CheckGreen.IsChecked = false;
            GetContrastDetectorSet[IndexContrastDetector].RgbChannel = 3;
        }

        private void CheckGray_Click(object sender, RoutedEventArgs e)
        {
            MyPage.CheckBlue.IsChecked = false;
            MyPage.CheckRed.IsChecked = false;
            MyPage.CheckGreen.IsChecked = false;
            GetContrastDetectorSet[IndexContrastDetector].RgbChannel = 0;
        }

        private void MyWindow_MenuClose(object sender, EventArgs e)
        {
            if (Activate) Activate = false;
        }

        private void BtnMove_Click(object sender, RoutedEventArgs e)
        {
            // Starts move mode over all detectors, with _GetMouseDown as the click callback that
            // feeds the handle hit test.
            ElementManipulation.SetMoveObj(GetContrastDetectorSet.Count, _GetMouseDown, MyPage.BtnMove, null);
            _ShowDraw(false);
        }

        private void BtnResetData_Click(object sender, RoutedEventArgs e)
        {
            // Resets the selected detector's data first, then the utility's internal data.
            GetContrastDetectorSet[IndexContrastDetector].ResetData();
            Utility.ResetInternalData();
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            _AddContrastDetector();
        }

        /// <summary>
        /// e is true when capture starts: editing buttons are disabled and move mode is cancelled.
        /// When capture stops they are all re-enabled.
        /// </summary>
        private void MyWindow_CaptureStartStop(object sender, bool e)
        {
            MyPage.BtnAdd.IsEnabled = !e;
            MyPage.BtnRemove.IsEnabled = !e;
            MyPage.BtnRectByMouse.IsEnabled = !e;
            MyPage.BtnCircleByMouse.IsEnabled = !e;
            MyPage.BtnAddInvalid.IsEnabled = !e;
            MyPage.BtnRemoveInvalid.IsEnabled = !e;
            MyPage.BtnGetInvalidByMouse.IsEnabled = !e;
            if (e) ElementManipulation.NoMoveObj(MyPage.BtnMove);
        }

        /// <summary>
        /// Redraws the overlay after each finished capture so the statistics labels follow the new
        /// frame.
        /// </summary>
        private void MyWindow_CaptureIsFinished(object sender, bool e)
        {
            _ShowDraw(false);
        }

        private void _Btn1_Click(object sender, RoutedEventArgs e)
        {
            Button Btn = (Button)sender;
            // Each polygon button's Tag carries the polygon index it selects.
            int Value = int.Parse(Btn.Tag.ToString());
            IndexPoly = Value;
        }

        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            _RemoveContrastDetector();
        }

        /// <summary>
        /// Returns the director's own list object, so adding or removing through this property
        /// changes the sets the detector engine reads.
        /// </summary>
        internal System.Collections.Generic.List<PxContrastDetectorSet> GetContrastDetectorSet
        {
            get
            {
                return MyWindow.MyVisionDirector.MyContrastDetector.GetContrastDetectorSetted;
            }
        }

        int IndexPoly
        {
            get
            {
                return _IndexPoly;
            }
            set
            {
                // -1 resets all five polygon buttons and clears the points text.
                if (value == -1)
                {
                    Utility.InvisibleVisible(MyPage.GridInvalidRegion, -1, 5, _SaveColor, "BtnI_");
                    MyPage.PointsList.Content = "";
                }
                else
                {
                    // Selecting the same polygon again returns early without refreshing the points
                    // text.
                    if (value == _IndexPoly) return;
                    // Unpaints the previous selection before painting the new one red, so only one
                    // button is highlighted.
                    if (_IndexPoly != -1)
                    {
                        Button Btn1 = Utility.GetBtn(MyPage.GridInvalidRegion, _IndexPoly, "BtnI_");
                        Btn1.Background = _SaveColor;
                    }
                    Button Btn = Utility.GetBtn(MyPage.GridInvalidRegion, value, "BtnI_");
                    Btn.Background = System.Windows.Media.Brushes.Red;
                }
                _IndexPoly = value;
                _ShowIdxPoly();
            }
        }

        internal int IndexContrastDetector
        {
            get
            {
                return _IndexContrastDetector;
            }
            set
            {
                // -1 hides the settings grid and disables the remove and mouse-tool buttons.
                if (value == -1)
                {
                    MyPage.GridSetContrastDetector.Visibility = Visibility.Hidden;
                    MyPage.BtnRemove.IsEnabled = false;
                    MyPage.LblIdxContrastDetector.Content = "**";
                    MyPage.BtnRectByMouse.IsEnabled = false;
                    MyPage.BtnCircleByMouse.IsEnabled = false;
                }
                else
                {
                    // Re-selecting the current index returns before _ShowData runs, so code that
                    // changes the current set calls _ShowData itself.
                    if (value == _IndexContrastDetector) return;
                    MyPage.GridSetContrastDetector.Visibility = Visibility.Visible;
                    // Edit buttons are enabled only while capture is stopped, matching
                    // MyWindow_CaptureStartStop.
                    if (!MyWindow.CaptureIsStart)
                    {
                        MyPage.BtnRemove.IsEnabled = true;
                        MyPage.BtnRectByMouse.IsEnabled = true;
                        MyPage.BtnCircleByMouse.IsEnabled = true;
                    }
                    // The label shows a 1-based number: index 0 displays "1".
                    MyPage.LblIdxContrastDetector.Content = (value + 1).ToString();
                }
                _IndexContrastDetector = value;
                _ShowData();
            }
        }

        internal bool Activate
        {
            get
            {
                return _Activate;
            }
            set
            {
                // The base state is updated before the local handlers are hooked or unhooked.
                base.Activate = value;
                if (value == false)
                {
                    _DisableEvents();
                }
                else
                {
                    // Both selections are cleared first, so the first detector selected below
                    // passes the same-index check and loads its data.
                    IndexContrastDetector = -1;
                    IndexPoly = -1;
                    MyWindow.StartAll(_StartContrastDetectorTest, MyWindow.ContrastDetectorTab);
                    _SetParamatersValues();
                    MyWindow.AllFilters = true;
                    if (MyWindow.MyVisionDirector.MyContrastDetector.ContrastDetectorNumber > 0)
                    {
                        // _IndexChanged(0) is also called directly; if the combo already raised
                        // it, the same-index check makes the second call a no-op.
                        _ComboCount.SelectedIndex = 0;
                        _IndexChanged(0);
                    }
                    _ShowDraw(false);
                    // The move tool calls Redraw whenever a dragged handle changes a region.
                    ElementManipulation.Redraw = Redraw;
                    MyWindow.DisableAllRegion();
                }
                _Activate = value;
            }
        }
        ContrastDetectorPage MyPage
        {
            get
            {
                return MyWindow.MyContrastDetectorPage;
            }

        }

        void _Exit()
        {
            Activate = false;
        }

        void _Default()
        {
            SetDefaultContrastDetector();
        }

        void _SetDefaultBtn()
        {
            // Wires the default button to restore core defaults and the exit button to deactivate
            // the tab.
            _BtnDef = new StandardButtons(MyWindow, MyPage.BtnDefGrid, _Exit, _Default);
        }

        void _SetSlider()
        {
            _SliderThMin = new SliderSetting(MyWindow, null, MyPage.GridThMin, null, "Th Min", 0, 100, 1, 0);
            _SliderThMax = new SliderSetting(MyWindow, null, MyPage.GridThMax, null, "Th Max", 0, 100, 1, 0);
        }

        /// <summary>
        /// Overlay callback used during polygon capture: draws the selected detector's region onto
        /// the image it is given.
        /// </summary>
        void _ImagePoly(Image<Bgr, byte> _Image)
        {
            PxContrastDetectorSet TempData = MyWindow.MyVisionDirector.MyContrastDetector.ReadContrastDetectorSetting(IndexContrastDetector);
            ImageDraw.DetectorDraw.DrawContrastRegion(_Image, TempData);
        }

        /// <summary>
        /// Completion callback for polygon capture. A polygon is stored only when it has more than
        /// two segments, was not cancelled and a polygon slot is selected. It is closed by
        /// repeating the first point: segments starting at A, B, C give [A, B, C, A]. The slot's
        /// old points are cleared and then replaced. Every path ends in _CancelPoly.
        /// </summary>
        void _GetPoly(bool _Cancel)
        {
            if (MouseFunctions.PolyLineList.Count > 2 && _Cancel == false && IndexPoly != -1)
            {
                System.Drawing.Point[] Points = new System.Drawing.Point[MouseFunctions.PolyLineList.Count + 1];
                for (int i = 0; i < MouseFunctions.PolyLineList.Count; i++) Points[i] = MouseFunctions.PolyLineList[i].P1;
                Points[MouseFunctions.PolyLineList.Count] = MouseFunctions.PolyLineList[0].P1;
                GetContrastDetectorSet[IndexContrastDetector].Poly[IndexPoly].Clear();
                GetContrastDetectorSet[IndexContrastDetector].Poly[IndexPoly].Push(Points);
                _ShowIdxPoly();
            }
            _CancelPoly();
        }

        /// <summary>
        /// Tears down the capture state shared through MouseFunctions, so the next click on the
        /// polygon button starts a new capture instead of cancelling.
        /// </summary>
        void _CancelPoly()
        {
            MouseFunctions.DisableFunction();
            MouseFunctions.PolyLineList.Clear();
            MouseFunctions.GetPoly = null;
            MouseFunctions.ImagePoly = null;
            MyPage.BtnGetInvalidByMouse.Content = "By Mouse";
            _ShowDraw(false);
        }

        void _GetCircleByMouse()
        {
            // Move mode is cancelled before starting a mouse capture so the two tools do not both
            // react to clicks.
            ElementManipulation.NoMoveObj(MyPage.BtnMove);
            Utility.GetByMouse(MyPage.BtnCircleByMouse, _GetCircle, 4);
        }

        void _GetRectByMouse()
        {
            ElementManipulation.NoMoveObj(MyPage.BtnMove);
            Utility.GetByMouse(MyPage.BtnRectByMouse, _GetRect, 2);
        }

        /// <summary>
        /// The second pair is taken as an offset from the first point. Example: (100, 50, 30, 40)
        /// gives end point (130, 90), offset 30 by 40, radius 50, stored as circle [100, 50, 50,
        /// 0]. Convert.ToInt32 rounds half to even, so a distance of 2.5 gives 2.
        /// </summary>
        bool _GetCircle(int _X, int _Y, int _X1, int _Y1)
        {
            _X1 = _X + _X1;
            _Y1 = _Y + _Y1;
            MyPage.BtnCircleByMouse.Content = "Circle";
            double[] Pars = new double[4];
            Pars[0] = _X;
            Pars[1] = _Y;
            double X = _X1 - _X;
            double Y = _Y1 - _Y;
            double R = System.Convert.ToInt32(Math.Sqrt(X * X + Y * Y));
            Pars[2] = R;

            GetContrastDetectorSet[IndexContrastDetector].SetNewRegion(1, Pars);
            _ShowDraw(false);
            // _ShowData is called directly because the selected index has not changed, so the
            // setter would not reload the form.
            _ShowData();
            return false;
        }

        /// <summary>
        /// The four values are stored unchanged as a type-0 region; _SetText labels them X, Y, W,
        /// H.
        /// </summary>
        bool _GetRect(int _X, int _Y, int _X1, int _Y1)
        {
            MyPage.BtnRectByMouse.Content = "Rect";
            double[] Pars = new double[4];
            Pars[0] = _X;
            Pars[1] = _Y;
            Pars[2] = _X1;
            Pars[3] = _Y1;

            GetContrastDetectorSet[IndexContrastDetector].SetNewRegion(0, Pars);
            _ShowDraw(false);
            _ShowData();
            return false;
        }

        void _ShowIdxPoly()
        {
            // Needs both a detector and a polygon selected; otherwise the label is left as it is.
            if (IndexPoly == -1 || IndexContrastDetector == -1) return;
            System.Drawing.Point[] Points = GetContrastDetectorSet[IndexContrastDetector].Poly[IndexPoly].ToArray();
            string Text = "";
            string Point = "";
            for (int i = 0; i < Points.Length; i++)
            {
                // Produces a flat comma list with no separator before the first pair: (1,2),(3,4)
                // becomes "1,2,3,4", and a closed polygon shows its first point again at the end.
                Text = Text + Point + Points[i].X + "," + Points[i].Y;
                Point = ",";

            }
            MyPage.PointsList.Content = Text;
        }

        void _SetText()
        {
            if (GetContrastDetectorSet[IndexContrastDetector].TypeRegion == PxDetectorSet.PxTypeRoiRegion.Rect)
            {
                MyPage.LblPar1.Content = "X";
                MyPage.LblPar2.Content = "Y";
                MyPage.LblPar3.Content = "W";
                MyPage.LblPar4.Content = "H";
            }
            else
            {
                MyPage.LblPar1.Content = "Cx";
                MyPage.LblPar2.Content = "Cy";
                MyPage.LblPar3.Content = "R";
                // A circle has no fourth parameter, so its label is a placeholder.
                MyPage.LblPar4.Content = "**";
            }
        }

        void _SetComboValues()
        {
            _ComboString = new string[2];
            _ComboString[0] = "Rect";
            _ComboString[1] = "Circle";
            for (int i = 0; i < _ComboString.Length; i++) MyPage.CmbType.Items.Add(_ComboString[i]);
        }

        /// <summary>
        /// Redraws the overlay and reloads the form for the selected detector.
        /// </summary>
        internal void Redraw()
        {
            _ShowDraw(false);
            _ShowData();
        }

        void _GetMouseDown(System.Drawing.Point _P)
        {
            int X, Y;
            // Converts the raw mouse point to image coordinates before the hit test.
            MouseFunctions.ConvertPoint(_P, out X, out Y);
            _GetClickIdx(X, Y);
        }

        void _GetClickIdx(int _X, int _Y)
        {
            _MouseClickX = _X;
            _MouseClickY = _Y;
            // Redraw with the hit test enabled so the move tool can find which detector handle was
            // clicked.
            _ShowDraw(true);
        }

        void _AddContrastDetector()
        {
            // Adding is blocked while capture runs so the list does not change under the running
            // detector.
            if (MyWindow.CaptureIsStart == true) return;
            PxContrastDetectorSet PxContrastDetectorSet = new PxContrastDetectorSet();
            MyWindow.MyVisionDirector.MyContrastDetector.GetContrastDetectorSetted.Add(PxContrastDetectorSet);
            _ShowDraw(false);
            // Rebuilds the combo from the new count and selects its last item, which routes
            // through _IndexChanged to load the new set.
            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyContrastDetector.ContrastDetectorNumber);
            _ComboCount.SelectedIndex = MyWindow.MyVisionDirector.MyContrastDetector.ContrastDetectorNumber - 1;
        }

        void _RemoveContrastDetector()
        {
            if (IndexContrastDetector == -1) return;
            // The prompt uses the 1-based number shown in the label.
            string Message = "Remove the ContrastDetector [" + (IndexContrastDetector + 1) + "] ?";
            var _Return = MessageBox.Show(Message, "SYLELIX", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxOptions.ServiceNotification);
            if (_Return == MessageBoxResult.Yes)
            {
                GetContrastDetectorSet.RemoveAt(IndexContrastDetector);
                // Selection is cleared before the combo is rebuilt, so picking index 0 again
                // afterwards is not skipped by the setter's same-index check.
                IndexContrastDetector = -1;
                _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyContrastDetector.ContrastDetectorNumber);
                if (MyWindow.MyVisionDirector.MyContrastDetector.ContrastDetectorNumber > 0)
                    _ComboCount.SelectedIndex = 0;
                _ShowDraw(false);
            }
        }

        /// <summary>
        /// Copies the selected detector's settings into the form. Region fields and checks come
        /// from ReadContrastDetectorSetting, while the sliders bind to the entry in the live list.
        /// All channel checks are cleared first, and an RgbChannel outside 0..3 leaves them all
        /// unchecked.
        /// </summary>
        void _ShowData()
        {
            if (IndexContrastDetector == -1) return;
            PxContrastDetectorSet TempData = MyWindow.MyVisionDirector.MyContrastDetector.ReadContrastDetectorSetting(IndexContrastDetector);
            MyPage.CmbType.Text = _ComboString[TempData.TypeRegion];
            MyPage.TxtPar1.Text = TempData.RegionPar[0].ToString(MyWindow.NewProvider);
            MyPage.TxtPar2.Text = TempData.RegionPar[1].ToString(MyWindow.NewProvider);
            MyPage.TxtPar3.Text = TempData.RegionPar[2].ToString(MyWindow.NewProvider);
            MyPage.TxtPar4.Text = TempData.RegionPar[3].ToString(MyWindow.NewProvider);
            MyPage.CheckGray.IsChecked = false;
            MyPage.CheckRed.IsChecked = false;
            MyPage.CheckBlue.IsChecked = false;
            MyPage.CheckGreen.IsChecked = false;
            // Resetting to -1 first makes the assignment below repaint the first polygon button
            // even if index 0 was already selected.
            IndexPoly = -1;
            // Shows one polygon button for each stored polygon, out of five.
            Utility.InvisibleVisible(MyPage.GridInvalidRegion, TempData.Poly.Count, 5, _SaveColor, "BtnI_");
            if (TempData.Poly.Count > 0) IndexPoly = 0; else IndexPoly = -1;
            switch (TempData.RgbChannel)
            {
                case 0:
                    MyPage.CheckGray.IsChecked = true;
                    break;
                case 1:
                    MyPage.CheckRed.IsChecked = true;
                    break;
                case 2:
                    MyPage.CheckGreen.IsChecked = true;
                    break;
                case 3:
                    MyPage.CheckBlue.IsChecked = true;
                    break;
                default:
                    break;
            }
            _SliderThMin.SetTarget(GetContrastDetectorSet[IndexContrastDetector], "ThMin", GetContrastDetectorSet[IndexContrastDetector].ThMin);
            _SliderThMax.SetTarget(GetContrastDetectorSet[IndexContrastDetector], "ThMax", GetContrastDetectorSet[IndexContrastDetector].ThMax);
            _SetText();
        }

        void _ShowDraw(bool _IsGetClick)
        {
            // With no detectors nothing is drawn and the displayed image is left unchanged.
            if (MyWindow.MyVisionDirector.MyContrastDetector.ContrastDetectorNumber == 0) return;
            Image<Bgr, byte> CurrentFrame;
            // Live capture or single-frame mode draws on the window's current image as returned;
            // otherwise _OffImage is cloned so repeated redraws always start from the unmarked
            // processed frame.
            if (MyWindow.CaptureIsStart == true || Utility.MultiFrame == false)
                CurrentFrame = (Image<Bgr, byte>)MyWindow.PxVisionImage.Image;
            else
            {
                if (_OffImage != null) CurrentFrame = _OffImage.Clone(); else return;
            }
            if (CurrentFrame == null) return;
            for (int i = 0; i < MyWindow.MyVisionDirector.MyContrastDetector.ContrastDetectorNumber; i++)
            {
                PxContrastDetectorSet TempData = MyWindow.MyVisionDirector.MyContrastDetector.ReadContrastDetectorSetting(i);
                // Every detector is drawn, not only the selected one; the index i lets each one be
                // labelled.
                ImageDraw.DetectorDraw.DrawContrastDetector(CurrentFrame, TempData, i, MyWindow.CaptureIsStart || !Utility.MultiFrame, ElementManipulation.MoveObject);
                if (_IsGetClick == true)
                {
                    // The hit test stops at the first detector whose handle lies within 14 of the
                    // click, so overlapping handles resolve to the lowest index.
                    if (ElementManipulation.GetHandleClick(_MouseClickX, _MouseClickY, i, 14)) _IsGetClick = false;
                }

                if (MyWindow.CaptureIsStart == true || Utility.MultiFrame == false)
                {
                    if (i == IndexContrastDetector)
                    {
                        string _Time;
                        string _FpsS;
                        // Values are copied into locals before BeginInvoke, so the UI thread shows
                        // one consistent snapshot at background priority.
                        int _AcqOk = TempData.TotalAcqOk;
                        int _AcqErr = TempData.TotalAcqErr;
                        int _Contrast = TempData.GetContrast;
                        int _Dark = TempData.Dark;
                        int _Bright = TempData.Bright;
                        Utility.GetTimes(_AcqOk, out _Time, out _FpsS);
                        MyPage.LblContrastValue.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MyPage.LblContrastValue.Content = _Contrast.ToString();
                            MyPage.LblDarkValue.Content = _Dark.ToString();
                            MyPage.LblBrightValue.Content = _Bright.ToString();
                            MyPage.LblAcqOk.Content = _AcqOk.ToString() + "    " + _Time + " " + _FpsS;
                            MyPage.LblAcqErr.Content = _AcqErr.ToString();
                        }), System.Windows.Threading.DispatcherPriority.Background);
                    }
                }
            }
            // Writes the annotated frame back as the displayed image.
            MyWindow.PxVisionImage.Image = CurrentFrame;
        }

        void _SetCombo()
        {
            _ComboCount = new ComboCount(MyWindow, MyPage.GridCombo, "Detector Index Selected", _IndexChanged);
            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyContrastDetector.ContrastDetectorNumber);
        }

        void _IndexChanged(int _Index)
        {
            IndexContrastDetector = _Index;
        }

        void _SetBtnEvents()
        {
            // Five polygon buttons, matching the five-region limit in _AddInvalidRegion.
            for (int i = 0; i < 5; i++)
            {
                Button Btn = Utility.GetBtn(MyPage.GridInvalidRegion, i, "BtnI_");
                Btn.Click += _Btn1_Click;
            }
        }

        internal void SetDefaultContrastDetector()
        {
            // Handlers stay unhooked while the core defaults are restored and parameters reloaded,
            // and are hooked again afterwards.
            _DisableEvents();
            MyWindow.MyVisionDirector.MyPxCore.MyPxContrastDetector.SetDefault();
            _SetContrastDetectorParametersValues();
            _EnableEvents();
        }

        void _StartContrastDetectorTest()
        {
            // The test loop calls _GetFrames for each pass.
            Utility.StartTest(_GetFrames);
        }

        void _GetFrames()
        {
            try
            {

                PxContrastDetectorSet[] PxContrastDetector;
                Image<Bgr, byte> ImageOut;
                PxCore.PxVisionError _Err;
                // With MultiFrame the window's captured frame is processed; otherwise null is
                // passed to the detector.
                if (Utility.MultiFrame)
                {
                    _FrameCapture = MyWindow.FrameCapture;
                    _Err = GetDataContrastDetector(_FrameCapture, out PxContrastDetector, out ImageOut);
                }
                else _Err = GetDataContrastDetector(null, out PxContrastDetector, out ImageOut);
                // The output is kept before the error check, so offline redraws still have a base
                // frame after a failed pass.
                _OffImage = ImageOut.Clone();
                // On a vision error the new image is not shown or redrawn.
                if (_Err != PxCore.PxVisionError.VisionNoError) return;
                MyWindow.PutImageInVision(ImageOut);
                _ShowDraw(false);
            }
            catch { }
        }

        PxCore.PxVisionError GetDataContrastDetector(Mat InputImage, out PxContrastDetectorSet[] ContrastDetector, out Image<Bgr, byte> ImageOut)
        {
            Mat ImageO;
            PxCore.PxVisionError _Err = MyWindow.MyVisionDirector.MyContrastDetector.GetContrastDetector(InputImage, out ContrastDetector, out ImageO);
            // Converts the detector's Mat output to a BGR image.
            ImageOut = ImageO.ToImage<Bgr, byte>(false);
            // The window gets its own clone of the output, separate from the image later drawn on.
            MyWindow.SaveOriginalImageOut = ImageOut.Clone();
            return _Err;
        }

        void _SetParamatersValues()
        {
            // Loads parameters first and hooks handlers afterwards.
            _SetContrastDetectorParametersValues();
            _EnableEvents();
        }

        void _SetContrastDetectorParametersValues()
        {
            MyWindow.SetFilterPar();
        }

        /// <summary>
        /// Must remove exactly the handlers _EnableEvents adds, 16 in all; a handler missing here
        /// would be attached twice on the next activation and run twice per click.
        /// </summary>
        void _DisableEvents()
        {
            MyWindow.DisableEvents();
            MyPage.BtnRemove.Click -= BtnRemove_Click;
            MyPage.BtnAdd.Click -= BtnAdd_Click;
            MyPage.CheckGray.Click -= CheckGray_Click;
            MyPage.CheckBlue.Click -= CheckBlue_Click;
            MyPage.CheckGreen.Click -= CheckGreen_Click;
            MyPage.CheckRed.Click -= CheckRed_Click;
            MyPage.BtnResetData.Click -= BtnResetData_Click;
            MyPage.BtnMove.Click -= BtnMove_Click;
            MyPage.BtnSetRegion.Click -= BtnSetRegion_Click;
            MyPage.BtnRemoveInvalid.Click -= BtnRemoveInvalid_Click;
            MyPage.BtnAddInvalid.Click -= BtnAddInvalid_Click;
            MyPage.BtnRectByMouse.Click -= BtnRectByMouse_Click;
            MyPage.BtnCircleByMouse.Click -= BtnCircleByMouse_Click;
            MyPage.BtnGetInvalidByMouse.Click -= BtnGetInvalidByMouse_Click;
            MyWindow.CaptureIsFinished -= MyWindow_CaptureIsFinished;
            MyWindow.CaptureStartStop -= MyWindow_CaptureStartStop;
        }

        void _EnableEvents()
        {
            MyWindow.EnableEvents();
            MyPage.BtnRemove.Click += BtnRemove_Click;
            MyPage.BtnAdd.Click += BtnAdd_Click;
            MyPage.CheckGray.Click += CheckGray_Click;
            MyPage.CheckBlue.Click += CheckBlue_Click;
            MyPage.CheckGreen.Click += CheckGreen_Click;
            MyPage.CheckRed.Click += CheckRed_Click;
            MyPage.BtnResetData.Click += BtnResetData_Click;
            MyPage.BtnMove.Click += BtnMove_Click;
            MyPage.BtnSetRegion.Click += BtnSetRegion_Click;
            MyPage.BtnRemoveInvalid.Click += BtnRemoveInvalid_Click;
            MyPage.BtnRectByMouse.Click += BtnRectByMouse_Click;
            MyPage.BtnCircleByMouse.Click += BtnCircleByMouse_Click;
            MyPage.BtnAddInvalid.Click += BtnAddInvalid_Click;
            MyPage.BtnGetInvalidByMouse.Click += BtnGetInvalidByMouse_Click;
            MyWindow.CaptureIsFinished += MyWindow_CaptureIsFinished;
            MyWindow.CaptureStartStop += MyWindow_CaptureStartStop;
        }

        void _AddInvalidRegion()
        {
            // Requires a selected detector. At most five polygons are allowed, one per button.
            if (GetContrastDetectorSet[IndexContrastDetector].Poly.Count == 5) return;
            GetContrastDetectorSet[IndexContrastDetector].AddInvalidRegion();
            IndexPoly = -1;
            // After adding, the first polygon is selected, not the new one.
            if (GetContrastDetectorSet[IndexContrastDetector].Poly.Count > 0) IndexPoly = 0;
            Utility.InvisibleVisible(MyPage.GridInvalidRegion, GetContrastDetectorSet[IndexContrastDetector].Poly.Count, 5, _SaveColor, "BtnI_");
            _ShowDraw(false);
        }

        void _RemoveInvalidRegion()
        {
            // Needs both a detector and a polygon selected.
            if (IndexPoly == -1 || IndexContrastDetector == -1) return;
            string Message = "Remove the Invalid Region [" + (IndexPoly + 1) + "] ?";
            var _Return = MessageBox.Show(Message, "SYLELIX", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxOptions.ServiceNotification);
            if (_Return == MessageBoxResult.Yes)
            {
                // Removing shifts later polygons down one index, so the selection is reset to the
                // first remaining one.
                GetContrastDetectorSet[IndexContrastDetector].Poly.RemoveAt(IndexPoly);
                IndexPoly = -1;
                if (GetContrastDetectorSet[IndexContrastDetector].Poly.Count > 0) IndexPoly = 0;
                // Shows one button for each remaining polygon, so the last button disappears.
                Utility.InvisibleVisible(MyPage.GridInvalidRegion, GetContrastDetectorSet[IndexContrastDetector].Poly.Count, 5, _SaveColor, "BtnI_");
                _ShowDraw(false);
            }
        }

        void _Translate()
        {
        }

    }
}
