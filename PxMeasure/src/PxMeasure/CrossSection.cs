/*
 * Carries cross-section settings and results between this program and the controller with command
 * code 7, over the shared PxEthClientLib data client. SetPar writes four ints and six bytes per
 * object after a three-byte header, and ReadPar decodes the same layout starting at reply offset
 * 5. Both Get overloads use _Get to request an acquisition and decode per-object measurements. The
 * image overload returns whatever _Get left in the static _ImageOut.
 */
namespace PxMeasure
{
    public static class CrossSection
    {
        /// <summary>
        /// Updated only when _Get reads a requested image, and never cleared.
        /// </summary>
        private static System.Windows.Media.ImageSource _ImageOut;

        /// <summary>
        /// Set the CrossSection parameters
        /// </summary>
        /// <param name="Par">Pass an array of object parameters with length equal to the number of object to configure</param>
        /// <returns></returns>
        public static PxEthClientLib.PxEthClient.PxEthClientResult SetPar(CrossSectionPar[] Par)
        {
            // Returns NoObjectsConfigured without sending when there is nothing to configure.
            if (Par == null) return PxEthClientLib.PxEthClient.PxEthClientResult.NoObjectsConfigured;
            if (Par.Length == 0) return PxEthClientLib.PxEthClient.PxEthClientResult.NoObjectsConfigured;
            PxEthClientLib.DataClient.GetClient.DataSend[0] = 7;        // CrossSection
            PxEthClientLib.DataClient.GetClient.DataSend[1] = (byte)PxEthClientLib.ClientCommandsParms.SET;        // Write
            // A single count byte limits one call to 255 objects.
            PxEthClientLib.DataClient.GetClient.DataSend[2] = (byte)Par.Length;
            PxEthClientLib.DataClient.GetClient.DataPointer = 3;

            for (int i = 0; i < Par.Length; i++)
            {
                // Each object is four SetInt values, then six SetByte values. One object makes a
                // message of 3 header bytes plus 4 SetInt and 6 SetByte writes.
                PxEthClientLib.DataClient.GetClient.SetInt(Par[i].StartX);
                PxEthClientLib.DataClient.GetClient.SetInt(Par[i].StartY);
                PxEthClientLib.DataClient.GetClient.SetInt(Par[i].EndX);
                PxEthClientLib.DataClient.GetClient.SetInt(Par[i].EndY);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].Inside);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].PixelNoise);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].PixelPressureHigh);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].PixelPressureLow);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].Dark);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].GrayValue);
            }
            // DataPointer gives the length actually written for this request.
            if (!PxEthClientLib.DataClient.GetClient.SendEth(PxEthClientLib.DataClient.GetClient.DataSend,
                PxEthClientLib.DataClient.GetClient.DataPointer)) return PxEthClientLib.PxEthClient.PxEthClientResult.SendError;
            int res = PxEthClientLib.DataClient.GetClient.ReadEth();
            if (res == -1) return PxEthClientLib.PxEthClient.PxEthClientResult.ReceiveError;
            // Any command byte other than 7 in the reply becomes CommandError.
            if (PxEthClientLib.DataClient.GetClient.DataReceived[(int)PxEthClientLib.DataClient.GetClient.EthDataPosition.Command] != 7) return PxEthClientLib.PxEthClient.PxEthClientResult.CommandError;
            return PxEthClientLib.PxEthClient.PxEthClientResult.CommandOk;
        }

        /// <summary>
        /// Read the CrossSection parameters
        /// </summary>
        /// <param name="Par"></param>
        /// <returns></returns>
        public static PxEthClientLib.PxEthClient.PxEthClientResult ReadPar(out CrossSectionPar[] Par)
        {
            // Null on every return other than CommandOk, including a zero object count.
            Par = null;
            PxEthClientLib.DataClient.GetClient.DataSend[0] = 7;       // CrossSection
            PxEthClientLib.DataClient.GetClient.DataSend[1] = (byte)PxEthClientLib.ClientCommandsParms.GET;        // Read
            if (!PxEthClientLib.DataClient.GetClient.SendEth(PxEthClientLib.DataClient.GetClient.DataSend, 2)) return PxEthClientLib.PxEthClient.PxEthClientResult.SendError;
            int res = PxEthClientLib.DataClient.GetClient.ReadEth();
            if (res == -1) return PxEthClientLib.PxEthClient.PxEthClientResult.ReceiveError;
            if (PxEthClientLib.DataClient.GetClient.DataReceived[(int)PxEthClientLib.DataClient.GetClient.EthDataPosition.Command] != 7) return PxEthClientLib.PxEthClient.PxEthClientResult.CommandError;
            // Decoding starts at reply offset 5 with the object count byte.
            PxEthClientLib.DataClient.GetClient.DataPointer = 5;
            byte l = PxEthClientLib.DataClient.GetClient.GetByte();
            if (l == 0) return PxEthClientLib.PxEthClient.PxEthClientResult.NoObjectsConfigured;
            Par = new CrossSectionPar[l];
            for (int j = 0; j < l; j++)
            {
                Par[j] = new CrossSectionPar();
                // Same order SetPar uses: four ints, then six bytes.
                Par[j].StartX = PxEthClientLib.DataClient.GetClient.GetInt();
                Par[j].StartY = PxEthClientLib.DataClient.GetClient.GetInt();
                Par[j].EndX = PxEthClientLib.DataClient.GetClient.GetInt();
                Par[j].EndY = PxEthClientLib.DataClient.GetClient.GetInt();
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
        /// Aquire and return cross-secion object data
        /// </summary>
        /// <param name="Data">Returns an array containing the object data</param>
        /// <param name="ScaleFactor">Returns the image scale factor</param>
        /// <returns></returns>
        public static PxEthClientLib.PxEthClient.PxEthClientResult Get(out CrossSectionDataGet[] Data, out double ScaleFactor)
        {
            // Mode 0: data only, and _ImageOut is not touched.
            return _Get(out Data, out ScaleFactor, 0);
        }

        /// <summary>
        /// Aquire and return cross-section object data and camera image
        /// </summary>
        /// <param name="Data">Returns an array containing the object data</param>
        /// <param name="ScaleFactor">Returns the image scale factor</param>
        /// <param name="CameraImage">Returns the image acquired in the controller</param>
        /// <param name="PrintData">If true, objects are shown on the image</param>
        /// <returns></returns>
        public static PxEthClientLib.PxEthClient.PxEthClientResult Get(out CrossSectionDataGet[] Data, out double ScaleFactor, out System.Windows.Media.ImageSource CameraImage,
            bool PrintData)
        {
            PxEthClientLib.PxEthClient.PxEthClientResult res;
            // PrintData selects mode 2 over mode 1; the difference is only sent to the controller
            // in the request.
            if (PrintData) res = _Get(out Data, out ScaleFactor, 2);
            else res = _Get(out Data, out ScaleFactor, 1);
            // CameraImage is whatever _ImageOut holds after the call, which is an earlier image or
            // null if _Get returned before its image read.
            CameraImage = _ImageOut;
            return res;
        }

        /// <summary>
        /// Same request and reply layout as the other tools' _Get, differing only in the command
        /// code and the record fields.
        /// </summary>
        private static PxEthClientLib.PxEthClient.PxEthClientResult _Get(out CrossSectionDataGet[] _Data, out double _ScaleFactor, int _GetImage)
        {
            _Data = null;
            _ScaleFactor = 0;
            PxEthClientLib.DataClient.GetClient.DataSend[0] = 7;       // CrossSection
            PxEthClientLib.DataClient.GetClient.DataSend[1] = (byte)PxEthClientLib.ClientCommandsParms.ACQ;        // Get
            PxEthClientLib.DataClient.GetClient.DataSend[2] = (byte)_GetImage;
            if (!PxEthClientLib.DataClient.GetClient.SendEth(PxEthClientLib.DataClient.GetClient.DataSend, 3)) return PxEthClientLib.PxEthClient.PxEthClientResult.SendError;
            int res = PxEthClientLib.DataClient.GetClient.ReadEth();
            if (res == -1) return PxEthClientLib.PxEthClient.PxEthClientResult.ReceiveError;
            if (PxEthClientLib.DataClient.GetClient.DataReceived[(int)PxEthClientLib.DataClient.GetClient.EthDataPosition.Command] != 7) return PxEthClientLib.PxEthClient.PxEthClientResult.CommandError;
            PxEthClientLib.DataClient.GetClient.DataPointer = 5;
            byte l = PxEthClientLib.DataClient.GetClient.GetByte();
            // With no objects, neither a scale factor nor records follow, but a requested image is
            // still taken from the reply before returning.
            if (l == 0) { if (_GetImage > 0) _ImageOut = PxEthClientLib.DataClient.GetClient.GetImage(); return PxEthClientLib.PxEthClient.PxEthClientResult.NoObjectsConfigured; }
            _Data = new CrossSectionDataGet[l];
            // Read once, before the records, and only when at least one object is reported.
            _ScaleFactor = PxEthClientLib.DataClient.GetClient.GetIntD(100000000);
            for (int j = 0; j < l; j++)
            {
                _Data[j] = new CrossSectionDataGet();
                // A nonzero status byte sets AcqOk. The rest of the record is read either way so
                // later records stay aligned.
                byte x = PxEthClientLib.DataClient.GetClient.GetByte();
                if (x == 0) _Data[j].AcqOk = false;
                else _Data[j].AcqOk = true;
                _Data[j].Measure = PxEthClientLib.DataClient.GetClient.GetInt();
                _Data[j].BaseXintersectionPoint = PxEthClientLib.DataClient.GetClient.GetInt();
                _Data[j].BaseYintersectionPoint = PxEthClientLib.DataClient.GetClient.GetInt();
                _Data[j].OpeningXintersectionPoint = PxEthClientLib.DataClient.GetClient.GetInt();
                _Data[j].OpeningYintersectionPoint = PxEthClientLib.DataClient.GetClient.GetInt();                
            }
            // The last item in the reply, read only when the mode byte is above 0.
            if (_GetImage > 0) _ImageOut = PxEthClientLib.DataClient.GetClient.GetImage();
            return PxEthClientLib.PxEthClient.PxEthClientResult.CommandOk;
        }
    }
}
