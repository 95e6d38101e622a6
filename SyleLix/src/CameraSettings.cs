/*
 * Drives a camera settings tab: it shows the current camera and its resolutions, sets up rotation
 * sliders, and lets the user reorder image filters and reset camera parameters to the camera's
 * defaults. The constructor translates the captions, fills the page, and only then builds the
 * default and exit buttons, because the default routine uses the rotation sliders created earlier.
 * Setting Activate to true starts a frame loop through StartCameraTest, refreshes the resolution
 * list and attaches the page's event handlers; setting it false turns the LED off and detaches
 * them. Each grabbed frame goes either straight to the vision view or through the director's
 * standard filter first, depending on MyWindow.AllFilters.
 */
using PxCameraManager;
using System;
using System.Windows;
using System.Windows.Media;

namespace SyleLix
{
    public class CameraSettings : BaseTab
    {
        private readonly MainWindow MyWindow;
        private SliderSetting _SliderCameraRotationAngle;
        private SliderSetting _SliderCameraRotationXcenter;
        private SliderSetting _SliderCameraRotationYcenter;
        private StandardButtons _BtnDef;
        private string _SaveCamera;
        private string _SaveCurrentResolution;
        private string _SaveIpAddr;
        private double _ManualFocus;
        private double _WhiteAuto;
        private double _AutoFocus;
        /// <summary>
        /// Labels for the reorderable filters; entry i shows FilterName[i + 1], since name index 0
        /// is never listed.
        /// </summary>
        private System.Windows.Controls.Label[] _LblSource;
        private bool _Activate = false;
        /// <summary>
        /// Tag of the label picked first in a pending swap, or -1 when no label is picked.
        /// </summary>
        private int _Source = -1;

        public CameraSettings(MainWindow _MyWindow) : base(_MyWindow)
        {
            MyWindow = _MyWindow;
            _Translate();
            _SetValues();
            _SetDefaultBtn();
        }

        private void BtnDefFilter_Click(object sender, RoutedEventArgs e)
        {
            _DefFilter();
        }

        /// <summary>
        /// Swaps two filters in two double-clicks: the first picks and highlights a source, a
        /// second on the same label cancels, and one on another label sends both positions to the
        /// filtering object and raises SetNewFilterPosition.
        /// </summary>
        private void Lbl_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            System.Windows.Controls.Label B = (System.Windows.Controls.Label)sender;
            if (_Source == -1)
            {
                B.Foreground = System.Windows.Media.Brushes.Red;
                B.FontWeight = FontWeights.Bold;
                // Tags are 1-based filter positions from _SetFiltersNames.
                _Source = (int)B.Tag;
            }
            else
            {

                int Dest = (int)B.Tag;
                if (Dest == _Source)
                {
                    _Source = -1;
                    _SetLabelTag();
                }
                else
                {
                    MyWindow.MyVisionDirector.MyPxCore.MyPxFiltering.FilterSourceIndex = _Source;
                    MyWindow.MyVisionDirector.MyPxCore.MyPxFiltering.FilterDestIndex = Dest;
                    // Only the captions swap; each label keeps its tag and column. Example: source
                    // 2 and destination 4 swap the contents of _LblSource[1] and _LblSource[3].
                    string Ctemp = _LblSource[_Source - 1].Content.ToString();
                    _LblSource[_Source - 1].Content = _LblSource[Dest - 1].Content;
                    _LblSource[Dest - 1].Content = Ctemp;
                    MyWindow.MyVisionDirector.MyPxCore.MyPxFiltering.SetNewFilterPosition = true;
                    _Source = -1;
                    _SetLabelTag();

                }

            }


        }

        /// <summary>
        /// Clears the red bold highlight on every filter label after a swap or cancel.
        /// </summary>
        private void _SetLabelTag()
        {
            for (int i = 0; i < _LblSource.Length; i++)
            {
                _LblSource[i].Foreground = System.Windows.Media.Brushes.Black;
                _LblSource[i].FontWeight = FontWeights.Normal;

            }
        }

        private void CheckEnableFilter_Unchecked(object sender, RoutedEventArgs e)
        {
            MyWindow.AllFilters = false;
        }

        private void CheckEnableFilter_Checked(object sender, RoutedEventArgs e)
        {
            MyWindow.AllFilters = true;
        }

        /// <summary>
        /// Read through the vision director on every access, so a camera object replaced there is
        /// picked up.
        /// </summary>
        private PxCameraManager.PxCamera MyPxCamera
        {
            get
            {
                return MyWindow.MyVisionDirector.MyPxCamera;
            }
        }

        private CameraPage MyCameraPage
        {
            get
            {
                return MyWindow.MyCameraPage;
            }
        }
        /// <summary>
        /// Clamped only from above: 1.5 is stored as 1, but -0.2 is stored unchanged.
        /// </summary>
        public double WhiteAuto
        {
            get { return _WhiteAuto; }
            set
            {
                if (value > 1)
                    value = 1;
                _WhiteAuto = value;
            }
        }

        public double AutoFocus
        {
            get { return _AutoFocus; }
            // Same upper clamp to 1 as WhiteAuto, with no lower bound.
            set
            {
                if (value > 1)
                    value = 1;
                _AutoFocus = value;
            }
        }

        public double ManualFocus
        {
            get { return _ManualFocus; }
            // Clamped only from below: -3 is stored as 0, and values above 1 are kept.
            set
            {
                if (value < 0)
                    value = 0;
                _ManualFocus = value;
            }
        }

        public double WhiteBalance { get; set; }
        public double BrighTness { get; set; }
        public double Contrast { get; set; }
        public double SharpNess { get; set; }
        public double Gamma { get; set; }
        public double BackLight { get; set; }
        public double Exposure { get; set; }
        public double AutoExposure { get; set; }
        public double Saturation { get; set; }
        public double Gain { get; set; }
        public double Hue { get; set; }
        /// <summary>
        /// Hides the base member of the same name; the base flag is set first, and the local flag
        /// is updated last.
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
                if (value)
                {
                    // The resolution handler is detached while GetResolution clears and refills
                    // the combo, so rebuilding the list does not count as a user choice of
                    // resolution.
                    MyCameraPage.ComboResolution.SelectionChanged -= MyCameraPage.ComboResolution_SelectionChanged;
                    MyWindow.StartAll(StartCameraTest, MyWindow.CameraSettingsTab);
                    GetResolution();
                    MyCameraPage.ComboResolution.SelectionChanged += MyCameraPage.ComboResolution_SelectionChanged;
                    // Handlers are added on each activation and removed on each deactivation, so
                    // the two must alternate or a handler runs twice per event.
                    _EnableEvents();
                    // IsChecked is a nullable bool, so an indeterminate check box turns filters
                    // off.
                    if (MyCameraPage.CheckEnableFilter.IsChecked == true)
                        MyWindow.AllFilters = true;
                    else
                        MyWindow.AllFilters = false;

                }
                else
                {
                    MyPxCamera.DecativateLed();
                    _DisableEvents();
                }
                _Activate = value;
            }
        }

        private void _Exit()
        {
            Activate = false;
        }

        private void _Default()
        {
            SetDefault();
        }

        private void _SetDefaultBtn()
        {
            _BtnDef = new StandardButtons(MyWindow, MyCameraPage.BtnDefGrid, new StandardButtons.ButtonExtiD(_Exit), new StandardButtons.ButtonDefaultD(_Default));
        }

        /// <summary>
        /// Resets the camera, then moves every window slider and the local copy of each value to
        /// the camera's defaults.
        /// </summary>
        internal void SetDefault()
        {
            // Raised while the sliders move and lowered at the end; if a call in between throws,
            // it stays raised.
            MyWindow.NoWriteCameraPar = true;
            MyPxCamera.SetDefault();
            MyWindow.SliderBrightness.SetSliderValue(MyPxCamera.BrighTnessValDefault);
            BrighTness = MyPxCamera.BrighTnessValDefault;
            MyWindow.SliderContrast.SetSliderValue(MyPxCamera.ContrastValDefault);
            Contrast = MyPxCamera.ContrastValDefault;
            MyWindow.SliderSharpness.SetSliderValue(MyPxCamera.SharpNessValDefault);
            SharpNess = MyPxCamera.SharpNessValDefault;
            MyWindow.SliderGammaC.SetSliderValue(MyPxCamera.GammaValDefault);
            Gamma = MyPxCamera.GammaValDefault;
            MyWindow.SliderBackLight.SetSliderValue(MyPxCamera.BackLightValDefault);
            BackLight = MyPxCamera.BackLightValDefault;
            MyWindow.SliderSaturation.SetSliderValue(MyPxCamera.SaturationValDefault);
            Saturation = MyPxCamera.SaturationValDefault;
            MyWindow.SliderHue.SetSliderValue(MyPxCamera.HueValDefault);

            MyWindow.SliderAutoExposure.SetSliderValue(MyPxCamera.AutoExposureValDefault);
            MyWindow.SliderExposure.SetSliderValue(MyPxCamera.ExposureValDefault);
            MyWindow.SliderGain.SetSliderValue(MyPxCamera.GainValDefault);
            Hue = MyPxCamera.HueValDefault;
            MyWindow.SliderImagesAdd.SetSliderValue(1);
            _SliderCameraRotationAngle.SetSliderValue(0);
            // -1 is the rotation center sliders' minimum, as set in _SetSliders and GetResolution.
            _SliderCameraRotationXcenter.SetSliderValue(-1);
            _SliderCameraRotationYcenter.SetSliderValue(-1);
            MyWindow.NoWriteCameraPar = false;
        }

        /// <summary>
        /// Stores the camera name, its "width,height" frame size and its IP address in this
        /// object's fields.
        /// </summary>
        internal void CopyCurrent()
        {
            _SaveCamera = MyPxCamera.CameraName;
            _SaveCurrentResolution = _GetResString();
            _SaveIpAddr = MyPxCamera.CameraIpAddress;
        }

        private string _GetResString()
        {
            // Format matches the combo entries, for example "1280,720".
            string A = MyPxCamera.CurrentFrameWidth.ToString() + "," + MyPxCamera.CurrentFrameHeight.ToString();
            return A;
        }

        /// <summary>
        /// Expects "width,height"; a missing part or an unparsable number throws inside the try and
        /// is swallowed, so the resolution is left as it was.
        /// </summary>
        internal void SetResolution(string _Res)
        {
            string[] S = _Res.Split(',');
            try
            {
                double _Width = double.Parse(S[0], MyWindow.NewProvider);
                double _Height = double.Parse(S[1], MyWindow.NewProvider);
                MyWindow.MyVisionDirector.MyPxCamera.SetCameraResolution(_Width, _Height, true);
                // Shows the size the camera reports after the change, which can differ from the
                // one asked for.
                MyCameraPage.ComboResolution.Text = MyPxCamera.CurrentFrameWidth.ToString() + "," + MyPxCamera.CurrentFrameHeight.ToString();
            }
            catch (Exception)
            {
            }
        }

        private void _Translate()
        {
            MyWindow.CameraSettingsTab.Header = Locale.Instance["@_CAMERA SETTINGS"];
            MyCameraPage.LblSelectCamera.Content = Locale.Instance["@_SELECT CAMERA"];
            MyCameraPage.LblCurrentCamera.Content = Locale.Instance["@_CURRENT CAMERA"];
            MyCameraPage.LblCurrentResolution.Content = Locale.Instance["@_CURRENT RESOLUTION"];
            MyCameraPage.CameraCm.Header = Locale.Instance["@_GENERAL PAR"];
        }

        internal void StartCameraTest()
        {
            Utility.StartTest(_GetFrames);
        }

        /// <summary>
        /// Runs once per test cycle: it takes a frame, shows it filtered or raw, and keeps an
        /// unfiltered copy.
        /// </summary>
        private void _GetFrames()
        {
            // When FlagMultiFrame is set no frame is grabbed here, and FrameCapture is used as it
            // already is.
            if (!MyWindow.FlagMultiFrame)
                MyPxCamera.GetFrames(out MyWindow.FrameCapture);

            Emgu.CV.Image<Emgu.CV.Structure.Bgr, Byte> _Image = MyWindow.FrameCapture.ToImage<Emgu.CV.Structure.Bgr, Byte>();
            if (!MyWindow.AllFilters)
                MyWindow.PutImageInVision(_Image);
            else
            {
                Emgu.CV.Mat M = _Image.Mat;
                Emgu.CV.Mat _ImageT = MyWindow.MyVisionDirector.StandardFilter(M);
                Emgu.CV.Image<Emgu.CV.Structure.Bgr, Byte> _ImageBeforeProcessingOut = _ImageT.ToImage<Emgu.CV.Structure.Bgr, Byte>();
                MyWindow.PutImageInVision(_ImageBeforeProcessingOut);
            }
            // The saved copy is always the unfiltered image, even when the filtered one is
            // displayed.
            MyWindow.SaveOriginalImageOut = _Image.Clone();

        }

        /// <summary>
        /// Bounds the rotation center sliders by the camera's maximum width and height, then
        /// refills the resolution combo and selects the entry equal to the current "width,height"
        /// text.
        /// </summary>
        internal void GetResolution()
        {
            try
            {
                _SliderCameraRotationXcenter.MaxValue = MyPxCamera.MaxWidthResolution;
                _SliderCameraRotationXcenter.MinValue = -1;
                _SliderCameraRotationYcenter.MaxValue = MyPxCamera.MaxHeightResolution;
                _SliderCameraRotationYcenter.MinValue = -1;
                MyWindow.MyCameraPage.ComboResolution.Items.Clear();
                string[] Res = MyWindow.MyVisionDirector.MyPxCamera.GetResolutions();
                string CurrentFrameSize = MyPxCamera.CurrentFrameWidth.ToString() + "," + MyPxCamera.CurrentFrameHeight.ToString();
                for (int i = 0; i < Res.Length; i++)
                {
                    MyCameraPage.ComboResolution.Items.Add(Res[i]);
                    // An exact string match is needed; if no entry matches, the combo text is left
                    // as it was.
                    if (Res[i] == CurrentFrameSize)
                        MyCameraPage.ComboResolution.Text = Res[i];
                }
            }
            catch (Exception)
            {

            }
        }

        private void _LoadParameters()
        {
            // A USB camera is shown by its name; any other driver is shown by its IP address.
            if (MyPxCamera.DllPath == "PxUsbCamera.dll")
                MyCameraPage.TxtCurrentCamera.Text = MyPxCamera.CameraName;
            else
                MyCameraPage.TxtCurrentCamera.Text = MyPxCamera.CameraIpAddress;
        }

        /// <summary>
        /// Creates the rotation sliders that SetDefault and GetResolution use later, so this must
        /// run before them.
        /// </summary>
        private void _SetSliders()
        {
            _SliderCameraRotationAngle = new SliderSetting(MyWindow, MyPxCamera, MyCameraPage.GridCameraRotationAngle, "CameraRotationAngle", "Rotation Angle", 0, 360, 0, 1);
            // Both steps are 0.1, so keyboard and page moves change the angle in fine increments.
            _SliderCameraRotationAngle.SliderValue.SmallChange = 0.1;
            _SliderCameraRotationAngle.SliderValue.LargeChange = 0.1;
            // The center sliders start with a maximum of 10000; GetResolution later replaces it
            // with the camera's maximum width and height.
            _SliderCameraRotationXcenter = new SliderSetting(MyWindow, MyPxCamera, MyCameraPage.GridCameraRotationXcenter, "CameraRotationXcenter", "Rotation X Center", -1, 10000, 0, 0);
            _SliderCameraRotationYcenter = new SliderSetting(MyWindow, MyPxCamera, MyCameraPage.GridCameraRotationYcenter, "CameraRotationYcenter", "Rotation Y Center", -1, 10000, 0, 0);
        }

        private void _EnableEvents()
        {
            MyCameraPage.CheckEnableFilter.Checked += CheckEnableFilter_Checked;
            MyCameraPage.CheckEnableFilter.Unchecked += CheckEnableFilter_Unchecked;
            MyCameraPage.BtnDefFilter.Click += BtnDefFilter_Click;
        }
        private void _DisableEvents()
        {
            MyCameraPage.CheckEnableFilter.Checked -= CheckEnableFilter_Checked;
            MyCameraPage.CheckEnableFilter.Unchecked -= CheckEnableFilter_Unchecked;
            MyCameraPage.BtnDefFilter.Click -= BtnDefFilter_Click;
        }

        /// <summary>
        /// Restores the filtering object's default order, removes all old borders and labels from
        /// the grid, and builds them again from the reset positions.
        /// </summary>
        private void _DefFilter()
        {

            MyWindow.MyVisionDirector.MyPxCore.MyPxFiltering.SetDefaultFilterDelegate();
            MyCameraPage.GridFilter.Children.Clear();
            _SetFiltersNames();
        }

        private void _SetFiltersNames()
        {
            // One label per filter name except index 0. Example: five names give four labels for
            // names 1 to 4.
            _LblSource = new System.Windows.Controls.Label[MyWindow.MyVisionDirector.MyPxCore.MyPxFiltering.FilterName.Length - 1];
            for (int i = 0; i < MyWindow.MyVisionDirector.MyPxCore.MyPxFiltering.FilterName.Length - 1; i++)
            {
                System.Windows.Controls.Border _Border = new System.Windows.Controls.Border();
                _Border.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, (byte)23, (byte)154, (byte)200));
                _Border.BorderThickness = new Thickness(2);
                _Border.Margin = new Thickness(5, 5, 5, 5);
                // Positions are 1-based and grid columns are 0-based, so a filter at position 3
                // goes in column 2.
                System.Windows.Controls.Grid.SetColumn(_Border, MyWindow.MyVisionDirector.MyPxCore.MyPxFiltering.NewFilterPosition[i + 1] - 1);
                MyCameraPage.GridFilter.Children.Add(_Border);
                _LblSource[i] = new System.Windows.Controls.Label();
                _LblSource[i].Content = MyWindow.MyVisionDirector.MyPxCore.MyPxFiltering.FilterName[i + 1];
                // The tag holds the position, which Lbl_MouseDoubleClick uses as a 1-based index
                // into _LblSource.
                _LblSource[i].Tag = MyWindow.MyVisionDirector.MyPxCore.MyPxFiltering.NewFilterPosition[i + 1];
                _LblSource[i].HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                _LblSource[i].VerticalAlignment = System.Windows.VerticalAlignment.Center;
                // The handler is attached only to these new labels; the old ones leave the grid
                // when _DefFilter clears it.
                _LblSource[i].MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(Lbl_MouseDoubleClick);

                System.Windows.Controls.Grid.SetColumn(_LblSource[i], MyWindow.MyVisionDirector.MyPxCore.MyPxFiltering.NewFilterPosition[i + 1] - 1);
                MyCameraPage.GridFilter.Children.Add(_LblSource[i]);
            }
        }

        /// <summary>
        /// Runs from the constructor: it shows the camera identity, creates the sliders, and then
        /// lays out the filter labels.
        /// </summary>
        private void _SetValues()
        {
            _LoadParameters();
            _SetSliders();
            _SetFiltersNames();

        }

    }
}
