/*
 * Configures an OCR reading step on the device and runs reads, all through command number 21 on
 * the shared Ethernet client. SetPar sends the OcrReaderPar fields in a fixed wire order, and
 * ReadPar decodes them in that same order. Get sends an ACQ request whose third byte asks for no
 * image, an image, or an image with PrintData, then decodes the acquisition flag, the score and
 * the text. A requested image is stored in the static _ImageOut and handed out by the image
 * overload after _Get returns, so the last image read stays in that field across calls.
 */
using System;
using System.Text;
using System.Windows.Media;

//Conventions used in this file:
//_Variable: parameter in function

namespace PxOcrReader
{
    public static class OcrReader
    {
        /// <summary>
        /// Shared by all callers of the class and written only when _Get reaches its end with an
        /// image request. After an error it still holds the image from an earlier call, or null if
        /// none was ever read.
        /// </summary>
        static private ImageSource _ImageOut;

        #region Public methods

        public static PxEthClientLib.PxEthClient.PxEthClientResult SetPar(OcrReaderPar Par) //sets up the configurations
        {
            PxEthClientLib.DataClient.GetClient.DataSend[0] = 21;       //Command sequence
            PxEthClientLib.DataClient.GetClient.DataSend[1] = (byte)PxEthClientLib.ClientCommandsParms.SET;        //Set, not Get parameters
            PxEthClientLib.DataClient.GetClient.DataPointer = 2;        //next byte to be sent

            PxEthClientLib.DataClient.GetClient.SetInt(Par.CameraRegionX);
            PxEthClientLib.DataClient.GetClient.SetInt(Par.CameraRegionY);
            PxEthClientLib.DataClient.GetClient.SetInt(Par.CameraRegionWidth);
            PxEthClientLib.DataClient.GetClient.SetInt(Par.CameraRegionHeight);
            PxEthClientLib.DataClient.GetClient.SetInt(Par.BorderLeft);
            PxEthClientLib.DataClient.GetClient.SetInt(Par.BorderRight);
            PxEthClientLib.DataClient.GetClient.SetInt(Par.BorderTop);
            PxEthClientLib.DataClient.GetClient.SetInt(Par.BorderBottom);
            // The colour bytes go out blue, green, red, the reverse of the field declarations in
            // OcrReaderPar. ReadPar reads them back in the same blue, green, red order.
            PxEthClientLib.DataClient.GetClient.SetByte(Par.BorderColorBlue);
            PxEthClientLib.DataClient.GetClient.SetByte(Par.BorderColorGreen);
            PxEthClientLib.DataClient.GetClient.SetByte(Par.BorderColorRed);
            PxEthClientLib.DataClient.GetClient.SetByte(Par.Engine);
            PxEthClientLib.DataClient.GetClient.SetByte(Par.ScoreOk);
            PxEthClientLib.DataClient.GetClient.SetString(Par.Language);

            // DataPointer, advanced by each Set call above, is the total byte count sent.
            if (!PxEthClientLib.DataClient.GetClient.SendEth(PxEthClientLib.DataClient.GetClient.DataSend, PxEthClientLib.DataClient.GetClient.DataPointer)) return PxEthClientLib.PxEthClient.PxEthClientResult.SendError;

            int RXcount = PxEthClientLib.DataClient.GetClient.ReadEth();
            if (RXcount == -1) return PxEthClientLib.PxEthClient.PxEthClientResult.ReceiveError;

            if (PxEthClientLib.DataClient.GetClient.DataReceived[(int)PxEthClientLib.DataClient.GetClient.EthDataPosition.Command] != 21) return PxEthClientLib.PxEthClient.PxEthClientResult.CommandError;
            return PxEthClientLib.PxEthClient.PxEthClientResult.CommandOk;
        }

        //-----------------------------------------------------------------

        public static PxEthClientLib.PxEthClient.PxEthClientResult ReadPar(out OcrReaderPar Par)
        {
            // Created before any I/O so the out value is a default-filled object even on
            // SendError, ReceiveError or CommandError.
            Par = new OcrReaderPar();

            PxEthClientLib.DataClient.GetClient.DataSend[0] = 21;        //Command sequence
            PxEthClientLib.DataClient.GetClient.DataSend[1] = (byte)PxEthClientLib.ClientCommandsParms.GET;        //Get, not Set parameters

            if (!PxEthClientLib.DataClient.GetClient.SendEth(PxEthClientLib.DataClient.GetClient.DataSend, 2)) return PxEthClientLib.PxEthClient.PxEthClientResult.SendError;

            int RXcount = PxEthClientLib.DataClient.GetClient.ReadEth();
            if (RXcount == -1) return PxEthClientLib.PxEthClient.PxEthClientResult.ReceiveError;

            if (PxEthClientLib.DataClient.GetClient.DataReceived[(int)PxEthClientLib.DataClient.GetClient.EthDataPosition.Command] != 21) return PxEthClientLib.PxEthClient.PxEthClientResult.CommandError;

            // The reply payload starts at offset 5 and is decoded in exactly the order SetPar
            // wrote it.
            PxEthClientLib.DataClient.GetClient.DataPointer = 5;

            Par.CameraRegionX = PxEthClientLib.DataClient.GetClient.GetInt();
            Par.CameraRegionY = PxEthClientLib.DataClient.GetClient.GetInt();
            Par.CameraRegionWidth = PxEthClientLib.DataClient.GetClient.GetInt();
            Par.CameraRegionHeight = PxEthClientLib.DataClient.GetClient.GetInt();
            Par.BorderLeft = PxEthClientLib.DataClient.GetClient.GetInt();
            Par.BorderRight = PxEthClientLib.DataClient.GetClient.GetInt();
            Par.BorderTop = PxEthClientLib.DataClient.GetClient.GetInt();
            Par.BorderBottom = PxEthClientLib.DataClient.GetClient.GetInt();
            Par.BorderColorBlue = PxEthClientLib.DataClient.GetClient.GetByte();
            Par.BorderColorGreen = PxEthClientLib.DataClient.GetClient.GetByte();
            Par.BorderColorRed = PxEthClientLib.DataClient.GetClient.GetByte();
            Par.Engine = PxEthClientLib.DataClient.GetClient.GetByte();
            Par.ScoreOk = PxEthClientLib.DataClient.GetClient.GetByte();
            Par.Language = PxEthClientLib.DataClient.GetClient.GetString();
            
            return PxEthClientLib.PxEthClient.PxEthClientResult.CommandOk;
        }
        #endregion

        #region Function calls to get OCR read

        public static PxEthClientLib.PxEthClient.PxEthClientResult Get(out OcrReaderDataGet Data)
        {
            // Image request 0 asks for no image, and _ImageOut is left unchanged.
            return _Get(out Data, 0);
        }

        //-----------------------------------------------------------------

        public static PxEthClientLib.PxEthClient.PxEthClientResult Get(out OcrReaderDataGet Data, out ImageSource CameraImage, bool PrintData)
        {
            PxEthClientLib.PxEthClient.PxEthClientResult Result;
            // PrintData selects request value 2, otherwise 1; both make _Get read an image after
            // the text.
            if (PrintData == true) Result = _Get(out Data, 2);
            else Result = _Get(out Data, 1);

            // Copied after _Get returns, so on an error result this is the image left by an
            // earlier call, not a fresh one.
            CameraImage = _ImageOut;
            return Result;
        }

        #endregion

        #region Private methods

        private static PxEthClientLib.PxEthClient.PxEthClientResult _Get(out OcrReaderDataGet _Data, int _GetImage)
        {
            // A fresh result object is returned even on errors. Its fields then keep their
            // defaults: AcqOk false, Score 0 and OcrResult null.
            _Data = new OcrReaderDataGet();

            PxEthClientLib.DataClient.GetClient.DataSend[0] = 21;            //Command seq 
            PxEthClientLib.DataClient.GetClient.DataSend[1] = (byte)PxEthClientLib.ClientCommandsParms.ACQ;            //Get data
            // The request is three bytes: the command, ACQ, and the image flag 0, 1 or 2 passed in
            // by the public Get overloads.
            PxEthClientLib.DataClient.GetClient.DataSend[2] = (byte)_GetImage;              //Image request

            if (!PxEthClientLib.DataClient.GetClient.SendEth(PxEthClientLib.DataClient.GetClient.DataSend, 3)) return PxEthClientLib.PxEthClient.PxEthClientResult.SendError;

            int RXcount = PxEthClientLib.DataClient.GetClient.ReadEth();
            if (RXcount == -1) return PxEthClientLib.PxEthClient.PxEthClientResult.ReceiveError;
            if (PxEthClientLib.DataClient.GetClient.DataReceived[(int)PxEthClientLib.DataClient.GetClient.EthDataPosition.Command] != 21) return PxEthClientLib.PxEthClient.PxEthClientResult.CommandError;

            PxEthClientLib.DataClient.GetClient.DataPointer = 5;
            // The payload from offset 5 is the acquisition byte, the score byte, the result
            // string, then the image when requested. The reads must keep this order even though
            // Score is assigned only after the string.
            byte tmp1 = PxEthClientLib.DataClient.GetClient.GetByte();
            byte tmp2 = PxEthClientLib.DataClient.GetClient.GetByte();
            _Data.OcrResult = PxEthClientLib.DataClient.GetClient.GetString();

            _Data.Score= tmp2;
            // Any nonzero acquisition byte counts as success; for example, 1 and 255 both give
            // true.
            if (tmp1 == 0) _Data.AcqOk = false;
            else _Data.AcqOk = true;

            // The image follows the string in the reply, so it can only be read after OcrResult.
            if (_GetImage > 0) _ImageOut = PxEthClientLib.DataClient.GetClient.GetImage();

            return PxEthClientLib.PxEthClient.PxEthClientResult.CommandOk;
        }

        #endregion
    }

    #region Imported Structures

    /// <summary>
    /// Filled by _Get from one reply; Score holds the raw byte the device sent.
    /// </summary>
    public class OcrReaderDataGet
    {
        public OcrReaderDataGet() { }
        public bool AcqOk;
        public byte Score;
        public string OcrResult;
    };

    public class OcrReaderPar
    {
        public OcrReaderPar()
        {
            // Each border colour channel starts at 255, Language at "eng" and ScoreOk at 90.
            // CameraRegionWidth and BorderLeft start at -1, while the other region and border
            // values stay 0.
            BorderColorRed = 255;
            BorderColorGreen = 255;
            BorderColorBlue=255;
            CameraRegionWidth = -1;
            BorderLeft = -1;
            Language = "eng";
            ScoreOk = 90;
            Engine = 0;
        }

        public int CameraRegionX;
        public int CameraRegionY;
        public int CameraRegionWidth;
        public int CameraRegionHeight;
        public int BorderLeft;
        public int BorderRight;
        public int BorderTop;
        public int BorderBottom;
        public Byte BorderColorRed;
        public Byte BorderColorGreen;
        public Byte BorderColorBlue;
        public Byte Engine;
        public Byte ScoreOk;
        public string Language;
    };

    #endregion

}
