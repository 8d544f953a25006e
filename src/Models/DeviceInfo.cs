/*
 * Holds one device's settings as plain settable properties: names, file paths, integer flags and a
 * map from integer keys to booleans. It has no behavior of its own.
 */
using System.Collections.Generic;

namespace ScanUtilityLauncher.Models
{
    public class DeviceInfo
    {
        public string DeviceName { get; set; }

        public int DeviceType { get; set; }

        public int Soho { get; set; }

        public int Lfp { get; set; }

        public int LLDYear { get; set; }

        public string UICaddisFilePath { get; set; }

        public string LLDCaddisFilePath { get; set; }

        public int WebManual{ get; set; }

        public int ManualInstall { get; set; }
		
        public string WebManualDev { get; set; }

        public string WebManualTyp { get; set; }

        /// <summary>
        /// Starts as an empty dictionary, so it is never null unless a caller assigns null.
        /// </summary>
        public Dictionary<int, bool> ButtonInfo
        {
            get;
            set;
        } = new Dictionary<int, bool>();
    }
}
