/*
 * Sends caliper settings to the controller over the shared PxEthClientLib data client, reads them
 * back, and requests an acquisition that returns per-object results, optionally with the camera
 * image. Each request fills GetClient.DataSend with a command code, an operation byte and a
 * payload. It sends the request with SendEth, waits with ReadEth, and checks that the reply echoes
 * the same command code before decoding. SetPar and ReadPar use the same per-object field order,
 * so they must change together. Both Get overloads go through _Get, which leaves any image in the
 * static _ImageOut for the image overload to return.
 */
namespace PxMeasure
{
    public static class Calliper
    {
        /// <summary>
        /// Holds the last image read by _Get. It is replaced only when an image is requested and
        /// decoding reaches the image read. After an early error it still holds an older image, or
        /// null if none was ever read.
        /// </summary>
        private static System.Windows.Media.ImageSource _ImageOut;

        /// <summary>
        /// Set the Calliper parameters
        /// </summary>
        /// <param name="Par">Pass an array of object parameters with length equal to the number of object to configure</param>
        /// <returns></returns>
        public static PxEthClientLib.PxEthClient.PxEthClientResult SetPar(CalliperPar[] Par)
        {
            // A null or empty array sends nothing and reports NoObjectsConfigured, the same code
            // ReadPar and _Get return when the controller reports zero objects.
            if (Par == null) return PxEthClientLib.PxEthClient.PxEthClientResult.NoObjectsConfigured;
            if (Par.Length == 0) return PxEthClientLib.PxEthClient.PxEthClientResult.NoObjectsConfigured;
            PxEthClientLib.DataClient.GetClient.DataSend[0] = 10;       // Caliper
            PxEthClientLib.DataClient.GetClient.DataSend[1] = (byte)PxEthClientLib.ClientCommandsParms.SET;        // Write
            // The object count takes a single byte, so at most 255 objects fit; the cast keeps
            // only the low 8 bits of a larger length.
            PxEthClientLib.DataClient.GetClient.DataSend[2] = (byte)Par.Length;
            // Payload writes start after the three header bytes. SetInt and SetByte advance
            // DataPointer, so after the loop it holds the message length passed to SendEth.
            PxEthClientLib.DataClient.GetClient.DataPointer = 3;

            for (int i = 0; i < Par.Length; i++)
            {
                // Each object is five SetInt values followed by six SetByte values. For two
                // objects the message is the 3 header bytes, then 10 SetInt and 12 SetByte writes.
                // ReadPar must read them back in this order.
                PxEthClientLib.DataClient.GetClient.SetInt(Par[i].StartX);
                PxEthClientLib.DataClient.GetClient.SetInt(Par[i].StartY);
                PxEthClientLib.DataClient.GetClient.SetInt(Par[i].EndX);
                PxEthClientLib.DataClient.GetClient.SetInt(Par[i].EndY);
                PxEthClientLib.DataClient.GetClient.SetInt(Par[i].Width);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].Inside);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].PixelNoise);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].PixelPressureHigh);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].PixelPressureLow);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].Dark);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].GrayValue);
            }
            // The length passed is DataPointer, not the size of DataSend, so only the bytes
            // written for this request go out.
            if (!PxEthClientLib.DataClient.GetClient.SendEth(PxEthClientLib.DataClient.GetClient.DataSend,
                PxEthClientLib.DataClient.GetClient.DataPointer)) return PxEthClientLib.PxEthClient.PxEthClientResult.SendError;
            // ReadEth fills DataReceived; -1 is the only value treated as a failed read.
            int res = PxEthClientLib.DataClient.GetClient.ReadEth();
            if (res == -1) return PxEthClientLib.PxEthClient.PxEthClientResult.ReceiveError;
            // A reply whose command byte is not 10 is reported as CommandError, so a reply to
            // another tool's request is not taken as success.
            if (PxEthClientLib.DataClient.GetClient.DataReceived[(int)PxEthClientLib.DataClient.GetClient.EthDataPosition.Command] != 10) return PxEthClientLib.PxEthClient.PxEthClientResult.CommandError;
            return PxEthClientLib.PxEthClient.PxEthClientResult.CommandOk;
        }

        /// <summary>
        /// Read the Calliper parameters
        /// </summary>
        /// <param name="Par"></param>
        /// <returns></returns>
        public static PxEthClientLib.PxEthClient.PxEthClientResult ReadPar(out CalliperPar[] Par)
        {
            // Par stays null on every failure path and when the controller reports zero objects,
            // so test the result before using it.
            Par = null;
            PxEthClientLib.DataClient.GetClient.DataSend[0] = 10;       // Caliper
            PxEthClientLib.DataClient.GetClient.DataSend[1] = (byte)PxEthClientLib.ClientCommandsParms.GET;        // Read
            // A read request is only the two header bytes, with no count or payload.
            if (!PxEthClientLib.DataClient.GetClient.SendEth(PxEthClientLib.DataClient.GetClient.DataSend, 2)) return PxEthClientLib.PxEthClient.PxEthClientResult.SendError;
            int res = PxEthClientLib.DataClient.GetClient.ReadEth();
            if (res == -1) return PxEthClientLib.PxEthClient.PxEthClientResult.ReceiveError;
            if (PxEthClientLib.DataClient.GetClient.DataReceived[(int)PxEthClientLib.DataClient.GetClient.EthDataPosition.Command] != 10) return PxEthClientLib.PxEthClient.PxEthClientResult.CommandError;
            // Decoding starts at reply offset 5, where the object count byte sits; each following
            // Get call advances DataPointer past the field it reads.
            PxEthClientLib.DataClient.GetClient.DataPointer = 5;
            byte l=PxEthClientLib.DataClient.GetClient.GetByte();
            if (l == 0) return PxEthClientLib.PxEthClient.PxEthClientResult.NoObjectsConfigured;
            // One new CalliperPar per reported object; every field read below overwrites the
            // constructor defaults.
            Par = new CalliperPar[l];
            for (int j = 0; j < l; j++)
            {
                Par[j] = new CalliperPar();
                // Fields are read in the order SetPar writes them: five ints, then six bytes.
                Par[j].StartX = PxEthClientLib.DataClient.GetClient.GetInt();
                Par[j].StartY = PxEthClientLib.DataClient.GetClient.GetInt();
                Par[j].EndX = PxEthClientLib.DataClient.GetClient.GetInt();
                Par[j].EndY = PxEthClientLib.DataClient.GetClient.GetInt();
                Par[j].Width = PxEthClientLib.DataClient.GetClient.GetInt();
                Par[j].Inside = PxEthClientLib.DataClient.GetClient.GetByte();
                Par[j].PixelNoise = PxEthClientLib.DataClient.GetClient.GetByte();
                Par[j].PixelPressureHigh = PxEthClientLib.DataClient.GetClient.GetByte();
                Par[j].PixelPressureLow = PxEthClientLib.DataClient.GetClient.GetByte();
                Par[j].Dark = PxEthClientLib.DataClient.GetClient.GetByte();
                Par[j].GrayValue = PxEthClientLib.DataClient.GetClient.GetByte();
            }
            return PxEthClientLib.PxEthClient.PxEthClientResult.CommandOk;
        }

        /// <summary>
        /// Aquire and return calliper object data
        /// </summary>
        /// <param name="Data">Returns an array containing the object data</param>
        /// <param name="ScaleFactor">Returns the image scale factor</param>
        /// <returns></returns>
        public static PxEthClientLib.PxEthClient.PxEthClientResult Get(out CalliperDataGet[] Data, out double ScaleFactor)
        {
            // Mode 0 asks for data only, so _Get skips the image read and leaves _ImageOut as it
            // was.
            return _Get(out Data, out ScaleFactor, 0);
        }

        /// <summary>
        /// Aquire and return Calliper object data and camera image
        /// </summary>
        /// <param name="Data">Returns an array containing the object data</param>
        /// <param name="ScaleFactor">Returns the image scale factor</param>
        /// <param name="CameraImage">Returns the image acquired in the controller</param>
        /// <param name="PrintData">If true, objects are shown on the image</param>
        /// <returns></returns>
        public static PxEthClientLib.PxEthClient.PxEthClientResult Get(out CalliperDataGet[] Data, out double ScaleFactor, out System.Windows.Media.ImageSource CameraImage,
            bool PrintData)
        {
            PxEthClientLib.PxEthClient.PxEthClientResult res;
            // PrintData only changes the mode byte sent to the controller, 2 instead of 1; _Get
            // decodes the reply the same way for both.
            if (PrintData) res = _Get(out Data, out ScaleFactor, 2);
            else res= _Get(out Data, out ScaleFactor, 1);
            // Read from the shared field after _Get returns, whatever the result. On SendError,
            // ReceiveError or CommandError this is an earlier call's image, or null.
            CameraImage = _ImageOut;
            return res;
        }

        /// <summary>
        /// _GetImage is the mode byte: 0 for data only, 1 for data and image, 2 for data and image
        /// with objects printed. Any value above 0 makes _Get read an image after the object
        /// records.
        /// </summary>
        private static PxEthClientLib.PxEthClient.PxEthClientResult _Get(out CalliperDataGet[] _Data, out double _ScaleFactor, int _GetImage)
        {
            // Outputs are reset first, so every early return leaves Data null and ScaleFactor 0.
            _Data = null;
            _ScaleFactor = 0;
            PxEthClientLib.DataClient.GetClient.DataSend[0] = 10;       // Caliper
            PxEthClientLib.DataClient.GetClient.DataSend[1] = (byte)PxEthClientLib.ClientCommandsParms.ACQ;        // Get
            PxEthClientLib.DataClient.GetClient.DataSend[2] = (byte)_GetImage;
            if (!PxEthClientLib.DataClient.GetClient.SendEth(PxEthClientLib.DataClient.GetClient.DataSend, 3)) return PxEthClientLib.PxEthClient.PxEthClientResult.SendError;
            int res = PxEthClientLib.DataClient.GetClient.ReadEth();
            if (res == -1) return PxEthClientLib.PxEthClient.PxEthClientResult.ReceiveError;
            if (PxEthClientLib.DataClient.GetClient.DataReceived[(int)PxEthClientLib.DataClient.GetClient.EthDataPosition.Command] != 10) return PxEthClientLib.PxEthClient.PxEthClientResult.CommandError;
            PxEthClientLib.DataClient.GetClient.DataPointer = 5;
            byte l = PxEthClientLib.DataClient.GetClient.GetByte();
            // With no objects configured, the method returns before the scale factor; a requested
            // image is still read, so the next call does not take it for its reply.
            if (l == 0) { if (_GetImage > 0) _ImageOut = PxEthClientLib.DataClient.GetClient.GetImage(); return PxEthClientLib.PxEthClient.PxEthClientResult.NoObjectsConfigured; }
            _Data = new CalliperDataGet[l];
            // The scale factor lies between the count byte and the first object record, so it must
            // be read here, before the loop, for the records to line up.
            _ScaleFactor = PxEthClientLib.DataClient.GetClient.GetIntD(100000000);
            for (int j = 0; j < l; j++)
            {
                _Data[j] = new CalliperDataGet();
                // Each record opens with a status byte. Only 0 marks the object as failed; any
                // other value, for example 1 or 255, gives AcqOk true.
                byte x = PxEthClientLib.DataClient.GetClient.GetByte();
                if (x == 0) _Data[j].AcqOk = false;
                else _Data[j].AcqOk = true;
                // The measurement and the two intersection points follow as five ints. They are
                // read even when AcqOk is false, so check AcqOk before using them.
                _Data[j].Measure = PxEthClientLib.DataClient.GetClient.GetInt();
                _Data[j].BaseXintersectionPoint = PxEthClientLib.DataClient.GetClient.GetInt();
                _Data[j].BaseYintersectionPoint = PxEthClientLib.DataClient.GetClient.GetInt();
                _Data[j].OpeningXintersectionPoint = PxEthClientLib.DataClient.GetClient.GetInt();
                _Data[j].OpeningYintersectionPoint = PxEthClientLib.DataClient.GetClient.GetInt();
            }
            // The image follows all object records, so it can be read only after the loop has
            // consumed every record.
            if (_GetImage > 0) _ImageOut = PxEthClientLib.DataClient.GetClient.GetImage();
            return PxEthClientLib.PxEthClient.PxEthClientResult.CommandOk;
        }

        private static void _DrawImage(CalliperDataGet[] _Data, int _GetImage)
        {
            _ImageOut = PxEthClientLib.DataClient.GetClient.GetImage();
            if (_GetImage == 1) return;
            System.Windows.Media.Imaging.BitmapSource _bmp = _ImageOut as System.Windows.Media.Imaging.BitmapSource;
            System.Windows.Media.DrawingVisual drawingVisual = new System.Windows.Media.DrawingVisual();
            using (System.Windows.Media.DrawingContext dc = drawingVisual.RenderOpen())
            {
                dc.DrawImage(_bmp, new System.Windows.Rect(0, 0, _bmp.PixelWidth, _bmp.PixelHeight));
                for (int i = 0; i < _Data.Length; i++)
                {
                    if (_Data[i].AcqOk)
                    {
                        System.Windows.Media.FormattedText formattedText = new System.Windows.Media.FormattedText((i + 1).ToString(),
                            System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                            System.Windows.FlowDirection.LeftToRight, new System.Windows.Media.Typeface("Verdana"), 48, System.Windows.Media.Brushes.Blue);
                        System.Windows.Point pt = new System.Windows.Point(_Data[i].BaseXintersectionPoint,_Data[i].BaseYintersectionPoint);
                        dc.DrawText(formattedText, pt);
                        dc.DrawEllipse(System.Windows.Media.Brushes.Red, new System.Windows.Media.Pen(System.Windows.Media.Brushes.Red, 1.0), pt, 10, 10);

                        pt = new System.Windows.Point(_Data[i].OpeningXintersectionPoint, _Data[i].OpeningYintersectionPoint);
                        dc.DrawEllipse(System.Windows.Media.Brushes.Red, new System.Windows.Media.Pen(System.Windows.Media.Brushes.Red, 1.0), pt, 10, 10);
                        dc.DrawText(formattedText, pt);
                    }
                }
            }
            _ImageOut = PxEthClientLib.Utiltiy.DrawInImage(_bmp, drawingVisual);
        }
    }
}
