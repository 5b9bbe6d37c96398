using System;
using System.Linq;
using GlobalSharedDataLib.GalmeTo.Models.Enums;

namespace EasyConfConnectLibV2.Net.Models.Api
{
    public class Participant
    {
        public Guid ID { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public bool IsOnline { get; set; }
        public bool InWaitingList { get; set; }
        public bool Istechnician { get; set; }
        public int VideoChannel { get; set; }
        public RequestStatus MicrophoneStatus { get; set; }
        public int MicrophoneStatusListOrder { get; set; }
        public bool RaiseHandStatus { get; set; }
        public int RaiseHandListSort { get; set; }
        public RequestStatus ScreenShareStatus { get; set; }
        /// <summary>
        /// True for a participant who attends from elsewhere than the meeting room.
        /// </summary>
        public bool IsRemoteDelegate { get; set; }

        /// <summary>
        /// The full name, the parts that are set joined by spaces.
        /// </summary>
        public string Name => string.Join(" ", new[] { FirstName, MiddleName, LastName }.Where(n => !string.IsNullOrEmpty(n)));
    }
}
