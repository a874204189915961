// Stand-in for the toolkit's renderer service clients (connection manager, AVTransport and
// RenderingControl). A stand-in renderer is plain state kept per device: its transport moves
// through NO_MEDIA_PRESENT, STOPPED, PLAYING and PAUSED_PLAYBACK, and its volume range and sink
// protocols come from the SCPD files of its description.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using UPNPLib;

namespace UPNPAVTOOLKITlib
{
    /// <summary>
    /// The state of one stand-in renderer, shared by every client bound to it.
    /// </summary>
    internal class RendererState
    {
        private static readonly Dictionary<string, RendererState> states = new Dictionary<string, RendererState>();
        private static readonly XNamespace ServiceNs = "urn:schemas-upnp-org:service-1-0";

        internal readonly object Sync = new object();
        internal readonly List<IEventSink2> TransportSinks = new List<IEventSink2>();
        internal readonly List<IEventSink2> RenderingSinks = new List<IEventSink2>();
        /// <summary>
        /// IUPnPEventSink subscribers are only stored here and never called, whereas a UPnP event
        /// subscription delivers the service's state changes to them.
        /// </summary>
        internal readonly List<IUPnPEventSink> EventSinks = new List<IUPnPEventSink>();
        internal string SinkProtocolInfo;
        internal int MinVolume, MaxVolume, Volume;
        internal bool Mute;
        internal int LastConnectionID;
        internal string State = "NO_MEDIA_PRESENT";
        internal string URI = string.Empty, MetaData = string.Empty;
        internal string NextURI = string.Empty, NextMetaData = string.Empty;
        internal string SeekTarget = string.Empty;
        internal TimeSpan Duration;
        private TimeSpan position;
        private readonly Stopwatch playing = new Stopwatch();

        internal static RendererState For(UPnPDeviceClass device)
        {
            lock (states)
            {
                RendererState state;
                if (!states.TryGetValue(device.UniqueDeviceName, out state))
                {
                    state = new RendererState();
                    XElement volume = StateVariable(device, "urn:schemas-upnp-org:service:RenderingControl:1", "Volume");
                    XElement range = volume.Element(ServiceNs + "allowedValueRange");
                    state.MinVolume = (int)range.Element(ServiceNs + "minimum");
                    state.MaxVolume = (int)range.Element(ServiceNs + "maximum");
                    state.Volume = (int?)volume.Element(ServiceNs + "defaultValue") ?? state.MinVolume;
                    state.SinkProtocolInfo = (string)StateVariable(device, "urn:schemas-upnp-org:service:ConnectionManager:1", "SinkProtocolInfo").Element(ServiceNs + "defaultValue") ?? string.Empty;
                    states[device.UniqueDeviceName] = state;
                }
                return state;
            }
        }

        private static XElement StateVariable(UPnPDeviceClass device, string serviceType, string name)
        {
            UPnPServiceClass service = device.Service(serviceType);
            if (service == null)
                throw UPnPError.Create(401, "The renderer lacks " + serviceType);
            return XElement.Load(DeviceHost.LocalPath(service.SCPDURL))
                .Descendants(ServiceNs + "stateVariable")
                .First(v => (string)v.Element(ServiceNs + "name") == name);
        }

        internal static string Format(TimeSpan time)
        {
            return string.Format("{0}:{1:D2}:{2:D2}", (int)time.TotalHours, time.Minutes, time.Seconds);
        }

        /// <summary>
        /// Stops the transport once playback has reached the end of the media.
        /// </summary>
        private void StopAtEnd()
        {
            // This stub moves to STOPPED at the end of the media only when Position or
            // CurrentState is read, so transport subscribers hear of it at that moment; a renderer
            // following the AVTransport standard announces the change when it happens.
            if (State == "PLAYING" && Duration > TimeSpan.Zero && position + playing.Elapsed >= Duration)
                SetState("STOPPED", TimeSpan.Zero);
        }

        /// <summary>
        /// Playback time, after the end of the media has been taken into account.
        /// </summary>
        internal TimeSpan Position
        {
            get
            {
                lock (Sync)
                {
                    StopAtEnd();
                    return position + playing.Elapsed;
                }
            }
        }

        /// <summary>
        /// The transport state, after the end of the media has been taken into account.
        /// </summary>
        internal string CurrentState
        {
            get
            {
                lock (Sync)
                {
                    StopAtEnd();
                    return State;
                }
            }
        }

        internal string Actions
        {
            get
            {
                switch (CurrentState)
                {
                    case "STOPPED": return "Play,Seek";
                    case "PLAYING": return "Pause,Stop,Seek";
                    case "PAUSED_PLAYBACK": return "Play,Stop,Seek";
                    default: return string.Empty;
                }
            }
        }

        internal void SetState(string newState, TimeSpan at)
        {
            position = at;
            playing.Reset();
            if (newState == "PLAYING")
                playing.Start();
            if (State == newState)
                return;
            State = newState;
            foreach (IEventSink2 sink in TransportSinks.ToList())
            {
                sink.OnStateChangedString("TransportState", State);
                sink.OnStateChangedString("CurrentTransportActions", Actions);
            }
        }

        internal void NotifyRendering(string name, int value)
        {
            foreach (IEventSink2 sink in RenderingSinks.ToList())
                sink.OnStateChangedLongWithChannel(name, "Master", value);
        }
    }

    /// <summary>
    /// A service client, usable once the connection manager has bound it to a renderer.
    /// </summary>
    public abstract class RendererService
    {
        internal RendererState State;

        internal RendererState Bound
        {
            get
            {
                if (State == null)
                    throw UPnPError.Create(401, "Not initialised");
                return State;
            }
        }
    }

    public class AVConnectionManagerClass : RendererService
    {
        /// <summary>
        /// Binds this client and the given transport and rendering control clients to the
        /// renderer.
        /// </summary>
        public void Init(IUPnPDevice pRendererDevice, IUPnPDevice pServerDevice, IAVTransportInit pAVTransport, IRenderingControlInit pRenderingControl)
        {
            var renderer = pRendererDevice as UPnPDeviceClass;
            if (renderer == null || pServerDevice == null)
                throw UPnPError.Create(402, "Invalid device");
            State = RendererState.For(renderer);
            ((AVTransportClass)pAVTransport).State = State;
            ((RenderingControlClass)pRenderingControl).State = State;
        }

        public void GetProtocolInfo(ref string pSource, ref string pSink)
        {
            pSource = string.Empty;
            pSink = Bound.SinkProtocolInfo;
        }

        /// <summary>
        /// This stub accepts any RemoteProtocolInfo and uses one counter for all three IDs, so the
        /// first call gives 1, 1 and 1; a standard ConnectionManager answers protocol info it
        /// cannot render with error 701.
        /// </summary>
        public void PrepareForConnection(string RemoteProtocolInfo, string PeerConnectionManager, int PeerConnectionID, string Direction, ref int pConnectionID, ref int pAVTransportID, ref int pRcsID)
        {
            lock (Bound.Sync)
            {
                pConnectionID = ++State.LastConnectionID;
                pAVTransportID = pConnectionID;
                pRcsID = pConnectionID;
            }
        }
    }

    public class RenderingControlClass : RendererService, IRenderingControlInit
    {
        public void Advise(int InstanceID, IEventSink2 pSubscriber)
        {
            lock (Bound.Sync)
                State.RenderingSinks.Add(pSubscriber);
        }

        public void Unadvise(int InstanceID, IEventSink2 pSubscriber)
        {
            lock (Bound.Sync)
                State.RenderingSinks.Remove(pSubscriber);
        }

        public void SetMute(uint InstanceID, string Channel, bool DesiredMute)
        {
            lock (Bound.Sync)
            {
                State.Mute = DesiredMute;
                State.NotifyRendering("Mute", DesiredMute ? 1 : 0);
            }
        }

        public void GetMute(uint InstanceID, string Channel, ref bool pCurrentMute)
        {
            pCurrentMute = Bound.Mute;
        }

        public void SetVolume(uint InstanceID, string Channel, ushort DesiredVolume)
        {
            lock (Bound.Sync)
            {
                if (DesiredVolume < State.MinVolume || DesiredVolume > State.MaxVolume)
                    throw UPnPError.Create(402, "Volume out of range");
                State.Volume = DesiredVolume;
                State.NotifyRendering("Volume", DesiredVolume);
            }
        }

        public void GetVolume(uint InstanceID, string Channel, ref ushort pCurrentVolume)
        {
            pCurrentVolume = (ushort)Bound.Volume;
        }
    }
}
