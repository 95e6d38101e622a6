using System;
using System.Xml;
using System.Drawing;
using PxVisionUtility;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using static NorreVo.PxCore;

namespace NorreVo
{
    /// <summary>
    /// Finds a type 1 marker, a printed circle (outline or disc) of MarkerDiameter pixels within
    /// Tolerance percent, with the Hough gradient method: edges must step from BlackValue to
    /// WhiteValue, and the circle needs PixelPressure votes more than a minimum. The angle is read
    /// on a ring at PercentageDiameter percent of the diameter, as for the circle marker.
    /// </summary>
    public class PxMarkerType1Detection : CfgI
    {
        private readonly PxCore MyPxCore;
        private int _MarkerDiameter;
        private double _Accuracy;
        private double _Tolerance;
        private int _PercentageDiameter;
        private int _PixelNoise;
        private int _PixelPressure;
        private Rectangle _CameraRegion;
        public PxMarkerType1Detection(PxCore _MyPxCore)
        {
            MyPxCore = _MyPxCore;
            SetDefault();
            MyPxCore.TypesAcq.Add(this);
        }
        public PxBorder Border { get; set; }
        public Rectangle CameraRegion
        {
            get { return PxGeneral.GetRegion(_CameraRegion, (int)MyPxCore.MyPxCamera.CurrentFrameWidth, (int)MyPxCore.MyPxCamera.CurrentFrameHeight); }
            set { _CameraRegion = PxGeneral.SetRegion(value); }
        }
        public int MarkerDiameter { get { return _MarkerDiameter; } set { _MarkerDiameter = PxGeneral.LimitValue(value, 0, 10000); } }
        /// <summary>
        /// Accumulator resolution of the Hough search, added to 1 as a fraction (0.000001 .. 0.1).
        /// </summary>
        public double Accuracy { get { return _Accuracy; } set { _Accuracy = PxGeneral.LimitValue(value, 0.000001, 0.1); } }
        /// <summary>
        /// Percent allowed on the diameter.
        /// </summary>
        public double Tolerance { get { return _Tolerance; } set { _Tolerance = PxGeneral.LimitValue(value, 0.00, 100.00); } }
        public int PercentageDiameter { get { return _PercentageDiameter; } set { _PercentageDiameter = PxGeneral.LimitValue(value, 10, 200); } }
        /// <summary>
        /// Median filter size against pixel dropouts; shorter runs on the ring are ignored too.
        /// </summary>
        public int PixelNoise { get { return _PixelNoise; } set { _PixelNoise = PxGeneral.LimitValue(value, 1, 100); } }
        /// <summary>
        /// Extra Hough votes needed, and the side of the square averaged for each ring sample.
        /// </summary>
        public int PixelPressure { get { return _PixelPressure; } set { _PixelPressure = PxGeneral.LimitValue(value, 1, 100); } }
        public byte BlackValue { get; set; }
        public byte WhiteValue { get; set; }
        public void SetDefault()
        {
            MarkerDiameter = 100;
            Accuracy = 0.000001;
            Tolerance = 20;
            PercentageDiameter = 90;
            PixelNoise = 1;
            PixelPressure = 1;
            BlackValue = 10;
            WhiteValue = 200;
            CameraRegion = new Rectangle(-1, -1, -1, -1);
            Border = new PxBorder();
        }
        public PxVisionError LoadConfig(XmlNode _All)
        {
            XmlNode _Node = _All.SelectSingleNode("MarkerType1Detection");
            Rectangle _Old;
            if (!PxGeneral.LoadRegion(_Node, out _Old)) return PxVisionError.CfgLoadError;
            CameraRegion = _Old;
            PxBorder _TempBorder;
            if (!MyPxCore.LoadBorder(_Node, out _TempBorder)) return PxVisionError.CfgLoadError;
            Border = _TempBorder;
            MarkerDiameter = PxGeneral.GetElementI(_Node, "MarkerDiameter");
            Accuracy = PxGeneral.GetElementD(_Node, "Accuracy");
            Tolerance = PxGeneral.GetElementD(_Node, "Tolerance");
            PercentageDiameter = PxGeneral.GetElementI(_Node, "PercentageDiameter");
            PixelNoise = PxGeneral.GetElementI(_Node, "PixelNoise");
            PixelPressure = PxGeneral.GetElementI(_Node, "PixelPressure");
            BlackValue = (byte)PxGeneral.LimitValue(PxGeneral.GetElementI(_Node, "BlackValue"), 0, 255);
            WhiteValue = (byte)PxGeneral.LimitValue(PxGeneral.GetElementI(_Node, "WhiteValue"), 0, 255);
            return PxVisionError.VisionNoError;
        }
        public XmlElement GetConfig(XmlDocument _Doc)
        {
            XmlElement _Node = _Doc.CreateElement("MarkerType1Detection");
            _Node.AppendChild(PxGeneral.GetCfgRegion(_Doc, CameraRegion));
            _Node.AppendChild(MyPxCore.GetCfgBorder(_Doc, Border));
            PxGeneral.CreateElement(_Doc, _Node, "MarkerDiameter", MarkerDiameter);
            PxGeneral.CreateElement(_Doc, _Node, "Accuracy", Accuracy);
            PxGeneral.CreateElement(_Doc, _Node, "Tolerance", Tolerance);
            PxGeneral.CreateElement(_Doc, _Node, "PercentageDiameter", PercentageDiameter);
            PxGeneral.CreateElement(_Doc, _Node, "PixelNoise", PixelNoise);
            PxGeneral.CreateElement(_Doc, _Node, "PixelPressure", PixelPressure);
            PxGeneral.CreateElement(_Doc, _Node, "BlackValue", (int)BlackValue);
            PxGeneral.CreateElement(_Doc, _Node, "WhiteValue", (int)WhiteValue);
            return _Node;
        }

        /// <summary>
        /// Source is the region image (region origin at 0,0); the result is in full-frame pixels:
        /// centre, diameter as Width and Height, the ring angle and the sides of the square around
        /// the circle turned by that angle. An empty PxRect (Width 0) means none was found.
        /// </summary>
        public PxRect GetMarker(Mat Source)
        {
            PxRect ResultMarker = new PxRect();
            Image<Gray, byte> _Gray = Source.ToImage<Gray, byte>();
            Mat _Smooth = _Gray.Mat;
            if (PixelNoise > 1)
            {
                _Smooth = new Mat();
                // The median size must be odd.
                CvInvoke.MedianBlur(_Gray.Mat, _Smooth, PixelNoise | 1);
            }
            double _TolD = MarkerDiameter * Tolerance / 100.0;
            int _MinR = (int)Math.Floor((MarkerDiameter - _TolD) / 2.0);
            int _MaxR = (int)Math.Ceiling((MarkerDiameter + _TolD) / 2.0);
            // Circles come back strongest first; one marker is looked for, so no other centre may
            // lie nearer than the diameter.
            CircleF[] _Circles = CvInvoke.HoughCircles(_Smooth, HoughType.Gradient, 1.0 + Accuracy, Math.Max(1, MarkerDiameter),
                Math.Max(1, WhiteValue - BlackValue), 20 + PixelPressure, Math.Max(0, _MinR), _MaxR);
            for (int i = 0; i < _Circles.Length; i++)
            {
                double _D = _Circles[i].Radius * 2.0;
                if (_D <= MarkerDiameter - _TolD || _D >= MarkerDiameter + _TolD) continue;
                ResultMarker.Angle = PxMarkerCircleDetection.GetRingAngle(_Gray, _Circles[i].Center, _D / 2.0 * PercentageDiameter / 100.0, BlackValue, WhiteValue, PixelNoise, PixelPressure);
                PxMarkerCircleDetection.SetResult(ResultMarker, _Circles[i].Center, _D, CameraRegion);
                break;
            }
            return ResultMarker;
        }
    }
}
