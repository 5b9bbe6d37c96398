/// <summary>
/// One encoded H.264 frame as the encoder hands it to its listeners: its own copy of the bitstream,
/// the byte count and the kind of frame the encoder made.
/// </summary>
internal sealed class EncodedPacket
{
    public readonly byte[] Data;

    public readonly int Length;

    public readonly H264.FrameType FrameType;

    public EncodedPacket(byte[] data, int length, H264.FrameType frameType)
    {
        Data = data;
        Length = length;
        FrameType = frameType;
    }
}
