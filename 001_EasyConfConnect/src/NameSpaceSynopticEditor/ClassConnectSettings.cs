/*
 * Two serializable settings holders, one for an audio control's appearance and one for a
 * participant invitation list, whose public properties and fields are read and written by
 * XmlSerializer. Colors are kept as packed ARGB ints from Color.ToArgb so they serialize as plain
 * numbers and are turned back into colors with Color.FromArgb(int).
 */
using GalmeTo;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;


namespace NameSpaceSynopticEditor
{
    [Serializable()]
    public class ConnectAllAudioControlSettings
    {
        [XmlElement]
        public int percentageShift { get; set; }

        [XmlElement]
        public byte BodyTransparencyByte { get; set; }

        [XmlElement]
        public int OutputVolumeColor { get; set; }

        [XmlElement]
        public int InputVolumeColor { get; set; }

        /// <summary>
        /// This field has no XmlElement attribute but is still written as an element named after
        /// it, because XmlSerializer includes public fields by default; a byte array is stored as
        /// base64 text.
        /// </summary>
        public byte[] InputIcon;

        [XmlElement("InputIconHash")]
        public byte[] InputIconHash;
        public byte[] OutputIcon;

        [XmlElement("OutputIconHash")]
        public byte[] OutputIconHash;
        [XmlElement]
        public int SizingSliders { get; set; }
        [XmlElement]
        public bool ShowTranslationChannels { get; set; }
        [XmlElement]
        public int translationChannelsWidth { get; set; }
        [XmlElement]
        public int HeightSliders { get; set; }
        [XmlElement]
        public AnchorStyle BodyOrientation { get; set; }
    }

    [Serializable()]
    public class ConnectParticipantInvitationListSettings
    {
        public ConnectParticipantInvitationListSettings()
        {
            PercentageToggleButton = 10;
            PercentageName = 40;
            PercentageEmail = 30;
            // Color.FromArgb(r, g, b) sets alpha to 255, so this stores 0xFF000055, which as a
            // signed int is -16777131.
            ButtonColor = Color.FromArgb(0, 0, 85).ToArgb();
            GroupByGroup = true;
            OrderGroupsBySize = false;
            ShowAttendance = true;
        }
        /// <summary>
        /// The initializer runs before the constructor body, so Border starts as Outside for every
        /// new instance and for deserialization too.
        /// </summary>
        public enumBorderGenerators Border { get; set; } = enumBorderGenerators.Outside;
        public int PercentageToggleButton { get; set; }
        public int PercentageName { get; set; }
        public int PercentageEmail { get; set; }
        public int ButtonColor { get; set; }
        /// <summary>
        /// The constructor leaves this at 0, which as a packed ARGB value means alpha 0.
        /// </summary>
        public int GroupBackColor { get; set; }
        public bool GroupByGroup { get; set; }
        public bool OrderGroupsBySize { get; set; }
        public bool ShowAttendance { get; set; }
    }
}
