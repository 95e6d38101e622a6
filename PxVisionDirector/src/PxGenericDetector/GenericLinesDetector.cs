/*
 * Runs line detection on a camera frame or a supplied image and exposes it through the Ethernet
 * command protocol. A frame passes StandardFilter with the shared filtering settings as they
 * stand, is cut to the configured region and border, and the cut-out goes to
 * GenericLinesDetectorCs. Server routes on byte 5 of the request to a parameter read, a parameter
 * write or a data request. _SetPar and _ReadPar cover the same fields in the same order, and _Get
 * answers with the conversion factor, the line count and six values per line before an optional
 * image.
 */
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using NorreVo;
using PxVisionUtility;

namespace PxGenericDetector
{
    public class GenericLinesDetector
    {
        /// <summary>
        /// Looked up through the director each time, so it is the same object _SetPar writes to.
        /// </summary>
        public PxGenericLinesDetection GenericLinesDetectorCs => MyVisionDirector.MyPxCore.MyPxGenericLinesDetection;

        /// <summary>
        /// Holds the frame being processed; StandardFilter and GetRegionAndBorder reassign it, and
        /// it is finally returned as Image.
        /// </summary>
        private Emgu.CV.Mat _Temp;

        private readonly PxVisionDirector.PxDirector MyVisionDirector;
        public GenericLinesDetector(PxVisionDirector.PxDirector _MyVisionDirector)
        {
            MyVisionDirector = _MyVisionDirector;
        }

        public PxCore.PxVisionError GetGenericLinesDetector(out PxGenericLines[] LinesFound, out Emgu.CV.Mat Image)
        {
            return GetGenericLinesDetector(null, out LinesFound, out Image);
        }
        public PxCore.PxVisionError GetGenericLinesDetector(Emgu.CV.Mat InputImage, out PxGenericLines[] LinesFound, out Emgu.CV.Mat Image)
        {
            LinesFound = null;
            Image = null;

            // A null input means capture from the camera. A null frame with no reported error
            // becomes ImageCapturedNull, and LinesFound stays null on every error return.
            if (InputImage == null)
            {
                var Error = MyVisionDirector.MyPxCamera.GetFrames(out _Temp);
                if (Error != PxCore.PxVisionError.VisionNoError) return Error;
                if (_Temp == null) return PxCore.PxVisionError.ImageCapturedNull;
            }
            else
            {
                // _Temp is not a copy, so the caller's image itself becomes the working frame.
                _Temp = InputImage;
            }

            LinesFound = _FilterFrames();
            Image = _Temp;
            return PxCore.PxVisionError.VisionNoError;

        }
        private PxGenericLines[] _FilterFrames()
        {
            // Unlike the circle detector, no filter settings are overridden here, so the result
            // depends on whatever MyPxFiltering currently holds.
            _Temp = MyVisionDirector.StandardFilter(_Temp);
            // Lines are found in the cut-out returned here, while _Temp may be replaced through
            // ref and is what the caller receives.
            var Temp = MyVisionDirector.GetRegionAndBorder(ref _Temp, GenericLinesDetectorCs.CameraRegion, GenericLinesDetectorCs.Border);
            var Lines = GenericLinesDetectorCs.GetGenericLines(Temp);
            return Lines;
        }

        internal void Server()
        {
            // The checks are not exclusive, and an unknown code in byte 5 falls through all three
            // without any reply.
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (int)PxConstants.ProtocolValues.vGetParRead) _ReadPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (int)PxConstants.ProtocolValues.vGetParSet) _SetPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (int)PxConstants.ProtocolValues.vGetData) _Get();
        }

        private void _Get()
        {
            // Byte 6 is the display choice for the image that may follow the data; it is read
            // before detection starts.
            var Show = MyVisionDirector.MyPxEthServer.ReceiveMessage[6];
            // A failed capture is answered with reply code 0.
            var Error = MyVisionDirector.MyGenericLinesDetector.GetGenericLinesDetector(out var Lines, out var Image);
            // On failure only the error code goes back, with no payload and no image.
            if (Error != PxCore.PxVisionError.VisionNoError)
            {
                MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)PxCommand.MainCommand.Error;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Generic Lines Get Data Error");
                return;
            }

            MyVisionDirector.MyPxEthServer.SendMessage[4] = (int)PxConstants.Protocolie.PxGenericLinesDetector;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;

            // The payload opens with the conversion factor scaled by 100000000 and the line count,
            // which tells the receiver how many six-value records follow.
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(MyVisionDirector.MyPxCamera.ConversionFactorMM, 100000000);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(Lines.Length);

            for (int i = 0; i < Lines.Length; i++)
            {
                // End points are sent as plain integers, while Length and Angle are scaled by 10,
                // so two lines add twelve values.
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(Lines[i].P1.X);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(Lines[i].P1.Y);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(Lines[i].P2.X);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(Lines[i].P2.Y);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(Lines[i].Length, 10);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(Lines[i].Angle, 10);
            }

            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Generic Lines Get Data");

            // Drawing runs after the data reply has been sent. The overlay goes onto a Bgr
            // conversion of the frame, which then replaces Image.
            if (Show == (byte)PxCore.TypeShowImage.ShowModified)
            {
                var TempImage = Image.ToImage<Bgr, byte>(false);
                ImageDraw.DetectorDraw.DrawGenericRegionAndBorder(TempImage, MyVisionDirector.MyGenericLinesDetector.GenericLinesDetectorCs.CameraRegion, MyVisionDirector.MyGenericLinesDetector.GenericLinesDetectorCs.Border);
                ImageDraw.DetectorDraw.DrawGenericLines(TempImage, Lines);
                Image = TempImage.Mat;
            }

            // Any display value above WithoutVisualization sends the image in its own transfer;
            // for values other than ShowModified it carries no overlays.
            if (Show > (byte)DirectionImage.WithoutVisualization) MyVisionDirector.MyPxEthServer.MyCommandManager.PutImage(Image);
        }

        private void _SetPar()
        {
            // Index 5 holds the subcommand, so the parameters begin at index 6, and this reading
            // order must mirror the writing order in _ReadPar.
            MyVisionDirector.MyPxEthServer.BufferPointer = 6;

            MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.CameraRegion = MyVisionDirector.MyPxEthServer.MyCommandManager.ReadCameraRegion();
            MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.Border.Left = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.Border.Right = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.Border.Top = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.Border.Bottom = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            // The length, angle, gap, threshold and tolerance values arrive as plain integers;
            // only LinesDist and LinesParallelism come scaled by 10.
            MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.LinesMinLength = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.LinesMaxLength = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.LinesMinAngle = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.LinesMaxAngle = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.LinesMaxGap = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.LinesThreshold = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.LinesAngleTolerance = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.LinesDist = MyVisionDirector.MyPxEthServer.MyCommandManager.GetIntD(10);
            MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.LinesParallelism = MyVisionDirector.MyPxEthServer.MyCommandManager.GetIntD(10);
            MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.Border.Color = MyVisionDirector.MyPxEthServer.MyCommandManager.ReadColor();

            MyVisionDirector.MyPxEthServer.SendMessage[4] = (int)PxConstants.Protocolie.PxGenericLinesDetector;
            // A reply with only the detector code confirms the update. The new values apply from
            // the next detection, since GenericLinesDetectorCs is read through the director.
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Generic Lines Set Par");
        }

        private void _ReadPar()
        {
            MyVisionDirector.MyPxEthServer.SendMessage[4] = (int)PxConstants.Protocolie.PxGenericLinesDetector;
            // The reply is built from index 5, with each Set call advancing BufferPointer, and
            // sent up to where the pointer ends.
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.CameraRegion.X);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.CameraRegion.Y);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.CameraRegion.Width);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.CameraRegion.Height);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.Border.Left);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.Border.Right);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.Border.Top);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.Border.Bottom);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.LinesMinLength);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.LinesMaxLength);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.LinesMinAngle);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.LinesMaxAngle);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.LinesMaxGap);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.LinesThreshold);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.LinesAngleTolerance);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.LinesDist, 10);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.LinesParallelism, 10);
            // The border colour closes the reply as three bytes, blue first, in the position
            // ReadColor takes in _SetPar.
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.Border.Color.Blue);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.Border.Color.Green);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxGenericLinesDetection.Border.Color.Red);

            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Generic Lines Read Par");
        }
    }
}
