/*
 * Finds contours inside configured rectangles of a frame and keeps those that the per-set area and
 * shape limits accept. PxObjectsAreaDetector adds itself to the core's TypesAcq list, reads up to
 * 20 PxObjectsAreaDetectorSet entries from XML with LoadConfig and writes them back with
 * GetConfig. For each set, GetObjectsAreaDetection clears the previous detections and calls
 * _GetObjectsAreaDetection, which crops the frame to the set's Region and optionally applies a
 * border. It then runs FindContours and hands the contours to PxGeneral.GetObjectsAreaDetected,
 * which fills AreaObjectsDetected. A set passes when at least one object was found.
 * PxObjectsDetectedCs carries each object's geometry and derives its centroid and angle on
 * request. PxBorder describes the optional border, with -1 meaning none.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using System.Xml;
using PxVisionUtility;

namespace NorreVo
{
    public class PxObjectsAreaDetector : PxCore.CfgI
    {
        #region Metodi  Costruttore

        readonly PxCore MyPxCore;

        public PxObjectsAreaDetector(PxCore _MyPxCore)
        {
            MyPxCore = _MyPxCore;
            SetDefault();
            // Registration happens at construction, so each instance appears in the core's
            // TypesAcq list once per construction.
            MyPxCore.TypesAcq.Add(this);
        }

        #endregion

        #region Proprietà Pubbliche

        /// <summary>
        /// Replaced by a new list on every LoadConfig call.
        /// </summary>
        public List<PxObjectsAreaDetectorSet> ObjectsAreaDetectorSet = new List<PxObjectsAreaDetectorSet>();

        public int GetMaxCount => 20;

        /// <summary>
        /// Each set has its own Border, and _GetObjectsAreaDetection reads only that one.
        /// </summary>
        public PxBorder Border { get; set; }
        #endregion

        #region Metodi Pubblici


        public void SetDefault()
        {
            return;
        }

        public PxCore.PxVisionError LoadConfig(XmlNode _All)
        {
            var nodesPar = _All.SelectSingleNode("ObjectsAreaDetector");
            var xmlNodeSet = nodesPar.SelectSingleNode("ObjectsAreaDetectorSet");
            XmlNodeList nodes = xmlNodeSet.SelectNodes("Set");
            // Cleared before parsing; on a later failure the sets already parsed stay in the list.
            ObjectsAreaDetectorSet = new List<PxObjectsAreaDetectorSet>();

            var mCount = nodes.Count;

            if (mCount > GetMaxCount) mCount = GetMaxCount;

            try
            {
                for (var i = 0; i < mCount; i++)
                {
                    // MinAreaDetected and MaxAreaDetected are read outside the inner try blocks,
                    // so a missing one fails the whole load through the outer catch.
                    var objectsAreaDetectorSet = new PxObjectsAreaDetectorSet
                    {
                        MinAreaDetected = PxGeneral.GetElementIset(nodes[i], "MinAreaDetected"),

                        MaxAreaDetected = PxGeneral.GetElementIset(nodes[i], "MaxAreaDetected")
                    };

                    // The rectangle, circle and area-type settings are optional as a group: if any
                    // read in this block throws, the catch below zeroes them and falls back to
                    // TypeArea.Free.
                    try
                    {
                        objectsAreaDetectorSet.RectWidthDetected = PxGeneral.GetElementIset(nodes[i], "RectWidthDetected");

                        objectsAreaDetectorSet.RectHeightDetected = PxGeneral.GetElementIset(nodes[i], "RectHeightDetected");

                        // RectTolerance and the per-axis tolerances each have their own empty
                        // catch, so a missing value keeps whatever the constructor left and does
                        // not trigger the group fallback.
                        try { objectsAreaDetectorSet.RectTolerance = PxGeneral.GetElementIset(nodes[i], "RectTolerance"); }
                        catch { }

                        try
                        {
                            objectsAreaDetectorSet.RectWidthTolerance = PxGeneral.GetElementIset(nodes[i], "RectWidthTolerance");

                            objectsAreaDetectorSet.RectHeightTolerance = PxGeneral.GetElementIset(nodes[i], "RectHeightTolerance");
                        }
                        catch { }


                        // Both attribute names are accepted: "CircleDiamaterDetected" with
                        // "DiamaterTolerance" is checked first, otherwise "CircleDiameterDetected"
                        // with "DiameterTolerance" is read.
                        XmlNode node = nodes[i].Attributes.GetNamedItem("CircleDiamaterDetected");

                        if (node != null)
                        {
                            objectsAreaDetectorSet.CircleDiameterDetected = PxGeneral.GetElementIset(nodes[i], "CircleDiamaterDetected");

                            objectsAreaDetectorSet.DiameterTolerance = PxGeneral.GetElementIset(nodes[i], "DiamaterTolerance");

                        }
                        else
                        {
                            objectsAreaDetectorSet.CircleDiameterDetected = PxGeneral.GetElementIset(nodes[i], "CircleDiameterDetected");

                            objectsAreaDetectorSet.DiameterTolerance = PxGeneral.GetElementIset(nodes[i], "DiameterTolerance");
                        }

                        objectsAreaDetectorSet.AreaType = (PxObiectsSet.TypeArea)PxGeneral.GetElementIset(nodes[i], "AreaType");


                    }
                    catch
                    {
                        // Resets only the rectangle size, RectTolerance, the circle diameter and
                        // its tolerance, and sets the free area type. Any per-axis tolerance
                        // already read keeps its value.
                        objectsAreaDetectorSet.RectWidthDetected = objectsAreaDetectorSet.RectTolerance = objectsAreaDetectorSet.RectHeightDetected = 0;
                        objectsAreaDetectorSet.DiameterTolerance = objectsAreaDetectorSet.CircleDiameterDetected = 0;
                        objectsAreaDetectorSet.AreaType = PxObiectsSet.TypeArea.Free;
                    }


                    // Region must be exactly four integers "x,y,width,height", e.g. "0,0,-1,480".
                    // A width of -1 makes _GetObjectsAreaDetection use the whole image.
                    var points = PxGeneral.GetElementStringset(nodes[i], "Region").Split(',');


                    if (points.Length != 4) return PxCore.PxVisionError.CfgLoadError;

                    try
                    {
                        var x = int.Parse(points[0]);

                        var y = int.Parse(points[1]);

                        var width = int.Parse(points[2]);

                        var height = int.Parse(points[3]);

                        objectsAreaDetectorSet.Region = new Rectangle(x, y, width, height);
                    }
                    catch
                    {
                        return PxCore.PxVisionError.CfgLoadError;
                    }


                    // Border parsing is left to PxGeneral.GetObjectSetBorder. An exception there
                    // reaches the outer catch and ends the load with CfgLoadError.
                    objectsAreaDetectorSet.Border = PxGeneral.GetObjectSetBorder(nodes[i]);


                    ObjectsAreaDetectorSet.Add(objectsAreaDetectorSet);



                }
            }
            catch
            {
                return PxCore.PxVisionError.CfgLoadError;
            }

            return PxCore.PxVisionError.VisionNoError;
        }

        /// <summary>
        /// Writes each set as one Set element with attributes only, always using the "Diameter"
        /// spellings, so a file loaded under the other names is saved under these.
        /// </summary>
        public XmlElement GetConfig(XmlDocument _Doc)
        {
            var nodePar = _Doc.CreateElement("ObjectsAreaDetector");

            var xmlNodeSet = _Doc.CreateElement("ObjectsAreaDetectorSet");

            for (var i = 0; i < ObjectsAreaDetectorSet.Count; i++)
            {
                var xmlNodeSetVal = _Doc.CreateElement("Set");

                xmlNodeSetVal.SetAttribute("MinAreaDetected", ObjectsAreaDetectorSet[i].MinAreaDetected.ToString());

                xmlNodeSetVal.SetAttribute("MaxAreaDetected", ObjectsAreaDetectorSet[i].MaxAreaDetected.ToString());

                xmlNodeSetVal.SetAttribute("RectWidthDetected", ObjectsAreaDetectorSet[i].RectWidthDetected.ToString());

                xmlNodeSetVal.SetAttribute("RectHeightDetected", ObjectsAreaDetectorSet[i].RectHeightDetected.ToString());

                xmlNodeSetVal.SetAttribute("RectWidthTolerance", ObjectsAreaDetectorSet[i].RectWidthTolerance.ToString());

                xmlNodeSetVal.SetAttribute("RectHeightTolerance", ObjectsAreaDetectorSet[i].RectHeightTolerance.ToString());

                xmlNodeSetVal.SetAttribute("CircleDiameterDetected", ObjectsAreaDetectorSet[i].CircleDiameterDetected.ToString());

                xmlNodeSetVal.SetAttribute("DiameterTolerance", ObjectsAreaDetectorSet[i].DiameterTolerance.ToString());

                // AreaType is stored as its integer value, which LoadConfig casts back to
                // PxObiectsSet.TypeArea.
                int iTmpType = (int)ObjectsAreaDetectorSet[i].AreaType;

                xmlNodeSetVal.SetAttribute("AreaType", iTmpType.ToString());




                var mPoints = ObjectsAreaDetectorSet[i].Region.X.ToString() + "," + ObjectsAreaDetectorSet[i].Region.Y.ToString();

                mPoints = mPoints + "," + ObjectsAreaDetectorSet[i].Region.Width.ToString() + "," + ObjectsAreaDetectorSet[i].Region.Height.ToString();

                xmlNodeSetVal.SetAttribute("Region", mPoints);

                // Border is written as "Left,Right,Top,Bottom,Blue,Green,Red"; a default PxBorder
                // yields "-1,-1,-1,-1,255,255,255".
                mPoints = ObjectsAreaDetectorSet[i].Border.Left.ToString() + "," + ObjectsAreaDetectorSet[i].Border.Right.ToString() + "," + ObjectsAreaDetectorSet[i].Border.Top.ToString() + "," + ObjectsAreaDetectorSet[i].Border.Bottom.ToString();

                mPoints = mPoints + "," + ObjectsAreaDetectorSet[i].Border.Color.Blue.ToString() + "," + ObjectsAreaDetectorSet[i].Border.Color.Green.ToString() + "," + ObjectsAreaDetectorSet[i].Border.Color.Red.ToString();

                xmlNodeSetVal.SetAttribute("Border", mPoints);

                xmlNodeSet.AppendChild(xmlNodeSetVal);

            }

            nodePar.AppendChild(xmlNodeSet);

            return nodePar;

        }
        /// <summary>
        /// Creates a Mat header over the rectangle of Source, sharing its pixel data rather than
        /// copying it; the rectangle must lie inside Source.
        /// </summary>
        public Mat GetRegion(Mat Source, Rectangle Region)
        {
            return new Mat(Source, Region);
        }

        void _GetObjectsAreaDetection(Mat _Source, int _Index)
        {
            Mat _Region = null;

            // Region.Width of -1 means no cropping. Otherwise _Region keeps the sub-Mat so it can
            // be disposed after the contour search.
            if (ObjectsAreaDetectorSet[_Index].Region.Width != -1) _Source = _Region = GetRegion(_Source, ObjectsAreaDetectorSet[_Index].Region);

            // Only Border.Left is checked: -1 there skips the border step, whatever the other
            // sides hold.
            if (ObjectsAreaDetectorSet[_Index].Border.Left != -1) _Source = PxGeneral.GetBorderDimension(_Source, ObjectsAreaDetectorSet[_Index].Border, _Source.Width, _Source.Height, 0, 0);

            VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint();

            Mat hierarchy = new Mat();

            // OpenCV's FindContours expects a single-channel, effectively binary image, so Source
            // must already be thresholded. RetrType.List returns every contour without nesting,
            // and ChainApproxSimple keeps only segment end points.
            CvInvoke.FindContours(_Source, contours, hierarchy, RetrType.List, ChainApproxMethod.ChainApproxSimple);

            // Safe to dispose the crop here because the contours have already been copied into
            // their own vector.
            _Region?.Dispose();

            // The final true argument is passed to PxGeneral.GetObjectsAreaDetected; the set's
            // area and shape limits decide which contours become entries.
            PxGeneral.GetObjectsAreaDetected(ObjectsAreaDetectorSet[_Index], contours, ObjectsAreaDetectorSet[_Index].AreaObjectsDetected, true);

            // A frame passes when at least one object is found, regardless of how many; both the
            // flag and one counter are updated on every call.
            if (ObjectsAreaDetectorSet[_Index].AreaObjectsDetected.Count > 0)
            {
                ObjectsAreaDetectorSet[_Index].GetOk = true;

                ObjectsAreaDetectorSet[_Index].TotalAcqOk++;
            }
            else
            {
                ObjectsAreaDetectorSet[_Index].GetOk = false;

                ObjectsAreaDetectorSet[_Index].TotalAcqErr++;
            }

        }

        /// <summary>
        /// Returns null when no sets exist. Otherwise it returns a new array holding the same set
        /// objects, so callers read the live detection lists.
        /// </summary>
        public PxObjectsAreaDetectorSet[] GetObjectsAreaDetection(Mat Source)
        {
            {

                if (ObjectsAreaDetectorSet.Count == 0) return null;


                for (int i = 0; i < ObjectsAreaDetectorSet.Count; i++)
                {
                    // Cleared before each run so the count checked in _GetObjectsAreaDetection
                    // reflects only this frame.
                    ObjectsAreaDetectorSet[i].AreaObjectsDetected.Clear();

                    _GetObjectsAreaDetection(Source, i);
                }

                return ObjectsAreaDetectorSet.ToArray();
            }
        }
        #endregion
    }

    /// <summary>
    /// Settings inherited from PxObiectsSet, plus this frame's pass flag and the objects found.
    /// </summary>
    public class PxObjectsAreaDetectorSet : PxObiectsSet
    {
        public PxObjectsAreaDetectorSet()
        {


            AreaObjectsDetected = new List<PxObjectsDetectedCs>();


        }
        #region Proprietà Pubbliche

        public bool GetOk { get; set; }

        /// <summary>
        /// Public field filled by PxGeneral.GetObjectsAreaDetected and cleared by the detector at
        /// the start of each run.
        /// </summary>
        public List<PxObjectsDetectedCs> AreaObjectsDetected;

        #endregion

        /// <summary>
        /// Clears only the counters; GetOk and AreaObjectsDetected are overwritten on the next
        /// detection.
        /// </summary>
        public void ResetData()
        {
            TotalAcqErr = TotalAcqOk = 0;
        }

        /// <summary>
        /// Bounds each value with PxGeneral.LimitValue before building the Region. Width may go as
        /// low as -1, the whole-image value, while Height has a lower bound of 10.
        /// </summary>
        public void SetRegion(int X, int Y, int Width, int Height)
        {
            X = PxGeneral.LimitValue(X, 0, 10000);

            Y = PxGeneral.LimitValue(Y, 0, 10000);

            Width = PxGeneral.LimitValue(Width, -1, 10000);

            Height = PxGeneral.LimitValue(Height, 10, 10000);

            Region = new Rectangle(X, Y, Width, Height);
        }
    }

    /// <summary>
    /// One detected object. Its values are set inside the library (internal setters) and read-only
    /// to callers; the angle and centroid are computed from Contour on demand.
    /// </summary>
    public class PxObjectsDetectedCs
    {
        #region Proprietà Pubbliche
        public double Area { get; internal set; }

        public RotatedRect MinAreaRect { get; internal set; }

        public Point[] Contour { get; internal set; }

        public Rectangle BoundingRectangle { get; internal set; }

        public double XpixelCenterCameraDistance { get; internal set; }

        public double YpixelCenterCameraDistance { get; internal set; }

        public double XpixelDistance { get; internal set; }

        public double YpixelDistance { get; internal set; }

        /// <summary>
        /// The object's angle, rounded to three decimals. It comes from PxGeometry.GetAngle0to360
        /// between (XpixelDistance, YpixelDistance) and the contour centroid. If the centroid
        /// cannot be computed, or that point lies within 3 pixels of it, MinAreaRect.Angle is used
        /// instead.
        /// </summary>
        public double Angle0to360
        {
            get
            {


                double CenterXCameraCenter;

                double CenterYCameraCenter;

                double CenterXCameraOrigin;

                double CenterYCameraOrigin;

                bool mValide;

                mValide = GetCenterOfGravity(out CenterXCameraOrigin, out CenterYCameraOrigin, out CenterXCameraCenter, out CenterYCameraCenter);

                // The length is computed even when the centroid failed, using -1,-1; the check
                // below then ignores it because mValide is false.
                var LenghtTemp = PxGeometry.GetLineLength(CenterXCameraOrigin, CenterYCameraOrigin, XpixelDistance, YpixelDistance);

                if ((!mValide) || (LenghtTemp < 3))
                    return Math.Round(MinAreaRect.Angle, 3);

                return Math.Round(PxGeometry.GetAngle0to360(XpixelDistance, YpixelDistance, CenterXCameraOrigin, CenterYCameraOrigin, true), 3);
            }
        }

        #endregion

        #region Proprietà Private
        /// <summary>
        /// Recomputes the minimum-area rectangle from Contour rather than reading the MinAreaRect
        /// property, and returns its four corners as floats.
        /// </summary>
        public PointF[] MinAreaRectVertices()
        {
            PointF[] points = new PointF[Contour.Length];

            for (int i = 0; i < Contour.Length; i++)
                points[i] = new PointF(Contour[i].X, Contour[i].Y);

            RotatedRect box = CvInvoke.MinAreaRect(points);

            PointF[] vertices = box.GetVertices();

            return vertices;
        }


        /// <summary>
        /// Returns the contour's centroid in image coordinates, M10/M00 and M01/M00, and the same
        /// point after PxGeneral.NormalizeToCameraCenter.
        /// </summary>
        public bool GetCenterOfGravity(out double CenterXCameraOrigin, out double CenterYCameraOrigin,
         out double CenterXCameraCenter, out double CenterYCameraCenter)
        {
            // All four outputs start at -1, so a caller that ignores the false return sees -1
            // rather than an unassigned value.
            CenterXCameraOrigin = -1;

            CenterYCameraOrigin = -1;

            CenterXCameraCenter = -1;

            CenterYCameraCenter = -1;

            try
            {
                VectorOfPoint v1 = new VectorOfPoint();
                v1.Push(Contour);
                Moments mom = CvInvoke.Moments(v1);
                CenterXCameraOrigin = mom.M10 / mom.M00;

                CenterYCameraOrigin = mom.M01 / mom.M00;

                double CenterXTemp = 0;
                double CenterYTemp = 0;

                PxGeneral.NormalizeToCameraCenter(CenterXCameraOrigin, CenterYCameraOrigin, out CenterXTemp, out CenterYTemp);

                CenterXCameraCenter = CenterXTemp;

                CenterYCameraCenter = CenterYTemp;
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion
    }

    /// <summary>
    /// Optional border drawn around a set's image before contours are searched. All sides default
    /// to -1, meaning no border, and the colour defaults to white (255,255,255).
    /// </summary>
    public class PxBorder
    {
        public PxBorder()
        {
            Right = Top = Bottom = Left = -1;


            Color = new Bgr(255, 255, 255);
        }

        #region Proprietà Pubbliche

        public int Left { get; set; }

        public int Right { get; set; }

        public int Top { get; set; }

        public int Bottom { get; set; }

        public Bgr Color { get; set; }
        #endregion
    }
}
