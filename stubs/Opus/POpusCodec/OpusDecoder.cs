// Stand-in for POpusCodec.OpusDecoder (not served here), not the real library; only the members
// that EasyConfConnect calls. The decoding is done by Concentus (Opus in C#). Compiled into 001,
// which holds POpusCodec.Enums.
using System;
using Concentus;
using POpusCodec.Enums;

namespace POpusCodec
{
    public class OpusDecoder : IDisposable
    {
        private readonly IOpusDecoder decoder;
        private readonly int channels;
        private readonly int maxFrameSize;

        public OpusDecoder(SamplingRate outputSamplingRateHz, Channels numChannels)
        {
            channels = (int)numChannels;
            maxFrameSize = (int)outputSamplingRateHz * 120 / 1000; // 120 ms, the longest Opus packet
            decoder = OpusCodecFactory.CreateDecoder((int)outputSamplingRateHz, channels, null);
        }

        /// <summary>Decodes one Opus packet to 16-bit PCM (interleaved when stereo).</summary>
        public short[] DecodePacket(byte[] packetData)
        {
            short[] pcm = new short[maxFrameSize * channels];
            int samples = decoder.Decode(packetData, pcm, maxFrameSize, false);
            Array.Resize(ref pcm, samples * channels);
            return pcm;
        }

        public void Dispose() => decoder.Dispose();
    }
}
