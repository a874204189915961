/*
 * Plain holder for one media-server container's id, display name, album and top-level flags, and
 * search key.
 */
namespace DMCStack.MediaServer
{
    class ContainerInfo
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public bool IsAlbum { get; set; }
        public bool IsTop { get; set; }
        public string SearchKey { get; set; }
    }
}
