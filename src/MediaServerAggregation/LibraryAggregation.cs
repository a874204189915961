/*
 * Collects media library entries from UPnP media servers into one shared LibraryCollection. A
 * server whose UDN contains the local UUID is read from a database on a BackgroundWorker. Any
 * other server is browsed recursively on its own background thread, and in single-thread mode only
 * one such thread runs while the rest wait in threadQueue. When ThreadProc finishes it raises the
 * entry's completion event, and ThreadProc_ThreadCompleted then reports the server and starts the
 * next valid queued entry. ThreadProc first tries a per-server cache file in the user's cache
 * folder and browses the server only when none is found; it then saves a new timestamped file,
 * records the server in CacheList.xml and deletes the older files.
 */
namespace DMCStack.MediaServerAggregation
{
	using DMCStack.MediaServer;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;
	using System.Text;
	using System.Threading;
	using System.Xml;
	using System.Xml.Linq;
	using System.Xml.Serialization;
	using DMCStack.Common;
	using System.Linq;
	using DMCStack.Utils;

	/// <summary>
	/// Receives the server whose aggregation ended; StartAggregation also raises it with a null
	/// server when it is called with null.
	/// </summary>
	public delegate void AggregationCompleted(Server server);

	public class LibraryAggregation
	{
		private ILog logger = FileLogger.Instance;
		private const string browseChildren = "BrowseDirectChildren";

		/// <summary>
		/// Passed as the Browse filter by both recursive browse methods, so each DIDL-Lite page
		/// carries only these comma-separated attributes and elements.
		/// </summary>
		private const string filter = "@id,@ParentID,@refID,dc:title,upnp:album,upnp:artist,upnp:genre,dc:date,upnp:class,res@duration,res@size,upnp:albumArtURI,res@colorDepth,res@bitrate,upnp:author,dc:publisher,dc:description,res@resolution,dc:contributor,upnp:director,upnp:producer,upnp:region,upnp:rating,upnp:originalTrackNumber, upnp:sharepath, upnp:folderpath";

		/// <summary>
		/// Receives every server's items; per-server collections get it as their Parent, and the
		/// item and clear events of this class are forwarded to it.
		/// </summary>
		private LibraryCollection totalCollection;
		private bool singleThreadMode;
		/// <summary>
		/// Entries whose browse thread has been started; while singleThreadMode is true it holds at
		/// most one entry.
		/// </summary>
		private List<ThreadInfo> threadList;
		/// <summary>
		/// Only created when singleThreadMode is true; holds ThreadInfo entries whose threads are
		/// not started yet, in arrival order.
		/// </summary>
		private Queue<ThreadInfo> threadQueue;
		/// <summary>
		/// Used by ThreadProc and ThreadProc2 to look a server up again by its UDN before browsing.
		/// </summary>
		private IServerManager tempManager = new ServerManager();

		private string excludingClassString;

		/// <summary>
		/// Starts empty, so no container is skipped until ExcludeClassString is assigned.
		/// </summary>
		private string[] excludingClasses = new string[0];

		/// <summary>
		/// Set to false in the constructor; it picks the "dat" or "xml" extension and the
		/// serialized root type, and both formats are written with XmlSerializer.
		/// </summary>
		private bool binaryCacheFormat;

		public static string CacheFolder
		{
			get
			{
				// Combines the user application directory with "User\<user name>\Cache\", so each
				// user gets a separate set of cache files and a separate CacheList.xml.
				return Path.Combine(UserSettings.Instance.UserApplicationDirectory, string.Format("User\\{0}\\Cache\\", UserInfo.UserName));
			}
		}

		public string ExcludeClassString
		{
			set
			{
				this.excludingClassString = value;
				// Each class string is matched by substring against the UPnP class, so
				// "object.container" would match every container. Empty segments, for example
				// from a trailing ';', are dropped.
				this.excludingClasses = this.excludingClassString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			}
		}

		/// <summary>
		/// Age limit in days for cache files, used by DeleteExpiredCache; a value of zero or less
		/// turns expiry off.
		/// </summary>
		public int ExpirationDays 
        { 
            get; 
            set; 
        }

		/// <summary>
		/// Reads the expiry and exclusion settings, fixes single-thread mode and the XML cache
		/// format, and creates the cache folder if it is missing, so later GetFiles calls on it do
		/// not fail for a missing folder.
		/// </summary>
		public LibraryAggregation()
		{
			this.totalCollection = new LibraryCollection();

			this.ExpirationDays = UserSettings.Instance.ExpirationDaysOfCache;
            this.ExcludeClassString = UserSettings.Instance.ExcludingClassesFromAggregation;

			this.singleThreadMode = true;
			this.threadList = new List<ThreadInfo>();
			if (this.singleThreadMode)
			{
				this.threadQueue = new Queue<ThreadInfo>();
			}

			this.binaryCacheFormat = false;

			if (!Directory.Exists(CacheFolder))
			{
				Directory.CreateDirectory(CacheFolder);
			}
		}

        /// <summary>
        /// Returns true only for an entry in threadList, matched with Equals, whose thread is
        /// running; a server that is only queued gives false.
        /// </summary>
        public bool IsThreadAlive(Server server)
        {
            bool isThreadAlive = false;

            lock (this.threadList)
            {
                ThreadInfo threadInfo = this.threadList.FirstOrDefault(ts => ts.MyServer.Equals(server));
                if (threadInfo != null && threadInfo.MyThread.IsAlive)
                {
                    isThreadAlive = true;
                }
                else
                    isThreadAlive = false;
            }

            return isThreadAlive;
        }

        /// <summary>
        /// Looks only in threadQueue and compares servers with ==, while IsThreadAlive uses Equals.
        /// </summary>
        public bool IsWaitingUpdate(Server server)
        {
            lock (threadQueue)
            {
                if (threadQueue.FirstOrDefault(q => q.MyServer == server) != null)
                {
                    return true;
                }
            }


            return false;
        }

        /// <summary>
        /// Gives the same answer as IsThreadAlive, so a queued server does not count as processing.
        /// </summary>
        public bool IsProcessing(Server server)
        {
            if (IsThreadAlive(server))
            {
                return true;
            }

            return false;
        }

		/// <summary>
		/// Looks only at the first threadList entry, which in single-thread mode is the only one,
		/// and otherwise reports true while any entry is still queued.
		/// </summary>
		public bool IsProcessing()
		{
			bool isProcessing = false;

			lock (this.threadList)
			{
				ThreadInfo threadInfo = this.threadList.FirstOrDefault();
				if (threadInfo != null && threadInfo.MyThread.IsAlive)
				{
					isProcessing = true;
				}
			}
			if (isProcessing)
			{
				return isProcessing;
			}

			lock (this.threadQueue)
			{
				if (this.threadQueue.Count > 0)
				{
					isProcessing = true;
				}
			}
			return isProcessing;
		}

		/// <summary>
		/// Subscribers attach to totalCollection directly, so they see additions from every server
		/// and from both the database and the browse paths.
		/// </summary>
		public event EventHandler<LibraryAggregationEventArgs> ItemAdded
		{
			add
			{
				this.totalCollection.ItemAdded += value;
			}
			remove
			{
				this.totalCollection.ItemAdded -= value;
			}
		}

		public event EventHandler<LibraryAggregationEventArgs> ItemRemoved
		{
			add
			{
				this.totalCollection.ItemRemoved += value;
			}
			remove
			{
				this.totalCollection.ItemRemoved -= value;
			}
		}

        /// <summary>
        /// Raised by ThreadProc_ThreadCompleted after each finished browse thread, even when its
        /// entry had already been removed from threadList.
        /// </summary>
        public event EventHandler OneAggregationUpdated;

		public event EventHandler ServerItemCleared
		{
			add
			{
				this.totalCollection.ServerItemCleared += value;
			}
			remove
			{
				this.totalCollection.ServerItemCleared -= value;
			}
		}

		public event EventHandler AllItemCleared
		{
			add
			{
				this.totalCollection.AllItemCleared += value;
			}
			remove
			{
				this.totalCollection.AllItemCleared -= value;
			}
		}

        public event AggregationCompleted AggregationCompleted;

        /// <summary>
        /// Runs on the caller's thread: fills a new collection parented to totalCollection from the
        /// database, raises AggregationCompleted and returns the count as updated by
        /// ProcGetContentList through ref.
        /// </summary>
        public int SubAggregation(int myServerAggregationCount, Server myServer)
        {
            LibraryCollection collection = new LibraryCollection();
			collection.Parent = this.totalCollection;

            DMSSQLControl.Instance.ProcGetContentList(collection, ref myServerAggregationCount, myServer);

            this.AggregationCompleted(myServer);
            return myServerAggregationCount;
        }

		/// <summary>
		/// Takes one of three routes: a null server is reported as completed at once, the local
		/// database server is loaded on a BackgroundWorker, and any other server gets a ThreadInfo
		/// that is either started or queued.
		/// </summary>
		public void StartAggregation(Server server)
		{
			try
			{
				if (server == null)
                {
                    DMCStack.Utils.FileLogger.Instance.Log(LogLevel.OFF, "DMC STACK StartAggregation : Server == NULL");
					this.AggregationCompleted(server);
					return;
				}

                DMCStack.Utils.FileLogger.Instance.Log(LogLevel.OFF, "DMC STACK StartAggregation : Server == " + server.UniqueDeviceName);

				if (this.singleThreadMode)
				{
					// A server already waiting in the queue has its thread aborted, completion is
					// reported for it and its entry leaves the queue.
					lock (this.threadQueue)
					{
                        // Queued entries are matched by UDN string rather than by Server equality,
                        // so a different Server object for the same device still matches.
                        ThreadInfo queued = this.threadQueue.FirstOrDefault(ts => ts.MyServer.UniqueDeviceName.Equals(server.UniqueDeviceName));
                        if (queued != null)
                        {
                            DMCStack.Utils.FileLogger.Instance.Log(LogLevel.OFF, "if (this.threadQueue.FirstOrDefault(ts => ts.MyServer.UniqueDeviceName.Equals(server.UniqueDeviceName)) != null)");
                            queued.MyThread.Abort();
                            // Rotates the queue once: each entry is dequeued and enqueued again
                            // unless it is the matched one, so the others keep their order; for a
                            // queue A, B, C with B matched, it ends as A, C.
                            for (int n = this.threadQueue.Count; n > 0; n--)
                            {
                                ThreadInfo next = this.threadQueue.Dequeue();
                                if (next != queued)
                                    this.threadQueue.Enqueue(next);
                            }
                            // Execution then carries on below, so the same server is started again
                            // or queued again as a fresh entry.
                            this.AggregationCompleted(server);
                        }
					}
				}
                // The local server is recognised by its UDN containing the local UUID, when one is
                // known. Its content comes from the database on a BackgroundWorker, not from a
                // browse thread, so it never enters threadList or threadQueue.
                if (DMSSQLControl.Instance.GetUUID() != "" && server.UniqueDeviceName.Contains(DMSSQLControl.Instance.GetUUID()))
				{
					DMCStack.Utils.FileLogger.Instance.Log(LogLevel.OFF, "StartAggregation MyServerCheck ::: server.UniqueDeviceName :: " + server.UniqueDeviceName);
					DMCStack.Utils.FileLogger.Instance.Log(LogLevel.OFF, "StartAggregation MyServerCheck ::: DMSSQLControl.Instance.GetUUID :: " + DMSSQLControl.Instance.GetUUID());
                  
                    // Local Server
                    if (this.threadQueue.FirstOrDefault(ts => ts.MyServer.UniqueDeviceName.Equals(server.UniqueDeviceName)) != null)
                    {
                        DMCStack.Utils.FileLogger.Instance.Log(LogLevel.OFF, "if (this.threadQueue.FirstOrDefault(ts => ts.MyServer.UniqueDeviceName.Equals(server.UniqueDeviceName)) != null)");
                        // Returns without starting a worker and without raising
                        // AggregationCompleted.
                        return;
                    }

                    // The database fetch runs off the caller's thread. IsAggregationCompleted is
                    // set before the event is raised, so handlers already see the flag as true.
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += delegate(object s, DoWorkEventArgs e)
                    {
                        LibraryCollection myCollection = new LibraryCollection();
                        myCollection.Parent = this.totalCollection;

                        DMCStack.Utils.FileLogger.Instance.Log(LogLevel.OFF, DMSSQLControl.Instance.GetUUID() + "  MySql Device GetContent Start");
                        DMSSQLControl.Instance.ProcGetContents(server, myCollection);
                        server.IsAggregationCompleted = true;
                        DMCStack.Utils.FileLogger.Instance.Log(LogLevel.OFF, DMSSQLControl.Instance.GetUUID() + "  MySql Device GetContent End");

                        this.AggregationCompleted(server);
                    };
                    worker.RunWorkerAsync();
				} 
                else // 다른 서버
                {
					// Each request gets its own thread and its own cancel and exit events.
					ThreadInfo threadInfo = this.CreateThreadInfo(server);

					if (threadInfo == null)
					{
					    DMCStack.Utils.FileLogger.Instance.Log(LogLevel.OFF, "DMC STACK StartAggregation : ThreadInfo == NULL");
						this.AggregationCompleted(server);
						return;
					}
					// In single-thread mode, at most one remote server is browsed at a time.
					// Further requests wait in threadQueue until ThreadProc_ThreadCompleted starts
					// them. threadList stays locked from the check to the enqueue, as in
					// ThreadProc_ThreadCompleted, so a finishing thread cannot miss the new entry.
					lock (this.threadList)
					{
						// In single-thread mode a running entry means this one must wait; the
						// queue lock is taken inside the threadList lock, the same order
						// ThreadProc_ThreadCompleted uses.
						if (this.singleThreadMode && this.threadList.Count > 0)
						{
							lock (this.threadQueue)
							{
								this.threadQueue.Enqueue(threadInfo);
							}
						}
						else
						{
							this.threadList.Add(threadInfo);
							this.StartThread(threadInfo);
						}
					}
				}
			}
			catch (Exception ex)
			{
			    // Any exception is logged and swallowed, and AggregationCompleted is not raised on
			    // this path.
			    DMCStack.Utils.FileLogger.Instance.Log(LogLevel.OFF, "DMCSTACK CreateLibraryXML : ", ex);
			}
		}

		/// <summary>
		/// Only an entry in threadList is stopped; a queued entry for the server stays queued. The
		/// entry is removed before StopThread runs, so a completion raised afterwards finds no
		/// entry and does not raise AggregationCompleted, although the next queued server is still
		/// started. StopThread can block for about five seconds while threadList is locked.
		/// </summary>
		public void StopAggregation(Server server, bool bDeleteCache)
		{
			lock (this.threadList)
			{
				ThreadInfo threadInfo = this.threadList.FirstOrDefault(t => t.MyServer.Equals(server));
				if (threadInfo != null)
				{
					this.threadList.Remove(threadInfo);
					this.StopThread(threadInfo);
					threadInfo.MyThread = null;
					threadInfo = null;
				}
			}
		}

		/// <summary>
		/// Removes the server's items by UDN but leaves any running or queued thread for it alone;
		/// with bDeleteCache the CacheList.xml entry and every cache file for that server are also
		/// deleted.
		/// </summary>
		public void ClearServer(Server server, bool bDeleteCache)
		{
			lock (this.totalCollection)
			{
				this.totalCollection.ClearServerItems(server.UniqueDeviceName);
			}
			if (bDeleteCache)
			{
				this.RemoveCacheList(server.UniqueDeviceName);
				this.DeleteCacheFiles(GenerateCacheFileNameForSearch(server), string.Empty);
			}
		}

		/// <summary>
		/// The queue is emptied first, so a thread that finishes while being stopped finds nothing
		/// to start next. With bFileDelete the "*" pattern matches every top-level file in the
		/// cache folder, CacheList.xml included.
		/// </summary>
		public void ClearAll(bool bFileDelete)
		{
			lock (this.threadQueue)
			{
				this.threadQueue.Clear();
			}
			lock (this.threadList)
			{
				foreach (var threadInfo in this.threadList)
				{
					this.StopThread(threadInfo);
				}
				this.threadList.Clear();
			}
			lock (this.totalCollection)
			{
				this.totalCollection.ClearAllItems();
			}

			if (bFileDelete)
			{
				this.RemoveCacheList("*");
				this.DeleteCacheFiles("*", string.Empty);
			}
		}

		/// <summary>
		/// Pages through the children of targetID and recurses into containers, adding items to
		/// collection. It returns the value left by the last container child handled: the recursive
		/// result, or true when that child was excluded. It returns false when no container child
		/// was met, when the content directory cannot be obtained or on an unexpected exception.
		/// </summary>
		private bool UpdateCollectionItems(LibraryCollection collection,
		  Server server,
		  Server serverForBrowse,
		  string targetID,
		  string path,
		  bool inStorageFolder,
		  bool isCacheExists,
		  ManualResetEvent cancelEvent)
		{
			try
			{
				UPNPAVTOOLKITlib.UPnPObjectCollection upnpCollection = new UPNPAVTOOLKITlib.UPnPObjectCollectionClass();
				bool isInFolder = false;
				string result = string.Empty;
				uint startIdx = 0;
				// Page size for each Browse; it drops to 20 when the OS version string contains
				// "XP" or "VS".
				uint requestCount = 200;
				uint returned = 0;
				uint total = 0;
				uint updateID = 0;
				UPNPAVTOOLKITlib.ContentDirectory contentDirectory = null;

                bool isXP = UserInfo.OSVersion.Contains("XP") || UserInfo.OSVersion.Contains("VS");

				if (isXP)
				{
					requestCount = 20;
				}

				try
				{
					contentDirectory = serverForBrowse.GetContentDirectory();
				}
				catch (System.Runtime.InteropServices.COMException exception)
				{
					this.logger.Log(LogLevel.CRITICAL, exception);
					return false;
				}

				// Paging: startIdx advances by the count returned. For 450 children and pages of
				// 200, Browse is called at 0, 200 and 400, after which 450 is no longer below
				// total and the loop ends. A page with nothing returned also ends it.
				do
				{
					// WaitOne(0) polls without blocking. The same event is passed down the
					// recursion, so every level stops at its next page once cancellation is set.
					if (cancelEvent.WaitOne(0))
					{
						break;
					}
					try
					{
						contentDirectory.Browse(targetID, browseChildren, filter,
										startIdx, requestCount, "", ref result,
										ref returned, ref total, ref updateID);
					}
					catch (System.Runtime.InteropServices.COMException exception)
					{
						// Clearing total, together with break, ends this level's paging; results
						// already added stay in collection.
						total = 0;
						this.logger.Log(LogLevel.CRITICAL, string.Format("Browse failed: targetID = {0}, Flag = {1}, filter = {2}, Start Index = {3}, RequestCount = {4}", targetID, browseChildren, filter, startIdx, requestCount));
						this.logger.Log(LogLevel.CRITICAL, "Browse failed: " + exception);
						break; // Error
					}
					upnpCollection = null;
					try
					{
						upnpCollection = new UPNPAVTOOLKITlib.UPnPObjectCollectionClass();
						string didl = Helper.SanitizeDIDLLiteString(result);
						upnpCollection.Init(didl);
						result = null;
						didl = null;
					}
					catch (System.Runtime.InteropServices.COMException exception)
					{
						this.logger.Log(LogLevel.CRITICAL, exception);
						break; // Error
					}

					// If the page lists the browsed container itself, the whole page is skipped,
					// since handling it as a child would send the recursion back into the same
					// container.
					bool itemFlag = false;
					foreach (UPNPAVTOOLKITlib.IUPnPObject upnpObj in upnpCollection)
					{
						if (upnpObj.Id == targetID)
						{
							itemFlag = true;
						}
					}

					if (!itemFlag)
					{
						foreach (UPNPAVTOOLKITlib.IUPnPObject upnpObj in upnpCollection)
						{
							try
							{
								// The class string decides between item and container, by
								// substring match on "object.item".
								if (upnpObj.Class.Contains("object.item"))
								{
									// An item with a refID is a reference to another object.
									// Outside a storage folder it is not added; inside one it is
									// stored under the referenced id, with rating "0".
									string refID = upnpObj.GetPropertyString("@refID", 0);

									if (string.IsNullOrEmpty(refID))
									{
										// With a cache present, UpdateItem may update an entry
										// already in the collection; when it returns true no new
										// container is added.
										if (isCacheExists && collection.UpdateItem(upnpObj, path, inStorageFolder))
										{
											continue;
										}
										LibraryContainer lc = new LibraryContainer(server, upnpObj);
										// Items found under a storage folder keep their folder
										// path as StoragePath, and all others keep it as
										// LibraryPath.
										if (inStorageFolder)
										{
											lc.StoragePath = path;
										}
										else
										{
											lc.LibraryPath = path;
										}
                                        
                                        collection.AddItem(lc);
									}
									else if (inStorageFolder)
									{
										if (isCacheExists && collection.UpdateItem(refID, path, inStorageFolder))
										{
											continue;
										}

										LibraryContainer lc = new LibraryContainer(server, upnpObj);
										lc.Id = refID;
										lc.StoragePath = path;
										lc.Rating = "0";
										
										collection.AddItem(lc);
									}
								}
								else
								{
									bool isExcluded = false;	// 폴더나열을 막기 위한 조건문
									foreach(var excludedClass in excludingClasses)
									{
										if(upnpObj.Class.Contains(excludedClass))
										{
											isExcluded = true;
										}
									}
									if(!isExcluded)
									{
										// The path grows by one "\"-separated title per level, so
										// "" becomes "\Music" and then "\Music\Albums".
										// inStorageFolder comes from each child's own class and is
										// not inherited from its parent.
										isInFolder = this.UpdateCollectionItems(collection,
																  server,
																  serverForBrowse,
																  upnpObj.Id,
																  path + @"\" + upnpObj.Title,
                                                                  upnpObj.Class.Contains("container.storageFolder"),
																  isCacheExists,
																  cancelEvent);
									}
									else
									{
										isInFolder = true;
									}
								}
							}
							catch(OutOfMemoryException objOutOfMemoryException)
							{
                                DMCStack.Utils.FileLogger.Instance.Log(LogLevel.CRITICAL, "UpdateCollectionItems ::: OutOfMemoryException = " + objOutOfMemoryException.ToString());
							}
							catch(Exception objException)
							{
                                DMCStack.Utils.FileLogger.Instance.Log(LogLevel.CRITICAL, "UpdateCollectionItems ::: Exception = " + objException.ToString());
							}
						}
					}

					if (upnpCollection != null)
					{
						// Releases the page's COM collection at once instead of leaving it to the
						// garbage collector, since a large library can produce many pages.
						System.Runtime.InteropServices.Marshal.FinalReleaseComObject(upnpCollection);
						upnpCollection = null;
					}
					startIdx += returned;
				} while (returned > 0 && startIdx < total); // Check for insure
				return isInFolder;
			}
			catch(Exception exception)
			{
				FileLogger.Instance.Log(LogLevel.CRITICAL, exception);
				return false;
			}
		}

		/// <summary>
		/// Fetches the metadata of a playlist item's object with BrowseMetadata and stores the DIDL
		/// result in Metadata. It returns true only when the server returns exactly one object.
		/// </summary>
		public bool ThreadProc2(PlayListItem item)
		{
			try
			{
                Server server = this.tempManager.FindByUDN(item.LibraryContainer.Server.UniqueDeviceName);
				bool isFound = false;
				bool hasMetadata = false;

				//Check device isn't available
				if (!isFound)
				{
					item.LibraryContainer.Server.InternalDevice.ModelName.ToLower();
					UPNPAVTOOLKITlib.ContentDirectory contentDirectory =  item.LibraryContainer.Server.GetContentDirectory();
					string result = "";
					uint numReturned = 0;
					uint totalMatches = 0;
					uint updateID = 0;
					try
					{
                        FileLogger.Instance.Log(LogLevel.OFF, "DEV (TEST LOG) ===== LibraryAggregation Server File Checked START" );

						// Start index 0 and count 1 ask for the single object; if Browse throws,
						// numReturned stays 0 and the method returns false.
						contentDirectory.Browse(item.LibraryContainer.Id, "BrowseMetadata", "*", 0, 1, string.Empty, ref result, ref numReturned, ref totalMatches, ref updateID);

                        FileLogger.Instance.Log(LogLevel.OFF, "DEV (TEST LOG) ===== LibraryAggregation Server File Checked END");

					}
					catch
					{

					}

					if (numReturned != 1)
					{
						hasMetadata = false;
					}
					else
					{
						item.LibraryContainer.Metadata = result;
						hasMetadata = true;
					}
				}
				return hasMetadata;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Same walk as UpdateCollectionItems, but it stops as soon as it adds an item whose id
		/// equals the playlist item's id and returns true. It has no cancel event and calls
		/// Application.DoEvents for each object and each page, so the calling thread's message loop
		/// keeps running during the walk.
		/// </summary>
		private bool UpdateCollectionItemsUntilFound(LibraryCollection collection,
		  Server server,
		  Server serverForBrowse,
		  string targetID,
		  string path,
		  bool inStorageFolder,
		  bool isCacheExists,
		  PlayListItem pItem)
		{
            UPNPAVTOOLKITlib.UPnPObjectCollectionClass upnpCollection = null;
			bool isInFolder = false;
			string result = string.Empty;
			uint startIdx = 0;
			uint requestCount = 200;
			uint returned = 0;
			uint total = 0;
			uint updateID = 0;
			try
			{
				UPNPAVTOOLKITlib.ContentDirectoryClass contentDirectory = null;

				try
				{
					contentDirectory = serverForBrowse.GetContentDirectory();
				}
				catch (System.Runtime.InteropServices.COMException exception)
				{
					this.logger.Log(LogLevel.CRITICAL, exception);
					return false;
				}

				if (contentDirectory == null)
				{
					return false;
				}

				do
				{

					try
					{
						contentDirectory.Browse2(targetID, browseChildren, filter,
										startIdx, requestCount, string.Empty, ref result,
										ref returned, ref total, ref updateID);
					}
					catch (System.Runtime.InteropServices.COMException exception)
					{
						this.logger.Log(LogLevel.CRITICAL, "Browse failed: " + exception);
					}

					upnpCollection = null;
					try
					{
						upnpCollection = new UPNPAVTOOLKITlib.UPnPObjectCollectionClass();
						string didl = Helper.SanitizeDIDLLiteString(result);
						upnpCollection.Init(didl);
						result = null;
						didl = null;
					}
					catch (System.Runtime.InteropServices.COMException exception)
					{
						this.logger.Log(LogLevel.CRITICAL, exception);
					}



					foreach (UPNPAVTOOLKITlib.IUPnPObject upnpObj in upnpCollection)
					{
						System.Windows.Forms.Application.DoEvents();
						if (upnpObj.Class.Contains("object.item"))
						{
							string refID = upnpObj.GetPropertyString("@refID", 0);

							if (string.IsNullOrEmpty(refID))
							{
								// An item updated in place through UpdateItem goes straight to the
								// next object and is not compared with the target id.
								if (isCacheExists && collection.UpdateItem(upnpObj, path, inStorageFolder))
								{
									continue;
								}
								LibraryContainer lc = new LibraryContainer(server, upnpObj);
								if (inStorageFolder)
								{
									lc.StoragePath = path;
								}
								else
								{
									lc.LibraryPath = path;
								}

								collection.AddItem(lc);

								if (lc.Id == pItem.LibraryContainer.Id)
								{
									isInFolder = true;
									break;
								}
							}
							else if (inStorageFolder)
							{
								if (isCacheExists && collection.UpdateItem(refID, path, inStorageFolder))
								{
									continue;
								}

								LibraryContainer lc = new LibraryContainer(server, upnpObj);
								lc.Id = refID;
								lc.StoragePath = path;
								collection.AddItem(lc);

								if (lc.Id == pItem.LibraryContainer.Id)
								{
									isInFolder = true;
									break;
								}
							}
						}
						else
						{
							bool isExcluded = false;	// 폴더나열을 막기 위한 조건문
							foreach(var excludedClass in excludingClasses)
							{
								if(upnpObj.Class.Contains(excludedClass))
								{
									isExcluded = true;
								}
							}
							if(!isExcluded)
							{
								isInFolder = this.UpdateCollectionItemsUntilFound(collection,
														  server,
														  serverForBrowse,
														  upnpObj.Id,
														  path + @"\" + upnpObj.Title,
														  upnpObj.Class.Contains("container.storageFolder"),
														  isCacheExists,
														  pItem);

								// A true result from a child ends this foreach, and the check
								// after the page ends the paging loop, so every recursion level
								// unwinds at once.
								if (isInFolder)
								{
									isInFolder = true;
									break;
								}
							}
							else
							{
								// An excluded container sets the result back to false.
								isInFolder = false;
							}
						}
					}
					if (upnpCollection != null)
					{
						System.Runtime.InteropServices.Marshal.FinalReleaseComObject(upnpCollection);
						upnpCollection = null;
					}
					startIdx += returned;

					if (isInFolder)
					{
						break;
					}

					System.Windows.Forms.Application.DoEvents();
				} while (returned > 0 && startIdx < total); // Check for insure
				return isInFolder;
			}
			catch
			{
				return isInFolder;
			}
		}

		/// <summary>
		/// Builds a "/"-separated path of titles by fetching each object's metadata and recursing
		/// on its ParentID until it reaches the object whose ParentID is "-1". That root object
		/// contributes the server name instead of its own title, so an object "Jazz" under "Music"
		/// under the root yields "&lt;server name&gt;/Music/Jazz", with one Browse call per level.
		/// </summary>
		private string GenerateFolderTreeName(Server server, string targetID)
		{
			string result = string.Empty;
			string parent = string.Empty;
			string metadata = string.Empty;
			uint startIdx = 0;
			uint requestCount = 1;
			uint returned = 0;
			uint total = 0;
			uint updateID = 0;

			UPNPAVTOOLKITlib.ContentDirectoryClass contentDirectory = server.GetContentDirectory();
			try
			{
				contentDirectory.Browse(targetID, "BrowseMetadata", "*",
								startIdx, requestCount, string.Empty, ref metadata,
								ref returned, ref total, ref updateID);
			}
			catch (System.Runtime.InteropServices.COMException exception)
			{
				this.logger.Log(LogLevel.CRITICAL, "Browse failed: " + exception);
				return string.Empty;
			}

			UPNPAVTOOLKITlib.UPnPObjectCollectionClass upnpCollection = new UPNPAVTOOLKITlib.UPnPObjectCollectionClass();
			upnpCollection.Init(Helper.SanitizeDIDLLiteString(metadata));

			foreach (UPNPAVTOOLKITlib.IUPnPObject upnpObj in upnpCollection)
			{
				if (upnpObj.ParentID != "-1")
				{
					parent = this.GenerateFolderTreeName(server, upnpObj.ParentID);
					if (parent.Length > 0)
					{
						result = parent + "/" + upnpObj.Title;
					}
					else
					{
						result = upnpObj.Title;
					}
				}
				else
				{
					result = server.Name + result;
				}
				// Only the first returned object is used, since BrowseMetadata with a count of 1
				// describes just the requested object.
				break; // Needn't next item
			}
			return result;
		}

		public string GenerateCacheFileName(Server server)
		{
            // Produces "<UDN with invalid file name characters replaced by ->_<local time as 14
            // digits>.xml", so each save creates a new name that still matches
            // GenerateCacheFileNameForSearch.
            return string.Format("{0}_{1:yyyyMMddHHmmss}.{2}", Helper.ReplaceInvalidFileNameChars(server.UniqueDeviceName, "-"), DateTime.Now, this.binaryCacheFormat ? "dat" : "xml");
		}

		private string GenerateCacheFileNameForSearch(Server server)
		{
            // The "*" stands for any timestamp, so this pattern finds every cache file of one
            // server for loading, expiry and deletion.
            return string.Format("{0}_*.{1}", Helper.ReplaceInvalidFileNameChars(server.UniqueDeviceName, "-"), this.binaryCacheFormat ? "dat" : "xml");
		}

		/// <summary>
		/// Returns only a file name, relative to CacheFolder, or string.Empty when nothing matches.
		/// GetFiles does not guarantee an order, but ThreadProc deletes the other files after each
		/// save, so normally only one file matches.
		/// </summary>
		private string FindFirstCacheFile(Server server)
		{
            DirectoryInfo objDirectoryInfo = new DirectoryInfo(CacheFolder);
			FileInfo[] objFileInfos = objDirectoryInfo.GetFiles(this.GenerateCacheFileNameForSearch(server), SearchOption.TopDirectoryOnly);
			if (objFileInfos.Length > 0)
			{
                return objFileInfos[0].Name;
			}
			return string.Empty;
		}

        public void LoadChangedXmlFromFile(Server server)
        {
            // Items from ChangedXml go straight into totalCollection, with no lock and no
            // per-server collection in between.
            List<LibraryContainer> resultContainerList = DMCStack.Utils.ChangedXml.GetAddItems(server);

            foreach (LibraryContainer addContainer in resultContainerList)
            {
                DMCStack.Utils.FileLogger.Instance.Log(LogLevel.OFF, "LoadChangedXmlFile Add Content : " + addContainer.Title);
                totalCollection.AddItem(addContainer);
            }
        }

		/// <summary>
		/// Returns null when no cache file exists or deserialization fails, which ThreadProc treats
		/// as no cache and answers with a full browse. Every loaded item is pointed at the given
		/// Server object.
		/// </summary>
		private LibraryCollection LoadCacheFromFile(Server server)
		{
			LibraryCollection result = null;
			string file = this.FindFirstCacheFile(server);
			if (file != string.Empty)
			{
				// The "binary" branch also uses XmlSerializer, with List<LibraryContainer> as the
				// root instead of LibraryCollection.
				if (this.binaryCacheFormat)
				{
					this.logger.Log(LogLevel.DEBUG, "{0}:LoadCache:Binary:{1} ... started", Environment.TickCount, server.Name);
					FileStream fileStream = new FileStream(Path.Combine(CacheFolder, file), FileMode.Open);
					XmlSerializer itemSerializer = new XmlSerializer(typeof(List<LibraryContainer>));
					try
					{
						result = new LibraryCollection();
						result.Items = (List<LibraryContainer>)itemSerializer.Deserialize(fileStream);
					}
					catch (Exception exception)
					{
						result = null;
						this.logger.Log(LogLevel.CRITICAL, exception);
					}
					fileStream.Close();
				}
				else
				{
					this.logger.Log(LogLevel.DEBUG, "{0}:LoadCache:Xml:{1} ... started", Environment.TickCount, server.Name);
					try
					{
						XmlSerializer xmlSerializer = new XmlSerializer(typeof(LibraryCollection));
						Stream fileStream = new FileStream(Path.Combine(CacheFolder, file), FileMode.Open, FileAccess.Read);
						try
						{
							result = (LibraryCollection)xmlSerializer.Deserialize(fileStream);
						}
						catch (Exception exception)
						{
							result = null;
							this.logger.Log(LogLevel.CRITICAL, exception);
						}
						fileStream.Close();
					}
					catch
					{

					}
				}
			}
			if (result != null && result.Items != null)
			{
				result.Items.ForEach(lc => lc.Server = server);
			}

			this.logger.Log(LogLevel.DEBUG, "{0}:LoadCache ... completed", Environment.TickCount);
			return result;
		}

		/// <summary>
		/// Writes the collection to CacheFolder\fileName. Failures are logged and not thrown, so a
		/// caller cannot tell whether the file was written.
		/// </summary>
		public void SaveToCacheFile(string fileName, LibraryCollection lc)
		{
			if (this.binaryCacheFormat)
			{
				try
				{
					this.logger.Log(DMCStack.Utils.LogLevel.DEBUG, "{0}:SaveToCacheFile:Binary:{1} ... started", Environment.TickCount, fileName);
					XmlSerializer bf = new XmlSerializer(typeof(List<LibraryContainer>));
					// FileMode.Create replaces an existing file with the same name.
					using (FileStream fs = new FileStream(Path.Combine(CacheFolder, fileName), FileMode.Create))
					lock (bf)
					{
						bf.Serialize(fs, lc.Items);
					}
				}
				catch (Exception exception)
				{
					this.logger.Log(LogLevel.CRITICAL, exception);
				}
			}
			else
			{
				try
				{
					this.logger.Log(DMCStack.Utils.LogLevel.DEBUG, "{0}:SaveToCacheFile:Xml:{1} ... started", Environment.TickCount, fileName);
					XmlSerializer xs = new XmlSerializer(typeof(LibraryCollection));
					XmlWriterSettings settings = new XmlWriterSettings();
					settings.Indent = true;
					settings.ConformanceLevel = ConformanceLevel.Auto;
					// The parameterless UTF8Encoding writes no byte order mark.
					settings.Encoding = new UTF8Encoding();
					using (XmlWriter writer = XmlWriter.Create(Path.Combine(CacheFolder, fileName), settings))
					lock (writer)
					{
						xs.Serialize(writer, lc);
					}
				}
				catch (Exception exception)
				{
					this.logger.Log(LogLevel.CRITICAL, exception);
				}
			}
            this.logger.Log(DMCStack.Utils.LogLevel.DEBUG, "{0}:SaveToCacheFile ... completed", Environment.TickCount);
		}

		/// <summary>
		/// Deletes top-level files in CacheFolder that match targetFiles, skipping the one named
		/// exceptionfile; callers pass string.Empty when no file is to be kept. A file that fails
		/// to delete is logged and skipped.
		/// </summary>
		private void DeleteCacheFiles(string targetFiles, string exceptionfile)
		{
            DirectoryInfo objDirectoryInfo = new DirectoryInfo(CacheFolder);
            FileInfo[] objFileInfos = objDirectoryInfo.GetFiles(targetFiles, SearchOption.TopDirectoryOnly);
			foreach (FileInfo objFileInfo in objFileInfos)
			{
				if (objFileInfo.Name != exceptionfile)
				{
					try
					{
						this.logger.Log(LogLevel.OFF, "DEV- [Delete Cache Files]->" + objFileInfo.Name);
                        File.Delete(Path.Combine(CacheFolder, objFileInfo.Name));
					}
                    catch (Exception ex)
                    {
                        this.logger.Log(LogLevel.OFF, "DEV- [Delete Cache Files Exception]->" + ex.ToString());
                    }
				}
			}
		}

		/// <summary>
		/// Deletes a server's cache files whose last write time is older than ExpirationDays. With
		/// 7 days, a file written 8 days ago is deleted and one written 6 days ago is kept.
		/// ThreadProc runs this before loading the cache, so an expired cache leads to a fresh
		/// browse.
		/// </summary>
		private void DeleteExpiredCache(Server server)
		{
			try
			{
                DirectoryInfo objDirectoryInfo = new DirectoryInfo(CacheFolder);
				FileInfo[] objFileInfos = objDirectoryInfo.GetFiles(this.GenerateCacheFileNameForSearch(server), SearchOption.TopDirectoryOnly);
				foreach (FileInfo objFileInfo in objFileInfos)
				{
					if (this.ExpirationDays > 0)
					{
						DateTime dt = objFileInfo.LastWriteTime;
						if (dt.CompareTo(DateTime.Now.Subtract(new TimeSpan(this.ExpirationDays, 0, 0, 0))) < 0)
						{
							try
							{
                                File.Delete(Path.Combine(CacheFolder, objFileInfo.Name));
							}
							catch
							{

							}
						}
					}
				}
			}
			catch (Exception objException)
			{
				FileLogger.Instance.Log(LogLevel.CRITICAL, objException);
			}
		}

		private ThreadInfo CreateThreadInfo(Server server)
		{
			ThreadInfo set = new ThreadInfo();
			set.MyServer = server;
			// The lambda ignores its argument and passes the captured set, so ThreadProc gets the
			// entry even though the thread is started without a parameter.
			ParameterizedThreadStart ts = param => this.ThreadProc(set);
			set.MyThread = new Thread(ts);
			set.CancelEvent = new ManualResetEvent(false);
			set.ExitEvent = new AutoResetEvent(false);
			set.ThreadCompleted += this.ThreadProc_ThreadCompleted;
			return set;
		}

		/// <summary>
		/// Throws when the entry has no thread and does nothing when the thread is already running.
		/// The background flag keeps the thread from holding the process open, and both events are
		/// reset so that a cancel left from earlier does not stop the new run at once.
		/// </summary>
		private void StartThread(ThreadInfo set)
		{
			if (set.MyThread == null)
			{
				throw new ArgumentNullException();
			}

			if (set.MyThread.IsAlive)
			{
				return;
			}

			set.MyThread.IsBackground = true;
			set.MyThread.Priority = ThreadPriority.Lowest;
			set.CancelEvent.Reset();
			set.ExitEvent.Reset();
			set.MyThread.Start();
		}

		/// <summary>
		/// Runs on the entry's thread: it removes expired cache files, loads the cache or otherwise
		/// browses the server, saves a new cache unless cancelled, and always ends by raising the
		/// entry's completion event.
		/// </summary>
		private void ThreadProc(object param)
		{
			if (param == null)
			{
				return;
			}
            try
            {
                ThreadInfo set = (ThreadInfo)param;
                // The server is looked up again by UDN and browsed through that object, while new
                // items are tagged with set.MyServer. If no server is found, completion is raised
                // at once so the queue moves on.
                Server server = this.tempManager.FindByUDN(set.MyServer.UniqueDeviceName);
                if (server == null)
                {
                    set.RaiseCompletedEvent();
                    return;
                }

                bool isCacheExists = false;

                this.logger.Log(LogLevel.DEBUG, "LibraryAggregation.ThreadProc ... started [{0}]", set.MyServer.InternalDevice.FriendlyName);

                this.DeleteExpiredCache(set.MyServer);
                LibraryCollection mergedCollection = this.LoadCacheFromFile(set.MyServer);

                // When a cache file loads, its items go straight into totalCollection and the
                // server is not browsed at all.
                if (mergedCollection != null)
                {
                    isCacheExists = true;
                    this.totalCollection.AddCollection(mergedCollection);
                    this.logger.Log(LogLevel.DEBUG, "LibraryAggregation.ThreadProc ... Cache exist [{0} Items:{1}]", set.MyServer.InternalDevice.FriendlyName, mergedCollection.Items.Count);
                }
                else
                {
                    mergedCollection = new LibraryCollection();
                    this.logger.Log(LogLevel.DEBUG, "LibraryAggregation.ThreadProc ... No cache exist [{0} Items:{1}]", set.MyServer.InternalDevice.FriendlyName, mergedCollection.Items.Count);
                }
                mergedCollection.Parent = this.totalCollection;

                if (!isCacheExists)
                {
                    FileLogger.Instance.Log(LogLevel.OFF, string.Format("{0} Server Aggregation START ---------------------------------------------", set.MyServer.Name));
                    // Rescan from server
                    string modelName = set.MyServer.InternalDevice.ModelName.ToLower();
                    // The starting container ids are chosen from the device's model name,
                    // description or model number and passed to Browse as they are. A model name
                    // containing one specific string gets no browse, and the empty collection is
                    // then cached like any other.
                    if (modelName.Contains("windows media player"))
                    {
                        UpdateCollectionItems(mergedCollection, set.MyServer, server, "14", string.Empty, false, isCacheExists, set.CancelEvent);
                        UpdateCollectionItems(mergedCollection, set.MyServer, server, "15", string.Empty, false, isCacheExists, set.CancelEvent);
                        UpdateCollectionItems(mergedCollection, set.MyServer, server, "16", string.Empty, false, isCacheExists, set.CancelEvent);
                    }
                    else if (!modelName.Contains("sonos zoneplayer zp120"))
                    {
                        if (set.MyServer.InternalDevice.Description != null
                            && (set.MyServer.InternalDevice.Description.Contains("SmartShare") || set.MyServer.InternalDevice.Description.Contains("LG Smart Share")))
                        {
                            UpdateCollectionItems(mergedCollection, set.MyServer, server, "8", string.Empty, false, isCacheExists, set.CancelEvent);
                            UpdateCollectionItems(mergedCollection, set.MyServer, server, "B", string.Empty, false, isCacheExists, set.CancelEvent);
                            UpdateCollectionItems(mergedCollection, set.MyServer, server, "4", string.Empty, false, isCacheExists, set.CancelEvent);
                        }
                        else if (set.MyServer.InternalDevice.ModelNumber != null
                            && (set.MyServer.InternalDevice.ModelNumber.Contains("AllShare") || set.MyServer.ModelName.Contains("AllShare")))
                        {
                            UpdateCollectionItems(mergedCollection, set.MyServer, server, "1", string.Empty, false, isCacheExists, set.CancelEvent);
                        }
                        else
                        {
                            // "0" is the root container id defined by UPnP ContentDirectory, so
                            // the whole tree is walked from the top.
                            UpdateCollectionItems(mergedCollection, set.MyServer, server, "0", string.Empty, false, isCacheExists, set.CancelEvent);
                        }
                    }
                    FileLogger.Instance.Log(LogLevel.OFF, string.Format("{0} Server Aggregation END ---------------------------------------------", set.MyServer.Name));

                }
                // A cancelled run writes no cache, so a partial browse is never saved as a
                // complete one.
                if (!set.CancelEvent.WaitOne(0))
                {
                    if (!isCacheExists)
                    {
                        try
                        {
                            // The new file name is generated first so that it can be passed to
                            // DeleteCacheFiles as the file to keep; the server's older files are
                            // removed only after the new file has been saved.
                            string newCacheFile = this.GenerateCacheFileName(set.MyServer);
                            this.AddCacheList(set.MyServer);
                            this.SaveToCacheFile(newCacheFile, mergedCollection);
                            this.DeleteCacheFiles(this.GenerateCacheFileNameForSearch(set.MyServer), newCacheFile);
                        }
                        catch { }
                    }
                }
                else
                {
                    this.logger.Log(LogLevel.DEBUG, "LibraryAggregation.ThreadProc ... canceled/error finished [{0}]", set.MyServer.InternalDevice.FriendlyName);
                }

                // The completion event drives the hand-off to the next queued server. Skipping it
                // on any exit, an exception included, would leave the queue stalled.
                set.RaiseCompletedEvent();
            }
            catch (Exception ex)
            {
                FileLogger.Instance.Log(LogLevel.CRITICAL, "DEV LOG DMC: " + ex);
                ((ThreadInfo)param).RaiseCompletedEvent();
            }
		}

		/// <summary>
		/// Runs on the finishing worker thread. It reports the entry's server, removes the entry
		/// and stops it, raises OneAggregationUpdated, and then starts the next queued entry.
		/// </summary>
		private void ThreadProc_ThreadCompleted(object sender, EventArgs e)
		{
            ThreadInfo set;
			lock (this.threadList)
			{
                // sender is the ThreadInfo that raised the event; if it is no longer in
                // threadList, for example after StopAggregation, nothing is reported for it.
                set = this.threadList.FirstOrDefault(ts => ts.Equals((ThreadInfo)sender));

                if (set != null)
                {
                    if (this.AggregationCompleted != null)
                        this.AggregationCompleted(set.MyServer);

                    this.threadList.Remove(set);
                }

                if (this.OneAggregationUpdated != null)
                {
                    this.OneAggregationUpdated(this, new EventArgs());
                }
                if (set != null)
                {
                    this.StopThread(set);
                    set.MyThread = null;
                    set = null;
                }
			}

			ThreadInfo threadInfo;
			if (this.singleThreadMode)
			{
				lock (this.threadList)
				lock (this.threadQueue)
				{
					// Dequeues until it finds an entry with a valid server. Invalid entries are
					// dropped without AggregationCompleted being raised for them.
					while (true)
					{
						threadInfo = null;
						if (this.threadQueue.Count <= 0)
						{
							break;
						}
						threadInfo = this.threadQueue.Dequeue();
						// Sequential server isValid
						if (threadInfo.MyServer != null && threadInfo.MyServer.IsValid())
						{
							break;
						}
					}

					if (threadInfo != null)
					{
						// Both threadList and threadQueue are held while the next entry is added
						// and started.
						this.threadList.Add(threadInfo);
						this.StartThread(threadInfo);
					}
				}
			}
		}

		/// <summary>
		/// Sets the cancel event and gives the thread up to 5000 ms to signal ExitEvent before
		/// aborting it. It then waits another 100 ms, resets both events and clears the thread
		/// reference, so a second call does nothing.
		/// </summary>
		private void StopThread(ThreadInfo set)
		{
			if (set.MyThread != null)
			{
				set.CancelEvent.Set();
				if (!set.ExitEvent.WaitOne(5000))
				{
					set.MyThread.Abort();
				}
				Thread.Sleep(100);
				set.CancelEvent.Reset();
				set.ExitEvent.Reset();
				set.MyThread = null;
			}
		}

		/// <summary>
		/// Creates CacheList.xml with an empty CACHELIST root only when the file is missing; write
		/// errors are swallowed.
		/// </summary>
		private void CreateCacheList()
		{
			if (!File.Exists(Path.Combine(CacheFolder, "CacheList.xml")))
			{
				XmlTextWriter ws = null;
				try
				{
                    ws = new XmlTextWriter(Path.Combine(CacheFolder, "CacheList.xml"), new UTF8Encoding());
					ws.Formatting = Formatting.Indented;
					ws.WriteStartElement("CACHELIST");
					ws.WriteEndElement();
				}
				catch
				{

				}
				finally
				{
					if (ws != null)
					{
						ws.Close();
					}
				}
			}
		}

		/// <summary>
		/// Removes any earlier entry for the server's UDN, so each server appears at most once,
		/// then appends a LIST element with IPADDR, NAME and UUID. A loopback address is replaced
		/// by the machine's current address. Errors are swallowed.
		/// </summary>
		public void AddCacheList(Server server)
		{
			if (!File.Exists(Path.Combine(CacheFolder, "CacheList.xml")))
			{
				this.CreateCacheList();
			}
			try
			{
				this.RemoveCacheList(server.UniqueDeviceName);
                XDocument xdoc = XDocument.Load(Path.Combine(CacheFolder, "CacheList.xml"));
				xdoc.Element("CACHELIST")
					.Add(new XElement("LIST",
						new XAttribute("IPADDR", server.IPAddress.ToString() == "127.0.0.1" ? NetUtils.GetCurrentIPAddress().ToString() : server.IPAddress.ToString()),
						new XAttribute("NAME", server.Name),
						new XAttribute("UUID", server.UniqueDeviceName)));
                xdoc.Save(Path.Combine(CacheFolder, "CacheList.xml"));
			}
			catch
			{

			}
		}

		/// <summary>
		/// "*" removes every LIST element, and any other value removes only the elements whose UUID
		/// attribute matches it. Errors are swallowed.
		/// </summary>
		public void RemoveCacheList(string uuid)
		{
			try
			{
				if (!File.Exists(Path.Combine(CacheFolder, "CacheList.xml")))
				{
					this.CreateCacheList();
				}
                XDocument xdoc = XDocument.Load(Path.Combine(CacheFolder, "CacheList.xml"));
				var sc = uuid.Equals("*") ? from item in xdoc.Element("CACHELIST").Descendants("LIST") select item : from item in xdoc.Element("CACHELIST").Descendants("LIST") where item.Attribute("UUID").Value == uuid select item;
				sc.Remove();
				xdoc.Save(Path.Combine(CacheFolder, "CacheList.xml"));
			}
			catch (Exception)
			{

			}
		}
	}
}
