using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

using Emgu.CV;
using Emgu.CV.Structure;

using PxVisionUtility;

namespace NorreVo
{
    /// <summary>
    /// Class for MarkGapCrissCross methods handling
    /// </summary>
    public class PxGapCrossSection : PxCore.CfgI
    {

        /// <summary>
        /// Read-Only MaxCount
        /// </summary>
        public int GetMaxCount
        {
            // Caps how many GapCrossSection sets LoadConfig reads.
            get
            {
                return (10);
            }
        }

        /// <summary>
        /// Vector of Cross sections
        /// </summary>
        public List<PxGapCrossSectionSet> GapCrossSectionSet = new List<PxGapCrossSectionSet>();

        private readonly PxCore MyPxCore;
        /// <summary>
        /// These fields are shared scratch state for one section measurement at a time. _TestLen
        /// writes them and _RegData copies them out, so two measurements must not run at the same
        /// time.
        /// </summary>
        private double _MeasureMin;
        private double _MeasureMax;
        private PointF _MinBaseIntersectionPoint;
        private PointF _MinOpeningIntersectionPoint;
        private PointF _MaxBaseIntersectionPoint;
        private PointF _MaxOpeningIntersectionPoint;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="_MyPxCore">Px Core Reference</param>
        public PxGapCrossSection(PxCore _MyPxCore)
        {
            MyPxCore = _MyPxCore;
            SetDefault();                                                                   // Set everything to default
            MyPxCore.TypesAcq.Add(this);                                                    // Add this Class reference to be used to load/save/get from Vision CFG
        }


        /// <summary>
        /// General Function to be used by the program It will get the measure of all the Cross Sections
        /// </summary>
        /// <returns>Vector of the data type PxGapCrossSectionSet</returns>
        public PxGapCrossSectionSet[] GetGapCrossSection(Mat Source)
        {
            // As with the circle fit, nothing configured returns null rather than an empty array.
            if (GapCrossSectionSet.Count == 0) return null;
            for (int I = 0; I < GapCrossSectionSet.Count; I++)
            {
                // This GetOk is reset per section before measuring. _RegData is the only place
                // shown that sets it true.
                GapCrossSectionSet[I].GetOk = false;
                _GetMeasure(Source,I);
                if (GapCrossSectionSet[I].GetOk) 
                    GapCrossSectionSet[I].TotalAcqOk++;
                else
                    GapCrossSectionSet[I].TotalAcqErr++;
            }
            return (GapCrossSectionSet.ToArray());
        }

        /// <summary>
        /// Function that set the default parameters
        /// </summary>
        public void SetDefault()
        {

        }

        /// <summary>
        /// Function to load data from the file
        /// </summary>
        /// <param name="_All">File containing the data</param>
        /// <returns>Error: Any error</returns>
        public PxCore.PxVisionError LoadConfig(XmlNode _All)
        {
            XmlNode XMarkGapCross;
            XmlNode XMarkGapCrossSet;
            XmlNodeList XMarkGapCrossSetList;
            int ListCount;

            // A missing GapCrossSection or GapCrossSectionSet node throws here, because this is
            // outside the try block.
            XMarkGapCross = _All.SelectSingleNode("GapCrossSection");
            XMarkGapCrossSet = XMarkGapCross.SelectSingleNode("GapCrossSectionSet");
            XMarkGapCrossSetList = XMarkGapCrossSet.SelectNodes("Set");
            GapCrossSectionSet = new List<PxGapCrossSectionSet>();

            ListCount = XMarkGapCrossSetList.Count;
            if (ListCount > GetMaxCount)
                ListCount = GetMaxCount;
            try
            {
                for (int I = 0; I < ListCount; I++)
                {
                    PxGapCrossSectionSet O = new PxGapCrossSectionSet();
                    O.StartX = PxGeneral.GetElementDset(XMarkGapCrossSetList[I], "StartX");
                    O.StartY = PxGeneral.GetElementDset(XMarkGapCrossSetList[I], "StartY");
                    O.EndX = PxGeneral.GetElementDset(XMarkGapCrossSetList[I], "EndX");
                    O.EndY = PxGeneral.GetElementDset(XMarkGapCrossSetList[I], "EndY");
                    O.Inside = PxGeneral.GetElementBoolset(XMarkGapCrossSetList[I], "Inside");
                    O.GapMinValue = PxGeneral.GetElementDset(XMarkGapCrossSetList[I], "GapMinValue");
                    O.Width = PxGeneral.GetElementIset(XMarkGapCrossSetList[I], "Width");
                    O.ProbePar.PixelNoise = PxGeneral.GetElementIset(XMarkGapCrossSetList[I], "PixelNoise");
                    // The two probes of one measurement use different pressures: high for the
                    // first edge and low for the second.
                    O.PixelPressureHigh = PxGeneral.GetElementIset(XMarkGapCrossSetList[I], "PixelPressureHigh");
                    O.PixelPressureLow = PxGeneral.GetElementIset(XMarkGapCrossSetList[I], "PixelPressureLow");
                    O.ProbePar.GrayValue = PxGeneral.GetElementBset(XMarkGapCrossSetList[I], "GrayValue");
                    O.ProbePar.Dark = PxGeneral.GetElementBoolset(XMarkGapCrossSetList[I], "Dark");

                    GapCrossSectionSet.Add(O);
                }
            }
            catch 
            {
                return (PxCore.PxVisionError.CfgLoadError);
            }


            return (PxCore.PxVisionError.VisionNoError);
        }

        /// <summary>
        /// Function to the get the data from the class in a XmlElement(Xml) format
        /// </summary>
        /// <param name="_Doc">XmlDocument doc from the caller</param>
        /// <returns>The configuration in XmlElement format</returns>
        public XmlElement GetConfig(XmlDocument _Doc)
        {

            XmlElement XMarkGapCross = _Doc.CreateElement("GapCrossSection");

            XmlElement XMarkGapCrossSet = _Doc.CreateElement("GapCrossSectionSet");

            for (int j = 0; j < GapCrossSectionSet.Count; j++)
            {
                XmlElement XMarkGapCrossSetElement = _Doc.CreateElement("Set");
                XMarkGapCrossSetElement.SetAttribute("StartX", GapCrossSectionSet[j].StartX.ToString(MyPxCore.NewProvider));
                XMarkGapCrossSetElement.SetAttribute("StartY", GapCrossSectionSet[j].StartY.ToString(MyPxCore.NewProvider));
                XMarkGapCrossSetElement.SetAttribute("EndX", GapCrossSectionSet[j].EndX.ToString(MyPxCore.NewProvider));
                XMarkGapCrossSetElement.SetAttribute("EndY", GapCrossSectionSet[j].EndY.ToString(MyPxCore.NewProvider));
                XMarkGapCrossSetElement.SetAttribute("Width", GapCrossSectionSet[j].Width.ToString(MyPxCore.NewProvider));
                XMarkGapCrossSetElement.SetAttribute("GapMinValue", GapCrossSectionSet[j].GapMinValue.ToString(MyPxCore.NewProvider));
                XMarkGapCrossSetElement.SetAttribute("Inside", GapCrossSectionSet[j].Inside.ToString());
                XMarkGapCrossSetElement.SetAttribute("PixelNoise", GapCrossSectionSet[j].ProbePar.PixelNoise.ToString());
                XMarkGapCrossSetElement.SetAttribute("PixelPressureHigh", GapCrossSectionSet[j].PixelPressureHigh.ToString());
                XMarkGapCrossSetElement.SetAttribute("PixelPressureLow", GapCrossSectionSet[j].PixelPressureLow.ToString());
                XMarkGapCrossSetElement.SetAttribute("Dark", GapCrossSectionSet[j].ProbePar.Dark.ToString());
                XMarkGapCrossSetElement.SetAttribute("GrayValue", GapCrossSectionSet[j].ProbePar.GrayValue.ToString());
                XMarkGapCrossSet.AppendChild(XMarkGapCrossSetElement);
            }
            XMarkGapCross.AppendChild(XMarkGapCrossSet);
            return (XMarkGapCross);
        }


        /// <summary>
        /// Main function to get the measure of a Cross section
        /// </summary>
        /// <param name="_Source">Source Image</param>
        /// <param name="_CrossSectionIndex">Which of the cross sections should get the data</param>
        private void _GetMeasure(Mat _Source, int _CrossSectionIndex)
        {
            // Inside probes run between the end points from both directions. Outside probes run
            // from the middle line outward to each side.
            if (GapCrossSectionSet[_CrossSectionIndex].Inside)                      
                _GetInsideCross(_Source, _CrossSectionIndex);
            else
                _GetOutsideCross(_Source, _CrossSectionIndex);
        }

        /// <summary>
        /// Function that get a structure PxProbePar which containg the parameters for an acquistion
        /// </summary>
        /// <param name="_CrossSectionIndex">Which of the cross sections should get the data</param>
        /// <returns>structure PxProbePar</returns>
        private PxProbePar _GetPar(int _CrossSectionIndex)
        {
            PxProbePar P= new PxProbePar();
            P.GrayValue = GapCrossSectionSet[_CrossSectionIndex].ProbePar.GrayValue;
            P.PixelNoise = GapCrossSectionSet[_CrossSectionIndex].ProbePar.PixelNoise;
            P.PixelPressure = GapCrossSectionSet[_CrossSectionIndex].ProbePar.PixelPressure;
            P.Dark = GapCrossSectionSet[_CrossSectionIndex].ProbePar.Dark;
            return (P);
        }

        /// <summary>
        /// Function that get the measure from a outside cross section
        /// </summary>
        /// <param name="_Source">Source Image</param>
        /// <param name="_CrossSectionIndex">Which of the cross sections should get the data</param>
        private void _GetOutsideCross(Mat _Source, int _CrossSectionIndex)
        {
            // The same Par object is reused for both probes. Each probe must therefore set every
            // field it relies on.
            PxProbePar Par = _GetPar(_CrossSectionIndex);                                        // Get the parameters
            Point FoundPointA;                                                                  // Hold the point found
            Point FoundPointB;
            Point[] Points;                                                                     // Holds the points that should be acquired
            Point[] StartPoints;
            Point[] EndPoints;
            GapCrossSectionSet[_CrossSectionIndex].GetInterpolationPoint(out StartPoints, out EndPoints);

            Point[] SectionPoints = GapCrossSectionSet[_CrossSectionIndex].GetMiddleLinePoints();
            Points = PxGeneral.GetInterpolationPoints(SectionPoints[0].X, SectionPoints[0].Y,
                                                      SectionPoints[1].X, SectionPoints[1].Y,
                                                      true);

            int Count = StartPoints.Length; 
            if (Points.Length < StartPoints.Length)                                             // Find the lowest number, it will be the number of acquisitions to be done 
                Count = Points.Length;
            if (Count > EndPoints.Length) 
                Count = EndPoints.Length;

            Image<Gray, byte> GrayImage = _Source.ToImage<Gray, byte>(false);                            // Convert the image so that FindMyPxProbe can be used
            // The extremes are reset per section. If no pair passes, they stay MaxValue and
            // MinValue, and GetOk false then marks both measures as missing.
            _MeasureMin = double.MaxValue;                                                      // Temporary variables to know what the smallest and the biggest measure was
            _MeasureMax = double.MinValue;
            for (int I = 0; I < Count; I++)                                                     // Do the number of acquisitions in the count
            {
                Par.StartPoint = new Point(Points[I].X, Points[I].Y);                           // Set the Center point and get the start and end point for acq

                // Probe A runs from the middle line toward the start side using the high pressure.
                Par.EndPoint = new Point(StartPoints[I].X, StartPoints[I].Y);
                Par.PixelPressure = GapCrossSectionSet[_CrossSectionIndex].PixelPressureHigh;
                bool PointOk = MyPxCore.MyPxProbe.ProbeAcq(GrayImage, Par, out FoundPointA);               // Try to find the PxProbe, if not found continue
                if (!PointOk)
                {
                    continue;
                }

                // Probe B keeps the same start point on the middle line and only changes the end
                // point and pressure.
                Par.PixelPressure = GapCrossSectionSet[_CrossSectionIndex].PixelPressureLow;
                Par.EndPoint = new Point(EndPoints[I].X, EndPoints[I].Y);
                PointOk = MyPxCore.MyPxProbe.ProbeAcq(GrayImage, Par, out FoundPointB);                      // Try to the other side
                if (!PointOk)
                {
                    continue;
                }

                _TestLen(_CrossSectionIndex, FoundPointA, FoundPointB);
            }
            // This is called even when no sample was accepted. GetOk is then left false.
            _RegData(_CrossSectionIndex);
        }

        /// <summary>
        /// Function that Register the found value into the class variables
        /// </summary>
        /// <param name="_CrossSectionIndex">Which of the cross sections should get the data</param>
        private void _RegData(int _CrossSectionIndex)
        {
            GapCrossSectionSet[_CrossSectionIndex].MeasureMax = _MeasureMax;
            GapCrossSectionSet[_CrossSectionIndex].MeasureMin = _MeasureMin;
            // Copies the scratch points into the set. If nothing was accepted, these still hold
            // points from an earlier section or an earlier image, and GetOk false clears them.
            GapCrossSectionSet[_CrossSectionIndex].MinBaseIntersectionPoint = new PointF(_MinBaseIntersectionPoint.X, _MinBaseIntersectionPoint.Y);
            GapCrossSectionSet[_CrossSectionIndex].MinOpeningIntersectionPoint = new PointF(_MinOpeningIntersectionPoint.X, _MinOpeningIntersectionPoint.Y);
            GapCrossSectionSet[_CrossSectionIndex].MaxBaseIntersectionPoint = new PointF(_MaxBaseIntersectionPoint.X, _MaxBaseIntersectionPoint.Y);
            GapCrossSectionSet[_CrossSectionIndex].MaxOpeningIntersectionPoint = new PointF(_MaxOpeningIntersectionPoint.X, _MaxOpeningIntersectionPoint.Y);
            GapCrossSectionSet[_CrossSectionIndex].GetOk = (_MeasureMin <= _MeasureMax);
        }

        /// <summary>
        /// Function that get the measure from a inside cross sections
        /// </summary>
        /// <param name="_Source">Source Image</param>
        /// <param name="_CrossSectionIndex">Which of the cross sections should get the data</param>
        private void _GetInsideCross(Mat _Source, int _CrossSectionIndex)
        {
            PxProbePar Par = _GetPar(_CrossSectionIndex);                                        // Get the parameters from the cross sections
            Point FoundPointA;                                                                  // Hold the point found
            Point FoundPointB;
            Point[] StartPoints;
            Point[] EndPoints;
            GapCrossSectionSet[_CrossSectionIndex].GetInterpolationPoint(out StartPoints, out EndPoints);
            // Uses the shorter of the two lists so both indices stay in range.
            int Count = StartPoints.Length;                                                     // How many acquisitions need to be done?
            if (StartPoints.Length > EndPoints.Length)
                Count = EndPoints.Length;
            _MeasureMin = double.MaxValue;                                                      // Temporary variables to know what the smallest and the biggest measure was
            _MeasureMax = double.MinValue;
            Image<Gray, byte> GrayImage = _Source.ToImage<Gray, byte>(false);                             // Convert the image so that FindMyPxProbe can be used            
            for (int I = 0; I < Count; I++)                                                     // Do the number of acquisitions in the count
            {

                Par.StartPoint = new Point(StartPoints[I].X, StartPoints[I].Y);
                Par.EndPoint = new Point(EndPoints[I].X, EndPoints[I].Y);
                Par.PixelPressure = GapCrossSectionSet[_CrossSectionIndex].PixelPressureHigh;
                bool PointOk = MyPxCore.MyPxProbe.ProbeAcq(GrayImage, Par, out FoundPointA);
                if (!PointOk)
                {
                    continue;
                }

                // The second probe runs the same line in reverse, so each side's edge is found
                // from the opposite end.
                Par.StartPoint = new Point(EndPoints[I].X, EndPoints[I].Y);
                Par.EndPoint = new Point(StartPoints[I].X, StartPoints[I].Y);
                Par.PixelPressure = GapCrossSectionSet[_CrossSectionIndex].PixelPressureLow;
                PointOk = MyPxCore.MyPxProbe.ProbeAcq(GrayImage, Par, out FoundPointB);
                if (!PointOk)
                {
                    continue;
                }

                _TestLen(_CrossSectionIndex, FoundPointA, FoundPointB);
            }
            _RegData(_CrossSectionIndex);
        }

        /// <summary>
        /// Function that test if the length found is valid 
        /// </summary>
        /// <param name="_CrossSectionIndex">Which of the cross sections should get the data</param>
        /// <param name="_Start">Start point</param>
        /// <param name="_End">End point</param>
        private void _TestLen(int _CrossSectionIndex, System.Drawing.Point _Start, System.Drawing.Point _End)
        {
            // The gap is the distance between the two edge points.
            double Output = PxGeometry.GetLineLength(_Start.X, _Start.Y, _End.X, _End.Y);
            // A length equal to GapMinValue is rejected as well. Rejected samples change neither
            // the minimum nor the maximum.
            if (Output <= GapCrossSectionSet[_CrossSectionIndex].GapMinValue)              // If value is bellow of minimum
                return;
            // The checks are not exclusive. The first accepted sample sets both the minimum and
            // maximum and their point pairs.
            if (Output < _MeasureMin)
            {
                _MeasureMin = Output;
                _MinBaseIntersectionPoint = new PointF(_Start.X, _Start.Y);
                _MinOpeningIntersectionPoint = new PointF(_End.X, _End.Y);
            }
            if (Output > _MeasureMax)
            {
                _MeasureMax = Output;
                _MaxBaseIntersectionPoint = new PointF(_Start.X, _Start.Y);
                _MaxOpeningIntersectionPoint = new PointF(_End.X, _End.Y);
            }
        }
    }
}
