using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PxEthClientLib.DataClient
{
    /// <summary>
    /// The one connection to the vision server and its buffers. Every message, both ways, is a
    /// 4-byte little-endian length header followed by that many bytes. A request is DataSend from
    /// index 0 (command, sub-operation, fields); a reply lands in DataReceived with the header at
    /// [0..3], the reply code at [4] and the fields from [5]. An image is a separate message after
    /// the reply (a PNG/JPEG file, length 0 for none).
    /// </summary>
    public static class GetClient
    {
        public enum EthDataPosition
        {
            Command = 4
        }

        public static byte[] DataSend = new byte[1 << 20];
        public static byte[] DataReceived = new byte[1 << 20];

        /// <summary>
        /// Cursor of the Set (writing DataSend) and Get (reading DataReceived) calls.
        /// </summary>
        public static int DataPointer;

        /// <summary>
        /// Send and receive timeout in milliseconds.
        /// </summary>
        const int _Timeout = 10000;

        static TcpClient _Client;
        static NetworkStream _Stream;

        /// <summary>
        /// Connects to the server at IpAddress:Port, closing any earlier connection.
        /// </summary>
        public static bool Connect(string IpAddress, int Port)
        {
            Disconnect();
            try
            {
                _Client = new TcpClient();
                _Client.NoDelay = true;
                _Client.SendTimeout = _Timeout;
                _Client.ReceiveTimeout = _Timeout;
                _Client.Connect(IpAddress, Port);
                _Stream = _Client.GetStream();
                return true;
            }
            catch (Exception)
            {
                Disconnect();
                return false;
            }
        }

        public static void Disconnect()
        {
            _Stream?.Close();
            _Client?.Close();
            _Stream = null;
            _Client = null;
        }

        public static void SetInt(int Value)
        {
            BitConverter.GetBytes(Value).CopyTo(DataSend, DataPointer);
            DataPointer += 4;
        }

        public static void SetByte(byte Value)
        {
            DataSend[DataPointer++] = Value;
        }

        /// <summary>
        /// Sends Value as the int (int)(Value * Scale).
        /// </summary>
        public static void SetIntD(double Value, int Scale)
        {
            SetInt((int)(Value * Scale));
        }

        /// <summary>
        /// UTF-8 bytes then a 0 terminator; null goes as an empty string.
        /// </summary>
        public static void SetString(string Value)
        {
            if (Value != null) DataPointer += Encoding.UTF8.GetBytes(Value, 0, Value.Length, DataSend, DataPointer);
            DataSend[DataPointer++] = 0;
        }

        public static int GetInt()
        {
            int Value = BitConverter.ToInt32(DataReceived, DataPointer);
            DataPointer += 4;
            return Value;
        }

        public static byte GetByte()
        {
            return DataReceived[DataPointer++];
        }

        public static double GetIntD(int Scale)
        {
            return GetInt() / (double)Scale;
        }

        public static string GetString()
        {
            int End = Array.IndexOf(DataReceived, (byte)0, DataPointer);
            if (End < 0) End = DataPointer;
            string Value = Encoding.UTF8.GetString(DataReceived, DataPointer, End - DataPointer);
            DataPointer = End + 1;
            return Value;
        }

        /// <summary>
        /// Sends the first Length bytes of Data after their length header.
        /// </summary>
        public static bool SendEth(byte[] Data, int Length)
        {
            if (_Stream == null) return false;
            try
            {
                byte[] Message = new byte[Length + 4];
                BitConverter.GetBytes(Length).CopyTo(Message, 0);
                Array.Copy(Data, 0, Message, 4, Length);
                _Stream.Write(Message, 0, Message.Length);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads one reply into DataReceived (header included); returns the bytes read, -1 on error.
        /// </summary>
        public static int ReadEth()
        {
            if (_Stream == null) return -1;
            try
            {
                if (!_Read(DataReceived, 0, 4)) return -1;
                int Length = BitConverter.ToInt32(DataReceived, 0);
                if (Length < 0 || Length > DataReceived.Length - 4) return -1;
                if (!_Read(DataReceived, 4, Length)) return -1;
                return Length + 4;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Reads the image message that follows a reply: the encoded file bytes, empty for no
        /// image, null on error.
        /// </summary>
        static byte[] _ReadImage()
        {
            if (_Stream == null) return null;
            try
            {
                byte[] Header = new byte[4];
                if (!_Read(Header, 0, 4)) return null;
                int Length = BitConverter.ToInt32(Header, 0);
                if (Length < 0) return null;
                byte[] Image = new byte[Length];
                if (!_Read(Image, 0, Length)) return null;
                return Image;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the image message that follows a reply and decodes it; null for no image.
        /// </summary>
        public static ImageSource GetImage()
        {
            byte[] Image = _ReadImage();
            if (Image == null || Image.Length == 0) return null;
            BitmapDecoder Decoder = BitmapDecoder.Create(new MemoryStream(Image), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            BitmapSource Frame = Decoder.Frames[0];
            Frame.Freeze();
            return Frame;
        }

        static bool _Read(byte[] Buffer, int Offset, int Count)
        {
            while (Count > 0)
            {
                int N = _Stream.Read(Buffer, Offset, Count);
                if (N <= 0) return false;
                Offset += N;
                Count -= N;
            }
            return true;
        }
    }
}
