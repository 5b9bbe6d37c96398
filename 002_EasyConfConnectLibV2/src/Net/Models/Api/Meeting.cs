using System;

namespace EasyConfConnectLibV2.Net.Models.Api
{
    public class Meeting
    {
        public Guid MeetingID { get; set; }
        public Guid HostRoomGuid { get; set; }
        public string HostName { get; set; }
        public string MeetingSubject { get; set; }
        public Guid ParticipantID { get; set; }
        public Guid RemoteAuthenticationID { get; set; }
        public bool Approved { get; set; }
    }
}
