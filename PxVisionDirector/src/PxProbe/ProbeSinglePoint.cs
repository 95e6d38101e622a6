/*
 * Measures single-point probes over a frame and serves them and their settings over Ethernet.
 * GetProbeSinglePoint takes a frame from the caller or the director's camera, runs the director's
 * standard filter, and passes a clone to the core probe object, returning its results beside the
 * filtered frame. _Temp carries the frame between these steps. Server dispatches on byte 5 of the
 * request to _ReadPar, _SetPar or _Get. The set list on the core probe object is the state the two
 * parameter handlers read and write and the measurement uses.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using ImageDraw;
using NorreVo;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PxProbe
{
    public class ProbeSinglePoint
    {
        /// <summary>
        /// Working frame from acquisition or the caller, replaced by the filtered frame; it is what
        /// GetProbeSinglePoint hands back as Image.
        /// </summary>
        private Mat _Temp;
        PxVisionDirector.PxDirector MyVisionDirector;

        public ProbeSinglePoint(PxVisionDirector.PxDirector _MyVisionDirector)
        {
            MyVisionDirector = _MyVisionDirector;
        }

        /// <summary>
        /// Reads through to the core's probe object on every access, so the count, list and
        /// measurement see what _SetPar last wrote there.
        /// </summary>
        internal NorreVo.PxProbleSinglePoint ProbleSinglePointCs
        {
            get
            {
                return MyVisionDirector.MyPxCore.MyProbeSinglePoint;
            }
        }

        public int ProbleSinglePointNumber
        {
            get
            {
                return ProbleSinglePointCs.ProbeSinglePointSet.Count;
            }
        }

        public List<PxProbeSinglePointSet> GetProbeSetted
        {
            get
            {
                return ProbleSinglePointCs.ProbeSinglePointSet;
            }
        }

        /// <summary>
        /// Valid indexes run from 0 to count minus 1; with three sets, 3 or -1 give null instead of
        /// throwing.
        /// </summary>
        public PxProbeSinglePointSet ReadProbeSinglePointSetting(int ProbeSinglePointIndex)
        {
            if (ProbeSinglePointIndex < 0 || ProbeSinglePointIndex >= ProbleSinglePointNumber) return null;
            return ProbleSinglePointCs.ProbeSinglePointSet[ProbeSinglePointIndex];
        }

        public PxCore.PxVisionError GetProbeSinglePoint(out PxProbeSinglePointSet[] ProbeData, out Mat Image)
        {
            return GetProbeSinglePoint(null, out ProbeData, out Image);
        }

        /// <summary>
        /// Acquisition errors pass through unchanged and a null frame with no error gives
        /// AcquireImageNull; ProbeData stays null in both cases. No result check follows, so a
        /// success code comes with whatever the core returns.
        /// </summary>
        public PxCore.PxVisionError GetProbeSinglePoint(Mat InputImage, out PxProbeSinglePointSet[] ProbeData, out Mat Image)
        {
            ProbeData = null;
            Image = null;

            if (InputImage == null)
            {
                PxCore.PxVisionError Error = MyVisionDirector.MyPxCamera.GetFrames(out _Temp);
                if (Error != PxCore.PxVisionError.VisionNoError) return Error;
                if (_Temp == null) return PxCore.PxVisionError.AcquireImageNull;
            }
            else
            {
                // _Temp takes InputImage itself, not a copy, so the caller's image is what gets
                // filtered and returned.
                _Temp = InputImage;
            }

            ProbeData = _FilterFrames();
            Image = _Temp;

            return PxCore.PxVisionError.VisionNoError;
        }

        private PxProbeSinglePointSet[] _FilterFrames()
        {
            _Temp = MyVisionDirector.StandardFilter(_Temp);

            // The core probe gets a clone, so anything it does to its input stays off _Temp, which
            // is returned as the image.
            Mat Image = _Temp.Clone();

            PxProbeSinglePointSet[] Result = ProbleSinglePointCs.GetProbeSinglePoint(Image);

            return Result;
        }

        internal void Server()
        {
            // Byte 5 of the received message picks the handler; a value matching none of the three
            // modes gets no reply.
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.ReadParameter) _ReadPar();
            if(MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.SetParameter) _SetPar();
            if(MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.GetData) _Get();            
        }

        private void _Get()
        {
            byte ShowImage;

            // Byte 6 chooses the image option: ShowModified draws the probes, and any value above
            // WithoutVisualization sends the image after the data reply.
            ShowImage = MyVisionDirector.MyPxEthServer.ReceiveMessage[6];

            PxProbeSinglePointSet[] PData;
            Mat Image;
            PxCore.PxVisionError Error;

            // A failed acquisition is answered with command byte 0, as a refused set is.
            Error = MyVisionDirector.MyProbeSinglePoint.GetProbeSinglePoint(out PData, out Image);
            if (Error != PxCore.PxVisionError.VisionNoError)
            {
                MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)PxCommand.MainCommand.Error;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);

                if (MyVisionDirector.MyPxEthServer.CommandReceived != null)
                    MyVisionDirector.MyPxEthServer.CommandReceived("Probe Single Get Data Error");
                return;
            }

            // On success the reply carries 9 in byte 4, with the payload from offset 5: probe
            // count, the camera's ConversionFactorMM, then one record per probe.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 9; //command
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;

            // The count goes out as a single byte, so only up to 255 probes can be described.
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)PData.Length);
            // The conversion factor is passed with the scale 100000000; the receiver must use the
            // same scale to read it back.
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(MyVisionDirector.MyPxCamera.ConversionFactorMM, 100000000);

            // Each record: ok byte (1 or 0), XpixelCenterCameraDistance,
            // YpixelCenterCameraDistance, ProbeAcqPointX and ProbeAcqPointY. For fractional values
            // the int casts drop the fraction toward zero, so 12.7 is sent as 12 and -3.9 as -3.
            for(int  i = 0; i < PData.Length; i++)
            {
                if(PData[i].GetOk == true) MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);
                else MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0); ;
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)PData[i].XpixelCenterCameraDistance);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)PData[i].YpixelCenterCameraDistance);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)PData[i].ProbeAcqPointX);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)PData[i].ProbeAcqPointY);
            }

            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            if (MyVisionDirector.MyPxEthServer.CommandReceived != null)
                MyVisionDirector.MyPxEthServer.CommandReceived("Probe Single Get Data");

            if(ShowImage == (byte)PxCore.TypeShowImage.ShowModified)
            {
                // ToImage(false) copies the pixels, so the marks go on a new frame. Each probe is
                // drawn with its index, and probes with GetOk also get a red 30 by 30 cross of
                // thickness 2 at the acquired point; Image then points at the marked frame.
                Image<Bgr, byte> Frame = Image.ToImage<Bgr, byte>(false);

                for (int i = 0; i < PData.Length; i++)
                {
                    MeasureDraw.DrawProbeSinglePoint(Frame, PData[i], i, true, false);
                    if (PData[i].GetOk == true)
                        GenericDraw.DrawCross(ref Frame, (float)PData[i].ProbeAcqPointX, (float)PData[i].ProbeAcqPointY, 30, 30, new Bgr(0, 0, 255), 2);
                }
                Image = Frame.Mat;
            }

            if(ShowImage > (byte)DirectionImage.WithoutVisualization)
                MyVisionDirector.MyPxEthServer.MyCommandManager.PutImage(Image);
        }

        private void _SetPar()
        {
            // Reading starts at offset 6, past the mode byte at 5; the first byte read is the
            // number of probe records that follow.
            MyVisionDirector.MyPxEthServer.BufferPointer = 6;
            byte CountData;
            byte DarkData;

            CountData = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();

            // A count of 0 is refused with an error reply and leaves the current list as it was.
            if(CountData == 0)
            {
                MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)PxCommand.MainCommand.Error;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);

                if (MyVisionDirector.MyPxEthServer.CommandReceived != null)
                    MyVisionDirector.MyPxEthServer.CommandReceived("Probe Single Set Par Error");
                return;
            }

            // A changed count replaces the list with fresh default sets, so going from 3 to 2
            // probes starts from two new sets and drops every earlier setting. An equal count
            // overwrites the existing sets in place, keeping fields this message does not carry.
            if (CountData != MyVisionDirector.MyPxCore.MyProbeSinglePoint.ProbeSinglePointSet.Count)
            {
                MyVisionDirector.MyPxCore.MyProbeSinglePoint.ProbeSinglePointSet = new List<PxProbeSinglePointSet>();
                for(int i = 0; i < CountData; i++)
                   MyVisionDirector.MyPxCore.MyProbeSinglePoint.ProbeSinglePointSet.Add(new PxProbeSinglePointSet());
            }

            // Per record, in order: StartX, StartY, EndX, EndY as ints, then PixelNoise,
            // PixelPressure, the dark flag and GrayValue as bytes; _ReadPar writes the same
            // sequence.
            for(int i = 0; i < CountData; i++)
            {
                MyVisionDirector.MyPxCore.MyProbeSinglePoint.ProbeSinglePointSet[i].StartX = (double)MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyProbeSinglePoint.ProbeSinglePointSet[i].StartY = (double)MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyProbeSinglePoint.ProbeSinglePointSet[i].EndX = (double)MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyProbeSinglePoint.ProbeSinglePointSet[i].EndY = (double)MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyProbeSinglePoint.ProbeSinglePointSet[i].ProbePar.PixelNoise = (int)MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyProbeSinglePoint.ProbeSinglePointSet[i].ProbePar.PixelPressure = (int)MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();

                // Any nonzero dark byte, such as 2, sets Dark to true.
                DarkData = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                if (DarkData == 0) MyVisionDirector.MyPxCore.MyProbeSinglePoint.ProbeSinglePointSet[i].ProbePar.Dark = false;
                else MyVisionDirector.MyPxCore.MyProbeSinglePoint.ProbeSinglePointSet[i].ProbePar.Dark = true;

                MyVisionDirector.MyPxCore.MyProbeSinglePoint.ProbeSinglePointSet[i].ProbePar.GrayValue = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            }
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 9; //command
            // Send is given 5, the offset where payload would start, so no settings are echoed
            // back.
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);

            if (MyVisionDirector.MyPxEthServer.CommandReceived != null)
                MyVisionDirector.MyPxEthServer.CommandReceived("Probe Single Set Par");
        }

        private void _ReadPar()
        {
            // The count is cast to one byte, matching the count byte _SetPar reads first.
            byte CountData = (byte)MyVisionDirector.MyProbeSinglePoint.ProbleSinglePointNumber;

            MyVisionDirector.MyPxEthServer.SendMessage[4] = 9; //command
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;

            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(CountData);

            // With no sets only the count byte is sent, and unlike the branch below no
            // CommandReceived notice is raised.
            if(CountData == 0)
            { 
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer); 
            }
            else
            { 
                for(int i = 0; i < CountData; i++)
                {
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyProbeSinglePoint.ProbeSinglePointSet[i].StartX);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyProbeSinglePoint.ProbeSinglePointSet[i].StartY);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyProbeSinglePoint.ProbeSinglePointSet[i].EndX);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyProbeSinglePoint.ProbeSinglePointSet[i].EndY);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyProbeSinglePoint.ProbeSinglePointSet[i].ProbePar.PixelNoise);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyProbeSinglePoint.ProbeSinglePointSet[i].ProbePar.PixelPressure);
                        // Dark goes out as 0 or 1, which _SetPar maps back to false and true.
                        if (!MyVisionDirector.MyPxCore.MyProbeSinglePoint.ProbeSinglePointSet[i].ProbePar.Dark)
                            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);
                        else
                            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(MyVisionDirector.MyPxCore.MyProbeSinglePoint.ProbeSinglePointSet[i].ProbePar.GrayValue);
                }
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
                if (MyVisionDirector.MyPxEthServer.CommandReceived != null)
                    MyVisionDirector.MyPxEthServer.CommandReceived("Probe Single Read Par");
            }
        }
    }
}
