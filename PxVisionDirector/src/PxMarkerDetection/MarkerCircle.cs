/*
 * Measures one circular marker per call: an image comes from the caller or the camera, is filtered
 * and cut to the configured region and border, and the detector's rectangle becomes width, height,
 * angle and centre values in the DataFrame field. The public GetMarkerCircle overloads lead to the
 * private _GetMarkerCircle pair, which updates DataFrame's success and error counters and then
 * runs _FilterFrames and the averaging step. These steps share _Temp, the five result lists and
 * MyRect as instance state, so one call must finish before the next starts. Server answers
 * Ethernet requests by dispatching on byte 5 of the received message to read parameters, set them,
 * or run a measurement and send the result with an optional image.
 */
using System;
using System.Collections.Generic;
using Emgu.CV;
using NorreVo;
using PxVisionDirector;
using PxVisionError = NorreVo.PxCore.PxVisionError;

namespace PxMarkerDetection
{
    /// <summary>
    /// 标记物体识别（圆形工件）
    /// </summary>
    public class MarkerCircle
    {
        #region Vision函数入口，无法直接点用的，后面的函数也同样的原因，放在后面或者分开

        /// <summary>
        /// 获取圆的边框
        /// </summary>
        /// <param name="Frame"></param>
        /// <param name="Image"></param>
        public PxVisionError GetMarkerCircle(out PxDataFrame Frame, out Mat Image)
        {
            // Passing null makes the other overload take the image from the camera.
            PxVisionError error = GetMarkerCircle(null, out Frame, out Image);
            return error;
        }

        /// <summary>
        /// 获取圆的边界
        /// </summary>
        /// <param name="InputImage">输入图片，为空时从相机获取</param>
        /// <param name="Frame">测量结果</param>
        /// <param name="Image">圆的边界结果图片</param>
        public PxVisionError GetMarkerCircle(Mat InputImage, out PxDataFrame Frame, out Mat Image)
        {
            Image = null;
            Frame = null;
            // Only a null image triggers acquisition; a camera error is returned at once, leaving
            // Frame and Image null and both DataFrame counters unchanged. If the camera reports no
            // error but yields a null image, the private method below tries the camera again and
            // returns ImageAcquisitionErr when that is also null.
            if (InputImage == null)
            {
                PxVisionError Error = MyVisionDirector.MyPxCamera.GetFrames(out InputImage);
                if (Error != 0) return Error;
            }
            PxVisionError acqError = _GetMarkerCircle(InputImage, out Frame, out Image);
            return acqError;
        }

        #endregion

        /// <summary>
        /// Director through which the camera, filters, core detection settings and Ethernet server
        /// are reached; set once by the constructor.
        /// </summary>
        PxVisionDirector.PxDirector MyVisionDirector;
        /// <summary>
        /// Working image for the current measurement: the acquired or given image, replaced by the
        /// filtered result in _FilterFrames and returned to the caller as Image.
        /// </summary>
        Mat _Temp;
        /// <summary>
        /// Results of the latest _FilterFrames pass, rounded to three decimals; _FilterFrames
        /// clears all five and then adds either one value to each or nothing, so they always have
        /// equal length of zero or one.
        /// </summary>
        List<double> _Width = new List<double>();
        List<double> _Height = new List<double>();
        List<double> _Cx = new List<double>();
        List<double> _Cy = new List<double>();
        List<double> _Angle = new List<double>();

        /// <summary>
        /// 初始化参数
        /// </summary>
        /// <param name="_MyVisionDirector"></param>
        public MarkerCircle(PxVisionDirector.PxDirector _MyVisionDirector)
        {
            MyVisionDirector = _MyVisionDirector;
        }

        /// <summary>
        /// Looked up on every access, so parameter changes written by _SetPar into the director's
        /// core object apply to the next detection.
        /// </summary>
        internal PxMarkerCircleDetection MarkerCircleDetectionCs
            => MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection;

        /// <summary>
        /// 返回测量值
        /// </summary>
        public PxDataFrame DataFrame = new PxDataFrame();

        /// <summary>
        /// 返回特征值
        /// </summary>
        public PxRect MyRect;

        /// <summary>
        /// 计算圆
        /// </summary>
        /// <param name="InputImage"></param>
        /// <param name="FrameOut"></param>
        /// <param name="Image"></param>
        /// <returns></returns>
        private PxVisionError _GetMarkerCircle(Mat InputImage, out PxDataFrame FrameOut, out Mat Image)
        {
            // AcqOk is cleared first so that a failed run never reports success; measurement
            // fields from the last successful run stay in DataFrame because the failure paths
            // below do not overwrite them.
            DataFrame.AcqOk = false;
            PxVisionError exitCondition = _GetMarkerCircle(InputImage, out Image);

            // Every call ends in exactly one counter increment, so TotalAcqOk plus TotalAcqErr
            // counts all calls that reach this method; camera errors returned by the public
            // overload are not counted.
            if (exitCondition != PxVisionError.VisionNoError)
                DataFrame.TotalAcqErr++;
            else
            {
                DataFrame.AcqOk = true;
                DataFrame.TotalAcqOk++;
            }
            // The caller receives DataFrame even on failure, with AcqOk false.
            FrameOut = DataFrame;
            return exitCondition;
        }
        private PxVisionError _GetMarkerCircle(Mat InputImage, out Mat Image)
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
            // _FilterFrames must run before Image is set, because it replaces _Temp with the
            // filtered image and GetRegionAndBorder takes _Temp by ref.
            _FilterFrames();
            // Image is returned also when no circle is found, so the caller can still show the
            // frame.
            Image = _Temp;
            // Empty lists mean the detector returned a zero-width rectangle; this is reported as
            // MarkerCircleErr and leaves DataFrame's measurements untouched.
            if (_Width.Count <= 0) return PxVisionError.MarkerCircleErr;

            DataFrame.ScaleFactor = MyVisionDirector.MyPxCamera.ConversionFactorMM;
            double Width = 0;
            double Height = 0;
            double Cx = 0;
            double Cy = 0;
            double Angle = 0;
            // Sums each list for an average; with at most one entry per pass the average equals
            // that entry, e.g. a stored width of 12.346 gives DataFrame.Width 12.346.
            for (int i = 0; i < _Width.Count; i++)
            {
                Width += _Width[i];
                Height += _Height[i];
                Cx += _Cx[i];
                Cy += _Cy[i];
                // double.MinValue marks an angle without a value; it is replaced by the previous
                // entry's angle, or contributes 0 when it is the first entry, while the divisor
                // still counts it.
                if (_Angle[i] != double.MinValue)
                    Angle += _Angle[i];
                else
                {
                    if (i > 0) Angle += _Angle[i - 1];
                }
            }
            // All lists have the same length, so dividing Height by _Height.Count and the rest by
            // _Width.Count gives the same divisor.
            DataFrame.Width = Width / _Width.Count;
            DataFrame.Height = Height / _Height.Count;
            DataFrame.Angle = Angle / _Width.Count;
            DataFrame.XpixelDistance = Cx / _Width.Count;
            DataFrame.YpixelDistance = Cy / _Width.Count;
            double xNorm, yNorm;
            // The averaged pixel centre is passed to NormalizeToCameraCenter and its two outputs
            // are stored beside the pixel centre.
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
            // Clearing first makes sure no result from an earlier image survives when detection on
            // this one fails.
            _Width.Clear();
            _Height.Clear();
            _Cx.Clear();
            _Cy.Clear();
            _Angle.Clear();
            // The filtered image replaces _Temp, so the cropped region and the image returned to
            // callers both come from the filtered version.
            _Temp = MyVisionDirector.StandardFilter(_Temp);
            // Region and border come from the core detection settings, the same values _SetPar
            // writes and _ReadPar reports.
            Mat ROIAndBorder = MyVisionDirector.GetRegionAndBorder(ref _Temp, MarkerCircleDetectionCs.CameraRegion,
                MarkerCircleDetectionCs.Border);
            // MyRect is public and keeps the detector's unrounded result, even when it has zero
            // width.
            MyRect = MarkerCircleDetectionCs.GetMarkerCircle(ROIAndBorder);
            // A zero width is taken as no circle found, leaving the lists empty.
            if (MyRect.Width == 0) return;
            // Rounding to three decimals, e.g. 12.34567 becomes 12.346.
            _Width.Add(Math.Round(MyRect.Width, 3));
            _Height.Add(Math.Round(MyRect.Height, 3));
            _Cx.Add(Math.Round(MyRect.Cx, 3));
            _Cy.Add(Math.Round(MyRect.Cy, 3));
            _Angle.Add(Math.Round(MyRect.Angle, 3));
        }

        #region Server函数群集，和PxServer.cs里面的函数的调用需要同步更改

        internal void Server()
        {
            // Byte 5 of the received message selects the mode; the three checks are independent,
            // and a byte matching none of the three modes gets no reply.
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.ReadParameter) _ReadPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.SetParameter) _SetPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.GetData) _Get();
        }

        /// <summary>
        /// 得到圆的数据
        /// </summary>
        private void _Get()
        {
            // Byte 6 chooses what image, if any, follows the measurement in the reply.
            byte startInsert = MyVisionDirector.MyPxEthServer.ReceiveMessage[6];

            // The measurement runs through the director's MyMarkerCircle instance with a fresh
            // camera image.
            PxVisionError error = MyVisionDirector.MyMarkerCircle.GetMarkerCircle(out PxDataFrame Frame, out Mat Image);

            // Byte 4 of the reply is set to 6 in all three server methods of this class, whereas
            // MarkerType1 uses 5.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 6;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            // The result and error code are written from position 5 on, before any image is
            // appended.
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetFrame(Frame, error, false, true);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Marker Circle Get Data");
            // For ShowModified the measured circle and the camera region (yellow, width 2) are
            // drawn on a BGR copy, which replaces Image; Image is null after a camera error, so no
            // drawing is attempted then.
            if (startInsert == (byte)PxCore.TypeShowImage.ShowModified && Image != null)
            {
                var outputImage = Image.ToImage<Emgu.CV.Structure.Bgr, byte>();
                ImageDraw.MarkerDraw.DrawMarkerCircle(ref outputImage, Frame);
                ImageDraw.GenericDraw.DrawCameraRegion(ref outputImage,
                    MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.CameraRegion,
                    new Emgu.CV.Structure.Bgr(System.Drawing.Color.Yellow), 2);
                Image = outputImage.Mat;
            }
            // Any mode above WithoutVisualization appends an image: the drawn copy for
            // ShowModified, otherwise the filtered image as returned.
            if (startInsert > (byte)DirectionImage.WithoutVisualization) MyVisionDirector.MyPxEthServer.MyCommandManager.PutImage(Image);
        }

        /// <summary>
        /// 设置圆的参数
        /// </summary>
        private void _SetPar()
        {
            // The parameters are read in a fixed order that must match the client's message and
            // the order _ReadPar writes: region, four border sides, diameter, Accuracy with factor
            // 1000000, border colour, then six single-byte values.
            MyVisionDirector.MyPxEthServer.BufferPointer = 6;
            MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.CameraRegion =
                MyVisionDirector.MyPxEthServer.MyCommandManager.ReadCameraRegion();
            MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.Border.Left =
                MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.Border.Right =
                MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.Border.Top =
                MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.Border.Bottom =
                MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.MarkerCircleDiameter =
                MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.Accuracy =
                MyVisionDirector.MyPxEthServer.MyCommandManager.GetIntD(1000000);
            MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.Border.Color =
                MyVisionDirector.MyPxEthServer.MyCommandManager.ReadColor();

            MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.Tolerance =
                MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.PercentageDiameter =
                MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.PixelNoise =
                MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.PixelPressure =
                MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.BlackValue =
                MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.WhiteValue =
                MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();

            MyVisionDirector.MyPxEthServer.SendMessage[4] = 6;
            // Send is called with a fixed 5 here, while _ReadPar passes BufferPointer as it stands
            // after its Set calls.
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Marker Cicrcle Set Par");
        }

        /// <summary>
        /// 读取圆的参数
        /// </summary>
        private void _ReadPar()
        {
            // Writing starts at position 5 of the reply, in the same order _SetPar reads.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 6;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.CameraRegion.X);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.CameraRegion.Y);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.CameraRegion.Width);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.CameraRegion.Height);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.Border.Left);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.Border.Right);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.Border.Top);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.Border.Bottom);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.MarkerCircleDiameter);
            // Uses the same factor 1000000 as GetIntD in _SetPar, so the value reads back as it
            // was set.
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.Accuracy, 1000000);
            // The border colour goes out as three bytes in blue, green, red order.
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)(MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.Border.Color.Blue));
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)(MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.Border.Color.Green));
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)(MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.Border.Color.Red));

            // Each value is sent as one byte, so it must lie in 0 to 255 to match what _SetPar
            // reads back with GetByte.
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)(MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.Tolerance));
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.PercentageDiameter);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.PixelNoise);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.PixelPressure);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.BlackValue);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(MyVisionDirector.MyPxCore.MyPxMarkerCircleDetection.WhiteValue);

            // Send gets BufferPointer as it stands after all the Set calls.
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Marker Circle Read Par");
        }

        #endregion
    }
}
