/*
 * Controls the remote detector addressed by command code 15 through the shared GetClient buffers.
 * SetPar packs each object's region, region type, thresholds and colour channel behind a SET
 * header. ReadPar sends GET and unpacks the same records in the same order. The Get overloads send
 * ACQ with an image mode and turn one status byte per object into AcqOk flags. Every reply must
 * carry code 15 in its Command position. The most recent camera image is held in a static field
 * that both Get overloads read.
 */
using System;
using System.Windows.Media;
using PxEthClientLib;
using PxEthClientLib.DataClient;

namespace PxDetector
{
    public static class ContrastDetector
    {
        /// <summary>
        /// Static image cache. It is shared by every caller and is overwritten only by _Get when an
        /// image mode above 0 is used.
        /// </summary>
        static ImageSource _ImageOut;

        public static PxEthClient.PxEthClientResult SetPar(
                ContrastDetectorPar[] Par)
        {
            // Null and zero-length arrays both give NoObjectsConfigured without touching the link.
            if (Par == null) return PxEthClient.PxEthClientResult.NoObjectsConfigured;
            if (Par.Length == 0) return PxEthClient.PxEthClientResult.NoObjectsConfigured;

            GetClient.DataSend[0] = 15;
            GetClient.DataSend[1] = (byte)ClientCommandsParms.SET;
            // The count is cast to a byte, so 300 objects would be announced as 44 while all 300
            // records are still written.
            GetClient.DataSend[2] = (byte)(Par.Length);
            // Writing resumes after the code, sub-command and count bytes, and SendEth uses
            // DataPointer as the length.
            GetClient.DataPointer=3;

            for (int _i = 0; _i < Par.Length; _i++)
            {
                // Any object whose region is not exactly four ints aborts the request unsent.
                if (Par[_i].ParRegion.Length != 4)
                    return PxEthClient.PxEthClientResult.ParametersError;
                for (int _j = 0; _j < 4; _j++)
                        GetClient.SetInt(Par[_i].ParRegion[_j]);
                // These fields follow the four region ints in this exact order, and ReadPar
                // depends on it.
                GetClient.SetByte(Par[_i].TypeRegion);
                GetClient.SetByte(Par[_i].ThMin);
                GetClient.SetByte(Par[_i].ThMax);
                GetClient.SetByte(Par[_i].RGBchannel);
            }

            if (!GetClient.SendEth(GetClient.DataSend, GetClient.DataPointer))
                return PxEthClient.PxEthClientResult.SendError;

            // A -1 from ReadEth means no reply. A reply whose Command byte is not 15 is treated as
            // a command error.
            int _retn = GetClient.ReadEth();
            if (_retn == -1) return PxEthClient.PxEthClientResult.ReceiveError;
            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != 15)
                return PxEthClient.PxEthClientResult.CommandError;

            return PxEthClient.PxEthClientResult.CommandOk;
        }

        public static PxEthClient.PxEthClientResult ReadPar(
                out ContrastDetectorPar[] Par)
        {
            Par = null;

            GetClient.DataSend[0] = 15;
            GetClient.DataSend[1] = (byte)ClientCommandsParms.GET;

            if (!GetClient.SendEth(GetClient.DataSend, 2))
                return PxEthClient.PxEthClientResult.SendError;

            int _retn = GetClient.ReadEth();
            if (_retn == -1) return PxEthClient.PxEthClientResult.ReceiveError;
            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != 15)
                return PxEthClient.PxEthClientResult.CommandError;

            // The reply parse starts at offset 5, where the object count is stored.
            GetClient.DataPointer = 5;
            Byte _nObj = GetClient.GetByte();
            // When the count is zero, Par is left null.
            if (_nObj == 0) return PxEthClient.PxEthClientResult.NoObjectsConfigured;

            Par = new ContrastDetectorPar[_nObj];

            for (int _j = 0; _j < _nObj; _j++)
            {
                Par[_j] = new ContrastDetectorPar();

                // Four ints are read per object because the constructor sizes ParRegion to four.
                for (int _i = 0; _i < Par[_j].ParRegion.Length; _i++)
                    Par[_j].ParRegion[_i] = 
                        GetClient.GetInt();
                Par[_j].TypeRegion = GetClient.GetByte();
                Par[_j].ThMin = GetClient.GetByte();
                Par[_j].ThMax = GetClient.GetByte();
                Par[_j].RGBchannel = GetClient.GetByte();
            }

            return PxEthClient.PxEthClientResult.CommandOk;
        }

        public static PxEthClient.PxEthClientResult Get(out ContrastDetectorDataGet[] Data)
        {
            // Data only, with image mode 0.
            return _Get(out Data, 0);
        }

        public static PxEthClient.PxEthClientResult Get(out ContrastDetectorDataGet[] Data,
                                                        out ImageSource CameraImage, bool PrintData)
        {
            PxEthClient.PxEthClientResult retn;
            // PrintData selects mode 2 and its absence selects mode 1. Both fetch an image.
            if (PrintData) retn = _Get(out Data, 2);
            else retn = _Get(out Data, 1);

            // The image is copied from the cache, so it may be stale or null when _Get returned
            // before reading one.
            CameraImage = _ImageOut;
            return retn;
        }

        static PxEthClient.PxEthClientResult _Get(out ContrastDetectorDataGet[] _Data,
                                                  int _GetImage)
        {
            _Data = null;

            GetClient.DataSend[0] = 15;
            GetClient.DataSend[1] = (byte)ClientCommandsParms.ACQ;
            // The image mode travels as the third request byte.
            GetClient.DataSend[2] = (byte)_GetImage;

            if (!GetClient.SendEth(GetClient.DataSend, 3))
                return PxEthClient.PxEthClientResult.SendError;

            int _retn = GetClient.ReadEth();
            if (_retn == -1) return PxEthClient.PxEthClientResult.ReceiveError;
            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != 15)
                return PxEthClient.PxEthClientResult.CommandError;

            GetClient.DataPointer = 5;
            Byte _nObj = GetClient.GetByte();
            // A requested image is still read when no objects exist, so the cache is refreshed
            // even on NoObjectsConfigured.
            if (_nObj == 0) { if (_GetImage > 0) _ImageOut = GetClient.GetImage(); return PxEthClient.PxEthClientResult.NoObjectsConfigured; }

            _Data = new ContrastDetectorDataGet[_nObj];

            for (int _j = 0; _j < _nObj; _j++)
            {
                _Data[_j] = new ContrastDetectorDataGet();

                // A status byte of zero marks that object's acquisition as failed, and any other
                // value marks it as succeeded.
                Byte btAux = GetClient.GetByte();
                if (btAux == 0)
                    _Data[_j].AcqOk = false;
                else _Data[_j].AcqOk = true;
            }

            // The image follows the per-object status bytes in the reply.
            if(_GetImage > 0)
                _ImageOut = GetClient.GetImage();

            return PxEthClient.PxEthClientResult.CommandOk;
        }
    }
}
