/*
 * Saves, loads and deletes playlists as XML-serialized LibraryCollection files in a per-user
 * folder under the application directory. Every operation resolves the file name against
 * PlayListPath.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using DMCStack.Utils;

using DMCStack.Common;
using DMCStack.MediaServerAggregation;
namespace DMCStack.MediaRenderer
{
	public class RendererPlayList
	{

		public string PlayListPath
		{
			get
			{
				// Recomputed on each access and created when missing, so callers always get an
				// existing folder for the current UserInfo.UserName.
				string result = Path.Combine(UserSettings.Instance.UserApplicationDirectory, string.Format(@"User\{0}\RendererPlayList\", UserInfo.UserName));
				if (!Directory.Exists(result))
					Directory.CreateDirectory(result);
				return result;
			}
		}
		
		public bool SaveToCacheFile(string fileName, List<LibraryContainer> lc)
		{
			LibraryCollection lcc = new LibraryCollection();
			foreach (LibraryContainer l in lc)
			{
				lcc.AddItem(l);
			}
			
			return this.SaveToCacheFile(fileName, lcc);
		}
		
		/// <summary>
		/// Returns false when the playlist could not be written.
		/// </summary>
		public bool SaveToCacheFile(string fileName, LibraryCollection lc)
		{
			try
			{
				// The old file is deleted before writing, so a failure after this point can leave
				// the previous playlist gone.
				if (File.Exists(Path.Combine(PlayListPath, fileName)))
					File.Delete(Path.Combine(PlayListPath, fileName));
				
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(LibraryCollection));
				
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				settings.ConformanceLevel = ConformanceLevel.Auto;
				// The parameterless UTF8Encoding writes no byte-order mark.
				settings.Encoding = new UTF8Encoding(); 
				
				using (XmlWriter writer = XmlWriter.Create(Path.Combine(PlayListPath, fileName), settings))
				lock (writer)
					xmlSerializer.Serialize(writer, lc);

				return true;
			}
			catch
			{
				return false;
			}
		}
		
		/// <summary>
		/// A missing or unopenable file yields an empty collection from the outer catch, while a
		/// file that fails to deserialize yields null, so callers must handle both.
		/// </summary>
		public LibraryCollection LoadToCachFile(string fileName)
		{
			try
			{
				XmlSerializer x = new XmlSerializer(typeof(LibraryCollection));
				LibraryCollection lc = new LibraryCollection();
				Stream reader = new FileStream(Path.Combine(PlayListPath, fileName), FileMode.Open, FileAccess.Read);
				try
				{
					XmlReaderSettings readerSettings = new XmlReaderSettings();
					// DTDs are rejected and no resolver is set, so reading a playlist fetches no
					// external entities.
					readerSettings.DtdProcessing = DtdProcessing.Prohibit;
					readerSettings.XmlResolver = null;
					lc = (LibraryCollection)x.Deserialize(XmlReader.Create(reader, readerSettings));
				}
				catch (Exception)
				{
					lc = null;
				}
				reader.Close();
				return lc;
			}
			catch
			{
				return new LibraryCollection();
			}
		}
		
		public bool DeleteFile(string fileName)
		{
			try
			{
				if (File.Exists(Path.Combine(PlayListPath, fileName)))
					File.Delete(Path.Combine(PlayListPath, fileName));
				
				// Also true when the file was already absent.
				return true;
			}
			catch
			{
				return false;
			}
		}
		
	}
}
