/*
 * Provides 2D geometry helpers for image work: line equations, intersections of lines and circles,
 * distances, angles, point rotation and polygon area, plus merging of nearby, similarly angled
 * line segments. Most line helpers go through GetCoefABC, which turns a LineSegment2D into
 * coefficients satisfying A*x + B*y + C = 0 with either B = -1 (y = A*x + C, flatter lines) or A =
 * -1 (x = B*y + C, steeper lines), and several callers branch on which coefficient is -1.
 * MinimizeLines drives the merging path: it compares pairs of PxGenericLines, asks _CalcDist for a
 * gap and a spanning segment, and replaces matched pairs with one new line. Angles are in degrees
 * unless a Drg flag says otherwise.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using NorreVo;

namespace PxVisionUtility
{
    public static class PxGeometry
    {
        /// <summary>
        /// Merges pairs of lines that run at similar angles and lie close together, changing
        /// ListLines in place and returning the same list. Each merge removes two entries and adds
        /// at most one, so the count falls with every merge and the restarting scan ends.
        /// </summary>
        internal static List<PxGenericLines> MinimizeLines(List<PxGenericLines> ListLines, double DistLines, double AngleTolerance, double Parallelism,
            double LinesMinAngle, double LinesMaxAngle, double MaxLen)
        {
            Point _P1;
            Point _P2;
            for (int i = 0; i < ListLines.Count; i++)
            {
                bool Repeat = false;
                for (int j = 0; j < ListLines.Count; j++)
                {
                    if (i == j) continue;
                    double _angle1 = ListLines[i].Angle;
                    double _angle2 = ListLines[j].Angle;
                    // Angles above 90 are folded as 180 - angle before comparing, e.g. 170 becomes
                    // 10 and 100 becomes 80.
                    if (_angle1 > 90) _angle1 = 180 - _angle1;
                    if (_angle2 > 90) _angle2 = 180 - _angle2;
                    if (Math.Abs(_angle1 - _angle2) <= AngleTolerance)
                    {
                        // Besides the gap, _P1/_P2 receive the endpoints of the segment spanning
                        // both lines; a double.MaxValue result (failed parallelism) passes the
                        // DistLines test only if DistLines is itself MaxValue.
                        double dist = _CalcDist(ListLines[i], ListLines[j], out _P1, out _P2, Parallelism);

                        if (dist <= DistLines)
                        {
                            // Both lines are tagged -1 and dropped by one RemoveAll, which also
                            // drops any other entry already holding Index -1. Positions i and j
                            // are stale after this, which is why the scan restarts below.
                            ListLines[i].Index = -1;
                            ListLines[j].Index = -1;
                            ListLines.RemoveAll(t => t.Index == -1);
                            Repeat = true;
                            PxGenericLines gl = new PxGenericLines();
                            // AddLine decides from the angle limits, MaxLen and i whether the
                            // merged line is kept; when it returns false the two originals are
                            // still gone.
                            bool Add = gl.AddLine(new LineSegment2D(_P1, _P2), LinesMinAngle, LinesMaxAngle, MaxLen, i);
                            if (Add)
                            {
                                ListLines.Add(gl);
                            }
                        }
                        if(Repeat)
                        {
                            // With i at -1, the outer loop's i++ restarts at 0, so every pair is
                            // compared again against the changed list.
                            i = -1;
                            break;
                        }
                    }
                }
            }
            return ListLines;
        }
        /// <summary>
        /// Smallest of the four endpoint-to-endpoint distances between the lines; used as the gap
        /// when the lines do not overlap.
        /// </summary>
        static double _GetMinDistanceFromPoints(PxGenericLines _Line1, PxGenericLines _Line2)
        {
            double _Min = double.MaxValue;
            double _Res;
            _Res = GetLineLength(_Line1.P1, _Line2.P1);
            if (_Res < _Min) _Min = _Res;
            _Res = GetLineLength(_Line1.P1, _Line2.P2);
            if (_Res < _Min) _Min = _Res;
            _Res = GetLineLength(_Line1.P2, _Line2.P1);
            if (_Res < _Min) _Min = _Res;
            _Res = GetLineLength(_Line1.P2, _Line2.P2);
            if (_Res < _Min) _Min = _Res;
            return _Min;
        }
        /// <summary>
        /// The out points receive the pair farthest apart among the four cross pairs and each
        /// line's own two ends, i.e. the segment covering both lines. The returned value is
        /// independent of that: a negative _Pdist1.X selects the smallest endpoint gap, otherwise
        /// the distance from _Pdist1 to _Pdist2 is returned.
        /// </summary>
        static double _GetMaxDistanceFromPoints(PxGenericLines _Line1, PxGenericLines _Line2, Point _Pdist1, Point _Pdist2, out Point _P1, out Point _P2)
        {
            double _Min;
            if (_Pdist1.X < 0) _Min = _GetMinDistanceFromPoints(_Line1, _Line2);
            else _Min = GetLineLength(_Pdist1, _Pdist2);
            double _Max = double.MinValue;
            double _Res;
            // The first comparison always replaces these because _Max starts at double.MinValue.
            _P2 = _P1 = new Point();
            _Res = GetLineLength(_Line1.P1, _Line2.P1);
            if (_Res > _Max)
            {
                _Max = _Res;
                _P1 = _Line1.P1;
                _P2 = _Line2.P1;
            }
            _Res = GetLineLength(_Line1.P1, _Line2.P2);
            if (_Res > _Max)
            {
                _Max = _Res;
                _P1 = _Line1.P1;
                _P2 = _Line2.P2;
            }
            _Res = GetLineLength(_Line1.P2, _Line2.P1);
            if (_Res > _Max)
            {
                _Max = _Res;
                _P1 = _Line1.P2;
                _P2 = _Line2.P1;
            }
            _Res = GetLineLength(_Line1.P2, _Line2.P2);
            if (_Res > _Max)
            {
                _Max = _Res;
                _P1 = _Line1.P2;
                _P2 = _Line2.P2;
            }
            // Checking each line's own length covers one line lying inside the other, e.g. a
            // 10-pixel line in the middle of a 100-pixel line yields the long line's endpoints.
            _Res = GetLineLength(_Line1.P1, _Line1.P2);
            if (_Res > _Max)
            {
                _Max = _Res;
                _P1 = _Line1.P1;
                _P2 = _Line1.P2;
            }
            _Res = GetLineLength(_Line2.P1, _Line2.P2);
            if (_Res > _Max)
            {
                _P1 = _Line2.P1;
                _P2 = _Line2.P2;
            }
            return _Min;
        }
        /// <summary>
        /// Drops perpendiculars from both ends of Line1 onto the infinite line through Line2. If
        /// the two perpendicular lengths differ by more than _Parallelism it returns
        /// double.MaxValue; if both feet fall beyond the same end of Line2 it returns the nearest
        /// endpoint gap; otherwise the perpendicular length at Line1.P1. Except for the MaxValue
        /// case, the spanning segment comes from _GetMaxDistanceFromPoints.
        /// </summary>
        static double _CalcDist(PxGenericLines _Line1, PxGenericLines _Line2, out Point _PNewLine1, out Point _PNewLine2, double _Parallelism)
        {
            double _Angle90;
            // Either branch gives a direction at right angles to Line1, e.g. 30 becomes 120 and
            // 120 becomes 30.
            if (_Line1.Angle > 90) _Angle90 = _Line1.Angle - 90;
            else _Angle90 = _Line1.Angle + 90;
            Point Np1 = new Point();
            Point Np2 = new Point();
            _Angle90 = _Angle90 * (Math.PI / 180);
            // A second point 100 pixels along the perpendicular, rounded to whole pixels, with Y
            // subtracted below. Example: angle 0 gives 90, so ReducedX 0 and ReducedY 100; angle
            // 120 gives 30, so ReducedX 87 and ReducedY 50.
            int _ReducedX = Convert.ToInt32(100 * Math.Cos(_Angle90));
            int _ReducedY = Convert.ToInt32(100 * Math.Sin(_Angle90));
            Np1.X = _Line1.P1.X + _ReducedX;
            Np1.Y = _Line1.P1.Y - _ReducedY;
            Np2.X = _Line1.P2.X + _ReducedX;
            Np2.Y = _Line1.P2.Y - _ReducedY;
            // X1/Y1 and X2/Y2 are the feet of the perpendiculars through P1 and P2 on the infinite
            // line through Line2.
            bool R1 = Get2LineIntersection(_Line2.P1, _Line2.P2, Np1, _Line1.P1, out double X1, out double Y1);
            bool R2 = Get2LineIntersection(_Line2.P1, _Line2.P2, Np2, _Line1.P2, out double X2, out double Y2);

            // When either intersection reports failure (an infinite coordinate), no projection is
            // available and the nearest endpoint gap is used.
            if (!R1 || !R2) return _GetMaxDistanceFromPoints(_Line1, _Line2, new Point(-1, -1), new Point(-1, -1), out _PNewLine1, out _PNewLine2);
            Point p1I = new Point(Convert.ToInt32(X1), Convert.ToInt32(Y1));
            Point p2I = new Point(Convert.ToInt32(X2), Convert.ToInt32(Y2));

            double _D1 = GetLineLength(_Line1.P1, p1I);
            double _D2 = GetLineLength(_Line1.P2, p2I);
            // Unequal perpendicular lengths mean the lines diverge; e.g. 4 and 11 pixels differ by
            // 7, which exceeds a _Parallelism of 5.
            double _Diff = Math.Abs(_D1 - _D2);
            if (_Diff > _Parallelism)
            {
                // The out points are left at (0,0); the MaxValue result keeps MinimizeLines from
                // merging.
                _PNewLine1 = _PNewLine2 = new Point(0, 0);
                return double.MaxValue;
            }

            int _DeleteP = 0;
            int _maxX;
            int _minX;
            int _maxY;
            int _minY;
            int _PmaxX;
            int _PminX;
            int _PmaxY;
            int _PminY;
            // The variables named _minX/_maxX hold the feet's Y range and _minY/_maxY their X
            // range; the _P variables below hold Line2's ranges under the same naming.
            if (Y1 < Y2)
            {
                _minX = Convert.ToInt32(Y1);
                _maxX = Convert.ToInt32(Y2);
            }
            else
            {
                _minX = Convert.ToInt32(Y2);
                _maxX = Convert.ToInt32(Y1);
            }
            if (X1 < X2)
            {
                _minY = Convert.ToInt32(X1);
                _maxY = Convert.ToInt32(X2);
            }
            else
            {
                _minY = Convert.ToInt32(X2);
                _maxY = Convert.ToInt32(X1);
            }
            if (_Line2.P1.X < _Line2.P2.X)
            {
                _PminY = _Line2.P1.X;
                _PmaxY = _Line2.P2.X;
            }
            else
            {
                _PmaxY = _Line2.P1.X;
                _PminY = _Line2.P2.X;
            }
            if (_Line2.P1.Y < _Line2.P2.Y)
            {
                _PminX = _Line2.P1.Y;
                _PmaxX = _Line2.P2.Y;
            }
            else
            {
                _PmaxX = _Line2.P1.Y;
                _PminX = _Line2.P2.Y;
            }
            // For Line1 angles strictly between 45 and 135 the Y ranges are compared, otherwise
            // the X ranges. _DeleteP becomes 1 when both feet lie past the same end of Line2, e.g.
            // feet Y 10..20 against Line2 Y 30..60.
            if (_Line1.Angle > 45 && _Line1.Angle < 135)
            {
                if (_minX < _PminX && _maxX < _PminX) _DeleteP = 1;
                if (_minX > _PmaxX && _maxX > _PmaxX) _DeleteP = 1;
            }
            else
            {
                if (_minY < _PminY && _maxY < _PminY) _DeleteP = 1;
                if (_minY > _PmaxY && _maxY > _PmaxY) _DeleteP = 1;
            }

            // No overlap uses the nearest endpoint gap; overlap uses the distance from Line1.P1 to
            // its foot on Line2.
            if (_DeleteP == 1) return _GetMaxDistanceFromPoints(_Line1, _Line2, new Point(-1, -1), new Point(-1, -1), out _PNewLine1, out _PNewLine2);
            else return _GetMaxDistanceFromPoints(_Line1, _Line2, _Line1.P1, p1I, out _PNewLine1, out _PNewLine2);
        }
        /// <summary>
        /// Finds the circle through three points as the crossing of the perpendicular bisectors of
        /// P1P2 and P2P3, each written as y = slope*x + offset through its chord's midpoint.
        /// Outputs stay double.MinValue and false is returned when all three Y values are equal.
        /// </summary>
        public static bool GetCircleFrom3Points(PointF P1, PointF P2, PointF P3, out double CenterX, out double CenterY, out double Radius)
        {
            Radius = CenterY = CenterX = double.MinValue;
            double _X1 = P1.X;
            double _X2 = P2.X;
            double _X3 = P3.X;
            double _Y1 = P1.Y;
            double _Y2 = P2.Y;
            double _Y3 = P3.Y;
            double _Xster1 = (_X1 + _X2) / 2;
            double _Yster1 = (_Y1 + _Y2) / 2;
            double _Xster2 = (_X2 + _X3) / 2;
            double _Yster2 = (_Y2 + _Y3) / 2;
            // A horizontal chord P1P2 has a vertical bisector, so CenterX is its midpoint X and
            // CenterY comes from the other bisector. Example: (0,0), (2,0), (0,2) gives CenterX 1,
            // slope 1, midpoint (1,1), CenterY 1 and Radius about 1.414.
            if (_Y1 == _Y2)
            {
                if (_Y2 == _Y3) return false;
                else
                {
                    CenterX = _Xster1;
                    double _P1 = (_X3 - _X2) / (_Y2 - _Y3);
                    CenterY = _P1 * CenterX - _P1 * _Xster2 + _Yster2;
                }
            }
            else
                if (_Y2 == _Y3)
            {
                double _P1 = (_X2 - _X1) / (_Y1 - _Y2);
                CenterX = _Xster2;
                CenterY = _P1 * CenterX - _P1 * _Xster1 + _Yster1;
            }
            else
            {
                // _P1 and _P2 are the bisector slopes, -dx/dy of each chord; setting the two
                // bisector equations equal gives CenterX.
                double _P1 = (_X2 - _X1) / (_Y1 - _Y2);
                double _P2 = (_X3 - _X2) / (_Y2 - _Y3);
                CenterX = ((_P1 * _Xster1) - (_P2 * _Xster2) - _Yster1 + _Yster2) / (_P1 - _P2);
                CenterY = _P1 * (CenterX - _Xster1) + _Yster1;
            }
            // Radius is the distance from the center to P1.
            double _T1 = (CenterX - _X1);
            _T1 *= _T1;
            double _T2 = (CenterY - _Y1);
            _T2 *= _T2;
            Radius = Math.Sqrt(_T1 + _T2);
            return true;
        }
        /// <summary>
        /// Solves A*x + B*y + C = 0 for x at Ypoint; for the A = -1 form this is x = B*Ypoint + C,
        /// while a horizontal line (A = 0) divides by zero and yields infinity or NaN.
        /// </summary>
        public static double GetXpointOfLine(LineSegment2D Line, double Ypoint)
        {
            double _A, _B, _C;
            GetCoefABC(Line, out _A, out _B, out _C);
            double _X = ((-1 * _B * Ypoint) - _C) / _A;
            return _X;
        }
        /// <summary>
        /// AlphaDrg is measured from +X toward +Y; e.g. 90 gives (CenterX, CenterY + Radius) up to
        /// floating rounding.
        /// </summary>
        public static void GetPointOfCircleWithAlpha(
            double CenterX, double CenterY, double Radius, double AlphaDrg, out double PointX, out double PointY)
        {
            double _Alpha = AlphaDrg * Math.PI / 180;
            PointX = CenterX + Math.Cos(_Alpha) * Radius;
            PointY = CenterY + Math.Sin(_Alpha) * Radius;
        }
        /// <summary>
        /// Keeps A and B and shifts C so the line moves Distance perpendicular to itself; for y =
        /// A*x + C, parallels are |ΔC|/sqrt(1 + A²) apart, hence the factor. Example: slope 1 and
        /// Distance 10 add about 14.14 to C; a negative Distance shifts the other way.
        /// </summary>
        public static void GetParallelLineForDistance(LineSegment2D Line, double Distance,
            out double CoefA, out double CoefB, out double CoefC)
        {
            double _CoefA;
            double _CoefB;
            double _CoefC;
            GetCoefABC(Line, out _CoefA, out _CoefB, out _CoefC);
            CoefA = _CoefA;
            CoefB = _CoefB;
            double _LenDist;
            if (_CoefB == -1) _LenDist = Distance * Math.Sqrt(1 + _CoefA * _CoefA);
            else _LenDist = Distance * Math.Sqrt(1 + _CoefB * _CoefB);
            CoefC = _CoefC + _LenDist;

        }
        public static void GetLineFromPointWithAlpha(Point P1, double AlphaDrg,
           out double CoefA, out double CoefB, out double CoefC)
        {
            double _X = P1.X;
            double _Y = P1.Y;
            GetLineFromPointWithAlpha(_X, _Y, AlphaDrg, out CoefA, out CoefB, out CoefC);
        }
        /// <summary>
        /// Between 45 and 135 inclusive it uses x = B*y + C with B the tangent of the angle
        /// measured from the Y axis, which stays finite at 90; e.g. 60 becomes 30, B is about 0.577
        /// and C = X - 0.577*Y. Other angles use y = A*x + C with A = tan(AlphaDrg).
        /// </summary>
        public static void GetLineFromPointWithAlpha(double X, double Y, double AlphaDrg,
            out double CoefA, out double CoefB, out double CoefC)
        {
            if (AlphaDrg >= 45 && AlphaDrg <= 135)
            {
                if (AlphaDrg > 90) AlphaDrg = 270 - AlphaDrg;
                else AlphaDrg = 90 - AlphaDrg;
                CoefA = -1;
                CoefB = Math.Tan(AlphaDrg * Math.PI / 180);
                CoefC = X - (CoefB * Y);
            }
            else
            {
                CoefA = Math.Tan(AlphaDrg * Math.PI / 180);
                CoefB = -1;
                CoefC = Y - (CoefA * X);
            }

        }
        /// <summary>
        /// Solves for y at Xpoint; a vertical line (B = 0) divides by zero and yields infinity or
        /// NaN.
        /// </summary>
        public static double GetYpointOfLine(LineSegment2D Line, double Xpoint)
        {
            double _A, _B, _C;
            GetCoefABC(Line, out _A, out _B, out _C);
            double _y = ((-1 * _A * Xpoint) - _C) / _B;
            return _y;
        }
        /// <summary>
        /// Rotates each point about (Cx, Cy), in radians unless Drg is true, into a new array and
        /// rounds with Convert.ToInt32. Example: (10,0) about (0,0) by 90 degrees gives (0,10), so
        /// with Y growing downward a positive angle turns clockwise on screen.
        /// </summary>
        public static Point[] PointsRotation(Point[] Points, double Angle, double Cx, double Cy, bool Drg)
        {
            Point[] NewPoints = new Point[Points.Length];
            if (Drg) Angle = Angle * Math.PI / 180;

            for (int i = 0; i < Points.Length; i++)
            {
                double Tx = Cx + ((Points[i].X - Cx) * Math.Cos(Angle)) - ((Points[i].Y - Cy) * Math.Sin(Angle));
                double Ty = Cy + ((Points[i].Y - Cy) * Math.Cos(Angle)) + ((Points[i].X - Cx) * Math.Sin(Angle));

                NewPoints[i] = new Point(Convert.ToInt32(Tx), Convert.ToInt32(Ty));
            }
            return NewPoints;
        }
        /// <summary>
        /// Point-to-line distance from the A*x + B*y + C = 0 coefficients; e.g. line y = 0.5x and
        /// point (0,5) give 5/sqrt(1.25), about 4.47.
        /// </summary>
        public static double GetPointDistanceFromLine(LineSegment2D Line, Point P1)
        {
            double A, B, C;
            GetCoefABC(Line, out A, out B, out C);
            double D = (Math.Abs(A * P1.X + B * P1.Y + C)) / (Math.Sqrt(A * A + B * B));
            return D;
        }
        /// <summary>
        /// Subtracting the circle equations gives the radical line LineA*x + LineB*y + LineC = 0;
        /// substituting it into the first circle gives a quadratic. A negative discriminant _D
        /// returns false, and the square roots then put NaN into the outputs.
        /// </summary>
        public static bool GetIntersectionFrom2Circles(double CenterX, double CenterY, double Radius, double CenterX1, double CenterY1, double Radius1,
            out double Px, out double Py, out double Px1, out double Py1)
        {
            double LineA = 2 * CenterX1 - 2 * CenterX;
            double LineB = 2 * CenterY1 - 2 * CenterY;
            double LineC = (CenterX * CenterX - CenterX1 * CenterX1) + (CenterY * CenterY - CenterY1 * CenterY1) - (Radius * Radius) + (Radius1 * Radius1);
            double _D;
            Px1 = Py1 = Px = Py = double.MinValue;
            // When LineB is 0 the radical line is vertical, x = -LineC / LineA, and Y is found
            // from the first circle on either side of CenterY.
            if (LineB != 0)
            {
                // Halved-form coefficients of _A*x² + 2*_B*x + _C = 0, so the roots are (-_B ±
                // sqrt(_B² - _A*_C))/_A.
                double _A = 1 + ((LineA * LineA) / (LineB * LineB));
                double _B = ((LineA * LineC) / (LineB * LineB)) - CenterX +
                            ((LineA / LineB) * CenterY);
                double _C = (CenterX * CenterX) + (LineC * LineC / (LineB * LineB)) + (CenterY * CenterY) + 2 * LineC / LineB * CenterY - Radius * Radius;
                Px = (-_B + Math.Sqrt(_B * _B - _A * _C)) / _A;
                Px1 = (-_B - Math.Sqrt(_B * _B - _A * _C)) / _A;
                Py = -LineA / LineB * Px - (LineC / LineB);
                Py1 = -LineA / LineB * Px1 - (LineC / LineB);
                _D = (_B * _B - _A * _C);
            }
            else
            {
                _D = Radius * Radius - CenterX * CenterX - (LineC * LineC / (LineA * LineA)) - (2 * LineC / LineA) * CenterX;
                Px = Px1 = -LineC / LineA;
                Py = CenterY + Math.Sqrt(_D);
                Py1 = CenterY - Math.Sqrt(_D);
            }
            if (_D < 0) return false;
            else return true;
        }

        /// <summary>
        /// Substitutes the line into the circle in whichever form GetCoefABC chose: for y = A*x + C
        /// it solves for x, otherwise it solves x = B*y + C for y. A tangent line gives two equal
        /// roots; a negative discriminant returns false with NaN outputs.
        /// </summary>
        public static bool GetIntersectionFromLineAndCircle(LineSegment2D Line, double CenterX, double CenterY, double Radius,
            out double Px, out double Py, out double Px1, out double Py1)
        {
            double CoefA, CoefB, CoefC;
            GetCoefABC(Line, out CoefA, out CoefB, out CoefC);
            double _A;
            double _B;
            double _C;
            if (CoefB == -1)
            {
                _A = 1 + (CoefA * CoefA);
                _B = (CoefA * CoefC) - CenterX - (CoefA * CenterY);
                _C = (CenterX * CenterX) + (CoefC * CoefC) + (CenterY * CenterY) - 2 * CoefC * CenterY - (Radius * Radius);
                Px = (-_B + Math.Sqrt((_B * _B) - (_A * _C))) / _A;
                Px1 = (-_B - Math.Sqrt((_B * _B) - (_A * _C))) / _A;
                Py = CoefA * Px + CoefC;
                Py1 = CoefA * Px1 + CoefC;
            }
            else
            {
                _A = 1 + (CoefB * CoefB);
                _B = (CoefB * CoefC) - CenterY - (CoefB * CenterX);
                _C = (CenterX * CenterX) + (CoefC * CoefC) + (CenterY * CenterY) - 2 * CoefC * CenterX - (Radius * Radius);
                Py = (-_B + Math.Sqrt((_B * _B) - (_A * _C))) / _A;
                Py1 = (-_B - Math.Sqrt((_B * _B) - (_A * _C))) / _A;
                Px = CoefB * Py + CoefC;
                Px1 = CoefB * Py1 + CoefC;
            }
            double _D = (_B * _B - _A * _C);
            if (_D < 0) return false;
            else return true;
        }
        /// <summary>
        /// The intersection is of the infinite lines through the points, not limited to the segment
        /// ends.
        /// </summary>
        public static bool Get2LineIntersection(Point Line1P1, Point Line1P2,
                                                                Point Line2P1, Point Line2P2, out double Px, out double Py)
        {
            LineSegment2D Line1 = new LineSegment2D(Line1P1, Line1P2);
            LineSegment2D Line2 = new LineSegment2D(Line2P1, Line2P2);
            if (Get2LineIntersection(Line1, Line2, out Px, out Py)) return true;
            return false;
        }
        /// <summary>
        /// When the first line is y = A*x + C it is substituted into the second to solve x first,
        /// otherwise y is solved first from x = B*y + C. Example: (1,-1,0) and (-1,-1,4) give Px 2,
        /// Py 2. Distinct parallel lines make the denominator zero, which on doubles yields
        /// infinity rather than an exception, so the IsInfinity check reports them.
        /// </summary>
        public static bool Get2LineIntersection(double CoefA, double CoefB, double CoefC,
                                                                double CoefA1, double CoefB1, double CoefC1, out double Px, out double Py)
        {
            Px = Py = double.MinValue;
            try
            {
                if (CoefB == -1)
                {
                    double _CCCB1 = (-1) * CoefB1 * CoefC - CoefC1;
                    double _CAAB1 = CoefA1 + CoefA * CoefB1;
                    Px = _CCCB1 / _CAAB1;
                    Py = CoefA * Px + CoefC;
                }
                else
                {
                    double _CCBB1 = (-1) * CoefA1 * CoefC - CoefC1;
                    double _CBB1 = CoefB1 + CoefA1 * CoefB;
                    Py = _CCBB1 / _CBB1;
                    Px = CoefB * Py + CoefC;
                }
            }
            catch
            {
                return false;
            }
            if (Double.IsInfinity(Px) || Double.IsInfinity(Py)) return false;
            return true;
        }
        public static bool Get2LineIntersection(LineSegment2D Line1, LineSegment2D Line2, out double Px, out double Py)
        {
            double _CoefA1;
            double _CoefB1;
            double _CoefC1;
            double _CoefA2;
            double _CoefB2;
            double _CoefC2;
            GetCoefABC(Line1, out _CoefA1, out _CoefB1, out _CoefC1);
            GetCoefABC(Line2, out _CoefA2, out _CoefB2, out _CoefC2);
            if (Get2LineIntersection(_CoefA1, _CoefB1, _CoefC1, _CoefA2, _CoefB2, _CoefC2, out Px, out Py)) return true;
            return false;


        }
        /// <summary>
        /// Chooses the form by the larger coordinate difference so the slope magnitude never
        /// exceeds 1: flatter lines become y = A*x + C, steeper and exact 45-degree lines x = B*y +
        /// C. Example: (0,0)-(10,5) gives A 0.5, B -1, C 0. Equal endpoints make both differences
        /// zero and B becomes NaN.
        /// </summary>
        public static void GetCoefABC(LineSegment2D Line, out double CoefA, out double CoefB, out double CoefC)
        {
            double x1 = Line.P1.X - Line.P2.X;
            double y1 = Line.P1.Y - Line.P2.Y;
            // y = aX + c
            if (Math.Abs(x1) > Math.Abs(y1))
            {
                CoefA = y1 / x1;
                CoefB = -1;
                CoefC = Line.P1.Y - CoefA * Line.P1.X;
            }
            else// x = bY +c
            {
                CoefA = -1;
                CoefB = x1 / y1;
                CoefC = Line.P1.X - CoefB * Line.P1.Y;
            }
        }
        /// <summary>
        /// Angles above 180 (or π) become negative, so the result lies in (-180, 180]; e.g. 270
        /// becomes -90.
        /// </summary>
        public static double GetAngle0to180(double X, double Y, double X1, double Y1, bool Drg)
        {
            double Angle = GetAngle0to360(X, Y, X1, Y1, Drg);
            if (Drg)
            {
                if (Angle > 180) Angle -= 360;
            }
            else
            {
                if (Angle > Math.PI) Angle -= 2 * Math.PI;
            }
            return Angle;
        }
        /// <summary>
        /// Keeps the coefficients of Line and recomputes C so the line passes through Point; e.g. y
        /// = 0.5x through (4,10) gives C = 8.
        /// </summary>
        public static void GetParallelLineForPoint(LineSegment2D Line, Point Point,
            out double CoefA, out double CoefB, out double CoefC)
        {
            double _X = Point.X;
            double _Y = Point.Y;
            double _CoefA;
            double _CoefB;
            double _CoefC;
            GetCoefABC(Line, out _CoefA, out _CoefB, out _CoefC);
            if (_CoefB == -1)
            {
                CoefA = _CoefA;
                CoefB = _CoefB;
                CoefC = _Y - _CoefA * _X;
            }
            else
            {
                CoefA = _CoefA;
                CoefB = _CoefB;
                CoefC = _X - _CoefB * _Y;
            }
        }
        /// <summary>
        /// Direction from (X, Y) to (X1, Y1) in [0, 360) degrees or [0, 2π) radians; subtracting
        /// the Atan2 of the reversed difference from π makes it turn counterclockwise on screen
        /// with Y growing downward: from (0,0), (10,0) gives 0, (0,-10) gives 90 and (0,10) gives
        /// 270.
        /// </summary>
        public static double GetAngle0to360(double X, double Y, double X1, double Y1, bool Drg = true)
        {
            double _Dx = X - X1;
            double _Dy = Y - Y1;
            double _rad = Math.Atan2(_Dy, _Dx);
            _rad = Math.PI - _rad;
            if (_rad < 0) _rad = (2 * Math.PI) + _rad;
            if (Drg) _rad = _rad * 180 / Math.PI;
            return _rad;
        }
        public static double GetLineLength(double X, double Y, double X1, double Y1)
        {
            double tX = Math.Abs(X - X1);
            double tY = Math.Abs(Y - Y1);
            return Math.Sqrt(tX * tX + tY * tY);
        }
        public static double GetLineLength(Point P1, Point P2)
        {
            return GetLineLength(P1.X, P1.Y, P2.X, P2.Y);
        }
        public static double GetLineLength(LineSegment2D Line)
        {
            return GetLineLength(Line.P1.X, Line.P1.Y, Line.P2.X, Line.P2.Y);
        }
        /// <summary>
        /// Trapezoid form of the shoelace formula with the first point repeated at the end to close
        /// the polygon; Math.Abs removes the dependence on winding order. Example: square (0,0),
        /// (2,0), (2,2), (0,2) sums 0, 0, -4, 0, giving 4. An empty array returns 0.
        /// </summary>
        public static double GetPolygonArea(Point[] PolygonPoints)
        {
            int points = PolygonPoints.Length;
            PointF[] NewPoints = new PointF[points + 1];
            for (int i = 0; i < PolygonPoints.Length; i++) NewPoints[i] = new PointF(PolygonPoints[i].X, PolygonPoints[i].Y);
            NewPoints[points] = new PointF(NewPoints[0].X, NewPoints[0].Y);
            double sum;
            sum = 0.0; // Variable used to calculate area

            for (int i = 0; i < points; i++)
            {
                sum += (NewPoints[i + 1].X - NewPoints[i].X) * (NewPoints[i + 1].Y + NewPoints[i].Y) / 2f;
            }
            return Math.Abs(sum);
        }
    }
}
