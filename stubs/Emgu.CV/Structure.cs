// Stand-in for Emgu.CV's structures (Emgu.CV.Structure): colours, scalars and geometric shapes.
using System;
using System.Drawing;

namespace Emgu.CV.Structure
{
    public interface IColor
    {
        int Dimension { get; }
        MCvScalar MCvScalar { get; set; }
    }

    public partial struct MCvScalar
    {
        public double V0, V1, V2, V3;
        public MCvScalar(double v0, double v1 = 0, double v2 = 0, double v3 = 0) { V0 = v0; V1 = v1; V2 = v2; V3 = v3; }
        internal OpenCvSharp.Scalar CvData { get { return new OpenCvSharp.Scalar(V0, V1, V2, V3); } }
    }

    public partial struct Bgr : IColor
    {
        public double Blue, Green, Red;
        public Bgr(double blue, double green, double red) { Blue = blue; Green = green; Red = red; }
        public Bgr(Color color) : this(color.B, color.G, color.R) { }
        public int Dimension { get { return 3; } }
        public MCvScalar MCvScalar
        {
            get { return new MCvScalar(Blue, Green, Red); }
            set { Blue = value.V0; Green = value.V1; Red = value.V2; }
        }
    }

    public partial struct Gray : IColor
    {
        public double Intensity;
        public Gray(double intensity) { Intensity = intensity; }
        public int Dimension { get { return 1; } }
        public MCvScalar MCvScalar { get { return new MCvScalar(Intensity); } set { Intensity = value.V0; } }
    }

    public partial struct Hsv : IColor
    {
        public double Hue, Satuation, Value;
        public Hsv(double hue, double satuation, double value) { Hue = hue; Satuation = satuation; Value = value; }
        public int Dimension { get { return 3; } }
        public MCvScalar MCvScalar
        {
            get { return new MCvScalar(Hue, Satuation, Value); }
            set { Hue = value.V0; Satuation = value.V1; Value = value.V2; }
        }
    }

    public partial struct MCvTermCriteria
    {
        public int Type, MaxIter;
        public double Epsilon;
        public MCvTermCriteria(int maxIteration, double eps) { Type = 3; MaxIter = maxIteration; Epsilon = eps; }
        internal OpenCvSharp.TermCriteria CvData { get { return new OpenCvSharp.TermCriteria((OpenCvSharp.CriteriaTypes)Type, MaxIter, Epsilon); } }
    }

    public partial struct MCvPoint3D32f
    {
        public float X, Y, Z;
        public MCvPoint3D32f(float x, float y, float z) { X = x; Y = y; Z = z; }
    }

    public partial struct CircleF
    {
        public PointF Center;
        public float Radius;
        public CircleF(PointF center, float radius) { Center = center; Radius = radius; }
        public double Area { get { return Math.PI * Radius * Radius; } }
    }

    public partial struct LineSegment2D
    {
        public Point P1, P2;
        public LineSegment2D(Point p1, Point p2) { P1 = p1; P2 = p2; }
        public double Length { get { return Math.Sqrt(Math.Pow(P2.X - P1.X, 2) + Math.Pow(P2.Y - P1.Y, 2)); } }
    }

    public partial struct LineSegment2DF
    {
        public PointF P1, P2;
        public LineSegment2DF(PointF p1, PointF p2) { P1 = p1; P2 = p2; }
        public double Length { get { return Math.Sqrt(Math.Pow(P2.X - P1.X, 2) + Math.Pow(P2.Y - P1.Y, 2)); } }
    }

    public partial struct Cross2DF
    {
        public PointF Center;
        public SizeF Size;
        public Cross2DF(PointF center, float width, float height) { Center = center; Size = new SizeF(width, height); }
    }

    public partial struct MDMatch
    {
        public int QueryIdx, TrainIdx;
        public float Distance;
    }

    public partial struct MKeyPoint
    {
        public PointF Point;
        public float Size, Angle, Response;
        public int Octave, ClassId;
    }

    public partial struct RangeF
    {
        public float Min, Max;
        public RangeF(float min, float max) { Min = min; Max = max; }
    }

    public partial class Moments
    {
        /// <summary>
        /// This stub holds only the zeroth and first spatial moments. Emgu's Moments also holds the
        /// higher spatial, central and normalized ones.
        /// </summary>
        public double M00, M10, M01;
    }
}

namespace Emgu.CV.Structure
{
    /// <summary>
    /// A rotated rectangle; Center is a field so that its coordinates can be set in place.
    /// </summary>
    public partial struct RotatedRect
    {
        public PointF Center;
        public SizeF Size;
        public float Angle;
        public RotatedRect(PointF center, SizeF size, float angle) { Center = center; Size = size; Angle = angle; }
        public PointF[] GetVertices()
        {
            OpenCvSharp.Point2f[] p = new OpenCvSharp.RotatedRect(new OpenCvSharp.Point2f(Center.X, Center.Y), new OpenCvSharp.Size2f(Size.Width, Size.Height), Angle).Points();
            return Array.ConvertAll(p, v => new PointF(v.X, v.Y));
        }
    }
}
