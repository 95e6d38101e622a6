using Emgu.CV.Structure;

namespace NorreVo
{
    /// <summary>
    /// Result of a marker search: centre, size and angle in full-frame pixels, and the four sides of
    /// the found outline. A Width of 0 means nothing was found; an Angle of double.MinValue means no
    /// angle was measured.
    /// </summary>
    public class PxRect
    {
        public double Cx;
        public double Cy;
        public double Width;
        public double Height;
        public double Angle;
        public LineSegment2D[] Lines = new LineSegment2D[4];
    }
}
