// Stand-in for FragLabs.Audio.Codecs.OpusEncoder (not served here), not the real library; only the
// members that EasyConfConnect calls. The encoding is done by Concentus (Opus in C#).
using System;
using Concentus;
using Concentus.Enums;

namespace FragLabs.Audio.Codecs
{
    public class OpusEncoder : IDisposable
    {
        private const int MaxPacketBytes = 1275; // the largest Opus packet

        private readonly IOpusEncoder encoder;
        private readonly int channels;

        private OpusEncoder(IOpusEncoder encoder, int channels)
        {
            this.encoder = encoder;
            this.channels = channels;
        }

        public static OpusEncoder Create(int inputSamplingRate, int inputChannels, Opus.Application application) =>
            new OpusEncoder(OpusCodecFactory.CreateEncoder(inputSamplingRate, inputChannels, (OpusApplication)application, null), inputChannels);

        /// <summary>Target bit rate in bits per second.</summary>
        public int Bitrate
        {
            get => encoder.Bitrate;
            set => encoder.Bitrate = value;
        }

        /// <summary>Bytes of 16-bit PCM in a frame of frameSize samples per channel.</summary>
        public int FrameByteCount(int frameSize) => frameSize * channels * sizeof(short);

        /// <summary>
        /// Encodes sampleLength bytes of 16-bit PCM as one Opus frame; the frame must last 2.5, 5,
        /// 10, 20, 40 or 60 ms. Returns the packet; encodedLength is its size in bytes.
        /// </summary>
        public byte[] Encode(byte[] inputPcmSamples, int sampleLength, out int encodedLength)
        {
            short[] pcm = new short[sampleLength / sizeof(short)];
            Buffer.BlockCopy(inputPcmSamples, 0, pcm, 0, pcm.Length * sizeof(short));
            byte[] packet = new byte[MaxPacketBytes];
            encodedLength = encoder.Encode(pcm, pcm.Length / channels, packet, packet.Length);
            Array.Resize(ref packet, encodedLength);
            return packet;
        }

        public void Dispose() => encoder.Dispose();
    }
}

namespace FragLabs.Audio.Codecs.Opus
{
    /// <summary>The coding mode; values are libopus' OPUS_APPLICATION_* constants.</summary>
    public enum Application
    {
        Audio = 2049
    }
}
