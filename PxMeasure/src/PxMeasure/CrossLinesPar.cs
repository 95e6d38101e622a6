/*
 * Cross-lines settings for one object, exchanged by CrossLines in the order its SetPar writes
 * them, not the declaration order here. The constructor presets Dark to 1, GrayValue to 10 and
 * Step to 1. It also sets five ints to 0, which they already are by default.
 */
namespace PxMeasure
{
    public class CrossLinesPar
    {
        public int CenterX;
        public int CenterY;
        public int Width;
        public int Height;
        public int MinAreaClean;
        public int LineDefinition;
        public int GripStep;
        public int LineNearCrossPoint;
        public int CrossLinesAngle;
        public byte LineAngleTolerance;
        public byte LineDuplicateCrossPointTolerance;
        public byte LineCrossPointDistanceTolerance;
        public byte Step;
        public byte EnableLine1;
        public byte EnableLine2;
        public byte ModeSearch;
        public byte Noise;
        public byte ProbeStep;
        public byte ProbeAngleTolerance;
        public byte Dark;
        public byte GrayValue;

        public CrossLinesPar()
        {
            Dark = 1;
            GrayValue = 10;
            Step = 1;
            CenterX = Width = Height = CrossLinesAngle = MinAreaClean = 0;
        }
    }
}
