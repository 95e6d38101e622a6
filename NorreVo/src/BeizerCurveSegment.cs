/*
 * Holds a start point, an end point and two control points as integer System.Drawing points, with
 * no behaviour of its own.
 */
using System.Drawing;

namespace NorreVo 
{
    internal class BeizerCurveSegment
    {
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
        public Point FirstControlPoint { get; set; }
        public Point SecondControlPoint { get; set; }

    }

}
