using System;
using System.Collections.Generic;
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using Emgu.CV.CvEnum;
using System.Drawing;
using PxGeneral=  PxVisionUtility.PxGeneral;
using PxMath = PxVisionUtility.PxGeometry;
namespace NorreVo
{
    /// <summary>
    /// A Description class of each Detector Object
    /// </summary>
    public class PxDetectorSet
    {
        /// <summary>
        /// Values of TypeRegion: 0 rectangle, otherwise circle.
        /// </summary>
        public static class PxTypeRoiRegion { public const int Rect = 0; }
        private int _ThMin;
        private int _ThMax;
        private int _TypeRegion;
        private int _RgbChannel;

        /// <summary>
        /// A Constructor of a <see cref="PxDetectorSet"/> class
        /// </summary>
        public PxDetectorSet()
        {
            // Both thresholds are clamped to 0..100 by their setters.
            ThMin = 80;
            ThMax = 100;
            TypeRegion = PxTypeRoiRegion.Rect;
            RegionPar = new double[4];
            // RegionPar[0] and [1] are the reference point used to shift invalid areas in
            // SetNewRegion. [2] and [3] are the sizes used by GetAreaRegionOk.
            RegionPar[0] = 100;
            RegionPar[1] = 100;
            RegionPar[2] = 50;
            RegionPar[3] = 80;
            Poly = new List<VectorOfPoint>();

        }

        #region public member
        /// <summary>
        /// List of invalid areas
        /// </summary>
        public List<VectorOfPoint> Poly { get; set; }
        /// <summary>
        /// Threshold Min
        /// </summary>
        public int ThMin { get { return _ThMin; } set { _ThMin = PxGeneral.LimitValue(value, 0, 100); } }
        /// <summary>
        /// Values outside 0..3 are clamped, not rejected.
        /// </summary>
        public int RgbChannel { get { return _RgbChannel; } set { _RgbChannel = PxGeneral.LimitValue(value, 0, 3); } }
        /// <summary>
        /// Threshold Max
        /// </summary>
        public int ThMax { get { return _ThMax; } set { _ThMax = PxGeneral.LimitValue(value, 0, 100); } }
        /// <summary>
        /// Type of region
        /// </summary>
        public int TypeRegion { get { return _TypeRegion; } set { _TypeRegion = PxGeneral.LimitValue(value, 0, 1); } }
        /// <summary>
        /// Parameters of Region 
        /// </summary>
        public double[] RegionPar { get; private set; }
        #endregion
        #region public methods
        /// <summary>
        /// Add auutomatically inside a list of invalid areas
        /// </summary>
        public void AddInvalidRegion()
        {
            // At most five invalid areas are kept, and further calls are ignored.
            if (Poly.Count == 5) return;

            Point[] _Points = new Point[4];
            _Points[0] = new Point(Convert.ToInt32(RegionPar[0]), Convert.ToInt32(RegionPar[1]));

            // This starts as a degenerate polygon at the region point, with almost zero area, for
            // the user to reshape later.
            _Points[1] = new Point(_Points[0].X + 1, _Points[0].Y);
            _Points[2] = new Point(_Points[0].X + 1, _Points[0].Y + 1);
            _Points[3] = new Point(_Points[0].X, _Points[0].Y);
            VectorOfPoint _VectorPoint = new VectorOfPoint();
            _VectorPoint.Push(_Points);
            Poly.Add(_VectorPoint);
        }

        /// <summary>
        /// A Setter changes Types and parameters Region description
        /// </summary>
        /// <param name="Type">New type of Region</param>
        /// <param name="NewParRegion"> New parameters of Region</param>
        public void SetNewRegion(int Type, double[] NewParRegion)
        {
            // The deltas are taken before RegionPar is overwritten. Moving this after the CopyTo
            // would give zero.
            int Dx = Convert.ToInt32(NewParRegion[0] - RegionPar[0]);
            int Dy = Convert.ToInt32(NewParRegion[1] - RegionPar[1]);
            TypeRegion = Type;
            // This throws if NewParRegion has more than four entries. With fewer entries, the old
            // trailing values are kept.
            NewParRegion.CopyTo(RegionPar, 0);
            _MoveInvalidRegion(Dx, Dy);
        }
        #endregion
        #region private methods
        /// <summary>
        /// A function to move all invalid areas
        /// </summary>
        /// <param name="_Dx">The delta x</param>
        /// <param name="_Dy">The delta y</param>
        private void _MoveInvalidRegion(int _Dx, int _Dy)
        {
            for (int i = 0; i < Poly.Count; i++)
            {
                Point[] _Points = Poly[i].ToArray();
                for (int j = 0; j < _Points.Length; j++)
                {
                    _Points[j] = new Point(_Points[j].X + _Dx, _Points[j].Y + _Dy);
                }
                // The vector is rebuilt in place, so the same VectorOfPoint objects are kept in
                // Poly.
                Poly[i].Clear();
                Poly[i].Push(_Points);
            }
        }
        /// <summary>
        /// A Getter to provide the area
        /// </summary>
        /// <returns>The Area</returns>
        internal double GetAreaRegionOk()
        {
            double Area;
            // Type 0 is a rectangle, width times height. Otherwise [2] is a radius, for example
            // r=50 gives about 7854.
            if (TypeRegion == PxTypeRoiRegion.Rect)
                Area = RegionPar[2] * RegionPar[3];
            else
                Area = RegionPar[2] * RegionPar[2] * Math.PI;
            double TotalInvalideArea = 0;
            for (int i = 0; i < Poly.Count; i++)
            {
                Point[] Points = Poly[i].ToArray();
                // Invalid areas are subtracted without checking for overlap, so the result can go
                // below zero.
                TotalInvalideArea += PxMath.GetPolygonArea(Points);
            }
            Area -= TotalInvalideArea;
            return Area;
        }
        #endregion
    }
}
