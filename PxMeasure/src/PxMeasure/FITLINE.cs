/*
 * Exchanges line-fit tool settings and results with a device through the shared GetClient buffers
 * and DataPointer cursor. SetPar sends FitLinePar records under a FITLINE/SET header, and ReadPar
 * sends FITLINE/GET and decodes the same record layout from the reply. Both Get overloads call
 * _Get, which sends FITLINE/ACQ with an image flag, then reads a scale factor and one
 * FitLineDataGet per tool. Depending on the flag, _Get also reads an image into the static
 * _ImageOut, which the image overload hands back to the caller. Every method builds its request,
 * sends it, waits for one reply and checks the echoed command before reading anything else.
 */
using System.Linq;
using System.Windows.Media;
using PxEthClientLib;
using PxEthClientLib.DataClient;

namespace PxMeasure
{
    public static class FitLine
    {

        //Last image
        private static ImageSource _ImageOut;


        /// <summary>
        /// Null or empty input returns NoObjectsConfigured before any request is built. A
        /// successful send and a FITLINE echo give CommandOk, and nothing else in the reply is
        /// examined.
        /// </summary>
        public static PxEthClient.PxEthClientResult SetPar(FitLinePar[] Par)
        {

            if (Par == null)
                return PxEthClient.PxEthClientResult.NoObjectsConfigured;

            if (Par.Length == 0)
                return PxEthClient.PxEthClientResult.NoObjectsConfigured;

            // send command
            GetClient.DataSend[0] = (byte)ClientCommands.FITLINE;
            GetClient.DataSend[1] = (byte)ClientCommandsParms.SET;
            // The count is stored as one byte, so 256 tools would be announced as 0 while all 256
            // records are still written.
            GetClient.DataSend[2] = (byte)Par.Length;

            GetClient.DataPointer = 3;

            for (int i = 0; i < Par.Length; i++)
            {
                // Per tool: six ints (start point, end point, Width, Step), then five bytes ending
                // with TypeMethod. Unlike the circle angles, no field is written with a factor.
                // ReadPar relies on exactly this sequence.
                GetClient.SetInt(Par[i].StartX);
                GetClient.SetInt(Par[i].StartY);
                GetClient.SetInt(Par[i].EndX);
                GetClient.SetInt(Par[i].EndY);
                GetClient.SetInt(Par[i].Width);
                GetClient.SetInt(Par[i].Step);
                GetClient.SetByte(Par[i].PixelNoise);
                GetClient.SetByte(Par[i].PixelPressure);
                GetClient.SetByte(Par[i].Dark);
                GetClient.SetByte(Par[i].GrayValue);
                GetClient.SetByte(Par[i].TypeMethod);

            }
           

            // send to eth
            if (!GetClient.SendEth(GetClient.DataSend, GetClient.DataPointer))
                return PxEthClient.PxEthClientResult.SendError;

            // read from eth
            int ReadByte = GetClient.ReadEth();
            if (ReadByte == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;


            // Only the command byte of the reply is checked; a reply to a different command gives
            // CommandError.
            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != (byte)ClientCommands.FITLINE)
                return PxEthClient.PxEthClientResult.CommandError;

            return PxEthClient.PxEthClientResult.CommandOk;


        }

        /// <summary>
        /// Par is null unless the result is CommandOk, including when the device reports zero
        /// tools.
        /// </summary>
        public static PxEthClient.PxEthClientResult ReadPar(out FitLinePar[] Par)
        {

            Par = null;

            // send command
            GetClient.DataSend[0] = (byte)ClientCommands.FITLINE;
            GetClient.DataSend[1] = (byte)ClientCommandsParms.GET;

            // send to eth
            if (!GetClient.SendEth(GetClient.DataSend, 2))
                return PxEthClient.PxEthClientResult.SendError;

            // read from eth
            int ReadByte = GetClient.ReadEth();
            if (ReadByte == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;


            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != (byte)ClientCommands.FITLINE)
                return PxEthClient.PxEthClientResult.CommandError;

            // Parsing starts at offset 5, where the tool count is stored, and each following Get
            // call consumes the next field.
            GetClient.DataPointer = 5;
            byte NumBoxTool = GetClient.GetByte();
            if (NumBoxTool == 0)
                return PxEthClient.PxEthClientResult.NoObjectsConfigured;

            Par = new FitLinePar[NumBoxTool];

            for (int i = 0; i < NumBoxTool; i++)
            {

                // The constructor defaults are replaced by the eleven values read below, in the
                // same order SetPar writes them.
                Par[i] = new FitLinePar();
                Par[i].StartX = GetClient.GetInt();
                Par[i].StartY = GetClient.GetInt();
                Par[i].EndX = GetClient.GetInt();
                Par[i].EndY = GetClient.GetInt();
                Par[i].Width = GetClient.GetInt();
                Par[i].Step = GetClient.GetInt();
                Par[i].PixelNoise = GetClient.GetByte();
                Par[i].PixelPressure = GetClient.GetByte();
                Par[i].Dark = GetClient.GetByte();
                Par[i].GrayValue = GetClient.GetByte();
                Par[i].TypeMethod = GetClient.GetByte();

            }


            return PxEthClient.PxEthClientResult.CommandOk;

        }

        /// <summary>
        /// Passes flag 0, so no image is read and _ImageOut is left as it was.
        /// </summary>
        public static PxEthClient.PxEthClientResult Get(out FitLineDataGet[] Data, out double ScaleFactor)
        {

            return _Get(out Data, out ScaleFactor, 0);

        }

        /// <summary>
        /// PrintData maps to flag 2, otherwise flag 1. CameraImage is copied from _ImageOut even
        /// when _Get failed early, so it can be an earlier image or null.
        /// </summary>
        public static PxEthClient.PxEthClientResult Get(out FitLineDataGet[] Data, out double ScaleFactor, out ImageSource CameraImage, bool PrintData)
        {
            PxEthClient.PxEthClientResult Ris;

            if (PrintData)
                Ris = _Get(out Data, out ScaleFactor, 2);
            else
                Ris = _Get(out Data, out ScaleFactor, 1);

            CameraImage = _ImageOut;

            return Ris;
        }

        /// <summary>
        /// _GetImage travels as request byte 2 and, when nonzero, makes this method read an image
        /// from the end of the reply.
        /// </summary>
        private static PxEthClient.PxEthClientResult _Get(out FitLineDataGet[] _Data, out double _ScaleFactor,int _GetImage)
        {

            _Data = null;
            _ScaleFactor = 0;

            // send command
            GetClient.DataSend[0] = (byte)ClientCommands.FITLINE;
            GetClient.DataSend[1] = (byte)ClientCommandsParms.ACQ;
            GetClient.DataSend[2] = (byte) _GetImage;

            // send to eth
            if (!GetClient.SendEth(GetClient.DataSend, 3))
                return PxEthClient.PxEthClientResult.SendError;

            // read from eth
            int ReadByte = GetClient.ReadEth();
            if (ReadByte == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;


            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != (byte)ClientCommands.FITLINE)
                return PxEthClient.PxEthClientResult.CommandError;

            GetClient.DataPointer = 5;

            byte NumBoxTool = GetClient.GetByte();
            // When no tools are configured the image directly follows the count, so it is read
            // before the early return.
            if (NumBoxTool == 0 && _GetImage > 0) _ImageOut = GetClient.GetImage();
            if (NumBoxTool == 0)
                return PxEthClient.PxEthClientResult.NoObjectsConfigured;

            _Data = new FitLineDataGet[NumBoxTool];

            // One scale factor precedes the records and is read with factor 100000000. It stays 0
            // whenever the method returns earlier.
            _ScaleFactor = GetClient.GetIntD(100000000);


            for (int i = 0; i < NumBoxTool; i++)
            {

                _Data[i] = new FitLineDataGet();

                // Any nonzero status byte counts as a successful acquisition; the remaining fields
                // are read regardless, so later records stay aligned.
                byte B = GetClient.GetByte();
                if (B == 0)
                    _Data[i].AcqOk = false;
                else
                    _Data[i].AcqOk = true;

                _Data[i].FitLineStartX = GetClient.GetInt();
                _Data[i].FitLineStartY = GetClient.GetInt();

                _Data[i].FitLineEndX = GetClient.GetInt();
                _Data[i].FitLineEndY = GetClient.GetInt();

                // The angle is read with factor 10, not the 100 used for angles and radii
                // elsewhere, and the length is a plain int; change these only together with the
                // reply layout.
                _Data[i].FitLineAngle = GetClient.GetIntD(10);
                _Data[i].FitLineLenght = GetClient.GetInt();
            }

            // The image is the last item in the reply, after every record.
            if(_GetImage>0)
                _ImageOut = GetClient.GetImage();

            return PxEthClient.PxEthClientResult.CommandOk;

        }




    }

    public class FitLineDataGet
    {
        public bool AcqOk;

        //Inizio della linea
        public int FitLineStartX;
        public int FitLineStartY;

        //Fine della linea
        public int FitLineEndX;
        public int FitLineEndY;

        public double FitLineAngle;
        public int FitLineLenght;


    }

    public class FitLinePar
    {

        //Inizio della linea
        public int StartX;
        public int StartY;

        //Fine della linea
        public int EndX;
        public int EndY;

        //Larghezza linea
        public int Width;

        //Parametri di acquisizione
        public int Step;       
        public byte PixelNoise;
        public byte PixelPressure;
        public byte Dark; //0 Pass light dark 1 Pass dark light
        public byte GrayValue;
        public byte TypeMethod; //0 Massimo 1 First pressure

        /// <summary>
        /// These defaults apply to records built for SetPar; StartX through EndY, Width and
        /// PixelPressure start at zero.
        /// </summary>
        public FitLinePar()
        {
            PixelNoise = 1;
            Dark = 1;
            GrayValue = 10;
            TypeMethod = 1;
            Step = 1;
        }
    }
}
