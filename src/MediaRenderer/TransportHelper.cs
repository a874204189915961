/*
 * Implements the AVTransport interface by forwarding every member to a wrapped AVTransportClass,
 * adding logging and error handling. Most actions log their name and arguments through LogAction,
 * forward the call, and catch any exception, logging it at CRITICAL and returning normally, so the
 * caller cannot tell a failed call from a successful one. On such a failure the ref arguments hold
 * whatever they held when the exception was thrown; only GetCurrentTransportActions puts in a
 * fallback. Event subscription with IUPnPEventSink, Pause, Play and all property getters have no
 * catch and let exceptions reach the caller.
 */
using System;
using System.Text;
using System.ComponentModel;
using UPNPAVTOOLKITlib;
using DMCStack.Utils;

namespace DMCStack.MediaRenderer
{
    class TransportHelper : UPNPAVTOOLKITlib.AVTransport
    {
        #region Fields

        /// <summary>
        /// The wrapped service; it is also exposed through Transport, and calls made on that bypass
        /// this class's logging and catching.
        /// </summary>
        private AVTransportClass _transport;

        #endregion

        #region Properties

        public AVTransportClass Transport { get { return _transport; } }

        private ILog logger;

        public static bool LoggingOn { get; set; }

        #endregion

        #region "Constructors"

        /// <summary>
        /// The transport must be non-null, since every member dereferences it with no check.
        /// </summary>
        public TransportHelper(AVTransportClass transport)
        {
            _transport = transport;
            logger = FileLogger.Instance;
        }

        #endregion

        #region IUPnPService_AVTransport1 Members

        /// <summary>
        /// Instance-based subscription; failures are logged and swallowed, so the caller cannot
        /// tell whether the subscription took effect.
        /// </summary>
        public void Advise(int InstanceID, IEventSink2 pSubscriber)
        {
			try
			{
				LogAction("Advise", InstanceID, pSubscriber);
				_transport.Advise(InstanceID, pSubscriber);
			}
			catch(Exception ex)
			{
				FileLogger.Instance.Log(LogLevel.CRITICAL, "TransportHelper Advise Exception : " + ex);
			}
        }
        public void Unadvise(int InstanceID, IEventSink2 pSubscriber)
        {
			try
			{
				LogAction("Unadvise", InstanceID, pSubscriber);
				_transport.Unadvise(InstanceID, pSubscriber);
			}
			catch(Exception ex)
			{
				FileLogger.Instance.Log(LogLevel.CRITICAL, "TransportHelper Unadvise Exception : " + ex);
			}
        }
        /// <summary>
        /// Unlike the InstanceID overloads, the IUPnPEventSink pair has no catch, so subscription
        /// errors reach the caller.
        /// </summary>
        public void Advise(IUPnPEventSink pesSubscriber)
        {
            LogAction("Advise");
			_transport.Advise(pesSubscriber);
        }
        public void Unadvise(IUPnPEventSink pesSubscriber)
        {
            LogAction("Unadvise");
			_transport.Unadvise(pesSubscriber);
        }
        /// <summary>
        /// Getters that call LogAction write an INFO line on every read, so polling them adds to
        /// the log each time; the other getters forward silently.
        /// </summary>
        public string AVTransportURI
        {
            get
            {
                LogAction("AVTransportURI");
                return _transport.AVTransportURI;
            }
        }
        public string AVTransportURIMetaData
        {
            get
            {
                LogAction("AVTransportURIMetaData");
                return _transport.AVTransportURIMetaData;
            }
        }
        public uint A_ARG_TYPE_InstanceID
        {
            get
            {
                LogAction("A_ARG_TYPE_InstanceID");
                return _transport.A_ARG_TYPE_InstanceID;
            }
        }
        public string A_ARG_TYPE_SeekMode
        {
            get
            {
                LogAction("A_ARG_TYPE_SeekMode");
                return _transport.A_ARG_TYPE_SeekMode;
            }
        }
        public string A_ARG_TYPE_SeekTarget
        {
            get
            {
                LogAction("A_ARG_TYPE_SeekTarget");
                return _transport.A_ARG_TYPE_SeekTarget;
            }
        }
        /// <summary>
        /// Position and duration getters such as this one forward without logging, so frequent
        /// polling leaves no trace in the log.
        /// </summary>
        public int AbsoluteCounterPosition
        {
            get
            {
                return _transport.AbsoluteCounterPosition;
            }
        }
        public string AbsoluteTimePosition
        {
            get
            {
                return _transport.AbsoluteTimePosition;
            }
        }
        public string CurrentMediaDuration
        {
            get
            {
                return _transport.CurrentMediaDuration;
            }
        }
        public string CurrentPlayMode
        {
            get
            {
                return _transport.CurrentPlayMode;
            }
        }
        public string CurrentRecordQualityMode
        {
            get
            {
                return _transport.CurrentRecordQualityMode;
            }
        }
        public uint CurrentTrack
        {
            get
            {
                return _transport.CurrentTrack;
            }
        }
        public string CurrentTrackDuration
        {
            get
            {
                return _transport.CurrentTrackDuration;
            }
        }
        public string CurrentTrackMetaData
        {
            get
            {
                return _transport.CurrentTrackMetaData;
            }
        }
        public string CurrentTrackURI
        {
            get { return _transport.CurrentTrackURI; }
        }
        public string CurrentTransportActions
        {
            get
            {
                return _transport.CurrentTransportActions;
            }
        }
		
        public void GetCurrentTransportActions(uint InstanceID, ref string pActions)
        {
			try
			{
			    // A null pActions becomes empty before it is logged and forwarded.
			    if (pActions == null) pActions = string.Empty;
				LogAction("GetCurrentTransportActions", InstanceID, pActions);
				_transport.GetCurrentTransportActions(InstanceID, ref pActions);
			}catch(Exception ex)
			{
				// After a failure the caller receives Play,Seek,X_DLNA_SeekTime as the action
				// list, so play and seeking still appear offered even though the renderer could
				// not be asked.
				pActions = "Play,Seek,X_DLNA_SeekTime";
				FileLogger.Instance.Log(LogLevel.CRITICAL, "TransportHelper GetCurrentTransportActions Exception : " + ex);
			}
        }
        public void GetDeviceCapabilities(uint InstanceID, ref string pPlayMedia, ref string pRecMedia, ref string pRecQualityModes)
        {
			try
			{
				// Logs the three capability strings but not InstanceID.
				LogAction("GetDeviceCapabilities", pPlayMedia, pRecMedia, pRecQualityModes);
				_transport.GetDeviceCapabilities(InstanceID, ref pPlayMedia, ref pRecMedia, ref pRecQualityModes);	
			}
			catch(Exception ex)
			{
				FileLogger.Instance.Log(LogLevel.CRITICAL, "TransportHelper GetDeviceCapabilities Exception : " + ex);
			}
        }
        public void GetMediaInfo(uint InstanceID, ref uint pNrTracks, ref string pMediaDuration, ref string pCurrentURI, ref string pCurrentURIMetaData, ref string pNextURI, ref string pNextURIMetaData, ref string pPlayMedium, ref string pRecordMedium, ref string pWriteStatus)
        {
			try
			{
				// The ref values are logged before the call, so the log shows what the caller
				// passed in, not what the renderer returned.
				LogAction("GetMediaInfo", InstanceID, pNrTracks, pMediaDuration, pCurrentURI, pCurrentURIMetaData, pNextURI, pNextURIMetaData, pPlayMedium, pRecordMedium, pWriteStatus);
				_transport.GetMediaInfo(InstanceID, ref pNrTracks, ref pMediaDuration, ref pCurrentURI, ref pCurrentURIMetaData, ref pNextURI, ref pNextURIMetaData, ref pPlayMedium, ref pRecordMedium, ref pWriteStatus);
			}
			catch(Exception ex)
			{
				FileLogger.Instance.Log(LogLevel.CRITICAL, "TransportHelper GetMediaInfo Exception : " + ex);
			}
        }
        public void GetPositionInfo(uint InstanceID, ref uint pTrack, ref string pTrackDuration, ref string pTrackMetaData, ref string pTrackURI, ref string pRelTime, ref string pAbsTime, ref int pRelCount, ref int pAbsCount)
        {
			try
			{
				LogAction("GetPositionInfo", InstanceID, pTrack, pTrackDuration, pTrackMetaData, pTrackURI, pRelTime, pAbsTime, pRelCount, pAbsCount);
				_transport.GetPositionInfo(InstanceID, ref pTrack, ref pTrackDuration, ref pTrackMetaData, ref pTrackURI, ref pRelTime, ref pAbsTime, ref pRelCount, ref pAbsCount);
			}
			catch(Exception ex)
			{
				FileLogger.Instance.Log(LogLevel.CRITICAL, "TransportHelper GetPositionInfo Exception : " + ex);
			}
        }
        /// <summary>
        /// On failure the state strings keep what the caller passed in, so initialising them to
        /// values the caller can recognise shows that no answer came back.
        /// </summary>
        public void GetTransportInfo(uint InstanceID, ref string pCurrentTransportState, ref string pCurrentTransportStatus, ref string pCurrentSpeed)
        {
			try
			{
				LogAction("GetTransportInfo", InstanceID, pCurrentTransportState, pCurrentTransportStatus, pCurrentSpeed);
				_transport.GetTransportInfo(InstanceID, ref pCurrentTransportState, ref pCurrentTransportStatus, ref pCurrentSpeed);
			}
			catch(Exception ex)
			{
				FileLogger.Instance.Log(LogLevel.CRITICAL, "TransportHelper GetTransportInfo Exception : " + ex);
			}
        }
        public void GetTransportSettings(uint InstanceID, ref string pPlayMode, ref string pRecQualityMode)
        {
			try
			{
				LogAction("GetTransportSettings", InstanceID, pPlayMode, pRecQualityMode);
				_transport.GetTransportSettings(InstanceID, ref pPlayMode, ref pRecQualityMode);
			}
			catch(Exception ex)
			{
				FileLogger.Instance.Log(LogLevel.CRITICAL, "TransportHelper GetTransportSettings Exception : " + ex);
			}
        }
        public string LastChange
        {
            get
            {
                LogAction("LastChange");
                return _transport.LastChange;
            }
        }
        public void Next(uint InstanceID)
        {
			try
			{
				// Logged only after the call returns, so a failed Next shows up only in the
				// CRITICAL exception line.
				_transport.Next(InstanceID);
				LogAction("Next", InstanceID);
			}catch(Exception ex)
			{
				FileLogger.Instance.Log(LogLevel.CRITICAL, "TransportHelper Next Exception : " + ex);
			}
        }
        public string NextAVTransportURI
        {
            get
            {
                LogAction("NextAVTransportURI");
                return _transport.NextAVTransportURI;
            }
        }
        public string NextAVTransportURIMetaData
        {
            get
            {
                LogAction("NextAVTransportURIMetaData");
                return _transport.NextAVTransportURIMetaData;
            }
        }
        public uint NumberOfTracks
        {
            get
            {
                LogAction("NumberOfTracks");
                return _transport.NumberOfTracks;
            }
        }
        public void Pause(uint InstanceID)
        {
			// There is no catch here: a failure reaches the caller and, because logging follows
			// the call, is never logged as an action.
			_transport.Pause(InstanceID);
            LogAction("Pause", InstanceID);
        }
        public void Play(uint InstanceID, string Speed)
        {
				// Neither logged nor caught; exceptions from Play reach the caller, unlike those
				// from Stop and Seek.
				_transport.Play(InstanceID, Speed);
        }
        public string PlaybackStorageMedium
        {
            get
            {
                return _transport.PlaybackStorageMedium;
            }
        }
        public string PossiblePlaybackStorageMedia
        {
            get
            {
                return _transport.PossiblePlaybackStorageMedia;
            }
        }
        public string PossibleRecordQualityModes
        {
            get
            {
                return _transport.PossibleRecordQualityModes;
            }
        }
        public string PossibleRecordStorageMedia
        {
            get
            {
                return _transport.PossibleRecordStorageMedia;
            }
        }
        public void Previous(uint InstanceID)
        {
			try
			{
				// As with Next, only a successful call is logged as an action.
				_transport.Previous(InstanceID);
				LogAction("Previous", InstanceID);
			}catch(Exception ex)
			{
				FileLogger.Instance.Log(LogLevel.CRITICAL, "TransportHelper Previous Exception : " + ex);
			}
        }
        public void Record(uint InstanceID)
        {
			try
			{
				// Failures are caught, but the action itself is never logged.
				_transport.Record(InstanceID);
			}catch(Exception ex)
			{
				FileLogger.Instance.Log(LogLevel.CRITICAL, "TransportHelper Record Exception : " + ex);
			}
        }
        public string RecordMediumWriteStatus
        {
            get
            {
                return _transport.RecordMediumWriteStatus;
            }
        }
        public string RecordStorageMedium
        {
            get
            {
                return _transport.RecordStorageMedium;
            }
        }
        public int RelativeCounterPosition
        {
            get
            {
                return _transport.RelativeCounterPosition;
            }
        }
        public string RelativeTimePosition
        {
            get
            {
                return _transport.RelativeTimePosition;
            }
        }
        public void Seek(uint InstanceID, string Unit, string Target)
        {
			try
			{
				// Failures are swallowed, so a caller that needs to know whether the position
				// moved must read it back.
				LogAction("Seek", InstanceID, Unit, Target);
				_transport.Seek(InstanceID, Unit, Target);
			}catch(Exception ex)
			{
				FileLogger.Instance.Log(LogLevel.CRITICAL, "TransportHelper Seek Exception : " + ex);
			}
        }
        /// <summary>
        /// A failure here is only logged, so a following Play call is made with no sign that the
        /// URI was not set.
        /// </summary>
        public void SetAVTransportURI(uint InstanceID, string CurrentURI, string CurrentURIMetaData)
        {
			try
			{
				LogAction("SetAVTransportURI", InstanceID, CurrentURI, CurrentURIMetaData);
				_transport.SetAVTransportURI(InstanceID, CurrentURI, CurrentURIMetaData);
			}catch(Exception ex)
			{
				FileLogger.Instance.Log(LogLevel.CRITICAL, "TransportHelper SetAVTransportURI Exception : " + ex);
			}
        }
        public void SetNextAVTransportURI(uint InstanceID, string NextURI, string NextURIMetaData)
        {
			try
			{
				LogAction("SetNextAVTransportURI", InstanceID, NextURI, NextURIMetaData);
				// Failures are only logged, so the caller gets no sign that the renderer did not
				// accept the next item.
				_transport.SetNextAVTransportURI(InstanceID, NextURI, NextURIMetaData);
			}
			catch(Exception ex)
			{
				FileLogger.Instance.Log(LogLevel.CRITICAL, "TransportHelper SetNextAVTransportURI Exception : " + ex);
			}
        }
        public void SetPlayMode(uint InstanceID, string NewPlayMode)
        {
			try
			{
				LogAction("SetPlayMode", InstanceID, NewPlayMode);
				_transport.SetPlayMode(InstanceID, NewPlayMode);
			}catch(Exception ex)
			{
				FileLogger.Instance.Log(LogLevel.CRITICAL, "TransportHelper SetPlayMode Exception : " + ex);
			}
        }
        public void SetRecordQualityMode(uint InstanceID, string NewRecordQualityMode)
        {
			try
			{
				// Only InstanceID is logged, not the new mode.
				LogAction("SetRecordQualityMode", InstanceID);
				_transport.SetRecordQualityMode(InstanceID, NewRecordQualityMode);
			}
			catch(Exception ex)
			{
				FileLogger.Instance.Log(LogLevel.CRITICAL, "TransportHelper SetRecordQualityMode Exception : " + ex);
			}
        }
        public void Stop(uint InstanceID)
        {
			try
			{
				LogAction("Stop", InstanceID);
				// Logged before forwarding, so the action line appears even when Stop then fails.
				_transport.Stop(InstanceID);
			}catch(Exception ex)
			{
				FileLogger.Instance.Log(LogLevel.CRITICAL, "TransportHelper Stop Exception : " + ex);
			}
        }
        public string TransportPlaySpeed
        {
            get
            {
                return _transport.TransportPlaySpeed;
            }
        }
        public string TransportState
        {
            get
            {
                LogAction("TransportState");
                return _transport.TransportState;
            }
        }
        public string TransportStatus
        {
            get
            {
                LogAction("TransportStatus");
                return _transport.TransportStatus;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds an opening parenthesis, the current time, a comma and the action name, then
        /// appends each argument's ToString with no separator and a closing parenthesis, and logs
        /// the result at INFO. For example, LogAction("Seek", 0u, "REL_TIME", "0:01:00") gives
        /// (time,Seek0REL_TIME0:01:00). A null argument adds nothing to the text.
        /// </summary>
        private void LogAction(string action, params object[] args)
        {
            StringBuilder argsbuild = new StringBuilder();
            argsbuild.Append("(");
            argsbuild.Append(DateTime.Now + "," + action);
            foreach (object o in args)
            {
                argsbuild.Append(o);
                string arg = Convert.ToString(o);
                if (arg.Length > 10) arg = arg.Substring(0, 10);
            }
            argsbuild.Append(")");
            logger.Log(LogLevel.INFO, "Action: ", argsbuild.ToString());
        }

        private BackgroundWorker ThreadProc = new BackgroundWorker();

        #endregion
    }
}
