/*
 * Builds a chain of Emgu CV image filters whose order can be changed, and saves or restores its
 * settings as XML. Each filter takes a Mat and returns a new processed Mat, or the input unchanged
 * when its setting turns it off. The twelve filters sit in a delegate array, and a swap can
 * reorder it. Settings live in clamping properties, and several are step numbers that lookup
 * tables built in the constructor turn into odd kernel sizes, threshold types or structuring
 * elements. GetConfig writes the settings and the current filter order, and LoadConfig reads them
 * back, with defaults for groups a file may not have.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using System;
using System.Drawing;
using System.Xml;

namespace NorreVo
{
    public class PxFiltering : PxCore.CfgI
    {
        /// <summary>
        /// Signature shared by every filter in the chain, so a filter's output Mat can be passed as
        /// the next filter's input.
        /// </summary>
        public delegate Mat DPxFilter(Mat Source);
        /// <summary>
        /// Step index into _ValGaussianBlur, not a kernel size: the GaussianBlur setter keeps it
        /// within 0..30.
        /// </summary>
        private int _GaussianBlur;
        /// <summary>
        /// Index into TypeThreShold, or -1 for no threshold; 0..6 pick a fixed threshold and 7..10
        /// an adaptive one.
        /// </summary>
        private int _ThresholdPtr;
        private int _Blur;
        private int _Erode;
        private int _Dilate;
        private int _MedianBlur;
        private int _Laplacian;
        private int _Beta;
        private int _GrayImage;
        private int _AdaptiveParam1;
        private int _Morphology;
        private int _MorphologySize,
                    _MorphologyIterations;
        private int _ErodeType,
                    _DilateType;
        private int _ErodeAnchor,
                    _DilateAnchor;  //Los valores de anchor para Erode y Dilate
        /// <summary>
        /// Upper clamp for both Blur and ThresholdPtr, so ThresholdPtr has at most 11 valid values,
        /// one for each TypeThreShold entry.
        /// </summary>
        private const int MAX_VAL_BLUR = 10;
        private const double CANNY_THRESHOLD1_MAX_VALUE = 400,
                           CANNY_THRESHOLD2_MAX_VALUE = 400;
        private double _ThreSholdValue;
        private double _ThreSholdMaxValue, 
                       _CannyThreShold1, 
                       _CannyThreShold2;
        private double _Gamma;
        private double _Alpha;
        /// <summary>
        /// Step-to-kernel table: index 0 holds 0 (filter off) and index i holds 2i-1, so every size
        /// is odd.
        /// </summary>
        private readonly int[] _ValGaussianBlur = new int[31];
        /// <summary>
        /// Same odd-size layout as the Gaussian table: indices 1..50 hold 1..99 and the remaining
        /// entries stay 0.
        /// </summary>
        private readonly int[] _ValMedianBlur = new int[101];
        private readonly int[] _ValLaplacian = new int[101];
        /// <summary>
        /// Entries 0..6 are used directly by CvInvoke.Threshold; entries 7..10 give the output type
        /// for the adaptive threshold, which is paired with _TypeAdaptive[ThresholdPtr - 7].
        /// </summary>
        public ThresholdType[] TypeThreShold = new ThresholdType[11];
        private readonly AdaptiveThresholdType[] _TypeAdaptive = new AdaptiveThresholdType[4];
        private readonly PxCore MyPxCore;
        /// <summary>
        /// Request flag read by MoveFilter: a swap happens only while it is true, and it is cleared
        /// after one swap.
        /// </summary>
        public bool SetNewFilterPosition = false;
        public DPxFilter[] PxFilterDelegate;
        /// <summary>
        /// Reference copy of the chain in its built order; its indexes are the filter numbers
        /// written to and read from the FilterPosition setting.
        /// </summary>
        DPxFilter[] _OriginalPxFilterDelegate;
        /// <summary>
        /// Chain slots swapped by _Move; both must be valid indexes of PxFilterDelegate when
        /// SetNewFilterPosition is raised.
        /// </summary>
        public int FilterSourceIndex,
                   FilterDestIndex;
        private int _EqualizeHist;
        private int _ThreSholdHmin;
        private int _ThreSholdHmax;
        /// <summary>
        /// For each slot of the chain, the index in _OriginalPxFilterDelegate of the filter placed
        /// there; LoadConfig fills it and _AdjFilter applies it.
        /// </summary>
        public int[] NewFilterPosition;

        /// <summary>
        /// One structuring element choice: its shape and square side length in pixels.
        /// </summary>
        internal struct ErodeDilateType
        {
            internal Emgu.CV.CvEnum.ElementShape Shape; // morpho shape
            internal int Size; // mask size
        }
        /// <summary>
        /// Twelve shape/size pairs selected by ErodeType and DilateType through _GetMatElement,
        /// which subtracts one from the type.
        /// </summary>
        private ErodeDilateType[] _StruErodeDilate;

        /// <summary>
        /// Order matters: the lookup tables must exist before any filter reads them, and
        /// SetDefaultFilterDelegate must run before LoadConfig can rebuild the order. Turning off
        /// UseOpenCL changes a global Emgu CV setting, not one belonging to this instance. The last
        /// step registers the instance in the core's TypesAcq collection.
        /// </summary>
        public PxFiltering(PxCore _MyPxCore)
        {
            MyPxCore = _MyPxCore;
            _DefineStructErodeDilate();
            CvInvoke.UseOpenCL = false;
            _SetValGaussianBlur();
            _SetTypeThreShold();
            _SetValMedianBlur();
            _SetValLaplacian();
            SetDefault();
            SetCannyDefault();
            SetDefaultFilterDelegate();
            MyPxCore.TypesAcq.Add(this);
        }

        /// <summary>
        /// Hue bounds are clamped to 0..360 and passed to the HSV range threshold with the
        /// byte-sized S and V bounds.
        /// </summary>
        public int ThreSholdHmin { get => _ThreSholdHmin; set => _ThreSholdHmin = PxVisionUtility.PxGeneral.LimitValue(value, 0, 360); }
        public int ThreSholdHmax { get => _ThreSholdHmax; set => _ThreSholdHmax = PxVisionUtility.PxGeneral.LimitValue(value, 0, 360); }
        public byte ThreSholdVmax { get; set; }
        public byte ThreSholdVmin { get; set; }
        public byte ThreSholdSmax { get; set; }
        public byte ThreSholdSmin { get; set; }
        public byte ThreSholdRmin { get; set; }
        public byte ThreSholdRmax { get; set; }
        public byte ThreSholdGmin { get; set; }
        public byte ThreSholdGmax { get; set; }
        public byte ThreSholdBmin { get; set; }
        public byte ThreSholdBmax { get; set; }

        public string[] FilterName { get; private set; }
        /// <summary>
        /// Scale factor for GetImageContrast, clamped to 0..500; together with Beta at 0 it turns
        /// that filter off.
        /// </summary>
        public double Alpha { get => _Alpha; set => _Alpha = PxVisionUtility.PxGeneral.LimitValue(value, 0.0, 500.0); }
        /// <summary>
        /// -1 means no equalization, 0 means global histogram equalization, and 1..255 is used as
        /// the CLAHE clip limit in GetGrayImage.
        /// </summary>
        public int EqualizeHist { get => _EqualizeHist; set => _EqualizeHist = PxVisionUtility.PxGeneral.LimitValue(value, -1, 255); }
        public int Beta { get => _Beta; set => _Beta = PxVisionUtility.PxGeneral.LimitValue(value, -1000, 1000); }
        /// <summary>
        /// Colour mode: only 1 converts to gray in GetGrayImage, 0 selects the RGB range threshold
        /// and 3 the HSV range threshold in GetThresholdImage, and 2 does neither.
        /// </summary>
        public int GrayImage { get => _GrayImage; set => _GrayImage = PxVisionUtility.PxGeneral.LimitValue(value, 0, 3); }
        public double Gamma { get => _Gamma; set => _Gamma = PxVisionUtility.PxGeneral.LimitValue(value, 0.0, 500.0); }
        /// <summary>
        /// -1 turns the filter off; 0..7 are cast straight to Emgu's MorphOp in GetMorphology.
        /// </summary>
        public int Morphology { get => _Morphology; set => _Morphology = PxVisionUtility.PxGeneral.LimitValue(value, -1, 7); }
        public int MorphologySize { get => _MorphologySize; set => _MorphologySize = PxVisionUtility.PxGeneral.LimitValue(value, 2, 80); }
        public int MorphologyIterations { get => _MorphologyIterations; set => _MorphologyIterations = PxVisionUtility.PxGeneral.LimitValue(value, 1, 50); }
        public double CannyThreShold2 { get => _CannyThreShold2; set => _CannyThreShold2 = PxVisionUtility.PxGeneral.LimitValue(value, 0.0, CANNY_THRESHOLD2_MAX_VALUE); }
        public double CannyThreShold1 { get => _CannyThreShold1; set => _CannyThreShold1 = PxVisionUtility.PxGeneral.LimitValue(value, 0.0, CANNY_THRESHOLD1_MAX_VALUE); }
        public double ThreSholdValue { get => _ThreSholdValue; set => _ThreSholdValue = PxVisionUtility.PxGeneral.LimitValue(value, 0.0, 255.0); }
        public int AdaptiveParam1 { get => _AdaptiveParam1; set => _AdaptiveParam1 = PxVisionUtility.PxGeneral.LimitValue(value, -40, 40); }
        /// <summary>
        /// In the adaptive threshold modes this value gives the block size, not an output value, so
        /// it is kept to at least 1 here and made odd in GetThresholdImage.
        /// </summary>
        public double ThreSholdMaxValue { get => _ThreSholdMaxValue; set => _ThreSholdMaxValue = PxVisionUtility.PxGeneral.LimitValue(value, 1.0, 512.0); }
        public int ThresholdPtr { get => _ThresholdPtr; set => _ThresholdPtr = PxVisionUtility.PxGeneral.LimitValue(value, -1, MAX_VAL_BLUR); }
        public int MedianBlur { get => _MedianBlur; set => _MedianBlur = PxVisionUtility.PxGeneral.LimitValue(value, 0, 50); }
        public int Laplacian { get => _Laplacian; set => _Laplacian = PxVisionUtility.PxGeneral.LimitValue(value, 0, 16); }
        public int GaussianBlur
        {
            get { return _GaussianBlur; }
            set { _GaussianBlur = PxVisionUtility.PxGeneral.LimitValue(value, 0, 30); }
        }
        /// <summary>
        /// Read-only alias that returns the Gaussian step index, not the kernel size it maps to.
        /// </summary>
        public int PuntGaussian { get => _GaussianBlur; }
        /// <summary>
        /// Iteration count for erosion, where 0 turns the filter off; ErodeType picks the element
        /// and ErodeAnchor adds a follow-up dilation.
        /// </summary>
        public int Erode { get => _Erode; set => _Erode = PxVisionUtility.PxGeneral.LimitValue(value, 0, 50); }
        public int ErodeType { get => _ErodeType; set => _ErodeType = PxVisionUtility.PxGeneral.LimitValue(value, 0, 12); }
        /// <summary>
        /// 0 or 1; a value of 1 makes GetErodeImage dilate after eroding, with the same element and
        /// the same count.
        /// </summary>
        public int ErodeAnchor { get => _ErodeAnchor; set => _ErodeAnchor = PxVisionUtility.PxGeneral.LimitValue(value, 0, 1); }
        public int Dilate { get => _Dilate; set => _Dilate = PxVisionUtility.PxGeneral.LimitValue(value, 0, 50); }
        public int DilateType { get => _DilateType; set => _DilateType = PxVisionUtility.PxGeneral.LimitValue(value, 0, 12); }
        public int DilateAnchor { get => _DilateAnchor; set => _DilateAnchor = PxVisionUtility.PxGeneral.LimitValue(value, 0, 1); }
        public int Blur { get => _Blur; set => _Blur = PxVisionUtility.PxGeneral.LimitValue(value, 0, MAX_VAL_BLUR); }
        /// <summary>
        /// Types 1..4 are crosses, 5..8 rectangles and 9..12 ellipses, with sizes 3, 5, 7 and 9 in
        /// each group; for example ErodeType 6 reads entry 5, a 5x5 rectangle.
        /// </summary>
        private void _DefineStructErodeDilate()
        {
            _StruErodeDilate = new ErodeDilateType[12];
            _StruErodeDilate[0].Shape = ElementShape.Cross; _StruErodeDilate[0].Size = 3;
            _StruErodeDilate[1].Shape = ElementShape.Cross; _StruErodeDilate[1].Size = 5;
            _StruErodeDilate[2].Shape = ElementShape.Cross; _StruErodeDilate[2].Size = 7;
            _StruErodeDilate[3].Shape = ElementShape.Cross; _StruErodeDilate[3].Size = 9;
            _StruErodeDilate[4].Shape = ElementShape.Rectangle; _StruErodeDilate[4].Size = 3;
            _StruErodeDilate[5].Shape = ElementShape.Rectangle; _StruErodeDilate[5].Size = 5;
            _StruErodeDilate[6].Shape = ElementShape.Rectangle; _StruErodeDilate[6].Size = 7;
            _StruErodeDilate[7].Shape = ElementShape.Rectangle; _StruErodeDilate[7].Size = 9;
            _StruErodeDilate[8].Shape = ElementShape.Ellipse; _StruErodeDilate[8].Size = 3;
            _StruErodeDilate[9].Shape = ElementShape.Ellipse; _StruErodeDilate[9].Size = 5;
            _StruErodeDilate[10].Shape = ElementShape.Ellipse; _StruErodeDilate[10].Size = 7;
            _StruErodeDilate[11].Shape = ElementShape.Ellipse; _StruErodeDilate[11].Size = 9;
        }

        /// <summary>
        /// Performs at most one swap per call, then clears the request, so a caller must raise
        /// SetNewFilterPosition again for each further move.
        /// </summary>
        public void MoveFilter()
        {
            if (SetNewFilterPosition)
            {
                _Move();
                SetNewFilterPosition = false;
            }
        }

        /// <summary>
        /// A plain swap of two slots; it leaves NewFilterPosition unchanged, and the order saved by
        /// GetConfig is worked out again from the delegates themselves.
        /// </summary>
        private void _Move()
        {
            DPxFilter tempD = this.PxFilterDelegate[FilterSourceIndex];
            this.PxFilterDelegate[FilterSourceIndex] = this.PxFilterDelegate[FilterDestIndex];
            this.PxFilterDelegate[FilterDestIndex] = tempD;
        }
        /// <summary>
        /// Rebuilds the chain in the fixed order below and resets NewFilterPosition, so it discards
        /// any order set by MoveFilter or LoadConfig. FilterName[i] labels the filter in slot i of
        /// this default order only; a later swap moves delegates but not names.
        /// </summary>
        public void SetDefaultFilterDelegate()
        {
            FilterName = new string[12];
            NewFilterPosition = new int[this.FilterName.Length];
            PxFilterDelegate = new DPxFilter[FilterName.Length];
            PxFilterDelegate[0] = new DPxFilter(GetGrayImage);
            PxFilterDelegate[1] = new DPxFilter(GetImageContrast);
            PxFilterDelegate[2] = new DPxFilter(GetGammaImage);
            PxFilterDelegate[3] = new DPxFilter(GetGaussianImage);
            PxFilterDelegate[4] = new DPxFilter(GetBlurImage); 
            PxFilterDelegate[5] = new DPxFilter(GetMedianBlurImage);
            PxFilterDelegate[6] = new DPxFilter(GetErodeImage);
            PxFilterDelegate[7] = new DPxFilter(GetDilateImage);
            PxFilterDelegate[8] = new DPxFilter(GetThresholdImage);
            PxFilterDelegate[9] = new DPxFilter(GetCannyImage);
            PxFilterDelegate[10] = new DPxFilter(GetLaplacianImage);
            PxFilterDelegate[11] = new DPxFilter(GetMorphology);
            FilterName[0] = "Gray";
            FilterName[1] = "Contrast";
            FilterName[2] = "Gamma";
            FilterName[3] = "Gaussian";
                FilterName[4] = "Blur";
                FilterName[5] = "Median";
                FilterName[6] = "Erode";
                FilterName[7] = "Dilate";
                FilterName[8] = "Threshold";
                FilterName[9] = "Canny";
                FilterName[10] = "Laplacian";
                FilterName[11] = "Morpho";
            // The copy keeps the same delegate objects, so _GetCurrenteFilterPosition can find
            // each slot's filter by equality.
            _OriginalPxFilterDelegate = new DPxFilter[FilterName.Length];
            for (int i = 0; i < this.FilterName.Length; i++)
                _OriginalPxFilterDelegate[i] = this.PxFilterDelegate[i];
            // The positions are those of the order just built, 0..11.
            for (int i = 0; i < NewFilterPosition.Length; i++) NewFilterPosition[i] = i;
               //Backup_
        }

        /// <summary>
        /// Produces a comma-separated list giving, for each slot, the original index of its filter;
        /// for example, after slots 3 and 4 are swapped the result starts "0,1,2,4,3". Delegate
        /// equality compares target and method, and the twelve methods differ, so each slot matches
        /// exactly one original. The Remove step drops the trailing comma.
        /// </summary>
        private string _GetCurrenteFilterPosition()
        {
            string Value = "";
            for (int i = 0; i < PxFilterDelegate.Length; i++)
            {
                for (int j = 0; j < this._OriginalPxFilterDelegate.Length; j++)
                    if (PxFilterDelegate[i] == _OriginalPxFilterDelegate[j])
                    {
                        Value = Value + j.ToString() + ",";
                        break;
                    }
            }
            Value = Value.Remove(Value.Length - 1, 1);
            return Value;
        }
        /// <summary>
        /// Rebuilds the chain from NewFilterPosition; for example, a value of 4 at index 3 puts the
        /// Blur filter in slot 3. Each entry must be an index from 0 to 11, or the lookup throws.
        /// </summary>
        private void _AdjFilter()
        {
            for (int i = 0; i < NewFilterPosition.Length; i++)
                PxFilterDelegate[i] = _OriginalPxFilterDelegate[NewFilterPosition[i]];
        }

        /// <summary>
        /// Only GrayImage 1 converts BGR to one channel. After that, EqualizeHist picks no
        /// equalization (-1), global equalization (0) or CLAHE with that clip limit on 8x8 tiles.
        /// </summary>
        public Mat GetGrayImage(Mat Original)
        {
            if (GrayImage == 0 || GrayImage == 2 || GrayImage == 3)
                return Original;
            Mat CannyMat = new Mat();
            CvInvoke.CvtColor(Original, CannyMat, ColorConversion.Bgr2Gray);
            if (EqualizeHist == -1)
                return CannyMat;
            Mat EqHistMat = new Mat();
            if(EqualizeHist == 0)
                CvInvoke.EqualizeHist(CannyMat, EqHistMat);
            else
                CvInvoke.CLAHE(CannyMat, EqualizeHist, new Size(8, 8), EqHistMat);
            return EqHistMat;
        }

        /// <summary>
        /// Converting to Image&lt;Gray, byte&gt; makes the result single-channel even when the
        /// input is colour, and gamma is applied to that copy.
        /// </summary>
        public Mat GetGammaImage(Mat Original)
        {
            if(Gamma == 0)
                return Original;
            Image<Gray, byte> TempImage = Original.ToImage<Gray, byte>();
            TempImage._GammaCorrect(Gamma);
            return TempImage.Mat;
        }

        /// <summary>
        /// Maps the step to an odd square kernel, for example step 3 gives a 5x5 kernel; a sigma of
        /// 0 lets OpenCV derive it from the kernel size.
        /// </summary>
        public Mat GetGaussianImage(Mat Original)
        {
            if (_ValGaussianBlur[_GaussianBlur] == 0)
                return Original;
            Mat GaussianMat = new Mat();
            CvInvoke.GaussianBlur(Original, GaussianMat, new Size(_ValGaussianBlur[_GaussianBlur], _ValGaussianBlur[_GaussianBlur]), 0, 0, BorderType.Default);
            return GaussianMat;
        }

        /// <summary>
        /// Step 1 gives aperture 1, and step 50 gives 99.
        /// </summary>
        public Mat GetMedianBlurImage(Mat Original)
        {
            if (_ValMedianBlur[_MedianBlur] == 0)
                return Original;
            Mat MedianMat = new Mat();
            CvInvoke.MedianBlur(Original, MedianMat, _ValMedianBlur[_MedianBlur]);
            return MedianMat;
        }

        /// <summary>
        /// Indexes the odd-size table with the caller's value directly, without the Laplacian
        /// property's 0..16 clamp; only 0 is treated as off.
        /// </summary>
        internal Mat GetLaplacianImage(Mat Original, int Laplacian)
        {
            if (Laplacian == 0)
                return Original;
            Mat LaplacianMat = new Mat();
            CvInvoke.Laplacian(Original, LaplacianMat, DepthType.Default, _ValLaplacian[Laplacian], 1.0, 0.0, BorderType.Default);
            return LaplacianMat;
        }

        /// <summary>
        /// The clamp to 0..16 limits the aperture to 1..31; for example, step 2 gives aperture 3.
        /// </summary>
        public Mat GetLaplacianImage(Mat Original)
        {
            if (_ValLaplacian[_Laplacian] == 0)
                return Original;
            Mat LaplacianMat = new Mat();
            CvInvoke.Laplacian(Original, LaplacianMat, DepthType.Default, _ValLaplacian[_Laplacian], 1.0, 0.0, BorderType.Default);
            return LaplacianMat;
        }
        /// <summary>
        /// Uses a square rectangular element of MorphologySize, and the operation number is cast to
        /// MorphOp without a lookup table.
        /// </summary>
        public Mat GetMorphology(Mat Original)
        {
            if (Morphology == -1)
                return Original;
            Mat MorphMat = new Mat();
            Mat element = CvInvoke.GetStructuringElement(ElementShape.Rectangle
                 , new Size(MorphologySize, MorphologySize), new Point(-1, -1));
            CvInvoke.MorphologyEx(Original, MorphMat, (MorphOp)Morphology, element, new Point(-1, -1), MorphologyIterations, BorderType.Default, new MCvScalar(1));
            return MorphMat;
        }

        /// <summary>
        /// Computes each pixel as pixel*Alpha + Beta at the source depth; for example, a byte 100
        /// with Alpha 1.5 and Beta 10 becomes 160, and byte results saturate at 255. Alpha 0 with a
        /// nonzero Beta still runs, and every pixel then becomes Beta.
        /// </summary>
        public Mat GetImageContrast(Mat Original)
        {
            if (Alpha == 0 && Beta == 0)
                return Original;
            Mat AlphaBetaMat = new Mat();
            Original.ConvertTo(AlphaBetaMat, DepthType.Default, _Alpha, _Beta);
            return AlphaBetaMat;
        }

        /// <summary>
        /// With ErodeAnchor 1, dilating after eroding with the same element and count makes the
        /// result a morphological opening.
        /// </summary>
        public Mat GetErodeImage(Mat Original)
        {
            if (Erode == 0)
                return Original;
            Mat ErodeMat = new Mat();
            Mat element = _GetMatElement(ErodeType);
            CvInvoke.Erode(Original, ErodeMat, element, new Point(-1, -1), Erode, BorderType.Default, new MCvScalar(1));
            if (ErodeAnchor > 0)
                CvInvoke.Dilate(ErodeMat, ErodeMat, element, new Point(-1, -1), Erode, BorderType.Default, new MCvScalar(1)); 
            return ErodeMat;
        }
        /// <summary>
        /// Maps the 1-based type to _StruErodeDilate[type - 1]; 0 returns null and no element is
        /// built.
        /// </summary>
        private Mat _GetMatElement(int _Type)
        {
            if (_Type == 0 || _Type > 12)
                return null;
            ElementShape shape = _StruErodeDilate[_Type - 1].Shape;
            int size = _StruErodeDilate[_Type - 1].Size;
            return CvInvoke.GetStructuringElement(shape, new Size(size, size), new Point(-1, -1));
        }
        /// <summary>
        /// Mirrors GetErodeImage: with DilateAnchor 1, eroding after dilating makes the result a
        /// closing.
        /// </summary>
        public Mat GetDilateImage(Mat Original)
        {
            if (Dilate == 0)
                return Original;
            Mat DilateMat = new Mat();
            Mat element = _GetMatElement(DilateType);
            CvInvoke.Dilate(Original, DilateMat, element, new Point(-1, -1), Dilate, BorderType.Default, new MCvScalar(1));
            if(DilateAnchor > 0)
                CvInvoke.Erode(DilateMat, DilateMat, element, new Point(-1, -1), Dilate, BorderType.Default, new MCvScalar(1)); 
            return DilateMat;
        }

        /// <summary>
        /// Box filter of Blur x Blur; the anchor (0,0) is the kernel's top-left corner rather than
        /// its centre.
        /// </summary>
        public Mat GetBlurImage(Mat Original)
        {
            if (Blur == 0)
                return Original;
            Mat BlurMat = new Mat();
            CvInvoke.Blur(Original, BlurMat, new Size(Blur, Blur), new Point(0, 0), BorderType.Default);
            return BlurMat;
        }
        private Mat _GetThresholdImageHSV(Mat Original)
        {
            return PxVisionUtility.PxGeneral.GetThresholdImageHSV(Original, ThreSholdHmin, ThreSholdHmax, ThreSholdSmin, ThreSholdSmax, ThreSholdVmin, ThreSholdVmax);
        }
        private Mat _GetThresholdImageRGB(Mat Original)
        {
            return PxVisionUtility.PxGeneral.GetThresholdImageRGB(Original, ThreSholdRmin, ThreSholdRmax, ThreSholdGmin, ThreSholdGmax, ThreSholdBmin, ThreSholdBmax);
        }
        /// <summary>
        /// A colour range threshold may run first (RGB for GrayImage 0, HSV for 3), and its result
        /// then goes through the ThresholdPtr stage, which is skipped at -1.
        /// </summary>
        public Mat GetThresholdImage(Mat Original)
        {
            if (GrayImage == 0)
                Original = _GetThresholdImageRGB(Original);
            if (GrayImage == 3)
                Original = _GetThresholdImageHSV(Original);
            if (ThresholdPtr == -1)
                return Original;
            Mat ThresholdMat = new Mat();
            // Indexes 0..6 run a global threshold at ThreSholdValue with ThreSholdMaxValue as the
            // output value.
            if (ThresholdPtr < 7)
                CvInvoke.Threshold(Original, ThresholdMat, ThreSholdValue, ThreSholdMaxValue, TypeThreShold[ThresholdPtr]);
            else
            {
                // Adaptive threshold needs an odd block size of at least 3, so an odd max value is
                // used as is, an even one is reduced by one, and anything below 3 is raised to 3;
                // for example 240 becomes 239, and 2 becomes 3. ThreSholdValue is the output value
                // here and AdaptiveParam1 the constant subtracted.
                int Diff = 0b_0000_0001, _TempAdaptive;
                if ((((int)_ThreSholdMaxValue) & Diff) == 1)
                    _TempAdaptive = (int)_ThreSholdMaxValue;
                else
                    _TempAdaptive = (int)(_ThreSholdMaxValue - 1);
                if (_TempAdaptive < 3)
                    _TempAdaptive = 3;
                CvInvoke.AdaptiveThreshold(Original, ThresholdMat, ThreSholdValue, _TypeAdaptive[ThresholdPtr - 7], TypeThreShold[ThresholdPtr], _TempAdaptive, _AdaptiveParam1);
                
            }
            return ThresholdMat;
        }
        public Mat GetCannyImage(Mat Original, double ThreShold1, double ThreShold2)
        {
            return _GetCannyImage(Original, ThreShold1, ThreShold2);
        }
        public Mat GetCannyImage(Mat Original)
        {
            return _GetCannyImage(Original, CannyThreShold1, CannyThreShold2);
        }
        /// <summary>
        /// Runs only when at least one threshold is positive, with a 3x3 Sobel aperture and the L1
        /// gradient norm.
        /// </summary>
        private Mat _GetCannyImage(Mat Original, double _ThreShold1, double _ThreShold2)
        {
            if (_ThreShold1 > 0 || _ThreShold2 > 0)
            {
                Mat CannyMat = new Mat();
                CvInvoke.Canny(Original, CannyMat, _ThreShold1, _ThreShold2, 3, false);
                return CannyMat;
            }
            return Original;
        }
        /// <summary>
        /// ThresholdPtr 2 selects Otsu, and every other filter is set to its off value, so with
        /// GrayImage at 0 the chain still runs the RGB range threshold and an Otsu threshold.
        /// </summary>
        public void SetDefault()
        {
            Blur = 0;
            Erode = 0;
            Dilate = 0;
            GaussianBlur = 0;
            ThreSholdValue = 237;
            ThreSholdMaxValue = 240;
            ThresholdPtr = 2;
            MedianBlur = 0;
            Laplacian = 0;
            Gamma = 0;
            Alpha = 0;
            Beta = 0;
            AdaptiveParam1 = 0;
            EqualizeHist = -1;
            Morphology = -1;
        }
        /// <summary>
        /// Threshold1 is set above Threshold2, and OpenCV uses the larger of the two as the high
        /// hysteresis threshold.
        /// </summary>
        public void SetCannyDefault()
        {
            CannyThreShold1 = 71;
            CannyThreShold2 = 69;
        }
        /// <summary>
        /// Fills indexes 1..30 with 1, 3, ..., 59, which fits the 31-entry array exactly.
        /// </summary>
        private void _SetValGaussianBlur()
        {
            _ValGaussianBlur[0] = 0;
            for (int i = 1, Val = 1; Val < 60; Val += 2, i++)
                _ValGaussianBlur[i] = Val;
        }
        /// <summary>
        /// The loop stops when the value reaches the array length, so only indexes 1..50 are
        /// filled, with 1..99.
        /// </summary>
        private void _SetValLaplacian()
        {
            _ValLaplacian[0] = 0;
            for (int i = 1, Val = 1; Val < _ValLaplacian.Length; Val += 2, i++)
                _ValLaplacian[i] = Val;
        }
        private void _SetValMedianBlur()
        {
            _ValMedianBlur[0] = 0;
            for (int i = 1, Val = 1; Val < this._ValMedianBlur.Length; Val += 2, i++)
                _ValMedianBlur[i] = Val;
        }
        /// <summary>
        /// Adaptive entries come in pairs: 7 Gaussian/Binary, 8 Mean/Binary, 9 Gaussian/BinaryInv,
        /// 10 Mean/BinaryInv.
        /// </summary>
        private void _SetTypeThreShold()
        {
            TypeThreShold[0] = ThresholdType.Binary;
            TypeThreShold[1] = ThresholdType.BinaryInv;
            TypeThreShold[2] = ThresholdType.Otsu;
            TypeThreShold[3] = ThresholdType.ToZero;
            TypeThreShold[4] = ThresholdType.ToZeroInv;
            TypeThreShold[5] = ThresholdType.Triangle;
            TypeThreShold[6] = ThresholdType.Trunc;
            TypeThreShold[7] = ThresholdType.Binary;
            TypeThreShold[8] = ThresholdType.Binary;
            TypeThreShold[9] = ThresholdType.BinaryInv;
            TypeThreShold[10] = ThresholdType.BinaryInv;
            _TypeAdaptive[0] = AdaptiveThresholdType.GaussianC;
            _TypeAdaptive[1] = AdaptiveThresholdType.MeanC;
            _TypeAdaptive[2] = AdaptiveThresholdType.GaussianC;
            _TypeAdaptive[3] = AdaptiveThresholdType.MeanC;
        }
        ///PARA guardar y cargar configuraciones
        public XmlElement GetConfig(XmlDocument _Doc)
        {
            // Builds one "Filtering" element. Doubles use MyPxCore.NewProvider so that LoadConfig,
            // which parses with the same provider, reads them back exactly; integers and bytes use
            // the default ToString.
            XmlElement XmlCfgFiltro = _Doc.CreateElement("Filtering");
            // Saves the Gaussian step index, not the kernel size it maps to.
            PxVisionUtility.PxGeneral.CreateElement(_Doc, XmlCfgFiltro, "Gaussian", _GaussianBlur);
            PxVisionUtility.PxGeneral.CreateElement(_Doc, XmlCfgFiltro, "Blur", _Blur);
            PxVisionUtility.PxGeneral.CreateElement(_Doc, XmlCfgFiltro, "MedianBlur", MedianBlur);
            PxVisionUtility.PxGeneral.CreateElement(_Doc, XmlCfgFiltro, "Laplacian", Laplacian);
            PxVisionUtility.PxGeneral.CreateElement(_Doc, XmlCfgFiltro, "Erode", Erode);
            PxVisionUtility.PxGeneral.CreateElement(_Doc, XmlCfgFiltro, "ErodeType", ErodeType);
            PxVisionUtility.PxGeneral.CreateElement(_Doc, XmlCfgFiltro, "ErodeAnchor", ErodeAnchor);
            PxVisionUtility.PxGeneral.CreateElement(_Doc, XmlCfgFiltro, "Dilate", Dilate);
            PxVisionUtility.PxGeneral.CreateElement(_Doc, XmlCfgFiltro, "DilateType", DilateType);
            PxVisionUtility.PxGeneral.CreateElement(_Doc, XmlCfgFiltro, "DilateAnchor", DilateAnchor);
            PxVisionUtility.PxGeneral.CreateElement(_Doc, XmlCfgFiltro, "EqualizeHist", EqualizeHist);
            XmlElement XmlMorpho = _Doc.CreateElement("Morphology");
            XmlMorpho.SetAttribute("Type", Morphology.ToString());
            XmlMorpho.SetAttribute("Size", MorphologySize.ToString());
            XmlMorpho.SetAttribute("Iterations", MorphologyIterations.ToString());
            XmlCfgFiltro.AppendChild(XmlMorpho);
            PxVisionUtility.PxGeneral.CreateElement(_Doc, XmlCfgFiltro, "Gamma", Gamma);
            PxVisionUtility.PxGeneral.CreateElement(_Doc, XmlCfgFiltro, "GrayImage", GrayImage);
            XmlElement XmlThreSholds = _Doc.CreateElement("ThresHold");
            XmlThreSholds.SetAttribute("Type", ThresholdPtr.ToString());
            XmlThreSholds.SetAttribute("ThreSholdValue", ThreSholdValue.ToString(MyPxCore.NewProvider));
            XmlThreSholds.SetAttribute("ThreSholdMaxValue", ThreSholdMaxValue.ToString(MyPxCore.NewProvider));
            XmlThreSholds.SetAttribute("AdaptiveParam1", AdaptiveParam1.ToString());
            XmlThreSholds.SetAttribute("ThreSholdRmin", ThreSholdRmin.ToString());
            XmlThreSholds.SetAttribute("ThreSholdRmax", ThreSholdRmax.ToString());
            XmlThreSholds.SetAttribute("ThreSholdGmin", ThreSholdGmin.ToString());
            XmlThreSholds.SetAttribute("ThreSholdGmax", ThreSholdGmax.ToString());
            XmlThreSholds.SetAttribute("ThreSholdBmin", ThreSholdBmin.ToString());
            XmlThreSholds.SetAttribute("ThreSholdBmax", ThreSholdBmax.ToString());
            XmlThreSholds.SetAttribute("ThreSholdHmin", ThreSholdHmin.ToString());
            XmlThreSholds.SetAttribute("ThreSholdHmax", ThreSholdHmax.ToString());
            XmlThreSholds.SetAttribute("ThreSholdSmin", ThreSholdSmin.ToString());
            XmlThreSholds.SetAttribute("ThreSholdSmax", ThreSholdSmax.ToString());
            XmlThreSholds.SetAttribute("ThreSholdVmin", ThreSholdVmin.ToString());
            XmlThreSholds.SetAttribute("ThreSholdVmax", ThreSholdVmax.ToString());
            XmlCfgFiltro.AppendChild(XmlThreSholds);
            XmlElement XmlCanny = _Doc.CreateElement("Canny");
            XmlCanny.SetAttribute("CannyThreShold1", CannyThreShold1.ToString(MyPxCore.NewProvider));
            XmlCanny.SetAttribute("CannyThreShold2", CannyThreShold2.ToString(MyPxCore.NewProvider));
            XmlCfgFiltro.AppendChild(XmlCanny);
            XmlElement XmlAlphaBeta = _Doc.CreateElement("ImageContrast");
            XmlAlphaBeta.SetAttribute("Alpha", Alpha.ToString(MyPxCore.NewProvider));
            XmlAlphaBeta.SetAttribute("Beta", Beta.ToString());
            XmlCfgFiltro.AppendChild(XmlAlphaBeta);
            // Saves the order of the chain as original indexes, in the form LoadConfig reads back
            // into NewFilterPosition.
            string Value = _GetCurrenteFilterPosition();
            XmlElement XmlPuntFilters = _Doc.CreateElement("FilterPosition");
            XmlPuntFilters.SetAttribute("Value", Value);
            XmlCfgFiltro.AppendChild(XmlPuntFilters);
            return XmlCfgFiltro;
        }

        /// <summary>
        /// Each value goes through its clamping setter, so out-of-range values in a file are pulled
        /// into range. Elements outside the try blocks are required: if one is missing, the
        /// exception reaches the caller and later settings stay as they were.
        /// </summary>
        public PxCore.PxVisionError LoadConfig(XmlNode _All)
        {
            XmlNode XmlCfgFiltro = _All.SelectSingleNode("Filtering");
            GaussianBlur = PxVisionUtility.PxGeneral.GetElementI(XmlCfgFiltro, "Gaussian");
            Blur = PxVisionUtility.PxGeneral.GetElementI(XmlCfgFiltro, "Blur");
            MedianBlur = PxVisionUtility.PxGeneral.GetElementI(XmlCfgFiltro, "MedianBlur");
            Laplacian = PxVisionUtility.PxGeneral.GetElementI(XmlCfgFiltro, "Laplacian");
            Erode = PxVisionUtility.PxGeneral.GetElementI(XmlCfgFiltro, "Erode");
            Dilate = PxVisionUtility.PxGeneral.GetElementI(XmlCfgFiltro, "Dilate");
            // A missing element or attribute ends this group and resets all four erode/dilate
            // options, including any already read.
            try
            {
                ErodeType = PxVisionUtility.PxGeneral.GetElementI(XmlCfgFiltro, "ErodeType");
                DilateType = PxVisionUtility.PxGeneral.GetElementI(XmlCfgFiltro, "DilateType");
                ErodeAnchor = PxVisionUtility.PxGeneral.GetElementI(XmlCfgFiltro, "ErodeAnchor");
                DilateAnchor = PxVisionUtility.PxGeneral.GetElementI(XmlCfgFiltro, "DilateAnchor");
            }
            catch
            {
                ErodeType = 0;
                DilateType = 0;
                DilateAnchor = 0;
                ErodeAnchor = 0;
            }
            // If any item here fails, all four fall back: no equalization, morphology off, size 5
            // and one iteration.
            try
            {
                EqualizeHist = PxVisionUtility.PxGeneral.GetElementI(XmlCfgFiltro, "EqualizeHist");
                XmlNode XmlMorpho = XmlCfgFiltro.SelectSingleNode("Morphology");
                Morphology = int.Parse(XmlMorpho.Attributes.GetNamedItem("Type").Value);
                MorphologySize = int.Parse(XmlMorpho.Attributes.GetNamedItem("Size").Value);
                MorphologyIterations = int.Parse(XmlMorpho.Attributes.GetNamedItem("Iterations").Value);
            }
            catch
            {
                EqualizeHist = -1;
                Morphology = -1;
                MorphologyIterations = 1;
                MorphologySize = 5;
            }
            Gamma = PxVisionUtility.PxGeneral.GetElementD(XmlCfgFiltro, "Gamma");
            GrayImage = PxVisionUtility.PxGeneral.GetElementI(XmlCfgFiltro, "GrayImage");
            XmlNode XmlThreSholds = XmlCfgFiltro.SelectSingleNode("ThresHold");
            ThresholdPtr = int.Parse(XmlThreSholds.Attributes.GetNamedItem("Type").Value);
            ThreSholdValue = double.Parse(XmlThreSholds.Attributes.GetNamedItem("ThreSholdValue").Value, MyPxCore.NewProvider);
            ThreSholdMaxValue = double.Parse(XmlThreSholds.Attributes.GetNamedItem("ThreSholdMaxValue").Value, MyPxCore.NewProvider);
            //Estos siguientes son los cargar en version anterior,
            //puede que ahora ya no carge
            try
            {
                AdaptiveParam1 = int.Parse(XmlThreSholds.Attributes.GetNamedItem("AdaptiveParam1").Value);
            }
            catch
            {
                AdaptiveParam1 = 0;
            }
            // Bytes parse only 0..255, so an out-of-range value also triggers the fallback: full
            // RGB ranges, and HSV with hue 0..44 and full S and V.
            try
            {
                ThreSholdRmin = byte.Parse(XmlThreSholds.Attributes.GetNamedItem("ThreSholdRmin").Value);
                ThreSholdRmax = byte.Parse(XmlThreSholds.Attributes.GetNamedItem("ThreSholdRmax").Value);
                ThreSholdGmin = byte.Parse(XmlThreSholds.Attributes.GetNamedItem("ThreSholdGmin").Value);
                ThreSholdGmax = byte.Parse(XmlThreSholds.Attributes.GetNamedItem("ThreSholdGmax").Value);
                ThreSholdBmin = byte.Parse(XmlThreSholds.Attributes.GetNamedItem("ThreSholdBmin").Value);
                ThreSholdBmax = byte.Parse(XmlThreSholds.Attributes.GetNamedItem("ThreSholdBmax").Value);
                ThreSholdHmin = int.Parse(XmlThreSholds.Attributes.GetNamedItem("ThreSholdHmin").Value);
                ThreSholdHmax= int.Parse(XmlThreSholds.Attributes.GetNamedItem("ThreSholdHmax").Value);
                ThreSholdSmin = byte.Parse(XmlThreSholds.Attributes.GetNamedItem("ThreSholdSmin").Value);
                ThreSholdSmax= byte.Parse(XmlThreSholds.Attributes.GetNamedItem("ThreSholdSmax").Value);
                ThreSholdVmin = byte.Parse(XmlThreSholds.Attributes.GetNamedItem("ThreSholdVmin").Value);
                ThreSholdVmax = byte.Parse(XmlThreSholds.Attributes.GetNamedItem("ThreSholdVmax").Value);
            }
            catch
            {
                ThreSholdBmin = ThreSholdGmin = ThreSholdRmin = 0;
                ThreSholdBmax = ThreSholdGmax = ThreSholdRmax = 255;
                ThreSholdHmin = ThreSholdSmin = ThreSholdVmin = 0;
                ThreSholdHmax = 44;
                ThreSholdVmax = ThreSholdSmax = 255;
            }
            XmlNode XmlCanny = XmlCfgFiltro.SelectSingleNode("Canny");
            CannyThreShold1 = double.Parse(XmlCanny.Attributes.GetNamedItem("CannyThreShold1").Value, MyPxCore.NewProvider);
            CannyThreShold2 = double.Parse(XmlCanny.Attributes.GetNamedItem("CannyThreShold2").Value, MyPxCore.NewProvider);
            XmlNode XmlAlphaBeta = XmlCfgFiltro.SelectSingleNode("ImageContrast");
            Alpha = double.Parse(XmlAlphaBeta.Attributes.GetNamedItem("Alpha").Value, MyPxCore.NewProvider);
            Beta = int.Parse(XmlAlphaBeta.Attributes.GetNamedItem("Beta").Value);
            // The order is applied only when the list has exactly twelve entries; _AdjFilter then
            // rebuilds the chain from the original delegates. A parse error here is ignored, and
            // the method still reports no error.
            try
            {
                XmlNode XmlPuntFilters = XmlCfgFiltro.SelectSingleNode("FilterPosition");
                string[] Punts = PxVisionUtility.PxGeneral.GetElementStringset(XmlPuntFilters, "Value")
                                                 .Split(new char[] { ',' });
                if (Punts.Length == NewFilterPosition.Length)
                {
                    for (int i = 0; i < NewFilterPosition.Length; i++)
                        NewFilterPosition[i] = int.Parse(Punts[i]);
                    _AdjFilter();
                }
            }
            catch
            {

            }
            return PxCore.PxVisionError.VisionNoError;
        }


    }
}
