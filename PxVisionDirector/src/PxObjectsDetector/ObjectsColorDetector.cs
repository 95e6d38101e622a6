/*
 * Runs the color detection held in the core object on a camera frame or a supplied image, and
 * serves that detection and its settings over the Ethernet server. GetObjectColorDetector picks
 * the source image and stores it in _Temp. _FilterFrames then hands a copy of _Temp to the core
 * detector, so _Temp must be set before _FilterFrames runs. Server reads the parameter mode from
 * byte 5 of the received message and passes control to _ReadPar, _SetPar or _Get, each of which
 * builds its reply in the server's shared send buffer. The detector settings live in the core
 * object's list, which the public properties and the Ethernet handlers all share.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using NorreVo;
using PxVisionDirector;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PxObjectsDetector
{
    /// <summary>
    /// User interface for the objects color detector.<br></br>
    /// Finds continuous elements in a range of colors.<br></br>
    /// Example:<br></br>
    /// Find a set of continuous elements with high hue and nearby colors.<br></br>
    /// </summary>
    public class ObjectsColorDetector
    {
        /// <summary>
        /// Source image for the detection
        /// </summary>
        private Mat _Temp;

        /// <summary>
        /// Video director class
        /// </summary>
        private PxDirector MyVisionDirector;

        /// <summary>
        /// Keeps only the director reference; every later property and handler reaches the camera,
        /// core and Ethernet server through it, so it must not be null.
        /// </summary>
        public ObjectsColorDetector(PxVisionDirector.PxDirector _MyVisionDirector)
        {
            MyVisionDirector = _MyVisionDirector;
        }

        #region "Public section"
        /// <summary>
        /// Interface for PxObjectsColorDetector.cs
        /// </summary>
        public NorreVo.PxObjectsColorDetector ObjectsColorDetectorCs
        {
            // The core object is looked up through the director on every access rather than
            // cached, so it always reflects what the director holds at that moment.
            get { return (MyVisionDirector.MyPxCore.MyPxObjectsColorDetector); }
        }

        /// <summary>
        /// Count Number of Object color detector
        /// </summary>
        public int ObjectsColorDetectorNumber
        {
            // Counts the entries in the core settings list, which _SetPar can replace; this is the
            // bound used by ReadObjectsColorDetectorSetting and _ReadPar.
            get { return (ObjectsColorDetectorCs.ObjectsColorDetectorSet.Count); }
        }

        /// <summary>
        /// Returns the core object's own list, so adding, removing or editing entries through it
        /// changes the stored detector settings directly.
        /// </summary>
        public List<PxObjectsColorDetectorSet> GetObjectsColorDetectorSetted { get => ObjectsColorDetectorCs.ObjectsColorDetectorSet; }
        #endregion

        #region "Public functions"
        /// <summary>
        /// Get information from input source image defined by detection parameters based on analysis of HSV colorspace
        /// </summary>
        /// <param name="ObjectsColorDetectorIndex">ObjectsColorDetector number</param>
        /// <returns></returns>
        public PxObjectsColorDetectorSet ReadObjectsColorDetectorSetting(int ObjectsColorDetectorIndex)
        {
            // Out-of-range indices give null instead of throwing: with 3 detectors, indices 0 to 2
            // return entries while -1 or 3 return null. The entry returned is the stored object
            // itself, so edits to it change the settings.
            if (ObjectsColorDetectorIndex < 0 || ObjectsColorDetectorIndex >= ObjectsColorDetectorNumber)
                return null;
            else
                return (GetObjectsColorDetectorSetted[ObjectsColorDetectorIndex]);
        }


        /// <summary>
        /// Get information from source image defined by detection parameters based on analysis of HSV colorspace
        /// </summary>
        /// <param name="ObjectColorDetectorData">Position and dimension of elements</param>
        /// <param name="FrameDetection">Image with masked detection</param>
        /// <param name="Original">Original source input image</param>
        /// <returns></returns>
        public PxCore.PxVisionError GetObjectColorDetector(out PxObjectsColorDetectorSet[] ObjectColorDetectorData, out Image<Gray, byte>[] FrameDetection,
            out Mat Original)
        {
            // A null source makes the full overload take a new frame from the camera.
            return (GetObjectColorDetector(null, out ObjectColorDetectorData, out FrameDetection, out Original));
        }

        /// <summary>
        /// Get information from source image defined by detection parameters based on analysis of HSV colorspace
        /// </summary>
        /// <param name="InputImage">Input Source Image</param>
        /// <param name="ObjectColorDetectorData">Position and dimension of elements</param>
        /// <param name="FrameDetection">Image with masked detection</param>
        /// <param name="Original">Original source input image</param>
        /// <returns></returns>
        public PxCore.PxVisionError GetObjectColorDetector(Mat InputImage, out PxObjectsColorDetectorSet[] ObjectColorDetectorData, out Image<Gray, byte>[] FrameDetection,
            out Mat Original)
        {
            //Check source
            ObjectColorDetectorData = null;
            // All outputs are cleared first, so every early error return leaves them null.
            FrameDetection = null;
            Original = null;
            if (InputImage == null)
            {
                //Read source from frame
                var er = MyVisionDirector.MyPxCamera.GetFrames(out _Temp);
                // A failed camera read returns the camera's own error code unchanged, and no
                // detection runs.
                if (er != PxCore.PxVisionError.VisionNoError)
                    return (er);
                // A success code with no image is still treated as an error.
                if (_Temp == null)
                    return PxCore.PxVisionError.ImageNotAvailable;
                // The camera frame is kept in _Temp for _FilterFrames and is also returned to the
                // caller as Original.
                Original = _Temp;
            }

            else
            {
                // The caller's image is used as it is: Original is the same instance as
                // InputImage, not a copy.
                _Temp = InputImage;
                Original = InputImage;
            }

            // Once an image is in hand the method reports success; no error code is derived from
            // the detection result itself.
            ObjectColorDetectorData = _FilterFrames(out FrameDetection);
            return PxCore.PxVisionError.VisionNoError;
        }

        /// <summary>
        /// Filter image based on HSV colorspace
        /// </summary>
        /// <param name="FrameDetection">Image with masked detection</param>
        /// <returns></returns>
        private PxObjectsColorDetectorSet[] _FilterFrames(out Image<Gray, byte>[] FrameDetection)
        {
            //Filter
            var Temp = _Temp.Clone();
            // The core detector receives a clone of _Temp, so whatever it does to its argument
            // does not reach the image handed back as Original. FrameDetection comes straight from
            // the detector.
            var tmp = ObjectsColorDetectorCs.GetObjectsColorDetection(Temp, out FrameDetection);
            return tmp;
        }

        #endregion

        #region "Ethernet  methods"
        /// <summary>
        /// Dispatches on the parameter mode in byte 5 of the received message; a mode that matches
        /// none of the three handlers produces no reply at all.
        /// </summary>
        internal void Server()
        {
            //Read
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.ReadParameter)
                _ReadPar();

            //Set
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.SetParameter)
                _SetPar();

            //Get
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.GetData)
                _Get();
        }

        /// <summary>
        /// Runs a detection on a new camera frame, replies with the results, then may send an
        /// image. Byte 6 of the received message selects the visualization mode used after the data
        /// reply.
        /// </summary>
        private void _Get()
        {
            //Get mode
            byte mode = MyVisionDirector.MyPxEthServer.ReceiveMessage[6];
            //Get frame
            PxObjectsColorDetectorSet[] ObjColorDetectorData;
            Mat frame;
            Image<Gray, byte>[] Mydetection;
            // Called without an input image, so each request reads a new camera frame.
            var er = MyVisionDirector.MyObjectsColorDetector.GetObjectColorDetector(out ObjColorDetectorData, out Mydetection, out frame);
            if (er != PxCore.PxVisionError.VisionNoError)
            {
                //Send error
                MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)PxCommand.MainCommand.Error;
                // The error reply is only the 5-byte header, with the error code at index 4.
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
                if (MyVisionDirector.MyPxEthServer.CommandReceived != null) MyVisionDirector.MyPxEthServer.CommandReceived("Obj Color Detector Get Data Error");
                return;
            }

            //Send message
            MyVisionDirector.MyPxEthServer.SendMessage[4] = (int)PxVisionDirector.PxEthServer.PxProtocolCode.PxObjectColorDetector;
            // Payload writes start at offset 5, right after the protocol code at index 4.
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            // The detector count goes out as one byte, followed by ConversionFactorMM passed with
            // a scale of 100000000.
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)(ObjColorDetectorData.Length));
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(MyVisionDirector.MyPxCamera.ConversionFactorMM, 100000000);
            for (int i = 0; i < ObjColorDetectorData.Length; i++)
            {
                // For each detector the client reads the object count, then for each object a
                // block of 21 integers and the angle. The integers are the bounding box, the four
                // vertices of the minimum-area rectangle as x/y pairs, four distance values, two
                // center-of-gravity points and the area. The client must read them in exactly this
                // order.
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(ObjColorDetectorData[i].ColorObjectsDetected.Count);
                for (int j = 0; j < ObjColorDetectorData[i].ColorObjectsDetected.Count; j++)
                {
                    // Bounding box values are sent in X, Y, Width, Height order.
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(ObjColorDetectorData[i].ColorObjectsDetected[j].BoundingRectangle.X);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(ObjColorDetectorData[i].ColorObjectsDetected[j].BoundingRectangle.Y);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(ObjColorDetectorData[i].ColorObjectsDetected[j].BoundingRectangle.Width);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(ObjColorDetectorData[i].ColorObjectsDetected[j].BoundingRectangle.Height);
                    PointF[] r = ObjColorDetectorData[i].ColorObjectsDetected[j].MinAreaRectVertices();
                    for (int k = 0; k < 4; k++)
                    {
                        // Vertex coordinates are truncated toward zero by the int cast, e.g. 12.7
                        // becomes 12 and -3.4 becomes -3.
                        MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)r[k].X);
                        MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)r[k].Y);
                    }
                    // The two center-camera distances come first, then the two pixel distances,
                    // each truncated to an integer.
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)ObjColorDetectorData[i].ColorObjectsDetected[j].XpixelCenterCameraDistance);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)ObjColorDetectorData[i].ColorObjectsDetected[j].YpixelCenterCameraDistance);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)ObjColorDetectorData[i].ColorObjectsDetected[j].XpixelDistance);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)ObjColorDetectorData[i].ColorObjectsDetected[j].YpixelDistance);

                    double x1, y1, x2, y2;
                    // GetCenterOfGravity fills two x/y pairs, which are sent in the order x1, y1,
                    // x2, y2.
                    ObjColorDetectorData[i].ColorObjectsDetected[j].GetCenterOfGravity(out x1, out y1, out x2, out y2);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)x1);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)y1);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)x2);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)y2);

                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)ObjColorDetectorData[i].ColorObjectsDetected[j].Area);
                    // The angle keeps its fraction through the scale of 100 passed to SetIntD,
                    // unlike the truncated values above.
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(ObjColorDetectorData[i].ColorObjectsDetected[j].Angle0to360, 100);
                }
            }
            // The send length is the buffer pointer after all writes, so it grows with the number
            // of objects found.
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            if (MyVisionDirector.MyPxEthServer.CommandReceived != null) MyVisionDirector.MyPxEthServer.CommandReceived("Obj Color Detector Get Data");
            // In ShowModified mode each detector's result is passed to the two DetectorDraw
            // routines on a BGR copy of the frame, and that copy's Mat replaces the frame to be
            // sent.
            if (mode == (byte)PxCore.TypeShowImage.ShowModified)
            {
                //Drow Detection
                Image<Bgr, byte> test = frame.ToImage<Bgr, byte>();
                for (int i = 0; i < ObjColorDetectorData.Length; i++)
                {
                    ImageDraw.DetectorDraw.DrawObjectsColorRegionAndBorder(test, ObjColorDetectorData[i]);
                    ImageDraw.DetectorDraw.DrawObjectsColorDetector(test, ObjColorDetectorData[i], true, true);
                }
                frame = test.Mat;
            }
            // Any mode above WithoutVisualization sends the image after the data reply; the raw
            // camera frame goes out unless ShowModified replaced it.
            if (mode > (byte)DirectionImage.WithoutVisualization)
                MyVisionDirector.MyPxEthServer.MyCommandManager.PutImage(frame);
        }
        /// <summary>
        /// Reads a full settings block for every detector from the received message, starting at
        /// offset 6 after the mode byte, and replies with a 5-byte acknowledgment.
        /// </summary>
        private void _SetPar()
        {
            //Set par
            MyVisionDirector.MyPxEthServer.BufferPointer = 6;

            var ObjectColorDetectorNumber = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            // A count of zero is refused with an error reply, and the current settings are left
            // untouched.
            if (ObjectColorDetectorNumber == 0)
            {
                //Send error
                MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)PxCommand.MainCommand.Error;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
                if (MyVisionDirector.MyPxEthServer.CommandReceived != null) MyVisionDirector.MyPxEthServer.CommandReceived("Obj Color Detector Set Par Error");
                return;
            }

            // The list is rebuilt with new default entries only when the count changes. With the
            // same count the existing objects are kept and every transmitted field is overwritten.
            if (ObjectColorDetectorNumber != MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet.Count)
            {
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet = new List<PxObjectsColorDetectorSet>();
                for (int i = 0; i < ObjectColorDetectorNumber; i++)
                    MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet.Add(new PxObjectsColorDetectorSet());
            }

            for (int i = 0; i < ObjectColorDetectorNumber; i++)
            {
                // The field order must match the client's message and mirrors what _ReadPar sends.
                // The order is region, border, area and size limits, the H range, the S and V
                // ranges, detection mode, the R, G and B ranges, border color, tolerances and area
                // type.
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].Region = MyVisionDirector.MyPxEthServer.MyCommandManager.ReadCameraRegion();
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].Border.Left = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].Border.Right = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].Border.Top = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].Border.Bottom = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].MinAreaDetected = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].MaxAreaDetected = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].RectWidthDetected = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].RectHeightDetected = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].CircleDiameterDetected = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                // Hue limits travel as integers, while the saturation, value and RGB limits each
                // travel as a single byte.
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].HminValue = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].HmaxValue = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].SminValue = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].SmaxValue = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].VminValue = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].VmaxValue = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].DetectionMode = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].RminValue = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].RmaxValue = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].GminValue = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].GmaxValue = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].BminValue = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].BmaxValue = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                // The border color is read as one unit here but is sent by _ReadPar as three
                // separate bytes.
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].Border.Color = MyVisionDirector.MyPxEthServer.MyCommandManager.ReadColor();
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].RectWidthTolerance = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].RectHeightTolerance = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].DiameterTolerance = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                // The area type byte is cast to the enum without a range check, so any byte value
                // is stored.
                MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].AreaType = (PxObiectsSet.TypeArea)MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            }

            //Send message
            MyVisionDirector.MyPxEthServer.SendMessage[4] = (int)PxVisionDirector.PxEthServer.PxProtocolCode.PxObjectColorDetector;
            // The acknowledgment carries only the protocol code in a 5-byte message.
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
            if (MyVisionDirector.MyPxEthServer.CommandReceived != null) MyVisionDirector.MyPxEthServer.CommandReceived("Obj Color Detector Set Par");
        }

        /// <summary>
        /// Sends the detector count and every stored setting, in the same field order that _SetPar
        /// reads.
        /// </summary>
        private void _ReadPar()
        {
            // The count is cast to one byte, matching the single count byte that _SetPar reads.
            byte ObjectColorDetectorNumber = (byte)MyVisionDirector.MyObjectsColorDetector.ObjectsColorDetectorNumber;
            //Create message
            MyVisionDirector.MyPxEthServer.SendMessage[4] = (int)PxVisionDirector.PxEthServer.PxProtocolCode.PxObjectColorDetector;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(ObjectColorDetectorNumber);
            // With no detectors the reply holds only the count byte, and no CommandReceived
            // notification is raised.
            if (ObjectColorDetectorNumber == 0)
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            else
            {
                for (int i = 0; i < ObjectColorDetectorNumber; i++)
                {
                    // The region goes out as four integers: X, Y, Width, Height.
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].Region.X);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].Region.Y);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].Region.Width);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].Region.Height);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].Border.Left);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].Border.Right);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].Border.Top);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].Border.Bottom);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].MinAreaDetected);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].MaxAreaDetected);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].RectWidthDetected);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].RectHeightDetected);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].CircleDiameterDetected);
                    // Hue limits are sent as integers; the following limits are cast down to
                    // single bytes.
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].HminValue);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].HmaxValue);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].SminValue);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].SmaxValue);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].VminValue);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].VmaxValue);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].DetectionMode);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].RminValue);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].RmaxValue);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].GminValue);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].GmaxValue);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].BminValue);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].BmaxValue);
                    // The border color goes out as three bytes in blue, green, red order.
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].Border.Color.Blue);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].Border.Color.Green);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].Border.Color.Red);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].RectWidthTolerance);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].RectHeightTolerance);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].DiameterTolerance);
                    // The area type enum is sent as its numeric value in one byte.
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxObjectsColorDetector.ObjectsColorDetectorSet[i].AreaType);
                }
                // The reply length is wherever the buffer pointer ended after the last detector's
                // block.
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
                if (MyVisionDirector.MyPxEthServer.CommandReceived != null) MyVisionDirector.MyPxEthServer.CommandReceived("Obj Color Detector Read Par");
            }
        }
        #endregion
    }
}
