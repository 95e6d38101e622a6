/*
 * Measures brightness inside configured image regions and checks each result against a percentage
 * range. PxBrightnessDetector adds itself to the core's TypesAcq list when constructed. LoadConfig
 * reads up to 20 PxBrightnessDetectorSet entries from XML, and GetConfig writes them back in the
 * same shape. GetBrightnessDetection converts the frame once and gives every set its own clone.
 * _GetBrightnessDetection then blanks the set's polygons, sums one channel over the region's
 * bounding box and records the visited points. From the summed value and point count,
 * GetBrightness derives a 0–100 score, and GetOk compares that score with ThMin and ThMax to
 * update the counters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Emgu.CV;
using System.Xml;
using PxVisionUtility;
using Emgu.CV.Util;
using Emgu.CV.Structure;

namespace NorreVo
{
    public class PxBrightnessDetector : PxCore.CfgI
    {
        #region Metodi  Costruttore
        readonly PxCore MyPxCore;
        /// <summary>
        /// The constructor registers the instance in MyPxCore.TypesAcq, so creating a detector is
        /// enough for the core to list it; SetDefault runs first.
        /// </summary>
        public PxBrightnessDetector(PxCore _MyPxCore)
        {
            MyPxCore = _MyPxCore;
            SetDefault();
            MyPxCore.TypesAcq.Add(this);
        }

        #endregion

        #region Proprietà Pubbliche
        /// <summary>
        /// LoadConfig replaces this list with a new one rather than clearing it, so a reference
        /// taken before a reload keeps pointing at the old sets.
        /// </summary>
        public List<PxBrightnessDetectorSet> BrightnessDetectorSet = new List<PxBrightnessDetectorSet>();

        /// <summary>
        /// Upper limit on sets read by LoadConfig; extra "Set" nodes beyond 20 are ignored without
        /// error.
        /// </summary>
        public int GetMaxCount => 20;
        #endregion

        #region Metodi Pubblici

        public void SetDefault()
        {
            return;
        }

        public PxCore.PxVisionError LoadConfig(XmlNode _All)
        {
            var nodesPar = _All.SelectSingleNode("BrightnessDetector");
            var xmlNodeSet = nodesPar.SelectSingleNode("BrightnessDetectorSet");
            XmlNodeList nodes = xmlNodeSet.SelectNodes("Set");
            // The list is replaced before parsing, so if a later set fails, the sets parsed before
            // it stay loaded and the method returns CfgLoadError.
            BrightnessDetectorSet = new List<PxBrightnessDetectorSet>();

            var mCount = nodes.Count;

            if (mCount > GetMaxCount) mCount = GetMaxCount;

            try
            {
                for (var i = 0; i < mCount; i++)
                {
                    var mSet = new PxBrightnessDetectorSet();

                    mSet.ThMin = PxGeneral.GetElementIset(nodes[i], "ThMin");

                    mSet.ThMax = PxGeneral.GetElementIset(nodes[i], "ThMax");

                    mSet.RgbChannel = PxGeneral.GetElementIset(nodes[i], "RgbChannel");

                    // TypeRegion holds a region type followed by its parameters, e.g.
                    // "1,100,80,10,0" as GetConfig writes it: type, then RegionPar[0..3].
                    var points = PxGeneral.GetElementStringset(nodes[i], "TypeRegion").Split(',');

                    int mRegionType;
                    double[] mRegionPar;

                    // GetTypeRegion rejects a malformed TypeRegion string, which aborts the whole
                    // load with CfgLoadError.
                    if (!MyPxCore.GetTypeRegion(points, out mRegionType, out mRegionPar)) return PxCore.PxVisionError.CfgLoadError;

                    // Copies into the set's existing RegionPar array instead of replacing it;
                    // GetConfig and _GetBrightnessDetection read indices 0 to 3.
                    mRegionPar.CopyTo(mSet.RegionPar, 0);

                    mSet.TypeRegion = mRegionType;

                    // A set may have any number of "Poly" children, including none; each becomes
                    // one contour that _DisablePoly fills before measuring.
                    var xmlNodesPoly = nodes[i].SelectNodes("Poly");

                    for (var j = 0; j < xmlNodesPoly.Count; j++)
                    {
                        // Value is a flat "x,y,x,y,..." list, the same format GetConfig produces.
                        var mPoints = PxGeneral.GetElementStringset(xmlNodesPoly[j], "Value").Split(',');

                        Point[] mPoint;

                        if (!MyPxCore.GetPolyPoints(mPoints, out mPoint)) return PxCore.PxVisionError.CfgLoadError;


                        VectorOfPoint contours = new VectorOfPoint();

                        contours.Push(mPoint);

                        mSet.Poly.Add(contours);
                    }

                    BrightnessDetectorSet.Add(mSet);


                }
            }
            catch
            {
                return PxCore.PxVisionError.CfgLoadError;
            }

            return PxCore.PxVisionError.VisionNoError;
        }

        /// <summary>
        /// Builds a BrightnessDetector element with one Set per entry, mirroring LoadConfig. The
        /// thresholds and channel become attributes, and each polygon becomes a Poly child.
        /// </summary>
        public XmlElement GetConfig(XmlDocument _Doc)
        {
            var nodePar = _Doc.CreateElement("BrightnessDetector");

            var xmlNodeSet = _Doc.CreateElement("BrightnessDetectorSet");

            for (var i = 0; i < BrightnessDetectorSet.Count; i++)
            {
                var mSetVal = _Doc.CreateElement("Set");

                xmlNodeSet.AppendChild(mSetVal);


                mSetVal.SetAttribute("ThMin", BrightnessDetectorSet[i].ThMin.ToString());

                mSetVal.SetAttribute("ThMax", BrightnessDetectorSet[i].ThMax.ToString());

                mSetVal.SetAttribute("RgbChannel", BrightnessDetectorSet[i].RgbChannel.ToString());

                // RegionPar values are formatted with MyPxCore.NewProvider; the integer polygon
                // coordinates below use the default ToString.
                var mPoints = BrightnessDetectorSet[i].TypeRegion + "," + BrightnessDetectorSet[i].RegionPar[0].ToString(MyPxCore.NewProvider) + "," + BrightnessDetectorSet[i].RegionPar[1].ToString(MyPxCore.NewProvider);

                mPoints = mPoints + "," + BrightnessDetectorSet[i].RegionPar[2].ToString(MyPxCore.NewProvider) + "," + BrightnessDetectorSet[i].RegionPar[3].ToString(MyPxCore.NewProvider);

                mSetVal.SetAttribute("TypeRegion", mPoints);

                for (var j = 0; j < BrightnessDetectorSet[i].Poly.Count; j++)
                {
                    var tmpPoint = BrightnessDetectorSet[i].Poly[j].ToArray();

                    var xmlNodeSetVal = _Doc.CreateElement("Poly");

                    mPoints = "";

                    string mComma = "";

                    // The separator starts empty, so points (3,4),(7,8) produce "3,4,7,8" with no
                    // leading comma.
                    for (var k = 0; k < tmpPoint.Length; k++)
                    {
                        mPoints = mPoints + mComma + tmpPoint[k].X.ToString() + "," + tmpPoint[k].Y.ToString();
                        mComma = ",";
                    }

                    xmlNodeSetVal.SetAttribute("Value", mPoints);

                    mSetVal.AppendChild(xmlNodeSetVal);
                }
            }

            nodePar.AppendChild(xmlNodeSet);

            return nodePar;
        }

        /// <summary>
        /// The image passed in is drawn on, so GetBrightnessDetection passes each set its own
        /// copy of the image.
        /// </summary>
        void _GetBrightnessDetection(Image<Bgr, Byte> _ColorImage, int _Index)
        {
            // For type 1 the region is a circle given by centre and radius in RegionPar[0..2]; any
            // other type is an axis-aligned rectangle in RegionPar[0..3].
            Rectangle mArea = new Rectangle();


            if (BrightnessDetectorSet[_Index].TypeRegion == 1)
            {
                PxGeneral.FillPolyCircle(ref _ColorImage, BrightnessDetectorSet[_Index]);

                // The circle's bounding square runs from centre minus radius. For example, centre
                // (100,80) with radius 10 gives X=90, Y=70, Width=Height=20.
                mArea.X = Convert.ToInt32(BrightnessDetectorSet[_Index].RegionPar[0] - BrightnessDetectorSet[_Index].RegionPar[2]);
                mArea.Y = Convert.ToInt32(BrightnessDetectorSet[_Index].RegionPar[1] - BrightnessDetectorSet[_Index].RegionPar[2]);
                mArea.Width = Convert.ToInt32(BrightnessDetectorSet[_Index].RegionPar[2] * 2);
                mArea.Height = mArea.Width;

            }
            else
            {
                mArea.X = Convert.ToInt32(BrightnessDetectorSet[_Index].RegionPar[0]);
                mArea.Y = Convert.ToInt32(BrightnessDetectorSet[_Index].RegionPar[1]);
                mArea.Width = Convert.ToInt32(BrightnessDetectorSet[_Index].RegionPar[2]);
                mArea.Height = Convert.ToInt32(BrightnessDetectorSet[_Index].RegionPar[3]);
            }
            // Polygons are filled before the sum, so their pixels are read after filling; the
            // points are still counted in PixelDetected.
            _DisablePoly(ref _ColorImage, _Index);
            int X, Y;

            int mValue = 0;



            BrightnessDetectorSet[_Index].PixelDetected.Clear();

            // Every pixel of the bounding box is summed and recorded, so for a circle the count is
            // Width×Height, e.g. 400 for radius 10. Pixels are read after FillPolyCircle has run.
            for (int j = 0; j < mArea.Height; j++)
            {
                for (int i = 0; i < mArea.Width; i++)
                {
                    X = mArea.X + i;
                    Y = mArea.Y + j;
                    mValue = mValue + PxGeneral.GetPixelGrayValue(_ColorImage, X, Y, BrightnessDetectorSet[_Index].RgbChannel);
                    BrightnessDetectorSet[_Index].PixelDetected.Add(new Point(X, Y));
                }
            }

            // Stores the raw channel sum; GetBrightness later divides it by PixelDetected.Count.
            BrightnessDetectorSet[_Index].Brightness = mValue;
        }

        /// <summary>
        /// Fills every polygon of the set with (0,0,0) on all three channels, so those pixels count
        /// as zero in the brightness sum.
        /// </summary>
        private void _DisablePoly(ref Image<Bgr, Byte> _BgrImage, int _Index)
        {
            var white = new MCvScalar(0, 0, 0);

            for (var i = 0; i < BrightnessDetectorSet[_Index].Poly.Count; i++) CvInvoke.FillConvexPoly(_BgrImage, BrightnessDetectorSet[_Index].Poly[i], white);
        }

        /// <summary>
        /// Returns null when no sets are configured; otherwise it returns a new array holding the
        /// same set objects, updated in place.
        /// </summary>
        public PxBrightnessDetectorSet[] GetBrightnessDetection(Mat Source)
        {


            if (BrightnessDetectorSet.Count == 0) return null;

            // The image is converted once; each set works on its own copy.
            Image<Bgr, Byte> mBgrImage = Source.ToImage<Bgr, Byte>();

            for (int i = 0; i < BrightnessDetectorSet.Count; i++)
            {

                // The using block disposes each clone once its set has been measured; mBgrImage
                // itself is only read.
                using (var mSetImage = mBgrImage.Clone()) _GetBrightnessDetection(mSetImage, i);

                // GetOk is evaluated after the measurement, so the counters reflect this frame's
                // result.
                if (BrightnessDetectorSet[i].GetOk)
                    BrightnessDetectorSet[i].TotalAcqOk++;
                else
                    BrightnessDetectorSet[i].TotalAcqErr++;
            }

            return BrightnessDetectorSet.ToArray();


        }

        #endregion
    }

    /// <summary>
    /// Per-region settings and results for brightness detection: thresholds, channel and region
    /// come from PxSet, while Brightness and PixelDetected are filled on each run.
    /// </summary>
    public class PxBrightnessDetectorSet : PxSet, PxCore.PxSetI
    {
        public PxBrightnessDetectorSet()
        {
            TotalAcqOk = TotalAcqErr = 0;
            PixelDetected = new List<Point>();
        }
        #region Proprietà Pubbliche
        /// <summary>
        /// True when the 0–100 score lies within ThMin..ThMax inclusive; with no points measured
        /// the score is 0, so it passes only if ThMin is 0 or less.
        /// </summary>
        public bool GetOk
        {
            get
            {

                var mBrightness = GetBrightness;

                if (mBrightness >= ThMin && mBrightness <= ThMax) return true;

                return false;
            }
        }

        public int GetBrightness
        {
            get
            {
                if (PixelDetected.Count == 0) return 0;
                // The division is between two ints and truncates before conversion: a sum of 25
                // 550 over 100 pixels gives 255, then 255*100/255 = 100.
                double BrightnessP = Brightness / PixelDetected.Count;

                BrightnessP = BrightnessP * 100 / 255;

                // Caps the score at 100 for channel values above 255.
                if (BrightnessP > 100) BrightnessP = 100;

                return Convert.ToInt32(BrightnessP);
            }
        }

        public int Brightness { get; set; }

        public List<Point> PixelDetected { get; internal set; }
        #endregion

        #region implementazione interfaccia
        /// <summary>
        /// Marks handle index 8 as unused with (-1,-1). Because it is declared with new, code
        /// holding a PxSet reference still calls the base version.
        /// </summary>
        public new Point[] GetHandlesCoordinates()
        {
            Point[] tmp = base.GetHandlesCoordinates();

            tmp[8] = new Point(-1, -1);

            return tmp;

        }
        /// <summary>
        /// Clears only the pass and fail counters; Brightness and PixelDetected are overwritten by
        /// the next measurement.
        /// </summary>
        public void ResetData()
        {
            TotalAcqErr = TotalAcqOk = 0;
        }
        #endregion
    }
}
