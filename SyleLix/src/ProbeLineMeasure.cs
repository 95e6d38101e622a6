/*
 * Runs the probe-line measurement tab: it edits the list of PxProbeLineSet objects held by the
 * vision director, draws every line on the camera image and shows the selected line's results.
 * Turning Activate on clears the selection, registers _StartProbeLineTest as the capture
 * algorithm, hooks the page's button and capture events and selects the first line if one exists;
 * turning it off unhooks those events. Each processed frame goes through _GetFrames, which runs
 * the probe-line algorithm, keeps a copy for redraws while capture is stopped and calls _ShowDraw.
 * IndexProbeLine is the selection state the handlers share: -1 means nothing is selected and hides
 * the editing grid, and most handlers index the line list with it.
 */
namespace SyleLix
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Emgu.CV;
    using Emgu.CV.Structure;
    using ImageDraw;
    using NorreVo;

    /// <summary>
    /// Derives from BaseTab, whose Activate is set before this class does its own enable or disable
    /// work.
    /// </summary>
    public class ProbeLineMeasure : BaseTab
    {
        /// <summary>
        /// Bound through SetTarget to the selected line's ProbePar.PixelPressure, and bound again
        /// each time _ShowData runs.
        /// </summary>
        private SliderSetting _SliderPressure;
        /// <summary>
        /// Bound to the selected line's ProbePar.PixelNoise the same way.
        /// </summary>
        private SliderSetting _SliderPixelNoise;
        /// <summary>
        /// Bound to ProbePar.GrayValue, with a range from 0 to 255.
        /// </summary>
        private SliderSetting _SliderGray;
        /// <summary>
        /// Exit and default buttons, wired to _Exit and _Default.
        /// </summary>
        private StandardButtons _BtnDef;
        /// <summary>
        /// One entry per probe line; a change of selection calls _IndexChanged, which sets
        /// IndexProbeLine.
        /// </summary>
        private ComboCount _ComboCount;
        private readonly MainWindow MyWindow;
        /// <summary>
        /// In multi-frame mode this holds the window's frame that is passed to the probe-line
        /// algorithm.
        /// </summary>
        private Mat _FrameCapture;
        /// <summary>
        /// Backing value of Activate, written only after all the enable or disable work is done.
        /// </summary>
        private bool _Activate;
        /// <summary>
        /// Backing field of IndexProbeLine; -1 when no line is selected.
        /// </summary>
        private int _IndexProbeLine;
        /// <summary>
        /// Image coordinates of the last click in move mode, read by _ShowDraw(true) when it looks
        /// for a grabbed handle.
        /// </summary>
        private int _MouseClickX;
        private int _MouseClickY;
        /// <summary>
        /// Copy of the last processed image, used as the drawing base while capture is stopped in
        /// multi-frame mode; null until the first frame has been processed.
        /// </summary>
        private Image<Bgr, byte> _OffImage = null;

        //***********************************
        // Class for the ProbeLine measurement
        //***********************************
        public ProbeLineMeasure(MainWindow _MyWindow) : base(_MyWindow)
        {
            // Class that works with the PxVision
            MyWindow = _MyWindow;
            // Starts as an empty Mat until _GetFrames assigns the window's frame.
            _FrameCapture = new Mat();
            _Translate();
            // Goes through the property, not the field, so the editing grid is hidden and Remove
            // and By Mouse are disabled; _ShowData returns at -1, so the sliders, created two
            // lines later, are not touched yet.
            IndexProbeLine = -1; // Default value
            _SetCombo();
            _SetSlider();
            _SetDefaultBtn();
            // Closing the menu turns the tab off, which unhooks its events.
            MyWindow.MenuClose += MyWindow_MenuClose;
        }

        //***************************
        // Close the page on menu close
        //***************************
        private void MyWindow_MenuClose(object sender, EventArgs e)
        {
            // Close this page
            if (Activate) Activate = false;
        }
        
        //***************************
        // Click on set setting Angle
        //***************************
        private void BtnSetAngle_Click(object sender, RoutedEventArgs e)
        {
            _SetPositionByAngle();
        }

        //***************************
        // Click on Move 
        //***************************
        private void BtnMove_Click(object sender, RoutedEventArgs e)
        {
            // Gives ElementManipulation the line count and _GetMouseDown as the click callback;
            // the redraw then draws the lines with the current move state.
            ElementManipulation.SetMoveObj(GetProbeLineSet.Count, _GetMouseDown, MyPage.BtnMove, null);
            _ShowDraw(false);
        }

        //***************************
        // Click on set width 
        //***************************
        private void BtnSetWidth_Click(object sender, RoutedEventArgs e)
        {
            _SetWidth();
        }

        //******************************
        // Reset all data algorithm
        //******************************
        private void BtnResetData_Click(object sender, RoutedEventArgs e)
        {
            // Clears the selected line's accumulated data first, then Utility's shared internal
            // data.
            GetProbeLineSet[IndexProbeLine].ResetData();
            Utility.ResetInternalData();
        }

        //**********************
        // Set the position
        //**********************
        private void BtnSetPosition_Click(object sender, RoutedEventArgs e)
        {
            _SetProbeLinePosition();
        }

        //***************************************
        // Get the probeline with mouse selection
        //***************************************
        private void BtnGetByMouse_Click(object sender, RoutedEventArgs e)
        {
            _GetByMouse();
        }
      
        //*********************
        // Add new probeLine
        //*********************
        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            _AddProbeLine();
        }
        
        //***********************
        // Write Dark in the probeline setting
        //***********************
        private void CheckBlack_Click(object sender, RoutedEventArgs e)
        {
            _WriteDark();
        }

        //******************************
        // Wait while the camera is stop
        //******************************
        private void MyWindow_CaptureStartStop(object sender, bool e)
        {
            // e is true while capture runs: adding, removing and picking lines by mouse are
            // disabled and move mode is cancelled; when capture stops they are enabled again.
            MyPage.BtnAdd.IsEnabled = !e;
            MyPage.BtnRemove.IsEnabled = !e;
            MyPage.BtnGetByMouse.IsEnabled = !e;
            if (e) ElementManipulation.NoMoveObj(MyPage.BtnMove);
        }

        //*****************
        // Update new frame
        //*****************
        private void MyWindow_CaptureIsFinished(object sender, bool e)
        {
            // Draws the lines again on every finished capture.
            _ShowDraw(false);
        }

        //*******************************
        // Remove ProbeLine selected 
        //*******************************
        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            _RemoveProbeLine();
        }
      
        //*******************************
        // Get ProbeLineSet
        //*******************************
        internal List<PxProbeLineSet> GetProbeLineSet => MyWindow.MyVisionDirector.MyProbeLine.GetProbeLineSetted;

        //*******************************
        // Get index selected
        //*******************************
        internal int IndexProbeLine
        {
            get => _IndexProbeLine;
            set
            {
                // -1 is applied even when the selection is already -1, so the UI always goes back
                // to its empty state.
                if (value == -1)
                {
                    MyPage.GridSetProbeLine.Visibility = Visibility.Hidden;
                    MyPage.BtnRemove.IsEnabled = false;
                    MyPage.LblIdxProbeLine.Content = "**";
                    MyPage.BtnGetByMouse.IsEnabled = false;
                }
                else
                {
                    // Choosing the line that is already selected does nothing, so the text boxes
                    // are not rewritten and the sliders are not bound again.
                    if (value == _IndexProbeLine) return;
                    MyPage.GridSetProbeLine.Visibility = Visibility.Visible;
                    // While capture runs, Remove and By Mouse stay disabled;
                    // MyWindow_CaptureStartStop enables them again when capture stops.
                    if (!MyWindow.CaptureIsStart)
                    {
                        MyPage.BtnRemove.IsEnabled = true;
                        MyPage.BtnGetByMouse.IsEnabled = true;
                    }
                    // The label is one-based, so index 0 shows "1".
                    MyPage.LblIdxProbeLine.Content = (value + 1).ToString();
                }

                _IndexProbeLine = value;
                // Fills the text boxes and binds the sliders for the new selection; at -1 it
                // returns at once.
                _ShowData();
            }
        }

        //**********************
        // Enable/Disable page
        //**********************
        internal bool Activate
        {
            get => _Activate; // Enable test
            set
            {
                // BaseTab gets the new state before this class acts on it.
                base.Activate = value;
                // Turning the tab off only unhooks events; the selection and the drawn image stay
                // as they are.
                if (!value) _DisableEvents();
                else
                {
                    // The selection is cleared first, so selecting index 0 below is not taken as a
                    // repeat of the old index and its data is shown again.
                    IndexProbeLine = -1;
                    // Registers _StartProbeLineTest as the algorithm the capture runs for this
                    // tab.
                    MyWindow.StartAll(_StartProbeLineTest, MyWindow.ProbeLineTab); // Send algorithm to pxcapture void
                    // Applies the filter parameters, then hooks all page and capture events.
                    _SetParamatersValues(); 
                    MyWindow.AllFilters = true;
                    // If at least one line exists, the combo and IndexProbeLine are both set to
                    // the first line.
                    if (MyWindow.MyVisionDirector.MyProbeLine.ProbeLineNumber > 0)
                    {
                        _ComboCount.SelectedIndex = 0;
                        _IndexChanged(0);
                    }
                    _ShowDraw(false);
                    // Lets ElementManipulation call Redraw while objects are being moved.
                    ElementManipulation.Redraw = Redraw; // To move objects
                    MyWindow.DisableAllRegion();
                }
                // Written last, so Activate still reads the old value while the work above runs.
                _Activate = value;
            }
        }

        //********************
        // Get the page
        //********************
        private ProbeLinePage MyPage => MyWindow.MyProbeLinePage;

        //***************************
        // Exit with the buttons
        //***************************
        private void _Exit()
        {
            // Deactivate the measurement
            Activate = false;
        }

        //**************************
        // Buttons default or init
        //**************************
        private void _Default()
        {
            // Resets through SetDefaultProbeLine, which unhooks events while the reset runs.
            SetDefaultProbeLine();
        }

        //*******************************
        // Set the buttons default read
        //*******************************
        private void _SetDefaultBtn() =>_BtnDef = new StandardButtons(MyWindow, MyPage.BtnDefGrid,_Exit, _Default);

        //**************************
        // Set slider to the Matfilter
        //**************************
        private void _SetSlider()
        {
            // Pixel Noise
            _SliderPixelNoise = new SliderSetting(MyWindow, null, MyPage.GridPixelNoise, null, "Pixel Noise", 1, 100, 1, 0);          
            // Pixel Pressure
            _SliderPressure = new SliderSetting(MyWindow, null, MyPage.GridPixelPressure, null, "Pressure", 1, 100, 1, 0);
            // Gray value
            _SliderGray = new SliderSetting(MyWindow, null, MyPage.GridGray, null, "Gray Value", 0, 255, 2, 0);
            // A gradient from black to white gives the Gray Value slider a visual scale that
            // matches its 0 to 255 range.
            var MyGradient = new LinearGradientBrush(Color.FromRgb(0, 0, 0), Color.FromRgb(255, 255, 255),new Point(0, 0), new Point(1, 1));
            _SliderGray.SliderValue.Background = MyGradient;
        }
       
        //***************************************
        // All the new frame update the PxVision
        //***************************************
        internal new void Redraw()
        {
            // Draws the lines and refreshes the selected line's fields; ElementManipulation calls
            // this while objects move.
            _ShowDraw(false);
            _ShowData();
        }
       
        //**********************************
        // Set the finall position with angle
        //**********************************
        private void _SetPositionByAngle()
        {
            try
            {
                // The angle is parsed with the window's number format, the same one _ShowData uses
                // to write it; text that fails to parse, or an index of -1, ends in the empty
                // catch and leaves the line unchanged.
                double _Angle = double.Parse(MyPage.TxtBaseAngle.Text, MyWindow.NewProvider);
                // Sets the selected line's position from the angle; the redraw and _ShowData then
                // show its new end points.
                GetProbeLineSet[IndexProbeLine].SetPositionByAngle(_Angle, true); // Rotate the line
                _ShowDraw(false);
                _ShowData();
            }
            catch { }
        }
       
        //*****************************
        // Get selected when move obj
        //*****************************
        private void _GetMouseDown(System.Drawing.Point _P)
        {
            // MouseFunctions.ConvertPoint turns the clicked point into the X/Y pair that
            // _GetClickIdx stores.
            MouseFunctions.ConvertPoint(_P, out int _X, out int _Y);
            _GetClickIdx(_X, _Y);
        }
       
        //***********************************
        // With move obj click to verify 
        //***********************************
        private void _GetClickIdx(int _X, int _Y)
        {
            _MouseClickX = _X;
            _MouseClickY = _Y;
            // A redraw with true tests each line's handles against the stored click.
            _ShowDraw(true); // The draw is overwrite
        }
       
        //***********************
        // Set the width probeline
        //***********************
        private void _SetWidth()
        {
            try
            {
                // Parsed with the current culture, unlike the angle; text that is not an integer
                // falls into the catch and the width stays the same.
                int Val = int.Parse(MyPage.TxtWidth.Text);
                GetProbeLineSet[IndexProbeLine].Width = Val;
                _ShowDraw(false);
            }
            catch { }
        }
       
        //***************
        // Write Dark
        //***************
        private void _WriteDark()
        {
            // Copies the check box into the selected line's Dark flag; a null IsChecked counts as
            // false.
            if (MyPage.CheckBlack.IsChecked == true) GetProbeLineSet[IndexProbeLine].ProbePar.Dark = true;
            else GetProbeLineSet[IndexProbeLine].ProbePar.Dark = false;
            _ShowDraw(false);
        }
      
        //*********************************
        // Set the position of the probeline
        //*********************************
        private void _SetProbeLinePosition()
        {
            // Utility reads the four text boxes into the selected line's start and end points.
            Utility.SetObjectPosition(MyPage.TxtStartX, MyPage.TxtStartY,MyPage.TxtEndX,MyPage.TxtEndY, GetProbeLineSet[IndexProbeLine]);
            _ShowDraw(false);
        }

        //**********************
        // Buttom Add width mouse
        //**********************
        private void _AddProbeLine()
        {
            // Lines can be added only while capture is stopped.
            if (MyWindow.CaptureIsStart) return;
            PxProbeLineSet _ProbeLine = new PxProbeLineSet();
            // Appends a new line to the director's list; ProbeLineNumber is read after this, so it
            // counts the new line.
            MyWindow.MyVisionDirector.MyProbeLine.GetProbeLineSetted.Add(_ProbeLine);
            _ShowDraw(false);
            // The combo is rebuilt with the new count and set to the last entry: when the count
            // becomes 3, index 2 is chosen, and the combo's callback makes that line the
            // selection.
            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyProbeLine.ProbeLineNumber);
            _ComboCount.SelectedIndex = MyWindow.MyVisionDirector.MyProbeLine.ProbeLineNumber - 1; // _IndexChanged(_Index)
        }

        //******************************
        // Get the probeline with mouse
        //******************************
        private void _GetByMouse()
        {
            // The button is blocked if some probeLine is moving
            ElementManipulation.NoMoveObj(MyPage.BtnMove);
            Utility.GetByMouse(MyPage.BtnGetByMouse, _GetLine, 3); // Create a rectangle that represent the new line
        }
        
        //*******************************
        // Get line from the rectangle(Mouse draw)
        //*******************************
        private bool _GetLine(int _X, int _Y, int _X1,int _Y1)
        {
            // The last two values are a width and a height and become the end corner: start (100,
            // 50) with size (40, 20) gives end (140, 70), so the line runs diagonally across the
            // drawn rectangle.
            _X1 = _X + _X1;
            _Y1 = _Y + _Y1;
            // Puts the button's caption back to its default text.
            MyPage.BtnGetByMouse.Content = "By Mouse"; // Default
            // Set the position
            GetProbeLineSet[IndexProbeLine].StartX = _X;
            GetProbeLineSet[IndexProbeLine].StartY = _Y;
            GetProbeLineSet[IndexProbeLine].EndX = _X1;
            GetProbeLineSet[IndexProbeLine].EndY = _Y1;
            _ShowDraw(false);
            _ShowData();
            return false;
        }

        //*****************************
        // Remove ProbeLine selected 
        //*****************************
        private void _RemoveProbeLine()
        {
            // With nothing selected there is nothing to remove.
            if (IndexProbeLine == -1) return;
            var _M = "Remove the ProbeLine [" + (IndexProbeLine + 1).ToString() + "] ?";
            // Asks for confirmation with Yes as the default; only a Yes removes the line.
            var _Val = MessageBox.Show(_M, "SYLELIX", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxOptions.ServiceNotification);
            if (_Val == MessageBoxResult.Yes)
            {
                // Removing a line shifts the indexes of the lines after it, so the selection is
                // cleared and the combo rebuilt before the first remaining line is chosen.
                GetProbeLineSet.RemoveAt(IndexProbeLine);
                IndexProbeLine = -1; // Reset
                _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyProbeLine.ProbeLineNumber);
                if (MyWindow.MyVisionDirector.MyProbeLine.ProbeLineNumber > 0) _ComboCount.SelectedIndex = 0; // _IndexChanged(_Index)
                _ShowDraw(false);
            }
        }
         
        //*************************
        // Show data des the probeline
        //*************************
        internal void _ShowData()
        {
            // With nothing selected, the text boxes keep their last values.
            if (IndexProbeLine == -1) return;
            // Reads the line through the director, while the slider bindings below use the list
            // entry at the same index.
            PxProbeLineSet _ProbeLine = MyWindow.MyVisionDirector.MyProbeLine.ReadProbeLineSetting(IndexProbeLine);
            MyPage.TxtStartX.Text = _ProbeLine.StartX.ToString();
            MyPage.TxtStartY.Text = _ProbeLine.StartY.ToString();
            MyPage.TxtEndX.Text = _ProbeLine.EndX.ToString();
            MyPage.TxtEndY.Text = _ProbeLine.EndY.ToString();
            MyPage.TxtWidth.Text = _ProbeLine.Width.ToString();
            // Angle from start to end, rounded to one decimal: 45.06 shows as 45.1.
            MyPage.TxtBaseAngle.Text = Math.Round(_ProbeLine.GetAngleStartToEnd(true),1).ToString(MyWindow.NewProvider);
            if (_ProbeLine.ProbePar.Dark) MyPage.CheckBlack.IsChecked = true;
            else MyPage.CheckBlack.IsChecked = false;
            // Binds each slider by property name to the selected line's ProbePar, starting from
            // its current value, so moving a slider writes into that line.
            _SliderPixelNoise.SetTarget(GetProbeLineSet[IndexProbeLine].ProbePar, "PixelNoise", GetProbeLineSet[IndexProbeLine].ProbePar.PixelNoise);
            _SliderPressure.SetTarget(GetProbeLineSet[IndexProbeLine].ProbePar, "PixelPressure", GetProbeLineSet[IndexProbeLine].ProbePar.PixelPressure);
            _SliderGray.SetTarget(GetProbeLineSet[IndexProbeLine].ProbePar, "GrayValue", GetProbeLineSet[IndexProbeLine].ProbePar.GrayValue);
        }

        //*************************
        // Draw the probeline
        //*************************
        private void _ShowDraw(bool _IsGetClick)
        {
            // With no lines there is nothing to draw, and the displayed image is left as it is.
            if (MyWindow.MyVisionDirector.MyProbeLine.ProbeLineNumber == 0) return;
            Image<Bgr, byte> Img;
            // Algorithm to pass
            if (MyWindow.CaptureIsStart || !Utility.MultiFrame) Img = (Image<Bgr, byte>)MyWindow.PxVisionImage.Image; 
            else
            {
                // While capture is stopped in multi-frame mode, lines are drawn on a clone of the
                // last processed image, so each redraw starts from that frame; before any frame
                // exists nothing is drawn.
                if (_OffImage != null) Img = _OffImage.Clone();
                else return;
            }
            // Nothing to draw on if the vision control holds no image.
            if (Img == null) return;
            PxProbeLineSet _ProbeLine;
            for (int i = 0; i < MyWindow.MyVisionDirector.MyProbeLine.ProbeLineNumber; i++)
            {
                _ProbeLine = MyWindow.MyVisionDirector.MyProbeLine.ReadProbeLineSetting(i);
                // Draws every line; the fourth argument tells MeasureDraw whether capture is live
                // or single-frame mode is in use.
                MeasureDraw.DrawProbeLine(Img, _ProbeLine, i, (MyWindow.CaptureIsStart || !Utility.MultiFrame), ElementManipulation.MoveObject);
                if (_IsGetClick)
                {
                    // Once GetHandleClick reports a hit for one line, the lines after it are not
                    // tested.
                    if (ElementManipulation.GetHandleClick(_MouseClickX, _MouseClickY, i, 8)) _IsGetClick = false; // Look for
                }
                // Results are shown only during live capture or in single-frame mode, not on the
                // stored offline image.
                if (MyWindow.CaptureIsStart || !Utility.MultiFrame)
                {
                    // A successful line gets a red cross, 30 by 30 with Bgr(0, 0, 255), at its
                    // acquired point.
                    if (_ProbeLine.GetOk)
                    {
                        GenericDraw.DrawCross(ref Img, (float)_ProbeLine.ProbeAcqPointX, (float)_ProbeLine.ProbeAcqPointY, 30, 30, new Bgr(0, 0, 255), 2);
                        // Labels are updated only for the selected line, and only when neither
                        // coordinate is double.MinValue.
                        if (i == IndexProbeLine && (_ProbeLine.ProbeAcqPointX != double.MinValue && _ProbeLine.ProbeAcqPointY != double.MinValue))
                        {   
                            var _ValPixelX = Convert.ToInt32(_ProbeLine.ProbeAcqPointX);
                            var _ValPixelY = Convert.ToInt32(_ProbeLine.ProbeAcqPointY);
                            // Millimetres are pixels times the camera's conversion factor, rounded
                            // to three decimals: 250 px at 0.02 gives 5.
                            var _ValDmX = Math.Round(_ProbeLine.ProbeAcqPointX * MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM, 3);
                            var _ValDmY = Math.Round(_ProbeLine.ProbeAcqPointY * MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM, 3);
                            var _AcqOk = _ProbeLine.TotalAcqOk;
                            var _AcqErr = _ProbeLine.TotalAcqErr;
                            var _DevX = GetProbeLineSet[i].GetDeviationX();
                            var _DevY = GetProbeLineSet[i].GetDeviationY();
                            var _DevMMX = Math.Round(_DevX * MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM, 3);
                            var _DevMMY = Math.Round(_DevY * MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM, 3);
                            // Pixel deviations are cut toward zero: -3.7 becomes -3.
                            var _DevPixelIX = (int)_DevX;
                            var _DevPixelIY = (int)_DevY;
                            // Utility derives time and rate text from the count of good
                            // acquisitions.
                            Utility.GetTimes(_AcqOk, out var _Time, out var _FpsS);
                            // Labels are written through the label's Dispatcher at Background
                            // priority; the values are copied into locals first, so the queued
                            // action uses this frame's numbers.
                            MyPage.LblPixelProbeLine.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                string _Str = "X: " + _ValPixelX.ToString(MyWindow.NewProvider);
                                _Str += " Y: " + _ValPixelY.ToString(MyWindow.NewProvider);
                                _Str += " (Dx: " + _DevPixelIX.ToString() + " Dy: " + _DevPixelIY.ToString() + ")";
                                MyPage.LblPixelProbeLine.Content = _Str;
                                _Str = "X: " + _ValDmX.ToString(MyWindow.NewProvider);
                                _Str += " Y: " + _ValDmY.ToString(MyWindow.NewProvider);
                                _Str += " (Dx :" + _DevMMX.ToString(MyWindow.NewProvider);
                                _Str += " Dy :" + _DevMMY.ToString(MyWindow.NewProvider) + ")";
                                MyPage.LblMMProbeLine.Content = _Str;
                                MyPage.LblOkProbeLine.Content = _AcqOk.ToString()+"    "+_Time+" "+_FpsS;
                                MyPage.LblErrProbeLine.Content = _AcqErr.ToString();
                            }), System.Windows.Threading.DispatcherPriority.Background);
                        }
                    }
                    else
                    {
                        // A failed selected line shows *** for its positions but still shows its
                        // good and error counts.
                        if (i == IndexProbeLine)
                        {
                            var _AcqOk = _ProbeLine.TotalAcqOk;
                            var _AcqErr = _ProbeLine.TotalAcqErr;
                            MyPage.LblPixelProbeLine.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                MyPage.LblPixelProbeLine.Content = "***";
                                MyPage.LblMMProbeLine.Content = "***";
                                MyPage.LblOkProbeLine.Content = _AcqOk.ToString();
                                MyPage.LblErrProbeLine.Content = _AcqErr.ToString();
                            }), System.Windows.Threading.DispatcherPriority.Background);                          
                        }
                    }
                }
            }
            // Puts the drawn image back into the vision control; in the live case it is the same
            // image object that was read.
            MyWindow.PxVisionImage.Image = Img; // Show the image with draw
        }
     
        //*******************
        // Set the combo
        //*******************
        private void _SetCombo()
        {
            // Changes in the combo call _IndexChanged.
            _ComboCount = new ComboCount(MyWindow, MyPage.GridCombo, "Probe Index Selected", _IndexChanged);
            // Fills the combo with one entry per existing line.
            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyProbeLine.ProbeLineNumber); // Init the class
        }
 
        //**************************
        // Select the index in the combo box
        //**************************
        private void _IndexChanged(int _Index)
        {
            // Goes through the property, so the UI and the slider bindings follow the combo.
            IndexProbeLine = _Index;
        }
   
        //***************************
        // Disable the page events
        //***************************
        private void _DisableEvents()
        {
            // Unhooks the same eleven handlers that _EnableEvents hooks; removing a handler that
            // is not attached does nothing in .NET, so calling this twice does no harm.
            MyWindow.DisableEvents();
            // Remove a ProbeLine
            MyPage.BtnRemove.Click -= BtnRemove_Click;
            // Add width mouse
            MyPage.BtnAdd.Click -= BtnAdd_Click;
            // Checkblack
            MyPage.CheckBlack.Click -= CheckBlack_Click;
            // Get probeline with mouse button
            MyPage.BtnGetByMouse.Click -= BtnGetByMouse_Click;
            // Set button
            MyPage.BtnSetPosition.Click -= BtnSetPosition_Click;
            // Reset data
            MyPage.BtnResetData.Click -= BtnResetData_Click;
            // Set width button
            MyPage.BtnSetWidth.Click -= BtnSetWidth_Click;
            // Move
            MyPage.BtnMove.Click -= BtnMove_Click;
            // Set angle
            MyPage.BtnSetAngle.Click -= BtnSetAngle_Click;
            // Update Frame
            MyWindow.CaptureIsFinished -= MyWindow_CaptureIsFinished;
            MyWindow.CaptureStartStop -= MyWindow_CaptureStartStop;
        }

        //************************
        // Enable external the page
        //************************
        private void _EnableEvents()
        {
            // Each call adds another subscription, so it must be paired with _DisableEvents; a
            // second call without one would make each click run twice.
            MyWindow.EnableEvents();
            // Remove a ProbeLine
            MyPage.BtnRemove.Click += BtnRemove_Click;
            // Add width mouse
            MyPage.BtnAdd.Click += BtnAdd_Click;
            // Checkblack
            MyPage.CheckBlack.Click += CheckBlack_Click;
            // Get probeline with mouse button
            MyPage.BtnGetByMouse.Click += BtnGetByMouse_Click;
            // Set button
            MyPage.BtnSetPosition.Click += BtnSetPosition_Click;
            // Reset data
            MyPage.BtnResetData.Click += BtnResetData_Click;
            // Set width button
            MyPage.BtnSetWidth.Click += BtnSetWidth_Click;
            // Move
            MyPage.BtnMove.Click += BtnMove_Click;
            // Set angle
            MyPage.BtnSetAngle.Click += BtnSetAngle_Click;
            // Update Frame
            MyWindow.CaptureIsFinished += MyWindow_CaptureIsFinished;
            MyWindow.CaptureStartStop += MyWindow_CaptureStartStop;
        }

        //**********************
        // Set the filter
        //**********************
        internal void SetDefaultProbeLine()
        {
            // Not events
            _DisableEvents();
            // Resets the core's probe lines, then applies the filter parameters again before the
            // events are hooked back.
            MyWindow.MyVisionDirector.MyPxCore.MyProbeLine.SetDefault();
            // Set again
            _SetProbeLineParametersValues();
            _EnableEvents();
        }

        //***********************
        // Algorithm attach
        //***********************
        private void _StartProbeLineTest()
        {
            // Utility.StartTest is given _GetFrames as the routine it runs for each frame.
            Utility.StartTest(_GetFrames);
        }

        //*******************
        // Get frame
        //*******************
        private void _GetFrames()
        {
            try
            {
                // In multi-frame mode the window's captured frame is passed in; otherwise null is
                // passed as the input image.
                if (Utility.MultiFrame)
                {
                    _FrameCapture = MyWindow.FrameCapture;
                    var _L = GetDataProbeLine(_FrameCapture, out PxProbeLineSet[] _ProbeLine, out var _Img);
                    // The processed image is kept for redraws even when an error code is returned,
                    // but it is shown and drawn only when the code is 0.
                    _OffImage = _Img.Clone();
                    if (_L != 0) return;
                    MyWindow.PutImageInVision(_Img);
                    _ShowDraw(false);
                }
                else
                {
                    // Same steps as the multi-frame branch, with no input frame.
                    var _L = GetDataProbeLine(null, out PxProbeLineSet[] _ProbeLine, out var _Img);
                    _OffImage = _Img.Clone();
                    if (_L != 0) return;
                    MyWindow.PutImageInVision(_Img);
                    _ShowDraw(false);
                }               
            }
            catch { }
        }

        //******************************
        // Data probeline
        //******************************
        private PxCore.PxVisionError GetDataProbeLine(Mat InputImage, out PxProbeLineSet[] ProbeLine, out Image<Bgr, byte> ImageOut)
        {
            Mat _ImageOut;
            // Returns the director's error code and fills the line results and the output Mat.
            var _L = MyWindow.MyVisionDirector.MyProbeLine.GetProbeLine(InputImage, out ProbeLine, out _ImageOut); // Get probeline in PxCoreV
            // Converts the Mat to a BGR image; the copy stored in SaveOriginalImageOut is a clone,
            // so later drawing on ImageOut leaves it unchanged.
            ImageOut = _ImageOut.ToImage<Bgr, byte>(false); // Original image with the formula
            MyWindow.SaveOriginalImageOut = ImageOut.Clone();
            return _L;
        }

        //*********************
        // Set parameters
        //*********************
        private void _SetParamatersValues()
        {
            // Parameters are applied before the events are hooked.
            _SetProbeLineParametersValues();
            _EnableEvents();
        }

        //**********************
        // Set the filter
        //**********************
        private void _SetProbeLineParametersValues()
        {
            // Applies the window's filter parameters; this is the only step.
            MyWindow.SetFilterPar();
        }
       
        //*******************************
        // Doing the translate language
        //*******************************
        private void _Translate()
        {
        }
    }
}
