/*
 * Draws match results onto a BGR image as a red circle centred on the match, with light-green
 * diameters showing its angle. DrawFindMatch turns raw match values into a PxDataFrame and passes
 * it to DrawMarkerCircle. DrawMarkerType1 draws the same kind of marker and also the frame's
 * bounding lines. An angle of double.MinValue means no angle: no diameters are drawn, and
 * DrawFindMatch draws only a cross.
 */
using System;

using System.Drawing;

using Emgu.CV;
using Emgu.CV.Structure;
using PxVisionDirector;
using PxVisionUtility;

namespace ImageDraw
{
    public static class MarkerDraw
    {
        

        
        public static void DrawFindMatch(ref Image<Bgr, Byte> Image, double CenterX, double CenterY, double Angle, LineSegment2D[] RegionOk)
        {
            // The region outline is drawn first, whether or not an angle is known.
            GenericDraw.DrawLines(ref Image, RegionOk, new Bgr(System.Drawing.Color.Red), 2);

            // With no angle, a fixed 20x20 red cross at the centre replaces the circle marker.
            if (Angle == double.MinValue)
            {
                GenericDraw.DrawCross(ref Image, (float)CenterX, (float)CenterY, 20f, 20f, new Bgr(System.Drawing.Color.Red), 2);
                return;
            }

            // The marker width is the shortest region side. For sides 80, 120, 80 and 120, the
            // width is 80 and the circle radius is 40.
            double width = double.MaxValue;

            foreach(LineSegment2D line in RegionOk)
            {
                double l = PxGeometry.GetLineLength(line);

                if (l < width)
                    width = l;
            }

            PxDataFrame Frame = new PxDataFrame();
            Frame.Angle = Angle;
            Frame.Width = width;
            Frame.XpixelDistance = CenterX;
            Frame.YpixelDistance = CenterY;

            MarkerDraw.DrawMarkerCircle(ref Image, Frame);
        }
        /// <summary>
        /// Draws a red circle of diameter Frame.Width and, when an angle is set, two light-green
        /// diameters. Then it draws the frame's bounding lines in red.
        /// </summary>
        public static void DrawMarkerType1(ref Image<Bgr, Byte> Image, PxDataFrame Frame)
        {
            //Draw Marker

            double Radius = (Frame.Width / 2.0);
            CircleF myCercle = new CircleF(new System.Drawing.PointF((float)Frame.XpixelDistance, (float)Frame.YpixelDistance), (float)(Radius));
            Image.Draw(myCercle, new Bgr(Color.Red), 2);
            if (Frame.Angle != double.MinValue)
            {
                //segment intero
                LineSegment2D myLineSegment2d = new LineSegment2D();
                //segment asseX
                LineSegment2D myLineSegment2dx = new LineSegment2D();
                
                // The degree angle is negated because image Y runs downward, so a positive angle
                // turns counterclockwise on screen.
                double Angle = -(Math.PI * Frame.Angle / 180.0);
                double indxPointr = Frame.XpixelDistance - (Math.Cos(Angle) * Radius);
                double indyPointr = Frame.YpixelDistance - (Math.Sin(Angle) * Radius);

                Point myPoint = new System.Drawing.Point((int)indxPointr, (int)indyPointr);
                myLineSegment2d.P1 = myPoint;

                double indxPointf = Frame.XpixelDistance + (Math.Cos(Angle) * Radius);
                double indyPointf = Frame.YpixelDistance + (Math.Sin(Angle) * Radius);

                myPoint = new System.Drawing.Point((int)indxPointf, (int)indyPointf);
                myLineSegment2d.P2 = myPoint;

                //-90 x
                Angle = -(Math.PI * (Frame.Angle - 90.0) / 180.0);

                indxPointr = Frame.XpixelDistance - (Math.Cos(Angle) * Radius);
                indyPointr = Frame.YpixelDistance - (Math.Sin(Angle) * Radius);

                myPoint = new System.Drawing.Point((int)indxPointr, (int)indyPointr);
                myLineSegment2dx.P1 = myPoint;

                indxPointf = Frame.XpixelDistance + (Math.Cos(Angle) * Radius);
                indyPointf = Frame.YpixelDistance + (Math.Sin(Angle) * Radius);

                myPoint = new System.Drawing.Point((int)indxPointf, (int)indyPointf);
                myLineSegment2dx.P2 = myPoint;

                Image.Draw(myLineSegment2d, new Bgr(System.Drawing.Color.LightGreen), 4);
                Image.Draw(myLineSegment2dx, new Bgr(System.Drawing.Color.LightGreen), 4);

            }
            GenericDraw.DrawLines(ref Image, Frame.BoundingLines, new Bgr(System.Drawing.Color.Red), 2);
        }

        /// <summary>
        /// Same circle and two diameters as DrawMarkerType1, but without the bounding lines; here
        /// the second diameter uses Angle + 90.
        /// </summary>
        public static void DrawMarkerCircle(ref Image<Bgr, Byte> Image, PxDataFrame Frame)
        {
            //Draw Marker

            double Radius = (Frame.Width / 2.0);
            CircleF myCercle = new CircleF(new System.Drawing.PointF((float)Frame.XpixelDistance, (float)Frame.YpixelDistance), (float)(Radius));
            Image.Draw(myCercle, new Bgr(Color.Red), 2);
            if (Frame.Angle != double.MinValue)
            {
                //segment intero
                LineSegment2D myLineSegment2d = new LineSegment2D();
                double Angle = -(Math.PI * Frame.Angle / 180.0);

                // The first pass draws the diameter at the frame angle; the second pass reuses the
                // segment with the angle set at the end of the first pass.
                for(int ii = 0; ii < 2; ii++)
                {
                    double indxPointr = Frame.XpixelDistance - (Math.Cos(Angle) * Radius);
                    double indyPointr = Frame.YpixelDistance - (Math.Sin(Angle) * Radius);

                    Point myPoint = new System.Drawing.Point((int)indxPointr, (int)indyPointr);
                    myLineSegment2d.P1 = myPoint;

                    double indxPointf = Frame.XpixelDistance + (Math.Cos(Angle) * Radius);
                    double indyPointf = Frame.YpixelDistance + (Math.Sin(Angle) * Radius);

                    myPoint = new System.Drawing.Point((int)indxPointf, (int)indyPointf);
                    myLineSegment2d.P2 = myPoint;

                    Image.Draw(myLineSegment2d, new Bgr(System.Drawing.Color.LightGreen), 4);

                    // Adding 90 degrees gives the perpendicular diameter. End points are truncated
                    // to int, so they can be off by up to a pixel.
                    Angle = -(Math.PI * (Frame.Angle + 90.0) / 180.0);
                }      
            }


        }
    }
}
