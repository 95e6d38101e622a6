/*
 * Runs a settings tab for brightness detectors. The user can add, select and remove detectors, set
 * each one's rect or circle region by text or by mouse, choose its color channel and thresholds,
 * and edit up to five invalid polygons per detector. Every edit is written straight into the
 * detector list held by MyWindow.MyVisionDirector, and the page is refreshed from that list
 * through _ShowData and _ShowDraw. Setting Activate to true resets both selections, starts the
 * frame loop that calls _GetFrames and attaches the page handlers; setting it false detaches them.
 * IndexBrightnessDetector and IndexPoly are the shared state, and the edit handlers index the list
 * with them, so they need a detector selected.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using ImageDraw;
using static SyleLix.MainWindow;
using static NorreVo.PxCore;
using System.Drawing.Drawing2D;
using System.Windows.Input;
using System.Windows.Media;
using NorreVo;
using System.Windows.Threading;
using Emgu.CV.CvEnum;
using Point = System.Drawing.Point;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;

namespace SyleLix
{
    public class BrightnessDetector : BaseTab
    {
        private SliderSetting _SliderThMin;
        private SliderSetting _SliderThMax;
        private StandardButtons _BtnDef;
        private ComboCount _ComboCount;
        private readonly MainWindow MyWindow;
        private Mat _FrameCapture;
        private bool _Activate;
        private int _IndexBrightnessDetector;
        private int _IndexPoly;
        /// <summary>
        /// Background of the first invalid-region button, read once in the constructor; it is used
        /// to restore a button that is no longer the selected polygon.
        /// </summary>
        private readonly Brush _SaveColor;
        /// <summary>
        /// Copy of the last processed frame, kept by _GetFrames so that _ShowDraw can redraw
        /// overlays in multi-frame mode while no capture is running.
        /// </summary>
        private Image<Bgr, byte> _OffImage = null;
        private readonly int[] _MouseDown = new int[2];
        /// <summary>
        /// Image coordinates of the last mouse-down while in move mode, hit-tested against detector
        /// handles on the next _ShowDraw(true).
        /// </summary>
        private int _MouseClickX;
        private int _MouseClickY;
        /// <summary>
        /// Region type names indexed by type code: 0 is "Rect" and 1 is "Circle". _ShowData uses a
        /// detector's TypeRegion directly as the index.
        /// </summary>
        private string[] _ComboString;

        /// <summary>
        /// Setup order matters: the slider, button and combo helpers must exist before the index
        /// setters run, because those setters touch page controls. The MenuClose subscription is
        /// made once here and is not part of the enable/disable pairs.
        /// </summary>
        public BrightnessDetector(MainWindow _MyWindow) : base(_MyWindow)
        {
            MyWindow = _MyWindow;
            _FrameCapture = new Mat();
            _Translate();
            _SetSlider();
            _SetDefaultBtn();
            IndexBrightnessDetector = -1;
            _SetCombo();
            IndexPoly = -1;
            _SetBtnEvents();
            _SetComboValues();
            Button _SaveB = Utility.GetBtn(MyPage.GridInvalidRegion, 0, "BtnI_");
            _SaveColor = _SaveB.Background;
            MyWindow.MenuClose += new System.EventHandler(MyWindow_MenuClose);
        }

        private void BtnGetInvalidByMouse_Click(object sender, RoutedEventArgs e)
        {
            // The same button both starts and cancels polygon capture: if a callback is already
            // set, capture is in progress and this click cancels it.
            if (MouseFunctions.GetPoly != null)
                _CancelPoly();
            else
            {
                // _GetPoly receives the finished polyline, and _ImagePoly draws the current
                // detector region under the line being traced; the button caption becomes "Get"
                // until _CancelPoly restores it.
                MouseFunctions.GetPoly = new MouseFunctions.DGetPoly(_GetPoly);
                MouseFunctions.ImagePoly = new MouseFunctions.DImagePoly(_ImagePoly);
                MouseFunctions.GetPolyLine();
                MyPage.BtnGetInvalidByMouse.Content = "Get";
            }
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
            int _Type;

            // Any combo text other than "Rect" gives type 1 (circle).
            if (MyPage.CmbType.Text == "Rect")
                _Type = 0;
            else
                _Type = 1;

            double[] _Rparameters = new double[4];
            // All four fields are parsed with the window's number format; if any one fails, the
            // method returns and the region is left as it was.
            try
            {
                _Rparameters[0] = double.Parse(MyPage.TxtPar1.Text, MyWindow.NewProvider);
                _Rparameters[1] = double.Parse(MyPage.TxtPar2.Text, MyWindow.NewProvider);
                _Rparameters[2] = double.Parse(MyPage.TxtPar3.Text, MyWindow.NewProvider);
                _Rparameters[3] = double.Parse(MyPage.TxtPar4.Text, MyWindow.NewProvider);
            }

            catch
            {
                return;
            }

            // The parsed values are written to the selected detector, then the labels are switched
            // to match the type and the overlay is redrawn.
            GetBrightnessDetectorSet[IndexBrightnessDetector].SetNewRegion(_Type, _Rparameters);

            _SetText();
            _ShowDraw(false);
        }

        private void CheckRed_Click(object sender, RoutedEventArgs e)
        {
            // The four channel boxes act as radio buttons: each click unchecks the other three and
            // stores a channel code (0 gray, 1 red, 2 green, 3 blue), the same codes _ShowData
            // reads back.
            MyPage.CheckGray.IsChecked = false;
            MyPage.CheckGreen.IsChecked = false;
            MyPage.CheckBlue.IsChecked = false;
            GetBrightnessDetectorSet[IndexBrightnessDetector].RgbChannel = 1;
        }

        private void CheckGreen_Click(object sender, RoutedEventArgs e)
        {
            MyPage.CheckGray.IsChecked = false;
            MyPage.CheckRed.IsChecked = false;
            MyPage.CheckBlue.IsChecked = false;
            GetBrightnessDetectorSet[IndexBrightnessDetector].RgbChannel = 2;
        }

        private void CheckBlue_Click(object sender, RoutedEventArgs e)
        {
            MyPage.CheckGray.IsChecked = false;
            MyPage.CheckRed.IsChecked = false;
            MyPage.CheckGreen.IsChecked = false;
            GetBrightnessDetectorSet[IndexBrightnessDetector].RgbChannel = 3;
        }

        private void CheckGray_Click(object sender, RoutedEventArgs e)
        {
            MyPage.CheckBlue.IsChecked = false;
            MyPage.CheckRed.IsChecked = false;
            MyPage.CheckGreen.IsChecked = false;
            GetBrightnessDetectorSet[IndexBrightnessDetector].RgbChannel = 0;
        }

        private void MyWindow_MenuClose(object sender, EventArgs e)
        {
            if (Activate) Activate = false;
        }

        private void BtnMove_Click(object sender, RoutedEventArgs e)
        {
            // Enters move mode for all detectors; mouse-downs are routed to _GetMouseDown and then
            // hit-tested in _ShowDraw.
            ElementManipulation.SetMoveObj(GetBrightnessDetectorSet.Count, _GetMouseDown, MyPage.BtnMove, null);
            _ShowDraw(false);
        }

        private void BtnResetData_Click(object sender, RoutedEventArgs e)
        {
            GetBrightnessDetectorSet[IndexBrightnessDetector].ResetData();
            Utility.ResetInternalData();
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            _AddBrightnessDetector();
        }

        private void MyWindow_CaptureStartStop(object sender, bool e)
        {
            // While a capture runs (e is true), the add, remove and region-editing buttons are
            // disabled and any move mode is ended; they come back when capture stops.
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

        private void _Btn1_Click(object sender, RoutedEventArgs e)
        {
            Button _B = (Button)sender;
            // Each invalid-region button stores its zero-based polygon index in Tag.
            int _Idx = int.Parse(_B.Tag.ToString());
            IndexPoly = _Idx;
        }

        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            _RemoveBrightnessDetector();
        }

        internal List<PxBrightnessDetectorSet> GetBrightnessDetectorSet
        {
            // The detector list is returned by reference, so Add, RemoveAt and the region setters
            // here change the detector settings themselves.
            get { return MyWindow.MyVisionDirector.MyBrightnessDetector.GetBrightnessDetectorSetted; }
        }

        private int IndexPoly
        {
            get { return _IndexPoly; }
            set
            {
                // -1 clears the selection: the buttons are reset through InvisibleVisible with a
                // count of -1 and the point list is emptied.
                if (value == -1)
                {
                    Utility.InvisibleVisible(MyPage.GridInvalidRegion, -1, 5, _SaveColor, "BtnI_");
                    MyPage.PointsList.Content = "";
                }
                else
                {
                    // Selecting the polygon that is already selected returns early and skips
                    // _ShowIdxPoly, so callers set -1 first when they need a forced refresh.
                    if (value == _IndexPoly) return;

                    if (_IndexPoly != -1)
                    {
                        // Only the previously selected button is restored to _SaveColor before the
                        // new one turns red, so at most one button is highlighted.
                        Button _B = Utility.GetBtn(MyPage.GridInvalidRegion, _IndexPoly, "BtnI_");
                        _B.Background = _SaveColor;
                    }
                    
                    Button _B1 = Utility.GetBtn(MyPage.GridInvalidRegion, value, "BtnI_");
                    _B1.Background = Brushes.Red;
                }
                
                _IndexPoly = value;
                _ShowIdxPoly();
            }
        }
        internal int IndexBrightnessDetector
        {
            get { return _IndexBrightnessDetector; }
            set
            {
                // -1 hides the detector settings grid, disables remove and the mouse region
                // buttons, and shows "**" as the index label.
                if (value == -1)
                {
                    MyPage.GridSetBrightnessDetector.Visibility = Visibility.Hidden;
                    MyPage.BtnRemove.IsEnabled = false;
                    MyPage.LblIdxBrightnessDetector.Content = "**";

                    MyPage.BtnRectByMouse.IsEnabled = false;
                    MyPage.BtnCircleByMouse.IsEnabled = false;
                }
                else
                {
                    // As with IndexPoly, setting the same value returns early, so _ShowData does
                    // not run again; Activate sets -1 before choosing 0 for this reason.
                    if (value == _IndexBrightnessDetector) return;

                    MyPage.GridSetBrightnessDetector.Visibility = Visibility.Visible;

                    // Remove and the mouse region buttons are enabled only while no capture is
                    // running, matching MyWindow_CaptureStartStop.
                    if (!MyWindow.CaptureIsStart)
                    {
                        MyPage.BtnRemove.IsEnabled = true;
                        MyPage.BtnRectByMouse.IsEnabled = true;
                        MyPage.BtnCircleByMouse.IsEnabled = true;
                    }
                    
                    // The label is one-based: index 0 is shown as "1".
                    MyPage.LblIdxBrightnessDetector.Content = (value + 1).ToString();
                }

                _IndexBrightnessDetector = value;
                _ShowData();
            }
        }
        internal bool Activate
        {
            get { return _Activate; }
            set
            {
                // The base class is told first. _Activate is stored only at the end, so during
                // activation the getter still returns the old value.
                base.Activate = value;

                if (!value)
                    _DisableEvents();

                else
                {
                    // Both selections are reset before the frame loop starts, so the
                    // _IndexChanged(0) call below always passes through the setter instead of
                    // returning early.
                    IndexBrightnessDetector = -1;
                    IndexPoly = -1;
                    MyWindow.StartAll(_StartBrightnessDetectorTest, MyWindow.BrightnessDetectorTab);
                    // Attaches the page handlers through _EnableEvents; the deactivate branch
                    // detaches them again. The two must stay paired, or each activation would add
                    // a second copy of every handler.
                    _SetParamatersValues();
                    MyWindow.AllFilters = true;
                    if (MyWindow.MyVisionDirector.MyBrightnessDetector.BrightnessDetectorNumber > 0)
                    {
                        _ComboCount.SelectedIndex = 0;
                        _IndexChanged(0);
                    }
                    _ShowDraw(false);
                    // Lets ElementManipulation call back into this tab to redraw overlays and
                    // refresh fields after it moves an object.
                    ElementManipulation.Redraw = Redraw;
                    MyWindow.DisableAllRegion();
                }              
                _Activate = value;
            }
        }

        private BrightnessDetectorPage MyPage
        {
            get { return MyWindow.MyBrightnessDetectorPage; }
        }

        private void _Exit()
        {
            Activate = false;
        }

        private void _Default()
        {
            SetDefaultBrightnessDetector();
        }

        private void _SetDefaultBtn()
        {
            _BtnDef = new StandardButtons(MyWindow, MyPage.BtnDefGrid,
                new StandardButtons.ButtonExtiD(_Exit),
                new StandardButtons.ButtonDefaultD(_Default));
        }

        private void _SetSlider()
        {
            _SliderThMin = new SliderSetting(MyWindow, null, MyPage.GridThMin, null, "Th Min", 0, 100, 1, 0);
            _SliderThMax = new SliderSetting(MyWindow, null, MyPage.GridThMax, null, "Th Max", 0, 100, 1, 0);
        }

        private void _ImagePoly(Image<Bgr, byte> _Image)
        {
            // Draws the selected detector's region on the image shown under the polygon being
            // traced.
            PxBrightnessDetectorSet _FilRg = MyWindow.MyVisionDirector.MyBrightnessDetector.ReadBrightnessDetectorSetting(IndexBrightnessDetector);
            DetectorDraw.DrawBrightnessRegion(_Image, _FilRg,
                MyWindow.CaptureIsStart || !Utility.MultiFrame);
        }

        private void _GetPoly(bool _Cancel)
        {
            // A polygon needs more than two segments, no cancel, and a selected polygon slot. For
            // example, 3 segments give 4 points, the last one a copy of the first, which closes
            // the shape.
            if (MouseFunctions.PolyLineList.Count > 2 && _Cancel == false && IndexPoly != -1)
            {
                Point[] _P = new Point[MouseFunctions.PolyLineList.Count + 1];
                for (int _J = 0; _J < MouseFunctions.PolyLineList.Count; _J++)
                    _P[_J] = MouseFunctions.PolyLineList[_J].P1;
                _P[MouseFunctions.PolyLineList.Count] = MouseFunctions.PolyLineList[0].P1;
                // The selected polygon's points are cleared and then replaced by the new set.
                GetBrightnessDetectorSet[IndexBrightnessDetector].Poly[IndexPoly].Clear();
                GetBrightnessDetectorSet[IndexBrightnessDetector].Poly[IndexPoly].Push(_P);
                _ShowIdxPoly();
            }
            // Runs whether or not the polygon was accepted, so mouse capture always ends and the
            // button caption is restored.
            _CancelPoly();
        }

        private void _CancelPoly()
        {
            // Turns mouse capture off and clears both callbacks; BtnGetInvalidByMouse_Click reads
            // GetPoly being null as "not capturing".
            MouseFunctions.DisableFunction();
            MouseFunctions.PolyLineList.Clear();
            MouseFunctions.GetPoly = null;
            MouseFunctions.ImagePoly = null;
            MyPage.BtnGetInvalidByMouse.Content = "By Mouse";
            _ShowDraw(false);
        }

        private void _GetCircleByMouse()
        {
            // Any move mode is ended before a region is picked with the mouse, so the two modes
            // are never active together.
            ElementManipulation.NoMoveObj(MyPage.BtnMove);
            Utility.GetByMouse(MyPage.BtnCircleByMouse, _GetCircle, 4);
        }

        private void _GetRectByMouse()
        {
            ElementManipulation.NoMoveObj(MyPage.BtnMove);
            Utility.GetByMouse(MyPage.BtnRectByMouse, _GetRect, 2);
        }

        private bool _GetCircle(int _X, int _Y, int _X1, int _Y1)
        {
            // The second pair comes in as an offset and is turned into an absolute point. The
            // radius is the rounded distance: X=100, Y=50, X1=30, Y1=40 gives an edge at (130,90),
            // offsets 30 and 40, and radius 50. Parameter 3 stays 0 for a circle.
            _X1 = _X + _X1;
            _Y1 = _Y + _Y1;
            MyPage.BtnCircleByMouse.Content = "Circle";
            double[] _Rparameters = new double[4];
            _Rparameters[0] = _X;
            _Rparameters[1] = _Y;
            double _Lx = _X1 - _X;
            double _Ly = _Y1 - _Y;
            double _Distance = Convert.ToInt32(Math.Sqrt(_Lx * _Lx + _Ly * _Ly));
            _Rparameters[2] = _Distance;
            GetBrightnessDetectorSet[IndexBrightnessDetector].SetNewRegion(1, _Rparameters);
            _ShowDraw(false);
            _ShowData();
            // Returns false after the region is stored and the caption is reset.
            return false;
        }

        private bool _GetRect(int _X, int _Y, int _X1, int _Y1)
        {
            MyPage.BtnRectByMouse.Content = "Rect";
            double[] _Rparameters = new double[4];
            // Unlike the circle case, both coordinate pairs are passed on exactly as received,
            // with type 0.
            _Rparameters[0] = _X;
            _Rparameters[1] = _Y;
            _Rparameters[2] = _X1;
            _Rparameters[3] = _Y1;
            GetBrightnessDetectorSet[IndexBrightnessDetector].SetNewRegion(0, _Rparameters);
            _ShowDraw(false);
            _ShowData();
            return false;
        }

        private void _ShowIdxPoly()
        {
            // Needs both a detector and a polygon selected; otherwise the point label is left
            // unchanged.
            if (IndexPoly == -1 || IndexBrightnessDetector == -1) return;
            Point[] _P = GetBrightnessDetectorSet[IndexBrightnessDetector].Poly[IndexPoly].ToArray();
            string _Points = "";
            string _Comma = "";
            // Every coordinate is joined by a single comma with no separator between pairs: points
            // (10,20) and (30,40) appear as "10,20,30,40".
            for (int _J = 0; _J < _P.Length; _J++)
            {
                _Points += _Comma + _P[_J].X.ToString() + "," + _P[_J].Y.ToString();
                _Comma = ",";
            }
            MyPage.PointsList.Content = _Points;
        }

        private void _SetText()
        {
            // Rect parameters are labelled X, Y, W, H. Any other type is labelled Cx, Cy, R, and
            // the fourth field is marked unused with "**".
            if (GetBrightnessDetectorSet[IndexBrightnessDetector].TypeRegion == PxDetectorSet.PxTypeRoiRegion.Rect)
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

        private void _SetComboValues()
        {
            _ComboString = new string[2];
            _ComboString[0] = "Rect";
            _ComboString[1] = "Circle";
            for (int _J = 0; _J < _ComboString.Length; _J++)
                MyPage.CmbType.Items.Add(_ComboString[_J]);
        }

        internal void Redraw()
        {
            _ShowDraw(false);
            _ShowData();
        }

        private void _GetMouseDown(Point _P)
        {
            // Converts the mouse point to image coordinates, then starts a redraw that hit-tests
            // that click.
            MouseFunctions.ConvertPoint(_P, out int _X, out int _Y);
            _GetClickIdx(_X, _Y);
        }

        private void _GetClickIdx(int _X, int _Y)
        {
            _MouseClickX = _X;
            _MouseClickY = _Y;
            _ShowDraw(true);
        }

        private void _AddBrightnessDetector()
        {
            // Detectors cannot be added while capture runs. The new detector goes at the end of
            // the list and the combo then selects it: with 2 detectors, adding one makes the count
            // 3 and selects index 2, shown as "3".
            if (MyWindow.CaptureIsStart) return;

            PxBrightnessDetectorSet _FilRg = new PxBrightnessDetectorSet();
            MyWindow.MyVisionDirector.MyBrightnessDetector.GetBrightnessDetectorSetted.Add(_FilRg);
            _ShowDraw(false);
            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyBrightnessDetector.BrightnessDetectorNumber);
            _ComboCount.SelectedIndex = MyWindow.MyVisionDirector.MyBrightnessDetector.BrightnessDetectorNumber - 1;
        }

        private void _RemoveBrightnessDetector()
        {
            if (IndexBrightnessDetector == -1) return;
            // The prompt shows the one-based index.
            string _M = "Remove the BrightnessDetector [" + (IndexBrightnessDetector + 1).ToString() + "] ?";

            MessageBoxResult result = MessageBox.Show(_M, "SYLELIX", MessageBoxButton.YesNo,
                MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxOptions.ServiceNotification);
            if (result == MessageBoxResult.Yes)
            {
                // After removal the selection is cleared, the combo is rebuilt for the new count,
                // and the first detector is selected if any remain.
                GetBrightnessDetectorSet.RemoveAt(IndexBrightnessDetector);
                IndexBrightnessDetector = -1;
                _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyBrightnessDetector.BrightnessDetectorNumber);
                if (MyWindow.MyVisionDirector.MyBrightnessDetector.BrightnessDetectorNumber > 0)
                    _ComboCount.SelectedIndex = 0;
                _ShowDraw(false);
            }
        }

        private void _ShowData()
        {
            // Loads every control from the selected detector's stored settings; nothing happens
            // when no detector is selected.
            if (IndexBrightnessDetector == -1) return;
            PxBrightnessDetectorSet _FilRg = MyWindow.MyVisionDirector.MyBrightnessDetector.ReadBrightnessDetectorSetting(IndexBrightnessDetector);

            MyPage.CmbType.Text = _ComboString[_FilRg.TypeRegion];
            MyPage.TxtPar1.Text = _FilRg.RegionPar[0].ToString(MyWindow.NewProvider);
            MyPage.TxtPar2.Text = _FilRg.RegionPar[1].ToString(MyWindow.NewProvider);
            MyPage.TxtPar3.Text = _FilRg.RegionPar[2].ToString(MyWindow.NewProvider);
            MyPage.TxtPar4.Text = _FilRg.RegionPar[3].ToString(MyWindow.NewProvider);

            // All channel boxes are cleared first. A channel code outside 0 to 3 leaves them all
            // unchecked.
            MyPage.CheckGray.IsChecked = false;
            MyPage.CheckRed.IsChecked = false;
            MyPage.CheckBlue.IsChecked = false;
            MyPage.CheckGreen.IsChecked = false;

            // Forcing -1 first means that setting IndexPoly to 0 below always refreshes the
            // highlight and the point list, even if 0 was already selected for another detector.
            IndexPoly = -1;
            Utility.InvisibleVisible(MyPage.GridInvalidRegion, _FilRg.Poly.Count, 5, _SaveColor, "BtnI_");
            if (_FilRg.Poly.Count > 0) IndexPoly = 0;
            else IndexPoly = -1;

            switch (_FilRg.RgbChannel)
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

            // The sliders are bound to the selected detector's ThMin and ThMax by property name,
            // starting from their current values.
            _SliderThMin.SetTarget(GetBrightnessDetectorSet[IndexBrightnessDetector], "ThMin", GetBrightnessDetectorSet[IndexBrightnessDetector].ThMin);
            _SliderThMax.SetTarget(GetBrightnessDetectorSet[IndexBrightnessDetector], "ThMax", GetBrightnessDetectorSet[IndexBrightnessDetector].ThMax);

            _SetText();
        }

        private void _ShowDraw(bool _IsGetClick)
        {
            // With no detectors there is nothing to draw, so the shown image is left as it is.
            if (MyWindow.MyVisionDirector.MyBrightnessDetector.BrightnessDetectorNumber == 0) return;

            Image<Bgr, byte> _Image;

            // Uses the live image while capturing or in single-frame mode. Otherwise it draws on a
            // clone of _OffImage, so the stored frame stays free of overlays and can be redrawn
            // many times.
            if (MyWindow.CaptureIsStart || !Utility.MultiFrame) _Image = (Image<Bgr, Byte>)MyWindow.PxVisionImage.Image;
            else
            {
                if (_OffImage != null) _Image = _OffImage.Clone();
                else return;
            }

            if (_Image == null) return;

            for (int _J = 0; _J < MyWindow.MyVisionDirector.MyBrightnessDetector.BrightnessDetectorNumber; _J++)
            {
                PxBrightnessDetectorSet _FilRg = MyWindow.MyVisionDirector.MyBrightnessDetector.ReadBrightnessDetectorSetting(_J);

                DetectorDraw.DrawBrightnessDetector(_Image, _FilRg, _J,
                    MyWindow.CaptureIsStart || !Utility.MultiFrame,
                    ElementManipulation.MoveObject);

                // Only the first detector whose handle matches the click (with 15 passed as
                // tolerance) takes it; later detectors in the loop are not tested.
                if (_IsGetClick)
                {
                    if (ElementManipulation.GetHandleClick(_MouseClickX, _MouseClickY, _J, 15))
                        _IsGetClick = false;
                }

                if (MyWindow.CaptureIsStart || !Utility.MultiFrame)
                {
                    // Statistics are shown only for the selected detector and only for live
                    // images. They are copied into locals first, so the UI update queued at
                    // Background priority shows the values from this pass.
                    if (_J == IndexBrightnessDetector)
                    {
                        int _AcqOk = _FilRg.TotalAcqOk;
                        int _AcqErr = _FilRg.TotalAcqErr;
                        int _Brightness = _FilRg.GetBrightness;
                        int _Pixel = _FilRg.PixelDetected.Count;
                        Utility.GetTimes(_AcqOk, out string _Time, out string _FpsS);
                        MyPage.LblBrightnessValue.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MyPage.LblBrightnessValue.Content = _Brightness.ToString();
                            MyPage.LblTotalValue.Content = _Pixel.ToString(); ;
                            MyPage.LblAcqOk.Content = _AcqOk.ToString() + "    " + _Time + " " + _FpsS;
                            MyPage.LblAcqErr.Content = _AcqErr.ToString();
                        }), DispatcherPriority.Background);
                    }
                }
            }

            // The image with overlays is put back as the displayed image.
            MyWindow.PxVisionImage.Image = _Image;
        }

        private void _SetCombo()
        {
            _ComboCount = new ComboCount(MyWindow, MyPage.GridCombo, "Detector Index Selected",
                new ComboCount.IndexChangedD(_IndexChanged));

            // The combo starts with one entry per detector that already exists; _IndexChanged
            // feeds its selection into IndexBrightnessDetector.
            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyBrightnessDetector.BrightnessDetectorNumber);
        }

        private void _IndexChanged(int _Index)
        {
            IndexBrightnessDetector = _Index;
        }

        private void _SetBtnEvents()
        {
            // Five buttons are wired, matching the limit of five polygons in _AddInvalidRegion.
            for (int _J = 0; _J < 5; _J++)
            {
                Button _B = Utility.GetBtn(MyPage.GridInvalidRegion, _J, "BtnI_");
                _B.Click += new RoutedEventHandler(_Btn1_Click);
            }
        }

        internal void SetDefaultBrightnessDetector()
        {
            // Handlers are detached while the defaults are applied and the parameter values
            // rewritten, then attached again.
            _DisableEvents();
            MyWindow.MyVisionDirector.MyPxCore.MyPxBrightnessDetector.SetDefault();
            _SetBrightnessDetectorParametersValues();
            _EnableEvents();
        }

        private void _StartBrightnessDetectorTest()
        {
            Utility.StartTest(_GetFrames);
        }

        private void _GetFrames()
        {
            try
            {
                PxBrightnessDetectorSet[] _PxBrightnessDetector;
                Image<Bgr, byte> _ImageOut;
                PxVisionError _R;
                // In multi-frame mode the window's current capture is processed; otherwise null is
                // passed and GetBrightnessDetector is left to get its own input.
                if (Utility.MultiFrame)
                {
                    _FrameCapture = MyWindow.FrameCapture;
                    _R = GetDataBrightnessDetector(_FrameCapture, out _PxBrightnessDetector, out _ImageOut);
                }
                else
                    _R = GetDataBrightnessDetector(null, out _PxBrightnessDetector, out _ImageOut);
                // The frame is kept for offline redraws before the error check, so a frame that
                // returns an error still replaces _OffImage. Any exception ends the call without
                // showing anything.
                _OffImage = _ImageOut.Clone();
                if (_R != PxVisionError.VisionNoError) return;
                MyWindow.PutImageInVision(_ImageOut);
                _ShowDraw(false);
            }

            catch { }
        }

        private PxVisionError GetDataBrightnessDetector(Mat InputImage, out PxBrightnessDetectorSet[] BrightnessDetector,
            out Image<Bgr, byte> ImageOut)
        {
            // Runs detection on the input, converts the result Mat to a BGR image, and also stores
            // a clone as the window's saved output image.
            PxVisionError _R = MyWindow.MyVisionDirector.MyBrightnessDetector.GetBrightnessDetector(InputImage, out BrightnessDetector, out Mat ImageM);
            ImageOut = ImageM.ToImage<Bgr, byte>();
            MyWindow.SaveOriginalImageOut = ImageOut.Clone();
            return _R;
        }

        private void _SetParamatersValues()
        {
            // Parameter values are written before the handlers are attached.
            _SetBrightnessDetectorParametersValues();
            _EnableEvents();
        }

        private void _SetBrightnessDetectorParametersValues()
        {
            MyWindow.SetFilterPar();
        }

        private void _DisableEvents()
        {
            MyWindow.DisableEvents();
            // Each handler attached in _EnableEvents is detached here with a matching delegate,
            // including both capture events.
            MyPage.BtnRemove.Click -= new RoutedEventHandler(BtnRemove_Click);
            MyPage.BtnAdd.Click -= new RoutedEventHandler(BtnAdd_Click);
            MyPage.CheckGray.Click -= new RoutedEventHandler(CheckGray_Click);
            MyPage.CheckBlue.Click -= new RoutedEventHandler(CheckBlue_Click);
            MyPage.CheckGreen.Click -= new RoutedEventHandler(CheckGreen_Click);
            MyPage.CheckRed.Click -= new RoutedEventHandler(CheckRed_Click);
            MyPage.BtnResetData.Click -= new RoutedEventHandler(BtnResetData_Click);
            MyPage.BtnMove.Click -= new RoutedEventHandler(BtnMove_Click);
            MyPage.BtnSetRegion.Click -= new RoutedEventHandler(BtnSetRegion_Click);
            MyPage.BtnRemoveInvalid.Click -= new RoutedEventHandler(BtnRemoveInvalid_Click);
            MyPage.BtnAddInvalid.Click -= new RoutedEventHandler(BtnAddInvalid_Click);
            MyPage.BtnRectByMouse.Click -= new RoutedEventHandler(BtnRectByMouse_Click);
            MyPage.BtnCircleByMouse.Click -= new RoutedEventHandler(BtnCircleByMouse_Click);
            MyPage.BtnGetInvalidByMouse.Click -= new RoutedEventHandler(BtnGetInvalidByMouse_Click);
            MyWindow.CaptureIsFinished -= new EventHandler<bool>(MyWindow_CaptureIsFinished);
            MyWindow.CaptureStartStop -= new EventHandler<bool>(MyWindow_CaptureStartStop);
        }

        private void _EnableEvents()
        {
            MyWindow.EnableEvents();
            MyPage.BtnRemove.Click += new RoutedEventHandler(BtnRemove_Click);
            MyPage.BtnAdd.Click += new RoutedEventHandler(BtnAdd_Click);
            MyPage.CheckGray.Click += new RoutedEventHandler(CheckGray_Click);
            MyPage.CheckBlue.Click += new RoutedEventHandler(CheckBlue_Click);
            MyPage.CheckGreen.Click += new RoutedEventHandler(CheckGreen_Click);
            MyPage.CheckRed.Click += new RoutedEventHandler(CheckRed_Click);
            MyPage.BtnResetData.Click += new RoutedEventHandler(BtnResetData_Click);
            MyPage.BtnMove.Click += new RoutedEventHandler(BtnMove_Click);
            MyPage.BtnSetRegion.Click += new RoutedEventHandler(BtnSetRegion_Click);
            MyPage.BtnRemoveInvalid.Click += new RoutedEventHandler(BtnRemoveInvalid_Click);
            MyPage.BtnRectByMouse.Click += new RoutedEventHandler(BtnRectByMouse_Click);
            MyPage.BtnCircleByMouse.Click += new RoutedEventHandler(BtnCircleByMouse_Click);
            MyPage.BtnAddInvalid.Click += new RoutedEventHandler(BtnAddInvalid_Click);
            MyPage.BtnGetInvalidByMouse.Click += new RoutedEventHandler(BtnGetInvalidByMouse_Click);
            MyWindow.CaptureIsFinished += new EventHandler<bool>(MyWindow_CaptureIsFinished);
            MyWindow.CaptureStartStop += new EventHandler<bool>(MyWindow_CaptureStartStop);
        }

        private void _AddInvalidRegion()
        {
            // A detector holds at most five invalid polygons, one per button; once the count
            // reaches 5 the click is ignored.
            if (GetBrightnessDetectorSet[IndexBrightnessDetector].Poly.Count == 5) return;

            GetBrightnessDetectorSet[IndexBrightnessDetector].AddInvalidRegion();

            // The selection is forced to -1 and then back to polygon 0 so the highlight and point
            // list are refreshed, before the number of visible buttons is updated to the new
            // count.
            IndexPoly = -1;

            if (GetBrightnessDetectorSet[IndexBrightnessDetector].Poly.Count > 0) IndexPoly = 0;

            Utility.InvisibleVisible(MyPage.GridInvalidRegion, GetBrightnessDetectorSet[IndexBrightnessDetector].Poly.Count, 5, _SaveColor, "BtnI_");
            _ShowDraw(false);
        }

        private void _RemoveInvalidRegion()
        {
            // Needs both a detector and a polygon selected; the prompt shows the polygon's
            // one-based index.
            if (IndexPoly == -1 || IndexBrightnessDetector == -1) return;

            string _M = "Remove the Invalid Region [" + (IndexPoly + 1).ToString() + "] ?";

            MessageBoxResult result = MessageBox.Show(_M, "SYLELIX", MessageBoxButton.YesNo,
                MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxOptions.ServiceNotification);

            if (result == MessageBoxResult.Yes)
            {
                GetBrightnessDetectorSet[IndexBrightnessDetector].Poly.RemoveAt(IndexPoly);
                // After a removal the first remaining polygon is selected, or nothing if none are
                // left, and the visible buttons are reduced to the new count.
                IndexPoly = -1;
                if (GetBrightnessDetectorSet[IndexBrightnessDetector].Poly.Count > 0) IndexPoly = 0;
                Utility.InvisibleVisible(MyPage.GridInvalidRegion, GetBrightnessDetectorSet[IndexBrightnessDetector].Poly.Count, 5, _SaveColor, "BtnI_");
                _ShowDraw(false);
            }
        }

        private void _Translate()
        {
        }
    }
}
