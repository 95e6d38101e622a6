/*
 * Finds straight line segments with Emgu CV's probabilistic Hough transform, then filters and
 * merges them. Tuning values are clamped on set, filled by SetDefault from the constructor and
 * saved under a GenericLinesDetection XML element. LinesRho and LinesTheta are left out of that
 * element. GetGenericLines works on a clone of the input and adds a Laplacian pass when the core's
 * filtering has both Laplacian and CannyThreShold1 at 0. It caps the raw segments at
 * MaxNumbersOfLines and shifts them by the camera region. Each segment then goes through
 * PxGenericLines.AddLine, which orients it and checks its angle and length. The kept lines are
 * handed to PxGeometry.MinimizeLines together with the distance, tolerance and parallelism values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PxVisionUtility;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Util;
using Emgu.CV.Structure;
using System.Xml;

namespace NorreVo {
    public class PxGenericLinesDetection:PxCore.CfgI {

        private readonly PxCore MyPxCore;

        public PxGenericLinesDetection(PxCore _MyPxCore) {
            MyPxCore = _MyPxCore;
            SetDefault();
            MyPxCore.TypesAcq.Add(this);
        }

        /// <summary>
        /// Caps how many raw Hough segments are examined, in the order HoughLinesP returns them,
        /// clamped to 5..500000; segments later rejected by AddLine still count toward this cap.
        /// </summary>
        private int _MaxNumbersOfLines;
        public int MaxNumbersOfLines {
            get {
                return _MaxNumbersOfLines;
            }
            set {
                _MaxNumbersOfLines = PxGeneral.LimitValue(value, 5, 500000);
            }
        }

        /// <summary>
        /// Clamped to 10..5000, so the 10000 assigned in SetDefault is stored as 5000; a value of
        /// exactly 10 turns the length check in AddLine off.
        /// </summary>
        private int _LinesMaxLength;
        public int LinesMaxLength {
            get {
                return _LinesMaxLength;
            }
            set {
                _LinesMaxLength = PxGeneral.LimitValue(value, 10, 5000);
            }
        }

        /// <summary>
        /// Passed to HoughLinesP as the minimum segment length in pixels, clamped to 5..5000.
        /// </summary>
        private int _LinesMinLength;
        public int LinesMinLength {
            get {
                return _LinesMinLength;
            }
            set {
                _LinesMinLength = PxGeneral.LimitValue(value, 5, 5000);
            }
        }

        /// <summary>
        /// Largest gap in pixels HoughLinesP may bridge between points on one line, clamped to
        /// 1..50.
        /// </summary>
        private int _LinesMaxGap;
        public int LinesMaxGap {
            get {
                return _LinesMaxGap;
            }
            set {
                _LinesMaxGap = PxGeneral.LimitValue(value, 1, 50);
            }
        }

        /// <summary>
        /// Upper end of the accepted angle window in degrees, clamped to 0..180.
        /// </summary>
        private int _LinesMaxAngle;
        public int LinesMaxAngle {
            get {
                return _LinesMaxAngle;
            }
            set {
                _LinesMaxAngle = PxGeneral.LimitValue(value, 0, 180);
            }
        }

        /// <summary>
        /// Lower end of the window; AddLine checks the window only when it is narrower than 0..180.
        /// </summary>
        private int _LinesMinAngle;
        public int LinesMinAngle {
            get {
                return _LinesMinAngle;
            }
            set {
                _LinesMinAngle = PxGeneral.LimitValue(value, 0, 180);
            }
        }

        /// <summary>
        /// Distance resolution of the Hough accumulator in pixels, clamped to 1..10; it is not read
        /// from or written to XML.
        /// </summary>
        private double _LinesRho;
        internal double LinesRho {
            get {
                return _LinesRho;
            }
            set {
                _LinesRho = PxGeneral.LimitValue(value, 1, 10);
            }
        }

        /// <summary>
        /// Passed to MinimizeLines only, clamped to 1..50.
        /// </summary>
        private double _LinesDist;
        public double LinesDist {
            get {
                return _LinesDist;
            }
            set {
                _LinesDist = PxGeneral.LimitValue(value, 1, 50);
            }
        }

        /// <summary>
        /// Passed to MinimizeLines, clamped to 1..45.
        /// </summary>
        private int _LinesAngleTolerance;
        public int LinesAngleTolerance {
            get {
                return _LinesAngleTolerance;
            }
            set {
                _LinesAngleTolerance = PxGeneral.LimitValue(value, 1, 45);
            }
        }

        /// <summary>
        /// Passed to MinimizeLines, clamped to 0.1..50.
        /// </summary>
        private double _LinesParallelism;
        public double LinesParallelism {
            get {
                return _LinesParallelism;
            }
            set {
                _LinesParallelism = PxGeneral.LimitValue(value, 0.1, 50);
            }
        }

        /// <summary>
        /// Pi is divided by this value to get the angle step, so 180 gives one degree and 360 gives
        /// half a degree; it is not stored in XML either.
        /// </summary>
        private double _LinesTheta;
        internal double LinesTheta {
            get {
                return _LinesTheta;
            }
            set {
                _LinesTheta = PxGeneral.LimitValue(value, 0.1, 360);
            }
        }

        /// <summary>
        /// Minimum accumulator votes a segment needs in HoughLinesP, clamped to 1..2000.
        /// </summary>
        private int _LinesThreshold;
        public int LinesThreshold {
            get {
                return _LinesThreshold;
            }
            set {
                _LinesThreshold = PxGeneral.LimitValue(value, 1, 2000);
            }
        }

        public PxBorder Border { get; set; }


        private Rectangle _CameraRegion;
        public Rectangle CameraRegion {
            get {
                return PxGeneral.GetRegion(_CameraRegion, (int)MyPxCore.MyPxCamera.CurrentFrameWidth, (int)MyPxCore.MyPxCamera.CurrentFrameHeight);
            }
            set {
                _CameraRegion = PxGeneral.SetRegion(value);

            }
        }


        /// <summary>
        /// MaxNumbersOfLines=5 is the lowest value the setter allows, and LinesMaxLength=10000 is
        /// clamped to 5000.
        /// </summary>
        public void SetDefault() {
            LinesRho = 1;
            LinesDist = 5;
            LinesTheta = 180;
            LinesAngleTolerance = 10;
            LinesParallelism = 10;
            MaxNumbersOfLines = 5;
            CameraRegion = new Rectangle(-1, -1, -1, -1);
            Border = new PxBorder();
            LinesThreshold = 40;
            LinesMinLength = 40;
            LinesMaxLength = 10000;
            LinesMaxGap = 4;
            LinesMinAngle = 0;
            LinesMaxAngle = 180;
        }

        /// <summary>
        /// A missing node leaves current values and counts as success; region or border failures
        /// return early, after any earlier step has already been applied.
        /// </summary>
        public PxCore.PxVisionError LoadConfig(XmlNode _All) {

            var Node = _All.SelectSingleNode("GenericLinesDetection");
            if (Node == null) return PxCore.PxVisionError.VisionNoError;

            if (!PxGeneral.LoadRegion(Node, out Rectangle Rect)) return PxCore.PxVisionError.CfgLoadError;
            CameraRegion = Rect;

            if (!MyPxCore.LoadBorder(Node, out PxBorder Border)) return PxCore.PxVisionError.CfgLoadError;
            this.Border = Border;

            LinesDist = PxGeneral.GetElementD(Node, "LinesDist");
            LinesAngleTolerance = PxGeneral.GetElementI(Node, "LinesAngleTolerance");
            MaxNumbersOfLines = PxGeneral.GetElementI(Node, "MaxNumbersOfLines");
            LinesParallelism = PxGeneral.GetElementD(Node, "LinesParallelism");
            LinesThreshold = PxGeneral.GetElementI(Node, "LinesThreshold");
            LinesMinLength = PxGeneral.GetElementI(Node, "LinesMinLength");
            LinesMaxLength = PxGeneral.GetElementI(Node, "LinesMaxLength");
            LinesMaxGap = PxGeneral.GetElementI(Node, "LinesMaxGap");
            LinesMinAngle = PxGeneral.GetElementI(Node, "LinesMinAngle");
            LinesMaxAngle = PxGeneral.GetElementI(Node, "LinesMaxAngle");

            return PxCore.PxVisionError.VisionNoError;
        }

        public XmlElement GetConfig(XmlDocument _Doc) {
            var El = _Doc.CreateElement("GenericLinesDetection");
            El.AppendChild(PxGeneral.GetCfgRegion(_Doc, CameraRegion));
            El.AppendChild(MyPxCore.GetCfgBorder(_Doc, Border));
            PxGeneral.CreateElement(_Doc, El, "LinesDist", LinesDist);
            PxGeneral.CreateElement(_Doc, El, "LinesAngleTolerance", LinesAngleTolerance);
            PxGeneral.CreateElement(_Doc, El, "MaxNumbersOfLines", MaxNumbersOfLines);
            PxGeneral.CreateElement(_Doc, El, "LinesParallelism", LinesParallelism);
            PxGeneral.CreateElement(_Doc, El, "LinesThreshold", LinesThreshold);
            PxGeneral.CreateElement(_Doc, El, "LinesMinLength", LinesMinLength);
            PxGeneral.CreateElement(_Doc, El, "LinesMaxLength", LinesMaxLength);
            PxGeneral.CreateElement(_Doc, El, "LinesMaxGap", LinesMaxGap);
            PxGeneral.CreateElement(_Doc, El, "LinesMinAngle", LinesMinAngle);
            PxGeneral.CreateElement(_Doc, El, "LinesMaxAngle", LinesMaxAngle);

            return El;
        }

        /// <summary>
        /// The clone keeps the caller's Mat unchanged when the Laplacian pass runs.
        /// </summary>
        public PxGenericLines[] GetGenericLines(Mat Source) {

            var SourceC = Source.Clone();
            if (MyPxCore.MyPxFiltering.Laplacian == 0 && MyPxCore.MyPxFiltering.CannyThreShold1 == 0) {
                var LapC = MyPxCore.MyPxFiltering.GetLaplacianImage(SourceC, 5);
                // The clone is disposed only when GetLaplacianImage returned a different object;
                // disposing the same object would destroy the image about to be used.
                if (!ReferenceEquals(LapC, SourceC)) SourceC.Dispose();
                SourceC = LapC;
            }

            List<PxGenericLines> LLines = new List<PxGenericLines>();
            // With LinesTheta=180 this gives pi/180 radians, one degree per accumulator step.
            double ThetaR = Math.PI / LinesTheta;
            LineSegment2D[] Lines = CvInvoke.HoughLinesP(SourceC, LinesRho, ThetaR, LinesThreshold, LinesMinLength, LinesMaxGap);
            // The returned segments are separate values, so the working image can be released
            // before they are used.
            SourceC.Dispose();

            int LengthHint = Lines.Length;

            // For example, 12 segments with a cap of 5 leaves only the first 5 to be checked.
            if (LengthHint > MaxNumbersOfLines) LengthHint = MaxNumbersOfLines;

            for (int i = 0; i < LengthHint; i++) {

                // With region X=100 and Y=50, a segment from (10,20) to (30,40) becomes (110,70)
                // to (130,90).
                if (CameraRegion.Width > 0) {
                    int P1X = Lines[i].P1.X + (CameraRegion.X);
                    int P1Y = Lines[i].P1.Y + (CameraRegion.Y);
                    int P2X = Lines[i].P2.X + (CameraRegion.X);
                    int P2Y = Lines[i].P2.Y + (CameraRegion.Y);
                    Lines[i] = new LineSegment2D(new Point(P1X, P1Y), new Point(P2X, P2Y));
                }

                PxGenericLines g = new PxGenericLines();

                // Passing the current count gives each kept line a running index among accepted
                // lines, not its position in the Hough output.
                bool RetLine = g.AddLine(Lines[i], LinesMinAngle, LinesMaxAngle, LinesMaxLength, LLines.Count);
                if (RetLine) LLines.Add(g);
            }

            // The filter values are passed again, so merging works under the same angle and length
            // limits.
            LLines = PxGeometry.MinimizeLines(LLines, LinesDist, LinesAngleTolerance, LinesParallelism, LinesMinAngle, LinesMaxAngle, LinesMaxLength);

            return LLines.ToArray();
        }

    }

    /// <summary>
    /// One accepted segment with its endpoints, length, angle in degrees and its running index from
    /// detection.
    /// </summary>
    public class PxGenericLines {
        internal int Index;

        /// <summary>
        /// Returns false and leaves every field unset when the segment fails a check; the caller
        /// then drops the instance.
        /// </summary>
        internal bool AddLine(LineSegment2D Line, double LinesMinAngle, double LinesMaxAngle, double LinesMaxLength, int _Index) {


            double angle = PxGeometry.GetAngle0to180(Line.P1.X, Line.P1.Y, Line.P2.X, Line.P2.Y, true);

            // A negative angle is moved into range by swapping the endpoints and adding 180, so
            // -30 becomes 150.
            if (angle < 0) {
                var pc = Line.P1;
                Line.P1 = Line.P2;
                Line.P2 = pc;
                angle = 180 + angle;
            }

            // With min 30 and max 60, a segment at 75 degrees is rejected; with the full 0..180
            // window this check is skipped.
            if (LinesMinAngle > 0 || LinesMaxAngle < 180) {
                if (angle > LinesMaxAngle || angle < LinesMinAngle) return false;
            }

            double len = PxGeometry.GetLineLength(Line.P1, Line.P2);
            // The check runs only above 10, and the setter never goes below 10, so a configured
            // maximum of 10 turns length filtering off.
            if (LinesMaxLength > 10) {
                if (len > LinesMaxLength) return false;
            }

            P1 = Line.P1;
            P2 = Line.P2;
            Length = len;
            Angle = angle;
            Index = _Index;

            return true;
        }


        public Point P1 { get; internal set; }
        public Point P2 { get; internal set; }
        public double Length { get; internal set; }
        public double Angle { get; internal set; }
    }

}
