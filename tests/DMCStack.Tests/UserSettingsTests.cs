using System.IO;
using System.Linq;
using DMCStack.Utils;
using Xunit;

namespace DMCStack.Tests
{
    [Collection("UserSettings")]
    public class UserSettingsTests
    {
        [Fact]
        public void SavedSettingsAreReadBackFromThePerUserFile()
        {
            UserSettings settings = UserSettings.Instance;
            settings.SlideShowTimeout = 9;
            settings.LogLevel = "DEBUG";
            settings.RendererConfigList.Add(new DeviceConfig { UniqueDeviceName = "uuid:saved-renderer", DisplayName = "Den TV", Type = "DMR", IsMarked = true });
            settings.SaveSettings();
            Assert.True(File.Exists(settings.AppSettingsFileName));

            settings.SlideShowTimeout = 5;
            settings.LogLevel = "ALL";
            settings.RendererConfigList.RemoveAll(r => r.UniqueDeviceName == "uuid:saved-renderer");
            settings.LoadSettings();

            Assert.Equal(9, settings.SlideShowTimeout);
            Assert.Equal("DEBUG", settings.LogLevel);
            DeviceConfig renderer = settings.RendererConfigList.Single(r => r.UniqueDeviceName == "uuid:saved-renderer");
            Assert.Equal("Den TV", renderer.DisplayName);
            Assert.True(renderer.IsMarked);
        }
    }
}
