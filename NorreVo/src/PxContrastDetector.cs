/*
 * Holds up to twenty contrast-check regions, loads and saves them as XML, and scores each region
 * on a color image. For each region a copy of the image is masked and a scan rectangle is built
 * from the region parameters. Each pixel of the chosen channel then counts as dark or bright, and
 * the weighted sums go into the set's Dark and Bright. Pass or fail is read from the set's GetOk,
 * which is computed from those sums, and is counted in the set's totals. The core supplies the
 * parsers for region and polygon strings, the number format provider, and the TypesAcq list the
 * constructor joins.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using static NorreVo.PxCore;
using PxVisionUtility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

namespace NorreVo
{
    /// <summary>
    /// 对比度检测类
    /// </summary>
    public class PxContrastDetector:CfgI
    {
        private readonly PxCore MyPxCore;
        /// <summary>
        /// 对比度集合
        /// </summary>
        public List<PxContrastDetectorSet> ContrastDetectorSet = new List<PxContrastDetectorSet>();

        public PxContrastDetector(PxCore _MyPxCore)
        {
            MyPxCore = _MyPxCore;
            SetDefault();
            // Constructing the detector adds it to MyPxCore.TypesAcq.
            MyPxCore.TypesAcq.Add(this);
        }
        /// <summary>
        /// 最大个数
        /// </summary>
        public int GetMaxCount => 20;
        /// <summary>
        /// 初始化
        /// </summary>
        public  void SetDefault()
        {

        }
        /// <summary>
        /// 加载配方
        /// </summary>
        /// <param name="_All"></param>
        /// <returns></returns>
        public PxVisionError LoadConfig(XmlNode _All)
        {
            var ContrastDetectorNode = _All.SelectSingleNode("ContrastDetector");

            //获取对比度数据
            var ContrastDetectorSetNode = ContrastDetectorNode.SelectSingleNode("ContrastDetectorSet");
            var ContrastDetectorList = ContrastDetectorSetNode.SelectNodes("Set");
            // The list is replaced up front, so the exception path and the early CfgLoadError
            // returns below leave only the entries added before the failure.
            ContrastDetectorSet = new List<PxContrastDetectorSet>();
            var wc = ContrastDetectorList.Count;
            if (wc > GetMaxCount) wc = GetMaxCount;
            try
            {
                for (int i = 0; i < wc; i++)
                {
                    var t = new PxContrastDetectorSet();
                    t.ThMin = PxGeneral.GetElementIset(ContrastDetectorList[i], "ThMin");
                    t.ThMax = PxGeneral.GetElementIset(ContrastDetectorList[i], "ThMax");
                    t.RgbChannel = PxGeneral.GetElementIset(ContrastDetectorList[i], "RgbChannel");
                    // TypeRegion is stored as one comma list, the type followed by its parameters,
                    // and the core parses it; an unparsable list stops loading.
                    var w1 = PxGeneral.GetElementStringset(ContrastDetectorList[i], "TypeRegion").Split(',');
                    if (!MyPxCore.GetTypeRegion(w1, out int wt, out double[] wr))
                        return PxVisionError.CfgLoadError;
                    // Copies into the set's existing RegionPar array from index 0 instead of
                    // replacing the array.
                    wr.CopyTo(t.RegionPar, 0);
                    t.TypeRegion = wt;
                    //poly
                    var p = ContrastDetectorList[i].SelectNodes("Poly");
                    for (int j = 0; j < p.Count; j++)
                    {
                        var w = PxGeneral.GetElementStringset(p[j], "Value").Split(',');
                        if(!MyPxCore.GetPolyPoints(w,out Point[] p0))
                            return PxVisionError.CfgLoadError;
                        var w0 = new VectorOfPoint();
                        w0.Push(p0);
                        t.Poly.Add(w0);
                    }

                    ContrastDetectorSet.Add(t);
                }
            }
            catch
            {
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
            var ContrastDetectorNode = _Doc.CreateElement("ContrastDetector");
            var ContrastDetectorSetNode = _Doc.CreateElement("ContrastDetectorSet");
            for (int i = 0; i < ContrastDetectorSet.Count; i++)
            {
                var SubNode = _Doc.CreateElement("Set");
                SubNode.SetAttribute("ThMin", ContrastDetectorSet[i].ThMin.ToString());
                SubNode.SetAttribute("ThMax", ContrastDetectorSet[i].ThMax.ToString());
                SubNode.SetAttribute("RgbChannel", ContrastDetectorSet[i].RgbChannel.ToString());
                // Written as the type followed by four parameters, with the doubles formatted by
                // NewProvider, which is the comma list LoadConfig splits again.
                var wt = ContrastDetectorSet[i].TypeRegion.ToString() + "," +
                         ContrastDetectorSet[i].RegionPar[0].ToString(MyPxCore.NewProvider) + "," +
                         ContrastDetectorSet[i].RegionPar[1].ToString(MyPxCore.NewProvider) + "," +
                         ContrastDetectorSet[i].RegionPar[2].ToString(MyPxCore.NewProvider) + "," +
                         ContrastDetectorSet[i].RegionPar[3].ToString(MyPxCore.NewProvider);
                SubNode.SetAttribute("TypeRegion", wt);
                for (int j = 0; j < ContrastDetectorSet[i].Poly.Count; j++)
                {
                    var p = ContrastDetectorSet[i].Poly[j].ToArray();
                    var w2 = _Doc.CreateElement("Poly");
                    wt = "";
                    var Split = "";
                    for (int k = 0; k < p.Length; k++)
                    {
                        // Flattens the points into x,y pairs joined by commas: (1,2),(3,4) becomes
                        // 1,2,3,4.
                        wt = wt + Split + p[k].X.ToString() + "," + p[k].Y.ToString();
                        Split = ",";
                    }

                    w2.SetAttribute("Value",wt);
                    SubNode.AppendChild(w2);
                }
                ContrastDetectorSetNode.AppendChild(SubNode);
            }

            ContrastDetectorNode.AppendChild(ContrastDetectorSetNode);

            return ContrastDetectorNode;
        }
        /// <summary>
        /// 对比度检测
        /// </summary>
        /// <param name="_ColorImage"></param>
        /// <param name="_Index"></param>
        private void _GetContrastDetection(Emgu.CV.Image<Bgr,byte> _ColorImage,int _Index)
        {
            Rectangle Rec = new Rectangle();
            //区域
            if (ContrastDetectorSet[_Index].TypeRegion == 1)
            {
                // For circular regions the image copy is first altered by FillPolyCircle, and the
                // scan rectangle is the circle's bounding square: center (100,80) with radius 30
                // gives X 70, Y 50 and size 60.
                PxGeneral.FillPolyCircle(ref _ColorImage,ContrastDetectorSet[_Index]);
                Rec.X = Convert.ToInt32(ContrastDetectorSet[_Index].RegionPar[0] - ContrastDetectorSet[_Index].RegionPar[2]);
                Rec.Y = Convert.ToInt32(ContrastDetectorSet[_Index].RegionPar[1] - ContrastDetectorSet[_Index].RegionPar[2]);
                Rec.Width = Convert.ToInt32(ContrastDetectorSet[_Index].RegionPar[2] * 2);
                Rec.Height = Rec.Width;
            }
            else
            {
                // Other region types take x, y, width and height directly; Convert.ToInt32 rounds
                // the doubles to the nearest integer.
                Rec.X = Convert.ToInt32(ContrastDetectorSet[_Index].RegionPar[0]);
                Rec.Y = Convert.ToInt32(ContrastDetectorSet[_Index].RegionPar[1]);
                Rec.Width = Convert.ToInt32(ContrastDetectorSet[_Index].RegionPar[2]);
                Rec.Height = Convert.ToInt32(ContrastDetectorSet[_Index].RegionPar[3]);
            }
            // Polygons are painted mid-gray after the region step, so a masked pixel holds 127 in
            // each BGR channel.
            _DisablePoly(ref _ColorImage,_Index);
            int wx, wy;
            int wSumDark = 0;
            int wSumbright = 0;
            int wq = 0;
            // Both lists are cleared on every run, so they hold only the pixels of the latest
            // scan.
            ContrastDetectorSet[_Index].PixelDark.Clear();
            ContrastDetectorSet[_Index].PixelBright.Clear();
            //计算对比度
            for (int j = 0; j < Rec.Height; j++)
            {
                for (int i = 0; i < Rec.Width; i++)
                {
                    wx = Rec.X + i;
                    wy = Rec.Y + j;
                    int q = PxGeneral.GetPixelGrayValue(_ColorImage, wx, wy, ContrastDetectorSet[_Index].RgbChannel);
                    // Values 0..127 count as dark with weight 127 − q, so 0 adds 127, while 127
                    // adds 0 but is still listed in PixelDark.
                    if (q <= 127)
                    {
                        wSumDark += 127 - q;
                        ContrastDetectorSet[_Index].PixelDark.Add(new Point(wx, wy));
                    }
                    else
                    {
                        // Bright values add q − 129: 255 adds 126, 129 adds 0 and 128 adds −1.
                        wq = 256 - q;
                        wSumbright +=  127 - wq;
                        ContrastDetectorSet[_Index].PixelBright.Add(new Point(wx, wy));
                    }
                }
            }

            // Only the raw sums are stored here; the contrast score and GetOk are computed from
            // them when read.
            ContrastDetectorSet[_Index].Bright = wSumbright;
            ContrastDetectorSet[_Index].Dark = wSumDark;
        }

        private void _DisablePoly(ref Image<Bgr,byte> _BgrImage,int _Index)
        {
            // Each polygon is filled with CvInvoke.FillConvexPoly in the same mid-gray, and the
            // fill covers whatever was drawn at those pixels before.
            for (int i = 0; i < ContrastDetectorSet[_Index].Poly.Count; i++)
                CvInvoke.FillConvexPoly(_BgrImage, ContrastDetectorSet[_Index].Poly[i], new MCvScalar(127, 127, 127), LineType.EightConnected);
        }
        /// <summary>
        /// 获取对比度检测结果
        /// </summary>
        /// <param name="Source"></param>
        /// <returns></returns>
        public PxContrastDetectorSet[] GetContrastDetection(Mat Source)
        {
            // Returns null rather than an empty array when no region is configured.
            if (ContrastDetectorSet.Count == 0) return null;
            // Converted once per call; each index draws its masking and circle fills into its own
            // copy of this image, not into Source.
            var w = Source.ToImage<Bgr,byte>();
            for (int i = 0; i < ContrastDetectorSet.Count; i++)
            {
                using (var wi = w.Clone()) _GetContrastDetection(wi, i);
                // GetOk is evaluated from the sums just written, and one counter advances per
                // region per call.
                if (ContrastDetectorSet[i].GetOk) ContrastDetectorSet[i].TotalAcqOk++;
                else ContrastDetectorSet[i].TotalAcqErr++;
            }
            return ContrastDetectorSet.ToArray();
        }
    }
}
