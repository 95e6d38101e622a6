using System;
using System.Collections.Generic;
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
    /// Finds a square (or rectangular) marker of SquareWidth x SquareHeight pixels within Tolerance
    /// percent: a contour whose polygon, simplified with Accuracy times its length, has four convex
    /// corners. Gives the centre, size, angle and the four sides.
    /// </summary>
    public class PxSquareDetection : CfgI
    {
        private readonly PxCore MyPxCore;
        private int _SquareWidth;
        private int _SquareHeight;
        private int _BoundingBox;
        private double _Accuracy;
        private double _Tolerance;
        private Rectangle _CameraRegion;
        public PxSquareDetection(PxCore _MyPxCore)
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
        public int SquareWidth { get { return _SquareWidth; } set { _SquareWidth = PxGeneral.LimitValue(value, 0, 10000); } }
        public int SquareHeight { get { return _SquareHeight; } set { _SquareHeight = PxGeneral.LimitValue(value, 0, 10000); } }
        /// <summary>
        /// Not 0: the result is the upright bounding box of the square, with no angle.
        /// </summary>
        public int BoundingBox { get { return _BoundingBox; } set { _BoundingBox = PxGeneral.LimitValue(value, 0, 255); } }
        /// <summary>
        /// Polygon approximation step as a fraction of the contour length (0.000001 .. 0.1).
        /// </summary>
        public double Accuracy { get { return _Accuracy; } set { _Accuracy = PxGeneral.LimitValue(value, 0.000001, 0.1); } }
        /// <summary>
        /// Percent allowed on each side.
        /// </summary>
        public double Tolerance { get { return _Tolerance; } set { _Tolerance = PxGeneral.LimitValue(value, 0.00, 100.00); } }
        public void SetDefault()
        {
            SquareWidth = 100;
            SquareHeight = 100;
            Accuracy = 0.02;
            Tolerance = 20;
            BoundingBox = 0;
            CameraRegion = new Rectangle(-1, -1, -1, -1);
            Border = new PxBorder();
        }
        public PxVisionError LoadConfig(XmlNode _All)
        {
            XmlNode _Node = _All.SelectSingleNode("SquareDetection");
            Rectangle _Old;
            if (!PxGeneral.LoadRegion(_Node, out _Old)) return PxVisionError.CfgLoadError;
            CameraRegion = _Old;
            PxBorder _TempBorder;
            if (!MyPxCore.LoadBorder(_Node, out _TempBorder)) return PxVisionError.CfgLoadError;
            Border = _TempBorder;
            SquareWidth = PxGeneral.GetElementI(_Node, "SquareWidth");
            SquareHeight = PxGeneral.GetElementI(_Node, "SquareHeight");
            BoundingBox = PxGeneral.GetElementI(_Node, "BoundingBox");
            Accuracy = PxGeneral.GetElementD(_Node, "Accuracy");
            Tolerance = PxGeneral.GetElementD(_Node, "Tolerance");
            return PxVisionError.VisionNoError;
        }
        public XmlElement GetConfig(XmlDocument _Doc)
        {
            XmlElement _Node = _Doc.CreateElement("SquareDetection");
            _Node.AppendChild(PxGeneral.GetCfgRegion(_Doc, CameraRegion));
            _Node.AppendChild(MyPxCore.GetCfgBorder(_Doc, Border));
            PxGeneral.CreateElement(_Doc, _Node, "SquareWidth", SquareWidth);
            PxGeneral.CreateElement(_Doc, _Node, "SquareHeight", SquareHeight);
            PxGeneral.CreateElement(_Doc, _Node, "BoundingBox", BoundingBox);
            PxGeneral.CreateElement(_Doc, _Node, "Accuracy", Accuracy);
            PxGeneral.CreateElement(_Doc, _Node, "Tolerance", Tolerance);
            return _Node;
        }

        /// <summary>
        /// Source is the region image (region origin at 0,0); the result is in full-frame pixels.
        /// Angle is in degrees, counter-clockwise on screen, -45..45, from the side nearest the
        /// horizontal (that side is the Width). An empty PxRect (Width 0) means no square was found.
        /// </summary>
        public PxRect GetSquares(Mat Source)
        {
            PxRect ResultSquare = new PxRect();
            Mat _Gray = Source.ToImage<Gray, byte>().Mat;
            Mat _Bin = new Mat();
            List<VectorOfPoint> _Vector = new List<VectorOfPoint>();
            // Otsu separates the square from its background. Both polarities are searched, so a dark
            // square on light ground and a light one on dark ground are found alike; only outer
            // outlines, traced on the square's own pixels, are kept (holes run the other way round).
            for (int _Pass = 0; _Pass < 2; _Pass++)
            {
                CvInvoke.Threshold(_Gray, _Bin, 0, 255, (_Pass == 0 ? ThresholdType.BinaryInv : ThresholdType.Binary) | ThresholdType.Otsu);
                VectorOfVectorOfPoint _Found = new VectorOfVectorOfPoint();
                CvInvoke.FindContours(_Bin, _Found, new Mat(), RetrType.List, ChainApproxMethod.ChainApproxSimple);
                for (int i = 0; i < _Found.Size; i++)
                    if (CvInvoke.ContourArea(_Found[i], true) < 0) _Vector.Add(_Found[i]);
            }
            double _TolW = SquareWidth * Tolerance / 100.0;
            double _TolH = SquareHeight * Tolerance / 100.0;
            for (int i = 0; i < _Vector.Count; i++)
            {
                VectorOfPoint _Poly = new VectorOfPoint();
                CvInvoke.ApproxPolyDP(_Vector[i], _Poly, CvInvoke.ArcLength(_Vector[i], true) * Accuracy, true);
                if (_Poly.Size != 4 || !CvInvoke.IsContourConvex(_Poly)) continue;
                PointF[] _Corner;
                double _W, _H, _Angle;
                if (BoundingBox != 0)
                {
                    Rectangle _R = CvInvoke.BoundingRectangle(_Vector[i]);
                    _Corner = new PointF[] { new PointF(_R.X, _R.Y), new PointF(_R.Right, _R.Y), new PointF(_R.Right, _R.Bottom), new PointF(_R.X, _R.Bottom) };
                    _W = _R.Width;
                    _H = _R.Height;
                    _Angle = double.MinValue;
                }
                else
                {
                    _Corner = CvInvoke.MinAreaRect(_Vector[i]).GetVertices();
                    _SideNearestHorizontal(_Corner, out _W, out _H, out _Angle);
                }
                if (_W <= SquareWidth - _TolW || _W >= SquareWidth + _TolW) continue;
                if (_H <= SquareHeight - _TolH || _H >= SquareHeight + _TolH) continue;
                // The region origin turns region pixels into full-frame pixels.
                float _Ox = CameraRegion.X, _Oy = CameraRegion.Y;
                double _Cx = 0, _Cy = 0;
                for (int j = 0; j < 4; j++)
                {
                    _Cx += _Corner[j].X / 4.0;
                    _Cy += _Corner[j].Y / 4.0;
                    PointF _P2 = _Corner[(j + 1) % 4];
                    ResultSquare.Lines[j] = new LineSegment2D(new Point((int)Math.Round(_Corner[j].X + _Ox), (int)Math.Round(_Corner[j].Y + _Oy)),
                        new Point((int)Math.Round(_P2.X + _Ox), (int)Math.Round(_P2.Y + _Oy)));
                }
                ResultSquare.Cx = _Cx + _Ox;
                ResultSquare.Cy = _Cy + _Oy;
                ResultSquare.Width = _W;
                ResultSquare.Height = _H;
                ResultSquare.Angle = _Angle;
                // Only the first match in contour order is returned.
                break;
            }
            return ResultSquare;
        }

        /// <summary>
        /// From the 4 corners of a rotated box: the side nearest the horizontal is the width, its
        /// direction (counter-clockwise on screen, -45..45 degrees) the angle.
        /// </summary>
        private static void _SideNearestHorizontal(PointF[] _Corner, out double _W, out double _H, out double _Angle)
        {
            double _Dx0 = _Corner[1].X - _Corner[0].X, _Dy0 = _Corner[1].Y - _Corner[0].Y;
            double _Dx1 = _Corner[2].X - _Corner[1].X, _Dy1 = _Corner[2].Y - _Corner[1].Y;
            double _L0 = Math.Sqrt(_Dx0 * _Dx0 + _Dy0 * _Dy0), _L1 = Math.Sqrt(_Dx1 * _Dx1 + _Dy1 * _Dy1);
            if (Math.Abs(_Dx0) >= Math.Abs(_Dx1))
            {
                _W = _L0; _H = _L1;
                _Angle = -Math.Atan2(_Dy0, _Dx0) * 180.0 / Math.PI;
            }
            else
            {
                _W = _L1; _H = _L0;
                _Angle = -Math.Atan2(_Dy1, _Dx1) * 180.0 / Math.PI;
            }
            // A side has no direction: fold into -90..90, then the nearest-horizontal side lies in -45..45.
            if (_Angle > 90.0) _Angle -= 180.0;
            if (_Angle <= -90.0) _Angle += 180.0;
            _Angle = Math.Round(_Angle, 3);
        }
    }
}
