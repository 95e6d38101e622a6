/*
 * Measures one hole inside a configured camera region and reports its size and centre, and serves
 * Ethernet requests for that result and for the hole detector's parameters. GetHole gets a frame
 * from the camera or the caller and keeps it in _Temp. It applies StandardFilter, crops region and
 * border through the director, and asks the detector in MyPxCore for a rectangle. A nonzero width
 * is stored, rounded, in four parallel lists, whose averages fill the shared DataFrame along with
 * camera-centre offsets. The Ethernet handlers read MyRect and DataFrame after a lookup to draw
 * overlays and build replies.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using ImageDraw;
using NorreVo;
using PxVisionDirector;
using PxVisionUtility;
using System;
using System.Collections.Generic;
using System.Drawing;
using static NorreVo.PxCore;
using static NorreVo.PxCore.PxVisionError;

namespace PxMarkerDetection
{
    public class Hole
    {
        #region Properties

        /// <summary>
        /// Director that gives access to the camera, the filters, the detectors and the Ethernet
        /// server.
        /// </summary>
        private readonly PxDirector MyVisionDirector;
        internal PxHoleDetection HoleDetectionCs => MyVisionDirector.MyPxCore.MyPxHoleDetection;

        /// <summary>
        /// Rectangle from the last detector call; _Get draws its Lines after GetHole returns, and a
        /// Width of 0 means no hole was found.
        /// </summary>
        public PxRect MyRect;

        private Mat _Temp;

        /// <summary>
        /// Parallel lists, cleared on every _FilterFrames call and given at most one entry each, so
        /// each holds zero or one value.
        /// </summary>
        private readonly List<double> _Width = new List<double>();
        private readonly List<double> _Height = new List<double>();
        private readonly List<double> _Cx = new List<double>();
        private readonly List<double> _Cy = new List<double>();

        /// <summary>
        /// Shared result reused on every call; its counters accumulate, and the same instance is
        /// returned each time.
        /// </summary>
        public PxDataFrame DataFrame = new PxDataFrame();
        #endregion

        #region Methods
        /// <summary>
        /// Constructor Hole class
        /// </summary>
        /// <param name="_MyVisionDirector"> Instance of PxVisionDirector </param>
        public Hole(PxDirector _MyVisionDirector)
        {
            MyVisionDirector = _MyVisionDirector;
        }

        /// <summary>
        /// Get the hole found in the camera region
        /// </summary> 
        /// <param name="Frame"> The results of hole detection are provided in this output </param>
        /// <param name="Image"> Returns the original image on which to perform the search </param>
        /// <returns> The Error Code </returns>
        public PxVisionError GetHole(out PxDataFrame Frame, out Mat Image)
        {
            return GetHole(null, out Frame, out Image);
        }

        /// <summary>
        /// Get the hole found in the camera region
        /// </summary>
        /// <param name="InputImage"> If InputImage is null, a frame is caught from the camera, else the inputImage is processed </param>
        /// <param name="Frame"> The results of hole detection are provided in this output </param>
        /// <param name="Image"> Returns the original image on which to perform the search </param>
        /// <returns> The Error Code </returns>
        public PxVisionError GetHole(Mat InputImage, out PxDataFrame Frame, out Mat Image)
        {
            // Outputs start as null, so an early camera error returns nothing.
            Image = null;
            Frame = null;

            if (InputImage == null)
            {
                // A missing input is replaced by a camera frame before the private path runs.
                PxVisionError Ret = MyVisionDirector.MyPxCamera.GetFrames(out InputImage);
                if (Ret != PxVisionError.VisionNoError) return Ret;
            }

            return _GetHole(InputImage, out Frame, out Image);
        }

        /// <summary>
        /// AcqOk is cleared before the attempt, so a failure never shows the previous success; then
        /// exactly one of TotalAcqErr or TotalAcqOk goes up.
        /// </summary>
        private PxVisionError _GetHole(Mat InputImage, out PxDataFrame FrameOut, out Mat Image)
        {
            DataFrame.AcqOk = false;

            PxVisionError Ret = _GetHole(InputImage, out Image);

            if (Ret != PxVisionError.VisionNoError)
                DataFrame.TotalAcqErr++;
            else
            {
                DataFrame.AcqOk = true;
                DataFrame.TotalAcqOk++;
            }

            FrameOut = DataFrame;
            return Ret;
        }

        private PxVisionError _GetHole(Mat InputImage, out Mat Image)
        {
            Image = null;

            if (InputImage == null)
            {
                PxVisionError Ret = MyVisionDirector.MyPxCamera.GetFrames(out _Temp);

                if (Ret != PxVisionError.VisionNoError) return Ret;

                // A camera call that succeeds but yields no frame counts as AcquisingImageFailed.
                if (_Temp == null) return AcquisingImageFailed;
            }
            else
            {
                _Temp = InputImage;
            }

            // Must run before Image is set, because it replaces _Temp with the processed frame.
            _FilterFrames();

            Image = _Temp;

            // Empty lists mean the detector returned width 0; the sizes and positions in DataFrame
            // are then left unchanged.
            if (_Width.Count == 0) return NoOneResult;

            // The scale factor is taken from the camera's millimetre conversion only on success.
            DataFrame.ScaleFactor = MyVisionDirector.MyPxCamera.ConversionFactorMM;

            double CloseFilterWidthAvg  = 0;
            double CloseFilterHeightAvg = 0;
            double CentroidXAvg = 0;
            double CentroidYAvg = 0;

            // Averages over the lists; with one entry, for example a width of 12.346, the average
            // is that value itself.
            for (int j = 0; j < _Width.Count; j++)
            {
                CloseFilterWidthAvg  += _Width[j];
                CloseFilterHeightAvg += _Height[j];
                CentroidXAvg += _Cx[j];
                CentroidYAvg += _Cy[j];
            }

            DataFrame.Width  = CloseFilterWidthAvg  / _Width.Count;
            DataFrame.Height = CloseFilterHeightAvg / _Height.Count;

            // Both centroid sums are divided by _Width.Count, which equals the other counts
            // because the lists always grow together.
            DataFrame.XpixelDistance = CentroidXAvg / _Width.Count;
            DataFrame.YpixelDistance = CentroidYAvg / _Width.Count;

            // Derives the offsets of the averaged centre from the camera centre.
            PxGeneral.NormalizeToCameraCenter(DataFrame.XpixelDistance, DataFrame.YpixelDistance, out double XpixelCenterCameraDistance, out double YpixelCenterCameraDistance);

            DataFrame.XpixelCenterCameraDistance = XpixelCenterCameraDistance;
            DataFrame.YpixelCenterCameraDistance = YpixelCenterCameraDistance;

            return PxVisionError.VisionNoError;
        }

        private void _FilterFrames()
        {
            // Lists are cleared first, so results never carry over from an earlier frame.
            _Width.Clear();
            _Height.Clear();
            _Cx.Clear();
            _Cy.Clear();

            _Temp = MyVisionDirector.StandardFilter(_Temp);

            // _Temp is passed by ref, so the frame later returned as Image is whatever
            // GetRegionAndBorder leaves there; detection runs on the image it returns.
            Mat ParticleFilterImage = MyVisionDirector.GetRegionAndBorder(ref _Temp, HoleDetectionCs.CameraRegion, HoleDetectionCs.Border);

            MyRect = MyVisionDirector.MyPxCore.MyPxHoleDetection.GetHole(ParticleFilterImage);

            // Width 0 is the detector's no-hole result and leaves the lists empty.
            if (MyRect.Width == 0) return;

            // Values are rounded to three decimals, so 12.34567 becomes 12.346.
            _Width.Add(Math.Round(MyRect.Width, 3));
            _Height.Add(Math.Round(MyRect.Height, 3));
            _Cx.Add(Math.Round(MyRect.Cx, 3));
            _Cy.Add(Math.Round(MyRect.Cy, 3));
        }
        #endregion

        #region Ethernet

        /// <summary>
        /// Dispatches on the mode byte at index 5; unlike FindMatch, there is no array mode.
        /// </summary>
        internal void Server()
        {
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.ReadParameter)
                _ReadPar();

            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.SetParameter)
                _SetPar();

            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.GetData)
                _Get();
        }

        /// <summary>
        /// Runs a camera lookup and packs frame and error code with SetFrame from offset 5, then
        /// may send an image depending on the answer-type byte at index 6.
        /// </summary>
        private void _Get()
        {
            byte AnswerType = MyVisionDirector.MyPxEthServer.ReceiveMessage[6];

            PxVisionError Ret;

            PxDataFrame Frame;
            Mat Image;

            Ret = MyVisionDirector.MyHole.GetHole(out Frame, out Image);

            // Index 4 of the reply carries 3 for hole messages, where FindMatch writes 4.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 3;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;

            MyVisionDirector.MyPxEthServer.MyCommandManager.SetFrame(Frame, Ret);

            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Hole Get Data");

            // For ShowModified, the rectangle lines are drawn in red and the camera region in
            // yellow on a copy that then replaces Image.
            if (AnswerType == (byte)PxCore.TypeShowImage.ShowModified && Image != null)
            {
                Image<Bgr, byte> Source = Image.ToImage<Bgr, byte>();

                GenericDraw.DrawLines(ref Source, MyVisionDirector.MyHole.MyRect.Lines, new Bgr(Color.Red), 2);
                GenericDraw.DrawCameraRegion(ref Source, MyVisionDirector.MyPxCore.MyPxHoleDetection.CameraRegion, new Bgr(Color.Yellow), 2);

                Image = Source.Mat;
            }
            // Answer types above WithoutVisualization send the image, raw or annotated.
            if (AnswerType > (byte)DirectionImage.WithoutVisualization)
                MyVisionDirector.MyPxEthServer.MyCommandManager.PutImage(Image);
        }

        /// <summary>
        /// Reads settings from offset 6, past the mode byte, in this order: region, four border
        /// ints (left, right, top, bottom), diameter, border colour, tolerance byte; _ReadPar uses
        /// the same order.
        /// </summary>
        private void _SetPar()
        {
            MyVisionDirector.MyPxEthServer.BufferPointer = 6;

            MyVisionDirector.MyPxCore.MyPxHoleDetection.CameraRegion = MyVisionDirector.MyPxEthServer.MyCommandManager.ReadCameraRegion();

            MyVisionDirector.MyPxCore.MyPxHoleDetection.Border.Left    = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxHoleDetection.Border.Right   = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxHoleDetection.Border.Top     = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxHoleDetection.Border.Bottom  = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxHoleDetection.HoleDiameter  = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();

            MyVisionDirector.MyPxCore.MyPxHoleDetection.Border.Color   = MyVisionDirector.MyPxEthServer.MyCommandManager.ReadColor();

            MyVisionDirector.MyPxCore.MyPxHoleDetection.Tolerance = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();

            MyVisionDirector.MyPxEthServer.SendMessage[4] = 3;
            // Only the header up to offset 5 is sent as acknowledgement, with no payload.
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);

            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Hole Set Par");
        }

        /// <summary>
        /// Writes the settings in the order _SetPar reads them, starting at offset 5.
        /// </summary>
        private void _ReadPar()
        {
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 3;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;

            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxHoleDetection.CameraRegion.X);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxHoleDetection.CameraRegion.Y);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxHoleDetection.CameraRegion.Width);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxHoleDetection.CameraRegion.Height);

            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxHoleDetection.Border.Left);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxHoleDetection.Border.Right);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxHoleDetection.Border.Top);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxHoleDetection.Border.Bottom);

            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxHoleDetection.HoleDiameter);

            // Colour channels go out as single bytes in blue, green, red order.
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxHoleDetection.Border.Color.Blue);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxHoleDetection.Border.Color.Green);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxHoleDetection.Border.Color.Red);

            // Tolerance is cast to byte, so only its low 8 bits are sent.
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxHoleDetection.Tolerance);

            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);

            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Hole Read Par");
        }  
        #endregion
    }
}
