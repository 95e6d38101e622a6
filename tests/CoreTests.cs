/*
 * Builds a PxCore linked both ways to a PxCamera and checks three things on it: that settings
 * survive a round trip through XML, that a value or region that will not parse makes LoadConfig
 * return CfgLoadError, and that hole detection finds a drawn disc. SaveCfg puts the elements from
 * GetCfg under one root element, and LoadConfig reads that root back. Each test builds its cores
 * with NewCore, so no settings carry over from one test to the next.
 */
using System.Drawing;
using System.Xml;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using NorreVo;
using PxCameraManager;
using Xunit;

namespace PxVision.Tests
{
    /// <summary>The vision core as the program joins it: a PxCore and a PxCamera linked both ways.</summary>
    public class CoreTests
    {
        /// <summary>
        /// Both links are set before the core is returned, and CoreMarkerTests builds its cores
        /// through this method as well.
        /// </summary>
        internal static PxCore NewCore()
        {
            var core = new PxCore();
            var camera = new PxCamera();
            core.MyPxCamera = camera;
            camera.MyPxCore = core;
            return core;
        }

        /// <summary>
        /// The root is appended to doc itself, so every call needs a new XmlDocument, which is what
        /// each test passes in.
        /// </summary>
        internal static XmlElement SaveCfg(PxCore core, XmlDocument doc)
        {
            XmlElement root = doc.CreateElement("PxVision");
            doc.AppendChild(root);
            // Each element from GetCfg becomes a direct child of the root, which is why the error
            // test can select paths such as "HoleDetection/HoleDiameter" relative to root.
            foreach (XmlElement e in core.GetCfg(doc))
                root.AppendChild(e);
            return root;
        }

        [Fact]
        public void ConfigurationRoundTripsThroughXml()
        {
            // The values set here cover integer, fractional double and Rectangle settings across
            // four modules.
            PxCore core = NewCore();
            core.MyPxHoleDetection.HoleDiameter = 123;
            core.MyPxHoleDetection.Tolerance = 7.5;
            core.MyPxHoleDetection.CameraRegion = new Rectangle(10, 20, 300, 200);
            core.MyPxSquareDetection.SquareWidth = 77;
            core.MyPxSquareDetection.Accuracy = 0.0015;
            core.MyPxMarkerCircleDetection.WhiteValue = 180;
            core.MyPxMarkerCircleDetection.CameraRegion = new Rectangle(5, 6, 70, 80);
            core.MyPxMarkerType1Detection.PixelNoise = 7;
            XmlElement root = SaveCfg(core, new XmlDocument());

            // A second, fresh core, so every value checked below can only have come from the XML.
            PxCore loaded = NewCore();
            Assert.Equal(PxCore.PxVisionError.VisionNoError, loaded.LoadConfig(root));
            Assert.Equal(123, loaded.MyPxHoleDetection.HoleDiameter);
            Assert.Equal(7.5, loaded.MyPxHoleDetection.Tolerance);
            Assert.Equal(new Rectangle(10, 20, 300, 200), loaded.MyPxHoleDetection.CameraRegion);
            Assert.Equal(77, loaded.MyPxSquareDetection.SquareWidth);
            Assert.Equal(0.0015, loaded.MyPxSquareDetection.Accuracy);
            Assert.Equal(180, loaded.MyPxMarkerCircleDetection.WhiteValue);
            Assert.Equal(new Rectangle(5, 6, 70, 80), loaded.MyPxMarkerCircleDetection.CameraRegion);
            Assert.Equal(7, loaded.MyPxMarkerType1Detection.PixelNoise);
        }

        [Fact]
        public void UnparsableValueOrRegionGivesCfgLoadError()
        {
            XmlElement root = SaveCfg(NewCore(), new XmlDocument());
            XmlNode diameter = root.SelectSingleNode("HoleDetection/HoleDiameter");
            // Every attribute of the element is overwritten, so the test does not depend on which
            // attribute holds the number.
            foreach (XmlAttribute a in diameter.Attributes) a.Value = "not a number";
            Assert.Equal(PxCore.PxVisionError.CfgLoadError, NewCore().LoadConfig(root));
            // A region that does not parse fails its module's load.
            root = SaveCfg(NewCore(), new XmlDocument());
            root.SelectSingleNode("SquareDetection/CameraRegion").Attributes["Value"].Value = "1,2,x,4";
            Assert.Equal(PxCore.PxVisionError.CfgLoadError, NewCore().LoadConfig(root));
        }

        [Fact]
        public void HoleDetectionFindsDrawnHole()
        {
            PxCore core = NewCore();
            core.MyPxHoleDetection.HoleDiameter = 100;
            core.MyPxHoleDetection.Tolerance = 10;
            var image = new Image<Gray, byte>(400, 300);
            // A filled disc of radius 50 gives a diameter of 100, which matches HoleDiameter
            // within the tolerance of 10.
            image.Draw(new CircleF(new PointF(250, 120), 50), new Gray(255), -1);

            PxRect hole = core.MyPxHoleDetection.GetHole(image.Mat);

            Assert.InRange(hole.Cx, 249, 251);
            Assert.InRange(hole.Cy, 119, 121);
            Assert.InRange(hole.Width, 99, 102);
        }
    }
}
