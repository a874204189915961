/*
 * Wraps one UPnP media renderer. Playback, volume, mute and seek calls go through a
 * RendererControl after two checks: a null Control throws MemberAccessException, and the renderer
 * must be reported present by its IRendererManager. The volume range is read from the device
 * description and the RenderingControl service description, with 0..100 used for two known device
 * descriptions and on any failure. The COM device object is released by Dispose or the finalizer,
 * so RendererManager and Control must be assigned before most members are used.
 */
namespace DMCStack.MediaRenderer
{
    using System;
    using System.ComponentModel;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Xml.Linq;
    using DMCStack.Common;
    using DMCStack.Formats;
    using DMCStack.Utils;
    using UPNPLib;
    using System.Xml;

    public class Renderer : IDisposable
	{
        /// <summary>
        /// Backs RendererManager. IsValid and the ResolutionSelector fallback dereference it, so it
        /// must be set first.
        /// </summary>
        private IRendererManager rendererManager;

        /// <summary>
        /// Per-renderer override; while null, the manager's selector is returned.
        /// </summary>
        internal IResolutionSelector resolutionSelector;

        #region Public Methods

        public string UniqueDeviceName { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string ModelName { get; set; }
        
        public string ModelNumber { get; set; }
        
        public IPAddress NetworkInterfaceAddress { get; set; }
        
        public IPAddress IPAddress { get; set; }
        
        public string Manufacturer { get; set; }

        public Guid GUID { get; set; }

        public IRendererManager RendererManager { 
			get { return rendererManager; } 
			set { rendererManager = value; } }
		
		public event StateChangedDelegate StateChanged;

		public RendererControl Control { get; set; }

		/// <summary>
		/// Source of the description text and document URL used by GetMaxVolume; released and
		/// cleared in Dispose.
		/// </summary>
		internal UPNPAVTOOLKITlib.IUPnPDevice InternalDevice { get; set; }
		
		ILog logger = FileLogger.Instance;

		#endregion Public Methods

		/// <summary>
		/// In this method we organize every events
		/// </summary>
		/// <param name="message"></param>
		/// <param name="value"></param>
		internal void Update(string message, string value)
		{
			// With no subscribers, the message is dropped.
			if (StateChanged != null)
				StateChanged(message, value);
		}


		public string GetTransportInfo()
		{
			try
			{
				if (this.Control != null)
				{
					return this.Control.GetTransportInfo();
				}
			}
			catch
			{
			}
			// An empty string stands for both a missing Control and a failed query.
			return "";
		}
		/// <summary>
		/// Exeption for control error
		/// </summary>
		void CreateControlError()
		{
			// Raised by the Control null checks below, so a missing control surfaces as an
			// exception rather than a false result.
			throw new System.MemberAccessException("Create Renderer control object");
		}


		bool disposed = false;

		/// <summary>
		/// Getter falls back to the renderer manager's selector when no override was assigned.
		/// </summary>
		internal IResolutionSelector ResolutionSelector
		{
			get
			{
				if (this.resolutionSelector != null)
				{
					return this.resolutionSelector;
				}
				return this.rendererManager.ResolutionSelector;
			}
			set
			{
				this.resolutionSelector = value;
			}
		}

		public bool Play(PlayListItem item)
		{
			if (Control == null)
				CreateControlError();

			if (item == null)
				return false;

			if (item.LibraryContainer.Server == null)
				return false;

			// Both this renderer and the item's server must still be present before Play is sent.
			if (IsValid() == true && item.LibraryContainer.Server.IsValid() == true)
			{
				FileLogger.Instance.Log(LogLevel.OFF, "KJK (TEST LOG) ===== Media Renderer, this.Control.Play");
				return Control.Play(item);
			}
			else
				return false;
		}

		public bool Pause(PlayListItem item)
		{
			if (this.Control == null)
				this.CreateControlError();

			if (item == null)
				return false;

			try
			{
				if (this.IsValid() && item.LibraryContainer.Server.IsValid())
				{
					// The position result is not used here. Pause is sent only after that call
					// returns, and an exception from either call is logged and turned into false.
					this.Control.GetCurrentTrackPosition(item);
					return Control.Pause(item);
				}
				else
				{
					return false;
				}

			}
			catch (Exception ex)
			{
				FileLogger.Instance.Log(LogLevel.CRITICAL, "Renderer.Pause Exception : " + ex);
				return false;
			}
		}
		public bool Stop(PlayListItem item)
		{
			if (Control == null)
				CreateControlError();

			if (this.IsValid() == false)
				return false;

			return Control.Stop(item);
		}

		public bool Stop()
		{
			if (Control == null)
				CreateControlError();

			if (this.IsValid() == false)
				return false;

			return Control.Stop();
		}

		public bool SetVolume(double volume)
		{
			if (Control == null)
				CreateControlError();

			try
			{
				// If GetMute returns null, reading Value throws; that and any unmute failure are
				// swallowed, so the volume change is still attempted.
				if (this.GetMute().Value)
				{
					this.SetMute(false);
				}

			}
			catch (Exception)
			{
			}
            FileLogger.Instance.Log(LogLevel.OFF, "KJK Renderer SetVolume ===== ");
			if (this.IsValid() == false)
				return false;

			return Control.SetVolume(volume);
		}

		public double GetVolume()
		{
			FileLogger.Instance.Log(LogLevel.OFF, "KJK Renderer GetVolume ===== ");
			// -1 signals an absent renderer, since real volumes are not negative.
			if (this.IsValid() == false)
				return -1;

			return Control.GetVolume();
		}

		public bool SetMute(bool fMute)
		{
			if (Control == null)
				CreateControlError();

			FileLogger.Instance.Log(LogLevel.OFF, "KJK Renderer SetMute ===== ");
			if (this.IsValid() == false)
				return false;

			return Control.SetMute(fMute);
		}

		public bool? GetMute()
		{
			if (Control == null)
				CreateControlError();

			FileLogger.Instance.Log(LogLevel.OFF, "KJK Renderer GetMute ===== ");
			// An absent renderer reads as not muted rather than null.
			if (this.IsValid() == false)
				return false;

			return Control.GetMute();
		}

		public bool Seek(PlayListItem item, TimeSpan position)
		{
			if (Control == null)
				CreateControlError();

			FileLogger.Instance.Log(LogLevel.OFF, "KJK Renderer Seek ===== ");
			if (IsValid() == false)
				return false;

			return Control.Seek(item, position);
		}

		public PlayListItem CurrentItem
		{
			get { return Control.CurrentItem; }
			set { Control.CurrentItem = value; }
		}

		public PlayState GetCurrentState()
		{
			if (Control == null)
				CreateControlError();

			// No presence check is made here, unlike the other control calls.
			return Control.GetCurrentState();
		}

		public PlayListItemPosition GetCurrentTrackPosition(PlayListItem item)
		{
			if (Control == null)
				CreateControlError();

			if (IsValid())
				return Control.GetCurrentTrackPosition(item);
			else
				return new PlayListItemPosition(TimeSpan.MinValue, TimeSpan.MinValue);
		}

		/// <summary>
		/// Asks the renderer manager whether this renderer is present
		/// </summary>
		/// <returns>True or False</returns>
		public bool IsValid()
		{
			return rendererManager.Present(this.UniqueDeviceName);
		}

		/// <summary>
		/// Checks if the device can be accessed and have registered events. When it returns
		/// the value to false it will actual inform the Renderer Manager of a Renderer removal
		/// </summary>
		/// <returns>true or false</returns>
		public bool IsValidCheckAccess()
		{
			// CheckAccess runs only when the device is present, because && short-circuits.
			return RendererManager.Present(this.UniqueDeviceName) && RendererManager.CheckAccess(UniqueDeviceName);
		}

		/// <summary>
		/// This code is no more in use basically bcoz we dont want any extra request, incase of its an issue we 
		/// wont make IsValid method return false
		/// </summary>
		/// <returns></returns>
		[Obsolete("No more in use.")]
		internal bool Validate()
		{
			// Unlike IsValidCheckAccess, a present but inaccessible device is also reported to the
			// manager as removed.
			if (this.RendererManager.Present(this.UniqueDeviceName) )
			{
				if (RendererManager.CheckAccess(this.UniqueDeviceName))
					return true;
				else
				{
					ReportRemoval();
					return false;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Reports the renderer removal to its renderer manager
		/// </summary>
		public void ReportRemoval()
		{
			RendererManager.ReportRemoval(this);
		}

		public string ProtocolSinkInfo
		{
			// Fetched from Control on every read; the result is the comma-separated list that
			// ProtocolHelper parses.
			get { return this.Control.GetProtocolSinkInfo(); }
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			try
			{
				// The flag makes repeated calls a no-op, and any exception from releasing the COM
				// object is swallowed.
				if (!this.disposed)
				{
					// Release unmanaged resources. If disposing is false,
					// only the following code is executed.
					if (this.InternalDevice != null)
						Marshal.ReleaseComObject(this.InternalDevice);

					this.InternalDevice = null;
					this.disposed = true;
					// Note that this is not thread safe.
					// Another thread could start disposing the object
					// after the managed resources are disposed,
					// but before the disposed flag is set to true.
					// If thread safety is necessary, it must be
					// implemented by the client.
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Sets MinVolume and MaxVolume as a side effect and returns MaxVolume. The two recognised
		/// descriptions get 0..100 without a network request; any other device has its description
		/// document fetched with a 3-second timeout.
		/// </summary>
		public int GetMaxVolume()
		{
			if (this.InternalDevice.Description != null &&
				this.InternalDevice.Description.Equals("Windows Media Player Renderer"))
			{
				this.MinVolume = 0;
				this.MaxVolume = 100;
				return this.MaxVolume;
			}

			if (this.InternalDevice.Description != null &&
				this.InternalDevice.Description.Equals("SmartShare(DMR)"))
			{
				this.MinVolume = 0;
				this.MaxVolume = 100;
				return this.MaxVolume;
			}

			string strScpPath = "";
			IUPnPDeviceDocumentAccess intDevice = null;
			string documentURL = string.Empty;
            System.Net.HttpWebRequest webRequest = null;
            System.Net.HttpWebResponse webResponse = null;
            System.IO.StreamReader streamReader = null;

            try
            {
                intDevice = this.InternalDevice as IUPnPDeviceDocumentAccess;
                documentURL = intDevice.GetDocumentURL();

                webRequest = (HttpWebRequest)WebRequest.Create(documentURL);
                webRequest.Timeout = 3000;
                webResponse = (HttpWebResponse)webRequest.GetResponse();
                streamReader = new System.IO.StreamReader(webResponse.GetResponseStream());
                
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(streamReader.ReadToEnd());
                
                // Only the first device element under the document root is searched; the break
                // below ends the scan after it.
                var nodes = doc.DocumentElement.ChildNodes;
                foreach (XmlNode node in nodes)
                {
                    if (node.Name.Equals("device"))
                    {
						foreach (XmlNode d in node)
                        {
							if (d.Name.Equals("serviceList"))
                            {
								foreach (XmlNode service in d)
                                {
									if (this.IsServiceType(service, "urn:schemas-upnp-org:service:RenderingControl:1"))
                                    {
										string scpdURL = this.GetServiceSCPDURL(service);
										// An SCPDURL that already contains "http" is used
										// unchanged; otherwise it is joined to the host part of
										// the document URL.
										if (scpdURL.Contains("http"))
										{
											strScpPath = scpdURL;
										}
										else
										{
											string url = intDevice.GetDocumentURL();
											string[] strSplitOfDocURL = url.Split('/');
											if (strSplitOfDocURL.Length >= 3)
											{
												strScpPath = string.Format("{0}{1}", "http://" + strSplitOfDocURL[2], scpdURL);
											}
											else
											{
												// Drops the first character of the SCPDURL before
												// appending it to the model URL.
												strScpPath = string.Format("{0}{1}", this.InternalDevice.ModelURL, scpdURL.Substring(1, scpdURL.Length - 1));
											}
										}
										// Each matching service overwrites the range; when none
										// matches, MaxVolume keeps whatever value it already had.
										this.GetRendererMaxVolumeData(strScpPath);
                                    }
                                }
                            }
                        }
                        break;
                    }
                }
				return this.MaxVolume;
            }
			catch (Exception)
			{
				// Any failure, including a parse error in GetRendererMaxVolumeData, falls back to
				// 0..100.
				this.MinVolume = 0;
				this.MaxVolume = 100;
				FileLogger.Instance.Log(LogLevel.OFF,
					string.Format("MaxVolume Exception Path : {0}", strScpPath));
				return this.MaxVolume;
			}
			finally
			{
				// Both streams are closed whether the request succeeded or not.
				if (streamReader != null) streamReader.Close();
				if (webResponse != null) webResponse.Close();
			}
		}
		
		public int MinVolume { get; set; }
		
		public int MaxVolume { get;set; }

		/// <summary>
		/// XElement.Load fetches the service description from the URL. The minimum and maximum
		/// values are taken from allowedValueRange of the stateVariable whose name is Volume.
		/// Exceptions, including int.Parse failures, propagate to GetMaxVolume's catch.
		/// </summary>
		private void GetRendererMaxVolumeData(string scpdURL)
		{
			XElement root = XElement.Load(scpdURL);
			foreach(XElement section in root.Nodes())
			{
				if(section.Name.LocalName.Equals("serviceStateTable"))
				{
					foreach(XElement stateVariable in section.Nodes())
					{
						if (stateVariable.Name.LocalName.Equals("stateVariable"))
						{
							foreach (XElement field in stateVariable.Nodes())
							{
								if (field.Name.LocalName.Equals("name") && field.Value.Equals("Volume"))
								{
									foreach(XElement node in stateVariable.Nodes())
									{
										if (node.Name.LocalName.Equals("allowedValueRange"))
										{
											foreach(XElement valueNode in node.Nodes())
											{
												if (valueNode.Name.LocalName.Equals("minimum"))
												{
													this.MinVolume = int.Parse(valueNode.Value);
												}
												else if(valueNode.Name.LocalName.Equals("maximum"))
												{
													this.MaxVolume = int.Parse(valueNode.Value);
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		private bool IsServiceType(XmlNode node, string Type)
		{
			foreach (XmlNode d in node)
			{
				// Element names and text are compared exactly, so a prefixed name or surrounding
				// whitespace does not match.
				if (d.Name.Equals("serviceType") && d.InnerText == Type)
				{
					return true;
				}
			}
			return false;
		}

        private string GetServiceSCPDURL(XmlNode node)
		{
			foreach (XmlNode d in node)
			{
				if (d.Name.Equals("SCPDURL"))
				{
					return d.InnerText;
				}
			}
			// An empty result leads GetMaxVolume to build a URL from the document host alone.
			return "";
		}

        #region Destructor

		~Renderer()
		{
			// Dispose(false) still releases the COM device, because Dispose does not branch on the
			// flag.
			this.Dispose(false);
		}

        #endregion
    }
}
