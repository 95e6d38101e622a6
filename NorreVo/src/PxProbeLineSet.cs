/*
 * Holds one line-probe set: the geometry and probe settings from PxSet, the latest edge point with
 * its base pixel and camera-centre offsets, and the running X and Y extremes of the edge point
 * since the last reset. Its two interpolation methods give PxProbeLine the full pixel lists of the
 * base and opening segments.
 */
#region Using directives

using System.Drawing;
using PxVisionUtility;

#endregion

namespace NorreVo
{

	public class PxProbeLineSet : PxSet, PxCore.PxSetI
	{
		#region Private Data Member
		private bool _GetOk;
		private double _Xmax;
		private double _Xmin;
		private double _Ymax;
		private double _Ymin;
		private double _ProbeAcqPointX;
		private double _ProbeAcqPointY;
		#endregion

		#region Constructor

		public PxProbeLineSet()
		{
			GetOk = false;
			Width = 200;
			ResetData();
		}
		#endregion

		#region Properties

		public PointF MiddlePoint { get; internal set; }
		public double XpixelCenterCameraDistance { get; set; }
		public double YpixelCenterCameraDistance { get; set; }


		/// <summary>
		/// Each real value widens the X range. double.MinValue marks no result and leaves the range
		/// alone; the Y property below works the same way.
		/// </summary>
		public double ProbeAcqPointX
		{
			get { return _ProbeAcqPointX; }
			internal set
			{
				_ProbeAcqPointX = value;
				if (value == double.MinValue) return;

				if (value > _Xmax) _Xmax = value;
				if (value < _Xmin) _Xmin = value;

			}
		}

		public double ProbeAcqPointY
		{
			get { return _ProbeAcqPointY; }
			internal set
			{
				_ProbeAcqPointY = value;
				if (value == double.MinValue) return;

				if (value > _Ymax) _Ymax = value;
				if (value < _Ymin) _Ymin = value;

			}
		}



		/// <summary>
		/// Clearing GetOk marks both coordinates as no result and puts MiddlePoint at (0,0). The
		/// camera-centre offsets keep their last values.
		/// </summary>
		public bool GetOk {
			get { return _GetOk; }
			internal set {
				_GetOk = value;
				if (!value)
				{
					ProbeAcqPointX = double.MinValue;
					ProbeAcqPointY = double.MinValue;
					MiddlePoint = new PointF(0, 0);

				}
			}
		}

		#endregion

		#region Calculate Point
			/// <summary>
			/// Get Wxidth X and Width Y Coordinate
			/// </summary>
			public void GetGripCoordinates(double _Xstart, double _Ystart, out double WidthX, out double WidthY)
			{
				double Ang = GetAngleStartToEnd(false);
				PxGeneral.GetGripCoordinates(_Xstart, _Ystart, Width, Ang, out WidthX, out WidthY);
			}

			/// <summary>
			/// Returns every interpolated pixel from the start point to the far end of the
			/// Width-long segment built by GetGripCoordinates. The angle set keeps only the two end
			/// pixels instead.
			/// </summary>
			internal Point[] GetBaseInterpolationPoints()
			{
			double TmpX, TmpY;
			GetGripCoordinates(StartX, StartY, out TmpX, out TmpY);
			return PxGeneral.GetInterpolationPoints(StartX, StartY, TmpX, TmpY, false);
		}

			internal Point[] GetOpeningInterpolationPoints()
			{
			double TmpX, TmpY;
			GetGripCoordinates(EndX, EndY, out TmpX, out TmpY);
			return PxGeneral.GetInterpolationPoints(EndX, EndY, TmpX, TmpY, false);
		}

		#endregion

		#region Reset Data Acquisition

		/// <summary>
		/// Before the first recorded value, both deviations return positive infinity because the
		/// difference of the initial extremes overflows. After one value, they return 0.
		/// </summary>
		public double GetDeviationX()
		{
			return System.Math.Abs(_Xmax - _Xmin);
		}

		public double GetDeviationY()
		{
			return System.Math.Abs(_Ymax - _Ymin);
		}

		public void ResetData()
		{
			TotalAcqErr = TotalAcqOk = 0;
			_Ymax = _Xmax = double.MinValue;
			_Ymin = _Xmin = double.MaxValue;

		}

		#endregion
	}

}
