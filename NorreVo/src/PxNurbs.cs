using System;
using System.Collections.Generic;
using System.Drawing;

namespace NorreVo
{
    /// <summary>
    /// Curve tools for PxFindContours: a uniform B-spline through the contour points used as control
    /// points, and two point reductions (by direction change and by distance).
    /// </summary>
    internal static class PxNurbs
    {
        /// <summary>
        /// Samples a uniform B-spline of order SplineOrder (degree SplineOrder - 1, so order 2 is the
        /// polyline itself) with the points as control points. NurbsRes is the number of samples per
        /// 100 pixels of contour length, as the Bezier resolution. A closed outline (first point equal
        /// to the last) gives a periodic spline, closed again on its first sample.
        /// </summary>
        internal static Point[] Bspline(Point[] Points, double Length, PxFindContours Set)
        {
            int _Order = Set.SplineOrder;
            bool _Closed = Points.Length > 2 && Points[0] == Points[Points.Length - 1];
            List<PointF> _Ctrl = new List<PointF>();
            int _N = _Closed ? Points.Length - 1 : Points.Length;
            for (int i = 0; i < _N; i++) _Ctrl.Add(Points[i]);
            if (_N < _Order) return Points;
            // A periodic spline repeats the first Order-1 control points after the last one.
            if (_Closed) for (int i = 0; i < _Order - 1; i++) _Ctrl.Add(_Ctrl[i]);
            int _Count = _Ctrl.Count;
            double[] _Knots = new double[_Count + _Order];
            for (int i = 0; i < _Knots.Length; i++)
            {
                if (_Closed) _Knots[i] = i;
                // A clamped knot vector makes an open spline start and end on its end points.
                else _Knots[i] = Math.Min(Math.Max(i - _Order + 1, 0), _Count - _Order + 1);
            }
            double _TStart = _Knots[_Order - 1];
            double _TEnd = _Knots[_Count];
            int _Samples = Math.Max((int)(Length * Set.NurbsRes / 100.0), 2);
            List<Point> _Out = new List<Point>();
            for (int s = 0; s <= _Samples; s++)
            {
                double _T = _TStart + (_TEnd - _TStart) * s / _Samples;
                PointF _P = _DeBoor(_Ctrl, _Knots, _Order, _T);
                Point _Pi = new Point((int)Math.Round(_P.X), (int)Math.Round(_P.Y));
                if (_Out.Count == 0 || _Out[_Out.Count - 1] != _Pi) _Out.Add(_Pi);
            }
            if (_Closed && _Out[_Out.Count - 1] != _Out[0]) _Out.Add(_Out[0]);
            return _Out.ToArray();
        }

        /// <summary>
        /// Evaluates the spline at T with de Boor's recursion.
        /// </summary>
        private static PointF _DeBoor(List<PointF> _Ctrl, double[] _Knots, int _Order, double _T)
        {
            int _K = _Order - 1;
            while (_K < _Ctrl.Count - 1 && _T >= _Knots[_K + 1]) _K++;
            PointF[] _D = new PointF[_Order];
            for (int j = 0; j < _Order; j++) _D[j] = _Ctrl[_K - _Order + 1 + j];
            for (int r = 1; r < _Order; r++)
            {
                for (int j = _Order - 1; j >= r; j--)
                {
                    int i = _K - _Order + 1 + j;
                    double _Den = _Knots[i + _Order - r] - _Knots[i];
                    double _A = _Den == 0 ? 0 : (_T - _Knots[i]) / _Den;
                    _D[j] = new PointF((float)((1 - _A) * _D[j - 1].X + _A * _D[j].X), (float)((1 - _A) * _D[j - 1].Y + _A * _D[j].Y));
                }
            }
            return _D[_Order - 1];
        }

        /// <summary>
        /// Drops every point where the outline turns by less than AngleLineReduction degrees, so
        /// straight runs keep only their end points. The first and last points always stay; 0 keeps
        /// all points.
        /// </summary>
        internal static Point[] ReducePointsAngle(Point[] Points, PxFindContours Set)
        {
            if (Set.AngleLineReduction <= 0.0 || Points.Length < 3) return Points;
            List<Point> _Out = new List<Point> { Points[0] };
            for (int i = 1; i < Points.Length - 1; i++)
            {
                Point _Prev = _Out[_Out.Count - 1];
                double _A1 = Math.Atan2(Points[i].Y - _Prev.Y, Points[i].X - _Prev.X);
                double _A2 = Math.Atan2(Points[i + 1].Y - Points[i].Y, Points[i + 1].X - Points[i].X);
                double _Turn = Math.Abs(_A2 - _A1) * 180.0 / Math.PI;
                if (_Turn > 180.0) _Turn = 360.0 - _Turn;
                if (_Turn >= Set.AngleLineReduction) _Out.Add(Points[i]);
            }
            _Out.Add(Points[Points.Length - 1]);
            return _Out.ToArray();
        }

        /// <summary>
        /// Drops every point nearer than MinLengthReduction pixels to the last point kept. The first
        /// and last points always stay; 0 keeps all points.
        /// </summary>
        internal static Point[] ReducePointsLength(Point[] Points, PxFindContours Set)
        {
            if (Set.MinLengthReduction <= 0.0 || Points.Length < 3) return Points;
            List<Point> _Out = new List<Point> { Points[0] };
            for (int i = 1; i < Points.Length - 1; i++)
            {
                Point _Prev = _Out[_Out.Count - 1];
                double _Len = Math.Sqrt((double)(Points[i].X - _Prev.X) * (Points[i].X - _Prev.X) + (double)(Points[i].Y - _Prev.Y) * (Points[i].Y - _Prev.Y));
                if (_Len >= Set.MinLengthReduction) _Out.Add(Points[i]);
            }
            _Out.Add(Points[Points.Length - 1]);
            return _Out.ToArray();
        }
    }
}
