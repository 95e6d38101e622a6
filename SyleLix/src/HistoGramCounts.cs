using System;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.Structure;

namespace SyleLix
{
    /// <summary>
    /// Histogram counts of a BGR frame for the histogram tab. Kept free of WPF types so it can be
    /// used on its own.
    /// </summary>
    public static class HistoGramCounts
    {
        /// <summary>
        /// Counts[c][v] is the number of pixels whose channel c has value v: 0 blue, 1 green, 2 red,
        /// 3 gray (the BGR to gray weights of OpenCV in its 14-bit fixed point form). Region limits
        /// the count; a region without width or height means the whole frame, and a region running
        /// past the frame is cut at its edges.
        /// </summary>
        public static int[][] GetCounts(Image<Bgr, byte> Frame, Rectangle Region)
        {
            int[][] Counts = new int[4][];
            for (int c = 0; c < 4; c++) Counts[c] = new int[256];
            int X0 = 0, Y0 = 0, X1 = Frame.Width, Y1 = Frame.Height;
            if (Region.Width > 0 && Region.Height > 0)
            {
                X0 = Math.Max(0, Region.X);
                Y0 = Math.Max(0, Region.Y);
                X1 = Math.Min(Frame.Width, Region.Right);
                Y1 = Math.Min(Frame.Height, Region.Bottom);
            }
            byte[,,] Data = Frame.Data;
            for (int y = Y0; y < Y1; y++)
            {
                for (int x = X0; x < X1; x++)
                {
                    int B = Data[y, x, 0], G = Data[y, x, 1], R = Data[y, x, 2];
                    Counts[0][B]++;
                    Counts[1][G]++;
                    Counts[2][R]++;
                    Counts[3][(B * 1868 + G * 9617 + R * 4899 + 8192) >> 14]++;
                }
            }
            return Counts;
        }

        /// <summary>
        /// Total pixels, mean value and lowest and highest occupied bin of one channel's counts.
        /// With no pixels, Mean is 0 and Min and Max are -1.
        /// </summary>
        public static void GetStats(int[] Counts, out int Total, out double Mean, out int Min, out int Max)
        {
            Total = 0;
            Min = Max = -1;
            double Sum = 0;
            for (int v = 0; v < Counts.Length; v++)
            {
                if (Counts[v] == 0) continue;
                if (Min == -1) Min = v;
                Max = v;
                Total += Counts[v];
                Sum += (double)v * Counts[v];
            }
            Mean = Total > 0 ? Sum / Total : 0;
        }
    }
}
