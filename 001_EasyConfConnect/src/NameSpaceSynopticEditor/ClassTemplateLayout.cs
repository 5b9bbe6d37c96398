/*
 * Holds one saved template layout: many images as byte arrays, each with a companion field named
 * with a Hash suffix, jagged arrays for icon sets, numeric and boolean display options with
 * defaults, nested clock, speech time, color and icon objects, and a list of icon objects, all
 * written by XmlSerializer. Alongside these it keeps runtime-only participant caches keyed by Guid
 * that are marked XmlIgnore and never saved. Each cache has a Refresh flag that starts true, and
 * assigning true to RefreshLists raises all seven flags at once. Dispose releases the clock
 * settings and every icon object, empties the list, then calls the base Dispose.
 */
using GalmeTo;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NameSpaceSynopticEditor
{
    /// <summary>
    /// XmlSerializer needs the public parameterless constructor below; members of this class and
    /// its base that are public and not ignored become XML elements.
    /// </summary>
    [Serializable()]
    public class ClassTemplateLayout : ClassTemplateLayoutBase
    {
        /// <summary>
        /// XmlSerializer writes enum values by member name, so renaming a member here stops older
        /// saved templates from loading that value.
        /// </summary>
        public enum enumCameraControlBehavior
        {
            LiveCameras,
            PreselectedCamera
        }
        /// <summary>
        /// The element name matches the field name, so the attribute does not rename it; the paired
        /// Hash field without an attribute is serialized too, under its own name.
        /// </summary>
        [XmlElement("ImageBackGround")]
        public byte[] ImageBackGround;
        public byte[] ImageBackGroundHash;
        [XmlElement("IconImagePhoto")]
        public byte[] IconImagePhoto;//Attendance Icon with photo
        public byte[] IconImagePhotoHash;
        [XmlElement("IconImageDefaultNoImage")]
        public byte[] IconImageDefaultNoImage;
        public byte[] IconImageDefaultNoImageHash;
        [XmlElement("IconImageDefaultNoDelegateImage")]
        public byte[] IconImageDefaultNoDelegateImage;
        public byte[] IconImageDefaultNoDelegateImageHash;
        [XmlElement("AttendanceImage")]
        public byte[] AttendanceImage;
        public byte[] AttendanceImageHash;
        [XmlElement("AttendanceVotingImage")]
        public byte[] AttendanceVotingImage;
        public byte[] AttendanceVotingImageHash;
        [XmlElement("RemoteAttendanceImage")]
        public byte[] RemoteAttendanceImage;
        public byte[] RemoteAttendanceImageHash;
        [XmlElement("SpeakerImageRed")]
        public byte[] SpeakerImageRed;  //Speaker Queue Icon red
        public byte[] SpeakerImageRedHash;
        [XmlElement("SpeakerImageYellow")]
        public byte[] SpeakerImageYellow; //Speaker Queue Icon yellow
        public byte[] SpeakerImageYellowHash;
        [XmlElement("SpeakerImageGreen")]
        public byte[] SpeakerImageGreen; //Speaker Queue Icon green
        public byte[] SpeakerImageGreenHash;
        [XmlElement("AttendanceImagePhoto")]
        public byte[] AttendanceImagePhoto; //Attendance Icon with photo
        public byte[] AttendanceImagePhotoHash;
        [XmlElement("AttendanceVotingImagePhoto")]
        public byte[] AttendanceVotingImagePhoto; //Attendance Icon with photo
        public byte[] AttendanceVotingImagePhotoHash;
        [XmlElement("RemoteAttendanceVotingImagePhoto")]
        public byte[] RemoteAttendanceVotingImagePhoto; //Attendance Icon with photo
        public byte[] RemoteAttendanceVotingImagePhotoHash;
        [XmlElement("SpeakerImageRedPhoto")]
        public byte[] SpeakerImageRedPhoto;  //Speaker Queue Icon with photo red
        public byte[] SpeakerImageRedPhotoHash;
        [XmlElement("SpeakerImageYellowPhoto")]
        public byte[] SpeakerImageYellowPhoto; //Speaker Queue Icon with photo yellow
        public byte[] SpeakerImageYellowPhotoHash;
        [XmlElement("SpeakerImageGreenPhoto")]
        public byte[] SpeakerImageGreenPhoto; //Speaker Queue Icon with photo green
        public byte[] SpeakerImageGreenPhotoHash;
        [XmlElement("SynopticCameraIcon")]
        public byte[] SynopticCameraIcon;
        public byte[] SynopticCameraIconHash;
        [XmlElement("ChairmanImage")]
        public byte[] ChairmanImage;
        public byte[] ChairmanImageHash;
        [XmlElement("IconImageVoteCasted")]
        public byte[] IconImageVoteCasted;
        public byte[] IconImageVoteCastedHash;
        [XmlElement("IconImageVoteCastedPhoto")]
        public byte[] IconImageVoteCastedPhoto;
        public byte[] IconImageVoteCastedPhotoHash;

        /// <summary>
        /// Jagged arrays hold a set of images, one byte array per entry; each is paired with an
        /// array of the same name plus Hash, and XmlSerializer writes them as nested arrays of
        /// base64 elements.
        /// </summary>
        public byte[][] IconVotingAnswer;
        public byte[][] IconVotingAnswerHash;
        public byte[][] IconVotingAnswerPhoto;
        public byte[][] IconVotingAnswerPhotoHash;

        public byte[][] IconVotingAnswerMulti;
        public byte[][] IconVotingAnswerMultiHash;
        public byte[][] IconVotingAnswerMultiPhoto;
        public byte[][] IconVotingAnswerMultiPhotoHash;

        public byte[][] IconVotingAnswerMultiIndiv;
        public byte[][] IconVotingAnswerMultiIndivHash;

        public byte[] IconVotingAnswerCastedOnly;
        public byte[] IconVotingAnswerCastedOnlyHash;

        [XmlElement("IconPlus")]
        public byte[] IconPlus;
        public byte[] IconPlusHash;
        [XmlElement("IconMinus")]
        public byte[] IconMinus;
        public byte[] IconMinusHash;
        [XmlElement("IconOK")]
        public byte[] IconOK;
        public byte[] IconOKHash;
        [XmlElement("IconEdit")]
        public byte[] IconEdit;
        public byte[] IconEditHash;
        [XmlElement("IconListUp")]
        public byte[] IconListUp;
        public byte[] IconListUpHash;
        [XmlElement("IconListDown")]
        public byte[] IconListDown;
        public byte[] IconListDownHash;
        [XmlElement("IconListDelOn")]
        public byte[] IconListDelOn;
        public byte[] IconListDelOnHash;
        [XmlElement("IconListDelRequest")]
        public byte[] IconListDelRequest;
        public byte[] IconListDelRequestHash;
        [XmlElement("IconListDelRaiseHands")]
        public byte[] IconListDelRaiseHands;
        public byte[] IconListDelRaiseHandsHash;
        [XmlElement("IconListDelNeutral")]
        public byte[] IconListDelNeutral;
        public byte[] IconListDelNeutralHash;
        [XmlElement("IconListCancel")]
        public byte[] IconListCancel;
        public byte[] IconListCancelHash;
        [XmlElement("IconListMicNeutral")]
        public byte[] IconListMicNeutral;
        public byte[] IconListMicNeutralHash;

        public byte[][] IndivIconVotingAnswer;
        public byte[][] IndivIconVotingAnswerHash;

        [XmlElement("IndivIconNotVoted")]
        public byte[] IndivIconNotVoted;
        public byte[] IndivIconNotVotedHash;
        [XmlElement("TouchIconImage")]
        public byte[] TouchIconImage;
        public byte[] TouchIconImageHash;
        public byte[][] TouchIconVotingAnswer;
        public byte[][] TouchIconVotingAnswerHash;
        public byte[][] TouchIconMultivoteAnswer;
        public byte[][] TouchIconMultivoteAnswerHash;

        [XmlElement("TouchActive")]
        public byte[] TouchActive;
        public byte[] TouchActiveHash;
        [XmlElement("TouchInactive")]
        public byte[] TouchInactive;
        public byte[] TouchInactiveHash;
        [XmlElement("IconListExpandMinus")]
        public byte[] IconListExpandMinus;
        public byte[] IconListExpandMinusHash;
        [XmlElement("IconListExpandPlus")]
        public byte[] IconListExpandPlus;
        public byte[] IconListExpandPlusHash;
        [XmlElement("LastUsedSetting")]
        public ClassIconObject LastUsedSetting = new ClassIconObject();
        [XmlElement("genericColorSettings")]
        public GenericColorSettings genericColorSettings = new GenericColorSettings();

        public byte[][] BatteryStatus;
        public byte[][] BatteryStatusHash;
        public byte[][] SignalStrengthStatus;
        public byte[][] SignalStrengthStatusHash;

        [XmlElement("IndivIconVotingAnswer1")]
        public byte[] IndivIconVotingAnswer1;
        public byte[] IndivIconVotingAnswer1Hash;
        [XmlElement("IndivIconVotingAnswer2")]
        public byte[] IndivIconVotingAnswer2;
        public byte[] IndivIconVotingAnswer2Hash;
        [XmlElement("IndivIconVotingAnswer3")]
        public byte[] IndivIconVotingAnswer3;
        public byte[] IndivIconVotingAnswer3Hash;
        [XmlElement("IndivIconVotingAnswer4")]
        public byte[] IndivIconVotingAnswer4;
        public byte[] IndivIconVotingAnswer4Hash;
        [XmlElement("IndivIconVotingAnswer5")]
        public byte[] IndivIconVotingAnswer5;
        public byte[] IndivIconVotingAnswer5Hash;
        [XmlElement("IndivIconVotingAnswer6")]
        public byte[] IndivIconVotingAnswer6;
        public byte[] IndivIconVotingAnswer6Hash;
        [XmlElement("IconVotingAnswer1")]
        public byte[] IconVotingAnswer1;
        public byte[] IconVotingAnswer1Hash;
        [XmlElement("IconVotingAnswer2")]
        public byte[] IconVotingAnswer2;
        public byte[] IconVotingAnswer2Hash;
        [XmlElement("IconVotingAnswer3")]
        public byte[] IconVotingAnswer3;
        public byte[] IconVotingAnswer3Hash;
        [XmlElement("IconVotingAnswer4")]
        public byte[] IconVotingAnswer4;
        public byte[] IconVotingAnswer4Hash;
        [XmlElement("IconVotingAnswer5")]
        public byte[] IconVotingAnswer5;
        public byte[] IconVotingAnswer5Hash;

        [XmlElement("TouchIconVotingAnswer1")]
        public byte[] TouchIconVotingAnswer1;
        public byte[] TouchIconVotingAnswer1Hash;
        [XmlElement("TouchIconVotingAnswer2")]
        public byte[] TouchIconVotingAnswer2;
        public byte[] TouchIconVotingAnswer2Hash;
        [XmlElement("TouchIconVotingAnswer3")]
        public byte[] TouchIconVotingAnswer3;
        public byte[] TouchIconVotingAnswer3Hash;
        [XmlElement("TouchIconVotingAnswer4")]
        public byte[] TouchIconVotingAnswer4;
        public byte[] TouchIconVotingAnswer4Hash;
        [XmlElement("TouchIconVotingAnswer5")]
        public byte[] TouchIconVotingAnswer5;
        public byte[] TouchIconVotingAnswer5Hash;
        [XmlElement("TouchIconVotingAnswer6")]
        public byte[] TouchIconVotingAnswer6;
        public byte[] TouchIconVotingAnswer6Hash;
        public int Grid = 1;
        public int DrawGrid = 50;
        public bool AllowGrow = false;
        /// <summary>
        /// Field initializers run first, then the base constructor, then this body.
        /// </summary>
        public ClassTemplateLayout() : base()
        {
            genericColorSettings = new GenericColorSettings();

        }
        public int ActiveRectanglePercentage = 0;
        public int CameraInputsRectangle = 0;
        public int RemoteAttendanceRectanglePercentage2 = 18;
        public int FloodFillAccuracy = 10;
        public int PhotoCropPercentage = 0;
        /// <summary>
        /// Alpha 80 over black packs to 0x50000000, which is 1342177280 as an int.
        /// </summary>
        public int BackgroundColorTextFields = System.Drawing.Color.FromArgb(80, 0, 0, 0).ToArgb();
        public bool BackGroundIsTransparent = false;
        public int ImageTransparency = 50;
        public int EntireTemplateTransp = 0;
        public bool ReplaceWithGroupBackground = false;
        public bool DisableDragDrop = false;
        public bool VotingBarSameBeginEnd = false;
        public bool SquareFormForNonPhotoIcons = false;
        public bool IconRequestFirstBlink = true;
        public bool IconResponseFirstBlink = true;
        /// <summary>
        /// These member names are what the XML stores, so they must stay spelled exactly as they
        /// are for saved templates to load.
        /// </summary>
        public enum enumDisconnectedIcon
        {
            ShowWhenDisconnctedAndNotExists,
            ShowWhenDisconncted,
            none
        }
        public enum enumPhotoSeatuse
        {
            Automatic,
            ShowPhotoIcon,
            ShowSeatIcon
        }
        /// <summary>
        /// Enum defaults apply to new instances and to any template whose XML has no element for
        /// them.
        /// </summary>
        public enumDisconnectedIcon DisconnectedIconBehavior = enumDisconnectedIcon.ShowWhenDisconnctedAndNotExists;
        public enumPhotoSeatuse PhotoSeatuse = enumPhotoSeatuse.Automatic;
        public enumCameraControlBehavior CameraControlBehavior = enumCameraControlBehavior.LiveCameras;
        public bool ShowCastedResultOnlyNotActualresult_runningVote = false;
        public bool ShowCastedResultOnlyNotActualresult_StoppedVote = false;
        public bool RetainPhotoAspectRatio = true;
        public bool RetainPhotoAspectRatio_BlurRemainingBoundigBoxArea = false;
        public bool ShowBatteryLevel = true;
        public bool ShowSignalStrength = true;
        public bool ShowSpecialDelegates = false;
        public bool AlwaysShowAttendanceSeats = false;
        /// <summary>
        /// Left null by default; XmlSerializer writes no element for a null field, and Dispose
        /// checks for null before releasing it.
        /// </summary>
        [XmlElement("clockSettings")]
        public ClassClockObject clockSettings = null;
        /// <summary>
        /// Also null by default, so a template without this element deserializes with no speech
        /// time settings object.
        /// </summary>
        [XmlElement("speechtimeSettings")]
        public SpeechtimeSettings speechtimeSettings = null;
        [XmlElement("viewBehavior")]
        public TemplateViewBehavior viewBehavior = TemplateViewBehavior.Microphone;
        public bool ShowAlternativeAttendaceColorWhenVotingRight = false;
        public bool UseImagebackground = true;
        /// <summary>
        /// These caches are internal and XmlIgnore, so they are never written to or read from the
        /// template file and start null after loading.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        internal Dictionary<Guid, List<ParticipantDrawtype>> AllDelegatesparticipants = null;
        [System.Xml.Serialization.XmlIgnore]
        internal Dictionary<Guid, List<ParticipantDrawtype>> DelegateSpeechTimerControlparticipants = null;
        [System.Xml.Serialization.XmlIgnore]
        internal Dictionary<Guid, List<ParticipantDrawtype>> RequestListControlparticipants = null;
        [System.Xml.Serialization.XmlIgnore]
        internal Dictionary<Guid, List<ParticipantDrawtype>> RaisehandsListControlparticipants = null;
        [System.Xml.Serialization.XmlIgnore]
        internal Dictionary<Guid, List<ParticipantDrawtype>> SpeakerListControlparticipants = null;
        /// <summary>
        /// Unlike the Guid-keyed dictionaries, this cache is a flat list of participant containers.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        internal List<ParticipantContainer> AllAttendanceMeetingParticipantsList = null;
        /// <summary>
        /// Every Refresh flag starts true, both on construction and after deserialization, since
        /// none of them is stored.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        internal bool AllDelegatesparticipantsRefresh = true;
        [System.Xml.Serialization.XmlIgnore]
        internal bool NotAssignedDelegatesparticipantsRefresh = true;
        [System.Xml.Serialization.XmlIgnore]
        internal bool DelegateSpeechTimerControlparticipantsRefresh = true;
        [System.Xml.Serialization.XmlIgnore]
        internal bool RequestListControlparticipantsRefresh = true;
        [System.Xml.Serialization.XmlIgnore]
        internal bool RaisehandsListControlparticipantsRefresh = true;
        [System.Xml.Serialization.XmlIgnore]
        internal bool SpeakerListControlparticipantsRefresh = true;
        [System.Xml.Serialization.XmlIgnore]
        internal bool AllAttendanceMeetingParticipantsListRefresh = true;
        /// <summary>
        /// When deserializing, XmlSerializer adds items to this already created list rather than
        /// replacing it, so the constructor must leave it empty to avoid extra entries.
        /// </summary>
        [XmlElement("IconObjects")]
        public List<ClassIconObject> IconObjects = new List<ClassIconObject>();
        /// <summary>
        /// Releases owned resources: clock settings when present, each icon object, then the base
        /// class.
        /// </summary>
        public void Dispose()
        {
            if (clockSettings != null)
                clockSettings.Dispose();
            // A null entry in IconObjects would throw here; the list is cleared only after the
            // loop because changing it during foreach would throw.
            foreach (var obj in IconObjects)
                obj.Dispose();
            IconObjects.Clear();

            // The base Dispose runs last, after this class's own objects have been released.
            base.Dispose();
        }

        /// <summary>
        /// A write-only trigger: reading always gives false, assigning false does nothing, and
        /// assigning true sets all seven Refresh flags, including
        /// NotAssignedDelegatesparticipantsRefresh.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        internal bool RefreshLists
        {
            get
            {
                return false;
            }

            set
            {
                if (value)
                {
                    AllDelegatesparticipantsRefresh = true;
                    NotAssignedDelegatesparticipantsRefresh = true;
                    DelegateSpeechTimerControlparticipantsRefresh = true;
                    RequestListControlparticipantsRefresh = true;
                    RaisehandsListControlparticipantsRefresh = true;
                    SpeakerListControlparticipantsRefresh = true;
                    AllAttendanceMeetingParticipantsListRefresh = true;
                }
            }
        }
    }

}
