using System;
using System.Collections.Generic;
using GalmeTo;
using GlobalSharedDataLib.GalmeTo.Models.Enums;

namespace GlobalSharedDataLib.GalmeTo.Models
{
    // The activities travel as XML, so member names are part of the protocol. Each constructor
    // creates the nested objects that the readers walk through.

    [Serializable]
    public class Activity
    {
        public EnumActivityType Type;
        /// <summary>
        /// This system's name and guid, set once at start from the settings; the network
        /// discovery announces them. Static, so they never travel with an activity.
        /// </summary>
        public static string GlobalActivitySystemName = "";
        public static Guid GlobalActivitySystemGuid;
    }

    [Serializable]
    public class ParticipantData
    {
        public string FirstName = "";
        public string MiddleName = "";
        public string LastName = "";
        public bool Present;
        public bool InWaitingQueue;
        public bool ManageRights;
        public bool VotingAuthorisation;
    }

    [Serializable]
    public class SeatData
    {
        public int RemoteChannelNumber;
        public EnumConferenceType ConferenceType;
        public bool MicrophoneActive;
        public bool IsSharingScreen;
    }

    /// <summary>
    /// A seat. SystemGuid is the system that sits on it; Participant is filled where the seat is
    /// sent on its own (a seat activity), not inside a participant.
    /// </summary>
    [Serializable]
    public class SeatContainer
    {
        public Guid guid;
        public Guid SystemGuid;
        public SeatData SeatData = new SeatData();
        public ParticipantContainer Participant;
    }

    [Serializable]
    public class ParticipantList
    {
        public List<ParticipantContainer> ParticipantContainer = new List<ParticipantContainer>();
    }

    [Serializable]
    public class MeetingData
    {
        public string Subject = "";
    }

    [Serializable]
    public class MeetingContainer
    {
        public Guid guid;
        public MeetingData MeetingData = new MeetingData();
        public ParticipantList Participants = new ParticipantList();
    }

    [Serializable]
    public class MeetingActivity : Activity
    {
    }

    [Serializable]
    public class SeatActivity : Activity
    {
        public SeatContainer Seat = new SeatContainer { Participant = new ParticipantContainer() };
    }

    [Serializable]
    public class ParticipantActivity : Activity
    {
        public ParticipantContainer Participant = new ParticipantContainer();
    }

    [Serializable]
    public class SessionData
    {
        public string Subject = "";
        public string Description = "";
    }

    [Serializable]
    public class SessionContainer
    {
        public Guid guid;
        public SessionData SessionData = new SessionData();
    }

    [Serializable]
    public class SessionActivity : Activity
    {
        public SessionContainer Session = new SessionContainer();
    }

    [Serializable]
    public class DiscussionList
    {
        public ParticipantList Participants = new ParticipantList();
    }

    [Serializable]
    public class DiscussionContainer
    {
        public DiscussionList RequestList = new DiscussionList();
        public DiscussionList RaiseHandsList = new DiscussionList();
    }

    [Serializable]
    public class DiscussionActivity : Activity
    {
        public DiscussionContainer Discussion = new DiscussionContainer();
    }

    [Serializable]
    public class VotingData
    {
        public string Name = "";
        public string Subject = "";
        public bool UsesCustomAnswer;
    }

    [Serializable]
    public class VotingAnswer
    {
        public int Id;
        public string AnswerText = "";
    }

    [Serializable]
    public class VotingAnswerList
    {
        public List<VotingAnswer> AnswerContainer = new List<VotingAnswer>();
    }

    [Serializable]
    public class VotingIndividualResultContainer
    {
        public int AnswerId;
        public ParticipantContainer Participant = new ParticipantContainer();
    }

    [Serializable]
    public class VotingIndividualResults
    {
        public List<VotingIndividualResultContainer> IndividualResults = new List<VotingIndividualResultContainer>();
    }

    [Serializable]
    public class VotingAnswerResult
    {
        public int AnswerId;
        public int NumberOfCasts;
    }

    [Serializable]
    public class VotingAnswerResults
    {
        public List<VotingAnswerResult> VotingAnswerResultContainer = new List<VotingAnswerResult>();
    }

    [Serializable]
    public class VotingTotalResults
    {
        public VotingAnswerResults VotingAnswerResults = new VotingAnswerResults();
        public int TotalCastedVotes;
        public int NumberOfAuthorizedPresentParticipantsWithoutVote;
        public string QuorumText = "";
        public string MajorityText = "";
    }

    [Serializable]
    public class VotingResults
    {
        public VotingIndividualResults IndividualResults = new VotingIndividualResults();
        public VotingTotalResults VotingTotalResults = new VotingTotalResults();
    }

    [Serializable]
    public class VotingContainer
    {
        public Guid guid;
        public VotingData VotingData = new VotingData();
        public VotingAnswerList Answers = new VotingAnswerList();
        public VotingResults VotingResults = new VotingResults();
    }

    [Serializable]
    public class VotingActivity : Activity
    {
        public VotingContainer Voting = new VotingContainer();
    }
}

namespace GalmeTo
{
    using GlobalSharedDataLib.GalmeTo.Models;

    /// <summary>
    /// A participant of the meeting with the seat it sits on.
    /// </summary>
    [Serializable]
    public class ParticipantContainer
    {
        public Guid guid;
        public ParticipantData ParticipantData = new ParticipantData();
        public SeatContainer Seat = new SeatContainer();
    }
}
