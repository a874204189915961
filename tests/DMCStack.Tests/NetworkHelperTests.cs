/*
 * Tests NetUtils' subnet comparison and Helper's string utilities: friendly names, file sizes,
 * file names, path tails and DIDL-Lite cleanup, which is checked by parsing its output with LINQ
 * to XML.
 */
using System.Linq;
using System.Net;
using System.Xml.Linq;
using DMCStack.Utils;
using Xunit;

namespace DMCStack.Tests
{
    public class NetworkHelperTests
    {
        [Fact]
        public void AddressesAreComparedUnderTheSubnetMask()
        {
            IPAddress client = IPAddress.Parse("192.0.2.5");
            Assert.True(NetUtils.IsNetworkAreaEqual("192.0.2.200", client, IPAddress.Parse("255.255.255.0")));
            Assert.False(NetUtils.IsNetworkAreaEqual("198.51.100.7", client, IPAddress.Parse("255.255.255.0")));
            Assert.True(NetUtils.IsNetworkAreaEqual("192.0.3.7", client, IPAddress.Parse("255.255.254.0")));
            Assert.False(NetUtils.IsNetworkAreaEqual("192.0.2.5", client, IPAddress.Parse("255.255.255.255")));
        }

        [Fact]
        public void FriendlyNamesAndSizesAreFormatted()
        {
            // The text before the first colon becomes a lowercase suffix in parentheses and the
            // trailing colon is dropped.
            Assert.Equal("Kitchen (media)", Helper.FormatFriendlyName("Media: Kitchen:"));
            Assert.Equal("Kitchen", Helper.FormatFriendlyName("Kitchen"));
            Assert.Equal("0 KB", Helper.GetFileSizeString(0));
            // Sizes go in steps of 1024; 500 bytes shows as 1 KB rather than 0 KB, and 1536 gives
            // 1.5 KB.
            Assert.Equal("1 KB", Helper.GetFileSizeString(500));
            Assert.Equal("1.5 KB", Helper.GetFileSizeString(1536));
            Assert.Equal("3 MB", Helper.GetFileSizeString(3 * 1048576.0));
            Assert.Equal("1.5 GB", Helper.GetFileSizeString(1.5 * 1073741824.0));
            Assert.Equal("Music-Video", Helper.ReplaceInvalidFileNameChars("Music/Video", "-"));
            // The count 2 keeps the last two path components.
            Assert.Equal("Album\\song.mp3", Helper.ExtractPathBranch("C:\\Music\\Album\\song.mp3", 2));
        }

        private static readonly XNamespace Didl = "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/";
        private static readonly XNamespace Dc = "http://purl.org/dc/elements/1.1/";

        [Fact]
        public void DIDLLiteIsRerootedWithoutTheDlnaPrefix()
        {
            // The dlna prefix is never declared, so the raw string isn't well-formed XML; after
            // sanitising, the profile element sits in the DIDL-Lite default namespace.
            XElement root = XElement.Parse(Helper.SanitizeDIDLLiteString(
                "<DIDL-Lite xmlns=\"urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\">" +
                "<item id=\"5\"><dc:title>Song</dc:title><dlna:profile>MP3</dlna:profile></item></DIDL-Lite>"));

            Assert.Equal(Didl + "DIDL-Lite", root.Name);
            XElement item = root.Element(Didl + "item");
            Assert.Equal("5", item.Attribute("id").Value);
            Assert.Equal("Song", item.Element(Dc + "title").Value);
            Assert.Equal("MP3", item.Element(Didl + "profile").Value);
        }

        [Fact]
        public void UnparsableDIDLLiteKeepsWhatFollowsItsFirstTag()
        {
            // The Result element is never closed, yet the item comes back under a root in the
            // DIDL-Lite namespace.
            XElement root = XElement.Parse(Helper.SanitizeDIDLLiteString("<Result><item id=\"7\" />"));
            Assert.Equal("7", root.Elements(Didl + "item").Single().Attribute("id").Value);
        }
    }
}
