using System.Drawing;
using Emgu.CV;
using Emgu.CV.Structure;
using SyleLix;
using Xunit;

namespace PxVision.Tests
{
    /// <summary>
    /// SyleLix's histogram tab counts (SyleLix HistoGramCounts.cs, compiled in by link: it has no WPF
    /// types).
    /// </summary>
    public class HistogramTests
    {
        [Fact]
        public void CountsWholeFrameAndRegionWithGrayStats()
        {
            // 10 x 4 frame: columns 0-5 BGR (10,20,30), columns 6-9 BGR (50,100,200).
            var Frame = new Image<Bgr, byte>(10, 4, new Bgr(10, 20, 30));
            Frame.Draw(new Rectangle(6, 0, 4, 4), new Bgr(50, 100, 200), -1);

            int[][] All = HistoGramCounts.GetCounts(Frame, new Rectangle(0, 0, -1, 0));
            Assert.Equal(24, All[0][10]);
            Assert.Equal(16, All[2][200]);
            // Gray by OpenCV's weights: (10,20,30) -> 22, (50,100,200) -> 124.
            Assert.Equal(24, All[3][22]);
            Assert.Equal(16, All[3][124]);
            HistoGramCounts.GetStats(All[3], out int Total, out double Mean, out int Min, out int Max);
            Assert.Equal(40, Total);
            Assert.Equal((24 * 22 + 16 * 124) / 40.0, Mean, 6);
            Assert.Equal(22, Min);
            Assert.Equal(124, Max);

            // A region running past the right edge is cut there: columns 4-9 of rows 1-2.
            int[][] Part = HistoGramCounts.GetCounts(Frame, new Rectangle(4, 1, 20, 2));
            Assert.Equal(4, Part[1][20]);
            Assert.Equal(8, Part[1][100]);

            HistoGramCounts.GetStats(new int[256], out Total, out Mean, out Min, out Max);
            Assert.Equal(0, Total);
            Assert.Equal(-1, Min);
            Assert.Equal(-1, Max);
        }
    }
}
