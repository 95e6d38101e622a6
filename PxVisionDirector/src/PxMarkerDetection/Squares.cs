/*
 * Finds one square marker in a camera frame and serves its settings and measurements over the
 * Ethernet command channel. GetSquare gets a frame, either the caller's or one grabbed from the
 * camera. _FilterFrames filters that frame, cuts out the configured region and border, asks the
 * square detector for a rectangle and records its rounded size, centre and angle. _GetSquare then
 * turns those records into the shared DataFrame. Server dispatches on the received subcommand byte
 * to _ReadPar, _SetPar or _Get. _ReadPar and _SetPar use the same field order, and _Get reuses
 * MyRect from the last detection to draw its overlay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Emgu.CV;
using Emgu.CV.Structure;
using NorreVo;

namespace PxMarkerDetection
{
    /// <summary>
    /// Keeps the working frame, the last detected rectangle and a single DataFrame that every call
    /// overwrites and hands back.
    /// </summary>
    public class Squares
    { 
        /// <summary>
        /// Working frame; after a call it holds the filtered image that is returned as Image.
        /// </summary>
        Mat _Temp;
        /// <summary>
        /// Per-call measurement lists, cleared and refilled by _FilterFrames; each holds either
        /// nothing (no square) or exactly one rounded value, so the averages in _GetSquare divide
        /// by 1 or are never reached.
        /// </summary>
        List<double> _Width = new List<double>();
        List<double> _Height = new List<double>();
        List<double> _Cx = new List<double>();
        List<double> _Cy = new List<double>();
        List<double> _Angle = new List<double>();
        /// <summary>
        /// Keeps the rectangle from the latest detection so _Get can draw its lines after GetSquare
        /// has returned.
        /// </summary>
        public NorreVo.PxRect MyRect;
        /// <summary>
        /// The same instance is returned as Frame on every call, so a later call overwrites what an
        /// earlier caller received; its TotalAcqOk and TotalAcqErr counters accumulate over the
        /// object's life.
        /// </summary>
        public PxVisionDirector.PxDataFrame DataFrame = new PxVisionDirector.PxDataFrame();

        PxVisionDirector.PxDirector MyVisionDirector;
        public Squares(PxVisionDirector.PxDirector _MyVisionDirector)
        {
            MyVisionDirector = _MyVisionDirector;
        }
        /// <summary>
        /// Read through the director on each access rather than cached, so it always reflects the
        /// core's current square detector.
        /// </summary>
        internal PxSquareDetection SquareDetectionCs
        {
            get
            {
                return MyVisionDirector.MyPxCore.MyPxSquareDetection;
            }
        }
        /// <summary>
        /// When no image is given, a frame is grabbed here first; a camera error returns at once
        /// with Frame and Image null and without touching the acquisition counters.
        /// </summary>
        public PxCore.PxVisionError GetSquare(Mat InputImage, out PxVisionDirector.PxDataFrame Frame, out Mat Image)
        {
            Image = null;
            Frame = null;
            if (InputImage == null)
            {
                PxCore.PxVisionError err = MyVisionDirector.MyPxCamera.GetFrames(out InputImage);
                if (err != PxCore.PxVisionError.VisionNoError) return err;
            }
            return _GetSquare(InputImage, out Frame, out Image);
        }
        public PxCore.PxVisionError GetSquare(out PxVisionDirector.PxDataFrame Frame, out Mat Image)
        {
            return GetSquare(null, out Frame, out Image);
        }

        /// <summary>
        /// AcqOk is cleared first so a failure is visible, then exactly one of TotalAcqErr or
        /// TotalAcqOk is incremented, e.g. two successes followed by a SquareNotFound leave
        /// TotalAcqOk 2 and TotalAcqErr 1.
        /// </summary>
        PxCore.PxVisionError _GetSquare(Mat InputImage, out PxVisionDirector.PxDataFrame FrameOut,out Mat Image)
        {
            DataFrame.AcqOk = false;
            PxCore.PxVisionError retError = _GetSquare(InputImage, out Image);
            if (retError != PxCore.PxVisionError.VisionNoError)
                DataFrame.TotalAcqErr++;
            else
            {
                DataFrame.AcqOk = true;
                DataFrame.TotalAcqOk++;
            }
            FrameOut = DataFrame;
            return retError;
        }

        /// <summary>
        /// A null InputImage triggers a grab into _Temp; a grab that reports no error but still
        /// yields null becomes EmptyImage.
        /// </summary>
        PxCore.PxVisionError _GetSquare(Mat InputImage, out Mat Image)
        {
            Image = null;
            if (InputImage == null)
            {
                PxCore.PxVisionError err = MyVisionDirector.MyPxCamera.GetFrames(out _Temp);
                if (err != PxCore.PxVisionError.VisionNoError) return err;
                if (_Temp == null) return PxCore.PxVisionError.EmptyImage;
            }
            else
            {
                // The reference assignment makes _Temp the caller's own Mat, so the filtering below
                // works on that object rather than on a copy.
                _Temp = InputImage;
            }
            // _FilterFrames replaces _Temp with the filtered frame, so Image below is the filtered
            // picture, not the raw one.
            _FilterFrames();
            Image = _Temp;
            // Returning here leaves DataFrame's size, centre, angle and scale fields as they were
            // after the last success; only AcqOk is reset by the caller.
            if (_Width.Count == 0) return PxCore.PxVisionError.SquareNotFound;
            DataFrame.ScaleFactor = MyVisionDirector.MyPxCamera.ConversionFactorMM;
            DataFrame.Angle = double.MinValue;
            double SumW=0,SumH=0,SumCx=0,SumCy=0,SumAngle=0,Xpos,Ypos;
            // An angle equal to double.MinValue takes the previous entry's angle instead; for the
            // first entry nothing is added, so with the single entry _FilterFrames stores, such an
            // angle averages to 0.
            for (int ii=0;ii<_Width.Count;ii++)
            { 
                SumW += _Width[ii];SumH += _Height[ii];SumCx += _Cx[ii];
                SumCy += _Cy[ii];
                if (_Angle[ii] != double.MinValue)
                    SumAngle += _Angle[ii];
                else
                {
                    if(ii>0) //Copy Last Angle detected
                        SumAngle += _Angle[ii-1];
                }
            }
            // Example: one square with Width 120.457 and Cx 310.5 gives DataFrame.Width 120.457
            // and XpixelDistance 310.5, since the count is 1.
            DataFrame.Width = (SumW / _Width.Count);DataFrame.Height = (SumH / _Width.Count) ;
            DataFrame.XpixelDistance = (SumCx / _Width.Count);DataFrame.YpixelDistance = (SumCy / _Width.Count);
            DataFrame.Angle = (SumAngle / _Width.Count);
            // The lines come from the same MyRect the averages were built from, so overlay and
            // numbers agree.
            DataFrame.BoundingLines = MyRect.Lines;
            // The averaged centre goes through PxGeneral.NormalizeToCameraCenter, and its outputs
            // become the camera-centre distances.
            PxVisionUtility.PxGeneral.NormalizeToCameraCenter(DataFrame.XpixelDistance, DataFrame.YpixelDistance, out Xpos, out Ypos);
            DataFrame.XpixelCenterCameraDistance = Xpos;DataFrame.YpixelCenterCameraDistance = Ypos;
            return PxCore.PxVisionError.VisionNoError;
        }

        void _FilterFrames()
        {
            // Clearing first means a failed detection leaves the lists empty, which _GetSquare
            // reports as SquareNotFound.
            _Width.Clear();_Height.Clear();_Cx.Clear();_Cy.Clear();_Angle.Clear();
            _Temp = MyVisionDirector.StandardFilter(_Temp);
            // The detector sees the region built from the current CameraRegion and Border; _Temp
            // is passed by ref, so this call can replace the working frame.
            Mat Temp = MyVisionDirector.GetRegionAndBorder(ref _Temp, SquareDetectionCs.CameraRegion, SquareDetectionCs.Border);
            MyRect = SquareDetectionCs.GetSquares(Temp);
            // Zero width marks no square found; values are rounded to three decimals, e.g.
            // 12.34567 is stored as 12.346.
            if (MyRect.Width == 0) return;
            _Width.Add(Math.Round(MyRect.Width,3));_Height.Add(Math.Round(MyRect.Height, 3));_Cx.Add(Math.Round(MyRect.Cx, 3));_Cy.Add(Math.Round(MyRect.Cy, 3));
            _Angle.Add(Math.Round(MyRect.Angle, 3));
        }
        /// <summary>
        /// Dispatches on the subcommand byte of the received message; a value matching none of the
        /// three modes sends no reply.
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
            // Byte 6 of the request selects whether and how the result image is returned.
            byte ShowResult = MyVisionDirector.MyPxEthServer.ReceiveMessage[6];
            PxVisionDirector.PxDataFrame Frame;
            Mat Image;
            PxCore.PxVisionError error  = MyVisionDirector.MySquares.GetSquare(out Frame, out Image);
            MyVisionDirector.MyPxEthServer.SendMessage[(int)PxCommand.Command.ETHCOMMAND] = (byte)PxCommand.MainCommand.RetAsquare;
            // Payload writing starts at offset 5, where SetFrame places the frame and error code.
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetFrame(Frame, error, true, true);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Square Get Data");
            // ShowModified draws the detected lines in red and the square detector's camera region
            // in yellow on a Bgr copy; other modes send the image as GetSquare returned it.
            if (ShowResult == (byte)PxCore.TypeShowImage.ShowModified && Image != null)
            {
                Image<Bgr, byte> Cs = Image.ToImage<Bgr, byte>();
                ImageDraw.GenericDraw.DrawLines(ref Cs, MyVisionDirector.MySquares.MyRect.Lines, new Bgr(System.Drawing.Color.Red), 2);
                ImageDraw.GenericDraw.DrawCameraRegion(ref Cs, MyVisionDirector.MyPxCore.MyPxSquareDetection.CameraRegion, new Bgr(System.Drawing.Color.Yellow), 2);
                Image = Cs.Mat;
            }
            // The image follows the data reply as a separate send, only for modes above
            // WithoutVisualization.
            if (ShowResult > (byte)DirectionImage.WithoutVisualization) MyVisionDirector.MyPxEthServer.MyCommandManager.PutImage(Image);
        }
        void _SetPar()
        {
            // Reads from offset 6 in the order _ReadPar writes: region, border
            // left/right/top/bottom, square width and height, accuracy, border colour, tolerance,
            // bounding box.
            MyVisionDirector.MyPxEthServer.BufferPointer = 6;
            MyVisionDirector.MyPxCore.MyPxSquareDetection.CameraRegion = MyVisionDirector.MyPxEthServer.MyCommandManager.ReadCameraRegion();
            MyVisionDirector.MyPxCore.MyPxSquareDetection.Border.Left = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxSquareDetection.Border.Right = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxSquareDetection.Border.Top = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxSquareDetection.Border.Bottom = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxSquareDetection.SquareWidth = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxSquareDetection.SquareHeight = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            // Accuracy travels as an integer through GetIntD with factor 1000000, matching the
            // SetIntD factor in _ReadPar.
            MyVisionDirector.MyPxCore.MyPxSquareDetection.Accuracy = MyVisionDirector.MyPxEthServer.MyCommandManager.GetIntD(1000000);
            MyVisionDirector.MyPxCore.MyPxSquareDetection.Border.Color = MyVisionDirector.MyPxEthServer.MyCommandManager.ReadColor();
            // Tolerance and BoundingBox arrive as single bytes, so each is limited to 0..255.
            MyVisionDirector.MyPxCore.MyPxSquareDetection.Tolerance = (double)MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            MyVisionDirector.MyPxCore.MyPxSquareDetection.BoundingBox = (int)MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            MyVisionDirector.MyPxEthServer.SendMessage[(int)PxCommand.Command.ETHCOMMAND] = (byte)PxCommand.MainCommand.RetAsquare;
            // Acknowledges with RetAsquare, passing the subcommand position to Send instead of
            // BufferPointer.
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send((int)PxCommand.Command.ETHPOSSUBCOMMAND);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Square Set Par");
        }
        void _ReadPar()
        {
            // Reply payload starts at offset 5; Send receives BufferPointer once all values are
            // written.
            MyVisionDirector.MyPxEthServer.SendMessage[(int)PxCommand.Command.ETHCOMMAND] = (byte)PxCommand.MainCommand.RetAsquare;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxSquareDetection.CameraRegion.X);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxSquareDetection.CameraRegion.Y);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxSquareDetection.CameraRegion.Width);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxSquareDetection.CameraRegion.Height);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxSquareDetection.Border.Left);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxSquareDetection.Border.Right);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxSquareDetection.Border.Top);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxSquareDetection.Border.Bottom);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxSquareDetection.SquareWidth);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxSquareDetection.SquareHeight);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(MyVisionDirector.MyPxCore.MyPxSquareDetection.Accuracy,1000000);
            // Colour goes out as blue, green, red bytes; the byte casts drop fractions, e.g. a
            // Tolerance of 7.8 is sent as 7.
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxSquareDetection.Border.Color.Blue);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxSquareDetection.Border.Color.Green);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxSquareDetection.Border.Color.Red);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxSquareDetection.Tolerance);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxSquareDetection.BoundingBox);
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Square Read Par");
        }
    }
}
