/*
 * Runs the contour-finding tab. A frame loop asks the vision director for contours and overlays
 * them on the camera image. The user can freeze a snapshot, select and delete paths with the
 * mouse, undo deletions, and export the remaining paths as G-code or DXF. Slider, combo and
 * checkbox handlers write settings into the shared contour finder and, through _CheckUpdate, set
 * the flags that make the next _GetFrames call redraw the snapshot. The snapshot is kept as
 * _OriginalImage (no contours) and _SaveImageOut (annotated), while _Contours holds the paths
 * whose IsSelected and IsDeleted flags the edit handlers change. Activation loads settings into
 * the page and hooks the control events that deactivation removes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Drawing;
using NorreVo;
using Microsoft.Win32;
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.CvEnum;
using System.Windows.Input;
using Emgu.CV.UI;
using System.Windows.Media;
using System.IO;
using PxFileExport;
using System.Collections.Generic;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;

namespace SyleLix
{
    public class FindContours : BaseTab
    {
        private bool _Activate = false;
        /// <summary>
        /// Base half-size of the square used for hover highlighting and hit testing, before
        /// _SelectDim scales it to the current view.
        /// </summary>
        const double SELECT_DEFAULT_DIM = 10;   //SELEZIONE PERCORSO

        private SliderSetting _SliderMinLen;               //lunghezza minima segmento percorso [PIXEL]
        private SliderSetting _SliderMaxLen;               //lunghezza massima           "
        private SliderSetting _SliderInsideOutSide;
        private SliderSetting _SliderSmoothing;
        private SliderSetting _SliderNurbsRes;
        private SliderSetting _SliderAngleLine;
        private SliderSetting _SliderSplineOrder;
        private SliderSetting _SliderPolyLineRes;
        private SliderSetting _SliderMinLengthLine;
        private SliderSetting _SliderBezierResolution;
        private SliderSetting _SliderBezierSmoothValue;
        private SliderSetting _SliderBezierMinLen;
        private SliderSetting _SliderFromH;
        private SliderSetting _SliderToH;
        private StandardButtons _BtnDef;
        readonly MainWindow MyWindow;
        /// <summary>
        /// Paths from the latest GetContours call; the edit and undo code refers to them by index,
        /// so those indices hold only while this list is not replaced.
        /// </summary>
        private List<PxPointsContours> _Contours;
        private Mat _FrameCapture;
        /// <summary>
        /// Undo stack: each entry is the array of contour indices marked deleted by one _DelPath
        /// call, and the last entry is restored first.
        /// </summary>
        private List<int[]> _UndoPathDeleted = new List<int[]>();
        internal bool IsEdit = false;
        bool _ShowHierachy = false;
        bool _ShowOnlyPath = false;

        /// <summary>
        /// Copy of the pixels under the hover square, used to erase that square on the next move;
        /// null means there is nothing to restore.
        /// </summary>
        Mat _SaveScreenROI;
        /// <summary>
        /// Default background of the acquire button, captured at construction so the red "active"
        /// colour can be reverted.
        /// </summary>
        Brush _SaveBrush;
        /// <summary>
        /// Annotated snapshot shown while acquisition is on; contours and the hover square are
        /// drawn into it.
        /// </summary>
        Image<Bgr, byte> _SaveImageOut;
        /// <summary>
        /// Clean snapshot of the frame, with the camera region drawn but no contours, from which
        /// _Redraw rebuilds the annotated image.
        /// </summary>
        Image<Bgr, byte> _OriginalImage;

        /// <summary>
        /// Set by refresh requests; the next _GetFrames call takes a new snapshot, and
        /// _DrawContours clears the flag once it has contours to draw.
        /// </summary>
        bool _InternalRefresh;
        /// <summary>
        /// Area of _SaveImageOut that _SaveScreenROI was copied from; _RestoreScreen reads it
        /// before _Move overwrites it.
        /// </summary>
        Rectangle _RectSaveScreen;

        public FindContours(MainWindow _MyWindow) : base(_MyWindow)
        {
            // MyWindow must be assigned first, because MyPage and MyPxFindContours are read
            // through it by the setup calls that follow.
            MyWindow = _MyWindow;
            _FrameCapture = new Mat();
            _SetSlider();
            _SetDefaultBtn();
            // Combo items are added before any SelectionChanged handler is hooked, so filling them
            // does not trigger a contour refresh.
            _SetCombo();
            _RectSaveScreen = new Rectangle();
            MyWindow.MenuClose += MyWindow_MenuClose;

            _SaveBrush = MyPage.BtnAcqImage.Background;
        }

        private void SliderValue_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _CheckUpdate();
        }

        private void CheckInvertY_Click(object sender, RoutedEventArgs e)
        {
            PxFileExport.GcodeExport.InvertAxisY = (bool)MyPage.CheckInvertY.IsChecked;
        }

        private void CheckDxfInvertY_Click(object sender, RoutedEventArgs e)
        {
            PxFileExport.DxfExport.InvertAxisY = (bool)MyPage.CheckDxfInvertY.IsChecked;
        }

        private void CheckInvertX_Click(object sender, RoutedEventArgs e)
        {
            PxFileExport.GcodeExport.InvertAxisX = (bool)MyPage.CheckInvertX.IsChecked;
        }

        private void CheckDxfInvertX_Click(object sender, RoutedEventArgs e)
        {
            PxFileExport.DxfExport.InvertAxisX = (bool)MyPage.CheckDxfInvertX.IsChecked;
        }

        private void BtnGcodeExport_Click(object sender, RoutedEventArgs e)
        {
            _GcodeExport();
        }

        private void BtnDxfExport_Click(object sender, RoutedEventArgs e)
        {
            _DxfExport();
        }

        private void BtnUndo_Click(object sender, RoutedEventArgs e)
        {
            _UndoPath();
        }

        private void BtnDelPath_Click(object sender, RoutedEventArgs e)
        {
            _DelPath();
        }

        /// <summary>
        /// Shared callback for every slider except the hierarchy pair; it only requests a refresh
        /// when live contour updates are enabled.
        /// </summary>
        private void _SliderChanged(double _Val)
        {
            _CheckUpdate();
        }

        /// <summary>
        /// Keeps From strictly below To while To is in use (greater than -1). Example: with To = 5
        /// and From moved to 7, From is pushed back to 4; with To = 0 it can only drop to 0. The
        /// clamped slider value is then copied back into the contour finder.
        /// </summary>
        private void _SliderFromHChanged(double _Val)
        {
            if (MyPxFindContours.ToHierachy > -1)
            {
                if (MyPxFindContours.FromHierachy >= MyPxFindContours.ToHierachy)
                {
                    if (MyPxFindContours.ToHierachy == 0)
                        _SliderFromH.SetSliderValue(0);
                    else _SliderFromH.SetSliderValue(MyPxFindContours.ToHierachy - 1);
                    MyPxFindContours.FromHierachy = (int)_SliderFromH.SliderValue.Value;
                }
            }
            _CheckUpdate();
        }

        /// <summary>
        /// Mirror of the From rule: To is kept above From. Example: with From = 5 and To moved to
        /// 3, To becomes 6; if From is 100, To is held at 100 because the slider cannot go higher.
        /// </summary>
        private void _SliderToHChanged(double _Val)
        {
            if (MyPxFindContours.ToHierachy > -1)
            {
                if (MyPxFindContours.ToHierachy <= MyPxFindContours.FromHierachy)
                {
                    if (MyPxFindContours.FromHierachy == 100)
                        _SliderToH.SetSliderValue(100);
                    else _SliderToH.SetSliderValue(MyPxFindContours.FromHierachy + 1);
                    MyPxFindContours.ToHierachy = (int)_SliderToH.SliderValue.Value;
                }
            }
            _CheckUpdate();
        }

        /// <summary>
        /// Unlike _CheckUpdate, this requests a recompute and a new snapshot whether or not live
        /// updates are ticked.
        /// </summary>
        private void BtnRefreshImage_Click(object sender, RoutedEventArgs e)
        {
            MyWindow.MyVisionDirector.MyFindContours.RefreshContours = true;
            _InternalRefresh = true;
        }

        private void BtnEditImage_Click(object sender, RoutedEventArgs e)
        {
            // The flag is flipped before _AcceptExitEdit runs; that method sets it back to true
            // when the user cancels leaving edit mode.
            IsEdit = !IsEdit;
            if (IsEdit)
                _InitEdit();
            else _AcceptExitEdit();           
        }

        private void BtnAcqImage_Click(object sender, RoutedEventArgs e)
        {
            // Acquisition freezes the displayed result onto _SaveImageOut. Editing and export act
            // on that snapshot, so their buttons are enabled only while acquisition is on.
            MyWindow.MyVisionDirector.MyFindContours.AcqImage = !MyWindow.MyVisionDirector.MyFindContours.AcqImage;
            if(MyWindow.MyVisionDirector.MyFindContours.AcqImage)
            {
                MyPage.BtnAcqImage.Background = Brushes.Red;
                _InternalRefresh = true;
                MyPage.BtnEditImage.IsEnabled = true;
                MyPage.BtnGcodeExport.IsEnabled = true;
                MyPage.BtnDxfExport.IsEnabled = true;
            }
            else
            {
                MyPage.BtnAcqImage.Background = _SaveBrush;
                MyPage.BtnEditImage.IsEnabled = false;
                MyPage.BtnGcodeExport.IsEnabled = false;
                MyPage.BtnDxfExport.IsEnabled = false;
            }
        }

        private void CmbChainMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Combo index 0 maps to method 1, so the list order matches OpenCV's approximation
            // numbering, where none is 1 and link-runs is 5. _SetFindContoursParametersValues
            // applies the inverse offset.
            MyPxFindContours.ChainApproxMethod = (MyPage.CmbChainMode.SelectedIndex + 1);
            _CheckUpdate();
        }

        private void CheckShowHierachy_Click(object sender, RoutedEventArgs e)
        {
            _ShowHierachy = (bool)MyPage.CheckShowHierachy.IsChecked;
            // The refresh flags affect only the next captured frame. While in edit mode frames are
            // not processed, so the snapshot is redrawn here directly.
            _CheckUpdate();
            if (IsEdit)
                _RefreshAll();
        }

        private void CheckOnlyPath_Click(object sender, RoutedEventArgs e)
        {
            _ShowOnlyPath = (bool)MyPage.CheckOnlyPath.IsChecked;
            _CheckUpdate();
            if (IsEdit)
                _RefreshAll();
        }

        private void CmbIOMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {            
            // The combo index is cast straight to the enum, so the item order added in _SetCombo
            // must follow the enum's declaration order.
            MyPxFindContours.RemoveInsideOutsideMode = (PxFindContours.InsideOutsideMode)MyPage.CmbIOMode.SelectedIndex;
            _CheckUpdate();
        }

        private void MyWindow_MenuClose(object sender, System.EventArgs e)
        {
            if (Activate)
                Activate = false;
        }


        /// <summary>
        /// Hover and hit-test half-size in frame pixels, scaled by display width and zoom. Example:
        /// control width 1600, frame width 800, zoom 2 gives 2 / 2 * 10 = 10. The result is never
        /// below 2.
        /// </summary>
        private int _SelectDim
        {
            get
            {
                double _Val;
                double _Xz;
                _Xz = (((System.Windows.Forms.Control)MyWindow.PxVisionImage).Width /
                                        MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth);
                _Val = _Xz / MyWindow.PxVisionImage.ZoomScale;
                _Val *= SELECT_DEFAULT_DIM;
                int _Ret = Convert.ToInt32(_Val);
                if (_Ret < 2)
                    _Ret = 2;
                return _Ret;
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
                // The base class is updated first on both paths; the local flag is stored only
                // after all hooks have been changed.
                base.Activate = value;
                if (!value)
                {
                    // Removes the page handlers so that changes made while the tab is hidden do
                    // not trigger refreshes, and stops acquisition.
                    _DisableEvents();
                    MyWindow.MyVisionDirector.MyFindContours.AcqImage = false;
                    MyPage.BtnAcqImage.Background = _SaveBrush;
                    MyWindow.PxVisionImage.FunctionalMode = ImageBox.FunctionalModeOption.PanAndZoom;
                    MouseFunctions.ExternalMouseRightDown = null;
                }
                else
                {
                    MyWindow.StartAll(StartFindContoursTest, MyWindow.FindContoursTab);
                    // Loads model values into the page and then hooks the page events. Each
                    // activation adds the handlers again, so it relies on deactivation having
                    // removed them first.
                    _SetParamatersValues();
                    MyWindow.AllFilters = true;
                    MyWindow.MyDrawCameraRegion = DrawCameraRegion;
                    MyWindow.SetCameraRegion = SetCameraRegion;
                    MyWindow.SetBorder = SetBorder;
                    MyWindow.PxVisionImage.FunctionalMode = ImageBox.FunctionalModeOption.Minimum;
                    // Right-click shows path data in any mode, not only while editing.
                    MouseFunctions.ExternalMouseRightDown = _GetRight;
                }
                _Activate = value;
            }
        }

        FindContoursPage MyPage
        {
            get { return MyWindow.MyFindContoursPage; }
        }

        PxFindContours MyPxFindContours
        {
            get { return MyWindow.MyVisionDirector.MyPxCore.MyPxFindContours; }
        }

        void _Exit()
        {
            Activate = false;
        }

        void _Default()
        {
            SetDefaultFindContours();
        }

        void _Save()
        {
            PutInGcode();
        }

        void _SetDefaultBtn()
        {
            _BtnDef = new StandardButtons(MyWindow, MyPage.BtnDefGrid,
                                            new StandardButtons.ButtonExtiD(_Exit),
                                            new StandardButtons.ButtonDefaultD(_Default));
            // Before the standard buttons save, the G-code text boxes are copied into the exporter
            // so the saved settings include them.
            _BtnDef.BeforeSave = new StandardButtons.BeforeSaveD(_Save);
        }

        void _CheckUpdate()
        {
            // Both flags are needed: RefreshContours makes the director recompute, and
            // _InternalRefresh makes _GetFrames take a new snapshot and redraw it.
            if (MyPage.CheckCont.IsChecked == true)
            {
                MyWindow.MyVisionDirector.MyFindContours.RefreshContours = true;
                _InternalRefresh = true;
            }            
        }

        /// <summary>
        /// When the square cannot be drawn at the new position, the saved patch is dropped; the old
        /// square was already erased inside _Move.
        /// </summary>
        void _MouseMove(int _X, int _Y)
        {
            if (!_Move(_X, _Y))
                _SaveScreenROI = null;
        }

        /// <summary>
        /// Moves the hover square. It first restores the pixels under the previous square, which
        /// must happen while _RectSaveScreen still holds the old area. It then saves the patch
        /// under the new area, draws a blue outline and shows the image. Returns false, without
        /// saving or drawing, when the area would leave the image.
        /// </summary>
        bool _Move(int _X, int _Y)
        {
            if (_SaveScreenROI != null)
                _RestoreScreen();

            int _Dim = _SelectDim;

            // Example: with _Dim = 10 and the cursor at (50, 40), the saved area starts at (40,
            // 30) and is 22 pixels square.
            _RectSaveScreen.X = (_X - _Dim);
            _RectSaveScreen.Y = (_Y - _Dim);
            _RectSaveScreen.Width = ((_Dim * 2)+2);
            _RectSaveScreen.Height = _RectSaveScreen.Width;

            if (_RectSaveScreen.X < 0 ||
                _RectSaveScreen.Y < 0)
                return false;
            if (_RectSaveScreen.X + _RectSaveScreen.Width > _SaveImageOut.Width)
                return false;
            if (_RectSaveScreen.Y + _RectSaveScreen.Height > _SaveImageOut.Height)
                return false;

            _SaveScreen();
            Rectangle _R = new Rectangle();
            _R.X = _RectSaveScreen.X;
            _R.Y = _RectSaveScreen.Y;
            // The drawn square is 2 pixels smaller than the saved patch, so restoring the patch
            // covers the whole outline.
            _R.Width = _RectSaveScreen.Width - 2;
            _R.Height = _R.Width;
            _SaveImageOut.Draw(_R, new Bgr(255, 0, 0), 1);
            MyWindow.PutImageInVision(_SaveImageOut);
            return true;
        }

        void _RestoreScreen()
        {
            // Setting the ROI makes CopyTo write only into the saved area; the ROI is cleared
            // afterwards so later drawing and display use the whole image.
            _SaveImageOut.ROI = _RectSaveScreen;
            _SaveScreenROI.CopyTo(_SaveImageOut);
            _SaveImageOut.ROI = Rectangle.Empty;
        }

        void _SaveScreen()
        {
            // This Mat header shares memory with the image, so Clone is what keeps the pixels once
            // the blue square is drawn over them.
            Mat _Mt = new Mat(_SaveImageOut.Mat, _RectSaveScreen);
            _SaveScreenROI = _Mt.Clone();
        }

        /// <summary>
        /// Edit mode disables acquisition and refresh, which keeps _Contours and the snapshot fixed
        /// while indices are selected and stored. Setting ExternalMouseDown also makes _GetFrames
        /// return early.
        /// </summary>
        void _InitEdit()
        {
            MyPage.BtnEditImage.Background = Brushes.Red;
            MyPage.BtnAcqImage.IsEnabled = false;
            MyPage.BtnRefreshImage.IsEnabled = false;
            MouseFunctions.ExternalMouseDown = _GetEdit;
            MouseFunctions.ExternalMouseMove = _MouseMove;
        }

        void _AcceptExitEdit()
        {
            MessageBoxResult result =
                System.Windows.MessageBox.Show("Are you sure to Edit Exit ?", "SYLELIX",
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.ServiceNotification);
            // Cancelling keeps edit mode, undoing the toggle made by the click handler.
            if (result == MessageBoxResult.No)
            {
                IsEdit = true;
                return;
            }
            MyPage.BtnEditImage.Background = _SaveBrush;
            MyPage.BtnAcqImage.IsEnabled = true;
            MyPage.BtnRefreshImage.IsEnabled = true;
            MouseFunctions.ExternalMouseDown = null;
            MouseFunctions.ExternalMouseMove = null;
            MyPage.BtnDelPath.IsEnabled = false;
            MyPage.BtnDelPath.IsEnabled = false;
            _SaveScreenROI = null;
            // The undo history is discarded, but IsDeleted flags are kept, so deleted paths stay
            // hidden and are left out of the redraw after editing ends.
            _UndoPathDeleted.Clear();
            _DeselectAll();
            _RefreshAll();
        }

        void _DeselectAll()
        {
            for (int _I = 0; _I < _Contours.Count; _I++)
                _Contours[_I].IsSelected = false;
        }

        /// <summary>
        /// Paths are only flagged as deleted, never removed, so their indices stay valid for undo.
        /// Nothing is pushed onto the undo stack when no path is selected.
        /// </summary>
        void _DelPath()
        {
            MessageBoxResult result =
                System.Windows.MessageBox.Show("Are you sure to delete selected path?", "SYLELIX",
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.ServiceNotification);
            if (result == MessageBoxResult.No)
                return;
            List<int> _Deleted = new List<int>();
            for (int _I = 0; _I < _Contours.Count; _I++)
            {
                if (_Contours[_I].IsSelected)
                {
                    _Contours[_I].IsSelected = false;
                    _Contours[_I].IsDeleted = true;
                    _Deleted.Add(_I);
                }
            }
            if (_Deleted.Count > 0)
                _UndoPathDeleted.Add(_Deleted.ToArray());
            _RefreshAll();
        }

        /// <summary>
        /// Restores the most recent delete group and clears its selection; it does nothing when the
        /// stack is empty.
        /// </summary>
        void _UndoPath()
        {
            if (_UndoPathDeleted.Count == 0)
                return;
            int _Row = _UndoPathDeleted.Count - 1;
            int[] _Idx = _UndoPathDeleted[_Row];
            for (int _I = 0; _I < _Idx.Length; _I++)
            {
                _Contours[_Idx[_I]].IsDeleted = false;
                _Contours[_Idx[_I]].IsSelected = false;
            }
            _UndoPathDeleted.RemoveAt(_Row);
            _RefreshAll();
        }

        /// <summary>
        /// Updates both button states, rebuilds the annotated image from the clean snapshot and
        /// shows it.
        /// </summary>
        void _RefreshAll()
        {
            _CheckEnableUndo();
            _CheckDelEnable();
            _Redraw();
            MyWindow.PutImageInVision(_SaveImageOut);
        }

        void _CheckEnableUndo()
        {
            if (_UndoPathDeleted.Count > 0)
                MyPage.BtnUndo.IsEnabled = true;
            else MyPage.BtnUndo.IsEnabled = false;
        }

        /// <summary>
        /// With "only path" ticked, contours are drawn on a blank image of the same size instead of
        /// on the frame.
        /// </summary>
        void _Redraw()
        {
            if (!_ShowOnlyPath)
                _SaveImageOut = _OriginalImage.Clone();
            else _SaveImageOut = new Image<Bgr, byte>(new Size(_OriginalImage.Width, _OriginalImage.Height));
            _DrawContours();
        }

        /// <summary>
        /// Right-click handler: converts the screen point to frame coordinates and shows the data
        /// of the path under it, if any.
        /// </summary>
        void _GetRight(Point _P)
        {
            int _X;
            int _Y;
            MouseFunctions.ConvertPoint(_P, out _X, out _Y);
            int _Idx = _SelectPath(_X, _Y);
            if (_Idx == -1)
                return;
            _ShowData(_Idx);
        }

        /// <summary>
        /// Left-click in edit mode toggles the clicked path's selection. The image is rebuilt, so
        /// the saved hover patch is stale and is dropped; the new image is shown by the next mouse
        /// move.
        /// </summary>
        void _GetEdit(Point _P)
        {
            int _X;
            int _Y;
            MouseFunctions.ConvertPoint(_P, out _X, out _Y);
            int _Idx = _SelectPath(_X, _Y);
            if (_Idx == -1)
                return;
            _Contours[_Idx].IsSelected = !_Contours[_Idx].IsSelected;
            _Redraw();
            _CheckDelEnable();
            _SaveScreenROI = null;
            _ShowData(_Idx);
        }

        void _ShowData(int _Idx)
        {
            MyPage.LblArea.Content = "Area " + _Contours[_Idx].Area;
            MyPage.LblHierachy.Content = "Hierachy " + _Contours[_Idx].Hierachy.ToString();
            MyPage.LblSegments.Content = "Segments " + _Contours[_Idx].Points.Count.ToString();
        }

        void _CheckDelEnable()
        {
            bool _Found = false;
            for (int _I = 0; _I < _Contours.Count; _I++)
            {
                if (_Contours[_I].IsSelected)
                {
                    _Found = true;
                    break;
                }
            }
            MyPage.BtnDelPath.IsEnabled = _Found;
        }

        /// <summary>
        /// Hit test: every segment of every contour is expanded into interpolated pixels, and a
        /// path is hit when any of those pixels lies inside the square of half-size _SelectDim
        /// around the click. The break leaves only the pixel loop, so scanning continues and the
        /// highest-index hit is returned. The result is -1 when nothing is hit or there are no
        /// contours yet.
        /// </summary>
        int _SelectPath(int _Xval, int _Yval)
        {
            if (_Contours == null)
                return -1;
                        
            double _X = _Xval;
            double _Y = _Yval;
            double _Xminor;
            double _Yminor;
            double _Xmajor;
            double _Ymajor;

            double _Dim = _SelectDim;

            _Xminor = _X - _Dim;
            _Yminor = _Y - _Dim;
            _Xmajor = _X + _Dim;
            _Ymajor = _Y + _Dim;

            int _Ret = -1;

            for (int _I=0; _I < _Contours.Count; _I++)
            {
                for (int _J=0; _J < _Contours[_I].Points.Count - 1; _J++)
                {
                    LineSegment2D _Line = _GetLine(_I, _J);
                    Point[] _PointArray = PxVisionUtility.PxGeneral.GetInterpolationPoints(_Line.P1.X, _Line.P1.Y,
                                                                    _Line.P2.X, _Line.P2.Y,true);
                    for(int _K = 0; _K < _PointArray.Length; _K++)
                    {
                        double _Xval1, _Yval1;
                        _Xval1 = _PointArray[_K].X;
                        _Yval1 = _PointArray[_K].Y;
                        if (_Xval1 > _Xmajor || _Xval1 < _Xminor)
                            continue;
                        if (_Yval1 > _Ymajor || _Yval1 < _Yminor)
                            continue;
                        _Ret = _I;
                        break;
                    }                    
                }               
            }
             return _Ret;
        }

        void _SetCombo()
        {
            MyPage.CmbIOMode.Items.Add("Internal % Min");
            MyPage.CmbIOMode.Items.Add("Internal % Max");
            MyPage.CmbIOMode.Items.Add("All Internal");
            MyPage.CmbIOMode.Items.Add("HierarchyInterval");
            MyPage.CmbIOMode.Items.Add("None");
            MyPage.CmbChainMode.Items.Add("None");
            MyPage.CmbChainMode.Items.Add("Simple");
            MyPage.CmbChainMode.Items.Add("TC89L1");
            MyPage.CmbChainMode.Items.Add("TC89Kcos");
            MyPage.CmbChainMode.Items.Add("LinkRuns");
        }

        /// <summary>
        /// Events are unhooked while defaults are written into the page controls, so the
        /// SelectionChanged handlers do not fire and request refreshes midway.
        /// </summary>
        internal void SetDefaultFindContours()
        {
            _DisableEvents();
            MyPxFindContours.SetDefault();
            _SetFindContoursParametersValues();
            _EnableEvents();
        }

        /// <summary>
        /// Joins the lines with newlines and no trailing newline; for example, G21 and G90 become
        /// "G21\nG90". PutInGcode splits on the same character, so the two round-trip.
        /// </summary>
        void _PutInText(TextBox _Text,string[] _Gcode)
        {
            _Text.Text = "";
            for(int _I=0;_I < _Gcode.Length;_I++)
            {
                if (_I == (_Gcode.Length - 1))
                    _Text.Text += _Gcode[_I];
                else _Text.Text += _Gcode[_I] + "\n";
            }
        }

        void _DxfExport()
        {
            string _TheFile;
            SaveFileDialog _MySave = new SaveFileDialog();
            _MySave.DefaultExt = "*.dxf";
            _MySave.FileName = "new.dxf";
            _MySave.Filter = "Dxf (*.dxf)|*.dxf";
            _MySave.Title = "Save Dxf File";
            // A cancelled dialog returns without writing anything.
            bool _Confirmed = (bool)_MySave.ShowDialog();
            if (_Confirmed == false)
                return;
            _TheFile = _MySave.FileName;
            PxFileExport.DxfExport.DxfFileExport(_TheFile, _Contours);
        }

        void _GcodeExport()
        {
            string _TheFile;
            SaveFileDialog _MySave=new SaveFileDialog();
            _MySave.DefaultExt = "*.iso";
            _MySave.FileName = "new.iso";
            _MySave.Filter = "Gcode (*.iso)|*.iso";
            _MySave.Title = "Save Gcode File";
            bool _Confirmed = (bool)_MySave.ShowDialog();
            if (_Confirmed == false)
                return;
            _TheFile = _MySave.FileName;
            // Text-box edits are copied into the exporter before writing, so the file uses the
            // header and tool lines currently shown.
            PutInGcode();
            PxFileExport.GcodeExport.GcodeFileExport(_TheFile, _Contours);
        }

        /// <summary>
        /// Copies each G-code text box into the exporter's matching static array, one element per
        /// line.
        /// </summary>
        internal void PutInGcode()
        {
            string[] _Split;

            //Put Start
            _Split = MyPage.TxtGcodeStart.Text.Split(new[] {'\n'});

            if (_Split.Length != 0)
            {
                PxFileExport.GcodeExport.GcodeStart = new string[_Split.Length];
                _Split.CopyTo(PxFileExport.GcodeExport.GcodeStart,0);
            }
            else PxFileExport.GcodeExport.GcodeStart = null;

            //Put End
            _Split = MyPage.TxtGcodeEnd.Text.Split(new[] { '\n' });

            if (_Split.Length != 0)
            {
                PxFileExport.GcodeExport.GcodeEnd = new string[_Split.Length];
                _Split.CopyTo(PxFileExport.GcodeExport.GcodeEnd, 0);
            }
            else PxFileExport.GcodeExport.GcodeEnd = null;

            //Put ToolUp
            _Split = MyPage.TxtGcodeToolUp.Text.Split(new[] { '\n' });

            if (_Split.Length != 0)
            {
                PxFileExport.GcodeExport.GcodeToolUp = new string[_Split.Length];
                _Split.CopyTo(PxFileExport.GcodeExport.GcodeToolUp, 0);
            }
            else PxFileExport.GcodeExport.GcodeToolUp = null;

            //Put ToolDown
            _Split = MyPage.TxtGcodeToolDown.Text.Split(new[] { '\n' });

            if (_Split.Length != 0)
            {
                PxFileExport.GcodeExport.GcodeToolDown = new string[_Split.Length];
                _Split.CopyTo(PxFileExport.GcodeExport.GcodeToolDown, 0);
            }
            else PxFileExport.GcodeExport.GcodeToolDown = null;

        }

        /// <summary>
        /// Writes model and exporter settings into the page controls; the chain-mode index
        /// subtracts the 1 that CmbChainMode_SelectionChanged adds.
        /// </summary>
        void _SetFindContoursParametersValues()
        {
            MyWindow.SetFilterPar();
            MyWindow.MyRegionManager.WriteParRegion(MyPxFindContours.CameraRegion);
            MyWindow.MyBorderManager.WriteParBorder(MyPxFindContours.Border);
            MyPage.CmbIOMode.SelectedIndex = (int)MyPxFindContours.RemoveInsideOutsideMode;
            MyPage.CmbChainMode.SelectedIndex = MyPxFindContours.ChainApproxMethod - 1;
            _PutInText(MyPage.TxtGcodeStart, PxFileExport.GcodeExport.GcodeStart);
            _PutInText(MyPage.TxtGcodeEnd, PxFileExport.GcodeExport.GcodeEnd);
            _PutInText(MyPage.TxtGcodeToolUp, PxFileExport.GcodeExport.GcodeToolUp);
            _PutInText(MyPage.TxtGcodeToolDown, PxFileExport.GcodeExport.GcodeToolDown);
            MyPage.CheckInvertX.IsChecked = PxFileExport.GcodeExport.InvertAxisX;
            MyPage.CheckInvertY.IsChecked = PxFileExport.GcodeExport.InvertAxisY;
            MyPage.CheckDxfInvertX.IsChecked = PxFileExport.DxfExport.InvertAxisX;
            MyPage.CheckDxfInvertY.IsChecked = PxFileExport.DxfExport.InvertAxisY;
        }

        void _SetParamatersValues()
        {
            _SetFindContoursParametersValues();
            _EnableEvents();
        }

        /// <summary>
        /// Border callback given to the window; the model is changed only when the border manager
        /// accepts the input.
        /// </summary>
        bool SetBorder()
        {
            PxBorder _Border;
            if (!MyWindow.MyBorderManager.PutBorder(out _Border))
                return false;
            MyPxFindContours.Border = _Border;
            return true;
        }

        /// <summary>
        /// Region callback given to the window; the model is changed only when the region manager
        /// accepts the rectangle.
        /// </summary>
        internal bool SetCameraRegion()
        {
            Rectangle _Rect;
            bool _IsValidate = MyWindow.MyRegionManager.PutRegion(out _Rect);
            if (!_IsValidate)
                return false;
            MyPxFindContours.CameraRegion = _Rect;
            return true;
        }

        internal void DrawCameraRegion()
        {
            MyWindow.MyRegionManager.DrawCameraRegion(MyPxFindContours.CameraRegion);
        }

        /// <summary>
        /// Must remove the same handlers that _EnableEvents adds; a handler missing here would be
        /// added again on every activation.
        /// </summary>
        void _DisableEvents()
        {
            MyWindow.DisableEvents();
            MyPage.CmbIOMode.SelectionChanged -= CmbIOMode_SelectionChanged;
            MyPage.CmbChainMode.SelectionChanged -= CmbChainMode_SelectionChanged;
            MyPage.BtnAcqImage.Click -= BtnAcqImage_Click;
            MyPage.BtnRefreshImage.Click -= BtnRefreshImage_Click;
            MyPage.BtnEditImage.Click -= BtnEditImage_Click;
            MyPage.BtnDelPath.Click -= BtnDelPath_Click;
            MyPage.BtnUndo.Click -= BtnUndo_Click;
            MyPage.BtnGcodeExport.Click -= BtnGcodeExport_Click;
            MyPage.CheckInvertX.Click -= CheckInvertX_Click;
            MyPage.CheckInvertY.Click -= CheckInvertY_Click;
            MyPage.BtnDxfExport.Click -= BtnDxfExport_Click;
            MyPage.CheckDxfInvertX.Click -= CheckDxfInvertX_Click;
            MyPage.CheckDxfInvertY.Click -= CheckDxfInvertY_Click;
            MyPage.CheckShowHierachy.Click -= CheckShowHierachy_Click;
            MyPage.CheckOnlyPath.Click -= CheckOnlyPath_Click;
        }

        void _EnableEvents()
        {
            MyWindow.EnableEvents();
            MyPage.CmbIOMode.SelectionChanged += CmbIOMode_SelectionChanged;
            MyPage.CmbChainMode.SelectionChanged += CmbChainMode_SelectionChanged;
            MyPage.BtnAcqImage.Click += BtnAcqImage_Click;
            MyPage.BtnRefreshImage.Click += BtnRefreshImage_Click;
            MyPage.BtnEditImage.Click += BtnEditImage_Click;
            MyPage.BtnDelPath.Click += BtnDelPath_Click;
            MyPage.BtnUndo.Click += BtnUndo_Click;
            MyPage.BtnGcodeExport.Click += BtnGcodeExport_Click;
            MyPage.CheckInvertX.Click += CheckInvertX_Click;
            MyPage.CheckInvertY.Click += CheckInvertY_Click;
            MyPage.BtnDxfExport.Click += BtnDxfExport_Click;
            MyPage.CheckDxfInvertX.Click += CheckDxfInvertX_Click;
            MyPage.CheckDxfInvertY.Click += CheckDxfInvertY_Click;
            MyPage.CheckShowHierachy.Click += CheckShowHierachy_Click;
            MyPage.CheckOnlyPath.Click += CheckOnlyPath_Click;
        }

        internal void StartFindContoursTest()
        {
            Utility.StartTest(_GetFrames);
        }

        void _GetFrames()
        {
            try
            {
                // While edit mode has the mouse hooked, no frame is processed, so _Contours and
                // the snapshot do not change under the user's selection.
                if (MouseFunctions.ExternalMouseDown != null)
                    return;
                Mat _Mt = new Mat();
                Image<Bgr, byte> _ImageOut;
                PxCore.PxVisionError _Error;
                // In multi-frame mode the window's captured frame is passed in; otherwise
                // GetContours supplies the frame itself. Either way _Mt receives the frame to
                // display.
                if (Utility.MultiFrame)
                {
                    _FrameCapture = MyWindow.FrameCapture;
                    _Mt = _FrameCapture;
                    _Error = MyWindow.MyVisionDirector.MyFindContours.GetContours(_Mt, out _Contours, out _Mt);
                }
                else _Error = MyWindow.MyVisionDirector.MyFindContours.GetContours(out _Contours, out _Mt);
                MyWindow.GetDataFrame(_Mt, out _ImageOut);
                MyWindow.MyRegionManager.DrawCameraRegionInImage(ref _ImageOut,MyPxFindContours.CameraRegion);

                // A new snapshot is taken only on request: the clean copy goes to _OriginalImage
                // and the annotated copy to _SaveImageOut.
                if (_InternalRefresh)
                {
                    if (!_ShowOnlyPath)
                        _SaveImageOut = _ImageOut.Clone();
                    else _SaveImageOut = new Image<Bgr, byte>(new Size(_ImageOut.Width, _ImageOut.Height));
                    _OriginalImage = _ImageOut.Clone();
                    _DrawContours();
                }

                // With acquisition off the live frame is shown; with it on, the frozen annotated
                // snapshot is shown instead.
                if (!MyWindow.MyVisionDirector.MyFindContours.AcqImage)
                    MyWindow.PutImageInVision(_ImageOut);
                else MyWindow.PutImageInVision(_SaveImageOut);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Segment between consecutive points, using their integer coordinates; _PathIdx must be
        /// below Points.Count - 1.
        /// </summary>
        LineSegment2D _GetLine(int _ContoursIdx,int _PathIdx)
        {
            LineSegment2D _Line = new LineSegment2D()
            {
                P1 = new Point(_Contours[_ContoursIdx].Points[_PathIdx].Xint,
                                            _Contours[_ContoursIdx].Points[_PathIdx].Yint),
                P2 = new Point(_Contours[_ContoursIdx].Points[_PathIdx + 1].Xint,
                                            _Contours[_ContoursIdx].Points[_PathIdx + 1].Yint)
            };
            return _Line;
        }

        void _DrawContours()
        {
            if (_Contours == null)
                return;

            // The flag is cleared only when there are contours, so a refresh requested before the
            // first result stays pending.
            _InternalRefresh = false;
            Bgr[] _ColorDrawing = new Bgr[2];
            int _Thick;

            // Alternates the two colours per segment. It is not reset between contours, so the
            // alternation carries on from one path to the next.
            int _LineIdx = 0;

            for (int _Row = 0; _Row < _Contours.Count; _Row++)
            {
                if (_Contours[_Row].IsDeleted)
                    continue;
                if (!_Contours[_Row].IsSelected)
                {
                    // Unselected paths alternate red and yellow segments 2 pixels thick, while
                    // selected paths are solid blue 3 pixels thick.
                    _ColorDrawing[0] =  new Bgr(0.0,0.0,255.0);
                    _ColorDrawing[1] = new Bgr(0.0, 255.0, 255.0);
                    _Thick = 2;
                }
                else
                {
                    _ColorDrawing[0] = new Bgr(255.0, 0.0, 0.0);
                    _ColorDrawing[1] = new Bgr(255.0, 0.0, 0.0);
                    _Thick = 3;
                }

                 // Only consecutive point pairs are joined, so no closing segment from the last
                 // point back to the first is drawn.
                 for (int _idx = 0; _idx < _Contours[_Row].Points.Count - 1; _idx++)
                {
                    LineSegment2D _Line = _GetLine(_Row, _idx);
                    _SaveImageOut.Draw(_Line, _ColorDrawing[_LineIdx++], _Thick);
                    _LineIdx &= 1;
                }

                if (_ShowHierachy)
                {
                    // The hierarchy label is placed at the middle point; for example, 7 points
                    // give index 3.
                    int _Mid = (_Contours[_Row].Points.Count / 2);
                    int _X = (int)_Contours[_Row].Points[_Mid].X;
                    int _Y = (int)_Contours[_Row].Points[_Mid].Y;
                    _SaveImageOut.Draw(_Contours[_Row].Hierachy.ToString(),new Point(_X,_Y), FontFace.HersheyDuplex, 1,new Bgr(0,255,0), 2);
                }

            }            
        }

        /// <summary>
        /// Each slider's fourth argument names a setting on the contour finder; FromHierachy and
        /// ToHierachy are the values the hierarchy handlers read back.
        /// </summary>
        void _SetSlider()
        {
            _SliderMinLen = new SliderSetting(MyWindow, MyPxFindContours, MyPage.GridMinLen, "MinLength",
                "Min Length", 0, 10000, 0, 0, "0", null);
            _SliderMaxLen = new SliderSetting(MyWindow, MyPxFindContours, MyPage.GridMaxLen, "MaxLength",
                "Max Length", 0, 10000, 0, 0, "0", null);
            _SliderInsideOutSide = new SliderSetting(MyWindow, MyPxFindContours, MyPage.GridInsideOutside, "InsideOutSideAreaTolerance",
                  "In/Out Tolerance", 0, 100, 0, 0, "0", null);
            _SliderSmoothing = new SliderSetting(MyWindow, MyPxFindContours, MyPage.GridSmoothing, "Smoothing",
                  "Smoothing", 0, 1, 0, 3, "0", null);
            _SliderNurbsRes = new SliderSetting(MyWindow, MyPxFindContours, MyPage.GridNurbsRes, "NurbsRes",
                  "Nurbs Res", 0, 100, 0, 3, "0", null);
            _SliderBezierResolution = new SliderSetting(MyWindow, MyPxFindContours, MyPage.GridBezier, "BezierResolution",
                  "Bezier Res", 1, 100, 0, 3, "0", null);
            _SliderBezierSmoothValue = new SliderSetting(MyWindow, MyPxFindContours, MyPage.GridBezierSmoothValue, "BezierSmoothValue",
                  "Bezier Smooth", 0, 5, 0, 3, "0", null);
            _SliderBezierMinLen = new SliderSetting(MyWindow, MyPxFindContours, MyPage.GridBezierMinLen, "BezierMinLen",
                  "Bezier Min Len", 0.1, 20, 0,3, "0", null);
            _SliderPolyLineRes = new SliderSetting(MyWindow, MyPxFindContours, MyPage.GridPolyLineRes, "PolyLineRes",
                  "PolyLine Res", 0,0.01, 0, 5, "0", null);
            _SliderAngleLine = new SliderSetting(MyWindow, MyPxFindContours, MyPage.GridAngleLine, "AngleLineReduction",
                  "Angle Line Red", 0,90, 0, 3, "0", null);
            _SliderMinLengthLine = new SliderSetting(MyWindow, MyPxFindContours, MyPage.GridMinLengthLine, "MinLengthReduction",
                  "Len Line Red", 0,100, 0, 3, "0", null);
            _SliderSplineOrder = new SliderSetting(MyWindow, MyPxFindContours, MyPage.GridSplineOrder, "SplineOrder",
                  "Spline Order",2,7, 1, 0);
            _SliderFromH = new SliderSetting(MyWindow, MyPxFindContours, MyPage.GridFromH, "FromHierachy",
                  "From H", -1, 100, 1, 0, "-1", null);
            _SliderToH = new SliderSetting(MyWindow, MyPxFindContours, MyPage.GridToH, "ToHierachy",
                  "To H", -1, 100, 1, 0, "-1", null);
            // All sliders except the hierarchy pair share one callback; From and To get handlers
            // that keep their order.
            _SliderMinLen.SliderChanged = _SliderChanged;
            _SliderMaxLen.SliderChanged = _SliderChanged;
            _SliderInsideOutSide.SliderChanged = _SliderChanged;
            _SliderSmoothing.SliderChanged = _SliderChanged;
            _SliderNurbsRes.SliderChanged = _SliderChanged;
            _SliderBezierResolution.SliderChanged = _SliderChanged;
            _SliderBezierSmoothValue.SliderChanged = _SliderChanged;
            _SliderBezierMinLen.SliderChanged = _SliderChanged;
            _SliderPolyLineRes.SliderChanged = _SliderChanged;
            _SliderAngleLine.SliderChanged = _SliderChanged;
            _SliderMinLengthLine.SliderChanged = _SliderChanged;
            _SliderSplineOrder.SliderChanged = _SliderChanged;
            _SliderFromH.SliderChanged = _SliderFromHChanged;
            _SliderToH.SliderChanged = _SliderToHChanged;
            // These sliders cover small ranges, such as 0 to 0.01 for polyline resolution, so
            // their large-change step is made fine.
            _SliderNurbsRes.SliderValue.LargeChange = 0.01;
            _SliderPolyLineRes.SliderValue.LargeChange = 0.0001;
            _SliderSmoothing.SliderValue.LargeChange = 0.01;
            _SliderBezierResolution.SliderValue.LargeChange = 0.01;
            _SliderBezierSmoothValue.SliderValue.LargeChange = 0.01;
            _SliderBezierMinLen.SliderValue.LargeChange = 0.01;
            _SliderAngleLine.SliderValue.LargeChange = 0.1;
            _SliderMinLengthLine.SliderValue.LargeChange = 0.01;
            // Releasing the mouse on any slider also requests a refresh, in addition to the
            // value-change callbacks.
            _SliderSmoothing.SliderValue.PreviewMouseUp += SliderValue_PreviewMouseUp;
            _SliderMinLen.SliderValue.PreviewMouseUp += SliderValue_PreviewMouseUp;
            _SliderMaxLen.SliderValue.PreviewMouseUp += SliderValue_PreviewMouseUp;
            _SliderInsideOutSide.SliderValue.PreviewMouseUp += SliderValue_PreviewMouseUp;
            _SliderNurbsRes.SliderValue.PreviewMouseUp += SliderValue_PreviewMouseUp;
            _SliderBezierResolution.SliderValue.PreviewMouseUp += SliderValue_PreviewMouseUp;
            _SliderBezierSmoothValue.SliderValue.PreviewMouseUp += SliderValue_PreviewMouseUp;
            _SliderBezierMinLen.SliderValue.PreviewMouseUp += SliderValue_PreviewMouseUp;
            _SliderPolyLineRes.SliderValue.PreviewMouseUp += SliderValue_PreviewMouseUp;
            _SliderAngleLine.SliderValue.PreviewMouseUp += SliderValue_PreviewMouseUp;
            _SliderMinLengthLine.SliderValue.PreviewMouseUp += SliderValue_PreviewMouseUp;
            _SliderSplineOrder.SliderValue.PreviewMouseUp += SliderValue_PreviewMouseUp;
            _SliderFromH.SliderValue.PreviewMouseUp += SliderValue_PreviewMouseUp;
            _SliderToH.SliderValue.PreviewMouseUp += SliderValue_PreviewMouseUp;
        }
    }
}
