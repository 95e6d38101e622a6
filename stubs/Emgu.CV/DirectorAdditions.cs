// Stand-in additions for PxVisionDirector (Emgu.CV's image file and memory encoding calls),
// done through OpenCvSharp's Cv2.ImWrite/ImEncode.
using System.Collections.Generic;
using System.Linq;
using Emgu.CV.CvEnum;
using Cv = OpenCvSharp;

namespace Emgu.CV.CvEnum
{
    public enum ImwriteFlags { JpegQuality = 1 }
}

namespace Emgu.CV
{
    public static partial class CvInvoke
    {
        static int[] Prm(KeyValuePair<ImwriteFlags, int>[] p) { return p.SelectMany(k => new[] { (int)k.Key, k.Value }).ToArray(); }

        public static bool Imwrite(string filename, IInputArray image, params KeyValuePair<ImwriteFlags, int>[] parameters)
        {
            return Cv.Cv2.ImWrite(CvTypes.NativePath(filename), In(image), Prm(parameters));
        }

        /// <summary>The image encoded as a file of the type ext names (".png", ".jpg").</summary>
        public static byte[] Imencode(string ext, IInputArray image, params KeyValuePair<ImwriteFlags, int>[] parameters)
        {
            Cv.Cv2.ImEncode(ext, In(image), out byte[] buf, Prm(parameters));
            return buf;
        }
    }
}
