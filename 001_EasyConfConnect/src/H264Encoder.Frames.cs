using System;

public sealed partial class H264Encoder
{
    /// <summary>
    /// Turns the frame DesktopCapture hands over (NV12: the Y plane, then U and V interleaved at
    /// half size) into the encoder's I420 layout (Y, then all of U, then all of V) in
    /// conversionBuffer, which is reused while the frame size stays the same.
    /// </summary>
    private byte[] ConvertRgbFrame(byte[] frame, int width, int height)
    {
        int ySize = width * height;
        int chromaSize = ySize / 4;
        if (this.conversionBuffer.Length != ySize + 2 * chromaSize)
        {
            this.conversionBuffer = new byte[ySize + 2 * chromaSize];
        }
        Buffer.BlockCopy(frame, 0, this.conversionBuffer, 0, ySize);
        for (int i = 0; i < chromaSize; i++)
        {
            this.conversionBuffer[ySize + i] = frame[ySize + 2 * i];
            this.conversionBuffer[ySize + chromaSize + i] = frame[ySize + 2 * i + 1];
        }
        return this.conversionBuffer;
    }

    /// <summary>
    /// A YUV frame is already I420, the encoder's own layout, so it goes through as it is.
    /// </summary>
    private byte[] ConvertYuvFrame(byte[] frame, int width, int height)
    {
        return frame;
    }
}
