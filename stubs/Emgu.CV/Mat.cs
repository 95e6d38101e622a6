// Stand-in for Emgu.CV's Mat, UMat and the input/output array interfaces, over OpenCvSharp.Mat.
using System;
using System.Drawing;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Cv = OpenCvSharp;

namespace Emgu.CV
{
    public interface IInputArray
    {
        /// <summary>The pixels as an OpenCvSharp matrix (shared where the type allows).</summary>
        Cv.Mat GetInputMat();
    }

    public interface IOutputArray
    {
        /// <summary>The matrix an operation writes into; hand it back to CommitOutput afterwards.</summary>
        Cv.Mat GetOutputMat();
        /// <summary>
        /// Emgu.CV's IOutputArray hands OpenCV an OutputArray to write into directly. This stub
        /// instead has callers fetch a matrix with GetOutputMat, run the operation on it and pass
        /// the result back here, where each type copies, converts or reallocates as it needs.
        /// </summary>
        void CommitOutput(Cv.Mat result);
    }

    public interface IInputOutputArray : IInputArray, IOutputArray { }

    public interface IImage : IInputOutputArray, IDisposable
    {
        Size Size { get; }
        int NumberOfChannels { get; }
        Bitmap Bitmap { get; }
    }

    internal static class CvTypes
    {
        public static int Depth(Type t)
        {
            if (t == typeof(byte)) return 0;
            if (t == typeof(sbyte)) return 1;
            if (t == typeof(ushort)) return 2;
            if (t == typeof(short)) return 3;
            if (t == typeof(int)) return 4;
            if (t == typeof(float)) return 5;
            if (t == typeof(double)) return 6;
            throw new NotSupportedException(t.Name);
        }

        public static Type Element(int depth)
        {
            switch (depth)
            {
                case 0: return typeof(byte);
                case 1: return typeof(sbyte);
                case 2: return typeof(ushort);
                case 3: return typeof(short);
                case 4: return typeof(int);
                case 5: return typeof(float);
                default: return typeof(double);
            }
        }

        /// <summary>The native library sees no Windows path mapping: backslashes become slashes off Windows.</summary>
        public static string NativePath(string path) { return System.IO.Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path; }

        public static Cv.Point Pt(Point p) { return new Cv.Point(p.X, p.Y); }
        public static Cv.Point2f Pt(PointF p) { return new Cv.Point2f(p.X, p.Y); }
        public static Point Pt(Cv.Point p) { return new Point(p.X, p.Y); }
        public static PointF Pt(Cv.Point2f p) { return new PointF(p.X, p.Y); }
        public static Cv.Rect Rc(Rectangle r) { return new Cv.Rect(r.X, r.Y, r.Width, r.Height); }
        public static Rectangle Rc(Cv.Rect r) { return new Rectangle(r.X, r.Y, r.Width, r.Height); }
        public static Cv.Size Sz(Size s) { return new Cv.Size(s.Width, s.Height); }

        /// <summary>Copies src into a managed array [rows, cols] or [rows, cols, channels].</summary>
        public static Array ToArray(Cv.Mat src)
        {
            Cv.Mat m = src.IsContinuous() ? src : src.Clone();
            int ch = m.Channels();
            Type t = Element(m.Depth());
            Array a = ch == 1 ? Array.CreateInstance(t, m.Rows, m.Cols) : Array.CreateInstance(t, m.Rows, m.Cols, ch);
            if (a.Length == 0)
                return a;
            var h = System.Runtime.InteropServices.GCHandle.Alloc(a, System.Runtime.InteropServices.GCHandleType.Pinned);
            try
            {
                long bytes = (long)m.Rows * m.Cols * m.ElemSize();
                unsafe { Buffer.MemoryCopy((void*)m.Data, (void*)h.AddrOfPinnedObject(), bytes, bytes); }
            }
            finally { h.Free(); }
            return a;
        }
    }

    /// <summary>A managed array pinned for as long as a matrix header may point into it.</summary>
    internal sealed class PinnedBuffer
    {
        readonly System.Runtime.InteropServices.GCHandle _Handle;
        public PinnedBuffer(Array data) { _Handle = System.Runtime.InteropServices.GCHandle.Alloc(data, System.Runtime.InteropServices.GCHandleType.Pinned); }
        public IntPtr Address { get { return _Handle.AddrOfPinnedObject(); } }
        ~PinnedBuffer() { _Handle.Free(); }
    }

    public partial class Mat : IImage, IInputOutputArray, IDisposable
    {
        internal Cv.Mat CvMat;
        /// <summary>Keeps the pixels alive when this Mat shares an image's or matrix's array.</summary>
        internal object Owner;

        public Mat() { CvMat = new Cv.Mat(); }
        internal Mat(Cv.Mat m) { CvMat = m; }
        /// <summary>A view of the region of mat: the pixels are shared.</summary>
        public Mat(Mat mat, Rectangle roi) { CvMat = new Cv.Mat(mat.CvMat, CvTypes.Rc(roi)); }
        public Mat(int rows, int cols, DepthType type, int channels) { CvMat = new Cv.Mat(rows, cols, Cv.MatType.MakeType((int)type, channels)); }
        public Mat(string fileName, ImreadModes loadType = ImreadModes.Color) { CvMat = Cv.Cv2.ImRead(CvTypes.NativePath(fileName), (Cv.ImreadModes)loadType); }

        public Cv.Mat GetInputMat() { return CvMat; }
        public Cv.Mat GetOutputMat() { return CvMat; }
        public void CommitOutput(Cv.Mat result)
        {
            if (!ReferenceEquals(result, CvMat))
                result.CopyTo(CvMat);
        }

        public int Rows { get { return CvMat.Rows; } }
        public int Cols { get { return CvMat.Cols; } }
        public int Width { get { return CvMat.Cols; } }
        public int Height { get { return CvMat.Rows; } }
        public Size Size { get { return new Size(CvMat.Cols, CvMat.Rows); } }
        public int NumberOfChannels { get { return CvMat.Empty() ? 0 : CvMat.Channels(); } }
        public bool IsEmpty { get { return CvMat.IsDisposed || CvMat.Empty(); } }

        public Mat Clone() { return new Mat(CvMat.Clone()); }

        public void CopyTo(IOutputArray dst, IInputArray mask = null)
        {
            Cv.Mat d = dst.GetOutputMat();
            if (mask == null) CvMat.CopyTo(d);
            else CvMat.CopyTo(d, mask.GetInputMat());
            dst.CommitOutput(d);
        }

        public void ConvertTo(IOutputArray m, DepthType rtype, double alpha = 1, double beta = 0)
        {
            Cv.Mat d = m.GetOutputMat();
            CvMat.ConvertTo(d, rtype == DepthType.Default ? -1 : Cv.MatType.MakeType((int)rtype, CvMat.Channels()), alpha, beta);
            m.CommitOutput(d);
        }

        public void SetTo(MCvScalar value, IInputArray mask = null)
        {
            if (mask == null) CvMat.SetTo(value.CvData);
            else CvMat.SetTo(value.CvData, mask.GetInputMat());
        }

        public RangeF GetValueRange()
        {
            double min, max;
            Cv.Cv2.MinMaxLoc(CvMat.Channels() == 1 ? CvMat : CvMat.Reshape(1), out min, out max);
            return new RangeF((float)min, (float)max);
        }

        /// <summary>A copy of the pixels as [rows, cols] or [rows, cols, channels].</summary>
        public Array GetData(bool jagged = true) { return CvTypes.ToArray(CvMat); }

        /// <summary>
        /// tryShareData is ignored, so the image is always a converted copy; Emgu.CV can share the
        /// pixels when asked and the layouts agree.
        /// </summary>
        public Image<TColor, TDepth> ToImage<TColor, TDepth>(bool tryShareData = false)
            where TColor : struct, IColor where TDepth : new()
        {
            return Image<TColor, TDepth>.FromCvMat(CvMat);
        }

        /// <summary>
        /// The access argument is ignored and the UMat holds a clone, so writes to it never reach
        /// this Mat, unlike OpenCV's getUMat, whose result shares the data.
        /// </summary>
        public UMat GetUMat(AccessType access) { return new UMat(CvMat.Clone()); }

        public Bitmap Bitmap
        {
            get
            {
                Cv.Mat m = CvMat;
                if (m.Depth() != 0) { m = new Cv.Mat(); CvMat.ConvertTo(m, Cv.MatType.MakeType(0, CvMat.Channels())); }
                byte[] png;
                Cv.Cv2.ImEncode(".bmp", m, out png);
                using (var s = new System.IO.MemoryStream(png))
                    return new Bitmap(new Bitmap(s));
            }
        }

        public void Dispose() { CvMat.Dispose(); }
    }

    public partial class UMat : IInputOutputArray, IDisposable
    {
        internal Cv.Mat CvMat;
        public UMat() { CvMat = new Cv.Mat(); }
        internal UMat(Cv.Mat m) { CvMat = m; }
        public Cv.Mat GetInputMat() { return CvMat; }
        public Cv.Mat GetOutputMat() { return CvMat; }
        public void CommitOutput(Cv.Mat result) { if (!ReferenceEquals(result, CvMat)) result.CopyTo(CvMat); }
        public void Dispose() { CvMat.Dispose(); }
    }

    /// <summary>A matrix whose Data array shares its elements with the OpenCV matrix.</summary>
    public partial class Matrix<TDepth> : IInputOutputArray, IDisposable where TDepth : new()
    {
        TDepth[,] _Data;
        PinnedBuffer _Buffer;
        Cv.Mat _Mat;

        public Matrix(int rows, int cols) { _Alloc(rows, cols); }
        public Matrix(Size size) : this(size.Height, size.Width) { }

        void _Alloc(int rows, int cols)
        {
            _Data = new TDepth[rows, cols];
            _Buffer = new PinnedBuffer(_Data);
            _Mat = Cv.Mat.FromPixelData(rows, cols, Cv.MatType.MakeType(CvTypes.Depth(typeof(TDepth)), 1), _Buffer.Address);
        }

        public TDepth[,] Data { get { return _Data; } }
        public int Rows { get { return _Data.GetLength(0); } }
        public int Cols { get { return _Data.GetLength(1); } }
        public TDepth this[int row, int col] { get { return _Data[row, col]; } set { _Data[row, col] = value; } }
        public Mat Mat { get { return new Mat(_Mat) { Owner = _Buffer }; } }

        public Cv.Mat GetInputMat() { return _Mat; }
        public Cv.Mat GetOutputMat() { return _Mat; }
        public void CommitOutput(Cv.Mat result)
        {
            if (result.Data == _Buffer.Address)
                return;
            Cv.Mat r = result.Channels() == 1 ? result : result.Reshape(1);
            if (r.Rows != Rows || r.Cols != Cols || ReferenceEquals(result, _Mat))
                _Alloc(r.Rows, r.Cols);
            r.ConvertTo(_Mat, _Mat.Type());
        }

        /// <summary>
        /// Dispose does nothing in this stub, unlike Emgu.CV's Matrix, which frees its native
        /// header and unpins Data.
        /// </summary>
        public void Dispose() { }
    }
}
