/*
 * Finds the edge point closest to a base line for up to ten configured line-probe sets. For each
 * set, straight probes run between matching interpolated pixels of a base segment at the start and
 * an opening segment at the end. The hit nearest its own base pixel wins, and its position, that
 * base pixel and its camera-centre offsets are stored in the set. Sets are read from and written
 * to XML through the configuration interface, and the instance adds itself to the core's
 * acquisition list when built. GetProbeLine runs a full pass and counts successes and failures per
 * set.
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
	public class PxProbeLine : PxCore.CfgI
	{
		#region Constructor

		public PxProbeLine(PxCore _MyPxCore)
		{
			MyPxCore = _MyPxCore;
			SetDefault();

			// Each instance built adds one more entry to the core's acquisition list.
			MyPxCore.TypesAcq.Add(this);
		}

		#endregion Constructor

		#region Data Member
		//Public
		public List<PxProbeLineSet> ProbeLineSet = new List<PxProbeLineSet>();
		#endregion

		#region Private Data Member
		//Private
		private PxCore MyPxCore;
		#endregion

		#region Properties

		public int GetMaxCount { get { return 10; } }

		#endregion

		#region Member funtions to Load and Create Config

		public void SetDefault()
		{
			ProbeLineSet = new List<PxProbeLineSet>();
		}

		/// <summary>
		/// A missing ProbeLine node returns no error and keeps the current sets. Otherwise the list
		/// is replaced first, so a read failure returns CfgLoadError with only the sets read before
		/// it. At most GetMaxCount Set nodes are read.
		/// </summary>
		public PxCore.PxVisionError LoadConfig(XmlNode _All)
		{
			XmlNode MyProbeLineNode = _All.SelectSingleNode("ProbeLine");
			if (MyProbeLineNode == null) return PxCore.PxVisionError.VisionNoError;

			XmlNode PGNode = MyProbeLineNode.SelectSingleNode("ProbeLineSet");
			XmlNodeList PropNode = PGNode.SelectNodes("Set");

			ProbeLineSet = new List<PxProbeLineSet>();
			int Count = PropNode.Count;

			if (Count > GetMaxCount) Count = GetMaxCount;

			try
			{
				for (int i = 0; i < Count; i++)
				{
					PxProbeLineSet Set = new PxProbeLineSet();

					Set.StartX = PxGeneral.GetElementDset(PropNode[i], "StartX");
					Set.StartY = PxGeneral.GetElementDset(PropNode[i], "StartY");
					Set.Width = PxGeneral.GetElementDset(PropNode[i], "Width");
					Set.EndX = PxGeneral.GetElementDset(PropNode[i], "EndX");
					Set.EndY = PxGeneral.GetElementDset(PropNode[i], "EndY");
					Set.ProbePar.PixelNoise = PxGeneral.GetElementIset(PropNode[i], "PixelNoise");
					Set.ProbePar.PixelPressure = PxGeneral.GetElementIset(PropNode[i], "PixelPressure");
					Set.ProbePar.GrayValue = PxGeneral.GetElementBset(PropNode[i], "GrayValue");
					Set.ProbePar.Dark = PxGeneral.GetElementBoolset(PropNode[i], "Dark");

					ProbeLineSet.Add(Set);
				}
			}
			catch
			{
				return PxCore.PxVisionError.CfgLoadError;
			}

			return PxCore.PxVisionError.VisionNoError;
		}

		/// <summary>
		/// Writes one Set element per set with its values as attributes: doubles through the core's
		/// NewProvider, and the other values with the default ToString.
		/// </summary>
		public XmlElement GetConfig(XmlDocument _Doc)
		{
			XmlElement My = _Doc.CreateElement("ProbeLine");
			XmlElement PG = _Doc.CreateElement("ProbeLineSet");

			for (int i = 0; i < ProbeLineSet.Count; i++)
			{
				XmlElement Set = _Doc.CreateElement("Set");

				Set.SetAttribute("StartX", ProbeLineSet[i].StartX.ToString(MyPxCore.NewProvider));
				Set.SetAttribute("StartY", ProbeLineSet[i].StartY.ToString(MyPxCore.NewProvider));
				Set.SetAttribute("Width", ProbeLineSet[i].Width.ToString(MyPxCore.NewProvider));
				Set.SetAttribute("EndX", ProbeLineSet[i].EndX.ToString(MyPxCore.NewProvider));
				Set.SetAttribute("EndY", ProbeLineSet[i].EndY.ToString(MyPxCore.NewProvider));

				Set.SetAttribute("PixelNoise", ProbeLineSet[i].ProbePar.PixelNoise.ToString());
				Set.SetAttribute("PixelPressure", ProbeLineSet[i].ProbePar.PixelPressure.ToString());
				Set.SetAttribute("Dark", ProbeLineSet[i].ProbePar.Dark.ToString());
				Set.SetAttribute("GrayValue", ProbeLineSet[i].ProbePar.GrayValue.ToString());

				PG.AppendChild(Set);
			}

			My.AppendChild(PG);

			return My;
		}
		#endregion

		#region Acquisition
		private void _GetMeasure(Image<Gray, byte> _GrayImage, int _ProbeIndex)
		{

			// The two pixel lists pair by index: probe i runs from the i-th base pixel toward the
			// i-th opening pixel.
			Point[] basePoints = ProbeLineSet[_ProbeIndex].GetBaseInterpolationPoints();
			Point[] openingPoints = ProbeLineSet[_ProbeIndex].GetOpeningInterpolationPoints();

			PxProbePar par = _GetPar(_ProbeIndex);
			Point pEad;
			Point pBase = new Point(0, 0);

			Point pResult = new Point(0, 0);
			double minDistance = double.MaxValue;
			// totCircle ends up as the shorter list's length, so unmatched pixels of the longer
			// list are never probed. For example, 200 base pixels and 198 opening pixels give 198
			// probes.
			int totCircle = basePoints.Length;

			if (basePoints.Length > openingPoints.Length) totCircle = openingPoints.Length;

			if (openingPoints.Length > basePoints.Length) totCircle = basePoints.Length;


			for (int i = 0; i < totCircle; i++)
			{
				par.StartPoint = basePoints[i];
				par.EndPoint = openingPoints[i];

				bool Ok = MyPxCore.MyPxProbe.ProbeAcq(_GrayImage, par, out pEad);
				// A failed probe only skips its pair; the set fails only when every pair fails.
				if (!Ok) continue;

				double LinsBase = PxGeometry.GetLineLength(basePoints[i], pEad);

				// Distance is measured from each probe's own base pixel, so the winner is the edge
				// found after the shortest walk. The strict less-than keeps the earlier pair on
				// ties.
				if (LinsBase < minDistance)
				{
					minDistance = LinsBase;
					pResult = new Point(pEad.X, pEad.Y);
					pBase = new Point(basePoints[i].X, basePoints[i].Y);
				}
			}
			// If minDistance is still at its starting value, no probe found an edge, and GetOk
			// stays false.
			if (minDistance == double.MaxValue) return;

			ProbeLineSet[_ProbeIndex].GetOk = true;
			ProbeLineSet[_ProbeIndex].ProbeAcqPointX = pResult.X;
			ProbeLineSet[_ProbeIndex].ProbeAcqPointY = pResult.Y;
			// MiddlePoint receives the base pixel that the winning probe started from.
			ProbeLineSet[_ProbeIndex].MiddlePoint = new PointF(pBase.X, pBase.Y);

			double X, Y;

			PxGeneral.NormalizeToCameraCenter(pResult.X, pResult.Y, out X, out Y);
			ProbeLineSet[_ProbeIndex].XpixelCenterCameraDistance = X;
			ProbeLineSet[_ProbeIndex].YpixelCenterCameraDistance = Y;
		}

		/// <summary>
		/// The start point set here is replaced for every pair in _GetMeasure, so only the
		/// threshold, dark flag and run-length counts carry through.
		/// </summary>
		private PxProbePar _GetPar(int _ProbeIndex)
		{
			PxProbePar Par = new PxProbePar();
			Par.StartPoint = new Point((int)ProbeLineSet[_ProbeIndex].StartX, (int)ProbeLineSet[_ProbeIndex].StartY);

			Par.GrayValue = ProbeLineSet[_ProbeIndex].ProbePar.GrayValue;
			Par.PixelNoise = ProbeLineSet[_ProbeIndex].ProbePar.PixelNoise;
			Par.PixelPressure = ProbeLineSet[_ProbeIndex].ProbePar.PixelPressure;
			Par.Dark = ProbeLineSet[_ProbeIndex].ProbePar.Dark;

			return Par;
		}
		#endregion Acquisition

		#region Member functions for acquisition

		public PxProbeLineSet[] GetProbeLine(Mat Source)
		{
			// Returns null, not an empty array, when no set is configured.
			if (ProbeLineSet.Count == 0) return null;

			// The using statement's body is the whole for loop, so the gray image is disposed only
			// after every set is measured.
			using (Image<Gray, byte> GrayImage = Source.ToImage<Gray, byte>(false))

			for (int i = 0; i < ProbeLineSet.Count; i++)
			{
				// Clearing GetOk first marks the previous point as no result, so a failed set does
				// not keep old coordinates.
				ProbeLineSet[i].GetOk = false;
				_GetMeasure(GrayImage, i);
				if (ProbeLineSet[i].GetOk) ProbeLineSet[i].TotalAcqOk++; else ProbeLineSet[i].TotalAcqErr++;

			}

			// The array holds the same set objects as the list, so later passes change what
			// callers see through it.
			return ProbeLineSet.ToArray();

		}
		#endregion Member functions for acquisition

	}
}
