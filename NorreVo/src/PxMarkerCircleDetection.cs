using System;
using System.Xml;
using System.Drawing;
using PxVisionUtility;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using static NorreVo.PxCore;

namespace NorreVo
{
    /// <summary>
    /// Finds a round marker of MarkerCircleDiameter pixels within Tolerance percent: an outline
    /// darker (or lighter) than the middle of BlackValue and WhiteValue whose enclosing circle has
    /// that diameter and whose polygon, simplified with Accuracy times its length, has more than
    /// four corners. The angle is read on a ring at PercentageDiameter percent of the diameter.
    /// </summary>
    public class PxMarkerCircleDetection : CfgI
    {
        private readonly PxCore MyPxCore;
        private int _MarkerCircleDiameter;
        private double _Accuracy;
        private double _Tolerance;
        private int _PercentageDiameter;
        private int _PixelNoise;
        private int _PixelPressure;
        private Rectangle _CameraRegion;
        public PxMarkerCircleDetection(PxCore _MyPxCore)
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
        public int MarkerCircleDiameter { get { return _MarkerCircleDiameter; } set { _MarkerCircleDiameter = PxGeneral.LimitValue(value, 0, 10000); } }
        /// <summary>
        /// Polygon approximation step as a fraction of the contour length (0.000001 .. 0.1).
        /// </summary>
        public double Accuracy { get { return _Accuracy; } set { _Accuracy = PxGeneral.LimitValue(value, 0.000001, 0.1); } }
        /// <summary>
        /// Percent allowed on the diameter.
        /// </summary>
        public double Tolerance { get { return _Tolerance; } set { _Tolerance = PxGeneral.LimitValue(value, 0.00, 100.00); } }
        /// <summary>
        /// Ring where the angle is read, in percent of the diameter (10 .. 200).
        /// </summary>
        public int PercentageDiameter { get { return _PercentageDiameter; } set { _PercentageDiameter = PxGeneral.LimitValue(value, 10, 200); } }
        /// <summary>
        /// Dropouts up to this many pixels are closed in the image, and shorter runs on the ring are ignored.
        /// </summary>
        public int PixelNoise { get { return _PixelNoise; } set { _PixelNoise = PxGeneral.LimitValue(value, 1, 100); } }
        /// <summary>
        /// Side of the square of pixels averaged for each ring sample.
        /// </summary>
        public int PixelPressure { get { return _PixelPressure; } set { _PixelPressure = PxGeneral.LimitValue(value, 1, 100); } }
        /// <summary>
        /// Gray levels up to BlackValue are black, from WhiteValue up white.
        /// </summary>
        public byte BlackValue { get; set; }
        public byte WhiteValue { get; set; }
        public void SetDefault()
        {
            MarkerCircleDiameter = 100;
            Accuracy = 0.02;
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
            XmlNode _Node = _All.SelectSingleNode("MarkerCircleDetection");
            Rectangle _Old;
            if (!PxGeneral.LoadRegion(_Node, out _Old)) return PxVisionError.CfgLoadError;
            CameraRegion = _Old;
            PxBorder _TempBorder;
            if (!MyPxCore.LoadBorder(_Node, out _TempBorder)) return PxVisionError.CfgLoadError;
            Border = _TempBorder;
            MarkerCircleDiameter = PxGeneral.GetElementI(_Node, "MarkerCircleDiameter");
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
            XmlElement _Node = _Doc.CreateElement("MarkerCircleDetection");
            _Node.AppendChild(PxGeneral.GetCfgRegion(_Doc, CameraRegion));
            _Node.AppendChild(MyPxCore.GetCfgBorder(_Doc, Border));
            PxGeneral.CreateElement(_Doc, _Node, "MarkerCircleDiameter", MarkerCircleDiameter);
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
        /// centre, diameter as Width and Height, the angle (degrees, counter-clockwise on screen, of
        /// the first black-to-white edge on the ring; double.MinValue with no edge) and the four sides
        /// of the upright square around the circle. An empty PxRect (Width 0) means none was found.
        /// </summary>
        public PxRect GetMarkerCircle(Mat Source)
        {
            PxRect ResultCircle = new PxRect();
            Image<Gray, byte> _Gray = Source.ToImage<Gray, byte>();
            Mat _Bin = new Mat();
            CvInvoke.Threshold(_Gray.Mat, _Bin, (BlackValue + WhiteValue) / 2.0, 255, ThresholdType.BinaryInv);
            if (PixelNoise > 1)
            {
                Mat _Kernel = CvInvoke.GetStructuringElement(ElementShape.Rectangle, new Size(PixelNoise, PixelNoise), new Point(-1, -1));
                CvInvoke.MorphologyEx(_Bin, _Bin, MorphOp.Close, _Kernel, new Point(-1, -1), 1, BorderType.Default, new MCvScalar(0));
            }
            VectorOfVectorOfPoint _Vector = new VectorOfVectorOfPoint();
            CvInvoke.FindContours(_Bin, _Vector, new Mat(), RetrType.List, ChainApproxMethod.ChainApproxSimple);
            double _TolD = MarkerCircleDiameter * Tolerance / 100.0;
            for (int i = 0; i < _Vector.Size; i++)
            {
                CircleF _Circle = CvInvoke.MinEnclosingCircle(_Vector[i]);
                // The enclosing circle runs through the outer pixel centres, half a pixel inside the edge.
                double _D = _Circle.Radius * 2.0 + 1.0;
                if (_D <= MarkerCircleDiameter - _TolD || _D >= MarkerCircleDiameter + _TolD) continue;
                VectorOfPoint _Poly = new VectorOfPoint();
                CvInvoke.ApproxPolyDP(_Vector[i], _Poly, CvInvoke.ArcLength(_Vector[i], true) * Accuracy, true);
                if (_Poly.Size <= 4) continue;
                ResultCircle.Angle = GetRingAngle(_Gray, _Circle.Center, _D / 2.0 * PercentageDiameter / 100.0, BlackValue, WhiteValue, PixelNoise, PixelPressure);
                SetResult(ResultCircle, _Circle.Center, _D, CameraRegion);
                break;
            }
            return ResultCircle;
        }

        /// <summary>
        /// Fills centre, size and the sides of the square around the circle (turned by the angle
        /// when there is one), moved from region to full-frame pixels.
        /// </summary>
        internal static void SetResult(PxRect Result, PointF Center, double Diameter, Rectangle Region)
        {
            Result.Cx = Center.X + Region.X;
            Result.Cy = Center.Y + Region.Y;
            Result.Width = Diameter;
            Result.Height = Diameter;
            double _A = Result.Angle == double.MinValue ? 0 : Result.Angle * Math.PI / 180.0;
            double _R = Diameter / 2.0;
            Point[] _Corner = new Point[4];
            for (int j = 0; j < 4; j++)
            {
                // Corners at 45, 135, 225 and 315 degrees from the angle, sqrt(2) radii out.
                double _Ca = _A + Math.PI / 4.0 + j * Math.PI / 2.0;
                _Corner[j] = new Point((int)Math.Round(Result.Cx + Math.Cos(_Ca) * _R * Math.Sqrt(2)), (int)Math.Round(Result.Cy - Math.Sin(_Ca) * _R * Math.Sqrt(2)));
            }
            for (int j = 0; j < 4; j++) Result.Lines[j] = new LineSegment2D(_Corner[j], _Corner[(j + 1) % 4]);
        }

        /// <summary>
        /// Reads 360 samples (one per degree, counter-clockwise on screen from the +X axis) on a
        /// ring; each is the mean of a Pressure x Pressure square. Up to Black is black, from White up
        /// white, between keeps the previous class; runs shorter than Noise samples take their
        /// neighbours' class. Returns the angle of the first black-to-white edge, or double.MinValue.
        /// </summary>
        internal static double GetRingAngle(Image<Gray, byte> Gray, PointF Center, double Radius, int Black, int White, int Noise, int Pressure)
        {
            const int _N = 360;
            int[] _Class = new int[_N];
            byte[,,] _Data = Gray.Data;
            int _Half = Pressure / 2;
            for (int i = 0; i < _N; i++)
            {
                int _X = (int)Math.Round(Center.X + Radius * Math.Cos(i * Math.PI / 180.0));
                int _Y = (int)Math.Round(Center.Y - Radius * Math.Sin(i * Math.PI / 180.0));
                double _Sum = 0;
                int _Cnt = 0;
                for (int y = _Y - _Half; y < _Y - _Half + Pressure; y++)
                    for (int x = _X - _Half; x < _X - _Half + Pressure; x++)
                        if (x >= 0 && y >= 0 && x < Gray.Width && y < Gray.Height) { _Sum += _Data[y, x, 0]; _Cnt++; }
                double _V = _Cnt == 0 ? -1 : _Sum / _Cnt;
                _Class[i] = _Cnt == 0 ? -1 : _V <= Black ? 0 : _V >= White ? 1 : -1;
            }
            int _First = Array.FindIndex(_Class, c => c != -1);
            if (_First < 0) return double.MinValue;
            for (int k = 1; k <= _N; k++)
            {
                int i = (_First + k) % _N;
                if (_Class[i] == -1) _Class[i] = _Class[(i + _N - 1) % _N];
            }
            // Short runs are dropouts: each takes the class before it, until none is left.
            bool _Changed = true;
            while (_Changed && Noise > 1)
            {
                _Changed = false;
                for (int i = 0; i < _N; i++)
                {
                    if (_Class[i] == _Class[(i + _N - 1) % _N]) continue;
                    int _Len = 1;
                    while (_Len < _N && _Class[(i + _Len) % _N] == _Class[i]) _Len++;
                    if (_Len >= Noise || _Len == _N) continue;
                    int _To = 1 - _Class[i];
                    for (int k = 0; k < _Len; k++) _Class[(i + k) % _N] = _To;
                    _Changed = true;
                }
            }
            for (int i = 0; i < _N; i++)
                if (_Class[i] == 1 && _Class[(i + _N - 1) % _N] == 0) return i == 0 ? 359.5 : i - 0.5;
            return double.MinValue;
        }
    }
}
