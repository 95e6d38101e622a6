namespace PxDetector
{
    /// <summary>
    /// One gray-level detector entry. The gray value band sits in the record between TypeRegion and
    /// the thresholds.
    /// </summary>
    public class GrayDetectorPar
    {
        public int[] ParRegion;
        public byte TypeRegion;
        public byte GrayMinValue;
        public byte GrayMaxValue;
        public byte ThMin;
        public byte ThMax;
        public byte RGBchannel;

        /// <summary>
        /// Defaults: the whole image, gray band 50 to 180, thresholds 50 to 90, and channel 0.
        /// </summary>
        public GrayDetectorPar()
            //Regiao Completa da Imagem, threshold de 50% a 90%
        {
            GrayMinValue = 50;
            GrayMaxValue = 180;
            ThMin = 50;
            ThMax = 90;
            RGBchannel = 0;
            TypeRegion = 0;
            // SetPar accepts only length 4, so this size must not change.
            ParRegion = new int[4];
        }
    } //Seleccao dos Par Region:
      //	TypeRegion
      //	0 -Image Region (tem q ignorar ParRegion)
      //	!=0 Rectangle:
      //	I,J posição da imagem com 4 valores c/ x,y

    public class GrayDetectorDataGet
    {
        public bool AcqOk;
        public GrayDetectorDataGet()
        {
        }
    }
}
