/*
 * Draws overlays onto Emgu CV BGR images: filled red circles at a data set's handle points,
 * crosses, line sets, camera rectangles, and probe balls and end markers. The handle methods
 * collect points into the shared static HandlesPoints array and then draw them, so each call
 * replaces the points stored by the previous one. The probe methods read probe geometry from the
 * global director's single-point probe list by index. The index must therefore be valid there.
 * Most marker methods draw straight onto the passed image and return nothing.
 */
using System;

using System.Drawing;

using Emgu.CV;
using Emgu.CV.Structure;
using PxVisionUtility;
namespace ImageDraw
{
    public static class GenericDraw
    {
        #region HandlesDraw Methods and Flags

        /// <summary>
        /// Radius in pixels of every handle circle drawn here.
        /// </summary>
        public static int HandleRadius = 15;
        /// <summary>
        /// Holds the handle points of the most recent DrawHandles call, including ones skipped for
        /// negative coordinates.
        /// </summary>
        public static Point[] HandlesPoints;

        public static Point[] DrgReferences;


        public static void DrawHandles(Image<Bgr, Byte> SourceImage, NorreVo.PxCore.PxSetI DataSet)
        {
            // The data set supplies the points; they are stored before drawing so other code can
            // read the latest handles.
            HandlesPoints = DataSet.GetHandlesCoordinates();
            for (int i = 0; i < HandlesPoints.Length; i++)
            {
                // A handle with a negative X or Y is left undrawn but stays in the array.
                if (HandlesPoints[i].X < 0 || HandlesPoints[i].Y < 0)
                    continue;

                CircleF handleCircle = new CircleF(new System.Drawing.PointF(HandlesPoints[i].X, HandlesPoints[i].Y), HandleRadius);
                // A thickness of -1 makes OpenCV fill the circle rather than outline it.
                SourceImage.Draw(handleCircle, new Bgr(Color.Red), -1);
            }
        }


        public static void DrawHandles(Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte> SourceImage, NorreVo.PxCrossLinesSet DataSet, out Point[] _DrgRef)
        {
            // Besides the handles, the data set returns a second point array through the out
            // parameter, which is handed straight back to the caller.
            HandlesPoints = DataSet.GetHandlesCoordinates(out _DrgRef);
            for (int i = 0; i < HandlesPoints.Length; i++)
            {
                if (HandlesPoints[i].X < 0 || HandlesPoints[i].Y < 0)
                    continue;

                CircleF handleCircle = new CircleF(new System.Drawing.PointF(HandlesPoints[i].X, HandlesPoints[i].Y), HandleRadius);
                SourceImage.Draw(handleCircle, new Bgr(Color.Red), -1);
            }
        }

        public static void DrawHandles(Image<Bgr, Byte> SourceImage, NorreVo.PxFitCircleSet DataSet)
        {
            // Builds five handles: the two external points, the centre, then the arc midpoint on
            // the external radius and on the internal radius.
            HandlesPoints = new Point[5];
            DataSet.GetExternalPoints(out HandlesPoints[0], out HandlesPoints[1]);
            HandlesPoints[2] = new System.Drawing.Point((int)DataSet.CenterX, (int)DataSet.CenterY);
            double start = DataSet.StartAngle;
            double end = DataSet.EndAngle;
            // Ordering the angles makes the midpoint independent of which angle is larger, e.g.
            // start 90 and end 30 give 60 either way.
            if (start > end)
            {
                start = DataSet.EndAngle;
                end = DataSet.StartAngle;
            }
            // Angles are in degrees here; the Math.PI / 180 factor below converts them to radians.
            double angle = start + (end - start) / 2.0;
            HandlesPoints[3] = new Point();
            // Example: centre (200,200), external radius 100, angle 60 gives X = 200 + 100*0.5 =
            // 250 and Y = 200 + 100*0.866 ≈ 287. Y grows with sin because image rows run downward.
            HandlesPoints[3].X = Convert.ToInt32(DataSet.CenterX + DataSet.ExternalRadius * Math.Cos(angle * Math.PI / 180));
            HandlesPoints[3].Y = Convert.ToInt32(DataSet.CenterY + DataSet.ExternalRadius * Math.Sin(angle * Math.PI / 180));
            HandlesPoints[4] = new Point();
            HandlesPoints[4].X = Convert.ToInt32(DataSet.CenterX + DataSet.InternalRadius * Math.Cos(angle * Math.PI / 180));
            HandlesPoints[4].Y = Convert.ToInt32(DataSet.CenterY + DataSet.InternalRadius * Math.Sin(angle * Math.PI / 180));

            for (int i = 0; i < HandlesPoints.Length; i++)
            {
                if (HandlesPoints[i].X < 0 || HandlesPoints[i].Y < 0)
                    continue;

                CircleF handleCircle = new CircleF(new System.Drawing.PointF(HandlesPoints[i].X, HandlesPoints[i].Y), HandleRadius);
                SourceImage.Draw(handleCircle, new Bgr(Color.Red), -1);
            }
        }

        #endregion


        #region Draw generic marker Methods

        public static void DrawCross(ref Image<Bgr, Byte> SourceImage, float Cx, float Cy, float W, float H, Bgr CrossColor, int Thickness)
        {
            Cross2DF myCrossSetting = new Cross2DF();
            myCrossSetting.Center = new System.Drawing.PointF(Cx, Cy);
            myCrossSetting.Size = new System.Drawing.SizeF(W, H);
            SourceImage.Draw(myCrossSetting, CrossColor, Thickness);
        }
        #region Probe Methods
        /// <summary>
        /// Draws a filled green ball of radius 20 at (X,Y) and a 100-pixel green line from it along
        /// the probe's start-to-end angle. The line's far end is returned through Xt and Yt.
        /// </summary>
        internal static void DrawBall(Image<Bgr, Byte> SourceImage, int ProbeIndex, int X, int Y, out int Xt, out int Yt)
        {
            CircleF myBall = new CircleF();
            myBall.Radius = 20;
            myBall.Center = new PointF(X, Y);
            SourceImage.Draw(myBall, new Bgr(0, 255, 0), -1);
            // The value goes straight into Math.Cos and Math.Sin, so it is taken as radians.
            double Angle = PxVisionDirector.GetDirector.MyVisionDirector.MyProbeSinglePoint.GetProbeSetted[ProbeIndex].GetAngleStartToEnd(false);
            
            LineSegment2D myLine = new LineSegment2D();
            myLine.P1 = new Point(X, Y);
            
            double indxPoint = X + (Math.Cos(Angle) * 100);
            // Subtracting the sine flips the image's downward Y axis, so a positive angle points
            // up on screen.
            double indyPoint = Y - (Math.Sin(Angle) * 100);
            myLine.P2 = new Point((int)indxPoint, (int)indyPoint);
            // The returned tip is truncated to int the same way as the drawn end point, so both
            // match.
            Xt = (int)indxPoint;
            Yt = (int)indyPoint;
            SourceImage.Draw(myLine, new Bgr(0, 255, 0), 2);
        }
        
        /// <summary>
        /// Draws two green 35-pixel strokes from the probe's end point, both based on the
        /// start-to-end angle plus π/2. It then writes the one-based probe number in red at that
        /// end point.
        /// </summary>
        internal static void DrawLimit(Image<Bgr, Byte> SourceImage, int ProbeIndex)
        {
            double Angle = PxGeometry.GetAngle0to360(
                PxVisionDirector.GetDirector.MyVisionDirector.MyProbeSinglePoint.GetProbeSetted[ProbeIndex].StartX,
                PxVisionDirector.GetDirector.MyVisionDirector.MyProbeSinglePoint.GetProbeSetted[ProbeIndex].StartY,
                PxVisionDirector.GetDirector.MyVisionDirector.MyProbeSinglePoint.GetProbeSetted[ProbeIndex].EndX,
                PxVisionDirector.GetDirector.MyVisionDirector.MyProbeSinglePoint.GetProbeSetted[ProbeIndex].EndY,
                false);
            double Rad = Math.PI / 2.0;
            double myangle = Angle + Rad;
            
            LineSegment2D myLine = new LineSegment2D();
            myLine.P1 = new Point(
                (int)PxVisionDirector.GetDirector.MyVisionDirector.MyProbeSinglePoint.GetProbeSetted[ProbeIndex].EndX,
                (int)PxVisionDirector.GetDirector.MyVisionDirector.MyProbeSinglePoint.GetProbeSetted[ProbeIndex].EndY);
            
            double indxPoint = PxVisionDirector.GetDirector.MyVisionDirector.MyProbeSinglePoint.GetProbeSetted[ProbeIndex].EndX - (Math.Cos(myangle) * 35);
            double indyPoint = PxVisionDirector.GetDirector.MyVisionDirector.MyProbeSinglePoint.GetProbeSetted[ProbeIndex].EndY + (Math.Sin(myangle) * 35);
            myLine.P2 = new Point((int)indxPoint, (int)indyPoint);

            SourceImage.Draw(myLine, new Bgr(0, 255, 0), 4);
            // The second stroke negates the angle and adds the cosine rather than subtracting it.
            myangle = -myangle;
            indxPoint = PxVisionDirector.GetDirector.MyVisionDirector.MyProbeSinglePoint.GetProbeSetted[ProbeIndex].EndX + (Math.Cos(myangle) * 35);
            indyPoint = PxVisionDirector.GetDirector.MyVisionDirector.MyProbeSinglePoint.GetProbeSetted[ProbeIndex].EndY + (Math.Sin(myangle) * 35);
            myLine.P2 = new Point((int)indxPoint, (int)indyPoint);
            SourceImage.Draw(myLine, new Bgr(0, 255, 0), 4);
            
            SourceImage.Draw((ProbeIndex + 1).ToString(),
            new Point((int)PxVisionDirector.GetDirector.MyVisionDirector.MyProbeSinglePoint.GetProbeSetted[ProbeIndex].EndX, (int)PxVisionDirector.GetDirector.MyVisionDirector.MyProbeSinglePoint.GetProbeSetted[ProbeIndex].EndY),
           Emgu.CV.CvEnum.FontFace.HersheyDuplex,
           1.8, new Bgr(0, 0, 255), 3);
        }
        #endregion


        /// <summary>
        /// A null array draws nothing; each segment is drawn with the same colour and thickness.
        /// </summary>
        public static void DrawLines(ref Image<Bgr, Byte> SourceImage, LineSegment2D[] Lines, Bgr LinesColor, int Thickness)
        {
            if (Lines == null)
                return;

            for (int i = 0; i < Lines.Length; i++)
                SourceImage.Draw(Lines[i], LinesColor, Thickness);
        }


        public static void DrawCameraRegion(ref Image<Bgr, Byte> SourceImage, Rectangle CameraRegion, Bgr RegionColor, int Thickness)
        {
            // A width of -1 or less means no region and skips drawing; a width of zero still
            // passes the check.
            if (CameraRegion.Width > -1)
            {
                SourceImage.Draw(CameraRegion, RegionColor, Thickness);
            }
        }

        #endregion
    }
}
