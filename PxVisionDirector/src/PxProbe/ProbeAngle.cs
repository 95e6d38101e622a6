/*
 * Serves probe-angle measurements and their settings to local callers and to a client on the
 * Ethernet command channel. GetProbeAngle takes a frame from the camera or from the caller,
 * replaces it with the director's StandardFilter result, and gives a clone of that to the core's
 * angle probe. Server reads the mode in byte 5 of the received message and calls a read, set or
 * get handler. Each handler writes its reply through the command manager, sends it, and raises
 * CommandReceived with a short text on all but the empty-read path. The settings list lives in the
 * core object, so every user of MyPxCore shares it.
 */
using Emgu.CV;

namespace PxProbe
{
    public class ProbeAngle
    {
        /// <summary>
        /// Working frame shared by GetProbeAngle and _FilterFrames. It is set first from the camera
        /// or the caller, then replaced by the filtered result, and finally handed back as the
        /// output image.
        /// </summary>
        Mat _Temp;

        /// <summary>
        /// Owner of the camera, the Ethernet server, the core settings and the standard filter;
        /// every operation in this class goes through it.
        /// </summary>
        PxVisionDirector.PxDirector MyVisionDirector;

        public ProbeAngle(PxVisionDirector.PxDirector _MyVisionDirector)
        {
            MyVisionDirector = _MyVisionDirector;
        }

        /// <summary>
        /// Read from the director's core on each access, so a list replaced by _SetPar is seen at
        /// once by ProbeAngleNumber, GetProbeAngleSetted and the measurement.
        /// </summary>
        internal NorreVo.PxProbeAngle ProbeAngleCs
        {
            get { return MyVisionDirector.MyPxCore.MyProbeAngle; }
        }

        public int ProbeAngleNumber
        {
            get { return ProbeAngleCs.ProbeAngleSet.Count; }
        }

        public System.Collections.Generic.List<NorreVo.PxProbeAngleSet> GetProbeAngleSetted
        {
            get { return ProbeAngleCs.ProbeAngleSet; }
        }

        /// <summary>
        /// An index below zero, or equal to or past the count, returns null rather than throwing.
        /// With three entries, index 3 gives null and index 2 gives the last entry.
        /// </summary>
        public NorreVo.PxProbeAngleSet ReadProbeAngleSetting(int ProbeAngleIndex)
        {
            if (ProbeAngleIndex < 0 || ProbeAngleIndex >= ProbeAngleNumber) return null;
            return GetProbeAngleSetted[ProbeAngleIndex];
        }

        /// <summary>
        /// Passes a null image so the main overload always acquires a fresh frame from the camera.
        /// </summary>
        public NorreVo.PxCore.PxVisionError GetProbeAngle(out NorreVo.PxProbeAngleSet[] ProbeAngleMeasures, out Mat Image)
        {
            return GetProbeAngle(null, out ProbeAngleMeasures, out Image);
        }

        /// <summary>
        /// Both outputs start as null, so every early return leaves them null. A camera error is
        /// passed through unchanged, and a success with no frame becomes cameraFrameError. On
        /// success Image holds the filtered frame rather than the raw input, and the measurements
        /// come from a clone of it.
        /// </summary>
        public NorreVo.PxCore.PxVisionError GetProbeAngle(Mat InputImage, out NorreVo.PxProbeAngleSet[] ProbeAngleMeasures, out Mat Image)
        {
            ProbeAngleMeasures = null;
            Image = null;

            if (InputImage == null)
            {
                NorreVo.PxCore.PxVisionError err = MyVisionDirector.MyPxCamera.GetFrames(out _Temp);
                if (err != NorreVo.PxCore.PxVisionError.VisionNoError) return err;
                if (_Temp == null) return NorreVo.PxCore.PxVisionError.cameraFrameError;
            }
            else
            {
                // _Temp ends up referencing the caller's Mat, not a copy.
                _Temp = InputImage;
            }

            // Must run after _Temp is set above, since _FilterFrames reads it and replaces it.
            ProbeAngleMeasures = _FilterFrames();

            Image = _Temp;

            return NorreVo.PxCore.PxVisionError.VisionNoError;
        }

        NorreVo.PxProbeAngleSet[] _FilterFrames()
        {
            // The filter's result replaces the working frame, which is why the image returned to
            // the caller already carries the standard filtering.
            _Temp = MyVisionDirector.StandardFilter(_Temp);

            // Clone gives the angle probe its own pixel buffer, so nothing done to its input
            // reaches the image returned to the caller.
            Mat ElabTemp = _Temp.Clone();

            NorreVo.PxProbeAngleSet[] ProbeAngleMeasuresT = ProbeAngleCs.GetProbeAngle(ElabTemp);

            return ProbeAngleMeasuresT;
        }

        /// <summary>
        /// Byte 5 of the received message selects read, set or get; a value that matches none of
        /// the three sends no reply.
        /// </summary>
        internal void Server()
        {
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)NorreVo.PxCommand.ParameterMode.ReadParameter) _ReadPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)NorreVo.PxCommand.ParameterMode.SetParameter) _SetPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)NorreVo.PxCommand.ParameterMode.GetData) _Get();
        }

        /// <summary>
        /// Byte 6 of the request chooses whether an image follows the data and which one.
        /// </summary>
        private void _Get()
        {
            byte ImageOption = MyVisionDirector.MyPxEthServer.ReceiveMessage[6];

            NorreVo.PxProbeAngleSet[] ProbeAngleMeasures;
            Mat Image;
            NorreVo.PxCore.PxVisionError PxError = MyVisionDirector.MyProbeAngle.GetProbeAngle(out ProbeAngleMeasures, out Image);

            // Any failure, including a null result array or a null image, is still answered, with
            // code 25 at index 4 and no payload.
            if (PxError != NorreVo.PxCore.PxVisionError.VisionNoError || ProbeAngleMeasures == null || Image == null)
            {
                MyVisionDirector.MyPxEthServer.SendMessage[4] = 25;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Probe Angle Get Data Error");
                return;
            }

            // Payload from offset 5: a count byte, then ConversionFactorMM written with SetIntD
            // and 100000000. Then, for each measure, an ok byte (1 or 0), the line angle through
            // SetIntD with 10, and eight ints for the two pixel-distance points and the two
            // acquisition points. The (int) casts drop any fractional part.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 25;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)ProbeAngleMeasures.Length);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(MyVisionDirector.MyPxCamera.ConversionFactorMM, 100000000);
            for (int i = 0; i < ProbeAngleMeasures.Length; i++)
            {
                if (ProbeAngleMeasures[i].GetOk == true)
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);
                else
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(ProbeAngleMeasures[i].LineAngle, 10);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)ProbeAngleMeasures[i].X1pixelCenterCameraDistance);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)ProbeAngleMeasures[i].Y1pixelCenterCameraDistance);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)ProbeAngleMeasures[i].X2pixelCenterCameraDistance);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)ProbeAngleMeasures[i].Y2pixelCenterCameraDistance);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)ProbeAngleMeasures[i].ProbeAcqPointX1);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)ProbeAngleMeasures[i].ProbeAcqPointY1);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)ProbeAngleMeasures[i].ProbeAcqPointX2);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)ProbeAngleMeasures[i].ProbeAcqPointY2);
            }
            // The Set calls have moved BufferPointer on, and its final value is what goes to Send.
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Probe Angle Get Data");

            // Runs only after the data reply has gone out. With ShowModified, each measure is
            // drawn with its index on a Bgr image made from the filtered frame, and that drawn
            // image replaces Image for sending.
            if (ImageOption == (byte)NorreVo.PxCore.TypeShowImage.ShowModified)
            {
                Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte> ImageB = Image.ToImage<Emgu.CV.Structure.Bgr, byte>(false);
                for (int i = 0; i < ProbeAngleMeasures.Length; i++)
                    ImageDraw.MeasureDraw.DrawProbeAngle(ImageB, ProbeAngleMeasures[i], i, true, false);
                Image = ImageB.Mat;
            }

            // Any option above WithoutVisualization sends an image: the drawn one after
            // ShowModified, otherwise the filtered frame. At or below it, nothing more is sent.
            if (ImageOption > (byte)NorreVo.DirectionImage.WithoutVisualization)
                MyVisionDirector.MyPxEthServer.MyCommandManager.PutImage(Image);
        }

        /// <summary>
        /// Request from offset 6: a count byte, then for each entry five ints (StartX, StartY,
        /// EndX, EndY, Width) and four bytes (PixelNoise, PixelPressure, Dark flag, GrayValue).
        /// This is the same order _ReadPar writes.
        /// </summary>
        private void _SetPar()
        {
            MyVisionDirector.MyPxEthServer.BufferPointer = 6;
            byte Size = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            // A zero count is refused with a header-only reply, and the stored settings stay as
            // they were.
            if (Size == 0)
            {
                MyVisionDirector.MyPxEthServer.SendMessage[4] = 25;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Probe Angle Set Par Error");
                return;
            }
            // A different count rebuilds the list from default entries and drops all old ones. For
            // example, sending 2 entries when 3 are stored leaves a fresh two-entry list. With an
            // equal count, the existing objects are kept and only the nine transmitted fields are
            // overwritten, so other fields keep their values.
            if (Size != MyVisionDirector.MyPxCore.MyProbeAngle.ProbeAngleSet.Count)
            {
                MyVisionDirector.MyPxCore.MyProbeAngle.ProbeAngleSet = new System.Collections.Generic.List<NorreVo.PxProbeAngleSet>();
                for (int i = 0; i < Size; i++) MyVisionDirector.MyPxCore.MyProbeAngle.ProbeAngleSet.Add(new NorreVo.PxProbeAngleSet());
            }

            for (int i = 0; i < Size; i++)
            {
                MyVisionDirector.MyPxCore.MyProbeAngle.ProbeAngleSet[i].StartX = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyProbeAngle.ProbeAngleSet[i].StartY = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyProbeAngle.ProbeAngleSet[i].EndX = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyProbeAngle.ProbeAngleSet[i].EndY = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyProbeAngle.ProbeAngleSet[i].Width = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyProbeAngle.ProbeAngleSet[i].ProbePar.PixelNoise = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyProbeAngle.ProbeAngleSet[i].ProbePar.PixelPressure = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                // Any nonzero byte means true, and _ReadPar sends true back as 1, so a 7 sent here
                // reads back as 1.
                byte Dark = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                if (Dark == 0) MyVisionDirector.MyPxCore.MyProbeAngle.ProbeAngleSet[i].ProbePar.Dark = false;
                else MyVisionDirector.MyPxCore.MyProbeAngle.ProbeAngleSet[i].ProbePar.Dark = true;
                MyVisionDirector.MyPxCore.MyProbeAngle.ProbeAngleSet[i].ProbePar.GrayValue = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            }
            // The success reply is header-only like the error reply; only the CommandReceived text
            // differs.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 25;
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Probe Angle Set Par");
        }

        /// <summary>
        /// Reply from offset 5: the count as one byte, then each stored entry in the layout _SetPar
        /// reads.
        /// </summary>
        private void _ReadPar()
        {
            byte Size = (byte)MyVisionDirector.MyProbeAngle.ProbeAngleNumber;

            MyVisionDirector.MyPxEthServer.SendMessage[4] = 25;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(Size);

            // With no entries, only the count byte is sent and CommandReceived is not raised.
            if (Size == 0)
            {
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            }
            else
            {
                for (int i = 0; i < Size; i++)
                {
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyProbeAngle.ProbeAngleSet[i].StartX);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyProbeAngle.ProbeAngleSet[i].StartY);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyProbeAngle.ProbeAngleSet[i].EndX);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyProbeAngle.ProbeAngleSet[i].EndY);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyProbeAngle.ProbeAngleSet[i].Width);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyProbeAngle.ProbeAngleSet[i].ProbePar.PixelNoise);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyProbeAngle.ProbeAngleSet[i].ProbePar.PixelPressure);
                    if (MyVisionDirector.MyPxCore.MyProbeAngle.ProbeAngleSet[i].ProbePar.Dark == false) MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);
                    else MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(MyVisionDirector.MyPxCore.MyProbeAngle.ProbeAngleSet[i].ProbePar.GrayValue);
                }
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Probe Angle Read Par");
            }

        }
    }

}
