// Stand-in additions for SyleLix: camera calibration calls and their enums,
// done through OpenCvSharp's Cv2.
using System.Drawing;
using System.Linq;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using Cv = OpenCvSharp;

namespace Emgu.CV.CvEnum
{
    public enum CalibType { Default = 0, UseIntrinsicGuess = 1, FixAspectRatio = 2, FixPrincipalPoint = 4, ZeroTangentDist = 8, FixFocalLength = 16, FixK1 = 32, FixK2 = 64, FixK3 = 128, FixK4 = 2048, FixK5 = 4096, FixK6 = 8192, RationalModel = 16384 }
    public enum CalibCbType { Default = 0, AdaptiveThresh = 1, NormalizeImage = 2, FilterQuads = 4, FastCheck = 8 }
}

namespace Emgu.CV
{
    public static partial class CvInvoke
    {
        public static double CalibrateCamera(VectorOfVectorOfPoint3D32F objectPoints, VectorOfVectorOfPointF imagePoints, Size imageSize,
            IInputOutputArray cameraMatrix, IInputOutputArray distortionCoeffs, VectorOfMat rotationVectors, VectorOfMat translationVectors,
            CalibType calibrationType, MCvTermCriteria termCriteria)
        {
            Cv.Mat cm = cameraMatrix.GetOutputMat(), dc = distortionCoeffs.GetOutputMat();
            Cv.Mat[] r, t;
            double e = Cv.Cv2.CalibrateCamera(objectPoints.CvData.Select(v => Cv.Mat.FromArray(v)), imagePoints.CvData.Select(v => Cv.Mat.FromArray(v)), Sz(imageSize), cm, dc, out r, out t,
                (Cv.CalibrationFlags)calibrationType, new Cv.TermCriteria((Cv.CriteriaTypes)termCriteria.Type, termCriteria.MaxIter, termCriteria.Epsilon));
            cameraMatrix.CommitOutput(cm);
            distortionCoeffs.CommitOutput(dc);
            rotationVectors.Clear();
            rotationVectors.Push(r.Select(m => new Mat(m)).ToArray());
            translationVectors.Clear();
            translationVectors.Push(t.Select(m => new Mat(m)).ToArray());
            return e;
        }

        public static bool FindChessboardCorners(IInputArray image, Size patternSize, IOutputArray corners, CalibCbType flags = CalibCbType.AdaptiveThresh | CalibCbType.NormalizeImage)
        {
            Cv.Point2f[] c;
            bool found = Cv.Cv2.FindChessboardCorners(In(image), Sz(patternSize), out c, (Cv.ChessboardFlags)flags);
            corners.CommitOutput(Cv.Mat.FromArray(c ?? new Cv.Point2f[0]));
            return found;
        }

        public static void CornerSubPix(IInputArray image, IInputOutputArray corners, Size win, Size zeroZone, MCvTermCriteria criteria)
        {
            Cv.Mat c = corners.GetInputMat();
            Cv.Mat m = new Cv.Mat();
            // Corners of any depth or layout are turned into two-channel 32-bit float points here,
            // and the result is committed as floats. OpenCV's cornerSubPix accepts only 32-bit
            // float points and throws on any other type.
            c.Reshape(2, (int)c.Total()).ConvertTo(m, Cv.MatType.CV_32FC2);
            Cv.Point2f[] pts;
            m.GetArray(out pts);
            pts = Cv.Cv2.CornerSubPix(In(image), pts, Sz(win), Sz(zeroZone), new Cv.TermCriteria((Cv.CriteriaTypes)criteria.Type, criteria.MaxIter, criteria.Epsilon));
            corners.CommitOutput(Cv.Mat.FromArray(pts));
        }

        public static Mat GetOptimalNewCameraMatrix(IInputArray cameraMatrix, IInputArray distCoeffs, Size imageSize, double alpha, Size newImgSize, ref Rectangle validPixROI)
        {
            Cv.Rect roi;
            Cv.Mat m = Cv.Cv2.GetOptimalNewCameraMatrix(In(cameraMatrix), In(distCoeffs), Sz(imageSize), alpha, Sz(newImgSize), out roi);
            validPixROI = CvTypes.Rc(roi);
            return new Mat(m);
        }

        public static int WaitKey(int delay = 0) { return Cv.Cv2.WaitKey(delay); }
    }
}
