/*
 * Runs a PxDirector the way the program starts it, with InitPxVision and no camera, inside a
 * temporary working directory. The constructor creates that directory, copies the OCR data files
 * into it and makes it current, so relative cfg names resolve there; Dispose restores the old
 * directory and deletes the temporary one. Most tool tests call PlainFilter, draw white images
 * with black rectangles through Drawn, pass them to a tool's GetX overload, and then check the
 * results, the pass and fail counters, and pixels of the drawn overlay. The server test sends
 * length-prefixed messages over loopback to a second director that was started from a saved cfg.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Emgu.CV;
using Emgu.CV.Structure;
using NorreVo;
using PxFileExport;
using PxVisionDirector;
using Xunit;
using E = NorreVo.PxCore.PxVisionError;

namespace PxVision.Tests
{
    /// <summary>
    /// PxVisionDirector as SyleLix creates it: new PxDirector(), InitPxVision(cfg, false)
    /// (no camera, VirtualCapture) in a temporary working directory; tools get drawn images
    /// through their GetX(Mat, ...) overloads.
    /// </summary>
    public class DirectorTests : IDisposable
    {
        readonly string _Dir;
        /// <summary>
        /// Captured when the fields are initialized, which happens before the constructor body
        /// changes the current directory.
        /// </summary>
        readonly string _OldDir = Environment.CurrentDirectory;

        public DirectorTests()
        {
            // A new Guid makes the directory unique for each test instance, so every test starts
            // without a PxVision.cfg.
            _Dir = Path.Combine(Path.GetTempPath(), "pxdir_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_Dir + "/OcrTessData");
            // Copies the OcrTessData files found beside the test assembly; Directory.GetFiles
            // throws if that folder is missing there.
            foreach (var f in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OcrTessData")))
                File.Copy(f, Path.Combine(_Dir, "OcrTessData", Path.GetFileName(f)));
            // From here on, relative names such as "PxVision.cfg" and "Broken.cfg" resolve inside
            // _Dir.
            Environment.CurrentDirectory = _Dir;
        }

        public void Dispose()
        {
            // The old directory is restored first, so the temporary one is no longer current when
            // it is deleted; a failed delete is swallowed so cleanup never fails a test.
            Environment.CurrentDirectory = _OldDir;
            try { Directory.Delete(_Dir, true); } catch { }
        }

        /// <summary>
        /// Fails the test unless initialization succeeds. A second call in the same directory reads
        /// the cfg that the first one wrote.
        /// </summary>
        static PxDirector NewDirector(string Cfg = "PxVision.cfg")
        {
            var d = new PxDirector();
            Assert.Equal(E.VisionNoError, d.InitPxVision(Cfg, false));
            return d;
        }

        /// <summary>A white image with black filled rectangles.</summary>
        static Mat Drawn(int W, int H, params Rectangle[] Black)
        {
            // The rectangles are filled (thickness -1) and cover x to x+Width-1, as the contour
            // test shows: Rectangle(40, 30, 100, 60) gives corners at 40..139 and 30..89.
            var img = new Image<Bgr, byte>(W, H, new Bgr(255, 255, 255));
            foreach (var r in Black) img.Draw(r, new Bgr(0, 0, 0), -1);
            return img.Mat;
        }

        static Bgr Pixel(Mat m, int X, int Y)
        {
            // Converts the whole Mat on every call; Data is indexed [row, column, channel] in B,
            // G, R order.
            var i = m.ToImage<Bgr, byte>();
            return new Bgr(i.Data[Y, X, 0], i.Data[Y, X, 1], i.Data[Y, X, 2]);
        }

        // ---------------------------------------------------------------- start
        [Fact]
        public void InitWritesCfgAndSavedSettingsComeBack()
        {
            // The working directory is new, so the cfg file checked here exists only because
            // InitPxVision wrote it.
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
            // Enable reads 0 after loading, so loading a cfg does not start the server.
            Assert.Equal(0, d2.MyPxEthServer.Enable);
        }

        [Fact]
        public void BrokenCfgGivesTheError()
        {
            // The file holds only a revision element; initialization must report an error and
            // leave PxVisionInit false.
            File.WriteAllText(Environment.CurrentDirectory + "\\Broken.cfg", "<PxVisionConfig><Revision Value=\"1.0.0.0\" /></PxVisionConfig>");
            var d = new PxDirector();
            Assert.NotEqual(E.VisionNoError, d.InitPxVision("Broken.cfg", false));
            Assert.False(d.PxVisionInit);
        }
            /// <summary>Filters that leave the image as it is (gray conversion, threshold, Canny, morphology off).</summary>
        static void PlainFilter(PxDirector d)
        {
            // Tests that need binarization call this first and then switch GrayImage and the
            // threshold back on themselves.
            var f = d.MyPxCore.MyPxFiltering;
            f.GrayImage = 2;
            f.ThresholdPtr = -1;
            f.CannyThreShold1 = f.CannyThreShold2 = 0;
            f.Morphology = -1;
        }

        // ---------------------------------------------------------------- jobs
        [Fact]
        public void JobsRoundTripTheSettings()
        {
            var d = NewDirector();
            var jobs = d.MyPxVisionJobs;
            string name = "job" + Guid.NewGuid().ToString("N");
            // The jobs folder is beside the executable (here the test host), not in the working directory.
            string file = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + "\\PxVisionJobs\\" + name + ".cfg";
            try
            {
                d.MyPxCore.MyPxFiltering.GaussianBlur = 5;
                jobs.SaveJob(name);
                Assert.True(jobs.Exists(name));
                Assert.Contains(name, jobs.GetJobs());
                // The default job is saved with blur 1 after the named job was saved with 5, so
                // the two files differ and each open below can be told apart.
                d.MyPxCore.MyPxFiltering.GaussianBlur = 1;
                jobs.SaveDefaultJob();

                Assert.Equal(E.VisionNoError, jobs.OpenJob(name));
                Assert.Equal(5, d.MyPxCore.MyPxFiltering.GaussianBlur);
                Assert.Equal(E.VisionNoError, jobs.OpenDefaultJob());
                Assert.Equal(1, d.MyPxCore.MyPxFiltering.GaussianBlur);
                // A name with no job file gives YourProductNotFound.
                Assert.Equal(E.YourProductNotFound, jobs.OpenJob(name + "x"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        // ---------------------------------------------------------------- exports
        [Fact]
        public void ContoursOfADrawnImageExportToDxfAndGcode()
        {
            // The header file is copied into the working directory, where the DXF export reads it.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DxfHeader.cfg"), Environment.CurrentDirectory + "\\DxfHeader.cfg");
            var d = NewDirector();
            var f = d.MyPxCore.MyPxFiltering;
            PlainFilter(d);
            f.GrayImage = 1;
            f.ThresholdPtr = 1;
            f.ThreSholdValue = 128;
            f.ThreSholdMaxValue = 255;
            d.MyFindContours.AcqImage = true;
            // With AcqImage on, the contours come from the image passed in; the black rectangle
            // gives one closed outline of five points, the last repeating the first.
            Assert.Equal(E.VisionNoError, d.MyFindContours.GetContours(Drawn(200, 150, new Rectangle(40, 30, 100, 60)), out var cs, out var img));
            var c = Assert.Single(cs);
            Assert.Equal("40,30;40,89;139,89;139,30;40,30", string.Join(";", c.Points.Select(q => q.X + "," + q.Y)));

            // Coordinates in mm: pixels times ConversionFactorMM; the header file opens the section.
            d.MyPxCamera.ConversionFactorMM = 0.5;
            Assert.True(DxfExport.DxfFileExport(_Dir + "/a.dxf", cs));
            Assert.Equal("0\nSECTION\n2\nENTITIES\n0\nLWPOLYLINE\n100\nAcDbPolyline\n90\n5\n10\n20\n20\n15\n10\n20\n20\n44.5\n" +
                "10\n69.5\n20\n44.5\n10\n69.5\n20\n15\n10\n20\n20\n15\n0\nENDSEC\n0\nEOF\n", File.ReadAllText(_Dir + "/a.dxf").Replace("\r", ""));

            // G-code: tool up, rapid move to the first point, tool down, then feed moves; Y mirrored on the frame height.
            GcodeExport.GcodeToolUp = new[] { "M5" };
            GcodeExport.GcodeToolDown = new[] { "M3" };
            GcodeExport.InvertAxisY = true;
            try
            {
                Assert.True(GcodeExport.GcodeFileExport(_Dir + "/a.nc", cs));
                // Y is mirrored before scaling: the first point y 30 becomes (h - 30) / 2.
                double h = d.MyPxCamera.CurrentFrameHeight;
                Assert.Equal(new[] { "M5", "G0 X20 Y" + (h - 30) / 2, "M3", "G1 X20 Y" + (h - 89) / 2, "G1 X69.5 Y" + (h - 89) / 2, "G1 X69.5 Y" + (h - 30) / 2, "G1 X20 Y" + (h - 30) / 2 },
                    File.ReadAllLines(_Dir + "/a.nc"));
            }
            finally
            {
                GcodeExport.GcodeToolUp = GcodeExport.GcodeToolDown = null;
                GcodeExport.InvertAxisY = false;
            }
            // A path inside a missing folder makes the export return false rather than throw.
            Assert.False(DxfExport.DxfFileExport(_Dir + "/missing/a.dxf", cs));

            // Acquire mode off and on again: the contours come from the next image, not the kept one.
            d.MyFindContours.AcqImage = false;
            d.MyFindContours.AcqImage = true;
            // The new rectangle (20, 20, 50, 50) spans 20..69, so these corners prove that the
            // earlier image was not reused.
            Assert.Equal(E.VisionNoError, d.MyFindContours.GetContours(Drawn(200, 150, new Rectangle(20, 20, 50, 50)), out cs, out img));
            Assert.Equal("20,20;20,69;69,69;69,20;20,20", string.Join(";", Assert.Single(cs).Points.Select(q => q.X + "," + q.Y)));
        }

        // ---------------------------------------------------------------- image mask
        [Fact]
        public void MaskFromAFrameIsAppliedToLaterFrames()
        {
            var d = NewDirector();
            var mask = d.MyImageMask;
            var reference = Drawn(120, 80, new Rectangle(10, 10, 20, 20));
            // An empty file name is accepted. The acquired image is a separate Mat with the same
            // pixels as the reference.
            Assert.Equal(E.VisionNoError, mask.AcqMaskImageFromFrame(reference, "", out var acq));
            Assert.NotSame(reference, acq);
            Assert.Equal(reference.ToImage<Bgr, byte>().Data, acq.ToImage<Bgr, byte>().Data);
            mask.EnableImageMask = true;
            mask.SetImageMaskMode = ImageMask.ImageMaskMode.AbsDiff;

            // A later frame with one more square: only what differs from the reference stays.
            var frame = Drawn(120, 80, new Rectangle(10, 10, 20, 20), new Rectangle(70, 40, 20, 20));
            // ImageMask changes the frame in place, and the assertions below read the same Mat.
            d.MyPxCore.MyPxImageMask.ImageMask(frame);
            Assert.Equal(255, Pixel(frame, 80, 50).Blue);
            Assert.Equal(0, Pixel(frame, 20, 20).Blue);
            Assert.Equal(0, Pixel(frame, 5, 5).Red);
            // With AbsDiff, only the added 20x20 square differs from the reference, so exactly 20
            // * 20 = 400 pixels are non-zero; the shared square and the background become 0.
            Assert.Equal(400, CvInvoke.CountNonZero(frame.ToImage<Gray, byte>()));

            // Disabled: frames pass unchanged. A file name outside the model images folder is refused.
            mask.EnableImageMask = false;
            frame = Drawn(120, 80);
            d.MyPxCore.MyPxImageMask.ImageMask(frame);
            Assert.Equal(255, Pixel(frame, 80, 50).Green);
            // ModelImagesPath is a static setting and stays changed after this test; a name that
            // climbs out with "..\\" is refused.
            PxVisionUtility.PxGeneral.ModelImagesPath = Environment.CurrentDirectory + "\\ModelImages";
            Assert.Equal(E.ImageWrongFilenameOrFormat, mask.AcqMaskImageFromFrame(reference, "..\\out", out acq));
        }

        // ---------------------------------------------------------------- tools on a given image
        [Fact]
        public void BrightnessDetectorMeasuresTheRegion()
        {
            var d = NewDirector();
            PlainFilter(d);
            var sets = d.MyPxCore.MyPxBrightnessDetector.BrightnessDetectorSet;
            // Clearing first makes these two sets the only detectors that are evaluated.
            sets.Clear();
            sets.Add(new PxBrightnessDetectorSet { ThMin = 40, ThMax = 60 });
            sets.Add(new PxBrightnessDetectorSet());
            sets[0].SetNewRegion(0, new double[] { 50, 20, 100, 40 });
            sets[1].SetNewRegion(0, new double[] { 10, 100, 30, 30 });
            var img = Drawn(200, 150, new Rectangle(0, 0, 100, 150));
            Assert.Equal(E.VisionNoError, d.MyBrightnessDetector.GetBrightnessDetector(img, out var res, out var outImg));
            // Set 0 reads 50, inside its ThMin..ThMax of 40..60, so it passes; set 1 reads 0 and
            // fails with its default limits.
            Assert.Equal(50, res[0].GetBrightness);
            Assert.True(res[0].GetOk);
            Assert.Equal(0, res[1].GetBrightness);
            Assert.False(res[1].GetOk);
            // Each result keeps its own counters: one pass for set 0 and one failure for set 1.
            Assert.Equal(new[] { 1, 1 }, new[] { res[0].TotalAcqOk, res[1].TotalAcqErr });

            var draw = outImg.ToImage<Bgr, byte>();
            ImageDraw.DetectorDraw.DrawBrightnessDetector(draw, res[0], 0, true, false);
            // At row 40, column 120 the overlay pixel is pure green (G 255, R 0) after drawing a
            // passing result.
            Assert.Equal(255, draw.Data[40, 120, 1]);
            Assert.Equal(0, draw.Data[40, 120, 2]);
        }

        [Fact]
        public void CalliperMeasuresTheBarAndIsDrawn()
        {
            var d = NewDirector();
            PlainFilter(d);
            // A horizontal calliper along y 75 from x 20 to x 180, 20 px wide, crossing the black
            // bar that spans x 60..139.
            var cal = new PxCalliperSet { StartX = 20, StartY = 75, EndX = 180, EndY = 75, Width = 20 };
            d.MyPxCore.MyCalliper.CalliperSet = new List<PxCalliperSet> { cal };
            var img = Drawn(200, 150, new Rectangle(60, 0, 80, 150));
            Assert.Equal(E.VisionNoError, d.MyCalliper.GetCalliper(img, out var res, out var outImg));
            Assert.True(res[0].GetOk);
            // The measure is the distance between the two edges: 139 - 60 = 79.
            Assert.Equal(79, res[0].Measure, 0);
            Assert.Equal(60, res[0].BaseAcqPoint.X);
            Assert.Equal(139, res[0].OpeningAcqPoint.X);

            var draw = outImg.ToImage<Bgr, byte>();
            ImageDraw.MeasureDraw.DrawCalliper(draw, res[0], 0, true, false);
            Assert.Equal(255, draw.Data[(int)res[0].BaseAcqPoint.Y, 100, 1]);
            Assert.Equal(0, draw.Data[(int)res[0].BaseAcqPoint.Y, 100, 2]);

            // An all-white image has no edge, so the result fails and the failure is counted.
            img = Drawn(200, 150);
            Assert.Equal(E.VisionNoError, d.MyCalliper.GetCalliper(img, out res, out outImg));
            Assert.False(res[0].GetOk);
            Assert.Equal(1, res[0].TotalAcqErr);
        }

        [Fact]
        public void ProbeSinglePointFindsTheFirstDarkPixel()
        {
            var d = NewDirector();
            PlainFilter(d);
            var set = new PxProbeSinglePointSet { StartX = 20, StartY = 75, EndX = 180, EndY = 75 };
            // The second probe ends at x 50, before the bar starts at x 60, so it meets no dark
            // pixel.
            d.MyPxCore.MyProbeSinglePoint.ProbeSinglePointSet = new List<PxProbeSinglePointSet> { set, new PxProbeSinglePointSet { StartX = 20, StartY = 75, EndX = 50, EndY = 75 } };
            var img = Drawn(200, 150, new Rectangle(60, 0, 80, 150));
            Assert.Equal(E.VisionNoError, d.MyProbeSinglePoint.GetProbeSinglePoint(img, out var res, out var outImg));
            Assert.True(res[0].GetOk);
            Assert.Equal(new[] { 60.0, 75.0 }, new[] { res[0].ProbeAcqPointX, res[0].ProbeAcqPointY });
            // No dark pixel on the way: failed, the point reset and the failure counted.
            Assert.False(res[1].GetOk);
            Assert.Equal(double.MinValue, res[1].ProbeAcqPointX);
            Assert.Equal(1, res[1].TotalAcqErr);

            var draw = outImg.ToImage<Bgr, byte>();
            ImageDraw.MeasureDraw.DrawProbeSinglePoint(draw, res[0], 0, true, false);
            // Pixel (25, 75) lies on the probe line and is drawn pure green in B, G, R order.
            Assert.Equal(new byte[] { 0, 255, 0 }, new[] { draw.Data[75, 25, 0], draw.Data[75, 25, 1], draw.Data[75, 25, 2] });
        }

        [Fact]
        public void SquareMarkerIsFoundAndMissed()
        {
            var d = NewDirector();
            PlainFilter(d);
            var sq = d.MyPxCore.MyPxSquareDetection;
            sq.SquareWidth = 80;
            sq.SquareHeight = 60;
            var img = Drawn(240, 180, new Rectangle(60, 40, 80, 60));
            Assert.Equal(E.VisionNoError, d.MySquares.GetSquare(img, out var frame, out var outImg));
            Assert.True(frame.AcqOk);
            // The centre of the 80x60 square at (60, 40) is 60 + 79/2 = 99.5 and 40 + 59/2 = 69.5.
            Assert.Equal(99.5, frame.XpixelDistance, 0);
            Assert.Equal(69.5, frame.YpixelDistance, 0);
            Assert.InRange(frame.Width, 79, 80);
            Assert.InRange(frame.Height, 59, 60);
            Assert.Equal(0, frame.Angle, 1);

            sq.SquareWidth = 150;
            // An expected width of 150 does not match the drawn 80 px, so SquareNotFound is
            // returned; the counters now hold one pass and one failure.
            Assert.Equal(E.SquareNotFound, d.MySquares.GetSquare(Drawn(240, 180, new Rectangle(60, 40, 80, 60)), out frame, out outImg));
            Assert.False(frame.AcqOk);
            Assert.Equal(new[] { 1, 1 }, new[] { frame.TotalAcqOk, frame.TotalAcqErr });
        }

        [Fact]
        public void FindMatchLocatesTheModel()
        {
            var d = NewDirector();
            PlainFilter(d);
            var img = Drawn(240, 180, new Rectangle(150, 100, 30, 10), new Rectangle(150, 100, 10, 40));
            // The model is cut from (140, 90, 50, 60), so its centre is (165, 120). It is written
            // into the director's model images folder, where ModelImage is looked up by file name.
            CvInvoke.Imwrite(PxVisionUtility.PxGeneral.ModelImagesPath + "\\model.png", new Mat(img, new Rectangle(140, 90, 50, 60)));
            var fm = d.MyPxCore.MyPxFindMatchDetection;
            fm.ModelImage = "model.png";
            fm.ScoreOk = 900;
            Assert.Equal(E.VisionNoError, d.MyFindMatch.GetFindMatch(img, out var frame, out var outImg));
            Assert.True(frame.AcqOk);
            Assert.Equal(165, frame.XpixelDistance);
            Assert.Equal(120, frame.YpixelDistance);
            // MinValue for Angle means no angle is reported.
            Assert.Equal(double.MinValue, frame.Angle);
            Assert.True(d.MyFindMatch.Score >= 900);

            // A blank image gives NoOneResult.
            Assert.Equal(E.NoOneResult, d.MyFindMatch.GetFindMatch(Drawn(240, 180), out frame, out outImg));
        }

        [Fact]
        public void ObjectsAreaDetectorKeepsObjectsInTheAreaRange()
        {
            var d = NewDirector();
            var f = d.MyPxCore.MyPxFiltering;
            PlainFilter(d);
            f.GrayImage = 1;
            f.ThresholdPtr = 1;
            f.ThreSholdValue = 128;
            f.ThreSholdMaxValue = 255;
            // The 40x40 square has a contour area of 39 * 39 = 1521, inside 1000..5000; the 20x20
            // square gives 19 * 19 = 361, below the minimum, so only one object is kept.
            var set = new PxObjectsAreaDetectorSet { MinAreaDetected = 1000, MaxAreaDetected = 5000 };
            d.MyPxCore.MyPxObjectsAreaDetector.ObjectsAreaDetectorSet = new List<PxObjectsAreaDetectorSet> { set };
            var img = Drawn(240, 180, new Rectangle(30, 30, 40, 40), new Rectangle(150, 100, 20, 20));
            Assert.Equal(E.VisionNoError, d.MyObjectsAreaDetector.GetObjectAreaDetector(img, out var res, out var outImg, out var original));
            var o = Assert.Single(res[0].AreaObjectsDetected);
            Assert.Equal(new Rectangle(30, 30, 40, 40), o.BoundingRectangle);
            Assert.Equal(1521, o.Area, 0);
            Assert.True(res[0].GetOk);
            Assert.Equal(3, original.NumberOfChannels);
            // Inside a region the centres stay in frame coordinates; nothing of that size: GetOk false.
            set.Region = new Rectangle(20, 20, 100, 100);
            d.MyObjectsAreaDetector.GetObjectAreaDetector(img, out res, out outImg, out original);
            o = Assert.Single(res[0].AreaObjectsDetected);
            // The region starts at (20, 20), yet the centre stays in frame coordinates: 30 + 39/2
            // = 49.5.
            Assert.Equal(new[] { 49.5, 49.5 }, new[] { o.XpixelDistance, o.YpixelDistance });
            set.MinAreaDetected = 6000; set.MaxAreaDetected = 9000;
            d.MyObjectsAreaDetector.GetObjectAreaDetector(img, out res, out outImg, out original);
            Assert.False(res[0].GetOk);
        }

        [Fact]
        public void BarCodeReaderWithoutACodeGivesNullPointer()
        {
            var d = NewDirector();
            PlainFilter(d);
            // A blank image with no code gives NullPointer.
            Assert.Equal(E.NullPointer, d.MyBarCodeReader.GetBarCode(Drawn(300, 100), out var res, out var outImg));
        }

        // ---------------------------------------------------------------- server
        /// <summary>Payload fields: int = 4 bytes little-endian, byte = 1, string = UTF-8 + 0.</summary>
        static void Send(NetworkStream S, params object[] Fields)
        {
            // Each field is written in order. Any type other than int or byte is cast to string,
            // and that cast throws for anything else.
            var b = new List<byte>();
            foreach (var f in Fields)
            {
                if (f is int i) b.AddRange(BitConverter.GetBytes(i));
                else if (f is byte y) b.Add(y);
                else { b.AddRange(Encoding.UTF8.GetBytes((string)f)); b.Add(0); }
            }
            // The 4-byte length that leads the message counts only the payload, not itself.
            S.Write(BitConverter.GetBytes(b.Count), 0, 4);
            S.Write(b.ToArray(), 0, b.Count);
        }

        /// <summary>One whole message, header included (reply code at [4]).</summary>
        static byte[] Receive(NetworkStream S)
        {
            // The whole message is returned, header included, so the reply code sits at index 4.
            var h = ReadN(S, new byte[4], 0, 4);
            int n = BitConverter.ToInt32(h, 0);
            var m = new byte[n + 4];
            Array.Copy(h, m, 4);
            return ReadN(S, m, 4, n);
        }

        static byte[] ReadN(NetworkStream S, byte[] B, int Off, int N)
        {
            // Read can return fewer bytes than asked for, so the loop reads until all N arrive; a
            // return of 0 means the connection closed, and the assertion then fails instead of
            // looping forever.
            while (N > 0)
            {
                int r = S.Read(B, Off, N);
                Assert.True(r > 0);
                Off += r; N -= r;
            }
            return B;
        }

        [Fact]
        public void ServerFollowsEnableAndAnswersErrorsUnknownCommandsAndImagesOverLoopback()
        {
            // Port 0 lets the system pick a free port; the listener is stopped again so the server
            // can bind to that port.
            var free = new TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var d = NewDirector();
            d.MyPxEthServer.IpAddress = "127.0.0.1";
            d.MyPxEthServer.Port = port;
            // Saved so that d2 loads this address and port during its own InitPxVision.
            d.SavePxVisionCfg();

            var d2 = new PxDirector();
            var cmds = new List<string>();
            string from = null, gone = null;
            d2.MyPxEthServer.ConnectionTo += (o, e) => from = e;
            d2.MyPxEthServer.DisconnectTo += (o, e) => gone = e;
            // The list is guarded by a lock both here and where it is read.
            d2.MyPxEthServer.CommandReceived = c => { lock (cmds) cmds.Add(c); };
            Assert.Equal(E.VisionNoError, d2.InitPxVision("PxVision.cfg", false));
            try
            {
                // The cfg leaves the server off (Enable 0): a mode above 0 starts listening.
                Assert.Equal(0, d2.MyPxEthServer.Enable);
                d2.MyPxEthServer.Enable = 1;
                using (var c = new TcpClient())
                {
                    c.Connect("127.0.0.1", port);
                    c.ReceiveTimeout = 10000;
                    var s = c.GetStream();

                    // Squares get-results: no camera, so an empty frame the tool cannot filter: error reply 0.
                    Send(s, (byte)2, (byte)2, (byte)1);
                    // Length 1 followed by reply code 0.
                    Assert.Equal(new byte[] { 1, 0, 0, 0, 0 }, Receive(s));

                    // ServerCamera get with image: the reply, then the image message (empty frame).
                    Send(s, (byte)22, (byte)2, (byte)1);
                    // A 5-byte reply comes first, then an image message whose length field is 0.
                    Assert.Equal(5, Receive(s).Length);
                    Assert.Equal(0, BitConverter.ToInt32(Receive(s), 0));

                    // Brightness (16) set with no detectors: one error reply, then the next request is answered.
                    Send(s, (byte)16, (byte)1, (byte)0);
                    Assert.Equal(new byte[] { 1, 0, 0, 0, 0 }, Receive(s));
                    // After the error reply, a get request on the same connection returns code 16
                    // and, at index 5, the number of brightness sets.
                    Send(s, (byte)16, (byte)0);
                    var r = Receive(s);
                    Assert.Equal(16, r[4]);
                    Assert.Equal(d2.MyPxCore.MyPxBrightnessDetector.BrightnessDetectorSet.Count, r[5]);

                    // A command nobody answers gets reply code 0.
                    Send(s, (byte)99, (byte)0);
                    Assert.Equal(0, Receive(s)[4]);
                }
                // Polls for up to 100 x 20 ms for the DisconnectTo handler after the client has
                // been disposed.
                for (int k = 0; k < 100 && gone == null; k++) System.Threading.Thread.Sleep(20);
                Assert.StartsWith("127.0.0.1:", from);
                Assert.Equal(from, gone);
                lock (cmds) Assert.StartsWith("Command 2 Error", cmds[0]);
                // Exactly three commands are reported; the brightness get and the unknown command
                // 99 add no entry.
                lock (cmds) Assert.Equal(new[] { cmds[0], "Test Camera", "Brightness Detector Set Par Error" }, cmds);
                // Enable 0 stops listening: a new connection is refused.
                d2.MyPxEthServer.Enable = 0;
                // Once listening stops, a new connection attempt throws SocketException.
                Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port));
            }
            catch (Exception ex) { throw new Exception(string.Join("|", cmds), ex); }
            finally
            {
                // Runs even when the test fails, so the server is shut down.
                d2.MyPxEthServer.Disconnect();
            }
        }
    }
}
