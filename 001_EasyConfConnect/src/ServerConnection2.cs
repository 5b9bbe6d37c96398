/*
 * A TCP client connection for the presenter role, plus one static discovery listener shared by
 * every instance. Once a socket connects, the constructor's hook sends a client-info packet
 * directly on that socket. Discovery messages are forwarded to the static messageReceived
 * subscribers unless they carry an AUDIOLEVEL value other than END. ReceivedData maps incoming
 * server commands to instance events and adjusts the base class retry delay, while outgoing
 * requests are wrapped by BuildPayloadPacket and handed to QueueSend.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using GlobalSharedDataLib.GalmeTo.Models;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using GlobalSharedDataLib.Net.Encryption;
using GlobalSharedDataLib.Net.Utilities;
using GalmeTo;

internal sealed class ServerConnection2 : ServerConnection<ServerConnection2>
{
    /// <summary>
    /// Static, so these subscribers are shared by all instances and fed by the single static
    /// discovery object.
    /// </summary>
    private static event Action<string> logMessage;
    private static event Action<NetworkEndpointInfo> messageReceived;
    private event Action connected;
    private event Action registered;
    private event Action stopped;
    private event Action liveStarted;
    private event Action liveStopped;

    /// <summary>
    /// Set to true on RECORDING_START and RECORDING_RESTART; this class never sets it to false.
    /// </summary>
    internal bool IsReady = true;

    public ServerConnection2() 
    {
        AddConnectedHandler(OnSocketConnected);
        discovery.AddHostAddedHandler(message =>
        {
            // The message is split on '\r' and the first AUDIOLEVEL= line decides: "AUDIOLEVEL=42"
            // drops the whole message, while "AUDIOLEVEL=END" stops the scan and forwards it. Trim
            // removes a leftover '\n' from "\r\n" endings. Messages with no such line are
            // forwarded.
            var lines = message.sourceText.Split('\r');
            foreach(var line in lines) { 
            var prefix = "AUDIOLEVEL=";
            if (line.StartsWith(prefix)) { 
                var result = line.Replace(prefix, string.Empty).Trim();
                if (result != "END") return;
                break;
            }
            }
            messageReceived?.Invoke(message);
        });
    }

    /// <summary>
    /// Static initialisers run before any instance constructor, so discovery is already set when
    /// the constructor attaches its handler.
    /// </summary>
    private static NetworkDiscovery discovery = new NetworkDiscovery("PresenterCameraDiscovery", false);

    internal static void AddLogMessage(Action<string> handler)
    {
        logMessage += handler;
    }

    internal static void RemoveLogMessage(Action<string> handler)
    {
        logMessage -= handler;
    }

    internal static void AddMessageReceived(Action<NetworkEndpointInfo> handler)
    {
        messageReceived += handler;
    }

    internal static void RemoveMessageReceived(Action<NetworkEndpointInfo> handler)
    {
        messageReceived -= handler;
    }

    internal void StartListening() 
    { 
        discovery.StartListening();
        // Listening is started before Wake is called.
        discovery.Wake();
    }

    private void OnSocketConnected(Socket socket)
    {
        SendClientInfo(socket);
    }

    protected override void OnError(Exception error)
    {
        // A SocketException is reported as the video server having closed the socket; any other
        // error is logged with its own message only.
        if (error is SocketException) //when video server has closed
        {
            logMessage?.Invoke(ResourceStrings.Text1 + "\nThe video streaming socket connection has closed, cannot proceed with the command!!");
        }
        else
            logMessage?.Invoke(error.Message);
    }
    protected override void OnPoll()
    {
        
    }

    public override byte[] BuildPayload()
    {
        // The payload is a fixed UTF-8 text followed by the current controller's name, so
        // GlobalObjects.CurrentController must be set before this runs.
        var bft = System.Text.Encoding.UTF8.GetBytes("EverywhereConnectedPresenterUsingController" + GlobalObjects.CurrentController.Name);
        var buffer = BuildPayloadPacket(EnumServerCommandType.WELCOME, bft);
        return buffer;
    }

    internal void AddConnected(Action handler)
    {
        connected += handler;
    }

    internal void RemoveConnected(Action handler)
    {
        connected -= handler;
    }

    internal void AddRegistered(Action handler)
    {
        registered += handler;
    }

    internal void RemoveRegistered(Action handler)
    {
        registered -= handler;
    }

    internal void AddStopped(Action handler)
    {
        stopped += handler;
    }

    internal void RemoveStopped(Action handler)
    {
        stopped -= handler;
    }

    internal void AddLiveStarted(Action handler)
    {
        liveStarted += handler;
    }

    internal void RemoveLiveStarted(Action handler)
    {
        liveStarted -= handler;
    }

    internal void AddLiveStopped(Action handler)
    {
        liveStopped += handler;
    }

    internal void RemoveLiveStopped(Action handler)
    {
        liveStopped -= handler;
    }

    /// <summary>
    /// DISCONNECT is the only command that returns false; every other command, including those not
    /// listed, returns true.
    /// </summary>
    protected override bool ReceivedData(EnumServerCommandType command, byte[] data = null, int numRecievedBytes = 0)
    {
        switch (command)
        {
            case EnumServerCommandType.DISCONNECT:
                return false;
            case EnumServerCommandType.WELCOME:
                break;
            case EnumServerCommandType.RECORDING_START:
                // The retry delay is 5 while live and 50 after a recording stop or a video
                // connection stop. It is static on TcpClientBase<ServerConnection2>, so every
                // instance shares it.
                TcpClientBase<ServerConnection2>.RetryDelay = 5;
                liveStarted?.Invoke();
                IsReady = true;
                break;
            case EnumServerCommandType.RECORDING_STOP:
                TcpClientBase<ServerConnection2>.RetryDelay = 50;
                liveStopped?.Invoke();
                break;
            case EnumServerCommandType.RECORDING_RESTART:
                IsReady = true;
                registered?.Invoke();
                break;
            case EnumServerCommandType.VIDEO_CONNECTION_STOP:
                stopped?.Invoke();
                TcpClientBase<ServerConnection2>.RetryDelay = 50;
                break;
            // A statistics update is what raises the connected event.
            case EnumServerCommandType.UPDATE_MVI_STATISTICS:
                connected?.Invoke();
                break;
            // These commands are accepted and deliberately ignored.
            case EnumServerCommandType.CONFERENCE_UPDATE:
            case EnumServerCommandType.PRESENTER_POINTER:
                break;
        }

        return true;
    }

    private void SendClientInfo(Socket socket)
    {
        // The client info is serialised, passed through EncryptCompress and wrapped with
        // BuildPacket. It is sent synchronously through SendAll instead of the send queue, so it
        // goes out before any queued request.
        ClientInfo info = new ClientInfo
        {
            SlaveType = ApiClientSlaveType.MUI_PRESENTER,
            VersionLower = 0,
            VersionUpper = 12,
            VersionBuild = 96,
            Platform = "END"
        };

        byte[] data = Serialization.SerializeObject(info);
        byte[] buffer = BuildPacket(EnumServerCommandType.MUIP_CLIENT_INFO, 0, Chart.Instance.EncryptCompress(data, 0));

        AppUtilities.SendAll(socket, buffer);
    }


    internal void RequestLiveStart()
    {
        // Live start and stop requests carry an empty payload.
        byte[] buffer = BuildPayloadPacket(EnumServerCommandType.RECORDING_START, new byte[0]);
        QueueSend(buffer);
    }

    internal void RequestLiveStop() 
    {
        byte[] buffer = BuildPayloadPacket(EnumServerCommandType.RECORDING_STOP, new byte[0]);
        QueueSend(buffer);
    }

    internal void SendCommand(EnumServerCommandType command, byte[] data)
    {
        byte[] buffer = BuildPayloadPacket(command, data);
        QueueSend(buffer);
    }

    /// <summary>
    /// Packs the two ints into 8 bytes in the machine's byte order, width first; on little-endian
    /// hardware, 1920 and 1080 give 80 07 00 00 38 04 00 00. The bytes are sent as a
    /// RECORDING_UPDATE command.
    /// </summary>
    internal void SendIdPair(int width, int height)
    {
        var bytesWidth = BitConverter.GetBytes(width);
        var bytesHeight = BitConverter.GetBytes(height);

        var concatenatedBuffer = bytesWidth.Concat(bytesHeight);
        var data = concatenatedBuffer.ToArray();
        var buffer = BuildPayloadPacket(EnumServerCommandType.RECORDING_UPDATE, data);
        QueueSend(buffer);
    }

    internal void SendLiveState(bool isActive)
    {
        // Sends a VIDEO_IS_LIVE camera command that carries the live flag.
        var buffer = new CamClientCommandsStructure(EnumCameraClientControlCOmmands.VIDEO_IS_LIVE);
        buffer.IsLive = isActive;
        SendCameraCommand(buffer);
    }

    /// <summary>
    /// The structure is serialised and passed through EncryptCompress, then sent as a
    /// CAMERA_CONTROLS payload packet on the send queue.
    /// </summary>
    internal void SendCameraCommand(CamClientCommandsStructure data) { 
    byte[] buffer = GlobalSharedDataLib.Net.Utilities.Serialization.SerializeObject(data);
    buffer = GlobalSharedDataLib.Net.Encryption.Chart.Instance.EncryptCompress(buffer, 0);
        SendCommand(EnumServerCommandType.CAMERA_CONTROLS, buffer);
    }
}
