/*
 * Configures one or more single-point probe objects on the device and reads their results, all
 * through command number 9 on the shared Ethernet client. SetPar sends a one-byte object count
 * followed by a fixed-size record per object, and ReadPar decodes the same records back, so the
 * two must keep one field order. Get sends an ACQ request whose third byte asks for no image, an
 * image, or an image with PrintData. It then decodes a count, a scale factor and one result record
 * per object. A requested image is kept in the static _ImageOut and returned by the image overload
 * after _Get completes.
 */
using System;
using System.Windows.Media;

//Conventions used in this file:
//_Variable: parameter in function

namespace PxProbe
{
    public static class ProbeSinglePoint
    {
        /// <summary>
        /// Written only by _Get when an image was requested and the reply got that far. The image
        /// overload of Get returns whatever it holds, so after an error it is the image from an
        /// earlier call, or null.
        /// </summary>
        static private ImageSource _ImageOut;

        #region Public methods

        public static PxEthClientLib.PxEthClient.PxEthClientResult SetPar(ProbeSinglePointPar[] Par) //sets up the configurations - array hase one element for each Object
        {
            // Null and empty arrays are refused before anything is written to the send buffer, so
            // no request goes out.
            if (Par == null) return PxEthClientLib.PxEthClient.PxEthClientResult.NoObjectsConfigured;
            if (Par.Length == 0) return PxEthClientLib.PxEthClient.PxEthClientResult.NoObjectsConfigured;
            
            PxEthClientLib.DataClient.GetClient.DataSend[0] = 9;        //Command seq 
            PxEthClientLib.DataClient.GetClient.DataSend[1] = (byte)PxEthClientLib.ClientCommandsParms.SET;        //Set, not get, parameters
            // The cast keeps only the low 8 bits, so this field can state 1 to 255 objects. With
            // 256 objects it would read 0, while all 256 records are still appended below.
            PxEthClientLib.DataClient.GetClient.DataSend[2] = (byte)Par.Length;   //number of structures for each Object
            PxEthClientLib.DataClient.GetClient.DataPointer = 3;            //next byte to be sent

            // Each object adds four ints then four bytes, in the same order ReadPar reads them.
            for (int i = 0; i < Par.Length; i++)
            {
                PxEthClientLib.DataClient.GetClient.SetInt(Par[i].StartX);
                PxEthClientLib.DataClient.GetClient.SetInt(Par[i].StartY);
                PxEthClientLib.DataClient.GetClient.SetInt(Par[i].EndX);
                PxEthClientLib.DataClient.GetClient.SetInt(Par[i].EndY);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].PixelNoise);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].PixelPressure);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].Dark);
                PxEthClientLib.DataClient.GetClient.SetByte(Par[i].GrayValue);
            }

            if (!PxEthClientLib.DataClient.GetClient.SendEth(PxEthClientLib.DataClient.GetClient.DataSend, PxEthClientLib.DataClient.GetClient.DataPointer)) return PxEthClientLib.PxEthClient.PxEthClientResult.SendError;

            int RXcount = PxEthClientLib.DataClient.GetClient.ReadEth();
            if (RXcount == -1) return PxEthClientLib.PxEthClient.PxEthClientResult.ReceiveError;

            if (PxEthClientLib.DataClient.GetClient.DataReceived[(int)PxEthClientLib.DataClient.GetClient.EthDataPosition.Command] != 9) return PxEthClientLib.PxEthClient.PxEthClientResult.CommandError;
            return PxEthClientLib.PxEthClient.PxEthClientResult.CommandOk;
        }

        //-----------------------------------------------------------------

        public static PxEthClientLib.PxEthClient.PxEthClientResult ReadPar(out ProbeSinglePointPar[] Par)
        {
            // Par stays null on every early return, including when the device reports zero
            // objects.
            Par = null;

            PxEthClientLib.DataClient.GetClient.DataSend[0] = 9;        //Command seq 
            PxEthClientLib.DataClient.GetClient.DataSend[1] = (byte)PxEthClientLib.ClientCommandsParms.GET;        //Get parameters

            if (!PxEthClientLib.DataClient.GetClient.SendEth(PxEthClientLib.DataClient.GetClient.DataSend, 2)) return PxEthClientLib.PxEthClient.PxEthClientResult.SendError;

            int RXcount = PxEthClientLib.DataClient.GetClient.ReadEth();
            if (RXcount == -1) return PxEthClientLib.PxEthClient.PxEthClientResult.ReceiveError;

            if (PxEthClientLib.DataClient.GetClient.DataReceived[(int)PxEthClientLib.DataClient.GetClient.EthDataPosition.Command] != 9) return PxEthClientLib.PxEthClient.PxEthClientResult.CommandError;

            PxEthClientLib.DataClient.GetClient.DataPointer = 5;
            // The object count is a single byte at payload offset 5; zero means nothing is
            // configured, and no array is created.
            byte Count = PxEthClientLib.DataClient.GetClient.GetByte();
            if (Count == 0) return PxEthClientLib.PxEthClient.PxEthClientResult.NoObjectsConfigured;

            Par = new ProbeSinglePointPar[Count];

            for (int i = 0; i < Count; i++)
            {
                Par[i] = new ProbeSinglePointPar();

                Par[i].StartX = PxEthClientLib.DataClient.GetClient.GetInt();
                Par[i].StartY = PxEthClientLib.DataClient.GetClient.GetInt();
                Par[i].EndX = PxEthClientLib.DataClient.GetClient.GetInt();
                Par[i].EndY = PxEthClientLib.DataClient.GetClient.GetInt();
                Par[i].PixelNoise = PxEthClientLib.DataClient.GetClient.GetByte();
                Par[i].PixelPressure = PxEthClientLib.DataClient.GetClient.GetByte();
                Par[i].Dark = PxEthClientLib.DataClient.GetClient.GetByte();
                Par[i].GrayValue = PxEthClientLib.DataClient.GetClient.GetByte();
            }

            return PxEthClientLib.PxEthClient.PxEthClientResult.CommandOk;
        }

        //-----------------------------------------------------------------

        public static PxEthClientLib.PxEthClient.PxEthClientResult Get(out ProbeSinglePointDataGet[] Data, out double ScaleFactor)
        {
            // Image flag 0 requests no image, and _ImageOut is not touched.
            return _Get(out Data, out ScaleFactor, 0);
        }

        //-----------------------------------------------------------------

        public static PxEthClientLib.PxEthClient.PxEthClientResult Get(out ProbeSinglePointDataGet[] Data, out double ScaleFactor, out ImageSource CameraImage, bool PrintData)
        {
            PxEthClientLib.PxEthClient.PxEthClientResult Result;
            // PrintData chooses request value 2 instead of 1; both cause an image to be read after
            // the records.
            if (PrintData == true) Result = _Get(out Data, out ScaleFactor, 2);
            else Result = _Get(out Data, out ScaleFactor, 1);

            // Taken after _Get returns, so error results come with the previously stored image.
            CameraImage = _ImageOut;
            return Result;
        }

        #endregion  //Public methods

        #region Private methods

        private static PxEthClientLib.PxEthClient.PxEthClientResult _Get(out ProbeSinglePointDataGet[] _Data, out double _ScaleFactor, int _GetImage)
        {
            // The out values get defaults of null and 0.0 before any I/O, so every early return
            // leaves them set.
            _Data = null;
            _ScaleFactor = 0.0;

            PxEthClientLib.DataClient.GetClient.DataSend[0] = 9;            //Command seq 
            PxEthClientLib.DataClient.GetClient.DataSend[1] = (byte)PxEthClientLib.ClientCommandsParms.ACQ;            //Get data
            PxEthClientLib.DataClient.GetClient.DataSend[2] = (byte)_GetImage;              //Image request

            if (!PxEthClientLib.DataClient.GetClient.SendEth(PxEthClientLib.DataClient.GetClient.DataSend, 3)) return PxEthClientLib.PxEthClient.PxEthClientResult.SendError;

            int RXcount = PxEthClientLib.DataClient.GetClient.ReadEth();
            if (RXcount == -1) return PxEthClientLib.PxEthClient.PxEthClientResult.ReceiveError;
            if (PxEthClientLib.DataClient.GetClient.DataReceived[(int)PxEthClientLib.DataClient.GetClient.EthDataPosition.Command] != 9) return PxEthClientLib.PxEthClient.PxEthClientResult.CommandError;

            PxEthClientLib.DataClient.GetClient.DataPointer = 5;
            byte Count = PxEthClientLib.DataClient.GetClient.GetByte();
            // With zero objects, a requested image directly follows the count byte. It is still
            // read and stored before NoObjectsConfigured is returned, so the image overload hands
            // back a fresh image along with that result.
            if (Count == 0) { if (_GetImage > 0) _ImageOut = PxEthClientLib.DataClient.GetClient.GetImage(); return PxEthClientLib.PxEthClient.PxEthClientResult.NoObjectsConfigured; }

            _Data = new ProbeSinglePointDataGet[Count];
            // The scale factor comes right after the count and before the per-object records, and
            // is read through GetIntD with the argument 100000000.
            _ScaleFactor = PxEthClientLib.DataClient.GetClient.GetIntD(100000000);

            for (int i = 0; i < Count; i++)
            {
                _Data[i] = new ProbeSinglePointDataGet();

                // Each result record is one acquisition byte, where any nonzero value means
                // success, followed by four ints assigned in the order below.
                byte tmp = PxEthClientLib.DataClient.GetClient.GetByte();
                if (tmp == 0) _Data[i].AcqOk = false;
                else _Data[i].AcqOk = true;

                _Data[i].CenterXrefCameraCenter = PxEthClientLib.DataClient.GetClient.GetInt();
                _Data[i].CenterYrefCameraCenter = PxEthClientLib.DataClient.GetClient.GetInt();
                _Data[i].CenterXrefCameraOrigin = PxEthClientLib.DataClient.GetClient.GetInt();
                _Data[i].CenterYrefCameraOrigin = PxEthClientLib.DataClient.GetClient.GetInt();
            }

            // The image comes after all Count records, so it is read last.
            if (_GetImage > 0) _ImageOut = PxEthClientLib.DataClient.GetClient.GetImage();

            return PxEthClientLib.PxEthClient.PxEthClientResult.CommandOk;
        }

        #endregion
    }

    #region Imported Structures

    /// <summary>
    /// Filled only by _Get, one instance per object reported in the reply.
    /// </summary>
    public class ProbeSinglePointDataGet
    {
        public ProbeSinglePointDataGet() { }
        public bool AcqOk;
        public int CenterXrefCameraCenter;
        public int CenterYrefCameraCenter;
        public int CenterXrefCameraOrigin;
        public int CenterYrefCameraOrigin;
    };

    public class ProbeSinglePointPar
    {
        /// <summary>
        /// New objects start with PixelNoise, PixelPressure and Dark at 1 and GrayValue at 10; all
        /// four coordinates stay 0 until set.
        /// </summary>
        public ProbeSinglePointPar()
        {
            PixelNoise=1;
            PixelPressure=1;
            Dark=1;
            GrayValue=10;
        }

        public int StartX;
        public int StartY;
        public int EndX;
        public int EndY;
        public Byte PixelNoise;
        public Byte PixelPressure;
        public Byte Dark;
        public Byte GrayValue;
    };

    #endregion

}
