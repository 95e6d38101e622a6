/*
 * Operates the remote detector identified by command code 14 over the shared GetClient connection.
 * SetPar sends region, grey-level range, threshold and channel settings for each object. ReadPar
 * requests them back and decodes them in the same sequence. The Get overloads start an
 * acquisition, collect one success flag per object and can also fetch a camera image into a static
 * cache. Each exchange is one send followed by one ReadEth, and the reply must echo code 14. This
 * detector's records carry two more bytes than the other detectors' records, GrayMinValue and
 * GrayMaxValue.
 */
using System;
using System.Windows.Media;
using PxEthClientLib;
using PxEthClientLib.DataClient;

namespace PxDetector
{
    public static class GrayDetector
    {
        /// <summary>
        /// Holds the last image fetched. It changes only when _Get reads an image and is returned
        /// by the image overload of Get.
        /// </summary>
        static ImageSource _ImageOut;

        public static PxEthClient.PxEthClientResult SetPar(
                GrayDetectorPar[] Par)
        {
            // With no array or an empty array, the method returns before writing to the shared
            // buffer.
            if (Par == null) return PxEthClient.PxEthClientResult.NoObjectsConfigured;
            if (Par.Length == 0) return PxEthClient.PxEthClientResult.NoObjectsConfigured;

            GetClient.DataSend[0] = 14;
            GetClient.DataSend[1] = (byte)ClientCommandsParms.SET;
            // The object count is a single byte, so values above 255 wrap: 257 would be sent as 1.
            GetClient.DataSend[2] = (byte)(Par.Length);
            // Records start after the three header bytes, and DataPointer later gives the send
            // length.
            GetClient.DataPointer=3;

            for (int _i = 0; _i < Par.Length; _i++)
            {
                // A region that is not exactly four ints stops the request before anything is
                // sent, although earlier records are already in DataSend.
                if (Par[_i].ParRegion.Length != 4)
                    return PxEthClient.PxEthClientResult.ParametersError;
                for (int _j = 0; _j < 4; _j++)
                        GetClient.SetInt(Par[_i].ParRegion[_j]);
                // Each record has six bytes after the four region ints, in this order: region
                // type, grey minimum, grey maximum, threshold minimum, threshold maximum, channel.
                // ReadPar mirrors this order.
                GetClient.SetByte(Par[_i].TypeRegion);
                GetClient.SetByte(Par[_i].GrayMinValue);
                GetClient.SetByte(Par[_i].GrayMaxValue);
                GetClient.SetByte(Par[_i].ThMin);
                GetClient.SetByte(Par[_i].ThMax);
                GetClient.SetByte(Par[_i].RGBchannel);
            }

            if (!GetClient.SendEth(GetClient.DataSend, GetClient.DataPointer))
                return PxEthClient.PxEthClientResult.SendError;

            // -1 from ReadEth is a receive failure, and a Command byte other than 14 is a command
            // error.
            int _retn = GetClient.ReadEth();
            if (_retn == -1) return PxEthClient.PxEthClientResult.ReceiveError;
            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != 14)
                return PxEthClient.PxEthClientResult.CommandError;

            return PxEthClient.PxEthClientResult.CommandOk;
        }

        public static PxEthClient.PxEthClientResult ReadPar(
                out GrayDetectorPar[] Par)
        {
            Par = null;

            GetClient.DataSend[0] = 14;
            GetClient.DataSend[1] = (byte)ClientCommandsParms.GET;

            if (!GetClient.SendEth(GetClient.DataSend, 2))
                return PxEthClient.PxEthClientResult.SendError;

            int _retn = GetClient.ReadEth();
            if (_retn == -1) return PxEthClient.PxEthClientResult.ReceiveError;
            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != 14)
                return PxEthClient.PxEthClientResult.CommandError;

            // The object count is at reply offset 5, and the records follow it.
            GetClient.DataPointer = 5;
            Byte _nObj = GetClient.GetByte();
            // Zero objects leaves Par null.
            if (_nObj == 0) return PxEthClient.PxEthClientResult.NoObjectsConfigured;

            Par = new GrayDetectorPar[_nObj];

            for (int _j = 0; _j < _nObj; _j++)
            {
                Par[_j] = new GrayDetectorPar();

                // The four-slot ParRegion from the constructor sets how many ints are read.
                for (int _i = 0; _i < Par[_j].ParRegion.Length; _i++)
                    Par[_j].ParRegion[_i] = 
                        GetClient.GetInt();
                Par[_j].TypeRegion = GetClient.GetByte();
                // The grey range is read between the region type and the thresholds, matching the
                // order SetPar writes.
                Par[_j].GrayMinValue = GetClient.GetByte();
                Par[_j].GrayMaxValue = GetClient.GetByte();
                Par[_j].ThMin = GetClient.GetByte();
                Par[_j].ThMax = GetClient.GetByte();
                Par[_j].RGBchannel = GetClient.GetByte();
            }

            return PxEthClient.PxEthClientResult.CommandOk;
        }

        public static PxEthClient.PxEthClientResult Get(out GrayDetectorDataGet[] Data)
        {
            // Mode 0 asks for results without an image.
            return _Get(out Data, 0);
        }

        public static PxEthClient.PxEthClientResult Get(out GrayDetectorDataGet[] Data,
                                                        out ImageSource CameraImage, bool PrintData)
        {
            PxEthClient.PxEthClientResult retn;
            // Mode 2 when PrintData is set, mode 1 otherwise. Both read an image from the reply.
            if (PrintData) retn = _Get(out Data, 2);
            else retn = _Get(out Data, 1);

            // This returns the cached image, which is from an earlier call, or null, if _Get
            // failed before reading one.
            CameraImage = _ImageOut;
            return retn;
        }

        static PxEthClient.PxEthClientResult _Get(out GrayDetectorDataGet[] _Data,
                                                  int _GetImage)
        {
            _Data = null;

            GetClient.DataSend[0] = 14;
            GetClient.DataSend[1] = (byte)ClientCommandsParms.ACQ;
            // The third request byte is the image mode.
            GetClient.DataSend[2] = (byte)_GetImage;

            if (!GetClient.SendEth(GetClient.DataSend, 3))
                return PxEthClient.PxEthClientResult.SendError;

            int _retn = GetClient.ReadEth();
            if (_retn == -1) return PxEthClient.PxEthClientResult.ReceiveError;
            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != 14)
                return PxEthClient.PxEthClientResult.CommandError;

            GetClient.DataPointer = 5;
            Byte _nObj = GetClient.GetByte();
            // Even with no objects configured, a requested image is consumed and cached before
            // returning.
            if (_nObj == 0) { if (_GetImage > 0) _ImageOut = GetClient.GetImage(); return PxEthClient.PxEthClientResult.NoObjectsConfigured; }

            _Data = new GrayDetectorDataGet[_nObj];

            for (int _j = 0; _j < _nObj; _j++)
            {
                _Data[_j] = new GrayDetectorDataGet();

                // Each object has one status byte. Zero means the acquisition failed, and anything
                // else means it succeeded.
                Byte btAux = GetClient.GetByte();
                if (btAux == 0)
                    _Data[_j].AcqOk = false;
                else _Data[_j].AcqOk = true;
            }

            // The image comes after every status byte, so it is read last.
            if(_GetImage > 0)
                _ImageOut = GetClient.GetImage();

            return PxEthClient.PxEthClientResult.CommandOk;
        }
    }
}
