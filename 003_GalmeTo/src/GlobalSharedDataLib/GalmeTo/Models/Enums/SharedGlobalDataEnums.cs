/*
 * Declares the shared enumerations for streaming packet and command types over UDP and TCP, server
 * connection states and server commands, and the kinds of element placed on a template. It also
 * covers touch input, voting, camera commands, client identities, tunnel commands, connection
 * outcomes, view and request states, activity topics, client apps, call state and conference type.
 * Many enums carry extra names from other clients whose values are set to an existing member, so
 * one number can answer to several names and a switch can list only one of them. Members without a
 * value take the previous member's value plus one; in EnumDragDropType that covers every member
 * from 0 to 217.
 */
using System;
using System.Reflection;

namespace GlobalSharedDataLib.GalmeTo.Models.Enums
{
    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum enumMviStreamingUDP
    {
        /// <summary>
        /// Numbering starts at 1, so 0, the value of an unset field, has no name and Enum.IsDefined
        /// returns false for it.
        /// </summary>
        VideoRawH264 = 1,
        VideoRawH264SPS = 2,
        AudioRawOpusMono44800 = 3,
        UDP_RawAudioStream = 4,
        UDP_RawVideoStream = 5
    }

    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum enumMviStreamingTCP
    {
        /// <summary>
        /// Values are explicit up to 74, with gaps such as 3, 11, 20, 27, 28 and 30 left unnamed. A
        /// value in a gap is not a defined member.
        /// </summary>
        none = 0,

        // Internal server - client commands
        KeepAlive = 1,
        Identify = 2, // from old MVIstreamer it is just used for api, but maybe actually different streams can be identified per communications protocol.
        RequestAudioChannel = 4,
        RequestVideoChannel = 5,
        ClaimOwnership = 6,
        BoschSWSMD = 7, // "Streaming Messaging API"
        ToAllClearSpeakers = 8, // changed to to all
        ToAllClearRequests = 9, // changed to to all
        BoschSWSMDsimple = 10, // from SWSMD API

        ToAllTriggerMic = 12,
        ToAllUpdateSpeechtime = 13,
        ToAllNewGlobalSpeechtime = 14,
        ToAllStartVote = 15,
        ToAllStopVote = 16,
        ToAllClearVote = 17,
        ToAllHoldVote = 18,
        ToAllResumeVote = 19,

        ToAllToggleRequestPerson = 21,
        ToAllDeleteSpeaker = 22,

        ToAllStartAgenda = 23,
        ToAllStopAgenda = 24,

        ToAllStartMeeting = 25,
        ToAllStopMeeting = 26,

        HomeClientConnectionResponse = 29,

        RequestMike = 31,

        DoDisconnect = 32,
        TellUIdetails = 33,
        SendUIcontent = 34,

        ToAllTriggerResponse = 35,
        ToAllNewGlobalGroupSpeechtime = 36,
        AddAllNewGlobalGroupSpeechtime = 37,

        ToAllAddRequest = 38,
        ToAllDiscMode = 39,
        ToAllMaxSpeakers = 40,
        AllSeats = 41,

        ToAllDeleteRequest = 42,
        ToAllDiscussiontemplate = 43, // "DiscussionTemplate"

        Upgrade = 44,

        RawAVdata = 45,
        AVsyncMessage = 46,

        XMLapiTunnel = 47, // blind tunnel of XML API data part
        ControlClientTunnel = 48,
        JoinMeeting = 49,

        RequestKeyframe = 50,

        CustomCommands = 51, // includes login/logout from commandbutton

        StartScreenSharing = 52,
        StopScreenSharing = 53,
        RequestScreenSharing = 54,

        ConnectClientDeviceStatus = 55,
        MouseCoordinates = 56,

        mySettings = 57, // temporary solution to synchronize local settings of webserver and mediaserver

        // media server only:
        TCPIPtunnel = 58,
        ConnectServers = 59,

        AddRoomRequest = 60,
        RemoveRoomRequest = 61,

        ScreenSharingIsLive = 62,

        RunWindowsUpdate = 63,
        ForceReboot = 64,
        RequestEchoAudio = 65,
        StartEchoAudioRecord = 66,
        StopEchoAudioRecord = 67,
        ToAllTriggerRaiseHands = 68,
        ToAllDeleteRaiseHands = 69,
        SendRemoteParticipationProfile = 70,
        ApproveDelegateFromWaitingList = 71,
        ToAllRequestsTemplate = 72,
        OneToOneCall = 73,
        SendDelegateToWaitingList = 74,

        // The connect client's names. Where a name above is the same command, the new name takes
        // its value; the rest count on from 75.
        ConnectHandshakeRequest = KeepAlive,
        Identification = Identify,
        SSLUpgradeConfirm = HomeClientConnectionResponse,
        SerializedActivity = BoschSWSMD,
        TCP_ForConnectionLess = RawAVdata,
        TCP_Disconnect = DoDisconnect,
        mvi_CTS_UDetails = TellUIdetails,
        mvi_STC_UIdetails = SendUIcontent,
        AudioChannel = RequestAudioChannel,
        ChannelRequest = RequestVideoChannel,
        ParticipantRequestJoinMeeting = JoinMeeting,
        QueryMicrophoneActive = RequestMike,
        QueryApproveDelegate = ApproveDelegateFromWaitingList,
        QueryDelegateToWaitingroom = SendDelegateToWaitingList,
        OneToOneCallState = OneToOneCall,
        ScreenShare = RequestScreenSharing,
        ScreenShareState = ScreenSharingIsLive,
        mvi_STC_Screenshare_Begin = StartScreenSharing,
        mvi_STC_Screenshare_End = StopScreenSharing,
        DeviceStatus = ConnectClientDeviceStatus,
        Tunnel = TCPIPtunnel,
        mvi_STC_ControlClient_TunnelData = ControlClientTunnel,
        mvi_STC_RequestKeyframe = RequestKeyframe,
        VideoChannelCountDecrease = AVsyncMessage,
        /// <summary>
        /// mvi_STC_TractorBeamStart shares 44 with Upgrade.
        /// </summary>
        mvi_STC_TractorBeamStart = Upgrade,
        /// <summary>
        /// The numbers here and below are explicit, so moving an alias line in between them changes
        /// no value.
        /// </summary>
        SerializedActivityOperation = 75,
        mvi_STC_Identity = 76,
        QueryRaisedHand = 77,
        mvi_STC_Screenshare_Ok = 78,
        mvi_STC_ParticipantsStatus = 79,
        mvi_oneToOneCallUpdate = 80,
        RestTunnel = 81,
        RestTunnelUI = 82,
        UploadCompleted = 83,
        ViewingCloseRequest = 84,
        /// <summary>
        /// EventRelease takes 56 from MouseCoordinates. The two heartbeat names below take 66 and
        /// 67 from StartEchoAudioRecord and StopEchoAudioRecord, so a value of 66 stands for both
        /// an echo recording start and a heartbeat message.
        /// </summary>
        EventRelease = MouseCoordinates,
        Heart_BeatMessage = StartEchoAudioRecord,
        Heart_BeatCompleteMessage = StopEchoAudioRecord,
        /// <summary>
        /// The new numbers end at 86, so the next free value in this enum is 87.
        /// </summary>
        Heart_BeatMessage_ACK = 85,
        Heart_Beat = 86
    }

    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum EnumServerState
    {
        /// <summary>
        /// disabled is 0, so a field never set reads as disabled; the other states rise from 1 to
        /// 3.
        /// </summary>
        disabled = 0,
        StandbyServerConnection = 1,
        FullServerConnection = 2,
        ClaimOwnershipConnection = 3,

    }
    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum EnumServerCommandType
    {
        /// <summary>
        /// Every value is explicit, and source order differs from numeric order in places:
        /// GetLocalDeviceStatus at 117 follows RawVideoNack at 118. Unused numbers include 19, 21,
        /// 30, 51 to 98, 119, 124, 127, 133 and 134.
        /// </summary>
        None = 0,
        Disconnect = 1,
        KeepAlive = 2,
        ClientInfo = 3, // old
        Status = 4,
        YourGuid = 5,
        ForceRestart = 6,
        ShowVideoSource = 7,
        Upgrade = 8,
        HideVideoSource = 9,
        ClientInfoAndroid = 10, // old
        StatusAndroid = 11, // old
        test = 12,
        test2 = 13,
        Minimize = 14,
        FullScreen = 15,
        OpenEditWindow = 16,
        ShowImageAtPointer = 17,

        IDcardStatus = 18, //  client->server: string with 3 objects, status, current-stage and readthis
        // server->client: string with command, status, object
        UpdateClientName = 20,
        OpenEditor = 22,

        IDcardStatusBin = 23, // uses same structure as ascii
        SetFixedIpAddress = 24,

        SendAndroidUnicastVideoAddress = 25,
        OpenFileDialog = 26,
        DoMMDvideoRestart = 27,
        MMDlanguageList = 28, // from server to client
        LocalStreamData = 29, // change live variables
        AllIconObjectCoordinates = 31,  // all defined icon objects and there location on synoptic. To create touch overlay.

        ShowVideoChannelSource = 32, // for new "fake video channels"

        ClientInfoAPI = 33, // info from appClientViewer to server
        StatusAPI = 34, // info from appClientViewer to server

        ShowBrowserCoords = 35,
        BrowserUrls = 36,
        MMDlanguageChannel = 37,
        CameraClientControlCommands = 38,
        OpenEditWindowSecret = 39,
        AnsImages = 40,
        ListOfHashes = 41,
        ShowWaitCursor = 42,

        DirectXmlBasedAPIcommand = 43,

        OpenMMDintents = 44,
        VolumeLevel = 45,
        Upgrade2 = 46,
        OpenEditWindow2 = 47,
        SaveFileDialog = 48,
        CameraClientControlCommandList = 49,
        ShowChatAtCoords = 50,

        ShowAck = 99, // ACK

        Show = 100, //Cmd show saved graphics replyst.
        CloseApplication = 101,
        HideSystemUI = 102,
        ShowSystemUI = 103,
        ResetLocalGuid = 104,
        ShowDifference = 105,
        ControlToCamClientData = 106, // serial command data to be pushed to camclientviewer control to sony cam
        ShowRaw32Bit = 107,
        ChangeVideoChannel = 108,
        GetCamSettings = 109,
        SetCamSettings = 110,
        MVIserverCustomLegendText = 111,
        MeetingToReporter = 112,
        ReporterCustomerArguments = 113,
        SetReporterSettings = 114,
        RawVideo = 115,
        RawVideoAck = 116,
        RawVideoNack = 118,
        GetLocalDeviceStatus = 117,
        StartVideoSharing = 120,
        StopVideoSharing = 121,
        MousePosition = 122,
        EmulateClientKeyPress = 123,

        SetStreamOutput = 125,
        UploadEasyConfConnectCertificate = 126,

        SwitchMMDFeed = 128,
        SwitchMMDToFeed_1 = 129,
        SwitchMMDToFeed_2 = 130,
        SwitchMMDToFeed_3 = 131,
        SwitchMMDToFeed_4 = 132,

        NewVideoTemplateConfiguration = 135,
        RequestInitialVideoTemplateConfiguration = 136,
        XMLmetadataUpdate = 137,
        SelectedVideoChannels = 138,
        RawVideoFromRemoteChannels = 139,

        ChatEvent = 140,

        /// <summary>
        /// At 65535, Broadcast lies far above the 200 to 208 block declared later in the list, so
        /// neither range reaches the other.
        /// </summary>
        Broadcast = 0xFFFF,

        // The Windows client's names for the commands of the control tunnel (StreamSession).
        Acknowledge = ShowAck,
        Ping = KeepAlive,
        BusyState = ShowWaitCursor,
        IconObjects = AllIconObjectCoordinates,
        ExcelImport = OpenFileDialog,
        TextInput = 141,
        TextInputMultiline = 142,
        ParticipantInfo = 143,
        TouchEvent = 144,
        SetArea = 145,
        FileList = 146,
        ImageData = 147,
        FrameData = 148,
        FrameUpdate = 149,
        BrowserSettings = 150,

        // The Windows client's names of the same commands (ServerConnection, ServerConnection2).
        Heartbeat = KeepAlive,
        DISCONNECT = Disconnect,
        MUIP_CLIENT_INFO = ClientInfo,
        CAMERA_CONTROLS = CameraClientControlCommands,

        // The video server's commands (ServerConnection2), numbered apart from the others.
        WELCOME = 200,
        RECORDING_START = 201,
        RECORDING_STOP = 202,
        RECORDING_RESTART = 203,
        RECORDING_UPDATE = 204,
        VIDEO_CONNECTION_STOP = 205,
        UPDATE_MVI_STATISTICS = 206,
        CONFERENCE_UPDATE = 207,
        PRESENTER_POINTER = 208
    }
    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum EnumDragDropType
    {
        /// <summary>
        /// Every member up to VideoTemplateInputPosition takes its place in the list, from Seat at
        /// 0 to VideoTemplateInputPosition at 217; the regions change no value. Inserting or
        /// removing one member shifts all later values, every second name below that points at
        /// them, and the 218 of None.
        /// </summary>
        Seat,
        VirtualSeat,
        SynopticCameraIcon,
        Icon,
        IconNFC,
        Label,

        //Phase 2.0: real xamarin client
        #region real!
        #region For API interface Drag & Drop

        VoteTitle,
        VoteDescription,

        /// <summary>
        /// Answer1 is 8. Seat to Label take 0 to 5, and the two vote text members take 6 and 7.
        /// </summary>
        Answer1,
        Answer2,
        Answer3,
        Answer4,
        Answer5,
        Answer6,
        AnswerMultiVote,

        PercentageAnswer1,
        PercentageAnswer2,
        PercentageAnswer3,
        PercentageAnswer4,
        PercentageAnswer5,
        PercentageAnswer6,
        PercentageMultiVote,

        labelAnswer1,
        labelAnswer2,
        labelAnswer3,
        labelAnswer4,
        labelAnswer5,
        labelAnswer6,
        labelMultiVote,

        SpecialLabelDecidingVote,

        TotalVoted,
        TotalNotVoted,
        NotVotedLabel,

        AttendancePresent,
        AttendenceNotPresent,
        VotingRightsPresent,
        VotingRightsNotPresent,

        PresenterWindow,

        CurrentDate,
        CurrentTime,
        CurrentTimeSeconds,
        RemainingVoteTime,

        TotalYesNoAstainDnpv,
        AuthorizedMinusTotalCasted,

        QuorumLabel,
        QuorumResult,
        QuorumTextResult,
        QuorumRequired,
        QuorumCurrent,

        CustomerOption1,

        MajorityTextResult,
        MajorityRequired,
        MajorityCurrent,

        MajorityRequiredLabel,
        MajorityCastLabel,
        MajorityMixQuorumActiveLabel,

        AnalogClock,

        AmountSpeaking,
        AmountInRequestList,

        #region obsolete Touch (use iconid?)
        /// <summary>
        /// TouchAnswer1 is 59. This block runs to TouchWelcomeMessage at 71 and still counts, so
        /// removing its thirteen members would lower every later value by 13.
        /// </summary>
        TouchAnswer1,
        TouchAnswer2,
        TouchAnswer3,
        TouchAnswer4,
        TouchAnswer5,
        TouchAnswer6,
        TouchAnswerMultiVote,
        TouchStartVote,
        TouchStopVote,
        TouchClearVote,

        TouchCurrentDelegateName,
        TouchCurrentDelegateTitle,
        TouchWelcomeMessage,
        #endregion

        DelegateSpeechTimerControl,
        RequestListControl,
        RaiseHandsListControl,
        CustomRequestListControl,
        CustomSeatrelatedHelp,
        SpeakerListControl,
        SetupTimeAllDelegates,
        DesktopShareControl,
        ScrollTextList,
        DelegateSeatAssignmentPresetList,
        VoteMikeRightsControl,

        NotAssignedDelegates,
        AllDelegates,
        MeetingsList,
        AgendasList,
        VotingsList,
        AgendaVoteList,
        CameraTourList,

        AllDelegateDataBase,
        SelectedMeetingDelegates,
        ExcelImportLog,

        CameraSeatsList,
        CameraRoomsList,
        CameraTemplatesList,
        CameraActiveSeatsList,
        VotingsResultsList,
        VotingsGroupResultsList,

        UserLoginList,
        AttendanceList,

        #region Timers
        TellerMotioning,
        GenericMinuteTimer,
        AllGroupTimesAdded,
        TimedSpeechTimePauzeRemaining,
        #endregion

        #region Touch Actions (use iconids?)
        /// <summary>
        /// TouchControlAction is 105, a value that several second names below reuse.
        /// </summary>
        TouchControlAction,
        TouchChangeTemplate,
        TouchChangeRemoteSingle,
        TouchChangeRemoteMulti,
        TouchGenericButtonApi,
        TouchCAMTemplate,
        TouchPlusAction,
        TouchMinusAction,
        TouchMVIaction,
        TouchMVIsetting,
        TouchTriggerMultiButtonTemplate,
        #endregion

        SliderbarControl,
        DropdownMenu,
        PresentationSourceList,
        PieChartControl,

        PreparedVoteTitle,
        PreparedVoteDescription,
        PreparedVoteTemplateName,
        PreparedVoteIDorNumber,

        PreparedAgendaTitle,
        PreparedAgendaDescription,
        PreparedAgendaIDorNumber,

        PreparedMeetingTitle,
        PreparedMeetingDescription,
        PreparedMeetingIDorNumber,

        CamSelectedSpeakerName,

        LabelTimerRunning,

        labelTimerSet,

        LabelMMPowerTimer,

        VoteTitle2,
        VoteDescription2,
        VoteTemplateName2,

        AgendaTitle2,
        AgendaDescription2,
        ActiveSubAgendaTitle,
        ActiveSubAgendaDescription,

        MeetingTitle2,
        MeetingDescription2,

        SystemName,

        VideoWindow,
        VideoWindowWebcam,
        VideoWindowSelectedRemote,
        VideoChannelsWindow,
        SelectedVideoWindow,
        BrowserWindow,

        ParticipantChatWindow,
        ParticipantChatNotificationCount,

        Rectangle,

        VotingBarHorizontal,
        VotingBarVertical,
        VolumeBarHorizontal,
        VolumeBarVertical,
        ScrollText,

        CardInsertedID,
        CardSelectedID,

        VariousPhoto,
        VariousDelegateName,
        VariousDelegateFirstName,
        VariousDelegateMiddleName,
        VariousDelegateLastName,
        VariousDelegateTitle,
        VariousDelegateGroup,
        VariousDelegateEmail,
        VariousDelegateCounty,
        VariousDelegateSpeechtime,

        VariousDelegateSpeechtimeInMeeting,
        VariousDelegateSpeechtimeSinceStartMic,
        VariousDelegateSpeechtimeColorFillRed,
        VariousDelegateSpeechtimeColorFillYellow,
        VariousDelegateSpeechtimeColorFillGreen,

        VariousDelegateGroupSpeechtime,
        VariousGroupSpeechtime,
        VariousGroupName,

        // Agenda.XML and Discussion.XML in syncronisation
        MeetingStartTime,
        MeetingEndTime,
        MeetingTimeElapsedSinceStart,
        MeetingTimeLeftTillEnd,

        AgendaTimeSinceStart,
        CustomTimerRemain,
        CustomTimerUp,
        RemoteControlledLabel,

        GenericEditableTextField,

        LabelRecordingDuration,
        LabelRecordingRemaining,
        LabelRecoringSize,
        LabelRecoringRemainingSize,
        CustomRecordingTag,

        LabelPassWord,

        LabelUseNFC,
        MMDlanguageList,

        AmountOfMeetings,
        AmountOfAgendas,
        AmountOfVotes,
        AmountOfParticipants,
        AmountOfUnassignedDelegates,
        AmountOfActiveSpeakers,
        AmountOfRequestList,
        AmountInPinnedList,
        AmountInPinnedListBrack,
        NrAttendancePresentPerGroup,
        NrAttendancePresentPerGroupExcept,

        LabelClientVersion,
        LabelMinimalVersion,

        CamLabelManualName,
        CamLabelManualTitle,
        CamLabelManualGroupName,
        CamLabelManualSpeechtime,

        ConnectRejectedReason,
        ConnectParticipantInvitationList,
        ConnectVolumeControl,
        ConnectMicrophoneControl,
        ConnectAllAudioControl,
        VideoTemplateInputPosition,

        #endregion
        #endregion

        // The Windows client's names. A name of a type above takes that type's value; the rest
        // count on from 218.
        EnumDragDropIcon = TouchControlAction,
        EnumDragDropTypeListBoxMenu = TouchControlAction,
        EnumDragDropButton = TouchChangeTemplate,
        EnumDragDropTypeListBoxRoll = TouchChangeTemplate,
        EnumDragDropTranslationChannel = TouchPlusAction,
        EnumDragDropTypeChannelUp = TouchPlusAction,
        EnumDragDropTranslationChannelMinus = TouchMinusAction,
        EnumDragDropTypeChannelDown = TouchMinusAction,
        EnumDragDropMultivoteTouchControl = TouchAnswerMultiVote,
        EnumDragDropTypeListBoxProperty = TouchAnswerMultiVote,
        EnumDragDropMultiVoteNumber = AnswerMultiVote,
        EnumDragDropMultiVoteContainer = labelMultiVote,
        EnumDragDropMultiVoteBarContainer = VotingBarVertical,
        EnumDragDropMultiVoteNameText = VoteTitle,
        EnumDragDropMultiVoteMajorityText = MajorityTextResult,
        EnumDragDropMultiVoteQuorumText = QuorumTextResult,
        EnumDragDropMultiVoteTotalCastsText = TotalVoted,
        EnumDragDropMultiVoteNumberOfVotersWithoutVoteText = TotalNotVoted,
        EnumDragDropMultiVoteStopIcon = ParticipantChatNotificationCount,
        EnumDragDropVoting = ConnectRejectedReason,
        SpeechTimeIcon = AllDelegates,
        EnumDragDropTouchpadStatus = VideoWindow,
        EnumDragDropClosingTimeColor = VideoWindowWebcam,
        EnumDragDropInfoTouchpadColor = VideoWindowSelectedRemote,
        EnumDragDropTouchControlPadEdit = SelectedVideoWindow,
        EnumDragDropDefaultText = Label,
        EnumDragDropMeetingSubject = MeetingTitle2,
        EnumDragDropAgendaLabelHost = AgendaTitle2,
        EnumDragDropPresenterLabel = SystemName,
        EnumDragDropDateLabel = CurrentDate,
        EnumDragDropTimeLabel = CurrentTime,
        EnumDragDropUser = VariousDelegateName,
        BUILTIN_CONNECTALLQUICKCONTROL = ConnectAllAudioControl,
        /// <summary>
        /// None is 218, not 0. A field never assigned reads as Seat, so a test for None does not
        /// catch an unset value.
        /// </summary>
        None = VideoTemplateInputPosition + 1,
        EnumDragDropTranslationChannelNumber,
        EnumDragDropTypeListBoxChannels = EnumDragDropTranslationChannelNumber,
        /// <summary>
        /// EnumDragDropTranslationChannelNumber and EnumDragDropTypeListBoxChannels are both 219,
        /// and this member is 220. EnumDragDropAgendaLabel, with no value, takes 220 + 1 = 221, so
        /// the list ends with EnumDragDropEventLabel at 231.
        /// </summary>
        EnumDragDropTypeListBoxVoting = EnumDragDropTranslationChannelNumber + 1,
        EnumDragDropAgendaLabel,
        EnumDragDropStatusText,
        EnumDragDropStatusColor,
        EnumDragDropStopCamPositionIcon,
        EnumDragDropPinnedVideoIcon,
        EnumDragDropAllVideosIcon,
        EnumDragDropIconPositionMic,
        EnumDragDropMeetingSubjectNum,
        EnumDragDropAgendaLabelHostNum,
        EnumDragDropDefaultTextNum,
        EnumDragDropEventLabel
    }
    public enum enumTouchMethod
    {
        /// <summary>
        /// none to wheeldown are 0 to 7. The capitalised and prefixed names reuse down, up, wheelup
        /// and wheeldown, so a case-sensitive parse of "Up" or "up" gives 2. drag, rightdown and
        /// rightup have no second name.
        /// </summary>
        none,
        down,
        up,
        drag,
        rightdown,
        rightup,
        wheelup,
        wheeldown,
        Down = down,
        Up = up,
        enumTouchMethod_DOWN = down,
        enumTouchMethod_UP = up,
        enumTouchMethod_WHEELUP = wheelup,
        enumTouchMethod_WHEELDOWN = wheeldown
    }

    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum EnumVoteState
    {
        /// <summary>
        /// VotingInPrgress is 0, so an unset field holds that state; VotingCleared is 3.
        /// </summary>
        VotingInPrgress,
        VotingStopped,
        VotingSelected,
        VotingCleared
    }

    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum EnumSonyCamCommandType
    {
        /// <summary>
        /// none is 0 and the command kinds count up from 1 in list order, ending with ResetPTZDrive
        /// at 40.
        /// </summary>
        none,
        PTMovement,
        ZMovement,
        RecallPreposDirect,
        RecallPreposDirectOverview,
        RecallPreposPT,
        RecallPreposZ,
        RecallFocus,
        Setting,
        ManualFocus,
        ClearQueue,
        CameraPreposDone,
        CameraSendPostProcess,
        ExtraDelay,
        ColorWB,
        ColorWBred,
        ColorWBblue,
        ColorShut,
        ColorShutShut,
        ColorShutIris,
        ColorShutGain,
        ColorHue,
        ColorGamma,
        ColorColorGain,
        ResetSeqNumberSony,
        GetValuePT,
        GetValueZ,
        SetFocusMode,
        GetValueFocus,
        FocusOneShot,
        FocusFar,
        FocusNear,
        FocusStop,
        SetHiRes,
        SetWB,
        SetExposureMode,
        SetShutter,
        SetIris,
        SetAddress,
        ColorSettingsDone,
        ResetPTZDrive
    }
    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum IdentityType
    {
        /// <summary>
        /// Room is 0, the value of an unset field, and Normal is 8.
        /// </summary>
        Room,
        HomeUser,
        RemoteAudio,
        Interpreter,
        RoomCamSoftware,
        RoomServer,
        Special1, // was: INWEBvideo
        RoomRedistServer,
        Normal
    }
    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum EnumTunnelCommands
    {
        /// <summary>
        /// Three values, 0 to 2, each with three names: data, Data and TunnelData are 0; connect,
        /// Open and OpenTunnel 1; disconnect, Close and CloseTunnel 2.
        /// </summary>
        data,
        connect,
        disconnect,
        Data = data,
        Open = connect,
        Close = disconnect,
        TunnelData = data,
        OpenTunnel = connect,
        CloseTunnel = disconnect
    }
    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum RejectedReason
    {
        /// <summary>
        /// Counted from 0 in list order: UpgradeFailed is 20, ClientInWaitingQueue 35 and
        /// ApprovedAsTechnician 36. NotSet below is a second name for none.
        /// </summary>
        none = 0,
        NoServerActive = 1,
        NoMoreLicenses,
        PassCodeNotAccepted,
        ServerNotAcceptingMoreClients,
        ConnectionTimedOut,
        SeatInUse,
        SeatNotIdentified,
        UserInUse,
        NoMoreSeatsAvailable,
        NotPartOfMeeting,
        WaitWhileMeetingStartInProgress,
        ClientRequiredToUpgrade,
        MeetingNotYetStarted,
        MatchingRoomNotFound,
        RemoteParticipantNotAuthorized,
        WaitingForUpgrade,
        ExpiredInvitation,
        MissingInvitationFile,
        ApprovedWithControlRights,
        UpgradeFailed,
        Continue,
        ConnectedButRoomNoResponse,
        RoomSubscriptionIsDisabled,
        FinishingUpgrade,
        ConnectedRoomIsNotTheOwner,
        ConnectedOwnershipUsesWrongDongle,
        LicenseNoMoreTransfersLeft,
        LicenseReturnedOK,
        LicenseGetOK,
        LicenseGetNotOK,
        LicenseClosed,
        UseRedistServerDetails,
        RemoteServerNotTrustedCertificate,
        ClientNotLocalHost,
        ClientInWaitingQueue,
        ApprovedAsTechnician,
        NotSet = none,
        ServerCertificateRejected = RemoteServerNotTrustedCertificate,
        /// <summary>
        /// Accepted is ApprovedAsTechnician + 1, which is 37, so the members after it run 38 to 44
        /// without meeting any value above.
        /// </summary>
        Accepted = ApprovedAsTechnician + 1,
        SwapFail,
        SSLUpgradeRequest,
        SoftwareUpgrading,
        UserDisconnected,
        SystemNotPrivilaged,
        LocationNotPrivilaged,
        InvalidOrNotLoadedInviteFile,
        /// <summary>
        /// hostWaiting is 35 like ClientInWaitingQueue. A member added after it with no value would
        /// get 36, the value of ApprovedAsTechnician.
        /// </summary>
        hostWaiting = ClientInWaitingQueue
    }
    public enum ViewState
    {
        LandingPage,
        WaitingRoomPage,
        InMeeting,
        TechnicianPage,
        /// <summary>
        /// The connect library's states; NotConnected is 0, the state before any meeting.
        /// </summary>
        NotConnected = LandingPage,
        MeetingDelegate = InMeeting,
        /// <summary>
        /// MeetingOrigin is TechnicianPage + 1, which is 4, and NotAllowedPopup follows at 5; the
        /// other connect names reuse the page values 0 to 3.
        /// </summary>
        MeetingOrigin = TechnicianPage + 1,
        NotAllowedPopup,
        WaitingRoom = WaitingRoomPage,
        Meeting = InMeeting,
        /// <summary>
        /// A member added after Technician with no value would get 4, the value of MeetingOrigin.
        /// </summary>
        Technician = TechnicianPage
    }
    public enum RequestStatus
    {
        /// <summary>
        /// Only three values exist, 0, 1 and 2, and the other twelve names all point at them.
        /// Enum.ToString on 2 may therefore give Active, Approved, TALKING, Granted or Accepted, so
        /// comparisons should use the value.
        /// </summary>
        None,
        Requested,
        Active,
        NotRequested = None,
        Approved = Active,
        // The names the Windows client's files use.
        RequestStatus_None = None,
        none = None,
        NONE = None,
        requested = Requested,
        WAITING = Requested,
        Pending = Requested,
        TALKING = Active,
        Granted = Active,
        Accepted = Active,
        /// <summary>
        /// NotWorking closes the list at 0, so a member added after it with no value would get 1
        /// and share Requested's value.
        /// </summary>
        NotWorking = None
    }

    public enum VotingStatus
    {
        /// <summary>
        /// Numbered by list order: ToVotingSpectateTemplate is 0 and ToVotingStartTemplate is 3.
        /// </summary>
        ToVotingSpectateTemplate,
        UpdateVotingResults,
        ToVotingEndTemplate,
        ToVotingStartTemplate
    }

    /// <summary>
    /// The topic of a serialized activity: the first four bytes of its header. Both names of a
    /// topic share one value.
    /// </summary>
    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum EnumTopic
    {
        /// <summary>
        /// MeetingAct starts at 1, so a topic of 0 is not a defined member; SessionAct is 6.
        /// </summary>
        MeetingAct = 1,
        SeatAct,
        DiscussionAct,
        VotingAct,
        ParticipantAct,
        SessionAct,
        MeetingActivity = MeetingAct,
        SeatActivity = SeatAct,
        DiscussionActivity = DiscussionAct,
        VotingActivity = VotingAct,
        ParticipantActivity = ParticipantAct,
        SessionActivity = SessionAct
    }

    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum ClientDeviceApp
    {
        /// <summary>
        /// Windows is 0, the value of an unset field, and MVI_ECCService is 3.
        /// </summary>
        Windows,
        Mac,
        SuperSlim,
        MVI_ECCService
    }

    /// <summary>
    /// The state of a one-to-one call.
    /// </summary>
    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum ConnectionState
    {
        /// <summary>
        /// Two values only: 0 for Disconnected and ConnectionState_Filled, and 1 for inConnection,
        /// ConnectionState_Converse and OnCall.
        /// </summary>
        Disconnected,
        inConnection,
        ConnectionState_Filled = Disconnected,
        ConnectionState_Converse = inConnection,
        OnCall = inConnection
    }

    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum EnumConferenceType
    {
        /// <summary>
        /// None is 0, the value of an unset field, and ParticipantVideo is 1.
        /// </summary>
        None,
        ParticipantVideo
    }
}
