/*
 * Reads and updates three per-user SQLite databases to build media library entries for a media
 * server. SSContents.db holds content flags and deleted folders; ContentsDirectory.db holds object
 * rows, thumbnail names, the server address and the device id; TmpContentsDir.db holds temporary
 * items. Methods that touch a database open a fresh connection per call, and most of them catch
 * exceptions and return an empty value, false or null instead of throwing. Content rows carry an
 * XML fragment whose prefixes are stripped before a per-type parser fills metadata and builds
 * resource URLs by prefixing ServerIpAddress. Video thumbnails depend on SetArtUriList, which
 * GetContents, GetTmpContents and ProcGetContents call first.
 */
namespace DMCStack.MediaServerAggregation
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using System.Data;
	using System.Xml.Linq;
	using System.Data.SQLite;
	using DMCStack.Common;
	using DMCStack.MediaServer;
	using System.IO;
using DMCStack.Utils;

	/// <summary>
	/// Only one instance exists: the constructor is private and Instance returns the object created
	/// when the class is initialized, so the cached address, device id and art lists below are
	/// shared by all callers.
	/// </summary>
	public class DMSSQLControl
	{
		/// <summary>
		/// Maps the numeric type code stored in the content tables to a library type: 1 gives
		/// AudioItem, 2 ImageItem and 3 VideoItem. Any other value, such as 0 or 4, gives None, and
		/// the item readers then leave the type-specific metadata unset.
		/// </summary>
		public Common.LibraryObjectType TypeConverter(int i)
		{
			switch (i)
			{
				case 1:
					return Common.LibraryObjectType.AudioItem;
				case 2:
					return Common.LibraryObjectType.ImageItem;
				case 3:
					return Common.LibraryObjectType.VideoItem;
				default:
					return Common.LibraryObjectType.None;
			}	
		}		
		
		/// <summary>
		/// Looks up the Filename column of the tbl_contents row for one id, opening SSContents.db
		/// read-only. A missing row gives an empty string, and if several rows share the id the
		/// last one read wins. A query failure also gives an empty string, so callers cannot tell a
		/// failure from no match.
		/// </summary>
		public string GetProcContentFileName(string contentID) 
		{
			dbConnection = String.Format("Data Source={0}; Version=3;Read Only=True;", DBSSContents);
			SQLiteConnection m_dbConnection = new SQLiteConnection(dbConnection);

			m_dbConnection.Open();	
			try 
			{
				SQLiteCommand m_SqlCmd = new SQLiteCommand(m_dbConnection);
				m_SqlCmd.CommandText = "SELECT Filename FROM tbl_contents WHERE id = @id";
				m_SqlCmd.Parameters.AddWithValue("@id", contentID ?? "");

				string name = "";

				using (SQLiteDataReader reader = m_SqlCmd.ExecuteReader())
				{
					while (reader.HasRows && reader.Read())
					{
						name = reader.GetString(0);
					}
					reader.Close();
				}

				m_dbConnection.Close();

				return name;
			} 
			catch (System.Exception)
			{
				m_dbConnection.Close();
				return "";
			}
		}
	
		/// <summary>
		/// Returns the first column of every row in tbl_delfolder, in reader order; an empty table
		/// or any query failure gives an empty list.
		/// </summary>
		public List<string> ProcDeleteFolders() 
		{
			dbConnection = String.Format("Data Source={0}; Version=3;Read Only=True;", DBSSContents);
			SQLiteConnection m_dbConnection = new SQLiteConnection(dbConnection);

			m_dbConnection.Open();	
			try 
			{
				SQLiteCommand m_SqlCmd = new SQLiteCommand(m_dbConnection);
				m_SqlCmd.CommandText = "SELECT * FROM tbl_delfolder";

				List<string> folders = new List<string>();

				using (SQLiteDataReader reader = m_SqlCmd.ExecuteReader())
				{
					while (reader.HasRows && reader.Read())
					{
						folders.Add(reader.GetString(0));
					}
					reader.Close();
				}

				m_dbConnection.Close();

				return folders;
			} 
			catch (System.Exception)
			{
				m_dbConnection.Close();
				return new List<string>();
			}			
 		}
		
		/// <summary>
		/// Empties tbl_delfolder, but only after a read-only pass finds at least one row, so an
		/// empty table never leads to a writable connection. The DELETE has no WHERE clause, so it
		/// removes every row present when it runs, not just the rows returned by the earlier read.
		/// </summary>
		public void ProcRemoveDelFolders() 
		{
			var folders = ProcDeleteFolders();
			
			if (folders.Count == 0)
				return;	

			// No Read Only flag here, because this connection has to write.
			dbConnection = String.Format("Data Source={0}; Version=3;", DBSSContents);
			SQLiteConnection m_dbConnection = new SQLiteConnection(dbConnection);
			m_dbConnection.Open();

			try
			{
                SQLiteCommand m_SqlCmd = new SQLiteCommand(m_dbConnection);
				m_SqlCmd.CommandText = "DELETE FROM tbl_delfolder"; 

                m_SqlCmd.ExecuteNonQuery();

                m_dbConnection.Close();
            } 
			catch (System.Exception)
			{
				m_dbConnection.Close(); 
			}		
		}
		
		/// <summary>
		/// Reports whether the addflag column of the matching tbl_contents row is nonzero. No
		/// matching row or any failure gives false, and with duplicate ids the last row read
		/// decides.
		/// </summary>
		public bool ProcIsServiceContentItem(string id) 
		{
			int iRet = 0;

			dbConnection = String.Format("Data Source={0}; Version=3;Read Only=True;", DBSSContents);
			SQLiteConnection m_dbConnection = new SQLiteConnection(dbConnection);
			try
			{
				m_dbConnection.Open();
				SQLiteCommand m_SQLCmd = new SQLiteCommand(m_dbConnection);
				m_SQLCmd.CommandText = "SELECT addflag FROM tbl_contents WHERE id = @id";
				m_SQLCmd.Parameters.AddWithValue("@id", id ?? "");

				using (SQLiteDataReader reader = m_SQLCmd.ExecuteReader())
				{
					while (reader.HasRows && reader.Read())
					{
						iRet = reader.GetInt32(0);
					}
					reader.Close();
				}
				m_dbConnection.Close();

				return ((iRet == 0) ? false : true);
			}
			catch (System.Exception)
			{
				m_dbConnection.Close();
				return false;
			}
		}
		
		/// <summary>
		/// Collects the first column of every tbl_contents row whose addflag is not 1, the opposite
		/// selection to ProcGetContentList. Rows whose addflag is NULL match neither query, since
		/// SQL comparisons with NULL are not true. A missing SSContents.db file or any failure
		/// gives an empty list.
		/// </summary>
		public List<string> ProcGetRemoveContentList()
		{
			try
			{
				if (File.Exists(DBSSContents)) 
				{
					DataSet data = new DataSet();
					string constring = String.Format("Data Source={0};", DBSSContents);
					List<string> idList = new List<string>();
					string query = "SELECT * FROM tbl_contents WHERE addflag != 1";
					SQLiteDataAdapter DB = new SQLiteDataAdapter(query, constring);
					DB.Fill(data);
					DataTable dt = data.Tables[0];   
					
					foreach (DataRow item in dt.Rows)
					{
						idList.Add(item[0].ToString());
					}
					return idList;
				}

				return new List<string>();
			} 
			catch
			{
				return new List<string>();
			}
		}
		
		/// <summary>
		/// Adds one id row to tbl_qplayto in TmpContentsDir.db over a writable connection. True
		/// means the insert ran; any exception, including a failed open, is reported as false.
		/// </summary>
		public bool ProcAddQPlayTo(string id)
		{
			dbConnection = String.Format("Data Source={0}; Version=3;", DBTmpContentsDir);
			SQLiteConnection m_dbConnection = new SQLiteConnection(dbConnection);
			try
			{
                m_dbConnection.Open();
				SQLiteCommand m_SQLCmd = new SQLiteCommand(m_dbConnection);
				m_SQLCmd.CommandText = "INSERT INTO tbl_qplayto VALUES (@id) ";
				m_SQLCmd.Parameters.AddWithValue("@id", id ?? "");

				m_SQLCmd.ExecuteNonQuery();
                m_dbConnection.Close();

                return true;
            } 
            catch (System.Exception)
            {
				m_dbConnection.Close();
                return false;
            }
        }
		
		/// <summary>
		/// Appends one LibraryContainer to the caller's collection for each tbl_contents row with
		/// addflag 1, reading columns by position: 0 id, 1 title, 2 type code, 3 storage path, 4
		/// library path. A null server, a missing file or any exception returns a new empty
		/// collection instead of the argument. If an exception occurs partway through, the rows
		/// already added stay in the passed collection.
		/// </summary>
		public LibraryCollection ProcGetContentList(LibraryCollection collection, ref int startIndex, MediaServer.Server myServer)
		{
			if (myServer == null)
                return new LibraryCollection();
			
			FileLogger.Instance.Log(DMCStack.Utils.LogLevel.INFO, "ProcGetContentList Start");
			try
			{
				if (File.Exists(DBSSContents))
				{
					FileLogger.Instance.Log(DMCStack.Utils.LogLevel.INFO, "ProcGetContentList FileCheck True : DBSSContents");
                    DataSet data = new DataSet();
					
					string constring = String.Format("Data Source={0};", DBSSContents);
                    string query = "SELECT * FROM tbl_contents WHERE addflag = 1";
					FileLogger.Instance.Log(DMCStack.Utils.LogLevel.INFO, "ProcGetContentList  : SELECT * FROM tbl_contents WHERE addflag = 1");
					SQLiteDataAdapter DB = new SQLiteDataAdapter(query, constring);
					DB.Fill(data);
					FileLogger.Instance.Log(DMCStack.Utils.LogLevel.INFO, "ProcGetContentList SQLiteDataAdapter Fill Completed");
                    DataTable dt = data.Tables[0];    
					FileLogger.Instance.Log(DMCStack.Utils.LogLevel.INFO, "ProcGetContentList  dt.Rows : " + dt.Rows.Count.ToString());
					
					foreach (DataRow item in dt.Rows)
					{
                        collection.AddItem(new DMCStack.Common.LibraryContainer()
                        {
                            Id = item[0].ToString(),
                            Title = item[1].ToString(),
                            Type = TypeConverter(int.Parse(item[2].ToString())),
                            StoragePath = item[3].ToString(),
                            LibraryPath = item[4].ToString(),
                            UniqueDeviceName = "uuid:" + GetUUID(),
                            Server = myServer
                        });
					}
					FileLogger.Instance.Log(DMCStack.Utils.LogLevel.INFO, "ProcGetContentList End Count : " + collection.Items.Count.ToString());
                    return collection;
				}
				else
				{
					FileLogger.Instance.Log(DMCStack.Utils.LogLevel.INFO, "ProcGetContentList End");
					return new LibraryCollection();
				}
			}
			catch
			{
				FileLogger.Instance.Log(DMCStack.Utils.LogLevel.INFO, "ProcGetContentList End");
				return new LibraryCollection();
			}
		}

		/// <summary>
		/// Pairs a content id with the albumarturi value read for it; GetArtUriPath uses that value
		/// as a thumbnail file name.
		/// </summary>
		private struct StringArtUri 
		{ 
			public StringArtUri(string id, string uri) { ID = id; ArtUri = uri; }
			public string ID, ArtUri;
		}

		/// <summary>
		/// Filled only by SetArtUriList, which clears and reloads all three lists together.
		/// </summary>
		List<StringArtUri> MusicArtUri = new List<StringArtUri>();
		List<StringArtUri> PhotoArtUri = new List<StringArtUri>();
		List<StringArtUri> VideoArtUri = new List<StringArtUri>();
		
		/// <summary>
		/// Returns the server base address built by ProcGetIpAddr and caches it once the part after
		/// the last colon is not "0". With no address yet, the getter tries up to five rounds, and
		/// each round can include two one-second waits. A first read can therefore sleep for about
		/// ten seconds before it returns the last value read, uncached.
		/// </summary>
		public string ServerIpAddress 
		{
			get
			{
                try
                {
                    if (loadedMyIpAddress)
                        return ipAddress;

					if (ipAddress != "")
					{
						string[] ipType = ipAddress.Split(':');
						if ((ipType[ipType.Length - 1] == "0")
						    || (ipType[ipType.Length - 1] == null))
						{
							ipAddress = ProcGetIpAddr();
							return ipAddress;
						}
						loadedMyIpAddress = true;
						return ipAddress;
					}

					int count = 0;

					do
					{
						ipAddress = ProcGetIpAddr();
						if (ipAddress == "")
						{
							System.Threading.Thread.Sleep(1000);
							ipAddress = ProcGetIpAddr();
						}
						// An empty address splits into one empty part, which is not "0"; it is
						// returned but not cached, so a later read asks again.
						string[] ipType = ipAddress.Split(':');
						if ((ipType[ipType.Length - 1] == "0")
						|| (ipType[ipType.Length - 1] == null))
						{
							System.Threading.Thread.Sleep(1000);
							ipAddress = ProcGetIpAddr();
						}
						else if (ipAddress != "")
						{
							loadedMyIpAddress = true;
						}

						// A value fetched by the retry above is not checked in this round, because
						// the next round fetches again. After the fifth round, whatever ipAddress
						// holds is returned without being cached.
						count++;
					}
					while (count < 5 && !loadedMyIpAddress);
                }
                catch { }

                return ipAddress;
			}
		}

		public string ProcGetIpAddr()
		{
			dbConnection = String.Format("Data Source={0}; Version=3;Read Only=True;", DBContentDirectory);
			SQLiteConnection m_dbConnection = new SQLiteConnection(dbConnection);
			m_dbConnection.Open();	
			try 
			{
				SQLiteCommand m_SqlCmd = new SQLiteCommand(m_dbConnection);
				m_SqlCmd.CommandText = "SELECT ipaddr, port FROM tbl_app_info";

				string result = "";

				using (SQLiteDataReader reader = m_SqlCmd.ExecuteReader())
				{
					while (reader.HasRows && reader.Read())
					{
						result = "http://" + reader.GetString(0) + ":" + reader.GetInt32(1);
					}
					reader.Close();
				}

				m_dbConnection.Close();

				ipAddress = result;

				return result;
			} 
			catch (System.Exception)
			{
				m_dbConnection.Close();
				return "";
			}	
		}

		/// <summary>
		/// Finds the albumarturi stored for an id in the list that matches the type and turns it
		/// into a path in the Thumbnail folder under the user application directory. The scan does
		/// not stop at the first hit, so a duplicate id resolves to its last entry. With no match,
		/// or a type outside the three item types, the name part is empty and the result ends in
		/// Thumbnail\.jpg.
		/// </summary>
		private string GetArtUriPath(string id, DMCStack.Common.LibraryObjectType type)
		{
			try
			{
				string artUri = "";

				if (type == DMCStack.Common.LibraryObjectType.VideoItem)
				{
					foreach (var item in VideoArtUri)
					{
						if (id == item.ID) artUri = item.ArtUri;
					}
				}
				else if (type == DMCStack.Common.LibraryObjectType.ImageItem)
				{
					foreach (var item in PhotoArtUri)
					{
						if (id == item.ID) artUri = item.ArtUri;
					}
				}
				else if (type == DMCStack.Common.LibraryObjectType.AudioItem)
				{
					foreach (var item in MusicArtUri)
					{
						if (id == item.ID) artUri = item.ArtUri;
					}
				}				

				return string.Format("{0}Thumbnail\\{1}.jpg", Utils.UserSettings.Instance.UserApplicationDirectory, artUri);
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Reloads the three art lists from tbl_movie_mt, tbl_photo_mt and tbl_music_mt. The lists
		/// are cleared before any query, so a failure partway leaves the earlier lists filled and
		/// the later ones empty until the next call.
		/// </summary>
		public void SetArtUriList()
		{
			dbConnection = String.Format("Data Source={0}; Version=3;Read Only=True;", DBContentDirectory);
			SQLiteConnection m_dbConnection = new SQLiteConnection(dbConnection);
			m_dbConnection.Open();

			try
			{
				VideoArtUri.Clear();
				PhotoArtUri.Clear();
				MusicArtUri.Clear();

				SQLiteCommand command = new SQLiteCommand(m_dbConnection);

				DataTable table = new DataTable();

				command.CommandText = "SELECT id, albumarturi FROM tbl_movie_mt";				

				using (SQLiteDataReader reader = command.ExecuteReader())
				{
					table.Load(reader);

					foreach (DataRow row in table.Rows)
					{
						VideoArtUri.Add(new StringArtUri(row[0].ToString(), row[1].ToString()));
					}
				}

				command.CommandText = "SELECT id, albumarturi FROM tbl_photo_mt";

				using (SQLiteDataReader reader = command.ExecuteReader())
				{
					table = new DataTable();
					table.Load(reader);

					foreach (DataRow row in table.Rows)
					{
						PhotoArtUri.Add(new StringArtUri(row[0].ToString(), row[1].ToString()));
					}
				}

				command.CommandText = "SELECT id, albumarturi FROM tbl_music_mt";

				using (SQLiteDataReader reader = command.ExecuteReader())
				{
					table = new DataTable();
					table.Load(reader);

					foreach (DataRow row in table.Rows)
					{
						MusicArtUri.Add(new StringArtUri(row[0].ToString(), row[1].ToString()));
					}
				}

				m_dbConnection.Close();
			}
			catch 
			{
				m_dbConnection.Close();
			}
		}

		/// <summary>
		/// Builds one LibraryContainer from the Tbl_object row with the given id, after refreshing
		/// the art lists. Columns are read by position: 0 id, 1 parent id, 2 title, 4 type code, 7
		/// XML, 8 storage path, 9 library path. A row that fails conversion is logged and the next
		/// row is tried; null comes back when no row converts or the query fails.
		/// </summary>
		public LibraryContainer GetContents(MediaServer.Server server, string contentID)
		{
			SetArtUriList();

			dbConnection = String.Format("Data Source={0}; Version=3;Read Only=True;", DBContentDirectory);
			SQLiteConnection m_dbConnection = new SQLiteConnection(dbConnection);
			m_dbConnection.Open();
			try
			{
				SQLiteCommand m_SqlCmd = new SQLiteCommand(m_dbConnection);
				m_SqlCmd.CommandText = "SELECT * FROM Tbl_object WHERE id = @id";
				m_SqlCmd.Parameters.AddWithValue("@id", contentID ?? "");

				FileLogger.Instance.Log(DMCStack.Utils.LogLevel.CRITICAL, "GetContents CommandText --- " + m_SqlCmd.CommandText);
				
				FileLogger.Instance.Log(DMCStack.Utils.LogLevel.CRITICAL, "GetContents START");
				using (SQLiteDataReader reader = m_SqlCmd.ExecuteReader())
				{

					FileLogger.Instance.Log(DMCStack.Utils.LogLevel.CRITICAL, "sqlcmd.ExecuteReader()");
					DataTable data = new DataTable();
					data.Load(reader);
					
					// The table already holds every row, so the connection can close before
					// conversion; ServerIpAddress opens its own connection if the parsers need it.
					m_dbConnection.Close();
    
					foreach (DataRow item in data.Rows)
					{
						try
						{
							LibraryContainer result = new LibraryContainer();
							result.Id = item[0].ToString(); 
							result.ParentID = item[1].ToString(); 
							result.Title = item[2].ToString(); 
							// The direct cast succeeds only when the loaded value is boxed as an
							// int; otherwise the row's catch logs the exception and moves on.
							result.Type = TypeConverter((int)item[4]);
							result.StoragePath = item[8].ToString(); 
							result.LibraryPath = item[9].ToString(); 
							// Reads the DMSUUID field directly, so the name is only "uuid:" unless
							// GetUUID has filled the field earlier.
							result.UniqueDeviceName = "uuid:" + DMSUUID; 

							if (server != null)
								result.Server = server;

							// Removing the dc:, upnp: and dlna: prefixes lets the parsers find
							// elements such as title and res by plain names. The replacement
							// covers the whole text, so these sequences also disappear from
							// element values.
							string xml = item[7].ToString();
							xml = xml.Replace("dc:", "");
							xml = xml.Replace("upnp:", "");
							xml = xml.Replace("dlna:", "");							

							// Only the three item types get metadata and resources; a None type
							// keeps just the fields set above.
							if (result.Type == DMCStack.Common.LibraryObjectType.AudioItem)
								SetMusicContentData(xml, ref result);
							else if (result.Type == DMCStack.Common.LibraryObjectType.VideoItem)
								SetVideoContentData(xml, ref result);
							else if (result.Type == DMCStack.Common.LibraryObjectType.ImageItem)
								SetPhotoContentData(xml, ref result);
							
							FileLogger.Instance.Log(DMCStack.Utils.LogLevel.CRITICAL, "GetContents :: " + result.Title);
        
							return result;
						}
						catch (System.Exception ex) 
						{
							FileLogger.Instance.Log(DMCStack.Utils.LogLevel.CRITICAL, ex.ToString());
						}
					}				
    			}

				FileLogger.Instance.Log(DMCStack.Utils.LogLevel.CRITICAL, "GetContents :: null");
				return null;
			} 
			catch (System.Exception ex)
			{
				m_dbConnection.Close();
				FileLogger.Instance.Log(DMCStack.Utils.LogLevel.CRITICAL, ex.ToString());
				return null;
			}
		}	

		/// <summary>
		/// Builds an item from the tbl_tmp_mt row with the given id, taking Title and Type from
		/// orgItem and putting the profileid column into ParentID. The copied type selects the
		/// parser, and the parser then replaces Title with the XML title, or with an empty string
		/// when the XML has none. A null orgItem makes every row fail and be logged, so the result
		/// is null.
		/// </summary>
		public LibraryContainer GetTmpContents(LibraryContainer orgItem, MediaServer.Server server, string id)
		{			
			SetArtUriList();

			FileLogger.Instance.Log(DMCStack.Utils.LogLevel.OFF, "QZT TEST LOG ::: GetTmpContents ::: " + id);
			
			dbConnection = String.Format("Data Source={0}; Version=3;Read Only=True;", DBTmpContentsDir);
			SQLiteConnection m_dbConnection = new SQLiteConnection(dbConnection);
			m_dbConnection.Open();
			
			try
			{
				LibraryContainer result = null;

				SQLiteCommand m_SqlCmd = new SQLiteCommand(m_dbConnection);
				m_SqlCmd.CommandText = "SELECT id, profileid, storagepath, sharedpath, didlxml  FROM tbl_tmp_mt WHERE id == @id";
				m_SqlCmd.Parameters.AddWithValue("@id", id ?? "");

				using (SQLiteDataReader reader = m_SqlCmd.ExecuteReader())
				{
					// 테이블 생성
					DataTable data = new DataTable();

					// Load SQLiteDataReader
					data.Load(reader);
    
					foreach (DataRow item in data.Rows)
					{
						try
						{
							result = new LibraryContainer();
							result.Id = item[0].ToString(); 
							result.ParentID = item[1].ToString(); 
							result.Title = orgItem.Title; 
							result.Type = orgItem.Type;
							result.StoragePath = item[2].ToString(); 
							result.LibraryPath = item[3].ToString(); 
							result.UniqueDeviceName = "uuid:" + DMSUUID; 


							if (server != null)
								result.Server = server;

							string xml = item[4].ToString();
							xml = xml.Replace("dc:", "");
							xml = xml.Replace("upnp:", "");
							xml = xml.Replace("dlna:", "");
							

							if (result.Type == DMCStack.Common.LibraryObjectType.AudioItem)
								SetMusicContentData(xml, ref result);
							else if (result.Type == DMCStack.Common.LibraryObjectType.VideoItem)
								SetVideoContentData(xml, ref result);
							else if (result.Type == DMCStack.Common.LibraryObjectType.ImageItem)
								SetPhotoContentData(xml, ref result);

							// The first row that converts closes the connection and returns, so
							// later rows with the same id are not read.
							m_dbConnection.Close();
        
							return result;
						}
						catch (System.Exception ex) 
						{
							FileLogger.Instance.Log(DMCStack.Utils.LogLevel.CRITICAL, ex.ToString());
						}
					}				
    			}

				m_dbConnection.Close();
				return null;
			} 
			catch (System.Exception ex)
			{
				m_dbConnection.Close();
				FileLogger.Instance.Log(DMCStack.Utils.LogLevel.CRITICAL, ex.ToString());
				return null;
			}
		}	 

		/// <summary>
		/// Converts every Tbl_object row that is not a storage folder into a LibraryContainer,
		/// using the same column positions as GetContents, and appends it to retValue, which is
		/// also returned. Rows that fail are logged and skipped, so the added count can be lower
		/// than the logged row count. A failure before the loop returns null rather than retValue.
		/// </summary>
		public LibraryCollection ProcGetContents(MediaServer.Server server, LibraryCollection retValue)
		{
			SetArtUriList();

			dbConnection = String.Format("Data Source={0}; Version=3;Read Only=True;", DBContentDirectory);
			SQLiteConnection m_dbConnection = new SQLiteConnection(dbConnection);
			m_dbConnection.Open();		
			try
			{
				FileLogger.Instance.Log(DMCStack.Utils.LogLevel.OFF, "QZT TEST LOG ::: ProcGetContents ::: START");

				SQLiteCommand m_SqlCmd = new SQLiteCommand(m_dbConnection);
				m_SqlCmd.CommandText = "SELECT * FROM Tbl_object WHERE GROUPID != \"object.container.storageFolder\"";	
				
				FileLogger.Instance.Log(DMCStack.Utils.LogLevel.CRITICAL, "GetContents CommandText --- " + m_SqlCmd.CommandText);
				
				FileLogger.Instance.Log(DMCStack.Utils.LogLevel.CRITICAL, "GetContents START");

				using (SQLiteDataReader reader = m_SqlCmd.ExecuteReader())
				{
					FileLogger.Instance.Log(DMCStack.Utils.LogLevel.CRITICAL, "sqlcmd.ExecuteReader()");
					DataTable data = new DataTable();

					// Load SQLiteDataReader
					data.Load(reader);
					m_dbConnection.Close();

					FileLogger.Instance.Log(DMCStack.Utils.LogLevel.CRITICAL, "GetContents dt.Rows.Count : " + data.Rows.Count);
    
					foreach (DataRow item in data.Rows)
					{
						try
						{
							LibraryContainer result = new LibraryContainer();
							result.Id = item[0].ToString();
							result.ParentID = item[1].ToString(); 
							result.Title = item[2].ToString(); 
							result.Type = TypeConverter((int)item[4]);
							result.StoragePath = item[8].ToString(); 
							result.LibraryPath = item[9].ToString(); 
							result.UniqueDeviceName = "uuid:" + DMSUUID; 

							if (server != null)
								result.Server = server;

							string xml = item[7].ToString();
							xml = xml.Replace("dc:", "");
							xml = xml.Replace("upnp:", "");
							xml = xml.Replace("dlna:", "");
						

							if (result.Type == DMCStack.Common.LibraryObjectType.AudioItem)
								SetMusicContentData(xml, ref result);
							else if (result.Type == DMCStack.Common.LibraryObjectType.VideoItem)
								SetVideoContentData(xml, ref result);
							else if (result.Type == DMCStack.Common.LibraryObjectType.ImageItem)
								SetPhotoContentData(xml, ref result);
							
							retValue.AddItem(result);
						}
						catch (System.Exception ex) 
						{
							FileLogger.Instance.Log(DMCStack.Utils.LogLevel.CRITICAL, ex.ToString());
						}
					}				
    			}
				FileLogger.Instance.Log(DMCStack.Utils.LogLevel.OFF, "QZT TEST LOG ::: ProcGetContents ::: " + retValue.Items.Count);
				FileLogger.Instance.Log(DMCStack.Utils.LogLevel.OFF, "QZT TEST LOG ::: ProcGetContents ::: END");

				return retValue;
			} 
			catch (System.Exception ex)
			{
				m_dbConnection.Close();
				FileLogger.Instance.Log(DMCStack.Utils.LogLevel.CRITICAL, ex.ToString());
				return null;
			}	
		}
		
		/// <summary>
		/// Fills music fields from the stripped XML, whose root must be an item element. Missing
		/// child elements give empty strings. ArtUri is named by the item id, not by the art lists.
		/// Size and Duration come from the first res element whatever its protocolInfo. Every res
		/// whose protocolInfo lacks JPEG_TN, including one with no protocolInfo, becomes a
		/// Resource. A root that is not item leaves didlRoot null, and Descendants then throws to
		/// the caller.
		/// </summary>
		public void SetMusicContentData(string xml, ref LibraryContainer item)
		{		
			XDocument document = XDocument.Parse(xml);	
			XElement didlRoot = document.Element("item");

			item.Title = GetElementText(didlRoot, "title");
			item.Genre = GetElementText(didlRoot, "genre");
			item.Album = GetElementText(didlRoot, "album");
			item.ArtUri = string.Format("{0}Thumbnail\\{1}.jpg", Utils.UserSettings.Instance.UserApplicationDirectory, item.Id);

            item.Artist = GetElementText(didlRoot, "artist");
            item.Date = GetElementText(didlRoot, "date");

			var resourceItems = didlRoot.Descendants("res");
			int firstIndex = 0;			         

			foreach (var resItem in resourceItems)
			{
				if (firstIndex == 0)
				{
					item.Size = GetAttribute(resItem, "size");
					item.Duration = GetAttribute(resItem, "duration");
					firstIndex++;
				}

				Resource r = new Resource();
				r.ProtocolInfo = GetAttribute(resItem, "protocolInfo");

				if (!r.ProtocolInfo.Contains("JPEG_TN"))
				{
					r.BitRate = GetAttribute(resItem, "bitrate");
					r.Duration = GetAttribute(resItem, "duration");
					// The URL is ServerIpAddress plus the element text after its first seven
					// characters, trimmed; a 30-character text keeps its last 23. Text shorter
					// than seven characters throws ArgumentOutOfRangeException, which ends the
					// whole parse.
					r.Url = ServerIpAddress + resItem.Value.Substring(7, resItem.Value.Length - 7).Trim();

					item.ResourceItems.Add(r);
				}	
			}
		}

		/// <summary>
		/// Fills video fields as the music parser does, adding Resolution from the first res and
		/// checking every res for a subtitle. Subtitle res elements are not added as resources, and
		/// JPEG_TN ones are dropped as well.
		/// </summary>
		public void SetVideoContentData(string xml, ref LibraryContainer item)
		{		
			XDocument document = XDocument.Parse(xml);
			XElement didlRoot = document.Element("item");

			item.Title = GetElementText(didlRoot, "title");
			item.Genre = GetElementText(didlRoot, "genre");
			item.ArtUri = string.Format("{0}Thumbnail\\{1}.jpg", Utils.UserSettings.Instance.UserApplicationDirectory, item.Id);

			// This replaces the id-based path set just above with the one looked up by albumarturi
			// in VideoArtUri, so video thumbnails depend on SetArtUriList having run.
			item.ArtUri = GetArtUriPath(item.Id, DMCStack.Common.LibraryObjectType.VideoItem);
			item.Date = GetElementText(didlRoot, "date");

			var resourceItems = didlRoot.Descendants("res");
			int firstIndex = 0;	          
			bool hasSubTitle = false;

			foreach (var resItem in resourceItems)
			{
				if (firstIndex == 0) 
				{
					item.Size = GetAttribute(resItem, "size");
					item.Duration = GetAttribute(resItem, "duration");
					item.Resolution = GetAttribute(resItem, "resolution");
					firstIndex++;
				}

				// SetSubtitle resets the SubTitle flag on every res that is not a subtitle. So the
				// flag reflects only the res being looked at, while SubTitlePath keeps the last
				// subtitle found; after the loop the flag says whether any res was a subtitle.
				SetSubtitle(resItem, ref item);
				hasSubTitle |= item.SubTitle;

				if (!item.SubTitle)
				{
					Resource r = new Resource();
					r.ProtocolInfo = GetAttribute(resItem, "protocolInfo");

					if (!r.ProtocolInfo.Contains("JPEG_TN"))
					{
						r.BitRate = GetAttribute(resItem, "bitrate");
						r.Duration = GetAttribute(resItem, "duration");
						r.Resolution = GetAttribute(resItem, "resolution");
						r.Url = this.ServerIpAddress + resItem.Value.Substring(7, resItem.Value.Length - 7).Trim();

						item.ResourceItems.Add(r);
					}		
				}
			}
			item.SubTitle = hasSubTitle;
		}

		/// <summary>
		/// Marks a subtitle when the res protocolInfo contains one of seven text entries (smi, srt,
		/// sub, ass, plain, ssa, psb). SubTitlePath is then set to ServerIpAddress plus the element
		/// text after its first seven characters, untrimmed, unlike resource URLs. Any other
		/// protocolInfo, including the empty string from a missing attribute, clears SubTitle but
		/// leaves SubTitlePath unchanged.
		/// </summary>
		public void SetSubtitle(XElement element, ref LibraryContainer item)
		{
			string protocolInfo = GetAttribute(element, "protocolInfo");

			if (protocolInfo == null)
				return ;

			if (protocolInfo.Contains("http-get:*:text/smi"))
			{
				string url = element.Value;
				item.SubTitle = true;
				item.SubTitlePath = this.ServerIpAddress + url.Substring(7, url.Length - 7);
			}
			else if (protocolInfo.Contains("http-get:*:text/srt"))
			{
				string url = element.Value;
				item.SubTitle = true;
				item.SubTitlePath = this.ServerIpAddress + url.Substring(7, url.Length - 7);
			}
			else if (protocolInfo.Contains("http-get:*:text/sub"))
			{
				string url = element.Value;
				item.SubTitle = true;
				item.SubTitlePath = this.ServerIpAddress + url.Substring(7, url.Length - 7);
			}
			else if (protocolInfo.Contains("http-get:*:text/ass"))
			{
				string url = element.Value;
				item.SubTitle = true;
				item.SubTitlePath = this.ServerIpAddress + url.Substring(7, url.Length - 7);
			}
			else if (protocolInfo.Contains("http-get:*:text/plain"))
			{
				string url = element.Value;
				item.SubTitle = true;
				item.SubTitlePath = this.ServerIpAddress + url.Substring(7, url.Length - 7);
			}
			else if (protocolInfo.Contains("http-get:*:text/ssa"))
			{
				string url = element.Value;
				item.SubTitle = true;
				item.SubTitlePath = this.ServerIpAddress + url.Substring(7, url.Length - 7);
			}
			else if (protocolInfo.Contains("http-get:*:text/psb"))
			{
				string url = element.Value;
				item.SubTitle = true;
				item.SubTitlePath = this.ServerIpAddress + url.Substring(7, url.Length - 7);
			}
			else
			{
				item.SubTitle = false;
			}
		}

		/// <summary>
		/// Fills photo fields: title and date from child elements, ArtUri from the item id, and
		/// ColorDepth, Size and Resolution from the first res. Resources are built as in the music
		/// parser, with Resolution in place of Duration.
		/// </summary>
		public void SetPhotoContentData(string xml, ref LibraryContainer item)
		{
			XDocument document = XDocument.Parse(xml);
			XElement didlRoot = document.Element("item");
			item.Title = GetElementText(didlRoot, "title");
			item.ArtUri = string.Format("{0}Thumbnail\\{1}.jpg", Utils.UserSettings.Instance.UserApplicationDirectory, item.Id);

			item.Date = GetElementText(didlRoot, "date");

			var resourceItems = didlRoot.Descendants("res");
			int firstIndex = 0;

			foreach (var resItem in resourceItems)
			{
				if (firstIndex == 0)
				{
					item.ColorDepth = GetAttribute(resItem, "colorDepth");
					item.Size = GetAttribute(resItem, "size");
					item.Resolution = GetAttribute(resItem, "resolution");
					firstIndex++;
				}

				Resource r = new Resource();
				r.ProtocolInfo = GetAttribute(resItem, "protocolInfo");

				if (!r.ProtocolInfo.Contains("JPEG_TN"))
				{
					r.BitRate = GetAttribute(resItem, "bitrate");
					r.Resolution = GetAttribute(resItem, "resolution");
					r.Url = this.ServerIpAddress + resItem.Value.Substring(7, resItem.Value.Length - 7).Trim();

					item.ResourceItems.Add(r);
				}			
			}
		}

		/// <summary>
		/// Returns the named child element's value, or an empty string when item is null or the
		/// element is missing, since either case throws inside the try.
		/// </summary>
		private string GetElementText(XElement item, string attName)
		{
			try 
			{
				return item.Element(attName).Value;
			}
			catch
			{
				return "";
			}	
		}

		/// <summary>
		/// Same pattern for attributes: a missing attribute or a null element gives an empty
		/// string, which callers then test with Contains.
		/// </summary>
		private string GetAttribute(XElement item, string attName)
		{
			try 
			{
				return item.Attribute(attName).Value;
			}
			catch
			{
				return "";
			}	
		}
		/// <summary>
		/// Cached device id; while it is empty, each GetUUID call searches both sources again.
		/// </summary>
		private string DMSUUID = "";

		/// <summary>
		/// Returns the device id from the first row of tbl_app_info and, if that gives nothing,
		/// from root/settingTable/dms_uuid in the user's DMSSettings.xml. Failures in either source
		/// are swallowed, and the result is empty when both fail.
		/// </summary>
		public string GetUUID()
		{
			if (DMSUUID == "")
			{
				dbConnection = String.Format("Data Source={0}", DBContentDirectory);
				SQLiteConnection m_dbConnection = new SQLiteConnection(dbConnection);
				try
				{
					m_dbConnection.Open();		
				
													FileLogger.Instance.Log(DMCStack.Utils.LogLevel.CRITICAL, "GetUUID DBContentDirectory : " + DBContentDirectory);
					SQLiteCommand m_SQLCmd = new SQLiteCommand(m_dbConnection);
					m_SQLCmd.CommandText = "SELECT uuid FROM tbl_app_info";

													FileLogger.Instance.Log(DMCStack.Utils.LogLevel.CRITICAL, "GetUUID CommandText : SELECT uuid FROM tbl_app_info" );
					using (SQLiteDataReader reader = m_SQLCmd.ExecuteReader())
					{
						while (reader.HasRows && reader.Read())
						{
							DMSUUID = reader.GetString(0);								
							break;
						}
						reader.Close();
					}

					m_dbConnection.Close();
				}
				catch
				{
						m_dbConnection.Close();
				}

				if (DMSUUID != "")
					return DMSUUID;

				try 
				{
					XDocument configFile = XDocument.Load(Utils.UserSettings.Instance.UserApplicationDirectory + string.Format("User\\{0}\\DMSSettings.xml", Utils.UserInfo.UserName));
					DMSUUID = configFile.Element("root").Element("settingTable").Element("dms_uuid").Value;
				}
				catch
				{

				}
			}

			return DMSUUID;
		}


		//DBContentDirectory
		private static string dbContentDirectory = "";
		/// <summary>
		/// Path of ContentsDirectory.db, built on first read from the user application directory
		/// and the current user name and then kept for the life of the type, so a later change of
		/// user does not move it. The two database paths below follow the same rule.
		/// </summary>
		public static string DBContentDirectory
		{
			get
			{
				if (dbContentDirectory == "")
				{
					dbContentDirectory = Utils.UserSettings.Instance.UserApplicationDirectory + string.Format("User\\{0}\\DB\\ContentsDirectory.db", Utils.UserInfo.UserName);
				}
				return dbContentDirectory;
			}

		}

		//TmpContentsDir
		private static string dbTmpContentsDir = "";
		public static string DBTmpContentsDir
		{
			get
			{
				if (dbTmpContentsDir == "")
				{
					dbTmpContentsDir = Utils.UserSettings.Instance.UserApplicationDirectory + string.Format("User\\{0}\\DB\\TmpContentsDir.db", Utils.UserInfo.UserName);
				}
				return dbTmpContentsDir;
			}

		}
		
		private static string dbSSContents = "";		
		public static string DBSSContents
		{
			get
			{
				if (dbSSContents == "")
				{
					dbSSContents = Utils.UserSettings.Instance.UserApplicationDirectory + string.Format("User\\{0}\\DB\\SSContents.db", Utils.UserInfo.UserName);
				}
				return dbSSContents;
			}
		}

		private string ipAddress = "";

		private DMSSQLControl()
		{
			dataTable = new DataTable();
		}

		private static DMSSQLControl instance = new DMSSQLControl();

		public static DMSSQLControl Instance
		{
			get
			{
				return instance;
			}
		}

		/// <summary>
		/// Rebuilt by each database method before it opens a connection, so it holds only the
		/// string from the most recent call.
		/// </summary>
		string dbConnection;
		DataTable dataTable;

		/// <summary>
		/// Set once ServerIpAddress accepts a non-empty address whose port part is not "0"; while
		/// it is false, each read of that property queries the database again.
		/// </summary>
		bool loadedMyIpAddress;
	}
}
