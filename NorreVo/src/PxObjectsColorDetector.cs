/*
 * Finds colored objects in a camera frame for each configured color set, and saves and restores
 * those sets as XML. LoadConfig builds up to 20 PxObjectsColorDetectorSet entries from "Set"
 * nodes, and GetConfig writes them back in the same layout. GetObjectsColorDetection converts the
 * frame to BGR once. Then, for each set, it thresholds the frame in HSV or RGB, optionally crops
 * it to the set's Region and adds a border, finds contours and hands them to
 * PxGeneral.GetObjectsAreaDetected. Results, the GetOk flag and the ok/error counters live on the
 * set objects themselves, so the returned array shares state with ObjectsColorDetectorSet.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using PxVisionUtility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using static NorreVo.PxCore;
using static NorreVo.PxObiectsSet;

namespace NorreVo
{

    /// <summary>
    /// Component for the detection and location of objects by color within an image.
    /// </summary>
    public class PxObjectsColorDetector : CfgI
    {
        /// <summary>
        /// Owning core; GetConfig uses its NewProvider to format hue values.
        /// </summary>
        private readonly PxCore MyPxCore;
        /// <summary>
        /// One entry per color to look for. LoadConfig replaces the whole list, and detection
        /// reaches each entry by its position in the list.
        /// </summary>
        public List<PxObjectsColorDetectorSet> ObjectsColorDetectorSet = new List<PxObjectsColorDetectorSet>();
        public PxObjectsColorDetector(PxCore _MyPxCore)
        {
            MyPxCore = _MyPxCore;
            SetDefault();
            // Adds this detector to the core's TypesAcq list, so each new instance is registered
            // once, at construction.
            MyPxCore.TypesAcq.Add(this);
        }
        /// <summary>
        /// Upper bound on the number of sets LoadConfig reads. Set nodes beyond 20 are ignored, not
        /// rejected.
        /// </summary>
        public int GetMaxCount => 20;
        public PxBorder Border { get; set; }
        public void SetDefault()
        {
        }

        public PxVisionError LoadConfig(XmlNode _All)
        {
            // Expects the path ObjectsColorDetector/ObjectsColorDetectorSet/Set under the given
            // node, the same nesting that GetConfig produces.
            XmlNode All = _All.SelectSingleNode("ObjectsColorDetector");
            XmlNode DetectorSetNode = All.SelectSingleNode("ObjectsColorDetectorSet");
            XmlNodeList SetNodes = DetectorSetNode.SelectNodes("Set");
            // The list is replaced before parsing starts, so a load that fails partway leaves only
            // the sets completed before the failure.
            ObjectsColorDetectorSet = new List<PxObjectsColorDetectorSet>();
            int SetNodeCount = SetNodes.Count;
            // With 25 Set nodes, SetNodeCount becomes 20 and the last five nodes are skipped.
            if (SetNodeCount > GetMaxCount)
                SetNodeCount = GetMaxCount;
            try
            {
                for (int i = 0; i < SetNodeCount; i++)
                {
                    PxObjectsColorDetectorSet _ObjectsColorDetectorSet = new PxObjectsColorDetectorSet();
                    // Hue bounds are read as doubles, and saturation and value bounds as integers.
                    // A failure reading any of these, or the area bounds below, reaches the outer
                    // catch and fails the whole load.
                    _ObjectsColorDetectorSet.HminValue = PxGeneral.GetElementDset(SetNodes[i], "HminValue");
                    _ObjectsColorDetectorSet.HmaxValue = PxGeneral.GetElementDset(SetNodes[i], "HmaxValue");
                    _ObjectsColorDetectorSet.SminValue = PxGeneral.GetElementIset(SetNodes[i], "SminValue");
                    _ObjectsColorDetectorSet.SmaxValue = PxGeneral.GetElementIset(SetNodes[i], "SmaxValue");
                    _ObjectsColorDetectorSet.VminValue = PxGeneral.GetElementIset(SetNodes[i], "VminValue");
                    _ObjectsColorDetectorSet.VmaxValue = PxGeneral.GetElementIset(SetNodes[i], "VmaxValue");
                    // Detection mode and the RGB bounds are optional as a group. If any one of
                    // them is missing or unreadable, the catch overwrites all seven, falling back
                    // to HSV mode (0) with the full 0–255 range on every RGB channel, even for
                    // values that were read successfully before the failure.
                    try
                    {
                        _ObjectsColorDetectorSet.DetectionMode = PxGeneral.GetElementIset(SetNodes[i], "DetectionMode");
                        _ObjectsColorDetectorSet.RminValue = PxGeneral.GetElementIset(SetNodes[i], "RminValue");
                        _ObjectsColorDetectorSet.RmaxValue = PxGeneral.GetElementIset(SetNodes[i], "RmaxValue");
                        _ObjectsColorDetectorSet.GminValue = PxGeneral.GetElementIset(SetNodes[i], "GminValue");
                        _ObjectsColorDetectorSet.GmaxValue = PxGeneral.GetElementIset(SetNodes[i], "GmaxValue");
                        _ObjectsColorDetectorSet.BminValue = PxGeneral.GetElementIset(SetNodes[i], "BminValue");
                        _ObjectsColorDetectorSet.BmaxValue = PxGeneral.GetElementIset(SetNodes[i], "BmaxValue");
                    }
                    catch
                    {
                        _ObjectsColorDetectorSet.DetectionMode=0;
                        _ObjectsColorDetectorSet.RmaxValue = 255;
                        _ObjectsColorDetectorSet.RminValue = 0;
                        _ObjectsColorDetectorSet.GmaxValue = 255;
                        _ObjectsColorDetectorSet.GminValue = 0;
                        _ObjectsColorDetectorSet.BmaxValue = 255;
                        _ObjectsColorDetectorSet.BminValue = 0;
                    }
                    // Area limits are required; unlike the shape fields that follow, they have no
                    // fallback.
                    _ObjectsColorDetectorSet.MinAreaDetected = PxGeneral.GetElementIset(SetNodes[i], "MinAreaDetected");
                    _ObjectsColorDetectorSet.MaxAreaDetected = PxGeneral.GetElementIset(SetNodes[i], "MaxAreaDetected");
                    // Shape filters are optional. A failure in width, height, diameter or AreaType
                    // runs the catch, which zeroes the shape fields and sets AreaType to Free.
                    try
                    {
                        _ObjectsColorDetectorSet.RectWidthDetected = PxGeneral.GetElementIset(SetNodes[i], "RectWidthDetected");
                        _ObjectsColorDetectorSet.RectHeightDetected = PxGeneral.GetElementIset(SetNodes[i], "RectHeightDetected");
                        // RectTolerance, and the per-axis tolerances below, each have their own
                        // empty catch. A missing one keeps whatever value the new set already
                        // holds and does not trigger the shape-wide reset.
                        try
                        {
                            _ObjectsColorDetectorSet.RectTolerance = PxGeneral.GetElementIset(SetNodes[i], "RectTolerance");
                        }
                        catch
                        {

                        }
                        try
                        {
                            _ObjectsColorDetectorSet.RectWidthTolerance = PxGeneral.GetElementIset(SetNodes[i], "RectWidthTolerance");
                            _ObjectsColorDetectorSet.RectHeightTolerance = PxGeneral.GetElementIset(SetNodes[i], "RectHeightTolerance");
                        }
                        catch
                        {

                        }
                        // When a Set carries the attribute spelled "CircleDiamaterDetected", both
                        // diameter values are read under that spelling. Otherwise they are read as
                        // "CircleDiameterDetected" and "DiameterTolerance", which are the only
                        // names GetConfig writes.
                        XmlNode _XmlNode = SetNodes[i].Attributes.GetNamedItem("CircleDiamaterDetected");
                        if (_XmlNode != null)
                        {
                            _ObjectsColorDetectorSet.CircleDiameterDetected = PxGeneral.GetElementIset(SetNodes[i], "CircleDiamaterDetected");
                            _ObjectsColorDetectorSet.DiameterTolerance = PxGeneral.GetElementIset(SetNodes[i], "DiamaterTolerance");

                        }
                        else
                        {
                            _ObjectsColorDetectorSet.CircleDiameterDetected = PxGeneral.GetElementIset(SetNodes[i], "CircleDiameterDetected");
                            _ObjectsColorDetectorSet.DiameterTolerance = PxGeneral.GetElementIset(SetNodes[i], "DiameterTolerance");

                        }
                        _ObjectsColorDetectorSet.AreaType = (TypeArea)PxGeneral.GetElementIset(SetNodes[i], "AreaType");
                    }
                    catch
                    {
                        // The chained assignment zeroes both RectWidthDetected and RectTolerance.
                        // RectWidthTolerance and RectHeightTolerance keep their values.
                        _ObjectsColorDetectorSet.RectWidthDetected = _ObjectsColorDetectorSet.RectTolerance = 0;
                        _ObjectsColorDetectorSet.RectHeightDetected = 0;
                        _ObjectsColorDetectorSet.DiameterTolerance = 0;
                        _ObjectsColorDetectorSet.CircleDiameterDetected = 0;
                        _ObjectsColorDetectorSet.AreaType = TypeArea.Free;
                    }
                    // Region is stored as "X,Y,Width,Height": "10,20,300,200" becomes
                    // Rectangle(10, 20, 300, 200). A string with three or five parts fails the
                    // load at once.
                    string[] sRegion = PxGeneral.GetElementStringset(SetNodes[i], "Region").Split(',');
                    if (sRegion.Length != 4)
                        return PxVisionError.CfgLoadError;
                    // Int32.Parse accepts spaces around each number, so "10, 20, 300, 200" also
                    // loads, while any non-numeric part fails the load. The rectangle is assigned
                    // to Region directly, not through SetRegion.
                    try
                    {
                        int a = Int32.Parse(sRegion[0]);
                        int b = Int32.Parse(sRegion[1]);
                        int c = Int32.Parse(sRegion[2]);
                        int d = Int32.Parse(sRegion[3]);
                        _ObjectsColorDetectorSet.Region = new System.Drawing.Rectangle(a, b, c, d);

                    }
                    catch
                    {
                        return PxVisionError.CfgLoadError;
                    }
                    // The set is added only after its Region and Border have been read, so a set
                    // that fails is never half-added.
                    _ObjectsColorDetectorSet.Border = PxGeneral.GetObjectSetBorder(SetNodes[i]);
                    ObjectsColorDetectorSet.Add(_ObjectsColorDetectorSet);
                }
            }
            catch
            {
                return PxVisionError.CfgLoadError;
            }
            return PxVisionError.VisionNoError;
        }

        /// <summary>
        /// Builds the nesting that LoadConfig reads. The returned element is created by _Doc but
        /// not attached to it, so the caller must append it.
        /// </summary>
        public XmlElement GetConfig(XmlDocument _Doc)
        {
            XmlElement El = _Doc.CreateElement("ObjectsColorDetector");
            XmlElement DetectorSetNode = _Doc.CreateElement("ObjectsColorDetectorSet");
            for (int i = 0; i < ObjectsColorDetectorSet.Count; i++)
            {
                XmlElement Set = _Doc.CreateElement("Set");
                // Every value goes out as an attribute of its Set element, under the names that
                // LoadConfig looks up.
                Set.SetAttribute("DetectionMode", ObjectsColorDetectorSet[i].DetectionMode.ToString());
                // Hue values are doubles and are formatted with the core's NewProvider; the
                // integer values use the default ToString.
                Set.SetAttribute("HminValue", ObjectsColorDetectorSet[i].HminValue.ToString(MyPxCore.NewProvider));
                Set.SetAttribute("HmaxValue", ObjectsColorDetectorSet[i].HmaxValue.ToString(MyPxCore.NewProvider));
                Set.SetAttribute("SminValue", ObjectsColorDetectorSet[i].SminValue.ToString());
                Set.SetAttribute("SmaxValue", ObjectsColorDetectorSet[i].SmaxValue.ToString());
                Set.SetAttribute("VminValue", ObjectsColorDetectorSet[i].VminValue.ToString());
                Set.SetAttribute("VmaxValue", ObjectsColorDetectorSet[i].VmaxValue.ToString());
                Set.SetAttribute("RminValue", ObjectsColorDetectorSet[i].RminValue.ToString());
                Set.SetAttribute("RmaxValue", ObjectsColorDetectorSet[i].RmaxValue.ToString());
                Set.SetAttribute("GminValue", ObjectsColorDetectorSet[i].GminValue.ToString());
                Set.SetAttribute("GmaxValue", ObjectsColorDetectorSet[i].GmaxValue.ToString());
                Set.SetAttribute("BminValue", ObjectsColorDetectorSet[i].BminValue.ToString());
                Set.SetAttribute("BmaxValue", ObjectsColorDetectorSet[i].BmaxValue.ToString());
                Set.SetAttribute("MinAreaDetected", ObjectsColorDetectorSet[i].MinAreaDetected.ToString());
                Set.SetAttribute("MaxAreaDetected", ObjectsColorDetectorSet[i].MaxAreaDetected.ToString());
                Set.SetAttribute("RectWidthDetected", ObjectsColorDetectorSet[i].RectWidthDetected.ToString());
                Set.SetAttribute("RectHeightDetected", ObjectsColorDetectorSet[i].RectHeightDetected.ToString());
                Set.SetAttribute("RectWidthTolerance", ObjectsColorDetectorSet[i].RectWidthTolerance.ToString());
                Set.SetAttribute("RectHeightTolerance", ObjectsColorDetectorSet[i].RectHeightTolerance.ToString());
                Set.SetAttribute("CircleDiameterDetected", ObjectsColorDetectorSet[i].CircleDiameterDetected.ToString());
                Set.SetAttribute("DiameterTolerance", ObjectsColorDetectorSet[i].DiameterTolerance.ToString());
                // AreaType is saved as its integer value and cast back to TypeArea on load.
                int AreaType = (int)ObjectsColorDetectorSet[i].AreaType;
                Set.SetAttribute("AreaType", AreaType.ToString());
                // Same "X,Y,Width,Height" order that LoadConfig splits on commas and parses.
                string sRegion = ObjectsColorDetectorSet[i].Region.X.ToString() + "," +
                                 ObjectsColorDetectorSet[i].Region.Y.ToString() + "," +
                                 ObjectsColorDetectorSet[i].Region.Width.ToString() + "," +
                                 ObjectsColorDetectorSet[i].Region.Height.ToString();
                Set.SetAttribute("Region", sRegion);
                // Border is written as seven comma-separated numbers: left, right, top and bottom,
                // then the color's blue, green and red components.
                sRegion = ObjectsColorDetectorSet[i].Border.Left.ToString() + "," +
                                 ObjectsColorDetectorSet[i].Border.Right.ToString() + "," +
                                 ObjectsColorDetectorSet[i].Border.Top.ToString() + "," +
                                 ObjectsColorDetectorSet[i].Border.Bottom.ToString() + "," +
                                 ObjectsColorDetectorSet[i].Border.Color.Blue.ToString() + "," +
                                 ObjectsColorDetectorSet[i].Border.Color.Green.ToString() + "," +
                                 ObjectsColorDetectorSet[i].Border.Color.Red.ToString();
                Set.SetAttribute("Border", sRegion);
                DetectorSetNode.AppendChild(Set);
            }

            El.AppendChild(DetectorSetNode);
            return El;
        }
        /// <summary>
        /// Crops a gray image to Region through an OpenCV region-of-interest Mat. Region must lie
        /// inside Source's bounds or OpenCV raises an error.
        /// </summary>
        public Image<Gray, Byte> GetRegion(Image<Gray, Byte> Source, Rectangle Region)
        {
            Mat Clon = new Mat(Source.Mat, Region);
            return Clon.ToImage<Gray, Byte>();
        }

        private Image<Gray, byte> _CvAndHsvImage(Image<Bgr, Byte> _SourceBgr, int _Index)
        {
            // Convert.ToInt32 rounds to the nearest integer with ties to even, so a stored hue of
            // 10.5 becomes 10 and 11.5 becomes 12.
            int Hmin = Convert.ToInt32(ObjectsColorDetectorSet[_Index].HminValue);
            int Hmax = Convert.ToInt32(ObjectsColorDetectorSet[_Index].HmaxValue);
            int Smin = ObjectsColorDetectorSet[_Index].SminValue;
            int Smax = ObjectsColorDetectorSet[_Index].SmaxValue;
            int Vmin = ObjectsColorDetectorSet[_Index].VminValue;
            int Vmax = ObjectsColorDetectorSet[_Index].VmaxValue;
            Mat SourceBgr = _SourceBgr.Mat;
            // PxGeneral.GetThresholdImageHSV produces the mask; the returned Mat is converted to a
            // single-channel 8-bit image for the contour search.
            Mat TheResult = PxGeneral.GetThresholdImageHSV(SourceBgr, Hmin, Hmax, Smin, Smax, Vmin, Vmax);
            return TheResult.ToImage<Gray, Byte>();
        }
        private Image<Gray, byte> _CvAndRgbImage(Image<Bgr, Byte> _SourceBgr, int _Index)
        {
            int Rmin = ObjectsColorDetectorSet[_Index].RminValue;
            int Rmax = ObjectsColorDetectorSet[_Index].RmaxValue;
            int Gmin = ObjectsColorDetectorSet[_Index].GminValue;
            int Gmax = ObjectsColorDetectorSet[_Index].GmaxValue;
            int Bmin = ObjectsColorDetectorSet[_Index].BminValue;
            int Bmax = ObjectsColorDetectorSet[_Index].BmaxValue;
            Mat SourceBgr = _SourceBgr.Mat;
            // Same flow as the HSV path, but with per-channel R, G and B bounds; all six are
            // integers, so no rounding is involved.
            Mat TheResult = PxGeneral.GetThresholdImageRGB(SourceBgr, Rmin, Rmax, Gmin, Gmax, Bmin, Bmax);
            return TheResult.ToImage<Gray, Byte>();

        }
        /// <summary>
        /// Runs one set against the shared color image, fills that set's ColorObjectsDetected and
        /// updates its GetOk flag and counters. The out image is the full-frame mask; it carries
        /// the border only when no Region is used.
        /// </summary>
        private void _GetObjectsColorDetection(Image<Bgr, Byte> _ColorImage, int _Index, out Image<Gray, Byte> _ImageFrameDetection)
        {
            // Holds the cropped mask when Region is active; null means the full frame is searched.
            Image<Gray, Byte> _ImageDim = null;
            // The setter limits DetectionMode to 0 or 1. Here 0 selects the HSV path and any other
            // value selects RGB.
            if (ObjectsColorDetectorSet[_Index].DetectionMode == 0)
                _ImageFrameDetection = _CvAndHsvImage(_ColorImage, _Index);
            else
                _ImageFrameDetection = _CvAndRgbImage(_ColorImage, _Index);
            //detecta solo en el area asignada
            if (ObjectsColorDetectorSet[_Index].Region.Width != -1)
                _ImageDim = GetRegion(_ImageFrameDetection, ObjectsColorDetectorSet[_Index].Region);
            //Crea un borde de color negro
            if (ObjectsColorDetectorSet[_Index].Border.Left != -1)
            {
                // The border goes on whichever image will be searched: the crop if one exists,
                // otherwise the full mask. When cropping, the out image stays the uncropped mask
                // without a border.
                if (_ImageDim != null)
                    _ImageDim = PxGeneral.GetBorderDimension(_ImageDim.Mat, ObjectsColorDetectorSet[_Index].Border, _ImageDim.Width, _ImageDim.Height, 0, 0).ToImage<Gray, Byte>();
                else
                    _ImageFrameDetection = PxGeneral.GetBorderDimension(_ImageFrameDetection.Mat, ObjectsColorDetectorSet[_Index].Border, _ImageFrameDetection.Width, _ImageFrameDetection.Height, 0, 0).ToImage<Gray, Byte>();
            }

            // When Region is active, contours come from the crop, so their coordinates are
            // relative to the Region's top-left corner rather than to the frame.
            VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint();
            // Receives the hierarchy from FindContours. With RetrType.List all contours come back
            // as a flat list, and this Mat is not read afterwards.
            Mat m = new Mat();
            //Encuentra contornos en las areas detectadas
            if (_ImageDim != null)
                CvInvoke.FindContours(_ImageDim, contours, m, Emgu.CV.CvEnum.RetrType.List, Emgu.CV.CvEnum.ChainApproxMethod.ChainApproxSimple);
            else
                CvInvoke.FindContours(_ImageFrameDetection, contours, m, Emgu.CV.CvEnum.RetrType.List, Emgu.CV.CvEnum.ChainApproxMethod.ChainApproxSimple);

            //Recupera objetos detectados dependiendo del area de _ObjectsColorDetectorSet
            PxGeneral.GetObjectsAreaDetected(ObjectsColorDetectorSet[_Index], contours, ObjectsColorDetectorSet[_Index].ColorObjectsDetected, true);
            // A set counts as successful when at least one object passed GetObjectsAreaDetected.
            // Each call increments exactly one of TotalAcqOk or TotalAcqErr.
            if (ObjectsColorDetectorSet[_Index].ColorObjectsDetected.Count > 0)
            {
                ObjectsColorDetectorSet[_Index].GetOk = true;
                ObjectsColorDetectorSet[_Index].TotalAcqOk++;
            }
            else
            {
                ObjectsColorDetectorSet[_Index].GetOk = false;
                ObjectsColorDetectorSet[_Index].TotalAcqErr++;
            }
        }
        /// <summary>
        /// Per-frame entry point: the Mat is converted to a BGR image once and reused for every
        /// set.
        /// </summary>
        public PxObjectsColorDetectorSet[] GetObjectsColorDetection(Mat Source, out Image<Gray, Byte>[] FrameDetection)
        {
            Image<Bgr, Byte> _ColorImage = Source.ToImage<Bgr, Byte>();
            FrameDetection = null;
            // With no sets configured, both the return value and FrameDetection are null, so
            // callers must check for null before indexing.
            if (ObjectsColorDetectorSet.Count == 0)
                return null;
            FrameDetection = new Image<Gray, byte>[ObjectsColorDetectorSet.Count];
            for (int i = 0; i < ObjectsColorDetectorSet.Count; i++)
            {
                // Cleared before each run, so objects from the previous frame do not accumulate in
                // the list passed to GetObjectsAreaDetected.
                ObjectsColorDetectorSet[i].ColorObjectsDetected.Clear();
                _GetObjectsColorDetection(_ColorImage, i, out FrameDetection[i]);

            }
            // The array holds the same set objects as the list. The next call therefore clears and
            // refills objects that a caller may still be holding.
            return ObjectsColorDetectorSet.ToArray();
        }

    }

    /// <summary>
    /// Settings and per-frame results for one color to detect: threshold bounds in both color
    /// spaces, the shape filters, Region and counters inherited from PxObiectsSet, and the objects
    /// found in the last run.
    /// </summary>
    public class PxObjectsColorDetectorSet : PxObiectsSet
    {
        /// <summary>
        /// Inicializa los valores de la imagen para capturar  una imagen  a color
        /// </summary>
        private int _SminValue;
        /// <summary>
        /// Inicializa los valores de la imagen para capturar  una imagen  a color
        /// </summary>
        private int _SmaxValue;
        /// <summary>
        /// Inicializa los valores de la imagen para capturar  una imagen  a color
        /// </summary>
        private int _VminValue;
        /// <summary>
        /// Inicializa los valores de la imagen para capturar  una imagen  a color
        /// </summary>
        private int _VmaxValue;
        // <summary>
        /// Detection mode, RGB, HSV
        /// </summary>
        private int _DetectionMode;
        /// <summary>
        /// Inicializa los valores de la imagen para capturar  una imagen  a color
        /// </summary>
        private int _RmaxValue;
        /// <summary>
        /// Inicializa los valores de la imagen para capturar  una imagen  a color
        /// </summary>
        private int _RminValue;
        /// <summary>
        /// Inicializa los valores de la imagen para capturar  una imagen  a color
        /// </summary>
        private int _GmaxValue;
        /// <summary>
        /// Inicializa los valores de la imagen para capturar  una imagen  a color
        /// </summary>
        private int _GminValue;
        /// <summary>
        /// Inicializa los valores de la imagen para capturar  una imagen  a color
        /// </summary>
        private int _BmaxValue;
        /// <summary>
        /// Inicializa los valores de la imagen para capturar  una imagen  a color
        /// </summary>
        private int _BminValue;
        /// <summary>
        /// Inicializa los valores de la imagen para capturar  una imagen  a color
        /// </summary>
        private double _HminValue;
        /// <summary>
        /// Inicializa los valores de la imagen para capturar  una imagen  a color
        /// </summary>
        private double _HmaxValue;
        //FOR OBJECTS COLOR DETECTOR
        public List<PxObjectsDetectedCs> ColorObjectsDetected;

        public PxObjectsColorDetectorSet() : base()
        {
            // Created here, so detection can clear and fill it without a null check.
            ColorObjectsDetected = new List<PxObjectsDetectedCs>();
        }
        public int DetectionMode
        {
            get
            {
                return _DetectionMode;
            }
            set
            {
                // Passes the value through LimitValue with bounds 0 and 1; the detector treats 0
                // as HSV and 1 as RGB.
                value = PxGeneral.LimitValue(value, 0, 1);
                _DetectionMode = value;
            }
        }
        /// <summary>
        /// Inicializa los valores de la imagen para capturar  una imagen  a color
        /// </summary>
        public int RmaxValue
        {
            get
            {
                return _RmaxValue;
            }
            set
            {
                // RGB bounds use the 0–255 range of an 8-bit channel. Min and max are limited
                // separately, so nothing here keeps min below max.
                value = PxGeneral.LimitValue(value, 0, 255);
                _RmaxValue = value;
            }
        }
        /// <summary>
        /// Inicializa los valores de la imagen para capturar  una imagen  a color
        /// </summary>
        public int RminValue
        {
            get
            {
                return _RminValue;
            }
            set
            {
                value = PxGeneral.LimitValue(value, 0, 255);
                _RminValue = value;
            }
        }
        /// <summary>
        /// Inicializa los valores de la imagen para capturar  una imagen  a color
        /// </summary>
        public int GmaxValue
        {
            get
            {
                return _GmaxValue;
            }
            set
            {
                value = PxGeneral.LimitValue(value, 0, 255);
                _GmaxValue = value;
            }
        }
        /// <summary>
        /// Inicializa los valores de la imagen para capturar  una imagen  a color
        /// </summary>
        public int GminValue
        {
            get
            {
                return _GminValue;
            }
            set
            {
                value = PxGeneral.LimitValue(value, 0, 255);
                _GminValue = value;
            }
        }
        /// <summary>
        /// Inicializa los valores de la imagen para capturar  una imagen  a color
        /// </summary>
        public int BmaxValue
        {
            get
            {
                return _BmaxValue;
            }
            set
            {
                value = PxGeneral.LimitValue(value, 0, 255);
                _BmaxValue = value;
            }
        }
        /// <summary>
        /// Inicializa los valores de la imagen para capturar  una imagen  a color
        /// </summary>
        public int BminValue
        {
            get
            {
                return _BminValue;
            }
            set
            {
                value = PxGeneral.LimitValue(value, 0, 255);
                _BminValue = value;
            }
        }
        /// <summary>
        /// Inicializa los valores de la imagen para capturar  una imagen  a color
        /// </summary>
        public int VmaxValue
        {
            get
            {
                return _VmaxValue;
            }
            set
            {
                // Value bounds use the same 0–255 limits as the RGB channels.
                value = PxGeneral.LimitValue(value, 0, 255);
                _VmaxValue = value;
            }
        }
        /// <summary>
        /// Inicializa los valores de la imagen para capturar  una imagen  a color
        /// </summary>
        public int VminValue
        {
            get
            {
                return _VminValue;
            }
            set
            {
                value = PxGeneral.LimitValue(value, 0, 255);
                _VminValue = value;
            }
        }
        /// <summary>
        /// Inicializa los valores de la imagen para capturar  una imagen  a color
        /// </summary>
        public int SmaxValue
        {
            get
            {
                return _SmaxValue;
            }
            set
            {
                // Saturation bounds use the same 0–255 limits as the RGB channels.
                value = PxGeneral.LimitValue(value, 0, 255);
                _SmaxValue = value;
            }
        }
        /// <summary>
        /// Inicializa los valores de la imagen para capturar  una imagen  a color
        /// </summary>
        public int SminValue
        {
            get
            {
                return _SminValue;
            }
            set
            {
                value = PxGeneral.LimitValue(value, 0, 255);
                _SminValue = value;
            }
        }
        /// <summary>
        /// Inicializa los valores de la imagen para capturar  una imagen  a color
        /// </summary>
        public double HmaxValue
        {
            get
            {
                return _HmaxValue;
            }
            set
            {
                // Hue is bounded to 0–360 and then rounded to one decimal, so 123.456 is stored as
                // 123.5. The detector later rounds it again to an integer.
                value = PxGeneral.LimitValue(value, 0, 360);
                _HmaxValue = Math.Round(value, 1);
            }
        }
        /// <summary>
        /// Inicializa los valores de la imagen para capturar  una imagen  a color
        /// </summary>
        public double HminValue
        {
            get
            {
                return _HminValue;
            }
            set
            {
                value = PxGeneral.LimitValue(value, 0, 360);
                _HminValue = Math.Round(value, 1);
            }
        }
        // <summary>
        //Indicar si la imagen se ha capturado correctamente
        /// </summary>
        public bool GetOk { get; set; }


        /// <summary>
        /// Reinicia los contadores de capturas correctas y erroneas
        /// </summary>
        public void ResetData()
        {
            // Zeroes both base-class counters; GetOk and ColorObjectsDetected keep their values.
            TotalAcqErr = TotalAcqOk = 0;
        }
        /// <summary>
        /// Establece una region en forma de área rectangular para capturar una imagen
        /// </summary>
        public void SetRegion(int X, int Y, int Width, int Height)
        {
            // X and Y are bounded to 0–10000.
            X = PxGeneral.LimitValue(X, 0, 10000);
            Y = PxGeneral.LimitValue(Y, 0, 10000);
            // Width may be -1, the value the detector checks to search the whole frame instead of
            // a crop. Height has a lower bound of 10.
            Width = PxGeneral.LimitValue(Width, -1, 10000);
            Height = PxGeneral.LimitValue(Height, 10, 10000);
            Region = new Rectangle(X, Y, Width, Height);
        }
    }
}
