using System;
using System.Collections.Generic;
using Emgu.CV;
using Emgu.CV.Util;
using System.Drawing;
using System.Xml;
using Emgu.CV.Structure;
using PxCameraManager;

using System.Globalization;

namespace NorreVo
{
    /// <summary>
    /// Main class to access all vision algorithms
    /// </summary>
    public class PxCore 
    {
        #region Public member
        /// <summary>
        /// The camera used for acquisitions
        /// </summary>
        public PxCameraManager.PxCamera MyPxCamera { get; set; }

        /*************************SetofVisionCore****************************************************************/

        public PxFiltering MyPxFiltering;
        /// <summary>
        /// Each module registers itself in TypesAcq from its own constructor. The order of
        /// _InstanzClass therefore decides the order of configuration load and save.
        /// </summary>
        public PxSquareDetection MyPxSquareDetection;
        public PxHoleDetection MyPxHoleDetection;
        public PxFindMatchDetection MyPxFindMatchDetection;
        public PxMarkerType1Detection MyPxMarkerType1Detection;
        public PxMarkerCircleDetection MyPxMarkerCircleDetection;
        public PxCrossSection MyCrossSection;
        public PxGapCrossSection MyGapCrossSection;
        public PxProbleSinglePoint MyProbeSinglePoint;
        public PxCalliper MyCalliper;
        public PxProbeLine MyProbeLine;
        public PxFitLine MyFitLine;
        public PxFitCircle MyFitCircle;
        public PxProbe MyPxProbe;
        public PxGrayDetector MyPxGrayDetector;
        public PxContrastDetector MyPxContrastDetector;
        public PxBrightnessDetector MyPxBrightnessDetector;
        public PxObjectsColorDetector MyPxObjectsColorDetector;
        public PxObjectsAreaDetector MyPxObjectsAreaDetector;
        public PxImageMask MyPxImageMask;
        public PxFindContours MyPxFindContours;
        public PxBarCodeReader MyPxBarCodeReader;
        public PxOcrReader MyPxOcrReader;
        public PxCrossLines MyPxCrossLines;
        public PxProbeAngle MyProbeAngle;
        public PxGenericLinesDetection MyPxGenericLinesDetection;
        public PxGenericCirclesDetection MyPxGenericCirclesDetection;

        /***************************************************************************************************/

        /// <summary>
        /// To be used when we want to force Decimal Separator and mantain compatibility between XML configuration files with different culture info regional setting.
        /// </summary>
        public NumberFormatInfo NewProvider = new NumberFormatInfo();
        #endregion

        #region Protected member
        /// <summary>
        /// This is not updated by the code shown. The count of registered modules is
        /// TypesAcq.Count.
        /// </summary>
        internal int TypeAcqCount = 0;
        internal List<CfgI> TypesAcq = new List<CfgI>();


        #endregion
        /// <summary>
        /// Default costructor: instinate all class 
        /// </summary>
        public PxCore()
        {
            _InstanzClass();
            // A fixed '.' separator lets configuration files written under one regional setting be
            // read under another.
            NewProvider.NumberDecimalSeparator = ".";
            NewProvider.NumberGroupSeparator = ",";
           

        }

        #region public Methods

        #region private method

        private void _InstanzClass()
        {
            MyPxFiltering = new PxFiltering(this);
            MyPxSquareDetection = new PxSquareDetection(this);
            MyPxHoleDetection = new PxHoleDetection(this);
            MyPxFindMatchDetection = new PxFindMatchDetection(this);
            MyPxMarkerType1Detection = new PxMarkerType1Detection(this);
            MyPxMarkerCircleDetection = new PxMarkerCircleDetection(this);
            // This is constructed before MyPxProbe, so MyPxProbe is still null while the
            // PxCrossSection constructor runs. It is only used later, when measuring.
            MyCrossSection = new PxCrossSection(this);
            MyGapCrossSection = new PxGapCrossSection(this);
            MyProbeSinglePoint = new PxProbleSinglePoint(this);
            MyCalliper = new PxCalliper(this);
            MyProbeLine = new PxProbeLine(this);
            MyPxProbe = new PxProbe(this);
            MyFitLine = new PxFitLine(this, true);
            MyFitCircle = new PxFitCircle(this);
            MyPxGrayDetector = new PxGrayDetector(this);
            MyPxContrastDetector = new PxContrastDetector(this);
            MyPxBrightnessDetector = new PxBrightnessDetector(this);
            MyPxObjectsColorDetector = new PxObjectsColorDetector(this);
            MyPxObjectsAreaDetector = new PxObjectsAreaDetector(this);
            MyPxImageMask = new PxImageMask(this);
            MyPxFindContours = new PxFindContours(this);
            MyPxBarCodeReader = new PxBarCodeReader(this);
            MyPxOcrReader = new PxOcrReader(this);
            MyPxCrossLines = new PxCrossLines(this);
            MyProbeAngle = new PxProbeAngle(this);
            MyPxGenericLinesDetection = new PxGenericLinesDetection(this);
            MyPxGenericCirclesDetection = new PxGenericCirclesDetection(this);
            // This publishes the instance through a static field. If more than one PxCore is
            // created, the last one constructed wins.
            PxVisionUtility.PxGeneral.MyPxCore = this;
            
        }

        #endregion

        /// <summary>
        /// Get configuration xml from algorithms
        /// </summary>
        /// <param name="_Doc">Pointer to XmlDocument</param>
        /// <returns>A array of pointer XmlElement</returns>
        public XmlElement[] GetCfg(XmlDocument _Doc)
        {
            // There is one element per registered module, in registration order. The caller
            // appends these elements itself.
            XmlElement[] RootAcqType = new XmlElement[TypesAcq.Count];
            for (int i = 0; i < TypesAcq.Count; i++)
                RootAcqType[i] = TypesAcq[i].GetConfig(_Doc);
            return RootAcqType;
        }

        /// <summary>
        /// load all  configuration from a Xml Node 
        /// </summary>
        /// <param name="_All">A Pointer to Xml NODE with all configuration</param>
        /// <returns><see cref="PxVisionError"/></returns>
        public PxCore.PxVisionError LoadConfig(XmlNode _All)
        {
            try
            {
                PxCore.PxVisionError _Result;
                for (int i = 0; i < TypesAcq.Count; i++)
                {
                    // Loading stops at the first module that reports an error. Modules already
                    // loaded keep their new settings, and later modules keep their old ones.
                    _Result = TypesAcq[i].LoadConfig(_All);
                    if (_Result != PxCore.PxVisionError.VisionNoError)
                        return _Result;
                }

            }
            catch
            {
                return PxCore.PxVisionError.CfgLoadError;
            }
            return PxCore.PxVisionError.VisionNoError;
        }

        #endregion
        /// <summary>
        /// A function to convert string array into a point array
        /// </summary>
        /// <param name="InputPoints">Input string array</param>
        /// <param name="OutputPoints">Output points array</param>
        /// <returns><see langword="true"/> if the operation is successful, otherwise <see langword="false"/></returns>
        internal bool GetPolyPoints(String[] InputPoints, out Point[] OutputPoints)
        {
            OutputPoints = null;
            // The input must be a non-empty list of X,Y pairs. For example, {"1","2","3","4"}
            // gives two points, and an odd count is rejected.
            if (InputPoints.Length == 0) return false;

            if ((InputPoints.Length & 1) == 1) return false;

            OutputPoints = new Point[InputPoints.Length / 2];
            int j = 0;
            for (int i = 0; i < InputPoints.Length; i += 2)
            {
                try
                {
                    // This parses with the current culture, unlike GetTypeRegion. Only whole
                    // numbers are accepted.
                    int Px = int.Parse(InputPoints[i]);
                    int Py = int.Parse(InputPoints[i + 1]);
                    OutputPoints[j++] = new Point(Px, Py);
                }
                catch
                {
                    // On a parse error, OutputPoints is left partly filled instead of being set
                    // back to null.
                    return false;
                }

            }
            return true;
        }
        /// <summary>
        /// A function to convert string array to region parameter
        /// </summary>
        /// <param name="TypeString">Input string array</param>
        /// <param name="Type">Output value whit type of region</param>
        /// <param name="Par">Output value whit parameters of region</param>
        /// <returns><see langword="true"/> if the operation is successful, otherwise <see langword="false"/></returns>
        internal bool GetTypeRegion(String[] TypeString, out int Type, out double[] Par)
        {
            // Par is filled with double.MinValue so that unparsed entries can be recognised when
            // the method returns false.
            Type = -1;
            Par = new double[4];
            for (int i = 0; i < Par.Length; i++) Par[i] = double.MinValue;

            // The expected layout is a type followed by exactly four parameters, for example
            // "0,100,100,50,80".
            if (TypeString.Length != 5) return false;
            try
            {
                Type = int.Parse(TypeString[0]);
                for (int i = 0; i < Par.Length; i++)
                    Par[i] = double.Parse(TypeString[i + 1], NewProvider);
            }
            catch
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Load border parameters from a xml node
        /// </summary>
        /// <param name="_BorderNode">A pointer to xml node with configuration</param>
        /// <param name="_PxBorder"><see cref="PxBorder"/> where are set all parameters loaded</param>
        /// <returns><see langword="true"/> if the operation is successful, otherwise <see langword="false"/></returns>
        internal bool LoadBorder(XmlNode _BorderNode, out PxBorder _PxBorder)
        {
            _PxBorder = new PxBorder();
            XmlNode _BorderSetNode = _BorderNode.SelectSingleNode("Border");
            // This throws if the Border node or its Value attribute is missing. The exception
            // propagates, because only parsing is inside the try block.
            String[] _BorderSString = _BorderSetNode.Attributes.GetNamedItem("Value").Value.Split(',');
            // The layout is Left,Right,Top,Bottom,Blue,Green,Red, which matches what GetCfgBorder
            // writes.
            if (_BorderSString.Length != 7) return false;
            try
            {
                _PxBorder.Left = int.Parse(_BorderSString[0]);
                _PxBorder.Right = int.Parse(_BorderSString[1]);
                _PxBorder.Top = int.Parse(_BorderSString[2]);
                _PxBorder.Bottom = int.Parse(_BorderSString[3]);
                int Blue, Green, Red;
                Blue = int.Parse(_BorderSString[4]);
                Green = int.Parse(_BorderSString[5]);
                Red = int.Parse(_BorderSString[6]);
                // Bgr takes its components in blue, green, red order, matching the saved order.
                _PxBorder.Color = new Bgr(Blue, Green, Red);

            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Set border parameter on a xml node
        /// </summary>
        /// <param name="_Doc">A pointer to a xml document where write configuration</param>
        /// <param name="_PxBorder"><see cref="PxBorder"/> which are set all parameters to save</param>
        /// <returns>Return a pointer to XmlElement with all border configuration</returns>
        internal XmlElement GetCfgBorder(XmlDocument _Doc, PxBorder _PxBorder)
        {
            XmlElement _Border = _Doc.CreateElement("Border");

            // The field order must stay the same as the one parsed by LoadBorder.
            String _BorderS = _PxBorder.Left.ToString() + "," +
                                _PxBorder.Right.ToString() + "," +
                                _PxBorder.Top.ToString() + "," +
                                _PxBorder.Bottom.ToString() + "," +
                                _PxBorder.Color.Blue.ToString() + "," +
                                _PxBorder.Color.Green.ToString() + "," +
                                _PxBorder.Color.Red.ToString();
            _Border.SetAttribute("Value", _BorderS);
            return _Border;

        }
        #region public enums
        /// <summary>
        /// Image flag of a network get-results request: 2 asks for the frame with the results drawn.
        /// </summary>
        public enum TypeShowImage { ShowModified = 2 }

        /// <summary>
        /// Represents all the error types which may be returned by the library functions.
        /// </summary>
        public enum PxVisionError
        {
            /// <summary>
            /// No error occur.
            /// </summary>
            VisionNoError = 0,
            /// <summary>
            /// The Camera Manager Object has not found any camera.
            /// </summary>
            CameraNotFound = 1,
            /// <summary>
            /// Camera has not been initialized, configuration of camera not done.
            /// </summary>
            CameraNotInitialized = 2,
            /// <summary>
            /// Error on acquisition phase of an image.
            /// </summary>
            CameraAcquisitionError = 3,
            /// <summary>
            /// Error on loading configuration.
            /// </summary>
            CfgLoadError = 4,
            /// <summary>
            /// Not object found.
            /// </summary>
            NoObjectFound = 5,
            /// <summary>
            /// The acquisition type is not available.
            /// </summary>
            AcquisitionTypeNotAvailable = 6,
            /// <summary>
            /// Unable to find configuration.
            /// </summary>
            CfgNotFound = 7,
            /// <summary>
            /// The system can not acces at a file with the name given
            /// </summary>
            InvalidFileName = 8,
            /// <summary>
            /// The configuration requested is already in use by another task 
            /// </summary>
            CfgAlreadyUsed = 9,
            /// <summary>
            /// Further errors that the camera, the tools and the director report.
            /// </summary>
            FatalErrorOnLoadConfig, ErorIniCamera, Gap, RequestFrameToCameraWithoutReceving, NullImage, NullPointer, NotEnaghFrames, ErrorWrongImage, WrongVision, EmptyImage, SquareNotFound, ImageAcquisitionErr, MarkerCircleErr, AcquisingImageFailed, NoOneResult, ImageCapturedNull, ImageNotAvailable, AcquireImageNull, OcrResultNull, cameraFrameError, ImageWrongFilenameOrFormat, YourProductNotFound, LoadConfigurationFail, ConfigLoadError
        };
        #endregion

        #region public interface
        /// <summary>
        ///  PxCore Module need to implement this interface to provide Get and Set configuration
        /// </summary>
        public interface CfgI
        {
            /// <summary>
            /// A function to get xml node of the Algorithm
            /// </summary>
            /// <param name="Doc">The document where write the xml node</param>
            /// <returns>Pointer to the node configuration</returns>
            XmlElement GetConfig(XmlDocument Doc);

            /// <summary>
            /// A function to load configuration from xml node
            /// </summary>
            /// <param name="All">Xml node</param>
            /// <returns><see cref="PxVisionError"/></returns>
            PxVisionError LoadConfig(XmlNode All);
        }



        /// <summary>
        /// Interface to define all public properties
        /// </summary>
        public interface PxSetI
        {
            /// <summary>
            ///The Probe configuration used 
            /// </summary>
            PxProbePar ProbePar { get; set; }

            /// <summary>
            /// The width of Probe
            /// </summary>
            double Width { get; set; }
            /// <summary>
            /// The X coordinate of the final point
            /// </summary>
            double EndX { get; set; }
            /// <summary>
            /// The Y coordinate of the final point
            /// </summary>
            double EndY { get; set; }
            /// <summary>
            /// The X coordinate of the starting point
            /// </summary>
            double StartX { get; set; }
            /// <summary>
            /// The Y coordinate of the starting point
            /// </summary>
            double StartY { get; set; }

            /// <summary>
            /// Counter total acquisition OK
            /// </summary>
            int TotalAcqOk { get; set; }
            /// <summary>
            /// Counter total acquisition Error
            /// </summary>
            int TotalAcqErr { get; set; }

            /// <summary>
            /// Return the coordinates of the handle used in GUI to resize the Probe
            /// </summary>
            /// <returns>Array of Point structure with result</returns>
            Point[] GetHandlesCoordinates();

            /// <summary>
            /// Return all rectangle coordinates
            /// </summary>
            /// <returns>Array of Point structure with result</returns>
            Point[] GetRectangleCoordinates();

            /// <summary>
            /// Return all rectangle coordinates
            /// </summary>
            /// <param name="CenterX">The X coordinate of the center</param>
            /// <param name="CenterY">The Y coordinate of the center</param>
            /// <returns>Array of Point structure with result</returns>
            Point[] GetRectangleCoordinates(out double CenterX, out double CenterY);

            /// <summary>
            /// Return the lenght on center line
            /// </summary>
            /// <returns>Lenght in pixel</returns>
            double GetLenStartToEnd();

            /// <summary>
            /// Return the angle of center line 
            /// </summary>
            /// <param name="_Drg">True return angle with counter clockwise</param>
            /// <returns>The angle</returns>
            double GetAngleStartToEnd(bool _Drg);

            /// <summary>
            /// Set position of Probe from angle of orientation
            /// </summary>
            /// <param name="_Angle">The angle of orientation</param>
            /// <param name="_Drg">True if angle is arranged counter clockwise</param>
            void SetPositionByAngle(double _Angle, bool _Drg);


        }
        #endregion
    }
}
