/*
 * Checks LibraryAggregation's cache list, kept in CacheList.xml under CacheFolder: adding servers,
 * replacing one by its unique device name, removing one or all, and naming per-server cache files.
 * Every test starts from a deleted list file, and Listed reads the file back as "UUID|NAME|IPADDR"
 * strings, so the assertions see exactly what was written.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Xml.Linq;
using DMCStack.MediaServer;
using DMCStack.MediaServerAggregation;
using Xunit;

namespace DMCStack.Tests
{
    public class CacheListTests
    {
        /// <summary>
        /// The constructor builds the WPF-bound library collection, which Mono cannot load, so the
        /// aggregation is made without it; the cache list methods do not use that collection.
        /// </summary>
        private static LibraryAggregation NewAggregation()
        {
            // The folder must exist first, because File.Delete throws when the directory is
            // missing but does nothing when only the file is.
            Directory.CreateDirectory(LibraryAggregation.CacheFolder);
            File.Delete(Path.Combine(LibraryAggregation.CacheFolder, "CacheList.xml"));
            return (LibraryAggregation)FormatterServices.GetUninitializedObject(typeof(LibraryAggregation));
        }

        private static Server NewServer(string udn, string name)
        {
            return new Server { UniqueDeviceName = udn, Name = name, IPAddress = IPAddress.Parse("192.0.2.30") };
        }

        private static string[] Listed()
        {
            return XElement.Load(Path.Combine(LibraryAggregation.CacheFolder, "CacheList.xml"))
                .Elements("LIST").Select(l => l.Attribute("UUID").Value + "|" + l.Attribute("NAME").Value + "|" + l.Attribute("IPADDR").Value).ToArray();
        }

        [Fact]
        public void ServersAreListedOnceAndRemoved()
        {
            LibraryAggregation aggregation = NewAggregation();
            aggregation.AddCacheList(NewServer("uuid:den", "Den"));
            aggregation.AddCacheList(NewServer("uuid:attic", "Attic"));
            aggregation.AddCacheList(NewServer("uuid:den", "Den NAS"));
            // The third call repeats "uuid:den", so the list keeps a single Den entry with the new
            // name, and that entry now comes after Attic instead of in its first place.
            Assert.Equal(new[] { "uuid:attic|Attic|192.0.2.30", "uuid:den|Den NAS|192.0.2.30" }, Listed());

            aggregation.RemoveCacheList("uuid:attic");
            Assert.Equal(new[] { "uuid:den|Den NAS|192.0.2.30" }, Listed());
            // "*" clears every entry but leaves the file in place, since Listed can still load it
            // and finds no LIST elements.
            aggregation.RemoveCacheList("*");
            Assert.Empty(Listed());
        }

        [Fact]
        public void CacheFilesAreNamedAfterTheServerAndTheTime()
        {
            string name = NewAggregation().GenerateCacheFileName(NewServer("uuid:den/1", "Den"));
            // "uuid:den/1" must give "uuid", one character, "den-1", an underscore and 14 digits.
            // The slash becomes a hyphen, while the regex dot accepts any character in place of
            // the colon.
            Assert.Matches(@"^uuid.den-1_\d{14}\.xml$", name);
        }
    }
}
