using GlobalSharedDataLib.GalmeTo.Models.Enums;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using static NameSpaceMeetingPresenter.MVIScheduleTemplate;

namespace NameSpaceSynopticEditor

{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Serializable]
    public class ContolClass
    {
        public GalmeTo.AnchorStyle Anchors = (GalmeTo.AnchorStyle)0;

        public int MaxLabelWidth = 0;

        public bool UseMaxLabelWidth = false;

        public bool CrunchTxt = false;

        public string TagGroup = "";

        public string TagUid = "";

        public string TagLanguage = "";

        public string TagVisibility = "";

        public int Number = 0;

        /// <summary>
        /// Not written to XML, so after loading this is zero until code sets it again.
        /// </summary>
        [XmlIgnore]
        public int LabelX_fixed;

        [XmlIgnore]
        public int LabelY_fixed;

        public bool ReplaceIconWithDelegate = false;

        public bool ReplaceIconWithGroup = false;

        public bool ShowName = true;

        public bool HasBackgroundColor = true;

        public bool TextIsEditable = true;
        public bool Fill = false;

        public bool ClickRemovesDelegate = false;

        public bool UseActiveFont = false;

        public GalmeTo.EnumControlButtonActiveState defaultButtonState = 0;

        public GalmeTo.EnumControlButtonEnabledState DefaultButtonEnabledState = 0;

        public EnumDragDropType DragDroptype;

        public string ActiveLabelFontName = "Arial";

        public string ActiveLabelFontStyle = "Regular";

        public float ActiveLabelFontSize = 15f;

        public int ActiveLabelFontGlow = 0;

        public int ActiveLabelColor = Color.Black.ToArgb();

        public NameSpaceMeetingPresenter.EnumTouchControlAction Action = (NameSpaceMeetingPresenter.EnumTouchControlAction)0;

        public bool ReplaceSeatName = true;

        public NameSpaceMeetingPresenter.EnumVariousType various = (NameSpaceMeetingPresenter.EnumVariousType)0;

        public NameSpaceMeetingPresenter.EnumVolumeType volumeType = (NameSpaceMeetingPresenter.EnumVolumeType)0;

        public NameSpaceMeetingPresenter.EnumSliderbarAction SliderbarAction { get; set; } = 0;


        public NameSpaceMeetingPresenter.EnumDropdownMenuAction DropdownMenuAction { get; set; } = NameSpaceMeetingPresenter.EnumDropdownMenuAction.Mute0;


        public EnumControlType type;

        /// <summary>
        /// Holds the live control instance as an untyped object; any caller has to cast it to the
        /// expected type.
        /// </summary>
        public object control;

        public string language = "eng";

        public long TemplateID = 0L;

        public Guid guid = Guid.Empty;

        public Guid PinnedId = Guid.Empty;

        /// <summary>
        /// Gets a new value on every construction, including when XML is deserialized, unless the
        /// stored value overwrites it.
        /// </summary>
        public Guid UniqueIdentifier = Guid.NewGuid();

        public string CustomText = "";

        public string GroupOrCountry = "";

        /// <summary>
        /// The second set of Selection fields is not reset by the constructor and starts at zero by
        /// default.
        /// </summary>
        public int SelectionX;

        public int SelectionY;

        public int SelectionW;

        public int SelectionH;

        public int SelectionX2;

        public int SelectionY2;

        public int SelectionW2;

        public int SelectionH2;

        public int LabelX;

        public int LabelY;

        public bool Selected;

        public string Name;

        public string Tag;

        public int Glow;

        public int Value;

        public bool ColorsSetGenericColors;

        public bool CropVideo = false;

        public GalmeTo.EnumAllignment TextAllignment = (GalmeTo.EnumAllignment)0;

        public bool TemplateCurrentControl = true;

        public bool TemplateAllUsers = false;

        public bool TemplateAllControl = false;

        public bool TemplateOpenAppOnDevices = false;

        public int Angle;

        /// <summary>
        /// These settings objects stay null unless the control type needs them, so readers must
        /// check for null first.
        /// </summary>
        public SpeechtimeSettings speechtimeSettings = null;

        public UserLoginSettings userLoginSettings = null;

        public VoteMikeRightsSettings voteMikeRightsSettings = null;

        public MtngAgendaVoteListSettings mtngAgendaVoteListSettings = null;

        public GroupResultsListSettings groupResultsListSettings = null;

        public IndividualResultsListSettings individualResultsListSettings = null;

        public ConnectParticipantInvitationListSettings ParticipantInvitationListSettings { get; set; } = null;


        public GalmeTo.ApiChatSettings ChatSettings { get; set; } = null;


        public ToggleCurrentSeatMicSettings ToggleCurrentSeatMicSettings { get; set; } = null;


        public ConnectAllAudioControlSettings ConnectAllAudioControlSettings { get; set; } = null;


        public PieChartControlSettings PieChartControlSettings { get; set; } = null;


        /// <summary>
        /// The default element is a button at the origin with zero size, an empty name and no glow
        /// or angle.
        /// </summary>
        public ContolClass()
        {
            type = EnumControlType.Button;
            Selected = false;

            SelectionX = 0;
            SelectionY = 0;
            SelectionW = 0;
            SelectionH = 0;
            LabelX = 0;
            LabelY = 0;

            Name = "";

            Glow = 0;

            Angle = 0;

            DragDroptype = 0;

            TextAllignment = (GalmeTo.EnumAllignment)0;
        }
    }
}
