// Stand-in for Emgu.CV's Image<TColor, TDepth>: a managed Data array that OpenCV reads and writes
// in place (the OpenCvSharp matrix is a header over the pinned array).
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Cv = OpenCvSharp;

namespace Emgu.CV
{
    public partial class Image<TColor, TDepth> : IImage, IInputOutputArray, IDisposable
        where TColor : struct, IColor where TDepth : new()
    {
        TDepth[,,] _Data;
        PinnedBuffer _Buffer;
        Cv.Mat _Full;
        Rectangle _Roi = Rectangle.Empty;

        public Image(int width, int height) { _Alloc(height, width); }
        public Image(Size size) : this(size.Width, size.Height) { }
        public Image(int width, int height, TColor value) : this(width, height) { SetValue(value); }

        internal static int Channels { get { return new TColor().Dimension; } }

        void _Alloc(int rows, int cols)
        {
            _Data = new TDepth[rows, cols, Channels];
            _Buffer = new PinnedBuffer(_Data);
            _Full = Cv.Mat.FromPixelData(rows, cols, Cv.MatType.MakeType(CvTypes.Depth(typeof(TDepth)), Channels), _Buffer.Address);
            _Roi = Rectangle.Empty;
        }

        /// <summary>Copies m (converted to this colour and depth) into a new image.</summary>
        internal static Image<TColor, TDepth> FromCvMat(Cv.Mat m)
        {
            var img = new Image<TColor, TDepth>(0, 0);
            img.CommitOutput(m);
            return img;
        }

        static Cv.Mat _Convert(Cv.Mat m)
        {
            int ch = Channels, depth = CvTypes.Depth(typeof(TDepth));
            Cv.Mat r = m;
            if (m.Channels() != ch)
            {
                r = new Cv.Mat();
                if (ch == 1) Cv.Cv2.CvtColor(m, r, m.Channels() == 4 ? Cv.ColorConversionCodes.BGRA2GRAY : Cv.ColorConversionCodes.BGR2GRAY);
                else if (m.Channels() == 1) Cv.Cv2.CvtColor(m, r, Cv.ColorConversionCodes.GRAY2BGR);
                else Cv.Cv2.CvtColor(m, r, Cv.ColorConversionCodes.BGRA2BGR);
            }
            if (r.Depth() != depth)
            {
                Cv.Mat c = new Cv.Mat();
                r.ConvertTo(c, Cv.MatType.MakeType(depth, ch));
                r = c;
            }
            return r;
        }

        /// <summary>The whole image, or its ROI when one is set.</summary>
        Cv.Mat _View { get { return _Full.Empty() ? new Cv.Mat() : new Cv.Mat(_Full, _Roi.IsEmpty ? new Cv.Rect(0, 0, _Full.Cols, _Full.Rows) : CvTypes.Rc(_Roi)); } }

        public Cv.Mat GetInputMat() { return _View; }
        public Cv.Mat GetOutputMat() { return _View; }
        public void CommitOutput(Cv.Mat result)
        {
            Cv.Mat view = _View;
            Cv.Mat r = _Convert(result);
            if (r.Data == view.Data && r.Rows == view.Rows && r.Cols == view.Cols)
                return;
            if (r.Rows == view.Rows && r.Cols == view.Cols)
            {
                r.CopyTo(view);
                return;
            }
            _Alloc(r.Rows, r.Cols);
            r.CopyTo(_Full);
        }

        public TDepth[,,] Data { get { return _Data; } }
        public Rectangle ROI
        {
            get { return _Roi.IsEmpty ? new Rectangle(0, 0, Width, Height) : _Roi; }
            set { _Roi = value.IsEmpty ? Rectangle.Empty : Rectangle.Intersect(value, new Rectangle(0, 0, _Full.Cols, _Full.Rows)); }
        }
        public int Width { get { return _Roi.IsEmpty ? _Full.Cols : _Roi.Width; } }
        public int Height { get { return _Roi.IsEmpty ? _Full.Rows : _Roi.Height; } }
        public int Cols { get { return Width; } }
        public int Rows { get { return Height; } }
        public Size Size { get { return new Size(Width, Height); } }
        public int NumberOfChannels { get { return Channels; } }

        /// <summary>A Mat that shares the pixels of the image (of its ROI when one is set).</summary>
        public Mat Mat { get { return new Mat(_View) { Owner = _Buffer }; } }

        public Image<TColor, TDepth> Clone() { return FromCvMat(_View.Clone()); }

        /// <summary>
        /// Depth changes aside, this stub only tells gray, three-channel and Hsv apart. Two colour
        /// types other than Hsv with the same channel count keep their values unchanged, whereas
        /// Emgu.CV converts between its colour spaces.
        /// </summary>
        public Image<TOtherColor, TOtherDepth> Convert<TOtherColor, TOtherDepth>()
            where TOtherColor : struct, IColor where TOtherDepth : new()
        {
            Cv.Mat src = _View, r = src;
            int from = Channels, to = new TOtherColor().Dimension;
            bool srcHsv = typeof(TColor) == typeof(Hsv), dstHsv = typeof(TOtherColor) == typeof(Hsv);
            if (srcHsv != dstHsv || from != to)
            {
                r = new Cv.Mat();
                if (dstHsv) Cv.Cv2.CvtColor(from == 1 ? _Gray2Bgr(src) : src, r, Cv.ColorConversionCodes.BGR2HSV);
                else if (srcHsv) { Cv.Cv2.CvtColor(src, r, Cv.ColorConversionCodes.HSV2BGR); if (to == 1) Cv.Cv2.CvtColor(r, r, Cv.ColorConversionCodes.BGR2GRAY); }
                else Cv.Cv2.CvtColor(src, r, to == 1 ? Cv.ColorConversionCodes.BGR2GRAY : Cv.ColorConversionCodes.GRAY2BGR);
            }
            return Image<TOtherColor, TOtherDepth>.FromCvMat(r);
        }

        static Cv.Mat _Gray2Bgr(Cv.Mat m) { Cv.Mat r = new Cv.Mat(); Cv.Cv2.CvtColor(m, r, Cv.ColorConversionCodes.GRAY2BGR); return r; }

        public Image<Gray, TDepth>[] Split()
        {
            Cv.Mat[] planes = Cv.Cv2.Split(_View);
            return Array.ConvertAll(planes, p => Image<Gray, TDepth>.FromCvMat(p));
        }

        /// <summary>One channel as a gray image; setting it writes the channel back.</summary>
        public Image<Gray, TDepth> this[int channel]
        {
            get { return Image<Gray, TDepth>.FromCvMat(Cv.Cv2.Split(_View)[channel]); }
            set
            {
                Cv.Mat[] planes = Cv.Cv2.Split(_View);
                value.GetInputMat().CopyTo(planes[channel]);
                Cv.Mat merged = new Cv.Mat();
                Cv.Cv2.Merge(planes, merged);
                merged.CopyTo(_View);
            }
        }

        public void SetValue(TColor color) { _View.SetTo(color.MCvScalar.CvData); }

        public Image<TColor, TDepth> Sub(TColor val)
        {
            Cv.Mat r = new Cv.Mat();
            Cv.Cv2.Subtract(_View, val.MCvScalar.CvData, r);
            return FromCvMat(r);
        }

        /// <summary>Gamma correction in place: each value v becomes 255 * (v / 255)^gamma.</summary>
        public void _GammaCorrect(double gamma)
        {
            byte[] lut = new byte[256];
            for (int i = 0; i < 256; i++)
                lut[i] = (byte)Math.Min(255, Math.Round(Math.Pow(i / 255.0, gamma) * 255.0));
            Cv.Mat r = new Cv.Mat();
            using (Cv.Mat l = Cv.Mat.FromPixelData(1, 256, Cv.MatType.CV_8UC1, lut))
                Cv.Cv2.LUT(_View, l, r);
            r.CopyTo(_View);
        }

        public void Draw(Rectangle rect, TColor color, int thickness = 1, LineType lineType = LineType.EightConnected, int shift = 0)
        {
            Cv.Cv2.Rectangle(_View, CvTypes.Rc(rect), color.MCvScalar.CvData, thickness, (Cv.LineTypes)lineType, shift);
        }

        public void Draw(LineSegment2D line, TColor color, int thickness, LineType lineType = LineType.EightConnected, int shift = 0)
        {
            Cv.Cv2.Line(_View, CvTypes.Pt(line.P1), CvTypes.Pt(line.P2), color.MCvScalar.CvData, thickness, (Cv.LineTypes)lineType, shift);
        }

        public void Draw(LineSegment2DF line, TColor color, int thickness, LineType lineType = LineType.EightConnected, int shift = 0)
        {
            Draw(new LineSegment2D(Point.Round(line.P1), Point.Round(line.P2)), color, thickness, lineType, shift);
        }

        public void Draw(CircleF circle, TColor color, int thickness = 1, LineType lineType = LineType.EightConnected, int shift = 0)
        {
            Cv.Cv2.Circle(_View, CvTypes.Pt(Point.Round(circle.Center)), (int)Math.Round(circle.Radius), color.MCvScalar.CvData, thickness, (Cv.LineTypes)lineType, shift);
        }

        public void Draw(Cross2DF cross, TColor color, int thickness)
        {
            PointF c = cross.Center;
            float w = cross.Size.Width / 2, h = cross.Size.Height / 2;
            Draw(new LineSegment2DF(new PointF(c.X - w, c.Y), new PointF(c.X + w, c.Y)), color, thickness);
            Draw(new LineSegment2DF(new PointF(c.X, c.Y - h), new PointF(c.X, c.Y + h)), color, thickness);
        }

        public void Draw(string message, Point bottomLeft, FontFace fontType, double fontScale, TColor color, int thickness = 1, LineType lineType = LineType.EightConnected, bool bottomLeftOrigin = false)
        {
            Cv.Cv2.PutText(_View, message, CvTypes.Pt(bottomLeft), (Cv.HersheyFonts)fontType, fontScale, color.MCvScalar.CvData, thickness, (Cv.LineTypes)lineType, bottomLeftOrigin);
        }

        public Bitmap Bitmap { get { return Mat.Bitmap; } }

        /// <summary>
        /// Dispose does nothing in this stub, unlike Emgu.CV, where it releases the image's native
        /// header and unpins Data. Here the array stays pinned until its PinnedBuffer is finalized.
        /// </summary>
        public void Dispose() { }
    }
}
