/*
 * Measures how much of each configured region falls inside a gray-level range, for up to 20 sets
 * kept in GrayDetectorSet and saved to or loaded from a GrayDetector XML node. GetGrayDetection
 * converts the source once. For each set it then clears the hits, works on a clone of the image,
 * blacks out the set's polygons, scans the region's rectangle and records the pixels whose channel
 * value is within range. Each PxGrayDetectorSet judges its result by comparing the hit percentage
 * with ThMin and ThMax, and counts it as an OK or error acquisition. The constructor registers the
 * detector in MyPxCore.TypesAcq.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.Structure;
using static NorreVo.PxCore;
using PxVisionUtility;
using System.Xml;
using Emgu.CV.Util;

namespace NorreVo
{
    public class PxGrayDetector : CfgI
    {
        private readonly PxCore MyPxCore;

        public List<PxGrayDetectorSet> GrayDetectorSet = new List<PxGrayDetectorSet>();

        public PxGrayDetector(PxCore _MyPxCore)
        {
            MyPxCore = _MyPxCore;
            SetDefault();
            MyPxCore.TypesAcq.Add(this);
        }
        /// <summary>
        /// LoadConfig reads at most this many sets, and any further Set nodes are ignored.
        /// </summary>
        public int GetMaxCount { get { return 20; } }

        public void SetDefault()
        {
        }
        public PxVisionError LoadConfig(XmlNode _All)
        {
            XmlNode _Node = _All.SelectSingleNode("GrayDetector");

            XmlNode _Children = _Node.SelectSingleNode("GrayDetectorSet");

            XmlNodeList NodeSets = _Children.SelectNodes("Set");
            // The list is replaced before parsing, so a load that fails partway leaves only the
            // sets parsed so far.
            GrayDetectorSet = new List<PxGrayDetectorSet>();
            int SetLoadCount = NodeSets.Count;
            if (SetLoadCount > GetMaxCount) SetLoadCount = GetMaxCount;
            // Any exception while parsing the sets is reported as CfgLoadError instead of being
            // propagated.
            try
            {
                for (int x = 0; x < SetLoadCount; x++)
                {
                    PxGrayDetectorSet NewSet = new PxGrayDetectorSet();
                    NewSet.GrayMinLevel = PxGeneral.GetElementBset(NodeSets[x], "GrayMinLevel");
                    NewSet.GrayMaxLevel = PxGeneral.GetElementBset(NodeSets[x], "GrayMaxLevel");
                    NewSet.ThMin= PxGeneral.GetElementIset(NodeSets[x], "ThMin");
                    NewSet.ThMax= PxGeneral.GetElementIset(NodeSets[x], "ThMax");
                    NewSet.RgbChannel= PxGeneral.GetElementIset(NodeSets[x], "RgbChannel");

                    // TypeRegion is a comma-separated string that MyPxCore.GetTypeRegion turns
                    // into a region type and its parameters. The parameters are copied into the
                    // set's existing RegionPar array from index 0. GetConfig writes this back as
                    // the type followed by four parameters.
                    string[] _Par = PxGeneral.GetElementStringset(NodeSets[x], "TypeRegion").Split(',');
                    int _Type;double[] _RegionPar;
                    if (!MyPxCore.GetTypeRegion(_Par, out _Type,out _RegionPar)) return PxVisionError.CfgLoadError;
                    _RegionPar.CopyTo(NewSet.RegionPar, 0);
                    NewSet.TypeRegion = _Type;

                    // Each Poly node's Value is a flat comma list of coordinates, x then y for
                    // each point, and it becomes one polygon.
                    XmlNodeList NodesPoly = NodeSets[x].SelectNodes("Poly");
                    for (int t = 0; t < NodesPoly.Count; t++)
                    {
                        _Par = PxGeneral.GetElementStringset(NodesPoly[t], "Value").Split(',');
                        Point[] _NewPoints;
                        if (!MyPxCore.GetPolyPoints(_Par, out _NewPoints)) return PxVisionError.CfgLoadError;
                        VectorOfPoint _Temp = new VectorOfPoint();
                        _Temp.Push(_NewPoints);
                        NewSet.Poly.Add(_Temp);
                    }
                    GrayDetectorSet.Add(NewSet);
                }

            }
            catch { return PxVisionError.CfgLoadError; }
            return PxVisionError.VisionNoError;
        }

        public XmlElement GetConfig(XmlDocument _Doc)
        {
            XmlElement _Node = _Doc.CreateElement("GrayDetector");
            XmlElement _Child, _Children;
            _Children = _Doc.CreateElement("GrayDetectorSet");
            for (int x = 0; x < GrayDetectorSet.Count; x++)
            {
                _Child = _Doc.CreateElement("Set");
                _Child.SetAttribute("GrayMinLevel",GrayDetectorSet[x].GrayMinLevel.ToString());
                _Child.SetAttribute("GrayMaxLevel",GrayDetectorSet[x].GrayMaxLevel.ToString());
                _Child.SetAttribute("ThMin",GrayDetectorSet[x].ThMin.ToString());
                _Child.SetAttribute("ThMax",GrayDetectorSet[x].ThMax.ToString());
                _Child.SetAttribute("RgbChannel", GrayDetectorSet[x].RgbChannel.ToString());
                // The region parameters are formatted with MyPxCore.NewProvider, while the other
                // attributes use plain ToString.
                string _Par = GrayDetectorSet[x].TypeRegion.ToString() + "," +
                    GrayDetectorSet[x].RegionPar[0].ToString(MyPxCore.NewProvider) + "," +
                    GrayDetectorSet[x].RegionPar[1].ToString(MyPxCore.NewProvider) + "," +
                    GrayDetectorSet[x].RegionPar[2].ToString(MyPxCore.NewProvider) + "," +
                    GrayDetectorSet[x].RegionPar[3].ToString(MyPxCore.NewProvider);
                _Child.SetAttribute("TypeRegion", _Par);
                for (int t = 0; t < GrayDetectorSet[x].Poly.Count; t++)
                {
                    Point[] _Points = GrayDetectorSet[x].Poly[t].ToArray();
                    XmlElement _Polys = _Doc.CreateElement("Poly");
                    // _semicolon starts empty and becomes a comma after the first point, so the
                    // points (1,2) and (3,4) give "1,2,3,4" with no leading separator.
                    _Par = ""; string _semicolon = "";
                    for (int i = 0; i < _Points.Length; i++)
                    {
                        _Par += _semicolon + _Points[i].X.ToString() + "," + _Points[i].Y.ToString();
                        _semicolon = ",";
                    }
                    _Polys.SetAttribute("Value", _Par);
                    _Child.AppendChild(_Polys);
                }
                _Children.AppendChild(_Child);
            }
            _Node.AppendChild(_Children);
            return _Node;
        }
        /// <summary>
        /// Adds to the set's PixelsDetected every pixel of its region rectangle whose value on
        /// RgbChannel lies within GrayMinLevel..GrayMaxLevel.
        /// </summary>
        private void _GetGrayDetection(Image<Bgr, byte> _ColorImage, int _Index)
        {
            int _XPixel, _YPixel;
            Rectangle _AreaPixelsCenter = new Rectangle();
            // Type 1 treats RegionPar[0] and [1] as a centre and [2] as a radius, and scans the
            // enclosing square. A centre of (100, 80) with radius 20 gives X 80, Y 60, and a width
            // and height of 40.
            if (GrayDetectorSet[_Index].TypeRegion == 1)
            {
                PxGeneral.FillPolyCircle(ref _ColorImage, GrayDetectorSet[_Index]);
                _AreaPixelsCenter.X = Convert.ToInt32(GrayDetectorSet[_Index].RegionPar[0] - GrayDetectorSet[_Index].RegionPar[2]);
                _AreaPixelsCenter.Y = Convert.ToInt32(GrayDetectorSet[_Index].RegionPar[1] - GrayDetectorSet[_Index].RegionPar[2]);
                _AreaPixelsCenter.Width = Convert.ToInt32(GrayDetectorSet[_Index].RegionPar[2] * 2.0);
                _AreaPixelsCenter.Height = _AreaPixelsCenter.Width;
            }
            else
            {
                // Other types read RegionPar as x, y, width and height. Convert.ToInt32 rounds to
                // the nearest integer, with halves going to even.
                _AreaPixelsCenter.X = Convert.ToInt32(GrayDetectorSet[_Index].RegionPar[0]);
                _AreaPixelsCenter.Y = Convert.ToInt32(GrayDetectorSet[_Index].RegionPar[1]);
                _AreaPixelsCenter.Width = Convert.ToInt32(GrayDetectorSet[_Index].RegionPar[2]);
                _AreaPixelsCenter.Height = Convert.ToInt32(GrayDetectorSet[_Index].RegionPar[3]);
            }
            // The exclusion polygons are painted black before the scan, so their pixels are read
            // after masking.
            _DisablePoly(ref _ColorImage,_Index);
            for (int y = 0; y < _AreaPixelsCenter.Height; y++)
            {
                for (int x = 0; x < _AreaPixelsCenter.Width; x++)
                {
                    _XPixel = _AreaPixelsCenter.X + x; _YPixel = _AreaPixelsCenter.Y + y;
                    // Values are read through PxGeneral.GetPixelGrayValue on the set's RgbChannel,
                    // and both limits are inclusive.
                    int _PixelColor = PxGeneral.GetPixelGrayValue(_ColorImage, _XPixel, _YPixel, GrayDetectorSet[_Index].RgbChannel);
                    if (_PixelColor >= GrayDetectorSet[_Index].GrayMinLevel && _PixelColor <= GrayDetectorSet[_Index].GrayMaxLevel)
                        GrayDetectorSet[_Index].PixelsDetected.Add(new Point(_XPixel, _YPixel));
                }

            }
        }
        /// <summary>
        /// Draws into the image passed in, so GetGrayDetection passes each set its own copy of
        /// the image.
        /// </summary>
        private void _DisablePoly(ref Image<Bgr, byte> _BgrImage, int _Index)
        {
            for(int i = 0; i < GrayDetectorSet[_Index].Poly.Count; i++)
                CvInvoke.FillConvexPoly(_BgrImage, GrayDetectorSet[_Index].Poly[i],
                    new MCvScalar(0, 0, 0));
        }
        public PxGrayDetectorSet[] GetGrayDetection(Mat Source)
        {
            // With no sets, the result is null, not an empty array.
            if (GrayDetectorSet.Count == 0) return null;
            // The image is converted once; each set draws on its own copy, so masks never reach
            // a later set.
            Image<Bgr, byte> _ColorImage = Source.ToImage<Bgr, byte>(false);
            for (int t = 0; t < GrayDetectorSet.Count; t++)
            {
                // PixelsDetected is cleared before each pass, so hits never accumulate across
                // calls.
                GrayDetectorSet[t].PixelsDetected = new List<Point>();
                using (var _SetImage = _ColorImage.Clone()) _GetGrayDetection(_SetImage, t);
                // GetOk is read after the scan, so the counters reflect this pass's percentage.
                if (GrayDetectorSet[t].GetOk) GrayDetectorSet[t].TotalAcqOk++;
                else GrayDetectorSet[t].TotalAcqErr++;
            }
            // The array is new, but it holds the same set objects as GrayDetectorSet.
            return GrayDetectorSet.ToArray();
        }
    }

    /// <summary>
    /// A single gray-detection area: region and threshold settings from PxSet, plus the gray range,
    /// the latest pixel hits and the pass/fail rule.
    /// </summary>
    public class PxGrayDetectorSet : PxSet, PxSetI
    {
        public PxGrayDetectorSet()
        {
            GrayMinLevel = 10;
            GrayMaxLevel = 200;
            TotalAcqOk = TotalAcqErr = 0;
            PixelsDetected = new List<Point>();
        }

        public List<Point> PixelsDetected { get; internal set; }
        public byte GrayMinLevel { get; set; }
        public byte GrayMaxLevel { get; set; }

        /// <summary>
        /// True when the detected percentage lies within ThMin..ThMax inclusive. It is recomputed
        /// on every read.
        /// </summary>
        public bool GetOk
        {
            get
            {
                double _Percentage = GetPixelDetectedPercentage();
                if (_Percentage >= ThMin && _Percentage <= ThMax) return true;
                else return false;
            }
        }

        public double GetPixelDetectedPercentage()
        {
            // Pixel count times 100, divided by the area from GetAreaRegionOk. For example, 400
            // hits in an area of 1600 give 25.
            double _Area = GetAreaRegionOk();
            return PixelsDetected.Count * 100 / _Area;
        }

        /// <summary>
        /// Declared with new, so this version runs only when called through a PxGrayDetectorSet
        /// reference. It blanks handle 8 to (-1, -1).
        /// </summary>
        public new Point[] GetHandlesCoordinates()
        {
            Point[] _Handles = base.GetHandlesCoordinates();
            _Handles[8] = new Point(-1, -1);
            return _Handles;
        }

        /// <summary>
        /// Only the counters are cleared. PixelsDetected stays until the next GetGrayDetection.
        /// </summary>
        public void ResetData()
        {
            TotalAcqErr = TotalAcqOk = 0;
        }
    }
}
