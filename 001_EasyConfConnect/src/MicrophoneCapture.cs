/*
 * Captures microphone audio through WASAPI on a background thread, cuts it into 16-bit mono PCM
 * frames of 20 ms, optionally passes them through an AudioProcessor, applies software gain and
 * level metering, and Opus-encodes each frame for the registered encoded handlers. The WASAPI
 * DataAvailable callback only appends raw bytes to deviceToRead and signals DataReady. The capture
 * thread wakes on that signal, or after 200 ms, and drains the buffer in ReceivedSample. The same
 * loop watches the shared AudioInputs object for restart requests; on a restart it picks a device,
 * rebuilds the encoder and processor and starts a new capture. A separate loopback thread, started
 * by SetActive(true), records system output, resamples it to 16 kHz mono and encodes it for the
 * chunk handlers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using EasyConfConnect;
using EasyConfConnectLibV2.Net.Models;
using FragLabs.Audio.Codecs;
using GlobalSharedDataLib.GalmeTo.Models;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Wave.Compression;
using NAudio.Wave.SampleProviders;

public sealed class MicrophoneCapture : IDisposable
{
    internal delegate void LevelChangedHandler(double level);
    public delegate void AudioDataHandler(byte[] data);

    /// <summary>
    /// Subscribers to level changes, changed only through Add/RemoveLevelChangedHandler; SetLevel
    /// invokes them on the capture thread with the peak of the recent Levels window.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private LevelChangedHandler _AudioCapturePower;

    /// <summary>
    /// The loop in CaptureAudioData runs while the flag below is true; Dispose clears it and waits
    /// up to 2 s for this thread.
    /// </summary>
    private Thread captureAudioData_Thread = null;
    private bool captureAudioData_ThreadRunning = false;
    public string Tag = string.Empty;
    private double _power = 0;
    /// <summary>
    /// Drives CHUNK_SIZE, the Opus encoder rate and the AudioProcessor buffer size; each restart
    /// sets it to 48000 or to GlobalData.C_AUDIO_FREQUENCY_LOW.
    /// </summary>
    private int SourceSampleRate = 48000;

    /// <summary>
    /// Holds one frame of PCM read from memoryReceivingData; it is overwritten with the processed
    /// and boosted samples just before encoding, and reallocated only when OPUS_FRAME_BYTES
    /// changes.
    /// </summary>
    private byte[] compressedFrame = new byte[0];
    private byte[] sourceSamples = new byte[0];
    /// <summary>
    /// The same frame as 16-bit samples, used for AudioProcessor output and for ApplyBoost; sized
    /// to OPUS_FRAME_BYTES / 2.
    /// </summary>
    private short[] converted = new short[0];

    /// <summary>
    /// Receives the absolute value of every boosted sample in ApplyBoost, except on machines
    /// flagged as slow.
    /// </summary>
    public MovingAverage Meter = new MovingAverage(9600);

    private short[] outSamples = new short[0];

    private bool isCapturePending = false;
    /// <summary>
    /// Format requested from WASAPI; every assignment in this class builds a 16-bit mono format,
    /// and a restart replaces it before the new capture starts.
    /// </summary>
    private WaveFormat waveFormat = new WaveFormat(GlobalData.C_AUDIO_FREQUENCY_LOW, 16, 1);
    /// <summary>
    /// Use a variable to store the selected device
    /// </summary>
    private MMDevice selectedDevice = null;

    //prevent dead lock (may happen in rare cases of cpu spikes)
    internal object SyncRoot = new object();
    /// <summary>
    /// Set to GlobalData.LastReadDateTime at the start of each restart.
    /// </summary>
    DateTime checkForRestartAudio = DateTime.MinValue;

    /// <summary>
    /// Shared device state: the preferred device list, enable and active flags, restart requests,
    /// volumes and post-processing options; ReceivedSample locks on it while framing.
    /// </summary>
    internal AudioInputs Input;
    private bool isPreviewCapture; //for settings

    /// <summary>
    /// Created only for non-preview captures that use post-processing; stays null when its
    /// constructor throws, and frames then pass through unprocessed.
    /// </summary>
    internal AudioProcessor Processor = null;

    /// <summary>
    /// Auto-reset, so each Set wakes one wait in the capture loop and then clears itself; the 200
    /// ms wait timeout keeps the loop's restart and watchdog checks running when no audio arrives.
    /// </summary>
    internal EventWaitHandle DataReady;

    /// <summary>
    /// Starts the capture thread at once and subscribes to FormEasyConfConnect.MainLiveAudioVideoStream, so
    /// that object must exist before construction. A preview capture runs at 48000 Hz with no
    /// AudioProcessor.
    /// </summary>
    public MicrophoneCapture(AudioInputs ai, bool isPreview, string deviceFilter = "") //isPreview = no post processing
    {
        Input = ai;
        isPreviewCapture = isPreview;

        Tag = deviceFilter;
        DataReady = new EventWaitHandle(false, EventResetMode.AutoReset);

        // Set before the thread starts so that the loop condition is already true on its first
        // check.
        captureAudioData_ThreadRunning = true;
        captureAudioData_Thread = new Thread(CaptureAudioData);
        captureAudioData_Thread.IsBackground = true;
        captureAudioData_Thread.Priority = ThreadPriority.AboveNormal;
        captureAudioData_Thread.Start();
        // Both subscriptions are removed again in Dispose.
        FormEasyConfConnect.MainLiveAudioVideoStream.OnMicrophoneVolumeChange += XEasyConfConnect_OnMicrophoneVolumeChange;
        FormEasyConfConnect.MainLiveAudioVideoStream.OnParticipantChange += Instance_OnParticipantChange;
    }

    internal static object StaticLock = new object();

    private void Instance_OnParticipantChange(EasyConfConnectLibV2.Net.Models.Api.Participant participant)
    {
        // Reacts only to the local participant, and only while that participant's microphone is
        // approved; changes to other participants are ignored.
        if (participant == FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant && participant.MicrophoneStatus == RequestStatus.Approved)
        {
            FormEasyConfConnect.MainLiveAudioVideoStream.UpdateMicVolume(Input.CurrentPreferred.preferredVolume); //ensure microphone status not constantly changed by application
        }
    }

    /// <summary>
    /// Stores the volume from the stream, raises ResetVolume so the capture loop reapplies the
    /// endpoint volume on its next pass, and sends the stored value back to the stream.
    /// </summary>
    private void XEasyConfConnect_OnMicrophoneVolumeChange(int obj)
    {
        Input.CurrentPreferred.preferredVolume = obj;
        Input.ResetVolume = true;
        FormEasyConfConnect.MainLiveAudioVideoStream.UpdateMicVolume(Input.CurrentPreferred.preferredVolume);
    }

    internal double GetLevel()
    {
        return _power;
    }

    /// <summary>
    /// Runs on the capture thread from ReceivedSample, so level handlers execute there and should
    /// return quickly.
    /// </summary>
    internal void SetLevel(double power)
    {
        _power = power;
        if (_AudioCapturePower != null)
        {
            _AudioCapturePower(_power);
        }
    }

    /// <summary>
    /// Lock-free add: reads the current delegate, builds the combined one, and stores it only if
    /// the field still holds what was read. If another thread changed the field in between,
    /// CompareExchange returns that newer value and the loop retries with it, so two concurrent
    /// adds both end up subscribed.
    /// </summary>
    internal void AddLevelChangedHandler(LevelChangedHandler handler)
    {
        // Copy to a temporary variable to be thread-safe.
        LevelChangedHandler powerEventHandler = _AudioCapturePower;
        LevelChangedHandler newpowerEventHandler;
        do
        {
            newpowerEventHandler = powerEventHandler;
            powerEventHandler = System.Threading.Interlocked.CompareExchange(ref _AudioCapturePower, newpowerEventHandler + handler, newpowerEventHandler);
        } while (powerEventHandler != newpowerEventHandler);
    }

    /// <summary>
    /// Same compare-and-swap loop as AddLevelChangedHandler; removing a handler that is not
    /// subscribed leaves the field unchanged, and removing the last one leaves it null.
    /// </summary>
    internal void RemoveLevelChangedHandler(LevelChangedHandler handler)
    {
        // Copy to a temporary variable to be thread-safe.
        LevelChangedHandler powerEventHandler = _AudioCapturePower;
        LevelChangedHandler newpowerEventHandler;
        do
        {
            newpowerEventHandler = powerEventHandler;
            powerEventHandler = System.Threading.Interlocked.CompareExchange(ref _AudioCapturePower, newpowerEventHandler - handler, newpowerEventHandler);
        } while (powerEventHandler != newpowerEventHandler);
    }

    internal static void NoOp()
    {
    }

    /// <summary>
    /// CHUNK_SIZE, the encoder and the AudioProcessor are derived from this value only during a
    /// restart, so a change made elsewhere takes effect at the next restart.
    /// </summary>
    internal void SetSampleRate(int sampleRate)
    {
        SourceSampleRate = sampleRate;
    }

    internal int GetSampleRate()
    {
        return SourceSampleRate;
    }

    /// <summary>
    /// Looks only at the encoded-packet handlers; the PCM, chunk and restart handler lists are not
    /// considered.
    /// </summary>
    public bool HasDataHandlers()
    {
        return OnDistributedByteEvent != null;
    }

    /// <summary>
    /// Acts only while myIsRecording is set, under a lock on this instance; the callback is
    /// detached before disposal so no further DataAvailable reaches this object, and any exception
    /// is swallowed.
    /// </summary>
    public void StopCapture()
    {
        if (capture != null)
        {
            try
            {
                lock (this)
                {
                    if (myIsRecording)
                    {
                        myIsRecording = false;

                        capture.DataAvailable -= OnAudioCaptureDataAvailable;

                        capture.Dispose();
                        capture = null;
                    }
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// Body of the capture thread. Each pass waits for a preferred input, runs the watchdog and
    /// restart handling, reapplies volume if asked, then waits on DataReady and drains the buffered
    /// audio.
    /// </summary>
    private void CaptureAudioData()
    {
        while (captureAudioData_ThreadRunning)
        {
            try
            {
                // A global force-close ends the loop; the Dispose call after it then cleans up.
                if (EasyConfConnectLibV2.Net.Models.GlobalObjects.ForceClosing)
                    break;

                // Nothing is done until at least one non-null preferred input entry exists; the
                // thread polls every 100 ms.
                if (Input.PreferredInputs.Count == 0)
                {
                    Thread.Sleep(100);
                    continue;
                }

                if (Input.PreferredInputs[0] == null)
                {
                    Thread.Sleep(100);
                    continue;
                }

                // Restart handling and volume updates happen only while the input is enabled.
                if (Input.Enable)
                {
                    // Watchdog: if no sample has arrived for more than 15 s (for example 16 s
                    // since the last callback), a restart is requested. The stamp is moved to 250
                    // ms before GlobalData.LastReadDateTime so the next check measures from that
                    // time rather than from the old sample.
                    TimeSpan tsa = DateTime.Now - Input.LastReceivedSampleStamp;
                    if (tsa.TotalSeconds > 15)
                    {
                        Input.LastReceivedSampleStamp = GlobalData.LastReadDateTime - new TimeSpan(0, 0, 0, 0, 250);
                        Input.RestartAudio();
                    }

                    // A true result here notifies the capture-failure handlers and stops the
                    // current capture before the rebuild check below.
                    if (Input.GetRestartAudio(false))
                    {
                        OnCaptureFailure?.Invoke();
                        StopCapture();
                    }

                    bool waitAfterRestart = false;

                    // The rebuild runs only when this query returns true; the boolean argument's
                    // effect lies inside AudioInputs.
                    if (Input.GetRestartAudio(true))
                    {
                        // Holding SyncRoot keeps ReceivedSample's processing block and Dispose
                        // away from Processor while it is being replaced.
                        lock (SyncRoot)
                        {
                            checkForRestartAudio = GlobalData.LastReadDateTime;

                            StopCapture();

                            // Both operands are evaluated; a preview capture or one without
                            // post-processing runs at 48000 Hz, otherwise at
                            // GlobalData.C_AUDIO_FREQUENCY_LOW, the same rate later passed to the
                            // AudioProcessor.
                            if (!Input.UsesAudioPostProcessing | isPreviewCapture)
                            {
                                SetSampleRate(48000);
                                waveFormat = new WaveFormat(48000, 16, 1);
                            }
                            else
                            {
                                SetSampleRate(GlobalData.C_AUDIO_FREQUENCY_LOW);
                                waveFormat = new WaveFormat(GlobalData.C_AUDIO_FREQUENCY_LOW, 16, 1);
                            }

                            // The encoder is rebuilt on every restart because the sample rate and
                            // bitrate may have changed.
                            if (opusEncoder != null)
                            {
                                opusEncoder.Dispose();
                                opusEncoder = null;
                            }

                            compressedPosition = 0;
                            // One frame is 20 ms of samples: at 48000 Hz, 48000 / 50 = 960
                            // samples.
                            CHUNK_SIZE = GetSampleRate() / 50; //FOR 20ms frames
                            opusEncoder = FragLabs.Audio.Codecs.OpusEncoder.Create(GetSampleRate(), 1, FragLabs.Audio.Codecs.Opus.Application.Audio);
                            // AudioBitrate2 is multiplied by 1000 to give bits per second, so a
                            // setting of 32 yields 32000.
                            opusEncoder.Bitrate = Input.AudioBitrate2 * 1000;
                            StopCapture();
                            // Byte size of one PCM frame of CHUNK_SIZE samples as the encoder
                            // reports it; ReceivedSample slices its buffer into pieces of this
                            // size and does no framing while it is 0.
                            OPUS_FRAME_BYTES = opusEncoder.FrameByteCount(CHUNK_SIZE);

                            try
                            {
                                // Disposed in the finally block below, whatever the selection
                                // outcome.
                                var enumerator = new MMDeviceEnumerator(); //receiving audio Manager
                                try
                                {

                                    // Seeds an empty entry when the list has emptied since the top
                                    // of the loop, so the indexing of entry 0 below has something
                                    // to read.
                                    if (Input.PreferredInputs.Count == 0)
                                    {
                                        Input.PreferredInputs.Add(new AudioInputPreferences(Input.ID, string.Empty));
                                    }
                                    try
                                    {
                                        MMDevice defaultDevice = null;
                                        bool isDefaultDevice = false;
                                        List<MMDevice> iReceivingDevices;
                                        List<WasapiSpace.WasapiInterface.AudioDeviceComboItem> devices;
                                        // This list is the only set of devices matched against in
                                        // the selection steps below.
                                        iReceivingDevices = WasapiSpace.WasapiInterface.InitialiseWasapiInputDevices(out devices);

                                        // Device choice runs in order: an empty preferred ID takes
                                        // the system default capture endpoint if it is listed,
                                        // otherwise the first listed device; a PriorityWaveName
                                        // match is moved to the front; then the preference list is
                                        // walked by ID and then by saved friendly name; if nothing
                                        // matches, the default endpoint is used, which may be
                                        // null.
                                        if (Input.PreferredInputs[0].PreferredID == string.Empty)
                                        {
                                            //use default
                                            try
                                            {
                                                // A failure to get the default endpoint leaves
                                                // defaultDevice null, and the next step then picks
                                                // the first listed device instead.
                                                defaultDevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Console);
                                            }
                                            catch
                                            {
                                            }

                                            foreach (MMDevice d in iReceivingDevices)
                                            {
                                                if (defaultDevice != null && defaultDevice.ID == d.ID)
                                                {
                                                    Input.PreferredInputs[0].PreferredID = d.ID;
                                                    Input.ID = Input.PreferredInputs[0].PreferredID;
                                                    Input.CurrentPreferred = Input.PreferredInputs[0];


                                                    selectedDevice = defaultDevice;
                                                    isDefaultDevice = true;
                                                    break;
                                                }
                                            }

                                        }

                                        // Still empty means the default endpoint was missing or
                                        // not in the list; the first listed device is chosen, and
                                        // with no devices at all nothing is chosen here.
                                        if (Input.PreferredInputs[0].PreferredID == string.Empty)
                                        {
                                            if (iReceivingDevices.Count > 0)
                                            {
                                                Input.PreferredInputs[0].PreferredID = iReceivingDevices[0].ID;
                                                selectedDevice = iReceivingDevices[0];

                                                //making sure readings are saved
                                                Input.ID = Input.PreferredInputs[0].PreferredID;
                                                Input.CurrentPreferred = Input.PreferredInputs[0];

                                                isDefaultDevice = true;
                                            }
                                        }

                                        ////Respect CLI Settings
                                        if (Input.PriorityWaveName != string.Empty)
                                        {
                                            foreach (MMDevice d in iReceivingDevices)
                                            {
                                                bool cliFound = (d.FriendlyName.ToString().Contains(Input.PriorityWaveName));
                                                if (cliFound)
                                                {
                                                    AudioInputPreferences api = new AudioInputPreferences(d.ID, string.Empty);
                                                    // Walks backwards so RemoveAt does not shift entries
                                                    // not yet visited; if the ID appears more than once,
                                                    // the lowest-index entry is the one kept.
                                                    for (int i = Input.PreferredInputs.Count - 1; i >= 0; i--)
                                                    {
                                                        if (Input.PreferredInputs[i].PreferredID == d.ID)
                                                        {
                                                            api = Input.PreferredInputs[i];
                                                            Input.PreferredInputs.RemoveAt(i);

                                                        }
                                                    }

                                                    Input.PreferredInputs.Insert(0, api);

                                                    // Each insertion adds one entry, so removing the
                                                    // eleventh keeps a list of at most ten at that size.
                                                    if (Input.PreferredInputs.Count > 10)
                                                    {
                                                        Input.PreferredInputs.RemoveAt(10);
                                                    }
                                                }
                                            }

                                            Input.PriorityWaveName = string.Empty;
                                        }

                                        // isDefaultDevice serves as a found flag. Each preference
                                        // is matched by ID first, then by its saved friendly name,
                                        // which also updates the stored ID. Because the steps
                                        // above may already have set the flag, the loop can stop
                                        // after the first entry.
                                        foreach (AudioInputPreferences ai in Input.PreferredInputs)
                                        {
                                            foreach (var device in iReceivingDevices)
                                            {
                                                if (device.ID == ai.PreferredID)
                                                {
                                                    selectedDevice = device;
                                                    Input.ID = ai.PreferredID;
                                                    ai.FallbackFriendlyName = device.FriendlyName;
                                                    Input.CurrentPreferred = ai;
                                                    isDefaultDevice = true;
                                                    break;
                                                }
                                            }

                                            if (!isDefaultDevice && ai.FallbackFriendlyName != string.Empty)
                                            {
                                                foreach (var device in iReceivingDevices)
                                                {
                                                    if (device.FriendlyName == ai.FallbackFriendlyName)
                                                    {
                                                        selectedDevice = device;
                                                        ai.PreferredID = device.ID;
                                                        Input.ID = ai.PreferredID;
                                                        Input.CurrentPreferred = ai;
                                                        isDefaultDevice = true;
                                                        break;
                                                    }
                                                }
                                            }

                                            if (isDefaultDevice)
                                                break;
                                        }

                                        if (!isDefaultDevice)
                                        {
                                            if (defaultDevice == null)
                                            {
                                                try
                                                {
                                                    defaultDevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Console);
                                                }
                                                catch
                                                {
                                                }
                                            }

                                            selectedDevice = defaultDevice;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // The exception is logged, and selectedDevice keeps
                                        // whatever was last assigned to it, which may be the
                                        // device from an earlier restart.
                                        Console.WriteLine(e.Message);
                                    }
                                }
                                finally
                                {
                                    enumerator.Dispose();
                                }

                                // With no device, the thread still pauses 500 ms below before it
                                // tries again.
                                if (selectedDevice == null)
                                {
                                    waitAfterRestart = true;
                                }

                                if (selectedDevice != null)
                                {
                                    // The old processor is released before it is replaced; a
                                    // failed construction leaves Processor null.
                                    if (Processor != null)
                                        Processor.Release();

                                    Processor = null;

                                    if (Input.UsesAudioPostProcessing && !isPreviewCapture)
                                    {
                                        try
                                        {
                                            Processor = new AudioProcessor(GetSampleRate(), Input.UseEchoSuppressor, Input.UseAGC, Input.UseNoiseCanceling, false);
                                        }
                                        catch
                                        {
                                            Processor = null;
                                        }
                                    }

                                    // These statistics counters start again for each new capture.
                                    bytesRecordedSum = 0;
                                    bytesRecordedPerSecond = 0;
                                    callbacksPerSecond = 0;
                                    statisticsWarmup = 3;

                                    // Uses event-driven capture with a 40 ms buffer on the chosen
                                    // device.
                                    capture = new WasapiCapture(selectedDevice, true, 40); //Moved buffer loops from 70 to 40
                                    try
                                    {
                                        // The format must be set before StartRecording; a failure
                                        // is only logged, and myIsRecording is still set so that a
                                        // later StopCapture disposes this capture.
                                        capture.WaveFormat = waveFormat;
                                        capture.DataAvailable += OnAudioCaptureDataAvailable;
                                        capture.StartRecording();
                                    }
                                    catch (Exception e)
                                    {
                                        Console.WriteLine(e.Message);
                                    }

                                    myIsRecording = true;

                                    // preferredVolume from 0 to 85 maps linearly onto the endpoint
                                    // scalar, so 68 gives 0.8. Above 85 the endpoint is held at
                                    // 1.0 and the extra gain is applied in software by ApplyBoost.
                                    if (Input.CurrentPreferred.preferredVolume > 85)
                                    {
                                        selectedDevice.AudioEndpointVolume.MasterVolumeLevelScalar = 1f;
                                    }
                                    else
                                    {
                                        selectedDevice.AudioEndpointVolume.MasterVolumeLevelScalar =
                                                                            Input.CurrentPreferred.preferredVolume /
                                                                            85f;
                                    }

                                    // The null-conditional chain skips the update when the stream
                                    // or its current participant is missing.
                                    if (FormEasyConfConnect.MainLiveAudioVideoStream?.CurrentParticipant?.MicrophoneStatus ==
                                        RequestStatus.Approved)
                                        FormEasyConfConnect.MainLiveAudioVideoStream.UpdateMicVolume(
                                            Input.CurrentPreferred.preferredVolume);
                                    //do not remove, this ensures microphone status not constantly changed by application

                                    waitAfterRestart = true;

                                    // After a successful non-preview restart, IsRestartNeeded is
                                    // set on the global audio object.
                                    if (myIsRecording && !isPreviewCapture && GalmeTo.GlobalObjects._NORRIRAAudio != null)
                                    {
                                        GalmeTo.GlobalObjects._NORRIRAAudio.IsRestartNeeded = true;
                                    }
                                }
                            }
                            catch
                            {
                                // Any failure during the rebuild disposes and drops the capture,
                                // then pauses 300 ms before the loop continues.
                                if (capture != null)
                                {
                                    try
                                    {
                                        capture.Dispose();
                                    }
                                    catch
                                    {
                                    }
                                }

                                capture = null;
                                Thread.Sleep(300);
                            }
                        }
                    }

                    // A pause of 500 ms follows each restart attempt, whether or not a device was
                    // found.
                    if (waitAfterRestart)
                    {
                        Thread.Sleep(500);
                    }

                    // While ResetVolume is set, the endpoint volume is reapplied on each pass; for
                    // example, 100 / 85 gives about 1.18, which is clamped to 1.
                    if (Input.ResetVolume)
                    {
                        if (selectedDevice != null)
                        {
                            float vol = Input.CurrentPreferred.preferredVolume / 85f;
                            if (vol > 1f)
                                vol = 1f;

                            selectedDevice.AudioEndpointVolume.MasterVolumeLevelScalar = vol;
                        }
                    }
                }

                // Wakes as soon as the callback signals new data, or after 200 ms at the latest.
                DataReady.WaitOne(200);

                if (Input.Enable == true)
                    ReceivedSample();
                else
                {
                    deviceToRead.Flush();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("exception {0} \n{1}", ex.Message, ex.StackTrace);
            }
        }

        // Reached when ForceClosing breaks the loop or when the running flag is cleared; in the
        // second case Dispose finds the flag false and returns at once.
        Dispose();
    }

    #region "LOOPBACK"

    /// <summary>
    /// Told the new value on each SetActive call, after the loopback thread has been started or
    /// stopped.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Action<bool> OnActiveChanged;

    /// <summary>
    /// Same compare-and-swap pattern as AddLevelChangedHandler, applied to the active-changed
    /// handlers.
    /// </summary>
    public void AddActiveChangedHandler(Action<bool> dlg)
    {
        // Copy to a temporary variable to be thread-safe.
        Action<bool> dlgActiveEventHandler = OnActiveChanged;
        Action<bool> NewdlgActiveEventHandler;
        do
        {
            NewdlgActiveEventHandler = dlgActiveEventHandler;
            dlgActiveEventHandler = System.Threading.Interlocked.CompareExchange(ref OnActiveChanged, NewdlgActiveEventHandler + dlg, NewdlgActiveEventHandler);
        } while (dlgActiveEventHandler != NewdlgActiveEventHandler);
    }

    public void RemoveActiveChangedHandler(Action<bool> dlg)
    {
        // Copy to a temporary variable to be thread-safe.
        Action<bool> dlgActiveEventHandler = OnActiveChanged;
        Action<bool> NewdlgActiveEventHandler;
        do
        {
            NewdlgActiveEventHandler = dlgActiveEventHandler;
            dlgActiveEventHandler = System.Threading.Interlocked.CompareExchange(ref OnActiveChanged, NewdlgActiveEventHandler - dlg, NewdlgActiveEventHandler);
        } while (dlgActiveEventHandler != NewdlgActiveEventHandler);
    }

    private bool _BackCheckForEcho = false;

    public bool IsActive()
    {
        return _BackCheckForEcho;
    }

    /// <summary>
    /// Starting always stops any running loopback thread first, so calling SetActive(true) twice
    /// restarts the loopback.
    /// </summary>
    public void SetActive(bool value)
    {
        _BackCheckForEcho = value;
        if (_BackCheckForEcho)
        {
            StartLoopback();
        }
        else
        {
            StopLoopback();
        }
        OnActiveChanged?.Invoke(value);
    }

    private Thread captureEcho_Thread = null;

    public void StartLoopback()
    {
        StopLoopback();

        captureEcho_Thread = new Thread(LoopbackLoop);
        captureEcho_Thread.IsBackground = true;
        captureEcho_Thread.Priority = ThreadPriority.AboveNormal;

        captureEcho_Thread.Start();
    }

    /// <summary>
    /// Aborts the loopback thread and waits for it; LoopbackLoop catches the abort, leaves its loop
    /// and runs StopDerivativeCapture before Join returns.
    /// </summary>
    public void StopLoopback()
    {
        if (captureEcho_Thread != null)
        {
            captureEcho_Thread.Abort();
            captureEcho_Thread.Join();
            captureEcho_Thread = null;
        }
    }

    /// <summary>
    /// Called every 10 ms by LoopbackLoop; it creates the 16 kHz mono encoder and the loopback
    /// capture only while they are null, so later calls do little. At 16000 Hz, 320 samples are one
    /// 20 ms frame.
    /// </summary>
    private void StartDerivativeCapture()
    {
        if (derivativeEncoder == null)
        {
            derivativeEncoder = FragLabs.Audio.Codecs.OpusEncoder.Create(16000, 1, FragLabs.Audio.Codecs.Opus.Application.Audio);
            derivativeEncoder.Bitrate = Input.AudioBitrate2 * 1000;
            derivativeOpus_Frame_Bytes = derivativeEncoder.FrameByteCount(320);
        }

        try
        {
            if (derivativeMMCapture == null)
            {
                var enumerator = new MMDeviceEnumerator();
                try
                {
                    try
                    {
                        enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Console);
                    }
                    catch
                    {
                    }
                    // NAudio's WasapiLoopbackCapture with no arguments records what the default
                    // render device plays.
                    derivativeMMCapture = new WasapiLoopbackCapture();
                    derivativeMMCapture.DataAvailable += DerivativeMMCapture_DataAvailable;
                    derivativeMMCapture.StartRecording();
                }
                finally
                {
                    enumerator.Dispose();
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    /// <summary>
    /// Holds 16 kHz mono PCM from the loopback callback, guarded by locking on the stream itself;
    /// Position marks the end of the data not yet encoded.
    /// </summary>
    private MemoryStream derivativeSource = new MemoryStream();
    private WasapiLoopbackCapture derivativeMMCapture = null;

    /// <summary>
    /// Disposes the encoder and stops and detaches the loopback capture, so the next
    /// StartDerivativeCapture builds both again.
    /// </summary>
    private void StopDerivativeCapture()
    {
        if (derivativeEncoder != null)
        {
            derivativeEncoder.Dispose();
            derivativeEncoder = null;
        }

        try
        {
            if (derivativeMMCapture != null)
            {
                derivativeMMCapture.StopRecording();
                derivativeMMCapture.DataAvailable -= DerivativeMMCapture_DataAvailable;
                derivativeMMCapture.Dispose();
                derivativeMMCapture = null;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    /// <summary>
    /// Runs on the loopback thread; it polls every 10 ms, encoding whatever has accumulated, until
    /// StopLoopback aborts it.
    /// </summary>
    internal void LoopbackLoop()
    {
        bool running = true;
        while (running)
        {
            try
            {
                if (GetSampleRate() != 0)
                {
                    StartDerivativeCapture();
                    lock (derivativeSource) EncodeDerivative();
                }
                Thread.Sleep(10);
            }
            catch (ThreadAbortException)
            {
                running = false;
                Thread.ResetAbort();
            }
        }

        StopDerivativeCapture();
    }

    private int derivativeOpus_Frame_Bytes;
    private OpusEncoder derivativeEncoder = null;
    private byte[] derivativeFrame = new byte[0];

    /// <summary>
    /// Encodes every whole frame accumulated since the last call, then moves the leftover bytes to
    /// the front. With a frame size of 640 bytes and Position 1500, two frames (1280 bytes) are
    /// encoded, 220 bytes are moved to offset 0, and Position ends at 220, so the next write
    /// appends after them.
    /// </summary>
    private void EncodeDerivative()
    {
        long myByteTotal = derivativeSource.Position;

        if (myByteTotal >= derivativeOpus_Frame_Bytes)
        {
            derivativeSource.Position = 0;

            while (derivativeSource.Position + derivativeOpus_Frame_Bytes <= myByteTotal)
            {
                if (derivativeFrame.Length != derivativeOpus_Frame_Bytes)
                {
                    derivativeFrame = new byte[derivativeOpus_Frame_Bytes];
                }

                derivativeSource.Read(derivativeFrame, 0, derivativeOpus_Frame_Bytes);

                byte[] encoded;
                int encodedLength;
                encoded = derivativeEncoder.Encode(derivativeFrame, derivativeFrame.Length, out encodedLength);
                byte[] encodedOut = encoded;
                // The packet is trimmed to encodedLength whenever that differs from the frame
                // length.
                if (derivativeFrame.Length != encodedLength)
                {
                    encodedOut = new byte[encodedLength];
                    Array.Copy(encoded, encodedOut, encodedLength);
                }

                OnDistributedByteDerivativeEvent?.Invoke(encodedOut);
            }

            if (derivativeSource.Position < myByteTotal)
            {
                //copy memory from position to position
                byte[] output = new byte[myByteTotal - derivativeSource.Position]; //setting new length
                derivativeSource.Read(output, 0, output.Length);
                derivativeSource.Position = 0;
                derivativeSource.Write(output, 0, output.Length);
            }
            else
            {
                //empty, no bytes leftover
                derivativeSource.Position = 0;
            }
        }
    }

    /// <summary>
    /// Runs on the loopback capture's own thread; each block is converted to 16 kHz mono and
    /// appended under the same lock that EncodeDerivative uses, and any exception drops the block.
    /// </summary>
    private void DerivativeMMCapture_DataAvailable(object sender, WaveInEventArgs e)
    {
        try
        {
            if (e.BytesRecorded > 0)
            {
                lock (derivativeSource)
                {
                    byte[] resampled = ResampleToMono16(e.Buffer, e.BytesRecorded, derivativeMMCapture.WaveFormat);
                    derivativeSource.Write(resampled, 0, resampled.Length);

                    // Past 1,000,000 unencoded bytes, Position returns to 0, so the backlog is
                    // discarded and overwritten.
                    if (derivativeSource.Position > 1000000)
                        derivativeSource.Position = 0;
                }
            }
        }
        catch { }
    }


    #endregion

    private int CHUNK_SIZE;
    private int OPUS_FRAME_BYTES;
    private OpusEncoder opusEncoder = null;

    private WasapiCapture capture = null;

    /// <summary>
    /// Running total of encoded bytes produced since the last restart.
    /// </summary>
    private ulong compressedPosition = 0;
    /// <summary>
    /// Scratch buffer reused by readFully on every call, so readFully must not run on two threads
    /// at once.
    /// </summary>
    private byte[] readTestBuffer = new byte[10240];

    /// <summary>
    /// Sliding window of the last 15 per-frame peaks, about 300 ms at 20 ms per frame; SetLevel
    /// receives its maximum.
    /// </summary>
    internal List<int> Levels = new List<int>();

    /// <summary>
    /// Per-second capture statistics read and reset by PrintCaptureStatistics;
    /// OnAudioCaptureDataAvailable and ReceivedSample add to the counters.
    /// </summary>
    private int lastStatisticsSecond = 0;
    private int statisticsIntervals = 0;
    private int bytesRecordedPerSecond = 0;
    private int dataTotalByteCount = 0;
    private int callbacksPerSecond = 0;
    private int bytesRecordedSum = 0;
    private byte[] waveBytes = new byte[0];
    private int statisticsWarmup = 3;
    private byte[] byteDerivative = new byte[0];

    /// <summary>
    /// Receive each encoded microphone packet, trimmed to its exact length.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private AudioDataHandler OnDistributedByteEvent;
    /// <summary>
    /// Receive each encoded loopback packet.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private AudioDataHandler OnDistributedByteDerivativeEvent;
    /// <summary>
    /// Receive the raw WASAPI buffer before any conversion.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private AudioDataHandler OnRawDataEvent;
    /// <summary>
    /// Invoked when AudioInputs reports a pending restart, just before the capture is stopped.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Action OnCaptureFailure;

    /// <summary>
    /// Serializes Dispose.
    /// </summary>
    private object _locker = new object();

    /// <summary>
    /// When set, ReceivedSample converts blocks through this stream instead of taking the mono
    /// path.
    /// </summary>
    AcmStream myReceivingCompression = null;
    /// <summary>
    /// 16-bit mono PCM waiting to be cut into frames; touched only under lock(Input), and compacted
    /// the same way as derivativeSource.
    /// </summary>
    MemoryStream memoryReceivingData = new MemoryStream();
    /// <summary>
    /// Raw bytes written by the WASAPI callback under a lock on this stream; ReceivedSample drains
    /// it completely on each call.
    /// </summary>
    MemoryStream deviceToRead = new MemoryStream();
    private byte[] waveBytesToRead = new byte[0];
    /// <summary>
    /// Set after each capture start attempt and cleared by StopCapture; it decides whether
    /// StopCapture disposes anything.
    /// </summary>
    private bool myIsRecording = false;

    /// <summary>
    /// Converts one block to 16-bit mono at 16000 Hz; a zero-length block yields an empty
    /// array.
    /// </summary>
    public byte[] ResampleToMono16(byte[] byteBuffer, int bytesRecorded, WaveFormat myWaveFormat)
    {
        if (bytesRecorded == 0) return new byte[0];

        using (MemoryStream newMem = new MemoryStream(byteBuffer, 0, bytesRecorded))
        using (RawSourceWaveStream newSource = new RawSourceWaveStream(newMem, myWaveFormat))
        {
            WaveToSampleProvider sampleProvider = new WaveToSampleProvider(newSource);

            // NAudio's StereoToMonoSampleProvider accepts only two-channel input, so a source with
            // any other channel count throws here and the calling callback drops that block. With
            // both volumes at 1 the mono sample is the sum of the two channels: 0.6 and 0.6 give
            // 1.2, which the 16-bit conversion clips to full scale.
            StereoToMonoSampleProvider ConvertStereoIntoMono = new StereoToMonoSampleProvider(sampleProvider)
            {
                LeftVolume = 1f,
                RightVolume = 1f
            };

            WdlResamplingSampleProvider resampler = new WdlResamplingSampleProvider(ConvertStereoIntoMono, 16000);

            // Perform the conversion:
            var k = new SampleToWaveProvider16(resampler);

            // Each block is resampled on its own, so no resampler state carries over from one
            // block to the next.
            byte[] convertResult = readFully(k);

            return convertResult;
        }
    }

    /// <summary>
    /// Reads the provider until it returns 0 bytes and returns everything read as one array.
    /// </summary>
    byte[] readFully(IWaveProvider stream)
    {
        int bytesRead;
        using (MemoryStream ms = new MemoryStream())
        {
            int totalRead = 0;

            while ((bytesRead = stream.Read(readTestBuffer, 0, readTestBuffer.Length)) > 0)
            {
                ms.Write(readTestBuffer, 0, bytesRead);
                totalRead += bytesRead;
            }
            return ms.ToArray();
        }
    }

    /// <summary>
    /// Drains the bytes captured since the last call, cuts them into frames, measures each frame's
    /// level, processes and boosts it, then Opus-encodes it and hands the packet to the encoded
    /// handlers.
    /// </summary>
    private void ReceivedSample()
    {
        bool hasData = false;

        lock (deviceToRead)
        {
            // The lock is held only while copying, so the WASAPI callback is not blocked during
            // encoding; resetting Position makes the callback write from the start again.
            if (deviceToRead.Position > 0)
            {
                if (waveBytesToRead.Length != deviceToRead.Position)
                {
                    waveBytesToRead = new byte[deviceToRead.Position];
                }

                int ADD_BY_DURATION = (int)deviceToRead.Position;
                deviceToRead.Position = 0;
                deviceToRead.Read(waveBytesToRead, 0, ADD_BY_DURATION);
                deviceToRead.Position = 0;
                hasData = true;
            }
        }

        if (!hasData)
            return;

        lock (Input)
        {
            // A pending restart drops the block that was just drained.
            if (Input.PollRestartAudio())
                return;

            if (myReceivingCompression != null)
            {
                // Only blocks that fit the converter's source buffer are converted; larger ones
                // are skipped.
                if (waveBytesToRead.Length <= myReceivingCompression.SourceBuffer.Length)
                {
                    Buffer.BlockCopy(waveBytesToRead, 0, myReceivingCompression.SourceBuffer, 0, waveBytesToRead.Length);
                    int cc;
                    int convertedCount = myReceivingCompression.Convert(waveBytesToRead.Length, out cc);
                    memoryReceivingData.Write(myReceivingCompression.DestBuffer, 0, convertedCount);
                }
            }
            else
            {
                // The capture format is mono in every case set by this class, so blocks are
                // normally appended unchanged.
                if (waveFormat.Channels == 1)
                {
                    memoryReceivingData.Write(waveBytesToRead, 0, waveBytesToRead.Length);
                }
                else
                {
                    // Keeps the first 16-bit sample of every 4-byte pair, so for 16-bit stereo
                    // bytes L0 L0 R0 R0 L1 L1 R1 R1 it copies bytes 0, 1, 4 and 5, the left
                    // channel.
                    byte[] convertToMono = new byte[waveBytesToRead.Length / 2];
                    int xio = 0;
                    while (xio < convertToMono.Length)
                    {
                        convertToMono[xio] = waveBytesToRead[xio * 2];
                        convertToMono[xio + 1] = waveBytesToRead[(xio * 2) + 1];
                        xio += 2;
                    }
                    memoryReceivingData.Write(convertToMono, 0, convertToMono.Length);
                }
            }

            // No framing happens until a restart has set the frame size.
            if (OPUS_FRAME_BYTES == 0)
                return;

            long myByteTotal = memoryReceivingData.Position;

            if (myByteTotal >= OPUS_FRAME_BYTES)
            {
                memoryReceivingData.Position = 0;

                while (memoryReceivingData.Position + OPUS_FRAME_BYTES <= myByteTotal)
                {
                    if (compressedFrame.Length != OPUS_FRAME_BYTES)
                    {
                        compressedFrame = new byte[OPUS_FRAME_BYTES];
                    }

                    if (converted.Length != OPUS_FRAME_BYTES / 2)
                    {
                        converted = new short[OPUS_FRAME_BYTES / 2];
                    }

                    memoryReceivingData.Read(compressedFrame, 0, OPUS_FRAME_BYTES);
                    dataTotalByteCount += compressedFrame.Length;

                    // The level is taken from the raw frame before processing and boost.
                    short[] orgSampleShort = new short[compressedFrame.Length / 2];

                    Buffer.BlockCopy(compressedFrame, 0, orgSampleShort, 0, compressedFrame.Length);

                    // Only the largest signed sample counts, so negative peaks are ignored. A peak
                    // of 16384 gives 16384 * 100 / 32767 * 2, about 100, and full scale gives 200.
                    short max = orgSampleShort.Max();
                    // MaxVolume 100*Max/32767 is between 0 100 90% = *2f
                    int volt = (int)(max * 100f / 32767f * 2f);
                    Levels.Add(volt);

                    if (Levels.Count > 15)
                    {
                        Levels.RemoveAt(0);
                    }

                    SetLevel(Levels.Max());

                    // The processor is fed the 20 ms frame as two 10 ms halves of GetSampleRate()
                    // / 100 samples; at 48000 Hz each half is 480 samples or 960 bytes. This
                    // relies on OPUS_FRAME_BYTES covering exactly those two halves.
                    if (Input.UsesAudioPostProcessing && !isPreviewCapture)
                    {
                        lock (SyncRoot)
                        {
                            if (Processor != null)
                            {
                                int bufferSize = GetSampleRate() / 100;
                                short[] conv = new short[bufferSize];

                                Buffer.BlockCopy(compressedFrame, 0, conv, 0, (bufferSize) * 2);
                                // The array is pinned so the native call gets a fixed address, and
                                // the handle is freed right after.
                                var promeHandle = GCHandle.Alloc(conv, GCHandleType.Pinned);
                                Processor.ProcessStream(promeHandle.AddrOfPinnedObject(), (bufferSize) * 2);
                                promeHandle.Free();

                                Buffer.BlockCopy(conv, 0, converted, 0, (bufferSize) * 2);

                                Buffer.BlockCopy(compressedFrame, (bufferSize) * 2, conv, 0, (bufferSize) * 2);
                                promeHandle = GCHandle.Alloc(conv, GCHandleType.Pinned);
                                Processor.ProcessStream(promeHandle.AddrOfPinnedObject(), (bufferSize) * 2);
                                promeHandle.Free();

                                Buffer.BlockCopy(conv, 0, converted, (bufferSize) * 2, (bufferSize) * 2);
                            }
                            else
                            {
                                Buffer.BlockCopy(compressedFrame, 0, converted, 0, compressedFrame.Length);
                            }

                            // Boost runs on the processed samples, and the result is copied back
                            // into compressedFrame for encoding.
                            ApplyBoost();
                            Buffer.BlockCopy(converted, 0, compressedFrame, 0, compressedFrame.Length);
                        }
                    }
                    else
                    {
                        Buffer.BlockCopy(compressedFrame, 0, converted, 0, compressedFrame.Length);
                        ApplyBoost();
                        Buffer.BlockCopy(converted, 0, compressedFrame, 0, compressedFrame.Length);
                    }

                    if (opusEncoder != null)
                    {
                        byte[] encoded;
                        int encodedLength;
                        encoded = opusEncoder.Encode(compressedFrame, compressedFrame.Length, out encodedLength);
                        if (encoded != null)
                        {
                            compressedPosition += (ulong)encodedLength;

                            byte[] encodedOut = encoded;
                            // The encoder's buffer is copied to exactly encodedLength bytes before
                            // it goes to the handlers.
                            if (encoded.Length != encodedLength)
                            {
                                encodedOut = new byte[encodedLength];
                                Array.Copy(encoded, encodedOut, encodedLength);
                            }

                            OnDistributedByteEvent?.Invoke(encodedOut);
                        }
                    }
                    else
                    {
                        return;
                    }
                }

                // Compaction: with a frame size of 1920 bytes and 5000 bytes buffered, two frames
                // (3840 bytes) are encoded, 1160 bytes are moved to offset 0, and Position ends at
                // 1160.
                if (memoryReceivingData.Position < myByteTotal)
                {
                    //copy memory from position to position
                    byte[] output = new byte[myByteTotal - memoryReceivingData.Position]; //setting new length
                    memoryReceivingData.Read(output, 0, output.Length);
                    memoryReceivingData.Position = 0;
                    memoryReceivingData.Write(output, 0, output.Length);
                }
                else
                {
                    //empty, no bytes leftover
                    memoryReceivingData.Position = 0;
                }
            }
        }
    }

    /// <summary>
    /// Above 85, the gain grows by 1/8 for each step: 93 gives 1 + 8/8 = 2.0, and 100 gives 2.875.
    /// The results are clamped to the 16-bit range before the meter is fed.
    /// </summary>
    private void ApplyBoost()
    {
        if (Input.CurrentPreferred.preferredVolume > 85)
        {
            int over = Input.CurrentPreferred.preferredVolume - 85;
            float gain = 1f + over / 8f;
            for (int i = 0; i < converted.Length; i++)
            {
                double value = (int)(converted[i] * gain);
                if (value < -32768d)
                    value = -32768d;
                if (value > 32767d)
                    value = 32767d;

                converted[i] = (short)value;
            }
        }

        if (!EasyConfConnectLibV2.Net.Models.GlobalObjects.IsSlowMachine)
        {
            for (int i = 0; i < converted.Length; i++)
            {
                Meter.AddSample((ushort)Math.Abs((int)converted[i]));
            }
        }
    }

    /// <summary>
    /// Scales samples by LinearVolume percent. Below 100 no clamp is needed; from 100 up the
    /// results are clamped, so 30000 at 150 gives 45000, which becomes 32767.
    /// </summary>
    private void ApplyLinearVolume()
    {
        if (Input.LinearVolume < 100)
        {
            for (int i = 0; i < converted.Length; i++)
            {
                converted[i] = (short)((converted[i] * (Input.LinearVolume)) / 100);
            }
        }
        else
        {
            for (int i = 0; i < converted.Length; i++)
            {
                int value = (int)(((converted[i] * Input.LinearVolume)) / 100);
                if (value < -32768)
                    value = -32768;
                if (value > 32767)
                    value = 32767;

                converted[i] = (short)value;
            }
        }
    }

    /// <summary>
    /// Runs its body once per change of the wall-clock second: it logs and resets the per-second
    /// counters. The first four changes after a reset only clear the sum, because the
    /// post-decrement check passes only once statisticsWarmup has fallen below 0. From the fifth
    /// change on, it logs the average bytes per second.
    /// </summary>
    private void PrintCaptureStatistics()
    {
        DateTime now = DateTime.Now;
        if (now.Second != lastStatisticsSecond)
        {
            now = DateTime.Now;
            lastStatisticsSecond = now.Second;
            Console.WriteLine(string.Format(StringTable.ctw(-1219218650), callbacksPerSecond, bytesRecordedPerSecond, dataTotalByteCount));
            bytesRecordedSum += bytesRecordedPerSecond;
            bytesRecordedPerSecond = 0;
            callbacksPerSecond = 0;
            dataTotalByteCount = 0;

            if (statisticsWarmup-- < 0)
            {
                statisticsIntervals++;
                Console.WriteLine(StringTable.ctw(-1219218569) + (bytesRecordedSum / statisticsIntervals).ToString());
            }
            else
            {
                bytesRecordedSum = 0;
                statisticsIntervals = 0;
            }
        }
    }

    /// <summary>
    /// Runs on the WASAPI capture thread. The sample stamp that feeds the watchdog is updated even
    /// while the input is inactive, but only an active input's audio is buffered.
    /// </summary>
    private void OnAudioCaptureDataAvailable(object sender, WaveInEventArgs e)
    {
        if (e.Buffer == null)
            return;

        try
        {
            if (e.BytesRecorded > 0)
            {
                Input.LastReceivedSampleStamp = DateTime.Now;

                if (Input.Active)
                {
                    // Handlers receive the whole Buffer array, not trimmed to BytesRecorded.
                    OnRawDataEvent?.Invoke(e.Buffer);

                    bytesRecordedPerSecond += e.BytesRecorded;
                    callbacksPerSecond++;

                    lock (deviceToRead)
                    {
                        deviceToRead.Write(e.Buffer, 0, e.BytesRecorded);
                        // Past 1,000,000 bytes not yet drained, Position returns to 0 and the
                        // backlog is overwritten.
                        if (deviceToRead.Position > 1000000)
                            deviceToRead.Position = 0;
                    }

                    DataReady.Set();
                }
            }
        }
        catch { }
    }

    /// <summary>
    /// Same compare-and-swap pattern as AddLevelChangedHandler, applied to the encoded-packet
    /// handlers.
    /// </summary>
    public void AddEncodedHandler(AudioDataHandler handler)
    {
        //Copy to a temporary variable to be thread-safe.
        AudioDataHandler ByteEventHandler = OnDistributedByteEvent;
        AudioDataHandler newByteEventHandler;
        do
        {
            newByteEventHandler = ByteEventHandler;
            ByteEventHandler = System.Threading.Interlocked.CompareExchange(ref OnDistributedByteEvent, newByteEventHandler + handler, newByteEventHandler);
        } while (ByteEventHandler != newByteEventHandler);
    }

    public void RemoveEncodedHandler(AudioDataHandler handler)
    {
        //Copy to a temporary variable to be thread-safe.
        AudioDataHandler ByteEventHandler = OnDistributedByteEvent;
        AudioDataHandler newByteEventHandler;
        do
        {
            newByteEventHandler = ByteEventHandler;
            ByteEventHandler = System.Threading.Interlocked.CompareExchange(ref OnDistributedByteEvent, newByteEventHandler - handler, newByteEventHandler);
        } while (ByteEventHandler != newByteEventHandler);
    }

    /// <summary>
    /// Same compare-and-swap pattern, applied to the loopback chunk handlers.
    /// </summary>
    public void AddChunkHandler(AudioDataHandler handler)
    {
        //Copy to a temporary variable to be thread-safe.
        AudioDataHandler ByteEventHandler = OnDistributedByteDerivativeEvent;
        AudioDataHandler newByteEventHandler;
        do
        {
            newByteEventHandler = ByteEventHandler;
            ByteEventHandler = System.Threading.Interlocked.CompareExchange(ref OnDistributedByteDerivativeEvent, newByteEventHandler + handler, newByteEventHandler);
        } while (ByteEventHandler != newByteEventHandler);
    }

    public void RemoveChunkHandler(AudioDataHandler handler)
    {
        //Copy to a temporary variable to be thread-safe.
        AudioDataHandler ByteEventHandler = OnDistributedByteDerivativeEvent;
        AudioDataHandler newByteEventHandler;
        do
        {
            newByteEventHandler = ByteEventHandler;
            ByteEventHandler = System.Threading.Interlocked.CompareExchange(ref OnDistributedByteDerivativeEvent, newByteEventHandler - handler, newByteEventHandler);
        } while (ByteEventHandler != newByteEventHandler);
    }

    /// <summary>
    /// Same compare-and-swap pattern, applied to the raw PCM handlers.
    /// </summary>
    public void AddPcmHandler(AudioDataHandler handler)
    {
        //Copy to a temporary variable to be thread-safe.
        AudioDataHandler ByteEventHandler = OnRawDataEvent;
        AudioDataHandler newByteEventHandler;
        do
        {
            newByteEventHandler = ByteEventHandler;
            ByteEventHandler = System.Threading.Interlocked.CompareExchange(ref OnRawDataEvent, newByteEventHandler + handler, newByteEventHandler);
        } while (ByteEventHandler != newByteEventHandler);
    }

    public void RemovePcmHandler(AudioDataHandler handler)
    {
        //Copy to a temporary variable to be thread-safe.
        AudioDataHandler ByteEventHandler = OnRawDataEvent;
        AudioDataHandler newByteEventHandler;
        do
        {
            newByteEventHandler = ByteEventHandler;
            ByteEventHandler = System.Threading.Interlocked.CompareExchange(ref OnRawDataEvent, newByteEventHandler - handler, newByteEventHandler);
        } while (ByteEventHandler != newByteEventHandler);
    }

    /// <summary>
    /// Same compare-and-swap pattern, applied to the capture-failure handlers.
    /// </summary>
    public void AddRestartHandler(Action handler)
    {
        //Copy to a temporary variable to be thread-safe.
        Action restartHandler = OnCaptureFailure;
        Action newRestartHandler;
        do
        {
            newRestartHandler = restartHandler;
            restartHandler = System.Threading.Interlocked.CompareExchange(ref OnCaptureFailure, newRestartHandler + handler, newRestartHandler);
        } while (restartHandler != newRestartHandler);
    }

    public void RemoveRestartHandler(Action handler)
    {
        //Copy to a temporary variable to be thread-safe.
        Action restartHandler = OnCaptureFailure;
        Action newRestartHandler;
        do
        {
            newRestartHandler = restartHandler;
            restartHandler = System.Threading.Interlocked.CompareExchange(ref OnCaptureFailure, newRestartHandler - handler, newRestartHandler);
        } while (restartHandler != newRestartHandler);
    }

    /// <summary>
    /// Removes each handler in a snapshot of the invocation list; a handler added by another thread
    /// after the snapshot stays subscribed.
    /// </summary>
    public void ClearEncodedHandlers()
    {
        if (OnDistributedByteEvent != null)
        {
            foreach (Delegate handler in OnDistributedByteEvent.GetInvocationList())
            {
                RemoveEncodedHandler((AudioDataHandler)handler);
            }
        }
    }

    /// <summary>
    /// A second call finds the running flag false and returns at once. Otherwise it unsubscribes
    /// from the stream, stops the capture loop and waits up to 2 s for it, stops the capture,
    /// releases the processor under SyncRoot, then closes the wait handle and disposes the
    /// converter and the encoder.
    /// </summary>
    public void Dispose()
    {
        if (captureAudioData_ThreadRunning == false)
            return;

        lock (_locker)
        {
            FormEasyConfConnect.MainLiveAudioVideoStream.OnMicrophoneVolumeChange -= XEasyConfConnect_OnMicrophoneVolumeChange;
            FormEasyConfConnect.MainLiveAudioVideoStream.OnParticipantChange -= Instance_OnParticipantChange;
            captureAudioData_ThreadRunning = false;
            if (captureAudioData_Thread != null)
            {
                captureAudioData_Thread.Join(2000);
            }
            captureAudioData_Thread = null;

            StopCapture();

            lock (SyncRoot)
            {
                if (Processor != null)
                {
                    Processor.Release();
                    Processor = null;
                }
            }

            DataReady.Close();

            if (myReceivingCompression != null)
            {
                myReceivingCompression.Dispose();
                myReceivingCompression = null;
            }

            if (opusEncoder != null)
            {
                opusEncoder.Dispose();
                opusEncoder = null;
            }

        }
    }
}
