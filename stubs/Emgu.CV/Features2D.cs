// Stand-in for Emgu.CV.Features2D / Emgu.CV.Flann: KAZE features, a FLANN matcher and the
// match voting helpers, over OpenCvSharp.
using System;
using System.Collections.Generic;
using System.Linq;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using Cv = OpenCvSharp;

namespace Emgu.CV.Features2D
{
    public partial class KAZE : IDisposable
    {
        public enum Diffusivity { PmG1 = 0, PmG2 = 1, Weickert = 2, Charbonnier = 3 }

        readonly Cv.KAZE _Kaze;

        public KAZE(bool extended = false, bool upright = false, float threshold = 0.001f, int octaves = 4, int sublevels = 4, Diffusivity diffusivity = Diffusivity.PmG2)
        {
            _Kaze = Cv.KAZE.Create(extended, upright, threshold, octaves, sublevels, (Cv.KAZEDiffusivityType)diffusivity);
        }

        public void DetectAndCompute(IInputArray image, IInputArray mask, VectorOfKeyPoint keyPoints, IOutputArray descriptors, bool useProvidedKeyPoints)
        {
            Cv.KeyPoint[] kp = useProvidedKeyPoints ? keyPoints.CvData : null;
            Cv.Mat d = descriptors.GetOutputMat();
            _Kaze.DetectAndCompute(image.GetInputMat(), mask == null ? null : mask.GetInputMat(), out kp, d, useProvidedKeyPoints);
            descriptors.CommitOutput(d);
            keyPoints.Set(kp);
        }

        public void Dispose() { _Kaze.Dispose(); }
    }

    public abstract partial class DescriptorMatcher : IDisposable
    {
        internal Cv.DescriptorMatcher Matcher;

        public void Add(IInputArray modelDescriptors) { Matcher.Add(new[] { modelDescriptors.GetInputMat() }); }

        public void KnnMatch(IInputArray queryDescriptors, VectorOfVectorOfDMatch matches, int k, IInputArray mask, bool compactResult = false)
        {
            matches.Set(Matcher.KnnMatch(queryDescriptors.GetInputMat(), k, mask == null ? null : new[] { mask.GetInputMat() }, compactResult));
        }

        public void Dispose() { Matcher.Dispose(); }
    }

    public partial class FlannBasedMatcher : DescriptorMatcher
    {
        public FlannBasedMatcher(Flann.IIndexParams indexParams, Flann.SearchParams search)
        {
            Matcher = new Cv.FlannBasedMatcher(indexParams.Create(), search.Cv);
        }
    }

    public static partial class Features2DToolbox
    {
        /// <summary>Clears the mask row of each match whose best distance is not clearly below the second best.</summary>
        public static void VoteForUniqueness(VectorOfVectorOfDMatch matches, double uniquenessThreshold, Mat mask)
        {
            for (int i = 0; i < matches.Size; i++)
            {
                MDMatch[] m = matches[i].ToArray();
                if (m.Length > 1 && m[0].Distance / m[1].Distance > uniquenessThreshold)
                    mask.CvMat.Set<byte>(i, 0, 0);
            }
        }

        /// <summary>
        /// Keeps only the matches whose scale change and rotation fall in the most voted bins
        /// (and their neighbours); returns how many matches stay in the mask.
        /// </summary>
        public static int VoteForSizeAndOrientation(VectorOfKeyPoint modelKeyPoints, VectorOfKeyPoint observedKeyPoints, VectorOfVectorOfDMatch matches, Mat mask, double scaleIncrement, int rotationBins)
        {
            int n = matches.Size;
            var logScale = new double[n];
            var rotation = new double[n];
            var used = new List<int>();
            for (int i = 0; i < n; i++)
            {
                if (mask.CvMat.At<byte>(i, 0) == 0) continue;
                MDMatch m = matches[i][0];
                MKeyPoint model = modelKeyPoints[m.TrainIdx], observed = observedKeyPoints[m.QueryIdx];
                logScale[i] = Math.Log(observed.Size / model.Size, scaleIncrement);
                rotation[i] = ((observed.Angle - model.Angle) % 360 + 360) % 360;
                used.Add(i);
            }
            if (used.Count == 0) return 0;
            double minScale = used.Min(i => logScale[i]), maxScale = used.Max(i => logScale[i]);
            int scaleBins = Math.Max(1, (int)Math.Ceiling(maxScale - minScale) + 1);
            var votes = new int[scaleBins, rotationBins];
            Func<int, int> sBin = i => (int)Math.Floor(logScale[i] - minScale);
            Func<int, int> rBin = i => Math.Min(rotationBins - 1, (int)(rotation[i] * rotationBins / 360));
            foreach (int i in used) votes[sBin(i), rBin(i)]++;
            int best = votes.Cast<int>().Max();
            int kept = 0;
            foreach (int i in used)
            {
                if (votes[sBin(i), rBin(i)] < best * 0.5) mask.CvMat.Set<byte>(i, 0, 0);
                else kept++;
            }
            return kept;
        }

        /// <summary>The homography from model to observed points of the matches left in the mask (RANSAC), or null.</summary>
        public static Mat GetHomographyMatrixFromMatchedFeatures(VectorOfKeyPoint model, VectorOfKeyPoint observed, VectorOfVectorOfDMatch matches, Mat mask, double ransacReprojThreshold)
        {
            var src = new List<Cv.Point2d>();
            var dst = new List<Cv.Point2d>();
            for (int i = 0; i < matches.Size; i++)
            {
                if (mask.CvMat.At<byte>(i, 0) == 0) continue;
                MDMatch m = matches[i][0];
                src.Add(new Cv.Point2d(model[m.TrainIdx].Point.X, model[m.TrainIdx].Point.Y));
                dst.Add(new Cv.Point2d(observed[m.QueryIdx].Point.X, observed[m.QueryIdx].Point.Y));
            }
            if (src.Count < 4) return null;
            Cv.Mat h = Cv.Cv2.FindHomography(src, dst, Cv.HomographyMethods.Ransac, ransacReprojThreshold);
            return h.Empty() ? null : new Mat(h);
        }
    }
}

namespace Emgu.CV.Flann
{
    public interface IIndexParams
    {
        Cv.Flann.IndexParams Create();
    }

    public partial class LinearIndexParams : IIndexParams
    {
        public Cv.Flann.IndexParams Create() { return new Cv.Flann.LinearIndexParams(); }
    }

    public partial class SearchParams
    {
        internal Cv.Flann.SearchParams Cv;
        public SearchParams(int checks = 32, float eps = 0, bool sorted = true) { Cv = new OpenCvSharp.Flann.SearchParams(checks, eps, sorted); }
    }
}
