/*
 * Drives a remote bar-code reader through the shared Ethernet client by exchanging fixed-layout
 * command frames. Each exchange writes command group 20 and a sub-command into the client's send
 * buffer, sends it, reads the reply and rejects any reply whose command byte is not 20. SetPar
 * packs the parameters in a fixed order, and ReadPar unpacks them in the same order. Get starts an
 * acquisition and can also return an image, which is kept in a static field. All methods share
 * GetClient's buffers and DataPointer, so each exchange must finish before the next one starts.
 */
using System.Net.Sockets;
using System.Windows;
using System.Windows.Media;
using PxEthClientLib.DataClient;
using static PxEthClientLib.PxEthClient;

namespace PxBarCodeReader
{
    /// <summary>
    /// Holds the reader parameters. The declared field order differs from the wire order: on the
    /// wire the color bytes go blue, green, red.
    /// </summary>
    public class BarCodeReaderPar
    {
        public int CameraRegionX;
        public int CameraRegionY;
        public int CameraRegionWidth;
        public int CameraRegionHeight;
        public int BorderLeft;
        public int BorderRight;
        public int BorderTop;
        public int BorderBottom;
        public byte BorderColorRed;
        public byte BorderColorGreen;
        public byte BorderColorBlue;
        public byte AutoRotate;

        /// <summary>
        /// The defaults are AutoRotate on and a white border color (255, 255, 255).
        /// CameraRegionWidth and BorderLeft start at -1 and are sent as that value unless the
        /// caller changes them.
        /// </summary>
        public BarCodeReaderPar()
        {
            AutoRotate = 1;
            BorderColorRed = 255;
            BorderColorGreen = 255;
            BorderColorBlue = 255;
            CameraRegionWidth = -1;
            BorderLeft = -1;
        }
    }

    /// <summary>
    /// Holds the outcome of one acquisition. When AcqOk is false, both strings are empty rather
    /// than null.
    /// </summary>
    public class
        BarCodeReaderDataGet
    {
        public bool AcqOk;
        public string BarCodeResult;
        public string BarCodeFormat;
    }


    public static class BarCodeReader
    {
        /// <summary>
        /// Holds the last image received. It changes only when _Get reads an image. If an exchange
        /// fails early, the image-returning Get hands back the image from an earlier call, or null
        /// if there was none.
        /// </summary>
        private static ImageSource _ImageOut;

        public static PxEthClientResult SetPar(BarCodeReaderPar Par)
        {
            GetClient.DataSend[0] = 20; // command group
            GetClient.DataSend[1] = (byte)PxEthClientLib.ClientCommandsParms.SET; // command
            // The payload starts after the two header bytes. The value DataPointer reaches after
            // the Set calls becomes the length passed to SendEth.
            GetClient.DataPointer = 2;
            GetClient.SetInt(Par.CameraRegionX);
            GetClient.SetInt(Par.CameraRegionY);
            GetClient.SetInt(Par.CameraRegionWidth);
            GetClient.SetInt(Par.CameraRegionHeight);
            GetClient.SetInt(Par.BorderLeft);
            GetClient.SetInt(Par.BorderRight);
            GetClient.SetInt(Par.BorderTop);
            GetClient.SetInt(Par.BorderBottom);
            // The colors go out blue first and red last. ReadPar depends on this same order.
            GetClient.SetByte(Par.BorderColorBlue);
            GetClient.SetByte(Par.BorderColorGreen);
            GetClient.SetByte(Par.BorderColorRed);
            GetClient.SetByte(Par.AutoRotate);
            // sending all data
            if (GetClient.SendEth(GetClient.DataSend, GetClient.DataPointer)==false) return PxEthClientResult.SendError;
            // reading response
            int Err = GetClient.ReadEth();
            // Only -1 from ReadEth counts as a receive failure.
            if (Err == -1)
            {
                return PxEthClientResult.ReceiveError;
            }
            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != 20)
            {
                // command error
                return PxEthClientResult.CommandError;
            }

            return PxEthClientResult.CommandOk;
        }

        public static PxEthClientResult ReadPar(out BarCodeReaderPar Par)
        {
            // Par is created before anything is sent, so on an error return the caller still gets
            // an object holding the constructor defaults.
            Par= new BarCodeReaderPar();
            GetClient.DataSend[0] = 20; // command group
            GetClient.DataSend[1] = (byte)PxEthClientLib.ClientCommandsParms.GET; // command
            // sending all data
            if (GetClient.SendEth(GetClient.DataSend, 2)==false) 
                return PxEthClientResult.SendError;
            // reading response
            int Err = GetClient.ReadEth();
            if (Err == -1)
            {
                return PxEthClientResult.ReceiveError;
            }
            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != 20)
            {
                // command error
                return PxEthClientResult.CommandError;
            }
            // extracting response
            GetClient.DataPointer = 5;
            Par.CameraRegionX = GetClient.GetInt();
            Par.CameraRegionY = GetClient.GetInt();
            Par.CameraRegionWidth = GetClient.GetInt();
            Par.CameraRegionHeight = GetClient.GetInt();
            Par.BorderLeft = GetClient.GetInt();
            Par.BorderRight = GetClient.GetInt();
            Par.BorderTop = GetClient.GetInt();
            Par.BorderBottom = GetClient.GetInt();
            Par.BorderColorBlue = GetClient.GetByte();
            Par.BorderColorGreen = GetClient.GetByte();
            Par.BorderColorRed = GetClient.GetByte();
            Par.AutoRotate= GetClient.GetByte();

            return PxEthClientResult.CommandOk;
        }

        public static PxEthClientResult Get(out BarCodeReaderDataGet Data)
        {
            // Mode 0 asks the reader not to send an image back.
            return _Get(out Data, 0);
        }

        public static PxEthClientResult Get(out BarCodeReaderDataGet  Data, out ImageSource CameraImage, bool PrintData)
        {
            PxEthClientResult X;
            // PrintData selects mode 2 and otherwise mode 1. Both values are above 0, so in both
            // cases _Get reads an image from the reply.
            if (PrintData) X = _Get(out Data, 2);
            else X = _Get(out Data, 1);
            CameraImage = _ImageOut;
            return X;
        }

        static private PxEthClientResult _Get(out BarCodeReaderDataGet _Data, int _GetImage)
        {
            _Data = new BarCodeReaderDataGet();
            GetClient.DataSend[0] = 20; // command group
            GetClient.DataSend[1] = (byte)PxEthClientLib.ClientCommandsParms.ACQ; // command
            // The third byte carries the image mode. Any value above 0 also makes this method read
            // an image after the bar-code fields.
            GetClient.DataSend[2] = (byte)_GetImage; // image format to  send back

            // sending all data
            if (GetClient.SendEth(GetClient.DataSend, 3)==false) return PxEthClientResult.SendError;
            // reading response
            int Err = GetClient.ReadEth();
            if (Err == -1)
            {
                return PxEthClientResult.ReceiveError;
            }
            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != 20)
            {
                // command error
                return PxEthClientResult.CommandError;
            }
            // analyses data received
            GetClient.DataPointer = 5;
            // The first payload byte is a status flag. 0 means nothing was decoded.
            byte Tmp = GetClient.GetByte();
            if (Tmp == 0)
            {
                _Data.AcqOk = false;
                _Data.BarCodeResult = "";
                _Data.BarCodeFormat = "";
            }
            else
            {
                // On success, two strings follow the status byte, format first and then result.
                // They must be read in that order to keep DataPointer aligned for the image that
                // may follow.
                _Data.AcqOk = true;
                _Data.BarCodeFormat = GetClient.GetString();
                _Data.BarCodeResult = GetClient.GetString();
            }

            // extracting image
            if (_GetImage > 0) _ImageOut = GetClient.GetImage();

            return PxEthClientResult.CommandOk;
        }
    }
}
