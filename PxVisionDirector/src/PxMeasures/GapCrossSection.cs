/*
 * Serves gap cross-section measurements for the vision director, both in-process and over the
 * Ethernet server, along the same path as the fit-circle handler. An image is taken from the
 * caller or the camera, standard-filtered into _Temp, and a clone goes to the core gap
 * cross-section engine. Server dispatches on byte 5 of the request to read the settings, replace
 * them, or measure and reply under code 8. The settings live in the core object's list, and the
 * set and read handlers share one field order for each section: start and end points, width,
 * minimum gap value, inside flag, pixel noise, high and low pixel pressure, dark flag and gray
 * value.
 */
using Emgu.CV;
using NorreVo;
using static NorreVo.PxCore;
using System.Collections.Generic;

namespace PxMeasures
{
    public  class GapCrossSection
    {
        /// <summary>
        /// Working frame shared between GetGapCrossSection and _FilterFrames; after a call it holds
        /// the filtered frame that is also returned as Image.
        /// </summary>
        private Mat _Temp;
        private readonly PxVisionDirector.PxDirector MyVisionDirector;

        public GapCrossSection(PxVisionDirector.PxDirector _MyVisionDirector)
        {
            MyVisionDirector = _MyVisionDirector;
        }

        /// <summary>
        /// Looked up through the director on each use, so it always reflects the core's current gap
        /// cross-section object.
        /// </summary>
        internal PxGapCrossSection GapCrossSectionCs => MyVisionDirector.MyPxCore.MyGapCrossSection;

        public int GapCrossSectionNumber => GapCrossSectionCs.GapCrossSectionSet.Count;

        /// <summary>
        /// Exposes the core's live list; a set command with a new count swaps that list for a new
        /// one, leaving earlier references pointing at the old one.
        /// </summary>
        public List<PxGapCrossSectionSet> GetGapCrossSectionSetted => GapCrossSectionCs.GapCrossSectionSet;

        public PxGapCrossSectionSet ReadGapCrossSectionSetting(int GapCrossSectionIndex)
        {
            // Indexes outside 0 to count-1 return null rather than throwing.
            if (GapCrossSectionIndex < 0 || GapCrossSectionIndex >= GapCrossSectionNumber) return null;
            return GetGapCrossSectionSetted[GapCrossSectionIndex];
        }

        public PxVisionError GetGapCrossSection(out PxGapCrossSectionSet[] GapCrossSectionMeasures, out Mat Image)
        {
            // A null input image means the next overload grabs a camera frame.
            return GetGapCrossSection(null,out GapCrossSectionMeasures, out Image);
        }

        public PxVisionError GetGapCrossSection(Mat InputImage, out PxGapCrossSectionSet[] GapCrossSectionMeasures, out Mat Image)
        {
            // Outs start as null so that both error paths return them empty.
            GapCrossSectionMeasures = null;
            Image = null;
            if (InputImage == null)
            {
                PxVisionError err = MyVisionDirector.MyPxCamera.GetFrames(out _Temp);

                if (err != PxVisionError.VisionNoError)
                {
                    return err;
                }

                // A successful grab that still yields no frame is reported as WrongVision.
                if (_Temp == null) return PxVisionError.WrongVision;
            }
            else
            {
                _Temp = InputImage;
            }

            GapCrossSectionMeasures = _FilterFrames();

            // The caller receives the filtered frame, the same one whose clone was measured.
            Image = _Temp;

            return PxVisionError.VisionNoError;
        }

        private PxGapCrossSectionSet[] _FilterFrames()
        {
            _Temp = MyVisionDirector.StandardFilter(_Temp);

            // Cloning keeps the engine's handling of its input separate from the frame returned as
            // Image.
            Mat ImageSettings = _Temp.Clone();

            PxGapCrossSectionSet[] GapCrossSectionMeasures = GapCrossSectionCs.GetGapCrossSection(ImageSettings);
            
            return GapCrossSectionMeasures;
        }

        internal void Server()
        {
            // The mode byte at position 5 picks the handler; an unknown mode sends nothing back.
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.ReadParameter) _ReadPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.SetParameter) _SetPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.GetData) _Get();
        }

        private void _Get()
        {
            // Echo flag from byte 6; it is applied only after the data reply has gone out.
            byte EchoFlag = MyVisionDirector.MyPxEthServer.ReceiveMessage[6];

            PxVisionError FramesError = MyVisionDirector.MyGapCrossSection.GetGapCrossSection(out PxGapCrossSectionSet[] Measures, out Mat Image);

            // Unlike the fit-circle handler, this check also rejects a null result array, so the
            // Length and loop below never see null.
            if (FramesError != PxVisionError.VisionNoError || Measures == null)
            {
                MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)PxCommand.MainCommand.Error;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Gap Cross Section Get Data Error");
                return;
            }

            // Sent as a single byte: 256 sections would be announced as 0.
            byte NumberOfMeas = (byte)Measures.Length;

            // Reply code 8 is written at SendMessage[4] and the payload is built from position 5:
            // count, then the conversion factor with scale 100000000.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 8;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(NumberOfMeas);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD((MyVisionDirector.MyPxCamera.ConversionFactorMM), 100000000);

            // Per section: OK byte, minimum and maximum measures, then the X and Y of the minimum
            // base, minimum opening, maximum base and maximum opening intersection points, ten
            // integers in all.
            for(int i=0; i < Measures.Length; i++)
            {
                if (Measures[i].GetOk)  MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);
                else MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);

                // The (int) casts truncate, so a minimum of 12.7 is sent as 12.
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Measures[i].MeasureMin);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Measures[i].MeasureMax);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Measures[i].MinBaseIntersectionPoint.X);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Measures[i].MinBaseIntersectionPoint.Y);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Measures[i].MinOpeningIntersectionPoint.X);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Measures[i].MinOpeningIntersectionPoint.Y);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Measures[i].MaxBaseIntersectionPoint.X);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Measures[i].MaxBaseIntersectionPoint.Y);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Measures[i].MaxOpeningIntersectionPoint.X);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Measures[i].MaxOpeningIntersectionPoint.Y);
            }

            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Gap Cross Section Get Data");

            if (EchoFlag == (byte)PxCore.TypeShowImage.ShowModified)
            {
                // Every section is drawn with its index onto a BGR copy, and Image then points at
                // the annotated copy.
                Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte> ImageToDraw = Image.ToImage<Emgu.CV.Structure.Bgr, byte>();
                for (int i = 0; i < Measures.Length; i++) ImageDraw.MeasureDraw.DrawGapCrossSection(ImageToDraw, Measures[i], i, true, false);
                Image = ImageToDraw.Mat;
            }

            // A flag above WithoutVisualization sends an image after the data reply; which image
            // depends on the ShowModified check above.
            if (EchoFlag > (byte)DirectionImage.WithoutVisualization)
                MyVisionDirector.MyPxEthServer.MyCommandManager.PutImage(Image);
        }

        private void _SetPar()
        {

            // Reading starts at position 6, where the set count follows the mode byte.
            MyVisionDirector.MyPxEthServer.BufferPointer = 6;

            byte SetSize = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();

            // An empty set is refused with the error command code, and the stored settings stay
            // unchanged.
            if (SetSize == 0)
            {
                MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)PxCommand.MainCommand.Error;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Gap Cross Section Set Par Error");
                return;
            }

            // A new list is built only on a count change; otherwise each existing section is
            // overwritten field by field, so its fields that the message does not carry keep their
            // values.
            if (SetSize != MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet.Count)
            {
                MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet = new List<PxGapCrossSectionSet>();
                for (int i = 0; i < SetSize; i++) MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet.Add(new PxGapCrossSectionSet());
            }

            // Must match _ReadPar's order exactly, or every field after the first mismatch is read
            // from the wrong position.
            for (int i = 0; i < SetSize; i++)
            {
                MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet[i].StartX = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet[i].StartY = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet[i].EndX = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet[i].EndY = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet[i].Width = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet[i].GapMinValue = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                // Nonzero means Inside is true; the same byte-to-bool rule is used for Dark below.
                byte flag = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                if (flag == 0) MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet[i].Inside = false;
                else MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet[i].Inside = true;
                MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet[i].ProbePar.PixelNoise = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                // The high and low pixel pressures are stored on the section itself, while noise,
                // dark and gray value go into ProbePar.
                MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet[i].PixelPressureHigh = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet[i].PixelPressureLow = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                flag = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                if (flag == 0) MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet[i].ProbePar.Dark = false;
                else MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet[i].ProbePar.Dark = true;
                MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet[i].ProbePar.GrayValue = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            }

            // The acknowledgement uses code 8 with no payload beyond the command byte.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 8;
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Gap Cross Section Set Par");
        }
            
        private void _ReadPar()
        {
            // The byte cast wraps counts above 255, which limits how many sections the loop
            // writes.
            byte SetSize = (byte)MyVisionDirector.MyGapCrossSection.GapCrossSectionNumber;

            MyVisionDirector.MyPxEthServer.SendMessage[4] = 8;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;

            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(SetSize);
            
            // A zero count still gets a reply carrying just the count byte, but without the
            // CommandReceived notice.
            if(SetSize == 0)
            {
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            }
            else
            {
                for (int i = 0; i < SetSize; i++)
                {
                    // Stored values are truncated to int before sending, so fractional points lose
                    // their fraction.
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet[i].StartX);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet[i].StartY);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet[i].EndX);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet[i].EndY);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet[i].Width);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet[i].GapMinValue);
                    // Booleans go out as 1 or 0, the same form _SetPar expects.
                    if (!MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet[i].Inside) MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);
                    else MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet[i].ProbePar.PixelNoise);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet[i].PixelPressureHigh);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet[i].PixelPressureLow);
                    if (!MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet[i].ProbePar.Dark) MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);
                    else MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(MyVisionDirector.MyPxCore.MyGapCrossSection.GapCrossSectionSet[i].ProbePar.GrayValue);
                }
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Gap Cross Section Read Par");
            }

            
        }
    }
}
