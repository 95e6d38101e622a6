/*
 * Measures the orientation of an edge for up to ten configured sets, each defined by a start line
 * and an end line. For each set, two straight probes run from the two ends of the base segment to
 * the matching ends of the opening segment. The angle between the two edge points found is stored
 * back in the set, together with the points. The set list is read from and written to XML through
 * the configuration interface, and the instance adds itself to the core's acquisition list when
 * built. GetProbeAngle drives a whole pass and keeps per-set success and failure counts.
 */
#region Using directives

using System.Collections.Generic;
using Emgu.CV;
using Emgu.CV.Structure;
using System.Xml;
using System.Drawing;
using PxVisionUtility;

#endregion

namespace NorreVo
{
	public class PxProbeAngle : PxCore.CfgI
	{
		#region Constructor

		public PxProbeAngle(PxCore _MyPxCore)
		{
			MyPxCore = _MyPxCore;
			SetDefault();
			// Registration happens in the constructor, so each new instance adds one more entry to
			// the core's acquisition list.
			MyPxCore.TypesAcq.Add(this);
		}
		#endregion Constructor

		#region Data Member
		//Public
		public List<PxProbeAngleSet> ProbeAngleSet = new List<PxProbeAngleSet>();
		#endregion

		#region Private Data Member
		//Private
		private PxCore MyPxCore;
		#endregion

		#region Properties

		/// <summary>
		/// This is the cap on sets read by LoadConfig; any Set nodes beyond the first ten are
		/// ignored.
		/// </summary>
		public int GetMaxCount { get { return 10; } }

		#endregion

		#region Member funtions to Load and Create Config

		public void SetDefault() {
			ProbeAngleSet = new List<PxProbeAngleSet>();
		}

		/// <summary>
		/// An absent ProbeAngle node is not an error and leaves the current sets untouched.
		/// Otherwise the list is replaced before reading, so a read failure returns CfgLoadError
		/// with only the sets read before it.
		/// </summary>
		public PxCore.PxVisionError LoadConfig(XmlNode _All)
		{
			XmlNode MyProbeAngleNode = _All.SelectSingleNode("ProbeAngle");
			if (MyProbeAngleNode == null) return PxCore.PxVisionError.VisionNoError;

			XmlNode PGNode = MyProbeAngleNode.SelectSingleNode("ProbeAngleSet");
			XmlNodeList PropNode = PGNode.SelectNodes("Set");

			ProbeAngleSet = new List<PxProbeAngleSet>();
			int Count = PropNode.Count;

			if (Count > GetMaxCount) Count = GetMaxCount;

			try
			{
				for (int i=0; i<Count; i++)
				{
					PxProbeAngleSet Set = new PxProbeAngleSet();

					Set.StartX = PxGeneral.GetElementDset(PropNode[i], "StartX");
					Set.StartY = PxGeneral.GetElementDset(PropNode[i], "StartY");
					Set.Width = PxGeneral.GetElementDset(PropNode[i], "Width");
					Set.EndX = PxGeneral.GetElementDset(PropNode[i], "EndX");
					Set.EndY = PxGeneral.GetElementDset(PropNode[i], "EndY");
					Set.ProbePar.PixelNoise = PxGeneral.GetElementIset(PropNode[i], "PixelNoise");
					Set.ProbePar.PixelPressure = PxGeneral.GetElementIset(PropNode[i], "PixelPressure");
					Set.ProbePar.GrayValue = PxGeneral.GetElementBset(PropNode[i], "GrayValue");
					Set.ProbePar.Dark = PxGeneral.GetElementBoolset(PropNode[i], "Dark");

					ProbeAngleSet.Add(Set);
				}
			}
			catch
			{
				return PxCore.PxVisionError.CfgLoadError;
			}

			return PxCore.PxVisionError.VisionNoError;
		}

		/// <summary>
		/// Builds the ProbeAngle element with one Set child per configured set, each value stored
		/// as an attribute. Doubles are formatted with the core's NewProvider. The integer, byte
		/// and bool values use the default ToString, so Dark is written as True or False.
		/// </summary>
		public XmlElement GetConfig(XmlDocument _Doc)
		{
			XmlElement My = _Doc.CreateElement("ProbeAngle");
			XmlElement PG = _Doc.CreateElement("ProbeAngleSet");

			for (int i=0; i<ProbeAngleSet.Count; i++)
			{
				XmlElement Set = _Doc.CreateElement("Set");

				Set.SetAttribute("StartX", ProbeAngleSet[i].StartX.ToString(MyPxCore.NewProvider));
				Set.SetAttribute("StartY", ProbeAngleSet[i].StartY.ToString(MyPxCore.NewProvider));
				Set.SetAttribute("Width", ProbeAngleSet[i].Width.ToString(MyPxCore.NewProvider));
				Set.SetAttribute("EndX", ProbeAngleSet[i].EndX.ToString(MyPxCore.NewProvider));
				Set.SetAttribute("EndY", ProbeAngleSet[i].EndY.ToString(MyPxCore.NewProvider));

				Set.SetAttribute("PixelNoise", ProbeAngleSet[i].ProbePar.PixelNoise.ToString());
				Set.SetAttribute("PixelPressure", ProbeAngleSet[i].ProbePar.PixelPressure.ToString());
				Set.SetAttribute("Dark", ProbeAngleSet[i].ProbePar.Dark.ToString());
				Set.SetAttribute("GrayValue", ProbeAngleSet[i].ProbePar.GrayValue.ToString());

				PG.AppendChild(Set);
			}

			My.AppendChild(PG);

			return My;
		}
		#endregion

		#region Acquisition
		/// <summary>
		/// Returns early on either probe failure without touching the set, so GetOk stays false as
		/// GetProbeAngle set it before the call.
		/// </summary>
		private void _GetMeasure(Image<Gray, byte> _GrayImage, int _ProbeIndex)
		{
			Point[] basePoints = ProbeAngleSet[_ProbeIndex].GetBasePoints();
			Point[] openingPoints = ProbeAngleSet[_ProbeIndex].GetOpeningPoints();

			// The start point from _GetPar is replaced here by the base ends. Each probe walks
			// from a base end to the opening end on the same side, pairing index 0 with 0 and 1
			// with 1.
			PxProbePar par = _GetPar(_ProbeIndex);
			par.StartPoint = basePoints[0];
			par.EndPoint = openingPoints[0];

			bool Ok;
			Point P1;

			Ok = MyPxCore.MyPxProbe.ProbeAcq(_GrayImage, par, out P1);
			if (!Ok) return;

			par.StartPoint = basePoints[1];
			par.EndPoint = openingPoints[1];

			Point P2;

			Ok = MyPxCore.MyPxProbe.ProbeAcq(_GrayImage, par, out P2);
			if (!Ok) return;

			// The angle is measured from the first edge point toward the second, so the order of
			// the two probes matters.
			double Ang = PxGeometry.GetAngle0to360(P1.X, P1.Y, P2.X, P2.Y, true);

			// Setting LineAngle also feeds the set's running min/max range, which
			// GetDeviationAngle reads.
			ProbeAngleSet[_ProbeIndex].GetOk = true;
			ProbeAngleSet[_ProbeIndex].ProbeAcqPointX1 = P1.X;
			ProbeAngleSet[_ProbeIndex].ProbeAcqPointY1 = P1.Y;
			ProbeAngleSet[_ProbeIndex].ProbeAcqPointX2 = P2.X;
			ProbeAngleSet[_ProbeIndex].ProbeAcqPointY2 = P2.Y;
			ProbeAngleSet[_ProbeIndex].LineAngle = Ang;

			double X, Y;

			// Each edge point is also stored as its offset from the camera centre, as computed by
			// PxGeneral.
			PxGeneral.NormalizeToCameraCenter(P1.X, P1.Y, out X, out Y);
			ProbeAngleSet[_ProbeIndex].X1pixelCenterCameraDistance = X;
			ProbeAngleSet[_ProbeIndex].Y1pixelCenterCameraDistance = Y;

			PxGeneral.NormalizeToCameraCenter(P2.X, P2.Y, out X, out Y);
			ProbeAngleSet[_ProbeIndex].X2pixelCenterCameraDistance = X;
			ProbeAngleSet[_ProbeIndex].Y2pixelCenterCameraDistance = Y;
		}

		/// <summary>
		/// Copies the threshold, dark flag and run-length counts into a new parameter object, so
		/// the probes never change the set's own ProbePar. EndPoint is left for the caller to fill.
		/// </summary>
		private PxProbePar _GetPar(int _ProbeIndex)
		{
			PxProbePar Par = new PxProbePar();
			Par.StartPoint = new Point((int)ProbeAngleSet[_ProbeIndex].StartX, (int)ProbeAngleSet[_ProbeIndex].StartY);

			Par.GrayValue = ProbeAngleSet[_ProbeIndex].ProbePar.GrayValue;
			Par.PixelNoise = ProbeAngleSet[_ProbeIndex].ProbePar.PixelNoise;
			Par.PixelPressure = ProbeAngleSet[_ProbeIndex].ProbePar.PixelPressure;
			Par.Dark = ProbeAngleSet[_ProbeIndex].ProbePar.Dark;

			return Par;
		}
		#endregion Acquisition

		#region Member functions for acquisition

		public PxProbeAngleSet[] GetProbeAngle(Mat Source)
		{
			// Returns null, not an empty array, when no set is configured.
			if (ProbeAngleSet.Count == 0) return null;

			// The using statement's body is the whole for loop, so the gray image lives until
			// every set is measured and is then disposed.
			using (Image<Gray, byte> GrayImage = Source.ToImage<Gray, byte>(false))

			for (int i = 0; i < ProbeAngleSet.Count; i++)
			{
				// Setting GetOk to false first resets the acquired points to double.MinValue, so a
				// failed set never shows the previous pass's points.
				ProbeAngleSet[i].GetOk = false;
				_GetMeasure(GrayImage, i);
				if (ProbeAngleSet[i].GetOk) ProbeAngleSet[i].TotalAcqOk++; else ProbeAngleSet[i].TotalAcqErr++; 

			}

			// The array is a new container but holds the same set objects, so later passes change
			// what callers see through it.
			return ProbeAngleSet.ToArray();

		}
		#endregion Member functions for acquisition

	}
}
