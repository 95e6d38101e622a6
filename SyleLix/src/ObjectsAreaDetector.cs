/*
 * Drives the tab where the user sets up and tests a list of object-area detector settings held by
 * MyWindow.MyVisionDirector.MyObjectsAreaDetector. The shared state is IndexObjectsAreaDetector:
 * -1 means nothing is selected and the settings grid is hidden. Otherwise region, border, sliders
 * and area-type checkboxes read from and write to the entry at that index. Turning Activate on
 * resets the selection, starts the test loop with _GetFrames, hooks all UI events and picks the
 * first detector if there is one; turning it off unhooks them. Each processed frame goes through
 * _GetFrames into _ImageOut, then _ShowDraw overlays the selected detector and posts its results
 * to the page labels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Emgu.CV;
using Emgu.CV.Structure;
using ImageDraw;
using NorreVo;
using Rectangle = System.Drawing.Rectangle;
using static ImageDraw.DetectorDraw;
using static SyleLix.Utility;
using static NorreVo.PxCore;
using static System.Windows.Visibility;

namespace SyleLix
{
    public class ObjectsAreaDetector : BaseTab
    {
        /// <summary>
        /// Created in _SetSlider and bound by property name to the selected entry in ShowData, so
        /// moving a slider edits that entry's matching value.
        /// </summary>
        private SliderSetting _SliderMinArea;
        private SliderSetting _SliderMaxArea;
        private SliderSetting _SliderRectWidth;
        private SliderSetting _SliderRectHeight;
        private SliderSetting _SliderRectWTolerance;
        private SliderSetting _SliderRectHTolerance;
        private SliderSetting _SliderCircleDiamater;
        private SliderSetting _SliderDiamaterTolerance;
        private ComboCount _ComboCount;
        private readonly MainWindow MyWindow;
        private StandardButtons _BtnDef;
        /// <summary>
        /// Passed to DrawObjectsAreaDetector on each redraw; set only by the CheckShowContour and
        /// CheckShowRect handlers.
        /// </summary>
        private bool _ShowContour = false;
        private bool _ShowMinAreaRect = false;
        /// <summary>
        /// In multi-frame mode this holds the frame last taken from MyWindow.FrameCapture before it
        /// is handed to the detector.
        /// </summary>
        private Mat _FrameCapture;
        private ObjectsRegion _Region;
        private ObjectsBorder _Border;
        /// <summary>
        /// Backing field for Activate, written only after the setter has finished its setup or
        /// teardown.
        /// </summary>
        private bool _Activate;
        /// <summary>
        /// Starts at 0, but the constructor sets the property to -1, and that branch runs without
        /// the equality check.
        /// </summary>
        private int _IndexObjectsAreaDetector = 0;
        /// <summary>
        /// When true, _ShowDraw scales centre, size and area by the camera's ConversionFactorMM and
        /// rounds to 3 decimals instead of whole pixels.
        /// </summary>
        internal bool PixelMM { get; set; }

        #region Construktor 

        /// <summary>
        /// The order matters: _Region must exist before IndexObjectsAreaDetector = -1, because that
        /// setter calls _EnableDisableButtons. The sliders can be built afterwards only because
        /// ShowData returns at once when the index is -1. MenuClose is subscribed once here and is
        /// not removed by _DisableEvents.
        /// </summary>
        public ObjectsAreaDetector(MainWindow _MyWindow) : base(_MyWindow)
        {
            MyWindow = _MyWindow;
            _FrameCapture = new Mat();
            _Translate();
            _SetObjectsRegion();
            _SetObjectsBorder();
            IndexObjectsAreaDetector = -1;
            _SetCombo();
            _SetSlider();
            _SetDefaultBtn();

            MyWindow.MenuClose += MyWindow_MenuClose;
        }

        private void CheckShowContour_Unchecked(object sender, RoutedEventArgs e)
        {
            _ShowContour = false;
        }

        private void CheckShowContour_Checked(object sender, RoutedEventArgs e)
        {
            _ShowContour = true;
        }

        /// <summary>
        /// Installed as _Region.GetRegionByMouse; the rectangle drawn with the mouse ends up in
        /// _GetRegionRect.
        /// </summary>
        private void RectRegionByMouse(Button _Btn)
        {
            GetByMouse(_Btn, _GetRegionRect, 2);
        }

        private void CheckShowRect_Unchecked(object sender, RoutedEventArgs e)
        {
            _ShowMinAreaRect = false;
        }

        private void CheckShowRect_Checked(object sender, RoutedEventArgs e)
        {
            _ShowMinAreaRect = true;
        }

        private void BtnSetRegion_Click(object sender, RoutedEventArgs e)
        {
            _SetRegion();
        }

        

        /// <summary>
        /// Adapter so _Region can call back through a parameterless delegate; it is wired as both
        /// SetButtonRegion and DisableButtonRegion in _EnableEvents.
        /// </summary>
        private void SetButtonRegion()
        {
            _SetRegion();
        }

        private void SetButtonBorder()
        {
            _SetBorder();
        }
        #endregion

        #region ********** Properities

        /// <summary>
        /// The live list of detector settings; Add, RemoveAt and property writes through it change
        /// the detector configuration directly, while ObjectsAreaDetectorNumber serves as its count
        /// elsewhere.
        /// </summary>
        internal List<PxObjectsAreaDetectorSet> GetObjectsAreaDetectorSet =>
            MyWindow.MyVisionDirector.MyObjectsAreaDetector.GetObjectsAreaDetectorSetted;

        internal int IndexObjectsAreaDetector
        {
            get => _IndexObjectsAreaDetector;
            set
            {
                // Deselecting always runs, even when already -1: the grid is hidden, the label
                // shows "**" and the editing buttons are disabled.
                if (value == -1)
                {
                    MyPage.GridSetObjectsAreaDetector.Visibility = Hidden;
                    MyPage.LblIdxObjectsAreaDetector.Content = "**";
                    _EnableDisableButtons(false);
                }
                else
                {
                    // Reselecting the current index returns before ShowData, so the controls are
                    // not reloaded. Buttons are re-enabled only while no capture is running.
                    if (value == _IndexObjectsAreaDetector) return;
                    MyPage.GridSetObjectsAreaDetector.Visibility = Visible;
                    if (!MyWindow.CaptureIsStart)
                        _EnableDisableButtons(true);
                    // The label is 1-based: index 0 shows "1".
                    MyPage.LblIdxObjectsAreaDetector.Content = (value + 1).ToString();
                }
                _IndexObjectsAreaDetector = value;
                ShowData();
            }
        }
        #endregion

        #region ********** Wh By Mouse
        /// <summary>
        /// The three area checkboxes behave like radio buttons. The clicked one is forced back on,
        /// so clicking it again cannot uncheck it. The other two are cleared and AreaType changed
        /// only when the type actually differs.
        /// </summary>
        private void CheckCircleArea_Click(object sender, RoutedEventArgs e)
        {
            MyPage.CheckCircleArea.IsChecked = true;
            if (GetObjectsAreaDetectorSet[IndexObjectsAreaDetector].AreaType ==
                PxObiectsSet.TypeArea.Circle) return;
            MyPage.CheckFreeArea.IsChecked = false;
            MyPage.CheckRectArea.IsChecked = false;
            GetObjectsAreaDetectorSet[IndexObjectsAreaDetector].AreaType = PxObiectsSet.TypeArea.Circle;
        }

        private void CheckFreeArea_Click(object sender, RoutedEventArgs e)
        {
            MyPage.CheckFreeArea.IsChecked = true;
            if (GetObjectsAreaDetectorSet[IndexObjectsAreaDetector].AreaType ==
                PxObiectsSet.TypeArea.Free) return;
            MyPage.CheckRectArea.IsChecked = false;
            MyPage.CheckCircleArea.IsChecked = false;
            GetObjectsAreaDetectorSet[IndexObjectsAreaDetector].AreaType = PxObiectsSet.TypeArea.Free;
        }

        private void CheckRectArea_Click(object sender, RoutedEventArgs e)
        {
            MyPage.CheckRectArea.IsChecked = true;
            if (GetObjectsAreaDetectorSet[IndexObjectsAreaDetector].AreaType ==
                PxObiectsSet.TypeArea.Rectangle) return;
            MyPage.CheckFreeArea.IsChecked = false;
            MyPage.CheckCircleArea.IsChecked = false;
            GetObjectsAreaDetectorSet[IndexObjectsAreaDetector].AreaType = PxObiectsSet.TypeArea.Rectangle;
        }

        /// <summary>
        /// Starts a mouse pick whose width and height arrive in _GetWHRect.
        /// </summary>
        private void BtnRectWHByMouse_Click(object sender, RoutedEventArgs e)
        {
            GetByMouse(MyPage.BtnRectWHByMouse, _GetWHRect, 2);
        }

        private void BtnCircleRadiusByMouse_Click(object sender, RoutedEventArgs e)
        {
            GetByMouse(MyPage.BtnCircleRadiusByMouse, _GetRadiusCircle, 4);
        }

        #endregion

        /// <summary>
        /// Deactivates only if active, so _DisableEvents is not run on a tab that is already off.
        /// </summary>
        private void MyWindow_MenuClose(object sender, EventArgs e)
        {
            if (Activate)
                Activate = false;
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            _AddObjectsAreaDetector();
        }

        /// <summary>
        /// e is true while capture is running, so editing buttons are disabled during capture and
        /// re-enabled when it stops.
        /// </summary>
        private void MyWindow_CaptureStartStop(object sender, bool e)
        {
            _EnableDisableButtons(!e);
        }

        

        /// <summary>
        /// Redraws the overlay after each finished capture.
        /// </summary>
        private void MyWindow_CaptureIsFinished(object sender, bool e)
        {
            _ShowDraw();
        }
        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            _RemoveObjectsAreaDetector();
        }

        /// <summary>
        /// Clears the selected entry's accumulated data, then the base class's own data.
        /// </summary>
        private void BtnResetData_Click(object sender, RoutedEventArgs e)
        {
            GetObjectsAreaDetectorSet[IndexObjectsAreaDetector].ResetData();
            ResetInternalData();
        }

        /// <summary>
        /// Only the picked width and height are used; X and Y are ignored. ShowData then pushes the
        /// new values into the width and height sliders, and the button label is restored.
        /// </summary>
        private bool _GetWHRect(int _X, int _Y, int _W, int _H)
        {
            GetObjectsAreaDetectorSet[IndexObjectsAreaDetector].RectWidthDetected = _W;
            GetObjectsAreaDetectorSet[IndexObjectsAreaDetector].RectHeightDetected = _H;
            ShowData();
            MyPage.BtnRectWHByMouse.Content = "Rect";
            return true;
        }

        /// <summary>
        /// The value from GetSquareLen is doubled to give the diameter: a result of 25 stores a
        /// CircleDiameterDetected of 50.
        /// </summary>
        private bool _GetRadiusCircle(int _X, int _Y, int _W, int _H)
        {
            var dSq = MouseFunctions.GetSquareLen(_W, _H);
            GetObjectsAreaDetectorSet[IndexObjectsAreaDetector].CircleDiameterDetected = dSq * 2;
            ShowData();
            MyPage.BtnCircleRadiusByMouse.Content = "Circle";
            return true;
        }

        /// <summary>
        /// Region buttons, add/remove and both mouse-pick buttons share one enabled state.
        /// </summary>
        private void _EnableDisableButtons(bool _Value)
        {
            _Region.EnableDisableButtons(_Value);
            MyPage.BtnAdd.IsEnabled = _Value;
            MyPage.BtnRemove.IsEnabled = _Value;
            MyPage.BtnRectWHByMouse.IsEnabled = _Value;
            MyPage.BtnCircleRadiusByMouse.IsEnabled = _Value;
        }

        #region *********  Activate 

        /// <summary>
        /// Hides the base member but forwards the value to base.Activate first, so base behaviour
        /// runs before this tab's setup or teardown.
        /// </summary>
        internal bool Activate
        {
            get => _Activate;
            set
            {
                base.Activate = value;
                if (!value)
                    _DisableEvents();
                else
                {
                    // Resetting to -1 first hides the grid, and it makes the later selection of 0
                    // differ from the stored index so that it is not skipped.
                    IndexObjectsAreaDetector = -1;
                    // Registers _StartObjectsAreaDetectorTest with the window for this tab.
                    MyWindow.StartAll(_StartObjectsAreaDetectorTest, MyWindow.ObjectsAreaDetectorTab);
                    _SetParamatersValues();
                    MyWindow.AllFilters = (true);
                    // With at least one detector, the first is selected both in the combo and
                    // directly through _IndexChanged, so IndexObjectsAreaDetector becomes 0
                    // whether or not the combo raises its callback.
                    if (MyWindow.MyVisionDirector.MyObjectsAreaDetector.ObjectsAreaDetectorNumber > 0)
                    {
                        _ComboCount.SelectedIndex = 0;
                        _IndexChanged(0);
                    }

                    _ShowDraw();
                    // Hooks Redraw and SetBorder into shared helpers so they can refresh this
                    // tab's overlay and apply a border while it is active.
                    ElementManipulation.Redraw = Redraw;
                    MyWindow.DisableAllRegion();
                    MyWindow.SetBorder = SetBorder;
                }
                _Activate = value;
            }
        }
        #endregion

        #region ********** Pages

        private ObjectsAreaDetectorPage MyPage => MyWindow.MyObjectsAreaDetectorPage;

        #endregion

        #region ********** Events 

        /// <summary>
        /// Refreshes both the overlay and the controls from the current settings.
        /// </summary>
        internal void Redraw()
        {
            _ShowDraw();
            ShowData();
        }

        /// <summary>
        /// Takes a border from the window's border manager and stores it on ObjectsAreaDetectorCs,
        /// not on the selected list entry. It returns false and changes nothing when PutBorder
        /// yields none.
        /// </summary>
        internal bool SetBorder()
        {
            if (!MyWindow.MyBorderManager.PutBorder(out var _Border)) return false;
            MyWindow.MyVisionDirector.MyObjectsAreaDetector.ObjectsAreaDetectorCs.Border =(_Border);
            return true;
        }

        #endregion

        #region ********** Buttons Standard

        private void _Exit()
        {
            Activate = false;
        }

        /// <summary>
        /// Restores the detector's default parameters; wired to the default button of _BtnDef.
        /// </summary>
        private void _Default()
        {
            SetDefaultObjectsAreaDetector();
        }

        private void _SetDefaultBtn()
        {
            _BtnDef = new StandardButtons(MyWindow, MyPage.BtnDefGrid, _Exit, _Default);
        }

        #endregion

        #region ********** Sets

        private void _SetObjectsRegion()
        {
            _Region = new ObjectsRegion(MyWindow, MyPage.GridRegion);
        }

        private void _SetObjectsBorder()
        {
            _Border = new ObjectsBorder(MyWindow,MyPage.GridBorder);
        }

        private void _SetSlider()
        {
            // Ranges: areas 0–300000 and 0–5000000, rectangle sides 0–5000, diameter 0–2500,
            // tolerances 0–100 percent.
            _SliderMinArea = new SliderSetting(MyWindow, null, MyPage.GridMinArea,null, "Min Area",
                0, 300000, 1, 0);
            _SliderMaxArea = new SliderSetting(MyWindow,null, MyPage.GridMaxArea, null, "Max Area",
                0, 5000000, 1, 0);
            _SliderRectWidth = new SliderSetting(MyWindow, null,MyPage.GridRectangleWidth, null, "Width",
                0, 5000, 1, 0);
            _SliderRectHeight = new SliderSetting(MyWindow,null, MyPage.GridRectangleHeigth,null, "Height",
                0, 5000, 1, 0);
            _SliderRectWTolerance = new SliderSetting(MyWindow, null,MyPage.GridRectWTolerance, null," W %",
                0, 100, 1, 0);
            _SliderRectHTolerance = new SliderSetting(MyWindow, null,MyPage.GridRectHTolerance,null, " H %",
                0, 100, 1, 0);
            _SliderCircleDiamater = new SliderSetting(MyWindow, null,MyPage.GridRadius,null, "Diameter",
                0, 2500, 1, 0);
            _SliderDiamaterTolerance = new SliderSetting(MyWindow, null,MyPage.GridCircleTolerance,null, "Tolerance",
                0, 100, 1, 0);
        }

        #endregion

        #region ********** Region Event

        /// <summary>
        /// The picked rectangle is written into the region control first. _SetRegion is queued at
        /// Background priority, so it reads the region back only after the mouse callback has
        /// returned.
        /// </summary>
        private bool _GetRegionRect(int _X, int _Y, int _W, int _H)
        {
            _Region.SetRegionPar(new Rectangle(_X,_Y,_W,_H));
            MyPage.LblNrObj.Dispatcher.BeginInvoke(new Action(() =>
            {
                _SetRegion();
            }), DispatcherPriority.Background);
            return true;
        }
        #endregion

        #region *********  Border 

        /// <summary>
        /// Leaves the selected entry unchanged when the border control yields no border.
        /// </summary>
        private void _SetBorder()
        {
            if(!_Border.GetBorder(out var _b1)) return;
            GetObjectsAreaDetectorSet[IndexObjectsAreaDetector].Border = _b1;
        }
        #endregion

        #region ********** Set Parameters

        /// <summary>
        /// After the region is stored, _GetFrames reprocesses a frame so that the overlay and
        /// results reflect the new region right away.
        /// </summary>
        private void _SetRegion()
        {
            if (!_Region.GetRegion(out var _r1)) return;
            GetObjectsAreaDetectorSet[IndexObjectsAreaDetector]
                .SetRegion(_r1.X, _r1.Y, _r1.Width, _r1.Height);
            _GetFrames();
        }

        /// <summary>
        /// Clears all three, then checks the one matching AreaType. At most one ends up checked,
        /// and none if AreaType is some other value.
        /// </summary>
        private void _SetCheck()
        {
            MyPage.CheckFreeArea.IsChecked = false;
            MyPage.CheckRectArea.IsChecked = false;
            MyPage.CheckCircleArea.IsChecked = false;

            if (GetObjectsAreaDetectorSet[IndexObjectsAreaDetector].AreaType == PxObiectsSet.TypeArea
                .Free) MyPage.CheckFreeArea.IsChecked = true;

            if (GetObjectsAreaDetectorSet[IndexObjectsAreaDetector].AreaType == PxObiectsSet.TypeArea
                .Rectangle)
                MyPage.CheckRectArea.IsChecked = true;

            if (GetObjectsAreaDetectorSet[IndexObjectsAreaDetector].AreaType == PxObiectsSet.TypeArea
                .Circle) MyPage.CheckCircleArea.IsChecked = true;
        }
        #endregion

        /// <summary>
        /// Refused while capturing. The new entry uses PxObjectsAreaDetectorSet's defaults. The
        /// combo is rebuilt and the newest entry selected: after a third add the count is 3,
        /// SelectedIndex becomes 2 and the label shows "3".
        /// </summary>
        private void _AddObjectsAreaDetector()
        {
            if (MyWindow.CaptureIsStart)
                return;
            PxObjectsAreaDetectorSet _Add = new PxObjectsAreaDetectorSet();
            MyWindow.MyVisionDirector.MyObjectsAreaDetector.GetObjectsAreaDetectorSetted.Add(_Add);
            _ShowDraw();
            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyObjectsAreaDetector.ObjectsAreaDetectorNumber);
            _ComboCount.SelectedIndex = MyWindow.MyVisionDirector.MyObjectsAreaDetector.ObjectsAreaDetectorNumber - 1;
        }

        /// <summary>
        /// Nothing happens without a selection.
        /// </summary>
        private void _RemoveObjectsAreaDetector()
        {
            if (IndexObjectsAreaDetector == -1)
                return;
            string _Nr = "Remove the ObjectsAreaDetector [" + (IndexObjectsAreaDetector + 1).ToString() + "] ?";
            // Deletion happens only after a Yes/No confirmation that defaults to Yes.
            var messageBoxResult = MessageBox.Show(_Nr, "SYLELIX",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes,
                MessageBoxOptions.ServiceNotification);

            if (messageBoxResult == MessageBoxResult.Yes)
            {
                // The entry is removed first. The index is then reset to -1 so nothing points past
                // the shortened list while the combo is rebuilt, and the first remaining entry is
                // selected if any are left.
                GetObjectsAreaDetectorSet.RemoveAt(IndexObjectsAreaDetector);
                IndexObjectsAreaDetector = -1;
                _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyObjectsAreaDetector
                    .ObjectsAreaDetectorNumber);
                if (MyWindow.MyVisionDirector.MyObjectsAreaDetector.ObjectsAreaDetectorNumber > 0)
                    _ComboCount.SelectedIndex = 0;
                _ShowDraw();
            }
        }

        /// <summary>
        /// Region and border come from ReadObjectsAreaDetectorSetting. The sliders are bound to the
        /// list entry itself by property name, so moving them writes straight back into that entry.
        /// _SetCheck then syncs the area-type boxes.
        /// </summary>
        internal void ShowData()
        {
            if (IndexObjectsAreaDetector == -1) return;
            PxObjectsAreaDetectorSet Set1 = MyWindow.MyVisionDirector.MyObjectsAreaDetector
                .ReadObjectsAreaDetectorSetting(IndexObjectsAreaDetector);
            _Region.SetRegionPar(Set1.Region);
            _Border.SetBorderPar(Set1.Border);
            _SliderMinArea.SetTarget(GetObjectsAreaDetectorSet[IndexObjectsAreaDetector],"MinAreaDetected",
                GetObjectsAreaDetectorSet[IndexObjectsAreaDetector].MinAreaDetected);
            _SliderMaxArea.SetTarget(GetObjectsAreaDetectorSet[IndexObjectsAreaDetector], "MaxAreaDetected",
                GetObjectsAreaDetectorSet[IndexObjectsAreaDetector].MaxAreaDetected);
            _SliderRectWidth.SetTarget(GetObjectsAreaDetectorSet[IndexObjectsAreaDetector], "RectWidthDetected",
                GetObjectsAreaDetectorSet[IndexObjectsAreaDetector].RectWidthDetected);
            _SliderRectHeight.SetTarget(GetObjectsAreaDetectorSet[IndexObjectsAreaDetector],
                "RectHeightDetected", GetObjectsAreaDetectorSet[IndexObjectsAreaDetector].RectHeightDetected);
            _SliderRectWTolerance.SetTarget(GetObjectsAreaDetectorSet[IndexObjectsAreaDetector], "RectWidthTolerance",
                GetObjectsAreaDetectorSet[IndexObjectsAreaDetector].RectWidthTolerance);
            _SliderRectHTolerance.SetTarget(GetObjectsAreaDetectorSet[IndexObjectsAreaDetector],
                "RectHeightTolerance", GetObjectsAreaDetectorSet[IndexObjectsAreaDetector]
                    .RectHeightTolerance);
            _SliderCircleDiamater.SetTarget(GetObjectsAreaDetectorSet[IndexObjectsAreaDetector],
                "CircleDiameterDetected", GetObjectsAreaDetectorSet[IndexObjectsAreaDetector]
                    .CircleDiameterDetected);
            _SliderDiamaterTolerance.SetTarget(GetObjectsAreaDetectorSet[IndexObjectsAreaDetector],
                "DiameterTolerance", (GetObjectsAreaDetectorSet[IndexObjectsAreaDetector].DiameterTolerance));
            _SetCheck();
        }

        private void _ShowDraw()
        {
            // Nothing is drawn until there is at least one detector and _GetFrames has produced an
            // image.
            if (MyWindow.MyVisionDirector.MyObjectsAreaDetector.ObjectsAreaDetectorNumber == 0) return;
            if (_ImageOut == null) return;
            // Only the selected detector is drawn. With index -1 the loop draws nothing, yet the
            // unannotated image is still sent to the vision view below.
            for (var I = 0; I < MyWindow.MyVisionDirector.MyObjectsAreaDetector.ObjectsAreaDetectorNumber; I++)
            {
                if (I == IndexObjectsAreaDetector)
                {
                    PxObjectsAreaDetectorSet MyPart =
                        MyWindow.MyVisionDirector.MyObjectsAreaDetector.ReadObjectsAreaDetectorSetting(I);
                    DrawObjectsAreaRegionAndBorder(_ImageOut, MyPart);
                    DrawObjectsAreaDetector(_ImageOut, MyPart, _ShowContour, _ShowMinAreaRect);

                    // Result text is refreshed only while capture runs or when not in multi-frame
                    // mode.
                    if ((MyWindow.CaptureIsStart || !MultiFrame))
                    {
                        string Time, FpsS;
                        int AcqOk = MyPart.TotalAcqOk;
                        int AcqErr = MyPart.TotalAcqErr;
                        int NrObj = MyPart.AreaObjectsDetected.Count;
                        string AreaS = "";
                        string Cxcy = "";
                        string WH = "";
                        for (int II = 0; II < MyPart.AreaObjectsDetected.Count; II++)
                        {
                            double X = MyPart.AreaObjectsDetected[II].MinAreaRect.Center.X;
                            double Y = MyPart.AreaObjectsDetected[II].MinAreaRect.Center.Y;
                            double W = MyPart.AreaObjectsDetected[II].MinAreaRect.Size.Width;
                            double H = MyPart.AreaObjectsDetected[II].MinAreaRect.Size.Height;
                            double Area = MyPart.AreaObjectsDetected[II].Area;
                            int Cf = 0;
                            // Lengths and coordinates are multiplied by the factor once, and area
                            // twice because it is squared. With a factor of 0.1, a width of 200 px
                            // becomes 20 and an area of 40000 px² becomes 400.
                            if (PixelMM)
                            {
                                W *= MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM;
                                H *= MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM;
                                X *= MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM;
                                Y *= MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM;
                                Area *= MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM;
                                Area *= MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM;
                                Cf = 3;
                            }

                            W = Math.Round(W, Cf);
                            H = Math.Round(H, Cf);
                            X = Math.Round(X, Cf);
                            Y = Math.Round(Y, Cf);
                            Area = Math.Round(Area, Cf);
                            // Builds per-object lists such as "(1)400 (2)512 ". The centre list
                            // also adds each object's Angle0to360 after X and Y. All numbers use
                            // MyWindow.NewProvider for formatting.
                            AreaS += ("(" + (II + 1) + ")") + Area.ToString(MyWindow.NewProvider) + " ";
                            Cxcy += ("(" + (II + 1).ToString(MyWindow.NewProvider) + ")") + X.ToString(MyWindow.NewProvider) + "," +
                                    Y.ToString(MyWindow.NewProvider) + "," + MyPart.AreaObjectsDetected[II].Angle0to360.ToString(MyWindow.NewProvider) +
                                    " ";
                            WH += ("(" + (II + 1) + ")") + W.ToString(MyWindow.NewProvider) + "," +
                                  H.ToString(MyWindow.NewProvider) + " ";
                        }

                        // Turns the count of good acquisitions into the time and fps text shown
                        // next to it.
                        GetTimes(AcqOk, out Time, out FpsS);
                        // Labels are updated through the dispatcher at Background priority instead
                        // of being set directly.
                        MyPage.LblNrObj.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MyPage.LblNrObjValue.Content = NrObj.ToString();
                            MyPage.LblDataValue.Content = Cxcy;
                            MyPage.LblAreaValue.Content = AreaS;
                            MyPage.LblWHValue.Content = WH;
                            MyPage.LblAcqOk.Content = AcqOk + "    " + Time + " " + FpsS;
                            MyPage.LblAcqErr.Content = AcqErr.ToString();
                        }), DispatcherPriority.Background);
                    }
                }
            }
            // Shows the image whether or not an overlay was drawn.
            MyWindow.PutImageInVision(_ImageOut);
        }
        #region *********  ComboBox

        /// <summary>
        /// The combo lists one entry per detector and reports selection changes through
        /// _IndexChanged.
        /// </summary>
        private void _SetCombo()
        {
            _ComboCount = new ComboCount(MyWindow, MyPage.GridCombo, "Detector Index Selected", _IndexChanged);
            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyObjectsAreaDetector.ObjectsAreaDetectorNumber);
        }

        private void _IndexChanged(int _Index)
        {
            IndexObjectsAreaDetector = _Index;
        }

        #endregion

        /// <summary>
        /// Events are unhooked while the defaults are applied and window filter parameters reset,
        /// then hooked again.
        /// </summary>
        internal void SetDefaultObjectsAreaDetector()
        {
            _DisableEvents();
            MyWindow.MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.SetDefault();
            _SetObjectsAreaDetectorParametersValues();
            _EnableEvents();
        }

        /// <summary>
        /// Set by GetDataFrame in _GetFrames; it stays null until the first successful detection,
        /// which keeps _ShowDraw from drawing.
        /// </summary>
        Image<Bgr, byte> _ImageOut;

        /// <summary>
        /// Registered through StartAll; it hands _GetFrames to the base class's test loop.
        /// </summary>
        private void _StartObjectsAreaDetectorTest()
        {
            StartTest(_GetFrames);
        }

        /// <summary>
        /// In multi-frame mode the window's latest capture is passed in. Otherwise the detector
        /// supplies its own frame through _FrameIn. Any error result returns without touching
        /// _ImageOut, and any exception ends the call the same way.
        /// </summary>
        private void _GetFrames()
        {
            try
            {
                PxObjectsAreaDetectorSet[] _ObjectsSetted;

                Mat _FrameIn;
                Mat _FrameOut;
                PxVisionError result;
                if (MultiFrame)
                {
                    _FrameCapture = MyWindow.FrameCapture;
                    _FrameIn = _FrameCapture;
                    result = MyWindow.MyVisionDirector.MyObjectsAreaDetector.GetObjectAreaDetector(_FrameIn, out _ObjectsSetted, out _FrameIn,out _FrameOut);
                }
                else
                    result = MyWindow.MyVisionDirector.MyObjectsAreaDetector.GetObjectAreaDetector(out _ObjectsSetted, 
                        out _FrameIn,out _FrameOut);
                if (result != PxVisionError.VisionNoError) return;
                MyWindow.GetDataFrame(_FrameIn, out _ImageOut);
                
                _ShowDraw();
                // The detector's output frame is kept as a Bgr image in SaveOriginalImageOut.
                MyWindow.SaveOriginalImageOut = _FrameOut.ToImage <Bgr,byte>();
            }
            catch
            {
            }
        }

        #region ********** Set Parametes Max - Min

        /// <summary>
        /// Applies the filter parameters, then hooks events; called when the tab is activated.
        /// </summary>
        private void _SetParamatersValues()
        {
            _SetObjectsAreaDetectorParametersValues();
            _EnableEvents();
        }

        private void _SetObjectsAreaDetectorParametersValues()
        {
            MyWindow.SetFilterPar();
        }

        #endregion

        #region ********** Events Disable & Enable

        /// <summary>
        /// Every handler and callback hooked in _EnableEvents is removed or cleared here. The two
        /// must stay paired, because a second += would run a handler twice.
        /// </summary>
        private void _DisableEvents()
        {
            MyWindow.DisableEvents();
            MyPage.BtnRemove.Click -= BtnRemove_Click;
            MyPage.BtnAdd.Click -= BtnAdd_Click;
            _Region.SetButtonRegion = null;
            MyPage.CheckShowContour.Checked -= CheckShowContour_Checked;
            MyPage.CheckShowContour.Unchecked -= CheckShowContour_Unchecked;
            MyPage.CheckShowRect.Checked -= CheckShowRect_Checked;
            MyPage.CheckShowRect.Unchecked -= CheckShowRect_Unchecked;
            MyPage.BtnResetData.Click -= BtnResetData_Click;
            _Region.GetRegionByMouse = null;
            MyPage.CheckCircleArea.Click -= CheckCircleArea_Click;
            MyPage.CheckRectArea.Click -= CheckRectArea_Click;
            MyPage.CheckFreeArea.Click -= CheckFreeArea_Click;
            MyPage.BtnCircleRadiusByMouse.Click -= BtnCircleRadiusByMouse_Click;
            MyPage.BtnRectWHByMouse.Click -= BtnRectWHByMouse_Click;
            MyWindow.CaptureIsFinished -= MyWindow_CaptureIsFinished;
            MyWindow.CaptureStartStop -= MyWindow_CaptureStartStop;
            _Region.DisableButtonRegion = null;
            _Border.SetButtonBorder = null;
            _Border.DisableButtonBorder = null;
        }

        private void _EnableEvents()
        {
            MyWindow.EnableEvents();
            MyPage.BtnRemove.Click += BtnRemove_Click;
            MyPage.BtnAdd.Click += BtnAdd_Click;
            _Region.SetButtonRegion = SetButtonRegion;
            _Region.GetRegionByMouse = RectRegionByMouse;
            // DisableButtonRegion and DisableButtonBorder call the same methods as their Set
            // counterparts, so both reapply the current region or border to the selected entry.
            _Region.DisableButtonRegion = SetButtonRegion;
            _Border.SetButtonBorder = SetButtonBorder;
            _Border.DisableButtonBorder = SetButtonBorder;
            MyPage.BtnResetData.Click += BtnResetData_Click;
            MyPage.CheckShowContour.Checked += CheckShowContour_Checked;
            MyPage.CheckShowContour.Unchecked += CheckShowContour_Unchecked;
            MyPage.CheckShowRect.Checked += CheckShowRect_Checked;
            MyPage.CheckShowRect.Unchecked += CheckShowRect_Unchecked;
            MyPage.CheckCircleArea.Click += CheckCircleArea_Click;
            MyPage.CheckRectArea.Click += CheckRectArea_Click;
            MyPage.CheckFreeArea.Click += CheckFreeArea_Click;
            MyPage.BtnCircleRadiusByMouse.Click += BtnCircleRadiusByMouse_Click;
            MyPage.BtnRectWHByMouse.Click += BtnRectWHByMouse_Click;
            MyWindow.CaptureIsFinished += MyWindow_CaptureIsFinished;
            MyWindow.CaptureStartStop += MyWindow_CaptureStartStop;
        }

        #endregion

        #region ********** Translate

        private void _Translate()
        {
        }

        #endregion
    }
}
