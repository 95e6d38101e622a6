/*
 * Defines a point with double coordinates and rounded integer views, and a contour that pairs a
 * list of such points with selection, deletion, index, hierarchy and area fields.
 */
namespace NorreVo
{
    public class PxPoint
    {
        public double X, Y;

        public PxPoint(double _X, double _Y)
        {

            X = _X;
            Y = _Y;
        }

        /// <summary>
        /// Convert.ToInt32 rounds half to even, so 2.5 gives 2 and 3.5 gives 4; values outside the
        /// int range throw OverflowException.
        /// </summary>
        public int Xint
        {
            get
            {
                return System.Convert.ToInt32(X);
            }
        }
        public int Yint
        {
            get
            {
                return System.Convert.ToInt32(Y);
            }
        }
    }

    /// <summary>
    /// Index and Hierachy start at -1, and Area at 0, until a caller assigns them; the point list
    /// starts empty.
    /// </summary>
    public class PxPointsContours
    {
        public System.Collections.Generic.List<PxPoint> Points;
        public bool IsSelected = false;
        public bool IsDeleted = false;
        public int Index = -1;
        public int Hierachy = -1;
        public int Area = 0;

        public PxPointsContours()
        {
            Points = new System.Collections.Generic.List<PxPoint>();
        }

    }


}
