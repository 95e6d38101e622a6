/*
 * Type1 marker detection on the remote unit works through a request and reply exchange over the
 * shared DataClient.GetClient buffers, with command byte 5 in the first slot and a SET, GET or ACQ
 * subcommand in the second. SetPar packs a MarkerPar into the send buffer and ReadPar unpacks one
 * from the reply in the same field order, so the two must change together. Get sends an
 * acquisition request and parses the result into MarkerDataGet, and can also pull a camera image
 * that is kept in a static field. Every method reuses the same send buffer, DataPointer and
 * receive buffer, so one exchange has to finish before the next starts.
 */
using PxEthClientLib;
using DataClient = PxEthClientLib.DataClient;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace PxMarkerDetection
{
    /// <summary>
    /// A industry standard Type1 marker recognition
    /// / </summary>
    public static class Type1Marker
    {
        /// <summary>
        /// Holds the last image read by _Get; it is only replaced when an image was requested, so a
        /// failed or image-less call leaves the previous image here, or null before the first one.
        /// </summary>
        static ImageSource _ImageOut;

        /// <summary>
        /// Set parameters in the PixelMaster maschine
        /// </summary>
        /// <param name="Par"></param>
        /// <returns></returns>
        public static PxEthClient.PxEthClientResult SetPar(MarkerPar Par)
        {
            DataClient.GetClient.DataSend[0] = 5;     //Marker detection
            DataClient.GetClient.DataSend[1] = (byte)ClientCommandsParms.SET;     //Parameter setzen
            // The Set calls below append at DataPointer, so starting at 2 keeps the command and
            // subcommand bytes; afterwards DataPointer equals the number of bytes filled and is
            // used as the send length.
            DataClient.GetClient.DataPointer = 2;
            DataClient.GetClient.SetInt(Par.CameraRegionX);
            DataClient.GetClient.SetInt(Par.CameraRegionY);
            DataClient.GetClient.SetInt(Par.CameraRegionWidth);
            DataClient.GetClient.SetInt(Par.CameraRegionHeight);
            DataClient.GetClient.SetInt(Par.BorderLeft);
            DataClient.GetClient.SetInt(Par.BorderRight);
            DataClient.GetClient.SetInt(Par.BorderTop);
            DataClient.GetClient.SetInt(Par.BorderBottom);
            DataClient.GetClient.SetInt(Par.Diameter);
            // The same factor of 1000000 is used by GetIntD in ReadPar, so the two scales must
            // stay equal or the value read back will not match the value sent.
            DataClient.GetClient.SetIntD(Par.Accuracy, 1000000);
            DataClient.GetClient.SetByte(Par.BorderColorBlue);
            DataClient.GetClient.SetByte(Par.BorderColorGreen);
            DataClient.GetClient.SetByte(Par.BorderColorRed);
            DataClient.GetClient.SetByte(Par.Tolerance);
            DataClient.GetClient.SetByte(Par.PercentageDiameter);
            DataClient.GetClient.SetByte(Par.PixelNoise);
            DataClient.GetClient.SetByte(Par.PixelPressure);
            DataClient.GetClient.SetByte(Par.BlackValue);
            DataClient.GetClient.SetByte(Par.WhiteValue);
            if (!DataClient.GetClient.SendEth(DataClient.GetClient.DataSend, DataClient.GetClient.DataPointer))
                return PxEthClient.PxEthClientResult.SendError;
            int Result = DataClient.GetClient.ReadEth();
            if (Result == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;
            // The reply counts as valid only if it echoes command 5; any other command byte means
            // the answer belongs to a different request.
            if (DataClient.GetClient.DataReceived[(int)DataClient.GetClient.EthDataPosition.Command] != 5)
                return PxEthClient.PxEthClientResult.CommandError;
            return PxEthClient.PxEthClientResult.CommandOk;
        }

        /// <summary>
        /// Read the current marker recognition parameters in the PixelMaster
        /// </summary>
        /// <param name="Par"></param>
        /// <returns></returns>
        public static PxEthClient.PxEthClientResult ReadPar(out MarkerPar Par)
        {
            // Creating the default object first means that on a send, receive or command error the
            // caller still gets a MarkerPar holding constructor defaults, such as Tolerance 20 and
            // WhiteValue 200.
            Par = new MarkerPar();
            DataClient.GetClient.DataSend[0] = 5;     //Marker detection
            DataClient.GetClient.DataSend[1] = (byte)ClientCommandsParms.GET;     //Parameter lesen
            if (!DataClient.GetClient.SendEth(DataClient.GetClient.DataSend, 2))
                return PxEthClient.PxEthClientResult.SendError;
            int Result = DataClient.GetClient.ReadEth();
            if (Result == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;
            if (DataClient.GetClient.DataReceived[(int)DataClient.GetClient.EthDataPosition.Command] != 5)
                return PxEthClient.PxEthClientResult.CommandError;
            // Reply fields are parsed from offset 5 onward, and the order below must match the
            // order SetPar writes, for example Diameter before Accuracy, then the color bytes in
            // blue, green, red order.
            DataClient.GetClient.DataPointer = 5;
            Par.CameraRegionX = DataClient.GetClient.GetInt();
            Par.CameraRegionY = DataClient.GetClient.GetInt();
            Par.CameraRegionWidth = DataClient.GetClient.GetInt();
            Par.CameraRegionHeight = DataClient.GetClient.GetInt();
            Par.BorderLeft = DataClient.GetClient.GetInt();
            Par.BorderRight = DataClient.GetClient.GetInt();
            Par.BorderTop = DataClient.GetClient.GetInt();
            Par.BorderBottom = DataClient.GetClient.GetInt();
            Par.Diameter = DataClient.GetClient.GetInt();
            Par.Accuracy = DataClient.GetClient.GetIntD(1000000);
            Par.BorderColorBlue = DataClient.GetClient.GetByte();
            Par.BorderColorGreen = DataClient.GetClient.GetByte();
            Par.BorderColorRed = DataClient.GetClient.GetByte();
            Par.Tolerance = DataClient.GetClient.GetByte();
            Par.PercentageDiameter = DataClient.GetClient.GetByte();
            Par.PixelNoise = DataClient.GetClient.GetByte();
            Par.PixelPressure = DataClient.GetClient.GetByte();
            Par.BlackValue = DataClient.GetClient.GetByte();
            Par.WhiteValue = DataClient.GetClient.GetByte();
            return PxEthClient.PxEthClientResult.CommandOk;
        }

        /// <summary>
        /// Capture an output image for the marker recognition with current calibration parameter and settings
        /// </summary>        
        /// <returns></returns>
        public static PxEthClient.PxEthClientResult Get(out MarkerDataGet Data)
        {
            // Passing 0 asks for no image, so _ImageOut is left untouched.
            return _Get(out Data,0);
        }

        /// <summary>
        /// Capture an output image for the marker recognition with current calibration parameter and settings
        /// </summary>        
        /// <returns></returns>
        public static PxEthClient.PxEthClientResult Get(out MarkerDataGet Data, out ImageSource CameraImage, bool PrintData)
        {
            PxEthClient.PxEthClientResult _Result;
            if (PrintData)
                _Result = _Get(out Data, 2);
            else
                _Result = _Get(out Data, 1);
            // CameraImage comes from the static field rather than from this call's result, so
            // after an error it holds whatever image an earlier call stored.
            CameraImage = _ImageOut;
            return _Result;
        }

        /// <summary>
        /// _GetImage is sent as the third request byte: 0 for no image, 1 for an image, 2 when
        /// PrintData is set; both 1 and 2 make this method read an image after the numeric fields.
        /// </summary>
        static PxEthClient.PxEthClientResult _Get(out MarkerDataGet _Data, Int32 _GetImage)
        {
            _Data = new MarkerDataGet();
            DataClient.GetClient.DataSend[0] = 5;     //Marker detection
            DataClient.GetClient.DataSend[1] = (byte)ClientCommandsParms.ACQ;     //Type1 marker
            DataClient.GetClient.DataSend[2] = (byte)_GetImage;
            if (!DataClient.GetClient.SendEth(DataClient.GetClient.DataSend, 3))
                return PxEthClient.PxEthClientResult.SendError;
            int Result = DataClient.GetClient.ReadEth();
            if (Result == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;
            if (DataClient.GetClient.DataReceived[(int)DataClient.GetClient.EthDataPosition.Command] != 5)
                return PxEthClient.PxEthClientResult.CommandError;
            DataClient.GetClient.DataPointer = 5;
            // Any nonzero status byte counts as a successful acquisition; only 0 sets AcqOk to
            // false.
            byte NByte = DataClient.GetClient.GetByte();
            if (NByte == 0)
                _Data.AcqOk = false;
            else
                _Data.AcqOk = true;
            _Data.ScaleFactor = DataClient.GetClient.GetIntD(100000000);
            _Data.CenterXrefCameraCenter = DataClient.GetClient.GetInt();
            _Data.CenterYrefCameraCenter = DataClient.GetClient.GetInt();
            _Data.CenterXrefCameraOrigin = DataClient.GetClient.GetInt();
            _Data.CenterYrefCameraOrigin = DataClient.GetClient.GetInt();
            // The angle uses a scale of 10 while ScaleFactor uses 100000000, so each field must be
            // decoded with its own factor.
            _Data.Angle = DataClient.GetClient.GetIntD(10);
            _Data.Width = DataClient.GetClient.GetInt();
            _Data.Height = DataClient.GetClient.GetInt();
            _Data.BoundingPoints = new Point[4];
            // The image is read after all numeric fields, so it must stay last in the reply
            // layout.
            if (_GetImage > 0 )
                _ImageOut = DataClient.GetClient.GetImage();
            return PxEthClient.PxEthClientResult.CommandOk;
        }
    }
}
