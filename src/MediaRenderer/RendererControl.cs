/*
 * Drives one UPnP media renderer through the AV toolkit COM objects: a connection manager, a
 * rendering control and an AV transport wrapped in TransportHelper. Play, Pause, Stop, Resume,
 * Seek and the position query follow one pattern: probe the device with a TCP connect, create the
 * COM objects lazily through Init using the item's server, re-subscribe through ReattachEvents,
 * then call the transport. They share the instance ids returned by PrepareForConnection and the
 * eventsAttached flag, where -1 means no connection, and a failed probe tears the subscription
 * down so a later call rebuilds it. Device events arrive through the IEventSink2 callbacks and are
 * forwarded to the Renderer, with transport state and actions passing through moderated sinks
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DMCStack.Utils;
using UPNPAVTOOLKITlib;
using UPNPLib;
using System.Runtime.InteropServices;
using DMCStack.MediaServer;
using DMCStack.Common;
using System.ComponentModel;
using System.Xml.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;
using IUPnPDevice = UPNPAVTOOLKITlib.IUPnPDevice;

namespace DMCStack.MediaRenderer
{
    #region Others

    /// <summary>
    /// Registered with the rendering control and the transport through Advise, so the device calls
    /// back into the OnStateChanged methods below; each Advise is paired with the Unadvise calls in
    /// Stop and in the failed-probe path of VerifyDeviceAccessible.
    /// </summary>
    public class RendererControl : IDisposable, IEventSink2 
    {

        /// <summary>
        /// Set once by Dispose; Init and GetStateFromRenderer check it and skip their device work
        /// afterwards.
        /// </summary>
        bool disposed = false;
        /// <summary>
        /// Instance ids filled in by PrepareForConnection; -1 means no connection has been
        /// prepared, and GetStateFromRenderer then reports STOPPED without asking the device.
        /// </summary>
        int transportInstanceId = -1;
        int rendererInstanceId = -1;
        /// <summary>
        /// A negative connID makes Play and ReattachEvents call PrepareForConnection again; Stop
        /// and the failed-probe path reset it to -1.
        /// </summary>
        int connID = -1;
        /// <summary>
        /// Becomes true only after connectionManager.Init succeeds in Init; most operations call
        /// Init lazily while this is false and give up if it stays false.
        /// </summary>
        bool isInit = false;

		private PlayListItem currentItem = null;
        public PlayListItem CurrentItem
        {
            get { return currentItem; }
            set { currentItem = value; }
        }

        string currentState;
        string currentActions;
        /// <summary>
        /// Duration of the resolution chosen in Play, used by GetCurrentTrackPosition when the
        /// device reports a zero track duration.
        /// </summary>
        TimeSpan currentTrackDuration;

        /// <summary>
        /// Tracks whether both services are currently subscribed with Advise; it is checked before
        /// every Advise so a second subscription is not made.
        /// </summary>
        bool eventsAttached = false;

        /// <summary>
        /// Init replaces all three service objects with fresh instances each time it runs.
        /// </summary>
        private AVConnectionManagerClass connectionManager = new AVConnectionManagerClass();
        private RenderingControlClass rendererClass = new RenderingControlClass();
        /// <summary>
        /// Protocol info of the resolution last chosen by Play, reused when Pause, Stop and
        /// ReattachEvents must prepare a connection without choosing a resolution.
        /// </summary>
        string lastProtocol;
        TransportHelper transport = null;
        ILog Logger;

        Renderer renderer;

        /// <summary>
        /// Transport state and actions from device events pass through these sinks, and their
        /// PropertyChanged handlers forward the values to the renderer.
        /// </summary>
        private ModeratedPropertySink<string> transportActions = new ModeratedPropertySink<string>(1000);
        private ModeratedPropertySink<string> transportState = new ModeratedPropertySink<string>(1000);

        private BackgroundWorker playWorker = new BackgroundWorker();
        private string tempMetaData = "";
        private string tempURL = "";

        public RendererControl(Renderer renderer)
        {
            // Only the logger, the renderer and the event sinks are set up here; no device call
            // happens, so the first operation that needs the device runs Init.
            Logger = FileLogger.Instance;
            this.renderer = renderer;
            transport = new TransportHelper(new AVTransportClass());
            transportActions.SetValue(String.Empty);
            transportState.SetValue(string.Empty);
            transportActions.PropertyChanged += new PropertyChangedEventHandler(transportActions_PropertyChanged);
            transportState.PropertyChanged += new PropertyChangedEventHandler(transportState_PropertyChanged);
        }

        /// <summary>
        /// Poll the renderer for its current state and determine if playback is available
        /// </summary>
        /// <returns></returns>
        private bool CanPlay 
        {
            // Refreshes currentState from the device first; an empty state, IDLE, NO_MEDIA_PRESENT
            // and STOPPED all count as ready for a new item, while any other state, such as
            // PLAYING, does not.
            get{
                
                if (!isInit)
                    return false;

                if (currentItem == null)
                    return false;

                GetStateFromRenderer();

                if (String.IsNullOrEmpty(currentState))
                    return true;

                if (currentState.Equals("IDLE"))
                    return true;

                if (currentState.Equals("NO_MEDIA_PRESENT"))
                    return true;

                if (currentState.Equals("STOPPED"))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Poll the renderer for its current state and determine if playback can be stopped
        /// </summary>
        /// <returns></returns>
        private bool CanStop 
        {
            // Stopping is refused only for IDLE and STOPPED; any other refreshed state, including
            // PAUSED_PLAYBACK and TRANSITIONING, allows it.
            get{
                if (!isInit)
                    return false;

                if (currentItem == null)
                    return false;

                GetStateFromRenderer();

                if (currentState.Equals("IDLE"))
                    return false;

                if (currentState.Equals("STOPPED"))
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Poll the renderer for its current state and determine if playback can be paused
        /// </summary>
        /// <returns></returns>
        private bool CanPause 
        {
            // Once initialised with an item, pausing is always allowed; the state refresh runs
            // only for its effect on currentState and the renderer.
            get{
                if (!isInit)
                    return false;

                if (currentItem == null)
                    return false;

                GetStateFromRenderer();
                return true;
            }

        }

        /// <summary>
        /// Poll the renderer for its current state and determine if playback can be resumed
        /// </summary>
        /// <returns></returns>
        private bool CanResume 
        {
            get{
                
                if (!isInit)
                    return false;

                if (currentItem == null)
                    return false;

                GetStateFromRenderer();

                // Resume needs both the PAUSED_PLAYBACK state and an action list containing Play
                // as a substring: state PAUSED_PLAYBACK with actions "Play,Stop,Seek" passes,
                // while the same state with only "Stop" does not.
                if (transportInstanceId != -1)
                {
                    transport.GetCurrentTransportActions((uint)transportInstanceId, ref currentActions);
                    if (currentState.Equals("PAUSED_PLAYBACK") && currentActions.Contains("Play"))
                        return true;
                }
                return false;
            }

        }

        /// <summary>
        /// Maps the upper-cased transport state string to PlayState; any state not listed,
        /// including null, maps to UnKnown.
        /// </summary>
        internal PlayState GetCurrentState()
        {
            // A probe failure is ignored here because the refresh below falls back to STOPPED on
            // its own once the connection has been torn down.
            try
            {
                VerifyDeviceAccessible();
            }
            catch
            {
            }
            GetStateFromRenderer();

            switch (currentState)
            {
                case "PLAYING":
                    return PlayState.Play;
                case "PAUSED_PLAYBACK":
                    return PlayState.Pause;
                case "STOPPED":
                    return PlayState.Stopped;
                case "TRANSITIONING":
                    return PlayState.Transitioning;
                case "NO_MEDIA_PRESENT":
                    return PlayState.NoMediaPresent;
                default:
                    return PlayState.UnKnown;
            }

        }

        /// <summary>
        /// Gets the number of seconds through the track or stream
        /// </summary>
        /// <returns></returns>
        public PlayListItemPosition GetCurrentTrackPosition(PlayListItem item)
        {
            uint track = 0;
            int absCount = 0;
            int relCount = 0;
            string TrackMetaData = String.Empty, rDuration = String.Empty, relTime = String.Empty, TrackURI = String.Empty, absTime = String.Empty;

            // Lazy initialisation needs the item's server, so a null item with no earlier Init
            // returns a zero position.
            if (!isInit && item != null)
                Init(renderer, item.LibraryContainer.Server);

            if (!isInit)
                return new PlayListItemPosition(TimeSpan.Zero, TimeSpan.Zero);

            try
            {
                if (item != null)
                {
                    VerifyDeviceAccessible();

                    ReattachEvents(renderer, item.LibraryContainer.Server);
                    // _bnetworkErr is raised only around this state query, so the removal counter
                    // in GetStateFromRenderer counts failures seen while polling the position and
                    // not failures seen by other callers.
                    _bnetworkErr = true;
                    PlayState playState = GetCurrentState();
                    _bnetworkErr = false;
                    // The position is read only for playing, paused or stopped transports;
                    // transitioning or unknown states return zero for both values.
                    if ((playState == PlayState.Play) ||
                        (playState == PlayState.Pause) ||
                        (playState == PlayState.Stopped))
                    {
                        transport.GetPositionInfo((uint)transportInstanceId, ref track, ref rDuration, ref TrackMetaData, ref TrackURI, ref relTime, ref absTime, ref relCount, ref absCount);

                        // TimeSpan.Parse accepts the H:MM:SS form; text it cannot parse throws
                        // FormatException, which the SystemException catch turns into a zero
                        // position. A parsed duration of 00:00:00 is replaced by the duration of
                        // the resolution chosen in Play.
                        TimeSpan duration = TimeSpan.Parse(rDuration);
                        if (duration.TotalSeconds == 0)
                            duration = currentTrackDuration;
                        return new PlayListItemPosition(duration,  TimeSpan.Parse(relTime));
                    }
                }
            }
            catch (SystemException exc)
            {
                Logger.Log(LogLevel.OFF, exc);
            }

            return new PlayListItemPosition(TimeSpan.Zero, TimeSpan.Zero);
        }

		/// <summary>
		/// Probes the renderer by opening a TCP connection to the host and port of its device
		/// description URL, waiting at most 2000 ms. On success nothing else changes. On a timeout
		/// or a refused connection it clears VerifyDeviceAccessibleNetwork and, if subscribed,
		/// unsubscribes both services, releases the transport and connection manager COM objects
		/// and resets connID and transportInstanceId to -1. Exceptions raised by the probe are
		/// logged here rather than passed to the caller.
		/// </summary>
		private void VerifyDeviceAccessible()
        {
            try
            {
                // the device must be checked before calling any service for direct play, e.g. for the next button
                TcpClient tcp = new TcpClient();
                IUPnPDeviceDocumentAccess docAccess = (IUPnPDeviceDocumentAccess)renderer.InternalDevice;
                Uri currentDeviceURL = new Uri(docAccess.GetDocumentURL());
                IAsyncResult wait = tcp.BeginConnect(currentDeviceURL.Host, currentDeviceURL.Port, null, null);
                try
                {
                    // WaitOne returns false when 2000 ms pass without the connect completing; that
                    // case goes to the teardown in the else branch.
                    if (wait.AsyncWaitHandle.WaitOne(2000) && wait.IsCompleted)
                    {
                        // A refused connection also completes; EndConnect then throws and the
                        // catch below treats the renderer as unreachable.
                        tcp.EndConnect(wait);
                        tcp.Close();
                        return;
                    }
                    else 
                    {
                        VerifyDeviceAccessibleNetwork = false;//the renderer is not accessible
                        Logger.Log(LogLevel.OFF, "VerifyDeviceAccessible error StandardError.Network");
						// rendererInstanceId and the rendering control object are left as they
						// are; only the transport side and the connection manager are released.
						if (eventsAttached)//if not unAdvise the events it will be not deleted by the GC because the device COM object will be hold in the stack
                        {
	                        rendererClass.Unadvise(rendererInstanceId, this);
	                        transport.Unadvise(transportInstanceId, this);
	                        eventsAttached = false;
	                        if (transport != null)
	                            Marshal.ReleaseComObject(transport.Transport);
	                        if (connectionManager != null)
	                            Marshal.ReleaseComObject(connectionManager);
	                        connID = -1;
	                        transportInstanceId = -1;
                        }
                        VerifyDeviceAccessibleNetwork = false;//the renderer is not accessible
                        Logger.Log(LogLevel.OFF, "VerifyDeviceAccessible error StandardError.Network");
                    }
                }
                catch (Exception)
                {
                    // Errors during teardown are swallowed so that the flag and the log line below
                    // are still reached.
                    try
                    {
                        if (eventsAttached)//if not unAdvise the events it will be not deleted by the GC because the device COM object will be hold in the stack
                        {
                            rendererClass.Unadvise(rendererInstanceId, this);
                            transport.Unadvise(transportInstanceId, this);
                            eventsAttached = false;
                            if (transport != null)
                                Marshal.ReleaseComObject(transport.Transport);
                            if (connectionManager != null)
                                Marshal.ReleaseComObject(connectionManager);
                            connID = -1;
                            transportInstanceId = -1;
                        }
                    }
                    catch { }
                    VerifyDeviceAccessibleNetwork = false;//the renderer is not accessible
                    Logger.Log(LogLevel.OFF, "VerifyDeviceAccessible error StandardError.Network");
                }
                finally
                {
                    tcp.Close();
                }
            }
            catch (Exception e)
            {
                // Reached when setup before the probe fails, for example if the device object does
                // not expose IUPnPDeviceDocumentAccess or its document URL cannot be parsed as a
                // Uri.
                FileLogger.Instance.Log(LogLevel.CRITICAL, "VerifyDeviceAccessible : " + e);
            }
        }

        /// <summary>
        /// Cleared whenever the probe fails; GetStateFromRenderer and GetTransportInfo set it to
        /// true just before probing, so afterwards it stays true unless the connect timed out or
        /// failed.
        /// </summary>
        private bool _verifyDeviceAccessibleNetwork = false;

        private bool VerifyDeviceAccessibleNetwork 
        { get { return this._verifyDeviceAccessibleNetwork; } set { this._verifyDeviceAccessibleNetwork = value; } }

        /// <summary>
        /// _bnetworkErr marks a position poll in progress; _networkErr counts consecutive polls
        /// that found no connection, starting at 1.
        /// </summary>
        private bool _bnetworkErr = false;
        private int _networkErr = 1;

        /// <summary>
        /// Returns the upper-cased transport state straight from the device without updating
        /// currentState; a StandardErrorException gives an empty string, while other exceptions
        /// reach the caller.
        /// </summary>
        public String GetTransportInfo()
        {
            string state = String.Empty, status = String.Empty, speed = String.Empty;
            try
            {
                VerifyDeviceAccessibleNetwork = true;
                VerifyDeviceAccessible();
                transport.GetTransportInfo((uint)transportInstanceId, ref state, ref status, ref speed);
                return state.ToUpperInvariant();
            }
            catch (StandardErrorException e)
            {
                Logger.Log(LogLevel.OFF, "GetStateFromRenderer error", e);
                return "";
            }
        }

        /// <summary>
        /// Updates currentState and passes it to the renderer. With a prepared connection it asks
        /// the device and falls back to STOPPED on a failure; without one it reports STOPPED and,
        /// during a position poll after a failed probe, counts towards removal. Example:
        /// _networkErr starts at 1, the first and second such polls raise it to 2 and 3, and the
        /// third finds it above 2, resets it and calls ReportRemoval. Any pass through the
        /// connected branch resets the count to 1.
        /// </summary>
        private void GetStateFromRenderer()
        {
            if (isInit && transportInstanceId != -1)
            {
                if (!disposed)
                {
                    string state = String.Empty, status = String.Empty, speed = String.Empty;
                    try
                    {
                        VerifyDeviceAccessibleNetwork = true;
                        VerifyDeviceAccessible();
                        transport.GetTransportInfo((uint)transportInstanceId, ref state, ref status, ref speed);
                        currentState = state.ToUpperInvariant();
                        renderer.Update("TransportInfo", currentState);
                    }
                    catch (StandardErrorException exc)
                    {
                        Logger.Log(LogLevel.OFF, "GetStateFromRenderer error", exc);
                        currentState = "STOPPED";
                    }
                    catch (SystemException exc)
                    {
                        // Probes again so that a lost device has its subscription torn down before
                        // the state is set to STOPPED.
                        VerifyDeviceAccessible();
                        Logger.Log(LogLevel.OFF, "GetStateFromRenderer error2", exc);
                        currentState = "STOPPED";
                    }

                }
                _networkErr = 1;
            }
            else
            {
                Logger.Log(LogLevel.OFF, "GetStateFromRenderer STOPPED");
                currentState = "STOPPED";
                if (_bnetworkErr && !VerifyDeviceAccessibleNetwork)
                {
                    if (_networkErr > 2)
                    {
                        _networkErr = 1;
                        _bnetworkErr = false;
                        Logger.Log(LogLevel.OFF, "GetStateFromRenderer - ReportRemoval : " + this.renderer.Name);
                        renderer.ReportRemoval();
                    }
                    else
                    {
                        _networkErr++;
                    }
                }
            }
        }

        public bool SetMute(bool fMute)
        {
            // Works on the Master channel; false means either not initialised or the device call
            // threw, and Init is not attempted here.
            if (isInit)
            {
                try
                {
                    rendererClass.SetMute((uint)rendererInstanceId, "Master", fMute);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }

        public bool? GetMute()
        {
            if (isInit)
            {
                try
                {
                    bool fMute = false;
                    rendererClass.GetMute((uint)rendererInstanceId, "Master", ref fMute);
                    return (fMute);
                }
                catch
                {
                    // A failed call reports null, as the state is unknown; the uninitialised case
                    // reports false.
                    return null;
                }
            }
            return false;
        }

        /// <summary>
        /// Set the renderer Volume to the required level
        /// </summary>
        /// <param name="volume">device volume level</param>
        /// <returns>true for succesful set</returns>
        public bool SetVolume(double volume)
        {
            // The double is cast to UInt16, so the fraction is dropped: 37.9 sets 37. The level is
            // read back afterwards but not compared, so true only means that neither call threw.
            if (isInit)
            {
                try
                {

                    UInt16 ulVolume = 0;
                    /// Sets the volume level for a specified audio channel
                    rendererClass.SetVolume((uint)rendererInstanceId, "Master", (UInt16)volume);

                    rendererClass.GetVolume((uint)rendererInstanceId, "Master", ref ulVolume);
                    return true;
                }
                catch(SystemException exc)
                {
                    Logger.Log(LogLevel.CRITICAL, "SetVolume error ", exc);
                }
            }
            return false;
        }

        /// <summary>
        /// Get the renderer's Volume level or return -1 for unknown
        /// </summary>
        /// <returns>device volume level</returns>
        public double GetVolume()
        {
            // -1 signals an unknown level, either not initialised or a failed call; otherwise the
            // UInt16 level is returned as read.
            if (isInit)
            {
                try
                {
                    UInt16 ulVolume = 0;
                    /// Retrieves audio volume level for a specified audio channel of an audio rendering device
                    rendererClass.GetVolume((uint)rendererInstanceId, "Master", ref ulVolume);
                    return ulVolume;
                }
                catch (SystemException exc)
                {
                    Logger.Log(LogLevel.CRITICAL, "GetVolume error.", exc);
                }
            }
            return -1;
        }

        internal String GetProtocolSinkInfo()
        {
            // Returns the sink list from GetProtocolInfo and discards the source list; there is no
            // isInit check here and exceptions reach the caller.
            String sourceInfo = String.Empty, sinkInfo = String.Empty;            
            connectionManager.GetProtocolInfo(ref sourceInfo, ref sinkInfo);
            return sinkInfo;
        }

        /// <summary>
        /// Play the item on the device.  If the item is already playing then test 
        /// whether play can be resumed
        /// </summary>
        /// <param name="item">device play list item</param>
        /// <returns>true for successful play</returns>
        public bool Play(PlayListItem item)
        {
            // The probe and re-subscription come before lazy Init; any exception here, including
            // one from a null item, makes Play return false.
            try
            {
                VerifyDeviceAccessible();
                FileLogger.Instance.Log(LogLevel.OFF, "DEV (TEST LOG) ===== RendererControl.Play ReattachEvents START");
                ReattachEvents(renderer, item.LibraryContainer.Server);
                FileLogger.Instance.Log(LogLevel.OFF, "DEV (TEST LOG) ===== RendererControl.Play ReattachEvents END");
            }
            catch
            {
                return false;
            }
            if (!isInit)
            {
                FileLogger.Instance.Log(LogLevel.OFF, "DEV (TEST LOG) ===== RendererControl.Play Init START");
                Init(renderer, item.LibraryContainer.Server);
                FileLogger.Instance.Log(LogLevel.OFF, "DEV (TEST LOG) ===== RendererControl.Play Init END");
            }
            if (!isInit)
            {
                return false;
            }

            try
            {
                // The same item asked to play again while paused resumes from its position instead
                // of being reloaded; any other item replaces currentItem and goes through the full
                // load below.
                if (CanResume && item == currentItem)
                {
                    return Resume(item);
                }

                currentItem = item;

                string metadata = string.Empty;
                uint cReturned = 0;
                uint total = 0;
                uint updateId = 0;

                try
                {
                    // The cached metadata is cleared, then a fresh BrowseMetadata result for the
                    // item id is requested, one entry from index 0; if the browse fails the
                    // metadata becomes empty and is stored and sent to the device that way.
                    metadata = item.LibraryContainer.Metadata;
                    item.LibraryContainer.Metadata = null;
                    ContentDirectory contentDirectory = item.LibraryContainer.Server.GetContentDirectory();

                    /// Browse a ContentDirectory object (i.e. container or item) and retrieves information about the object.
                    ((IUPnPService_ContentDirectory1)contentDirectory).Browse(item.LibraryContainer.Id, "BrowseMetadata", "*", 0, 1, String.Empty,
                        ref metadata, ref cReturned, ref total, ref updateId);
                }
                catch
                {
                    metadata = string.Empty;
                }

                item.LibraryContainer.Metadata = metadata;
                item.LibraryContainer.ResetResourceItems();

                Resolution selectedResolution = renderer.ResolutionSelector.GetBestResolution(
                    renderer, item);

                String resURL = selectedResolution.Url.OriginalString.Replace("//127.0.0.1", "//"
                    + item.LibraryContainer.Server.IPAddress.ToString());

                Logger.Log(LogLevel.DEBUG, "Final Selected Resolution {0}\n", selectedResolution.ToString());

                try
                {
                    lastProtocol = selectedResolution.Protocol;

                    // A connection is prepared only when none exists, using the chosen protocol;
                    // an existing connection is reused even if it was prepared for another
                    // protocol.
                    if (connID < 0)
                    {
                        /// Establishes a connection between two AVTransport objects.
                        connectionManager.PrepareForConnection(selectedResolution.Protocol,
                                                               String.Empty, 0,
                                                               "Input", ref connID,
                                                               ref transportInstanceId,
                                                               ref rendererInstanceId);
                    }

                    if (!eventsAttached)
                    {
                        rendererClass.Advise(rendererInstanceId, this);
                        transport.Advise(transportInstanceId, this);

                        eventsAttached = true;
                    }

                    try
                    {
                        // Any current playback is stopped before the new URI is loaded; a failed
                        // stop is logged and loading goes on.
                        if (CanStop)
                            transport.Stop((uint)transportInstanceId);
                    }
                    catch (SystemException exc)
                    {
                        Logger.Log(LogLevel.OFF, "Play error", exc);
                    }

                    try
                    {
                        FileLogger.Instance.Log(LogLevel.OFF, "RendererControl Play :: renderer.NetworkInterfaceAddress != null ");

                        // Loopback hosts inside the DIDL-Lite metadata are rewritten in the same
                        // way as the URL.
                        String retMetadata = metadata.Replace("//127.0.0.1", "//" + item.LibraryContainer.Server.IPAddress.ToString());
                        resURL = resURL.Replace("//127.0.0.1", "//" + item.LibraryContainer.Server.IPAddress.ToString());

                        FileLogger.Instance.Log(LogLevel.OFF, "RendererControl Play :: retResNative :: " + resURL);

                        transport.SetAVTransportURI((uint)transportInstanceId,
                            resURL,
                            retMetadata);
                    }
                    catch (Exception e)
                    {
                        // If the device rejects the URI together with its metadata, the same URI
                        // is set again with empty metadata; a second failure reaches the outer
                        // catch and Play returns false.
                        Logger.Log(LogLevel.OFF, e.ToString());
                        Logger.Log(LogLevel.OFF, "SetAVTransportURI {0}", Helper.UrlCleanup(selectedResolution.Url));

                        resURL = resURL.Replace("//127.0.0.1", "//" + item.LibraryContainer.Server.IPAddress.ToString());
                        FileLogger.Instance.Log(LogLevel.OFF, "RendererControl Play :: retResNative :: " + resURL);

                        transport.SetAVTransportURI((uint)transportInstanceId,
                            resURL,
                            String.Empty);
                    }

                    // The chosen resolution's duration is kept as the fallback for
                    // GetCurrentTrackPosition; play then starts at speed "1", normal speed.
                    currentTrackDuration = selectedResolution.Duration;
                    transport.Play((uint)transportInstanceId, "1");
                    return true;
                }
                catch (SystemException exc)
                {
                    Logger.Log(LogLevel.OFF, "Play error", exc);
                }
            }
            catch (SystemException exception2)
            {
                Logger.Log(LogLevel.OFF, "Play error", exception2);
            }
            return false;
        }

        /// <summary>
        /// Pause playback on the device
        /// </summary>
        /// <param name="item">device play list item</param>
        /// <returns>true for successful pause</returns>
        public bool Pause(PlayListItem item)
        {
            // Follows the same probe, re-subscribe and lazy Init order as Play; because a failed
            // probe resets transportInstanceId, a connection is prepared again with the last
            // protocol when needed.
            try
            {
                VerifyDeviceAccessible();
                ReattachEvents(renderer, item.LibraryContainer.Server);
            }
            catch
            {
                return false;
            }
            if (!isInit)
                Init(renderer, item.LibraryContainer.Server);
            if (!isInit)
                return false;

            if (CanPause)
            {
                try
                {
                    if (transportInstanceId == -1)
                        connectionManager.PrepareForConnection(lastProtocol, string.Empty, 0, "Input", ref connID, ref transportInstanceId, ref rendererInstanceId);
                    transport.Pause((uint)transportInstanceId);
                    return true;
                }
                catch (SystemException exc)
                {
                    Logger.Log(LogLevel.OFF, "Pause error", exc);
                }
            }
            return false;
        }

        /// <summary>
        /// Stop playback of media on the device
        /// </summary>
        /// <param name="item">device play list item</param>
        /// <returns>true for succesful stop</returns>
        public bool Stop(PlayListItem item)
        {
            try
            {
                VerifyDeviceAccessible();
                ReattachEvents(renderer, item.LibraryContainer.Server);
            }
            catch
            {
                return false;
            }
            if (!isInit)
                Init(renderer, item.LibraryContainer.Server);
            if (!isInit)
                return false;

            try
            {
                // A connection is prepared again with the last protocol if a failed probe reset
                // the transport id.
                if (transportInstanceId == -1)
                    connectionManager.PrepareForConnection(lastProtocol, string.Empty, 0, "Input", ref connID, ref transportInstanceId, ref rendererInstanceId);
                transport.Stop((uint)transportInstanceId);

				// Both subscriptions are dropped here. connID returns to -1 so the next
				// ReattachEvents prepares a new connection, while transportInstanceId is kept.
				if (eventsAttached)//if not unAdvise the events it will be not deleted by the GC because the device COM object will be hold in the stack
                {
                    connID = -1;
                    rendererClass.Unadvise(rendererInstanceId, this);
                    transport.Unadvise(transportInstanceId, this);
                    eventsAttached = false;
                }
                return true;
            }
            catch (SystemException exc)
            {
                Logger.Log(LogLevel.OFF, "Stop", exc);
            }
            return false;
        }

        /// <summary>
        /// Stop playback of media on the device
        /// </summary>
        /// <returns>true for succesful stop</returns>
        public bool Stop()
        {
            // Without an item this overload cannot run Init or ReattachEvents, so it returns false
            // before the first initialisation; otherwise it matches Stop(item), including dropping
            // both subscriptions.
            try
            {
                VerifyDeviceAccessible();
            }
            catch
            {
                return false;
            }
            if (!isInit)
            {
                return false;
            }
            try
            {
                if (transportInstanceId == -1)
                    connectionManager.PrepareForConnection(lastProtocol, string.Empty, 0, "Input", ref connID, ref transportInstanceId, ref rendererInstanceId);
                transport.Stop((uint)transportInstanceId);

				if (eventsAttached)//if not unAdvise the events it will be not deleted by the GC because the device COM object will be hold in the stack
                {
                    connID = -1;
                    rendererClass.Unadvise(rendererInstanceId, this);
                    transport.Unadvise(transportInstanceId, this);
                    eventsAttached = false;
                }
                return true;
            }
            catch (SystemException exc)
            {
                Logger.Log(LogLevel.OFF, "Stop", exc);
            }
            return false;
        }

        /// <summary>
        /// Resume playback of media on the device
        /// </summary>
        /// <param name="item">device play list item</param>
        /// <returns>true for succesful resume</returns>
        public bool Resume(PlayListItem item)
        {
            // Unlike the other operations, Init runs before the probe here.
            if (!isInit)
                Init(renderer, item.LibraryContainer.Server);
            if (!isInit)
                return false;

            try
            {
                VerifyDeviceAccessible();
                ReattachEvents(renderer, item.LibraryContainer.Server);
            }
            catch
            {
                return false;
            }
            if (CanResume)
            {
                try
                {
                    // The returned position is not used; the call re-checks the state and
                    // re-subscribes if needed before play restarts at normal speed.
                    GetCurrentTrackPosition(item);

                    transport.Play((uint)transportInstanceId, "1");
                    return true;
                }
                catch (SystemException exc)
                {
                    Logger.Log(LogLevel.OFF, "Resume error", exc);
                }
            }
            return false;
        }

        /// <summary>
        /// Seek to the relative time position on the device
        /// </summary>
        /// <param name="item">device play list item</param>
        /// <param name="position">timespan representing the required position</param>
        /// <returns>true for successful seek</returns>
        public bool Seek(PlayListItem item, TimeSpan position)
        {
            // Seek never initialises; it returns false until another operation has run Init.
            if (isInit)
            {
                try
                {
                    VerifyDeviceAccessible();
                    ReattachEvents(renderer, item.LibraryContainer.Server);
                }
                catch
                {
                    return false;
                }
                try
                {
                    UInt32 NrTracks = 0;
                    string MediaDuration = String.Empty;
                    string CurrentURI = String.Empty, CurrentURIMetaData = String.Empty;
                    string NextURI = String.Empty, NextURIMetaData = String.Empty, PlayMedium = String.Empty;
                    string RecordMedium = String.Empty, WriteStatus = String.Empty;

                    transport.GetMediaInfo((uint)transportInstanceId,
                        ref NrTracks,
                        ref MediaDuration,
                        ref CurrentURI,
                        ref CurrentURIMetaData,
                        ref NextURI,
                        ref NextURIMetaData,
                        ref PlayMedium,
                        ref RecordMedium,
                        ref WriteStatus);

                    /// It gets the duration of the track 
                    TimeSpan mediaDuration;
                    // A missing or zero media duration is still accepted if the position query
                    // reports a non-zero track duration; otherwise the seek is refused.
                    if (!TimeSpan.TryParse(MediaDuration, out mediaDuration) || mediaDuration.TotalSeconds == 0)
                        if (GetCurrentTrackPosition(item).Duration.TotalSeconds == 0)
                            return false;

                    PlayState playState = GetCurrentState();

                    if ((playState == PlayState.Play) ||
                        (playState == PlayState.Transitioning) ||
                        (playState == PlayState.Pause))
                    {
                        string CurrentCaps = string.Empty;
                        // With waitTime starting at 1 the loop body runs once: one action query,
                        // then one 500 ms pause if Seek is absent, after which the check below
                        // decides.
                        int waitTime = 1;

                        while (waitTime-- > 0)
                        {
                            transport.GetCurrentTransportActions((uint)transportInstanceId,
                                ref CurrentCaps);
                            if (CurrentCaps.Contains("Seek"))
                                break;
                            Thread.Sleep(500);
                        }

                        // The REL_TIME target is built as HH:MM:SS from Hours, Minutes and
                        // Seconds, so 1:02:05.7 becomes 01:02:05; the Days part and fractions of a
                        // second are dropped.
                        if (CurrentCaps.Contains("Seek"))
                        {
                            /// Get current position
                            PlayListItemPosition currentPos = GetCurrentTrackPosition(item);

                            /// Only seek to a position inside the track
                            if (position < currentPos.Duration)
                            {
                                /// Using REL_TIME, i.e. the position relative to the start of the track
                                transport.Seek((uint)transportInstanceId, "REL_TIME",
                                    String.Format("{0:D2}:{1:D2}:{2:D2}", position.Hours, position.Minutes, position.Seconds));
                                return true;
                            }
                        }
                    }
                }
                catch (SystemException se) { Logger.Log(LogLevel.OFF, "Seek error", se); }
            }
            return false;
        }

        /// <summary>
        /// If our connection does not exist, create one and assign instance passed in 
        /// to AV tranport
        /// </summary>
        /// <param name="renderer">object of renderer</param>
        /// <param name="server">object of current media server</param>
        private void Init(Renderer renderer, Server server)
        {
            // Builds a fresh connection manager, rendering control and transport and wires them to
            // the renderer and server devices through connectionManager.Init; isInit becomes true
            // only if that succeeds. On failure all three objects are released and set to null,
            // isInit stays false, and each caller checks isInit afterwards to give up.
            try
            {
                if (!disposed)
                {
                    connectionManager = new AVConnectionManagerClass();
                    rendererClass = new RenderingControlClass();
                    AVTransportClass avtransport = new AVTransportClass();
                    transport = new TransportHelper(avtransport);

                    /// Initializes the services objects.
                    ///   Must be called once, after creating a new AVConnectionManager.
                    connectionManager.Init((IUPnPDevice)renderer.InternalDevice, (IUPnPDevice)server.InternalDevice, (IAVTransportInit)avtransport, (IRenderingControlInit)rendererClass);

                    isInit = true;
                }
            }
            catch (SystemException e)
            {
                Logger.Log(LogLevel.OFF, "Init error: ", e);
                if (transport != null)
                    Marshal.ReleaseComObject(transport.Transport);
                if (rendererClass != null)
                    Marshal.ReleaseComObject(rendererClass);
                if (connectionManager != null)
                    Marshal.ReleaseComObject(connectionManager);
                transport = null;
                rendererClass = null;
                connectionManager = null;
            }
        }

        /// <summary>
        /// Re-establish the connection and the event subscriptions if they were dropped
        /// </summary>
        /// <param name="renderer">object of renderer</param>
        /// <param name="server">object of current media server</param>
        private void ReattachEvents(Renderer renderer, Server server)
        {
            Logger.Log(LogLevel.DEBUG, "ReattachEvents");
            // Does nothing when already subscribed or not initialised. Without a connection it
            // first rebuilds the service objects if connectionManager is null, returning quietly
            // if their Init fails, then prepares a connection with the last protocol. It then
            // subscribes both services and pushes the refreshed state and actions to the renderer;
            // an exception from any step reaches the caller, which returns false.
            if (!eventsAttached && isInit)
            {
                if (connID < 0)
                {
                    if (connectionManager == null)
                    {
                        connectionManager = new AVConnectionManagerClass();
                        rendererClass = new RenderingControlClass();
                        AVTransportClass avtransport = new AVTransportClass();
                        transport = new TransportHelper(avtransport);
                        try
                        {
                            /// Initializes the services objects. 
                            connectionManager.Init((IUPnPDevice)renderer.InternalDevice, (IUPnPDevice)server.InternalDevice, (IAVTransportInit)avtransport, (IRenderingControlInit)rendererClass);
                        }
                        catch
                        {
                            if (connectionManager != null)
                                Marshal.ReleaseComObject(connectionManager);
                            return;
                        }
                    }
                    /// Establishes a connection between two AVTransport objects.
                    connectionManager.PrepareForConnection(lastProtocol, string.Empty, 0, "Input", ref connID, ref transportInstanceId, ref rendererInstanceId);
                }
                rendererClass.Advise(rendererInstanceId, this);
                transport.Advise(transportInstanceId, this);

                GetStateFromRenderer();
                this.renderer.Update("TransportState", currentState);

                transport.GetCurrentTransportActions((uint)transportInstanceId, ref currentActions);
                this.renderer.Update("TransportActions", currentActions);

                // Set last, so a failure above leaves eventsAttached false and the next call runs
                // the whole sequence again.
                eventsAttached = true;
            }
        }

        /// <summary>
        /// Reduces a DIDL-Lite result to the res elements whose protocolInfo exactly equals the
        /// Protocol of one of allowedResolutions, and removes the refID attribute from the first
        /// item. For example, a res with http-get:*:audio/mpeg:* survives only if some allowed
        /// resolution has that exact string, and an empty list removes every res. Any failure, such
        /// as unparsable XML, no item element or a res without protocolInfo, leaves Result
        /// unchanged.
        /// </summary>
        private static void SanitizeMetadata(ref string Result, IList<Resolution> allowedResolutions)
        {
            try
            {
                XDocument xml = XDocument.Parse(Result);
                XmlNamespaceManager nsManager = new XmlNamespaceManager(new NameTable());
                nsManager.AddNamespace("def", "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/");

                /* Some equipment selects the wrong resource in the metadata; this basic metadata
                 * can be used because the protocolinfo has already been replaced in PrepareForConnection if the resources are good.
                */
                XNamespace upnpXmlNs = "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/";

                XElement myElement = xml.Root.Element(upnpXmlNs + "item");

                if (myElement.Attribute("refID") != null)
                    myElement.Attribute("refID").Remove();

                //remove res that are not chosen
                IList<XElement> itms = new List<XElement>();
                // Matches are copied to a list first because removing elements while the XPath
                // query is still being enumerated would disturb that enumeration.
                foreach (XElement item in xml.XPathSelectElements("/def:DIDL-Lite/def:item/def:res", nsManager))
                {
                    itms.Add(item);
                }

                foreach (XElement item in itms)
                {
                    bool keep = false;
                    foreach (Resolution r in allowedResolutions)
                    {
                        if (r.Protocol == item.Attribute("protocolInfo").Value)
                        {
                            keep = true;
                            break;
                        }
                    }
                    if (!keep)
                        item.Remove();
                }

                // Result is replaced only after every step has succeeded; SaveOptions.None writes
                // the XML indented.
                Result = xml.ToString(SaveOptions.None);
            }
            catch
            {

            }
        }

        #region IDispose Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the transport, rendering control and connection manager COM objects once, then
        /// marks the instance disposed and uninitialised. The disposing flag does not change what
        /// is released, so the finalizer takes the same path. Event subscriptions are not removed
        /// here.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (transport != null)
                    Marshal.ReleaseComObject(transport.Transport);
                if (rendererClass != null)
                    Marshal.ReleaseComObject(rendererClass);
                if (connectionManager != null)
                    Marshal.ReleaseComObject(connectionManager);
                transport = null;
                rendererClass = null;
                connectionManager = null;
                disposed = true;
				isInit = false;
            }
        }

        ~RendererControl()
        {
            // Releases the COM objects unless Dispose has already run.
            Dispose(false);
        }


        #endregion

        #region IEventSink Members

        public void OnStateChangedLong(string pszStateVariableName, int nValue)
        {

            // Numeric event values are turned into strings so every callback shares StateChanged;
            // the channel variant below ignores its channel argument.
            StateChanged(pszStateVariableName, nValue.ToString());
 
        }

        public void OnStateChangedLongWithChannel(string pszStateVariableName, string pszChannel, int nValue)
        {

            StateChanged(pszStateVariableName, nValue.ToString());
 
        }
        public void OnStateChangedString(string pszStateVariableName, string pszValue)
        {

            StateChanged(pszStateVariableName, pszValue);
 
        }

        private void transportState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Raised by the moderated sink, not directly by the device callback.
            renderer.Update("TransportState", transportState.Value);
        }

        private void transportActions_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            renderer.Update("CurrentTransportActions", transportActions.Value);
        }

        /// <summary>
        /// Variable names are matched case-insensitively. TransportState and
        /// CurrentTransportActions go through the moderated sinks; TransportStatus, Mute and Volume
        /// go straight to the renderer, and any other variable is dropped. Nothing is forwarded
        /// while renderer is null.
        /// </summary>
        private void StateChanged(string message, string value)
        {
            if (renderer != null)
            {
                if (message.Equals("TransportState", StringComparison.OrdinalIgnoreCase))
                {
                    transportState.SetValue(value);
                }
                else if (message.Equals("TransportStatus", StringComparison.OrdinalIgnoreCase))
                {
                    // Logs the last moderated transport state, not the incoming status value.
                    Logger.Log(LogLevel.DEBUG, String.Format("StateChanged {0}", transportState.Value));
                    renderer.Update("TransportStatus", value);
                }
                else if (message.Equals("CurrentTransportActions", StringComparison.OrdinalIgnoreCase))
                {
                    transportActions.SetValue(value);
                }
                else if (message.Equals("Mute", StringComparison.OrdinalIgnoreCase))
                {
                    renderer.Update("Mute", value);
                }
                else if (message.Equals("Volume", StringComparison.OrdinalIgnoreCase))
                {
                    renderer.Update("Volume", value);
                }
            }
        }
        #endregion
    }
    #endregion
}
