// Stand-in for Emgu.CV's CvInvoke: each call hands its work to OpenCvSharp's Cv2.
using System;
using System.Drawing;
using System.Linq;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using Cv = OpenCvSharp;

namespace Emgu.CV
{
    public static partial class CvInvoke
    {
        static Cv.Mat In(IInputArray a) { return a == null ? null : a.GetInputMat(); }

        /// <summary>Runs op on dst's matrix and hands the result back to dst.</summary>
        static void Out(IOutputArray dst, Action<Cv.Mat> op)
        {
            Cv.Mat d = dst.GetOutputMat();
            op(d);
            dst.CommitOutput(d);
        }

        static Cv.Point Pt(Point p) { return CvTypes.Pt(p); }
        static Cv.Size Sz(Size s) { return CvTypes.Sz(s); }
        static Cv.Scalar Sc(MCvScalar s) { return s.CvData; }

        /// <summary>
        /// Only stores the flag in this stub, while Emgu's setter switches OpenCL use in OpenCV on
        /// or off.
        /// </summary>
        public static bool UseOpenCL { get; set; }

        public static void AbsDiff(IInputArray src1, IInputArray src2, IOutputArray dst) { Out(dst, d => Cv.Cv2.Absdiff(In(src1), In(src2), d)); }
        public static void Add(IInputArray src1, IInputArray src2, IOutputArray dst, IInputArray mask = null, DepthType dtype = DepthType.Default) { Out(dst, d => Cv.Cv2.Add(In(src1), In(src2), d, In(mask), (int)dtype)); }
        public static void Subtract(IInputArray src1, IInputArray src2, IOutputArray dst, IInputArray mask = null, DepthType dtype = DepthType.Default) { Out(dst, d => Cv.Cv2.Subtract(In(src1), In(src2), d, In(mask), (int)dtype)); }
        public static void BitwiseAnd(IInputArray src1, IInputArray src2, IOutputArray dst, IInputArray mask = null) { Out(dst, d => Cv.Cv2.BitwiseAnd(In(src1), In(src2), d, In(mask))); }
        public static void BitwiseOr(IInputArray src1, IInputArray src2, IOutputArray dst, IInputArray mask = null) { Out(dst, d => Cv.Cv2.BitwiseOr(In(src1), In(src2), d, In(mask))); }
        public static void BitwiseXor(IInputArray src1, IInputArray src2, IOutputArray dst, IInputArray mask = null) { Out(dst, d => Cv.Cv2.BitwiseXor(In(src1), In(src2), d, In(mask))); }
        public static void BitwiseNot(IInputArray src, IOutputArray dst, IInputArray mask = null) { Out(dst, d => Cv.Cv2.BitwiseNot(In(src), d, In(mask))); }
        public static void Max(IInputArray src1, IInputArray src2, IOutputArray dst) { Out(dst, d => Cv.Cv2.Max(In(src1), In(src2), d)); }
        public static void Min(IInputArray src1, IInputArray src2, IOutputArray dst) { Out(dst, d => Cv.Cv2.Min(In(src1), In(src2), d)); }
        public static void Compare(IInputArray src1, IInputArray src2, IOutputArray dst, CmpType cmpOp) { Out(dst, d => Cv.Cv2.Compare(In(src1), In(src2), d, (Cv.CmpTypes)cmpOp)); }
        public static void InRange(IInputArray src, IInputArray lower, IInputArray upper, IOutputArray dst) { Out(dst, d => Cv.Cv2.InRange(In(src), In(lower), In(upper), d)); }
        public static int CountNonZero(IInputArray arr) { return Cv.Cv2.CountNonZero(In(arr)); }

        public static void CvtColor(IInputArray src, IOutputArray dst, ColorConversion code, int dstCn = 0) { Out(dst, d => Cv.Cv2.CvtColor(In(src), d, (Cv.ColorConversionCodes)code, dstCn)); }
        public static void EqualizeHist(IInputArray src, IOutputArray dst) { Out(dst, d => Cv.Cv2.EqualizeHist(In(src), d)); }
        public static void CLAHE(IInputArray src, double clipLimit, Size tileGridSize, IOutputArray dst)
        {
            using (Cv.CLAHE c = Cv.Cv2.CreateCLAHE(clipLimit, Sz(tileGridSize)))
                Out(dst, d => c.Apply(In(src), d));
        }

        public static double Threshold(IInputArray src, IOutputArray dst, double threshold, double maxValue, ThresholdType thresholdType)
        {
            double r = 0;
            Out(dst, d => r = Cv.Cv2.Threshold(In(src), d, threshold, maxValue, (Cv.ThresholdTypes)thresholdType));
            return r;
        }
        public static void AdaptiveThreshold(IInputArray src, IOutputArray dst, double maxValue, AdaptiveThresholdType adaptiveType, ThresholdType thresholdType, int blockSize, double param1)
        {
            Out(dst, d => Cv.Cv2.AdaptiveThreshold(In(src), d, maxValue, (Cv.AdaptiveThresholdTypes)adaptiveType, (Cv.ThresholdTypes)thresholdType, blockSize, param1));
        }
        public static void Canny(IInputArray image, IOutputArray edges, double threshold1, double threshold2, int apertureSize = 3, bool l2Gradient = false)
        {
            Out(edges, d => Cv.Cv2.Canny(In(image), d, threshold1, threshold2, apertureSize, l2Gradient));
        }

        public static void GaussianBlur(IInputArray src, IOutputArray dst, Size ksize, double sigmaX, double sigmaY = 0, BorderType borderType = BorderType.Default)
        {
            Out(dst, d => Cv.Cv2.GaussianBlur(In(src), d, Sz(ksize), sigmaX, sigmaY, (Cv.BorderTypes)borderType));
        }
        public static void MedianBlur(IInputArray src, IOutputArray dst, int ksize) { Out(dst, d => Cv.Cv2.MedianBlur(In(src), d, ksize)); }
        public static void Blur(IInputArray src, IOutputArray dst, Size ksize, Point anchor, BorderType borderType = BorderType.Default)
        {
            Out(dst, d => Cv.Cv2.Blur(In(src), d, Sz(ksize), Pt(anchor), (Cv.BorderTypes)borderType));
        }
        public static void Laplacian(IInputArray src, IOutputArray dst, DepthType ddepth, int ksize = 1, double scale = 1, double delta = 0, BorderType borderType = BorderType.Default)
        {
            Out(dst, d => Cv.Cv2.Laplacian(In(src), d, (int)ddepth, ksize, scale, delta, (Cv.BorderTypes)borderType));
        }

        public static Mat GetStructuringElement(ElementShape shape, Size ksize, Point anchor)
        {
            return new Mat(Cv.Cv2.GetStructuringElement((Cv.MorphShapes)shape, Sz(ksize), Pt(anchor)));
        }
        public static void MorphologyEx(IInputArray src, IOutputArray dst, MorphOp operation, IInputArray kernel, Point anchor, int iterations, BorderType borderType, MCvScalar borderValue)
        {
            Out(dst, d => Cv.Cv2.MorphologyEx(In(src), d, (Cv.MorphTypes)operation, In(kernel), Pt(anchor), iterations, (Cv.BorderTypes)borderType, Sc(borderValue)));
        }
        public static void Erode(IInputArray src, IOutputArray dst, IInputArray element, Point anchor, int iterations, BorderType borderType, MCvScalar borderValue)
        {
            Out(dst, d => Cv.Cv2.Erode(In(src), d, In(element), Pt(anchor), iterations, (Cv.BorderTypes)borderType, Sc(borderValue)));
        }
        public static void Dilate(IInputArray src, IOutputArray dst, IInputArray element, Point anchor, int iterations, BorderType borderType, MCvScalar borderValue)
        {
            Out(dst, d => Cv.Cv2.Dilate(In(src), d, In(element), Pt(anchor), iterations, (Cv.BorderTypes)borderType, Sc(borderValue)));
        }

        public static void FindContours(IInputOutputArray image, IOutputArray contours, IOutputArray hierarchy, RetrType mode, ChainApproxMethod method, Point offset = default(Point))
        {
            Cv.Point[][] c;
            Cv.HierarchyIndex[] h;
            // The contours output must be a VectorOfVectorOfPoint here, since any other type
            // throws on the cast, while Emgu takes any output array. For example, three found
            // contours give a 1×3 four-channel int hierarchy matrix of next, previous, child and
            // parent per contour. No contours give an empty matrix.
            Cv.Cv2.FindContours(In(image), out c, out h, (Cv.RetrievalModes)mode, (Cv.ContourApproximationModes)method, Pt(offset));
            ((VectorOfVectorOfPoint)contours).Set(c);
            if (hierarchy != null)
            {
                Cv.Mat hm = new Cv.Mat(1, h.Length, Cv.MatType.CV_32SC4);
                for (int i = 0; i < h.Length; i++)
                    hm.Set(0, i, new Cv.Vec4i(h[i].Next, h[i].Previous, h[i].Child, h[i].Parent));
                hierarchy.CommitOutput(h.Length == 0 ? new Cv.Mat() : hm);
            }
        }
        public static void DrawContours(IInputOutputArray image, IInputArray contours, int contourIdx, MCvScalar color, int thickness = 1, LineType lineType = LineType.EightConnected, IInputArray hierarchy = null, int maxLevel = int.MaxValue, Point offset = default(Point))
        {
            Cv.Point[][] c = ((VectorOfVectorOfPoint)contours).CvData;
            // The hierarchy argument is ignored and null goes to OpenCV, so maxLevel cannot follow
            // nested contours as it does in Emgu, which passes the hierarchy on.
            Out(image, d => Cv.Cv2.DrawContours(d, c, contourIdx, Sc(color), thickness, (Cv.LineTypes)lineType, null, maxLevel, Pt(offset)));
        }
        public static double ContourArea(IInputArray contour, bool oriented = false) { return Cv.Cv2.ContourArea(In(contour), oriented); }
        public static double ArcLength(IInputArray curve, bool isClosed) { return Cv.Cv2.ArcLength(In(curve), isClosed); }
        public static void ApproxPolyDP(IInputArray curve, IOutputArray approxCurve, double epsilon, bool closed) { Out(approxCurve, d => Cv.Cv2.ApproxPolyDP(In(curve), d, epsilon, closed)); }
        public static Rectangle BoundingRectangle(IInputArray points) { return CvTypes.Rc(Cv.Cv2.BoundingRect(In(points))); }
        public static Rectangle BoundingRectangle(Point[] points) { return BoundingRectangle(new VectorOfPoint(points)); }
        public static RotatedRect MinAreaRect(IInputArray points)
        {
            Cv.RotatedRect r = Cv.Cv2.MinAreaRect(In(points));
            return new RotatedRect(CvTypes.Pt(r.Center), new SizeF(r.Size.Width, r.Size.Height), r.Angle);
        }
        public static RotatedRect MinAreaRect(PointF[] points) { return MinAreaRect(new VectorOfPointF(points)); }
        public static CircleF MinEnclosingCircle(IInputArray points)
        {
            Cv.Point2f c;
            float r;
            Cv.Cv2.MinEnclosingCircle(In(points), out c, out r);
            return new CircleF(CvTypes.Pt(c), r);
        }
        public static bool IsContourConvex(IInputArray contour) { return Cv.Cv2.IsContourConvex(In(contour)); }
        public static Moments Moments(IInputArray arr, bool binaryImage = false)
        {
            Cv.Moments m = Cv.Cv2.Moments(In(arr), binaryImage);
            // Only M00, M10 and M01 are filled in this stub, so the other spatial, central and
            // normalized moments stay zero, unlike Emgu, which returns all of them. A centroid
            // from M10/M00 and M01/M00 still works.
            return new Moments { M00 = m.M00, M10 = m.M10, M01 = m.M01 };
        }
        public static void FillConvexPoly(IInputOutputArray img, IInputArray points, MCvScalar color, LineType lineType = LineType.EightConnected, int shift = 0)
        {
            Out(img, d => Cv.Cv2.FillConvexPoly(d, In(points), Sc(color), (Cv.LineTypes)lineType, shift));
        }
        public static void Circle(IInputOutputArray img, Point center, int radius, MCvScalar color, int thickness = 1, LineType lineType = LineType.EightConnected, int shift = 0)
        {
            Out(img, d => Cv.Cv2.Circle(d, Pt(center), radius, Sc(color), thickness, (Cv.LineTypes)lineType, shift));
        }

        public static CircleF[] HoughCircles(IInputArray image, HoughType method, double dp, double minDist, double param1 = 100, double param2 = 100, int minRadius = 0, int maxRadius = 0)
        {
            return Cv.Cv2.HoughCircles(In(image), (Cv.HoughModes)method, dp, minDist, param1, param2, minRadius, maxRadius)
                .Select(c => new CircleF(CvTypes.Pt(c.Center), c.Radius)).ToArray();
        }
        public static LineSegment2D[] HoughLinesP(IInputArray image, double rho, double theta, int threshold, double minLineLength = 0, double maxGap = 0)
        {
            return Cv.Cv2.HoughLinesP(In(image), rho, theta, threshold, minLineLength, maxGap)
                .Select(l => new LineSegment2D(CvTypes.Pt(l.P1), CvTypes.Pt(l.P2))).ToArray();
        }

        public static void MatchTemplate(IInputArray image, IInputArray templ, IOutputArray result, TemplateMatchingType method, IInputArray mask = null)
        {
            Out(result, d => Cv.Cv2.MatchTemplate(In(image), In(templ), d, (Cv.TemplateMatchModes)method, In(mask)));
        }
        public static void MinMaxLoc(IInputArray arr, ref double minVal, ref double maxVal, ref Point minLoc, ref Point maxLoc, IInputArray mask = null)
        {
            Cv.Point a, b;
            Cv.Cv2.MinMaxLoc(In(arr), out minVal, out maxVal, out a, out b, In(mask));
            minLoc = CvTypes.Pt(a);
            maxLoc = CvTypes.Pt(b);
        }

        public static void GetRotationMatrix2D(PointF center, double angle, double scale, IOutputArray mapMatrix)
        {
            Out(mapMatrix, d => Cv.Cv2.GetRotationMatrix2D(CvTypes.Pt(center), angle, scale).CopyTo(d));
        }
        public static void WarpAffine(IInputArray src, IOutputArray dst, IInputArray mapMatrix, Size dsize, Inter interpMethod = Inter.Linear, Warp warpMethod = Warp.Default, BorderType borderMode = BorderType.Constant, MCvScalar borderValue = default(MCvScalar))
        {
            Out(dst, d => Cv.Cv2.WarpAffine(In(src), d, In(mapMatrix), Sz(dsize), (Cv.InterpolationFlags)((int)interpMethod | (int)warpMethod), (Cv.BorderTypes)borderMode, Sc(borderValue)));
        }
        public static PointF[] PerspectiveTransform(PointF[] src, IInputArray mat)
        {
            return Cv.Cv2.PerspectiveTransform(src.Select(CvTypes.Pt), In(mat)).Select(CvTypes.Pt).ToArray();
        }
        public static bool Solve(IInputArray src1, IInputArray src2, IOutputArray dst, DecompMethod method)
        {
            bool r = false;
            Out(dst, d => r = Cv.Cv2.Solve(In(src1), In(src2), d, (Cv.DecompTypes)method));
            return r;
        }
        public static void Undistort(IInputArray src, IOutputArray dst, IInputArray cameraMatrix, IInputArray distortionCoeffs, IInputArray newCameraMatrix = null)
        {
            Out(dst, d => Cv.Cv2.Undistort(In(src), d, In(cameraMatrix), In(distortionCoeffs), In(newCameraMatrix)));
        }

        public static Mat Imread(string filename, ImreadModes loadType = ImreadModes.Color) { return new Mat(Cv.Cv2.ImRead(CvTypes.NativePath(filename), (Cv.ImreadModes)loadType)); }
    }
}
