/*
 * Decides which of a media item's resolutions a renderer can take, by comparing each resolution's
 * protocol string with the renderer's comma-separated sink protocol list parsed at construction.
 * GetPossibleMatches first drops entries from the caller's list by substring, then scores each
 * remaining entry against every renderer entry with IsMatch, and keeps it in one of two lists
 * depending on whether its protocol contains CI=1. The non-empty stricter list wins, and music
 * items are then ordered with BestMatchMusicTrack. BestMatch is a separate comparer that orders
 * video resolutions by transport, aspect ratio and area.
 */
namespace DMCStack.Formats
{
	using System;
	using DMCStack.Common;
	using System.Collections.Generic;

	internal class ProtocolHelper
	{
		/// <summary>
		/// One entry per comma-separated piece of the renderer data, built once in the constructor
		/// and read by GetPossibleMatches.
		/// </summary>
		private List<ProtocolInfo> _protocolInfos;

        /// <summary>
        /// May be null; GetPossibleMatches then skips the music sort.
        /// </summary>
        private PlayListItem _playListItem;

        internal List<ProtocolInfo> ProtocolInfos
		{
			get { return _protocolInfos; }
			set { _protocolInfos = value; }
		}

        public ProtocolHelper(string data, PlayListItem item)
		{
			_protocolInfos = ProtocolInfoParser.GetProtocolInfos(data);
            _playListItem = item;
		}

		/// <summary>
		/// Fields are separated by ':' and the first three must be equal or '*' on either side,
		/// otherwise NONE is returned. Example: "http-get:*:audio/mpeg:DLNA.ORG_PN=MP3" against
		/// "http-get:*:audio/mpeg:*" passes all three fields and returns FOUR because the fourth
		/// field is '*'.
		/// </summary>
		public static Resolution.ProtocolInfoSubstring IsMatch(string s1, string s2)
		{
			// Any exception returns the level reached so far: NONE before the fourth field is
			// examined, THREE after. An entry with exactly three fields throws on index 3 and so
			// yields THREE.
			Resolution.ProtocolInfoSubstring match = Resolution.ProtocolInfoSubstring.NONE;
			try
			{
				string[] s1elements = s1.Split(':');
				string[] s2elements = s2.Split(':');

				//now scan
				for (int i = 0; i < 3; i++)
				{
					if (s1elements[i] == "*" || s2elements[i] == "*")
						continue;
					if (s1elements[i] != s2elements[i])
						return match;
				}

				//now check the 4th argument
				match = Resolution.ProtocolInfoSubstring.THREE;
				if (s1elements[3] == "*" || s2elements[3] == "*")
				{
					match = Resolution.ProtocolInfoSubstring.FOUR;
					return match;
				}

				// Only the fourth field is split further, into ';'-separated key=value pairs;
				// pieces without exactly one '=' are ignored.
				s1elements = s1elements[3].Split(';');
				s2elements = s2elements[3].Split(';');

				Dictionary<string, string> subitem1 = new Dictionary<string, string>();
				Dictionary<string, string> subitem2 = new Dictionary<string, string>();

				foreach (string s in s1elements)
				{
					string[] parms = s.Split('=');
					if (parms.Length == 2)
						subitem1.Add(parms[0], parms[1]);
				}

				foreach (string s in s2elements)
				{
					string[] parms = s.Split('=');
					if (parms.Length == 2)
						subitem2.Add(parms[0], parms[1]);
				}

				//Compare the DLNA.ORG_PN
				if (subitem1["DLNA.ORG_PN"].Trim() == subitem2["DLNA.ORG_PN"].Trim())
				{
					match = Resolution.ProtocolInfoSubstring.FOUR;
					return match;
				}

				return match;
			}
			catch
			{
				return match;
			}
		}

        #region Fix_StateSpace
        /// <summary>
        /// The first loops remove matching entries from the passed collection itself, so it must be
        /// a List&lt;Resolution&gt;, and the caller sees the shortened list afterwards.
        /// </summary>
        public List<Common.Resolution> GetPossibleMatches(IEnumerable<Common.Resolution> resolutions, string type)
        {
            List<Common.Resolution> selected = null;
            List<Common.Resolution> best = new List<Common.Resolution>();
            List<Common.Resolution> good = new List<Common.Resolution>();

            List<Common.Resolution> removed = new List<Resolution>();
            bool isMusicThumb = false;

            if (!type.Equals("ImageItem"))
            {
                foreach (Common.Resolution item in resolutions)
                {
                    if (item.Protocol.Contains("_TN"))
                    {
                        removed.Add(item);
                    }
                    if (item.Protocol.Contains("_SM"))
                    {
                        removed.Add(item);
                    }
                    if (item.Protocol.Contains("_MED"))
                    {
                        removed.Add(item);
                    }
                }

                foreach (Common.Resolution item in removed)
                {
                    (resolutions as List<Common.Resolution>).Remove(item);
                }
            }
            else
            {
                foreach (Common.Resolution item in resolutions)
                {
                    if (item.Protocol.Contains("_TN"))
                    {
                        removed.Add(item);
                    }
                }

                foreach (Common.Resolution item in removed)
                {
                    (resolutions as List<Common.Resolution>).Remove(item);
                }
            }
            foreach (Common.Resolution res in resolutions)
            {
                #region http
                // Entries without CI=1 set the flag and are kept on a THREE or FOUR match. Entries
                // with CI=1 need FOUR.
                if (res.Protocol.Contains("CI=1"))
                {
                    isMusicThumb = false;
                }
                else
                {
                    isMusicThumb = true;
                }

                foreach (ProtocolInfo item in this.ProtocolInfos)
                {
                    // MatchPart is overwritten on each pass, so it ends up holding the last
                    // renderer entry compared.
                    res.MatchPart = ProtocolHelper.IsMatch(res.Protocol, item.OriginalString);
                    //Non-converted items are kept on a level 3 or 4 match,
                    //converted items only on a level 4 match

                    if (isMusicThumb)
                    {
                        if (res.MatchPart == Resolution.ProtocolInfoSubstring.THREE || res.MatchPart == Resolution.ProtocolInfoSubstring.FOUR)
                        {
                            best.Add(res);
                            // The break stops at the first qualifying renderer entry, so each
                            // resolution is added to a list at most once.
                            break;
                        }

                        continue;
                    }

                    if (res.MatchPart == Resolution.ProtocolInfoSubstring.FOUR)
                    {
                        good.Add(res);
                        break;
                    }

                    #endregion
                }
            }

            // The stricter list is used only when it is non-empty; otherwise good is used, which
            // may also be empty.
            selected = (best.Count > 0) ? best : good;

            #region Selecting best matching resolution

            // Requires LibraryContainer to be non-null whenever a play list item was supplied.
            if (_playListItem != null && _playListItem.LibraryContainer.IsMusicItem)
            {
                selected.Sort(BestMatchMusicTrack);
            }
            #endregion
            return selected;
        }
        #endregion

        /// <summary>
        /// Comparer for List.Sort, where a negative result puts a first. An http protocol goes
        /// before rtsp. Aspect ratios are truncated to one decimal: 1920x1080 gives 1.7 and
        /// 1280x720 gives 1.7, so the larger area (1920x1080) goes first. Otherwise the wider ratio
        /// goes first.
        /// </summary>
        private int BestMatch(Common.Resolution a, Common.Resolution b)
		{
			if (a.Protocol.StartsWith("rtsp") && b.Protocol.StartsWith("http"))
				return 1; // We think downloading is better than casting
			if (a.Protocol.StartsWith("http") && b.Protocol.StartsWith("rtsp"))
				return -1;

			if (a.Size == b.Size)
				return 0;

            double aAspectRatio = Math.Truncate(((double)a.Size.Width / a.Size.Height) * 10) / 10;
            double bAspectRatio = Math.Truncate(((double)b.Size.Width / b.Size.Height) * 10) / 10;
			if (aAspectRatio == bAspectRatio)
			{
				if (a.Size.Height * a.Size.Width >= b.Size.Height * b.Size.Width)
					return -1;
				return 1;
			}

			if (aAspectRatio < bAspectRatio)
				return 1;
			else
				return -1;
		}

        /// <summary>
        /// Entries containing audio/L16 go after all others. Among the rest, the higher bitrate
        /// goes first: 320000 against 128000 returns -1, so a goes ahead.
        /// </summary>
        private int BestMatchMusicTrack(Common.Resolution a, Common.Resolution b)
        {
            if (a.Protocol.Contains("audio/L16") && !b.Protocol.Contains("audio/L16"))
                return 1;

            if (!a.Protocol.Contains("audio/L16") && b.Protocol.Contains("audio/L16"))
                return -1;

            if (a.Bitrate == b.Bitrate)
                return 0;

            if (a.Bitrate < b.Bitrate)
                return 1;
            else
                return -1;
        }
	}
}
