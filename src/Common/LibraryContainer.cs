/*
 * Wraps one UPnP ContentDirectory object, item or container, as a bindable library entry.
 * Assigning InternalObject copies its DIDL properties into string fields, sets LibraryObjectType
 * flag bits from the object's class, finds a subtitle resource for video items and rebuilds the
 * ResourceItems list. Most string getters then re-query the COM object lazily when their field is
 * null. FinishLoad fetches the object by Id through a ContentDirectory Browse call and feeds the
 * result through that same setter, while Server, Children and DMSName resolve through the
 * IServerManager given at construction. The type can be saved through ISerializable under short
 * one-letter keys or through XmlSerializer, and Dispose releases the COM object.
 */
using DMCStack.MediaServer;
using DMCStack.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using UPNPAVTOOLKITlib;

namespace DMCStack.Common
{
    /// <summary>
    /// Binary formatting goes through GetObjectData and the protected constructor rather than
    /// copying fields. XmlSerializer instead works on the public read-write properties and skips
    /// those marked XmlIgnore.
    /// </summary>
    [Serializable]
    public class LibraryContainer : ISerializable, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Only the IsChecked setter raises this, passing the new state. SetChecked changes the
        /// value without raising it.
        /// </summary>
        public event CheckedChangedDelegate CheckedChanged;

        /// <summary>
        /// Holds one Resource per res element. The InternalObject setter and ResetResourceItems
        /// rebuild it, and the ResourceItems setter can swap in a different list.
        /// </summary>
        List<Resource> resourceItems = new List<Resource>();

        #region fields

        /// <summary>
        /// These strings start empty rather than null. The lazy getters below query InternalObject
        /// only when their field is null, so a fresh instance reports empty strings until a setter
        /// stores null, for example when GetPropertyString returns null for an absent property.
        /// </summary>
        private string title = String.Empty;
        private string album = String.Empty;
        private string artist = String.Empty;
        private string genre = String.Empty;
        private string duration = String.Empty;
        private string size = String.Empty;
        private string date = String.Empty;
        private string resolution = String.Empty;
        private string rating = String.Empty;
        /// <summary>
        /// Set once Dispose has released the COM object, so a second call does nothing.
        /// </summary>
        private bool disposed;
        private Visibility isBGVisibility = System.Windows.Visibility.Hidden;

        /// <summary>
        /// Cached server, shared by the Server and DMSName getters, the Server setter and
        /// FinishLoad.
        /// </summary>
        private Server server;
        /// <summary>
        /// COM object behind this entry; Dispose releases it.
        /// </summary>
        private IUPnPObject internalObject;
        /// <summary>
        /// Unlike the strings above, fields from here on start null, so their getters query
        /// InternalObject on the first read if one is set.
        /// </summary>
        private string refid;
        private string parentid;
        private string trackNumber;
        /// <summary>
        /// Numeric copy of Size. Only the Size setter keeps it in step.
        /// </summary>
        private long lsize;
        private string artUri;
        /// <summary>
        /// FinishLoad sets this after a successful fetch and returns at once while it is true.
        /// </summary>
        public bool Loaded;
        private string bitRate;
        private string colorDepth;
        private string author;
        private string publisher;
        private string description;
        private string contributor;
        private string director;
        private string producer;
        private string region;
        /// <summary>
        /// Backup that ResetResourceItems takes before parsing and restores when parsing fails.
        /// </summary>
        private List<Resource> tmpResourceItems;

        #endregion fields

        #region Constructors

        /// <summary>
        /// Every public constructor chains here, so numItems counts each instance built through
        /// them.
        /// </summary>
        public LibraryContainer()
        {
            numItems++;
        }

        public LibraryContainer(IServerManager manager)
            : this()
        {
            // The manager is how Server, DMSName and FinishLoad find the Server from
            // UniqueDeviceName.
            this.manager = manager;
        }

        public LibraryContainer(IServerManager manager, String title)
            : this(manager)
        {
            // Goes through the Title setter, so PropertyChanged is raised, though nothing can have
            // subscribed yet.
            Title = title;
        }

        public LibraryContainer(Server server, IUPnPObject obj)
            : this(server.ServerManager)
        {
            // Server is set before InternalObject, and its setter also copies UniqueDeviceName. A
            // null server throws already in the chained call to server.ServerManager.
            Server = server;
            // Assigning InternalObject fills every metadata field and the resource list from obj.
            InternalObject = obj;
        }

        ~LibraryContainer()
        {
            // Dispose does not look at its flag, so this path releases the COM object too.
            // Instances disposed explicitly are never finalized, so numItems is not decremented
            // for them.
            Dispose(false);
            numItems--;
        }

        #endregion Constructors

        /// <summary>
        /// Hidden by default. Each set raises PropertyChanged even when the value is unchanged.
        /// </summary>
        public Visibility IsBGVisibility
        {
            get { return isBGVisibility; }
            set
            {
                isBGVisibility = value;
                OnPropertyChanged("IsBGVisibility");
            }
        }

        #region Properties

        [XmlElement]
        public string UniqueDeviceName { get; set; }

        [XmlElement]
        public string Id { get; set; }

        [XmlElement]
        public string refID
        {
            get
            {
                // Fetches lazily only when the field is null; a value the InternalObject setter
                // stored is returned as is. Most metadata getters below follow this pattern with
                // their own property key.
                if (refid == null && InternalObject != null)
                {
                    refid = InternalObject.GetPropertyString("@refID", 0);
                }
                return refid;
            }
            set
            {
                refid = value;
            }
        }

        [XmlElement]
        public string ParentID
        {
            get
            {
                if (parentid == null && InternalObject != null)
                {
                    parentid = InternalObject.GetPropertyString("@parentID", 0);
                }
                return parentid;
            }
            set
            {
                parentid = value;
            }
        }

        [XmlElement]
        public string Title
        {
            get
            {
                // Because title starts empty, this fetch happens only after a null has been
                // stored, for example from an object with no title.
                if (title == null && InternalObject != null)
                {
                    title = InternalObject.GetPropertyString("dc:title", 0);
                }
                return title;
            }
            set
            {
                title = value;
                OnPropertyChanged("Title");
            }
        }

        private bool isSelected;

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        private bool isChecked;

        /// <summary>
        /// Unlike the IsChecked setter, this raises only PropertyChanged, so CheckedChanged
        /// handlers do not run.
        /// </summary>
        public void SetChecked(bool value)
        {
            this.isChecked = value;

            OnPropertyChanged("IsChecked");
        }

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;

                // CheckedChanged fires before PropertyChanged and receives the new state.
                if (CheckedChanged != null)
                {
                    CheckedChanged(this.isChecked);
                }

                OnPropertyChanged("IsChecked");
            }
        }

        [XmlElement]
        public string Album
        {
            get
            {
                if (album == null && InternalObject != null)
                {
                    album = InternalObject.GetPropertyString("upnp:album", 0);
                }
                return album;
            }
            set
            {
                album = value;
            }
        }

        [XmlElement]
        public string Artist
        {
            get
            {
                if (artist == null && InternalObject != null)
                {
                    artist = InternalObject.GetPropertyString("upnp:artist", 0);
                }
                return artist;
            }
            set
            {
                artist = value;
            }
        }

        [XmlElement]
        public string Genre
        {
            get
            {
                if (genre == null && InternalObject != null)
                {
                    genre = InternalObject.GetPropertyString("upnp:genre", 0);
                }
                return genre;
            }
            set
            {
                genre = value;
            }
        }

        [XmlElement]
        public string TrackNumber
        {
            get
            {
                if (trackNumber == null && InternalObject != null)
                {
                    trackNumber = InternalObject.GetPropertyString("upnp:originalTrackNumber", 0);
                }
                return trackNumber;
            }
            set
            {
                trackNumber = value;
            }
        }

        [XmlElement]
        public string Duration
        {
            get
            {
                if (duration == null && InternalObject != null)
                {
                    // The lazy fetch asks for the key "duration". The InternalObject setter
                    // instead reads "res@duration" and trims it.
                    duration = InternalObject.GetPropertyString("duration", 0);
                }
                return duration;
            }
            set
            {
                duration = value;
            }
        }

        [XmlElement]
        public string Size
        {
            get
            {
                if (size == null && InternalObject != null)
                {
                    // The lazy fetch asks for the key "size", while the InternalObject setter
                    // reads "res@size". This path writes the field directly, so Lsize is not
                    // updated.
                    size = InternalObject.GetPropertyString("size", 0);
                }
                return size;
            }
            set
            {
                size = value;
                // A null or empty value gives Lsize 0. Anything else must pass Int64.Parse:
                // "1048576" gives 1048576, and a non-numeric string throws FormatException out of
                // this setter.
                if ((size != null) && (!"".Equals(size)))
                {
                    lsize = Int64.Parse(size);
                }
                else
                {
                    lsize = 0;
                }
            }
        }

        /// <summary>
        /// Read-only and written only by the Size setter, so it is 0 on a fresh instance.
        /// </summary>
        public long Lsize
        {
            get
            {
                return lsize;
            }
        }

        [XmlElement]
        public string Date
        {
            get
            {
                if (date == null && InternalObject != null)
                {
                    date = InternalObject.GetPropertyString("dc:date", 0);
                }
                return date;
            }
            set
            {
                date = value;
            }
        }

        [XmlElement]
        public LibraryObjectType Type { get; set; }


        [XmlElement]
        public string LibraryPath { get; set; }

        [XmlElement]
        public string StoragePath { get; set; }

        [XmlElement]
        public string ArtUri
        {
            get
            {
                // First fallback: ask the server for the first item under this entry and use that
                // item's art. This runs on every read while artUri stays empty, so each such read
                // can go to the server again.
                if (String.IsNullOrEmpty(artUri) && Server != null)
                {
                    var item = Server.GetContainerFirstItem(this);

                    if (item != null)
                    {
                        artUri = item.ArtUri;
                    }
                }

                if (String.IsNullOrEmpty(artUri))
                {
                    try
                    {
                        int i = 0;
                        while (true)
                        {
                            var tProtocolInfo = internalObject.GetPropertyString("res@protocolInfo", i);
                            if (tProtocolInfo == null)
                            {
                                break;
                            }

                            if (tProtocolInfo.Contains("_TN"))
                            {
                                var fullRes = internalObject.GetPropertyString("res", i);

                                var tRes = fullRes.Split(new[] { "sub=" }, StringSplitOptions.RemoveEmptyEntries);

                                artUri = tRes[0];
                                break;
                            }

                            i++;
                        }
                    }
                    catch
                    {
                    }
                }

                if (String.IsNullOrEmpty(artUri))
                {
                    if (IsVideoItem)
                    {
                        artUri = "";
                    }
                    else if (IsPhotoItem)
                    {
                        artUri = "";
                    }
                    else if (IsMusicItem)
                    {
                        artUri = "";
                    }
                }

                return artUri;
            }
            set
            {
                // Setting raises PropertyChanged. A null or empty value makes the next read run
                // the fallbacks again.
                artUri = value;
                OnPropertyChanged("ArtUri");
            }
        }

        /// <summary>
        /// Raw Browse result XML stored by FinishLoad and parsed by ResetResourceItems.
        /// GetObjectData does not write it.
        /// </summary>
        [XmlIgnore]
        public string Metadata { get; set; }

        [XmlElement]
        public string UniqueTag { get; set; }

        [XmlElement]
        public string SortTag { get; set; }
        #region additional properties
        [XmlElement]
        public string BitRate
        {
            get
            {
                if (bitRate == null && InternalObject != null)
                {
                    bitRate = InternalObject.GetPropertyString("bitrate", 0);
                }
                return bitRate;
            }
            set
            {
                bitRate = value;
            }
        }

        [XmlElement]
        public string ColorDepth
        {
            get
            {
                if (colorDepth == null && InternalObject != null)
                {
                    colorDepth = InternalObject.GetPropertyString("colorDepth", 0);
                }
                return colorDepth;
            }
            set
            {
                colorDepth = value;
            }
        }

        [XmlElement]
        public string Author
        {
            get
            {
                if (author == null && InternalObject != null)
                {
                    author = InternalObject.GetPropertyString("upnp:author", 0);
                }
                return author;
            }
            set
            {
                author = value;
            }
        }

        [XmlElement]
        public string Publisher
        {
            get
            {
                if (publisher == null && InternalObject != null)
                {
                    publisher = InternalObject.GetPropertyString("dc:publisher", 0);
                }
                return publisher;
            }
            set
            {
                publisher = value;
            }
        }

        [XmlElement]
        public string Description
        {
            get
            {
                if (description == null && InternalObject != null)
                {
                    description = InternalObject.GetPropertyString("dc:description", 0);
                }
                return description;
            }
            set
            {
                description = value;
            }
        }

        [XmlElement]
        public string Resolution
        {
            get
            {
                if (resolution == null && InternalObject != null)
                {
                    resolution = InternalObject.GetPropertyString("res@resolution", 0);
                }
                return resolution;
            }
            set
            {
                resolution = value;
            }
        }

        [XmlElement]
        public string Contributor
        {
            get
            {
                if (contributor == null && InternalObject != null)
                {
                    contributor = InternalObject.GetPropertyString("dc:contributor", 0);
                }
                return contributor;
            }
            set
            {
                contributor = value;
            }
        }

        [XmlElement]
        public string Director
        {
            get
            {
                if (director == null && InternalObject != null)
                {
                    director = InternalObject.GetPropertyString("upnp:director", 0);
                }
                return director;
            }
            set
            {
                director = value;
            }
        }

        [XmlElement]
        public string Producer
        {
            get
            {
                if (producer == null && InternalObject != null)
                {
                    producer = InternalObject.GetPropertyString("upnp:producer", 0);
                }
                return producer;
            }
            set
            {
                producer = value;
            }
        }

        [XmlElement]
        public string Region
        {
            get
            {
                if (region == null && InternalObject != null)
                {
                    region = InternalObject.GetPropertyString("upnp:region", 0);
                }
                return region;
            }
            set
            {
                region = value;
            }
        }

        [XmlElement]
        public string Rating
        {
            get
            {
                // A null or empty rating becomes "0", but only while InternalObject is set. A
                // detached instance returns the stored value, possibly null.
                if (rating == null || rating.Equals(""))
                {
                    if (InternalObject != null)
                    {
                        rating = "0";
                    }
                }
                return rating;
            }
            set
            {
                rating = value;
            }
        }

        #endregion additional properties

        [XmlElement]
        public string DMSName
        {
            get
            {
                // Unlike the Server getter, this calls GetActiveByUDN without checking Present
                // first. It caches whatever comes back in the shared server field, and returns
                // null when no server is found.
                if (server == null && manager != null)
                {
                    server = manager.GetActiveByUDN(UniqueDeviceName);
                }

                return server == null ? null : server.Name;
            }
        }

        [XmlIgnore]
        public IUPnPObject InternalObject
        {
            get
            {
                return internalObject;
            }
            set
            {
                // The field is stored first, so the lazy getters read during the copies below can
                // already query the object.
                internalObject = value;

                // Assigning null only drops the reference; the fields copied earlier keep their
                // values.
                if (internalObject != null)
                {
                    Id = internalObject.Id;
                    refID = internalObject.GetPropertyString("@refID", 0);
                    ParentID = internalObject.ParentID;
                    Title = internalObject.Title;
                    Album = internalObject.GetPropertyString("upnp:album", 0);
                    Artist = internalObject.GetPropertyString("upnp:artist", 0);
                    Genre = internalObject.GetPropertyString("upnp:genre", 0);
                    TrackNumber = internalObject.GetPropertyString("upnp:originalTrackNumber", 0);
                    Duration = internalObject.GetPropertyString("res@duration", 0);
                    Date = internalObject.GetPropertyString("dc:date", 0);
                    // Size goes through its parsing setter, so a non-numeric res@size throws here
                    // and the remaining assignments in this setter do not run.
                    Size = internalObject.GetPropertyString("res@size", 0);
                    // Only an object whose parent id is "-1" is marked top level.
                    IsTopLevel = (internalObject.ParentID == "-1") ? true : false;
                    IsContainer = internalObject.Container;
                    // Container classes must match exactly, while the item checks use Contains, so
                    // a subclass such as "object.item.audioItem.musicTrack" still counts as music.
                    // Each assignment sets or clears its own bit; PlaylistItem is not touched
                    // here.
                    IsMusicAlbum = internalObject.Class.Equals("object.container.album.musicAlbum");
                    IsPhotoAlbum = internalObject.Class.Equals("object.container.album.photoAlbum");
                    IsFolder = internalObject.Class.Equals("object.container.storageFolder");
                    IsMusicItem = internalObject.Class.Contains("object.item.audioItem");
                    IsVideoItem = internalObject.Class.Contains("object.item.videoItem");
                    IsPhotoItem = internalObject.Class.Contains("object.item.imageItem");
                    // A missing albumArtURI stores null, so later ArtUri reads run the fallbacks.
                    ArtUri = internalObject.GetPropertyString("upnp:albumArtURI", 0);

                    BitRate = internalObject.GetPropertyString("res@bitrate", 0);
                    ColorDepth = internalObject.GetPropertyString("res@colorDepth", 0);
                    Author = internalObject.GetPropertyString("upnp:author", 0);
                    Publisher = internalObject.GetPropertyString("dc:publisher", 0);
                    Description = internalObject.GetPropertyString("dc:description", 0);
                    Resolution = internalObject.GetPropertyString("res@resolution", 0);
                    Contributor = internalObject.GetPropertyString("dc:contributor", 0);
                    Director = internalObject.GetPropertyString("upnp:director", 0);
                    Producer = internalObject.GetPropertyString("upnp:producer", 0);
                    Region = internalObject.GetPropertyString("upnp:region", 0);
                    Rating = internalObject.GetPropertyString("upnp:rating", 0);
                    SubTitle = false;

                    int idx;
                    if (Duration != null)
                    {
                        // Drops everything from the last '.', so "0:03:25.000" becomes "0:03:25".
                        // idx > 0 keeps a value that starts with '.' whole. Reading Duration here
                        // can trigger its lazy fetch when the stored value is null.
                        idx = Duration.LastIndexOf('.');
                        if (idx > 0)
                        {
                            Duration = Duration.Substring(0, idx);
                        }
                    }


                    this.SharePath = internalObject.GetPropertyString("SharePath", 0);
                    this.FolderPath = internalObject.GetPropertyString("FolderPath", 0);


                    var i = 0;
                    // Acts as an if: the loop runs only for video items and ends at a break. It
                    // stops at the first res entry whose protocolInfo names one of the listed text
                    // subtitle types and stores that res URL; when none matches, SubTitle stays
                    // false.
                    while (IsVideoItem)
                    {
                        var protocol = internalObject.GetPropertyString("res@protocolInfo", i);
                        if (protocol == null)
                        {
                            break;
                        }

                        if (protocol.Contains("http-get:*:text/smi"))
                        {
                            var fullRes = internalObject.GetPropertyString("res", i);

                            SubTitle = true;
                            SubTitlePath = fullRes;
                            break;
                        }
                        else if (protocol.Contains("http-get:*:text/srt"))
                        {
                            var fullRes = internalObject.GetPropertyString("res", i);

                            SubTitle = true;
                            SubTitlePath = fullRes;
                            break;
                        }
                        else if (protocol.Contains("http-get:*:text/sub"))
                        {
                            var fullRes = internalObject.GetPropertyString("res", i);

                            SubTitle = true;
                            SubTitlePath = fullRes;
                            break;
                        }
                        else if (protocol.Contains("http-get:*:text/ass"))
                        {
                            var fullRes = internalObject.GetPropertyString("res", i);

                            SubTitle = true;
                            SubTitlePath = fullRes;
                            break;
                        }
                        else if (protocol.Contains("http-get:*:text/plain"))
                        {
                            var fullRes = internalObject.GetPropertyString("res", i);

                            SubTitle = true;
                            SubTitlePath = fullRes;
                            break;
                        }
                        else if (protocol.Contains("http-get:*:text/ssa"))
                        {
                            var fullRes = internalObject.GetPropertyString("res", i);

                            SubTitle = true;
                            SubTitlePath = fullRes;
                            break;
                        }
                        else if (protocol.Contains("http-get:*:text/psb"))
                        {
                            var fullRes = internalObject.GetPropertyString("res", i);

                            SubTitle = true;
                            SubTitlePath = fullRes;
                            break;
                        }
                        i++;
                    }


                    // Every res entry becomes a Resource, subtitle and thumbnail ones included.
                    // The loop relies on GetPropertyString returning null past the last index.
                    // Missing bitrate, duration or resolution become "0". The list is rebuilt, so
                    // a second assignment does not list the resources twice.
                    resourceItems.Clear();
                    i = 0;
                    while (true)
                    {
                        var protocol = internalObject.GetPropertyString("res@protocolInfo", i);
                        if (protocol == null)
                        {
                            break;
                        }
                        var tRes = new Resource();
                        tRes.ProtocolInfo = protocol;
                        tRes.Url = internalObject.GetPropertyString("res", i);
                        tRes.BitRate = internalObject.GetPropertyString("res@bitrate", i);
                        tRes.Duration = internalObject.GetPropertyString("res@duration", i);
                        tRes.Resolution = internalObject.GetPropertyString("res@resolution", i);
                        if (tRes.BitRate == null)
                            tRes.BitRate = "0";
                        if (tRes.Duration == null)
                            tRes.Duration = "0";
                        if (tRes.Resolution == null)
                            tRes.Resolution = "0";
                        resourceItems.Add(tRes);
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds ResourceItems from the Metadata XML instead of from InternalObject. The walk
        /// goes to the document's first child, then its first child, then that node's "res"
        /// children. Any failure, such as null Metadata or a leading XML declaration, restores a
        /// copy of the old list. A declaration fails because FirstChild is then the declaration
        /// node, which has no children.
        /// </summary>
        public void ResetResourceItems()
        {
            // The backup is a new list. After a failure the field points at this copy, not at the
            // original list object, which has been cleared by then.
            tmpResourceItems = new List<Resource>();

            foreach (var resItem in resourceItems)
            {
                tmpResourceItems.Add(resItem);
            }

            try
            {
                // This empties the same list object that earlier ResourceItems callers hold.
                resourceItems.Clear();
                // Removes every "dlna:" text, in names and values alike, so dlna-prefixed
                // attributes are read under their bare names.
                Metadata = Metadata.Replace("dlna:", "");
                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(Metadata);
                var node = xmlDoc.FirstChild;
                var subNode = node.FirstChild;
                var subNodes = subNode.ChildNodes;
                foreach (XmlNode nd in subNodes)
                {
                    if (nd.Name == "res")
                    {
                        var tRes = new Resource();
                        // A res without protocolInfo makes the indexer return null, so .Value
                        // throws and the outer catch restores the old list. The null test only
                        // covers a null Value.
                        tRes.ProtocolInfo = (nd.Attributes["protocolInfo"].Value == null) ? "" : nd.Attributes["protocolInfo"].Value;
                        tRes.Url = nd.InnerText;
                        try
                        {
                            // A missing bitrate, duration or resolution attribute throws here, and
                            // its catch stores "0" instead.
                            tRes.BitRate = nd.Attributes["bitrate"].Value;
                        }
                        catch
                        {
                            if (tRes.BitRate == null)
                                tRes.BitRate = "0";
                        }
                        try
                        {
                            tRes.Duration = nd.Attributes["duration"].Value;
                        }
                        catch
                        {
                            if (tRes.Duration == null)
                                tRes.Duration = "0";
                        }
                        try
                        {
                            tRes.Resolution = nd.Attributes["resolution"].Value;
                        }
                        catch
                        {
                            if (tRes.Resolution == null)
                                tRes.Resolution = "0";
                        }
                        resourceItems.Add(tRes);
                    }
                }
            }
            catch
            {
                resourceItems.Clear();
                resourceItems = tmpResourceItems;
            }
        }

        /// <summary>
        /// Set only by the InternalObject setter and PropertyRefresh; GetObjectData does not write
        /// it.
        /// </summary>
        public bool SubTitle { get; set; }

        public string SubTitlePath { get; set; }

        [XmlIgnore]
        public Server Server
        {
            // Looks the server up only once and caches it. It stays null when no manager was
            // supplied or the manager does not list the UDN.
            get
            {
                if (server == null && manager != null && manager.Present(UniqueDeviceName))
                {
                    server = manager.GetActiveByUDN(UniqueDeviceName);
                }

                return server;

            }
            set
            {
                server = value;
                // A null value throws here, after the field has already been set to null.
                UniqueDeviceName = server.UniqueDeviceName;
            }
        }

        [XmlIgnore]
        public bool IsTopLevel
        {
            get
            {
                // Every Is... flag property follows this pattern: the getter tests one
                // LibraryObjectType bit and the setter sets or clears only that bit. The flags
                // live in Type, so they survive both serializers even though the properties
                // themselves are XmlIgnore.
                return (Type & LibraryObjectType.RootContainer) != 0x0;
            }
            set
            {
                if (value)
                {
                    this.Type |= LibraryObjectType.RootContainer;
                }
                else
                {
                    this.Type &= ~LibraryObjectType.RootContainer;
                }
            }
        }

        [XmlIgnore]
        public bool IsContainer
        {
            get
            {
                return (Type & LibraryObjectType.Container) != 0x0;
            }
            set
            {
                if (value)
                {
                    this.Type |= LibraryObjectType.Container;
                }
                else
                {
                    this.Type &= ~LibraryObjectType.Container;
                }
            }
        }

        [XmlIgnore]
        public bool IsMusicAlbum
        {
            get
            {
                return (Type & LibraryObjectType.MusicAlbumContainer) != 0x0;
            }
            set
            {
                if (value)
                {
                    this.Type |= LibraryObjectType.MusicAlbumContainer;
                }
                else
                {
                    this.Type &= ~LibraryObjectType.MusicAlbumContainer;
                }
            }
        }

        [XmlIgnore]
        public bool IsPhotoAlbum
        {
            get
            {
                return (Type & LibraryObjectType.PhotoAlbumContainer) != 0x0;
            }
            set
            {
                if (value)
                {
                    this.Type |= LibraryObjectType.PhotoAlbumContainer;
                }
                else
                {
                    this.Type &= ~LibraryObjectType.PhotoAlbumContainer;
                }
            }
        }

        public String SecundTitle
        {
            get
            {
                // Video and photo items show the title alone. Otherwise the artist is appended, so
                // "Song" and "Band" give "Song - Band". With no artist it returns the title field
                // directly, which skips the lazy fetch in the Title getter.
                if (IsVideoItem || IsPhotoItem)
                {
                    return Title;
                }

                if (Artist == null || Artist == "")
                {
                    return title;
                }

                return Title + " - " + Artist;
            }
        }

        [XmlIgnore]
        public bool IsFolder
        {
            get
            {
                return (Type & LibraryObjectType.FolderContainer) != 0x0;
            }
            set
            {
                if (value)
                {
                    this.Type |= LibraryObjectType.FolderContainer;
                }
                else
                {
                    this.Type &= ~LibraryObjectType.FolderContainer;
                }
            }
        }

        [XmlIgnore]
        public bool IsMusicItem
        {
            get
            {
                return (Type & LibraryObjectType.AudioItem) != 0x0;
            }
            set
            {
                if (value)
                {
                    this.Type |= LibraryObjectType.AudioItem;
                }
                else
                {
                    this.Type &= ~LibraryObjectType.AudioItem;
                }
            }
        }

        [XmlIgnore]
        public bool IsVideoItem
        {
            get
            {
                return (Type & LibraryObjectType.VideoItem) != 0x0;
            }
            set
            {
                if (value)
                {
                    this.Type |= LibraryObjectType.VideoItem;
                }
                else
                {
                    this.Type &= ~LibraryObjectType.VideoItem;
                }
            }
        }

        [XmlIgnore]
        public bool IsPhotoItem
        {
            get
            {
                return (Type & LibraryObjectType.ImageItem) != 0x0;
            }
            set
            {
                if (value)
                {
                    this.Type |= LibraryObjectType.ImageItem;
                }
                else
                {
                    this.Type &= ~LibraryObjectType.ImageItem;
                }
            }
        }
        [XmlIgnore]
        public bool IsMusicPlayList
        {
            get
            {
                return (Type & LibraryObjectType.PlaylistItem) != 0x0;
            }
            set
            {
                if (value)
                {
                    this.Type |= LibraryObjectType.PlaylistItem;
                }
                else
                {
                    this.Type &= ~LibraryObjectType.PlaylistItem;
                }
            }
        }

        public int FrameSize
        {
            get
            {
                if (this.Resolution == null)
                {
                    return 0;
                }
                // Returns the width part of a "WxH" resolution, split at the first 'x':
                // "1920x1080" gives 1920. A value with nothing parsable before the 'x', such as
                // "x480", gives 0. It parses the resolution field, which the Resolution getter
                // read above has filled if it could.
                if (this.Resolution.Length > 0 && this.Resolution.Contains("x"))
                {
                    try
                    {
                        Match m;
                        m = Regex.Match(this.Resolution, @"x");
                        if (m.Success)
                        {
                            return int.Parse(resolution.Substring(0, m.Index));
                        }
                    }
                    catch
                    {
                    }
                }
                return 0;
            }
        }

        public int FrameSize2
        {
            get
            {
                if (this.Resolution == null)
                {
                    return 0;
                }
                if (this.Resolution.Length > 0 && this.Resolution.Contains("x"))
                {
                    try
                    {
                        Match m;
                        m = Regex.Match(this.Resolution, @"x");
                        if (m.Success)
                        {
                            // Takes everything after the first 'x': "1920x1080" gives 1080, while
                            // "1920x" leaves an empty string and gives 0.
                            return int.Parse(this.Resolution.Substring(m.Index + 1, this.Resolution.Length - 1 - m.Index));
                        }
                    }
                    catch
                    {
                    }
                }
                return 0;
            }
        }

        public int SortTrackNumber
        {
            get
            {
                // A non-numeric track number such as "7/12" fails int.Parse and sorts as 0, the
                // same as a missing one.
                try
                {
                    if (TrackNumber == null)
                    {
                        return 0;
                    }
                    else
                    {
                        return int.Parse(TrackNumber);
                    }
                }
                catch
                {
                }
                return 0;
            }
        }

        #endregion Properties

        /// <summary>
        /// Incremented by the parameterless constructor and decremented by the finalizer. The
        /// serialization constructor does not increment it, and Dispose suppresses the finalizer
        /// that would decrement it.
        /// </summary>
        [XmlIgnore]
        static int numItems = 0;

        public bool IsValid
        {
            get
            {
                // Reading Server can trigger the manager lookup. The result is true only when both
                // the server and the COM object are present.
                if (Server == null || InternalObject == null)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Plain flag, independent of IsValid; nothing in this class sets it.
        /// </summary>
        public bool Valid
        {
            get
            {
                return valid;
            }
            set
            {
                valid = value;
            }
        }

        bool valid;

        [XmlElement]
        public List<Resource> ResourceItems
        {
            get
            {
                return resourceItems;
            }
            set
            {
                // Replaces the list reference. A later InternalObject assignment clears and
                // refills whatever list is set here.
                resourceItems = value;
            }
        }

        [XmlIgnore]
        public ObservableCollection<LibraryContainer> Children
        {
            get
            {
                // Loaded through Server.GetContainers on the first read, which throws if Server is
                // null. Refresh drops the cache so the next read reloads.
                if (children == null)
                {
                    children = LoadChildren();
                }

                return children;
            }
        }

        [XmlElement]
        public string SharePath { get; set; }

        [XmlElement]
        public string FolderPath { get; set; }

        /// <summary>
        /// Fetches this entry's metadata from its server by Id and applies it through the
        /// InternalObject setter.
        /// </summary>
        public void FinishLoad()
        {
            // Once a load has succeeded, later calls do nothing. Failures leave Loaded false, so a
            // later call retries.
            if (Loaded)
                return;

            if (Server == null && manager != null)
            {
                // Uses FindByUDN here rather than GetActiveByUDN as the Server getter does, and
                // writes the field directly.
                server = manager.FindByUDN(UniqueDeviceName);
            }

            if (Server == null)
            {
                return;
            }

            ContentDirectoryClass contentDirectory = null;

            try
            {
                contentDirectory = GetContentDirectory(Server.InternalDevice);

                String res = String.Empty;

                uint numberReturned = 0;
                uint total = 0;
                uint UpdateID = 0;

                try
                {
                    // Locking on the Server serializes Browse calls made on the same server. The
                    // arguments request metadata for this Id alone: all properties ("*"), starting
                    // index 0, at most one result and no sort.
                    lock (Server)
                    {
                        contentDirectory.Browse(this.Id, "BrowseMetadata", "*", 0, 1, "", ref res, ref numberReturned, ref total, ref UpdateID);
                    }
                }
                catch (COMException)
                {
                }

                // A COMException from Browse is ignored, so res may still be empty when it is
                // parsed. If Init or the loop then throws, the outer catch swallows it and Loaded
                // stays false.
                UPnPObjectCollectionClass col = new UPnPObjectCollectionClass();
                // Metadata keeps the raw XML so ResetResourceItems can parse it later.
                this.Metadata = res;
                col.Init(res);

                // Only the first object is used; assigning it fills every field and the resource
                // list.
                foreach (IUPnPObject o in col)
                {
                    this.InternalObject = o;
                    break;
                }

                Loaded = true;
            }
            catch
            {
            }
        }

        public void Refresh()

        {
            // Clearing first notifies anything bound to the old collection. Setting the field to
            // null makes the next Children read reload.
            if (children != null)
            {
                children.Clear();
            }

            children = null;
        }

        private ObservableCollection<LibraryContainer> LoadChildren()
        {
            ObservableCollection<LibraryContainer> retVal = new ObservableCollection<LibraryContainer>();

            // Copies the containers the server returns, in their order, into a new observable
            // collection.
            Server.GetContainers(this).ForEach((c) =>
            {
                retVal.Add(c);
            });

            return retVal;
        }

        private ContentDirectoryClass GetContentDirectory(IUPnPDevice device)
        {
            // Creates and initialises a new ContentDirectoryClass on every call; nothing caches
            // it.
            ContentDirectoryClass contentDirectory = new ContentDirectoryClass();
            contentDirectory.Init(device);

            return contentDirectory;
        }

        #region Protected Constructors

        /// <summary>
        /// Rebuilds an instance from the keys GetObjectData writes, so each key and value type must
        /// match there. Values go through the public setters, which means Size is parsed into Lsize
        /// and Title and ArtUri raise PropertyChanged. The manager, InternalObject and resource
        /// list are not restored, so Server stays null until it is set and the lazy getters have
        /// nothing to query.
        /// </summary>
        protected LibraryContainer(SerializationInfo info, StreamingContext context)
        {
            UniqueDeviceName = info.GetString("a");
            Id = info.GetString("b");
            refID = info.GetString("c");
            ParentID = info.GetString("d");
            Title = info.GetString("e");
            Album = info.GetString("f");
            Artist = info.GetString("g");
            Genre = info.GetString("h");
            Duration = info.GetString("i");
            Size = info.GetString("j");
            Date = info.GetString("k");
            // Type is stored as UInt32, so its flag bits round-trip through the Convert.ToUInt32
            // call in GetObjectData.
            Type = (LibraryObjectType)info.GetUInt32("l");
            LibraryPath = info.GetString("m");
            StoragePath = info.GetString("n");
            ArtUri = info.GetString("o");
            UniqueTag = info.GetString("p");
            SortTag = info.GetString("q");

            BitRate = info.GetString("r");
            ColorDepth = info.GetString("s");
            Author = info.GetString("t");
            Publisher = info.GetString("u");
            Description = info.GetString("v");
            Resolution = info.GetString("w");
            Contributor = info.GetString("x");
            Director = info.GetString("y");
            Producer = info.GetString("z");
            Region = info.GetString("0");
            Rating = info.GetString("1");
        }

        /// <summary>
        /// Reads each value through its getter, so lazy fetches and the ArtUri fallbacks, including
        /// a server call, can run while serializing. Callers need the SerializationFormatter
        /// permission demanded here.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter=true)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("a", this.UniqueDeviceName);
            info.AddValue("b", this.Id);
            info.AddValue("c", this.refID);
            info.AddValue("d", this.ParentID);
            info.AddValue("e", this.Title);
            info.AddValue("f", this.Album);
            info.AddValue("g", this.Artist);
            info.AddValue("h", this.Genre);
            info.AddValue("i", this.Duration);
            info.AddValue("j", this.Size);
            info.AddValue("k", this.Date);
            info.AddValue("l", Convert.ToUInt32(Type));
            info.AddValue("m", LibraryPath);
            info.AddValue("n", StoragePath);
            info.AddValue("o", ArtUri);
            info.AddValue("p", UniqueTag);
            info.AddValue("q", SortTag);
            info.AddValue("r", BitRate);
            info.AddValue("s", ColorDepth);
            info.AddValue("t", Author);
            info.AddValue("u", Publisher);
            info.AddValue("v", Description);
            info.AddValue("w", Resolution);
            info.AddValue("x", Contributor);
            info.AddValue("y", Director);
            info.AddValue("z", Producer);
            info.AddValue("0", Region);
            info.AddValue("1", Rating);
        }

        #endregion Protected Constructors

        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted, so the finalizer path also releases the COM object.
        /// An exception is logged as critical instead of thrown, which leaves disposed false so a
        /// later call tries again.
        /// </summary>
        internal void Dispose(bool disposing)
        {
            try
            {
                if (!disposed)
                {
                    if (InternalObject != null)
                    {
                        // Releases the COM wrapper and drops the reference so no later call can
                        // use it.
                        Marshal.ReleaseComObject(InternalObject);
                        internalObject = null;
                    }

                    if (internalObject != null)
                    {
                        Marshal.ReleaseComObject(internalObject);
                    }

                    disposed = true;
                }
            }
            catch (System.Exception ex)
            {
                FileLogger.Instance.Log(LogLevel.CRITICAL, ex.ToString());
            }
        }
        #endregion IDisposable Implementation

        #region fields

        /// <summary>
        /// Set only by the constructors that take a manager. It is null after deserialization or
        /// with the parameterless constructor, so the server lookups are skipped.
        /// </summary>
        private IServerManager manager;
        /// <summary>
        /// Cache behind Children; null means the children have not been loaded.
        /// </summary>
        private ObservableCollection<LibraryContainer> children;

        #endregion fields

        /// <summary>
        /// Copies display fields from another instance, then rebuilds this instance's resources
        /// from its own Metadata, not lib's. size and colorDepth are read from lib's fields, which
        /// skips lib's lazy fetch, and colorDepth is written to the field, which skips the setter.
        /// Title and ArtUri raise notices through their setters and the calls below cover several
        /// others, but Duration, Size, Resolution and SubTitlePath raise none.
        /// </summary>
        public void PropertyRefresh(LibraryContainer lib)
        {
            this.Title = lib.Title;
            this.Duration = lib.Duration;
            this.Size = lib.size;
            this.Resolution = lib.Resolution;
            this.ArtUri = lib.ArtUri;
            this.Date = lib.Date;
            this.Genre = lib.Genre;
            this.colorDepth = lib.colorDepth;
            this.BitRate = lib.BitRate;
            this.Album = lib.Album;
            this.Artist = lib.Artist;
            this.TrackNumber = lib.TrackNumber;
            this.SubTitle = lib.SubTitle;
            this.SubTitlePath = lib.SubTitlePath;
            ResetResourceItems();
            OnPropertyChanged("Date");
            OnPropertyChanged("Genre");
            OnPropertyChanged("ColorDepth");
            OnPropertyChanged("BitRate");
            OnPropertyChanged("Album");
            OnPropertyChanged("Artist");
            OnPropertyChanged("TrackNumber");
            OnPropertyChanged("SubTitle");
        }

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(String propertyName)
        {
            // Does nothing when no handler is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion INotifyPropertyChanged Implementation

        #region var tag

        public string Tag
        {
            get
            {
                // A blank tag is replaced on first read by the local time to the millisecond, a
                // 17-digit string. Two instances read within the same millisecond get the same
                // tag, and setting a blank value makes the next read generate a new one.
                if (string.IsNullOrWhiteSpace(_tag)) _tag = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                return _tag;
            }
            set
            {
                _tag = value;
            }
        }

        private string _tag = string.Empty;

        #endregion var tag

        /// <summary>
        /// Signature of CheckedChanged; state is the new IsChecked value.
        /// </summary>
        public delegate void CheckedChangedDelegate(bool state);
    }
}
