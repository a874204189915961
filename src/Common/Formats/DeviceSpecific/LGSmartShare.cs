/*
 * Picks, for LG Smart Share renderers, the first resolution whose protocol text matches the item
 * kind; the attribute gets the class registered by the DeviceShim static constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DMCStack.Formats.DeviceSpecific;
using DMCStack.MediaRenderer;
using DMCStack.Common;

namespace DMCStack.Common.Formats.DeviceSpecific
{
    [DeviceShim]
    class LGSmartShare : DeviceShim
    {
        protected override Resolution GetPreferredResolution(List<Resolution> selected, string type)
        {
            // Only the loop tied to the given type can match, so for a MusicItem the first audio
            // entry wins even after video ones.
            foreach (Resolution res in selected)
            {
                if (res.Protocol.Contains("video") && type.Equals("VideoItem"))
                {
                    return res;
                }
            }
            foreach (Resolution res in selected)
            {
                if (res.Protocol.Contains("audio") && type.Equals("MusicItem"))
                {
                    return res;
                }
            }
            foreach (Resolution res in selected)
            {
                if (res.Protocol.Contains("image") && type.Equals("ImageItem"))
                {
                    return res;
                }
            }
            // Null, including for any other type, lets the caller fall back to its default.
            return null;
        }

        /// <summary>
        /// Matched by substring in the renderer description.
        /// </summary>
        protected override Boolean VerifyDevice(Renderer renderer)
        {
            return renderer.Description.Contains("SmartShare") || renderer.Description.Contains("LG Smart Share");
        }
    }
}
