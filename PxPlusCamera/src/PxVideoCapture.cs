/*
 * Drives a networked camera over two sockets: a TCP connection carries one-byte command codes with
 * little-endian integer arguments and short status replies, and a UDP listener collects the image
 * datagrams that each grab produces. The startup order is Load, then InitCamera, which binds UDP,
 * connects TCP, picks the largest resolution, sends the current frame size and starts streaming.
 * Grab sends a grab command and polls a status field that the UDP receive loop sets once a frame's
 * datagrams are complete and their length check passes. The loop then leaves the joined bytes in
 * _Data, which Grab or Retrieve decodes with OpenCV. Dispose sets the flag that stops the receive
 * loop, closes the UDP socket and sends a disconnect command.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Emgu.CV;
using Emgu.CV.CvEnum;
using PxCameraManager;

namespace PxPlusCamera
{
    public class PxVideoCapture : PxCamera.IPxCamera
    {

        // CODE:    NOTE
        //          0       DISCONNECT
        //          1       GRAB
        //          2       STARTCAMERA
        //          3       SETRESOLUTION
        //          4       PUTLED
        //          5       GETCAP
        //          6       SETCAP
        //          7       GETRESOLUTIONS
        //          8       ABORTGRAB
        //          9       CAPPROPRANGE
        //          10      SETIPADDR
        //          11      RESERVED
        //          12      READCAMERAVERSION

        //          ANSWER:
        //          1      OK
        //          2      ERROR


        private PxCamera MyCamera;

        /// <summary>
        /// Buffer pool limits: 3000 datagram slots of 5000 bytes each, so one frame can span at
        /// most 3000 datagrams. TIMEOUT_GRAB counts one-millisecond polling sleeps, and
        /// MAX_GRAB_ERROR caps the retries for one image.
        /// </summary>
        private const int MAX_LIST_FRAME = 3000;
        private const int MAX_BYTE_FROM_FRAME = 5000;
        private const int TIMEOUT_GRAB = 30000;
        private const int MAX_TOTAL_BYTES = 4200000;
        private const int MAX_GRAB_ERROR = 5;
        /// <summary>
        /// Values of _Grabbed, which moves from GRAB_START to GRAB_OK or GRAB_ERROR when the
        /// receive loop ends a frame.
        /// </summary>
        private const int GRAB_START = 0;         //24/02/22
        private const int GRAB_OK = 1;            //24/02/22
        private const int GRAB_ERROR = 2;         //24/02/22

        /// <summary>
        /// Command codes written as the first byte of every TCP message, matching the table above;
        /// ERROR and OK are the first byte of a reply.
        /// </summary>
        private const byte DISCONNECT = 0;
        private const byte GRAB = 1;
        private const byte STARTCAMERA = 2;
        private const int SETRESOLUTION = 3;
        private const int PUTLED = 4;
        private const int GETCAP = 5;
        private const int SETCAP = 6;
        private const int GETRESOLUTIONS = 7;
        private const int ABORTGRAB = 8;
        private const int CAPPROPRANGE = 9;
        private const int SETIPADDR = 10;
        private const int RESERVED = 11;
        private const int READCAMERAVERSION = 12;
        private const byte ERROR = 2;
        private const byte OK = 1;

        /// <summary>
        /// _ServerUdp receives the image datagrams and _ServerTcpIp carries commands and replies;
        /// both are created in InitCamera.
        /// </summary>
        private Socket _ServerUdp = null;         //32-Hz
        private Socket _ServerTcpIp = null;       //32-Hz
        private byte[] _ReceiveByteData;
        //
        private Mat _GrabMat = new Mat();         //32-Hz
        /// <summary>
        /// Encoded image bytes of the last complete frame, with each datagram's first 12 bytes
        /// removed; written by the receive loop and decoded by Grab or Retrieve.
        /// </summary>
        private byte[] _Data;
        //
        private int _PuntRxData = 0;                  //32-Hz
        /// <summary>
        /// Image count asked for by the last Grab; Retrieve decodes _Data itself only when it is 1.
        /// </summary>
        private int _ImgNumber;
        /// <summary>
        /// Written by the receive loop and polled by _PerformGrab; reset to GRAB_START before each
        /// grab command.
        /// </summary>
        private int _Grabbed = GRAB_START;                     //24/02/23
        private int _CountGrabError;              //24/02/22
        private byte[] _Total = new byte[MAX_TOTAL_BYTES];  //2024.07.18
        /// <summary>
        /// Sum of the lengths of a frame's datagrams, headers included, compared with the length
        /// the camera puts in the last datagram.
        /// </summary>
        private int _RealLen = 0;     //32-Hz  
        /// <summary>
        /// Index of the _Array slot that will take the next datagram; it goes back to 0 when a
        /// frame ends or the pool fills.
        /// </summary>
        private int _CountFrame = 0;
        /// <summary>
        /// Pool of reusable datagram buffers filled by _UdpConnect; _PuntCount holds how many bytes
        /// each slot received.
        /// </summary>
        private List<byte[]> _Array = new List<byte[]>();
        private int[] _PuntCount = new int[MAX_LIST_FRAME];
        /// <summary>
        /// Largest width and height reported by the camera, found by _GetMaxResolution and handed
        /// back by InitCamera.
        /// </summary>
        private double _MaxW;
        private double _MaxH;
        /// <summary>
        /// Set by Dispose; it ends the UDP receive loop and any grab wait in progress.
        /// </summary>
        private bool _IsDispose = false;

        /// <summary>
        /// Keeps the camera description whose UDP port, IP address, TCP port and current frame size
        /// are read later, so it must run before InitCamera.
        /// </summary>
        public bool Load(PxCamera _MyCamera)
        {
            MyCamera = _MyCamera;
            return true;
        }
        /// <summary>
        /// Sends on the TCP socket and turns any exception into false; callers that ignore the
        /// result will then see an ERROR reply from _Read.
        /// </summary>
        private bool _Send(byte[] _Val, int _Len)
        {
            try
            {
                _ServerTcpIp.Send(_Val, _Len, SocketFlags.None);
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Builds a 5-byte message of the code followed by the value in little-endian order, e.g.
        /// GETCAP with 10 gives 5,10,0,0,0.
        /// </summary>
        private void _SendInt(byte _Code, int _Val)
        {
            byte[] msgSend = new byte[5];
            msgSend[0] = _Code;
            msgSend[1] = (byte)(_Val);
            msgSend[2] = (byte)(_Val >> 8);
            msgSend[3] = (byte)(_Val >> 16);
            msgSend[4] = (byte)(_Val >> 24);
            _Send(msgSend, 5);
        }
        /// <summary>
        /// Packs the code and then each int as 4 little-endian bytes, e.g. SETRESOLUTION with 1920
        /// and 1080 gives 3, 128,7,0,0, 56,4,0,0.
        /// </summary>
        private void _SendIntArray(byte _Code, int[] _Val)
        {
            byte[] _SendBytes = new byte[1 + _Val.Length * 4];
            _SendBytes[0] = _Code;
            int point = 1;
            for (int ii = 0; ii < _Val.Length; ii++)
            {
                _SendBytes[point] = (byte)_Val[ii];
                _SendBytes[point + 1] = (byte)(_Val[ii] >> 8);
                _SendBytes[point + 2] = (byte)(_Val[ii] >> 16);
                _SendBytes[point + 3] = (byte)(_Val[ii] >> 24);
                point += 4;
            }
            _Send(_SendBytes, 1 + _Val.Length * 4);
        }
        private void _SendDouble(byte _Code, double _Val)
        {
            byte[] _SendBytes = new byte[9];
            _SendBytes[0] = _Code;
            var b0 = BitConverter.GetBytes(_Val);
            _SendBytes[1] = b0[0];
            _SendBytes[2] = b0[1];
            _SendBytes[3] = b0[2];
            _SendBytes[4] = b0[3];
            _SendBytes[5] = b0[4];
            _SendBytes[6] = b0[5];
            _SendBytes[7] = b0[6];
            _SendBytes[8] = b0[7];
            _Send(_SendBytes, 9);
        }
        private void _SendIntDouble(byte _Code, int _ValI, double _ValD)
        {
            byte[] msgSend = new byte[13];
            msgSend[0] = _Code;
            msgSend[1] = (byte)(_ValI);
            msgSend[2] = (byte)(_ValI >> 8);
            msgSend[3] = (byte)(_ValI >> 16);
            msgSend[4] = (byte)(_ValI >> 24);
            var b8 = BitConverter.GetBytes(_ValD);
            msgSend[5] = b8[0];
            msgSend[6] = b8[1];
            msgSend[7] = b8[2];
            msgSend[8] = b8[3];
            msgSend[9] = b8[4];
            msgSend[10] = b8[5];
            msgSend[11] = b8[6];
            msgSend[12] = b8[7];
            _Send(msgSend, 13);
        }
        /// <summary>
        /// Sends PUTLED with the status and power bytes, then reads the one-byte acknowledgement;
        /// the reply is not checked.
        /// </summary>
        public void PutLed(byte Status, byte Power = 100)
        {
            byte[] myByte = new byte[3];
            myByte[0] = PUTLED;
            myByte[1] = Status;
            myByte[2] = Power;
            _Send(myByte, 3);
            _Read(OK);
        }
        /// <summary>
        /// Gets one frame when AddImages is 1 and leaves decoding to Retrieve. For larger counts it
        /// decodes each frame and adds it into a running sum, e.g. 3 gives one grab before the loop
        /// and two inside it. CvInvoke.Add saturates 8-bit pixels at 255. Any failed grab or decode
        /// exception returns false.
        /// </summary>
        public bool Grab(int AddImages)
        {
            _ImgNumber = AddImages;
            try
            {
                if (!_Grab())
                    return false;
                if (AddImages > 1)
                {
                    CvInvoke.Imdecode(_Data, ImreadModes.Unchanged, _GrabMat);
                    // A clone is needed because the next Imdecode overwrites _GrabMat while the
                    // sum is still being built.
                    Mat _ResultMat = _GrabMat.Clone();
                    AddImages--;
                    for (int i = 0; i < AddImages; i++)
                    {
                        if (!_Grab())
                            return false;
                        CvInvoke.Imdecode(_Data, ImreadModes.Unchanged, _GrabMat);
                        CvInvoke.Add(_ResultMat, _GrabMat, _ResultMat);
                    }
                    // The sum goes into _GrabMat so that Retrieve copies it out without decoding
                    // again.
                    _GrabMat = _ResultMat.Clone();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Retries one image up to MAX_GRAB_ERROR (5) times when the receive loop reports a bad
        /// frame. A -1 from _PerformGrab (no acknowledgement, timeout or dispose) ends at once
        /// without retrying. After five bad frames an abort command is sent before returning false.
        /// </summary>
        private bool _Grab()
        {
            _CountGrabError = 0;
            while (_CountGrabError < MAX_GRAB_ERROR)
            {
                int _Error = _PerformGrab();
                if (_Error == -1)
                    return false;
                if (_Error == GRAB_OK)
                    return true;
                _CountGrabError++;
            }
            _AbortGrab();
            return false;
        }
        /// <summary>
        /// Returns GRAB_OK for a complete frame, 0 for a frame the receive loop rejected, and -1
        /// when the camera did not acknowledge, the wait timed out, or Dispose was called.
        /// </summary>
        private int _PerformGrab()  //24/02/22
        {
            int waitCounter = 0;
            _Grabbed = GRAB_START;
            byte[] sendByteData = new byte[1];
            sendByteData[0] = GRAB;
            //
            _RealLen = 0;                                                     //32-Hz
            _CountFrame = 0;                                                  //32-Hz
            _PuntRxData = 0;                                                  //32-Hz
            _Send(sendByteData, 1);
            // OK equals 1, so this reads a one-byte acknowledgement.
            byte[] _Response = _Read(OK);
            if (_Response[0] != OK) return -1;
            // Busy-waits in 1 ms sleeps; after 30000 iterations, so at least about 30 seconds, the
            // grab is aborted.
            while (_Grabbed == GRAB_START)       //24/02/22
            {
                Thread.Sleep(1);
                waitCounter++;
                if (_IsDispose)     //2024-08-06
                    return -1;
                if (waitCounter == TIMEOUT_GRAB)    //22/08/09
                {
                    _AbortGrab();
                    return -1;
                }
            }
            if (_Grabbed == GRAB_ERROR)   //24/02/23
                return 0;
            return GRAB_OK;
        }
    
        /// <summary>
        /// Tells the camera to stop the current grab and reads its one-byte reply, which is not
        /// checked.
        /// </summary>
        private void _AbortGrab()
        {
            byte[] sendByteData = new byte[1];
            sendByteData[0] = ABORTGRAB;
            _Send(sendByteData, 1);
            _Read(OK);
        }

        /// <summary>
        /// Asks for property ranges and reads one Receive of up to 1000 bytes. After the status
        /// byte come 16-byte records of four little-endian ints, each turned into a string such as
        /// "31,0,100,50". A non-OK status, or a short record that runs past the buffer, gives the
        /// built-in defaults. A receive timeout thrown outside the try is not caught here.
        /// </summary>
        public string[] GetCapPropRange()
        {
            byte[] _ReceiveBuffer = new byte[1000]; //Check lenght
            byte[] _MyByte = new byte[1];
            _MyByte[0] = CAPPROPRANGE;
            _Send(_MyByte, 1);
            int _Lenght = _ServerTcpIp.Receive(_ReceiveBuffer);
            if (_ReceiveBuffer[0] != OK)
                return _DefaultCapRange();
            List<String> _Ranges = new List<string>();
            try
            {
                for (int i = 1; i < _Lenght; i += 16)
                {
                    Int32 v1 = _GetInt(i, _ReceiveBuffer);
                    Int32 v2 = _GetInt(i + 4, _ReceiveBuffer);
                    Int32 v3 = _GetInt(i + 8, _ReceiveBuffer);
                    // READCAMERAVERSION is 12, so this reads the record's fourth int at offset i +
                    // 12.
                    Int32 v4 = _GetInt(i + READCAMERAVERSION, _ReceiveBuffer);
                    string _Range = v1.ToString() + "," + v2.ToString() + "," + v3.ToString() + "," + v4.ToString();
                    _Ranges.Add(_Range);
                }
                return _Ranges.ToArray();
            }
            catch
            {
                return _DefaultCapRange();
            }
        }

        /// <summary>
        /// Fallback list in the same four-number form used by GetCapPropRange.
        /// </summary>
        private string[] _DefaultCapRange()
        {
            return new string[]
                {
                "31,0,100,50",
                "26,0,255,128",
                "27,0,100,50",
                "32,0,100,50",
                "33,0,10,5",
                "25,0,200,0",
                 "4,-11,0,-5",
                 "2,-10,10,3",
                 "30,-10,10,0"
                };
        }
        /// <summary>
        /// Reads a status byte followed by 8-byte width and height pairs and returns them as "W,H"
        /// strings, e.g. 1280,720 becomes "1280,720". Returns null on a non-OK status or a
        /// truncated pair.
        /// </summary>
        public string[] GetResolutions()
        {
            byte[] _ReceiveBuffer = new byte[1000]; //Check lenght
            byte[] _MyByte = new byte[1];
            _MyByte[0] = GETRESOLUTIONS;
            _Send(_MyByte, 1);
            int _Lenght = _ServerTcpIp.Receive(_ReceiveBuffer);
            if (_ReceiveBuffer[0] != OK)
                return null;
            List<String> _Resolutions = new List<string>();
            try
            {
                for (int i = 1; i < _Lenght; i += 8)
                {
                    Int32 v1 = _GetInt(i, _ReceiveBuffer);
                    Int32 v2 = _GetInt(i + 4, _ReceiveBuffer);
                    string _Resolution = v1.ToString() + "," + v2.ToString();
                    // Linear check that drops pairs already seen, keeping the first occurrence and
                    // the camera's order.
                    bool _IsNew = true;
                    for (int j = 0; j < _Resolutions.Count; j++)
                    {
                        if (_Resolutions[j] == _Resolution)
                        {
                            _IsNew = false;
                            break;
                        }
                    }
                    if (_IsNew)
                        _Resolutions.Add(_Resolution);
                }
                return _Resolutions.ToArray();
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// With a single-image grab the decode happens here. A decode that yields zero columns
        /// means _Data was not a valid image, and false is returned. For summed grabs the sum
        /// already in _GrabMat is copied out.
        /// </summary>
        public bool Retrieve(IOutputArray Image, int Channel)
        {
            if (_GrabMat == null)
                return false;
            if (_ImgNumber == 1)
            {
                CvInvoke.Imdecode(_Data, ImreadModes.Unchanged, _GrabMat);
                if (_GrabMat.Cols == 0)
                    return false;
            }
            _GrabMat.CopyTo(Image);
            return true;
        }
        /// <summary>
        /// Loops until exactly _LenDati bytes arrive, appending each partial Receive, e.g. for 5
        /// bytes a 3-byte read then a 2-byte read. A zero-byte read, meaning the peer closed, and a
        /// timeout both end in the catch. There it returns a zeroed array with ERROR in the first
        /// byte, so callers can test byte 0.
        /// </summary>
        private byte[] _Read(int _LenDati)
        {
            int _InCoda = 0;
            int _Ricevuti = 0;
            byte[] _Appoggio;
            byte[] _Messaggio;
            _Appoggio = new byte[_LenDati];
            _Messaggio = new byte[_LenDati];
            try
            {
                while (_Ricevuti < _LenDati)
                {
                    _InCoda = _ServerTcpIp.Receive(_Appoggio, _LenDati - _Ricevuti, SocketFlags.None);
                    if (_InCoda == 0)
                        throw new SocketException();
                    for (int i = 0; i < _InCoda; i++)
                        _Messaggio[_Ricevuti++] = _Appoggio[i];
                }
                return _Messaggio;
            }
            catch
            {
                byte[] _Err = new byte[_LenDati];
                _Err[0] = ERROR;
                return _Err;
            }
        }
        /// <summary>
        /// Sends the property id and expects 5 bytes: a status and a little-endian int. Values come
        /// back as whole numbers, and Double.MinValue marks a failure.
        /// </summary>
        public Double GetCaptureProperty(int _Cap)
        {
            _SendInt(GETCAP, _Cap);
            byte[] _Response = _Read(5);
            if (_Response == null) return Double.MinValue;
            if (_Response[0] != OK)
                return Double.MinValue;
            int _ValReceived = _GetInt(1, _Response);
            return _ValReceived;
        }
        /// <summary>
        /// Same 5-byte reply layout as GetCaptureProperty; -1 when the status is not OK.
        /// </summary>
        public int ReadCameraVersion()
        {
            byte[] sendByteData = new byte[1];
            sendByteData[0] = READCAMERAVERSION;

            _Send(sendByteData, 1);
            byte[] _Response = _Read(5);
            if (_Response[0] != OK)
                return -1;
            int _ValReceived = _GetInt(1, _Response);
            return _ValReceived;
        }
        private double _GetDouble(int _Start, byte[] _Message)
        {
            byte[] _Array = new byte[8];
            for (int i = 0; i < 8; i++)
                _Array[i] = _Message[_Start + i];
            return BitConverter.ToDouble(_Array, 0);
        }
        /// <summary>
        /// Assembles a little-endian int from four bytes, e.g. 16,39,0,0 gives 39 * 256 + 16 =
        /// 10000.
        /// </summary>
        private int _GetInt(int _Addr, byte[] _Message)
        {
            int ris = _Message[_Addr + 3];
            ris = ris << 8;
            ris = ris + _Message[_Addr + 2];
            ris = ris << 8;
            ris = ris + _Message[_Addr + 1];
            ris = ris << 8;
            ris = ris + _Message[_Addr];
            return ris;
        }
        /// <summary>
        /// The value is cast to int, truncating toward zero, e.g. 128.7 is sent as 128, packed
        /// after the property id.
        /// </summary>
        public void SetCaptureProperty(int _Cap, double _Value)
        {
            int[] v = new int[2];
            v[0] = _Cap;
            v[1] = (int)_Value;
            _SendIntArray(SETCAP, v);
            _Read(OK);
        }
        public bool SetIpAddr(string IpAddr)
        {
            string[] Parti = IpAddr.Split('.');
            byte[] sendByteData = new byte[9];
            sendByteData[0] = SETIPADDR;
            sendByteData[1] = byte.Parse(Parti[3]);
            sendByteData[2] = byte.Parse(Parti[2]);
            sendByteData[3] = byte.Parse(Parti[1]);
            sendByteData[4] = byte.Parse(Parti[0]);
            sendByteData[5] = 000;
            sendByteData[6] = 255;
            sendByteData[7] = 255;
            sendByteData[8] = 255;
            if (!_Send(sendByteData, 9))
                return false;
            byte[] _Response = _Read(OK);
            if (_Response == null)
                return false;
            if (_Response[0] != OK)
                return false;
            return true;
        }
        public bool NewCamera()
        {
            return true;
        }
        /// <summary>
        /// The flag is set before the UDP socket closes so that the blocked ReceiveFrom fails into
        /// the catch that returns on dispose. The disconnect command goes out next, and if it
        /// cannot be sent the TCP socket is closed and false is returned.
        /// </summary>
        public bool Dispose()
        {
            _IsDispose = true;  //24/08/0
            _ServerUdp?.Close();
            byte[] sendByteData = new byte[1];
            sendByteData[0] = DISCONNECT;
            if (!_Send(sendByteData, 1))
            {
                _ServerTcpIp?.Close();
                return false;
            }
            byte[] _Response = _Read(OK);
            if (_Response == null)
                return false; _ServerTcpIp.Disconnect(false);
            _ServerTcpIp.Close();
            return true;
        }

        /// <summary>
        /// The UDP listener is bound before the TCP connection, so it is already receiving before
        /// the camera is told to start. Resolution setup must finish before the start-camera
        /// command. MaxW and MaxH stay 0 unless the sequence gets past the resolution step.
        /// </summary>
        public bool InitCamera(out double MaxW, out double MaxH)
        {
            MaxW = MaxH = 0;
            bool ris = _UdpConnect();
            if(!ris)
                return false;
            ris = _TcpIpConnect();
            if(!ris)
            {
                Dispose();  // frees the UDP port for the next attempt
                return false;
            }
            _GetMaxResolution();
            ris = _SetResolution();
            if(!ris)
                return false;
            ris = _StartCameraView();
            MaxW = _MaxW;
            MaxH = _MaxH;
            return ris;

        }
        /// <summary>
        /// Sends STARTCAMERA and succeeds only if the one-byte reply is OK.
        /// </summary>
        private bool _StartCameraView()
        {
            byte[] sendByteData = new byte[1];
            sendByteData[0] = STARTCAMERA;
            _Send(sendByteData, 1);
            byte[] _Response = _Read(OK);
            if (_Response == null)
                return false;
            if (_Response[0] != OK)
                return false;
            return true;
        }
        /// <summary>
        /// Fills the buffer pool with 3000 buffers of 5000 bytes and binds UDP on every local
        /// address at the camera's UDP port. It then starts an asynchronous peek whose callback
        /// becomes the receive loop. Returns false if creating or binding the socket throws.
        /// </summary>
        private bool _UdpConnect()
        {
            for (int i = 0; i < MAX_LIST_FRAME; i++)
                _Array.Add(new byte[MAX_BYTE_FROM_FRAME]);

            _ReceiveByteData = new byte[MAX_BYTE_FROM_FRAME];
            try
            {
                _ServerUdp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                EndPoint bindEP = new IPEndPoint(IPAddress.Any, MyCamera.UdpPort);
                _ServerUdp.Bind(bindEP);
                //
                EndPoint epSender = new IPEndPoint(IPAddress.Any, 0);
                //
                _ServerUdp.BeginReceiveFrom(_ReceiveByteData, 0, _ReceiveByteData.Length, SocketFlags.Peek, ref epSender, DoReceiveFromModel0, _ServerUdp);

                return true;

            }
            catch
            {
                return false;
            }
        }
        private void DoReceiveFromModel1(IAsyncResult ar)                                                   //32-Hz
        {
            Socket recvSock = (Socket)ar.AsyncState;                                                      //32-Hz
            EndPoint epSender = new IPEndPoint(IPAddress.Any, 0);                                           //32-Hz
            while (true)                                                                                    //32-Hz
            {
                int _Received;
                try
                {
                    _Received = recvSock.ReceiveFrom(_ReceiveByteData, ref epSender);                         //32-Hz
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.MessageSize)
                {
                    continue;
                }
                if (_Received < 4)
                    continue;
                byte _Ctrl = _ReceiveByteData[1];                                                       //32-Hz
                if ((_Ctrl & 0x02) == 0x02) //End of frame for a grab                                         //32-Hz
                {
                    if (_Received > READCAMERAVERSION)
                    {
                        Array.Copy(_ReceiveByteData, READCAMERAVERSION, _Total, _PuntRxData, _Received - READCAMERAVERSION); //32-Hz
                    }

                    _PuntRxData += _Received - READCAMERAVERSION;  //32-Hz
                    _RealLen += _Received - 4;                  //32-Hz
                    int value2 = _GetInt(_Received - 4, _ReceiveByteData);
                    if (value2 != _RealLen) _Grabbed = GRAB_ERROR;      //24/02/23
                    if (_Grabbed == GRAB_START)   //24/02/22
                    {
                        _Data = new byte[_PuntRxData];                    //32-Hz
                        Array.Copy(_Total, 0, _Data, 0, _PuntRxData);   //32-Hz
                        _Grabbed = GRAB_OK;
                    }
                    _PuntRxData = 0;                                //32-Hz
                }
                else
                {
                    int _Punt;
                    _Punt = _Received - READCAMERAVERSION;
                    if (_Received > READCAMERAVERSION)
                    {
                        if (_PuntRxData + _Punt >= MAX_TOTAL_BYTES)
                        {
                            _CountFrame = 0;    //28/02/22
                            _Grabbed = GRAB_ERROR;      //24/02/23
                            _PuntRxData = 0;        //24/02/28
                        }
                        else
                            Array.Copy(_ReceiveByteData, READCAMERAVERSION, _Total, _PuntRxData, _Punt); //32-Hz
                    }
                    _PuntRxData += _Punt;          //32-Hz
                    _RealLen += _Received;      //32-Hz
                }
            }
        }
        /// <summary>
        /// Runs on the thread that completes the first peek and then keeps receiving synchronously
        /// until Dispose. Each datagram goes into the next pool slot, and byte 1 bit 0x02 marks the
        /// last datagram of a frame. Datagrams shorter than 4 bytes, or too large for a slot, are
        /// skipped.
        /// </summary>
        private void DoReceiveFromModel0(IAsyncResult ar)                                                   //32-Hz
        {
            Socket recvSock = (Socket)ar.AsyncState;                                                      //32-Hz
            EndPoint epSender = new IPEndPoint(IPAddress.Any, 0);                                           //32-Hz
            try
            {
                recvSock.EndReceiveFrom(ar, ref epSender);  // ends the Peek begun in _UdpConnect: the datagram stays queued
            }
            catch
            {
            }
            while (!_IsDispose)                                                                             //32-Hz
            {
                int _Received;
                try
                {
                    _Received = recvSock.ReceiveFrom(_Array[_CountFrame], ref epSender);                         //32-Hz
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.MessageSize)
                {
                    continue;
                }
                catch when (_IsDispose)
                {
                    return;
                }
                if (_Received < 4)
                    continue;
                byte _Ctrl = _Array[_CountFrame][1];                                                       //32-Hz
                // On the last datagram, its final 4 bytes hold a length. 4 is added to it and the
                // sum is compared with the total length of all the frame's datagrams. Only a frame
                // that arrives while _Grabbed is GRAB_START is assembled; otherwise its slots are
                // simply reused.
                if ((_Ctrl & 0x02) == 0x02) //End of frame for a grab                                         //32-Hz
                {
                    _PuntCount[_CountFrame] = _Received;
                    int value2 = _GetInt(_Received - 4, _Array[_CountFrame]);
                    value2 += 4;
                    if (_Grabbed == GRAB_START)   //24/02/22
                    {
                        int totLen = 0;
                        // Example: datagrams of 5000 and 1012 bytes give _RealLen 6012, so the
                        // trailer must read 6008. totLen is 4988 + 1000 = 5988, the bytes from
                        // offset 12 onward in each.
                        for (int i = 0; i <= _CountFrame; i++)
                        {
                            _RealLen += _PuntCount[i];
                            if (_PuntCount[i] > READCAMERAVERSION)
                                totLen += _PuntCount[i] - READCAMERAVERSION;
                        }
                        if (value2 != _RealLen)     //32-Hz
                            _Grabbed = GRAB_ERROR;     //28/02/23
                        else
                        {
                            _Data = new byte[totLen];   //32-Hz
                            int appoRealLen = 0;
                            // Joins each datagram's bytes from offset 12 to its end, in the order
                            // received, into the new _Data.
                            for (int i = 0; i <= _CountFrame; i++)
                            {
                                if (_PuntCount[i] > READCAMERAVERSION)
                                {
                                    Array.Copy(_Array[i], READCAMERAVERSION, _Data, appoRealLen, _PuntCount[i] - READCAMERAVERSION);
                                    appoRealLen += _PuntCount[i] - READCAMERAVERSION;
                                }
                            }
                            // Set after _Data is filled so that _PerformGrab never sees GRAB_OK
                            // before the bytes are ready.
                            _Grabbed = GRAB_OK;
                        }
                    }
                    _CountFrame = 0;
                }
                else
                {
                    _PuntCount[_CountFrame] = _Received;
                    _CountFrame++;
                    // A frame that fills all 3000 slots without an end marker is marked bad, and
                    // the slots are reused from the start.
                    if (_CountFrame == MAX_LIST_FRAME)
                    {
                        _CountFrame = 0;
                        _Grabbed = GRAB_ERROR;  //24/02/23
                    }
                }
                //

            }
        }
        /// <summary>
        /// Connects to the camera's IP and TCP port with 5000 ms send and receive timeouts, so a
        /// stalled reply makes _Read return ERROR. Returns false if the connection throws.
        /// </summary>
        private bool _TcpIpConnect()
        {
            _ServerTcpIp = new Socket(AddressFamily.InterNetwork,
    SocketType.Stream, ProtocolType.Tcp);                //32-Hz
            IPEndPoint _ServerAdderss =                     //32-Hz
                new IPEndPoint(IPAddress.Parse(MyCamera.CameraIpAddress), MyCamera.TcpIpPort);//32-Hz
            _ServerTcpIp.ReceiveTimeout = MAX_BYTE_FROM_FRAME;                //32-Hz
            _ServerTcpIp.SendTimeout = MAX_BYTE_FROM_FRAME;                   //32-Hz
            try
            {
                _ServerTcpIp.Connect(_ServerAdderss);                      //32-Hz
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void _RemoveCamera()//19/02/22
        {
        } //24/04/01

        /// <summary>
        /// Resets the camera's frame Mat, queries resolutions again and resends the current frame
        /// size, without reconnecting or restarting the stream.
        /// </summary>
        public bool SetCamera()    //32-Hz
        {
            MyCamera.CameraFrame = new Emgu.CV.Mat();
            _GetMaxResolution();
            bool ris = _SetResolution();
            return ris;
        }
        /// <summary>
        /// Keeps the resolution with the largest width times height, e.g. "640,480", "1920,1080"
        /// and "2592,1944" give 2592 x 1944. On equal areas the first one is kept. A null list or
        /// an unparsable entry falls back to 1920 x 1080.
        /// </summary>
        private void _GetMaxResolution()
        {
            string[] Res = GetResolutions();
            if (Res == null)
            {
                _MaxW = 1920;
                _MaxH = 1080;
            }
            else
            {
                try
                {
                    double area;
                    double MaxW = 1920;
                    double MaxH = 1080;
                    area = 0;
                    for (int i = 0; i < Res.Length; i++)
                    {
                        string[] part = Res[i].Split(',');
                        double W = double.Parse(part[0]);
                        double H = double.Parse(part[1]);
                        double newarea = W * H;
                        if (newarea > area)
                        {
                            area = newarea;
                            MaxW = W;
                            MaxH = H;
                        }
                    }
                    _MaxW = MaxW;
                    _MaxH = MaxH;
                }
                catch
                {
                    _MaxW = 1920;
                    _MaxH = 1080;
                }
            }
        }
        /// <summary>
        /// Sends the camera description's current width and height, truncated to ints, and succeeds
        /// only if the one-byte reply is OK.
        /// </summary>
        private bool _SetResolution()
        {
            int[] v = new int[2];
            v[0] = (int)MyCamera.CurrentFrameWidth;
            v[1] = (int)MyCamera.CurrentFrameHeight;
            _SendIntArray(SETRESOLUTION, v);
            byte[] _Response = _Read(OK);
            if (_Response == null)
                return false;
            if (_Response[0] != OK)
                return false;
            return true;
        }
    }
}
