/*
 * Checks two readers of files in the user folder. ChangedXml gives the server's UDN and the
 * deleted folders from the change file, and DMRHelper lists the local renderers from
 * DmrItemList.xml. Each test writes the file it needs first, so the results follow only from the
 * XML shown.
 */
using System;
using System.IO;
using System.Linq;
using DMCStack.Utils;
using Xunit;

namespace DMCStack.Tests
{
    public class ChangedFilesTests
    {
        [Fact]
        public void TheChangeFileGivesTheServerAndTheDeletedFolders()
        {
            UserFolder.Write(ChangedXml.ChangedFilePath,
                "<root UniqueDeviceName=\"uuid:changed\"><DELETE>" +
                "<FOLDER path=\"C:\\Music\" range=\"1\" /><FOLDER path=\"C:\\Films\" range=\"0\" />" +
                "</DELETE></root>");

            Assert.Equal("uuid:changed", ChangedXml.GetUUID());
            // range "1" reads as AllCheck true and "0" as false, and the folders keep their order
            // in the file.
            Assert.Equal(new[] { "C:\\Music:True", "C:\\Films:False" },
                ChangedXml.GetDeleteFolders().Select(f => f.Path + ":" + f.AllCheck));
        }

        [Fact]
        public void AnIncompleteOrMissingChangeFileGivesNothing()
        {
            // A root with neither the UniqueDeviceName attribute nor a DELETE element gives an
            // empty string, not null, and an empty folder list; a missing file gives the same.
            UserFolder.Write(ChangedXml.ChangedFilePath, "<root />");
            Assert.Equal(string.Empty, ChangedXml.GetUUID());
            Assert.Empty(ChangedXml.GetDeleteFolders());

            File.Delete(ChangedXml.ChangedFilePath);
            Assert.Equal(string.Empty, ChangedXml.GetUUID());
            Assert.Empty(ChangedXml.GetDeleteFolders());
        }

        private static string RendererList(string entries)
        {
            return UserFolder.Write(UserFolder.File("DmrItemList.xml"), "<DMRList>" + entries + "</DMRList>");
        }

        private const string Icons = "ActiveIconName=\"on.png\" DefaultIconName=\"off.png\" MacAddress=\"00-1A-2B-3C-4D-5E\" ModelName=\"TV\"";

        [Fact]
        public void TheLocalRendererListIsRead()
        {
            RendererList(
                "<DMR NickName=\"Den\" DeviceName=\"Den TV\" UID=\"uuid:den\" SharingStatus=\"True\" " + Icons + " IpAddress=\"192.0.2.20\" />" +
                "<DMR NickName=\"Attic\" DeviceName=\"Attic TV\" UID=\"uuid:attic\" SharingStatus=\"False\" " + Icons + " />");

            var renderers = DMRHelper.GetRendererItems();

            // ToString gives the NickName, and the renderers keep their order in the file.
            Assert.Equal(new[] { "Den", "Attic" }, renderers.Select(r => r.ToString()));
            Assert.Equal("uuid:den", renderers[0].UID);
            Assert.True(renderers[0].SharingStatus);
            Assert.Equal("192.0.2.20", renderers[0].IpAddress);
            Assert.False(renderers[1].SharingStatus);
            Assert.Equal("00-1A-2B-3C-4D-5E", renderers[1].MacAddress);
            // IpAddress may be left out of an entry, and its absence reads as an empty string.
            Assert.Equal(string.Empty, renderers[1].IpAddress);
        }

        [Fact]
        public void AnEntryMissingAnotherAttributeEndsTheRead()
        {
            RendererList("<DMR DeviceName=\"Den TV\" UID=\"uuid:den\" SharingStatus=\"True\" " + Icons + " />");
            // Leaving out NickName, unlike IpAddress, makes the read throw, and the exception
            // escapes GetRendererItems instead of skipping the entry.
            Assert.Throws<NullReferenceException>(() => DMRHelper.GetRendererItems());
        }
    }
}
