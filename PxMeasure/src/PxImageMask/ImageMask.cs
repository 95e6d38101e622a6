/*
 * Sends image-mask settings to the device and reads them back through the shared Ethernet client,
 * using command number 19. SetPar and ReadPar both use the client's single DataSend buffer and
 * DataPointer. Each one sends a request, waits for one reply with ReadEth, and accepts it only if
 * the reply's command byte echoes 19. The ImageMaskPar fields travel in one fixed order: four
 * ints, then three bytes, then the mask string. ReadPar decodes them in that same order, so adding
 * or moving a field means changing both methods together with the device side.
 */
using System;
using System.Text;

//Conventions used in this file:
//_Variable: parameter in function

namespace PxImageMask
{
    public static class ImageMask
    {
        /// <summary>
        /// Returns SendError, ReceiveError or CommandError at the first failing step. It returns
        /// CommandOk only once the echoed command matches; nothing in the reply past the command
        /// byte is examined.
        /// </summary>
        public static PxEthClientLib.PxEthClient.PxEthClientResult SetPar(ImageMaskPar Par) //sets up the configurations
        {
            PxEthClientLib.DataClient.GetClient.DataSend[0] = 19;       //Command sequence
            PxEthClientLib.DataClient.GetClient.DataSend[1] = (byte)PxEthClientLib.ClientCommandsParms.SET;        //Set, not Get parameters
            PxEthClientLib.DataClient.GetClient.DataPointer = 2;        //next byte to be sent

            // Each Set call writes at DataPointer, and DataPointer is then used as the send
            // length. These calls must therefore run after the two header bytes are written and
            // before SendEth.
            PxEthClientLib.DataClient.GetClient.SetInt(Par.CameraRegionX);
            PxEthClientLib.DataClient.GetClient.SetInt(Par.CameraRegionY);
            PxEthClientLib.DataClient.GetClient.SetInt(Par.CameraRegionWidth);
            PxEthClientLib.DataClient.GetClient.SetInt(Par.CameraRegionHeight);
            PxEthClientLib.DataClient.GetClient.SetByte(Par.ImageMaskEnable);
            PxEthClientLib.DataClient.GetClient.SetByte(Par.UseImageMaskLastFrame);
            PxEthClientLib.DataClient.GetClient.SetByte(Par.ImageMaskMode);
            PxEthClientLib.DataClient.GetClient.SetString(Par.MaskImage);

            if (!PxEthClientLib.DataClient.GetClient.SendEth(PxEthClientLib.DataClient.GetClient.DataSend, PxEthClientLib.DataClient.GetClient.DataPointer)) return PxEthClientLib.PxEthClient.PxEthClientResult.SendError;

            int RXcount = PxEthClientLib.DataClient.GetClient.ReadEth();
            if (RXcount == -1) return PxEthClientLib.PxEthClient.PxEthClientResult.ReceiveError;

            if (PxEthClientLib.DataClient.GetClient.DataReceived[(int)PxEthClientLib.DataClient.GetClient.EthDataPosition.Command] != 19) return PxEthClientLib.PxEthClient.PxEthClientResult.CommandError;
            return PxEthClientLib.PxEthClient.PxEthClientResult.CommandOk;
        }

        //-----------------------------------------------------------------

        public static PxEthClientLib.PxEthClient.PxEthClientResult ReadPar(out ImageMaskPar Par)
        {
            // Par is created before any I/O, so the out value is a default-filled object and not
            // null even when an error return follows.
            Par = new ImageMaskPar();

            PxEthClientLib.DataClient.GetClient.DataSend[0] = 19;        //Command sequence
            PxEthClientLib.DataClient.GetClient.DataSend[1] = (byte)PxEthClientLib.ClientCommandsParms.GET;        //Get, not Set parameters

            // A GET request is only the two header bytes, so the length is a fixed 2 and not
            // DataPointer.
            if (!PxEthClientLib.DataClient.GetClient.SendEth(PxEthClientLib.DataClient.GetClient.DataSend, 2)) return PxEthClientLib.PxEthClient.PxEthClientResult.SendError;

            int RXcount = PxEthClientLib.DataClient.GetClient.ReadEth();
            if (RXcount == -1) return PxEthClientLib.PxEthClient.PxEthClientResult.ReceiveError;

            if (PxEthClientLib.DataClient.GetClient.DataReceived[(int)PxEthClientLib.DataClient.GetClient.EthDataPosition.Command] != 19) return PxEthClientLib.PxEthClient.PxEthClientResult.CommandError;

            // The reply payload is read from offset 5 onward; from here DataPointer serves as the
            // read position for the Get calls below.
            PxEthClientLib.DataClient.GetClient.DataPointer = 5;

            Par.CameraRegionX = PxEthClientLib.DataClient.GetClient.GetInt();
            Par.CameraRegionY = PxEthClientLib.DataClient.GetClient.GetInt();
            Par.CameraRegionWidth = PxEthClientLib.DataClient.GetClient.GetInt();
            Par.CameraRegionHeight = PxEthClientLib.DataClient.GetClient.GetInt();
            Par.ImageMaskEnable = PxEthClientLib.DataClient.GetClient.GetByte();
            Par.UseImageMaskLastFrame = PxEthClientLib.DataClient.GetClient.GetByte();
            Par.ImageMaskMode = PxEthClientLib.DataClient.GetClient.GetByte();
            Par.MaskImage = PxEthClientLib.DataClient.GetClient.GetString();

            return PxEthClientLib.PxEthClient.PxEthClientResult.CommandOk;
        }

    }

    #region Imported Structures
    public class ImageMaskPar
    {
        /// <summary>
        /// Width starts at -1 while the other region values start at 0. UseImageMaskLastFrame is
        /// left at the byte default 0.
        /// </summary>
        public ImageMaskPar()
        {
            MaskImage = "";
            ImageMaskMode = 0;
            ImageMaskEnable = 0;
            CameraRegionWidth = -1;
        }

        public int CameraRegionX;
        public int CameraRegionY;
        public int CameraRegionWidth;
        public int CameraRegionHeight;
        public Byte ImageMaskEnable;
        public Byte UseImageMaskLastFrame;
        public Byte ImageMaskMode;
        public string MaskImage;
    };

    #endregion

}
