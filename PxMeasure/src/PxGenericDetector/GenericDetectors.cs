/*
 * Client side of two remote detectors: a circle detector on command code 27 and a line detector on
 * command code 26. Both communicate through the shared DataClient.GetClient buffers. For each
 * detector, SetPar serializes a parameter object after a SET header, and ReadPar sends a GET
 * header and parses the reply in the same field order. Get sends an ACQ header plus an image flag,
 * then decodes a scale factor, a result count and that many result records, followed by a camera
 * image when the flag is non-zero. Each detector keeps its decoded image in its own static field,
 * which the image overload of Get returns after the call.
 */
using System.Windows;
using System.Windows.Media;
using PxEthClientLib;
using DataClient = PxEthClientLib.DataClient;

namespace PxGenericDetector
{
    /// <summary>
    /// Circle detector: every request here puts command code 27 in byte 0, and every reply must
    /// echo 27 in its command byte.
    /// </summary>
    public static class GenericCirclesDetector
    {

        /// <summary>
        /// The last image read by _Get. It is replaced only when an image was requested and the
        /// reply passed both checks, so it persists across calls.
        /// </summary>
        static ImageSource _ImageOut;

        //-------------------------------------------------------------------
        public static PxEthClient.PxEthClientResult SetPar(GenericCirclesPar Par)
        {

            // The header is command 27 followed by the SET operation; parameters follow from
            // offset 2.
            DataClient.GetClient.DataSend[0] = 27;
            DataClient.GetClient.DataSend[1] = (byte)ClientCommandsParms.SET;

            DataClient.GetClient.DataPointer = 2;

            DataClient.GetClient.SetInt(Par.CameraRegionX);
            DataClient.GetClient.SetInt(Par.CameraRegionY);
            DataClient.GetClient.SetInt(Par.CameraRegionWidth);
            DataClient.GetClient.SetInt(Par.CameraRegionHeight);
            DataClient.GetClient.SetInt(Par.BorderLeft);
            DataClient.GetClient.SetInt(Par.BorderRight);
            DataClient.GetClient.SetInt(Par.BorderTop);
            DataClient.GetClient.SetInt(Par.BorderBottom);
            // The minimum radius is sent before the maximum, the reverse of the field declaration
            // order, and ReadPar reads them in this same min-then-max order.
            DataClient.GetClient.SetInt(Par.CirclesMinRadius);
            DataClient.GetClient.SetInt(Par.CirclesMaxRadius);
            // The four double parameters go through SetIntD with factor 10 and come back in
            // ReadPar through GetIntD(10), so both sides must use the same factor.
            DataClient.GetClient.SetIntD(Par.CirclesDp, 10);
            DataClient.GetClient.SetIntD(Par.CirclesMinDistance, 10);
            DataClient.GetClient.SetIntD(Par.CirclesParam1, 10);
            DataClient.GetClient.SetIntD(Par.CirclesParam2, 10);
            // Colour is written blue, green, red, the reverse of the field declaration order.
            // ReadPar reads it back in the same blue-first order.
            DataClient.GetClient.SetByte(Par.BorderColorBlue);
            DataClient.GetClient.SetByte(Par.BorderColorGreen);
            DataClient.GetClient.SetByte(Par.BorderColorRed);

            // The packet length is wherever DataPointer ended after the field writes above.
            if (!DataClient.GetClient.SendEth(DataClient.GetClient.DataSend, DataClient.GetClient.DataPointer)) return PxEthClient.PxEthClientResult.SendError;
            int TL = DataClient.GetClient.ReadEth();

            if (TL == -1) return PxEthClient.PxEthClientResult.ReceiveError;
            if (DataClient.GetClient.DataReceived[(int)DataClient.GetClient.EthDataPosition.Command] != 27) return PxEthClient.PxEthClientResult.CommandError;

            return PxEthClient.PxEthClientResult.CommandOk;
        }
        //-------------------------------------------------------------------
        public static PxEthClient.PxEthClientResult ReadPar(out GenericCirclesPar Par)
        {
            // Allocated first, so the out value exists with constructor defaults on every error
            // path.
            Par = new GenericCirclesPar();

            DataClient.GetClient.DataSend[0] = 27;
            DataClient.GetClient.DataSend[1] = (byte)ClientCommandsParms.GET;

            if (!DataClient.GetClient.SendEth(DataClient.GetClient.DataSend, 2)) return PxEthClient.PxEthClientResult.SendError;
            int TL = DataClient.GetClient.ReadEth();

            if (TL == -1) return PxEthClient.PxEthClientResult.ReceiveError;
            if (DataClient.GetClient.DataReceived[(int)DataClient.GetClient.EthDataPosition.Command] != 27) return PxEthClient.PxEthClientResult.CommandError;

            // Reply fields start at offset 5 and come in exactly the order SetPar writes them.
            DataClient.GetClient.DataPointer = 5;
            Par.CameraRegionX = DataClient.GetClient.GetInt();
            Par.CameraRegionY = DataClient.GetClient.GetInt();
            Par.CameraRegionWidth = DataClient.GetClient.GetInt();
            Par.CameraRegionHeight = DataClient.GetClient.GetInt();
            Par.BorderLeft = DataClient.GetClient.GetInt();
            Par.BorderRight = DataClient.GetClient.GetInt();
            Par.BorderTop = DataClient.GetClient.GetInt();
            Par.BorderBottom = DataClient.GetClient.GetInt();
            Par.CirclesMinRadius = DataClient.GetClient.GetInt();
            Par.CirclesMaxRadius = DataClient.GetClient.GetInt();

            Par.CirclesDp = DataClient.GetClient.GetIntD(10);
            Par.CirclesMinDistance = DataClient.GetClient.GetIntD(10);
            Par.CirclesParam1 = DataClient.GetClient.GetIntD(10);
            Par.CirclesParam2 = DataClient.GetClient.GetIntD(10);

            Par.BorderColorBlue = DataClient.GetClient.GetByte();
            Par.BorderColorGreen = DataClient.GetClient.GetByte();
            Par.BorderColorRed = DataClient.GetClient.GetByte();

            return PxEthClient.PxEthClientResult.CommandOk;
        }
        //-------------------------------------------------------------------
        public static PxEthClient.PxEthClientResult Get(out GenericCirclesDataGet[] Data)
        {
            // Flag 0 requests results only, so _ImageOut is left unchanged by this overload.
            return _Get(out Data, 0);
        }
        //-------------------------------------------------------------------
        public static PxEthClient.PxEthClientResult Get(out GenericCirclesDataGet[] Data, out ImageSource CameraImage, bool PrintData)
        {
            PxEthClient.PxEthClientResult Res;
            // Flag 1 asks for the camera image, and flag 2 is sent instead when PrintData is true.
            // Either value makes _Get read an image after the records.
            if (PrintData) Res = _Get(out Data, 2); else Res = _Get(out Data, 1);
            // Read from the static field after _Get returns. If _Get failed before reaching the
            // image, this is the image from an earlier call, or null if no image was ever read.
            CameraImage = _ImageOut;
            return Res;
        }
        //-------------------------------------------------------------------
        private static PxEthClient.PxEthClientResult _Get(out GenericCirclesDataGet[] _Data, int _GetImage)
        {
            // Null is also the result when the reply reports zero records, so callers must check
            // for null rather than for an empty array.
            _Data = null;

            DataClient.GetClient.DataSend[0] = 27;
            DataClient.GetClient.DataSend[1] = (byte)ClientCommandsParms.ACQ;
            // Byte 2 carries the image flag, which is 0, 1 or 2 from the Get overloads.
            DataClient.GetClient.DataSend[2] = (byte)_GetImage;

            // The ACQ request is three bytes long: command, operation and image flag.
            if (!DataClient.GetClient.SendEth(DataClient.GetClient.DataSend, 3)) return PxEthClient.PxEthClientResult.SendError;
            int TL = DataClient.GetClient.ReadEth();

            if (TL == -1) return PxEthClient.PxEthClientResult.ReceiveError;
            if (DataClient.GetClient.DataReceived[(int)DataClient.GetClient.EthDataPosition.Command] != 27) return PxEthClient.PxEthClientResult.CommandError;

            // Reply layout from offset 5: the scale factor, the record count, the records, and
            // then the image if one was requested.
            DataClient.GetClient.DataPointer = 5;
            // Decoded with factor 100000000. There is one scale factor per reply, copied into each
            // record below.
            double ScaleFactor = DataClient.GetClient.GetIntD(100000000);

            // A negative count would make the array allocation below throw OverflowException.
            int OKSize = DataClient.GetClient.GetInt();

            if (OKSize != 0)
            {
                _Data = new GenericCirclesDataGet[OKSize];

                for (int i = 0; i < OKSize; i++)
                {
                    _Data[i] = new GenericCirclesDataGet();

                    // Each record is four values read with GetIntD(100), in the order centre X,
                    // centre Y, diameter, area.
                    _Data[i].CenterX = DataClient.GetClient.GetIntD(100);
                    _Data[i].CenterY = DataClient.GetClient.GetIntD(100);
                    _Data[i].Diameter = DataClient.GetClient.GetIntD(100);
                    _Data[i].Area = DataClient.GetClient.GetIntD(100);

                    _Data[i].ScaleFactor = ScaleFactor;
                }
            }

            // The image follows the last record, so all OKSize records must be consumed first for
            // DataPointer to reach it.
            if (_GetImage > 0) _ImageOut = DataClient.GetClient.GetImage();

            return PxEthClient.PxEthClientResult.CommandOk;

        }
        //-------------------------------------------------------------------

    }

    //-------------------------------------------------------------------
    //-------------------------------------------------------------------
    //-------------------------------------------------------------------
    public class GenericCirclesDataGet
    {
        /// <summary>
        /// A circle result record. Its four measures are decoded with factor 100, and ScaleFactor
        /// holds the same value for every record of one reply.
        /// </summary>
        public double CenterX;
        public double CenterY;
        public double Diameter;
        public double Area;
        public double ScaleFactor;

    }
    //-------------------------------------------------------------------
    //-------------------------------------------------------------------
    //-------------------------------------------------------------------
    public class GenericCirclesPar
    {
        /// <summary>
        /// Parameters for the circle detector, sent by SetPar and filled by ReadPar.
        /// </summary>
        public int CameraRegionX;
        public int CameraRegionY;
        public int CameraRegionWidth;
        public int CameraRegionHeight;
        public int BorderLeft;
        public int BorderRight;
        public int BorderTop;
        public int BorderBottom;
        public byte BorderColorRed;
        public byte BorderColorGreen;
        public byte BorderColorBlue;

        public int CirclesMaxRadius;
        public int CirclesMinRadius;

        public double CirclesDp;
        public double CirclesMinDistance;
        public double CirclesParam1;
        public double CirclesParam2;

        public GenericCirclesPar()
        {
            // Only these fields get non-zero defaults. CameraRegionX, CameraRegionY,
            // CameraRegionHeight, BorderRight, BorderTop and BorderBottom stay 0 until ReadPar or
            // the caller sets them.
            BorderColorRed = 255;
            BorderColorGreen = 255;
            BorderColorBlue = 255;
            CameraRegionWidth = -1;
            BorderLeft = -1;
            CirclesDp = 1;
            CirclesMinDistance = 10;
            CirclesMinRadius = 0;
            CirclesMaxRadius = 0;
            CirclesParam1 = 100;
            CirclesParam2 = 100;

        }
    }
    //-------------------------------------------------------------------
    //-------------------------------------------------------------------
    public static class GenericLinesDetector
    {

        /// <summary>
        /// Line detector: uses the same protocol as the circle detector, but with command code 26.
        /// This field holds the last image read by this class's own _Get, separate from the circle
        /// detector's image.
        /// </summary>
        static ImageSource _ImageOut;

        //-------------------------------------------------------------------
        public static PxEthClient.PxEthClientResult SetPar(GenericLinesPar Par)
        {

            // A SET header with command 26; the payload starts at offset 2.
            DataClient.GetClient.DataSend[0] = 26;
            DataClient.GetClient.DataSend[1] = (byte)ClientCommandsParms.SET;

            DataClient.GetClient.DataPointer = 2;

            DataClient.GetClient.SetInt(Par.CameraRegionX);
            DataClient.GetClient.SetInt(Par.CameraRegionY);
            DataClient.GetClient.SetInt(Par.CameraRegionWidth);
            DataClient.GetClient.SetInt(Par.CameraRegionHeight);
            DataClient.GetClient.SetInt(Par.BorderLeft);
            DataClient.GetClient.SetInt(Par.BorderRight);
            DataClient.GetClient.SetInt(Par.BorderTop);
            DataClient.GetClient.SetInt(Par.BorderBottom);

            // Seven line-search ints follow the region and border ints, and two doubles with
            // factor 10 come after them.
            DataClient.GetClient.SetInt(Par.MinLen);
            DataClient.GetClient.SetInt(Par.MaxLen);
            DataClient.GetClient.SetInt(Par.MinAngle);
            DataClient.GetClient.SetInt(Par.MaxAngle);
            DataClient.GetClient.SetInt(Par.MaxGap);
            DataClient.GetClient.SetInt(Par.ThreShold);
            DataClient.GetClient.SetInt(Par.AngleTolerance);
            DataClient.GetClient.SetIntD(Par.LinesDistance, 10);
            DataClient.GetClient.SetIntD(Par.LinesParallelism, 10);

            // Colour goes in blue, green, red order, and ReadPar mirrors that order.
            DataClient.GetClient.SetByte(Par.BorderColorBlue);
            DataClient.GetClient.SetByte(Par.BorderColorGreen);
            DataClient.GetClient.SetByte(Par.BorderColorRed);

            if (!DataClient.GetClient.SendEth(DataClient.GetClient.DataSend, DataClient.GetClient.DataPointer)) return PxEthClient.PxEthClientResult.SendError;
            int TL = DataClient.GetClient.ReadEth();

            if (TL == -1) return PxEthClient.PxEthClientResult.ReceiveError;
            // For SET, only the command echo 26 is checked; no reply payload is parsed.
            if (DataClient.GetClient.DataReceived[(int)DataClient.GetClient.EthDataPosition.Command] != 26) return PxEthClient.PxEthClientResult.CommandError;

            return PxEthClient.PxEthClientResult.CommandOk;
        }
        //-------------------------------------------------------------------
        public static PxEthClient.PxEthClientResult ReadPar(out GenericLinesPar Par)
        {
            // Allocated first, so on error the caller still gets constructor defaults.
            Par = new GenericLinesPar();

            DataClient.GetClient.DataSend[0] = 26;
            DataClient.GetClient.DataSend[1] = (byte)ClientCommandsParms.GET;

            if (!DataClient.GetClient.SendEth(DataClient.GetClient.DataSend, 2)) return PxEthClient.PxEthClientResult.SendError;
            int TL = DataClient.GetClient.ReadEth();

            if (TL == -1) return PxEthClient.PxEthClientResult.ReceiveError;
            if (DataClient.GetClient.DataReceived[(int)DataClient.GetClient.EthDataPosition.Command] != 26) return PxEthClient.PxEthClientResult.CommandError;

            // Reading starts at reply offset 5, in the same order SetPar writes.
            DataClient.GetClient.DataPointer = 5;
            Par.CameraRegionX = DataClient.GetClient.GetInt();
            Par.CameraRegionY = DataClient.GetClient.GetInt();
            Par.CameraRegionWidth = DataClient.GetClient.GetInt();
            Par.CameraRegionHeight = DataClient.GetClient.GetInt();
            Par.BorderLeft = DataClient.GetClient.GetInt();
            Par.BorderRight = DataClient.GetClient.GetInt();
            Par.BorderTop = DataClient.GetClient.GetInt();
            Par.BorderBottom = DataClient.GetClient.GetInt();

            Par.MinLen = DataClient.GetClient.GetInt();
            Par.MaxLen = DataClient.GetClient.GetInt();
            Par.MinAngle = DataClient.GetClient.GetInt();
            Par.MaxAngle = DataClient.GetClient.GetInt();
            Par.MaxGap = DataClient.GetClient.GetInt();
            Par.ThreShold = DataClient.GetClient.GetInt();
            Par.AngleTolerance = DataClient.GetClient.GetInt();
            Par.LinesDistance = DataClient.GetClient.GetIntD(10);
            Par.LinesParallelism = DataClient.GetClient.GetIntD(10);

            Par.BorderColorBlue = DataClient.GetClient.GetByte();
            Par.BorderColorGreen = DataClient.GetClient.GetByte();
            Par.BorderColorRed = DataClient.GetClient.GetByte();

            return PxEthClient.PxEthClientResult.CommandOk;
        }
        //-------------------------------------------------------------------
        public static PxEthClient.PxEthClientResult Get(out GenericLinesDataGet[] Data)
        {
            // Flag 0 returns line results without an image, so _ImageOut is not updated.
            return _Get(out Data, 0);
        }
        //-------------------------------------------------------------------
        public static PxEthClient.PxEthClientResult Get(out GenericLinesDataGet[] Data, out ImageSource CameraImage, bool PrintData)
        {
            PxEthClient.PxEthClientResult Res;
            // PrintData picks flag 2 over flag 1. With either flag, an image is read after the
            // records.
            if (PrintData) Res = _Get(out Data, 2); else Res = _Get(out Data, 1);
            // Returns the static image after the call. After a failure, this is the previous
            // image, or null if none was ever read.
            CameraImage = _ImageOut;
            return Res;
        }
        //-------------------------------------------------------------------
        private static PxEthClient.PxEthClientResult _Get(out GenericLinesDataGet[] _Data, int _GetImage)
        {
            // Stays null when the reply has zero records or the call returns an error.
            _Data = null;

            DataClient.GetClient.DataSend[0] = 26;
            DataClient.GetClient.DataSend[1] = (byte)ClientCommandsParms.ACQ;
            DataClient.GetClient.DataSend[2] = (byte)_GetImage;

            if (!DataClient.GetClient.SendEth(DataClient.GetClient.DataSend, 3)) return PxEthClient.PxEthClientResult.SendError;
            int TL = DataClient.GetClient.ReadEth();

            if (TL == -1) return PxEthClient.PxEthClientResult.ReceiveError;
            if (DataClient.GetClient.DataReceived[(int)DataClient.GetClient.EthDataPosition.Command] != 26) return PxEthClient.PxEthClientResult.CommandError;

            DataClient.GetClient.DataPointer = 5;
            // Reply from offset 5: the scale factor with factor 100000000, the record count, the
            // records, and then the optional image.
            double ScaleFactor = DataClient.GetClient.GetIntD(100000000);

            int OKSize = DataClient.GetClient.GetInt();

            if (OKSize != 0)
            {
                _Data = new GenericLinesDataGet[OKSize];

                for (int i = 0; i < OKSize; i++)
                {
                    _Data[i] = new GenericLinesDataGet();

                    // Each line record holds four plain ints (x1, y1, x2, y2), followed by length
                    // and angle decoded with factor 10.
                    int p1x = DataClient.GetClient.GetInt();
                    int p1y = DataClient.GetClient.GetInt();

                    int p2x = DataClient.GetClient.GetInt();
                    int p2y = DataClient.GetClient.GetInt();

                    _Data[i].Len = DataClient.GetClient.GetIntD(10);
                    _Data[i].Angle = DataClient.GetClient.GetIntD(10);
                    _Data[i].ScaleFactor = ScaleFactor;

                    // The integer endpoints become System.Windows.Point values with double
                    // coordinates; for example, 120 and 45 become Point(120.0, 45.0).
                    _Data[i].P1 = new Point(p1x, p1y);
                    _Data[i].P2 = new Point(p2x, p2y);
                }
            }

            // The image is read only after every record, as in the circle detector.
            if (_GetImage > 0) _ImageOut = DataClient.GetClient.GetImage();

            return PxEthClient.PxEthClientResult.CommandOk;

        }
        //-------------------------------------------------------------------
    }

    //-------------------------------------------------------------------
    //-------------------------------------------------------------------
    //-------------------------------------------------------------------
    public class GenericLinesDataGet
    {
        /// <summary>
        /// Whole-number endpoints taken from the int wire values. Len and Angle are decoded with
        /// factor 10, and ScaleFactor is shared by every record of one reply.
        /// </summary>
        public Point P1;
        public Point P2;

        public double Len;
        public double Angle;
        public double ScaleFactor;

    }
    //-------------------------------------------------------------------
    //-------------------------------------------------------------------
    //-------------------------------------------------------------------
    public class GenericLinesPar
    {
        /// <summary>
        /// Parameters for the line detector, sent by SetPar and filled by ReadPar.
        /// </summary>
        public int CameraRegionX;
        public int CameraRegionY;
        public int CameraRegionWidth;
        public int CameraRegionHeight;
        public int BorderLeft;
        public int BorderRight;
        public int BorderTop;
        public int BorderBottom;
        public byte BorderColorRed;
        public byte BorderColorGreen;
        public byte BorderColorBlue;

        public int MinLen;
        public int MaxLen;
        public int MinAngle;
        public int MaxAngle;
        public int MaxGap;
        public int ThreShold;
        public int AngleTolerance;
        public double LinesDistance;
        public double LinesParallelism;

        public GenericLinesPar()
        {
            // Same border-colour, CameraRegionWidth and BorderLeft defaults as the circle
            // parameters. The other region and border ints stay 0.
            BorderColorRed = 255;
            BorderColorGreen = 255;
            BorderColorBlue = 255;
            CameraRegionWidth = -1;
            BorderLeft = -1;

            // The default angle window runs from MinAngle 0 to MaxAngle 180. ReadPar replaces
            // every one of these values when it succeeds.
            MinLen = 40;
            MaxLen = 10000;
            MinAngle = 0;
            MaxAngle = 180;
            MaxGap = 4;
            ThreShold = 40;
            LinesParallelism = 10;
            AngleTolerance = 10;
            LinesDistance = 5;
        }
    }
    //-------------------------------------------------------------------
    //-------------------------------------------------------------------
}
