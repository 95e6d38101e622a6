using PxEthClientLib;
using DataClient = PxEthClientLib.DataClient;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace PxMarkerDetection
{
    /// <summary>
    /// A industry standard square marker recognition
    /// / </summary>
    public static class SquareMarker
    {
        /// <summary>
        /// Shared by every Get call in this class; it is only overwritten when an image was
        /// requested, so it can still hold the image from an earlier call.
        /// </summary>
        static ImageSource _ImageOut;

        /// <summary>
        /// Set parameters in the PixelMaster maschine
        /// </summary>
        /// <param name="Par"></param>
        /// <returns></returns>
        public static PxEthClient.PxEthClientResult SetPar(SquarePar Par)
        {
            // Byte 0 selects the square marker function group and byte 1 the sub-command; the
            // reply must echo the group value 2 at offset 4.
            DataClient.GetClient.DataSend[0] = 2;     //Marker detection
            DataClient.GetClient.DataSend[1] = (byte)ClientCommandsParms.SET;     //Parameter setzen
            // Parameters are written from offset 2 onward, so the two header bytes stay intact;
            // DataPointer then ends at the total length to send.
            DataClient.GetClient.DataPointer = 2;
            // The field order here is the wire layout and must match ReadPar exactly, or every
            // later field is read shifted.
            DataClient.GetClient.SetInt(Par.CameraRegionX);
            DataClient.GetClient.SetInt(Par.CameraRegionY);
            DataClient.GetClient.SetInt(Par.CameraRegionWidth);
            DataClient.GetClient.SetInt(Par.CameraRegionHeight);
            DataClient.GetClient.SetInt(Par.BorderLeft);
            DataClient.GetClient.SetInt(Par.BorderRight);
            DataClient.GetClient.SetInt(Par.BorderTop);
            DataClient.GetClient.SetInt(Par.BorderBottom);
            DataClient.GetClient.SetInt(Par.SquareWidth);
            DataClient.GetClient.SetInt(Par.SquareHeight);
            // Accuracy travels as an integer scaled by 1000000, so 0.25 is sent as 250000 and
            // precision finer than six decimals is lost.
            DataClient.GetClient.SetIntD(Par.Accuracy, 1000000);
            // The color bytes go out blue, green, red, which is the reverse of the field
            // declaration order.
            DataClient.GetClient.SetByte(Par.BorderColorBlue);
            DataClient.GetClient.SetByte(Par.BorderColorGreen);
            DataClient.GetClient.SetByte(Par.BorderColorRed);
            DataClient.GetClient.SetByte(Par.Tolerance);
            DataClient.GetClient.SetByte(Par.BoundingBox);
            // SendEth is given DataPointer as the length, so only the bytes written above are
            // sent.
            if (!DataClient.GetClient.SendEth(DataClient.GetClient.DataSend, DataClient.GetClient.DataPointer))
                return PxEthClient.PxEthClientResult.SendError;
            // ReadEth signals failure with -1; other values are not checked further here.
            int Result = DataClient.GetClient.ReadEth();
            if (Result == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;
            // Offset 4 of the reply holds the echoed function group; any other value means the
            // machine did not accept this command.
            if (DataClient.GetClient.DataReceived[(int)DataClient.GetClient.EthDataPosition.Command] != 2)
                return PxEthClient.PxEthClientResult.CommandError;
            return PxEthClient.PxEthClientResult.CommandOk;
        }

        /// <summary>
        /// Read the current marker recognition parameters in the PixelMaster
        /// </summary>
        /// <param name="Par"></param>
        /// <returns></returns>
        public static PxEthClient.PxEthClientResult ReadPar(out SquarePar Par)
        {
            // Par is created before any I/O so the out value is never null, even when an error
            // result is returned; it then holds only constructor defaults.
            Par = new SquarePar();
            DataClient.GetClient.DataSend[0] = 2;     //Marker detection
            DataClient.GetClient.DataSend[1] = (byte)ClientCommandsParms.GET;     //Parameter lesen
            // A read request is just the two header bytes.
            if (!DataClient.GetClient.SendEth(DataClient.GetClient.DataSend, 2))
                return PxEthClient.PxEthClientResult.SendError;
            int Result = DataClient.GetClient.ReadEth();
            if (Result == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;
            if (DataClient.GetClient.DataReceived[(int)DataClient.GetClient.EthDataPosition.Command] != 2)
                return PxEthClient.PxEthClientResult.CommandError;
            // Reply data starts at offset 5, after the echoed group byte at offset 4.
            DataClient.GetClient.DataPointer = 5;
            Par.CameraRegionX = DataClient.GetClient.GetInt();
            Par.CameraRegionY = DataClient.GetClient.GetInt();
            Par.CameraRegionWidth = DataClient.GetClient.GetInt();
            Par.CameraRegionHeight = DataClient.GetClient.GetInt();
            Par.BorderLeft = DataClient.GetClient.GetInt();
            Par.BorderRight = DataClient.GetClient.GetInt();
            Par.BorderTop = DataClient.GetClient.GetInt();
            Par.BorderBottom = DataClient.GetClient.GetInt();
            Par.SquareWidth = DataClient.GetClient.GetInt();
            Par.SquareHeight = DataClient.GetClient.GetInt();
            // Same scale as SetPar: a received 250000 becomes 0.25.
            Par.Accuracy = DataClient.GetClient.GetIntD(1000000);
            Par.BorderColorBlue = DataClient.GetClient.GetByte();
            Par.BorderColorGreen = DataClient.GetClient.GetByte();
            Par.BorderColorRed = DataClient.GetClient.GetByte();
            Par.Tolerance = DataClient.GetClient.GetByte();
            Par.BoundingBox = DataClient.GetClient.GetByte();
            return PxEthClient.PxEthClientResult.CommandOk;
        }

        /// <summary>
        /// Capture an output image for the marker recognition with current calibration parameter and settings
        /// </summary>        
        /// <returns></returns>
        public static PxEthClient.PxEthClientResult Get(out MarkerDataGet Data)
        {
            // Mode 0 asks for detection data only; _ImageOut is left untouched.
            return _Get(out Data, 0);
        }

        /// <summary>
        /// Capture an output image for the marker recognition with current calibration parameter and settings
        /// </summary>        
        /// <returns></returns>
        public static PxEthClient.PxEthClientResult Get(out MarkerDataGet Data, out ImageSource CameraImage, bool PrintData)
        {
            // Mode 2 when PrintData is set, otherwise mode 1; both request an image.
            PxEthClient.PxEthClientResult _Result;
            if (PrintData)
                _Result = _Get(out Data, 2);
            else
                _Result = _Get(out Data, 1);
            // Taken from the shared field after the call, so on a send, receive or command error
            // it returns whatever image an earlier call left behind, or null.
            CameraImage = _ImageOut;
            return _Result;
        }

        /// <summary>
        /// _GetImage is sent as one byte in header position 2; the reply layout is fixed up to the
        /// bounding points, followed by an image only when it is greater than zero.
        /// </summary>
        static PxEthClient.PxEthClientResult _Get(out MarkerDataGet _Data, Int32 _GetImage)
        {
            _Data = new MarkerDataGet();
            DataClient.GetClient.DataSend[0] = 2;     //Marker detection
            // Sub-command 2 requests a detection run rather than a parameter read or write.
            DataClient.GetClient.DataSend[1] = (byte)ClientCommandsParms.ACQ;     //Square marker
            DataClient.GetClient.DataSend[2] = (byte)_GetImage;
            if (!DataClient.GetClient.SendEth(DataClient.GetClient.DataSend, 3))
                return PxEthClient.PxEthClientResult.SendError;
            int Result = DataClient.GetClient.ReadEth();
            if (Result == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;
            if (DataClient.GetClient.DataReceived[(int)DataClient.GetClient.EthDataPosition.Command] != 2)
                return PxEthClient.PxEthClientResult.CommandError;
            DataClient.GetClient.DataPointer = 5;
            // Any non-zero byte counts as a successful acquisition.
            byte NByte = DataClient.GetClient.GetByte();
            if (NByte == 0)
                _Data.AcqOk = false;
            else
                _Data.AcqOk = true;
            // ScaleFactor uses a finer scale of 100000000, so a received 917432 becomes
            // 0.00917432.
            _Data.ScaleFactor = DataClient.GetClient.GetIntD(100000000);
            _Data.CenterXrefCameraCenter = DataClient.GetClient.GetInt();
            _Data.CenterYrefCameraCenter = DataClient.GetClient.GetInt();
            _Data.CenterXrefCameraOrigin = DataClient.GetClient.GetInt();
            _Data.CenterYrefCameraOrigin = DataClient.GetClient.GetInt();
            // The angle is sent in tenths, so a received 455 becomes 45.5.
            _Data.Angle = DataClient.GetClient.GetIntD(10);
            _Data.Width = DataClient.GetClient.GetInt();
            _Data.Height = DataClient.GetClient.GetInt();
            _Data.BoundingPoints = new Point[4];
            // Each corner is read as X then Y; Point takes doubles, so the ints widen without
            // loss.
            for (int N = 0; N < 4; N++)
                _Data.BoundingPoints[N] = new Point(DataClient.GetClient.GetInt(), DataClient.GetClient.GetInt());
            // The image follows the numeric fields, so it has to be read last.
            if (_GetImage > 0)
                _ImageOut = DataClient.GetClient.GetImage();
            return PxEthClient.PxEthClientResult.CommandOk;
        }
    }



    /// <summary>
    /// Square marker recognition parameters
    /// / </summary>
    public class SquarePar
    {
        /// <summary>
        /// X center of the camera region
        /// </summary>
        public int CameraRegionX;

        /// <summary>
        /// Y center of the camera region
        /// </summary>
        public int CameraRegionY;

        /// <summary>
        /// Width of the square search region in the camera image
        /// </summary>
        public int CameraRegionWidth;

        /// <summary>
        /// Height of the square search region in the camera image
        /// </summary>
        public int CameraRegionHeight;

        /// <summary>
        /// Offset from the left edge of the camera region square, will be ignored (to avoid light edges, if they exist, should not be captured
        /// </summary>
        public int BorderLeft;
        
        /// <summary>
        /// /Offset from the right edge of the camera region square, will be ignored (to avoid light edges, if they exist, should not be captured
        /// </summary>
        public int BorderRight;

        /// <summary>
        /// Offset from the top edge of the camera region square, will be ignored (to avoid light edges, if they exist, should not be captured
        /// </summary>
        public int BorderTop;

        /// <summary>
        /// Offset from the bottom edge of the camera region square, will be ignored (to avoid light edges, if they exist, should not be captured
        /// </summary>
        public int BorderBottom;

        /// <summary>
        /// Square width in milimeters /pixel (recognition value is the average from both together)
        /// </summary>
        public int SquareWidth;

        /// <summary>
        /// Square height in milimeters /pixel (recognition value is the average from both together)
        /// </summary>
        public int SquareHeight;

        /// <summary>
        /// Accurracy of recognition
        /// </summary>
        public double Accuracy;

        /// <summary>
        /// Red, Green, Blue color of the square
        /// </summary>
        public byte BorderColorRed;
        public byte BorderColorGreen;
        public byte BorderColorBlue;

        /// <summary>
        /// Tolerance of the color matching in the range camera region, used to avoid brightness differences
        /// </summary>
        public byte Tolerance;

        /// <summary>
        /// Create a rectangular bounding box
        /// </summary>
        public byte BoundingBox;


        /// <summary>
        /// A width of -1 and BorderLeft of -1 are sent unchanged as defaults; the other region and
        /// size fields stay 0.
        /// </summary>
        public SquarePar()
        {
            BoundingBox = 0;
            Tolerance = 20;
            BorderColorRed = 255;
            BorderColorGreen = 255;
            BorderColorBlue = 255;
            CameraRegionWidth = -1;
            BorderLeft = -1;
        }
    }
}
