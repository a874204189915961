/*
 * Describes one playable resource of a media item: its URL, protocol info string, pixel size,
 * duration and bit rate, as filled in from a library resource item. ToString joins these into one
 * comma-separated line and leaves out MatchPart.
 */
using System;
using System.Drawing;
using System.Text;

namespace DMCStack.Common
{
    public class Resolution
    {
        #region Nested type: ProtocolInfoSubstring

        public enum ProtocolInfoSubstring
        {
            NONE,
            ONE,
            TWO,
            THREE,
            FOUR
        }

        #endregion

        public Size Size { get; set; }
        public Uri Url { get; set; }
        public string Protocol { get; set; }
        public TimeSpan Duration { get; set; }
        public int Bitrate { get; set; }
        public ProtocolInfoSubstring MatchPart { get; set; }

      

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("Protocol: " + Protocol);
            sb.Append(", Bitrate  : " + Bitrate);
            sb.Append(", Duration : " + Duration);
            sb.Append(", Url: " + Url);
            sb.Append(", Size: " + Size);

            return sb.ToString();
        }
    }
}
