/*
 * Serves OCR reads and OCR settings for a vision director. A frame comes from the caller or the
 * director's camera, passes through the director's standard filter, is cut to the configured
 * camera region and border, and is read by the core OCR reader. _Temp and _Result carry the frame
 * and the outcome from _GetOcr into _FilterFrames and back, so they are state shared between calls
 * on one instance. Server picks a handler from byte 5 of the received Ethernet message. _ReadPar
 * writes the core reader's region, border, engine mode, score threshold and language into a reply,
 * and _SetPar reads the same sequence. _Get runs a read and replies with a found flag, score and
 * text, and optionally the image.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using ImageDraw;
using NorreVo;
using PxVisionDirector;

namespace Ocr
{
    public class OcrReader
    {
        /// <summary>
        /// Working frame: set from the camera or the caller, replaced by the filter and region
        /// steps in _FilterFrames, then handed back as the output image.
        /// </summary>
        private Mat _Temp;
        /// <summary>
        /// Outcome of the latest _FilterFrames; when the core reader gave null here, _GetOcr
        /// reports OcrResultNull but has already set the image.
        /// </summary>
        private PxOcrResult _Result;
        PxVisionDirector.PxDirector MyVisionDirector;

        public OcrReader(PxVisionDirector.PxDirector _MyVisionDirector)
        {
            MyVisionDirector = _MyVisionDirector;
        }

        /// <summary>
        /// Reads through to the core's OCR reader on every access, so region, border and engine
        /// changes written by _SetPar apply to the next read.
        /// </summary>
        public PxOcrReader OcrReaderCs
        {
            get
            {
                return MyVisionDirector.MyPxCore.MyPxOcrReader;
            }
        }

        /// <summary>
        /// When InputImage is null a frame is taken from the camera first and a camera error is
        /// returned unchanged; otherwise the given image is used as is. Both outs start null so a
        /// failed call leaves nothing stale.
        /// </summary>
        public PxCore.PxVisionError GetOcr(Mat InputImage, out PxOcrResult Result, out Mat Image)
        {
            Image = null;
            Result = null;
           
            if (InputImage == null)
            {
                PxCore.PxVisionError Error = MyVisionDirector.MyPxCamera.GetFrames(out InputImage);
                if (Error != PxCore.PxVisionError.VisionNoError) return Error;
            }

            return _GetOcr(InputImage, out Result, out Image);
        }

        public PxCore.PxVisionError GetOcr(out PxOcrResult Result, out Mat Image)
        {
            return GetOcr(null, out Result, out Image);
        }

        private PxCore.PxVisionError _GetOcr(Mat InputImage, out PxOcrResult Result, out Mat Image)
        {
            Image = null;
            Result = null;

           
            if (InputImage == null)
            {
                PxCore.PxVisionError Error = MyVisionDirector.MyPxCamera.GetFrames(out _Temp);
                if (Error != PxCore.PxVisionError.VisionNoError) return Error;
                // GetFrames may report no error and still give no frame; that case gets its own
                // code.
                if (_Temp == null) return PxCore.PxVisionError.AcquireImageNull;
            }
            else
            {
                // _Temp is not a copy, so the caller's image itself is filtered and returned.
                _Temp = InputImage;
            }

            _FilterFrames();
            // Image is set as soon as filtering ran, so a caller seeing OcrResultNull still gets
            // the processed frame, while Result stays null.
            Image = _Temp;
            if (_Result == null) return PxCore.PxVisionError.OcrResultNull;
            Result = _Result;

            return PxCore.PxVisionError.VisionNoError;
        }

        private void _FilterFrames()
        {
            // The filter's output replaces _Temp, so the region step and the returned image both
            // see the filtered frame, not the raw one.
            _Temp = MyVisionDirector.StandardFilter(_Temp);

            // _Temp goes by ref, so whatever GetRegionAndBorder leaves there becomes the returned
            // image, while the Mat it returns is what OCR reads.
            Mat MatResult = MyVisionDirector.GetRegionAndBorder
                (
                   ref _Temp,
                   OcrReaderCs.CameraRegion,
                   OcrReaderCs.Border
                );

            _Result = OcrReaderCs.GetOcr(MatResult);
        }

        /// <summary>
        /// Byte 5 of the received message picks the handler; a value matching none of the three
        /// modes gets no reply.
        /// </summary>
        internal void Server()
        {
            if(MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.ReadParameter)   _ReadPar();
            if(MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.SetParameter)   _SetPar();
            if(MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.GetData)  _Get();
        }

        private void _Get()
        {
            PxOcrResult PData;
            Mat Image;
            PxCore.PxVisionError Error;
            byte ShowImage;

            // Byte 6 of the request chooses the image option: ShowModified adds the region
            // outline, and any value above WithoutVisualization also sends the image after the
            // data reply.
            ShowImage = MyVisionDirector.MyPxEthServer.ReceiveMessage[6];

            // The reply is built from PData alone, which is null when acquisition fails or the
            // reader returns nothing.
            Error = MyVisionDirector.MyOcrReader.GetOcr(out PData, out Image);
            // Every OCR reply from this class carries 21 in byte 4; payload writing starts at
            // offset 5.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 21; //command
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;

            // Without a result three zero bytes take the place of flag, score and text, so the
            // receiver sees the same leading layout either way.
            if (PData == null)
            {
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0); 
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0); 
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0); 
            }
            else
            {
                // The flag is 1 only when text was read; the score byte still follows, and
                // SetString receives the text even when it is null.
                if (PData.ResultOcr == null) MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);
                else MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);

                // The score goes out as one byte, so a percentage from 0 to 100 fits; a fractional
                // score such as 87.9 would go out as 87.
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)PData.ScorePercentageResult);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetString(PData.ResultOcr);
            }
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            if (MyVisionDirector.MyPxEthServer.CommandReceived != null)
                MyVisionDirector.MyPxEthServer.CommandReceived("OCR Get Data");

            // Marking needs Image non-null; after a failed acquisition nothing is marked and the
            // image sent is empty.
            if(ShowImage == (byte)PxCore.TypeShowImage.ShowModified && Image != null)
            {
                // ToImage(false) copies rather than shares the pixel data, so the outline is drawn
                // on a new frame and Image is pointed at it, leaving the Mat from the read
                // unmarked.
                Image<Bgr, byte> Frame = Image.ToImage<Bgr, byte>(false);
                GenericDraw.DrawCameraRegion(
                         ref Frame,
                         MyVisionDirector.MyPxCore.MyPxOcrReader.CameraRegion,
                         new Bgr(System.Drawing.Color.Yellow), 2);

                Image = Frame.Mat;
            }

            if(ShowImage > (byte)DirectionImage.WithoutVisualization) MyVisionDirector.MyPxEthServer.MyCommandManager.PutImage(Image);


        }

        private void _SetPar()
        {
            // Reading starts at offset 6, past the mode byte at 5. Fields are read in a fixed
            // order: camera region, borders left, right, top, bottom, colour, engine mode, score
            // threshold, language; _ReadPar writes the same sequence from offset 5.
            MyVisionDirector.MyPxEthServer.BufferPointer = 6;
            MyVisionDirector.MyPxCore.MyPxOcrReader.CameraRegion = MyVisionDirector.MyPxEthServer.MyCommandManager.ReadCameraRegion();
            MyVisionDirector.MyPxCore.MyPxOcrReader.Border.Left = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxOcrReader.Border.Right = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxOcrReader.Border.Top = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxOcrReader.Border.Bottom  = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxOcrReader.Border.Color = MyVisionDirector.MyPxEthServer.MyCommandManager.ReadColor();
            // Engine mode and ScoreOk each come from one byte, so only values 0 to 255 can be set.
            MyVisionDirector.MyPxCore.MyPxOcrReader.EngineMode = (Emgu.CV.OCR.OcrEngineMode)MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            MyVisionDirector.MyPxCore.MyPxOcrReader.ScoreOk = (int)MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            MyVisionDirector.MyPxCore.MyPxOcrReader.Language = MyVisionDirector.MyPxEthServer.MyCommandManager.GetString();
            // The engine is built again with the new settings on the next read.
            MyVisionDirector.MyPxCore.MyPxOcrReader.InitOcr = true;

            MyVisionDirector.MyPxEthServer.SendMessage[4] = 21;
            // Send is given 5, the offset where payload would start, so the acknowledgement
            // carries no parameters.
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);

            if (MyVisionDirector.MyPxEthServer.CommandReceived != null)
                MyVisionDirector.MyPxEthServer.CommandReceived("OCR Set Par");
        }

        /// <summary>
        /// Writes from offset 5: region X, Y, width and height as ints, the four borders as ints,
        /// the border colour as blue, green, red bytes, then engine mode and ScoreOk as bytes and
        /// the language string.
        /// </summary>
        private void _ReadPar()
        {
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 21;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxOcrReader.CameraRegion.X);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxOcrReader.CameraRegion.Y);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxOcrReader.CameraRegion.Width);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxOcrReader.CameraRegion.Height);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxOcrReader.Border.Left);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxOcrReader.Border.Right);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxOcrReader.Border.Top);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxOcrReader.Border.Bottom);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxOcrReader.Border.Color.Blue);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxOcrReader.Border.Color.Green);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxOcrReader.Border.Color.Red);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxOcrReader.EngineMode);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxOcrReader.ScoreOk);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetString(MyVisionDirector.MyPxCore.MyPxOcrReader.Language);

            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            if(MyVisionDirector.MyPxEthServer.CommandReceived != null)
                MyVisionDirector.MyPxEthServer.CommandReceived("OCR Read Par");
        }

    }
}
