/*
 * Models a gap cross-section: a strip whose one edge runs from (StartX, StartY) to (EndX, EndY)
 * and which extends Width pixels sideways, plus the latest measured results. The internal
 * MeasureMin and MeasureMax setters fold each value into running extremes, which
 * GetDeviationGapMin and GetDeviationGapMax report as spreads until ResetData restarts them along
 * with the acquisition counters. The geometry methods derive the strip's corners, middle line,
 * interpolation points and bounding box from the same start, end and Width values.
 */
using System;
using System.Drawing;
using Emgu.CV;
using PxVisionUtility;
using Emgu.CV.Util;
using static NorreVo.PxCore;

namespace NorreVo
{
    public class PxGapCrossSectionSet : PxSet, PxSetI
    {
        private bool _GetOk;
        /// <summary>
        /// Running extremes: GapMinMax and GapMinMin hold the largest and smallest MeasureMin seen,
        /// and GapMaxMax and GapMaxMin do the same for MeasureMax.
        /// </summary>
        private double GapMinMax, GapMinMin, GapMaxMax, GapMaxMin, _MeasureMin, _MeasureMax;
        private double _GapMinValue;

        public PxGapCrossSectionSet()
        {
            GetOk = false;
            Inside = true;
            GapMinValue = 0;
            Width = 300;
            StartX = 100; EndX = 300;
            StartY = EndY = 100;
            // ResetData sets each maximum to double.MinValue and each minimum to double.MaxValue,
            // so the first measurement becomes both extremes.
            ResetData();
        }

        public double GapMinValue
        {
            get { return _GapMinValue; }
            set { _GapMinValue = PxGeneral.LimitValue(value, 0.00, 100000.00); }
        }

        public int PixelPressureHigh { get; set; }
        public int PixelPressureLow  { get; set; }
        public bool Inside { get; set; }

        public double MeasureMin
        {
            get { return _MeasureMin; }
            internal set
            {
                _MeasureMin = value;
                // double.MaxValue is kept out of the extremes. After a reset, values 5 then 7 give
                // GapMinMin 5 and GapMinMax 7, so GetDeviationGapMin returns 2.
                if (value != double.MaxValue)
                {
                    if (value > GapMinMax) GapMinMax = value;
                    if (value < GapMinMin) GapMinMin = value;
                }
            }
        }
        public double MeasureMax
        {
            get { return _MeasureMax; }
            internal set
            {
                _MeasureMax = value;
                // Values equal to double.MinValue are not folded into GapMaxMax and GapMaxMin.
                if (value != double.MinValue)
                {
                    if (value > GapMaxMax) GapMaxMax = value;
                    if (value < GapMaxMin) GapMaxMin = value;
                }
            }
        }
        public bool GetOk
        {
            get { return _GetOk; }
            internal set
            {
                _GetOk = value;
                if (!value)
                {
                    // A false result marks every intersection point as (-1, -1) and writes the
                    // backing measure fields directly, bypassing the setters, so the extremes are
                    // left untouched.
                    MinBaseIntersectionPoint = new PointF(-1, -1);
                    MinOpeningIntersectionPoint = new PointF(-1, -1);
                    MaxBaseIntersectionPoint = new PointF(-1, -1);
                    MaxOpeningIntersectionPoint = new PointF(-1, -1);
                    _MeasureMin = _MeasureMax = double.MinValue;
                }
            }
        }
        public PointF MinBaseIntersectionPoint { get; set; }
        public PointF MinOpeningIntersectionPoint { get; set; }
        public PointF MaxBaseIntersectionPoint { get; set; }
        public PointF MaxOpeningIntersectionPoint { get; set; }
        public double GetDeviationGapMin() { return (Math.Abs(GapMinMax - GapMinMin)); }
        public double GetDeviationGapMax() { return (Math.Abs(GapMaxMax - GapMaxMin)); }

        public void ResetData()
        {
            TotalAcqErr = TotalAcqOk = 0;
            GapMaxMax = GapMinMax = double.MinValue;
            GapMaxMin = GapMinMin = double.MaxValue;
        }
        internal void GetInterpolationPoint(out Point[] From, out Point[] To)
        {
            double NX2, NY2, NX3, NY3;
            // The angle from GetAngleStartToEnd(true) is turned by 90 degrees and converted from
            // degrees to radians. The start and end are then moved Width pixels along it to give
            // the opposite edge.
            double Angle = GetAngleStartToEnd(true); Angle -= 90; Angle = (Angle * Math.PI) / 180;
            NX2 = StartX - Math.Cos(Angle) * Width; NY2 = StartY + Math.Sin(Angle) * Width; NX3 = EndX - Math.Cos(Angle) * Width; NY3 = EndY + Math.Sin(Angle) * Width;
            // From holds points interpolated along the start-end edge and To holds points along
            // the offset edge, both produced by the same helper.
            From = PxGeneral.GetInterpolationPoints(StartX, StartY, EndX, EndY, true);
            To = PxGeneral.GetInterpolationPoints(NX2, NY2, NX3, NY3, true);
        }

        public Point[] GetMiddleLinePoints()
        {
            double Angle, _angle;
            // Here the angle is used directly as radians, and adding PI/2 points sideways. If it
            // is 0 and Width is 300, xin is about 0 and yin is 150, so the start (100, 100) maps
            // to (100, -50).
            Angle = GetAngleStartToEnd(false); _angle = Math.PI / 2 + Angle;
            Point[] Points = new Point[2];
            double xin = Math.Cos(_angle) * (Width / 2), yin = Math.Sin(_angle) * (Width / 2);
            for (int t = 0; t < 2; t++)
                Points[t] = new Point();
            Points[0].X = (int)(StartX + xin); Points[0].Y = (int)(StartY - yin);
            Points[1].X = (int)(EndX + xin); Points[1].Y = (int)(EndY - yin);
            return Points;
        }
        public Point[] GetRectanglePoints()
        {
            double Angle, _angle;
            Angle = GetAngleStartToEnd(false); _angle = Math.PI / 2 + Angle;
            Point[] Points = new Point[4];
            double xin = Math.Cos(_angle) * Width, yin = Math.Sin(_angle) * Width;
            for (int t = 0; t < 4; t++)
                Points[t] = new Point();
            // Corners run start, offset start, offset end, end, so consecutive points trace the
            // outline instead of crossing it. The int casts truncate.
            Points[0].X = (int)StartX;
            Points[1].X = (int)(StartX + xin);
            Points[0].Y = (int)StartY;
            Points[1].Y = (int)(StartY - yin);
            Points[3].X = (int)EndX; Points[2].X = (int)(EndX + xin);
            Points[3].Y = (int)EndY; Points[2].Y = (int)(EndY - yin);
            return Points;
        }
        internal Rectangle GetBoundingBox()
        {
            // Gives the axis-aligned box enclosing the four corners, which may form a rotated
            // rectangle.
            Point[] Points = GetRectanglePoints();
            VectorOfPoint _points = new VectorOfPoint();
            _points.Push(Points);
            return CvInvoke.BoundingRectangle(_points);
        }
    }
}
