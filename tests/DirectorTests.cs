using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using NorreVo;
using PxFileExport;
using PxVisionDirector;
using Xunit;
using E = NorreVo.PxCore.PxVisionError;

namespace PxVision.Tests
{
    /// <summary>
    /// 006 PxVisionDirector as SyleLix creates it: new PxDirector(), InitPxVision(cfg, false)
    /// (no camera, VirtualCapture) in a temporary working directory; tools get drawn images
    /// through their GetX(Mat, ...) overloads.
    /// </summary>
    public class DirectorTests : IDisposable
    {
        readonly string _Dir;
        readonly string _OldDir = Environment.CurrentDirectory;

        public DirectorTests()
        {
            _Dir = Path.Combine(Path.GetTempPath(), "pxdir_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_Dir + "/OcrTessData");
            foreach (var f in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OcrTessData")))
                File.Copy(f, Path.Combine(_Dir, "OcrTessData", Path.GetFileName(f)));
            Environment.CurrentDirectory = _Dir;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _OldDir;
            try { Directory.Delete(_Dir, true); } catch { }
        }

        static PxDirector NewDirector(string Cfg = "PxVision.cfg")
        {
            var d = new PxDirector();
            Assert.Equal(E.VisionNoError, d.InitPxVision(Cfg, false));
            return d;
        }

        /// <summary>A white image with black filled rectangles.</summary>
        static Mat Drawn(int W, int H, params Rectangle[] Black)
        {
            var img = new Image<Bgr, byte>(W, H, new Bgr(255, 255, 255));
            foreach (var r in Black) img.Draw(r, new Bgr(0, 0, 0), -1);
            return img.Mat;
        }

        static Bgr Pixel(Mat m, int X, int Y)
        {
            var i = m.ToImage<Bgr, byte>();
            return new Bgr(i.Data[Y, X, 0], i.Data[Y, X, 1], i.Data[Y, X, 2]);
        }

        // ---------------------------------------------------------------- start
        [Fact]
        public void InitWritesCfgAndSavedSettingsComeBack()
        {
            var d = NewDirector();
            Assert.True(d.PxVisionInit);
            Assert.True(File.Exists(d.PathPxVisionCfg));
            Assert.Contains("<PxEthServer", File.ReadAllText(d.PathPxVisionCfg));

            d.MyPxCamera.ConversionFactorMM = 0.05;
            d.MyPxCore.MyPxFiltering.GaussianBlur = 3;
            d.MyPxEthServer.Port = 5123;
            d.SavePxVisionCfg();

            var d2 = NewDirector();
            Assert.Equal(0.05, d2.MyPxCamera.ConversionFactorMM, 6);
            Assert.Equal(3, d2.MyPxCore.MyPxFiltering.GaussianBlur);
            Assert.Equal(5123, d2.MyPxEthServer.Port);
            Assert.Equal(0, d2.MyPxEthServer.Enable);
        }

        [Fact]
        public void BrokenCfgGivesTheError()
        {
            File.WriteAllText(Environment.CurrentDirectory + "\\Broken.cfg", "<PxVisionConfig><Revision Value=\"1.0.0.0\" /></PxVisionConfig>");
            var d = new PxDirector();
            Assert.NotEqual(E.VisionNoError, d.InitPxVision("Broken.cfg", false));
            Assert.False(d.PxVisionInit);
        }
    }
}
