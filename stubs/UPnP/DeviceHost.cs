// Stand-in for the devices on the network: each UPnP device description file in a folder is one
// device, and the folder is served over HTTP on 127.0.0.1 so description and SCPD URLs resolve
// on this machine. The folder is the UPNP_DEVICES environment variable, or "devices" beside this
// assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;

namespace UPNPLib
{
    internal static class DeviceHost
    {
        internal static readonly XNamespace DeviceNs = "urn:schemas-upnp-org:device-1-0";
        private static readonly object sync = new object();
        private static HttpListener listener;
        private static string baseUrl;

        internal static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("UPNP_DEVICES");
                if (string.IsNullOrEmpty(folder))
                    // CodeBase, not Location, which a shadow copy moves away from the folder.
                    folder = Path.Combine(Path.GetDirectoryName(new Uri(typeof(DeviceHost).Assembly.CodeBase).LocalPath), "devices");
                return Path.GetFullPath(folder);
            }
        }

        /// <summary>
        /// Base URL of the HTTP server, started on first use at a free port.
        /// </summary>
        internal static string BaseUrl
        {
            get
            {
                lock (sync)
                {
                    if (listener == null)
                    {
                        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                        probe.Start();
                        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                        probe.Stop();
                        baseUrl = string.Format("http://127.0.0.1:{0}/", port);
                        listener = new HttpListener();
                        listener.Prefixes.Add(baseUrl);
                        listener.Start();
                        Thread thread = new Thread(Serve);
                        thread.IsBackground = true;
                        thread.Start();
                    }
                    return baseUrl;
                }
            }
        }

        private static void Serve()
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    string relative = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
                    string path = Path.GetFullPath(Path.Combine(Folder, relative));
                    if (path.StartsWith(Folder) && File.Exists(path))
                    {
                        byte[] content = File.ReadAllBytes(path);
                        context.Response.ContentType = "text/xml; charset=\"utf-8\"";
                        context.Response.ContentLength64 = content.Length;
                        context.Response.OutputStream.Write(content, 0, content.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                }
                catch (Exception)
                {
                    context.Response.StatusCode = 500;
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        /// <summary>
        /// Every device description in the folder, read afresh on each call.
        /// </summary>
        internal static List<UPnPDeviceClass> Devices()
        {
            List<UPnPDeviceClass> devices = new List<UPnPDeviceClass>();
            if (!Directory.Exists(Folder))
                return devices;
            foreach (string file in Directory.GetFiles(Folder, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
            {
                XDocument doc;
                try
                {
                    doc = XDocument.Load(file);
                }
                catch (Exception)
                {
                    continue;
                }
                XElement device = doc.Root.Element(DeviceNs + "device");
                if (doc.Root.Name == DeviceNs + "root" && device != null)
                    devices.Add(new UPnPDeviceClass(device, Path.GetFileName(file)));
            }
            return devices;
        }

        /// <summary>
        /// Path in the folder of a file named by a URL relative to the folder root.
        /// </summary>
        internal static string LocalPath(string url)
        {
            return Path.Combine(Folder, url.TrimStart('/'));
        }
    }
}
