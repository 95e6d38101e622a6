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
using static PxMeasure::PxEthClientLib.PxEthClient;

namespace PxVision.Tests
{
    /// <summary>
    /// 002's client library (PxMeasure) against PxDirector's server, started as SyleLix starts
    /// it (new PxDirector(), InitPxVision(cfg, ...)) from a cfg whose PxEthServer node listens on
    /// loopback.
    /// </summary>
    [Collection("Camera")]
    public class ClientTests : IDisposable
    {
        delegate PxEthClientResult Reader<T>(out T Par);

        readonly string _OldDir = Environment.CurrentDirectory;
        readonly string _Dir = Path.Combine(Path.GetTempPath(), "pxclient_" + Guid.NewGuid().ToString("N"));
        PxVisionDirector.PxDirector _Director;
        readonly System.Collections.Generic.List<string> _Differ = new System.Collections.Generic.List<string>();

        public void Dispose()
        {
            Assert.True(_Differ.Count == 0, string.Join("\n", _Differ));
            GetClient.Disconnect();
            _Director?.MyPxEthServer.Disconnect();
            Environment.CurrentDirectory = _OldDir;
            try { Directory.Delete(_Dir, true); } catch { }
        }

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
        /// starts the director from it and connects the client.
        /// </summary>
        void _Start()
        {
            // The OCR reader wants its data in CurrentDirectory\OcrTessData.
            Directory.CreateDirectory(_Dir + "/OcrTessData");
            foreach (var F in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OcrTessData")))
                File.Copy(F, Path.Combine(_Dir, "OcrTessData", Path.GetFileName(F)));
            Environment.CurrentDirectory = _Dir;
            int Port = _FreePort();
            _Director = new PxVisionDirector.PxDirector();
            string Cfg = Path.Combine(_Dir, "PxVision.cfg");
            _Director.SavePxVisionCfg(Cfg);
            var Doc = new XmlDocument();
            Doc.Load(Cfg);
            var Server = (XmlElement)Doc.SelectSingleNode("PxVisionConfig/PxEthServer");
            Server.SetAttribute("Enable", "1");
            Server.SetAttribute("IpAddress", "127.0.0.1");
            Server.SetAttribute("Port", Port.ToString());
            Doc.Save(Cfg);
            Assert.Equal(NorreVo.PxCore.PxVisionError.VisionNoError, _Director.InitPxVision("PxVision.cfg", false));
            Assert.True(GetClient.Connect("127.0.0.1", Port));
        }

        /// <summary>
        /// An object of T whose int, byte and double fields (and int/byte array elements) hold
        /// values counted from Seed (bytes 1..19, below the tools' limits; doubles in halves,
        /// which every wire scale keeps), so a field read in another's place shows.
        /// </summary>
        static T _Filled<T>(int Seed, Action<T> Valid = null) where T : new()
        {
            T Par = new T();
            int N = Seed;
            foreach (var F in typeof(T).GetFields())
            {
                if (F.FieldType == typeof(int)) F.SetValue(Par, ++N);
                else if (F.FieldType == typeof(byte)) F.SetValue(Par, (byte)(++N % 19 + 1));
                else if (F.FieldType == typeof(double)) F.SetValue(Par, ++N / 2.0);
                else if (F.FieldType == typeof(int[])) F.SetValue(Par, ((int[])F.GetValue(Par)).Select(x => ++N).ToArray());
                else if (F.FieldType == typeof(byte[])) F.SetValue(Par, ((byte[])F.GetValue(Par)).Select(x => (byte)(++N % 19 + 1)).ToArray());
            }
            Valid?.Invoke(Par);
            return Par;
        }

        void _SameFields(object Expected, object Actual)
        {
            string Differ = string.Join(", ", Expected.GetType().GetFields()
                .Where(F => !Equals(F.GetValue(Expected), F.GetValue(Actual)) && !(F.GetValue(Expected) is Array A && A.Cast<object>().SequenceEqual(((Array)F.GetValue(Actual)).Cast<object>())))
                .Select(F => F.Name + " " + F.GetValue(Expected) + " != " + F.GetValue(Actual)));
            if (Differ != "") _Differ.Add(Expected.GetType().Name + ": " + Differ);
        }

        void _RoundTrip<T>(Func<T, PxEthClientResult> Set, Reader<T> Read, T Par)
        {
            Assert.Equal(typeof(T).Name + " " + PxEthClientResult.CommandOk, typeof(T).Name + " " + Set(Par));
            Assert.Equal(typeof(T).Name + " " + PxEthClientResult.CommandOk, typeof(T).Name + " " + Read(out T Back));
            _SameFields(Par, Back);
        }

        void _RoundTrip<T>(Func<T[], PxEthClientResult> Set, Reader<T[]> Read, params T[] Par)
        {
            Assert.Equal(typeof(T).Name + " " + PxEthClientResult.CommandOk, typeof(T).Name + " " + Set(Par));
            Assert.Equal(typeof(T).Name + " " + PxEthClientResult.CommandOk, typeof(T).Name + " " + Read(out T[] Back));
            Assert.Equal(Par.Length, Back.Length);
            for (int i = 0; i < Par.Length; i++) _SameFields(Par[i], Back[i]);
        }

        [Fact]
        public void SettingsToolsReadBackWhatWasSet()
        {
            _Start();
            var Filter = _Filled<FilterPar>(0);
            Filter.FilterPosition = Enumerable.Range(0, 12).Select(i => (byte)(11 - i)).ToArray();
            Filter.GrayImage = 2;
            Filter.MorphologyType = 3;
            Filter.ErosionType = 2;
            Filter.ErosionAnchor = 1;
            Filter.DilateType = 1;
            Filter.DilateAnchor = 0;
            _RoundTrip(Filtering.SetPar, Filtering.ReadPar, Filter);

            Assert.Equal(PxEthClientResult.CommandOk, CameraSetting.ReadPar(out CameraSettingPar Camera));
            Camera.ConversionFactorMM = 0.025;
            Camera.CameraRotationAngle = 1.25;
            Camera.ImagesAdd = 2;
            _RoundTrip(CameraSetting.SetPar, CameraSetting.ReadPar, Camera);

            var Mask = _Filled<ImageMaskPar>(0);
            Mask.MaskImage = "";
            _RoundTrip(ImageMask.SetPar, ImageMask.ReadPar, Mask);

            Assert.Equal(PxEthClientResult.CommandOk, JobsManager.SaveJobName("ClientJob"));
            Assert.Equal(PxEthClientResult.CommandOk, JobsManager.ReadJobs(out string[] Jobs));
            Assert.Contains("ClientJob", Jobs);
            Assert.Equal(PxEthClientResult.CommandOk, JobsManager.SetJobName("ClientJob"));
        }

        [Fact]
        public void DetectorsReadBackWhatWasSet()
        {
            _Start();
            _RoundTrip(BrightnessDetector.SetPar, BrightnessDetector.ReadPar,
                _Filled<BrightnessDetectorPar>(0, P => { P.TypeRegion = 1; P.RGBchannel = 2; }), _Filled<BrightnessDetectorPar>(20, P => { P.TypeRegion = 0; P.RGBchannel = 1; }));
            _RoundTrip(ContrastDetector.SetPar, ContrastDetector.ReadPar, _Filled<ContrastDetectorPar>(0, P => { P.TypeRegion = 1; P.RGBchannel = 3; }));
            _RoundTrip(GrayDetector.SetPar, GrayDetector.ReadPar, _Filled<GrayDetectorPar>(0, P => { P.TypeRegion = 1; P.RGBchannel = 1; }));
            _RoundTrip(ObjectsAreaDetector.SetPar, ObjectsAreaDetector.ReadPar,
                _Filled<ObjectsAreaDetectorPar>(0, P => P.MinAreaDetected = 50), _Filled<ObjectsAreaDetectorPar>(30));
            _RoundTrip(ObjectsColorDetector.SetPar, ObjectsColorDetector.ReadPar, _Filled<ObjectsColorDetectorPar>(0, P => { P.MinAreaDetected = 50; P.DetectionMode = 1; }));
            _RoundTrip(GenericLinesDetector.SetPar, GenericLinesDetector.ReadPar, _Filled<GenericLinesPar>(0));
            _RoundTrip(GenericCirclesDetector.SetPar, GenericCirclesDetector.ReadPar, _Filled<GenericCirclesPar>(0, P => P.CirclesDp = 2.5));
        }

        [Fact]
        public void MarkersAndReadersReadBackWhatWasSet()
        {
            _Start();
            _RoundTrip(SquareMarker.SetPar, SquareMarker.ReadPar, _Filled<SquarePar>(0, P => P.Accuracy = 0.05));
            _RoundTrip(HoleMarker.SetPar, HoleMarker.ReadPar, _Filled<HolePar>(0));
            _RoundTrip(Type1Marker.SetPar, Type1Marker.ReadPar, _Filled<MarkerPar>(0, P => { P.Accuracy = 0.02; P.PercentageDiameter = 90; }));
            _RoundTrip(CircleMarker.SetPar, CircleMarker.ReadPar, _Filled<MarkerPar>(10, P => { P.Accuracy = 0.08; P.PercentageDiameter = 80; }));
            _RoundTrip(FindMatchMarker.SetPar, FindMatchMarker.ReadPar, _Filled<FindMatchPar>(0, P => { P.TypeSearch = 2; P.ModelImage = ""; }));
            _RoundTrip(BarCodeReader.SetPar, BarCodeReader.ReadPar, _Filled<BarCodeReaderPar>(0, P => P.AutoRotate = 0));
            _RoundTrip(OcrReader.SetPar, OcrReader.ReadPar, _Filled<OcrReaderPar>(0, P => P.Language = "eng"));
        }

        [Fact]
        public void MeasuresReadBackWhatWasSet()
        {
            // Tool lines start at 100 (the tools keep 10 pixels off the border).
            _Start();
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

        [Fact]
        public void NoServerGivesSendErrorAndDroppedReplyGivesReceiveError()
        {
            GetClient.Disconnect();
            Assert.Equal(PxEthClientResult.SendError, Filtering.ReadPar(out _));
            Assert.Equal(PxEthClientResult.SendError, BrightnessDetector.Get(out _));

            // A listener that takes the request and closes without a reply.
            TcpListener Listener = new TcpListener(IPAddress.Loopback, 0);
            Listener.Start();
            int Port = ((IPEndPoint)Listener.LocalEndpoint).Port;
            Thread Server = new Thread(() =>
            {
                using (TcpClient C = Listener.AcceptTcpClient()) C.GetStream().Read(new byte[64], 0, 64);
            });
            Server.Start();
            try
            {
                Assert.True(GetClient.Connect("127.0.0.1", Port));
                Assert.Equal(PxEthClientResult.ReceiveError, Filtering.ReadPar(out _));
                Assert.True(Server.Join(5000));
            }
            finally
            {
                GetClient.Disconnect();
                Listener.Stop();
            }
            Assert.False(GetClient.Connect("127.0.0.1", Port));
        }

        [Fact]
        public void EmptyListsAndBadRegionsAreRefusedBeforeSending()
        {
            GetClient.Disconnect();
            Assert.Equal(PxEthClientResult.NoObjectsConfigured, BrightnessDetector.SetPar(new BrightnessDetectorPar[0]));
            Assert.Equal(PxEthClientResult.NoObjectsConfigured, ObjectsAreaDetector.SetPar(null));
            Assert.Equal(PxEthClientResult.ParametersError, GrayDetector.SetPar(new[] { new GrayDetectorPar { ParRegion = new int[3] } }));
            Assert.Equal(PxEthClientResult.ParametersError, Filtering.SetPar(new FilterPar { FilterPosition = new byte[11] }));
        }
    }
}
