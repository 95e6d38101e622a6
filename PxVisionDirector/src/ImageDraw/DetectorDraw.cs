/*
 * Draws inspection results directly onto a BGR image passed in by the caller. The gray, contrast
 * and brightness methods share one sequence: region outline or fill, then any filled Poly
 * polygons, then per-pixel marks where the detector has them, optional handle markers, and finally
 * a green index label, which goes last so nothing covers it. The object methods loop over detected
 * objects and draw a red box or simplified contour, two kinds of cross, an optional minimum-area
 * rectangle and a number. The region-and-border methods shade four filled strips inside a region
 * or the whole image. The line and circle helpers draw plain overlays.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using NorreVo;
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace ImageDraw
{
    /// <summary>
    /// Holds no state of its own: every method draws into the image it is given, and only
    /// TrasfFromDetectorToPxSet returns a value.
    /// </summary>
    public static class DetectorDraw
    {
        
        /// <summary>
        /// Fills each polygon in Poly with the scalar (255, 0, 127), which on a Bgr image means
        /// blue 255, green 0, red 127.
        /// </summary>
        private static void _DrawGrayInvalidRegion(Image<Bgr, Byte> _SaveImage, PxGrayDetectorSet _Val)  //invalid draw
        {
            for (int i = 0; i < _Val.Poly.Count; i++)
            {
                if (_Val.Poly[i].Size == 0) { continue; } //nothing to draw
                CvInvoke.FillConvexPoly(_SaveImage, _Val.Poly[i], new MCvScalar(255, 0, 127), LineType.EightConnected);
            }
        }

        /// <summary>
        /// Recolors each detected pixel in place, and only when _Open is true. Data is indexed
        /// [row, column, channel], so Y comes first, and any point outside the image throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static void _DrawGrayPixelFound(Image<Bgr, Byte> _SaveImage, PxGrayDetectorSet _Val, bool _Open)  //invalid draw found
        {
            if (_Open)
            {
                // GetOk is read once, so every pixel gets the same color: green when true, red
                // when false.
                bool v = _Val.GetOk;
                for (int i = 0; i < _Val.PixelsDetected.Count; i++)
                {
                    int ry = _Val.PixelsDetected[i].Y;
                    int rx = _Val.PixelsDetected[i].X;

                    // Blue is cleared in both outcomes, so only the green and red channels depend
                    // on the result.
                    _SaveImage.Data[ry, rx, 0] = 0;
                    if (v)
                    {
                        _SaveImage.Data[ry, rx, 1] = 255;
                        _SaveImage.Data[ry, rx, 2] = 0;
                    }
                    else
                    {
                        _SaveImage.Data[ry, rx, 1] = 0;
                        _SaveImage.Data[ry, rx, 2] = 255;
                    }
                }
            }
        }


        /// <summary>
        /// Draws a 2-pixel red outline that sits just outside the region. RegionPar holds x, y,
        /// width and height for a rectangle, or center x, center y and radius for a circle.
        /// </summary>
        public static void DrawGrayRegion(Image<Bgr, Byte> SaveImage, PxGrayDetectorSet Val)
        {
            if (Val.TypeRegion == PxDetectorSet.PxTypeRoiRegion.Rect)
            {
                Rectangle rReg = new Rectangle();
                // The rectangle grows by 2 on every side, so RegionPar {10, 20, 100, 50} becomes
                // X=8, Y=18, W=104, H=54.
                rReg.X = Convert.ToInt32(Val.RegionPar[0] - 2);
                rReg.Y = Convert.ToInt32(Val.RegionPar[1] - 2);
                rReg.Width = Convert.ToInt32(Val.RegionPar[2] + 4);
                rReg.Height = Convert.ToInt32(Val.RegionPar[3] + 4);
                SaveImage.Draw(rReg, new Bgr(0, 0, 255), 2, LineType.EightConnected);
            }
            else
            {
                // The circle keeps the region's center and grows the radius by 4, so radius 30 is
                // drawn as 34.
                CircleF R = new CircleF(new PointF((float)Val.RegionPar[0], (float)Val.RegionPar[1]), (float)Val.RegionPar[2] + 4);
                SaveImage.Draw(R, new Bgr(0, 0, 255), 2, LineType.EightConnected);
            }
        }

        /// <summary>
        /// Step order matters: the outline first, then the polygons and pixel marks over it, then
        /// handles, then the label on top.
        /// </summary>
        public static void DrawGrayDetector(Image<Bgr, Byte> SaveImage, PxGrayDetectorSet Val, int Index, bool Open, bool HandlesDraw)
        {
            DrawGrayRegion(SaveImage, Val);
            double posx, posy;
            // Picks a label anchor just above and left of the region: the rectangle's top-left
            // corner or the circle's bounding-box corner.
            if (Val.TypeRegion == PxDetectorSet.PxTypeRoiRegion.Rect)
            {
                // For x=10, y=20: posx = 8 - 5 = 3 and posy = 18 - 5 = 13.
                posx = Convert.ToInt32(Val.RegionPar[0] - 2) - 5;
                posy = Convert.ToInt32(Val.RegionPar[1] - 2) - 5;
            }
            else
            {
                // For center (100, 80) and radius 30: posx = 70 - 3 = 67 and posy = 50 - 3 = 47.
                posx = Convert.ToInt32(Val.RegionPar[0] - Val.RegionPar[2]) - 3;
                posy = Convert.ToInt32(Val.RegionPar[1] - Val.RegionPar[2]) - 3;
            }
            _DrawGrayInvalidRegion(SaveImage, Val);
            _DrawGrayPixelFound(SaveImage, Val, Open);
            if (HandlesDraw)
            {
                // TrasfFromDetectorToPxSet writes StartX, StartY, EndX, EndY and Width into Val
                // itself, so those values change whenever handles are drawn.
                PxCore.PxSetI TempLine = TrasfFromDetectorToPxSet(Val);
                GenericDraw.DrawHandles(SaveImage, TempLine);
            }
            // Index is zero-based, so Index + 1 makes the first detector show "1". OpenCV places
            // the text point at its bottom-left, so the number sits above the anchor.
            SaveImage.Draw((Index + 1).ToString(), new System.Drawing.Point((int)posx, (int)posy), FontFace.HersheyDuplex, 1.8, new Bgr(0, 255, 0), 3, LineType.EightConnected);
        }

        /// <summary>
        /// Describes the region's handle line as a vertical segment along its right edge and
        /// returns the same object it was given, now viewed as PxSetI.
        /// </summary>
        public static PxCore.PxSetI TrasfFromDetectorToPxSet (PxDetectorSet DataSet)
        {
            // This is a reference cast, not a copy, so the writes below change DataSet. It throws
            // InvalidCastException if the runtime object is not a PxSetI.
            PxCore.PxSetI Temp = (PxCore.PxSetI)(object)DataSet;
            if (DataSet.TypeRegion==PxDetectorSet.PxTypeRoiRegion.Rect)
            {
                // Rectangle {10, 20, 100, 50}: start (110, 20), end (110, 70), Width 100, which is
                // the right edge from top to bottom.
                Temp.StartX = DataSet.RegionPar[0] + DataSet.RegionPar[2];
                Temp.StartY = DataSet.RegionPar[1];
                Temp.EndX = Temp.StartX;
                Temp.EndY = DataSet.RegionPar[1] + DataSet.RegionPar[3];
                Temp.Width = DataSet.RegionPar[2];
                
            }
            else
            {
                // Circle center (100, 80), radius 30: start (130, 50), end (130, 110), Width 60,
                // which is a vertical line at the rightmost x spanning the diameter.
                Temp.StartX = DataSet.RegionPar[0] + DataSet.RegionPar[2];
                Temp.StartY = DataSet.RegionPar[1] - DataSet.RegionPar[2];
                Temp.EndX = Temp.StartX;
                Temp.EndY = DataSet.RegionPar[1] + DataSet.RegionPar[2];
                Temp.Width = DataSet.RegionPar[2]*2;
            }
            return Temp;
        }







        /// <summary>
        /// Same fill as the gray version: non-empty Poly entries are filled with (255, 0, 127).
        /// </summary>
        private static void _DrawContrastInvalidRegion(Image<Bgr, Byte> _SaveImage, PxContrastDetectorSet _Val)  //invalid draw
        {
            for (int i = 0; i < _Val.Poly.Count; i++)
            {
                if (_Val.Poly[i].Size==0) { continue; } //nothing to draw
                CvInvoke.FillConvexPoly(_SaveImage, _Val.Poly[i], new MCvScalar(255,0,127), LineType.EightConnected);
            }
        }

        /// <summary>
        /// Colors the dark and bright pixel lists in place, and only when Open is true. The same
        /// [row, column, channel] indexing and bounds rule as the gray pixel marks apply.
        /// </summary>
        private static void _DrawContrastPixelFound(Image<Bgr, Byte> _SaveImage, PxContrastDetectorSet _Val, bool Open)  //invalid draw found
        {
            if (Open)
            {
                byte DarkR, DarkG, DarkB, BrightR, BrightG, BrightB;
                // Passing result: dark pixels turn yellow (B0, G255, R255) and bright pixels
                // green. Failing result: dark turns black and bright turns white.
                if (_Val.GetOk)
                {
                    DarkB = 0;
                    DarkG = 255;
                    DarkR = 255;
                    BrightR = 0;
                    BrightG = 255;
                    BrightB = 0;
                }
                else
                {
                    DarkB = 0;
                    DarkG = 0;
                    DarkR = 0;
                    BrightR = 255;
                    BrightG = 255;
                    BrightB = 255;  
                }
                for (int i = 0; i < _Val.PixelDark.Count; i++)
                {
                    int ry = _Val.PixelDark[i].Y;
                    int rx = _Val.PixelDark[i].X;

                    _SaveImage.Data[ry, rx, 0] = DarkB;
                    _SaveImage.Data[ry, rx, 1] = DarkG;
                    _SaveImage.Data[ry, rx, 2] = DarkR;
                }
                // Bright pixels are written after dark ones, so a point in both lists ends up in
                // the bright color.
                for (int i = 0; i < _Val.PixelBright.Count; i++)
                {
                    int ry = _Val.PixelBright[i].Y;
                    int rx = _Val.PixelBright[i].X;

                    _SaveImage.Data[ry, rx, 0] = BrightB;
                    _SaveImage.Data[ry, rx, 1] = BrightG;
                    _SaveImage.Data[ry, rx, 2] = BrightR;
                }
            }
        }


        /// <summary>
        /// Same outline rule as DrawGrayRegion: the rectangle grows by 2 per side and the circle
        /// radius grows by 4, drawn in red at thickness 2.
        /// </summary>
        public static void DrawContrastRegion(Image<Bgr, Byte> SaveImage, PxContrastDetectorSet Val)
        {
            if (Val.TypeRegion == PxDetectorSet.PxTypeRoiRegion.Rect)
            {
                Rectangle rReg = new Rectangle();
                rReg.X = Convert.ToInt32(Val.RegionPar[0] - 2);
                rReg.Y = Convert.ToInt32(Val.RegionPar[1] - 2);
                rReg.Width = Convert.ToInt32(Val.RegionPar[2] + 4);
                rReg.Height = Convert.ToInt32(Val.RegionPar[3] + 4);
                SaveImage.Draw(rReg, new Bgr(0, 0, 255), 2, LineType.EightConnected);
            }
            else
            {
                CircleF R = new CircleF(new PointF((float)Val.RegionPar[0], (float)Val.RegionPar[1]), (float)Val.RegionPar[2] + 4);
                SaveImage.Draw(R, new Bgr(0, 0, 255), 2, LineType.EightConnected);
            }
        }

        /// <summary>
        /// Follows the same order as DrawGrayDetector, with the contrast polygons and dark/bright
        /// pixel marks in place of the gray ones.
        /// </summary>
        public static void DrawContrastDetector(Image<Bgr, Byte> SaveImage, PxContrastDetectorSet Val, int Index, bool Open, bool HandlesDraw)
        {
            DrawContrastRegion(SaveImage, Val);
            double posx, posy;
            if (Val.TypeRegion == PxDetectorSet.PxTypeRoiRegion.Rect)
            {
                posx = Convert.ToInt32(Val.RegionPar[0] - 2) - 5;
                posy = Convert.ToInt32(Val.RegionPar[1] - 2) - 5;
            }
            else
            {
                posx = Convert.ToInt32(Val.RegionPar[0] - Val.RegionPar[2]) - 3;
                posy = Convert.ToInt32(Val.RegionPar[1] - Val.RegionPar[2]) - 3;
            }
            _DrawContrastInvalidRegion(SaveImage, Val);
            _DrawContrastPixelFound(SaveImage, Val, Open);
            if (HandlesDraw)
            {
                PxCore.PxSetI TempLine = TrasfFromDetectorToPxSet(Val);
                GenericDraw.DrawHandles(SaveImage, TempLine);
            }
            SaveImage.Draw((Index + 1).ToString(), new System.Drawing.Point((int)posx, (int)posy), FontFace.HersheyDuplex, 1.8, new Bgr(0, 255, 0), 3, LineType.EightConnected);
        }








        /// <summary>
        /// Same polygon fill as the other detectors.
        /// </summary>
        private static void _DrawBrightnessInvalidRegion(Image<Bgr, Byte> _SaveImage, PxBrightnessDetectorSet _Val)  //invalid draw
        {
            for (int i = 0; i < _Val.Poly.Count; i++)
            {
                if (_Val.Poly[i].Size == 0) { continue; } //nothing to draw
                CvInvoke.FillConvexPoly(_SaveImage, _Val.Poly[i], new MCvScalar(255, 0, 127), LineType.EightConnected);
            }
        }

        /// <summary>
        /// Unlike the gray and contrast versions, this method shows the result through the region
        /// itself rather than through per-pixel marks.
        /// </summary>
        public static void DrawBrightnessRegion(Image<Bgr, Byte> SaveImage, PxBrightnessDetectorSet Val, bool Open)
        {
            if (Val.TypeRegion == PxDetectorSet.PxTypeRoiRegion.Rect)
            {
                Rectangle rReg = new Rectangle();
                rReg.X = Convert.ToInt32(Val.RegionPar[0] - 2);
                rReg.Y = Convert.ToInt32(Val.RegionPar[1] - 2);
                rReg.Width = Convert.ToInt32(Val.RegionPar[2] + 4);
                rReg.Height = Convert.ToInt32(Val.RegionPar[3] + 4);
                // Thickness -1 fills the enlarged shape: green when GetOk is true, red when false.
                // When Open is false, only a 2-pixel red outline is drawn.
                if (Open)
                {
                    if (Val.GetOk) SaveImage.Draw(rReg, new Bgr(0, 255, 0), -1, LineType.EightConnected);
                    else SaveImage.Draw(rReg, new Bgr(0, 0, 255), -1, LineType.EightConnected);
                }
                else SaveImage.Draw(rReg, new Bgr(0, 0, 255), 2, LineType.EightConnected);
            }
            else
            {
                CircleF R = new CircleF(new PointF((float)Val.RegionPar[0], (float)Val.RegionPar[1]), (float)Val.RegionPar[2] + 4);
                if (Open)
                {
                    if (Val.GetOk) SaveImage.Draw(R, new Bgr(0, 255, 0), -1, LineType.EightConnected);
                    else SaveImage.Draw(R, new Bgr(0, 0, 255), -1, LineType.EightConnected);
                }
                else SaveImage.Draw(R, new Bgr(0, 0, 255), 2, LineType.EightConnected);
            }
        }

        /// <summary>
        /// Has no pixel-mark step. The region fill comes first, so the polygons, handles and label
        /// drawn after it stay visible over it.
        /// </summary>
        public static void DrawBrightnessDetector(Image<Bgr, Byte> SaveImage, PxBrightnessDetectorSet Val, int Index, bool Open, bool HandlesDraw)
        {
            DrawBrightnessRegion(SaveImage, Val, Open);
            double posx, posy;
            if (Val.TypeRegion == PxDetectorSet.PxTypeRoiRegion.Rect)
            {
                posx = Convert.ToInt32(Val.RegionPar[0] - 2) - 5;
                posy = Convert.ToInt32(Val.RegionPar[1] - 2) - 5;
            }
            else
            {
                posx = Convert.ToInt32(Val.RegionPar[0] - Val.RegionPar[2]) - 3;
                posy = Convert.ToInt32(Val.RegionPar[1] - Val.RegionPar[2]) - 3;
            }
            _DrawBrightnessInvalidRegion(SaveImage, Val);
            if (HandlesDraw)
            {
                PxCore.PxSetI TempLine = TrasfFromDetectorToPxSet(Val);
                GenericDraw.DrawHandles(SaveImage, TempLine);
            }
            SaveImage.Draw((Index + 1).ToString(), new System.Drawing.Point((int)posx, (int)posy), FontFace.HersheyDuplex, 1.8, new Bgr(0, 255, 0), 3, LineType.EightConnected);
        }

        #region blob area draw
        /// <summary>
        /// For each object: a red bounding box unless contours are shown, a 30×30 green cross at
        /// XpixelDistance/YpixelDistance, and a 50×50 blue cross at the center of gravity. Then the
        /// optional yellow minimum-area rectangle, a red 1-based number at the box's top-left, and
        /// the optional contour.
        /// </summary>
        public static void DrawObjectsColorDetector(Image<Bgr, Byte> SaveImage, PxObjectsColorDetectorSet Val, bool ShowContour, bool ShowMinAreaRect)
        {
            // vp is reused across objects as ApproxPolyDP's output, and each call replaces its
            // contents.
            VectorOfPoint vp = new VectorOfPoint();
            LineSegment2D l;
            for (int i = 0; i < Val.ColorObjectsDetected.Count; i++)
            {
                // The box is skipped when the contour is shown, so the two outlines don't overlap.
                if (!ShowContour)
                    SaveImage.Draw(Val.ColorObjectsDetected[i].BoundingRectangle, new Bgr(System.Drawing.Color.Red), 3);
                GenericDraw.DrawCross(ref SaveImage, (float)Val.ColorObjectsDetected[i].XpixelDistance, (float)Val.ColorObjectsDetected[i].YpixelDistance, 30, 30, new Bgr(0, 255, 0), 2);
                bool ret;
                double xscale, yscale, xcog, ycog;
                // The blue cross is drawn only when GetCenterOfGravity returns true, and it uses
                // the first two out values.
                ret = Val.ColorObjectsDetected[i].GetCenterOfGravity(out xscale, out yscale, out xcog, out ycog);
                if (ret) GenericDraw.DrawCross(ref SaveImage, (float)xscale, (float)yscale, 50, 50, new Bgr(255, 0, 0), 2);
                if (ShowMinAreaRect)
                {
                    // Joins the vertices in order, and the last one links back to the first to
                    // close the shape.
                    PointF[] p1 = Val.ColorObjectsDetected[i].MinAreaRectVertices();
                    for (int k = 0; k < p1.Length; k++)
                    {
                        l = new LineSegment2D();
                        l.P1 = new System.Drawing.Point((int)p1[k].X, (int)p1[k].Y);
                        if (k == p1.Length - 1)
                            l.P2 = new System.Drawing.Point((int)p1[0].X, (int)p1[0].Y);
                        else
                            l.P2 = new System.Drawing.Point((int)p1[k + 1].X, (int)p1[k + 1].Y);
                        SaveImage.Draw(l, new Bgr(System.Drawing.Color.Yellow), 3);
                    }
                }
                SaveImage.Draw((i + 1).ToString(), new System.Drawing.Point(Val.ColorObjectsDetected[i].BoundingRectangle.X, Val.ColorObjectsDetected[i].BoundingRectangle.Y), FontFace.HersheyDuplex, 1.8, new Bgr(System.Drawing.Color.Red), 3);
                if (ShowContour)
                {
                    // Any exception while building or drawing the contour is discarded, so the
                    // loop carries on with the next object.
                    try
                    {
                        VectorOfPoint vp2 = new VectorOfPoint();
                        vp2.Push(Val.ColorObjectsDetected[i].Contour);
                        double peri = CvInvoke.ArcLength(vp2, true);
                        // The tolerance is 0.0005 of the closed perimeter, so a perimeter of 400
                        // px gives 0.2 px and keeps nearly every point.
                        CvInvoke.ApproxPolyDP(vp2, vp, 0.0005 * peri, true);
                        for (int k = 0; k < vp.Size; k++)
                        {
                            l = new LineSegment2D();
                            l.P1 = new System.Drawing.Point(vp[k].X, vp[k].Y);
                            // The last vertex connects back to vertex 0 to close the outline.
                            if (k == vp.Size - 1)
                                l.P2 = new System.Drawing.Point(vp[0].X, vp[0].Y);
                            else
                                l.P2 = new System.Drawing.Point(vp[k + 1].X, vp[k + 1].Y);
                            SaveImage.Draw(l, new Bgr(System.Drawing.Color.Red), 2);
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }



        /// <summary>
        /// Outlines Region in light yellow at thickness 4 if it is set, then fills four border
        /// strips of Border.Color inside that region or, with no region, inside the whole image.
        /// </summary>
        public static void DrawGenericRegionAndBorder(Image<Bgr, Byte> SaveImage, System.Drawing.Rectangle Region, PxBorder Border)
        {
            int posx = 0;
            int posy = 0;
            int width = SaveImage.Width;
            int height = SaveImage.Height;
            // A negative Width means no region; a width of 0 still counts as set.
            if (Region.Width > -1)
            {
                SaveImage.Draw(Region, new Bgr(System.Drawing.Color.LightYellow), 4);
                posx = Region.X;
                posy = Region.Y;
                width = Region.Width;
                height = Region.Height;
            }
            // Only Border.Left decides whether any strips are drawn; Top, Right and Bottom are
            // used as given.
            if (Border.Left > -1)
            {
                // For a 640×480 image with no region and Border top 10, right 20, bottom 10, left
                // 20: up (0,0,640,10), right (620,0,20,480), bottom (0,470,640,10), left
                // (0,0,20,480).
                System.Drawing.Rectangle borderUp = new System.Drawing.Rectangle(posx, posy, width, Border.Top);
                System.Drawing.Rectangle borderRight = new System.Drawing.Rectangle(posx + width - Border.Right, posy, Border.Right, height);
                System.Drawing.Rectangle borderBottom = new System.Drawing.Rectangle(posx, posy + height - Border.Bottom, width, Border.Bottom);
                System.Drawing.Rectangle borderLeft = new System.Drawing.Rectangle(posx, posy, Border.Left, height);

                // The strips are filled after the outline, so they paint over it where they
                // overlap.
                SaveImage.Draw(borderUp, Border.Color, -1);
                SaveImage.Draw(borderRight, Border.Color, -1);
                SaveImage.Draw(borderBottom, Border.Color, -1);
                SaveImage.Draw(borderLeft, Border.Color, -1);
            }
        }

        /// <summary>
        /// Passes the detector's own Region and Border to the generic routine.
        /// </summary>
        public static void DrawObjectsColorRegionAndBorder(Image<Bgr, Byte> SaveImage, PxObjectsColorDetectorSet Val)
        {
            DrawGenericRegionAndBorder(SaveImage, Val.Region, Val.Border);
        }
        #endregion

        #region generic line and circle draw
        /// <summary>
        /// Draws the segments at thickness 2, alternating colors: index 0 red, 1 yellow, 2 red, and
        /// so on.
        /// </summary>
        public static void DrawGenericLines(Image<Bgr, Byte> SaveImage, PxGenericLines[] Lines)
        {
            bool ee = false;
            for (int i = 0; i < Lines.Length; i++)
            {
                LineSegment2D l = new LineSegment2D();
                l.P1 = Lines[i].P1;
                l.P2 = Lines[i].P2;
                if (!ee)
                    SaveImage.Draw(l, new Bgr(System.Drawing.Color.Red), 2);
                else
                    SaveImage.Draw(l, new Bgr(System.Drawing.Color.Yellow), 2);
                ee = !ee;
            }
        }
        /// <summary>
        /// Draws each circle as a green outline at thickness 5, centered on CenterX/CenterY.
        /// </summary>
        public static void DrawGenericCircles(Image<Bgr, Byte> SaveImage, PxGenericCircles[] Circles)
        {
            for (int i = 0; i < Circles.Length; i++)
            {
                CircleF c = new CircleF();
                c.Center = new System.Drawing.PointF((float)Circles[i].CenterX, (float)Circles[i].CenterY);
                // The stored size is a diameter, so it is halved to get the radius CircleF
                // expects.
                c.Radius = (float)(Circles[i].Diameter / 2);
                SaveImage.Draw(c, new Bgr(0, 255, 0), 5);
            }
        }
        #endregion

        #region blob area

        /// <summary>
        /// Draws the same per-object marks as DrawObjectsColorDetector, read from
        /// AreaObjectsDetected.
        /// </summary>
        public static void DrawObjectsAreaDetector(Image<Bgr, Byte> SaveImage, PxObjectsAreaDetectorSet Val, bool ShowContour, bool ShowMinAreaRect)
        {
            VectorOfPoint vp = new VectorOfPoint();
            LineSegment2D l;
            for (int i = 0; i < Val.AreaObjectsDetected.Count; i++)
            {
                if (!ShowContour)
                    SaveImage.Draw(Val.AreaObjectsDetected[i].BoundingRectangle, new Bgr(System.Drawing.Color.Red), 3);
                GenericDraw.DrawCross(ref SaveImage, (float)Val.AreaObjectsDetected[i].XpixelDistance, (float)Val.AreaObjectsDetected[i].YpixelDistance, 30, 30, new Bgr(0, 255, 0), 2);
                bool ret;
                double xscale, yscale, xcog, ycog;
                ret = Val.AreaObjectsDetected[i].GetCenterOfGravity(out xscale, out yscale, out xcog, out ycog);
                if (ret) GenericDraw.DrawCross(ref SaveImage, (float)xscale, (float)yscale, 50, 50, new Bgr(255, 0, 0), 2);
                if (ShowMinAreaRect)
                {
                    PointF[] p1 = Val.AreaObjectsDetected[i].MinAreaRectVertices();
                    for (int k = 0; k < p1.Length; k++)
                    {
                        l = new LineSegment2D();
                        l.P1 = new System.Drawing.Point((int)p1[k].X, (int)p1[k].Y);
                        if (k == p1.Length - 1)
                            l.P2 = new System.Drawing.Point((int)p1[0].X, (int)p1[0].Y);
                        else
                            l.P2 = new System.Drawing.Point((int)p1[k + 1].X, (int)p1[k + 1].Y);
                        SaveImage.Draw(l, new Bgr(System.Drawing.Color.Yellow), 3);
                    }
                }
                SaveImage.Draw((i + 1).ToString(), new System.Drawing.Point(Val.AreaObjectsDetected[i].BoundingRectangle.X, Val.AreaObjectsDetected[i].BoundingRectangle.Y), FontFace.HersheyDuplex, 1.8, new Bgr(System.Drawing.Color.Red), 3);
                if (ShowContour)
                {
                    try
                    {
                        VectorOfPoint vp2 = new VectorOfPoint();
                        // Any exception in this block is discarded, and the loop moves on to the
                        // next object.
                        vp2.Push(Val.AreaObjectsDetected[i].Contour);
                        double peri = CvInvoke.ArcLength(vp2, true);
                        CvInvoke.ApproxPolyDP(vp2, vp, 0.0005 * peri, true);
                        for (int k = 0; k < vp.Size; k++)
                        {
                            l = new LineSegment2D();
                            l.P1 = new System.Drawing.Point(vp[k].X, vp[k].Y);
                            if (k == vp.Size - 1)
                                l.P2 = new System.Drawing.Point(vp[0].X, vp[0].Y);
                            else
                                l.P2 = new System.Drawing.Point(vp[k + 1].X, vp[k + 1].Y);
                            SaveImage.Draw(l, new Bgr(System.Drawing.Color.Red), 2);
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Follows the same steps as DrawGenericRegionAndBorder, with the logic written out here
        /// using Val.Region and Val.Border.
        /// </summary>
        public static void DrawObjectsAreaRegionAndBorder(Image<Bgr, Byte> SaveImage, PxObjectsAreaDetectorSet Val)
        {
            int posx = 0;
            int posy = 0;
            int width = SaveImage.Width;
            int height = SaveImage.Height;
            if (Val.Region.Width > -1)
            {
                SaveImage.Draw(Val.Region, new Bgr(System.Drawing.Color.LightYellow), 4);
                posx = Val.Region.X;
                posy = Val.Region.Y;
                width = Val.Region.Width;
                height = Val.Region.Height;
            }
            // As in the generic version, only Border.Left decides whether the four filled strips
            // are drawn.
            if (Val.Border.Left > -1)
            {
                System.Drawing.Rectangle borderUp = new System.Drawing.Rectangle(posx, posy, width, Val.Border.Top);
                System.Drawing.Rectangle borderRight = new System.Drawing.Rectangle(posx + width - Val.Border.Right, posy, Val.Border.Right, height);
                System.Drawing.Rectangle borderBottom = new System.Drawing.Rectangle(posx, posy + height - Val.Border.Bottom, width, Val.Border.Bottom);
                System.Drawing.Rectangle borderLeft = new System.Drawing.Rectangle(posx, posy, Val.Border.Left, height);

                SaveImage.Draw(borderUp, Val.Border.Color, -1);
                SaveImage.Draw(borderRight, Val.Border.Color, -1);
                SaveImage.Draw(borderBottom, Val.Border.Color, -1);
                SaveImage.Draw(borderLeft, Val.Border.Color, -1);
            }
        }

        
        #endregion
    }
}
