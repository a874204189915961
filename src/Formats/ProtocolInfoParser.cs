namespace DMCStack.Formats
{
	using System.Collections.Generic;

	/// <summary>
	/// This class contains procedures needed to parse a ProtocolInfo description from a UPnPDevice instance
	/// </summary>
	internal class ProtocolInfoParser
	{
		/// <summary>
		/// One entry per comma-separated part, untrimmed, so spaces after commas stay in
		/// OriginalString.
		/// </summary>
		public static List<ProtocolInfo> GetProtocolInfos(string data)
		{
			List<ProtocolInfo> result = new List<ProtocolInfo>();
			foreach (string item in data.Split(','))
			{
				result.Add(new ProtocolInfo(item));
			}

			return result;
		}

	}
}
