using System;

namespace PxCameraManager
{
    /// <summary>
    /// A min and max range for one camera control, read from the MinMaxCameraPar node under the
    /// control's name.
    /// </summary>
    public class DefaultMinMaxCs
    {
        public string NamePar;
        public int Vmin;
        public int Vmax;
    }

    /// <summary>
    /// One video input device as the system lists it.
    /// </summary>
    public class CameraType
    {
        public string Name;
        public string Path;
        public Guid Clsid;
        public object Moniker;
        public CameraType(string _Name, string _Path, Guid _Clsid, object _Moniker)
        {
            Name = _Name;
            Path = _Path;
            Clsid = _Clsid;
            Moniker = _Moniker;
        }
    }
}
