/*
 * Reads a per-user Changed.xml file that names a device UDN, media items to add and folders to
 * delete. Each public method loads the file again with XmlDocument and walks it by element name;
 * GetAddItems turns each Items element into a LibraryContainer with its resources, and
 * GetDeleteFolders returns the path and range of each folder entry. Any exception while loading or
 * reading is logged and answered with an empty string or empty list. As a result, a missing or
 * malformed file looks the same as an empty one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows;
using System.Xml;
using UPNPAVTOOLKITlib;
using System.IO;
using DMCStack.Common;
using DMCStack.MediaServer;

namespace DMCStack.Utils
{
    public class ChangedXml
    {
        /// <summary>
        /// Path comes from the path attribute; AllCheck is true only when range is exactly 1.
        /// </summary>
        public struct FolderData
        {
            public string Path;
            public bool AllCheck;
        }

        /// <summary>
        /// An empty string marks the path as not yet built.
        /// </summary>
        private static string changedFilePath = "";
        /// <summary>
        /// Built on first read and cached for the rest of the process, so later changes to the user
        /// name or application directory are not picked up. The parts are joined by plain
        /// concatenation, so UserApplicationDirectory has to end with a separator.
        /// </summary>
        public static string ChangedFilePath
        {
            get
            {
                if (changedFilePath == "")
                {
                    changedFilePath = UserSettings.Instance.UserApplicationDirectory + string.Format("User\\{0}\\Changed.xml", UserInfo.UserName);
                }
                return changedFilePath;
            }
        }

        /// <summary>
        /// Returns the UniqueDeviceName attribute of the document element when that element is
        /// named root. Gives an empty string when the attribute is absent, the element has another
        /// name, or loading fails. The loop returns on its first pass because a document has a
        /// single document element.
        /// </summary>
        public static String GetUUID()
        {
            try
            {
                XmlDocument xmlDoc;
                xmlDoc = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities referenced by
                // the file.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(ChangedFilePath);
                XmlNodeList nodes = xmlDoc.SelectNodes("root");
                string uuid = "";
                foreach (XmlElement node in nodes)
                {
                    uuid = node.GetAttribute("UniqueDeviceName");
                    FileLogger.Instance.Log(LogLevel.OFF, "Changed XML GetUUID : " + uuid);

                    return uuid;
                }
                return uuid;
            }
            catch (Exception e)
            {
                FileLogger.Instance.Log(LogLevel.OFF, "Changed GetUUID Exception : " + e.ToString());
                return "";
            }
        }
        /// <summary>
        /// Returns one LibraryContainer bound to server for each Items child of root whose nodetype
        /// is not 1. Missing child elements read as empty strings. Because an exception returns a
        /// fresh empty list, one bad entry discards every item already read.
        /// </summary>
        public static List<LibraryContainer> GetAddItems(Server server)
        {
            try
            {
                List<LibraryContainer> addItems = new List<LibraryContainer>();

                XmlDocument xmlDoc;
                xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(ChangedFilePath);
                // SelectNodes("root")[0] is null when the document element has another name; the
                // resulting NullReferenceException lands in the catch.
                XmlNodeList nodes = xmlDoc.SelectNodes("root")[0].SelectNodes("Items");

                foreach (XmlElement item in nodes)
                {
                    if (GetElementInnerText(item, "nodetype") != "1")
                    {
                        LibraryContainer lc = new LibraryContainer();
                        lc.Server = server;
                        lc.UniqueDeviceName = GetElementInnerText(item, "UniqueDeviceName");
                        lc.Id = GetElementInnerText(item, "Id");
                        lc.refID = GetElementInnerText(item, "refID");
                        lc.ParentID = GetElementInnerText(item, "ParentID");
                        lc.Title = GetElementInnerText(item, "title");
                        lc.Album = GetElementInnerText(item, "Album");
                        lc.Artist = GetElementInnerText(item, "Artist");
                        lc.Genre = GetElementInnerText(item, "Genre");
                        lc.TrackNumber = GetElementInnerText(item, "TrackNumber");
                        lc.Duration = GetElementInnerText(item, "Duration");
                        lc.Size = GetElementInnerText(item, "Size");
                        lc.Date = GetElementInnerText(item, "Date");
                        // SharePath and LibraryPath are both read from LibraryPath, and ArtUri is
                        // read from ArtUri2.
                        lc.SharePath = GetElementInnerText(item, "LibraryPath");
                        lc.LibraryPath = GetElementInnerText(item, "LibraryPath");
                        lc.StoragePath = GetElementInnerText(item, "StoragePath");
                        lc.ArtUri = GetElementInnerText(item, "ArtUri2");
                        lc.SortTag = GetElementInnerText(item, "SortTag");
                        lc.BitRate = GetElementInnerText(item, "BitRate");
                        lc.ColorDepth = GetElementInnerText(item, "ColorDepth");
                        lc.Author = GetElementInnerText(item, "Author");
                        lc.Publisher = GetElementInnerText(item, "Publisher");
                        lc.Description = GetElementInnerText(item, "Description");
                        lc.Resolution = GetElementInnerText(item, "Resolution");
                        lc.Contributor = GetElementInnerText(item, "Contributor");
                        lc.Director = GetElementInnerText(item, "Director");
                        lc.Producer = GetElementInnerText(item, "Producer");
                        lc.Region = GetElementInnerText(item, "Region");
                        lc.Rating = GetElementInnerText(item, "Rating");
                        // Only the text true, in any letter case, gives true; empty or other text
                        // gives false.
                        lc.SubTitle = GetElementInnerText(item, "SubTitle").ToLower() == "true" ? true : false;
                        lc.SubTitlePath = GetElementInnerText(item, "SubTitlePath");
                        lc.Valid = GetElementInnerText(item, "Valid").ToLower() == "true" ? true : false;

                        // Example: 1234-ab becomes uuid:1234-ab, while a value already containing
                        // uuid: anywhere is left unchanged.
                        if (!lc.UniqueDeviceName.Contains("uuid:"))
                            lc.UniqueDeviceName = "uuid:" + lc.UniqueDeviceName;

                        string type = GetElementInnerText(item, "Type");

                        // An unknown or missing Type falls back to VideoItem.
                        switch (type)
                        {
                            case "VideoItem":
                                lc.Type = LibraryObjectType.VideoItem;
                                break;
                            case "ImageItem":
                                lc.Type = LibraryObjectType.ImageItem;
                                break;
                            case "AudioItem":
                                lc.Type = LibraryObjectType.AudioItem;
                                break;
                            default:
                                lc.Type = LibraryObjectType.VideoItem;
                                break;
                        }

                        XmlNodeList resources = item.SelectNodes("ResourceItems");

                        foreach (XmlElement resource in resources)
                        {
                            Resource res = new Resource();

                            res.ProtocolInfo = GetElementInnerText(resource, "ProtocolInfo");
                            res.Url = GetElementInnerText(resource, "Url");
                            res.BitRate = GetElementInnerText(resource, "BitRate");
                            res.Duration = GetElementInnerText(resource, "Duration");
                            res.Resolution = GetElementInnerText(resource, "Resolution");

                            // Empty numeric fields are stored as 0 rather than as empty text.
                            if (string.IsNullOrEmpty(res.BitRate)) res.BitRate = "0";
                            if (string.IsNullOrEmpty(res.Duration)) res.Duration = "0";
                            if (string.IsNullOrEmpty(res.Resolution)) res.Resolution = "0";

                            lc.ResourceItems.Add(res);
                        }

                        // Every Type set above matches one of these cases, so each item read is
                        // added.
                        switch (lc.Type)
                        {
                            case LibraryObjectType.VideoItem:
                            case LibraryObjectType.ImageItem:
                            case LibraryObjectType.AudioItem:
                                addItems.Add(lc);
                                break;
                        }
                    }
                }

                FileLogger.Instance.Log(LogLevel.OFF, "Changed XML Content Count : " + addItems.Count);
                return addItems;
            }
            catch (Exception e)
            {
                FileLogger.Instance.Log(LogLevel.OFF, "Changed XML Exception : " + e.ToString());
                return new List<LibraryContainer>();
            }
        }

        /// <summary>
        /// Returns the InnerText of the first direct child whose name matches exactly, compared
        /// case-sensitively, or an empty string. Every child must be an element: a text or comment
        /// child fails the cast, and the callers' handlers turn that into an empty result.
        /// </summary>
        private static String GetElementInnerText(XmlElement item, string name)
        {
            foreach (XmlElement childNode in item)
            {
                if (childNode.Name.Equals(name))
                {
                    return childNode.InnerText;
                }
            }
            return "";
        }

        /// <summary>
        /// Reads each folder element selected under root/DELETE. A file without a DELETE element
        /// makes the [0] index null, which yields an empty list through the catch.
        /// </summary>
        public static List<FolderData> GetDeleteFolders()
        {
            try
            {
                List<FolderData> deleteFolder = new List<FolderData>();

                XmlDocument xmlDoc;
                xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(ChangedFilePath);
                XmlNodeList nodes = xmlDoc.SelectNodes("root")[0].SelectNodes("DELETE")[0].SelectNodes("FOLDER ");
                foreach (XmlElement folder in nodes)
                {
                    deleteFolder.Add(
                        new FolderData
                        {
                            Path = folder.GetAttribute("path"),
                            AllCheck = folder.GetAttribute("range") == "1" ? true : false
                        }
                    );
                }

                return deleteFolder;
            }
            catch (Exception e)
            {
                FileLogger.Instance.Log(LogLevel.OFF, "Changed GetDeleteFolders Exception : " + e.ToString());
                return new List<FolderData>();
            }

        }
    }
}
