/*
 * Keeps a map of UPnP media renderers found on the network, keyed by unique device name, and tells
 * registered observers when renderers appear, disappear or a search finishes. FindRenderers starts
 * a search. For each device it reports, RendererAdded vets the device on a BackgroundWorker and,
 * on completion, builds a Renderer with its Control, stores it and notifies observers. A removal,
 * whether reported by the search or by a caller, drops the map entry and notifies observers. Every
 * read and write of the map in this class locks on the map itself.
 */
using System;
using System.Net;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using DMCStack.Utils;
using DMCStack.Common;
using DMCStack.Formats;

namespace DMCStack.MediaRenderer
{
	public class RendererManager : IRendererManager
	{
		private ILog Logger = FileLogger.Instance;
		private IResolutionSelector resSelector;
		/// <summary>
		/// Public, so code that touches it directly must lock on it the same way this class does.
		/// </summary>
		public Dictionary<string, Renderer> RendererMap = new Dictionary<string, Renderer>();
		private UPnPFinder rendererFinder = new UPnPFinder();
		private List<IRendererManagerCallback> _CallbackObservers = new List<IRendererManagerCallback>();
		/// <summary>
		/// Local adapter MAC addresses; null until GetMacAddress first fills it, then reused for
		/// every later check.
		/// </summary>
		private List<string> MacAddressList;

		public RendererManager ()
		{
			resSelector = new ResolutionSelector();
		}

		public List<IRendererManagerCallback> Observers {
			get { return _CallbackObservers; }
		}

		public IResolutionSelector ResolutionSelector {
			get { return resSelector; }
		}

		/// <summary>
		/// Results arrive later through RendererAdded, RendererRemoved and RendererSearchComplete,
		/// so observers registered after this call miss the notifications already sent.
		/// </summary>
		public void FindRenderers()
		{
			string deviceType = "urn:schemas-upnp-org:device:MediaRenderer:1";
			rendererFinder.Find(deviceType, RendererAdded, RendererRemoved, RendererSearchComplete);
		}

		public Renderer FindByUDN (string udn)
		{
			// Uses its own finder for a one-off lookup whose device comes back directly, leaving
			// the discovery finder's search untouched.
			UPnPFinder _rendererFinder = new UPnPFinder();
			UPNPLib.UPnPDevice uPnPDevice = _rendererFinder.FindByUDN(udn);
			if (uPnPDevice != null)
			{
				UPNPLib.IUPnPDevice device = uPnPDevice;
				// Unlike a renderer from discovery, this one gets no Control and takes its name
				// through Helper.FormatFriendlyName. When the map already holds this name, the
				// caller still receives this new object, not the stored one.
				Renderer renderer = new Renderer
				{
					RendererManager = this,
					InternalDevice = (UPNPAVTOOLKITlib.IUPnPDevice)uPnPDevice,
					UniqueDeviceName = device.UniqueDeviceName,
					Name = Helper.FormatFriendlyName(device.FriendlyName),
					Description = device.Description,
					IPAddress = Helper.GetDeviceIPAddress((UPNPAVTOOLKITlib.IUPnPDevice)uPnPDevice)
				};
				// A renderer already in the map, such as one that discovery set up with its Control,
				// keeps its entry; the new one is only added when the name is absent.
				lock (RendererMap)
				{
					if (!RendererMap.ContainsKey(device.UniqueDeviceName))
						RendererMap[device.UniqueDeviceName] = renderer;
				}
				// Reads the volume range after the map is updated, so a failure here still leaves
				// it registered.
				renderer.GetMaxVolume();
				return renderer;
			}
			return null;
		}

		public bool Present (string uniquename)
		{
			bool result = false;
			lock (RendererMap)
				result = RendererMap.ContainsKey (uniquename);
			return result;
		}

		public Renderer GetActiveByUDN (string udn)
		{
			Renderer r; 
			// The indexer throws KeyNotFoundException for an unknown name, so check Present first
			// when the renderer may have been removed.
			lock (RendererMap) 
				r = RendererMap [udn]; 
			return r; 
		}
		
		public bool CheckAccess(string uniquename)
		{
			lock (RendererMap)
			{
				// Present locks the map again; Monitor locks are reentrant on the same thread, so
				// the nested lock does not block.
				if (Present(uniquename))
					return Helper.IsDeviceAccessible(RendererMap[uniquename].InternalDevice);
				else
					return false;
			}
		}

		public void ReportRemoval(Renderer renderer)
		{
			// The 0 fills the search-handle argument, which the removal handler only passes along
			// and never reads.
			RendererRemoved(0,renderer.UniqueDeviceName);
		}

		public List<Renderer> GetRenderers()
		{
			// Copied under the lock, so a discovery that completes at the same moment cannot
			// change the map while it is read.
			lock (RendererMap)
				return RendererMap.Values.ToList();
		}
		
		#region Renderer Added, Removed, Complete
		/// <summary>
		/// Called for each device the search reports. The checks that query the device and the
		/// network run in DoWork, away from the calling thread. goodTogo carries their verdict to
		/// RunWorkerCompleted, which runs only after DoWork has ended and does the map update and
		/// the notification.
		/// </summary>
		private void RendererAdded (int lFindData,
		                            UPNPLib.UPnPDevice pDevice,
		                            ref System.Guid pIntf)
		{
			UPNPLib.IUPnPDevice device = pDevice;
			System.Guid interfaceGuid = pIntf;
			BackgroundWorker worker = new BackgroundWorker();
			bool goodTogo = false;
			
			worker.DoWork += (s, e) => {
				/* run all background tasks here */
				try
				{
					// A null device or one with an empty model name is skipped without any log
					// line.
					if (device != null && !device.ModelName.Equals (""))
					{
						IPAddress address = Helper.GetDeviceIPAddress((UPNPAVTOOLKITlib.IUPnPDevice)pDevice);
						string macAddress = Helper.GetMacAddress(address.ToString());
						// SmartShare devices that resolve to this PC are dropped: those with a
						// loopback or own IP address, a MAC equal to any local adapter's MAC, or a
						// MAC that reads as all zeros.
						if(device.Description.Contains("SmartShare"))
						{
							if(address.ToString() == "127.0.0.1"
							   || address.ToString() == DMRHelper.GetCurrentIPAddress())
							{
								FileLogger.Instance.Log(LogLevel.WARNING,"Renderer Add FAIL : Renderer IP Address == 127.0.0.1 :::: UUID == " + device.UniqueDeviceName);
							   // Returning only ends DoWork; goodTogo stays false, so the
							   // completion handler adds nothing.
							   return;
							}

							if(macAddress != "00-00-00-00-00-00")
							{
								foreach(string myMacAddress in GetMacAddress())
								{
									if(macAddress == myMacAddress)
									{
										FileLogger.Instance.Log(LogLevel.WARNING,"Renderer Add FAIL : Renderer Mac Address == Current Pc Mac Address  :::: UUID == " + device.UniqueDeviceName);
										FileLogger.Instance.Log(LogLevel.WARNING,"Renderer Add FAIL : Renderer Mac Address == " + macAddress + "  :::: UUID == " + device.UniqueDeviceName);
										return;
									}
								}
							}
							else
							{
								FileLogger.Instance.Log(LogLevel.WARNING,"Renderer Add FAIL : Renderer Mac Address == 00-00-00-00-00-00  :::: UUID == " + device.UniqueDeviceName);
								return;
							}
						}
						FileLogger.Instance.Log(LogLevel.WARNING,"Renderer Add : Renderer Mac Address == " + macAddress + "  :::: UUID == " + device.UniqueDeviceName);
						
						// A renderer is accepted only with all three of AVTransport,
						// RenderingControl and ConnectionManager; a device with two or fewer
						// services cannot have them, so it is rejected before the services are
						// walked.
						if (device.Services.Count > 2)
						{
							bool hasAVT = false;
							bool hasRC = false;
							bool hasCM = false;
							// An error while walking the services is swallowed and keeps the flags
							// set so far, so the device passes only if all three had already been
							// seen.
							try 
							{
								foreach (UPNPLib.IUPnPService service in device.Services)
								{
									if (service.ServiceTypeIdentifier.Equals ("urn:schemas-upnp-org:service:AVTransport:1"))
										hasAVT = true;
									if (service.ServiceTypeIdentifier.Equals ("urn:schemas-upnp-org:service:RenderingControl:1"))
										hasRC = true;
									if (service.ServiceTypeIdentifier.Equals ("urn:schemas-upnp-org:service:ConnectionManager:1"))
										hasCM = true;
								}
							} 
							catch 
							{
							
							} 
							goodTogo = hasAVT && hasRC && hasCM;
						}
						else
						{
							FileLogger.Instance.Log(LogLevel.WARNING,"Renderer Add FAIL : (Renderer Service Count > 2) == false");
							FileLogger.Instance.Log(LogLevel.WARNING,"Renderer Add FAIL : " + device.UniqueDeviceName);
						}
					}
				}
				catch (SystemException ex)
				{
					Logger.Log(LogLevel.CRITICAL, ex);
				}
			};
			
			worker.RunWorkerCompleted += (s, e) => {
				/* update ui once worker complete his work */
				if (goodTogo)
				{
					Renderer renderer = null;
					lock (RendererMap)
					{
						if (RendererMap.ContainsKey(device.UniqueDeviceName))
						{
							// This is the dormant copy of a renderer that has already been added to the list,
							// so we won't save it - this will make new instances when the user accesses the device.
							return;
						}
						else
						{
							renderer = new Renderer
							{
								RendererManager = this,
								InternalDevice = (UPNPAVTOOLKITlib.IUPnPDevice)pDevice,
								UniqueDeviceName = device.UniqueDeviceName,
								Name = device.FriendlyName,
								Description = device.ModelName,
								Manufacturer = device.ManufacturerName,
								ModelName = device.ModelName,
								ModelNumber = device.ModelNumber,
								GUID = interfaceGuid,
								NetworkInterfaceAddress = Helper.GetIPAddressForInterface(interfaceGuid),
								IPAddress = Helper.GetDeviceIPAddress((UPNPAVTOOLKITlib.IUPnPDevice)pDevice)
							};
							renderer.Control = new RendererControl(renderer);
							RendererMap.Add(device.UniqueDeviceName, renderer);
							renderer.GetMaxVolume();
						}
					}
					if (renderer != null)
					{
						FileLogger.Instance.Log(LogLevel.OFF, "DMC RendererAdded (Name : " + renderer.Name + "   UUID : " + renderer.UniqueDeviceName + "IP Address : " + renderer.IPAddress.ToString() + ")");
						// Observers run after the lock is released, so the map is not held while
						// observer code runs.
						Observers.ForEach(o => o.RendererAdded(renderer));
					}
					Logger.Log(LogLevel.INFO, "RendererAdded {0}, {1}", device.UniqueDeviceName, device.FriendlyName);
				}
				Logger.Log(LogLevel.INFO, "RendererAdded Completed UUID : {0}", device.UniqueDeviceName);
			};
			
			worker.RunWorkerAsync();
		}

		/// <summary>
		/// Public entry for callers; it logs and then takes the same path as a removal reported by
		/// the search.
		/// </summary>
		public void RendererRemoved(string udn)
		{
			Logger.Log(LogLevel.OFF , " DMC Remove Renderer === RendererRemoved {0}", udn);
			RendererRemoved(0,udn);
		}

		private void RendererRemoved (int lFindData,
		                              string bstrUDN)
		{
			Logger.Log(LogLevel.OFF , " test === RendererRemoved {0}", bstrUDN);
			// Removing an absent name does nothing, yet the observers below are still notified.
			lock (RendererMap)  RendererMap.Remove(bstrUDN);

			// Observers get a new Renderer holding only the name, so they must match it by
			// UniqueDeviceName, not by reference.
			Renderer theRenderer = new Renderer {UniqueDeviceName = bstrUDN};
			Observers.ForEach(o => o.RendererRemoved(theRenderer));			
		}
		
		private void RendererSearchComplete (int lFindData)
		{
			Logger.Log(LogLevel.DEBUG, "Renderer SearchComplete {0}", lFindData);
			Observers.ForEach (o => o.RendererSearchComplete ());
		}
		#endregion
		
		/// <summary>
		/// Queries Win32_NetworkAdapter through WMI, skips adapters without a MAC and turns colons
		/// into dashes, the form the SmartShare check compares against. The list is built once, so
		/// adapters added later are never seen.
		/// </summary>
		private List<string> GetMacAddress ()
		{
			if (MacAddressList == null)
			{
				// Filled before it is shared, so a worker that reads it meanwhile never sees a
				// list that is still changing.
				List<string> macAddressList = new List<string>();
				ObjectQuery query = new ObjectQuery ("SELECT * FROM Win32_NetworkAdapter");
				using (ManagementObjectSearcher searcher = new ManagementObjectSearcher (query))
				using (ManagementObjectCollection adapters = searcher.Get ())
				foreach (ManagementObject mo in adapters)
				{
					if (mo ["MACAddress"] != null)
					{
						macAddressList.Add (mo ["MACAddress"].ToString ().Replace (':', '-'));
					}
				}
				MacAddressList = macAddressList;
			}
			return MacAddressList;
		}
	}
}
