/*
 * Locates fitted lines in a camera frame or a supplied image through the core fit line measure,
 * and serves the results over the Ethernet command channel. GetFitLine puts the frame in the
 * shared _Temp field. _FilterFrames filters that frame with the director's StandardFilter and
 * gives a clone to the core, and the filtered frame returns with the measures. Server selects
 * _ReadPar, _SetPar or _Get from the request's mode byte; these read and write bytes through the
 * command manager while BufferPointer tracks the position. Each line search's settings are held in
 * the core's FitLineSet list, shared by the accessors and the handlers.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using NorreVo;
using PxVisionDirector;
using System;
using System.Collections.Generic;


namespace PxMeasures
{



    public class FitLine
    {
        /// <summary>
        /// Director through which this class reaches the camera, the core fit line measure, the
        /// standard filter and the Ethernet server.
        /// </summary>
        readonly PxVisionDirector.PxDirector MyVisionDirector;


        /// <summary> Inizitial the class </summary>
        /// <param name="_MyVisionDirector">Handler to PxVisionDirector</param>
        public FitLine(PxVisionDirector.PxDirector _MyVisionDirector)
        {
            MyVisionDirector = _MyVisionDirector;
        }


        /// <summary>
        /// Read through the director on every access, so it follows whichever core measure the
        /// director holds.
        /// </summary>
        internal NorreVo.PxFitLine FitLineCs { get { return MyVisionDirector.MyPxCore.MyFitLine; } }
        /// <summary>
        /// Return the number of find Fit Line setted
        /// </summary>
        public int FitLineNumber { get { return FitLineCs.FitLineSet.Count; } }


        /// <summary>
        /// Get the List of FitLineSet setted
        /// </summary>
        /// <returns></returns>
        public List<PxFitLineSet> GetFitLineSetted
        {
            get
            {
                // Gives the core's live list; edits through it change the settings directly, but a
                // list later replaced by _SetPar is not tracked through an old reference.
                return FitLineCs.FitLineSet;
            }
        }


        /// <summary>
        /// Read the Setting of a FitLineSet in FitLine Set List
        /// </summary>
        /// <param name="FitLineIndex">Index of the FitLine</param>
        /// <returns></returns>
        public PxFitLineSet ReadFitLineSetting(int FitLineIndex)
        {
            // Indexes outside 0 to FitLineNumber - 1 return null instead of throwing; with one
            // set, only index 0 returns a value.
            if ((FitLineIndex >= 0) && (FitLineIndex < FitLineNumber))
                return GetFitLineSetted[FitLineIndex];
            else
                return null;
        }

        /// <summary>
        /// Frame shared between GetFitLine and _FilterFrames: the input frame first, then its
        /// filtered version that the caller receives.
        /// </summary>
        private Mat _Temp;


        /// <summary> Get the parameter of Fit Line from the last image received</summary> 
        public PxCore.PxVisionError GetFitLine(out PxFitLineSet[] FitLineMeasures, out Mat Image)
        {

            // Null selects the camera path of the full overload.
            return GetFitLine(null, out FitLineMeasures, out Image);
        }


        /// <summary> Get the parameter of Fit Line from the last image received</summary> 
        public PxCore.PxVisionError GetFitLine(Mat InputImage, out PxFitLineSet[] FitLineMeasures, out Mat Image)
        {


            // Both outputs start null, so each error return below leaves them null.
            FitLineMeasures = null;
            Image = null;

            if (InputImage == null)
            {
                // The camera writes into _Temp, and any camera error goes back to the caller
                // unchanged.
                PxCore.PxVisionError CamerOut = MyVisionDirector.MyPxCamera.GetFrames(out _Temp);

                if (CamerOut != PxCore.PxVisionError.VisionNoError)
                    return CamerOut;


                // A no-error result without a frame is reported separately, so filtering never
                // sees null.
                if (_Temp == null)
                    return PxCore.PxVisionError.RequestFrameToCameraWithoutReceving;


            }
            else
            {
                // A caller's image bypasses the camera.
                _Temp = InputImage;
            }

            // Must follow the assignment of _Temp, since _FilterFrames reads _Temp and replaces it
            // with the filtered frame.
            FitLineMeasures = _FilterFrames();


            // The filtered frame, not the clone the measure used.
            Image = _Temp;

            return PxCore.PxVisionError.VisionNoError;
        }


        /// <summary> Filter the Frame in arriving</summary>
        private PxFitLineSet[] _FilterFrames()
        {


            // The frame is filtered before measuring, and the clone keeps the core's work off the
            // image handed back.
            _Temp = MyVisionDirector.StandardFilter(_Temp);
            Mat TheInput = _Temp.Clone();

            PxFitLineSet[] FitLineOut = FitLineCs.GetFitLine(TheInput);


            return FitLineOut;

        }


        /// <summary>
        /// Index 5 of the request chooses the handler; any other value leaves the request
        /// unanswered.
        /// </summary>
        internal void Server()
        {
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.ReadParameter) _ReadPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.SetParameter) _SetPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.GetData) _Get();
        }

        private void _Get()
        {

            // Index 6 chooses the image option sent after the data.
            byte ShowImage = MyVisionDirector.MyPxEthServer.ReceiveMessage[6];

            PxCore.PxVisionError Error;
            // No input image is passed, so a fresh camera frame is measured.
            Error = MyVisionDirector.MyFitLine.GetFitLine(out PxFitLineSet[] FitLineOut, out Mat Img);
            // A failure or null result sends a header-only error reply and no image.
            if (Error != PxCore.PxVisionError.VisionNoError || FitLineOut == null)
            {
                MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)PxCommand.MainCommand.Error;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Fit Line Get Data Error");
                return;
            }


            // 12 is the code placed at index 4 of fit line replies, in every handler of this
            // class.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 12;

            // The data starts at index 5 with the line count, then the camera's millimetre
            // conversion factor, passed to SetIntD with 100000000, so the receiver must use that
            // same factor to read it back.
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)FitLineOut.Length);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(MyVisionDirector.MyPxCamera.ConversionFactorMM, 100000000);

            for (int i = 0; i < FitLineOut.Length; i++)
            {
                // Per line: the GetOk byte, start X and Y, end X and Y, angle and length.
                if (FitLineOut[i].GetOk)
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);
                else
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);

                // Coordinates and length are cast to int, which drops the fraction: 120.8 goes out
                // as 120 and -3.6 as -3.
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)FitLineOut[i].FitLineStartX);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)FitLineOut[i].FitLineStartY);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)FitLineOut[i].FitLineEndX);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)FitLineOut[i].FitLineEndY);
                // Unlike the casts around it, the angle goes through SetIntD with 10, so it keeps
                // a different precision than the coordinates.
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(FitLineOut[i].FitLineAngleDrg, 10);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)FitLineOut[i].FitLineLength);



            }

            // BufferPointer after the writes gives the send length.
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);

            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Fit Line Get Data");

            // For the modified view, each line is drawn with its index on a Bgr copy, which
            // replaces Img.
            if (ShowImage == (byte)PxCore.TypeShowImage.ShowModified)
            {
                Image<Bgr, byte> TempImage = Img.ToImage<Bgr, byte>();

                for (int i = 0; i < FitLineOut.Length; i++)
                    ImageDraw.MeasureDraw.DrawFitLine(TempImage, FitLineOut[i], i, true, false);

                Img = TempImage.Mat;

            }

            // The image is sent after the data, only for values above WithoutVisualization.
            if (ShowImage > (byte)DirectionImage.WithoutVisualization)
                MyVisionDirector.MyPxEthServer.MyCommandManager.PutImage(Img);
        }


        private void _SetPar()
        {
            // Parameters start at index 6, after the mode byte; the first is the number of lines.
            MyVisionDirector.MyPxEthServer.BufferPointer = 6;
            byte FitLineNumber = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            // A zero count returns before any setting changes; the reply holds only the header,
            // and the logged message reports an error.
            if (FitLineNumber == 0)
            {
                MyVisionDirector.MyPxEthServer.SendMessage[4] = 12;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Fit Line Set Par Error");
                return;
            }

            // A changed count replaces every set with defaults; an equal count overwrites the
            // existing sets field by field.
            if (FitLineNumber != MyVisionDirector.MyPxCore.MyFitLine.FitLineSet.Count)
            {
                MyVisionDirector.MyPxCore.MyFitLine.FitLineSet = new List<PxFitLineSet>();
                for (int i = 0; i < FitLineNumber; i++)
                    MyVisionDirector.MyPxCore.MyFitLine.FitLineSet.Add(new PxFitLineSet());
            }

            for (int i = 0; i < FitLineNumber; i++)
            {
                // Coordinates and Width arrive as whole ints stored into doubles, so values set
                // here have no fraction; Step stays an int.
                MyVisionDirector.MyPxCore.MyFitLine.FitLineSet[i].StartX = (double)MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyFitLine.FitLineSet[i].StartY = (double)MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyFitLine.FitLineSet[i].EndX = (double)MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyFitLine.FitLineSet[i].EndY = (double)MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyFitLine.FitLineSet[i].Width = (double)MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyFitLine.FitLineSet[i].Step = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                // The probe's noise and pressure values each come from one byte, so each lies in 0
                // to 255.
                MyVisionDirector.MyPxCore.MyFitLine.FitLineSet[i].ProbePar.PixelNoise = (int)MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyFitLine.FitLineSet[i].ProbePar.PixelPressure = (int)MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();

                // Dark arrives as a byte: 0 gives false, and any other value, 2 included, gives
                // true.
                byte Temp = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                if (Temp == 0)
                    MyVisionDirector.MyPxCore.MyFitLine.FitLineSet[i].ProbePar.Dark = false;
                else
                    MyVisionDirector.MyPxCore.MyFitLine.FitLineSet[i].ProbePar.Dark = true;

                // GrayValue is stored as received, and TypeMethod is the last field of each line.
                MyVisionDirector.MyPxCore.MyFitLine.FitLineSet[i].ProbePar.GrayValue = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyFitLine.FitLineSet[i].TypeMethod = (int)MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();

            }
            // The reply carries only the header up to index 5.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 12;
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);

            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Fit Line Set Par");
        }


        private void _ReadPar()
        {
            // The count is written as one byte.
            byte FitLineNumber = (byte)MyVisionDirector.MyFitLine.FitLineNumber;

            MyVisionDirector.MyPxEthServer.SendMessage[4] = 12;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(FitLineNumber);

            // With no lines, only the count byte is sent, and no CommandReceived message is
            // raised.
            if (FitLineNumber == 0)
            {
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            }
            else
            {
                for (int i = 0; i < FitLineNumber; i++)
                {
                    // Fields go out in the order _SetPar reads them; doubles are truncated to int,
                    // so a start X of 10.9 reads back as 10.
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyFitLine.FitLineSet[i].StartX);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyFitLine.FitLineSet[i].StartY);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyFitLine.FitLineSet[i].EndX);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyFitLine.FitLineSet[i].EndY);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyFitLine.FitLineSet[i].Width);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyFitLine.FitLineSet[i].Step);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyFitLine.FitLineSet[i].ProbePar.PixelNoise);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyFitLine.FitLineSet[i].ProbePar.PixelPressure);
                    // Dark is sent as 1 for true and 0 for false, matching what _SetPar accepts.
                    if (MyVisionDirector.MyPxCore.MyFitLine.FitLineSet[i].ProbePar.Dark == false)
                        MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);
                    else
                        MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(MyVisionDirector.MyPxCore.MyFitLine.FitLineSet[i].ProbePar.GrayValue);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyFitLine.FitLineSet[i].TypeMethod);
                }

                // Sends up to the current BufferPointer after all lines are written.
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Fit Line Read Par");
            }


        }
    }
}
