/*
 * Runs the core contrast detection on a camera frame or on a caller's image, and exposes the
 * detection through the Ethernet command channel. GetContrastDetector stores the frame in the
 * shared _Temp field. _FilterFrames then replaces _Temp with the director's StandardFilter output
 * and sends a clone of it to the core detector, and the filtered frame is returned with the
 * results. Server routes each request by its mode byte to _ReadPar, _SetPar or _Get, which move
 * bytes through the command manager while BufferPointer tracks the position. All settings are kept
 * in the core's ContrastDetectorSet list, which the accessors and handlers share.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using NorreVo;
using PxVisionDirector;
using System;
using System.Collections.Generic;


namespace PxDetector
{



    public class ContrastDetector
    {
        /// <summary>
        /// Director giving access to the camera, the core contrast detector, the standard filter
        /// and the Ethernet server.
        /// </summary>
        readonly PxVisionDirector.PxDirector MyVisionDirector;


        /// <summary> Inizitial the class </summary>
        /// <param name="_MyVisionDirector">Handler to PxVisionDirector</param>
        public ContrastDetector(PxVisionDirector.PxDirector _MyVisionDirector)
        {
            MyVisionDirector = _MyVisionDirector;
        }


        /// <summary>
        /// Resolved through the director on every access rather than stored, so it always reflects
        /// the core object the director currently holds.
        /// </summary>
        internal NorreVo.PxContrastDetector ContrastDetectorCs
        { get { return MyVisionDirector.MyPxCore.MyPxContrastDetector; } }



        /// <summary>
        /// Return the number of Contrast Detector setted
        /// </summary>
        public int ContrastDetectorNumber { get { return ContrastDetectorCs.ContrastDetectorSet.Count; } }


        /// <summary>
        /// Get the List of ContrastDetectorSet setted
        /// </summary>
        /// <returns></returns>
        public List<PxContrastDetectorSet> GetContrastDetectorSetted
        {
            get
            {
                // Hands out the core's own list rather than a copy. Changes through it reach the
                // detector at once, but a list replaced later by _SetPar is not seen through an
                // old reference.
                return ContrastDetectorCs.ContrastDetectorSet;
            }
        }


        /// <summary>
        /// Read the Setting of a ContrastDetectorSet in Contrast Detector Set List
        /// </summary>
        /// <param name="ContrastDetectorIndex">Index of the Contrast Detector</param>
        /// <returns></returns>
        public PxContrastDetectorSet ReadContrastDetectorSetting(int ContrastDetectorIndex)
        {
            // Out-of-range indexes return null rather than throwing; with two sets, index 2
            // already gives null.
            if ((ContrastDetectorIndex >= 0) && (ContrastDetectorIndex < ContrastDetectorNumber))
                return GetContrastDetectorSetted[ContrastDetectorIndex];
            else
                return null;
        }


        /// <summary>
        /// Working frame filled by GetContrastDetector and then replaced inside _FilterFrames by
        /// its filtered version, which becomes the caller's image.
        /// </summary>
        private Mat _Temp;


        /// <summary> Get the result of Contrast Detector from the last image received</summary> 
        public PxCore.PxVisionError GetContrastDetector(out PxContrastDetectorSet[] ContrastDetectorData, out Mat Image)
        {

            // A null image routes the call to the camera path of the full overload.
            return GetContrastDetector(null, out ContrastDetectorData, out Image);
        }


        /// <summary> Get the result of Contrast Detector from the last image received</summary> 
        public PxCore.PxVisionError GetContrastDetector(Mat InputImage, out PxContrastDetectorSet[] ContrastDetectorData, out Mat Image)
        {



            // Cleared up front, so each early return below leaves both outputs null.
            ContrastDetectorData = null;
            Image = null;

            if (InputImage == null)
            {
                // GetFrames fills _Temp directly, and its error code is returned as is.
                PxCore.PxVisionError CamerOut = MyVisionDirector.MyPxCamera.GetFrames(out _Temp);

                if (CamerOut != PxCore.PxVisionError.VisionNoError)
                    return CamerOut;


                // A successful call with no frame becomes a distinct error, keeping a null frame
                // out of the filter.
                if (_Temp == null)
                    return PxCore.PxVisionError.RequestFrameToCameraWithoutReceving;


            }
            else
            {
                // A caller's image replaces the camera frame and is used without change.
                _Temp = InputImage;
            }


            // Depends on _Temp being set just above; _FilterFrames reassigns it before it is
            // returned below.
            ContrastDetectorData = _FilterFrames();


            // This is the filtered frame; the core detector worked on a clone of it.
            Image = _Temp;

            return PxCore.PxVisionError.VisionNoError;
        }


        /// <summary> Filter the Frame in arriving</summary>
        private PxContrastDetectorSet[] _FilterFrames()
        {


            // The filter runs before detection. The cloned copy keeps the core detector's work off
            // the image the caller receives.
            _Temp = MyVisionDirector.StandardFilter(_Temp);
            Mat TheInput = _Temp.Clone();

            PxContrastDetectorSet[] ContrastOut = ContrastDetectorCs.GetContrastDetection(TheInput);


            return ContrastOut;

        }

        internal void Server()
        {
            // Index 5 of the request holds the mode; an unknown mode falls through all three
            // checks and nothing is sent.
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.ReadParameter) _ReadPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.SetParameter) _SetPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.GetData) _Get();
        }

        private void _Get()
        {

            // Index 6 selects the image option: none, plain, or with results drawn.
            byte ShowImage = MyVisionDirector.MyPxEthServer.ReceiveMessage[6];


            PxCore.PxVisionError Error;
            // No input image is given, so this takes a fresh camera frame through the director's
            // contrast detector.
            Error = MyVisionDirector.MyContrastDetector.GetContrastDetector(out PxContrastDetectorSet[] ContrastOut, out Mat Img);

            // Any failure yields a header-only error reply and stops before any image is sent.
            if (Error != PxCore.PxVisionError.VisionNoError || ContrastOut == null)
            {
                MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)PxCommand.MainCommand.Error;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Contrast Detector Get Data Error");
                return;
            }

            // 15 is the code placed at index 4 of every successful contrast reply, in all three
            // handlers.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 15;


            // From index 5 the reply holds the result count, then one byte per detector set to 1
            // for GetOk and 0 otherwise; two results fail, ok give 2, 0, 1.
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)ContrastOut.Length);

            for (int i = 0; i < ContrastOut.Length; i++)
            {
                if (ContrastOut[i].GetOk)
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);
                else
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);


            }

            // BufferPointer after the writes above serves as the send length.
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);

            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Contrast Detector Get Data");

            // In the modified view, every result is drawn with its index on a Bgr copy, and that
            // copy is what gets sent.
            if (ShowImage == (byte)PxCore.TypeShowImage.ShowModified)
            {
                Image<Bgr, byte> TempImage = Img.ToImage<Bgr, byte>();
                for (int i = 0; i < ContrastOut.Length; i++)
                    ImageDraw.DetectorDraw.DrawContrastDetector(TempImage, ContrastOut[i], i, true, false);

                Img = TempImage.Mat;

            }


            // The image follows the data reply and is sent only for values above
            // WithoutVisualization.
            if (ShowImage > (byte)DirectionImage.WithoutVisualization)
                MyVisionDirector.MyPxEthServer.MyCommandManager.PutImage(Img);
        }

        private void _SetPar()
        {
            // Parameters begin at index 6, after the mode byte; the first gives the number of
            // detectors.
            MyVisionDirector.MyPxEthServer.BufferPointer = 6;
            byte ContrastDetectorNumber = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            // Zero detectors is rejected with an error reply, and the stored settings stay as they
            // were.
            if (ContrastDetectorNumber == 0)
            {
                MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)PxCommand.MainCommand.Error;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Contrast Detector Set Par Error");
                return;
            }

            // A new count discards all sets and starts from defaults. An equal count keeps the
            // sets and overwrites only the fields read below.
            if (ContrastDetectorNumber != MyVisionDirector.MyPxCore.MyPxContrastDetector.ContrastDetectorSet.Count)
            {
                MyVisionDirector.MyPxCore.MyPxContrastDetector.ContrastDetectorSet = new List<PxContrastDetectorSet>();
                for (int i = 0; i < ContrastDetectorNumber; i++)
                    MyVisionDirector.MyPxCore.MyPxContrastDetector.ContrastDetectorSet.Add(new PxContrastDetectorSet());
            }

            for (int i = 0; i < ContrastDetectorNumber; i++)
            {

                // RegionPar ints come first, as many as the set's array length, then one byte each
                // for TypeRegion, ThMin, ThMax and RgbChannel.
                for (int j = 0; j < MyVisionDirector.MyPxCore.MyPxContrastDetector.ContrastDetectorSet[i].RegionPar.Length; j++)
                    MyVisionDirector.MyPxCore.MyPxContrastDetector.ContrastDetectorSet[i].RegionPar[j] = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();

                MyVisionDirector.MyPxCore.MyPxContrastDetector.ContrastDetectorSet[i].TypeRegion = (int)MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyPxContrastDetector.ContrastDetectorSet[i].ThMin = (int)MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyPxContrastDetector.ContrastDetectorSet[i].ThMax = (int)MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyPxContrastDetector.ContrastDetectorSet[i].RgbChannel = (int)MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();


            }
            // The reply is just the header up to index 5.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 15;
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);

            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Contrast Detector Set Par");
        }

        private void _ReadPar()
        {
            // The count is written as one byte.
            byte ContrastDetectorNumber = (byte)MyVisionDirector.MyContrastDetector.ContrastDetectorNumber;

            MyVisionDirector.MyPxEthServer.SendMessage[4] = 15;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(ContrastDetectorNumber);

            // An empty list sends only the count byte, and no CommandReceived message is raised
            // here.
            if (ContrastDetectorNumber == 0)
            {
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            }
            else
            {
                // Each set is written in the order _SetPar reads it, with the four trailing fields
                // narrowed to single bytes.
                for (int i = 0; i < ContrastDetectorNumber; i++)
                {
                    for (int j = 0; j < MyVisionDirector.MyPxCore.MyPxContrastDetector.ContrastDetectorSet[i].RegionPar.Length; j++)
                        MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyPxContrastDetector.ContrastDetectorSet[i].RegionPar[j]);

                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxContrastDetector.ContrastDetectorSet[i].TypeRegion);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxContrastDetector.ContrastDetectorSet[i].ThMin);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxContrastDetector.ContrastDetectorSet[i].ThMax);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxContrastDetector.ContrastDetectorSet[i].RgbChannel);

                }

                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);

                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Contrast Detector Read Par");
            }
        }
    }
}
