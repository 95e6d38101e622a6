/*
 * Runs template matching on a camera frame or on a supplied image, turns the matches into
 * PxDataFrame results, and answers Ethernet requests for those results and for the matcher's
 * parameters. Each lookup follows the same path. The public overloads get a frame, and the private
 * helpers store it in _Temp and apply the director's StandardFilter. They then run the detector
 * held by MyPxCore on a clone and copy centre, size and angle into frames with camera-centre
 * offsets. Results stay in public fields, which the Ethernet handlers read back to draw overlays,
 * so drawing must follow the lookup that filled them.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using System.Drawing;
using ImageDraw;
using NorreVo;
using PxVisionDirector;
using PxVisionUtility;
using static NorreVo.PxCore;
using static NorreVo.PxCore.PxVisionError;

namespace PxMarkerDetection
{
    public class FindMatch
    {
        #region Properties

        /// <summary>
        /// Director that gives access to the camera, the filters, the detectors in MyPxCore and the
        /// Ethernet server; every method here goes through it.
        /// </summary>
        private readonly PxDirector MyVisionDirector;
        /// <summary>
        /// Resolved through the director on each access, so the next call sees a detector replaced
        /// in MyPxCore.
        /// </summary>
        internal PxFindMatchDetection FindMatchDetectionCs => MyVisionDirector.MyPxCore.MyPxFindMatchDetection;

        /// <summary>
        /// Best single match from the last GetMatch call; _Get reads its RegionOk, Cx and Cy to
        /// draw after GetFindMatch returns.
        /// </summary>
        public PxFindMatch MyFindMatchStru;

        /// <summary>
        /// Matches from the last GetMatchArray call, index-aligned with DataFrames; _GetArray
        /// relies on that alignment when it draws each entry.
        /// </summary>
        public PxFindMatch[] MyFindMatchStruArray;

        /// <summary>
        /// Reused for every single-match lookup; its TotalAcqOk and TotalAcqErr counters accumulate
        /// across calls, and the same instance is handed out each time.
        /// </summary>
        public PxDataFrame DataFrame = new PxDataFrame();

        /// <summary>
        /// Rebuilt only when an array lookup finds at least one match.
        /// </summary>
        public PxDataFrame[] DataFrames = null;

        /// <summary>
        /// Score of the last single match, kept even when it falls below ScoreOk and the lookup
        /// reports NoOneResult.
        /// </summary>
        public int Score;

        /// <summary>
        /// Working frame shared by the private helpers: it is set from the camera or from the
        /// input, then replaced by the filtered image that is returned as Image.
        /// </summary>
        private Mat _Temp;

        #endregion
        #region Methods

        /// <summary>
        /// Constructor FindMatch class
        /// </summary>
        /// <param name="_MyVisionDirector"> Instance of PxVisionDirector </param>
        public FindMatch(PxDirector _MyVisionDirector)
        {
            MyVisionDirector = _MyVisionDirector;
        }

        /// <summary>
        /// Get all match in the camera frame
        /// </summary>
        /// <param name="InputImage"> If InputImage is null, a frame is caught from the camera, else the inputImage is processed </param>
        /// <param name="Frames"> The results of pattern matching are provided in this output </param>
        /// <param name="Image"> Returns the original image on which to perform the search </param>
        /// <returns> The Error Code </returns>
        public PxVisionError GetFindMatchArray(Mat InputImage, out PxDataFrame[] Frames, out Mat Image)
        {
            // Outputs are cleared first, so an early camera error returns them as null.
            Image = null;
            Frames = null;

            if (InputImage == null)
            {
                // With no input, a frame is taken from the camera here, and a camera error is
                // returned before any matching runs.
                PxVisionError Ret = MyVisionDirector.MyPxCamera.GetFrames(out InputImage);
                if (Ret != PxVisionError.VisionNoError) return Ret;
            }

            return _GetFindMatchArray(InputImage, out Frames, out Image);
        }

        /// <summary>
        /// Get all match in the camera frame
        /// </summary>
        /// <param name="Frames"> The results of pattern matching are provided in this output </param>
        /// <param name="Image"> Returns the original image on which to perform the search </param>
        /// <returns> The Error Code </returns>
        public PxVisionError GetFindMatchArray(out PxDataFrame[] Frames, out Mat Image)
        {
            return GetFindMatchArray(null, out Frames, out Image);
        }

        /// <summary>
        /// Runs the lookup and hands out the DataFrames field itself, so the caller gets the same
        /// array the class keeps.
        /// </summary>
        private PxVisionError _GetFindMatchArray(Mat InputImage, out PxDataFrame[] FramesOut, out Mat Image)
        {
            PxVisionError Ret = _GetFindMatchArray(InputImage, out Image);

            FramesOut = DataFrames;

            return Ret;
        }

        private PxVisionError _GetFindMatchArray(Mat InputImage, out Mat Image)
        {
            Image = null;

            if (InputImage == null)
            {
                PxVisionError Ret = MyVisionDirector.MyPxCamera.GetFrames(out _Temp);

                if (Ret != PxVisionError.VisionNoError) return Ret;

                // A camera call that succeeds but yields no frame is reported as
                // AcquisingImageFailed.
                if (_Temp == null) return AcquisingImageFailed;
            }
            else
            {
                _Temp = InputImage;
            }

            // Must run before Image is set, because it replaces _Temp with the filtered frame.
            _FilterFramesArray();

            Image = _Temp;

            // An empty match list ends here with NoOneResult, before DataFrames is rebuilt; this
            // path applies no ScoreOk threshold.
            if (MyFindMatchStruArray.Length == 0) return NoOneResult;

            DataFrames = new PxDataFrame[MyFindMatchStruArray.Length];

            // One frame per match, in the detector's order, so DataFrames[i] and
            // MyFindMatchStruArray[i] describe the same match.
            for (int i = 0; i < MyFindMatchStruArray.Length; i++)
            {
                DataFrames[i] = new PxDataFrame();

                DataFrames[i].XpixelDistance = MyFindMatchStruArray[i].Cx;
                DataFrames[i].Width = MyFindMatchStruArray[i].Width;
                DataFrames[i].Height = MyFindMatchStruArray[i].Height;
                DataFrames[i].Angle = MyFindMatchStruArray[i].Angle;
                DataFrames[i].YpixelDistance = MyFindMatchStruArray[i].Cy;

                // Cx and Cy are image pixel positions; NormalizeToCameraCenter derives that
                // point's offsets from the camera centre.
                PxGeneral.NormalizeToCameraCenter(DataFrames[i].XpixelDistance, DataFrames[i].YpixelDistance, out double XpixelCenterCameraDistance, out double YpixelCenterCameraDistance);

                DataFrames[i].XpixelCenterCameraDistance = XpixelCenterCameraDistance;
                DataFrames[i].YpixelCenterCameraDistance = YpixelCenterCameraDistance;
                // Each listed match is marked as a valid acquisition; the array path updates no
                // counters.
                DataFrames[i].AcqOk = true;
            }

            return PxVisionError.VisionNoError;
        }

        private void _FilterFramesArray()
        {
            // The filtered frame replaces _Temp, so the image returned to the caller is the
            // filtered one.
            _Temp                  = MyVisionDirector.StandardFilter(_Temp);

            // The detector gets a deep copy, so whatever it does to its input cannot alter the
            // frame returned as Image.
            Mat FindMatchImage = _Temp.Clone();

            MyFindMatchStruArray = FindMatchDetectionCs.GetMatchArray(FindMatchImage);
        }

        /// <summary>
        /// Get the match nearest the camera center
        /// </summary>
        /// <param name="InputImage"> If InputImage is null, a frame is caught from the camera, else the inputImage is processed </param>
        /// <param name="Frame"> The results of pattern matching are provided in this output </param>
        /// <param name="Image"> Returns the original image on which to perform the search </param>
        /// <returns> The Error Code </returns>
        public PxVisionError GetFindMatch(Mat InputImage, out PxDataFrame Frame, out Mat Image)
        {
            Image = null;
            Frame = null;

            if (InputImage == null)
            {
                PxVisionError Ret = MyVisionDirector.MyPxCamera.GetFrames(out InputImage);
                if (Ret != PxVisionError.VisionNoError) return Ret;
            }

            return _GetFindMatch(InputImage, out Frame, out Image);
        }

        /// <summary>
        /// Get the match nearest the camera center
        /// </summary>
        /// <param name="Frame"> The results of pattern matching are provided in this output </param>
        /// <param name="Image"> Returns the original image on which to perform the search </param>
        /// <returns> The Error Code </returns>
        public PxVisionError GetFindMatch(out PxDataFrame Frame, out Mat Image)
        {
            return GetFindMatch(null, out Frame, out Image);
        }

        /// <summary>
        /// Adds bookkeeping on the shared DataFrame around the lookup: AcqOk is reset first, so a
        /// failed call never shows a previous success, then exactly one of the two counters is
        /// incremented.
        /// </summary>
        private PxVisionError _GetFindMatch(Mat InputImage, out PxDataFrame FrameOut, out Mat Image)
        {
            DataFrame.AcqOk = false;

            PxVisionError Ret = _GetFindMatch(InputImage, out Image);

            if (Ret != PxVisionError.VisionNoError)
                DataFrame.TotalAcqErr++;
            else
            {
                DataFrame.AcqOk = true;
                DataFrame.TotalAcqOk++;
            }

            FrameOut = DataFrame;
            return Ret;
        }

        private PxVisionError _GetFindMatch(Mat InputImage, out Mat Image)
        {
            Image = null;

            if (InputImage == null)
            {
                PxVisionError Ret = MyVisionDirector.MyPxCamera.GetFrames(out _Temp);

                if (Ret != PxVisionError.VisionNoError) return Ret;

                if (_Temp == null) return AcquisingImageFailed;
            }
            else
            {
                _Temp = InputImage;
            }

            _FilterFrames();

            Image = _Temp;

            Score = MyFindMatchStru.Score;

            // Matches scoring below the detector's ScoreOk are rejected; for example, with ScoreOk
            // 80 a score of 75 returns NoOneResult and the position fields of DataFrame are not
            // updated.
            if (MyFindMatchStru.Score < FindMatchDetectionCs.ScoreOk) return NoOneResult;

            DataFrame.XpixelDistance = MyFindMatchStru.Cx;
            DataFrame.Width = MyFindMatchStru.Width;
            DataFrame.Height = MyFindMatchStru.Height;
            DataFrame.YpixelDistance = MyFindMatchStru.Cy;

            PxGeneral.NormalizeToCameraCenter(DataFrame.XpixelDistance, DataFrame.YpixelDistance, out double XpixelCenterCameraDistance, out double YpixelCenterCameraDistance);

            DataFrame.XpixelCenterCameraDistance = XpixelCenterCameraDistance;
            DataFrame.YpixelCenterCameraDistance = YpixelCenterCameraDistance;
            DataFrame.Angle = MyFindMatchStru.Angle;

            return PxVisionError.VisionNoError;
        }

        /// <summary>
        /// Same filter-then-clone sequence as _FilterFramesArray, but it asks the detector for a
        /// single match.
        /// </summary>
        private void _FilterFrames()
        {
            _Temp = MyVisionDirector.StandardFilter(_Temp);

            Mat FindMatchImage = _Temp.Clone();

            MyFindMatchStru = FindMatchDetectionCs.GetMatch(FindMatchImage);
        }
        #endregion

        #region Ethernet
        /// <summary>
        /// Dispatches on the mode byte at index 5 of the received message; the value 3 selects the
        /// all-matches reply instead of the single one.
        /// </summary>
        internal void Server()
        {
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.ReadParameter)
                _ReadPar();

            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.SetParameter) 
                _SetPar();

            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.GetData) 
                _Get();

            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == 3) 
                _GetArray();
        }

        /// <summary>
        /// Answers an array request: runs a camera lookup, writes the result into the send buffer
        /// from offset 5 and sends it, then may send an image depending on the answer-type byte at
        /// index 6.
        /// </summary>
        private void _GetArray()
        {
            byte AnswerType = MyVisionDirector.MyPxEthServer.ReceiveMessage[6];

            PxVisionError Ret = MyVisionDirector.MyFindMatch.GetFindMatchArray(out PxDataFrame[] Frames, out Mat Image);

            // Index 4 of the reply carries 4, the same value _Get and the parameter handlers of
            // this class write; the payload starts at offset 5.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 4;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;

            if (Ret == PxVisionError.VisionNoError)
            {
                // Layout on success: the match count, then scale factor, width and height of the
                // first frame, then five values per match.
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(Frames.Length);
                if (Frames.Length > 0)
                {
                    // The scale factor goes through SetIntD with factor 100000000, so the client
                    // must use the same factor to read it back.
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(Frames[0].ScaleFactor, 100000000);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Frames[0].Width);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Frames[0].Height);
                }
                else
                {
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(0, 100000000);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(0);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(0);
                }

                for (int i = 0; i < Frames.Length; i++)
                {
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Frames[i].XpixelCenterCameraDistance);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Frames[i].YpixelCenterCameraDistance);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Frames[i].XpixelDistance);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Frames[i].YpixelDistance);
                    // The angle uses factor 10, the same factor StepAngle uses in the parameter
                    // messages.
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(Frames[i].Angle, 10);
                }
            }
            else
            {
                // On failure a zero byte is sent, followed by 32 / sizeof(int) = 32 / 4 = 8 zero
                // ints.
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);
                int i = 32 / sizeof(int);
                for (int j = 0; j < i; j++)
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(0);
            }

            // The data reply goes out before any image, using the BufferPointer left by the writes
            // above.
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Find Match Get Data");

            // Overlays are drawn only for ShowModified: the yellow camera region, then each match
            // from MyFindMatchStruArray, which lines up with Frames by index; when Ret is an
            // error, no matches are drawn.
            if (AnswerType == (byte)PxCore.TypeShowImage.ShowModified && Image != null)
            {
                Image<Bgr, byte> Source = Image.ToImage<Bgr, byte>();

                GenericDraw.DrawCameraRegion(ref Source, MyVisionDirector.MyPxCore.MyPxFindMatchDetection.CameraRegion, new Bgr(Color.Yellow), 2);

                for (int i = 0; Ret == PxVisionError.VisionNoError && i < Frames.Length; i++)
                    MarkerDraw.DrawFindMatch(ref Source, MyVisionDirector.MyFindMatch.MyFindMatchStruArray[i].Cx, MyVisionDirector.MyFindMatch.MyFindMatchStruArray[i].Cy, MyVisionDirector.MyFindMatch.MyFindMatchStruArray[i].Angle, MyVisionDirector.MyFindMatch.MyFindMatchStruArray[i].RegionOk);

                // The annotated copy replaces Image, so the overlays are what gets sent.
                Image = Source.Mat;
            }

            // Any answer type above WithoutVisualization sends an image, raw unless ShowModified
            // drew on it.
            if (AnswerType > (byte)DirectionImage.WithoutVisualization)
                MyVisionDirector.MyPxEthServer.MyCommandManager.PutImage(Image);
        }

        /// <summary>
        /// Single-match counterpart of _GetArray; SetFrame packs both the frame and the error code,
        /// so the command manager decides the reply layout.
        /// </summary>
        private void _Get()
        {
            byte AnswerType = MyVisionDirector.MyPxEthServer.ReceiveMessage[6];

            PxVisionError Ret = MyVisionDirector.MyFindMatch.GetFindMatch(out PxDataFrame Frame, out Mat Image);

            MyVisionDirector.MyPxEthServer.SendMessage[4] = 4;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;

            MyVisionDirector.MyPxEthServer.MyCommandManager.SetFrame(Frame, Ret);

            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Find Match Get Data");

            if (AnswerType == (byte)PxCore.TypeShowImage.ShowModified && Image != null)
            {
                Image<Bgr, byte> Source = Image.ToImage<Bgr, byte>();

                // Red region lines and a 20 by 20 red cross at the match centre are drawn first,
                // then the yellow camera region.
                GenericDraw.DrawLines(ref Source, MyVisionDirector.MyFindMatch.MyFindMatchStru.RegionOk, new Bgr(Color.Red), 2);
                GenericDraw.DrawCross(ref Source, (float)MyVisionDirector.MyFindMatch.MyFindMatchStru.Cx, (float)MyVisionDirector.MyFindMatch.MyFindMatchStru.Cy, 20, 20, new Bgr(Color.Red), 2);
                GenericDraw.DrawCameraRegion(ref Source, MyVisionDirector.MyPxCore.MyPxFindMatchDetection.CameraRegion, new Bgr(Color.Yellow), 2);

                Image = Source.Mat;
            }

            if (AnswerType > (byte)DirectionImage.WithoutVisualization)
                MyVisionDirector.MyPxEthServer.MyCommandManager.PutImage(Image);
        }

        /// <summary>
        /// Reads new detector settings starting at offset 6, just past the mode byte at 5; the
        /// reads must follow the client's write order, which is also the order _ReadPar sends.
        /// </summary>
        private void _SetPar()
        {
            MyVisionDirector.MyPxEthServer.BufferPointer = 6;

            MyVisionDirector.MyPxCore.MyPxFindMatchDetection.CameraRegion      = MyVisionDirector.MyPxEthServer.MyCommandManager.ReadCameraRegion();
            MyVisionDirector.MyPxCore.MyPxFindMatchDetection.ScoreOk           = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            // StepAngle arrives through GetIntD with factor 10, mirroring SetIntD in _ReadPar.
            MyVisionDirector.MyPxCore.MyPxFindMatchDetection.StepAngle         = MyVisionDirector.MyPxEthServer.MyCommandManager.GetIntD(10);
            MyVisionDirector.MyPxCore.MyPxFindMatchDetection.ValLaplacianFilter = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxFindMatchDetection.DetectAngleValue  = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxFindMatchDetection.MultiObjectsDistanceTolerance = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            MyVisionDirector.MyPxCore.MyPxFindMatchDetection.TypeSearch        = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            // ModelImage is stored as received, whereas _ReadPar sends back only its file name.
            MyVisionDirector.MyPxCore.MyPxFindMatchDetection.ModelImage        = MyVisionDirector.MyPxEthServer.MyCommandManager.GetString();

            MyVisionDirector.MyPxEthServer.SendMessage[4] = 4;
            // Only the header up to offset 5 is sent back as acknowledgement, with no payload.
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);

            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Find Match Set Par");
        }

        /// <summary>
        /// Writes the current settings in the order _SetPar reads them: the camera region as four
        /// ints, ScoreOk, StepAngle with factor 10, the filter and angle values, two bytes, then
        /// the model file name.
        /// </summary>
        private void _ReadPar()
        {
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 4;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;

            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxFindMatchDetection.CameraRegion.X);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxFindMatchDetection.CameraRegion.Y);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxFindMatchDetection.CameraRegion.Width);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxFindMatchDetection.CameraRegion.Height);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxFindMatchDetection.ScoreOk);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(MyVisionDirector.MyPxCore.MyPxFindMatchDetection.StepAngle, 10);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxFindMatchDetection.ValLaplacianFilter);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxFindMatchDetection.DetectAngleValue);
            // Both values are cast to byte, so only their low 8 bits are sent.
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxFindMatchDetection.MultiObjectsDistanceTolerance);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxFindMatchDetection.TypeSearch);
            // Only the file-name part of ModelImage is sent, without its directory.
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetString(System.IO.Path.GetFileName(MyVisionDirector.MyPxCore.MyPxFindMatchDetection.ModelImage));

            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);

            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Find Match Read Par");
        }
        #endregion
    }
}
