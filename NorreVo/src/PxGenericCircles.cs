/*
 * Finds circles in an image with Emgu CV's Hough gradient transform and reports each one's centre,
 * area and diameter. The constructor fills every tuning value through SetDefault and then adds the
 * instance to the core's TypesAcq list. LoadConfig and GetConfig read and write the same values
 * under a GenericCirclesDetection XML element, and every numeric value goes through a clamping
 * setter. GetGenericCircles uses these values on each call. When the camera region has a positive
 * width, it shifts each found centre by that region's X and Y.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Xml;
using PxVisionUtility;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using System.Windows;

namespace NorreVo
{
    public class PxGenericCirclesDetection : PxCore.CfgI
    {

        private readonly PxCore MyPxCore;


        /// <summary>
        /// Defaults are set before the instance joins TypesAcq, so a later LoadConfig only
        /// overrides the values present in the XML.
        /// </summary>
        public PxGenericCirclesDetection(PxCore _MyPxCore)
        {
            MyPxCore = _MyPxCore;
            SetDefault();
            MyPxCore.TypesAcq.Add(this);
        }

        /// <summary>
        /// Passed to HoughCircles as the smallest radius to accept, clamped to 0..3000.
        /// </summary>
        private int _CirclesMinRadius;
        public int CirclesMinRadius
        {
            get
            {
                return _CirclesMinRadius;
            }
            set
            {
                _CirclesMinRadius = PxGeneral.LimitValue(value, 0, 3000);
            }
        }

        /// <summary>
        /// Passed as the largest radius, clamped to 0..3000; OpenCV treats a maximum of 0, the
        /// default here, as no fixed upper bound.
        /// </summary>
        private int _CirclesMaxRadius;
        public int CirclesMaxRadius
        {
            get
            {
                return _CirclesMaxRadius;
            }
            set
            {
                _CirclesMaxRadius = PxGeneral.LimitValue(value, 0, 3000);
            }
        }

        /// <summary>
        /// Inverse ratio of accumulator resolution to image resolution, clamped to 0.1..5; at 1 the
        /// accumulator matches the image, at 2 it is half as large.
        /// </summary>
        private double _CirclesDp;
        public double CirclesDp
        {
            get
            {
                return _CirclesDp;
            }
            set
            {
                _CirclesDp = PxGeneral.LimitValue(value, 0.1, 5);
            }
        }

        /// <summary>
        /// Smallest allowed distance between two detected centres, clamped to 1..1000; a small
        /// value lets near-duplicate circles through.
        /// </summary>
        private double _CirclesMinDistance;
        public double CirclesMinDistance
        {
            get
            {
                return _CirclesMinDistance;
            }
            set
            {
                _CirclesMinDistance = PxGeneral.LimitValue(value, 1, 1000);
            }
        }

        /// <summary>
        /// For the gradient method this is the higher Canny edge threshold, clamped to 1..500.
        /// </summary>
        private double _CirclesParam1;
        public double CirclesParam1
        {
            get
            {
                return _CirclesParam1;
            }
            set
            {
                _CirclesParam1 = PxGeneral.LimitValue(value, 1, 500);
            }
        }

        /// <summary>
        /// Accumulator vote threshold, clamped to 1..500; lower values accept more candidate
        /// circles, including weaker ones.
        /// </summary>
        private double _CirclesParam2;
        public double CirclesParam2
        {
            get
            {
                return _CirclesParam2;
            }
            set
            {
                _CirclesParam2 = PxGeneral.LimitValue(value, 1, 500);
            }
        }

        public PxBorder Border { get; set; }

        private Rectangle _CameraRegion;
        /// <summary>
        /// Each read recomputes the rectangle from the stored value and the camera's current frame
        /// width and height; each write stores the value after PxGeneral.SetRegion.
        /// </summary>
        public Rectangle CameraRegion
        {
            get
            {
                return PxGeneral.GetRegion(_CameraRegion, (int)MyPxCore.MyPxCamera.CurrentFrameWidth, (int)MyPxCore.MyPxCamera.CurrentFrameHeight);
            }
            set
            {
                _CameraRegion = PxGeneral.SetRegion(value);
            }
        }


        /// <summary>
        /// A region of all -1 is stored as given to SetRegion, and both radii start at 0, which
        /// leaves the radius range open.
        /// </summary>
        public void SetDefault()
        {
            CameraRegion = new Rectangle(-1, -1, -1, -1);
            Border = new PxBorder();
            CirclesDp = 1;
            CirclesMinDistance = 10;
            CirclesMinRadius = 0;
            CirclesMaxRadius = 0;
            CirclesParam1 = 100;
            CirclesParam2 = 100;
        }

        /// <summary>
        /// A missing GenericCirclesDetection node is not an error and leaves current values in
        /// place. A bad region or border returns CfgLoadError before any numeric value is read, but
        /// a region that already loaded stays applied.
        /// </summary>
        public PxCore.PxVisionError LoadConfig(XmlNode _All)
        {

            var Node = _All.SelectSingleNode("GenericCirclesDetection");
            if (Node == null) return PxCore.PxVisionError.VisionNoError;

            if (!PxGeneral.LoadRegion(Node, out Rectangle Rect)) return PxCore.PxVisionError.CfgLoadError;
            CameraRegion = Rect;

            // The out variable named Border hides the property, so the property is assigned
            // through this.Border.
            if (!MyPxCore.LoadBorder(Node, out PxBorder Border)) return PxCore.PxVisionError.CfgLoadError;
            this.Border = Border;

            CirclesDp = PxGeneral.GetElementD(Node, "CirclesDp");
            CirclesMinDistance = PxGeneral.GetElementD(Node, "CirclesMinDistance");
            CirclesParam1 = PxGeneral.GetElementD(Node, "CirclesParam1");
            CirclesParam2 = PxGeneral.GetElementD(Node, "CirclesParam2");
            CirclesMinRadius = PxGeneral.GetElementI(Node, "CirclesMinRadius");
            CirclesMaxRadius = PxGeneral.GetElementI(Node, "CirclesMaxRadius");

            return PxCore.PxVisionError.VisionNoError;
        }

        /// <summary>
        /// Writes the same element names LoadConfig reads, so saving and then loading gives back
        /// the same clamped values.
        /// </summary>
        public XmlElement GetConfig(XmlDocument _Doc)
        {
            var El = _Doc.CreateElement("GenericCirclesDetection");
            El.AppendChild(PxGeneral.GetCfgRegion(_Doc, CameraRegion));
            El.AppendChild(MyPxCore.GetCfgBorder(_Doc, Border));
            PxGeneral.CreateElement(_Doc, El, "CirclesDp", CirclesDp);
            PxGeneral.CreateElement(_Doc, El, "CirclesMinDistance", CirclesMinDistance);
            PxGeneral.CreateElement(_Doc, El, "CirclesParam1", CirclesParam1);
            PxGeneral.CreateElement(_Doc, El, "CirclesParam2", CirclesParam2);
            PxGeneral.CreateElement(_Doc, El, "CirclesMinRadius", CirclesMinRadius);
            PxGeneral.CreateElement(_Doc, El, "CirclesMaxRadius", CirclesMaxRadius);

            return El;
        }

        /// <summary>
        /// Returns an empty array when no circle is found. For example, with region X=100 and Y=50,
        /// a circle at (20,30) with radius 5 is reported at (120,80) with diameter 10 and area
        /// about 78.54, which is pi times 5 squared.
        /// </summary>
        public PxGenericCircles[] GetGenericCircles(Mat Source)
        {

            List<PxGenericCircles> LGenericCircles = new List<PxGenericCircles>();

            CircleF[] Circles = CvInvoke.HoughCircles(Source, HoughType.Gradient, CirclesDp, CirclesMinDistance, CirclesParam1, CirclesParam2, CirclesMinRadius, CirclesMaxRadius);

            for (int i = 0; i < Circles.Length; i++)
            {
                double x;
                double y;
                // A region width of zero or less means the coordinates are already frame
                // coordinates and are used as found.
                if (CameraRegion.Width > 0)
                {
                    x = Circles[i].Center.X + (CameraRegion.X);
                    y = Circles[i].Center.Y + (CameraRegion.Y);
                }
                else
                {
                    x = Circles[i].Center.X;
                    y = Circles[i].Center.Y;
                }

                PxGenericCircles g = new PxGenericCircles()
                {
                    CenterX = x,
                    CenterY = y,
                    Area = Circles[i].Area,
                    Diameter = Circles[i].Radius * 2.0
                };
                LGenericCircles.Add(g);
            }

            return LGenericCircles.ToArray();
        }

    }


    /// <summary>
    /// Result record for one circle; its setters are internal, so only this assembly fills it.
    /// </summary>
    public class PxGenericCircles
    {

        public PxGenericCircles() { }

        public double Area { get; internal set; }
        public double CenterX { get; internal set; }
        public double CenterY { get; internal set; }
        public double Diameter { get; internal set; }


    }

}
