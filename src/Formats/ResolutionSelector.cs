namespace DMCStack.Formats
{
	using DMCStack.Common;
	using DMCStack.MediaRenderer;
	using DMCStack.Utils;
	using System;
	using System.Collections.Generic;
	using DMCStack.Formats.DeviceSpecific;

	public class ResolutionSelector : IResolutionSelector
	{
		private ILog logger = FileLogger.Instance;

		/// <summary>
		/// Returns the first resolution without "CI=1", else the first of any, or null when the
		/// item has none.
		/// </summary>
		public Resolution GetNativeResolution(PlayListItem item)
		{
			List<Resolution> possibleMatches;
			possibleMatches = item.AllSupportedResolutions();
			FileLogger.Instance.Log(LogLevel.OFF, "JK ------- Resolution Count : " + possibleMatches.Count);
			foreach (var resolution in possibleMatches)
			{
				FileLogger.Instance.Log(LogLevel.OFF, "JK ------- Resolution : " + item.LibraryContainer.Title + "    " + resolution.Url);
				if (!resolution.Protocol.Contains("CI=1"))
				{
					return resolution;
				}
			}
			if (possibleMatches.Count > 0)
			{
				return possibleMatches[0];
			}
			return null;
		}

		/// <summary>
		/// Based on LibraryItem and Renderer information, returns the best resolution for the specified file.
		/// </summary>
		/// <param name="renderer">A renderer informations.</param>
		/// <param name="item">Item that has to be trasferred</param>
		/// <returns>A single LibraryResolution object.</returns>
		public Resolution GetBestResolution(Renderer renderer, PlayListItem item)
		{
			List<Resolution> possibleMatches = item.AllSupportedResolutions();
			string type = "MusicItem";
			if (item.LibraryContainer.IsVideoItem)
			{
				type = "VideoItem";
			}
			else if (item.LibraryContainer.IsPhotoItem)
			{
				type = "ImageItem";
			}
			for (int i = 0; i < possibleMatches.Count; i++)
			{
				logger.Log(LogLevel.DEBUG, "AvailableResolutions {0},{1} \n", i, possibleMatches[i]);
			}

			// ProtocolSinkInfo asks Control for the sink string each time it is read.
			ProtocolHelper helper = new ProtocolHelper(renderer.ProtocolSinkInfo, item);

			//now I must filter the possible matches leaving out the incompatible protocols
			List<Resolution> selected = helper.GetPossibleMatches(possibleMatches, type);

			//verify if our item has been ranked
			if (selected.Count == 0)
			{
				// GetPossibleMatches has already removed thumbnail entries from possibleMatches,
				// so this fallback offers every remaining resolution unfiltered. Only an item with
				// none left throws.
				if (possibleMatches.Count != 0)
				{
					FileLogger.Instance.Log(LogLevel.OFF, "GetBestResolution Exception : FormatNotSupported");
					selected = possibleMatches;
				}
				else
				{
					throw new StandardErrorException(StandardError.FormatNotSupported);
				}
			}
			//check for specific devices and compatibility profiles
			Resolution preferred = DeviceShim.GetPreferredResolution(renderer, selected, type); //for the moment its raw
			// With no device-specific choice, the first entry wins, which for music is the best
			// after sorting.
			if (preferred == null)
			{
				logger.Log(LogLevel.WARNING, "None got selected. Picking the first.");
				preferred = selected[0];
			}

			return preferred;
		}
		#region CUSTOM CODE
		/// <summary>
		/// Based on LibraryItem and the renderer's protocol sink info, returns the best resolution for the specified file.
		/// </summary>
		/// <param name="protocolSinkInfo">The renderer's protocol sink info.</param>
		/// <param name="item">Item that has to be trasferred</param>
		/// <returns>A single LibraryResolution object.</returns>
		public Resolution GetBestResolutionForDMP(string protocolSinkInfo, PlayListItem item)
		{
			try
			{
				string type = "MusicItem";
				if (item.LibraryContainer.IsVideoItem)
				{
					type = "VideoItem";
				}
				else if (item.LibraryContainer.IsPhotoItem)
				{
					type = "ImageItem";
				}

				List<Resolution> possibleMatches = item.AllSupportedResolutions();

				// Fails early here, before any ProtocolHelper is built.
				if (possibleMatches.Count == 0)
				{
					throw new StandardErrorException(StandardError.FormatNotSupported);
				}

				ProtocolHelper helper = new ProtocolHelper(protocolSinkInfo, item);

				//now I must filter the possible matches leaving out the incompatible protocols
				List<Resolution> selected = helper.GetPossibleMatches(possibleMatches, type);

				//verify if our item has been ranked
				if (selected.Count == 0)
				{
					if (possibleMatches.Count != 0)
					{
						FileLogger.Instance.Log(LogLevel.OFF, "GetBestResolution Exception : FormatNotSupported");
						selected = possibleMatches;
					}
					else
					{
						throw new StandardErrorException(StandardError.FormatNotSupported);
					}
				}
				//check for specific devices and compatibility profiles

				Resolution preferred = GetSmartShareDMRResolution(selected, type); //for the moment its raw
				// The result is selected[0] in both branches; GetSmartShareDMRResolution only
				// decides whether the warning is logged.
				if (preferred == null)
				{
					logger.Log(LogLevel.WARNING, "None got selected. Picking the first.");
					preferred = selected[0];
				}
				else
				{
					preferred = selected[0];
				}

				return preferred;
			}
			catch
			{
				// Every failure inside, whatever its cause, surfaces as FormatNotSupported.
				throw new StandardErrorException(StandardError.FormatNotSupported);
			}
		}

		/// <summary>
		/// Gets the smart shahre DMR resolution.
		/// </summary>
		/// <param name="selected">The selected.</param>
		/// <param name="type">The type.</param>
		/// <returns></returns>
		private Resolution GetSmartShareDMRResolution(List<Resolution> selected, string type)
		{
			foreach (Resolution Item in selected)
			{
				if (Item.Protocol.Contains("video") && type.Equals("VideoItem"))
				{
					return Item;
				}
			}

			foreach (Resolution Item in selected)
			{
				if (Item.Protocol.Contains("audio") && type.Equals("MusicItem"))
				{
					return Item;
				}
			}

			foreach (Resolution Item in selected)
			{
				if (Item.Protocol.Contains("image") && type.Equals("ImageItem"))
				{
					return Item;
				}
			}
			return null;

		}
		#endregion CUSTOM CODE
	}
}
