using System;

namespace PxMarkerDetection
{
    /// <summary>
    /// Parameters for the template match commands. The field order here does not matter, but the
    /// order of the wire fields in SetPar and ReadPar does.
    /// </summary>
    public class FindMatchPar
    {
        public int CameraRegionX;               //Int - not used, set -1
        public int CameraRegionY;               //Int - not used, set -1
        public int CameraRegionWidth;           //Int - not used, set -1
        public int CameraRegionHeight;          //Int - not used, set -1
        /// <summary>
        /// ScoreOk is a percentage times 10, so the default of 300 means a 30 % minimum fit.
        /// </summary>
        public int ScoreOk;                     //Int - min fit percentage x 10 (630 = 63 %)
        public double StepAngle;                //Double - angular increment. 1 or 0,5
        public int ValLaplacianFilter;          //Int - set 0
        public int DetectAngleValue;            //Int - share 360
        public byte MultiObjectsDistanceTolerance;      //Byte - min distance (pixel) between 2 objects detected 
        public byte TypeSearch;                 //Byte - set 1 
        public String ModelImage;               //String - file path

        public FindMatchPar()
        {
            // The path starts as an empty string rather than null, so SetString gets a value even
            // when no model is set.
            ModelImage = "";
            MultiObjectsDistanceTolerance = 10;
            TypeSearch = 1;
            ScoreOk = 300;
            // Only the width defaults to -1. The X, Y and height fields default to 0.
            CameraRegionWidth = -1;
        }
    }
}
