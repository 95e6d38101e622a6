/*
 * Measures along configured probe lines and exposes those results and their settings to local
 * callers and over the Ethernet command channel. A frame comes from the camera unless the caller
 * supplies one, is replaced by the director's StandardFilter result, and a clone of it goes to the
 * core's line probe. Server reads the mode at byte 5 of the incoming message and routes it to
 * _ReadPar, _SetPar or _Get, which all put code 11 in SendMessage[4]. Settings are kept in the
 * core's ProbeLineSet list, so changes made through _SetPar reach every user of MyPxCore.
 */
using Emgu.CV;

namespace PxProbe
{
    public class ProbeLine
    {
        /// <summary>
        /// Holds the frame being processed between GetProbeLine and _FilterFrames. After a
        /// successful call it is the filtered frame that is also given back as Image.
        /// </summary>
        Mat _Temp;

        /// <summary>
        /// Every camera, network, core and filter access in this class goes through this director.
        /// </summary>
        PxVisionDirector.PxDirector MyVisionDirector;

        public ProbeLine(PxVisionDirector.PxDirector _MyVisionDirector)
        {
            MyVisionDirector = _MyVisionDirector;
        }

        /// <summary>
        /// No copy is kept: each access reads the core's current probe-line object, so a
        /// replacement list from _SetPar takes effect on the next read.
        /// </summary>
        internal NorreVo.PxProbeLine ProbeLineCs
        {
            get { return MyVisionDirector.MyPxCore.MyProbeLine; }
        }

        public int ProbeLineNumber
        {
            get { return ProbeLineCs.ProbeLineSet.Count; }
        }

        public System.Collections.Generic.List<NorreVo.PxProbeLineSet> GetProbeLineSetted
        {
            get { return ProbeLineCs.ProbeLineSet; }
        }

        /// <summary>
        /// Negative indexes, and indexes not less than ProbeLineNumber, yield null; with an empty
        /// list, every index does.
        /// </summary>
        public NorreVo.PxProbeLineSet ReadProbeLineSetting(int ProbeLineIndex)
        {
            if (ProbeLineIndex < 0 || ProbeLineIndex >= ProbeLineNumber) return null;
            return GetProbeLineSetted[ProbeLineIndex];
        }



        /// <summary>
        /// Passing null makes the main overload take its frame from the camera.
        /// </summary>
        public NorreVo.PxCore.PxVisionError GetProbeLine(out NorreVo.PxProbeLineSet[] ProbeLineMeasures, out Mat Image)
        {
            return GetProbeLine(null, out ProbeLineMeasures, out Image);
        }

        /// <summary>
        /// Outputs are cleared first, so they stay null on each failed return. Camera errors come
        /// back unchanged, and a frame that is null despite success maps to cameraFrameError.
        /// </summary>
        public NorreVo.PxCore.PxVisionError GetProbeLine(Mat InputImage, out NorreVo.PxProbeLineSet[] ProbeLineMeasures, out Mat Image)
        {
            ProbeLineMeasures = null;
            Image = null;

            if (InputImage == null)
            {
                NorreVo.PxCore.PxVisionError err = MyVisionDirector.MyPxCamera.GetFrames(out _Temp);
                if (err != NorreVo.PxCore.PxVisionError.VisionNoError) return err;
                if (_Temp == null) return NorreVo.PxCore.PxVisionError.cameraFrameError;
            }
            else
            {
                // _Temp references the caller's Mat, not a copy.
                _Temp = InputImage;
            }

            // Order matters: _FilterFrames works on the _Temp set just above and leaves the
            // filtered frame there for Image.
            ProbeLineMeasures = _FilterFrames();

            Image = _Temp;

            return NorreVo.PxCore.PxVisionError.VisionNoError;
        }


        NorreVo.PxProbeLineSet[] _FilterFrames()
        {
            _Temp = MyVisionDirector.StandardFilter(_Temp);

            // The line probe gets a cloned Mat, which keeps the filtered frame returned to the
            // caller apart from any change made while measuring.
            Mat ElabTemp = _Temp.Clone();

            NorreVo.PxProbeLineSet[] ProbeLineMeasuresT = ProbeLineCs.GetProbeLine(ElabTemp);

            return ProbeLineMeasuresT;
        }

        /// <summary>
        /// Only ReadParameter, SetParameter and GetData at byte 5 produce a reply; other values are
        /// ignored.
        /// </summary>
        internal void Server()
        {
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)NorreVo.PxCommand.ParameterMode.ReadParameter) _ReadPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)NorreVo.PxCommand.ParameterMode.SetParameter) _SetPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)NorreVo.PxCommand.ParameterMode.GetData) _Get();
        }

        /// <summary>
        /// Byte 6 of the request is the image option.
        /// </summary>
        private void _Get()
        {
            byte ImageOption = MyVisionDirector.MyPxEthServer.ReceiveMessage[6];

            NorreVo.PxProbeLineSet[] ProbeLineMeasures;
            Mat Image;
            NorreVo.PxCore.PxVisionError PxError = MyVisionDirector.MyProbeLine.GetProbeLine(out ProbeLineMeasures, out Image);

            // If acquisition fails or either output is null, a header-only reply with code 11 is
            // sent and the method stops before any image work.
            if (PxError != NorreVo.PxCore.PxVisionError.VisionNoError || ProbeLineMeasures == null || Image == null)
            {
                MyVisionDirector.MyPxEthServer.SendMessage[4] = 11;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Probe Line Get Data Error");
                return;
            }

            // Data from offset 5: a count byte, then ConversionFactorMM via SetIntD with
            // 100000000. Then, for each measure, an ok byte and four ints: pixel distance X and Y,
            // and acquisition point X and Y. Each is cast with (int), so fractions are dropped.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 11;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)ProbeLineMeasures.Length);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(MyVisionDirector.MyPxCamera.ConversionFactorMM, 100000000);
            for (int i = 0; i < ProbeLineMeasures.Length; i++)
            {
                if (ProbeLineMeasures[i].GetOk == true)
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);
                else
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)ProbeLineMeasures[i].XpixelCenterCameraDistance);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)ProbeLineMeasures[i].YpixelCenterCameraDistance);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)ProbeLineMeasures[i].ProbeAcqPointX);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)ProbeLineMeasures[i].ProbeAcqPointY);
            }
            // The length handed to Send is wherever the Set calls left BufferPointer.
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Probe Line Get Data");

            // Runs only after the data reply has gone out. ShowModified draws each probe line with
            // its index, and for measures whose GetOk is true it also draws a cross at the
            // acquisition point. Bgr(0, 0, 255) is red, because Emgu orders the channels blue,
            // green, red.
            if (ImageOption == (byte)NorreVo.PxCore.TypeShowImage.ShowModified)
            {
                Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte> ImageB = Image.ToImage<Emgu.CV.Structure.Bgr, byte>(false);
                for (int i = 0; i < ProbeLineMeasures.Length; i++)
                {
                    ImageDraw.MeasureDraw.DrawProbeLine(ImageB, ProbeLineMeasures[i], i, true, false);
                    if (ProbeLineMeasures[i].GetOk == true)
                        ImageDraw.GenericDraw.DrawCross(ref ImageB, (float)ProbeLineMeasures[i].ProbeAcqPointX, (float)ProbeLineMeasures[i].ProbeAcqPointY, 30f, 30f, new Emgu.CV.Structure.Bgr(0, 0, 255), 2);
                }
                Image = ImageB.Mat;
            }

            // With an option above WithoutVisualization, the image is sent, either annotated or
            // plain filtered; otherwise the exchange ends with the data.
            if (ImageOption > (byte)NorreVo.DirectionImage.WithoutVisualization)
                MyVisionDirector.MyPxEthServer.MyCommandManager.PutImage(Image);
        }

        /// <summary>
        /// Reads from offset 6 a count byte, then that many entries of five ints and four bytes,
        /// matching the layout _ReadPar sends. A count of 0 is rejected without touching the stored
        /// list.
        /// </summary>
        private void _SetPar()
        {
            MyVisionDirector.MyPxEthServer.BufferPointer = 6;
            byte Size = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            if (Size == 0)
            {
                MyVisionDirector.MyPxEthServer.SendMessage[4] = 11;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Probe Line Set Par Error");
                return;
            }
            // On a count change, the list is rebuilt from default PxProbeLineSet objects. With the
            // same count, the old objects are updated in place, so fields not carried in the
            // message survive: sending 4 entries over a stored 4 keeps all four objects.
            if (Size != MyVisionDirector.MyPxCore.MyProbeLine.ProbeLineSet.Count)
            {
                MyVisionDirector.MyPxCore.MyProbeLine.ProbeLineSet = new System.Collections.Generic.List<NorreVo.PxProbeLineSet>();
                for (int i = 0; i < Size; i++) MyVisionDirector.MyPxCore.MyProbeLine.ProbeLineSet.Add(new NorreVo.PxProbeLineSet());
            }

            for (int i = 0; i < Size; i++)
            {
                MyVisionDirector.MyPxCore.MyProbeLine.ProbeLineSet[i].StartX = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyProbeLine.ProbeLineSet[i].StartY = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyProbeLine.ProbeLineSet[i].EndX = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyProbeLine.ProbeLineSet[i].EndY = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyProbeLine.ProbeLineSet[i].Width = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyProbeLine.ProbeLineSet[i].ProbePar.PixelNoise = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyProbeLine.ProbeLineSet[i].ProbePar.PixelPressure = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                // Zero gives false and every other value gives true; the read reply sends true as
                // 1.
                byte Dark = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                if (Dark == 0) MyVisionDirector.MyPxCore.MyProbeLine.ProbeLineSet[i].ProbePar.Dark = false;
                else MyVisionDirector.MyPxCore.MyProbeLine.ProbeLineSet[i].ProbePar.Dark = true;
                MyVisionDirector.MyPxCore.MyProbeLine.ProbeLineSet[i].ProbePar.GrayValue = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            }
            // Success gets the same header-only reply as the error path and differs only in the
            // CommandReceived text.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 11;
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Probe Line Set Par");
        }

        /// <summary>
        /// Writes the stored settings, count byte first at offset 5, in the layout _SetPar accepts
        /// at offset 6. A read reply's payload therefore has the shape of a set request.
        /// </summary>
        private void _ReadPar()
        {
            byte Size = (byte)MyVisionDirector.MyProbeLine.ProbeLineNumber;

            MyVisionDirector.MyPxEthServer.SendMessage[4] = 11;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(Size);

            // An empty list sends just the count byte, without raising CommandReceived.
            if (Size == 0)
            {
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            }
            else
            {
                for (int i = 0; i < Size; i++)
                {
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyProbeLine.ProbeLineSet[i].StartX);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyProbeLine.ProbeLineSet[i].StartY);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyProbeLine.ProbeLineSet[i].EndX);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyProbeLine.ProbeLineSet[i].EndY);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyProbeLine.ProbeLineSet[i].Width);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyProbeLine.ProbeLineSet[i].ProbePar.PixelNoise);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyProbeLine.ProbeLineSet[i].ProbePar.PixelPressure);
                    if (MyVisionDirector.MyPxCore.MyProbeLine.ProbeLineSet[i].ProbePar.Dark == false) MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0); else MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(MyVisionDirector.MyPxCore.MyProbeLine.ProbeLineSet[i].ProbePar.GrayValue);
                }
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Probe Line Read Par");
            }
        }
    }

}
