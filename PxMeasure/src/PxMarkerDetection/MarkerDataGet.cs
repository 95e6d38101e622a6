namespace PxMarkerDetection
{
    /// <summary>
    /// This class contain the output information of marker.
    /// </summary>
    public class MarkerDataGet
    {
        /// <summary>
        /// This is set from any nonzero status byte in the reply.
        /// </summary>
        public bool AcqOk; 
        public double ScaleFactor;						//scale factor
        public int CenterXrefCameraCenter;				//Distanza dal centro della marker valore X rispetto al centro della camera.
        public int CenterYrefCameraCenter;              //Distanza dal centro dalla marker valore Y rispetto al centro della camera.
        public int CenterXrefCameraOrigin;				//Valore X im pixel del punto centrale della marker gia' sommato alla posizione del centro della camera.
        public int CenterYrefCameraOrigin;				//Valore Y im pixel del punto centrale della marker gia' sommato alla posizione del centro della camera.
        public double Angle;							//Angolo di rotazione (gradi)
        /// <summary>
        /// These are left at 0 when the command fails before parsing.
        /// </summary>
        public int Width, Height;						//Based on scalefactor.
        /// <summary>
        /// This is always created with four points, but the code shown never fills them.
        /// </summary>
        public System.Windows.Point[] BoundingPoints;	//Bounding points of the marker based on scalefactor.
    }
}
