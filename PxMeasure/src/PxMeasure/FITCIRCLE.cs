/*
 * Exchanges circle-fit tool settings and results with a device over the GetClient connection,
 * whose send buffer, receive buffer and DataPointer cursor are shared by every method here. SetPar
 * writes an array of FitCirclePar after a FITCIRCLE/SET header, and ReadPar sends FITCIRCLE/GET
 * and rebuilds the array from the reply in the same field order. Both Get overloads go through
 * _Get, which sends FITCIRCLE/ACQ with an image flag, then parses a scale factor and one
 * FitCircleDataGet per tool. _Get can also store the returned image in the static _ImageOut. Each
 * method sends one request and reads one reply before parsing it field by field through the
 * cursor.
 */
using System.Linq;
using System.Windows.Media;
using PxEthClientLib;
using PxEthClientLib.DataClient;

namespace PxMeasure
{
    public static class FitCircle
    {

        //Last image
        private static ImageSource _ImageOut;


        /// <summary>
        /// Returns NoObjectsConfigured for null or empty input without sending anything; otherwise
        /// returns CommandOk only when the reply echoes FITCIRCLE in its command position, and no
        /// other reply data is parsed.
        /// </summary>
        public static PxEthClient.PxEthClientResult SetPar(FitCirclePar[] Par)
        {

            if (Par == null)
                return PxEthClient.PxEthClientResult.NoObjectsConfigured;

            if (Par.Length == 0)
                return PxEthClient.PxEthClientResult.NoObjectsConfigured;

            // send command
            GetClient.DataSend[0] = (byte)ClientCommands.FITCIRCLE;
            GetClient.DataSend[1] = (byte)ClientCommandsParms.SET;
            // The tool count is cast to byte, so arrays longer than 255 wrap (256 sends 0) while
            // the loop below still writes every record.
            GetClient.DataSend[2] = (byte)Par.Length;

            // Records start after the three header bytes; the Set calls advance DataPointer, and
            // its final value becomes the length passed to SendEth.
            GetClient.DataPointer = 3;

            for (int i = 0; i < Par.Length; i++)
            {
                // Per tool: four ints, three angles written with factor 100, then six bytes with
                // TypeMethod placed ahead of PixelNoise rather than in declaration order; ReadPar
                // reads back in exactly this order.
                GetClient.SetInt(Par[i].CenterX);
                GetClient.SetInt(Par[i].CenterY);
                GetClient.SetInt(Par[i].ExternalRadius);
                GetClient.SetInt(Par[i].InternalRadius);
                // The factor 100 used here matches the one ReadPar passes to GetIntD for the same
                // angles, so any change must be made in both places.
                GetClient.SetIntD(Par[i].StartAngle, 100);
                GetClient.SetIntD(Par[i].EndAngle, 100);
                GetClient.SetIntD(Par[i].StepAngle, 100);
                GetClient.SetByte(Par[i].AcqDirection);
                GetClient.SetByte(Par[i].TypeMethod);
                GetClient.SetByte(Par[i].PixelNoise);
                GetClient.SetByte(Par[i].PixelPressure);
                GetClient.SetByte(Par[i].Dark);
                GetClient.SetByte(Par[i].GrayValue);

            }


            // send to eth
            if (!GetClient.SendEth(GetClient.DataSend, GetClient.DataPointer))
                return PxEthClient.PxEthClientResult.SendError;

            // read from eth
            int ReadByte = GetClient.ReadEth();
            // ReadEth returns -1 when no reply arrived; any other value is taken to mean
            // DataReceived holds a reply.
            if (ReadByte == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;


            // A reply to any other command yields CommandError, so it is never parsed as circle
            // data.
            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != (byte)ClientCommands.FITCIRCLE)
                return PxEthClient.PxEthClientResult.CommandError;

            return PxEthClient.PxEthClientResult.CommandOk;


        }
  

        /// <summary>
        /// Par stays null on every error path and when the device reports zero tools; it holds a
        /// filled array only when the result is CommandOk.
        /// </summary>
        public static PxEthClient.PxEthClientResult ReadPar(out FitCirclePar[] Par)
        {

            Par = null;

            // send command
            GetClient.DataSend[0] = (byte)ClientCommands.FITCIRCLE;
            GetClient.DataSend[1] = (byte)ClientCommandsParms.GET;

            // send to eth
            if (!GetClient.SendEth(GetClient.DataSend, 2))
                return PxEthClient.PxEthClientResult.SendError;

            // read from eth
            int ReadByte = GetClient.ReadEth();
            if (ReadByte == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;


            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != (byte)ClientCommands.FITCIRCLE)
                return PxEthClient.PxEthClientResult.CommandError;

            // The tool count sits at reply offset 5; reading it moves the cursor to the first
            // record.
            GetClient.DataPointer = 5;
            byte NumBoxTool = GetClient.GetByte();
            if (NumBoxTool == 0)
                return PxEthClient.PxEthClientResult.NoObjectsConfigured;

            Par = new FitCirclePar[NumBoxTool];

            for (int i = 0; i < NumBoxTool; i++)
            {
                // Each record starts with the constructor defaults, but every field that SetPar
                // sends is then overwritten from the reply.
                Par[i] = new FitCirclePar();

                Par[i].CenterX = GetClient.GetInt();
                Par[i].CenterY = GetClient.GetInt();
                Par[i].ExternalRadius = GetClient.GetInt();
                Par[i].InternalRadius = GetClient.GetInt();
                Par[i].StartAngle = GetClient.GetIntD(100);
                Par[i].EndAngle = GetClient.GetIntD(100);
                Par[i].StepAngle = GetClient.GetIntD(100);
                Par[i].AcqDirection = GetClient.GetByte();
                Par[i].TypeMethod = GetClient.GetByte();
                Par[i].PixelNoise = GetClient.GetByte();
                Par[i].PixelPressure = GetClient.GetByte();
                Par[i].Dark = GetClient.GetByte();
                Par[i].GrayValue = GetClient.GetByte();
            }


            return PxEthClient.PxEthClientResult.CommandOk;

        }


        

        /// <summary>
        /// Flag 0 tells _Get to skip reading an image, so _ImageOut keeps whatever an earlier call
        /// stored.
        /// </summary>
        public static PxEthClient.PxEthClientResult Get(out FitCircleDataGet[] Data, out double ScaleFactor)
        {

            return _Get(out Data, out ScaleFactor, 0);
   

            
        }

        /// <summary>
        /// PrintData selects flag 2, otherwise flag 1, and both make _Get read an image.
        /// CameraImage is copied from _ImageOut after _Get returns, so after an early error it is
        /// an earlier image, or null if none has been stored yet.
        /// </summary>
        public static PxEthClient.PxEthClientResult Get(out FitCircleDataGet[] Data, out double ScaleFactor, out ImageSource CameraImage, bool PrintData)
        {
            PxEthClient.PxEthClientResult Ris;

            if (PrintData)
                Ris= _Get( out Data, out ScaleFactor,2);
                else
                Ris = _Get(out Data, out ScaleFactor, 1);

            CameraImage = _ImageOut;

            return Ris;
        }


        /// <summary>
        /// _GetImage is sent as the third request byte and also decides whether an image is read
        /// from the reply: right after the count when there are no tools, otherwise after the last
        /// record.
        /// </summary>
        private static PxEthClient.PxEthClientResult _Get(out FitCircleDataGet[] _Data, out double _ScaleFactor,int _GetImage)
        {

            _Data = null;
            _ScaleFactor = 0;

            // send command
            GetClient.DataSend[0] = (byte)ClientCommands.FITCIRCLE;
            GetClient.DataSend[1] = (byte)ClientCommandsParms.ACQ;


            GetClient.DataSend[2] = (byte)_GetImage;

            // send to eth
            if (!GetClient.SendEth(GetClient.DataSend, 3))
                return PxEthClient.PxEthClientResult.SendError;

            // read from eth
            int ReadByte = GetClient.ReadEth();
            if (ReadByte == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;


            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != (byte)ClientCommands.FITCIRCLE)
                return PxEthClient.PxEthClientResult.CommandError;

            GetClient.DataPointer = 5;

            byte NumBoxTool = GetClient.GetByte();
            // With zero tools the image follows the count byte directly, so it is read here before
            // NoObjectsConfigured is returned.
            if (NumBoxTool == 0 && _GetImage > 0) _ImageOut = GetClient.GetImage();
            if (NumBoxTool == 0)
                return PxEthClient.PxEthClientResult.NoObjectsConfigured;

            _Data = new FitCircleDataGet[NumBoxTool];

            // The scale factor appears once per reply, before the first record. _ScaleFactor stays
            // 0 on every path that returns before this line.
            _ScaleFactor = GetClient.GetIntD(100000000);


            for (int i = 0; i < NumBoxTool; i++)
            {

                _Data[i] = new FitCircleDataGet();

                // Any nonzero status byte sets AcqOk, so 3 gives true and only 0 gives false. The
                // remaining fields are read either way, which keeps the cursor aligned.
                byte B = GetClient.GetByte();
                if (B == 0)
                    _Data[i].AcqOk = false;
                else
                    _Data[i].AcqOk = true;

             

                _Data[i].FitCircleStartX = GetClient.GetInt();
                _Data[i].FitCircleStartY = GetClient.GetInt();

                _Data[i].FitCircleEndX = GetClient.GetInt();
                _Data[i].FitCircleEndY = GetClient.GetInt();

                // The radius is the only record field read with a factor (100); the start, end and
                // center coordinates are read as plain ints.
                _Data[i].FitCircleRadius = GetClient.GetIntD(100);

                _Data[i].FitCircleCenterX = GetClient.GetInt();
                _Data[i].FitCircleCenterY = GetClient.GetInt();
            }

            // The image comes after all records, so it can only be read once the loop has
            // finished.
            if (_GetImage > 0)
                _ImageOut = GetClient.GetImage();

            return PxEthClient.PxEthClientResult.CommandOk;

        }

    }

    public class FitCircleDataGet
    {
        public bool AcqOk;

        //Inizio della misura
        public int FitCircleStartX;
        public int FitCircleStartY;

         //Fine della misura
        public int FitCircleEndX;
        public int FitCircleEndY;

        public double FitCircleRadius;

        //Centro del cerchio
        public int FitCircleCenterX;
        public int FitCircleCenterY;


    }

    public class FitCirclePar
    {

        public int CenterX;
        public int CenterY;
        public int ExternalRadius;
        public int InternalRadius;
        public int Width;
        public double StartAngle;
        public double EndAngle;
        public double StepAngle;
        public byte AcqDirection; //0 Inside  1 Outside
        public byte PixelNoise;
        public byte PixelPressure;
        public byte Dark; //0 Pass light dark 1 Pass dark light
        public byte GrayValue;
        public byte TypeMethod; //0 Massimo 1 First pressure

        /// <summary>
        /// These defaults matter only for records the caller builds for SetPar, since ReadPar
        /// overwrites them; PixelPressure, AcqDirection, the radii, the centre and the start and
        /// end angles stay at zero.
        /// </summary>
        public FitCirclePar()
        {
            PixelNoise = 1;
            Dark = 1;
            GrayValue = 10;
            TypeMethod = 1;
            StepAngle = 1;
        }
    }
}
