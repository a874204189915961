// Stand-in for the toolkit's ContentDirectory client: answers Browse and Search from the DIDL-Lite
// file that a stand-in media server's ContentDirectory controlURL names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using UPNPLib;

namespace UPNPAVTOOLKITlib
{
    public class ContentDirectoryClass : ContentDirectory
    {
        private const string ServiceType = "urn:schemas-upnp-org:service:ContentDirectory:1";
        private List<UPnPObject> objects;

        public void Init(IUPnPDevice pDevice)
        {
            var device = pDevice as UPnPDeviceClass;
            UPnPServiceClass service = device == null ? null : device.Service(ServiceType);
            if (service == null)
                throw UPnPError.Create(401, "No ContentDirectory service");
            objects = XElement.Load(DeviceHost.LocalPath(service.ControlURL)).Elements()
                .Select(e => new UPnPObject(e)).ToList();
        }

        private UPnPObject Find(string id)
        {
            if (objects == null)
                throw UPnPError.Create(401, "Not initialised");
            UPnPObject obj = objects.FirstOrDefault(o => o.Id == id);
            if (obj == null)
                throw UPnPError.Create(701, "No such object");
            return obj;
        }

        private IEnumerable<UPnPObject> Children(string id)
        {
            return objects.Where(o => o.ParentID == id);
        }

        private IEnumerable<UPnPObject> Descendants(string id)
        {
            foreach (UPnPObject child in Children(id))
            {
                yield return child;
                foreach (UPnPObject descendant in Descendants(child.Id))
                    yield return descendant;
            }
        }

        /// <summary>
        /// Writes one page of matches as DIDL-Lite; a requested count of 0 means all.
        /// </summary>
        private static void Answer(List<UPnPObject> matches, uint start, uint count, ref string result, ref uint returned, ref uint total, ref uint updateId)
        {
            IEnumerable<UPnPObject> page = matches.Skip((int)start);
            if (count > 0)
                page = page.Take((int)count);
            XElement didl = new XElement(UPnPObject.Didl + "DIDL-Lite",
                new XAttribute(XNamespace.Xmlns + "dc", UPnPObject.Dc.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "upnp", UPnPObject.Upnp.NamespaceName),
                page.Select(o => new XElement(o.Element)));
            result = didl.ToString(SaveOptions.DisableFormatting);
            returned = (uint)didl.Elements().Count();
            total = (uint)matches.Count;
            // UpdateID is always 1 here; a ContentDirectory service reports its current update ID.
            updateId = 1;
        }

        /// <summary>
        /// Filter and SortCriteria are ignored in this stub, so results keep file order with every
        /// property; a ContentDirectory service applies both.
        /// </summary>
        public void Browse(string ObjectID, string BrowseFlag, string Filter, uint StartingIndex, uint RequestedCount, string SortCriteria, ref string pResult, ref uint pNumberReturned, ref uint pTotalMatches, ref uint pUpdateID)
        {
            UPnPObject obj = Find(ObjectID);
            List<UPnPObject> matches;
            if (BrowseFlag == "BrowseMetadata")
                matches = new List<UPnPObject> { obj };
            else if (BrowseFlag == "BrowseDirectChildren")
                matches = Children(ObjectID).ToList();
            else
                throw UPnPError.Create(402, "Invalid BrowseFlag");
            Answer(matches, StartingIndex, RequestedCount, ref pResult, ref pNumberReturned, ref pTotalMatches, ref pUpdateID);
        }

        public void Browse2(string ObjectID, string BrowseFlag, string Filter, uint StartingIndex, uint RequestedCount, string SortCriteria, ref string pResult, ref uint pNumberReturned, ref uint pTotalMatches, ref uint pUpdateID)
        {
            Browse(ObjectID, BrowseFlag, Filter, StartingIndex, RequestedCount, SortCriteria, ref pResult, ref pNumberReturned, ref pTotalMatches, ref pUpdateID);
        }

        /// <summary>
        /// Answers a criterion of the form property contains "text", with \" and \\ escapes, by
        /// the descendants of the container whose property holds the text, ignoring case.
        /// </summary>
        public void Search(string ContainerID, string SearchCriteria, string Filter, uint StartingIndex, uint RequestedCount, string SortCriteria, ref string pResult, ref uint pNumberReturned, ref uint pTotalMatches, ref uint pUpdateID)
        {
            Find(ContainerID);
            // Only one contains test is understood; the ContentDirectory search grammar also has
            // comparisons, derivedfrom, exists and and/or, which this stub rejects with 708.
            Match match = Regex.Match(SearchCriteria, "^\\s*(\\S+)\\s+contains\\s+\"((?:[^\"\\\\]|\\\\.)*)\"\\s*$");
            if (!match.Success)
                throw UPnPError.Create(708, "Unsupported or invalid search criteria");
            string property = match.Groups[1].Value;
            string text = Regex.Replace(match.Groups[2].Value, "\\\\(.)", "$1");
            List<UPnPObject> matches = Descendants(ContainerID).Where(o =>
            {
                string value = o.GetPropertyString(property, 0);
                return value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
            }).ToList();
            Answer(matches, StartingIndex, RequestedCount, ref pResult, ref pNumberReturned, ref pTotalMatches, ref pUpdateID);
        }
    }
}
