/*
 * Exchanges gap cross-section tool settings and results with a device using the CROSSSECTION
 * command over the shared GetClient buffers. SetPar sends GapCrossSectionPar records behind a SET
 * header, and ReadPar sends GET and reads records back in the identical field order. Both Get
 * overloads delegate to _Get, which sends ACQ with an image flag, then parses a scale factor and
 * one GapCrossSectionDataGet per tool. When the flag is nonzero, _Get also reads an image into the
 * static _ImageOut. Parsing in every method restarts at reply offset 5 through the DataPointer
 * cursor, so the reply layout and the order of the Get calls must match exactly.
 */
using System.Linq;
using System.Windows.Media;
using PxEthClientLib;
using PxEthClientLib.DataClient;

namespace PxMeasure
{
    public static class GapCrossSection
    {

        //Last image
        private static ImageSource _ImageOut;


        /// <summary>
        /// Returns NoObjectsConfigured for null or empty input without contacting the device.
        /// Otherwise the result depends only on the send, the receive and the echoed command byte.
        /// </summary>
        public static PxEthClient.PxEthClientResult SetPar(GapCrossSectionPar[] Par)
        {

            if (Par == null)
                return PxEthClient.PxEthClientResult.NoObjectsConfigured;

            if (Par.Length == 0)
                return PxEthClient.PxEthClientResult.NoObjectsConfigured;

            // send command
            GetClient.DataSend[0] = (byte)ClientCommands.CROSSSECTION;
            GetClient.DataSend[1] = (byte)ClientCommandsParms.SET;
            // The record count is narrowed to a byte, so arrays over 255 wrap; 300 tools, for
            // example, are announced as 44 while all 300 records are written.
            GetClient.DataSend[2] = (byte)Par.Length;

            GetClient.DataPointer = 3;

            for (int i = 0; i < Par.Length; i++)
            {
                // Per tool: six ints (start point, end point, Width, GapMinValue), then six bytes
                // starting with Inside, with PixelPressureHigh before PixelPressureLow. ReadPar
                // reads the same sequence.
                GetClient.SetInt(Par[i].StartX);
                GetClient.SetInt(Par[i].StartY);
                GetClient.SetInt(Par[i].EndX);
                GetClient.SetInt(Par[i].EndY);
                GetClient.SetInt(Par[i].Width);
                GetClient.SetInt(Par[i].GapMinValue);
                GetClient.SetByte(Par[i].Inside);
                GetClient.SetByte(Par[i].PixelNoise);
                GetClient.SetByte(Par[i].PixelPressureHigh);
                GetClient.SetByte(Par[i].PixelPressureLow);
                GetClient.SetByte(Par[i].Dark);
                GetClient.SetByte(Par[i].GrayValue);

            }
            

            // send to eth
            if (!GetClient.SendEth(GetClient.DataSend, GetClient.DataPointer))
                return PxEthClient.PxEthClientResult.SendError;

            // read from eth
            int ReadByte = GetClient.ReadEth();
            if (ReadByte == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;


            // A reply carrying any other command code is rejected with CommandError.
            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != (byte)ClientCommands.CROSSSECTION)
                return PxEthClient.PxEthClientResult.CommandError;

            return PxEthClient.PxEthClientResult.CommandOk;


        }


        /// <summary>
        /// Par remains null on send, receive or command errors and when the count is zero; it is
        /// set only on CommandOk.
        /// </summary>
        public static PxEthClient.PxEthClientResult ReadPar(out GapCrossSectionPar[] Par)
        {

            Par = null;

            // send command
            GetClient.DataSend[0] = (byte)ClientCommands.CROSSSECTION;
            GetClient.DataSend[1] = (byte)ClientCommandsParms.GET;

            // send to eth
            if (!GetClient.SendEth(GetClient.DataSend, 2))
                return PxEthClient.PxEthClientResult.SendError;

            // read from eth
            int ReadByte = GetClient.ReadEth();
            if (ReadByte == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;


            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != (byte)ClientCommands.CROSSSECTION)
                return PxEthClient.PxEthClientResult.CommandError;

            // The tool count is at offset 5 of the reply; reading it moves the cursor to the first
            // record.
            GetClient.DataPointer = 5;
            byte NumBoxTool = GetClient.GetByte();
            if (NumBoxTool == 0)
                return PxEthClient.PxEthClientResult.NoObjectsConfigured;

            Par = new GapCrossSectionPar[NumBoxTool];

            for (int i = 0; i < NumBoxTool; i++)
            {

                // Each record's constructor defaults are overwritten by the twelve values read
                // below.
                Par[i] = new GapCrossSectionPar();

                Par[i].StartX = GetClient.GetInt();
                Par[i].StartY = GetClient.GetInt();
                Par[i].EndX = GetClient.GetInt();
                Par[i].EndY = GetClient.GetInt();
                Par[i].Width = GetClient.GetInt();
                Par[i].GapMinValue = GetClient.GetInt();
                Par[i].Inside = GetClient.GetByte();
                Par[i].PixelNoise = GetClient.GetByte();
                Par[i].PixelPressureHigh = GetClient.GetByte();
                Par[i].PixelPressureLow = GetClient.GetByte();
                Par[i].Dark = GetClient.GetByte();
                Par[i].GrayValue = GetClient.GetByte();


            }


            return PxEthClient.PxEthClientResult.CommandOk;

        }


        /// <summary>
        /// Flag 0 means no image is requested or read, and _ImageOut is untouched.
        /// </summary>
        public static PxEthClient.PxEthClientResult Get(out GapCrossSectionDataGet[] Data, out double ScaleFactor)
        {

            return _Get(out Data, out ScaleFactor, 0);

     
        }

        /// <summary>
        /// PrintData selects flag 2, otherwise flag 1. CameraImage always comes from _ImageOut, so
        /// after an early error it is an earlier image, or null if none has been stored yet.
        /// </summary>
        public static PxEthClient.PxEthClientResult Get(out GapCrossSectionDataGet[] Data, out double ScaleFactor, out ImageSource CameraImage, bool PrintData)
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
        /// _GetImage is sent as request byte 2; when it is nonzero, an image is read after the
        /// count if there are zero tools, or after the last record otherwise.
        /// </summary>
        private static PxEthClient.PxEthClientResult _Get(out GapCrossSectionDataGet[] _Data, out double _ScaleFactor,int _GetImage)
        {

            _Data = null;
            _ScaleFactor = 0;

            // send command
            GetClient.DataSend[0] = (byte)ClientCommands.CROSSSECTION;
            GetClient.DataSend[1] = (byte)ClientCommandsParms.ACQ;
            GetClient.DataSend[2] = (byte)_GetImage;

            // send to eth
            if (!GetClient.SendEth(GetClient.DataSend, 3))
                return PxEthClient.PxEthClientResult.SendError;

            // read from eth
            int ReadByte = GetClient.ReadEth();
            if (ReadByte == -1)
                return PxEthClient.PxEthClientResult.ReceiveError;


            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != (byte)ClientCommands.CROSSSECTION)
                return PxEthClient.PxEthClientResult.CommandError;

            GetClient.DataPointer = 5;

            byte NumBoxTool = GetClient.GetByte();
            // With zero tools the image immediately follows the count byte, so it is read here
            // before the early return.
            if (NumBoxTool == 0 && _GetImage > 0) _ImageOut = GetClient.GetImage();
            if (NumBoxTool == 0)
                return PxEthClient.PxEthClientResult.NoObjectsConfigured;

            _Data = new GapCrossSectionDataGet[NumBoxTool];

            // The scale factor precedes all records; _ScaleFactor keeps its initial 0 on every
            // earlier return.
            _ScaleFactor = GetClient.GetIntD(100000000);


            for (int i = 0; i < NumBoxTool; i++)
            {

                _Data[i] = new GapCrossSectionDataGet();

                // AcqOk is true for any nonzero byte (for example 1 or 255) and false only for 0.
                // All fields are still read, so the next record starts at the right place.
                byte B = GetClient.GetByte();
                if (B == 0)
                    _Data[i].AcqOk = false;
                else
                    _Data[i].AcqOk = true;


                // Ten unscaled ints per record: the min and max measures, then for the min case
                // and then the max case a base point and an opening point, each X before Y.
                _Data[i].MeasureMin = GetClient.GetInt();
                _Data[i].MeasureMax = GetClient.GetInt();
                _Data[i].MinBaseXintersectionPoint = GetClient.GetInt();
                _Data[i].MinBaseYintersectionPoint = GetClient.GetInt();
                _Data[i].MinOpeningXintersectionPoint = GetClient.GetInt();
                _Data[i].MinOpeningYintersectionPoint = GetClient.GetInt();
                _Data[i].MaxBaseXintersectionPoint = GetClient.GetInt();
                _Data[i].MaxBaseYintersectionPoint = GetClient.GetInt();
                _Data[i].MaxOpeningXintersectionPoint = GetClient.GetInt();
                _Data[i].MaxOpeningYintersectionPoint = GetClient.GetInt();
            }

            // The image follows the last record, so it has to be read after the loop.
            if (_GetImage > 0)
                _ImageOut = GetClient.GetImage();

            return PxEthClient.PxEthClientResult.CommandOk;

        }





    }

    /// <summary>
    /// Holds one tool's result in reply order. All values are the unscaled ints as read, and the
    /// ScaleFactor returned by Get is not applied to them.
    /// </summary>
    public class GapCrossSectionDataGet
    {
        public bool AcqOk;

        
        public int MeasureMin;
        public int MeasureMax;

        public int MinBaseXintersectionPoint;
        public int MinBaseYintersectionPoint;
        public int MinOpeningXintersectionPoint;
        public int MinOpeningYintersectionPoint;

        public int MaxBaseXintersectionPoint;
        public int MaxBaseYintersectionPoint;
        public int MaxOpeningXintersectionPoint;
        public int MaxOpeningYintersectionPoint;


    }

    public class GapCrossSectionPar
    {
        //Inizio e fine misura
        public int StartX;
        public int StartY;
        public int EndX;
        public int EndY;

        //Larghezza della misura
        public int Width;

        //Valore soglia
        public int GapMinValue;
        public byte Inside; // 0 Prima misura il lato dentro
        
        //Parametri di acquisizione
        public byte PixelNoise;
        public byte PixelPressureHigh;
        public byte PixelPressureLow;
        public byte Dark; //0 Light Dark 1 Dark Light
        public byte GrayValue;


        /// <summary>
        /// These defaults apply to records built for SetPar, and ReadPar overwrites them. Width,
        /// PixelPressureHigh, PixelPressureLow and the endpoints start at zero.
        /// </summary>
        public GapCrossSectionPar()
        {
            PixelNoise = 1;
            Inside = 0;
            Dark = 1;
            GrayValue = 10;
            GapMinValue = 0;
        }
    }
}
