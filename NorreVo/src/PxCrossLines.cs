/*
 * Finds where two edge lines cross inside rectangular regions of an image, one region per
 * PxCrossLinesSet, and saves or loads those regions as XML (LoadConfig reads at most five).
 * GetCrossLines handles each set in turn. _SetFitLinePar first turns the set's center, size and
 * orientation (0, 90, 180 or 270) into corner fields and four outline segments that all later
 * helpers read, so it must run before them for each set. ModeSearch then picks one of three paths.
 * Mode 0 slides a PxFitLine band across the region and votes on the angles it returns; mode 2
 * probes edge points outward from the largest blob and fits two lines; any other mode runs
 * probabilistic Hough and narrows the pairwise crossings to one candidate through a chain of
 * filters. Results, angles, border-clipped segments and counters are written into the set objects,
 * and the image made by _Clean replaces the caller's Mat.
 */
using PxCameraManager;
using static NorreVo.PxCore;
using PxVisionUtility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using Emgu.CV.CvEnum;
using static Emgu.CV.CvInvoke;

namespace NorreVo
{
    /// <summary>
    /// Registers itself in MyPxCore.TypesAcq when constructed. The private fields at the end hold
    /// the geometry and candidate lists of the set being processed and are overwritten for each set
    /// inside GetCrossLines, so one instance works on one set at a time.
    /// </summary>
    public class PxCrossLines : CfgI
    {
        private readonly PxCore MyPxCore;
        /// <summary>
        /// LoadConfig replaces this whole list, and GetCrossLines writes its results into these
        /// same objects.
        /// </summary>
        public List<PxCrossLinesSet> CrossLinesSet = new List<PxCrossLinesSet>();

        public PxCrossLines(PxCore _MyPxCore)
        {
            MyPxCore = _MyPxCore;
            SetDefault();
            MyPxCore.TypesAcq.Add(this);
            _FitLine1 = new PxFitLine(_MyPxCore, false);
            _FitLine2 = new PxFitLine(_MyPxCore, false);
        }

        /// <summary>
        /// Upper bound on the sets LoadConfig reads; with seven Set nodes only the first five are
        /// used.
        /// </summary>
        public int GetMaxCount => 5;

        public void SetDefault()
        {
        }

        /// <summary>
        /// Rebuilds CrossLinesSet from the Set nodes under CrossLines/CrossLinesSet. A missing
        /// CrossLines node is not an error and leaves the list empty. If any read throws,
        /// CfgLoadError is returned and the sets read before the failing one stay in the list.
        /// </summary>
        public PxVisionError LoadConfig(XmlNode _All)
        {
            // The list is replaced before anything is read, so a failed or empty load never keeps
            // sets from an earlier configuration.
            CrossLinesSet = new List<PxCrossLinesSet>();
            var _MyNode = _All.SelectSingleNode("CrossLines");
            if (_MyNode == null) return PxVisionError.VisionNoError;
            var _Set = _MyNode.SelectSingleNode("CrossLinesSet");
            var _MyNodeList = _Set.SelectNodes("Set");
            var _n = _MyNodeList.Count;
            if (_n > GetMaxCount) _n = GetMaxCount;
            try
            {
                for (var _i = 0; _i < _n; _i++)
                {
                    var _MyData = new PxCrossLinesSet();
                    // Geometry and orientation are read as doubles; GetConfig formats exactly
                    // these five with MyPxCore.NewProvider.
                    _MyData.CenterX = PxGeneral.GetElementDset(_MyNodeList[_i], "CenterX");
                    _MyData.CenterY = PxGeneral.GetElementDset(_MyNodeList[_i], "CenterY");
                    _MyData.Width = PxGeneral.GetElementDset(_MyNodeList[_i], "Width");
                    _MyData.Height = PxGeneral.GetElementDset(_MyNodeList[_i], "Height");
                    _MyData.CrossLinesAngle = PxGeneral.GetElementDset(_MyNodeList[_i], "CrossLinesAngle");
                    // Integer, byte and bool values go through separate PxGeneral helpers;
                    // GetConfig writes back these same 21 names.
                    _MyData.GripStep = PxGeneral.GetElementIset(_MyNodeList[_i], "GripStep");
                    _MyData.MinAreaClean = PxGeneral.GetElementIset(_MyNodeList[_i], "MinAreaClean");
                    _MyData.LineNearCrossPoint = PxGeneral.GetElementIset(_MyNodeList[_i], "LineNearCrossPoint");
                    _MyData.LineAngleTolerance = PxGeneral.GetElementIset(_MyNodeList[_i], "LineAngleTolerance");
                    _MyData.LineDuplicateCrossPointTolerance = PxGeneral.GetElementIset(_MyNodeList[_i],
                        "LineDuplicateCrossPointTolerance");
                    _MyData.LineCrossPointDistanceTolerance = PxGeneral.GetElementIset(_MyNodeList[_i],
                        "LineCrossPointDistanceTolerance");
                    _MyData.LineDefinition = PxGeneral.GetElementIset(_MyNodeList[_i], "LineDefinition");
                    _MyData.EnableLine1 = PxGeneral.GetElementBoolset(_MyNodeList[_i], "EnableLine1");
                    _MyData.EnableLine2 = PxGeneral.GetElementBoolset(_MyNodeList[_i], "EnableLine2");
                    _MyData.Step = PxGeneral.GetElementIset(_MyNodeList[_i], "Step");
                    _MyData.GrayValue = PxGeneral.GetElementBset(_MyNodeList[_i], "GrayValue");
                    _MyData.Dark = PxGeneral.GetElementBoolset(_MyNodeList[_i], "Dark");
                    _MyData.Noise = PxGeneral.GetElementBset(_MyNodeList[_i], "Noise");
                    _MyData.ProbeStep = PxGeneral.GetElementBset(_MyNodeList[_i], "ProbeStep");
                    _MyData.ProbeAngleTolerance = PxGeneral.GetElementBset(_MyNodeList[_i], "ProbeAngleTolerance");
                    _MyData.ModeSearch = PxGeneral.GetElementBset(_MyNodeList[_i], "ModeSearch");
                    CrossLinesSet.Add(_MyData);
                }
            }
            catch
            {
                return PxVisionError.CfgLoadError;
            }

            return PxVisionError.VisionNoError;
        }

        /// <summary>
        /// Builds a CrossLines element holding one CrossLinesSet element with a Set child per
        /// entry, each value stored as an attribute under the name LoadConfig reads. Integers,
        /// bytes and bools use the default ToString, so bools are written as True or False. An
        /// empty list still yields the two wrapper elements.
        /// </summary>
        public XmlElement GetConfig(XmlDocument _Doc)
        {
            var _Master = _Doc.CreateElement("CrossLines");
            var _Set = _Doc.CreateElement("CrossLinesSet");

            for (var _i = 0; _i < CrossLinesSet.Count; _i++)
            {
                var _Element = _Doc.CreateElement("Set");
                _Element.SetAttribute("CenterX", CrossLinesSet[_i].CenterX.ToString(MyPxCore.NewProvider));
                _Element.SetAttribute("CenterY", CrossLinesSet[_i].CenterY.ToString(MyPxCore.NewProvider));
                _Element.SetAttribute("Width", CrossLinesSet[_i].Width.ToString(MyPxCore.NewProvider));
                _Element.SetAttribute("Height", CrossLinesSet[_i].Height.ToString(MyPxCore.NewProvider));
                _Element.SetAttribute("CrossLinesAngle", CrossLinesSet[_i].CrossLinesAngle.ToString(MyPxCore.NewProvider));
                _Element.SetAttribute("GripStep", CrossLinesSet[_i].GripStep.ToString());
                _Element.SetAttribute("MinAreaClean", CrossLinesSet[_i].MinAreaClean.ToString());
                _Element.SetAttribute("LineNearCrossPoint", CrossLinesSet[_i].LineNearCrossPoint.ToString());
                _Element.SetAttribute("LineAngleTolerance", CrossLinesSet[_i].LineAngleTolerance.ToString());
                _Element.SetAttribute("LineDuplicateCrossPointTolerance",
                    CrossLinesSet[_i].LineDuplicateCrossPointTolerance.ToString());
                _Element.SetAttribute("LineCrossPointDistanceTolerance",
                    CrossLinesSet[_i].LineCrossPointDistanceTolerance.ToString());
                _Element.SetAttribute("LineDefinition", CrossLinesSet[_i].LineDefinition.ToString());
                _Element.SetAttribute("EnableLine1", CrossLinesSet[_i].EnableLine1.ToString());
                _Element.SetAttribute("EnableLine2", CrossLinesSet[_i].EnableLine2.ToString());
                _Element.SetAttribute("Step", CrossLinesSet[_i].Step.ToString());
                _Element.SetAttribute("GrayValue", CrossLinesSet[_i].GrayValue.ToString());
                _Element.SetAttribute("Dark", CrossLinesSet[_i].Dark.ToString());
                _Element.SetAttribute("Noise", CrossLinesSet[_i].Noise.ToString());
                _Element.SetAttribute("ProbeStep", CrossLinesSet[_i].ProbeStep.ToString());
                _Element.SetAttribute("ProbeAngleTolerance", CrossLinesSet[_i].ProbeAngleTolerance.ToString());
                _Element.SetAttribute("ModeSearch", CrossLinesSet[_i].ModeSearch.ToString());
                _Set.AppendChild(_Element);
            }

            _Master.AppendChild(_Set);
            return _Master;
        }

        /// <summary>
        /// Turns the set's center, size and CrossLinesAngle into the corner fields that every later
        /// step reads, with Y growing downward as in image coordinates. _Sx,_Sy is the corner S
        /// that turns with the angle: top-right at 0, bottom-right at 90, bottom-left at 180 and
        /// top-left at 270; _Ex1,_Ey1 and _Ex2,_Ey2 are its two neighbouring corners. Only these
        /// four angle values are handled; any other value leaves the corner fields as the previous
        /// set left them.
        /// </summary>
        private void _SetFitLinePar(int _CrossLinesIndex)
        {
            switch (CrossLinesSet[_CrossLinesIndex].CrossLinesAngle)
            {
                // Example at 0 with center (100,50), Width 40 and Height 20: S is (120,40), E1
                // (80,40) and E2 (120,60). The Line1 band runs along the bottom side from (120,60)
                // to (80,60) with _Width1 20, and the Line2 band runs down the right side from
                // (120,40) to (120,60) with _Width2 40.
                case 0:
                    _Sx = CrossLinesSet[_CrossLinesIndex].CenterX + CrossLinesSet[_CrossLinesIndex].Width / 2.0;
                    _Sy = CrossLinesSet[_CrossLinesIndex].CenterY - CrossLinesSet[_CrossLinesIndex].Height / 2.0;
                    _Ex1 = _Sx - CrossLinesSet[_CrossLinesIndex].Width;
                    _Ey1 = _Sy;
                    _Ex2 = _Sx;
                    _Ey2 = _Sy + CrossLinesSet[_CrossLinesIndex].Height;
                    _StartX1 = _Ex2;
                    _StartY1 = _Ey2;
                    _EndX1 = _Ex1;
                    _EndY1 = _Ey2;
                    _Width1 = _Ey2 - _Sy;
                    _StartX2 = _Sx;
                    _StartY2 = _Sy;
                    _EndX2 = _Sx;
                    _EndY2 = _Ey2;
                    _Width2 = _Sx - _Ex1;
                    // _Lines[1] and _Lines[2] are the two sides through the corner opposite S.
                    // Together with _Lines[0] and _Lines[3], set after the switch, they form the
                    // closed outline S, E2, opposite corner, E1, which _GetIntersections clips
                    // lines against.
                    _Lines[1] = new Emgu.CV.Structure.LineSegment2D(new Point((int)_Ex2, (int)_Ey2),
                        new Point((int)_Ex1, (int)_Ey2));
                    _Lines[2] = new Emgu.CV.Structure.LineSegment2D(new Point((int)_Ex1, (int)_Ey2),
                        new Point((int)_Ex1, (int)_Ey1));
                    break;
                // At 90 E1 lies above S and E2 to its left, so the Line1 band is the left side,
                // running upward, and the Line2 band is the bottom side, running from right to
                // left.
                case 90:
                    _Sx = CrossLinesSet[_CrossLinesIndex].CenterX + CrossLinesSet[_CrossLinesIndex].Width / 2.0;
                    _Sy = CrossLinesSet[_CrossLinesIndex].CenterY + CrossLinesSet[_CrossLinesIndex].Height / 2.0;
                    _Ex1 = _Sx;
                    _Ey1 = _Sy - CrossLinesSet[_CrossLinesIndex].Height;
                    _Ex2 = _Sx - CrossLinesSet[_CrossLinesIndex].Width;
                    _Ey2 = _Sy;
                    _StartX1 = _Ex2;
                    _StartY1 = _Ey2;
                    _EndX1 = _Ex2;
                    _EndY1 = _Ey1;
                    // At orientation 90 the Line1 band moves along X, so _Width1 is the region's
                    // extent in X.
                    _Width1 = _Sx - _Ex2;
                    _StartX2 = _Sx;
                    _StartY2 = _Sy;
                    _EndX2 = _Ex2;
                    _EndY2 = _Sy;
                    _Width2 = _Sy - _Ey1;
                    _Lines[1] = new Emgu.CV.Structure.LineSegment2D(new Point((int)_Ex2, (int)_Ey2),
                        new Point((int)_Ex2, (int)_Ey1));
                    _Lines[2] = new Emgu.CV.Structure.LineSegment2D(new Point((int)_Ex2, (int)_Ey1),
                        new Point((int)_Ex1, (int)_Ey1));
                    break;
                // At 180 E1 lies to the right of S and E2 above it; the Line1 band runs along the
                // top side from left to right and the Line2 band runs up the left side.
                case 180:
                    _Sx = CrossLinesSet[_CrossLinesIndex].CenterX - CrossLinesSet[_CrossLinesIndex].Width / 2.0;
                    _Sy = CrossLinesSet[_CrossLinesIndex].CenterY + CrossLinesSet[_CrossLinesIndex].Height / 2.0;
                    _Ex1 = _Sx + CrossLinesSet[_CrossLinesIndex].Width;
                    _Ey1 = _Sy;
                    _Ex2 = _Sx;
                    _Ey2 = _Sy - CrossLinesSet[_CrossLinesIndex].Height;
                    _StartX1 = _Ex2;
                    _StartY1 = _Ey2;
                    _EndX1 = _Ex1;
                    _EndY1 = _Ey2;
                    _Width1 = _Sy - _Ey2;
                    _StartX2 = _Sx;
                    _StartY2 = _Sy;
                    _EndX2 = _Sx;
                    _EndY2 = _Ey2;
                    _Width2 = _Ex1 - _Sx;
                    _Lines[1] = new Emgu.CV.Structure.LineSegment2D(new Point((int)_Ex2, (int)_Ey2),
                        new Point((int)_Ex1, (int)_Ey2));
                    _Lines[2] = new Emgu.CV.Structure.LineSegment2D(new Point((int)_Ex1, (int)_Ey2),
                        new Point((int)_Ex1, (int)_Ey1));
                    break;
                // At 270 E1 lies below S and E2 to its right; the Line1 band runs down the right
                // side and the Line2 band runs along the top side.
                case 270:
                    _Sx = CrossLinesSet[_CrossLinesIndex].CenterX - CrossLinesSet[_CrossLinesIndex].Width / 2.0;
                    _Sy = CrossLinesSet[_CrossLinesIndex].CenterY - CrossLinesSet[_CrossLinesIndex].Height / 2.0;
                    _Ex1 = _Sx;
                    _Ey1 = _Sy + CrossLinesSet[_CrossLinesIndex].Height;
                    _Ex2 = _Sx + CrossLinesSet[_CrossLinesIndex].Width;
                    _Ey2 = _Sy;
                    _StartX1 = _Ex2;
                    _StartY1 = _Ey2;
                    _EndX1 = _Ex2;
                    _EndY1 = _Ey1;
                    _Width1 = _Ex2 - _Sx;
                    _StartX2 = _Sx;
                    _StartY2 = _Sy;
                    _EndX2 = _Ex2;
                    _EndY2 = _Sy;
                    _Width2 = _Ey1 - _Sy;
                    _Lines[1] = new Emgu.CV.Structure.LineSegment2D(new Point((int)_Ex2, (int)_Ey2),
                        new Point((int)_Ex2, (int)_Ey1));
                    _Lines[2] = new Emgu.CV.Structure.LineSegment2D(new Point((int)_Ex2, (int)_Ey1),
                        new Point((int)_Ex1, (int)_Ey1));
                    break;
            }

            // These two sides touch S itself and can be set after the switch because every branch
            // leaves S, E1 and E2 in the same roles. All outline coordinates are truncated to int.
            _Lines[0] = new Emgu.CV.Structure.LineSegment2D(new Point((int)_Sx, (int)_Sy), new Point((int)_Ex2, (int)_Ey2));
            _Lines[3] = new Emgu.CV.Structure.LineSegment2D(new Point((int)_Ex1, (int)_Ey1), new Point((int)_Sx, (int)_Sy));
        }

        /// <summary>
        /// Hands the margins around the region and a border color to PxGeneral.GetBorderDimension,
        /// finds contours in the result and, when _Rpixel is true, repaints them so that only the
        /// largest one keeps the foreground color. MinAreaClean is only compared with zero here:
        /// zero returns the input untouched, with _BestArea -1 and _Contours null. _BestArea
        /// receives a contour index, not an area, and _GetCrossLinesUseHoughProbe uses it to pick
        /// the blob.
        /// </summary>
        private Emgu.CV.Mat _Clean(Emgu.CV.Mat _SourceOrg, int _CrossLinesIndex, out int _BestArea,
            out Emgu.CV.Util.VectorOfVectorOfPoint _Contours, bool _Rpixel = true)
        {
            _BestArea = -1;
            _Contours = null;
            if (CrossLinesSet[_CrossLinesIndex].MinAreaClean == 0) return _SourceOrg;
            var _Border = new PxBorder();
            Emgu.CV.Structure.Bgr _MyClean;
            // Dark selects the colors: the border is white and the kept blob black when Dark is
            // true, and the reverse otherwise.
            if (CrossLinesSet[_CrossLinesIndex].Dark)
            {
                _Border.Color = new Emgu.CV.Structure.Bgr(255, 255, 255);
                _MyClean = new Emgu.CV.Structure.Bgr(0, 0, 0);
            }
            else
            {
                _Border.Color = new Emgu.CV.Structure.Bgr(0, 0, 0);
                _MyClean = new Emgu.CV.Structure.Bgr(255, 255, 255);
            }

            switch (CrossLinesSet[_CrossLinesIndex].CrossLinesAngle)
            {
                // Each margin is the distance from a side of the region to the matching image
                // edge. Example at 0 in a 640 by 480 image with S (120,40), E1 (80,40) and E2
                // (120,60): Left 80, Right 520, Top 40, Bottom 420.
                case 0:
                    _Border.Left = (int)_Ex1;
                    _Border.Right = (int)(_SourceOrg.Width - _Sx);
                    _Border.Top = (int)_Ey1;
                    _Border.Bottom = (int)(_SourceOrg.Height - _Ey2);
                    break;
                case 90:
                    _Border.Left = (int)_Ex2;
                    _Border.Right = (int)(_SourceOrg.Width - _Sx);
                    _Border.Top = (int)_Ey1;
                    _Border.Bottom = (int)(_SourceOrg.Height - _Ey2);
                    break;
                case 180:
                    _Border.Left = (int)_Ex2;
                    _Border.Right = (int)(_SourceOrg.Width - _Ex1);
                    _Border.Top = (int)_Ey2;
                    _Border.Bottom = (int)(_SourceOrg.Height - _Ey1);
                    break;
                case 270:
                    _Border.Left = (int)_Ex1;
                    _Border.Right = (int)(_SourceOrg.Width - _Ex2);
                    _Border.Top = (int)_Ey2;
                    _Border.Bottom = (int)(_SourceOrg.Height - _Ey1);
                    break;
            }

            var _AfterBorder = _SourceOrg.Clone();
            _AfterBorder = PxGeneral.GetBorderDimension(_AfterBorder, _Border, _SourceOrg.Width, _SourceOrg.Height, 0, 0);
            _Contours = new Emgu.CV.Util.VectorOfVectorOfPoint();
            var _Hierarchy = new Emgu.CV.Mat();
            // RetrType.List returns every contour, inner ones included, as a flat list without
            // nesting.
            FindContours(_AfterBorder, _Contours, _Hierarchy, RetrType.List, ChainApproxMethod.ChainApproxSimple,
                new Point());
            var _MaxArea = double.MinValue;
            var _Best = -1;
            // Contours covering 95% or more of the image count as the frame rather than a blob.
            // The last such index goes to _IdxMaxAreaC, and those contours are left out of the
            // best-area search. Example: 640 by 480 gives 307200, so the cut is 291840.
            double _MaxImageArea = _AfterBorder.Width * _AfterBorder.Height;
            _MaxImageArea -= _MaxImageArea * 5 / 100;
            var _IdxMaxAreaC = -1;
            for (var _C = 0; _C < _Contours.Size; _C++)
            {
                var _Area = ContourArea(_Contours[_C]);
                if (_Area >= _MaxImageArea)
                {
                    _IdxMaxAreaC = _C;
                    continue;
                }

                // Among the remaining contours the strictly largest area wins, so on a tie the
                // first one is kept.
                if (!(_Area > _MaxArea)) continue;
                _MaxArea = _Area;
                _Best = _C;
            }

            _BestArea = _Best;
            // _Best stays -1 when there are no contours or every one reaches the 95% cut; the
            // bordered image is then returned without repainting.
            if (_Best == -1 || !_Rpixel) return _AfterBorder;
            _RemovePixel(ref _AfterBorder, _Contours, _Border.Color, _MyClean, _Best, _CrossLinesIndex, _IdxMaxAreaC);
            return _AfterBorder;
        }

        /// <summary>
        /// Fills contours solid (thickness -1) on a BGR copy. The frame contour is skipped, the
        /// best one is painted with _Mark and every other one with _Clean. The result is converted
        /// to gray and replaces _Source through ref. As called from _Clean, _Clean is the border
        /// color and _Mark the opposite color, so the smaller blobs take the border color.
        /// </summary>
        private void _RemovePixel(ref Emgu.CV.Mat _Source, Emgu.CV.Util.VectorOfVectorOfPoint _Contours,
            Emgu.CV.Structure.Bgr _Clean, Emgu.CV.Structure.Bgr _Mark, int _IndexBest, int _CrossLinesIndex, int _IdxMaxAreaC)
        {
            var _Bgr = _Source.ToImage<Emgu.CV.Structure.Bgr, byte>();
            for (var _C = 0; _C < _Contours.Size; _C++)
            {
                if (_C == _IdxMaxAreaC) continue;
                if (_C == _IndexBest)
                {
                    DrawContours(_Bgr, _Contours, _C, _Mark.MCvScalar, -1);
                    continue;
                }

                DrawContours(_Bgr, _Contours, _C, _Clean.MCvScalar, -1);
            }

            // The result is a one-channel gray Mat whatever channel count came in, because the
            // image passes through BGR first.
            var _Gray = _Bgr.Convert<Emgu.CV.Structure.Gray, byte>();
            _Source = _Gray.Mat;
        }

        /// <summary>
        /// Sets _Region to the configured rectangle in image coordinates, built from the same
        /// corners as _SetFitLinePar and truncated to int. Any angle other than the four handled
        /// leaves an empty rectangle. _GetHoughLinesP crops to it and _AddPcross drops crossings
        /// outside it, so it must be rebuilt after _SetFitLinePar for each set.
        /// </summary>
        private void _CreateRegion(int _CrossLinesIndex)
        {
            _Region = new Rectangle();
            switch (CrossLinesSet[_CrossLinesIndex].CrossLinesAngle)
            {
                case 0:
                    _Region.X = (int)_Ex1;
                    _Region.Y = (int)_Ey1;
                    _Region.Width = (int)(_Sx - _Ex1);
                    _Region.Height = (int)(_Ey2 - _Sy);
                    break;
                case 90:
                    _Region.X = (int)_Ex2;
                    _Region.Y = (int)_Ey1;
                    _Region.Width = (int)(_Sx - _Ex2);
                    _Region.Height = (int)(_Ey2 - _Ey1);
                    break;
                case 180:
                    _Region.X = (int)_Ex2;
                    _Region.Y = (int)_Ey2;
                    _Region.Width = (int)(_Ex1 - _Sx);
                    _Region.Height = (int)(_Sy - _Ey2);
                    break;
                case 270:
                    _Region.X = (int)_Sx;
                    _Region.Y = (int)_Sy;
                    _Region.Width = (int)(_Ex2 - _Sx);
                    _Region.Height = (int)(_Ey1 - _Sy);
                    break;
            }
        }

        /// <summary>
        /// Finds straight segments inside _Region with probabilistic Hough, intersects every pair,
        /// groups the crossings into PcrossLines candidates in _LinesC and then filters them. The
        /// ref image is only read here; the work is done on a clone.
        /// </summary>
        private void _GetHoughLinesP(ref Emgu.CV.Mat SourceOrg, int _CrossLinesIndex)
        {
            var _Source = SourceOrg.Clone();
            // When MyPxFiltering has both Laplacian and CannyThreShold1 at zero, GetLaplacianImage
            // with 5 is applied to the clone first; otherwise the clone is used as it is.
            if (MyPxCore.MyPxFiltering.Laplacian == 0 && MyPxCore.MyPxFiltering.CannyThreShold1 == 0)
                _Source = MyPxCore.MyPxFiltering.GetLaplacianImage(_Source, 5);
            _CreateRegion(_CrossLinesIndex);
            // A Mat built from a Mat and a rectangle covers just that area, so Hough returns
            // coordinates relative to _Region, which are shifted back below.
            _Source = new Emgu.CV.Mat(_Source, _Region);
            var _LineDef = CrossLinesSet[_CrossLinesIndex].LineDefinition;
            // Hough settings: 0.5 pixel distance step, one-degree angle step, 40 votes,
            // LineDefinition as the minimum segment length and gaps of up to 4 pixels bridged.
            var _DistRes = .5;
            var _Angle = Math.PI / 180;
            var _ThreshHold = 40;
            while (true)
            {
                _LinesGet = HoughLinesP(_Source, _DistRes, _Angle, _ThreshHold, _LineDef, 4);
                // The segment count is capped at 200: above that, the minimum length is doubled
                // and Hough runs again. Example: LineDefinition 15 tries 15, then 30, then 60,
                // until 200 or fewer segments come back.
                if (_LinesGet.Length > 200)
                {
                    _LineDef += _LineDef;
                    continue;
                }

                break;
            }

            // Adds the region's X and Y to each endpoint so the segments are in full-image
            // coordinates, the frame _AddPcross and the later filters use.
            for (var _L = 0; _L < _LinesGet.Length; _L++)
            {
                var _X1 = _LinesGet[_L].P1.X + _Region.X;
                var _Y1 = _LinesGet[_L].P1.Y + _Region.Y;
                var _X2 = _LinesGet[_L].P2.X + _Region.X;
                var _Y2 = _LinesGet[_L].P2.Y + _Region.Y;
                _LinesGet[_L] = new Emgu.CV.Structure.LineSegment2D(new Point(_X1, _Y1), new Point(_X2, _Y2));
            }

            var _XX = new List<double>();
            var _YY = new List<double>();
            _LinesC = new List<PcrossLines>();
            // Every ordered pair is tried, so _AddPcross is called twice for each unordered pair
            // that meets.
            for (var _I = 0; _I < _LinesGet.Length; _I++)
            for (var _J = 0; _J < _LinesGet.Length; _J++)
            {
                if (_J == _I) continue;
                var _Found = PxGeometry.Get2LineIntersection(_LinesGet[_I], _LinesGet[_J], out var _X, out var _Y);
                if (!_Found) continue;
                _XX.Add(_X);
                _YY.Add(_Y);
                _AddPcross(_X, _Y, _LinesGet[_I], _LinesGet[_J], _CrossLinesIndex);
            }

            // The filters run in this order because _RemoveOutOfTolerance fills the near lengths,
            // far points and angles that the later ones read, and leaves each candidate one cross
            // point. The caller counts success only when exactly one candidate survives.
            _RemoveOutOfTolerance();
            _RemoveFarLines(_CrossLinesIndex);
            _RemoveAngleOutOfLimit(_CrossLinesIndex);
            _RemoveDuplicate(_CrossLinesIndex);
            _CalcPolyArea();
        }

        /// <summary>
        /// Keeps only the candidates whose triangle of cross point and the two far line points has
        /// the largest area; equal areas all stay. Example with areas 10, 30 and 20: 10 becomes the
        /// maximum, 30 replaces it and restarts the scan, then 10 and 20 are removed, leaving 30.
        /// </summary>
        private void _CalcPolyArea()
        {
            var _MaxArea = double.MinValue;
            for (var _I = 0; _I < _LinesC.Count; _I++)
            {
                var _Poly = new Point[3];
                _Poly[0] = new Point((int)_LinesC[_I].CrossPoints[0].X, (int)_LinesC[_I].CrossPoints[0].Y);
                _Poly[1] = _LinesC[_I].FarPointLines1;
                _Poly[2] = _LinesC[_I].FarPointLines2;
                var _VirtualArea = PxGeometry.GetPolygonArea(_Poly);
                if (_VirtualArea > _MaxArea)
                {
                    _MaxArea = _VirtualArea;
                    // Setting _I to -1 restarts the scan at index 0 after the loop's increment;
                    // the other filters use the same reset after RemoveAt shifts the list.
                    _I = -1;
                    continue;
                }

                if (_VirtualArea < _MaxArea)
                {
                    _LinesC.RemoveAt(_I);
                    _I = -1;
                    continue;
                }
            }
        }

        /// <summary>
        /// Filter for orientations 0 and 90. The two line angles are ordered so that _A1 is the
        /// smaller. A candidate is removed when _A1 is outside [_Ang1Min, _Ang1Max], _A2 is outside
        /// [_Ang2Min, _Ang2Max], or their gap differs from 90 by more than LineAngleTolerance.
        /// Example at 0 with tolerance 3: 180 and 268 are 88 apart, off by 2, and kept; 180 and 260
        /// are off by 10 and removed.
        /// </summary>
        private void _Remove090(double _Ang1Min, double _Ang1Max, double _Ang2Min, double _Ang2Max, int _CrossLinesIndex)
        {
            var _MinAng = CrossLinesSet[_CrossLinesIndex].LineAngleTolerance;
            for (var _I = 0; _I < _LinesC.Count; _I++)
            {
                double _A1, _A2;
                if (_LinesC[_I].AngleLines1[0] < _LinesC[_I].AngleLines2[0])
                {
                    _A1 = _LinesC[_I].AngleLines1[0];
                    _A2 = _LinesC[_I].AngleLines2[0];
                }
                else
                {
                    _A1 = _LinesC[_I].AngleLines2[0];
                    _A2 = _LinesC[_I].AngleLines1[0];
                }

                if (_A1 < _Ang1Min || _A1 > _Ang1Max || _A2 < _Ang2Min || _A2 > _Ang2Max)
                {
                    _LinesC.RemoveAt(_I);
                    _I = -1;
                    continue;
                }

                var _Ang = _A2 - _A1;
                _Ang = Math.Abs(_Ang - 90);
                if (_Ang > _MinAng)
                {
                    _LinesC.RemoveAt(_I);
                    _I = -1;
                }
            }
        }

        /// <summary>
        /// Filter for orientation 180, with _A2 the larger angle. An _A2 of 315 or more needs _A1
        /// from 45 up to but not including 90, and an _A2 of 135 or less needs _A1 of 45 or less.
        /// The gap is then folded, losing 180 when above 180, and the candidate is removed when it
        /// differs from 90 by more than LineAngleTolerance. Example: 80 and 350 are 270 apart,
        /// folded to 90, and kept.
        /// </summary>
        private void _Remove180(int _CrossLinesIndex)
        {
            var _MinAng = CrossLinesSet[_CrossLinesIndex].LineAngleTolerance;
            for (var _I = 0; _I < _LinesC.Count; _I++)
            {
                double _A1, _A2;
                if (_LinesC[_I].AngleLines1[0] < _LinesC[_I].AngleLines2[0])
                {
                    _A1 = _LinesC[_I].AngleLines1[0];
                    _A2 = _LinesC[_I].AngleLines2[0];
                }
                else
                {
                    _A1 = _LinesC[_I].AngleLines2[0];
                    _A2 = _LinesC[_I].AngleLines1[0];
                }

                if (_A2 >= 315)
                    if (_A1 < 45 || _A1 >= 90)
                    {
                        _LinesC.RemoveAt(_I);
                        _I = -1;
                        continue;
                    }

                if (_A2 <= 135)
                    if (_A1 > 45)
                    {
                        _LinesC.RemoveAt(_I);
                        _I = -1;
                        continue;
                    }

                var _Ang = _A2 - _A1;
                if (_Ang > 180) _Ang -= 180;
                _Ang = Math.Abs(_Ang - 90);
                if (_Ang > _MinAng)
                {
                    _LinesC.RemoveAt(_I);
                    _I = -1;
                }
            }
        }

        /// <summary>
        /// Filter for orientation 270, with _A1 the smaller angle. An _A1 of 45 or less needs _A2
        /// from 270 to 315. An _A1 from 225 to 270 needs _A2 of at least 315, since _A2 is never
        /// below _A1. The folded gap is then tested as in _Remove180. Example: 10 and 280 are 270
        /// apart, folded to 90, and kept.
        /// </summary>
        private void _Remove270(int _CrossLinesIndex)
        {
            var _MinAng = CrossLinesSet[_CrossLinesIndex].LineAngleTolerance;
            for (var _I = 0; _I < _LinesC.Count; _I++)
            {
                double _A1, _A2;
                if (_LinesC[_I].AngleLines1[0] < _LinesC[_I].AngleLines2[0])
                {
                    _A1 = _LinesC[_I].AngleLines1[0];
                    _A2 = _LinesC[_I].AngleLines2[0];
                }
                else
                {
                    _A1 = _LinesC[_I].AngleLines2[0];
                    _A2 = _LinesC[_I].AngleLines1[0];
                }

                if (_A1 <= 45)
                    if (_A2 < 270 || _A2 > 315)
                    {
                        _LinesC.RemoveAt(_I);
                        _I = -1;
                        continue;
                    }

                if (_A1 >= 225 && _A1 <= 270)
                    if (_A2 < 315 && _A2 > 1)
                    {
                        _LinesC.RemoveAt(_I);
                        _I = -1;
                        continue;
                    }

                var _Ang = _A2 - _A1;
                if (_Ang > 180) _Ang -= 180;
                _Ang = Math.Abs(_Ang - 90);
                if (_Ang > _MinAng)
                {
                    _LinesC.RemoveAt(_I);
                    _I = -1;
                }
            }
        }

        /// <summary>
        /// Chooses the angle windows by orientation. At 0 the smaller angle must lie from 135 to
        /// 225 and the larger from 225 to 315; at 90 the ranges are 45 to 135 and 135 to 225.
        /// Orientations other than the four handled skip this filter.
        /// </summary>
        private void _RemoveAngleOutOfLimit(int _CrossLinesIndex)
        {
            switch (CrossLinesSet[_CrossLinesIndex].CrossLinesAngle)
            {
                case 0:
                    _Remove090(135, 225, 225, 315, _CrossLinesIndex);
                    break;
                case 90:
                    _Remove090(45, 135, 135, 225, _CrossLinesIndex);
                    break;
                case 180:
                    _Remove180(_CrossLinesIndex);
                    break;
                case 270:
                    _Remove270(_CrossLinesIndex);
                    break;
            }
        }

        /// <summary>
        /// Compares each candidate's cross point only with the one just before it in the list. When
        /// they are no farther apart than LineDuplicateCrossPointTolerance, the later one is
        /// removed and the scan restarts at the second item; it stops as soon as fewer than two
        /// remain. Example with tolerance 5: (100,100) and (103,104) are exactly 5 apart, so the
        /// second is removed.
        /// </summary>
        private void _RemoveDuplicate(int _CrossLinesIndex)
        {
            var _Tolerance = CrossLinesSet[_CrossLinesIndex].LineDuplicateCrossPointTolerance;
            for (var _I = 1; _I < _LinesC.Count; _I++)
            {
                var _XX = _LinesC[_I - 1].CrossPoints[0].X - _LinesC[_I].CrossPoints[0].X;
                var _YY = _LinesC[_I - 1].CrossPoints[0].Y - _LinesC[_I].CrossPoints[0].Y;
                var _D = Math.Sqrt(_XX * _XX + _YY * _YY);
                if (_D <= _Tolerance)
                {
                    _LinesC.RemoveAt(_I);
                    if (_LinesC.Count < 2) return;
                    _I = 0;
                }
            }
        }

        /// <summary>
        /// Removes a candidate when either line's nearest fitted point lies LineNearCrossPoint or
        /// more from the mean cross point computed in _RemoveOutOfTolerance. Example with 10: a
        /// NearLines1Len of 12 removes it, and a 9.5 keeps it only if NearLines2Len is also under
        /// 10.
        /// </summary>
        private void _RemoveFarLines(int _CrossLinesIndex)
        {
            var _FarLinesTolerance = CrossLinesSet[_CrossLinesIndex].LineNearCrossPoint;
            for (var _I = 0; _I < _LinesC.Count; _I++)
                if (_LinesC[_I].NearLines1Len >= _FarLinesTolerance)
                {
                    _LinesC.RemoveAt(_I);
                    _I = -1;
                }
                else if (_LinesC[_I].NearLines2Len >= _FarLinesTolerance)
                {
                    _LinesC.RemoveAt(_I);
                    _I = -1;
                }
        }

        /// <summary>
        /// Refits each candidate from all the segment endpoints it collected. For each line, the
        /// fitted points nearest and farthest from the mean of the candidate's cross points become
        /// its single remaining segment, its near and far lengths and its angle. The cross points
        /// are then replaced by the one intersection of the two refitted segments, or by (-1,-1)
        /// when they do not meet. A candidate where either fit returns null is left unchanged.
        /// </summary>
        private void _RemoveOutOfTolerance()
        {
            for (var _C = 0; _C < _LinesC.Count; _C++)
            {
                var _XYLines1 = new List<PointF>();
                var _XYLines2 = new List<PointF>();
                for (var _I = 0; _I < _LinesC[_C].Lines1.Count; _I++)
                {
                    _XYLines1.Add(_LinesC[_C].Lines1[_I].P1);
                    _XYLines1.Add(_LinesC[_C].Lines1[_I].P2);
                }

                for (var _I = 0; _I < _LinesC[_C].Lines2.Count; _I++)
                {
                    _XYLines2.Add(_LinesC[_C].Lines2[_I].P1);
                    _XYLines2.Add(_LinesC[_C].Lines2[_I].P2);
                }

                var _Result0 = PxFit.FitLine(_XYLines1, out _, out _, false);
                if (_Result0 == null) continue;
                var _Result1 = PxFit.FitLine(_XYLines2, out _, out _, false);
                if (_Result1 == null) continue;

                // Mean of the crossings this candidate gathered, used as the reference for near
                // and far. Example: crossings (10,10) and (12,14) give (11,12).
                double _AX = 0, _AY = 0;
                for (var _I = 0; _I < _LinesC[_C].CrossPoints.Count; _I++)
                {
                    _AX += _LinesC[_C].CrossPoints[_I].X;
                    _AY += _LinesC[_C].CrossPoints[_I].Y;
                }

                _AX /= _LinesC[_C].CrossPoints.Count;
                _AY /= _LinesC[_C].CrossPoints.Count;
                var _MinD = double.MaxValue;
                var _MaxD = double.MinValue;
                var _FarPt = new PointF();
                var _NearPt = new PointF();
                for (var _R = 0; _R < _Result0.Count; _R++)
                {
                    var _XXX = Math.Abs(_AX - _Result0[_R].X);
                    var _YYY = Math.Abs(_AY - _Result0[_R].Y);
                    var _DDD = Math.Sqrt(_XXX * _XXX + _YYY * _YYY);
                    // One pass tracks both extremes, so the same point can become the far point
                    // and then the near point; with a single fitted point, near and far coincide.
                    if (_DDD > _MaxD)
                    {
                        _MaxD = _DDD;
                        _FarPt = _Result0[_R];
                    }

                    if (_DDD >= _MinD) continue;
                    _MinD = _DDD;
                    _NearPt = _Result0[_R];
                }

                _LinesC[_C].NearLines1Len = _MinD;
                _LinesC[_C].FarLines1Len = _MaxD;
                _LinesC[_C].FarPointLines1 = new Point((int)_FarPt.X, (int)_FarPt.Y);
                _LinesC[_C].NearPointLines1 = new Point((int)_NearPt.X, (int)_NearPt.Y);
                _LinesC[_C].Lines1.Clear();
                _LinesC[_C].Lines1.Add(new
                    Emgu.CV.Structure.LineSegment2D(_LinesC[_C].FarPointLines1, _LinesC[_C].NearPointLines1));
                _LinesC[_C].FinalLines1Len =
                    PxGeometry.GetLineLength(_LinesC[_C].FarPointLines1, _LinesC[_C].NearPointLines1);
                _LinesC[_C].AngleLines1.Clear();
                // The angle is measured from the near point toward the far point, so the two ends
                // of a line give different values; the angle filters rely on this direction.
                var _Anga = PxGeometry.GetAngle0to360(_NearPt.X, _NearPt.Y, _FarPt.X, _FarPt.Y);
                _LinesC[_C].AngleLines1.Add(_Anga);
                _MinD = double.MaxValue;
                _MaxD = double.MinValue;
                for (var _R = 0; _R < _Result1.Count; _R++)
                {
                    var _XXX = Math.Abs(_AX - _Result1[_R].X);
                    var _YYY = Math.Abs(_AY - _Result1[_R].Y);
                    var _DDD = Math.Sqrt(_XXX * _XXX + _YYY * _YYY);
                    if (_DDD > _MaxD)
                    {
                        _MaxD = _DDD;
                        _FarPt = _Result1[_R];
                    }

                    if (_DDD >= _MinD) continue;
                    _MinD = _DDD;
                    _NearPt = _Result1[_R];
                }

                _LinesC[_C].NearLines2Len = _MinD;
                _LinesC[_C].FarLines2Len = _MaxD;
                _LinesC[_C].FarPointLines2 = new Point((int)_FarPt.X, (int)_FarPt.Y);
                _LinesC[_C].NearPointLines2 = new Point((int)_NearPt.X, (int)_NearPt.Y);
                _LinesC[_C].Lines2.Clear();
                _LinesC[_C].Lines2.Add(new
                    Emgu.CV.Structure.LineSegment2D(_LinesC[_C].FarPointLines2, _LinesC[_C].NearPointLines2));
                _LinesC[_C].FinalLines2Len =
                    PxGeometry.GetLineLength(_LinesC[_C].NearPointLines2, _LinesC[_C].FarPointLines2);
                _LinesC[_C].AngleLines2.Clear();
                _Anga = PxGeometry.GetAngle0to360(_NearPt.X, _NearPt.Y, _FarPt.X, _FarPt.Y);
                _LinesC[_C].AngleLines2.Add(_Anga);
                // From here on each refitted candidate holds exactly one cross point, which
                // _RemoveDuplicate, _CalcPolyArea and _SetCrossPoint read as CrossPoints[0].
                _LinesC[_C].CrossPoints.Clear();
                var _Found = PxGeometry.Get2LineIntersection(_LinesC[_C].Lines1[0], _LinesC[_C].Lines2[0], out var _X,
                    out var _Y);
                if (_Found) _LinesC[_C].CrossPoints.Add(new PointD(_X, _Y));
                else _LinesC[_C].CrossPoints.Add(new PointD(-1, -1));
            }
        }

        /// <summary>
        /// Adds one crossing and its two segments to the first candidate whose first cross point
        /// lies closer than LineCrossPointDistanceTolerance, or starts a new candidate. Crossings
        /// outside _Region are dropped; points on its edges count as inside. Example with tolerance
        /// 10: a candidate at (50,50) takes (55,55), 7.07 away, while (58,57), 10.63 away, starts a
        /// new candidate.
        /// </summary>
        private void _AddPcross(double _X, double _Y, Emgu.CV.Structure.LineSegment2D _Lines1,
            Emgu.CV.Structure.LineSegment2D _Lines2, int _CrossLinesIndex)
        {
            if (_X < _Region.X || _X > _Region.X + _Region.Width) return;
            if (_Y < _Region.Y || _Y > _Region.Y + _Region.Height) return;
            PcrossLines _MyPc;
            if (_LinesC.Count == 0)
            {
                _MyPc = new PcrossLines();
                _MyPc.CrossPoints.Add(new PointD(_X, _Y));
                _MyPc.AddLines(_Lines1, new PointD(_X, _Y));
                _MyPc.AddLines(_Lines2, new PointD(_X, _Y));
                _LinesC.Add(_MyPc);
            }
            else
            {
                var _MyRangeDef = CrossLinesSet[_CrossLinesIndex].LineCrossPointDistanceTolerance;
                for (var _I = 0; _I < _LinesC.Count; _I++)
                {
                    var _XX = _X - _LinesC[_I].CrossPoints[0].X;
                    var _YY = _Y - _LinesC[_I].CrossPoints[0].Y;
                    var _D = Math.Sqrt(_XX * _XX + _YY * _YY);
                    if (_D >= _MyRangeDef) continue;
                    _LinesC[_I].CrossPoints.Add(new PointD(_X, _Y));
                    _LinesC[_I].AddLines(_Lines1, new PointD(_X, _Y));
                    _LinesC[_I].AddLines(_Lines2, new PointD(_X, _Y));
                    return;
                }

                _MyPc = new PcrossLines();
                _MyPc.CrossPoints.Add(new PointD(_X, _Y));
                _MyPc.AddLines(_Lines1, new PointD(_X, _Y));
                _MyPc.AddLines(_Lines2, new PointD(_X, _Y));
                _LinesC.Add(_MyPc);
            }
        }

        /// <summary>
        /// Copies the first candidate's cross point into the set; it is only called when exactly
        /// one candidate is left.
        /// </summary>
        private void _SetCrossPoint(int _CrossLinesIndex)
        {
            CrossLinesSet[_CrossLinesIndex].CrossPointX = _LinesC[0].CrossPoints[0].X;
            CrossLinesSet[_CrossLinesIndex].CrossPointY = _LinesC[0].CrossPoints[0].Y;
        }

        /// <summary>
        /// Collects edge points by probing scan lines that run from the corner S toward the start
        /// point, keeps those whose direction from an anchor point agrees, and fits a line through
        /// them. With _IsVertical it probes rows and keeps directions from 225 to 315 degrees;
        /// otherwise it probes columns and keeps 135 to 225. _Line.P1.X stays -1 when nothing
        /// usable is found, and the Mat is returned as it came in.
        /// </summary>
        private Emgu.CV.Mat _FindVHPoints(Emgu.CV.Mat SourceOrg, int _AngleRef, Point _StartPoint,
            Emgu.CV.Structure.RotatedRect _RotRect, int _CrossLinesIndex, bool _IsVertical,
            out Emgu.CV.Structure.LineSegment2D _Line)
        {
            _Line = new Emgu.CV.Structure.LineSegment2D();
            _Line.P1 = new Point(-1, -1);
            int _FromVertical = 0, _FromHorizontal = _FromVertical, _ToVertical = _FromVertical,
                _ToHorizontal = _FromVertical;
            if (_IsVertical)
            {
                _ToVertical = (int)_Sx;
                _FromVertical = _StartPoint.X;
            }
            else
            {
                _FromHorizontal = (int)_Sy;
                _ToHorizontal = _StartPoint.Y;
            }

            double _AngleMin;
            double _AngleMax;
            if (_IsVertical)
            {
                _AngleMin = 135 + 90;
                _AngleMax = 225 + 90;
            }
            else
            {
                _AngleMin = 45 + 90;
                _AngleMax = 135 + 90;
            }

            // Each orientation sets the remaining scan range: one end is a region side (_Ey1,
            // _Ey2, _Ex1 or _Ex2) and the other is offset from the start point by an eighth of the
            // rotated rectangle's height or width. The loops below count upward, so a range whose
            // start is not below its end probes nothing.
            switch (_AngleRef)
            {
                //A ref line of 0 degress horitzontal
                case 0:
                    if (_IsVertical) //and be the vertical line
                    {
                        // Example: a rectangle height of 85 and a start Y of 200 give rows from
                        // 190 (85 / 8 is 10 after the int cast) up to _Ey2.
                        _FromHorizontal = _StartPoint.Y -
                                          (int)_RotRect.Size.Height / 8; //to get the lowest search limit of the search plus 
                        _ToHorizontal = (int)_Ey2; //to get the highest serach limit of the search plus 
                    }
                    else //To be the horizontal...
                    {
                        _ToVertical = (int)_Ex1;
                        _FromVertical = _StartPoint.X + (int)_RotRect.Size.Width / 8;
                    }

                    break;
                case 90:
                    if (_IsVertical) //To be the vertical...
                    {
                        _FromHorizontal = (int)_Ey1;
                        _ToHorizontal = _StartPoint.Y + (int)_RotRect.Size.Height / 8;
                    }
                    else //To be the horizontal...
                    {
                        _ToVertical = (int)_Ex2;
                        _FromVertical = _StartPoint.X + (int)_RotRect.Size.Width / 8;
                    }

                    break;
                //A ref line of 180 degress horitzontal
                case 180:
                    if (_IsVertical) //...to be the vertical..
                    {
                        _FromHorizontal = (int)_Ey2;
                        _ToHorizontal = _StartPoint.Y + (int)_RotRect.Size.Height / 8;
                    }
                    else //To be the horizontal..
                    {
                        _FromVertical = (int)_Ex1;
                        _ToVertical = _StartPoint.X - (int)_RotRect.Size.Width / 8;
                    }

                    break;
                case 270:
                    if (_IsVertical) //To be ther vertical...
                    {
                        _FromHorizontal = _StartPoint.Y - (int)_RotRect.Size.Height / 8;
                        _ToHorizontal = (int)_Ey1;
                    }
                    else //or horizontal
                    {
                        _FromVertical = (int)_Ex2;
                        _ToVertical = _StartPoint.X -
                                      (int)_RotRect.Size.Width / 8;
                    }

                    break;
            }

            var _ProbePar = new PxProbePar();
            _ProbePar.Dark = CrossLinesSet[_CrossLinesIndex].Dark;
            _ProbePar.PixelNoise = CrossLinesSet[_CrossLinesIndex].Noise;
            _ProbePar.GrayValue = CrossLinesSet[_CrossLinesIndex].GrayValue;
            Point _P0;
            var _Points = new List<Point>();
            // ProbeStep is the spacing in pixels between neighbouring scan lines.
            var _Step = CrossLinesSet[_CrossLinesIndex].ProbeStep;
            if (_IsVertical)
            {
                // Each row is probed from x = _Sx toward the start point's X, and every hit adds
                // the point ProbeAcq reports.
                for (var _I = _FromHorizontal; _I < _ToHorizontal; _I += _Step)
                {
                    _ProbePar.StartPoint = new Point(_ToVertical, _I);
                    _ProbePar.EndPoint = new Point(_FromVertical, _I);
                    var _ProbeOk = MyPxCore.MyPxProbe.ProbeAcq(SourceOrg, _ProbePar, out _P0);
                    if (_ProbeOk) _Points.Add(_P0);
                }
            }
            else
            {
                // Each column is probed from y = _Sy toward the start point's Y.
                for (var _I = _ToVertical; _I < _FromVertical; _I += _Step)
                {
                    _ProbePar.StartPoint = new Point(_I, _FromHorizontal);
                    _ProbePar.EndPoint = new Point(_I, _ToHorizontal);
                    var _ProbeOk = MyPxCore.MyPxProbe.ProbeAcq(SourceOrg, _ProbePar, out _P0);
                    if (_ProbeOk) _Points.Add(_P0);
                }
            }

            // If no probe hit anything, the method returns here with the -1 mark still in _Line.
            var _Index = -1;
            var _Dist = double.MaxValue;
            for (var _I = 0; _I < _Points.Count; _I++)
            {
                var _D = PxGeometry.GetLineLength(_Points[_I], _StartPoint);
                if (!(_D < _Dist)) continue;
                _Index = _I;
                _Dist = _D;
            }

            if (_Index == -1) return SourceOrg;
            // The point nearest to the start point goes to the first position of the points found.
            var _SPoint = _Points[_Index];
            _Points.RemoveAt(_Index);
            _Points.Insert(0, _SPoint);
            // Angle histogram with one bin per tenth of a degree, 0.0 to 360.0. Bins start at -1,
            // so a bin with n hits holds n-1. _FalseAngles keeps, for each bin, the _RefPoints
            // indices that fell into it.
            var _Angle = new int[3601];
            var _FalseAngles = new FalseAngles[3601];
            for (var _I = 0; _I < _FalseAngles.Length; _I++)
            {
                _FalseAngles[_I] = new FalseAngles();
                _Angle[_I] = -1;
            }

            var _RefPoints = new List<Point>();
            _RefPoints.Add(_Points[0]); // Adding the best point found
            List<PointF> _XY;
            //Calculate the angle...
            if (_IsVertical)
            {
                for (var _I = 1; _I < _Points.Count; _I++)
                {
                    // The direction is always taken from the point with the smaller Y to the one
                    // with the larger Y, so points above and below the anchor are measured the
                    // same way round.
                    double _Ang;
                    if (_Points[0].Y < _Points[_I].Y)
                        _Ang = PxGeometry.GetAngle0to360(_Points[0].X, _Points[0].Y, _Points[_I].X, _Points[_I].Y);
                    else
                        _Ang = PxGeometry.GetAngle0to360(_Points[_I].X, _Points[_I].Y, _Points[0].X, _Points[0].Y);
                    if (_Ang < _AngleMin || _Ang > _AngleMax) continue;
                    _RefPoints.Add(_Points[_I]);
                    _AddAngle(ref _FalseAngles, ref _Angle, _Ang, _RefPoints.Count - 1);
                }

                _RefPoints = _RemoveFalseAngles(_RefPoints, _Angle, _FalseAngles, _IsVertical, _CrossLinesIndex);
                //...and remove the bad candiddates...
                if (_RefPoints == null) return SourceOrg;
                // OrderByDescending followed by Reverse leaves the points in ascending Y before
                // fitting.
                _RefPoints = _RefPoints.OrderByDescending(p => p.Y).ToList()
                    .Reverse<Point>().ToList(); //and finally adjust the line
                _XY = PxFit.FitLine(_RefPoints, out _, out _, true);
            }
            else
            {
                for (var _I = 1; _I < _Points.Count; _I++)
                {
                    // Here the direction always runs from the larger X to the smaller X, for the
                    // same reason as in the vertical case.
                    double _Ang;
                    if (_Points[0].X > _Points[_I].X)
                        _Ang = PxGeometry.GetAngle0to360(_Points[0].X, _Points[0].Y, _Points[_I].X, _Points[_I].Y);
                    else
                        _Ang = PxGeometry.GetAngle0to360(_Points[_I].X, _Points[_I].Y, _Points[0].X, _Points[0].Y);
                    if (_Ang < _AngleMin || _Ang > _AngleMax) continue;
                    _RefPoints.Add(_Points[_I]);
                    _AddAngle(ref _FalseAngles, ref _Angle, _Ang, _RefPoints.Count - 1);
                }

                _RefPoints = _RemoveFalseAngles(_RefPoints, _Angle, _FalseAngles, _IsVertical, _CrossLinesIndex);
                //...and remove the bad candiddates...
                if (_RefPoints == null) return SourceOrg;
                _RefPoints = _RefPoints.OrderByDescending(p => p.X).ToList()
                    .Reverse<Point>().ToList(); //and finally adjust the line
                _XY = PxFit.FitLine(_RefPoints, out _, out _, false);
            }

            // The segment spans the first and last points of the fit result, truncated to int.
            _Line = new Emgu.CV.Structure.LineSegment2D(new Point((int)_XY[0].X, (int)_XY[0].Y),
                new Point((int)_XY[_XY.Count - 1].X, (int)_XY[_XY.Count - 1].Y));
            return SourceOrg;
        }

        /// <summary>
        /// Scales the angle to tenths and rounds it with Convert.ToInt32, which rounds halves to
        /// even; 271.26 becomes bin 2713. The bin count rises by one and the point's index is
        /// stored with it.
        /// </summary>
        private void _AddAngle(ref FalseAngles[] _FalseAngles, ref int[] _AngFound, double _Ang, int _Index)
        {
            _Ang = _Ang * 10;
            var _IndexA = Convert.ToInt32(_Ang);
            _AngFound[_IndexA]++;
            _FalseAngles[_IndexA].Index.Add(_Index);
        }

        /// <summary>
        /// Keeps the anchor plus the points whose bin lies strictly within ProbeAngleTolerance
        /// tenths of a degree of the fullest bin; on a tie the lowest bin wins. Because counts
        /// start at -1, the fullest bin must hold at least two points to be picked, otherwise null
        /// is returned and the search fails. Example: fullest bin 2705 with tolerance 10 keeps bins
        /// 2696 to 2714, that is 269.6 to 271.4 degrees.
        /// </summary>
        private List<Point> _RemoveFalseAngles(List<Point> _Points, int[] _Angle, FalseAngles[] _FalseAngles,
            bool _IsVertical, int _CrossLinesIndex)
        {
            if (_Points.Count == 0) return null;
            var _RefPoints = new List<Point>();
            _RefPoints.Add(_Points[0]);
            var _Ind = -1;
            var _Am = 0;
            for (var _I = 0; _I < _Angle.Length; _I++)
                if (_Angle[_I] > _Am)
                {
                    _Ind = _I;
                    _Am = _Angle[_I];
                }

            //Only the points whose angle is near the most frequent angle are kept...
            if (_Ind == -1) return null;
            var _From0 = _Ind - CrossLinesSet[_CrossLinesIndex].ProbeAngleTolerance;
            var _To0 = _Ind + CrossLinesSet[_CrossLinesIndex].ProbeAngleTolerance;
            for (var _I = 0; _I < _Angle.Length; _I++)
            {
                if (_Angle[_I] == -1) continue;
                if (!(_I > _From0) || !(_I < _To0)) continue;
                for (var _R = 0; _R < _FalseAngles[_I].Index.Count; _R++)
                    _RefPoints.Add(_Points[_FalseAngles[_I].Index[_R]]);
            }

            return _RefPoints;
        }

        /// <summary>
        /// Path for ModeSearch 2. _Clean runs without repainting, and the largest blob's
        /// minimum-area rectangle gives the start point and size for _FindVHPoints. The two lines
        /// found are intersected and added as the only candidate, so success needs both lines and a
        /// crossing inside _Region.
        /// </summary>
        private void _GetCrossLinesUseHoughProbe(ref Emgu.CV.Mat SourceOrg, int _CrossLinesIndex)
        {
            _LinesC = new List<PcrossLines>();
            var _OriginalMinAreaClean = CrossLinesSet[_CrossLinesIndex].MinAreaClean;
            // Any nonzero value makes _Clean run; the configured value is restored right after the
            // call.
            CrossLinesSet[_CrossLinesIndex].MinAreaClean = 1;
            SourceOrg = _Clean(SourceOrg, _CrossLinesIndex, out var _IndexBest, out var _Contours, false);
            CrossLinesSet[_CrossLinesIndex].MinAreaClean = _OriginalMinAreaClean;
            // Without a best contour there is nothing to probe, and the run fails.
            if (_IndexBest == -1) return;
            var _RotRect = MinAreaRect(_Contours[_IndexBest]);
            var _YStart = _RotRect.Center.Y;
            var _XStart = _RotRect.Center.X;
            var _Refangle = (int)CrossLinesSet[_CrossLinesIndex].CrossLinesAngle;
            SourceOrg = _FindVHPoints(SourceOrg, _Refangle, new Point((int)_XStart, (int)_YStart), _RotRect,
                _CrossLinesIndex, true, out var _LinesV);
            // P1.X of -1 is the failure mark set by _FindVHPoints; returning leaves _LinesC empty,
            // which the caller treats as failure.
            if (_LinesV.P1.X == -1) return;
            SourceOrg = _FindVHPoints(SourceOrg, _Refangle, new Point((int)_XStart, (int)_YStart), _RotRect,
                _CrossLinesIndex, false, out var _LinesH);
            if (_LinesH.P1.X == -1) return;
            var _Intersection =
                PxGeometry.Get2LineIntersection(_LinesV, _LinesH, out var _MyXPoint, out var _MyYPoint);
            if (!_Intersection) return;
            // _Region has not been built on this path yet, and _AddPcross drops any crossing
            // outside it, so it is created first.
            _CreateRegion(_CrossLinesIndex);
            _AddPcross(_MyXPoint, _MyYPoint, _LinesV, _LinesH, _CrossLinesIndex);
        }

        /// <summary>
        /// Runs the probe path for ModeSearch 2 and the Hough path for any other nonzero mode, then
        /// accepts the result only when exactly one candidate remains. Its two angles are turned
        /// into segments through the cross point that end on the region outline, and the
        /// orientation decides which candidate line becomes Lines1 and which Lines2. On failure
        /// GetOk is false and both angles and the cross point are set to double.MinValue, while
        /// Lines1 and Lines2 keep what they held.
        /// </summary>
        private void _GetCrossLinesUseHoughP(ref Emgu.CV.Mat SourceOrg, int _CrossLinesIndex)
        {
            if (CrossLinesSet[_CrossLinesIndex].ModeSearch == 2) _GetCrossLinesUseHoughProbe(ref SourceOrg, _CrossLinesIndex);
            else
            {
                SourceOrg = _Clean(SourceOrg, _CrossLinesIndex, out var _Index, out var _Contours);
                _GetHoughLinesP(ref SourceOrg, _CrossLinesIndex);
            }

            // Zero candidates, or two or more left after filtering, both count as failure.
            if (_LinesC.Count == 1)
            {
                CrossLinesSet[_CrossLinesIndex].GetOk = true;
                var _P = new Point((int)_LinesC[0].CrossPoints[0].X, (int)_LinesC[0].CrossPoints[0].Y);
                Point[] _Int;
                switch (CrossLinesSet[_CrossLinesIndex].CrossLinesAngle)
                {
                    case 0:
                    case 90:
                        if (_GetIntersections(_P, _LinesC[0].AngleLines1[0], out _Int))
                        {
                            CrossLinesSet[_CrossLinesIndex].AngleDrgLine2 = _LinesC[0].AngleLines1[0];
                            CrossLinesSet[_CrossLinesIndex].Lines2 = new Emgu.CV.Structure.LineSegment2D(_Int[0], _Int[1]);
                        }

                        if (_GetIntersections(_P, _LinesC[0].AngleLines2[0], out _Int))
                        {
                            CrossLinesSet[_CrossLinesIndex].AngleDrgLine1 = _LinesC[0].AngleLines2[0];
                            CrossLinesSet[_CrossLinesIndex].Lines1 = new Emgu.CV.Structure.LineSegment2D(_Int[0], _Int[1]);
                            // Success returns only after the second segment is found; if it is not
                            // found, control falls through to the reset below, which clears the
                            // GetOk set above.
                            _SetCrossPoint(_CrossLinesIndex);
                            return;
                        }

                        break;
                    case 180:
                        // At 180 the candidate order is kept when its first angle is above 45 and
                        // swapped otherwise; 270 does the same using a test of 45 or less.
                        if (_LinesC[0].AngleLines1[0] > 45)
                        {
                            if (_GetIntersections(_P, _LinesC[0].AngleLines1[0], out _Int))
                            {
                                CrossLinesSet[_CrossLinesIndex].AngleDrgLine1 = _LinesC[0].AngleLines1[0];
                                CrossLinesSet[_CrossLinesIndex].Lines1 = new Emgu.CV.Structure.LineSegment2D(_Int[0], _Int[1]);
                            }

                            if (_GetIntersections(_P, _LinesC[0].AngleLines2[0], out _Int))
                            {
                                CrossLinesSet[_CrossLinesIndex].AngleDrgLine2 = _LinesC[0].AngleLines2[0];
                                CrossLinesSet[_CrossLinesIndex].Lines2 = new Emgu.CV.Structure.LineSegment2D(_Int[0], _Int[1]);
                                _SetCrossPoint(_CrossLinesIndex);
                                return;
                            }
                        }
                        else
                        {
                            if (_GetIntersections(_P, _LinesC[0].AngleLines1[0], out _Int))
                            {
                                CrossLinesSet[_CrossLinesIndex].AngleDrgLine2 = _LinesC[0].AngleLines1[0];
                                CrossLinesSet[_CrossLinesIndex].Lines2 = new Emgu.CV.Structure.LineSegment2D(_Int[0], _Int[1]);
                            }

                            if (_GetIntersections(_P, _LinesC[0].AngleLines2[0], out _Int))
                            {
                                CrossLinesSet[_CrossLinesIndex].AngleDrgLine1 = _LinesC[0].AngleLines2[0];
                                CrossLinesSet[_CrossLinesIndex].Lines1 = new Emgu.CV.Structure.LineSegment2D(_Int[0], _Int[1]);
                                _SetCrossPoint(_CrossLinesIndex);
                                return;
                            }
                        }

                        break;
                    case 270:
                        if (_LinesC[0].AngleLines1[0] <= 45)
                        {
                            if (_GetIntersections(_P, _LinesC[0].AngleLines1[0], out _Int))
                            {
                                CrossLinesSet[_CrossLinesIndex].AngleDrgLine1 = _LinesC[0].AngleLines1[0];
                                CrossLinesSet[_CrossLinesIndex].Lines1 = new Emgu.CV.Structure.LineSegment2D(_Int[0], _Int[1]);
                            }

                            if (_GetIntersections(_P, _LinesC[0].AngleLines2[0], out _Int))
                            {
                                CrossLinesSet[_CrossLinesIndex].AngleDrgLine2 = _LinesC[0].AngleLines2[0];
                                CrossLinesSet[_CrossLinesIndex].Lines2 = new Emgu.CV.Structure.LineSegment2D(_Int[0], _Int[1]);
                                _SetCrossPoint(_CrossLinesIndex);
                                return;
                            }
                        }
                        else
                        {
                            if (_GetIntersections(_P, _LinesC[0].AngleLines1[0], out _Int))
                            {
                                CrossLinesSet[_CrossLinesIndex].AngleDrgLine2 = _LinesC[0].AngleLines1[0];
                                CrossLinesSet[_CrossLinesIndex].Lines2 = new Emgu.CV.Structure.LineSegment2D(_Int[0], _Int[1]);
                            }

                            if (_GetIntersections(_P, _LinesC[0].AngleLines2[0], out _Int))
                            {
                                CrossLinesSet[_CrossLinesIndex].AngleDrgLine1 = _LinesC[0].AngleLines2[0];
                                CrossLinesSet[_CrossLinesIndex].Lines1 = new Emgu.CV.Structure.LineSegment2D(_Int[0], _Int[1]);
                                _SetCrossPoint(_CrossLinesIndex);
                                return;
                            }
                        }

                        break;
                }
            }

            CrossLinesSet[_CrossLinesIndex].GetOk = false;
            CrossLinesSet[_CrossLinesIndex].AngleDrgLine1 = double.MinValue;
            CrossLinesSet[_CrossLinesIndex].AngleDrgLine2 = double.MinValue;
            CrossLinesSet[_CrossLinesIndex].CrossPointX = double.MinValue;
            CrossLinesSet[_CrossLinesIndex].CrossPointY = double.MinValue;
        }

        private void _GetCrossLinesUseFit(ref Emgu.CV.Mat SourceOrg, int _CrossLinesIndex)
        {
            var _Source = _Clean(SourceOrg, _CrossLinesIndex, out _, out _);
            SourceOrg = _Source;
            CrossLinesSet[_CrossLinesIndex].CrossPointX = double.MinValue;
            CrossLinesSet[_CrossLinesIndex].CrossPointY = double.MinValue;
            _GetFitLine(SourceOrg, _CrossLinesIndex, 0);
            _GetFitLine(SourceOrg, _CrossLinesIndex, 1);

            if (CrossLinesSet[_CrossLinesIndex].AngleDrgLine1 != double.MinValue &&
                CrossLinesSet[_CrossLinesIndex].AngleDrgLine2 != double.MinValue)
            {
                var _Found = PxGeometry.Get2LineIntersection(CrossLinesSet[_CrossLinesIndex].Lines1,
                    CrossLinesSet[_CrossLinesIndex].Lines2, out var _X, out var _Y);
                if (!_Found) return;
                CrossLinesSet[_CrossLinesIndex].CrossPointX = _X;
                CrossLinesSet[_CrossLinesIndex].CrossPointY = _Y;
            }
        }

        /// <summary>
        /// Fits one line by sliding a PxFitLine band across the region, votes the accepted angles
        /// into 181 bins, and averages the fullest bin with its qualifying neighbours. A new
        /// PxFitLine with a single PxFitLineSet is built on each call, and the band's start, end
        /// and width come from the fields _SetFitLinePar filled for this line.
        /// </summary>
        private void _GetFitLine(Emgu.CV.Mat _SourceOrg, int _CrossLinesIndex, int _FitNr)
        {
            var _Width = 0;
            var _MyFit = new PxFitLine(MyPxCore, false);
            var _MyFitPar = new PxFitLineSet();
            _MyFit.FitLineSet = new List<PxFitLineSet>();
            switch (_FitNr)
            {
                case 0:
                    if (!CrossLinesSet[_CrossLinesIndex].EnableLine1)
                    {
                        CrossLinesSet[_CrossLinesIndex].GetOk = true;
                        CrossLinesSet[_CrossLinesIndex].AngleDrgLine1 = double.MinValue;
                        CrossLinesSet[_CrossLinesIndex].Lines1 = new Emgu.CV.Structure.LineSegment2D(new Point(0, 0), new Point(0, 0));
                        return;
                    }

                    // GripStep is the band width, capped at the region's extent across the band.
                    // Example: GripStep 30 with _Width1 20 gives 20.
                    _Width = CrossLinesSet[_CrossLinesIndex].GripStep;
                    if (_Width > _Width1) _Width = (int)_Width1;
                    _MyFitPar.StartX = _StartX1;
                    _MyFitPar.StartY = _StartY1;
                    _MyFitPar.EndX = _EndX1;
                    _MyFitPar.EndY = _EndY1;
                    _MyFitPar.Width = _Width;
                    break;
                case 1:
                    if (!CrossLinesSet[_CrossLinesIndex].GetOk) return;
                    if (!CrossLinesSet[_CrossLinesIndex].EnableLine2)
                    {
                        CrossLinesSet[_CrossLinesIndex].AngleDrgLine2 = double.MinValue;
                        CrossLinesSet[_CrossLinesIndex].Lines2 = new Emgu.CV.Structure.LineSegment2D(new Point(0, 0), new Point(0, 0));
                        return;
                    }

                    _Width = CrossLinesSet[_CrossLinesIndex].GripStep;
                    if (_Width > _Width2) _Width = (int)_Width2;
                    _MyFitPar.StartX = _StartX2;
                    _MyFitPar.StartY = _StartY2;
                    _MyFitPar.EndX = _EndX2;
                    _MyFitPar.EndY = _EndY2;
                    _MyFitPar.Width = _Width;
                    break;
            }

            // Fixed fit settings; only Dark and GrayValue come from the set.
            _MyFitPar.TypeMethod = 0;
            _MyFitPar.Step = 1;
            _MyFitPar.ProbePar.PixelNoise = 1;
            _MyFitPar.ProbePar.PixelPressure = 1;
            _MyFitPar.ProbePar.Dark = CrossLinesSet[_CrossLinesIndex].Dark;
            _MyFitPar.ProbePar.GrayValue = CrossLinesSet[_CrossLinesIndex].GrayValue;
            _MyFit.FitLineSet.Add(_MyFitPar);
            // _GetFit0 or _GetFit1 fills these bins with the angle and the fit start point of each
            // accepted pass.
            var _MyDrg = new ListDrg[180 + 1];
            for (var _K = 0; _K < _MyDrg.Length; _K++) _MyDrg[_K] = new ListDrg();
            if (_FitNr == 0) _GetFit0(_SourceOrg, ref _MyDrg, _MyFit, _CrossLinesIndex, _Width);
            else _GetFit1(_SourceOrg, ref _MyDrg, _MyFit, _CrossLinesIndex, _Width);
            var _BestIndex = -1;
            var _BestAmount = 0;
            // The first bin with the most samples wins; with no accepted pass at all, _BestIndex
            // stays -1 and the line fails.
            for (var _I = 0; _I < _MyDrg.Length; _I++)
                if (_MyDrg[_I].Data.Count > _BestAmount)
                {
                    _BestAmount = _MyDrg[_I].Data.Count;
                    _BestIndex = _I;
                }

            if (_BestIndex == -1)
            {
                _ErrorLine(_CrossLinesIndex, _FitNr);
                return;
            }

            double _AngFound = 0;
            var _Am = 0;
            for (var _I = 0; _I < _MyDrg[_BestIndex].Data.Count; _I++, _Am++) _AngFound += _MyDrg[_BestIndex].Data[_I];
            // A neighbouring bin joins the average when it holds at least half as many samples as
            // the best bin, using integer division; _Am counts every angle summed. Example: best
            // bin with 5 samples and neighbours with 2 and 1: 5 / 2 is 2, so only the 2-sample bin
            // joins and the average runs over 7 angles.
            if (_BestIndex > 0)
                if (_MyDrg[_BestIndex - 1].Data.Count >= _MyDrg[_BestIndex].Data.Count / 2)
                    for (var _I = 0; _I < _MyDrg[_BestIndex - 1].Data.Count; _I++, _Am++)
                        _AngFound += _MyDrg[_BestIndex - 1].Data[_I];
            if (_BestIndex < _MyDrg.Length - 1)
                if (_MyDrg[_BestIndex + 1].Data.Count >= _MyDrg[_BestIndex].Data.Count / 2)
                    for (var _I = 0; _I < _MyDrg[_BestIndex + 1].Data.Count; _I++, _Am++)
                        _AngFound += _MyDrg[_BestIndex + 1].Data[_I];
            _AngFound = _AngFound / _Am;
            // With a nonempty best bin this check always passes, since _GetBestLinePoints reports
            // success unconditionally.
            if (!_GetBestLinePoints(_MyDrg[_BestIndex].Points, out var _PLines01, out var _PLines02))
            {
                _ErrorLine(_CrossLinesIndex, _FitNr);
                return;
            }

            // The line goes through the first point of the best bin at the averaged angle and is
            // clipped to the outline in _Lines; fewer than two crossings with the outline make the
            // line fail.
            if (!_GetIntersections(_MyDrg[_BestIndex].Points, _AngFound, out var _P))
            {
                _ErrorLine(_CrossLinesIndex, _FitNr);
                return;
            }

            CrossLinesSet[_CrossLinesIndex].GetOk = true;
            switch (_FitNr)
            {
                case 0:
                    switch (CrossLinesSet[_CrossLinesIndex].CrossLinesAngle)
                    {
                        case 0:
                            _AngFound += 180;
                            break;
                        case 90:
                            if (_AngFound < 90) _AngFound += 180;
                            break;
                        case 270:
                            if (_AngFound > 90)
                                _AngFound += 180;
                            break;
                    }

                    CrossLinesSet[_CrossLinesIndex].AngleDrgLine1 = _AngFound;
                    CrossLinesSet[_CrossLinesIndex].Lines1 = new Emgu.CV.Structure.LineSegment2D(_P[0], _P[1]);
                    break;
                default:
                    switch (CrossLinesSet[_CrossLinesIndex].CrossLinesAngle)
                    {
                        case 0:
                            if (_AngFound < 90) _AngFound += 180;
                            break;
                        case 180:
                            if (_AngFound > 90)
                                _AngFound += 180;
                            break;
                        case 270:
                            _AngFound += 180;
                            break;
                    }

                    CrossLinesSet[_CrossLinesIndex].AngleDrgLine2 = _AngFound;
                    CrossLinesSet[_CrossLinesIndex].Lines2 = new Emgu.CV.Structure.LineSegment2D(_P[0], _P[1]);
                    break;
            }
        }

        /// <summary>
        /// Marks the set as failed and clears only the angle of the line given by _FitNr; the
        /// segment keeps its previous value.
        /// </summary>
        private void _ErrorLine(int _CrossLinesIndex, int _FitNr)
        {
            CrossLinesSet[_CrossLinesIndex].GetOk = false;
            if (_FitNr == 0) CrossLinesSet[_CrossLinesIndex].AngleDrgLine1 = double.MinValue;
            else CrossLinesSet[_CrossLinesIndex].AngleDrgLine2 = double.MinValue;
        }

        private void _GetFit0(Emgu.CV.Mat _SourceOrg, ref ListDrg[] _MyDrg, PxFitLine _Fit, int _CrossLinesIndex,
            int _Step)
        {
            var _Continue = true;
            while (_Continue)
            {
                var _MyIndex = 0;
                var _Results = _Fit.GetFitLine(_SourceOrg);
                int _From, _To;
                switch (CrossLinesSet[_CrossLinesIndex].CrossLinesAngle)
                {
                    // At 0 and 180 only results within AngleMax of 90 are kept, and a result's bin
                    // is its whole-degree angle minus AngleMax.
                    case 0:
                    case 180:
                        _From = 90 - CrossLinesSet[_CrossLinesIndex].AngleMax;
                        // _To is 90 plus AngleMax. Example: with AngleMax 30, _From is 60 and _To
                        // is 120.
                        _To = 90 + CrossLinesSet[_CrossLinesIndex].AngleMax;
                        if (CrossLinesSet[_CrossLinesIndex].CrossLinesAngle == 0)
                        {
                            _Fit.FitLineSet[0].StartY -= CrossLinesSet[_CrossLinesIndex].Step;
                            _Fit.FitLineSet[0].EndY -= CrossLinesSet[_CrossLinesIndex].Step;
                            // Example at 0 with _Sy 40, band start 140, Step 10 and width 20: fits
                            // run at 140, 130 and so on down to 60; moving to 50 gives 30, which
                            // is below 40, and ends the loop.
                            if (_Fit.FitLineSet[0].StartY - _Step < _Sy)
                            {
                                _Fit.FitLineSet[0].Width = _Fit.FitLineSet[0].StartY - _Sy;
                                _Continue = false;
                            }
                        }
                        else
                        {
                            _Fit.FitLineSet[0].StartY += CrossLinesSet[_CrossLinesIndex].Step;
                            _Fit.FitLineSet[0].EndY += CrossLinesSet[_CrossLinesIndex].Step;
                            if (_Fit.FitLineSet[0].StartY + _Step > _Sy)
                            {
                                _Fit.FitLineSet[0].Width = _Sy - _Fit.FitLineSet[0].StartY;
                                _Continue = false;
                            }
                        }

                        // A failed or NaN fit skips the vote, but the band has already moved, so
                        // the sweep still advances or ends.
                        if (!_Results[0].GetOk || double.IsNaN(_Results[0].FitLineAngleDrg)) continue;

                        var _AngFound = _Results[0].FitLineAngleDrg;
                        if (_AngFound < _From || _AngFound > _To) continue;

                        // Example with AngleMax 30: 91.7 goes to bin 61. Bins at or below 0, and
                        // at or above twice _From (120 here), are skipped.
                        _MyIndex = (int)_AngFound - CrossLinesSet[_CrossLinesIndex].AngleMax;
                        if (_MyIndex <= 0 || _MyIndex >= _From * 2) continue;
                        _MyDrg[_MyIndex].Data.Add(_AngFound);
                        _MyDrg[_MyIndex].Points.Add(new Point((int)_Results[0].FitLineStartX, (int)_Results[0].FitLineStartY));

                        break;
                    // Almost vertical line search
                    case 90:
                    case 270:
                        //We need now check if a point is accepted or not the fit 
                        _From = CrossLinesSet[_CrossLinesIndex].AngleMax;
                        _To = 180 - _From;
                        if (CrossLinesSet[_CrossLinesIndex].CrossLinesAngle == 90)
                        {
                            _Fit.FitLineSet[0].StartX += CrossLinesSet[_CrossLinesIndex].Step;
                            _Fit.FitLineSet[0].EndX += CrossLinesSet[_CrossLinesIndex].Step;
                            if (_Fit.FitLineSet[0].StartX + _Step > _Sx)
                            {
                                _Fit.FitLineSet[0].Width = _Fit.FitLineSet[0].StartX - _Sx;
                                _Continue = false;
                            }
                        }
                        else
                        {
                            _Fit.FitLineSet[0].StartX -= CrossLinesSet[_CrossLinesIndex].Step;
                            _Fit.FitLineSet[0].EndX -= CrossLinesSet[_CrossLinesIndex].Step;
                            if (_Fit.FitLineSet[0].StartX - _Step < _Sx)
                            {
                                _Fit.FitLineSet[0].Width = _Sx - _Fit.FitLineSet[0].StartX;
                                _Continue = false;
                            }
                        }

                        if (!_Results[0].GetOk || double.IsNaN(_Results[0].FitLineAngleDrg)) continue;
                        _AngFound = _Results[0].FitLineAngleDrg;
                        if (_AngFound > _From && _AngFound < _To) continue;

                        // Convert.ToInt32 rounds, so 179.6 lands in bin 180; anything above 180 is
                        // dropped.
                        var _MyIndex0 = Convert.ToInt32(_AngFound);
                        if (_MyIndex0 > 180) continue;
                        _MyDrg[_MyIndex0].Data.Add(_AngFound);
                        _MyDrg[_MyIndex0].Points.Add(new Point((int)_Results[0].FitLineStartX, (int)_Results[0].FitLineStartY));
                        break;
                }
            }
        }

        private void _GetFit1(Emgu.CV.Mat _SourceOrg, ref ListDrg[] _MyDrg, PxFitLine _Fit, int _CrossLinesIndex,
            int _Step)
        {
            var _Continue = true;
            while (_Continue)
            {
                var _MyIndex = 0;
                var _Results = _Fit.GetFitLine(_SourceOrg);
                int _From, _To;
                switch (CrossLinesSet[_CrossLinesIndex].CrossLinesAngle)
                {
                    case 90:
                    case 270:
                        _From = 90 - CrossLinesSet[_CrossLinesIndex].AngleMax;
                        _To = 90 + CrossLinesSet[_CrossLinesIndex].AngleMax;
                        if (CrossLinesSet[_CrossLinesIndex].CrossLinesAngle == 90)
                        {
                            _Fit.FitLineSet[0].StartY -= CrossLinesSet[_CrossLinesIndex].Step;
                            _Fit.FitLineSet[0].EndY -= CrossLinesSet[_CrossLinesIndex].Step;
                            if (_Fit.FitLineSet[0].StartY - _Step < _Ey1)
                            {
                                _Fit.FitLineSet[0].Width = _Fit.FitLineSet[0].StartY - _Ey1;
                                _Continue = false;
                            }
                        }
                        else
                        {
                            _Fit.FitLineSet[0].StartY += CrossLinesSet[_CrossLinesIndex].Step;
                            _Fit.FitLineSet[0].EndY += CrossLinesSet[_CrossLinesIndex].Step;
                            if (_Fit.FitLineSet[0].StartY + _Step > _Ey1)
                            {
                                _Fit.FitLineSet[0].Width = _Ey1 - _Fit.FitLineSet[0].StartY;
                                _Continue = false;
                            }
                        }

                        if (!_Results[0].GetOk || double.IsNaN(_Results[0].FitLineAngleDrg)) continue;
                        var _AngFound = _Results[0].FitLineAngleDrg;
                        if (_AngFound < _From || _AngFound > _To) continue;

                        _MyIndex = (int)_AngFound - CrossLinesSet[_CrossLinesIndex].AngleMax;
                        if (!(_MyIndex > 0) || !(_MyIndex < _From * 2)) continue;
                        _MyDrg[_MyIndex].Data.Add(_AngFound);
                        _MyDrg[_MyIndex].Points.Add(new Point((int)_Results[0].FitLineStartX, (int)_Results[0].FitLineStartY));
                        break;
                    case 0:
                    case 180:
                        //We need now check if a point is accepted or not the fit 
                        _From = CrossLinesSet[_CrossLinesIndex].AngleMax;
                        _To = 180 - _From;
                        if (CrossLinesSet[_CrossLinesIndex].CrossLinesAngle == 180)
                        {
                            //vertical line search
                            _Fit.FitLineSet[0].StartX += CrossLinesSet[_CrossLinesIndex].Step;
                            _Fit.FitLineSet[0].EndX += CrossLinesSet[_CrossLinesIndex].Step;
                            if (_Fit.FitLineSet[0].StartX + _Step > _Ex1)
                            {
                                _Fit.FitLineSet[0].Width = _Fit.FitLineSet[0].StartX - _Ex1;
                                _Continue = false;
                            }
                        }
                        else
                        {
                            _Fit.FitLineSet[0].StartX -= CrossLinesSet[_CrossLinesIndex].Step;
                            _Fit.FitLineSet[0].EndX -= CrossLinesSet[_CrossLinesIndex].Step;
                            if (_Fit.FitLineSet[0].StartX - _Step < _Ex1)
                            {
                                _Fit.FitLineSet[0].Width = _Ex1 - _Fit.FitLineSet[0].StartX;
                                _Continue = false;
                            }
                        }

                        if (!_Results[0].GetOk || double.IsNaN(_Results[0].FitLineAngleDrg)) continue;
                        _AngFound = _Results[0].FitLineAngleDrg;
                        if (_AngFound > _From && _AngFound < _To) continue;

                        // Here the bin is the truncated angle, so 179.6 lands in bin 179 rather
                        // than the rounded 180 of _GetFit0.
                        var _MyIndex0 = (int)_AngFound;
                        if (_MyIndex0 > 180) continue;
                        _MyDrg[_MyIndex0].Data.Add(_AngFound);

                        _MyDrg[_MyIndex0].Points.Add(new Point((int)_Results[0].FitLineStartX, (int)_Results[0].FitLineStartY));
                        break;
                }
            }
        }

        /// <summary>
        /// Wraps a single point so the list overload can be used; that overload reads only the
        /// first entry.
        /// </summary>
        private bool _GetIntersections(Point _Point, double _AngFound, out Point[] _Intersection)
        {
            var _P = new List<Point>();
            _P.Add(_Point);
            return _GetIntersections(_P, _AngFound, out _Intersection);
        }

        /// <summary>
        /// Builds a line through the first point at the negated angle and intersects it with the
        /// four outline sides in _Lines. A crossing counts when it converts to int and lies within
        /// the side's bounding box. Returns true once two crossings are stored, and these become
        /// the ends of the segment.
        /// </summary>
        private bool _GetIntersections(List<Point> _Points, double _AngFound, out Point[] _Intersection)
        {
            _Intersection = new Point[2];

            var _Intersections = 0;
            var _Xa = (double)_Points[0].X;
            var _Ya = (double)_Points[0].Y;
            var _PPoint01 = new Point(Convert.ToInt32(_Xa), Convert.ToInt32(_Ya));
            PxGeometry.GetLineFromPointWithAlpha(_PPoint01, -_AngFound, out var _Axx, out var _Ayy, out var _Azz);
            for (var _I = 0; _I < 4; _I++)
            {
                PxGeometry.GetCoefABC(_Lines[_I], out var _Bx, out var _By, out var _Bz);
                var _Ok = PxGeometry.Get2LineIntersection(_Axx, _Ayy, _Azz, _Bx, _By, _Bz, out var _X, out var _Y);
                int _XI;
                int _YI;
                try
                {
                    // Convert.ToInt32 throws on NaN or on values outside the int range; that side
                    // is then skipped.
                    _XI = Convert.ToInt32(_X);
                    _YI = Convert.ToInt32(_Y);
                }
                catch
                {
                    continue;
                }

                if (!_Ok) continue;
                int _MaxX;
                int _MinX;
                if (_Lines[_I].P1.X > _Lines[_I].P2.X)
                {
                    _MaxX = _Lines[_I].P1.X;
                    _MinX = _Lines[_I].P2.X;
                }
                else
                {
                    _MinX = _Lines[_I].P1.X;
                    _MaxX = _Lines[_I].P2.X;
                }

                int _MaxY;
                int _MinY;
                if (_Lines[_I].P1.Y > _Lines[_I].P2.Y)
                {
                    _MaxY = _Lines[_I].P1.Y;
                    _MinY = _Lines[_I].P2.Y;
                }
                else
                {
                    _MinY = _Lines[_I].P1.Y;
                    _MaxY = _Lines[_I].P2.Y;
                }

                if (_XI > _MaxX || _XI < _MinX) continue;
                if (_YI > _MaxY || _YI < _MinY) continue;
                // A second crossing within 5 pixels of the first in both X and Y is skipped.
                // Example: a line through the corner (120,40) meets both _Lines[0] and _Lines[3]
                // there, so the second hit is ignored and the search goes on to the other sides.
                if (_Intersections == 1)
                    if (Math.Abs(_XI - _Intersection[0].X) < 5 && Math.Abs(_YI - _Intersection[0].Y) < 5)
                        continue;
                _Intersection[_Intersections++] = new Point(_XI, _YI);
                if (_Intersections == 2)
                    break; //...otherwise we are going to get the wrong line.
            }

            if (_Intersections < 2) return false;
            return true;
        }

        /// <summary>
        /// Returns the first and last points of the list and reports success unconditionally; an
        /// empty list throws on the index.
        /// </summary>
        private bool _GetBestLinePoints(List<Point> _Points, out Point _PLines01, out Point _PLines02)
        {
            _PLines01 = new Point(_Points[0].X, _Points[0].Y);
            _PLines02 = new Point(_Points[_Points.Count - 1].X, _Points[_Points.Count - 1].Y);
            return true;
        }

        /// <summary>
        /// Runs every set in order: GetOk is cleared, _SetFitLinePar fills the shared geometry,
        /// ModeSearch 0 selects the sliding fit and any other value the Hough or probe path, and
        /// the set's ok or error counter is incremented. Source is passed by ref and replaced by
        /// each set's cleaned image, so later sets in the same call work on that image. Returns
        /// null when there are no sets, otherwise an array of the same set objects that hold the
        /// results.
        /// </summary>
        public PxCrossLinesSet[] GetCrossLines(ref Emgu.CV.Mat Source)
        {
            if (CrossLinesSet.Count == 0) return null;
            for (var _I = 0; _I < CrossLinesSet.Count; _I++)
            {
                CrossLinesSet[_I].GetOk = false;
                _SetFitLinePar(_I);
                if (CrossLinesSet[_I].ModeSearch == 0) _GetCrossLinesUseFit(ref Source, _I);
                else _GetCrossLinesUseHoughP(ref Source, _I);
                if (CrossLinesSet[_I].GetOk) CrossLinesSet[_I].TotalAcqOk++;
                else CrossLinesSet[_I].TotalAcqErr++;
            }

            return CrossLinesSet.ToArray();
        }
        private readonly PxFitLine _FitLine1;
        private readonly PxFitLine _FitLine2;
        private double _StartX1;
        private double _StartY1;
        private double _EndX1;
        private double _EndY1;
        private double _Width1;
        private double _StartX2;
        private double _StartY2;
        private double _EndX2;
        private double _EndY2;
        private double _Width2;
        /// <summary>
        /// Corner S, which turns with the orientation; the sweeps in _GetFit0 stop near its
        /// coordinate.
        /// </summary>
        private double _Sx;
        private double _Sy;
        /// <summary>
        /// The two neighbouring corners of S; the sweeps in _GetFit1 stop near _Ex1 or _Ey1.
        /// </summary>
        private double _Ex1;
        private double _Ey1;
        private double _Ex2;
        private double _Ey2;
        /// <summary>
        /// Outline sides S to E2, E2 to the opposite corner, that corner to E1, and E1 to S, used
        /// by _GetIntersections.
        /// </summary>
        private readonly Emgu.CV.Structure.LineSegment2D[] _Lines = new Emgu.CV.Structure.LineSegment2D[4];
        /// <summary>
        /// Region rectangle from _CreateRegion, used for cropping and for the bounds check in
        /// _AddPcross.
        /// </summary>
        private Rectangle _Region;
        /// <summary>
        /// Crossing candidates of the current set, rebuilt by _GetHoughLinesP or
        /// _GetCrossLinesUseHoughProbe.
        /// </summary>
        private List<PcrossLines> _LinesC;
        /// <summary>
        /// Hough segments of the current set, in image coordinates after the shift in
        /// _GetHoughLinesP.
        /// </summary>
        private Emgu.CV.Structure.LineSegment2D[] _LinesGet;
    }
}
