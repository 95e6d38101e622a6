using System.Windows.Media;

using PxEthClientLib;
using PxEthClientLib.DataClient;

namespace PxMarkerDetection
{
    /// <summary>
    /// Static wrapper for the template match commands, which use command byte 4. It shares the
    /// GetClient buffers the same way as the other marker classes.
    /// </summary>
    public static class FindMatchMarker
    {
        /// <summary>
        /// This holds the image from the last image-returning call of this class. It keeps its
        /// value after failed calls.
        /// </summary>
        private static ImageSource _ImageOut;

        /// <summary>
        /// SetPar: set in camera visor the parameter for Find Match Marker.
        /// </summary>
        /// <param name="Par">FindMatchPar structure.</param>
        /// <returns>PxEthClient.PxEthClientResult.SendError, PxEthClient.PxEthClientResult.ReceiveError, PxEthClient.PxEthClientResult.CommandError, or PxEthClient.PxEthClientResult.CommandOk.</returns>
        public static PxEthClient.PxEthClientResult SetPar(FindMatchPar Par)
        {
            GetClient.DataSend[0] = 4;
            GetClient.DataSend[1] = (byte)ClientCommandsParms.SET;

            GetClient.DataPointer = 2;
            GetClient.SetInt(Par.CameraRegionX);
            GetClient.SetInt(Par.CameraRegionY);
            GetClient.SetInt(Par.CameraRegionWidth);
            GetClient.SetInt(Par.CameraRegionHeight);
            GetClient.SetInt(Par.ScoreOk);
            // StepAngle is sent in tenths of a degree, so 0.5 goes out as 5.
            GetClient.SetIntD(Par.StepAngle, 10);
            GetClient.SetInt(Par.ValLaplacianFilter);
            GetClient.SetInt(Par.DetectAngleValue);
            GetClient.SetByte(Par.MultiObjectsDistanceTolerance);
            GetClient.SetByte(Par.TypeSearch);
            // The model image path is written last. Its length is variable, so it must stay the
            // final field.
            GetClient.SetString(Par.ModelImage);

            if (!(GetClient.SendEth(GetClient.DataSend, GetClient.DataPointer)))
                return PxEthClient.PxEthClientResult.SendError;

            if (GetClient.ReadEth() == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;

            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != 4)
                return PxEthClient.PxEthClientResult.CommandError;

            return PxEthClient.PxEthClientResult.CommandOk;
        }

        /// <summary>
        /// Readpar: read from camera visor is Find Match Marker parameters.
        /// </summary>
        /// <param name="Par">FindMatchPar structure.</param>
        /// <returns>PxEthClient.PxEthClientResult.SendError, PxEthClient.PxEthClientResult.ReceiveError, PxEthClient.PxEthClientResult.CommandError, or PxEthClient.PxEthClientResult.CommandOk.</returns>
        public static PxEthClient.PxEthClientResult ReadPar(out FindMatchPar Par)
        {
            Par = new FindMatchPar();

            GetClient.DataSend[0] = 4;
            GetClient.DataSend[1] = (byte)ClientCommandsParms.GET;
            if (!(GetClient.SendEth(GetClient.DataSend, 2)))
                return PxEthClient.PxEthClientResult.SendError;

            if (GetClient.ReadEth() == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;

            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != 4)
                return PxEthClient.PxEthClientResult.CommandError;

            GetClient.DataPointer = 5;
            Par.CameraRegionX = GetClient.GetInt();
            Par.CameraRegionY = GetClient.GetInt();
            Par.CameraRegionWidth = GetClient.GetInt();
            Par.CameraRegionHeight = GetClient.GetInt();
            Par.ScoreOk = GetClient.GetInt();
            Par.StepAngle = GetClient.GetIntD(10);
            Par.ValLaplacianFilter = GetClient.GetInt();
            Par.DetectAngleValue = GetClient.GetInt();
            Par.MultiObjectsDistanceTolerance = GetClient.GetByte();
            Par.TypeSearch = GetClient.GetByte();
            // The string is the last field, which matches its position in SetPar.
            Par.ModelImage = GetClient.GetString();

            return PxEthClient.PxEthClientResult.CommandOk;
        }

        /// <summary>
        /// GetArray: read from camera an array of item found: number of items found, ScaleFactor, array of Find match data.
        /// </summary>
        /// <param name="Data">Output array of MarkerDataGet.</param>
        /// <returns>PxEthClient.PxEthClientResult.SendError, PxEthClient.PxEthClientResult.ReceiveError,  PxEthClient.PxEthClientResult.CommandError, or PxEthClient.PxEthClientResult.CommandOk.</returns>
        public static PxEthClient.PxEthClientResult GetArray(out MarkerDataGet[] Data)
        {
            // Mode 0 returns data only, with no image.
            return _GetArray(out Data, 0);
        }

        /// <summary>
        /// GetArray: read from camera an array of item found: number of items found, ScaleFactor, array of Find match data.
        /// </summary>
        /// <param name="Data">Output array of MarkerDataGet.</param>
        /// <param name="CameraImage">Returned image.</param>
        /// <param name="PrintData">If true, it will print the bounding box in the returned image for any item found by the camera.</param>
        /// <returns>PxEthClient.PxEthClientResult.SendError, PxEthClient.PxEthClientResult.ReceiveError, PxEthClient.PxEthClientResult.CommandError, or PxEthClient.PxEthClientResult.CommandOk.</returns>
        public static PxEthClient.PxEthClientResult GetArray(out MarkerDataGet[] Data, out ImageSource CameraImage, bool PrintData)
        {
            PxEthClient.PxEthClientResult Res;

            if (PrintData)
                Res = _GetArray(out Data, 2);
            else
                Res = _GetArray(out Data, 1);

            // This may be an image from an earlier call when Res is an error.
            CameraImage = _ImageOut;
            return Res;
        }

        /// <summary>
        /// Get: read from camera the best match.
        /// </summary>
        /// <param name="Data">Output MarkerDataGet structure.</param>
        /// <returns>PxEthClient.PxEthClientResult.SendError, PxEthClient.PxEthClientResult.ReceiveError, PxEthClient.PxEthClientResult.CommandError, or PxEthClient.PxEthClientResult.CommandOk.</returns>
        public static PxEthClient.PxEthClientResult Get(out MarkerDataGet Data)
        {
            return _Get(out Data, 0);
        }

        /// <summary>
        /// Get: read from camera to first best match.
        /// </summary>
        /// <param name="Data">Output MarkerDataGet structure.</param>
        /// <param name="CameraImage">Returned image.</param>
        /// <param name="PrintData">If true, it will print the bounding box in the returned image for the first item found by the camera.</param>
        /// <returns>PxEthClient.PxEthClientResult.SendError, PxEthClient.PxEthClientResult.ReceiveError, PxEthClient.PxEthClientResult.CommandError, or PxEthClient.PxEthClientResult.CommandOk.</returns>
        public static PxEthClient.PxEthClientResult Get(out MarkerDataGet Data, out ImageSource CameraImage, bool PrintData)
        {
            PxEthClient.PxEthClientResult Res;

            if (PrintData)
                Res = _Get(out Data, 2);
            else
                Res = _Get(out Data, 1);

            CameraImage = _ImageOut;
            return Res;
        }

        /// <summary>
        /// Operation 3 returns every item found. ScaleFactor, Width and Height are shared by all
        /// items and copied into each one.
        /// </summary>
        private static PxEthClient.PxEthClientResult _GetArray(out MarkerDataGet[] _Data, int _GetImage)
        {
            int Items, Width, Height;
            double ScaleFactor;
            // Data stays null when the command fails or when no items are found, so callers must
            // check for null.
            _Data = null;

            GetClient.DataSend[0] = 4;
            GetClient.DataSend[1] = 3;
            GetClient.DataSend[2] = (byte)_GetImage;
            if (!(GetClient.SendEth(GetClient.DataSend, 3))) return PxEthClient.PxEthClientResult.SendError;

            if (GetClient.ReadEth() == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;

            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != 4)
                return PxEthClient.PxEthClientResult.CommandError;

            GetClient.DataPointer = 5;
            Items = GetClient.GetInt();
            ScaleFactor = GetClient.GetIntD(100000000);
            Width = GetClient.GetInt();
            Height = GetClient.GetInt();

            // This is a rough sanity check on the item count against the bytes left in the buffer.
            // It rejects counts that could not fit.
            if (Items > (GetClient.DataReceived.Length - GetClient.DataPointer) / 5)
                return PxEthClient.PxEthClientResult.CommandError;

            if (Items > 0)
                _Data = new MarkerDataGet[Items];
            for (int i = 0; i < Items; i++)
            {
                _Data[i] = new MarkerDataGet();
                _Data[i].ScaleFactor = ScaleFactor;
                // Each item has four ints and an angle, read in this order.
                _Data[i].CenterXrefCameraCenter = GetClient.GetInt();
                _Data[i].CenterYrefCameraCenter = GetClient.GetInt();
                _Data[i].CenterXrefCameraOrigin = GetClient.GetInt();
                _Data[i].CenterYrefCameraOrigin = GetClient.GetInt();
                // Angle is in tenths of a degree, so 1800 becomes 180.0.
                _Data[i].Angle = GetClient.GetIntD(10);
                _Data[i].Width = Width;
                _Data[i].Height = Height;
                _Data[i].BoundingPoints = new System.Windows.Point[4];
            }

            // The image follows every item record, so it is read after the loop.
            if (_GetImage > 0)
                _ImageOut = GetClient.GetImage();

            return PxEthClient.PxEthClientResult.CommandOk;
        }

        /// <summary>
        /// Operation 2 returns only the best match, in the same layout as the circle and hole
        /// results.
        /// </summary>
        private static PxEthClient.PxEthClientResult _Get(out MarkerDataGet _Data, int _GetImage)
        {
            _Data = new MarkerDataGet();

            GetClient.DataSend[0] = 4;
            GetClient.DataSend[1] = (byte)ClientCommandsParms.ACQ;
            GetClient.DataSend[2] = (byte)_GetImage;
            if (!(GetClient.SendEth(GetClient.DataSend, 3)))
                return PxEthClient.PxEthClientResult.SendError;

            if (GetClient.ReadEth() == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;

            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != 4)
                return PxEthClient.PxEthClientResult.CommandError;

            GetClient.DataPointer = 5;
            byte b = GetClient.GetByte();
            if (b == 0)
                _Data.AcqOk = false;
            else
                _Data.AcqOk = true;
            _Data.ScaleFactor = GetClient.GetIntD(100000000);
            _Data.CenterXrefCameraCenter = GetClient.GetInt();
            _Data.CenterYrefCameraCenter = GetClient.GetInt();
            _Data.CenterXrefCameraOrigin = GetClient.GetInt();
            _Data.CenterYrefCameraOrigin = GetClient.GetInt();
            _Data.Angle = GetClient.GetIntD(10);
            _Data.Width = GetClient.GetInt();
            _Data.Height = GetClient.GetInt();
            _Data.BoundingPoints = new System.Windows.Point[4];

            if (_GetImage > 0)
                _ImageOut = GetClient.GetImage();

            return PxEthClient.PxEthClientResult.CommandOk;
        }


    }
}
