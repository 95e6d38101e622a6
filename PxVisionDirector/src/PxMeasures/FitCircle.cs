/*
 * Serves fit-circle measurements for the vision director, both to in-process callers and to
 * commands that arrive over the Ethernet server. GetFitCircle takes an image from the caller or
 * grabs one from the camera and stores it in _Temp. _FilterFrames then replaces _Temp with the
 * standard-filtered frame and hands a clone of it to the core fit-circle engine. Server dispatches
 * on byte 5 of the received message to read the settings, overwrite them, or measure and reply.
 * The settings list lives in the core object, so the read and set handlers share one field order
 * that both ends of the link must keep.
 */
using System;
using System.Collections.Generic;
using Emgu.CV;
using NorreVo;
using static NorreVo.PxCore;

namespace PxMeasures
{
    public class FitCircle
    {
        /// <summary>
        /// Holds the frame being processed: GetFitCircle writes it, _FilterFrames replaces it with
        /// the filtered frame, and that filtered frame is what GetFitCircle hands back as Image.
        /// Two overlapping calls on one instance would share this field.
        /// </summary>
        private Mat _Temp;
        private readonly PxVisionDirector.PxDirector MyVisionDirector;

        public FitCircle(PxVisionDirector.PxDirector _MyVisionDirector)
        {
            MyVisionDirector = _MyVisionDirector;
        }

        /// <summary>
        /// Resolved through the director on every access, so a replaced MyPxCore.MyFitCircle is
        /// picked up without rebuilding this wrapper.
        /// </summary>
        internal PxFitCircle FitCircleCs => MyVisionDirector.MyPxCore.MyFitCircle;

        public int FitCircleNumber => FitCircleCs.FitCircleSet.Count;

        /// <summary>
        /// Returns the core's live list rather than a copy; _SetPar may swap in a new list, so a
        /// reference kept by a caller can go stale after a set command.
        /// </summary>
        public List<PxFitCircleSet> GetFitCircleSetted => FitCircleCs.FitCircleSet;

        public PxFitCircleSet ReadFitCircleSetting(int FitCircleIndex)
        {
            // Out-of-range indexes return null instead of throwing; with an empty list every index
            // does.
            if (FitCircleIndex < 0 || FitCircleIndex >= FitCircleNumber) return null;
            return GetFitCircleSetted[FitCircleIndex];
        }

        public PxCore.PxVisionError GetFitCircle(out PxFitCircleSet[] FitCircleMeasures, out Mat Image)
        {
            // Passing null makes the full overload grab a fresh camera frame.
            return GetFitCircle(null,out FitCircleMeasures,out Image);
        }

        public PxCore.PxVisionError GetFitCircle(Mat InputImage,out PxFitCircleSet[] FitCircleMeasures, out Mat Image)
        {
            // Both outs are cleared first, so every early return leaves them null.
            FitCircleMeasures = null;
            Image = null;
            if (InputImage == null)
            {
                // A camera error code is returned to the caller unchanged.
                PxVisionError err = MyVisionDirector.MyPxCamera.GetFrames(out _Temp);

                if (err != PxVisionError.VisionNoError)
                {
                    return err;
                }

                // A grab that reports no error but yields no Mat is still treated as a vision
                // failure.
                if (_Temp == null) return PxVisionError.WrongVision;
            }
            else
            {
                _Temp = InputImage;
            }

            FitCircleMeasures = _FilterFrames();

            // Image is the filtered frame, not the raw input, because _FilterFrames reassigned
            // _Temp.
            Image = _Temp;

            return PxVisionError.VisionNoError;
        }


        private PxFitCircleSet[] _FilterFrames()
        {
            _Temp = MyVisionDirector.StandardFilter(_Temp);

            // The engine gets a clone, so whatever it does to its input leaves the frame returned
            // as Image untouched.
            Mat ImageSettings = _Temp.Clone();

            PxFitCircleSet[] FitCircleMeasures = FitCircleCs.GetFitCircle(ImageSettings);

            return FitCircleMeasures;
        }

        internal void Server()
        {
            // Byte 5 of the request selects the parameter mode; a value that matches none of the
            // three modes produces no reply at all.
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.ReadParameter) _ReadPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.SetParameter) _SetPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.GetData) _Get();
        }

        private void _Get()
        {
            // Byte 6 of the request is the echo flag; after the data reply it decides whether an
            // image follows and whether the measures are drawn on it.
            byte EchoFlag = MyVisionDirector.MyPxEthServer.ReceiveMessage[6];

            // Goes through the director's instance with no input image, so each network request
            // measures a fresh camera frame.
            PxVisionError FramesError = MyVisionDirector.MyFitCircle.GetFitCircle(out PxFitCircleSet[] Measures, out Mat Image);
            if (FramesError != PxVisionError.VisionNoError)
            {
                // Error reply: the error command code is placed in SendMessage[4] and 5 is passed
                // to Send, the position right after that byte, so no payload is written.
                MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)PxCommand.MainCommand.Error;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Fit Circle Get Data Error");
                return;
            }
            // The count goes out as one byte, so 300 results would be announced as 44 while the
            // loop below still writes all 300.
            byte NumberOfMeas = (byte)Measures.Length;

            // Reply code 13 goes in SendMessage[4] and the payload starts at position 5: the
            // count, then the camera's millimetre conversion factor written with scale 100000000.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 13;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(NumberOfMeas);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD((MyVisionDirector.MyPxCamera.ConversionFactorMM), 100000000);

            // Per measure the layout is: OK byte (1 or 0), start X, start Y, end X, end Y, radius
            // with scale 100, center X, center Y. The (int) casts truncate, so a center X of 123.9
            // is sent as 123.
            for (int i = 0; i < Measures.Length; i++)
            {
                if (Measures[i].GetOk) MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);
                else MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Measures[i].FitStartPoint.X);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Measures[i].FitStartPoint.Y);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Measures[i].FitEndPoint.X);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Measures[i].FitEndPoint.Y);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD((Measures[i].FitRadius), 100);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Measures[i].FitCenterX);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Measures[i].FitCenterY);
            }

            // The data reply goes out before any image, so the receiver gets the measurements
            // first.
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Fit Circle Get Data");

            if (EchoFlag == (byte)PxCore.TypeShowImage.ShowModified)
            {
                // Drawing works on a BGR copy of the filtered frame; Image is then pointed at that
                // copy's Mat, so in this mode the plain frame is not sent.
                Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte> ImageToDraw = Image.ToImage<Emgu.CV.Structure.Bgr, byte>();
                // Each circle is drawn with its index i, matching its position in the data reply.
                for (int i = 0; i < Measures.Length; i++) ImageDraw.MeasureDraw.DrawFitCircle(ImageToDraw, Measures[i], i, true, false);
                Image = ImageToDraw.Mat;
            }

            // Any echo flag above WithoutVisualization sends an image: the annotated one for
            // ShowModified, otherwise the filtered frame.
            if (EchoFlag > (byte)DirectionImage.WithoutVisualization)
                MyVisionDirector.MyPxEthServer.MyCommandManager.PutImage(Image);
        }

        private void _SetPar()
        {

            // Parsing starts at position 6, right after the mode byte, where the request carries
            // the set count.
            MyVisionDirector.MyPxEthServer.BufferPointer = 6;

            byte SetSize = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();

            // A count of 0 is answered before the stored settings are touched, so the existing
            // list stays as it was.
            if(SetSize == 0)
            {
                MyVisionDirector.MyPxEthServer.SendMessage[4] = 13;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Fit Circle Set Par Error");
                return;
            }

            // The list is rebuilt only when the count differs. With an equal count the existing
            // objects are overwritten in place, so their fields that the message does not carry
            // keep their old values; a different count drops all previous settings.
            if(SetSize != MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet.Count)
            {
                MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet = new List<PxFitCircleSet>();
                for (int i = 0; i < SetSize; i++) MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet.Add(new PxFitCircleSet());
            }

            // The read order here must mirror _ReadPar's write order: center X, center Y, external
            // radius, internal radius, start, end and step angles (scale 100), acquisition
            // direction, method type, pixel noise, pixel pressure, dark flag, gray value.
            for (int i = 0; i < SetSize; i++)
            {
                MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet[i].CenterX = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet[i].CenterY = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet[i].ExternalRadius = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet[i].InternalRadius = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet[i].StartAngle = MyVisionDirector.MyPxEthServer.MyCommandManager.GetIntD(100);
                MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet[i].EndAngle = MyVisionDirector.MyPxEthServer.MyCommandManager.GetIntD(100);
                MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet[i].StepAngle = MyVisionDirector.MyPxEthServer.MyCommandManager.GetIntD(100);
                MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet[i].AcqDirection = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet[i].TypeMethod = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet[i].ProbePar.PixelNoise = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet[i].ProbePar.PixelPressure = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                // Any nonzero byte sets Dark; only 0 clears it.
                byte flag = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                if (flag == 0) MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet[i].ProbePar.Dark = false;
                else MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet[i].ProbePar.Dark = true;
                MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet[i].ProbePar.GrayValue = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            }

            // The acknowledgement carries code 13 with no payload fields.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 13;
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Fit Circle Set Par");
        }

        private void _ReadPar()
        {
            // Cast to byte, so with more than 255 settings the count wraps and only the first
            // count-modulo-256 entries are written.
            byte SetSize = (byte)MyVisionDirector.MyFitCircle.FitCircleNumber;

            MyVisionDirector.MyPxEthServer.SendMessage[4] = 13;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;

            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(SetSize);

            // An empty list still replies with code 13 and a zero count byte; only the non-empty
            // branch raises CommandReceived.
            if(SetSize == 0)
            {
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            }
            else
            {
                for (int i = 0; i < SetSize; i++)
                {
                    // The (int) casts truncate the stored center and radius values before they are
                    // sent.
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet[i].CenterX);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet[i].CenterY);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet[i].ExternalRadius);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet[i].InternalRadius);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet[i].StartAngle, 100);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet[i].EndAngle, 100);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet[i].StepAngle, 100);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet[i].AcqDirection);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet[i].TypeMethod);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet[i].ProbePar.PixelNoise);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet[i].ProbePar.PixelPressure);
                    // Dark goes out as 1 or 0, which _SetPar reads back as nonzero or zero.
                    if (!MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet[i].ProbePar.Dark) MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);
                    else MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(MyVisionDirector.MyPxCore.MyFitCircle.FitCircleSet[i].ProbePar.GrayValue);
                }
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Fit Circle Read Par");
            }
        }
    }
}
