/*
 * Runs the main window of a camera vision tool. At start it picks a configuration, builds the
 * vision director, the per-tool pages and the detector objects, and binds sliders to filter and
 * camera properties; processed frames are shown in an Emgu CV image box. The camera's ImageGrabbed
 * event calls CaptureFrame, which copies camera settings to the device and then calls the
 * CaptureVideoFrame delegate, if one is set. StopAll and StopCaptureFrames clear CaptureIsStart,
 * so the next grabbed frame stops the camera and raises CaptureIsFinished. Construction order
 * matters: _InstanzClass must create MyVisionDirector, and SetCls must build the sliders, before
 * the filter enables, menus and window title use them.
 */
using System; 
using System.Collections.Generic; 
using System.ComponentModel; 
using System.Diagnostics; 
using System.IO; 
using System.IO.Ports; 
using System.Linq; 
using System.Threading; 
using System.Timers; 
using System.Windows; 
using System.Windows.Controls; 
using System.Windows.Ink; 
using System.Windows.Input; 
using System.Windows.Media; 
using NorreVo; 
using Emgu.CV; 
using Emgu.CV.Structure; 
using Emgu.CV.Util; 
using System.Windows.Forms.Integration; 
using Microsoft.Win32;
using System.Globalization;
using System.Reflection;

#pragma warning disable CS1591

namespace SyleLix 
{ 
  /// <summary> 
  /// Logica di interazione per MainWindow.xaml 
  /// </summary> 

  public partial class MainWindow : Window 
  { 
    /// <summary>
    /// Format used when writing the conversion factor as text, so the value always gets '.' as
    /// decimal separator whatever the user's culture; the constructor sets its separators
    /// explicitly.
    /// </summary>
    internal NumberFormatInfo NewProvider = new NumberFormatInfo(); 
    // I/O 
    internal Mat FrameCapture = new Mat(); 
    /// <summary>
    /// Per-frame callback that CaptureFrame runs once FrameCapture, declared just above, holds the
    /// new frame from the camera or from a file. While it is null, grabbed frames are ignored, and
    /// CaptureFrame sets it back to null when capture stops.
    /// </summary>
    internal CaptureVideoFrameD CaptureVideoFrame = null; 
    /// <summary>
    /// Region and border delegates; DisableAllRegion clears these together with MyDrawCameraRegion
    /// in one call.
    /// </summary>
    internal SetCameraRegionD SetCameraRegion = null; 
    internal SetBorderD SetBorder = null; 
    /// <summary>
    /// Test action stored by StartAll and invoked by the Start Test button; StopAll clears it, so
    /// the button does nothing when no tool is active.
    /// </summary>
    internal StartTestD StartTest = null; 
    internal DrawCameraRegionD MyDrawCameraRegion = null; 
    /// <summary>
    /// While true, closing the window skips the confirmation and DisconnectAll. It starts true so a
    /// window closed during start-up exits directly; SetCls clears it once the vision classes
    /// exist.
    /// </summary>
    internal bool ForceClosing = true; 
    private bool _UseCamera; 
    /// <summary>
    /// When set, WriteCameraPar returns at once, which pauses the per-frame copy of
    /// MyCameraSettings to the camera.
    /// </summary>
    internal bool NoWriteCameraPar = false; 
    /// <summary>
    /// Kept in step with the Multi Frame check box by CheckMultiFrame_Click.
    /// </summary>
    internal bool FlagMultiFrame = true; 

    // Sliders 
    private SliderSetting _SliderErode = null; 
    /// <summary>
    /// Filter sliders are bound by property name to MyPxFiltering in _SetSlider. The enable
    /// properties below switch their IsEnabled, so these must exist before any of those setters
    /// runs.
    /// </summary>
    private SliderSetting _SliderTypeErode=null; 
    private SliderSetting _SliderDilate=null; 
    private SliderSetting _SliderTypeDilate = null; 
    private SliderSetting _SliderCanny1 = null; 
    private SliderSetting _SliderCanny2 = null; 
    private SliderSetting _SliderGaussian = null; 
    private SliderSetting _SliderBlur = null; 
    private SliderSetting _SliderMedianBlur = null; 
    private SliderSetting _SliderLaplacian = null; 
    private SliderSetting _SliderGamma = null; 
    private SliderSetting _SliderAlpha = null; 
    private SliderSetting _SliderBeta = null; 
    private SliderSetting _SliderHisto = null; 
    private SliderSetting _SliderMorpho = null; 
    private SliderSetting _SliderMorphoSize = null; 
    private SliderSetting _SliderMorphoIterations = null; 
    private SliderSetting _SliderType = null; 
    private SliderSetting _SliderTl = null; 
    private SliderSetting _SliderTh = null; 
    private SliderSetting _SliderPowerLed = null;
    private SliderSetting _SliderParam1 = null;

    /// <summary>
    /// Camera sliders built by _SetSliderCamera against both the camera and MyCameraSettings;
    /// _TestEnableSlider disables those whose minimum the camera leaves at double.MinValue.
    /// </summary>
    internal SliderSetting SliderBrightness;
    internal SliderSetting SliderContrast;
    internal SliderSetting SliderSharpness;
    internal SliderSetting SliderBackLight;
    internal SliderSetting SliderGammaC;
    internal SliderSetting SliderSaturation;
    internal SliderSetting SliderHue;
    internal SliderSetting SliderImagesAdd;
    internal SliderSetting SliderManualFocus;
    internal SliderSetting SliderAutoExposure;
    internal SliderSetting SliderExposure;
    internal SliderSetting SliderGain;
    internal SliderSetting SliderWhiteBalance;

    /// <summary>
    /// Per-channel color correction sliders bound to the camera's ColorRedCorrection,
    /// ColorGreenCorrection and ColorBlueCorrection properties, each ranging 0 to 255.
    /// </summary>
    internal SliderSetting _SliderRedCorrection = null;
    internal SliderSetting _SliderGreenCorrection = null;
    internal SliderSetting _SliderBlueCorrection = null;

    // Alg color Objects 
    private HsvColors _HsvColors = null; 
    /// <summary>
    /// RGB and HSV range pickers, built the first time their grids get a size. Their DataChanged
    /// events write the chosen ranges into the filter thresholds.
    /// </summary>
    private RgbColors _RgbColors = null; 

    // Style 
    private readonly PxVisionStyle MyStyle; 
    // Page Event 
    public  event EventHandler      <bool> CaptureStartStop = null; 
    /// <summary>
    /// Raised by CaptureFrame after it has stopped the camera because CaptureIsStart went false.
    /// </summary>
    public  event EventHandler      <bool> CaptureIsFinished = null; 
    /// <summary>
    /// Raised by CloseAllMenu with a null EventArgs.
    /// </summary>
    public  event EventHandler MenuClose = null; 

    // Registry
    public const string KeyName = @"HKEY_CURRENT_USER\Software\Velrazo\PXVISION\InstallPath";

    // Class PxVision 
    internal PxVisionDirector.PxDirector MyVisionDirector = null; 
    /// <summary>
    /// Detector and measure objects created by SetCls, each given this window as its owner.
    /// </summary>
    internal CameraSettings              MyCameraSettings = null; 
    internal CameraCorrection            MyCameraCorrection = null; 
    internal SquareDetection             MySquareDetection = null; 
    internal HoleDetection               MyHoleDetection = null; 
    internal FindMatchDetection          MyFindMatchDetection = null; 
    internal MarkerType1Detection        MyMarkerType1Detection = null; 
    internal CircularMarkerDetection     MyCircularMarkerDetection = null;
    internal CrossSectionMeasure         MyCrossSectionMeasure = null; 
    internal GapCrossSectionMeasure      MyGapCrossSectionMeasure = null; 
    internal ProbeSinglePointMeasure     MyProbeSinglePointMeasure = null; 
    internal CalliperMeasure             MyCalliperMeasure = null; 
    internal ProbeLineMeasure            MyProbeLineMeasure = null; 
    internal ProbeAngleMeasure           MyProbeAngleMeasure = null; 
    internal GenericLinesDetection       MyGenericLinesDetection = null; 
    internal GenericCirclesDetection     MyGenericCirclesDetection = null; 
    internal FitLine                     MyFitLine = null; 
    internal CrossLines                  MyCrossLines = null; 
    internal FitCircle                   MyFitCircle = null;
    internal GrayDetector                MyGrayDetector = null; 
    internal ContrastDetector            MyContrastDetector = null; 
    internal BrightnessDetector          MyBrightnessDetector = null; 
    internal ObjectsColorDetector        MyObjectsColorDetector = null; 
    internal ObjectsAreaDetector         MyObjectsAreaDetector = null; 
    internal FindContours                MyFindContours = null; 
    internal BarCodeReader               MyBarCodeReader = null; 
    internal OcrReader                   MyOcrReader = null; 
    internal HistoGram                   MyHistoGram = null; 
    internal PxGrid                      MyPxGrid = null;
    internal RegionManager               MyRegionManager = null;
    internal BorderManager               MyBorderManager = null;
    /// <summary>
    /// Clone of the last frame converted by GetDataFrame. RestoreOriginal shows it again, so
    /// anything drawn on the working image can be discarded.
    /// </summary>
    internal Image<Bgr, 
    byte>                                SaveOriginalImageOut = null;

    /// <summary>
    /// When true, PutImageInVision resets the image box to its default zoom after every new image.
    /// </summary>
    internal bool ForceZoomDefault = true;

    /// <summary>
    /// Backing fields for the enable properties in the Enable Zone region; each is read back
    /// through its property.
    /// </summary>
    private bool _GaussianEnable = false;
    private bool _BlurEnable = false;
    private bool _CannyEnable = false;
    private bool _MedianBlurEnable = false;
    private bool _LaplacianEnable = false;
    private bool _ErodeEnable = false;
    private bool _DilateEnable = false;
    private bool _AllFilters = false;
    private bool _Gamma = false;
    private bool _Contrast = false;
    private bool _HistoGram = false;
    private bool _Morphology = false;
    private bool _ThreSholdEnable = false;

    /// <summary>
    /// Set by StopAll. When true, CaptureFrame blanks the image box once, after the camera has
    /// stopped, and then clears the flag.
    /// </summary>
    private bool _ForceImageNull = false;
    /// <summary>
    /// Open state of each button's context menu. _CreateGenericMenu toggles it, and the menu's
    /// Closed handler clears it.
    /// </summary>
    private bool _ContextMenuGrid = false;
    private bool _ContextMenuCrop=false;
    private bool _ContextMenuMeasure = false;
    private bool _ContextMenuZoom = false;
    /// <summary>
    /// Guards CaptureFrame's camera path, so a frame that arrives while the previous one is still
    /// being handled is dropped instead of processed twice.
    /// </summary>
    private bool _Busy = false;
    /// <summary>
    /// True while PageUp has enlarged the image to fill the window; PageDown restores the layout
    /// only when it is set.
    /// </summary>
    private bool _IsZoom = false;

    /// <summary>
    /// Menu entries built once at start-up. Each entry's Tag becomes the MenuItem Tag that the
    /// click handlers parse back to an int.
    /// </summary>
    private GridMenu[] _BtnGridMenu = null;
    private GridMenu[] _BtnMeasureMenu = null;
    private GridMenu[] _BtnCropMenu = null;
    private GridMenu[] _BtnZoomMenu = null;

    /// <summary>
    /// Pages created in _InstanzClass and placed into the window's frames.
    /// </summary>
    internal CameraPage               MyCameraPage = null;
    internal CameraCorrectionPage     MyCameraCorrectionPage = null;
    internal SquarePage               MySquarePage = null;
    internal HolePage                 MyHolePage = null;
    internal FindContoursPage         MyFindContoursPage = null;
    internal MarkerType1Page          MyMarkerType1Page = null;
    internal CircularMarkerPage       MyCircularMarkerPage = null;
    internal GenericLinesPage         MyGenericLinesPage = null;
    internal GenericCirclesPage       MyGenericCirclesPage = null;
    internal FindMatchPage            MyFindMatchPage = null;
    /// <summary>
    /// Five acquisition value panels; entries 0, 1, 3 and 4 are placed into the square, hole,
    /// marker and circular marker pages.
    /// </summary>
    internal AcqValuesPage[] MyAcqValuesPage = null;
    internal CrossSectionPage         MyCrossSectionPage = null;
    internal GapCrossSectionPage      MyGapCrossSectionPage = null;
    internal ProbeSinglePointPage     MyProbeSinglePointPage = null; 
    internal CalliperPage             MyCalliperPage = null; 
    internal ProbeLinePage            MyProbeLinePage = null; 
    internal ProbeAnglePage           MyProbeAnglePage = null;
    internal FitLinePage              MyFitLinePage = null;
    internal CrossLinesPage      MyCrossLinesPage = null;
    internal FitCirclePage            MyFitCirclePage = null;
    internal GrayDetectorPage         MyGrayDetectorPage = null;
    internal ContrastDetectorPage     MyContrastDetectorPage = null;
    internal BrightnessDetectorPage   MyBrightnessDetectorPage = null;
    internal ObjectsColorDetectorPage MyObjectsColorDetectorPage = null;
    internal ObjectsAreaDetectorPage  MyObjectsAreaDetectorPage = null;
    internal BarCodeReaderPage        MyBarCodeReaderPage = null;
    internal OcrReaderPage            MyOcrReaderPage = null;
    internal HistoGramPage            MyHistoGramPage = null;
    internal ServerMonitorPage        MyServerMonitorPage = null;

    /// <summary>
    /// Layout sizes captured on the first PageUp and reused by every later PageUp and PageDown,
    /// even if the window has been resized since.
    /// </summary>
    private double                    _SaveC1, _SaveC2,_SaveC3,_SaveC4;
    private int                       _SavePxW, _SavePxH;
    /// <summary>
    /// Becomes true once the first PageUp has captured the sizes above.
    /// </summary>
    private bool                      _FirstTime = false;

    /// <summary>
    /// Index parsed from the selected tab's Tag in StartAll; it is 0 when the Tag is missing or not
    /// a number.
    /// </summary>
    internal int IndexAcqFrame = 0;

    // Config 
    internal string CfgFileName;
    /// <summary>
    /// Code that changes the zoom itself clears this flag, so PxVisionImage_OnZoomScaleChange skips
    /// exactly one zoom printout and then sets the flag back.
    /// </summary>
    internal bool IsWheel = true; 

    // Args
    internal string ArgCfg = "";
    /// <summary>
    /// Server mode taken from the second command-line argument, 0 to 3, or -1 when the argument is
    /// absent, out of range or not a number.
    /// </summary>
    internal int    ArgServer = -1;

    /// <summary>
    /// When set by the From File check box, CaptureFrame reads each frame from _MatFileName instead
    /// of the camera.
    /// </summary>
    private bool _GetMatFromFile = false;
    private string _MatFileName = "";
    /// <summary>
    /// Set by _StartPx once a configuration has been chosen; the constructor finishes setup only
    /// when this is true.
    /// </summary>
    private bool _StartOk = false;
    /// <summary>
    /// Half-size of the corner refinement window in _TestChess, grown by one on each pass.
    /// </summary>
    int _Wh = 10;

    /// <summary>
    /// Display names for the morphology and threshold sliders, indexed by the slider value.
    /// </summary>
    private string[] _MorphoValues; 
    private string[] _ThresholdValues;

    public MainWindow() 
    { 	       
      // Registro 
      Registry.SetValue(KeyName, "PXVISION", Environment.CurrentDirectory);
      // Enums values;
      _SetEnumsValues(); 
      // Style 
      MyStyle = new PxVisionStyle(); 

      // Named controls exist only after InitializeComponent, and every later step uses them.
      InitializeComponent();

      // Arguments are read before _InstanzClass, so a configuration name given on the command line
      // lets _StartPx skip the start dialog.
      _ReadArgs();

      // Tool tabs stay hidden until StartAll shows the single tab the active tool needs.
      MyTabControl.Visibility = Visibility.Hidden;
      CaptureIsStart = false; 
      // Instance vision classes 
      _InstanzClass(); 
      // A window that closed itself during the start (dialog exit, failed re-init) sets up nothing more.
      bool _Open = false;
      // Application.Current.Windows lists only open windows, so a Close() inside _InstanzClass
      // leaves _Open false and skips the rest of setup.
      foreach (Window _W in Application.Current.Windows) if (_W == this) _Open = true;

      if (_StartOk && _Open)
      {
        // The menu arrays must exist before the Grid, Measure, Crop and Zoom buttons can build
        // their context menus.
        _SetGridMenu();
        _SetMeasureMenu();
        _SetCropMenu();
        _SetZoomMenu();
        _Translate();
        // Default filter
        SetFilterPar();
        // Starts with every filter disabled. The setter also drives the region and border managers
        // and all filter sliders, so SetCls must already have run.
        AllFilters = false;

	// Only '.' counts as the decimal mark in conversion factor text.
	NewProvider.NumberDecimalSeparator = ".";
	NewProvider.NumberGroupSeparator = ",";

        // The title joins the assembly version, the configuration file and the camera firmware
        // revision, so MyVisionDirector must already be initialised.
        System.Reflection.Assembly executable = System.Reflection.Assembly.GetExecutingAssembly();
        Title = "SyleLix Rev:" + executable.GetName().Version.ToString() +
                "  Current Configuration : " + CfgFileName + 
                "     [Camera Firmware Rev: " + 
                       MyVisionDirector.MyPxCamera.CameraSoftwareRevision + "]";

        // The color pickers need the grids' real size, so they are built on the first SizeChanged
        // instead of here.
        GridRgb.SizeChanged += new SizeChangedEventHandler(GridRgb_SizeChanged);
        GridHsv.SizeChanged += new SizeChangedEventHandler(GridHsv_SizeChanged);

      }
    } 

    #region Events 
    private void CheckAnchorErosion_Click(object sender, RoutedEventArgs e)
    {
      // Copies the check box state to the filter's erode anchor flag.
      _SetAnchorErosion(); 
    }

    private void CheckAnchorDilate_Click(object sender, RoutedEventArgs e)
    {
      // Copies the check box state to the filter's dilate anchor flag.
      _SetAnchorDilate();
    }

    private void GridHsv_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // Builds the HSV pickers once and then unsubscribes. Removing with a new delegate instance
      // works because delegates compare equal by target and method.
      _SetHsvSliders();
      GridHsv.SizeChanged -= new SizeChangedEventHandler(GridHsv_SizeChanged);
    }

    private void GridRgb_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // Same one-shot build for the RGB pickers.
      _SetRgbSliders();
      GridRgb.SizeChanged -= new SizeChangedEventHandler(GridRgb_SizeChanged);
    }

    private void CheckFromFile_Click(object sender, RoutedEventArgs e)
    {
      // The check box is enabled only after _LoadImage has chosen a file, so _MatFileName is set
      // whenever this flag can be turned on.
      _GetMatFromFile = CheckFromFile.IsChecked.Value;
    }

    private void BtnFromFile_Click(object sender, RoutedEventArgs e)
    {
      // Opens the file dialog that sets _MatFileName.
      _LoadImage();
    }

    private void BtnSaveServerData_Click(object sender, RoutedEventArgs e)
    {
      // Checks and stores the server address and mode, then saves the configuration.
      _SaveDataServer();
    }

    private void PxVisionImage_OnZoomScaleChange(object sender, EventArgs e)
    {
      // A cleared IsWheel marks a zoom change made by code; it is re-armed and no percentage is
      // printed for that change.
      if (!IsWheel)
      {
        IsWheel = true;
        return;
      }

      // Shows the new zoom scale as a percentage.
      Utility.PrintZoomPerc(PxVisionImage.ZoomScale);

    }

    private void CheckEnableColorCorrection_Checked(object sender, RoutedEventArgs e)
    {
      // The camera flag is numeric: 1 when checked, 0 when unchecked.
      MyVisionDirector.MyPxCamera.EnableColorCorrection = 1;
    }

    private void CheckEnableColorCorrection_Unchecked(object sender, RoutedEventArgs e)
    {
      MyVisionDirector.MyPxCamera.EnableColorCorrection = 0;
    }

    private void ComboPowerLine_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // The combo is filled by _SetComboCamera in the order OFF, 50 HZ, 60 HZ, so index 0, 1 or 2
      // is passed to the camera as is.
      MyVisionDirector.MyPxCamera.PowerLineFrequency = ComboPowerLine.SelectedIndex;
    }

    private void CheckAutoFocus_Checked(object sender, RoutedEventArgs e)
    {
      // Manual focus is locked while auto focus is on. The value goes to MyCameraSettings and
      // reaches the camera on the next frame through WriteCameraPar.
      SliderManualFocus.SliderValue.IsEnabled = false;
      MyCameraSettings.AutoFocus = 1;
    }

    private void CheckAutoFocus_Unchecked(object sender, RoutedEventArgs e)
    {
      SliderManualFocus.SliderValue.IsEnabled = true;
      MyCameraSettings.AutoFocus = 0;
    }

    private void CheckWhiteAutoBalance_Checked(object sender, RoutedEventArgs e)
    {
      // White balance slider is locked while auto white balance is on; WriteCameraPar forwards
      // WhiteAuto with the next frame.
      SliderWhiteBalance.SliderValue.IsEnabled = false;
      MyCameraSettings.WhiteAuto = 1;
    }

    private void CheckWhiteAutoBalance_Unchecked(object sender, RoutedEventArgs e)
    {
      SliderWhiteBalance.SliderValue.IsEnabled = true;
      MyCameraSettings.WhiteAuto = 0;
    }

    private void BtnTestLedOff_Click(object sender, RoutedEventArgs e)
    {
      // Switches the LEDs off directly on the camera.
      MyVisionDirector.MyPxCamera.DecativateLed();
    }

    private void BtnTestLedOn_Click(object sender, RoutedEventArgs e)
    {
      // Activates the LEDs with false as the argument, unlike the LED buttons and power slider,
      // which pass true.
      MyVisionDirector.MyPxCamera.ActivateLed(false);
    }

    private void BtnLed_Click(object sender, RoutedEventArgs e)
    {
      Button _Button = (Button)sender;
      // The button's Tag is parsed as a byte, so a Tag that is not a number from 0 to 255 throws
      // here.
      Utility.SetLed(byte.Parse(_Button.Tag.ToString()));
      MyVisionDirector.MyPxCamera.ActivateLed(true);
    }
  
    private void TxtDelayLedOn_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      TextBox cc = (TextBox)sender; 
      // For the LED delay box the last two arguments to CheckIsNumeric are false and true.
      Utility.CheckIsNumeric(e, cc.Text, false, true);
    }

    private void BtnDelayLedOn_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Text that is not an int throws and is caught below, leaving DelayLedOn unchanged.
        int Val = int.Parse(TxtDelayLedOn.Text);
        MyVisionDirector.MyPxCamera.DelayLedOn = Val;
      }
      catch
      {
        // non faccio niente chi se ne frega
      }
    }

    internal void PowerLedChanged(double Val)
    {
      // Val is not used; the handler only reactivates the LED whenever the power slider changes.
      MyVisionDirector.MyPxCamera.ActivateLed(true);
    }

    private void BtnCropImage_Click(object sender, RoutedEventArgs e)
    {
      // Toggles the crop context menu on the crop button.
      _CreateMenuCrop();
    }

    private void BtnConvP_Click(object sender, RoutedEventArgs e)
    {
      // Raises the factor by a fixed step of 0.00001; for example 0.05 becomes 0.05001. The new
      // text is then applied through Utility.
      TxtConversionFactor.Text = (MyVisionDirector.MyPxCamera.ConversionFactorMM + 0.00001).ToString(NewProvider);
      Utility.SetConversionFactor(TxtConversionFactor.Text);
    }

    private void BtnConvM_Click(object sender, RoutedEventArgs e)
    {
      // Lowers the factor by the same 0.00001 step, for example 0.05 to 0.04999.
      TxtConversionFactor.Text = (MyVisionDirector.MyPxCamera.ConversionFactorMM - 0.00001).ToString(NewProvider);
      Utility.SetConversionFactor(TxtConversionFactor.Text);
    }

    private void BtnConversionGetByMouse_Click(object sender, RoutedEventArgs e)
    {
      // A second press while the conversion line tool is active cancels it: the label goes back
      // and the mouse function is cleared.
      if (MouseFunctions.MouseFunctionActivated == (int)MouseFunctions.EMouseFunction.MouseConversionFactor) 
      { 
	 BtnGetConversionByMouse.Content = "By Mouse";
        MouseFunctions.LineFunction(null, null);
        return;
      } 
      // Only one mouse tool may be active at a time, and none while capture is running.
      if (MouseFunctions.MouseFunctionActivated != MouseFunctions.None) return;
      if (CaptureIsStart) return;
    
      BtnGetConversionByMouse.Content = "Get";
      // Utility.GetFactor receives the drawn line on mouse up, and GetLineMouseMove draws it while
      // the mouse moves.
      MouseFunctions.LineFunction( new MouseFunctions.GetRectangleDMouseUp(Utility.GetFactor), 
                                    new MouseFunctions.DMouseMove(MouseFunctions.GetLineMouseMove));
      // Shows the last saved frame again, so the line is drawn over a clean image.
      RestoreOriginal();
    }

    private void BtnSetConversionFactor_Click(object sender, RoutedEventArgs e)
    {
      // Applies whatever is in the box without checking it here.
      Utility.SetConversionFactor(TxtConversionFactor.Text); 
    }

    private void TxtConversionFactor_PreviewTextInput(object sender, TextCompositionEventArgs e)
    { 
      TextBox cc = (TextBox)sender; 
      // For the conversion factor box the last two arguments are true and false.
      Utility.CheckIsNumeric(e, cc.Text, true, false); 
    }

    private void BtnDefaultFilter_Click(object sender, RoutedEventArgs e)
    {
      // Resets the filter parameters to their defaults.
      _SetDefaultPar();	
    }

    private void TxtBorder_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Any of the three border boxes updates the preview label from all three values.
      Utility.SetBorderRgb(TxtBorderR.Text, TxtBorderG.Text, TxtBorderB.Text, LblBorderColor);
    }

    private void BtnGetByMouse_Click(object sender, RoutedEventArgs e)
    {
      // Starts picking the camera region with the mouse.
      MyRegionManager.GetByMouse();
    }

    private void BtnSetCameraRegion_Click(object sender, RoutedEventArgs e)
    {
      // Applies the region typed in the text boxes.
      MyRegionManager.SetCameraRegion();
    }

    private void BtnSetBorder_Click(object sender, RoutedEventArgs e)
    {
      // Applies the border typed in the text boxes.
      MyBorderManager.SetBorder();
    }

    private void BtnDisableRegion_Click(object sender, RoutedEventArgs e)
    {
      // Writes -1 into the region width box before applying it; -1 is the value this Disable
      // button feeds to SetCameraRegion.
      TxtCameraRegionW.Text = "-1";
      MyRegionManager.SetCameraRegion();
    }

    private void BtnDisableBorder_Click(object sender, RoutedEventArgs e)
    {
      // Writes -1 into the left border box before applying it.
      TxtBorderLeft.Text = "-1";
      MyBorderManager.SetBorder();
    }

    private void SyleLixWindow_Loaded(object sender, RoutedEventArgs e)
    {
      // Video setup runs once the window has loaded.
      Utility.SetVideo();
    }

    private void Txt_PreviewTextInput(object sender, TextCompositionEventArgs e) 
    { 
      TextBox cc = (TextBox)sender;
      bool Int=true;
      try 
      {
        // A Tag of "-1" keeps Int true; any other Tag sets it false. A box with no Tag throws on
        // ToString, which the empty catch absorbs, so Int also stays true.
        if (cc.Tag.ToString() != "-1") Int=false;
      }
      catch
      {
      }
      Utility.CheckIsNumeric(e, cc.Text, false, Int);
    }

    private void FormHost_PreviewKeyUp(object sender, KeyEventArgs e)
    {
      // Shift state is tracked for the mouse tools; releasing either Shift key clears it.
      if(e.Key==Key.LeftShift || e.Key == Key.RightShift)   MouseFunctions.Shift = false; 
    }
    
    private void FormHost_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Either Shift key sets the flag while held.
      if (e.Key == Key.LeftShift || e.Key == Key.RightShift) MouseFunctions.Shift = true; 

     // PageUp enlarges the image only when it is not already enlarged; a second PageUp does
     // nothing.
     if (e.Key == Key.PageUp && !_IsZoom)
     {
       if (!_FirstTime)
       {
         // Current sizes are saved only on the first PageUp, so PageDown restores the layout seen
         // then.
         _SaveC1 = MainGrid.ColumnDefinitions[1].ActualWidth;
         _SaveC2 = MainGrid.ColumnDefinitions[0].ActualWidth;
         _SaveC3 = MainGrid1.RowDefinitions[1].ActualHeight;
         _SaveC4 = MainGrid1.RowDefinitions[0].ActualHeight;
         _SavePxW = PxVisionImage.Width;
         _SavePxH = PxVisionImage.Height;
         _FirstTime = true;
       }
       // Column 1 and row 1 drop to zero; column 0 takes both widths and row 0 gets a 4:3 height.
       MainGrid.ColumnDefinitions[1].Width = new GridLength(0);
       MainGrid.ColumnDefinitions[0].Width = new GridLength(_SaveC1 + _SaveC2);
       MainGrid1.RowDefinitions[1].Height  = new GridLength(0);
       // Worked example: columns of 900 and 300 give a 1200 wide column and a 1200 / 1.33333333 =
       // 900 high row.
       MainGrid1.RowDefinitions[0].Height  = new GridLength((_SaveC1 + _SaveC2)/ 1.33333333);
       PxVisionImage.Width = (int)(_SaveC1 + _SaveC2);
       PxVisionImage.Height = (int)(PxVisionImage.Width / 1.333);

       Utility.SetDefaultZoom();
       _IsZoom = true;
       return;
     }

     // PageDown restores only while enlarged, putting back every saved size.
     if (e.Key == Key.PageDown && _IsZoom)
     {
       MainGrid.ColumnDefinitions[1].Width = new GridLength(_SaveC1);
       MainGrid.ColumnDefinitions[0].Width = new GridLength(_SaveC2);
       MainGrid1.RowDefinitions[1].Height = new GridLength(_SaveC3);
       MainGrid1.RowDefinitions[0].Height = new GridLength(_SaveC4);
       PxVisionImage.Width = _SavePxW;
       PxVisionImage.Height = _SavePxH;

       // Both directions end by resetting the image box zoom to its default.
       Utility.SetDefaultZoom();
       _IsZoom = false;
       return;
     }

    }

    private void MainWindow_CaptureStartStop(object sender, Boolean e)
    {
      // While capture runs, multi-frame, crop and measure are disabled, and CaptureIsStart follows
      // the event value.
      CheckMultiFrame.IsEnabled = !e; 
      BtnCropImage.IsEnabled = !e;
      BtnMeasure.IsEnabled = !e;

      CaptureIsStart = e;
      // The button shows a localised Start or Stop label that matches the new state.
      if (!e) BtnStartTest.Content = Locale.Instance["@_START TEST"];
      else    BtnStartTest.Content = Locale.Instance["@_STOP TEST"];
    }

    private void PxVisionImage_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      // Right-button release is ignored; only a right-button press has a handler.
      if (e.Button == System.Windows.Forms.MouseButtons.Right) return;
      MouseFunctions.GetMouseUp(e.Location);
    }

    private void PxVisionImage_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      if (e.Button == System.Windows.Forms.MouseButtons.Right)
      {
        // Right-button presses go to their own handler and never start a left-button drag.
        MouseFunctions.GetMouseRight(e.Location);
        return;
      }

      MouseFunctions.GetMouseDown(e.Location); 
    }

    private void PxVisionImage_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
    {
         // Every mouse move is forwarded in image box coordinates.
         MouseFunctions.GetMousePosition(e.Location); 
    }

    private void ComboGrayMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // The combo index is stored as the gray mode, so 0 to 3 follow the item order set in
      // _InstanzClass; the RGB and HSV tabs are then re-enabled to match.
      MyVisionDirector.MyPxCore.MyPxFiltering.GrayImage = ComboGrayMode.SelectedIndex;
      _EnableTabs();
    }

    private void SliderStepGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // The step value label is shown and hidden together with the step slider.
      if ((bool)e.NewValue) LblStepGridValue.Visibility = Visibility.Visible; else LblStepGridValue.Visibility = Visibility.Hidden;
    }

    private void _SetGrid_Click(object sender, RoutedEventArgs e)
    {
      MenuItem _Item = (MenuItem)sender;
      // The Tag comes from _SetGridMenu, with -1 meaning Grid Off.
      int _Val = int.Parse(_Item.Tag.ToString()); 
      MyPxGrid.GridType = _Val;
    }

    private void _SetCrop_Click(object sender, RoutedEventArgs e)
    {
      MenuItem _Item = (MenuItem)sender;
      int _Val = int.Parse(_Item.Tag.ToString());
      switch (_Val)
      {
	 // Tag 0 starts a rectangle drag for cropping; no mouse-up delegate is passed.
	 case 0: MouseFunctions.CropFunction
	        (null,new MouseFunctions.DMouseMove(MouseFunctions.GetRectangleMouseMove));
	 break;
       // Tag 1 saves the image currently shown as JPEG, or does nothing when no image is shown.
       case 1: Image<Bgr, byte> _Img = (Image<Bgr, byte>)PxVisionImage.Image;
	 if (_Img == null) break;
	 Utility.SaveJpgImage(_Img.Mat,null);
	 break;
      }
    }

    private void _Zoom_Click(object sender, RoutedEventArgs e)
    {
      MenuItem _Item = (MenuItem)sender;
      int _Val = int.Parse(_Item.Tag.ToString());
      // The menu Tag selects one of the zoom factors below.
      _PerformZoom(_Val);
    }

    private void _PerformZoom(int _Val)
    {
      // The base scale fits the frame width to the control width; for example an 800 wide control
      // and a 640 wide frame give 1.25.
      double z = (double)PxVisionImage.Width / MyVisionDirector.MyPxCamera.CurrentFrameWidth;
      switch (_Val)
      {
	 // There is no case 3, so "100%" keeps the fit-to-width scale. With the base of 1.25, case 0
	 // gives 0.3125 and case 7 gives 2.5.
	 case 0: z *= 0.25; break;
	 case 1: z *= 0.50; break;
	 case 2: z *= 0.75; break;
	 case 4: z *= 1.25; break;
	 case 5: z *= 1.50; break;
	 case 6: z *= 1.75; break;
	 case 7: z *= 2.00; break;
      }
      Utility.ArrangeZoom(z);
    }

    internal void DisableAllRegion()
    {
      // Clearing the three delegates turns off region drawing and region and border setting at
      // once.
      MyDrawCameraRegion = null;
      SetCameraRegion = null;
      SetBorder = null;
    }

    private void _Measure_Click(object sender, RoutedEventArgs e)
    {
      MenuItem _Item = (MenuItem)sender;
      int _Val = int.Parse(_Item.Tag.ToString());
      switch (_Val)
      {
	 // Tags 0, 1 and 2 start the line, rectangle and circle measure tools.
	 case 0: MouseFunctions.MeasureLine();
	 break;
       case 1: MouseFunctions.MeasureRectangle();
	 break;
       case 2: MouseFunctions.MeasureCircle();
	 break;
      }
    }

    private void _Menu_Closed(object sender, RoutedEventArgs e)
    {
      // Closing any menu resets its open flag, so the next button press builds the menu again
      // instead of closing it.
      _ContextMenuGrid = false;
    }   

    private void _MenuMeasure_Closed(object sender, RoutedEventArgs e)
    {
      _ContextMenuMeasure = false;
    }

    private void _MenuZoom_Closed(object sender, RoutedEventArgs e)
    {
      _ContextMenuZoom = false;
    }

    private void _SetCrop_Closed(object sender, RoutedEventArgs e)
    {
      _ContextMenuCrop = false;
    }

    private void BtnSetGrid_Click(object sender, RoutedEventArgs e)
    {
      _CreateMenuGrid();
    }
   
    private void BtnMenu_Click(object sender, RoutedEventArgs e)
    {
      // Opens the modal main menu dialog.
      _CreateMenu();
    }

    private void BtnMeasure_Click(object sender, RoutedEventArgs e)
    {
      _CreateMenuMeasure();
    }

    private void BtnZoom_Click(object sender, RoutedEventArgs e)
    {
      _CreateMenuZoom();
    }

    private void SliderStepGrid_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      // The slider can fire before SetCls has created MyPxGrid, so changes are ignored until then.
      if (MyPxGrid == null) return;
      MyPxGrid.GridStep = (int)e.NewValue;
    }

    private void BtnStartTest_Click(object sender, RoutedEventArgs e)
    {
      // Does nothing when no tool has set StartTest.
      StartTest?.Invoke();
    }

    private void CheckMultiFrame_Click(object sender, RoutedEventArgs e)
    {
      // IsChecked may be null on a three-state box; anything but false counts as checked.
      if (CheckMultiFrame.IsChecked == false) FlagMultiFrame = false;
      else FlagMultiFrame = true;
    }

    private void SyleLixWindow_Closing(object sender,CancelEventArgs e)
    {
      // During start-up, or whenever ForceClosing is set, the window closes with no question and
      // no disconnect.
      if (ForceClosing) return;
      if (!AcceptClosing())
      {
        // Cancelling the Closing event keeps the window open when the user answers No.
        e.Cancel = true;
        return;
      }
       // The camera and server connections are closed only after the close has been accepted.
       MyVisionDirector.DisconnectAll();
    }

    private void BtnTest_Click(object sender, RoutedEventArgs e)
    {
      // Runs the chessboard calibration test.
      _TestChess(); 
    }
    #endregion

    private void _SetEnumsValues()
    {
      // Eight morphology names, shown for slider values 0 to 7.
      _MorphoValues = new string[8]; 

      _MorphoValues[0] = "Erode"; 
      _MorphoValues[1] = "Dilate"; 
      _MorphoValues[2] = "Open"; 
      _MorphoValues[3] = "Close"; 
      _MorphoValues[4] = "Gradient"; 
      _MorphoValues[5] = "TopHat"; 
      _MorphoValues[6] = "BlackHat"; 
      _MorphoValues[7] = "HitMiss"; 

      // Eleven threshold names, shown for slider values 0 to 10.
      _ThresholdValues = new string[11]; 

      _ThresholdValues[0] = "Binary"; 
      _ThresholdValues[1] = "BinaryInv"; 
      _ThresholdValues[2] = "Otsu"; 
      _ThresholdValues[3] = "ToZero"; 
      _ThresholdValues[4] = "ToZeroInv"; 
      _ThresholdValues[5] = "Triangle"; 
      _ThresholdValues[6] = "Trunc"; 
      _ThresholdValues[7] = "Adapt 1"; 
      _ThresholdValues[8] = "Adapt 2"; 
      _ThresholdValues[9] = "Adapt 3"; 
      _ThresholdValues[10] = "Adapt 4";

    }

    private void _ReadArgs()
    {
      // Element 0 of GetCommandLineArgs is the program itself, so the configuration is element 1
      // and the server mode element 2.
      string[] _Args = Environment.GetCommandLineArgs();
      if (_Args.Length > 1) ArgCfg = _Args[1];
      if (_Args.Length > 2)
      {
        try
        {
          int Val = int.Parse(_Args[2]);
          // Values outside 0 to 3, or text that is not a number, leave ArgServer at -1.
          if (Val < 0 || Val > 3) return;
          ArgServer = Val;
        }
        catch
        {
          return;
        }
      }
    }

    internal void WriteCameraPar()
    {
      if (NoWriteCameraPar) return;
      // Copies 14 settings from MyCameraSettings to the camera; CaptureFrame calls this before
      // handling each camera frame.
      MyVisionDirector.MyPxCamera.BrighTness       = MyCameraSettings.BrighTness;
      MyVisionDirector.MyPxCamera.Contrast         = MyCameraSettings.Contrast;
      MyVisionDirector.MyPxCamera.SharpNess        = MyCameraSettings.SharpNess;
      MyVisionDirector.MyPxCamera.Gamma            = MyCameraSettings.Gamma;
      MyVisionDirector.MyPxCamera.BackLight        = MyCameraSettings.BackLight;
      MyVisionDirector.MyPxCamera.Exposure         = MyCameraSettings.Exposure;
      MyVisionDirector.MyPxCamera.AutoExposure     = MyCameraSettings.AutoExposure;
      MyVisionDirector.MyPxCamera.Saturation       = MyCameraSettings.Saturation;
      MyVisionDirector.MyPxCamera.Hue              = MyCameraSettings.Hue;
      MyVisionDirector.MyPxCamera.ManualFocus      = MyCameraSettings.ManualFocus;
      MyVisionDirector.MyPxCamera.Gain             = MyCameraSettings.Gain;
      MyVisionDirector.MyPxCamera.WhiteBalance     = MyCameraSettings.WhiteBalance;
      MyVisionDirector.MyPxCamera.WhiteAuto        = MyCameraSettings.WhiteAuto;
      MyVisionDirector.MyPxCamera.AutoFocus        = MyCameraSettings.AutoFocus;
    }

    internal void CaptureFrame(object sender,EventArgs e)
    {
       // Once CaptureIsStart is false, the next grabbed frame stops the camera, clears the
       // callback, optionally blanks the image and raises CaptureIsFinished.
       if (!CaptureIsStart) 
       {
	  MyVisionDirector.MyPxCamera.StopCapture();
	  CaptureVideoFrame = null;
	  if (_ForceImageNull)
         {
	    _ForceImageNull = false;
	    PxVisionImage.Image = null; 
         }
         CaptureIsFinished?.Invoke(this,true);
         return;
       }

      // A frame grabbed while no callback is set is dropped.
      if (CaptureVideoFrame == null) return;

      // File mode replaces the camera frame with a color image loaded from disk on every grab.
      if (_GetMatFromFile)
      {
        try
        {
          FrameCapture = new Mat(_MatFileName, Emgu.CV.CvEnum.ImreadModes.Color);
          int Count = MyVisionDirector.MyPxCamera.ImagesAdd;
          // ImagesAdd above 1 adds the image to itself. With 3, Sum ends as three times the frame,
          // and 8-bit channels saturate at 255, so a pixel of 100 becomes 255.
          if (Count > 1)
          {
            Mat Sum = FrameCapture.Clone();
            Count--;
            for (int t = 0; t < Count; t++)
            {
              CvInvoke.Add(Sum, FrameCapture, Sum);
            }
            FrameCapture = Sum.Clone();
          }
          // File frames skip the _Busy guard and WriteCameraPar and go straight to the callback.
          CaptureVideoFrame();
          return; 
        }
        catch
        {
          // A load failure turns file mode off, and this frame falls through to the camera path.
          _GetMatFromFile = false;
        }
      }


      // If the camera gives no frame, nothing else runs.
      if (!MyVisionDirector.MyPxCamera.FrameRetrive(FrameCapture, 0)) return;
      // A frame that arrives while one is still being handled is dropped.
      if (_Busy) return;
      _Busy = true;
      try
      {
        // Settings are pushed before the callback, so changes made in the UI reach the camera with
        // the frame being handled.
        WriteCameraPar();
        CaptureVideoFrame();
      }
      catch (Exception x)
      {
        ;
      }
      // _Busy is reset even when the callback throws, because the exception is caught above.
      _Busy = false;
    }
    #region Enable Zone 
    // Set enable status from all process methods 
    internal bool GaussianEnable 
    { 
      // Each enable property stores its flag and locks or unlocks its sliders, so the sliders must
      // exist before any setter runs.
      set 
      { 
        _GaussianEnable = value; 
        _SliderGaussian.SliderValue.IsEnabled = value; 
      } 
      get 
      { 
        return _GaussianEnable; 
      } 
    } 

    internal bool ErodeEnable
    {
      get
      {
        return _ErodeEnable;
      }
      set
      {
        _ErodeEnable = value;
        _SliderErode.SliderValue.IsEnabled = value;
        _SliderTypeErode.SliderValue.IsEnabled = value;
      }
    }

    internal bool DilateEnable
    {
      get
      {
        return _DilateEnable;
      }
      set
      {
        _DilateEnable = value;
        _SliderDilate.SliderValue.IsEnabled = value;
        _SliderTypeDilate.SliderValue.IsEnabled = value;
      }
    }

    internal bool BlurEnable 
    { 
      get 
      { 
        return _BlurEnable; 
      } 
      set 
      { 
        _BlurEnable = value; 
        _SliderBlur.SliderValue.IsEnabled = value; 
      } 
    } 

    internal bool MedianBlurEnable 
    { 
      get 
      { 
        return _MedianBlurEnable; 
      } 
      set 
      { 
        _MedianBlurEnable = value; 
        _SliderMedianBlur.SliderValue.IsEnabled = value; 

      } 
    } 

    internal bool LaplacianEnable 
    { 
      get 
      { 
        return _LaplacianEnable; 
      } 
      set 
      { 
        _LaplacianEnable = value; 
        _SliderLaplacian.SliderValue.IsEnabled = value; 
      } 
    } 

    internal bool Gamma 
    { 
      get 
      { 
        return _Gamma; 
      } 
      set 
      { 
        _Gamma = value; 
        _SliderGamma.SliderValue.IsEnabled = value; 
      } 
    } 

    internal bool HistoGram
    { 
      get 
      { 
        return _HistoGram; 
      } 
      set 
      { 
        _HistoGram = value; 
        _SliderHisto.SliderValue.IsEnabled = value; 
      } 
    }

    internal bool Morphology
    { 
      get 
      { 
        return _Morphology; 
      } 
      set 
      { 
        _Morphology = value; 
        _SliderMorpho.SliderValue.IsEnabled = value; 
        _SliderMorphoSize.SliderValue.IsEnabled = value; 
        _SliderMorphoIterations.SliderValue.IsEnabled = value; 
      } 
    }

    internal bool Contrast 
    { 
      get 
      { 
        return _Contrast; 
      } 
      set 
      { 
        _Contrast = value; 
        _SliderAlpha.SliderValue.IsEnabled = value; 
        _SliderBeta.SliderValue.IsEnabled = value; 
      } 
    } 

    internal bool CannyEnable 
    { 
      get { return _CannyEnable; } 
      set 
      { 
        _CannyEnable = value; 
        _SliderCanny1.SliderValue.IsEnabled = value; 
        _SliderCanny2.SliderValue.IsEnabled = value;  
      } 
    }

    internal bool ThreSholdEnable
    {
      get
      {
        return _ThreSholdEnable;
      }
      set
      {
        _ThreSholdEnable = value;
        _SliderType.SliderValue.IsEnabled =  value;
      }
    }

    // Set enable status from all process methods 
    internal bool AllFilters 
    { 
      get 
      { 
        return _AllFilters; 
      } 
      set 
      { 
        _AllFilters = value; 
        // Applies one value to every filter flag and to the region and border managers; StopAll
        // and the constructor use it to disable them all.
        GaussianEnable = value; 
        BlurEnable = value; 
        MedianBlurEnable = value; 
        LaplacianEnable = value; 
        ErodeEnable = value; 
	// Region and border enables are switched along with the filters.
	MyRegionManager.CameraRegionEnable = value;
	MyBorderManager.BorderEnable = value;
        DilateEnable = value; 
        CannyEnable = value; 
        Gamma = value; 
        Contrast = value; 
        HistoGram = value; 
        Morphology = value; 
        ThreSholdEnable = value;
      } 
    }

    /// <summary>
    /// Set only through MainWindow_CaptureStartStop, from the CaptureStartStop event.
    /// </summary>
    internal bool CaptureIsStart { get; set; }

    private void _SetAnchorErosion()
    {
      bool _Val = CheckAnchorErosion.IsChecked == true;
      // The checked state is stored as 1 or 0 on the filter.
      if (_Val) MyVisionDirector.MyPxCore.MyPxFiltering.ErodeAnchor = 1;  else MyVisionDirector.MyPxCore.MyPxFiltering.ErodeAnchor = 0; 
    }

    private void _SetAnchorDilate()
    {
      bool _Val = CheckAnchorDilate.IsChecked == true;
      if (_Val) MyVisionDirector.MyPxCore.MyPxFiltering.DilateAnchor = 1;  else MyVisionDirector.MyPxCore.MyPxFiltering.DilateAnchor = 0; 

    }

    internal void EnableSliderGenericCircles(bool Value)
    {
      // Unlocks or locks the threshold type, both Canny sliders and the Laplacian slider without
      // changing their enable flags.
      _SliderType.SliderValue.IsEnabled = Value;
      _SliderCanny1.SliderValue.IsEnabled = Value;
      _SliderCanny2.SliderValue.IsEnabled = Value;
      _SliderLaplacian.SliderValue.IsEnabled = Value;
    }

    #endregion

    /// <summary>
    /// Wraps CvInvoke.CalibrateCamera: the point arrays are turned into Emgu vectors, and each
    /// view's rotation and translation are copied into new Mats before the vectors are disposed.
    /// The return value is the reprojection error.
    /// </summary>
    double CalibrateCamera(MCvPoint3D32f[][] objectPoints, System.Drawing.PointF[][] imagePoints, System.Drawing.Size imageSize, IInputOutputArray cameraMatrix, IInputOutputArray distortionCoeffs, Emgu.CV.CvEnum.CalibType calibrationType, MCvTermCriteria termCriteria, out Mat[] rotationVectors, out Mat[] translationVectors)
    {
      // Each view needs both its object points and its image points, so the two arrays must have
      // the same length.
      Debug.Assert(objectPoints.Length == imagePoints.Length, "The number of images for objects points should be equal to the number of images for image points");
      int imageCount = objectPoints.Length;

      using (Emgu.CV.Util.VectorOfVectorOfPoint3D32F ojectPointsVec = new Emgu.CV.Util.VectorOfVectorOfPoint3D32F(objectPoints))
      using (Emgu.CV.Util.VectorOfVectorOfPointF imagePointsVec = new Emgu.CV.Util.VectorOfVectorOfPointF(imagePoints))
      using (Emgu.CV.Util.VectorOfMat rotationVecs = new Emgu.CV.Util.VectorOfMat())
      using (Emgu.CV.Util.VectorOfMat translationVecs = new Emgu.CV.Util.VectorOfMat())
      {
        double reprojectionError = CvInvoke.CalibrateCamera(ojectPointsVec, imagePointsVec, imageSize, cameraMatrix, distortionCoeffs, rotationVecs, translationVecs, calibrationType, termCriteria);
        rotationVectors = new Mat[imageCount];
        translationVectors = new Mat[imageCount];
        for (int i = 0; i < imageCount; i++)
        {
          rotationVectors[i] = new Mat();
          // Each view's Mat taken from the vector is disposed after its data has been copied into
          // the caller's Mat.
          using (Mat matR = rotationVecs[i])
            matR.CopyTo(rotationVectors[i]);

          translationVectors[i] = new Mat();
          using (Mat matT = translationVecs[i])
            matT.CopyTo(translationVectors[i]);
        }
        return reprojectionError;
      }
    }

    /// <summary>
    /// Runs a chessboard calibration 100 times on five fixed images. Each pass grows the refinement
    /// window, shows the undistorted last image and waits for a key.
    /// </summary>
    private void _TestChess()
    {
      for (int Copy = 0; Copy < 100; Copy++)
      {
	 
      string[] arFiles = {"C:\\outpdf\\images\\1.jpg",
	 "C:\\outpdf\\images\\2.jpg",
	 "C:\\outpdf\\images\\3.jpg",
	 "C:\\outpdf\\images\\4.jpg",
	 "C:\\outpdf\\images\\5.jpg"
      };
      int Nimm = arFiles.Length;

      Mat img = new Mat();
      // Camera matrix 3x3 and eight distortion coefficients, as the rational model estimates.
      Mat cameraMatrix = new Mat(3, 3, Emgu.CV.CvEnum.DepthType.Cv64F, 1);
      Mat distCoeffs = new Mat(8, 1, Emgu.CV.CvEnum.DepthType.Cv64F, 1);
      Mat[] rvecs;
      Mat[] tvecs;
      MCvPoint3D32f[][] objectPoints = new MCvPoint3D32f[Nimm][];
      VectorOfPointF[] imagePoints = new VectorOfPointF[Nimm];

      // Inner corner counts of the chessboard: 8 per row, 5 per column, so 40 points per image.
      int width = 8, height = 5;

      System.Drawing.Size patternSize = new System.Drawing.Size(width, height);
      VectorOfPointF corners = new VectorOfPointF();
      for (int k = 0; k < Nimm; k++)
      {
        img = CvInvoke.Imread(arFiles[k], Emgu.CV.CvEnum.ImreadModes.Grayscale);

        // The corners vector is reused for each image; ToArray below copies the points before the
        // next detection overwrites them.
        bool found = CvInvoke.FindChessboardCorners(img, patternSize, corners, Emgu.CV.CvEnum.CalibCbType.AdaptiveThresh);
        if (found)
        {
	   // A half-size of _Wh gives a search window of 2*_Wh+1 pixels per side, 21 for the start
	   // value of 10. The (-1,-1) zero zone means none. Refinement stops after 30 iterations or a
	   // shift under 0.1.
	   CvInvoke.CornerSubPix
	     (img, corners, new System.Drawing.Size(_Wh,_Wh), new System.Drawing.Size (-1,-1),
	     new Emgu.CV.Structure.MCvTermCriteria(30,0.1));
           List<MCvPoint3D32f> objList = new List<MCvPoint3D32f>();
           // Object points are laid out row by row in chessboard square units, the same row-major
           // order in which the corners are found.
           for (int i = 0; i < patternSize.Height; i++)
           {
              for (int j = 0; j < patternSize.Width; j++)
                 objList.Add(new MCvPoint3D32f(j, i, 0));
           }
           objectPoints[k] = objList.ToArray();
           imagePoints[k] = new VectorOfPointF(corners.ToArray());
        }
      }

      // Calibrates with the rational distortion model over all views, using the size of the last
      // loaded image.
      double err =
      CalibrateCamera(objectPoints, imagePoints.Select(a => a.ToArray()).ToArray(),
      img.Size, cameraMatrix, distCoeffs, Emgu.CV.CvEnum.CalibType.RationalModel,
      new MCvTermCriteria(30, 0.1), out rvecs, out tvecs);

      System.Drawing.Size size = CvInvoke.Imread(arFiles[4], Emgu.CV.CvEnum.ImreadModes.Grayscale).Size;
      System.Drawing.Rectangle roi = new System.Drawing.Rectangle();
      // An alpha of 1.0 keeps every source pixel in the new camera matrix, so undistorted images
      // can have black borders; roi receives the valid area.
      Mat newCameraMatrix = CvInvoke.GetOptimalNewCameraMatrix(cameraMatrix, distCoeffs, size, 1.0d, size, ref roi);
      Mat imagDest = img.Clone();

      // Undistorts the last image loaded in the loop.
      CvInvoke.Undistort(img, imagDest, newCameraMatrix, distCoeffs);
      Mat imagDest1 = imagDest.Clone();

      Image<Bgr, byte> OutputImage = imagDest1.ToImage<Bgr, byte>();
      PutImageInVision(OutputImage);

      // The next pass refines corners with a window one pixel larger on each side.
      _Wh++;

      CvInvoke.WaitKey(0);
      }
    }

    private void _SetDefaultPar()
    {
      DisableEvents();
      // SetDefault resets the filter values, and SetFilterPar copies them back to the controls.
      MyVisionDirector.MyPxCore.MyPxFiltering.SetDefault();
      SetFilterPar();
      EnableEvents();
    }

    #region ColorObject 
    private void _HsvColors_DataChanged(object sender, EventArgs e)
    {
      // Hue is stored at half the picker value and S and V as bytes; for example a picker hue of
      // 241 stores 120, which _ShowHSV later shows as 240.
      MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdHmin = _HsvColors.HminValue / 2;
      MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdHmax = _HsvColors.HmaxValue / 2;
      MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdSmin = (byte)_HsvColors.SminValue;
      MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdSmax = (byte)_HsvColors.SmaxValue;
      MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdVmin = (byte)_HsvColors.VminValue;
      MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdVmax = (byte)_HsvColors.VmaxValue;
    }

    private void _RgbColors_DataChanged(object sender, EventArgs e)
    {
      // RGB bounds are stored as bytes with no scaling.
      MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdRmin = (byte)_RgbColors.RminValue;
      MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdRmax = (byte)_RgbColors.RmaxValue;
      MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdGmin = (byte)_RgbColors.GminValue;
      MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdGmax = (byte)_RgbColors.GmaxValue;
      MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdBmin = (byte)_RgbColors.BminValue;
      MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdBmax = (byte)_RgbColors.BmaxValue;
    }

#endregion

    private void BtnGetHsvRect_Click(object sender, RoutedEventArgs e)
    {
      // Starts a rectangle drag on the image; the HSV ranges found inside it come back through
      // _GetHsvValues.
      MouseFunctions.HSVFunction
         (null, new MouseFunctions.DMouseMove(MouseFunctions.GetRectangleMouseMove), BtnGetHsvRect, _GetHsvValues);
    }

    private void BtnGetRgbRect_Click(object sender, RoutedEventArgs e)
    {
      // Same drag for RGB ranges, which come back through _GetRgbValues.
      MouseFunctions.RGBFunction
         (null, new MouseFunctions.DMouseMove(MouseFunctions.GetRectangleMouseMove), BtnGetRgbRect, _GetRgbValues);
    }
    // Set user parameter 

    internal void SetFilterPar()
    {
      // Refreshes the conversion factor box and gray mode combo from the loaded configuration.
      TxtConversionFactor.Text = MyVisionDirector.MyPxCamera.ConversionFactorMM.ToString(NewProvider);
      ComboGrayMode.SelectedIndex = MyVisionDirector.MyPxCore.MyPxFiltering.GrayImage;
    }

   internal void DisableEvents() 
    { 
    } 

    internal void EnableEvents() 
    { 
    }

    private void _LoadImage()
    {
      Microsoft.Win32.OpenFileDialog _Dial = new Microsoft.Win32.OpenFileDialog();
      _Dial.DefaultExt = "*.jpg";
      _Dial.FileName = "*.jpg";
      _Dial.Filter = "Image (*.jpg)|*.jpg";
      _Dial.Title = "Load Image";
      // ShowDialog returns null or false on cancel, and then nothing changes.
      bool? result = _Dial.ShowDialog();
      if (result == true)
      {
        LblFileName.Content = Path.GetFileName(_Dial.FileName);
        LblFileName.ToolTip = _Dial.FileName; 
        _MatFileName = _Dial.FileName;
        // The From File box becomes usable only after a file has been chosen.
        CheckFromFile.IsEnabled = true;
       }
    }

    internal void SetLedStatus()
    {
      // LedOn is a bit mask: 0x01 to 0x80 map to buttons L1 to L8. For example 0x05 turns L1 and
      // L3 red and the rest gray.
      _SetBackGround(BtnL1,0x01);
      _SetBackGround(BtnL2,0x02);
      _SetBackGround(BtnL3,0x04);
      _SetBackGround(BtnL4,0x08);
      _SetBackGround(BtnL5,0x10);
      _SetBackGround(BtnL6,0x20);
      _SetBackGround(BtnL7,0x40);
      _SetBackGround(BtnL8,0x80);
    }

    private void _SetBackGround(Button _Btn, byte _P)
    {
      // A button is red only when its bit is set in LedOn.
      if ((MyVisionDirector.MyPxCamera.LedOn & _P) == _P) _Btn.Background = Brushes.Red;
      else _Btn.Background = Brushes.Gray;
    }

    private void _SetMeasureMenu()
    {
      int _Children = 2; 
      // Three entries: Line, Rectangle and Circle, tagged 0 to 2.
      _BtnMeasureMenu = new GridMenu[_Children + 1];

      for (int i = 0; i < _BtnMeasureMenu.Length; i++) _BtnMeasureMenu[i] = new GridMenu();

      _BtnMeasureMenu[0].Menu = "Line"; _BtnMeasureMenu[0].Tag = 0;
      _BtnMeasureMenu[1].Menu = "Rectangle"; _BtnMeasureMenu[1].Tag = 1;
      _BtnMeasureMenu[2].Menu = "Circle"; _BtnMeasureMenu[2].Tag = 2;
    }

    internal void Exit()
    {
      // Close goes through the Closing handler, so the user is asked to confirm unless
      // ForceClosing is set.
      Close();
    }

    private void _SetCropMenu()
    {
      int _Children = 1;
      // Two entries: crop by mouse (0) and save the full image (1).
      _BtnCropMenu = new GridMenu[_Children + 1];

      for (int i = 0; i < _BtnCropMenu.Length; i++) _BtnCropMenu[i] = new GridMenu();

      _BtnCropMenu[0].Menu = "Crop Image"; _BtnCropMenu[0].Tag = 0;
      _BtnCropMenu[1].Menu = "Full Image"; _BtnCropMenu[1].Tag = 1;
    }

    private void _SetZoomMenu()
    {
      int _Children = 7;
      // Eight zoom entries; the Tags match the cases in _PerformZoom.
      _BtnZoomMenu = new GridMenu[_Children + 1];
      for (int i = 0; i < _BtnZoomMenu.Length; i++) _BtnZoomMenu[i] = new GridMenu();

      _BtnZoomMenu[0].Menu = "25%";  _BtnZoomMenu[0].Tag = 0;
      _BtnZoomMenu[1].Menu = "50%";  _BtnZoomMenu[1].Tag = 1;
      _BtnZoomMenu[2].Menu = "75%";  _BtnZoomMenu[2].Tag = 2;
      _BtnZoomMenu[3].Menu = "100%"; _BtnZoomMenu[3].Tag = 3;
      _BtnZoomMenu[4].Menu = "125%"; _BtnZoomMenu[4].Tag = 4;
      _BtnZoomMenu[5].Menu = "150%"; _BtnZoomMenu[5].Tag = 5;
      _BtnZoomMenu[6].Menu = "175%"; _BtnZoomMenu[6].Tag = 6;
      _BtnZoomMenu[7].Menu = "200%"; _BtnZoomMenu[7].Tag = 7;
    }

    private void _SetGridMenu()
    {
      int _Children = 4;
      // Five entries; grid types use Tags 0 to 3 and Grid Off uses -1.
      _BtnGridMenu = new GridMenu[_Children+1];
      for (int i = 0; i < _BtnGridMenu.Length; i++) _BtnGridMenu[i] = new GridMenu();

      _BtnGridMenu[0].Menu = "Center Circular Grid"; _BtnGridMenu[0].Tag = 0;
      _BtnGridMenu[1].Menu = "Mobile Circular Grid"; _BtnGridMenu[1].Tag = 1;
      _BtnGridMenu[2].Menu = "Linear Grid";          _BtnGridMenu[2].Tag = 2;
      _BtnGridMenu[3].Menu = "Square Grid";          _BtnGridMenu[3].Tag = 3;
      _BtnGridMenu[4].Menu = "Grid Off";             _BtnGridMenu[4].Tag = -1;
    }
 
    private void _CreateMenuMeasure()
    {
      // Toggles the measure menu on its button.
      _CreateGenericMenu(ref _ContextMenuMeasure,
          BtnMeasure, _BtnMeasureMenu,_MenuMeasure_Closed, _Measure_Click);
    }
  
    private void _CreateMenuZoom()
    {
      // Toggles the zoom menu on its button.
      _CreateGenericMenu(ref _ContextMenuZoom,
          BtnZoom, _BtnZoomMenu, _MenuZoom_Closed, _Zoom_Click);
    }

    private void _CreateGenericMenu(ref bool _FlagOpen, Button _Btn, GridMenu[] _Grid,
      RoutedEventHandler _MenuClosed, RoutedEventHandler _MenuOpen)
    {
      // A second press while the menu is flagged open closes it and clears the flag without
      // building a new one.
      if (_FlagOpen)
      {
        _FlagOpen = false;
        if (_Btn.ContextMenu == null) return;
        _Btn.ContextMenu.IsOpen = false;
        return;
      }
     
      // A new menu is built on each opening. Every item carries the entry's Tag and shares one
      // click handler, which reads the Tag back.
      ContextMenu cm = new ContextMenu();
      for (int i = 0; i < _Grid.Length; i++)
      {
        cm.Closed += _MenuClosed;
        MenuItem item = new MenuItem();
        item.Header = _Grid[i].Menu;
        item.Tag = _Grid[i].Tag;
        item.Click += _MenuOpen;
        item.Cursor = Cursors.Hand;
        item.Height = 35;
        cm.Items.Add(item);
      }
      // The menu is attached to the button so the next press can find it and close it.
      _Btn.ContextMenu = cm;
      _Btn.ContextMenu.IsOpen = true;
      _FlagOpen = true;
    }

    private void _CreateMenu()
    { 
		   // The main menu is a modal dialog that receives this window.
		   Menu Men = new Menu(this); 
		   Men.ShowDialog();  
    }

    private void _CreateMenuCrop()
    {
      _CreateGenericMenu(ref _ContextMenuCrop,
          BtnCropImage, _BtnCropMenu, _SetCrop_Closed, _SetCrop_Click);
    }

    private void _CreateMenuGrid()
    {
      _CreateGenericMenu(ref _ContextMenuGrid, 
          BtnSetGrid, _BtnGridMenu, _Menu_Closed, _SetGrid_Click);
    }

    // Put image in vision 
    internal void PutImageInVision(Image<Bgr, byte> _Image) 
    { 
      // Grids are drawn into the image, passed by ref, before it is shown.
      MyPxGrid.InsertGrids(ref _Image); 

      PxVisionImage.Image = _Image;
      if (ForceZoomDefault)
      {
       // Dispatcher.Invoke runs the zoom reset on the UI thread and waits for it.
       Application.Current.Dispatcher.Invoke(() =>
	 {
	    Utility.SetDefaultZoom();
	 });
         return;    
      }
    } 
 
    internal void EnableDisable(bool _Val) 
    { 
      // True disables the test, grid, measure and crop buttons; false enables them.
      BtnStartTest.IsEnabled = !_Val; 
      BtnSetGrid.IsEnabled = !_Val; 
      BtnMeasure.IsEnabled = !_Val; 
      BtnCropImage.IsEnabled = !_Val; 
      // A disabled grid button also hides the step slider; otherwise GridType is assigned its own
      // value so that the PxGrid setter runs again.
      if (BtnSetGrid.IsEnabled==false) SliderStepGrid.Visibility = Visibility.Hidden; else MyPxGrid.GridType = MyPxGrid.GridType; 
    } 

    internal void CloseAllMenu() 
    { 
      // Tells subscribers to close their menus.
      MenuClose?.Invoke(this, null); 
    } 

    internal void StartCaptureFrame() 
    {
      // A second start while capture runs is ignored.
      if (CaptureIsStart) return; 
      MyVisionDirector.MyPxCamera.StartCapture(); 

      // Mouse picking is blocked while frames are being captured.
      BtnGetByMouse.IsEnabled =false;
      BtnGetHsvRect.IsEnabled = false;
      BtnGetRgbRect.IsEnabled = false;
      BtnGetConversionByMouse.IsEnabled = false;

      // The event handler sets CaptureIsStart to true and updates the buttons.
      CaptureStartStop?.Invoke(this, true); 
    } 

    internal void StopCaptureFrames() 
    {
      // When capture has already stopped, the image is cleared at once; otherwise CaptureFrame
      // clears it later if StopAll requested it.
      if (!CaptureIsStart) PxVisionImage.Image = null;
      BtnGetByMouse.IsEnabled = true;
      BtnGetConversionByMouse.IsEnabled = true;
      BtnGetHsvRect.IsEnabled = true;
      BtnGetRgbRect.IsEnabled = true;
      // This only clears CaptureIsStart through the event; the camera itself stops on the next
      // grabbed frame, in CaptureFrame.
      CaptureStartStop?.Invoke(this,false); 
    }

    // Delegate functions from Getting values from Tool functions 
    private void _GetHsvValues(int _Hmin, int _Hmax,int _Smin,int _Smax,int _Vmin,int _Vmax) 
    { 
      // Values are stored as received. _ShowHSV then shows hue at twice the stored value and
      // raises DataChanged, which halves it back, so the stored hue is unchanged.
      MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdHmin = _Hmin; 
      MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdHmax = _Hmax; 
      MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdSmin = (byte)_Smin; 
      MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdSmax = (byte)_Smax; 
      MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdVmin = (byte)_Vmin; 
      MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdVmax = (byte)_Vmax;
      _ShowHSV();
    }

    private void _GetRgbValues(byte _Rmin, byte _Rmax,byte _Gmin,byte _Gmax,byte _Bmin,byte _Bmax) 
    { 
      // Stores the RGB bounds and refreshes the pickers, whose DataChanged writes the same values
      // back.
      MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdRmin = _Rmin; 
      MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdRmax = _Rmax; 
      MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdGmin = _Gmin; 
      MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdGmax = _Gmax; 
      MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdBmin = _Bmin; 
      MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdBmax = _Bmax;
      _ShowRGB();
    }

    #region ZoneEvents 

    private int _GetIndexTab(TabItem _TabName)
    {
      // Finds the tab's position by reference; -1 when it is not in the control.
      for (int i = 0; i < MyTabControl.Items.Count; i++)
      {
        if ((TabItem)MyTabControl.Items[i] == _TabName) return i;
      }
      return -1;
    }

    internal void StartAll(StartTestD _StartTestDelegate, TabItem _TabName) 
    { 
      // Stores the tool's test action and enables the test, grid, measure and crop buttons.
      StartTest = _StartTestDelegate; 
      EnableDisable(false); 

      int _Val = _GetIndexTab(_TabName);
      // A tab not found gives -1, which clears the selection.
      MyTabControl.SelectedIndex = _Val; 

      // The tab Tag picks the acquisition frame index; a missing or non-numeric Tag gives 0.
      if (_TabName.Tag != null)
      {
       try
       {
	 IndexAcqFrame = int.Parse(_TabName.Tag.ToString());
       }
       catch
       {
        IndexAcqFrame = 0;
       }
      }
      else IndexAcqFrame = 0;

      _ForceImageNull = false; 
      MyTabControl.Visibility = System.Windows.Visibility.Visible; 
      // Only the selected tab stays visible, so the user cannot switch tools while one is running.
      for (int i = 0; i < MyTabControl.Items.Count; i++) 
      { 
	 TabItem TabVal = (TabItem)MyTabControl.Items[i]; 
	 if (i == _Val) TabVal.Visibility = System.Windows.Visibility.Visible; 
	 else TabVal.Visibility = System.Windows.Visibility.Hidden; 
      }
    }  
 
    internal void StopAll(bool _ForceNull) 
    { 
      // Asks CaptureFrame to blank the image once the camera has stopped.
      _ForceImageNull = _ForceNull;
      EnableDisable(true); 
      StopCaptureFrames(); 
      MyTabControl.Visibility = System.Windows.Visibility.Hidden; 
      StartTest = null; 
      // Clearing the test action and disabling every filter leaves no tool active.
      AllFilters = false; 
    } 

    private bool _StartPx()
    {
      // A configuration given on the command line skips the start dialog; _UseCamera then keeps
      // its default of false.
      if (ArgCfg != "")
      {
        _StartOk = true;
        CfgFileName = ArgCfg;
        return true;
      }
      StartPxVision StartP = new StartPxVision(this);
      StartP.ShowDialog();
      // CloseMode 0 cancels start-up, 1 chooses the camera, and any other value starts without it.
      if (StartP.CloseMode == 0) return false;
      if (StartP.CloseMode == 1) _UseCamera = true; else _UseCamera = false;
      _StartOk = true;
      CfgFileName = StartP.GetCfgName;
      return true;
    }

    private void _EnableTabs()
    {
      // Both tabs start disabled; gray mode 0 (Th RGB) enables the RGB tab, 3 (Th HSV) enables the
      // HSV tab, and 1 or 2 leave both disabled.
      TabRgb.IsEnabled = false;
      TabHsv.IsEnabled = false;
      if (MyVisionDirector.MyPxCore.MyPxFiltering.GrayImage == 0)
      {
        TabRgb.IsEnabled = true;
        MenuTabRgbHsv.SelectedIndex = 0;
      }
      if (MyVisionDirector.MyPxCore.MyPxFiltering.GrayImage == 3)
      {
        TabHsv.IsEnabled = true;
        MenuTabRgbHsv.SelectedIndex = 1;
      }
    }

    #region Instance__________________ 
    private void _InstanzClass() 
    { 
       // Cancelling the start dialog closes the window before anything else is built.
       if (!_StartPx())
       {
	 this.Close();
	 return;
       }

      // The item order fixes the gray mode numbers 0 to 3 used by _EnableTabs.
      ComboGrayMode.Items.Add("Th RGB");
      ComboGrayMode.Items.Add("Gray");
      ComboGrayMode.Items.Add("RGB");
      ComboGrayMode.Items.Add("Th HSV");

      // The item order fixes the server modes 0 to 3 tested below.
      ComboServerMode.Items.Add("Disable");
      ComboServerMode.Items.Add("Enable Browser Mode");
      ComboServerMode.Items.Add("Enable Monitor Mode");
      ComboServerMode.Items.Add("Enable Mute Mode");


      // Class Instance 
      ElementManipulation.MyWindow = this;
      // The helper classes reach the window through these static references.
      MouseFunctions.MyWindow = this;
      Utility.MyWindow = this;


      // Local Event 
      CaptureStartStop += new EventHandler<Boolean>(MainWindow_CaptureStartStop);

      // Mouse Functions 
      PxVisionImage.FunctionalMode = Emgu.CV.UI.ImageBox.FunctionalModeOption.Everything; 
      // Mouse and zoom events of the WinForms image box are routed to this window's handlers.
      PxVisionImage.MouseMove += new System.Windows.Forms.MouseEventHandler(PxVisionImage_MouseMove); 
      PxVisionImage.MouseDown += new System.Windows.Forms.MouseEventHandler(PxVisionImage_MouseDown); 
      PxVisionImage.MouseUp += new System.Windows.Forms.MouseEventHandler(PxVisionImage_MouseUp); 
      PxVisionImage.OnZoomScaleChange += new EventHandler(PxVisionImage_OnZoomScaleChange);

      // Key events are taken from the host so PageUp, PageDown and Shift work while the image box
      // has focus.
      FormHost.PreviewKeyDown += new KeyEventHandler(FormHost_PreviewKeyDown);
      FormHost.PreviewKeyUp += new KeyEventHandler(FormHost_PreviewKeyUp);
      // Instance Page 

      MyCameraPage               = new CameraPage(this); 
      MyCameraCorrectionPage     = new CameraCorrectionPage(this);
      MySquarePage               = new SquarePage(this); 
      MyFindContoursPage         = new FindContoursPage(this); 
      MyHolePage                 = new HolePage(this); 
      MyFindMatchPage            = new FindMatchPage(this); 
      MyMarkerType1Page          = new MarkerType1Page(this);
      MyGenericLinesPage         = new GenericLinesPage(this); 
      MyGenericCirclesPage       = new GenericCirclesPage(this); 
      MyCircularMarkerPage       = new CircularMarkerPage(this); 
      MyCrossSectionPage         = new CrossSectionPage(this); 
      MyGapCrossSectionPage      = new GapCrossSectionPage(this); 
      MyCalliperPage             = new CalliperPage(this); 
      MyProbeLinePage            = new ProbeLinePage(this); 
      MyProbeAnglePage           = new ProbeAnglePage(this);
      MyFitLinePage              = new FitLinePage(this);
      MyCrossLinesPage           = new CrossLinesPage();
      MyFitCirclePage            = new FitCirclePage(this);
      MyProbeSinglePointPage     = new ProbeSinglePointPage(this);
      MyGrayDetectorPage         = new GrayDetectorPage(this);
      MyContrastDetectorPage     = new ContrastDetectorPage(this);
      MyBrightnessDetectorPage   = new BrightnessDetectorPage(this);
      MyObjectsColorDetectorPage = new ObjectsColorDetectorPage(this);
      MyObjectsAreaDetectorPage  = new ObjectsAreaDetectorPage(this);
      MyBarCodeReaderPage        = new BarCodeReaderPage(this);
      MyOcrReaderPage            = new OcrReaderPage(this);
      MyHistoGramPage            = new HistoGramPage(this);

      MyRegionManager            = new RegionManager(this);
      MyBorderManager            = new BorderManager(this);

      // Five acquisition panels are built; four of them are placed into tool pages below.
      MyAcqValuesPage      = new AcqValuesPage[5]; 
      MyAcqValuesPage[0]   = new AcqValuesPage(this); 
      MyAcqValuesPage[1]   = new AcqValuesPage(this); 
      MyAcqValuesPage[2]   = new AcqValuesPage(this);
      MyAcqValuesPage[3]   = new AcqValuesPage(this); 
      MyAcqValuesPage[4]   = new AcqValuesPage(this);

      FrameCamera.Content  = MyCameraPage;
      FrameCameraCorrection.Content = MyCameraCorrectionPage;
      FrameSquare.Content  = MySquarePage;
      FrameHole.Content    = MyHolePage;
      FrameFindContours.Content = MyFindContoursPage;
      FrameFindMatch.Content = MyFindMatchPage;
      FrameMarkerType1.Content = MyMarkerType1Page;
      FrameGenericLines.Content = MyGenericLinesPage;
      FrameGenericCircles.Content = MyGenericCirclesPage;
      FrameMarkerCM.Content = MyCircularMarkerPage;
      FrameCrossSection.Content = MyCrossSectionPage;
      FrameGapCrossSection.Content = MyGapCrossSectionPage;
      FrameProbeSinglePoint.Content = MyProbeSinglePointPage;
      FrameCalliper.Content = MyCalliperPage;
      FrameProbeLine.Content = MyProbeLinePage;
      FrameProbeAngle.Content = MyProbeAnglePage;
      FrameFitLine.Content = MyFitLinePage;
      FrameCrossLines.Content = MyCrossLinesPage;
      FrameFitCircle.Content = MyFitCirclePage;
      FrameGrayDetector.Content = MyGrayDetectorPage;
      FrameContrastDetector.Content = MyContrastDetectorPage;
      FrameBrightnessDetector.Content = MyBrightnessDetectorPage;
      FrameObjectsColorDetector.Content = MyObjectsColorDetectorPage;
      FrameObjectsAreaDetector.Content = MyObjectsAreaDetectorPage;
      FrameBarCodeReader.Content = MyBarCodeReaderPage;
      FrameOcrReader.Content = MyOcrReaderPage;
      FrameHistoGram.Content = MyHistoGramPage;

     // Acq Panel
      MySquarePage.FrameAcqSquare.Content       = MyAcqValuesPage[0];
      MyHolePage.FrameAcqHole.Content           = MyAcqValuesPage[1];
      MyMarkerType1Page.FrameAcqMarker.Content  = MyAcqValuesPage[3];
      MyCircularMarkerPage.FrameAcqCM.Content   = MyAcqValuesPage[4];
      // Instance class
      MyVisionDirector          = new PxVisionDirector.PxDirector();

      // Loads the configuration and opens the camera when one was chosen.
      PxCore.PxVisionError _PxVisionError = MyVisionDirector.InitPxVision(CfgFileName,_UseCamera);
      if (_PxVisionError != PxCore.PxVisionError.VisionNoError)
      {
        string sError = Locale.Instance["@_PX VISION ERROR"];
        sError = sError + "\n" + _PxVisionError.ToString();
        // A failed start shows the error code in a service-notification message box.
        MessageBoxResult res0 = MessageBox.Show(sError, "SYLELIX", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Yes, MessageBoxOptions.ServiceNotification);
	NoCameraFound NoCa = new NoCameraFound(this);
        bool? DialogResult = NoCa.ShowDialog();
        // If the no-camera dialog returns false, the window closes; otherwise the camera page sets
        // up a new camera and this method returns before SetCls.
        if (DialogResult == false)
        {
           Close();
           return;
        }
        MyCameraPage._SetNewCamera();
        return;
      }

      // The vision classes and sliders are built only after the director has started without
      // error.
      SetCls();
      // The gray mode handler is attached only now, so filling the combo earlier does not trigger
      // it.
      ComboGrayMode.SelectionChanged += new SelectionChangedEventHandler(ComboGrayMode_SelectionChanged);
      // A server mode from the command line replaces the one in the configuration.
      if (ArgServer != -1) MyVisionDirector.MyPxEthServer.Enable = ArgServer; 

      ComboServerMode.SelectedIndex = MyVisionDirector.MyPxEthServer.Enable;
      // Modes 2 and 3 hide the main window and show a separate monitor window; mode 3 hides the
      // monitor too.
      if (MyVisionDirector.MyPxEthServer.Enable>1)
      {
       MyServerMonitorPage = new ServerMonitorPage(this); 
       this.Visibility = Visibility.Hidden; 
       EthServerMonitor xx = new EthServerMonitor(this); 
       xx.Title = "PxServerMonitor : " + MyVisionDirector.MyPxEthServer.IpAddress;  
       xx.FrameMonitor.Content = MyServerMonitorPage; 
       xx.Show(); 
       if (MyVisionDirector.MyPxEthServer.Enable == 3) xx.Visibility = Visibility.Hidden;
      }

      // Mode 1 keeps the main window and places the monitor page in its server frame.
      if (MyVisionDirector.MyPxEthServer.Enable == 1)
      {
         MyServerMonitorPage = new ServerMonitorPage(this);
         FrameEthServer.Content = MyServerMonitorPage;
      }

      TxtIpAddrServer.Text = MyVisionDirector.MyPxEthServer.IpAddress;
    }    

    internal void SetCls() 
    { 
       // Camera settings must exist before _SetSliderCamera binds sliders to them.
       MyCameraSettings          = new CameraSettings(this);
       MyCameraCorrection        = new CameraCorrection(this);
      MySquareDetection         = new SquareDetection(this); 
      MyHoleDetection           = new HoleDetection(this); 
      MyGenericLinesDetection   = new GenericLinesDetection(this); 
      MyGenericCirclesDetection = new GenericCirclesDetection(this); 
      MyFindContours            = new FindContours(this); 
      MyCircularMarkerDetection = new CircularMarkerDetection(this); 
      MyFindMatchDetection      = new FindMatchDetection(this);
      MyMarkerType1Detection    = new MarkerType1Detection(this);
      MyCrossSectionMeasure     = new CrossSectionMeasure(this); 
      MyGapCrossSectionMeasure  = new GapCrossSectionMeasure(this); 
      MyProbeSinglePointMeasure = new ProbeSinglePointMeasure(this); 
      MyCalliperMeasure         = new CalliperMeasure(this); 
      MyProbeLineMeasure        = new ProbeLineMeasure(this);
      MyProbeAngleMeasure       = new ProbeAngleMeasure(this);
      MyFitLine                 = new FitLine(this);
      MyCrossLines              = new CrossLines(this);
      MyFitCircle               = new FitCircle(this);
      MyGrayDetector            = new GrayDetector(this);
      MyContrastDetector        = new ContrastDetector(this);
      MyBrightnessDetector      = new BrightnessDetector(this);
      MyObjectsColorDetector    = new ObjectsColorDetector(this);
      MyObjectsAreaDetector     = new ObjectsAreaDetector(this);
      MyBarCodeReader           = new BarCodeReader(this);
      MyOcrReader               = new OcrReader(this);
      MyHistoGram               = new HistoGram(this);
      MyPxGrid                  = new PxGrid(this);
      MaskManager.MyWindow      = this;
      // Setting the step here gives PxGrid its first step, now that it exists.
      SliderStepGrid.Value = 20; 
       // From now on, closing the window asks for confirmation and disconnects.
       ForceClosing = false;

       // Frame handling starts from this point; each grabbed frame calls CaptureFrame.
       MyVisionDirector.MyPxCamera.ImageGrabbed += CaptureFrame;
       PxVisionImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Normal;

       // _SetSlider must run before the auto focus and white balance checks, because
       // _TestEnableSlider inside it may disable those check boxes first.
       _SetSlider();
       _SetComboCamera();
       _SetAutoFocus();
       _SetAnchorErosionDilate();
       _SetWhiteAuto();
       _SetColorCorrection();
       _EnableTabs();
    } 

    private void _SetColorCorrection()
    {
      // The box is only ever checked here, never unchecked.
      if (MyVisionDirector.MyPxCamera.EnableColorCorrection 
	    > 0) CheckEnableColorCorrection.IsChecked = true;
    }

    private void _SetWhiteAuto()
    {
      // Auto white balance is shown only when the camera reports it on and the check box has not
      // been disabled.
      if (MyVisionDirector.MyPxCamera.WhiteAuto == 1 
	    && CheckWhiteAutoBalance.IsEnabled == true)  CheckWhiteAutoBalance.IsChecked = true;
    }

    private void _SetAutoFocus()
    {
      // Auto focus is shown only when the camera reports it on and the check box has not been
      // disabled.
      if (MyVisionDirector.MyPxCamera.AutoFocus == 1 
	       && CheckAutoFocus.IsEnabled==true) CheckAutoFocus.IsChecked = true;
    }

    private void _SetAnchorErosionDilate()
    {
      // Any value above 0 checks the anchor box; 0 clears it.
      if (MyVisionDirector.MyPxCore.MyPxFiltering.ErodeAnchor 
	    > 0) CheckAnchorErosion.IsChecked = true; else CheckAnchorErosion.IsChecked = false;
      if (MyVisionDirector.MyPxCore.MyPxFiltering.DilateAnchor 
	    > 0) CheckAnchorDilate.IsChecked = true; else CheckAnchorDilate.IsChecked = false;
    }

    private void _SetComboCamera()
    {
      ComboPowerLine.Items.Add("OFF");
      ComboPowerLine.Items.Add("50 HZ");
      ComboPowerLine.Items.Add("60 HZ");
      // The camera's power line value is used directly as the combo index.
      ComboPowerLine.SelectedIndex = (int)MyVisionDirector.MyPxCamera.PowerLineFrequency;
    }

    private void _SetSlider() 
    { 
       // Each slider is bound by property name to MyPxFiltering, with its minimum and maximum as
       // the numeric arguments after the label.
       _SliderErode = new SliderSetting(this, MyVisionDirector.MyPxCore.MyPxFiltering, GridErosion, "Erode", "Erosion", 0, 50, 1, 0, "0", null); 
       _SliderTypeErode = new SliderSetting(this, MyVisionDirector.MyPxCore.MyPxFiltering, GridTypeErosion, "ErodeType", "Type", 0, 12, 1, 0, "0", null);
       _SliderDilate = new SliderSetting(this, MyVisionDirector.MyPxCore.MyPxFiltering, GridDilate, "Dilate", "Dilatation", 0, 50, 1, 0, "0", null);
       _SliderTypeDilate = new SliderSetting(this, MyVisionDirector.MyPxCore.MyPxFiltering, GridTypeDilate, "DilateType", "Type", 0, 12, 1, 0, "0", null);
       _SliderCanny1 = new SliderSetting(this, MyVisionDirector.MyPxCore.MyPxFiltering, GridCanny1, "CannyThreShold1", "C1", 0, 400,0,0, "0", null); 
       _SliderCanny2 = new SliderSetting(this, MyVisionDirector.MyPxCore.MyPxFiltering, GridCanny2, "CannyThreShold2", "C2", 0, 400,0,0, "0", null); 
       _SliderGaussian = new SliderSetting(this, MyVisionDirector.MyPxCore.MyPxFiltering, GridGaussian, "GaussianBlur", "Gaussian", 0, 30, 1, 0, "0", null); 
       _SliderBlur = new SliderSetting(this, MyVisionDirector.MyPxCore.MyPxFiltering, GridBlur, "Blur", "Blur", 0, 10, 1, 0, "0", null); 
       _SliderMedianBlur = new SliderSetting(this, MyVisionDirector.MyPxCore.MyPxFiltering, GridMedianBlur, "MedianBlur", "Median", 0, 50, 1, 0, "0", null); 
       _SliderLaplacian = new SliderSetting(this, MyVisionDirector.MyPxCore.MyPxFiltering, GridLaplacian, "Laplacian", "Laplacian", 0, 16, 1, 0, "0", null); 
       _SliderGamma = new SliderSetting(this, MyVisionDirector.MyPxCore.MyPxFiltering, GridGamma, "Gamma", "Gamma", 0, 25,0,1);
        // Gamma ranges 0 to 25, with a large change of 0.1.
        _SliderGamma.SliderValue.LargeChange = 0.1;
        _SliderAlpha = new SliderSetting(this, MyVisionDirector.MyPxCore.MyPxFiltering, GridAlpha, "Alpha", "Alpha", 0, 5,0,1);
        _SliderBeta = new SliderSetting(this, MyVisionDirector.MyPxCore.MyPxFiltering, GridBeta, "Beta", "Beta",-512, 512, 1, 0);
       _SliderHisto = new SliderSetting(this, MyVisionDirector.MyPxCore.MyPxFiltering, GridHisto, "EqualizeHist", "Eq. Hist", -1, 255, 1, 0, "-1", null); 
       // Range -1 to 7: values 0 to 7 show the eight morphology names, and -1 has no name of its
       // own.
       _SliderMorpho = new SliderSetting(this, MyVisionDirector.MyPxCore.MyPxFiltering, GridMorpho, "Morphology", "Morpho", -1, 7, 1, 0, "-1", _MorphoValues); 
       _SliderMorphoSize = new SliderSetting(this, MyVisionDirector.MyPxCore.MyPxFiltering, GridMorphoSize, "MorphologySize", "M. Size", 2, 80, 1, 0); 
       _SliderMorphoIterations = new SliderSetting(this, MyVisionDirector.MyPxCore.MyPxFiltering, GridMorphoIterations, "MorphologyIterations", "M. Iterat.", 1, 50, 1, 0); 
       // Range -1 to 10 covers the eleven threshold names at 0 to 10, plus -1.
       _SliderType = new SliderSetting(this, MyVisionDirector.MyPxCore.MyPxFiltering, GridType, "ThresholdPtr", "Threshold", -1, 10, 1, 0, "-1", _ThresholdValues); 
       _SliderTl = new SliderSetting(this, MyVisionDirector.MyPxCore.MyPxFiltering, GridTl, "ThreSholdValue", "Tl", 0, 255,0,0); 
       _SliderTh = new SliderSetting(this, MyVisionDirector.MyPxCore.MyPxFiltering, GridTh, "ThreSholdMaxValue", "Th", 0, 255, 0, 0);
       _SliderParam1 = new SliderSetting(this, MyVisionDirector.MyPxCore.MyPxFiltering, GridParam1, "AdaptiveParam1", "P1", -40, 40, 1, 0);


       _SliderPowerLed = new SliderSetting
          (this, MyVisionDirector.MyPxCamera, GridPowerLed, "PowerLed", "Power", 0, 100, 2, 0); 
       // Every power change also calls PowerLedChanged.
       _SliderPowerLed.SliderChanged = PowerLedChanged;
       TxtDelayLedOn.Text = MyVisionDirector.MyPxCamera.DelayLedOn.ToString();

       _SetSliderCamera();

       // LED buttons are colored from the LED mask read with the configuration.
       SetLedStatus();
     }

    private void _SetHsvSliders()
    {
      // Builds the HSV picker on the four grids and loads it from the stored thresholds before
      // listening to its changes.
      _HsvColors = new HsvColors(GridH, GridS, GridV, GridHresult, false);
      _ShowHSV();
      _HsvColors.DataChanged += new EventHandler(_HsvColors_DataChanged);
    }

    private void _SetRgbSliders()
    {
      _RgbColors = new RgbColors(GridR, GridG, GridB, GridRGBresult, false);
      _ShowRGB();
      _RgbColors.DataChanged += new EventHandler(_RgbColors_DataChanged);
    }

    private void _ShowRGB()
    {
      int _Rm = MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdRmin;
      int _Rmax = MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdRmax;
      int _Gm = MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdGmin;
      int _Gmax = MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdGmax;
      int _Bm = MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdBmin;
      int _Bmax = MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdBmax;

      // Events stay off while the three ranges are set, so only one DataChanged is raised, after
      // all of them are in place.
      _RgbColors.DisableEventDataChanged = true;
      _RgbColors.SetRPos(_Rm, _Rmax);
      _RgbColors.SetGPos(_Gm, _Gmax);
      _RgbColors.SetBPos(_Bm, _Bmax);
      _RgbColors.DisableEventDataChanged = false;
      _RgbColors.RaiseEventDataChanged();
    }

    private void _ShowHSV()
    {
      int _Hm = MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdHmin;
      int _HmaxV = MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdHmax;
      int _Vm = MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdVmin;
      int _VmaxV = MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdVmax;
      int _Sm = MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdSmin;
      int _SmaxV = MyVisionDirector.MyPxCore.MyPxFiltering.ThreSholdSmax;
      _HsvColors.DisableEventDataChanged = true;
      // Stored hue is doubled for the picker, undoing the halving in _HsvColors_DataChanged.
      _HsvColors.SetHPos(_Hm*2, _HmaxV*2);
      _HsvColors.SetSPos(_Sm, _SmaxV);
      _HsvColors.SetVPos(_Vm, _VmaxV);
      _HsvColors.DisableEventDataChanged = false;
      _HsvColors.RaiseEventDataChanged();
    }

    private void _SetSliderCamera()
    {
      // Each camera slider takes its range from the camera's ValMin and ValMax properties.
      SliderBrightness   = new SliderSetting(this, MyVisionDirector.MyPxCamera, MyCameraSettings, GridBrighTness  ,"BrighTness"  ,"BrighTness"  , "BrighTness"  ,MyVisionDirector.MyPxCamera.BrighTnessValMin , MyVisionDirector.MyPxCamera.BrighTnessValMax, 0, 0); 
      SliderContrast     = new SliderSetting(this, MyVisionDirector.MyPxCamera, MyCameraSettings, GridContrast    ,"Contrast"    ,"Contrast"    , "Contrast"    ,MyVisionDirector.MyPxCamera.ContrastValMin   , MyVisionDirector.MyPxCamera.ContrastValMax, 0, 0); 
      SliderSharpness    = new SliderSetting(this, MyVisionDirector.MyPxCamera, MyCameraSettings, GridSharpness   ,"SharpNess"   ,"SharpNess"   , "SharpNess"   ,MyVisionDirector.MyPxCamera.SharpNessValMin  , MyVisionDirector.MyPxCamera.SharpNessValMax, 0, 0); 
      SliderGammaC       = new SliderSetting(this, MyVisionDirector.MyPxCamera, MyCameraSettings, GridGammaC      ,"Gamma"       ,"Gamma"       , "Gamma"       ,MyVisionDirector.MyPxCamera.GammaValMin      , MyVisionDirector.MyPxCamera.GammaValMax, 0, 0); 
      SliderBackLight    = new SliderSetting(this, MyVisionDirector.MyPxCamera, MyCameraSettings, GridBackLight   ,"BackLight"   ,"BackLight"   , "BackLight"   ,MyVisionDirector.MyPxCamera.BackLightValMin  , MyVisionDirector.MyPxCamera.BackLightValMax, 0, 0); 
      SliderSaturation   = new SliderSetting(this, MyVisionDirector.MyPxCamera, MyCameraSettings, GridSaturation  ,"Saturation"  ,"Saturation"  , "Saturation"  ,MyVisionDirector.MyPxCamera.SaturationValMin , MyVisionDirector.MyPxCamera.SaturationValMax, 0, 0); 
      SliderHue          = new SliderSetting(this, MyVisionDirector.MyPxCamera, MyCameraSettings, GridHue         ,"Hue"         ,"Hue"         , "Hue"         ,MyVisionDirector.MyPxCamera.HueValMin        , MyVisionDirector.MyPxCamera.HueValMax, 0, 0); 
      SliderExposure     = new SliderSetting(this, MyVisionDirector.MyPxCamera, MyCameraSettings, GridExposure    ,"Exposure"    ,"Exposure"    , "Exposure"    ,MyVisionDirector.MyPxCamera.ExposureValMin   , MyVisionDirector.MyPxCamera.ExposureValMax, 0, 0); 
      // Auto exposure uses a fixed range of 0 to 3 instead of the camera's reported range.
      SliderAutoExposure = new SliderSetting(this, MyVisionDirector.MyPxCamera, MyCameraSettings, GridAutoExposure,"AutoExposure","AutoExposure", "AutoExposure",0                                      , 3, 0, 0); 
      SliderManualFocus  = new SliderSetting(this, MyVisionDirector.MyPxCamera, MyCameraSettings, GridManualFocus ,"ManualFocus" ,"ManualFocus" , "ManualFocus" ,MyVisionDirector.MyPxCamera.ManualFocusValMin , MyVisionDirector.MyPxCamera.ManualFocusValMax, 0, 0); 
      SliderGain         = new SliderSetting(this, MyVisionDirector.MyPxCamera, MyCameraSettings, GridGain        ,"Gain"        ,"Gain"        , "Gain"        ,MyVisionDirector.MyPxCamera.GainValMin       , MyVisionDirector.MyPxCamera.GainValMax, 0, 0);
      SliderWhiteBalance = new SliderSetting(this, MyVisionDirector.MyPxCamera, MyCameraSettings, GridWhiteBalance,"WhiteBalance","WhiteBalance", "WhiteBalance",MyVisionDirector.MyPxCamera.WhiteBalanceValMin,MyVisionDirector.MyPxCamera.WhiteBalanceValMax, 0, 0);
      // Add Images sets ImagesAdd, from 1 to 10, which CaptureFrame uses when summing file frames.
      SliderImagesAdd    = new SliderSetting(this, MyVisionDirector.MyPxCamera, GridImagesAdd, "ImagesAdd", "Add Images", 1, 10, 1, 0);

      _SliderRedCorrection = new SliderSetting(this, MyVisionDirector.MyPxCamera, GridRedCorrection, "ColorRedCorrection", "Red", 0, 255, 2, 0);
      _SliderGreenCorrection = new SliderSetting(this, MyVisionDirector.MyPxCamera, GridGreenCorrection, "ColorGreenCorrection", "Green", 0, 255, 2, 0);
      _SliderBlueCorrection = new SliderSetting(this, MyVisionDirector.MyPxCamera, GridBlueCorrection, "ColorBlueCorrection", "Blue", 0, 255, 2, 0);

      _TestEnableSlider();
    }

    private void _TestEnableSlider()
    {
      // A minimum of double.MinValue is treated as no usable range, and the control is locked.
      if (MyVisionDirector.MyPxCamera.BrighTnessValMin == double.MinValue) SliderBrightness.SliderValue.IsEnabled = false;
      if (MyVisionDirector.MyPxCamera.ContrastValMin == double.MinValue) SliderContrast.SliderValue.IsEnabled = false;
      if (MyVisionDirector.MyPxCamera.SharpNessValMin == double.MinValue) SliderSharpness.SliderValue.IsEnabled = false;
      if (MyVisionDirector.MyPxCamera.GammaValMin == double.MinValue) SliderGammaC.SliderValue.IsEnabled = false;
      if (MyVisionDirector.MyPxCamera.BackLightValMin == double.MinValue) SliderBackLight.SliderValue.IsEnabled = false;
      if (MyVisionDirector.MyPxCamera.SaturationValMin == double.MinValue) SliderSaturation.SliderValue.IsEnabled = false;
      if (MyVisionDirector.MyPxCamera.HueValMin == double.MinValue) SliderHue.SliderValue.IsEnabled = false;
      if (MyVisionDirector.MyPxCamera.ExposureValMin == double.MinValue) SliderExposure.SliderValue.IsEnabled = false;
      if (MyVisionDirector.MyPxCamera.AutoExposureValMin == double.MinValue) SliderAutoExposure.SliderValue.IsEnabled = false;
      if (MyVisionDirector.MyPxCamera.ManualFocusValMin == double.MinValue) SliderManualFocus.SliderValue.IsEnabled = false;
      if (MyVisionDirector.MyPxCamera.GainValMin == double.MinValue) SliderGain.SliderValue.IsEnabled = false;
      if (MyVisionDirector.MyPxCamera.WhiteBalanceValMin == double.MinValue) SliderWhiteBalance.SliderValue.IsEnabled = false;

      // The auto check boxes follow the same double.MinValue rule.
      if (MyVisionDirector.MyPxCamera.AutoFocusValMin == double.MinValue) CheckAutoFocus.IsEnabled = false;
      if (MyVisionDirector.MyPxCamera.WhiteAutoValMin == double.MinValue) CheckWhiteAutoBalance.IsEnabled = false;
    }

    private void _SaveDataServer()
    {
      // The address must have exactly four dot-separated parts.
      string[] Words = TxtIpAddrServer.Text.Split('.');
      if (Words.Length != 4)
      {
        _ErrorDataServer();
        return;
      }

      

      try
      {
        int _Val; 
	 for (int t = 0; t < Words.Length; t++)
        {
          _Val = int.Parse(Words[t]);
          // Each part must be an int from 0 to 0xff; for example a part of 256 fails. Text that is
          // not a number throws and reaches the same error.
          if (_Val < 0 || _Val > 0xff)
          {
            _ErrorDataServer();
            return;
          }
          MyVisionDirector.MyPxEthServer.IpAddress = TxtIpAddrServer.Text;
        }
      }
      catch
      {
        _ErrorDataServer();
        return;
      }
      // The server mode is taken from the combo index and saved with the configuration.
      MyVisionDirector.MyPxEthServer.Enable = ComboServerMode.SelectedIndex;
      MyVisionDirector.SavePxVisionCfg();
    }
   
    private void _ErrorDataServer()
    {
      MessageBox.Show("Ip Addr Server Error", "SYLELIX", MessageBoxButton.OK, MessageBoxImage.Error);
    }

    #endregion 

    #region Tranlate 
    private void _Translate()
    {
      // Labels are replaced with localised strings.
      LblConversionFactor.Content = Locale.Instance["@_CONVERSION FACTOR"];
      CheckMultiFrame.Content = Locale.Instance["@_MULTI FRAME"];
      BtnStartTest.Content = Locale.Instance["@_START TEST"];
    }
#endregion


    #endregion 
    internal bool AcceptClosing()
    {
      string _Msg = Locale.Instance["@_ARE YOU SURE"];
      // Answering Yes accepts the close; any other answer refuses it.
      MessageBoxResult res0 = MessageBox.Show(_Msg, "SYLELIX", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxOptions.ServiceNotification);
      if (res0 == MessageBoxResult.Yes) return true;
      return false; 
    }

    internal void GetDataFrame(Mat InputImage, out Image<Bgr, byte> ImageOut)
    {
      // Converts the frame to a BGR image and keeps a separate clone, so drawing on ImageOut later
      // leaves the saved original untouched.
      ImageOut = InputImage.ToImage<Bgr, byte>();
      SaveOriginalImageOut = ImageOut.Clone();  
    }

    internal void RestoreOriginal()
    {
      // Shows the saved original again; PutImageInVision draws the grids onto it.
      PutImageInVision(SaveOriginalImageOut);
    }

    /// <summary>
    /// Delegate types for the per-frame callback, region drawing, border and region setters that
    /// return a success flag, and the test action.
    /// </summary>
    internal delegate void CaptureVideoFrameD();
    internal delegate void DrawCameraRegionD();
    internal delegate bool SetBorderD();
    internal delegate bool SetCameraRegionD();
    internal delegate void StartTestD();

#pragma warning restore CS1591

  } 
} 
