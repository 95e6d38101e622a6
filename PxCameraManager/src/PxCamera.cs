/*
 * Wraps a camera driver that is loaded at run time from an assembly, and adds configuration, LED
 * timing and image correction around it. LoadConfig reads the MinMaxCameraPar and CameraSetting
 * XML and creates the driver through _InitCamera. It then asks the driver for control ranges in
 * _SetCapPropRange and pushes each saved setting through the property setters, which limit values
 * to those ranges and forward changes to the driver; GetCfg and GetCfgMinMax write the same
 * attributes back. A control whose ...ValMin is double.MinValue counts as absent: its getter
 * returns 0 and its setter does nothing. Frames come either from GetFrames, a single synchronous
 * grab that switches the LED on and schedules it off, or from the StartCapture loop that raises
 * ImageGrabbed on a worker thread. FrameRetrive then rotates each frame and applies undistortion,
 * the mask and color correction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Remoting;
using System.Windows.Threading;
using Emgu.CV;
using Emgu.CV.Structure;
using NorreVo;
using PxVisionUtility;
using System.Xml;
using System.Globalization;
using System.Threading;
using DirectShowLib;

namespace PxCameraManager
{

    public class PxCamera
    {
        /// <summary>
        /// Base of the UDP port; LoadConfig adds the last octet of the camera address to it.
        /// </summary>
        private const int START_UDP_PORT = 9000;

        /// <summary>
        /// Property ids passed to the driver's GetCaptureProperty and SetCaptureProperty, and
        /// matched against the first field of each GetCapPropRange entry in _SetCapPropRange;
        /// changing one changes the id that every driver call for that control sends.
        /// </summary>
        public const int MANUAL_FOCUS = 6;
        public const int FOCUS_AUTO_CONTROL = 8;
        public const int BACKLIGHT = 25;
        public const int BRIGHTNESS = 26;
        public const int CONTRAST = 27;
        public const int POWER_LINE_FREQUENCY = 29;
        public const int HUE = 30;
        public const int SATURATION = 31;
        public const int SHARPNESS = 32;
        public const int GAMMA = 33;
        public const int EXPOSURE = 4;
        public const int AUTO_EXPOSURE = 2;
        public const int GAIN = 28;
        public const int WHITE_BALANCE = 34;
        public const int WHITE_AUTO = 35;


        /// <summary>
        /// Raised once per pass of the StartCapture loop with empty EventArgs; no frame is
        /// attached, and the grabbed frame is fetched separately through FrameRetrive.
        /// </summary>
        public event EventHandler ImageGrabbed;

        /// <summary>
        /// Last values written through the setters; unlike the other controls, the ManualFocus,
        /// AutoFocus and PowerLineFrequency getters return these instead of asking the driver.
        /// </summary>
        private double _ManualFocus, _AutoFocus, _PowerLineFrequency;
        /// <summary>
        /// Copy of the incoming frame used as the Undistort source in _DistorsionCorrection; it is
        /// replaced on every corrected frame.
        /// </summary>
        private Mat _Frame;
        private double _ConversionFactorMM;
        private double _CameraRotationAngle;
        private double _CameraRotationXcenter;
        private double _CameraRotationYcenter;
        /// <summary>
        /// Milliseconds. -1 keeps the LED on permanently. A value of 0 or more is the settle wait
        /// in GetFrames and also the base of the switch-off timer, which runs three times this
        /// long.
        /// </summary>
        private int _DelayLedOn;
        /// <summary>
        /// Number of images requested per Grab; the setter keeps it at 1 or more.
        /// </summary>
        private int _ImagesAdd;

        ///<summary>
        ///List of default Min and Max for Foreign cameras
        ///</summary>
        private List<DefaultMinMaxCs> _MyDefaultMinMax = new List<DefaultMinMaxCs>();


        /// <summary>
        /// Camera is Asyncronus with respect to here
        /// </summary>
        public Mat CameraFrame;
        /// <summary>
        /// Used to grab the Image asynchronous with respect to camera speed
        /// </summary>
        private Thread CaptureThread;
        /// <summary>
        /// Driver instance created by _InitCamera from DllPath and DllNameSpace. It is null until
        /// then and is set back to null when initialisation fails; _SetCapProperty, SetIpAddr and
        /// GetCfg check for that null.
        /// </summary>
        public IPxCamera CaptureVideo;

        /// <summary>
        /// Controls if correction the camera corrections and color corrections
        /// </summary>
        private bool _EnableCameraCorrection;
        /// <summary>
        /// Percentuage of light
        /// </summary>
        private byte _PowerLed;

        /// <summary>
        /// One-shot switch-off timer: _RestartTimer starts it and TimerLedOff_Tick stops it after
        /// the first tick. As a DispatcherTimer it ticks on the dispatcher of the thread that
        /// created this object.
        /// </summary>
        private DispatcherTimer TimerLedOff = new DispatcherTimer();
        /// <summary>
        /// True after PutLed has been sent with LedOn; while it is set, ActivateLed only restarts
        /// the timer instead of sending again.
        /// </summary>
        private bool _LedIsOn = false;


        /// <summary>
        /// Cached control values that each setter compares against, so the driver is called only on
        /// a change; _ResetValues sets most of them to double.MinValue to force the next assignment
        /// through.
        /// </summary>
        private double _Exposure;
        private double _AutoExposure, _BrighTness, _Contrast, _SharpNess, _Gamma, _BackLight, _Hue, _Saturation, _Gain, _WhiteBalance, _WhiteAuto;
        /// <summary>
        /// Here are saved the parameters to apply the camera correction
        /// </summary>
        public double[] MatrixPar = new double[10];
        /// <summary>
        /// Loop flag of CaptureImage, read at the start of every pass; StopCapture, Disconnect and
        /// GetFrames clear it and StartCapture sets it.
        /// </summary>
        private bool CaptureRunning = false;
        /// <summary>
        /// Fixed number format, so config values are read and written with '.' decimals whatever
        /// the current culture; for example "0.25" parses to 0.25 even where ',' is the local
        /// decimal mark.
        /// </summary>
        private NumberFormatInfo NewProvider = new NumberFormatInfo();
        private Mat _AddImages = new Mat();

        public PxCamera()
        {
            // Turns off OpenCL use in Emgu CV; this is a process-wide switch, not one for this
            // camera only.
            CvInvoke.UseOpenCL = false;


            // Marks every control as absent until a driver reports ranges, so before LoadConfig
            // the setters do nothing and the getters return 0.
            _SetPresent(double.MinValue);
            // Created but not started; StartCapture starts it or replaces it.
            CaptureThread = new System.Threading.Thread(CaptureImage);
            NewProvider.NumberDecimalSeparator = ".";
            NewProvider.NumberGroupSeparator = ",";
            TimerLedOff.Tick += new EventHandler(TimerLedOff_Tick);
        }



        /// <summary>
        /// Fires once after the switch-off delay. The LED is turned off only while DelayLedOn is 0
        /// or more, since -1 means it stays on.
        /// </summary>
        private void TimerLedOff_Tick(object sender, EventArgs e)
        {
            if (DelayLedOn >= 0)
                _PutLedOff();
            TimerLedOff.Stop();
        }

        public string CameraSoftwareRevision { get; private set; }

        /// <summary>
        /// Gates _DistorsionCorrection; it is loaded from and saved as the integer attribute
        /// EnableCameraCorrection, written back as 0 or 1.
        /// </summary>
        public bool EnableCameraCorrection
        {
            set => _EnableCameraCorrection = value;
            get => _EnableCameraCorrection;
        }

        //Path and the Name of the Namespace to read
        public string DllPath { get; set; }
        public string DllNameSpace { get; set; }

        public double MaxWidthResolution { get; private set; }
        public double MaxHeightResolution { get; private set; }

        public double ConversionFactorMM
        {
            // Stored after passing through PxGeneral.LimitValue with bounds 0 and 1000000.
            set => _ConversionFactorMM = PxGeneral.LimitValue(value, 0.0, 1000000.0);
            get => _ConversionFactorMM;
        }

        /// <summary>
        /// The control properties share one pattern. If ...ValMin is double.MinValue the control is
        /// absent: reads give 0 and writes are ignored. Otherwise a write goes through
        /// PxGeneral.LimitValue with the reported range and reaches the driver only when it differs
        /// from the cache. WhiteAuto's range is fixed to 0..1 in _SetCapPropRange, and a cached 1
        /// makes WhiteBalance only cache new values.
        /// </summary>
        public double WhiteAuto
        {
            get
            {
                if (WhiteAutoValMin == double.MinValue) return 0;
                return CaptureVideo.GetCaptureProperty(WHITE_AUTO);
            }
            set
            {
                if (WhiteAutoValMin == double.MinValue) return;
                value = PxGeneral.LimitValue(value, WhiteAutoValMin, WhiteAutoValMax);
                if (value != _WhiteAuto)
                {
                    _WhiteAuto = value;
                    _SetCapProperty(WHITE_AUTO, value);
                }
            }
        }
        /// <summary>
        /// Filled by _SetCapPropRange from the driver; a minimum of double.MinValue means the
        /// control is absent.
        /// </summary>
        public double WhiteAutoValMin { get; internal set; }
        public double WhiteAutoValMax { get; internal set; }
        public double WhiteAutoValDefault { get; internal set; }



        /// <summary>
        /// While _WhiteAuto is 1 the new value is cached but not sent. Setting WhiteAuto back to 0
        /// does not re-send it; only a later WhiteBalance write that differs from the cache does.
        /// </summary>
        public double WhiteBalance
        {
            get
            {
                if (WhiteBalanceValMin == double.MinValue) return 0;
                return CaptureVideo.GetCaptureProperty(WHITE_BALANCE);
            }
            set
            {
                if (WhiteBalanceValMin == double.MinValue) return;
                value = PxGeneral.LimitValue(value, WhiteBalanceValMin, WhiteBalanceValMax);
                if (value != _WhiteBalance)
                {
                    _WhiteBalance = value;
                    if (_WhiteAuto == 1) return;
                    _SetCapProperty(WHITE_BALANCE, value);
                }

            }

        }

        public double WhiteBalanceValMin { get; internal set; }
        public double WhiteBalanceValMax { get; internal set; }
        public double WhiteBalanceValDefault { get; internal set; }


        /// <summary>
        /// The getter reads the live value from the driver, so it can differ from the cached _Gain
        /// that the setter compares against.
        /// </summary>
        public double Gain
        {
            get
            {
                if (GainValMin == double.MinValue) return 0; //Not Connected
                return CaptureVideo.GetCaptureProperty(GAIN);
            }
            set
            {
                if (GainValMin == double.MinValue) return; //Not Connected
                value = PxGeneral.LimitValue(value, GainValMin, GainValMax);
                if (value != _Gain)
                {
                    _Gain = value;
                    _SetCapProperty(GAIN, value);
                }

            }

        }

        public double GainValMin { get; internal set; }

        public double GainValMax { get; internal set; }

        public double GainValDefault { get; internal set; }

        public double BrighTness
        {
            get
            {
                if (BrighTnessValMin == double.MinValue) return 0;//Camera Not Connected
                return CaptureVideo.GetCaptureProperty(BRIGHTNESS);
            }
            set
            {
                if (BrighTnessValMin == double.MinValue) return;//Camera Not Connected
                value = PxGeneral.LimitValue(value, BrighTnessValMin, BrighTnessValMax);
                if (value != _BrighTness)
                {
                    _BrighTness = value;
                    _SetCapProperty(BRIGHTNESS, value);
                }
            }
        }
        public double BrighTnessValMin { get; internal set; }
        public double BrighTnessValMax { get; internal set; }
        public double BrighTnessValDefault { get; internal set; }

        public double Contrast
        {
            get
            {
                if (ContrastValMin == double.MinValue) return 0;
                return CaptureVideo.GetCaptureProperty(CONTRAST);
            }
            set
            {
                if (ContrastValMin == double.MinValue) return;
                value = PxGeneral.LimitValue(value, ContrastValMin, ContrastValMax);
                if (value != _Contrast)
                {
                    _Contrast = value;
                    _SetCapProperty(CONTRAST, value);
                }
            }
        }
        public double ContrastValMin { get; internal set; }
        public double ContrastValMax { get; internal set; }
        public double ContrastValDefault { get; internal set; }

        public double SharpNess
        {
            get
            {
                if (SharpNessValMin == double.MinValue) return 0;
                return CaptureVideo.GetCaptureProperty(SHARPNESS);
            }
            set
            {
                if (SharpNessValMin == double.MinValue) return;
                value = PxGeneral.LimitValue(value, SharpNessValMin, SharpNessValMax);
                if (value != _SharpNess)
                {
                    _SharpNess = value;
                    _SetCapProperty(SHARPNESS, value);
                }
            }
        }
        public double SharpNessValMin { set; get; }
        public double SharpNessValMax { set; get; }
        public double SharpNessValDefault { set; get; }

        public double Gamma
        {
            get
            {

                if (GammaValMin == double.MinValue) return 0;
                return CaptureVideo.GetCaptureProperty(GAMMA);
            }
            set
            {
                if (GammaValMin == double.MinValue) return;
                value = PxGeneral.LimitValue(value, GammaValMin, GammaValMax);
                if (value != _Gamma)
                {
                    _Gamma = value;
                    _SetCapProperty(GAMMA, value);
                }
            }
        }
        public double GammaValMin { set; get; }
        public double GammaValMax { set; get; }
        public double GammaValDefault { set; get; }

        public double BackLight
        {
            get
            {

                if (BackLightValMin == double.MinValue) return 0;
                return CaptureVideo.GetCaptureProperty(BACKLIGHT);
            }
            set
            {
                if (BackLightValMin == double.MinValue) return;
                value = PxGeneral.LimitValue(value, BackLightValMin, BackLightValMax);
                if (value != _BackLight)
                {
                    _BackLight = value;
                    _SetCapProperty(BACKLIGHT, value);
                }
            }
        }
        public double BackLightValMin { set; get; }
        public double BackLightValMax { set; get; }
        public double BackLightValDefault { set; get; }


        /// <summary>
        /// While the cached auto exposure index is 1 or 3 the value is only cached, not sent. The
        /// index here is the 0..3 value of AutoExposure, not the driver's mode bit.
        /// </summary>
        public double Exposure
        {
            get
            {
                if (ExposureValMin == double.MinValue) return 0;
                return CaptureVideo.GetCaptureProperty(EXPOSURE);
            }
            set
            {
                if (ExposureValMin == double.MinValue) return;
                value = PxGeneral.LimitValue(value, ExposureValMin, ExposureValMax);
                if (value != _Exposure)
                {
                    _Exposure = value;
                    if (_AutoExposure == 1 || _AutoExposure == 3) return;
                    _SetCapProperty(EXPOSURE, value);
                }

            }

        }
        public double ExposureValMin { get; set; }
        public double ExposureValMax { get; set; }
        public double ExposureValDefault { get; set; }

        /// <summary>
        /// Exposed as an index 0..3 while the driver property holds a single bit: index n is sent
        /// as 1 &lt;&lt; n, so 0, 1, 2 and 3 become 1, 2, 4 and 8. The getter maps those bits back
        /// and gives 0 for any other reading, such as 6.
        /// </summary>
        public double AutoExposure
        {
            get
            {
                if (AutoExposureValMin == double.MinValue) return 0;
                int _Mode = (int)CaptureVideo.GetCaptureProperty(AUTO_EXPOSURE);
                switch (_Mode)
                {
                    case 1:
                        return 0;
                    case 2:
                        return 1;
                    case 4:
                        return 2;
                    case 8:
                        return 3;
                }
                return 0;
            }
            set
            {
                if (AutoExposureValMin == double.MinValue) return;
                // The range here is fixed to 0..3 and does not use AutoExposureValMax.
                value = PxGeneral.LimitValue(value, 0, 3);
                if (value != _AutoExposure)
                {
                    _AutoExposure = value;
                    int _ModeVal = 1;
                    _ModeVal = _ModeVal<<((int)value);
                    _SetCapProperty(AUTO_EXPOSURE, _ModeVal);
                }
            }
        }
        public double AutoExposureValMin { get; set; }
        public double AutoExposureValMax { get; set; }
        public double AutoExposureValDefault { get; set; }

        public double Hue
        {
            get
            {
                if (HueValMin == double.MinValue) return 0;
                return CaptureVideo.GetCaptureProperty(HUE);
            }
            set
            {
                if (HueValMin == double.MinValue) return;
                value = PxGeneral.LimitValue(value, HueValMin, HueValMax);
                if (value != _Hue)
                {
                    _Hue = value;
                    _SetCapProperty(HUE, value);
                }
            }
        }
        public double HueValMin { get; internal set; }
        public double HueValMax { get; internal set; }
        public double HueValDefault { get; internal set; }


        public double Saturation
        {
            get
            {
                if (SaturationValMin == double.MinValue) return 0;
                return CaptureVideo.GetCaptureProperty(SATURATION);
            }
            set
            {
                if (SaturationValMin == double.MinValue) return;
                value = PxGeneral.LimitValue(value, SaturationValMin, SaturationValMax);
                if (value != _Saturation)
                {
                    _Saturation = value;
                    _SetCapProperty(SATURATION, value);
                }
            }
        }

        public double SaturationValMin { get; internal set; }
        public double SaturationValMax { get; internal set; }
        public double SaturationValDefault { get; internal set; }

        /// <summary>
        /// The getter returns the cached value, not a driver reading. While AutoFocus is 1 a new
        /// value is only cached; in that case LoadConfig fills the cache from the driver directly.
        /// </summary>
        public double ManualFocus
        {
            get
            {
                if (ManualFocusValMin == double.MinValue) return 0;
                return _ManualFocus;
            }
            set
            {
                if (ManualFocusValMin == double.MinValue) return;
                value = PxGeneral.LimitValue(value, ManualFocusValMin, ManualFocusValMax);
                if (value != _ManualFocus)
                {
                    _ManualFocus = value;
                    if (_AutoFocus == 1) return;
                    _SetCapProperty(MANUAL_FOCUS, value);
                }
            }
        }
        public double ManualFocusValMin { get; internal set; }
        public double ManualFocusValMax { get; internal set; }
        public double ManualFocusValDefault { get; internal set; }

        /// <summary>
        /// The written range is fixed to 0..1 whatever the driver reports; the getter returns the
        /// cache.
        /// </summary>
        public double AutoFocus
        {
            get
            {
                if (AutoFocusValMin == double.MinValue) return 0;
                return _AutoFocus;
            }
            set
            {
                if (AutoFocusValMin == double.MinValue) return;
                value = PxGeneral.LimitValue(value, 0, 1);
                if (value != _AutoFocus)
                {
                    _AutoFocus = value;
                    _SetCapProperty(FOCUS_AUTO_CONTROL, value);
                }
            }
        }
        public double AutoFocusValMin { get; internal set; }
        public double AutoFocusValMax { get; internal set; }
        public double AutoFocusValDefault { get; internal set; }

        /// <summary>
        /// Returns the cache, not a driver reading; written values go through the range the driver
        /// reported.
        /// </summary>
        public double PowerLineFrequency
        {
            get
            {
                if (PowerLineFrequencyValMin == double.MinValue) return 0;
                return _PowerLineFrequency;
            }
            set
            {
                if (PowerLineFrequencyValMin == double.MinValue) return;
                value = PxGeneral.LimitValue(value, PowerLineFrequencyValMin, PowerLineFrequencyValMax);
                if (value != _PowerLineFrequency)
                {
                    _PowerLineFrequency = value;
                    _SetCapProperty(POWER_LINE_FREQUENCY, value);
                }
            }
        }
        public double PowerLineFrequencyValMin { get; internal set; }
        public double PowerLineFrequencyValMax { get; internal set; }
        public double PowerLineFrequencyValDefault { get; internal set; }


        public int CameraIndex { get; set; }

        public string CameraName { get; set; }
        public string CameraIpAddress { get; set; }
        /// <summary>
        /// Derived in LoadConfig from the address; the port field read from the IpAddress attribute
        /// is not used for it.
        /// </summary>
        public int UdpPort { get; private set; }
        /// <summary>
        /// Third field of the IpAddress attribute.
        /// </summary>
        public int TcpIpPort { get; private set; }


        /// <summary>
        /// Set by LoadConfig or SetCameraResolution; reading them never contacts the driver.
        /// </summary>
        public double CurrentFrameWidth { get; private set; }
        public double CurrentFrameHeight { get; private set; }



        /// <summary>
        /// Stored after LimitValue with bounds 0 and 360; FrameRetrive rotates only when the angle
        /// is not 0.
        /// </summary>
        public double CameraRotationAngle
        {
            set => _CameraRotationAngle = PxGeneral.LimitValue(value, 0.0, 360);
            get => _CameraRotationAngle;
        }

        /// <summary>
        /// -1 selects the image center in FrameRetrive; other values are pixel coordinates, passed
        /// through LimitValue with bounds -1 and 100000.
        /// </summary>
        public double CameraRotationXcenter
        {
            set => _CameraRotationXcenter = PxGeneral.LimitValue(value, -1.0, 100000);
            get => _CameraRotationXcenter;
        }
        public double CameraRotationYcenter
        {
            set => _CameraRotationYcenter = PxGeneral.LimitValue(value, -1.0, 100000);
            get => _CameraRotationYcenter;
        }


        //Correction value for rgb
        public int EnableColorCorrection { get; set; }
        /// <summary>
        /// Amounts subtracted from each channel in _ColorCorrection when EnableColorCorrection is
        /// above 0. OpenCV byte subtraction saturates, so a red value of 10 minus a correction of
        /// 20 gives 0.
        /// </summary>
        public byte ColorRedCorrection { get; set; }
        public byte ColorGreenCorrection { get; set; }
        public byte ColorBlueCorrection { get; set; }
        /// <summary>
        ///Led Revision turn on off property 0 = LED OFF 1 = LED ON  2 =BLINKING
        /// </summary>
        public byte LedOn { get; set; }
        /// <summary>
        /// Values above 100 become 100, for example 150 gives 100. It is sent with every PutLed
        /// call, including the switch-off call.
        /// </summary>
        public byte PowerLed
        {
            set
            {
                //Limit the value 0 and 100
                if (value < 0) value = 0;
                if (value > 100) value = 100;
                _PowerLed = value;

            }
            get => _PowerLed;

        }

        /// <summary>
        /// Values below -1 become -1. Leaving -1 for 0 or more turns the LED off at once through
        /// DecativateLed, since in the -1 state it was kept on. Setting -1 forces the LED on
        /// through ActivateLed(true).
        /// </summary>
        public int DelayLedOn
        {
            set
            {
                if (value < -1) value = -1;
                //Need to be reactivated the timer
                if (_DelayLedOn == -1 && value >= 0)
                {

                    _DelayLedOn = value;
                    DecativateLed();

                }
                else
                    _DelayLedOn = value;
                if (_DelayLedOn == -1)
                {
                    //Immediately turn on the Led
                    ActivateLed(true);
                }
            }
            get => _DelayLedOn;

        }

        /// <summary>
        /// 0, 1 No Add, 2 = ADD 2 ...
        /// </summary>
        public int ImagesAdd
        {

            // Example: 0 or 1 give 1, and 3 stays 3; the value is passed straight to Grab.
            set
            {
                if (value < 2) value = 1;
                _ImagesAdd = value;
            }
            get => _ImagesAdd;
        }

        public PxCore MyPxCore { get; set; }


        public bool SetIpAddr(string IpAddr)
        {
            try
            {
                var SplittedStr = IpAddr.Split('.');
                if (SplittedStr.Length != 4) return false;
                for (int ii = 0; ii < 4; ii++)
                {
                    bool IsNumeric = int.TryParse(SplittedStr[ii], out var Value);
                    if (IsNumeric == false) return false;
                    if (Value < 0 || Value > 255) return false;

                }
            }
            catch
            {
                return false;
            }
            CameraIpAddress = IpAddr;
            return CaptureVideo == null || CaptureVideo.SetIpAddr(IpAddr);
        }

        /// <summary>
        /// Writes one value into every ...ValMin. double.MinValue marks all controls absent;
        /// LoadConfig passes 0 when running without a camera, which makes the setters accept values
        /// again.
        /// </summary>
        private void _SetPresent(double _Value)
        {
            BrighTnessValMin = _Value;
            ContrastValMin = _Value;
            SaturationValMin = _Value;
            HueValMin = _Value;
            ExposureValMin = _Value;
            SharpNessValMin = _Value;
            AutoExposureValMin = _Value;
            GammaValMin = _Value;
            BackLightValMin = _Value;
            ManualFocusValMin = _Value;
            PowerLineFrequencyValMin = _Value;
            GainValMin = _Value;
            WhiteBalanceValMin = _Value;
            WhiteAutoValMin = _Value;
            AutoFocusValMin = _Value;
            WhiteAutoValMin = _Value;
        }


        /// <summary>
        /// Returns the bounds from the first MinMaxCameraPar entry whose name matches, or the
        /// driver's bounds when none matches. Example: an entry Gain with 0,50 turns a reported
        /// range 0..255 into 0..50. Names compare case-sensitively.
        /// </summary>
        private void _GetDefVal(string _Name, int _DefMin, int _DefMax, out int _ValMin, out int _ValMax)
        {
            _ValMin = _DefMin;
            _ValMax = _DefMax;
            for (int jj = 0; jj < _MyDefaultMinMax.Count; jj++)
                if (_MyDefaultMinMax[jj].NamePar == _Name)
                {
                    _ValMin = _MyDefaultMinMax[jj].Vmin;
                    _ValMax = _MyDefaultMinMax[jj].Vmax;
                    break;
                }
        }


        /// <summary>
        /// Fill the values ​​min and max camera controls
        /// </summary>
        private void _SetCapPropRange()
        {
            // Each driver entry is "id,min,max,default" in integers. An entry that fails to parse
            // ends the loop through the empty catch, so later controls stay absent and SetDefault
            // is not run.
            try
            {
                var AllProp = CaptureVideo.GetCapPropRange();
                for (int ii = 0; ii < AllProp.Length; ii++)
                {
                    int PropId, MinVal, MaxVal, DefVal;
                    var Splitted = AllProp[ii].Split(',');

                    PropId = int.Parse(Splitted[0]);    //Get id
                    MinVal = int.Parse(Splitted[1]);   //Get Min Val
                    MaxVal = int.Parse(Splitted[2]);   //Get Max Val
                    DefVal = int.Parse(Splitted[3]);   //Get default val

                    switch (PropId)
                    {
                        // WhiteAuto and AutoExposure use fixed ranges instead of the driver's
                        // numbers, matching the 0..1 and 0..3 values their setters work with;
                        // AutoExposure also gets the fixed default index 3.
                        case WHITE_AUTO:
                            WhiteAutoValMin = 0;
                            WhiteAutoValMax = 1;
                            WhiteAutoValDefault = DefVal;
                            break;
                        case WHITE_BALANCE:
                            _GetDefVal("WhiteBalance", MinVal, MaxVal, out MinVal, out MaxVal);
                            WhiteBalanceValMin = MinVal;
                            WhiteBalanceValMax = MaxVal;
                            WhiteBalanceValDefault = DefVal;
                            break;
                        case GAIN:
                            _GetDefVal("Gain", MinVal, MaxVal, out MinVal, out MaxVal);
                            GainValMin = MinVal;
                            GainValMax = MaxVal;
                            GainValDefault = DefVal;
                            break;
                        case BRIGHTNESS:
                            _GetDefVal("BrighTness", MinVal, MaxVal, out MinVal, out MaxVal);
                            BrighTnessValMin = MinVal;
                            BrighTnessValMax = MaxVal;
                            BrighTnessValDefault = DefVal;
                            break;
                        case CONTRAST:
                            _GetDefVal("Contrast", MinVal, MaxVal, out MinVal, out MaxVal);
                            ContrastValMin = MinVal;
                            ContrastValMax = MaxVal;
                            ContrastValDefault = DefVal;
                            break;
                        case SATURATION:
                            _GetDefVal("Saturation", MinVal, MaxVal, out MinVal, out MaxVal);
                            SaturationValMin = MinVal;
                            SaturationValMax = MaxVal;
                            SaturationValDefault = DefVal;
                            break;
                        case HUE:
                            _GetDefVal("Hue", MinVal, MaxVal, out MinVal, out MaxVal);
                            HueValMin = MinVal;
                            HueValMax = MaxVal;
                            HueValDefault = DefVal;
                            break;
                        case EXPOSURE:
                            _GetDefVal("Exposure", MinVal, MaxVal, out MinVal, out MaxVal);
                            ExposureValMin = MinVal;
                            ExposureValMax = MaxVal;
                            ExposureValDefault = DefVal;
                            break;
                        case SHARPNESS:
                            _GetDefVal("SharpNess", MinVal, MaxVal, out MinVal, out MaxVal);
                            SharpNessValMin = MinVal;
                            SharpNessValMax = MaxVal;
                            SharpNessValDefault = DefVal;
                            break;
                        case AUTO_EXPOSURE:
                            AutoExposureValMin = 0;
                            AutoExposureValMax = 3;
                            AutoExposureValDefault = 3;
                            break;
                        case GAMMA:
                            _GetDefVal("Gamma", MinVal, MaxVal, out MinVal, out MaxVal);
                            GammaValMin = MinVal;
                            GammaValMax = MaxVal;
                            GammaValDefault = DefVal;
                            break;
                        case BACKLIGHT:
                            _GetDefVal("BackLight", MinVal, MaxVal, out MinVal, out MaxVal);
                            BackLightValMin = MinVal;
                            BackLightValMax = MaxVal;
                            BackLightValDefault = DefVal;
                            break;
                        case FOCUS_AUTO_CONTROL:
                            _GetDefVal("AutoFocus", MinVal, MaxVal, out MinVal, out MaxVal);
                            AutoFocusValMin = MinVal;
                            AutoFocusValMax = MaxVal;
                            AutoFocusValDefault = DefVal;
                            break;
                        case MANUAL_FOCUS:
                            _GetDefVal("ManualFocus", MinVal, MaxVal, out MinVal, out MaxVal);
                            ManualFocusValMin = MinVal;
                            ManualFocusValMax = MaxVal;
                            ManualFocusValDefault = DefVal;
                            break;
                        case POWER_LINE_FREQUENCY:
                            _GetDefVal("PowerLineFrequency", MinVal, MaxVal, out MinVal, out MaxVal);
                            PowerLineFrequencyValMin = MinVal;
                            PowerLineFrequencyValMax = MaxVal;
                            PowerLineFrequencyValDefault = DefVal;
                            break;
                    }


                }
                // Runs only after all ranges are known, since SetDefault's assignments are limited
                // by them and skipped for absent controls.
                SetDefault();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Passes the driver's list of resolutions straight through.
        /// </summary>
        public string[] GetResolutions()
        {
            return CaptureVideo.GetResolutions();
        }



        /// <summary>
        /// Runs until CaptureRunning becomes false. Each pass grabs ImagesAdd images and raises
        /// ImageGrabbed on this worker thread, not on the UI thread.
        /// </summary>
        private void CaptureImage()
        {
            while (CaptureRunning)
            {
                // ImagesAdd is read on every pass, so a change applies from the next grab. The
                // event is raised whatever Grab returns.
                CaptureVideo.Grab(ImagesAdd);
                ImageGrabbed?.Invoke(this, new EventArgs());
            }
        }

        public void Disconnect()
        {
            // Clearing the flag lets the capture loop end after its current pass, which is waited
            // for before the driver is released.
            CaptureRunning = false;
            // Join is skipped when Disconnect runs on the capture thread, for example from an
            // ImageGrabbed handler, since a thread cannot wait for itself.
            if (CaptureThread.IsAlive && Thread.CurrentThread != CaptureThread)
                CaptureThread.Join();
            CaptureVideo.Dispose();
        }

        /// <summary>
        /// All driver writes go through here. With no driver loaded they are dropped, while the
        /// setters still update their caches.
        /// </summary>
        private void _SetCapProperty(int _Prop, double _Value)
        {
            if (CaptureVideo == null) return;
            CaptureVideo.SetCaptureProperty(_Prop, _Value);

        }

        /// <summary>
        /// Converts the frame to a Bgr byte image, subtracts the three correction amounts as one
        /// Bgr value in blue, green, red order, and copies the result back into the same output.
        /// Image must be a Mat, since it is cast to one.
        /// </summary>
        private void _ColorCorrection(IOutputArray Image)
        {
            if (EnableColorCorrection > 0)
            {
                
                var PxImage = (Mat)Image;
                Image<Bgr, byte> Image2 = PxImage.ToImage<Bgr, byte>();
                var MyCorrectedImage = Image2.Sub(new Bgr(ColorBlueCorrection, ColorGreenCorrection, ColorRedCorrection));
                MyCorrectedImage.Mat.CopyTo(Image);
            }
        }


        /// <summary>
        /// Builds the 3x3 camera matrix and five distortion coefficients from MatrixPar and
        /// undistorts the frame into the same output.
        /// </summary>
        private void _DistorsionCorrection(IOutputArray Image)
        {
            if (!EnableCameraCorrection) return;
            var PxImage = (Mat)Image;
            var intrinsicMatrix = new Matrix<double>(3, 3);
            var distortionCoeffs = new Matrix<double>(5, 1);

            // MatrixPar layout: 0 fx, 1 fy, 2 skew, 3 cx, 4 cy; indices 5 to 9 fill the
            // coefficient vector in OpenCV's k1, k2, p1, p2, k3 order, which is why
            // _LoadCameraCorrection stores K3 at index 9.
            intrinsicMatrix[0, 0] = MatrixPar[0];
            intrinsicMatrix[1, 1] = MatrixPar[1];
            intrinsicMatrix[0, 1] = MatrixPar[2];
            intrinsicMatrix[0, 2] = MatrixPar[3];
            intrinsicMatrix[1, 2] = MatrixPar[4];
            intrinsicMatrix[2, 2] = 1;

            distortionCoeffs[0, 0] = MatrixPar[5];
            distortionCoeffs[1, 0] = MatrixPar[6];
            distortionCoeffs[2, 0] = MatrixPar[7];
            distortionCoeffs[3, 0] = MatrixPar[8];
            distortionCoeffs[4, 0] = MatrixPar[9];
            //Needded to avoid the exception
            _Frame = PxImage.Clone();
            CvInvoke.Undistort(_Frame, Image, intrinsicMatrix, distortionCoeffs);
        }

        /// <summary>
        /// Retrieves the last grabbed frame from the driver, rotates it when an angle is set, then
        /// runs _ApplyCorrection. Returns false as soon as Retrieve fails.
        /// </summary>
        public bool FrameRetrive(IOutputArray Image, int Channel)
        {
            bool Ret;
            if (CameraRotationAngle != 0)
            {
                var rot = new Mat();
                Mat NotRotatedFrame = new Mat();
                Ret = CaptureVideo.Retrieve(NotRotatedFrame, 0);
                if (!Ret) return false;
                float PointX, PointY;
                // Example: a 640x480 frame with both centers at -1 rotates around (320, 240); the
                // division is an integer one, so odd sizes round down.
                if (CameraRotationXcenter == -1)
                    PointX = NotRotatedFrame.Cols / 2;
                else
                    PointX = (float)CameraRotationXcenter;
                if (CameraRotationYcenter == -1)
                    PointY = NotRotatedFrame.Rows / 2;
                else
                    PointY = (float)CameraRotationYcenter;
                var center = new PointF(PointX, PointY);
                CvInvoke.GetRotationMatrix2D(center, CameraRotationAngle, 1.0,rot);
                // The output keeps the input size, so rotated corners outside it are cut off and
                // uncovered areas are filled with zeros by WarpAffine's default border.
                CvInvoke.WarpAffine(NotRotatedFrame, Image, rot, new Size(NotRotatedFrame.Cols,NotRotatedFrame.Rows));
                this._ApplyCorrection(Image);
                return true;
            }
            else
            {
                Ret = CaptureVideo.Retrieve(Image, 0);
                if (!Ret) return false;
                this._ApplyCorrection(Image);
                return true;
            }
        }

        /// <summary>
        /// Undistortion runs first, on the geometry as retrieved, then the mask and then the color
        /// subtraction. MyPxCore must be set before any frame is retrieved, since the mask is
        /// reached through it.
        /// </summary>
        private void _ApplyCorrection(IOutputArray Image)
        {
            _DistorsionCorrection(Image);
            MyPxCore.MyPxImageMask.ImageMask(Image);

            _ColorCorrection(Image);

        }
        /// <summary>
        /// Switches the LED on, then starts or restarts the grab loop. A Thread object can be
        /// started only once, so a stopped one is replaced; if Start still throws, a new thread is
        /// created and started.
        /// </summary>
        public void StartCapture()
        {
            ActivateLed();
            if (CaptureThread.ThreadState == ThreadState.Running)
                StopCapture();
            CaptureRunning = true;
            if (CaptureThread.ThreadState == ThreadState.Stopped)
                CaptureThread = new System.Threading.Thread(CaptureImage);
            try
            {
                CaptureThread.Start();
            }
            catch
            {
                CaptureThread = new System.Threading.Thread(CaptureImage);
                CaptureThread.Start();
            }
        }

        /// <summary>
        /// Only clears the loop flag and does not wait, so the loop ends after its current pass;
        /// Disconnect and GetFrames do the waiting.
        /// </summary>
        public void StopCapture()
        {
            DecativateLed();
            CaptureRunning = false;
        }

        /// <summary>
        /// Sets the caches to values that the setters will see as changed, so SetDefault's
        /// assignments reach the driver.
        /// </summary>
        private void _ResetValues()
        {
            _AutoExposure = double.MinValue;
            _Exposure = double.MinValue;
            _BrighTness = double.MinValue;
            _Contrast = double.MinValue;
            _SharpNess = double.MinValue;
            _Gamma = double.MinValue;
            _BackLight = double.MinValue;
            _Hue = double.MinValue;
            _Saturation = double.MinValue;
            _Gain = double.MinValue;
            //Negative No Camera connecte
            _AutoFocus = -5;
            _ManualFocus = -1;
            _PowerLineFrequency = -1;

        }


        /// <summary>
        /// Reset the camera controls to their default values
        /// </summary>
        public void SetDefault()
        {
            // Caches are reset first so the following setters see a change.
            _ResetValues();


            Saturation = SaturationValDefault;
            BrighTness = BrighTnessValDefault;
            Contrast = ContrastValDefault;
            SharpNess = SharpNessValDefault;
            Gamma = GammaValDefault;
            BackLight = BackLightValDefault;
            // AutoFocus is assigned before ManualFocus so the ManualFocus setter already knows
            // whether to send. Exposure comes before AutoExposure, so it is sent while the cached
            // mode still holds the reset value.
            AutoFocus = AutoFocusValDefault;
            ManualFocus = ManualFocusValDefault;
            PowerLineFrequency = PowerLineFrequencyValDefault;
            Exposure = ExposureValDefault;
            AutoExposure = AutoExposureValDefault;
            Gain = GainValDefault;
            WhiteBalance = WhiteBalanceValDefault;
            WhiteAuto = WhiteAutoValDefault;
            Hue = HueValDefault;
            CameraRotationAngle = 0;
            CameraRotationXcenter = -1;
            CameraRotationYcenter = 0;
            LedOn = 0;
            // With 0 the LED is switched on without a settle wait, and the switch-off timer gets a
            // 0 ms interval.
            DelayLedOn = 0;
            ImagesAdd = 1;
            PowerLed = 100;



        }

        /// <summary>
        /// Set Camera Resolution
        /// </summary>
        /// <param name="FrameWidth"></param>
        /// <param name="FrameHeight"></param>
        /// <param name="UpdateValue"></param>
        /// <returns></returns>
        public bool SetCameraResolution(double FrameWidth, double FrameHeight, bool UpdateValue)
        {

            // An unchanged size returns true without contacting the driver, even when UpdateValue
            // is set. SetCamera takes no size arguments, so the new size is stored before it is
            // called.
            if (FrameWidth == CurrentFrameWidth && FrameHeight == CurrentFrameHeight)
                return true;

            CurrentFrameWidth = FrameWidth;
            CurrentFrameHeight = FrameHeight;

            if (UpdateValue)
                return CaptureVideo.SetCamera();
            return true;
        }
        /// <summary>
        /// A missing CameraSetting node counts as success here. Any missing or unparsable attribute
        /// makes the call fail with FatalErrorOnLoadConfig, possibly after some MatrixPar entries
        /// were already updated.
        /// </summary>
        private PxCore.PxVisionError _LoadCameraCorrection(XmlNode _All)
        {
            var _Node = _All.SelectSingleNode("CameraSetting");
            if (_Node == null)
                return PxCore.PxVisionError.VisionNoError;
            try
            {

                string StrVal;
                StrVal = _Node.Attributes.GetNamedItem("EnableCameraCorrection").Value;
                int ValInt;
                // Any non-zero integer enables correction; for example 2 counts as enabled.
                ValInt = int.Parse(StrVal);
                if (ValInt == 0)
                    EnableCameraCorrection = false;
                else
                    EnableCameraCorrection = true;

                StrVal = _Node.Attributes.GetNamedItem("CameraMatrixFx").Value;
                MatrixPar[0] = Double.Parse(StrVal, NewProvider);

                StrVal = _Node.Attributes.GetNamedItem("CameraMatrixFy").Value;
                MatrixPar[1] = Double.Parse(StrVal, NewProvider);

                StrVal = _Node.Attributes.GetNamedItem("CameraMatrixCx").Value;
                MatrixPar[3] = Double.Parse(StrVal, NewProvider);

                StrVal = _Node.Attributes.GetNamedItem("CameraMatrixCy").Value;
                MatrixPar[4] = Double.Parse(StrVal, NewProvider);

                StrVal = _Node.Attributes.GetNamedItem("CameraMatrixSkew").Value;
                MatrixPar[2] = Double.Parse(StrVal, NewProvider);

                StrVal = _Node.Attributes.GetNamedItem("DistCoeffK1").Value;
                MatrixPar[5] = Double.Parse(StrVal, NewProvider);

                StrVal = _Node.Attributes.GetNamedItem("DistCoeffK2").Value;
                MatrixPar[6] = Double.Parse(StrVal, NewProvider);

                StrVal = _Node.Attributes.GetNamedItem("DistCoeffK3").Value;
                MatrixPar[9] = Double.Parse(StrVal, NewProvider);

                StrVal = _Node.Attributes.GetNamedItem("DistCoeffP1").Value;
                MatrixPar[7] = Double.Parse(StrVal, NewProvider);

                StrVal = _Node.Attributes.GetNamedItem("DistCoeffP2").Value;
                MatrixPar[8] = Double.Parse(StrVal, NewProvider);

                return PxCore.PxVisionError.VisionNoError;
            }
            catch
            {
                //Fatal error on config file
                return PxCore.PxVisionError.FatalErrorOnLoadConfig;
            }
        }


        /// <summary>
        /// Min and Max value Saved from the Foreign camera
        /// </summary>
        /// <param name="_All"></param>
        private void _LoadDefaultMinMax(XmlNode _All)
        {
            // Each attribute of MinMaxCameraPar is a control name with a "min,max" value, for
            // example Gain="0,50". Values without exactly one comma are skipped and unparsable
            // ones are dropped. Entries are appended and never cleared, so after a second
            // LoadConfig the earlier entries are the ones _GetDefVal finds.
            var _Node = _All.SelectSingleNode("MinMaxCameraPar");
            if (_Node == null) return;
            int ii = 0;
            while (ii < _Node.Attributes.Count)
            {
                string _Name = _Node.Attributes[ii].Name;
                var _Words = _Node.Attributes[ii].Value.Split(',');
                if (_Words.Length != 2)
                {
                    ii++;
                    continue;
                }
                var _Temp = new DefaultMinMaxCs();
                try
                {
                    _Temp.NamePar = _Name;
                    _Temp.Vmin = int.Parse(_Words[0]);
                    _Temp.Vmax = int.Parse(_Words[1]);
                    _MyDefaultMinMax.Add(_Temp);
                }
                catch { }
                ii++;
            }
        }

        /// <summary>
        /// Order: min/max overrides first so _SetCapPropRange can apply them, then the distortion
        /// parameters, then the driver and its ranges, and only then the control values, which the
        /// setters limit to those ranges. With UseCamera false no driver is loaded and controls get
        /// a minimum of 0, so their values are still stored. Attributes read outside an inner try
        /// are required; a missing or malformed one aborts with FatalErrorOnLoadConfig and keeps
        /// what was set before it.
        /// </summary>
        public PxCore.PxVisionError LoadConfig(XmlNode _All, bool UseCamera = true)
        {

            _LoadDefaultMinMax(_All);

            var _Ret = _LoadCameraCorrection(_All);
            if (_Ret != PxCore.PxVisionError.VisionNoError) return _Ret;
            try
            {
                // A missing node is null here, and the attribute access throws into the outer
                // catch.
                var _Node = _All.SelectSingleNode("CameraSetting");
                CameraName = _Node.Attributes.GetNamedItem("Name").Value;
                var StrResolution = _Node.Attributes.GetNamedItem("Resolution").Value.Split(',');
                try
                {
                    // Resolution is "width,height"; anything unparsable gives 640x480.
                    CurrentFrameWidth = (double)Double.Parse(StrResolution[0], NewProvider);
                    CurrentFrameHeight = (double)Double.Parse(StrResolution[1], NewProvider);
                }
                catch
                {
                    CurrentFrameWidth = 640;
                    CurrentFrameHeight = 480;
                }
                if (UseCamera == false)
                {
                    // Without a driver, the saved resolution also serves as the maximum.
                    MaxWidthResolution = CurrentFrameWidth;
                    MaxHeightResolution = CurrentFrameHeight;
                }

                string StrIpAddress;
                StrIpAddress = _Node.Attributes.GetNamedItem("IpAddress").Value;
                // IpAddress is "address:udp:tcp"; the middle field is ignored on load.
                var Splitted = StrIpAddress.Split(':');

                CameraIpAddress = Splitted[0];

                var AddressSplitted = CameraIpAddress.Split('.');
                // The UDP port is 9000 plus the last octet of the address. For example, a last
                // octet of 25 gives 9025. With no address set (":0:0", as GetCfg writes it) the
                // port stays as it is.
                if (AddressSplitted.Length == 4)
                    UdpPort = START_UDP_PORT + int.Parse(AddressSplitted[3]);



                // The TCP port is the third field; a missing or non-numeric field throws and
                // aborts loading.
                TcpIpPort = int.Parse(Splitted[2]);

                DllPath = _Node.Attributes.GetNamedItem("DllPath").Value;
                DllNameSpace = _Node.Attributes.GetNamedItem("DllNameSpace").Value;


                if (UseCamera == true)
                {
                    // On failure CaptureVideo is cleared so later calls see no driver, and the
                    // remaining settings are not read.
                    if (!_InitCamera())
                    {
                        CaptureVideo = null;
                        return PxCore.PxVisionError.ErorIniCamera;
                    }
                    // Ranges come before the saved values; _SetCapPropRange also runs SetDefault,
                    // whose values are then overwritten below.
                    _SetCapPropRange();

                }
                else
                    _SetPresent(0);


                // From here values pass through the setters, so they are limited to the ranges
                // just read and sent to the driver.
                string StrVal;
                StrVal = _Node.Attributes.GetNamedItem("BrighTness").Value;
                BrighTness = Double.Parse(StrVal, NewProvider);


                StrVal = _Node.Attributes.GetNamedItem("Saturation").Value;
                Saturation = Double.Parse(StrVal, NewProvider);
                StrVal = _Node.Attributes.GetNamedItem("Contrast").Value;
                Contrast = Double.Parse(StrVal, NewProvider);
                StrVal = _Node.Attributes.GetNamedItem("SharpNess").Value;
                SharpNess = Double.Parse(StrVal, NewProvider);
                StrVal = _Node.Attributes.GetNamedItem("Gamma").Value;
                Gamma = Double.Parse(StrVal, NewProvider);
                StrVal = _Node.Attributes.GetNamedItem("BackLight").Value;
                BackLight = Double.Parse(StrVal, NewProvider);

                // Optional attribute: a missing or unparsable value gives index 1. It is set
                // before Exposure so the Exposure setter sees the mode.
                try
                {
                    StrVal = _Node.Attributes.GetNamedItem("AutoExposure").Value;
                    AutoExposure = Double.Parse(StrVal, NewProvider);
                }
                catch
                {
                    AutoExposure = 1;
                }
                StrVal = _Node.Attributes.GetNamedItem("Exposure").Value;
                Exposure = Double.Parse(StrVal, NewProvider);


                try
                {
                    StrVal = _Node.Attributes.GetNamedItem("PowerLed").Value;
                    // byte.Parse rejects values above 255, which then fall back to 100; values 101
                    // to 255 are limited to 100 by the setter.
                    PowerLed = byte.Parse(StrVal);
                }
                catch
                {
                    PowerLed = 100;
                }



                // These seven attributes are read as a group: if any is missing or malformed, all
                // seven get the fallback values, overwriting those already read. WhiteAuto is set
                // before WhiteBalance so the WhiteBalance setter knows whether to send.
                try
                {
                    StrVal = _Node.Attributes.GetNamedItem("Gain").Value;
                    Gain = Double.Parse(StrVal, NewProvider);
                    StrVal = _Node.Attributes.GetNamedItem("WhiteAuto").Value;
                    WhiteAuto = Double.Parse(StrVal, NewProvider);
                    StrVal = _Node.Attributes.GetNamedItem("WhiteBalance").Value;
                    WhiteBalance = Double.Parse(StrVal, NewProvider);

                    StrVal = _Node.Attributes.GetNamedItem("EnableColorCorrection").Value;
                    EnableColorCorrection = int.Parse(StrVal);
                    StrVal = _Node.Attributes.GetNamedItem("ColorRedCorrection").Value;
                    ColorRedCorrection = byte.Parse(StrVal);
                    StrVal = _Node.Attributes.GetNamedItem("ColorGreenCorrection").Value;
                    ColorGreenCorrection = byte.Parse(StrVal);
                    StrVal = _Node.Attributes.GetNamedItem("ColorBlueCorrection").Value;
                    ColorBlueCorrection = byte.Parse(StrVal);
                }
                catch
                {
                    Gain = 0;           //0 = OFF
                    WhiteAuto = 1;      //1 = ON
                    WhiteBalance = 4600;//3000 - 6500
                    EnableColorCorrection = 0;
                    ColorRedCorrection = 0;
                    ColorGreenCorrection = 0;
                    ColorBlueCorrection = 0;
                }

                StrVal = _Node.Attributes.GetNamedItem("Hue").Value;
                Hue = Double.Parse(StrVal, NewProvider);

                StrVal = _Node.Attributes.GetNamedItem("ConversionFactorMM").Value;
                ConversionFactorMM = Double.Parse(StrVal, NewProvider);

                StrVal = _Node.Attributes.GetNamedItem("CameraRotationAngle").Value;
                CameraRotationAngle = Double.Parse(StrVal, NewProvider);

                StrVal = _Node.Attributes.GetNamedItem("CameraRotationXcenter").Value;
                CameraRotationXcenter = Double.Parse(StrVal, NewProvider);


                StrVal = _Node.Attributes.GetNamedItem("CameraRotationYcenter").Value;
                CameraRotationYcenter = Double.Parse(StrVal, NewProvider);

                StrVal = _Node.Attributes.GetNamedItem("LedOn").Value;
                LedOn = byte.Parse(StrVal);

                StrVal = _Node.Attributes.GetNamedItem("DelayLedOn").Value;
                // Goes through the DelayLedOn setter, so -1 switches the LED on right away.
                DelayLedOn = int.Parse(StrVal);

                StrVal = _Node.Attributes.GetNamedItem("ImagesAdd").Value;
                ImagesAdd = int.Parse(StrVal);


                try
                {
                    StrVal = _Node.Attributes.GetNamedItem("AutoFocus").Value;
                    AutoFocus = Double.Parse(StrVal, NewProvider);
                }
                catch
                {
                    AutoFocus = 0;
                }


                //Force to avoid problem same column
                try
                {
                    // With AutoFocus at 1 the saved value is ignored and the cache is filled from
                    // the driver. The attribute must still exist, otherwise ManualFocus falls back
                    // to 0.
                    StrVal = _Node.Attributes.GetNamedItem("ManualFocus").Value;
                    if (AutoFocus == 1)
                        _ManualFocus = CaptureVideo.GetCaptureProperty(MANUAL_FOCUS);
                    else
                        ManualFocus = Double.Parse(StrVal, NewProvider);
                }
                catch
                {
                    ManualFocus = 0;
                }

                try
                {
                    StrVal = _Node.Attributes.GetNamedItem("PowerLineFrequency").Value;
                    PowerLineFrequency = Double.Parse(StrVal, NewProvider);
                }
                catch
                {
                    PowerLineFrequency = 0; //Disabled
                }
                return PxCore.PxVisionError.VisionNoError;
            }
            catch
            {
                //Fatal error on config file
                return PxCore.PxVisionError.FatalErrorOnLoadConfig;
            }
        }

        /// <summary>
        /// Writes each override back as name="min,max", the format _LoadDefaultMinMax reads; an
        /// empty list gives an element with no attributes.
        /// </summary>
        public XmlElement GetCfgMinMax(XmlDocument _Doc)
        {
            var _Node = _Doc.CreateElement("MinMaxCameraPar");
            for (int ii = 0; ii < _MyDefaultMinMax.Count; ii++)
                _Node.SetAttribute(_MyDefaultMinMax[ii].NamePar, _MyDefaultMinMax[ii].Vmin + "," + _MyDefaultMinMax[ii].Vmax);
            return _Node;
        }
        /// <summary>
        /// Save configuration ​​common to all cameras
        /// </summary>
        /// <returns>Config.Save it to a file</returns>
        public XmlElement GetCfg(XmlDocument _Doc)
        {
            // Writes the CameraSetting attributes that LoadConfig and _LoadCameraCorrection read.
            // Control values come from the getters, so most are live driver readings rather than
            // cached values.
            var _Node = _Doc.CreateElement("CameraSetting");
            _Node.SetAttribute("Name", CameraName);

            // UdpPort is written as the middle field but recomputed from the address on load.
            string StrIp = CameraIpAddress + ":" + UdpPort.ToString() + ":" + TcpIpPort.ToString();
            _Node.SetAttribute("IpAddress", StrIp);
            string StrResolution = CurrentFrameWidth.ToString() + ',' + CurrentFrameHeight.ToString();
            _Node.SetAttribute("Resolution", StrResolution);
            _Node.SetAttribute("ConversionFactorMM", ConversionFactorMM.ToString(NewProvider));
            _Node.SetAttribute("CameraRotationAngle", CameraRotationAngle.ToString(NewProvider));
            _Node.SetAttribute("CameraRotationXcenter", CameraRotationXcenter.ToString(NewProvider));
            _Node.SetAttribute("CameraRotationYcenter", CameraRotationYcenter.ToString(NewProvider));
            if (CaptureVideo != null)
            {
                _Node.SetAttribute("BrighTness", BrighTness.ToString(NewProvider));
                _Node.SetAttribute("Saturation", Saturation.ToString(NewProvider));
                _Node.SetAttribute("Contrast", Contrast.ToString(NewProvider));
                _Node.SetAttribute("SharpNess", SharpNess.ToString(NewProvider));
                _Node.SetAttribute("Gamma", Gamma.ToString(NewProvider));
                _Node.SetAttribute("BackLight", BackLight.ToString(NewProvider));
                _Node.SetAttribute("Exposure", Exposure.ToString(NewProvider));
                _Node.SetAttribute("AutoExposure", AutoExposure.ToString(NewProvider));
                _Node.SetAttribute("Hue", Hue.ToString(NewProvider));
                _Node.SetAttribute("AutoFocus", AutoFocus.ToString(NewProvider));
                _Node.SetAttribute("ManualFocus", ManualFocus.ToString(NewProvider));
                _Node.SetAttribute("PowerLineFrequency", PowerLineFrequency.ToString(NewProvider));

                _Node.SetAttribute("Gain", Gain.ToString(NewProvider));
                _Node.SetAttribute("WhiteBalance", WhiteBalance.ToString(NewProvider));
                _Node.SetAttribute("WhiteAuto", WhiteAuto.ToString(NewProvider));
            }
            else
            {
                //********* SHOW SOME VALUE TO AVOID ERROR ON RE READ CFG
                _Node.SetAttribute("BrighTness", "8");
                _Node.SetAttribute("Saturation", "7");
                _Node.SetAttribute("Contrast", "8");
                _Node.SetAttribute("SharpNess", "6");
                _Node.SetAttribute("Gamma", "7");
                _Node.SetAttribute("BackLight", "0");
                _Node.SetAttribute("Exposure", "-4");

                _Node.SetAttribute("AutoExposure", "1");
                _Node.SetAttribute("Hue", "0");
                _Node.SetAttribute("AutoFocus", "0");
                _Node.SetAttribute("ManualFocus", "0");
                _Node.SetAttribute("PowerLineFrequency", "0");

                _Node.SetAttribute("Gain", "0");
                _Node.SetAttribute("WhiteBalance", "4600");
                _Node.SetAttribute("WhiteAuto", "1");
            }

            // These are what _InitCamera loads the driver from on the next LoadConfig.
            _Node.SetAttribute("DllPath", DllPath);
            _Node.SetAttribute("DllNameSpace", DllNameSpace);

            //Led & Lamp Configuration
            _Node.SetAttribute("LedOn", LedOn.ToString());
            _Node.SetAttribute("PowerLed", PowerLed.ToString());
            _Node.SetAttribute("DelayLedOn", DelayLedOn.ToString());
            _Node.SetAttribute("ImagesAdd", ImagesAdd.ToString());

            //Camera Correction
            if (EnableCameraCorrection == false)
                _Node.SetAttribute("EnableCameraCorrection", "0");
            else
                _Node.SetAttribute("EnableCameraCorrection", "1");

            // Attribute names map to MatrixPar the same way _LoadCameraCorrection reads them,
            // including K3 at index 9.
            _Node.SetAttribute("CameraMatrixFx", MatrixPar[0].ToString(NewProvider));
            _Node.SetAttribute("CameraMatrixFy", MatrixPar[1].ToString(NewProvider));
            _Node.SetAttribute("CameraMatrixCx", MatrixPar[3].ToString(NewProvider));
            _Node.SetAttribute("CameraMatrixCy", MatrixPar[4].ToString(NewProvider));
            _Node.SetAttribute("CameraMatrixSkew", MatrixPar[2].ToString(NewProvider));
            _Node.SetAttribute("DistCoeffK1", MatrixPar[5].ToString(NewProvider));
            _Node.SetAttribute("DistCoeffK2", MatrixPar[6].ToString(NewProvider));
            _Node.SetAttribute("DistCoeffK3", MatrixPar[9].ToString(NewProvider));
            _Node.SetAttribute("DistCoeffP1", MatrixPar[7].ToString(NewProvider));
            _Node.SetAttribute("DistCoeffP2", MatrixPar[8].ToString(NewProvider));

            //Color Correction
            _Node.SetAttribute("EnableColorCorrection", EnableColorCorrection.ToString());
            _Node.SetAttribute("ColorRedCorrection", ColorRedCorrection.ToString());
            _Node.SetAttribute("ColorGreenCorrection", ColorGreenCorrection.ToString());
            _Node.SetAttribute("ColorBlueCorrection", ColorBlueCorrection.ToString());
            return _Node;
        }

        /// <summary>
        /// Loads the assembly at DllPath and creates the type named by DllNameSpace. If the result
        /// is not an IPxCamera, the null reference fails in Load and the method returns false. Load
        /// hands the driver this object before InitCamera reports the maximum resolution.
        /// </summary>
        private bool _InitCamera()
        {
            try
            {
                ObjectHandle objHandle = Activator.CreateInstanceFrom(DllPath, DllNameSpace);
                CaptureVideo = objHandle.Unwrap() as IPxCamera;
                CaptureVideo.Load(this);
                bool Ret = CaptureVideo.InitCamera(out var _MWidth, out var _MHeight);
                MaxWidthResolution = _MWidth;
                MaxHeightResolution = _MHeight;
                if (Ret) _GetCameraVersion();
                else CameraSoftwareRevision = "0.0";

                return Ret;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Formats the integer version with a dot after the first digit: 5 gives "0.05", 12 gives
        /// "0.12", 123 gives "1.23" and 1234 gives "1.234". A negative reading gives "0.0".
        /// </summary>
        private void _GetCameraVersion()
        {
            int _Ver =CaptureVideo.ReadCameraVersion();
            if (_Ver < 0)
                CameraSoftwareRevision = "0.0";
            else
            {
                var _VerStr = _Ver.ToString();
                if (_VerStr.Length < 2) CameraSoftwareRevision = "0.0" + _VerStr;
                if (_VerStr.Length == 2) CameraSoftwareRevision = "0." + _VerStr;
                if (_VerStr.Length >= 3)
                {
                    _VerStr = _VerStr.Insert(1, ".");
                    CameraSoftwareRevision = _VerStr;
                }
            }
        }

        /// <summary>
        /// With DelayLedOn at -1 only a forced call acts, and ForceStatus also clears _LedIsOn so
        /// PutLed is sent again. If the LED is already on, only the switch-off timer is restarted.
        /// A loaded driver is required, since PutLed is called on it.
        /// </summary>
        public void ActivateLed(bool ForceStatus = false)
        {
            //Delay Disconnected no man function
            if (!ForceStatus && DelayLedOn < 0) return;
            if (ForceStatus) _LedIsOn = false;
            if (_LedIsOn)
            {
                _RestartTimer();
                return;
            }
            if (LedOn >= 0)
            {
                _LedIsOn = true;
                CaptureVideo.PutLed(LedOn,PowerLed);
            }
        }

        /// <summary>
        /// The interval is three times DelayLedOn in milliseconds, for example 200 gives 600 ms; -1
        /// counts as 0.
        /// </summary>
        private void _RestartTimer()
        {
            //Reactivate the timer
            var _TimeMsec = DelayLedOn;
            if (_TimeMsec < 0)
                _TimeMsec = 0;
            TimerLedOff.Interval = new TimeSpan(0, 0, 0, 0, _TimeMsec * 3);
            TimerLedOff.Start();
        }

        /// <summary>
        /// Does nothing while DelayLedOn is -1, which keeps the LED permanently on.
        /// </summary>
        public void DecativateLed()
        {
            if (DelayLedOn >= 0)
                _PutLedOff();
        }

        /// <summary>
        /// Sends status 0 with the current power and clears _LedIsOn, so the next ActivateLed sends
        /// again.
        /// </summary>
        private void _PutLedOff()
        {
            _LedIsOn = false;
            CaptureVideo.PutLed(0,PowerLed);
        }
        /// <summary>
        /// Retrive of the new frame
        /// </summary>
        /// <param name="Frame"></param>
        /// <returns></returns>
        public PxCore.PxVisionError GetFrames(out Mat Frame)
        {
            // Stops the continuous loop and waits for it, so the loop and this call do not grab at
            // the same time. It then switches the LED on and waits DelayLedOn milliseconds before
            // grabbing.
            if (CaptureRunning) StopCapture();
            if (CaptureThread.IsAlive && Thread.CurrentThread != CaptureThread)
                CaptureThread.Join();
            ActivateLed();
            
            if (DelayLedOn > 0)
                Thread.Sleep(DelayLedOn);
            // Frame is created before the try, so the out value is set on every return path.
            Frame = new Mat();

            PxCore.PxVisionError _Ret;
            try
            {
                // On a failed grab or retrieve the LED goes off at once and Gap is returned
                // without starting the timer; an exception also gives Gap but still reaches the
                // timer restart below.
                if (!CaptureVideo.Grab(ImagesAdd))
                {
                    _PutLedOff();
                    return PxCore.PxVisionError.Gap;
                }
                if (!FrameRetrive(Frame, 0))
                {
                    _PutLedOff();
                    return PxCore.PxVisionError.Gap;
                }
                _Ret = PxCore.PxVisionError.VisionNoError;
            }
            catch
            {
                _Ret = PxCore.PxVisionError.Gap;
            }
            // On success the LED stays on until the timer switches it off after three times
            // DelayLedOn; a new GetFrames before then restarts that timer instead.
            _RestartTimer();
            return _Ret;
        }

        /// <summary>
        /// Retreive camera name from windows API
        /// </summary>
        /// <returns></returns>
        private CameraType[] GetCamerasUsbNames()
        {
            // Lists DirectShow video input devices; returns null, not an empty array, when there
            // are none.
            DsDevice[] CaptureDevices;
            CaptureDevices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            if (CaptureDevices.Length == 0) return null;
            var CameraName = new CameraType[CaptureDevices.Length];
            for (int ii = 0; ii < CaptureDevices.Length; ii++)
                CameraName[ii] = new CameraType(CaptureDevices[ii].Name, CaptureDevices[ii].DevicePath, CaptureDevices[ii].ClassID, CaptureDevices[ii].Mon);
            return CameraName;
        }
        /// <summary>
        /// Contract that the type loaded from DllPath must implement. GetCapPropRange entries are
        /// "id,min,max,default" strings using the ids above, Grab receives the ImagesAdd count, and
        /// PutLed receives LedOn and PowerLed, or 0 to switch off.
        /// </summary>
        public interface IPxCamera
        {
            bool Load(PxCamera MyCamera);
            bool Grab(int Add);
            double GetCaptureProperty(int Cap);
            void SetCaptureProperty(int Cap, double Value);
            bool Retrieve(IOutputArray Image, int Channel);
            bool NewCamera();
            bool Dispose();
            bool InitCamera(out double MaxWidthResolution, out double MaxHeightResolution);
            bool SetCamera();
            void PutLed(byte Status, byte Power = 100);
            string[] GetResolutions();
            string[] GetCapPropRange();
            bool SetIpAddr(string IpAddr);

            int ReadCameraVersion();

        }
    }
}
