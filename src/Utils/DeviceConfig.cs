/*
 * Plain settable record of a device's unique name, display name, type and a marked flag, with no
 * logic.
 */
using System;
using UPNPAVTOOLKITlib;
using DMCStack;

namespace DMCStack.Utils
{
    public class DeviceConfig
    {
        public string UniqueDeviceName { get; set; }
        public string DisplayName { get; set; }
        public string Type { get; set; }
        public bool IsMarked { get; set; }
    }
}
