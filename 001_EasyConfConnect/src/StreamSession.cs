/*
 * Runs a background loop that keeps a control tunnel open over the live stream channel. It waits
 * until manage buttons are shown, opens the tunnel, sends client and participant info, then polls
 * about every 25 ms to forward queued touches, text, Excel data, acknowledgements and a
 * once-per-second ping. Incoming tunnel bytes reach a shared buffer through OnTunnelData, and the
 * loop parses them as 12-byte headers plus payloads and dispatches each message to dialogs, the
 * shared window, the icon list or the second-area event. Static flags and queues let other code
 * hand work to the loop. The loop tears the tunnel down and reconnects whenever it closes, goes
 * quiet for 5 seconds, is paused or loses manage buttons.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using EasyConfConnect;
using EasyConfConnectLibV2.Net.Models;
using GlobalSharedDataLib.GalmeTo.Models;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using GlobalSharedDataLib.Net.Encryption;
using GlobalSharedDataLib.Net.Utilities;
using GalmeTo;
using GlobalObjects = EasyConfConnectLibV2.Net.Models.GlobalObjects;

internal sealed class StreamSession
{
    internal delegate void MessageHandler(string text, int id, bool multiline);

    private event MessageHandler messageReceived;

    /// <summary>
    /// Adds a handler without a lock: combines it with the current list and retries the
    /// CompareExchange until no other thread replaced the field in between, so concurrent adds are
    /// not lost.
    /// </summary>
    internal void AddMessageHandler(MessageHandler d)
    {
        MessageHandler current = this.messageReceived;
        MessageHandler handler;
        do
        {
            handler = current;
            MessageHandler value = (MessageHandler)Delegate.Combine(handler, d);
            current = Interlocked.CompareExchange<MessageHandler>(ref this.messageReceived, value, handler);
        }
        while (current != handler);
    }

    /// <summary>
    /// Same retry pattern as AddMessageHandler, using Delegate.Remove; removing a handler that is
    /// not in the list leaves the list unchanged.
    /// </summary>
    internal void RemoveMessageHandler(MessageHandler d)
    {
        MessageHandler current = this.messageReceived;
        MessageHandler handler;
        do
        {
            handler = current;
            MessageHandler value = (MessageHandler)Delegate.Remove(handler, d);
            current = Interlocked.CompareExchange<MessageHandler>(ref this.messageReceived, value, handler);
        }
        while (current != handler);
    }

    private event Action<Rectangle> areaChanged;

    /// <summary>
    /// Same lock-free combine-and-retry pattern as AddMessageHandler, for the area event.
    /// </summary>
    internal void AddAreaHandler(Action<Rectangle> d)
    {
        Action<Rectangle> action = this.areaChanged;
        Action<Rectangle> action2;
        do
        {
            action2 = action;
            Action<Rectangle> value = (Action<Rectangle>)Delegate.Combine(action2, d);
            action = Interlocked.CompareExchange<Action<Rectangle>>(ref this.areaChanged, value, action2);
        }
        while (action != action2);
    }

    internal void RemoveAreaHandler(Action<Rectangle> d)
    {
        Action<Rectangle> action = this.areaChanged;
        Action<Rectangle> action2;
        do
        {
            action2 = action;
            Action<Rectangle> value = (Action<Rectangle>)Delegate.Remove(action2, d);
            action = Interlocked.CompareExchange<Action<Rectangle>>(ref this.areaChanged, value, action2);
        }
        while (action != action2);
    }

    private event Action<Rectangle> secondAreaChanged;

    /// <summary>
    /// Same lock-free combine-and-retry pattern, for the event raised when a BrowserSettings
    /// message arrives.
    /// </summary>
    internal void AddSecondAreaHandler(Action<Rectangle> d)
    {
        Action<Rectangle> action = this.secondAreaChanged;
        Action<Rectangle> action2;
        do
        {
            action2 = action;
            Action<Rectangle> value = (Action<Rectangle>)Delegate.Combine(action2, d);
            action = Interlocked.CompareExchange<Action<Rectangle>>(ref this.secondAreaChanged, value, action2);
        }
        while (action != action2);
    }

    internal void RemoveSecondAreaHandler(Action<Rectangle> d)
    {
        Action<Rectangle> action = this.secondAreaChanged;
        Action<Rectangle> action2;
        do
        {
            action2 = action;
            Action<Rectangle> value = (Action<Rectangle>)Delegate.Remove(action2, d);
            action = Interlocked.CompareExchange<Action<Rectangle>>(ref this.secondAreaChanged, value, action2);
        }
        while (action != action2);
    }

    internal static List<StreamSession> Instances = new List<StreamSession>();

    /// <summary>
    /// Shared by all instances; QueueTouch and the loop both lock it, and it keeps only the 10
    /// newest events.
    /// </summary>
    private static List<TouchCoordinates> touchQueue = new List<TouchCoordinates>();

    private static List<IDcardStatus> idCardStatusQueue = new List<IDcardStatus>();

    /// <summary>
    /// Set by a Down and cleared by the next Up, so that releases are only queued after a matching
    /// press.
    /// </summary>
    private static bool touchDownPending = false;

    internal bool ready = false;

    private DateTime startTime = DateTime.Now;

    /// <summary>
    /// The same object is reused for the handshake and for every touch event; each touch overwrites
    /// Width, Height and type before it is serialized.
    /// </summary>
    private ClientInfo clientInfo = new ClientInfo();

    /// <summary>
    /// The loop waits on this for at most 25 ms per pass; setting it starts the next pass sooner,
    /// and auto-reset means one Set wakes exactly one wait.
    /// </summary>
    internal EventWaitHandle wakeSignal = new EventWaitHandle(false, EventResetMode.AutoReset);

    internal List<ApiBrowserSettings> browserSettings = new List<ApiBrowserSettings>();

    /// <summary>
    /// OnTunnelData appends on the tunnel's thread and the loop drains on its own, both under a
    /// lock on this stream; between passes Position marks the end of the buffered bytes.
    /// </summary>
    private MemoryStream receiveBuffer = new MemoryStream();

    private bool stopRequested = false;

    /// <summary>
    /// Makes the loop drop the current connection and reconnect; the loop clears it again on every
    /// new connection.
    /// </summary>
    internal bool paused = false;

    /// <summary>
    /// Set when a tunnel chunk starts with 2, which ends the current connection on the loop's next
    /// pass.
    /// </summary>
    private bool tunnelClosed = false;

    internal static bool sendScreenshot = false;

    /// <summary>
    /// The loop clears this flag and sends pendingText as UTF-8, with pendingTextId as the header
    /// argument.
    /// </summary>
    internal static bool sendText = false;

    internal static int pendingTextId = 0;

    internal static bool isConnected = false;

    internal static string pendingText = string.Empty;

    /// <summary>
    /// Sent when sendExcel is set, then replaced with a fresh instance so each import is sent only
    /// once.
    /// </summary>
    internal static ExcelImportClass excelData = new ExcelImportClass();

    internal static bool sendExcel = false;

    internal static bool sendFiles = false;

    /// <summary>
    /// Makes the loop send one header-only Acknowledge.
    /// </summary>
    internal static bool sendAck = false;

    /// <summary>
    /// Sent as the header argument of the ExcelImport packet.
    /// </summary>
    internal static int excelSheetId = 0;

    /// <summary>
    /// Replaced wholesale whenever an IconObjects message arrives; the clear and refill happen
    /// under a lock on the list itself.
    /// </summary>
    internal static List<ClassSimplifiedIconObjectBase> iconObjects = new List<ClassSimplifiedIconObjectBase>();

    /// <summary>
    /// True only from the end of the handshake until teardown begins.
    /// </summary>
    internal static bool isStreaming = false;

    internal static List<LocalStreams> localStreams = new List<LocalStreams>();

    /// <summary>
    /// Reset to IPAddress.Any at the start of every connection attempt.
    /// </summary>
    internal static IPAddress localAddress = IPAddress.Any;

    /// <summary>
    /// Starts the loop thread at once and subscribes to tunnel data. Stop unsubscribes with a new
    /// delegate instance, which works because delegate equality compares target and method.
    /// </summary>
    internal StreamSession()
    {
        Thread thread = new Thread(new ThreadStart(this.RunLoop));
        thread.IsBackground = true;
        thread.Start();
        FormEasyConfConnect.MainLiveAudioVideoStream.OnControlClientTunnelData += new Action<byte[]>(this.OnTunnelData);
    }

    /// <summary>
    /// The press/release pairing check runs outside the lock. After it, the event is appended and
    /// the oldest entries are dropped beyond 10, so an 11th event pushes out the first.
    /// </summary>
    internal static void QueueTouch(int x, int y, enumTouchMethod method)
    {
        if (method == enumTouchMethod.Down)
        {
            touchDownPending = true;
        }
        // An Up with no earlier Down is discarded; any other method passes through unchanged.
        if (method == enumTouchMethod.Up)
        {
            if (!touchDownPending)
            {
                return;
            }
            touchDownPending = false;
        }
        lock (touchQueue)
        {
            touchQueue.Add(new TouchCoordinates(x, y, method));
            while (touchQueue.Count > 10)
            {
                touchQueue.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// Appends an ID card status and keeps only the 10 newest entries, like the touch queue.
    /// </summary>
    internal static void QueueIdCardStatus(IDcardStatus status)
    {
        lock (idCardStatusQueue)
        {
            idCardStatusQueue.Add(status);
            while (idCardStatusQueue.Count > 10)
            {
                idCardStatusQueue.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// The first byte of each chunk is a marker. 2 means the tunnel closed; any other value means
    /// the rest of the chunk is data, which is appended at the buffer's current position.
    /// </summary>
    internal void OnTunnelData(byte[] data)
    {
        if (data[0] == 2)
        {
            this.tunnelClosed = true;
        }
        else
        {
            lock (this.receiveBuffer)
            {
                this.receiveBuffer.Write(data, 1, data.Length - 1);
            }
        }
    }

    /// <summary>
    /// Only sets a flag. The loop sees it within about 25 ms, or 100 ms while waiting for manage
    /// buttons, and returns; its finally block still sends Disconnect and Close.
    /// </summary>
    internal void Stop()
    {
        this.stopRequested = true;
        FormEasyConfConnect.MainLiveAudioVideoStream.OnControlClientTunnelData -= new Action<byte[]>(this.OnTunnelData);
    }

    /// <summary>
    /// Each pass of the outer loop is one connection attempt. An exception inside a pass is
    /// swallowed, and the finally block always sends Disconnect and then Close, with 100 ms pauses,
    /// before the next attempt.
    /// </summary>
    private void RunLoop()
    {
        try
        {
            while (true)
            {
                isStreaming = false;
                localAddress = IPAddress.Any;
                try
                {
                    try
                    {
                        // Polls every 100 ms until manage buttons are shown; a return from here
                        // still runs the teardown in finally.
                        while (!FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.ShowManageButtons)
                        {
                            Thread.Sleep(100);
                            if (GlobalObjects.ForceClosing | this.stopRequested)
                            {
                                return;
                            }
                        }
                        this.clientInfo.VersionLower = 0;
                        this.clientInfo.VersionUpper = 12;
                        this.clientInfo.VersionBuild = 96;
                        this.clientInfo.Platform = StringTable.ctw(-1219229133);
                        this.clientInfo.guid = GlobalObjects.topSettings.ControlGuid;
                        this.clientInfo.IsAndroid = false;
                        this.clientInfo.IsMMDdevice = false;
                        this.clientInfo.IsConfConnectDevice = true;
                        if (GlobalObjects.ForceClosing | this.stopRequested)
                        {
                            return;
                        }

                        // Handshake order: open the tunnel, send ClientInfo (serialized, then
                        // passed through EncryptCompress), then ParticipantInfo as plain UTF-8
                        // text. Starting lastReceived here gives the server 5 seconds to deliver
                        // its first complete message.
                        DateTime lastReceived = DateTime.Now;
                        FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddUIcontrolTunnelCommand(new byte[0], EnumTunnelCommands.Open);
                        byte[] serialized = Serialization.SerializeObject<ClientInfo>(this.clientInfo);
                        byte[] packet = this.BuildPacket(EnumServerCommandType.ClientInfo, 0, Chart.Instance.EncryptCompress(serialized, (byte)0));
                        FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddUIcontrolTunnelCommand(packet, EnumTunnelCommands.Data);
                        byte[] participantBytes = Encoding.UTF8.GetBytes(string.Format(StringTable.ctw(-1219229127), FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.myIdentity.participant.ParticipantData));
                        packet = this.BuildPacket(EnumServerCommandType.ParticipantInfo, 0, participantBytes);
                        FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddUIcontrolTunnelCommand(packet, EnumTunnelCommands.Data);
                        isStreaming = true;

                        // Parser state: expected is how many buffered bytes the next step needs,
                        // 12 for a header or the payload length while readingPayload is true;
                        // command, argument and payloadLength hold the last header read.
                        bool readingPayload = false;
                        int expected = 12;
                        byte[] header = new byte[12];
                        EnumServerCommandType command = EnumServerCommandType.IconObjects;
                        int argument = 0;
                        int payloadLength = 0;
                        // Starting at -1 guarantees a ping on the first pass, because Second is
                        // never -1.
                        int lastSecond = -1;
                        // Each connection starts with an empty buffer and cleared pause and close
                        // flags, so bytes left from an earlier connection are never parsed.
                        this.receiveBuffer.Position = 0L;
                        this.receiveBuffer.SetLength(0L);
                        this.paused = false;
                        this.tunnelClosed = false;

                        while (true)
                        {
                            this.wakeSignal.WaitOne(25);
                            DateTime now = DateTime.Now;
                            if (GlobalObjects.ForceClosing | this.stopRequested)
                            {
                                return;
                            }
                            if (this.tunnelClosed)
                            {
                                break;
                            }
                            // lastReceived only advances when a full message is dispatched, so 5
                            // seconds without a complete message ends the connection.
                            if ((now - lastReceived).TotalSeconds > 5d)
                            {
                                break;
                            }
                            if (this.paused || !FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.ShowManageButtons)
                            {
                                break;
                            }

                            // Queued touches are always removed. One is sent only when no dialog
                            // is busy, more than 500 ms have passed since
                            // UIbusyNoMouseAlowedStamp, and ServerDialogs.elb is null; otherwise
                            // it is dropped.
                            lock (touchQueue)
                            {
                                while (touchQueue.Count > 0)
                                {
                                    if (!GalmeTo.GlobalObjects.DialogBusy && (DateTime.Now - GalmeTo.GlobalObjects.UIbusyNoMouseAlowedStamp).TotalMilliseconds > 500d)
                                    {
                                        // Coordinates travel in Width and Height, and the touch
                                        // method in type.
                                        this.clientInfo.Width = touchQueue[0].X;
                                        this.clientInfo.Height = touchQueue[0].Y;
                                        this.clientInfo.type = (int)touchQueue[0].touchMethod;
                                        serialized = Serialization.SerializeObject<ClientInfo>(this.clientInfo);
                                        packet = this.BuildPacket(EnumServerCommandType.TouchEvent, 0, Chart.Instance.EncryptCompress(serialized, (byte)0));
                                        if (GalmeTo.GlobalObjects.ServerDialogs.elb == null)
                                        {
                                            FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddUIcontrolTunnelCommand(packet, EnumTunnelCommands.Data);
                                        }
                                    }
                                    touchQueue.RemoveAt(0);
                                }
                            }

                            // Each flag is cleared before its packet is built, so if another
                            // thread sets it again during the send, it is sent on the next pass.
                            if (sendText)
                            {
                                sendText = false;
                                byte[] textBytes = Encoding.UTF8.GetBytes(pendingText);
                                packet = this.BuildPacket(EnumServerCommandType.TextInput, pendingTextId, Chart.Instance.EncryptCompress(textBytes, (byte)0));
                                FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddUIcontrolTunnelCommand(packet, EnumTunnelCommands.Data);
                            }
                            if (sendExcel)
                            {
                                sendExcel = false;
                                byte[] excelBytes = Chart.Instance.EncryptCompress(Serialization.SerializeObject<ExcelImportClass>(excelData), (byte)0);
                                packet = this.BuildPacket(EnumServerCommandType.ExcelImport, excelSheetId, excelBytes);
                                FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddUIcontrolTunnelCommand(packet, EnumTunnelCommands.Data);
                                excelData = new ExcelImportClass();
                            }
                            if (sendAck)
                            {
                                sendAck = false;
                                FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddUIcontrolTunnelCommand(this.BuildHeader(EnumServerCommandType.Acknowledge, 0, 0), EnumTunnelCommands.Data);
                            }
                            // Sends a Ping whenever the wall-clock second changes, which is about
                            // once a second at 25 ms per pass.
                            if (DateTime.Now.Second != lastSecond)
                            {
                                lastSecond = DateTime.Now.Second;
                                FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddUIcontrolTunnelCommand(this.BuildHeader(EnumServerCommandType.Ping, 0, 0), EnumTunnelCommands.Data);
                            }

                            // The lock is needed because OnTunnelData appends on another thread.
                            // Here Position equals the number of buffered bytes; once that reaches
                            // expected, the buffer is rewound and read from the start.
                            lock (this.receiveBuffer)
                            {
                                if (this.receiveBuffer.Position >= expected)
                                {
                                    long written = this.receiveBuffer.Position;
                                    this.receiveBuffer.Position = 0L;
                                    // With a zero payload length, readingPayload stays false and
                                    // the message is dispatched at once with an empty payload.
                                    if (!readingPayload)
                                    {
                                        this.receiveBuffer.Read(header, 0, 12);
                                        command = (EnumServerCommandType)BitConverter.ToInt32(header, 0);
                                        argument = BitConverter.ToInt32(header, 4);
                                        payloadLength = BitConverter.ToInt32(header, 8);
                                        if (payloadLength > 0)
                                        {
                                            readingPayload = true;
                                            expected = payloadLength;
                                        }
                                    }
                                    // Example: 12 header bytes plus 30 bytes of a 50-byte payload
                                    // are buffered. The header is read and expected becomes 50,
                                    // but 42 - 12 = 30 < 50, so nothing is dispatched. The 30
                                    // bytes are kept, and a later pass with at least 50 bytes
                                    // skips the header read and takes the payload.
                                    if (!readingPayload || written - this.receiveBuffer.Position >= expected)
                                    {
                                        expected = 12;
                                        readingPayload = false;
                                        byte[] payload = new byte[payloadLength];
                                        this.receiveBuffer.Read(payload, 0, payloadLength);
                                        bool disconnect = false;
                                        switch (command)
                                        {
                                            // Opens the server text dialog only if no dialog is
                                            // busy and more than 1000 ms have passed since
                                            // UIbusyNoMouseAlowedStamp; otherwise the request is
                                            // dropped. DialogBusy is set before ele is called, so
                                            // a second request cannot open another dialog
                                            // meanwhile.
                                            case EnumServerCommandType.TextInput:
                                            case EnumServerCommandType.TextInputMultiline:
                                                if (!GalmeTo.GlobalObjects.DialogBusy && (DateTime.Now - GalmeTo.GlobalObjects.UIbusyNoMouseAlowedStamp).TotalMilliseconds > 1000d)
                                                {
                                                    bool multiline = command == EnumServerCommandType.TextInputMultiline;
                                                    string text = Encoding.UTF8.GetString(payload);
                                                    int id = argument;
                                                    GalmeTo.GlobalObjects.DialogBusy = true;
                                                    GalmeTo.GlobalObjects.ServerDialogs.ele(text, id, multiline);
                                                }
                                                break;
                                            // Same busy and 1000 ms gate as text input; the header
                                            // argument carries the sheet id passed to elj.
                                            case EnumServerCommandType.ExcelImport:
                                                if (!GalmeTo.GlobalObjects.DialogBusy && (DateTime.Now - GalmeTo.GlobalObjects.UIbusyNoMouseAlowedStamp).TotalMilliseconds > 1000d)
                                                {
                                                    GalmeTo.GlobalObjects.DialogBusy = true;
                                                    int sheetId = argument;
                                                    GalmeTo.GlobalObjects.ServerDialogs.elj(sheetId, string.Empty);
                                                }
                                                break;
                                            case EnumServerCommandType.BusyState:
                                                // A non-zero first payload byte turns on the
                                                // application-wide wait cursor; teardown always
                                                // turns it off again.
                                                Application.UseWaitCursor = payload[0] > 0;
                                                break;
                                            // The flag ends the inner loop after lastReceived is
                                            // updated, which leads to teardown and a reconnect.
                                            case EnumServerCommandType.Disconnect:
                                                disconnect = true;
                                                break;
                                            // The payload holds four 16-bit values in BitConverter
                                            // byte order, X, Y, Width and Height (8 bytes),
                                            // applied as the shared window's content region when
                                            // that window exists.
                                            case EnumServerCommandType.SetArea:
                                                {
                                                    int offset = 0;
                                                    Rectangle area = default(Rectangle);
                                                    area.X = BitConverter.ToInt16(payload, offset);
                                                    offset += 2;
                                                    area.Y = BitConverter.ToInt16(payload, offset);
                                                    offset += 2;
                                                    area.Width = BitConverter.ToInt16(payload, offset);
                                                    offset += 2;
                                                    area.Height = BitConverter.ToInt16(payload, offset);
                                                    if (FormEasyConfConnect.main.sharedWindow != null)
                                                    {
                                                        FormEasyConfConnect.main.sharedWindow.ContentRegion = new SharpDX.Rectangle(area.X, area.Y, area.Width, area.Height);
                                                    }
                                                    break;
                                                }
                                            // The first entry with a non-zero W gives the area, or
                                            // Rectangle.Empty if there is none. Handlers run on
                                            // this loop thread.
                                            case EnumServerCommandType.BrowserSettings:
                                                {
                                                    List<ApiBrowserSettings> settingsList = Serialization.DeserializeObject<List<ApiBrowserSettings>>(payload);
                                                    ApiBrowserSettings settings = settingsList.Find((ApiBrowserSettings s) => s.W != 0);
                                                    Rectangle area;
                                                    if (settings == null)
                                                    {
                                                        area = Rectangle.Empty;
                                                    }
                                                    else
                                                    {
                                                        area = new Rectangle(settings.X, settings.Y, settings.W, settings.H);
                                                    }
                                                    this.secondAreaChanged?.Invoke(area);
                                                    break;
                                                }
                                            case EnumServerCommandType.FileList:
                                                Serialization.DeserializeObject<string[]>(payload);
                                                break;
                                            // Unlike the other messages, this payload is
                                            // decompressed before it is deserialized; the clear
                                            // and refill run under the list's lock so that lock
                                            // holders never see a partial list.
                                            case EnumServerCommandType.IconObjects:
                                                lock (iconObjects)
                                                {
                                                    List<ClassSimplifiedIconObjectBase> received = Serialization.DeserializeObject<List<ClassSimplifiedIconObjectBase>>(Chart.Instance.Decompress(payload));
                                                    iconObjects.Clear();
                                                    foreach (ClassSimplifiedIconObjectBase item in received)
                                                    {
                                                        iconObjects.Add(item);
                                                    }
                                                }
                                                break;
                                            // The payload is stored as cursor data and CursorDirty
                                            // is set, both under CursorLock so the two change
                                            // together.
                                            case EnumServerCommandType.ImageData:
                                                if (FormEasyConfConnect.main.sharedWindow != null)
                                                {
                                                    lock (FormEasyConfConnect.main.sharedWindow.CursorLock)
                                                    {
                                                        FormEasyConfConnect.main.sharedWindow.CursorData = payload;
                                                        FormEasyConfConnect.main.sharedWindow.CursorDirty = true;
                                                    }
                                                }
                                                break;
                                            // Both frame messages are acknowledged even when no
                                            // shared window exists.
                                            case EnumServerCommandType.FrameData:
                                                FormEasyConfConnect.main.sharedWindow?.LoadFrameBitmap(payload, false);
                                                FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddUIcontrolTunnelCommand(this.BuildHeader(EnumServerCommandType.Acknowledge, 0, 0), EnumTunnelCommands.Data);
                                                break;
                                            case EnumServerCommandType.FrameUpdate:
                                                FormEasyConfConnect.main?.sharedWindow?.ApplyPartialFrame(payload);
                                                FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddUIcontrolTunnelCommand(this.BuildHeader(EnumServerCommandType.Acknowledge, 0, 0), EnumTunnelCommands.Data);
                                                break;
                                        }
                                        payload = null;
                                        // This is the only place lastReceived moves, which drives
                                        // the 5-second timeout above.
                                        lastReceived = now;
                                        if (disconnect)
                                        {
                                            break;
                                        }
                                    }
                                    // At most one header and one message are handled per pass.
                                    // Unread bytes are copied to the front of a truncated buffer,
                                    // which leaves Position at their end, ready for OnTunnelData
                                    // to append after them.
                                    long remaining = this.receiveBuffer.Length - this.receiveBuffer.Position;
                                    if (remaining > 0L)
                                    {
                                        byte[] rest = new byte[remaining];
                                        this.receiveBuffer.Read(rest, 0, (int)remaining);
                                        this.receiveBuffer.Position = 0L;
                                        this.receiveBuffer.SetLength(0L);
                                        this.receiveBuffer.Write(rest, 0, (int)remaining);
                                    }
                                    else
                                    {
                                        this.receiveBuffer.Position = 0L;
                                        this.receiveBuffer.SetLength(0L);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                finally
                {
                    // Teardown runs on every exit from the try, including returns. It sends
                    // Disconnect and then Close with 100 ms gaps, and clears isStreaming and the
                    // wait cursor.
                    FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddUIcontrolTunnelCommand(this.BuildHeader(EnumServerCommandType.Disconnect, 0, 0), EnumTunnelCommands.Data);
                    Thread.Sleep(100);
                    FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddUIcontrolTunnelCommand(new byte[0], EnumTunnelCommands.Close);
                    Thread.Sleep(100);
                    isStreaming = false;
                    Application.UseWaitCursor = false;
                    Thread.Sleep(100);
                }
                // Only ForceClosing ends the outer loop here; a stop request has already returned
                // inside the try.
                if (GlobalObjects.ForceClosing)
                {
                    return;
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Writes command, argument and length as three 32-bit little-endian integers, the layout the
    /// parser reads with BitConverter on little-endian machines. For example, a length of 300
    /// becomes bytes 2C 01 00 00.
    /// </summary>
    private byte[] BuildHeader(EnumServerCommandType command, int argument, int length)
    {
        int value = (int)command;
        byte[] header = new byte[12];
        header[0] = (byte)value;
        header[1] = (byte)(value >> 8);
        header[2] = (byte)(value >> 16);
        header[3] = (byte)(value >> 24);
        header[4] = (byte)argument;
        header[5] = (byte)(argument >> 8);
        header[6] = (byte)(argument >> 16);
        header[7] = (byte)(argument >> 24);
        header[8] = (byte)length;
        header[9] = (byte)(length >> 8);
        header[10] = (byte)(length >> 16);
        header[11] = (byte)(length >> 24);
        return header;
    }

    /// <summary>
    /// Prefixes the payload with a header whose length field is the payload size; an empty payload
    /// gives a bare 12-byte packet.
    /// </summary>
    private byte[] BuildPacket(EnumServerCommandType command, int argument, byte[] payload)
    {
        byte[] header = this.BuildHeader(command, argument, payload.Length);
        byte[] packet = new byte[payload.Length + 12];
        Array.Copy(header, 0, packet, 0, 12);
        Array.Copy(payload, 0, packet, 12, payload.Length);
        return packet;
    }
}
