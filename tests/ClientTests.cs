/*
 * Integration checks of the PxMeasure client calls against a PxDirector server started in-process
 * from a generated cfg on a free loopback port, with the shared GetClient connected to it. _Start
 * writes the default cfg, edits it and, when given a scene, serves that image through a
 * CameraDevice, so tools can run on a known frame. Round-trip helpers fill parameter objects by
 * reflection, set them, read them back and collect differing fields in _Differ, which Dispose
 * asserts empty only after disconnecting, stopping everything and deleting the temporary folder.
 * Raw helpers write DataSend directly to check which messages follow a reply. The class sits in
 * the Camera collection, so xUnit does not run it in parallel with other classes of that
 * collection; GetClient and the current directory are process-wide.
 */
extern alias PxMeasure;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using PxMeasure::PxBarCodeReader;
using PxMeasure::PxCameraSetting;
using PxMeasure::PxDetector;
using PxMeasure::PxEthClientGeneral;
using PxMeasure::PxEthClientLib.DataClient;
using PxMeasure::PxGenericDetector;
using PxMeasure::PxImageMask;
using PxMeasure::PxJobsManager;
using PxMeasure::PxMarkerDetection;
using PxMeasure::PxMeasure;
using PxMeasure::PxOcrReader;
using PxMeasure::PxProbe;
using Xunit;
using Cv = OpenCvSharp;
using static PxMeasure::PxEthClientLib.PxEthClient;

namespace PxVision.Tests
{
    /// <summary>
    /// The client library PxMeasure against PxDirector's server, started as SyleLix starts
    /// it (new PxDirector(), InitPxVision(cfg, ...)) from a cfg whose PxEthServer node listens on
    /// loopback.
    /// </summary>
    [Collection("Camera")]
    public class ClientTests : IDisposable
    {
        /// <summary>
        /// The ReadPar methods return their data through an out parameter, which Func and Action
        /// cannot express, so this delegate gives _RoundTrip a typed reader.
        /// </summary>
        delegate PxEthClientResult Reader<T>(out T Par);

        /// <summary>
        /// Captured when the instance is built, before _Start changes the process-wide current
        /// directory, so Dispose can restore it.
        /// </summary>
        readonly string _OldDir = Environment.CurrentDirectory;
        /// <summary>
        /// A fresh folder per instance; the "N" format gives 32 hex digits without hyphens. It
        /// holds the cfg, OCR data, scene and model images, and Dispose deletes it.
        /// </summary>
        readonly string _Dir = Path.Combine(Path.GetTempPath(), "pxclient_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Set only by _Start; tests that never call it leave both null, which is why Dispose uses
        /// null-conditional calls.
        /// </summary>
        PxVisionDirector.PxDirector _Director;
        /// <summary>
        /// Created only when _Start receives a scene.
        /// </summary>
        PxCameraDevice.CameraDevice _Device;
        /// <summary>
        /// Field mismatches are gathered here rather than asserted at once, so one run reports
        /// every differing field of every round trip; Dispose asserts it empty.
        /// </summary>
        readonly System.Collections.Generic.List<string> _Differ = new System.Collections.Generic.List<string>();

        /// <summary>
        /// Teardown runs in a fixed order (client, camera, server, device, directory) and the
        /// _Differ assertion comes last, so a mismatch still leaves everything stopped and deleted.
        /// </summary>
        public void Dispose()
        {
            // Called even when the test never connected or has already disconnected, as the
            // no-server tests do.
            GetClient.Disconnect();
            // DisconnectAll is used only when the director's camera holds a CaptureVideo object;
            // without a scene none is expected.
            if (_Director?.MyPxCamera.CaptureVideo != null) _Director.DisconnectAll();
            _Director?.MyPxEthServer.Disconnect();
            _Device?.Stop();
            Environment.CurrentDirectory = _OldDir;
            // Deletion errors, such as a file still held open, are swallowed so they cannot hide
            // the real outcome.
            try { Directory.Delete(_Dir, true); } catch { }
            // Each entry is one parameter type with its differing fields, joined one per line in
            // the message.
            Assert.True(_Differ.Count == 0, string.Join("\n", _Differ));
        }

        /// <summary>
        /// Binding to port 0 makes the OS pick a free port; it is read from LocalEndpoint and the
        /// listener stopped, leaving the number for the server cfg.
        /// </summary>
        static int _FreePort()
        {
            var L = new TcpListener(IPAddress.Loopback, 0);
            L.Start();
            int Port = ((IPEndPoint)L.LocalEndpoint).Port;
            L.Stop();
            return Port;
        }

        /// <summary>
        /// Writes the director's default cfg with the server enabled on a free loopback port,
        /// starts the director from it and connects the client. With a Scene (320 x 240) the
        /// camera is the PxPlusCamera driver on the camera stand-in serving it, and the filter
        /// chain passes the frame through.
        /// </summary>
        void _Start(Cv.Mat Scene = null)
        {
            // The OCR reader wants its data in CurrentDirectory\OcrTessData.
            Directory.CreateDirectory(_Dir + "/OcrTessData");
            // Copies every file of OcrTessData next to the test binaries; File.Copy without
            // overwrite relies on the folder being new.
            foreach (var F in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OcrTessData")))
                File.Copy(F, Path.Combine(_Dir, "OcrTessData", Path.GetFileName(F)));
            // Must come before InitPxVision, which receives the relative name "PxVision.cfg";
            // later code also writes ModelImages files relative to _Dir.
            Environment.CurrentDirectory = _Dir;
            // The server's port, used both in the cfg and in the Connect below.
            int Port = _FreePort();
            // A new director per instance, so no settings carry over between tests.
            _Director = new PxVisionDirector.PxDirector();
            string Cfg = Path.Combine(_Dir, "PxVision.cfg");
            // The director writes its own default cfg, which is then edited as XML, leaving every
            // other node as the director made it.
            _Director.SavePxVisionCfg(Cfg);
            // The XML is loaded, edited in memory and saved back to the same path before init.
            var Doc = new XmlDocument();
            Doc.Load(Cfg);
            var Root = Doc.SelectSingleNode("PxVisionConfig");
            // The PxEthServer element under PxVisionConfig carries the server switch, address and
            // port.
            var Server = (XmlElement)Root.SelectSingleNode("PxEthServer");
            Server.SetAttribute("Enable", "1");
            Server.SetAttribute("IpAddress", "127.0.0.1");
            // The port picked by _FreePort.
            Server.SetAttribute("Port", Port.ToString());
            // Only with a scene are the camera node and the Filtering values replaced; without one
            // the director runs with its default camera node and no device is started.
            if (Scene != null)
            {
                // The device is given a file path, so the Mat is first saved as PNG in the
                // temporary folder.
                Scene.SaveImage(Path.Combine(_Dir, "scene.png"));
                // Port 0 is passed in and the port actually in use is read back from MyTcpPort
                // after Start.
                _Device = new PxCameraDevice.CameraDevice("127.0.0.1", 0, Path.Combine(_Dir, "scene.png"));
                _Device.Start();
                // ReplaceChild swaps the default CameraSetting node for one built by
                // CameraTests.CameraSetting from the device port and the PxPlusCamera.dll path
                // beside the test binaries.
                Root.ReplaceChild(CameraTests.CameraSetting(Doc, _Device.MyTcpPort, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PxPlusCamera.dll")), Root.SelectSingleNode("CameraSetting"));
                ((XmlElement)Root.SelectSingleNode("Filtering/GrayImage")).SetAttribute("Value", "2");
                ((XmlElement)Root.SelectSingleNode("Filtering/ThresHold")).SetAttribute("Type", "-1");
                ((XmlElement)Root.SelectSingleNode("Filtering/Canny")).SetAttribute("CannyThreShold1", "0");
                ((XmlElement)Root.SelectSingleNode("Filtering/Canny")).SetAttribute("CannyThreShold2", "0");
            }
            // Saved over the same file, so InitPxVision reads the edited version.
            Doc.Save(Cfg);
            // The second argument is true exactly when a scene and device were set up.
            Assert.Equal(NorreVo.PxCore.PxVisionError.VisionNoError, _Director.InitPxVision("PxVision.cfg", Scene != null));
            // The shared client connects to the port just written into the cfg; every later client
            // call goes over this connection.
            Assert.True(GetClient.Connect("127.0.0.1", Port));
        }

        /// <summary>
        /// White 320 x 240 with a black band at x 100..199, all rows.
        /// </summary>
        static Cv.Mat _Band()
        {
            // Rows 240 by columns 320, three 8-bit channels, all 255.
            var M = new Cv.Mat(240, 320, Cv.MatType.CV_8UC3, new Cv.Scalar(255, 255, 255));
            // Thickness -1 fills the rectangle; Rect(100, 0, 100, 240) covers columns 100 to 199
            // over the full height.
            Cv.Cv2.Rectangle(M, new Cv.Rect(100, 0, 100, 240), new Cv.Scalar(0, 0, 0), -1);
            return M;
        }

        /// <summary>
        /// An object of T whose int, byte and double fields (and int/byte array elements) hold
        /// values counted from Seed (bytes 1..19, below the tools' limits; doubles in halves,
        /// which every wire scale keeps), so a field read in another's place shows.
        /// </summary>
        static T _Filled<T>(int Seed, Action<T> Valid = null) where T : new()
        {
            // Array fields keep the length they have in a new T, so each filled type must create
            // its arrays in its constructor or initializers.
            T Par = new T();
            // One counter runs through all fields in GetFields order, so no two numeric fields get
            // the same value; seeds such as 0 and 20 keep two objects of one call apart.
            int N = Seed;
            foreach (var F in typeof(T).GetFields())
            {
                // With seed 0 the first int gets 1; a byte taking N = 20 gets 20 % 19 + 1 = 2, so
                // bytes stay in 1..19; a double taking N = 3 gets 1.5. Strings and other types
                // keep their constructed values.
                if (F.FieldType == typeof(int)) F.SetValue(Par, ++N);
                else if (F.FieldType == typeof(byte)) F.SetValue(Par, (byte)(++N % 19 + 1));
                else if (F.FieldType == typeof(double)) F.SetValue(Par, ++N / 2.0);
                else if (F.FieldType == typeof(int[])) F.SetValue(Par, ((int[])F.GetValue(Par)).Select(x => ++N).ToArray());
                else if (F.FieldType == typeof(byte[])) F.SetValue(Par, ((byte[])F.GetValue(Par)).Select(x => (byte)(++N % 19 + 1)).ToArray());
            }
            // Runs after filling so it can overwrite fields whose counted values the tool would
            // refuse or change.
            Valid?.Invoke(Par);
            return Par;
        }

        /// <summary>
        /// Compares every public field of Expected with the same field of Actual and records
        /// differences in _Differ rather than failing.
        /// </summary>
        void _SameFields(object Expected, object Actual)
        {
            // Boxed numbers and strings compare by value with Equals, but arrays compare by
            // reference, so a field that fails Equals still passes when both arrays hold the same
            // elements in order.
            string Differ = string.Join(", ", Expected.GetType().GetFields()
                .Where(F => !Equals(F.GetValue(Expected), F.GetValue(Actual)) && !(F.GetValue(Expected) is Array A && A.Cast<object>().SequenceEqual(((Array)F.GetValue(Actual)).Cast<object>())))
                .Select(F => F.Name + " " + F.GetValue(Expected) + " != " + F.GetValue(Actual)));
            // Nothing is recorded when all fields agree.
            if (Differ != "") _Differ.Add(Expected.GetType().Name + ": " + Differ);
        }

        /// <summary>
        /// The type name is prefixed to both sides of each assertion so a failure message names the
        /// tool; both Set and Read must return CommandOk before fields are compared.
        /// </summary>
        void _RoundTrip<T>(Func<T, PxEthClientResult> Set, Reader<T> Read, T Par)
        {
            Assert.Equal(typeof(T).Name + " " + PxEthClientResult.CommandOk, typeof(T).Name + " " + Set(Par));
            Assert.Equal(typeof(T).Name + " " + PxEthClientResult.CommandOk, typeof(T).Name + " " + Read(out T Back));
            _SameFields(Par, Back);
        }

        /// <summary>
        /// Overload for tools configured with a list: params allows several objects per call, and
        /// the list must come back with the same length and each element matching its counterpart.
        /// </summary>
        void _RoundTrip<T>(Func<T[], PxEthClientResult> Set, Reader<T[]> Read, params T[] Par)
        {
            Assert.Equal(typeof(T).Name + " " + PxEthClientResult.CommandOk, typeof(T).Name + " " + Set(Par));
            Assert.Equal(typeof(T).Name + " " + PxEthClientResult.CommandOk, typeof(T).Name + " " + Read(out T[] Back));
            Assert.Equal(Par.Length, Back.Length);
            for (int i = 0; i < Par.Length; i++) _SameFields(Par[i], Back[i]);
        }

        /// <summary>
        /// Each round trip sends counted values and checks that the server stores and returns them
        /// unchanged.
        /// </summary>
        [Fact]
        public void SettingsToolsReadBackWhatWasSet()
        {
            _Start();
            // After filling, FilterPosition is set to the 12 values 11 down to 0 and several small
            // fields are fixed; an 11-byte FilterPosition is refused (see the last test).
            _RoundTrip(Filtering.SetPar, Filtering.ReadPar, _Filled<FilterPar>(0, P =>
            {
                P.FilterPosition = Enumerable.Range(0, 12).Select(i => (byte)(11 - i)).ToArray();
                P.GrayImage = 2; P.MorphologyType = 3; P.ErosionType = 2; P.ErosionAnchor = 1; P.DilateType = 1; P.DilateAnchor = 0;
            }));

            // The camera parameters are read first and only three values changed, so the rest go
            // back as the server already had them.
            Assert.Equal(PxEthClientResult.CommandOk, CameraSetting.ReadPar(out CameraSettingPar Camera));
            Camera.ConversionFactorMM = 0.025;
            Camera.CameraRotationAngle = 1.25;
            Camera.ImagesAdd = 2;
            _RoundTrip(CameraSetting.SetPar, CameraSetting.ReadPar, Camera);

            // Every ImageMaskPar field is counted; no override is needed.
            _RoundTrip(ImageMask.SetPar, ImageMask.ReadPar, _Filled<ImageMaskPar>(0));

            // Saving a job under a name must make it appear in the job list and be loadable by
            // name.
            Assert.Equal(PxEthClientResult.CommandOk, JobsManager.SaveJobName("ClientJob"));
            Assert.Equal(PxEthClientResult.CommandOk, JobsManager.ReadJobs(out string[] Jobs));
            Assert.Contains("ClientJob", Jobs);
            Assert.Equal(PxEthClientResult.CommandOk, JobsManager.SetJobName("ClientJob"));
            // OCR engine 0 (the client's default) needs the legacy classifier, which Debian's eng
            // data lacks: the job saved with it does not load, and the server answers on.
            Assert.Equal(PxEthClientResult.CommandOk, OcrReader.SetPar(new OcrReaderPar()));
            // The job is saved with a default OcrReaderPar in place.
            Assert.Equal(PxEthClientResult.CommandOk, JobsManager.SaveJobName("Engine0"));
            Assert.Equal(PxEthClientResult.CommandError, JobsManager.SetJobName("Engine0"));
            // After the failed load, loading the earlier job still succeeds, so the server keeps
            // answering.
            Assert.Equal(PxEthClientResult.CommandOk, JobsManager.SetJobName("ClientJob"));
        }

        [Fact]
        public void DetectorsReadBackWhatWasSet()
        {
            // Server started without a scene; parameters only are checked, no frame is processed.
            _Start();
            // Two objects with seeds 0 and 20 check that the list keeps each element and its
            // order.
            _RoundTrip(BrightnessDetector.SetPar, BrightnessDetector.ReadPar,
                _Filled<BrightnessDetectorPar>(0, P => { P.TypeRegion = 1; P.RGBchannel = 2; }), _Filled<BrightnessDetectorPar>(20, P => { P.TypeRegion = 0; P.RGBchannel = 1; }));
            _RoundTrip(ContrastDetector.SetPar, ContrastDetector.ReadPar, _Filled<ContrastDetectorPar>(0, P => { P.TypeRegion = 1; P.RGBchannel = 3; }));
            _RoundTrip(GrayDetector.SetPar, GrayDetector.ReadPar, _Filled<GrayDetectorPar>(0, P => { P.TypeRegion = 1; P.RGBchannel = 1; }));
            // Only MinAreaDetected is overridden to 50.
            _RoundTrip(ObjectsAreaDetector.SetPar, ObjectsAreaDetector.ReadPar, _Filled<ObjectsAreaDetectorPar>(0, P => P.MinAreaDetected = 50));
            _RoundTrip(ObjectsColorDetector.SetPar, ObjectsColorDetector.ReadPar, _Filled<ObjectsColorDetectorPar>(0, P => { P.MinAreaDetected = 50; P.DetectionMode = 1; }));
            _RoundTrip(GenericLinesDetector.SetPar, GenericLinesDetector.ReadPar, _Filled<GenericLinesPar>(0));
            _RoundTrip(GenericCirclesDetector.SetPar, GenericCirclesDetector.ReadPar, _Filled<GenericCirclesPar>(0, P => P.CirclesDp = 2.5));
        }

        [Fact]
        public void MarkersAndReadersReadBackWhatWasSet()
        {
            _Start();
            // Accuracy is given a value below the counted doubles.
            _RoundTrip(SquareMarker.SetPar, SquareMarker.ReadPar, _Filled<SquarePar>(0, P => P.Accuracy = 0.05));
            _RoundTrip(HoleMarker.SetPar, HoleMarker.ReadPar, _Filled<HolePar>(0));
            // Type1Marker and CircleMarker share MarkerPar; seeds 0 and 10 give them different
            // values.
            _RoundTrip(Type1Marker.SetPar, Type1Marker.ReadPar, _Filled<MarkerPar>(0, P => { P.Accuracy = 0.02; P.PercentageDiameter = 90; }));
            _RoundTrip(CircleMarker.SetPar, CircleMarker.ReadPar, _Filled<MarkerPar>(10, P => { P.Accuracy = 0.08; P.PercentageDiameter = 80; }));
            // ModelImage is set to "" and TypeSearch to 2.
            _RoundTrip(FindMatchMarker.SetPar, FindMatchMarker.ReadPar, _Filled<FindMatchPar>(0, P => { P.TypeSearch = 2; P.ModelImage = ""; }));
            _RoundTrip(BarCodeReader.SetPar, BarCodeReader.ReadPar, _Filled<BarCodeReaderPar>(0, P => P.AutoRotate = 0));
            // Language is set to "eng", the language whose data _Start copies into OcrTessData.
            _RoundTrip(OcrReader.SetPar, OcrReader.ReadPar, _Filled<OcrReaderPar>(0, P => P.Language = "eng"));
        }

        [Fact]
        public void MeasuresReadBackWhatWasSet()
        {
            // Tool lines start at 100 (the tools keep 10 pixels off the border).
            _Start();
            // With seeds 100 and 200 the first int field gets 101 or 201, keeping coordinates off
            // the border.
            _RoundTrip(Calliper.SetPar, Calliper.ReadPar,
                _Filled<CalliperPar>(100, P => { P.Inside = 1; P.Dark = 0; }), _Filled<CalliperPar>(200, P => { P.Inside = 0; P.Dark = 1; }));
            _RoundTrip(CrossSection.SetPar, CrossSection.ReadPar, _Filled<CrossSectionPar>(100, P => { P.Inside = 1; P.Dark = 1; }));
            _RoundTrip(GapCrossSection.SetPar, GapCrossSection.ReadPar, _Filled<GapCrossSectionPar>(100, P => { P.Inside = 0; P.Dark = 1; }));
            _RoundTrip(FitLine.SetPar, FitLine.ReadPar, _Filled<FitLinePar>(100, P => { P.Dark = 1; P.TypeMethod = 2; }));
            _RoundTrip(FitCircle.SetPar, FitCircle.ReadPar, _Filled<FitCirclePar>(100, P => { P.Width = 0; P.AcqDirection = 1; P.Dark = 0; P.TypeMethod = 1; }));
            _RoundTrip(CrossLines.SetPar, CrossLines.ReadPar,
                _Filled<CrossLinesPar>(100, P => { P.CrossLinesAngle = 90; P.EnableLine1 = 1; P.EnableLine2 = 0; P.ModeSearch = 1; P.ProbeStep = 7; P.Dark = 1; }));
            _RoundTrip(ProbeSinglePoint.SetPar, ProbeSinglePoint.ReadPar, _Filled<ProbeSinglePointPar>(100, P => P.Dark = 0));
        }

        /// <summary>
        /// Each tool here is set with a single line or region on the band scene and its results
        /// read with Get.
        /// </summary>
        [Fact]
        public void ProbeMeasuresAndDetectorsGetTheirResultsFromTheCameraFrame()
        {
            // Every line crosses the black band (x 100..199) at y 120 (the gap tool probes across its
            // line, leftwards from x 240); the scale is the camera's 0.05.
            _Start(_Band());
            // A horizontal line at y 120 from x 20 to 300 crosses the band's edges at x 100 and
            // 199.
            Assert.Equal(PxEthClientResult.CommandOk, ProbeSinglePoint.SetPar(new[] { new ProbeSinglePointPar { StartX = 20, StartY = 120, EndX = 300, EndY = 120, GrayValue = 100 } }));
            Assert.Equal(PxEthClientResult.CommandOk, ProbeSinglePoint.Get(out ProbeSinglePointDataGet[] Probe, out double Scale));
            // Every Get with a scale returns the camera's conversion factor, 0.05 here.
            Assert.Equal(0.05, Scale);
            // Relative to the camera centre (160, 120) the point at (100, 120) gives 100 − 160 =
            // −60 and 120 − 120 = 0.
            Assert.Equal("True 100 120 -60 0", string.Join(" ", Probe[0].AcqOk, Probe[0].CenterXrefCameraOrigin, Probe[0].CenterYrefCameraOrigin, Probe[0].CenterXrefCameraCenter, Probe[0].CenterYrefCameraCenter));

            Assert.Equal(PxEthClientResult.CommandOk, Calliper.SetPar(new[] { new CalliperPar { StartX = 20, StartY = 120, EndX = 300, EndY = 120, Width = 40, Inside = 1, GrayValue = 100 } }));
            Assert.Equal(PxEthClientResult.CommandOk, Calliper.Get(out CalliperDataGet[] Cal, out Scale));
            // The two edges are at x 100 and 199, so the measure is 199 − 100 = 99.
            Assert.Equal("True 99 100 199", string.Join(" ", Cal[0].AcqOk, Cal[0].Measure, Cal[0].BaseXintersectionPoint, Cal[0].OpeningXintersectionPoint));
            Assert.Equal(PxEthClientResult.CommandOk, CrossSection.SetPar(new[] { new CrossSectionPar { StartX = 20, StartY = 120, EndX = 300, EndY = 120, Inside = 1, GrayValue = 100 } }));
            Assert.Equal(PxEthClientResult.CommandOk, CrossSection.Get(out CrossSectionDataGet[] Cross, out Scale));
            Assert.Equal("True 99 100 199", string.Join(" ", Cross[0].AcqOk, Cross[0].Measure, Cross[0].BaseXintersectionPoint, Cross[0].OpeningXintersectionPoint));
            // A vertical line at x 240 with width 200 is probed leftwards across the band, per the
            // comment above.
            Assert.Equal(PxEthClientResult.CommandOk, GapCrossSection.SetPar(new[] { new GapCrossSectionPar { StartX = 240, StartY = 20, EndX = 240, EndY = 220, Width = 200, Inside = 1, GrayValue = 100 } }));
            Assert.Equal(PxEthClientResult.CommandOk, GapCrossSection.Get(out GapCrossSectionDataGet[] Gap, out Scale));
            // Minimum and maximum width of the band are both 99.
            Assert.Equal("True 99 99", string.Join(" ", Gap[0].AcqOk, Gap[0].MeasureMin, Gap[0].MeasureMax));
            Assert.Equal(PxEthClientResult.CommandOk, FitLine.SetPar(new[] { new FitLinePar { StartX = 20, StartY = 120, EndX = 300, EndY = 120, Width = 100, GrayValue = 100 } }));
            Assert.Equal(PxEthClientResult.CommandOk, FitLine.Get(out FitLineDataGet[] Line, out Scale));
            // The fitted line runs down the band's left edge at x 100 from y 120 to 219: angle 90,
            // length 219 − 120 = 99.
            Assert.Equal("True 100 120 100 219 90 99", string.Join(" ", Line[0].AcqOk, Line[0].FitLineStartX, Line[0].FitLineStartY, Line[0].FitLineEndX, Line[0].FitLineEndY, Line[0].FitLineAngle, Line[0].FitLineLenght));

            // A region on the band is dark (brightness 0 %), one on the white is not; half dark, half white has full contrast and 50 % gray 0..50.
            Assert.Equal(PxEthClientResult.CommandOk, BrightnessDetector.SetPar(new[] { new BrightnessDetectorPar { ParRegion = new[] { 110, 20, 80, 200 }, ThMin = 0, ThMax = 10 }, new BrightnessDetectorPar { ParRegion = new[] { 10, 20, 80, 200 }, ThMin = 0, ThMax = 10 } }));
            // Only the first value of ParRegion differs between the two regions, 110 inside the
            // band against 10 in the white, so the two results come from the pixels alone.
            Assert.Equal(PxEthClientResult.CommandOk, BrightnessDetector.Get(out BrightnessDetectorDataGet[] Bright));
            // Results come back in the order the regions were set.
            Assert.Equal(new[] { true, false }, Bright.Select(D => D.AcqOk));
            // Same thresholds for both; only the first region, starting at x 50, gives AcqOk.
            Assert.Equal(PxEthClientResult.CommandOk, ContrastDetector.SetPar(new[] { new ContrastDetectorPar { ParRegion = new[] { 50, 20, 100, 200 }, ThMin = 90, ThMax = 100 }, new ContrastDetectorPar { ParRegion = new[] { 110, 20, 80, 200 }, ThMin = 90, ThMax = 100 } }));
            Assert.Equal(PxEthClientResult.CommandOk, ContrastDetector.Get(out ContrastDetectorDataGet[] Contrast));
            Assert.Equal(new[] { true, false }, Contrast.Select(D => D.AcqOk));
            // Thresholds 45..55 bracket the expected 50 %.
            Assert.Equal(PxEthClientResult.CommandOk, GrayDetector.SetPar(new[] { new GrayDetectorPar { ParRegion = new[] { 50, 20, 100, 200 }, GrayMinValue = 0, GrayMaxValue = 50, ThMin = 45, ThMax = 55 } }));
            Assert.Equal(PxEthClientResult.CommandOk, GrayDetector.Get(out GrayDetectorDataGet[] Gray));
            // Single also checks that exactly one result comes back.
            Assert.True(Gray.Single().AcqOk);
        }

        /// <summary>
        /// Black 320 x 240 with a white 60 x 60 square at x 40..99, y 40..99 and a white disc of
        /// radius 30 at (220, 70).
        /// </summary>
        static Cv.Mat _Shapes()
        {
            // Black background so the white shapes are the objects found.
            var M = new Cv.Mat(240, 320, Cv.MatType.CV_8UC3, new Cv.Scalar(0, 0, 0));
            // Filled square at x 40..99, y 40..99.
            Cv.Cv2.Rectangle(M, new Cv.Rect(40, 40, 60, 60), new Cv.Scalar(255, 255, 255), -1);
            // Filled disc of radius 30 centred at (220, 70).
            Cv.Cv2.Circle(M, new Cv.Point(220, 70), 30, new Cv.Scalar(255, 255, 255), -1);
            return M;
        }

        /// <summary>
        /// Joins the fields compared in order, so a whole detected object matches one expected
        /// string.
        /// </summary>
        static string _Object(ObjectsDetected O)
        {
            // Bounding box, centre from origin and from camera centre, centre of gravity in both
            // frames, then area.
            return string.Join(" ", O.BoundingX, O.BoundingY, O.BoundingWidth, O.BoundingHeight, O.CenterXrefCameraOrigin, O.CenterYrefCameraOrigin,
                O.CenterXrefCameraCenter, O.CenterYrefCameraCenter, O.CenterXGravityrefCameraOrigin, O.CenterYGravityrefCameraOrigin,
                O.CenterXGravityrefCameraCenter, O.CenterYGravityrefCameraCenter, O.AreaDetected);
        }

        [Fact]
        public void ObjectsHoleMatchCircleAndGenericDetectorsGetTheirResultsFromTheCameraFrame()
        {
            // The model for the match: the square with a 10 px black margin, in the ModelImages folder.
            var Scene = _Shapes();
            // Created before the image is saved, since the relative name is looked up in this
            // folder.
            Directory.CreateDirectory(Path.Combine(_Dir, "ModelImages"));
            // Rect(30, 30, 80, 80) covers x and y 30..109: the square 40..99 plus 10 px on each
            // side.
            new Cv.Mat(Scene, new Cv.Rect(30, 30, 80, 80)).SaveImage(Path.Combine(_Dir, "ModelImages", "model.png"));
            // The folder and model exist before the director starts.
            _Start(Scene);
            // The camera centre is (160, 120); the disc comes first in both detectors' lists.
            string[] Expected = { "190 40 61 61 220 69 60 -50 220 70 60 -50 2736", "40 40 60 60 69 69 -90 -50 69 69 -90 -50 3481" };
            // All three channels 200..255 keep only white pixels; the area range 500..5000 admits
            // both shapes (2736 and 3481).
            Assert.Equal(PxEthClientResult.CommandOk, ObjectsColorDetector.SetPar(new[] { new ObjectsColorDetectorPar { RegionWidth = 320, RegionHeight = 240, MinAreaDetected = 500, MaxAreaDetected = 5000,
                DetectionMode = 1, RminValue = 200, RmaxValue = 255, GminValue = 200, GmaxValue = 255, BminValue = 200, BmaxValue = 255 } }));
            Assert.Equal(PxEthClientResult.CommandOk, ObjectsColorDetector.Get(out ObjectsColorDetectorDataGet[] Colour, out double Scale));
            Assert.Equal(0.05, Scale);
            // Single also checks that one result entry comes back, holding both objects.
            Assert.Equal(Expected, Colour.Single().ObjectsDetected.Select(_Object));

            // The rest works on the gray frame thresholded at 128, set through the filter chain.
            Assert.Equal(PxEthClientResult.CommandOk, Filtering.ReadPar(out FilterPar Filter));
            Filter.GrayImage = 1;
            Filter.ThresHoldType = 0;
            Filter.ThreSholdValue = 128;
            Filter.ThreSholdMaxValue = 255;
            // The new filter setting applies to the tools run after it; the colour detector ran
            // before.
            Assert.Equal(PxEthClientResult.CommandOk, Filtering.SetPar(Filter));
            // The same area limits as the colour detector, expecting the same two objects.
            Assert.Equal(PxEthClientResult.CommandOk, ObjectsAreaDetector.SetPar(new[] { new ObjectsAreaDetectorPar { RegionWidth = 320, RegionHeight = 240, MinAreaDetected = 500, MaxAreaDetected = 5000 } }));
            Assert.Equal(PxEthClientResult.CommandOk, ObjectsAreaDetector.Get(out ObjectsAreaDetectorDataGet[] Area, out Scale));
            Assert.Equal(Expected, Area.Single().ObjectsDetected.Select(_Object));

            // Region from x 160 with width 160 holds the disc but not the square.
            Assert.Equal(PxEthClientResult.CommandOk, HoleMarker.SetPar(new HolePar { CameraRegionX = 160, CameraRegionWidth = 160, CameraRegionHeight = 160, HoleDiameter = 60 }));
            Assert.Equal(PxEthClientResult.CommandOk, HoleMarker.Get(out MarkerDataGet Hole));
            // The hole matches the disc: centre (220, 70), 61 px across.
            Assert.Equal("True 220 70 61 61", string.Join(" ", Hole.AcqOk, Hole.CenterXrefCameraOrigin, Hole.CenterYrefCameraOrigin, Hole.Width, Hole.Height));
            // The model's centre lies 30 + 40 = 70 in both axes, where the match is found.
            Assert.Equal(PxEthClientResult.CommandOk, FindMatchMarker.SetPar(new FindMatchPar { ModelImage = "model.png", StepAngle = 1, ScoreOk = 900 }));
            Assert.Equal(PxEthClientResult.CommandOk, FindMatchMarker.Get(out MarkerDataGet Match));
            // Relative to (160, 120): 70 − 160 = −90 and 70 − 120 = −50; the width equals the
            // model's 80 px.
            Assert.Equal("True 70 70 -90 -50 80", string.Join(" ", Match.AcqOk, Match.CenterXrefCameraOrigin, Match.CenterYrefCameraOrigin, Match.CenterXrefCameraCenter, Match.CenterYrefCameraCenter, Match.Width));
            // GetArray returns all matches; only one is expected.
            Assert.Equal(PxEthClientResult.CommandOk, FindMatchMarker.GetArray(out MarkerDataGet[] Matches));
            Assert.Equal("70 70", string.Join(" ", Matches.Single().CenterXrefCameraOrigin, Matches.Single().CenterYrefCameraOrigin));

            // The circle search starts 5 px off the disc centre, with radii 10..50 bracketing the
            // disc's 30.
            Assert.Equal(PxEthClientResult.CommandOk, FitCircle.SetPar(new[] { new FitCirclePar { CenterX = 215, CenterY = 75, ExternalRadius = 50, InternalRadius = 10, StartAngle = 0, EndAngle = 360, StepAngle = 10, GrayValue = 100, Dark = 0 } }));
            Assert.Equal(PxEthClientResult.CommandOk, FitCircle.Get(out FitCircleDataGet[] Fit, out Scale));
            Assert.Equal("True 219 70", string.Join(" ", Fit[0].AcqOk, Fit[0].FitCircleCenterX, Fit[0].FitCircleCenterY));
            // The fitted radius is allowed one pixel either side of 30.
            Assert.InRange(Fit[0].FitCircleRadius, 29, 31);
            // Distance and threshold set for one circle on this frame; ranges allow for detection
            // rounding.
            Assert.Equal(PxEthClientResult.CommandOk, GenericCirclesDetector.SetPar(new GenericCirclesPar { CameraRegionWidth = 320, CameraRegionHeight = 240, CirclesMinDistance = 50, CirclesParam2 = 20 }));
            Assert.Equal(PxEthClientResult.CommandOk, GenericCirclesDetector.Get(out GenericCirclesDataGet[] Circles));
            Assert.InRange(Circles.Single().CenterX, 217, 223);
            Assert.InRange(Circles.Single().CenterY, 64, 73);
            Assert.InRange(Circles.Single().Diameter, 52, 64);
            // Lines of at least 40 px: the square's top and bottom edges.
            Assert.Equal(PxEthClientResult.CommandOk, GenericLinesDetector.SetPar(new GenericLinesPar { CameraRegionWidth = 320, CameraRegionHeight = 240 }));
            // Only the square's top and bottom edges are expected; the disc gives no straight
            // lines.
            Assert.Equal(PxEthClientResult.CommandOk, GenericLinesDetector.Get(out GenericLinesDataGet[] Lines));
            Assert.Equal(2, Lines.Length);
            // Both lines are near horizontal, between 175 and 180 degrees.
            Assert.All(Lines, L => Assert.InRange(L.Angle, 175, 180));
            // Midpoint y values are sorted, so the order the detector lists lines in does not
            // matter.
            Assert.Equal(new[] { 37.0, 100.5 }, Lines.Select(L => (L.P1.Y + L.P2.Y) / 2).OrderBy(Y => Y).ToArray());
        }

        /// <summary>
        /// White 320 x 240 with a black 60 x 60 square at x 40..99, y 40..99, a black disc of
        /// diameter 61 at (220, 70) with a white notch from 30 to 120 degrees, and a quadrant
        /// target of diameter 80 at (160, 175): a black ring with black quadrants 20..110 and
        /// 200..290 degrees.
        /// </summary>
        static Cv.Mat _Markers()
        {
            // White background: the marker shapes are black.
            var M = new Cv.Mat(240, 320, Cv.MatType.CV_8UC3, new Cv.Scalar(255, 255, 255));
            Cv.Cv2.Rectangle(M, new Cv.Rect(40, 40, 60, 60), new Cv.Scalar(0, 0, 0), -1);
            Cv.Cv2.Circle(M, new Cv.Point(220, 70), 30, new Cv.Scalar(0, 0, 0), -1);
            // The white sector has radius 34 > 30, so it cuts fully through the disc. OpenCV
            // angles turn clockwise on screen with y down, so −120..−30 is the 30..120 degree
            // sector turning counter-clockwise as seen.
            Cv.Cv2.Ellipse(M, new Cv.Point(220, 70), new Cv.Size(34, 34), 0, -120, -30, new Cv.Scalar(255, 255, 255), -1);
            // Thickness 2 draws only the ring.
            Cv.Cv2.Circle(M, new Cv.Point(160, 175), 40, new Cv.Scalar(0, 0, 0), 2);
            // The same angle mapping gives filled quadrants at 20..110 and, below, 200..290
            // degrees.
            Cv.Cv2.Ellipse(M, new Cv.Point(160, 175), new Cv.Size(40, 40), 0, -110, -20, new Cv.Scalar(0, 0, 0), -1);
            Cv.Cv2.Ellipse(M, new Cv.Point(160, 175), new Cv.Size(40, 40), 0, -290, -200, new Cv.Scalar(0, 0, 0), -1);
            return M;
        }

        /// <summary>
        /// Fields in the order of the expected strings below.
        /// </summary>
        static string _Marker(MarkerDataGet M)
        {
            return string.Join(" ", M.AcqOk, M.ScaleFactor, M.CenterXrefCameraOrigin, M.CenterYrefCameraOrigin, M.CenterXrefCameraCenter, M.CenterYrefCameraCenter, M.Width, M.Height);
        }

        [Fact]
        public void MarkersGetTheirResultsFromTheCameraFrame()
        {
            _Start(_Markers());
            // A 140 px region that holds the square and not the other shapes.
            Assert.Equal(PxEthClientResult.CommandOk, SquareMarker.SetPar(new SquarePar { CameraRegionWidth = 140, CameraRegionHeight = 140, BorderLeft = 0, SquareWidth = 60, SquareHeight = 60, Tolerance = 10 }));
            Assert.Equal(PxEthClientResult.CommandOk, SquareMarker.Get(out MarkerDataGet Square));
            // Centre 69, 69 relative to (160, 120) gives −90, −50; sides 59 × 59.
            Assert.Equal("True 0.05 69 69 -90 -50 59 59", _Marker(Square));
            Assert.Equal(0, Square.Angle);
            // The notch of the disc starts at 30 degrees; the quadrant target's black-to-white edge is at 110.
            Assert.Equal(PxEthClientResult.CommandOk, CircleMarker.SetPar(new MarkerPar { CameraRegionX = 170, CameraRegionWidth = 100, CameraRegionHeight = 140, BorderLeft = 0, Diameter = 60 }));
            Assert.Equal(PxEthClientResult.CommandOk, CircleMarker.Get(out MarkerDataGet Circle));
            Assert.Equal("True 0.05 220 70 60 -50 61 61", _Marker(Circle));
            // Angle within two degrees of the notch's 30.
            Assert.InRange(Circle.Angle, 28, 32);
            // Region x 100..219, y 120..239 holds the target centred at (160, 175).
            Assert.Equal(PxEthClientResult.CommandOk, Type1Marker.SetPar(new MarkerPar { CameraRegionX = 100, CameraRegionY = 120, CameraRegionWidth = 120, CameraRegionHeight = 120, BorderLeft = 0, Diameter = 80, PercentageDiameter = 60 }));
            Assert.Equal(PxEthClientResult.CommandOk, Type1Marker.Get(out MarkerDataGet Type1));
            // Relative to (160, 120): 0 and 175 − 120 = 55; 82 spans the 80 px ring plus its line.
            Assert.Equal("True 0.05 160 175 0 55 82 82", _Marker(Type1));
            // The quadrant's black-to-white edge is at 110 degrees; a few degrees tolerance.
            Assert.InRange(Type1.Angle, 108, 114);
        }

        [Fact]
        public void CrossLinesGetTheCornerOfTheCameraFrame()
        {
            // A dark corner at (160, 120): its top edge falls 4 px to the left, its right edge leans 5 px.
            var Scene = new Cv.Mat(240, 320, Cv.MatType.CV_8UC3, new Cv.Scalar(255, 255, 255));
            // The top edge runs from (0, 124) to (160, 120) and the right edge from (160, 120) to
            // (165, 239), meeting at (160, 120).
            Cv.Cv2.FillConvexPoly(Scene, new[] { new Cv.Point(0, 124), new Cv.Point(160, 120), new Cv.Point(165, 239), new Cv.Point(0, 239) }, new Cv.Scalar(0, 0, 0));
            _Start(Scene);
            // A 200 px box centred on the corner, both lines enabled.
            Assert.Equal(PxEthClientResult.CommandOk, CrossLines.SetPar(new[] { new CrossLinesPar { CenterX = 160, CenterY = 120, Width = 200, Height = 200, GrayValue = 100,
                EnableLine1 = 1, EnableLine2 = 1, GripStep = 50, LineNearCrossPoint = 10, LineAngleTolerance = 5, LineDefinition = 10, Noise = 1, ProbeStep = 5 } }));
            Assert.Equal(PxEthClientResult.CommandOk, CrossLines.Get(out CrossLinesDataGet[] Cross, out double Scale));
            // The cross point lands one pixel up and left of (160, 120).
            Assert.Equal("True 159 119", string.Join(" ", Cross[0].AcqOk, Cross[0].CrossPointX, Cross[0].CrossPointY));
            // Ranges allow for the slanted edges.
            Assert.InRange(Cross[0].AngleDrgLine1, 271, 274);
            Assert.InRange(Cross[0].AngleDrgLine2, 180.5, 182.5);
        }

        [Fact]
        public void ReadersGetTheCodeAndTextOfTheCameraFrame()
        {
            // White 320 x 240: a CODE_128 of "PX-4711" written by ZXing in the top half, "PX 2026"
            // drawn in the bottom half.
            var Writer = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.CODE_128, Options = new ZXing.Common.EncodingOptions { Width = 300, Height = 100, Margin = 10 } };
            // ZXing returns 4 bytes per pixel, wrapped as CV_8UC4 below.
            var Pixels = Writer.Write("PX-4711");
            // White 320 × 240 canvas.
            var Scene = new Cv.Mat(240, 320, Cv.MatType.CV_8UC3, new Cv.Scalar(255, 255, 255));
            // The destination is a Mat sharing Scene's pixels at (10, 10), so converting to BGR
            // writes the code into Scene.
            using (var C = Cv.Mat.FromPixelData(Pixels.Height, Pixels.Width, Cv.MatType.CV_8UC4, Pixels.Pixels))
                Cv.Cv2.CvtColor(C, new Cv.Mat(Scene, new Cv.Rect(10, 10, Pixels.Width, Pixels.Height)), Cv.ColorConversionCodes.BGRA2BGR);
            // Baseline at y 200, below the code, which ends at y 109.
            Cv.Cv2.PutText(Scene, "PX 2026", new Cv.Point(40, 200), Cv.HersheyFonts.HersheySimplex, 1.5, new Cv.Scalar(0, 0, 0), 3);
            _Start(Scene);
            // Default parameters; a code is expected in the full frame.
            Assert.Equal(PxEthClientResult.CommandOk, BarCodeReader.SetPar(new BarCodeReaderPar()));
            Assert.Equal(PxEthClientResult.CommandOk, BarCodeReader.Get(out BarCodeReaderDataGet Bar));
            // Region y 130..239 holds the text but not the code; Engine 3 and ScoreOk 50 are set.
            Assert.Equal(PxEthClientResult.CommandOk, OcrReader.SetPar(new OcrReaderPar { CameraRegionY = 130, CameraRegionWidth = 320, CameraRegionHeight = 110, BorderLeft = -1, Engine = 3, ScoreOk = 50 }));
            Assert.Equal(PxEthClientResult.CommandOk, OcrReader.Get(out OcrReaderDataGet Ocr));
            Assert.Equal("True CODE_128 PX-4711", string.Join(" ", Bar.AcqOk, Bar.BarCodeFormat, Bar.BarCodeResult));
            // Trim drops surrounding whitespace the reader may add.
            Assert.Equal("True PX 2026", Ocr.AcqOk + " " + Ocr.OcrResult.Trim());
            Assert.InRange(Ocr.Score, 50, 100);
            // A language without data: the engine built for the next read fails, so no reading.
            Assert.Equal(PxEthClientResult.CommandOk, OcrReader.SetPar(new OcrReaderPar { Engine = 3, Language = "xxx" }));
            Assert.Equal(PxEthClientResult.CommandOk, OcrReader.Get(out Ocr));
            Assert.False(Ocr.AcqOk);
        }

        /// <summary>
        /// Sends a get-results request with the image flag as the Get overloads that return an
        /// ImageSource do, reads the reply, then the frame that follows it as a message of its own.
        /// </summary>
        static Cv.Mat _GetRaw(byte Command, byte ImageFlag)
        {
            // Byte 0 is the command, byte 2 the image flag; three bytes are sent.
            GetClient.DataSend[0] = Command;
            GetClient.DataSend[1] = 2;
            GetClient.DataSend[2] = ImageFlag;
            Assert.True(GetClient.SendEth(GetClient.DataSend, 3));
            // The reply must be longer than its 4-byte header and echo the command in byte 4.
            Assert.True(GetClient.ReadEth() > 4);
            Assert.Equal(Command, GetClient.DataReceived[4]);
            // The reply's first six bytes are kept before the image message overwrites the receive
            // buffer.
            byte[] Reply = GetClient.DataReceived.Take(6).ToArray();
            int N = GetClient.ReadEth();
            // The image message's first 4 bytes are skipped and the rest decoded as an image file.
            var Image = Cv.Cv2.ImDecode(GetClient.DataReceived.Skip(4).Take(N - 4).ToArray(), Cv.ImreadModes.Color);
            // Restores the reply bytes so the caller can inspect them after the image has been
            // read.
            Reply.CopyTo(GetClient.DataReceived, 0);
            return Image;
        }

        /// <summary>
        /// Sends a get-results request with image flag 2 and reads the reply, then the image
        /// message that follows it, empty: the next message is not the next call's reply.
        /// </summary>
        static void _EmptyImageFollows(byte Command)
        {
            // Same request as _GetRaw with flag 2.
            GetClient.DataSend[0] = Command;
            GetClient.DataSend[1] = 2;
            GetClient.DataSend[2] = 2;
            Assert.True(GetClient.SendEth(GetClient.DataSend, 3));
            Assert.True(GetClient.ReadEth() > 4);
            Assert.Equal(Command, GetClient.DataReceived[4]);
            // The image message must be exactly its 4-byte header with no image data; reading it
            // keeps later replies aligned.
            Assert.Equal(4, GetClient.ReadEth());
        }

        [Fact]
        public void ImageFlagSendsTheFrameAfterTheReplyAndEmptyListsGiveNoObjectsConfigured()
        {
            // Band scene, so frames have known pixels.
            _Start(_Band());
            // No probe set: reading gives NoObjectsConfigured; the server answers a get with its
            // error code 0.
            Assert.Equal(PxEthClientResult.NoObjectsConfigured, ProbeSinglePoint.ReadPar(out ProbeSinglePointPar[] None));
            Assert.Null(None);
            // Get also returns null data on CommandError.
            Assert.Equal(PxEthClientResult.CommandError, ProbeSinglePoint.Get(out ProbeSinglePointDataGet[] Nothing, out double Scale));
            Assert.Null(Nothing);
            // No frame follows that error reply even when one was asked for: the next call reads
            // its own reply.
            GetClient.DataSend[0] = 9;
            GetClient.DataSend[1] = 2;
            GetClient.DataSend[2] = 1;
            // A raw request with flag 1 while no probe is configured.
            Assert.True(GetClient.SendEth(GetClient.DataSend, 3));
            // A 5-byte reply whose byte 4 is 0, the error code.
            Assert.Equal(5, GetClient.ReadEth());
            Assert.Equal(0, GetClient.DataReceived[4]);
            // This call reads its own reply, showing no frame was pending after the error.
            Assert.Equal(PxEthClientResult.NoObjectsConfigured, ProbeSinglePoint.ReadPar(out None));

            // Flag 1 sends the camera frame after the reply, flag 2 the frame with the results drawn.
            Assert.Equal(PxEthClientResult.CommandOk, ProbeSinglePoint.SetPar(new[] { new ProbeSinglePointPar { StartX = 20, StartY = 120, EndX = 300, EndY = 120, GrayValue = 100 } }));
            // Flag 1 for the plain frame, then flag 2 for the drawn one.
            using (var Plain = _GetRaw(9, 1))
            using (var Drawn = _GetRaw(9, 2))
            {
                // Byte 5 of the second reply, put back by _GetRaw after the image read.
                Assert.Equal(1, GetClient.DataReceived[5]);
                Assert.Equal(new Cv.Size(320, 240), Plain.Size());
                // At takes row then column: (60, 150) lies in the band, (60, 50) in the white.
                Assert.Equal(new Cv.Vec3b(0, 0, 0), Plain.At<Cv.Vec3b>(60, 150));
                Assert.True(Plain.At<Cv.Vec3b>(60, 50).Item0 > 240);
                Assert.Equal(new Cv.Size(320, 240), Drawn.Size());
                // A non-zero norm shows the drawn frame differs from the plain one.
                Assert.True(Cv.Cv2.Norm(Plain, Drawn) > 0);
            }
            // Both frames were read to their end: the next call reads its own reply.
            Assert.Equal(PxEthClientResult.CommandOk, ProbeSinglePoint.Get(out ProbeSinglePointDataGet[] Probe, out Scale));
            // Matches the band edge found on the same line in the earlier test.
            Assert.Equal(100, Probe[0].CenterXrefCameraOrigin);

            // A white mask file in ModelImages (mode AbsDiff): the next frame comes inverted.
            new Cv.Mat(240, 320, Cv.MatType.CV_8UC3, new Cv.Scalar(255, 255, 255)).SaveImage(Path.Combine(_Dir, "ModelImages", "mask.png"));
            // With a white mask, |255 − 0| = 255 on the band and |255 − 255| = 0 on the white, so
            // the frame comes inverted.
            Assert.Equal(PxEthClientResult.CommandOk, ImageMask.SetPar(new ImageMaskPar { ImageMaskEnable = 1, MaskImage = "mask.png" }));
            using (var Masked = _GetRaw(9, 1))
            {
                Assert.True(Masked.At<Cv.Vec3b>(60, 150).Item0 > 240);
                Assert.True(Masked.At<Cv.Vec3b>(60, 50).Item0 < 15);
            }

            // With the camera gone, a tool that still replies with its data sends the empty image
            // after it for flag 2.
            _Device.Stop();
            // Each of these commands still replies and then sends an empty image for flag 2.
            _EmptyImageFollows(20);
            _EmptyImageFollows(21);
            _EmptyImageFollows(3);
            _EmptyImageFollows(2);
            _EmptyImageFollows(4);
        }

        [Fact]
        public void NoServerGivesSendErrorAndDroppedReplyGivesReceiveError()
        {
            // No connection from here on until Connect below.
            GetClient.Disconnect();
            // Both a parameter read and a results Get fail at sending.
            Assert.Equal(PxEthClientResult.SendError, Filtering.ReadPar(out _));
            Assert.Equal(PxEthClientResult.SendError, BrightnessDetector.Get(out _));

            // A listener that takes the request and closes without a reply.
            TcpListener Listener = new TcpListener(IPAddress.Loopback, 0);
            Listener.Start();
            int Port = ((IPEndPoint)Listener.LocalEndpoint).Port;
            // Accepts one client, reads up to 64 bytes of the request and disposes the client,
            // closing without a reply.
            Thread Server = new Thread(() =>
            {
                using (TcpClient C = Listener.AcceptTcpClient()) C.GetStream().Read(new byte[64], 0, 64);
            });
            Server.Start();
            try
            {
                Assert.True(GetClient.Connect("127.0.0.1", Port));
                // The request is sent but the connection closes before a reply arrives.
                Assert.Equal(PxEthClientResult.ReceiveError, Filtering.ReadPar(out _));
                // Waits up to 5 seconds for the listener thread to finish.
                Assert.True(Server.Join(5000));
            }
            finally
            {
                // Runs even when an assertion above fails, so the listener and client do not
                // outlive the test.
                GetClient.Disconnect();
                Listener.Stop();
            }
            // The listener has stopped, so a new connection is refused.
            Assert.False(GetClient.Connect("127.0.0.1", Port));
        }

        [Fact]
        public void EmptyListsAndBadRegionsAreRefusedBeforeSending()
        {
            // Disconnected first: a request that reached the network would give SendError, so
            // these results show the checks run before sending.
            GetClient.Disconnect();
            // An empty list and null both give NoObjectsConfigured.
            Assert.Equal(PxEthClientResult.NoObjectsConfigured, BrightnessDetector.SetPar(new BrightnessDetectorPar[0]));
            Assert.Equal(PxEthClientResult.NoObjectsConfigured, ObjectsAreaDetector.SetPar(null));
            // A region of three values is refused.
            Assert.Equal(PxEthClientResult.ParametersError, GrayDetector.SetPar(new[] { new GrayDetectorPar { ParRegion = new int[3] } }));
            // FilterPosition with 11 bytes is refused; the round trip above sends 12.
            Assert.Equal(PxEthClientResult.ParametersError, Filtering.SetPar(new FilterPar { FilterPosition = new byte[11] }));
        }
    }
}
