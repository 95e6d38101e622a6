// Stand-in for Emgu.CV: members the camera driver (PxPlusCamera) calls, done through OpenCvSharp.
using Emgu.CV.CvEnum;
using Cv = OpenCvSharp;

namespace Emgu.CV
{
    public static partial class CvInvoke
    {
        /// <summary>Decodes an encoded image (JPEG, PNG, ...) into dst.</summary>
        public static void Imdecode(byte[] buf, ImreadModes loadType, Mat dst) { Out(dst, d => Cv.Cv2.ImDecode(buf, (Cv.ImreadModes)loadType).CopyTo(d)); }
    }
}
