/*
 * Locates one marker of the first type per call: the image comes from the caller or the camera, is
 * filtered and cut to the configured region and border, and the detector's rectangle is copied
 * into the DataFrame field with the camera's scale factor and the centre passed through
 * NormalizeToCameraCenter. The public GetMarker overloads lead to the private _GetMarker pair,
 * which updates DataFrame's counters and runs _FilterFrames, sharing _Temp and MyRect as instance
 * state. Unlike the circle detection, the single detector result is used directly, without
 * rounding or averaging. Server dispatches Ethernet requests on byte 5 of the received message to
 * read the parameters, set them, or measure and reply with an optional image.
 */
using Emgu.CV;
using NorreVo;
using PxVisionDirector;
using PxVisionError = NorreVo.PxCore.PxVisionError;

namespace PxMarkerDetection
{
    /// <summary>
    /// 标记物体A
    /// </summary>
    public class MarkerType1
    {
        #region Vision函数入口，无法直接点用的，后面的函数也同样的原因，放在后面或者分开

        /// <summary>
        /// 获取标记的边框
        /// </summary>
        /// <param name="Frame"></param>
        /// <param name="Image"></param>
        public PxVisionError GetMarker(out PxDataFrame Frame, out Mat Image)
        {
            // Null means the image is taken from the camera.
            PxVisionError error = GetMarker(null, out Frame, out Image);
            return error;
        }

        /// <summary>
        /// 获取标记的边界
        /// </summary>
        /// <param name="InputImage">输入图片，为空时从相机获取</param>
        /// <param name="Frame">测量结果</param>
        /// <param name="Image">标记的边界结果图片</param>
        public PxVisionError GetMarker(Mat InputImage, out PxDataFrame Frame, out Mat Image)
        {
            Image = null;
            Frame = null;
            // A camera error is returned at once with Frame and Image null and no counter changed;
            // a null image with no error leads _GetMarker to try the camera again and return
            // ImageAcquisitionErr if it is still null.
            if (InputImage == null)
            {
                PxVisionError Error = MyVisionDirector.MyPxCamera.GetFrames(out InputImage);
                if (Error != 0) return Error;
            }
            PxVisionError acqError = _GetMarker(InputImage, out Frame, out Image);
            return acqError;
        }

        #endregion

        /// <summary>
        /// Director used to reach camera, filters, core detection settings and Ethernet server; set
        /// once in the constructor.
        /// </summary>
        PxVisionDirector.PxDirector MyVisionDirector;
        /// <summary>
        /// Working image: acquired or given, then replaced by the filtered result and returned as
        /// Image.
        /// </summary>
        Mat _Temp;

        /// <summary>
        /// 初始化参数
        /// </summary>
        /// <param name="_MyVisionDirector"></param>
        public MarkerType1(PxVisionDirector.PxDirector _MyVisionDirector)
        {
            MyVisionDirector = _MyVisionDirector;
        }

        /// <summary>
        /// Resolved on each access, so settings written by _SetPar apply to the next detection.
        /// </summary>
        internal PxMarkerType1Detection MarkerType1DetectionCs => MyVisionDirector.MyPxCore.MyPxMarkerType1Detection;

        #region 返回数值

        /// <summary>
        /// 返回测量值
        /// </summary>
        public PxDataFrame DataFrame = new PxDataFrame();

        /// <summary>
        /// 返回特征值
        /// </summary>
        public PxRect MyRect;

        #endregion

        /// <summary>
        /// 计算标记
        /// </summary>
        /// <param name="InputImage"></param>
        /// <param name="FrameOut"></param>
        /// <param name="Image"></param>
        /// <returns></returns>
        private PxVisionError _GetMarker(Mat InputImage, out PxDataFrame FrameOut, out Mat Image)
        {
            // AcqOk starts false so a failure never reads as success; on failure the measurement
            // fields keep the last successful values.
            DataFrame.AcqOk = false;
            PxVisionError exitCondition = _GetMarker(InputImage, out Image);
            // Exactly one counter is incremented per call that reaches here; camera errors
            // returned by the public overload are not counted.
            if (exitCondition != PxVisionError.VisionNoError)
                DataFrame.TotalAcqErr++;
            else
            {
                DataFrame.AcqOk = true;
                DataFrame.TotalAcqOk++;
            }
            // DataFrame is handed out on failure too, with AcqOk false.
            FrameOut = DataFrame;
            return exitCondition;
        }
        private PxVisionError _GetMarker(Mat InputImage, out Mat Image)
        {
            Image = null;
            if (InputImage == null)
            {
                PxVisionError Error = MyVisionDirector.MyPxCamera.GetFrames(out _Temp);
                if (Error != 0) return Error;
                if (_Temp == null) return PxVisionError.ImageAcquisitionErr;
            }
            else
            {
                _Temp = InputImage;
            }
            // Filtering must come first: it replaces _Temp and sets MyRect, both used below.
            _FilterFrames();
            // The image is returned even when no marker is found, so it can still be shown.
            Image = _Temp;
            // A zero-width rectangle means nothing was found; it is reported with the same
            // MarkerCircleErr code the circle detection uses, and DataFrame keeps its previous
            // measurements.
            if (MyRect.Width == 0) return PxVisionError.MarkerCircleErr;
            DataFrame.ScaleFactor = MyVisionDirector.MyPxCamera.ConversionFactorMM;
            // Values are copied unrounded, e.g. a width of 12.34567 stays 12.34567, whereas
            // MarkerCircle would store 12.346.
            DataFrame.Width = MyRect.Width;
            DataFrame.Height = MyRect.Height;
            DataFrame.XpixelDistance = MyRect.Cx;
            DataFrame.YpixelDistance = MyRect.Cy;
            DataFrame.Angle = MyRect.Angle;
            double xNorm, yNorm;
            // The pixel centre is passed to NormalizeToCameraCenter and its outputs are stored
            // beside it.
            PxVisionUtility.PxGeneral.NormalizeToCameraCenter(DataFrame.XpixelDistance, DataFrame.YpixelDistance, out xNorm, out yNorm);
            DataFrame.XpixelCenterCameraDistance = xNorm;
            DataFrame.YpixelCenterCameraDistance = yNorm;
            return PxVisionError.VisionNoError;
        }

        /// <summary>
        /// 进行各种过滤
        /// </summary>
        private void _FilterFrames()
        {
            // The filtered image replaces _Temp, so the region passed to the detector and the
            // image returned to callers are both filtered.
            _Temp = MyVisionDirector.StandardFilter(_Temp);
            // GetRegionAndBorder takes _Temp by ref and may replace it; region and border are the
            // core settings that _SetPar writes.
            Mat inputROI = MyVisionDirector.GetRegionAndBorder(ref _Temp, MarkerType1DetectionCs.CameraRegion, MarkerType1DetectionCs.Border);
            // MyRect is overwritten on every pass, including with a zero-width result, so it
            // reflects the latest image.
            MyRect = MarkerType1DetectionCs.GetMarker(inputROI);
        }

        #region Server函数群集，和PxServer.cs里面的函数的调用需要同步更改

        internal void Server()
        {
            // Byte 5 selects the mode; the checks are independent and a byte matching none of them
            // gets no reply.
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.ReadParameter) _ReadPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.SetParameter) _SetPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.GetData) _Get();
        }

        /// <summary>
        /// 得到标记的数据
        /// </summary>
        private void _Get()
        {
            // Byte 6 chooses whether an image is appended and which one.
            byte startInsert = MyVisionDirector.MyPxEthServer.ReceiveMessage[6];
            // Runs through the director's MyMarkerType1 instance with a new camera image.
            PxVisionError error = MyVisionDirector.MyMarkerType1.GetMarker(out PxDataFrame Frame, out Mat Image);
            // Byte 4 of the reply is 5 in all three server methods here, where MarkerCircle uses
            // 6.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 5;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            // Measurement and error code are written from position 5 before any image.
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetFrame(Frame, error, false, true);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("MarkerType1 Get Data");
            // ShowModified draws the marker and the yellow camera region on a BGR copy that
            // replaces Image; after a camera error Image is null and drawing is skipped.
            if (startInsert == (byte)PxCore.TypeShowImage.ShowModified && Image != null)
            {
                var outputImage = Image.ToImage<Emgu.CV.Structure.Bgr, byte>();
                ImageDraw.MarkerDraw.DrawMarkerType1(ref outputImage, Frame);
                ImageDraw.GenericDraw.DrawCameraRegion(ref outputImage,
                    MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.CameraRegion,
                    new Emgu.CV.Structure.Bgr(System.Drawing.Color.Yellow), 2);
                Image = outputImage.Mat;
            }
            // Any mode above WithoutVisualization appends an image, either the drawn copy or the
            // filtered image as returned.
            if (startInsert > (byte)DirectionImage.WithoutVisualization) MyVisionDirector.MyPxEthServer.MyCommandManager.PutImage(Image);
        }

        /// <summary>
        /// 设置标记的参数
        /// </summary>
        private void _SetPar()
        {
            // Reads follow a fixed order that must match the client and _ReadPar: region, four
            // border sides, MarkerDiameter, Accuracy with factor 1000000, colour, then six byte
            // values.
            MyVisionDirector.MyPxEthServer.BufferPointer = 6;
            MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.CameraRegion =
                MyVisionDirector.MyPxEthServer.MyCommandManager.ReadCameraRegion();
            MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.Border.Left =
                MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.Border.Right =
                MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.Border.Top =
                MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.Border.Bottom =
                MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.MarkerDiameter =
                MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.Accuracy =
                MyVisionDirector.MyPxEthServer.MyCommandManager.GetIntD(1000000);
            MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.Border.Color =
                MyVisionDirector.MyPxEthServer.MyCommandManager.ReadColor();

            MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.Tolerance =
                MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.PercentageDiameter =
                MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.PixelNoise =
                MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.PixelPressure =
                MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.BlackValue =
                MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.WhiteValue =
                MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();

            MyVisionDirector.MyPxEthServer.SendMessage[4] = 5;
            // Send is called with a fixed 5, while _ReadPar passes BufferPointer as it stands
            // after its Set calls.
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("MarkerType1 Set Par");
        }

        /// <summary>
        /// 读取标记的参数
        /// </summary>
        private void _ReadPar()
        {
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 5;
            // Writing starts at position 5, in the order _SetPar reads.
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.CameraRegion.X);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.CameraRegion.Y);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.CameraRegion.Width);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.CameraRegion.Height);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.Border.Left);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.Border.Right);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.Border.Top);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.Border.Bottom);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.MarkerDiameter);
            // Same factor 1000000 as GetIntD in _SetPar, so the value reads back as set.
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.Accuracy, 1000000);
            // The colour is written as three bytes in blue, green, red order.
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)(MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.Border.Color.Blue));
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)(MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.Border.Color.Green));
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)(MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.Border.Color.Red));

            // Each goes out as one byte, so values must lie in 0 to 255 to survive a set and read
            // round trip.
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)(MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.Tolerance));
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.PercentageDiameter);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.PixelNoise);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.PixelPressure);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.BlackValue);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(MyVisionDirector.MyPxCore.MyPxMarkerType1Detection.WhiteValue);

            // Send receives BufferPointer as it stands after all the Set calls.
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("MarkerType1 Read Par");
        }

        #endregion
    }
}
