/*
 * Holds plain settings and data types for the GalmeTo namespace: each class stores values whose
 * defaults come from field initializers or constructors. The only logic beyond storing values is
 * the camera copy routine and the brand setter that keeps a fixed-camera flag in step. Every class
 * is marked serializable, and XML attributes decide which members become attributes, renamed
 * elements or nothing at all, so member names and enum member names form the stored format.
 * Colours are kept as integers, and container types such as GraphicsAllPositions and AutoSettings
 * create some of their child objects in their constructors.
 */
using System;

namespace GalmeTo
{

    /// <summary>
    /// Groups a target URL with a rectangle given by the public fields X, Y, W and H, plus display
    /// flags. The rectangle parts are fields while the rest are properties; XmlSerializer writes
    /// both kinds, so either form persists. URL starts as an empty string and every other member
    /// starts at its type default, 0 or false.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class ApiBrowserSettings
    {
        /// <summary>
        /// An explicit empty constructor. If parameterised constructors are ever added, it must
        /// stay, because XmlSerializer, whose attributes this file uses, needs a public
        /// parameterless constructor to create objects while reading.
        /// </summary>
        public ApiBrowserSettings()
        {
        }

        public string URL { get; set; } = "";
        public int Value { get; set; }
        public int X;
        public int Y;
        public int W;
        public int H;
        public bool HideScrollBars { get; set; }
        public bool InternetExplorerFallBack { get; set; }
        public bool Virtual { get; set; }
    }

    /// <summary>
    /// Chat connection data keyed by GUIDs for room, participant and selection, plus address
    /// strings and a placement rectangle. The Guid fields start as Guid.Empty and Name starts null,
    /// while the other strings start empty, so code reading Name has to allow for null.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class ApiChatSettings
    {
        public ApiChatSettings()
        {
            // languageTag is an auto-property, so it gets its empty default here rather than
            // through an initializer like the neighbouring string fields; the result is the same,
            // an empty string rather than null.
            this.languageTag = "";
        }

        public System.Guid hostRoomGuid;
        public System.Guid participantID;
        public System.Guid password;
        public System.Guid selectedParticipantID;
        public string address = "";
        public string URL = "";
        public string languageTag { get; set; }
        public string baseURL = "";
        public string Name;
        public int X;
        public int Y;
        public int W;
        public int H;
        public int Value;
        /// <summary>
        /// type has no initializer, so it holds the enum value 0 until something assigns it.
        /// </summary>
        public ConnectChatType type;
        public System.Guid selectedID;
        public string SelectedName = "";
    }

    /// <summary>
    /// One feature entry with availability, consumption, an amount and an expiry moment. With no
    /// constructor defaults, Name and eid start null, Avail and Consumed start false, Amount starts
    /// at 0 and Validuntil starts at DateTime.MinValue, so an unset expiry compares as earlier than
    /// any real date.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class ApiFeatures
    {
        public ApiFeatures()
        {
        }

        public string Name { get; set; }
        public bool Avail { get; set; }
        public bool Consumed { get; set; }
        public System.DateTime Validuntil { get; set; }
        public int Amount { get; set; }
        public string eid { get; set; }
    }

    /// <summary>
    /// Colour, timing and font choices for a speech-time display, all set to defaults by the
    /// constructor.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class SpeechTimeSettings
    {
        public SpeechTimeSettings()
        {
            // Colours are stored as int via Color.ToArgb(), because an int round-trips through
            // XmlSerializer, which writes no usable state for a Color value. Color.Green gives
            // 0xFF008000, which is -16744448 as a signed int. Use Color.FromArgb on a stored value
            // to turn it back into a Color.
            this.GreenColor = System.Drawing.Color.Green.ToArgb();
            this.GlowTransparancy = 14;
            this.YellowColor = System.Drawing.Color.Yellow.ToArgb();
            // YellowTime 60 and RedTime 0 are plain integers. This class checks neither a unit nor
            // an order between them, so nothing stops RedTime from exceeding YellowTime.
            this.YellowTime = 60;
            this.RedColor = System.Drawing.Color.Red.ToArgb();
            this.RedTime = 0;
            this.ChangeTextColor = true;
            this.ChnageGlowColor = false;
            this.GlowSize = 8;
            this.ItalicFont = true;
            this.RightAlign = true;
        }

        /// <summary>
        /// Member names such as GlowTransparancy and ChnageGlowColor are the element names
        /// XmlSerializer reads and writes. Renaming one makes previously stored values for it be
        /// ignored, and the default is used instead.
        /// </summary>
        public int GreenColor { get; set; }
        public int GlowTransparancy { get; set; }
        public int YellowColor { get; set; }
        public int YellowTime { get; set; }
        public int RedColor { get; set; }
        public int RedTime { get; set; }
        public bool ChangeTextColor { get; set; }
        public bool ChnageGlowColor { get; set; }
        public int GlowSize { get; set; }
        public bool ItalicFont { get; set; }
        public bool RightAlign { get; set; }
    }

    /// <summary>
    /// Layout for one speaker view: a camera window, a crop rectangle with a UseCrop flag, and
    /// rectangles for the name and the speech time.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class SpeakerAndNamePosition
    {
        public SpeakerAndNamePosition()
        {
            // new Rectangle() is the all-zero rectangle, the same as the field default, so these
            // four lines leave every rectangle at 0,0,0,0. Because the rectangles are public
            // fields of a struct type, callers can change one part in place, for example
            // pos.NameLocation.X = 10, which a property would not allow.
            this.CameraWindowRect = new System.Drawing.Rectangle();
            this.NameLocation = new System.Drawing.Rectangle();
            this.SpeechTimeLocation = new System.Drawing.Rectangle();
            this.CameraWindowCropRect = new System.Drawing.Rectangle();
            // Transparency starts at 100 and Level at 0; no range is enforced for either.
            this.Transparency = 100;
            this.Level = 0;
        }

        public System.Drawing.Rectangle CameraWindowRect;
        public bool UseCrop { get; set; }
        public System.Drawing.Rectangle CameraWindowCropRect;
        public System.Drawing.Rectangle NameLocation;
        public System.Drawing.Rectangle SpeechTimeLocation;
        public int Transparency { get; set; }
        public int Level { get; set; }
    }

    /// <summary>
    /// Serial link options: an enable flag, a port name, a baud rate and a line-control flag.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class SerialPortConnections
    {
        public SerialPortConnections()
        {
            this.Enable = false;
            this.ComPort = "";
            // BaudRate is held as the string "9600", not as a number, so any consumer has to parse
            // it. A non-numeric value is accepted here without complaint.
            this.BaudRate = "9600";
            this.RtsDts = true;
        }

        public bool Enable { get; set; }
        public string ComPort { get; set; }
        public string BaudRate { get; set; }
        public bool RtsDts { get; set; }
    }

    /// <summary>
    /// A bundle of positioned graphic elements, each one a GraphicsPositionsAndTypes, plus a list
    /// of them.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class GraphicsAllPositions
    {
        public GraphicsAllPositions()
        {
            // Seven of the ten members are created here. Text5, Text6 and TextPermanentList stay
            // null until assigned, so code touching them has to check for null. XmlSerializer
            // omits null members when writing, so they also stay absent from stored files.
            this.Text1 = new GraphicsPositionsAndTypes();
            this.Text2 = new GraphicsPositionsAndTypes();
            this.SpeechTime = new GraphicsPositionsAndTypes();
            this.Background = new GraphicsPositionsAndTypes();
            this.GroupLogo = new GraphicsPositionsAndTypes();
            this.CustomLogo = new GraphicsPositionsAndTypes();
            this.ScrollText = new GraphicsPositionsAndTypes();
        }

        public GraphicsPositionsAndTypes Text1 { get; set; }
        public GraphicsPositionsAndTypes Text2 { get; set; }
        public GraphicsPositionsAndTypes Text5 { get; set; }
        public GraphicsPositionsAndTypes Text6 { get; set; }
        public GraphicsPositionsAndTypes GroupLogo { get; set; }
        public GraphicsPositionsAndTypes Background { get; set; }
        public System.Collections.Generic.List<GraphicsPositionsAndTypes> TextPermanentList { get; set; }
        public GraphicsPositionsAndTypes SpeechTime { get; set; }
        public GraphicsPositionsAndTypes CustomLogo { get; set; }
        public GraphicsPositionsAndTypes ScrollText { get; set; }
    }

    /// <summary>
    /// The position, font, colour and type of one graphic element.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class GraphicsPositionsAndTypes
    {
        public GraphicsPositionsAndTypes()
        {
            // DestSizeAndPositions is a property of struct type, so reading it returns a copy.
            // obj.DestSizeAndPositions.X = 5 does not compile, and callers must assign a whole new
            // Rectangle.
            this.DestSizeAndPositions = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.FontName = "Arial";
            this.FontSize = 40;
            this.Transparency = 100;
            this.CustomText = "";
            this.Enable = true;
            this.RetainAspectRatio = true;
            this.Customint1 = 0;
            // White.ToArgb() is 0xFFFFFFFF, which is -1 as an int, so a stored -1 means opaque
            // white.
            this.Color = System.Drawing.Color.White.ToArgb();
            // graphicsType starts at GraphicsType.None while Enable and RetainAspectRatio start
            // true, so a new element is enabled but has no type yet.
            this.graphicsType = GraphicsType.None;
        }

        public System.Drawing.Rectangle DestSizeAndPositions { get; set; }
        public string FontName { get; set; }
        public int FontSize { get; set; }
        public int Transparency { get; set; }
        public string CustomText { get; set; }
        public int Color { get; set; }
        public bool Enable { get; set; }
        public bool RetainAspectRatio { get; set; }
        public int Customint1 { get; set; }
        /// <summary>
        /// Tag is an object slot for runtime data. XmlIgnore keeps XmlSerializer from writing or
        /// reading it, so it is null after loading from XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public object Tag;
        public GraphicsType graphicsType { get; set; }
    }

    /// <summary>
    /// Start, hold and stop effect options for displayed text, with all defaults set in the
    /// constructor.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class EffectsnStuff
    {
        public EffectsnStuff()
        {
            // textGlow is a byte, which limits it to 0..255; the default is 2.
            this.textGlow = 2;
            this.StartHoldEnable = false;
            this.StartHoldTime = 1;
            this.StartEffectEnable = true;
            this.startEffect = StartEffect.FadeIn;
            this.StartEffectsTime = .7f;
            this.SpeakerHoldEnable = false;
            this.SpeakerHoldTime = 5;
            this.StopEffectEnable = true;
            // The start and stop effects both use the StartEffect enum, and both default to FadeIn
            // with a time of .7f. The times are floats, and this class fixes no unit for them.
            this.stopEffect = StartEffect.FadeIn;
            this.StopEffectsTime = .7f;
        }

        public byte textGlow;
        public bool StartHoldEnable;
        public float StartHoldTime;
        public bool StartEffectEnable;
        public StartEffect startEffect;
        public float StartEffectsTime;
        public bool SpeakerHoldEnable;
        public float SpeakerHoldTime;
        public bool StopEffectEnable;
        public StartEffect stopEffect;
        public float StopEffectsTime;
    }

    /// <summary>
    /// One language text entry identified by a type and an identifier string.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class LanguageEntry2
    {
        public LanguageEntry2()
        {
            this.LanguageText = "";
            this.Type = "";
            this.Identifier = "";
            this.MultiLine = false;
        }

        /// <summary>
        /// Every member carries XmlAttribute, so one entry serializes as a single element with
        /// Type, Identifier, LanguageText and MultiLine as attributes. MultiLine is written as
        /// "true" or "false".
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Type { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string Identifier { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string LanguageText { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public bool MultiLine { get; set; }
    }

    /// <summary>
    /// System-wide defaults, held almost entirely as public fields. The constructor body is empty,
    /// so the initializers alone fix every default.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class DefaultValues
    {
        public int DefaultConcentusLanguage;
        public System.Guid DiscussionID = System.Guid.Empty;
        public string VotingTempate = "Default";
        /// <summary>
        /// VotingAnswerAmount 2 and NGshowVotingResultsDisplayTime 30 are plain ints, and nothing
        /// here bounds them.
        /// </summary>
        public int VotingAnswerAmount = 2;
        public int NGshowVotingResultsDisplayTime = 30;
        public int NGPrioTone = 1;
        public string Printline = "{1} {2} {3}";
        public string PrintlineSeats = "{1} {2} {3}";

        public long DefaultSEcretModeStartSystemTemplate;
        public long DefaultSEcretModeMeetingTemplate;
        public long DefaultAdjournedModeStartSystemTemplate;
        public long DefaultAdjournedModeMeetingTemplate;

        /// <summary>
        /// All four mode defaults start at EnumDefaultSEcretMode.Off, and the four long template
        /// fields above start at 0.
        /// </summary>
        public EnumDefaultSEcretMode DefaultSEcretModeStartSystem = EnumDefaultSEcretMode.Off;
        public EnumDefaultSEcretMode DefaultSEcretModeMeeting = EnumDefaultSEcretMode.Off;
        public EnumDefaultSEcretMode DefaultAdjournedModeStartSystem = EnumDefaultSEcretMode.Off;
        public EnumDefaultSEcretMode DefaultAdjournedModeMeeting = EnumDefaultSEcretMode.Off;

        /// <summary>
        /// Enum fields without initializers hold the value 0 until they are set.
        /// </summary>
        public EnumExcelImportMode ExcelImportMode;
        public EnumDicentisMode dicentisMode;
        public EnumAPIloginMode apiLoginMode;
        public EnumMMuserMode mmMode;
        public bool MMuserDecidesControl;
        public bool AutoStartStopRecording;
        public bool RememberSeatChanges;
        public bool RememberSpeechTimesAtEndOfMeeting;
        public bool SubtractAgendaFromMeetingTimes;
        public bool DragDropRememberOriginalSeats;
        public bool VotingAutoIncrements;

        /// <summary>
        /// AllowCardOverwrite, StartStreaming and StartOfMeetingMicrohpneChimeOnPrio are the only
        /// booleans in this class that default to true; every other boolean starts false.
        /// </summary>
        public bool AllowCardOverwrite = true;
        public bool StartStreaming = true;
        public bool StartOfMeetingMicrohpneClearOnPrio;
        public bool StartOfMeetingMicrohpneChimeOnPrio = true;

        public int LocationIntId;
        public string SystemName = "";
        /// <summary>
        /// Each new DefaultValues gets a fresh GUID from this initializer. When XmlSerializer loads
        /// one, the initializer runs first and the stored value then replaces it. If the element is
        /// missing from the file, the new random GUID is kept, so the identity changes on every
        /// load until the value is saved.
        /// </summary>
        public System.Guid SystemGuid = System.Guid.NewGuid();
        public bool AutoDetectSubAgendasInExcel;
        public bool ShowLiveVotingsInLists;
        public bool ExcelImportErrorWhenAmountUnequalsAnswers;
        public bool ShowEndOfVoteOnlyMajorityQuorum;
        public bool AutoStartFirstAgenda;
        public bool ClearEmailWhenEmptyInExcel;

        public DefaultValues()
        {
        }
    }

    /// <summary>
    /// Settings for one video input: source type and names, flip and decode choices, login strings,
    /// preview placement, and runtime state such as the time of the last frame. Its defaults come
    /// from field initializers and the parameterless constructor together, and a copy constructor
    /// duplicates a chosen subset of members.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class Cameras
    {
        public bool FlipX { get; set; }
        public bool FlipY { get; set; }
        public string name { get; set; }
        public string NDISourceName { get; set; } = "";
        public string NDIControlUrl { get; set; } = "";
        public string MonikerString { get; set; }
        public string WebcamDeviceName { get; set; }
        public string WebcamSymbolicName { get; set; }
        public int WebcamDeviceResolution { get; set; }
        public bool UseThisCameraInput { get; set; }
        public string DecklinkResolution { get; set; }
        public bool SourceIsRGB { get; set; }
        public bool RTSPIsUDP { get; set; }
        public bool AutoProperties;
        public bool IsScreenCapture;
        public float CameraSwitchTime;
        /// <summary>
        /// JpegChannel is a byte defaulting to 1, which limits it to 0..255.
        /// </summary>
        public byte JpegChannel = 1;

        public EnumPreferredDecoder preferredDecoder;
        public bool IntelForceSoftwareDecoder;

        /// <summary>
        /// Backing field for AudioSource. The property only passes the value through, with no
        /// validation or change notification.
        /// </summary>
        private GlobalSharedDataLib.GalmeTo.Models.AudioInputs _AudioSource;

        public bool BT709;

        public GlobalSharedDataLib.GalmeTo.Models.AudioInputs AudioSource
        {
            get
            {
                return _AudioSource;
            }
            set
            {
                _AudioSource = value;
            }
        }

        public string Username { get; set; } = "";
        public string PassWord { get; set; } = "";
        public string StreamPrefix = "";
        /// <summary>
        /// AudioLatency defaults to 200 and is copied by CopyToLocal; no range is enforced.
        /// </summary>
        public int AudioLatency = 200;
        public bool DeInt { get; set; }

        public VideoSourceType videoSourceType;

        public string InputName { get; set; } = "";

        public bool UseFFmpegRTSP { get; set; }

        public EnumPrecompiledVideo InitWithPrecompiledvideo;

        public bool IsPresentationSource { get; set; }
        public bool SendRTSPkeepalive { get; set; }

        public string StreamSource { get; set; }

        public bool DoPreview { get; set; }
        public int PreviewX { get; set; }
        public int PreviewY { get; set; }
        public int PreviewW { get; set; }
        public int PreviewH { get; set; }
        public string PreviewText { get; set; }
        public int PreviewTextX { get; set; }
        public int PreviewTextY { get; set; }
        public int PreviewTextSize { get; set; }
        public int PreviewInputNumber { get; set; } = 1;
        /// <summary>
        /// LastFrameReceived and ReceivedNewPresentationPackages are public read/write properties,
        /// so XmlSerializer writes them along with the configuration unless they carry XmlIgnore.
        /// </summary>
        public System.DateTime LastFrameReceived { get; set; }
        public bool ReceivedNewPresentationPackages { get; set; }

        /// <summary>
        /// Parameterless constructor. PreviewTextSize is set to 50 here, while the other preview
        /// numbers stay 0 and PreviewInputNumber stays 1 from its initializer.
        /// </summary>
        public Cameras()
        {
            this.name = "";
            this.UseThisCameraInput = false;
            this.DecklinkResolution = "Auto Detect";
            this.IsScreenCapture = false;
            this.FlipX = false;
            this.FlipY = false;
            this.CameraSwitchTime = 0;
            // StreamSource gets a default stream location here; the copy constructor takes it from
            // the source object instead.
            this.StreamSource = "rtsp://127.0.0.1/";
            this.PreviewTextSize = 50;
        }

        /// <summary>
        /// Copy constructor. Field initializers still run first, but this path skips the
        /// parameterless constructor's body, so any member CopyToLocal does not assign keeps its
        /// initializer value instead of the source's. For example, NDISourceName stays "",
        /// PreviewInputNumber stays 1, AudioSource stays null, and Username and PassWord stay
        /// empty. A null Source throws NullReferenceException.
        /// </summary>
        public Cameras(Cameras Source)
        {
            CopyToLocal(Source);
        }

        /// <summary>
        /// Overwrites this instance with a subset of Source's members, one assignment each. Strings
        /// are immutable and the other members are value types, so later edits to either object do
        /// not affect the other. Members it leaves out, such as BT709, AutoProperties,
        /// WebcamDeviceResolution, InitWithPrecompiledvideo, SendRTSPkeepalive, NDISourceName and
        /// NDIControlUrl, keep whatever this instance already held.
        /// </summary>
        public void CopyToLocal(Cameras Source)
        {
            this.FlipX = Source.FlipX;
            this.FlipY = Source.FlipY;
            this.name = Source.name;
            this.MonikerString = Source.MonikerString;
            this.WebcamDeviceName = Source.WebcamDeviceName;
            this.WebcamSymbolicName = Source.WebcamSymbolicName;
            this.UseThisCameraInput = Source.UseThisCameraInput;
            this.IsScreenCapture = Source.IsScreenCapture;
            this.DecklinkResolution = Source.DecklinkResolution;
            this.SourceIsRGB = Source.SourceIsRGB;
            this.RTSPIsUDP = Source.RTSPIsUDP;
            this.CameraSwitchTime = Source.CameraSwitchTime;
            this.JpegChannel = Source.JpegChannel;
            this.DeInt = Source.DeInt;
            this.UseFFmpegRTSP = Source.UseFFmpegRTSP;
            this.StreamSource = Source.StreamSource;
            this.StreamPrefix = Source.StreamPrefix;
            this.AudioLatency = Source.AudioLatency;
            this.DoPreview = Source.DoPreview;
            this.PreviewX = Source.PreviewX;
            this.PreviewY = Source.PreviewY;
            this.PreviewW = Source.PreviewW;
            this.PreviewH = Source.PreviewH;
            this.PreviewText = Source.PreviewText;
            this.PreviewTextX = Source.PreviewTextX;
            this.PreviewTextY = Source.PreviewTextY;
            this.PreviewTextSize = Source.PreviewTextSize;
            this.videoSourceType = Source.videoSourceType;
            InputName = Source.InputName;
            IsPresentationSource = Source.IsPresentationSource;
            preferredDecoder = Source.preferredDecoder;
            IntelForceSoftwareDecoder = Source.IntelForceSoftwareDecoder;
        }
    }

    /// <summary>
    /// Output options with no constructor, all held as fields. HDSDIResolution defaults to
    /// "1080p25" and LevelA to true, HDSDIoutputName stays null, and the remaining ints and
    /// booleans start at 0 or false.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class DecklinkOutputSettings
    {
        public VideoSource Decklink1Source;
        public int VideoSourceInputNumber;
        public int Decklink0Input;
        public bool HDSDIoutEnable;
        public bool InterlacedOutput;
        public bool RGB444;
        public bool SameAsOutput1;
        public string HDSDIResolution = "1080p25";
        public bool LevelA = true;

        public string HDSDIoutputName;
    }

    /// <summary>
    /// Wraps one scroll text together with its own GUID, and writes both as XML attributes.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class stringClass
    {
        public stringClass()
        {

        }

        /// <summary>
        /// Both constructors leave guid to its initializer, so every instance, including one built
        /// by XmlSerializer, first gets a new random GUID. A stored guid attribute then overwrites
        /// it during loading.
        /// </summary>
        public stringClass(string text)
        {
            // A null text is stored as given, replacing the empty-string default.
            this.ScrollText = text;
        }

        [System.Xml.Serialization.XmlAttribute]
        public System.Guid guid { get; set; } = System.Guid.NewGuid();
        [System.Xml.Serialization.XmlAttribute]
        public string ScrollText { get; set; } = "";
    }

    /// <summary>
    /// Camera control, scroll text, image and overview settings, plus runtime window references
    /// excluded from XML.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class CameraControlSettings
    {
        /// <summary>
        /// Field initializers run before this body, so where both set a member, the constructor
        /// wins. AutoPIP is initialised true below but set false here, so a new instance has
        /// AutoPIP false. AutomaticMode, CamPTZSpeed, CamMaxViewedCameras and
        /// DelegateImageInSteadOfGroup get the same value in both places.
        /// </summary>
        public CameraControlSettings()
        {
            this.AutomaticMode = true;
            this.ScrollColor1 = System.Drawing.Color.Blue.ToArgb();
            this.ScrollRepeat = false;
            this.Selectedbutton = EnumSelectedButton.button1;
            this.ImagePathLogo = "";
            this.ImagePathBGText = "";
            this.ImagePathBG = "";
            this.ImagePathMosaicPlaceholder = "";
            ImagePathLogoEnable = false;
            ImagePathBGTextEnable = false;
            ImagePathBGEnable = false;
            ImagePathMosaicPlaceholderEnable = false;
            this.CameraOverrideMode = true;
            this.MoveCameraAtDelegateDoubleclick = true;
            this.LastScrollText = "";
            this.CamPTZSpeed = 80;
            this.CamMaxViewedCameras = 6;
            this.DelegateImageInSteadOfGroup = EnumCameraImageSource.Image4_3;
            this.AutoPIP = false;
        }

        public bool MoveCameraAtDelegateDoubleclick;

        public int ScrollColor1;
        public bool ScrollRepeat;
        /// <summary>
        /// The four nested enums are referred to from outside as
        /// CameraControlSettings.EnumSelectedButton and so on. XmlSerializer writes enum members by
        /// name and throws on a name it does not know, so renaming or removing a member stops
        /// stored files that use it from loading.
        /// </summary>
        public enum EnumSelectedButton : int
        {
            button1,
            button2,
            button3
        };
        public EnumSelectedButton Selectedbutton;
        public string ImagePathLogo;
        /// <summary>
        /// Each image path is followed by Hash and Bytes arrays and an Enable flag. The arrays
        /// start null, and XmlSerializer writes byte arrays as base64 text, so stored files grow
        /// with any image data placed in them.
        /// </summary>
        public byte[] ImagePathLogoHash;
        public byte[] ImagePathLogoBytes;
        public bool ImagePathLogoEnable;
        public string ImagePathBGText;
        public byte[] ImagePathBGTextHash;
        public byte[] ImagePathBGTextBytes;
        public bool ImagePathBGTextEnable;
        public string ImagePathBG;
        public byte[] ImagePathBGHash;
        public byte[] ImagePathBGBytes;
        public bool ImagePathBGEnable;
        public string ImagePathMosaicPlaceholder;
        public byte[] ImagePathMosaicPlaceholderHash;
        public byte[] ImagePathMosaicPlaceholderBytes;
        public bool ImagePathMosaicPlaceholderEnable;
        public bool RecordingAutomaticMode;
        public bool RecordingCreateYearMonth;
        public bool CameraOverrideMode;

        public bool SpecialEndOfQueueMode;
        public bool RememberAutomaticMode;
        public bool EnableMultiSpeaker;
        public bool UseNameConference;
        public bool OldTaidenSerial;
        public bool FixedCamera;
        public bool FixedCameraUsesSwitch;
        public bool ForceOpenCameraSettings;
        public bool OneTimeSecretPosSet;
        public string LastScrollText;
        public int LastScrollTextEntry;
        public bool PrePrepositionSharpnessControl;

        public enum EnumSwitchBrand : int
        {
            none,
            TVONE
        }

        public enum EnumCameraBrandType : int
        {
            none,
            Sony_EVI_D70,
            BoschHD,
            BoschAllegiant,
            Sony_BRC_Z700,
            Sony_BRC_Z700_2,
            PanasonicHTTP
        }

        public enum EnumCameraImageSource
        {
            none,
            Delegate,
            Image4_3,
            Image20_4,
            AllinOne
        }

        public CameraControlSettings.EnumSwitchBrand switchBrandType;
        public bool UseCamCameraInterace;

        public bool AutoSizeLeftToRight;
        public bool HideCapture;
        public bool HideRooms;
        /// <summary>
        /// XmlIgnore members are not persisted, so after loading they hold only their initializer
        /// value, whatever was set before saving: MaximumDomePresposition is 0, VISCAoverIPPort is
        /// 52381 and cameraBrandType is its initializer value.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int MaximumDomePresposition;
        public int ExtraSwitchTimeDelay;
        public int MinimumCameraSwitchTime;
        public bool AutoPTZStatusCheckAfterStop;
        public bool EnableTemporarySeat;
        public EnumCameraImageSource DelegateImageInSteadOfGroup = EnumCameraImageSource.Image4_3;
        public bool GoToOverviewAfterMaxPip;
        public bool OverviewDuringVOting;
        public bool EnableRegularOverview;

        /// <summary>
        /// These object fields hold runtime window references. XmlIgnore keeps them out of the
        /// stored settings, so they are null after loading.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public object MainNameDisplayWindow;
        [System.Xml.Serialization.XmlIgnore]
        public object DelegatesWindow;
        [System.Xml.Serialization.XmlIgnore]
        public object ManualNameWindow;
        [System.Xml.Serialization.XmlIgnore]
        public object ScrollTextWindow;
        [System.Xml.Serialization.XmlIgnore]
        public object RecordingWindow;
        [System.Xml.Serialization.XmlIgnore]
        public object SeatsWindow;
        [System.Xml.Serialization.XmlIgnore]
        public object Evid70DWindow;
        [System.Xml.Serialization.XmlIgnore]
        public bool VISCAoverIPusesMVIcam;

        /// <summary>
        /// ScrollTextList is created by its initializer, so it starts empty rather than null.
        /// </summary>
        public System.Collections.Generic.List<string> ScrollTextList = new System.Collections.Generic.List<string>();
        /// <summary>
        /// CamPTZSpeed and CamMaxViewedCameras are bytes, so they accept only 0..255; their
        /// defaults are 80 and 6.
        /// </summary>
        public byte CamPTZSpeed = 80;

        public bool EnableSkaarhojPTZProListener { get; set; }

        public bool AutomaticMode = true;

        public string SpecialEndOfQueueSeats = "";

        public bool ExportExcelImages = true;

        public int DefaultAMountOfSpeakersPIP = 1;

        public bool AllowsSpeakerFreeze = true;

        public bool EVID70AutoSetAddress = true;
        public byte CamMaxViewedCameras = 6;
        public int Evid70ReadDelay = 700;
        public EnumSonyType SonyType = EnumSonyType.Son_RVID_100s;
        public bool AutoSizeControl = true;
        public bool HideExtern = true;

        public bool AutoPIP = true;
        [System.Xml.Serialization.XmlIgnore]
        public int VISCAoverIPPort = 52381;
        [System.Xml.Serialization.XmlIgnore]
        public EnumCameraBrandType cameraBrandType = EnumCameraBrandType.PanasonicHTTP;
        public bool SonyAllowPTandZ2 = true;
        /// <summary>
        /// These limits and counts are plain ints with defaults only. No member here validates them
        /// or relates one to another, so for example AutoSizeMaxSpeakers 4 is not checked against
        /// AutoSizeMaxCameras 6.
        /// </summary>
        public int MaximumSwitchTimeBosch = 2000;
        public int MaximumCameraTimeoutNotResponding = 8000;
        public bool AllowNonresponseRetry = true;
        public bool AutoAliveStatusCheck = true;
        public int MaximumSwitchTimeAutoPIP = 10000;

        public int FixedCameraNumber = 1;

        public int AutoSizeMaxSpeakers = 4;

        public int AutoSizeMaxCameras = 6;

        public int MaxAmountOfSimultaniousSpeakers = 1;

        public int PipInputNumber = 1;
        public bool PreviewIsLive = true;
        public bool VISCAoverIP = true;
        public bool HideCamCaptureControlButtons = true;

        public string TemporarySeatName = "";
        public int TemporarySeconds = 10;

        public int RegularOverlayIntervalSeconds = 180;
        public int RegularOverlayDurationSeconds = 10;

        public string OverviewCameraname = "_Overview";
    }

    /// <summary>
    /// Per-camera connection, movement and preset settings, built on a base class that supplies
    /// IsFixedCamera.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class BoschHDsingleCamSetting : GlobalSharedDataLib.GalmeTo.Models.BoschHDsingleCamSettingBase
    {
        public BoschHDsingleCamSetting()
        {
            // Assigning cameraBrand goes through its setter, which already makes IsFixedCamera
            // true; the next line sets it again with the same result.
            this.cameraBrand = EnumCameraBrand.FixedCamera;
            this.IsFixedCamera = true;
            this.InvertLR = false;
            this.InvertUD = false;
            this.IPaddress = "";
            this.User = "";
            this.Pass = "";
            this.Enabled = false;
            this.CamOrSwitchInputNr = 1;
            this.StartPreposNr = 1;
            this.CustomCommands = "";
            this.ManualFocus = false;
            this.HighRes = false;
            this.SecretPreposition = "";
            this.MaxSpeed = 100;
        }

        private EnumCameraBrand _cameraBrand;
        /// <summary>
        /// cameraBrand keeps IsFixedCamera in step: FixedCamera sets it true and any other brand
        /// sets it false. The link runs one way only, so assigning IsFixedCamera directly
        /// afterwards can leave it disagreeing with cameraBrand until cameraBrand is set again.
        /// </summary>
        public EnumCameraBrand cameraBrand
        {
            get
            {
                return _cameraBrand;
            }
            set
            {
                if (value == EnumCameraBrand.FixedCamera)
                {
                    this.IsFixedCamera = true;
                }
                else
                {
                    this.IsFixedCamera = false;
                }
                this._cameraBrand = value;
            }
        }
        public bool InvertLR { get; set; }
        public bool InvertUD { get; set; }

        public string NDISourceName { get; set; }

        public string IPaddress { get; set; }
        public string User { get; set; }
        public string Pass { get; set; }
        public bool Enabled { get; set; }
        public int CamOrSwitchInputNr { get; set; }
        public int StartPreposNr { get; set; }
        /// <summary>
        /// Color defaults to 16777215, which is 0x00FFFFFF: all colour bits are set and the alpha
        /// byte is zero.
        /// </summary>
        public int Color { get; set; } = 16777215;

        public bool DontWaitForManualFocusConfirmations;

        public bool ManualFocus { get; set; }
        public bool HighRes { get; set; }
        public string SecretPreposition { get; set; }
        public int ExtraSwitchingDelay { get; set; }
        /// <summary>
        /// TcpPortAddress is a field defaulting to 1259. UsesTcp and UsesSerial are separate flags,
        /// and this class allows both to be true at once.
        /// </summary>
        public int TcpPortAddress = 1259;
        public bool UsesTcp { get; set; }
        public bool UsesSerial { get; set; }
        public EnumSonyType SonyType = EnumSonyType.Son_RVID_100s;
        public bool SonyAllowPTandZ2 = true;
        public bool PreferMainNetworkAdapter;

        /// <summary>
        /// MaxSpeedPan and MaxSpeedTilt are bytes, 24 and 20 by default, whereas MaxSpeed is an int
        /// set to 100 both here and in the constructor.
        /// </summary>
        public byte MaxSpeedPan = 24;
        public byte MaxSpeedTilt = 20;
        public int MaxSpeed = 100;
        public bool StartWithResetCommand = true;
        /// <summary>
        /// ResetWaitTimeSeconds defaults to 20, and nothing here rejects a negative value.
        /// </summary>
        public int ResetWaitTimeSeconds = 20;
        public string CustomCommands { get; set; }
    }

    /// <summary>
    /// A stored window size, location and minimized state.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class SizePositionClass
    {
        public SizePositionClass()
        {
            // The constructor sets sizes of -1, a location of -6000,-6000 and IsMinimized true.
            // These values are stored as given; nothing in this class validates or converts
            // negative sizes.
            this.FullScreenSize_X = -1;
            this.FullScreenSize_Y = -1;
            this.FullScreenLocation_X = -6000;
            this.FullScreenLocation_Y = -6000;
            this.IsMinimized = true;
        }

        public int FullScreenSize_X;
        public int FullScreenSize_Y;
        public int FullScreenLocation_X;
        public int FullScreenLocation_Y;
        public bool IsMinimized;
    }

    /// <summary>
    /// Groups automatic report, print and attendance settings behind properties that pass values
    /// straight to private fields.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class AutoSettings
    {
        private bool _enableAutoReport;
        private bool _enableAutoPrint;
        private AutoReportSettings _AutoReportSettings;
        private AutoPrintSettings _AutoPrintSettings;
        private System.Collections.Generic.List<AutoAttendanceSettings> _AutoAttendanceSettings;

        /// <summary>
        /// Creates the report and print settings but leaves _AutoAttendanceSettings null, so
        /// autoAttendanceSettings returns null on a new instance until a list is assigned or
        /// loaded.
        /// </summary>
        public AutoSettings()
        {
            // Auto-report starts enabled and auto-print starts disabled.
            _enableAutoReport = true;
            _enableAutoPrint = false;
            _AutoReportSettings = new AutoReportSettings();
            _AutoPrintSettings = new AutoPrintSettings();
        }
        /// <summary>
        /// XmlAttribute() with no name uses the property name, so enableAutoReport and
        /// enableAutoPrint appear under exactly those names. The XmlElement names on the members
        /// below fix their element names independently of the property names.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute()]
        public bool enableAutoReport
        {
            get
            {
                return _enableAutoReport;
            }
            set
            {
                _enableAutoReport = value;
            }
        }
        [System.Xml.Serialization.XmlAttribute()]
        public bool enableAutoPrint
        {
            get
            {
                return _enableAutoPrint;
            }
            set
            {
                _enableAutoPrint = value;
            }
        }
        [System.Xml.Serialization.XmlElement("autoReportSettings")]
        public AutoReportSettings autoReportSettings
        {
            get
            {
                return _AutoReportSettings;
            }
            set
            {
                _AutoReportSettings = value;
            }
        }
        [System.Xml.Serialization.XmlElement("autoPrintSettings")]
        public AutoPrintSettings autoPrintSettings
        {
            get
            {
                return _AutoPrintSettings;
            }
            set
            {
                _AutoPrintSettings = value;
            }
        }
        /// <summary>
        /// XmlElement on a List property writes each item directly as an autoAttendanceSettings
        /// element with no wrapping list element; an empty or null list writes nothing.
        /// </summary>
        [System.Xml.Serialization.XmlElement("autoAttendanceSettings")]
        public System.Collections.Generic.List<AutoAttendanceSettings> autoAttendanceSettings
        {
            get
            {
                return _AutoAttendanceSettings;
            }
            set
            {
                _AutoAttendanceSettings = value;
            }
        }
    }

    /// <summary>
    /// Options that choose when reports are made and in which formats, and where they are written.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class AutoReportSettings
    {
        public AutoReportSettings()
        {

        }

        /// <summary>
        /// Every property is an XML attribute, so the whole object is one element.
        /// reportEndOfMeeting, reportEndOfVoting, ReportPDF and JustReport default to true through
        /// initializers, and ReportPath starts empty.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute()]
        public bool enableAutoEmail { get; set; }
        [System.Xml.Serialization.XmlAttribute()]
        public bool reportEndOfMeeting { get; set; } = true;
        [System.Xml.Serialization.XmlAttribute()]
        public bool reportEndOfVoting { get; set; } = true;
        [System.Xml.Serialization.XmlAttribute()]
        public bool ReportPowerPoint { get; set; }
        [System.Xml.Serialization.XmlAttribute()]
        public bool ReportPDF { get; set; } = true;
        [System.Xml.Serialization.XmlAttribute()]
        public bool ReportWord { get; set; }
        [System.Xml.Serialization.XmlAttribute()]
        public bool ReportExcel { get; set; }
        [System.Xml.Serialization.XmlAttribute()]
        public bool ReportXML { get; set; }
        [System.Xml.Serialization.XmlAttribute()]
        public bool ReportSimpleExcel { get; set; }
        [System.Xml.Serialization.XmlAttribute()]
        public string ReportPath { get; set; } = "";
        [System.Xml.Serialization.XmlAttribute()]
        public bool JustReport { get; set; } = true;
        [System.Xml.Serialization.XmlAttribute()]
        public bool AttendancereportEndOfMeeting { get; set; }
    }

    /// <summary>
    /// Print options for automatic printing, with printer data held in binary form for storage.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class AutoPrintSettings
    {
        public AutoPrintSettings()
        {
        }
        [System.Xml.Serialization.XmlAttribute()]
        public bool reportEndOfMeeting { get; set; } = true;
        [System.Xml.Serialization.XmlAttribute()]
        public bool reportEndOfVoting { get; set; } = true;
        /// <summary>
        /// PrinterAmountOfCopies defaults to 1; zero or negative values are not rejected here.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute()]
        public int PrinterAmountOfCopies { get; set; } = 1;
        [System.Xml.Serialization.XmlAttribute()]
        public bool PrinterCollate { get; set; }
        /// <summary>
        /// printerSettings is an object and is excluded from XML. Only printerSettingsBinary, a
        /// byte array written as base64 in its own element, is persisted, so anything kept only in
        /// printerSettings is lost across a save and load.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public object printerSettings { get; set; }
        [System.Xml.Serialization.XmlElement("printerSettingsBinary")]
        public byte[] printerSettingsBinary { get; set; }
        [System.Xml.Serialization.XmlAttribute()]
        public bool PrinterUseDuplex { get; set; }
        [System.Xml.Serialization.XmlAttribute()]
        public bool AttendanceReportEndOfMeeting { get; set; }
    }

    /// <summary>
    /// One attendance time window with an enable flag.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class AutoAttendanceSettings
    {
        public AutoAttendanceSettings()
        {

        }

        [System.Xml.Serialization.XmlAttribute()]
        public bool enable { get; set; }
        /// <summary>
        /// Start and stop times are split into hour and minute ints with no range checks. A value
        /// such as startHour 25 is stored as is, and nothing here requires the stop time to come
        /// after the start time.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute()]
        public int startHour { get; set; }
        [System.Xml.Serialization.XmlAttribute()]
        public int startMinute { get; set; }
        [System.Xml.Serialization.XmlAttribute()]
        public int stopHour { get; set; }
        [System.Xml.Serialization.XmlAttribute()]
        public int stopMinute { get; set; }
    }
}
