/*
 * Keeps the table of media servers found on the network, keyed by unique device name, and tells
 * registered observers when servers appear, disappear, or when a search finishes. FindServers
 * starts discovery with ServerAdded, ServerRemoved and ServerSearchComplete as callbacks;
 * ServerAdded builds a Server for each new UDN, and ServerRemoved drops it. FindByUDN, Present,
 * GetActiveByUDN and CheckAccess read or update the same table under a lock on ServerMap. Server
 * objects call back into Present, CheckAccess and ReportRemoval through their ServerManager
 * property.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using System.Net;

using UPNPLib;

using DMCStack.Utils;
using DMCStack.Common;

namespace DMCStack.MediaServer
{
    public class ServerManager : IServerManager
    {
        FileLogger Logger = FileLogger.Instance;

        /// <summary>
        /// Locked on itself by the discovery callbacks and by Present, CheckAccess, GetActiveByUDN
        /// and FindByUDN.
        /// </summary>
        private Dictionary<String, Server> ServerMap = new Dictionary<String, Server>();

        /// <summary>
        /// Used for discovery and to look a device up again when its COM wrapper fails in
        /// CheckAccess.
        /// </summary>
        private UPnPFinder serverFinder = new UPnPFinder();

        private List<IServerManagerCallback> _CallbackObservers = new List<IServerManagerCallback>();

        /// <summary>
        /// This is the live list: observers are added to it directly, and each notification walks
        /// it with ForEach.
        /// </summary>
        public List<IServerManagerCallback> Observers { get { return this._CallbackObservers; } }

        public ServerManager()
        {
            
        }

        public void FindServers()
        {
            Logger.Log(LogLevel.DEBUG, "FindServers");
            const string service = "urn:schemas-upnp-org:device:MediaServer:1";
        
            serverFinder.Find(service, ServerAdded, ServerRemoved, ServerSearchComplete);
        }

        /// <summary>
        /// Static, so it is shared by every ServerManager instance. It holds raw discovered devices
        /// by UDN as the fallback source for FindByUDN and is accessed under the ServerMap lock.
        /// </summary>
        private static Dictionary<String, UPnPDevice> UPNPDeviceList = new Dictionary<String, UPnPDevice>();

        /// <summary>
        /// Resolves udn first with a fresh UPnPFinder lookup and then from the devices remembered
        /// during discovery, storing the new Server in ServerMap and replacing any entry for that
        /// UDN. Unlike ServerAdded, it leaves NetworkInterfaceAddress unset. Returns null when
        /// neither source knows the UDN. Because dictionary keys are unique, an exception while
        /// building from the matching remembered device is swallowed and also leads to null.
        /// </summary>
        public Server FindByUDN(string udn)
        {
            UPnPFinder finder = new UPnPFinder();
            UPnPDevice device = finder.FindByUDN(udn);
            if (device != null)
            {
                IUPnPDevice inDevice = device;
                Server server = new Server()
                {
                    ServerManager = this,
                    InternalDevice = (UPNPAVTOOLKITlib.IUPnPDevice)device,
                    UniqueDeviceName = inDevice.UniqueDeviceName,
                    Name = Helper.FormatFriendlyName(inDevice.FriendlyName),
                    ModelName = inDevice.ModelName,
                    Description = inDevice.Description,
                    IPAddress = Helper.GetDeviceIPAddress((UPNPAVTOOLKITlib.IUPnPDevice)device),
                };
                lock (ServerMap)
                    ServerMap[inDevice.UniqueDeviceName] = server;

                return server;
            }

            // The discovery callbacks change the shared list under the same lock.
            lock (ServerMap)
            {
                foreach (KeyValuePair<String, UPnPDevice> entry in UPNPDeviceList)
                {
                    try
                    {
                        if (entry.Key.Equals(udn))
                        { 
                            Server server = new Server()
                            {
                                ServerManager = this,
                                InternalDevice = (UPNPAVTOOLKITlib.IUPnPDevice)entry.Value,
                                UniqueDeviceName = entry.Value.UniqueDeviceName,
                                Name = Helper.FormatFriendlyName(entry.Value.FriendlyName),
                                ModelName = entry.Value.ModelName,
                                Description = entry.Value.Description,
                                IPAddress = Helper.GetDeviceIPAddress((UPNPAVTOOLKITlib.IUPnPDevice)entry.Value),
                            };
                            ServerMap[entry.Value.UniqueDeviceName] = server;

                            return server;
                        }
                    }
                    catch
                    { }
                }
            }

            return null;
        }

        public bool Present(String uniquename)
        {
            bool present = false;
            lock (ServerMap)
                present = ServerMap.ContainsKey(uniquename);

            return present;
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an unknown udn, so call Present
        /// first when the UDN may be gone.
        /// </summary>
        public Server GetActiveByUDN(String udn)
        {
            Server server = null;
            lock (ServerMap)
                server = ServerMap[udn];

            return server;
        }

        /// <summary>
        /// Present takes the same lock again; Monitor locks are reentrant, so the nested call does
        /// not block. If the stored COM device throws InvalidComObjectException, the UDN is looked
        /// up again, the fresh device replaces InternalDevice on the stored Server, and its
        /// reachability is returned. If that lookup finds nothing, the answer is false.
        /// </summary>
        public bool CheckAccess(String uniquename)
        {
            lock (ServerMap)
            {
                if (Present(uniquename))
                {
                    try
                    {
                        var device = ServerMap[uniquename].InternalDevice;
                        return Helper.IsDeviceAccessible(device);
                    }
                    catch (InvalidComObjectException)
                    {
                        var info = (UPNPAVTOOLKITlib.IUPnPDevice)serverFinder.FindByUDN(uniquename);
                        if (info != null)
                        {
                            ServerMap[uniquename].InternalDevice = info;
                            return Helper.IsDeviceAccessible(info);
                        }else
                        {
                            return false;
                        }
                    }
                }
            }
            return false;
        }

        public void ReportRemoval(Server server)
        {
            // Runs the same path as a removal seen by discovery, with 0 as the find data.
            ServerRemoved(0, server.UniqueDeviceName);
        }

        /// <summary>
        /// For an unseen UDN, builds a Server that includes the address of the interface it was
        /// found on, stores it in both ServerMap and UPNPDeviceList, and notifies observers after
        /// the lock is released. For a known UDN, it only updates a changed friendly name and sends
        /// no notification. Any exception is swallowed, which also skips the notification.
        /// </summary>
        private void ServerAdded(int lFindData, UPnPDevice pDevice, ref Guid pIntf)
        {
            try
            {
                IUPnPDevice device = pDevice;
                if (device != null)
                {
                    Server server = null;
                    lock (ServerMap)
                    {
                        if (ServerMap.ContainsKey(device.UniqueDeviceName) == false)
                        {
                            server = new Server()
                            {
                                ServerManager = this,
                                InternalDevice = (UPNPAVTOOLKITlib.IUPnPDevice)pDevice,
                                UniqueDeviceName = device.UniqueDeviceName,
                                Name = Helper.FormatFriendlyName(device.FriendlyName),
                                ModelName = device.ModelName,
                                Description = device.Description,
                                NetworkInterfaceAddress = Helper.GetIPAddressForInterface(pIntf),
                                IPAddress = Helper.GetDeviceIPAddress((UPNPAVTOOLKITlib.IUPnPDevice)pDevice),
                            };

                            ServerMap.Add(device.UniqueDeviceName, server);
                            UPNPDeviceList.Add(pDevice.UniqueDeviceName, pDevice);
                        }
                        else
                        {
                            if (ServerMap[device.UniqueDeviceName].Name != Helper.FormatFriendlyName(device.FriendlyName))
                            {
                                ServerMap[device.UniqueDeviceName].Name = Helper.FormatFriendlyName(device.FriendlyName);
                            }
                            return;
                        }
                    }

                    if (server != null)
                        Observers.ForEach(o => o.ServerAdded(server));

                    
                    Logger.Log(LogLevel.INFO, "ServerAdded {0}, {1}", device.UniqueDeviceName, device.FriendlyName);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Public entry that drops a UDN through the same path as ReportRemoval.
        /// </summary>
        public void ServerRemove(string uid)
        {
            ServerRemoved(0, uid);
        }

        /// <summary>
        /// Removing a UDN that is not stored leaves both dictionaries unchanged, yet observers are
        /// still notified. They receive a new Server holding only the UDN and this manager, not the
        /// instance that was in the map.
        /// </summary>
        private void ServerRemoved(int lFindData, String bstrUDN)
        {
            Logger.Log(LogLevel.OFF, "ServerRemoved {0}, Data {1}", bstrUDN, lFindData);
            
            lock (ServerMap)
            {
                ServerMap.Remove(bstrUDN);
                UPNPDeviceList.Remove(bstrUDN);
            }

            Server theServer = new Server();
            theServer.ServerManager = this;
            theServer.UniqueDeviceName = bstrUDN;
      
            if (theServer != null)
            {
                Observers.ForEach(o => o.ServerRemoved(theServer));
            }
        }

        private void ServerSearchComplete(int lFindData)
        {
            Logger.Log(LogLevel.DEBUG, "Server SearchComplete {0}", lFindData);
            Observers.ForEach(o => o.ServerSearchComplete());
        }
    }
}
