using System.Collections.Generic;

namespace SyleLix
{
    /// <summary>
    /// Text lookup for the "@_KEY" strings of the screens. The program ships in English: a known
    /// key gives its text, any other key gives the key without its "@_" prefix.
    /// </summary>
    public class Locale
    {
        public static Locale Instance { get; } = new Locale();

        private readonly Dictionary<string, string> _Text = new Dictionary<string, string>
        {
            { "@_START TEST", "Start Test" },
            { "@_STOP TEST", "Stop Test" },
            { "@_CONVERSION FACTOR", "Conversion Factor" },
            { "@_MULTI FRAME", "Multi Frame" },
            { "@_ARE YOU SURE", "Are you sure you want to close SyleLix?" },
            { "@_PX VISION ERROR", "PxVision initialisation error" },
            { "@_VALUE ERROR", "Value error" },
            { "@_CAMERA SETTINGS", "Camera Settings" },
            { "@_SELECT CAMERA", "Select Camera" },
            { "@_CURRENT CAMERA", "Current Camera" },
            { "@_CURRENT RESOLUTION", "Current Resolution" },
            { "@_GENERAL PAR", "General Parameters" },
        };

        public string this[string Key]
        {
            get
            {
                if (_Text.TryGetValue(Key, out string _T)) return _T;
                return Key.StartsWith("@_") ? Key.Substring(2) : Key;
            }
        }
    }
}
