/*
 * Serializable data classes that hold the saved state of a control placed in the synoptic editor,
 * plus one settings class per kind of list or special control. ContolClass carries position,
 * label, font, template and action values, and holds references to the settings objects; all of
 * those references start null. Colours are kept as ARGB integers throughout, and Color.FromArgb
 * turns them back into Color values. GenericColorSettings builds 25-entry vote icon palettes on
 * demand from six base colours. Members marked XmlIgnore or NonSerialized are left out of the
 * matching serializer, so they hold runtime-only values after a load.
 */
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using GalmeTo;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using static NameSpaceMeetingPresenter.AllClasses;

namespace NameSpaceSynopticEditor
{
    /// <summary>
    /// The [Serializable] attribute covers binary formatting. XML serialization writes the public
    /// fields and read/write properties, and skips members marked XmlIgnore.
    /// </summary>
    [Serializable()]
    public class ContolClass
    {
        /// <summary>
        /// This field has no initializer. The constructor sets it to Button, so every new instance
        /// is a button until it is changed.
        /// </summary>
        public EnumControlType type;
        public object control;
        /// <summary>
        /// control dimensions and position:
        /// </summary>
        public int SelectionX = 0;
        public int SelectionY = 0;
        public int SelectionW = 0;
        public int SelectionH = 0;
        /// <summary>
        /// A second set of selection coordinates, separate from the first four. All eight start at
        /// 0, and nothing in this class keeps the two sets in step.
        /// </summary>
        public int SelectionX2 = 0;
        public int SelectionY2 = 0;
        public int SelectionW2 = 0;
        public int SelectionH2 = 0;
        public int LabelX = 0;
        public int LabelY = 0;
        /// <summary>
        /// LabelX_fixed and LabelY_fixed are not written to XML, so after an XML load they are 0
        /// whatever label position was saved. Binary serialization ignores XmlIgnore, so it still
        /// stores these two fields.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int LabelX_fixed = 0;
        [System.Xml.Serialization.XmlIgnore]
        public int LabelY_fixed = 0;
        public bool Selected = false;
        public string Name = string.Empty;
        public string Tag = string.Empty;
        public int Glow = 0;
        public int Value = 0;
        public AnchorStyle Anchors = AnchorStyle.None;
        public bool ColorsSetGenericColors = false;
        public int LabelAngle = 0;
        public GlobalSharedDataLib.GalmeTo.Models.Enums.EnumDragDropType DragDroptype = EnumDragDropType.None;
        public EnumAllignment TextAllignment = EnumAllignment.Left;
        /// <summary>
        /// The maximum label width goes with the UseMaxLabelWidth flag below. Both default to off
        /// or 0, and this class applies neither of them.
        /// </summary>
        public int MaxLabelWidth = 0;
        public bool UseMaxLabelWidth = false;
        public bool CrunchTxt = false;
        public string TagGroup = string.Empty;
        public string TagUid = string.Empty;
        public string TagLanguage = string.Empty;
        public string TagVisibility = string.Empty;
        public int Number = 0;
        public int IconAngle = 0;
        public bool ReplaceIconWithDelegate = false;
        public bool ReplaceIconWithGroup = false;
        public bool ShowName = true;
        public bool HasBackgroundColor = true;
        public bool TextIsEditable = true;
        public bool Fill = false;
        public bool ClickRemovesDelegate = false;
        public bool UseActiveFont = false;
        public EnumControlButtonActiveState defaultButtonState = EnumControlButtonActiveState.AlwaysActive;
        public EnumControlButtonEnabledState DefaultButtonEnabledState = EnumControlButtonEnabledState.AlwaysEnabled;
        /// <summary>
        /// The active label font is stored as a name, a style string and a size instead of a Font
        /// object. Nothing here checks that the name or the style text is valid.
        /// </summary>
        public string ActiveLabelFontName = "Arial";
        public string ActiveLabelFontStyle = "Regular";
        public float ActiveLabelFontSize = 15;
        public int ActiveLabelFontGlow = 0;
        /// <summary>
        /// Color.Black.ToArgb() is 0xFF000000, which as a signed int is -16777216.
        /// </summary>
        public int ActiveLabelColor = Color.Black.ToArgb();
        public NameSpaceMeetingPresenter.EnumTouchControlAction Action = NameSpaceMeetingPresenter.EnumTouchControlAction.DisplayNothing;
        /// <summary>
        /// This property only passes values through. Its backing field has no initializer, so it
        /// starts at the enum's zero value, while dropdownMenuAction below starts explicitly at
        /// none.
        /// </summary>
        public NameSpaceMeetingPresenter.EnumSliderbarAction SliderbarAction
        {
            get
            {
                return sliderbarAction;
            }
            set
            {
                sliderbarAction = value;
            }
        }
        /// <summary>
        /// DebuggerBrowsable Never hides the backing field in debugger variable windows, so only
        /// the property shows. Binary serialization still stores the private field.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private NameSpaceMeetingPresenter.EnumSliderbarAction sliderbarAction;
        public NameSpaceMeetingPresenter.EnumDropdownMenuAction DropdownMenuAction
        {
            get
            {
                return dropdownMenuAction;
            }
            set
            {
                dropdownMenuAction = value;
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private NameSpaceMeetingPresenter.EnumDropdownMenuAction dropdownMenuAction =NameSpaceMeetingPresenter.EnumDropdownMenuAction.none;
        public string language =string.Empty;
        public long TemplateID = 0;
        /// <summary>
        /// This field stays Guid.Empty until something assigns it, unlike UniqueIdentifier below,
        /// which gets a fresh value on every construction.
        /// </summary>
        public Guid guid = Guid.Empty;
        public NameSpaceMeetingPresenter.EnumVariousType various = NameSpaceMeetingPresenter.EnumVariousType.none;
        public Guid PinnedId = Guid.Empty;
        /// <summary>
        /// Every construction calls Guid.NewGuid(), including the one XmlSerializer performs before
        /// it reads the saved data. A saved element replaces that value; if the element is missing,
        /// the new random id remains, so the id differs from one load to the next. BinaryFormatter
        /// restores the stored field without running this initializer.
        /// </summary>
        public Guid UniqueIdentifier = Guid.NewGuid();
        public bool ReplaceSeatName = true;
        public string CustomText = string.Empty;
        public string GroupOrCountry = string.Empty;
        public bool CropVideo = false;
        public bool TemplateCurrentControl = true;
        public bool TemplateAllUsers = false;
        public bool TemplateAllControl = false;
        public bool TemplateOpenAppOnDevices = false;
        public NameSpaceMeetingPresenter.EnumVolumeType volumeType = NameSpaceMeetingPresenter.EnumVolumeType.Mic;
        /// <summary>
        /// These per-kind settings objects start null, and nothing in this class creates them. Code
        /// that reads them must check for null first.
        /// </summary>
        public SpeechtimeSettings speechtimeSettings = null;
        public UserLoginSettings userLoginSettings = null;
        public VoteMikeRightsSettings voteMikeRightsSettings = null;
        public CameraSeatsListSettings cameraSeatsListSettings = null;
        public MtngAgendaVoteListSettings mtngAgendaVoteListSettings = null;
        public GroupResultsListSettings groupResultsListSettings = null;
        public IndividualResultsListSettings individualResultsListSettings = null;
        /// <summary>
        /// This follows the same pattern as SliderbarAction: a public property over a private field
        /// hidden from the debugger, and the field starts null.
        /// </summary>
        public ConnectParticipantInvitationListSettings ParticipantInvitationListSettings
        {
            get
            {
                return participantInvitationListSettings;
            }
            set
            {
                participantInvitationListSettings = value;
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ConnectParticipantInvitationListSettings participantInvitationListSettings= null;
        public ApiChatSettings ChatSettings
        {
            get
            {
                return chatSettings;
            }
            set
            {
                chatSettings = value;
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ApiChatSettings chatSettings=null;
        public ToggleCurrentSeatMicSettings ToggleCurrentSeatMicSettings
        {
            get
            {
                return toggleCurrentSeatMicSettings;
            }
            set
            {
                toggleCurrentSeatMicSettings = value;
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ToggleCurrentSeatMicSettings toggleCurrentSeatMicSettings=null;
        public ConnectAllAudioControlSettings ConnectAllAudioControlSettings
        {
            get
            {
                return connectAllAudioControlSettings;
            }
            set
            {
                connectAllAudioControlSettings = value;
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ConnectAllAudioControlSettings connectAllAudioControlSettings=null;
        public PieChartControlSettings PieChartControlSettings
        {
            get
            {
                return pieChartControlSettings;
            }
            set
            {
                pieChartControlSettings = value;
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private PieChartControlSettings pieChartControlSettings = null;
        /// <summary>
        /// Field initializers run before this body, so every assignment here except type repeats a
        /// value that is already set. The second selection set, the fixed label positions and the
        /// other fields are not touched here.
        /// </summary>
        public ContolClass()
        {
            this.type = EnumControlType.Button;
            Selected = false;

            this.SelectionX = 0;
            this.SelectionY = 0;
            this.SelectionW = 0;
            this.SelectionH = 0;
            this.LabelX = 0;
            this.LabelY = 0;
            this.Name = string.Empty;
            Glow = 0;

            LabelAngle = 0;
            DragDroptype = EnumDragDropType.None;
            TextAllignment = EnumAllignment.Left;
        }
    }

    /// <summary>
    /// Layout defaults for a group results list: on/off flags paired with widths for the icon,
    /// group name and results columns, plus sort, filter and border choices. This class checks none
    /// of the widths against each other.
    /// </summary>
    [Serializable()]
    public class GroupResultsListSettings
    {
        public bool EnableIcon = true;
        public int WidhIcon = 20;
        public bool EnableGroupName = true;
        public int WidthGroupName = 80;
        public bool EnableResults = true;
        public int WidthResults = 100;
        public bool SortGroupBiggestFirst = true;
        public int LineSpacing = 0;
        public int SpacingInBetweenRows = 0;
        public bool SortGroupManual = false;
        public bool Invert = false;
        public enumBorderGenerators border = enumBorderGenerators.All;
        public bool ShowConsensus = false;
        public int ShowConsensusAnswerId = 1;
        public bool IgnoreVoteWeight = false;
        public string OnlyShowThisGroup = string.Empty;
        public int ColorTransparency = 50;

        /// <summary>
        /// These brush arrays are internal and XmlIgnore, so XML never writes them. They start
        /// null, and nothing in this class fills them from the integer colour settings.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        internal SolidBrush[] VoteIconColorsParliamentBrush = null;
        [System.Xml.Serialization.XmlIgnore]
        internal SolidBrush[] VoteIconColorsMultiBrush = null;
    }
    /// <summary>
    /// Layout, sort, filter and rotation defaults for an individual results list. Column widths
    /// pair with Enable flags, and the sort flags are independent booleans, so any combination can
    /// be stored at once.
    /// </summary>
    [Serializable()]
    public class IndividualResultsListSettings
    {
        public int Columns = 1;
        public int Columnspacing = 0;
        public int ResultsIconWidth = 15;
        public int WidhIcon = 15;
        public int WidthName = 60;
        public int WidthGroup = 80;
        public int SeatNameWidthEnd = 0;
        public bool EnableResultsIcon = false;
        public bool RepeatResultsIconForVoteCount = false;
        public bool EnableIcon = true;
        public bool EnableGroup = true;
        public bool EnableResult = true;
        public bool EnableSeatName = false;
        public bool EnableAlternativeSeatColor = false;
        public bool SortGroupBiggestFirst = true;
        public int LineSpacing = 0;
        public bool ShowGroup = false;
        public bool SortByAnswerFirst = false;
        public bool SortByGroupFirst = false;
        public bool SortBySeat = false;
        public int SpacingInBetweenRows = 0;
        public bool FullLineColor = false;
        public string OnlyShowThisGroup = string.Empty;
        public bool EnableGroupColor = true;
        public bool GroupNameInBold = false;
        /// <summary>
        /// Color.Gray.ToArgb() is 0xFF808080, which as a signed int is -8355712. That is the value
        /// stored here and in AlternativeSeatColor.
        /// </summary>
        public int GroupColor = Color.Gray.ToArgb();
        public int AlternativeSeatColor = System.Drawing.Color.Gray.ToArgb();
        public bool FilterVotingColor = false;
        public bool AutoRotate = false;
        public int AutoRotateSeconds = 4;
        /// <summary>
        /// [NonSerialized] keeps this field out of binary serialization and XmlIgnore keeps it out
        /// of XML. XmlSerializer runs the initializer, so after an XML load the field holds the
        /// load time. BinaryFormatter skips initializers, so after a binary load it is
        /// DateTime.MinValue.
        /// </summary>
        [System.NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        public DateTime LastRotation = DateTime.Now;
        public enumBorderGenerators border = enumBorderGenerators.All;
        public enumImageGenerators imageSource = enumImageGenerators.Person;
        public VoteIndivFilter voteIndivFilter = VoteIndivFilter.none;
        public int FilterAnswerID = 1;
        public int MaxCharLength = 0;
        public int StartNumber = 0;
        public int MaxLength = 0;
        public int ColorTransparency = 50;
    }
    /// <summary>
    /// Column widths and matching Enable flags for an agenda and vote list, plus text options and a
    /// border choice. MaxCharLength defaults to 75, and nothing here enforces it.
    /// </summary>
    [Serializable()]
    public class MtngAgendaVoteListSettings
    {
        public int WidthCheckboxes = 10;
        public int WidthStartStop = 20;
        public int WidthEditIcon = 20;
        public int WidthExpandIcon = 15;
        public int WidthTemplateName = 20;
        public bool EnableCheckboxes = true;
        public bool EnableStartStop = true;
        public bool EnableEditIcon = false;
        public bool EnableExpandIcon = true;
        public bool EnableTemplatename = false;
        public bool ShowDescriptionInStead = false;
        public bool AllowEditByDoubleclick = true;
        public int MaxCharLength = 75;
        public int LineSpacing = 0;
        public bool Multiline = false;
        public enumBorderGenerators border = enumBorderGenerators.All;
    }

    /// <summary>
    /// The largest settings group: numeric layout positions, on/off switches, hide and filter
    /// flags, sort options, rotation timing and padding for a speech time list. Nothing here
    /// validates combinations; for example, SortBySeat and SortByGroupFirst can both be true, and
    /// the reader decides which one applies.
    /// </summary>
    [Serializable()]
    public class SpeechtimeSettings
    {
        public int StartNumber = 0;
        public int MaxLength = 0;
        public int Columns = 1;
        public int Columnspacing = 0;
        public int LogowidthEnd = 10;
        public int TextWidthEnd = 64;
        public int MeetingSpeechtimeReal = 0;
        public int SpeechtimeReal = 84;
        public int SpeechtimeSinceLastMic = 84;
        public int GroupNameEnd = 64;
        public int PlusMinusWidth = 100;

        public int SeatNameWidthEnd = 0;
        public int ActionIconBeforeEnd = 0;
        public int ActionIconMiddleEnd = 0;
        public int CancelIconEnd = 0;
        public int MaxCharLength = 0;
        public int LineSpacing = 0;
        public int SpacingInBetweenRows = 0;
        public int VerticalOffsetTextInRow = 0;
        public int ColorTransparency = 50;

        public bool EnableActionImageBefore = false;
        public bool EnableLogowidthEnd = true;
        public bool EnableTextWidthEnd = true;
        public bool EnableMeetingSpeechtimeReal = true;
        public bool EnableSpeechtimeReal = true;
        public bool EnableSpeechtimeSinceLastMic = false;
        public bool ShowInitialSpeechTimeInStead = false;
        public bool EnableSpeechTimeNew = false;
        public bool EnablePlusMinus = true;
        public bool EnablePlusMinus2 = false;
        public bool EnableGroupName = false;
        public bool EnableSeatName = false;
        public bool EnableActionIconMiddle = false;
        public bool EnableCancelButton = false;
        public bool EnableImageRightSide = false;
        public int ImageRightEnd = 0;
        public int AlternativeSeatColor = 0;
        public bool EnableAlternativeSeatColor = false;

        public bool DontShowColors = false;
        public bool HideAlldelegates = false;
        public bool HideAllWithoutSpeechtime = false;
        public bool HideActiveSpeakers = false;
        public bool HideInRoomParticipants = false;
        public bool HideRemoteParticipants = false;
        public bool SpeakerRequestFirst = true;
        public bool DoubleClickRequired = false;
        public bool NameClickTriggersAction = true;
        public bool HideRaiseHands = false;
        public bool DoubleClickSetsNameOnCamClient = false;

        public bool InvertSort = false;
        public bool ShowLocalOnly = false;
        public bool SortBySeat = false;
        public bool SortByGroupFirst = false;
        public bool ShowGroup = false;
        public bool MiddleAllign = true;
        public bool SortGroupBiggestFirst = true;
        public bool SortManualOrder = false;
        public bool EnableGroupColor = false;
        public bool GroupNameInBold = false;
        public int GroupColor = System.Drawing.Color.Gray.ToArgb();
        public bool ShowAttendance = false;
        public enumBorderGenerators border = enumBorderGenerators.All;
        public enumImageGenerators imageSource = enumImageGenerators.Person;
        public bool HideNormalSeats = false;
        public bool HideVIPSeats = false;
        public bool HideChairmanSeats = false;
        public bool FilterByAttendace2 = false;
        public bool FilterByAttendaceSeen = false;
        public bool FilterGroupsByPreparation = false;
        public bool FilterIfPartOfSpecialRequest = false;
        public bool MicrohponeColorsOverlapAll = false;
        public bool FilterSpeechTimeColors = false;
        public bool FilterChannelName = false;
        /// <summary>
        /// The list is created empty for each instance, so it is never null unless something
        /// assigns null. Each instance owns its own list.
        /// </summary>
        public List<string> FilterHideSeats = new List<string>();
        public bool FIlterNotSpeakingMeeting = false;
        public bool FIlterNotSpeakingAgenda = false;
        public bool FilterPresent = false;
        public bool AutoRotate = false;
        public int AutoRotateSeconds = 4;
        /// <summary>
        /// Two independent second amounts, 60 and 10 by default. They are plain ints with no sign
        /// or range check.
        /// </summary>
        public int SecondsToAddSubstract = 60;
        public int SecondsToAddSubstract2 = 10; 
        public bool ShowTimesSpoken = false;
        public bool Embed = false;
        public int Radius = 0;
        public int TopPadding = 0;
        public int BottomPadding = 0;
        public int LeftPadding = 0;
        public int RightPadding = 0;
    }
    /// <summary>
    /// A smaller, separate settings set for a user login list. Many names match SpeechtimeSettings,
    /// but the classes are unrelated, so changing a default in one leaves the other unchanged.
    /// </summary>
    [Serializable()]
    public class UserLoginSettings
    {
        public int Columns = 1;
        public int LogowidthEnd = 10;
        public int TextWidthEnd = 64;
        public int SpeechtimeSinceLastMic = 84;
        public int GroupNameEnd = 64;

        public bool EnableLogowidthEnd = true;
        public bool EnableTextWidthEnd = true;
        public bool EnableGroupName = false;
        public bool DontShowColors = false;

        public bool InvertSort = false;
        public bool ShowLocalOnly = false;
        public bool SortByGroupFirst = false;
        public bool ShowGroup = false;
        public bool MiddleAllign = true;
        public bool SortGroupBiggestFirst = true;
        public bool EnableGroupColor = false;
        public int GroupColor = System.Drawing.Color.Gray.ToArgb();
        public enumBorderGenerators border = enumBorderGenerators.All;
        public enumImageGenerators imageSource = enumImageGenerators.Person;
        public enumSeatBasedGroupFilter seatGroupFilter = enumSeatBasedGroupFilter.None;
        public bool FilterOutPersonsPresent = false;
        public bool FirstGroupThenUSer = false;
        public bool AutoRotate = false;
        public int AutoRotateSeconds = 4;
    }

    /// <summary>
    /// Vote and microphone rights list settings. Unlike the other lists, this one defaults
    /// SortByGroupFirst, ShowGroup and SortManualOrder all to true.
    /// </summary>
    [Serializable()]
    public class VoteMikeRightsSettings
    {
        public int Columns = 1;
        public int Start = 0;
        public int MaxLength = 0;
        public int WidthCheckboxes = 10;
        public int WidthVoteWeight = 10;
        public int WidthLogo = 10;

        public bool EnableGroupColor = true;
        public int GroupColor = System.Drawing.Color.Gray.ToArgb();
        public int LineSpacing = 0;

        public bool EnableVIP = false;
        public bool EnableMike = false;
        public bool EnableVote = true;
        public bool EnableSpeechTime = false;
        public bool MixVoteMic = false;

        public bool EnableManage = false;
        public bool EnableManagePrioVIPcombo = false;
        public bool ManageRightPrevention = true;
        public bool EnableVoteWeight = false;
        public bool EnableLogo = true;

        public bool ShowAttendance = false;
        public bool SortByGroupFirst = true;
        public bool ShowGroup = true;
        public bool SortGroupBiggestFirst = true;
        public bool SortManualOrder = true;
        public bool FilterByAttendace = false;
        public bool FilterByAttendaceSeen = false;
        public bool FilterGroupsByPreparation = false;
        public enumBorderGenerators border = enumBorderGenerators.All;
        public enumImageGenerators imageSource = enumImageGenerators.Person;

    }

    /// <summary>
    /// Shared colour defaults as ARGB ints. Color.FromArgb(141, 170, 248) has alpha 255, so ToArgb
    /// gives 0xFF8DAAF8, which as a signed int is -7492872.
    /// </summary>
    [Serializable()]
    public class GenericColorSettings
    {
        public int VoteIconColors0 = Color.FromArgb(141, 170, 248).ToArgb();
        public int VoteIconColors1 = Color.FromArgb(241, 137, 104).ToArgb();
        public int VoteIconColors2 = Color.FromArgb(121, 211, 145).ToArgb();
        public int VoteIconColors3 = Color.FromArgb(160, 141, 253).ToArgb();
        public int VoteIconColors4 = Color.FromArgb(213, 177, 255).ToArgb();
        public int VoteIconColors5 = Color.FromArgb(254, 231, 192).ToArgb();

        /// <summary>
        /// Both palettes stay null until InitParliamentColors or InitMultiColors runs, or until a
        /// loaded document supplies an array.
        /// </summary>
        public int[] VoteIconColorsParliament = null;
        public int[] VoteIconColorsMulti = null;

        public int AciveMicColor = Color.ForestGreen.ToArgb();
        public int ActiveRequestColor = Color.Red.ToArgb();
        public int ActiveResponseColor = Color.Orange.ToArgb();
        public int ActiveAttendanceColor = Color.Yellow.ToArgb();
        public int ActiveRemoteAttendanceColor = Color.MediumPurple.ToArgb();
        public int ActiveVotingAttendanceColor = Color.Purple.ToArgb();
        public int ActiveRemoteWaitingListColor = Color.MediumPurple.ToArgb();

        public int ListSelectionColor = GalmeTo.StaticHelpers.Colour_Selected;
        public int ListActiveColor = Color.SeaGreen.ToArgb();
        public int ListMicColor = System.Drawing.Color.DarkGreen.ToArgb();
        public int ListReqColor = System.Drawing.Color.DarkRed.ToArgb();
        public int ListResponseColor = System.Drawing.Color.Orange.ToArgb();
        public int ListAttendanceColor = System.Drawing.Color.Yellow.ToArgb();
        public int ListRemoteAttendanceColor = System.Drawing.Color.MediumPurple.ToArgb();

        public int VoteCastedColorOnly = GalmeTo.StaticHelpers.Colour_VoteCastedOnly;
        public int WaitingColor = Color.GhostWhite.ToArgb();

        public int DropdownBodyColor = GalmeTo.StaticHelpers.Colour_MiddleFilling;
        public int DropdownActiveItemColor = GalmeTo.StaticHelpers.Colour_Selected;
        public int DropdownInactiveItemColor = GalmeTo.StaticHelpers.inactiveDropDownColor.ToArgb();
        public int ListBorderColor = System.Drawing.Color.Black.ToArgb();
        public int ColorTransparency = 50;
        public int ColorTransparencyFloodFill = 50;

        /// <summary>
        /// This method acts only when the array is null. It then allocates 25 ints, copies the six
        /// base colours into slots 0–5, and leaves slots 6–24 at 0, which as ARGB is fully
        /// transparent black. An existing array of any length is left as it is, so later changes to
        /// VoteIconColors0–5 do not reach an already built palette.
        /// </summary>
        internal void InitParliamentColors()
        {
            if (VoteIconColorsParliament == null)
            {
                VoteIconColorsParliament = new int[25];
                VoteIconColorsParliament[0] = VoteIconColors0;
                VoteIconColorsParliament[1] = VoteIconColors1;
                VoteIconColorsParliament[2] = VoteIconColors2;
                VoteIconColorsParliament[3] = VoteIconColors3;
                VoteIconColorsParliament[4] = VoteIconColors4;
                VoteIconColorsParliament[5] = VoteIconColors5;
            }
        }
        /// <summary>
        /// This works like InitParliamentColors but builds its own separate array. Changing one
        /// palette after both are built does not change the other.
        /// </summary>
        internal void InitMultiColors(){
            if (VoteIconColorsMulti == null)
            {
                VoteIconColorsMulti = new int[25];
                VoteIconColorsMulti[0] = VoteIconColors0;
                VoteIconColorsMulti[1] = VoteIconColors1;
                VoteIconColorsMulti[2] = VoteIconColors2;
                VoteIconColorsMulti[3] = VoteIconColors3;
                VoteIconColorsMulti[4] = VoteIconColors4;
                VoteIconColorsMulti[5] = VoteIconColors5;
            }
        }
    }

    /// <summary>
    /// Three microphone icons stored as raw bytes, which XmlSerializer writes as base64 text, each
    /// with a companion hash array. All six start null, and nothing here computes or compares the
    /// hashes.
    /// </summary>
    [Serializable()]
    public class ToggleCurrentSeatMicSettings
    {
        [System.Xml.Serialization.XmlElement("IconMicrophoneOff")]
        public byte[] IconMicrophoneOff = null;
        public byte[] IconMicrophoneOffHash = null;
        [System.Xml.Serialization.XmlElement("IconMicrophoneOn")]
        public byte[] IconMicrophoneOn = null;
        public byte[] IconMicrophoneOnHash = null;
        [System.Xml.Serialization.XmlElement("IconMicrophoneInRequest")]
        public byte[] IconMicrophoneInRequest = null;
        public byte[] IconMicrophoneInRequestHash = null;
    }
    /// <summary>
    /// Three pass-through properties over hidden fields. InnerRadiusPercentage starts at 50 with no
    /// clamping, so any int can be stored, and NotVotedColor defaults to the gray ARGB value
    /// -8355712.
    /// </summary>
    [Serializable()]
    public class PieChartControlSettings
    {
        [System.Xml.Serialization.XmlElement]
        public bool ShowAbsoluteCountInstead
        {
            get
            {
                return showAbsoluteCountInstead;
            }
            set
            {
                showAbsoluteCountInstead = value;
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool showAbsoluteCountInstead = false;
        public int InnerRadiusPercentage
        {
            get
            {
                return innerRadiusPercentage;
            }
            set
            {
                innerRadiusPercentage = value;
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int innerRadiusPercentage = 50;
        public int NotVotedColor
        {
            get
            {
                return notVotedColor;
            }
            set
            {
                notVotedColor = value;
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int notVotedColor = Color.Gray.ToArgb();
    }
    /// <summary>
    /// This class pairs one participant with draw and sort state for a single drawing pass. It has
    /// no parameterless constructor, and the constructor sets only participant; the other fields
    /// keep their defaults.
    /// </summary>
    [Serializable()]
    internal class ParticipantDrawtype
    {
        internal ParticipantDrawtype(GalmeTo.ParticipantContainer participant)
        {
            this.participant = participant;
        }
        internal GalmeTo.ParticipantContainer participant = null;
        internal GalmeTo.DrawDelegateEnum DrawType = GalmeTo.DrawDelegateEnum.DrawNothing;
        /// <summary>
        /// Starts false; nothing in this class sets it.
        /// </summary>
        internal bool SortingValid = false;
        internal bool Selected = false;
        /// <summary>
        /// int.MaxValue means "no order assigned". In an ascending sort by this value, such entries
        /// come after every entry that received a real order.
        /// </summary>
        internal int SortOrderActive = int.MaxValue;
        internal int GroupStartOffset = 0;
    }
}
