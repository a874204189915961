// Stand-in for the toolkit's AVTransport service client: the transport of a stand-in renderer,
// kept in its RendererState.
using System;
using System.Linq;
using System.Xml.Linq;

namespace UPNPAVTOOLKITlib
{
    public interface AVTransport
    {
        void Advise(int InstanceID, IEventSink2 pSubscriber);
        void Unadvise(int InstanceID, IEventSink2 pSubscriber);
        void Advise(IUPnPEventSink pesSubscriber);
        void Unadvise(IUPnPEventSink pesSubscriber);
        string AVTransportURI { get; }
        string AVTransportURIMetaData { get; }
        uint A_ARG_TYPE_InstanceID { get; }
        string A_ARG_TYPE_SeekMode { get; }
        string A_ARG_TYPE_SeekTarget { get; }
        int AbsoluteCounterPosition { get; }
        string AbsoluteTimePosition { get; }
        string CurrentMediaDuration { get; }
        string CurrentPlayMode { get; }
        string CurrentRecordQualityMode { get; }
        uint CurrentTrack { get; }
        string CurrentTrackDuration { get; }
        string CurrentTrackMetaData { get; }
        string CurrentTrackURI { get; }
        string CurrentTransportActions { get; }
        void GetCurrentTransportActions(uint InstanceID, ref string pActions);
        void GetDeviceCapabilities(uint InstanceID, ref string pPlayMedia, ref string pRecMedia, ref string pRecQualityModes);
        void GetMediaInfo(uint InstanceID, ref uint pNrTracks, ref string pMediaDuration, ref string pCurrentURI, ref string pCurrentURIMetaData, ref string pNextURI, ref string pNextURIMetaData, ref string pPlayMedium, ref string pRecordMedium, ref string pWriteStatus);
        void GetPositionInfo(uint InstanceID, ref uint pTrack, ref string pTrackDuration, ref string pTrackMetaData, ref string pTrackURI, ref string pRelTime, ref string pAbsTime, ref int pRelCount, ref int pAbsCount);
        void GetTransportInfo(uint InstanceID, ref string pCurrentTransportState, ref string pCurrentTransportStatus, ref string pCurrentSpeed);
        void GetTransportSettings(uint InstanceID, ref string pPlayMode, ref string pRecQualityMode);
        string LastChange { get; }
        void Next(uint InstanceID);
        string NextAVTransportURI { get; }
        string NextAVTransportURIMetaData { get; }
        uint NumberOfTracks { get; }
        void Pause(uint InstanceID);
        void Play(uint InstanceID, string Speed);
        string PlaybackStorageMedium { get; }
        string PossiblePlaybackStorageMedia { get; }
        string PossibleRecordQualityModes { get; }
        string PossibleRecordStorageMedia { get; }
        void Previous(uint InstanceID);
        void Record(uint InstanceID);
        string RecordMediumWriteStatus { get; }
        string RecordStorageMedium { get; }
        int RelativeCounterPosition { get; }
        string RelativeTimePosition { get; }
        void Seek(uint InstanceID, string Unit, string Target);
        void SetAVTransportURI(uint InstanceID, string CurrentURI, string CurrentURIMetaData);
        void SetNextAVTransportURI(uint InstanceID, string NextURI, string NextURIMetaData);
        void SetPlayMode(uint InstanceID, string NewPlayMode);
        void SetRecordQualityMode(uint InstanceID, string NewRecordQualityMode);
        void Stop(uint InstanceID);
        string TransportPlaySpeed { get; }
        string TransportState { get; }
        string TransportStatus { get; }
    }

    /// <summary>
    /// Every action here ignores InstanceID and acts on the renderer's single transport, whereas a
    /// renderer following the AVTransport standard answers an unknown InstanceID with error 718.
    /// </summary>
    public class AVTransportClass : RendererService, AVTransport, IAVTransportInit
    {
        private const string NotImplemented = "NOT_IMPLEMENTED";
        private const int CounterNotImplemented = int.MaxValue;

        private bool HasMedia
        {
            get { return Bound.CurrentState != "NO_MEDIA_PRESENT"; }
        }

        public void Advise(int InstanceID, IEventSink2 pSubscriber)
        {
            lock (Bound.Sync)
                State.TransportSinks.Add(pSubscriber);
        }

        public void Unadvise(int InstanceID, IEventSink2 pSubscriber)
        {
            lock (Bound.Sync)
                State.TransportSinks.Remove(pSubscriber);
        }

        public void Advise(IUPnPEventSink pesSubscriber)
        {
            lock (Bound.Sync)
                State.EventSinks.Add(pesSubscriber);
        }

        public void Unadvise(IUPnPEventSink pesSubscriber)
        {
            lock (Bound.Sync)
                State.EventSinks.Remove(pesSubscriber);
        }

        public string AVTransportURI { get { return Bound.URI; } }
        public string AVTransportURIMetaData { get { return Bound.MetaData; } }
        public uint A_ARG_TYPE_InstanceID { get { return 0; } }
        public string A_ARG_TYPE_SeekMode { get { return "REL_TIME"; } }
        public string A_ARG_TYPE_SeekTarget { get { return Bound.SeekTarget; } }
        public int AbsoluteCounterPosition { get { return CounterNotImplemented; } }
        public string AbsoluteTimePosition { get { return RelativeTimePosition; } }
        public string CurrentMediaDuration { get { return RendererState.Format(Bound.Duration); } }
        public string CurrentPlayMode { get { return "NORMAL"; } }
        public string CurrentRecordQualityMode { get { return NotImplemented; } }
        public uint CurrentTrack { get { return HasMedia ? 1u : 0u; } }
        public string CurrentTrackDuration { get { return CurrentMediaDuration; } }
        public string CurrentTrackMetaData { get { return Bound.MetaData; } }
        public string CurrentTrackURI { get { return Bound.URI; } }
        public string CurrentTransportActions { get { return Bound.Actions; } }
        /// <summary>
        /// Built on each read from the current state and holding only TransportState and
        /// CurrentTransportActions; a standard LastChange event carries whichever state variables
        /// changed.
        /// </summary>
        public string LastChange
        {
            get
            {
                XNamespace avt = "urn:schemas-upnp-org:metadata-1-0/AVT/";
                return new XElement(avt + "Event", new XElement(avt + "InstanceID", new XAttribute("val", 0),
                    new XElement(avt + "TransportState", new XAttribute("val", TransportState)),
                    new XElement(avt + "CurrentTransportActions", new XAttribute("val", CurrentTransportActions)))).ToString(SaveOptions.DisableFormatting);
            }
        }
        public string NextAVTransportURI { get { return Bound.NextURI; } }
        public string NextAVTransportURIMetaData { get { return Bound.NextMetaData; } }
        public uint NumberOfTracks { get { return CurrentTrack; } }
        public string PlaybackStorageMedium { get { return HasMedia ? "NETWORK" : "NONE"; } }
        public string PossiblePlaybackStorageMedia { get { return "NETWORK"; } }
        public string PossibleRecordQualityModes { get { return NotImplemented; } }
        public string PossibleRecordStorageMedia { get { return NotImplemented; } }
        public string RecordMediumWriteStatus { get { return NotImplemented; } }
        public string RecordStorageMedium { get { return NotImplemented; } }
        public int RelativeCounterPosition { get { return CounterNotImplemented; } }
        public string RelativeTimePosition { get { return RendererState.Format(Bound.Position); } }
        public string TransportPlaySpeed { get { return "1"; } }
        public string TransportState { get { return Bound.CurrentState; } }
        public string TransportStatus { get { return "OK"; } }

        public void GetCurrentTransportActions(uint InstanceID, ref string pActions)
        {
            pActions = CurrentTransportActions;
        }

        public void GetDeviceCapabilities(uint InstanceID, ref string pPlayMedia, ref string pRecMedia, ref string pRecQualityModes)
        {
            pPlayMedia = PossiblePlaybackStorageMedia;
            pRecMedia = PossibleRecordStorageMedia;
            pRecQualityModes = PossibleRecordQualityModes;
        }

        public void GetMediaInfo(uint InstanceID, ref uint pNrTracks, ref string pMediaDuration, ref string pCurrentURI, ref string pCurrentURIMetaData, ref string pNextURI, ref string pNextURIMetaData, ref string pPlayMedium, ref string pRecordMedium, ref string pWriteStatus)
        {
            lock (Bound.Sync)
            {
                pNrTracks = NumberOfTracks;
                pMediaDuration = CurrentMediaDuration;
                pCurrentURI = State.URI;
                pCurrentURIMetaData = State.MetaData;
                pNextURI = State.NextURI;
                pNextURIMetaData = State.NextMetaData;
                pPlayMedium = PlaybackStorageMedium;
                pRecordMedium = RecordStorageMedium;
                pWriteStatus = RecordMediumWriteStatus;
            }
        }

        public void GetPositionInfo(uint InstanceID, ref uint pTrack, ref string pTrackDuration, ref string pTrackMetaData, ref string pTrackURI, ref string pRelTime, ref string pAbsTime, ref int pRelCount, ref int pAbsCount)
        {
            lock (Bound.Sync)
            {
                pTrack = CurrentTrack;
                pTrackDuration = CurrentTrackDuration;
                pTrackMetaData = State.MetaData;
                pTrackURI = State.URI;
                pRelTime = RelativeTimePosition;
                pAbsTime = pRelTime;
                pRelCount = CounterNotImplemented;
                pAbsCount = CounterNotImplemented;
            }
        }

        public void GetTransportInfo(uint InstanceID, ref string pCurrentTransportState, ref string pCurrentTransportStatus, ref string pCurrentSpeed)
        {
            pCurrentTransportState = TransportState;
            pCurrentTransportStatus = TransportStatus;
            pCurrentSpeed = TransportPlaySpeed;
        }

        public void GetTransportSettings(uint InstanceID, ref string pPlayMode, ref string pRecQualityMode)
        {
            pPlayMode = CurrentPlayMode;
            pRecQualityMode = CurrentRecordQualityMode;
        }

        /// <summary>
        /// Sets the media; the duration is that of the first res in the metadata that gives one.
        /// </summary>
        public void SetAVTransportURI(uint InstanceID, string CurrentURI, string CurrentURIMetaData)
        {
            TimeSpan duration = TimeSpan.Zero;
            if (!string.IsNullOrEmpty(CurrentURIMetaData))
            {
                XAttribute res = XElement.Parse(CurrentURIMetaData).Descendants()
                    .Where(e => e.Name.LocalName == "res").Select(e => e.Attribute("duration")).FirstOrDefault(a => a != null);
                if (res != null)
                    TimeSpan.TryParse(res.Value, out duration);
            }
            lock (Bound.Sync)
            {
                State.URI = CurrentURI;
                State.MetaData = CurrentURIMetaData ?? string.Empty;
                State.Duration = duration;
                State.SetState(State.State == "PLAYING" ? "PLAYING" : "STOPPED", TimeSpan.Zero);
            }
        }

        /// <summary>
        /// The next URI is only stored: at the end of the media this stub goes to STOPPED, whereas
        /// a renderer that supports SetNextAVTransportURI moves on to the next URI.
        /// </summary>
        public void SetNextAVTransportURI(uint InstanceID, string NextURI, string NextURIMetaData)
        {
            lock (Bound.Sync)
            {
                State.NextURI = NextURI;
                State.NextMetaData = NextURIMetaData ?? string.Empty;
            }
        }

        public void Play(uint InstanceID, string Speed)
        {
            lock (Bound.Sync)
            {
                if (!HasMedia)
                    throw UPnPError.Create(701, "Transition not available");
                if (Speed != "1")
                    throw UPnPError.Create(717, "Play speed not supported");
                State.SetState("PLAYING", State.Position);
            }
        }

        public void Pause(uint InstanceID)
        {
            lock (Bound.Sync)
            {
                if (State.State != "PLAYING")
                    throw UPnPError.Create(701, "Transition not available");
                State.SetState("PAUSED_PLAYBACK", State.Position);
            }
        }

        public void Stop(uint InstanceID)
        {
            lock (Bound.Sync)
            {
                if (HasMedia)
                    State.SetState("STOPPED", TimeSpan.Zero);
            }
        }

        public void Seek(uint InstanceID, string Unit, string Target)
        {
            lock (Bound.Sync)
            {
                TimeSpan target;
                if (Unit != "REL_TIME" && Unit != "ABS_TIME")
                    throw UPnPError.Create(710, "Seek mode not supported");
                if (!HasMedia || !TimeSpan.TryParse(Target, out target) || target < TimeSpan.Zero || (State.Duration > TimeSpan.Zero && target >= State.Duration))
                    throw UPnPError.Create(711, "Illegal seek target");
                State.SeekTarget = Target;
                State.SetState(State.State, target);
            }
        }

        /// <summary>
        /// A single track: there is no next or previous one to go to.
        /// </summary>
        public void Next(uint InstanceID)
        {
            throw UPnPError.Create(711, "Illegal seek target");
        }

        public void Previous(uint InstanceID)
        {
            throw UPnPError.Create(711, "Illegal seek target");
        }

        public void Record(uint InstanceID)
        {
            throw UPnPError.Create(701, "Transition not available");
        }

        public void SetPlayMode(uint InstanceID, string NewPlayMode)
        {
            if (NewPlayMode != "NORMAL")
                throw UPnPError.Create(712, "Play mode not supported");
        }

        public void SetRecordQualityMode(uint InstanceID, string NewRecordQualityMode)
        {
            throw UPnPError.Create(713, "Record quality not supported");
        }
    }
}
