using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

using Emgu.CV;
using Emgu.CV.Structure;

using static NorreVo.PxCore;
using PxVisionUtility;

namespace NorreVo
{
    /// <summary>
    /// Class for FitCirce
    /// </summary>
    public class PxFitCircle : CfgI
    {

        /// <summary>
        /// Read-Only MaxCount
        /// </summary>
        public int GetMaxCount
        {
            // Both LoadConfig methods cap the number of sets read at this value. Any extra "Set"
            // nodes in the file are ignored without an error.
            get
            {
                return (10);
            }
        }

        /// <summary>
        /// List of Circles
        /// </summary>
        public List<PxFitCircleSet> FitCircleSet = new List<PxFitCircleSet>();

        private readonly PxCore MyPxCore;

        /// <summary>
        /// Default cstr
        /// </summary>
        /// <param name="_MyPxCore">Px Core Reference</param>
        public PxFitCircle(PxCore _MyPxCore)
        {
            MyPxCore = _MyPxCore;
            SetDefault();                                                            // Set all to Default
            MyPxCore.TypesAcq.Add(this);                                             // Add this Class reference to be used to load/save/get from Vision CFG
        }

        /// <summary>
        /// Loads measurment circle configuration from vision config file
        /// </summary>
        /// <param name="_All">XmlNode to the acquisition data</param>
        /// <returns>Error: -1 if error</returns>
        public PxVisionError LoadConfig(XmlNode _All)
        {
            XmlNode XFitCircle;
            XmlNode XFitCircleSet;
            XmlNodeList XFitCircleSetList;
            int ListCount;

            // SelectSingleNode returns null when a node is missing. These three lines are outside
            // the try block, so a missing FitCircle or FitCircleSet node throws instead of
            // returning CfgLoadError.
            XFitCircle = _All.SelectSingleNode("FitCircle");
            XFitCircleSet = XFitCircle.SelectSingleNode("FitCircleSet");
            XFitCircleSetList = XFitCircleSet.SelectNodes("Set");
            // The list is replaced before parsing. If a later set fails, the sets already parsed
            // stay in the list, and CfgLoadError is returned anyway.
            FitCircleSet = new List<PxFitCircleSet>();

            ListCount = XFitCircleSetList.Count;
            // Example: 14 "Set" nodes in the file with a cap of 10 gives ListCount = 10. Only the
            // first ten sets in document order are loaded.
            if (ListCount > GetMaxCount)
                ListCount = GetMaxCount;
            try
            {
                for (int I = 0; I < ListCount; I++)                                             // For every Circle in the config file
                {
                    // Each new set starts with the constructor defaults. The property setters then
                    // clamp what is read, for example StepAngle to at least 0.1 and TypeMethod to
                    // 0 or 1.
                    PxFitCircleSet O = new PxFitCircleSet();
                    O.CenterX = PxGeneral.GetElementDset(XFitCircleSetList[I], "CenterX");              // Get the X center
                    O.CenterY = PxGeneral.GetElementDset(XFitCircleSetList[I], "CenterY");              // Get the Y center
                    O.ExternalRadius = PxGeneral.GetElementDset(XFitCircleSetList[I], "ExternalRadius");// Get the External Radius
                    O.InternalRadius = PxGeneral.GetElementDset(XFitCircleSetList[I], "InternalRadius");// Get the Intermal Radius
                    O.StartAngle = PxGeneral.GetElementDset(XFitCircleSetList[I], "StartAngle");        // Get the Start Angle
                    O.EndAngle = PxGeneral.GetElementDset(XFitCircleSetList[I], "EndAngle");            // Get the End Angle
                    O.StepAngle = PxGeneral.GetElementDset(XFitCircleSetList[I], "StepAngle");          // Get the StepAngle
                    O.AcqDirection = PxGeneral.GetElementIset(XFitCircleSetList[I], "AcqDirection");    // Get the acquisition direction
                    O.TypeMethod = PxGeneral.GetElementIset(XFitCircleSetList[I], "TypeMethod");        // Get the Method
                    O.ProbePar.PixelNoise = PxGeneral.GetElementIset(XFitCircleSetList[I], "PixelNoise");
                    O.ProbePar.PixelPressure = PxGeneral.GetElementIset(XFitCircleSetList[I], "PixelPressure");
                    // PixelPressure is read here as a single value. The gap section instead stores
                    // a high and a low pressure outside ProbePar.
                    O.ProbePar.GrayValue = PxGeneral.GetElementBset(XFitCircleSetList[I], "GrayValue");
                    O.ProbePar.Dark = PxGeneral.GetElementBoolset(XFitCircleSetList[I], "Dark");
                    FitCircleSet.Add(O);
                }
            }
            catch
            {
                return PxVisionError.CfgLoadError;
            }
            return PxVisionError.VisionNoError;
        }

        /// <summary>
        /// Function that returns with the FitCircles data in a XMLElement format
        /// </summary>
        /// <returns>Xml Element Formmated data</returns>
        public XmlElement GetConfig(XmlDocument _Doc)
        {
            XmlElement XFitCircle = _Doc.CreateElement("FitCircle");

            XmlElement XFitCircleSet = _Doc.CreateElement("FitCircleSet");

            // The order of the attributes does not matter. LoadConfig reads each value by name, so
            // this output can be loaded back.
            for (int j = 0; j < FitCircleSet.Count; j++)
            {
                XmlElement XFitCircleSetElement = _Doc.CreateElement("Set");
                // Doubles are written with the core's provider so that the decimal separator is
                // fixed and the file reads back the same way on any machine. Integers and bools
                // are written with plain ToString.
                XFitCircleSetElement.SetAttribute("CenterX", FitCircleSet[j].CenterX.ToString(MyPxCore.NewProvider));
                XFitCircleSetElement.SetAttribute("CenterY", FitCircleSet[j].CenterY.ToString(MyPxCore.NewProvider));
                XFitCircleSetElement.SetAttribute("ExternalRadius", FitCircleSet[j].ExternalRadius.ToString(MyPxCore.NewProvider));
                XFitCircleSetElement.SetAttribute("InternalRadius", FitCircleSet[j].InternalRadius.ToString(MyPxCore.NewProvider));
                XFitCircleSetElement.SetAttribute("StartAngle", FitCircleSet[j].StartAngle.ToString(MyPxCore.NewProvider));
                XFitCircleSetElement.SetAttribute("EndAngle", FitCircleSet[j].EndAngle.ToString(MyPxCore.NewProvider));
                XFitCircleSetElement.SetAttribute("AcqDirection", FitCircleSet[j].AcqDirection.ToString());
                XFitCircleSetElement.SetAttribute("TypeMethod", FitCircleSet[j].TypeMethod.ToString());
                XFitCircleSetElement.SetAttribute("StepAngle", FitCircleSet[j].StepAngle.ToString(MyPxCore.NewProvider));
                XFitCircleSetElement.SetAttribute("PixelNoise", FitCircleSet[j].ProbePar.PixelNoise.ToString());
                XFitCircleSetElement.SetAttribute("PixelPressure", FitCircleSet[j].ProbePar.PixelPressure.ToString());
                XFitCircleSetElement.SetAttribute("Dark", FitCircleSet[j].ProbePar.Dark.ToString());
                XFitCircleSetElement.SetAttribute("GrayValue", FitCircleSet[j].ProbePar.GrayValue.ToString());
                XFitCircleSet.AppendChild(XFitCircleSetElement);
            }
            XFitCircle.AppendChild(XFitCircleSet);
            return (XFitCircle);
        }

        /// <summary>
        /// Function that get the default parameters
        /// </summary>
        public void SetDefault()
        {
        }

        #region "Private Functions"

        /// <summary>
        /// Function that returns the point vector with the points that will be interpolated
        /// </summary>
        /// <param name="_ProbeIndex">Index of the FitCircle set</param>
        /// <param name="_External">External Points</param>
        /// <param name="_Internal">Internal Points</param>
        private void _GetPoints(int _ProbeIndex, out List<Point> _External, out List<Point> _Internal)
        {
            // Builds one probe line per angle step. Each line runs between the inner and outer
            // radius, and the two lists stay index-aligned: entry k of _External pairs with entry
            // k of _Internal.
            Double I;
            double InternalAngle;
            double ExternalAngle;
            _External = new List<Point>();
            _Internal = new List<Point>();
            InternalAngle = FitCircleSet[_ProbeIndex].StartAngle;
            ExternalAngle = FitCircleSet[_ProbeIndex].EndAngle;
            // The angles are swapped so the loop always runs upward whatever the configured order.
            // Consumers flip the start and end fit points back to match.
            if (InternalAngle > ExternalAngle)
            {
                InternalAngle = FitCircleSet[_ProbeIndex].EndAngle;
                ExternalAngle = FitCircleSet[_ProbeIndex].StartAngle;
            }
            // The end angle is included only if it falls exactly on a step. Example: 0 to 300 with
            // a step of 1 gives 301 angles. Because the sum is floating point, a fractional step
            // can drift and drop the last angle.
            for (I = InternalAngle; I <= ExternalAngle; I += FitCircleSet[_ProbeIndex].StepAngle)
            {
                double X = FitCircleSet[_ProbeIndex].CenterX + FitCircleSet[_ProbeIndex].InternalRadius * Math.Cos(I * Math.PI / 180);
                double Y = FitCircleSet[_ProbeIndex].CenterY + FitCircleSet[_ProbeIndex].InternalRadius * Math.Sin(I * Math.PI / 180);
                // With AcqDirection 0, each probe starts on the internal radius side. With 1, the
                // roles swap and probing starts from the external radius.
                if (FitCircleSet[_ProbeIndex].AcqDirection == 0)
                    _Internal.Add(new Point(Convert.ToInt32(X), Convert.ToInt32(Y)));
                else
                    _External.Add(new Point(Convert.ToInt32(X), Convert.ToInt32(Y)));

                X = FitCircleSet[_ProbeIndex].CenterX + FitCircleSet[_ProbeIndex].ExternalRadius * Math.Cos(I * Math.PI / 180);
                Y = FitCircleSet[_ProbeIndex].CenterY + FitCircleSet[_ProbeIndex].ExternalRadius * Math.Sin(I * Math.PI / 180);
                if (FitCircleSet[_ProbeIndex].AcqDirection == 0)
                    _External.Add(new Point(Convert.ToInt32(X), Convert.ToInt32(Y)));
                else
                    _Internal.Add(new Point(Convert.ToInt32(X), Convert.ToInt32(Y)));

            }
        }

        /// <summary>
        /// Function that return a ProbePar structure with the correct the ProbePar structure to be acquired
        /// </summary>
        /// <param name="_ProbeIndex">Index of the FitCircle set</param>
        /// <returns>Acquisition Parammeters</returns>
        private PxProbePar _GetPar(int _ProbeIndex)
        {
            // Returns a new object rather than the stored ProbePar. Callers then set StartPoint,
            // EndPoint and PixelPressure on it without changing the configuration.
            PxProbePar P = new PxProbePar();
            P.GrayValue = FitCircleSet[_ProbeIndex].ProbePar.GrayValue;
            P.PixelNoise = FitCircleSet[_ProbeIndex].ProbePar.PixelNoise;
            P.PixelPressure = FitCircleSet[_ProbeIndex].ProbePar.PixelPressure;
            P.Dark = FitCircleSet[_ProbeIndex].ProbePar.Dark;
            return (P);
        }

        /// <summary>
        /// Main function to get the circle values
        /// </summary>
        /// <param name="_GrayImage">Source Image</param>
        /// <param name="_ProbeIndex">Index of the FitCircle set</param>
        private void _GetFitCircle(
                                    Image<Gray, byte> _GrayImage,
                                    int _ProbeIndex)
        {

            // This method leaves GetOk false on any early return. The caller has already cleared
            // it, and that clear sets the fit values to double.MinValue.
            List<Point> External;                                      // Points of the External Radius
            List<Point> Internal;                                      // Points Of the Internal Radius
            _GetPoints(_ProbeIndex, out External, out Internal);        // Get the vector of points of the External and Internal Radius

            PxProbePar Par = _GetPar(_ProbeIndex);                      // Get the acq parameter

            List<PointF> EdgePoint = new List<PointF>();
            Point FoundPoint;                                          // Point found by the acquisition
            bool PointOk;                                              // if the acquisition was ok
            // double.MinValue is the "not found" marker. The Fit setters skip it when updating the
            // min/max statistics.
            double TmpRadius = double.MinValue;                        // Temporary variables
            double TmpCenterY = double.MinValue;                       //
            double TmpCenterX = double.MinValue;                       //
            PointF FitStartPoint = new PointF();                       // Temporary Start Fit Circle Point
            PointF FitEndPoint = new PointF();                         // Temporary End Fit Circle Point
            int PointsCount = External.Count;

            // Both lists have the same count, so checking one is enough. Method 1 needs at least
            // three points for its three probe indices.
            if (PointsCount < 3) return;                                 // At least three points are needed for some methods

            switch (FitCircleSet[_ProbeIndex].TypeMethod)                   // Depending on the method used
            {
                case 0:
                    for (int I = 0; I < PointsCount; I++)                    // Get all the points
                    {
                        Par.StartPoint = External[I];
                        Par.EndPoint = Internal[I];
                        PointOk = MyPxCore.MyPxProbe.ProbeAcq(_GrayImage, Par, out FoundPoint);
                        if (!PointOk)                                   // If point not found
                        {
                            continue;
                        }
                        else                                            // If found copy to the vector
                            EdgePoint.Add(new PointF(FoundPoint.X, FoundPoint.Y));
                    }

                    // A probe that misses only drops that one point. The fit runs on whatever
                    // edges were found.
                    if (EdgePoint.Count < 2) return;                       // At least two points are needed for this method

                    PointOk = PxFit.FitCircle(EdgePoint, out TmpCenterX,out TmpCenterY, out TmpRadius);     // Fit the circle using the radius
                    if (!PointOk) return;

                    // Because _GetPoints always sweeps upward, a reversed configuration means the
                    // last edge point corresponds to StartAngle.
                    if (FitCircleSet[_ProbeIndex].StartAngle > FitCircleSet[_ProbeIndex].EndAngle)         // Save the start and end points
                    {
                        FitStartPoint = EdgePoint[EdgePoint.Count - 1];
                        FitEndPoint = EdgePoint[0];
                    }
                    else
                    {
                        
                        FitStartPoint = EdgePoint[0];
                        FitEndPoint = EdgePoint[EdgePoint.Count - 1];
                    }
                    break;

                case 1:
                    double Diff;                                            // Difference
                    int NewDiff;                                            // new Difference
                    PointF FirstPoint, MiddlePoint, EndPoint;               // 3 points to find the circle
                    // Method 1 probes only three lines: index 0, n/2.66 and 2*n/2.66. Example: 301
                    // points gives indices 0, 113 and 226, so the last point is never used. 2/2.66
                    // is below 1, so the third index always stays in range.
                    Diff = (double)External.Count;                          // start at the beginning
                    Diff = Diff / 2.66;                                     // divide by 2.66 to get 3 different points
                    NewDiff = (int)Diff;                                    // Truncate the number

                    Par.StartPoint = External[0];                           // get the first point
                    Par.EndPoint = Internal[0];
                    PointOk = MyPxCore.MyPxProbe.ProbeAcq(_GrayImage, Par, out FoundPoint);
                    // In this method a single missed probe fails the whole set, unlike the
                    // skip-and-continue behaviour of method 0.
                    if (!PointOk) return;
                    FirstPoint = new PointF(FoundPoint.X, FoundPoint.Y);

                    Par.StartPoint = External[NewDiff];                          // get the second point
                    Par.EndPoint = Internal[NewDiff];
                    PointOk = MyPxCore.MyPxProbe.ProbeAcq(_GrayImage, Par, out FoundPoint);
                    if (!PointOk) return;
                    MiddlePoint = new PointF(FoundPoint.X, FoundPoint.Y);

                    Par.StartPoint = External[NewDiff*2];                           // get the third point
                    Par.EndPoint = Internal[NewDiff*2];
                    PointOk = MyPxCore.MyPxProbe.ProbeAcq(_GrayImage, Par, out FoundPoint);
                    if (!PointOk) return;
                    EndPoint = new PointF(FoundPoint.X, FoundPoint.Y);


                    PointOk = PxGeometry.GetCircleFrom3Points(FirstPoint, MiddlePoint, EndPoint, out TmpCenterX, out TmpCenterY, out TmpRadius);
                    if (!PointOk) return;

                    if (FitCircleSet[_ProbeIndex].StartAngle > FitCircleSet[_ProbeIndex].EndAngle)     
                    {
                        FitStartPoint = EndPoint;
                        FitEndPoint = FirstPoint;
                    }
                    else
                    {

                        FitStartPoint = FirstPoint;
                        FitEndPoint = EndPoint;
                    }



                    break;

            }
            // Reached only on success. Every early return above skips this, so the previous fit
            // points remain in place.
            FitCircleSet[_ProbeIndex].FitStartPoint = FitStartPoint;
            FitCircleSet[_ProbeIndex].FitEndPoint = FitEndPoint;
            FitCircleSet[_ProbeIndex].FitCenterX = TmpCenterX;
            FitCircleSet[_ProbeIndex].FitCenterY = TmpCenterY;
            FitCircleSet[_ProbeIndex].FitRadius = TmpRadius;
            FitCircleSet[_ProbeIndex].GetOk = true;
        }
        #endregion

        /// <summary>
        /// Application block insertion 
        /// </summary>
        /// <param name="Source">Source Image</param>
        /// <returns>detected circles with the detection parameters </returns>
        public PxFitCircleSet[] GetFitCircle(Mat Source)
        {
            // Returns null rather than an empty array when nothing is configured. Callers must
            // handle both cases.
            if (FitCircleSet.Count == 0) return null;
            // The image is converted once per call and shared by all sets.
            using (Image<Gray, byte> GrayImage = Source.ToImage<Gray, byte>(false))
            for (int I = 0; I < FitCircleSet.Count; I++)
            {
                // Clearing GetOk also sets the fit values to double.MinValue, so a failed set
                // never reports stale values from the previous image.
                FitCircleSet[I].GetOk = false;
                _GetFitCircle(GrayImage, I);
                if (FitCircleSet[I].GetOk)
                    FitCircleSet[I].TotalAcqOk++;
                else
                    FitCircleSet[I].TotalAcqErr++;
            }
            // The array holds the live set objects, so later calls change what the caller holds.
            return FitCircleSet.ToArray();
        }


    }

}
