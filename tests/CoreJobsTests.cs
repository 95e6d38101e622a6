/*
 * Runs each job of PxCore on small images drawn in the test itself and checks the results against
 * numbers that follow from the drawn geometry. Every test builds its own core through
 * CoreTests.NewCore, sets the job's properties or adds setting objects to the job's list, and
 * calls the job's Get method. Gray, Bgr and Box draw the scenes, At reads pixels, and Chain runs
 * the filter delegates in the director's order. SaveModel writes model and mask images under
 * PxGeneral.ModelImagesPath, and the jobs receive them by file name only.
 */
using System;
using System.Drawing;
using System.Linq;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using NorreVo;
using PxVisionUtility;
using Xunit;

namespace PxVision.Tests
{
    /// <summary>
    /// The remaining jobs of the vision core (filters, mask, match, measures, probes, detectors,
    /// readers) on images drawn here, set as SyleLix and PxVisionDirector set them.
    /// </summary>
    public class CoreJobsTests
    {
        /// <summary>
        /// Mat takes rows before columns, so H comes first; one 8-bit channel filled with V.
        /// </summary>
        static Mat Gray(int W, int H, int V)
        {
            Mat M = new Mat(H, W, DepthType.Cv8U, 1);
            M.SetTo(new MCvScalar(V));
            return M;
        }

        /// <summary>
        /// MCvScalar follows the Mat's channel order, here blue, green, red.
        /// </summary>
        static Mat Bgr(int W, int H, int B, int G, int R)
        {
            Mat M = new Mat(H, W, DepthType.Cv8U, 3);
            M.SetTo(new MCvScalar(B, G, R));
            return M;
        }

        /// <summary>
        /// new Mat(M, R) is a view on M's data, so SetTo paints into M itself.
        /// </summary>
        static void Box(Mat M, Rectangle R, MCvScalar C) { new Mat(M, R).SetTo(C); }

        /// <summary>
        /// Converts the whole Mat on each call. A one-channel Mat becomes three equal channels, so
        /// channel 0 gives its grey value.
        /// </summary>
        static byte At(Mat M, int X, int Y, int Ch = 0) { return M.ToImage<Bgr, byte>().Data[Y, X, Ch]; }

        /// <summary>
        /// MoveFilter must run first: it applies a pending swap, and the filter test reads
        /// SetNewFilterPosition as false afterwards.
        /// </summary>
        static Mat Chain(PxCore Core, Mat Frame)
        {
            // As PxDirector.StandardFilter: MoveFilter, then every delegate in array order.
            Core.MyPxFiltering.MoveFilter();
            // Each delegate receives the previous one's output.
            foreach (PxFiltering.DPxFilter F in Core.MyPxFiltering.PxFilterDelegate) Frame = F(Frame);
            return Frame;
        }

        [Fact]
        public void FilterChainRunsInOrderAndMoveFilterSwaps()
        {
            PxCore Core = CoreTests.NewCore();
            PxFiltering F = Core.MyPxFiltering;
            Mat Frame = Bgr(100, 50, 50, 50, 50);
            // Left half x 0..49 at 50, right half x 50..99 at 200.
            Box(Frame, new Rectangle(50, 0, 50, 50), new MCvScalar(200, 200, 200));
            F.GrayImage = 1;
            F.Alpha = 1;
            F.Beta = 60;
            F.ThresholdPtr = 0;
            F.ThreSholdValue = 100;
            F.ThreSholdMaxValue = 255;
            F.CannyThreShold1 = F.CannyThreShold2 = 0;
            // Gray, contrast (+60), then threshold at 100: both halves pass.
            Mat Out = Chain(Core, Frame);
            // GrayImage 1 gives one channel. Traced: grey, then 50+60 = 110 and 200+60 = 260→255,
            // then the threshold at 100 turns both halves to 255.
            Assert.Equal(1, Out.NumberOfChannels);
            Assert.Equal(255, At(Out, 10, 10));
            Assert.Equal(255, At(Out, 90, 10));
            // Contrast and threshold swapped: the dark half is cut first, then lifted to 60.
            F.FilterSourceIndex = 1;
            // Moving the delegate at index 1 to index 8 puts the threshold at index 1, ahead of
            // the contrast step, as asserted below.
            F.FilterDestIndex = 8;
            F.SetNewFilterPosition = true;
            Out = Chain(Core, Frame);
            Assert.False(F.SetNewFilterPosition);
            Assert.Equal(1, Array.IndexOf(F.PxFilterDelegate, (PxFiltering.DPxFilter)F.GetThresholdImage));
            // Left half: 50 falls below 100 → 0, then +60 → 60.
            Assert.Equal(60, At(Out, 10, 10));
            Assert.Equal(255, At(Out, 90, 10));
            // Canny on the thresholded step leaves only the edge column.
            F.Beta = 0;
            // With Beta 0 the contrast step no longer lifts the cut half, so Canny sees 0 against
            // 255 at the step between x 49 and x 50.
            F.CannyThreShold1 = 50;
            F.CannyThreShold2 = 150;
            Out = Chain(Core, Frame);
            Assert.Equal(0, At(Out, 10, 25));
            Assert.True(At(Out, 49, 25) == 255 || At(Out, 50, 25) == 255);
            // Erode (3x3 rectangle) and dilate, blur, median: a white 1 px speck disappears in an opening.
            F.CannyThreShold1 = F.CannyThreShold2 = 0;
            // ThresholdPtr -1 and Canny thresholds of 0 turn those steps off for the rest of the
            // test.
            F.ThresholdPtr = -1;
            F.Erode = 1; F.ErodeType = 5; F.ErodeAnchor = 1;
            Mat Speck = Bgr(40, 40, 0, 0, 0);
            Box(Speck, new Rectangle(20, 20, 1, 1), new MCvScalar(255, 255, 255));
            // The 10x10 box covers x 5..14, y 5..14. Its corner survives the opening, while the 1
            // px speck at (20,20) cannot hold the kernel.
            Box(Speck, new Rectangle(5, 5, 10, 10), new MCvScalar(255, 255, 255));
            Out = Chain(Core, Speck);
            Assert.Equal(0, At(Out, 20, 20));
            Assert.Equal(255, At(Out, 5, 5));
            // Each remaining filter alone, on a dark/bright step at x 10 (and gray 128 for gamma).
            F.Erode = 0;
            // The step image is 20x10: dark at x 0..9 and bright at x 10..19, with a lone white
            // pixel at (3,5) and grey 128 in x 0..2, y 0..2.
            Mat Step = Bgr(20, 10, 0, 0, 0);
            Box(Step, new Rectangle(10, 0, 10, 10), new MCvScalar(255, 255, 255));
            Box(Step, new Rectangle(3, 5, 1, 1), new MCvScalar(255, 255, 255));
            Box(Step, new Rectangle(0, 0, 3, 3), new MCvScalar(128, 128, 128));
            // Each entry switches one filter on, names a pixel and the inclusive range expected
            // there, then switches the filter off again. Gamma 2 on 128 gives (128/255)² × 255 ≈
            // 64. The median removes the lone pixel at (3,5). Blur, Laplacian and dilate are read
            // at (9,7), on the dark side of the step.
            var Alone = new (Action On, Action Off, int X, int Y, int Lo, int Hi)[]
            {
                (() => F.Gamma = 2, () => F.Gamma = 0, 1, 1, 63, 65),
                (() => F.GaussianBlur = 2, () => F.GaussianBlur = 0, 9, 7, 20, 100),
                (() => F.MedianBlur = 2, () => F.MedianBlur = 0, 3, 5, 0, 0),
                (() => F.Blur = 2, () => F.Blur = 0, 9, 7, 127, 128),
                (() => F.Laplacian = 1, () => F.Laplacian = 0, 9, 7, 255, 255),
                (() => { F.Dilate = 1; F.DilateType = 5; }, () => F.Dilate = 0, 9, 7, 255, 255),
            };
            foreach (var A in Alone)
            {
                A.On();
                Assert.InRange(At(Chain(Core, Step), A.X, A.Y), A.Lo, A.Hi);
                A.Off();
            }
            // With every filter of the table off again, the step pixel is back to 0, so each Off
            // undid its On.
            Assert.Equal(0, At(Chain(Core, Step), 9, 7));
            // Morphological gradient (5x5): a 2 px band on each side of the box, centred on its edges.
            F.Erode = 0;
            // The opening is off before the gradient, so the gradient acts on the untouched box.
            F.Morphology = (int)MorphOp.Gradient;
            F.MorphologySize = 5;
            F.MorphologyIterations = 1;
            Out = Chain(Core, Speck);
            // At x 10 the 5x5 dilation grows the box to y 3..16 and the erosion shrinks it to y
            // 7..12. Their difference leaves y 3..6 and 13..16, so y 3 and y 16 are 255, while y 2
            // and y 17 stay 0.
            Assert.Equal(new byte[] { 0, 255, 255, 0 }, new[] { 2, 3, 16, 17 }.Select(Y => At(Out, 10, Y)).ToArray());
        }

        [Fact]
        public void HueRangeKeepsItsOwnLimits()
        {
            // A fresh core, so no filter settings carry over from other tests.
            PxFiltering F = CoreTests.NewCore().MyPxFiltering;
            F.ThreSholdHmin = 10;
            F.ThreSholdHmax = 50;
            F.GrayImage = 3;
            F.ThresholdPtr = -1;
            // The S and V upper limits are at 255, so only the hue limits decide.
            F.ThreSholdSmax = F.ThreSholdVmax = 255;
            Mat Frame = Bgr(40, 20, 255, 0, 0);
            Box(Frame, new Rectangle(20, 0, 20, 20), new MCvScalar(0, 255, 255));
            Mat Out = F.GetThresholdImage(Frame);
            // Yellow (hue 30) is in 10..50, blue (hue 120) is not.
            Assert.Equal(255, At(Out, 30, 10));
            Assert.Equal(0, At(Out, 5, 10));
        }

        [Fact]
        public void ImageMaskCombinesFrameWithReferenceInEachMode()
        {
            // A fresh core, so the mask state starts empty for this test.
            PxImageMask Mk = CoreTests.NewCore().MyPxImageMask;
            Mat Reference = Bgr(60, 40, 100, 100, 100);
            Mat Frame = Bgr(60, 40, 100, 100, 100);
            // The frame is 100 on x 0..29 and 160 on x 30..59; the reference is 100 throughout.
            Box(Frame, new Rectangle(30, 0, 30, 40), new MCvScalar(160, 160, 160));
            // The reference is taken from the next frame once (UseImageMaskLastFrame 2).
            Mk.ImageMaskEnable = 1;
            Mk.UseImageMaskLastFrame = 2;
            // ImageMask works on the Mat passed in, so clones keep Reference and Frame unchanged
            // for the later steps.
            Mk.ImageMask(Reference.Clone());
            Assert.Equal(0, Mk.UseImageMaskLastFrame);
            // One pair per mode: the value expected at (10,20), where 100 meets 100, and at
            // (50,20), where 160 meets 100. Mode 0 gives |100-100| = 0 and |160-100| = 60.
            int[][] Expected = { new[] { 0, 60 }, new[] { 200, 255 }, new[] { 100, 100 & 160 }, null, null, new[] { 155, 95 },
                new[] { 100, 160 }, new[] { 100, 100 }, new[] { 0, 0 }, new[] { 255, 0 } };
            for (int Mode = 0; Mode < Expected.Length; Mode++)
            {
                // Modes 3 and 4 have no expectation and are skipped.
                if (Expected[Mode] == null) continue;
                Mk.ImageMaskMode = Mode;
                Mat Out = Frame.Clone();
                Mk.ImageMask(Out);
                Assert.Equal(Expected[Mode][0], At(Out, 10, 20));
                Assert.Equal(Expected[Mode][1], At(Out, 50, 20));
            }
            // With a region only that part is combined (mode 0 = absolute difference).
            Mk.ImageMaskMode = 0;
            // Region x 40..59: (35,20) lies outside and keeps 160, while (50,20) lies inside and
            // gives 60.
            Mk.CameraRegion = new Rectangle(40, 0, 20, 40);
            Mat Part = Frame.Clone();
            Mk.ImageMask(Part);
            Assert.Equal(160, At(Part, 35, 20));
            Assert.Equal(60, At(Part, 50, 20));
            // A reference saved where the program keeps model images, set by file name as PxVisionDirector does.
            Mk.CameraRegion = new Rectangle(0, 0, -1, 0);
            // Reference 150: |100-150| = 50 and |160-150| = 10.
            Mk.MaskImage = SaveModel("CoreJobsMask.png", Bgr(60, 40, 150, 150, 150));
            Part = Frame.Clone();
            Mk.ImageMask(Part);
            Assert.Equal(new byte[] { 50, 10 }, new[] { At(Part, 10, 20), At(Part, 50, 20) });
            // A reference of another size is not applied.
            Mat Small = Bgr(30, 30, 7, 7, 7);
            // A 30x30 frame against a 60x40 reference stays untouched, still 7.
            Mk.ImageMask(Small);
            Assert.Equal(7, At(Small, 5, 5));
            // With UseImageMaskLastFrame 1 each frame, as it came, is the next reference: the same
            // frame twice gives no difference.
            Mk.UseImageMaskLastFrame = 1;
            // The first call only stores this frame as the reference.
            Mk.ImageMask(Frame.Clone());
            Part = Frame.Clone();
            Mk.ImageMask(Part);
            Assert.Equal(new byte[] { 0, 0 }, new[] { At(Part, 10, 20), At(Part, 50, 20) });
        }

        static Mat Pattern()
        {
            // A centred bar with a dot at each end: turned about its centre it still matches best there.
            Mat M = Bgr(60, 40, 0, 0, 0);
            // The bar spans x 10..49, y 17..23 and the red dots sit at (8,20) and (52,20), all
            // symmetric about the point (30,20) of the 60x40 model.
            Box(M, new Rectangle(10, 17, 40, 7), new MCvScalar(255, 255, 255));
            CvInvoke.Circle(M, new Point(8, 20), 3, new MCvScalar(0, 0, 200), -1);
            CvInvoke.Circle(M, new Point(52, 20), 3, new MCvScalar(0, 0, 200), -1);
            return M;
        }

        /// <summary>
        /// Backslashes become forward slashes before writing. Only the name is returned, because
        /// the jobs take a file name.
        /// </summary>
        static string SaveModel(string Name, Mat Model)
        {
            OpenCvSharp.Cv2.ImWrite((PxGeneral.ModelImagesPath + "/" + Name).Replace('\\', '/'), Model.GetInputMat());
            return Name;
        }

        [Fact]
        public void FindMatchLocatesModelAndItsAngle()
        {
            PxCore Core = CoreTests.NewCore();
            PxFindMatchDetection Fm = Core.MyPxFindMatchDetection;
            // Without a model, GetMatch scores 0 and GetMatchArray gives null.
            Assert.Equal(0, Fm.GetMatch(Bgr(10, 10, 0, 0, 0)).Score);
            Assert.Null(Fm.GetMatchArray(Bgr(10, 10, 0, 0, 0)));
            Fm.ModelImage = SaveModel("CoreJobsModel.png", Pattern());
            Mat Turned = Bgr(320, 240, 0, 0, 0);
            // Turned by 6 degrees about its centre: the sweep of +-10 degrees finds it.
            Mat Rot = new Mat(), Model = new Mat();
            CvInvoke.GetRotationMatrix2D(new PointF(30, 20), 6, 1, Rot);
            CvInvoke.WarpAffine(Pattern(), Model, Rot, new Size(60, 40));
            // The turned model keeps its 60x40 size and sits at x 200..259, y 150..189 in the
            // black frame.
            Model.CopyTo(new Mat(Turned, new Rectangle(200, 150, 60, 40)));
            Fm.DetectAngleValue = 10;
            Fm.ValLaplacianFilter = 0;
            // The angle is accepted within ±1 of the 6 degrees applied.
            Assert.InRange(Fm.GetMatch(Turned).Angle, 5, 7);
        }

        [Fact]
        public void FindMatchArrayGivesEveryCopyOnce()
        {
            PxCore Core = CoreTests.NewCore();
            PxFindMatchDetection Fm = Core.MyPxFindMatchDetection;
            Fm.ModelImage = SaveModel("CoreJobsModelArray.png", Pattern());
            Fm.TypeSearch = 1;
            Fm.ScoreOk = 900;
            Mat Frame = Bgr(320, 240, 0, 0, 0);
            // Copies go at these top-left corners; each expected centre is the corner plus
            // (30,20), half the model. Exactly 3 results means no copy is reported twice.
            Point[] At = { new Point(10, 10), new Point(150, 60), new Point(40, 180) };
            foreach (Point P in At) Pattern().CopyTo(new Mat(Frame, new Rectangle(P, new Size(60, 40))));
            PxFindMatch[] Found = Fm.GetMatchArray(Frame);
            Assert.Equal(3, Found.Length);
            foreach (Point P in At) Assert.Contains(Found, F => F.Cx == P.X + 30 && F.Cy == P.Y + 20);
            // Inside a region, centres stay in frame coordinates.
            Fm.CameraRegion = new Rectangle(100, 40, 200, 100);
            Found = Fm.GetMatchArray(Frame);
            Assert.Single(Found);
            Assert.Equal(180, Found[0].Cx);
            Assert.Equal(80, Found[0].Cy);
        }
        /// <summary>White 400x300 with a black vertical band over x 150..249.</summary>
        static Mat Band()
        {
            Mat M = Gray(400, 300, 255);
            Box(M, new Rectangle(150, 0, 100, 300), new MCvScalar(0));
            return M;
        }

        /// <summary>
        /// Sets the probe line, its width, the probe's grey level 100 and its polarity on any
        /// PxSet, and returns the same object so it can be built inside Add.
        /// </summary>
        static T Line<T>(T S, double Sx, double Sy, double Ex, double Ey, double Width = -1, bool Dark = true) where T : PxSet
        {
            S.StartX = Sx; S.StartY = Sy; S.EndX = Ex; S.EndY = Ey; S.Width = Width;
            S.ProbePar.GrayValue = 100;
            S.ProbePar.Dark = Dark;
            return S;
        }

        /// <summary>
        /// Scanning right from (50,150), the first dark pixel is the band's edge at x 150.
        /// PixelPressure 3 moves the reported point to x 152, two pixels into the band. With Dark
        /// false and a start inside the band, the first white pixel is x 250.
        /// </summary>
        [Fact]
        public void ProbeFindsEdgeAfterPressureAndFailsOffImageOrOnBlank()
        {
            PxCore Core = CoreTests.NewCore();
            PxProbePar Par = new PxProbePar { StartPoint = new Point(50, 150), EndPoint = new Point(350, 150), GrayValue = 100 };
            Assert.True(Core.MyPxProbe.ProbeAcq(Band(), Par, out Point P));
            Assert.Equal(new Point(150, 150), P);
            Par.PixelPressure = 3;
            Assert.True(Core.MyPxProbe.ProbeAcq(Band(), Par, out P));
            Assert.Equal(new Point(152, 150), P);
            // Looking for white from inside the band, towards the right.
            Par.StartPoint = new Point(200, 10); Par.EndPoint = new Point(390, 10); Par.Dark = false; Par.PixelPressure = 1;
            Assert.True(Core.MyPxProbe.ProbeAcq(Band(), Par, out P));
            Assert.Equal(new Point(250, 10), P);
            Par.StartPoint = new Point(10, 10); Par.EndPoint = new Point(120, 10); Par.Dark = true;
            // x 10..120 holds only white, so there is no dark edge to find.
            Assert.False(Core.MyPxProbe.ProbeAcq(Band(), Par, out P));
            // The end point lies beyond the image's 400 px width, and the probe is expected to
            // fail.
            Par.EndPoint = new Point(450, 10); Par.StartPoint = new Point(260, 10);
            Assert.False(Core.MyPxProbe.ProbeAcq(Band(), Par, out P));
        }

        /// <summary>
        /// With width 100 the probe line finds the band's left edge at x 150. The angle probe puts
        /// its two points 99 px apart down that edge, at (150,150) and (150,249), giving 270
        /// degrees. The third argument of Assert.Equal is the precision in decimal places.
        /// </summary>
        [Fact]
        public void ProbeLineAndProbeAngleFollowTheEdge()
        {
            PxCore Core = CoreTests.NewCore();
            Core.MyProbeLine.ProbeLineSet.Add(Line(new PxProbeLineSet(), 50, 150, 350, 150, 100));
            PxProbeLineSet L = Core.MyProbeLine.GetProbeLine(Band())[0];
            Assert.True(L.GetOk);
            Assert.Equal(150, L.ProbeAcqPointX);
            Core.MyProbeAngle.ProbeAngleSet.Add(Line(new PxProbeAngleSet(), 50, 150, 350, 150, 100));
            PxProbeAngleSet A = Core.MyProbeAngle.GetProbeAngle(Band())[0];
            Assert.True(A.GetOk);
            Assert.Equal(new double[] { 150, 150, 150, 249 }, new[] { A.ProbeAcqPointX1, A.ProbeAcqPointY1, A.ProbeAcqPointX2, A.ProbeAcqPointY2 });
            Assert.Equal(270, A.LineAngle, 1);
        }

        /// <summary>
        /// The inside set scans from white into the band and measures from x 150 to the opening at
        /// x 249: 99. The outside set starts inside the band, looks for white, and measures from
        /// the base at x 149 to x 250: 101. A core with no sets gives null.
        /// </summary>
        [Fact]
        public void CrossSectionMeasuresTheBand()
        {
            PxCore Core = CoreTests.NewCore();
            PxCrossSectionSet Inside = Line(new PxCrossSectionSet(), 50, 150, 350, 150);
            PxCrossSectionSet Outside = Line(new PxCrossSectionSet(), 180, 150, 220, 150, -1, false);
            Outside.Inside = false;
            Core.MyCrossSection.CrossSectionSet.Add(Inside);
            Core.MyCrossSection.CrossSectionSet.Add(Outside);
            PxCrossSectionSet[] R = Core.MyCrossSection.GetCrossSection(Band());
            Assert.Equal(99, R[0].Measure);
            Assert.Equal(new PointF(249, 150), R[0].OpeningIntersectionPoint);
            // From inside the band outwards to the white on both sides.
            Assert.Equal(101, R[1].Measure);
            Assert.Equal(new PointF(149, 150), R[1].BaseIntersectionPoint);
            Assert.Null(CoreTests.NewCore().MyCrossSection.GetCrossSection(Band()));
        }

        [Fact]
        public void GapCrossSectionGivesNarrowestAndWidestGap()
        {
            PxCore Core = CoreTests.NewCore();
            // A black strip 20 px thick left of x 200 and 30 px thick from there on.
            Mat M = Gray(400, 300, 255);
            Box(M, new Rectangle(0, 160, 200, 20), new MCvScalar(0));
            Box(M, new Rectangle(200, 160, 200, 30), new MCvScalar(0));
            PxGapCrossSectionSet G = Line(new PxGapCrossSectionSet(), 50, 150, 350, 150, 60);
            G.Inside = true;
            Core.MyGapCrossSection.GapCrossSectionSet.Add(G);
            PxGapCrossSectionSet R = Core.MyGapCrossSection.GetGapCrossSection(M)[0];
            Assert.True(R.GetOk);
            // Each measure is one less than the strip thickness, 20 → 19 and 30 → 29, as the 100
            // px band gave 99 above. The narrowest gap lies left of x 200, the widest from x 200
            // on.
            Assert.Equal(19, R.MeasureMin);
            Assert.Equal(29, R.MeasureMax);
            Assert.True(R.MinBaseIntersectionPoint.X < 200 && R.MaxBaseIntersectionPoint.X >= 200);
        }

        [Fact]
        public void FitLineFitCircleAndCrossLinesFitDrawnEdges()
        {
            PxCore Core = CoreTests.NewCore();
            Core.MyFitLine.FitLineSet.Add(Line(new PxFitLineSet(), 50, 150, 350, 150, 100));
            PxFitLineSet L = Core.MyFitLine.GetFitLine(Band())[0];
            Assert.True(L.GetOk);
            // The fit follows the band's left edge from (150,150) to (150,249): angle 90 and
            // length 99, to three decimals.
            Assert.Equal(new[] { 150.0, 150, 150, 249 }, new[] { L.FitLineStartX, L.FitLineStartY, L.FitLineEndX, L.FitLineEndY });
            Assert.Equal(90, L.FitLineAngleDrg, 3);
            Assert.Equal(99, L.FitLineLength, 3);

            Mat Disc = Gray(400, 300, 255);
            CvInvoke.Circle(Disc, new Point(200, 150), 60, new MCvScalar(0), -1);
            // The search centre (190,160) is off the disc centre (200,150) by 10 px each way,
            // about 14.1 px. The edge therefore lies 46..74 px from it, inside the 20..100 ring.
            PxFitCircleSet Fc = new PxFitCircleSet { CenterX = 190, CenterY = 160, ExternalRadius = 100, InternalRadius = 20, StartAngle = 0, EndAngle = 360, StepAngle = 10 };
            Fc.ProbePar.GrayValue = 100;
            Core.MyFitCircle.FitCircleSet.Add(Fc);
            PxFitCircleSet C = Core.MyFitCircle.GetFitCircle(Disc)[0];
            Assert.True(C.GetOk);
            Assert.InRange(C.FitCenterX, 199, 201);
            Assert.InRange(C.FitCenterY, 149, 151);
            // Radius 60 is accepted within 58.5..61.
            Assert.InRange(C.FitRadius, 58.5, 61);

            // A dark corner whose top edge falls 4 px over 200 and whose right edge leans 5 px over 149.
            Mat Corner = Gray(400, 300, 255);
            Emgu.CV.Util.VectorOfPoint V = new Emgu.CV.Util.VectorOfPoint();
            V.Push(new[] { new Point(0, 154), new Point(200, 150), new Point(205, 299), new Point(0, 299) });
            CvInvoke.FillConvexPoly(Corner, V, new MCvScalar(0));
            Core.MyPxCrossLines.CrossLinesSet.Add(new PxCrossLinesSet { CenterX = 200, CenterY = 150, Width = 200, Height = 200, GrayValue = 100, Dark = true });
            PxCrossLinesSet X = Core.MyPxCrossLines.GetCrossLines(ref Corner)[0];
            Assert.True(X.GetOk);
            Assert.InRange(X.CrossPointX, 198.5, 201);
            Assert.InRange(X.CrossPointY, 148.5, 151);
            // The expected ranges sit about atan(5/149) ≈ 1.9 degrees past 270 and atan(4/200) ≈
            // 1.1 degrees past 180.
            Assert.InRange(X.AngleDrgLine1, 271, 273);
            Assert.InRange(X.AngleDrgLine2, 180.5, 182);
            // Hough mode takes the edge image of the director's filter chain (default Canny); the
            // sloped top edge's segment ends ~24 px short of the corner, so Near Cross is 30.
            X.ModeSearch = 1;
            X.LineNearCrossPoint = 30;
            // Chain runs the core's filter chain as NewCore left it, since this test sets no
            // filter.
            Mat Edges = Chain(Core, Corner);
            X = Core.MyPxCrossLines.GetCrossLines(ref Edges)[0];
            Assert.True(X.GetOk);
            Assert.InRange(X.CrossPointX, 199.5, 201);
            Assert.InRange(X.CrossPointY, 149.5, 150.5);
            // Orientation 90 (dark corner up and left) in a region centred as far right as down:
            // the Line1 grip is capped by the region's width.
            Mat Corner90 = Gray(400, 400, 255);
            V = new Emgu.CV.Util.VectorOfPoint();
            // The dark corner fills the top left. The right edge runs from (195,0) to (200,200)
            // and the bottom edge from (200,200) to (0,196), so they cross at (200,200).
            V.Push(new[] { new Point(0, 0), new Point(195, 0), new Point(200, 200), new Point(0, 196) });
            CvInvoke.FillConvexPoly(Corner90, V, new MCvScalar(0));
            Core.MyPxCrossLines.CrossLinesSet.Clear();
            // Centre (200,200) with size 200 spans 100..300 in both directions.
            Core.MyPxCrossLines.CrossLinesSet.Add(new PxCrossLinesSet { CenterX = 200, CenterY = 200, Width = 200, Height = 200, GrayValue = 100, Dark = true, CrossLinesAngle = 90 });
            X = Core.MyPxCrossLines.GetCrossLines(ref Corner90)[0];
            Assert.True(X.GetOk);
            Assert.InRange(X.CrossPointX, 198.5, 201);
            Assert.InRange(X.CrossPointY, 198.5, 201);
        }
        /// <summary>Gray 50 with a 150 right half in the region x 100..199, y 100..149.</summary>
        static Mat HalfLit()
        {
            Mat M = Gray(300, 250, 50);
            Box(M, new Rectangle(150, 100, 50, 50), new MCvScalar(200));
            return M;
        }

        static Emgu.CV.Util.VectorOfPoint Quad(Rectangle R)
        {
            Emgu.CV.Util.VectorOfPoint V = new Emgu.CV.Util.VectorOfPoint();
            // Rectangle.Right and Bottom are exclusive, so the last column and row are Right - 1
            // and Bottom - 1.
            V.Push(new[] { R.Location, new Point(R.Right - 1, R.Top), new Point(R.Right - 1, R.Bottom - 1), new Point(R.Left, R.Bottom - 1) });
            return V;
        }

        static T Region<T>(T S, int Min, int Max) where T : PxDetectorSet
        {
            // The four values are the region HalfLit describes (x 100..199, y 100..149); ThMin and
            // ThMax are the limits the result must fall within to pass.
            S.SetNewRegion(0, new double[] { 100, 100, 100, 50 });
            S.ThMin = Min;
            S.ThMax = Max;
            return S;
        }

        [Fact]
        public void GrayAndContrastDetectorsPassOrFailOnTheirThresholds()
        {
            PxCore Core = CoreTests.NewCore();
            // A detector with no sets gives null.
            Assert.Null(Core.MyPxGrayDetector.GetGrayDetection(HalfLit()));
            // Brightness (50 + 200) / 2 of 255 = 49 %, also when a set listed before it excludes
            // the lit half with a polygon.
            PxBrightnessDetectorSet MaskingB = Region(new PxBrightnessDetectorSet(), 0, 100);
            MaskingB.Poly.Add(Quad(new Rectangle(150, 100, 50, 50)));
            Core.MyPxBrightnessDetector.BrightnessDetectorSet.Add(MaskingB);
            // Index [1] is this second, unmasked set.
            Core.MyPxBrightnessDetector.BrightnessDetectorSet.Add(Region(new PxBrightnessDetectorSet(), 0, 100));
            Assert.Equal(49, Core.MyPxBrightnessDetector.GetBrightnessDetection(HalfLit())[1].GetBrightness);
            // Half the region lies in the gray band 100..250.
            PxGrayDetectorSet G = Region(new PxGrayDetectorSet { GrayMinLevel = 100, GrayMaxLevel = 250 }, 45, 55);
            Core.MyPxGrayDetector.GrayDetectorSet.Add(G);
            Core.MyPxGrayDetector.GrayDetectorSet.Add(Region(new PxGrayDetectorSet { GrayMinLevel = 100, GrayMaxLevel = 250 }, 60, 100));
            PxGrayDetectorSet[] Rg = Core.MyPxGrayDetector.GetGrayDetection(HalfLit());
            // 2500 of the region's 100 × 50 = 5000 pixels lie in 100..250, which is 50 %. That is
            // inside 45..55 for the first set and outside 60..100 for the second.
            Assert.Equal(2500, Rg[0].PixelsDetected.Count);
            Assert.Equal(50, Rg[0].GetPixelDetectedPercentage());
            Assert.True(Rg[0].GetOk);
            Assert.False(Rg[1].GetOk);
            // A set listed before it, whose excluded polygon covers the lit half, leaves the count.
            PxGrayDetectorSet Masking = Region(new PxGrayDetectorSet { GrayMinLevel = 100, GrayMaxLevel = 250 }, 0, 100);
            Masking.Poly.Add(Quad(new Rectangle(150, 100, 50, 50)));
            Core.MyPxGrayDetector.GrayDetectorSet.Insert(0, Masking);
            // The masking set now sits at index 0, so the set checked is the former first one, now
            // at index 1.
            Assert.Equal(2500, Core.MyPxGrayDetector.GetGrayDetection(HalfLit())[1].PixelsDetected.Count);

            // Dark weight 127-50 = 77 and bright weight 200-129 = 71 per pixel: contrast 71/77 = 92 %.
            Core.MyPxContrastDetector.ContrastDetectorSet.Add(Region(new PxContrastDetectorSet(), 90, 100));
            PxContrastDetectorSet C = Core.MyPxContrastDetector.GetContrastDetection(HalfLit())[0];
            // 77 per pixel over the 2500 dark pixels.
            Assert.Equal(77 * 2500, C.Dark);
            Assert.Equal(92, C.GetContrast);
            Assert.True(C.GetOk);
            // A set listed before it, masking the lit half with a polygon, leaves the contrast.
            PxContrastDetectorSet MaskingC = Region(new PxContrastDetectorSet(), 0, 100);
            MaskingC.Poly.Add(Quad(new Rectangle(150, 100, 50, 50)));
            Core.MyPxContrastDetector.ContrastDetectorSet.Insert(0, MaskingC);
            Assert.Equal(92, Core.MyPxContrastDetector.GetContrastDetection(HalfLit())[1].GetContrast);
            // Removing the masking set makes index 0 the 90..100 set again. A uniform grey 50
            // region has no bright weight, so it fails.
            Core.MyPxContrastDetector.ContrastDetectorSet.RemoveAt(0);
            Assert.False(Core.MyPxContrastDetector.GetContrastDetection(Gray(300, 250, 50))[0].GetOk);
            // A mid-gray region (127) weighs nothing on either side: contrast 0.
            C = Core.MyPxContrastDetector.GetContrastDetection(Gray(300, 250, 127))[0];
            Assert.Equal(0, C.GetContrast);
            Assert.False(C.GetOk);
        }

        [Fact]
        public void ObjectsColorDetectorFindsBlobsOfItsColourRange()
        {
            PxCore Core = CoreTests.NewCore();
            Mat M = Bgr(400, 300, 255, 255, 255);
            CvInvoke.Circle(M, new Point(100, 100), 30, new MCvScalar(0, 0, 255), -1);
            CvInvoke.Circle(M, new Point(300, 200), 30, new MCvScalar(255, 0, 0), -1);
            // The square covers x 250..289, y 30..69; its red 220 lies inside 200..255.
            Box(M, new Rectangle(250, 30, 40, 40), new MCvScalar(0, 0, 220));
            // Red by RGB range: the disc and the square, not the blue disc.
            PxObjectsColorDetectorSet S = new PxObjectsColorDetectorSet { DetectionMode = 1, RminValue = 200, RmaxValue = 255, GminValue = 0, GmaxValue = 50, BminValue = 0, BmaxValue = 50, MinAreaDetected = 500, MaxAreaDetected = 10000 };
            Core.MyPxObjectsColorDetector.ObjectsColorDetectorSet.Add(S);
            PxObjectsColorDetectorSet R = Core.MyPxObjectsColorDetector.GetObjectsColorDetection(M, out Image<Gray, byte>[] Frames)[0];
            Assert.True(R.GetOk);
            // Two red objects are expected: the disc at (100,100) and the square.
            Assert.Equal(2, R.ColorObjectsDetected.Count);
            Assert.Contains(R.ColorObjectsDetected, O => Math.Abs(O.XpixelDistance - 100) < 1 && Math.Abs(O.YpixelDistance - 100) < 1);
            // 1521 is 39 × 39, the area enclosed by the outer pixel centres of the 40 px square.
            Assert.Contains(R.ColorObjectsDetected, O => O.Area == 1521);
            // Frames[0] is a mask in which the red disc's centre, indexed row then column, is 255.
            Assert.Equal(255, Frames[0].Data[100, 100, 0]);
            // Blue by HSV (hue 120 of 180).
            S.DetectionMode = 0;
            S.HminValue = 100; S.HmaxValue = 140; S.SminValue = 100; S.SmaxValue = 255; S.VminValue = 100; S.VmaxValue = 255;
            R = Core.MyPxObjectsColorDetector.GetObjectsColorDetection(M, out Frames)[0];
            Assert.Single(R.ColorObjectsDetected);
            Assert.InRange(R.ColorObjectsDetected[0].XpixelDistance, 299, 301);
            // π × 30² ≈ 2827, within 2700..2900.
            Assert.InRange(R.ColorObjectsDetected[0].Area, 2700, 2900);
        }
        [Fact]
        public void GenericDetectorsFindDrawnLinesAndCircles()
        {
            PxCore Core = CoreTests.NewCore();
            Mat M = Gray(400, 300, 0);
            CvInvoke.Circle(M, new Point(100, 100), 40, new MCvScalar(255), 2);
            CvInvoke.Circle(M, new Point(280, 170), 60, new MCvScalar(255), 2);
            PxGenericCirclesDetection Gc = Core.MyPxGenericCirclesDetection;
            Gc.CirclesMinDistance = 50;
            Gc.CirclesParam2 = 30;
            // Sorted by CenterX so that C[0] is the ring at (100,100), whatever order the detector
            // returns.
            PxGenericCircles[] C = Gc.GetGenericCircles(M).OrderBy(X => X.CenterX).ToArray();
            Assert.Equal(2, C.Length);
            Assert.InRange(C[0].CenterX, 98, 102);
            Assert.InRange(C[0].CenterY, 98, 102);
            // Diameters of about 80 and 120, twice the drawn radii of 40 and 60.
            Assert.InRange(C[0].Diameter, 76, 84);
            Assert.InRange(C[1].Diameter, 116, 124);
            // With a region the crop is handed in and the centres come back in frame coordinates.
            Gc.CameraRegion = new Rectangle(200, 90, 180, 170);
            // The region x 200..379, y 90..259 holds only the ring at (280,170), which spans x
            // 220..340, y 110..230.
            C = Gc.GetGenericCircles(new Mat(M, Gc.CameraRegion));
            Assert.Single(C);
            Assert.InRange(C[0].CenterX, 278, 282);
            Assert.InRange(C[0].CenterY, 168, 172);
            // An all-black image gives an empty array, not null.
            Assert.Empty(Gc.GetGenericCircles(Gray(400, 300, 0)));

            Image<Gray, byte> Li = new Image<Gray, byte>(400, 300);
            // A 300 px horizontal line at y 40, and a second line from (100,80) to (160,260), 60
            // across and 180 down.
            Li.Draw(new LineSegment2D(new Point(50, 40), new Point(350, 40)), new Gray(255), 1);
            Li.Draw(new LineSegment2D(new Point(100, 80), new Point(160, 260)), new Gray(255), 1);
            Mat L = Li.Mat;
            PxGenericLinesDetection Gl = Core.MyPxGenericLinesDetection;
            // Sorted by angle so that index 0 is the horizontal line.
            PxGenericLines[] Ls = Gl.GetGenericLines(L).OrderBy(X => X.Angle).ToArray();
            Assert.Equal(2, Ls.Length);
            Assert.InRange(Ls[0].Angle, 0, 1);
            Assert.InRange(Ls[0].Length, 290, 301);
            Assert.InRange(Ls[1].Angle, 107, 110);  // y grows upwards: 180 - atan(180/60)
            Gl.LinesMinAngle = 45;
            // With a 45 degree minimum only one of the two lines is expected; the horizontal one
            // lies at 0..1 degrees.
            Assert.Single(Gl.GetGenericLines(L));
        }
        [Fact]
        public void BarCodeReaderDecodesQrCodeZXingWrote()
        {
            PxCore Core = CoreTests.NewCore();
            // A blank white image gives null.
            Assert.Null(Core.MyPxBarCodeReader.GetBarCode(Gray(300, 200, 255)));
            // A QR code (CODE_128 goes the same way, tested through the client).
            ZXing.BarcodeWriter Writer = new ZXing.BarcodeWriter { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 300, Height = 200, Margin = 10 } };
            string File = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "CoreJobsQR_CODE.png");
            // The bitmap is disposed after saving, and the reader gets the PNG read back with new
            // Mat(File).
            using (Bitmap B = Writer.Write("PX-4711")) B.Save(File, System.Drawing.Imaging.ImageFormat.Png);
            PxBarCodeResult R = Core.MyPxBarCodeReader.GetBarCode(new Mat(File));
            Assert.Equal("PX-4711", R.ResultCode);
            // The format comes back as ZXing's format name in text.
            Assert.Equal("QR_CODE", R.BarCodeFormat);
        }

        [Fact]
        public void OcrReaderReadsDrawnText()
        {
            PxOcrReader Ocr = CoreTests.NewCore().MyPxOcrReader;
            Image<Bgr, byte> Text = new Image<Bgr, byte>(520, 120, new Bgr(255, 255, 255));
            // Black text on white, with its baseline starting at (20,80), scale 1.8 and thickness
            // 4.
            Text.Draw("PXVISION 2026", new Point(20, 80), FontFace.HersheySimplex, 1.8, new Bgr(0, 0, 0), 4);
            Ocr.ScoreOk = 50;
            Ocr.InitOcr = true;
            PxOcrResult R = Ocr.GetOcr(Text.Mat);
            Assert.Equal("PXVISION 2026", R.ResultOcr.Trim());
            Assert.InRange(R.ScorePercentageResult, 50, 100);
            // The text is drawn from x 20, so its box is expected to start within x 10..30.
            Assert.InRange(R.BoundingBox.X, 10, 30);
            // Below the score asked for, the text is withheld.
            Ocr.ScoreOk = 100;
            // A result object still comes back; only ResultOcr is null.
            Assert.Null(Ocr.GetOcr(Text.Mat).ResultOcr);
            // Without its language data the reader cannot start: no result.
            Ocr.Language = "xxx";
            Ocr.InitOcr = true;
            Assert.Null(Ocr.GetOcr(Text.Mat));
        }
        [Fact]
        public void JobsReportNothingOnBlankOrMissingImage()
        {
            PxCore Core = CoreTests.NewCore();
            // White everywhere, so probes looking for dark edges find nothing.
            Mat Blank = Gray(400, 300, 255);
            // Readers catch a missing image and give no result.
            Assert.Null(Core.MyPxBarCodeReader.GetBarCode(null));
            Core.MyPxOcrReader.InitOcr = true;
            Assert.Null(Core.MyPxOcrReader.GetOcr(null));
            // Measures whose probes find no edge are marked failed, their values reset and counted.
            Core.MyCrossSection.CrossSectionSet.Add(Line(new PxCrossSectionSet(), 50, 150, 350, 150));
            Core.MyFitLine.FitLineSet.Add(Line(new PxFitLineSet(), 50, 150, 350, 150, 100));
            PxFitCircleSet Fc = new PxFitCircleSet { CenterX = 200, CenterY = 150, ExternalRadius = 100, InternalRadius = 20, StartAngle = 0, EndAngle = 360, StepAngle = 10 };
            Core.MyFitCircle.FitCircleSet.Add(Fc);
            Core.MyPxCrossLines.CrossLinesSet.Add(new PxCrossLinesSet { CenterX = 200, CenterY = 150, Width = 200, Height = 200, GrayValue = 100, Dark = true });
            PxCrossSectionSet Cs = Core.MyCrossSection.GetCrossSection(Blank)[0];
            Assert.False(Cs.GetOk);
            // TotalAcqErr counts this set's failed runs: one so far.
            Assert.Equal(1, Cs.TotalAcqErr);
            PxFitLineSet Fl = Core.MyFitLine.GetFitLine(Blank)[0];
            Assert.False(Fl.GetOk);
            // double.MinValue marks the start coordinate as reset.
            Assert.Equal(double.MinValue, Fl.FitLineStartX);
            Assert.False(Core.MyFitCircle.GetFitCircle(Blank)[0].GetOk);
            Core.MyGapCrossSection.GapCrossSectionSet.Add(Line(new PxGapCrossSectionSet(), 50, 150, 350, 150, 60));
            PxGapCrossSectionSet Gc = Core.MyGapCrossSection.GetGapCrossSection(Blank)[0];
            Assert.False(Gc.GetOk);
            Assert.Equal(1, Gc.TotalAcqErr);
            PxCrossLinesSet X = Core.MyPxCrossLines.GetCrossLines(ref Blank)[0];
            Assert.False(X.GetOk);
            Assert.Equal(double.MinValue, X.CrossPointX);
            // The probe search finds no shape to start from.
            X.ModeSearch = 2;
            X = Core.MyPxCrossLines.GetCrossLines(ref Blank)[0];
            Assert.False(X.GetOk);
            // The count is 2 because this set already failed once in the run above.
            Assert.Equal(2, X.TotalAcqErr);
        }
    }
}
