// The camera job: PxDirector's PxCamera loads the PxPlusCamera driver, which drives the
// network camera stand-in (stubs/PxCameraDevice) on loopback: TCP commands, JPEG frames over UDP.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Emgu.CV;
using Emgu.CV.Structure;
using NorreVo;
using PxCameraDevice;
using PxCameraManager;
using PxVisionDirector;
using Xunit;
using Cv = OpenCvSharp;

namespace PxVision.Tests
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another, never in parallel, which this
    /// class needs because its constructor changes the process-wide current directory. xUnit also
    /// builds a new instance for every test and calls Dispose after it, so each test gets its own
    /// device, director, image file and cfg name.
    /// </summary>
    [Collection("Camera")]
    public class CameraTests : IDisposable
    {
        /// <summary>
        /// W and H are the drawn scene's size and the Resolution written into CameraSetting. Tol is
        /// the per-channel slack of AssertPixel, so an expected 60 accepts 50..70 and absorbs the
        /// loss of the JPEG frames.
        /// </summary>
        private const int W = 320, H = 240, Tol = 10;
        /// <summary>
        /// A fresh name per instance, so no two tests share the image the device serves; Dispose
        /// deletes it.
        /// </summary>
        private readonly string _ImagePath = Path.Combine(Path.GetTempPath(), "pxcam_" + Guid.NewGuid().ToString("N") + ".png");
        private readonly CameraDevice _Device;
        /// <summary>
        /// Field initialisers run before the constructor body, so this holds the directory from
        /// before the constructor changes it, and Dispose restores it.
        /// </summary>
        private readonly string _OldDir = Environment.CurrentDirectory;
        /// <summary>
        /// _Init writes the cfg under this name into the current directory and hands InitPxVision
        /// only the name; Dispose deletes it from the same directory.
        /// </summary>
        private readonly string _CfgName = "camera_" + Guid.NewGuid().ToString("N") + ".cfg";
        /// <summary>
        /// Found once per instance; _Init writes it into the PxEthServer node, and the server test
        /// connects to it.
        /// </summary>
        private readonly int _ServerPort = _FreePort();
        private readonly PxDirector _Director = new PxDirector();
        /// <summary>
        /// Set in the constructor from the director, which owns it; every test drives the camera
        /// through this field.
        /// </summary>
        private readonly PxCamera _Camera;

        /// <summary>
        /// The scene: grey 60 background, a BGR (40,80,200) block at x 20..59, y 10..49 and a
        /// grey 200 square at x 200..299, y 120..219.
        /// </summary>
        public CameraTests()
        {
            // The cfg and the driver DllPath "PxPlusCamera.dll" are found beside the tests.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // The scene is drawn with OpenCvSharp in BGR order, and the Mat is disposed once it is
            // saved.
            using (var _Img = new Cv.Mat(H, W, Cv.MatType.CV_8UC3, new Cv.Scalar(60, 60, 60)))
            {
                // Thickness -1 fills the rectangle. Rect takes x, y, width and height, so a block
                // 40 wide starting at x 20 ends at x 59.
                Cv.Cv2.Rectangle(_Img, new Cv.Rect(20, 10, 40, 40), new Cv.Scalar(40, 80, 200), -1);
                Cv.Cv2.Rectangle(_Img, new Cv.Rect(200, 120, 100, 100), new Cv.Scalar(200, 200, 200), -1);
                // PNG is lossless, so the file holds exactly the drawn values.
                _Img.SaveImage(_ImagePath);
            }
            // Port 0 is passed for the device's TCP port; _Init reads the port in use back from
            // MyTcpPort.
            _Device = new CameraDevice("127.0.0.1", 0, _ImagePath);
            // The device has to be running before any _Init connects to it.
            _Device.Start();
            _Camera = _Director.MyPxCamera;
        }

        public void Dispose()
        {
            // CaptureVideo stays null when initialisation failed, as the failure test asserts, so
            // DisconnectAll only runs once a driver is loaded.
            if (_Camera.CaptureVideo != null)
                _Director.DisconnectAll();
            // Every _Init enables the server, so the server is disconnected whether or not the
            // camera came up.
            _Director.MyPxEthServer.Disconnect();
            // The device is stopped only after the director has let go of it.
            _Device.Stop();
            // File.Delete does not throw when the file is absent.
            File.Delete(_ImagePath);
            File.Delete(Path.Combine(Environment.CurrentDirectory, _CfgName));
            // Restored last, because the line above builds the cfg path from the current
            // directory.
            Environment.CurrentDirectory = _OldDir;
        }

        /// <summary>
        /// The CameraSetting node LoadConfig reads: the device at 127.0.0.1, LED 1 at 80 percent.
        /// </summary>
        internal static XmlElement CameraSetting(XmlDocument _Doc, int _TcpPort, string _DllPath = "PxPlusCamera.dll")
        {
            // Created by the target document, because XmlDocument only accepts nodes it owns in
            // ReplaceChild.
            var _Node = _Doc.CreateElement("CameraSetting");
            // Name/value pairs. The tests rely on BrighTness 100 (read back after Init), PowerLed
            // 80 (the LED power) and Resolution W,H.
            string[] _Attr =
            {
                "Name", "PxPlusCamera", "Resolution", W + "," + H, "IpAddress", "127.0.0.1:9001:" + _TcpPort,
                "DllPath", _DllPath, "DllNameSpace", "PxPlusCamera.PxVideoCapture", "BrighTness", "100",
                "Saturation", "50", "Contrast", "50", "SharpNess", "50", "Gamma", "5", "BackLight", "0",
                "AutoExposure", "3", "Exposure", "-5", "PowerLed", "80", "Gain", "0", "WhiteAuto", "1",
                "WhiteBalance", "4600", "EnableColorCorrection", "0", "ColorRedCorrection", "0",
                "ColorGreenCorrection", "0", "ColorBlueCorrection", "0", "Hue", "0", "ConversionFactorMM", "0.05",
                "CameraRotationAngle", "0", "CameraRotationXcenter", "-1", "CameraRotationYcenter", "-1",
                "LedOn", "1", "DelayLedOn", "0", "ImagesAdd", "1", "AutoFocus", "0", "ManualFocus", "0",
                "PowerLineFrequency", "0", "EnableCameraCorrection", "0", "CameraMatrixFx", "0", "CameraMatrixFy", "0",
                "CameraMatrixCx", "0", "CameraMatrixCy", "0", "CameraMatrixSkew", "0", "DistCoeffK1", "0",
                "DistCoeffK2", "0", "DistCoeffK3", "0", "DistCoeffP1", "0", "DistCoeffP2", "0"
            };
            // Steps by two over the pairs, so the array must have an even length, or the last i +
            // 1 would run past its end.
            for (int i = 0; i < _Attr.Length; i += 2)
                _Node.SetAttribute(_Attr[i], _Attr[i + 1]);
            return _Node;
        }

        /// <summary>The director's own cfg with this camera and its server on loopback; then InitPxVision.</summary>
        private PxCore.PxVisionError _Init(int _TcpPort = -1, string _DllPath = "PxPlusCamera.dll")
        {
            // The current directory is the test base directory here, as the constructor set it.
            string _Path = Path.Combine(Environment.CurrentDirectory, _CfgName);
            // The director's own cfg is saved first, so every node except CameraSetting and
            // PxEthServer keeps the director's form.
            _Director.SavePxVisionCfg(_Path);
            var _Doc = new XmlDocument();
            _Doc.Load(_Path);
            var _Root = _Doc.SelectSingleNode("PxVisionConfig");
            // With the default -1 the device's own port is used. A port nothing listens on is
            // expected to make Init fail, which the failure test uses.
            _Root.ReplaceChild(CameraSetting(_Doc, _TcpPort < 0 ? _Device.MyTcpPort : _TcpPort, _DllPath), _Root.SelectSingleNode("CameraSetting"));
            var _Server = (XmlElement)_Root.SelectSingleNode("PxEthServer");
            // The server is enabled on loopback at _ServerPort so the server test can reach it.
            _Server.SetAttribute("Enable", "1");
            _Server.SetAttribute("IpAddress", "127.0.0.1");
            _Server.SetAttribute("Port", _ServerPort.ToString());
            // Saved before InitPxVision reads it.
            _Doc.Save(_Path);
            // Returns the director's error code, which each test compares with VisionNoError or
            // ErorIniCamera.
            return _Director.InitPxVision(_CfgName, true);
        }

        /// <summary>
        /// Each call is one GetFrames, which the device counts in MyGrabs: one per call, or two
        /// with ImagesAdd 2. The Mat is converted to an Image&lt;Bgr, byte&gt; so AssertPixel can
        /// index Data.
        /// </summary>
        private Image<Bgr, byte> _Grab()
        {
            Assert.Equal(PxCore.PxVisionError.VisionNoError, _Camera.GetFrames(out Mat _Frame));
            return _Frame.ToImage<Bgr, byte>();
        }

        /// <summary>
        /// Data is indexed [row, column, channel], so y comes first and channel 0 is blue. InRange
        /// is inclusive: for (40, 80, 200) blue may be 30..50, and an expected 255 accepts
        /// 245..265, and with it any saturated value.
        /// </summary>
        private static void AssertPixel(Image<Bgr, byte> _Img, int _X, int _Y, int _B, int _G, int _R)
        {
            Assert.InRange(_Img.Data[_Y, _X, 0], _B - Tol, _B + Tol);
            Assert.InRange(_Img.Data[_Y, _X, 1], _G - Tol, _G + Tol);
            Assert.InRange(_Img.Data[_Y, _X, 2], _R - Tol, _R + Tol);
        }

        /// <summary>
        /// Resolution, revision and ranges come from the device during Init. BrighTness 100 from
        /// the cfg is sent on, and the device stores it in slot 3 of its BRIGHTNESS entry. After
        /// Disconnect the device reports not started, and a second _Init on the same director
        /// succeeds.
        /// </summary>
        [Fact]
        public void Init_ReadsResolutionRangesAndVersionFromDevice_AndInitialisesAgainAfterDisconnect()
        {
            Assert.Equal(PxCore.PxVisionError.VisionNoError, _Init());
            Assert.True(_Device.MyStarted);
            Assert.Equal(W, _Camera.MaxWidthResolution);
            Assert.Equal(H, _Camera.MaxHeightResolution);
            Assert.Equal("1.23", _Camera.CameraSoftwareRevision);
            Assert.Equal(255, _Camera.BrighTnessValMax);
            Assert.Equal(-11, _Camera.ExposureValMin);
            Assert.Equal(3000, _Camera.WhiteBalanceValMin);
            Assert.Equal(100, _Camera.BrighTness);
            Assert.Equal(100, _Device.MyProperties[PxCamera.BRIGHTNESS][3]);

            _Camera.Disconnect();
            Assert.False(_Device.MyStarted);
            Assert.Equal(PxCore.PxVisionError.VisionNoError, _Init());
        }

        /// <summary>
        /// Clearing MyProperties leaves the device without a range table, so the asserted values
        /// are the ones the driver falls back on. Gain has no fallback: its minimum stays
        /// double.MinValue.
        /// </summary>
        [Fact]
        public void Init_DeviceWithoutRangeTable_UsesDriverDefaultRanges()
        {
            _Device.MyProperties.Clear();
            Assert.Equal(PxCore.PxVisionError.VisionNoError, _Init());
            Assert.Equal(255, _Camera.BrighTnessValMax);
            Assert.Equal(128, _Camera.BrighTnessValDefault);
            Assert.Equal(100, _Camera.SaturationValMax);
            Assert.Equal(-10, _Camera.HueValMin);
            Assert.Equal(-11, _Camera.ExposureValMin);
            Assert.Equal(200, _Camera.BackLightValMax);
            Assert.Equal(double.MinValue, _Camera.GainValMin);
        }

        /// <summary>
        /// Checks one pixel in each zone: background (100,150), block (40,30) and square (250,170).
        /// A single GetFrames costs exactly one device grab.
        /// </summary>
        [Fact]
        public void GetFrames_ReturnsTheDeviceImage()
        {
            Assert.Equal(PxCore.PxVisionError.VisionNoError, _Init());
            var _Img = _Grab();
            Assert.Equal(W, _Img.Width);
            Assert.Equal(H, _Img.Height);
            AssertPixel(_Img, 100, 150, 60, 60, 60);
            AssertPixel(_Img, 40, 30, 40, 80, 200);
            AssertPixel(_Img, 250, 170, 200, 200, 200);
            Assert.Equal(1, _Device.MyGrabs);
        }

        [Fact]
        public void GetFrames_AppliesRotationColourAndGeometryCorrection()
        {
            Assert.Equal(PxCore.PxVisionError.VisionNoError, _Init());
            // 180 degrees about (100, 50): (x, y) goes to (200 - x, 100 - y).
            _Camera.CameraRotationAngle = 180;
            _Camera.CameraRotationXcenter = 100;
            _Camera.CameraRotationYcenter = 50;
            var _Img = _Grab();
            // The block pixel (40,30) is mapped to (200-40, 100-30) = (160,70), and the background
            // at (160,70) moves to (40,30).
            AssertPixel(_Img, 160, 70, 40, 80, 200);
            AssertPixel(_Img, 40, 30, 60, 60, 60);

            // Rotation is turned off first so the block is back at (40,30). The corrections are
            // expected to subtract their value from the channel: blue 40-20 = 20 and red 200-50 =
            // 150, with green left at 80.
            _Camera.CameraRotationAngle = 0;
            _Camera.EnableColorCorrection = 1;
            _Camera.ColorRedCorrection = 50;
            _Camera.ColorBlueCorrection = 20;
            AssertPixel(_Grab(), 40, 30, 20, 80, 150);

            // Radial distortion k1 = 0.5 about the centre: the centre stays, the corners come
            // from outside the frame and turn black.
            _Camera.EnableColorCorrection = 0;
            // Camera correction runs with rotation and colour correction both off, so the centre
            // keeps its grey 60.
            _Camera.EnableCameraCorrection = true;
            // The frame centre (W/2, H/2) = (160,120) sits among the matrix values, with k1 0.5
            // and the other coefficients 0.
            _Camera.MatrixPar = new double[] { 200, 200, 0, W / 2, H / 2, 0.5, 0, 0, 0, 0 };
            _Img = _Grab();
            AssertPixel(_Img, W / 2, H / 2, 60, 60, 60);
            AssertPixel(_Img, 0, 0, 0, 0, 0);
        }

        /// <summary>
        /// The handler copies each frame into _Last with FrameRetrive and stops capture from inside
        /// its third call. The device must then have served exactly 3 grabs, so no further pass may
        /// start after StopCapture. The 20 s wait bounds a hang.
        /// </summary>
        [Fact]
        public void StartCapture_RaisesImageGrabbedPerFrame()
        {
            Assert.Equal(PxCore.PxVisionError.VisionNoError, _Init());
            int _Count = 0;
            var _Last = new Mat();
            var _Done = new ManualResetEventSlim();
            _Camera.ImageGrabbed += (s, e) =>
            {
                _Camera.FrameRetrive(_Last, 0);
                if (++_Count < 3)
                    return;
                _Camera.StopCapture();
                _Done.Set();
            };
            _Camera.StartCapture();
            Assert.True(_Done.Wait(20000));
            Assert.Equal(3, _Device.MyGrabs);
            AssertPixel(_Last.ToImage<Bgr, byte>(), 250, 170, 200, 200, 200);
        }

        /// <summary>
        /// The handler holds each pass open for 500 ms with _InPass true. _Grab, called while a
        /// pass runs, must return only after that pass ends. The same holds for Disconnect after
        /// capture is restarted. Returning early would find _InPass still true.
        /// </summary>
        [Fact]
        public void GetFramesAndDisconnect_WaitForTheRunningCapturePass()
        {
            Assert.Equal(PxCore.PxVisionError.VisionNoError, _Init());
            bool _InPass = false;
            var _Entered = new ManualResetEventSlim();
            _Camera.ImageGrabbed += (s, e) =>
            {
                _InPass = true;
                _Entered.Set();
                Thread.Sleep(500);
                _InPass = false;
            };
            _Camera.StartCapture();
            Assert.True(_Entered.Wait(20000));
            _Grab();
            Assert.False(_InPass);
            // Reset so the second wait sees a new pass and not the earlier signal.
            _Entered.Reset();
            _Camera.StartCapture();
            Assert.True(_Entered.Wait(20000));
            _Camera.Disconnect();
            Assert.False(_InPass);
        }

        /// <summary>
        /// ImagesAdd 2 sums two grabbed frames per pixel with saturation: background 60+60 = 120,
        /// block (80, 160, 400→255), square 400→255.
        /// </summary>
        [Fact]
        public void ImagesAdd_SumsFrames()
        {
            Assert.Equal(PxCore.PxVisionError.VisionNoError, _Init());
            _Camera.ImagesAdd = 2;
            var _Img = _Grab();
            Assert.Equal(2, _Device.MyGrabs);
            AssertPixel(_Img, 100, 150, 120, 120, 120);
            AssertPixel(_Img, 40, 30, 80, 160, 255);
            AssertPixel(_Img, 250, 170, 255, 255, 255);
        }

        /// <summary>
        /// Values outside the device's ranges are clamped before they are sent: 300 to the
        /// brightness maximum 255 and -20 to the hue minimum -10. The property then reads back the
        /// clamped 255.
        /// </summary>
        [Fact]
        public void CaptureProperties_ReachTheDeviceWithinRanges()
        {
            Assert.Equal(PxCore.PxVisionError.VisionNoError, _Init());
            _Camera.BrighTness = 300;
            _Camera.Hue = -20;
            Assert.Equal(255, _Device.MyProperties[PxCamera.BRIGHTNESS][3]);
            Assert.Equal(-10, _Device.MyProperties[PxCamera.HUE][3]);
            Assert.Equal(255, _Camera.BrighTness);
        }

        /// <summary>
        /// Resolutions come as "width,height" strings. After switching to 160x120 the frame is half
        /// size, so the block pixel (40,30) now sits at (20,15).
        /// </summary>
        [Fact]
        public void Resolutions_AreListedAndSetOnTheDevice()
        {
            Assert.Equal(PxCore.PxVisionError.VisionNoError, _Init());
            Assert.Equal(new[] { "320,240", "160,120" }, _Camera.GetResolutions());
            Assert.True(_Camera.SetCameraResolution(160, 120, true));
            Assert.Equal(160, _Device.MyWidth);
            var _Img = _Grab();
            Assert.Equal(160, _Img.Width);
            Assert.Equal(120, _Img.Height);
            AssertPixel(_Img, 20, 15, 40, 80, 200);
        }

        /// <summary>
        /// PowerLed 80 from the cfg is the LED power sent when the LED is switched on;
        /// DecativateLed sets the device status back to 0.
        /// </summary>
        [Fact]
        public void Led_IsSwitchedOnAndOffOnTheDevice()
        {
            Assert.Equal(PxCore.PxVisionError.VisionNoError, _Init());
            _Camera.ActivateLed(true);
            Assert.Equal(1, _Device.MyLedStatus);
            Assert.Equal(80, _Device.MyLedPower);
            _Camera.DecativateLed();
            Assert.Equal(0, _Device.MyLedStatus);
        }

        /// <summary>
        /// First a port nothing listens on, then a driver file that does not exist. Both give
        /// ErorIniCamera and leave CaptureVideo null, and the final _Init on the same director
        /// still succeeds.
        /// </summary>
        [Fact]
        public void Init_FailsWithoutDeviceOrDriver_AndFreesTheUdpPort()
        {
            Assert.Equal(PxCore.PxVisionError.ErorIniCamera, _Init(_FreePort()));
            Assert.Null(_Camera.CaptureVideo);
            // The no-camera dialog's save: with no driver loaded the address is still checked and kept.
            Assert.True(_Camera.SetIpAddr("127.0.0.2"));
            Assert.Equal("127.0.0.2", _Camera.CameraIpAddress);
            Assert.Equal(PxCore.PxVisionError.ErorIniCamera, _Init(-1, "NoSuchDriver.dll"));
            Assert.Null(_Camera.CaptureVideo);
            Assert.Equal(PxCore.PxVisionError.VisionNoError, _Init());
        }

        /// <summary>
        /// Every message in either direction is a 4-byte BitConverter length followed by that many
        /// bytes. Request 22,0 answers code 22 and 23 Int32 values: index 0 holds 5000000, index 4
        /// the brightness 100 and index 20 the LED power 80. Request 22,1 with 23 values writes
        /// them back (index 4 = 150, index 20 = 60) and answers 22 alone. Request 22,2,1 answers
        /// 22, then sends the encoded frame as a second message.
        /// </summary>
        [Fact]
        public void ServerCamera_ReadsAndSetsParametersAndSendsTheFrame()
        {
            Assert.Equal(PxCore.PxVisionError.VisionNoError, _Init());
            using (var _Client = new TcpClient("127.0.0.1", _ServerPort))
            {
                var _Stream = _Client.GetStream();
                // A ReadTimeout makes a missing reply throw instead of blocking the test.
                _Stream.ReadTimeout = 10000;
                byte[] _Reply = _Ask(_Stream, 22, 0);
                Assert.Equal(22, _Reply[0]);
                Assert.Equal(1 + 23 * 4, _Reply.Length);
                Assert.Equal(5000000, BitConverter.ToInt32(_Reply, 1));
                Assert.Equal(100, BitConverter.ToInt32(_Reply, 1 + 4 * 4));
                Assert.Equal(80, BitConverter.ToInt32(_Reply, 1 + 20 * 4));

                // 2 header bytes plus 23 values of 4 bytes each = 94 bytes.
                var _Set = new byte[2 + 23 * 4];
                _Set[0] = 22;
                _Set[1] = 1;
                int[] _Values = { 5000000, 0, -1, -1, 150, 50, 50, 50, 5, 0, -5, 3, 0, 0, 0, 0, 0, 4600, 1, 1, 60, 0, 1 };
                for (int i = 0; i < _Values.Length; i++)
                    BitConverter.GetBytes(_Values[i]).CopyTo(_Set, 2 + i * 4);
                Assert.Equal(new byte[] { 22 }, _Ask(_Stream, _Set));
                Assert.Equal(150, _Device.MyProperties[PxCamera.BRIGHTNESS][3]);
                Assert.Equal(60, _Camera.PowerLed);

                Assert.Equal(new byte[] { 22 }, _Ask(_Stream, 22, 2, 1));
                var _Frame = new Mat();
                CvInvoke.Imdecode(_Read(_Stream), Emgu.CV.CvEnum.ImreadModes.Color, _Frame);
                Assert.Equal(W, _Frame.Width);
                AssertPixel(_Frame.ToImage<Bgr, byte>(), 40, 30, 40, 80, 200);

                // A failed grab gives reply code 0 and no frame, so the next reply is its own.
                _Device.Stop();
                // Stopping the device makes the grab fail.
                Assert.Equal(new byte[] { 0 }, _Ask(_Stream, 22, 2, 1));
                Assert.Equal(22, _Ask(_Stream, 22, 0)[0]);
            }
        }

        /// <summary>
        /// Writes the length prefix, then the payload, and reads exactly one reply. params lets
        /// callers list the bytes inline.
        /// </summary>
        private static byte[] _Ask(NetworkStream _Stream, params byte[] _Payload)
        {
            _Stream.Write(BitConverter.GetBytes(_Payload.Length), 0, 4);
            _Stream.Write(_Payload, 0, _Payload.Length);
            return _Read(_Stream);
        }

        /// <summary>
        /// Reads the 4-byte length, then exactly that many bytes.
        /// </summary>
        private static byte[] _Read(NetworkStream _Stream)
        {
            byte[] _Head = _ReadExactly(_Stream, 4);
            return _ReadExactly(_Stream, BitConverter.ToInt32(_Head, 0));
        }

        /// <summary>
        /// NetworkStream.Read may return fewer bytes than asked, so the loop runs until _Count
        /// bytes arrive. A return of 0 means the peer closed, and it is raised as an IOException
        /// instead of looping forever.
        /// </summary>
        private static byte[] _ReadExactly(NetworkStream _Stream, int _Count)
        {
            byte[] _Buf = new byte[_Count];
            for (int _Got = 0, _N; _Got < _Count; _Got += _N)
                if ((_N = _Stream.Read(_Buf, _Got, _Count - _Got)) == 0)
                    throw new IOException("closed");
            return _Buf;
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick a free loopback port. The listener is stopped at
        /// once, so the port is free when returned but not held.
        /// </summary>
        private static int _FreePort()
        {
            var _L = new TcpListener(IPAddress.Loopback, 0);
            _L.Start();
            int _Port = ((IPEndPoint)_L.LocalEndpoint).Port;
            _L.Stop();
            return _Port;
        }
    }
}
