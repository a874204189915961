/*
 * Tests look up a renderer and a server by UDN through their manager classes, check the names,
 * address and volume range the managers report, and check that unknown UDNs give null and no
 * access. The last test builds a device whose description URL points at a closed local port and
 * expects Helper.IsDeviceAccessible to report it unreachable.
 */
using System.Net;
using System.Net.Sockets;
using DMCStack.MediaRenderer;
using DMCStack.MediaServer;
using DMCStack.Utils;
using Xunit;

namespace DMCStack.Tests
{
    public class DeviceTests
    {
        private const string RendererUDN = "uuid:5f8e0b7a-1c2d-4e3f-9a0b-00000000d001";
        private const string ServerUDN = "uuid:5f8e0b7a-1c2d-4e3f-9a0b-00000000d002";

        [Fact]
        public void RendererManagerFindsTheRendererByUDN()
        {
            RendererManager manager = new RendererManager();
            // Each lookup reads the volume range from the description again; the map keeps the
            // renderer it already holds.
            Renderer first = manager.FindByUDN(RendererUDN);
            manager.FindByUDN(RendererUDN);
            Renderer renderer = manager.FindByUDN(RendererUDN);
            // Assert.Same compares references, so this fails if a later lookup replaced the first
            // Renderer in the map with a new object, even one with equal fields.
            Assert.Same(first, manager.GetActiveByUDN(RendererUDN));
            Assert.True(renderer.IsValidCheckAccess());

            Assert.Equal("Stand-in Renderer", renderer.Name);
            Assert.Equal("Stand-in media renderer", renderer.Description);
            Assert.Equal(IPAddress.Loopback, renderer.IPAddress);
            Assert.Equal(0, renderer.MinVolume);
            Assert.Equal(60, renderer.MaxVolume);
            Assert.True(manager.CheckAccess(RendererUDN));
            // An unknown UDN gives null from FindByUDN and false from CheckAccess rather than an
            // exception.
            Assert.Null(manager.FindByUDN("uuid:no-such-device"));
            Assert.False(manager.CheckAccess("uuid:no-such-device"));
        }

        [Fact]
        public void ServerManagerFindsTheServerByUDN()
        {
            ServerManager manager = new ServerManager();
            Server server = manager.FindByUDN(ServerUDN);

            Assert.Equal("Media Library (stand-in)", server.Name);
            Assert.Equal("Stand-in Media Server", server.ModelName);
            Assert.Equal(IPAddress.Loopback, server.IPAddress);
            Assert.True(manager.CheckAccess(ServerUDN));
            Assert.True(server.Validate());
            Assert.Null(manager.FindByUDN("uuid:no-such-device"));
            Assert.False(manager.CheckAccess("uuid:no-such-device"));
        }

        [Fact]
        public void ADeviceWhosePortRefusesTheConnectionIsNotAccessible()
        {
            // Port 0 makes the OS pick a free port; reading it back and stopping the listener
            // leaves a port that nothing listens on, so the connect is refused at once instead of
            // waiting for a timeout.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Assert.False(Helper.IsDeviceAccessible(new ClosedDevice { Url = "http://127.0.0.1:" + port + "/description.xml" }));
        }

        /// <summary>
        /// A device whose description URL points at a port nothing listens on.
        /// </summary>
        private class ClosedDevice : UPNPAVTOOLKITlib.IUPnPDevice, UPNPLib.IUPnPDeviceDocumentAccess
        {
            /// <summary>
            /// Set by the test and returned unchanged by GetDocumentURL; the other members give
            /// only a fixed name or null.
            /// </summary>
            public string Url;
            public string FriendlyName { get { return "Closed"; } }
            public string ModelName { get { return null; } }
            public string ModelNumber { get { return null; } }
            public string Description { get { return null; } }
            public string ModelURL { get { return null; } }
            public string GetDocumentURL() { return Url; }
        }
    }
}
