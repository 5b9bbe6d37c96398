/*
 * Holds the client's main control logic behind the display window. Setup creates the data folder,
 * loads settings and any start-up account hash, and pads the audio device lists. Initialize builds
 * the shared library connection, the audio players and the camera slots, and it reads audio entry
 * 0, which Setup makes sure exists. InitializeTemplateHandler maps library events to template
 * screens, and TryConnect connects and routes encoded audio and video both ways. Much state is
 * static or in GlobalObjects, so event handlers reach it without a reference, and window work goes
 * through mainDisplayView's InvokeOnMainThread.
 */
using System;
using System.IO;
using CameraNameDisplay;
using EasyConfConnectLibV2;
using EasyConfConnectLibV2.Net.Models;
using EasyConfConnectLibV2.Net.Models.Api;
using GalmeTo;
using System.Collections.Generic;
using NameSpaceMeetingPresenter;
using GlobalSharedDataLib.GalmeTo.Models;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using GlobalSharedDataLib.Net.Encryption;
using GlobalSharedDataLib.Net.Utilities;
using System.Linq;
using System.Threading.Tasks;
using System.Drawing;
using System.Threading;
using Microsoft.Win32;
using System.Windows.Forms;
using GlobalObjects = GalmeTo.GlobalObjects;
using LibGlobalObjects = EasyConfConnectLibV2.Net.Models.GlobalObjects;

namespace EasyConfConnect
{
    public partial class FormEasyConfConnect : IDisposable
    {
        internal object form = new object();
        public const string DataRootName = "NORRIRA AudioVisual";
        internal bool RestartEncoder = false;
        public object BitmapToTexture2DLocker = new object();
        public string CurrentHash = "";
        internal int NewEncodingBitrate = 0;
        internal int OldEncodingBitrate = 0;
        public object _ExtraScreenOutputLocal = null;
        public object _ExtraScreenOutput1 = null;
        public object _ExtraScreenOutput2 = null;
        internal VideoStreamRenderer sharedWindow = null;
        private GalmeTo.EncodedAvDataHandler _EncodedAvDataHandler;
        /// <summary>
        /// Set by the constructor, so it refers to the most recently built instance; lambdas use it
        /// to reach the display view.
        /// </summary>
        internal static FormEasyConfConnect main = null;
        /// <summary>
        /// A static hand-off for the certificate dialog: -1 means no answer recorded, 1 means the
        /// user pressed Yes; it is reset to -1 after each read.
        /// </summary>
        public static int MessageBoxResult = -1;
        internal static EasyConfConnectLibV2.EasyConfConnectLib MainLiveAudioVideoStream = null;
        internal static EasyConfConnectLibV2.Net.ReceiveStreamClass[] EmulatedVideoReceiveStream = null;
        internal const int C_MAX_AV_SEND_COUNTER = 2;
        internal const int C_MAX_AVSYNC_TIME_BEFORE_FORCE_FRAME = 4000;
        internal static uint encodedFrames = 0;
        internal static DateTime LastAVsyncTime = DateTime.MinValue;
        internal static DateTime LastEncodeStamp = DateTime.MinValue;
        bool OnceStartMVIclient = false;
        public MainWindow mainDisplayView;


        /// <summary>
        /// Created or opened under the current user's hive when the instance is built; it holds
        /// every setting read or written below.
        /// </summary>
        RegistryKey preferences = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\RalreNia");

        /// <summary>
        /// Indexed by incoming audio packet ID minus one, and grown on demand by the OnAudioSample
        /// handler in TryConnect.
        /// </summary>
        System.Collections.Generic.List<AudioStreamPlayer.AudioChannel2> audioBuffers = new System.Collections.Generic.List<AudioStreamPlayer.AudioChannel2>();
        /// <summary>
        /// Bits counted from non-screen-share frames since last16SecondsInterval, which
        /// AddEncodedH264Frame turns into a logged average every 16 seconds.
        /// </summary>
        long bitsInLast16Seconds = 0;
        DateTime last16SecondsInterval = DateTime.MinValue;

        public FormEasyConfConnect(MainWindow view)
        {
            System.Console.WriteLine("Mainloop");
            mainDisplayView = view;
            main = this;
        }

        internal void OpenExtraScreenOutput1()
        {
        }

        internal void CheckAutoOpenControlForm()
        {
            // Opens the control window at most once while the participant keeps remote-manage or
            // manage rights and auto-open is on; CloseControlForm clears the flag, so losing and
            // regaining rights opens it again.
            if ((MainLiveAudioVideoStream.StreamChannel.myIdentity.IsRemoteManage || MainLiveAudioVideoStream.StreamChannel.myIdentity.participant.ParticipantData.ManageRights) 
                && LibGlobalObjects.topSettings.AutoOpenControlWindow 
                && !OnceStartMVIclient)
            {
                OnceStartMVIclient = true;
                OpenControlForm();
            }

            // Runs on every call without rights, not only on a change, so CloseControlForm may be
            // posted repeatedly; closing a null window is skipped by the null-conditional calls.
            if (!MainLiveAudioVideoStream.StreamChannel.myIdentity.IsRemoteManage && !MainLiveAudioVideoStream.StreamChannel.myIdentity.participant.ParticipantData.ManageRights)
            {
                CloseControlForm();
            }
        }

        internal void CloseControlForm()
        {
            mainDisplayView.InvokeOnMainThread(() =>
            {
                OnceStartMVIclient = false;
                sharedWindow?.RenderForm?.Close();
            });
        }

        internal void OpenExtraControlScreenOutput()
        {
            OpenControlForm();
        }

        internal void OpenControlForm()
        {
            mainDisplayView.InvokeOnMainThread(() =>
            {
                // The renderer is built once, lazily, on the main thread and bound to camera slot
                // 0; later calls reuse it and only show it again.
                if (sharedWindow == null)
                {
                    sharedWindow = new VideoStreamRenderer(new SharpDX.Toolkit.Game(), "EasyConf Connect", GlobalObjects.StreamCameras[0]);
                }
                sharedWindow.RenderForm.Show(mainDisplayView);
            });

        }

        public string GetSetting(string key)
        {
            // Settings live under a prefixed value name, so they never collide with the unprefixed
            // hash value; a missing or non-string value returns "".
            string value = preferences.GetValue("EasyConfCONNECT_" + key) as string;
            return value != null ? value : "";
        }

        public void SetSetting(string key, string value)
        {
            preferences.SetValue("EasyConfCONNECT_" + key, value);
        }

        void SaveHash(string value)
        {
            preferences.SetValue("EasyConfCONNECT", value);
        }

        protected string RetrieveHash()
        {
            string value = preferences.GetValue("EasyConfCONNECT") as string;
            return value != null ? value : "";
        }


        public void Setup()
        {
            GlobalObjects.utils = new AppUtilities();
            GlobalObjects.mainDisplay = this;

            // Must run before LoadSettings and before cacheDirectory is built, because it sets
            // ApplicationRootPath; its bool result is not checked.
            CreatePathsCameraNameAndControl();
            GlobalObjects.LoadSettings();

            AppUtilities.cacheDirectory = Path.Combine(LibGlobalObjects.ApplicationRootPath , "LandingPage");


            // An empty start-up hash skips loading, leaving whatever account data the loaded
            // settings hold.
            if (LibGlobalObjects.StartUpHash != "")
                LoadNewConfigUsingHash(LibGlobalObjects.StartUpHash, true);

            Activity.GlobalActivitySystemGuid = LibGlobalObjects.topSettings.SystemGuid;
            Activity.GlobalActivitySystemName = LibGlobalObjects.topSettings.SystemName;

            LibGlobalObjects.topSettings.VersionUpper = 10;
            LibGlobalObjects.topSettings.VersionLower = 8;
            LibGlobalObjects.topSettings.VersionBuild = 0;

            // Pads both device lists to at least eight entries so indexes 0 to 7, and the [0]
            // accesses below and in Initialize, are always valid; longer lists are left as they
            // are.
            while (LibGlobalObjects.topSettings.applicationSettings.audioInputs.Count < 8)
            {
                LibGlobalObjects.topSettings.applicationSettings.audioInputs.Add(new AudioInputs());
            }
            while (LibGlobalObjects.topSettings.applicationSettings.audioOutputs.Count < 8)
            {
                LibGlobalObjects.topSettings.applicationSettings.audioOutputs.Add(new AudioOutputs());
            }

            LibGlobalObjects.topSettings.applicationSettings.audioInputs[0].Enable = true;
            LibGlobalObjects.topSettings.applicationSettings.audioOutputs[0].Enable = true;
            LibGlobalObjects.streamSettingsHome.Width = 1280;
            LibGlobalObjects.streamSettingsHome.Height = 720;

        }

        public bool MuteWebcam
        {
            get
            {
                if (_EncodedAvDataHandler != null)
                    return _EncodedAvDataHandler.Mute;
                else
                    return false;
            }
            set
            {
                if (_EncodedAvDataHandler != null)
                {
                    _EncodedAvDataHandler.Mute = value;
                }
            }
        }

        internal void ToggleMuteCamera()
        {
            MuteWebcam = !MuteWebcam;
        }

        internal void LeaveMeeting()
        {
            TemplateHandler.Instance.ChangeToLandingPage();
            MainLiveAudioVideoStream.Disconnect();

            Task.Run(() => MainLiveAudioVideoStream.Connect(LibGlobalObjects.topSettings.homeUserAccountData));
        }

        public void LoadNewConfigUsingHash(string hash, bool disconnect = true)
        {
            // The whole body runs on the main thread, and any exception inside is caught and
            // dropped, so a bad hash leaves the current connection unchanged.
            GlobalObjects.mainDisplay.mainDisplayView.InvokeOnMainThread(() =>
            {
                try
                {
                    if (LibGlobalObjects.topSettings == null)
                    {
                        return;
                    }
                    // Without account data the cached hash is cleared, which forces a reload even
                    // when the same hash is passed again.
                    if (LibGlobalObjects.topSettings.homeUserAccountData == null)
                        CurrentHash = "";
                    if (!hash.Equals(CurrentHash))
                    {
                        // A null result, meaning the hash could not be read, skips the block, so
                        // nothing is saved or reconnected.
                        HomeUserAccountData homeUserAccountData = HomeUserAccountData.FromHASH(hash);
                        if (homeUserAccountData != null)
                        {
                            LibGlobalObjects.topSettings.homeUserAccountData = homeUserAccountData;
                            GlobalObjects.SaveSettings();
                            // Disconnects and shows the landing page only when a session is open,
                            // then connects with the new account data.
                            if (MainLiveAudioVideoStream.IsConnected)
                            {
                                MainLiveAudioVideoStream.Disconnect();
                                TemplateHandler.Instance.ChangeToLandingPage();
                            }
                            MainLiveAudioVideoStream.Connect(LibGlobalObjects.topSettings.homeUserAccountData);
                            if (MainLiveAudioVideoStream.StreamChannel != null)
                            {
                                // Removing each handler before adding it keeps exactly one
                                // subscription, however many times a connect path runs on the same
                                // StreamChannel.
                                MainLiveAudioVideoStream.StreamChannel.CertificateError -= StreamChannel_CertificateError;
                                MainLiveAudioVideoStream.StreamChannel.CertificateError += StreamChannel_CertificateError;
                                MainLiveAudioVideoStream.StreamChannel.ProxyAuthenticationRequired -= StreamChannel_ProxyAuthenticationRequired;
                                MainLiveAudioVideoStream.StreamChannel.ProxyAuthenticationRequired += StreamChannel_ProxyAuthenticationRequired;
                            }
                            // The hash is cached and written to the registry only after Connect
                            // returns, so a failure earlier keeps the old hash as the one to
                            // retry.
                            CurrentHash = hash;
                            SaveHash(hash);
                        }
                    }
                }
                catch (Exception ex)
                {
                    string stackTrace = String.Format("LoadNewConfigUsingHash(): {0}", ex.StackTrace);
                }
            });
        }

        public void LoadNewConfig(string file, bool disconnect = true)
        {
            try
            {
                // Reads the whole file, decrypts and decompresses it with mode byte 2, then
                // deserializes account data; any failure is shown to the user as a stack trace.
                byte[] data1 = Chart.Instance.DeCryptDecrompress(System.IO.File.ReadAllBytes(file), (byte)2);
                var data2 = Serialization.DeserializeObject<HomeUserAccountData>(data1);

                LibGlobalObjects.topSettings.homeUserAccountData = data2;
                GlobalObjects.SaveSettings();
                MainLiveAudioVideoStream.Connect(LibGlobalObjects.topSettings.homeUserAccountData);
                if (MainLiveAudioVideoStream.StreamChannel != null)
                {
                    MainLiveAudioVideoStream.StreamChannel.CertificateError -= StreamChannel_CertificateError;
                    MainLiveAudioVideoStream.StreamChannel.CertificateError += StreamChannel_CertificateError;
                    MainLiveAudioVideoStream.StreamChannel.ProxyAuthenticationRequired -= StreamChannel_ProxyAuthenticationRequired;
                    MainLiveAudioVideoStream.StreamChannel.ProxyAuthenticationRequired += StreamChannel_ProxyAuthenticationRequired;
                }
            }
            catch (Exception ex)
            {
                mainDisplayView.ShowAlert(ex.StackTrace);
            }
        }

        internal void InitializeTemplateHandler()
        {
            TemplateHandler.Instance.ScreenUpdated += Instance_ScreenUpdated;

            // Landing page..
            NameSpaceSynopticEditor.ClassTemplateLayout template = null;

            // The landing page layout is read from a file named "landingpage" in the current
            // directory and unpacked with mode byte 1, unlike account files, which use 2.
            byte[] data1 =Chart.Instance.DeCryptDecrompress(System.IO.File.ReadAllBytes("landingpage"), (byte)1);
            template =  Serialization.DeserializeObject<NameSpaceSynopticEditor.ClassTemplateLayout>(data1);

            TemplateHandler.Instance.InitializeLandingPage(template, null);

            // Captured by the participant handler below, so it keeps the last seen screen-share
            // status across events.
            RequestStatus lastScreenshareStatus = RequestStatus.None;

            MainLiveAudioVideoStream.OnApproved += () =>
            {
                MainLiveAudioVideoStream.UpdateUIDetails(TemplateHandler.Instance.GetUIDetails());
                CheckAutoOpenControlForm();
            };
            MainLiveAudioVideoStream.OnMeetingInfoChange += meeting =>
            {
                GlobalObjects.mainDisplay.mainDisplayView.BeginInvokeOnMainThread(() =>
                {
                    WebViewHost.SetInFormUsingIconObject(main.mainDisplayView);
                });
                TemplateHandler.Instance.UpdateScreen();
            };
            MainLiveAudioVideoStream.OnParticipantChange += participant =>
            {
                GlobalObjects.mainDisplay.mainDisplayView.SetTitleBar(MainLiveAudioVideoStream.CurrentParticipant.FirstName +
                                                " " + MainLiveAudioVideoStream.CurrentParticipant.LastName);
                // Only the local participant's own status changes MayShare, and only when the
                // status differs from the previous event; Granted allows sharing, anything else
                // denies it.
                if (participant == MainLiveAudioVideoStream.CurrentParticipant)
                {
                    if (lastScreenshareStatus != participant.ScreenShareStatus)
                    {
                        if (participant.ScreenShareStatus == RequestStatus.Granted)
                        {
                            GlobalObjects.MayShare = true;
                        }
                        else
                        {
                            GlobalObjects.MayShare = false;
                        }
                    }
                    lastScreenshareStatus = participant.ScreenShareStatus;
                }
                TemplateHandler.Instance.UpdateScreen();
            };


            MainLiveAudioVideoStream.OnRejectedReasonChange += reason =>
                TemplateHandler.Instance.UpdateScreen();
            // The state may come before the layouts it shows, so it is shown again once they arrive.
            Action<ViewState> showViewState = state =>
            {
                Console.WriteLine("State = " + state);
                switch (state)
                {
                    case ViewState.WaitingRoom:
                        TemplateHandler.Instance.ChangeToWaitingRoomTemplate();
                        break;
                    case ViewState.Technician:
                        TemplateHandler.Instance.ChangeToTechnicianTemplate();
                        break;
                    case ViewState.Meeting:
                        // A vote counts as running when it has a non-empty ID and has not ended;
                        // then voters see the voting screen with their chosen answer and others
                        // see the spectator screen.
                        if (!MainLiveAudioVideoStream.VotingInfo.HasEnded &&
                                MainLiveAudioVideoStream.VotingInfo.ID != Guid.Empty)
                        {
                            if (MainLiveAudioVideoStream.VotingInfo.HasVotingRight)
                                TemplateHandler.Instance.ChangeToVotingStartTemplate(MainLiveAudioVideoStream.VotingInfo.MyVotedAnswerID);
                            else
                                TemplateHandler.Instance.ChangeToVotingSpectateTemplate();
                        }
                        else
                            TemplateHandler.Instance.ChangeToStartTemplate();
                        break;
                    default:
                        TemplateHandler.Instance.ChangeToLandingPage();
                        break;
                }
            };
            MainLiveAudioVideoStream.OnViewStateChange += showViewState;
            MainLiveAudioVideoStream.OnUIDetails += UIDetails =>
            {
                TemplateHandler.Instance.Initialize(UIDetails);
                showViewState(MainLiveAudioVideoStream.viewState);
            };
            // Voting changes switch screens straight away, without checking the current view
            // state.
            MainLiveAudioVideoStream.OnVotingInfoChange += (VotingInfo info) =>
            {
                if (info.HasEnded)
                    TemplateHandler.Instance.ChangeToVotingEndTemplate();
                else if (info.HasVotingRight)
                    TemplateHandler.Instance.ChangeToVotingStartTemplate(info.MyVotedAnswerID);
                else
                    TemplateHandler.Instance.ChangeToVotingSpectateTemplate();
            };


            MainLiveAudioVideoStream.OnAudioChannelsChange += MainLiveAudioVideoStream_OnAudioChannelsChange;
        }

        private void MainLiveAudioVideoStream_OnAudioChannelsChange(System.Collections.Generic.List<AudioChannel> obj)
        {
            // Rebuilds the name array to the list's size, in list order, so channel N's name sits
            // at index N of the array.
            GlobalObjects.ChannelNames = new string[obj.Count];
            int index = 0;
            foreach (var  channel in obj)
                GlobalObjects.ChannelNames[index++] = channel.Name;
        }

        private void StreamChannel_CertificateError(object obj)
        {
            if (obj != null)
            {
                X509Certificate2 cert = (X509Certificate2)obj;
                string thumb = cert.Thumbprint;
                // The message names the server from the current account data, so that data must be
                // set before a connection can raise this event.
                string message = "A connection attempt was made with " + LibGlobalObjects.topSettings.homeUserAccountData.ServerAddress + ", but the returned certificate is NOT TRUSTED\n\n";
                message += "Certificate subject: " + cert.Subject + "\n";
                message += "Certificate issuer: " + cert.Issuer + "\n";
                message += "Certificate thumbprint: " + thumb + "\n";
                message += "\n";
                message += "Unless instructed otherwise and don't want to proceed, press 'No' (recommended)\n\n";
                message += "Ask your IT department or meeting host if this connection can be trusted. If so, press 'Yes' to continue and remember this decision.\n\nDo you trust this certificate and proceed?\n";

                GlobalObjects.mainDisplay.mainDisplayView.InvokeOnMainThread(() =>
                {
                    DialogResult button = MessageBox.Show(mainDisplayView, message, "EasyConf Connect", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    // On No, the thumbprint is recorded as ignored by the channel; on Yes, only
                    // the shared result is set and the work is done below.
                    if (button == DialogResult.Yes)
                        FormEasyConfConnect.MessageBoxResult = 1;
                    else
                        MainLiveAudioVideoStream.StreamChannel.LastIgnoredThumPrint = thumb;
                });
                // The answer is read from MessageBoxResult after the main-thread call: 1 clears
                // the ignored thumbprint and stores the thumbprint in the application settings,
                // and any other value marks it ignored; both reset the result to -1.
                if (FormEasyConfConnect.MessageBoxResult == 1)
                {
                    FormEasyConfConnect.MessageBoxResult = -1;
                    MainLiveAudioVideoStream.StreamChannel.LastIgnoredThumPrint = "";
                    LibGlobalObjects.topSettings.applicationSettings.AudioSettings.Add(thumb);
                }
                else
                {
                    MainLiveAudioVideoStream.StreamChannel.LastIgnoredThumPrint = thumb;
                    FormEasyConfConnect.MessageBoxResult = -1;
                }
            }
            // Runs even for a null certificate, so the screen refreshes after every certificate
            // event.
            TemplateHandler.Instance.UpdateScreen();
        }

        public void SaveSettingsResolutionToo()
        {
            GlobalObjects.SaveSettings();
        }

        public void OpenSettings()
        {
            new MediaSettingsForm().Show(mainDisplayView);
        }

        static bool CreatePathsCameraNameAndControl()
        {
            try
            {
                // The working directory is saved and restored, so creating the folder does not
                // change where later relative paths such as "landingpage" resolve.
                var current = System.IO.Directory.GetCurrentDirectory();
                string root = "";
                string pathToApplicationSupport = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // The folder is created under the user's roaming application data if missing; any
                // exception makes the method return false without setting ApplicationRootPath.
                string FoldertoCheckAndCreate = pathToApplicationSupport + "/NORRIRA";
                if (!Directory.Exists(FoldertoCheckAndCreate))
                    Directory.CreateDirectory(FoldertoCheckAndCreate);
                EasyConfConnectLibV2.Net.Models.GlobalObjects.ApplicationRootPath = FoldertoCheckAndCreate;
                System.IO.Directory.SetCurrentDirectory(current);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public void Initialize()
        {
            // The microphone capture subscribes to the library when it is made.
            MainLiveAudioVideoStream = new EasyConfConnectLibV2.EasyConfConnectLib(ClientDeviceApp.Windows, LibGlobalObjects.topSettings, true);
            // Two players share output 0: the one given the microphone capture is used for decoded
            // meeting audio in TryConnect, while the other gets no input.
            GlobalObjects._NORRIRAAudioInt = new AudioStreamPlayer(LibGlobalObjects.topSettings.applicationSettings.audioOutputs[0], null);
            GlobalObjects._AudioInput = new MicrophoneCapture(LibGlobalObjects.topSettings.applicationSettings.audioInputs[0], false);
            GlobalObjects._NORRIRAAudio = new AudioStreamPlayer(LibGlobalObjects.topSettings.applicationSettings.audioOutputs[0], GlobalObjects._AudioInput);

            // Slot 0 is the local camera with no decode channel; slots 1 to 5 each decode the
            // remote channel with the same number.
            GlobalObjects.StreamCameras[0] = new CamerasHome() { CameraNumber = 0 };
            for (int index = 1; index <= 5; index++)
            {
                GlobalObjects.StreamCameras[index] = new CamerasHome()
                {
                    CameraNumber = index,
                    VideoChannelDecodeNumber = index,
                    UseThisCameraInput = true
                };
            }

            MainLiveAudioVideoStream.OnDisconnect += MainLiveAudioVideoStream_OnDisconnect;
            MainLiveAudioVideoStream.OnRequestKeyframe += MainLiveAudioVideoStream_OnRequestKeyframe;
            MainLiveAudioVideoStream.OnOneToOneReceived += MainLiveAudioVideoStream_OnOneToOneReceived;
            MainLiveAudioVideoStream.OnActiveMicChanged += MainLiveAudioVideoStream_OnActiveMicChanged;
        }

        private void MainLiveAudioVideoStream_OnActiveMicChanged(bool obj)
        {
        }

        void MainLiveAudioVideoStream_OnOneToOneReceived(OneToOneCallClass obj)
        {
            // Waits 200 ms, then points camera slot 4 at the call's destination channel; the byte
            // cast keeps only the low 8 bits, so channel 260 would become 4.
            Thread.Sleep(200);
            GlobalObjects.StreamCameras[4].VideoChannelDecodeNumber = (byte)obj.DestinationChannelID;
            TemplateHandler.Instance.UpdateScreen();
        }

        private void MainLiveAudioVideoStream_OnRequestKeyframe()
        {
            mainDisplayView.ForceKeyframe();
        }

        private void MainLiveAudioVideoStream_OnDisconnect(object obj)
        {
            // Every camera slot is flagged to rebuild its decoders and its current frame is marked
            // invalid, so stale video from the old session is not shown after reconnecting.
            foreach (var camera in GlobalObjects.StreamCameras)
            {
                if (camera != null)
                {
                    camera.RestartDecoders = true;
                    camera.NewVideoData = false;
                    camera.VideoDataValid = false;
                }
            }
        }

        public void TryConnect()
        {
            // Connects only when no session is open, but the certificate and proxy handlers are
            // rebound on every call, with the same remove-then-add pattern used elsewhere.
            if (!MainLiveAudioVideoStream.IsConnected)
                MainLiveAudioVideoStream.Connect(LibGlobalObjects.topSettings.homeUserAccountData);
            if (MainLiveAudioVideoStream.StreamChannel != null)
            {
                MainLiveAudioVideoStream.StreamChannel.CertificateError -= StreamChannel_CertificateError;
                MainLiveAudioVideoStream.StreamChannel.CertificateError += StreamChannel_CertificateError;
                MainLiveAudioVideoStream.StreamChannel.ProxyAuthenticationRequired -= StreamChannel_ProxyAuthenticationRequired;
                MainLiveAudioVideoStream.StreamChannel.ProxyAuthenticationRequired += StreamChannel_ProxyAuthenticationRequired;
            }

            // The handler is created once, and the encode and receive events are subscribed only
            // then, so repeated TryConnect calls do not add duplicate handlers.
            if (_EncodedAvDataHandler == null)
            {
                _EncodedAvDataHandler = new EncodedAvDataHandler();
                EncodedAvDataHandler.AudioEncodingEvent += (data) =>
                {
                    // The channel is 0 while nobody shares: then no packet is screen-share audio.
                    bool ScreenShareAudio = MainLiveAudioVideoStream.StreamChannel.ScreenShareAudioChannelID != 0 && data.ID == MainLiveAudioVideoStream.StreamChannel.ScreenShareAudioChannelID;
                    MainLiveAudioVideoStream.SendAudioPacket(data.stamp, data.packet, ScreenShareAudio);
                };

                EncodedAvDataHandler.VideoEncodingEvent += (PacketAndStamp data) =>
                {
                    // Video packets with ID 63 are sent as screen share; every other ID goes out
                    // as camera video.
                    bool ScreenShare = data.ID == 63;
                    MainLiveAudioVideoStream.SendVideoPacket(data.stamp, data.packet, ScreenShare);
                };

                MainLiveAudioVideoStream.OnVideoFrame += (PacketAndStamp packet) =>
                {
                    VideoDecodeThreadHolder.Instance.AddBuffer(packet);
                };

                MainLiveAudioVideoStream.OnAudioSample += (PacketAndStamp packet) =>
                   {
                       int audiosindex = 0;
                       // Grows the list until packet.ID is a valid index; for example, the first
                       // packet with ID 3 creates four clients, labelled by audiosindex 0 to 3.
                       while (packet.ID >= audioBuffers.Count)
                           audioBuffers.Add(GlobalObjects._NORRIRAAudio.CreateClient(1.0f, $"ID={audiosindex++}"));

                       int index;
                       // IDs 0 and 1 both map to buffer 0, and ID n above 1 maps to buffer n-1;
                       // for example, ID 3 decodes into audioBuffers[2].
                       if (packet.ID == 0)
                           index = 1;
                       else
                           index = packet.ID;
                       audioBuffers[index - 1].DecodePacket(packet);
                   };
            }
        }

        internal void SetMainVideoWindowsPosition(RectangleF pos)
        {
            mainDisplayView.SetMainVideoWindowsPosition(pos);
        }

        internal void SetWebcamVideoWindowsPosition(RectangleF pos)
        {
            mainDisplayView.SetWebcamVideoWindowsPosition(pos);
        }

        internal void SetOneOnOnePosition(RectangleF pos)
        {
            mainDisplayView.SetOneOnOnePosition(pos);
        }

        private void Instance_ScreenUpdated(Bitmap obj, Bitmap obj2)
        {
            GlobalObjects.mainDisplay.mainDisplayView.DisplayToMainview(obj, obj2);
        }

        public void MouseClick(int x, int y, int width, int height)
        {
            // Click positions are normalized to 0..1 of the view, so x 640 in a 1280-wide view
            // becomes 0.5.
            TemplateHandler.Instance.Click(
               (float)x / (float)width,
               (float)y / (float)height);
        }

        public void Drag(PointF location, PointF previousLocation, int width, int height)
        {
            var l = new PointF((float)location.X / width, (float)location.Y / height);
            var p = new PointF((float)previousLocation.X / width, (float)previousLocation.Y / height);
            TemplateHandler.Instance.MouseDrag(l, p);
        }

        internal void ScrollWheel(float scrollingDeltaY, int x, int y, int width, int height)
        {
            // Wheel deltas are scaled by 50 and truncated, so a delta of 1.5 becomes 75 and a
            // delta of 0.01 becomes 0.
            TemplateHandler.Instance.MouseWheel((int)(50.0f * scrollingDeltaY), (float)x / (float)width, (float)y / (float)height);
        }

        public void AddEncodedH264Frame(byte[] frame, uint frameTimeStamp, bool screenShare = false)
        {
            if (!screenShare)
            {
                // The first frame finds last16SecondsInterval at MinValue, so it only starts the
                // window and logs 0. After that, the total is divided by 1024 and by 16: for
                // example, 32,768,000 bits gives 2000.
                if ((DateTime.Now - last16SecondsInterval).TotalMilliseconds >= 16000)
                {
                    Console.WriteLine(String.Format("Average bitrate in last 16 seconds is {0} Kbps (KiloBIT / seconde)", bitsInLast16Seconds / 1024 / 16));
                    bitsInLast16Seconds = 0;
                    last16SecondsInterval = DateTime.Now;
                }
                else
                {
                    // The frame that closes a window is not added to either window, and bits are
                    // counted before the mute check, so muted camera frames still count.
                    bitsInLast16Seconds += frame.Length * 8;
                }
            }
            // Muting drops only camera frames; screen-share frames always go to the encoder queue
            // when a handler exists.
            if (MuteWebcam && !screenShare)
                return;
            _EncodedAvDataHandler?.AddImageToQueue(frame, frameTimeStamp, screenShare);
        }

        #region IDisposable Support
        bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Sets the force-closing flag, saves settings, waits half a second and then
                    // kills the whole process, so Dispose(true) ends the application rather than
                    // returning.
                    LibGlobalObjects.ForceClosing = true;
                    SaveSettingsResolutionToo();
                    Thread.Sleep(500);
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
                disposedValue = true;
            }
        }

        ~FormEasyConfConnect()
        {
            // The finalizer path only marks the instance disposed and does no shutdown work.
            Dispose(false);
        }



        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
