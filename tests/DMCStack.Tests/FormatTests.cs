/*
 * ProtocolHelper.IsMatch grades how far an offered UPnP protocolInfo string matches a wanted one,
 * and DeviceShim.GetPreferredResolution picks one of a list of resolutions for a renderer and item
 * class. The renderers are told apart only by ModelName, ModelNumber and Description, and when no
 * rule applies the first offered resolution is returned.
 */
using System.Collections.Generic;
using DMCStack.Common;
using DMCStack.Formats;
using DMCStack.Formats.DeviceSpecific;
using DMCStack.MediaRenderer;
using Xunit;

namespace DMCStack.Tests
{
    public class FormatTests
    {
        [Fact]
        public void ProtocolInfosMatchByFieldThenByProfile()
        {
            // protocolInfo has four colon-separated fields: protocol, network, content format and
            // extra info carrying the DLNA.ORG_PN profile. FOUR means all four fields match, with
            // "*" matching anything; THREE means the first three match but the profile does not.
            const string mp3 = "http-get:*:audio/mpeg:DLNA.ORG_PN=MP3";
            Assert.Equal(Resolution.ProtocolInfoSubstring.FOUR, ProtocolHelper.IsMatch(mp3, "http-get:*:audio/mpeg:DLNA.ORG_PN=MP3;DLNA.ORG_OP=01"));
            Assert.Equal(Resolution.ProtocolInfoSubstring.FOUR, ProtocolHelper.IsMatch(mp3, "http-get:*:audio/mpeg:*"));
            Assert.Equal(Resolution.ProtocolInfoSubstring.FOUR, ProtocolHelper.IsMatch(mp3, "*:*:*:*"));
            // MP3X against MP3 gives THREE, so the profile is compared whole, not as a prefix; a
            // fourth field with no DLNA.ORG_PN also gives THREE.
            Assert.Equal(Resolution.ProtocolInfoSubstring.THREE, ProtocolHelper.IsMatch(mp3, "http-get:*:audio/mpeg:DLNA.ORG_PN=MP3X"));
            Assert.Equal(Resolution.ProtocolInfoSubstring.THREE, ProtocolHelper.IsMatch(mp3, "http-get:*:audio/mpeg:DLNA.ORG_OP=01"));
            Assert.Equal(Resolution.ProtocolInfoSubstring.NONE, ProtocolHelper.IsMatch(mp3, "http-get:*:audio/L16:*"));
            Assert.Equal(Resolution.ProtocolInfoSubstring.NONE, ProtocolHelper.IsMatch(mp3, "rtsp-rtp-udp:*:audio/mpeg:*"));
            // A string without the four fields can't match at all.
            Assert.Equal(Resolution.ProtocolInfoSubstring.NONE, ProtocolHelper.IsMatch(mp3, "http-get"));
        }

        private static Resolution Offered(string protocol)
        {
            return new Resolution { Protocol = protocol };
        }

        private static Renderer Device(string modelName, string modelNumber, string description)
        {
            return new Renderer { ModelName = modelName, ModelNumber = modelNumber, Description = description };
        }

        [Fact]
        public void TheDeviceShimsPickTheFormatTheirDevicePrefers()
        {
            Resolution mp3 = Offered("http-get:*:audio/mpeg:DLNA.ORG_PN=MP3");
            Resolution lpcm = Offered("http-get:*:audio/L16:DLNA.ORG_PN=LPCM");
            Resolution video = Offered("http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_PS_NTSC");
            var offered = new List<Resolution> { mp3, lpcm, video };

            Assert.Same(lpcm, DeviceShim.GetPreferredResolution(Device("Sonos ZonePlayer S5", "", "Speaker"), offered, "MusicItem"));
            // The same model name picks video for number 1.0 but the first offered format for 2.0,
            // so the model number is part of this rule.
            Assert.Same(video, DeviceShim.GetPreferredResolution(Device("Samsung DTV DMR", "1.0", "TV"), offered, "VideoItem"));
            Assert.Same(mp3, DeviceShim.GetPreferredResolution(Device("Samsung DTV DMR", "2.0", "TV"), offered, "VideoItem"));
            // Here the device is recognised by its Description text, not its ModelName.
            Assert.Same(video, DeviceShim.GetPreferredResolution(Device("TV", "1", "LG Smart Share renderer"), offered, "VideoItem"));
        }

        [Fact]
        public void WithoutAPreferenceTheFirstOfferedFormatIsUsed()
        {
            Resolution jpeg = Offered("http-get:*:image/jpeg:DLNA.ORG_PN=JPEG_LRG");
            Resolution mp3 = Offered("http-get:*:audio/mpeg:DLNA.ORG_PN=MP3");

            Assert.Same(jpeg, DeviceShim.GetPreferredResolution(Device("Sonos ZonePlayer S5", "", "Speaker"), new List<Resolution> { jpeg }, "ImageItem"));
            // Null identification fields fall back to the first offered format rather than
            // throwing.
            Assert.Same(jpeg, DeviceShim.GetPreferredResolution(Device(null, null, null), new List<Resolution> { jpeg, mp3 }, "MusicItem"));
            // With nothing offered the result is null.
            Assert.Null(DeviceShim.GetPreferredResolution(Device("Other", "1", "TV"), new List<Resolution>(), "MusicItem"));
        }
    }
}
