/*
 * Holds the settings for a circular probe: centre, radius, start angle and step in degrees, gray
 * threshold with its dark or light sense, and the two run-length counts, with defaults set in the
 * constructor.
 */
#region Using directives

using System.Drawing;
using PxVisionUtility;

#endregion

namespace NorreVo
{
	public class PxProbeCircularPar
	{
		#region Constructor

		public PxProbeCircularPar()
		{
			PixelNoise = PixelPressure = 1;
			GrayValue = 10;
			Dark = true;
			IncrementDrgAngle = 0.001;
			StartDrgAngle = 0;
			Radius = 200;
		}

		#endregion

		#region Properties

		public double Radius { get; set; }
		public double IncrementDrgAngle { get; set; }
		public byte GrayValue { get; set; }
		public bool Dark { get; set; }
		public double StartDrgAngle { get; set; }
		public Point CenterPoint { get; set; }

		private int _PixelNoise;
		private int _PixelPressure;


		/// <summary>
		/// Both run-length counts go through PxGeneral.LimitValue with bounds 1 and 100 whenever
		/// they are set, including in the constructor.
		/// </summary>
		public int PixelNoise {
			get { return _PixelNoise; }
			set { _PixelNoise = PxGeneral.LimitValue(value, 1, 100); }
		}

		public int PixelPressure {
			get { return _PixelPressure; }
			set { _PixelPressure = PxGeneral.LimitValue(value, 1, 100); }
		}

		#endregion


	}
}
