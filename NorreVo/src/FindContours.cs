/*
 * Extracts contours from a binary image with Emgu CV's FindContours in tree mode, filters them,
 * and stores each contour that survives as a PxPointsContours in the public Contours list.
 * GetContours runs the whole pass. It first groups contours by following same-level links in the
 * hierarchy. Then, for each contour, it applies the border, length and inside/outside tests,
 * copies the points into the shared _Cpoints buffer, and runs the point filters in a fixed order
 * before an area test. Rules that act on the whole set run after the loop. Settings come from
 * SetDefault, from setters that pass values through PxGeneral.LimitValue, or from LoadConfig, and
 * GetConfig writes them back under the same XML element names.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using static NorreVo.PxCore;
using PxVisionUtility;

namespace NorreVo
{
    /// <summary>
    /// Registers itself with the owning PxCore when constructed, and the results of the last
    /// GetContours call stay in Contours until the next call clears them.
    /// </summary>
    public class PxFindContours : CfgI
    {
        // my PxCore class
        private readonly PxCore MyPxCore;
        //my list of contours
        public List<PxPointsContours> Contours;
        //Camera Region
        private Rectangle _CameraRegion;
        //Min Length of contour
        private double _MinLength;
        //Max Length of contour
        private double _MaxLength;
        // enable or disable Smoothing
        private double _Smoothing;
        // Nurbs
        private double _NurbsRes;
        // Bezier
        private double _BezierResolution;
        private double _AngleLineReduction;
        //tolerance of dimension of inside/outside rect
        private double _InsideOutSideAreaTolerance;
        //resolution of the PolyLine
        private double _PolyLineRes;
        //lenght min reduction
        private double _MinLengthReduction;
        //spline
        private double _SplineNrInterp;
        //Bezier
        private double _BezierSmoothValue;
        private double _BezierMinLen;

        //method to use
        private int _ChainApproxMethod;

        //spline order
        private int _SplineOrder;

        // from hierarchy
        private int _FromHierachy;

        // to hierarchy
        private int _ToHierachy;

        /// <summary>
        /// Working point buffer for the contour being processed in GetContours. Each filter method
        /// reads and replaces it in turn, so their call order matters, and it is set to null when
        /// GetContours finishes.
        /// </summary>
        private Point[] _Cpoints;

        //my hierarchies
        private List<Hier> _MyHierarchy;

        // my contours var
        private VectorOfVectorOfPoint _Contours;

        //constructor
        public PxFindContours(PxCore _MyPxCore)
        {
            //my Pxcore
            MyPxCore = _MyPxCore;
            // initiate the contours
            Contours = new List<PxPointsContours>();
            // set the default values
            SetDefault();
            //add me to the list
            MyPxCore.TypesAcq.Add(this);
            // Set after SetDefault, which does not touch it. With -1 every contour goes through
            // the length test, the inside/outside tests and the point filters. Any other value
            // limits those steps to the contour with that index, and the other contours pass
            // through them unchanged.
            OnlySelected = -1;
        }

        /// <summary>
        /// Fraction of the contour's arc length used as the ApproxPolyDP epsilon in _FilterPoly,
        /// with LimitValue bounds 0 and 1. A value of 0 turns that filter off.
        /// </summary>
        public double PolyLineRes
        {
            set { _PolyLineRes = PxGeneral.LimitValue(value, 0, 1.0); }
            get { return _PolyLineRes; }
        }

        /// <summary>
        /// Percentage by which a parent's perimeter may exceed its child's for _CheckPerc to treat
        /// the pair as an inside/outside duplicate. A value of 0 disables the InternalPercMin and
        /// InternalPercMax tests.
        /// </summary>
        public double InsideOutSideAreaTolerance
        {
            set { _InsideOutSideAreaTolerance = PxGeneral.LimitValue(value, 0.0, 100.0); }
            get { return _InsideOutSideAreaTolerance; }
        }

        public PxBorder Border { get; set; }

        public int SplineOrder
        {
            set { _SplineOrder = PxGeneral.LimitValue(value, 2, 7); }
            get { return _SplineOrder; }
        }

        public double AngleLineReduction
        {
            set { _AngleLineReduction = PxGeneral.LimitValue(value, 0.0, 90.0); }
            get { return _AngleLineReduction; }
        }

        public double MinLengthReduction
        {
            set { _MinLengthReduction = PxGeneral.LimitValue(value, 0.0, 100.0); }
            get { return _MinLengthReduction; }
        }

        public double NurbsRes
        {
            set { _NurbsRes = PxGeneral.LimitValue(value, 0.0, 100.0); }
            get { return _NurbsRes; }
        }

        public double BezierResolution
        {
            // LimitValue bounds are 1 to 100. _FilterBezier runs only above 1.0, so the default of
            // 1.0 leaves contours without Bezier resampling. In _GetLim it acts per hundred:
            // samples per segment = segment length × value / 100.
            set { _BezierResolution = PxGeneral.LimitValue(value, 1.00, 100); }
            get { return _BezierResolution; }
        }

        public double BezierSmoothValue
        {
            // Weight, bounded 0 to 5, that _BeizerCurves uses to offset each control point from
            // its vertex. A value of 0 puts the control points on the vertices, which gives
            // straight segments.
            set { _BezierSmoothValue = PxGeneral.LimitValue(value, 0.0, 5.0); }
            get { return _BezierSmoothValue; }
        }

        public double BezierMinLen
        {
            // Minimum pixel spacing that _InterpolationBezier tries to keep between its first two
            // samples before it lowers the resolution.
            set { _BezierMinLen = PxGeneral.LimitValue(value, 0.1, 20.00); }
            get { return _BezierMinLen; }
        }

        public double SplineNrInterp
        {
            set { _SplineNrInterp = PxGeneral.LimitValue(value, 1.0, 20.0); }
            get { return _SplineNrInterp; }
        }

        public double Smoothing
        {
            // Blend weight for _PerformSmoothing, bounded 0 to 1. A value of 0 skips the filter,
            // and 1 leaves the points unchanged because it is the weight kept by each point's own
            // position.
            set { _Smoothing = PxGeneral.LimitValue(value, 0.0, 1.0); }
            get { return _Smoothing; }
        }

        public int ChainApproxMethod
        {
            // Kept as an int with bounds 1 to 5 and cast to Emgu's ChainApproxMethod enum when
            // FindContours is called.
            set { _ChainApproxMethod = PxGeneral.LimitValue(value, 1, 5); }
            get { return _ChainApproxMethod; }
        }

        /// <summary>
        /// Selects one removal rule. The two percentage modes act per contour inside the
        /// GetContours loop, and InternalAll and HierarchyInterval act on the finished list.
        /// </summary>
        public InsideOutsideMode RemoveInsideOutsideMode { get; set; }

        /// <summary>
        /// Lowest group number kept in HierarchyInterval mode.
        /// </summary>
        public int FromHierachy
        {
            set { _FromHierachy = PxGeneral.LimitValue(value, -1, 100); }
            get { return _FromHierachy; }
        }

        public int OnlySelected { get; set; }

        /// <summary>
        /// Highest group number kept in HierarchyInterval mode, where -1 means no upper limit. When
        /// it equals FromHierachy the filter does nothing.
        /// </summary>
        public int ToHierachy
        {
            set { _ToHierachy = PxGeneral.LimitValue(value, -1, 100); }
            get { return _ToHierachy; }
        }

        /// <summary>
        /// Contours whose closed arc length is below this value are skipped.
        /// </summary>
        public double MinLength
        {
            set { _MinLength = PxGeneral.LimitValue(value, 0, 10000); }
            get { return _MinLength; }
        }

        /// <summary>
        /// Contours longer than this are skipped, but only when it is above 0, so the default of 0
        /// means no upper limit.
        /// </summary>
        public double MaxLength
        {
            set { _MaxLength = PxGeneral.LimitValue(value, 0.0, 100000.0); }
            get { return _MaxLength; }
        }

        /// <summary>
        /// Stored through PxGeneral.SetRegion and resolved against the camera's current frame size
        /// on every read. A positive Width makes GetContours offset the found points by the
        /// region's X and Y, and makes it test contour 0 against the region perimeter.
        /// </summary>
        public Rectangle CameraRegion
        {
            set { _CameraRegion = PxGeneral.SetRegion(value); }
            get { return PxGeneral.GetRegion(_CameraRegion, (int)MyPxCore.MyPxCamera.CurrentFrameWidth, (int)MyPxCore.MyPxCamera.CurrentFrameHeight); }
        }

        /// <summary>
        /// Resets every setting except OnlySelected. The three Bezier fields are written directly
        /// rather than through their setters, and ToHierachy -1 leaves the upper group bound open.
        /// </summary>
        public void SetDefault()
        {
            Border = new PxBorder();
            CameraRegion = new Rectangle(0, 0, -1, 0);
            MinLength = 0.0;
            MaxLength = 0.0;
            RemoveInsideOutsideMode = InsideOutsideMode.none;
            FromHierachy = 0;
            ToHierachy = -1;
            ChainApproxMethod = (int)Emgu.CV.CvEnum.ChainApproxMethod.ChainApproxSimple;
            Smoothing = 0.0;
            NurbsRes = 0.0;
            AngleLineReduction = 0.0;
            SplineOrder = 3;

            InsideOutSideAreaTolerance = 3;

            //filter res
            PolyLineRes = 0;
            SplineNrInterp = 1.0;

            _BezierResolution = 1.0;
            _BezierSmoothValue = 0.8;
            _BezierMinLen = 0.10;
        }

        /// <summary>
        /// Reads settings from the FindContours child of _All. A missing node keeps the current
        /// values and reports no error. A region or border that fails to load returns CfgLoadError,
        /// and the region read before a failing border stays applied. The other keys go through the
        /// property setters, so loaded values get the same bounds as values set in code.
        /// </summary>
        public PxVisionError LoadConfig(XmlNode _All)
        {
            // get the main FindContours
            XmlNode _NodePar = _All.SelectSingleNode("FindContours");
            //Check if it exists if not exit and keep the default parameters
            if (_NodePar == null) return PxVisionError.VisionNoError;
            //load CameraRegion
            Rectangle _camreg;
            if (!PxGeneral.LoadRegion(_NodePar, out _camreg)) return PxVisionError.CfgLoadError;
            CameraRegion = _camreg;
            //load border
            PxBorder _b;
            if (!MyPxCore.LoadBorder(_NodePar, out _b)) return PxVisionError.CfgLoadError;
            Border = _b;
            //load contour prop
            MinLength = PxGeneral.GetElementD(_NodePar, "MinLength");
            MaxLength = PxGeneral.GetElementD(_NodePar, "MaxLength");
            InsideOutSideAreaTolerance = PxGeneral.GetElementD(_NodePar, "InsideOutSideAreaTolerance");
            RemoveInsideOutsideMode = (InsideOutsideMode)PxGeneral.GetElementI(_NodePar, "RemoveInsideOutsideMode");
            FromHierachy = PxGeneral.GetElementI(_NodePar, "FromHierachy");
            ToHierachy = PxGeneral.GetElementI(_NodePar, "ToHierachy");
            ChainApproxMethod = PxGeneral.GetElementI(_NodePar, "ChainApproxMethod");
            Smoothing = PxGeneral.GetElementD(_NodePar, "Smoothing");
            NurbsRes = PxGeneral.GetElementD(_NodePar, "NurbsRes");
            SplineOrder = PxGeneral.GetElementI(_NodePar, "SplineOrder");
            PolyLineRes = PxGeneral.GetElementD(_NodePar, "PolyLineRes");
            AngleLineReduction = PxGeneral.GetElementD(_NodePar, "AngleLineReduction");
            // MinLengthReduction is read inside a try block, so a failing read sets it to 0.0
            // instead of ending the load. The keys read above have no such guard.
            try
            {
                MinLengthReduction = PxGeneral.GetElementD(_NodePar, "MinLengthReduction");
            }
            catch
            {
                MinLengthReduction = 0.0;
            }
            // If any of the three Bezier reads throws, all three get fixed values. The fallback
            // for BezierSmoothValue is 0.0, while SetDefault uses 0.8.
            try
            {
                BezierResolution = PxGeneral.GetElementD(_NodePar, "BezierResolution");
                BezierSmoothValue = PxGeneral.GetElementD(_NodePar, "BezierSmoothValue");
                BezierMinLen = PxGeneral.GetElementD(_NodePar, "BezierMinLen");
            }
            catch
            {
                BezierResolution = 1.0;
                BezierSmoothValue = 0.0;
                BezierMinLen = 0.1;
            }
            return PxVisionError.VisionNoError;
        }

        /// <summary>
        /// Writes the same element names that LoadConfig reads. RemoveInsideOutsideMode is written
        /// as its enum integer, so stored files depend on the enum's member order.
        /// </summary>
        public XmlElement GetConfig(XmlDocument _Doc)
        {
            // FindContours
            XmlElement _MainNode = _Doc.CreateElement("FindContours");
            //save camera region
            _MainNode.AppendChild(PxGeneral.GetCfgRegion(_Doc, CameraRegion));
            //save border
            _MainNode.AppendChild(MyPxCore.GetCfgBorder(_Doc, Border));
            PxGeneral.CreateElement(_Doc, _MainNode, "MinLength", MinLength);
            PxGeneral.CreateElement(_Doc, _MainNode, "MaxLength", MaxLength);
            PxGeneral.CreateElement(_Doc, _MainNode, "InsideOutSideAreaTolerance", InsideOutSideAreaTolerance);
            PxGeneral.CreateElement(_Doc, _MainNode, "RemoveInsideOutsideMode", (int)RemoveInsideOutsideMode);
            PxGeneral.CreateElement(_Doc, _MainNode, "FromHierachy", FromHierachy);
            PxGeneral.CreateElement(_Doc, _MainNode, "ToHierachy", ToHierachy);
            PxGeneral.CreateElement(_Doc, _MainNode, "ChainApproxMethod", ChainApproxMethod);
            PxGeneral.CreateElement(_Doc, _MainNode, "Smoothing", Smoothing);
            PxGeneral.CreateElement(_Doc, _MainNode, "NurbsRes", NurbsRes);
            PxGeneral.CreateElement(_Doc, _MainNode, "SplineOrder", SplineOrder);
            PxGeneral.CreateElement(_Doc, _MainNode, "PolyLineRes", PolyLineRes);
            PxGeneral.CreateElement(_Doc, _MainNode, "AngleLineReduction", AngleLineReduction);
            PxGeneral.CreateElement(_Doc, _MainNode, "MinLengthReduction", MinLengthReduction);
            PxGeneral.CreateElement(_Doc, _MainNode, "BezierResolution", BezierResolution);
            PxGeneral.CreateElement(_Doc, _MainNode, "BezierSmoothValue", BezierSmoothValue);
            PxGeneral.CreateElement(_Doc, _MainNode, "BezierMinLen", BezierMinLen);
            return _MainNode;
        }

        /// <summary>
        /// Linear search of the accepted contours by their source index. _CheckPerc uses it to
        /// require that the parent was kept.
        /// </summary>
        private bool _CheckIsInserted(int _Index)
        {
            for (int i = 0; i < Contours.Count; i++)
            {
                if (Contours[i].Index == _Index) return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the first accepted contour with the given source index, and does nothing if none
        /// matches.
        /// </summary>
        private void _RemoveFromList(int _Index)
        {
            for (int i = 0; i < Contours.Count; i++)
            {
                if (Contours[i].Index == _Index)
                {
                    Contours.RemoveAt(i);                    
                    return;
                }
            }
        }

        // this function will build a list of number of contours
        private void _GetListHierarchy(Mat _Hierarchy)
        {
            // check if the hierarchy is empty
            if (_Hierarchy.IsEmpty) return;
            // loop on the number of contour
            int _i = 0;
            // Each Hier collects the contours linked by element 0 of their hierarchy entries. In
            // OpenCV's [next, previous, first child, parent] layout, element 0 is the next contour
            // on the same level. A contour not yet in any group starts a new group and pulls in
            // its whole chain, so groups are numbered in the order of their first unvisited
            // contour index.
            while (_i < _Contours.Size)
            {
                // _Notinserted becomes true when contour _i already belongs to a group. The nested
                // loops are a full scan, so the cost grows with the number of contours times the
                // number of indices already grouped.
                bool _Notinserted = false;
                //loop on the hierarchy to ckeck if a given hierarchy have a contour index inserted
                for (int _j = 0; _j < _MyHierarchy.Count; _j++)
                {
                    for (int _k = 0; _k < _MyHierarchy[_j].ContourIndex.Count; _k++)
                    {
                        if (_MyHierarchy[_j].ContourIndex[_k] == _i)
                        // the contours is already inserted in hierarchy
                        {
                            _Notinserted = true;
                            break;
                        }
                    }
                    if (_Notinserted)
                    {
                        break;
                    }
                }
                //the contours is already inserted in hierarchy we can go forward to the next contour 
                if (_Notinserted)
                {
                    _i++;
                    continue;
                }
                //the contour is no inserted is the first is a parent --> create a new hierarchy
                Hier _MyHier = new Hier();
                _MyHier.ContourIndex.Add(_i);
                _MyHierarchy.Add(_MyHier);
                // Reads element 0, the next contour on the same level, where -1 means _i is the
                // last contour on its level.
                int _FirstChild = (int)_Hierarchy.GetData().GetValue(0, _i, 0);
                if (_FirstChild != -1) _AddInList(_Hierarchy, _MyHierarchy.Count - 1, _FirstChild);
                _i++;
            }

        }

        /// <summary>
        /// Appends the chain recursively, one call per contour in it. An index above 1000 ends the
        /// chain there, and the later members then start groups of their own when _GetListHierarchy
        /// reaches them.
        /// </summary>
        private void _AddInList(Mat _Hierarchy, int _CurrHierachy, int _NextHierachy)
        {
            if (_NextHierachy > 1000) return;
            _MyHierarchy[_CurrHierachy].ContourIndex.Add(_NextHierachy);
            int _NextHierarchy = (int)_Hierarchy.GetData().GetValue(0, _NextHierachy, 0);
            if (_NextHierarchy != -1) _AddInList(_Hierarchy, _CurrHierachy, _NextHierarchy);
        }

        /// <summary>
        /// True when the contour's parent is the contour just before it, the parent was accepted,
        /// and the parent's perimeter exceeds the current one by at most _InOut percent. For
        /// example, a parent of 103 px and a child of 100 px give 103*100/100-100 = 3, which passes
        /// a tolerance of 3. A parent shorter than its child gives a negative value and always
        /// passes.
        /// </summary>
        private bool _CheckPerc(int _Current, int _Index, double _InOut, double _CurrentLen)
        {
            if (_Current == _Index-1 && _InOut > 0.0 && _CheckIsInserted(_Index-1))
            {
                double _PrevLen = CvInvoke.ArcLength(_Contours[_Index - 1], true);
                double _Test = (_PrevLen * 100.0 / _CurrentLen)-100;
                if (_Test <= _InOut) return true;
            }
            return false;
        }

        /// <summary>
        /// A null array counts as too short.
        /// </summary>
        private bool _CheckLenPoints(Point[] _InputPoints, int _LenMin)
        {
            if (_InputPoints == null) return false;
            if (_InputPoints.Length < _LenMin) return false;
            return true;
        }

        private Point _PointOnCurve(Point _P0, Point _P1, Point _P2, Point _P3, double _T)
        {
            Point _ptResult = new Point();

            double _T2 = _T * _T;
            double _T3 = _T2 * _T;

            _ptResult.X = (int)
                (0.5f * (
                    (2.0f * _P1.X) +
                    (-_P0.X + _P2.X) * _T +
                    (2.0f * _P0.X - 5.0f * _P1.X + 4 * _P2.X - _P3.X) * _T2 +
                    (-_P0.X + 3.0f * _P1.X - 3.0f * _P2.X + _P3.X) * _T3
                  )
                );
            _ptResult.Y = (int)
                (0.5f * (
                    (2.0f * _P1.Y) +
                    (-_P0.Y + _P2.Y) * _T +
                    (2.0f * _P0.Y - 5.0f * _P1.Y + 4 * _P2.Y - _P3.Y) * _T2 +
                    (-_P0.Y + 3.0f * _P1.Y - 3.0f * _P2.Y + _P3.Y) * _T3
                    )
                );

            return _ptResult;
        }

        private Point[] _SplineCatmullRom(Point[] _InputPoints)
        {
            var _MyInt = _InputPoints.ToList<Point>();
            if (!_CheckLenPoints(_InputPoints, 4)) return _InputPoints;

            if (_InputPoints[0] == _InputPoints[_InputPoints.Length - 1])
                _MyInt.RemoveAt(_MyInt.Count - 1);
            _MyInt.Add(_MyInt[0]);
            _MyInt.Add(_MyInt[1]);
            _MyInt.Add(_MyInt[2]);
            List<Point> finalPath = new List<Point>();

            //Loop through all the points
            for (int j = 0; j < _MyInt.Count - 3; j++)
            {
                //Get the points that influence the curve. Makes 4 points
                var P0 = _MyInt[j];
                var P1 = _MyInt[j + 1];
                var P2 = _MyInt[j + 2];
                var P3 = _MyInt[j + 3];

                for (int i = 0; i < _SplineNrInterp; i++)
                {
                    double t = 1.0;
                    t = t / _SplineNrInterp;
                    finalPath.Add(_PointOnCurve(P0, P1, P2, P3, t * i));
                }
            }
            finalPath.Add(_MyInt[_MyInt.Count - 2]);

            return finalPath.ToArray();
        }

        /// <summary>
        /// Point coordinates are integers, so the 0.001 test amounts to exact equality of the first
        /// and last points, while _PerformSmoothing allows a 1 px gap.
        /// </summary>
        private bool _IsClosed(Point[] _Points)
        {
            double _Diffx = Math.Abs(_Points[0].X - _Points[_Points.Length - 1].X);
            double _DiffY = Math.Abs(_Points[0].Y - _Points[_Points.Length - 1].Y);
            if (_Diffx < 0.001 && _DiffY < 0.001) return true;
            return false;
        }

        /// <summary>
        /// Builds one cubic segment between each pair of consecutive points and joins their
        /// samples. Each segment's samples begin with its start point and end with its end point,
        /// so every join point appears twice in the output. Arrays with fewer than 3 points are
        /// returned unchanged.
        /// </summary>
        private Point[] _Bezier(Point[] _InputPoints)
        {
            //do nothing if there are too few points
            if (!_CheckLenPoints(_InputPoints, 3)) return _InputPoints;

            List<Point> _PtOut = new List<Point>();
            // check if it's closed
            bool _Closed = _IsClosed(_InputPoints);
            List<BeizerCurveSegment> _MyCurveSegment = _BeizerCurves(_InputPoints.ToList(), _BezierSmoothValue, _Closed);
            for (int _i = 0; _i < _MyCurveSegment.Count; _i++)
            {
                List<Point> _ptInt = _InterpolationBezier(_MyCurveSegment[_i].StartPoint,
                    _MyCurveSegment[_i].FirstControlPoint, _MyCurveSegment[_i].SecondControlPoint,
                    _MyCurveSegment[_i].EndPoint, _BezierResolution, _BezierMinLen);
                _PtOut.AddRange(_ptInt.ToArray());
            }
            return _PtOut.ToArray();
        }      

        private double _GetLineLength(Point _P1, Point _P2)
        {
            return _GetLineLength(_P1.X, _P1.Y, _P2.X, _P2.Y);
        }

        private double _GetLineLength(double _X, double _Y, double _X1, double _Y1)
        {
            double X_comp = Math.Abs(_X - _X1);
            double Y_comp = Math.Abs(_Y - _Y1);
            return Math.Sqrt((X_comp * X_comp) + (Y_comp * Y_comp));
        }

        /// <summary>
        /// For example, a length of 50 with resolution 10 gives (50*10)/100 = 5 samples. A length
        /// of 5 with resolution 10 gives 0, which the floor raises to 1.
        /// </summary>
        private int _GetLim(double _Len, double _Res)
        {
            // get the lim of the points n function of resolution ( the step ) and the len of the curve
            int _Lim = (int)((_Len * (_Res)) / 100);
            //set the minimum of the lim at 1 if a result smallest is passed
            if (_Lim <= 0) _Lim = 1;
            return _Lim;
        }

        /// <summary>
        /// Evaluates the cubic Bernstein form at t = _Count/_Res, so _Count equal to _Res gives the
        /// end point. Coordinates are rounded to 4 decimals and then truncated by the int cast:
        /// 12.99996 becomes 13.0 and then 13, but 12.7 becomes 12.
        /// </summary>
        private Point _GetBezierPoint(int _Count, int _Res, Point _Start, Point _First, Point _Second, Point _End)
        {
            double _t = ((double)_Count / (double)_Res);
            double _BezierValueX = _Start.X * Math.Pow(1 - _t, 3) + 3 * _t * _First.X * Math.Pow(1 - _t, 2) +
                                  3 * Math.Pow(_t, 2) * _Second.X * (1 - _t) + Math.Pow(_t, 3) * _End.X;
            double _BezierValueY = _Start.Y * Math.Pow(1 - _t, 3) + 3 * _t * _First.Y * Math.Pow(1 - _t, 2) +
                                  3 * Math.Pow(_t, 2) * _Second.Y * (1 - _t) + Math.Pow(_t, 3) * _End.Y;
            double X = Math.Round(_BezierValueX, 4);
            double Y = Math.Round(_BezierValueY, 4);

            return new Point((int)X, (int)Y);
        }

        /// <summary>
        /// The sample count comes from the straight start-to-end distance, not the curve length.
        /// The spacing of the first two samples is probed, and if it is below MinLen, Resolution is
        /// divided by MinLen/spacing and the count is recomputed. For example, a distance of 100
        /// with Resolution 20 gives 20 samples, and a probed spacing of 0.05 with MinLen 0.1 halves
        /// Resolution to 10, giving 10 samples. A spacing of 0 makes the ratio infinite and
        /// Resolution 0, and _GetLim's floor then leaves one sample.
        /// </summary>
        private List<Point> _InterpolationBezier(Point StartPoint, Point FirstControlPoint, Point SecondControlPoint, Point EndPoint, double Resolution, double MinLen)
        {
            List<Point> ptPoint = new List<Point>();
            //get length
            var _Len = _GetLineLength(StartPoint, EndPoint);
            ptPoint.Add(StartPoint);
            // get the lim n of points
            int _Lim = _GetLim(_Len, Resolution);
            // analyze the first if is < of the min len
            Point _BezPoint1 = _GetBezierPoint(1, _Lim, StartPoint, FirstControlPoint, SecondControlPoint, EndPoint);
            Point _BezPoint2 = _GetBezierPoint(2, _Lim, StartPoint, FirstControlPoint, SecondControlPoint, EndPoint);
            var _CheckLen = _GetLineLength(_BezPoint1, _BezPoint2);
            if (_CheckLen < MinLen)
            {
                var _Ratio = MinLen / _CheckLen;
                Resolution /= _Ratio;
                _Lim = _GetLim(_Len, Resolution);
            }
            // Samples t = 1/_Lim through 1, so the end point is included, and the start point was
            // already added above.
            for (int _f = 1; _f <= _Lim; _f++) ptPoint.Add(_GetBezierPoint(_f, _Lim, StartPoint, FirstControlPoint, SecondControlPoint, EndPoint));
            return ptPoint;
        }

        /// <summary>
        /// For the segment from point i to point i+1, uses the neighbours before and after it. On a
        /// closed path, the neighbour before the first point is Count-2 and the one after the last
        /// segment is index 1, which skips the repeated closing point. On an open path, the missing
        /// neighbour is the endpoint itself.
        /// </summary>
        private static List<BeizerCurveSegment> _BeizerCurves(List<Point> _InputPoints, double _SmoothValue, bool _Closed)
        {
            var _Curves = new List<BeizerCurveSegment>();

            for (int _i = 0; _i < _InputPoints.Count - 1; ++_i)
            {
                double _x1 = _InputPoints[_i].X;
                double _y1 = _InputPoints[_i].Y;
                double _x2 = _InputPoints[_i + 1].X;
                double _y2 = _InputPoints[_i + 1].Y;

                double _xPrev, _yPrev;
                if (_i == 0)
                {
                    if (_Closed)
                    {
                        _xPrev = _InputPoints[_InputPoints.Count - 2].X;
                        _yPrev = _InputPoints[_InputPoints.Count - 2].Y;
                    }
                    else
                    {
                        _xPrev = _InputPoints[_i].X;
                        _yPrev = _InputPoints[_i].Y;
                    }
                }
                else
                {
                    _xPrev = _InputPoints[_i - 1].X;
                    _yPrev = _InputPoints[_i - 1].Y;
                }

                double _NextNextX, _NextNextY;
                if (_i == _InputPoints.Count - 2)
                {
                    if (_Closed)
                    {
                        _NextNextX = _InputPoints[1].X;
                        _NextNextY = _InputPoints[1].Y;
                    }
                    else
                    {
                        _NextNextX = _InputPoints[_i + 1].X;
                        _NextNextY = _InputPoints[_i + 1].Y;
                    }
                }
                else
                {
                    _NextNextX = _InputPoints[_i + 2].X;
                    _NextNextY = _InputPoints[_i + 2].Y;
                }

                // Midpoints of the previous, current and next edges. Each pair of midpoints is
                // split in the ratio of the adjoining edge lengths to get _xm1 and _xm2.
                double _xMid1 = (_xPrev + _x1) / 2;
                double _yMid1 = (_yPrev + _y1) / 2;


                double _xMid2 = (_x1 + _x2) / 2;
                double _yMid2 = (_y1 + _y2) / 2;

                double _xMid3 = (_x2 + _NextNextX) / 2;
                double _yMid3 = (_y2 + _NextNextY) / 2;

                //distance points
                double _DistPrevPoint = Math.Sqrt((_x1 - _xPrev) * (_x1 - _xPrev) + (_y1 - _yPrev) * (_y1 - _yPrev));
                double _DistCurrPoint = Math.Sqrt((_x2 - _x1) * (_x2 - _x1) + (_y2 - _y1) * (_y2 - _y1));
                double _DistNextPoint = Math.Sqrt((_NextNextX - _x2) * (_NextNextX - _x2) + (_NextNextY - _y2) * (_NextNextY - _y2));

                double _AppowX = _DistPrevPoint / (_DistPrevPoint + _DistCurrPoint);
                double _AppowY = _DistCurrPoint / (_DistCurrPoint + _DistNextPoint);

                //my interpolation point
                double _xm1 = _xMid1 + (_xMid2 - _xMid1) * _AppowX;
                double _ym1 = _yMid1 + (_yMid2 - _yMid1) * _AppowX;

                double _xm2 = _xMid2 + (_xMid3 - _xMid2) * _AppowY;
                double _ym2 = _yMid2 + (_yMid3 - _yMid2) * _AppowY;


                //adjust depending on smootherness
                double _FirstControlX = _xm1 + (_xMid2 - _xm1) * _SmoothValue + _x1 - _xm1;
                double _FirstControlY = _ym1 + (_yMid2 - _ym1) * _SmoothValue + _y1 - _ym1;

                double _SecondControlX = _xm2 + (_xMid2 - _xm2) * _SmoothValue + _x2 - _xm2;
                double _SecondControlY = _ym2 + (_yMid2 - _ym2) * _SmoothValue + _y2 - _ym2;

                // On open paths, the first and last segments use their own endpoint as the outer
                // control point.
                _Curves.Add(new BeizerCurveSegment
                {
                    StartPoint = new Point((int)_x1, (int)_y1),
                    EndPoint = new Point((int)_x2, (int)_y2),
                    FirstControlPoint = (_i == 0 && !_Closed) ? new Point((int)_x1, (int)_y1) : new Point((int)_FirstControlX, (int)_FirstControlY),
                    SecondControlPoint = (_i == _InputPoints.Count - 2 && !_Closed) ? new Point((int)_x2, (int)_y2) : new Point((int)_SecondControlX, (int)_SecondControlY)
                });
            }

            return _Curves;
        }

        /// <summary>
        /// -1 selects every index, and any other value selects only that one contour.
        /// </summary>
        private bool _CheckOnlySelected(int _Index)
        {
            if (OnlySelected == -1) return true;
            if (_Index == OnlySelected) return true;
            return false;
        }


        /// <summary>
        /// Returns true when the contour must be skipped. A contour other than OnlySelected returns
        /// false, so it is never dropped by length. For example, with MinLength 50 and MaxLength 0,
        /// a contour of length 40 is skipped and one of length 5000 is kept.
        /// </summary>
        private bool _TestMinMaxLen(double _CurrentLen, int _Index)
        {
            if (!_CheckOnlySelected(_Index)) return false;
            if (_CurrentLen < MinLength) return true;
            if (MaxLength > 0.0)
            {
                if (_CurrentLen > MaxLength) return true;
            }
            return false;
        }

        /// <summary>
        /// True only when _Mode is the configured mode, the tolerance is positive, the contour is
        /// not index 0, and _CheckPerc matches. _Current is the parent index taken from the
        /// hierarchy.
        /// </summary>
        private bool _RemoveInsideOutside(double _CurrentLen, int _Current, int _Index, InsideOutsideMode _Mode)
        {
            if (!_CheckOnlySelected(_Index)) return false;
            if (_Index > 0 && RemoveInsideOutsideMode == _Mode &&
                InsideOutSideAreaTolerance > 0.0)
            {
                if (_CheckPerc(_Current, _Index,
                    InsideOutSideAreaTolerance, _CurrentLen)) return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces _Cpoints with an ApproxPolyDP simplification of the raw contour, not of the
        /// current buffer, using epsilon = arc length × PolyLineRes (for example 400 px × 0.01 = 4
        /// px). The result is closed by repeating its first vertex.
        /// </summary>
        private void _FilterPoly(double _CurrentLen, int _Index)
        {
            if (!_CheckOnlySelected(_Index)) return;
            if (PolyLineRes > 0.0)
            {
                VectorOfPoint _vp = new VectorOfPoint();
                CvInvoke.ApproxPolyDP(_Contours[_Index], _vp, _CurrentLen * PolyLineRes, true);
                _Cpoints = new Point[_vp.Size + 1];
                for (int j = 0; j < _vp.Size; j++) _Cpoints[j] = new Point(_vp[j].X, _vp[j].Y);
                _Cpoints[_vp.Size] = new Point(_vp[0].X, _vp[0].Y);
            }
        }

        /// <summary>
        /// Replaces the buffer in place via _PerformSmoothing only when Smoothing is positive.
        /// </summary>
        private void _FilterSmoothing(int _Index)
        {
            if (!_CheckOnlySelected(_Index)) return;
            if (Smoothing > 0.0)
                _Cpoints = _PerformSmoothing(_Cpoints);
        }

        /// <summary>
        /// Hands the buffer, the arc length and this instance to PxNurbs.Bspline when NurbsRes is
        /// positive.
        /// </summary>
        private void _FilterNurbs(double _CurrentLen, int _Index)
        {
            if (!_CheckOnlySelected(_Index)) return;
            if (NurbsRes > 0.0)
                _Cpoints = PxNurbs.Bspline(_Cpoints, _CurrentLen, this);
        }

        /// <summary>
        /// Runs for every selected contour and has no check of its own on AngleLineReduction or
        /// MinLengthReduction. The angle reduction runs before the length reduction.
        /// </summary>
        private void _ReducePointsAngleLen(int _Index)
        {
            if (!_CheckOnlySelected(_Index)) return;
            _Cpoints = PxNurbs.ReducePointsAngle(_Cpoints, this);
            _Cpoints = PxNurbs.ReducePointsLength(_Cpoints, this);
        }

        /// <summary>
        /// Strictly greater than 1.0, so the default BezierResolution of 1.0 skips this step.
        /// </summary>
        private void _FilterBezier(int _Index)
        {
            if (!_CheckOnlySelected(_Index)) return;
            if (_BezierResolution > 1.0) _Cpoints = _Bezier(_Cpoints);
        }

        //method to get the contour
        public void GetContours(Mat Source)
        {
            // clear the previous contour list
            Contours.Clear();
            // istantiate the contours var  using a VectorOfVectorOfPoints
            _Contours = new VectorOfVectorOfPoint();
            // prepare the Hierarchy Mat
            Mat _Hierarchy = new Mat();
            // call find contours using _ChainApproxMethod
            if (CameraRegion.Width > 0)
                CvInvoke.FindContours(Source, _Contours, _Hierarchy, RetrType.Tree, (ChainApproxMethod)ChainApproxMethod,
                    new System.Drawing.Point(CameraRegion.X, CameraRegion.Y));
            else
                CvInvoke.FindContours(Source, _Contours, _Hierarchy, RetrType.Tree, (ChainApproxMethod)ChainApproxMethod);
            // place the content of _hierarchy in an understandable format
            _MyHierarchy = new List<Hier>();
            // Must run before the loop, because _GetIndexHierarchy reads the groups it builds.
            _GetListHierarchy(_Hierarchy);
            //Get the hierarchies
            int[] _Hier = new int[_Contours.Size];
            // Element 3 of each hierarchy entry is the parent index, -1 for top-level contours,
            // and it feeds _CheckPerc.
            for (int j = 0; j < _Contours.Size; j++) _Hier[j] = (int)_Hierarchy.GetData().GetValue(0, j, 3);

            // start the loop
            for (int i = 0; i < _Contours.Size; i++)
            {
                // get the length of the contour
                double _CurrentLen = CvInvoke.ArcLength(_Contours[i], true);

                //check if border was set correctly and if it's a rect
                if (CameraRegion.Width > 0 && i == 0)
                    {
                        // Skips contour 0 when its perimeter is within 2% of the region
                        // rectangle's. For example, a 200×100 region gives 600, and a 590 px
                        // contour gives 600*100/590-100 ≈ 1.7, so it is skipped.
                        double _RegionPerimeter = CameraRegion.Width * 2 + CameraRegion.Height * 2;
                        double _PerimeterDiffPercent = (_RegionPerimeter * 100.0 / _CurrentLen) - 100.0;
                    if (Math.Abs(_PerimeterDiffPercent) <= 2) continue;
                }
                //test to know if it's greater or smaller than a certain len
                if (_TestMinMaxLen(_CurrentLen,i)) continue;

                int _Hierarchy1 = _Hier[i];
                // InternalPercMin drops the inner contour of a near-identical parent/child pair.
                // InternalPercMax instead removes the parent already accepted at index i-1 and
                // keeps the inner contour.
                if (_RemoveInsideOutside(_CurrentLen, _Hierarchy1, i, InsideOutsideMode.InternalPercMin)) continue;
                if (_RemoveInsideOutside(_CurrentLen, _Hierarchy1, i, InsideOutsideMode.InternalPercMax)) _RemoveFromList(i-1);

                PxPointsContours _SingleContour = new PxPointsContours();
                _Cpoints = _Contours[i].ToArray();
                // Contours with fewer than 2 points are dropped, and the rest get a copy of their
                // first point appended so the buffer is closed before filtering.
                if (_Cpoints.Length < 2) continue;
                Array.Resize(ref _Cpoints, _Cpoints.Length + 1);
                _Cpoints[_Cpoints.Length - 1].X = _Cpoints[0].X;
                _Cpoints[_Cpoints.Length - 1].Y = _Cpoints[0].Y;

                // Order matters here: each step works on the previous step's _Cpoints, except
                // _FilterPoly, which starts again from the raw contour.
                _FilterPoly(_CurrentLen, i);

                _FilterSmoothing(i);

                _FilterNurbs(_CurrentLen, i);
                _ReducePointsAngleLen(i);
                _FilterBezier(i);
                if (_Cpoints.Length == 0) continue;
                for (int _c = 0; _c < _Cpoints.Length; _c++)
                {
                    PxPoint _P = new PxPoint(_Cpoints[_c].X, _Cpoints[_c].Y);
                    _SingleContour.Points.Add(_P);
                }
                // set the index number
                _SingleContour.Index = i;
                // set the hierarchy
                _SingleContour.Hierachy = _GetIndexHierarchy(i);

                // calculate the area
                _SingleContour.Area = (int)CvInvoke.ContourArea(_Contours[i], false);
                // The area comes from the raw contour, not the filtered points, and contours with
                // zero area are dropped.
                if (_SingleContour.Area <= 0) continue;
                int _TotArea = Source.Width * Source.Height;
                // Drops contours that cover nearly the whole image. With a 640×480 source (307200)
                // and an area of 302000, 307200*100/302000-100 is about 1.7, which is at most 2,
                // so the contour is skipped.
                double _AreaDiff = (_TotArea*100 / _SingleContour.Area)-100;
                if (_AreaDiff <= 2) continue;
                //adding the last
                Contours.Add(_SingleContour);
            }

            // These two modes work on the accepted list after all contours have been processed.
            if (RemoveInsideOutsideMode == InsideOutsideMode.InternalAll) _RemoveAllInternal();
            if (RemoveInsideOutsideMode == InsideOutsideMode.HierarchyInterval) _RemoveHierarchyInterval();
            // _Contours stays alive after return, and only the hierarchy Mat is disposed.
            _Hierarchy.Dispose();
            _Cpoints = null;
        }

        /// <summary>
        /// Keeps contours whose group number lies within FromHierachy..ToHierachy. Equal bounds, or
        /// a ToHierachy below FromHierachy other than -1, leave the list untouched. For example,
        /// From 1 with To -1 removes only group 0.
        /// </summary>
        private void _RemoveHierarchyInterval()
        {
            if (FromHierachy == ToHierachy) return;
            if (ToHierachy > -1 && ToHierachy < FromHierachy) return;
            int _FromHier = FromHierachy;
            int _ToHier = ToHierachy;
            if (_ToHier == -1) _ToHier = int.MaxValue;
            for (int i = 0; i < Contours.Count; i++)
            {
                if (Contours[i].Hierachy < _FromHier ||
                    Contours[i].Hierachy > _ToHier)
                {
                    //Remove
                    Contours.RemoveAt(i);
                    // Restarts the scan at 0 after each removal, since the loop's i++ follows.
                    i = -1;
                }
            }
        }

        /// <summary>
        /// Finds the smallest group number among the accepted contours and removes every contour
        /// with a larger one. An empty list leaves _MaxHier at int.MaxValue, and nothing is
        /// removed.
        /// </summary>
        private void _RemoveAllInternal()
        {
            int _MaxHier = int.MaxValue;
            for (int i = 0; i < Contours.Count; i++)
            {
                if (Contours[i].Hierachy < _MaxHier) _MaxHier = Contours[i].Hierachy;
            }
            if (_MaxHier != int.MaxValue)
            {
                for (int i = 0; i < Contours.Count; i++)
                {
                    if (Contours[i].Hierachy > _MaxHier)
                    {
                        //Remove
                        Contours.RemoveAt(i);
                        i = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the position of the group that holds the index, which GetContours stores as
        /// Hierachy, or -1 when no group holds it.
        /// </summary>
        private int _GetIndexHierarchy(int _Index)
        {
            for (int _j = 0; _j < _MyHierarchy.Count; _j++)
            {
                for (int _k = 0; _k < _MyHierarchy[_j].ContourIndex.Count; _k++)
                {
                    if (_MyHierarchy[_j].ContourIndex[_k] == _Index) return _j;
                }
            }
            return -1;
        }

        

        //smoothing function
        private Point[] _PerformSmoothing(Point[] _Points)
        {
            double _Result;
            var _Den = Smoothing;
            // The path is treated as closed when the first and last points are within 1 px on both
            // axes.
            bool _IsClosed = false;
            double _Diffx = Math.Abs(_Points[0].X - _Points[_Points.Length - 1].X);
            double _DiffY = Math.Abs(_Points[0].Y - _Points[_Points.Length - 1].Y);
            if (_Diffx <= 1.0 && _DiffY <= 1.0) _IsClosed = true;

            // A forward pass done in place on the caller's array: each next point becomes (1 −
            // Smoothing) × the already updated previous point + Smoothing × itself. For example,
            // with Smoothing 0.25, a previous x of 10 and a next x of 20 give 12.5, which
            // Convert.ToInt32 rounds half to even, giving 12.
            for (int i = 0; i < _Points.Length; i++)
            {
                int current;
                if (i < _Points.Length - 1) current = i + 1;
                else
                {
                    // On an open path the loop returns at the last point, so the copy into point 0
                    // below runs only for closed paths.
                    if (_IsClosed) current = 0;
                    else return _Points;
                }

                _Result = _Points[i].X * (1.0 - _Den) + _Points[current].X * (_Den);
                _Points[current].X = Convert.ToInt32(_Result);

                _Result = _Points[i].Y * (1.0 - _Den) + _Points[current].Y * (_Den);
                _Points[current].Y = Convert.ToInt32(_Result);
            }
            
            // The last iteration blended the last point into point 0, and point 0 is then
            // overwritten with the last point so the path stays closed.
            _Points[0].X = _Points[_Points.Length - 1].X;
            _Points[0].Y = _Points[_Points.Length - 1].Y;
            return _Points;

        }

        /// <summary>
        /// Stored in configuration as its integer value, from InternalPercMin 0 through none 4, so
        /// the member order is part of the file format.
        /// </summary>
        public enum InsideOutsideMode
        {
            InternalPercMin,
            InternalPercMax,
            InternalAll,
            HierarchyInterval,
            none
        }
    }

    /// <summary>
    /// One group of contour indices collected along a same-level chain by _GetListHierarchy. Its
    /// position in _MyHierarchy is the Hierachy number given to those contours.
    /// </summary>
    class Hier
    {
        internal List<int> ContourIndex = new List<int>();
    }
}
