/*
 * Parses a UPnP object's string property as a TimeSpan.
 */
using System;
using UPNPAVTOOLKITlib;

namespace DMCStack.Common
{
    internal static class ExtensionMethods
    {
        public static TimeSpan GetPropertyTimeSpan(this IUPnPObject obj, string name, int index)
        {
            TimeSpan t = TimeSpan.Zero;
            // Unparseable or null text yields TimeSpan.Zero rather than an exception.
            TimeSpan.TryParse(obj.GetPropertyString(name, index), out t);
            return t;
        }
    }
}
