/*
 * Gives callers the core's generic probe object through ProbeCs, read from the director's core on
 * every access.
 */
namespace PxProbe
{
    public class PxGenericProbe
    {
        PxVisionDirector.PxDirector MyVisionDirector;

        public PxGenericProbe(PxVisionDirector.PxDirector _MyVisionDirector)
        {
            MyVisionDirector = _MyVisionDirector;
        }

        public NorreVo.PxProbe ProbeCs
        {
            get { return MyVisionDirector.MyPxCore.MyPxProbe; }
        }

    }
}
