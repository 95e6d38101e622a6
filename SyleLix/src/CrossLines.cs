/*
 * Edits and previews the cross-line measurement regions in a WPF tab. The regions live in a list
 * owned by the vision director, and the controls on the page are bound to the region at
 * IndexCrossLines. Turning Activate on clears the selection, starts the test loop through
 * MyWindow.StartAll, loads the parameters and attaches the event handlers. The UI handlers then
 * write into GetCrossLinesSet[IndexCrossLines] and redraw. Each processed frame goes through
 * _GetFrames to GetDataCrossLines and then _ShowDraw, which overlays every region and posts the
 * selected region's results to the labels. Handlers are detached while code pushes values into the
 * controls, so those changes are not written back into the region.
 */
#region NuGet

using System;
using NorreVo;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Emgu.CV;
using System.Collections.Generic;
using Emgu.CV.Structure;
using ImageDraw;

#endregion


namespace SyleLix
{
    public class CrossLines : BaseTab
    {

        #region Cointrols
        /// <summary>
        /// Each slider is created in _SetSlider and is tied in _ShowData to one named property of
        /// the selected region through SetTarget.
        /// </summary>
        SliderSetting _SliderStep;
        SliderSetting _SliderGray;
        SliderSetting _SliderGripStep;
        SliderSetting _SliderNoise;
        SliderSetting _SliderProbeStep;
        SliderSetting _SliderProbeAngleTolerance;
        SliderSetting _SliderNearCross;
        SliderSetting _SliderAngleTolerance;
        SliderSetting _SliderDuplicateTolerance;
        SliderSetting _SliderCrossDistanceTolerance;
        SliderSetting _SliderLineDefinition;
        /// <summary>
        /// Holds the standard button group, which calls back into _Exit and _Default.
        /// </summary>
        StandardButtons _BtnDef;
        /// <summary>
        /// Lists the region indices and reports a user selection to _IndexChanged.
        /// </summary>
        ComboCount _ComboCount;
        #endregion
        #region Private Class Variable
        readonly MainWindow MyWindow;
        readonly int[] _MouseDown = new int[2];
        /// <summary>
        /// In multi-frame mode, _GetFrames replaces this with the window's latest captured frame on
        /// each call.
        /// </summary>
        Mat _FrameCapture;
        /// <summary>
        /// Copy of the last processed output image. _ShowDraw draws on it when capture is stopped
        /// in multi-frame mode. While it is null, nothing is drawn in that state.
        /// </summary>
        Image<Bgr, byte> _OffImage = null;
        /// <summary>
        /// Backing field for Activate. It is written only after the setter's side effects have run.
        /// </summary>
        bool _Activate;
        /// <summary>
        /// A value of -1 means no region is selected. Every handler that indexes GetCrossLinesSet
        /// with it needs a valid index.
        /// </summary>
        int _IndexCrossLines;
        /// <summary>
        /// The last click position in image coordinates, kept so _ShowDraw(true) can hit-test
        /// region handles against it.
        /// </summary>
        int _MouseClickX;
        int _MouseClickY;
        /// <summary>
        /// Maps a CmbDrg item index to an angle in degrees. It is filled in _SetComboValues in the
        /// same order as the combo items.
        /// </summary>
        int[] _Angle;
        #endregion
        #region Constructor
        /// <summary>
        /// Builds the tab. Setting IndexCrossLines to -1 before the sliders exist works because
        /// _ShowData returns at once for -1. Event handlers are not attached here; that waits until
        /// Activate is set to true.
        /// </summary>
        public CrossLines(MainWindow _MyWindow) : base(_MyWindow)
        {
            MyWindow = _MyWindow;
            _FrameCapture = new Mat();
            _Translate();
            // Hides the settings grid, disables Remove and By Mouse, and shows "**" as the index
            // label.
            IndexCrossLines = -1;
            _SetCombo();
            _SetSlider();
            _SetDefaultBtn();
            _SetComboValues();
            // Closing the menu turns the tab off through MyWindow_MenuClose.
            MyWindow.MenuClose += MyWindow_MenuClose;
        }
        #endregion
        #region Event Handlers
        private void MyWindow_MenuClose(object sender, EventArgs e)
        {
            // Deactivates only when the tab is active, so the teardown in the Activate setter is
            // not run for an inactive tab.
            if (Activate) Activate = false;
        }
        /// <summary>
        /// Toggles move mode for all regions, passing the region count and _GetMouseDown as the
        /// mouse-down callback. The overlay is then redrawn.
        /// </summary>
        private void BtnMove_Click(object sender, RoutedEventArgs e)
        {
            ElementManipulation.SetMoveObj
                (
                    GetCrossLinesSet.Count,
                    _GetMouseDown,
                    MyPage.BtnMove,
                    null
                );
            _ShowDraw(false);
        }
        private void BtnResetData_Click(object sender, RoutedEventArgs e)
        {
            // Clears the collected data of the selected region and the shared internal data in
            // Utility.
            GetCrossLinesSet[IndexCrossLines].ResetData();
            Utility.ResetInternalData();
        }
        private void CmbDrg_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Turns the combo index into degrees through _Angle, for example index 2 becomes 180.
            GetCrossLinesSet[IndexCrossLines].CrossLinesAngle = _Angle[MyPage.CmbDrg.SelectedIndex];
            Redraw();
        }
        private void CmbModeSearch_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores the mode as a byte: 0 is Fit Line, 1 is Lines and 2 is Probe, in the order
            // the items were added in _SetComboValues. _DisableElements then enables the matching
            // parameter panel.
            GetCrossLinesSet[IndexCrossLines].ModeSearch = (byte)MyPage.CmbModeSearch.SelectedIndex;
            _DisableElements();
            Redraw();
        }
        private void BtnSetPosition_Click(object sender, RoutedEventArgs e)
        {
            _SetCrossLinesPosition();
        }
        private void BtnGetByMouse_Click(object sender, RoutedEventArgs e)
        {
            _GetByMouse();
        }
        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            _AddCrossLines();
        }
        private void CheckBlack_Click(object sender, RoutedEventArgs e)
        {
            _WriteDark();
        }
        private void CheckMinAreaClean_Click(object sender, RoutedEventArgs e)
        {
            _MinAreaClean();
        }
        private void CheckEnable2_Click(object sender, RoutedEventArgs e)
        {
            _EnableLine(2);
        }
        private void CheckEnable1_Click(object sender, RoutedEventArgs e)
        {
            _EnableLine(1);
        }
        /// <summary>
        /// A true argument means capture has started. While it runs, Add, Remove and By Mouse are
        /// disabled, and starting capture also cancels move mode.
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
            _RemoveCrossLines();
        }
        #endregion
        #region Property
        /// <summary>
        /// Returns the director's own list, so Add and RemoveAt on it change the regions the
        /// detector uses.
        /// </summary>
        internal List<PxCrossLinesSet> GetCrossLinesSet
        {
            get
            {
                return MyWindow.MyVisionDirector.MyCrossLines.GetCrossLinesSetted;
            }
        }
        /// <summary>
        /// Selects the region shown on the page and reloads every control from it.
        /// </summary>
        internal int IndexCrossLines
        {
            get
            {
                return _IndexCrossLines;
            }
            set
            {
                // Setting -1 always applies, even when the index is already -1.
                if (value == -1)
                {
                    MyPage.GridSetCrossLines.Visibility = Visibility.Hidden;
                    MyPage.BtnRemove.IsEnabled = false;
                    MyPage.LblIdxCrossLines.Content = "**";
                    MyPage.BtnGetByMouse.IsEnabled = false;
                }
                else
                {
                    // Reselecting the current region returns early without reloading the controls.
                    if (value == _IndexCrossLines) return;
                    MyPage.GridSetCrossLines.Visibility = Visibility.Visible;
                    // Remove and By Mouse become enabled only while capture is stopped, matching
                    // MyWindow_CaptureStartStop.
                    if (!MyWindow.CaptureIsStart)
                    {
                        MyPage.BtnRemove.IsEnabled = true;
                        MyPage.BtnGetByMouse.IsEnabled = true;
                    }
                    // The label counts from 1, so index 0 shows "1".
                    MyPage.LblIdxCrossLines.Content = (value + 1).ToString();
                }
                _IndexCrossLines = value;
                _ShowData();
            }
        }
        /// <summary>
        /// Switches the tab on or off. The base class's Activate is also set first.
        /// </summary>
        internal bool Activate
        {
            get
            {
                return _Activate;
            }
            set
            {
                base.Activate = value;
                if (!value)
                {
                    // Turning the tab off detaches all page and window handlers; nothing else is
                    // torn down here.
                    _DisableEvents();
                }
                else
                {
                    // Clears the selection first, so the later assignment of index 0 is not
                    // skipped by the equal-index check in IndexCrossLines.
                    IndexCrossLines = -1;
                    MyWindow.StartAll
                        (
                            _StartCrossLinesTest,
                            MyWindow.CrossLinesTab
                        );
                    // Loads the filter parameters and then attaches the handlers, so the values
                    // loaded here are not written back.
                    _SetParamatersValues();
                    MyWindow.AllFilters = true;
                    if (MyWindow.MyVisionDirector.MyCrossLines.CrossLinesNumber > 0)
                    {
                        // Selects the first combo entry and also sets the index directly through
                        // _IndexChanged, so the page shows region 0.
                        _ComboCount.SelectedIndex = 0;
                        _IndexChanged(0);
                    }
                    _ShowDraw(false);
                    // Registers Redraw as the callback that ElementManipulation uses.
                    ElementManipulation.Redraw = Redraw;
                    MyWindow.DisableAllRegion();
                }
                _Activate = value;
            }
        }
        private CrossLinesPage MyPage
        {
            get
            {
                return MyWindow.MyCrossLinesPage;
            }
        }
        #endregion
        #region Events
        /// <summary>
        /// Callback for the Exit button; it deactivates the tab.
        /// </summary>
        private void _Exit()
        {
            Activate = false;
        }
        /// <summary>
        /// Callback for the Default button.
        /// </summary>
        private void _Default()
        {
            SetDefaultCrossLines();
        }
        #endregion
        #region Methods
        private void  _SetDefaultBtn ()
        {
            _BtnDef = new StandardButtons(MyWindow, MyPage.BtnDefGrid, _Exit, _Default);
        }
        /// <summary>
        /// Creates every slider inside its grid on the page, each with a label and numeric
        /// arguments. Binding to a region happens later, in _ShowData.
        /// </summary>
        private void _SetSlider()
        {
            _SliderStep = new SliderSetting
            (
                MyWindow,
                null,
                MyPage.GridStep,
                null,
                "Step",
                1,
                100,
                1
            );
            _SliderGray = new SliderSetting
            (
               MyWindow,
               null,
               MyPage.GridGray,
               null,
               "Gray Value",
               0,
               255,
               2
            );
            // Gives the gray slider a black-to-white diagonal gradient as a visual scale.
            LinearGradientBrush _B = new
                LinearGradientBrush(Color.FromRgb(0, 0, 0), Color.FromRgb(0xFF, 0xFF, 0xFF), new Point(0, 0), new Point(1, 1));
            string _Xaml = System.Windows.Markup.XamlWriter.Save(MyPage.GridGray);
            _SliderGray.SliderValue.Background = _B;
            _SliderGripStep = new SliderSetting
            (
                MyWindow,
                null,
                MyPage.GridGripStep,
                null,
                "Grip Step",
                4,
                500,
                1
            );
            _SliderNoise = new SliderSetting
            (
                MyWindow,
                null,
                MyPage.GridNoise,
                null,
                "Noise",
                0,
                255,
                2
            );
            _SliderProbeStep = new SliderSetting
            (
                MyWindow,
                null,
                MyPage.GridProbeStep,
                null,
                "Step",
                1,
                10,
                2
            );
            _SliderProbeAngleTolerance = new SliderSetting
            (
                MyWindow,
                null,
                MyPage.GridProbeAngleTolerance,
                null,
                "Angle %",
                1,
                100,
                2
            );
            _SliderNearCross = new SliderSetting
            (
                MyWindow,
                null,
                MyPage.GridNearCross,
                null,
                "Near Cross",
                1,
                1000,
                1
            );
            _SliderAngleTolerance = new SliderSetting
            (
                MyWindow,
                null,
                MyPage.GridAngleTolerance,
                null,
                "Angle %",
                0,
                20,
                1
            );
            _SliderDuplicateTolerance = new SliderSetting
            (
                MyWindow,
                null,
                MyPage.GridDuplicateTolerance,
                null,
                "Duplicate %",
                0,
                20,
                1
            );
            _SliderCrossDistanceTolerance = new SliderSetting
            (
                MyWindow,
                null,
                MyPage.GridCrossDistanceTolerance,
                null,
                "Distance %",
                1,
                20,
                1
            );
            _SliderLineDefinition = new SliderSetting
            (
                MyWindow,
                null,
                MyPage.GridLineDefinition,
                null,
                "Line Def.",
                5,
                300,
                1
            );
        }
        /// <summary>
        /// Disables all three parameter panels, re-enables the controls that several modes share,
        /// and then enables only the panel for the current mode. Lines mode (1) also turns off the
        /// gray slider and the dark check. Probe mode (2) turns off the min-area check. A mode
        /// outside 0 to 2 leaves all panels disabled. Finally the mode tab is switched to the mode
        /// index.
        /// </summary>
        private void _DisableElements()
        {
            MyPage.FitPar.IsEnabled = false;
            MyPage.LinesPar.IsEnabled = false;
            MyPage.ProbePar.IsEnabled = false;
            MyPage.CheckMinAreaClean.IsEnabled = true;
            _SliderGray.SliderValue.IsEnabled = true;
            MyPage.CheckBlack.IsEnabled = true;
            switch (GetCrossLinesSet[IndexCrossLines].ModeSearch)
            {
                case 0:
                    MyPage.FitPar.IsEnabled = true;
                    break;
                case 1:
                    MyPage.LinesPar.IsEnabled = true;
                    _SliderGray.SliderValue.IsEnabled = false;
                    MyPage.CheckBlack.IsEnabled = false;
                    break;
                case 2:
                    MyPage.ProbePar.IsEnabled = true;
                    MyPage.CheckMinAreaClean.IsEnabled = false;
                    break;
            }
            MyPage.TabMode.SelectedIndex = GetCrossLinesSet[IndexCrossLines].ModeSearch;
        }
        /// <summary>
        /// Redraws the overlay and then reloads the controls from the selected region.
        /// </summary>
        internal void Redraw()
        {
            _ShowDraw(false);
            _ShowData();
        }
        /// <summary>
        /// The four angles and the three mode names are added in a fixed order. The combo index
        /// therefore equals the _Angle index, and the mode index equals ModeSearch.
        /// </summary>
        private void _SetComboValues()
        {
            _Angle = new int[4];
            _Angle[0] = 0;
            _Angle[1] = 90;
            _Angle[2] = 180;
            _Angle[3] = 270;
            for (int _I = 0; _I < _Angle.Length; _I++)
                MyPage.CmbDrg.Items.Add(_Angle[_I].ToString());
            MyPage.CmbModeSearch.Items.Add("Fit Line");
            MyPage.CmbModeSearch.Items.Add("Lines");
            MyPage.CmbModeSearch.Items.Add("Probe");
        }
        /// <summary>
        /// Converts the clicked point to image coordinates through MouseFunctions before the hit
        /// test.
        /// </summary>
        private void  _GetMouseDown(System.Drawing.Point _P)
        {
            int _X, _Y;
            MouseFunctions.ConvertPoint(_P, out _X, out _Y);
            _GetClickIdx(_X, _Y);
        }
        /// <summary>
        /// Saves the click and redraws with hit testing on. A handle hit leaves DrgHandleClick at
        /// 100 or more. It is decoded as hundreds = region number counted from 1, and remainder =
        /// index into _Angle. For example, 203 gives region index 1 and _Angle[3] = 270 degrees.
        /// </summary>
        private void _GetClickIdx(int _X, int _Y)
        {
            _MouseClickX = _X;
            _MouseClickY = _Y;
            _ShowDraw(true);
            if (ElementManipulation.DrgHandleClick >= 100.0)
            {
                int _Idx = ElementManipulation.DrgHandleClick / 100;
                int _Drg = ElementManipulation.DrgHandleClick - (_Idx * 100);
                _Idx--;
                // Resets the code to -1 so a later click is not decoded from a stale value.
                ElementManipulation.DrgHandleClick = -1;
                GetCrossLinesSet[_Idx].CrossLinesAngle = _Angle[_Drg];
                // Detaches the combo handlers while CmbDrg is set, so CmbDrg_SelectionChanged does
                // not write that angle into the selected region, which may differ from _Idx.
                _DisableComboEvents();
                MyPage.CmbDrg.SelectedIndex = _Drg;
                _EnableComboEvents();
                Redraw();
            }
        }
        /// <summary>
        /// Stores the min-area clean flag as 1 or 0, matching the &gt; 0 test in _ShowData.
        /// </summary>
        private void _MinAreaClean()
        {
            if (MyPage.CheckMinAreaClean.IsChecked == true)
                GetCrossLinesSet[IndexCrossLines].MinAreaClean = 1;
            else GetCrossLinesSet[IndexCrossLines].MinAreaClean = 0;
            _ShowDraw(false);
        }
        /// <summary>
        /// Copies the dark check into the region's Dark flag and redraws.
        /// </summary>
        private void _WriteDark()
        {
            if (MyPage.CheckBlack.IsChecked == true)
                GetCrossLinesSet[IndexCrossLines].Dark = true;
            else GetCrossLinesSet[IndexCrossLines].Dark = false;
            _ShowDraw(false);
        }
        private void _EnableLine(int _Line)
        {
            if (_Line == 1)
                GetCrossLinesSet[IndexCrossLines].EnableLine1 = (bool)MyPage.CheckEnable1.IsChecked;
            else GetCrossLinesSet[IndexCrossLines].EnableLine2 = (bool)MyPage.CheckEnable2.IsChecked;
            Redraw();
        }
        /// <summary>
        /// Applies the typed center and size to the selected region. The center is clamped only
        /// from above, to the current frame width and height. Width and height are not clamped.
        /// </summary>
        private void _SetCrossLinesPosition()
        {
            try
            {
                int _X = Utility.CheckTxt(MyPage.TxtCenterX.Text);
                int _Y = Utility.CheckTxt(MyPage.TxtCenterY.Text);
                if (_X > MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth) _X = (int)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth;
                if (_Y > MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight) _Y = (int)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight;
                GetCrossLinesSet[IndexCrossLines].CenterX = _X;
                GetCrossLinesSet[IndexCrossLines].CenterY = _Y;
                int _Wd = int.Parse(MyPage.TxtWidth.Text);
                GetCrossLinesSet[IndexCrossLines].Width = _Wd;
                int _H = int.Parse(MyPage.TxtHeight.Text);
                GetCrossLinesSet[IndexCrossLines].Height = _H;
                _ShowDraw(false);
            }
            catch { };
        }
        /// <summary>
        /// Does nothing while capture is running. Otherwise it appends a new region, redraws, and
        /// rebuilds the combo. It then selects the new last entry, so with three regions index 2 is
        /// selected.
        /// </summary>
        private void _AddCrossLines()
        {
            if (MyWindow.CaptureIsStart) return;
            PxCrossLinesSet _CrossLines = new PxCrossLinesSet();
            MyWindow.MyVisionDirector.MyCrossLines.GetCrossLinesSetted.Add(_CrossLines);
            _ShowDraw(false);
            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyCrossLines.CrossLinesNumber);
            _ComboCount.SelectedIndex = MyWindow.MyVisionDirector.MyCrossLines.CrossLinesNumber - 1;
        }
        /// <summary>
        /// Leaves move mode, then lets Utility collect a rectangle drawn with the mouse and hand it
        /// to _GetRect.
        /// </summary>
        private void _GetByMouse()
        {
            ElementManipulation.NoMoveObj(MyPage.BtnMove);
            Utility.GetByMouse(MyPage.BtnGetByMouse, _GetRect, 2);
        }
        /// <summary>
        /// Sets the center to x + w/2 and y + h/2. The sign of the drag picks the angle, and the
        /// size is stored as absolute values. For example, x=100, y=50, w=-40, h=60 gives center
        /// (80,80), angle 0 and size 40x60. A width or height of zero matches no case, so the angle
        /// is kept.
        /// </summary>
        private bool _GetRect(int _X, int _Y, int _W, int _H)
        {
            GetCrossLinesSet[IndexCrossLines].CenterX = _X + (_W / 2);
            GetCrossLinesSet[IndexCrossLines].CenterY = _Y + (_H / 2);
            if (_W < 0 && _H > 0)
                GetCrossLinesSet[IndexCrossLines].CrossLinesAngle = 0d;
            if (_W < 0 && _H < 0)
                GetCrossLinesSet[IndexCrossLines].CrossLinesAngle = 90.0;
            if (_W > 0 && _H < 0)
                GetCrossLinesSet[IndexCrossLines].CrossLinesAngle = 180.0;
            if (_W > 0 && _H > 0)
                GetCrossLinesSet[IndexCrossLines].CrossLinesAngle = 270.0;
            if (_W < 0) _W = -_W;
            if (_H < 0) _H = -_H;
            GetCrossLinesSet[IndexCrossLines].Width = _W;
            GetCrossLinesSet[IndexCrossLines].Height = _H;
            // Restores the button caption after the mouse pick.
            MyPage.BtnGetByMouse.Content = "By Mouse";
            Redraw();
            return false;
        }
        /// <summary>
        /// Asks for confirmation before removing the selected region. A Yes answer removes it,
        /// clears the selection, rebuilds the combo, and selects the first remaining region if
        /// there is one.
        /// </summary>
        private void _RemoveCrossLines()
        {
            if (IndexCrossLines == -1) return;
            // The message numbers the region from 1, as the index label does.
            string _Message = "Remove the CrossLines " + "[" + (IndexCrossLines+1).ToString() + "] ?";
            MessageBoxResult _Res = MessageBox.Show
                (
                    _Message,
                    "SYLELIX",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question,
                    MessageBoxResult.Yes,
                    MessageBoxOptions.ServiceNotification
                );
            if (_Res == MessageBoxResult.Yes)
            {
                GetCrossLinesSet.RemoveAt(IndexCrossLines);
                IndexCrossLines = -1;
                _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyCrossLines.CrossLinesNumber);
                if (MyWindow.MyVisionDirector.MyCrossLines.CrossLinesNumber > 0)
                    _ComboCount.SelectedIndex = 0;
                _ShowDraw(false);
            }
        }
        /// <summary>
        /// Reads the selected region and fills the text boxes, rounding to whole numbers, and the
        /// check boxes from it.
        /// </summary>
        private void _ShowData()
        {
            if (IndexCrossLines == -1) return;
            PxCrossLinesSet _CrossLine = MyWindow.MyVisionDirector.MyCrossLines.ReadCrossLinesSetting(IndexCrossLines);
            MyPage.TxtCenterX.Text = System.Math.Round(_CrossLine.CenterX,0).ToString();
            MyPage.TxtCenterY.Text = System.Math.Round(_CrossLine.CenterY, 0).ToString();
            MyPage.TxtWidth.Text = System.Math.Round(_CrossLine.Width, 0).ToString();
            MyPage.TxtHeight.Text = System.Math.Round(_CrossLine.Height, 0).ToString();
            if (_CrossLine.Dark) MyPage.CheckBlack.IsChecked = true;
            else MyPage.CheckBlack.IsChecked = false;
            if (_CrossLine.EnableLine1) MyPage.CheckEnable1.IsChecked = true;
            else MyPage.CheckEnable1.IsChecked = false;
            if (_CrossLine.EnableLine2) MyPage.CheckEnable2.IsChecked = true;
            else MyPage.CheckEnable2.IsChecked = false;
            if (_CrossLine.MinAreaClean > 0) MyPage.CheckMinAreaClean.IsChecked = true;
            else MyPage.CheckMinAreaClean.IsChecked = false;
            // The combo handlers stay detached until the end of this method, so setting CmbDrg and
            // CmbModeSearch below does not write back into the region or trigger a redraw.
            _DisableComboEvents();
            // Each SetTarget receives the region object, the name of its property, and that
            // property's current value.
            _SliderStep.SetTarget
                (
                    GetCrossLinesSet[IndexCrossLines],
                    "Step",
                    GetCrossLinesSet[IndexCrossLines].Step
                );
            _SliderGray.SetTarget
                (
                    GetCrossLinesSet[IndexCrossLines],
                    "GrayValue",
                    GetCrossLinesSet[IndexCrossLines].GrayValue
                );
            _SliderGripStep.SetTarget
                (
                    GetCrossLinesSet[IndexCrossLines],
                    "GripStep",
                    GetCrossLinesSet[IndexCrossLines].GripStep
                );
            _SliderNoise.SetTarget
                (
                    GetCrossLinesSet[IndexCrossLines],
                    "Noise",
                    GetCrossLinesSet[IndexCrossLines].Noise
                );
            _SliderProbeStep.SetTarget
                (
                    GetCrossLinesSet[IndexCrossLines],
                    "ProbeStep",
                    GetCrossLinesSet[IndexCrossLines].ProbeStep
                );
            _SliderProbeAngleTolerance.SetTarget
                (
                    GetCrossLinesSet[IndexCrossLines],
                    "ProbeAngleTolerance",
                    GetCrossLinesSet[IndexCrossLines].ProbeAngleTolerance
                );
            _SliderNearCross.SetTarget
                (
                    GetCrossLinesSet[IndexCrossLines],
                    "LineNearCrossPoint",
                    GetCrossLinesSet[IndexCrossLines].LineNearCrossPoint
                );
            _SliderAngleTolerance.SetTarget
                (
                    GetCrossLinesSet[IndexCrossLines],
                    "LineAngleTolerance",
                    GetCrossLinesSet[IndexCrossLines].LineAngleTolerance
                );
            _SliderDuplicateTolerance.SetTarget
                (
                    GetCrossLinesSet[IndexCrossLines],
                    "LineDuplicateCrossPointTolerance",
                    GetCrossLinesSet[IndexCrossLines].LineDuplicateCrossPointTolerance
                );
            _SliderCrossDistanceTolerance.SetTarget
                (
                    GetCrossLinesSet[IndexCrossLines],
                    "LineCrossPointDistanceTolerance",
                    GetCrossLinesSet[IndexCrossLines].LineCrossPointDistanceTolerance
                );
            _SliderLineDefinition.SetTarget
                (
                    GetCrossLinesSet[IndexCrossLines],
                    "LineDefinition",
                    GetCrossLinesSet[IndexCrossLines].LineDefinition
                );
            // Selects the angle by its text, for example 90 becomes "90", which matches an item
            // added in _SetComboValues.
            MyPage.CmbDrg.Text = _CrossLine.CrossLinesAngle.ToString();
            MyPage.CmbModeSearch.SelectedIndex = _CrossLine.ModeSearch;
            // Runs after the mode combo is set, so the enabled panels follow the region's
            // ModeSearch.
            _DisableElements();
            _EnableComboEvents();
        }
        /// <summary>
        /// Draws every region over the current image. With a true argument it also hit-tests the
        /// saved click against the regions' handles. Results for the selected region are posted to
        /// the labels.
        /// </summary>
        private void _ShowDraw(bool _IsGetClick)
        {
            PxCrossLinesSet _Val;
            // With no regions, the method returns before touching the vision image.
            if (MyWindow.MyVisionDirector.MyCrossLines.CrossLinesNumber == 0) return;
            Image<Bgr, byte> _Src;
            // Uses the live vision image while capture is running or in single-frame mode.
            // Otherwise it uses a clone of _OffImage, and returns if no frame has been processed
            // yet.
            if (MyWindow.CaptureIsStart || !Utility.MultiFrame) _Src = (Image<Bgr, byte>)MyWindow.PxVisionImage.Image;
            else
            {
                if (_OffImage != null) _Src = _OffImage.Clone();
                else return;
            }
            if (_Src == null) return;
            for (int _I = 0; _I < MyWindow.MyVisionDirector.MyCrossLines.CrossLinesNumber; _I++)
            {
                _Val = MyWindow.MyVisionDirector.MyCrossLines.ReadCrossLinesSetting(_I);
                MeasureDraw.DrawCrossLines(_Src, _Val, _I,
                    MyWindow.CaptureIsStart || !Utility.MultiFrame, ElementManipulation.MoveObject);
                // Hit-tests with a tolerance of 16. The flag is cleared after the first hit, so
                // the earliest region in list order wins.
                if (_IsGetClick)
                {
                    if (ElementManipulation.GetHandleClick(_MouseClickX, _MouseClickY, _I, 16))
                        _IsGetClick = false;
                }
                // Measurement labels are updated only when the live image is in use.
                if (MyWindow.CaptureIsStart || !Utility.MultiFrame)
                {
                    if (_Val.GetOk)
                    {
                        if (_I == IndexCrossLines)
                        {
                            string _Cross1, _Cross2,_Time,_FpsS;
                            double _Angle1 = _Val.AngleDrgLine1;
                            double _Dev1 = _Val.GetDeviationAngle1();
                            double _Angle2 = _Val.AngleDrgLine2;
                            double _Dev2 = _Val.GetDeviationAngle2();
                            double _Xs = _Val.CrossPointX; double _Ys = _Val.CrossPointY;
                            // A cross point X of double.MinValue means no crossing was found, and
                            // both cross-point labels show "****".
                            if (_Xs != double.MinValue)
                            {
                                double _Dx = _Val.GetDeviationCrossPointX(); double _Dy = _Val.GetDeviationCrossPointY();
                                _Cross1 = "X: " + Math.Round(_Xs, 0).ToString() +
                                              " Y: " + Math.Round(_Ys, 0).ToString() +
                                              " Dx: " + Math.Round(_Dx, 0).ToString() +
                                              " Dy:" + Math.Round(_Dy, 0).ToString();
                                // Converts pixels to millimetres by multiplying by the camera
                                // factor. For example, 250 px with a factor of 0.02 gives 5.000
                                // after rounding to three decimals.
                                double _XMM = _Val.CrossPointX * MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM;
                                double _YMM = _Val.CrossPointY * MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM;
                                _Dx *= MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM;
                                _Dy *= MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM;
                                _Cross2 = " X: " + Math.Round(_XMM, 3).ToString(MyWindow.NewProvider) +
                                              " Y: " + Math.Round(_YMM, 3).ToString(MyWindow.NewProvider) +
                                              " Dx:" + Math.Round(_Dx, 3).ToString(MyWindow.NewProvider) +
                                              " Dy:" + Math.Round(_Dy, 3).ToString(MyWindow.NewProvider);
                            }
                            else
                            {
                                _Cross1 = "****";
                                _Cross2 = "****";
                            }
                            // Rounds into locals so the queued closure formats the values from
                            // this pass.
                            _Angle1 = Math.Round(_Angle1, 2);
                            _Dev1 = Math.Round(_Dev1, 2);
                            _Angle2 = Math.Round(_Angle2, 2);
                            _Dev2 = Math.Round(_Dev2, 2);
                            int _AcqOk = _Val.TotalAcqOk;
                            int _AcqErr = _Val.TotalAcqErr;
                            // Builds the time and frames-per-second strings from the count of good
                            // acquisitions.
                            Utility.GetTimes(_AcqOk, out _Time, out _FpsS);
                            // Posted through the label's Dispatcher at Background priority, so the
                            // label changes run on that control's thread.
                            MyPage.LblCrossLinesAngleValue1.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                string _Drg;
                                if (_Val.EnableLine1)
                                    _Drg = "Drg: " + _Angle1.ToString(MyWindow.NewProvider) +
                                        " Da: " + _Dev1.ToString(MyWindow.NewProvider);
                                else _Drg = "****";
                                MyPage.LblCrossLinesAngleValue1.Content = _Drg;
                                if (_Val.EnableLine2)
                                    _Drg = "Drg: " + _Angle2.ToString(MyWindow.NewProvider) +
                                    " Da: " + _Dev2.ToString(MyWindow.NewProvider);
                                else _Drg = "****";
                                MyPage.LblCrossLinesAngleValue2.Content = _Drg;
                                MyPage.LblCrossPointValPx.Content = _Cross1;
                                MyPage.LblCrossPointValmm.Content = _Cross2;
                                MyPage.LblOkCrossLines.Content = _AcqOk.ToString() + "    " + _Time + " " + _FpsS;
                                MyPage.LblErrFitLine.Content = _AcqErr.ToString();
                            }
                                ), System.Windows.Threading.DispatcherPriority.Background);
                        }
                    }
                    else
                    {
                        // For a failed read of the selected region, the angle labels are starred
                        // but the ok and error counters are still shown.
                        if (_I == IndexCrossLines)
                        {
                            int _AcqOk = _Val.TotalAcqOk;
                            int _AcqErr = _Val.TotalAcqErr;
                            MyPage.LblCrossLinesAngleValue1.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                MyPage.LblCrossLinesAngleValue1.Content = "****";
                                MyPage.LblCrossLinesAngleValue2.Content = "****";
                                MyPage.LblOkCrossLines.Content = _AcqOk.ToString();
                                MyPage.LblErrFitLine.Content = _AcqErr.ToString();
                            }
                             ), System.Windows.Threading.DispatcherPriority.Background);
                        }
                    }
                }
            }
            // Puts the drawn image back into the vision control. In the offline case this is the
            // clone, so _OffImage itself is left without overlays.
            MyWindow.PxVisionImage.Image = _Src;
        }
        /// <summary>
        /// Creates the index combo with _IndexChanged as its callback and fills it with the current
        /// region count.
        /// </summary>
        private void _SetCombo()
        {
            _ComboCount = new ComboCount(MyWindow, MyPage.GridCombo, "CrossLines Index Selected", _IndexChanged);
            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyCrossLines.CrossLinesNumber);
        }
        private void _IndexChanged(int _Index)
        {
            IndexCrossLines = _Index;
        }
        /// <summary>
        /// Restores the default cross-line settings in the core. Handlers are detached while the
        /// parameters are reloaded and then attached again, so the loaded values do not trigger
        /// writes.
        /// </summary>
        internal void SetDefaultCrossLines()
        {
            _DisableEvents();
            MyWindow.MyVisionDirector.MyPxCore.MyPxCrossLines.SetDefault();
            _SetCrossLinesParametersValues();
            _EnableEvents();
        }
        /// <summary>
        /// Hands _GetFrames to Utility.StartTest as the per-frame work.
        /// </summary>
        private void _StartCrossLinesTest()
        {
            Utility.StartTest(_GetFrames);
        }
        /// <summary>
        /// Runs detection on one frame. In multi-frame mode it passes the window's captured frame;
        /// otherwise it passes null as the input.
        /// </summary>
        private void _GetFrames()
        {
            try
            {
                PxCore.PxVisionError _Error;
                PxCrossLinesSet[] _CrossLines;
                Image<Bgr, byte> _ImageOut;
                if (Utility.MultiFrame)
                {
                    _FrameCapture = MyWindow.FrameCapture;
                    _Error = GetDataCrossLines
                        (
                            _FrameCapture,
                            out _CrossLines,
                            out _ImageOut
                        );
                }
                else _Error = GetDataCrossLines
                        (
                            null,
                            out _CrossLines,
                            out _ImageOut
                        );
                // The output is cloned into _OffImage before the error check, so even a failed run
                // refreshes the image used for offline redraws.
                _OffImage = _ImageOut.Clone();
                // A nonzero error stops here, before the image is displayed or redrawn.
                if (_Error != 0) return;
                MyWindow.PutImageInVision(_ImageOut);
                _ShowDraw(false);
            }
            catch { };
        }
        /// <summary>
        /// Calls the director's GetCrossLines, converts its Mat output to Image&lt;Bgr, byte&gt;,
        /// and stores a clone as the window's SaveOriginalImageOut.
        /// </summary>
        private PxCore.PxVisionError GetDataCrossLines
            (Mat InputImage, out PxCrossLinesSet[] CrossLines, out Image<Bgr, byte> ImageOut)
        {
            PxCore.PxVisionError _Error;
            Mat _ImageOut;
            _Error = MyWindow.MyVisionDirector.MyCrossLines.GetCrossLines
                (
                    InputImage,
                    out CrossLines,
                    out _ImageOut
                );
            ImageOut = _ImageOut.ToImage<Bgr, byte>(false);
            MyWindow.SaveOriginalImageOut = ImageOut.Clone();

            return _Error;
        }
        /// <summary>
        /// Loads the parameters before attaching the handlers.
        /// </summary>
        private void _SetParamatersValues()
        {
            _SetCrossLinesParametersValues();
            _EnableEvents();
        }
        private void _SetCrossLinesParametersValues()
        {
            MyWindow.SetFilterPar();
        }
        /// <summary>
        /// Must be paired with _EnableEvents. Attaching twice without a detach in between
        /// subscribes each handler twice, and every click would then run it twice.
        /// </summary>
        private void _DisableEvents()
        {
            MyWindow.DisableEvents();
            MyPage.BtnRemove.Click -= BtnRemove_Click;
            MyPage.BtnAdd.Click -= BtnAdd_Click;
            MyPage.CheckBlack.Click -= CheckBlack_Click;
            MyPage.CheckEnable1.Click -= CheckEnable1_Click;
            MyPage.CheckEnable2.Click -= CheckEnable2_Click;
            MyPage.CheckMinAreaClean.Click -= CheckMinAreaClean_Click;
            MyPage.BtnGetByMouse.Click -= BtnGetByMouse_Click;
            MyPage.BtnSetPosition.Click -= BtnSetPosition_Click;
            MyPage.BtnResetData.Click -= BtnResetData_Click;
            MyPage.BtnMove.Click -= BtnMove_Click;
            MyWindow.CaptureIsFinished -= MyWindow_CaptureIsFinished;
            MyWindow.CaptureStartStop -= MyWindow_CaptureStartStop;
            _DisableComboEvents();
        }
        /// <summary>
        /// The combo handlers are kept separate so _ShowData and _GetClickIdx can mute only the
        /// combos while setting them from code.
        /// </summary>
        private void _DisableComboEvents()
        {
            MyPage.CmbDrg.SelectionChanged -= CmbDrg_SelectionChanged;
            MyPage.CmbModeSearch.SelectionChanged -= CmbModeSearch_SelectionChanged;
        }
        /// <summary>
        /// Attaches the window events, every page handler and both combo handlers, in the reverse
        /// pattern of _DisableEvents.
        /// </summary>
        private void _EnableEvents()
        {
            MyWindow.EnableEvents();
            MyPage.BtnRemove.Click += BtnRemove_Click;
            MyPage.BtnAdd.Click += BtnAdd_Click;
            MyPage.CheckBlack.Click += CheckBlack_Click;
            MyPage.CheckEnable1.Click += CheckEnable1_Click;
            MyPage.CheckEnable2.Click += CheckEnable2_Click;
            MyPage.CheckMinAreaClean.Click += CheckMinAreaClean_Click;
            MyPage.BtnGetByMouse.Click += BtnGetByMouse_Click;
            MyPage.BtnSetPosition.Click += BtnSetPosition_Click;
            MyPage.BtnResetData.Click += BtnResetData_Click;
            MyPage.BtnMove.Click += BtnMove_Click;
            MyWindow.CaptureIsFinished += MyWindow_CaptureIsFinished;
            MyWindow.CaptureStartStop += MyWindow_CaptureStartStop;
            _EnableComboEvents();
        }
        private void _EnableComboEvents()
        {
            MyPage.CmbDrg.SelectionChanged += CmbDrg_SelectionChanged;
            MyPage.CmbModeSearch.SelectionChanged += CmbModeSearch_SelectionChanged;
        }
        private void _Translate()
        {
        }
        #endregion
    }
}
