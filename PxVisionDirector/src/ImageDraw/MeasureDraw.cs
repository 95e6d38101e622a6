using System;

using System.Drawing;

using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using NorreVo;

namespace ImageDraw
{
    /// <summary>
    /// Overlays of the measures and probes. Each Draw... draws the tool's region in red, the
    /// result in green when Open is set and the measure is ok, the handles when HandlesDraw is
    /// set, and the 1-based index last.
    /// </summary>
    public static class MeasureDraw
    {
        private static readonly Bgr _Region = new Bgr(0, 0, 255);
        private static readonly Bgr _Result = new Bgr(0, 255, 0);

        /// <summary>
        /// Closed outline through the points.
        /// </summary>
        private static void _DrawPoly(Image<Bgr, Byte> SaveImage, Point[] P, Bgr Color, int Thickness)
        {
            for (int i = 0; i < P.Length; i++)
                SaveImage.Draw(new LineSegment2D(P[i], P[(i + 1) % P.Length]), Color, Thickness);
        }

        private static void _DrawLine(Image<Bgr, Byte> SaveImage, PointF P1, PointF P2)
        {
            SaveImage.Draw(new LineSegment2D(Point.Round(P1), Point.Round(P2)), _Result, 2);
        }

        private static void _DrawIndex(Image<Bgr, Byte> SaveImage, int Index, double X, double Y)
        {
            SaveImage.Draw((Index + 1).ToString(), new Point((int)X - 5, (int)Y - 5), FontFace.HersheyDuplex, 1.8, new Bgr(0, 255, 0), 3, LineType.EightConnected);
        }

        /// <summary>
        /// Outline of the tools that are a PxSet rectangle, drawn before their result; _DrawSet
        /// adds the handles and the index over everything.
        /// </summary>
        private static void _DrawRegion(Image<Bgr, Byte> SaveImage, PxSet Val)
        {
            _DrawPoly(SaveImage, Val.GetRectangleCoordinates(), _Region, 2);
        }

        private static void _DrawSet(Image<Bgr, Byte> SaveImage, PxSet Val, int Index, bool HandlesDraw)
        {
            if (HandlesDraw) GenericDraw.DrawHandles(SaveImage, (PxCore.PxSetI)Val);
            _DrawIndex(SaveImage, Index, Val.StartX, Val.StartY);
        }

        public static void DrawCalliper(Image<Bgr, Byte> SaveImage, PxCalliperSet Val, int Index, bool Open, bool HandlesDraw)
        {
            _DrawRegion(SaveImage, Val);
            if (Open && Val.GetOk) _DrawLine(SaveImage, Val.BaseAcqPoint, Val.OpeningAcqPoint);
            _DrawSet(SaveImage, Val, Index, HandlesDraw);
        }

        public static void DrawCrossSection(Image<Bgr, Byte> SaveImage, PxCrossSectionSet Val, int Index, bool Open, bool HandlesDraw)
        {
            _DrawRegion(SaveImage, Val);
            if (Open && Val.GetOk) _DrawLine(SaveImage, Val.BaseIntersectionPoint, Val.OpeningIntersectionPoint);
            _DrawSet(SaveImage, Val, Index, HandlesDraw);
        }

        /// <summary>
        /// The narrowest and the widest gap are both drawn.
        /// </summary>
        public static void DrawGapCrossSection(Image<Bgr, Byte> SaveImage, PxGapCrossSectionSet Val, int Index, bool Open, bool HandlesDraw)
        {
            _DrawRegion(SaveImage, Val);
            if (Open && Val.GetOk)
            {
                _DrawLine(SaveImage, Val.MinBaseIntersectionPoint, Val.MinOpeningIntersectionPoint);
                _DrawLine(SaveImage, Val.MaxBaseIntersectionPoint, Val.MaxOpeningIntersectionPoint);
            }
            _DrawSet(SaveImage, Val, Index, HandlesDraw);
        }

        public static void DrawFitLine(Image<Bgr, Byte> SaveImage, PxFitLineSet Val, int Index, bool Open, bool HandlesDraw)
        {
            _DrawRegion(SaveImage, Val);
            if (Open && Val.GetOk)
                _DrawLine(SaveImage, new PointF((float)Val.FitLineStartX, (float)Val.FitLineStartY), new PointF((float)Val.FitLineEndX, (float)Val.FitLineEndY));
            _DrawSet(SaveImage, Val, Index, HandlesDraw);
        }

        /// <summary>
        /// The ring sector between InternalRadius and ExternalRadius from StartAngle to EndAngle
        /// (degrees, Y downwards as in GenericDraw.DrawHandles), and the fitted circle.
        /// </summary>
        public static void DrawFitCircle(Image<Bgr, Byte> SaveImage, PxFitCircleSet Val, int Index, bool Open, bool HandlesDraw)
        {
            double start = Math.Min(Val.StartAngle, Val.EndAngle), end = Math.Max(Val.StartAngle, Val.EndAngle);
            int n = Math.Max(1, (int)Math.Ceiling((end - start) / 5.0));
            Point[] Ring = new Point[2 * (n + 1)];
            for (int i = 0; i <= n; i++)
            {
                double a = (start + (end - start) * i / n) * Math.PI / 180.0;
                Ring[i] = new Point((int)Math.Round(Val.CenterX + Val.ExternalRadius * Math.Cos(a)), (int)Math.Round(Val.CenterY + Val.ExternalRadius * Math.Sin(a)));
                Ring[Ring.Length - 1 - i] = new Point((int)Math.Round(Val.CenterX + Val.InternalRadius * Math.Cos(a)), (int)Math.Round(Val.CenterY + Val.InternalRadius * Math.Sin(a)));
            }
            _DrawPoly(SaveImage, Ring, _Region, 2);
            if (Open && Val.GetOk)
                SaveImage.Draw(new CircleF(new PointF((float)Val.FitCenterX, (float)Val.FitCenterY), (float)Val.FitRadius), _Result, 2);
            if (HandlesDraw) GenericDraw.DrawHandles(SaveImage, Val);
            _DrawIndex(SaveImage, Index, Val.CenterX, Val.CenterY);
        }

        /// <summary>
        /// The search rectangle around CenterX/CenterY, the two lines found and a cross where they
        /// meet. The handles also refresh GenericDraw.DrgReferences.
        /// </summary>
        public static void DrawCrossLines(Image<Bgr, Byte> SaveImage, PxCrossLinesSet Val, int Index, bool Open, bool HandlesDraw)
        {
            SaveImage.Draw(new Rectangle((int)(Val.CenterX - Val.Width / 2.0), (int)(Val.CenterY - Val.Height / 2.0), (int)Val.Width, (int)Val.Height), _Region, 2);
            if (Open && Val.GetOk)
            {
                if (Val.EnableLine1) SaveImage.Draw(Val.Lines1, _Result, 2);
                if (Val.EnableLine2) SaveImage.Draw(Val.Lines2, _Result, 2);
                GenericDraw.DrawCross(ref SaveImage, (float)Val.CrossPointX, (float)Val.CrossPointY, 30, 30, _Result, 2);
            }
            if (HandlesDraw) GenericDraw.DrawHandles(SaveImage, Val, out GenericDraw.DrgReferences);
            _DrawIndex(SaveImage, Index, Val.CenterX - Val.Width / 2.0, Val.CenterY - Val.Height / 2.0);
        }

        public static void DrawProbeLine(Image<Bgr, Byte> SaveImage, PxProbeLineSet Val, int Index, bool Open, bool HandlesDraw)
        {
            _DrawRegion(SaveImage, Val);
            if (Open && Val.GetOk) GenericDraw.DrawCross(ref SaveImage, (float)Val.ProbeAcqPointX, (float)Val.ProbeAcqPointY, 30, 30, _Result, 2);
            _DrawSet(SaveImage, Val, Index, HandlesDraw);
        }

        /// <summary>
        /// The line through the two points the probe found.
        /// </summary>
        public static void DrawProbeAngle(Image<Bgr, Byte> SaveImage, PxProbeAngleSet Val, int Index, bool Open, bool HandlesDraw)
        {
            _DrawRegion(SaveImage, Val);
            if (Open && Val.GetOk)
                _DrawLine(SaveImage, new PointF((float)Val.ProbeAcqPointX1, (float)Val.ProbeAcqPointY1), new PointF((float)Val.ProbeAcqPointX2, (float)Val.ProbeAcqPointY2));
            _DrawSet(SaveImage, Val, Index, HandlesDraw);
        }

        /// <summary>
        /// The probe line with the ball at its start and the limit bar and number at its end
        /// (GenericDraw.DrawBall/DrawLimit read the probe at Index), and a cross on the point found.
        /// </summary>
        public static void DrawProbeSinglePoint(Image<Bgr, Byte> SaveImage, PxProbeSinglePointSet Val, int Index, bool Open, bool HandlesDraw)
        {
            SaveImage.Draw(new LineSegment2D(new Point((int)Val.StartX, (int)Val.StartY), new Point((int)Val.EndX, (int)Val.EndY)), _Region, 2);
            GenericDraw.DrawBall(SaveImage, Index, (int)Val.StartX, (int)Val.StartY, out int Xt, out int Yt);
            GenericDraw.DrawLimit(SaveImage, Index);
            if (Open && Val.GetOk) GenericDraw.DrawCross(ref SaveImage, (float)Val.ProbeAcqPointX, (float)Val.ProbeAcqPointY, 30, 30, new Bgr(0, 0, 255), 2);
            if (HandlesDraw) GenericDraw.DrawHandles(SaveImage, Val);
        }
    }
}
