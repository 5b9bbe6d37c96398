using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ConferenceServer;
using EasyConfConnectLibV2;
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
        private readonly int port;

        public ProgramFixture()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            Server = StandIn.Start(out port);

            HomeUserAccountData account = StandIn.Account(Server, port, "Ada");
            string invitation = Path.GetTempFileName();
            File.WriteAllBytes(invitation, Chart.Instance.EncryptCompress(Serialization.SerializeObject(account), 2));

            // The program's settings are kept apart from a real installation's.
            GalmeTo.GlobalObjects.MayShare = false;
            GlobalSharedDataLib.Net.LoadStoreSettings.Registryname = "EasyConfConnect.Tests.Program";
            LibGlobalObjects.StartUpHash = "";

            App = new FormEasyConfConnect(new MainWindow());
            App.Setup();
            // Trusted beforehand, as a Yes to the certificate prompt does, in the settings Setup loaded.
            StandIn.Trust(Server);
            App.Initialize();
            App.InitializeTemplateHandler();
            FormEasyConfConnect.MainLiveAudioVideoStream.OnApproved += () => Interlocked.Increment(ref Approvals);
            FormEasyConfConnect.MainLiveAudioVideoStream.OnUIDetails += details => Interlocked.Increment(ref UIDetails);
            App.LoadNewConfig(invitation);
            App.TryConnect();
        }

        /// <summary>
        /// Another delegate of the meeting, in the meeting, on the library alone.
        /// </summary>
        public EasyConfConnectLib Delegate(string firstName)
        {
            var lib = new EasyConfConnectLib(ClientDeviceApp.Windows, new TopSettings());
            lib.Connect(StandIn.Account(Server, port, firstName));
            ProgramTests.WaitFor(() => lib.MeetingInfo.Approved && lib.CurrentParticipant != null, firstName + " approved");
            lib.JoinMeeting();
            ProgramTests.WaitFor(() => lib.viewState == ViewState.MeetingDelegate, firstName + " in the meeting");
            return lib;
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
        /// The TemplateProperties of the layout on screen, read under the canvas's lock: the render
        /// sets the layout before it builds and draws the icons that a click hits.
        /// </summary>
        private static string Shown()
        {
            var canvas = TemplateHandler.Instance.ActiveTemplate;
            if (canvas == null)
            {
                return null;
            }
            lock (typeof(SynopticCanvas).GetField("syncRoot", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))
            {
                var layout = (NameSpaceSynopticEditor.ClassTemplateLayout)typeof(SynopticCanvas)
                    .GetField("currentLayout", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(canvas);
                return layout?.TemplateProperties;
            }
        }

        /// <summary>
        /// A click at a point of the 1280x720 layouts the stand-in and the landing page use.
        /// </summary>
        private void Click(int x, int y)
        {
            program.App.MouseClick(x, y, 1280, 720);
        }

        internal static void WaitFor(Func<bool> condition, string what)
        {
            StandIn.WaitFor(condition, what, 15);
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
        [Fact]
        public void TheSettingsButtonOpensTheSettingsWhichSaveAndShowAChangedValue()
        {
            Joined();
            Click(920, 655);
            MediaSettingsForm settings = null;
            WaitFor(() => (settings = Application.OpenForms.OfType<MediaSettingsForm>().FirstOrDefault()) != null, "the settings");
            var topMost = (CheckBox)settings.Controls.Find("chk_MAIN_TOP", true)[0];
            bool before = topMost.Checked;
            topMost.Checked = !before;
            settings.Close();

            Assert.Equal(!before, program.App.mainDisplayView.TopMost);
            Assert.Equal(!before, new LoadStoreSettings(GlobalSharedDataLib.Net.LoadStoreSettings.Registryname, "").LoadSettingsFromRegistry<TopSettings>().MainWindowTopMost);
            Click(920, 655);
            WaitFor(() => (settings = Application.OpenForms.OfType<MediaSettingsForm>().FirstOrDefault()) != null, "the settings again");
            Assert.Equal(!before, ((CheckBox)settings.Controls.Find("chk_MAIN_TOP", true)[0]).Checked);
            settings.Close();
        }

        [Fact]
        public void TheEchoTestOpensFromTheSettingsAndIsKeptForTheNextClick()
        {
            Joined();
            program.App.OpenSettings();
            MediaSettingsForm settings = Application.OpenForms.OfType<MediaSettingsForm>().Last();
            var echoButton = (Button)settings.Controls.Find("btn_MANUAL_UPDATE", true)[0];
            Control page = echoButton;
            while (!(page is TabPage))
            {
                page = page.Parent;
            }
            ((TabControl)page.Parent).SelectedTab = (TabPage)page;
            echoButton.PerformClick();
            EchoTestForm echo = GalmeTo.GlobalObjects.EchoTest;
            Assert.NotNull(echo);
            echoButton.PerformClick();
            Assert.Same(echo, GalmeTo.GlobalObjects.EchoTest);
            settings.Close();
        }

        [Fact]
        public void TheShareButtonRequestsTheScreenAndOpensThePicker()
        {
            Joined();
            using (var alan = program.Delegate("Alan"))
            {
                Click(510, 655);
                WaitFor(() => Lib.CurrentParticipant.ScreenShareStatus != RequestStatus.RequestStatus_None
                    && alan.Participants.Single(p => p.FirstName == "Ada").ScreenShareStatus == Lib.CurrentParticipant.ScreenShareStatus, "the request at the server and at Alan");
                Assert.Contains(Application.OpenForms.Cast<Form>(), f => f is ScreenGridForm && f.Visible);

                Click(510, 655);
                WaitFor(() => Lib.CurrentParticipant.ScreenShareStatus == RequestStatus.RequestStatus_None, "the request withdrawn");
                Application.OpenForms.OfType<ScreenGridForm>().Single().Close();
            }
        }

        [Fact]
        public void AudioOfAnotherDelegateIsDecodedIntoAPlayerChannel()
        {
            Joined();
            var channels = (List<AudioStreamPlayer.AudioChannel2>)typeof(FormEasyConfConnect)
                .GetField("audioBuffers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(program.App);
            using (var alan = program.Delegate("Alan"))
            using (var encoder = FragLabs.Audio.Codecs.OpusEncoder.Create(48000, 1, FragLabs.Audio.Codecs.Opus.Application.Audio))
            {
                // 20 ms of a 440 Hz tone, as MicrophoneCapture encodes it.
                byte[] pcm = new byte[1920];
                for (int i = 0; i < 960; i++)
                {
                    short sample = (short)(8000 * Math.Sin(2 * Math.PI * 440 * i / 48000));
                    pcm[2 * i] = (byte)sample;
                    pcm[2 * i + 1] = (byte)(sample >> 8);
                }
                byte[] encoded = encoder.Encode(pcm, pcm.Length, out int length);
                alan.SendAudioPacket(20, encoded.Take(length).ToArray());

                WaitFor(() => channels.Count >= alan.CurrentParticipant.VideoChannel
                    && channels[alan.CurrentParticipant.VideoChannel - 1].GetQueuedSampleCount() > 0, "Alan's audio decoded");
            }
        }

        [Fact]
        public void VideoOfAnotherDelegateReachesItsCameraSlot()
        {
            Joined();
            using (var alan = program.Delegate("Alan"))
            {
                var slot = GalmeTo.GlobalObjects.StreamCameras.Single(c => c.VideoChannelDecodeNumber == alan.CurrentParticipant.VideoChannel && c.CameraNumber > 0);
                int frames = slot.CurrentAmountOfFrames;
                alan.SendVideoPacket(40, new byte[] { 0, 0, 0, 1, 0x65, 0x88 });
                WaitFor(() => slot.CurrentAmountOfFrames > frames, "Alan's frame in its slot");
            }
        }
    }
}
