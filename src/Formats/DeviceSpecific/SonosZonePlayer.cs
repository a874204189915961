/*
 * Device shim for renderers whose model name contains "Sonos ZonePlayer". It prefers the first
 * resolution with the LPCM DLNA profile in its protocol info, then the first with MP3, and returns
 * null when neither appears.
 */
using System.Collections.Generic;
using DMCStack.Common;

namespace DMCStack.Formats.DeviceSpecific
{
    [DeviceShim]
    class SonosZonePlayer : DeviceShim
    {
        protected override Resolution GetPreferredResolution(List<Resolution> selected, string type)
        {
            foreach (var r in selected)
            {
                if (r.Protocol.Contains("DLNA.ORG_PN=LPCM"))
                    return r;
            }

            foreach (var r in selected)
            {
                if (r.Protocol.Contains("DLNA.ORG_PN=MP3"))
                    return r;
            }

            return null;
        }


        protected override bool VerifyDevice(MediaRenderer.Renderer renderer)
        {
            if (renderer.ModelName == null)
                return false;
            return renderer.ModelName.Contains("Sonos ZonePlayer");
        }

     
    }
}
