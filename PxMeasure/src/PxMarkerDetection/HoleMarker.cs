/*
 * Configures a camera's hole marker detection and reads its results over the shared GetClient
 * link, tagging every request and checking every reply with class byte 3. SetPar packs a HolePar
 * after the class and SET bytes. ReadPar issues GET and unpacks the reply from offset 5 in the
 * same field order, and the Get overloads issue ACQ through _Get. Replies are parsed in sequence
 * through GetClient's shared cursor, so one request must complete before another reuses the
 * buffers. The image overloads return the image _Get stores in this class's own static _ImageOut.
 */
using System.Windows.Media;

using PxEthClientLib;
using PxEthClientLib.DataClient;

namespace PxMarkerDetection
{
    public static class HoleMarker
    {
        /// <summary>
        /// The last image read by an image-mode _Get of this class. It is overwritten only just
        /// before a CommandOk return and is never cleared.
        /// </summary>
        private static ImageSource _ImageOut;

        /// <summary>
        /// SetPar: set in camera visor the parameter for Hole Marker.
        /// </summary>
        /// <param name="Par">Parameter structure, see HolePar.</param>
        /// <returns>PxEthClient.PxEthClientResult.SendError, PxEthClient.PxEthClientResult.ReceiveError, PxEthClient.PxEthClientResult.CommandError, or PxEthClient.PxEthClientResult.CommandOk.</returns>
        public static PxEthClient.PxEthClientResult SetPar(HolePar Par)
        {
            // Class byte 3 marks hole marker requests, and every reply must carry 3 at its command
            // position as well.
            GetClient.DataSend[0] = 3;
            GetClient.DataSend[1] = (byte)ClientCommandsParms.SET;

            // Writing starts after the two header bytes. After the last Set call, DataPointer is
            // the full request length that SendEth sends.
            GetClient.DataPointer = 2;
            GetClient.SetInt(Par.CameraRegionX);
            GetClient.SetInt(Par.CameraRegionY);
            GetClient.SetInt(Par.CameraRegionWidth);
            GetClient.SetInt(Par.CameraRegionHeight);
            GetClient.SetInt(Par.BorderLeft);
            GetClient.SetInt(Par.BorderRight);
            GetClient.SetInt(Par.BorderTop);
            GetClient.SetInt(Par.BorderBottom);
            GetClient.SetInt(Par.HoleDiameter);
            // Colours go out blue, green, red, which is the reverse of HolePar's field order.
            // ReadPar reads them back in this same order.
            GetClient.SetByte(Par.BorderColorBlue);
            GetClient.SetByte(Par.BorderColorGreen);
            GetClient.SetByte(Par.BorderColorRed);
            GetClient.SetByte(Par.Tolerance);
          
            if (!(GetClient.SendEth(GetClient.DataSend, GetClient.DataPointer)))
                return PxEthClient.PxEthClientResult.SendError;

            if (GetClient.ReadEth() == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;

            // A reply carrying any other class byte, for example 6, gives CommandError.
            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != 3)
                return PxEthClient.PxEthClientResult.CommandError;

            return PxEthClient.PxEthClientResult.CommandOk;
        }

        /// <summary>
        /// ReadPar: read from camera visor is Marker Hole parameters.
        /// </summary>
        /// <param name="Par">Parameter structure, see HolePar.</param>
        /// <returns>PxEthClient.PxEthClientResult.SendError, PxEthClient.PxEthClientResult.ReceiveError, PxEthClient.PxEthClientResult.CommandError, or PxEthClient.PxEthClientResult.CommandOk.</returns>
        public static PxEthClient.PxEthClientResult ReadPar(out HolePar Par)
        {
            // Allocated before I/O so Par is always assigned. On error it keeps HolePar's
            // defaults: Tolerance 20, all colours 255, and CameraRegionWidth and BorderLeft -1.
            Par = new HolePar();

            GetClient.DataSend[0] = 3;
            GetClient.DataSend[1] = (byte)ClientCommandsParms.GET;
            if (!(GetClient.SendEth(GetClient.DataSend, 2)))
                return PxEthClient.PxEthClientResult.SendError;

            if (GetClient.ReadEth() == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;

            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != 3)
                return PxEthClient.PxEthClientResult.CommandError;

            // Fields start at offset 5 and must be read in exactly SetPar's order and widths,
            // since each Get call advances the shared cursor.
            GetClient.DataPointer = 5;
            Par.CameraRegionX = GetClient.GetInt();
            Par.CameraRegionY = GetClient.GetInt();
            Par.CameraRegionWidth = GetClient.GetInt();
            Par.CameraRegionHeight = GetClient.GetInt();
            Par.BorderLeft = GetClient.GetInt();
            Par.BorderRight = GetClient.GetInt();
            Par.BorderTop = GetClient.GetInt();
            Par.BorderBottom = GetClient.GetInt();
            Par.HoleDiameter = GetClient.GetInt();
            Par.BorderColorBlue = GetClient.GetByte();
            Par.BorderColorGreen = GetClient.GetByte();
            Par.BorderColorRed = GetClient.GetByte();
            Par.Tolerance = GetClient.GetByte();

            return PxEthClient.PxEthClientResult.CommandOk;
        }

        /// <summary>
        /// Get: read from camera visor Marker Hole data.
        /// </summary>
        /// <param name="Data">Data structure, see MarkerDataGet.</param>
        /// <returns>PxEthClient.PxEthClientResult.SendError, PxEthClient.PxEthClientResult.ReceiveError, PxEthClient.PxEthClientResult.CommandError, or PxEthClient.PxEthClientResult.CommandOk.</returns>
        public static PxEthClient.PxEthClientResult Get(out MarkerDataGet Data)
        {
            // Mode 0 requests data only and leaves _ImageOut unchanged.
            return _Get(out Data, 0);
        }

        /// <summary>
        /// Get: read from camera visor Marker Hole data and image.
        /// </summary>
        /// <param name="Data">Data structure, see MarkerDataGet.</param>
        /// <param name="CameraImage">Returned ImageSource structure.</param>
        /// <param name="PrintData">If true, it will print the bounding box in the returned image.</param>
        /// <returns>PxEthClient.PxEthClientResult.SendError, PxEthClient.PxEthClientResult.ReceiveError, PxEthClient.PxEthClientResult.CommandError, or PxEthClient.PxEthClientResult.CommandOk.</returns>
        public static PxEthClient.PxEthClientResult Get(out MarkerDataGet Data, out ImageSource CameraImage, bool PrintData)
        {
            PxEthClient.PxEthClientResult Res;

            // PrintData true sends mode 2 and false sends mode 1; both make _Get read the image.
            if (PrintData)
                Res = _Get(out Data, 2);
            else
                Res = _Get(out Data, 1);

            // On an error return _ImageOut was not replaced, so CameraImage may be an older image
            // or null; check Res first.
            CameraImage = _ImageOut;
            return Res;
        }

        private static PxEthClient.PxEthClientResult _Get(out MarkerDataGet _Data, int _GetImage)
        {
            // Allocated first so Data is assigned on every path. On errors its fields stay at
            // their defaults, such as AcqOk false.
            _Data = new MarkerDataGet();

            GetClient.DataSend[0] = 3;
            GetClient.DataSend[1] = (byte)ClientCommandsParms.ACQ;
            // The mode byte makes the ACQ request three bytes long.
            GetClient.DataSend[2] = (byte)_GetImage;
            if (!(GetClient.SendEth(GetClient.DataSend, 3)))
                return PxEthClient.PxEthClientResult.SendError;

            if (GetClient.ReadEth() == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;

            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != 3)
                return PxEthClient.PxEthClientResult.CommandError;

            GetClient.DataPointer = 5;
            // Any nonzero status byte means success, so 1 and 255 both give AcqOk true.
            byte b = GetClient.GetByte();
            if (b == 0)
                _Data.AcqOk = false;
            else
                _Data.AcqOk = true;
            // ScaleFactor and Angle use different GetIntD factors, 100000000 and 10, and each must
            // match the camera's encoding of that field.
            _Data.ScaleFactor = GetClient.GetIntD(100000000);
            _Data.CenterXrefCameraCenter = GetClient.GetInt();
            _Data.CenterYrefCameraCenter = GetClient.GetInt();
            _Data.CenterXrefCameraOrigin = GetClient.GetInt();
            _Data.CenterYrefCameraOrigin = GetClient.GetInt();
            _Data.Angle = GetClient.GetIntD(10);
            _Data.Width = GetClient.GetInt();
            _Data.Height = GetClient.GetInt();
            // Allocated as four default points and not filled by this method.
            _Data.BoundingPoints = new System.Windows.Point[4];

            // The image follows the fixed fields in the reply, so it can only be read once the
            // cursor has passed them.
            if (_GetImage > 0)
                _ImageOut = GetClient.GetImage();

            return PxEthClient.PxEthClientResult.CommandOk;
        }
    }
}
