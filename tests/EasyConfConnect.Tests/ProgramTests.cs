using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using ConferenceServer;
using EasyConfConnectLibV2.Net.Models.Api;
using GlobalSharedDataLib.GalmeTo.Models;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using GlobalSharedDataLib.Net.Encryption;
using GlobalSharedDataLib.Net.Utilities;
using Xunit;
using LibGlobalObjects = EasyConfConnectLibV2.Net.Models.GlobalObjects;

namespace EasyConfConnect.Tests
{
    /// <summary>
    /// The program started as Program.Main starts it, with an invitation file for the stand-in
    /// server on a free loopback port. The program's state is global, so one start serves the class.
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        public readonly StandInServer Server;
        public readonly FormEasyConfConnect App;
        public int Approvals;
        public int UIDetails;

        public ProgramFixture()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new StandInServer(port);
            Server.Start();

            var account = new HomeUserAccountData
            {
                ServerAddress = "127.0.0.1",
                ServerPort = port,
                HostRoomGuid = Server.Data.HostRoomGuid,
                RemoteAuthenticationID = Server.Data.Participants.Find(p => p.FirstName == "Ada").RemoteAuthenticationID
            };
            string invitation = Path.GetTempFileName();
            File.WriteAllBytes(invitation, Chart.Instance.EncryptCompress(Serialization.SerializeObject(account), 2));

            // The program's settings are kept apart from a real installation's.
            GalmeTo.GlobalObjects.MayShare = false;
            GlobalSharedDataLib.Net.LoadStoreSettings.Registryname = "EasyConfConnect.Tests.Program";
            LibGlobalObjects.StartUpHash = "";

            App = new FormEasyConfConnect(new MainWindow());
            App.Setup();
            // Trusted beforehand, as a Yes to the certificate prompt does.
            LibGlobalObjects.topSettings.applicationSettings.AudioSettings.Add(Server.Certificate.Thumbprint);
            App.Initialize();
            App.InitializeTemplateHandler();
            FormEasyConfConnect.MainLiveAudioVideoStream.OnApproved += () => Interlocked.Increment(ref Approvals);
            FormEasyConfConnect.MainLiveAudioVideoStream.OnUIDetails += details => Interlocked.Increment(ref UIDetails);
            App.LoadNewConfig(invitation);
            App.TryConnect();
        }

        public void Dispose()
        {
            FormEasyConfConnect.MainLiveAudioVideoStream.Disconnect();
            Server.Dispose();
        }
    }

    public class ProgramTests : IClassFixture<ProgramFixture>
    {
        private readonly ProgramFixture program;

        public ProgramTests(ProgramFixture program)
        {
            this.program = program;
        }

        private static EasyConfConnectLibV2.EasyConfConnectLib Lib => FormEasyConfConnect.MainLiveAudioVideoStream;

        /// <summary>
        /// The TemplateProperties of the layout on screen.
        /// </summary>
        private static string Shown()
        {
            var canvas = TemplateHandler.Instance.ActiveTemplate;
            var layout = (NameSpaceSynopticEditor.ClassTemplateLayout)typeof(SynopticCanvas)
                .GetField("currentLayout", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(canvas);
            return layout?.TemplateProperties;
        }

        /// <summary>
        /// A click at a point of the 1280x720 layouts the stand-in and the landing page use.
        /// </summary>
        private void Click(int x, int y)
        {
            program.App.MouseClick(x, y, 1280, 720);
        }

        private static void WaitFor(Func<bool> condition, string what, int seconds = 15)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                try
                {
                    if (condition())
                    {
                        return;
                    }
                }
                catch (Exception)
                {
                }
                Assert.True(DateTime.UtcNow < end, "Timed out waiting for: " + what + " (shown: " + Shown() + ")");
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Approved and on the landing page, then the Join button.
        /// </summary>
        private void Joined()
        {
            WaitFor(() => program.UIDetails > 0 && Lib.CurrentParticipant != null, "approval and the templates");
            if (Lib.viewState != ViewState.MeetingDelegate)
            {
                WaitFor(() => Shown() == "landingpage", "the landing page");
                Click(190, 260);
            }
            WaitFor(() => Lib.viewState == ViewState.MeetingDelegate && Shown() == "easyconf-connect-start", "the start template");
        }

        /// <summary>
        /// The Leave button; the program connects anew and, approved again, gets the templates again.
        /// </summary>
        private void Leave()
        {
            int approvals = program.Approvals;
            int details = program.UIDetails;
            Click(1140, 655);
            WaitFor(() => program.Approvals > approvals && program.UIDetails > details && Shown() == "landingpage", "approval again on the landing page");
        }

        [Fact]
        public void TheShippedLandingPageIsItsXmlEncodedAndIsShownBeforeJoining()
        {
            byte[] decoded = Chart.Instance.DeCryptDecrompress(File.ReadAllBytes("landingpage"), 1);
            string source = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../001_EasyConfConnect/Resources/landingpage.xml"));
            Assert.Equal(source.Replace("\r\n", "\n"), Encoding.Unicode.GetString(decoded).TrimStart('\uFEFF').Replace("\r\n", "\n"));

            WaitFor(() => program.UIDetails > 0, "approval and the templates");
            if (Lib.viewState == ViewState.MeetingDelegate)
            {
                Leave();
            }
            Assert.Equal("landingpage", Shown());
        }

        [Fact]
        public void TheJoinButtonBringsTheMeetingsStartTemplate()
        {
            Joined();
            Assert.True(program.Server.Clients.Exists(c => c.Participant != null && c.Participant.ParticipantData.Present));
            Assert.Equal("Ada", Lib.CurrentParticipant.FirstName);
        }

        [Fact]
        public void TheMicrophoneButtonRequestsAndWithdraws()
        {
            Joined();
            Click(130, 655);
            WaitFor(() => Lib.CurrentParticipant.MicrophoneStatus == RequestStatus.Requested, "the request");
            Click(130, 655);
            WaitFor(() => Lib.CurrentParticipant.MicrophoneStatus == RequestStatus.NotRequested, "the request withdrawn");
        }

        [Fact]
        public void TheRaiseHandButtonRaisesAndLowers()
        {
            Joined();
            Click(320, 655);
            WaitFor(() => Lib.CurrentParticipant.RaiseHandStatus, "the hand raised");
            Click(320, 655);
            WaitFor(() => !Lib.CurrentParticipant.RaiseHandStatus, "the hand lowered");
        }

        [Fact]
        public void AVoteShowsTheVotingTemplateAndAClickOnAnAnswerCastsIt()
        {
            Joined();
            program.Server.StartVote();
            WaitFor(() => Shown() == "easyconf-connect-voting-start", "the voting template");

            Click(480, 260);
            WaitFor(() => Lib.VotingInfo.MyVotedAnswerID == 2 && Lib.VotingInfo.TotalVoted == 1, "the vote counted");

            program.Server.EndVote();
            WaitFor(() => Shown() == "easyconf-connect-voting-end", "the results template");
            Leave();
        }

        [Fact]
        public void LeaveShowsTheLandingPageAndConnectsAgain()
        {
            Joined();
            Leave();
            Assert.NotEqual(ViewState.MeetingDelegate, Lib.viewState);
            Assert.False(program.Server.Clients.Exists(c => c.Participant != null && c.Participant.ParticipantData.Present));
        }
    }
}
