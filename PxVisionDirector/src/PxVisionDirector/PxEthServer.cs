/*
 * Runs a TCP server that answers vision clients one message at a time on a background listener
 * thread. Enable, LoadConfig and Disconnect start and stop the listener. _Listen accepts one
 * client, reads each framed message into ReceiveMessage and hands it to _Dispatch, which calls the
 * Server method of the tool that owns the command byte. Handlers share the server's buffers and
 * its single BufferPointer through PxCommandManager: they read request fields from offset 6 and
 * write reply fields after the reply code at SendMessage[4]. A request that no handler answers
 * gets a 5-byte reply with code Error.
 */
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
            /// <summary>
            /// Cast to byte, these values are the case labels in _Dispatch for the color detector
            /// and the mask tool.
            /// </summary>
            PxObjectColorDetector = 18,
            PxMask = 19
        }

        /// <summary>
        /// _ReadMessage replaces this array when a message does not fit, so code should read the
        /// field again rather than keep a reference to an older array.
        /// </summary>
        public byte[] ReceiveMessage = new byte[65536];
        /// <summary>
        /// PxCommandManager._Room enlarges this array, and each send overwrites bytes 0..3 with the
        /// length header.
        /// </summary>
        public byte[] SendMessage = new byte[65536];
        /// <summary>
        /// Cursor of the command manager: read position in ReceiveMessage, write position in
        /// SendMessage.
        /// </summary>
        public int BufferPointer;
        /// <summary>
        /// Created with this server, so its Get and Set calls work on this server's buffers and
        /// BufferPointer.
        /// </summary>
        public PxCommandManager MyCommandManager;
        /// <summary>
        /// Told the name of every command answered; a field so a monitor page can replace it.
        /// </summary>
        public Action<string> CommandReceived;
        /// <summary>
        /// Raised on the listener thread with the client's remote end point text right after
        /// accept; DisconnectTo is raised after that client's session ends.
        /// </summary>
        public event EventHandler<string> ConnectionTo;
        public event EventHandler<string> DisconnectTo;
        /// <summary>
        /// 0 off, 1 monitor in the main window, 2 monitor window, 3 hidden monitor window. A mode
        /// above 0 starts listening (if not already), 0 stops it.
        /// </summary>
        public int Enable
        {
            get { return _Enable; }
            // A nonzero mode while already listening only changes the value; 0 stops the listener
            // and closes the client through Disconnect.
            set
            {
                _Enable = value;
                if (_Enable == 0) Disconnect();
                else if (_Listener == null) _Start();
            }
        }
        /// <summary>
        /// LoadConfig writes this field directly, so the listener is not started before IpAddress
        /// and Port are loaded.
        /// </summary>
        private int _Enable;
        public string IpAddress = "127.0.0.1";
        public int Port = 5000;

        private readonly PxDirector MyVisionDirector;
        /// <summary>
        /// Set to null to tell the _Listen thread of that listener to stop; _Listen compares it by
        /// reference.
        /// </summary>
        private TcpListener _Listener;
        private TcpClient _Client;
        internal NetworkStream _Stream;
        /// <summary>
        /// PxCommandManager.Send sets it; _Dispatch clears it before each message and sends the
        /// Error reply when it is still false afterwards.
        /// </summary>
        internal bool _Replied;
        /// <summary>
        /// Length, header included, of the previous message, so _ReadMessage zeroes only those
        /// bytes before the next read.
        /// </summary>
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
            // Stops any running listener and client first, so the listener started below does not
            // compete with an old one for the port.
            Disconnect();
            XmlNode Node = _All.SelectSingleNode("PxEthServer");
            if (Node != null)
            {
                try
                {
                    // A parse failure returns LoadConfigurationFail with the values read before it
                    // kept and with the listener still stopped.
                    _Enable = int.Parse(PxGeneral.GetElementStringset(Node, "Enable"));
                    IpAddress = PxGeneral.GetElementStringset(Node, "IpAddress");
                    Port = int.Parse(PxGeneral.GetElementStringset(Node, "Port"));
                }
                catch
                {
                    return PxCore.PxVisionError.LoadConfigurationFail;
                }
            }
            // Enable reads _Enable, so a node with Enable 0, or no node with the default 0, leaves
            // the server stopped.
            if (Enable > 0) return _Start();
            return PxCore.PxVisionError.VisionNoError;
        }

        //-----------------------------------------
        public XmlElement GetCfg(XmlDocument _Doc)
        {
            // Writes the current values, including the live Enable mode, as attributes of one
            // PxEthServer element.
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
            // The field is cleared before Stop so the _Listen loop sees its listener is no longer
            // current; Stop makes the blocked AcceptTcpClient throw, which ends that thread.
            TcpListener _Old = _Listener;
            _Listener = null;
            try { _Old?.Stop(); } catch { }
            // Closing the client makes the pending read in _ReadBytes fail, so the message loop in
            // _Listen ends and DisconnectTo is raised.
            try { _Client?.Close(); } catch { }
        }

        //-----------------------------------------
        private PxCore.PxVisionError _Start()
        {
            try
            {
                // IpAddress must be a literal address; a bad address or a port already in use
                // lands in the catch and leaves the server not listening.
                _Listener = new TcpListener(IPAddress.Parse(IpAddress), Port);
                _Listener.Start();
            }
            catch
            {
                _Listener = null;
                return PxCore.PxVisionError.LoadConfigurationFail;
            }
            // The thread gets its own listener, so a thread from an earlier start ends once that
            // listener is stopped or replaced.
            Thread _Thread = new Thread(_Listen);
            _Thread.IsBackground = true;
            _Thread.Start(_Listener);
            return PxCore.PxVisionError.VisionNoError;
        }

        //-----------------------------------------
        private void _Listen(object _L)
        {
            TcpListener _Own = (TcpListener)_L;
            // Runs until Disconnect or a new _Start replaces _Listener; while a client is served,
            // no other client is accepted.
            while (_Listener == _Own)
            {
                string Remote;
                try
                {
                    _Client = _Own.AcceptTcpClient();
                    _Stream = _Client.GetStream();
                    Remote = _Client.Client.RemoteEndPoint.ToString();
                }
                catch
                {
                    // Accept fails once the listener is stopped, which ends this thread.
                    return;
                }
                // Messages are dispatched on this thread, so the tools' Server methods and the
                // events run off the thread that set Enable.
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
            // Zeroing the previous message makes fields read past the end of a shorter request
            // come back as 0 instead of stale bytes; e.g. after a 40-byte message and a 12-byte
            // one, bytes 12..39 are 0.
            Array.Clear(ReceiveMessage, 0, _Received);
            if (!_ReadBytes(0, 4)) return false;
            int _Length = BitConverter.ToInt32(ReceiveMessage, 0);
            // A negative length ends the session like a closed connection.
            if (_Length < 0) return false;
            // Leaves room for header, body and 4 spare zero bytes: a length of 70000 gives a
            // 70008-byte array. The 4 header bytes already read are copied over.
            if (_Length + 8 > ReceiveMessage.Length)
            {
                byte[] _Bigger = new byte[_Length + 8];
                Array.Copy(ReceiveMessage, _Bigger, 4);
                ReceiveMessage = _Bigger;
            }
            // The body follows the header in the buffer, so ReceiveMessage[4] is the first body
            // byte.
            _Received = _Length + 4;
            return _ReadBytes(4, _Length);
        }

        private bool _ReadBytes(int Offset, int Count)
        {
            try
            {
                while (Count > 0)
                {
                    int _Read = _Stream.Read(ReceiveMessage, Offset, Count);
                    // Zero bytes from Read means the client closed; like an exception, it returns
                    // false and ends the session.
                    if (_Read <= 0) return false;
                    Offset += _Read;
                    Count -= _Read;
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
            // Request fields start after the header, the command and the sub-operation bytes; a
            // handler that writes reply fields must move BufferPointer to 5 first, as _Filtering
            // does.
            BufferPointer = 6;
            PxDirector _Director = MyVisionDirector;
            try
            {
                // A command byte with no case leaves _Replied false and gets the Error reply
                // below.
                switch (ReceiveMessage[4])
                {
                    case 1: _Filtering(); break;
                    case (byte)PxCommand.MainCommand.RetAsquare: _Director.MySquares.Server(); break;
                    case 3: _Director.MyHole.Server(); break;
                    case 4: _Director.MyFindMatch.Server(); break;
                    case 5: _Director.MyMarkerType1.Server(); break;
                    case 6: _Director.MyMarkerCircle.Server(); break;
                    case 7: _Director.MyCrossSection.Server(); break;
                    case 8: _Director.MyGapCrossSection.Server(); break;
                    case 9: _Director.MyProbeSinglePoint.Server(); break;
                    case 10: _Director.MyCalliper.Server(); break;
                    case 11: _Director.MyProbeLine.Server(); break;
                    case 12: _Director.MyFitLine.Server(); break;
                    case 13: _Director.MyFitCircle.Server(); break;
                    case (byte)typeCommand.GrayDetector: _Director.MyGrayDetector.Server(); break;
                    case 15: _Director.MyContrastDetector.Server(); break;
                    case 16: _Director.MyBrightnessDetector.Server(); break;
                    case (byte)PxCommand.MainCommand.RetObjArDet: _Director.MyObjectsAreaDetector.Server(); break;
                    case (byte)PxProtocolCode.PxObjectColorDetector: _Director.MyObjectsColorDetector.Server(); break;
                    case (byte)PxProtocolCode.PxMask: _Director.MyImageMask.Server(); break;
                    case (byte)typeCommand.BarCodeReader: _Director.MyBarCodeReader.Server(); break;
                    case 21: _Director.MyOcrReader.Server(); break;
                    case 22: _Director.MyServerCamera.Server(); break;
                    case 23: _Director.MyPxVisionJobs.Server(); break;
                    case 24: _Director.MyCrossLines.Server(); break;
                    case 25: _Director.MyProbeAngle.Server(); break;
                    case (byte)PxConstants.Protocolie.PxGenericLinesDetector: _Director.MyGenericLinesDetector.Server(); break;
                    case (byte)PxConstants.Protocolie.PxGenericCirclesDetector: _Director.MyGenericCirclesDetector.Server(); break;
                }
            }
            catch (Exception ex)
            {
                // The exception text goes to CommandReceived; the client still gets the Error
                // reply unless the handler sent its reply before throwing.
                CommandReceived?.Invoke("Command " + ReceiveMessage[4] + " Error: " + ex.Message);
            }
            if (_Replied) return;
            // Header plus one code byte; Send writes 1 into the header.
            SendMessage[4] = (byte)PxCommand.MainCommand.Error;
            MyCommandManager.Send(5);
        }

        //-----------------------------------------
        /// <summary>
        /// Command 1: the filter chain of PxCore.MyPxFiltering, fields in the order of the
        /// client's FilterPar; the 12 positions index the default chain order.
        /// </summary>
        private void _Filtering()
        {
            // Orig holds the filters in the default order; for each of the 12 chain slots the
            // client sends an index into this array.
            PxFiltering _Filter = MyVisionDirector.MyPxCore.MyPxFiltering;
            PxFiltering.DPxFilter[] Orig = { _Filter.GetGrayImage, _Filter.GetImageContrast, _Filter.GetGammaImage, _Filter.GetGaussianImage, _Filter.GetBlurImage, _Filter.GetMedianBlurImage,
                _Filter.GetErodeImage, _Filter.GetDilateImage, _Filter.GetThresholdImage, _Filter.GetCannyImage, _Filter.GetLaplacianImage, _Filter.GetMorphology };
            PxCommandManager _Manager = MyCommandManager;
            // Reply code 1 echoes the command in both branches.
            SendMessage[4] = 1;
            if (ReceiveMessage[5] == (byte)PxCommand.ParameterMode.SetParameter)
            {
                // Field order must match the client exactly; Gamma and Alpha travel as int tenths,
                // so 15 arrives as 1.5.
                _Filter.GaussianBlur = _Manager.GetInt(); _Filter.Blur = _Manager.GetInt(); _Filter.MedianBlur = _Manager.GetInt(); _Filter.Laplacian = _Manager.GetInt();
                _Filter.Erode = _Manager.GetInt(); _Filter.Dilate = _Manager.GetInt(); _Filter.Gamma = _Manager.GetIntD(10); _Filter.GrayImage = _Manager.GetInt();
                _Filter.ThresholdPtr = _Manager.GetInt(); _Filter.ThreSholdValue = _Manager.GetInt(); _Filter.ThreSholdMaxValue = _Manager.GetInt(); _Filter.AdaptiveParam1 = _Manager.GetInt();
                _Filter.CannyThreShold1 = _Manager.GetInt(); _Filter.CannyThreShold2 = _Manager.GetInt();
                _Filter.Alpha = _Manager.GetIntD(10); _Filter.Beta = _Manager.GetInt(); _Filter.EqualizeHist = _Manager.GetInt();
                _Filter.Morphology = _Manager.GetInt(); _Filter.MorphologySize = _Manager.GetInt(); _Filter.MorphologyIterations = _Manager.GetInt();
                _Filter.ThreSholdRmin = _Manager.GetByte(); _Filter.ThreSholdRmax = _Manager.GetByte(); _Filter.ThreSholdGmin = _Manager.GetByte(); _Filter.ThreSholdGmax = _Manager.GetByte();
                _Filter.ThreSholdBmin = _Manager.GetByte(); _Filter.ThreSholdBmax = _Manager.GetByte(); _Filter.ThreSholdHmin = _Manager.GetByte(); _Filter.ThreSholdHmax = _Manager.GetByte();
                _Filter.ThreSholdSmin = _Manager.GetByte(); _Filter.ThreSholdSmax = _Manager.GetByte(); _Filter.ThreSholdVmin = _Manager.GetByte(); _Filter.ThreSholdVmax = _Manager.GetByte();
                // Each slot byte picks a filter from Orig: bytes 1, 0 in the first two slots run
                // contrast before gray. A byte above 11 throws, which _Dispatch catches and
                // answers with Error, leaving the fields and slots set before it already changed.
                for (int i = 0; i < Orig.Length; i++)
                {
                    _Filter.NewFilterPosition[i] = _Manager.GetByte();
                    _Filter.PxFilterDelegate[i] = Orig[_Filter.NewFilterPosition[i]];
                }
                _Filter.ErodeType = _Manager.GetByte(); _Filter.ErodeAnchor = _Manager.GetByte(); _Filter.DilateType = _Manager.GetByte(); _Filter.DilateAnchor = _Manager.GetByte();
                // The Set reply carries only the code byte.
                _Manager.Send(5);
                CommandReceived?.Invoke("Filtering Set Par");
                return;
            }
            // Any other sub-operation returns without a reply, so _Dispatch sends Error.
            if (ReceiveMessage[5] != (byte)PxCommand.ParameterMode.ReadParameter) return;
            // The cursor was left at the read position; reply fields start right after the reply
            // code.
            BufferPointer = 5;
            _Manager.SetInt(_Filter.GaussianBlur); _Manager.SetInt(_Filter.Blur); _Manager.SetInt(_Filter.MedianBlur); _Manager.SetInt(_Filter.Laplacian);
            _Manager.SetInt(_Filter.Erode); _Manager.SetInt(_Filter.Dilate); _Manager.SetIntD(_Filter.Gamma, 10); _Manager.SetInt(_Filter.GrayImage);
            _Manager.SetInt(_Filter.ThresholdPtr); _Manager.SetInt((int)_Filter.ThreSholdValue); _Manager.SetInt((int)_Filter.ThreSholdMaxValue); _Manager.SetInt(_Filter.AdaptiveParam1);
            _Manager.SetInt((int)_Filter.CannyThreShold1); _Manager.SetInt((int)_Filter.CannyThreShold2);
            _Manager.SetIntD(_Filter.Alpha, 10); _Manager.SetInt(_Filter.Beta); _Manager.SetInt(_Filter.EqualizeHist);
            _Manager.SetInt(_Filter.Morphology); _Manager.SetInt(_Filter.MorphologySize); _Manager.SetInt(_Filter.MorphologyIterations);
            _Manager.SetByte(_Filter.ThreSholdRmin); _Manager.SetByte(_Filter.ThreSholdRmax); _Manager.SetByte(_Filter.ThreSholdGmin); _Manager.SetByte(_Filter.ThreSholdGmax);
            _Manager.SetByte(_Filter.ThreSholdBmin); _Manager.SetByte(_Filter.ThreSholdBmax); _Manager.SetByte((byte)_Filter.ThreSholdHmin); _Manager.SetByte((byte)_Filter.ThreSholdHmax);
            _Manager.SetByte(_Filter.ThreSholdSmin); _Manager.SetByte(_Filter.ThreSholdSmax); _Manager.SetByte(_Filter.ThreSholdVmin); _Manager.SetByte(_Filter.ThreSholdVmax);
            // Each slot is sent as its index in Orig; a delegate not found gives -1, which goes
            // out as 255.
            for (int i = 0; i < _Filter.PxFilterDelegate.Length; i++) _Manager.SetByte((byte)Array.IndexOf(Orig, _Filter.PxFilterDelegate[i]));
            _Manager.SetByte((byte)_Filter.ErodeType); _Manager.SetByte((byte)_Filter.ErodeAnchor); _Manager.SetByte((byte)_Filter.DilateType); _Manager.SetByte((byte)_Filter.DilateAnchor);
            // BufferPointer now equals the whole reply length, header included.
            _Manager.Send(BufferPointer);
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
            // Marked as replied before writing, so a failed write still counts as the reply and
            // _Dispatch sends nothing more.
            MyServer._Replied = true;
            _Write(MyServer.SendMessage, TotalLength);
        }

        /// <summary>
        /// Sends the image as a PNG message of its own; a null or empty image is a header of 0.
        /// </summary>
        public void PutImage(Mat Image)
        {
            // Encodes to PNG; a null or empty image goes out as a 4-byte header holding 0.
            byte[] Data = new byte[0];
            if (Image != null && !Image.IsEmpty) Data = CvInvoke.Imencode(".png", Image);
            byte[] _Message = new byte[Data.Length + 4];
            Array.Copy(Data, 0, _Message, 4, Data.Length);
            _Write(_Message, _Message.Length);
        }

        private void _Write(byte[] Message, int TotalLength)
        {
            // The header is written into the caller's own buffer, over bytes 0..3, as TotalLength
            // - 4.
            BitConverter.GetBytes(TotalLength - 4).CopyTo(Message, 0);
            try
            {
                // Write errors are swallowed, and the caller gets no sign of them.
                MyServer._Stream.Write(Message, 0, TotalLength);
            }
            catch
            {
            }
        }

        //-----------------------------------------
        public int GetInt()
        {
            // Reads at BufferPointer and moves it 4 bytes forward; a read past the message end
            // returns the zeros left by _ReadMessage.
            int _Value = BitConverter.ToInt32(MyServer.ReceiveMessage, MyServer.BufferPointer);
            MyServer.BufferPointer += 4;
            return _Value;
        }

        /// <summary>
        /// Inverse of SetIntD: 15 with scale 10 gives 1.5.
        /// </summary>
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
            // Reads up to the next 0 byte and leaves the cursor after it; an empty field is a
            // single 0.
            int Start = MyServer.BufferPointer;
            while (MyServer.ReceiveMessage[MyServer.BufferPointer] != 0) MyServer.BufferPointer++;
            string _Text = Encoding.UTF8.GetString(MyServer.ReceiveMessage, Start, MyServer.BufferPointer - Start);
            MyServer.BufferPointer++;
            return _Text;
        }

        /// <summary>
        /// Four ints: X, Y, Width, Height.
        /// </summary>
        public Rectangle ReadCameraRegion()
        {
            int _X = GetInt(), _Y = GetInt(), _Width = GetInt(), _Height = GetInt();
            return new Rectangle(_X, _Y, _Width, _Height);
        }

        /// <summary>
        /// Three bytes: blue, green, red.
        /// </summary>
        public Bgr ReadColor()
        {
            byte _Blue = GetByte(), _Green = GetByte(), _Red = GetByte();
            return new Bgr(_Blue, _Green, _Red);
        }

        //-----------------------------------------
        private void _Room(int n)
        {
            // Grows to twice the size needed: with the cursor at 65534 and 4 more bytes,
            // SendMessage becomes 131076 bytes long.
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
            // Null goes as an empty string, a single 0 byte.
            byte[] _Bytes = Encoding.UTF8.GetBytes(Value ?? "");
            _Room(_Bytes.Length + 1);
            _Bytes.CopyTo(MyServer.SendMessage, MyServer.BufferPointer);
            MyServer.BufferPointer += _Bytes.Length;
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
            // 1 only when there is no error and the frame reports AcqOk.
            SetByte((byte)(Error == PxCore.PxVisionError.VisionNoError && Frame.AcqOk ? 1 : 0));
            // The cast truncates: 0.0125 goes out as 1250000.
            SetIntD(Frame.ScaleFactor, 100000000);
            SetInt((int)Frame.XpixelCenterCameraDistance);
            SetInt((int)Frame.YpixelCenterCameraDistance);
            SetInt((int)Frame.XpixelDistance);
            SetInt((int)Frame.YpixelDistance);
            // 12.34 goes out as 123.
            SetIntD(Frame.Angle, 10);
            SetInt((int)Frame.Width);
            SetInt((int)Frame.Height);
            // Without BoundingPoints the fields take 33 bytes, with them 65; lines missing or
            // fewer than 4 give 0, 0.
            for (int i = 0; BoundingPoints && i < 4; i++)
            {
                Point _Point = Frame.BoundingLines != null && i < Frame.BoundingLines.Length ? Frame.BoundingLines[i].P1 : Point.Empty;
                SetInt(_Point.X);
                SetInt(_Point.Y);
            }
            // Send uses the cursor as total length, so BufferPointer must have been at 5 before
            // the first field.
            if (Send) this.Send(MyServer.BufferPointer);
        }
    }
}
