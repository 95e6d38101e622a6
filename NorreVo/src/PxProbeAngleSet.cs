/*
 * Holds one angle-probe set: the geometry and probe settings inherited from PxSet, the latest
 * acquired points and angle, and the running extremes of the angle since the last reset.
 * GetBasePoints and GetOpeningPoints turn the geometry into the probe start and end pixels that
 * PxProbeAngle uses.
 */
#region Using directives

using System.Drawing;
using PxVisionUtility;

#endregion

namespace NorreVo
{

	public class PxProbeAngleSet : PxSet, PxCore.PxSetI
	{
		#region Private Data Member
		private bool _GetOk;
		private double _LineAngle;
		private double _AngMax;
		private double _AngMin;
		#endregion

		#region Constructor

		public PxProbeAngleSet()
		{
			GetOk = false;
			Width = 200;
			ResetData();
		}
		#endregion

		#region Properties
		
		/// <summary>
		/// double.MinValue acts as a no-result marker; it is stored but does not change the range.
		/// </summary>
		public double LineAngle
		{
			get { return _LineAngle; }
			internal set
			{
				_LineAngle = value;
				if (value == double.MinValue) return;

				if (value > _AngMax) _AngMax = value;
				if (value < _AngMin) _AngMin = value;

			}
		}


		public double X1pixelCenterCameraDistance { get; set; }
		public double Y1pixelCenterCameraDistance { get; set; }
		public double X2pixelCenterCameraDistance { get; set; }
		public double Y2pixelCenterCameraDistance { get; set; }

		public double ProbeAcqPointX1 { get; internal set; }
		public double ProbeAcqPointX2 { get; internal set; }

		public double ProbeAcqPointY1 { get; internal set; }
		public double ProbeAcqPointY2 { get; internal set; }


		/// <summary>
		/// Clearing GetOk writes double.MinValue to all four acquired coordinates; setting it to
		/// true changes nothing else.
		/// </summary>
		public bool GetOk {
			get { return _GetOk; }
			internal set {
				_GetOk = value;
				if (!value)
				{
					ProbeAcqPointX1 = double.MinValue;
					ProbeAcqPointY1 = double.MinValue;
					ProbeAcqPointX2 = double.MinValue;
					ProbeAcqPointY2 = double.MinValue;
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
			/// Builds a Width-long segment from the start point at the angle that
			/// PxGeneral.GetGripCoordinates derives from the start-to-end direction. Only the first
			/// and last of its interpolated pixels are returned.
			/// </summary>
			internal Point[] GetBasePoints()
			{
				double TmpX, TmpY;
				GetGripCoordinates(StartX, StartY, out TmpX, out TmpY);
				Point[] ip = PxGeneral.GetInterpolationPoints(StartX, StartY, TmpX, TmpY, false);

				Point[] Points = new Point[2];
				Points[0] = ip[0];
				Points[1] = ip[ip.Length - 1];
				return Points;
			}

			internal Point[] GetOpeningPoints()
			{
				double TmpX, TmpY;
				GetGripCoordinates(EndX, EndY, out TmpX, out TmpY);
				Point[] ip = PxGeneral.GetInterpolationPoints(EndX, EndY, TmpX, TmpY, false);

				Point[] Points = new Point[2];
				Points[0] = ip[0];
				Points[1] = ip[ip.Length - 1];
				return Points;
			}
		#endregion

		#region Reset Data Acquisition

		/// <summary>
		/// Before any angle is recorded, the extremes are still double.MinValue and
		/// double.MaxValue. Their difference overflows, so this returns positive infinity. After
		/// one angle, it returns 0.
		/// </summary>
		public double GetDeviationAngle()
		{
			return System.Math.Abs(_AngMax - _AngMin);
		}

		public void ResetData()
		{
			TotalAcqErr = TotalAcqOk = 0;

			_AngMax = double.MinValue;
			_AngMin = double.MaxValue;
		}

		#endregion
	}
}
