// Stand-in for Emgu.CV's enums (Emgu.CV.CvEnum): OpenCV's own numbers, so the values can be cast
// to and from int as the project does.
namespace Emgu.CV.CvEnum
{
    /// <summary>
    /// These enums hold only part of Emgu's members, so a member Emgu has but this list lacks does
    /// not compile.
    /// </summary>
    public enum DepthType { Default = -1, Cv8U = 0, Cv8S = 1, Cv16U = 2, Cv16S = 3, Cv32S = 4, Cv32F = 5, Cv64F = 6 }
    public enum ThresholdType { Binary = 0, BinaryInv = 1, Trunc = 2, ToZero = 3, ToZeroInv = 4, Mask = 7, Otsu = 8, Triangle = 16 }
    public enum AdaptiveThresholdType { MeanC = 0, GaussianC = 1 }
    public enum MorphOp { Erode = 0, Dilate = 1, Open = 2, Close = 3, Gradient = 4, Tophat = 5, Blackhat = 6, HitMiss = 7 }
    public enum ElementShape { Rectangle = 0, Cross = 1, Ellipse = 2, Custom = 100 }
    public enum BorderType { Constant = 0, Replicate = 1, Reflect = 2, Wrap = 3, Reflect101 = 4, Default = 4, Transparent = 5, Isolated = 16 }
    public enum ColorConversion { Bgr2Bgra = 0, Bgra2Bgr = 1, Bgr2Rgb = 4, Bgr2Gray = 6, Rgb2Gray = 7, Gray2Bgr = 8, Gray2Bgra = 9, Bgra2Gray = 10, Bgr2Hsv = 40, Rgb2Hsv = 41, Hsv2Bgr = 54, Hsv2Rgb = 55 }
    public enum RetrType { External = 0, List = 1, Ccomp = 2, Tree = 3 }
    public enum ChainApproxMethod { ChainCode = 0, ChainApproxNone = 1, ChainApproxSimple = 2, ChainApproxTc89L1 = 3, ChainApproxTc89Kcos = 4, LinkRuns = 5 }
    public enum ImreadModes { Unchanged = -1, Grayscale = 0, Color = 1, AnyDepth = 2, AnyColor = 4 }
    public enum TemplateMatchingType { Sqdiff = 0, SqdiffNormed = 1, Ccorr = 2, CcorrNormed = 3, Ccoeff = 4, CcoeffNormed = 5 }
    public enum HoughType { Standard = 0, Probabilistic = 1, MultiScale = 2, Gradient = 3 }
    public enum LineType { Filled = -1, FourConnected = 4, EightConnected = 8, AntiAlias = 16 }
    public enum CmpType { Equal = 0, GreaterThan = 1, GreaterEqual = 2, LessThan = 3, LessEqual = 4, NotEqual = 5 }
    public enum DecompMethod { LU = 0, Svd = 1, Eig = 2, Cholesky = 3, QR = 4, Normal = 16 }
    public enum AccessType { Read = 1 << 24, Write = 1 << 25, ReadWrite = 3 << 24, Mask = 3 << 24, Fast = 1 << 26 }
    public enum FontFace { HersheySimplex = 0, HersheyPlain = 1, HersheyDuplex = 2, HersheyComplex = 3, HersheyTriplex = 4, HersheyComplexSmall = 5, HersheyScriptSimplex = 6, HersheyScriptComplex = 7 }
    public enum Inter { Nearest = 0, Linear = 1, Cubic = 2, Area = 3, Lanczos4 = 4 }
    public enum Warp { Default = 0, FillOutliers = 8, InverseMap = 16 }
}
