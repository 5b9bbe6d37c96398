/*
 * Drives the iOS voice-processing I/O audio unit with 16 kHz mono 16-bit PCM. The constructor
 * creates the playback byte queue and calls SetupAudioUnit, which fills the format descriptions
 * and then calls prepareAudioUnit. prepareAudioUnit enables microphone input, registers
 * input_CallBack and starts the unit. For each captured block, input_CallBack renders the frames,
 * scales them by InputVolume, reports the minimum and maximum sample through ReceivedAudioEvent
 * and passes the bytes to GlobalObjects._AudioInput. render_CallBack fills output buffers from
 * GlobalObjects._MVIAudio, scaled by OutputVolume, and reports levels through PlayedAudioEvent.
 */
using System;
using AudioToolbox;
using System.Runtime.InteropServices;
using VideoToolbox;
using AudioUnit;
using CoreMedia;
using CoreVideo;
using CoreFoundation;
using Foundation;
using GalmeTo;

namespace EasyConfConnectIOS.Audio
{
	public class AudioUnitsPlayRecord
	{
		private AudioUnit.AudioUnit audioUnit;
		/// <summary>
		/// Format of the samples supplied to the speaker side, element 0, on its input scope.
		/// </summary>
		private AudioToolbox.AudioStreamBasicDescription audioStreamBasicDescIn;
		/// <summary>
		/// Format in which the microphone samples are read from element 1, on its output scope.
		/// </summary>
		private AudioStreamBasicDescription audioStreamBasicDescOut;
		private AudioToolbox.AudioStreamBasicDescription audioStreamBasicDesc;

		//Audio Volume
		private float latestOutputVolume = 1.0f;
		public float OutputVolume { get { return latestOutputVolume; } set { latestOutputVolume = value; } }
		private float latestInputVolume = 1.0f;
		public float InputVolume { get { return latestInputVolume; } set { latestInputVolume = value; } }

		/// <summary>
		/// Appended to by AddAudioPacketDecoded.
		/// </summary>
		private QueueMemoryStream<byte> queueMemoryStreamPlay = null;

		//Send audio meter level
		public delegate void ReceivedAudioEventHandler(short min, short max);
		/// <summary>
		/// Raised once per captured block with its smallest and largest sample. Both start at 0, so
		/// min is never above 0 and max is never below 0.
		/// </summary>
		public event ReceivedAudioEventHandler ReceivedAudioEvent;

		public delegate void PlayedAudioEventHandler(short min, short max);
		public event PlayedAudioEventHandler PlayedAudioEvent;

		//Support clear _current_ object of Received event handler.
		public void ClearAllEventHandlers()
        {
			// Every subscribed delegate is removed one by one, so both events end up null and the
			// level loops in the callbacks are skipped.
			if (ReceivedAudioEvent != null)
			{
				foreach (var del in ReceivedAudioEvent.GetInvocationList())
					ReceivedAudioEvent -= (ReceivedAudioEventHandler)del;
			}
			if (PlayedAudioEvent != null)
			{
				foreach (var del in PlayedAudioEvent?.GetInvocationList())
					PlayedAudioEvent -= (PlayedAudioEventHandler)del;
			}
		}

		//Constructor
		public AudioUnitsPlayRecord()
		{
			queueMemoryStreamPlay = new QueueMemoryStream<byte>();
			SetupAudioUnit();

		}

		/// <summary>
		/// Appends all of the packet's bytes; packet must not be null.
		/// </summary>
		public void AddAudioPacketDecoded (byte[] packet)
		{
			if (queueMemoryStreamPlay != null)
				queueMemoryStreamPlay.Write(packet, 0, packet.Length);
		}

		public void SetupAudioUnit()
        {
			//Data going into audio unit
			audioStreamBasicDescIn = new AudioStreamBasicDescription();
			// Mono 16-bit at 16000 Hz is 2 bytes per frame, or 32000 bytes per second.
			audioStreamBasicDescIn.SampleRate = 16000;
			audioStreamBasicDescIn.Format = AudioFormatType.LinearPCM;
			audioStreamBasicDescIn.FramesPerPacket = 1;
			audioStreamBasicDescIn.ChannelsPerFrame = 1;
			audioStreamBasicDescIn.BytesPerFrame = audioStreamBasicDescIn.ChannelsPerFrame * 2;
			audioStreamBasicDescIn.BytesPerPacket = audioStreamBasicDescIn.ChannelsPerFrame * 2;
			audioStreamBasicDescIn.BitsPerChannel = 16;
			audioStreamBasicDescIn.Reserved = 0;
			audioStreamBasicDescIn.FormatFlags = AudioFormatFlags.LinearPCMIsSignedInteger | AudioFormatFlags.LinearPCMIsPacked;

			//Data getting out of audio unit
			audioStreamBasicDescOut = new AudioStreamBasicDescription();
			audioStreamBasicDescOut.SampleRate = 16000;
			audioStreamBasicDescOut.Format = AudioFormatType.LinearPCM;
			audioStreamBasicDescOut.FramesPerPacket = 1;
			audioStreamBasicDescOut.ChannelsPerFrame = 1;
			audioStreamBasicDescOut.BytesPerFrame = audioStreamBasicDescOut.ChannelsPerFrame * 2;
			audioStreamBasicDescOut.BytesPerPacket = audioStreamBasicDescOut.ChannelsPerFrame * 2;
			audioStreamBasicDescOut.BitsPerChannel = 16;
			audioStreamBasicDescOut.Reserved = 0;
			audioStreamBasicDescOut.FormatFlags = AudioFormatFlags.LinearPCMIsSignedInteger | AudioFormatFlags.LinearPCMIsPacked;

			//Data in format used in general
			audioStreamBasicDesc = new AudioStreamBasicDescription();
			audioStreamBasicDesc.SampleRate = 16000;
			audioStreamBasicDesc.Format = AudioFormatType.LinearPCM;
			audioStreamBasicDesc.FramesPerPacket = 1;
			audioStreamBasicDesc.ChannelsPerFrame = 1;
			// Reads the channel count from audioStreamBasicDescIn, which is also 1, so the result
			// is 2 bytes.
			audioStreamBasicDesc.BytesPerFrame = audioStreamBasicDescIn.ChannelsPerFrame * 2;
			audioStreamBasicDesc.BytesPerPacket = audioStreamBasicDescIn.ChannelsPerFrame * 2;
			audioStreamBasicDesc.BitsPerChannel = 16;
			audioStreamBasicDesc.Reserved = 0;
			audioStreamBasicDesc.FormatFlags =
				  AudioFormatFlags.IsNonInterleaved
				| AudioFormatFlags.LinearPCMIsSignedInteger //0x4
				;

			prepareAudioUnit();
		}

		[DllImport("/System/Library/Frameworks/AudioUnit.framework/AudioUnit", EntryPoint="AudioUnitSetProperty")]
		private extern  static AudioUnit.AudioUnitStatus AudioUnitSetProperty(IntPtr inUnit, AudioUnit.AudioUnitPropertyIDType inID, AudioUnit.AudioUnitScopeType inScope, uint inElement, ref uint inData, uint inDataSize);

		public void prepareAudioUnit()
        {
			NSError error = new NSError();
			AudioUnitStatus status = 0;

			// The VoiceProcessingIO unit is the I/O unit that adds echo cancellation to the
			// microphone path.
			AudioComponent found = AudioComponent.FindComponent(AudioTypeOutput.VoiceProcessingIO);
			audioUnit = new AudioUnit.AudioUnit(found);

			// On an I/O unit, element 1 is the microphone side; its input has to be enabled before
			// anything can be captured.
			status = audioUnit.SetEnableIO(true, AudioUnitScopeType.Input, 1);
			status = audioUnit.SetFormat(audioStreamBasicDescOut, AudioUnitScopeType.Output, 1);
			status = audioUnit.SetFormat(audioStreamBasicDescIn, AudioUnitScopeType.Input, 0);

			// This callback only signals that captured frames are ready; the callback must call
			// Render itself to fetch them.
			status = audioUnit.SetInputCallback(input_CallBack, AudioUnitScopeType.Input, 1);
			uint outFlags = 0;

			// Formats and callbacks are set before Initialize and Start, because the unit reads
			// its configuration when it is initialized.
			audioUnit.Initialize();

			audioUnit.Start();
		}

		//Process incoming audio data from the audio unit
		private unsafe AudioUnitStatus input_CallBack(AudioUnitRenderActionFlags actionFlags, AudioTimeStamp timeStamp, uint busNumber, uint numberFrames, AudioUnit.AudioUnit audioUnit)
		{
			// A single buffer is enough because the stream is mono; Render fills it.
			using (AudioBuffers buffers = new AudioBuffers(1))
			{
				//Get the data from AudioComponent or AudioUnit
				AudioUnitStatus status = audioUnit.Render(ref actionFlags, timeStamp, busNumber, numberFrames, buffers);

				byte[] data = null;
				// The byte count comes from what Render produced, for example 320 frames give 640
				// bytes.
				int len = (int)buffers[0].DataByteSize;
				data = new byte[len];
				fixed (void* dest = data)
				{
					AudioToolbox.AudioBuffer buffer = buffers[0];
					// The samples are copied into managed memory before the using block disposes
					// the buffer list.
					System.Buffer.MemoryCopy(buffer.Data.ToPointer(), dest, len, len);
				}
				//Convert byte[] to short[]
				short[] temp = new short[len / 2];
				System.Buffer.BlockCopy(data, 0, temp, 0, len);
				//Adjust volume on short[]
				for (int i = 0; i < len / 2; i++)
					temp[i] = (short)(temp[i] * InputVolume);
				//Convert short[] back to byte[]
				System.Buffer.BlockCopy(temp, 0, data, 0, len);

				//Call event to send audio meter level, if anybody is listening
				if (ReceivedAudioEvent != null)
				{
					// For example, samples {-300, 120, 50} report (-300, 120), while a silent
					// block reports (0, 0).
					short minl = 0, maxl = 0;
					for (int i = 0; i < temp.Length; i++)
					{
						var val = temp[i];
						if (val < minl) minl = val;
						if (val > maxl) maxl = val;
					}
					ReceivedAudioEvent(minl, maxl);
				}


				//Continue with data
				GlobalObjects._AudioInput?.AddDataToBeEncoded(data, len);
			}

			// Success is returned whatever status Render gave.
			return 0;
		}

		//Mono audio.
		private unsafe AudioUnitStatus render_CallBack (AudioUnitRenderActionFlags actionFlags, AudioTimeStamp timeStamp, uint busNumber, uint numberFrames, AudioBuffers data)
		{
			// Each mono frame is 2 bytes, so 256 frames ask for 512 bytes.
			var requestedBytes = (int) numberFrames * 2;

			//Clear audio buffer
			for (int i = 0; i < data.Count; i++)
			{
				//Read from this buffer
				AudioToolbox.AudioBuffer buffer = data[i];
				// Each buffer is zeroed first, so it plays silence when there is no source or too
				// little data.
				byte* targetBuffer = (byte*)buffer.Data.ToPointer();

				//Clear data in array
				for (int k = 0; k < requestedBytes; k++)
					targetBuffer[k] = 0;
			}

			//Try to read from GlobalObject buffer
			//Send data from MVIAudio
			if (GlobalObjects._MVIAudio == null) return 0;
			// For each buffer, the source is asked for half the byte count, which equals the frame
			// count.
			for (int i = 0; i < data.Count; i++)
			{
				//Read data that is ready for rendering
				byte[] receivedData = GlobalObjects._MVIAudio.GetProcessedSamples(requestedBytes / 2);

				// The received bytes are scaled by OutputVolume in the same reinterpret, scale and
				// copy-back way as on the capture side.
				var res = new short[receivedData.Length / 2];
				System.Buffer.BlockCopy(receivedData, 0, res, 0, receivedData.Length);
				//Output audio volume
				for (int i2 = 0; i2 < res.Length; ++i2)
					res[i2] = (short)(res[i2] * OutputVolume); //adjust the volume
				System.Buffer.BlockCopy(res, 0, receivedData, 0, receivedData.Length);

				//Call event to send audio meter level, if anybody is listening
				if (PlayedAudioEvent != null)
				{
					// The level is measured after the volume is applied, with the same 0-based min
					// and max as on capture.
					short minl = 0, maxl = 0;
					for (int i2 = 0; i2 < res.Length; i2++)
					{
						var val = res[i2];
						if (val < minl) minl = val;
						if (val > maxl) maxl = val;
					}
					PlayedAudioEvent(minl, maxl);
				}

				//Write to destination
				if (receivedData != null)
				{
					//Verify if packet length is same as length that is expected
					if (receivedData.Length < requestedBytes)
					{
						// A short read leaves this buffer zeroed and returns at once, so any later
						// buffers stay silent as well.
						Console.WriteLine("render_Callback: Less read then requested (" + requestedBytes.ToString() + ") -> " + receivedData.Length.ToString());
						return 0;
					}
					else
					{
						//Write to buffer
						AudioToolbox.AudioBuffer buffer = data[i];
						// At this point receivedData holds at least requestedBytes bytes, and all
						// of them are copied into the output buffer.
						fixed (byte* target = receivedData)
							System.Buffer.MemoryCopy(target, buffer.Data.ToPointer(), receivedData.Length, receivedData.Length);
					}
				}
				else
					Console.WriteLine("render_Callback: receivedData == null");
			}

			return 0;
		}
	}
}
