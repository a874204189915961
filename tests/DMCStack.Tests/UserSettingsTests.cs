/*
 * Tests saving and loading the UserSettings singleton through its per-user XML file, and the DMS
 * list file checked against the cache folder. xUnit makes a new class instance per test, so the
 * field snapshot is taken before each test and Dispose puts the file back after it; the
 * singleton's in-memory values are not restored, so each test sets the values it checks first.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DMCStack.Utils;
using Xunit;

namespace DMCStack.Tests
{
    public class UserSettingsTests : IDisposable
    {
        // The per-user settings file as the test found it (null when there was none), put back
        // after each test.
        private readonly string before = File.Exists(UserSettings.Instance.AppSettingsFileName) ? File.ReadAllText(UserSettings.Instance.AppSettingsFileName) : null;

        public void Dispose()
        {
            // No file before the test means the one the test wrote is deleted rather than left
            // behind.
            if (before == null)
                File.Delete(UserSettings.Instance.AppSettingsFileName);
            else
                File.WriteAllText(UserSettings.Instance.AppSettingsFileName, before);
        }

        private static string SettingsFile(string elements)
        {
            // Wraps the elements in a Settings root and writes them over the settings file,
            // creating its folder first.
            return UserFolder.Write(UserSettings.Instance.AppSettingsFileName, "<Settings>" + elements + "</Settings>");
        }

        [Fact]
        public void SavedSettingsAreReadBackFromThePerUserFile()
        {
            UserSettings settings = UserSettings.Instance;
            // Cleared first so the Single call below sees only the server this test adds.
            settings.ServerConfigList.Clear();
            settings.SlideShowTimeout = 9;
            settings.ShowSharingOptions = false;
            settings.LocalPlayerOn = false;
            settings.LogLevel = "DEBUG";
            settings.InitialAggregationDelay = 7;
            settings.ExpirationDaysOfCache = 12;
            settings.ExcludingClassesFromAggregation = "container.genre";
            settings.LastSelectedRendererID = "uuid:last";
            settings.LocalPlayerProtocolInfo = "http-get:*:audio/mpeg:*";
            settings.RendererConfigList.Add(new DeviceConfig { UniqueDeviceName = "uuid:saved-renderer", DisplayName = "Den TV", Type = "DMR", IsMarked = true });
            settings.ServerConfigList.Add(new DeviceConfig { UniqueDeviceName = "uuid:saved-server", DisplayName = "NAS", Type = "DMS" });
            settings.SaveSettings();

            // Each value is changed away from what was saved, so the asserts below pass only if
            // LoadSettings read them from the file.
            settings.SlideShowTimeout = 5;
            settings.ShowSharingOptions = true;
            settings.LocalPlayerOn = true;
            settings.LogLevel = "ALL";
            settings.InitialAggregationDelay = 3;
            settings.ExpirationDaysOfCache = 30;
            settings.ExcludingClassesFromAggregation = string.Empty;
            settings.LastSelectedRendererID = string.Empty;
            settings.LocalPlayerProtocolInfo = string.Empty;
            // Only this test's renderer is removed, so entries already in the list stay.
            settings.RendererConfigList.RemoveAll(r => r.UniqueDeviceName == "uuid:saved-renderer");
            settings.ServerConfigList.Clear();
            settings.LoadSettings();

            Assert.Equal(9, settings.SlideShowTimeout);
            Assert.False(settings.ShowSharingOptions);
            Assert.False(settings.LocalPlayerOn);
            Assert.Equal("DEBUG", settings.LogLevel);
            Assert.Equal(7, settings.InitialAggregationDelay);
            Assert.Equal(12, settings.ExpirationDaysOfCache);
            Assert.Equal("container.genre", settings.ExcludingClassesFromAggregation);
            Assert.Equal("uuid:last", settings.LastSelectedRendererID);
            Assert.Equal("http-get:*:audio/mpeg:*", settings.LocalPlayerProtocolInfo);
            DeviceConfig renderer = settings.RendererConfigList.Single(r => r.UniqueDeviceName == "uuid:saved-renderer");
            Assert.Equal("Den TV", renderer.DisplayName);
            Assert.Equal("DMR", renderer.Type);
            Assert.True(renderer.IsMarked);
            DeviceConfig server = settings.ServerConfigList.Single();
            Assert.Equal("uuid:saved-server", server.UniqueDeviceName);
            Assert.Equal("NAS", server.DisplayName);
            // IsMarked was never set on the saved server, and it comes back false.
            Assert.False(server.IsMarked);
            // Removes the test's server so it doesn't carry over to other tests through the
            // singleton.
            settings.ServerConfigList.Clear();
        }

        [Fact]
        public void LoadingAppliesTheRulesOfEachElement()
        {
            UserSettings settings = UserSettings.Instance;
            settings.ShowSharingOptions = true;
            string local = settings.LocalPlayerUDN;
            SettingsFile("<SlideShowTimeout>2</SlideShowTimeout><ShowSharingOptions>maybe</ShowSharingOptions>" +
                "<DeviceConfig><Renderer UniqueDeviceName=\"" + local + "\" DisplayName=\"Living Room\" Type=\"LOCAL\" /></DeviceConfig>");

            settings.LoadSettings();

            // 2 is read as 4, the unreadable "maybe" leaves the earlier true in place, and the
            // local player's LOCAL entry takes the file's display name but is left unmarked.
            Assert.Equal(4, settings.SlideShowTimeout);
            Assert.True(settings.ShowSharingOptions);
            DeviceConfig player = settings.RendererConfigList.Single(r => r.UniqueDeviceName == local);
            Assert.Equal("Living Room", player.DisplayName);
            Assert.False(player.IsMarked);
        }

        [Fact]
        public void AnUnreadableValueRewritesTheFileFromMemory()
        {
            UserSettings settings = UserSettings.Instance;
            settings.SlideShowTimeout = 6;
            // "six" can't be read as a number, so LoadSettings keeps 6 from memory and writes it
            // back into the file.
            string file = SettingsFile("<SlideShowTimeout>six</SlideShowTimeout>");

            settings.LoadSettings();

            Assert.Equal(6, settings.SlideShowTimeout);
            Assert.Equal("6", XElement.Load(file).Element("SlideShowTimeout").Value);
        }

        [Fact]
        public void TheDMSListIsVerifiedAgainstTheCacheFiles()
        {
            UserSettings settings = UserSettings.Instance;
            string cache = UserFolder.File(@"Cache\");
            Directory.CreateDirectory(cache);
            // Emptied so the only cache file is the one written next.
            foreach (string old in Directory.GetFiles(cache))
                File.Delete(old);
            // The name carries uuid-1234, the UDN uuid:1234 with its colon as a hyphen; no file
            // exists for uuid:5678.
            File.WriteAllText(cache + "uuid-1234_20240101120000.xml", "<root />");

            // The three arrays are read in parallel by index, giving one LIST element per UDN in
            // order.
            Assert.True(settings.saveDMSLIST(new[] { "uuid:1234", "uuid:5678" }, new[] { "Den", "Attic" }, new[] { "192.0.2.10", "192.0.2.11" }));

            XElement list = XElement.Load(UserFolder.File("DMSList.xml"));
            Assert.Equal(new[] { "uuid:1234|Den|192.0.2.10", "uuid:5678|Attic|192.0.2.11" },
                list.Elements("LIST").Select(l => l.Attribute("UUID").Value + "|" + l.Attribute("NAME").Value + "|" + l.Attribute("IPADDR").Value));
            // Verification passes for the UDN with a cache file and fails when any UDN lacks one
            // or when the list is empty.
            Assert.True(settings.verifyDMSList(new[] { "uuid:1234" }));
            Assert.False(settings.verifyDMSList(new[] { "uuid:1234", "uuid:5678" }));
            Assert.False(settings.verifyDMSList(new[] { "uuid:9999" }));
            Assert.False(settings.verifyDMSList(new string[0]));
        }
    }
}
