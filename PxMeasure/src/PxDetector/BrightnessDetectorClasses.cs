namespace PxDetector
{
    /// <summary>
    /// One brightness detector entry, as sent by SetPar and returned by ReadPar.
    /// </summary>
    public class BrightnessDetectorPar
    {
        public int[] ParRegion;
        public byte TypeRegion;
        public byte ThMin;
        public byte ThMax;
        public byte RGBchannel;

        /// <summary>
        /// Defaults: the whole-image region, thresholds 50 to 90, channel 0, and an all-zero
        /// four-int region.
        /// </summary>
        public BrightnessDetectorPar()
            //Regiao Completa da Imagem, threshold de 50% a 90%
        {
            ThMin = 50;
            ThMax = 90;
            RGBchannel = 0;
            TypeRegion = 0;
            // SetPar rejects any array that is not length 4, so this size must stay at 4.
            ParRegion = new int[4];
        }
    } //Seleccao dos Par Region:
      //	TypeRegion
      //	0 -Image Region (tem q ignorar ParRegion)
      //	!=0 Rectangle:
      //	I,J posição da imagem com 4 valores c/ x,y

    public class BrightnessDetectorDataGet
    {
        public bool AcqOk;
        public BrightnessDetectorDataGet()
        {
        }
    }
}
