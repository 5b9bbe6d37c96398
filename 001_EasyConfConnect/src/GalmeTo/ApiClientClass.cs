using Foundation;
using GlobalSharedDataLib.GalmeTo.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using static GlobalSharedDataLib.GalmeTo.Models.Enums;

namespace GalmeTo
{
    /// <summary>
    /// Control channel to the remote side, carried over the stream's UI-control tunnel. A
    /// background thread connects, sends queued input, pings, and parses framed replies. On any
    /// failure it tears the tunnel down and reconnects.
    /// </summary>
    internal class ApiClientClass
    {
        internal static List<ApiClientClass> allApiClientClasses = new List<ApiClientClass>();

        /// <summary>
        /// Shared by all instances. Producers append under the list lock and the client thread
        /// drains it.
        /// </summary>
        private static List<TouchCoordinates> touchCoordsList = new List<TouchCoordinates>();
        private static List<IDcardStatus> IDcardStatusList = new List<IDcardStatus>();
        /// <summary>
        /// Tracks whether a touchDown was queued, so a TouchUp without a preceding down is dropped.
        /// </summary>
        static bool DownSeen = false;
        internal static bool Reconnect = false;

        /// <summary>
        /// Every frame starts with a 12-byte header: command type, command parameter and payload
        /// length, each a 32-bit little-endian int.
        /// </summary>
        private const int headerLength = 12;
        internal bool CloseConnection = false;
        /// <summary>
        /// Send flags are static and polled by the client thread on every pass. Each flag is
        /// cleared before its frame is queued, so setting it again during the send causes one more
        /// send.
        /// </summary>
        internal static bool DoSendScrollText = false;
        internal static int DoSendScrollTexttype = 0;

        internal static bool DoSendcardUpdated = false;
        internal static string ScrollTextToSend = "";
        private DateTime LastImageSendTime = DateTime.Now;
        internal static ExcelImportClass OpenFileContents = new ExcelImportClass();
        internal static bool DoSendFileCOntents = false;
        internal static bool DoSendApifFileContents = false;
        internal static bool DoSendAck = false;
        internal static int DoSendFileCOntentsType = 0;
        private ClientInfo slaveId = new ClientInfo();
        internal static List<ClassSimplifiedIconObjectBase> allIcons = new List<ClassSimplifiedIconObjectBase>();
        internal static bool Connected = false;



        /// <summary>
        /// Starts the connection thread immediately; the instance stays subscribed to tunnel data
        /// until Dispose.
        /// </summary>
        internal ApiClientClass()
        {
            Thread clientThread = new Thread(clientThreader);
            clientThread.IsBackground = true;
            clientThread.Start();
            EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.OnControlClientTunnelData += AddToReceivedPackages;
        }

        /// <summary>
        /// A TouchUp with no touchDown since the last up is ignored. The queue keeps only the
        /// newest 10 entries and discards older ones from the front.
        /// </summary>
        internal static void SendPictureTouchCoordinates(int x, int y, enumTouchMethod type)
        {
            if (type == enumTouchMethod.touchDown)
                DownSeen = true;
            if (type == enumTouchMethod.TouchUp)
            {
                if (!DownSeen)
                    return;
                DownSeen = false;
            }
            lock (touchCoordsList)
            {
                touchCoordsList.Add(new TouchCoordinates((int)x, (int)y, type));
                while (touchCoordsList.Count > 10)
                    touchCoordsList.RemoveAt(0);
            }
        }
        /// <summary>
        /// Keeps only the newest 10 statuses, dropping from the front.
        /// </summary>
        internal static void SendIDcardStatus(IDcardStatus status)
        {
            lock (IDcardStatusList)
            {
                IDcardStatusList.Add(status);
                while (IDcardStatusList.Count > 10)
                    IDcardStatusList.RemoveAt(0);
            }
        }
        internal bool Restart = false;
        internal List<ApiBrowserSettings> apibrowsersettings = new List<ApiBrowserSettings>();
        internal EventWaitHandle waitHandleClientThreader = new EventWaitHandle(false, EventResetMode.AutoReset);
        /// <summary>
        /// Bytes from the tunnel accumulate here. Outside the lock, Position always sits at the end
        /// of the buffered data, so Position is the count of bytes waiting.
        /// </summary>
        private MemoryStream receivedDataFromTunnel = new MemoryStream();
        private bool CloseThreads = false;
        private bool DoDisconnect = false;

        /// <summary>
        /// The first byte of every packet is a tunnel command. CloseTunnel only flags a disconnect;
        /// any other command has that byte stripped and the rest appended.
        /// </summary>
        internal void AddToReceivedPackages(byte[] packet)
        {
            if (packet == null || packet.Length == 0)
                return;
            if (packet[0] == (byte)EnumTunnelCommands.CloseTunnel)
                DoDisconnect = true;
            else
            {
                lock (receivedDataFromTunnel)
                {
                    receivedDataFromTunnel.Write(packet, 1, packet.Length - 1);
                }
            }
        }

        /// <summary>
        /// Each pass of the outer loop is one connection attempt. Any exception inside ends the
        /// attempt silently and the finally block closes the tunnel. A new attempt then starts
        /// unless ForceClosing is set.
        /// </summary>
        private void clientThreader()
        {
            try
            {
                while (true)
                {
                    Connected = false;
                    server = IPAddress.Any;

                    try
                    {
                        // No connection is attempted while the manage buttons are hidden; this
                        // loop still reacts to shutdown while it waits.
                        while (EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.ShowManageButtons == false)
                        {
                            Thread.Sleep(100);
                            if (EasyConfConnectLibV2.Net.Models.GlobalObjects.ForceClosing || CloseThreads)
                                return;
                        }

                        slaveId.VersionLower = 8;
                        slaveId.VersionUpper = 10;
                        slaveId.VersionBuild = 0;

                        slaveId.Platform = "NORRIRA";
                        slaveId.guid = EasyConfConnectLibV2.Net.Models.GlobalObjects.topSettings.ControlGuid;
                        slaveId.IsAndroid = false;
                        slaveId.IsMMDdevice = false;
                        slaveId.IsConfConnectDevice = true;

                        if (EasyConfConnectLibV2.Net.Models.GlobalObjects.ForceClosing || CloseThreads)
                            return;

                        DateTime lastActionStamp = DateTime.Now;

                        // The tunnel is opened before any frame, then SetupComm identifies this
                        // client. Its payload is serialized and encrypt-compressed; the
                        // GetPrivateRoomsInfo payload that follows is plain UTF-8.
                        EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddUIcontrolTunnelCommand(new byte[0], EnumTunnelCommands.OpenTunnel);

                        byte[] serialized = GlobalSharedDataLib.Net.Utilities.Serialization.SerializeObject(slaveId);
                        byte[] bufToSend = GenerateHeaderAndRawData(EnumServerCommandType.SetupComm, 0, GlobalSharedDataLib.Net.Encryption.Chart.Instance.EncryptCompress(serialized, 0));
                        EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddUIcontrolTunnelCommand(bufToSend, EnumTunnelCommands.TunnelData);

                        byte[] buf = Encoding.UTF8.GetBytes(string.Format("EasyConf Control: {0}", EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.myIdentity.participant.ParticipantData));
                        bufToSend = GenerateHeaderAndRawData(EnumServerCommandType.GetPrivateRoomsInfo, 0, buf);
                        EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddUIcontrolTunnelCommand(bufToSend, EnumTunnelCommands.TunnelData);

                        Connected = true;
                        bool headerDone = false;
                        // length is the number of buffered bytes needed for the next step. It is
                        // headerLength while waiting for a header, and the payload length once a
                        // header is parsed.
                        int length = headerLength;
                        byte[] header = new byte[headerLength];
                        EnumServerCommandType commandType = EnumServerCommandType.GetAllIcons;
                        int commandTypeParams = 0, contentLength = 0;

                        int lastSecond = -1;

                        // Bytes left from a previous connection are dropped so parsing starts on a
                        // frame boundary.
                        receivedDataFromTunnel.Position = 0;
                        receivedDataFromTunnel.SetLength(0);

                        Restart = false;
                        DoDisconnect = false;

                        while (true)
                        {
                            // Wakes at least every 25 ms, or sooner when the handle is set.
                            waitHandleClientThreader.WaitOne(25);
                            DateTime Now = DateTime.Now;

                            if (EasyConfConnectLibV2.Net.Models.GlobalObjects.ForceClosing || CloseThreads)
                                return;

                            if (DoDisconnect)
                            {
                                break;
                            }

                            // lastActionStamp moves only when a complete incoming frame is
                            // processed; outgoing pings do not refresh it. Five seconds without an
                            // incoming frame therefore ends the connection.
                            if (Now - lastActionStamp > TimeSpan.FromSeconds(5))
                            {
                                break;
                            }
                            if (Restart || EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.ShowManageButtons == false)
                            {
                                break;
                            }

                            lock (touchCoordsList)
                            {
                                while (touchCoordsList.Count > 0)
                                {
                                    // Touches arriving while a dialog is open, or within 500 ms of
                                    // UIbusyNoMouseAlowedStamp, are still removed but never sent.
                                    if (!GlobalObjects.DialogBusy && DateTime.Now - GlobalObjects.UIbusyNoMouseAlowedStamp > TimeSpan.FromMilliseconds(500))
                                    {
                                        // slaveId doubles as the touch carrier: Width and Height
                                        // hold X and Y, and type holds the touch method.
                                        slaveId.Width = touchCoordsList[0].X;
                                        slaveId.Height = touchCoordsList[0].Y;
                                        slaveId.type = (int)touchCoordsList[0].touchMethod;

                                        serialized = GlobalSharedDataLib.Net.Utilities.Serialization.SerializeObject(slaveId);
                                        bufToSend = GenerateHeaderAndRawData(EnumServerCommandType.TouchCoordinates, 0, GlobalSharedDataLib.Net.Encryption.Chart.Instance.EncryptCompress(serialized, 0));
                                        EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddUIcontrolTunnelCommand(bufToSend, EnumTunnelCommands.TunnelData);
                                    }
                                    touchCoordsList.RemoveAt(0);
                                }
                            }

                            if (DoSendScrollText)
                            {
                                DoSendScrollText = false;

                                byte[] buffer = Encoding.UTF8.GetBytes(ScrollTextToSend);
                                bufToSend = GenerateHeaderAndRawData(EnumServerCommandType.ShowScrollingText, DoSendScrollTexttype, GlobalSharedDataLib.Net.Encryption.Chart.Instance.EncryptCompress(buffer, 0));
                                EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddUIcontrolTunnelCommand(bufToSend, EnumTunnelCommands.TunnelData);
                            }
                            if (DoSendFileCOntents)
                            {
                                DoSendFileCOntents = false;
                                byte[] buffer = GlobalSharedDataLib.Net.Encryption.Chart.Instance.EncryptCompress(GlobalSharedDataLib.Net.Utilities.Serialization.SerializeObject(OpenFileContents), 0);
                                bufToSend = GenerateHeaderAndRawData(EnumServerCommandType.OpenFileDialog, DoSendFileCOntentsType, buffer);
                                EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddUIcontrolTunnelCommand(bufToSend, EnumTunnelCommands.TunnelData);
                                // Replaced after sending so the next request starts from empty
                                // contents.
                                OpenFileContents = new ExcelImportClass();
                            }


                            if (DoSendAck)
                            {
                                DoSendAck = false;
                                EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddUIcontrolTunnelCommand(GenerateHeader(EnumServerCommandType.Acknowledge, 0, 0), EnumTunnelCommands.TunnelData);
                            }

                            // Sends a Ping whenever the clock's second changes, about once per
                            // second given the 25 ms wake-up.
                            if (DateTime.Now.Second != lastSecond)
                            {

                                lastSecond = DateTime.Now.Second;
                                EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddUIcontrolTunnelCommand(GenerateHeader(EnumServerCommandType.Ping, 0, 0), EnumTunnelCommands.TunnelData);
                            }
                            lock (receivedDataFromTunnel)
                            {
                                // At most one frame is handled per wake-up; any further bytes stay
                                // buffered for later passes.
                                if (receivedDataFromTunnel.Position >= length)
                                {
                                    long lastPosition = receivedDataFromTunnel.Position;
                                    receivedDataFromTunnel.Position = 0;
                                    if (!headerDone)
                                    {
                                        receivedDataFromTunnel.Read(header, 0, headerLength);
                                        // BitConverter reads in host byte order, which matches the
                                        // little-endian header from GenerateHeader on
                                        // little-endian hosts.
                                        commandType = (EnumServerCommandType)BitConverter.ToInt32(header, 0);
                                        commandTypeParams = (int)BitConverter.ToInt32(header, 4);
                                        contentLength = (int)BitConverter.ToInt32(header, 8);
                                        // A negative length ends the connection through the
                                        // finally block. A zero length is a header-only frame and
                                        // is dispatched at once with an empty payload.
                                        if (contentLength < 0)
                                            break;
                                        if (contentLength > 0)
                                        {
                                            headerDone = true;
                                            length = contentLength;
                                        }
                                    }
                                    // Right after the header is read, Position is 12, so
                                    // lastPosition minus 12 is the payload on hand. If that is
                                    // short, the compaction below drops the header and keeps the
                                    // partial payload at the front. Later passes then measure from
                                    // 0 with headerDone still set. Example: a header announcing
                                    // 300 bytes with 100 behind it gives 112 buffered; 100 < 300,
                                    // so the 100 bytes are kept and the frame waits.
                                    if (!headerDone || (lastPosition - receivedDataFromTunnel.Position) >= length)
                                    {
                                        length = headerLength;
                                        headerDone = false;
                                        byte[] bufferWithData = new byte[contentLength];
                                        receivedDataFromTunnel.Read(bufferWithData, 0, contentLength);

                                        bool SupportRotationSign = false;

                                        switch (commandType)
                                        {
                                            case EnumServerCommandType.ShowScrollingText:
                                            case EnumServerCommandType.PlaySpeech:
                                                // Scrolling text and speech only mark the dialog
                                                // busy here. They do so only if no dialog is open
                                                // and a second has passed since
                                                // UIbusyNoMouseAlowedStamp.
                                                if (GlobalObjects.DialogBusy == false && DateTime.Now - GlobalObjects.UIbusyNoMouseAlowedStamp > TimeSpan.FromSeconds(1))
                                                {
                                                    GlobalObjects.DialogBusy = true;
                                                }

                                                break;
                                            case EnumServerCommandType.OpenFileDialog:
                                                // Requests arriving while a dialog is busy are
                                                // dropped, not queued.
                                                if (GlobalObjects.DialogBusy == false && DateTime.Now - GlobalObjects.UIbusyNoMouseAlowedStamp > TimeSpan.FromSeconds(1))
                                                {
                                                    GlobalObjects.DialogBusy = true;
                                                    int params1 = commandTypeParams;
                                                    GlobalObjects.mainDisplay._ExtraControlScreenOutput.OpenFileDialog2(params1);
                                                }
                                                break;
                                            case EnumServerCommandType.MouseUnseen1:
                                                break;
                                            case EnumServerCommandType.Disconnect:
                                                // Makes the loop end once this frame has been
                                                // counted as activity. The finally block then closes
                                                // the tunnel and a reconnect follows.
                                                SupportRotationSign = true;
                                                break;
                                            case EnumServerCommandType.MouseUnseen2:
                                                break;
                                            case EnumServerCommandType.SetPrivateRoomsInfo:
                                                {
                                                    var names = GlobalSharedDataLib.Net.Utilities.Serialization.DeserializeObject<string[]>(bufferWithData);
                                                }
                                                break;
                                            case EnumServerCommandType.GetAllIcons:
                                                // Deserializing before Clear means a payload that
                                                // fails to decode throws before the list is touched,
                                                // leaving the previous icons in place. Only
                                                // Decompress is applied to this payload.
                                                lock (ApiClientClass.allIcons)
                                                {
                                                    List<ClassSimplifiedIconObjectBase> icons = GlobalSharedDataLib.Net.Utilities.Serialization.DeserializeObject<List<ClassSimplifiedIconObjectBase>>(GlobalSharedDataLib.Net.Encryption.Chart.Instance.Decompress(bufferWithData));
                                                    ApiClientClass.allIcons.Clear();
                                                    foreach (var item in icons)
                                                        ApiClientClass.allIcons.Add(item);
                                                }
                                                break;
                                            case EnumServerCommandType.GetSpriteImage:
                                                if (GlobalObjects.mainDisplay._ExtraControlScreenOutput != null)
                                                {
                                                    lock (GlobalObjects.mainDisplay._ExtraControlScreenOutput.newImageLocker)
                                                    {
                                                        GlobalObjects.mainDisplay._ExtraControlScreenOutput.ProcessSpriteImage(bufferWithData);
                                                    }
                                                }
                                                break;
                                            case EnumServerCommandType.ConnectionEstablished:
                                                GlobalObjects.mainDisplay._ExtraControlScreenOutput?.ProcessNewImage(bufferWithData, false);
                                                EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddUIcontrolTunnelCommand(GenerateHeader(EnumServerCommandType.Acknowledge, 0, 0), EnumTunnelCommands.TunnelData);
                                                break;
                                            case EnumServerCommandType.ConnectionUpdated:
                                                // The first 8 bytes are a prefix, and the rest is
                                                // image data. Bytes 2 and 3 form a little-endian
                                                // 16-bit value: 0x10, 0x02 gives 16 + 2*256 = 528.
                                                // Acknowledge is sent even when the frame is too
                                                // short to process.
                                                if (bufferWithData.Length >= 8 && GlobalObjects.mainDisplay._ExtraControlScreenOutput != null)
                                                {
                                                    lock (GlobalObjects.mainDisplay._ExtraControlScreenOutput.newImageLocker)
                                                    {
                                                        byte[] bufferWithArgh = new byte[bufferWithData.Length - 8];
                                                        Array.Copy(bufferWithData, 8, bufferWithArgh, 0, bufferWithArgh.Length);
                                                        GlobalObjects.mainDisplay._ExtraControlScreenOutput.ProcessUpdateImage(bufferWithArgh, bufferWithData[2] + bufferWithData[3] * 256);
                                                    }
                                                }
                                                EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddUIcontrolTunnelCommand(GenerateHeader(EnumServerCommandType.Acknowledge, 0, 0), EnumTunnelCommands.TunnelData);
                                                break;
                                        }
                                        bufferWithData = null;

                                        lastActionStamp = Now;
                                        if (SupportRotationSign)
                                            break;
                                    }

                                    // Compaction moves unread bytes to the front and leaves
                                    // Position at their end. This restores the Position-as-count
                                    // rule for the next pass and for AddToReceivedPackages.
                                    var leftOver = receivedDataFromTunnel.Length - receivedDataFromTunnel.Position;
                                    if (leftOver > 0)
                                    {
                                        byte[] leftOverByte = new byte[leftOver];
                                        receivedDataFromTunnel.Read(leftOverByte, 0, (int)leftOver);
                                        receivedDataFromTunnel.Position = 0;
                                        receivedDataFromTunnel.SetLength(0);
                                        receivedDataFromTunnel.Write(leftOverByte, 0, (int)leftOver);
                                    }
                                    else
                                    {
                                        receivedDataFromTunnel.Position = 0;
                                        receivedDataFromTunnel.SetLength(0);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // Teardown order: a Disconnect frame, then CloseTunnel, each followed by a
                        // pause; Connected is cleared last.
                        EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddUIcontrolTunnelCommand(GenerateHeader(EnumServerCommandType.Disconnect, 0, 0), EnumTunnelCommands.TunnelData);
                        Thread.Sleep(100);
                        EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddUIcontrolTunnelCommand(new byte[0], EnumTunnelCommands.CloseTunnel);
                        Thread.Sleep(100);
                        Connected = false;
                        Thread.Sleep(100);
                    }
                    if (EasyConfConnectLibV2.Net.Models.GlobalObjects.ForceClosing)
                        return;

                }
            }
            catch
            {

            }
            finally
            {
            }
        }


        /// <summary>
        /// Only flags the thread, which exits at its next shutdown check, and detaches from tunnel
        /// data.
        /// </summary>
        internal void Dispose()
        {
            CloseThreads = true;
            EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.OnControlClientTunnelData -= AddToReceivedPackages;
        }


        /// <summary>
        /// Writes type, parameter and length as little-endian 32-bit ints at offsets 0, 4 and 8.
        /// Example: type 1, parameter 0, length 300 gives 01 00 00 00 00 00 00 00 2C 01 00 00.
        /// </summary>
        private byte[] GenerateHeader(EnumServerCommandType type, int CommandParams, int length)
        {
            int t = (int)type;
            byte[] header = new byte[headerLength];

            header[0] = (byte)(t & 0x00ff);
            header[1] = (byte)((t >> 8) & 0x00ff);
            header[2] = (byte)((t >> 16) & 0x00ff);
            header[3] = (byte)((t >> 24) & 0x00ff);

            header[4] = (byte)(CommandParams & 0x00ff);
            header[5] = (byte)((CommandParams >> 8) & 0x00ff);
            header[6] = (byte)((CommandParams >> 16) & 0x00ff);
            header[7] = (byte)((CommandParams >> 24) & 0x00ff);

            header[8] = (byte)(length & 0x00ff);
            header[9] = (byte)((length >> 8) & 0x00ff);
            header[10] = (byte)((length >> 16) & 0x00ff);
            header[11] = (byte)((length >> 24) & 0x00ff);

            return header;
        }
        /// <summary>
        /// Output is header plus payload: a 100-byte buffer yields 112 bytes.
        /// </summary>
        private byte[] GenerateHeaderAndRawData(EnumServerCommandType type, int CommandArg, byte[] buffer)
        {
            byte[] header = GenerateHeader(type, CommandArg, buffer.Length);

            var newbuffer = new byte[buffer.Length + headerLength];
            Array.Copy(header, 0, newbuffer, 0, headerLength);

            Array.Copy(buffer, 0, newbuffer, headerLength, buffer.Length);

            return newbuffer;
        }

        internal static List<LocalStreams> localStreams = new List<LocalStreams>();
        internal static IPAddress server = IPAddress.Any;
    }
}
