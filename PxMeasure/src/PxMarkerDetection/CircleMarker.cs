/*
 * Configures a camera's circle marker detection and fetches its results over the GetClient link,
 * using class byte 6 in every request and expecting it back in every reply. Each public call fills
 * GetClient.DataSend with the class byte, a subcommand (SET, GET or ACQ) and any payload, then
 * sends it and waits for one reply. The call fails unless the reply's command byte is 6. Replies
 * are parsed in sequence from offset 5 through GetClient's shared cursor, so one request must
 * finish before another reuses those static buffers. The image overloads of Get pass a mode byte
 * to _Get and return the image that _Get stores in the static _ImageOut.
 */
using System;
using System.Windows.Media;
using PxEthClientLib;
using PxEthClientLib.DataClient;

namespace PxMarkerDetection
{
    public static class CircleMarker
    {
        /// <summary>
        /// Holds the image from the most recent _Get call made with a nonzero mode. It persists
        /// between calls and is only ever replaced, never cleared.
        /// </summary>
        private static ImageSource _ImageOut;

        /// <summary>
        /// SetPar: set in camera visor the parameter for Circle Marker.
        /// </summary>
        /// <param name="Par">Parameter structure, see MarkerPar.</param>
        /// <returns>PxEthClient.PxEthClientResult.SendError, PxEthClient.PxEthClientResult.ReceiveError,  PxEthClient.PxEthClientResult.CommandError, or PxEthClient.PxEthClientResult.CommandOk.</returns>
        public static PxEthClient.PxEthClientResult SetPar(MarkerPar Par)
        {
            // Byte 0 selects the circle marker class and byte 1 the subcommand. The reply must
            // carry 6 at its command position, or the call returns CommandError.
            GetClient.DataSend[0] = 6;
            GetClient.DataSend[1] = (byte)ClientCommandsParms.SET;

            // The payload starts after the two header bytes. Each Set call writes at DataPointer
            // and advances it, so after the last one DataPointer equals the total length handed to
            // SendEth.
            GetClient.DataPointer = 2;
            GetClient.SetInt(Par.CameraRegionX);
            GetClient.SetInt(Par.CameraRegionY);
            GetClient.SetInt(Par.CameraRegionWidth);
            GetClient.SetInt(Par.CameraRegionHeight);
            GetClient.SetInt(Par.BorderLeft);
            GetClient.SetInt(Par.BorderRight);
            GetClient.SetInt(Par.BorderTop);
            GetClient.SetInt(Par.BorderBottom);
            GetClient.SetInt(Par.Diameter);
            // The 1000000 factor must stay equal to the one ReadPar passes to GetIntD, so that
            // both directions use the same encoding for Accuracy.
            GetClient.SetIntD(Par.Accuracy, 1000000);
            // Colours go out as blue, green, red, not in RGB order, and ReadPar reads them back in
            // this same order.
            GetClient.SetByte(Par.BorderColorBlue);
            GetClient.SetByte(Par.BorderColorGreen);
            GetClient.SetByte(Par.BorderColorRed);
            GetClient.SetByte(Par.Tolerance);
            GetClient.SetByte(Par.PercentageDiameter);
            GetClient.SetByte(Par.PixelNoise);
            GetClient.SetByte(Par.PixelPressure);
            GetClient.SetByte(Par.BlackValue);
            GetClient.SetByte(Par.WhiteValue);

            // Each failure returns at once. A send failure never waits for a reply, and the
            // command byte is checked only after ReadEth returned something other than -1.
            if (!(GetClient.SendEth(GetClient.DataSend, GetClient.DataPointer)))
                return PxEthClient.PxEthClientResult.SendError;

            if (GetClient.ReadEth() == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;

            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != 6)
                return PxEthClient.PxEthClientResult.CommandError;

            return PxEthClient.PxEthClientResult.CommandOk;
        }

        /// <summary>
        /// ReadPar: read from camera visor is Marker Circle parameters.
        /// </summary>
        /// <param name="Par">Parameter structure, see MarkerPar.</param>
        /// <returns>PxEthClient.PxEthClientResult.SendError, PxEthClient.PxEthClientResult.ReceiveError, PxEthClient.PxEthClientResult.CommandError, or PxEthClient.PxEthClientResult.CommandOk.</returns>
        public static PxEthClient.PxEthClientResult ReadPar(out MarkerPar Par)
        {
            // Par is constructed before any I/O so the out parameter is assigned on every path. On
            // an error return it holds only a fresh MarkerPar.
            Par = new MarkerPar();

            GetClient.DataSend[0] = 6;
            GetClient.DataSend[1] = (byte)ClientCommandsParms.GET;
            // A GET request is just the two header bytes, hence the fixed length 2.
            if (!(GetClient.SendEth(GetClient.DataSend, 2)))
                return PxEthClient.PxEthClientResult.SendError;

            if (GetClient.ReadEth() == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;

            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != 6)
                return PxEthClient.PxEthClientResult.CommandError;

            // Reply fields begin at offset 5. Each read below advances the shared cursor, so their
            // order and widths must mirror SetPar's payload exactly.
            GetClient.DataPointer = 5;
            Par.CameraRegionX = GetClient.GetInt();
            Par.CameraRegionY = GetClient.GetInt();
            Par.CameraRegionWidth = GetClient.GetInt();
            Par.CameraRegionHeight = GetClient.GetInt();
            Par.BorderLeft = GetClient.GetInt();
            Par.BorderRight = GetClient.GetInt();
            Par.BorderTop = GetClient.GetInt();
            Par.BorderBottom = GetClient.GetInt();
            Par.Diameter = GetClient.GetInt();
            // Decoded with the same 1000000 factor that SetPar used to encode Accuracy.
            Par.Accuracy = GetClient.GetIntD(1000000);
            Par.BorderColorBlue = GetClient.GetByte();
            Par.BorderColorGreen = GetClient.GetByte();
            Par.BorderColorRed = GetClient.GetByte();
            Par.Tolerance = GetClient.GetByte();
            Par.PercentageDiameter = GetClient.GetByte();
            Par.PixelNoise = GetClient.GetByte();
            Par.PixelPressure = GetClient.GetByte();
            Par.BlackValue = GetClient.GetByte();
            Par.WhiteValue = GetClient.GetByte();

            return PxEthClient.PxEthClientResult.CommandOk;
        }

        /// <summary>
        /// Get: read from camera visor Marker Circle data.
        /// </summary>
        /// <param name="Data">Data structure. see MarkerDataGet.</param>
        /// <returns>PxEthClient.PxEthClientResult.SendError, PxEthClient.PxEthClientResult.ReceiveError,  PxEthClient.PxEthClientResult.CommandError, or PxEthClient.PxEthClientResult.CommandOk.</returns>
        public static PxEthClient.PxEthClientResult Get(out MarkerDataGet Data)
        {
            // Mode 0 asks for data only, so _ImageOut is left untouched.
            return _Get(out Data, 0);
        }

        /// <summary>
        /// Get: read from camera visor Marker Circle data and image.
        /// </summary>
        /// <param name="Data">MarkerDataGet structure .</param>
        /// <param name="CameraImage">ImageSource structure.</param>
        /// <param name="PrintData">If true, it will print the bounding box in the returned image.</param>
        /// <returns>PxEthClient.PxEthClientResult.SendError, PxEthClient.PxEthClientResult.ReceiveError,  PxEthClient.PxEthClientResult.CommandError, or PxEthClient.PxEthClientResult.CommandOk.</returns>
        public static PxEthClient.PxEthClientResult Get(out MarkerDataGet Data, out ImageSource CameraImage, bool PrintData)
        {
            PxEthClient.PxEthClientResult Res;

            // PrintData true selects mode 2 and false selects mode 1. Both modes make _Get read an
            // image after the data fields.
            if (PrintData)
                Res = _Get(out Data, 2);
            else
                Res = _Get(out Data, 1);

            // If _Get returned early with an error, _ImageOut was not replaced. CameraImage is
            // then the image from an earlier image call, or null if there was none, so check Res
            // before using it.
            CameraImage = _ImageOut;
            return Res;
        }

        /// <summary>
        /// _GetImage is sent as byte 2 of the ACQ request: 0 for data only, 1 or 2 for data plus
        /// image.
        /// </summary>
        private static PxEthClient.PxEthClientResult _Get(out MarkerDataGet _Data, int _GetImage)
        {
            // Data is allocated first so the out parameter is set even on error returns. In that
            // case its fields keep their defaults: AcqOk false, numbers 0 and BoundingPoints null.
            _Data = new MarkerDataGet();

            GetClient.DataSend[0] = 6;
            GetClient.DataSend[1] = (byte)ClientCommandsParms.ACQ;
            GetClient.DataSend[2] = (byte)_GetImage;
            // ACQ requests are three bytes long: class, subcommand and mode.
            if (!(GetClient.SendEth(GetClient.DataSend, 3)))
                return PxEthClient.PxEthClientResult.SendError;

            if (GetClient.ReadEth() == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;

            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != 6)
                return PxEthClient.PxEthClientResult.CommandError;

            GetClient.DataPointer = 5;
            // Any nonzero status byte counts as success, so 1 and 255 both give AcqOk true; only 0
            // gives false.
            byte b = GetClient.GetByte();
            if (b == 0)
                _Data.AcqOk = false;
            else
                _Data.AcqOk = true;
            // The factors passed to GetIntD differ per field, 100000000 here and 10 for Angle.
            // Each must match how the camera encodes that field.
            _Data.ScaleFactor = GetClient.GetIntD(100000000);
            _Data.CenterXrefCameraCenter = GetClient.GetInt();
            _Data.CenterYrefCameraCenter = GetClient.GetInt();
            _Data.CenterXrefCameraOrigin = GetClient.GetInt();
            _Data.CenterYrefCameraOrigin = GetClient.GetInt();
            _Data.Angle = GetClient.GetIntD(10);
            _Data.Width = GetClient.GetInt();
            _Data.Height = GetClient.GetInt();
            // A fresh four-element array of default (0,0) points, which this method does not fill.
            _Data.BoundingPoints = new System.Windows.Point[4];

            // The image is read only after all fixed fields, because it follows them in the reply
            // and the cursor must already be past them.
            if (_GetImage > 0)
                _ImageOut = GetClient.GetImage();

            return PxEthClient.PxEthClientResult.CommandOk;
        }

        private static void _DrawImage(MarkerDataGet _Data, int _GetImage)
        {
            _ImageOut = GetClient.GetImage();
            if (_GetImage == 1)
                return;

            var BitMapSource = _ImageOut as System.Windows.Media.Imaging.BitmapSource;
            DrawingVisual DrawVisual = new DrawingVisual();

            int x = _Data.CenterXrefCameraOrigin - (_Data.Width / 2);
            int y = _Data.CenterYrefCameraOrigin - (_Data.Height / 2);
            double r = _Data.Width / 2;
            System.Windows.Point P1 = new System.Windows.Point();
            System.Windows.Point P2 = new System.Windows.Point();
            System.Windows.Point P3 = new System.Windows.Point();
            System.Windows.Point P4 = new System.Windows.Point();
            System.Windows.Point Point_Center;

            if (_Data.Angle != Double.MinValue)
            {
                //P1 sinistra sx, P2 diretta dx. centrato sulla corretteria camera originale (prima di inserirla nell'immagine).     
                double angle = -(Math.PI * _Data.Angle / 180);
                x = (int)(_Data.CenterXrefCameraOrigin - (Math.Cos(angle) * r));
                y = (int)(_Data.CenterYrefCameraOrigin - (Math.Sin(angle) * r));
                P1 = new System.Windows.Point(x, y);
                x = (int)(_Data.CenterXrefCameraOrigin + (Math.Cos(angle) * r));
                y = (int)(_Data.CenterYrefCameraOrigin + (Math.Sin(angle) * r));
                P2 = new System.Windows.Point(x, y);
                //P3 sopra dx, P4 sotto sx. centrato sulla corretteria camera originale (prima di inserirla nell'immagine).     
                angle = -(Math.PI * (_Data.Angle - 90) / 180);
                x = (int)(_Data.CenterXrefCameraOrigin - (Math.Cos(angle) * r));
                y = (int)(_Data.CenterYrefCameraOrigin - (Math.Sin(angle) * r));
                P3 = new System.Windows.Point(x, y);
                x = (int)(_Data.CenterXrefCameraOrigin + (Math.Cos(angle) * r));
                y = (int)(_Data.CenterYrefCameraOrigin + (Math.Sin(angle) * r));
                P4 = new System.Windows.Point(x, y);
            }

            Point_Center = new System.Windows.Point(_Data.CenterXrefCameraOrigin, _Data.CenterYrefCameraOrigin);

            using (DrawingContext DrawCtx = DrawVisual.RenderOpen())
            {
                DrawCtx.DrawImage(BitMapSource, new System.Windows.Rect(0, 0, BitMapSource.PixelWidth, BitMapSource.PixelHeight));
                DrawCtx.DrawEllipse(null, new System.Windows.Media.Pen(System.Windows.Media.Brushes.Red, 3), Point_Center, r, r);
                if (_Data.Angle != Double.MinValue)
                {
                    DrawCtx.DrawLine((new System.Windows.Media.Pen(System.Windows.Media.Brushes.Yellow, 5)), P1, P2);
                    DrawCtx.DrawLine((new System.Windows.Media.Pen(System.Windows.Media.Brushes.Yellow, 5)), P3, P4);
                }
            }
            _ImageOut = Utiltiy.DrawInImage(BitMapSource, DrawVisual);
        }
    }
}
