using System;
using System.Collections.Generic;

namespace EasyConfConnectLibV2.Net.Models.Api
{
    public class VotingInfo
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string Subject { get; set; }
        public int TotalVoted { get; set; }
        public int TotalNotVoted { get; set; }
        public bool UsesCustomAnswers { get; set; }
        public List<Answer> Answers { get; set; } = new List<Answer>();
        public bool HasVotingRight { get; set; }
        public bool HasEnded { get; set; }
        /// <summary>
        /// The answer this participant voted for; 254 when none.
        /// </summary>
        public int MyVotedAnswerID { get; set; }
        public string Quorum { get; set; }
        public string Majority { get; set; }

        public class Answer
        {
            public int ID { get; set; }
            public string Text { get; set; }
            public int AmountVoted { get; set; }
            public string ColorHex { get; set; }
        }
    }
}
