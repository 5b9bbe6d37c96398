/*
 * Runs a load test from a WinForms window. LoadSessions reads sorted account and video files from
 * GlobalObjects.ManualTestPath and opens one ConnectionSession per account, up to the feed count,
 * all held in the static Sessions list. Once OnApproved fires, each session runs a background
 * thread that cuts its video bytes at 0,0,0,1 markers and sends the pieces in a loop. Changing the
 * feed count trims or extends Sessions, and Apply terminates them all. Closing the form sets
 * GlobalObjects.ForceClosing, which every send loop polls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using EasyConfConnectLibV2.Net;
using EasyConfConnectLibV2.Net.Models;
using GlobalSharedDataLib;
using GlobalSharedDataLib.GalmeTo.Models;
using NameSpaceSynopticEditor;
using EasyConfConnectLibV2;
using System.Drawing;
using System.Threading;
using GlobalSharedDataLib.Net.Encryption;
using GlobalSharedDataLib.Net.Utilities;
using System.IO;

public sealed class StreamTestForm : Form
{
    #region Imports
    internal static StreamTestForm Instance;
    #endregion

    #region Vars
    Label starLabel;
    RichTextBox logTextBox;
    Button clearButton;
    NumericUpDown startIndexInput;
    Label startIndexLabel;
    Label feedCountLabel;
    NumericUpDown feedCountInput;
    Button applyButton;
    Label maxVideoLabel;
    NumericUpDown maxVideoInput;
    Button clearWindowsButton;
    Button toggleMicButton;
    Button softDisconnectButton;
    Button disconnectButton;
    Label normalDisconnectLabel;
    NumericUpDown normalDisconnectInput;
    Label softDisconnectLabel;
    NumericUpDown softDisconnectInput;

    /// <summary>
    /// Guards the one-time directory scan in LoadSessions. Later calls reuse accountFiles and
    /// videoFiles even if the folder's contents change.
    /// </summary>
    internal bool FilesLoaded = false;
    List<string> accountFiles = new List<string>();
    List<string> videoFiles = new List<string>();
    bool logCleared = false;
    int videoFileIndex = 0;
    bool randomMicEnabled = false;
    Random random = new Random();
    IContainer components = null;
    internal static List<ConnectionSession> Sessions = new List<ConnectionSession>();
    #endregion

    #region Main
    public StreamTestForm()
    {
        Instance = this;
        InitializeComponent();
        Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        FormClosing += StreamTestForm_FormClosing;
    }
    #endregion

    #region Private
    /// <summary>
    /// Adds sessions until Sessions.Count reaches the feed count, capped at the number of account
    /// files. The account is offset by the start index: with start index 1, feed count 3 and no
    /// sessions, accounts 0 to 2 load; with start index 5 and two sessions running, loading resumes
    /// at account 6. Video files are assigned from Sessions.Count and wrap to 0.
    /// </summary>
    void LoadSessions()
    {
        string testPath = GlobalObjects.ManualTestPath.Trim();
        if (testPath != string.Empty && Directory.Exists(testPath))
        {
            try
            {
                if (!FilesLoaded)
                {
                    FilesLoaded = true;
                    string[] accountPaths = Directory.GetFiles(testPath, $"1_*.admeet");
                    string[] videoPaths = Directory.GetFiles(testPath, $"?_*.cheese");
                    foreach (string path in accountPaths)
                    {
                        accountFiles.Add(path);
                    }
                    foreach (string path in videoPaths)
                    {
                        videoFiles.Add(path);
                    }
                    accountFiles.Sort((x, y) => x.CompareTo(y));
                    videoFiles.Sort((x, y) => x.CompareTo(y));
                }
                int fileIndex = (int)startIndexInput.Value - 1 + Sessions.Count;
                int limit = (int)feedCountInput.Value;
                if (limit > accountFiles.Count)
                {
                    limit = accountFiles.Count;
                }
                videoFileIndex = Sessions.Count;
                for (int i = Sessions.Count; i < limit; i++)
                {
                    try
                    {
                        if (videoFileIndex >= videoFiles.Count)
                        {
                            videoFileIndex = 0;
                        }
                        // The file index, padded to three digits, is spliced into a fixed GUID
                        // text, so an account file keeps the same SystemID at the same sorted
                        // position. An index of 1000 or more adds a digit, Guid.Parse throws, and
                        // the catch below skips that file.
                        string systemId = $"9beff5ff-8594-4f14-a83f-156c0000{fileIndex:000}4";
                        byte[] data = File.ReadAllBytes(accountFiles[fileIndex]);
                        // Decryption and deserialization failures also land in the catch below,
                        // which advances fileIndex without adding a session.
                        HomeUserAccountData accountData = Serialization.DeserializeObject<HomeUserAccountData>(Chart.Instance.DeCryptDecrompress(data, 2));
                        byte[] videoData = null;
                        // A missing or unreadable video leaves videoData null. The session still
                        // connects, and its send loop idles while the buffer is null.
                        try
                        {
                            if (videoFiles.Count > videoFileIndex)
                            {
                                videoData = File.ReadAllBytes(videoFiles[videoFileIndex]);
                            }
                        }
                        catch { }
                        ConnectionSession session = new ConnectionSession(accountData, videoData, Guid.Parse(systemId));
                        Sessions.Add(session);
                        session.Connect();
                        Thread.Sleep(100);
                        videoFileIndex++;
                        fileIndex++;
                        if (fileIndex >= accountFiles.Count)
                        {
                            break;
                        }
                    }
                    catch
                    {
                        fileIndex++;
                        if (fileIndex >= accountFiles.Count)
                        {
                            break;
                        }
                    }
                }
            }
            catch { }
        }
    }
    /// <summary>
    /// Sets the flag that every send loop checks each 50 ms, then blocks for a second so running
    /// loops can see it.
    /// </summary>
    void StreamTestForm_FormClosing(object sender, FormClosingEventArgs e)
    {
        GlobalObjects.ForceClosing = true;
        Thread.Sleep(1000);
    }
    void StreamTestForm_Load(object sender, EventArgs e)
    {
        // Replaces any previous settings object with a fresh one that has fixed version numbers
        // and at least eight audio input and eight audio output entries.
        GlobalObjects.topSettings = new TopSettings();
        GlobalObjects.topSettings.VersionUpper = 12;
        GlobalObjects.topSettings.VersionLower = 0;
        GlobalObjects.topSettings.VersionBuild = 96;
        while (GlobalObjects.topSettings.applicationSettings.audioInputs.Count < 8)
        {
            GlobalObjects.topSettings.applicationSettings.audioInputs.Add(new AudioInputs());
        }
        while (GlobalObjects.topSettings.applicationSettings.audioOutputs.Count < 8)
        {
            GlobalObjects.topSettings.applicationSettings.audioOutputs.Add(new AudioOutputs());
        }
    }
    /// <summary>
    /// Every excess session is flagged StopAllThreads before any is disconnected. They are then
    /// removed from the end so that lower indices stay valid: 50 running with feed count 45 removes
    /// 49 down to 45. LoadSessions adds sessions only if the count rose.
    /// </summary>
    void ApplySessionCount()
    {
        int limit = (int)feedCountInput.Value;
        for (int i = Sessions.Count - 1; i >= limit; i--)
        {
            Sessions[i].Connection.StreamChannel.StopAllThreads = true;
        }
        for (int i = Sessions.Count - 1; i >= limit; i--)
        {
            Sessions[i].Disconnect();
            Sessions.RemoveAt(i);
        }
        LoadSessions();
    }
    /// <summary>
    /// Worker threads can call this: it re-posts itself to the UI thread with BeginInvoke and
    /// returns without waiting. Once the text passes 10,000 characters, the oldest 1,000 are
    /// dropped before the new line is appended.
    /// </summary>
    internal void AppendLog(string text)
    {
        if (InvokeRequired)
        {
            BeginInvoke(new AppendLogHandler(AppendLog), new object[] { text });
        }
        else
        {
            string current = logTextBox.Text;
            if (current.Length > 10000)
            {
                current = current.Remove(0, 1000);
            }
            text += Environment.NewLine;
            logTextBox.Text = current + text;
        }
    }
    void clearButton_Click(object sender, EventArgs e)
    {
        logTextBox.Clear();
        logCleared = true;
    }
    void applyButton_Click(object sender, EventArgs e)
    {
        if (Sessions != null)
        {
            foreach (ConnectionSession session in Sessions)
            {
                session.Terminate();
            }
        }
        Sessions.Clear();
        startIndexInput.Enabled = true;
    }
    void feedCountInput_ValueChanged(object sender, EventArgs e)
    {
        startIndexInput.Enabled = false;
        ApplySessionCount();
    }
    void maxVideoInput_ValueChanged(object sender, EventArgs e)
    {
        ReceiveStreamClass.MaxDummyVideos = (int)maxVideoInput.Value;
    }
    void clearWindowsButton_Click(object sender, EventArgs e)
    {
        logTextBox.Clear();
    }
    void toggleMicButton_Click(object sender, EventArgs e)
    {
        randomMicEnabled = !randomMicEnabled;
        if (randomMicEnabled)
        {
            toggleMicButton.BackColor = System.Drawing.Color.Red;
        }
        else
        {
            toggleMicButton.BackColor = System.Drawing.Color.Gray;
        }
    }
    void softDisconnectButton_Click(object sender, EventArgs e)
    {
        int idx;
        try
        {
            // Random.Next excludes its upper bound, so feed count 50 gives an index from 0 to 48.
            // An index at or past Sessions.Count does nothing. A feed count of 0 makes Next throw,
            // and the empty catch absorbs that.
            idx = random.Next(0, (int)feedCountInput.Value - 1);
            if (idx < Sessions.Count)
            {
                bool playing = Sessions[idx].Connection.CurrentParticipant.MicrophoneStatus != GlobalSharedDataLib.GalmeTo.Models.Enums.RequestStatus.NotWorking;
                if (playing)
                {
                    Sessions[idx].Connection.UnrequestMicrophone();
                }
                else
                {
                    Sessions[idx].Connection.RequestMicrophone();
                }
            }
        }
        catch { }
    }
    void disconnectButton_Click(object sender, EventArgs e)
    {
        if (Sessions.Count == 0)
        {
            return;
        }
        // Only raises a flag on one random session's StreamChannel; this method disconnects
        // nothing itself.
        int idx = random.Next(0, Sessions.Count);
        Sessions[idx].Connection.StreamChannel.SingleDisconnectThisConnection = true;
    }
    void normalDisconnectInput_ValueChanged(object sender, EventArgs e)
    {
        ReceiveStreamClass.DummyNormalDisconnectSeconds = (int)normalDisconnectInput.Value;
    }
    void softDisconnectInput_ValueChanged(object sender, EventArgs e)
    {
        ReceiveStreamClass.DummySoftDisconnectSeconds = (int)softDisconnectInput.Value;
    }
    #endregion

    #region Enclosures
    /// <summary>
    /// One simulated participant. It owns its EasyConfConnectLib, the account it joins with, the
    /// video bytes it streams and the thread that streams them.
    /// </summary>
    internal sealed class ConnectionSession
    {
        #region Vars
        Guid systemId;
        Thread sendThread = null;
        bool stopRequested = false;
        internal EasyConfConnectLib Connection;
        internal HomeUserAccountData AccountData;
        internal byte[] VideoBuffer;
        internal bool IsReady = false;

        /// <summary>
        /// Scan state kept across SendLoop ticks. packetStart is where the next unsent chunk
        /// begins, and scanIndex is the next position tested for a marker. Starting at 1 means a
        /// marker at offset 0 is never tested, so the first chunk can't be empty.
        /// </summary>
        int packetStart = 0;
        int scanIndex = 1;
        #endregion

        #region Main

        internal ConnectionSession(HomeUserAccountData accountData, byte[] videoBuffer, Guid systemId)
        {
            AccountData = accountData;
            VideoBuffer = videoBuffer;
            this.systemId = systemId;
        }
        #endregion

        #region Private
        /// <summary>
        /// Every approval sets IsReady, but a thread starts only when none is running. SendLoop
        /// clears sendThread on exit, so a later approval can start a new thread.
        /// </summary>
        void StartSending()
        {
            IsReady = true;
            if (sendThread == null)
            {
                sendThread = new Thread(SendLoop);
                sendThread.IsBackground = true;
                sendThread.Start();
            }
        }
        /// <summary>
        /// Each 50 ms tick sends at most one chunk, and only while the participant is present.
        /// Example with a 200-byte buffer and markers at 60 and 90: one tick sends bytes 0 to 59.
        /// On the next tick, the marker at 90 gives only 30 bytes, which is not over 50, so the
        /// scan reaches 196 and bytes 60 to 195 go out as the remainder.
        /// </summary>
        void SendLoop()
        {
            try
            {
                while (true)
                {
                    if (stopRequested || GlobalObjects.ForceClosing)
                    {
                        break;
                    }
                    Thread.Sleep(50);
                    if (Connection?.StreamChannel?.myIdentity?.participant?.ParticipantData == null)
                    {
                        continue;
                    }
                    if (!Connection.StreamChannel.myIdentity.participant.ParticipantData.Present)
                    {
                        continue;
                    }
                    if (VideoBuffer == null || VideoBuffer.Length <= 4)
                    {
                        packetStart = 0;
                        scanIndex = 1;
                        continue;
                    }
                    while (scanIndex + 4 < VideoBuffer.Length)
                    {
                        if (VideoBuffer[scanIndex] == 0 && VideoBuffer[scanIndex + 1] == 0 && VideoBuffer[scanIndex + 2] == 0 && VideoBuffer[scanIndex + 3] == 1)
                        {
                            byte[] packet = new byte[scanIndex - packetStart];
                            if (packet.Length > 50)
                            {
                                Array.Copy(VideoBuffer, packetStart, packet, 0, packet.Length);
                                packetStart = scanIndex;
                                Connection.SendVideoPacket(PacketAndStamp.CreateTimeStamp(), packet, false);
                                // Leaving the scan after one send limits output to one chunk per
                                // tick. scanIndex stays on the marker, which becomes the first
                                // bytes of the next chunk.
                                break;
                            }
                        }
                        scanIndex++;
                    }
                    // A position still inside the buffer means a chunk was just sent. Otherwise
                    // the scan has reached the last four bytes, which the remainder doesn't
                    // include, and scanning restarts at the buffer start.
                    if (scanIndex + 4 < VideoBuffer.Length)
                    {
                        continue;
                    }
                    byte[] remainder = new byte[scanIndex - packetStart];
                    Array.Copy(VideoBuffer, packetStart, remainder, 0, remainder.Length);
                    Connection.SendVideoPacket(PacketAndStamp.CreateTimeStamp(), remainder, false);
                    packetStart = 0;
                    scanIndex = 1;
                }
            }
            catch { }
            finally
            {
                // Cleared on every exit, including an exception that ends the loop, so
                // StartSending can create a fresh thread.
                sendThread = null;
            }
        }
        #endregion

        #region Internal
        /// <summary>
        /// The connection object is built once and reused by later calls, so OnApproved is attached
        /// once per object. After Disconnect it is null, and a new one is created.
        /// </summary>
        internal void Connect()
        {
            stopRequested = false;
            if (Connection == null)
            {
                Connection = new EasyConfConnectLib(GlobalSharedDataLib.GalmeTo.Models.Enums.ClientDeviceApp.SuperSlim, new TopSettings { InstantJoin = true }, false);
                Connection.SystemID = systemId;
                Connection.OnApproved += new Action(StartSending);
            }
            Connection.Connect(AccountData);
        }
        /// <summary>
        /// stopRequested makes SendLoop exit within one 50 ms tick. While Connection is null,
        /// SendLoop's null-conditional check skips ticks.
        /// </summary>
        internal void Disconnect()
        {
            stopRequested = true;

            if (Connection != null)
            {
                Connection.Dispose();
            }
            Connection = null;
            IsReady = false;
        }
        internal void Terminate()
        {
            Disconnect();
        }
        #endregion
    }

    internal delegate void AppendLogHandler(string text);
    #endregion

    /// <summary>
    /// Each Value is assigned before its ValueChanged handler is attached. The defaults (start
    /// index 1, feed count 50, max video 100) therefore don't run ApplySessionCount or write
    /// MaxDummyVideos at startup.
    /// </summary>
    private void InitializeComponent()
    {
        this.starLabel = new System.Windows.Forms.Label();
        this.logTextBox = new System.Windows.Forms.RichTextBox();
        this.clearButton = new System.Windows.Forms.Button();
        this.startIndexInput = new System.Windows.Forms.NumericUpDown();
        this.startIndexLabel = new System.Windows.Forms.Label();
        this.feedCountLabel = new System.Windows.Forms.Label();
        this.feedCountInput = new System.Windows.Forms.NumericUpDown();
        this.applyButton = new System.Windows.Forms.Button();
        this.maxVideoLabel = new System.Windows.Forms.Label();
        this.maxVideoInput = new System.Windows.Forms.NumericUpDown();
        this.clearWindowsButton = new System.Windows.Forms.Button();
        this.toggleMicButton = new System.Windows.Forms.Button();
        this.softDisconnectButton = new System.Windows.Forms.Button();
        this.disconnectButton = new System.Windows.Forms.Button();
        this.normalDisconnectLabel = new System.Windows.Forms.Label();
        this.normalDisconnectInput = new System.Windows.Forms.NumericUpDown();
        this.softDisconnectLabel = new System.Windows.Forms.Label();
        this.softDisconnectInput = new System.Windows.Forms.NumericUpDown();
        ((System.ComponentModel.ISupportInitialize)(this.startIndexInput)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.feedCountInput)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.maxVideoInput)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.normalDisconnectInput)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.softDisconnectInput)).BeginInit();
        this.SuspendLayout();
        // 
        // starLabel
        // 
        this.starLabel.AutoSize = true;
        this.starLabel.Location = new System.Drawing.Point(215, 69);
        this.starLabel.Name = "starLabel";
        this.starLabel.Size = new System.Drawing.Size(10, 13);
        this.starLabel.TabIndex = 2;
        this.starLabel.Text = "*";
        // 
        // logTextBox
        // 
        this.logTextBox.Location = new System.Drawing.Point(12, 159);
        this.logTextBox.Name = "logTextBox";
        this.logTextBox.Size = new System.Drawing.Size(776, 279);
        this.logTextBox.TabIndex = 3;
        this.logTextBox.Text = "";
        // 
        // clearButton
        // 
        this.clearButton.Location = new System.Drawing.Point(698, 3);
        this.clearButton.Name = "clearButton";
        this.clearButton.Size = new System.Drawing.Size(90, 79);
        this.clearButton.TabIndex = 4;
        this.clearButton.Text = "Clear";
        this.clearButton.UseVisualStyleBackColor = true;
        this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
        // 
        // startIndexInput
        // 
        this.startIndexInput.Location = new System.Drawing.Point(17, 16);
        this.startIndexInput.Maximum = new decimal(new int[] {
        1000,
        0,
        0,
        0});
        this.startIndexInput.Name = "startIndexInput";
        this.startIndexInput.Size = new System.Drawing.Size(84, 20);
        this.startIndexInput.TabIndex = 6;
        this.startIndexInput.Value = new decimal(new int[] {
        1,
        0,
        0,
        0});
        this.startIndexInput.ValueChanged += new System.EventHandler((sender, e) => { });
        // 
        // startIndexLabel
        // 
        this.startIndexLabel.AutoSize = true;
        this.startIndexLabel.Location = new System.Drawing.Point(107, 23);
        this.startIndexLabel.Name = "startIndexLabel";
        this.startIndexLabel.Size = new System.Drawing.Size(115, 13);
        this.startIndexLabel.TabIndex = 7;
        this.startIndexLabel.Text = "Video ID Start Index";
        // 
        // feedCountLabel
        // 
        this.feedCountLabel.AutoSize = true;
        this.feedCountLabel.Location = new System.Drawing.Point(107, 49);
        this.feedCountLabel.Name = "feedCountLabel";
        this.feedCountLabel.Size = new System.Drawing.Size(43, 13);
        this.feedCountLabel.TabIndex = 9;
        this.feedCountLabel.Text = "Feeds #";
        // 
        // feedCountInput
        // 
        this.feedCountInput.Location = new System.Drawing.Point(17, 42);
        this.feedCountInput.Maximum = new decimal(new int[] {
        1000,
        0,
        0,
        0});
        this.feedCountInput.Name = "feedCountInput";
        this.feedCountInput.Size = new System.Drawing.Size(84, 20);
        this.feedCountInput.TabIndex = 8;
        this.feedCountInput.Value = new decimal(new int[] {
        50,
        0,
        0,
        0});
        this.feedCountInput.ValueChanged += new System.EventHandler(this.feedCountInput_ValueChanged);
        // 
        // applyButton
        // 
        this.applyButton.Location = new System.Drawing.Point(238, 34);
        this.applyButton.Name = "applyButton";
        this.applyButton.Size = new System.Drawing.Size(90, 33);
        this.applyButton.TabIndex = 10;
        this.applyButton.Text = "Apply";
        this.applyButton.UseVisualStyleBackColor = true;
        this.applyButton.Click += new System.EventHandler(this.applyButton_Click);
        // 
        // maxVideoLabel
        // 
        this.maxVideoLabel.AutoSize = true;
        this.maxVideoLabel.Location = new System.Drawing.Point(107, 76);
        this.maxVideoLabel.Name = "maxVideoLabel";
        this.maxVideoLabel.Size = new System.Drawing.Size(118, 13);
        this.maxVideoLabel.TabIndex = 12;
        this.maxVideoLabel.Text = "Max Video Connections";
        // 
        // maxVideoInput
        // 
        this.maxVideoInput.Location = new System.Drawing.Point(17, 69);
        this.maxVideoInput.Maximum = new decimal(new int[] {
        1000,
        0,
        0,
        0});
        this.maxVideoInput.Name = "maxVideoInput";
        this.maxVideoInput.Size = new System.Drawing.Size(84, 20);
        this.maxVideoInput.TabIndex = 11;
        this.maxVideoInput.Value = new decimal(new int[] {
        100,
        0,
        0,
        0});
        this.maxVideoInput.ValueChanged += new System.EventHandler(this.maxVideoInput_ValueChanged);
        // 
        // clearWindowsButton
        // 
        this.clearWindowsButton.Location = new System.Drawing.Point(17, 444);
        this.clearWindowsButton.Name = "clearWindowsButton";
        this.clearWindowsButton.Size = new System.Drawing.Size(90, 40);
        this.clearWindowsButton.TabIndex = 13;
        this.clearWindowsButton.Text = "Clear Windows";
        this.clearWindowsButton.UseVisualStyleBackColor = true;
        this.clearWindowsButton.Click += new System.EventHandler(this.clearWindowsButton_Click);
        // 
        // toggleMicButton
        // 
        this.toggleMicButton.Location = new System.Drawing.Point(352, 42);
        this.toggleMicButton.Name = "toggleMicButton";
        this.toggleMicButton.Size = new System.Drawing.Size(131, 33);
        this.toggleMicButton.TabIndex = 14;
        this.toggleMicButton.Text = "Toggle Rnd Mic";
        this.toggleMicButton.UseVisualStyleBackColor = true;
        this.toggleMicButton.Click += new System.EventHandler(this.toggleMicButton_Click);
        // 
        // softDisconnectButton
        // 
        this.softDisconnectButton.Location = new System.Drawing.Point(506, 42);
        this.softDisconnectButton.Name = "softDisconnectButton";
        this.softDisconnectButton.Size = new System.Drawing.Size(148, 33);
        this.softDisconnectButton.TabIndex = 15;
        this.softDisconnectButton.Text = "Rnd Single Soft Disconnect";
        this.softDisconnectButton.UseVisualStyleBackColor = true;
        this.softDisconnectButton.Click += new System.EventHandler(this.softDisconnectButton_Click);
        // 
        // disconnectButton
        // 
        this.disconnectButton.Location = new System.Drawing.Point(352, 3);
        this.disconnectButton.Name = "disconnectButton";
        this.disconnectButton.Size = new System.Drawing.Size(131, 33);
        this.disconnectButton.TabIndex = 16;
        this.disconnectButton.Text = "Disconnect All Video";
        this.disconnectButton.UseVisualStyleBackColor = true;
        this.disconnectButton.Click += new System.EventHandler(this.disconnectButton_Click);
        // 
        // normalDisconnectLabel
        // 
        this.normalDisconnectLabel.AutoSize = true;
        this.normalDisconnectLabel.Location = new System.Drawing.Point(107, 102);
        this.normalDisconnectLabel.Name = "normalDisconnectLabel";
        this.normalDisconnectLabel.Size = new System.Drawing.Size(189, 13);
        this.normalDisconnectLabel.TabIndex = 18;
        this.normalDisconnectLabel.Text = "Auto Normal Disconnect (Minute/Seconds)";
        // 
        // normalDisconnectInput
        // 
        this.normalDisconnectInput.Location = new System.Drawing.Point(17, 95);
        this.normalDisconnectInput.Maximum = new decimal(new int[] {
        1000,
        0,
        0,
        0});
        this.normalDisconnectInput.Name = "normalDisconnectInput";
        this.normalDisconnectInput.Size = new System.Drawing.Size(84, 20);
        this.normalDisconnectInput.TabIndex = 17;
        this.normalDisconnectInput.ValueChanged += new System.EventHandler(this.normalDisconnectInput_ValueChanged);
        // 
        // softDisconnectLabel
        // 
        this.softDisconnectLabel.AutoSize = true;
        this.softDisconnectLabel.Location = new System.Drawing.Point(442, 102);
        this.softDisconnectLabel.Name = "softDisconnectLabel";
        this.softDisconnectLabel.Size = new System.Drawing.Size(173, 13);
        this.softDisconnectLabel.TabIndex = 20;
        this.softDisconnectLabel.Text = "Auto Soft Disconnect (Seconds/Ms)";
        // 
        // softDisconnectInput
        // 
        this.softDisconnectInput.Location = new System.Drawing.Point(352, 95);
        this.softDisconnectInput.Maximum = new decimal(new int[] {
        1000,
        0,
        0,
        0});
        this.softDisconnectInput.Name = "softDisconnectInput";
        this.softDisconnectInput.Size = new System.Drawing.Size(84, 20);
        this.softDisconnectInput.TabIndex = 19;
        this.softDisconnectInput.ValueChanged += new System.EventHandler(this.softDisconnectInput_ValueChanged);
        // 
        // StreamTestForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(800, 483);
        this.Controls.Add(this.softDisconnectLabel);
        this.Controls.Add(this.softDisconnectInput);
        this.Controls.Add(this.normalDisconnectLabel);
        this.Controls.Add(this.normalDisconnectInput);
        this.Controls.Add(this.disconnectButton);
        this.Controls.Add(this.softDisconnectButton);
        this.Controls.Add(this.toggleMicButton);
        this.Controls.Add(this.clearWindowsButton);
        this.Controls.Add(this.maxVideoLabel);
        this.Controls.Add(this.maxVideoInput);
        this.Controls.Add(this.applyButton);
        this.Controls.Add(this.feedCountLabel);
        this.Controls.Add(this.feedCountInput);
        this.Controls.Add(this.startIndexLabel);
        this.Controls.Add(this.startIndexInput);
        this.Controls.Add(this.clearButton);
        this.Controls.Add(this.logTextBox);
        this.Controls.Add(this.starLabel);
        this.Name = "StreamTestForm";
        this.Text = "StreamTestForm";
        this.Load += new System.EventHandler(this.StreamTestForm_Load);
        ((System.ComponentModel.ISupportInitialize)(this.startIndexInput)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.feedCountInput)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.maxVideoInput)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.normalDisconnectInput)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.softDisconnectInput)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    /// <summary>
    /// Disposes the component container when one exists, then lets Form dispose its controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing
            && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
}
