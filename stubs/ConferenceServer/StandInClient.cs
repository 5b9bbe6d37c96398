using GalmeTo;
using System;
using System.IO;
using System.Net.Sockets;
using GlobalSharedDataLib.GalmeTo.Models;

namespace ConferenceServer
{
    /// <summary>
    /// One client connection of the stand-in and what the server has seen from it.
    /// </summary>
    public class StandInClient
    {
        internal readonly TcpClient Tcp;
        internal readonly object SendLock = new object();
        internal Stream Stream;
        internal Guid SessionID;
        /// <summary>
        /// Set while this client holds its participant's seat in the meeting.
        /// </summary>
        internal bool Seated;

        public Guid SystemGuid;
        /// <summary>
        /// The participant the client was approved as; null while it is not approved.
        /// </summary>
        public ParticipantContainer Participant;
        /// <summary>
        /// The audio channel the client listens to; 0 is the floor.
        /// </summary>
        public byte AudioChannel;
        /// <summary>
        /// The six video slots of the client's last channel request.
        /// </summary>
        public byte[] ChannelRequest;
        /// <summary>
        /// What came through the client's UI-control tunnel and is not read yet; null while it is closed.
        /// </summary>
        public MemoryStream ControlTunnel;

        internal StandInClient(TcpClient tcp)
        {
            Tcp = tcp;
        }
    }
}
