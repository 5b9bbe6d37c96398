/*
 * Wraps one streaming connection and turns what it receives into meeting state (participants,
 * meeting, agenda, voting, audio channels) plus events a client UI can subscribe to. Binary stream
 * messages arrive in StreamChannel_OnStreamMessageReceived and XML topics in
 * StreamChannel_OnMessageReceived. Each is deserialized and routed to a handler that updates the
 * shared Participants list and raises change events. viewState is the central shared state: every
 * change re-requests the video channels, and only the MeetingDelegate view publishes agenda,
 * voting and most participant updates. Connect must run before JoinMeeting and the request
 * commands, which throw while no channel exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EasyConfConnectLibV2.Net;
using EasyConfConnectLibV2.Net.Models.Api;
using EasyConfConnectLibV2.Net.Utilities;
using GlobalSharedDataLib.GalmeTo.Models;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using GlobalSharedDataLib.Net.Utilities;
using GalmeTo;

namespace EasyConfConnectLibV2
{
    /// <summary>
    /// Holds at most one ReceiveStreamClass at a time: Connect replaces it, Disconnect stops it and
    /// clears the field, and IsConnected reads only whether that field is set.
    /// </summary>
    public class EasyConfConnectLib : IDisposable
    {
        /// <summary>
        /// Static, so every instance of this class writes through the same logger.
        /// </summary>
        private static readonly Logger log = new Logger();

        /// <summary>
        /// Stays null until the first assignment, and the getter reports SwapFail in the meantime.
        /// Because null differs from SwapFail, a first assignment of SwapFail still counts as a
        /// change and raises OnRejectedReasonChange.
        /// </summary>
        private RejectedReason? rejectedReason;
        public RejectedReason RejectedReason
        {
            get
            {
                return rejectedReason ?? RejectedReason.SwapFail;
            }
            private set
            {
                // The change test runs before the field is overwritten, so assigning the current
                // value again stores it but raises no event.
                bool changed = rejectedReason != value;
                rejectedReason = value;
                if (changed) OnRejectedReasonChange?.Invoke(value);
            }
        }

        private ViewState _viewState;
        public ViewState viewState
        {
            get => _viewState;
            // Assigning the current state raises nothing, so the video-channel reset and request
            // in the constructor's handler run only on a real transition.
            private set
            {
                // Compared before the assignment; the field is already updated when handlers run,
                // so a handler reading viewState sees the new state.
                bool changed = _viewState != value;
                _viewState = value;
                if (changed) OnViewStateChange?.Invoke(value);
            }
        }

        /// <summary>
        /// Null while no connection exists. The viewState handler calls RequestVideoChannels on it,
        /// so it must still be set whenever viewState changes.
        /// </summary>
        private ReceiveStreamClass streamChannel;

        /// <summary>
        /// Last voting and session activities, kept even outside the delegate view so they can be
        /// replayed once viewState becomes MeetingDelegate.
        /// </summary>
        private VotingActivity lastVotingActivity;
        private SessionActivity lastSessionActivity;
        /// <summary>
        /// Stored only for the current participant's own updates; OnVotingActivity reads its
        /// VotingAuthorisation flag.
        /// </summary>
        private ParticipantActivity lastParticipantActivity;
        /// <summary>
        /// Receives this instance in its constructor; its quality changes are forwarded as
        /// OnStreamQualityChange.
        /// </summary>
        private readonly StreamQualityManager streamQualityManager;

        /// <summary>
        /// A new random value per instance. It is passed to the channel on Connect, matched against
        /// a seat's SystemGuid to decide the delegate view, and used to pick this device's entry
        /// from status lists. Assign it before Connect for the channel to receive the same value.
        /// </summary>
        public Guid SystemID { get; set; } = Guid.NewGuid();
        public HomeUserAccountData AccountData { get; private set; }
        public Participant CurrentParticipant { get; private set; }
        /// <summary>
        /// The same list object for the whole lifetime; it is cleared and refilled rather than
        /// replaced, so callers holding a reference see the updates.
        /// </summary>
        public List<Participant> Participants { get; } = new List<Participant>();
        /// <summary>
        /// Replaced in the constructor with six fixed entries; later identities only rename them.
        /// </summary>
        public List<AudioChannel> AudioChannels { get; private set; } = new List<AudioChannel>();
        public Meeting MeetingInfo { get; private set; } = new Meeting();
        public VotingInfo VotingInfo { get; private set; } = new VotingInfo();
        public AgendaItem AgendaInfo { get; private set; } = new AgendaItem();
        /// <summary>
        /// Replaced by each received one-to-one update. The local microphone flag is carried over
        /// while the call is in connection.
        /// </summary>
        public OneToOneCallClass oneToOneCall { get; set; } = new OneToOneCallClass();
        public bool IsConnected => streamChannel != null;
        private readonly ClientDeviceApp deviceApp;
        /// <summary>
        /// Previous Approved value, used to raise OnApproved only on a false-to-true edge.
        /// </summary>
        private bool lastApprovedValue;
        /// <summary>
        /// Running counters that give each new microphone request or raised hand an increasing sort
        /// value. Reset leaves them untouched, so values keep growing across reconnects.
        /// </summary>
        private int microphoneStatusListOrder;
        private int raiseHandListOrder;

        [Obsolete("Here for legacy reasons, but all logic should be managed through EasyConfConnectLib")]
        public ReceiveStreamClass StreamChannel => streamChannel;

        private TopSettings topsettings;

        public event Action OnApproved;
        public event Action<RejectedReason> OnRejectedReasonChange;
        public event Action<Meeting> OnMeetingInfoChange;
        public event Action<List<AudioChannel>> OnAudioChannelsChange;
        public event Action<AgendaItem> OnAgendaInfoChange;
        public event Action<VotingInfo> OnVotingInfoChange;
        public event Action<ViewState> OnViewStateChange;
        public event Action<Participant> OnParticipantChange;
        public event Action<PacketAndStamp> OnVideoFrame;
        public event Action<PacketAndStamp> OnAudioSample;
        public event Action<StreamQuality> OnStreamQualityChange;
        public event Action<int> OnMicrophoneVolumeChange;
        public event Action<SystemUIdetails> OnUIDetails;
        public event Action<byte[]> OnControlClientTunnelData;
        public event Action<byte[]> OnUpgradeReceived;
        public event Action<OneToOneCallClass> OnOneToOneReceived;
        public event Action OnRequestKeyframe;

        public event Action<object> CertificateError;
        public event Action<object> OnDisconnect;
        public event Action<bool> OnActiveMicChanged;

        /// <summary>
        /// Six slots, one per local video channel; slot i holds the stream number requested for
        /// local channel i+1, and 0 leaves that slot empty.
        /// </summary>
        private byte[] videoChannels = new byte[6];
        /// <summary>
        /// Passed unchanged to the ReceiveStreamClass created in Connect.
        /// </summary>
        private bool RealDelegate = true;

        /// <summary>
        /// Multicast handlers run in subscription order, so the handlers added here run before any
        /// external subscriber. For example, MeetingInfo is stored before the OnApproved check
        /// runs, and both before a UI handler reads MeetingInfo.
        /// </summary>
        public EasyConfConnectLib(ClientDeviceApp deviceApp, TopSettings topsettings, bool RealDelegate = true)
        {
            this.RealDelegate = RealDelegate;
            this.deviceApp = deviceApp;
            this.topsettings = topsettings;

            OnRejectedReasonChange += reason => log.Info($"Rejected reason: {reason}");
            // These three handlers are how MeetingInfo, VotingInfo and AgendaInfo get their
            // values: code elsewhere builds a new object and invokes the event, and the stored
            // property follows.
            OnMeetingInfoChange += info => MeetingInfo = info;
            OnVotingInfoChange += info => VotingInfo = info;
            OnAgendaInfoChange += info => AgendaInfo = info;

            // Every view change starts from all six slots cleared. Only NotAllowedPopup and
            // MeetingDelegate then ask for stream 1 in slot 0; any other state requests an
            // all-zero set.
            OnViewStateChange += state =>
            {
                //Reset videos
                for (int i = 0; i < videoChannels.Length; i++)
                {
                    videoChannels[i] = 0;
                }

                if (state == ViewState.NotAllowedPopup)
                {
                    //Origin is always mvi stream id 1
                    videoChannels[0] = 1;
                }
                else if (state == ViewState.MeetingDelegate)
                {
                    //Delegates can only see origin
                    videoChannels[0] = 1;

                    //Recalculate states
                    if (lastSessionActivity != null) OnSessionActivity(lastSessionActivity);
                    // Only a running vote is replayed; a cached VotingEnded activity is not shown
                    // again on entering the delegate view.
                    if (lastVotingActivity != null && 
                        (lastVotingActivity.Type == EnumActivityType.VotingStarted ||
                        lastVotingActivity.Type == EnumActivityType.VotingStartedCustom))
                    {
                        OnVotingActivity(lastVotingActivity);
                    }
                }

                // Sent after any replay, with the slots as set above.
                streamChannel.RequestVideoChannels(videoChannels);
                log.Info($"View state changed to {state}");
            };

            // Channel 0 plus five numbered channels; InitializeAllData overwrites names by index.
            AudioChannels = new List<AudioChannel>
            {
                new AudioChannel { ChannelID = 0, Name = "Floor" },
                new AudioChannel { ChannelID = 1, Name = "Channel 1" },
                new AudioChannel { ChannelID = 2, Name = "Channel 2" },
                new AudioChannel { ChannelID = 3, Name = "Channel 3" },
                new AudioChannel { ChannelID = 4, Name = "Channel 4" },
                new AudioChannel { ChannelID = 5, Name = "Channel 5" },
            };

            streamQualityManager = new StreamQualityManager(this);
            // Forwards unchanged, so subscribers only need this class's event.
            streamQualityManager.OnStreamQualityChanged += quality => OnStreamQualityChange?.Invoke(quality);

            // Sequence example: identities with Approved false, true, true raise OnApproved once,
            // on the second. Reset clears lastApprovedValue, so a later session can raise it
            // again.
            OnMeetingInfoChange += info =>
            {
                if (info.Approved && !lastApprovedValue)
                {
                    OnApproved?.Invoke();
                }
                lastApprovedValue = info.Approved;
            };
        }

        /// <summary>
        /// Creates the instance and connects at once with the given account.
        /// </summary>
        public EasyConfConnectLib(ClientDeviceApp deviceApp, TopSettings topsettings, HomeUserAccountData account) 
            : this(deviceApp, topsettings, true)
        {
            Connect(account);
        }

        public void Connect(string hash)
        {
            // A null or empty hash only sets SwapFail and returns before Connect(accountData), so
            // an existing channel stays connected.
            if(string.IsNullOrEmpty(hash))
            {
                RejectedReason = RejectedReason.SwapFail;
                return;
            }

            // The account is decoded with HomeUserAccountData.FromHASH before the shared Connect
            // path runs.
            var accountData = HomeUserAccountData.FromHASH(hash);
            Connect(accountData);
        }

        public void Connect(HomeUserAccountData accountData)
        {
            // A second Connect call clears all meeting state from the previous session and ends its
            // channel before the new channel is created.
            if (streamChannel != null)
            {
                // Reset runs first, while streamChannel is still set, because changing viewState
                // fires the handler that calls streamChannel.RequestVideoChannels.
                Reset();
                Disconnect();
            }

            if (accountData != null)
            {
                // Stored before the channel starts; InitializeAllData later copies its
                // RemoteAuthenticationID into MeetingInfo.
                AccountData = accountData;

                log.Info($"Connecting to {accountData.ServerAddress}:{accountData.ServerPort}, host: {accountData.HostRoomGuid}");

                streamChannel = new ReceiveStreamClass(accountData, SystemID, "HomeUser", RealDelegate, topsettings, deviceApp);

                streamChannel.OnMessageReceived += (type, data) =>
                    log.Debug($"Message received: {type}, data size: {data.Length}");

                // Handlers are attached to the new channel before Start is called.
                streamChannel.OnRejectedReasonChange += StreamChannel_OnRejectedReasonChange;
                streamChannel.OnDisconnected += StreamChannel_OnDisconnected;
                streamChannel.OnStreamMessageReceived += StreamChannel_OnStreamMessageReceived;
                streamChannel.OnMessageReceived += StreamChannel_OnMessageReceived;
                streamChannel.OnAudioPacketReceived += StreamChannel_OnAudioPacketReceived;
                streamChannel.OnVideoPacketReceived += StreamChannel_OnVideoPacketReceived;
                streamChannel.CertificateError += StreamChannel_CertificateError;
                streamChannel.ActiveStatusUpdated += StreamChannel_ActiveStatusUpdated;

                streamChannel.Start();

                // Raised once per connect with the preferred quality, before any change comes from
                // the manager.
                OnStreamQualityChange?.Invoke(
                    streamQualityManager.PreferredStreamQuality);
                // Initial rejection state read from the channel's identity after Start; later
                // changes arrive through StreamChannel_OnRejectedReasonChange.
                RejectedReason = streamChannel.myIdentity.reason;
            }
            else
            {
                // A null account leaves no channel, but one replaced earlier in this call has
                // already been reset and disconnected.
                RejectedReason = RejectedReason.SwapFail;
            }
        }

        private void StreamChannel_ActiveStatusUpdated(bool obj)
        {
            OnActiveMicChanged?.Invoke(obj);
        }

        private void StreamChannel_OnRejectedReasonChange(RejectedReason obj)
        {
            // Stored first, so the checks below and any OnRejectedReasonChange subscriber see the
            // new reason before viewState changes.
            RejectedReason = obj;

            // Only these four reasons switch the view. Any other reason updates RejectedReason and
            // leaves viewState unchanged.
            if(RejectedReason == RejectedReason.LocationNotPrivilaged)
            {
                viewState = ViewState.MeetingOrigin;
            }
            if (RejectedReason == RejectedReason.SystemNotPrivilaged)
            {
                viewState = ViewState.NotAllowedPopup;
            }
            if (RejectedReason == RejectedReason.ApprovedAsTechnician)
            {
                viewState = ViewState.Technician;
            }
            if (RejectedReason == RejectedReason.ClientInWaitingQueue)
            {
                viewState = ViewState.WaitingRoom;
            }
        }

        private void StreamChannel_CertificateError(object obj)
        {
            CertificateError?.Invoke(obj);
        }

        public void Disconnect()
        {
            // LeaveMeeting sets NotConnected while streamChannel is still set, so the view
            // handler's final video request reaches the channel. Participants and meeting data are
            // not cleared here; Reset is what clears them.
            LeaveMeeting();

            if (streamChannel != null)
            {
                // Stopped before the handlers are removed and the field is cleared.
                streamChannel.Stop();

                streamChannel.OnMessageReceived -= (type, data) =>
                    log.Debug($"Message received: {type}, data size: {data.Length}");
                streamChannel.OnRejectedReasonChange -= StreamChannel_OnRejectedReasonChange;
                streamChannel.ActiveStatusUpdated -= StreamChannel_ActiveStatusUpdated;
                streamChannel.OnDisconnected -= StreamChannel_OnDisconnected;
                streamChannel.OnStreamMessageReceived -= StreamChannel_OnStreamMessageReceived;
                streamChannel.OnMessageReceived -= StreamChannel_OnMessageReceived;
                streamChannel.OnAudioPacketReceived -= StreamChannel_OnAudioPacketReceived;
                streamChannel.OnVideoPacketReceived -= StreamChannel_OnVideoPacketReceived;
                streamChannel.CertificateError -= StreamChannel_CertificateError;
            }

            streamChannel = null;
        }

        private void StreamChannel_OnDisconnected()
        {
            // Called when the channel reports it dropped. Meeting state is cleared, but
            // streamChannel stays set, so IsConnected still reads true until Disconnect or Connect
            // runs.
            Reset();
            OnDisconnect?.Invoke(true);
        }

        /// <summary>
        /// Clears per-session state: rejection back to Accepted, participants, current participant,
        /// voting and agenda, and view back to NotConnected. MeetingInfo, AudioChannels and the
        /// sort counters are kept.
        /// </summary>
        private void Reset()
        {
            RejectedReason = RejectedReason.Accepted;
            Participants.Clear();
            CurrentParticipant = null;
            // Assigned directly, so OnVotingInfoChange and OnAgendaInfoChange are not raised for
            // the cleared values.
            VotingInfo = new VotingInfo();
            AgendaInfo = new AgendaItem();
            // If the view changes, the handler zeroes the slots and sends that request; the loop
            // below still zeroes them when the view was already NotConnected and no handler ran.
            viewState = ViewState.NotConnected;

            lastVotingActivity = null;
            lastSessionActivity = null;
            lastParticipantActivity = null;

            for (int i = 0; i < videoChannels.Length; i++)
            {
                videoChannels[i] = 0;
            }

            lastApprovedValue = false;
        }

        /// <summary>
        /// Dispatches by message type, and each type deserializes a different payload. Types not
        /// listed are ignored.
        /// </summary>
        private void StreamChannel_OnStreamMessageReceived(enumMviStreamingTCP type, byte[] data)
        {
            switch (type)
            {
                case enumMviStreamingTCP.mvi_STC_Identity:
                    var identity = Serialization.DeserializeObject<IdentifyClass>(data);

                    log.Debug($"{type}, name: {identity.participant.ParticipantData}, Present: {identity.participant.ParticipantData.Present}");

                    // All meeting data is rebuilt from the identity payload; see
                    // InitializeAllData.
                    InitializeAllData(identity);

                    log.Debug($"{type}, name: {identity.participant.ParticipantData}, Participants count: {Participants.Count}");

                    break;
                case enumMviStreamingTCP.mvi_STC_UIdetails:
                    var uiDetails = Serialization.DeserializeObject<SystemUIdetails>(data);

                    OnUIDetails?.Invoke(uiDetails);
                    break;
                case enumMviStreamingTCP.mvi_STC_Screenshare_End:
                case enumMviStreamingTCP.mvi_STC_Screenshare_Ok:
                    var viewData = Serialization
                                        .DeserializeObject<ParticipantContainer>(data);
                    // Ok and End carry a ParticipantContainer; Begin further down carries an
                    // IdentifyClass and passes its participant instead.
                    ProcessScreenShareActivity(viewData, type);
                    break;
                case enumMviStreamingTCP.mvi_STC_ParticipantsStatus:
                    var deviceStatusList = Serialization
                    		.DeserializeObject<List<ConnectClientDeviceStatus>>(data);
                    // The list covers several devices; only the entry whose DeviceGuid equals
                    // SystemID is used. When none matches, Find returns null and the volume
                    // handler returns without raising anything.
                    ProcessDeviceStatusActivity(deviceStatusList.Find(d =>
                    		d.DeviceGuid == SystemID));
                    break;
                case enumMviStreamingTCP.mvi_STC_ControlClient_TunnelData:
                    // Tunnel data and upgrade data are passed on as raw bytes without
                    // deserializing.
                    OnControlClientTunnelData?.Invoke(data);
                    break;
                case enumMviStreamingTCP.mvi_STC_Screenshare_Begin:
                    ProcessScreenShareActivity(Serialization.DeserializeObject<IdentifyClass>(data).participant, type);
                    break;
                case enumMviStreamingTCP.mvi_STC_TractorBeamStart:
                    OnUpgradeReceived?.Invoke(data);
                    break;
                case enumMviStreamingTCP.mvi_oneToOneCallUpdate:
                    var newCall = Serialization.DeserializeObject<OneToOneCallClass>(data);
                    // While the call is in connection, the local microphone flag from the previous
                    // object overrides the received one; in any other state the received value is
                    // kept.
                    if(newCall.state == ConnectionState.inConnection)
                    {
                        newCall.SourceMicActive = oneToOneCall.SourceMicActive;
                    }
                    oneToOneCall = newCall;
                    OnOneToOneReceived?.Invoke(newCall);
                    break;
                case enumMviStreamingTCP.mvi_STC_RequestKeyframe:
                    OnRequestKeyframe?.Invoke();
                    break;
            }
        }

        /// <summary>
        /// Rebuilds state in a fixed order: audio channel names, MeetingInfo with its events, then,
        /// only when initial conditions are present, the participant list, the current participant
        /// and the cached activities. Any exception is logged and swallowed, so the steps already
        /// done remain applied.
        /// </summary>
        private void InitializeAllData(IdentifyClass identity)
        {
            try
            {
                var participantData = identity.participant.ParticipantData;
                var participantID = identity.participant.guid;
                var channelNames = identity.ReceptionChannelNames;

                // Names are copied by index up to six. Example: three names rename channels 0 to
                // 2, and channels 3 to 5 keep their old names; names beyond the sixth are ignored.
                for (int i = 0; i < channelNames.Count; i++)
                {
                    if (i < AudioChannels.Count)
                    {
                        AudioChannels[i].Name = channelNames[i];
                    }
                }

                // A new Meeting is built per identity and published; the constructor's handler
                // also assigns it and checks the Approved edge.
                MeetingInfo = new Meeting
                {
                    HostRoomGuid = identity.HostRoomGuid,
                    ParticipantID = participantID,
                    RemoteAuthenticationID = AccountData.RemoteAuthenticationID,
                    Approved = identity.Approved,
                    MeetingID = identity.ID,
                    HostName = identity.MeetingOwnerDetails.SystemName,
                    MeetingSubject = identity.initialMeetingConditions?.meeting?.MeetingData?.Subject
                };

                OnMeetingInfoChange?.Invoke(MeetingInfo);
                OnAudioChannelsChange?.Invoke(AudioChannels);

                // Without initial conditions, the participant list, CurrentParticipant and cached
                // activities keep their previous values.
                if (identity.initialMeetingConditions == null) return;
                Participants.Clear();

                if (identity?.initialMeetingConditions?.meeting?.Participants?.ParticipantContainer != null)
                {
                    foreach (var participantContainer in identity.initialMeetingConditions.meeting.Participants.ParticipantContainer)
                    {
                        var rStatus = RequestStatus.NotRequested;
                        // An active microphone takes precedence: a participant whose microphone is
                        // active is Approved even when also listed as requesting.
                        if (participantContainer.Seat.SeatData.MicrophoneActive)
                            rStatus = RequestStatus.Approved;
                        else if (identity.initialMeetingConditions.requestList.Contains(participantContainer.guid))
                            rStatus = RequestStatus.Requested;

                        var rReq = false;
                        if (identity.initialMeetingConditions.raisehandslist != null)
                        {
                            rReq = identity.initialMeetingConditions.raisehandslist.Contains(participantContainer.guid);
                        }

                        Participants.Add(new Participant
                        {
                            ID = participantContainer.guid,
                            FirstName = participantContainer.ParticipantData.FirstName,
                            MiddleName = participantContainer.ParticipantData.MiddleName,
                            LastName = participantContainer.ParticipantData.LastName,
                            IsOnline = participantContainer.ParticipantData.Present,
                            MicrophoneStatus = rStatus,
                            MicrophoneStatusListOrder = rStatus == RequestStatus.NotRequested ? 0 : ++microphoneStatusListOrder,
                            RaiseHandStatus = rReq,
                            RaiseHandListSort = !rReq ? 0 : ++raiseHandListOrder,
                            ScreenShareStatus = RequestStatus.NotRequested,
                            InWaitingList = participantContainer.ParticipantData.InWaitingQueue,
                            VideoChannel = participantContainer.Seat.SeatData.RemoteChannelNumber
                        });
                    }
                }

                // This participant is built from the identity itself and is marked as technician
                // when the identity says so.
                var participant = new Participant
                {
                    ID = identity.participant.guid,
                    FirstName = identity.participant.ParticipantData.FirstName,
                    MiddleName = identity.participant.ParticipantData.MiddleName,
                    LastName = identity.participant.ParticipantData.LastName,
                    IsOnline = identity.participant.ParticipantData.Present,
                    MicrophoneStatus = RequestStatus.NotRequested,
                    MicrophoneStatusListOrder = 0,
                    RaiseHandStatus = false,
                    RaiseHandListSort = 0,
                    ScreenShareStatus = RequestStatus.NotRequested,
                    Istechnician = identity.IsRemoteTechnician,
                    InWaitingList = identity.participant.ParticipantData.InWaitingQueue,
                    VideoChannel = identity.participant.Seat.SeatData.RemoteChannelNumber
                };

                // Added only when the meeting list is empty; otherwise this object is not part of
                // Participants.
                if (Participants.Count == 0)
                {
                    Participants.Add(participant);
                }

                // A technician's CurrentParticipant is the separate object built above, which is
                // in Participants only when the list was empty. Others are looked up in the list
                // by ID and stay null when absent.
                if (identity.IsRemoteTechnician)
                {
                    CurrentParticipant = participant;
                }
                else
                {
                    CurrentParticipant = Participants.FirstOrDefault(p => p.ID == participantID);
                }

                if (CurrentParticipant != null)
                {
                    OnParticipantChange?.Invoke(CurrentParticipant);
                }

                // Cached without being processed; they are applied when viewState next becomes
                // MeetingDelegate.
                lastVotingActivity = identity.initialMeetingConditions.votingActivity;
                lastSessionActivity = identity.initialMeetingConditions.SessionActivity;
            }
            catch (Exception e)
            {
                log.Error("Unhandled exception when updating the identity.", e);
            }
        }

        /// <summary>
        /// Maps screen-share messages onto the participant's status and raises OnParticipantChange
        /// in every view. A participant not in the list is ignored.
        /// </summary>
        private void ProcessScreenShareActivity(ParticipantContainer participantData, enumMviStreamingTCP type)
        {
            var participant = Participants.Find(p => p.ID == participantData.guid);

            if (participant != null)
            {
                if (type == enumMviStreamingTCP.mvi_STC_Screenshare_Begin)
                {
                    participant.ScreenShareStatus = RequestStatus.Requested;
                }
                else if (type == enumMviStreamingTCP.mvi_STC_Screenshare_Ok)
                {
                    participant.ScreenShareStatus = RequestStatus.Approved;
                }
                else if (type == enumMviStreamingTCP.mvi_STC_Screenshare_End)
                {
                    // An End message for a seat that still reports sharing falls back to Requested
                    // rather than NotRequested.
                    if (participantData.Seat.SeatData.IsSharingScreen)
                    {
                        participant.ScreenShareStatus = RequestStatus.Requested;
                    }
                    else
                    {
                        participant.ScreenShareStatus = RequestStatus.NotRequested;
                    }
                }

                OnParticipantChange?.Invoke(participant);
            }
        }

        private void ProcessDeviceStatusActivity(ConnectClientDeviceStatus device)
        {
            if (device == null)
                return;

            //Ensure volume is between 0 and 100
            int volume = Math.Min(Math.Max(0, device.InputVolume), 100);
            OnMicrophoneVolumeChange?.Invoke(volume);
        }

        /// <summary>
        /// XML topics are deserialized per type; topics not listed are ignored.
        /// </summary>
        private void StreamChannel_OnMessageReceived(EnumTopic type, string xml)
        {
            switch (type)
            {
                case EnumTopic.SessionActivity:
                    var session = Serialization.DeserializeObject<SessionActivity>(xml);
                    OnSessionActivity(session);
                    break;
                case EnumTopic.DiscussionActivity:
                    var discussion = Serialization.DeserializeObject<DiscussionActivity>(xml);
                    OnDiscussionActivity(discussion);
                    break;
                case EnumTopic.ParticipantActivity:
                    var participant = Serialization.DeserializeObject<ParticipantActivity>(xml);
                    OnParticipantActivity(participant);
                    break;
                case EnumTopic.SeatActivity:
                    var seat = Serialization.DeserializeObject<SeatActivity>(xml);
                    OnSeatActivity(seat);
                    break;
                case EnumTopic.VotingActivity:
                    var voting = Serialization.DeserializeObject<VotingActivity>(xml);
                    OnVotingActivity(voting);
                    break;
            }
        }

        private void StreamChannel_OnAudioPacketReceived(PacketAndStamp packet)
        {
            OnAudioSample?.Invoke(packet);
        }

        private void StreamChannel_OnVideoPacketReceived(PacketAndStamp packet)
        {
            OnVideoFrame?.Invoke(packet);
        }

        /// <summary>
        /// Always cached, so the view handler can replay it; agenda changes are only published in
        /// the delegate view.
        /// </summary>
        private void OnSessionActivity(SessionActivity sessionActivity)
        {
            lastSessionActivity = sessionActivity;
            if(viewState != ViewState.MeetingDelegate) return;

            // A new, empty item each time: AddedNewSession fills title and description,
            // SessionStopped publishes it empty, and other types publish nothing.
            var Agenda = new AgendaItem();

            switch (sessionActivity.Type)
            {
                case EnumActivityType.AddedNewSession:
                    Agenda.Title = sessionActivity.Session.SessionData.Subject;
                    Agenda.Description = sessionActivity.Session.SessionData.Description;
                    OnAgendaInfoChange?.Invoke(Agenda);
                    break;

                case EnumActivityType.SessionStopped:
                    OnAgendaInfoChange?.Invoke(Agenda);
                    break;
            }
        }

        /// <summary>
        /// Each list message is a full snapshot of who is requesting. State is updated in every
        /// view, but change events are only raised in the delegate view.
        /// </summary>
        private void OnDiscussionActivity(DiscussionActivity discussionActivity)
        {
            if(discussionActivity.Type == EnumActivityType.NewRequestList)
            {
                // A deferred query, evaluated again by each Contains call inside the loop.
                var requestList = discussionActivity.Discussion.RequestList.Participants.ParticipantContainer.Select(p => p.guid);
                foreach(var p in Participants)
                {
                    // Transition rules: a non-Requested participant in the list becomes Requested
                    // with a new sort value, including one that was Approved. A Requested
                    // participant missing from the list becomes NotRequested. An Approved
                    // participant missing from the list is left unchanged.
                    if(p.MicrophoneStatus != RequestStatus.Requested)
                    {
                        if(requestList.Contains(p.ID)) //Participant has mic request
                        {
                            p.MicrophoneStatus = RequestStatus.Requested;
                            p.MicrophoneStatusListOrder = ++microphoneStatusListOrder;
                            if(viewState == ViewState.MeetingDelegate)
                            {
                                OnParticipantChange?.Invoke(p);
                            }
                        }
                    }
                    else
                    {
                        if(!requestList.Contains(p.ID))
                        {
                            p.MicrophoneStatus = RequestStatus.NotRequested;
                            if(viewState == ViewState.MeetingDelegate)
                            {
                                OnParticipantChange?.Invoke(p);
                            }
                        }
                    }
                }
            }
            else if((int)discussionActivity.Type == 1001)
            {
                var requestList = discussionActivity.Discussion.RaiseHandsList.Participants.ParticipantContainer.Select(p => p.guid);
                foreach(var p in Participants)
                {
                    if(!p.RaiseHandStatus)
                    {
                        if(requestList.Contains(p.ID)) //Participant has raised hand
                        {
                            p.RaiseHandStatus = true;
                            p.RaiseHandListSort = ++raiseHandListOrder;
                            if(viewState == ViewState.MeetingDelegate)
                            {
                                OnParticipantChange?.Invoke(p);
                            }
                        }
                    }
                    else
                    {
                        if(!requestList.Contains(p.ID))
                        {
                            p.RaiseHandStatus = false;
                            if(viewState == ViewState.MeetingDelegate)
                            {
                                OnParticipantChange?.Invoke(p);
                            }
                        }
                    }
                }
            }
        }

        private void OnParticipantActivity(ParticipantActivity participantActivity)
        {
            var participant = Participants.Find(p => p.ID == participantActivity.Participant.guid);

            // An unknown participant is ignored, as in OnSeatActivity.
            if (participant == null) return;

            // Name, presence, waiting state and video channel are copied on every update.
            participant.FirstName = participantActivity.Participant.ParticipantData.FirstName;
            participant.MiddleName = participantActivity.Participant.ParticipantData.MiddleName;
            participant.LastName = participantActivity.Participant.ParticipantData.LastName;
            participant.IsOnline = participantActivity.Participant.ParticipantData.Present;
            participant.InWaitingList = participantActivity.Participant.ParticipantData.InWaitingQueue;
            participant.VideoChannel = participantActivity.Participant.Seat.SeatData.RemoteChannelNumber;

            // Only upgrades to Approved; an inactive microphone here never lowers a status.
            if(participantActivity.Participant.Seat.SeatData.MicrophoneActive && participant.MicrophoneStatus != RequestStatus.Approved)
            {
                participant.MicrophoneStatus = RequestStatus.Approved;
                participant.MicrophoneStatusListOrder = ++microphoneStatusListOrder;
            }

            // Reference comparison against the object held in CurrentParticipant, not an ID
            // comparison.
            if (participant == CurrentParticipant)
            {
                // The delegate view is entered only when the participant is online and seated on
                // this device. Example: the same person online on another system's seat puts this
                // instance in NotConnected. This is the only place that sets MeetingDelegate.
                var isMySeat = participantActivity.Participant.Seat.SystemGuid == SystemID;

                if (participant.IsOnline && isMySeat)
                {
                    viewState = ViewState.MeetingDelegate;
                }
                else
                {
                    viewState = ViewState.NotConnected;
                }

                lastParticipantActivity = participantActivity;
            }

            // Outside the delegate view, changes are still reported for the current participant.
            if (viewState == ViewState.MeetingDelegate ||
                participant == CurrentParticipant)
            {
                OnParticipantChange?.Invoke(participant);
            }
        }

        /// <summary>
        /// Same lookup and ignore-if-unknown rule as participant activity, applied to the seat's
        /// participant.
        /// </summary>
        private void OnSeatActivity(SeatActivity seatActivity)
        {
            var participant = Participants
                                    .Find(p => p.ID == seatActivity.Seat.Participant.guid);

            if (participant == null) return;

            participant.FirstName = seatActivity.Seat.Participant.ParticipantData.FirstName;
            participant.MiddleName = seatActivity.Seat.Participant.ParticipantData.MiddleName;
            participant.LastName = seatActivity.Seat.Participant.ParticipantData.LastName;
            participant.IsOnline = seatActivity.Seat.Participant.ParticipantData.Present;

            // An active microphone upgrades to Approved with a new sort value only once. An
            // inactive one turns Approved into NotRequested but keeps a pending Requested.
            if(seatActivity.Seat.SeatData.MicrophoneActive)
            { 
                if (participant.MicrophoneStatus != RequestStatus.Approved)
                {
                    participant.MicrophoneStatus = RequestStatus.Approved;
                    participant.MicrophoneStatusListOrder = ++microphoneStatusListOrder;
                }
            }
            else if (participant.MicrophoneStatus != RequestStatus.Requested)
            {
                participant.MicrophoneStatus = RequestStatus.NotRequested;
            }

            if (viewState == ViewState.MeetingDelegate)
            {
                OnParticipantChange?.Invoke(participant);
            }
        }

        /// <summary>
        /// Always cached; outside the delegate view nothing is computed or published.
        /// </summary>
        private void OnVotingActivity(VotingActivity votingActivity)
        {
            lastVotingActivity = votingActivity;

            if(viewState != ViewState.MeetingDelegate) return;

            // With no own participant activity seen yet, voting rights are assumed.
            var hasVotingRights = lastParticipantActivity == null || lastParticipantActivity.Participant.ParticipantData.VotingAuthorisation;

            var listAnswers = new List<VotingInfo.Answer>();

            // One entry per defined answer; an answer with no total result shows 0 votes.
            foreach (var answer in votingActivity.Voting.Answers.AnswerContainer)
            {
                var answerVote = votingActivity
                                        .Voting
                                        .VotingResults
                                        .VotingTotalResults
                                        .VotingAnswerResults
                                        .VotingAnswerResultContainer
                                        .Find(a => a.AnswerId == answer.Id);
                listAnswers.Add(new VotingInfo.Answer
                {
                    ID = answer.Id,
                    Text = answer.AnswerText,
                    AmountVoted = answerVote != null ? answerVote.NumberOfCasts : 0,
                    ColorHex = GetVoteAnswerColor(answer.Id, votingActivity.Voting.VotingData.UsesCustomAnswer)
                });
            }

            // Matched by the current participant's ID. When no individual result matches,
            // MyVotedAnswerID below is set to 254.
            var myVote = votingActivity.Voting.VotingResults.IndividualResults.IndividualResults.Find(r => r.Participant.guid == CurrentParticipant.ID);

            var vInfo = new VotingInfo
            {
                ID = votingActivity.Voting.guid,
                Name = votingActivity.Voting.VotingData.Name,
                Subject = votingActivity.Voting.VotingData.Subject,
                TotalVoted = votingActivity.Voting.VotingResults.VotingTotalResults.TotalCastedVotes,
                TotalNotVoted = votingActivity.Voting.VotingResults.VotingTotalResults.NumberOfAuthorizedPresentParticipantsWithoutVote,
                UsesCustomAnswers = votingActivity.Voting.VotingData.UsesCustomAnswer,
                Answers = listAnswers,
                HasVotingRight = hasVotingRights,
                HasEnded = votingActivity.Type == EnumActivityType.VotingEnded,
                MyVotedAnswerID = myVote != null ? myVote.AnswerId : 254,
                Quorum = votingActivity.Voting.VotingResults.VotingTotalResults.QuorumText,
                Majority = votingActivity.Voting.VotingResults.VotingTotalResults.MajorityText,
            };

            // Published through the event; the constructor's handler then stores it in VotingInfo,
            // which CastVote checks.
            OnVotingInfoChange?.Invoke(vInfo);
        }

        /// <summary>
        /// Only asks the channel to join. The view changes later, when a participant activity for
        /// this device arrives.
        /// </summary>
        public void JoinMeeting()
        {
            log.Info("Joining meeting...");
            if (streamChannel == null) throw new NullReferenceException("streamChannel is null, call the connect method first");
            streamChannel.JoinMeeting();
        }

        public void LeaveMeeting()
        {
            log.Info("Leaving meeting...");
            // Set before the channel call, while streamChannel may still be set, so the view
            // handler's video request can be sent.
            viewState = ViewState.NotConnected;
            streamChannel?.LeaveMeeting();
        }

        /// <summary>
        /// Audio is dropped silently unless the microphone is Approved, this is screen-share audio,
        /// or the one-to-one source microphone is active. With CurrentParticipant null, only the
        /// last two allow sending.
        /// </summary>
        public void SendAudioPacket(uint timestamp, byte[] sample, bool screenshare = false)
        {
            if (streamChannel == null) return;

            if(CurrentParticipant?.MicrophoneStatus != RequestStatus.Approved &&
                !screenshare &&
                !oneToOneCall.SourceMicActive)
            {
                return;
            }

            // Screen-share audio goes out on the channel ID set by SetScreenShareAudioEnabled;
            // other audio uses the channel's current output ID.
            byte inputchan = screenshare ? streamChannel.ScreenShareAudioChannelID :
                            streamChannel.CurrentOutputChannelID;

            var packet = new PacketAndStamp(sample, timestamp, inputchan);

            streamChannel.AddAudioPacket(packet);
        }

        public void SendVideoPacket(uint timestamp, byte[] frame, bool screenshare = false)
        {
            //This is the only way the delegate will send ScreenShare!
            if (streamChannel == null) return;

            // Screen-share frames use a fixed channel number; camera frames use the current output
            // channel. No microphone or view check applies to video.
            byte chan = screenshare ? (byte)0x3f :
                                        streamChannel.CurrentOutputChannelID;

            var packet = new PacketAndStamp(frame, timestamp, chan);

            streamChannel?.AddVideoPacket(packet);
        }

        public void CastVote(int answerID)
        {
            if (streamChannel == null) throw new NullReferenceException("streamChannel is null, call the connect method first");

            // Checks the last published VotingInfo, so it depends on OnVotingActivity having run
            // in the delegate view.
            if(!VotingInfo.HasVotingRight)
            {
                log.Warn(CurrentParticipant.Name + " tried to cast a vote without rights, no! >:(");
                return;
            }

            // Answer IDs are 1-based and the channel takes a 0-based index: answer 3 is sent as 2.
            var answerIndex = answerID - 1;
            log.Info($"Casting vote with id: {answerID} (index: {answerIndex})");
            streamChannel.SendVote(answerIndex);
        }

        public void RequestMicrophone()
        {
            if (streamChannel == null) throw new NullReferenceException("streamChannel is null, call the connect method first");

            // The allowed actions depend on the view; any view other than the two below throws.
            switch (viewState)
            {
                case ViewState.MeetingOrigin:
                    // In the origin view, the microphone is switched on locally, marked Approved
                    // at once, and sent as a one-to-one call update.
                    oneToOneCall.SourceMicActive = true;
                    CurrentParticipant.MicrophoneStatus = RequestStatus.Approved;
                    OnParticipantChange?.Invoke(CurrentParticipant);
                    SendOneOnOneUpdate();
                    break;
                case ViewState.MeetingDelegate:
                    // ToggleMic flips the state, so the guard keeps a repeated call from
                    // withdrawing a pending or approved request.
                    if (CurrentParticipant?.MicrophoneStatus == RequestStatus.NotRequested)
                    {
                        log.Info("Requesting microphone...");
                        streamChannel.ToggleMic();
                    }
                    break;
                default:
                    throw new InvalidOperationException($"Cannot request microhpone while in {viewState}");
            }
        }

        public void UnrequestMicrophone()
        {
            if (streamChannel == null) throw new NullReferenceException("streamChannel is null, call the connect method first");

            switch (viewState)
            {
                case ViewState.MeetingOrigin:
                    oneToOneCall.SourceMicActive = false;
                    CurrentParticipant.MicrophoneStatus = RequestStatus.NotRequested;
                    OnParticipantChange?.Invoke(CurrentParticipant);
                    SendOneOnOneUpdate();
                    break;
                case ViewState.MeetingDelegate:
                // Withdrawing is also allowed in NotAllowedPopup. With CurrentParticipant null the
                // check passes, because null differs from NotRequested.
                case ViewState.NotAllowedPopup:
                    if (CurrentParticipant?.MicrophoneStatus != RequestStatus.NotRequested)
                    {
                        log.Info("Unrequesting microphone...");
                        streamChannel.ToggleMic();
                    }
                    break;
                default:
                    throw new InvalidOperationException($"Cannot unrequest microhpone while in {viewState}");
            }
        }

        public void RaiseHand()
        {
            if (streamChannel == null) throw new NullReferenceException("streamChannel is null, call the connect method first");

            switch (viewState)
            {
                case ViewState.MeetingDelegate:
                    // With CurrentParticipant null, the comparison is false and nothing is sent;
                    // the guard keeps the toggle from lowering a raised hand.
                    if (CurrentParticipant?.RaiseHandStatus == false)
                    {
                        log.Info("Raising hand...");
                        streamChannel.ToggleRaiseHand();
                    }
                    break;
                default:
                    throw new InvalidOperationException($"Cannot raise hand when not in the meeting");
            }
        }

        public void LowerHand()
        {
            if (streamChannel == null) throw new NullReferenceException("streamChannel is null, call the connect method first");

            switch (viewState)
            {
                case ViewState.MeetingDelegate:
                    // Toggles only when the hand is raised, so repeated calls do not raise it
                    // again.
                    if (CurrentParticipant?.RaiseHandStatus == true)
                    {
                        log.Info("Lowering hand...");
                        streamChannel.ToggleRaiseHand();
                    }
                    break;
                default:
                    throw new InvalidOperationException($"Cannot lower hand when not in the meeting");
            }
        }

        public void ApproveDelegate(Guid ID)
        {
            log.Info("Approving delegate...");
            // No connection check here, unlike the request methods.
            streamChannel.ApproveDelegate(ID);
        }

        public void SendDelegateToWaitingRoom(Guid ID)
        {
            log.Info("Sending delegate to waiting toom...");
            streamChannel.SendDelegateToWaitingRoom(ID);
        }

        public void SendOneOnOneUpdate()
        {
            // Sends the whole current call object, including SourceMicActive as last set locally
            // or received.
            streamChannel.UpdateOneToOneCall(oneToOneCall);
        }

        public void RequestScreenShare()
        {
            if (streamChannel == null) throw new InvalidOperationException($"Cannot request screenshare without a connection");

            switch (viewState)
            {
                case ViewState.MeetingDelegate:
                    // Same toggle guard as the microphone: only a NotRequested status sends a
                    // request.
                    if (CurrentParticipant?.ScreenShareStatus == RequestStatus.NotRequested)
                    {
                        log.Info("Requesting screenshare...");
                        streamChannel.ToggleScreenShare();
                    }
                    break;
                default:
                    throw new InvalidOperationException($"Cannot request screenshare when not in the meeting");
            }
        }

        public void UnrequestScreenShare()
        {
            if (streamChannel == null) throw new NullReferenceException("streamChannel is null, call the connect method first");

            switch (viewState)
            {
                case ViewState.MeetingDelegate:
                    // Any status other than NotRequested, Requested or Approved, is withdrawn by
                    // one toggle.
                    if (CurrentParticipant?.ScreenShareStatus != RequestStatus.NotRequested)
                    {
                        log.Info("Unrequesting screenshare...");
                        streamChannel.ToggleScreenShare();
                    }
                    break;
                default:
                    throw new InvalidOperationException($"Cannot unrequest screenshare when not in the meeting");
            }
        }

        public void SetScreenShareState(bool status)
        {
            if (streamChannel == null) throw new InvalidOperationException("Cannot change screensharing state without a connection");
            // Turning sharing off is allowed in any view; turning it on requires the delegate
            // view.
            if(viewState != ViewState.MeetingDelegate && status)
                throw new InvalidOperationException("Cannot change screensharing state when not in the meeting");

            log.Info($"Setting screenshare state to {status}...");
            streamChannel.SetScreenShareState(status);
        }

        public void SetScreenShareAudioEnabled(bool status)
        {
            // Chooses which of two fixed channel IDs SendAudioPacket uses for screen-share audio.
            if(status)
            {
                streamChannel.ScreenShareAudioChannelID = 0xf4;
            }
            else
            {
                streamChannel.ScreenShareAudioChannelID = 0x00;
            }
        }

        public void UpdateMicVolume(int volume)
        {
            // The volume is sent as given; only incoming volumes are clamped, in
            // ProcessDeviceStatusActivity.
            if (streamChannel == null) throw new NullReferenceException("streamChannel is null, call the connect method first");

            var status = new ConnectClientDeviceStatus
            {
                InputVolume = volume,
                DeviceGuid = SystemID
            };

            streamChannel.SendDeviceStatus(status);
        }

        public void ChangeAudioChannel(int channelID)
        {
            if (streamChannel == null) throw new NullReferenceException("streamChannel is null, call the connect method first");

            // The cast keeps only the low byte, so values above 255 wrap: 256 becomes 0.
            streamChannel.ChangeAudioChannel((byte)channelID);
        }

        public void UpdateUIDetails(SystemUIdetails details)
        {
            // Serialized and queued as a control command.
            var data = Serialization.SerializeObject(details);
            streamChannel.AddCommandForControl(data, enumMviStreamingTCP.mvi_CTS_UDetails);
        }

        /// <summary>
        /// localVideoChannel is 1-based, from 1 to 6; other values throw IndexOutOfRangeException.
        /// Example: (2, 5) puts stream 5 in slot 1 and sends all six slots. The next view change
        /// clears slots set here.
        /// </summary>
        public void RequestVideoChannel(int localVideoChannel, byte StreamNumber)
        {
            videoChannels[localVideoChannel - 1] = StreamNumber;
            streamChannel.RequestVideoChannels(videoChannels);
        }

        public void RemoveVideoChannel(byte localVideoChannel)
        {
            // Clears one 1-based slot and resends the full set.
            videoChannels[localVideoChannel - 1] = 0;
            streamChannel.RequestVideoChannels(videoChannels);
        }

        /// <summary>
        /// Two fixed palettes, one for standard and one for custom answers. Answer IDs 1 to 5 get
        /// their own colour, and any other ID shares one fallback colour.
        /// </summary>
        private static string GetVoteAnswerColor(int answerID, bool customAnswers)
        {
            if (customAnswers == false)
            {
                switch (answerID)
                {
                    case 1: return "#009933";
                    case 2: return "#ff0000";
                    case 3: return "#FFBA00";
                    case 4: return "#0000ff";
                    case 5: return "#ff00ff";
                    default: return "#800080"; //Unknown
                }
            }
            else
            {
                switch (answerID)
                {
                    case 1: return "#ff6000";
                    case 2: return "#ff8000";
                    case 3: return "#ffa000";
                    case 4: return "#ffc000";
                    case 5: return "#ffe000";
                    default: return "#800080";
                }
            }
        }

        /// <summary>
        /// Only flags the channel's threads to stop; it neither calls Stop nor detaches handlers,
        /// which Disconnect does.
        /// </summary>
        public void Dispose()
        {
            if (streamChannel != null)
            {
                streamChannel.StopAllThreads = true;
            }
        }
    }
}
