using System;
using System.Drawing;
using Emgu.CV.Util;

using PxCore = NorreVo.PxCore;
using PxVisionUtility;
using Emgu.CV;

namespace NorreVo
{
    /// <summary>
    /// Definition of a Cross Section 
    /// </summary>
    public class PxCrossSectionSet:PxSet,PxCore.PxSetI
    {
        /// <summary>
        /// This is set only through GetOk, whose setter also clears the results.
        /// </summary>
        private bool _GetOk;
        /// <summary>
        /// Pixel counted on internal line
        /// </summary>
        public int PixelPressureHigh{get; set;}
        /// <summary>
        /// Pixel counted on external line
        /// </summary>
        public int PixelPressureLow{get; set;}
        /// <summary>
        /// See help file
        /// </summary>
        public bool Inside{get; set;}
        /// <summary>
        /// Maximum measure
        /// </summary>
        public double MeasureMax;
        /// <summary>
        /// Minimum measure
        /// </summary>
        public double MeasureMin;
        /// <summary>
        /// The value double.MinValue here means no valid measure. It is set whenever GetOk is set
        /// to false.
        /// </summary>
        private double _Measure;

        /// <summary>
        /// The last measure
        /// </summary>
        public double Measure 
        {
            get { return _Measure;}
            // Every assignment updates the running extremes. Writing the field directly (_Measure)
            // bypasses this.
            internal set
            {
                _Measure = value;
                // The two checks are independent, so the first measure after ResetData sets both
                // Max and Min.
                if (value  > MeasureMax) MeasureMax = value;
                if (value < MeasureMin) MeasureMin = value;
            }
        }
        /// <summary>
        /// Flag of acquisition
        /// </summary>
        public bool GetOk {
            get { return _GetOk; } 
            internal set
            { 
                _GetOk = value;
                // Only false clears the data. True leaves the points and the measure as they are,
                // so callers must set them.
                if (!value) 
                {
                    BaseIntersectionPoint = new PointF(-1, -1);
                    OpeningIntersectionPoint = new PointF(-1, -1);
                    _Measure = double.MinValue;
                }
            }
        
            
        }
        /// <summary>
        /// Coordinates of the point found on internal line
        /// </summary>
        public PointF BaseIntersectionPoint
        {
            get;
            set;
        }
        /// <summary>
        /// Coordinates of the point found on external line
        /// </summary>
        public PointF OpeningIntersectionPoint
        {
            get;
            set;
        }
        #region public methods
        /// <summary>
        /// Counstructor
        /// </summary>
        public PxCrossSectionSet()
        {
            // GetOk is set before ResetData, so the measure starts at double.MinValue and the
            // extremes at their sentinels.
            GetOk = false;
            Inside = true;
            ResetData();
        }

        /// <summary>
        /// Get array of 4 points inside the rectangle probe
        /// </summary>
        /// <param name="Width">The width</param>
        /// <returns>An array of Point</returns>
        internal Point[] GetRectanglePoints(int Width)
        {
            double _Angle;
            double _Angle0to360 = GetAngleStartToEnd(false);
            // This is perpendicular to the Start-End line, so Dx and Dy offset each end by Width
            // on either side.
            _Angle = (Math.PI / 2.0) + _Angle0to360;
            Point []  _Points = new Point[4];
            double Dx = Math.Cos(_Angle)* Width;
            double Dy = Math.Sin(_Angle)* Width;

            for (int i = 0; i < 4; i++) _Points[i] = new Point();
            // The corners run Start-, Start+, End+, End-, which forms a non-crossing
            // quadrilateral.
            _Points[0].X = (int)(StartX - Dx);
            _Points[1].X = (int)(StartX + Dx);
            _Points[0].Y = (int)(StartY + Dy);
            _Points[1].Y = (int)(StartY - Dy);

            _Points[3].X = (int)(EndX - Dx);
            _Points[2].X = (int)(EndX + Dx);
            _Points[3].Y = (int)(EndY + Dy);
            _Points[2].Y = (int)(EndY - Dy);

           
            return _Points;
        }
        /// <summary>
        /// Get rectangle bounding box
        /// </summary>
        /// <param name="Width">The width</param>
        /// <returns></returns>
        internal System.Drawing.Rectangle GetBoundingBox(int Width)
        {
            Point[] _Points = GetRectanglePoints(Width);
            var VectorPoint = new VectorOfPoint();
            VectorPoint.Push(_Points);
           // The box is axis-aligned around the rotated probe rectangle.
           return CvInvoke.BoundingRectangle(VectorPoint);
        }
        /// <summary>
        /// Get actual deviation
        /// </summary>
        /// <returns>Actual deviation measure</returns>
        public double GetDeviation()
        {
            // Before any measure, Max is double.MinValue and Min is double.MaxValue, so the result
            // overflows to infinity.
            return Math.Abs(MeasureMax - MeasureMin);
        }
        /// <summary>
        /// Reset measure data
        /// </summary>
        public void ResetData()
        {
            TotalAcqErr = TotalAcqOk = 0;
            MeasureMax = double.MinValue;
            MeasureMin = double.MaxValue;

        }
        #endregion

    }
}
