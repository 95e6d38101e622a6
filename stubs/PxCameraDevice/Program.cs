// Stand-in for the network camera (a device, not part of the project): starts a CameraDevice from
// the command line. Usage: PxCameraDevice.exe <address> <tcp port> <image file>
using System;
using System.Threading;

namespace PxCameraDevice
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3 || !int.TryParse(args[1], out int _Port))
            {
                Console.WriteLine("Usage: PxCameraDevice <address> <tcp port> <image file>");
                return 1;
            }
            var _Device = new CameraDevice(args[0], _Port, args[2]);
            _Device.Start();
            Console.WriteLine("Camera at " + args[0] + ":" + _Device.MyTcpPort + ", frames by UDP to port " + (9000 + int.Parse(args[0].Split('.')[3])) + ". Ctrl+C stops.");
            var _Stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; _Stop.Set(); };
            _Stop.WaitOne();
            _Device.Stop();
            return 0;
        }
    }
}
