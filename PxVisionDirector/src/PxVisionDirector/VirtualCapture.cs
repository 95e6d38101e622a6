/*
 * Camera implementation with no device behind it, installed by InitPxVision when UseCamera is
 * false. Every method returns success, null or zero without doing anything. InitCamera reports a
 * fixed 1600 by 1200 maximum resolution, and Retrieve leaves the image untouched.
 */
using Emgu.CV;

namespace PxVisionDirector
{
    public class VirtualCapture : PxCameraManager.PxCamera.IPxCamera
    {
        public int ReadCameraVersion()
        {
            return (10);
        }

        public bool SetIpAddr(string IpAddr)
        {
            return (true);
        }

        public string[] GetCapPropRange()
        {
            return (null);
        }

        public string[] GetResolutions()
        {
            return (null);
        }

        public void PutLed(byte Status, byte Power = 100)
        {
        }

        public bool SetCamera()
        {
            return (true);
        }

        public bool InitCamera(out double MaxWidthResolution, out double MaxHeightResolution)
        {
            MaxWidthResolution = 1600;
            MaxHeightResolution = 1200;
            return (true);
        }

        public bool Dispose()
        {
            return (true);
        }

        public bool NewCamera()
        {
            return (true);
        }

        public bool Retrieve(IOutputArray Image, int Channel)
        {
            return (true);
        }

        public void SetCaptureProperty(int Cap, double Value)
        {
        }

        public double GetCaptureProperty(int Cap)
        {
            return (0);
        }

        public bool Load(PxCameraManager.PxCamera MyCamera)
        {
            return (true);
        }

        public bool Grab(int Add)
        {
            // Grab only waits 100 ms, which holds a capture loop to about ten grabs per second at
            // most.
            System.Threading.Thread.Sleep(100);

            return (true);
        }
    }
}
