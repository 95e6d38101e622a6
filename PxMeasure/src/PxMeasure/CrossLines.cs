/*
 * Configures and queries cross-lines objects on the controller using command code 24 through the
 * shared PxEthClientLib data client. SetPar packs nine ints and twelve bytes per object, and
 * ReadPar unpacks them in the same order. Both Get overloads run _Get, which decodes each object's
 * cross point and two line angles and, on request, the camera image. All requests reuse
 * GetClient.DataSend and DataPointer, so each request must be sent and its reply decoded before
 * the next is built. The image reaches the caller through the static _ImageOut.
 */
using System.Linq;

namespace PxMeasure
{
    public static class CrossLines
    {
        /// <summary>
        /// Last image decoded by _Get for this tool. It is separate from the other tools' image
        /// fields and replaced only when a requested image is actually read.
        /// </summary>
        private static System.Windows.Media.ImageSource _ImageOut;

        /// <summary>
        /// Set the CrossLines parameters
        /// </summary>
        /// <param name="Par">Pass an array of object parameters with length equal to the number of object to configure</param>
        /// <returns></returns>
        public static PxEthClientLib.PxEthClient.PxEthClientResult SetPar(CrossLinesPar[] Par)
        {
            // Nothing is sent for a null or empty array; the result is NoObjectsConfigured rather
            // than an error code.
            if (Par == null) return PxEthClientLib.PxEthClient.PxEthClientResult.NoObjectsConfigured;
            if (Par.Length == 0) return PxEthClientLib.PxEthClient.PxEthClientResult.NoObjectsConfigured;
            PxEthClientLib.DataClient.GetClient.DataSend[0] = 24;       // CrossLines
            PxEthClientLib.DataClient.GetClient.DataSend[1] = (byte)PxEthClientLib.ClientCommandsParms.SET;        // Write
            // The count is one byte, so more than 255 objects cannot be represented.
            PxEthClientLib.DataClient.GetClient.DataSend[2] = (byte)Par.Length;
            // DataPointer now marks the first payload byte; each SetInt and SetByte call moves it
            // forward.
            PxEthClientLib.DataClient.GetClient.DataPointer = 3;

            for (int i = 0; i < Par.Length; i++)
            {
                // Each object is nine SetInt values, then the twelve SetByte values below. ReadPar
                // must read them back in exactly this order; CrossLinesPar's declaration order
                // does not decide it.
                PxEthClientLib.DataClient.GetClient.SetInt(Par[i].CenterX);
                PxEthClientLib.DataClient.GetClient.SetInt(Par[i].CenterY);
                PxEthClientLib.DataClient.GetClient.SetInt(Par[i].Width);
                PxEthClientLib.DataClient.GetClient.SetInt(Par[i].Height);
                PxEthClientLib.DataClient.GetClient.SetInt(Par[i].MinAreaClean);
                PxEthClientLib.DataClient.GetClient.SetInt(Par[i].LineDefinition);
                PxEthClientLib.DataClient.GetClient.SetInt(Par[i].GripStep);
                PxEthClientLib.DataClient.GetClient.SetInt(Par[i].LineNearCrossPoint);
                PxEthClientLib.DataClient.GetClient.SetInt(Par[i].CrossLinesAngle);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].LineAngleTolerance);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].LineDuplicateCrossPointTolerance);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].LineCrossPointDistanceTolerance);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].Step);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].EnableLine1);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].EnableLine2);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].Noise);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].ProbeStep);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].ProbeAngleTolerance);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].ModeSearch);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].Dark);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].GrayValue);
            }
            // Sends DataPointer bytes: the three header bytes plus everything written in the loop.
            if (!PxEthClientLib.DataClient.GetClient.SendEth(PxEthClientLib.DataClient.GetClient.DataSend,
                PxEthClientLib.DataClient.GetClient.DataPointer)) return PxEthClientLib.PxEthClient.PxEthClientResult.SendError;
            int res = PxEthClientLib.DataClient.GetClient.ReadEth();
            if (res == -1) return PxEthClientLib.PxEthClient.PxEthClientResult.ReceiveError;
            // The reply must echo command code 24; anything else becomes CommandError and no
            // payload is inspected.
            if (PxEthClientLib.DataClient.GetClient.DataReceived[(int)PxEthClientLib.DataClient.GetClient.EthDataPosition.Command] != 24) return PxEthClientLib.PxEthClient.PxEthClientResult.CommandError;
            return PxEthClientLib.PxEthClient.PxEthClientResult.CommandOk;
        }

        /// <summary>
        /// Read the CrossLines parameters
        /// </summary>
        /// <param name="Par"></param>
        /// <returns></returns>
        public static PxEthClientLib.PxEthClient.PxEthClientResult ReadPar(out CrossLinesPar[] Par)
        {
            // Reset first, so Par is null on every return other than CommandOk.
            Par = null;
            PxEthClientLib.DataClient.GetClient.DataSend[0] = 24;       // CrossLines
            PxEthClientLib.DataClient.GetClient.DataSend[1] = (byte)PxEthClientLib.ClientCommandsParms.GET;        // Read
            // Only the command and operation bytes are sent for a read.
            if (!PxEthClientLib.DataClient.GetClient.SendEth(PxEthClientLib.DataClient.GetClient.DataSend, 2)) return PxEthClientLib.PxEthClient.PxEthClientResult.SendError;
            int res = PxEthClientLib.DataClient.GetClient.ReadEth();
            if (res == -1) return PxEthClientLib.PxEthClient.PxEthClientResult.ReceiveError;
            if (PxEthClientLib.DataClient.GetClient.DataReceived[(int)PxEthClientLib.DataClient.GetClient.EthDataPosition.Command] != 24) return PxEthClientLib.PxEthClient.PxEthClientResult.CommandError;
            // The object count is read from reply offset 5, and each following Get call advances
            // DataPointer past its field.
            PxEthClientLib.DataClient.GetClient.DataPointer = 5;
            byte l = PxEthClientLib.DataClient.GetClient.GetByte();
            // A zero count returns NoObjectsConfigured with Par still null, not an empty array.
            if (l == 0) return PxEthClientLib.PxEthClient.PxEthClientResult.NoObjectsConfigured;
            Par = new CrossLinesPar[l];
            for (int j = 0; j < l; j++)
            {
                Par[j] = new CrossLinesPar();
                // Read order mirrors SetPar: nine ints, then twelve bytes. A mismatch would shift
                // every later field and object.
                Par[j].CenterX = PxEthClientLib.DataClient.GetClient.GetInt();
                Par[j].CenterY = PxEthClientLib.DataClient.GetClient.GetInt();
                Par[j].Width = PxEthClientLib.DataClient.GetClient.GetInt();
                Par[j].Height = PxEthClientLib.DataClient.GetClient.GetInt();
                Par[j].MinAreaClean = PxEthClientLib.DataClient.GetClient.GetInt();
                Par[j].LineDefinition = PxEthClientLib.DataClient.GetClient.GetInt();
                Par[j].GripStep = PxEthClientLib.DataClient.GetClient.GetInt();
                Par[j].LineNearCrossPoint = PxEthClientLib.DataClient.GetClient.GetInt();
                Par[j].CrossLinesAngle = PxEthClientLib.DataClient.GetClient.GetInt();
                Par[j].LineAngleTolerance = PxEthClientLib.DataClient.GetClient.GetByte();
                Par[j].LineDuplicateCrossPointTolerance = PxEthClientLib.DataClient.GetClient.GetByte();
                Par[j].LineCrossPointDistanceTolerance = PxEthClientLib.DataClient.GetClient.GetByte();
                Par[j].Step = PxEthClientLib.DataClient.GetClient.GetByte();
                Par[j].EnableLine1 = PxEthClientLib.DataClient.GetClient.GetByte();
                Par[j].EnableLine2 = PxEthClientLib.DataClient.GetClient.GetByte();
                Par[j].Noise = PxEthClientLib.DataClient.GetClient.GetByte();
                Par[j].ProbeStep = PxEthClientLib.DataClient.GetClient.GetByte();
                Par[j].ProbeAngleTolerance = PxEthClientLib.DataClient.GetClient.GetByte();
                Par[j].ModeSearch = PxEthClientLib.DataClient.GetClient.GetByte();
                Par[j].Dark = PxEthClientLib.DataClient.GetClient.GetByte();
                Par[j].GrayValue = PxEthClientLib.DataClient.GetClient.GetByte();
            }
            return PxEthClientLib.PxEthClient.PxEthClientResult.CommandOk;
        }

        /// <summary>
        /// Aquire and return CrossLines object data
        /// </summary>
        /// <param name="Data">Returns an array containing the object data</param>
        /// <param name="ScaleFactor">Returns the image scale factor</param>
        /// <returns></returns>
        public static PxEthClientLib.PxEthClient.PxEthClientResult Get(out CrossLinesDataGet[] Data, out double ScaleFactor)
        {
            // Mode byte 0: no image is requested and none is read.
            return _Get(out Data, out ScaleFactor, 0);
        }

        /// <summary>
        /// Aquire and return CrossLines object data and camera image from controller
        /// </summary>
        /// <param name="Data">Returns an array containing the object data</param>
        /// <param name="ScaleFactor">Returns the image scale factor</param>
        /// <param name="CameraImage">Returns the image acquired in the controller</param>
        /// <param name="PrintData">If true, objects are shown on the image</param>
        /// <returns></returns>
        public static PxEthClientLib.PxEthClient.PxEthClientResult Get(out CrossLinesDataGet[] Data, out double ScaleFactor, out System.Windows.Media.ImageSource CameraImage,
            bool PrintData)
        {
            PxEthClientLib.PxEthClient.PxEthClientResult res;
            // Mode 2 when PrintData is set, otherwise 1; both make _Get read the image after the
            // object records.
            if (PrintData) res = _Get(out Data, out ScaleFactor, 2);
            else res = _Get(out Data, out ScaleFactor, 1);
            // Taken from the shared field. After an error return before the image read, this holds
            // an earlier image or null.
            CameraImage = _ImageOut;
            return res;
        }

        /// <summary>
        /// Sends the ACQ request with the mode byte and decodes the reply into one
        /// CrossLinesDataGet per reported object.
        /// </summary>
        private static PxEthClientLib.PxEthClient.PxEthClientResult _Get(out CrossLinesDataGet[] _Data, out double _ScaleFactor, int _GetImage)
        {
            _Data = null;
            _ScaleFactor = 0;
            PxEthClientLib.DataClient.GetClient.DataSend[0] = 24;       // CrossLines
            PxEthClientLib.DataClient.GetClient.DataSend[1] = (byte)PxEthClientLib.ClientCommandsParms.ACQ;        // Get
            PxEthClientLib.DataClient.GetClient.DataSend[2] = (byte)_GetImage;
            if (!PxEthClientLib.DataClient.GetClient.SendEth(PxEthClientLib.DataClient.GetClient.DataSend, 3)) return PxEthClientLib.PxEthClient.PxEthClientResult.SendError;
            int res = PxEthClientLib.DataClient.GetClient.ReadEth();
            if (res == -1) return PxEthClientLib.PxEthClient.PxEthClientResult.ReceiveError;
            if (PxEthClientLib.DataClient.GetClient.DataReceived[(int)PxEthClientLib.DataClient.GetClient.EthDataPosition.Command] != 24) return PxEthClientLib.PxEthClient.PxEthClientResult.CommandError;
            PxEthClientLib.DataClient.GetClient.DataPointer = 5;
            byte l = PxEthClientLib.DataClient.GetClient.GetByte();
            // A zero count means no scale factor and no records follow. A requested image is still
            // taken from the reply here, so _ImageOut matches this reply.
            if (l == 0) { if (_GetImage > 0) _ImageOut = PxEthClientLib.DataClient.GetClient.GetImage(); return PxEthClientLib.PxEthClient.PxEthClientResult.NoObjectsConfigured; }
            _Data = new CrossLinesDataGet[l];
            // The scale factor precedes the records and is read only when the count is nonzero.
            _ScaleFactor = PxEthClientLib.DataClient.GetClient.GetIntD(100000000);
            for (int j = 0; j < l; j++)
            {
                _Data[j] = new CrossLinesDataGet();
                // Status byte: only 0 gives AcqOk false.
                byte x = PxEthClientLib.DataClient.GetClient.GetByte();
                if (x == 0) _Data[j].AcqOk = false;
                else _Data[j].AcqOk = true;
                // Cross point coordinates come as plain ints. The two line angles come through
                // GetIntD with argument 10 and are stored as doubles.
                _Data[j].CrossPointX = PxEthClientLib.DataClient.GetClient.GetInt();
                _Data[j].CrossPointY = PxEthClientLib.DataClient.GetClient.GetInt();
                _Data[j].AngleDrgLine1 = PxEthClientLib.DataClient.GetClient.GetIntD(10);
                _Data[j].AngleDrgLine2 = PxEthClientLib.DataClient.GetClient.GetIntD(10);
            }
            // When requested, the image is the last item of the reply and is read only after all
            // records.
            if (_GetImage > 0) _ImageOut = PxEthClientLib.DataClient.GetClient.GetImage();
            return PxEthClientLib.PxEthClient.PxEthClientResult.CommandOk;
        }
    }
}
