/*
 * Drives the editor tab for gray detectors, whose settings live in a list held by the vision
 * director. Each setting has a rectangle or circle region, up to five invalid-region polygons, a
 * color channel, and threshold and gray-level sliders. The selection is held in two indices,
 * IndexGrayDetector and IndexPoly. Their setters update the page, and selecting a detector reloads
 * its values, so most handlers expect a detector to be selected. Activating the tab attaches the
 * page handlers, starts a frame loop through MyWindow.StartAll and selects the first detector if
 * one exists; deactivating detaches the handlers. Each frame goes from _GetFrames through
 * GetDataGrayDetector to _ShowDraw, which draws every detector and posts the selected one's
 * counters to the labels.
 */
using NorreVo;
using ImageDraw;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Emgu.CV;
using Emgu.CV.Structure;
using System.Windows.Controls;
using System.Windows.Media;

namespace SyleLix
{
    /// <summary>
    /// The base class gets the same window in its constructor; this class keeps its own reference
    /// in MyWindow for access to the page and the vision director.
    /// </summary>
    public class GrayDetector : BaseTab
    {       
        readonly MainWindow MyWindow;
        private SliderSetting _SliderGrayMin;
        private SliderSetting _SliderGrayMax;
        private SliderSetting _SliderThMin;
        private SliderSetting _SliderThMax;
        private StandardButtons _BtnDef;
        private ComboCount _ComboCount;         
        /// <summary>
        /// Holds the frame last taken from MyWindow.FrameCapture in multi-frame mode; it starts as
        /// an empty Mat.
        /// </summary>
        private Mat _FrameCapture;
        /// <summary>
        /// Backing value for Activate, written only after the base class and the page have been
        /// updated.
        /// </summary>
        private bool _Activate;
        /// <summary>
        /// A value of -1 means no detector is selected.
        /// </summary>
        private int _IndexGrayDetector;
        /// <summary>
        /// A value of -1 means no invalid-region polygon is selected.
        /// </summary>
        private int _IndexPoly;
        /// <summary>
        /// Image coordinates of the last click from _GetMouseDown, read by _ShowDraw when it tests
        /// handles.
        /// </summary>
        private int _MouseClickX;
        private int _MouseClickY;         
        /// <summary>
        /// Region type names indexed by the detector's TypeRegion code: 0 is Rect and 1 is Circle.
        /// _ShowData reads by that index, and BtnSetRegion_Click maps back by comparing the combo
        /// text.
        /// </summary>
        private string[] _ComboString;
        /// <summary>
        /// Original background of the invalid-region buttons, taken from button 0 in the
        /// constructor, so a button painted red can be restored when it is deselected.
        /// </summary>
        private readonly System.Windows.Media.Brush _SaveColor;
        /// <summary>
        /// Clone of the last processed image. When capture is stopped and multi-frame mode is on,
        /// _ShowDraw draws on this image; it stays null until _GetFrames has run once.
        /// </summary>
        private Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte> _OffImage = null;
        readonly int[] _MouseDown = new int[2];
         
        public GrayDetector(MainWindow _MyWindow) : base(_MyWindow)
        {
            MyWindow = _MyWindow;
            _FrameCapture = new Mat();
            _Translate();
            _SetSlider();
            _SetDefaultBtn();
            // With -1, the setter hides the detector grid and disables the remove and mouse
            // buttons, and _ShowData returns at once, so no detector data is read before the combo
            // exists.
            IndexGrayDetector = -1; 
            _SetCombo(); 
            IndexPoly = -1; 
            // The five invalid-region buttons are hooked once here, and _DisableEvents does not
            // detach them.
            _SetBtnEvents();
            _SetComboValues();
            // Button 0 of the invalid-region grid supplies the default background kept in
            // _SaveColor.
            Button _BtnFill = Utility.GetBtn(MyPage.GridInvalidRegion, 0, "BtnI_"); 
            _SaveColor = _BtnFill.Background;
            // Closing the menu deactivates the tab if it is active.
            MyWindow.MenuClose += new EventHandler(MyWindow_MenuClose);             
        }

        /// <summary>
        /// Toggles polygon capture. A click while GetPoly is set cancels the capture. Otherwise
        /// both callbacks are installed, MouseFunctions starts collecting a polyline, and the
        /// button shows Get.
        /// </summary>
        private void BtnGetInvalidByMouse_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (MouseFunctions.GetPoly != null)
            {
                _CancelPoly();
                return;
            }
            MouseFunctions.GetPoly = _GetPoly;
            MouseFunctions.ImagePoly = _ImagePoly;
            MouseFunctions.GetPolyLine();
            MyPage.BtnGetInvalidByMouse.Content = "Get";
        }

        private void BtnCircleByMouse_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _GetCircleByMouse();
        }

        private void BtnRectByMouse_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _GetRectByMouse();
        }

        private void BtnAddInvalid_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _AddInvalidRegion();
        }

        private void BtnRemoveInvalid_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _RemoveInvalidRegion();
        }

        private void BtnSetRegion_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            int _Typ;
            // Any combo text other than Rect selects type 1, the circle.
            if (MyPage.CmbType.Text == "Rect") _Typ = 0; else _Typ = 1;
            double[] _Par = new double[4];
            // If any of the four fields fails to parse with the window's number provider, the
            // handler returns and the region is left unchanged.
            try
            {
                _Par[0] = double.Parse(MyPage.TxtPar1.Text, MyWindow.NewProvider);
                _Par[1] = double.Parse(MyPage.TxtPar2.Text, MyWindow.NewProvider);
                _Par[2] = double.Parse(MyPage.TxtPar3.Text, MyWindow.NewProvider);
                _Par[3] = double.Parse(MyPage.TxtPar4.Text, MyWindow.NewProvider);
            }
            catch
            {
                return;
            }
            GetGrayDetectorSet[IndexGrayDetector].SetNewRegion(_Typ, _Par);
            // Labels are refreshed for the new type before the image is redrawn with the new
            // region.
            _SetText();
            _ShowDraw(false);
        }

        /// <summary>
        /// The four channel checks act as one choice: each handler clears the other three and
        /// stores a channel code (0 gray, 1 red, 2 green, 3 blue), matching the switch in
        /// _ShowData.
        /// </summary>
        private void CheckRed_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MyPage.CheckGray.IsChecked = false;
            MyPage.CheckGreen.IsChecked = false;
            MyPage.CheckBlue.IsChecked = false;
            GetGrayDetectorSet[IndexGrayDetector].RgbChannel = 1;
        }

        private void CheckGreen_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MyPage.CheckGray.IsChecked = false;
            MyPage.CheckRed.IsChecked = false;
            MyPage.CheckBlue.IsChecked = false;
            GetGrayDetectorSet[IndexGrayDetector].RgbChannel = 2;
        }

        private void CheckBlue_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MyPage.CheckGray.IsChecked = false;
            MyPage.CheckRed.IsChecked = false;
            MyPage.CheckGreen.IsChecked = false;
            GetGrayDetectorSet[IndexGrayDetector].RgbChannel = 3;
        }

        private void CheckGray_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MyPage.CheckBlue.IsChecked = false;
            MyPage.CheckRed.IsChecked = false;
            MyPage.CheckGreen.IsChecked = false;
            GetGrayDetectorSet[IndexGrayDetector].RgbChannel = 0;
        }

        private void MyWindow_MenuClose(object sender, EventArgs e)
        {
            if (Activate) Activate = false;
        }
        private void BtnMove_Click(object sender, System.Windows.RoutedEventArgs e)
        { 
            // Passes the detector count and _GetMouseDown, which records the click position and
            // redraws with handle testing.
            ElementManipulation.SetMoveObj(GetGrayDetectorSet.Count, _GetMouseDown, MyPage.BtnMove, null); 
            _ShowDraw(false);
        }

        private void BtnResetData_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clears the selected detector's accumulated data, then the internal data kept by
            // Utility.
            GetGrayDetectorSet[IndexGrayDetector].ResetData();
            Utility.ResetInternalData();
        }

        private void BtnAdd_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _AddGrayDetector();
        }

        private void MyWindow_CaptureStartStop(object sender, bool e)
        {
            // While capture runs (e is true) the editing buttons are disabled and move mode is
            // turned off; when capture stops they are enabled again.
            MyPage.BtnAdd.IsEnabled = !e;
            MyPage.BtnRemove.IsEnabled = !e;
            MyPage.BtnRectByMouse.IsEnabled = !e;
            MyPage.BtnCircleByMouse.IsEnabled = !e;
            MyPage.BtnAddInvalid.IsEnabled = !e;
            MyPage.BtnRemoveInvalid.IsEnabled = !e;
            MyPage.BtnGetInvalidByMouse.IsEnabled = !e; 
            if (e) ElementManipulation.NoMoveObj(MyPage.BtnMove);
        }
        private void MyWindow_CaptureIsFinished(object sender, bool e)
        {
            _ShowDraw(false);
        }

        /// <summary>
        /// Each invalid-region button carries its index in Tag, and a click selects that polygon; a
        /// Tag that is not an integer makes int.Parse throw.
        /// </summary>
        private void _Btn1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.Button b = (System.Windows.Controls.Button)sender;
            int _Idx = int.Parse(b.Tag.ToString());
            IndexPoly = _Idx;
        }

        private void BtnRemove_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _RemoveGrayDetector();
        }

        /// <summary>
        /// Returns the director's own list, so adding or removing items here changes the detector
        /// set itself.
        /// </summary>
        internal List<PxGrayDetectorSet> GetGrayDetectorSet
        {
            get
            {
                return MyWindow.MyVisionDirector.MyGrayDetector.GetGrayDetectorSetted;
            }
        }
        /// <summary>
        /// -1 resets all five buttons to the saved color and clears the point text. Any other value
        /// repaints only the old and new buttons; for example, moving from 1 to 3 restores button 1
        /// and paints button 3 red. Setting the current value again returns early, but -1 always
        /// runs the full reset.
        /// </summary>
        private int IndexPoly
        {
            get
            {
                return _IndexPoly;
            }
            set
            {
                if (value == -1)
                {
                    Utility.InvisibleVisible(MyPage.GridInvalidRegion, -1, 5, _SaveColor, "BtnI_");
                    MyPage.PointsList.Content = "";
                }
                else
                {
                    if (value == _IndexPoly) return;
                    System.Windows.Controls.Button _Bth;
                    if(_IndexPoly != -1)
                    {
                        _Bth = Utility.GetBtn(MyPage.GridInvalidRegion, _IndexPoly, "BtnI_");
                        _Bth.Background = _SaveColor;
                    }
                    _Bth = Utility.GetBtn(MyPage.GridInvalidRegion, value, "BtnI_");
                    _Bth.Background = System.Windows.Media.Brushes.Red;
                }
                _IndexPoly = value;
                _ShowIdxPoly();
            }
        }
        /// <summary>
        /// -1 hides the settings grid and disables the remove and mouse-region buttons. A valid
        /// index shows the grid, enables those buttons only while capture is stopped, and shows a
        /// one-based number, so index 2 shows 3. Reselecting the same index returns before
        /// _ShowData, so its values are not reloaded.
        /// </summary>
        internal int IndexGrayDetector
        {
            get
            {
                return _IndexGrayDetector;
            }
            set
            { 
                if (value == -1)
                {
                    MyPage.GridSetGrayDetector.Visibility = System.Windows.Visibility.Hidden;
                    MyPage.BtnRemove.IsEnabled = false;
                    MyPage.LblIdxGrayDetector.Content = "**"; 
                    MyPage.BtnRectByMouse.IsEnabled = false;
                    MyPage.BtnCircleByMouse.IsEnabled = false;
                }
                else
                {
                    if (value == _IndexGrayDetector) return;
                    MyPage.GridSetGrayDetector.Visibility = System.Windows.Visibility.Visible;
                    if (MyWindow.CaptureIsStart == false)
                    {
                        MyPage.BtnRemove.IsEnabled = true;
                        MyPage.BtnRectByMouse.IsEnabled = true;
                        MyPage.BtnCircleByMouse.IsEnabled = true;
                    }
                    MyPage.LblIdxGrayDetector.Content = (value + 1).ToString();
                }
              
                _IndexGrayDetector = value;
                _ShowData();
            }
        }
        /// <summary>
        /// On activation, both selections are reset and the test loop is started. Parameters are
        /// applied and handlers attached, then detector 0 is selected if any exist, the image is
        /// drawn, Redraw is registered and all window regions are disabled. Deactivation only
        /// detaches handlers.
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
                if (value == false) _DisableEvents();
                else
                {  
                    IndexGrayDetector = -1;
                    IndexPoly = -1;
                    MyWindow.StartAll(_StartGrayDetectorTest, MyWindow.GrayDetectorTab); 
                    _SetParamatersValues();
                    MyWindow.AllFilters = true;    
                    if (MyWindow.MyVisionDirector.MyGrayDetector.GrayDetectorNumber > 0 )
                    {
                        // Calling _IndexChanged directly selects detector 0 whether or not setting
                        // SelectedIndex raises the combo's callback.
                        _ComboCount.SelectedIndex = 0;
                        _IndexChanged(0);
                    }          
                    _ShowDraw(false);
                    ElementManipulation.Redraw = Redraw;
                    MyWindow.DisableAllRegion(); 
                }
                _Activate = value;
            }
        }        
        /// <summary>
        /// Looked up on the window each time it is read.
        /// </summary>
        private GrayDetectorPage MyPage
        {
            get
            {
                return MyWindow.MyGrayDetectorPage;
            }
        }
        private void _Exit()
        {
            Activate = false;
        }
        private void _Default()
        {
            SetDefaultGrayDetector();
        }
        private void _SetDefaultBtn()
        {
            // The default-button grid is wired to _Exit, which deactivates the tab, and to
            // _Default, which restores default settings.
            _BtnDef = new StandardButtons(MyWindow, MyPage.BtnDefGrid, _Exit, _Default);
        }
        /// <summary>
        /// Threshold sliders span 0 to 100 and gray-level sliders 0 to 255, and the gray sliders
        /// get a black-to-white gradient. _ShowData later binds each slider to the selected
        /// detector through SetTarget.
        /// </summary>
        private void _SetSlider()
        {
            _SliderThMin = new SliderSetting(MyWindow, null, MyPage.GridThMin, null, "Th Min", 0.0, 100.0, 1, 0);
            _SliderThMax = new SliderSetting(MyWindow, null, MyPage.GridThMax, null, "Th Max", 0.0, 100.0, 1, 0);
            _SliderGrayMin = new SliderSetting(MyWindow, null, MyPage.GridGrayMin, null, "Gray Min", 0.0, 255.0, 2, 0);
            _SliderGrayMax = new SliderSetting(MyWindow, null, MyPage.GridGrayMax, null, "Gray Max", 0.0, 255.0, 2, 0);
            System.Windows.Media.LinearGradientBrush _Linear = new System.Windows.Media.LinearGradientBrush(System.Windows.Media.Color.FromRgb(0, 0, 0), System.Windows.Media.Color.FromRgb(255, 255, 255), new System.Windows.Point(0, 0), new System.Windows.Point(1, 1));
            _SliderGrayMin.SliderValue.Background = _Linear;
            _SliderGrayMax.SliderValue.Background = _Linear;
        }

        /// <summary>
        /// Draws the selected detector's gray region onto the image while polygon capture is
        /// running.
        /// </summary>
        private void _ImagePoly(Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte> _Image)
        {
            PxGrayDetectorSet _Gr = MyWindow.MyVisionDirector.MyGrayDetector.ReadGrayDetectorSetting(IndexGrayDetector);
            DetectorDraw.DrawGrayRegion(_Image, _Gr);
        }
        /// <summary>
        /// Called when polygon capture ends. With more than two segments, no cancel and a polygon
        /// selected, each segment's start point is copied and the first one is repeated to close
        /// the ring. For example, segments starting at A, B, C give A,B,C,A, which replace the
        /// polygon's contents. In every case _CancelPoly then ends the capture.
        /// </summary>
        private void _GetPoly(bool _Cancel)
        {
            if (MouseFunctions.PolyLineList.Count > 2 && _Cancel == false && IndexPoly != -1)
            {
                Point[] _Arr = new Point[MouseFunctions.PolyLineList.Count + 1];
                for (int i = 0; i < MouseFunctions.PolyLineList.Count; i++) _Arr[i] = MouseFunctions.PolyLineList[i].P1;
                _Arr[MouseFunctions.PolyLineList.Count] = MouseFunctions.PolyLineList[0].P1;
                // Only reached with a valid selected polygon; the mouse button is only reachable
                // from the detector editor.
                GetGrayDetectorSet[IndexGrayDetector].Poly[IndexPoly].Clear();
                GetGrayDetectorSet[IndexGrayDetector].Poly[IndexPoly].Push(_Arr);
                _ShowIdxPoly();
            }
            _CancelPoly();
        }
        /// <summary>
        /// Stops the mouse function, drops the collected lines and both callbacks, restores the
        /// button text and redraws. A null GetPoly is what BtnGetInvalidByMouse_Click takes to mean
        /// that no capture is running.
        /// </summary>
        private void _CancelPoly()
        {
            MouseFunctions.DisableFunction();
            MouseFunctions.PolyLineList.Clear();
            MouseFunctions.GetPoly = null;
            MouseFunctions.ImagePoly = null;
            MyPage.BtnGetInvalidByMouse.Content = "By Mouse";
            _ShowDraw(false);
        }
        private void _GetCircleByMouse()
        {
            // Move mode is turned off before the mouse collects the region, which is then passed
            // to _GetCircle.
            ElementManipulation.NoMoveObj(MyPage.BtnMove);
            Utility.GetByMouse(MyPage.BtnCircleByMouse, _GetCircle, 4);
        }
        private void _GetRectByMouse()
        {
            // Move mode is turned off before the mouse collects the region, which is then passed
            // to _GetRect.
            ElementManipulation.NoMoveObj(MyPage.BtnMove);
            Utility.GetByMouse(MyPage.BtnRectByMouse, _GetRect, 2);
        }
        /// <summary>
        /// The second pair is an offset from the center, so it is added back to get the edge point,
        /// and the radius is the rounded center-to-edge distance. For example, center (100,50) with
        /// offset (30,40) gives edge (130,90) and radius 50. The fourth parameter stays 0.
        /// </summary>
        private bool _GetCircle(int _X, int _Y, int _X1, int _Y1)
        {
            _X1 = _X + _X1;
            _Y1 = _Y + _Y1;
            MyPage.BtnCircleByMouse.Content = "Circle";
            double[] _Par = new double[4];
            _Par[0] = _X;
            _Par[1] = _Y;
            double X = _X1 - _X;
            double Y = _Y1 - _Y;
            double H = Convert.ToInt32(Math.Sqrt(X * X + Y * Y));
            _Par[2] = H;
            GetGrayDetectorSet[IndexGrayDetector].SetNewRegion(1, _Par);
            _ShowDraw(false);
            _ShowData();
            return false;
        }
        /// <summary>
        /// The four mouse values are stored unchanged as the rectangle parameters, which _SetText
        /// labels X, Y, W and H.
        /// </summary>
        private bool _GetRect(int _X, int _Y, int _X1, int _Y1)
        {
            MyPage.BtnRectByMouse.Content = "Rect";
            double[] _Par = new double[4];
            _Par[0] = _X;
            _Par[1] = _Y;
            _Par[2] = _X1;
            _Par[3] = _Y1;
            GetGrayDetectorSet[IndexGrayDetector].SetNewRegion(0, _Par);
            _ShowDraw(false);
            _ShowData();
            return false;
        }

        /// <summary>
        /// Formats the selected polygon as one flat comma-separated list, so points (1,2),(3,4)
        /// become 1,2,3,4. If either index is -1, the method returns and leaves the label as it is.
        /// </summary>
        private void _ShowIdxPoly()
        {
            if (IndexPoly == -1 || IndexGrayDetector == -1 ) return;
            Point[] _P = GetGrayDetectorSet[IndexGrayDetector].Poly[IndexPoly].ToArray();
            string _S = "";
            string _Comma = "";
            for (int i = 0; i < _P.Length; i++)
            {
                _S += _Comma + _P[i].X + "," + _P[i].Y;
                _Comma = ",";
            }
            MyPage.PointsList.Content = _S;

        }
        /// <summary>
        /// A Rect region shows X, Y, W, H. Any other type shows Cx, Cy, R and marks the unused
        /// fourth field with **.
        /// </summary>
        private void _SetText()
        {
            if (GetGrayDetectorSet[IndexGrayDetector].TypeRegion == PxDetectorSet.PxTypeRoiRegion.Rect)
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
                MyPage.LblPar4.Content = "**";
            }
        }

        /// <summary>
        /// The order matters, because the array index is the region type code read by _ShowData.
        /// </summary>
        private void _SetComboValues()
        {
            _ComboString = new string[2];
            _ComboString[0] = "Rect";
            _ComboString[1] = "Circle";
            for (int i = 0; i < _ComboString.Length; i++) MyPage.CmbType.Items.Add(_ComboString[i]);
        }
        /// <summary>
        /// Registered with ElementManipulation on activation, so moving a detector refreshes both
        /// the image and the fields.
        /// </summary>
        internal void Redraw()
        {
            _ShowDraw(false);
            _ShowData();
        }
        /// <summary>
        /// Converts the click to image coordinates and redraws in click mode, so _ShowDraw tests
        /// the detector handles at that point.
        /// </summary>
        private void _GetMouseDown(Point _P)
        {
            int _X;
            int _Y;
            MouseFunctions.ConvertPoint(_P, out _X, out _Y);
            _GetClickIdx(_X, _Y);
        }
        private void _GetClickIdx(int _X, int _Y)
        {
            _MouseClickX = _X;
            _MouseClickY = _Y;
            _ShowDraw(true);
        }
        /// <summary>
        /// Ignored while capture runs. The new detector is appended to the director's list, the
        /// combo is refilled and the last entry selected; with two detectors already present, the
        /// new one gets index 2.
        /// </summary>
        private void _AddGrayDetector()
        {
            if (MyWindow.CaptureIsStart == true) return;
            PxGrayDetectorSet _GrayDetector = new PxGrayDetectorSet();            
            MyWindow.MyVisionDirector.MyGrayDetector.GetGrayDetectorSetted.Add(_GrayDetector);           
            _ShowDraw(false);
            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyGrayDetector.GrayDetectorNumber);
            _ComboCount.SelectedIndex = MyWindow.MyVisionDirector.MyGrayDetector.GrayDetectorNumber - 1;
        }
        /// <summary>
        /// Asks for confirmation, showing the one-based number. On Yes the detector is removed, the
        /// selection cleared and the combo refilled, and detector 0 is selected if any remain.
        /// </summary>
        private void _RemoveGrayDetector()
        {
            if (IndexGrayDetector == -1) return;  
            string _Mess = "Remove the GrayDetector [" + (IndexGrayDetector + 1).ToString() + "] ?"; 
            System.Windows.MessageBoxResult _MessageBoxResult = System.Windows.MessageBox.Show(_Mess, "SYLELIX", System.Windows.MessageBoxButton.YesNo,
                System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.Yes, System.Windows.MessageBoxOptions.ServiceNotification);
            if (_MessageBoxResult == System.Windows.MessageBoxResult.Yes)
            {
                GetGrayDetectorSet.RemoveAt(IndexGrayDetector);
                IndexGrayDetector = -1;
                _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyGrayDetector.GrayDetectorNumber);
                if (MyWindow.MyVisionDirector.MyGrayDetector.GrayDetectorNumber > 0) _ComboCount.SelectedIndex = 0;
                _ShowDraw(false);
            }
        }
        /// <summary>
        /// Reloads every page field from the selected detector: the region type, the four
        /// parameters formatted with the window's provider, the invalid-region buttons, the channel
        /// check and the four sliders.
        /// </summary>
        private void _ShowData()
        {
            if (IndexGrayDetector == -1) return;
            PxGrayDetectorSet _Gr = MyWindow.MyVisionDirector.MyGrayDetector.ReadGrayDetectorSetting(IndexGrayDetector);
            MyPage.CmbType.Text = _ComboString[_Gr.TypeRegion];
            MyPage.TxtPar1.Text = _Gr.RegionPar[0].ToString(MyWindow.NewProvider);
            MyPage.TxtPar2.Text = _Gr.RegionPar[1].ToString(MyWindow.NewProvider);
            MyPage.TxtPar3.Text = _Gr.RegionPar[2].ToString(MyWindow.NewProvider);
            MyPage.TxtPar4.Text = _Gr.RegionPar[3].ToString(MyWindow.NewProvider);
            MyPage.CheckGray.IsChecked = false;
            MyPage.CheckRed.IsChecked = false;
            MyPage.CheckBlue.IsChecked = false;
            MyPage.CheckGreen.IsChecked = false;
            // Setting IndexPoly to -1 first makes the later selection of 0 repaint, because the
            // setter skips a value equal to the current one.
            IndexPoly = -1;
            // One button is shown for each polygon the detector has, out of five.
            Utility.InvisibleVisible(MyPage.GridInvalidRegion, _Gr.Poly.Count, 5, _SaveColor, "BtnI_");
            if (_Gr.Poly.Count > 0) IndexPoly = 0;
            else IndexPoly = -1;

            // A channel outside 0 to 3 leaves all four checks cleared.
            switch (_Gr.RgbChannel )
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
            }
            // Each slider gets the detector object, a property name and that property's current
            // value.
            _SliderThMin.SetTarget(GetGrayDetectorSet[IndexGrayDetector], "ThMin", GetGrayDetectorSet[IndexGrayDetector].ThMin);
            _SliderThMax.SetTarget(GetGrayDetectorSet[IndexGrayDetector], "ThMax", GetGrayDetectorSet[IndexGrayDetector].ThMax);
            _SliderGrayMin.SetTarget(GetGrayDetectorSet[IndexGrayDetector], "GrayMinLevel", GetGrayDetectorSet[IndexGrayDetector].GrayMinLevel);
            _SliderGrayMax.SetTarget(GetGrayDetectorSet[IndexGrayDetector], "GrayMaxLevel", GetGrayDetectorSet[IndexGrayDetector].GrayMaxLevel);
            _SetText();
        }
        /// <summary>
        /// Draws every detector on the current image, optionally tests a stored click against their
        /// handles, and shows the selected detector's counters.
        /// </summary>
        private void _ShowDraw(bool _IsGetClick)
        {
            if (MyWindow.MyVisionDirector.MyGrayDetector.GrayDetectorNumber == 0) return;
            Image<Bgr, Byte> _Img;
            // The live vision image is used while capture runs or multi-frame mode is off.
            // Otherwise a clone of _OffImage is drawn on, so the stored frame stays unmarked; if
            // nothing is stored yet, the method returns.
            if (MyWindow.CaptureIsStart == true || Utility.MultiFrame == false)
                _Img = (Image<Bgr, Byte>)MyWindow.PxVisionImage.Image;
            else
            {
                if (_OffImage != null) _Img = _OffImage.Clone();
                else return;
            }
  
            if (_Img == null) return;
            PxGrayDetectorSet _Gr;
            for (int i = 0; i < MyWindow.MyVisionDirector.MyGrayDetector.GrayDetectorNumber; i++)
            {
                _Gr = MyWindow.MyVisionDirector.MyGrayDetector.ReadGrayDetectorSetting(i);
                DetectorDraw.DrawGrayDetector(_Img, _Gr, i, (MyWindow.CaptureIsStart || Utility.MultiFrame == false), ElementManipulation.MoveObject); 
                if (_IsGetClick == true)
                {
                    // _IsGetClick is cleared after the first hit, so one click selects at most one
                    // detector.
                    if (ElementManipulation.GetHandleClick(_MouseClickX, _MouseClickY, i, 12) == true) _IsGetClick = false;
                }
                // Counters are shown only with live data, and only for the selected detector.
                if (MyWindow.CaptureIsStart == true || Utility.MultiFrame == false)
                {
                    if (i == IndexGrayDetector)
                    {
                        int _AcqOk = _Gr.TotalAcqOk;
                        int _AcqErr = _Gr.TotalAcqErr;
                        int _PixelDetected = _Gr.PixelsDetected.Count;
                        int _Perc = Convert.ToInt32(_Gr.GetPixelDetectedPercentage());
                        Utility.GetTimes(_AcqOk, out string _Time, out string _FpsS);

                        // Values are copied to locals first, and the label update is posted to the
                        // dispatcher at Background priority, so it runs on the UI thread whichever
                        // thread called _ShowDraw.
                        MyPage.LblNrPixelDetectedValue.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            MyPage.LblNrPixelDetectedValue.Content = _PixelDetected.ToString();
                            MyPage.LblPixelPercValue.Content = _Perc.ToString();
                            MyPage.LblAcqOk.Content = _AcqOk.ToString() + "    " + _Time + " " + _FpsS;
                            MyPage.LblAcqErr.Content = _AcqErr.ToString();
                        }),
                        System.Windows.Threading.DispatcherPriority.Background);
                    }
                }
            }
            // The drawn image replaces what the vision view was showing.
            MyWindow.PxVisionImage.Image = _Img;
        }
        
        private void _SetCombo()
        {
            // The combo calls _IndexChanged when an entry is picked, and is filled with the
            // current detector count.
            _ComboCount = new ComboCount(MyWindow, MyPage.GridCombo, "Detector Index Selected", _IndexChanged);
            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyGrayDetector.GrayDetectorNumber);
        }
        private void _IndexChanged(int _Index)
        {
            IndexGrayDetector = _Index;
        }
        private void _SetBtnEvents()
        {
            // Expects exactly five buttons named with the BtnI_ prefix, matching the five-region
            // limit in _AddInvalidRegion.
            for(int i = 0; i<5; i++)
            {
                System.Windows.Controls.Button _Button = Utility.GetBtn(MyPage.GridInvalidRegion, i, "BtnI_");
                _Button.Click += new System.Windows.RoutedEventHandler(_Btn1_Click); 
            }
        }
        internal void SetDefaultGrayDetector()
        {
            // Handlers are detached while the core detector is reset and the filter parameters
            // reapplied, then attached again.
            _DisableEvents();
            MyWindow.MyVisionDirector.MyPxCore.MyPxGrayDetector.SetDefault();           
            _SetGrayDetectorParametersValues();
            _EnableEvents();
        }
        private void _StartGrayDetectorTest()
        {
            // Callback handed to MyWindow.StartAll on activation; Utility.StartTest is given
            // _GetFrames to run.
            Utility.StartTest(_GetFrames);
        }
        /// <summary>
        /// Processes one frame. In multi-frame mode the window's current frame is passed in;
        /// otherwise null is passed to the detector.
        /// </summary>
        private void _GetFrames()
        {
            try
            {
                PxGrayDetectorSet[] _GrayDetector;
                Image<Bgr, byte> _ImageOut;
                PxCore.PxVisionError _Error;
                if (Utility.MultiFrame == true)
                {
                    _FrameCapture = MyWindow.FrameCapture;
                    _Error = GetDataGrayDetector(_FrameCapture, out _GrayDetector, out _ImageOut);
                }
                else
                    _Error = GetDataGrayDetector(null, out _GrayDetector, out _ImageOut);
                // The output is cloned into _OffImage before the error check, so redraws keep the
                // last image even when processing reports an error. Only results without an error
                // are sent to the vision view and redrawn.
                _OffImage = _ImageOut.Clone();
                if (_Error != PxCore.PxVisionError.VisionNoError) return;
                MyWindow.PutImageInVision(_ImageOut);
                _ShowDraw(false);

            }
            catch
            {
                return;
            }

        }
        /// <summary>
        /// Runs detection, converts the output Mat to a Bgr image, and stores a clone as the
        /// window's original output image before returning the error code.
        /// </summary>
        private PxCore.PxVisionError GetDataGrayDetector(Mat InputImage, out PxGrayDetectorSet[] GrayDetector, out Image<Bgr, byte> ImageOut)
        {
            Mat _ImageOut;
            PxCore.PxVisionError _Error = MyWindow.MyVisionDirector.MyGrayDetector.GetGrayDetector(InputImage, out GrayDetector, out _ImageOut);
            ImageOut = _ImageOut.ToImage<Bgr, byte>(false);
            MyWindow.SaveOriginalImageOut = ImageOut.Clone();

            return _Error;
        }
        /// <summary>
        /// Used on activation: applies parameters, then attaches the handlers.
        /// </summary>
        private void _SetParamatersValues()
        {
            _SetGrayDetectorParametersValues();          
            _EnableEvents();
        }

        private void _SetGrayDetectorParametersValues()
        { 
            MyWindow.SetFilterPar();
        }
        /// <summary>
        /// Detaches the same handlers that _EnableEvents attaches, so the two lists must change
        /// together. Removing a handler that is not attached has no effect.
        /// </summary>
        private void _DisableEvents()
        {
            MyWindow.DisableEvents();
            MyPage.BtnRemove.Click -= new System.Windows.RoutedEventHandler(BtnRemove_Click);
            MyPage.BtnAdd.Click -= new System.Windows.RoutedEventHandler(BtnAdd_Click);
            MyPage.CheckGray.Click -= new System.Windows.RoutedEventHandler(CheckGray_Click);
            MyPage.CheckBlue.Click -= new System.Windows.RoutedEventHandler(CheckBlue_Click);
            MyPage.CheckGreen.Click -= new System.Windows.RoutedEventHandler(CheckGreen_Click);
            MyPage.CheckRed.Click -= new System.Windows.RoutedEventHandler(CheckRed_Click);
            MyPage.BtnResetData.Click -= new System.Windows.RoutedEventHandler(BtnResetData_Click);            
            MyPage.BtnMove.Click -= new System.Windows.RoutedEventHandler(BtnMove_Click);
            MyPage.BtnSetRegion.Click -= new System.Windows.RoutedEventHandler(BtnSetRegion_Click);
            MyPage.BtnRemoveInvalid.Click -= new System.Windows.RoutedEventHandler(BtnRemoveInvalid_Click);
            MyPage.BtnRectByMouse.Click -= new System.Windows.RoutedEventHandler(BtnRectByMouse_Click);            
            MyPage.BtnCircleByMouse.Click -= new System.Windows.RoutedEventHandler(BtnCircleByMouse_Click);
            MyPage.BtnAddInvalid.Click -= new System.Windows.RoutedEventHandler(BtnAddInvalid_Click);
            MyPage.BtnGetInvalidByMouse.Click -= new System.Windows.RoutedEventHandler(BtnGetInvalidByMouse_Click);
            MyWindow.CaptureIsFinished -= new EventHandler<bool>(MyWindow_CaptureIsFinished);
            MyWindow.CaptureStartStop -= new EventHandler<bool>(MyWindow_CaptureStartStop);

        }
        /// <summary>
        /// Each call adds one more subscription per handler, so it must be paired with
        /// _DisableEvents, or each click runs a handler more than once.
        /// </summary>
        private void _EnableEvents()
        {
            MyWindow.EnableEvents();
            MyPage.BtnRemove.Click += new System.Windows.RoutedEventHandler(BtnRemove_Click);
            MyPage.BtnAdd.Click += new System.Windows.RoutedEventHandler(BtnAdd_Click);
            MyPage.CheckGray.Click += new System.Windows.RoutedEventHandler(CheckGray_Click);
            MyPage.CheckBlue.Click += new System.Windows.RoutedEventHandler(CheckBlue_Click);
            MyPage.CheckGreen.Click += new System.Windows.RoutedEventHandler(CheckGreen_Click);
            MyPage.CheckRed.Click += new System.Windows.RoutedEventHandler(CheckRed_Click);
            MyPage.BtnResetData.Click += new System.Windows.RoutedEventHandler(BtnResetData_Click);          
            MyPage.BtnMove.Click += new System.Windows.RoutedEventHandler(BtnMove_Click);
            MyPage.BtnSetRegion.Click += new System.Windows.RoutedEventHandler(BtnSetRegion_Click);
            MyPage.BtnRemoveInvalid.Click += new System.Windows.RoutedEventHandler(BtnRemoveInvalid_Click);
            MyPage.BtnRectByMouse.Click += new System.Windows.RoutedEventHandler(BtnRectByMouse_Click);            
            MyPage.BtnCircleByMouse.Click += new System.Windows.RoutedEventHandler(BtnCircleByMouse_Click);
            MyPage.BtnAddInvalid.Click += new System.Windows.RoutedEventHandler(BtnAddInvalid_Click);
            MyPage.BtnGetInvalidByMouse.Click += new System.Windows.RoutedEventHandler(BtnGetInvalidByMouse_Click);
            MyWindow.CaptureIsFinished += new EventHandler<bool>(MyWindow_CaptureIsFinished);
            MyWindow.CaptureStartStop += new EventHandler<bool>(MyWindow_CaptureStartStop);

        }

        /// <summary>
        /// A sixth region is refused, since only five buttons exist. After adding, the first
        /// polygon is selected and the button row shows one button per polygon.
        /// </summary>
        private void _AddInvalidRegion()
        {
            if (GetGrayDetectorSet[IndexGrayDetector].Poly.Count == 5) return;
            GetGrayDetectorSet[IndexGrayDetector].AddInvalidRegion();
            IndexPoly = -1;
            if (GetGrayDetectorSet[IndexGrayDetector].Poly.Count > 0) IndexPoly = 0;
            Utility.InvisibleVisible(MyPage.GridInvalidRegion, GetGrayDetectorSet[IndexGrayDetector].Poly.Count, 5, _SaveColor, "BtnI_");
            _ShowDraw(false);
        }
        private void _RemoveInvalidRegion()
        {
            // Needs both a detector and a polygon selected. After a confirmed removal, the first
            // remaining polygon is selected and the button row is updated.
            if (IndexPoly == -1 || IndexGrayDetector == -1) return;
            string _Mess = "Remove the Invalid Region [" + (IndexPoly + 1).ToString() + "] ?";
            System.Windows.MessageBoxResult _MessageBoxResult = System.Windows.MessageBox.Show(_Mess, "SYLELIX", System.Windows.MessageBoxButton.YesNo,
                System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.Yes, System.Windows.MessageBoxOptions.ServiceNotification);
            if (_MessageBoxResult == System.Windows.MessageBoxResult.Yes)
            {
                GetGrayDetectorSet[IndexGrayDetector].Poly.RemoveAt(IndexPoly);
                IndexPoly = -1;
                if (GetGrayDetectorSet[IndexGrayDetector].Poly.Count > 0) IndexPoly = 0;
                Utility.InvisibleVisible(MyPage.GridInvalidRegion, GetGrayDetectorSet[IndexGrayDetector].Poly.Count, 5, _SaveColor, "BtnI_");
                _ShowDraw(false);
            }
        }
        private void _Translate()
        {
        }
    }
}
