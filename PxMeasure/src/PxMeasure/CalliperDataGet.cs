/*
 * One caliper object's result, filled by Calliper._Get in reply order.
 */
namespace PxMeasure
{
    public class CalliperDataGet
    {
        public bool AcqOk;
        public int Measure;
        public int BaseXintersectionPoint;
        public int BaseYintersectionPoint;
        public int OpeningXintersectionPoint;
        public int OpeningYintersectionPoint;
    }
}
