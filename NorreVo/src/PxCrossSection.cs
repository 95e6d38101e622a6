using Emgu.CV;
using PxGeneral = PxVisionUtility.PxGeneral;
using Geometry = PxVisionUtility.PxGeometry;
using System;
using System.Drawing;
using System.Xml;
using System.Collections.Generic;

namespace NorreVo
{
    /// <summary>
    /// Class which implements the acquisition for Cross Section Measurement
    /// </summary>
    public class PxCrossSection:PxCore.CfgI
    {
        #region members definition
        /// <summary>
        /// Private pointer to PxCore superclass
        /// </summary>
        private readonly PxCore MyPxCore;
        /// <summary>
        /// Public List of object define by <see cref="PxCrossSectionSet"/>
        /// </summary>
        public List<PxCrossSectionSet> CrossSectionSet = new List<PxCrossSectionSet>();


        #endregion
        /// <summary>
        /// Constructor: initialize class and call Constructor for public members
        /// </summary>
        /// <param name="_MyPxCore">Pointer to  the PxCore Main class</param>
        public PxCrossSection(PxCore _MyPxCore)
        {
            // Registration in TypesAcq makes PxCore include this module in GetCfg and LoadConfig,
            // in the order the modules were constructed.
            MyPxCore = _MyPxCore;
            SetDefault();
            MyPxCore.TypesAcq.Add(this);
        }

        /// <summary>
        /// Public property to get the maximum number of object configurable
        /// </summary>
        public int GetMaxCount
        { get { return 20; } }

        /// <summary>
        /// Set default configuration
        /// </summary>
        public void SetDefault()
        {
        }

        #region methods
        /// <summary>
        /// Load configuration for cross section measure from XML file
        /// </summary>
        /// <param name="_All">Pointer to XmlNode with all system configuration </param>
        /// <returns></returns>
        public PxCore.PxVisionError LoadConfig(XmlNode _All)
        {
            // A missing CrossSection node is not an error. The current list is kept as it is,
            // which is the empty default list if no configuration was loaded earlier.
            XmlNode _CrossNode = _All.SelectSingleNode("CrossSection");
            if (_CrossNode == null) return PxCore.PxVisionError.VisionNoError;

            // Once a CrossSection node exists, a CrossSectionSet child is required. If it is
            // absent, SelectNodes is called on null and throws outside the try block;
            // PxCore.LoadConfig then turns that into CfgLoadError.
            XmlNode _SetNode = _CrossNode.SelectSingleNode("CrossSectionSet");
            XmlNodeList _ListSetNode = _SetNode.SelectNodes("Set");

            // The list is replaced before parsing, so an error partway through leaves only the
            // sets read so far. Any counters or min/max from earlier sets are lost.
            CrossSectionSet = new List<PxCrossSectionSet>();
            int n = _ListSetNode.Count;
            // Sets beyond GetMaxCount are silently dropped. For example, 25 Set nodes load as 20.
            if (n > GetMaxCount) n = GetMaxCount;
            try
            {
                for (int i = 0; i < n; i++)
                {
                    PxCrossSectionSet _CrossSection = new PxCrossSectionSet();

                    //Read X,Y set point
                    _CrossSection.StartX = PxGeneral.GetElementDset(_ListSetNode[i], "StartX");
                    _CrossSection.StartY = PxGeneral.GetElementDset(_ListSetNode[i], "StartY");

                    _CrossSection.EndX = PxGeneral.GetElementDset(_ListSetNode[i], "EndX");
                    _CrossSection.EndY = PxGeneral.GetElementDset(_ListSetNode[i], "EndY");

                    // Inside chooses the probing strategy in _GetMeasure. It defaults to true in
                    // the PxCrossSectionSet constructor.
                    _CrossSection.Inside = PxGeneral.GetElementBoolset(_ListSetNode[i], "Inside");
                    _CrossSection.ProbePar.PixelNoise = PxGeneral.GetElementIset(_ListSetNode[i], "PixelNoise");

                    // Two pressures are stored per set instead of in ProbePar. The first probe
                    // uses High and the second uses Low, so each edge has its own noise tolerance.
                    _CrossSection.PixelPressureHigh = PxGeneral.GetElementIset(_ListSetNode[i], "PixelPressureHigh");
                    _CrossSection.PixelPressureLow = PxGeneral.GetElementIset(_ListSetNode[i], "PixelPressureLow");

                    _CrossSection.ProbePar.GrayValue = PxGeneral.GetElementBset(_ListSetNode[i], "GrayValue");
                    _CrossSection.ProbePar.Dark =PxGeneral.GetElementBoolset(_ListSetNode[i], "Dark");

                    //End set point

                    CrossSectionSet.Add(_CrossSection);
                }
            }
            catch
            {
                return PxCore.PxVisionError.CfgLoadError;
            }
            return PxCore.PxVisionError.VisionNoError;
        }

        /// <summary>
        /// Get configuration for cross section measure as XML node
        /// </summary>
        /// <param name="_Doc">Pointer to XmlDocument where the node is created</param>
        /// <returns>A pointer to a new node xml with </returns>
        public XmlElement GetConfig(XmlDocument _Doc)
        {
            // The element and attribute names written here must match the ones LoadConfig reads,
            // otherwise a saved file will not reload.
            XmlElement Root = _Doc.CreateElement("CrossSection");
            XmlElement _SetNode = _Doc.CreateElement("CrossSectionSet");
            for (int i = 0; i < CrossSectionSet.Count; i++)
            {
                XmlElement _MySet = _Doc.CreateElement("Set");

                // Coordinates are written with NewProvider so the decimal separator is always '.',
                // whatever the machine culture is.
                _MySet.SetAttribute("StartX", CrossSectionSet[i].StartX.ToString(MyPxCore.NewProvider));
                _MySet.SetAttribute("StartY", CrossSectionSet[i].StartY.ToString(MyPxCore.NewProvider));
                _MySet.SetAttribute("EndX", CrossSectionSet[i].EndX.ToString(MyPxCore.NewProvider));
                _MySet.SetAttribute("EndY", CrossSectionSet[i].EndY.ToString(MyPxCore.NewProvider));
                _MySet.SetAttribute("Inside", CrossSectionSet[i].Inside.ToString());
                // Integer and bool values are written without a provider. MeasureMax, MeasureMin
                // and the counters are runtime data and are not saved.
                _MySet.SetAttribute("PixelNoise", CrossSectionSet[i].ProbePar.PixelNoise.ToString());
                _MySet.SetAttribute("PixelPressureHigh", CrossSectionSet[i].PixelPressureHigh.ToString());
                _MySet.SetAttribute("PixelPressureLow", CrossSectionSet[i].PixelPressureLow.ToString());
                _MySet.SetAttribute("Dark", CrossSectionSet[i].ProbePar.Dark.ToString());
                _MySet.SetAttribute("GrayValue", CrossSectionSet[i].ProbePar.GrayValue.ToString());

                _SetNode.AppendChild(_MySet);
            }
            Root.AppendChild(_SetNode);

            return Root;
        }

        /// <summary>
        /// Get measure of an object
        /// </summary>
        /// <param name="_Source">The image where to search</param>
        /// <param name="_CrossSectionIndex">The target object configuration</param>
        /// <exception cref="PxVisionException"/>
        void _GetMeasure(Mat _Source, int _CrossSectionIndex)
        {
            // Throws if the index is outside CrossSectionSet. GetCrossSection only passes valid
            // indices.
            if (CrossSectionSet[_CrossSectionIndex].Inside)
                _GetInsideCross(_Source, _CrossSectionIndex);
            else
                _GetOutsideCross(_Source, _CrossSectionIndex);
                
            
        }
        /// <summary>
        /// A Function to convert <see cref="PxCrossSection"/> object configuration to PxProbePar struct
        /// </summary>
        /// <param name="_CrossSectionIndex">Index of Configuration</param>
        /// <returns><see cref="PxProbePar"/> struct with configuration</returns>
        PxProbePar _GetPar(int _CrossSectionIndex)
        {
            PxProbePar _Par = new PxProbePar();
            // The double coordinates are truncated to whole pixels, for example 10.9 becomes 10.
            _Par.StartPoint = new Point((int)CrossSectionSet[_CrossSectionIndex].StartX, (int)CrossSectionSet[_CrossSectionIndex].StartY);
            _Par.EndPoint = new Point((int)CrossSectionSet[_CrossSectionIndex].EndX, (int)CrossSectionSet[_CrossSectionIndex].EndY);
            _Par.GrayValue = CrossSectionSet[_CrossSectionIndex].ProbePar.GrayValue;
            _Par.PixelNoise = CrossSectionSet[_CrossSectionIndex].ProbePar.PixelNoise;
            // The configured ProbePar.PixelPressure is copied here, but both measure paths
            // overwrite it with PixelPressureHigh or PixelPressureLow.
            _Par.PixelPressure = CrossSectionSet[_CrossSectionIndex].ProbePar.PixelPressure;
            _Par.Dark= CrossSectionSet[_CrossSectionIndex].ProbePar.Dark;
            
            return _Par;
        }
        /// <summary>
        /// Get measure of a generic opening
        /// </summary>
        /// <param name="_Source">The image where to search</param>
        /// <param name="_CrossSectionIndex">The target object configuration</param>
        /// <exception cref="PxVisionException"/>
        private void _GetOutsideCross(Mat _Source, int _CrossSectionIndex)
        {

            // This probes outward: the first probe starts at Start and runs 10000 pixels along the
            // Start-End direction, away from End.
            double _Angle = Geometry.GetAngle0to360(CrossSectionSet[_CrossSectionIndex].StartX,
                                                    CrossSectionSet[_CrossSectionIndex].StartY,
                                                    CrossSectionSet[_CrossSectionIndex].EndX,
                                                    CrossSectionSet[_CrossSectionIndex].EndY,
                                                    false);

            // Y is added while X is subtracted, which follows the angle convention of
            // GetAngle0to360 with false. The 10000 length makes the probe run to the image border
            // in practice.
            double Dx = CrossSectionSet[_CrossSectionIndex].StartX - Math.Cos(_Angle) * 10000;
            double Dy = CrossSectionSet[_CrossSectionIndex].StartY + Math.Sin(_Angle) * 10000;

            // The reversed direction, from End back towards Start, is used for the second probe
            // from End.
            _Angle = Geometry.GetAngle0to360(CrossSectionSet[_CrossSectionIndex].EndX,
                                                CrossSectionSet[_CrossSectionIndex].EndY,
                                                 CrossSectionSet[_CrossSectionIndex].StartX,
                                                 CrossSectionSet[_CrossSectionIndex].StartY,
                                                 false);

            double Dx1 = CrossSectionSet[_CrossSectionIndex].EndX - Math.Cos(_Angle) * 10000;
            double Dy1 = CrossSectionSet[_CrossSectionIndex].EndY + Math.Sin(_Angle) * 10000;

            Point _BaseIntersectionPoint, _OpeningIntersectionPoint;
            PxProbePar _Par = _GetPar(_CrossSectionIndex);

            _Par.PixelPressure = CrossSectionSet[_CrossSectionIndex].PixelPressureHigh;
            // Only EndPoint changes. StartPoint stays at Start, as set by _GetPar.
            _Par.EndPoint = new Point((int)Dx, (int)Dy);
            bool _Esito = MyPxCore.MyPxProbe.ProbeAcq(_Source, _Par, out _BaseIntersectionPoint);
            // On a failed probe the method returns with GetOk still false, so GetCrossSection
            // counts an error and the set keeps the -1 points from the GetOk setter.
            if (!_Esito) return;

            _Par.PixelPressure = CrossSectionSet[_CrossSectionIndex].PixelPressureLow;
            _Par.EndPoint = new Point((int)Dx1, (int)Dy1);
            // The second probe starts at End. Its direction points away from Start, mirroring the
            // first probe.
            _Par.StartPoint = new Point((int)CrossSectionSet[_CrossSectionIndex].EndX, (int)CrossSectionSet[_CrossSectionIndex].EndY);
            _Esito = MyPxCore.MyPxProbe.ProbeAcq(_Source, _Par, out _OpeningIntersectionPoint);
            if (!_Esito) return;

            CrossSectionSet[_CrossSectionIndex].Measure = _CalcLen(_BaseIntersectionPoint.X, _BaseIntersectionPoint.Y,
                                                                    _OpeningIntersectionPoint.X, _OpeningIntersectionPoint.Y);
            // GetOk is set after Measure. Setting GetOk to true does not clear anything, so the
            // order does not matter for the values kept.
            CrossSectionSet[_CrossSectionIndex].GetOk = true;
            CrossSectionSet[_CrossSectionIndex].BaseIntersectionPoint = new PointF(_BaseIntersectionPoint.X, _BaseIntersectionPoint.Y);
            CrossSectionSet[_CrossSectionIndex].OpeningIntersectionPoint = new PointF(_OpeningIntersectionPoint.X, _OpeningIntersectionPoint.Y);
        }
        /// <summary>
        /// Measures from inside: one probe runs from Start toward End and a second runs back from
        /// End toward Start. The distance between the two edges found is the measure.
        /// </summary>
        private void _GetInsideCross(Mat _Source, int _CrossSectionIndex)
        {
            PxProbePar _Par=_GetPar(_CrossSectionIndex);

             _Par.PixelPressure = CrossSectionSet[_CrossSectionIndex].PixelPressureHigh;
            
            Point _BaseIntersectionPoint, _OpeningIntersectionPoint;
            // The first probe uses the unmodified Start to End segment from _GetPar.
            bool _Esito= MyPxCore.MyPxProbe.ProbeAcq(_Source, _Par, out _BaseIntersectionPoint);
            if (!_Esito) 
                return;

            // Start and End are swapped so the second probe approaches from the opposite side.
            _Par.EndPoint = new Point((int)CrossSectionSet[_CrossSectionIndex].StartX, (int)CrossSectionSet[_CrossSectionIndex].StartY);
            _Par.StartPoint = new Point((int)CrossSectionSet[_CrossSectionIndex].EndX, (int)CrossSectionSet[_CrossSectionIndex].EndY);
            _Par.PixelPressure = CrossSectionSet[_CrossSectionIndex].PixelPressureLow;
            _Esito = MyPxCore.MyPxProbe.ProbeAcq(_Source, _Par, out  _OpeningIntersectionPoint);
            if (!_Esito)
                return;
            
            CrossSectionSet[_CrossSectionIndex].Measure = _CalcLen(_BaseIntersectionPoint.X, _BaseIntersectionPoint.Y,
                                                                    _OpeningIntersectionPoint.X, _OpeningIntersectionPoint.Y);
            CrossSectionSet[_CrossSectionIndex].GetOk = true;
            CrossSectionSet[_CrossSectionIndex].BaseIntersectionPoint = new PointF(_BaseIntersectionPoint.X, _BaseIntersectionPoint.Y);
            CrossSectionSet[_CrossSectionIndex].OpeningIntersectionPoint = new PointF(_OpeningIntersectionPoint.X, _OpeningIntersectionPoint.Y);
        }
        /// <summary>
        /// A Function to get length
        /// </summary>
        /// <param name="_X">X coordinate of the first point</param>
        /// <param name="_Y">Y coordinate of the first point</param>
        /// <param name="_X1">X coordinate of the second point</param>
        /// <param name="_Y1">Y coordinate of the second point</param>
        /// <returns>The measure in pixel</returns>
        private double _CalcLen(double _X, double _Y, double _X1, double _Y1)
        {
            // Euclidean distance in pixels. For example, points (0,0) and (3,4) give 5.
            double Dx = Math.Abs(_X - _X1);
            double Dy = Math.Abs(_Y - _Y1);
            double _Measure = Math.Sqrt(Dx * Dx + Dy * Dy);
            return _Measure;
        }
        #endregion
        /// <summary>
        /// Get all cross section measures configurated for an Acquistion image
        /// </summary>
        /// <param name="Source">Acquisition image</param>
        /// <returns>All measures or null if no measure configurated</returns>
        public PxCrossSectionSet[] GetCrossSection(Mat Source)
        {
            // Returns null, not an empty array, when no sets are configured.
            if (CrossSectionSet.Count == 0) return null;
            for (int i = 0; i < CrossSectionSet.Count; i++)
            {
                // Resetting GetOk first clears Measure and the intersection points, so a failed
                // probe never shows values from the previous image.
                CrossSectionSet[i].GetOk = false;
                _GetMeasure(Source, i);
                if (CrossSectionSet[i].GetOk)
                    CrossSectionSet[i].TotalAcqOk++;
                else
                    CrossSectionSet[i].TotalAcqErr++;
            }
            // The array holds the same set objects, so callers see later updates and can change
            // the sets.
            return CrossSectionSet.ToArray();

        }




    }


}
