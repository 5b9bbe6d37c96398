/*
 * Captures mono 16-bit PCM from the microphone through an AudioToolbox input queue. Each sample is
 * scaled by InputVolume, and the bytes go to GlobalObjects._AudioInput for encoding. The
 * constructor builds the stream format and primes the queue with three buffers, and Start begins
 * capture. Each filled buffer arrives in QueueInputCompleted, which processes it and puts the
 * buffer back in the queue so capture keeps going. Once Stop has halted the queue, Active is false
 * and the callback returns without touching the buffer.
 */
using System;
using AudioToolbox;
using System.Runtime.InteropServices;
using GalmeTo;

namespace EasyConfConnectIOS.Audio
{
    public class AudioQueueRecord
    {
		public InputAudioQueue InputQueue;
		private readonly int bufferSize;
		public int SampleRate;

		//Volume
		private float _outputVolume = 1f;
		public float OutputVolume { get { return _outputVolume; } set { _outputVolume = value; } }
		private float _inputVolume = 1f;
		public float InputVolume { get { return _inputVolume; } set { _inputVolume = value; } }
		//Constructor

		public AudioQueueRecord(int sampleRate = 48000, int bufferSize = 1920)
		{
			SampleRate = sampleRate;
			this.bufferSize = bufferSize;
			Setup();
		}
		private void Setup()
		{
			AudioStreamBasicDescription desc = new AudioStreamBasicDescription();
			desc.SampleRate = SampleRate;
			desc.Format = AudioFormatType.LinearPCM;
			desc.FramesPerPacket = 1;
			desc.ChannelsPerFrame = 1;
			desc.BytesPerFrame = desc.ChannelsPerFrame * 2;
			desc.BytesPerPacket = desc.ChannelsPerFrame * 2;
			desc.BitsPerChannel = 16;
			desc.Reserved = 0;
			//Parameters for AcousticEcho Canceller
			desc.FormatFlags = AudioFormatFlags.LinearPCMIsBigEndian | AudioFormatFlags.LinearPCMIsSignedInteger;
			// This assignment replaces the flags set on the line above, so the format is signed
			// integer without the big-endian flag, that is, in native byte order.
			desc.FormatFlags = AudioFormatFlags.LinearPCMIsSignedInteger;

			InputQueue = new InputAudioQueue(desc);
			InputQueue.InputCompleted += QueueInputCompleted;

			//insert three buffers into the audio queue
			int buffer_byte_size = bufferSize * desc.BytesPerPacket;
			IntPtr buffer;
			// With the default 1920 frames at 2 bytes each, every buffer holds 3840 bytes, which
			// is 40 ms at 48000 Hz. Three buffers let the queue keep filling one while another is
			// being processed.
			for (int i = 0; i < 3; ++i)
			{
				InputQueue.AllocateBufferWithPacketDescriptors(buffer_byte_size, bufferSize, out buffer);
				InputQueue.EnqueueBuffer(buffer, buffer_byte_size, null);
			}
		}

		public bool Start()
		{
			return InputQueue.Start() == AudioQueueStatus.Ok;
		}
		public void Stop()
		{
			InputQueue.Stop(true);
		}
		public bool Active
		{
			get
			{
				return InputQueue.IsRunning;
			}
		}


		private void QueueInputCompleted(object sender, InputCompletedEventArgs e)
		{
			//if queue was stopped
			if (!Active)
				return;

			//native object to .NET struct
			AudioQueueBuffer audioQueueBuffer = (AudioQueueBuffer)Marshal.PtrToStructure(e.IntPtrBuffer, typeof(AudioQueueBuffer));
			// The filled bytes are copied out of the native buffer into a managed array, so they
			// can be scaled and handed on before the buffer is re-enqueued.
			byte[] data = new byte[(int)audioQueueBuffer.AudioDataByteSize];
			Marshal.Copy(audioQueueBuffer.AudioData, data, 0, (int)audioQueueBuffer.AudioDataByteSize);

			//Convert byte[] to short[]
			short[] tmp = new short[data.Length / 2];
			// Each byte pair is reinterpreted as one sample in host byte order. In the scaling
			// loop the cast truncates toward zero, so sample 1001 at volume 0.5 becomes 500.
			Buffer.BlockCopy(data, 0, tmp, 0, data.Length);
			//Adjust volume on short[]
			for (int i = 0; i < tmp.Length; i++)
				tmp[i] = (short)(tmp[i] * _inputVolume);
			//Convert short[] back to byte[]
			Buffer.BlockCopy(tmp, 0, data, 0, data.Length);

			// When no encoder object exists, the samples are dropped, but the buffer is still
			// re-enqueued below.
			if (GlobalObjects._AudioInput != null)
				GlobalObjects._AudioInput.AddDataToBeEncoded(data, (int)audioQueueBuffer.AudioDataByteSize);

			//reenqueue the used buffer
			AudioQueueStatus state = InputQueue.EnqueueBuffer(e.IntPtrBuffer, bufferSize, e.PacketDescriptions);
		}
	}
}
