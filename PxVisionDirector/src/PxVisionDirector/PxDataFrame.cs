/*
 * Holds the latest measurement of a detected object (width, height, angle and X/Y pixel distances)
 * and keeps a running minimum and maximum for each, so the spread of repeated acquisitions can be
 * read back. Each internal setter stores the new value and widens the matching min/max pair.
 * ResetData puts every pair back into an empty state and zeroes the acquisition counters. The
 * Get…Deviation methods return the absolute max-minus-min. The constructor assigns its starting
 * values first and calls ResetData last, so those starting values are not counted as samples.
 */
using Emgu.CV.Structure;
using PxObjectsDetector;
using System;

namespace PxVisionDirector
{
    public class PxDataFrame
    {
        public double Wmax;
        public double Hmax;
        public double Wmin;
        public double Hmin;
        public double XpixelDistanceMax;
        public double XpixelDistanceMin;
        public double YpixelDistanceMax;
        public double YpixelDistanceMin;
        public double AngleMax;
        public double AngleMin;

        private double _Width;
        private double _Height;
        private double _Angle;
        private double _XpixelDistance;
        private double _YpixelDistance;

        public PxDataFrame()
        {
            // double.MinValue marks "no value". The XpixelDistance, YpixelDistance and Angle
            // setters store it but skip the min/max update for it.
            XpixelDistance = YpixelDistance = Angle = XpixelCenterCameraDistance = YpixelCenterCameraDistance = double.MinValue;
            Width = Height = 0;
            ScaleFactor = 1;
            BoundingLines = null;
            AcqOk = false;
            Angle = double.MinValue;

            ResetData();
        }

        public int TotalAcqOk { get; internal set; }
        public int TotalAcqErr { get; internal set; }
        public bool AcqOk { get; internal set; }
        public LineSegment2D[] BoundingLines { get; internal set; }
        public double ScaleFactor { get; internal set; }
        public double XpixelCenterCameraDistance { get; internal set; }
        public double YpixelCenterCameraDistance { get; internal set; }

        public double XpixelDistance
        {
            get
            {
                return _XpixelDistance;
            }

            internal set
            {
                _XpixelDistance = value;

                // An unmeasured frame carries the sentinel, so it leaves the recorded range
                // unchanged.
                if (value == double.MinValue) return;

                if (value < XpixelDistanceMin) XpixelDistanceMin = value;
                if (value > XpixelDistanceMax) XpixelDistanceMax = value;
            }
        }

        public double YpixelDistance
        {
            get
            {
                return _YpixelDistance;
            }
            internal set
            {
                _YpixelDistance = value;

                if (value == double.MinValue) return;

                if (value < YpixelDistanceMin) YpixelDistanceMin = value;
                if (value > YpixelDistanceMax) YpixelDistanceMax = value;
            }
        }

        public double Angle
        {
            get
            {
                return _Angle;
            }

            internal set
            {
                _Angle = value;
                if (value == double.MinValue) return;

                if (value < AngleMin) AngleMin = value;
                if (value > AngleMax) AngleMax = value;
            }
        }

        public double Width
        {
            get
            {
                return _Width;
            }

            // Width and Height have no sentinel check, so every assignment, including 0, widens
            // their range.
            internal set
            {
                _Width = value;

                if (value < Wmin) Wmin = value;
                if (value > Wmax) Wmax = value;
            }
        }

        public double Height
        {
            get
            {
                return _Height;
            }

            internal set
            {
                _Height = value;

                if (value < Hmin) Hmin = value;
                if (value > Hmax) Hmax = value;
            }
        }

        /// <summary>
        /// Empty-range state: each min starts at double.MaxValue and each max at double.MinValue,
        /// so the first real sample becomes both. Example: Angle set to 10, then 12, then 9 gives
        /// AngleMin 9 and AngleMax 12.
        /// </summary>
        public void ResetData()
        {
            Wmin = double.MaxValue;
            Hmin = double.MaxValue;
            XpixelDistanceMin = double.MaxValue;
            YpixelDistanceMin = double.MaxValue;

            Wmax = double.MinValue;
            Hmax = double.MinValue;
            XpixelDistanceMax = double.MinValue;
            YpixelDistanceMax = double.MinValue;

            AngleMax = double.MinValue;
            TotalAcqOk = TotalAcqErr = 0;

            AngleMin = double.MaxValue;
        }

        /// <summary>
        /// With no sample since ResetData, max minus min is double.MinValue minus double.MaxValue,
        /// which overflows to negative infinity, so these return positive infinity. After Angle
        /// samples 10, 12 and 9, GetAngleDeviation returns 3.
        /// </summary>
        public double GetYpixelDistanceDeviation() { return (Math.Abs(YpixelDistanceMax - YpixelDistanceMin)); }
        public double GetXpixelDistanceDeviation() { return (Math.Abs(XpixelDistanceMax - XpixelDistanceMin)); }
        public double GetAngleDeviation() { return (Math.Abs(AngleMax - AngleMin)); }
        public double GetWidthDeviation() { return (Math.Abs(Wmax - Wmin)); }
        public double GetHeightDeviation() { return (Math.Abs(Hmax - Hmin)); }
    }
}
