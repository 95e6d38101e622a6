/*
 * Detects edge points in grayscale images along probe segments and turns them into measured lines
 * or single points, with per-run success counts and the spread of their results. PxFitLine and
 * PxProbleSinglePoint each keep a list of set objects, load and save them as XML, and register
 * themselves in MyPxCore.TypesAcq when built. On each Get call they reset every set's GetOk, probe
 * through MyPxCore.MyPxProbe.ProbeAcq, write the results back into the same set objects and bump
 * TotalAcqOk or TotalAcqErr. PxSet supplies the shared Start/End/Width geometry: the probe
 * rectangle, its center, its editing handles and rotation about the center. Results stay in the
 * set objects between calls, and min/max tracking runs until ResetData is called.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using static NorreVo.PxCore;
using PxVisionUtility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;

namespace NorreVo
{
    /// <summary>
    /// Owns up to GetMaxCount line-fit sets and measures each of them on every GetFitLine call.
    /// </summary>
    public class PxFitLine : CfgI
    {
        readonly private PxCore MyPxCore;
        /// <summary>
        /// Replaced wholesale by LoadConfig, so any outside reference to the old list stops seeing
        /// new sets after a reload.
        /// </summary>
        public List<PxFitLineSet> FitLineSet = new List<PxFitLineSet>();

        /// <summary>
        /// Passing _Add false builds an instance that is not put into MyPxCore.TypesAcq.
        /// </summary>
        public PxFitLine(PxCore _MyPxCore, bool _Add = true)
        {
            MyPxCore = _MyPxCore;
            SetDefault();
            if (_Add) MyPxCore.TypesAcq.Add(this);
        }

        /// <summary>
        /// Upper bound on the number of Set nodes LoadConfig reads; any extra nodes are ignored.
        /// </summary>
        public int GetMaxCount
        {
            get { return 10; }
        }

        public void SetDefault()
        {
        }

        /// <summary>
        /// Expects the path FitLine/FitLineSet/Set below _All and fills one PxFitLineSet per Set
        /// node, in document order.
        /// </summary>
        public PxVisionError LoadConfig(XmlNode _All)
        {
            XmlNode PtCfg = _All.SelectSingleNode("FitLine");
            XmlNode Master = PtCfg.SelectSingleNode("FitLineSet");
            XmlNodeList List = Master.SelectNodes("Set");
            // The old list is dropped before parsing, so if a node fails the list keeps only the
            // sets read before it and CfgLoadError is returned.
            FitLineSet = new List<PxFitLineSet>();

            int Count = List.Count;
            // With 12 Set nodes only the first 10 are loaded.
            if (Count > GetMaxCount) Count = GetMaxCount;
            try
            {
                for (int i = 0; i < Count; i++)
                {
                    PxFitLineSet Param = new PxFitLineSet();
                    Param.StartX = PxGeneral.GetElementDset(List[i], "StartX");
                    Param.StartY = PxGeneral.GetElementDset(List[i], "StartY");
                    Param.Width = PxGeneral.GetElementDset(List[i], "Width");
                    Param.EndX = PxGeneral.GetElementDset(List[i], "EndX");
                    Param.EndY = PxGeneral.GetElementDset(List[i], "EndY");
                    Param.TypeMethod = PxGeneral.GetElementIset(List[i], "TypeMethod");
                    Param.Step = PxGeneral.GetElementIset(List[i], "Step");
                    Param.ProbePar.PixelNoise = PxGeneral.GetElementIset(List[i], "PixelNoise");
                    Param.ProbePar.PixelPressure = PxGeneral.GetElementIset(List[i], "PixelPressure");
                    Param.ProbePar.GrayValue = PxGeneral.GetElementBset(List[i], "GrayValue");
                    // Values pass through the property setters, so Step, TypeMethod, coordinates,
                    // PixelNoise and PixelPressure end up within those setters' bounds whatever
                    // the file holds.
                    Param.ProbePar.Dark = PxGeneral.GetElementBoolset(List[i], "Dark");
                    FitLineSet.Add(Param);
                }
            }
            catch
            {
                return PxVisionError.CfgLoadError;
            }
            return PxVisionError.VisionNoError;
        }

        /// <summary>
        /// Writes each set as attributes on a Set element under FitLine/FitLineSet, the same names
        /// LoadConfig asks for; measured results and counters are not saved.
        /// </summary>
        public XmlElement GetConfig(XmlDocument _Doc)
        {
            XmlElement PtCfg = _Doc.CreateElement("FitLine");
            XmlElement Master = _Doc.CreateElement("FitLineSet");
            for (int i = 0; i < FitLineSet.Count; i++)
            {
                XmlElement Child = _Doc.CreateElement("Set");
                // Doubles are formatted with MyPxCore.NewProvider so the decimal separator does
                // not follow the machine culture; the integer, bool and byte values below use
                // default formatting.
                Child.SetAttribute("StartX", FitLineSet[i].StartX.ToString(MyPxCore.NewProvider));
                Child.SetAttribute("StartY", FitLineSet[i].StartY.ToString(MyPxCore.NewProvider));
                Child.SetAttribute("Width", FitLineSet[i].Width.ToString(MyPxCore.NewProvider));
                Child.SetAttribute("EndX", FitLineSet[i].EndX.ToString(MyPxCore.NewProvider));
                Child.SetAttribute("EndY", FitLineSet[i].EndY.ToString(MyPxCore.NewProvider));
                Child.SetAttribute("TypeMethod", FitLineSet[i].TypeMethod.ToString());
                Child.SetAttribute("Step", FitLineSet[i].Step.ToString());
                Child.SetAttribute("PixelNoise", FitLineSet[i].ProbePar.PixelNoise.ToString());
                Child.SetAttribute("PixelPressure", FitLineSet[i].ProbePar.PixelPressure.ToString());
                Child.SetAttribute("Dark", FitLineSet[i].ProbePar.Dark.ToString());
                Child.SetAttribute("GrayValue", FitLineSet[i].ProbePar.GrayValue.ToString());
                Master.AppendChild(Child);
            }
            PtCfg.AppendChild(Master);
            return PtCfg;
        }

        /// <summary>
        /// Builds the base point row at Start and the opening point row at End, probes between
        /// matching points, and stores the fitted line, its angle and length in the set; any early
        /// return leaves GetOk false.
        /// </summary>
        void _GetFitLine(Image<Gray, byte> _GrayImage, int _ProbeIndex)
        {
            Point[] BasePoints = FitLineSet[_ProbeIndex].GetBaseInterpolationPoints();
            Point[] OpeningPoints = FitLineSet[_ProbeIndex].GetOpeningInterpolationPoints();
            // A fresh PxProbePar per call, so setting StartPoint/EndPoint below never touches the
            // set's stored ProbePar.
            PxProbePar Par = _GetPar(_ProbeIndex);
            List<PointF> LinePoints = new List<PointF>();
            Point PcsPoint;
            // Count ends up as the shorter of the two rows, so index i is valid in both; equal
            // lengths keep BasePoints.Length.
            int Count = BasePoints.Length;
            if (BasePoints.Length > OpeningPoints.Length) Count = OpeningPoints.Length;
            if (OpeningPoints.Length > BasePoints.Length) Count = BasePoints.Length;
            // Fewer than four points in either row means no measurement; GetOk stays false and the
            // caller counts an error.
            if (BasePoints.Length < 4 || OpeningPoints.Length < 4) return;
            bool OK;
            int PcsB = 0, PcsA1 = 0;
            int SpacingBaseCount = 0;
            int SpacingOpeningCount = 0;

            // For methods 1–3 the two probe indices are worked out from each row's own length;
            // with 11 points per row, method 1 probes rows 0 and 10, method 2 rows 0 and 5, method
            // 3 rows 5 and 10.
            if (FitLineSet[_ProbeIndex].TypeMethod==1)
            {
                PcsB = BasePoints.Length-1;
                PcsA1 = OpeningPoints.Length - 1;
            }

            if (FitLineSet[_ProbeIndex].TypeMethod == 2)
            {
                PcsB = (BasePoints.Length-1)/ 2;
                PcsA1 = (OpeningPoints.Length-1)/ 2;
            }

            // Only method 3 moves the first probe off index 0, to the middle of each row.
            if (FitLineSet[_ProbeIndex].TypeMethod == 3)
            {
                SpacingBaseCount = (BasePoints.Length-1) / 2;
                SpacingOpeningCount = (OpeningPoints.Length-1) / 2;
                PcsB = BasePoints.Length - 1;
                PcsA1 = OpeningPoints.Length - 1;
            }
            // With at least four points, (n-1)/2 is at least 1, so zero only remains for method 0,
            // which does not use these indices.
            if (PcsB == 0) PcsB = 1;
            if (PcsA1 == 0) PcsA1 = 1;

            switch (FitLineSet[_ProbeIndex].TypeMethod)
            {
                // Method 0 probes every Step-th row pair and least-squares fits the hits; Step 2
                // over 9 rows probes 0, 2, 4, 6 and 8.
                case 0:
                    for (int i = 0; i < Count; i += FitLineSet[_ProbeIndex].Step)
                    {
                        if (i >= BasePoints.Length) i = BasePoints.Length - 1;
                        Par.StartPoint = BasePoints[i];
                        Par.EndPoint = OpeningPoints[i];
                        OK = MyPxCore.MyPxProbe.ProbeAcq(_GrayImage, Par, out PcsPoint);
                        if (OK)
                        {
                            LinePoints.Add(new PointF(PcsPoint.X, PcsPoint.Y));
                        }
                    }
                    // Two hits are the minimum for a line; misses are simply skipped, so a fit may
                    // rest on only a few of the probes.
                    if (LinePoints.Count < 2) return;
                    double PointAngle;
                    bool Vertical;
                    // The edge runs across the probes, 90 degrees from the Start-End direction.
                    PointAngle = FitLineSet[_ProbeIndex].GetAngleStartToEnd(true) + 90;
                    Vertical = false;
                    // Keeps the angle within 0..360: a Start–End angle of 350 gives 440, folded to
                    // 80.
                    if (PointAngle > 360) PointAngle -= 360;

                    // The edge counts as vertical within 40 degrees of 90 or 270; a Start–End
                    // angle of 0 gives 90 and sets Vertical, while 90 gives 180 and leaves it
                    // false.
                    if ((PointAngle >= 50) && (PointAngle <= 130)) Vertical = true;
                    if ((PointAngle >= 230) && (PointAngle <= 310)) Vertical = true;

                    List<PointF> FitPoints;
                    double Cx, Cy;
                    // The fit's first and last returned points become the line ends; a null result
                    // leaves GetOk false.
                    FitPoints = PxFit.FitLine(LinePoints, out Cx, out Cy, Vertical);
                    if (FitPoints == null) return;
                    FitLineSet[_ProbeIndex].FitLineStartX = (double)FitPoints[0].X;
                    FitLineSet[_ProbeIndex].FitLineStartY = (double)FitPoints[0].Y;
                    FitLineSet[_ProbeIndex].FitLineEndX = (double)FitPoints[FitPoints.Count - 1].X;
                    FitLineSet[_ProbeIndex].FitLineEndY = (double)FitPoints[FitPoints.Count - 1].Y;
                    break;

                // Methods 1–3 fire exactly two probes and use the two hits directly as line ends;
                // if either probe misses, the run fails.
                case 1:
                case 2:
                case 3:
                    Par.StartPoint = BasePoints[SpacingBaseCount];
                    Par.EndPoint = OpeningPoints[SpacingOpeningCount];
                    OK = MyPxCore.MyPxProbe.ProbeAcq(_GrayImage, Par, out PcsPoint);
                    if (!OK)return;
                        LinePoints.Add(new PointF(PcsPoint.X, PcsPoint.Y));
                    Par.StartPoint = BasePoints[PcsB];
                    Par.EndPoint = OpeningPoints[PcsA1];
                    OK = MyPxCore.MyPxProbe.ProbeAcq(_GrayImage, Par, out PcsPoint);
                    if (!OK)return;
                    LinePoints.Add(new PointF(PcsPoint.X, PcsPoint.Y));
                    FitLineSet[_ProbeIndex].FitLineStartX = (double)LinePoints[0].X;
                    FitLineSet[_ProbeIndex].FitLineStartY = (double)LinePoints[0].Y;
                    FitLineSet[_ProbeIndex].FitLineEndX = (double)LinePoints[1].X;
                    FitLineSet[_ProbeIndex].FitLineEndY = (double)LinePoints[1].Y;
                    break;
            }
            // Reached only when every required probe succeeded; LinePoints keeps the raw hits, not
            // the fitted ends.
            FitLineSet[_ProbeIndex].GetOk = true;
            FitLineSet[_ProbeIndex].LinePoints = LinePoints;
            // End is passed before Start, matching GetAngleStartToEnd; the FitLineAngleDrg setter
            // then folds the degree value into the 0..180 range.
            FitLineSet[_ProbeIndex].FitLineAngleDrg = PxGeometry.GetAngle0to360(FitLineSet[_ProbeIndex].FitLineEndX,
                                                                            FitLineSet[_ProbeIndex].FitLineEndY,
                                                                            FitLineSet[_ProbeIndex].FitLineStartX,
                                                                            FitLineSet[_ProbeIndex].FitLineStartY, true);

            FitLineSet[_ProbeIndex].FitLineLength = PxGeometry.GetLineLength(FitLineSet[_ProbeIndex].FitLineEndX,
                                                                        FitLineSet[_ProbeIndex].FitLineEndY,
                                                                        FitLineSet[_ProbeIndex].FitLineStartX,
                                                                        FitLineSet[_ProbeIndex].FitLineStartY);
        }

        /// <summary>
        /// Copies the set's probe thresholds into a new parameter object; EndPoint is left at its
        /// default because callers overwrite both ends.
        /// </summary>
        PxProbePar _GetPar(int _ProbeIndex)
        {
            PxProbePar Pp = new PxProbePar();
            Pp.StartPoint = new Point((int)FitLineSet[_ProbeIndex].StartX, (int)FitLineSet[_ProbeIndex].StartY);
            Pp.GrayValue = FitLineSet[_ProbeIndex].ProbePar.GrayValue;
            Pp.PixelNoise = FitLineSet[_ProbeIndex].ProbePar.PixelNoise;
            Pp.PixelPressure = FitLineSet[_ProbeIndex].ProbePar.PixelPressure;
            Pp.Dark = FitLineSet[_ProbeIndex].ProbePar.Dark;
            return Pp;
        }

        /// <summary>
        /// Returns null when no sets exist; otherwise the returned array holds the same set objects
        /// as FitLineSet, so callers read live results.
        /// </summary>
        public PxFitLineSet[] GetFitLine(Mat Source)
        {
            if (FitLineSet.Count == 0) return null;
            // The gray conversion is done once per call and shared by all sets; the using block
            // disposes it after the loop.
            using (Image<Gray, byte> GrayImage = Source.ToImage<Gray, byte>(false))
            for (int i = 0; i < FitLineSet.Count; i++)
            {
                // Setting GetOk false first sets the four fit coordinates to double.MinValue, so a
                // failed run never shows the previous result.
                FitLineSet[i].GetOk = false;
                _GetFitLine(GrayImage, i);
                if (FitLineSet[i].GetOk) FitLineSet[i].TotalAcqOk++;
                else FitLineSet[i].TotalAcqErr++;

            }
            return FitLineSet.ToArray();
        }

    }

    /// <summary>
    /// Configuration plus last result and running statistics of one fitted line.
    /// </summary>
    public class PxFitLineSet : PxSet, PxSetI
    {
        bool _GetOk;
        double _AngMin, _AngMax;
        double _LenMax, _LenMin;
        double _FitLineAngle, _FitLineLength;
        int _TypeMethod;
        int _Step;
        public PxFitLineSet()
        {
            GetOk = false;
            // Overrides PxSet's Width of -1, so a new fit-line set starts with a real probe band
            // 200 wide.
            Width = 200;
            Step = 1;
            ResetData();
        }

        /// <summary>
        /// Row stride for method 0, limited by PxGeneral.LimitValue to the bounds 1 and 100000 so
        /// the loop in _GetFitLine always advances.
        /// </summary>
        public int Step
        {
            get { return _Step; }
            set { _Step = PxGeneral.LimitValue(value, 1, 100000); }
        }

        /// <summary>
        /// Method selector 0–3 as used in _GetFitLine; values outside are passed through
        /// PxGeneral.LimitValue with those bounds.
        /// </summary>
        public int TypeMethod
        {
            get { return _TypeMethod; }
            set { _TypeMethod = PxGeneral.LimitValue(value, 0, 3); }
        }

        /// <summary>
        /// Setting false resets the fit ends to double.MinValue, the "no result" marker;
        /// FitLineAngleDrg and FitLineLength keep their last values.
        /// </summary>
        public bool GetOk
        {
            get { return _GetOk; }
            internal set
            {
                _GetOk = value;
                if (!value)
                {
                    FitLineStartX = FitLineStartY = FitLineEndX = FitLineEndY = double.MinValue;
                }
            }
        }

        public double FitLineStartX { get; internal set; }


        public double FitLineStartY { get; internal set; }


        public double FitLineEndX { get; internal set; }


        public double FitLineEndY { get; internal set; }


        /// <summary>
        /// Stored in degrees folded to 0..180, so opposite directions match: 270 becomes 90.
        /// </summary>
        public double FitLineAngleDrg
        {
            get { return _FitLineAngle; }
            internal set
            {
                if (value > 180) value -= 180;
                _FitLineAngle = value;
                // Every non-marker value widens the running angle range used by GetDeviationAngle.
                if (value != double.MinValue)
                {
                    if (value > _AngMax) _AngMax = value;
                    if (value < _AngMin) _AngMin = value;
                }
            }
        }

        /// <summary>
        /// Every non-marker value widens the running length range used by GetDeviationLength.
        /// </summary>
        public double FitLineLength
        {
            get { return _FitLineLength; }
            internal set
            {
                _FitLineLength = value;
                if (value != double.MinValue)
                {
                    if (value > _LenMax) _LenMax = value;
                    if (value < _LenMin) _LenMin = value;
                }
            }
        }

        /// <summary>
        /// Spread of angles since ResetData; before any value, max is double.MinValue and min
        /// double.MaxValue, so the difference overflows and this returns positive infinity.
        /// </summary>
        public double GetDeviationAngle()
        {
            return Math.Abs(_AngMax - _AngMin);
        }

        public double GetDeviationLength()
        {
            return Math.Abs(_LenMax - _LenMin);
        }

        /// <summary>
        /// The raw probe hits of the last successful run; left unchanged when a run fails.
        /// </summary>
        internal List<PointF> LinePoints { get; set; }

        /// <summary>
        /// Feeds Width and the Start–End angle in radians to PxGeneral.GetGripCoordinates, which
        /// gives the second point of a row anchored at the given coordinate.
        /// </summary>
        void GetGripCoordinates(double _Xstart, double _Ystart, out double WidthX, out double WidthY)
        {
            double Angle = GetAngleStartToEnd(false);
            PxGeneral.GetGripCoordinates(_Xstart, _Ystart, Width, Angle, out WidthX, out WidthY);
        }

        /// <summary>
        /// Row of points anchored at Start; row i is paired with row i of
        /// GetOpeningInterpolationPoints as one probe.
        /// </summary>
        internal Point[] GetBaseInterpolationPoints()
        {
            GetGripCoordinates(StartX, StartY, out double WidthX, out double WidthY);
            return PxGeneral.GetInterpolationPoints(StartX, StartY, WidthX, WidthY, false);
        }

        internal Point[] GetOpeningInterpolationPoints()
        {
            GetGripCoordinates(EndX, EndY, out double WidthX, out double WidthY);
            return PxGeneral.GetInterpolationPoints(EndX, EndY, WidthX, WidthY, false);
        }

        /// <summary>
        /// Clears counters and puts min/max back to opposite extremes, so the next value sets both
        /// ends of each range.
        /// </summary>
        public void ResetData()
        {
            TotalAcqOk = TotalAcqErr = 0;
            _LenMax = _AngMax = double.MinValue;
            _LenMin = _AngMin = double.MaxValue;
        }
    }

    /// <summary>
    /// Probe thresholds and end points handed to ProbeAcq.
    /// </summary>
    public class PxProbePar
    {
        System.Drawing.Point _StartPoint, _EndPoint;
        int _PixelNoise, _PixelPressure;
        public PxProbePar()
        {
            // Defaults used by every new set: noise and pressure 1, gray value 10, looking for
            // dark.
            PixelNoise = PixelPressure = 1;
            GrayValue = 10;
            Dark = true;
        }

        public byte GrayValue { get; set; }

        public bool Dark { get; set; }


        public System.Drawing.Point StartPoint
        {
            get { return _StartPoint; }
            set { _StartPoint = value; }
        }

        public System.Drawing.Point EndPoint
        {
            get { return _EndPoint; }
            set { _EndPoint = value; }
        }

        /// <summary>
        /// PixelNoise and PixelPressure are both passed through PxGeneral.LimitValue with bounds 1
        /// and 100.
        /// </summary>
        public int PixelNoise
        {
            get { return _PixelNoise; }
            set { _PixelNoise = PxGeneral.LimitValue(value, 1, 100); }
        }

        public int PixelPressure
        {
            get { return _PixelPressure; }
            set { _PixelPressure = PxGeneral.LimitValue(value, 1, 100); }
        }
    }

    /// <summary>
    /// Same flow as PxFitLine, but each set is one probe from Start to End yielding one point; this
    /// constructor always registers the instance.
    /// </summary>
    public class PxProbleSinglePoint : CfgI
    {
        readonly private PxCore MyPxCore;
        public List<PxProbeSinglePointSet> ProbeSinglePointSet = new List<PxProbeSinglePointSet>();

        public PxProbleSinglePoint(PxCore _MyPxCore)
        {
            MyPxCore = _MyPxCore;
            SetDefault();
            MyPxCore.TypesAcq.Add(this);
        }

        /// <summary>
        /// At most 20 Set nodes are read by LoadConfig.
        /// </summary>
        public int GetMaxCount
        {
            get { return 20; }
        }

        public void SetDefault()
        {
        }

        /// <summary>
        /// Reads ProbeSinglePoint/ProbeSinglePointSet/Set; no Width, Step or TypeMethod here, and a
        /// failed node leaves the sets read before it and returns CfgLoadError.
        /// </summary>
        public PxVisionError LoadConfig(XmlNode _All)
        {
            XmlNode PtCfg = _All.SelectSingleNode("ProbeSinglePoint");
            XmlNode Master = PtCfg.SelectSingleNode("ProbeSinglePointSet");
            XmlNodeList List = Master.SelectNodes("Set");
            ProbeSinglePointSet = new List<PxProbeSinglePointSet>();

            int Count = List.Count;
            if (Count > GetMaxCount) Count = GetMaxCount;
            try
            {
                for (int i = 0; i < Count; i++)
                {
                    PxProbeSinglePointSet Param = new PxProbeSinglePointSet();
                    Param.StartX = PxGeneral.GetElementDset(List[i], "StartX");
                    Param.StartY = PxGeneral.GetElementDset(List[i], "StartY");
                    Param.EndX = PxGeneral.GetElementDset(List[i], "EndX");
                    Param.EndY = PxGeneral.GetElementDset(List[i], "EndY");
                    Param.ProbePar.PixelNoise = PxGeneral.GetElementIset(List[i], "PixelNoise");
                    Param.ProbePar.PixelPressure = PxGeneral.GetElementIset(List[i], "PixelPressure");
                    Param.ProbePar.GrayValue = PxGeneral.GetElementBset(List[i], "GrayValue");
                    Param.ProbePar.Dark = PxGeneral.GetElementBoolset(List[i], "Dark");
                    ProbeSinglePointSet.Add(Param);
                }
            }
            catch
            {
                return PxVisionError.CfgLoadError;
            }
            return PxVisionError.VisionNoError;
        }

        /// <summary>
        /// Mirror of LoadConfig, writing only the fields it reads back.
        /// </summary>
        public XmlElement GetConfig(XmlDocument _Doc)
        {
            XmlElement PtCfg = _Doc.CreateElement("ProbeSinglePoint");
            XmlElement Master = _Doc.CreateElement("ProbeSinglePointSet");
            for (int i = 0; i < ProbeSinglePointSet.Count; i++)
            {
                XmlElement Child = _Doc.CreateElement("Set");
                Child.SetAttribute("StartX", ProbeSinglePointSet[i].StartX.ToString(MyPxCore.NewProvider));
                Child.SetAttribute("StartY", ProbeSinglePointSet[i].StartY.ToString(MyPxCore.NewProvider));
                Child.SetAttribute("EndX", ProbeSinglePointSet[i].EndX.ToString(MyPxCore.NewProvider));
                Child.SetAttribute("EndY", ProbeSinglePointSet[i].EndY.ToString(MyPxCore.NewProvider));
                Child.SetAttribute("PixelNoise", ProbeSinglePointSet[i].ProbePar.PixelNoise.ToString());
                Child.SetAttribute("PixelPressure", ProbeSinglePointSet[i].ProbePar.PixelPressure.ToString());
                Child.SetAttribute("Dark", ProbeSinglePointSet[i].ProbePar.Dark.ToString());
                Child.SetAttribute("GrayValue", ProbeSinglePointSet[i].ProbePar.GrayValue.ToString());
                Master.AppendChild(Child);
            }
            PtCfg.AppendChild(Master);
            return PtCfg;
        }

        /// <summary>
        /// Probes straight on the Mat without a gray conversion; on success stores the hit and its
        /// offset from the camera center.
        /// </summary>
        void _GetMeasure(Mat _Source, int _ProbeSinglePointIndex)
        {
            PxProbePar Par = _GetPar(_ProbeSinglePointIndex);
            bool OK = MyPxCore.MyPxProbe.ProbeAcq(_Source, Par, out Point PcsPoint);
            // On a miss the center-distance values are not cleared and keep the last successful
            // measurement.
            if (!OK) return;
            ProbeSinglePointSet[_ProbeSinglePointIndex].GetOk = true;
            ProbeSinglePointSet[_ProbeSinglePointIndex].ProbeAcqPointX = PcsPoint.X;
            ProbeSinglePointSet[_ProbeSinglePointIndex].ProbeAcqPointY = PcsPoint.Y;
            double Ox, Oy;
            // Converts the pixel hit into offsets relative to the camera center via
            // PxGeneral.NormalizeToCameraCenter.
            PxGeneral.NormalizeToCameraCenter(PcsPoint.X, PcsPoint.Y, out Ox, out Oy);
            ProbeSinglePointSet[_ProbeSinglePointIndex].XpixelCenterCameraDistance = Ox;
            ProbeSinglePointSet[_ProbeSinglePointIndex].YpixelCenterCameraDistance = Oy;
        }

        /// <summary>
        /// Unlike the fit-line version, both ends come from the set, truncated to integers.
        /// </summary>
        PxProbePar _GetPar(int _ProbeSinglePointIndex)
        {
            PxProbePar Pp = new PxProbePar();
            Pp.StartPoint = new Point((int)ProbeSinglePointSet[_ProbeSinglePointIndex].StartX, (int)ProbeSinglePointSet[_ProbeSinglePointIndex].StartY);
            Pp.EndPoint = new Point((int)ProbeSinglePointSet[_ProbeSinglePointIndex].EndX, (int)ProbeSinglePointSet[_ProbeSinglePointIndex].EndY);
            Pp.GrayValue = ProbeSinglePointSet[_ProbeSinglePointIndex].ProbePar.GrayValue;
            Pp.PixelNoise = ProbeSinglePointSet[_ProbeSinglePointIndex].ProbePar.PixelNoise;
            Pp.PixelPressure = ProbeSinglePointSet[_ProbeSinglePointIndex].ProbePar.PixelPressure;
            Pp.Dark = ProbeSinglePointSet[_ProbeSinglePointIndex].ProbePar.Dark;
            return Pp;
        }

        /// <summary>
        /// Returns null for an empty list; otherwise resets each set, measures it and counts
        /// success or error, returning the live set objects.
        /// </summary>
        public PxProbeSinglePointSet[] GetProbeSinglePoint(Mat Source)
        {
            if (ProbeSinglePointSet.Count == 0) return null;

            for (int i = 0; i < ProbeSinglePointSet.Count; i++)
            {
                ProbeSinglePointSet[i].GetOk = false;
                _GetMeasure(Source, i);
                if (ProbeSinglePointSet[i].GetOk) ProbeSinglePointSet[i].TotalAcqOk++;
                else ProbeSinglePointSet[i].TotalAcqErr++;

            }
            return ProbeSinglePointSet.ToArray();
        }


    }

    /// <summary>
    /// Last probed point of one single-point probe plus its X/Y range since ResetData.
    /// </summary>
    public class PxProbeSinglePointSet : PxSet, PxSetI
    {
        bool _GetOk;
        double _Xmax, _Xmin;
        double _Ymax, _Ymin;
        double _ProbeAcqPointX, _ProbeAcqPointY;
        public PxProbeSinglePointSet()
        {
            GetOk = false;
            ResetData();
        }

        /// <summary>
        /// Each non-marker value widens the X range; the Y property does the same for Y.
        /// </summary>
        public double ProbeAcqPointX
        {
            get { return _ProbeAcqPointX; }
            internal set
            {
                _ProbeAcqPointX = value;
                if (value != double.MinValue)
                {
                    if (value > _Xmax) _Xmax = value;
                    if (value < _Xmin) _Xmin = value;
                }
            }
        }

        public double ProbeAcqPointY
        {
            get { return _ProbeAcqPointY; }
            internal set
            {
                _ProbeAcqPointY = value;
                if (value != double.MinValue)
                {
                    if (value > _Ymax) _Ymax = value;
                    if (value < _Ymin) _Ymin = value;
                }
            }
        }

        public double XpixelCenterCameraDistance { get; internal set; }

        public double YpixelCenterCameraDistance { get; internal set; }

        /// <summary>
        /// Setting false writes double.MinValue to both coordinates, and their setters skip that
        /// marker, so failures never pollute the ranges.
        /// </summary>
        public bool GetOk
        {
            get { return _GetOk; }
            internal set
            {
                _GetOk = value;
                if (!value)
                {
                    ProbeAcqPointX = double.MinValue;
                    ProbeAcqPointY = double.MinValue;
                }
            }
        }

        /// <summary>
        /// Like the fit-line deviations, this gives positive infinity before any successful probe.
        /// </summary>
        public double GetDeviationX()
        {
            return Math.Abs(_Xmax - _Xmin);
        }

        public double GetDeviationY()
        {
            return Math.Abs(_Ymax - _Ymin);
        }

        /// <summary>
        /// Also zeroes both counters; it does not clear the last point or the center distances.
        /// </summary>
        public void ResetData()
        {
            TotalAcqOk = TotalAcqErr = 0;
            _Ymax = _Xmax = double.MinValue;
            _Ymin = _Xmin = double.MaxValue;
        }

    }


    /// <summary>
    /// Shared Start/End/Width probe geometry; the rectangle spans the Start–End edge and that edge
    /// pushed Width pixels perpendicular to it.
    /// </summary>
    public class PxSet : PxDetectorSet
    {
        double _StartX,_StartY ,_EndX ,_EndY,_Width;
        /// <summary>
        /// Defaults give a vertical 100-pixel segment from (100,200) to (100,100); Width -1 selects
        /// the width-less branches below.
        /// </summary>
        public PxSet()
        {
            StartX = 100;
            StartY = 200;
            EndX = 100;
            EndY = 100;
            Width = -1;
            ProbePar = new PxProbePar();
        }

        public PxProbePar ProbePar { get; set; }

        /// <summary>
        /// Not bounded; zero or negative Width is treated as a plain segment by the handle and
        /// center code.
        /// </summary>
        public double Width
        {
            get { return _Width; }
            set { _Width=value; }
        }

        /// <summary>
        /// All four coordinates are passed through PxGeneral.LimitValue with bounds 10 and 100000.
        /// </summary>
        public double EndX
        {
            get { return _EndX; }
            set { _EndX = PxGeneral.LimitValue(value, 10, 100000); }
        }

        public double EndY
        {
            get { return _EndY; }
            set { _EndY =  PxGeneral.LimitValue(value, 10, 100000); }
        }

        public double StartX
        {
            get { return _StartX; }
            set { _StartX=  PxGeneral.LimitValue(value, 10, 100000); }
        }

        public double StartY
        {
            get { return _StartY; }
            set { _StartY =PxGeneral.LimitValue(value, 10, 100000); }
        }

        /// <summary>
        /// Per-set run counters, advanced by the owners' Get methods and zeroed by ResetData.
        /// </summary>
        public int TotalAcqOk
        {
            get;set;
        }

        public int TotalAcqErr
        {
            get; set;
        }

        /// <summary>
        /// Returns ten points: 0, 2, 4, 6 are rectangle corners, 1, 3, 5, 7 sit on the edges, 8
        /// lies off the rectangle on the Start–End axis and 9 is the center.
        /// </summary>
        public Point[] GetHandlesCoordinates()
        {
           Point[] Cords = new Point[10];
            double Angle = GetAngleStartToEnd(false);
            double Deg = Angle + Math.PI / 2;
            double DisSteEnd = GetLenStartToEnd();
            double Bcx, Bcy;
            Point[] PtRect = GetRectangleCoordinates(out Bcx, out Bcy);
            if (Width > 0)
            {
                Cords[0] = PtRect[0];
                Cords[2] = PtRect[1];
                Cords[4] = PtRect[2];
                Cords[6] = PtRect[3];

                // Start shifted half the Start–End length along the axis; the width-less center
                // formula shifts End by the same amount the opposite way.
                double Xc = StartX - Math.Cos(Angle) * (DisSteEnd / 2);
                double Yc = StartY + Math.Sin(Angle) * (DisSteEnd / 2);
                Cords[1] = new Point((int)Xc, (int)Yc);
                // End and, below, Start are each shifted half the Width perpendicular to the axis.
                Xc = EndX + Math.Cos(Deg) * (Width / 2);
                Yc = EndY - Math.Sin(Deg) * (Width / 2);
                Cords[3] = new Point((int)Xc, (int)Yc);

                // Entry 1 pushed a full Width perpendicular, onto the opposite long edge.
                Xc = Cords[1].X + Math.Cos(Deg) * Width;
                Yc = Cords[1].Y - Math.Sin(Deg) * Width;
                Cords[5] = new Point((int)Xc, (int)Yc);
                Xc = StartX + Math.Cos(Deg) * (Width / 2);
                Yc = StartY - Math.Sin(Deg) * (Width / 2);
                Cords[7] = new Point((int)Xc, (int)Yc);
            }
            else
            {
                // Without a width only Start, End, entry 8 and the center are real; the rest are
                // set to (-1,-1).
                Cords[0] = new Point(-1, -1);
                Cords[2] = Cords[0];
                Cords[4] = Cords[0];
                Cords[6] = Cords[0];
                Cords[1] = Cords[0];
                Cords[3] = new Point((int)EndX, (int)EndY);
                Cords[5] = Cords[0];
                Cords[7] = new Point((int)StartX, (int)StartY);
            }

            // Entry 8 is entry 3 moved the Start–End length plus 60 pixels along the axis angle.
            double Dis = 60;
            double Xb = Cords[3].X + Math.Cos(Angle) * (DisSteEnd + Dis);
            double Yb = Cords[3].Y - Math.Sin(Angle) * (DisSteEnd + Dis);
            Cords[8] = new Point((int)Xb, (int)Yb);

            Cords[9] = new Point((int)Bcx, (int)Bcy);
            return Cords;
        }

        /// <summary>
        /// Same corners, discarding the center.
        /// </summary>
        public Point[] GetRectangleCoordinates()
        {
            return GetRectangleCoordinates(out double Xb, out double Yb);
        }

        /// <summary>
        /// Corner order is Start, End, End offset by Width, Start offset by Width, so corners 0–2
        /// and 1–3 are the diagonals.
        /// </summary>
        public Point[] GetRectangleCoordinates(out double CenterX, out double CenterY)
        {
            double Xb, Yb;
            Point[] Cords = new Point[4];
            Cords[0] = new Point((int)StartX, (int)StartY);
            Cords[1] = new Point((int)EndX, (int)EndY);
            double Angle = GetAngleStartToEnd(false);
            double Deg = Angle + Math.PI / 2;
            // Both offsets move a full Width along the perpendicular angle, unlike the half-width
            // edge points in GetHandlesCoordinates.
            Xb = EndX + Math.Cos(Deg) * Width;
            Yb = EndY - Math.Sin(Deg) * Width;
            Cords[2] = new Point((int)Xb, (int)Yb);
            Xb = StartX + Math.Cos(Deg) * Width;
            Yb = StartY - Math.Sin(Deg) * Width;
            Cords[3] = new Point((int)Xb, (int)Yb);
            // With a width the center is where the diagonals cross; otherwise it is End moved half
            // the Start–End length along the axis angle.
            if (Width > 0) PxGeometry.Get2LineIntersection(Cords[0], Cords[2], Cords[1], Cords[3], out CenterX, out CenterY);
            else
            {
                double halfDis = GetLenStartToEnd() / 2;
                CenterX = EndX + Math.Cos(Angle) * halfDis;
                CenterY = EndY - Math.Sin(Angle) * halfDis;
            }
            return Cords;

        }

        /// <summary>
        /// Straight distance between Start and End; the defaults give 100.
        /// </summary>
        public double GetLenStartToEnd()
        {
            double Dx = Math.Abs(StartX - EndX);
            double Dy = Math.Abs(StartY - EndY);
            return Math.Sqrt(Dx * Dx + Dy * Dy);
        }

        /// <summary>
        /// Angle from PxGeometry.GetAngle0to360 with End passed first; Drg true yields degrees,
        /// false radians as used by the trigonometry above.
        /// </summary>
        public double GetAngleStartToEnd(bool Drg)
        {
            return PxGeometry.GetAngle0to360(EndX, EndY, StartX, StartY, Drg);
        }

        /// <summary>
        /// Rotates the rectangle about its center so the Start–End angle moves by the difference to
        /// the requested Angle, then keeps only the rotated Start and End.
        /// </summary>
        public void SetPositionByAngle(double Angle, bool Drg)
        {
            double Bcx, Bcy;
            double LocatorAngle = GetAngleStartToEnd(Drg);
            // The rotation amount is current minus requested: a current angle of 30 with 90
            // requested rotates by -60.
            Angle = LocatorAngle - Angle;
            Point[] Cords = GetRectangleCoordinates(out Bcx, out Bcy);
            Point[] RotationPoints = PxGeometry.PointsRotation(Cords, Angle, Bcx, Bcy, Drg);
            // Rotated points are integer Points, so positions truncate and then pass through the
            // 10..100000 coordinate bounds.
            StartX = RotationPoints[0].X;
            StartY = RotationPoints[0].Y;
            EndX = RotationPoints[1].X;
            EndY = RotationPoints[1].Y;
        }

    }
}
