using System.Runtime.InteropServices;

namespace DMCStack.Utils
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Resolves an IPv4 address to a MAC address through the ARP table; returns 0 on success.
        /// </summary>
        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        public static extern int SendARP(int destIp, int srcIp, byte[] macAddr, ref uint macAddrLen);
    }
}
