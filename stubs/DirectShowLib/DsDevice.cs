// Stand-in for DirectShowLib (Windows' DirectShow device list). Under Mono there is no
// DirectShow: the list of video input devices is empty.
using System;

namespace DirectShowLib
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    public class DsDevice
    {
        public string Name { get; private set; }
        public string DevicePath { get; private set; }
        public Guid ClassID { get; private set; }
        public object Mon { get; private set; }

        public static DsDevice[] GetDevicesOfCat(Guid category)
        {
            return new DsDevice[0];
        }
    }
}
