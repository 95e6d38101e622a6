/*
 * Holds the settings and counters for one set of objects to detect: an area shape type, a region,
 * a border, the expected circle diameter, the expected rectangle width and height, their
 * tolerances, and area bounds. Every numeric setter clamps its value through PxGeneral.LimitValue.
 * The acquisition counters can be written only inside this assembly.
 */
using System.Drawing;
using PxVisionUtility;

namespace NorreVo
{
    public class PxObiectsSet
    {


        /// <summary>
        /// Free is 0 and the others follow as 1 and 2, so a new object starts as Free.
        /// </summary>
        public enum TypeArea
        {
            Free = 0,
            Rectangle,
            Circle

        }

        /// <summary>
        /// The counters are set to zero directly. The area bounds are never assigned here, so they
        /// stay 0, although their setters would raise any value below 10.
        /// </summary>
        public PxObiectsSet()
        {
            TotalAcqOk = TotalAcqErr = 0;
            Region = new Rectangle(0, 0, -1, 0);
            Border = new PxBorder();
        }



        /// <summary>
        /// Successful acquisition count; the setter is internal, so only this assembly changes it.
        /// </summary>
        public int TotalAcqOk { get; internal set; }

        /// <summary>
        /// Failed acquisition count, also changed only inside this assembly.
        /// </summary>
        public int TotalAcqErr { get; internal set; }

        public Rectangle Region { get; set; }

        public PxBorder Border { get; set; }

        /// <summary>
        /// Expected circle diameter, clamped to 0..30000.
        /// </summary>
        private int _CircleDiameterDetected;
        public int CircleDiameterDetected
        {
            get
            {
                return _CircleDiameterDetected;
            }

            set
            {
                value = PxGeneral.LimitValue(value, 0, 30000);
                _CircleDiameterDetected = value;
            }

        }

        /// <summary>
        /// Circle diameter tolerance, clamped to 0..100.
        /// </summary>
        private int _DiameterTolerance;
        public int DiameterTolerance
        {
            get
            {
                return _DiameterTolerance;
            }

            set
            {
                value = PxGeneral.LimitValue(value, 0, 100);
                _DiameterTolerance = value;
            }
        }

        /// <summary>
        /// General rectangle tolerance, clamped to 0..100, like the separate width and height
        /// tolerances below.
        /// </summary>
        private int _RectTolerance;
        public int RectTolerance
        {
            get
            {
                return _RectTolerance;
            }

            set
            {
                value = PxGeneral.LimitValue(value, 0, 100);
                _RectTolerance = value;
            }
        }

        private int _RectWidthTolerance;
        public int RectWidthTolerance
        {
            get
            {
                return _RectWidthTolerance;
            }

            set
            {
                value = PxGeneral.LimitValue(value, 0, 100);
                _RectWidthTolerance = value;
            }
        }

        private int _RectHeightTolerance;
        public int RectHeightTolerance
        {
            get
            {
                return _RectHeightTolerance;
            }

            set
            {
                value = PxGeneral.LimitValue(value, 0, 100);
                _RectHeightTolerance = value;
            }
        }

        /// <summary>
        /// Expected rectangle height, clamped to 0..30000.
        /// </summary>
        private int _RectHeightDetected;
        public int RectHeightDetected
        {
            get
            {
                return _RectHeightDetected;
            }

            set
            {
                value = PxGeneral.LimitValue(value, 0, 30000);
                _RectHeightDetected = value;
            }
        }

        /// <summary>
        /// Expected rectangle width, clamped to 0..30000.
        /// </summary>
        private int _RectWidthDetected;
        public int RectWidthDetected
        {
            get
            {
                return _RectWidthDetected;
            }

            set
            {
                value = PxGeneral.LimitValue(value, 0, 30000);
                _RectWidthDetected = value;
            }
        }

        /// <summary>
        /// Upper area bound, clamped to 10..100000000; nothing here keeps it at or above
        /// MinAreaDetected.
        /// </summary>
        private int _MaxAreaDetected;
       
        public int MaxAreaDetected
        {
            get
            {
                return _MaxAreaDetected;
            }

            set
            {
                value = PxGeneral.LimitValue(value, 10, 100000000);
                _MaxAreaDetected = value;
            }
        }

        /// <summary>
        /// Lower area bound, with the same 10..100000000 clamp.
        /// </summary>
        private int _MinAreaDetected;
        
        public int MinAreaDetected
        {
            get
            {
                return _MinAreaDetected;
            }

            set
            {
                value = PxGeneral.LimitValue(value, 10, 100000000);
                _MinAreaDetected = value;
            }
        }

        public TypeArea AreaType { get; set; }

    }

}
