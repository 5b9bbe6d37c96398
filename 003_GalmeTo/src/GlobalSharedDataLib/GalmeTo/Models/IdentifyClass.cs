using System;
using System.Collections.Generic;
using EasyConfConnect;
using GalmeTo;
using GlobalSharedDataLib.GalmeTo.Models.Enums;

namespace GlobalSharedDataLib.GalmeTo.Models
{
    /// <summary>
    /// A client's identity: sent by the client at connect, and returned by the server with the
    /// approval, the reason and the meeting as it stands.
    /// </summary>
    [Serializable]
    public class IdentifyClass
    {
        public IdentityType identityType;
        public string Name = "";
        public Guid ID;
        public Guid SessionID;
        public byte[] RequestedReceiveChannels;
        public Guid SystemGuid;
        public string SystemName = "";
        public Guid HostRoomGuid;
        public int VersionUpper;
        public int VersionLower;
        public int VersionBuild;
        public int VersionEasyConfConnect;
        public ClientDeviceApp DeviceApp;
        public bool IsDummyClient;
        public bool RequestLocalServer;
        public bool Approved;
        public RejectedReason reason;
        public bool IsRemoteManage;
        public bool IsRemoteTechnician;
        public MeetingOwnerInfo MeetingOwnerDetails = new MeetingOwnerInfo();
        public List<RedistServerDetail> RedistServerDetails;
        public InitialMeetingConditions initialMeetingConditions = new InitialMeetingConditions();
        public ParticipantContainer participant = new ParticipantContainer();
        public List<string> ReceptionChannelNames = new List<string>();
        public HomeStreamInfo homeStreamInfo = new HomeStreamInfo();
    }

    /// <summary>
    /// How a home client sends its video: the server's limit on the bit rate, in kbit/s.
    /// </summary>
    [Serializable]
    public class HomeStreamInfo
    {
        public int ClientMaxBitRate = 2000;
    }

    /// <summary>
    /// A local server the client is sent on to, with the thumbprint of its trusted certificate.
    /// </summary>
    [Serializable]
    public class RedistServerDetail
    {
        public string LocalIPaddress = "";
        public int localPort;
        public string LocalServerTrustedThumb = "";
    }

    /// <summary>
    /// The meeting as it stands when a client is approved: its participants, the open
    /// microphones, the request and raise-hands lists, and the running session and vote.
    /// </summary>
    [Serializable]
    public class InitialMeetingConditions
    {
        public MeetingContainer meeting = new MeetingContainer();
        public List<SeatActivity> activeSeats = new List<SeatActivity>();
        public List<Guid> requestList = new List<Guid>();
        public List<Guid> raisehandslist;
        public VotingActivity votingActivity = new VotingActivity();
        public SessionActivity SessionActivity;
    }
}
