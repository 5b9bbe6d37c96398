using System;

/// <summary>
/// The encoder's input picture: one pinned I420 buffer of width*height*3/2 bytes (the Y plane, then
/// U, then V) and the SSourcePicture pointing at its three planes, pinned too so its address can be
/// passed to EncodeFrame.
/// </summary>
public sealed class SourcePictureBuffer : IDisposable
{
    // EVideoFormatType videoFormatI420.
    private const int VideoFormatI420 = 23;

    private ByteBuffer pixels;

    private Holder<SourcePicture> picture;

    public SourcePictureBuffer(int width, int height)
    {
        pixels = new ByteBuffer(width * height * 3 / 2);
        IntPtr y = pixels.GetBuffer().Address();
        SourcePicture p = new SourcePicture();
        p.ColorFormat = VideoFormatI420;
        p.Stride0 = width;
        p.Stride1 = width / 2;
        p.Stride2 = width / 2;
        p.Plane0 = y;
        p.Plane1 = y + width * height;
        p.Plane2 = y + width * height + width * height / 4;
        p.Width = width;
        p.Height = height;
        picture = new Holder<SourcePicture>(p);
    }

    internal Holder<SourcePicture> Picture()
    {
        return picture;
    }

    public void Dispose()
    {
        picture?.Dispose();
        picture = null;
        pixels?.Dispose();
        pixels = null;
    }
}
