/*
 * Sends and fetches one block of image-filter settings over the shared DataClient connection,
 * using command code 1. SetPar writes a two-byte header, serializes every FilterPar field into the
 * shared send buffer in a fixed order, sends it, and then checks the reply's command byte. ReadPar
 * sends only the header with GET and parses the reply payload, in that same order, into a new
 * FilterPar. Both methods use the one DataClient.GetClient send buffer, receive buffer and
 * DataPointer cursor, so each call must finish its send and read before another call starts.
 */
using PxEthClientLib;
using DataClient = PxEthClientLib.DataClient;
using System.Windows;

namespace PxEthClientGeneral
{
    public static class Filtering
    {
        //-------------------------------------------------------------------
        public static PxEthClient.PxEthClientResult SetPar(FilterPar Par)
        {
            // The packet carries exactly 12 filter-position bytes, which matches the array
            // FilterPar's constructor creates. Any other length is refused before the shared
            // buffer is touched. A null FilterPosition array throws NullReferenceException here
            // instead of returning an error result.
            if (Par.FilterPosition.Length != 12) return PxEthClient.PxEthClientResult.ParametersError;

            // Byte 0 is the command code (1 for filtering) and byte 1 selects the operation. The
            // reply is accepted later only if its command byte echoes the same 1.
            DataClient.GetClient.DataSend[0] = 1;
            DataClient.GetClient.DataSend[1] = (byte)ClientCommandsParms.SET;

            // The payload starts right after the two header bytes. SendEth is given DataPointer as
            // the packet length, so the Set calls below must leave it at the end of the payload.
            DataClient.GetClient.DataPointer = 2;

            DataClient.GetClient.SetInt(Par.Gaussian);
            DataClient.GetClient.SetInt(Par.Blur);
            DataClient.GetClient.SetInt(Par.MedianBlur);
            DataClient.GetClient.SetInt(Par.Laplacian);
            DataClient.GetClient.SetInt(Par.Erode);
            DataClient.GetClient.SetInt(Par.Dilate);
            // Gamma and Alpha are doubles sent through SetIntD with factor 10. ReadPar decodes
            // them with GetIntD(10), so the factor must stay the same on both sides.
            DataClient.GetClient.SetIntD(Par.Gamma, 10);
            DataClient.GetClient.SetInt(Par.GrayImage);

            DataClient.GetClient.SetInt(Par.ThresHoldType);
            DataClient.GetClient.SetInt(Par.ThreSholdValue);
            DataClient.GetClient.SetInt(Par.ThreSholdMaxValue);
            DataClient.GetClient.SetInt(Par.AdaptiveParam1);
            DataClient.GetClient.SetInt(Par.CannyThreShold1);
            DataClient.GetClient.SetInt(Par.CannyThreShold2);

            DataClient.GetClient.SetIntD(Par.Alpha, 10);
            DataClient.GetClient.SetInt(Par.Beta);
            DataClient.GetClient.SetInt(Par.EqualizeHist);

            DataClient.GetClient.SetInt(Par.MorphologyType);
            DataClient.GetClient.SetInt(Par.MorphologySize);
            DataClient.GetClient.SetInt(Par.MorphologyIterations);

            // The colour bounds and the remaining fields go as single bytes. The order of every
            // field here must match ReadPar exactly, because nothing in the packet labels the
            // values.
            DataClient.GetClient.SetByte(Par.Rmin);
            DataClient.GetClient.SetByte(Par.Rmax);
            DataClient.GetClient.SetByte(Par.Gmin);
            DataClient.GetClient.SetByte(Par.Gmax);
            DataClient.GetClient.SetByte(Par.Bmin);
            DataClient.GetClient.SetByte(Par.Bmax);
            DataClient.GetClient.SetByte(Par.Hmin);
            DataClient.GetClient.SetByte(Par.Hmax);
            DataClient.GetClient.SetByte(Par.Smin);
            DataClient.GetClient.SetByte(Par.Smax);
            DataClient.GetClient.SetByte(Par.Vmin);
            DataClient.GetClient.SetByte(Par.Vmax);

            // Writes twelve bytes; the length check at the top guarantees that count.
            for (int i = 0; i < Par.FilterPosition.Length; i++) DataClient.GetClient.SetByte(Par.FilterPosition[i]);

            DataClient.GetClient.SetByte(Par.ErosionType);
            DataClient.GetClient.SetByte(Par.ErosionAnchor);
            DataClient.GetClient.SetByte(Par.DilateType);
            DataClient.GetClient.SetByte(Par.DilateAnchor);

            // Send failures and receive failures are reported as separate results. The reply
            // length TL is only tested against -1 and is not used otherwise.
            if (!DataClient.GetClient.SendEth(DataClient.GetClient.DataSend, DataClient.GetClient.DataPointer)) return PxEthClient.PxEthClientResult.SendError;
            int TL = DataClient.GetClient.ReadEth();

            if (TL == -1) return PxEthClient.PxEthClientResult.ReceiveError;
            if (DataClient.GetClient.DataReceived[(int)DataClient.GetClient.EthDataPosition.Command] != 1) return PxEthClient.PxEthClientResult.CommandError;

            return PxEthClient.PxEthClientResult.CommandOk;
        }
        //-------------------------------------------------------------------
        public static PxEthClient.PxEthClientResult ReadPar(out FilterPar Par)
        {
            // Created before any I/O, so the out parameter always holds an object with constructor
            // defaults, even when an error result is returned.
            Par = new FilterPar();

            DataClient.GetClient.DataSend[0] = 1;
            DataClient.GetClient.DataSend[1] = (byte)ClientCommandsParms.GET;

            // A GET request is just the two header bytes, so its length is fixed at 2 instead of
            // being taken from DataPointer.
            if (!DataClient.GetClient.SendEth(DataClient.GetClient.DataSend, 2)) return PxEthClient.PxEthClientResult.SendError;
            int TL = DataClient.GetClient.ReadEth();

            if (TL == -1) return PxEthClient.PxEthClientResult.ReceiveError;
            if (DataClient.GetClient.DataReceived[(int)DataClient.GetClient.EthDataPosition.Command] != 1) return PxEthClient.PxEthClientResult.CommandError;

            // Reply values start at offset 5 and are read in the same sequence SetPar writes them.
            // Each consecutive Get call moves on to the next value through the shared DataPointer.
            DataClient.GetClient.DataPointer = 5;
            Par.Gaussian = DataClient.GetClient.GetInt();
            Par.Blur = DataClient.GetClient.GetInt();
            Par.MedianBlur = DataClient.GetClient.GetInt();
            Par.Laplacian = DataClient.GetClient.GetInt();
            Par.Erode = DataClient.GetClient.GetInt();
            Par.Dilate = DataClient.GetClient.GetInt();
            Par.Gamma = DataClient.GetClient.GetIntD(10);
            Par.GrayImage = DataClient.GetClient.GetInt();

            Par.ThresHoldType = DataClient.GetClient.GetInt();
            Par.ThreSholdValue = DataClient.GetClient.GetInt();
            Par.ThreSholdMaxValue = DataClient.GetClient.GetInt();
            Par.AdaptiveParam1 = DataClient.GetClient.GetInt();
            Par.CannyThreShold1 = DataClient.GetClient.GetInt();
            Par.CannyThreShold2 = DataClient.GetClient.GetInt();

            Par.Alpha = DataClient.GetClient.GetIntD(10);
            Par.Beta = DataClient.GetClient.GetInt();
            Par.EqualizeHist = DataClient.GetClient.GetInt();

            Par.MorphologyType = DataClient.GetClient.GetInt();
            Par.MorphologySize = DataClient.GetClient.GetInt();
            Par.MorphologyIterations = DataClient.GetClient.GetInt();

            Par.Rmin = DataClient.GetClient.GetByte();
            Par.Rmax = DataClient.GetClient.GetByte();
            Par.Gmin = DataClient.GetClient.GetByte();
            Par.Gmax = DataClient.GetClient.GetByte();
            Par.Bmin = DataClient.GetClient.GetByte();
            Par.Bmax = DataClient.GetClient.GetByte();
            Par.Hmin = DataClient.GetClient.GetByte();
            Par.Hmax = DataClient.GetClient.GetByte();
            Par.Smin = DataClient.GetClient.GetByte();
            Par.Smax = DataClient.GetClient.GetByte();
            Par.Vmin = DataClient.GetClient.GetByte();
            Par.Vmax = DataClient.GetClient.GetByte();

            // Fills the 12-byte array the constructor allocated, overwriting its default values 0
            // to 11.
            for (int i = 0; i < Par.FilterPosition.Length; i++) Par.FilterPosition[i] = DataClient.GetClient.GetByte();

            Par.ErosionType = DataClient.GetClient.GetByte();
            Par.ErosionAnchor = DataClient.GetClient.GetByte();
            Par.DilateType = DataClient.GetClient.GetByte();
            Par.DilateAnchor = DataClient.GetClient.GetByte();

            return PxEthClient.PxEthClientResult.CommandOk;
        }
        //-------------------------------------------------------------------
    }

    /// <summary>
    /// Public, unchecked fields exchanged by Filtering.SetPar and ReadPar. Only FilterPosition's
    /// length is enforced, and SetPar is what enforces it.
    /// </summary>
    public class FilterPar
    {
        public int Gaussian;
        public int Blur;
        public int MedianBlur;
        public int Laplacian;
        public int Erode;
        public int Dilate;

        /// <summary>
        /// Gamma and Alpha are the only doubles here. They cross the wire with factor 10 through
        /// SetIntD and GetIntD.
        /// </summary>
        public double Gamma;

        public int GrayImage;

        public int ThresHoldType;
        public int ThreSholdValue;
        public int ThreSholdMaxValue;
        public int AdaptiveParam1;
        public int CannyThreShold1;
        public int CannyThreShold2;

        public double Alpha;
        public int Beta;
        public int EqualizeHist;

        public int MorphologyType;
        public int MorphologySize;
        public int MorphologyIterations;

        /// <summary>
        /// These twelve bounds are sent as bytes, so the type keeps each one within 0 to 255.
        /// </summary>
        public byte Rmin;
        public byte Rmax;
        public byte Gmin;
        public byte Gmax;
        public byte Bmin;
        public byte Bmax;
        public byte Hmin;
        public byte Hmax;
        public byte Smin;
        public byte Smax;
        public byte Vmin;
        public byte Vmax;

        public byte ErosionType;
        public byte ErosionAnchor;

        public byte DilateType;
        public byte DilateAnchor;

        /// <summary>
        /// Must hold exactly 12 entries, or SetPar rejects the whole block with ParametersError.
        /// </summary>
        public byte[] FilterPosition;

        public FilterPar()
        {
            // Defaults to the sequence 0, 1, ..., 11, one distinct value per position.
            FilterPosition = new byte[12];
            for (int i = 0; i < FilterPosition.Length; i++) FilterPosition[i] = (byte)i;
        }

    }

}
