/*
 * Lets device-specific subclasses choose which resolution goes to a renderer. The static
 * constructor registers each assembly type marked with DeviceShimAttribute, and the static
 * GetPreferredResolution tries them in that order, returning the first non-null pick from a shim
 * whose VerifyDevice accepts the device.
 */
using System;
using System.Collections.Generic;
using DMCStack.MediaRenderer;
using DMCStack.Common;

namespace DMCStack.Formats.DeviceSpecific
{
    public abstract class DeviceShim
    {
        protected static List<Type> availableShims = new List<Type>();

        static DeviceShim()
        {
            foreach (Type t in typeof(DeviceShim).Assembly.GetTypes())
            {
                if (t.GetCustomAttributes(typeof(DeviceShimAttribute), true).Length > 0)
                {
                    Register(t);
                }
            }
        }

        public static Resolution GetPreferredResolution(Renderer device, List<Resolution> selected, string type)
        {
            // With no model name, shims are not consulted and the default choice applies.
            if (device.ModelName != null)
            {
                foreach (Type t in availableShims)
                {
                    // A fresh instance is made per shim per call, so each shim needs a public
                    // parameterless constructor.
                    DeviceShim instance = (DeviceShim)Activator.CreateInstance(t);
                    if (instance.VerifyDevice(device))
                    {
                        Resolution preferred = instance.GetPreferredResolution(selected, type);
                        if (preferred != null)
                            return preferred;
                    }
                }
            }
            //if we don't match or didn't get back a preferred resolution
            if (selected.Count == 0)
                return null;
            // Default is the first candidate, so list order sets priority.
            return selected[0];
        }

        private static int Register(Type t)
        {
            availableShims.Add(t);
            return availableShims.Count;
        }

        protected abstract Boolean VerifyDevice(Renderer renderer);
        protected abstract Resolution GetPreferredResolution(List<Resolution> selected, string type);
    }
}
