/*
 * One cross-section object's result, filled by CrossSection._Get in reply order.
 */
namespace PxMeasure
{
    public class CrossSectionDataGet
    {
        public bool AcqOk;
        public int Measure;
        public int BaseXintersectionPoint;
        public int BaseYintersectionPoint;
        public int OpeningXintersectionPoint;
        public int OpeningYintersectionPoint;
    }
}
