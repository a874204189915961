/*
 * Checks whether the renderer window for the current user exists, found by a per-user window class
 * name, and reads the renderers saved in the per-user DmrItemList.xml back as DMR objects. It also
 * keeps the first local IPv4 address in a static field so later calls skip the DNS lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using System.Net;
using System.Resources;
using System.Windows;
using System.Net.Sockets;

namespace DMCStack.Utils
{
    public class DMRHelper
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string strClassName, string strWindowName);

        /// <summary>
        /// FindWindow treats a null window name as matching any title, so only the class name
        /// decides the search.
        /// </summary>
        private static string DMRTitle
        {
            get { return null; }
        }

        private static string DMRClassName
        {
            get { return "SmartShareDMR_" + UserInfo.UserName; }
        }

        /// <summary>
        /// Built once, when the class is first used; UserApplicationDirectory is joined without a
        /// separator, so it must already end with one.
        /// </summary>
        private static string DMRListXmlFileName = UserSettings.Instance.UserApplicationDirectory + @"User\" + string.Format(@"{0}\DmrItemList.xml", UserInfo.UserName);
        private static string myIpAddress = "";


        public static string GetCurrentIPAddress()
        {
            if (myIpAddress == "")
            {
                // The Address property throws for IPv6 entries and the empty catch skips them, so
                // the first IPv4 address wins; with none, the empty string stays and the next call
                // looks again.
                IPHostEntry localhost = Dns.GetHostEntry("");
                for (int i = 0; i < localhost.AddressList.Length; i++)
                {
                    try
                    {
                        if (localhost.AddressList[i].Address.ToString() != null)
                        {
                            myIpAddress = localhost.AddressList[i].ToString();
                            return myIpAddress;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return myIpAddress;
        }

        public static bool IsDMRStart
        {
            get
            {
                IntPtr hwnd = FindWindow(DMRClassName, DMRTitle);
                if (hwnd != IntPtr.Zero)
                    return true;
                else
                    return false;
            }
        }

        public static List<DMR> GetRendererItems()
        {
            XElement XEDMRItems = XElement.Load(DMRListXmlFileName);
            IEnumerable<XElement> els = from el in XEDMRItems.Elements("DMR") select el;
            List<DMR> listDmrList = new List<DMR>();

            foreach (XElement el in els)
            {
                try
                {
                    // SharingStatus is true only for the exact text "True". A missing attribute
                    // throws NullReferenceException and the catch rebuilds the entry with an empty
                    // IpAddress, so entries saved without IpAddress still load; any other missing
                    // attribute throws again from the catch.
                    listDmrList.Add(new DMR(el.Attribute("NickName").Value, el.Attribute("DeviceName").Value, el.Attribute("UID").Value,
                                        (el.Attribute("SharingStatus").Value == "True"), el.Attribute("ActiveIconName").Value, el.Attribute("DefaultIconName").Value,
                                        el.Attribute("MacAddress").Value, el.Attribute("ModelName").Value, el.Attribute("IpAddress").Value));
                }
                catch
                {
                    listDmrList.Add(new DMR(el.Attribute("NickName").Value, el.Attribute("DeviceName").Value, el.Attribute("UID").Value,
                                        (el.Attribute("SharingStatus").Value == "True"), el.Attribute("ActiveIconName").Value, el.Attribute("DefaultIconName").Value,
                                        el.Attribute("MacAddress").Value, el.Attribute("ModelName").Value, ""));
                }
            }

            return listDmrList;
        }
    }
}
