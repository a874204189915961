using System.IO;
using DMCStack.Utils;
using Xunit;

// The tests share the per-user folder and the library's singletons, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DMCStack.Tests
{
    /// <summary>
    /// Files in the per-user folder, named the way the library names them (with backslashes,
    /// which MONO_IOMAP maps).
    /// </summary>
    internal static class UserFolder
    {
        public static string File(string name)
        {
            return UserSettings.Instance.UserApplicationDirectory + string.Format(@"User\{0}\{1}", UserInfo.UserName, name);
        }

        /// <summary>
        /// Creates the folder that holds the file and writes the text into it.
        /// </summary>
        public static string Write(string path, string text)
        {
            Directory.CreateDirectory(path.Substring(0, path.LastIndexOf('\\')));
            System.IO.File.WriteAllText(path, text);
            return path;
        }
    }
}
