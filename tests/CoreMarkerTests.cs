using System;
using System.Drawing;
using System.Linq;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using NorreVo;
using Xunit;

namespace PxVision.Tests
{
    /// <summary>
    /// The marker detectors and contour tools of the core, on images drawn here, through a PxCore
    /// linked to a PxCamera as the program joins them.
    /// </summary>
    public class CoreMarkerTests
    {
        static Mat Canvas(byte Value)
        {
            Mat M = new Mat(480, 640, DepthType.Cv8U, 1);
            M.SetTo(new MCvScalar(Value));
            return M;
        }

        static void Poly(Mat M, Point[] P, int Value)
        {
            VectorOfPoint V = new VectorOfPoint();
            V.Push(P);
            CvInvoke.FillConvexPoly(M, V, new MCvScalar(Value));
        }

        /// <summary>Points of a polygon centred on C, radius R, from angle A (degrees, counter-clockwise on screen).</summary>
        static Point[] Turned(PointF C, double R, double A, int N, double Span = 360)
        {
            return Enumerable.Range(0, N).Select(i => (A + Span * i / (Span == 360 ? N : N - 1)) * Math.PI / 180)
                .Select(a => new Point((int)Math.Round(C.X + R * Math.Cos(a)), (int)Math.Round(C.Y - R * Math.Sin(a)))).ToArray();
        }

        static void Sector(Mat M, PointF C, double R, double From, double To, int Value)
        {
            Point[] Arc = Turned(C, R, From, 46, To - From);
            Poly(M, new[] { Point.Round(C) }.Concat(Arc).ToArray(), Value);
        }

        [Fact]
        public void SquareIsFoundTurnedInsideItsRegion()
        {
            PxCore Core = CoreTests.NewCore();
            Mat Frame = Canvas(255);
            // A 120 px black square turned 25 degrees, centred at (300, 220); its corners lie
            // 60*sqrt(2) from the centre.
            Poly(Frame, Turned(new PointF(300, 220), 60 * Math.Sqrt(2), 25 + 45, 4), 0);
            PxSquareDetection Sq = Core.MyPxSquareDetection;
            Sq.SquareWidth = 120;
            Sq.SquareHeight = 120;
            Sq.Tolerance = 10;
            Sq.CameraRegion = new Rectangle(100, 80, 400, 300);
            PxRect R = Sq.GetSquares(new Mat(Frame, Sq.CameraRegion));
            Assert.InRange(R.Cx, 299, 301);
            Assert.InRange(R.Cy, 219, 221);
            Assert.InRange(R.Width, 119, 122);
            Assert.InRange(R.Height, 119, 122);
            Assert.InRange(R.Angle, 24, 26);
            // The four sides run corner to corner, each about 120 px long.
            foreach (LineSegment2D L in R.Lines) Assert.InRange(Dist(L.P1, L.P2), 117, 123);

            // As an upright bounding box the turned square measures 120*(cos25+sin25) and has no angle.
            Sq.BoundingBox = 1;
            Sq.SquareWidth = Sq.SquareHeight = 160;
            R = Sq.GetSquares(new Mat(Frame, Sq.CameraRegion));
            Assert.InRange(R.Width, 157, 163);
            Assert.Equal(double.MinValue, R.Angle);
            Assert.InRange(R.Lines[0].P1.X, 219, 221);
        }

        [Fact]
        public void MarkerCircleGivesCentreDiameterAndNotchAngle()
        {
            PxCore Core = CoreTests.NewCore();
            Mat Frame = Canvas(255);
            // A black disc of diameter 121 with a white notch from 30 to 120 degrees.
            CvInvoke.Circle(Frame, new Point(200, 150), 60, new MCvScalar(0), -1);
            Sector(Frame, new PointF(200, 150), 64, 30, 120, 255);
            PxMarkerCircleDetection Mc = Core.MyPxMarkerCircleDetection;
            Mc.MarkerCircleDiameter = 120;
            PxRect R = Mc.GetMarkerCircle(Frame);
            Assert.InRange(R.Cx, 199, 201);
            Assert.InRange(R.Cy, 149, 151);
            Assert.InRange(R.Width, 118, 123);
            Assert.InRange(R.Angle, 28, 32);

            // Expected elsewhere in size, nothing is found.
            Mc.MarkerCircleDiameter = 300;
            Assert.Equal(0, Mc.GetMarkerCircle(Frame).Width);
        }

        [Fact]
        public void MarkerType1FindsQuadrantTargetAndItsAxes()
        {
            PxCore Core = CoreTests.NewCore();
            Mat Frame = Canvas(255);
            // A quadrant target of diameter 100: a black ring, black quadrants from 20 to 110 and
            // 200 to 290 degrees; the first black-to-white edge is at 110 degrees.
            CvInvoke.Circle(Frame, new Point(420, 260), 50, new MCvScalar(0), 2);
            Sector(Frame, new PointF(420, 260), 50, 20, 110, 0);
            Sector(Frame, new PointF(420, 260), 50, 200, 290, 0);
            PxMarkerType1Detection M1 = Core.MyPxMarkerType1Detection;
            M1.MarkerDiameter = 100;
            M1.PercentageDiameter = 60;
            PxRect R = M1.GetMarker(Frame);
            Assert.InRange(R.Cx, 418, 422);
            Assert.InRange(R.Cy, 258, 262);
            Assert.InRange(R.Width, 96, 104);
            Assert.InRange(R.Angle, 108, 112);
            // The bounding square is turned with the marker: its sides run along the 110 degree axis.
            double A = Math.Atan2(-(R.Lines[0].P2.Y - R.Lines[0].P1.Y), R.Lines[0].P2.X - R.Lines[0].P1.X) * 180 / Math.PI;
            Assert.InRange((A + 360) % 90, 18, 22);
        }

        [Fact]
        public void ContoursBsplineRoundsTheCorners()
        {
            PxCore Core = CoreTests.NewCore();
            Mat Frame = Canvas(0);
            Poly(Frame, new[] { new Point(100, 100), new Point(299, 100), new Point(299, 299), new Point(100, 299) }, 255);
            PxFindContours Fc = Core.MyPxFindContours;
            Fc.NurbsRes = 10;
            Fc.SplineOrder = 3;
            Fc.GetContours(Frame);
            PxPointsContours C = Assert.Single(Fc.Contours);
            // 10 samples per 100 px of a 796 px outline; closed on its first point.
            Assert.InRange(C.Points.Count, 75, 82);
            Assert.Equal(C.Points[0].X, C.Points.Last().X);
            Assert.Equal(C.Points[0].Y, C.Points.Last().Y);
            // A quadratic spline passes the side midpoints and cuts each corner to 1/8 of the sides.
            Assert.All(C.Points, p => Assert.InRange(p.X, 100, 299));
            Assert.Contains(C.Points, p => Math.Abs(p.X - 199.5) < 6 && Math.Abs(p.Y - 100) < 1);
            double Near = C.Points.Min(p => Math.Sqrt((p.X - 100) * (p.X - 100) + (p.Y - 100) * (p.Y - 100)));
            Assert.InRange(Near, 33, 38);
        }

        [Fact]
        public void ContoursReducePointsByAngleAndLength()
        {
            PxCore Core = CoreTests.NewCore();
            Mat Frame = Canvas(0);
            Poly(Frame, new[] { new Point(100, 100), new Point(299, 100), new Point(299, 299), new Point(100, 299) }, 255);
            PxFindContours Fc = Core.MyPxFindContours;
            Fc.ChainApproxMethod = (int)ChainApproxMethod.ChainApproxNone;
            // Every outline pixel is a point; on straight sides only the corners turn, by 90 degrees.
            Fc.AngleLineReduction = 10;
            Fc.GetContours(Frame);
            PxPointsContours C = Assert.Single(Fc.Contours);
            Assert.Equal(new[] { 100.0, 100, 100, 299, 299, 299, 299, 100, 100, 100 }, C.Points.SelectMany(p => new[] { p.X, p.Y }).ToArray());

            // Points nearer than 20 px to the last kept one go: about 796 / 20 remain.
            Fc.AngleLineReduction = 0;
            Fc.MinLengthReduction = 20;
            Fc.GetContours(Frame);
            C = Assert.Single(Fc.Contours);
            Assert.InRange(C.Points.Count, 36, 42);
            for (int i = 1; i < C.Points.Count - 1; i++)
                Assert.True(Dist(C.Points[i - 1], C.Points[i]) >= 20);

            // In a region only an outline as long as the region's border is taken for it: a comb
            // outline far longer than that is kept.
            Mat Comb = Canvas(0);
            Poly(Comb, new[] { new Point(120, 120), new Point(369, 120), new Point(369, 139), new Point(120, 139) }, 255);
            for (int x = 130; x < 370; x += 25)
                Poly(Comb, new[] { new Point(x, 140), new Point(x + 7, 140), new Point(x + 7, 379), new Point(x, 379) }, 255);
            Fc.CameraRegion = new Rectangle(100, 100, 300, 300);
            Fc.GetContours(new Mat(Comb, Fc.CameraRegion));
            Assert.Single(Fc.Contours);
        }

        static double Dist(Point A, Point B) => Math.Sqrt((A.X - B.X) * (A.X - B.X) + (A.Y - B.Y) * (A.Y - B.Y));
        static double Dist(PxPoint A, PxPoint B) => Math.Sqrt((A.X - B.X) * (A.X - B.X) + (A.Y - B.Y) * (A.Y - B.Y));
    }
}
