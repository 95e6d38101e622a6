/*
 * Stores one contrast region's dark and bright sums and pixel lists, and derives from them a
 * contrast score capped at 100 and a pass flag. The score is the smaller sum divided by the
 * larger, times 100.
 */
using static NorreVo.PxCore;
using System.Collections.Generic;
using System.Drawing;

namespace NorreVo
{
    /// <summary>
    /// 对比度集合
    /// </summary>
    public class PxContrastDetectorSet: PxSet,PxSetI
    {

        public PxContrastDetectorSet()
        {
            TotalAcqOk = TotalAcqErr = 0;
            PixelDark = new List<Point>();
            PixelBright = new List<Point>();
        }
        /// <summary>
        /// 获取成功
        /// </summary>
        public bool GetOk {

            get
            {
                // Passes when the score lies within ThMin..ThMax, both ends inclusive; the score
                // is recomputed on every read.
                int w = GetContrast;
                if (w >= ThMin && w <= ThMax) return true;
              
                return false;
            }
        }
        /// <summary>
        /// 获取对比度
        /// </summary>
        public int GetContrast
        {
            get
            {
                double w;
                // Ratio of the smaller sum to the larger: Bright 300 and Dark 1200 give 0.25 and a
                // score of 25, while both zero give NaN, which becomes 0. Convert.ToInt32 rounds
                // to the nearest integer, with ties going to the even one.
                if (Bright < Dark) w = (double)Bright / (double)Dark;
                else w = (double)Dark / (double)Bright;
                if (double.IsNaN(w)) w = 0;
                if (w > 1) w = 1;
                w = w * 100;
                return System.Convert.ToInt32(w);
            }
        }
        /// <summary>
        /// 亮值
        /// </summary>
        public int Bright { get; set; }

        /// <summary>
        /// 暗值
        /// </summary>
        public int Dark { get; set; }
        /// <summary>
        /// 亮点集合
        /// </summary>
        public List<Point> PixelBright { get; internal set; }

        /// <summary>
        /// 暗点集合
        /// </summary>
        public List<Point> PixelDark { get; internal set; }


        /// <summary>
        /// 重写夹持器坐标
        /// </summary>
        /// <returns></returns>
        public new Point[] GetHandlesCoordinates()
        {
            // Declared with new, so only calls made through a PxContrastDetectorSet reference get
            // this version, which replaces handle 8 with (−1,−1).
            var w = base.GetHandlesCoordinates();
            w[8] = new Point(-1, -1);
            return w;
        }
        /// <summary>
        /// 重置数据
        /// </summary>
        public void ResetData()
        {
            // Only the counters are reset; the sums and pixel lists stay as they are until the
            // next scan.
            TotalAcqErr = TotalAcqOk = 0;

        }
    }
}
