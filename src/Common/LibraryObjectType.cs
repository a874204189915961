using System;

namespace DMCStack.Common
{
    /// <summary>
    /// Kind of a library object; one bit each, so a container can carry several.
    /// </summary>
    [Flags]
    public enum LibraryObjectType : uint
    {
        None = 0,
        RootContainer = 0x1,
        Container = 0x2,
        MusicAlbumContainer = 0x4,
        PhotoAlbumContainer = 0x8,
        FolderContainer = 0x10,
        AudioItem = 0x20,
        VideoItem = 0x40,
        ImageItem = 0x80,
        PlaylistItem = 0x100
    }
}
