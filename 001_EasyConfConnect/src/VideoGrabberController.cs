/*
 * Runs a background thread that rebuilds the camera capture each time refreshSignal is set,
 * choosing a frame size from the client resolution setting. The static StartCapture and
 * StopCapture share one grabber held in CameraHome. They subscribe its frame and error handlers on
 * start and unsubscribe them on stop. The thread holds VideoGrabberWrapper.Locker while
 * restarting, so the stop, the start and the size check run as one step.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;

public sealed class VideoGrabberController
{
    public IntPtr frameBufferPointer;
    public byte[] frameBuffer;
    public GCHandle frameBufferHandle;
    public int frameIndex = 0;
    public int frameVersion = 0;
    public object syncLock = new object();

    /// <summary>
    /// Each instance starts its own background thread, which does not keep the process alive and
    /// ends when ForceClosing is seen after a signal.
    /// </summary>
    public VideoGrabberController()
    {
        Thread worker = new Thread(Threaded_ReceivingUdp);
        worker.TrySetApartmentState(ApartmentState.MTA);
        worker.IsBackground = true;
        worker.Start();
    }

    private delegate void VoidAction();

    /// <summary>
    /// Auto-reset, so each Set releases one wait and then clears; several Sets made before the
    /// thread waits collapse into a single restart.
    /// </summary>
    internal static EventWaitHandle refreshSignal = new EventWaitHandle(false, EventResetMode.AutoReset);

    internal static int targetWidth = 640;
    internal static int targetHeight = 360;

    public static NameSpaceMeetingPresenter.CamerasHome CameraHome = new NameSpaceMeetingPresenter.CamerasHome();

    internal static List<string> inputNames = new List<string>();
    private static bool MM_GrabberStarted = false;

    public static bool IsPaused = false;

    /// <summary>
    /// Every pass ends with a 200 ms sleep, failed passes included, because the outer finally runs
    /// even when an exception is swallowed.
    /// </summary>
    private void Threaded_ReceivingUdp()
    {
        bool forceClosing = default;
        object objectLocker = default;
        bool lockWasTaken = default;

        while (true)
        {
            try
            {
                refreshSignal.WaitOne();

                forceClosing = EasyConfConnectLibV2.Net.Models.GlobalObjects.ForceClosing;

                if (forceClosing == true)
                {
                    break;
                }

                objectLocker = VideoGrabberWrapper.Locker;
                lockWasTaken = false;
                try
                {
                    Monitor.Enter(objectLocker, ref lockWasTaken);
                    StopCapture();

                    Thread.Sleep(200);

                    // Tries 1280x720, or 1920x1080 when the client resolution is High, then checks
                    // the size the grabber actually reports.
                    targetWidth = 1280;
                    targetHeight = 720;

                    if (EasyConfConnectLibV2.Net.Models.GlobalObjects.identify.homeStreamInfo.clientResolution == GlobalSharedDataLib.GalmeTo.Models.Enums.EasyConfConnectSupportedResolutions.High)
                    {
                        targetWidth = 1920;
                        targetHeight = 1080;
                    }

                    StartCapture();

                    // If the grabber did not take the requested size, for example when a 1920x1080
                    // request reports 1280x720, capture restarts at 640x360.
                    if (CameraHome.VideoGrabberWrap.CurrentMediaTypeWidth != targetWidth || CameraHome.VideoGrabberWrap.CurrentMediaTypeHeight != targetHeight)
                    {
                        StopCapture();

                        Thread.Sleep(200);

                        targetWidth = 640;
                        targetHeight = 360;

                        StartCapture();
                    }
                }
                finally
                {
                    // Ensure that the lock is released.
                    if (lockWasTaken)
                    {
                        Monitor.Exit(objectLocker);
                    }
                }

            }
            catch
            {
                // ignored
            }
            finally
            {
                Thread.Sleep(200);
            }
        }
    }

    public static void StartCapture()
    {
        int VideoWidth = targetWidth;
        int VideoHeight = targetHeight;

        // A width chosen in MediaSettingsForm overrides the targets. With a choice made, the
        // refresh loop's size check compares the grabber against targets it never requested.
        if (MediaSettingsForm.selectedVideoWidth > 0)
        {
            VideoWidth = MediaSettingsForm.selectedVideoWidth;
            VideoHeight = MediaSettingsForm.selectedVideoHeight;
        }

        if (CameraHome.VideoGrabberWrap == null)
        {
            CameraHome.VideoGrabberWrap = new VideoGrabberWrapper(EasyConfConnectLibV2.Net.Models.GlobalObjects.topSettings.MainCameraInputName,
                                   VideoWidth,
                                   VideoHeight);
        }
        else
        {
            CameraHome.VideoGrabberWrap.SetVideoFrameSize(VideoWidth,
                                    VideoHeight,
                                    out var _);
        }

        CameraHome.VideoGrabberWrap.StartGrabbing();

        // After the first start, a nonempty cached resolution is reapplied; otherwise the cache is
        // cleared and possible resolutions are looked up for the main camera input.
        if (MM_GrabberStarted == true && CameraHome.VideoGrabberWrap.CachedResolution != string.Empty)
        {
            CameraHome.VideoGrabberWrap.SetResolutionByString(CameraHome.VideoGrabberWrap.CachedResolution);
        }
        else
        {
            CameraHome.VideoGrabberWrap.CachedResolution = string.Empty;
            CameraHome.VideoGrabberWrap.FindPossibleResolutions(EasyConfConnectLibV2.Net.Models.GlobalObjects.topSettings.MainCameraInputName);
        }

        CameraHome.VideoGrabberWrap.OnFrameBitmap += CameraHome.VideoGrabber_OnFrameBitmap;
        CameraHome.VideoGrabberWrap.OnError += EasyConfConnect.FormEasyConfConnect.main.VideoGrabberWrap_OnError;

        EasyConfConnect.FormEasyConfConnect.main.VideoGrabberWrapNoSource(true);

        MM_GrabberStarted = true;
    }

    public static void StopCapture()
    {
        if (CameraHome.VideoGrabberWrap != null)
        {
            CameraHome.VideoGrabberWrap.OnFrameBitmap -= CameraHome.VideoGrabber_OnFrameBitmap;
            CameraHome.VideoGrabberWrap.OnError -= EasyConfConnect.FormEasyConfConnect.main.VideoGrabberWrap_OnError;

            // Camera properties are copied into inputNames before Dispose. The grabber reference
            // is kept, so the next StartCapture takes the SetVideoFrameSize branch instead of
            // creating a new wrapper.
            inputNames = new List<string>(CameraHome.VideoGrabberWrap.CameraProperties);

            CameraHome.VideoGrabberWrap.Dispose();
        }
    }

    public static bool IsCaptureIdle()
    {
        // Idle when no grabber exists or when the wrapper reports its camera null or empty.
        bool x = CameraHome.VideoGrabberWrap == null || CameraHome.VideoGrabberWrap.IfCameraNullOrEmpty;

        return x;
    }
}
