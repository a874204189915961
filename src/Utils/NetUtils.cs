/*
 * Decides whether a server address lies in the same IPv4 subnet as this machine by comparing the
 * leading bits that the subnet mask fixes. The one-argument overload finds the local address and
 * its mask itself through GetCurrentIPAddress and GetSubnetMask; the three-argument one takes both
 * from the caller. Lookups log their results through FileLogger.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;


namespace DMCStack.Utils
{
    public class NetUtils
    {
        static IPAddress subnetMask;

        public static bool IsNetworkAreaEqual(string serverIP) 
        {
            try
            {
                IPAddress ip = GetCurrentIPAddress();
                IPAddress subnet = GetSubnetMask(ip);

                IPAddress[] address = Dns.GetHostAddresses(serverIP);

                byte[] subnetbytes = subnet.GetAddressBytes();
                string binarySubnet = "";

                foreach (byte b in subnetbytes)
                    binarySubnet += Convert.ToString(b, 2).PadLeft(8, '0');

                int pos = binarySubnet.IndexOf("0");
                
                string addressString = "";
                string clientString = "";

                byte[] serverBytes = address[0].GetAddressBytes();
                foreach (byte b in serverBytes)
                    addressString += Convert.ToString(b, 2).PadLeft(8, '0');

                byte[] clientBytes = ip.GetAddressBytes();
                foreach (byte b in clientBytes)
                    clientString += Convert.ToString(b, 2).PadLeft(8, '0');

                // A mask of all ones has no 0, so pos is -1 and Substring throws; that returns
                // false like any other failure, including a null mask or an unresolvable server
                // name.
                addressString = addressString.Substring(0, pos);
                clientString = clientString.Substring(0, pos);

                if (addressString == clientString)
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }

        public static bool IsNetworkAreaEqual(string serverIP, IPAddress ipAddress, IPAddress subnet)
        { 
            try
            {
                // Only the first address the server name resolves to is compared.
                IPAddress[] address = Dns.GetHostAddresses(serverIP);

                byte[] subnetbytes = subnet.GetAddressBytes();
                string binarySubnet = "";

                foreach (byte b in subnetbytes)
                    binarySubnet += Convert.ToString(b, 2).PadLeft(8, '0');

                int pos = binarySubnet.IndexOf("0");

                string addressString = "";
                string clientString = "";

                byte[] serverBytes = address[0].GetAddressBytes();
                foreach (byte b in serverBytes)
                    addressString += Convert.ToString(b, 2).PadLeft(8, '0');

                byte[] clientBytes = ipAddress.GetAddressBytes();
                foreach (byte b in clientBytes)
                    clientString += Convert.ToString(b, 2).PadLeft(8, '0');

                addressString = addressString.Substring(0, pos);
                clientString = clientString.Substring(0, pos);

                if (addressString == clientString)
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }

        public static IPAddress GetSubnetMask(IPAddress address)
        {
            
            // Returns the mask of the IPv4 unicast address, on any interface, that equals address,
            // also storing it in subnetMask; null when no interface has that address.
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation unicastIPAddressInformation in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        if (address.Equals(unicastIPAddressInformation.Address))
                        {
                            FileLogger.Instance.Log(LogLevel.INFO, "GetSubnetMask : " + unicastIPAddressInformation.IPv4Mask.ToString());
                            subnetMask = unicastIPAddressInformation.IPv4Mask;
                            return unicastIPAddressInformation.IPv4Mask;
                        }

                    }
                }
            }
            return null;
        }

        public static IPAddress GetCurrentIPAddress()
        {

            // The Address property throws for IPv6 entries and the empty catch skips them, so the
            // first IPv4 address is returned, or null if there is none; unlike
            // DMRHelper.GetCurrentIPAddress nothing is cached.
            IPHostEntry localhost = Dns.GetHostEntry("");
            for (int i = 0; i < localhost.AddressList.Length; i++)
            {
                try
                {

                    if (localhost.AddressList[i].Address.ToString() != null)
                    {
                        FileLogger.Instance.Log(LogLevel.INFO, "GetCurrentIPAddress : " + localhost.AddressList[i].ToString());
                        return localhost.AddressList[i];
                    }
                }
                catch
                {
                    
                }
            }
            return null;
        }
    }
}
