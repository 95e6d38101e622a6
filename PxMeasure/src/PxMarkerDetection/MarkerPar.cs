using PxEthClientLib;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace PxMarkerDetection
{
    /// <summary>
    /// Type1 marker recognition parameters
    /// </summary>
    public class MarkerPar
    {
        /// <summary>
        /// X center of the camera region
        /// </summary>
        public int CameraRegionX;

        /// <summary>
        /// Y center of the camera region
        /// </summary>
        public int CameraRegionY;

        /// <summary>
        /// Width of the search region in the camera image
        /// </summary>
        public int CameraRegionWidth;

        /// <summary>
        /// Height of the search region in the camera image
        /// </summary>
        public int CameraRegionHeight;

        /// <summary>
        /// Offset from the left edge of the camera region square, will be ignored (to avoid light edges, if they exist, should not be captured
        /// </summary>
        public int BorderLeft;

        /// <summary>
        /// /Offset from the right edge of the camera region square, will be ignored (to avoid light edges, if they exist, should not be captured
        /// </summary>
        public int BorderRight;

        /// <summary>
        /// Offset from the top edge of the camera region square, will be ignored (to avoid light edges, if they exist, should not be captured
        /// </summary>
        public int BorderTop;

        /// <summary>
        /// Offset from the bottom edge of the camera region square, will be ignored (to avoid light edges, if they exist, should not be captured
        /// </summary>
        public int BorderBottom;

        /// <summary>
        /// Diameter of the type I in millimeters
        /// </summary>
        public int Diameter;

        /// <summary>
        /// Red, Green, Blue color of the type I marker
        /// </summary>
        public byte BorderColorRed;
        public byte BorderColorGreen;
        public byte BorderColorBlue;

        /// <summary>
        /// Accurracy of recognition
        /// </summary>
        public double Accuracy;

        /// <summary>
        /// Tolerance of the color matching in the range camera region, used to avoid brightness differences
        /// </summary>
        public byte Tolerance;

        /// <summary>
        /// Percentage of the diameter, where the really measuring takes place
        /// </summary>
        public byte PercentageDiameter;

        /// <summary>
        /// Higher noise value makes the recognition more robust against regular pixel noise dropouts
        /// </summary>
        public byte PixelNoise;

        /// <summary>
        /// Higher pressure value makes the recognition more robust against pixel noise dropouts overlapping with a manufacturing error in the border color
        /// </summary>
        public byte PixelPressure;

        /// <summary>
        /// Black level for border recognition (0 ... 255)
        /// </summary>
        public byte BlackValue;

        /// <summary>
        /// White level for border recognition (0 ... 255)
        /// </summary>
        public byte WhiteValue;

        /// <summary>
        /// Defaults are sent as-is unless overwritten: width and BorderLeft -1, black and white
        /// levels 10 and 200, and 90 percent of the diameter.
        /// </summary>
        public MarkerPar()
        {
            Tolerance = 20;
            BorderColorRed = 255;
            BorderColorGreen = 255;
            BorderColorBlue = 255;
            CameraRegionWidth = -1;
            BorderLeft = -1;
            PixelPressure = 1;
            PixelNoise = 1;
            BlackValue = 10;
            WhiteValue = 200;
            PercentageDiameter = 90;
        }
    }
}
