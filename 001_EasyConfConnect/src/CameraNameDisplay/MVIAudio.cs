/*
 * Mixes decoded Opus audio from one or more per-source jitter buffers into a single 16-bit PCM
 * stream for playback. The constructor creates an internal buffer, which _AudioInput_OpusEvent
 * feeds, and starts a background thread. While output is enabled and any buffer holds data, that
 * thread pulls 2230 samples from each buffer, sums and scales them, and updates a running peak
 * volume. It then reports the frame to the bound input's echo canceller and passes it to the
 * display's PlayBuffer. Each MVIAudioBuffer guards its packet list with its own lock, while
 * AudioLocker guards the list of buffers. The buffers release data against MinimumBufferSize,
 * which stays 0 until RestartAudioDevice computes it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using POpusCodec;
using POpusCodec.Enums;
using GalmeTo.Utility;
using static GalmeTo.GlobalObjects;
using GlobalSharedDataLib.GalmeTo.Models;
using System.IO;
using HelperClasses;
using EasyConfConnectLibV2.Net.Models;
using GalmeTo;
using GlobalSharedDataLib.GalmeTo.UDPMessage;
using GlobalSharedDataLib;
using System.Runtime.CompilerServices;
using AudioProcessingModuleCs.Media.Dsp;

namespace CameraNameDisplay
{
    public class MVIAudio
    {
        //Audio Output Stream and Buffer
        private GlobalSharedDataLib.GalmeTo.Models.AudioOutputs audioOutputSettings;
        /// <summary>
        /// Milliseconds per buffer unit. RestartAudioDevice triples it, so at 16000 Hz mono
        /// MinimumBufferSize = 60 * 3 * 16 = 2880 samples (180 ms).
        /// </summary>
        private const int AUDIOBUFFERDURATION = 60;  //60ms audio buffer

        public static object audioprocessinglocker = new object();
        /// <summary>
        /// When set, GetSamples first cuts each buffer down to its five newest packets before
        /// reading.
        /// </summary>
        internal static bool DEBUGClearAudioBuffer = false;
        public string Name = "";
        /// <summary>
        /// Registered in audioBuffers like any other source, so the mixing thread reads it without
        /// special handling.
        /// </summary>
        private MVIAudioBuffer internalPlaybackBuffer;
        /// <summary>
        /// Both sizes are counted in samples and stay 0 until RestartAudioDevice runs.
        /// </summary>
        public int SamplesBufferSize;
        public int MinimumBufferSize;
        internal System.DateTime LastTimestamp = System.DateTime.MinValue;
        private object AudioLocker = new object();
        /// <summary>
        /// Rate in Hz used to size the buffers and to create each buffer's decoder.
        /// RestartAudioDevice sets it to 16000 on every path.
        /// </summary>
        private int CurrentAudioFrequency = 16000;
        /// <summary>
        /// Optional input whose echo canceller is told about every frame that is played or handed
        /// out.
        /// </summary>
        private AudioInput BoundAudioInput = null;

        /// <summary>
        /// audioOutputSettings is assigned before the thread starts, because the thread reads it on
        /// its first pass. Any exception here is swallowed, which can leave the object partly
        /// initialised.
        /// </summary>
        public MVIAudio(GlobalSharedDataLib.GalmeTo.Models.AudioOutputs audioOutput, AudioInput BoundAudioInput = null)
        {
            try
            {
                this.audioOutputSettings = audioOutput;
                this.BoundAudioInput = BoundAudioInput;
                this.internalPlaybackBuffer = CreateAudioBuffer(80, "Internal buffer");
                Thread thd = new Thread(ProcessAudioThreader);
                thd.IsBackground = true;
                thd.Start();
            }
            catch { }
        }

        /// <summary>
        /// Decodes with timestamp 0 into the internal buffer. A packet that decodes to null is
        /// dropped there.
        /// </summary>
        internal void _AudioInput_OpusEvent(byte[] sample)
        {
            this.internalPlaybackBuffer.DecodeAndAddSample(new PacketAndStamp(sample, 0));
        }

        private double _LastPeakVolume = 0;
        /// <summary>
        /// The setter raises OnPeakVolumeNotification on every assignment, even when the value is
        /// unchanged. That assignment happens on the mixing thread.
        /// </summary>
        internal double LastPeakVolume
        {
            get { 
                    return _LastPeakVolume; 
                }
            set
            {
                    _LastPeakVolume = value;
                    OnPeakVolumeNotification?.Invoke(_LastPeakVolume);
            }
        }

        internal event OnPeakVolumeNotificationDelegate OnPeakVolumeNotification;
        internal delegate void OnPeakVolumeNotificationDelegate(double value);

        /// <summary>
        /// Integer division truncates the rate to whole kHz. At 16000 Hz this gives
        /// SamplesBufferSize = 1000 * 16 = 16000 (one second) and MinimumBufferSize = 180 * 16 =
        /// 2880. When the bound input uses the echo suppressor, it also calls SetupAEC(false).
        /// </summary>
        public void RestartAudioDevice ()
        {
            try
            {
                CurrentAudioFrequency = 16000;
                if (BoundAudioInput != null)
                {
                    if (BoundAudioInput.audioInputSettings.UseEchoSuppressor == true)
                    {
                        CurrentAudioFrequency = 16000;
                        BoundAudioInput.SetupAEC(false);
                    }
                }
                Int32 Channels = 1;
                SamplesBufferSize = 1000 * (CurrentAudioFrequency/1000) * Channels;
                MinimumBufferSize = AUDIOBUFFERDURATION*3 * (CurrentAudioFrequency/1000) * Channels;
            }
            catch { }
        }

        /// <summary>
        /// Sources mixed by GenerateSamplesFromAudioBuffers. Every read and change happens under
        /// AudioLocker.
        /// </summary>
        private List<MVIAudioBuffer> audioBuffers = new List<MVIAudioBuffer>();
     
        internal bool DoRestartAudioDevice = true;
        internal float LastMasterVolume = 0;
        internal bool LastMuteState = false;

        public void Stop()
        {
        }

        public double Low = 1;
        public double Mid = 1;
        public double High = 1;

        /// <summary>
        /// When true, the thread returns at its next check and clears the flag first.
        /// </summary>
        private bool StopAudioThread = false;

        /// <summary>
        /// Adding the buffer under AudioLocker means the mixer picks it up on its next pass and
        /// never while it is iterating.
        /// </summary>
        public MVIAudioBuffer CreateAudioBuffer(float volume, string name)
        {
            lock (AudioLocker)
            {
                Console.WriteLine("Created: " + name);
                MVIAudioBuffer buf = new MVIAudioBuffer(volume, name, this);
                audioBuffers.Add(buf);
                return buf;
            }
        }

        /// <summary>
        /// The decoder is disposed inside the lock, so a mixing pass that holds AudioLocker can
        /// never read a buffer that is halfway through removal.
        /// </summary>
        public void RemoveAudioBuffer(MVIAudioBuffer buffer)
        {
            lock (AudioLocker)
            {
                Console.WriteLine("removed: " + buffer.AudioName);
                audioBuffers.Remove(buffer);
                buffer.Dispose();
            }
        }

        /// <summary>
        /// One decoded packet plus its stamp. max is the highest signed value, not the absolute
        /// peak. An empty or null sample makes Max throw, and because that is caught, max stays 0.
        /// </summary>
        internal class SampleTimestampCombo
        {
            internal short[] sample;
            internal uint SampleTime;
            internal short max = 0;
            /// <summary>
            /// Marks a packet already shortened to a 20-sample crossfade, so
            /// TryRemoveEntryFromQueue treats it as a stop and never shortens it twice.
            /// </summary>
            internal bool IsAdjusted = false;

            internal SampleTimestampCombo(short[] Argsample, uint Argtime)
            {
                sample = Argsample;
                SampleTime = Argtime;
                try
                {
                    max = sample.Max();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// A jitter buffer for a single source. Packets are kept in arrival order, not sorted by
        /// timestamp. Reads return fixed-size blocks, and packets are split across reads where
        /// needed.
        /// </summary>
        public class MVIAudioBuffer
        {
            private MVIAudio parent;
            private OpusDecoder _decoder;
            private List<SampleTimestampCombo> sampleAndTimestampList;
            private object bufferLocker = new object();
            /// <summary>
            /// Stamp of the packet most recently read by GetSamples.
            /// </summary>
            public uint LastUsedtimeStamp = 0;

            /// <summary>
            /// Scan packets to determine minimum and average volume level
            /// </summary>
            private List<short> MaxValues = new List<short>();
            /// <summary>
            /// Holds the last 200 values of the five-packet peak. Their minimum becomes AvergeMin.
            /// </summary>
            private List<short> AverageMaxValues = new List<short>();
            /// <summary>
            /// Quietest recent level. TryRemoveEntryFromQueue uses it as its silence reference.
            /// </summary>
            private short AvergeMin = 0;
            private int AudioReductionCnt = 0;

            public string AudioName = "";

            /// <summary>
            /// The five 32767 seeds leave MaxValues one at a time as packets arrive. So the first
            /// four peaks pushed into AverageMaxValues are 32767, and AvergeMin reflects real audio
            /// only from the fifth packet onward.
            /// </summary>
            public MVIAudioBuffer(float volume, string name, MVIAudio parent)
            {
                this.parent = parent;

                sampleAndTimestampList = new List<SampleTimestampCombo>();
                Volume = volume;
                AudioName = name;
                DeleteLogging();

                //Make sure we always are able to find 3 peaks to determine maximum level
                for (int t = 0; t < 5; t++)
                {
                    MaxValues.Add(32767);
                }
            }



            public float Volume = 1;

            public int bufferPointer = 0;
            /// <summary>
            /// True while the buffer is waiting to refill. In that state GetSamples releases
            /// nothing until more than MinimumBufferSize samples are queued. Once false, it keeps
            /// draining until the queue is empty.
            /// </summary>
            public bool ZeroPassed = true;


            public static bool DEBUGAutoReduceAudioQueue = true;
            public static bool DEBUGFillDuplicateAudio = false;// Dirty Debug feature to fill the queue with duplicated samples for testing bufferspace

            private int LastDecodedId = -1;
            private int lastDecodedFrequency = -1;
            private BinaryWriter bwStream = null;
             

            internal static void DeleteLogging()
            {
            }

            internal void ClearSamples()
            {
                lock (bufferLocker)
                {
                    this.sampleAndTimestampList.Clear();
                }
            }

            /// <summary>
            /// Reinterprets the raw bytes as 16-bit samples in machine byte order. For example, 640
            /// bytes become 320 samples, which is 20 ms at 16 kHz. An odd length makes BlockCopy
            /// throw, because the array holds only length/2 shorts.
            /// </summary>
            public void AddSample(byte[] sample, int length, uint audioStamp)
            {
                short[] shortSample = new short[length / 2];
                Buffer.BlockCopy(sample, 0, shortSample, 0, length);

                InsertSample(shortSample, audioStamp);
            }

            /// <summary>
            /// Countdown that GetSamples sets to 50 whenever any packet is queued. The mixer
            /// decrements it each pass and mixes this buffer only while it is above zero, so a
            /// source that goes quiet keeps contributing, as zeros or null, for up to 50 passes.
            /// </summary>
            public int DataAvailable = 0;

            /// <summary>
            /// Releases only the decoder. Queued samples are left in place.
            /// </summary>
            public void Dispose()
            {
                if (_decoder != null)
                {
                    _decoder.Dispose();
                }
            }

            /// <summary>
            /// Appends at the tail, then updates the peak statistics under the same lock. For
            /// example, if the last five packet peaks are 900, 1200, 400, 700 and 800, then 1200
            /// goes into AverageMaxValues, and AvergeMin is the smallest such value among the last
            /// 200.
            /// </summary>
            public void InsertSample(short[] sample, uint audioStamp)
            {
                SampleTimestampCombo audiopacket = new SampleTimestampCombo(sample, audioStamp);

                lock (bufferLocker)
                {
                    this.sampleAndTimestampList.Add(audiopacket);

                    // Static, so a single request affects only the first insert in any buffer. It
                    // adds the same packet object ten more times.
                    if (DEBUGFillDuplicateAudio)
                    {
                        DEBUGFillDuplicateAudio = false;
                        for (int i = 0; i < 10; i++)
                            this.sampleAndTimestampList.Add(audiopacket);
                    }

                    //Keep the peaks of the last 5 packets
                    this.MaxValues.Add(audiopacket.max);
                    while (this.MaxValues.Count > 5)
                        this.MaxValues.RemoveAt(0);

                    short maxdetected = this.MaxValues.Max();

                    //Track the peak history to find the minimum level
                    this.AverageMaxValues.Add(maxdetected);
                    while (this.AverageMaxValues.Count > 200)
                        this.AverageMaxValues.RemoveAt(0);

                    this.AvergeMin = this.AverageMaxValues.Min();
                }
            }


            /// <summary>
            /// Shortens the queue by one packet when more than MinimumBufferSize samples and more
            /// than three packets are queued. It looks for a quiet run of three consecutive packets
            /// and replaces the middle one of the first such run with a 20-sample crossfade. It
            /// returns true after at most one replacement and false when no run qualifies.
            /// </summary>
            private bool TryRemoveEntryFromQueue(bool process = true)
            {
                int TotalDataAvailable = 0;
                foreach (SampleTimestampCombo e in sampleAndTimestampList)
                    if (e != null)
                        TotalDataAvailable += e.sample.Length;

                //make sure we have still no extreme amount of data in the buffer to remove
                if (TotalDataAvailable > parent.MinimumBufferSize)
                {
                    //make sure we have at least 3 entries
                    if (this.sampleAndTimestampList.Count > 3)
                    {
                        // 1.5 times AvergeMin in integer arithmetic. For example, an AvergeMin of
                        // 400 gives 600.
                        int minlvl = (this.AvergeMin * 1500) / 1000;

                        //Autoremove entries from jitterbuffer to keep latency low

                        for (int i = 0; i < this.sampleAndTimestampList.Count - 3; i++)
                        {
                            bool foundbigenough = false;
                            for (int k = i; k < i + 3; k++)
                            {
                                // A packet breaks the run if it is 20 samples or shorter, was
                                // already adjusted, or peaks above minlvl. Only three consecutive
                                // quiet packets get past this check.
                                if (!((this.sampleAndTimestampList[k].sample.Length > 20) && (this.sampleAndTimestampList[k].IsAdjusted == false)) || (this.sampleAndTimestampList[k].max > minlvl))
                                {
                                    foundbigenough = true;
                                    break;
                                }
                            }
                            if (foundbigenough == false)
                            {
                                short[] sample = this.sampleAndTimestampList[i + 1].sample;

                                int FADESAMPLES = 20;
                                short[] tmp_fadesample = new short[FADESAMPLES];
                                float fFactor = 1;

                                float fStep = 1F / (float)FADESAMPLES;
                                // Output k blends head sample k at weight 1 - k/20 with tail
                                // sample len - 20 + k at weight k/20, with the weight going 1,
                                // 0.95 and so on down to 0.05. A 320-sample packet therefore
                                // collapses to 20 samples that fade from its start into its end.
                                int iCopyPtr = sample.Length - FADESAMPLES;
                                for (int k = 0; k < FADESAMPLES; k++)
                                {
                                    float fTmp_result = ((float)sample[k] * fFactor) + ((float)sample[iCopyPtr++] * (1F - fFactor));
                                    tmp_fadesample[k] = (short)fTmp_result;

                                    fFactor -= fStep;
                                }

                                //Set the first sample to the mixed sample:
                                this.sampleAndTimestampList[i + 1].sample = tmp_fadesample;
                                this.sampleAndTimestampList[i + 1].IsAdjusted = true;

                                TotalDataAvailable = 0;
                                foreach (SampleTimestampCombo e in sampleAndTimestampList)
                                    if (e != null)
                                        TotalDataAvailable += e.sample.Length;

                                // The closer the queue is to the minimum, the closer this gets to
                                // 30. For example, with SamplesBufferSize 16000, MinimumBufferSize
                                // 2880 and 9000 queued: 30 - 6120 * 30 / 13120 = 30 - 13 = 17.
                                AudioReductionCnt = 30 - (TotalDataAvailable - parent.MinimumBufferSize) * 30 / (parent.SamplesBufferSize - parent.MinimumBufferSize);
                                GalmeTo.Utilities.AddUdpMessage(String.Format("Audio: removed a single audio packet to reduce audio queue size. Factor: {0}", AudioReductionCnt));

                                return true;
                            }
                        }
                    }
                }
                return false;
            }


            /// <summary>
            /// The decoder is created on the first packet at the parent's current rate, in mono.
            /// Later changes to that rate do not recreate it. Packets with no data, or whose decode
            /// yields null, are dropped. Exceptions are only written to the console.
            /// </summary>
            public void DecodeAndAddSample(PacketAndStamp EncodedSample)
            {
                try
                {

                    if (this._decoder == null)
                    {
                        this._decoder = new OpusDecoder((SamplingRate)parent.CurrentAudioFrequency, Channels.Mono);
                    }



                    if (EncodedSample.packet != null)
                    {
                        // Decode the frame.
                        short[] pcmData = this._decoder.DecodePacket(EncodedSample.packet);
                        if (pcmData == null)
                        {
                            return;
                        }

                        // Turned into bytes so the data goes through AddSample, which converts it
                        // back into shorts.
                        byte[] DecodedSamples = new byte[pcmData.Length * 2];
                        Buffer.BlockCopy(pcmData, 0, DecodedSamples, 0, pcmData.Length * 2);


                        AddSample(DecodedSamples, DecodedSamples.Length, EncodedSample.stamp);
                        return;
                    }
                }
                catch (Exception rx)
                {
                    Console.WriteLine("Line 296: " + rx.StackTrace);
                }
            }


            //From here, here are only variables to pass information

            internal int Size
            {
                get
                {
                    int TotalDataAvailable = 0;
                    lock (bufferLocker)
                    {
                        foreach (SampleTimestampCombo e in sampleAndTimestampList)
                            if (e != null)
                                TotalDataAvailable += e.sample.Length;
                    }
                    return TotalDataAvailable;
                }
            }

            
            /// <summary>
            /// Always returns an array of AmountOfSamples samples, padded with zeros when the queue
            /// runs out. It returns null only when nothing at all is queued. For example,
            /// requesting 2230 from 320-sample packets takes six whole packets (1920), then 310
            /// from the seventh, and pushes its last 10 samples back to the front with the same
            /// stamp.
            /// </summary>
            public short[] GetSamples(int AmountOfSamples)
            {
                short[] res = new short[AmountOfSamples];
                int AmountToCopyLeft = AmountOfSamples;
                int AmountReceivedSamples = 0;

                lock (bufferLocker)
                {
                    try
                    {
                        if (DEBUGClearAudioBuffer)
                            while (sampleAndTimestampList.Count > 5)
                                sampleAndTimestampList.RemoveAt(0);

                        int TotalDataAvailable = 0;
                        foreach (SampleTimestampCombo e in this.sampleAndTimestampList)
                            if (e != null)
                            {
                                TotalDataAvailable += e.sample.Length;
                                this.DataAvailable = 50;
                            }

                        // Playback starts only once more than MinimumBufferSize samples are queued
                        // (2880 at 16 kHz). After that, any queued data is drained until the
                        // buffer runs dry. While waiting, the returned array is all zeros.
                        if ((TotalDataAvailable > parent.MinimumBufferSize) || (this.sampleAndTimestampList.Count > 0 && this.ZeroPassed == false))
                        {
                            this.ZeroPassed = false;
                            short[] data;
                            while ((AmountToCopyLeft > 0) && (this.sampleAndTimestampList.Count > 0))
                            {
                                data = this.sampleAndTimestampList[0].sample;

                                uint DetectedSampleTimeTmp = this.sampleAndTimestampList[0].SampleTime;
                                LastUsedtimeStamp = DetectedSampleTimeTmp;
                                this.sampleAndTimestampList.RemoveAt(0);

                                if (data.Length >= AmountToCopyLeft)
                                {
                                    Array.Copy(data, 0, res, AmountReceivedSamples, AmountToCopyLeft);
                                    AmountReceivedSamples = AmountOfSamples;
                                    int Remaining = data.Length - AmountToCopyLeft;
                                    if (Remaining > 0)
                                    {
                                        short[] AdditionalData = new short[Remaining];
                                        Array.Copy(data, AmountToCopyLeft, AdditionalData, 0, AdditionalData.Length);

                                        this.sampleAndTimestampList.Insert(0, new SampleTimestampCombo(AdditionalData, DetectedSampleTimeTmp));
                                    }
                                    break;
                                }

                                Array.Copy(data, 0, res, AmountReceivedSamples, data.Length);
                                AmountToCopyLeft -= data.Length;
                                AmountReceivedSamples += data.Length;
                            }
                        }
                        else
                            this.ZeroPassed = true;

                        if (TotalDataAvailable == 0)
                            return null;
                    }
                    catch (Exception err)
                    {
                        // After a failure, the whole queue is discarded and buffering starts again
                        // from empty.
                        GalmeTo.GlobalObjects.utils?.AddMessageStampedUdpAndFile("Audio output: Buffer exception, reason: " + err.Message);
                        this.ZeroPassed = true;
                        this.sampleAndTimestampList.Clear();
                    }
                }

                return res;
            }

            /// <summary>
            /// Linear fade-out over the first Length samples, which must not exceed the array
            /// length. For Length 4 the factors are 1, 0.75, 0.5 and 0.25.
            /// </summary>
            private static void DecreaseUntilMute(short[] tmp_samples, int Length)
            {
                float fFactor = 1;

                float fStep = 1F / (float)Length;

                Console.WriteLine("DecreaseUntilMute");
                for (int i = 0; i < Length; i++)
                {
                    float fTmp_result = (float)tmp_samples[i] * fFactor;
                    tmp_samples[i] = (short)fTmp_result;

                    fFactor -= fStep;
                }
            }


            /// <summary>
            /// Linear fade-in over the first Length samples. For Length 4 the factors are 0, 0.25,
            /// 0.5 and 0.75.
            /// </summary>
            private static void StartMuteThenIncrease(short[] tmp_samples, int Length)
            {
                float fFactor = 0;

                float fStep = 1F / (float)Length;
                Console.WriteLine("StartMuteThenIncrease");
                for (int i = 0; i < Length; i++)
                {
                    float fTmp_result = (float)tmp_samples[i] * fFactor;
                    tmp_samples[i] = (short)fTmp_result;

                    fFactor += fStep;
                }
            }
        }

        /// <summary>
        /// Each pass sleeps 100 ms first, then exits on ForceClosing and waits an extra second
        /// while output is disabled. Errors inside a pass are logged and the loop continues.
        /// Anything escaping the inner loop sleeps one second and re-enters it.
        /// </summary>
        private void ProcessAudioThreader ()
        {
            while (true)
            {
                try
                {
                    while (true)
                    {
                        Thread.Sleep(100);

                        if (EasyConfConnectLibV2.Net.Models.GlobalObjects.ForceClosing)
                            return;
                        if (!audioOutputSettings.Enable)
                        {
                            Thread.Sleep(1000);
                            continue;
                        }

                        try
                        {
                            if (EasyConfConnectLibV2.Net.Models.GlobalObjects.ForceClosing || StopAudioThread)
                            {
                                StopAudioThread = false;
                                return;
                            }

                            {
                                int BufferSize = GetBufferSize();

                                byte[] samples = null;
                                if (BufferSize > 0)
                                {
                                    // 2230 samples is about 139 ms at 16 kHz.
                                    samples = GenerateSamplesFromAudioBuffers(2230);
                                }

                                if (samples != null)
                                {
                                    if (samples.Length > 0)
                                    {  
                                        if (BoundAudioInput != null)
                                        {
                                            // The frame is reported to the echo canceller before
                                            // playback, under the enhancer's lock. If the enhancer
                                            // is not an EchoCancelFilter, the cast throws and the
                                            // pass is skipped by the inner catch.
                                            if (BoundAudioInput.enhancer != null)
                                            lock (BoundAudioInput.enhancer)
                                            { 
                                                ((EchoCancelFilter)BoundAudioInput.enhancer).RegisterFramePlayed(samples);
                                            }
                                        }

                                        GalmeTo.GlobalObjects.mainDisplay.mainDisplayView.PlayBuffer(samples);
                                    } 

                                } else
                                    Thread.Sleep(50);
                                continue;
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Msg: {0} : Stack: {1}", ex.Message, ex.StackTrace);
                        }

                    }
                } catch {

                Thread.Sleep(1000);
                continue; }
            }
        }

        /// <summary>
        /// Takes AudioLocker and then each buffer's own lock through Size.
        /// GenerateSamplesFromAudioBuffers nests the locks in the same order.
        /// </summary>
        private int GetBufferSize()
        {
            int DataAvailable = 0;
            lock (AudioLocker)
            {
                for (int i = 0; i < this.audioBuffers.Count; i++)
                    DataAvailable += this.audioBuffers[i].Size;
            }
            return DataAvailable;
        }

        /// <summary>
        /// Each contributing block is AmountOfSamples long. When more than one source contributes,
        /// the summed value is scaled by 1/√count and passed through Clamp with the short range
        /// before the cast. For example, three sources at 10000, 8000 and 6000 sum to 24000, which
        /// becomes about 13856. On an exception, the partly filled or zeroed array is returned,
        /// never null.
        /// </summary>
        private byte[] GenerateSamplesFromAudioBuffers(int AmountOfSamples)
        {
            List<short[]> pktlist = new List<short[]>();
            byte[] res = new byte[AmountOfSamples * 2];
            short[] shortRes = new short[res.Length / 2];

            try
            {

                lock (AudioLocker)
                {

                   
                    for (int i = 0; i < this.audioBuffers.Count; i++)
                    {
                        // Every buffer is read, including those whose countdown has expired.
                        // Reading refreshes the countdown whenever data was queued.
                        short[] pkt = audioBuffers[i].GetSamples(AmountOfSamples);
                        if (audioBuffers[i].DataAvailable > 0)
                        {
                            audioBuffers[i].DataAvailable--;
                            pktlist.Add(pkt);
                        }
                    }

                }

                //Get factor by count of the audio-sources (reduce overall volume)
                float DesiredVolumeScale = (float)(1 / Math.Sqrt(pktlist.Count));

                for (int i = 0; i < shortRes.Length; i++)
                {

                    float DesiredAndScaledVolume = 0;

                    for (int k = 0; k < pktlist.Count; k++)
                    {
                        short[] pkt = pktlist[k];

                        if (pkt != null)
                            DesiredAndScaledVolume += pkt[i];
                    }

                    if( pktlist.Count > 1 )
                        DesiredAndScaledVolume *= DesiredVolumeScale;

                    shortRes[i] = (short)DesiredAndScaledVolume.Clamp(short.MinValue, short.MaxValue);
                }

                //Write audio for VU (get maximum within one cycle):
                short resmax = shortRes.Max();
                this.vuMaxHistory.Add(resmax);
                if (this.vuMaxHistory.Count > 15)
                    this.vuMaxHistory.RemoveAt(0);

                LastPeakVolume = this.vuMaxHistory.Average();

                // Packs the samples into bytes in machine byte order for PlayBuffer and the echo
                // canceller.
                Buffer.BlockCopy(shortRes, 0, res, 0, res.Length);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Msg: {0} : Stack: {1}", ex.Message, ex.StackTrace);
            }

            return res;
        }
        
        
        private List<int> vuMaxHistory = new List<int>();

        /// <summary>
        /// Mixes on demand and informs the echo canceller, but does not play. It drains the same
        /// buffers as ProcessAudioThreader.
        /// </summary>
        public byte[] GetProcessedSamples(int size)
        {
            byte[] samples = GenerateSamplesFromAudioBuffers(size);
            if (samples != null)
            {
                if (this.BoundAudioInput != null)
                {
                    if (BoundAudioInput.enhancer != null)
                    lock (BoundAudioInput.enhancer)
                    {

                        ((EchoCancelFilter)BoundAudioInput.enhancer).RegisterFramePlayed(samples);
                    }
                }
            }

            return samples;
        }
    }
}
