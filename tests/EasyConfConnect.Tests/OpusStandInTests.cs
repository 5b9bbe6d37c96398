using System;
using FragLabs.Audio.Codecs;
using Xunit;

namespace EasyConfConnect.Tests
{
    public class OpusStandInTests
    {
        [Fact]
        public void AnEncodedFrameDecodesBackToTheSameLengthOfPcm()
        {
            // As MicrophoneCapture encodes and AudioStreamPlayer decodes: 20 ms at 48 kHz mono.
            using (var encoder = OpusEncoder.Create(48000, 1, FragLabs.Audio.Codecs.Opus.Application.Audio))
            using (var decoder = OpusDecoder.Create(48000, 1))
            {
                encoder.Bitrate = 32 * 1000;
                int frameBytes = encoder.FrameByteCount(960);
                byte[] pcm = new byte[frameBytes];
                for (int i = 0; i < 960; i++)
                {
                    short s = (short)(8000 * Math.Sin(2 * Math.PI * 440 * i / 48000));
                    pcm[2 * i] = (byte)s;
                    pcm[2 * i + 1] = (byte)(s >> 8);
                }

                byte[] packet = encoder.Encode(pcm, pcm.Length, out int encodedLength);
                decoder.Decode(packet, encodedLength, out int decodedLength);

                Assert.Equal(1920, frameBytes);
                Assert.InRange(encodedLength, 1, frameBytes / 4);
                Assert.Equal(frameBytes, decodedLength);
            }
        }
    }
}
