using System;

namespace DMCStack.Utils
{
    /// <summary>
    /// The Windows user the per-user folders are named after, and the OS edition code.
    /// </summary>
    public static class UserInfo
    {
        public static string UserName
        {
            get { return Environment.UserName; }
        }

        public static string OSVersion
        {
            get { return new csCommon().g_Get_OSVersion(); }
        }
    }
}
