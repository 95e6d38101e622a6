/*
 * Holds up to ten caliper definitions, loads and saves them as XML, and measures each one on a
 * grayscale copy of an image. GetCalliper resets each entry's result, picks an inner or outer
 * routine from its Inside flag, and tallies successes and failures. Both routines start probes
 * from points laid across each caliper end and ask MyPxCore.MyPxProbe to find an edge along each
 * probe. They keep the closest hit per end and combine the two hit distances with the start-to-end
 * length. Results are written back into the shared PxCalliperSet objects, which GetCalliper then
 * returns.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using static NorreVo.PxCore;
using PxVisionUtility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

namespace NorreVo
{
    /// <summary>
    /// 卡尺类
    /// </summary>
    public class PxCalliper:CfgI
    {
        /// <summary>
        /// Supplies the probe engine, the number format provider for saved doubles, and the
        /// TypesAcq list this instance joins.
        /// </summary>
        private readonly PxCore MyPxCore;
        /// <summary>
        /// 卡尺集合
        /// </summary>
        public List<PxCalliperSet> CalliperSet = new List<PxCalliperSet>();

        public PxCalliper(PxCore _MyPxCore)
        {
            MyPxCore = _MyPxCore;
            SetDefault();
            // Constructing the object changes the core, because it adds itself to
            // MyPxCore.TypesAcq.
            MyPxCore.TypesAcq.Add(this);
        }

        /// <summary>
        /// 最大个数
        /// </summary>
        public int GetMaxCount => 10;

        /// <summary>
        /// 初始配方设置
        /// </summary>
        public void SetDefault()
        {
        }

        /// <summary>
        /// 加载配方
        /// </summary>
        /// <param name="_All"></param>
        /// <returns></returns>
        public PxVisionError LoadConfig(XmlNode _All)
        {
            //获取卡尺标签
            var CalliperNode = _All.SelectSingleNode("Calliper");

            //获取卡尺数据
            var CalliperSetNode = CalliperNode.SelectSingleNode("CalliperSet");
            // Each Set node becomes one PxCalliperSet, and nodes past GetMaxCount are ignored: 13
            // Set nodes load only the first 10.
            var CalliperList = CalliperSetNode.SelectNodes("Set");
            // The list is replaced before parsing starts, so an exception inside the loop leaves
            // only the entries read before it, not the previous configuration.
            CalliperSet = new List<PxCalliperSet>();
            var wc = CalliperList.Count;
            if (wc > GetMaxCount) wc = GetMaxCount;
            try
            {
                for (int i = 0; i < wc; i++)
                {
                    var t = new PxCalliperSet();
                    t.StartX = PxGeneral.GetElementDset(CalliperList[i], "StartX");
                    t.StartY = PxGeneral.GetElementDset(CalliperList[i], "StartY");
                    t.Width = PxGeneral.GetElementDset(CalliperList[i], "Width");
                    t.EndX = PxGeneral.GetElementDset(CalliperList[i], "EndX");
                    t.EndY = PxGeneral.GetElementDset(CalliperList[i], "EndY");
                    t.Inside = PxGeneral.GetElementBoolset(CalliperList[i], "Inside");
                    t.PixelPressureHigh = PxGeneral.GetElementIset(CalliperList[i], "PixelPressureHigh");
                    t.PixelPressureLow = PxGeneral.GetElementIset(CalliperList[i], "PixelPressureLow");
                    // Noise, gray value and dark flag go into ProbePar, while the two pressure
                    // values stay on the set and are copied into the probe parameters separately
                    // for each end during measuring.
                    t.ProbePar.PixelNoise = PxGeneral.GetElementIset(CalliperList[i], "PixelNoise");
                    t.ProbePar.GrayValue = PxGeneral.GetElementBset(CalliperList[i], "GrayValue");
                    t.ProbePar.Dark = PxGeneral.GetElementBoolset(CalliperList[i], "Dark");
                    CalliperSet.Add(t);
                }
            }
            catch
            {
                // An exception from any element reader ends loading here with CfgLoadError.
                return PxVisionError.CfgLoadError;
            }


            return PxVisionError.VisionNoError;
        }


        /// <summary>
        /// 获取配方
        /// </summary>
        /// <param name="_Doc"></param>
        /// <returns></returns>
        public XmlElement GetConfig(XmlDocument _Doc)
        {
            //卡尺配方保存
            var CalliperNode = _Doc.CreateElement("Calliper");
            var CalliperSetNode = _Doc.CreateElement("CalliperSet");
            for (int i = 0; i < CalliperSet.Count; i++)
            {
                var SubNode = _Doc.CreateElement("Set");
                // Doubles are formatted with MyPxCore.NewProvider, while the int and bool values
                // below use their plain ToString.
                SubNode.SetAttribute("StartX", CalliperSet[i].StartX.ToString(MyPxCore.NewProvider));
                SubNode.SetAttribute("StartY", CalliperSet[i].StartY.ToString(MyPxCore.NewProvider));
                SubNode.SetAttribute("Width", CalliperSet[i].Width.ToString(MyPxCore.NewProvider));
                SubNode.SetAttribute("EndX", CalliperSet[i].EndX.ToString(MyPxCore.NewProvider));
                SubNode.SetAttribute("EndY", CalliperSet[i].EndY.ToString(MyPxCore.NewProvider));
                SubNode.SetAttribute("Inside", CalliperSet[i].Inside.ToString());
                SubNode.SetAttribute("PixelNoise", CalliperSet[i].ProbePar.PixelNoise.ToString());
                SubNode.SetAttribute("PixelPressureHigh", CalliperSet[i].PixelPressureHigh.ToString());
                SubNode.SetAttribute("PixelPressureLow", CalliperSet[i].PixelPressureLow.ToString());
                SubNode.SetAttribute("Dark", CalliperSet[i].ProbePar.Dark.ToString());
                SubNode.SetAttribute("GrayValue", CalliperSet[i].ProbePar.GrayValue.ToString());
                CalliperSetNode.AppendChild(SubNode);
            }

            CalliperNode.AppendChild(CalliperSetNode);

            // CreateElement does not attach the node, so the returned element is not yet part of
            // _Doc and the caller places it.
            return CalliperNode;
        }

        /// <summary>
        /// 典型卡尺测量
        /// </summary>
        /// <param name="_Source"></param>
        /// <param name="_CalliperIndex"></param>
        private void _GetMeasure(Mat _Source, int _CalliperIndex)
        {
            // Inside calipers probe from each end toward the other, while outside calipers probe
            // away from the caliper at each end.
            if (CalliperSet[_CalliperIndex].Inside)
                _GetInsideCalliper(_Source, _CalliperIndex);
            else
                _GetOutsideCalliper(_Source, _CalliperIndex);
        }

        /// <summary>
        /// Builds probe parameters from the set's ProbePar. StartPoint is truncated to int and then
        /// overwritten for every probe, and EndPoint is left for the caller to fill.
        /// </summary>
        private PxProbePar _GetPar(int _CalliperIndex)
        {
            var t = new PxProbePar();
            t.StartPoint = new Point((int)CalliperSet[_CalliperIndex].StartX, (int)CalliperSet[_CalliperIndex].StartY);
            t.GrayValue = CalliperSet[_CalliperIndex].ProbePar.GrayValue;
            t.PixelNoise = CalliperSet[_CalliperIndex].ProbePar.PixelNoise;
            t.PixelPressure = CalliperSet[_CalliperIndex].ProbePar.PixelPressure;
            t.Dark = CalliperSet[_CalliperIndex].ProbePar.Dark;
            return t;
        }

        private void _GetOutsideCalliper(Mat _Source, int _CalliperIndex)
        {
            // One array starts at the start point and one at the end point, each built from a
            // segment of length Width turned away from the start-to-end direction. The outside
            // routine probes the two arrays separately, so their lengths need not match.
            var BaseInterpolationPoints = CalliperSet[_CalliperIndex].GetBaseInterpolationPoints();
            var OpeningInterpolationPoints = CalliperSet[_CalliperIndex].GetOpeningInterpolationPoints();
            var Par = _GetPar(_CalliperIndex);

            var w1 = new Point(0, 0);
            var w2 = new Point(0, 0);
            var w3 = new Point(0, 0);
            var w4 = new Point(0, 0);
            var wm = double.MaxValue;
            // Converted once, then shared by every probe at both ends.
            var w = _Source.ToImage<Gray, byte>();
            //首端点处理
            //角度
            var Angle = PxGeometry.GetAngle0to360(CalliperSet[_CalliperIndex].StartX, CalliperSet[_CalliperIndex].StartY, CalliperSet[_CalliperIndex].EndX, CalliperSet[_CalliperIndex].EndY, false);
            var wx = double.MaxValue;
            // The head end searches with PixelPressureHigh and the tail end with PixelPressureLow,
            // each written into the shared Par before its loop.
            Par.PixelPressure = CalliperSet[_CalliperIndex].PixelPressureHigh;
            for (int i = 0; i < BaseInterpolationPoints.Length; i++)
            {
                var OutPoint = new Point();
                var w5 = BaseInterpolationPoints[i].X - (Math.Cos(Angle) * 10000d);
                var w6 = BaseInterpolationPoints[i].Y + (Math.Sin(Angle) * 10000d);

                Par.StartPoint = BaseInterpolationPoints[i];
                Par.EndPoint = new Point((int)w5, (int)w6);
                // Probes that report no edge are skipped, so only successful hits compete for the
                // minimum.
                if (!MyPxCore.MyPxProbe.ProbeAcq(w, Par, out OutPoint))
                    continue;
                var w7 = PxGeometry.GetLineLength(BaseInterpolationPoints[i], OutPoint);
                // Keeps the shortest base-to-edge distance: hits at 14, 9 and 11 leave wx = 9,
                // with w1 as that probe's base point and w2 as its edge. Because the test is
                // strict, a tie keeps the earlier probe.
                if (w7 < wx)
                {
                    wx = w7;
                    w2 = new Point(OutPoint.X, OutPoint.Y);
                    w1 = new Point(BaseInterpolationPoints[i].X, BaseInterpolationPoints[i].Y);
                }
            }

            // With no head hit there is no measurement. Returning here leaves GetOk false, as
            // GetCalliper set it, with the points zeroed and Measure at double.MinValue.
            if (wx == double.MaxValue)
                return;
            //尾端处理
            Angle = PxGeometry.GetAngle0to360(CalliperSet[_CalliperIndex].EndX, CalliperSet[_CalliperIndex].EndY,
                CalliperSet[_CalliperIndex].StartX, CalliperSet[_CalliperIndex].StartY, false);
            wm = double.MaxValue;
            Par.PixelPressure = CalliperSet[_CalliperIndex].PixelPressureLow;
            for (int i = 0; i < OpeningInterpolationPoints.Length; i++)
            {
                var OutPoint = new Point();
                var w5 = OpeningInterpolationPoints[i].X - (Math.Cos(Angle) * 10000d);
                var w6 = OpeningInterpolationPoints[i].Y + (Math.Sin(Angle) * 10000d);
                Par.EndPoint = new Point((int)w5, (int)w6);
                Par.StartPoint = OpeningInterpolationPoints[i];
                if (!MyPxCore.MyPxProbe.ProbeAcq(w, Par, out OutPoint))
                    continue;
                var w7 = PxGeometry.GetLineLength(OpeningInterpolationPoints[i], OutPoint);
                if (w7 < wm)
                {
                    wm = w7;
                    w4 = new Point(OutPoint.X, OutPoint.Y);
                    w3 = new Point(OpeningInterpolationPoints[i].X, OpeningInterpolationPoints[i].Y);
                }
            }

            // The same early exit applies when no tail probe finds an edge.
            if (wm == double.MaxValue)
                return;
            //获取成功
            CalliperSet[_CalliperIndex].GetOk = true;
            CalliperSet[_CalliperIndex].BaseAcqPoint = new PointF(w2.X, w2.Y);
            CalliperSet[_CalliperIndex].BaseMiddlePoint = new PointF(w1.X, w1.Y);
            CalliperSet[_CalliperIndex].OpeningAcqPoint = new PointF(w4.X, w4.Y);
            CalliperSet[_CalliperIndex].OpeningMiddlePoint = new PointF(w3.X, w3.Y);
            // Outside calipers add both edge distances to the start-to-end span: a length of 100
            // with wx 12 and wm 8 gives 120. Assigning Measure also updates MeasureMax and
            // MeasureMin.
            CalliperSet[_CalliperIndex].Measure = CalliperSet[_CalliperIndex].GetLenStartToEnd() + wx + wm;
        }

        private void _GetInsideCalliper(Mat _Source, int _CalliperIndex)
        {
            var BaseInterpolationPoints = CalliperSet[_CalliperIndex].GetBaseInterpolationPoints();
            var OpeningInterpolationPoints = CalliperSet[_CalliperIndex].GetOpeningInterpolationPoints();
            var Par = _GetPar(_CalliperIndex);

            var w1 = new Point(0, 0);
            var w2 = new Point(0, 0);
            var w3 = new Point(0, 0);
            var w4 = new Point(0, 0);
            var wm = double.MaxValue;

            var w = _Source.ToImage<Gray, byte>();

            // Probes pair base point i with opening point i, so the loop count is the shorter
            // array's length: 15 and 12 points give 12 probes.
            int wc = BaseInterpolationPoints.Length;
            if (BaseInterpolationPoints.Length > OpeningInterpolationPoints.Length)
                wc = OpeningInterpolationPoints.Length;
            if (OpeningInterpolationPoints.Length > BaseInterpolationPoints.Length)
                wc = BaseInterpolationPoints.Length;
            //首端处理
            Par.PixelPressure = CalliperSet[_CalliperIndex].PixelPressureHigh;
            double wx = double.MaxValue;

            for (int i = 0; i < wc; i++)
            {
                var OutPoint = new Point();
                Par.StartPoint = BaseInterpolationPoints[i];
                // The head probe runs from each base point toward its paired opening point, and
                // the tail loop swaps the pair, so the two ends search toward each other.
                Par.EndPoint = OpeningInterpolationPoints[i];
                if (!MyPxCore.MyPxProbe.ProbeAcq(w, Par, out OutPoint))
                    continue;
                var w7 = PxGeometry.GetLineLength(BaseInterpolationPoints[i], OutPoint);
                if (w7 < wx)
                {
                    wx = w7;
                    w2 = new Point(OutPoint.X, OutPoint.Y);
                    w1 = new Point(BaseInterpolationPoints[i].X, BaseInterpolationPoints[i].Y);
                }
            }

            if (wx == double.MaxValue)
                return;
            wm = double.MaxValue;

            //尾端处理
            Par.PixelPressure = CalliperSet[_CalliperIndex].PixelPressureLow;
            for (int i = 0; i < wc; i++)
            {
                var OutPoint = new Point();
                Par.EndPoint = BaseInterpolationPoints[i];
                Par.StartPoint = OpeningInterpolationPoints[i];
                if (!MyPxCore.MyPxProbe.ProbeAcq(w, Par, out OutPoint))
                    continue;
                // The tail distance is measured from the opening point where that probe started.
                var w7 = PxGeometry.GetLineLength(OpeningInterpolationPoints[i], OutPoint);
                if (w7 < wm)
                {
                    wm = w7;
                    w4 = new Point(OutPoint.X, OutPoint.Y);
                    w3 = new Point(OpeningInterpolationPoints[i].X, OpeningInterpolationPoints[i].Y);
                }
            }

            if (wm == double.MaxValue)
                return;
            //获取成功
            CalliperSet[_CalliperIndex].GetOk = true;
            CalliperSet[_CalliperIndex].BaseAcqPoint = new PointF(w2.X, w2.Y);
            CalliperSet[_CalliperIndex].BaseMiddlePoint = new PointF(w1.X, w1.Y);
            CalliperSet[_CalliperIndex].OpeningAcqPoint = new PointF(w4.X, w4.Y);
            CalliperSet[_CalliperIndex].OpeningMiddlePoint = new PointF(w3.X, w3.Y);
            // Inside calipers subtract the inset edges: a length of 100 with wx 12 and wm 8 gives
            // 80.
            CalliperSet[_CalliperIndex].Measure = CalliperSet[_CalliperIndex].GetLenStartToEnd() - wx - wm;
        }

        /// <summary>
        /// 获取卡尺数据
        /// </summary>
        /// <param name="Source"></param>
        /// <returns></returns>
        public PxCalliperSet[] GetCalliper(Mat Source)
        {
            // Returns null rather than an empty array when nothing is configured.
            if (CalliperSet.Count == 0) return null;
            for (int i = 0; i < CalliperSet.Count; i++)
            {
                // Clearing GetOk first also zeroes the four points and sets Measure to
                // double.MinValue, so an entry that fails on this image keeps none of the previous
                // image's result.
                CalliperSet[i].GetOk = false;
                _GetMeasure(Source, i);
                // GetOk as left by the measuring routine decides which counter advances, once per
                // call.
                if (CalliperSet[i].GetOk) CalliperSet[i].TotalAcqOk++;
                else CalliperSet[i].TotalAcqErr++;

            }

            // List.ToArray copies references, so the array holds the same PxCalliperSet objects as
            // the list and reflects later measurements.
            return CalliperSet.ToArray();
        }
    }
}
