/*
 * Microphone PCM comes in through AddDataToBeEncoded and is turned into Opus packets delivered by
 * AudioOpusEvent. In the default threaded mode, incoming blocks are queued in
 * queueMemoryStreamRec. A lowest-priority background thread takes 640-byte packets from that
 * queue, optionally passes them through the WebRTC echo filter, applies the preferred-volume gain
 * and level metering, then encodes them. In direct mode each block is encoded at once on the
 * caller's thread and skips the filter and gain steps. Both paths share the single Opus encoder
 * and the settings taken from the first audio input.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CoreGraphics;
using ObjCRuntime;
using POpusCodec;
using POpusCodec.Enums;
using static EasyConfConnect.FormEasyConfConnect;
using AudioProcessingModuleCs.Media.Dsp.WebRtc;
using GlobalSharedDataLib.GalmeTo.Models;
using EasyConfConnectLibV2.Net;
using EasyConfConnectLibV2.Net.Models;

namespace CameraNameDisplay
{
    public class AudioInput
    {
        int SettingNumber = 0;
		/// <summary>
		/// Using an Opus encoder on mac OS x[86]
		/// </summary>
        public delegate void AudioOpusFrame(byte[] data);
        public event AudioOpusFrame AudioOpusEvent;
        /// <summary>
        /// True once at least one handler is subscribed to AudioOpusEvent.
        /// </summary>
        public bool OpusEventSet
        {
            get
            {
                return AudioOpusEvent != null;
            }
        }

		ApplicationSettings applicationSettings;

		List<byte[]> RawAudioToBeEncoded = new List<byte[]>();
		private static object queueMemoryStreamLocker = new object();
		OpusEncoder _encoder;
		/// <summary>
		/// Static, so it applies to every instance; when it is true at construction time, no
		/// encoding thread is started.
		/// </summary>
		public static bool _direct = false;
		/// <summary>
		/// 640 bytes is 320 16-bit samples, which at 16000 Hz mono is 20 ms; this matches the
		/// encoder's 20 ms delay setting.
		/// </summary>
		private static int packetSize = 640;
		private QueueMemoryStream<byte> queueMemoryStreamRec = null;
		private int CurrentAudioFrequency = 16000;
		internal AudioInputs audioInputSettings;
		internal WebRtcFilter enhancer = null;

		/// <summary>
		/// Fed the absolute value of every processed sample by ProcessHomeAudio, unless the machine
		/// is flagged as slow.
		/// </summary>
		public EasyConfConnect.MovingAverage CurrentVolume = new EasyConfConnect.MovingAverage(96*100);

		/// <summary>
		/// Settings always come from audioInputs[0], whatever SettingNumber is. The thread starts
		/// before the queue exists, which is why the loop checks the queue for null. An exception
		/// here skips thread start but not the setup below.
		/// </summary>
		public AudioInput(int SettingNumber, ApplicationSettings applicationSettings)
		{
			try
			{
				this.SettingNumber = SettingNumber;
				this.applicationSettings = applicationSettings;
				audioInputSettings = applicationSettings.audioInputs[0];
				if (!_direct)
				{
					Thread Threader = new Thread(ProcessOpusEncoding);
					Threader.Priority = ThreadPriority.Lowest;
					Threader.IsBackground = true;
					Threader.Start();
				}
			}
			catch (Exception)
			{
			}
			queueMemoryStreamRec = new QueueMemoryStream<byte>();
			queueMemoryStreamRec.EnableRecord();
			SetupAEC();
			SetupOpusEncoder();
		}
		/// <summary>
		/// With reinit the existing filter is dropped so a new one picks up the current settings.
		/// Nothing is built unless UseEchoSuppressor is on. The encode loop calls this for every
		/// packet, which costs nothing once a filter exists.
		/// </summary>
		public void SetupAEC(bool reinit=false)
		{
            try
            {
				if (audioInputSettings.UseEchoSuppressor)
				{
					if (reinit)
					{
						if (enhancer != null)
							enhancer = null;
					}
					if (enhancer == null)
					{
						AudioProcessingModuleCs.Media.AudioFormat format = new AudioProcessingModuleCs.Media.AudioFormat(CurrentAudioFrequency, 20, 1, 16);
						enhancer = new WebRtcFilter(audioInputSettings.AECinitValue, audioInputSettings.AEClengthValue, format, format, true, true, audioInputSettings.UseAGC);
					}
				}
			}
			catch (Exception ex)
            {
				Console.WriteLine(ex.Message);
            }
		}

		/// <summary>
		/// Any previous encoder is disposed first, so the method can be called again to reset the
		/// encoder.
		/// </summary>
		private void SetupOpusEncoder()
		{
            if (_encoder != null)
            {
                _encoder.Dispose();
                _encoder = null;
            }
			_encoder = new OpusEncoder(POpusCodec.Enums.SamplingRate.Sampling16000, POpusCodec.Enums.Channels.Mono);
			_encoder.EncoderDelay = POpusCodec.Enums.Delay.Delay20ms;
		}

		/// <summary>
		/// The meter shows preferredVolume/85. Above 85 each sample is scaled by 1 + (v−85)/8: for
		/// example v = 93 gives a gain of 2.0, so 20000 becomes 40000 and is clamped to 32767. At
		/// 85 or below, samples are left unchanged.
		/// </summary>
		private void ProcessHomeAudio(ref short[] AudioBuffer)
        {           
			main.mainDisplayView.SetInputVolume(audioInputSettings.CurrentPreferred.preferredVolume / 85f);
			if(audioInputSettings.CurrentPreferred.preferredVolume > 85) {
				int deltaVolume =  audioInputSettings.CurrentPreferred.preferredVolume - 85;
				float point = 1.0f + (float)deltaVolume / 8.0f;
				for (int i = 0; i < AudioBuffer.Length; i++)
				{
					double newValue = (Int32)((float)AudioBuffer[i] * point );
					if(newValue < -32768)
						newValue = -32768;
					if(newValue > 32767)
						newValue = 32767;
					AudioBuffer[i] = (short)newValue;
				}
			}
			if (!GlobalObjects.IsSlowMachine)
			{
				for (int i = 0; i < AudioBuffer.Length; i++)
					CurrentVolume.ComputeAverage((ushort)Math.Abs((int)AudioBuffer[i]));
			}
		}

		/// <summary>
		/// Runs until ForceClosing is set. It waits 30 ms only after a pass that encoded nothing,
		/// so a backlog is drained without pauses. Exceptions are swallowed and the loop goes on.
		/// </summary>
		private void ProcessOpusEncoding()
		{
            while (true)
            {
                try
                {
					if (GlobalObjects.ForceClosing)
						return;
					byte[] buffer = new byte[packetSize];
					short[] audio = new short[packetSize/2];
					bool Sent = false;
					if (queueMemoryStreamRec != null)
					{
						// Strictly greater, so a queue holding exactly 640 bytes waits for more
						// data.
						while (queueMemoryStreamRec.Length > packetSize)
						{
							buffer = new byte[packetSize];
							var bytesRead = queueMemoryStreamRec.Read(buffer, 0, packetSize);
							if (audioInputSettings.UseEchoSuppressor)
							{
								SetupAEC();
								if (enhancer != null)
								{
									lock (enhancer)
									{
										// The raw bytes go in and the filtered samples are read
										// back into audio under the same lock.
										enhancer.Write(buffer);
										enhancer.Read(audio, out var request);
									}
								}
								else
								{
									Buffer.BlockCopy(buffer, 0, audio, 0, buffer.Length);
								}
							}
							else
							{
								Buffer.BlockCopy(buffer, 0, audio, 0, buffer.Length);
							}

							ProcessHomeAudio(ref audio);

							// Converted back to bytes only because OpusEncodeData takes bytes and
							// splits them into samples again.
							Buffer.BlockCopy(audio, 0, buffer, 0, buffer.Length);
							byte[] encoded_audio = OpusEncodeData(buffer);
							if (encoded_audio != null)
							{
								AudioOpusEvent?.Invoke(encoded_audio);
								Sent = true;
							}
						}
					}
                    if (!Sent)
						Thread.Sleep(30);
				}
                catch (Exception ex)
                {
                }
            }
		}
		/// <summary>
		/// Returns null when encoding throws; the threaded loop then does not count the packet as
		/// sent.
		/// </summary>
		private byte[] OpusEncodeData(byte[] toEncode)
        {
			byte[] encoded_audio = null;
			try
			{
				short[] audio16 = new short[toEncode.Length /2];
				Buffer.BlockCopy(toEncode, 0, audio16, 0, toEncode.Length);
				encoded_audio = _encoder.Encode(audio16);
			}
			catch (Exception ex)
			{
				Console.WriteLine("private void ProcessOpusEncoding()" + ex.Message);
			}
			return encoded_audio;
		}
		public void AddDataToBeEncoded(byte[] buffer, int bytesRecorded)
        {
			if(_direct)
				AddDataToBeEncoded_direct(buffer, bytesRecorded);
			else AddDataToBeEncoded_threaded(buffer, bytesRecorded);
		}
		
		/// <summary>
		/// The whole buffer is encoded and bytesRecorded is not used; if encoding fails,
		/// subscribers receive null.
		/// </summary>
		public void AddDataToBeEncoded_direct(byte[] buffer, int bytesRecorded)
        {
			byte[] encoded_audio = OpusEncodeData(buffer);
			AudioOpusEvent?.Invoke(encoded_audio);
		}


		/// <summary>
		/// Blocks of any size are queued, and the encoding thread cuts them into 640-byte packets.
		/// </summary>
		public void AddDataToBeEncoded_threaded(byte[] buffer, int bytesRecorded)
        {
			if(queueMemoryStreamRec!=null)
				queueMemoryStreamRec.Write(buffer, 0, bytesRecorded);
		}

		private byte[] GenerateData(int length)
        {
			short[] data = new short[length / 2];
			float frequency = 1300;
			int amplitude = 32760;
			double timeStep = 6.283185307179586 / 48000;

			for (uint i = 0; i < data.Length - 1; i++)
				data[i] = Convert.ToInt16(amplitude * Math.Sin(timeStep * frequency * i));
			byte[] bytes = new byte[length];
			Buffer.BlockCopy(data, 0, bytes, 0, length);
			return bytes;
		}
	}
}
