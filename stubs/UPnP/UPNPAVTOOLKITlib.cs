// Stand-in for a UPnP AV control point toolkit (UPNPAVTOOLKITlib): DIDL-Lite objects and the
// collection that parses them, and the interfaces of its service clients.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace UPNPAVTOOLKITlib
{
    public interface IUPnPDevice
    {
        string FriendlyName { get; }
        string ModelName { get; }
        string ModelNumber { get; }
        string Description { get; }
        string ModelURL { get; }
    }

    public interface IUPnPObject
    {
        string Id { get; }
        string ParentID { get; }
        string Title { get; }
        string Class { get; }
        bool Container { get; }
        string GetPropertyString(string bstrName, int index);
    }

    public interface UPnPObjectCollection : IEnumerable
    {
        void Init(string bstrDIDL);
    }

    public interface IUPnPService_ContentDirectory1
    {
        void Browse(string ObjectID, string BrowseFlag, string Filter, uint StartingIndex, uint RequestedCount, string SortCriteria, ref string pResult, ref uint pNumberReturned, ref uint pTotalMatches, ref uint pUpdateID);
        void Browse2(string ObjectID, string BrowseFlag, string Filter, uint StartingIndex, uint RequestedCount, string SortCriteria, ref string pResult, ref uint pNumberReturned, ref uint pTotalMatches, ref uint pUpdateID);
        void Search(string ContainerID, string SearchCriteria, string Filter, uint StartingIndex, uint RequestedCount, string SortCriteria, ref string pResult, ref uint pNumberReturned, ref uint pTotalMatches, ref uint pUpdateID);
    }

    public interface ContentDirectory : IUPnPService_ContentDirectory1
    {
    }

    public interface IEventSink2
    {
        void OnStateChangedLong(string pszStateVariableName, int nValue);
        void OnStateChangedLongWithChannel(string pszStateVariableName, string pszChannel, int nValue);
        void OnStateChangedString(string pszStateVariableName, string pszValue);
    }

    public interface IUPnPEventSink
    {
    }

    public interface IAVTransportInit
    {
    }

    public interface IRenderingControlInit
    {
    }

    /// <summary>
    /// One DIDL-Lite item or container.
    /// </summary>
    internal class UPnPObject : IUPnPObject
    {
        internal static readonly XNamespace Didl = "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/";
        internal static readonly XNamespace Dc = "http://purl.org/dc/elements/1.1/";
        internal static readonly XNamespace Upnp = "urn:schemas-upnp-org:metadata-1-0/upnp/";

        internal readonly XElement Element;

        internal UPnPObject(XElement element)
        {
            Element = element;
        }

        public string Id { get { return (string)Element.Attribute("id"); } }
        public string ParentID { get { return (string)Element.Attribute("parentID"); } }
        public string Title { get { return GetPropertyString("dc:title", 0); } }
        public string Class { get { return GetPropertyString("upnp:class", 0); } }
        public bool Container { get { return Element.Name.LocalName == "container"; } }

        /// <summary>
        /// "@attr" is an attribute of the object, "res" and "res@attr" the index-th res element or
        /// its attribute, "prefix:name" and "name" the index-th such child element. Null past the
        /// last.
        /// </summary>
        public string GetPropertyString(string bstrName, int index)
        {
            if (bstrName.StartsWith("@"))
                return index == 0 ? (string)Element.Attribute(bstrName.Substring(1)) : null;

            string[] parts = bstrName.Split(new[] { '@' }, 2);
            XElement child = Children(parts[0]).ElementAtOrDefault(index);
            if (child == null)
                return null;
            return parts.Length == 2 ? (string)child.Attribute(parts[1]) : child.Value;
        }

        private IEnumerable<XElement> Children(string name)
        {
            int colon = name.IndexOf(':');
            if (colon < 0)
                return Element.Elements().Where(e => e.Name.LocalName == name);
            string prefix = name.Substring(0, colon);
            XNamespace ns = Element.GetNamespaceOfPrefix(prefix) ?? (prefix == "dc" ? Dc : prefix == "upnp" ? Upnp : XNamespace.None);
            return Element.Elements(ns + name.Substring(colon + 1));
        }
    }

    public class UPnPObjectCollectionClass : UPnPObjectCollection
    {
        private List<IUPnPObject> objects = new List<IUPnPObject>();

        public void Init(string bstrDIDL)
        {
            XElement root = XElement.Parse(bstrDIDL);
            objects = root.Elements()
                .Where(e => e.Name.LocalName == "item" || e.Name.LocalName == "container")
                .Select(e => (IUPnPObject)new UPnPObject(e)).ToList();
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    internal static class UPnPError
    {
        /// <summary>
        /// A UPnP error answer as the toolkit raises it.
        /// </summary>
        internal static COMException Create(int code, string description)
        {
            return new COMException(string.Format("{0} (UPnP error {1})", description, code), unchecked((int)0x80040300) + code - 600);
        }
    }
}
