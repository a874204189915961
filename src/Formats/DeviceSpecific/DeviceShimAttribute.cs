/*
 * Marker attribute with no members, applied to device shim classes.
 */
using System;

namespace DMCStack.Formats.DeviceSpecific
{
    class DeviceShimAttribute : Attribute
    {
        public DeviceShimAttribute()
        {
        }
    }
}
