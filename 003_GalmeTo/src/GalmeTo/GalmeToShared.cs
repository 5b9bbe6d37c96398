/*
 * Declares the enumerations that the activity, layout, camera, seating, microphone, command and
 * chat code share, plus one class of three integer constants. Nothing here runs: each enum only
 * fixes which number stands for which name, and that number is what gets stored and compared.
 * Several enums add second names that take an existing member's value, so one number can answer to
 * two names. A switch can then list only one of those names as a case label. A member without an
 * explicit value takes the previous member's value plus one, so inserting or reordering members
 * shifts every later number.
 */
using System;
using System.Reflection;
using GlobalSharedDataLib.GalmeTo.Models.Enums;

namespace GalmeTo
{
    /// <summary>
    /// Numbered from 0 in declaration order: SystemStarted is 0, RequestListUpdated 13,
    /// VotingStopped 26 and MeetingBehaviorUpdated 49. The explicit values 50 to 57 start right
    /// after MeetingBehaviorUpdated. Inserting one member anywhere above it would push
    /// MeetingBehaviorUpdated to 50, the value of Restart.
    /// </summary>
    public enum EnumActivityType
    {
        // API few
        SystemStarted,
        SystemStopped,

        MeetingDataUpdated,
        MeetingStarted,
        MeetingStopped,

        ParticipantAdded,
        ParticipantRemoved,

        SessionDataUpdated,
        SessionStarted,
        SessionStopped,
        SessionSuspended,
        SessionResumed,

        DiscussionDataUpdated,
        RequestListUpdated,
        ResponseListUpdated,
        ActiveListUpdated,
        ActiveResponseListUpdated,

        SpecialEquipmentListUpdated,

        SeatAdded,
        SeatUpdated,
        SeatRemoved,

        SeatPriorityButtonActivated,
        SeatPriorityButtonDeactivated,

        ParticipantUpdated,

        VotingDataUpdated,
        VotingStarted,
        VotingStopped,
        VotingOnHold,
        VotingResumed,
        VotingSelected,
        VotingInterimResult,

        // LIBSTREAM/INDUCTION/WIRELESS/Etc
        AttendanceRegistrationStarted,
        AttendanceRegistrationStopped,

        InterpretationTranslationStarted,
        InterpretationTranslationStopped,

        ServiceCallStarted,
        ServiceCallIsBeingServiced,
        ServiceCallHandled,

        BoothInUse,
        BoothNotInUse,

        DeskAdded,
        DeskRemoved,

        ChannelTestStarted,
        ChannelTestStopped,

        MicrophoneTestStarted,
        MicrophoneTestEnded,
        MicrophoneTestCanceled,
        MicrophoneTestFailed,

        MeetingPreperationStarted,

        MeetingBehaviorUpdated,

        // The connect library's names; a name of a type above takes that type's value.
        NewRequestList = RequestListUpdated,
        DiscussionRequestList = RequestListUpdated,
        AddedNewSession = SessionStarted,
        VotingEnded = VotingStopped,
        Restart = 50,
        Info = 51,
        Update = 52,
        Upgrade = 53,
        Create = 54,
        Remove = 55,
        Voting = 56,
        VotingStartedCustom = 57,
        // No activity yet: the type of a new activity.
        None = SystemStarted,
        /// <summary>
        /// Election shares 26 with VotingStopped and VotingEnded, so a value of 26 cannot tell the
        /// three names apart.
        /// </summary>
        Election = VotingStopped,

        /// <summary>
        /// These two sit at 1000 and 1001, far from the counted range that ends at 57, so adding
        /// members before them changes neither value.
        /// </summary>
        SpeechTimeUpdated = 1000,
        RaiseHandsListUpdated = 1001

    }

    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum EnumAllignment
    {
        /// <summary>
        /// Only three values exist, 0, 1 and 2; the other five names are second names for them.
        /// </summary>
        Middle = 0,
        Left,
        Right,
        /// <summary>
        /// The lower-case names let a case-sensitive Enum.Parse of "center", "left" or "right"
        /// succeed, giving 0, 1 and 2.
        /// </summary>
        center = Middle,
        left = Left,
        right = Right,
        /// <summary>
        /// STRETCH takes Left's value 1, so a stretched alignment and a left alignment are the same
        /// number.
        /// </summary>
        STRETCH = Left,
        /// <summary>
        /// Center closes the list at 0, so a member added after it without a value would get 1 and
        /// share Left's value.
        /// </summary>
        Center = Middle
    }

    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum EnumCameraBrand
    {
        /// <summary>
        /// None is 0 and the brands count up from 1 in declaration order, ending at 12. A stored
        /// brand number changes if members are inserted or reordered.
        /// </summary>
        None = 0,
        Bosch,
        PanasonicHE40s,
        ViscaEVID100,
        ViscaH800,
        LumensVCA50P,
        HikVisionONVIV,
        FixedCamera,
        AvonicCM40_60,
        Minrray,
        Onvif,
        Vaddio,
        NDI
    }

    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum EnumAPIloginMode
    {
        /// <summary>
        /// FixedSeating is 0, so it is the mode of any field never assigned; FreeSeating is 3.
        /// </summary>
        FixedSeating,
        FreeSeatingCards,
        AuthenticateAtFixedSeat,
        FreeSeating //token : use a combination of FreeSeatingCards and AuthenticateAtFixedSeat
    }

    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum EnumApiMicState
    {
        /// <summary>
        /// Off, On and Muted are three separate states 0, 1 and 2; On | Muted gives 3, which has no
        /// name.
        /// </summary>
        Off = 0x00,
        On = 0x01,
        Muted = 0x02
    }

    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum EnumCamControlChairmanMode
    {
        Normal = 0, // -> Normal: Place Chairman by time priority order in the speakerlist
        ChairmanLast = 1, // -> Chairman Last: Let Chairman speak after all other speakers. If there are multiple Chairmans, select Chairman with chronological priority
        ChairmanFirst = 2, // -> Chairman First: Place Chairman at the front of the speaker list, except when other speaker has higher priority than Chairman
        NoChairman = 3, // -> No Chairman: Camera Control View1-4 Shows all participants
        OnlyChairman = 4, // -> Only Chairman: Show Chairman only. Ignore other speakerlist.
        WhenOnlyChairmanSpeaking = 5 // -> When Only Chairman Speaking: Only show speaker if that speaker is a Chairman.
    }

    public enum DrawDelegateEnum
    {
        none,
        speaker,
        request,
        response,
        Group,
        raisehands,
        /// <summary>
        /// DrawNothing is a second name for 0. A member added after it without a value would get 1,
        /// the value of speaker.
        /// </summary>
        DrawNothing = none
    }

    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum EnumCamControlVotingMode
    {
        Normal = 0, // Normal. Show n Participant Views if voting is on
        ShowOverview = 1, // Show Overview: Camera Cotrol View1 only shows overview camera. All other participants views are shown
        ShowChairman = 2 // Only Chairman: Show Chairman only. Ignore other speakerlist.
    }

    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum DisableDelegateSettings
    {
        Off = 0,
        DisableFixedSeats = 1,
        DisableAll = 2
    }

    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum DocumentType
    {
        WebUrl,
        FilePath
    }

    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum AnswerChangeType
    {
        /// <summary>
        /// The numbers do not follow the names: Answer2 is 0, Answer3 is 1 and NotVoted is 2.
        /// </summary>
        Answer2,
        Answer3,
        NotVoted
    }

    /// <summary>
    /// Every member has an explicit value, so source order does not matter; CustomButtonsList at
    /// 132 is written before CamPreSetCameraNumber at 126. Numbers are left unused between groups,
    /// such as 16, 17, 22 and 23. The compiler accepts two members with one number, so a new
    /// command must be given a number no other member already has.
    /// </summary>
    public enum EnumAPICommandType
    {
        None = 0,

        Disconnect = 1,

        PressPresenterButton1 = 2,
        PressPresenterButton2 = 3,
        PressPresenterButton3 = 4,
        PressPresenterButton4 = 5,
        PressPresenterButton5 = 6,
        PressPresenterButton6 = 7,
        PressPresenterButton7 = 8,
        PressPresenterButton8 = 9,
        PressPresenterClearVotingresults = 10,

        SendCustomMessageSendButton = 11,
        SendCustomMessagePreviewButton = 12,

        ReqAPIinfo = 13, // request from client to server
        APIinfo = 14, // answer from server to client

        APIMeetingtoReporter = 15,

        SpeakerNameChange = 18, // SpeakerNameChange|Speaker1|Speaker2|Speaker3|Speaker4
        SpeakerNameDisable = 19, // SpeakerNameDisable|Speaker1|Speaker2|Speaker3|Speaker4

        SendSynopticTemplate = 20,
        ReqSynopticTemplates = 21,
        AnsSynopticTemplates = 24,
        DeleteSynopticTemplate = 25,

        // test over wifis
        CapturePayload = 26,
        CaptureStart = 27,
        CaptureStop = 28,
        CapturePayloadAck = 29,
        CaptureStatus = 30,

        OpenImageGroupDBs = 31,
        OpenGroupDBs = 32,

        ReqConfig = 33,

        CmdUpgrade = 34,

        CamSetAmountOfSpeakers = 37,
        CamSetSpeaker1 = 38,
        CamSetSpeaker2 = 39,
        CamSetSpeaker3 = 40,
        CamSetSpeaker4 = 41,
        CamAutoOn = 42,
        CamAutoOff = 43,
        CamRecordingStart = 44,
        CamRecordingStop = 45,
        CamRecordingFeedback = 46,
        CamSetCameraNumber = 47,
        CamSetCameraSeat = 48,
        CamPreposStore = 49,
        CamFocusFar = 50,
        CamFocusNear = 51,
        CamPTZstopAll = 52,
        CamMeetingPresenterToForeground = 53,
        CamCameraToForeground = 54,
        CamClearNames = 57,
        CamSetCameraSeatPlusDelegate = 58,
        CamSetCameraDelegateBySeat = 59,
        CamClearName = 60,
        CommandButtonPressed = 61,

        CommandAPIvotesCurrentSession = 62,

        CamRemoveSeatFromSpeaker = 63,

        MVIserverAllDelegates = 65,

        CamMicOn = 68,
        CamMicOnAndName = 69,
        CamMicOff = 70,
        CamMicAllOff = 71,

        CamReboot = 72,
        CamShutDown = 73,

        SpeechtimeUp = 74,

        CamSetPrioNumber = 75,
        CamSetSpeakerNumber = 76,
        CamCurrentSelectedSeatname = 77,

        CamMicOnID = 78,
        CamMicOffID = 79,

        /// <summary>
        /// The number in each "MMD | n" comment is the value minus 100: 101 gives 1 and 108 gives
        /// 8.
        /// </summary>
        ForceSelectSynopticTemplate = 101, //MMD | 1

        APIMeetingStartMeeting = 102, //MMD | 2
        APIMeetingStopMeeting = 103, //MMD | 3
        APIMeetingStartAgenda = 104, //MMD | 4
        APIMeetingStopAgenda = 105, //MMD | 5
        APIMeetingStartVoting = 106, //MMD | 6
        APIMeetingStopVoting = 107, //MMD | 7
        APIMeetingStopVotingPlusResult = 108, //MMD | 8

        CAMsetLeft = 110,
        CAMsetRight = 111,
        CAMsetUp = 112,
        CAMsetDown = 113,
        CAMsetZoomin = 114,
        CAMsetZoomOut = 115,

        ShowDelegateDatabase = 116,
        ShowLanguage = 117,

        SettingsFromToControl = 121, // A custmer may need its own customizable buttonArray!!
        DoShiftDesktop = 122,
        DoSelectDesktop = 123,
        DoStopDesktop = 124,

        CustomLabelsList = 125,
        CustomButtonsList = 132,

        CamPreSetCameraNumber = 126,
        CamTake = 127,

        RecoringStatus = 128,
        StartRecording = 129,
        StopRecording = 130,
        RestartReporter = 131,

        RemoteVideoClientSetSizeLocation = 200,

        AddMinute = 201,
        GenericTimerState = 202,
        getGenericTimerState = 203,

        PresenterData = 204,

        ControlHomeSeatsToCAM = 206,
        ControlConferenceSeatsToCAM = 207,
        ConferenceDirectTo = 208,

        StringApiSendDirectMessageBack = 211,

        StartScrollTicker = 213,
        StopScrollTicker = 214,

        ResizeAllTemplateGraphics = 215,
        ChangeRoomForCameraControl = 216,
        RoomsForCameraControl = 217,

        OpenLegendSettings = 219,
        SerialConfereceData = 220,

        NoNegativeCounterValues = 221, //no nagative value in API host voting results

        MVIcamJustConnected = 222,

        MVIserverCustomerArguments = 223,

        MVIserverCustomLegendText = 225,

        ShowDelegateOnCam = 226,

        ApiMeetingsToServer = 300,
        GetTopsettingsReporter = 301,
        SetTopsettingsReporter = 302,

        voteStartedBytes = 400,
        voteUpdatedBytes = 401,
        voteStoppedBytes = 402,

        SendCustomMisaviaSetCounter = 2000,
        SendCustomMisaviaReceivedCounter = 2001,
        SendCustomMisaviaRequestCounter = 2002,
        SendCustomMisaviaAPImeetingAck = 2003,
        SendCustomMisaviaAPImeetingReq = 2004,
        AddMisaviaVote = 2005,

        KeepAlive = 3000,
        KeepAck = 3001,

        /// <summary>
        /// 0xFFFF is 65535, the largest 16-bit value, and no other member comes near it.
        /// </summary>
        Broadcast = 0xFFFF
    }

    /// <summary>
    /// Three internal constants; each use is compiled to the literal number, so a change takes
    /// effect only where the using code is rebuilt.
    /// </summary>
    internal static class EasyConfVersion
    {
        internal const int Upper = 10;
        internal const int Lower = 8;
        internal const int Build = 0;
    }
    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum AnchorStyle
    {
        /// <summary>
        /// Each value is the sum of the sides it names, with Top 1, Bottom 2, Left 4 and Right 8.
        /// For example, TopAndRight is 1 + 8 = 9 and RightAndLeftAndBottomAndTop is 15. Because the
        /// list runs 0 to 15 in this order, Top | Left yields 5, which is TopAndLeft, even without
        /// a Flags attribute.
        /// </summary>
        None,
        Top,
        Bottom,
        TopAndBottom,
        Left,
        TopAndLeft,
        BottomAndLeft,
        TopAndBottomAndLeft,
        Right,
        TopAndRight,
        BottomAndRight,
        TopAndBottomAndRight,
        RightAndLeft,
        RightAndLeftAndTop,
        RightAndLeftAndBottom,
        RightAndLeftAndBottomAndTop
    }
    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum ConnectChatType
    {
        /// <summary>
        /// Participant is 0, the value of any field never assigned.
        /// </summary>
        Participant,
        Controller,
        Technician
    }
}
