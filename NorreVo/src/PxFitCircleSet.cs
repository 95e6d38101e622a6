using System;
using System.Drawing;
using PxVisionUtility;

namespace NorreVo
{
    /// <summary>
    /// Data class containing the Vision Configuration and acquisition data for FitCircle
    /// </summary>
    public class PxFitCircleSet
    {
        /// <summary>
        /// StartPoint
        /// </summary>
        public PointF FitStartPoint { get;internal set; }
        /// <summary>
        /// EndPoint
        /// </summary>
        public PointF FitEndPoint { get; internal set; }
        /// <summary>
        /// Radius of the Circle found
        /// </summary>
        public double FitRadius { get { return (_FitRadius); } internal set { if (value != double.MinValue) { if (value > _FitRadiusMax) _FitRadiusMax = value; if (value < _FitRadiusMin) _FitRadiusMin = value; } _FitRadius = value; } }
        /// <summary>
        /// Horizontal Center of the Circle found
        /// </summary>
        public double FitCenterX { get { return (_FitCenterX); } internal set { if (value != double.MinValue) { if (value > _FitCenterXMax) _FitCenterXMax = value; if (value < _FitCenterXMin) _FitCenterXMin = value; } _FitCenterX = value; } }
        /// <summary>
        /// Vertical Center of the Circle found
        /// </summary>
        public double FitCenterY { get { return (_FitCenterY); } internal set { if (value != double.MinValue) { if (value > _FitCenterYMax) _FitCenterYMax = value; if (value < _FitCenterYMin) _FitCenterYMin = value; } _FitCenterY = value; } }

        /// <summary>
        /// Parameters to be used for acquisition
        /// </summary>
        public PxProbePar ProbePar { get; set; }

        /// <summary>
        /// X value of the circle center
        /// </summary>
        public double CenterX { get { return (_CenterX); } set { if (value < 0) value = 0; _CenterX = value; } }
        /// <summary>
        /// Y value of the circle center
        /// </summary>
        public double CenterY { get { return (_CenterY); } set { if (value < 0) value = 0; _CenterY = value; } }

        /// <summary>
        /// Start radius of the circle
        /// </summary>
        public double ExternalRadius { get { return (_ExternalRadius); } set { if (value <= 0.0) value = 1.0; _ExternalRadius = value; } }

        /// <summary>
        /// End radius of the circle
        /// </summary>
        public double InternalRadius { get { return (_InternalRadius); } set { if (value <= 0.0) value = 1.0; _InternalRadius = value; } }

        /// <summary>
        /// Start Angle of the circle
        /// </summary>
        public double StartAngle { get { return (_StartAngle); } set { _StartAngle = PxGeneral.LimitValue(value, -1.0 * 360, 360.0); } }

        /// <summary>
        /// End Angle of the circle
        /// </summary>
        public double EndAngle { get { return (_EndAngle); } set { _EndAngle = PxGeneral.LimitValue(value, -1.0 * 360, 360.0); } }

        /// <summary>
        /// logical value, true if position was found
        /// </summary>
        public bool GetOk
        {
            // Setting this to false sets the three fit values to double.MinValue. Those setters
            // skip MinValue, so the statistics are not touched.
            get { return (_GetOk); }
            internal set
            {
                _GetOk = value;
                if (!value) FitCenterX = FitCenterY = FitRadius = double.MinValue;
            }
        }

        /// <summary>
        /// Angle step between the points on the circle
        /// </summary>
        public double StepAngle { get { return (_StepAngle); } set { _StepAngle = PxGeneral.LimitValue(value, 0.1, 100000); } }

        /// <summary>
        /// if 0 the acquisition is made on the inside of the circle
        /// </summary>
        public int AcqDirection { get { return (_AcqDirection); } set { _AcqDirection = PxGeneral.LimitValue(value, 0, 1); } }

        /// <summary>
        /// How many acquisitions succeeded
        /// </summary>
        public int TotalAcqOk { get; set; }
        /// <summary>
        /// How many acquisitions failed
        /// </summary>
        public int TotalAcqErr { get; set; }
        /// <summary>
        /// Type of acqusition used
        /// </summary>
        public int TypeMethod { get { return (_TypeMethod); } set { _TypeMethod = PxGeneral.LimitValue(value, 0, 1); } }



        private bool _GetOk;
        /// <summary>
        /// Min and max fields start at the opposite extremes, so the first real value sets both.
        /// </summary>
        private double _CenterX, _CenterY, _ExternalRadius, _InternalRadius, _FitRadius, _FitCenterX, _FitCenterY;
        private double _StepAngle, _StartAngle, _EndAngle;
        private double _FitRadiusMax, _FitRadiusMin, _FitCenterXMax, _FitCenterXMin, _FitCenterYMax, _FitCenterYMin;
        private int _TypeMethod;
        private int _AcqDirection;

        /// <summary>
        /// Simple constructor
        /// </summary>
        public PxFitCircleSet()
        {
            GetOk = false;
            // Default geometry: a ring from radius 150 to 300 around (400, 400), scanned from 0 to
            // 300 degrees in 1-degree steps.
            ExternalRadius = 300;
            InternalRadius = 150;
            StepAngle = 1;
            StartAngle = 0;
            EndAngle = 300;
            CenterX = 400;
            CenterY = 400;
            ProbePar = new PxProbePar();
            // ResetData must run after GetOk = false, so the statistics start from their sentinel
            // values.
            ResetData();
        }

        /// <summary>
        /// Reset data values
        /// </summary>
        public void ResetData()
        {
            TotalAcqErr = TotalAcqOk = 0;
            // Before any successful fit, max - min is MinValue - MaxValue. The deviation getters
            // then return a huge number rather than 0.
            _FitRadiusMax = _FitCenterXMax = _FitCenterYMax = double.MinValue;
            _FitRadiusMin = _FitCenterXMin = _FitCenterYMin = double.MaxValue;
        }




        /// <summary>
        /// Function that get the deviation between the FitRadius found
        /// </summary>
        public double GetDeviationRadius()
        {
            // Example: radii seen of 99.5 and 101 give 1.5. The value covers every fit since the
            // last ResetData.
            return (Math.Abs(_FitRadiusMax-_FitRadiusMin));
        }

        /// <summary>
        /// Function that get the deviation between the FitCenterX found
        /// </summary>
        public double GetDeviationCenterX()
        {
            return (Math.Abs(_FitCenterXMax - _FitCenterXMin));
        }

        /// <summary>
        /// Function that get the deviation between the FitCenterY found
        /// </summary>
        public double GetDeviationCenterY()
        {
            return (Math.Abs(_FitCenterYMax - _FitCenterYMin));
        }

        /// <summary>
        /// Function that get the external circle points
        /// </summary>
        /// <param name="StartPoint">StartPoint of the CirclePoint</param>
        /// <param name="EndPoint">EndPoint of the CirclePoint</param>
        public void GetExternalPoints(out Point StartPoint, out Point EndPoint)
        {
            GetPoints(out StartPoint, out EndPoint, ExternalRadius);
        }

        /// <summary>
        /// Function that get the internal circle points
        /// </summary>
        /// <param name="StartPoint">StartPoint of the CirclePoint</param>
        /// <param name="EndPoint">EndPoint of the CirclePoint</param>
        public void GetInternalPoints(out Point StartPoint, out Point EndPoint)
        {
            GetPoints(out StartPoint, out EndPoint, InternalRadius);
        }

        /// <summary>
        /// Function that get the points from the values
        /// </summary>
        /// <param name="StartPoint">StartPoint of the CirclePoint</param>
        /// <param name="EndPoint">EndPoint of the CirclePoint</param>
        /// <param name="_Radius">Actual Radius</param>
        private void GetPoints(out Point StartPoint, out Point EndPoint, double _Radius)
        {
            StartPoint = new Point();
            // Only StartAngle and EndAngle are used here. This marks the ends of the arc on one
            // radius, for example for drawing.
            StartPoint.X = Convert.ToInt32(CenterX + _Radius * Math.Cos(StartAngle * Math.PI / 180));
            StartPoint.Y = Convert.ToInt32(CenterY + _Radius * Math.Sin(StartAngle * Math.PI / 180));

            EndPoint = new Point();
            EndPoint.X = Convert.ToInt32(CenterX + _Radius * Math.Cos(EndAngle * Math.PI / 180));
            EndPoint.Y = Convert.ToInt32(CenterY + _Radius * Math.Sin(EndAngle * Math.PI / 180));
        }

    }
}
