/*
 * Runs the configured list of area detectors on a camera frame and serves their settings and
 * results over the Ethernet command channel. GetObjectAreaDetector takes a supplied image or grabs
 * one and keeps an unfiltered clone. It then filters the frame and passes it to the core area
 * detector, returning the array of PxObjectsAreaDetectorSet the detector produces. Server
 * dispatches on the received subcommand byte to _ReadPar, _SetPar or _Get. _Get serialises every
 * detection of every set, while _SetPar and _ReadPar exchange the detector settings list in the
 * same field order.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using PxVisionDirector;
using NorreVo;
using System.Collections.Generic;

namespace PxObjectsDetector
{
    /// <summary>
    /// Holds only the working frame; all detector settings live in MyPxCore.MyPxObjectsAreaDetector
    /// and are reached through ObjectsAreaDetectorCs.
    /// </summary>
    public class ObjectsAreaDetector
    {
        /// <summary>
        /// Frame being processed; after a call it is the filtered image returned as Image.
        /// </summary>
        Mat _Temp;
        PxVisionDirector.PxDirector MyVisionDirector;
        public ObjectsAreaDetector(PxVisionDirector.PxDirector _MyVisionDirector)
        {
            MyVisionDirector = _MyVisionDirector;
        }
        public PxObjectsAreaDetector ObjectsAreaDetectorCs
        {
            get
            {
                return MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector;
            }
        }
        /// <summary>
        /// Number of configured sets; _ReadPar sends it as a single byte.
        /// </summary>
        public int ObjectsAreaDetectorNumber
        {
            get
            {
                return ObjectsAreaDetectorCs.ObjectsAreaDetectorSet.Count;
            }
        }
        public List<PxObjectsAreaDetectorSet> GetObjectsAreaDetectorSetted
        {
            get
            {
                return ObjectsAreaDetectorCs.ObjectsAreaDetectorSet;
            }
        }
        /// <summary>
        /// An index outside 0..count-1 yields null instead of throwing, e.g. index 2 with two sets
        /// returns null.
        /// </summary>
        public PxObjectsAreaDetectorSet ReadObjectsAreaDetectorSetting(int ObjectsAreaDetectorIndex)
        {
            if (ObjectsAreaDetectorIndex < 0 || ObjectsAreaDetectorIndex >= ObjectsAreaDetectorNumber) return null;
            return GetObjectsAreaDetectorSetted[ObjectsAreaDetectorIndex];
        }

        public PxCore.PxVisionError GetObjectAreaDetector(out PxObjectsAreaDetectorSet[] ObjectAreaDetectorData, out Mat Image, out Mat Original)
        {
            return GetObjectAreaDetector(null, out ObjectAreaDetectorData, out Image, out Original);
        }
        /// <summary>
        /// A camera error or a null grab returns early with all three outputs still null.
        /// </summary>
        public PxCore.PxVisionError GetObjectAreaDetector(Mat InputImage,out PxObjectsAreaDetectorSet[] ObjectAreaDetectorData, out Mat Image, out Mat Original)
        {
            ObjectAreaDetectorData = null;
            Image = null;
            Original = null;
            if (InputImage == null)
            {
                PxCore.PxVisionError err = MyVisionDirector.MyPxCamera.GetFrames(out _Temp);
                if (err != PxCore.PxVisionError.VisionNoError) return err;
                if (_Temp == null) return PxCore.PxVisionError.EmptyImage;
            }
            else
            {
                _Temp = InputImage;
            }
            // Cloned before filtering, so Original keeps the unfiltered frame while Image becomes
            // the filtered one; with a caller-supplied image the clone is of that image.
            Original = _Temp.Clone();
            ObjectAreaDetectorData = _FilterFrames();
            Image = _Temp;
            // Success is reported even when nothing was detected; callers check the detection
            // lists inside each set.
            return PxCore.PxVisionError.VisionNoError;
        }

        PxObjectsAreaDetectorSet[] _FilterFrames()
        {
            // No region is cut here, so the whole filtered frame goes to the core detector.
            _Temp = MyVisionDirector.StandardFilter(_Temp);
            PxObjectsAreaDetectorSet[] Ret = ObjectsAreaDetectorCs.GetObjectsAreaDetection(_Temp);
            return Ret;
        }
        /// <summary>
        /// Same subcommand dispatch as the square server; a value matching none of the modes gets
        /// no reply.
        /// </summary>
        internal void Server()
        {
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[(int)PxCommand.Command.ETHPOSSUBCOMMAND] == (byte)PxCommand.ParameterMode.ReadParameter)
                _ReadPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[(int)PxCommand.Command.ETHPOSSUBCOMMAND] == (byte)PxCommand.ParameterMode.SetParameter)
                _SetPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[(int)PxCommand.Command.ETHPOSSUBCOMMAND] == (byte)PxCommand.ParameterMode.GetData)
                _Get();
        }
        void _Get()
        {
            // Byte 6 of the request picks the image return mode.
            byte ShowResult = MyVisionDirector.MyPxEthServer.ReceiveMessage[6];
            PxObjectsAreaDetectorSet[] Frame;
            Mat Image,Original;
            PxCore.PxVisionError error = MyVisionDirector.MyObjectsAreaDetector.GetObjectAreaDetector(out Frame, out Image, out Original);
            // On failure only an Error command goes out, with no data and no image.
            if (error != PxCore.PxVisionError.VisionNoError)
            {
                MyVisionDirector.MyPxEthServer.SendMessage[(int)PxCommand.Command.ETHCOMMAND] = (byte)PxCommand.MainCommand.Error;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send((int)PxCommand.Command.ETHPOSSUBCOMMAND);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Obj Area Detector Get Data Error");
                return;
            }
            MyVisionDirector.MyPxEthServer.SendMessage[(int)PxCommand.Command.ETHCOMMAND] = (byte)PxCommand.MainCommand.RetObjArDet;
            // Payload from offset 5: a byte with the number of sets, the camera conversion factor
            // through SetIntD with factor 100000000, then each set's detections.
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)Frame.Length);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(MyVisionDirector.MyPxCamera.ConversionFactorMM, 100000000);
            for (int ObjCount=0;ObjCount < Frame.Length;ObjCount++)
            {
                // Each set starts with its detection count as an int, which tells the receiver how
                // many records follow.
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(Frame[ObjCount].AreaObjectsDetected.Count);
                for (int DetCount=0;DetCount < Frame[ObjCount].AreaObjectsDetected.Count;DetCount++)
                {
                    // Every detection record is 21 ints plus one SetIntD value, in this order:
                    // bounding rectangle X, Y, width, height; four minimum-area-rectangle vertices
                    // as X,Y pairs; camera-centre distance X, Y; pixel distance X, Y; the four
                    // centre-of-gravity outputs; area; angle.
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(Frame[ObjCount].AreaObjectsDetected[DetCount].BoundingRectangle.X);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(Frame[ObjCount].AreaObjectsDetected[DetCount].BoundingRectangle.Y);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(Frame[ObjCount].AreaObjectsDetected[DetCount].BoundingRectangle.Width);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(Frame[ObjCount].AreaObjectsDetected[DetCount].BoundingRectangle.Height);
                    var rect = Frame[ObjCount].AreaObjectsDetected[DetCount].MinAreaRectVertices();
                    for(int ii=0;ii < 4;ii++)
                    {
                        // Vertex coordinates are cast to int, truncating toward zero, e.g. 45.8
                        // becomes 45 and -2.6 becomes -2; the distance, gravity and area values
                        // below are truncated the same way.
                        MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)rect[ii].X);
                        MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)rect[ii].Y);
                    }
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Frame[ObjCount].AreaObjectsDetected[DetCount].XpixelCenterCameraDistance);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Frame[ObjCount].AreaObjectsDetected[DetCount].YpixelCenterCameraDistance);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Frame[ObjCount].AreaObjectsDetected[DetCount].XpixelDistance);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Frame[ObjCount].AreaObjectsDetected[DetCount].YpixelDistance);
                    // Sent in the output order of GetCenterOfGravity: Cx, Cy, Xgrav, Ygrav.
                    Frame[ObjCount].AreaObjectsDetected[DetCount].GetCenterOfGravity(out double Cx,out double Cy,out double Xgrav,out double Ygrav);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Cx);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Cy);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Xgrav);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Ygrav);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)Frame[ObjCount].AreaObjectsDetected[DetCount].Area);
                    // Angle0to360 goes through SetIntD with factor 100 rather than the plain int
                    // cast used for the other values.
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(Frame[ObjCount].AreaObjectsDetected[DetCount].Angle0to360,100);
                }
            }
            // The data reply goes out before the optional image is drawn and sent.
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Obj Area Detector Get Data");
            // ShowModified overlays each set's region and border, then its detections, on a Bgr
            // copy of the filtered image.
            if (ShowResult == (byte)PxCore.TypeShowImage.ShowModified)
            {
                Image<Bgr, byte> Cs = Image.ToImage<Bgr, byte>();
                for (int ObjCount = 0; ObjCount < Frame.Length; ObjCount++)
                {
                    ImageDraw.DetectorDraw.DrawObjectsAreaRegionAndBorder(Cs, Frame[ObjCount]);
                    ImageDraw.DetectorDraw.DrawObjectsAreaDetector(Cs, Frame[ObjCount], true, true);
                }
                Image = Cs.Mat;
            }
            // The image is sent as a separate message only for modes above WithoutVisualization.
            if (ShowResult > (byte)DirectionImage.WithoutVisualization) MyVisionDirector.MyPxEthServer.MyCommandManager.PutImage(Image);

        }
        void _SetPar()
        {
            // Settings are read from offset 6, starting with a one-byte count of sets.
            MyVisionDirector.MyPxEthServer.BufferPointer = 6;
            byte NumberOfObjSetting = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            // A count of 0 is refused with an Error reply and leaves the current settings
            // untouched.
            if (NumberOfObjSetting == 0)
            {
                MyVisionDirector.MyPxEthServer.SendMessage[(int)PxCommand.Command.ETHCOMMAND] = (byte)PxCommand.MainCommand.Error;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send((int)PxCommand.Command.ETHPOSSUBCOMMAND);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Obj Area Detector Set Par Error");
                return;
            }
            // When the count changes, the list is rebuilt from default sets, so earlier settings
            // are dropped; with an equal count the existing objects are updated in place and keep
            // any fields not carried in the message.
            if (NumberOfObjSetting != MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet.Count)
            {
                //Adjust number of the set
                MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet = new List<PxObjectsAreaDetectorSet>();
                for (int ii = 0; ii < NumberOfObjSetting; ii++)
                    MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet.Add(new PxObjectsAreaDetectorSet());
            }
            // Per-set order, matching _ReadPar: region; border left/right/top/bottom, minimum and
            // maximum area, rectangle width and height, circle diameter as ints; border colour;
            // width, height and diameter tolerances and area type as bytes.
            for (int ii = 0; ii < NumberOfObjSetting; ii++)
            {
                MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].Region = MyVisionDirector.MyPxEthServer.MyCommandManager.ReadCameraRegion();
                MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].Border.Left = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].Border.Right = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].Border.Top = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].Border.Bottom = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].MinAreaDetected = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].MaxAreaDetected = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].RectWidthDetected = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].RectHeightDetected = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].CircleDiameterDetected = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].Border.Color = MyVisionDirector.MyPxEthServer.MyCommandManager.ReadColor();
                // Tolerances and area type are single bytes, so each lies in 0..255; the area type
                // byte is cast straight to TypeArea.
                MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].RectWidthTolerance = (int)MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].RectHeightTolerance = (int)MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].DiameterTolerance = (int)MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].AreaType = (PxObjectsAreaDetectorSet.TypeArea)(int)MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            }
            // Acknowledges with RetObjArDet, passing the subcommand position to Send.
            MyVisionDirector.MyPxEthServer.SendMessage[(int)PxCommand.Command.ETHCOMMAND] = (byte)PxCommand.MainCommand.RetObjArDet;
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send((int)PxCommand.Command.ETHPOSSUBCOMMAND);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Obj Area Detector Set Par");
        }
        void _ReadPar()
        {
            // The count travels as one byte and also bounds the loop below.
            byte NumberOfObjSetting = (byte)MyVisionDirector.MyObjectsAreaDetector.ObjectsAreaDetectorNumber;
            MyVisionDirector.MyPxEthServer.SendMessage[(int)PxCommand.Command.ETHCOMMAND] = (byte)PxCommand.MainCommand.RetObjArDet;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(NumberOfObjSetting);
            // With no sets the reply carries only the count byte, and CommandReceived is not
            // raised in this branch.
            if (NumberOfObjSetting == 0)
            {
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            }
            else
            {
                // Writes each set's fields in the order _SetPar reads them, with colour as blue,
                // green, red bytes.
                for (int ii = 0; ii < NumberOfObjSetting; ii++)
                {
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].Region.X);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].Region.Y);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].Region.Width);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].Region.Height);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].Border.Left);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].Border.Right);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].Border.Top);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].Border.Bottom);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].MinAreaDetected);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].MaxAreaDetected);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].RectWidthDetected);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].RectHeightDetected);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].CircleDiameterDetected);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].Border.Color.Blue);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].Border.Color.Green);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].Border.Color.Red);
                    // Tolerances and area type are cast to byte to fit the one-byte fields _SetPar
                    // reads back.
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].RectWidthTolerance);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].RectHeightTolerance);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].DiameterTolerance);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)(int)MyVisionDirector.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet[ii].AreaType);

                }
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Obj Area Detector Read Par");
            }
        }
    }
}
