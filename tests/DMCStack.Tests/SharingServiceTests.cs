/*
 * Tests that a library name set on one SharingService is read back by a new one, and that turning
 * sharing on holds only on a private network. The category is set through the NLM_NETWORK_CATEGORY
 * environment variable and the console is captured to see whether the share control panel was
 * requested.
 */
using System;
using System.IO;
using DMCStack.Common;
using Xunit;

namespace DMCStack.Tests
{
    public class SharingServiceTests
    {
        private const string PanelLine = "Share media control panel requested";

        private static string SetSharingOn(string networkCategory, SharingService sharing, out bool state)
        {
            // Console.SetOut and the variable are process-wide, so the finally block puts both
            // back even if SetSharing throws.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Environment.SetEnvironmentVariable("NLM_NETWORK_CATEGORY", networkCategory);
            try
            {
                Console.SetOut(output);
                sharing.SetSharing(true);
                state = sharing.GetSharing();
            }
            finally
            {
                Console.SetOut(console);
                Environment.SetEnvironmentVariable("NLM_NETWORK_CATEGORY", null);
            }
            return output.ToString();
        }

        [Fact]
        public void LibraryNameThatIsSetIsReadBack()
        {
            SharingService sharing = new SharingService();
            sharing.SetLibraryName("Den Library");
            Assert.Equal("Den Library", new SharingService().GetLibraryName());
        }

        [Fact]
        public void SharingFollowsTheNetworkCategory()
        {
            SharingService sharing = new SharingService();
            bool state;

            string output = SetSharingOn("PRIVATE", sharing, out state);
            Assert.True(state);
            Assert.DoesNotContain(PanelLine, output);

            output = SetSharingOn("PUBLIC", sharing, out state);
            // On a public network the request to share doesn't stick and the panel line is printed
            // instead.
            Assert.False(state);
            Assert.Contains(PanelLine, output);
        }
    }
}
