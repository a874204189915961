// Stand-in for the Windows UPnP control point API (UPNPLib): a device finder over the devices that
// DeviceHost serves, and the device objects it hands out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace UPNPLib
{
    public interface IUPnPDeviceFinder
    {
        UPnPDevices FindByType(string bstrTypeURI, int dwFlags);
        UPnPDevice FindByUDN(string bstrUDN);
        int CreateAsyncFind(string bstrTypeURI, int dwFlags, object punkDeviceFinderCallback);
        void StartAsyncFind(int lFindData);
        void CancelAsyncFind(int lFindData);
    }

    public interface IUPnPHttpHeaderControl
    {
        void AddRequestHeaders(string bstrHttpHeaders);
    }

    public interface IUPnPAddressFamilyControl
    {
        void SetAddressFamily(int dwFlags);
    }

    public interface IUPnPDeviceFinderCallback
    {
        void DeviceAdded(int lFindData, UPnPDevice pDevice);
        void DeviceRemoved(int lFindData, string bstrUDN);
        void SearchComplete(int lFindData);
    }

    public interface IUPnPDeviceFinderAddCallbackWithInterface
    {
        void DeviceAddedWithInterface(int lFindData, UPnPDevice pDevice, ref Guid pguidInterface);
    }

    public interface IUPnPDevice
    {
        string UniqueDeviceName { get; }
        string FriendlyName { get; }
        string Description { get; }
        string ModelName { get; }
        string ModelNumber { get; }
        string ManufacturerName { get; }
        UPnPServices Services { get; }
    }

    public interface UPnPDevice : IUPnPDevice
    {
    }

    public interface IUPnPDeviceDocumentAccess
    {
        string GetDocumentURL();
    }

    public interface IUPnPService
    {
        string ServiceTypeIdentifier { get; }
    }

    /// <summary>
    /// A read-only list of what the finder or a device hands out.
    /// </summary>
    public class UPnPList<T> : IEnumerable
    {
        private readonly List<T> items;

        internal UPnPList(List<T> items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return items.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class UPnPServices : UPnPList<IUPnPService>
    {
        internal UPnPServices(List<IUPnPService> services) : base(services)
        {
        }
    }

    public class UPnPDevices : UPnPList<UPnPDevice>
    {
        internal UPnPDevices(List<UPnPDevice> devices) : base(devices)
        {
        }
    }

    internal class UPnPServiceClass : IUPnPService
    {
        internal UPnPServiceClass(XElement service)
        {
            ServiceTypeIdentifier = (string)service.Element(DeviceHost.DeviceNs + "serviceType");
            SCPDURL = (string)service.Element(DeviceHost.DeviceNs + "SCPDURL");
            ControlURL = (string)service.Element(DeviceHost.DeviceNs + "controlURL");
        }

        public string ServiceTypeIdentifier { get; private set; }
        internal string SCPDURL { get; private set; }
        internal string ControlURL { get; private set; }
    }

    /// <summary>
    /// One device of the folder: both libraries' device interface and the document access.
    /// </summary>
    internal class UPnPDeviceClass : UPnPDevice, IUPnPDeviceDocumentAccess, UPNPAVTOOLKITlib.IUPnPDevice
    {
        private readonly XElement device;
        private readonly string fileName;

        internal UPnPDeviceClass(XElement device, string fileName)
        {
            this.device = device;
            this.fileName = fileName;
        }

        private string Value(string name)
        {
            return (string)device.Element(DeviceHost.DeviceNs + name);
        }

        internal string DeviceType { get { return Value("deviceType"); } }
        public string UniqueDeviceName { get { return Value("UDN"); } }
        public string FriendlyName { get { return Value("friendlyName"); } }
        public string Description { get { return Value("modelDescription"); } }
        public string ModelName { get { return Value("modelName"); } }
        public string ModelNumber { get { return Value("modelNumber"); } }
        public string ModelURL { get { return Value("modelURL"); } }
        public string ManufacturerName { get { return Value("manufacturer"); } }

        internal List<UPnPServiceClass> ServiceList
        {
            get
            {
                XElement list = device.Element(DeviceHost.DeviceNs + "serviceList");
                if (list == null)
                    return new List<UPnPServiceClass>();
                return list.Elements(DeviceHost.DeviceNs + "service").Select(s => new UPnPServiceClass(s)).ToList();
            }
        }

        public UPnPServices Services
        {
            get { return new UPnPServices(ServiceList.Cast<IUPnPService>().ToList()); }
        }

        internal UPnPServiceClass Service(string serviceType)
        {
            return ServiceList.FirstOrDefault(s => s.ServiceTypeIdentifier == serviceType);
        }

        public string GetDocumentURL()
        {
            return DeviceHost.BaseUrl + Uri.EscapeDataString(fileName);
        }
    }

    public class UPnPDeviceFinderClass : IUPnPDeviceFinder, IUPnPHttpHeaderControl, IUPnPAddressFamilyControl
    {
        private class Search
        {
            public string Type;
            public object Callback;
            public volatile bool Cancelled;
        }

        private static int lastFindData;
        private readonly Dictionary<int, Search> searches = new Dictionary<int, Search>();

        public UPnPDevices FindByType(string bstrTypeURI, int dwFlags)
        {
            return new UPnPDevices(DeviceHost.Devices().Where(d => d.DeviceType == bstrTypeURI).Cast<UPnPDevice>().ToList());
        }

        public UPnPDevice FindByUDN(string bstrUDN)
        {
            return DeviceHost.Devices().FirstOrDefault(d => d.UniqueDeviceName == bstrUDN);
        }

        public int CreateAsyncFind(string bstrTypeURI, int dwFlags, object punkDeviceFinderCallback)
        {
            int findData = Interlocked.Increment(ref lastFindData);
            lock (searches)
                searches[findData] = new Search { Type = bstrTypeURI, Callback = punkDeviceFinderCallback };
            return findData;
        }

        /// <summary>
        /// Reports each matching device and then the end of the search on a worker thread. An
        /// exception thrown by the callback is dropped, so it stops nothing.
        /// </summary>
        public void StartAsyncFind(int lFindData)
        {
            Search search;
            lock (searches)
                search = searches[lFindData];
            Thread thread = new Thread(() =>
            {
                // The folder is searched once. SearchComplete ends the reports, and neither
                // DeviceRemoved nor devices added to the folder later are ever reported, unlike
                // the Windows finder, which keeps reporting until CancelAsyncFind.
                foreach (UPnPDevice device in FindByType(search.Type, 0))
                {
                    if (search.Cancelled)
                        return;
                    Guid intf = Guid.Empty;
                    Report(() =>
                    {
                        var withInterface = search.Callback as IUPnPDeviceFinderAddCallbackWithInterface;
                        if (withInterface != null)
                            withInterface.DeviceAddedWithInterface(lFindData, device, ref intf);
                        else
                            ((IUPnPDeviceFinderCallback)search.Callback).DeviceAdded(lFindData, device);
                    });
                }
                if (!search.Cancelled)
                    Report(() => ((IUPnPDeviceFinderCallback)search.Callback).SearchComplete(lFindData));
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private static void Report(Action report)
        {
            try
            {
                report();
            }
            catch (Exception)
            {
            }
        }

        public void CancelAsyncFind(int lFindData)
        {
            lock (searches)
            {
                Search search;
                if (searches.TryGetValue(lFindData, out search))
                {
                    search.Cancelled = true;
                    searches.Remove(lFindData);
                }
            }
        }

        /// <summary>
        /// The headers are dropped in this stub; the Windows finder adds them to its SSDP search
        /// requests.
        /// </summary>
        public void AddRequestHeaders(string bstrHttpHeaders)
        {
        }

        /// <summary>
        /// The flags are ignored here; on Windows they limit the search to IPv4 or IPv6.
        /// </summary>
        public void SetAddressFamily(int dwFlags)
        {
        }
    }
}
