using Emgu.CV;
using Emgu.CV.Structure;
using NorreVo;
using PxVisionUtility;
using System;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace PxVisionDirector
{
    /// <summary>
    /// TCP server for the network clients. Every message, both ways, is a 4-byte little-endian
    /// length header followed by that many bytes; a request is kept with its header, so
    /// ReceiveMessage[4] is the command and [5] the sub-operation. One client is served at a time
    /// and its messages are answered one after another by the tool that owns the command.
    /// </summary>
    public class PxEthServer
    {
        /// <summary>
        /// Reply codes of the tools that have no constant of their own.
        /// </summary>
        public enum PxProtocolCode
        {
            PxObjectColorDetector = 18,
            PxMask = 19
        }

        public byte[] ReceiveMessage = new byte[65536];
        public byte[] SendMessage = new byte[65536];
        /// <summary>
        /// Cursor of the command manager: read position in ReceiveMessage, write position in
        /// SendMessage.
        /// </summary>
        public int BufferPointer;
        public PxCommandManager MyCommandManager;
        /// <summary>
        /// Told the name of every command answered; a field so a monitor page can replace it.
        /// </summary>
        public Action<string> CommandReceived;
        public event EventHandler<string> ConnectionTo;
        public event EventHandler<string> DisconnectTo;
        /// <summary>
        /// 0 off, 1 monitor in the main window, 2 monitor window, 3 hidden monitor window. A mode
        /// above 0 starts listening (if not already), 0 stops it.
        /// </summary>
        public int Enable
        {
            get { return _Enable; }
            set
            {
                _Enable = value;
                if (_Enable == 0) Disconnect();
                else if (_Listener == null) _Start();
            }
        }
        private int _Enable;
        public string IpAddress = "127.0.0.1";
        public int Port = 5000;

        private readonly PxDirector MyVisionDirector;
        private TcpListener _Listener;
        private TcpClient _Client;
        internal NetworkStream _Stream;
        internal bool _Replied;
        private int _Received;

        //-----------------------------------------
        public PxEthServer(PxDirector _MyVisionDirector)
        {
            MyVisionDirector = _MyVisionDirector;
            MyCommandManager = new PxCommandManager(this);
        }

        //-----------------------------------------
        /// <summary>
        /// A missing PxEthServer node keeps the defaults (server off). Listening starts here when
        /// Enable is above 0.
        /// </summary>
        public PxCore.PxVisionError LoadConfig(XmlNode _All)
        {
            Disconnect();
            XmlNode Node = _All.SelectSingleNode("PxEthServer");
            if (Node != null)
            {
                try
                {
                    _Enable = int.Parse(PxGeneral.GetElementStringset(Node, "Enable"));
                    IpAddress = PxGeneral.GetElementStringset(Node, "IpAddress");
                    Port = int.Parse(PxGeneral.GetElementStringset(Node, "Port"));
                }
                catch
                {
                    return PxCore.PxVisionError.LoadConfigurationFail;
                }
            }
            if (Enable > 0) return _Start();
            return PxCore.PxVisionError.VisionNoError;
        }

        //-----------------------------------------
        public XmlElement GetCfg(XmlDocument _Doc)
        {
            XmlElement Node = _Doc.CreateElement("PxEthServer");
            Node.SetAttribute("Enable", Enable.ToString());
            Node.SetAttribute("IpAddress", IpAddress);
            Node.SetAttribute("Port", Port.ToString());
            return Node;
        }

        //-----------------------------------------
        /// <summary>
        /// Stops listening and closes the connected client.
        /// </summary>
        public void Disconnect()
        {
            TcpListener l = _Listener;
            _Listener = null;
            try { l?.Stop(); } catch { }
            try { _Client?.Close(); } catch { }
        }

        //-----------------------------------------
        private PxCore.PxVisionError _Start()
        {
            try
            {
                _Listener = new TcpListener(IPAddress.Parse(IpAddress), Port);
                _Listener.Start();
            }
            catch
            {
                _Listener = null;
                return PxCore.PxVisionError.LoadConfigurationFail;
            }
            Thread t = new Thread(_Listen);
            t.IsBackground = true;
            t.Start(_Listener);
            return PxCore.PxVisionError.VisionNoError;
        }

        //-----------------------------------------
        private void _Listen(object _L)
        {
            TcpListener l = (TcpListener)_L;
            while (_Listener == l)
            {
                string Remote;
                try
                {
                    _Client = l.AcceptTcpClient();
                    _Stream = _Client.GetStream();
                    Remote = _Client.Client.RemoteEndPoint.ToString();
                }
                catch
                {
                    return;
                }
                ConnectionTo?.Invoke(this, Remote);
                while (_ReadMessage()) _Dispatch();
                try { _Client.Close(); } catch { }
                DisconnectTo?.Invoke(this, Remote);
            }
        }

        //-----------------------------------------
        /// <summary>
        /// Reads one whole message, header included, into ReceiveMessage; false when the client
        /// has gone.
        /// </summary>
        private bool _ReadMessage()
        {
            Array.Clear(ReceiveMessage, 0, _Received);
            if (!_ReadBytes(0, 4)) return false;
            int n = BitConverter.ToInt32(ReceiveMessage, 0);
            if (n < 0) return false;
            if (n + 8 > ReceiveMessage.Length)
            {
                byte[] b = new byte[n + 8];
                Array.Copy(ReceiveMessage, b, 4);
                ReceiveMessage = b;
            }
            _Received = n + 4;
            return _ReadBytes(4, n);
        }

        private bool _ReadBytes(int Offset, int Count)
        {
            try
            {
                while (Count > 0)
                {
                    int r = _Stream.Read(ReceiveMessage, Offset, Count);
                    if (r <= 0) return false;
                    Offset += r;
                    Count -= r;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        //-----------------------------------------
        /// <summary>
        /// Hands the message to the tool that answers ReceiveMessage[4]. A command nobody answers,
        /// or a handler that fails before replying, gets reply code 0.
        /// </summary>
        private void _Dispatch()
        {
            _Replied = false;
            BufferPointer = 6;
            PxDirector d = MyVisionDirector;
            try
            {
                switch (ReceiveMessage[4])
                {
                    case 1: _Filtering(); break;
                    case 2: d.MySquares.Server(); break;
                    case 3: d.MyHole.Server(); break;
                    case 4: d.MyFindMatch.Server(); break;
                    case 5: d.MyMarkerType1.Server(); break;
                    case 6: d.MyMarkerCircle.Server(); break;
                    case 7: d.MyCrossSection.Server(); break;
                    case 8: d.MyGapCrossSection.Server(); break;
                    case 9: d.MyProbeSinglePoint.Server(); break;
                    case 10: d.MyCalliper.Server(); break;
                    case 11: d.MyProbeLine.Server(); break;
                    case 12: d.MyFitLine.Server(); break;
                    case 13: d.MyFitCircle.Server(); break;
                    case 14: d.MyGrayDetector.Server(); break;
                    case 15: d.MyContrastDetector.Server(); break;
                    case 16: d.MyBrightnessDetector.Server(); break;
                    case 17: d.MyObjectsAreaDetector.Server(); break;
                    case 18: d.MyObjectsColorDetector.Server(); break;
                    case 19: d.MyImageMask.Server(); break;
                    case 20: d.MyBarCodeReader.Server(); break;
                    case 21: d.MyOcrReader.Server(); break;
                    case 22: d.MyServerCamera.Server(); break;
                    case 23: d.MyPxVisionJobs.Server(); break;
                    case 24: d.MyCrossLines.Server(); break;
                    case 25: d.MyProbeAngle.Server(); break;
                    case 26: d.MyGenericLinesDetector.Server(); break;
                    case 27: d.MyGenericCirclesDetector.Server(); break;
                }
            }
            catch (Exception ex)
            {
                CommandReceived?.Invoke("Command " + ReceiveMessage[4] + " Error: " + ex.Message);
            }
            if (_Replied) return;
            SendMessage[4] = 0;
            MyCommandManager.Send(5);
        }

        //-----------------------------------------
        /// <summary>
        /// Command 1: the filter chain of PxCore.MyPxFiltering, fields in the order of the
        /// client's FilterPar; the 12 positions index the default chain order.
        /// </summary>
        private void _Filtering()
        {
            PxFiltering f = MyVisionDirector.MyPxCore.MyPxFiltering;
            PxFiltering.DPxFilter[] Orig = { f.GetGrayImage, f.GetImageContrast, f.GetGammaImage, f.GetGaussianImage, f.GetBlurImage, f.GetMedianBlurImage,
                f.GetErodeImage, f.GetDilateImage, f.GetThresholdImage, f.GetCannyImage, f.GetLaplacianImage, f.GetMorphology };
            PxCommandManager c = MyCommandManager;
            SendMessage[4] = 1;
            if (ReceiveMessage[5] == 1)
            {
                f.GaussianBlur = c.GetInt(); f.Blur = c.GetInt(); f.MedianBlur = c.GetInt(); f.Laplacian = c.GetInt();
                f.Erode = c.GetInt(); f.Dilate = c.GetInt(); f.Gamma = c.GetIntD(10); f.GrayImage = c.GetInt();
                f.ThresholdPtr = c.GetInt(); f.ThreSholdValue = c.GetInt(); f.ThreSholdMaxValue = c.GetInt(); f.AdaptiveParam1 = c.GetInt();
                f.CannyThreShold1 = c.GetInt(); f.CannyThreShold2 = c.GetInt();
                f.Alpha = c.GetIntD(10); f.Beta = c.GetInt(); f.EqualizeHist = c.GetInt();
                f.Morphology = c.GetInt(); f.MorphologySize = c.GetInt(); f.MorphologyIterations = c.GetInt();
                f.ThreSholdRmin = c.GetByte(); f.ThreSholdRmax = c.GetByte(); f.ThreSholdGmin = c.GetByte(); f.ThreSholdGmax = c.GetByte();
                f.ThreSholdBmin = c.GetByte(); f.ThreSholdBmax = c.GetByte(); f.ThreSholdHmin = c.GetByte(); f.ThreSholdHmax = c.GetByte();
                f.ThreSholdSmin = c.GetByte(); f.ThreSholdSmax = c.GetByte(); f.ThreSholdVmin = c.GetByte(); f.ThreSholdVmax = c.GetByte();
                for (int i = 0; i < Orig.Length; i++)
                {
                    f.NewFilterPosition[i] = c.GetByte();
                    f.PxFilterDelegate[i] = Orig[f.NewFilterPosition[i]];
                }
                f.ErodeType = c.GetByte(); f.ErodeAnchor = c.GetByte(); f.DilateType = c.GetByte(); f.DilateAnchor = c.GetByte();
                c.Send(5);
                CommandReceived?.Invoke("Filtering Set Par");
                return;
            }
            if (ReceiveMessage[5] != 0) return;
            BufferPointer = 5;
            c.SetInt(f.GaussianBlur); c.SetInt(f.Blur); c.SetInt(f.MedianBlur); c.SetInt(f.Laplacian);
            c.SetInt(f.Erode); c.SetInt(f.Dilate); c.SetIntD(f.Gamma, 10); c.SetInt(f.GrayImage);
            c.SetInt(f.ThresholdPtr); c.SetInt((int)f.ThreSholdValue); c.SetInt((int)f.ThreSholdMaxValue); c.SetInt(f.AdaptiveParam1);
            c.SetInt((int)f.CannyThreShold1); c.SetInt((int)f.CannyThreShold2);
            c.SetIntD(f.Alpha, 10); c.SetInt(f.Beta); c.SetInt(f.EqualizeHist);
            c.SetInt(f.Morphology); c.SetInt(f.MorphologySize); c.SetInt(f.MorphologyIterations);
            c.SetByte(f.ThreSholdRmin); c.SetByte(f.ThreSholdRmax); c.SetByte(f.ThreSholdGmin); c.SetByte(f.ThreSholdGmax);
            c.SetByte(f.ThreSholdBmin); c.SetByte(f.ThreSholdBmax); c.SetByte((byte)f.ThreSholdHmin); c.SetByte((byte)f.ThreSholdHmax);
            c.SetByte(f.ThreSholdSmin); c.SetByte(f.ThreSholdSmax); c.SetByte(f.ThreSholdVmin); c.SetByte(f.ThreSholdVmax);
            for (int i = 0; i < f.PxFilterDelegate.Length; i++) c.SetByte((byte)Array.IndexOf(Orig, f.PxFilterDelegate[i]));
            c.SetByte((byte)f.ErodeType); c.SetByte((byte)f.ErodeAnchor); c.SetByte((byte)f.DilateType); c.SetByte((byte)f.DilateAnchor);
            c.Send(BufferPointer);
            CommandReceived?.Invoke("Filtering Read Par");
        }
    }

    /// <summary>
    /// Reads the fields of ReceiveMessage and writes those of SendMessage at the server's
    /// BufferPointer: ints 4 bytes little-endian, scaled doubles as int(value * scale), strings
    /// as UTF-8 ending with a 0 byte.
    /// </summary>
    public class PxCommandManager
    {
        private readonly PxEthServer MyServer;

        public PxCommandManager(PxEthServer _MyServer)
        {
            MyServer = _MyServer;
        }

        //-----------------------------------------
        /// <summary>
        /// Sends SendMessage[0..TotalLength) with the header set to the TotalLength - 4 bytes
        /// that follow it.
        /// </summary>
        public void Send(int TotalLength)
        {
            MyServer._Replied = true;
            _Write(MyServer.SendMessage, TotalLength);
        }

        /// <summary>
        /// Sends the image as a PNG message of its own; a null or empty image is a header of 0.
        /// </summary>
        public void PutImage(Mat Image)
        {
            byte[] Data = new byte[0];
            if (Image != null && !Image.IsEmpty) Data = CvInvoke.Imencode(".png", Image);
            byte[] m = new byte[Data.Length + 4];
            Array.Copy(Data, 0, m, 4, Data.Length);
            _Write(m, m.Length);
        }

        private void _Write(byte[] Message, int TotalLength)
        {
            BitConverter.GetBytes(TotalLength - 4).CopyTo(Message, 0);
            try
            {
                MyServer._Stream.Write(Message, 0, TotalLength);
            }
            catch
            {
            }
        }

        //-----------------------------------------
        public int GetInt()
        {
            int v = BitConverter.ToInt32(MyServer.ReceiveMessage, MyServer.BufferPointer);
            MyServer.BufferPointer += 4;
            return v;
        }

        public double GetIntD(int Scale)
        {
            return GetInt() / (double)Scale;
        }

        public byte GetByte()
        {
            return MyServer.ReceiveMessage[MyServer.BufferPointer++];
        }

        public string GetString()
        {
            int Start = MyServer.BufferPointer;
            while (MyServer.ReceiveMessage[MyServer.BufferPointer] != 0) MyServer.BufferPointer++;
            string s = Encoding.UTF8.GetString(MyServer.ReceiveMessage, Start, MyServer.BufferPointer - Start);
            MyServer.BufferPointer++;
            return s;
        }

        /// <summary>
        /// Four ints: X, Y, Width, Height.
        /// </summary>
        public Rectangle ReadCameraRegion()
        {
            int x = GetInt(), y = GetInt(), w = GetInt(), h = GetInt();
            return new Rectangle(x, y, w, h);
        }

        /// <summary>
        /// Three bytes: blue, green, red.
        /// </summary>
        public Bgr ReadColor()
        {
            byte b = GetByte(), g = GetByte(), r = GetByte();
            return new Bgr(b, g, r);
        }

        //-----------------------------------------
        private void _Room(int n)
        {
            if (MyServer.BufferPointer + n > MyServer.SendMessage.Length)
                Array.Resize(ref MyServer.SendMessage, (MyServer.BufferPointer + n) * 2);
        }

        public void SetInt(int Value)
        {
            _Room(4);
            BitConverter.GetBytes(Value).CopyTo(MyServer.SendMessage, MyServer.BufferPointer);
            MyServer.BufferPointer += 4;
        }

        public void SetIntD(double Value, int Scale)
        {
            SetInt((int)(Value * Scale));
        }

        public void SetByte(byte Value)
        {
            _Room(1);
            MyServer.SendMessage[MyServer.BufferPointer++] = Value;
        }

        public void SetString(string Value)
        {
            byte[] b = Encoding.UTF8.GetBytes(Value ?? "");
            _Room(b.Length + 1);
            b.CopyTo(MyServer.SendMessage, MyServer.BufferPointer);
            MyServer.BufferPointer += b.Length;
            MyServer.SendMessage[MyServer.BufferPointer++] = 0;
        }

        //-----------------------------------------
        /// <summary>
        /// Writes a marker result from BufferPointer and, when Send is set, sends the reply:
        /// ok byte, scale factor (x 100000000), centre from the camera centre X/Y, centre in the
        /// image X/Y, angle (x 10), width, height, then with BoundingPoints the start point of
        /// each of the 4 bounding lines as X, Y. A missing frame is written as a failed one.
        /// </summary>
        public void SetFrame(PxDataFrame Frame, PxCore.PxVisionError Error, bool BoundingPoints = false, bool Send = true)
        {
            if (Frame == null) Frame = new PxDataFrame();
            SetByte((byte)(Error == PxCore.PxVisionError.VisionNoError && Frame.AcqOk ? 1 : 0));
            SetIntD(Frame.ScaleFactor, 100000000);
            SetInt((int)Frame.XpixelCenterCameraDistance);
            SetInt((int)Frame.YpixelCenterCameraDistance);
            SetInt((int)Frame.XpixelDistance);
            SetInt((int)Frame.YpixelDistance);
            SetIntD(Frame.Angle, 10);
            SetInt((int)Frame.Width);
            SetInt((int)Frame.Height);
            for (int i = 0; BoundingPoints && i < 4; i++)
            {
                Point p = Frame.BoundingLines != null && i < Frame.BoundingLines.Length ? Frame.BoundingLines[i].P1 : Point.Empty;
                SetInt(p.X);
                SetInt(p.Y);
            }
            if (Send) this.Send(MyServer.BufferPointer);
        }
    }
}
