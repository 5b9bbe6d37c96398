using System;
using GlobalSharedDataLib.GalmeTo.Models.Enums;

namespace GlobalSharedDataLib.Net.Utilities
{
    /// <summary>
    /// Framing of the stream protocol.
    /// A TCP frame is an 8-byte header, FF FE FD, the command byte and the payload length as a
    /// little-endian int32, followed by the payload.
    /// A media packet (carried inside a TCP_ForConnectionLess frame) is an 8-byte header, the
    /// channel ID, the stream type, three reserved bytes, the low 16 bits of the timestamp
    /// (little endian) and one reserved byte, followed by the encoded data.
    /// </summary>
    public static class Packetization
    {
        public const int HeaderLength = 8;

        public static byte[] GenerateHeaderTCP(int length, enumMviStreamingTCP command)
        {
            var header = new byte[HeaderLength];
            header[0] = 0xFF;
            header[1] = 0xFE;
            header[2] = 0xFD;
            header[3] = (byte)command;
            Array.Copy(BitConverter.GetBytes(length), 0, header, 4, 4);
            return header;
        }

        public static byte[] GenerateHeaderAndRawDataTCP(byte[] data, enumMviStreamingTCP command)
        {
            var frame = new byte[HeaderLength + data.Length];
            Array.Copy(GenerateHeaderTCP(data.Length, command), frame, HeaderLength);
            Array.Copy(data, 0, frame, HeaderLength, data.Length);
            return frame;
        }

        public static byte[] GenerateHeaderAndRawDataUDP(byte[] data, byte id, uint stamp, enumMviStreamingUDP type)
        {
            var packet = new byte[HeaderLength + data.Length];
            packet[0] = id;
            packet[1] = (byte)type;
            packet[5] = (byte)stamp;
            packet[6] = (byte)(stamp >> 8);
            Array.Copy(data, 0, packet, HeaderLength, data.Length);
            return packet;
        }
    }
}
