using System;
using System.Collections.Generic;
using GlobalSharedDataLib.GalmeTo.Models.Enums;

namespace GlobalSharedDataLib.GalmeTo.Models
{
    /// <summary>
    /// An encoded audio or video packet with its timestamp and the channel it belongs to.
    /// </summary>
    public class PacketAndStamp
    {
        public byte[] packet;
        public uint stamp;
        public byte ID;

        public PacketAndStamp(byte[] packet, uint stamp, byte ID = 0)
        {
            this.packet = packet;
            this.stamp = stamp;
            this.ID = ID;
        }

        /// <summary>
        /// The stamp of a packet made now: milliseconds of the clock, wrapping at 2^32 (about every
        /// 49.7 days).
        /// </summary>
        public static uint CreateTimeStamp()
        {
            return (uint)(DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond);
        }
    }

    [Serializable]
    public class OneToOneCallClass
    {
        public ConnectionState state;
        public bool SourceMicActive;
        /// <summary>
        /// The participant called, and the video channel the call is heard on.
        /// </summary>
        public Guid DestinationPersonID;
        public int DestinationChannelID;
    }

    [Serializable]
    public class ConnectClientDeviceStatus
    {
        public Guid DeviceGuid;
        public int InputVolume;
    }

    /// <summary>
    /// The templates and images of a meeting's owner system. The client sends it listing the
    /// images it holds; the server answers with the templates and the images the client lacks.
    /// </summary>
    [Serializable]
    public class SystemUIdetails
    {
        public Guid SystemGuid;
        public List<UItemplateDetails> uiTemplateDetails = new List<UItemplateDetails>();
        public List<UIimageDetail> UIimageDetails = new List<UIimageDetail>();

        public SystemUIdetails()
        {
        }

        public SystemUIdetails(Guid systemGuid)
        {
            SystemGuid = systemGuid;
        }
    }

    /// <summary>
    /// One template layout, as XML text.
    /// </summary>
    [Serializable]
    public class UItemplateDetails
    {
        public string TemplateContents;
    }

    [Serializable]
    public class UIimageDetail
    {
        public string filename;
        public byte[] imageContents;
    }
}
