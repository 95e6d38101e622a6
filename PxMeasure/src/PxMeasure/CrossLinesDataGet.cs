/*
 * One cross-lines result, filled by CrossLines._Get in reply order.
 */
namespace PxMeasure
{
    public class CrossLinesDataGet
    {
        public bool AcqOk;
        public int CrossPointX;
        public int CrossPointY;
        public double AngleDrgLine1;
        public double AngleDrgLine2;
    }
}
