// Stand-in for Emgu.CV.Util's vectors: managed lists that convert to and from OpenCV matrices.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Emgu.CV.Structure;
using Cv = OpenCvSharp;

namespace Emgu.CV.Util
{
    public abstract partial class VectorBase<T> : IInputOutputArray, IDisposable
    {
        internal List<T> Items = new List<T>();

        public int Size { get { return Items.Count; } }
        public T this[int index] { get { return Items[index]; } }
        public T[] ToArray() { return Items.ToArray(); }
        public void Push(T[] values) { Items.AddRange(values); }
        public void Push(T value) { Items.Add(value); }
        public void Clear() { Items.Clear(); }
        /// <summary>
        /// Dispose does nothing in this stub, and the items stay readable afterwards. Emgu's
        /// vectors free their native storage when disposed.
        /// </summary>
        public void Dispose() { }

        /// <summary>
        /// Unless a subclass overrides this, a vector in this stub cannot serve as an input array
        /// and the call throws. Emgu's vectors are handed to OpenCV as native vectors.
        /// </summary>
        public virtual Cv.Mat GetInputMat() { throw new NotSupportedException(GetType().Name + " as a matrix"); }
        public Cv.Mat GetOutputMat() { return new Cv.Mat(); }
        public virtual void CommitOutput(Cv.Mat result) { throw new NotSupportedException(GetType().Name + " as a matrix"); }
    }

    public partial class VectorOfPoint : VectorBase<Point>
    {
        public VectorOfPoint() { }
        public VectorOfPoint(Point[] values) { Push(values); }
        internal Cv.Point[] CvData { get { return Items.Select(CvTypes.Pt).ToArray(); } }
        public override Cv.Mat GetInputMat() { return Cv.Mat.FromArray(this.CvData); }
        public override void CommitOutput(Cv.Mat result)
        {
            Items.Clear();
            if (result.Empty()) return;
            Cv.Mat m = new Cv.Mat();
            result.Reshape(2, (int)result.Total()).ConvertTo(m, Cv.MatType.CV_32SC2);
            Cv.Point[] pts;
            m.GetArray(out pts);
            Items.AddRange(pts.Select(CvTypes.Pt));
        }
    }

    public partial class VectorOfPointF : VectorBase<PointF>
    {
        public VectorOfPointF() { }
        public VectorOfPointF(PointF[] values) { Push(values); }
        internal Cv.Point2f[] CvData { get { return Items.Select(CvTypes.Pt).ToArray(); } }
        public override Cv.Mat GetInputMat() { return Cv.Mat.FromArray(this.CvData); }
        public override void CommitOutput(Cv.Mat result)
        {
            Items.Clear();
            if (result.Empty()) return;
            Cv.Mat m = new Cv.Mat();
            result.Reshape(2, (int)result.Total()).ConvertTo(m, Cv.MatType.CV_32FC2);
            Cv.Point2f[] pts;
            m.GetArray(out pts);
            Items.AddRange(pts.Select(CvTypes.Pt));
        }
    }

    public partial class VectorOfVectorOfPoint : VectorBase<VectorOfPoint>
    {
        public VectorOfVectorOfPoint() { }
        public VectorOfVectorOfPoint(Point[][] values) { foreach (Point[] v in values) Push(new VectorOfPoint(v)); }
        public void Push(VectorOfPoint[] values) { Items.AddRange(values); }
        internal Cv.Point[][] CvData { get { return Items.Select(v => v.CvData).ToArray(); } }
        internal void Set(Cv.Point[][] values) { Items.Clear(); foreach (Cv.Point[] v in values) Items.Add(new VectorOfPoint(v.Select(CvTypes.Pt).ToArray())); }
    }

    public partial class VectorOfVectorOfPointF : VectorBase<VectorOfPointF>
    {
        public VectorOfVectorOfPointF() { }
        public VectorOfVectorOfPointF(PointF[][] values) { foreach (PointF[] v in values) Push(new VectorOfPointF(v)); }
        internal Cv.Point2f[][] CvData { get { return Items.Select(v => v.CvData).ToArray(); } }
    }

    public partial class VectorOfVectorOfPoint3D32F : VectorBase<MCvPoint3D32f[]>
    {
        public VectorOfVectorOfPoint3D32F() { }
        public VectorOfVectorOfPoint3D32F(MCvPoint3D32f[][] values) { Items.AddRange(values); }
        internal Cv.Point3f[][] CvData { get { return Items.Select(v => v.Select(p => new Cv.Point3f(p.X, p.Y, p.Z)).ToArray()).ToArray(); } }
    }

    public partial class VectorOfMat : VectorBase<Mat>
    {
        public VectorOfMat() { }
        public VectorOfMat(params Mat[] values) { Push(values); }
    }

    public partial class VectorOfKeyPoint : VectorBase<MKeyPoint>
    {
        public VectorOfKeyPoint() { }
        internal Cv.KeyPoint[] CvData { get { return Items.Select(k => new Cv.KeyPoint(CvTypes.Pt(k.Point), k.Size, k.Angle, k.Response, k.Octave, k.ClassId)).ToArray(); } }
        internal void Set(Cv.KeyPoint[] values)
        {
            Items.Clear();
            foreach (Cv.KeyPoint k in values)
                Items.Add(new MKeyPoint { Point = CvTypes.Pt(k.Pt), Size = k.Size, Angle = k.Angle, Response = k.Response, Octave = k.Octave, ClassId = k.ClassId });
        }
    }

    public partial class VectorOfDMatch : VectorBase<MDMatch>
    {
        public VectorOfDMatch() { }
        public VectorOfDMatch(MDMatch[] values) { Push(values); }
    }

    public partial class VectorOfVectorOfDMatch : VectorBase<VectorOfDMatch>
    {
        public VectorOfVectorOfDMatch() { }
        internal void Set(Cv.DMatch[][] values)
        {
            Items.Clear();
            foreach (Cv.DMatch[] v in values)
                Items.Add(new VectorOfDMatch(v.Select(d => new MDMatch { QueryIdx = d.QueryIdx, TrainIdx = d.TrainIdx, Distance = d.Distance }).ToArray()));
        }
    }
}
