// Stand-in for Windows media library sharing services (Interop.WMLSS). The sharing state, the
// allow-all flag, the library name and each device's authorization belong to the machine's
// service, so they are kept for the process and shared by every instance. Opening the control
// panel is recorded and printed.
using System;
using System.Collections.Generic;

namespace WMLSS
{
    public class WindowsMediaLibrarySharingServicesClass
    {
        private static readonly object sync = new object();
        private static bool sharingState;
        private static bool sharingToAll;
        private static string libraryName = Environment.MachineName;
        private static readonly Dictionary<string, bool> authorized = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        public void showShareMediaCPL(string device)
        {
            Console.WriteLine("Share media control panel requested");
        }

        public void setAuthorizationState(string MacAddress, bool authorizationState)
        {
            lock (sync)
                authorized[MacAddress] = authorizationState;
        }

        public bool userHomeMediaSharingState
        {
            get { lock (sync) return sharingState; }
            set { lock (sync) sharingState = value; }
        }

        public bool allowSharingToAllDevices
        {
            set { lock (sync) sharingToAll = value; }
        }

        public string userHomeMediaSharingLibraryName
        {
            get { lock (sync) return libraryName; }
            set { lock (sync) libraryName = value; }
        }
    }
}
