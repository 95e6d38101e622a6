using PxEthClientLib;
using DataClient = PxEthClientLib.DataClient;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace PxCameraSetting
{
    /// <summary>
    /// Camera settings functions
    /// </summary>
    public static class CameraSetting
    {
        /// <summary>
        /// Set camera settings parameters
        /// </summary>
        /// <param name="Par"></param>
        /// <returns></returns>
        public static PxEthClient.PxEthClientResult SetPar(CameraSettingPar Par)
        {
            // Group 22 selects camera settings; the reply must echo 22 at offset 4.
            DataClient.GetClient.DataSend[0] = 22;     //PixelMaster, CameraSettings
            DataClient.GetClient.DataSend[1] = (byte)ClientCommandsParms.SET;      //Parameter setzen
            DataClient.GetClient.DataPointer = 2;
            // The factor is scaled by 100000000, so the default 0.00917432 is sent as 917432.
            DataClient.GetClient.SetIntD(Par.ConversionFactorMM, 100000000);
            // The angle is scaled by 100, so 1.5 degrees is sent as 150.
            DataClient.GetClient.SetIntD(Par.CameraRotationAngle, 100);
            DataClient.GetClient.SetInt(Par.CameraRotationXcenter);
            DataClient.GetClient.SetInt(Par.CameraRotationYcenter);
            // Every setting after the two scaled values is a plain int; this order must match
            // ReadPar.
            DataClient.GetClient.SetInt(Par.BrighTness);
            DataClient.GetClient.SetInt(Par.Saturation);
            DataClient.GetClient.SetInt(Par.Contrast);
            DataClient.GetClient.SetInt(Par.SharpNess);
            DataClient.GetClient.SetInt(Par.Gamma);
            DataClient.GetClient.SetInt(Par.BackLight);
            DataClient.GetClient.SetInt(Par.Exposure);
            DataClient.GetClient.SetInt(Par.AutoExposure);
            DataClient.GetClient.SetInt(Par.Hue);
            DataClient.GetClient.SetInt(Par.AutoFocus);
            DataClient.GetClient.SetInt(Par.ManualFocus);
            DataClient.GetClient.SetInt(Par.PowerLineFrequency);
            DataClient.GetClient.SetInt(Par.Gain);
            DataClient.GetClient.SetInt(Par.WhiteBalance);
            DataClient.GetClient.SetInt(Par.WhiteAuto);
            DataClient.GetClient.SetInt(Par.LedOn);
            DataClient.GetClient.SetInt(Par.PowerLed);
            DataClient.GetClient.SetInt(Par.DelayLedOn);
            DataClient.GetClient.SetInt(Par.ImagesAdd);
            // The length sent is DataPointer, covering both header bytes and all the settings.
            if (!DataClient.GetClient.SendEth(DataClient.GetClient.DataSend, DataClient.GetClient.DataPointer))
                return PxEthClient.PxEthClientResult.SendError;
            int Result = DataClient.GetClient.ReadEth();
            if (Result == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;
            if (DataClient.GetClient.DataReceived[(int)DataClient.GetClient.EthDataPosition.Command] != 22)
                return PxEthClient.PxEthClientResult.CommandError;
            return PxEthClient.PxEthClientResult.CommandOk;
        }

        /// <summary>
        /// Read the camera sestting parameters
        /// </summary>
        /// <param name="Par"></param>
        /// <returns></returns>
        public static PxEthClient.PxEthClientResult ReadPar(out CameraSettingPar Par)
        {
            // Created first so the out value is never null; on error it holds constructor
            // defaults.
            Par = new CameraSettingPar();
            DataClient.GetClient.DataSend[0] = 22;     //PixelMaster, CameraSettings
            DataClient.GetClient.DataSend[1] =  (byte)ClientCommandsParms.GET;      //Parameter lesen
            if (!DataClient.GetClient.SendEth(DataClient.GetClient.DataSend, 2))
                return PxEthClient.PxEthClientResult.SendError;
            int Result = DataClient.GetClient.ReadEth();
            if (Result == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;
            if (DataClient.GetClient.DataReceived[(int)DataClient.GetClient.EthDataPosition.Command] != 22)
                return PxEthClient.PxEthClientResult.CommandError;
            // Values start after the echoed group byte and use the same scales as SetPar.
            DataClient.GetClient.DataPointer = 5;
            Par.ConversionFactorMM = DataClient.GetClient.GetIntD(100000000);
            Par.CameraRotationAngle = DataClient.GetClient.GetIntD(100);
            Par.CameraRotationXcenter = DataClient.GetClient.GetInt();
            Par.CameraRotationYcenter = DataClient.GetClient.GetInt();
            Par.BrighTness = DataClient.GetClient.GetInt();
            Par.Saturation = DataClient.GetClient.GetInt();
            Par.Contrast = DataClient.GetClient.GetInt();
            Par.SharpNess = DataClient.GetClient.GetInt();
            Par.Gamma = DataClient.GetClient.GetInt();
            Par.BackLight = DataClient.GetClient.GetInt();
            Par.Exposure = DataClient.GetClient.GetInt();
            Par.AutoExposure = DataClient.GetClient.GetInt();
            Par.Hue = DataClient.GetClient.GetInt();
            Par.AutoFocus = DataClient.GetClient.GetInt();
            Par.ManualFocus = DataClient.GetClient.GetInt();
            Par.PowerLineFrequency = DataClient.GetClient.GetInt();
            Par.Gain = DataClient.GetClient.GetInt();
            Par.WhiteBalance = DataClient.GetClient.GetInt();
            Par.WhiteAuto = DataClient.GetClient.GetInt();
            Par.LedOn = DataClient.GetClient.GetInt();
            Par.PowerLed = DataClient.GetClient.GetInt();
            Par.DelayLedOn = DataClient.GetClient.GetInt();
            Par.ImagesAdd = DataClient.GetClient.GetInt();
            return PxEthClient.PxEthClientResult.CommandOk;
        }

        /// <summary>
        /// Get the current camera image
        /// </summary>
        /// <param name="CameraImage"></param>
        /// <returns></returns>
        public static PxEthClient.PxEthClientResult GetImage(out ImageSource CameraImage)
        {
            // Stays null on any error, unlike the marker Get calls, which use a shared field.
            CameraImage = null;
            DataClient.GetClient.DataSend[0] = 22;     //PixelMaster, CameraSettings
            DataClient.GetClient.DataSend[1] = (byte)ClientCommandsParms.ACQ;      //Bild holen
            // Byte 2 set to 1 requests that the image be included in the reply.
            DataClient.GetClient.DataSend[2] = 1;      //Bild senden Ja
            if (!DataClient.GetClient.SendEth(DataClient.GetClient.DataSend, 3))
                return PxEthClient.PxEthClientResult.SendError;
            int Result = DataClient.GetClient.ReadEth();
            if (Result == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;
            if (DataClient.GetClient.DataReceived[(int)DataClient.GetClient.EthDataPosition.Command] != 22)
                return PxEthClient.PxEthClientResult.CommandError;
            // The image starts right at offset 5, with no numeric fields before it.
            DataClient.GetClient.DataPointer = 5;
            CameraImage = DataClient.GetClient.GetImage();
            return PxEthClient.PxEthClientResult.CommandOk;
        }
    }

    /// <summary>
    /// Camera settings parameters
    /// / </summary>
    public class CameraSettingPar
    {
        /// <summary>
        /// Actuall conversion factor in milimeters/pixel
        /// </summary>
        public double ConversionFactorMM;

        /// <summary>
        /// Angle for camera rotation in degree
        /// </summary>
        public double CameraRotationAngle;

        /// <summary>
        /// Rotation center x
        /// </summary>
        public int CameraRotationXcenter;

        /// <summary>
        /// Rotation center y
        /// </summary>
        public int CameraRotationYcenter;

        /// <summary>
        /// Brightness adjusment
        /// </summary>
        public int BrighTness;

        /// <summary>
        /// Saturation adjusment
        /// </summary>
        public int Saturation;

        /// <summary>
        /// Contrast adjusment
        /// </summary>
        public int Contrast;

        /// <summary>
        /// Image sharpness
        /// </summary>
        public int SharpNess;

        /// <summary>
        /// Gamma adjusment
        /// </summary>
        public int Gamma;

        /// <summary>
        /// Backlight adjusment
        /// </summary>
        public int BackLight;

        /// <summary>
        /// Manual exposure setting
        /// </summary>
        public int Exposure;

        /// <summary>
        /// Automatic exposure setting
        /// </summary>
        public int AutoExposure;

        /// <summary>
        /// Image hue adjusment
        /// </summary>
        public int Hue;

        /// <summary>
        /// Automatic focus setting
        /// </summary>
        public int AutoFocus;

        /// <summary>
        /// Manual focus setting
        /// </summary>
        public int ManualFocus;

        /// <summary>
        /// Power line frequency setting
        /// </summary>
        public int PowerLineFrequency;

        /// <summary>
        /// Image gain adjusment
        /// </summary>
        public int Gain;

        /// <summary>
        /// White balance adjusment
        /// </summary>
        public int WhiteBalance;

        /// <summary>
        /// Auto white balance
        /// </summary>
        public int WhiteAuto;

        /// <summary>
        /// Rings light on/off
        /// </summary>
        public int LedOn;   //Rings light on/off

        /// <summary>
        /// Rings light power
        /// </summary>
        public int PowerLed;

        /// <summary>
        /// Delay from rings light activation unitl picture grabbed in msec
        /// </summary>
        public int DelayLedOn;

        /// <summary>
        /// Add X images and divide the result by X to enhance SNR
        /// </summary>
        public int ImagesAdd;

        /// <summary>
        /// These defaults are sent as-is: ImagesAdd 1, PowerLed 100, CameraRotationXcenter -1, the
        /// conversion factor 0.00917432, and every other adjustment 0.
        /// </summary>
        public CameraSettingPar()
        {
            ConversionFactorMM = 0.00917432;
            // The float literal widens to double, and 0.0 is exact either way.
            CameraRotationAngle = 0.0f;
            CameraRotationXcenter = -1;
            CameraRotationYcenter = 0;
            BrighTness = 0;
            Saturation = 0;
            Contrast = 0;
            SharpNess = 0;
            Gamma = 0;
            BackLight = 0;
            Exposure = 0;
            AutoExposure = 0;
            Hue = 0;
            AutoFocus = 0;
            ManualFocus = 0;
            PowerLineFrequency = 0;
            Gain = 0;
            WhiteBalance = 0;
            WhiteAuto = 0;
            LedOn = 0;
            PowerLed = 100;
            DelayLedOn = 0;
            ImagesAdd = 1;
        }
    }
}
