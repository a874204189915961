namespace DMCStack.Formats
{
	using System.Text.RegularExpressions;

	/// <summary>
	/// Contains all subparts of the protocol info string
	/// </summary>
	internal class ProtocolInfo
	{
		public string OriginalString { get; set; }

		public string Format { get; set; }
		
		/// <summary>
		/// Format stays "*" unless the string holds a DLNA.PN token; the captured value keeps its
		/// prefix, e.g. "DLNA.PN=MP3".
		/// </summary>
		public ProtocolInfo(string infoString)
		{
			OriginalString = infoString;
			this.Format = "*";

			//search for format
			Match match = formatExpression.Match(OriginalString);
			if (match.Success)
				this.Format = match.Result("$1");

		}


		private static Regex formatExpression = new Regex(@"(DLNA.PN=[A-Z0-9_]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);		
		
	}
}
