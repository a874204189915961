/*
 * Checks DMSSQLControl against the SQLite files at DBContentDirectory, DBSSContents and
 * DBTmpContentsDir, each seeded here with raw SQL before the call under test. Fresh controls from
 * NewControl test what is read and cached on first use, while the shared Instance serves where
 * nothing is cached. The tests cover the server's UUID and address, content lookups by id and add
 * flag, the deleted-folder list and the play-to queue.
 */
using System;
using System.Data.SQLite;
using System.IO;
using DMCStack.MediaServerAggregation;
using Xunit;

namespace DMCStack.Tests
{
    public class DMSSQLControlTests
    {
        /// <summary>
        /// Runs the statements on the database file, creating its folder and the file if needed.
        /// </summary>
        private static void Execute(string database, string sql)
        {
            // The path must contain a backslash: the folder is everything before the last one, and
            // with none LastIndexOf gives -1 and Substring throws. Opening the connection then
            // creates the database file if it is missing.
            Directory.CreateDirectory(database.Substring(0, database.LastIndexOf('\\')));
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + database))
            {
                connection.Open();
                new SQLiteCommand(sql, connection).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A control as the process gets it on first use, with nothing read or cached yet.
        /// </summary>
        private static DMSSQLControl NewControl()
        {
            // true lets a non-public constructor run. A new control, unlike the shared Instance,
            // carries no UUID or address cached by an earlier step.
            return (DMSSQLControl)Activator.CreateInstance(typeof(DMSSQLControl), true);
        }

        private static void AppInfo(string rows)
        {
            // The table is dropped and recreated on each call, so afterwards it holds only the
            // rows passed in.
            Execute(DMSSQLControl.DBContentDirectory, "DROP TABLE IF EXISTS tbl_app_info; CREATE TABLE tbl_app_info (uuid TEXT, ipaddr TEXT, port INTEGER);" + rows);
        }

        [Fact]
        public void TheServerUUIDComesFromTheDatabaseElseFromTheSettingsFile()
        {
            string settings = UserFolder.File("DMSSettings.xml");
            File.Delete(settings);
            AppInfo(string.Empty);
            // With no row and no settings file, the UUID is an empty string.
            Assert.Equal(string.Empty, NewControl().GetUUID());

            UserFolder.Write(settings, "<root><settingTable><dms_uuid>from-settings</dms_uuid></settingTable></root>");
            // A new control is needed here, so the empty result from the previous step cannot play
            // a part.
            Assert.Equal("from-settings", NewControl().GetUUID());

            AppInfo("INSERT INTO tbl_app_info VALUES ('from-database', '192.0.2.10', 8200);");
            DMSSQLControl control = NewControl();
            Assert.Equal("from-database", control.GetUUID());
            AppInfo("INSERT INTO tbl_app_info VALUES ('changed', '192.0.2.10', 8200);");
            // The control read "from-database" once and keeps it, so the replaced row is never
            // seen.
            Assert.Equal("from-database", control.GetUUID());
        }

        [Fact]
        public void TheServerAddressIsCachedOnlyWithAPort()
        {
            AppInfo("INSERT INTO tbl_app_info VALUES ('u', '192.0.2.10', 0);");
            DMSSQLControl control = NewControl();
            Assert.Equal("http://192.0.2.10:0", control.ProcGetIpAddr());
            // With port 0, ServerIpAddress returns the same text but does not keep it, as the next
            // step shows.
            Assert.Equal("http://192.0.2.10:0", control.ServerIpAddress);

            AppInfo("INSERT INTO tbl_app_info VALUES ('u', '192.0.2.10', 8200);");
            Assert.Equal("http://192.0.2.10:8200", control.ServerIpAddress);
            AppInfo("INSERT INTO tbl_app_info VALUES ('u', '192.0.2.10', 9000);");
            // Once a nonzero port has been read, the address is kept, and the 9000 row is ignored.
            Assert.Equal("http://192.0.2.10:8200", control.ServerIpAddress);

            AppInfo(string.Empty);
            control = NewControl();
            Assert.Equal(string.Empty, control.ServerIpAddress);
            AppInfo("INSERT INTO tbl_app_info VALUES ('u', '192.0.2.10', 8200);");
            // An empty table is not cached either, so the same control picks up the row added
            // later.
            Assert.Equal("http://192.0.2.10:8200", control.ServerIpAddress);
        }

        [Fact]
        public void ContentsAreLookedUpByIdAndFlag()
        {
            Execute(DMSSQLControl.DBSSContents,
                "DROP TABLE IF EXISTS tbl_contents; CREATE TABLE tbl_contents (id TEXT, title TEXT, type INTEGER, storagepath TEXT, librarypath TEXT, Filename TEXT, addflag INTEGER);" +
                "INSERT INTO tbl_contents VALUES ('a', 'Song', 1, 's', 'l', 'song.mp3', 1);" +
                "INSERT INTO tbl_contents VALUES ('b', 'Film', 3, 's', 'l', 'film.mp4', 0);" +
                "INSERT INTO tbl_contents VALUES ('c', 'Photo', 2, 's', 'l', 'photo.jpg', 2);");
            DMSSQLControl control = DMSSQLControl.Instance;

            Assert.Equal("song.mp3", control.GetProcContentFileName("a"));
            Assert.Equal(string.Empty, control.GetProcContentFileName("z"));
            Assert.True(control.ProcIsServiceContentItem("a"));
            Assert.True(control.ProcIsServiceContentItem("c"));
            Assert.False(control.ProcIsServiceContentItem("b"));
            Assert.False(control.ProcIsServiceContentItem("z"));
            // Trace: addflag 1 (a) and 2 (c) count as service items, 0 (b) does not, and an
            // unknown id gives false. The remove list holds the ids whose flag is not 1, here b
            // and c, so c appears on both sides.
            Assert.Equal(new[] { "b", "c" }, control.ProcGetRemoveContentList());
        }

        [Fact]
        public void DeletedFoldersAreListedThenCleared()
        {
            Execute(DMSSQLControl.DBSSContents,
                "DROP TABLE IF EXISTS tbl_delfolder; CREATE TABLE tbl_delfolder (path TEXT);" +
                "INSERT INTO tbl_delfolder VALUES ('C:\\Music'); INSERT INTO tbl_delfolder VALUES ('D:\\Films');");
            DMSSQLControl control = DMSSQLControl.Instance;

            Assert.Equal(new[] { "C:\\Music", "D:\\Films" }, control.ProcDeleteFolders());
            // Clearing empties tbl_delfolder, so the next listing is empty.
            control.ProcRemoveDelFolders();
            Assert.Empty(control.ProcDeleteFolders());
        }

        [Fact]
        public void ItemsAreQueuedForPlayTo()
        {
            DMSSQLControl control = DMSSQLControl.Instance;
            Execute(DMSSQLControl.DBTmpContentsDir, "DROP TABLE IF EXISTS tbl_qplayto;");
            // With the table dropped, queuing reports false instead of throwing.
            Assert.False(control.ProcAddQPlayTo("a"));

            Execute(DMSSQLControl.DBTmpContentsDir, "CREATE TABLE tbl_qplayto (id TEXT);");
            Assert.True(control.ProcAddQPlayTo("a"));
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + DMSSQLControl.DBTmpContentsDir))
            {
                connection.Open();
                // Checks that the true result matches a row actually stored with that id.
                Assert.Equal("a", new SQLiteCommand("SELECT id FROM tbl_qplayto", connection).ExecuteScalar());
            }
        }
    }
}
