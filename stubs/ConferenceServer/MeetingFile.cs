using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ConferenceServer
{
    /// <summary>
    /// The data file of the stand-in (meeting.xml): the one meeting it holds, read with 003's
    /// Serialization.
    /// </summary>
    [XmlRoot("Meeting")]
    public class MeetingFile
    {
        [XmlAttribute] public string Subject = "";
        [XmlAttribute] public string HostName = "";
        /// <summary>
        /// The meeting owner's system, as the invitations name it.
        /// </summary>
        [XmlAttribute] public Guid HostRoomGuid;
        [XmlElement("AudioChannel")] public List<string> AudioChannels = new List<string>();
        public AgendaFile Agenda;
        public VotingFile Voting = new VotingFile();
        [XmlElement("Participant")] public List<ParticipantFile> Participants = new List<ParticipantFile>();
    }

    public class AgendaFile
    {
        [XmlAttribute] public string Subject = "";
        [XmlAttribute] public string Description = "";
    }

    public class VotingFile
    {
        [XmlAttribute] public string Name = "";
        [XmlAttribute] public string Subject = "";
        /// <summary>
        /// The answers in order; their IDs count from 1.
        /// </summary>
        [XmlElement("Answer")] public List<string> Answers = new List<string>();
    }

    public class ParticipantFile
    {
        [XmlAttribute] public string FirstName = "";
        [XmlAttribute] public string LastName = "";
        [XmlAttribute] public Guid RemoteAuthenticationID;
        /// <summary>
        /// The seat's remote channel number; 0 is no seat.
        /// </summary>
        [XmlAttribute] public int Seat;
        [XmlAttribute] public bool MicrophoneOn;
        [XmlAttribute] public bool InWaitingQueue;
        [XmlAttribute] public bool Technician;
    }
}
