/*
 * Static helpers for the media controller: picking a local IPv4 address and rewriting loopback
 * URLs to it, walking WPF element trees, matching addresses to network interfaces, probing UPnP
 * devices over TCP, rebuilding DIDL-Lite metadata under a fixed root, and formatting names, sizes,
 * paths and MAC addresses. Most methods catch failures and hand back a fallback such as false,
 * null, IPAddress.None or their input, so callers must check results rather than expect
 * exceptions.
 */
using System;
using System.Text;
using System.Windows;
using System.Net;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using System.Windows.Media;
using UPNPAVTOOLKITlib;
using System.IO;
using System.Xml;
using DMCStack.MediaRenderer;
using UPNPLib;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;

namespace DMCStack.Utils
{
    public class Helper
    {
        /// <summary>
        /// Set by the first PublicAddress call that finds a match and never cleared, so later
        /// network changes are not seen.
        /// </summary>
        private static IPAddress _publicAddress;

        public static IPAddress PublicAddress()
        {
            if (_publicAddress == null)
            {
                // Takes the first address from the host name lookup that is not loopback, not IPv6
                // and not the one fixed excluded address.
                foreach (IPAddress addr in
                    Dns.GetHostAddresses(Dns.GetHostName()))
                {
                    if ((!IPAddress.IsLoopback(addr)) &&
                        (addr.AddressFamily != AddressFamily.InterNetworkV6) &&
                        (!addr.Equals(IPAddress.Parse("169.254.2.2"))))
                    { _publicAddress = addr; break;}
                }
                // Falls back to loopback when the chosen address equals IPAddress.None; if nothing
                // matched, loopback is returned and the next call looks again.
                if (_publicAddress == IPAddress.None)
                    _publicAddress = IPAddress.Loopback;
            }
            return _publicAddress ?? IPAddress.Loopback;
        }

        public static Uri UrlCleanup(Uri uri)
        {
            Uri retVal = uri;
            // The IPv4 pattern is unanchored, and the IPv6 one accepts only fully expanded
            // eight-group forms, so a compressed host such as ::1 counts as a name and the URI is
            // left unchanged.
            Regex ipExpr = new Regex(@"\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}");
            Regex ipv6Expr = new Regex(@"^([0-9a-fA-F]{4}|0)(\:([0-9a-fA-F]{4}|0)){7}$");

            bool isIp = ipExpr.IsMatch(uri.DnsSafeHost) || ipv6Expr.IsMatch(uri.DnsSafeHost);
            if (isIp && IPAddress.IsLoopback(Dns.GetHostAddresses(retVal.DnsSafeHost)[0]))
            {
                UriBuilder builder = new UriBuilder(uri);
                builder.Host = PublicAddress().ToString();
                retVal = builder.Uri;
            }

            return retVal;
        }

        public static string FormatFriendlyName(string name)
        {
            // Needs the shape "first: second:", e.g. "PC: Music:" gives "Music (pc)"; names of any
            // other shape come back unchanged.
            Regex expr = new Regex(@"(.+): (.+):", RegexOptions.Singleline);
            Match match = expr.Match(name);
            if (match.Success)
                return string.Format("{0} ({1})", match.Result("$2"), match.Result("$1").ToLowerInvariant());
            return name;
        }

        /// <summary>
        /// True when the element or any ancestor reached through Parent has exactly one of the
        /// given types; subclasses don't count.
        /// </summary>
        public static bool VerifyParent(FrameworkElement element, Type[] types)
        {
            foreach (Type type in types)
            {
                if (VerifyParent(element, type))
                    return true;
            }
            return false;
        }

        public static bool VerifyParent(FrameworkElement element, Type type)
        {
            if (element.GetType() != type)
            {
                if (element.Parent != null)
                    return VerifyParent((FrameworkElement)element.Parent, type);
            }
            else
                return true;
            return false;
        }

        /// <summary>
        /// Types are tried in array order, so the first type with any matching ancestor wins, even
        /// if another type sits closer to the element.
        /// </summary>
        public static FrameworkElement FindParent(FrameworkElement element, Type[] types)
        {
            foreach (Type type in types)
            {
                FrameworkElement result = FindParent(element, type);
                if (result != null)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// Returns the element itself when its type matches, otherwise the nearest ancestor of
        /// exactly that type, or null once the Parent chain ends.
        /// </summary>
        public static FrameworkElement FindParent(FrameworkElement element, Type type)
        {
            FrameworkElement elem = element;
            do
            {
                if (elem.GetType() == type)
                    break;
                elem = (FrameworkElement)elem.Parent;
            } while (elem != null);
            return elem;
        }

        /// <summary>
        /// Searches depth first; a branch without a match goes on to the next sibling.
        /// </summary>
        public static DependencyObject FindChild(DependencyObject element, Type type)
        {
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                if (child.GetType() == type)
                    return child;
                else if (VisualTreeHelper.GetChildrenCount(child) > 0)
                {
                    DependencyObject found = FindChild(child, type);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }


        public static IPAddress GetIPAddressForInterface(Guid gIntf)
        {
            try
            {
                // Interfaces are matched by their Id read as a GUID and the first IPv4 unicast
                // address of the match is returned; any exception, including an Id that is not a
                // GUID, ends the search with IPAddress.None.
                foreach (NetworkInterface intf in NetworkInterface.GetAllNetworkInterfaces())
                    if (new Guid(intf.Id) == gIntf)
                        foreach (IPAddressInformation addr in intf.GetIPProperties().UnicastAddresses)
                            if (addr.Address.AddressFamily == AddressFamily.InterNetwork)
                                return addr.Address;
            }
            catch
            {
            }
            return IPAddress.None;
        }

        public static IPAddress FindBestInterface(IPAddress target)
        {
            foreach (NetworkInterface intf in NetworkInterface.GetAllNetworkInterfaces())
                foreach (UnicastIPAddressInformation addr in intf.GetIPProperties().UnicastAddresses)
                {
                    if (addr.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        UInt32 nAddrRange, nAddrTarget, nMask;
                        nAddrRange = BitConverter.ToUInt32(addr.Address.GetAddressBytes(), 0);
                        nAddrTarget = BitConverter.ToUInt32(target.GetAddressBytes(), 0);
                        nMask = BitConverter.ToUInt32(addr.IPv4Mask.GetAddressBytes(), 0);

                        if ((nAddrRange & nMask) == (nAddrTarget & nMask))
                            return addr.Address;
                    }
                }
            return IPAddress.None;
        }

        public static void DisplayHelpFile()
        {
            try
            {
                string location = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // Looks for Help\<UI culture name>\MediaControllerHelp.htm beside the executing
                // assembly and opens it through the shell; a missing file or failed launch is
                // ignored.
                string filepath = Path.Combine(location, string.Format("Help\\{0}\\MediaControllerHelp.htm", System.Globalization.CultureInfo.CurrentUICulture.Name));
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(filepath);
                startInfo.UseShellExecute = true;
                System.Diagnostics.Process.Start(startInfo);
            }
            catch (FileNotFoundException)
            { }
            catch (System.ComponentModel.Win32Exception)
            { }
        }

        public static bool IsDeviceAccessible(UPNPAVTOOLKITlib.IUPnPDevice device)
        {
            try 
            {
                UPNPLib.IUPnPDeviceDocumentAccess access = (UPNPLib.IUPnPDeviceDocumentAccess)device;
                TcpClient tcp = new TcpClient();
                Uri deviceAccess = new Uri(access.GetDocumentURL());

                // Reachability is judged by a TCP connect to the host and port of the description
                // URL, waited on for at most 2000 ms.
                IAsyncResult result = tcp.BeginConnect(deviceAccess.Host, deviceAccess.Port, null, null);
                tcp.ReceiveTimeout = 2000;
                try
                {
                    // A timeout raises StandardErrorException, which the catch below turns into
                    // false; a rethrown InvalidComObjectException, or a failed cast above, reaches
                    // the outer catch and also gives false, so true comes only after EndConnect
                    // succeeds.
                    if (!result.AsyncWaitHandle.WaitOne(2000) || !result.IsCompleted)
                    {
                        tcp.Close();
                        throw new StandardErrorException(StandardError.Generic);
                    }

                    tcp.EndConnect(result);
                    tcp.Close();
                    return true;
                }
                catch (System.Runtime.InteropServices.InvalidComObjectException ex)
                {
                    tcp.Close();
                    throw ex;
                }
                catch (Exception)
                {
                    tcp.Close();
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        public static string SanitizeDIDLLiteString(string xml)
        {
            try
            {
                // Every "dlna:" text is removed before parsing, so dlna-prefixed names lose their
                // prefix and no longer need that namespace declared.
                xml = xml.Replace("dlna:", "");

                XmlDocument xmldocMeta = new XmlDocument();
                xmldocMeta.XmlResolver = null;

                xmldocMeta.LoadXml(xml);

                string xmlhead = "<DIDL-Lite xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns=\"urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/\" xmlns:upnp=\"urn:schemas-upnp-org:metadata-1-0/upnp/\"></DIDL-Lite>";

                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(xmlhead);
                // Only the contents of the source root are kept, placed under a fresh DIDL-Lite
                // root that declares the dc, default DIDL-Lite and upnp namespaces; the incoming
                // root's own attributes are dropped.
                xmldoc.DocumentElement.InnerXml = xmldocMeta.DocumentElement.InnerXml;
                return xmldoc.OuterXml;
            }
            catch (Exception)
            {
                XmlDocument xmldoc = new XmlDocument();
                xml = xml.Replace("dlna:", "");

                string newxmlstr = "";
                try
                {
                    // When the text does not parse, everything up to and including the first '>'
                    // is dropped and the rest becomes the inner XML; an error from setting
                    // InnerXml below is not caught and reaches the caller.
                    newxmlstr = xml.Substring(xml.IndexOf('>') + 1, xml.Length - xml.IndexOf('>') - 1);
                }
                catch (Exception e)
                {
                    FileLogger.Instance.Log(LogLevel.CRITICAL, "SanitizeDIDLLiteString2 : " + e);
                }
                string xmlhead = "<DIDL-Lite xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns=\"urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/\" xmlns:upnp=\"urn:schemas-upnp-org:metadata-1-0/upnp/\"></DIDL-Lite>";
                xmldoc.LoadXml(xmlhead);
                xmldoc.DocumentElement.InnerXml = newxmlstr;

                return xmldoc.OuterXml;
            }
        }

        /// <summary>
        /// Returns the text of a microsoft:userRatingInStars element that is the first child of a
        /// desc directly under the first child item, the last such desc winning; an empty string
        /// comes back when that structure is absent, and an exception leaves rate as it was.
        /// </summary>
        public static string SanitizeDIDLLiteString_2(string xml)
        {
            string rate = string.Empty;
            XmlDocument xmldocMeta = new XmlDocument();
            xmldocMeta.XmlResolver = null;

            try
            {
                xmldocMeta.LoadXml(xml);

                string xmlhead = "<DIDL-Lite xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns=\"urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/\" xmlns:upnp=\"urn:schemas-upnp-org:metadata-1-0/upnp/\"></DIDL-Lite>";

                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(xmlhead);
                xmldoc.DocumentElement.InnerXml = xmldocMeta.DocumentElement.InnerXml;

                XmlNode xn = xmldoc.DocumentElement;
                if (xn.HasChildNodes)
                {
                    if (xn.FirstChild.Name.Equals("item"))
                    {
                        XmlNodeList xnl = xn.FirstChild.ChildNodes;
                        foreach (XmlNode node in xnl)
                        {
                            if (node.Name.Equals("desc") && node.FirstChild.Name.Equals("microsoft:userRatingInStars"))
                            {
                                rate = node.FirstChild.InnerText;
                            }
                        }
                    }
                } 
            }
            catch(Exception)
            {
                xmldocMeta = null;
            }
                return rate;
        }

        public static string ReplaceInvalidFileNameChars(string fileName, string replace)
        {
            try
            {
                char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
                // Each character from Path.GetInvalidFileNameChars is replaced, e.g. "a:b?c" with
                // "_" gives "a_b_c"; on an exception the partly replaced name is returned.
                foreach (char c in invalidFileNameChars)
                {
                    fileName = fileName.Replace(c.ToString(), replace);
                }

                return fileName;
            }
            catch
            {
                return fileName;
            }
            
        }

        public static TimeSpan GetTimeSpan(string timespan)
        {
            TimeSpan ts = TimeSpan.Zero;
            // TryParse sets ts to TimeSpan.Zero on failure, so "00:03:15" gives 3 min 15 s while
            // unparsable or null text gives zero.
            TimeSpan.TryParse(timespan, out ts);
            return ts;
        }

        public static string GetFileSizeString(double byteCount)
        {
            string size = "0 KB";
            // Uses 1024-based units and "##.##", which drops trailing zeros: 1536 gives "1.5 KB",
            // 2048 gives "2 KB". Any size above 0 and below 1024 shows as "1 KB"; zero or negative
            // stays "0 KB".
            if (byteCount >= 1073741824.0)
                size = String.Format("{0:##.##}", byteCount / 1073741824.0) + " GB";
            else if (byteCount >= 1048576.0)
                size = String.Format("{0:##.##}", byteCount / 1048576.0) + " MB";
            else if (byteCount >= 1024.0)
                size = String.Format("{0:##.##}", byteCount / 1024.0) + " KB";
            else if (byteCount > 0 && byteCount < 1024.0)
                size = "1 KB";
            return size;
        }

        /// <summary>
        /// Get DMR ip address from IUPnPDevice device.
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static IPAddress GetDeviceIPAddress(UPNPAVTOOLKITlib.IUPnPDevice device)
        {
            try
            {
                FileLogger.Instance.Log(LogLevel.INFO, "GetDeviceIPAddress : " + device.FriendlyName);
                UPNPLib.IUPnPDeviceDocumentAccess access = (UPNPLib.IUPnPDeviceDocumentAccess)device;
                Uri deviceAccess = new Uri(access.GetDocumentURL());

                FileLogger.Instance.Log(LogLevel.INFO, "GetDeviceIPAddress DocumentURL : " + deviceAccess.ToString());
                FileLogger.Instance.Log(LogLevel.INFO, "GetDeviceIPAddress Host : " + deviceAccess.Host);
                // The host may be a name or an IP literal; the first resolved address is returned,
                // and null on any failure, including an empty lookup result.
                IPAddress[] address = Dns.GetHostAddresses(deviceAccess.Host);
                return address[0];
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Extract path branch from file full path
        /// </summary>
        /// <param name="path"></param>
        /// <param name="layer"></param>
        /// <returns></returns>
        public static string ExtractPathBranch(string path, int layer)
        {
            string result = string.Empty;
            // Splits on both '\' and '/', then rebuilds the last layer segments joined by '\':
            // "C:/Music/Rock/song.mp3" with layer 2 gives "Rock\song.mp3". Layer 0 or less gives
            // an empty string, a layer beyond the segment count gives the whole path with
            // backslashes, and a trailing separator counts as an empty last segment.
            string[] pathStr = path.Split(new char[] { '\\', '/' });
            int index = pathStr.Length - 1;
            int lay = 0;
            while (0 <= index)
            {
                if (lay >= layer)
                    break;

                result = lay == 0 ? pathStr[index] : pathStr[index] + "\\" + result;
                index--;
                lay++;
            }
            return result;
        }

        public static string GetMacAddress(string ipaddress)
        {
            Byte[] byte_mac_addr = new Byte[6];
            UInt32 mac_addr_len = (UInt32)byte_mac_addr.Length;

            IPAddress ipaddr = IPAddress.Parse(ipaddress);
            byte[] ip_addr = ipaddr.GetAddressBytes();
            // The address bytes are passed in network order as one 32-bit value; IPAddress.Parse
            // throws for text that is not an address, and a non-zero SendARP result gives null.
            Int32 ip = BitConverter.ToInt32(ip_addr, 0);

            if (NativeMethods.SendARP(ip, 0, byte_mac_addr, ref mac_addr_len) != 0)
                return null;

            StringBuilder macAddressAsString = new StringBuilder(byte_mac_addr.Length);
            // All six buffer bytes are written as two-digit uppercase hex separated by '-', e.g.
            // "00-1A-2B-3C-4D-5E", whatever length SendARP reported.
            for (int i = 0; i < byte_mac_addr.Length; i++)
            {
                if (i != 0)
                    macAddressAsString.Append("-");
                macAddressAsString.Append(byte_mac_addr[i].ToString("X2"));
            }
            return macAddressAsString.ToString();
        }

    }
}
