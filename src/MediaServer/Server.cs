/*
 * Wraps one discovered UPnP media server and reads its content tree through a
 * ContentDirectoryClass that is created once and reused. GetContainers and GetContainerFirstItem
 * page through Browse or Search results, prepare each DIDL-Lite page, parse it into a
 * UPnPObjectCollectionClass and keep only the objects the device's ContainerValidator accepts,
 * wrapping them as LibraryContainer. IsValid and Validate ask the owning IServerManager whether
 * the device is still listed and reachable, so ServerManager must be set before they are called.
 * Failures caught as SystemException are logged and become empty lists or null instead of
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;

using UPNPAVTOOLKITlib;
using DMCStack.Utils;
using DMCStack.Common;

namespace DMCStack.MediaServer
{
    public class Server : IDisposable
    {
        ILog Logger = FileLogger.Instance;

        /// <summary>
        /// Set by the first Dispose call, so later calls, including the finalizer's, do nothing.
        /// </summary>
        private bool disposed = false;

        private IServerManager _serverManager = null;

        /// <summary>
        /// Cache filled by GetContentDirectory; it stays null until the first Init succeeds.
        /// </summary>
        private ContentDirectoryClass ContentDirectory { get; set; }

        public IServerManager ServerManager
        {
            get { return this._serverManager; }
            set { this._serverManager = value; }
        }

        public IUPnPDevice InternalDevice { get; set; }

        private bool isAggregation = false;
        public bool IsAggregation
        {
            get { return isAggregation; }
            set { isAggregation = value; }
        }

        public int ContentsCount = 0;
        public int MovieCount = 0;
        public int PhotoCount = 0;
        public int MusicCount = 0;

        public bool IsAggregationCompleted = false;

        public String UniqueDeviceName { get; set; }

        public String Name { get; set; }

        public String ModelName { get; set; }

        public String Description { get; set; }

        /// <summary>
        /// ServerManager sets this only for servers built in its discovery callback; servers built
        /// by FindByUDN leave it null.
        /// </summary>
        public IPAddress NetworkInterfaceAddress { get; set; }

        public IPAddress IPAddress { get; set; }

        public Server()
        {

        }

        /// <summary>
        /// Only stores the device; the name, model and address properties stay unset until the
        /// caller assigns them.
        /// </summary>
        public Server(IUPnPDevice device)
            : this()
        {
            InternalDevice = device;
        }

        /// <summary>
        /// Returns the cached ContentDirectoryClass, creating and initialising it from
        /// InternalDevice on first use. If creation or Init throws, the error is logged and the
        /// still-null cache is returned, so the next call tries again. A null result makes the
        /// caller's Browse throw NullReferenceException, which the caller's SystemException handler
        /// logs, so the caller returns an empty list.
        /// </summary>
        internal ContentDirectoryClass GetContentDirectory()
        {
            try
            {
                if (this.ContentDirectory != null)
                    return this.ContentDirectory;

                FileLogger.Instance.Log(LogLevel.OFF, string.Format("DEV (TEST LOG) ===== Server GetContentDirectory Start : {0}", Name));
                ContentDirectoryClass localCdc = new ContentDirectoryClass();
                localCdc.Init(this.InternalDevice);

                FileLogger.Instance.Log(LogLevel.OFF, string.Format("DEV (TEST LOG) ===== Server GetContentDirectory End : {0}", Name));

                // The cache is assigned only after Init succeeds, so a half-initialised object is
                // never stored.
                return this.ContentDirectory = localCdc;
            }
            catch (Exception e)
            {
                FileLogger.Instance.Log(LogLevel.CRITICAL, "GetContentDirectory : " + e);
            }

            return this.ContentDirectory;
        }

        /// <summary>
        /// Lists the containers directly under the root object "0", sorted by title, in pages of 10
        /// until a Browse returns nothing. For example, 23 containers arrive as 10, 10 and 3; a
        /// fourth call at index 23 returns 0 and ends the loop. A COMException from Browse ends
        /// paging but keeps the pages already read.
        /// </summary>
        [STAThread]
        public List<LibraryContainer> GetContainers()
        {
            var items = new List<LibraryContainer>();

            ContentDirectoryClass cdc = null;

            try
            {
                cdc = GetContentDirectory();

                string result = string.Empty;
                uint numresults = 0;
                uint totalChildren = 0;
                uint updateId = 0;

                uint index = 0;
                while (true)
                {
                    const string filter = "upnp:class EQU \"object.container\"";


                    try
                    {
                        // Locking on this Server makes Browse calls from different threads on the
                        // shared cached ContentDirectoryClass run one at a time.
                        lock (this)
                        {
                            cdc.Browse("0", "BrowseDirectChildren", filter, index, 10, string.Empty, ref result, ref numresults, ref totalChildren, ref updateId);
                        }
                    }
                    catch (System.Runtime.InteropServices.COMException exception)
                    {
                        Logger.Log(LogLevel.CRITICAL, "GetContainers", exception);
                        break;
                    }

                    if (numresults == 0)
                        break;

                    // The index advances by the count actually returned, not by the page size, so
                    // short pages from a server do not skip any objects.
                    index += numresults;


                    var objlist = new UPnPObjectCollectionClass();

                    // An undeclared dlna prefix makes the XML unparsable. When dlna:dlnaManaged
                    // appears without a dlna namespace declaration, the declaration is inserted
                    // next to the upnp one. This only works if the upnp declaration appears in
                    // exactly this form.
                    if ((result.Contains("dlna:dlnaManaged") == true) && (result.Contains("xmlns:dlna=") == false))
                        result = result.Replace("xmlns:upnp=\"urn:schemas-upnp-org:metadata-1-0/upnp/\"", "xmlns:upnp=\"urn:schemas-upnp-org:metadata-1-0/upnp/\" xmlns:dlna=\"urn:schemas-upnp-org:metadata-1-5/dlna/\"");
                    
                    objlist.Init(Helper.SanitizeDIDLLiteString(result));

                    foreach (IUPnPObject obj in objlist)
                    {
                        // Only objects whose Id the validator for this device accepts become
                        // LibraryContainer entries.
                        if (ContainerValidator.FromServer(InternalDevice).IsValid(obj.Id))
                            items.Add(new LibraryContainer(this, obj));
                    }

                    // Each page builds its own collection, and that collection is released here
                    // before the next Browse.
                    Marshal.ReleaseComObject(objlist);
                }

                // Sorting happens once, after all pages are collected.
                items.Sort(SortContainerByName);
                
            }
            catch (SystemException e)
            {
                Logger.Log(LogLevel.CRITICAL, "GetContainers", e);
            }

            return items;
        }

        /// <summary>
        /// Lists the direct children of lc, sorted by title, in pages of 200 and with the listed
        /// metadata fields. A non-container lc gives an empty list without any network call. Unlike
        /// the root listing, a COMException here is logged at INFO level and simply ends paging.
        /// </summary>
        [STAThread]
        public List<LibraryContainer> GetContainers(LibraryContainer lc)
        {
            var items = new List<LibraryContainer>();

            if (!lc.IsContainer)
                return items;

            ContentDirectoryClass cdc = null;

            try
            {
                cdc = GetContentDirectory();

                string result = string.Empty;
                uint numresults = 0;
                uint totalChildren = 0;
                uint updateId = 0;

                uint index = 0;
                while (true)
                {
                    const string filter = "@id,@ParentID,@refID,dc:title,upnp:album,upnp:artist,upnp:genre,upnp:class,res@duration,res@size,upnp:albumArtURI";

                    try
                    {
                        lock (this)
                        {
                            cdc.Browse(lc.Id, "BrowseDirectChildren", filter, index, 200, string.Empty, ref result, ref numresults, ref totalChildren, ref updateId);
                        }
                    }
                    catch (System.Runtime.InteropServices.COMException exception)
                    {
                        Logger.Log(LogLevel.INFO, "GetContainers", exception);
                        break;
                    }

                    if (numresults == 0)
                        break;

                    index += numresults;

                    var objlist = new UPnPObjectCollectionClass();

                    // This is the same dlna namespace insertion as in the root listing.
                    if ((result.Contains("dlna:dlnaManaged") == true) && (result.Contains("xmlns:dlna=") == false))
                        result = result.Replace("xmlns:upnp=\"urn:schemas-upnp-org:metadata-1-0/upnp/\"", "xmlns:upnp=\"urn:schemas-upnp-org:metadata-1-0/upnp/\" xmlns:dlna=\"urn:schemas-upnp-org:metadata-1-5/dlna/\"");

                    objlist.Init(Helper.SanitizeDIDLLiteString(result));

                    foreach (IUPnPObject obj in objlist)
                    {
                        ContainerValidator.FromServer(InternalDevice).GetContainer(obj.Id);
                        if (ContainerValidator.FromServer(InternalDevice).IsValid(obj.Id))
                            items.Add(new LibraryContainer(this, obj));
                    }
                }

                items.Sort(SortContainerByName);
            }
            catch (SystemException e)
            {
                Logger.Log(LogLevel.CRITICAL, "GetContainers", e);
            }

            return items;
        }

        /// <summary>
        /// Browses lc with a count of 1 and returns its first child as a LibraryContainer. It
        /// returns null when lc is not a container, when the validator rejects the child, or when a
        /// SystemException is caught. If Browse throws a COMException, that is logged and the empty
        /// result string is still parsed.
        /// </summary>
        [STAThread]
        internal LibraryContainer GetContainerFirstItem(LibraryContainer lc)
        {
            if (lc.IsContainer)
            {
                ContentDirectoryClass cdc = null;

                try
                {
                    cdc = GetContentDirectory();

                    string result = string.Empty;
                    uint numresults = 0;
                    uint totalChildren = 0;
                    uint updateId = 0;

                    uint index = 0;

                    try
                    {
                        const string filter = "@id,@ParentID,@refID,dc:title,upnp:album,upnp:artist,upnp:genre,upnp:class,res@duration,res@size,upnp:albumArtURI";

                        lock (this)
                        {
                            cdc.Browse(lc.Id, "BrowseDirectChildren", filter, index, 1, // request 1 item, the first one
                                        string.Empty, ref result, ref numresults, ref totalChildren, ref updateId);
                        }
                    }
                    catch (System.Runtime.InteropServices.COMException exception)
                    {
                        Logger.Log(LogLevel.CRITICAL, "GetContainerFirstItem", exception);
                    }

                    var objlist = new UPnPObjectCollectionClass();
                    objlist.Init(Helper.SanitizeDIDLLiteString(result));
                    foreach (IUPnPObject obj in objlist)
                    {
                        if (ContainerValidator.FromServer(InternalDevice).IsValid(obj.Id))
                            return new LibraryContainer(this, obj);
                    }
                }
                catch (SystemException e)
                {
                    Logger.Log(LogLevel.CRITICAL, "GetContainerFirstItem", e);
                }
            }

            return null;
        }

        /// <summary>
        /// String.CompareTo is culture-sensitive, so titles sort by the current culture's rules
        /// rather than by ordinal character codes.
        /// </summary>
        private int SortContainerByName(LibraryContainer a, LibraryContainer b)
        {
            string str1 = a.Title;
            string str2 = b.Title;

            return str1.CompareTo(str2);
        }

        /// <summary>
        /// Searches under lc for objects whose title, album or artist contains searchText; the
        /// field depends on the SearchKey the validator holds for lc. Returns the accepted matches
        /// sorted by title, fetching pages of 200 with every property requested.
        /// </summary>
        [STAThread]
        public List<LibraryContainer> GetContainers(LibraryContainer lc, String searchText)
        {
            var items = new List<LibraryContainer>();

            if (!lc.IsContainer)
                return items;

            ContentDirectoryClass cdc = null;

            try
            {
                cdc = GetContentDirectory();

                String result = String.Empty;
                // Backslashes are doubled before quotes are escaped; in the other order, the
                // backslash added before each quote would itself be doubled. Example: a"b\c
                // becomes a\"b\\c. A null searchText is treated as empty.
                string escapedText = (searchText ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
                string filter = string.Format("dc:title contains \"{0}\"", escapedText);

                ContainerInfo cInfo = ContainerValidator.FromServer(InternalDevice).GetContainer(lc.Id);
                // Any SearchKey other than Album or Artist keeps the title filter.
                switch (cInfo.SearchKey)
                {
                    case "Album":
                        filter = string.Format("upnp:album contains \"{0}\"", escapedText);
                        break;

                    case "Artist":
                        filter = string.Format("upnp:artist contains \"{0}\"", escapedText);
                        break;
                }

                uint numresults = 0;
                uint totalChildren = 0;
                uint updateId = 0;

                uint index = 0;
                while (true)
                {
                    // totalChildren is 0 until the first Search fills it, so the first call always
                    // runs. With 450 matches, calls at 0, 200 and 400 return 200, 200 and 50;
                    // index reaches 450, and the loop stops without a fourth call.
                    if (totalChildren != 0 && index >= totalChildren)
                        break;

                    try
                    {
                        cdc.Search(
                            lc == null ? "0" : lc.Id,
                            filter,
                            "*",
                            index,
                            200,
                            string.Empty,
                            ref result,
                            ref numresults,
                            ref totalChildren,
                            ref updateId
                            );
                    }
                    catch (System.Runtime.InteropServices.COMException exception)
                    {
                        Logger.Log(LogLevel.CRITICAL, "GetContainers", exception);
                        break;
                    }

                    if (numresults == 0)
                        break;

                    index += numresults;

                    var objlist = new UPnPObjectCollectionClass();
                    objlist.Init(Helper.SanitizeDIDLLiteString(result));

                    foreach (IUPnPObject obj in objlist)
                    {
                        if (ContainerValidator.FromServer(InternalDevice).IsValid(obj.Id))
                            items.Add(new LibraryContainer(this, obj));
                    }
                }

                items.Sort(SortContainerByName);
            }
            catch (SystemException e)
            {
                Logger.Log(LogLevel.CRITICAL, "GetContainers", e);
            }

            return items;
        }

        /// <summary>
        /// Checks presence and reachability without side effects; unlike Validate, it never reports
        /// a removal.
        /// </summary>
        public bool IsValid()
        {
            return ServerManager.Present(UniqueDeviceName) && ServerManager.CheckAccess(UniqueDeviceName);
        }

        /// <summary>
        /// Makes the same checks as IsValid, but a server that is still listed yet unreachable is
        /// reported as removed. That drops it from the manager and notifies observers.
        /// ServerManager must be set; ServerAdded and FindByUDN set it.
        /// </summary>
        public bool Validate()
        {
            if (ServerManager.Present(UniqueDeviceName))
            {
                if (ServerManager.CheckAccess(UniqueDeviceName))
                    return true;

                ReportRemoval();
                return false;
            }

            return false;
        }

        public void ReportRemoval()
        {
            // The manager deletes the entry for this UDN and notifies observers with a new
            // placeholder Server, not with this instance.
            ServerManager.ReportRemoval(this);
        }

        /// <summary>
        /// Finalize
        /// </summary>
        ~Server()
        {
            Dispose(false);
        }

        /// <summary>
        /// Implementation of IDisposable
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            //tell the CLR to not call the finilizer
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose implementation
        /// </summary>
        /// <param name="disposing">Indicates if values where disposed (true) or unmanged (false)</param>
        private void Dispose(bool disposing)
        {
            // Both the explicit and finalizer paths only drop the InternalDevice reference and
            // mark the object disposed; the cached ContentDirectory is kept, and any exception is
            // swallowed.
            try
            {
                if (!this.disposed)
                {
                    if (this.InternalDevice != null)
                    {
                        this.InternalDevice = null;
                    }

                    this.disposed = true;
                }
            }
            catch { }
        }
    }
}
