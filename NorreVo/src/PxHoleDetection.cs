/*
 * Locates a round hole of a configured diameter in an image, and saves or loads its settings under
 * a HoleDetection XML node. GetHole finds the outer contours and keeps the first one whose area is
 * within Tolerance percent of a circle of HoleDiameter and whose bounding box width and height are
 * within Tolerance percent of that diameter. It returns that box, shifted by CameraRegion, as a
 * PxRect with centre, size and four edges, or a default PxRect when nothing matches. The
 * constructor applies defaults and registers the instance in MyPxCore.TypesAcq.
 */
using System;
using static NorreVo.PxCore;
using System.Xml;
using PxCameraManager;
using System.Drawing;
using PxVisionUtility;
using Emgu.CV;
using Emgu.CV.Util;

namespace NorreVo
{
    public class PxHoleDetection : CfgI
    {
        private readonly PxCore MyPxCore;
        private int _HoleDiameter;
        private double _Tolerance;
        private Rectangle _CameraRegion;
        public PxHoleDetection(PxCore _MyPxCore)
        {
            MyPxCore = _MyPxCore;
            SetDefault();
            MyPxCore.TypesAcq.Add(this);
        }
        public PxBorder Border { get; set; }
        public Rectangle CameraRegion
        {
            get
            {
                // The stored region is resolved against the camera's current frame size on every
                // read.
                return PxGeneral.GetRegion(_CameraRegion, (int)MyPxCore.MyPxCamera.CurrentFrameWidth, (int)MyPxCore.MyPxCamera.CurrentFrameHeight);
            }
            set { _CameraRegion = PxGeneral.SetRegion(value); }
        }
        /// <summary>
        /// HoleDiameter is clamped to 0..10000, and Tolerance is a percentage clamped to 0..100.
        /// </summary>
        public int HoleDiameter { get { return _HoleDiameter; } set { _HoleDiameter = PxGeneral.LimitValue(value, 0, 10000); } }
        public double Tolerance { get { return _Tolerance; } set { _Tolerance = PxGeneral.LimitValue(value, 0.00, 100.00); } }
        public void SetDefault()
        {
            HoleDiameter = 800;
            Tolerance = 5;
            CameraRegion = new Rectangle(-1, -1, -1, -1);
            Border = new PxBorder();
        }
        public PxVisionError LoadConfig(XmlNode _All)
        {
            XmlNode _Node = _All.SelectSingleNode("HoleDetection");
            Rectangle _Old;
            // Region and border failures return CfgLoadError. Diameter and tolerance pass through
            // the clamping setters.
            if (!PxGeneral.LoadRegion(_Node, out _Old)) return PxVisionError.CfgLoadError;
            CameraRegion = _Old;
            PxBorder _TempBorder;
            if (!MyPxCore.LoadBorder(_Node, out _TempBorder)) return PxVisionError.CfgLoadError;
            Border = _TempBorder;
            HoleDiameter = PxGeneral.GetElementI(_Node, "HoleDiameter");
            Tolerance = PxGeneral.GetElementD(_Node, "Tolerance");
            return PxVisionError.VisionNoError;
        }
        public XmlElement GetConfig(XmlDocument _Doc)
        {
            XmlElement _Node = _Doc.CreateElement("HoleDetection");
            _Node.AppendChild(PxGeneral.GetCfgRegion(_Doc, CameraRegion));
            _Node.AppendChild(MyPxCore.GetCfgBorder(_Doc, Border));
            PxGeneral.CreateElement(_Doc, _Node, "HoleDiameter", HoleDiameter);
            PxGeneral.CreateElement(_Doc, _Node, "Tolerance", Tolerance);
            return _Node;
        }

        public PxRect GetHole(Mat Source)
        {
            PxRect ResultHole = new PxRect();
            using (VectorOfVectorOfPoint _Vector = new VectorOfVectorOfPoint())
            using (Mat _MatTemp = new Mat())
            {
            // External retrieval keeps only the outermost contours, so contours nested inside a
            // hole are not candidates. OpenCV expects a single-channel 8-bit image here.
            CvInvoke.FindContours(Source, _Vector, _MatTemp, Emgu.CV.CvEnum.RetrType.External, Emgu.CV.CvEnum.ChainApproxMethod.ChainApproxSimple);
            // When no contours are found, a default PxRect is returned.
            if (_Vector.Size == 0) return ResultHole;
            // HoleDiameter / 2 is integer division. With 800 and 5 percent, the radius is 400, the
            // area about 502655, the area tolerance about 25133 and the distance tolerance 40. A
            // contour then needs an area between about 477522 and 527788 and box sides between 760
            // and 840, with all bounds exclusive.
            double _R = HoleDiameter / 2;
            double _AreaHole = _R * _R * Math.PI;
            double _AreaTolerance = _AreaHole * Tolerance / 100.00;
            double _DistancesTolerance = HoleDiameter * Tolerance / 100.00;
            for (int i = 0; i < _Vector.Size; i++)
            {
                double _Size = CvInvoke.ContourArea(_Vector[i]);
                if (_Size > _AreaHole - _AreaTolerance &&
                    _Size < _AreaHole + _AreaTolerance)
                {
                    Rectangle _Rectan = CvInvoke.BoundingRectangle(_Vector[i]);
                    if (_Rectan.Width > HoleDiameter - _DistancesTolerance && _Rectan.Width < HoleDiameter + _DistancesTolerance)
                        if (_Rectan.Height > HoleDiameter - _DistancesTolerance&&
                            _Rectan.Height < HoleDiameter + _DistancesTolerance)
                        {
                            // Coordinates are offset by the resolved CameraRegion X and Y before
                            // the result is built.
                            _Rectan.X = _Rectan.X + CameraRegion.X;
                            _Rectan.Y = _Rectan.Y + CameraRegion.Y;
                            // The centre uses integer halves, so X 10 with width 801 gives Cx 410.
                            ResultHole.Cx = _Rectan.X + _Rectan.Width / 2;
                            ResultHole.Cy = _Rectan.Y + _Rectan.Height / 2;
                            ResultHole.Angle = double.MinValue;
                            ResultHole.Width = _Rectan.Width;
                            ResultHole.Height = _Rectan.Height;
                            ResultHole.Lines[0].P1 = new Point(_Rectan.X, _Rectan.Y);
                            ResultHole.Lines[0].P2 = new Point(_Rectan.X + _Rectan.Width, _Rectan.Y);
                            ResultHole.Lines[1].P1 = new Point(_Rectan.X +_Rectan.Width, _Rectan.Y);
                            ResultHole.Lines[1].P2 = new Point(_Rectan.X +_Rectan.Width, _Rectan.Y +_Rectan.Height);

                            ResultHole.Lines[2].P1 = new Point(_Rectan.X +_Rectan.Width, _Rectan.Y +_Rectan.Height);
                            ResultHole.Lines[2].P2 = new Point(_Rectan.X, _Rectan.Y + _Rectan.Height);

                            ResultHole.Lines[3].P1 = new Point(_Rectan.X, _Rectan.Y + _Rectan.Height);
                            ResultHole.Lines[3].P2 = new Point(_Rectan.X, _Rectan.Y);

                            // The first contour that passes all checks wins, in the order
                            // FindContours returned them.
                            break;
                        }
                }
            }
            }
            return ResultHole;
        }
    }
}
