/// <summary>
/// A picture source the screen-share picker can offer: a display (DesktopCapture) or a window
/// (WindowCapture). It gives snapshots for the picker's tiles and encodes its frames while it is
/// shared.
/// </summary>
internal interface CameraSource : IDisposable
{
    /// <summary>
    /// A new preview bitmap that the caller owns, or null when none can be taken.
    /// </summary>
    Bitmap GetSnapshot();

    void RemoveFrameCapturedHandler(CameraSource.FrameCapturedHandler handler);

    /// <summary>
    /// True starts sending the source's frames to the meeting; the encoder is made with the next
    /// frame.
    /// </summary>
    void SetStreaming(bool value);

    void StopEncoder();

    delegate void FrameCapturedHandler(Bitmap frame);
}
