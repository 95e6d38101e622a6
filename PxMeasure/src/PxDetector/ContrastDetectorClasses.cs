namespace PxDetector
{
    /// <summary>
    /// One contrast detector entry, as exchanged by SetPar and ReadPar.
    /// </summary>
    public class ContrastDetectorPar
    {
        public int[] ParRegion;
        public byte TypeRegion;
        public byte ThMin;
        public byte ThMax;
        public byte RGBchannel;

        /// <summary>
        /// Defaults: the whole-image region, thresholds 50 to 90, channel 0, and a zeroed region.
        /// </summary>
        public ContrastDetectorPar()
            //Regiao Completa da Imagem, threshold de 50% a 90%
        {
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

    public class ContrastDetectorDataGet
    {
        public bool AcqOk;
        public ContrastDetectorDataGet()
        {
        }
    }
}
