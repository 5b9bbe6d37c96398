/*
 * Captures one monitor for a video call: each frame is turned into an NV12 pair (a full-size Y
 * plane plus an interleaved half-height UV plane) and fed to an H264Encoder, whose packets
 * receivedFrame hands to a PacketDispatcher, while a 400-pixel-wide BGRA copy behind frameBitmap
 * serves previews and snapshots. InitializeWithOutput first tries DXGI desktop duplication, where
 * ProcessFrame pulls frames and GPU effects do the scaling and colour conversion. If that setup
 * throws, it switches to GDI capture on a background CaptureLoop thread that does the same work on
 * the CPU. CreateTextures sizes the buffers from the first captured frame and must run before any
 * conversion. The encoder is rebuilt on the first frame after streaming begins, and syncLock
 * serializes encoder replacement, encoding and packet sending.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using EasyConfConnect;
using EasyConfConnectLibV2.Net.Models;
using GlobalSharedDataLib;
using GlobalSharedDataLib.GalmeTo.Models;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using GlobalSharedDataLib.Net.Encryption;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;
using Effect = SharpDX.Toolkit.Graphics.Effect;
using GraphicsDevice = SharpDX.Toolkit.Graphics.GraphicsDevice;
using Texture2D = SharpDX.Direct3D11.Texture2D;
using ToolkitTexture2D = SharpDX.Toolkit.Graphics.Texture2D;

/// <summary>
/// Screen source for CameraSource; its capture state lives in instance fields shared by the
/// caller's thread and, in GDI mode, the CaptureLoop thread.
/// </summary>
internal sealed class DesktopCapture : CameraSource, IDisposable
{
    /// <summary>
    /// Starts inactive; reinitialize_dd or the GDI fallback in InitializeWithOutput set it active
    /// once a capture path is ready.
    /// </summary>
    public DesktopCapture()
    {
        SetActive(false);
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private CameraSource.FrameCapturedHandler frameCaptured;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool active;

    /// <summary>
    /// True while frames should be encoded and sent; read before each encode and before each packet
    /// is sent.
    /// </summary>
    private bool streaming;

    internal int offsetX = 0;

    internal int offsetY = 0;

    /// <summary>
    /// Preview size; CreateTextures recomputes the height to keep the source aspect ratio, and the
    /// defaults give 16:9.
    /// </summary>
    private int hookWidthScreenshot = 400;

    private int hookHeightScreenshot = 225;

    /// <summary>
    /// Size of the encoded frame, set in CreateTextures to the even-rounded source size, capped at
    /// 1920 wide.
    /// </summary>
    private int wjpegWidth = 1920;

    private int wjpegHeight = 1080;

    /// <summary>
    /// BGRA preview pixels; pinned, and frameBitmap draws straight from this memory, so refilling
    /// the array changes the bitmap.
    /// </summary>
    private byte[] scrnshotBuffer = null;

    /// <summary>
    /// Y plane, one byte per pixel of the encoded size.
    /// </summary>
    private byte[] yBuffer = null;

    /// <summary>
    /// Interleaved UV plane: full byte width at half height, so two bytes for each 2x2 pixel block.
    /// </summary>
    private byte[] uBuffer = null;

    /// <summary>
    /// Full-size BGRA scratch used only on the GDI path for scaling and channel reordering.
    /// </summary>
    private byte[] tempBuffer = null;

    /// <summary>
    /// Set by ReleaseResources to make CaptureLoop return.
    /// </summary>
    private bool forceClosing = false;

    private Thread captureThread = null;

    private Effect argbEffect;

    private Effect yEffect;

    private Effect uEffect;

    private ToolkitTexture2D screenshotTex;

    private RenderTargetView screenshotTexTarget;

    private ToolkitTexture2D argbTex;

    private RenderTargetView argbTexTarget;

    private ToolkitTexture2D yTex;

    private RenderTargetView yTexTarget;

    private ToolkitTexture2D uTex;

    private RenderTargetView uTexTarget;

    public Bitmap frameBitmap; // Store for frame content.

    private GCHandle scrnshotGCHandle;

    private GCHandle yGCHandle;

    private GCHandle uGCHandle;

    private GCHandle tempBufferGCHandle;

    private PacketDispatcher packetDispatcher;

    public Bitmap previewBitmap;

    private object syncLock = new object();

    private Texture2D lastFrame = null;

    /// <summary>
    /// Starts as the main form's device; InitializeWithOutput replaces it with one built on the
    /// Direct3D device it is given.
    /// </summary>
    private GraphicsDevice m_Device = FormEasyConfConnect.main.GraphicsDevice;

    /// <summary>
    /// False means the next streamed frame must rebuild the encoder; after each frame it copies the
    /// streaming flag, so it is false on the first frame after streaming turns on.
    /// </summary>
    internal bool frameSent = false;

    private DateTime lastScreenshotTime = DateTime.Now;

    internal ScreenGridForm.MonitorInfo monitor;

    /// <summary>
    /// Set when desktop duplication setup fails; selects the CPU path in CreateTextures and
    /// GetSnapshot.
    /// </summary>
    private bool useGdiCapture = false;

    /// <summary>
    /// Channel order table handed to rgb2bgr: positions 0 and 2 swap, while 1 and 3 stay.
    /// </summary>
    private int[] screenshotRgbIndices = new int[] { 2, 1, 0, 3 };

    private GCHandle screenshotRgbGCHandle;

    private GCHandle screenshotTempGCHandle;

    /// <summary>
    /// Allocated and pinned only on the GDI path; being non-null also tells cleanup that the two
    /// handles above it are allocated.
    /// </summary>
    private byte[] screenshotRGBTempBuffer = null;

    internal HighResolutionClock encoderSink = null;

    internal H264Encoder encoder = null;

    /// <summary>
    /// Desktop duplication for the monitor; only the first one created is kept.
    /// </summary>
    private OutputDuplication mfOut = null;

    private Device mfDevice = null;

    /// <summary>
    /// Makes AcquireFrame size the textures from the first duplicated frame only.
    /// </summary>
    private bool isFirstFrame = true;

    /// <summary>
    /// Auto-reset, so each Set wakes CaptureLoop once while it is not streaming.
    /// </summary>
    private EventWaitHandle prepareScreenshotEvent = new EventWaitHandle(false, EventResetMode.AutoReset);

    /// <summary>
    /// Manual-reset, so it stays signaled after a preview is written until a requester resets it.
    /// </summary>
    private EventWaitHandle screenshotReadyEvent = new EventWaitHandle(false, EventResetMode.ManualReset);

    /// <summary>
    /// Starts true so the first CaptureLoop pass writes a preview, which InitializeWithOutput waits
    /// for.
    /// </summary>
    private bool screenshotRequested = true;

    /// <summary>
    /// Lock-free add: combine with a snapshot and publish only if the field still holds that
    /// snapshot; otherwise retry with the value another thread stored.
    /// </summary>
    public void AddFrameCapturedHandler(CameraSource.FrameCapturedHandler handler)
    {
        CameraSource.FrameCapturedHandler current = frameCaptured;
        CameraSource.FrameCapturedHandler previous;
        do
        {
            previous = current;
            CameraSource.FrameCapturedHandler combined = (CameraSource.FrameCapturedHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref frameCaptured, combined, previous);
        }
        while (current != previous);
    }

    /// <summary>
    /// Same retry loop for removal; Delegate.Remove drops the last matching entry, leaves the list
    /// unchanged if the handler is absent, and yields null when the last one goes.
    /// </summary>
    public void RemoveFrameCapturedHandler(CameraSource.FrameCapturedHandler handler)
    {
        CameraSource.FrameCapturedHandler current = frameCaptured;
        CameraSource.FrameCapturedHandler previous;
        do
        {
            previous = current;
            CameraSource.FrameCapturedHandler remaining = (CameraSource.FrameCapturedHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref frameCaptured, remaining, previous);
        }
        while (current != previous);
    }

    public bool GetActive()
    {
        return active;
    }

    private void SetActive(bool value)
    {
        active = value;
    }

    public bool GetStreaming()
    {
        return streaming;
    }

    /// <summary>
    /// Only flips the flag; StopEncoder also disposes the encoder.
    /// </summary>
    public void SetStreaming(bool value)
    {
        streaming = value;
    }

    public void Dispose()
    {
        ReleaseResources();
    }

    /// <summary>
    /// Sizes the frame buffers from a captured frame size and, on the duplication path, also builds
    /// the GPU effects and render targets. Pinned handles are freed before being reallocated, so
    /// repeated calls stay balanced.
    /// </summary>
    private void CreateTextures(int width, int height)
    {
        // Rounds each size down to even, since the UV plane holds one sample pair per 2x2 block;
        // 1367 becomes 1366.
        width = (width >> 1 << 1);
        height = (height >> 1 << 1);
        // A source wider than 1920 is scaled to 1920 wide, keeping the aspect ratio. For example,
        // 2560x1440 gives 1920x1080, and 3840x1600 gives 1920x800. Otherwise the target size is
        // the source size.
        if (width > 1920)
        {
            wjpegWidth = 1920;
            wjpegHeight = 1920 * height / width;
        }
        else
        {
            wjpegWidth = width;
            wjpegHeight = height;
        }
        hookWidthScreenshot = 400;
        // The preview keeps the aspect ratio at 400 wide: 1920x1080 gives 225, and 2560x1600 gives
        // 250.
        hookHeightScreenshot = hookWidthScreenshot * height / width;
        if (packetDispatcher == null)
        {
            packetDispatcher = new PacketDispatcher();
        }
        if (yGCHandle.IsAllocated)
        {
            yGCHandle.Free();
        }
        if (uGCHandle.IsAllocated)
        {
            uGCHandle.Free();
        }
        if (scrnshotGCHandle.IsAllocated)
        {
            scrnshotGCHandle.Free();
        }
        if (tempBufferGCHandle.IsAllocated)
        {
            tempBufferGCHandle.Free();
        }
        if (frameBitmap != null)
        {
            frameBitmap.Dispose();
        }
        frameBitmap = null;
        if (previewBitmap != null)
        {
            previewBitmap.Dispose();
        }
        // tempBuffer is created once and not resized here; once it is non-null, CaptureLoop stops
        // calling this method.
        if (useGdiCapture && tempBuffer == null)
        {
            tempBuffer = new byte[wjpegWidth * wjpegHeight * 4];
            tempBufferGCHandle = GCHandle.Alloc(tempBuffer, GCHandleType.Pinned);
        }
        // NV12 sizes: Y is width*height bytes and UV is width*(height/2) bytes, so 1920x1080 gives
        // 2073600 and 1036800.
        yBuffer = new byte[wjpegWidth * wjpegHeight];
        yGCHandle = GCHandle.Alloc(yBuffer, GCHandleType.Pinned);
        uBuffer = new byte[wjpegWidth * (wjpegHeight / 2)];
        uGCHandle = GCHandle.Alloc(uBuffer, GCHandleType.Pinned);
        scrnshotBuffer = new byte[hookWidthScreenshot * hookHeightScreenshot * 4];
        scrnshotGCHandle = GCHandle.Alloc(scrnshotBuffer, GCHandleType.Pinned);
        // The bitmap wraps the pinned preview buffer directly with a four-bytes-per-pixel stride,
        // so the handle must stay allocated while the bitmap lives.
        frameBitmap = new Bitmap(hookWidthScreenshot, hookHeightScreenshot, hookWidthScreenshot * 4, PixelFormat.Format32bppArgb, scrnshotGCHandle.AddrOfPinnedObject());
        if (!useGdiCapture)
        {
            // Effect bytecode is read from a resource, passed through Chart's DeCrypt and
            // Decompress, and loaded on the current device; argbEffect draws the captured frame,
            // while yEffect and uEffect read argbTex.
            argbEffect = new Effect(m_Device, Chart.Instance.Decompress(Chart.Instance.DeCrypt(FormEasyConfConnect.main.ReadResource(StringTable.GetString(-1219223041)), (byte)2, -1)));
            argbEffect.Parameters[StringTable.GetString(-1219220969)].SetValue(0);
            yEffect = new Effect(m_Device, Chart.Instance.Decompress(Chart.Instance.DeCrypt(FormEasyConfConnect.main.ReadResource(StringTable.GetString(-1219223548)), (byte)2, -1)));
            uEffect = new Effect(m_Device, Chart.Instance.Decompress(Chart.Instance.DeCrypt(FormEasyConfConnect.main.ReadResource(StringTable.GetString(-1219223337)), (byte)2, -1)));
            Texture2DDescription argbDescription = new Texture2DDescription
            {
                CpuAccessFlags = CpuAccessFlags.None,
                BindFlags = BindFlags.ShaderResource | BindFlags.RenderTarget,
                Format = Format.B8G8R8A8_UNorm,
                Width = wjpegWidth,
                Height = wjpegHeight,
                OptionFlags = ResourceOptionFlags.None,
                MipLevels = 1,
                ArraySize = 1,
                SampleDescription =
                {
                    Count = 1,
                    Quality = 0
                },
                Usage = ResourceUsage.Default
            };
            Texture2DDescription yDescription = new Texture2DDescription
            {
                CpuAccessFlags = CpuAccessFlags.None,
                BindFlags = BindFlags.RenderTarget,
                Format = Format.A8_UNorm,
                Width = wjpegWidth,
                Height = wjpegHeight,
                OptionFlags = ResourceOptionFlags.None,
                MipLevels = 1,
                ArraySize = 1,
                SampleDescription =
                {
                    Count = 1,
                    Quality = 0
                },
                Usage = ResourceUsage.Default
            };
            // Half width and half height with two 8-bit channels, so its readback has the same
            // byte count as uBuffer when wjpegHeight is even.
            Texture2DDescription uDescription = new Texture2DDescription
            {
                CpuAccessFlags = CpuAccessFlags.None,
                BindFlags = BindFlags.RenderTarget,
                Format = Format.R8G8_UNorm,
                Width = wjpegWidth / 2,
                Height = wjpegHeight / 2,
                OptionFlags = ResourceOptionFlags.None,
                MipLevels = 1,
                ArraySize = 1,
                SampleDescription =
                {
                    Count = 1,
                    Quality = 0
                },
                Usage = ResourceUsage.Default
            };
            // The preview target takes frameBitmap's size, so reading screenshotTex back fills
            // scrnshotBuffer exactly.
            Texture2DDescription screenshotDescription = new Texture2DDescription
            {
                CpuAccessFlags = CpuAccessFlags.None,
                BindFlags = BindFlags.ShaderResource | BindFlags.RenderTarget,
                Format = Format.B8G8R8A8_UNorm,
                Width = frameBitmap.Width,
                Height = frameBitmap.Height,
                OptionFlags = ResourceOptionFlags.None,
                MipLevels = 1,
                ArraySize = 1,
                SampleDescription =
                {
                    Count = 1,
                    Quality = 0
                },
                Usage = ResourceUsage.Default
            };
            screenshotTex = ToolkitTexture2D.New(m_Device, screenshotDescription);
            screenshotTexTarget = new RenderTargetView((Device)m_Device, (SharpDX.Direct3D11.Resource)screenshotTex);
            argbTex = ToolkitTexture2D.New(m_Device, argbDescription);
            argbTexTarget = new RenderTargetView((Device)m_Device, (SharpDX.Direct3D11.Resource)argbTex);
            yTex = ToolkitTexture2D.New(m_Device, yDescription);
            yTexTarget = new RenderTargetView((Device)m_Device, (SharpDX.Direct3D11.Resource)yTex);
            uTex = ToolkitTexture2D.New(m_Device, uDescription);
            uTexTarget = new RenderTargetView((Device)m_Device, (SharpDX.Direct3D11.Resource)uTex);
        }
    }

    /// <summary>
    /// GDI capture thread. It wakes every 4 ms while streaming, otherwise on prepareScreenshotEvent
    /// or after 1 s. It does work only when more than 33 ms have passed since the last processed
    /// pass, giving about 30 passes per second.
    /// </summary>
    internal unsafe void CaptureLoop()
    {
        DateTime start = DateTime.Now;

        while (true)
        {
            if (GetStreaming())
            {
                Thread.Sleep(4);
            }
            else
            {
                prepareScreenshotEvent.WaitOne(1000);
            }

            DateTime now = DateTime.Now;

            // Checked after every wake, so ReleaseResources, which sets the event before joining,
            // ends the thread promptly.
            if (GlobalObjects.ForceClosing || forceClosing)
                return;

            TimeSpan durationTaken = now - start;

            if (durationTaken.TotalMilliseconds > 33d)
            {
                start = now;

                try
                {
                    if (GlobalObjects.ForceClosing || forceClosing)
                        return;

                    Image bm = null;

                    try
                    {
                        // Copies the monitor's desktop rectangle; a 2560x1440 monitor whose left
                        // edge is at 1920 is copied from x 1920 with width 2560.
                        bm = CaptureRegion(UserNativeMethods.GetDesktopWindow(), monitor.GetOutput().Description.DesktopBounds.Left, monitor.GetOutput().Description.DesktopBounds.Top, monitor.GetOutput().Description.DesktopBounds.Right - monitor.GetOutput().Description.DesktopBounds.Left, monitor.GetOutput().Description.DesktopBounds.Bottom - monitor.GetOutput().Description.DesktopBounds.Top);

                        // The first capture sizes all buffers from the real bitmap size.
                        if (tempBuffer == null)
                            CreateTextures(bm.Width, bm.Height);

                        Bitmap screen = bm as Bitmap;
                        if (GetStreaming() && FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.ScreenShareStatus != RequestStatus.None)
                        {
                            // Rebuilds the encoder on the first streamed frame.
                            if (!frameSent)
                                ReinitializeWndCapture();

                            // Wider than the encode size: scale into tempBuffer first, then
                            // reorder channels in place and split into NV12 planes.
                            if (bm.Width > wjpegWidth)
                            {
                                var srcData = screen.LockBits(new Rectangle(0, 0, screen.Width, screen.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                                NativeLibrary.ResizeSSE((byte*)srcData.Scan0.ToPointer(), new Dimensions(bm.Width, bm.Height), bm.Width * 4, (byte*)tempBufferGCHandle.AddrOfPinnedObject().ToPointer(), new Dimensions(wjpegWidth, wjpegHeight), wjpegWidth * 4);
                                screen.UnlockBits(srcData);

                                NativeLibrary.rgb2bgr((byte*)tempBufferGCHandle.AddrOfPinnedObject().ToPointer(), wjpegWidth * 4, (byte*)tempBufferGCHandle.AddrOfPinnedObject().ToPointer(), wjpegWidth * 4, new Dimensions(wjpegWidth, wjpegHeight), (int*)screenshotRgbGCHandle.AddrOfPinnedObject().ToPointer());
                                GenericsHelper.Rgba2NV12((byte*)tempBufferGCHandle.AddrOfPinnedObject().ToPointer(), wjpegWidth * 4, (byte*)yGCHandle.AddrOfPinnedObject().ToPointer(), wjpegWidth, (byte*)uGCHandle.AddrOfPinnedObject().ToPointer(), wjpegWidth, new Dimensions(wjpegWidth, wjpegHeight));

                                PushFrameData(yBuffer, uBuffer);
                            }
                            else
                            {
                                // Same size: reorder straight from the locked bitmap into
                                // tempBuffer; the source pointer is valid only while the bits are
                                // locked.
                                var srcData = screen.LockBits(new Rectangle(0, 0, screen.Width, screen.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                                NativeLibrary.rgb2bgr((byte*)srcData.Scan0.ToPointer(), wjpegWidth * 4, (byte*)tempBufferGCHandle.AddrOfPinnedObject().ToPointer(), wjpegWidth * 4, new Dimensions(wjpegWidth, wjpegHeight), (int*)screenshotRgbGCHandle.AddrOfPinnedObject().ToPointer());
                                GenericsHelper.Rgba2NV12((byte*)tempBufferGCHandle.AddrOfPinnedObject().ToPointer(), wjpegWidth * 4, (byte*)yGCHandle.AddrOfPinnedObject().ToPointer(), wjpegWidth, (byte*)uGCHandle.AddrOfPinnedObject().ToPointer(), wjpegWidth, new Dimensions(wjpegWidth, wjpegHeight));

                                PushFrameData(yBuffer, uBuffer);
                                screen.UnlockBits(srcData);
                            }
                        }

                        // Preview refresh for GetSnapshot or startup: scale to 400 wide into the
                        // buffer behind frameBitmap, then wake the waiter.
                        if (screenshotRequested)
                        {
                            screenshotRequested = false;
                            var srcData = screen.LockBits(new Rectangle(0, 0, screen.Width, screen.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                            NativeLibrary.ResizeSSE((byte*)srcData.Scan0.ToPointer(), new Dimensions(bm.Width, bm.Height), bm.Width * 4, (byte*)scrnshotGCHandle.AddrOfPinnedObject().ToPointer(), new Dimensions(hookWidthScreenshot, hookHeightScreenshot), hookWidthScreenshot * 4);
                            screen.UnlockBits(srcData);
                            screenshotReadyEvent.Set();
                        }

                        // Sits inside the try, so a failed capture leaves frameSent as it was for
                        // the next pass.
                        frameSent = GetStreaming();
                    }
                    catch
                    {
                    }

                    if (bm != null && GetStreaming())
                    {
                        // The bounds test includes the right and bottom edges.
                        bool isInside = Cursor.Position.X >= monitor.GetOutput().Description.DesktopBounds.Left
                            && Cursor.Position.X <= monitor.GetOutput().Description.DesktopBounds.Right
                            && Cursor.Position.Y >= monitor.GetOutput().Description.DesktopBounds.Top
                            && Cursor.Position.Y <= monitor.GetOutput().Description.DesktopBounds.Bottom;

                        if (isInside)
                        {
                            // Maps the cursor into encoded-frame pixels: on a 2560-wide monitor
                            // with its left edge at 0, x 1280 gives 1280*1920/2560 = 960.
                            int x = (Cursor.Position.X - monitor.GetOutput().Description.DesktopBounds.Left) * wjpegWidth / (monitor.GetOutput().Description.DesktopBounds.Right - monitor.GetOutput().Description.DesktopBounds.Left);
                            int y = (Cursor.Position.Y - monitor.GetOutput().Description.DesktopBounds.Top) * wjpegHeight / (monitor.GetOutput().Description.DesktopBounds.Bottom - monitor.GetOutput().Description.DesktopBounds.Top);
                            SendCursorPosition(x, y);
                        }
                        else
                        {
                            // Sends -1,-1 when the cursor is off this monitor.
                            SendCursorPosition(-1, -1);
                        }
                    }

                    // Disposed on every pass; any pixels needed later have already been copied
                    // into pinned buffers.
                    if (bm != null)
                        bm.Dispose();
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    /// Replaces any encoder with a new one at the encode size and 30 fps, using the stream
    /// identity's ClientMaxBitRate multiplied by 1000. The swap happens under syncLock, the same
    /// lock that guards encoding and packet sending.
    /// </summary>
    private void ReinitializeWndCapture()
    {
        int clientMaxBitRate = FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.myIdentity.homeStreamInfo.ClientMaxBitRate;
        lock (syncLock)
        {
            if (encoder != null)
            {
                // A new delegate for the same method and target compares equal, so this unhooks
                // the handler added below.
                encoder.RemoveFrameEncodedHandler(new H264Encoder.FrameEncodedHandler(receivedFrame));
                encoder.Dispose();
                encoder = null;
            }
            if (encoder == null)
            {
                encoderSink = new HighResolutionClock();
                encoder = new H264Encoder(wjpegWidth, wjpegHeight, clientMaxBitRate * 1000, 30f, false, encoderSink);
                encoder.AddFrameEncodedHandler(new H264Encoder.FrameEncodedHandler(receivedFrame));
            }
        }
    }

    /// <summary>
    /// Duplication-path frame pump. It acquires a frame, renders it through the effects into the
    /// preview, ARGB, Y and UV targets, and reads those back into the pinned buffers. It then
    /// notifies frameCaptured and encodes when streaming and sharing. Any exception is swallowed,
    /// so a bad frame is just skipped.
    /// </summary>
    public void ProcessFrame()
    {
        try
        {
            if (!GetActive())
                return;

            Texture2D frame = null;
            try
            {
                frame = AcquireFrame();
            }
            catch
            {
            }

            if (frame == null)
                return;

            lastFrame = frame;
            // Wraps the copied frame as a toolkit texture so the effects can sample it.
            ToolkitTexture2D source = ToolkitTexture2D.New(m_Device, frame);
            if (source != null)
            {
                argbEffect.Parameters[StringTable.GetString(-1219220508)].SetResource(source);
                // Pass 1 scales the frame to the preview size.
                m_Device.MainDevice.SetRenderTargets(screenshotTexTarget);
                m_Device.Clear(screenshotTexTarget, SharpDX.Color.Black);
                m_Device.SetViewports(new SharpDX.ViewportF(0f, 0f, (float)screenshotTex.Description.Width, (float)screenshotTex.Description.Height));
                m_Device.Quad.Draw(argbEffect, false);

                argbEffect.Parameters[StringTable.GetString(-1219220508)].SetResource(source);
                // Pass 2 scales to the encode size; yTex and uTex are derived from this target,
                // not from the raw frame.
                m_Device.MainDevice.SetRenderTargets(argbTexTarget);
                m_Device.Clear(argbTexTarget, SharpDX.Color.Black);
                m_Device.SetViewports(new SharpDX.ViewportF(0f, 0f, (float)argbTex.Description.Width, (float)argbTex.Description.Height));
                m_Device.Quad.Draw(argbEffect, false);

                yEffect.Parameters[StringTable.GetString(-1219220508)].SetResource(argbTex);
                m_Device.MainDevice.SetRenderTargets(yTexTarget);
                m_Device.Clear(yTexTarget, SharpDX.Color.Black);
                m_Device.SetViewports(new SharpDX.ViewportF(0f, 0f, (float)yTex.Description.Width, (float)yTex.Description.Height));
                m_Device.Quad.Draw(yEffect, false);

                // The viewport is half size, matching uTex.
                uEffect.Parameters[StringTable.GetString(-1219220508)].SetResource(argbTex);
                m_Device.MainDevice.SetRenderTargets(uTexTarget);
                m_Device.Clear(uTexTarget, SharpDX.Color.Black);
                m_Device.SetViewports(new SharpDX.ViewportF(0f, 0f, (float)uTex.Description.Width, (float)uTex.Description.Height));
                m_Device.Quad.Draw(uEffect, false);

                // GPU readback into the pinned arrays; frameBitmap shows the new preview as soon
                // as scrnshotBuffer is filled.
                yTex.GetData(yBuffer);
                uTex.GetData(uBuffer);
                screenshotTex.GetData(scrnshotBuffer);

                // Handlers get the shared frameBitmap, whose pixels change with the next frame.
                frameCaptured?.Invoke(frameBitmap);

                if (GetStreaming())
                {
                    if (!frameSent)
                        ReinitializeWndCapture();

                    // Frames are pushed only when a participant exists and its screen share status
                    // is not None.
                    if (FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant != null)
                    {
                        if (FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.ScreenShareStatus != RequestStatus.None)
                        {
                            lastScreenshotTime = DateTime.Now;
                            PushFrameData(yBuffer, uBuffer);
                        }
                    }
                }

                frameSent = GetStreaming();
                // The frame is disposed only here, after every pass that reads it.
                frame.Dispose();
            }
            source?.Dispose();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Packs x and y as little-endian 16-bit values: 960 becomes C0 03, and -1 becomes FF FF.
    /// Values beyond 16 bits lose their high bits.
    /// </summary>
    internal void SendCursorPosition(int x, int y)
    {
        byte[] data = new byte[4];
        data[0] = (byte)x;
        data[1] = (byte)(x >> 8);
        data[2] = (byte)y;
        data[3] = (byte)(y >> 8);
        FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddCommandForControl(data, enumMviStreamingTCP.EventRelease);
    }

    /// <summary>
    /// Accepts the arguments and does nothing.
    /// </summary>
    public void InitializeWithHandle(Device d3dDevice, IntPtr handle, bool realTime)
    {
    }

    /// <summary>
    /// Chooses the capture path for one monitor. It returns at once for a null native device.
    /// Otherwise it builds a GraphicsDevice, copies realTime into streaming and, if not already
    /// active, starts desktop duplication; any exception there switches to the GDI thread instead.
    /// </summary>
    public void InitializeWithOutput(Device d3dDevice, ScreenGridForm.MonitorInfo output, bool realTime)
    {
        if (d3dDevice.NativePointer == IntPtr.Zero)
        {
            return;
        }
        monitor = output;
        try
        {
            this.m_Device = GraphicsDevice.New(d3dDevice);
            SetStreaming(realTime);

            // Already active: only the device, monitor and streaming flag change.
            if (GetActive())
                return;

            this.reinitialize_dd((Device)m_Device, (IntPtr)output.GetOutput());
        }
        catch
        {
            // Frees an earlier GDI setup's pinned buffers so the handles are not allocated twice.
            if (screenshotRGBTempBuffer != null)
            {
                screenshotTempGCHandle.Free();
                screenshotRgbGCHandle.Free();
                screenshotRGBTempBuffer = null;
            }

            // Sized from the current preview size, which is the 400x225 default before any
            // CreateTextures call.
            screenshotRGBTempBuffer = new byte[(hookWidthScreenshot * hookHeightScreenshot * 4)];
            screenshotTempGCHandle = GCHandle.Alloc(screenshotRGBTempBuffer, GCHandleType.Pinned);
            screenshotRgbGCHandle = GCHandle.Alloc(screenshotRgbIndices, GCHandleType.Pinned);
            useGdiCapture = true;
            SetActive(true);
            screenshotReadyEvent.Reset();
            captureThread = new Thread(CaptureLoop);
            captureThread.IsBackground = true;
            captureThread.Start();
            // Blocks up to 1 s for the first preview from CaptureLoop, since screenshotRequested
            // starts true.
            screenshotReadyEvent.WaitOne(1000);
        }
    }

    /// <summary>
    /// Concatenates Y then UV into one contiguous NV12 frame and encodes it under syncLock. The
    /// array is new on each call, so later writes into the shared plane buffers do not reach it.
    /// Nothing is encoded while encoder is null.
    /// </summary>
    public void PushFrameData(byte[] yBytes, byte[] uvBytes)
    {
        byte[] newArray = new byte[yBytes.Length + uvBytes.Length];
        Array.Copy(yBytes, 0, newArray, 0, yBytes.Length);
        Array.Copy(uvBytes, 0, newArray, yBytes.Length, uvBytes.Length);
        if (encoder != null)
        {
            lock (syncLock)
            {
                encoder.EncodeRgb(newArray, -1, -1);
            }
        }
    }

    /// <summary>
    /// Encoded-packet handler: while streaming, it sends each packet with a fresh time stamp. It
    /// runs under syncLock, so it cannot overlap an encoder swap or StopEncoder. A C# lock is
    /// reentrant, so a packet raised on a thread already inside PushFrameData can still enter.
    /// </summary>
    private void receivedFrame(object sender, EncodedPacket e)
    {
        lock (syncLock)
        {
            if (GetStreaming())
            {
                packetDispatcher.SendEchoPacket(e.Data, PacketAndStamp.CreateTimeStamp(), true);
            }
        }
    }

    /// <summary>
    /// Starts DXGI desktop duplication of the output behind displayHandle on device2. A zero handle
    /// leaves the object inactive without throwing, while a DuplicateOutput failure throws to
    /// InitializeWithOutput, which falls back to GDI.
    /// </summary>
    private void reinitialize_dd(Device device2, IntPtr displayHandle)
    {
        mfDevice = device2;

        if (displayHandle == IntPtr.Zero) { return; }

        var output1 = new Output(displayHandle);
        var output2 = output1.QueryInterface<Output1>();

        var s = output2.DuplicateOutput(mfDevice);
        // Only the first duplication is stored; a later one is not kept.
        if (mfOut == null)
        {
            mfOut = s;
        }
        SetActive(true);
    }

    /// <summary>
    /// Returns a new texture the caller must dispose, or null when inactive, when the device is
    /// disposed, when no duplication exists, or when no frame arrives within 20 ms (that exception
    /// is caught). Copying into its own texture lets the duplicated frame be released at once so
    /// the next can be acquired.
    /// </summary>
    public Texture2D AcquireFrame()
    {
        try
        {
            if (!GetActive())
                return null;

            var device = mfDevice;
            if (device.IsDisposed)
                return null;

            if (mfOut == null)
                return null;

            OutputDuplicateFrameInformation di;
            SharpDX.DXGI.Resource desktopRes;
            mfOut.AcquireNextFrame(20, out di, out desktopRes);

            using (var tex = desktopRes.QueryInterface<Texture2D>())
            {
                // Render-target and shader-resource binds let the effects sample the copy.
                var description = new Texture2DDescription
                {
                    ArraySize = 1,
                    BindFlags = BindFlags.ShaderResource | BindFlags.RenderTarget,
                    CpuAccessFlags = CpuAccessFlags.None,
                    Format = Format.B8G8R8A8_UNorm,
                    Height = tex.Description.Height,
                    MipLevels = 1,
                    SampleDescription = new SampleDescription(1, 0),
                    Usage = ResourceUsage.Default,
                    Width = tex.Description.Width,
                };

                var scrTex = new Texture2D(device, description);
                device.ImmediateContext.CopyResource(tex, scrTex);

                desktopRes.Dispose();
                mfOut.ReleaseFrame();

                // The first frame sizes the buffers and GPU targets from the real desktop size.
                if (isFirstFrame)
                {
                    CreateTextures(tex.Description.Width, tex.Description.Height);
                    isFirstFrame = false;
                }

                return scrTex;
            }
        }
        catch
        {
        }
        return null;
    }

    /// <summary>
    /// Stops sending and disposes the encoder; clearing frameSent makes the next streamed frame
    /// build a fresh encoder through ReinitializeWndCapture.
    /// </summary>
    public void StopEncoder()
    {
        SetStreaming(false);
        frameSent = false;
        lock (syncLock)
        {
            if (encoder != null)
            {
                encoder.Dispose();
                encoder = null;
            }
        }
    }

    /// <summary>
    /// Tears down in dependency order. First it stops CaptureLoop (set the flag, wake it, join) so
    /// nothing writes the pinned buffers. Then it disposes the GPU targets and effects, then the
    /// bitmap over scrnshotBuffer before unpinning it, then the GDI buffers, and finally the
    /// duplication.
    /// </summary>
    public void ReleaseResources()
    {
        forceClosing = true;
        prepareScreenshotEvent.Set();
        captureThread?.Join();

        screenshotTex?.Dispose();
        screenshotTexTarget?.Dispose();
        argbTex?.Dispose();
        argbTexTarget?.Dispose();
        yTex?.Dispose();
        yTexTarget?.Dispose();
        uTex?.Dispose();
        uTexTarget?.Dispose();
        argbEffect?.Dispose();
        yEffect?.Dispose();
        uEffect?.Dispose();
        SetActive(false);
        // frameBitmap points into scrnshotBuffer, so it is disposed before that buffer's handle is
        // freed.
        if (frameBitmap != null)
        {
            frameBitmap.Dispose();
        }
        frameBitmap = null;
        if (yGCHandle.IsAllocated)
        {
            yGCHandle.Free();
        }
        if (uGCHandle.IsAllocated)
        {
            uGCHandle.Free();
        }
        if (scrnshotGCHandle.IsAllocated)
        {
            scrnshotGCHandle.Free();
        }
        if (previewBitmap != null)
        {
            previewBitmap.Dispose();
        }
        scrnshotBuffer = null;
        if (screenshotRGBTempBuffer != null)
        {
            screenshotTempGCHandle.Free();
            screenshotRgbGCHandle.Free();
            screenshotRGBTempBuffer = null;
        }
        GC.Collect();
        mfOut?.Dispose();
    }

    /// <summary>
    /// Returns a clone of the 400-wide preview, or null on the duplication path when no frame or
    /// preview buffer is available.
    /// </summary>
    public Bitmap GetSnapshot()
    {
        Bitmap result;
        // Duplication path: only the preview pass runs, with no encoding.
        if (!useGdiCapture)
        {
            Texture2D texture2D = AcquireFrame();
            if (texture2D == null)
            {
                result = null;
            }
            else if (scrnshotBuffer == null)
            {
                result = null;
            }
            else
            {
                ToolkitTexture2D tex = ToolkitTexture2D.New(m_Device, texture2D);
                if (tex != null)
                {
                    argbEffect.Parameters[StringTable.GetString(-1219220508)].SetResource(tex);
                    m_Device.MainDevice.SetRenderTargets(screenshotTexTarget);
                    m_Device.Clear(screenshotTexTarget, SharpDX.Color.Black);
                    m_Device.SetViewports(new SharpDX.ViewportF(0f, 0f, (float)screenshotTex.Description.Width, (float)screenshotTex.Description.Height));
                    m_Device.Quad.Draw(argbEffect, false);
                    screenshotTex.GetData(scrnshotBuffer);

                    // Hands out a clone rather than the shared frameBitmap, which the next frame
                    // overwrites.
                    result = (Bitmap)frameBitmap.Clone();
                    tex.Dispose();
                }
                else
                {
                    result = null;
                }
            }
            texture2D?.Dispose();
        }
        else
        {
            // GDI path: ask CaptureLoop for a fresh preview and wait up to 1 s; on timeout the
            // clone holds the last preview written.
            screenshotReadyEvent.Reset();
            screenshotRequested = true;
            prepareScreenshotEvent.Set();
            screenshotReadyEvent.WaitOne(1000);
            result = (Bitmap)frameBitmap.Clone();
        }
        return result;
    }

    /// <summary>
    /// GDI copy of a screen rectangle: blit from the desktop window DC at (x, y) into a compatible
    /// bitmap, release the DCs, then wrap the result as a managed Image. Image.FromHbitmap copies
    /// the pixels, so the HBITMAP can be deleted before returning; the caller owns the Image.
    /// </summary>
    public static Image CaptureRegion(IntPtr handleDeskTop, int x, int y, int xWidth, int yHeight)
    {
        IntPtr hdc_src = UserNativeMethods.GetWindowDC(handleDeskTop);
        UserNativeMethods.WindowRect nativerect = default(UserNativeMethods.WindowRect);
        UserNativeMethods.GetWindowRect(handleDeskTop, ref nativerect);
        IntPtr hdc_dest = GdiNativeMethods.CreateCompatibleDC(hdc_src);
        IntPtr hBitmap = GdiNativeMethods.CreateCompatibleBitmap(hdc_src, xWidth, yHeight);
        IntPtr hOld = GdiNativeMethods.SelectObject(hdc_dest, hBitmap);
        GdiNativeMethods.BitBlt(hdc_dest, 0, 0, xWidth, yHeight, hdc_src, x, y, 0x40CC0020); // SRCCOPY | CAPTUREBLT
        // The old bitmap is selected back before DeleteDC, so the captured bitmap is no longer
        // held by a DC when it is converted.
        GdiNativeMethods.SelectObject(hdc_dest, hOld);
        GdiNativeMethods.DeleteDC(hdc_dest);
        UserNativeMethods.ReleaseDC(handleDeskTop, hdc_src);
        Image bitmap = Image.FromHbitmap(hBitmap);
        GdiNativeMethods.DeleteObject(hBitmap);
        return bitmap;
    }

    /// <summary>
    /// P/Invoke declarations for the user32 window and DC calls.
    /// </summary>
    private sealed class UserNativeMethods
    {
        [DllImport("user32.dll", EntryPoint = "SendMessageA")]
        public static extern uint SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "GetDesktopWindow")]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll", EntryPoint = "GetWindowDC")]
        public static extern IntPtr GetWindowDC(IntPtr hwnd);

        [DllImport("user32.dll", EntryPoint = "ReleaseDC")]
        public static extern IntPtr ReleaseDC(IntPtr window, IntPtr hdc_src);

        [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
        public static extern IntPtr GetWindowRect(IntPtr HandleDesktop, ref WindowRect nativerect);

        /// <summary>
        /// Field order matches the Win32 RECT layout that GetWindowRect fills.
        /// </summary>
        public struct WindowRect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }
    }

    /// <summary>
    /// P/Invoke declarations for the gdi32 bitmap and DC calls used by CaptureRegion.
    /// </summary>
    private sealed class GdiNativeMethods
    {
        [DllImport("gdi32.dll", EntryPoint = "StretchBlt", ExactSpelling = true, SetLastError = true)]
        public static extern bool StretchBlt(IntPtr hdcDest, int xDest, int yDest, int wDest, int hDest, IntPtr hdcSrc, int xSrc, int ySrc, int wSrc, int hSrc, TernaryRasterOperations rop);

        [DllImport("gdi32.dll", EntryPoint = "BitBlt")]
        public static extern bool BitBlt(IntPtr hObject, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hObjectSource, int nXSrc, int nYSrc, int dwRop);

        [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleBitmap")]
        public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);

        [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleDC")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("gdi32.dll", EntryPoint = "DeleteDC")]
        public static extern bool DeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("gdi32.dll", EntryPoint = "SelectObject")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        /// <summary>
        /// Named GDI raster-operation codes for the last argument of StretchBlt.
        /// </summary>
        public enum TernaryRasterOperations : int
        {
            SRCCOPY = 0x00CC0020,
            SRCPAINT = 0x00EE0086,
            SRCAND = 0x008800C6,
            SRCINVERT = 0x00660046,
            SRCERASE = 0x00440328,
            NOTSRCCOPY = 0x00330008,
            NOTSRCERASE = 0x001100A6,
            MERGECOPY = 0x00C000CA,
            MERGEPAINT = 0x00BB0226,
            PATCOPY = 0x00F00021,
            PATPAINT = 0x00FB0A09,
            PATINVERT = 0x005A0049,
            DSTINVERT = 0x00550009,
            BLACKNESS = 0x00000042,
            WHITENESS = 0x00FF0062,
        }
    }
}
