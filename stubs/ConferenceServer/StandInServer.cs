using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using GalmeTo;
using GlobalSharedDataLib.GalmeTo.Models;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using GlobalSharedDataLib.Net.Encryption;
using GlobalSharedDataLib.Net.Utilities;
using Mono.Security.X509;

namespace ConferenceServer
{
    /// <summary>
    /// The stand-in conference server: it listens on 127.0.0.1, runs the client's handshake and TLS
    /// upgrade, and answers each request of an approved client with the activity that results.
    /// All meeting state is guarded by one lock; a client's writes by its own.
    /// </summary>
    public partial class StandInServer : IDisposable
    {
        private const int KeepAliveMilliseconds = 250;
        private const int MaxFrameLength = 100000000;
        private static readonly byte[] KeepAlive = Packetization.GenerateHeaderTCP(0, enumMviStreamingTCP.ConnectHandshakeRequest);

        private readonly object sync = new object();
        private readonly int port;
        private readonly string dataFolder;
        private readonly List<StandInClient> clients = new List<StandInClient>();
        private readonly Dictionary<Guid, ParticipantContainer> participantsByAuthentication = new Dictionary<Guid, ParticipantContainer>();
        private readonly HashSet<ParticipantContainer> technicians = new HashSet<ParticipantContainer>();
        private readonly List<Guid> requestList = new List<Guid>();
        private readonly List<Guid> raisedHands = new List<Guid>();
        private readonly HashSet<ParticipantContainer> screenShares = new HashSet<ParticipantContainer>();
        private readonly Dictionary<ParticipantContainer, int> votes = new Dictionary<ParticipantContainer, int>();
        private readonly Dictionary<Guid, ConnectClientDeviceStatus> deviceStatus = new Dictionary<Guid, ConnectClientDeviceStatus>();
        private TcpListener listener;
        private SessionActivity agenda;
        private VotingActivity vote;
        private volatile bool stopping;

        /// <summary>
        /// The self-signed certificate, made at the first start in the process: Mono takes seconds
        /// to make an RSA key.
        /// </summary>
        private static X509Certificate2 certificate;

        public MeetingFile Data { get; private set; }
        public MeetingContainer Meeting { get; private set; }
        public X509Certificate2 Certificate => certificate;

        /// <summary>
        /// The data folder holds meeting.xml and the templates folder; null is the program's folder.
        /// </summary>
        public StandInServer(int port, string dataFolder = null)
        {
            this.port = port;
            this.dataFolder = dataFolder ?? AppDomain.CurrentDomain.BaseDirectory;
        }

        public List<StandInClient> Clients
        {
            get { lock (sync) return clients.ToList(); }
        }

        public void Start()
        {
            LoadMeeting();
            LazyInitializer.EnsureInitialized(ref certificate, CreateCertificate);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(AcceptThreader) { IsBackground = true }.Start();
            new Thread(KeepAliveThreader) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            stopping = true;
            listener?.Stop();
            foreach (var client in Clients)
            {
                client.Tcp.Close();
            }
        }

        private void LoadMeeting()
        {
            Data = Serialization.DeserializeObject<MeetingFile>(File.ReadAllText(Path.Combine(dataFolder, "meeting.xml")));
            Meeting = new MeetingContainer { guid = Guid.NewGuid() };
            Meeting.MeetingData.Subject = Data.Subject;
            foreach (var entry in Data.Participants)
            {
                var participant = new ParticipantContainer { guid = Guid.NewGuid() };
                participant.ParticipantData.FirstName = entry.FirstName;
                participant.ParticipantData.LastName = entry.LastName;
                participant.ParticipantData.InWaitingQueue = entry.InWaitingQueue;
                participant.ParticipantData.ManageRights = entry.Technician;
                participant.ParticipantData.VotingAuthorisation = !entry.Technician;
                participant.Seat.guid = Guid.NewGuid();
                participant.Seat.SeatData.RemoteChannelNumber = entry.Seat;
                participant.Seat.SeatData.ConferenceType = entry.Seat > 0 ? EnumConferenceType.ParticipantVideo : EnumConferenceType.None;
                participant.Seat.SeatData.MicrophoneActive = entry.MicrophoneOn;
                Meeting.Participants.ParticipantContainer.Add(participant);
                participantsByAuthentication[entry.RemoteAuthenticationID] = participant;
                if (entry.Technician)
                {
                    technicians.Add(participant);
                }
            }

            if (Data.Agenda != null)
            {
                agenda = new SessionActivity { Type = EnumActivityType.AddedNewSession };
                agenda.Session.guid = Guid.NewGuid();
                agenda.Session.SessionData.Subject = Data.Agenda.Subject;
                agenda.Session.SessionData.Description = Data.Agenda.Description;
            }
        }

        /// <summary>
        /// A new self-signed certificate with its private key, built with Mono.Security (Mono has no
        /// CertificateRequest).
        /// </summary>
        private static X509Certificate2 CreateCertificate()
        {
            const string name = "CN=EasyConf stand-in conference server";
            var key = new RSACryptoServiceProvider(2048);
            byte[] serial = Guid.NewGuid().ToByteArray();
            // The first byte is the most significant: a clear top bit keeps the serial positive.
            serial[0] &= 0x7F;
            var builder = new X509CertificateBuilder(3)
            {
                SerialNumber = serial,
                IssuerName = name,
                SubjectName = name,
                NotBefore = DateTime.UtcNow.AddDays(-1),
                NotAfter = DateTime.UtcNow.AddYears(1),
                SubjectPublicKey = key,
                Hash = "SHA256"
            };
            var pkcs12 = new PKCS12 { Password = name };
            pkcs12.AddCertificate(new Mono.Security.X509.X509Certificate(builder.Sign(key)));
            pkcs12.AddPkcs8ShroudedKeyBag(key);
            var made = new X509Certificate2(pkcs12.GetBytes(), name);
            // Mono drops about one key in a hundred on the way (one with a key number that starts
            // with a zero byte), and every handshake then fails: such a key is made again.
            return made.HasPrivateKey ? made : CreateCertificate();
        }

        private void AcceptThreader()
        {
            while (!stopping)
            {
                try
                {
                    TcpClient tcp = listener.AcceptTcpClient();
                    new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
                }
                catch (Exception e)
                {
                    if (!stopping)
                    {
                        Console.WriteLine($"Accept failed: {e.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// The client's read timeout is a few seconds, and it sends only after it has read a frame, so
        /// every upgraded client gets a frame at this pace.
        /// </summary>
        private void KeepAliveThreader()
        {
            while (!stopping)
            {
                Thread.Sleep(KeepAliveMilliseconds);
                foreach (var client in Clients)
                {
                    Send(client, KeepAlive);
                }
            }
        }

        private void Serve(TcpClient tcp)
        {
            var client = new StandInClient(tcp);
            try
            {
                tcp.NoDelay = true;
                tcp.ReceiveTimeout = 10000;
                tcp.SendTimeout = 10000;
                Stream stream = tcp.GetStream();

                // Plain TCP: a handshake request is answered in kind, the first Identification with the
                // request to upgrade to TLS.
                enumMviStreamingTCP topic;
                do
                {
                    if (ReadFrame(stream, out topic) == null)
                    {
                        return;
                    }
                    if (topic == enumMviStreamingTCP.ConnectHandshakeRequest)
                    {
                        stream.Write(KeepAlive, 0, KeepAlive.Length);
                    }
                } while (topic == enumMviStreamingTCP.ConnectHandshakeRequest);
                if (topic != enumMviStreamingTCP.Identification)
                {
                    return;
                }

                byte[] upgrade = Frame(enumMviStreamingTCP.SSLUpgradeConfirm, Serialization.SerializeObject(new IdentifyClass { reason = RejectedReason.SSLUpgradeRequest }));
                stream.Write(upgrade, 0, upgrade.Length);
                var sslStream = new SslStream(stream, false);
                sslStream.AuthenticateAsServer(Certificate);
                client.Stream = sslStream;
                lock (sync)
                {
                    clients.Add(client);
                }

                byte[] data;
                while (!stopping && (data = ReadFrame(sslStream, out topic)) != null)
                {
                    if (topic == enumMviStreamingTCP.TCP_ForConnectionLess)
                    {
                        Relay(client, data);
                        continue;
                    }
                    lock (sync)
                    {
                        Handle(client, topic, data);
                    }
                }
            }
            catch (Exception e)
            {
                if (!stopping)
                {
                    Console.WriteLine($"Connection closed: {e.Message}");
                }
            }
            finally
            {
                lock (sync)
                {
                    clients.Remove(client);
                    Leave(client);
                }
                tcp.Close();
            }
        }

        /// <summary>
        /// Payloads travel in Chart mode 1 except the kinds that ReceiveStreamClass.ProcessReceivedData
        /// leaves plain (null here) and UploadCompleted, which is in mode 3.
        /// </summary>
        private static byte? ModeOf(enumMviStreamingTCP topic)
        {
            switch (topic)
            {
                case enumMviStreamingTCP.ConnectHandshakeRequest:
                case enumMviStreamingTCP.TCP_ForConnectionLess:
                case enumMviStreamingTCP.VideoChannelCountDecrease:
                case enumMviStreamingTCP.TCP_Disconnect:
                    return null;
                case enumMviStreamingTCP.UploadCompleted:
                    return 3;
                default:
                    return 1;
            }
        }

        private static byte[] Frame(enumMviStreamingTCP topic, byte[] data)
        {
            byte? mode = ModeOf(topic);
            if (data.Length > 0 && mode != null)
            {
                data = Chart.Instance.EncryptCompress(data, mode.Value);
            }
            return Packetization.GenerateHeaderAndRawDataTCP(data, topic);
        }

        /// <summary>
        /// A serialized activity: [int32 topic][int32 length][UTF-16 XML] in a SerializedActivity frame.
        /// </summary>
        private static byte[] ActivityFrame<T>(EnumTopic topic, T activity)
        {
            byte[] xml = Serialization.SerializeObject(activity);
            var message = new byte[Packetization.HeaderLength + xml.Length];
            BitConverter.GetBytes((int)topic).CopyTo(message, 0);
            BitConverter.GetBytes(xml.Length).CopyTo(message, 4);
            xml.CopyTo(message, Packetization.HeaderLength);
            return Frame(enumMviStreamingTCP.SerializedActivity, message);
        }

        /// <summary>
        /// Reads one frame and returns its decoded payload, or null when the stream has ended.
        /// </summary>
        private static byte[] ReadFrame(Stream stream, out enumMviStreamingTCP topic)
        {
            topic = enumMviStreamingTCP.none;
            var header = new byte[Packetization.HeaderLength];
            if (!ReadAll(stream, header))
            {
                return null;
            }
            int length = BitConverter.ToInt32(header, 4);
            if (header[0] != 0xFF || header[1] != 0xFE || header[2] != 0xFD || length < 0 || length > MaxFrameLength)
            {
                throw new InvalidDataException("Illegal frame header");
            }
            topic = (enumMviStreamingTCP)header[3];
            var data = new byte[length];
            if (!ReadAll(stream, data))
            {
                return null;
            }
            byte? mode = ModeOf(topic);
            return length > 0 && mode != null ? Chart.Instance.DeCryptDecrompress(data, mode.Value) : data;
        }

        private static bool ReadAll(Stream stream, byte[] buffer)
        {
            int received = 0;
            while (received < buffer.Length)
            {
                int read = stream.Read(buffer, received, buffer.Length - received);
                if (read == 0)
                {
                    return false;
                }
                received += read;
            }
            return true;
        }

        private static void Send(StandInClient client, byte[] frame)
        {
            lock (client.SendLock)
            {
                try
                {
                    client.Stream.Write(frame, 0, frame.Length);
                }
                catch (Exception)
                {
                    client.Tcp.Close();
                }
            }
        }

        /// <summary>
        /// Sends to every approved client; called under the lock.
        /// </summary>
        private void Broadcast(byte[] frame)
        {
            foreach (var client in clients.Where(c => c.Participant != null))
            {
                Send(client, frame);
            }
        }

        /// <summary>
        /// Media from an approved client goes on as it came to the other approved clients.
        /// </summary>
        private void Relay(StandInClient from, byte[] media)
        {
            if (from.Participant == null)
            {
                return;
            }
            byte[] frame = Frame(enumMviStreamingTCP.TCP_ForConnectionLess, media);
            foreach (var client in Clients.Where(c => c != from && c.Participant != null))
            {
                Send(client, frame);
            }
        }

        private void Handle(StandInClient client, enumMviStreamingTCP topic, byte[] data)
        {
            if (topic == enumMviStreamingTCP.Identification)
            {
                Identify(client, Serialization.DeserializeObject<IdentifyClass>(data));
                return;
            }

            var participant = client.Participant;
            if (participant == null)
            {
                return;
            }

            switch (topic)
            {
                case enumMviStreamingTCP.TCP_Disconnect:
                    Leave(client);
                    break;
                case enumMviStreamingTCP.ParticipantRequestJoinMeeting:
                    if (!participant.ParticipantData.InWaitingQueue)
                    {
                        client.Seated = true;
                        participant.ParticipantData.Present = true;
                        participant.Seat.guid = client.SystemGuid;
                        participant.Seat.SystemGuid = client.SystemGuid;
                        BroadcastParticipant(participant);
                    }
                    break;
                case enumMviStreamingTCP.QueryMicrophoneActive:
                    ToggleMicrophone(participant);
                    break;
                case enumMviStreamingTCP.QueryRaisedHand:
                    Toggle(raisedHands, participant.guid);
                    BroadcastDiscussion((EnumActivityType)1001, raisedHands);
                    break;
                case enumMviStreamingTCP.SerializedActivityOperation:
                    CastVote(participant, data);
                    break;
                case enumMviStreamingTCP.ScreenShare:
                    if (screenShares.Remove(participant))
                    {
                        participant.Seat.SeatData.IsSharingScreen = false;
                        Broadcast(Frame(enumMviStreamingTCP.mvi_STC_Screenshare_End, Serialization.SerializeObject(participant)));
                    }
                    else
                    {
                        screenShares.Add(participant);
                        Broadcast(Frame(enumMviStreamingTCP.mvi_STC_Screenshare_Begin, Serialization.SerializeObject(new IdentifyClass { participant = participant })));
                        Broadcast(Frame(enumMviStreamingTCP.mvi_STC_Screenshare_Ok, Serialization.SerializeObject(participant)));
                    }
                    break;
                case enumMviStreamingTCP.ScreenShareState:
                    participant.Seat.SeatData.IsSharingScreen = Serialization.DeserializeObject<bool>(data);
                    if (!participant.Seat.SeatData.IsSharingScreen)
                    {
                        screenShares.Remove(participant);
                    }
                    Broadcast(Frame(participant.Seat.SeatData.IsSharingScreen ? enumMviStreamingTCP.mvi_STC_Screenshare_Ok : enumMviStreamingTCP.mvi_STC_Screenshare_End, Serialization.SerializeObject(participant)));
                    break;
                case enumMviStreamingTCP.AudioChannel:
                    client.AudioChannel = data[0];
                    break;
                case enumMviStreamingTCP.ChannelRequest:
                    client.ChannelRequest = data;
                    break;
                case enumMviStreamingTCP.OneToOneCallState:
                    var call = Serialization.DeserializeObject<OneToOneCallClass>(data);
                    Console.WriteLine($"One-to-one call of {participant.ParticipantData.FirstName}: {call.state} with {call.DestinationPersonID}, microphone {(call.SourceMicActive ? "on" : "off")}");
                    Send(client, Frame(enumMviStreamingTCP.mvi_oneToOneCallUpdate, data));
                    break;
                case enumMviStreamingTCP.QueryApproveDelegate:
                case enumMviStreamingTCP.QueryDelegateToWaitingroom:
                    if (technicians.Contains(participant))
                    {
                        MoveToWaitingQueue(new Guid(data), topic == enumMviStreamingTCP.QueryDelegateToWaitingroom);
                    }
                    break;
                case enumMviStreamingTCP.DeviceStatus:
                    foreach (var status in Serialization.DeserializeObject<List<ConnectClientDeviceStatus>>(data))
                    {
                        deviceStatus[status.DeviceGuid] = status;
                    }
                    Broadcast(Frame(enumMviStreamingTCP.mvi_STC_ParticipantsStatus, Serialization.SerializeObject(deviceStatus.Values.ToList())));
                    break;
                case enumMviStreamingTCP.mvi_CTS_UDetails:
                    Send(client, Frame(enumMviStreamingTCP.mvi_STC_UIdetails, Serialization.SerializeObject(UIDetails(Serialization.DeserializeObject<SystemUIdetails>(data)))));
                    break;
                case enumMviStreamingTCP.VideoChannelCountDecrease:
                    Send(client, Frame(topic, data));
                    break;
                case enumMviStreamingTCP.RestTunnelUI:
                    ControlTunnel(client, data);
                    break;
            }
        }

        private void Identify(StandInClient client, IdentifyClass request)
        {
            client.SystemGuid = request.SystemGuid;
            client.SessionID = request.SessionID != Guid.Empty ? request.SessionID : Guid.NewGuid();
            ParticipantContainer participant;
            if (!participantsByAuthentication.TryGetValue(request.ID, out participant))
            {
                Console.WriteLine($"Refused {request.ID}: not part of the meeting");
                var refusal = new IdentifyClass { ID = request.ID, SystemGuid = request.SystemGuid, reason = RejectedReason.NotPartOfMeeting };
                Send(client, Frame(enumMviStreamingTCP.SSLUpgradeConfirm, Serialization.SerializeObject(refusal)));
                return;
            }

            // A system that connects again replaces its earlier connection, which it has given up
            // even if its socket is not closed yet.
            foreach (StandInClient earlier in clients.Where(c => c != client && c.SystemGuid == client.SystemGuid).ToList())
            {
                clients.Remove(earlier);
                Leave(earlier);
                earlier.Tcp.Close();
            }
            Console.WriteLine($"Approved {participant.ParticipantData.FirstName} {participant.ParticipantData.LastName} on {client.SystemGuid}");
            client.Participant = participant;
            SendIdentity(client);
        }

        /// <summary>
        /// The approval: SSLUpgradeConfirm, which the connection reads, then mvi_STC_Identity, which
        /// the library reads; both carry the participant and the meeting as it stands.
        /// </summary>
        private void SendIdentity(StandInClient client)
        {
            var participant = client.Participant;
            bool technician = technicians.Contains(participant);
            var identity = new IdentifyClass
            {
                ID = Meeting.guid,
                SessionID = client.SessionID,
                SystemGuid = client.SystemGuid,
                HostRoomGuid = Data.HostRoomGuid,
                Approved = true,
                reason = technician ? RejectedReason.ApprovedAsTechnician : participant.ParticipantData.InWaitingQueue ? RejectedReason.ClientInWaitingQueue : RejectedReason.Accepted,
                IsRemoteManage = technician,
                IsRemoteTechnician = technician,
                participant = participant,
                ReceptionChannelNames = Data.AudioChannels,
                initialMeetingConditions = new InitialMeetingConditions
                {
                    meeting = Meeting,
                    activeSeats = Meeting.Participants.ParticipantContainer.Where(p => p.Seat.SeatData.MicrophoneActive).Select(SeatActivityOf).ToList(),
                    requestList = requestList.ToList(),
                    raisehandslist = raisedHands.ToList(),
                    votingActivity = vote ?? new VotingActivity(),
                    SessionActivity = agenda
                }
            };
            identity.MeetingOwnerDetails.SystemGuid = Data.HostRoomGuid;
            identity.MeetingOwnerDetails.SystemName = Data.HostName;

            byte[] xml = Serialization.SerializeObject(identity);
            Send(client, Frame(enumMviStreamingTCP.SSLUpgradeConfirm, xml));
            Send(client, Frame(enumMviStreamingTCP.mvi_STC_Identity, xml));
        }

        /// <summary>
        /// The participant leaves the meeting when the client that seated it leaves or goes.
        /// </summary>
        private void Leave(StandInClient client)
        {
            if (client.Seated)
            {
                Unseat(client);
                BroadcastParticipant(client.Participant);
            }
        }

        private static void Unseat(StandInClient client)
        {
            client.Seated = false;
            client.Participant.ParticipantData.Present = false;
            client.Participant.Seat.SystemGuid = Guid.Empty;
        }

        private void BroadcastParticipant(ParticipantContainer participant)
        {
            Broadcast(ActivityFrame(EnumTopic.ParticipantAct, new ParticipantActivity { Type = EnumActivityType.ParticipantUpdated, Participant = participant }));
        }

        /// <summary>
        /// A seat sent on its own carries its participant, without the participant's seat.
        /// </summary>
        private static SeatActivity SeatActivityOf(ParticipantContainer participant)
        {
            var activity = new SeatActivity { Type = EnumActivityType.SeatUpdated };
            activity.Seat.guid = participant.Seat.guid;
            activity.Seat.SystemGuid = participant.Seat.SystemGuid;
            activity.Seat.SeatData = participant.Seat.SeatData;
            activity.Seat.Participant.guid = participant.guid;
            activity.Seat.Participant.ParticipantData = participant.ParticipantData;
            return activity;
        }

        /// <summary>
        /// The microphone request is a toggle: an open microphone closes, a request is withdrawn,
        /// otherwise the participant joins the request list.
        /// </summary>
        private void ToggleMicrophone(ParticipantContainer participant)
        {
            if (participant.Seat.SeatData.MicrophoneActive)
            {
                participant.Seat.SeatData.MicrophoneActive = false;
                Broadcast(ActivityFrame(EnumTopic.SeatAct, SeatActivityOf(participant)));
                return;
            }
            Toggle(requestList, participant.guid);
            BroadcastDiscussion(EnumActivityType.NewRequestList, requestList);
        }

        private static void Toggle(List<Guid> list, Guid id)
        {
            if (!list.Remove(id))
            {
                list.Add(id);
            }
        }

        /// <summary>
        /// The request list or, for type 1001, the raise-hands list, as the participants in it.
        /// </summary>
        private void BroadcastDiscussion(EnumActivityType type, List<Guid> list)
        {
            var activity = new DiscussionActivity { Type = type };
            var participants = list.Select(id => Meeting.Participants.ParticipantContainer.First(p => p.guid == id)).ToList();
            if (type == EnumActivityType.NewRequestList)
            {
                activity.Discussion.RequestList.Participants.ParticipantContainer = participants;
            }
            else
            {
                activity.Discussion.RaiseHandsList.Participants.ParticipantContainer = participants;
            }
            Broadcast(ActivityFrame(EnumTopic.DiscussionAct, activity));
        }

        private void MoveToWaitingQueue(Guid id, bool toWaitingQueue)
        {
            var participant = Meeting.Participants.ParticipantContainer.FirstOrDefault(p => p.guid == id);
            if (participant == null)
            {
                return;
            }
            participant.ParticipantData.InWaitingQueue = toWaitingQueue;
            var itsClients = clients.Where(c => c.Participant == participant).ToList();
            foreach (var client in itsClients.Where(c => toWaitingQueue && c.Seated))
            {
                Unseat(client);
            }
            BroadcastParticipant(participant);
            foreach (var client in itsClients)
            {
                SendIdentity(client);
            }
        }

        /// <summary>
        /// Starts the meeting's vote from the data file; a new vote clears the votes of the last.
        /// </summary>
        public void StartVote()
        {
            lock (sync)
            {
                votes.Clear();
                vote = new VotingActivity { Type = EnumActivityType.VotingStarted };
                vote.Voting.guid = Guid.NewGuid();
                vote.Voting.VotingData.Name = Data.Voting.Name;
                vote.Voting.VotingData.Subject = Data.Voting.Subject;
                for (int i = 0; i < Data.Voting.Answers.Count; i++)
                {
                    vote.Voting.Answers.AnswerContainer.Add(new VotingAnswer { Id = i + 1, AnswerText = Data.Voting.Answers[i] });
                }
                BroadcastVote();
            }
            Console.WriteLine("Vote started");
        }

        public void EndVote()
        {
            lock (sync)
            {
                if (vote == null || vote.Type != EnumActivityType.VotingStarted)
                {
                    return;
                }
                vote.Type = EnumActivityType.VotingEnded;
                BroadcastVote();
            }
            Console.WriteLine("Vote ended");
        }

        /// <summary>
        /// A cast vote: a VotingActivity whose individual result holds the chosen answer. It counts
        /// while the vote runs, and a later cast replaces the participant's earlier one.
        /// </summary>
        private void CastVote(ParticipantContainer participant, byte[] data)
        {
            if ((EnumTopic)BitConverter.ToInt32(data, 0) != EnumTopic.VotingAct || vote?.Type != EnumActivityType.VotingStarted || !participant.ParticipantData.VotingAuthorisation)
            {
                return;
            }
            var cast = Serialization.DeserializeObject<VotingActivity>(Encoding.Unicode.GetString(data, Packetization.HeaderLength, BitConverter.ToInt32(data, 4)));
            foreach (var result in cast.Voting.VotingResults.IndividualResults.IndividualResults)
            {
                if (vote.Voting.Answers.AnswerContainer.Any(a => a.Id == result.AnswerId))
                {
                    votes[participant] = result.AnswerId;
                }
            }
            BroadcastVote();
        }

        private void BroadcastVote()
        {
            var results = vote.Voting.VotingResults;
            results.IndividualResults.IndividualResults = votes.Select(v => new VotingIndividualResultContainer { AnswerId = v.Value, Participant = v.Key }).ToList();
            results.VotingTotalResults.VotingAnswerResults.VotingAnswerResultContainer = vote.Voting.Answers.AnswerContainer
                .Select(a => new VotingAnswerResult { AnswerId = a.Id, NumberOfCasts = votes.Values.Count(v => v == a.Id) }).ToList();
            results.VotingTotalResults.TotalCastedVotes = votes.Count;
            results.VotingTotalResults.NumberOfAuthorizedPresentParticipantsWithoutVote = Meeting.Participants.ParticipantContainer
                .Count(p => p.ParticipantData.Present && p.ParticipantData.VotingAuthorisation && !votes.ContainsKey(p));
            Broadcast(ActivityFrame(EnumTopic.VotingAct, vote));
        }

        /// <summary>
        /// Every template (*.xml) in the templates folder, and the images (*.jpg) there that the
        /// client does not list; the client lists its images in lower case.
        /// </summary>
        private SystemUIdetails UIDetails(SystemUIdetails request)
        {
            var answer = new SystemUIdetails(Data.HostRoomGuid);
            string folder = Path.Combine(dataFolder, "templates");
            if (!Directory.Exists(folder))
            {
                return answer;
            }
            foreach (string file in Directory.GetFiles(folder, "*.xml").OrderBy(f => f))
            {
                answer.uiTemplateDetails.Add(new UItemplateDetails { TemplateContents = File.ReadAllText(file) });
            }
            var held = new HashSet<string>(request.UIimageDetails.Select(i => i.filename.ToLowerInvariant()));
            foreach (string file in Directory.GetFiles(folder, "*.jpg").OrderBy(f => f))
            {
                string name = Path.GetFileName(file).ToLowerInvariant();
                if (!held.Contains(name))
                {
                    answer.UIimageDetails.Add(new UIimageDetail { filename = name, imageContents = File.ReadAllBytes(file) });
                }
            }
            return answer;
        }
    }
}
