using System.Runtime.InteropServices;
using MediaFoundation;
using NameSpaceMeetingPresenter;

/// <summary>
/// One captured camera frame: its bytes row by row, Stride bytes a row.
/// </summary>
public sealed class VideoFrameEventArgs : EventArgs
{
    public byte[] Buffer;
    public int Width;
    public int Height;
    public int Stride;
    public EnumWebcamVideoFormat Format;
}

/// <summary>
/// Grabs a webcam over Media Foundation: StartGrabbing opens the named camera (else the first
/// one) through a source reader in the media type nearest the frame size asked for, and a
/// thread of its own raises OnFrameBitmap for each frame. A camera that can't be opened leaves
/// the grabber idle (IfCameraNullOrEmpty); a failure while grabbing stops it and raises OnError.
/// Where Media Foundation is missing, opening fails with DllNotFoundException and the grabber
/// stays idle.
/// </summary>
internal sealed class VideoGrabberWrapper : IDisposable
{
    private const int FirstVideoStream = -4;
    private const int SourceReaderError = 0x1;
    private const int SourceReaderEndOfStream = 0x2;
    private const int MF_VERSION = 0x00020070;

    /// <summary>
    /// Held while the camera is stopped and started again.
    /// </summary>
    internal static object Locker = new object();

    private static bool mediaFoundationStarted = false;

    public event EventHandler<VideoFrameEventArgs> OnFrameBitmap;
    public event EventHandler<ErrorEventArgs> OnError;
    public event EventHandler ResolutionsChanged;

    /// <summary>
    /// The names of the cameras found when it last opened.
    /// </summary>
    public List<string> CameraProperties = new List<string>();
    /// <summary>
    /// The resolution found for this camera, as in Resolutions; empty until found.
    /// </summary>
    public string CachedResolution = string.Empty;
    public int CurrentMediaTypeWidth;
    public int CurrentMediaTypeHeight;

    private string cameraName;
    private int frameWidth;
    private int frameHeight;
    private EnumWebcamVideoFormat currentFormat = EnumWebcamVideoFormat.none;
    private CaptureDevice device;
    private object mediaSource;
    private IMFSourceReader reader;
    private List<string> resolutions = new List<string>();
    private int resolutionIndex = -1;
    private Thread grabThread;
    private volatile bool grabbing;

    public VideoGrabberWrapper(string cameraName, int width, int height)
    {
        this.cameraName = cameraName;
        SetVideoFrameSize(width, height, out _);
    }

    public bool IfCameraNullOrEmpty
    {
        get { return reader == null; }
    }

    /// <summary>
    /// The camera names, separated by ';'.
    /// </summary>
    public string CameraNames
    {
        get { return string.Join(";", CameraProperties); }
    }

    /// <summary>
    /// The open camera's place in CameraProperties; -1 for none.
    /// </summary>
    public int CameraIndex
    {
        get { return device == null ? -1 : CameraProperties.IndexOf(device.GetFriendlyName()); }
    }

    /// <summary>
    /// The camera's media types as "{width}x{height} {format}", separated by ';'.
    /// </summary>
    public string Resolutions
    {
        get { return string.Join(";", resolutions); }
    }

    public int GetResolutionIndex()
    {
        return resolutionIndex;
    }

    /// <summary>
    /// The size the next StartGrabbing asks for; changed tells whether it differs from the last.
    /// </summary>
    public void SetVideoFrameSize(int width, int height, out bool changed)
    {
        changed = width != frameWidth || height != frameHeight;
        frameWidth = width;
        frameHeight = height;
    }

    public void StartGrabbing()
    {
        try
        {
            if (!mediaFoundationStarted)
            {
                Marshal.ThrowExceptionForHR(MFExtern.MFStartup(MF_VERSION, 0));
                mediaFoundationStarted = true;
            }

            CaptureDevice[] devices = ListCameras();
            device = devices.FirstOrDefault(d => d.GetFriendlyName() == cameraName) ?? devices.FirstOrDefault();
            foreach (CaptureDevice other in devices)
                if (other != device)
                    other.Dispose();

            if (device == null)
                return;

            Marshal.ThrowExceptionForHR(device.GetActivate().ActivateObject(MFAttributesClsid.IID_IMFMediaSource, out mediaSource));
            Marshal.ThrowExceptionForHR(MFExtern.MFCreateSourceReaderFromMediaSource(mediaSource, null, out reader));

            List<IMFMediaType> types = GetMediaTypes();
            IMFMediaType chosen = types.FirstOrDefault(t => GetFrameSize(t).Width == frameWidth && GetFrameSize(t).Height == frameHeight)
                                  ?? types.FirstOrDefault();
            if (chosen == null)
                throw new InvalidOperationException(cameraName);

            SetMediaType(chosen);

            grabbing = true;
            grabThread = new Thread(Grab);
            grabThread.IsBackground = true;
            grabThread.Start();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            Release();
            OnError?.Invoke(this, new ErrorEventArgs(ex));
        }
    }

    /// <summary>
    /// Lists the cameras into CameraProperties.
    /// </summary>
    public void EnumerateCameras()
    {
        foreach (CaptureDevice found in ListCameras())
            found.Dispose();
    }

    private CaptureDevice[] ListCameras()
    {
        CaptureDevice[] devices = CaptureDevice.EnumerateDevices(MFAttributesClsid.MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE_VIDCAP_GUID) ?? new CaptureDevice[0];
        CameraProperties = devices.Select(d => d.GetFriendlyName()).ToList();
        return devices;
    }

    /// <summary>
    /// Lists the open camera's media types into Resolutions and keeps the one in use as
    /// CachedResolution.
    /// </summary>
    public void FindPossibleResolutions(string camera)
    {
        resolutions = reader == null ? new List<string>() : GetMediaTypes().Select(Describe).ToList();
        resolutionIndex = resolutions.IndexOf(string.Format("{0}x{1} {2}", CurrentMediaTypeWidth, CurrentMediaTypeHeight, currentFormat));
        CachedResolution = resolutionIndex >= 0 ? resolutions[resolutionIndex] : string.Empty;
        ResolutionsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Switches to the media type that reads as resolution in Resolutions.
    /// </summary>
    public void SetResolutionByString(string resolution)
    {
        if (reader == null)
            return;

        lock (Locker)
        {
            IMFMediaType type = GetMediaTypes().FirstOrDefault(t => Describe(t) == resolution);
            if (type != null)
                SetMediaType(type);
        }

        resolutions = GetMediaTypes().Select(Describe).ToList();
        resolutionIndex = resolutions.IndexOf(resolution);
    }

    private List<IMFMediaType> GetMediaTypes()
    {
        List<IMFMediaType> types = new List<IMFMediaType>();
        for (int i = 0; reader.GetNativeMediaType(FirstVideoStream, i, out IMFMediaType type) >= 0; i++)
        {
            if (GetFormat(type) != EnumWebcamVideoFormat.none)
                types.Add(type);
        }

        return types;
    }

    private void SetMediaType(IMFMediaType type)
    {
        Marshal.ThrowExceptionForHR(reader.SetCurrentMediaType(FirstVideoStream, IntPtr.Zero, type));
        Size size = GetFrameSize(type);
        CurrentMediaTypeWidth = size.Width;
        CurrentMediaTypeHeight = size.Height;
        currentFormat = GetFormat(type);
    }

    private static Size GetFrameSize(IMFMediaType type)
    {
        type.GetUINT64(MFAttributesClsid.MF_MT_FRAME_SIZE, out long size);
        return new Size((int)(size >> 32), (int)(size & 0xffffffff));
    }

    private static EnumWebcamVideoFormat GetFormat(IMFMediaType type)
    {
        type.GetGUID(MFAttributesClsid.MF_MT_SUBTYPE, out Guid subtype);
        if (subtype == MFAttributesClsid.MFVideoFormat_NV12) return EnumWebcamVideoFormat.NV12;
        if (subtype == MFAttributesClsid.MFVideoFormat_YUY2) return EnumWebcamVideoFormat.YUY2;
        if (subtype == MFAttributesClsid.MFVideoFormat_RGB24) return EnumWebcamVideoFormat.RGB24;
        if (subtype == MFAttributesClsid.MFVideoFormat_RGB32) return EnumWebcamVideoFormat.RGB32;
        return EnumWebcamVideoFormat.none;
    }

    private static string Describe(IMFMediaType type)
    {
        Size size = GetFrameSize(type);
        return string.Format("{0}x{1} {2}", size.Width, size.Height, GetFormat(type));
    }

    /// <summary>
    /// Reads frames until Dispose; each is copied out row by row, so a bottom-up frame arrives
    /// top row first.
    /// </summary>
    private void Grab()
    {
        try
        {
            while (grabbing)
            {
                Marshal.ThrowExceptionForHR(reader.ReadSample(FirstVideoStream, 0, out _, out int flags, out _, out IMFSample sample));

                if ((flags & (SourceReaderError | SourceReaderEndOfStream)) != 0)
                    throw new IOException(cameraName);

                if (sample == null)
                    continue;

                try
                {
                    Marshal.ThrowExceptionForHR(sample.ConvertToContiguousBuffer(out IMFMediaBuffer buffer));
                    using (MediaBufferLock locked = new MediaBufferLock(buffer))
                    {
                        EnumWebcamVideoFormat format = currentFormat;
                        int width = CurrentMediaTypeWidth;
                        int height = CurrentMediaTypeHeight;
                        int bytesPerPixel = format == EnumWebcamVideoFormat.NV12 ? 1 : format == EnumWebcamVideoFormat.YUY2 ? 2 : format == EnumWebcamVideoFormat.RGB24 ? 3 : 4;
                        Marshal.ThrowExceptionForHR(locked.Lock(width * bytesPerPixel, height, out IntPtr data, out int pitch));

                        int stride = Math.Abs(pitch);
                        int rows = format == EnumWebcamVideoFormat.NV12 ? height * 3 / 2 : height;
                        byte[] frame = new byte[stride * rows];
                        for (int row = 0; row < rows; row++)
                            Marshal.Copy(data + row * pitch, frame, row * stride, stride);

                        OnFrameBitmap?.Invoke(this, new VideoFrameEventArgs { Buffer = frame, Width = width, Height = height, Stride = stride, Format = format });
                    }
                }
                finally
                {
                    Marshal.ReleaseComObject(sample);
                }
            }
        }
        catch (Exception ex)
        {
            grabbing = false;
            OnError?.Invoke(this, new ErrorEventArgs(ex));
        }
    }

    private void Release()
    {
        if (reader != null)
        {
            Marshal.ReleaseComObject(reader);
            reader = null;
        }

        if (device != null)
        {
            if (mediaSource != null)
            {
                device.GetActivate().ShutdownObject();
                mediaSource = null;
            }

            device.Dispose();
            device = null;
        }
    }

    /// <summary>
    /// Stops grabbing and closes the camera; StartGrabbing opens it again.
    /// </summary>
    public void Dispose()
    {
        grabbing = false;
        if (grabThread != null && grabThread != Thread.CurrentThread)
            grabThread.Join(1000);
        grabThread = null;

        lock (Locker)
            Release();
    }
}
