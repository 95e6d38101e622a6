/*
 * Runs the settings tab for color object detection. It links the page controls to the selected
 * entry in a shared list of detector settings held by
 * MyWindow.MyVisionDirector.MyObjectsColorDetector: sliders, area and mode check boxes, the region
 * and border panels, the HSV and RGB pickers, and the index combo. Turning Activate on starts
 * capture with _StartObjectsColorDetectorTest, so each new frame passes through _GetFrames and
 * GetDataObjectsColorDetector, and _ShowDraw then draws overlays, fills the result labels and puts
 * the image in the vision view. IndexObjectsColorDetector is the shared state every handler writes
 * through, and -1 means no entry is selected. Control handlers are attached only by _EnableEvents
 * and removed by _DisableEvents, so those two calls must stay paired.
 */
namespace SyleLix
{
    using ImageDraw;
    using NorreVo;
    using System;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Controls;
    using Emgu.CV;
    using Emgu.CV.Structure;

    /// <summary>
    /// A settings tab built on BaseTab. BaseTab's own Activate is kept in step by the Activate
    /// property declared here.
    /// </summary>
    public class ObjectsColorDetector : BaseTab
    {
        /// <summary>
        /// The sliders hold no values of their own. _SetSlider creates them, and ShowData points
        /// each one at a property of the selected settings entry.
        /// </summary>
        private SliderSetting _SliderMinArea = null;        // Object Min Area

        private SliderSetting _SliderMaxArea = null;        // Object Max Area
        
        private SliderSetting _SliderRectWidth = null;      //Object Rect Width
        
        private SliderSetting _SliderRectHeight = null;     //Object Rect Height

        private SliderSetting _SliderRectWTolerance = null; //Object Rect Width Tolerance
        
        private SliderSetting _SliderRectHTolerance = null; //Object Rect Height Tolerance
        
        /// <summary>
        /// Diameter slider with range 0 to 2500, bound by ShowData to CircleDiameterDetected.
        /// </summary>
        private SliderSetting _SliderCircleDiamater = null;
        
        /// <summary>
        /// Diameter tolerance slider with range 0 to 100, bound by ShowData to DiameterTolerance.
        /// </summary>
        private SliderSetting _SliderDiamaterTolerance = null;

        private ComboCount _ComboCount = null;              //ObjectsColorDetector Index control
        
        private StandardButtons _BtnDef = null;             //Exit / Defaults buttons
        
        /// <summary>
        /// Set once in the constructor. MyPage and the settings list are reached through it on
        /// every access.
        /// </summary>
        private readonly MainWindow MyWindow;               //Reference to the Main Window        

        /// <summary>
        /// In multi-frame mode _GetFrames replaces this with the window's current frame. The Mat
        /// made in the constructor is only the starting value.
        /// </summary>
        private Mat _FrameCapture = null;                   //Image capture source in Mat format

        /// <summary>
        /// Set by GetDataObjectsColorDetector from the image the detector returns. _ShowDraw draws
        /// on it when the color image box is checked and capture is running or not in multi-frame
        /// mode.
        /// </summary>
        private Image<Bgr, byte> _Original = null;          //Original image

        private ObjectsRegion _Region = null;               //Object Region

        private ObjectsBorder _Border = null;               //Object Border

        /// <summary>
        /// One grayscale detection image per settings entry, indexed like the settings list.
        /// _ShowDraw converts the one at IndexObjectsColorDetector to Bgr when the color image box
        /// is off.
        /// </summary>
        private Image<Gray, byte>[] _FrameDetection;        //Color Object Image source after the detection

        /// <summary>
        /// Clone of the first detection image, taken by _GetFrames. _ShowDraw shows it without
        /// overlays when capture is stopped in multi-frame mode.
        /// </summary>
        private Image<Gray, byte> _OffImage = null;         //Memory for true image calls

        /// <summary>
        /// Backing value of Activate. Its setter writes it last.
        /// </summary>
        private bool _Activate = false;                     //ObjectsColorDetector Activated 

        /// <summary>
        /// Either -1 for no selection or an index into GetObjectsColorDetectorSet.
        /// </summary>
        private int _IndexObjectsColorDetector;             //ObjectsColorDetector Index Selected

        /// <summary>
        /// When true, _ShowDraw draws on the color frame instead of on the converted detection
        /// mask.
        /// </summary>
        private bool _ColorImage = false;

        /// <summary>
        /// Passed to DetectorDraw.DrawObjectsColorDetector to choose whether contours are drawn.
        /// </summary>
        private bool _ShowContour = false;

        /// <summary>
        /// Passed to DetectorDraw.DrawObjectsColorDetector to choose whether each object's
        /// minimum-area rectangle is drawn.
        /// </summary>
        private bool _ShowMinAreaRect = false;

        private readonly bool _PixelMM = false;

        /// <summary>
        /// Builds the page helpers and subscribes to the window and grid events. The handlers for
        /// the individual controls are attached later, by _EnableEvents, when the tab is activated.
        /// </summary>
        public ObjectsColorDetector(MainWindow _MyWindow) : base(_MyWindow)
        {
            MyWindow = _MyWindow;

            _FrameCapture = new Mat();

            _Translate();

            _SetObjectsRegion();    

            _SetObjectsBorder();

            // Must come after _SetObjectsRegion, because the -1 branch of the setter calls
            // _EnableDisableButtons, which uses _Region. The sliders are still null at this point,
            // which is fine only because ShowData returns early for -1.
            IndexObjectsColorDetector = -1;                //current object display isn't valid

            _SetCombo();                                   //Set the ObjectColor Detector Index Selected combo  

            _SetSlider();                                  //Set all slider

            _SetDefaultBtn();

            //External events
            MyWindow.MenuClose += MyWindow_MenuClose;
            // Both size handlers unsubscribe themselves on their first call, so slider setup runs
            // once per grid.
            MyPage.GridRgb.SizeChanged += GridRgb_SizeChanged;
            MyPage.GridHsv.SizeChanged += GridHsv_SizeChanged;
        }

        //Force the download of the slider at the right time or they may go out of the box
        private void GridHsv_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Builds the HSV sliders once the grid has a real size, then removes this handler so
            // later resizes do not rebuild them.
            MyPage.SetHsvSliders();
            MyPage.GridHsv.SizeChanged -= GridHsv_SizeChanged;
        }

        //Force the download of the slider at the right time or they may go out of the box
        private void GridRgb_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Same one-shot setup as the HSV grid, for the RGB sliders.
            MyPage.SetRgbSliders();
            MyPage.GridRgb.SizeChanged -= GridRgb_SizeChanged;
        }

        #region Events     
        //get hsv value by mouse
        private void BtnGetHsv_Click(object sender, RoutedEventArgs e)
        {
            // Starts a mouse pick on the image. The picked HSV range comes back through
            // _GetValuesHsv, which stores it in the selected entry and refreshes the page.
            MouseFunctions.HSVFunction(null, new MouseFunctions.DMouseMove(MouseFunctions.GetRectangleMouseMove), MyPage.BtnGetHsv, _GetValuesHsv);
        }

        //get rbg value by mouse
        private void BtnGetRgb_Click(object sender, RoutedEventArgs e)
        {
            // Same as the HSV pick, with _GetValuesRgb as the callback.
            MouseFunctions.RGBFunction(null, new MouseFunctions.DMouseMove(MouseFunctions.GetRectangleMouseMove), MyPage.BtnGetRgb, _GetValuesRgb);
        }

        //Remove the border around the objects detected 
        private void CheckShowContour_Unchecked(object sender, RoutedEventArgs e)
        {
            // Only changes the flag. The next _ShowDraw uses it.
            _ShowContour = false;
        }

        //show border around the objects detected 
        private void CheckShowContour_Checked(object sender, RoutedEventArgs e)
        {
            _ShowContour = true;
        }

        #region Button  

        /// <summary>
        /// Assigned to _Region.GetRegionByMouse by _EnableEvents. The drawn rectangle goes to
        /// _GetRegionRect, with 2 pixels of tolerance.
        /// </summary>
        private void RectRegionByMouse(Button _Btn)             //get region rect "x,y,w,h" by mouse input                        
        {
            Utility.GetByMouse(_Btn, _GetRegionRect, 2);                       
        }

        /// <summary>
        /// The drawn rectangle goes to _GetWHRect, which keeps only its width and height.
        /// </summary>
        private void BtnRectWHByMouse_Click(object sender, RoutedEventArgs e)       //get object W and H rect by mouse input 
        {
            Utility.GetByMouse(MyPage.BtnRectWHByMouse, _GetWHRect, 2);        // 2 pixels of error are considered for the line
        }

        /// <summary>
        /// The drawn shape goes to _GetRadiusCircle, which turns it into a diameter.
        /// </summary>
        private void BtnCircleRadiusByMouse_Click(object sender, RoutedEventArgs e)     //get object circle diameter by mouse input  
        {
            Utility.GetByMouse(MyPage.BtnCircleRadiusByMouse, _GetRadiusCircle, 4);        // 4 pixels of error are considered for the line
        }
        #endregion Button

        /// <summary>
        /// Only changes the flag. It takes effect at the next _ShowDraw.
        /// </summary>
        private void CheckShowRect_Unchecked(object sender, RoutedEventArgs e)
        {
            _ShowMinAreaRect = false;
        }

        private void CheckShowRect_Checked(object sender, RoutedEventArgs e)
        {
            _ShowMinAreaRect = true;
        }

        #region Check

        /// <summary>
        /// Chooses between the color frame and the detection mask at the next _ShowDraw.
        /// </summary>
        private void CheckColorImage_Unchecked(object sender, RoutedEventArgs e)
        {
            _ColorImage = false;
        }

        private void CheckColorImage_Checked(object sender, RoutedEventArgs e)
        {
            _ColorImage = true;
        }

        #endregion Check

        #region Region Rectangle parameters

        private void BtnSetRegion_Click(object sender, RoutedEventArgs e)   //Save Region Rectangle parameters    
        {
            _SetRegion();                                                   //Save Region Rectangle parameters
        }

        /// <summary>
        /// Assigned to both _Region.SetButtonRegion and _Region.DisableButtonRegion by
        /// _EnableEvents.
        /// </summary>
        private void SetButtonRegion()
        {
            _SetRegion();                                                   //Save Region Rectangle parameters 
        }

        /// <summary>
        /// Assigned to _Border.SetButtonBorder and _Border.DisableButtonBorder by _EnableEvents. It
        /// writes the border into the selected entry only.
        /// </summary>
        private void SetButtonBorder()
        {
            _SetBorder();                                                   //Save Border parameters 
        }
        #endregion Region Rectangle parameters

        //Close all if user open other tab page
        private void MyWindow_MenuClose(object sender, EventArgs e)
        {
            // Setting Activate to false detaches this page's handlers through _DisableEvents.
            if (Activate)
                Activate = false;
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            _AddObjectsColorDetector();
        }

        /// <summary>
        /// Buttons are enabled when the flag is false and disabled when it is true.
        /// </summary>
        private void MyWindow_CaptureStartStop(object sender, bool e)
        {
            _EnableDisableButtons(!e);
        }

        private void MyWindow_CaptureIsFinished(object sender, bool e)
        {
            _ShowDraw();                                //only if Test is finished
        }

        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            _RemoveObjectsColorDetector();           
        }

        /// <summary>
        /// Clears the selected entry's data, then Utility's internal data.
        /// </summary>
        private void BtnResetData_Click(object sender, RoutedEventArgs e)
        {
            GetObjectsColorDetectorSet[IndexObjectsColorDetector].ResetData();

            Utility.ResetInternalData();
        }

        /// <summary>
        /// The three area boxes act as one radio group. The clicked box is forced on. If its type
        /// is already set, nothing else changes; otherwise the other two boxes are cleared and
        /// AreaType is updated.
        /// </summary>
        private void CheckFreeArea_Click(object sender, RoutedEventArgs e)
        {
            // Checking it again means a click on a box that is already checked cannot leave it
            // unchecked.
            MyPage.CheckFreeArea.IsChecked = true;

            if(GetObjectsColorDetectorSet[IndexObjectsColorDetector].AreaType == NorreVo.PxObiectsSet.TypeArea.Free)
                return;

            MyPage.CheckRectArea.IsChecked = false;
            MyPage.CheckCircleArea.IsChecked = false;

            GetObjectsColorDetectorSet[IndexObjectsColorDetector].AreaType = NorreVo.PxObiectsSet.TypeArea.Free;
        }

        /// <summary>
        /// Same pattern as CheckFreeArea_Click, for the Rectangle type.
        /// </summary>
        private void CheckRectArea_Click(object sender, RoutedEventArgs e)
        {
            MyPage.CheckRectArea.IsChecked = true;

            if (GetObjectsColorDetectorSet[IndexObjectsColorDetector].AreaType == NorreVo.PxObiectsSet.TypeArea.Rectangle)
                return;

            MyPage.CheckFreeArea.IsChecked = false;
            MyPage.CheckCircleArea.IsChecked = false;

            GetObjectsColorDetectorSet[IndexObjectsColorDetector].AreaType = NorreVo.PxObiectsSet.TypeArea.Rectangle;
        }

        private void CheckRGBHSV_Click(object sender, RoutedEventArgs e)
        {
            _SetRgbHsvTab();
        }

        /// <summary>
        /// Same pattern as CheckFreeArea_Click, for the Circle type.
        /// </summary>
        private void CheckCircleArea_Click(object sender, RoutedEventArgs e)
        {
            MyPage.CheckCircleArea.IsChecked = true;

            if (GetObjectsColorDetectorSet[IndexObjectsColorDetector].AreaType == NorreVo.PxObiectsSet.TypeArea.Circle)
                return;

            MyPage.CheckFreeArea.IsChecked = false;
            MyPage.CheckRectArea.IsChecked = false;

            GetObjectsColorDetectorSet[IndexObjectsColorDetector].AreaType = NorreVo.PxObiectsSet.TypeArea.Circle;
        }



        /// <summary>
        /// Copies the HSV picker range into the selected entry. Hue is halved after it is copied,
        /// so a picker hue of 300 is stored as 150, and ShowData doubles it back when showing it.
        /// Saturation and value are copied unchanged.
        /// </summary>
        private void HsvColors_DataChanged(object sender, EventArgs e)
        {
            GetObjectsColorDetectorSet[IndexObjectsColorDetector].HminValue = MyPage.HsvColors.HminValue;
            GetObjectsColorDetectorSet[IndexObjectsColorDetector].HmaxValue = MyPage.HsvColors.HmaxValue;

            GetObjectsColorDetectorSet[IndexObjectsColorDetector].HminValue /= 2.0;     //see base name
            GetObjectsColorDetectorSet[IndexObjectsColorDetector].HmaxValue /= 2.0;     //see base name

            GetObjectsColorDetectorSet[IndexObjectsColorDetector].SminValue = MyPage.HsvColors.SminValue;
            GetObjectsColorDetectorSet[IndexObjectsColorDetector].SmaxValue = MyPage.HsvColors.SmaxValue;

            GetObjectsColorDetectorSet[IndexObjectsColorDetector].VminValue = MyPage.HsvColors.VminValue;
            GetObjectsColorDetectorSet[IndexObjectsColorDetector].VmaxValue = MyPage.HsvColors.VmaxValue;
        }

        /// <summary>
        /// Copies the RGB picker range into the selected entry, channel by channel, without
        /// scaling.
        /// </summary>
        private void RgbColors_DataChanged(object sender, EventArgs e)
        {
            GetObjectsColorDetectorSet[IndexObjectsColorDetector].RminValue = MyPage.RgbColors.RminValue;
            GetObjectsColorDetectorSet[IndexObjectsColorDetector].RmaxValue = MyPage.RgbColors.RmaxValue;
            
            GetObjectsColorDetectorSet[IndexObjectsColorDetector].GminValue = MyPage.RgbColors.GminValue;
            GetObjectsColorDetectorSet[IndexObjectsColorDetector].GmaxValue = MyPage.RgbColors.GmaxValue;

            GetObjectsColorDetectorSet[IndexObjectsColorDetector].BminValue = MyPage.RgbColors.BminValue;
            GetObjectsColorDetectorSet[IndexObjectsColorDetector].BmaxValue = MyPage.RgbColors.BmaxValue;
        }
        #endregion Events
        /// <summary>
        /// When true, _ShowDraw multiplies positions and sizes by the camera's ConversionFactorMM
        /// and area by its square. It also rounds to 3 decimals instead of whole numbers.
        /// </summary>
        internal bool PixelMM { set; get; } = false;

        //region get-set...............................
        /// <summary>
        /// local get the ObjectsColorDetectorSetting 
        /// </summary>
        internal System.Collections.Generic.List<PxObjectsColorDetectorSet> GetObjectsColorDetectorSet
        {
            // Returns the director's list object itself, so Add and RemoveAt through it change the
            // stored settings directly.
            get { return MyWindow.MyVisionDirector.MyObjectsColorDetector.GetObjectsColorDetectorSetted; }
        }

        //ObjectsColorDetectorSetting selected     
        internal int IndexObjectsColorDetector
        {
            get { return _IndexObjectsColorDetector; }
            // -1 always runs its branch: it hides the grid, shows ** and disables the buttons.
            // Setting the current value again returns early. Any other value shows the grid,
            // labels it one-based (index 2 shows 3) and enables the buttons only while capture is
            // stopped. ShowData then refreshes every control.
            set
            {
                if (value == -1)                                      //set dafault, Setting grid hidden
                {
                    MyPage.GridSetObjectsColorDetector.Visibility = Visibility.Hidden;
                    MyPage.LblIdxObjectsColorDetector.Content = "**";
                    _EnableDisableButtons(false);
                }
                else if (value == _IndexObjectsColorDetector)
                    return;
                else
                {
                    MyPage.GridSetObjectsColorDetector.Visibility = Visibility.Visible;

                    if(!MyWindow.CaptureIsStart)
                        _EnableDisableButtons(true);
                    
                    MyPage.LblIdxObjectsColorDetector.Content = (value + 1).ToString();
                }

                _IndexObjectsColorDetector = value;
                // HsvColors may not exist yet while the page is being built, and ShowData uses it
                // without a check.
                if (MyPage.HsvColors == null)
                    return;

                ShowData();
            }
        }

        private void _EnableDisableButtons(bool _Value)             //set Region and color buttons enable
        {
            // _Region enables or disables its own buttons, and the rest are page buttons. Called
            // by the index setter and by capture start/stop.
            _Region.EnableDisableButtons(_Value);

            MyPage.BtnAdd.IsEnabled = _Value;
            MyPage.BtnRemove.IsEnabled = _Value;

            MyPage.BtnRectWHByMouse.IsEnabled = _Value;
            MyPage.BtnCircleRadiusByMouse.IsEnabled = _Value;
            MyPage.BtnGetHsv.IsEnabled = _Value;
            MyPage.BtnGetRgb.IsEnabled = _Value;
        }

        /// <summary>
        /// true if this page is activated...
        /// </summary>
        internal bool Activate
        {
            get => _Activate;
            // Turning off detaches the handlers. Turning on resets the selection, starts capture
            // with the frame callback, applies filter parameters and attaches handlers, selects
            // entry 0 if any entries exist, draws, and registers Redraw and SetBorder with other
            // parts of the window.
            set
            {
                // Keeps BaseTab's activation state in step. This runs before either branch.
                base.Activate = value;

                if (!value)                                     //if exit from this page.....
                    _DisableEvents();
                else
                {
                    // Forces the -1 path, so the grid stays hidden unless an entry is selected
                    // below.
                    IndexObjectsColorDetector = -1;

                    // _StartObjectsColorDetectorTest hands _GetFrames to Utility as the per-frame
                    // callback.
                    MyWindow.StartAll(_StartObjectsColorDetectorTest, MyWindow.ObjectsColorDetectorTab);

                    _SetParamatersValues();

                    MyWindow.AllFilters = true;

                    if (MyWindow.MyVisionDirector.MyObjectsColorDetector.ObjectsColorDetectorNumber > 0)
                    {
                        // Sets the combo and also calls _IndexChanged(0) directly, so ShowData
                        // runs for entry 0 at this point.
                        _ComboCount.SelectedIndex = 0;
                        _IndexChanged(0);
                    }

                    _ShowDraw();

                    // Lets ElementManipulation call Redraw to refresh both the image and the
                    // controls.
                    ElementManipulation.Redraw = Redraw;

                    MyWindow.DisableAllRegion();
                    // Border placement from the window now goes through SetBorder to
                    // ObjectsColorDetectorCs.Border.
                    MyWindow.SetBorder = SetBorder;
                }
                // Written after the branches, so during the on branch Activate still reads the old
                // value.
                _Activate = value;
            }
        }

        /// <summary>
        /// local the Page Grid
        /// </summary>
        private ObjectsColorDetectorPage MyPage          
        {
            get { return MyWindow.MyObjectsColorDetectorPage; }
        }
        //private...............................................

        #region Tab...........................................

        private void _SetRgbHsvTab()
        {
            // Both tabs are disabled first, and only the one that matches the box is enabled
            // again. Checked means DetectionMode 1 and tab 1 (RGB); unchecked means mode 0 and tab
            // 0 (HSV).
            MyPage.TypeRGB.IsEnabled = MyPage.TypeHSV.IsEnabled = false;

            if (MyPage.CheckRGBHSV.IsChecked == true)
            {
                GetObjectsColorDetectorSet[IndexObjectsColorDetector].DetectionMode = 1;               //Bgr

                MyPage.TypeRGB.IsEnabled = true;
                MyPage.TabHsvRgb.SelectedIndex = 1;
            }
            else
            {
                GetObjectsColorDetectorSet[IndexObjectsColorDetector].DetectionMode = 0;               //Hsv

                MyPage.TypeHSV.IsEnabled = true;
                MyPage.TabHsvRgb.SelectedIndex = 0;
            }
        }

        #endregion Tab

        /// <summary>
        /// Callback of the HSV mouse pick. Hue is stored as received, and saturation and value are
        /// cast to byte. ShowData then pushes the new range to the page.
        /// </summary>
        private void _GetValuesHsv(int _Hmin, int _Hmax, int _Smin, int _Smax, int _Vmin, int _Vmax)
        {
            GetObjectsColorDetectorSet[IndexObjectsColorDetector].HminValue = _Hmin;
            GetObjectsColorDetectorSet[IndexObjectsColorDetector].HmaxValue = _Hmax;
            GetObjectsColorDetectorSet[IndexObjectsColorDetector].SminValue = (byte)_Smin;
            GetObjectsColorDetectorSet[IndexObjectsColorDetector].SmaxValue = (byte)_Smax;
            GetObjectsColorDetectorSet[IndexObjectsColorDetector].VminValue = (byte)_Vmin;
            GetObjectsColorDetectorSet[IndexObjectsColorDetector].VmaxValue = (byte)_Vmax;

            ShowData();
        }

        /// <summary>
        /// Callback of the RGB mouse pick. The bytes are stored unchanged, then ShowData refreshes
        /// the controls.
        /// </summary>
        private void _GetValuesRgb(byte _Rmin, byte _Rmax, byte _Gmin, byte _Gmax, byte _Bmin, byte _Bmax)
        {
            GetObjectsColorDetectorSet[IndexObjectsColorDetector].RminValue = _Rmin;
            GetObjectsColorDetectorSet[IndexObjectsColorDetector].RmaxValue = _Rmax;
            GetObjectsColorDetectorSet[IndexObjectsColorDetector].GminValue = _Gmin;
            GetObjectsColorDetectorSet[IndexObjectsColorDetector].GmaxValue = _Gmax;
            GetObjectsColorDetectorSet[IndexObjectsColorDetector].BminValue = _Bmin;
            GetObjectsColorDetectorSet[IndexObjectsColorDetector].BmaxValue = _Bmax;

            ShowData();
        }

        /// <summary>
        /// Returns false, changing nothing, when the border manager gives no border. Otherwise it
        /// writes to ObjectsColorDetectorCs.Border, not to the selected settings entry as
        /// _SetBorder does.
        /// </summary>
        internal bool SetBorder()
        {
            if (!MyWindow.MyBorderManager.PutBorder(out PxBorder _Border))
                return false;

            MyWindow.MyVisionDirector.MyObjectsColorDetector.ObjectsColorDetectorCs.Border = _Border;

            return true;
        }

        private void _Exit()                                //button exit
        {
            Activate = false;
        }

        private void _Default()                             //button default 
        {
            SetDefaultObjectsColorDetector();
        }

        private void _SetDefaultBtn()
        {                                            //set button defaults labels
            // _Exit and _Default are handed to StandardButtons as the actions of its buttons.
            _BtnDef = new StandardButtons(MyWindow, MyPage.BtnDefGrid, _Exit, _Default);
        }

        private void _SetObjectsRegion()
        {
            _Region = new ObjectsRegion(MyWindow, MyPage.GridRegion);  
        }

        private void _SetObjectsBorder()
        {
            _Border = new ObjectsBorder(MyWindow, MyPage.GridBorder);
        }

        /// <summary>
        /// Only builds the sliders. ShowData binds each one to a property of the selected entry
        /// through SetTarget.
        /// </summary>
        private void _SetSlider()
        {                                            //set all sliders
            _SliderMinArea = new SliderSetting(MyWindow, null, MyPage.GridMinArea, null, "Min Area", 0, 300000, 1);     
            
            _SliderMaxArea = new SliderSetting(MyWindow, null, MyPage.GridMaxArea, null, "Max Area", 0, 5000000, 1);   

            _SliderRectWidth = new SliderSetting(MyWindow, null, MyPage.GridRectangleWidth, null, "Width", 0, 5000, 1);
            
            _SliderRectHeight = new SliderSetting(MyWindow, null, MyPage.GridRectangleHeigth, null, "Height", 0, 5000, 1);

            _SliderRectWTolerance = new SliderSetting(MyWindow, null, MyPage.GridRectWTolerance, null, "W %", 0, 100, 1);
            
            _SliderRectHTolerance = new SliderSetting(MyWindow, null, MyPage.GridRectHTolerance, null, "H %", 0, 100, 1);
            
            _SliderCircleDiamater = new SliderSetting(MyWindow, null, MyPage.GridRadius, null, "Diameter", 0, 2500, 1);            
            
            _SliderDiamaterTolerance = new SliderSetting(MyWindow, null, MyPage.GridCircleTolerance, null, "Tolerance", 0, 100, 1);
        }

        /// <summary>
        /// Callback of the region mouse pick. The region panel updates at once. _SetRegion runs
        /// later on the UI dispatcher at Background priority, where it stores the rectangle in the
        /// selected entry and reruns detection.
        /// </summary>
        private bool _GetRegionRect(int _X, int _Y, int _W, int _H)
        {
            _Region.SetRegionPar(new Rectangle(_X, _Y, _W, _H));

            //Invoke then set _SetRegion() if user stop capture OR get a new frame 
            MyPage.LblNrObj.Dispatcher.BeginInvoke((Action)(() =>
                {
                    _SetRegion();
                }), System.Windows.Threading.DispatcherPriority.Background);            
            
            return true;
        }

        /// <summary>
        /// Stores the border panel's values in the selected entry. Does nothing when the panel
        /// reports no valid border.
        /// </summary>
        private void _SetBorder()
        {
            if (!_Border.GetBorder(out PxBorder _NewBorder))
                return;

            GetObjectsColorDetectorSet[IndexObjectsColorDetector].Border = _NewBorder;
        }

        private void _SetRegion()                           //set the interested Region
        {
            // Returns without changes when the panel holds no valid rectangle.
            if (!_Region.GetRegion(out Rectangle _Rect))
                return;

            GetObjectsColorDetectorSet[IndexObjectsColorDetector].SetRegion(_Rect.X, _Rect.Y, _Rect.Width, _Rect.Height);

            // Reruns detection at once, so the new region shows on the image even when capture is
            // stopped.
            _GetFrames();
        }  

        private bool _GetWHRect(int _X, int _Y, int _W, int _H)                      //set objects rects
        {        
            // The position from the mouse is ignored; only width and height are stored.
            GetObjectsColorDetectorSet[IndexObjectsColorDetector].RectWidthDetected = _W;
            GetObjectsColorDetectorSet[IndexObjectsColorDetector].RectHeightDetected = _H;

            ShowData();    
            
            // Puts the button caption back to Rect once the pick is done.
            MyPage.BtnRectWHByMouse.Content = "Rect";

            return true;
        }

        /// <summary>
        /// Turns the drawn box into a diameter. MouseFunctions.GetSquareLen reduces W and H to one
        /// length, which is then doubled, so a length of 30 gives a CircleDiameterDetected of 60.
        /// </summary>
        private bool _GetRadiusCircle(int _X, int _Y, int _W, int _H)                      //set object Radius by diameter
        {
            int _SLen = MouseFunctions.GetSquareLen(_W, _H);

            GetObjectsColorDetectorSet[IndexObjectsColorDetector].CircleDiameterDetected = _SLen * 2;            

            ShowData();

            MyPage.BtnCircleRadiusByMouse.Content = "Circle";

            return true;
        }

        /// <summary>
        /// Clears all four boxes, then checks only the area box that matches AreaType, plus the RGB
        /// box when DetectionMode is 1. _SetRgbHsvTab then writes DetectionMode back from that box,
        /// so the stored mode ends up 1 when checked and 0 otherwise.
        /// </summary>
        private void _SetCheck()
        {
            MyPage.CheckFreeArea.IsChecked = false;
            MyPage.CheckRectArea.IsChecked = false;
            MyPage.CheckCircleArea.IsChecked = false;
            MyPage.CheckRGBHSV.IsChecked = false;

            if (GetObjectsColorDetectorSet[IndexObjectsColorDetector].AreaType == NorreVo.PxObiectsSet.TypeArea.Free)
                MyPage.CheckFreeArea.IsChecked = true;

            if (GetObjectsColorDetectorSet[IndexObjectsColorDetector].AreaType == NorreVo.PxObiectsSet.TypeArea.Rectangle) 
                MyPage.CheckRectArea.IsChecked = true;

            if (GetObjectsColorDetectorSet[IndexObjectsColorDetector].AreaType == NorreVo.PxObiectsSet.TypeArea.Circle)
                MyPage.CheckCircleArea.IsChecked = true;

            if (GetObjectsColorDetectorSet[IndexObjectsColorDetector].DetectionMode == 1)
                MyPage.CheckRGBHSV.IsChecked = true;

            _SetRgbHsvTab();
        }

        /// <summary>
        /// Given to ElementManipulation in Activate.
        /// </summary>
        internal void Redraw()
        {
            _ShowDraw();         //draw in vision and set bil fields
            ShowData();           //show slider parameters
        }

        /// <summary>
        /// Restores a button caption and clears the external mouse-down handler.
        /// </summary>
        private void _DisableGetHsv(Button _Btn, string _Text)
        {
            _Btn.Content = _Text;
            MouseFunctions.ExternalMouseDown = null;
        }

        /// <summary>
        /// Does nothing while capture runs. Appends a new default entry, redraws if an entry is
        /// selected, rebuilds the combo for the new count and selects the last item, which is index
        /// 2 when there are now 3 entries.
        /// </summary>
        private void _AddObjectsColorDetector()
        {
            if (MyWindow.CaptureIsStart)                                                            
                return;            

            PxObjectsColorDetectorSet _ObjectsColorDetector = new PxObjectsColorDetectorSet();

            MyWindow.MyVisionDirector.MyObjectsColorDetector.GetObjectsColorDetectorSetted.Add(_ObjectsColorDetector);

            if (IndexObjectsColorDetector != -1)
                _ShowDraw();

            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyObjectsColorDetector.ObjectsColorDetectorNumber);

            _ComboCount.SelectedIndex = MyWindow.MyVisionDirector.MyObjectsColorDetector.ObjectsColorDetectorNumber - 1;
        }

        /// <summary>
        /// Asks for confirmation using the one-based number. On Yes it removes the entry, clears
        /// the selection, rebuilds the combo, selects item 0 if any entries remain, and redraws.
        /// </summary>
        private void _RemoveObjectsColorDetector()
        {
            if (IndexObjectsColorDetector == -1)                          //no valid element selected
                return;

            string _Message = "Remove the ObjectsColorDetector [" + (IndexObjectsColorDetector + 1) + "] ?";

            MessageBoxResult _Result = MessageBox.Show(_Message, "SYLELIX", MessageBoxButton.YesNo, MessageBoxImage.Question,
                MessageBoxResult.Yes, MessageBoxOptions.ServiceNotification);         

            if (_Result == MessageBoxResult.Yes)
            {
                GetObjectsColorDetectorSet.RemoveAt(IndexObjectsColorDetector);

                // Must follow RemoveAt: the old index may now be past the end or point at a
                // different entry.
                IndexObjectsColorDetector = -1;

                _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyObjectsColorDetector.ObjectsColorDetectorNumber);

                if (MyWindow.MyVisionDirector.MyObjectsColorDetector.ObjectsColorDetectorNumber > 0)
                    _ComboCount.SelectedIndex = 0;

                _ShowDraw();
            }
        }
        
        /// <summary>
        /// Called from outside this class. Each call adds one more subscription of
        /// HsvColors_DataChanged.
        /// </summary>
        internal void EnableHSVEventDataChanged()       //change from HSV to RGB
        {
            MyPage.HsvColors.DataChanged += HsvColors_DataChanged;
        }

        /// <summary>
        /// Called from outside this class. Each call adds one more subscription of
        /// RgbColors_DataChanged.
        /// </summary>
        internal void EnableRGBEventDataChanged()       //change from RGB to HSV
        {
            MyPage.RgbColors.DataChanged += RgbColors_DataChanged;
        }

        /// <summary>
        /// Pushes the selected entry into every page control. Each picker is set with its event
        /// suppressed and then raises the event once, so its handler copies the whole range back in
        /// a single pass instead of once per channel.
        /// </summary>
        internal void ShowData()
        {                          //show variable settings to the user    
            if (IndexObjectsColorDetector == -1)      //if ObjectsColorDetector element not valid
                return;

            // The pickers and panels are filled from this read. The sliders below index
            // GetObjectsColorDetectorSet directly.
            PxObjectsColorDetectorSet _ObjectsColorDetector = MyWindow.MyVisionDirector.MyObjectsColorDetector.ReadObjectsColorDetectorSetting(IndexObjectsColorDetector);

            _Region.SetRegionPar(_ObjectsColorDetector.Region);

            _Border.SetBorderPar(_ObjectsColorDetector.Border);                            

            MyPage.HsvColors.DisableEventDataChanged = true;             //disable data changed event                

            // Stored hue is doubled for the picker, so 90 shows as 180, which undoes the halving
            // in HsvColors_DataChanged.
            MyPage.HsvColors.SetHPos(_ObjectsColorDetector.HminValue * 2, _ObjectsColorDetector.HmaxValue * 2);     //see base name
            MyPage.HsvColors.SetSPos(_ObjectsColorDetector.SminValue, _ObjectsColorDetector.SmaxValue);
            MyPage.HsvColors.SetVPos(_ObjectsColorDetector.VminValue, _ObjectsColorDetector.VmaxValue);

            MyPage.HsvColors.DisableEventDataChanged = false;            //enable data changed event              
            MyPage.HsvColors.RaiseEventDataChanged();                    //raise data changed event

            // The RGB picker may not exist yet. The HSV picker is used above without a check.
            if (MyPage.RgbColors != null)
            {
                MyPage.RgbColors.DisableEventDataChanged = true;             //disable data changed event  
                MyPage.RgbColors.SetRPos(_ObjectsColorDetector.RminValue, _ObjectsColorDetector.RmaxValue);
                MyPage.RgbColors.SetGPos(_ObjectsColorDetector.GminValue, _ObjectsColorDetector.GmaxValue);
                MyPage.RgbColors.SetBPos(_ObjectsColorDetector.BminValue, _ObjectsColorDetector.BmaxValue);             
                MyPage.RgbColors.DisableEventDataChanged = false;            //enable data changed event              
                MyPage.RgbColors.RaiseEventDataChanged();                    //raise data changed event
            }

            // Each slider gets the entry, the name of one of its properties and that property's
            // current value. The name strings match the properties read in the same call.
            _SliderMinArea.SetTarget(GetObjectsColorDetectorSet[IndexObjectsColorDetector], "MinAreaDetected", GetObjectsColorDetectorSet[IndexObjectsColorDetector].MinAreaDetected);
            _SliderMaxArea.SetTarget(GetObjectsColorDetectorSet[IndexObjectsColorDetector], "MaxAreaDetected", GetObjectsColorDetectorSet[IndexObjectsColorDetector].MaxAreaDetected);

            _SliderRectWidth.SetTarget(GetObjectsColorDetectorSet[IndexObjectsColorDetector], "RectWidthDetected", GetObjectsColorDetectorSet[IndexObjectsColorDetector].RectWidthDetected);
            _SliderRectHeight.SetTarget(GetObjectsColorDetectorSet[IndexObjectsColorDetector], "RectHeightDetected", GetObjectsColorDetectorSet[IndexObjectsColorDetector].RectHeightDetected);

            _SliderRectWTolerance.SetTarget(GetObjectsColorDetectorSet[IndexObjectsColorDetector], "RectWidthTolerance", GetObjectsColorDetectorSet[IndexObjectsColorDetector].RectWidthTolerance);
            _SliderRectHTolerance.SetTarget(GetObjectsColorDetectorSet[IndexObjectsColorDetector], "RectHeightTolerance", GetObjectsColorDetectorSet[IndexObjectsColorDetector].RectHeightTolerance);

            _SliderCircleDiamater.SetTarget(GetObjectsColorDetectorSet[IndexObjectsColorDetector], "CircleDiameterDetected", GetObjectsColorDetectorSet[IndexObjectsColorDetector].CircleDiameterDetected);
            _SliderDiamaterTolerance.SetTarget(GetObjectsColorDetectorSet[IndexObjectsColorDetector], "DiameterTolerance", GetObjectsColorDetectorSet[IndexObjectsColorDetector].DiameterTolerance);

            // Runs last, so the check boxes and the color tab match the entry after the sliders
            // are bound.
            _SetCheck();
        }
 
        /// <summary>
        /// Draws results for the selected entry and puts the image in the vision view. While
        /// capture runs or outside multi-frame mode, it uses the color frame or the selected mask
        /// converted to Bgr. Otherwise it shows the saved color image or the stored first mask
        /// without overlays and returns.
        /// </summary>
        private void _ShowDraw()
        {                                           //DrawResults():
            if (MyWindow.MyVisionDirector.MyObjectsColorDetector.ObjectsColorDetectorNumber == 0)      //if no object
                return;

            // Goes on when either image exists. The branch below picks which one is needed.
            if (_FrameDetection == null && _Original == null)                 
                return;                                 //nothing to do    

            Image<Bgr, byte> _FrameResult;              //hand always the hand capture vedeo frame

            if (MyWindow.CaptureIsStart || !Utility.MultiFrame)
            {
                if (_ColorImage)
                    _FrameResult = _Original;
                else
                    _FrameResult = _FrameDetection[IndexObjectsColorDetector].Convert<Bgr, byte>();
            }
            else
            {
                if (_OffImage != null)
                {
                    if(_ColorImage)
                        _FrameResult = MyWindow.SaveOriginalImageOut;
                    else
                        _FrameResult = _OffImage.Convert<Bgr, byte>();

                    MyWindow.PutImageInVision(_FrameResult);
                    return;
                }
                else
                    return;
            }

            // In color mode _Original can be null here when only masks exist.
            if (_FrameResult == null)
                return;

            // Every index is visited, but only the selected one passes the check, so at most one
            // set of overlays and labels is produced.
            for (int _JdxObjectsColorDetector = 0; _JdxObjectsColorDetector < MyWindow.MyVisionDirector.MyObjectsColorDetector.ObjectsColorDetectorNumber; _JdxObjectsColorDetector++)
            {
                if (_JdxObjectsColorDetector != IndexObjectsColorDetector)              //only inside interested objectpattern
                    continue;

                PxObjectsColorDetectorSet _ObjectsColorDetector = MyWindow.MyVisionDirector.MyObjectsColorDetector.ReadObjectsColorDetectorSetting(_JdxObjectsColorDetector);

                DetectorDraw.DrawObjectsColorRegionAndBorder(_FrameResult, _ObjectsColorDetector);          // draw region and border
                
                DetectorDraw.DrawObjectsColorDetector(_FrameResult, _ObjectsColorDetector, _ShowContour, _ShowMinAreaRect);

                // The labels are filled only in this mode, with one item per detected object,
                // numbered from 1.
                if (MyWindow.CaptureIsStart || !Utility.MultiFrame)                 //if grab is finished
                {
                    string _AreaS = "";         // all areas 
                    string _CXCY = "";          // all (X,Y) 
                    string _WH = "";            // all (W,H) 

                    int _AcqOk = _ObjectsColorDetector.TotalAcqOk;
                    int _AcqErr = _ObjectsColorDetector.TotalAcqErr;
                    int _NrObj = _ObjectsColorDetector.ColorObjectsDetected.Count;

                    for (int _Idx = 0; _Idx < _ObjectsColorDetector.ColorObjectsDetected.Count; _Idx++)
                    {                        
                        double _X = _ObjectsColorDetector.ColorObjectsDetected[_Idx].MinAreaRect.Center.X;
                        double _Y = _ObjectsColorDetector.ColorObjectsDetected[_Idx].MinAreaRect.Center.Y;
                        double _W = _ObjectsColorDetector.ColorObjectsDetected[_Idx].MinAreaRect.Size.Width;
                        double _H = _ObjectsColorDetector.ColorObjectsDetected[_Idx].MinAreaRect.Size.Height;
                        double _Area = _ObjectsColorDetector.ColorObjectsDetected[_Idx].Area;

                        // 0 decimals for pixels, 3 for millimetres.
                        int _Round = 0;

                        if (PixelMM)
                        {
                            _W *= MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM;
                            _H *= MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM;
                            _X *= MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM;
                            _Y *= MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM;
                            // Area is scaled twice because it is a square measure: with a factor
                            // of 0.1, 2000 px² becomes 20 mm².
                            _Area *= MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM;
                            _Area *= MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM;
                            _Round = 3;
                        }

                        _W = Math.Round(_W, _Round);
                        _H = Math.Round(_H, _Round);
                        _X = Math.Round(_X, _Round);
                        _Y = Math.Round(_Y, _Round);
                        _Area = Math.Round(_Area, _Round);

                        _AreaS += "(" + (_Idx + 1).ToString() + ")" + _Area.ToString(MyWindow.NewProvider) + " ";
                        // Each object adds (n)X,Y,angle; for example object 1 at 120,85 with angle
                        // 30 adds (1)120,85,30.
                        _CXCY += "(" + (_Idx + 1).ToString(MyWindow.NewProvider) + ")" +_X.ToString(MyWindow.NewProvider) + "," + _Y.ToString() + "," + _ObjectsColorDetector.ColorObjectsDetected[_Idx].Angle0to360.ToString(MyWindow.NewProvider) + " ";
                        _WH += "("+ (_Idx+1).ToString() + ")" + _W.ToString(MyWindow.NewProvider) + "," + _H.ToString(MyWindow.NewProvider) + " ";
                    }

                    // Turns the OK acquisition count into time and fps strings for the OK label.
                    Utility.GetTimes(_AcqOk, out string _Time, out string _FpsS);

                    //Invoke then is used because not allow me to pass by thraid         
                    MyPage.LblNrObj.Dispatcher.BeginInvoke((Action)(() =>
                    {                             
                        // The lambda reads only locals computed above, so the delayed Background
                        // call shows the values of this frame.
                        MyPage.LblNrObjValue.Content = _NrObj.ToString();
                        MyPage.LblDataValue.Content = _CXCY;
                        MyPage.LblAreaValue.Content = _AreaS;
                        MyPage.LblWHValue.Content = _WH;
                        
                        MyPage.LblAcqOk.Content = _AcqOk.ToString() + "    " + _Time + " " + _FpsS; 
                        MyPage.LblAcqErr.Content = _AcqErr.ToString(); 
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
            }

            MyWindow.PutImageInVision(_FrameResult);
        }

        //region set combo count manage...........................
        private void _SetCombo()
        {                                                        //banding combo label and event
            // _IndexChanged is the combo's selection callback. The items start from the current
            // number of entries.
            _ComboCount = new ComboCount(MyWindow, MyPage.GridCombo, "Detector Index Selected", _IndexChanged);            
            _ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyObjectsColorDetector.ObjectsColorDetectorNumber);         
        }
        
        private void _IndexChanged(int _Index)
        {                                 //event select index changed        
            IndexObjectsColorDetector = _Index;
        }
        //end region....................................................

        internal void SetDefaultObjectsColorDetector()
        {                                 //set int default state Slider controls

            // Defaults are loaded with the handlers detached and reattached afterwards. Keep the
            // order: disable, reset, apply filter parameters, enable.
            _DisableEvents();  //disable internal event ath this page

            MyWindow.MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.SetDefault();

            _SetObjectsColorDetectorParametersValues();

            _EnableEvents();   //enable internal event
        }

        //invoke call back function "this objects" onece a new frame is get from camera
        private void _StartObjectsColorDetectorTest()
        {
            // _GetFrames is the callback for each new frame.
            Utility.StartTest(_GetFrames);                          //launch capture    
        }

        //call back function once a new frame is get from camera
        private void _GetFrames()
        {
            // Any exception ends the call without drawing, so the view keeps its previous image.
            try
            {
                PxCore.PxVisionError _Error;

                // Multi-frame mode passes the window's current frame. Otherwise null is passed as
                // the input image.
                if (Utility.MultiFrame)
                {
                    _FrameCapture = MyWindow.FrameCapture;

                    _Error = GetDataObjectsColorDetector(_FrameCapture, out PxObjectsColorDetectorSet[] _ObjectsColorDetector, out _FrameDetection);
                }
                else
                    _Error = GetDataObjectsColorDetector(null, out PxObjectsColorDetectorSet[] _Dummy, out _FrameDetection);

                // Taken before the error check, so _OffImage holds the latest first mask even when
                // detection reports an error.
                _OffImage = _FrameDetection[0].Clone();

                if (_Error != PxCore.PxVisionError.VisionNoError)
                    return;

                _ShowDraw();                                                                //DrawResults();
            }
            catch { }
        }
        
        /// <summary>
        /// Runs detection for every entry. It keeps the returned frame as _Original and a clone as
        /// SaveOriginalImageOut, which _ShowDraw uses when capture is stopped in multi-frame mode.
        /// </summary>
        private PxCore.PxVisionError GetDataObjectsColorDetector(Mat InputImage, out PxObjectsColorDetectorSet[] ObjectsColorDetector, out Image<Gray, byte>[] FrameDetection)
        {
            PxCore.PxVisionError _Error = MyWindow.MyVisionDirector.MyObjectsColorDetector.GetObjectColorDetector(InputImage, out ObjectsColorDetector, out FrameDetection, out Mat _Mat);

            _Original = _Mat.ToImage<Bgr, byte>(false);

            MyWindow.SaveOriginalImageOut = _Original.Clone();

            return _Error;
        }

        /// <summary>
        /// Filter parameters are applied before the handlers attach.
        /// </summary>
        private void _SetParamatersValues()
        {                                                           //set start Setting

            _SetObjectsColorDetectorParametersValues();

            _EnableEvents();                                           
        }        

        private void _SetObjectsColorDetectorParametersValues()
        {
            MyWindow.SetFilterPar();
        }

        /// <summary>
        /// Mirror of _EnableEvents. The delegate properties on _Region and _Border are set to null.
        /// Removing a handler that is not attached does nothing, so calling this twice is harmless
        /// for the events.
        /// </summary>
        private void _DisableEvents()                               //disable all monitored events
        {
            MyWindow.DisableEvents();

            MyPage.BtnRemove.Click -= BtnRemove_Click;
            MyPage.BtnAdd.Click -= BtnAdd_Click;

            _Region.SetButtonRegion = null;

            MyPage.BtnGetHsv.Click -= BtnGetHsv_Click;
            MyPage.BtnGetRgb.Click -= BtnGetRgb_Click;

            MyPage.CheckColorImage.Checked -= CheckColorImage_Checked;
            MyPage.CheckColorImage.Unchecked -= CheckColorImage_Unchecked;

            MyPage.CheckShowContour.Checked -= CheckShowContour_Checked;
            MyPage.CheckShowContour.Unchecked -= CheckShowContour_Unchecked;

            MyPage.BtnCircleRadiusByMouse.Click -= BtnCircleRadiusByMouse_Click;
            MyPage.BtnRectWHByMouse.Click -= BtnRectWHByMouse_Click;

            MyPage.CheckShowRect.Checked -= CheckShowRect_Checked;
            MyPage.CheckShowRect.Unchecked -= CheckShowRect_Unchecked;

            MyPage.BtnResetData.Click -= BtnResetData_Click;

            _Region.GetRegionByMouse = null;

            MyPage.CheckCircleArea.Click -= CheckCircleArea_Click;
            MyPage.CheckRectArea.Click -= CheckRectArea_Click;
            MyPage.CheckFreeArea.Click -= CheckFreeArea_Click;

            MyPage.CheckRGBHSV.Click -= CheckRGBHSV_Click;

            MyWindow.CaptureIsFinished -= MyWindow_CaptureIsFinished;
            MyWindow.CaptureStartStop -= MyWindow_CaptureStartStop;

            MyPage.HsvColors.DataChanged -= HsvColors_DataChanged;

            _Region.DisableButtonRegion = null;
            _Border.SetButtonBorder = null;
            _Border.DisableButtonBorder = null;
       }        

        /// <summary>
        /// Each += adds another subscription, so this must pair with _DisableEvents; two calls with
        /// none in between would run every handler twice.
        /// </summary>
        private void _EnableEvents()                                //monitor all events
        {
            MyWindow.EnableEvents();

            MyPage.BtnRemove.Click += BtnRemove_Click;
            MyPage.BtnAdd.Click += BtnAdd_Click;

            _Region.SetButtonRegion = SetButtonRegion;

            MyPage.BtnGetHsv.Click += BtnGetHsv_Click;
            MyPage.BtnGetRgb.Click += BtnGetRgb_Click;

            _Region.GetRegionByMouse = RectRegionByMouse;

            _Border.SetButtonBorder = SetButtonBorder;
            _Border.DisableButtonBorder = SetButtonBorder;

            MyPage.BtnResetData.Click += BtnResetData_Click;

            MyPage.CheckColorImage.Checked += CheckColorImage_Checked;
            MyPage.CheckColorImage.Unchecked += CheckColorImage_Unchecked;

            MyPage.CheckShowContour.Checked += CheckShowContour_Checked;
            MyPage.CheckShowContour.Unchecked += CheckShowContour_Unchecked;

            MyPage.CheckShowRect.Checked += CheckShowRect_Checked;
            MyPage.CheckShowRect.Unchecked += CheckShowRect_Unchecked;

            MyPage.CheckCircleArea.Click += CheckCircleArea_Click;
            MyPage.CheckRectArea.Click += CheckRectArea_Click;
            MyPage.CheckFreeArea.Click += CheckFreeArea_Click;

            MyPage.CheckRGBHSV.Click += CheckRGBHSV_Click;

            MyPage.BtnCircleRadiusByMouse.Click += BtnCircleRadiusByMouse_Click;
            MyPage.BtnRectWHByMouse.Click += BtnRectWHByMouse_Click;

            MyWindow.CaptureIsFinished += MyWindow_CaptureIsFinished;
            MyWindow.CaptureStartStop += MyWindow_CaptureStartStop;

            _Region.DisableButtonRegion = SetButtonRegion;
        }

        private void _Translate()              //translate global strings
        {
        }
    }
}
