/*
 * Finds the first edge along a path in an 8-bit grayscale image: ProbeAcq walks a straight segment
 * and ProbeCircularAcq walks a circle. Both step along the path, test each sampled pixel against a
 * gray threshold, and succeed once enough consecutive pixels pass. The Mat overloads only convert
 * the image to gray and delegate. Other classes reach these methods through the core's probe
 * instance and pass a parameter object holding the path, the threshold, the dark or light sense
 * and the two run-length counts.
 */
#region Using directives
using System;
using System.Collections.Generic;
using PxVisionUtility;
using Emgu.CV;
using Emgu.CV.Structure;
using System.Drawing;
#endregion Using directives

namespace NorreVo
{
	public class PxProbe
	{
		#region Constructor

		public PxProbe(PxCore _MyPxCore)
		{

		}

		#endregion Constructor

		#region Member functions for acquisition

		public bool ProbeAcq(Mat Source, PxProbePar ProbePar, out Point AcqPoint)
		{
			Image<Gray, byte> GrayImage = Source.ToImage<Gray, byte>(false);
			return ProbeAcq(GrayImage, ProbePar, out AcqPoint);
		}

		public bool ProbeAcq(Image<Gray, byte> GrayImage, PxProbePar ProbePar, out Point AcqPoint)
		{
			AcqPoint = new Point(0, 0);

			double StartX, StartY;
			double EndX, EndY;

			StartX = ProbePar.StartPoint.X;
			StartY = ProbePar.StartPoint.Y;

			EndX = ProbePar.EndPoint.X;
			EndY = ProbePar.EndPoint.Y;

			double totAngle, totLength;

			// The angle goes straight into Math.Cos and Math.Sin below, so it is used as radians.
			// If totLength is zero, the loop never runs and the probe fails.
			totAngle = PxGeometry.GetAngle0to360(StartX, StartY, EndX, EndY, false);
			totLength = PxGeometry.GetLineLength(ProbePar.StartPoint, ProbePar.EndPoint);

			double currLength = 0;  double traslLength = 1;

			List<Point> Sampling = new List<Point>();


			double X, Y; double incX, incY;
			int Xint, Yint;
			double Length;
			double GrayValue;

			bool Cond;

			incX = Math.Cos(totAngle);
			incY = Math.Sin(totAngle);

			bool B_Dark = ProbePar.Dark;
			byte ByteGray = ProbePar.GrayValue;

			int Sp = ProbePar.PixelNoise;
			int Ep = ProbePar.PixelPressure;

			int W = GrayImage.Width;
			int H = GrayImage.Height;

			while (currLength < totLength)
			{
				// Sampling starts one pixel past the start point. The last step is clamped so the
				// end point itself is sampled: a 3.4-long segment samples at 1, 2, 3 and 3.4.
				currLength = currLength + traslLength;
				if (currLength > totLength) currLength = totLength;

				X = StartX + incX * currLength;
				Length = incY * currLength;
				// The sine term is subtracted because image rows grow downward, so a positive sine
				// moves up the image.
				Length = -Length;
				Y = StartY + Length;

				// Convert.ToInt32 rounds to the nearest pixel, and halves go to the even value, so
				// 2.5 becomes 2.
				Xint = Convert.ToInt32(X);
				Yint = Convert.ToInt32(Y);

				// Leaving the image ends the whole probe as a failure, even if later samples would
				// fall inside it.
				if (Xint < 0 || Xint >= W) return false;
				if (Yint < 0 || Yint >= H) return false;

				GrayValue = GrayImage.Data[Yint, Xint, 0];

				Cond = false;

				// Dark looks for pixels at or below the threshold and light for pixels at or above
				// it; both bounds are inclusive here.
				if (B_Dark) {
					if (GrayValue <= ByteGray) Cond = true;
				} else
				{
					if (GrayValue >= ByteGray) Cond = true;
				}

				// Sampling holds only the current run of consecutive passing pixels, and any
				// failing pixel empties it, so isolated pixels never count. Success needs at least
				// max(PixelNoise, PixelPressure) pixels in a row and returns the PixelPressure-th
				// one. With PixelNoise 3 and PixelPressure 5, the fifth pixel of the run is
				// returned. With 5 and 2, the second pixel is returned once five have been seen.
				if (Cond)
				{
					Sampling.Add(new Point(Xint, Yint));
					if (Sampling.Count >= Sp)
					{
						if (Sampling.Count >= Ep)
						{
							AcqPoint = new Point(Sampling[Ep-1].X, Sampling[Ep-1].Y);
							return true;
						}
					}
				}
				else Sampling.Clear();
			}

			return false;
		}

		public bool ProbeCircularAcq(Mat Source, PxProbeCircularPar ProbePar, out Point AcqPoint, out double AcqAngle)
		{
			Image<Gray, byte> GrayImage = Source.ToImage<Gray, byte>(false);
			return ProbeCircularAcq(GrayImage, ProbePar, out AcqPoint, out AcqAngle);
		}

		public bool ProbeCircularAcq(Image<Gray, byte> GrayImage, PxProbeCircularPar ProbePar, out Point AcqPoint, out double AcqAngle)
		{
			AcqPoint = new Point(0, 0);

			double StartAngleInDegree = ProbePar.StartDrgAngle;
			double Radius = ProbePar.Radius;
			double CenterX = ProbePar.CenterPoint.X;
			double CenterY = ProbePar.CenterPoint.Y;

			double Px, Py;
			int Xint, Yint;
			byte Gray;

			List<Point> Sampling = new List<Point>();

			AcqAngle = double.MinValue;

			bool Cond;
			bool B_Dark = ProbePar.Dark;
			byte ByteGray = ProbePar.GrayValue;

			int Pn = ProbePar.PixelNoise;
			int Pp = ProbePar.PixelPressure;

			int W = GrayImage.Width;
			int H = GrayImage.Height;

			double CurrAngle = 0;

			double totAngle = 0;

			while (true)
			{
				// CurrAngle is zero on the first pass, so the start angle itself is sampled first.
				// After that, each pass adds IncrementDrgAngle, which walks the other way if it is
				// negative.
				StartAngleInDegree = StartAngleInDegree + CurrAngle;
				double angleRad = StartAngleInDegree * Math.PI / 180;

				Px = CenterX + Math.Cos(angleRad) * Radius;
				Py = Math.Sin(angleRad) * Radius;

				// The sine term is subtracted from the centre's row for the same downward-row
				// reason as in the straight probe.
				Py = CenterY - Py;

				Xint = Convert.ToInt32(Px);
				Yint = Convert.ToInt32(Py);

				if (Xint < 0 || Xint >= W) return false;
				if (Yint < 0 || Yint >= H) return false;

				Gray = GrayImage.Data[Yint, Xint, 0];
				Cond = false;

				if (B_Dark)
				{
					// Unlike the straight probe, both comparisons here are strict, so a pixel
					// equal to GrayValue never passes.
					if (Gray < ByteGray) Cond = true;
				} else
				{
					if (Gray > ByteGray) Cond = true;
				}

				if (Cond)
				{
					Sampling.Add(new Point(Xint, Yint));
					if (Sampling.Count >= Pn)
					{
						if (Sampling.Count >= Pp)
						{
							AcqPoint = new Point(Sampling[Pp-1].X, Sampling[Pp-1].Y);
							// The reported angle is the accumulated degree value and is not
							// wrapped: starting at 350 and stepping 20 degrees reports 370.
							AcqAngle = StartAngleInDegree;
							return true;
						}
					}
				}
				else Sampling.Clear();
				CurrAngle = ProbePar.IncrementDrgAngle;
				// The walk stops after a full turn of absolute increments. With the default
				// 0.001-degree step, that is up to 360000 samples.
				totAngle = totAngle + Math.Abs(ProbePar.IncrementDrgAngle);
				if (totAngle >= 360) return false;
			}
		}
		#endregion Member functions for acquisition

	} // End Class
} // End NameSpace
