/*
 * Drives the remote detector selected by command code 16 over the shared GetClient link. SetPar
 * serialises a list of region and threshold settings into one request. ReadPar fetches the stored
 * list and rebuilds it in the same field order. The Get overloads trigger an acquisition and
 * return a success flag for each object. Each call fills GetClient.DataSend, sends it, reads one
 * reply with ReadEth and checks that the reply echoes code 16 before parsing. The GetClient
 * buffers and DataPointer are shared with the other detector classes, so one request must complete
 * before the next begins.
 */
using System;
using System.Windows.Media;
using PxEthClientLib;
using PxEthClientLib.DataClient;

namespace PxDetector
{
    public static class BrightnessDetector
    {
        /// <summary>
        /// Last image read by _Get. It is replaced only when an image is requested, so it keeps a
        /// frame from an earlier call until the next image read.
        /// </summary>
        static ImageSource _ImageOut;

        public static PxEthClient.PxEthClientResult SetPar(
                BrightnessDetectorPar[] Par)
        {
            // A null or empty list is rejected before anything is written or sent.
            if (Par == null) return PxEthClient.PxEthClientResult.NoObjectsConfigured;
            if (Par.Length == 0) return PxEthClient.PxEthClientResult.NoObjectsConfigured;

            // The request header is detector code, SET sub-command, then the object count as a
            // single byte, so counts above 255 wrap (256 is sent as 0).
            GetClient.DataSend[0] = 16;
            GetClient.DataSend[1] = (byte)ClientCommandsParms.SET;
            GetClient.DataSend[2] = (byte)(Par.Length);
            // Fields are written after the three header bytes, and the send length below is taken
            // from DataPointer.
            GetClient.DataPointer=3;

            for (int _i = 0; _i < Par.Length; _i++)
            {
                // Returning here leaves DataSend partly overwritten, but nothing is sent.
                if (Par[_i].ParRegion.Length != 4)
                    return PxEthClient.PxEthClientResult.ParametersError;
                for (int _j = 0; _j < 4; _j++)
                        GetClient.SetInt(Par[_i].ParRegion[_j]);
                // The order of these writes is the record layout that ReadPar reads back field by
                // field.
                GetClient.SetByte(Par[_i].TypeRegion);
                GetClient.SetByte(Par[_i].ThMin);
                GetClient.SetByte(Par[_i].ThMax);
                GetClient.SetByte(Par[_i].RGBchannel);
            }

            if (!GetClient.SendEth(GetClient.DataSend, GetClient.DataPointer))
                return PxEthClient.PxEthClientResult.SendError;

            // ReadEth returning -1 means no reply arrived. Otherwise the Command byte must echo 16
            // before the reply is accepted.
            int _retn = GetClient.ReadEth();
            if (_retn == -1) return PxEthClient.PxEthClientResult.ReceiveError;
            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != 16)
                return PxEthClient.PxEthClientResult.CommandError;

            return PxEthClient.PxEthClientResult.CommandOk;
        }

        public static PxEthClient.PxEthClientResult ReadPar(
                out BrightnessDetectorPar[] Par)
        {
            Par = null;

            GetClient.DataSend[0] = 16;
            GetClient.DataSend[1] = (byte)ClientCommandsParms.GET;

            if (!GetClient.SendEth(GetClient.DataSend, 2))
                return PxEthClient.PxEthClientResult.SendError;

            int _retn = GetClient.ReadEth();
            if (_retn == -1) return PxEthClient.PxEthClientResult.ReceiveError;
            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != 16)
                return PxEthClient.PxEthClientResult.CommandError;

            // The object count sits at offset 5 of the reply, and the records follow it.
            GetClient.DataPointer = 5;
            Byte _nObj = GetClient.GetByte();
            // Par stays null when the detector reports zero objects.
            if (_nObj == 0) return PxEthClient.PxEthClientResult.NoObjectsConfigured;

            Par = new BrightnessDetectorPar[_nObj];

            for (int _j = 0; _j < _nObj; _j++)
            {
                Par[_j] = new BrightnessDetectorPar();

                // The bound is the four-element ParRegion created by the constructor, which
                // matches the four ints SetPar insists on.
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

        /// <summary>
        /// Mode 0 requests data only, so the stored image is not touched.
        /// </summary>
        public static PxEthClient.PxEthClientResult Get(out BrightnessDetectorDataGet[] Data)
        {
            return _Get(out Data, 0);
        }

        public static PxEthClient.PxEthClientResult Get(out BrightnessDetectorDataGet[] Data,
                                                        out ImageSource CameraImage, bool PrintData)
        {
            PxEthClient.PxEthClientResult retn;
            // Mode 2 requests the image plus data printing, and mode 1 requests the image alone.
            // Both make _Get read an image.
            if (PrintData) retn = _Get(out Data, 2);
            else retn = _Get(out Data, 1);

            // This is the static field, so after a send, receive or command error it is an earlier
            // call's image, or null if none was ever read.
            CameraImage = _ImageOut;
            return retn;
        }

        static PxEthClient.PxEthClientResult _Get(out BrightnessDetectorDataGet[] _Data,
                                                  int _GetImage)
        {
            _Data = null;

            GetClient.DataSend[0] = 16;
            GetClient.DataSend[1] = (byte)ClientCommandsParms.ACQ;
            // The third byte carries the image mode passed in by Get.
            GetClient.DataSend[2] = (byte)_GetImage;

            if (!GetClient.SendEth(GetClient.DataSend, 3))
                return PxEthClient.PxEthClientResult.SendError;

            int _retn = GetClient.ReadEth();
            if (_retn == -1) return PxEthClient.PxEthClientResult.ReceiveError;
            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != 16)
                return PxEthClient.PxEthClientResult.CommandError;

            GetClient.DataPointer = 5;
            Byte _nObj = GetClient.GetByte();
            // With no objects configured, a requested image is still read, so the caller gets a
            // fresh frame together with NoObjectsConfigured.
            if (_nObj == 0) { if (_GetImage > 0) _ImageOut = GetClient.GetImage(); return PxEthClient.PxEthClientResult.NoObjectsConfigured; }

            _Data = new BrightnessDetectorDataGet[_nObj];

            for (int _j = 0; _j < _nObj; _j++)
            {
                _Data[_j] = new BrightnessDetectorDataGet();

                // Each object has one status byte, and any nonzero value counts as success: 0
                // gives false, while 1 or 255 give true.
                Byte btAux = GetClient.GetByte();
                if (btAux == 0)
                    _Data[_j].AcqOk = false;
                else _Data[_j].AcqOk = true;
            }

            // The image is read after all status bytes, once the read position has moved past
            // them.
            if(_GetImage > 0)
                _ImageOut = GetClient.GetImage();

            return PxEthClient.PxEthClientResult.CommandOk;
        }
    }
}
