// Stand-in for FragLabs.Audio.Codecs.OpusDecoder (not served here), not the real library; only the
// members that EasyConfConnect calls. The decoding is done by Concentus (Opus in C#).
using System;
using Concentus;

namespace FragLabs.Audio.Codecs
{
    public class OpusDecoder : IDisposable
    {
        private readonly IOpusDecoder decoder;
        private readonly int channels;
        private readonly int maxFrameSize;

        private OpusDecoder(IOpusDecoder decoder, int sampleRate, int channels)
        {
            this.decoder = decoder;
            this.channels = channels;
            maxFrameSize = sampleRate * 120 / 1000; // 120 ms, the longest Opus packet
        }

        public static OpusDecoder Create(int outputSampleRate, int outputChannels) =>
            new OpusDecoder(OpusCodecFactory.CreateDecoder(outputSampleRate, outputChannels, null), outputSampleRate, outputChannels);

        /// <summary>
        /// Decodes the first dataLength bytes of inputOpusData, one Opus packet, to 16-bit PCM;
        /// decodedLength is the PCM size in bytes.
        /// </summary>
        public byte[] Decode(byte[] inputOpusData, int dataLength, out int decodedLength)
        {
            short[] pcm = new short[maxFrameSize * channels];
            int samples = decoder.Decode(new ReadOnlySpan<byte>(inputOpusData, 0, dataLength), pcm, maxFrameSize, false);
            decodedLength = samples * channels * sizeof(short);
            byte[] output = new byte[decodedLength];
            Buffer.BlockCopy(pcm, 0, output, 0, decodedLength);
            return output;
        }

        public void Dispose() => decoder.Dispose();
    }
}
