using System.Drawing.Imaging;
using EasyConfConnect;
using GlobalSharedDataLib.GalmeTo.Models;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using Device = SharpDX.Direct3D11.Device;
using LibGlobalObjects = EasyConfConnectLibV2.Net.Models.GlobalObjects;
using Win32Windows = Win32.Shared.Interop.NativeMethods;

/// <summary>
/// Captures one window for screen sharing through GDI. While the window is shared, its thread
/// grabs it about 30 times a second, scales it to the encoder's size (even, at most 1920 wide),
/// converts it to NV12 and encodes it as H.264 for the meeting.
/// </summary>
internal sealed class WindowCapture : CameraSource, IDisposable
{
    /// <summary>
    /// Held while the shared source changes, so at most one source encodes at a time.
    /// </summary>
    internal static readonly object SyncRoot = new object();

    internal IntPtr WindowHandle = IntPtr.Zero;

    private bool active = false;

    private bool streaming = false;

    private object syncLock = new object();

    private H264Encoder encoder = null;

    private PacketDispatcher packetDispatcher = new PacketDispatcher();

    /// <summary>
    /// GDI's B,G,R,A bytes in the R,G,B,A order the NV12 conversion reads.
    /// </summary>
    private int[] rgbaOrder = new int[] { 2, 1, 0, 3 };

    private byte[] rgbaBuffer = null;

    private byte[] nv12Buffer = null;

    /// <summary>
    /// Takes the window and starts its capture thread. A window that cannot be grabbed throws
    /// here and the capture stays inactive.
    /// </summary>
    public void InitializeWithHandle(Device d3dDevice, IntPtr handle, bool realTime)
    {
        WindowHandle = handle;
        GetSnapshot().Dispose();
        streaming = realTime;
        active = true;
        Thread captureThread = new Thread(CaptureLoop);
        captureThread.IsBackground = true;
        captureThread.Start();
    }

    public bool GetActive()
    {
        return active;
    }

    public void SetStreaming(bool value)
    {
        streaming = value;
    }

    public void StopEncoder()
    {
        streaming = false;
        lock (syncLock)
        {
            encoder?.Dispose();
            encoder = null;
        }
    }

    public void RemoveFrameCapturedHandler(CameraSource.FrameCapturedHandler handler)
    {
        // A window capture raises no frames; its tile takes snapshots.
    }

    /// <summary>
    /// A 400-wide preview of the window, which the caller owns.
    /// </summary>
    public Bitmap GetSnapshot()
    {
        using (Image window = Grab())
        {
            return Scale(window, 400, 400 * window.Height / window.Width);
        }
    }

    public void Dispose()
    {
        active = false;
        StopEncoder();
    }

    private Image Grab()
    {
        Win32Windows.GetWindowRect(WindowHandle, out Win32Windows.RECT bounds);
        return DesktopCapture.CaptureRegion(WindowHandle, 0, 0, bounds.Right - bounds.Left, bounds.Bottom - bounds.Top);
    }

    private static Bitmap Scale(Image image, int width, int height)
    {
        Bitmap scaled = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        using (Graphics g = Graphics.FromImage(scaled))
        {
            g.DrawImage(image, 0, 0, width, height);
        }
        return scaled;
    }

    /// <summary>
    /// Ends when the capture is disposed or the program closes. Frames go out only while the
    /// window is shared and the server has the share request.
    /// </summary>
    private void CaptureLoop()
    {
        while (active && !LibGlobalObjects.ForceClosing)
        {
            Thread.Sleep(33);
            try
            {
                if (!streaming || FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.ScreenShareStatus == RequestStatus.None)
                    continue;

                using (Image window = Grab())
                {
                    lock (syncLock)
                    {
                        if (streaming)
                        {
                            if (encoder == null)
                                CreateEncoder(window.Width, window.Height);
                            using (Bitmap frame = Scale(window, encoder.encodeWidth, encoder.encodeHeight))
                            {
                                Encode(frame);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Sizes the encoder from the window: both sides rounded down to even, and a window wider than
    /// 1920 scaled to 1920 wide. The bit rate is the server's ClientMaxBitRate in kbit/s.
    /// </summary>
    private void CreateEncoder(int windowWidth, int windowHeight)
    {
        int width = windowWidth >> 1 << 1;
        int height = windowHeight >> 1 << 1;
        if (width > 1920)
        {
            height = 1920 * height / width >> 1 << 1;
            width = 1920;
        }
        int clientMaxBitRate = FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.myIdentity.homeStreamInfo.ClientMaxBitRate;
        encoder = new H264Encoder(width, height, clientMaxBitRate * 1000, 30f, false, new HighResolutionClock());
        encoder.AddFrameEncodedHandler(new H264Encoder.FrameEncodedHandler(OnFrameEncoded));
        rgbaBuffer = new byte[width * height * 4];
        nv12Buffer = new byte[width * height * 3 / 2];
    }

    private unsafe void Encode(Bitmap frame)
    {
        Dimensions size = new Dimensions(frame.Width, frame.Height);
        BitmapData bits = frame.LockBits(new Rectangle(0, 0, frame.Width, frame.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        try
        {
            fixed (byte* rgba = rgbaBuffer)
            fixed (byte* nv12 = nv12Buffer)
            fixed (int* order = rgbaOrder)
            {
                NativeLibrary.rgb2bgr((byte*)bits.Scan0.ToPointer(), bits.Stride, rgba, size.Width * 4, size, order);
                GenericsHelper.Rgba2NV12(rgba, size.Width * 4, nv12, size.Width, nv12 + size.Width * size.Height, size.Width, size);
            }
        }
        finally
        {
            frame.UnlockBits(bits);
        }
        encoder.EncodeRgb(nv12Buffer, -1, -1);
    }

    private void OnFrameEncoded(object sender, EncodedPacket packet)
    {
        if (streaming)
        {
            packetDispatcher.SendEchoPacket(packet.Data, PacketAndStamp.CreateTimeStamp(), true);
        }
    }
}
