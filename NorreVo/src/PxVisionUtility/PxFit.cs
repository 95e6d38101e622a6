/*
 * Least-squares fitting helpers for image coordinates, solved with Emgu CV matrices and LINQ sums.
 * FitCircle solves the algebraic circle x²+y²+Dx+Ey+F=0, and FitLine fits y=A·x−B, swapping X and
 * Y when IsVertical is set. GetGripCoordinates offsets a point by a given distance along a
 * direction turned a quarter turn from an angle.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PxVisionUtility
{
    /// <summary> 提供資料擬合方法 </summary>
    public static class PxFit
    {
        /// <summary>
        /// The angle is turned by −π/2 and the sine term is subtracted from Y; for example,
        /// _Angle=0 gives cos=0 and sin=−1, so the result is (_Xstart, _Ystart+Width), while
        /// _Angle=π/2 gives (_Xstart+Width, _Ystart).
        /// </summary>
        internal static void GetGripCoordinates(double _Xstart, double _Ystart, double Width, double _Angle, out double WidthX, out double WidthY)
        {
            _Angle = _Angle - Math.PI / 2;
            WidthX = _Xstart + Math.Cos(_Angle) * Width;
            WidthY = _Ystart - Math.Sin(_Angle) * Width;
        }

        /// <summary> 最小平方法圓點擬合 </summary>
        public static bool FitCircle(List<PointF> Points, out double Cx, out double Cy, out double Radius)
        {
            // With fewer than three points, the method returns false and all outputs keep
            // double.MinValue.
            Radius = Cy = Cx = double.MinValue;

            if (Points.Count < 3)
                return false;

            var Cols = 3;
            var Rows = 3;
            // Each row accumulates the derivative of Σ(x²+y²+Dx+Ey+F)² with respect to D, E and F,
            // giving the 3×3 normal equations A·[D,E,F]=B.
            var Matrix_A = new Matrix<double>(Cols, Rows);
            var Matrix_B = new Matrix<double>(Cols, 1);
            var Matrix_X = new Matrix<double>(Cols, 1);

            for (int i = 0; i < Points.Count; i++)
            {
                double Xval = Points[i].X;
                double X2 = Math.Pow(Points[i].X, 2);
                double X3 = Math.Pow(Points[i].X, 3);

                double Yval = Points[i].Y;
                double Y2 = Math.Pow(Points[i].Y, 2);
                double Y3 = Math.Pow(Points[i].Y, 3);

                Matrix_A.Data[0, 0] += 2 * X2;
                Matrix_A.Data[0, 1] += 2 * Xval * Yval;
                Matrix_A.Data[0, 2] += 2 * Xval;
                Matrix_B.Data[0, 0] -= 2 * X3 + 2 * Xval * Y2;

                Matrix_A.Data[1, 0] += 2 * Xval * Yval;
                Matrix_A.Data[1, 1] += 2 * Y2;
                Matrix_A.Data[1, 2] += 2 * Yval;
                Matrix_B.Data[1, 0] -= 2 * Y3 + 2 * X2 * Yval;

                Matrix_A.Data[2, 0] += 2 * Xval;
                Matrix_A.Data[2, 1] += 2 * Yval;
                Matrix_A.Data[2, 2] += 2;
                Matrix_B.Data[2, 0] -= 2 * Y2 + 2 * X2;
            }

            // DecompMethod.Normal solves the system through its normal equations; the solution
            // [D,E,F] is read from Matrix_X.
            CvInvoke.Solve(Matrix_A, Matrix_B, Matrix_X, Emgu.CV.CvEnum.DecompMethod.Normal);
            var Result = new double[3];
            Result[0] = Matrix_X.Data[0, 0];
            Result[1] = Matrix_X.Data[1, 0];
            Result[2] = Matrix_X.Data[2, 0];

            // The centre is (−D/2, −E/2) and r²=Cx²+Cy²−F; for example, the points (1,0), (0,1)
            // and (−1,0) give D=E=0 and F=−1, so the centre is (0,0) and the radius is 1.
            Cx = Result[0] / -2;
            Cy = Result[1] / -2;
            Radius = Math.Sqrt(Math.Abs(Math.Pow(Cx, 2) + Math.Pow(Cy, 2) - Result[2]));

            return true;
        }

        /// <summary> 最小平方法直線擬合 </summary>
        public static List<PointF> FitLine(List<Point> Points, out double A, out double B, bool IsVertical)
        {
            // ConvertAll builds a new list, so the swaps made by the PointF overload never reach
            // the caller's Point list.
            return FitLine(Points.ConvertAll(x => (PointF)x), out A, out B, IsVertical);
        }
        /// <summary> 最小平方法直線擬合 </summary>
        public static List<PointF> FitLine(List<PointF> Points, out double A, out double B, bool IsVertical)
        {
            // With fewer than two points, the method returns null and A=B=0.
            A = B = 0;
            if (Points.Count < 2)
                return null;

            // Swaps X and Y in the caller's list in place, so X is fitted as a function of Y; the
            // swap is undone before the method returns.
            if (IsVertical)
                for (int i = 0; i < Points.Count; i++)
                {
                    float t = Points[i].Y;
                    float t2 = Points[i].X;
                    Points[i] = new PointF(t, t2);
                }

            var N = Points.Count;
            double xAvg = Points.Average(point => point.X);
            double yAvg = Points.Average(point => point.Y);
            double v1 = Points.Sum(point => point.X * point.X);
            double v2 = Points.Sum(point => point.X * point.Y);

            // Slope = (mean(xy) − x̄·ȳ)/(mean(x²) − x̄²); for example, (0,1), (1,3) and (2,5) give
            // v1=5, v2=13 and A=(13/3−3)/(5/3−1)=2, then B=2·1−3=−1, so y=2x+1. When every X is
            // equal, the denominator is zero.
            A = (v2 / N - xAvg * yAvg) / (v1 / N - xAvg * xAvg);
            B = A * xAvg - yAvg;
            var A1 = A;
            var B1 = B;
            // Projects each input X onto the fitted line, giving one output point per input point.
            var Result = Points.Select((point) => new PointF()
            {
                X = point.X,
                Y = (float)(A1 * point.X - B1)
            }).ToList();

            if (IsVertical)
            {
                // Swaps the fitted points back to image axes first; the loop below then restores
                // the caller's list.
                for (int i = 0; i < Result.Count; i++)
                {
                    float t = Result[i].Y;
                    float t2 = Result[i].X;
                    Result[i] = new PointF(t, t2);
                }

                for (int i = 0; i < Points.Count; i++)
                {
                    float t = Points[i].Y;
                    float t2 = Points[i].X;
                    Points[i] = new PointF(t, t2);
                }
            }
            return Result;
        }
    }
}
