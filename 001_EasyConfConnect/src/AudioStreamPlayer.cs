/*
 * Plays decoded network audio through a Windows output device and keeps each incoming stream's
 * latency bounded. A background thread started in the constructor tops up a 60 ms
 * BufferedWaveProvider in 10 ms blocks from ReadMixedBytes and plays it through WasapiOut. When
 * the microphone uses post-processing, each block is also passed to the microphone processor's
 * reverse stream. Each AudioChannel2 decodes Opus packets into a queue of AudioChunk objects,
 * shortens quiet chunks or drops old ones when the queue grows too long, and hands out fixed-size
 * blocks through DequeueSamples. RestartDevice always runs on the main form's thread, rebuilds the
 * output and clears every channel. Handler lists change through lock-free compare-and-swap loops.
 */
using EasyConfConnectLibV2.Net.Models;
using FragLabs.Audio.Codecs;
using GlobalSharedDataLib.GalmeTo.Models;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

public sealed partial class AudioStreamPlayer
{
    /// <summary>
    /// Shared by all players. Not used by the code in this class.
    /// </summary>
    public static object SharedLock = new object();
    /// <summary>
    /// While true, TrySmoothChunk does nothing in any channel, so latency is bounded only by
    /// dropping whole chunks.
    /// </summary>
    public static bool IsThrottled = false;
    /// <summary>
    /// While true, every DequeueSamples call empties that channel's queue before reading, so all
    /// channels stay silent.
    /// </summary>
    internal static bool ResetQueues = false;

    private AudioOutputs audioOutputs;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private VolumeChangedHandler volumeChanged;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private StateChangedHandler stateChanged;

    private IWavePlayer player;
    private BufferedWaveProvider waveBuffer;
    private AudioChannel2 presentationChannel;

    public int MaxBufferSamples;
    public int MinBufferSamples;

    private GCHandle processingHandle;
    /// <summary>
    /// Captured when the player is constructed. RestartDevice uses it to marshal device work onto
    /// the UI thread.
    /// </summary>
    private Form mainForm = EasyConfConnect.FormEasyConfConnect.main.mainDisplayView;
    public string StatusText = string.Empty;

    internal DateTime LastActivity = DateTime.MinValue;

    private object syncRoot = new object();
    /// <summary>
    /// Channels read this when creating their Opus decoders, so a change by RestartDevice rebuilds
    /// each decoder on its next packet.
    /// </summary>
    private int sampleRate = GlobalData.C_AUDIO_FREQUENCY_LOW;
    private MicrophoneCapture microphone = null;

    /// <summary>
    /// Copied from the endpoint in RestartDevice and refreshed by OnVolumeNotification.
    /// </summary>
    internal float MasterVolume = 0f;
    private double volumeLevel = 0d;
    internal bool IsMuted = false;
    internal MMDevice EndpointDevice = null;
    private List<AudioChannel2> channels = new List<AudioChannel2>();
    /// <summary>
    /// Starts true so the playback thread opens a device on its first pass.
    /// </summary>
    internal bool IsRestartNeeded = true;
    private byte[] processingBuffer = null;
    private AudioProcessor audioProcessor = null;

    public double ScaleFactorA = 1d;
    public double ScaleFactorB = 1d;
    public double ScaleFactorC = 1d;

    /// <summary>
    /// Only assigns fields, creates the presentation channel and starts the playback thread. The
    /// device is opened later by that thread. Any exception here is swallowed, which leaves the
    /// player without a thread.
    /// </summary>
    public AudioStreamPlayer(AudioOutputs outputs, MicrophoneCapture capture = null)
    {
        try
        {
            audioOutputs = outputs;
            microphone = capture;
            // Created with gain 80 and registered in channels like any other client, so it takes
            // part in whatever mixing reads the channel list.
            presentationChannel = CreateClient(80f, StringTable.Get(-1219219186));

            Thread th = new Thread(() =>
            {
                // The outer loop restarts the inner loop after any exception. The inner loop only
                // ends by returning on ForceClosing, and the finally block still runs on that
                // return.
                while (true)
                {
                    try
                    {
                        while (true)
                        {
                            // Polls roughly every 3 ms. The 60 ms buffer leaves enough slack for
                            // this.
                            Thread.Sleep(3);

                            if (EasyConfConnectLibV2.Net.Models.GlobalObjects.ForceClosing)
                                return;

                            // A disabled output only sleeps. It keeps the device as it is and does
                            // not touch the restart flags.
                            if (!audioOutputs.Enable)
                            {
                                Thread.Sleep(1000);
                                continue;
                            }

                            // LastActivity is refreshed whenever a read happens. If the device
                            // stops draining the buffer, the fill loop never runs, the timestamp
                            // goes stale, and after 3 s the device is reopened. The initial
                            // DateTime.MinValue also forces an open on the first pass.
                            TimeSpan idle = DateTime.Now - LastActivity;
                            if (idle.TotalSeconds > 3) IsRestartNeeded = true;

                            if (audioOutputs.DoRestartAudioDevice || IsRestartNeeded)
                            {
                                IsRestartNeeded = false;
                                audioOutputs.DoRestartAudioDevice = false;
                                LastActivity = DateTime.Now;
                                // Runs synchronously on the UI thread. waveBuffer may be null
                                // afterwards if opening failed, and the check below then sleeps
                                // 500 ms.
                                RestartDevice();
                                if (audioProcessor != null)
                                {
                                    audioProcessor.Release();
                                    audioProcessor = null;
                                }
                            }

                            if (waveBuffer != null && audioOutputs.Enable)
                            {
                                // Tops the output buffer up in 10 ms blocks of sampleRate / 100
                                // samples. At 48 kHz the 60 ms buffer is 5760 bytes, so adding
                                // stops once 4800 bytes are buffered.
                                while (waveBuffer.BufferedBytes < waveBuffer.BufferLength - sampleRate / 100 * 2)
                                {
                                    // A null result means nothing is available to mix. Marking
                                    // activity here keeps an idle but healthy device from being
                                    // restarted by the 3 s rule.
                                    byte[] samples = ReadMixedBytes(sampleRate / 100);

                                    if (samples == null)
                                    {
                                        LastActivity = DateTime.Now;
                                        break;
                                    }

                                    // An empty buffer means playback had run dry, so the block is
                                    // faded in from zero rather than starting abruptly.
                                    if (waveBuffer.BufferedBytes == 0)
                                        AudioChannel2.ApplyFade(ref samples);

                                    if (microphone != null && microphone.Input.UsesAudioPostProcessing)
                                    {
                                        // Holding the microphone's lock keeps its Processor from
                                        // being replaced or released while this call uses it.
                                        lock (microphone.SyncRoot)
                                        {
                                            if (microphone.Processor != null)
                                            {
                                                // The buffer is pinned so its address stays valid
                                                // for the native ProcessReverseStream call. It is
                                                // reallocated and re-pinned only when the block size
                                                // changes, for example after a sample-rate switch.
                                                if (processingBuffer == null || processingBuffer.Length != samples.Length)
                                                {
                                                    if (processingBuffer != null)
                                                        processingHandle.Free();
                                                    processingBuffer = new byte[samples.Length];
                                                    processingHandle = GCHandle.Alloc(processingBuffer, GCHandleType.Pinned);
                                                }

                                                bool silent = true;
                                                for (int i = 0; i < samples.Length; i++)
                                                {
                                                    if (samples[i] != 0)
                                                    {
                                                        silent = false;
                                                        break;
                                                    }
                                                }

                                                Buffer.BlockCopy(samples, 0, processingBuffer, 0, processingBuffer.Length);

                                                // In an all-zero block, setting every high byte to
                                                // 255 makes each 16-bit little-endian sample -256 in
                                                // the copy sent to the processor. The block that is
                                                // played stays silent.
                                                if (silent)
                                                {
                                                    for (int i = 1; i < samples.Length; i += 2)
                                                        processingBuffer[i] = 255;
                                                }

                                                microphone.Processor.ProcessReverseStream(processingHandle.AddrOfPinnedObject(), processingBuffer.Length);
                                            }
                                        }
                                    }

                                    // Checked again because RestartDevice on the UI thread can
                                    // null waveBuffer through CloseDevice while this loop runs.
                                    if (waveBuffer != null)
                                        waveBuffer.AddSamples(samples, 0, samples.Length);

                                    LastActivity = DateTime.Now;
                                }
                            }
                            else
                            {
                                Thread.Sleep(500);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        GalmeTo.GlobalObjects.utils.LogInstanceMessage("udp_client run asap - error " + "AudioPlaybackEngine - " + audioOutputs.Name + "\n" + ex.Message);
                        // After a failure, the thread waits 10 s in the catch, then 1 s more in
                        // finally, before the outer loop tries again.
                        Thread.Sleep(10000);
                    }
                    finally
                    {
                        if (audioProcessor != null)
                        {
                            audioProcessor.Release();
                            audioProcessor = null;
                        }
                        Thread.Sleep(1000);
                    }
                }
            });

            th.IsBackground = true;
            th.Start();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Presentation audio is dropped unless the output is enabled and includes presentation. Every
    /// presentation packet passes the same fixed byte to PacketAndStamp, so the channel's decoder
    /// is not rebuilt between packets unless the sample rate changes.
    /// </summary>
    internal void SendPresentationPacket(byte[] packet)
    {
        if (audioOutputs.Enable && audioOutputs.IncludePresentation)
        {
            presentationChannel.DecodePacket(
                new PacketAndStamp(
                    packet,
                    0, (byte)244));
        }
    }

    internal double GetVolumeLevel()
    {
        return volumeLevel;
    }

    /// <summary>
    /// Handlers run synchronously on the caller's thread once the new value is stored.
    /// </summary>
    internal void SetVolumeLevel(double value)
    {
        volumeLevel = value;
        if (volumeChanged != null)
            volumeChanged.Invoke(volumeLevel);
    }

    /// <summary>
    /// Retries until no other thread has swapped the delegate between the read and the
    /// CompareExchange, so concurrent subscribers are never lost. RemoveVolumeHandler and the
    /// state-handler methods use the same loop.
    /// </summary>
    internal void AddVolumeHandler(VolumeChangedHandler value)
    {
        var a = volumeChanged;
        VolumeChangedHandler b;
        do
        {
            b = a;
            VolumeChangedHandler c = (VolumeChangedHandler)Delegate.Combine(b, value);
            a = Interlocked.CompareExchange(ref volumeChanged, c, b);
        } while (a != b);
    }

    internal void RemoveVolumeHandler(VolumeChangedHandler value)
    {
        var a = volumeChanged;
        VolumeChangedHandler b;
        do
        {
            b = a;
            VolumeChangedHandler c = (VolumeChangedHandler)Delegate.Remove(b, value);
            a = Interlocked.CompareExchange(ref volumeChanged, c, b);
        } while (a != b);
    }

    /// <summary>
    /// Unsubscribes from volume notifications before dropping the endpoint, so an old device cannot
    /// call OnVolumeNotification after a restart. Nulling waveBuffer makes the playback thread skip
    /// filling until a new buffer exists.
    /// </summary>
    private void CloseDevice()
    {
        if (player != null)
        {
            player.Dispose();
            player = null;
        }

        if (EndpointDevice != null)
            EndpointDevice.AudioEndpointVolume.OnVolumeNotification -= OnVolumeNotification;

        EndpointDevice = null;
        waveBuffer = null;
    }

    /// <summary>
    /// When called from the playback thread, it re-invokes itself through mainForm.Invoke, blocking
    /// until the UI thread finishes, and returns that result. Any exception after CloseDevice
    /// returns false and leaves the device closed.
    /// </summary>
    private bool RestartDevice()
    {
        if (mainForm.InvokeRequired)
            return (bool)mainForm.Invoke(new DeviceStartHandler(RestartDevice));

        try
        {
            CloseDevice();

            // A configured device that is not an MMDevice cannot be opened through WASAPI, so the
            // output stays closed.
            if (audioOutputs.Device != null && !(audioOutputs.Device is MMDevice))
                return false;

            // Output runs at 48 kHz unless the microphone uses post-processing, in which case it
            // runs at GlobalData.C_AUDIO_FREQUENCY_LOW.
            sampleRate = 48000;
            if (microphone != null && microphone.Input.UsesAudioPostProcessing)
                sampleRate = GlobalData.C_AUDIO_FREQUENCY_LOW;

            int scale = 1;
            // Limits are in mono samples: 1500 ms and 180 ms of audio. At 48 kHz, MaxBufferSamples
            // = 1500 * 48 = 72000 and MinBufferSamples = 180 * 48 = 8640.
            MaxBufferSamples = 1500 * (sampleRate / 1000) * scale;
            MinBufferSamples = 180 * (sampleRate / 1000) * scale;

            using (MMDeviceEnumerator enumerator = new MMDeviceEnumerator())
            {
                // An empty preference list is seeded with the current name, so index 0 always
                // exists below.
                if (audioOutputs.PreferredIDs.Count == 0)
                {
                    audioOutputs.PreferredIDs.Add(audioOutputs.Name);
                }

                MMDevice defaultDevice = null;

                try
                {
                    defaultDevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Console);
                }
                catch { }

                try
                {
                    bool found = false;

                    // An empty first preference is replaced by the default device's description in
                    // the same " name ( device name )" form used for matching.
                    if (audioOutputs.PreferredIDs[0] == string.Empty)
                    {
                        string defaultName = @"< Default Device >";
                        if (defaultDevice != null)
                            defaultName = string.Format(@" {0} ( {1} )", defaultDevice.FriendlyName, defaultDevice.DeviceFriendlyName, defaultDevice.ID);
                        audioOutputs.PreferredIDs[0] = defaultName;
                    }

                    var devices = WasapiSpace.WasapiInterface.GetWasapiControlsOutput(false);

                    // A priority name applies once and is then cleared. Names containing "virtual"
                    // in any case are ignored. Each device whose description contains the name
                    // becomes audioOutputs.Name. If it is not yet listed, it is inserted at the
                    // front and the list is capped at ten. The first match that is already listed
                    // stops the scan.
                    if (audioOutputs.PriorityWaveName != string.Empty && !audioOutputs.PriorityWaveName.ToLower().Contains("virtual"))
                    {
                        foreach (var item in devices)
                            if (item.Description.Contains(audioOutputs.PriorityWaveName))
                            {
                                bool known = false;
                                audioOutputs.Name = item.Description;

                                for (int i = audioOutputs.PreferredIDs.Count - 1; i >= 0; i--)
                                    if (audioOutputs.PreferredIDs[i] == item.Description)
                                    {
                                        known = true;
                                        break;
                                    }

                                if (known)
                                    break;

                                audioOutputs.PreferredIDs.Insert(0, item.Description);

                                while (audioOutputs.PreferredIDs.Count > 10)
                                    audioOutputs.PreferredIDs.RemoveAt(10);
                            }

                        audioOutputs.PriorityWaveName = string.Empty;
                    }

                    // Preferences are tried in list order. The first one whose description matches
                    // a device exactly wins, and it becomes the output's name.
                    foreach (var item in audioOutputs.PreferredIDs)
                    {
                        foreach (var device in devices)
                            if (device.Description == item)
                            {
                                found = true;
                                EndpointDevice = (MMDevice)device.Device;
                                audioOutputs.Name = item;
                                break;
                            }

                        if (found) break;
                    }

                    // Second fallback: the device whose description equals the formatted
                    // default-device string.
                    if (!found && devices.Count > 0)
                    {
                        string formattedDevice = @"< Default Device >";
                        if (defaultDevice != null)
                            formattedDevice = string.Format(@" {0} ( {1} )", defaultDevice.FriendlyName, defaultDevice.DeviceFriendlyName, defaultDevice.ID);

                        foreach (var device in devices)
                            if (device.Description == formattedDevice)
                            {
                                found = true;
                                EndpointDevice = (MMDevice)device.Device;

                                if (audioOutputs.PreferredIDs[0] == string.Empty)
                                    audioOutputs.PreferredIDs[0] = devices[0].Description;

                                break;
                            }
                    }

                    // Last fallback: the first enumerated device. Errors during selection are
                    // swallowed, and EndpointDevice keeps whatever value it had reached.
                    if (!found && devices.Count > 0)
                    {
                        EndpointDevice = (MMDevice)devices[0].Device;

                        if (audioOutputs.PreferredIDs[0] == string.Empty)
                            audioOutputs.PreferredIDs[0] = devices[0].Description;
                    }
                }
                catch { }
            }

            // Shared mode with event callbacks and 20 ms latency. The buffer it plays is mono
            // 16-bit at sampleRate and holds 60 ms. Overflowing writes are discarded instead of
            // throwing.
            player = new WasapiOut(EndpointDevice, AudioClientShareMode.Shared, true, 20);

            waveBuffer = new BufferedWaveProvider(new WaveFormat(sampleRate, 16, 1));
            waveBuffer.BufferDuration = new TimeSpan(0, 0, 0, 0, 60);
            waveBuffer.DiscardOnBufferOverflow = true;

            player.Init(waveBuffer);
            player.Play();

            // Queued audio from before the restart is discarded, so every channel starts empty and
            // must refill to MinBufferSamples before it plays again.
            lock (syncRoot)
                foreach (var channel in channels)
                {
                    channel.ClearSamples();
                }

            // Volume and mute start from the endpoint's current values, and later changes arrive
            // through OnVolumeNotification.
            EndpointDevice.AudioEndpointVolume.OnVolumeNotification += OnVolumeNotification;
            MasterVolume = EndpointDevice.AudioEndpointVolume.MasterVolumeLevelScalar;
            IsMuted = EndpointDevice.AudioEndpointVolume.Mute;

            stateChanged?.Invoke(this);
        }
        catch (Exception)
        {
            return false;
        }

        return true;
    }

    internal void AddStateHandler(StateChangedHandler value)
    {
        var a = stateChanged;
        StateChangedHandler b;
        do
        {
            b = a;
            StateChangedHandler c = (StateChangedHandler)Delegate.Combine(b, value);
            a = Interlocked.CompareExchange(ref stateChanged, c, b);
        } while (a != b);
    }

    internal void RemoveStateHandler(StateChangedHandler value)
    {
        var a = stateChanged;
        StateChangedHandler b;
        do
        {
            b = a;
            StateChangedHandler c = (StateChangedHandler)Delegate.Remove(b, value);
            a = Interlocked.CompareExchange(ref stateChanged, c, b);
        } while (a != b);
    }

    /// <summary>
    /// Called by the endpoint's volume notifications. It copies the new volume and mute state, then
    /// raises the state handlers on that notifying thread.
    /// </summary>
    private void OnVolumeNotification(AudioVolumeNotificationData data)
    {
        MasterVolume = data.MasterVolume;
        IsMuted = data.Muted;
        stateChanged?.Invoke(this);
    }

    /// <summary>
    /// Disposes only the output. The buffer, endpoint subscription and channels stay as they are.
    /// </summary>
    public void StopPlayback()
    {
        if (player != null)
        {
            player.Dispose();
            player = null;
        }
    }

    /// <summary>
    /// Registering under syncRoot keeps the list consistent with RestartDevice, which clears every
    /// channel while holding the same lock.
    /// </summary>
    public AudioChannel2 CreateClient(float gain, string name)
    {
        lock (syncRoot)
        {
            Console.WriteLine("create receiver for " + name);
            AudioChannel2 channel = new AudioChannel2(gain, name, this);
            channels.Add(channel);
            return channel;
        }
    }

    /// <summary>
    /// Besides unregistering, it disposes the channel's decoder, so the channel should not decode
    /// again afterwards.
    /// </summary>
    public void RemoveClient(AudioChannel2 value)
    {
        lock (syncRoot)
        {
            Console.WriteLine("Remove receiver for " + value.Name);
            channels.Remove(value);
            value.DisposeDecoder();
        }
    }

    /// <summary>
    /// A per-source queue of decoded 16-bit mono samples. The owner's MinBufferSamples and
    /// MaxBufferSamples limits apply, and all queue access is guarded by syncRoot.
    /// </summary>
    public sealed class AudioChannel2
    {
        private AudioStreamPlayer owner;
        private OpusDecoder decoder;
        private List<AudioChunk> chunks;
        private object syncRoot = new object();
        /// <summary>
        /// The smallest of the last 200 windowed peaks. Chunks whose peak is at most 1.2 times this
        /// count as quiet for smoothing.
        /// </summary>
        private short noiseFloor = 0;
        /// <summary>
        /// Time of the last smoothing, used to rate-limit non-forced smoothing.
        /// </summary>
        internal DateTime LastSampleTime = DateTime.MinValue;
        /// <summary>
        /// Together with lastSampleRate, this decides when the Opus decoder must be rebuilt.
        /// </summary>
        private int lastId = -1;
        private int lastSampleRate = -1;
        public uint LastStamp = 0u;
        /// <summary>
        /// Seeded with five 32767 entries, so for the first four chunks the windowed peak and
        /// noiseFloor are 32767.
        /// </summary>
        private List<short> recentPeaks = new List<short>();
        private List<short> peakHistory = new List<short>();
        public float Gain = 1f;
        public int Priority = 0;
        public bool IsStarved = true;
        public string Name = string.Empty;

        /// <summary>
        /// Shared by every channel. The first channel to enqueue after it is set takes the prefill
        /// and clears it.
        /// </summary>
        public static bool PrefillPending = false;
        public static bool EnablePrefill = true;

        public AudioChannel2(float gain, string name, AudioStreamPlayer player)
        {
            owner = player;
            chunks = new List<AudioChunk>();
            Gain = gain;
            Name = name;
            PrepareState();

            // The peak window starts full at maximum amplitude. Until five real chunks arrive, the
            // windowed peak stays at 32767.
            for (int i = 0; i < 5; i++)
                recentPeaks.Add((short)32767);
        }

        internal static void PrepareState()
        {
        }

        internal void ClearSamples()
        {
            lock (syncRoot)
                chunks.Clear();
        }

        /// <summary>
        /// length is in bytes and is halved to a sample count. Data must hold 16-bit samples in
        /// native byte order.
        /// </summary>
        public void EnqueueBytes(byte[] data, int length, uint stamp)
        {
            short[] samples = new short[length / 2];
            Buffer.BlockCopy(data, 0, samples, 0, length);
            EnqueueSamples(samples, stamp);
        }

        public void DisposeDecoder()
        {
            if (decoder != null)
                decoder.Dispose();
        }

        /// <summary>
        /// Chunks are dropped until RestartDevice has set MaxBufferSamples. Every accepted chunk
        /// updates the noise estimate, may trigger a timed smoothing, and then triggers forced
        /// reductions while the queue exceeds MaxBufferSamples.
        /// </summary>
        public void EnqueueSamples(short[] samples, uint stamp)
        {
            AudioChunk chunk = new AudioChunk(samples, stamp, false);

            if (owner.MaxBufferSamples > 0)
            {
                lock (syncRoot)
                {
                    chunks.Add(chunk);

                    if (PrefillPending)
                    {
                        PrefillPending = false;
                        // The prefill adds ten more references to the same chunk object, so they
                        // share one sample array.
                        for (int i = 0; i < 10; i++)
                            chunks.Add(chunk);
                    }

                    recentPeaks.Add(chunk.PeakValue);
                    while (recentPeaks.Count > 5)
                        recentPeaks.RemoveAt(0);

                    // Taking the max over the last five chunks before the min over 200 keeps one
                    // quiet chunk inside speech from lowering the noise floor.
                    short peak = recentPeaks.Max();
                    peakHistory.Add(peak);
                    while (peakHistory.Count > 200)
                        peakHistory.RemoveAt(0);

                    noiseFloor = peakHistory.Min();

                    TrySmoothChunk(false);

                    int queued = GetQueuedSampleCount();
                    // Each pass removes audio: a forced smoothing shortens a quiet chunk,
                    // otherwise the oldest chunk is dropped and the new head is faded in to hide
                    // the cut.
                    while (queued > 0 && queued > owner.MaxBufferSamples)
                    {
                        AppUtilities.LogMessage(StringTable.Get(-1219218449));

                        if (!TrySmoothChunk(true))
                        {
                            if (chunks.Count > 1)
                            {
                                chunks.RemoveAt(0);
                                chunks[0].Samples = ApplyFade(chunks[0].Samples);
                            }
                        }

                        queued = GetQueuedSampleCount();
                    }
                }
            }
        }

        /// <summary>
        /// Shortens one quiet chunk to 20 samples to reduce latency. Returns whether it did.
        /// Smoothing needs more than MinBufferSamples queued and more than three chunks. Without
        /// force, it runs at most once per interval, and the interval shrinks as latency grows.
        /// </summary>
        private bool TrySmoothChunk(bool force)
        {
            if (AudioStreamPlayer.IsThrottled)
                return false;

            int queued = GetQueuedSampleCount();

            if (queued > owner.MinBufferSamples && chunks.Count > 3)
            {
                // Latency in ms uses the decoder's rate. At 48 kHz, 24000 queued samples give 500
                // ms, so the interval is 333 ms. Below 200 ms the interval is int.MaxValue, so
                // only forced calls smooth.
                double latency = (double)queued / (double)(lastSampleRate / 1000);
                int interval = int.MaxValue;

                if (latency > 200d) interval = 2222;
                if (latency > 250d) interval = 1111;
                if (latency > 300d) interval = 555;
                if (latency > 400d) interval = 333;
                if (latency > 600d) interval = 222;

                if (!force && (GlobalData.LastReadDateTime - LastSampleTime).TotalMilliseconds < interval)
                    return false;

                // Integer arithmetic for 1.2 times the floor: a noiseFloor of 1000 gives a
                // threshold of 1200.
                int threshold = noiseFloor * 1200 / 1000;
                int fadeLength = 20;

                for (int start = 0; start < chunks.Count - 3; start++)
                {
                    bool skip = false;

                    // Each window of three consecutive chunks must all be longer than 40 samples,
                    // not yet smoothed, and quiet. Only the middle one is shortened, so a
                    // shortened chunk always has quiet audio on both sides.
                    for (int i = start; i < start + 3; i++)
                    {
                        if (chunks[i].Samples.Length <= 2 * fadeLength || chunks[i].IsSmoothed || chunks[i].PeakValue > threshold)
                        {
                            skip = true;
                            break;
                        }
                    }

                    if (!skip)
                    {
                        short[] source = chunks[start + 1].Samples;
                        short[] blended = new short[fadeLength];
                        float weight = 1f;
                        float step = 1f / fadeLength;
                        int tail = source.Length - fadeLength;

                        // Cross-fades the chunk's first 20 samples into its last 20. The weight
                        // falls from 1 by 0.05 per sample. A 960-sample chunk becomes 20 samples,
                        // removing 940, or about 19.6 ms at 48 kHz.
                        for (int i = 0; i < fadeLength; i++)
                        {
                            float value = source[i] * weight + source[tail++] * (1f - weight);
                            blended[i] = (short)value;
                            weight -= step;
                        }

                        chunks[start + 1].Samples = blended;
                        // Marked as smoothed so the same chunk is never shortened twice.
                        chunks[start + 1].IsSmoothed = true;
                        LastSampleTime = GlobalData.LastReadDateTime;
                        AppUtilities.LogMessage(string.Format(StringTable.Get(-1219218932), (int)latency, chunks.Count));
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Nothing is decoded until the owner has a sample rate. The mono Opus decoder is rebuilt
        /// when the packet ID changes or the owner's rate differs from the one it was created for.
        /// Decode errors are only written to the console.
        /// </summary>
        public void DecodePacket(PacketAndStamp packet)
        {
            if (owner.sampleRate > 0)
            {
                try
                {
                    if (decoder != null && (packet.ID != lastId || lastSampleRate != owner.sampleRate))
                    {
                        decoder.Dispose();
                        decoder = null;
                    }

                    if (decoder == null)
                        decoder = OpusDecoder.Create(owner.sampleRate, 1);

                    if (lastId != packet.ID)
                        Console.WriteLine(string.Format(StringTable.Get(-1219218794), packet.ID, Name));

                    lastId = packet.ID;
                    lastSampleRate = owner.sampleRate;

                    if (packet.packet != null)
                    {
                        int length;
                        // The output length is passed on as bytes to EnqueueBytes, which halves it
                        // into samples.
                        byte[] pcm = decoder.Decode(packet.packet, packet.packet.Length, out length);
                        EnqueueBytes(pcm, length, packet.stamp);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Monitor locks are re-entrant, so callers already holding syncRoot can use this. Null
        /// entries count as zero samples.
        /// </summary>
        internal int GetQueuedSampleCount()
        {
            lock (syncRoot)
                return chunks.Sum(c => c != null ? c.Samples.Length : 0);
        }

        /// <summary>
        /// Returns exactly count samples or null. After starvation, playback waits until more than
        /// MinBufferSamples are queued. While playing, it keeps going as long as more than count
        /// samples remain. The first block after a starvation is faded in.
        /// </summary>
        public short[] DequeueSamples(int count)
        {
            short[] output = null;
            int remaining = count;
            int offset = 0;

            lock (syncRoot)
            {
                try
                {
                    if (AudioStreamPlayer.ResetQueues)
                        chunks.Clear();

                    int queued = GetQueuedSampleCount();

                    if (queued == 0)
                    {
                        IsStarved = true;
                        return null;
                    }

                    if (queued > owner.MinBufferSamples || (queued > count && !IsStarved))
                    {
                        output = new short[count];

                        while (remaining > 0)
                        {
                            short[] samples = chunks[0].Samples;
                            uint stamp = chunks[0].Stamp;
                            LastStamp = stamp;
                            chunks.RemoveAt(0);

                            // A chunk larger than what is still needed is split. The remainder
                            // goes back at the front marked as smoothed, so TrySmoothChunk never
                            // shortens a partly played chunk.
                            if (samples.Length > remaining)
                            {
                                Array.Copy(samples, 0, output, offset, remaining);
                                short[] rest = new short[samples.Length - remaining];
                                Array.Copy(samples, remaining, rest, 0, rest.Length);
                                chunks.Insert(0, new AudioChunk(rest, stamp, true));
                                break;
                            }

                            Array.Copy(samples, 0, output, offset, samples.Length);
                            remaining -= samples.Length;
                            offset += samples.Length;
                        }

                        if (IsStarved)
                            output = ApplyFade(output);

                        IsStarved = false;
                    }
                    else
                    {
                        // Only the change from playing to starved is logged, not every empty read.
                        if (!IsStarved)
                            GalmeTo.GlobalObjects.utils?.LogInstanceMessage(string.Format(StringTable.Get(-1219218813)));

                        IsStarved = true;
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    GalmeTo.GlobalObjects.utils?.LogInstanceMessage(string.Format(StringTable.Get(-1219218780), ex.Message));
                    IsStarved = true;
                    chunks.Clear();
                    ClearSamples();
                }
            }

            return output;
        }

        /// <summary>
        /// Treats data as 16-bit samples, fades them in, and writes the result back into the same
        /// array.
        /// </summary>
        internal static void ApplyFade(ref byte[] data)
        {
            short[] samples = new short[data.Length / 2];
            Buffer.BlockCopy(data, 0, samples, 0, data.Length);
            samples = ApplyFade(samples);
            Buffer.BlockCopy(samples, 0, data, 0, data.Length);
        }

        /// <summary>
        /// Linear fade-in over min(length, 200) samples, then full gain. With 960 samples the step
        /// is 1/200, so sample 100 is halved and samples from 200 on are unchanged. Returns a new
        /// array; an empty input gives an empty result.
        /// </summary>
        internal static short[] ApplyFade(short[] samples)
        {
            int length = samples.Length;
            short[] result = new short[length];
            float gain = 0f;

            if (length > 200)
                length = 200;

            float step = 1f / length;

            for (int i = 0; i < samples.Length; i++)
            {
                result[i] = (short)(samples[i] * gain);
                gain += step;
                if (gain > 1f)
                    gain = 1f;
            }

            return result;
        }

        internal void ResetState()
        {
        }
    }

    /// <summary>
    /// One decoded block, with its timestamp and the largest signed sample value.
    /// </summary>
    internal sealed class AudioChunk
    {
        internal short[] Samples;
        internal uint Stamp;
        internal short PeakValue = 0;
        internal bool IsSmoothed = false;

        internal AudioChunk(short[] samples, uint stamp, bool isSmoothed = false)
        {
            Samples = samples;
            Stamp = stamp;
            IsSmoothed = isSmoothed;

            try
            {
                // Max throws on an empty or null array. The exception is swallowed, so such chunks
                // keep PeakValue 0 and always count as quiet.
                PeakValue = Samples.Max();
            }
            catch
            {
            }
        }
    }

    internal delegate void StateChangedHandler(AudioStreamPlayer player);

    internal delegate void VolumeChangedHandler(double level);

    /// <summary>
    /// Lets RestartDevice pass itself to Control.Invoke and return its bool result across threads.
    /// </summary>
    private delegate bool DeviceStartHandler();
}
