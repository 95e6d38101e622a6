/*
 * Cross-section settings for one object, exchanged by CrossSection in field order. The constructor
 * presets PixelNoise, Dark and GrayValue; the other fields start at zero.
 */
namespace PxMeasure
{
    public class CrossSectionPar
    {
        public int StartX;
        public int StartY;
        public int EndX;
        public int EndY;
        public byte Inside;
        public byte PixelNoise;
        public byte PixelPressureHigh;
        public byte PixelPressureLow;
        public byte Dark;
        public byte GrayValue;

        public CrossSectionPar()
        {
            PixelNoise = 1;
            Inside = 0;
            Dark = 1;
            GrayValue = 10;
        }
    }
}
