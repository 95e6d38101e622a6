/*
 * Runs circle detection on a camera frame or a supplied image and serves it over the Ethernet
 * command protocol. Detection filters the frame with the shared filtering settings temporarily
 * overridden, crops it to the configured region and border, and passes the crop to
 * GenericCirclesDetectorCs. Server picks a handler from byte 5 of the received message. _ReadPar
 * replies with every parameter, _SetPar overwrites them from the message, and _Get replies with
 * the conversion factor and the circles found, then optionally sends an image. Replies carry their
 * code in SendMessage[4] and their payload from index 5.
 */
using ImageDraw;
using NorreVo;
using Emgu.CV.Structure;
using Emgu.CV.CvEnum;
using PxVisionUtility;

namespace PxGenericDetector
{
    public class GenericCirclesDetector
    {
        /// <summary>
        /// Resolved through the director on each access, so values written by _SetPar are used by
        /// the next detection.
        /// </summary>
        public PxGenericCirclesDetection GenericCirclesDetectorCs => MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection;

        /// <summary>
        /// Shared by the public method and _FilterFrames; after a call it holds the frame as left
        /// by filtering and GetRegionAndBorder, and that frame is returned as Image.
        /// </summary>
        private Emgu.CV.Mat _Temp;

        private readonly PxVisionDirector.PxDirector MyVisionDirector;
        public GenericCirclesDetector(PxVisionDirector.PxDirector _MyVisionDirector)
        {
            MyVisionDirector = _MyVisionDirector;
        }

        public PxCore.PxVisionError GetGenericCirclesDetector(out PxGenericCircles[] CirclesFound, out Emgu.CV.Mat Image)
        {
            return GetGenericCirclesDetector(null, out CirclesFound, out Image);
        }
        public PxCore.PxVisionError GetGenericCirclesDetector(Emgu.CV.Mat InputImage, out PxGenericCircles[] CirclesFound, out Emgu.CV.Mat Image)
        {
            CirclesFound = null;
            Image = null;

            // With no input a new frame is captured; a capture that reports no error but yields
            // null becomes ImageCapturedNull, and CirclesFound stays null on every error return.
            if (InputImage == null)
            {
                var Error = MyVisionDirector.MyPxCamera.GetFrames(out _Temp);
                if (Error != PxCore.PxVisionError.VisionNoError) return Error;
                if (_Temp == null) return PxCore.PxVisionError.ImageCapturedNull;
            }
            else
            {
                // _Temp is not a copy, so the caller's image itself becomes the working frame and
                // the filtering that follows starts from it.
                _Temp = InputImage;
            }

            CirclesFound = _FilterFrames();
            Image = _Temp;
            return PxCore.PxVisionError.VisionNoError;

        }
        private PxGenericCircles[] _FilterFrames()
        {
            // The current settings are saved so they can be restored after this pass.
            // MyPxFiltering is shared, and leaving the overrides in place would change every later
            // StandardFilter call made by other code.
            int GrayImage = MyVisionDirector.MyPxCore.MyPxFiltering.GrayImage;
            int Laplacian = MyVisionDirector.MyPxCore.MyPxFiltering.Laplacian;
            int ThresholdPtr = MyVisionDirector.MyPxCore.MyPxFiltering.ThresholdPtr;
            double CannyThreShold1 = MyVisionDirector.MyPxCore.MyPxFiltering.CannyThreShold1;
            double CannyThreShold2 = MyVisionDirector.MyPxCore.MyPxFiltering.CannyThreShold2;

            // The overrides take effect only because they are set before StandardFilter runs and
            // undone right after it.
            MyVisionDirector.MyPxCore.MyPxFiltering.ThresholdPtr = -1;
            MyVisionDirector.MyPxCore.MyPxFiltering.GrayImage = 1;
            MyVisionDirector.MyPxCore.MyPxFiltering.Laplacian = 0;
            MyVisionDirector.MyPxCore.MyPxFiltering.CannyThreShold1 = 0;
            MyVisionDirector.MyPxCore.MyPxFiltering.CannyThreShold2 = 0;
            _Temp = MyVisionDirector.StandardFilter(_Temp);

            MyVisionDirector.MyPxCore.MyPxFiltering.GrayImage = GrayImage;
            MyVisionDirector.MyPxCore.MyPxFiltering.Laplacian = Laplacian;
            MyVisionDirector.MyPxCore.MyPxFiltering.CannyThreShold1 = CannyThreShold1;
            MyVisionDirector.MyPxCore.MyPxFiltering.CannyThreShold2 = CannyThreShold2;
            MyVisionDirector.MyPxCore.MyPxFiltering.ThresholdPtr = ThresholdPtr;

            // Detection runs on the image GetRegionAndBorder returns, while _Temp, passed by
            // reference, is what the caller receives as Image.
            var Temp = MyVisionDirector.GetRegionAndBorder(ref _Temp, GenericCirclesDetectorCs.CameraRegion, GenericCirclesDetectorCs.Border);
            var Circles = GenericCirclesDetectorCs.GetGenericCircles(Temp);
            return Circles;
        }

        internal void Server()
        {
            // The three checks are independent, so a byte 5 that matches none of the codes gets no
            // reply at all.
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (int)PxConstants.ProtocolValues.vGetParRead) _ReadPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (int)PxConstants.ProtocolValues.vGetParSet) _SetPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (int)PxConstants.ProtocolValues.vGetData) _Get();
        }

        private void _Get()
        {
            // Byte 6 of the request selects which image, if any, follows the data reply.
            var Show = MyVisionDirector.MyPxEthServer.ReceiveMessage[6];
            // A failed capture is answered with reply code 0.
            var Error = MyVisionDirector.MyGenericCirclesDetector.GetGenericCirclesDetector(out var Circles, out var Image);
            if (Error != PxCore.PxVisionError.VisionNoError)
            {
                MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)PxCommand.MainCommand.Error;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Generic Circles Get Data Error");
                return;
            }

            // Success reply: payload written from index 5, with each Set call advancing
            // BufferPointer, then sent up to that pointer.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = (int)PxConstants.Protocolie.PxGenericCirclesDetector;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;

            // The conversion factor goes first, scaled by 100000000, then the circle count, which
            // tells the receiver how many records follow.
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(MyVisionDirector.MyPxCamera.ConversionFactorMM, 100000000);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(Circles.Length);

            // Each circle is four values (centre X, centre Y, diameter and area), all scaled by
            // 100, so three circles add twelve values after the factor and count.
            for (int i = 0; i < Circles.Length; i++)
            {
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(Circles[i].CenterX, 100);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(Circles[i].CenterY, 100);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(Circles[i].Diameter, 100);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(Circles[i].Area, 100);
            }

            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Generic Circles Get Data");

            // Drawing starts only after the data reply is sent. Region, border and circles go onto
            // a Bgr conversion of the frame, and Image is replaced by it.
            if (Show == (byte)PxCore.TypeShowImage.ShowModified)
            {
                var TempImage = Image.ToImage<Bgr, byte>(false);
                ImageDraw.DetectorDraw.DrawGenericRegionAndBorder(TempImage, MyVisionDirector.MyGenericCirclesDetector.GenericCirclesDetectorCs.CameraRegion, MyVisionDirector.MyGenericCirclesDetector.GenericCirclesDetectorCs.Border);
                ImageDraw.DetectorDraw.DrawGenericCircles(TempImage, Circles);
                Image = TempImage.Mat;
            }

            // The image goes out as a separate transfer after the data reply; for values other
            // than ShowModified it is the frame without overlays.
            if (Show > (byte)DirectionImage.WithoutVisualization) MyVisionDirector.MyPxEthServer.MyCommandManager.PutImage(Image);
        }

        private void _SetPar()
        {
            // The parameters start at index 6 because index 5 holds the subcommand. Fields are
            // read in the order and with the scales _ReadPar writes them, so the two methods must
            // be changed together.
            MyVisionDirector.MyPxEthServer.BufferPointer = 6;

            MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.CameraRegion = MyVisionDirector.MyPxEthServer.MyCommandManager.ReadCameraRegion();
            MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.Border.Left = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.Border.Right = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.Border.Top = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.Border.Bottom = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.CirclesMinRadius = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.CirclesMaxRadius = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            // These four values arrive scaled by 10, matching SetIntD with 10 in _ReadPar.
            MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.CirclesDp = MyVisionDirector.MyPxEthServer.MyCommandManager.GetIntD(10);
            MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.CirclesMinDistance = MyVisionDirector.MyPxEthServer.MyCommandManager.GetIntD(10);
            MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.CirclesParam1 = MyVisionDirector.MyPxEthServer.MyCommandManager.GetIntD(10);
            MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.CirclesParam2 = MyVisionDirector.MyPxEthServer.MyCommandManager.GetIntD(10);
            MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.Border.Color = MyVisionDirector.MyPxEthServer.MyCommandManager.ReadColor();

            MyVisionDirector.MyPxEthServer.SendMessage[4] = (int)PxConstants.Protocolie.PxGenericCirclesDetector;
            // A header-only reply with the detector code confirms the update.
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Generic Circles Set Par");
        }

        private void _ReadPar()
        {
            MyVisionDirector.MyPxEthServer.SendMessage[4] = (int)PxConstants.Protocolie.PxGenericCirclesDetector;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            // Reply order: region X, Y, width, height, then border left, right, top, bottom, the
            // radius limits, four values scaled by 10 and finally the border colour.
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.CameraRegion.X);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.CameraRegion.Y);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.CameraRegion.Width);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.CameraRegion.Height);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.Border.Left);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.Border.Right);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.Border.Top);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.Border.Bottom);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.CirclesMinRadius);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.CirclesMaxRadius);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.CirclesDp, 10);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.CirclesMinDistance, 10);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.CirclesParam1, 10);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.CirclesParam2, 10);
            // The colour goes out as three single bytes, blue first, in the same position as
            // ReadColor in _SetPar.
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.Border.Color.Blue);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.Border.Color.Green);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxGenericCirclesDetection.Border.Color.Red);

            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Generic Circles Read Par");
        }
    }
}
