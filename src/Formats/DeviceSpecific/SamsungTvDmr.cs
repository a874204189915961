/*
 * Device shim for a renderer whose model name contains "Samsung DTV DMR" and whose model number is
 * exactly "1.0". From the offered resolutions it picks the first whose protocol info names the
 * MPEG_PS_NTSC DLNA profile, otherwise LPCM, otherwise MP3. It returns null when none of these
 * match.
 */
using System.Collections.Generic;
using DMCStack.Common;

namespace DMCStack.Formats.DeviceSpecific
{
    [DeviceShim]
    class SamsungTvDmr : DeviceShim
    {
        protected override Resolution GetPreferredResolution(List<Resolution> selected, string type)
        {
            foreach (var r in selected)
            {
                if (r.Protocol.Contains("DLNA.ORG_PN=MPEG_PS_NTSC"))
                    return r;
            }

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
            return renderer.ModelName.Contains("Samsung DTV DMR") && renderer.ModelNumber == "1.0";
        }

     
    }
}
