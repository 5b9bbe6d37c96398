/*
 * Runs the main macOS conference view. It draws rendered template images into MainView and an
 * overlay, and places three video surfaces: the local camera preview, the main decoded video and
 * the one-on-one decoded video. Each surface is positioned from a rectangle given as fractions of
 * MainView. Camera frames arrive through the sample buffer delegate: on the landing page they are
 * scanned for QR codes that load a configuration, and elsewhere they are H.264-compressed and
 * passed to the program object. Incoming H.264 frames go through one of two decoders bound to
 * display layers, and decoded audio is played through PlayBuffer. The position setters only record
 * a rectangle and raise a dirty flag; the Reposition methods apply it on the main thread and clear
 * the flag.
 */
using System;
using AppKit;
using Foundation;
using System.Runtime.InteropServices;
using Metal;
using CoreImage;
using CoreMedia;
using CoreVideo;
using CoreGraphics;
using AVFoundation;
using CoreFoundation;
using EasyConfConnect;
using System.Drawing;
using EasyConfConnectIOS.Audio;
using System.Threading.Tasks;
using EasyConfConnectIOS.Video;
using GlobalSharedDataLib.GalmeTo.Models;
using GlobalSharedDataLib.GalmeTo.Protocols;
using EasyConfConnectLibV2.Net.Models;
using EasyConfConnectMAC;
using EasyConfConnectMACOS;
using EasyConfConnectIOS_NOAPI_v2bais;
using EasyConfConnectMACOS.Video;
using GalmeTo;

namespace EasyConfConnectMACOS
{

    public partial class ViewController : NSViewController, IAVCaptureVideoDataOutputSampleBufferDelegate, IAVCaptureAudioDataOutputSampleBufferDelegate
    {
        /// <summary>
        /// Created in ViewDidLoad and used as the sink for mouse input, encoded camera frames and
        /// configuration loads.
        /// </summary>
        FormEasyConfConnect program;
        AVCaptureVideoDataOutput captureVideoOutput;
        NSImageView logoView;
        DispatchQueue sessionQueue;
        /// <summary>
        /// Reset to Success at the start of each SetupCamera. It is lowered by the permission
        /// callback or by ConfigureSession failures, and ConfigureSession stops early unless it is
        /// still Success.
        /// </summary>
        AVCamSetupResult setupResult;
        bool sessionRunning;

        AVCaptureDeviceInput videoDeviceInput;
        AVCaptureDeviceDiscoverySession videoDeviceDiscoverySession;
        AVCaptureVideoPreviewLayer previewLayer;
        /// <summary>
        /// Token returned by NSNotificationCenter when ViewDidLoad subscribes ResizeObserver to
        /// window resize notifications.
        /// </summary>
        NSObject NSWindowDidResizeNotificationObject;

        /// <summary>
        /// Vertical correction in points: subtracted from the flipped Y of clicks and scrolls, and
        /// added to the raw Y of drag points.
        /// </summary>
        const int mouseYPixelShift = 4;
        /// <summary>
        /// Copies of images handed to DisplayToMainview while the MainView outlet is still null;
        /// each new image disposes the previous copy.
        /// </summary>
        NSImage cachedBitmap;
        NSImage cachedBitmapOver;

        public AVCaptureSession captureSession;
        public AVCaptureDeviceInput captureDeviceInput;

        /// <summary>
        /// P/Invoke binding to CoreFoundation's CFRetain, which increments the retain count of the
        /// CF object at the given pointer.
        /// </summary>
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFRetain")]
        internal extern static IntPtr CFRetain(IntPtr obj);

        /// <summary>
        /// Layer that the main decoder renders into; it is created hidden in ViewDidLoad and shown
        /// by RepositionMainVideoWindow once a non-empty rectangle is set.
        /// </summary>
        public AVSampleBufferDisplayLayer mainVideoDisplayLayer = null;
        /// <summary>
        /// Layer for the one-on-one decoder, shown and hidden by Reposition1On1Window in the same
        /// way as the main layer.
        /// </summary>
        public AVSampleBufferDisplayLayer oneOnOneDisplayLayer = null;
        AudioQueuePlayback audioDevicePlayback = null;
        AudioQueueRecord audioDeviceRecord = null;
        /// <summary>
        /// Audio unit whose input and output volumes the volume methods read and write; it is null
        /// until StartAudioDevice runs.
        /// </summary>
        AudioUnitsPlayRecord audioUnitsPlayRecord = null;
        NSWindowController[] extraVideoWindows = new NSWindowController[4];
        /// <summary>
        /// Decoder for frames sent with ID 1; its ImageDecoded event also feeds the presentation
        /// view.
        /// </summary>
        AppleH264Decoder appleH264Decoder = null;
        AppleH264Decoder appleH264DecoderOneOnOne = null;
        /// <summary>
        /// Compresses camera pixel buffers; each finished frame is raised through ImageEncoded and
        /// forwarded to program.
        /// </summary>
        AppleH264Encoder appleH264Encoder = null;
        AppleScreenGrabber appleScreenGrabber = null;


        /// <summary>
        /// Label shown over the camera preview when a QR code is found; while it is non-null, no
        /// second label is created.
        /// </summary>
        NSTextField QRCodeFrameView = null;
        /// <summary>
        /// Capture session that the preview layer is built on; SetupCamera replaces it on every
        /// call.
        /// </summary>
        AVCaptureSession session = null;
        /// <summary>
        /// Its absolute value is removed from MainView's height on each window resize.
        /// </summary>
        private int _offSet = 0;

        /// <summary>
        /// Applied to the capture connection for every delivered frame.
        /// </summary>
        private AVCaptureVideoOrientation orientation = AVCaptureVideoOrientation.LandscapeRight;

        /// <summary>
        /// Dirty flags. A setter raises its flag only when the rectangle really changes, and the
        /// matching Reposition method does nothing while its flag is false.
        /// </summary>
        private bool mainVideoPositionChanged = false;
        private bool webcamPositionChanged = false;
        private bool oneOnOnePositionChanged = false;

        private bool camRGB = true;

        /// <summary>
        /// Rectangles as fractions of MainView's width and height, measured from the top-left. An
        /// Empty value hides the main and one-on-one layers.
        /// </summary>
        RectangleF _webcamVideoWindowPosition = RectangleF.Empty;
        RectangleF _mainVideoWindowPosition = RectangleF.Empty;
        RectangleF _oneOnOnePosition = RectangleF.Empty;

        /// <summary>
        /// Volumes saved when a Toggle method mutes a device and restored when it unmutes; both
        /// start at 0.
        /// </summary>
        Single lastOutputVolume = 0;
        Single lastInputVolume = 0;

        /// <summary>
        /// Last drag point in window coordinates; Empty means there is no earlier point, and
        /// MouseDown resets it to Empty.
        /// </summary>
        CGPoint previousLocation = CGPoint.Empty;

        /// <summary>
        /// Kept true on the landing page and false elsewhere by RepositionWebcamVideoWindow, which
        /// reconfigures the camera when the mode flips; it is passed to ConfigureSession as its qr
        /// argument.
        /// </summary>
        public bool RgbMode = true;
        /// <summary>
        /// Localized device name of the chosen camera; an empty name makes ConfigureSession fall
        /// back to the default video device.
        /// </summary>
        public string CameraName = "";

        /// <summary>
        /// Session preset; ConfigureSession replaces it from the home stream width before building
        /// the session.
        /// </summary>
        internal NSString preset = AVCaptureSession.Preset1280x720;
        /// <summary>
        /// True while frames are arriving on the landing page, so the first frame after leaving the
        /// landing page forces a keyframe.
        /// </summary>
        bool fromLanding = true;

        /// <summary>
        /// QR detector and its Core Image context, created on the first DetectQR call and reused
        /// afterwards.
        /// </summary>
        CIDetector detector = null;
        CIContext qrContext = null;

        public ViewController(IntPtr handle) : base(handle)
        {
        }
        /// <summary>
        /// Keeps the overlay exactly on MainView's frame so overlay images line up with the main
        /// image, and gives the overlay a backing layer whose contents DisplayToMainview sets.
        /// </summary>
        public override void ViewDidLayout()
        {
            overlayView.Frame = MainView.Frame;
            overlayView.WantsLayer = true;
        }

        /// <summary>
        /// Does nothing before StartAudioDevice has created the audio unit; any exception from the
        /// setter is swallowed.
        /// </summary>
        public void SetInputVolume(float volume)
        {
            try
            {
                if (audioUnitsPlayRecord != null)
                    audioUnitsPlayRecord.InputVolume = volume;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns 1.0 when there is no audio unit yet or when reading the volume throws.
        /// </summary>
        public float GetInputVolume()
        {
            try
            {
                if (audioUnitsPlayRecord != null)
                    return audioUnitsPlayRecord.InputVolume;
            }
            catch
            {

            }
            return 1.0f;
        }

        public void SetOutputVolume(float volume)
        {
            try
            {
                if (audioUnitsPlayRecord != null)
                    audioUnitsPlayRecord.OutputVolume = volume;
            }
            catch
            {

            }
        }

        public float GetOutputVolume()
        {
            try
            {
                if (audioUnitsPlayRecord != null)
                    return audioUnitsPlayRecord.OutputVolume;
            }
            catch
            {

            }
            return 1.0f;
        }

        /// <summary>
        /// Mute toggle. With false it saves the current volume and sets 0; with true it restores
        /// the saved value. For example, at 0.8, off then on gives 0 and then 0.8. Calling it with
        /// false twice saves 0 the second time, so the next true restores 0.
        /// </summary>
        public void ToggleOutputDevice(bool on)
        {
            if (!on)
            {
                lastOutputVolume = GetOutputVolume();
                SetOutputVolume(0);
            }
            else
            {
                SetOutputVolume(lastOutputVolume);
            }
        }

        /// <summary>
        /// Same save-and-restore muting as ToggleOutputDevice, applied to the input volume.
        /// </summary>
        public void ToggleInputDevice(bool on)
        {
            if (!on)
            {
                lastInputVolume = GetInputVolume();
                SetInputVolume(0);
            }
            else
            {
                SetInputVolume(lastInputVolume);
            }
        }

        /// <summary>
        /// Ignored until StartVideoEncodeDecode has created the encoder.
        /// </summary>
        public void ChangeBitrate(int val)
        {
            if (appleH264Encoder != null)
                appleH264Encoder.Bitrate = val;
        }

        /// <summary>
        /// Creates two decoders bound to the display layers and one encoder. Only the main
        /// decoder's ImageDecoded is subscribed, and it drives the presentation view. AddH264Frame
        /// rebinds the one-on-one decoder's layer if it is still null at this point. Failures are
        /// only logged.
        /// </summary>
        void StartVideoEncodeDecode()
        {
            try
            {
                appleH264DecoderOneOnOne = new AppleH264Decoder();
                appleH264DecoderOneOnOne.DisplayLayer = oneOnOneDisplayLayer;
                appleH264Decoder = new AppleH264Decoder();
                appleH264Decoder.DisplayLayer = mainVideoDisplayLayer;
                appleH264Decoder.ImageDecoded += AppleH264Decoder_ImageDecoded;
                appleH264Encoder = new AppleH264Encoder();
                appleH264Encoder.ImageEncoded += AppleH264Encoder_ImageEncoded;
            }
            catch (Exception e)
            {
                string msg = string.Format("StartVideoEncodeDecode(): {0}", e.StackTrace);
                Console.WriteLine(msg);
            }
        }

        /// <summary>
        /// Passes each encoded frame and its timestamp to program with false as the third argument;
        /// frames are dropped while program is null.
        /// </summary>
        private void AppleH264Encoder_ImageEncoded(byte[] buffer, uint frameTimeStamp)
        {
            if (program != null)
            {
                program.AddEncodedH264Frame(buffer, frameTimeStamp, false);
            }
        }

        /// <summary>
        /// Decoder events may come from another thread, so the image is shown through the main
        /// thread.
        /// </summary>
        private void AppleH264Decoder_ImageDecoded(NSImage aUIImage)
        {
            InvokeOnMainThread(() =>
            {
                DisplayToPresentation(aUIImage);
            });
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
        }

        /// <summary>
        /// Startup sequence. Logo and hidden display layers come first, then codecs, screen grabber
        /// and program. After that come the camera, program setup and initialization, connection,
        /// audio, timers and the resize observer, and finally the landing page. Any exception is
        /// logged with its stack trace, and the remaining steps are skipped.
        /// </summary>
        public override async void ViewDidLoad()
        {
            Console.WriteLine("ViewDidLoad");

            InvokeOnMainThread((() =>
            {
                NSUrl logo;
                nfloat maxHeight = MainView.Frame.Height;
                nfloat maxWidth = MainView.Frame.Width;
                // Centers the logo in MainView. For example, a 1000x800 frame and a 400x100 image
                // give an origin of (300, 350).
                using (logo = NSBundle.MainBundle.GetUrlForResource("NORRIRA-AudioVisual-Name-with-tagline", "png"))
                {
                    var img = new NSImage(logo);
                    logoView = new NSImageView(new CGRect(
                        (maxWidth - (nfloat)GalmeTo.ExtensionsOSDrawingAndImages.OSWidth(img)) / 2,
                        (maxHeight - (nfloat)GalmeTo.ExtensionsOSDrawingAndImages.OSHeight(img)) / 2,
                        (nfloat)GalmeTo.ExtensionsOSDrawingAndImages.OSWidth(img),
                        (nfloat)GalmeTo.ExtensionsOSDrawingAndImages.OSHeight(img)
                        ));

                    logoView.Image = img;

                    MainView.AddSubview(logoView);
                    MainView.NeedsDisplay = true;
                }

                // Both video layers fill their frame while keeping aspect ratio, and they start
                // hidden until a Reposition method gives them a position.
                mainVideoDisplayLayer = new AVSampleBufferDisplayLayer() { VideoGravity = (string)AVPlayerLayer.GravityResizeAspectFill };
                mainVideoDisplayLayer.BackgroundColor = NSColor.Black.CGColor;
                mainVideoDisplayLayer.Hidden = true;
                View.Layer.AddSublayer(mainVideoDisplayLayer);

                oneOnOneDisplayLayer = new AVSampleBufferDisplayLayer() { VideoGravity = (string)AVPlayerLayer.GravityResizeAspectFill };
                oneOnOneDisplayLayer.BackgroundColor = NSColor.Black.CGColor;
                oneOnOneDisplayLayer.Hidden = true;
                View.Layer.AddSublayer(oneOnOneDisplayLayer);
                memoryLabel.Hidden = true;
                statusLabel.Hidden = true;
            }));
            // Runs before program is created, so the decoders and encoder already exist when the
            // program starts delivering frames.
            StartVideoEncodeDecode();
            appleScreenGrabber = new AppleScreenGrabber();

            try
            {
                program = new FormEasyConfConnect(this);
                // Opens the camera saved under the "WebCam" setting. The returned task is not
                // awaited; the real configuration is queued on the session queue.
                SetupCamera(FormEasyConfConnect.main.GetSetting("WebCam"));
                program.Setup();

                // When the write check fails, only an alert is shown and startup continues.
                if (!GalmeTo.Utilities.CanIWrite())
                {
                    ShowAlert("Not able to write template images.\nAre you starting the application from DMG?\nExiting.");
                }
                Console.WriteLine("Robin: " + GalmeTo.Utilities.PathSynopticImages);
                program.Initialize();
                program.InitializeTemplateHandler();
                program.TryConnect();
                // The handler copies only the height of the new render size into GlobalData.
                TemplateHandler.Instance.RenderSizeChanged += Instance_RenderSizeChanged;
                // With renew false this acts only if a webcam rectangle has been set since the
                // last layout.
                RepositionWebcamVideoWindow(false);
                StartAudioDevice();
                SetupTimers();
                
                // Subscribes ResizeObserver to window resize notifications by their notification
                // name.
                NSWindowDidResizeNotificationObject = NSNotificationCenter.DefaultCenter.AddObserver(new NSString("NSWindowDidResizeNotification"), ResizeObserver);
                // Reached only when every step above succeeded; after an exception the logo stays
                // visible.
                logoView.RemoveFromSuperview();
                TemplateHandler.Instance.ChangeToLandingPage();
            }
            catch (Exception e)
            {
                string msg = string.Format("ViewDidLoad(): {0}", e.StackTrace);
                Console.WriteLine(msg);
            }
        }

        private void Instance_RenderSizeChanged(Size obj)
        {
            GlobalData.C_APP_HEIGHT = obj.Height;
        }

        /// <summary>
        /// Opens extra video windows 2 and 3 according to the two top-level settings flags once the
        /// view is on screen.
        /// </summary>
        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            if (EasyConfConnectLibV2.Net.Models.GlobalObjects.topSettings.ShowVideoWindow_1)
                OpenExtraVideoWindow(2);

            if (EasyConfConnectLibV2.Net.Models.GlobalObjects.topSettings.ShowVideoWindow_2)
                OpenExtraVideoWindow(3);
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();
        }

        /// <summary>
        /// Recomputes all three video layers against the current MainView frame. The setters skip
        /// unchanged rectangles, so the flags are forced true afterwards to make each Reposition
        /// method run.
        /// </summary>
        public void Repos()
        {
            SetWebcamVideoWindowsPosition(_webcamVideoWindowPosition);
            SetMainVideoWindowsPosition(_mainVideoWindowPosition);
            SetOneOnOnePosition(_oneOnOnePosition);

            oneOnOnePositionChanged = true;
            webcamPositionChanged = true;
            mainVideoPositionChanged = true;

            RepositionWebcamVideoWindow();
            RepositionMainVideoWindow();
            Reposition1On1Window();
        }

        /// <summary>
        /// Shrinks MainView and the overlay by the absolute offset, reports the new render size to
        /// TemplateHandler, and then realigns the video layers and web views to the new bounds.
        /// </summary>
        public void ResizeObserver(NSNotification notify)
        {
            CGRect s = new CGRect(0, 0, MainView.Bounds.Width, MainView.Bounds.Height - Math.Abs(_offSet));
            MainView.Frame = s;
            overlayView.Frame = s;

            TemplateHandler.Instance.SetRenderSize(new Size((int)MainView.Bounds.Size.Width, (int)MainView.Bounds.Size.Height));
            Repos();
            WebviewFactory.UpdateLocation();
        }

        public override NSObject RepresentedObject
        {
            get
            {
                return base.RepresentedObject;
            }
            set
            {
                base.RepresentedObject = value;
            }
        }

        /// <summary>
        /// Converts the bottom-left window Y into a top-left view Y: for a frame height of 800 and
        /// an event Y of 200, it passes 800 - 200 - 4 = 596.
        /// </summary>
        [Export("scrollWheel:")]
        public override void ScrollWheel(NSEvent theEvent)
        {
            program.ScrollWheel(theEvent.ScrollingDeltaY, (int)theEvent.LocationInWindow.X, (int)MainView.Frame.Height - (int)theEvent.LocationInWindow.Y - mouseYPixelShift, (int)MainView.Frame.Width, (int)MainView.Frame.Height);
        }

        /// <summary>
        /// Uses the same flipped coordinates as ScrollWheel, and clears previousLocation so the
        /// next drag starts fresh.
        /// </summary>
        [Export("mouseDown:")]
        public override void MouseDown(NSEvent theEvent)
        {
            program.MouseClick((int)theEvent.LocationInWindow.X, (int)MainView.Frame.Height - (int)theEvent.LocationInWindow.Y - mouseYPixelShift, (int)MainView.Frame.Width, (int)MainView.Frame.Height);
            previousLocation = CGPoint.Empty;
        }

        /// <summary>
        /// Drag points stay in unflipped window coordinates with the 4-point shift added. The first
        /// drag event after a mouse-down only records its point and sends nothing.
        /// </summary>
        [Export("mouseDragged:")]
        public override void MouseDragged(NSEvent theEvent)
        {
            CGPoint loc = theEvent.LocationInWindow;
            loc.Y += mouseYPixelShift;

            if (previousLocation != CGPoint.Empty)
            {
                program.Drag(loc, previousLocation, (int)MainView.Frame.Width, (int)MainView.Frame.Height);
            }
            previousLocation = loc;
        }

        public void SetupAlternativeAudioRouting()
        {
        }

        /// <summary>
        /// Only the memory display loop is started here.
        /// </summary>
        public void SetupTimers()
        {
            MemoryTimer();          
        }

        /// <summary>
        /// Endless loop that reports resident memory every 2 seconds in units of 1,000,000 bytes.
        /// For example, 123456789 bytes is shown as "Mem: 00123.5".
        /// </summary>
        private async void MemoryTimer()
        {
            while (true)
            {
                await Task.Delay(2000);
                double mmm = Memory.GetResidentSize() / 1000000.0;
                SetMemoryInfo("Mem: " + mmm.ToString("00000.0"));
            }
        }

        public void ResetEncoder()
        {
            if (appleH264Encoder != null)
                appleH264Encoder.Reset();
        }

        /// <summary>
        /// Updates the presentation view only while it is visible; decoded images arriving while it
        /// is hidden are dropped.
        /// </summary>
        public void DisplayToPresentation(NSImage anImage)
        {
            InvokeOnMainThread(() =>
            {
                if (!videoView.Hidden)
                {
                    videoView.Layer.Contents = anImage.CGImage;
                }
            });
        }

        private static Object mainDisplayLocker = new Object();

        /// <summary>
        /// Shows a rendered frame and an optional overlay. Before the outlet is connected it only
        /// caches copies. Otherwise it hops to the main thread, replaces each layer's contents, and
        /// disposes the replaced CGImage. A null image leaves that layer unchanged. It then applies
        /// any pending layout changes for the video layers.
        /// </summary>
        public void DisplayToMainview(NSImage anImage, NSImage anImageOver = null)
        {
            if (MainView == null)
            {
                if (anImage != null)
                {
                    if (cachedBitmap != null)
                    {
                        cachedBitmap.Dispose();
                    }
                    cachedBitmap = new NSImage(anImage.CGImage, anImage.Size);
                }
                if (anImageOver != null)
                {
                    if (cachedBitmapOver != null)
                    {
                        cachedBitmapOver.Dispose();
                    }
                    cachedBitmapOver = new NSImage(anImageOver.CGImage, anImageOver.Size);
                }
                return;
            }
            
            // Layer contents must be changed on the main thread, so calls from other threads
            // re-enter here through InvokeOnMainThread.
            if (!NSThread.Current.IsMainThread)
            {
                InvokeOnMainThread(() => DisplayToMainview(anImage, anImageOver));
                return;
            }
               
            if (anImage != null && anImage.CGImage != null)
            {
                CGImage oldImg1 = MainView.Layer.Contents;
                MainView.Layer.Contents = new NSImage(anImage.CGImage, anImage.Size).CGImage;
                if (oldImg1 != null)
                    oldImg1.Dispose();
            }
            
            if (anImageOver != null && anImageOver.CGImage != null)
            {
                CGImage oldImg2 = overlayView.Layer.Contents;
                overlayView.Layer.Contents = new NSImage(anImageOver.CGImage, anImageOver.Size).CGImage;
                if (oldImg2 != null)
                    oldImg2.Dispose();
            }


            // Each call does work only if its dirty flag was raised since the last layout.
            RepositionMainVideoWindow();
            RepositionWebcamVideoWindow();
            Reposition1On1Window();
        }

        /// <summary>
        /// Creates the audio unit used by the volume methods and the queue used by PlayBuffer, then
        /// restarts the two global audio objects when they exist.
        /// </summary>
        public void StartAudioDevice()
        {
            audioUnitsPlayRecord = new AudioUnitsPlayRecord();
            audioDevicePlayback = new AudioQueuePlayback(16000);
            SetupAlternativeAudioRouting();
            if (GalmeTo.GlobalObjects._NORRIRAAudio != null)
                GalmeTo.GlobalObjects._NORRIRAAudio.RestartAudioDevice();
            if (GalmeTo.GlobalObjects._NORRIRAAudioInt != null)
                GalmeTo.GlobalObjects._NORRIRAAudioInt.RestartAudioDevice();
        }

        /// <summary>
        /// Pins the managed array so its address stays fixed while AddAudioPacketDecoded reads it.
        /// The pin is released right after the call, so the pointer is valid only during that call.
        /// Packets are dropped before StartAudioDevice runs.
        /// </summary>
        public void PlayBuffer(byte[] buffer)
        {
            if (audioDevicePlayback != null)
            {
                var audioPacket = buffer;
                var audioPacketHandle = GCHandle.Alloc(audioPacket, GCHandleType.Pinned);
                audioDevicePlayback.AddAudioPacketDecoded(
                    audioPacketHandle.AddrOfPinnedObject(),
                    audioPacket.Length);
                audioPacketHandle.Free();
            }
        }

        public void SetWindowAspectRatio(int width, int height)
        {
            MainView.InvokeOnMainThread(() =>
            {
            });

        }

        public void ChangeVolume()
        {
        }

        /// <summary>
        /// Stores the rectangle and raises the dirty flag only when the value differs, so repeated
        /// identical updates cause no layer work.
        /// </summary>
        internal void SetMainVideoWindowsPosition(RectangleF mainVideoWindowPosition)
        {
            if (_mainVideoWindowPosition != mainVideoWindowPosition)
            {
                _mainVideoWindowPosition = mainVideoWindowPosition;
                mainVideoPositionChanged = true;
            }
        }

        internal void SetWebcamVideoWindowsPosition(RectangleF webcamVideoWindowPosition)
        {
            if (_webcamVideoWindowPosition != webcamVideoWindowPosition)
            {
                _webcamVideoWindowPosition = webcamVideoWindowPosition;
                webcamPositionChanged = true;
            }
        }

        internal void SetOneOnOnePosition(RectangleF pos)
        {
            if (_oneOnOnePosition != pos)
            {
                _oneOnOnePosition = pos;
                oneOnOnePositionChanged = true;
            }
        }

        /// <summary>
        /// Places the camera preview. It hops to the main thread and exits unless renew is set or
        /// the rectangle changed. If the landing-page state no longer matches RgbMode, it flips the
        /// mode and reconfigures the camera. On renew it rebuilds the preview layer on the current
        /// session.
        /// </summary>
        public void RepositionWebcamVideoWindow(bool renew = false)
        {
            if (!NSThread.Current.IsMainThread)
            {
                InvokeOnMainThread(() => RepositionWebcamVideoWindow(renew));
                return;
            }
            
            if (!renew)
                if (!webcamPositionChanged)
                    return;

            webcamPositionChanged = false;

            if (TemplateHandler.Instance.IsOnLandingPage())
            {
                if (!RgbMode)
                {
                    RgbMode = true;
                    SetupCamera();
                    renew = true;
                }
            }
            else
            {
                if (RgbMode)
                {
                    RgbMode = false;
                    SetupCamera();
                    renew = true;
                }
            }

            if (renew)
            {
                if (previewLayer != null)
                {
                    previewLayer.RemoveFromSuperLayer();
                    previewLayer.Dispose();
                }
                previewLayer = null;
            }

            var frame = MainView.Frame;

            // Converts fractions to points. For a 1000x800 frame at the origin and a rectangle of
            // (0.75, 0.05, 0.2, 0.2), this gives x=750, width=200, y=40 and height=160.
            float x = (float)frame.Width * _webcamVideoWindowPosition.X + (float)frame.X;
            float width = (float)frame.Width * _webcamVideoWindowPosition.Width;
            float y = (float)frame.Height * _webcamVideoWindowPosition.Y + (float)frame.Y;
            float heigth = (float)frame.Height * _webcamVideoWindowPosition.Height;

            if (previewLayer == null)
            {
                previewLayer = new AVCaptureVideoPreviewLayer(session);
                previewLayer.VideoGravity = AVLayerVideoGravity.ResizeAspectFill;
                previewLayer.RemoveAllAnimations();
                View.WantsLayer = true;
                View.Layer.AddSublayer(previewLayer);
            }

            if (previewLayer != null)
            {
                // Flips Y to AppKit's bottom-left origin: 800 - 40 - 160 = 600 for the example
                // above.
                previewLayer.Frame = new CGRect(
                         new CGPoint(x, frame.Height - y - heigth),
                         new CGSize(width, heigth));
                previewLayer.RemoveAllAnimations();
            }
        }

        /// <summary>
        /// Applies the main video rectangle when it has changed. An empty frame or an Empty
        /// rectangle hides the layer; otherwise the layer is placed with the same fraction-to-point
        /// and Y-flip math as the webcam preview, and animations are removed so it moves
        /// immediately.
        /// </summary>
        private void RepositionMainVideoWindow()
        {
            if (!NSThread.Current.IsMainThread)
            {
                InvokeOnMainThread(() => RepositionMainVideoWindow());
                return;
            }

            if (!mainVideoPositionChanged)
                return;

            mainVideoPositionChanged = false;

            var frame = MainView.Frame;
            if (frame != CGRect.Empty)
            {
                if (_mainVideoWindowPosition == RectangleF.Empty)
                {
                    if (mainVideoDisplayLayer != null)
                    {
                        mainVideoDisplayLayer.Hidden = true;
                    }
                }
                else
                {
                    float x = (float)frame.Width * _mainVideoWindowPosition.X + (float)frame.X;
                    float width = (float)frame.Width * _mainVideoWindowPosition.Width;
                    float y = (float)frame.Height * _mainVideoWindowPosition.Y + (float)frame.Y;
                    float height = (float)frame.Height * _mainVideoWindowPosition.Height;
                    
                    if (mainVideoDisplayLayer != null)
                    {
                        CGRect _frame = new CGRect(
                            new CGPoint(x, frame.Height - y - height),
                            new CGSize(width, height));
                        mainVideoDisplayLayer.Frame = _frame;
                        mainVideoDisplayLayer.RemoveAllAnimations();
                        mainVideoDisplayLayer.Hidden = false;
                    }
                }
            }
            else
            {
                if (mainVideoDisplayLayer != null)
                {
                    mainVideoDisplayLayer.Hidden = true;
                }
            }
        }

        /// <summary>
        /// Same logic as RepositionMainVideoWindow, applied to the one-on-one layer and its
        /// rectangle.
        /// </summary>
        private void Reposition1On1Window()
        {
            if (!NSThread.Current.IsMainThread)
            {
                InvokeOnMainThread(() => Reposition1On1Window());
                return;
            }
            
            if (!oneOnOnePositionChanged)
                return;

            oneOnOnePositionChanged = false;

            var frame = MainView.Frame;
            if (frame != CGRect.Empty)
            {
                if (_oneOnOnePosition == RectangleF.Empty)
                {
                    if (oneOnOneDisplayLayer != null)
                    {
                        oneOnOneDisplayLayer.Hidden = true;
                    }
                }
                else
                {
                    float x = (float)frame.Width * _oneOnOnePosition.X + (float)frame.X;
                    float width = (float)frame.Width * _oneOnOnePosition.Width;
                    float y = (float)frame.Height * _oneOnOnePosition.Y + (float)frame.Y;
                    float height = (float)frame.Height * _oneOnOnePosition.Height;
                    
                    if (oneOnOneDisplayLayer != null)
                    {
                        CGRect _frame = new CGRect(
                            new CGPoint(x, frame.Height - y - height),
                            new CGSize(width, height));
                        oneOnOneDisplayLayer.Frame = _frame;
                        oneOnOneDisplayLayer.RemoveAllAnimations();
                        oneOnOneDisplayLayer.Hidden = false;
                    }
                }
            }
            else
            {
                if (oneOnOneDisplayLayer != null)
                {
                    oneOnOneDisplayLayer.Hidden = true;
                }
            }
        }

        public void SettingsOpener()
        {
        }

        /// <summary>
        /// The label is hidden in ViewDidLoad; this only changes its text, on the main thread.
        /// </summary>
        public void SetMemoryInfo(string text)
        {
            InvokeOnMainThread(() =>
            {
                memoryLabel.StringValue = text;
            });
        }

        public void SetStatus(string text)
        {
            InvokeOnMainThread(() =>
            {
                statusLabel.StringValue = text;
            });
        }

        public void SetTitleBar(string text)
        {
            InvokeOnMainThread(() =>
            {
                View.Window.Title = text;
            });
        }

        /// <summary>
        /// Runs a blocking modal alert on the main thread; the caller's thread is not blocked when
        /// it is not the main thread.
        /// </summary>
        public void ShowAlert(string text)
        {
            InvokeOnMainThread(() =>
            {
                NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Critical, InformativeText = text, MessageText = "EasyConf Connect" };
                alert.RunModal();
            });
        }

        /// <summary>
        /// Lets the user pick one file and, when the panel returns 1 (the OK response), loads the
        /// first selected path as a new configuration through program.
        /// </summary>
        public void FileOpener(string text)
        {
            InvokeOnMainThread(() =>
            {
                NSOpenPanel openPanel = NSOpenPanel.OpenPanel;
                openPanel.CanChooseFiles = true;
                openPanel.CanChooseDirectories = false;
                if (openPanel.RunModal() == 1)
                {
                    var url = openPanel.Urls[0];
                    program.LoadNewConfig(url.FilePathUrl.Path, true);
                }
            });
        }

        /// <summary>
        /// Rebuilds the camera pipeline. A non-empty name replaces CameraName, and the old session
        /// is stopped and emptied if it is running. It then creates a new session and session queue
        /// and checks camera permission. ConfigureSession is queued to run once the queue is
        /// resumed. The method always returns true, before configuration finishes.
        /// </summary>
        public async Task<bool> SetupCamera(string cameraName = "")
        {
            if (cameraName != "")
                CameraName = cameraName;

            if (session != null)
            {
                if (session.Running)
                {
                    session.StopRunning();
                    for (int i = 0; i < session.Inputs.Length; i++)
                        session.RemoveInput(session.Inputs[i]);
                    for (int i = 0; i < session.Outputs.Length; i++)
                        session.RemoveOutput(session.Outputs[i]);
                }
            }

            session = new AVCaptureSession()
            {
                SessionPreset = preset
            };

            sessionQueue = new DispatchQueue("com.easyconfconnectios.camerasessionqueue");
            setupResult = AVCamSetupResult.Success;
            // The queue is held suspended while camera permission is checked. When access is
            // requested, the permission callback resumes it after setting setupResult.
            sessionQueue.Suspend();
            var queue = sessionQueue;
            bool resumeInCallback = false;

            // The permission check runs only on macOS 10.14 or later; on older systems setupResult
            // stays Success.
            if (NSProcessInfo.ProcessInfo.IsOperatingSystemAtLeastVersion(new NSOperatingSystemVersion(10, 14, 0)))
            {
                try
                {
                    if (AVCaptureDevice.GetAuthorizationStatus(AVMediaType.Video) != AVAuthorizationStatus.Authorized)
                    {
                        AVCaptureDevice.RequestAccessForMediaType(AVMediaType.Video, (granted) =>
                        {
                            if (!granted)
                            {
                                setupResult = AVCamSetupResult.CameraNotAuthorized;
                            }
                            queue.Resume();
                        });
                        // Marks that the permission callback owns the Resume call, so the queue is
                        // not resumed a second time below.
                        resumeInCallback = true;
                    }
                }
                catch (Exception e)
                {
                    string msg = string.Format("SetupCamera(): {0}", e.StackTrace);
                    Console.WriteLine(msg);
                }
            }
            // Resumes the queue at once when no permission request is pending, including when the
            // check threw.
            if (!resumeInCallback)
                sessionQueue.Resume();
            sessionQueue.DispatchAsync(() =>
            {
                try
                {
                    ConfigureSession(CameraName, RgbMode);
                }
                catch
                {

                }
            });
            return true;
        }

        /// <summary>
        /// Configures the capture session on the session queue. The home stream width selects the
        /// preset: 1280, 1920, 960 and 320 map to the presets named on their lines, and any other
        /// width keeps the current preset. It does nothing unless setupResult is Success.
        /// </summary>
        internal void ConfigureSession(string cameraName = "", bool qr = false)
        {
            if (EasyConfConnectLibV2.Net.Models.GlobalObjects.streamSettingsHome.Width == 1280)
                preset = AVCaptureSession.Preset1280x720;
            if (EasyConfConnectLibV2.Net.Models.GlobalObjects.streamSettingsHome.Width == 1920)
                preset = AVCaptureSession.Preset1920x1080;
            if (EasyConfConnectLibV2.Net.Models.GlobalObjects.streamSettingsHome.Width == 960)
                preset = AVCaptureSession.PresetiFrame960x540;
            if (EasyConfConnectLibV2.Net.Models.GlobalObjects.streamSettingsHome.Width == 320)
                preset = AVCaptureSession.Preset352x288;

            if (setupResult != AVCamSetupResult.Success)
                return;
            NSError error = null;

            // A session that is already running is emptied and replaced by a fresh one.
            if (session.Running)
            {
                session.StopRunning();
                for (int i = 0; i < session.Inputs.Length; i++)
                    session.RemoveInput(session.Inputs[i]);
                for (int i = 0; i < session.Outputs.Length; i++)
                    session.RemoveOutput(session.Outputs[i]);
                session = new AVCaptureSession()
                {
                    SessionPreset = preset
                };
            }

            session.BeginConfiguration();
            session.SessionPreset = preset;
            /*
                iFrame960x540Compact Video
                720pHD1280x720     High
                1080pHD1920x1080   Ultra HD Quality
                Medium352x288      Medium resolution
            */

            AVCaptureDevice videoDevice = null;
            // Picks the first device whose localized name matches exactly; with no match or an
            // empty name, the default video device is used.
            var devices = AVCaptureDevice.DevicesWithMediaType(AVMediaType.Video);

            foreach (var item in devices)
            {
                if (item.LocalizedName == cameraName)
                {
                    videoDevice = item;
                    break;
                }
            }

            if (videoDevice == null)
                videoDevice = AVCaptureDevice.GetDefaultDevice(AVMediaType.Video);

            var videoDeviceInput = AVCaptureDeviceInput.FromDevice(videoDevice, out error);

            // Each failure path records SessionConfigurationFailed and commits the open
            // configuration before returning.
            if (videoDeviceInput == null)
            {
                Console.WriteLine("Could not create video device input: {0}", error);
                setupResult = AVCamSetupResult.SessionConfigurationFailed;
                session.CommitConfiguration();
                return;
            }
            if (session.CanAddInput(videoDeviceInput))
            {
                session.AddInput(videoDeviceInput);
                this.videoDeviceInput = videoDeviceInput;
            }
            else
            {
                Console.WriteLine("Could not add video device input to the session");
                setupResult = AVCamSetupResult.SessionConfigurationFailed;
                session.CommitConfiguration();
                return;
            }

            CVPixelFormatType pType = CVPixelFormatType.CV420YpCbCr8Planar;
            if (qr)
                pType = CVPixelFormatType.CV32BGRA;

            // Late frames are discarded rather than queued, and the minimum frame duration of 1/30
            // s caps delivery at 30 frames per second.
            captureVideoOutput = new AVCaptureVideoDataOutput()
            {
                AlwaysDiscardsLateVideoFrames = true
            };
            
            captureVideoOutput.MinFrameDuration = new CMTime(1, 30);
            DispatchQueue videoCaptureQueue = new DispatchQueue("com.easyconfconnectios.videocapturequeue");

            // Frames are delivered to DidOutputSampleBuffer on this dedicated queue, not the main
            // thread.
            captureVideoOutput.SetSampleBufferDelegateQueue(this, videoCaptureQueue);

            session.AddOutput(captureVideoOutput);

            session.CommitConfiguration();
            session.StartRunning();

            // Saves the device actually opened, so the next ViewDidLoad reopens the same camera.
            FormEasyConfConnect.main.SetSetting("WebCam", videoDevice.LocalizedName);
            sessionRunning = session.Running;
        }

        /// <summary>
        /// Acts on setupResult on the session queue. On Success it starts the session. On either
        /// failure it queues a modal alert with a matching message. It does nothing when no session
        /// exists.
        /// </summary>
        void ShowCameraAlerts()
        {
            if (session == null)
                return;
            sessionQueue.DispatchAsync(() =>
            {
                switch (setupResult)
                {
                    case AVCamSetupResult.Success:
                        session.StartRunning();
                        sessionRunning = session.Running;
                        break;
                    case AVCamSetupResult.CameraNotAuthorized:
                        sessionQueue.DispatchAsync(() =>
                        {
                            var message = "No permission granted to use the camera, please change privacy settings";
                            NSAlert alertController = new NSAlert()
                            {
                                AlertStyle = NSAlertStyle.Critical,
                                InformativeText = message,
                                MessageText = "EasyConf Connect"

                            };
                            alertController.RunModal();
                        });
                        break;
                    case AVCamSetupResult.SessionConfigurationFailed:
                        sessionQueue.DispatchAsync(() =>
                        {
                            var message = "Unable to capture media from your camera";
                            NSAlert alertController = new NSAlert()
                            {
                                AlertStyle = NSAlertStyle.Critical,
                                InformativeText = message,
                                MessageText = "EasyConf Connect"
                            };
                            alertController.RunModal();
                        });
                        break;
                }
            });
        }

        /// <summary>
        /// Routes a frame by ID: 1 goes to the main decoder, and any other value goes to the
        /// one-on-one decoder, whose layer is bound first if it is still null.
        /// </summary>
        public void AddH264Frame(byte[] buffer, int ID = 1)
        {
            if (ID == 1)
                appleH264Decoder?.AddH264Frame(buffer);
            else
            {
                if (appleH264DecoderOneOnOne != null)
                    if (appleH264DecoderOneOnOne.DisplayLayer == null)
                        appleH264DecoderOneOnOne.DisplayLayer = oneOnOneDisplayLayer;
                appleH264DecoderOneOnOne?.AddH264Frame(buffer);
            }
        }

        /// <summary>
        /// Called from the capture callback on the first frame after leaving the landing page.
        /// </summary>
        internal void ForceKeyframe()
        {
            if (appleH264Encoder != null)
                appleH264Encoder.ForceKeyFrame = true;
        }

        /// <summary>
        /// Handles each camera frame on the capture queue. Off the landing page it compresses the
        /// frame unless the webcam is muted. On the landing page it scans for a QR code, loads the
        /// configuration it names, and flashes a label. The sample buffer is always disposed at the
        /// end.
        /// </summary>
        [Export("captureOutput:didOutputSampleBuffer:fromConnection:")]
        public void DidOutputSampleBuffer(AVCaptureOutput captureOutput, CMSampleBuffer sampleBuffer, AVCaptureConnection connection)
        {
            try
            {
                connection.VideoOrientation = orientation;

                if (!TemplateHandler.Instance.IsOnLandingPage())
                {
                    if (fromLanding)
                    {
                        fromLanding = false;
                        ForceKeyframe();
                    }

                    using (var image = sampleBuffer.GetImageBuffer() as CVPixelBuffer)
                    {
                        if (!program.MuteWebcam)
                            appleH264Encoder?.Compress(image);
                    }
                }
                else
                {
                    fromLanding = true;
                    using (var cvImageBuffer = sampleBuffer.GetImageBuffer() as CVPixelBuffer)
                    {
                        // An empty string from DetectQR means no code was found in this frame.
                        string res = DetectQR(cvImageBuffer);
                        if (res != "")
                        {
                            string customerId = "";
                            AppLinkClass.ParseQrcodeOrURL(res, out customerId);

                            // A configuration is loaded only when parsing produced a non-empty
                            // customer id; the label is still shown either way.
                            if (customerId != "")
                            {
                                GlobalData.SetupFile = customerId;
                                program.LoadNewConfigUsingHash(customerId, true);
                            }

                            InvokeOnMainThread(() =>
                            {
                                if (QRCodeFrameView == null)
                                {
                                    NSView mainView = View;
                                    QRCodeFrameView = new NSTextField();
                                    // The label takes the preview layer's frame so it covers the
                                    // camera preview.
                                    QRCodeFrameView.Frame = previewLayer.Frame;
                                    QRCodeFrameView.Alignment = NSTextAlignment.Natural;

                                    QRCodeFrameView.Bordered = true;
                                    QRCodeFrameView.StringValue = "Found QRCode";
                                    QRCodeFrameView.TextColor = NSColor.Red;

                                    mainView.AddSubview(QRCodeFrameView);

                                    // Removes the label after 2 seconds; until then, further
                                    // detections do not stack new labels.
                                    Task.Delay(2000).ContinueWith((a) =>
                                    {
                                        InvokeOnMainThread(() =>
                                        {
                                            if (QRCodeFrameView != null)
                                            {
                                                QRCodeFrameView.RemoveFromSuperview();
                                                QRCodeFrameView.Dispose();
                                                QRCodeFrameView = null;
                                            }
                                        });
                                    });
                                }
                            });
                        }
                    }
                }
            }
            finally
            {
                sampleBuffer.Dispose();
            }
        }

        /// <summary>
        /// Returns the message of the first QR feature in the frame, or an empty string when none
        /// is found or detection throws. The detector is created once, and the CIImage is disposed
        /// after every call.
        /// </summary>
        private string DetectQR(CVImageBuffer pixelBuffer)
        {
            CIDetectorOptions options = new CIDetectorOptions()
            {
                Accuracy = FaceDetectorAccuracy.High
            };

            if (detector == null)
            {
                if (qrContext == null)
                    qrContext = new CIContext();

                detector = CIDetector.CreateQRDetector(qrContext, options);
            }
            
            if(detector != null)
            {
                CIImage image = null;
                try
                {
                    image = CIImage.FromImageBuffer(pixelBuffer);
                    if (image != null)
                    {
                        CIFeature[] features = detector.FeaturesInImage(image);
                        foreach (var feature in features)
                        {
                            CIQRCodeFeature cIBarCodeFeature = (CIQRCodeFeature)feature;
                            return cIBarCodeFeature.MessageString;
                        }
                        
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("QR: {0}", ex.Message);
                }
                finally
                {
                    if(image != null)
                        image.Dispose();
                }
            }
            
            return "";
        }
    }
}
