namespace PxMarkerDetection
{
    /// <summary>
    /// Hole detection parameters. The constructor sets the defaults the camera is given when the
    /// caller changes nothing.
    /// </summary>
    public class HolePar
    {
        public int CameraRegionX;               
        public int CameraRegionY;              
        public int CameraRegionWidth;          
        public int CameraRegionHeight;
        public int BorderLeft;					//-1 for disable.
        public int BorderRight;
        public int BorderTop;
        public int BorderBottom;
        public int HoleDiameter;				//The diameter of the ring in pixel.
        public byte BorderColorRed;				//Color for draw the ring in pixel. 0 = black
        public byte BorderColorGreen;
        public byte BorderColorBlue;
        public byte Tolerance;					//0 - 128

        /// <summary>
        /// The defaults are a white ring color, a tolerance of 20, and the border and region width
        /// disabled with -1.
        /// </summary>
        public HolePar()
        {
            Tolerance = 20;
            BorderColorRed = 255;
            BorderColorGreen = 255;
            BorderColorBlue = 255;
            CameraRegionWidth = -1;
            BorderLeft = -1;
        }
    }
}
