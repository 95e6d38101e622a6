/*
 * Provides static image-processing, configuration and geometry helpers for camera-based object
 * detection. Colour thresholding turns a BGR Mat into a binary mask by intersecting per-channel
 * InRange masks. XML helpers write and read values as a "Value" attribute, or read attributes
 * directly, and GetCfgRegion and LoadRegion share a "X,Y,W,H" text format. Contour filtering runs
 * GetObjectsAreaDetected, which applies an area band, then TestObjectsArea, then
 * GetObjectsDetected, which shifts region-relative coordinates back into the full frame. MyPxCore
 * must be assigned before double parsing or writing and before camera-centre normalisation,
 * because those paths read it.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using NorreVo;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
namespace PxVisionUtility
{
    public static class PxGeneral
    {
        #region HSV/RGB Range Imagefilter

        /// <summary>
        /// Builds a 0/255 mask of one HSV channel: CvInvoke.InRange sets 255 where low &lt;= value
        /// &lt;= high, both ends inclusive, and 0 elsewhere. The constant low and high images are
        /// released here, and the caller owns the returned mask.
        /// </summary>
        private static Image<Gray, Byte> _InRangeImage(Image<Hsv, Byte> _HsvImage, int _Low, int _High, int _Ch)
        {
            Image<Gray, Byte> gryImage = new Image<Gray, Byte>(_HsvImage.Width, _HsvImage.Height);
            Image<Gray, byte> lowImage = new Image<Gray, byte>(_HsvImage.Width, _HsvImage.Height, new Gray(_Low));
            Image<Gray, byte> highImage = new Image<Gray, byte>(_HsvImage.Width, _HsvImage.Height, new Gray(_High));
            CvInvoke.InRange(_HsvImage[_Ch], lowImage, highImage, gryImage);
            lowImage.Dispose();
            highImage.Dispose();
            return gryImage;
        }

        /// <summary>
        /// Same as the HSV overload, but selects channel _Ch of a BGR image, where 0 is blue, 1 is
        /// green and 2 is red.
        /// </summary>
        private static Image<Gray, Byte> _InRangeImage(Image<Bgr, Byte> _BgrImage, int _Low, int _High, int _Ch)
        {
            Image<Gray, Byte> gryImage = new Image<Gray, Byte>(_BgrImage.Width, _BgrImage.Height);
            Image<Gray, byte> lowImage = new Image<Gray, byte>(_BgrImage.Width, _BgrImage.Height, new Gray(_Low));
            Image<Gray, byte> highImage = new Image<Gray, byte>(_BgrImage.Width, _BgrImage.Height, new Gray(_High));
            CvInvoke.InRange(_BgrImage[_Ch], lowImage, highImage, gryImage);
            lowImage.Dispose();
            highImage.Dispose();
            return gryImage;
        }

        public static Emgu.CV.Mat GetThresholdImageHSV(Emgu.CV.Mat Original, int Hmin, int Hmax, int Smin, int Smax, int Vmin, int Vmax)
        {
            // The source is converted to HSV with 8-bit channels, so the hue channel uses the
            // 0–179 scale of that conversion.
            Image<Bgr, Byte> _BgrImage = Original.ToImage<Bgr, Byte>(false);
            Image<Hsv, Byte> _HsvImage = _BgrImage.Convert<Hsv, Byte>();

            #region Hmin/Hmax

            Image<Gray, Byte> _HLowImage, _HHighImage;
            // Red hue wraps around the hue scale. With Hmin 0 and Hmax above 160, the mask becomes
            // the union of hue 0..10 and 160..Hmax. For example, Hmin 0 and Hmax 179 accepts hue 5
            // and hue 170 but rejects hue 100, even though 100 lies between 0 and 179.
            if (Hmin == 0 && Hmax > 160)
            {
                _HLowImage = _InRangeImage(_HsvImage, Hmin, 10, 0);
                _HHighImage = _InRangeImage(_HsvImage, 160, Hmax, 0);
                CvInvoke.BitwiseOr(_HHighImage, _HLowImage, _HHighImage);
            }
            else
                _HHighImage = _InRangeImage(_HsvImage, Hmin, Hmax, 0);

            #endregion Hmin/Hmax

            Image<Gray, Byte> _SImage = _InRangeImage(_HsvImage, Smin, Smax, 1);
            Image<Gray, Byte> _LImage = _InRangeImage(_HsvImage, Vmin, Vmax, 2);
            // The hue mask is ANDed in place with the saturation and value masks, so a pixel stays
            // 255 only if it passes all three ranges.
            CvInvoke.BitwiseAnd(_HHighImage, _SImage, _HHighImage);
            CvInvoke.BitwiseAnd(_HHighImage, _LImage, _HHighImage);
            _HsvImage.Dispose();
            _SImage.Dispose();
            _LImage.Dispose();

            // The Mat returned belongs to the hue mask image, which is not disposed here.
            return _HHighImage.Mat;
        }

        public static Emgu.CV.Mat GetThresholdImageRGB(Emgu.CV.Mat Original, int Rmin, int Rmax, int Gmin, int Gmax, int Bmin, int Bmax)
        {
            Image<Bgr, Byte> _BgrImage = Original.ToImage<Bgr, Byte>(false);
            // Channels are indexed in BGR order, so blue is channel 0 and red is channel 2,
            // whatever the parameter order.
            Image<Gray, Byte> _BImage = _InRangeImage(_BgrImage, Bmin, Bmax, 0);
            Image<Gray, Byte> _GImage = _InRangeImage(_BgrImage, Gmin, Gmax, 1);
            Image<Gray, Byte> _RImage = _InRangeImage(_BgrImage, Rmin, Rmax, 2);
            // The blue mask accumulates the result, so its Mat holds the final intersection of all
            // three masks.
            CvInvoke.BitwiseAnd(_BImage, _GImage, _BImage);
            CvInvoke.BitwiseAnd(_BImage, _RImage, _BImage);
            _BgrImage.Dispose();
            _GImage.Dispose();
            _RImage.Dispose();

            return _BImage.Mat;
        }

        #endregion HSV/RGB Range Imagefilter

        #region CFG_FILE ROUTINES

        //XMLTOOLS
        public static void CreateElement(XmlDocument _Doc, XmlElement _Append, string _Name, string _Value)
        {
            // The value is stored in a "Value" attribute on a new child element, which is the
            // layout _GetItemValue reads back.
            XmlElement el = _Doc.CreateElement(_Name);
            el.SetAttribute("Value", _Value);
            _Append.AppendChild(el);
        }

        public static void CreateElement(XmlDocument _Doc, XmlElement _Append, string _Name, int _Value)
        {
            XmlElement el = _Doc.CreateElement(_Name);
            // int.ToString uses the current culture, while GetElementI parses it back with
            // int.Parse under the same culture.
            el.SetAttribute("Value", _Value.ToString());
            _Append.AppendChild(el);
        }

        public static void CreateElement(XmlDocument _Doc, XmlElement _Append, string _Name, bool _Value)
        {
            XmlElement el = _Doc.CreateElement(_Name);
            // bool.ToString writes "True" or "False", which Boolean.Parse in GetElementB accepts.
            el.SetAttribute("Value", _Value.ToString());
            _Append.AppendChild(el);
        }

        //PXXMLTOOLS
        public static int GetElementI(XmlNode _Element, String _Name)
        {
            // Reads the child element's "Value" attribute. int.Parse throws on text that is not an
            // integer.
            return int.Parse(_GetItemValue(_Element, _Name));
        }

        public static String GetElementS(XmlNode _Element, String _Name)
        {
            // Returns the attribute text unchanged, with no parsing.
            return _GetItemValue(_Element, _Name);
        }

        public static double GetElementD(XmlNode _Element, String _Name)
        {
            // Unlike the other getters, every failure is swallowed and turned into 0. This covers
            // a missing child, a missing attribute and unparsable text.
            try
            {
                string v = _GetItemValue(_Element, _Name);
                // Parses with the core's NewProvider, the same provider CreateElement(double)
                // writes with, so a value written on one machine reads back with the same decimal
                // separator.
                var r = double.Parse(v, MyPxCore.NewProvider);
                return r;
            }
            catch
            {
                return 0;
            }
        }

        public static Boolean GetElementB(XmlNode _Element, String _Name)
        {
            // Accepts "True"/"False" in any letter case. Anything else throws FormatException.
            return Boolean.Parse(_GetItemValue(_Element, _Name));
        }

        private static String _GetItemValue(XmlNode _Element, String _Name)
        {
            // SelectSingleNode treats _Name as an XPath relative to _Element. If nothing matches,
            // Node is null and the next line throws, and only GetElementD catches that.
            XmlNode Node = _Element.SelectSingleNode(_Name);
            return Node.Attributes.GetNamedItem("Value").Value;
        }

        /// <summary>
        /// The "set" getters read an attribute directly on _Element instead of a child element's
        /// "Value" attribute. A missing attribute makes GetNamedItem return null, and the call
        /// throws.
        /// </summary>
        public static int GetElementIset(XmlNode _Element, String _Name)
        {
            string Val = _Element.Attributes.GetNamedItem(_Name).Value;
            return int.Parse(Val);
        }

        public static byte GetElementBset(XmlNode _Element, String _Name)
        {
            // byte.Parse accepts only 0..255. Larger or negative text throws OverflowException.
            string Val = _Element.Attributes.GetNamedItem(_Name).Value;
            return byte.Parse(Val);
        }

        public static String GetElementStringset(XmlNode _Element, String _Name)
        {
            // Returns the raw attribute text. GetObjectSetBorder splits this text by commas.
            return _Element.Attributes.GetNamedItem(_Name).Value;
        }

        public static Boolean GetElementBoolset(XmlNode _Element, String _Name)
        {
            string Val = _Element.Attributes.GetNamedItem(_Name).Value;
            return Boolean.Parse(Val);
        }

        public static double GetElementDset(XmlNode _Element, String _Name)
        {
            string Val = _Element.Attributes.GetNamedItem(_Name).Value;
            // Uses NewProvider to match how CreateElement(double) formats numbers.
            return double.Parse(Val, MyPxCore.NewProvider);
        }

        public static void CreateElement(XmlDocument _Doc, XmlElement _Append, string _Name, double _Value)
        {
            XmlElement el = _Doc.CreateElement(_Name);
            // Formats with NewProvider so GetElementD and GetElementDset can parse the value back.
            el.SetAttribute("Value", _Value.ToString(MyPxCore.NewProvider));
            _Append.AppendChild(el);
        }

        public static bool GetValidFileName(string FileName)
        {
            // Returns false for an empty or whitespace-only name before the character scan.
            // Calling Trim on a null name throws.
            if (FileName.Trim() == "") return false;
            char[] InvChars = System.IO.Path.GetInvalidFileNameChars();
            // Compares every character with every entry from Path.GetInvalidFileNameChars and
            // returns false on the first match. Path separators such as '/' are among those
            // characters, so a path is rejected as a file name.
            for (int i = 0; i < FileName.Length; i++)
            {
                for (int j = 0; j < InvChars.Length; j++)
                {
                    if (FileName[i] == InvChars[j]) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Shared core instance read by the double parsers and writers and by
        /// NormalizeToCameraCenter. It must be set before any of those run.
        /// </summary>
        internal static PxCore MyPxCore { get; set; }

        #endregion CFG_FILE ROUTINES

        #region GetRectangleDimensionalData

        /// <summary>
        /// IS NECESSARY TO AFTER GET SIMMETRIC VALUE RECTANGLE REGION FROM USER SELECTION
        /// EXAMPLE:
        /// IN:      MMousePoint(334,267)   MDownPoint(492, 178)  <--no simmetric
        /// OUT:     MMousePoint(334,178)   MDownPoint(492, 267)
        /// </summary>
        private static void _GetMinMax(int _A, int _B, out int _ValMin, out int _ValMax)
        {
            // Orders two values for the caller. Equal values take the else branch, which gives the
            // same result either way.
            if (_A < _B)
            {
                _ValMin = _A;
                _ValMax = _B;
            }
            else
            {
                _ValMin = _B;
                _ValMax = _A;
            }
        }

        public static Rectangle GetRegion(Rectangle _Region, int MaxWidth, int MaxHeight)
        {
            // A width of -1 marks "no region" and becomes an empty rectangle. Any other region is
            // returned unchanged, and MaxWidth and MaxHeight are not consulted.
            if (_Region.Width == -1) return new Rectangle(0, 0, 0, 0);
            return _Region;
        }

        public static Rectangle SetRegion(Rectangle _Region)
        {
            // Clamps X and Y to 0..100000 and Width and Height to -1..100000, keeping -1 available
            // as the no-region marker. For example, (-5, 20, -3, 50) becomes (0, 20, -1, 50).
            int _RX = PxGeneral.LimitValue(_Region.X, 0, 100000);
            int _RY = PxGeneral.LimitValue(_Region.Y, 0, 100000);
            int _RW = PxGeneral.LimitValue(_Region.Width, -1, 100000);
            int _RH = PxGeneral.LimitValue(_Region.Height, -1, 100000);
            return new Rectangle(_RX, _RY, _RW, _RH);
        }

        public static bool LoadRegion(XmlNode _RegionNode, out Rectangle _Region)
        {
            _Region = new Rectangle();
            // Expects a "CameraRegion" child whose Value reads like "10,20,300,200", the format
            // GetCfgRegion writes. A missing child is not caught here.
            XmlNode Node = _RegionNode.SelectSingleNode("CameraRegion");
            string NodeAsText = Node.Attributes.GetNamedItem("Value").Value;
            string[] Values = NodeAsText.Split(',');
            // A wrong number of parts or any non-integer part returns false. In both cases _Region
            // stays the empty rectangle assigned above.
            if (Values.Length != 4) return false;
            try
            {
                int RX = int.Parse(Values[0]);
                int RY = int.Parse(Values[1]);
                int RW = int.Parse(Values[2]);
                int RH = int.Parse(Values[3]);
                _Region = new Rectangle(RX, RY, RW, RH);
            }
            catch
            {
                return false;
            }
            return true;
        }

        #endregion GetRectangleDimensionalData

        #region ObjectsImageFilteringAndDetection

        #region BorderRegion

        /// <summary>
        /// draw a colored square object Region Frame
        /// </summary>
        public static Emgu.CV.Mat GetBorderDimension(Emgu.CV.Mat Source, PxBorder Border, int Width, int Height, int OffX, int OffY)
        {
            // A BGR copy of the source is drawn on, and the result is converted back into Source
            // as grayscale. Source is therefore overwritten in place, becomes single-channel, and
            // is also returned.
            var _Img = Source.ToImage<Bgr, Byte>(false);

            // Each band lies inside the Width×Height box at (OffX, OffY). For example, with OffX
            // 10, Width 100 and Border.Right 5, the right band covers x from 105 to 110. Thickness
            // -1 fills each band solidly.
            Rectangle rect_Top = new Rectangle(OffX, OffY, Width, Border.Top);
            Rectangle rect_Right = new Rectangle(OffX + Width - Border.Right, OffY, Border.Right, Height);
            Rectangle rect_Bottom = new Rectangle(OffX, OffY + Height - Border.Bottom, Width, Border.Bottom);
            Rectangle rect_Left = new Rectangle(OffX, OffY, Border.Left, Height);

            _Img.Draw(rect_Top, Border.Color, -1);
            _Img.Draw(rect_Right, Border.Color, -1);
            _Img.Draw(rect_Bottom, Border.Color, -1);
            _Img.Draw(rect_Left, Border.Color, -1);
            CvInvoke.CvtColor(_Img.Mat, Source, ColorConversion.Bgr2Gray);

            return Source;
        }

        internal static PxBorder GetObjectSetBorder(XmlNode Node)
        {
            // Starts from a default border, so failed parsing leaves the object partly filled
            // instead of throwing.
            PxBorder Border = new PxBorder();
            try
            {
                // Expects a "Border" attribute of seven comma-separated integers: left, right,
                // top, bottom, then three colour values. The three colour values are handed to the
                // Bgr constructor in the order they are read.
                string[] _ROI_VAL = PxGeneral.GetElementStringset(Node, "Border").Split(',');
                Border.Left = int.Parse(_ROI_VAL[0]);
                Border.Right = int.Parse(_ROI_VAL[1]);
                Border.Top = int.Parse(_ROI_VAL[2]);
                Border.Bottom = int.Parse(_ROI_VAL[3]);

                int b, g, r;
                r = int.Parse(_ROI_VAL[4]); g = int.Parse(_ROI_VAL[5]); b = int.Parse(_ROI_VAL[6]);
                Border.Color = new Bgr(r, g, b);
            }
            catch { }
            return Border;
        }

        #endregion BorderRegion

        public static string ModelImagesPath { get; set; }

        internal static bool TestObjectsArea(PxObiectsSet Set, ref RotatedRect Rect, VectorOfPoint _PointContour)
        {
            double DiameterX, DiameterY;
            double PixDistanceX, PixDistanceY;
            PointF[] RectCorners;

            int _MaxVal, _MinVal;

            // _GetMinMax orders the truncated width and height, but only the swap logic below
            // affects the result.
            _GetMinMax((int)Rect.Size.Width, (int)Rect.Size.Height, out _MinVal, out _MaxVal);

            RectCorners = Rect.GetVertices();
            // The angle of the rectangle edge from vertex 0 to vertex 3 is rounded to 3 decimals.
            // It decides whether width and height must be swapped to match the stored orientation.
            double Angle = Math.Round(PxGeometry.GetAngle0to360(RectCorners[0].X, RectCorners[0].Y, RectCorners[3].X, RectCorners[3].Y, true), 3);

            if (Angle > 0 && Angle < 45)
            {
                DiameterX = Rect.Size.Width;
                DiameterY = Rect.Size.Height;
            }
            else
            {
                // Outside the 0 to 45 band, the sides are swapped and written back through the ref
                // parameter. The caller's RotatedRect then carries the swapped size into the
                // detected object.
                DiameterX = Rect.Size.Height;
                DiameterY = Rect.Size.Width;
                Rect.Size = new SizeF((float)DiameterX, (float)DiameterY);
            }
            switch (Set.AreaType)
            {
                // Free areas pass every contour. Only the area band in GetObjectsAreaDetected
                // limits them.
                case PxObiectsSet.TypeArea.Free: return true;

                #region Rectangle

                case PxObiectsSet.TypeArea.Rectangle:
                    // Each tolerance is a percentage of the expected side, with a floor of 1
                    // pixel. For example, width 200 with 5 percent gives 10, so widths from 190 to
                    // 210 pass.
                    Double ToleranceRectWidth = (double)Set.RectWidthDetected * (double)Set.RectWidthTolerance / 100;
                    Double ToleranceRectHeight = (double)Set.RectHeightDetected * (double)Set.RectHeightTolerance / 100;

                    if (ToleranceRectWidth < 1) ToleranceRectWidth = 1;
                    if (ToleranceRectHeight < 1) ToleranceRectHeight = 1;
                    PixDistanceX = DiameterX;
                    PixDistanceY = DiameterY;

                    if (PixDistanceX > Set.RectWidthDetected + ToleranceRectWidth) return false;
                    if (PixDistanceX < Set.RectWidthDetected - ToleranceRectWidth) return false;
                    if (PixDistanceY > Set.RectHeightDetected + ToleranceRectHeight) return false;
                    if (PixDistanceY < Set.RectHeightDetected - ToleranceRectHeight) return false;

                    return true;

                #endregion Rectangle

                #region Circle

                case PxObiectsSet.TypeArea.Circle:
                    // The diameter estimate is twice the mean distance of the contour points from
                    // the rotated rectangle's centre. A ring of points 50 pixels from the centre
                    // gives 100.
                    Point[] _Points = _PointContour.ToArray();
                    double AvrgDist = 0;
                    Point _CenterPoint = new Point(Convert.ToInt32(Rect.Center.X), Convert.ToInt32(Rect.Center.Y));
                    for (int i = 0; i < _Points.Length; i++)
                    {
                        double ValdistPixelPoints;
                        ValdistPixelPoints = PxGeometry.GetLineLength(_Points[i], _CenterPoint);
                        AvrgDist += ValdistPixelPoints;
                    }
                    double Distance = AvrgDist / _Points.Length;
                    Distance *= 2;

                    // ValRadius holds CircleDiameterDetected and is compared against diameters.
                    double ValRadius = (double)Set.CircleDiameterDetected;

                    // The band is diameter ± tolerance percent. With 100 and 10 percent, both
                    // rectangle sides and the point-based estimate must lie in 90..110.
                    double ToleranceDiameter = ValRadius * Set.DiameterTolerance / 100;
                    DiameterX = Rect.Size.Width;
                    DiameterY = Rect.Size.Height;
                    if (DiameterX < ValRadius - (ToleranceDiameter)) return false;
                    if (DiameterY < ValRadius - (ToleranceDiameter)) return false;
                    if (DiameterX > ValRadius + (ToleranceDiameter)) return false;
                    if (DiameterY > ValRadius + (ToleranceDiameter)) return false;
                    if (Distance > ValRadius + (ToleranceDiameter)) return false;
                    if (Distance < ValRadius - (ToleranceDiameter)) return false;

                    return true;

                    #endregion Circle
            }
            // An AreaType with no case here rejects the contour.
            return false;
        }

        internal static void GetObjectsAreaDetected(PxObiectsSet Set, VectorOfVectorOfPoint Contours, List<PxObjectsDetectedCs> Objects, bool IsColor)
        {
            // Works out one contour-area band for the whole set, then filters every contour
            // through the area check, the shape check and two checks that drop contours matching
            // the region outline.
            double borderLow, borderHigh;
            borderLow = borderHigh = 0;
            switch (Set.AreaType)
            {
                case PxObiectsSet.TypeArea.Free:
                    borderLow = Set.MinAreaDetected;
                    borderHigh = Set.MaxAreaDetected;
                    break;

                case PxObiectsSet.TypeArea.Circle:
                    Double BaseRadius, AreaCircle;
                    // The expected area is that of a circle with the detected diameter, truncated
                    // to int, plus or minus the percentage tolerance, also truncated. With
                    // diameter 100 and 10 percent: 7853.98 becomes 7853, the tolerance 785.3
                    // becomes 785, and the band is 7068..8638.
                    BaseRadius = (Set.CircleDiameterDetected / 2);
                    AreaCircle = BaseRadius * BaseRadius * Math.PI;
                    borderLow = borderHigh = (int)AreaCircle;
                    Double ToleranceCircleArea = borderLow * Set.DiameterTolerance / 100;
                    borderLow = borderLow - (int)ToleranceCircleArea;
                    borderHigh = borderHigh + (int)ToleranceCircleArea;

                    break;

                case PxObiectsSet.TypeArea.Rectangle:
                    // Uses the larger of the two side tolerances as a percentage of the area, then
                    // squares it. With 200×100 and 5 percent: 20000 gives 1000, squared to
                    // 1000000, so the band is -980000..1020000.
                    borderLow = Set.RectWidthDetected * Set.RectHeightDetected;
                    borderHigh = borderLow;
                    double ToleranceRectArea;
                    if (Set.RectWidthTolerance > Set.RectHeightTolerance)
                        ToleranceRectArea = borderLow * Set.RectWidthTolerance / 100;
                    else
                        ToleranceRectArea = borderLow * Set.RectHeightTolerance / 100;
                    ToleranceRectArea = ToleranceRectArea * ToleranceRectArea;
                    borderLow = borderLow - (int)ToleranceRectArea;
                    borderHigh = borderHigh + (int)ToleranceRectArea;

                    break;
            }
            // An upper bound of 0 means no upper limit. In Free mode, a MaxAreaDetected of 0
            // therefore accepts any large area.
            if (borderHigh == 0) borderHigh = int.MaxValue;

            for (int i = 0; i < Contours.Size; ++i)
            {
                // ContourArea with false returns an unsigned area, so orientation does not matter.
                double area = CvInvoke.ContourArea(Contours[i], false);
                if (area < borderLow || area > borderHigh) continue;   //by area size

                VectorOfPoint _PointContour = Contours[i];
                Rectangle _Rectangle = CvInvoke.BoundingRectangle(_PointContour);
                RotatedRect _rotRect = CvInvoke.MinAreaRect(Contours[i]);

                // TestObjectsArea may swap the rectangle's size through ref before it is stored in
                // the object.
                if (!TestObjectsArea(Set, ref _rotRect, _PointContour)) continue;

                // GetObjectsDetected moves _Rectangle into full-frame coordinates through ref, so
                // the checks that follow compare the shifted rectangle with Set.Region.
                PxObjectsDetectedCs _Object = GetObjectsDetected(Set, area, _PointContour, ref _rotRect, ref _Rectangle);

                if (Set.Region.Width > 0)
                {
                    //CHECK FOR REDUNDANT OBJECTS
                    if ((_Rectangle.X == Set.Region.X && _Rectangle.Y == Set.Region.Y && _Rectangle.Width == Set.Region.Width && _Rectangle.Height == Set.Region.Height)) continue;
                    if (IsColor)
                    {
                        // For colour input, the border bands drawn by GetBorderDimension can leave
                        // a contour around the inner area. Its box starts at region offset plus
                        // left/top border and spans the region minus both borders plus 1, and it
                        // is skipped too.
                        int OffX = (Set.Region.X + Set.Border.Left);
                        int OffY = (Set.Region.Y + Set.Border.Top);
                        int Width = Set.Region.Width - Set.Border.Right - Set.Border.Left + 1;
                        int Height = Set.Region.Height - Set.Border.Top - Set.Border.Bottom + 1;
                        if ((_Rectangle.X == OffX && _Rectangle.Y == OffY && _Rectangle.Width == Width && _Rectangle.Height == Height)) continue;
                    }
                }

                Objects.Add(_Object);       // THIS OBJECT Is Valid.
            }
        }

        private static PxObjectsDetectedCs GetObjectsDetected(PxObiectsSet Set, double Area, VectorOfPoint PointContour, ref RotatedRect RotRect, ref Rectangle Rect)
        {
            PxObjectsDetectedCs Object = new PxObjectsDetectedCs();
            // A region width of -1 means the image was not cropped, so no offset is added.
            // Otherwise the centre and bounding box are moved from region coordinates to frame
            // coordinates.
            if (Set.Region.Width != -1)
            {
                RotRect.Center.X = RotRect.Center.X + Set.Region.X;
                RotRect.Center.Y = RotRect.Center.Y + Set.Region.Y;
                Rect.X = Rect.X + Set.Region.X;
                Rect.Y = Rect.Y + Set.Region.Y;
            }
            Object.Area = Area;
            Object.MinAreaRect = RotRect;
            Object.BoundingRectangle = Rect;
            Object.XpixelDistance = RotRect.Center.X;
            Object.YpixelDistance = RotRect.Center.Y;
            // The contour is copied into an array before shifting, so the offsets below change the
            // object's copy.
            Object.Contour = PointContour.ToArray();
            if (Set.Region.Width != -1)
            {
                //treat point coordinate from ROI to original cell image
                for (int i = 0; i < Object.Contour.Length; i++)
                {
                    Object.Contour[i].X = Object.Contour[i].X + Set.Region.X;
                    Object.Contour[i].Y = Object.Contour[i].Y + Set.Region.Y;
                }
            }

            double ValX, ValY;
            // The shifted centre is also expressed relative to the frame centre.
            NormalizeToCameraCenter(Object.XpixelDistance, Object.YpixelDistance, out ValX, out ValY);
            Object.XpixelCenterCameraDistance = ValX;
            Object.YpixelCenterCameraDistance = ValY;
            return Object;
        }

        public static void NormalizeToCameraCenter(double XpixelDistance, double YpixelDistance, out double XpixelCenterCameraDistance, out double YpixelCenterCameraDistance)
        {
            // Half the current frame size is the origin. For example, in a 640×480 frame the point
            // (400, 100) becomes (80, -140). MyPxCore and its camera must already be set.
            double _width = PxGeneral.MyPxCore.MyPxCamera.CurrentFrameWidth / 2.0;
            double _height = PxGeneral.MyPxCore.MyPxCamera.CurrentFrameHeight / 2.0;
            XpixelCenterCameraDistance = XpixelDistance - _width;
            YpixelCenterCameraDistance = YpixelDistance - _height;
        }

        public static XmlElement GetCfgRegion(XmlDocument _Doc, Rectangle _Region)
        {
            XmlElement _Element = _Doc.CreateElement("CameraRegion");
            // Writes the "X,Y,W,H" form that LoadRegion splits and parses back.
            String _Val = _Region.X.ToString() + "," + _Region.Y.ToString() + "," + _Region.Width.ToString() + "," + _Region.Height.ToString();
            _Element.SetAttribute("Value", _Val);
            return _Element;
        }

        public static void FillPolyCircle(ref Image<Bgr, byte> BgrImage, PxDetectorSet Set)
        {
            // Builds an all-black mask the size and channel count of the input. It then draws a
            // filled white disc centred at RegionPar[0], RegionPar[1] with radius RegionPar[2],
            // each truncated to int.
            Emgu.CV.Mat SetRegionImage = new Emgu.CV.Mat(BgrImage.Rows, BgrImage.Cols, Emgu.CV.CvEnum.DepthType.Cv8U, BgrImage.NumberOfChannels);
            SetRegionImage.SetTo(new MCvScalar(0, 0, 0));
            CvInvoke.Circle(SetRegionImage, new System.Drawing.Point((int)Set.RegionPar[0],
                            (int)Set.RegionPar[1]), (int)Set.RegionPar[2],
                            new MCvScalar(255, 255, 255), -1);

            Emgu.CV.Mat MaskedImage = new Emgu.CV.Mat();
            // ANDing with the mask keeps pixels inside the disc and zeroes those outside. The ref
            // parameter is then replaced by a new image.
            CvInvoke.BitwiseAnd(BgrImage, SetRegionImage, MaskedImage);
            BgrImage = MaskedImage.ToImage<Bgr, Byte>();
        }

        internal static int GetPixelGrayValue(Image<Bgr, byte> ColorImage, int Row, int Col, int RgbChannel)
        {
            // Data is indexed as [Col, Row, channel], with bytes 0, 1 and 2 being blue, green and
            // red.
            byte _B = ColorImage.Data[Col, Row, 0];
            byte _G = ColorImage.Data[Col, Row, 1];
            byte _R = ColorImage.Data[Col, Row, 2];
            int gray = 0;

            switch (RgbChannel)
            {
                // Mode 0 averages the three channels with integer division, so B 30, G 60, R 91
                // gives 181 / 3 = 60. Modes 1 to 3 return red, green or blue, and any other mode
                // returns 0.
                case 0: gray = (_B + _G + _R) / 3; break;
                case 1: gray = _R; break;
                case 2: gray = _G; break;
                case 3: gray = _B; break;
            }
            return gray;
        }

        #endregion ObjectsImageFilteringAndDetection

        public enum NearLevel
        {
            /// <summary>
            /// Half-widths used by IsNearPoint: VeryNear 5, NormalNear 10 and Fast 20 pixels.
            /// </summary>
            VeryNear = 0,
            NormalNear = 1,
            Fast = 2
        }

        public static bool IsNearPoint(Point TestPoint, Point TargetPoint, NearLevel Level = NearLevel.NormalNear)
        {
            int _LimXmin, _LimYmin, _LimXmax, _LimYmax;
            // 5 is the VeryNear value and is kept when no case below matches.
            int NearVal = 5;

            switch (Level)
            {
                case NearLevel.NormalNear: NearVal = 10; break;
                case NearLevel.Fast: NearVal = 20; break;
            }

            // Tests an inclusive square, not a circle. With target (100, 100) and NormalNear,
            // (110, 95) is near but (111, 100) is not.
            _LimXmin = TargetPoint.X - NearVal;
            _LimYmin = TargetPoint.Y - NearVal;
            _LimXmax = TargetPoint.X + NearVal;
            _LimYmax = TargetPoint.Y + NearVal;
            if (TestPoint.X < _LimXmin) return false;
            if (TestPoint.X > _LimXmax) return false;
            if (TestPoint.Y < _LimYmin) return false;
            if (TestPoint.Y > _LimYmax) return false;
            return true;
        }

        internal static void GetGripCoordinates(Double _Xstart, Double _Ystart, Double Width, Double _Angle, out double WidthX, out double WidthY)
        {
            // The angle is rotated back by a quarter turn in radians, then the point Width away
            // along it is returned, with Y subtracted. For example, an input angle of π/2 gives
            // (Xstart + Width, Ystart), and 0 gives (Xstart, Ystart + Width).
            _Angle = _Angle - Math.PI / 2;
            WidthX = _Xstart + Math.Cos(_Angle) * (double)Width;
            WidthY = _Ystart - Math.Sin(_Angle) * (double)Width;
        }

        public static Point[] GetInterpolationPoints(Double StartX, Double StartY, Double EndX, Double EndY, bool _Reverse = false)
        {
            double _CurrX = StartX;
            double _CurrY = StartY;
            // The angle is fed to Math.Sin and Math.Cos, so it is used as radians.
            double Angle = PxGeometry.GetAngle0to360(EndX, EndY, _CurrX, _CurrY, false);
            double Distance = PxGeometry.GetLineLength(StartX, StartY, EndX, EndY);
            double i = 0;
            double Resolution = 1;
            int _xval, _yval;
            double IntVal, IntVal2;
            // The point count is the line length rounded by Convert.ToInt32, which rounds halves
            // to even. A length of 4.6 gives 5 points, 2.5 gives 2, and a zero length gives an
            // empty array.
            int InterpolationVal = Convert.ToInt32(Distance);
            List<Point> PointList = new List<Point>();
            // Steps one unit at a time from the start. The first point is the start itself and the
            // endpoint is not added.
            while (i < InterpolationVal)
            {
                double _SubI = Math.Sin(Angle) * i;
                // Normal mode adds cos·i to X and subtracts sin·i from Y. Reverse mode flips both
                // signs.
                if (!_Reverse)
                {
                    IntVal = _CurrX + Math.Cos(Angle) * i;
                    _SubI = -_SubI;
                }
                else
                {
                    IntVal = _CurrX - Math.Cos(Angle) * i;
                }
                IntVal2 = _CurrY + _SubI;

                _xval = Convert.ToInt32(IntVal);
                _yval = Convert.ToInt32(IntVal2);
                PointList.Add(new Point(_xval, _yval));
                i = i + Resolution;
            }
            return PointList.ToArray();
        }

        #region Limiters

        public static int LimitValue(int Value, int Min, int Max)
        {
            // Clamps to Min..Max. If Min is greater than Max, the Max check runs last and wins, so
            // LimitValue(5, 10, 3) returns 3.
            if (Value < Min) Value = Min;
            if (Value > Max) Value = Max;
            return Value;
        }

        public static double LimitValue(double Value, double Min, double Max)
        {
            // Same clamping as the int overload. A NaN value fails both comparisons and is
            // returned unchanged.
            if (Value < Min) Value = Min;
            if (Value > Max) Value = Max;
            return Value;
        }

        #endregion Limiters
    }
}
