/*
 * Wraps one public, growable list of integer points, which the constructor creates empty.
 */
using System.Collections.Generic;

namespace NorreVo
{
    public class BestCt
    {
        public List<System.Drawing.Point> _PointList;

        public BestCt()
        {
            _PointList = new List<System.Drawing.Point>();

        }

    }

}
