using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using ConferenceServer;
using EasyConfConnectLibV2;
using EasyConfConnectLibV2.Net;
using EasyConfConnectLibV2.Net.Models;
using EasyConfConnectLibV2.Net.Models.Api;
using GlobalSharedDataLib.GalmeTo.Models;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using GlobalSharedDataLib.Net.Encryption;
using GlobalSharedDataLib.Net.Utilities;
using Xunit;
using static EasyConfConnect.Tests.StandIn;

namespace EasyConfConnect.Tests
{
    /// <summary>
    /// Each public job of EasyConfConnectLib against the stand-in conference server, run in-process
    /// on a free loopback port with the meeting of stubs/ConferenceServer/meeting.xml.
    /// </summary>
    public class ConnectLibServerTests : IDisposable
    {
        private readonly List<EasyConfConnectLib> libs = new List<EasyConfConnectLib>();
        private StandInServer server;
        private int port;

        private StandInServer Server => server ?? StartServer();

        private StandInServer StartServer(string dataFolder = null)
        {
            server = StandIn.Start(out port, dataFolder);
            return server;
        }

        public void Dispose()
        {
            // Dispose only signals the client's threads to stop: they end on their own.
            foreach (var lib in libs)
            {
                lib.Dispose();
            }
            server?.Dispose();
        }

        private HomeUserAccountData Account(string firstName)
        {
            return StandIn.Account(Server, port, firstName);
        }

        private EasyConfConnectLib NewLib()
        {
            var lib = new EasyConfConnectLib(ClientDeviceApp.Windows, new TopSettings());
            libs.Add(lib);
            return lib;
        }

        private EasyConfConnectLib Connect(string firstName)
        {
            var lib = NewLib();
            lib.Connect(Account(firstName));
            WaitFor(() => lib.MeetingInfo.Approved && lib.CurrentParticipant != null, firstName + " approved");
            return lib;
        }

        private EasyConfConnectLib Join(string firstName)
        {
            var lib = Connect(firstName);
            lib.JoinMeeting();
            WaitFor(() => lib.viewState == ViewState.MeetingDelegate, firstName + " in the meeting");
            return lib;
        }

        private static Participant Find(EasyConfConnectLib lib, string firstName)
        {
            return lib.Participants.Single(p => p.FirstName == firstName);
        }

        private StandInClient SeenByServer(EasyConfConnectLib lib)
        {
            return server.Clients.Last(c => c.SystemGuid == lib.SystemID);
        }

        [Fact]
        public void ConnectWithAnAccountGivesApprovalMeetingParticipantsAndAudioChannels()
        {
            var lib = NewLib();
            int approvals = 0;
            List<AudioChannel> channels = null;
            lib.OnApproved += () => approvals++;
            lib.OnAudioChannelsChange += c => channels = c;

            lib.Connect(Account("Ada"));

            WaitFor(() => approvals == 1 && lib.RejectedReason == RejectedReason.Accepted && lib.CurrentParticipant != null, "approval");
            Assert.Equal(Server.Data.Subject, lib.MeetingInfo.MeetingSubject);
            Assert.Equal(Server.Data.HostName, lib.MeetingInfo.HostName);
            Assert.Equal(Server.Data.Participants.Select(p => p.FirstName + " " + p.LastName), lib.Participants.Select(p => p.Name));
            Assert.Equal("Ada Lovelace", lib.CurrentParticipant.Name);
            Assert.Equal(RequestStatus.Approved, Find(lib, "Alan").MicrophoneStatus);
            Assert.Equal(new[] { "Floor", "English", "French", "Channel 3" }, channels.Take(4).Select(c => c.Name));
        }

        [Fact]
        public void AnUntrustedCertificateIsPromptedAndAcceptedOnceItsThumbprintIsTrusted()
        {
            List<string> trusted = GlobalObjects.topSettings.applicationSettings.AudioSettings;
            trusted.Remove(Server.Certificate.Thumbprint);
            var lib = NewLib();
            string prompted = null;
            bool approvedAtPrompt = true;
            lib.CertificateError += certificate =>
            {
                prompted = ((X509Certificate2)certificate).Thumbprint;
                approvedAtPrompt = lib.MeetingInfo.Approved;
                trusted.Add(prompted);
            };

            lib.Connect(Account("Ada"));

            WaitFor(() => lib.MeetingInfo.Approved, "approval after the prompt", 40);
            Assert.Equal(Server.Certificate.Thumbprint, prompted);
            Assert.False(approvedAtPrompt);
        }

        [Fact]
        public void ConnectWithAnInvitationHash()
        {
            HomeUserAccountData account = Account("Ada");
            string hash = Convert.ToBase64String(Chart.Instance.EncryptCompress(Serialization.SerializeObject(account), 2));
            var lib = NewLib();

            lib.Connect(hash);

            WaitFor(() => lib.MeetingInfo.Approved && lib.CurrentParticipant != null, "approval");
            Assert.Equal(account.RemoteAuthenticationID, lib.MeetingInfo.RemoteAuthenticationID);
            Assert.Equal("Ada Lovelace", lib.CurrentParticipant.Name);

            // Connecting again ends the earlier connection's threads.
            ReceiveStreamClass earlier = lib.StreamChannel;
            lib.Connect(hash);
            Assert.False(earlier.started);
            WaitFor(() => lib.MeetingInfo.Approved && lib.CurrentParticipant != null, "approval again");
        }

        [Fact]
        public void AServerThatClosesDuringTheHandshakeIsConnectedAgain()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var account = new HomeUserAccountData { ServerAddress = "127.0.0.1", ServerPort = ((IPEndPoint)listener.LocalEndpoint).Port };
            NewLib().Connect(account);

            // The handshake request announces 16 bytes; the server closes after sending 2 of them.
            using (TcpClient first = listener.AcceptTcpClient())
            {
                byte[] request = Packetization.GenerateHeaderAndRawDataTCP(new byte[16], enumMviStreamingTCP.ConnectHandshakeRequest);
                first.GetStream().Write(request, 0, 10);
            }

            Assert.True(listener.AcceptTcpClientAsync().Wait(20000), "no new connection");
            listener.Stop();
        }

        [Fact]
        public void JoinMeetingMakesTheViewMeetingDelegate()
        {
            var alan = Connect("Alan");
            var ada = Connect("Ada");
            var states = new List<ViewState>();
            ada.OnViewStateChange += states.Add;

            ada.JoinMeeting();

            WaitFor(() => ada.viewState == ViewState.MeetingDelegate && Find(alan, "Ada").IsOnline, "Ada in the meeting");
            Assert.Equal(ViewState.MeetingDelegate, Assert.Single(states));
            Assert.True(ada.CurrentParticipant.IsOnline);
            Assert.Equal(Server.Data.Agenda.Subject, ada.AgendaInfo.Title);
        }

        [Fact]
        public void ActivityOfAParticipantOutsideTheListLeavesTheConnectionAsItIs()
        {
            var ada = Join("Ada");
            Participant before = ada.CurrentParticipant;
            // Alan joins under an ID that Ada's list doesn't hold.
            Server.Meeting.Participants.ParticipantContainer.Single(p => p.ParticipantData.FirstName == "Alan").guid = Guid.NewGuid();
            Join("Alan");

            ada.RaiseHand();
            WaitFor(() => ada.CurrentParticipant.RaiseHandStatus, "hand raised");
            Assert.Same(before, ada.CurrentParticipant);
            Assert.Equal(ViewState.MeetingDelegate, ada.viewState);
        }

        [Fact]
        public void RequestAndUnrequestTheMicrophone()
        {
            var ada = Join("Ada");
            var alan = Join("Alan");

            ada.RequestMicrophone();
            WaitFor(() => ada.CurrentParticipant.MicrophoneStatus == RequestStatus.Requested && Find(alan, "Ada").MicrophoneStatus == RequestStatus.Requested, "Ada's request");
            ada.UnrequestMicrophone();
            WaitFor(() => ada.CurrentParticipant.MicrophoneStatus == RequestStatus.NotRequested && Find(alan, "Ada").MicrophoneStatus == RequestStatus.NotRequested, "Ada's request withdrawn");

            // Alan's microphone is open in the data; unrequesting closes it.
            Assert.Equal(RequestStatus.Approved, alan.CurrentParticipant.MicrophoneStatus);
            alan.UnrequestMicrophone();
            WaitFor(() => alan.CurrentParticipant.MicrophoneStatus == RequestStatus.NotRequested && Find(ada, "Alan").MicrophoneStatus == RequestStatus.NotRequested, "Alan's microphone closed");
        }

        [Fact]
        public void RaiseAndLowerTheHand()
        {
            var ada = Join("Ada");

            ada.RaiseHand();
            WaitFor(() => ada.CurrentParticipant.RaiseHandStatus, "hand raised");
            ada.LowerHand();
            WaitFor(() => !ada.CurrentParticipant.RaiseHandStatus, "hand lowered");
        }

        [Fact]
        public void CastVoteIsCountedInTheVotingInfo()
        {
            var ada = Join("Ada");
            VotingInfo info = null;
            ada.OnVotingInfoChange += v => info = v;

            Server.StartVote();
            WaitFor(() => info != null && !info.HasEnded, "the vote");
            Assert.True(info.HasVotingRight);
            Assert.Equal(Server.Data.Voting.Answers, info.Answers.Select(a => a.Text));
            Assert.Equal(254, info.MyVotedAnswerID);

            ada.CastVote(2);
            WaitFor(() => info.MyVotedAnswerID == 2, "Ada's vote counted");
            Assert.Equal(1, info.TotalVoted);
            Assert.Equal(new[] { 0, 1, 0 }, info.Answers.Select(a => a.AmountVoted));

            Server.EndVote();
            WaitFor(() => info.HasEnded, "the vote ended");
        }

        [Fact]
        public void RequestAndUnrequestScreenShareAndSetItsState()
        {
            var ada = Join("Ada");

            ada.RequestScreenShare();
            WaitFor(() => ada.CurrentParticipant.ScreenShareStatus == RequestStatus.Approved, "screen share approved");
            ada.SetScreenShareState(true);
            WaitFor(() => SeenByServer(ada).Participant.Seat.SeatData.IsSharingScreen, "screen shared");
            ada.SetScreenShareState(false);
            WaitFor(() => ada.CurrentParticipant.ScreenShareStatus == RequestStatus.NotRequested, "screen share ended");

            ada.RequestScreenShare();
            WaitFor(() => ada.CurrentParticipant.ScreenShareStatus == RequestStatus.Approved, "screen share approved again");
            ada.UnrequestScreenShare();
            WaitFor(() => ada.CurrentParticipant.ScreenShareStatus == RequestStatus.NotRequested, "screen share withdrawn");
        }

        [Fact]
        public void ChangeAudioChannelReachesTheServer()
        {
            var ada = Connect("Ada");

            ada.ChangeAudioChannel(2);

            WaitFor(() => SeenByServer(ada).AudioChannel == 2, "channel 2 at the server");
        }

        [Fact]
        public void VideoChannelsAreRequestedAndRemovedAndAViewChangeResetsThem()
        {
            var ada = Connect("Ada");

            ada.RequestVideoChannel(3, 7);
            WaitFor(() => SeenByServer(ada).ChannelRequest.SequenceEqual(new byte[] { 0, 0, 7, 0, 0, 0 }), "slot 3 requested");
            // Joining changes the view: the slots are cleared and the origin is requested.
            ada.JoinMeeting();
            WaitFor(() => SeenByServer(ada).ChannelRequest.SequenceEqual(new byte[] { 1, 0, 0, 0, 0, 0 }), "slots reset");
            ada.RequestVideoChannel(2, 5);
            WaitFor(() => SeenByServer(ada).ChannelRequest.SequenceEqual(new byte[] { 1, 5, 0, 0, 0, 0 }), "slot 2 requested");
            ada.RemoveVideoChannel(2);
            WaitFor(() => SeenByServer(ada).ChannelRequest.SequenceEqual(new byte[] { 1, 0, 0, 0, 0, 0 }), "slot 2 removed");
        }

        [Fact]
        public void AudioAndVideoPacketsArriveAtAnotherClient()
        {
            var alan = Join("Alan");
            var ada = Join("Ada");
            PacketAndStamp audio = null;
            PacketAndStamp video = null;
            ada.OnAudioSample += p => audio = p;
            ada.OnVideoFrame += p => video = p;

            alan.SendAudioPacket(1234, new byte[] { 1, 2, 3 });
            alan.SendVideoPacket(5678, new byte[] { 4, 5, 6, 7 });

            WaitFor(() => audio != null && video != null, "Alan's media at Ada");
            Assert.Equal(new byte[] { 1, 2, 3 }, audio.packet);
            Assert.Equal(1234u, audio.stamp);
            Assert.Equal(alan.CurrentParticipant.VideoChannel, audio.ID);
            Assert.Equal(new byte[] { 4, 5, 6, 7 }, video.packet);
            Assert.Equal(5678u, video.stamp);
            Assert.Equal(alan.CurrentParticipant.VideoChannel, video.ID);
        }

        [Fact]
        public void ATechnicianApprovesADelegateAndSendsItBackToTheWaitingRoom()
        {
            var tim = Connect("Tim");
            var grace = Connect("Grace");
            WaitFor(() => tim.viewState == ViewState.Technician && grace.viewState == ViewState.WaitingRoom, "the technician's and the waiting room's views");
            Assert.Equal(RejectedReason.ClientInWaitingQueue, grace.RejectedReason);
            Assert.True(grace.CurrentParticipant.InWaitingList);
            Guid graceId = Find(tim, "Grace").ID;

            tim.ApproveDelegate(graceId);
            WaitFor(() => grace.RejectedReason == RejectedReason.Accepted && !grace.CurrentParticipant.InWaitingList, "Grace approved");
            grace.JoinMeeting();
            WaitFor(() => grace.viewState == ViewState.MeetingDelegate, "Grace in the meeting");

            tim.SendDelegateToWaitingRoom(graceId);
            WaitFor(() => grace.RejectedReason == RejectedReason.ClientInWaitingQueue && grace.viewState == ViewState.WaitingRoom && Find(tim, "Grace").InWaitingList, "Grace back in the waiting room");
        }

        [Fact]
        public void SendOneOnOneUpdateIsAnswered()
        {
            var ada = Connect("Ada");
            OneToOneCallClass received = null;
            ada.OnOneToOneReceived += call => received = call;
            ada.oneToOneCall.state = GlobalSharedDataLib.GalmeTo.Models.Enums.ConnectionState.inConnection;
            ada.oneToOneCall.SourceMicActive = true;

            ada.SendOneOnOneUpdate();

            WaitFor(() => received != null, "the call update");
            Assert.Equal(GlobalSharedDataLib.GalmeTo.Models.Enums.ConnectionState.inConnection, ada.oneToOneCall.state);
            Assert.True(ada.oneToOneCall.SourceMicActive);
        }

        [Fact]
        public void UpdateMicVolumeComesBackAsTheMicrophoneVolume()
        {
            var ada = Connect("Ada");
            int volume = -1;
            ada.OnMicrophoneVolumeChange += v => volume = v;

            ada.UpdateMicVolume(40);

            WaitFor(() => volume == 40, "volume 40");
        }

        [Fact]
        public void UpdateUIDetailsBringsTheTemplatesAndTheMissingImages()
        {
            string folder = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(folder, "templates"));
            try
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "meeting.xml"), Path.Combine(folder, "meeting.xml"));
                File.WriteAllText(Path.Combine(folder, "templates", "main.xml"), "<ClassTemplateLayout />");
                File.WriteAllText(Path.Combine(folder, "templates", "README"), "not sent");
                File.WriteAllBytes(Path.Combine(folder, "templates", "held.jpg"), new byte[] { 1 });
                File.WriteAllBytes(Path.Combine(folder, "templates", "new.jpg"), new byte[] { 2 });
                StartServer(folder);
                var ada = Connect("Ada");
                SystemUIdetails received = null;
                ada.OnUIDetails += details => received = details;
                var request = new SystemUIdetails(ada.MeetingInfo.HostRoomGuid);
                request.UIimageDetails.Add(new UIimageDetail { filename = "held.jpg" });

                ada.UpdateUIDetails(request);

                WaitFor(() => received != null, "the UI details");
                Assert.Equal(new[] { "<ClassTemplateLayout />" }, received.uiTemplateDetails.Select(t => t.TemplateContents));
                Assert.Equal(new[] { "new.jpg" }, received.UIimageDetails.Select(i => i.filename));
                Assert.Equal(new byte[] { 2 }, received.UIimageDetails[0].imageContents);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void LeaveMeetingAndDisconnectTakeTheParticipantOffline()
        {
            var alan = Connect("Alan");
            var ada = Join("Ada");
            WaitFor(() => Find(alan, "Ada").IsOnline, "Ada online");
            bool approvedAgain = false;
            ada.OnApproved += () => approvedAgain = true;

            // Leaving drops the connection; the client connects anew and is approved again.
            ada.LeaveMeeting();
            Assert.Equal(ViewState.NotConnected, ada.viewState);
            WaitFor(() => !Find(alan, "Ada").IsOnline, "Ada offline after leaving");
            WaitFor(() => approvedAgain, "Ada approved again");

            ada.JoinMeeting();
            WaitFor(() => Find(alan, "Ada").IsOnline, "Ada online again");
            ada.Disconnect();
            Assert.False(ada.IsConnected);
            WaitFor(() => !Find(alan, "Ada").IsOnline && server.Clients.All(c => c.SystemGuid != ada.SystemID), "Ada gone");
        }

        [Fact]
        public void AnAccountOutsideTheMeetingIsRefused()
        {
            var lib = NewLib();
            HomeUserAccountData account = Account("Ada");
            account.RemoteAuthenticationID = Guid.NewGuid();

            lib.Connect(account);

            WaitFor(() => lib.RejectedReason == RejectedReason.NotPartOfMeeting, "the refusal");
            Assert.False(lib.MeetingInfo.Approved);
            Assert.Empty(lib.Participants);
        }
    }
}
