/*
 * Keeps one client connection to a meeting server and moves control commands, meeting activities
 * and encoded audio and video over it in both directions. Start launches a connection thread that
 * reconnects in a loop. Each connection begins with a plain TCP handshake, then switches to an
 * SslStream. After that, each pass sends everything queued by the Add… methods and then reads one
 * framed message. Received frames are decrypted and dispatched to the Process… methods, which
 * update the shared myIdentity state and raise the public events. The send queues are plain lists
 * shared with caller threads and guarded by locking the lists themselves, and sendWaitHandle
 * admits only one stream writer at a time.
 */
using EasyConfConnectLibV2.Net.Models;
using GlobalSharedDataLib.GalmeTo.Models;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using GlobalSharedDataLib.Net.Encryption;
using GlobalSharedDataLib.Net.Utilities;
using GalmeTo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Timers;
namespace EasyConfConnectLibV2.Net {
	/// <summary>
	/// Some members act only when RealFirstUser is true, such as the audio thread, media forwarding
	/// and participant-list events. Instances created with RealFirstUser false are marked to the
	/// server as dummy clients, through IdentifyClass.IsDummyClient.
	/// </summary>
	public class ReceiveStreamClass {
		private TopSettings topSettings;
		private const int C_MASK = 1023;
		/// <summary>
		/// Used as a byte mask (value 255) in GenerateHeader and AddTCPIPtunnelCommand, and as the
		/// required first marker byte of every received frame header.
		/// </summary>
		private const int C_MASK_LOWERTHRESHOLD = 255;
		private const int C_MASK_UPPERTHRESHOLD = 767;
		private ClientDeviceApp clientDeviceApp;
		public bool ForceDisconnect;
		public int DebugAmountOfBytesReceived;
		private GCHandle dataToDecodeHandle;
		private byte[] dataToDecode;
		/// <summary>
		/// Auto-reset event that the Add…Packet methods signal whenever they queue media; the
		/// handshake read also waits on it for 1 ms after a zero-byte read.
		/// </summary>
		private EventWaitHandle _waithandle;
		private int offsetStart;
		public bool SendForECHO;
		public bool ReceiveForECHO;
		private GlobalSharedDataLib.GalmeTo.Models.HomeUserAccountData _userAccountData;
		private Guid systemGuid;
		public bool DisconnectThisConnection;
		public bool SingleDisconnectThisConnection;
		public bool RealFirstUser;
		public bool started;
		private Thread BoschDCNswMessageThread;
		private Thread TCPtoDUPThread;
		public bool StopAllThreads;
		private bool DoUpdateparticipantsList;
		public int AmountRemoteParticipantWithWebcamEnabled;
		public bool IdentityValid;
		/// <summary>
		/// Length of the TCP frame header. Bytes 0–2 are the markers 255, 254, 253, byte 3 is the
		/// topic and bytes 4–7 are the payload length. The activity header built by GenerateHeader
		/// is also 8 bytes.
		/// </summary>
		private const int headerLength = 8;
		public bool DoChangeChannel;
		public bool DoChangeVideo;
		public int AVsyncSendCounter;
		public int AVsyncSendCounterPresentation;
		public byte AudioChannelNumber;
		private int messageLength;
		private SslStream sslStream;
		private Stream dataStream;
		private bool IdentSeen;
		private bool KeepAliveSEnd;
		private int received;
		private EventWaitHandle sendWaitHandle;
		public int upgradelength;
		public int CurrentUpgradeReceived;
		private bool FirstTimeWebcam;
		private bool OnceStartMVIclient;
		private bool _lastActive;
		public int DEBUGaudioPacketsSend;
		public int DEBUGaudioPacketsReceived;
		public int DEBUGvideoPacketsSend;
		public int DEBUGvideoPacketsReceived;
		public bool DebugForcedAVdelay;
		public bool DebugStoreVideo;

		private string systemName = "";
		private Guid SessionId = Guid.Empty;
		private List<PacketAndStamp> AllBuffers = new List<PacketAndStamp>();
		/// <summary>
		/// Drained by AudioDecodeThreader, which locks the list itself while raising
		/// OnAudioPacketReceived for each entry.
		/// </summary>
		private List<PacketAndStamp> OpusPacketsList = new List<PacketAndStamp>();

		private enumMviStreamingTCP topic;
		/// <summary>
		/// Holds the last validated frame header; GetSSLdataHeader assembles it piece by piece from
		/// reads into tmpheader.
		/// </summary>
		private byte[] header = new byte[headerLength];
		private byte[] tmpheader = new byte[headerLength];
		/// <summary>
		/// Payload size limit. It is 20000 bytes during the handshake and is raised to 100,000,000
		/// once an SSLUpgradeConfirm arrives; each new connection resets it to 20000.
		/// </summary>
		private int maxMessageLength = 20000;
		private byte[] buffer = new byte[0];
		private byte[] receivedData = new byte[0];
		/// <summary>
		/// Set at connect and by every header read after the upgrade. The connection loop ends with
		/// HomeConnectTimeout once this stamp is older than GlobalData.C_HOME_TCP_TIMEOUT seconds.
		/// </summary>
		private DateTime LastPacketStamp = DateTime.Now;
		private DateTime connectionTime = DateTime.Now;
		private DateTime lastTransmissionTime = DateTime.Now;
		private DateTime tmpTime = DateTime.Now;
		public EnumDisconnectedReason DisconnectedReason = EnumDisconnectedReason.Unknown;

		public static bool WasUpgrade = false;
		public static int MaxDummyVideos = 100;

		/// <summary>
		/// Returns the first interface in enumeration order whose type is Wi-Fi or Ethernet,
		/// whatever its up or down state. BitConverter.ToString formats it as hyphen-separated hex
		/// pairs such as "00-1A-2B-3C-4D-5E". If no such interface exists, it returns "NoMac".
		/// </summary>
		public static string GetDeviceMacAddress() {
			foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces()) {
				if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet) {
					PhysicalAddress physicalAddress = networkInterface.GetPhysicalAddress();
					return BitConverter.ToString(physicalAddress.GetAddressBytes());
				}
			}

			return "NoMac";
		}

		public event Action<RejectedReason> OnRejectedReasonChange;
		/// <summary>
		/// Raised for every serialized activity before it is parsed, with the topic and the UTF-16
		/// decoded body, so listeners still see messages that fail to deserialize.
		/// </summary>
		public event Action<EnumTopic, string> OnMessageReceived;
        /// <summary>
        /// Raised once for each frame read after the SSL upgrade, with the payload decrypted for
        /// the topics that ProcessReceivedData decrypts.
        /// </summary>
        public event Action<enumMviStreamingTCP, byte[]> OnStreamMessageReceived;
		public event Action<PacketAndStamp> OnAudioPacketReceived;
		public event Action<PacketAndStamp> OnVideoPacketReceived;
		public event Action OnDisconnected;
		private string LastStreamSource = "";

		/// <summary>
		/// Assigning through the userAccountData property raises HostRoomGuidChanged, but no
		/// handler can be attached yet during construction.
		/// </summary>
		public ReceiveStreamClass(GlobalSharedDataLib.GalmeTo.Models.HomeUserAccountData userAccountData, Guid systemGuid, string systemName, bool RealFirstUser, TopSettings topSettings, ClientDeviceApp clientDeviceApp) {
			this.userAccountData = userAccountData;
			this.RealFirstUser = RealFirstUser;
			this.systemName = systemName;
			this.systemGuid = systemGuid;
			this.topSettings = topSettings;
			this.clientDeviceApp = clientDeviceApp;
			_waithandle = new EventWaitHandle(false, EventResetMode.AutoReset);

			if (RealFirstUser) {
				var audioDecodeThread = new Thread(AudioDecodeThreader);
				audioDecodeThread.IsBackground = true;
				audioDecodeThread.Priority = ThreadPriority.AboveNormal;
				audioDecodeThread.Start();

				// A 2,097,152-byte buffer, pinned so its address stays fixed while the GCHandle is
				// held; it is allocated only for the real user, like the audio thread.
				dataToDecode = new byte[2097152];
				dataToDecodeHandle = GCHandle.Alloc(dataToDecode, GCHandleType.Pinned);
			}
		}

		public event TunnelEvent tunnelEvent;
		public event Action HostRoomGuidChanged;
		public GlobalSharedDataLib.GalmeTo.Models.HomeUserAccountData userAccountData {
			get => _userAccountData;
			set {
				// The event fires on the first assignment, or when the host room changes. It fires
				// before the field is replaced, so handlers reading userAccountData still see the
				// old account.
				if (_userAccountData == null || _userAccountData.HostRoomGuid != value.HostRoomGuid) {
					HostRoomGuidChanged?.Invoke();
				}

				_userAccountData = value;
			}
		}

		/// <summary>
		/// Both worker threads test StopAllThreads; the 300 ms pause gives them time to leave their
		/// loops before Abort. Exceptions from aborting or joining are swallowed so the thread
		/// fields are still cleared. The audio thread stops only on GlobalObjects.ForceClosing, not
		/// here.
		/// </summary>
		public void Stop() {
			StopAllThreads = true;
			started = false;
			if (BoschDCNswMessageThread != null) {
				try {
					Thread.Sleep(300);
					BoschDCNswMessageThread.Abort();
					TCPtoDUPThread.Abort();
					BoschDCNswMessageThread.Join();
					TCPtoDUPThread.Join();
				} catch {
				}
				BoschDCNswMessageThread = null;
				TCPtoDUPThread = null;
			}
		}

		public void Start() {
			
			// The started flag makes repeated calls harmless; Stop clears it so Start can launch a
			// fresh pair of threads.
			if (!started) {
				offsetStart = 0;
				currentOffset = 1;
				StopAllThreads = false;
				started = true;

				// This thread only turns DoUpdateparticipantsList into ParticipantsUpdated events,
				// about every 100 ms. The second thread owns the socket and the whole send and
				// receive cycle.
				BoschDCNswMessageThread = new Thread(BoschDCNswMessageThreader);
				BoschDCNswMessageThread.IsBackground = true;
				if (!RealFirstUser) {
					BoschDCNswMessageThread.Priority = ThreadPriority.BelowNormal;
				}

				BoschDCNswMessageThread.Start();
				TCPtoDUPThread = new Thread(TCPConnectToConnectServerThreader);
				TCPtoDUPThread.IsBackground = true;
				TCPtoDUPThread.Start();
			}

		}

		/// <summary>
		/// Runs for the lifetime of the process (until GlobalObjects.ForceClosing) and is started
		/// only for the real user. It polls every 2 ms while packets are waiting and roughly every
		/// 22 ms when idle.
		/// </summary>
		private void AudioDecodeThreader() {
			
			var decodedPackets = new List<List<PacketAndStamp>>();

			for (var i = 0; i <= 250; i++) {
				decodedPackets.Add(new List<PacketAndStamp>());
			}

			while (true) {
				try {
					Thread.Sleep(2);

					if (GlobalObjects.ForceClosing) {
						break;
					}
					
					if (OpusPacketsList?.Count > 0) {

						// Handlers run while the list lock is held, so a handler must not block on
						// anything that waits to add to OpusPacketsList.
						lock (OpusPacketsList) {
							for (var i = 0; i < OpusPacketsList.Count; i++) {
								if (RealFirstUser) {
									OnAudioPacketReceived?.Invoke(OpusPacketsList[i]);
								}
							}

							OpusPacketsList.Clear();
						}

						for (var i = 0; i < decodedPackets.Count; i++) {
							while (decodedPackets[i].Count > 0) {
								decodedPackets[i].RemoveAt(0);
							}
						}
					} else {
						Thread.Sleep(20);
					}
				} catch (Exception e) {
					// After an exception the pending packets are discarded, so one bad packet
					// cannot make the same batch fail on every pass.
					log.Error("AudioDecodeThreader:", e);
					if (OpusPacketsList != null) {
						lock (OpusPacketsList) {
							OpusPacketsList.Clear();
						}
					}
				}
			}
		}

		/// <summary>
		/// An index outside the current answer list is ignored. Otherwise a VotingActivity with a
		/// single individual result, this participant plus the chosen answer's Id, is sent through
		/// SendCastedVote.
		/// </summary>
		public void SendVote(int castedVoteIndex) {
			// Assumes a voting activity has already been received into
			// myIdentity.initialMeetingConditions; otherwise the member chain can be null.
			if (castedVoteIndex < 0 || (myIdentity.initialMeetingConditions.votingActivity.Voting.Answers.AnswerContainer.Count <= castedVoteIndex)) {
				return;
			}

			var answerContainerObject = myIdentity.initialMeetingConditions.votingActivity.Voting.Answers.AnswerContainer[castedVoteIndex];

			var votingActivity = new VotingActivity();
			votingActivity.Type = EnumActivityType.Voting;
			var result = new VotingIndividualResultContainer();
			result.AnswerId = answerContainerObject.Id;
			result.Participant = myIdentity.participant;
			votingActivity.Voting.VotingResults.IndividualResults.IndividualResults.Add(result);

			SendCastedVote(votingActivity);
		}

		public delegate void TunnelEvent(byte[] data);
		/// <summary>
		/// The flag is set by the activity processing on the connection thread. It is raised here
		/// on a separate thread so ParticipantsUpdated handlers never run on the socket thread and
		/// never more than once per 100 ms cycle.
		/// </summary>
		private void BoschDCNswMessageThreader() {
			while (true) {
				try {
					if (StopAllThreads || GlobalObjects.ForceClosing) {
						break;
					}

					Thread.Sleep(100);
					if (RealFirstUser && DoUpdateparticipantsList) {
						DoUpdateparticipantsList = false;
						ParticipantsUpdated?.Invoke();
					}
				} catch (Exception e) {
					log.Error($"BoschDCNswMessageThreader exception: {e.Message}", e);
				}
			}
		}
        public string LastIgnoredThumPrint="";
		/// <summary>
		/// Decodes one serialized activity. Bytes 0–3 hold the EnumTopic as a little-endian Int32,
		/// bytes 4–7 are skipped, and the rest is UTF-16 text parsed by
		/// Serialization.DeserializeObject for the topic's activity type.
		/// </summary>
		private void ProcessBoschMessages(byte[] decrypteddata) {
			EnumTopic topic = (EnumTopic)BitConverter.ToInt32(decrypteddata, 0);
			// Input shorter than 8 bytes makes the length negative and throws here, before the try
			// block, so the exception propagates to the caller.
			byte[] messageDataBytes = new byte[decrypteddata.Length - headerLength];
			Array.Copy(decrypteddata, headerLength, messageDataBytes, 0, decrypteddata.Length - headerLength);
			string receivedMessage = Encoding.Unicode.GetString(messageDataBytes);

			OnMessageReceived?.Invoke(topic, receivedMessage);

			try {
				switch (topic) {
					// A Restart activity discards all cached meeting state, such as seats, request
					// list, voting and session, by replacing initialMeetingConditions.
					case EnumTopic.MeetingAct:
						var meetingActivity = GlobalSharedDataLib.Net.Utilities.Serialization.DeserializeObject<MeetingActivity>(receivedMessage);
						if (meetingActivity.Type == EnumActivityType.Restart) {
							myIdentity.initialMeetingConditions = new InitialMeetingConditions();
						}

						break;
					case EnumTopic.SeatAct:
						var seatActivity = GlobalSharedDataLib.Net.Utilities.Serialization.DeserializeObject<SeatActivity>(receivedMessage);

						ProcessSeatActivity(seatActivity);

						// A seat update for this participant also moves the output channel to the
						// seat's RemoteChannelNumber, which gates media sending in the connection
						// loop.
						if (seatActivity.Seat.Participant.guid == myIdentity.participant.guid) {
							CurrentOutputChannelID = (byte)seatActivity.Seat.SeatData.RemoteChannelNumber;
						}

						break;
					case EnumTopic.DiscussionAct:
						var discussionActivity = GlobalSharedDataLib.Net.Utilities.Serialization.DeserializeObject<DiscussionActivity>(receivedMessage);
						// Only a full request list is cached, as the list of participant guids in
						// the order received.
						if (discussionActivity.Type == EnumActivityType.DiscussionRequestList) {
							myIdentity.initialMeetingConditions.requestList = discussionActivity.Discussion.RequestList.Participants.ParticipantContainer.Select(s => s.guid).ToList();
						}

						break;
					case EnumTopic.VotingAct:
						var votingActivity = GlobalSharedDataLib.Net.Utilities.Serialization.DeserializeObject<VotingActivity>(receivedMessage);

						if (myIdentity.initialMeetingConditions != null) {
							myIdentity.initialMeetingConditions.votingActivity = votingActivity;
						}

						ProcessVotingActivity(votingActivity);
						break;
					case EnumTopic.ParticipantAct:
						var participantActivity = GlobalSharedDataLib.Net.Utilities.Serialization.DeserializeObject<ParticipantActivity>(receivedMessage);
						// An update about this client replaces myIdentity.participant, after
						// ProcessMe copies its remote channel number.
						if (participantActivity.Participant.guid == myIdentity.participant.guid) {
							ProcessMe(participantActivity.Participant);
							bool mustQuit = ShowManageButtons;

							myIdentity.participant = participantActivity.Participant;
						}

						if (myIdentity.initialMeetingConditions != null) {
							if (myIdentity.initialMeetingConditions.meeting != null) {
								// Inserts the participant if unknown or replaces it in place, so
								// the list keeps its order and never holds two entries with the
								// same guid.
								lock (myIdentity.initialMeetingConditions.meeting.Participants.ParticipantContainer) {
									var existingParticipant = myIdentity.initialMeetingConditions.meeting.Participants.ParticipantContainer.FirstOrDefault(s => s.guid == participantActivity.Participant.guid);
									if (existingParticipant == null) {
										myIdentity.initialMeetingConditions.meeting.Participants.ParticipantContainer.Add(participantActivity.Participant);
									} else {
										var index = myIdentity.initialMeetingConditions.meeting.Participants.ParticipantContainer.IndexOf(existingParticipant);
										myIdentity.initialMeetingConditions.meeting.Participants.ParticipantContainer[index] = participantActivity.Participant;
									}
								}
							}
						}

						CalculateAmountOfRemoteParticipants();
						break;
					case EnumTopic.SessionAct:
						var sessionActivity = GlobalSharedDataLib.Net.Utilities.Serialization.DeserializeObject<SessionActivity>(receivedMessage);

						if (myIdentity.initialMeetingConditions != null) {
							// Create stores the session and Remove clears it; Info, Update and
							// Upgrade leave the cached session unchanged.
							switch (sessionActivity.Type) {
								case EnumActivityType.Info:
								case EnumActivityType.Update:
								case EnumActivityType.Upgrade:
									break;
								case EnumActivityType.Create:
									myIdentity.initialMeetingConditions.SessionActivity = sessionActivity;
									break;
								case EnumActivityType.Remove:
									myIdentity.initialMeetingConditions.SessionActivity = null;
									break;
							}
						}

						break;
					default:
						log.Warn(String.Format("Unknown activity received: {0}", topic));
						break;
				}
			} catch (Exception e) {
				log.Error($"BoschDCNswMessageThreader exception: {e.Message}", e);
			}

			// Set after every activity, even one that failed to parse, so the participant-list
			// thread raises ParticipantsUpdated on its next cycle for the real user.
			DoUpdateparticipantsList = true;
		}

		/// <summary>
		/// Copies the participant's seat channel into CurrentOutputChannelID; while it is 0, this
		/// client's own audio and video are not forwarded.
		/// </summary>
		private void ProcessMe(ParticipantContainer participantActivity) {
			CurrentOutputChannelID = (byte)participantActivity.Seat.SeatData.RemoteChannelNumber;
		}

		/// <summary>
		/// Counts participants with a ParticipantVideo seat and a non-zero remote channel. For
		/// example, three video seats on channels 2, 0 and 5 give 2.
		/// </summary>
		private void CalculateAmountOfRemoteParticipants() {
			int tmpcounter = 0;
			if (myIdentity?.initialMeetingConditions?.meeting?.Participants != null) {
				foreach (ParticipantContainer participantContainer in myIdentity.initialMeetingConditions.meeting.Participants.ParticipantContainer) { 
					if (participantContainer.Seat.SeatData.ConferenceType == EnumConferenceType.ParticipantVideo && participantContainer.Seat.SeatData.RemoteChannelNumber > 0) {
						tmpcounter++;
					}
				}
			}

			AmountRemoteParticipantWithWebcamEnabled = tmpcounter;
		}

		private byte[] StringToUTF8ByteArray(string pXmlString) {
			UTF8Encoding encoding = new UTF8Encoding();
			byte[] byteArray = encoding.GetBytes(pXmlString);
			return byteArray;
		}

		/// <summary>
		/// False until a server identity reply has been processed, so it never reads participant
		/// data from an unanswered identity.
		/// </summary>
		public bool ShowManageButtons => IdentityValid && (myIdentity.IsRemoteManage || myIdentity.participant.ParticipantData.ManageRights);

		/// <summary>
		/// The payload is prefixed with the one-byte tunnel command and sent as a RestTunnelUI
		/// frame.
		/// </summary>
		public void AddUIcontrolTunnelCommand(byte[] data, EnumTunnelCommands tunnelCommand) {
			var message = new byte[data.Length + 1];

			message[0] = (byte)tunnelCommand;
            Array.Copy(data, 0, message, 1, data.Length);
			AddCommandForControl(message, enumMviStreamingTCP.RestTunnelUI);
		}

		/// <summary>
		/// Layout: byte 0 is the tunnel command, bytes 1–2 are the port in little-endian order
		/// (8080 gives 0x90, 0x1F), bytes 3–18 are the 16-byte connection Guid, then the first
		/// length bytes of data.
		/// </summary>
		public void AddTCPIPtunnelCommand(Guid connectionID, int port, byte[] data, int length,  EnumTunnelCommands tunnelCommand) {
			byte[] a = connectionID.ToByteArray();
			var message = new byte[a.Length + length + 1 + 2];

			message[0] = (byte) tunnelCommand;
			message[1] = (byte)((port >> 0) & C_MASK_LOWERTHRESHOLD);
			message[2] = (byte)((port >> 8) & C_MASK_LOWERTHRESHOLD);

			Array.Copy(a, 0, message, 3, a.Length);

			Array.Copy(data, 0, message, 3 + a.Length, length);
			AddCommandForControl(message, enumMviStreamingTCP.Tunnel);
		}

		/// <summary>
		/// Queues one framed command for the connection thread, which drains CommandsForCentral on
		/// its next pass after the SSL upgrade. Null counts as an empty payload.
		/// </summary>
		public void AddCommandForControl(byte[] message, enumMviStreamingTCP command) {
			if (message == null)
				message = new byte[0];

			byte[] outgoing;
			// Only non-empty payloads go through Chart.Instance.EncryptCompress. Empty commands
			// such as JoinMeeting travel as a bare header, which the receiving side must expect.
			if (message.Length > 0) {
                outgoing = Chart.Instance.EncryptCompress(message, 1);
				outgoing = Chart.Instance.EncryptCompress(message, 1);
            } else {
				outgoing = message;
			}

			lock (CommandsForCentral) {
				byte[] outport = Packetization.GenerateHeaderAndRawDataTCP(outgoing, command);
				CommandsForCentral.Add(outport);

                // The queue holds at most 100 frames; the oldest are dropped first, so during a
                // long outage only the newest 100 commands survive.
                while (CommandsForCentral.Count > 100) {
					CommandsForCentral.RemoveAt(0);
				}
			}
		}

		/// <summary>
		/// Wraps the activity bytes in the 8-byte topic and length header, the same layout
		/// ProcessBoschMessages reads, and sends them as SerializedActivityOperation.
		/// </summary>
		public void AddBoschToQueue(EnumTopic topic, byte[] bytes) {
			var bf = GenerateHeaderAndRawData(topic, bytes);
			AddCommandForControl(bf, enumMviStreamingTCP.SerializedActivityOperation);
		}

		private byte[] GenerateHeaderAndRawData(EnumTopic type, byte[] buffer) {
			
            byte[] headerTmp = GenerateHeader(type, buffer.Length);
            byte[] message = new byte[buffer.Length + headerLength];
            Array.Copy(headerTmp, 0, message, 0, headerLength);
            Array.Copy(buffer, 0, message, headerLength, buffer.Length);
            
			return message;
		}

		/// <summary>
		/// Writes both Int32 values byte by byte in little-endian order. For example, type 5 with
		/// length 300 (0x12C) becomes 05 00 00 00 2C 01 00 00.
		/// </summary>
		private byte[] GenerateHeader(EnumTopic type, int length) {
            var type2 = (int)type;
            var header = new byte[headerLength];
			header[0] = (byte)((type2 >> 0) & C_MASK_LOWERTHRESHOLD);
			header[1] = (byte)((type2 >> 8) & C_MASK_LOWERTHRESHOLD);
			header[2] = (byte)((type2 >> 16) & C_MASK_LOWERTHRESHOLD);
			header[3] = (byte)((type2 >> 24) & C_MASK_LOWERTHRESHOLD);

			header[4] = (byte)((length >> 0) & C_MASK_LOWERTHRESHOLD);
			header[5] = (byte)((length >> 8) & C_MASK_LOWERTHRESHOLD);
			header[6] = (byte)((length >> 16) & C_MASK_LOWERTHRESHOLD);
			header[7] = (byte)((length >> 24) & C_MASK_LOWERTHRESHOLD);

			return header;
		}

		/// <summary>
		/// The setting is stored immediately; the AudioChannel command itself is queued by the
		/// connection loop on its next pass, where it reads DoChangeChannel.
		/// </summary>
		public void ChangeAudioChannel(byte channel) {
			topSettings.applicationSettings.ChannelNumber = channel;
			DoChangeChannel = true;
		}
		public int ConnectionFailCount { get; set; }

		/// <summary>
		/// Certificates with policy errors are still accepted when their thumbprint matches the
		/// trusted thumbprint of the first redirect server, or equals any string in
		/// applicationSettings.AudioSettings.
		/// </summary>
		public bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
			if (sslPolicyErrors == SslPolicyErrors.None) {
				return true;
			}

			var certificate2 = (X509Certificate2)certificate;

			string thumbprintServerCert = certificate2.Thumbprint;

			if (myIdentity.RedistServerDetails?.Count > 0 && myIdentity.RedistServerDetails[0].LocalServerTrustedThumb == thumbprintServerCert) {
				return true;
			}

			foreach (string audioSetting in GlobalObjects.topSettings.applicationSettings.AudioSettings) {
				if (audioSetting == thumbprintServerCert) {
					return true;
				}
			}

			// On rejection the identity's reason becomes ServerCertificateRejected.
			// CertificateError receives the certificate so a handler can inspect it, and
			// AuthenticateAsClient then throws.
			log.Error(String.Format("Certificate error: {0}", sslPolicyErrors));
			myIdentity.reason = RejectedReason.ServerCertificateRejected;
			ConnectionStatusChanged?.Invoke();

			CertificateError?.Invoke(certificate2);
			return false;
		}

		/// <summary>
		/// Connection thread body. Each outer pass makes one connection attempt, runs it until a
		/// DisconnectedReason is set, cleans up, and loops to reconnect until StopAllThreads or
		/// GlobalObjects.ForceClosing.
		/// </summary>
		private void TCPConnectToConnectServerThreader() {
			// A header-only ConnectHandshakeRequest frame. It opens the handshake and also serves
			// as the once-per-second keep-alive after the upgrade.
			byte[] headerTMP =	Packetization.GenerateHeaderTCP(0, enumMviStreamingTCP.ConnectHandshakeRequest);

			int tmpSecond = 0;

			// Passed to SendCommandBufferNow, which does not use it for sending.
			byte[] tmpReceivedDataBuffer = new byte[16384];

			List<byte[]> CommandsToSend = new List<byte[]>();

			// Starts signalled, but each connection resets it so that SSLsendData cannot write
			// until the SSL upgrade signals it. After that it serves as a one-writer-at-a-time
			// lock.
			sendWaitHandle = new EventWaitHandle(true, EventResetMode.AutoReset);

			bool firstTime = true;
			while (true) {
				bool UpgradeAllowed = false;
				try {
					if (StopAllThreads || GlobalObjects.ForceClosing) {
						break;
					}

					try {
						// While a switch-away is requested, this thread parks here without
						// connecting and drops any redirect target, so the next connection goes to
						// the account's server.
						while (DisconnectThisConnection) {
							firstTime = true;
							myIdentity.RedistServerDetails = null;
							
							Thread.Sleep(10);
							if (StopAllThreads || GlobalObjects.ForceClosing) {
								return;
							}
						}

						// Caught by the UriFormatException handler below, which reports
						// InvalidOrNotLoadedInviteFile.
						if (userAccountData.ServerAddress == null) {
							throw new UriFormatException("ServerAddress is null");
						}

						userAccountData.ServerAddress = userAccountData.ServerAddress.Trim();
						// UseAlternativePort is flipped in the outer finally after each attempt
						// that did not reach the SSL upgrade, so failing attempts alternate
						// between port 50000 and the account's port.
						Uri serverAddress = new UriBuilder {
							Scheme = Uri.UriSchemeHttp,
							Host = userAccountData.ServerAddress,
							Port = topSettings.UseAlternativePort ? 50000 : userAccountData.ServerPort
						}.Uri;

						// Three seconds during the handshake; raised to 8 after the upgrade. It is
						// used for both the socket timeouts and the silence check.
						GlobalData.C_HOME_TCP_TIMEOUT = 3;
						bool ignoreRedirect = false;
						// After a redirect, the next attempt goes to the first redirect server's
						// local address and port. ignoreRedirect keeps the identity the server
						// returned instead of building a new one.
						if (DisconnectedReason == EnumDisconnectedReason.RedirectRequired) {
							if (myIdentity.RedistServerDetails?.Count > 0) {
								ignoreRedirect = true;
								serverAddress = new UriBuilder {
									Scheme = Uri.UriSchemeHttp,
									Host = myIdentity.RedistServerDetails[0].LocalIPaddress,
									Port = myIdentity.RedistServerDetails[0].localPort
								}.Uri;
							}
						}

						// The service variant always connects to the loopback address on the
						// account's port and, further down, skips the SslStream.
						if (clientDeviceApp == ClientDeviceApp.MVI_ECCService) {
							serverAddress = new UriBuilder {
								Scheme = Uri.UriSchemeHttp,

								Host = "127.0.0.1",
								Port = userAccountData.ServerPort
							}.Uri;
						}

						Uri preferedProxyAddress = null;
						// A malformed proxy address is logged and the connection goes ahead
						// without a preferred proxy.
						if (topSettings.ProxySettings?.UsePreferedProxyAddress ?? false) {
							try {
								preferedProxyAddress = new UriBuilder {
									Scheme = Uri.UriSchemeHttp,
									Host = topSettings.ProxySettings.ProxyAddress,
									Port =topSettings.ProxySettings.ProxyPort
								}.Uri;
							} catch (Exception e) {
								log.Error($"preferredProxy exception: {e.Message}", e);
							}
						}

						CurrentUpgradeReceived = 0;
						upgradelength = 0;
						// Blocks SSLsendData for this connection until the SSL upgrade succeeds.
						sendWaitHandle.Reset();

						// ok reports that a socket was connected; badRedist selects the
						// proxy-authentication branch at the bottom.
						using (Socket tcpClient = Utilities.ProxiedTcpSocket.Create(serverAddress, preferedProxyAddress, topSettings.ProxySettings.Username, topSettings.ProxySettings.Password, out bool ok, out bool badRedist)) {
						if (ok) {
								NetworkStream networkStream = new NetworkStream(tcpClient);
								dataStream = networkStream;
								
								bool httpsEnabled = false;

								// The failure count restarts from zero on every successful
								// connect.
								ConnectionFailCount = 0;
								tcpClient.ReceiveTimeout = GlobalData.C_HOME_TCP_TIMEOUT * 1000;
								tcpClient.SendTimeout = GlobalData.C_HOME_TCP_TIMEOUT * 1000;
								LastStreamSource = userAccountData.ServerAddress;
								KeepAliveSEnd = false;
								IdentSeen = false;
								maxMessageLength = 20000;
								DisconnectedReason = EnumDisconnectedReason.NotSet;
								ForceDisconnect = false;

								// Media queued while disconnected is discarded so a new connection
								// does not start with stale packets.
								lock (sendAudioPacketList) {
									sendAudioPacketList.Clear();
								}

								lock (sendVideoPacketList) {
									sendVideoPacketList.Clear();
								}

								FOrceKeyFrameEncoding = 1;

								AVsyncSendCounter = 0;
								AVsyncSendCounterPresentation = 0;

								// The silence timer starts at connect. During the handshake it is
								// not refreshed, so the handshake must complete within
								// C_HOME_TCP_TIMEOUT (3) seconds.
								LastPacketStamp = DateTime.Now;

								connectionTime = LastPacketStamp;

								// Every pass first turns pending requests and conditions into a
								// DisconnectedReason. When several apply, the last check wins, for
								// example AppClosing over HomeConnectTimeout. Any reason ends the
								// loop before more data is sent.
								while (true) {
									DateTime tmpFastTime = DateTime.Now;

									if (DebugForcedAVdelay) {
										DebugForcedAVdelay = false;
										Thread.Sleep(2000);
									}
									if (GlobalObjects.ForceClosing) {
										DisconnectedReason = EnumDisconnectedReason.ProgramClosed;
									}

									if (ForceDisconnect) {
										ForceDisconnect = false;
										DisconnectedReason = EnumDisconnectedReason.ApplicationForcedClosing;
									}

									if (DisconnectThisConnection || SingleDisconnectThisConnection) {
										SingleDisconnectThisConnection = false;
										DisconnectedReason = EnumDisconnectedReason.ApplicationForcedClosingSwitch;
									}

									if ((tmpFastTime - LastPacketStamp).TotalSeconds > GlobalData.C_HOME_TCP_TIMEOUT)
										DisconnectedReason = EnumDisconnectedReason.HomeConnectTimeout;
									if (!tcpClient.Connected) {
										DisconnectedReason = EnumDisconnectedReason.ClientNotConnected;
									}

									// The loop reads ServerAddress on each pass, so changing it in
									// the account ends the connection and the next attempt uses
									// the new server.
									if ((userAccountData.ServerAddress != LastStreamSource)) {
										DisconnectedReason = EnumDisconnectedReason.UserSwitchedServer;
									}

									if (StopAllThreads) {
										DisconnectedReason = EnumDisconnectedReason.AppClosing;
									}

									if (DisconnectedReason != EnumDisconnectedReason.NotSet) {
										break;
									}

									// Handshake phase: plain NetworkStream I/O, accepting only
									// ConnectHandshakeRequest and SSLUpgradeConfirm frames.
									if (!httpsEnabled) {
										if (!KeepAliveSEnd) {
											KeepAliveSEnd = true;
											networkStream.Write(headerTMP, 0, headerTMP.Length);
										}


										// Until a full 8-byte header is buffered, the loop goes
										// back through the disconnect checks, so the 3-second
										// silence limit still applies.
										if (tcpClient.Available < headerLength) {
											continue;
										}
										networkStream.Read(header, 0, headerLength);
										messageLength = BitConverter.ToInt32(header, 4);
										topic = (enumMviStreamingTCP)header[3];

										// Any frame without the 255, 254, 253 markers breaks the
										// loop with DisconnectedReason still NotSet, so no
										// disconnect notice is sent.
										if (header[0] != C_MASK_LOWERTHRESHOLD || header[1] != 254 || header[2] != 253) {
											log.Error(string.Format("Handshake mode: TCP illegal header found from {0}, broke the connection", tcpClient.RemoteEndPoint));
											break;
										}

										if (messageLength > maxMessageLength) {
											log.Error(string.Format("Handshake mode: TCP illegal message size from {0}, larger than 2 Kbyte", tcpClient.RemoteEndPoint));
											break;
										}

										if ((topic != enumMviStreamingTCP.ConnectHandshakeRequest) && (topic != enumMviStreamingTCP.SSLUpgradeConfirm)) {
											log.Error(String.Format("Handshake mode: TCP illegal topic received from {0}, {1}", tcpClient.RemoteEndPoint, topic));
											break;
										}

										// The body is read in pieces until messageLength bytes are
										// in. A zero-byte read means the peer closed the
										// connection and sets ClientNotConnected.
										byte[] receivedData = new byte[messageLength];
										if (messageLength > 0) {
											var tmpData = new byte[messageLength];
											int recc = 0;
											while (recc < messageLength) {
												int recc2 = networkStream.Read(tmpData, 0, messageLength - recc);
												if (recc2 > 0) {
													Array.Copy(tmpData, 0, receivedData, recc, recc2);
													recc += recc2;
												} else {
													_waithandle.WaitOne(1);
													DisconnectedReason = EnumDisconnectedReason.ClientNotConnected;
													break;
												}
											}
										}
										// Going back to the top lets the reason checks end the
										// loop.
										if (DisconnectedReason != EnumDisconnectedReason.NotSet) {
											continue;
										}

										byte[] tmpReceivedData = null;
										switch (topic) {
											case enumMviStreamingTCP.ConnectHandshakeRequest: {
													// Only the first handshake request of a connection
													// is answered with an identity.
													if (IdentSeen) {
														continue;
													}

													IdentSeen = true;

													byte[] requestedChannels = new byte[4];

													// The identity is rebuilt on every fresh connection,
													// carrying the account's authentication ID, host
													// room, the last SessionId and this system's guid.
													// The 4-byte requested-channel array is all zero.
													if (!ignoreRedirect) {
														myIdentity = CreateIdentifyObject(userAccountData.RemoteAuthenticationID, userAccountData.HostRoomGuid, SessionId, systemGuid, systemName, requestedChannels);
														myIdentity.DeviceApp = clientDeviceApp;
														myIdentity.IsDummyClient = !RealFirstUser;
														myIdentity.RequestLocalServer = firstTime;
													}

													byte[] sendIdentifyObject = GlobalSharedDataLib.Net.Utilities.Serialization.SerializeObject<IdentifyClass>(myIdentity);
                                                    byte[] encodedIdentifyObject = Chart.Instance.EncryptCompress(sendIdentifyObject, 1);

                                                    byte[] tmpHeaderToSend = Packetization.GenerateHeaderAndRawDataTCP(encodedIdentifyObject, enumMviStreamingTCP.Identification);
													networkStream.Write(tmpHeaderToSend, 0, tmpHeaderToSend.Length);

													break;
												}
											// Handshake-phase reply. Its payload is decrypted with
											// key argument 1 and parsed as IdentifyClass. Only the
											// SSLUpgradeRequest reason proceeds; any other reason
											// ends the connection as SendSocketError.
											case enumMviStreamingTCP.SSLUpgradeConfirm: {
													if (messageLength > 0) {
														tmpReceivedData = Chart.Instance.DeCryptDecrompress(receivedData, 1);
													}
													// Later frames may be up to 100,000,000 bytes, which
													// lets large transfers such as upgrades through.
													maxMessageLength = 100000000;

													var identifyAnswered = GlobalSharedDataLib.Net.Utilities.Serialization.DeserializeObject<IdentifyClass>(tmpReceivedData);

													myIdentity.Approved = identifyAnswered.Approved;
													myIdentity.reason = identifyAnswered.reason;

													switch (myIdentity.reason) {
														case RejectedReason.SSLUpgradeRequest: {
																IdentSeen = false;

																Thread.Sleep(250);

																// The stream is wrapped with leaveInnerStreamOpen
																// true and authenticated against ServerAddress, so
																// ValidateServerCertificate runs here. From now on
																// dataStream is the SslStream.
																if (clientDeviceApp != ClientDeviceApp.MVI_ECCService) {
																	try {
																		sslStream = new SslStream(networkStream, true, ValidateServerCertificate, (LocalCertificateSelectionCallback)null);
																		sslStream.AuthenticateAsClient(userAccountData.ServerAddress);
																		dataStream = sslStream;
																		httpsEnabled = true;
																	} catch (System.Security.Authentication.AuthenticationException e) {
																		log.Error($"AuthenticationException exception: {e.Message}", e);
																		DisconnectedReason = EnumDisconnectedReason.InvalidSSLCertificate;
																		continue;
																	} catch (Exception ee) {
																		log.Error($"sslStream exception: {ee.InnerException?.Message}");
																		DisconnectedReason = EnumDisconnectedReason.InvalidSSLCertificate;
																		continue;
																	}
																} else {
																	// The service connects over loopback and continues
																	// on the plain NetworkStream, though httpsEnabled is
																	// set so the secure-phase loop runs.
																	httpsEnabled = true;
																}
																
																// Reaching the upgrade stops the port flipping in
																// the outer finally, so the port that worked is
																// kept.
																UpgradeAllowed = true;
																GlobalData.C_HOME_TCP_TIMEOUT = 8;
																IdentSeen = false;
																
																// Releases the send gate so SSLsendData can write
																// from now on.
																sendWaitHandle.Set();

																IdentSeen = true;
																
																myIdentity.IsDummyClient = !RealFirstUser;
																byte[] sendIdentifyObject = GlobalSharedDataLib.Net.Utilities.Serialization.SerializeObject<IdentifyClass>(myIdentity);

																// The identity is sent again, this time through the
																// queue, so it is encrypted and framed like any
																// other command; the server's answer arrives as an
																// SSLUpgradeConfirm handled by ProcessReceivedData.
																AddCommandForControl(sendIdentifyObject, enumMviStreamingTCP.Identification);

																break;
															}
														default:
															DisconnectedReason = EnumDisconnectedReason.SendSocketError;
															break;
													}
													continue;
												}
										}
										continue;
									}

									// Secure phase: each pass sends all pending output, then
									// blocks reading exactly one framed message before looping.
									CommandsToSend.Clear();
									// A keep-alive header is added when the wall-clock second
									// changes or more than 1 s has passed since the last write.
									// For example, moving from 12:00:04.9 to 12:00:05.0 sends one
									// and sets tmpSecond to 5.
									if (tmpFastTime.Second != tmpSecond || (tmpFastTime - lastTransmissionTime).TotalMilliseconds > 1000.0) {
										tmpSecond = tmpFastTime.Second;
										CommandsToSend.Add(headerTMP);
									}

									if (DoChangeChannel) {
										DoChangeChannel = false;
										// Sends the configured channel number as a one-byte
										// AudioChannel command, queued so it goes out in this same
										// pass.
										var bo = new byte[] { topSettings.applicationSettings.ChannelNumber };
										AddCommandForControl(bo, enumMviStreamingTCP.AudioChannel);
									}
									// Set by ProcessIdentify; pending video in
									// sendPipeEncodedVideoList is discarded.
									if (DoChangeVideo) {
										DoChangeVideo = false;
										lock (sendPipeEncodedVideoList) {
											sendPipeEncodedVideoList.Clear();
                                        }
									}

									lock (CommandsForCentral) {
										foreach (var tmpCom in CommandsForCentral) {
											CommandsToSend.Add(tmpCom);
										}
										CommandsForCentral.Clear();
									}
									
                                    // With more than two audio packets waiting, audio is sent at
                                    // once and video is left queued for a later pass, which keeps
                                    // audio latency low.
                                    bool doSendDirectly = false;
                                    
                                    lock (sendAudioPacketList) {
                                        if (sendAudioPacketList.Count > 2) {
                                            doSendDirectly = true;
                                        }
                                        for (int i = 0; i < sendAudioPacketList.Count; i++) {
                                            bool forceVerySimpleMode = true;

											// The real user forwards every queued packet only with
											// an output channel and an approved identity.
											// Otherwise only packets whose ID equals a non-zero
											// ScreenShareAudioChannelID are sent, for example only
											// ID 244 while screen sharing.
											if (RealFirstUser) {
												if (CurrentOutputChannelID != 0) {
													if (myIdentity != null) {
														if (myIdentity.Approved) {
															// Each media packet is wrapped twice: first in the
															// UDP-style media header with its ID and stamp, then
															// in a TCP_ForConnectionLess frame.
															var buffer = Packetization.GenerateHeaderAndRawDataUDP(sendAudioPacketList[i].packet, sendAudioPacketList[i].ID, sendAudioPacketList[i].stamp, enumMviStreamingUDP.UDP_RawAudioStream);

															byte[] bf = Packetization.GenerateHeaderAndRawDataTCP(buffer, enumMviStreamingTCP.TCP_ForConnectionLess);
															CommandsToSend.Add(bf);
															forceVerySimpleMode = false;
														}
													}
												}
											}

											if (ScreenShareAudioChannelID != 0) {
                                                if (forceVerySimpleMode) {
                                                    if (sendAudioPacketList[i].ID == ScreenShareAudioChannelID) {
														var buffer = Packetization.GenerateHeaderAndRawDataUDP(sendAudioPacketList[i].packet, sendAudioPacketList[i].ID, sendAudioPacketList[i].stamp, enumMviStreamingUDP.UDP_RawAudioStream);

														byte[] bf = Packetization.GenerateHeaderAndRawDataTCP(buffer, enumMviStreamingTCP.TCP_ForConnectionLess);
														CommandsToSend.Add(bf);
													}
												}
											}
										}
										sendAudioPacketList.Clear();
									}

                                    // After the direct send the list is empty, so the call below
                                    // sends nothing on this pass.
                                    if (doSendDirectly) {
                                        SendCommandBufferNow(tmpReceivedDataBuffer, CommandsToSend);
                                        _waithandle.Set();
                                    } else {
										lock (sendVideoPacketList) {
											// Without an output channel or approval, the queued
											// video is dropped by the Clear below rather than
											// kept.
											if (CurrentOutputChannelID != 0) {
												if (myIdentity != null) {
													if (myIdentity.Approved) {
														foreach (PacketAndStamp packetAndStamp in sendVideoPacketList) {
															var buffer = Packetization.GenerateHeaderAndRawDataUDP(packetAndStamp.packet, packetAndStamp.ID, packetAndStamp.stamp, enumMviStreamingUDP.UDP_RawVideoStream);

															byte[] bf = Packetization.GenerateHeaderAndRawDataTCP(buffer, enumMviStreamingTCP.TCP_ForConnectionLess);
															CommandsToSend.Add(bf);
															// Packets with ID 63 count toward the presentation
															// counter and all others toward AVsyncSendCounter;
															// the VideoChannelCountDecrease handler lowers them
															// again.
															if (packetAndStamp.ID == 63) {
																AVsyncSendCounterPresentation++;
															} else {
																AVsyncSendCounter++;
															}

															// Each video frame is followed by a
															// VideoChannelCountDecrease frame carrying the same
															// ID.
															CommandsToSend.Add(Packetization.GenerateHeaderAndRawDataTCP(new byte[] { packetAndStamp.ID }, enumMviStreamingTCP.VideoChannelCountDecrease));
														}
													}
												}
											}

											sendVideoPacketList.Clear();
										}
                                    }

									SendCommandBufferNow(tmpReceivedDataBuffer, CommandsToSend);
									
									// A false return means a bad header, an over-size length or
									// ten zero-byte reads in a row; any of these ends the
									// connection. A read that throws leaves through the catch
									// blocks below instead.
									if (GetSSLdataHeader(tcpClient)) {
										if (GetSSLdata()) {
											continue;
										}
									}
									break;
								}

								try {
									IdentityValid = false;
									// A switch request, a send error or a lost socket skips this
									// reset. Every other reason clears approval, session and
									// meeting state, raises the status events and notifies the
									// server.
									if (DisconnectedReason != EnumDisconnectedReason.ApplicationForcedClosingSwitch && DisconnectedReason != EnumDisconnectedReason.SendSocketError && DisconnectedReason != EnumDisconnectedReason.ClientNotConnected) {
										myIdentity.Approved = false;
										SessionId = Guid.Empty;

										myIdentity.initialMeetingConditions =  new InitialMeetingConditions();
										myIdentity.reason = RejectedReason.NotSet;

										OnRejectedReasonChange?.Invoke(myIdentity.reason);
										ConnectionStatusChanged?.Invoke();

										ResetLocalStatus();
										OnDisconnected?.Invoke();
										// A server-initiated disconnect is not answered. Otherwise
										// a header-only TCP_Disconnect is sent with force, so it
										// goes out even though a reason is already set, and the
										// thread pauses 500 ms.
										if (DisconnectedReason != EnumDisconnectedReason.ServerForceDisconnect) {
											byte[] tmpheadertmp = Packetization.GenerateHeaderTCP(0, enumMviStreamingTCP.TCP_Disconnect); //Send disconnect message

                                            SSLsendData(dataStream, tmpheadertmp, true);
											dataStream.Flush();
											Thread.Sleep(500);
										}
									}
								} catch (Exception e) {
									log.Error($"Try to disconnect exception: {e.Message}", e);
								}
							} else if (!badRedist) {
								ConnectionFailCount++;
								if (ConnectionFailCount >= 11) {
									OnDisconnected?.Invoke();
								}
							} else {
								ProxyAuthenticationRequired?.Invoke();
							}
						
						}
					} catch (UriFormatException e) {
						log.Error("Error while closing connection, this is probably due to an invalid/non-loaded invitation file.", e);
						myIdentity.reason = RejectedReason.InvalidOrNotLoadedInviteFile;
						OnRejectedReasonChange?.Invoke(myIdentity.reason);
					} catch (Exception e) {
						log.Error("Try to finish closing connection exception: " + e.Message, e);
					} finally {
						// Before disposing the SslStream, the thread waits up to 1 s for an
						// in-flight write to release the send gate, except after a redirect or a
						// silence timeout.
						try {
							if (sslStream != null) {
								if (DisconnectedReason != EnumDisconnectedReason.RedirectRequired) {
									if (DisconnectedReason != EnumDisconnectedReason.HomeConnectTimeout) {
										sendWaitHandle.WaitOne(1000);
									}
								}
								sslStream.Dispose();
							}
						} catch (Exception e) {
							log.Error("Try to finish closing sslStream connection exception: " + e.Message, e);
						}
						sslStream = null;
						dataStream = null;
						VideoIsValid = false;
						CurrentOutputChannelID = 0;
						log.Info($"Disconnected reason: {DisconnectedReason}. State: {myIdentity.reason}");

						// A 2-second back-off precedes the next attempt, skipped after a redirect
						// or an application-forced close so those reconnect at once.
						if (DisconnectedReason != EnumDisconnectedReason.RedirectRequired) {
							if (DisconnectedReason != EnumDisconnectedReason.ApplicationForcedClosing) {
								Thread.Sleep(2000);
							}
						}
					}
					continue;
				} catch (Exception ex) {
					log.Error($"Connection thread general exception: {ex.Message}", ex);
				}
				finally
				{
					// Runs on every outer pass, including ones that end with continue or break.
					if (!UpgradeAllowed) {
						topSettings.UseAlternativePort = !topSettings.UseAlternativePort;
					}
				}
			}

		}

		public void RequestVideoChannels(byte[] channels) {
			AddCommandForControl(channels, enumMviStreamingTCP.ChannelRequest);
		}

		public List<PacketAndStamp> sendVideoPacketList = new List<PacketAndStamp>();
		private List<PacketAndStamp> sendAudioPacketList = new List<PacketAndStamp>();
		private List<PacketAndStamp> sendPipeEncodedVideoList = new List<PacketAndStamp>();

		/// <summary>
		/// Writes only while no DisconnectedReason is set, unless force is passed. The wait on
		/// sendWaitHandle serializes writers; if it is not released within 10 s, or the write
		/// throws, the reason becomes SendSocketError.
		/// </summary>
		private void SSLsendData(Stream clientClass, byte[] data, bool force = false) {
			if (force || DisconnectedReason == EnumDisconnectedReason.NotSet) {
				if (sendWaitHandle.WaitOne(10000)) {
					try {
						clientClass.Write(data, 0, data.Length);
						lastTransmissionTime = DateTime.Now;
					} catch (Exception) {
						DisconnectedReason = EnumDisconnectedReason.SendSocketError;
					}
					finally {
						sendWaitHandle.Set();
					}
				} else {
					DisconnectedReason = EnumDisconnectedReason.SendSocketError;
				}
			}
		}

		/// <summary>
		/// Fills the 8-byte header from possibly partial reads. Ten zero-byte reads in a row, about
		/// 1 s of 100 ms sleeps, return false; a non-empty read restarts that count.
		/// </summary>
		private bool GetSSLdataHeader(Socket tcpClient) {
			int received2 = 0;
			int zerocounter = 0;
			while (received2 < tmpheader.Length) {
				var r2d2 = dataStream.Read(tmpheader, 0, tmpheader.Length - received2);
                if (r2d2 == 0) {
                    if (zerocounter++ < 10) {
						Thread.Sleep(100);
						continue;
					} else { 
                        return false;
                    }
                }
				zerocounter = 0;

                Array.Copy(tmpheader, 0, header, received2, r2d2);
				received2 += r2d2;
            }

			// Every complete header refreshes the silence timer checked by the connection loop.
			LastPacketStamp = GlobalData.GetDateTimeNow();

			messageLength = BitConverter.ToInt32(header, 4);
			topic = (enumMviStreamingTCP)header[3];

			if (header[0] != C_MASK_LOWERTHRESHOLD || header[1] != 254 || header[2] != 253) {
				log.Error(string.Format("TCP illegal header found from {0}, broke the connection", tcpClient.RemoteEndPoint));
				DisconnectedReason = EnumDisconnectedReason.SendSocketError;
				return false;
			}

			if (messageLength > maxMessageLength) {
				log.Error(string.Format("TCP illegal message size from {0}, larger than {1} Kbyte", tcpClient.RemoteEndPoint, maxMessageLength));
				DisconnectedReason = EnumDisconnectedReason.SendSocketError;
				return false;
			}

			// A large SSLUpgradeConfirm marks the identity SoftwareUpgrading. It multiplies the
			// timeout by 10000 instead of 1000, so with C_HOME_TCP_TIMEOUT 8 both socket timeouts
			// become 80,000 ms, and records the expected upgrade length.
			if (topic == enumMviStreamingTCP.SSLUpgradeConfirm) {
				myIdentity.reason = RejectedReason.SoftwareUpgrading;
				ConnectionStatusChanged?.Invoke();
				tcpClient.ReceiveTimeout = GlobalData.C_HOME_TCP_TIMEOUT * 10000;
				tcpClient.SendTimeout = GlobalData.C_HOME_TCP_TIMEOUT * 10000;
				upgradelength = messageLength;
				CurrentUpgradeReceived = 0;
			}
			return true;
		}

		/// <summary>
		/// Reads the body announced by the last header, using the same zero-read retry rule, then
		/// dispatches it. Zero-length frames are dispatched with the previous frame's receivedData
		/// still in place.
		/// </summary>
		private bool GetSSLdata() {
			if (messageLength > 0) {
				buffer = new byte[messageLength];
				receivedData = new byte[messageLength];
				int received = 0;
				int zerocounter = 0;
				while (received < messageLength) {
					var rec2 = dataStream.Read(buffer, 0, messageLength - received);

					if (rec2 == 0) {
						if (zerocounter++ < 10) {
							Thread.Sleep(100);
							continue;
						} else {
							return false;
						}
					}
					zerocounter = 0;
					Array.Copy(buffer, 0, receivedData, received, rec2);
					received += rec2;
				}
			}

			ProcessReceivedData();
			return true;
		}

		private void ProcessReceivedData() {
			byte[] receivedData2 = receivedData;
			
			// Control payloads for all other topics are decrypted and decompressed with argument
			// 1. Handshake, media, counter, disconnect and UploadCompleted frames are excluded, so
			// media arrives still in its media header and is decrypted per packet later.
			if (topic != enumMviStreamingTCP.ConnectHandshakeRequest && topic != enumMviStreamingTCP.TCP_ForConnectionLess && topic != enumMviStreamingTCP.VideoChannelCountDecrease && topic != enumMviStreamingTCP.TCP_Disconnect && topic != enumMviStreamingTCP.UploadCompleted) {
				if (messageLength > 0) {
					receivedData2 = Chart.Instance.DeCryptDecrompress(receivedData, 1);

				}
			}

			// UploadCompleted payloads use argument 3 instead.
			if (topic == enumMviStreamingTCP.UploadCompleted) {
                if (messageLength > 0) {
                    receivedData2 = Chart.Instance.DeCryptDecrompress(receivedData, 3);
                }
			}

            OnStreamMessageReceived?.Invoke(topic, receivedData2);

            switch (topic) {
				case enumMviStreamingTCP.SSLUpgradeConfirm:
                    // The server's identity replaces myIdentity completely. If it names redirect
                    // servers, the connection ends with RedirectRequired and the next attempt
                    // connects to the first of them.
                    myIdentity = GlobalSharedDataLib.Net.Utilities.Serialization.DeserializeObject<IdentifyClass>(receivedData2);

                    if (myIdentity.RedistServerDetails?.Count > 0) {
						DisconnectedReason = EnumDisconnectedReason.RedirectRequired;
						break;
					}
					ProcessIdentify();
					break;
				case enumMviStreamingTCP.Tunnel:
					try {
						tunnelEvent?.Invoke(receivedData2);
					} catch {
					}
					break;
				// Uses the raw payload: an empty payload or a first byte other than 63 lowers the
				// normal counter, and 63 lowers the presentation counter. Both are clamped at
				// zero.
				case enumMviStreamingTCP.VideoChannelCountDecrease:
					lock (sendVideoPacketList) {
						if ((receivedData.Length == 0) || (receivedData[0] != 63)) {
							AVsyncSendCounter--;
						} else {
							AVsyncSendCounterPresentation--;
						}

						if (AVsyncSendCounter < 0) {
							AVsyncSendCounter = 0;
						}

						if (AVsyncSendCounterPresentation < 0) {
							AVsyncSendCounterPresentation = 0;
						}
					}
					break;
				// Only the real user unpacks incoming media; dummy clients ignore it.
				case enumMviStreamingTCP.TCP_ForConnectionLess:
					if (!RealFirstUser) {
						break;
					}
					ProcessReceivedAVdata(receivedData);
					break;
				// Waits up to 2 s (20 × 100 ms), cut short if stopping, then records
				// ServerForceDisconnect. The connection loop ends without sending its own
				// disconnect notice.
				case enumMviStreamingTCP.TCP_Disconnect:
					for (int i = 0; i < 20; i++) {
						if (StopAllThreads || GlobalObjects.ForceClosing) {
							break;
						}
						Thread.Sleep(100);
					}
					DisconnectedReason = EnumDisconnectedReason.ServerForceDisconnect;
					ResetLocalStatus();

					SessionId = Guid.Empty;

					myIdentity.initialMeetingConditions = new InitialMeetingConditions();
					myIdentity.Approved = false;
					myIdentity.reason = RejectedReason.NotSet;

					OnRejectedReasonChange?.Invoke(myIdentity.reason);
					break;
				case enumMviStreamingTCP.ViewingCloseRequest:
					break;
                case enumMviStreamingTCP.UploadCompleted:
                case enumMviStreamingTCP.RestTunnelUI:
                case enumMviStreamingTCP.RestTunnel:
                    break;
				case enumMviStreamingTCP.SerializedActivity: {
					ProcessBoschMessages(receivedData2);
					break;
					}
				
			}
		}

		/// <summary>
		/// An empty payload, so the command travels as a bare header; the same holds for the other
		/// parameterless requests below.
		/// </summary>
		public void JoinMeeting() {
			byte[] tmpUTF8ByteArray = new byte[] { };
			AddCommandForControl(tmpUTF8ByteArray, enumMviStreamingTCP.ParticipantRequestJoinMeeting);
		}

		public void LeaveMeeting() {
			byte[] tmpUTF8ByteArray = new byte[] { };
			AddCommandForControl(tmpUTF8ByteArray, enumMviStreamingTCP.TCP_Disconnect);
			// Setting the reason ends the connection loop on its next pass, and
			// ApplicationForcedClosing skips the 2-second reconnect back-off.
			DisconnectedReason = EnumDisconnectedReason.ApplicationForcedClosing;
		}

		public void ToggleMic() {
			byte[] tmpUTF8ByteArray = new byte[] { };
			AddCommandForControl(tmpUTF8ByteArray, enumMviStreamingTCP.QueryMicrophoneActive);
		}

		public void UpdateOneToOneCall(OneToOneCallClass oneToOneCallClass) {
			byte[] tmpUTF8ByteArray = GlobalSharedDataLib.Net.Utilities.Serialization.SerializeObject<OneToOneCallClass>(oneToOneCallClass);
			AddCommandForControl(tmpUTF8ByteArray, enumMviStreamingTCP.OneToOneCallState);
		}

		public void ToggleRaiseHand() {
			byte[] tmpUTF8ByteArray = new byte[] { };
			AddCommandForControl(tmpUTF8ByteArray, enumMviStreamingTCP.QueryRaisedHand);
		}

		public void ApproveDelegate(Guid Id) {
			AddCommandForControl(Id.ToByteArray(), enumMviStreamingTCP.QueryApproveDelegate);
		}

		public void SendDelegateToWaitingRoom(Guid Id) {
			AddCommandForControl(Id.ToByteArray(), enumMviStreamingTCP.QueryDelegateToWaitingroom);
		}

		public void ToggleScreenShare() {
			byte[] data = GlobalSharedDataLib.Net.Utilities.Serialization.SerializeObject<IdentifyClass>(myIdentity);
			AddCommandForControl(data, enumMviStreamingTCP.ScreenShare);
		}

		/// <summary>
		/// Turning sharing on makes the send loop forward audio packets with ID 244 even when no
		/// output channel is set or the identity is not approved.
		/// </summary>
		public void SetScreenShareState	(bool status) {
			if (status) {
				ScreenShareAudioChannelID = 244;
			} else {
				ScreenShareAudioChannelID = 0;
			}

			byte[] data = GlobalSharedDataLib.Net.Utilities.Serialization.SerializeObject<bool>(status);
			AddCommandForControl(data, enumMviStreamingTCP.ScreenShareState);
		}

		/// <summary>
		/// Applies the server's identity reply. It sets IdentityValid, which ShowManageButtons
		/// requires, and then takes one of three paths: a reconnect after a user disconnect,
		/// approval, or rejection.
		/// </summary>
		private void ProcessIdentify() {
			IdentityValid = true;
			
			// An approved identity with the UserDisconnected reason only refreshes the output
			// channel and raises the two events; it skips auto-join and session checks.
			if (myIdentity.Approved && myIdentity.reason == RejectedReason.UserDisconnected) {
              
				ProcessMe(myIdentity.participant);

                OnRejectedReasonChange?.Invoke(myIdentity.reason);
				ConnectionStatusChanged?.Invoke();
                return;
            }

            if (myIdentity.Approved) {
				connectionTime = DateTime.Now;

				// For a participant already present, LastActive follows the active seat whose guid
				// equals this system's guid. If no such seat exists, LastActive stays false.
				if (myIdentity.participant.ParticipantData.Present) {
					LastActive = false;
					foreach (var seat in myIdentity.initialMeetingConditions.activeSeats) {
						if (seat.Seat.guid == myIdentity.SystemGuid) {
							LastActive = seat.Seat.SeatData.MicrophoneActive;
						}
					}
				} else if (!myIdentity.participant.ParticipantData.InWaitingQueue) {
					// A real user joins automatically only with InstantJoin. With InstantMic it
					// also requests the microphone, unless a seat for its own system is already
					// active.
					if (RealFirstUser) {
						bool instantJoin = topSettings.InstantJoin;
						bool instantMic = topSettings.InstantMic;
						if (instantJoin) {
							AddCommandForControl(new byte[] { }, enumMviStreamingTCP.ParticipantRequestJoinMeeting);

							if (instantMic) {
								bool AlreadyOpen = false;
								foreach (var seat in myIdentity.initialMeetingConditions.activeSeats) {
									if (seat.Seat.guid == myIdentity.participant.Seat.SystemGuid) {
										AlreadyOpen = true;
									}
								}

								if (!AlreadyOpen) {
									AddCommandForControl(new byte[0], enumMviStreamingTCP.QueryMicrophoneActive);
								}
							}
						}
					} else {
						// Dummy clients always request to join, after a 200 ms pause.
						Thread.Sleep(200);
						AddCommandForControl(new byte[0], enumMviStreamingTCP.ParticipantRequestJoinMeeting);
					}

				}

				ProcessMe(myIdentity.participant);

				CalculateAmountOfRemoteParticipants();
				DoChangeChannel = true;
				DoChangeVideo = true;
				// A server session that differs from the one already held means the previous
				// meeting is gone, so the real user receives OnDisconnected before the new
				// SessionId is stored.
				if (SessionId != Guid.Empty && SessionId != myIdentity.SessionID) {
					if (RealFirstUser) {
						OnDisconnected?.Invoke();
					}
				}
				SessionId = myIdentity.SessionID;
            } else {
				// A rejected identity clears the speaking state and, for the real user, raises
				// OnDisconnected; the rejection reason is reported below.
				ResetLocalStatus();
				if (RealFirstUser) {
					OnDisconnected?.Invoke();
				}
			}
			OnRejectedReasonChange?.Invoke(myIdentity.reason);

			ConnectionStatusChanged?.Invoke();
		}

		/// <summary>
		/// Layout: byte 0 is the channel ID, byte 1 the media type, bytes 5–6 a UInt16 stamp, and
		/// payload from byte 8. Frames of 8 bytes or fewer carry no payload and are ignored.
		/// </summary>
		private void ProcessReceivedAVdata(byte[] receivedData) {
            if (receivedData.Length >= 8) {
                enumMviStreamingUDP type = (enumMviStreamingUDP)receivedData[1];

                // The stamp is read in the machine's byte order, like every BitConverter read in
                // this class.
                UInt16 TimeStampOfPAcket = BitConverter.ToUInt16(receivedData, 5);
                byte ID = receivedData[0];

                switch (type) {
                    case enumMviStreamingUDP.UDP_RawAudioStream:
                        if (RealFirstUser) {
                            if (receivedData.Length - 8 > 0) {
                                var localdata = new byte[receivedData.Length - 8];
                                Array.Copy(receivedData, 8, localdata, 0, receivedData.Length - 8);
                                localdata = Chart.Instance.DeCrypt(localdata);
                                OnAudioPacketReceived?.Invoke(new PacketAndStamp(localdata ,TimeStampOfPAcket, ID));


                                DEBUGaudioPacketsReceived++;
                            }
                        }

                        break;
                    case enumMviStreamingUDP.UDP_RawVideoStream:
                        if (RealFirstUser) {
                            if (receivedData.Length - 8 > 0) {
                                AddVideoReceivePacket(receivedData, TimeStampOfPAcket, ID);

                                DEBUGvideoPacketsReceived++;
                            }
                        }

                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the frames in order and stops at the first failure; the list is cleared either
        /// way, so frames after a failure are dropped.
        /// </summary>
        private void SendCommandBufferNow(byte[] tmpReceivedDataBuffer, List<byte[]> CommandsToSend) {
			if (CommandsToSend.Count > 0) {
				for (int i_di = 0; i_di < CommandsToSend.Count; i_di++) {
					SSLsendData(dataStream, CommandsToSend[i_di]);
					if (DisconnectedReason != EnumDisconnectedReason.NotSet) {
						break;
					}
				}
				CommandsToSend.Clear();
			}
		}

		public object AllStreamsLocker = new object();
		int DummyConnectedId = 1;
		public List<byte[]> CommandsForCentral = new List<byte[]>();

		int currentOffset = 1;

		public IdentifyClass myIdentity = new IdentifyClass();
		public int FOrceKeyFrameEncoding = 1;

		private bool DoForceFrameEncoding = false;
        public byte VideoChannel = 1;
		public byte CurrentOutputChannelID = 0;
		public byte ScreenShareAudioChannelID = 0;
		public bool VideoIsValid;
		
		public int EncodedBytesCnt = 0;
		
		/// <summary>
		/// Setting LastActive false raises ActiveStatusUpdated and may queue an AudioChannel
		/// command when it changes.
		/// </summary>
		private void ResetLocalStatus() {
			LastActive = false;
		}

		private static readonly Utilities.Logger log = new Utilities.Logger();

		public event Action<object> CertificateError;
		public event Action ConnectionStatusChanged;
		public event Action ParticipantsUpdated;

		private void ProcessVotingActivity(VotingActivity votingActivity) {
			myIdentity.initialMeetingConditions.votingActivity = votingActivity;
		}

		/// <summary>
		/// Keeps activeSeats as the set of seats with an active microphone: a seat is added when it
		/// turns active and removed when it turns inactive. An update for an already active seat
		/// keeps the earlier entry.
		/// </summary>
		private void ProcessSeatActivity(SeatActivity seatActivity) {
			if (seatActivity.Seat.guid == myIdentity.SystemGuid) {
				LastActive = seatActivity.Seat.SeatData.MicrophoneActive;
			}

			if (myIdentity.initialMeetingConditions != null) {
				var ss = myIdentity.initialMeetingConditions?.activeSeats.FirstOrDefault(s => s.Seat.guid == seatActivity.Seat.guid);
				if (ss != null) {
					if (!seatActivity.Seat.SeatData.MicrophoneActive) {
						myIdentity.initialMeetingConditions.activeSeats.Remove(ss);
					}
				} else {
					if (seatActivity.Seat.SeatData.MicrophoneActive) {
						myIdentity.initialMeetingConditions.activeSeats.Add(seatActivity);
					}
				}
			}
		}

		/// <summary>
		/// The setter acts only on a real change. With AutoListenToFloorWhenSpeaking, speaking
		/// switches listening to channel 0 and stopping returns it to the configured channel.
		/// </summary>
		public bool LastActive {
			get {
				return _lastActive;
			}
			set {
				if (_lastActive != value) {
					_lastActive = value;
					ActiveStatusUpdated?.Invoke(value);
					if (topSettings.AutoListenToFloorWhenSpeaking) {
						if (value) {
							var tmpData = new byte[1];
							AddCommandForControl(tmpData, enumMviStreamingTCP.AudioChannel);
						} else {
							var tmpData = new byte[] { topSettings.applicationSettings.ChannelNumber };
							AddCommandForControl(tmpData, enumMviStreamingTCP.AudioChannel);
						}
					}
				}
			}
		}

		public event Action<bool> ActiveStatusUpdated;
		public void SendCastedVote(VotingActivity vote) {
			byte[] vv = GlobalSharedDataLib.Net.Utilities.Serialization.SerializeObject<VotingActivity>(vote);
			AddBoschToQueue(EnumTopic.VotingAct, vv);
		}

		/// <summary>
		/// Builds the identity sent during the handshake. The host room guid is used both as
		/// HostRoomGuid and as the meeting owner's SystemGuid.
		/// </summary>
		private IdentifyClass CreateIdentifyObject(Guid RemoteID, Guid HostRoomGuid, Guid sessionID, Guid SytemGuid, string SystemName, byte[] Requestedchannels = null) {
			var state = new IdentifyClass {
				identityType = IdentityType.Normal,
				Name = "",
				ID = RemoteID,
				SessionID = sessionID,
				RequestedReceiveChannels = Requestedchannels,
				SystemGuid = SytemGuid,
				SystemName = SystemName,
				HostRoomGuid = HostRoomGuid,
				VersionUpper = topSettings.VersionUpper,
				VersionLower = topSettings.VersionLower,
                VersionBuild = topSettings.VersionBuild,
                VersionEasyConfConnect = 8000
			};

            if (Requestedchannels != null) {
				state.RequestedReceiveChannels = Requestedchannels;
			}

			state.MeetingOwnerDetails.SystemGuid = HostRoomGuid;

			return state;
		}

		/// <summary>
		/// Strips the 8-byte media header and decrypts the rest. Failures are logged and the packet
		/// is dropped, so one bad frame does not end the connection.
		/// </summary>
		private void AddVideoReceivePacket(byte[] receivedData, ushort TimeStampOfPAcket, byte ID) {
			try {
				var videoData = new byte[receivedData.Length - 8];
				Array.Copy(receivedData, 8, videoData, 0, receivedData.Length - 8);
				videoData = Chart.Instance.DeCrypt(videoData);

				lock (sendPipeEncodedVideoList) {
					var packetAndStamp = new PacketAndStamp(videoData, TimeStampOfPAcket, ID);
					OnVideoPacketReceived?.Invoke(packetAndStamp);
				}
			} catch (Exception e) {
				log.Error($"AddVideoReceivePacket exception: {e.Message}", e);
			}
		}

		/// <summary>
		/// Encrypts the packet in place, replacing the caller's packet field, before queuing it for
		/// the next pass of the connection loop.
		/// </summary>
		public void AddAudioPacket(PacketAndStamp Encodedaudio) {
			lock (sendAudioPacketList) {
				Encodedaudio.packet = Chart.Instance.Encrypt(Encodedaudio.packet);
				sendAudioPacketList.Add(Encodedaudio);

				// Only the newest 100 packets are kept; older ones are dropped first while the
				// connection is slow or down.
				while (sendAudioPacketList.Count > 100) {
					sendAudioPacketList.RemoveAt(0);
				}

				_waithandle.Set();
			}
		}

		/// <summary>
		/// Same queue rules as AddAudioPacket, with at most 100 packets, oldest dropped first.
		/// </summary>
		public void AddVideoPacket(PacketAndStamp EncodedVideo) {
			lock (sendVideoPacketList) {
				EncodedVideo.packet = Chart.Instance.Encrypt(EncodedVideo.packet);
				sendVideoPacketList.Add(EncodedVideo);

				while (sendVideoPacketList.Count > 100) {
					sendVideoPacketList.RemoveAt(0);
				}

				// Counts encrypted bytes, not the encoder's original size.
				EncodedBytesCnt += EncodedVideo.packet.Length;
				_waithandle.Set();

				// A pending DoForceFrameEncoding request is turned into FOrceKeyFrameEncoding = 1
				// when the next frame arrives.
				if (DoForceFrameEncoding) {
					FOrceKeyFrameEncoding = 1;
					DoForceFrameEncoding = false;
				}
			}
		}

		/// <summary>
		/// Wraps the single status in a list before serializing, so the server always receives a
		/// list.
		/// </summary>
		public void SendDeviceStatus(ConnectClientDeviceStatus status) {
			List<ConnectClientDeviceStatus> tmp = new List<ConnectClientDeviceStatus> {status};
			byte[] data = GlobalSharedDataLib.Net.Utilities.Serialization.SerializeObject<List<ConnectClientDeviceStatus>>(tmp);

			AddCommandForControl(data, enumMviStreamingTCP.DeviceStatus);
		}

		// Set by the settings screen and the load test (MediaSettingsForm, StreamTestForm).
		/// <summary>
		/// The server details the user typed, for a test of the connection by hand.
		/// </summary>
		public static int DEBUGmanualPort;
		public static string DEBUGmanualAddress = "";
		/// <summary>
		/// The load test's simulated disconnects: after how long a connection ends normally, and
		/// after how long it drops.
		/// </summary>
		public static int DummyNormalDisconnectSeconds;
		public static int DummySoftDisconnectSeconds;
		/// <summary>
		/// The proxy refused the connection for want of credentials (HTTP 407).
		/// </summary>
		public event Action ProxyAuthenticationRequired;
	}
}
