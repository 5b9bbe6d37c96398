// Stand-in for POpusCodec.OpusEncoder (not served here), not the real library; only the members
// that EasyConfConnect calls. The encoding is done by Concentus (Opus in C#). Compiled into 001,
// which holds POpusCodec.Enums.
using System;
using Concentus;
using Concentus.Enums;
using POpusCodec.Enums;

namespace POpusCodec
{
    public class OpusEncoder : IDisposable
    {
        private const int MaxPacketBytes = 1275; // the largest Opus packet

        private readonly IOpusEncoder encoder;
        private readonly int sampleRate;
        private readonly int channels;

        /// <summary>Encodes in the Audio mode, as MicrophoneCapture's FragLabs encoder does.</summary>
        public OpusEncoder(SamplingRate inputSamplingRateHz, Channels numChannels)
        {
            sampleRate = (int)inputSamplingRateHz;
            channels = (int)numChannels;
            encoder = OpusCodecFactory.CreateEncoder(sampleRate, channels, (OpusApplication)(int)OpusApplicationType.Audio, null);
        }

        /// <summary>The length of one frame, and so of the PCM that Encode takes.</summary>
        public Delay EncoderDelay { get; set; } = Delay.Delay20ms;

        /// <summary>Encodes one frame (EncoderDelay long) of 16-bit PCM to an Opus packet.</summary>
        public byte[] Encode(short[] pcmSamples)
        {
            int frameSize = sampleRate * (int)EncoderDelay / 2000; // Delay values are twice the ms
            byte[] packet = new byte[MaxPacketBytes];
            int length = encoder.Encode(pcmSamples, frameSize, packet, packet.Length);
            Array.Resize(ref packet, length);
            return packet;
        }

        public void Dispose() => encoder.Dispose();
    }
}
