/*
 * Holds one caliper's geometry, edge-search settings and latest result, plus running statistics
 * across measurements. Assigning Measure widens the min/max range used by GetDeviation, and
 * setting GetOk to false clears the result points; PxCalliper writes both through the internal
 * setters. The probe start arrays come from segments of length Width anchored at the start and end
 * coordinates.
 */
using static NorreVo.PxCore;
using PxVisionUtility;
using System.Drawing;

namespace NorreVo
{
    /// <summary>
    /// 卡尺集合类
    /// </summary>
    public class PxCalliperSet: PxSet,PxSetI
    {
        private bool _GetOk;
        /// <summary>
        /// 最大测量
        /// </summary>
        public double MeasureMax;
        /// <summary>
        /// 最小测量
        /// </summary>
        public double MeasureMin;
        private double _Measure;
        /// <summary>
        /// New sets start as inside calipers with Width 200 and with the result and statistics
        /// cleared; the two pressure values start at 0.
        /// </summary>
        public PxCalliperSet()
        {
            GetOk = false;
            Width = 200;
            Inside = true;
            ResetData();
        }
        /// <summary>
        /// 灰度设定值
        /// </summary>
        public int PixelPressureHigh { get; set; }

        /// <summary>
        /// 灰度设定值
        /// </summary>
        public int PixelPressureLow { get; set; }
        /// <summary>
        /// 内卡尺
        /// </summary>
        public bool Inside { get; set; }
        /// <summary>
        /// 测量值
        /// </summary>
        public double Measure {

            get => _Measure;
            // Each assignment also widens the MeasureMin..MeasureMax range; after ResetData the
            // first value becomes both extremes.
            internal set
            {
                _Measure = value;
                if (value > MeasureMax) MeasureMax = value;
                if (value < MeasureMin) MeasureMin = value;
            }
        }
        /// <summary>
        /// 获取成功
        /// </summary>
        public bool GetOk
        {
            get => _GetOk;
            internal set
            {
                _GetOk = value;
                if (!value)
                {

                    BaseAcqPoint = new PointF(0, 0);
                    OpeningAcqPoint = new PointF(0, 0);
                    BaseMiddlePoint = new PointF(0, 0);
                    OpeningMiddlePoint = new PointF(0, 0);
                    // The backing field is written directly, so the failure marker never enters
                    // the min/max statistics.
                    _Measure = double.MinValue;

                }
            }
        }
        /// <summary>
        /// 首端采集点坐标
        /// </summary>
        public PointF BaseAcqPoint { get; internal set; }

        /// <summary>
        /// 尾端采集点坐标
        /// </summary>
        public PointF OpeningAcqPoint { get; internal set; }

        /// <summary>
        /// 首端搜索起点
        /// </summary>
        public PointF BaseMiddlePoint { get; internal set; }

        /// <summary>
        /// 尾端搜索起点
        /// </summary>
        public PointF OpeningMiddlePoint { get; internal set; }

        /// <summary>
        /// 获取夹持坐标
        /// </summary>
        /// <param name="_Xstart"></param>
        /// <param name="_Ystart"></param>
        /// <param name="WidtX"></param>
        /// <param name="WidthY"></param>
        public void GetGripCoordinates(double _Xstart, double _Ystart, out double WidtX, out double WidthY)
        {
            // The start-to-end angle, used as radians by Math.Cos, is turned by −π/2, and the
            // point Width away is returned with y subtracted. For an angle of 0, w is −π/2, giving
            // (_Xstart, _Ystart + Width).
            var w = GetAngleStartToEnd(false);

            w -= System.Math.PI / 2;
            WidtX = _Xstart + System.Math.Cos(w) * Width;
            WidthY = _Ystart - System.Math.Sin(w) * Width;

        }

        internal Point[] GetBaseInterpolationPoints()
        {
            return _GetInterpolationPoints(StartX, StartY);
        }

        private Point[] _GetInterpolationPoints(double _StartX, double _StartY)
        {
            GetGripCoordinates(_StartX, _StartY, out double w, out double w1);
            // The segment from the anchor to its grip point is passed to
            // PxGeneral.GetInterpolationPoints to produce the probe start points.
            return PxGeneral.GetInterpolationPoints(_StartX, _StartY, w, w1, false);
        }

        internal Point[] GetOpeningInterpolationPoints()
        {
            return _GetInterpolationPoints(EndX, EndY);
        }
        /// <summary>
        /// 获取偏差
        /// </summary>
        /// <returns></returns>
        public double GetDeviation()
        {
            // Before any measurement this is |double.MinValue − double.MaxValue|, which overflows
            // to positive infinity.
            return System.Math.Abs(MeasureMax - MeasureMin);
        }
        /// <summary>
        /// 重置数据
        /// </summary>
        public void ResetData()
        {
            TotalAcqErr = TotalAcqOk = 0;
            // These values start in reverse so that the first Measure assignment replaces both of
            // them.
            MeasureMax = double.MinValue;
            MeasureMin = double.MaxValue;
        }
    }
}
