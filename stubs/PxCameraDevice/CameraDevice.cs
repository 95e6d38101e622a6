// Stand-in for the network camera (a device, not part of the project) that PxPlusCamera's
// PxVideoCapture drives: it answers the driver's TCP commands and sends each grabbed frame, read
// from an image file, as JPEG over UDP in the driver's datagram format.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using OpenCvSharp;

namespace PxCameraDevice
{
    /// <summary>
    /// Listens on MyIpAddress:MyTcpPort. A command is one code byte and its little-endian int32s
    /// or bytes; each answer starts with 1 (OK) or 2 (ERROR). A GRAB is answered on TCP, then the
    /// frame goes by UDP to the client's address, port 9000 + the last octet of MyIpAddress: 12-byte
    /// headers, byte[1] bit 0x02 on the closing datagram, whose last 4 bytes hold the total
    /// datagram bytes of the frame minus 4.
    /// </summary>
    public class CameraDevice
    {
        private const int START_UDP_PORT = 9000;
        private const int HEADER = 12;
        private const int CHUNK = 4000;
        private const byte END_OF_FRAME = 0x02;
        private const byte OK = 1;
        private const byte ERROR = 2;

        /// <summary>
        /// Command code and the number of bytes that follow it.
        /// </summary>
        private static readonly Dictionary<byte, int> _ArgLen = new Dictionary<byte, int>
        {
            { 0, 0 }, { 1, 0 }, { 2, 0 }, { 3, 8 }, { 4, 2 }, { 5, 4 }, { 6, 8 }, { 7, 0 }, { 8, 0 }, { 9, 0 }, { 10, 8 }, { 12, 0 }
        };

        public string MyIpAddress;
        public int MyTcpPort;
        public string MyImagePath;
        public int MyVersion = 123;
        public int MyJpegQuality = 95;
        public int MyWidth, MyHeight;
        public List<int[]> MyResolutions = new List<int[]>();
        public bool MyStarted;
        public byte MyLedStatus, MyLedPower;
        public int MyGrabs;

        /// <summary>
        /// Capture properties by the ids PxCamera sends: {min, max, default, value}. When empty,
        /// CAPPROPRANGE answers ERROR.
        /// </summary>
        public Dictionary<int, int[]> MyProperties = new Dictionary<int, int[]>
        {
            { 26, new[] { 0, 255, 128, 128 } }, { 27, new[] { 0, 100, 50, 50 } }, { 31, new[] { 0, 100, 50, 50 } },
            { 30, new[] { -10, 10, 0, 0 } }, { 32, new[] { 0, 100, 50, 50 } }, { 33, new[] { 0, 10, 5, 5 } },
            { 25, new[] { 0, 200, 0, 0 } }, { 4, new[] { -11, 0, -5, -5 } }, { 2, new[] { 0, 3, 3, 3 } },
            { 28, new[] { 0, 100, 0, 0 } }, { 34, new[] { 3000, 6500, 4600, 4600 } }, { 35, new[] { 0, 1, 1, 1 } },
            { 6, new[] { 0, 255, 0, 0 } }, { 8, new[] { 0, 1, 0, 0 } }, { 29, new[] { 0, 2, 0, 0 } }
        };

        private Socket _Listener;
        private Thread _AcceptThread;
        private List<Thread> _Clients = new List<Thread>();
        private volatile bool _Stop;
        private byte[] _Jpeg;

        public CameraDevice(string IpAddress, int TcpPort, string ImagePath)
        {
            MyIpAddress = IpAddress;
            MyTcpPort = TcpPort;
            MyImagePath = ImagePath;
        }

        /// <summary>
        /// Binds the TCP port (0 picks a free one, stored back in MyTcpPort) and starts accepting.
        /// The resolutions offered are the image's own size and half of it.
        /// </summary>
        public void Start()
        {
            using (Mat _Img = Cv2.ImRead(MyImagePath, ImreadModes.Color))
            {
                MyWidth = _Img.Empty() ? 640 : _Img.Cols;
                MyHeight = _Img.Empty() ? 480 : _Img.Rows;
            }
            MyResolutions.Add(new[] { MyWidth, MyHeight });
            MyResolutions.Add(new[] { MyWidth / 2, MyHeight / 2 });
            _Listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _Listener.Bind(new IPEndPoint(IPAddress.Parse(MyIpAddress), MyTcpPort));
            _Listener.Listen(4);
            MyTcpPort = ((IPEndPoint)_Listener.LocalEndPoint).Port;
            _AcceptThread = new Thread(_Accept) { IsBackground = true };
            _AcceptThread.Start();
        }

        public void Stop()
        {
            _Stop = true;
            _AcceptThread?.Join(2000);
            lock (_Clients)
                foreach (var _T in _Clients)
                    _T.Join(2000);
            _Listener?.Close();
        }

        private void _Accept()
        {
            while (!_Stop)
            {
                try
                {
                    if (!_Listener.Poll(100000, SelectMode.SelectRead))
                        continue;
                    Socket _Client = _Listener.Accept();
                    var _T = new Thread(() => _Serve(_Client)) { IsBackground = true };
                    lock (_Clients)
                        _Clients.Add(_T);
                    _T.Start();
                }
                catch (SocketException)
                {
                }
            }
        }

        private void _Serve(Socket _Client)
        {
            try
            {
                while (!_Stop)
                {
                    byte[] _Code = _Receive(_Client, 1);
                    if (_Code == null)
                        break;
                    if (!_ArgLen.TryGetValue(_Code[0], out int _Len))
                    {
                        _Client.Send(new[] { ERROR });
                        continue;
                    }
                    byte[] _Args = _Receive(_Client, _Len);
                    if (_Args == null)
                        break;
                    byte[] _Answer;
                    lock (this)
                        _Answer = _Command(_Code[0], _Args);
                    _Client.Send(_Answer);
                    if (_Code[0] == 0)
                        break;
                    if (_Code[0] == 1 && _Answer[0] == OK)
                        _SendFrame(_Client);
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            _Client.Close();
        }

        private byte[] _Receive(Socket _Client, int _Count)
        {
            byte[] _Buf = new byte[_Count];
            int _Got = 0;
            while (_Got < _Count)
            {
                if (_Stop)
                    return null;
                if (!_Client.Poll(100000, SelectMode.SelectRead))
                    continue;
                int _Read = _Client.Receive(_Buf, _Got, _Count - _Got, SocketFlags.None);
                if (_Read == 0)
                    return null;
                _Got += _Read;
            }
            return _Buf;
        }

        private byte[] _Command(byte _Code, byte[] _Args)
        {
            int[] _Prop;
            var _Out = new List<byte> { OK };
            switch (_Code)
            {
                case 0:
                    MyStarted = false;
                    break;
                case 1:
                    _Jpeg = MyStarted ? _Frame() : null;
                    if (_Jpeg == null)
                        return new[] { ERROR };
                    MyGrabs++;
                    break;
                case 2:
                    MyStarted = true;
                    break;
                case 3:
                    if (_Int(_Args, 0) <= 0 || _Int(_Args, 4) <= 0)
                        return new[] { ERROR };
                    MyWidth = _Int(_Args, 0);
                    MyHeight = _Int(_Args, 4);
                    break;
                case 4:
                    MyLedStatus = _Args[0];
                    MyLedPower = _Args[1];
                    break;
                case 5:
                    if (!MyProperties.TryGetValue(_Int(_Args, 0), out _Prop))
                        return new byte[] { ERROR, 0, 0, 0, 0 };
                    _Out.AddRange(BitConverter.GetBytes(_Prop[3]));
                    break;
                case 6:
                    if (!MyProperties.TryGetValue(_Int(_Args, 0), out _Prop) || _Int(_Args, 4) < _Prop[0] || _Int(_Args, 4) > _Prop[1])
                        return new[] { ERROR };
                    _Prop[3] = _Int(_Args, 4);
                    break;
                case 7:
                    foreach (var _Res in MyResolutions)
                    {
                        _Out.AddRange(BitConverter.GetBytes(_Res[0]));
                        _Out.AddRange(BitConverter.GetBytes(_Res[1]));
                    }
                    break;
                case 9:
                    if (MyProperties.Count == 0)
                        return new[] { ERROR };
                    foreach (var _P in MyProperties)
                        foreach (int _V in new[] { _P.Key, _P.Value[0], _P.Value[1], _P.Value[2] })
                            _Out.AddRange(BitConverter.GetBytes(_V));
                    break;
                case 12:
                    _Out.AddRange(BitConverter.GetBytes(MyVersion));
                    break;
            }
            return _Out.ToArray();
        }

        private static int _Int(byte[] _Buf, int _At)
        {
            return BitConverter.ToInt32(_Buf, _At);
        }

        /// <summary>
        /// The image file as it is now, resized to the current resolution and JPEG-encoded; null
        /// when the file cannot be read.
        /// </summary>
        private byte[] _Frame()
        {
            using (Mat _Img = Cv2.ImRead(MyImagePath, ImreadModes.Color))
            using (Mat _Sized = new Mat())
            {
                if (_Img.Empty())
                    return null;
                Cv2.Resize(_Img, _Sized, new Size(MyWidth, MyHeight));
                Cv2.ImEncode(".jpg", _Sized, out byte[] _Buf, new ImageEncodingParam(ImwriteFlags.JpegQuality, MyJpegQuality));
                return _Buf;
            }
        }

        private void _SendFrame(Socket _Client)
        {
            var _To = new IPEndPoint(((IPEndPoint)_Client.RemoteEndPoint).Address, START_UDP_PORT + int.Parse(MyIpAddress.Split('.')[3]));
            using (var _Udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                int _Sent = 0, _Index = 0;
                for (int _Off = 0; _Off < _Jpeg.Length; _Off += CHUNK, _Index++)
                {
                    int _N = Math.Min(CHUNK, _Jpeg.Length - _Off);
                    byte[] _Data = _Header(HEADER + _N, 0, _Index, _Off);
                    Array.Copy(_Jpeg, _Off, _Data, HEADER, _N);
                    _Udp.SendTo(_Data, _To);
                    _Sent += _Data.Length;
                    if (_Index % 8 == 7)
                        Thread.Sleep(1);
                }
                _Udp.SendTo(_Header(HEADER, END_OF_FRAME, _Index, _Sent + HEADER - 4), _To);
            }
        }

        /// <summary>
        /// [0] frame number, [1] control bits, [2..3] datagram index, [4..7] JPEG length, [8..11]
        /// payload offset (on the closing datagram: the length check).
        /// </summary>
        private byte[] _Header(int _Size, byte _Ctrl, int _Index, int _Last)
        {
            byte[] _Data = new byte[_Size];
            _Data[0] = (byte)MyGrabs;
            _Data[1] = _Ctrl;
            BitConverter.GetBytes((ushort)_Index).CopyTo(_Data, 2);
            BitConverter.GetBytes(_Jpeg.Length).CopyTo(_Data, 4);
            BitConverter.GetBytes(_Last).CopyTo(_Data, 8);
            return _Data;
        }
    }
}
