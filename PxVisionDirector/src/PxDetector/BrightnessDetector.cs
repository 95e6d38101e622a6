/*
 * Runs the core brightness detection on a camera frame or on an image the caller supplies, and
 * serves the detection over the Ethernet command channel. GetBrightnessDetector fills the shared
 * _Temp frame. _FilterFrames then passes that frame through the director's StandardFilter and
 * gives a clone to the core detector, and the filtered frame is returned with the results. Server
 * picks _ReadPar, _SetPar or _Get from the request's mode byte; each reads request bytes and
 * writes reply bytes through the command manager, with BufferPointer marking the position. The
 * detector settings live in the core's BrightnessDetectorSet list, which the public accessors and
 * the server handlers share and which _SetPar may replace.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using NorreVo;
using PxVisionDirector;
using System;
using System.Collections.Generic;


namespace PxDetector
{



    public class BrightnessDetector
    {
        /// <summary>
        /// Director that holds the camera, the core detectors, the standard filter and the Ethernet
        /// server; every member of this class reaches them through it.
        /// </summary>
        readonly PxVisionDirector.PxDirector MyVisionDirector;


        /// <summary> Inizitial the class </summary>
        /// <param name="_MyVisionDirector">Handler to PxVisionDirector</param>
        public BrightnessDetector(PxVisionDirector.PxDirector _MyVisionDirector)
        {
            MyVisionDirector = _MyVisionDirector;
        }


        /// <summary>
        /// Looked up through the director on each access, so it returns whatever core detector the
        /// director holds at that moment rather than one cached at construction.
        /// </summary>
        internal NorreVo.PxBrightnessDetector BrightnessDetectorCs
        { get { return MyVisionDirector.MyPxCore.MyPxBrightnessDetector; } }



        /// <summary>
        /// Return the number of Brightness Detector setted
        /// </summary>
        public int BrightnessDetectorNumber { get { return BrightnessDetectorCs.BrightnessDetectorSet.Count; } }


        /// <summary>
        /// Get the List of BrightnessDetectorSet setted
        /// </summary>
        /// <returns></returns>
        public List<PxBrightnessDetectorSet> GetBrightnessDetectorSetted
        {
            get
            {
                // Returns the core's live list, not a copy, so edits to it change the detector
                // settings directly; after _SetPar installs a new list, a reference taken earlier
                // no longer tracks the core.
                return BrightnessDetectorCs.BrightnessDetectorSet;
            }
        }


        /// <summary>
        /// Read the Setting of a BrightnessDetectorSet in Brightness Detector Set List
        /// </summary>
        /// <param name="BrightnessDetectorIndex">Index of the Brightness Detector</param>
        /// <returns></returns>
        public PxBrightnessDetectorSet ReadBrightnessDetectorSetting(int BrightnessDetectorIndex)
        {
            // With three sets, indexes 0 to 2 return a set, while -1 or 3 return null instead of
            // throwing.
            if ((BrightnessDetectorIndex >= 0) && (BrightnessDetectorIndex < BrightnessDetectorNumber))
                return GetBrightnessDetectorSetted[BrightnessDetectorIndex];
            else
                return null;
        }


        /// <summary>
        /// Frame shared by GetBrightnessDetector and _FilterFrames: first the camera or caller
        /// image, then replaced by its filtered version, which is what the caller receives.
        /// </summary>
        private Mat _Temp;


        /// <summary> Get the result of Brightness Detector from the last image received</summary> 
        public PxCore.PxVisionError GetBrightnessDetector(out PxBrightnessDetectorSet[] BrightnessDetectorData, out Mat Image)
        {

            // Passing null makes the other overload take a new frame from the camera.
            return GetBrightnessDetector(null, out BrightnessDetectorData, out Image);
        }


        /// <summary> Get the result of Brightness Detector from the last image received</summary> 
        public PxCore.PxVisionError GetBrightnessDetector(Mat InputImage, out PxBrightnessDetectorSet[] BrightnessDetectorData, out Mat Image)
        {


            // Both outputs are cleared first, so every early error return leaves them null.
            BrightnessDetectorData = null;
            Image = null;

            if (InputImage == null)
            {
                // GetFrames writes straight into _Temp; any camera error is handed to the caller
                // unchanged.
                PxCore.PxVisionError CamerOut = MyVisionDirector.MyPxCamera.GetFrames(out _Temp);

                if (CamerOut != PxCore.PxVisionError.VisionNoError)
                    return CamerOut;


                // A no-error result that brings no frame is reported as its own error, so the
                // filter never runs on null.
                if (_Temp == null)
                    return PxCore.PxVisionError.RequestFrameToCameraWithoutReceving;


            }
            else
            {
                // A supplied image skips the camera and is used as given.
                _Temp = InputImage;
            }


            // _FilterFrames reads and reassigns _Temp, so it must run after _Temp is set above and
            // before _Temp is handed out below.
            BrightnessDetectorData = _FilterFrames();


            // The caller gets the filtered frame, not the clone the core detector worked on.
            Image = _Temp;

            return PxCore.PxVisionError.VisionNoError;
        }


        /// <summary> Filter the Frame in arriving</summary>
        private PxBrightnessDetectorSet[] _FilterFrames()
        {


            // The frame is filtered first. The clone then gives the core detector its own copy, so
            // any change the detector makes does not reach the image returned to the caller.
            _Temp = MyVisionDirector.StandardFilter(_Temp);
            Mat TheInput = _Temp.Clone();

            PxBrightnessDetectorSet[] BrightnessOut = BrightnessDetectorCs.GetBrightnessDetection(TheInput);


            return BrightnessOut;

        }

        /// <summary>
        /// The request byte at index 5 selects the handler; a value that matches none of the three
        /// modes produces no reply.
        /// </summary>
        internal void Server()
        {
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.ReadParameter) _ReadPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.SetParameter) _SetPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.GetData) _Get();
        }

        private void _Get()
        {

            // Byte 6 of the request decides whether an image follows the data reply and whether
            // the results are drawn on that image.
            byte ShowImage = MyVisionDirector.MyPxEthServer.ReceiveMessage[6];


            PxCore.PxVisionError Error;
            // Called with no input image, so a new camera frame is taken.
            Error = MyVisionDirector.MyBrightnessDetector.GetBrightnessDetector(out PxBrightnessDetectorSet[] BrightnessOut, out Mat Img);

            // On a camera failure or a null result, only a short error reply is sent, with no
            // image.
            if (Error != PxCore.PxVisionError.VisionNoError || BrightnessOut == null)
            {
                MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)PxCommand.MainCommand.Error;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Brightness Detector Get Data Error");
                return;
            }

            // 16 is the code written at index 4 of every successful brightness reply, here and in
            // both parameter handlers.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 16;


            // The reply data starts at index 5 with one count byte, then one byte per detector: 1
            // when GetOk is true, 0 otherwise. For three results ok, fail, ok the bytes are 3, 1,
            // 0, 1.
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)BrightnessOut.Length);

            for (int i = 0; i < BrightnessOut.Length; i++)
            {
                if (BrightnessOut[i].GetOk)
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);
                else
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);


            }

            // The send length is BufferPointer as it stands after the bytes written above.
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);

            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Brightness Detector Get Data");

            // For the modified view, each result is drawn with its index onto a Bgr copy, and Img
            // is swapped for that drawn image before it is sent.
            if (ShowImage == (byte)PxCore.TypeShowImage.ShowModified)
            {
                Image<Bgr, byte> TempImage = Img.ToImage<Bgr, byte>();
                for (int i = 0; i < BrightnessOut.Length; i++)
                    ImageDraw.DetectorDraw.DrawBrightnessDetector(TempImage, BrightnessOut[i], i, true, false);

                Img = TempImage.Mat;

            }


            // The image goes out after the data reply, and only when the byte is above
            // WithoutVisualization.
            if (ShowImage > (byte)DirectionImage.WithoutVisualization)
                MyVisionDirector.MyPxEthServer.MyCommandManager.PutImage(Img);
        }

        private void _SetPar()
        {
            // Request parameters start at index 6, right after the mode byte at index 5; the first
            // parameter is the number of detectors.
            MyVisionDirector.MyPxEthServer.BufferPointer = 6;
            byte BrightnessDetectorNumber = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            // A count of zero is answered with an error reply and leaves the current settings
            // untouched.
            if (BrightnessDetectorNumber == 0)
            {
                MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)PxCommand.MainCommand.Error;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Brightness Detector Set Par Error");
                return;
            }

            // The list is rebuilt from default sets only when the count changes. With the same
            // count, each existing set is overwritten in place, so any of its fields not carried
            // by the request keep their values.
            if (BrightnessDetectorNumber != MyVisionDirector.MyPxCore.MyPxBrightnessDetector.BrightnessDetectorSet.Count)
            {
                MyVisionDirector.MyPxCore.MyPxBrightnessDetector.BrightnessDetectorSet = new List<PxBrightnessDetectorSet>();
                for (int i = 0; i < BrightnessDetectorNumber; i++)
                    MyVisionDirector.MyPxCore.MyPxBrightnessDetector.BrightnessDetectorSet.Add(new PxBrightnessDetectorSet());
            }

            for (int i = 0; i < BrightnessDetectorNumber; i++)
            {

                // Each set reads as many ints as its RegionPar array holds, so the request layout
                // depends on that array's length. Four bytes follow: TypeRegion, ThMin, ThMax and
                // RgbChannel, in that order.
                for (int j = 0; j < MyVisionDirector.MyPxCore.MyPxBrightnessDetector.BrightnessDetectorSet[i].RegionPar.Length; j++)
                    MyVisionDirector.MyPxCore.MyPxBrightnessDetector.BrightnessDetectorSet[i].RegionPar[j] = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();

                MyVisionDirector.MyPxCore.MyPxBrightnessDetector.BrightnessDetectorSet[i].TypeRegion = (int)MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyPxBrightnessDetector.BrightnessDetectorSet[i].ThMin = (int)MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyPxBrightnessDetector.BrightnessDetectorSet[i].ThMax = (int)MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyPxBrightnessDetector.BrightnessDetectorSet[i].RgbChannel = (int)MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();


            }
            // The success reply holds only the header up to index 5, with no data.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 16;
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);

            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Brightness Detector Set Par");
        }

        private void _ReadPar()
        {
            // The count travels as a single byte in the reply.
            byte BrightnessDetectorNumber = (byte)MyVisionDirector.MyBrightnessDetector.BrightnessDetectorNumber;

            MyVisionDirector.MyPxEthServer.SendMessage[4] = 16;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(BrightnessDetectorNumber);

            // With no detectors, the reply holds just the zero count byte, and this path raises no
            // CommandReceived message.
            if (BrightnessDetectorNumber == 0)
            {
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            }
            else
            {
                // Fields are written in the same order and sizes _SetPar reads them: the RegionPar
                // ints, then TypeRegion, ThMin, ThMax and RgbChannel each narrowed to one byte.
                for (int i = 0; i < BrightnessDetectorNumber; i++)
                {
                    for (int j = 0; j < MyVisionDirector.MyPxCore.MyPxBrightnessDetector.BrightnessDetectorSet[i].RegionPar.Length; j++)
                        MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyPxBrightnessDetector.BrightnessDetectorSet[i].RegionPar[j]);

                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxBrightnessDetector.BrightnessDetectorSet[i].TypeRegion);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxBrightnessDetector.BrightnessDetectorSet[i].ThMin);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxBrightnessDetector.BrightnessDetectorSet[i].ThMax);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxBrightnessDetector.BrightnessDetectorSet[i].RgbChannel);

                }

                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);

                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Brightness Detector Read Par");
            }
        }
    }
}
