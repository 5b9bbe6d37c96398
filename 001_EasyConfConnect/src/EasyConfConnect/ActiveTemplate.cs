/*
 * Keeps one active screen template, merges in the icons and image hashes of its reference
 * template, and renders the result into two layered images that ScreenUpdated subscribers receive.
 * Initialize runs on the main thread: it clones the layout, builds the list of interactive
 * controls, renders once, and subscribes RenderFullTemplate to later render-size changes.
 * RenderFullTemplate rebuilds the static background and then queues a control pass. That pass
 * splits drawing at the first video slot: controls up to and including it go into the back image
 * over the background, and the rest go into a separate front image. Click, MouseWheel and
 * MouseDrag convert normalized coordinates to pixels, find a target via GetTouchedControl, and
 * pass the event to that control or to the mouse listener. One static lock, shared by every
 * instance, guards template and image state.
 */
using AppKit;
using CoreGraphics;
using CoreImage;
using EasyConfConnectLibV2.Net.Models.Api;
using Foundation;
using GlobalSharedDataLib.GalmeTo;
using GlobalSharedDataLib.GalmeTo.Interfaces;
using GlobalSharedDataLib.GalmeTo.Models;
using GlobalSharedDataLib.GalmeTo.Models.Communication;
using GlobalSharedDataLib.GalmeTo.Models.Communication.Video;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using GlobalSharedDataLib.GalmeTo.Models.GalmeTo;
using GlobalSharedDataLib.GalmeTo.Models.GalmeTo.Context;
using GlobalSharedDataLib.GalmeTo.Models.GalmeTo.Document;
using GlobalSharedDataLib.GalmeTo.Models.Video;
using GalmeTo;
using Newtonsoft.Json;
using NameSpaceSynopticEditor;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading.Tasks;

namespace EasyConfConnect
{
    class ActiveTemplate : IDisposable
    {

        /// <summary>
        /// Static, so initialization, rendering and disposal across all ActiveTemplate instances
        /// run one at a time rather than only within one instance.
        /// </summary>
        private static Object activeTemplateLocker = new Object();
        /// <summary>
        /// Shared by all instances and replaced by SelectedPersonChanged whenever a delegates
        /// control reports a new choice; it starts as an empty Participant, not null.
        /// </summary>
        internal static Participant selectedParticipant = new Participant();

        /// <summary>
        /// Null until the queued work in Initialize has run, which is why the input and size
        /// methods check it before use.
        /// </summary>
        private ClassTemplateLayout _template;

        /// <summary>
        /// Null when TemplateHandler returns no reference template; then only the template's own
        /// icons, hashes and background are used.
        /// </summary>
        private ClassTemplateLayout _referenceTemplate;
        private IMouseEventListener _mouseEventListener;
        private IClassIconObjectPainter _iconObjectPainter;
        /// <summary>
        /// Falls back to a private default object, so callers get a non-null value before
        /// Initialize has run or when the template carries no color settings.
        /// </summary>
        public GenericColorSettings GenericColorSettings
        {
            get
            {
                return _template?.genericColorSettings ?? backupColor;
            }
        }
        /// <summary>
        /// Interactive wrappers built from the template's icon objects, kept in template order;
        /// that order decides both drawing order and hit-test priority.
        /// </summary>
        List<ClassIconObjectPair> localIconObjects = new List<ClassIconObjectPair>();
        private readonly GenericColorSettings backupColor = new GenericColorSettings();
        internal Size _lastRenderSize = new Size(0, 0);
        /// <summary>
        /// Raised with the back image (background plus controls up to the first video slot) and the
        /// front image (the remaining controls); both are disposed by the next render or by
        /// Dispose.
        /// </summary>
        internal event Action<NSImage, NSImage > ScreenUpdated;

        DateTime lastUpdateTime = DateTime.MinValue;
        ClassIconObjectPair lastTouchedIcon = null;
        readonly int minMillisecondsBetweenScreenUpdates = 100;




        /// <summary>
        /// Back layer produced by DrawTemplateToBitmap; replaced and disposed on every control
        /// pass.
        /// </summary>
        NSImage bitmap;
        /// <summary>
        /// Static layer from CreateBackground, drawn first into the back layer; it is rebuilt only
        /// by RenderFullTemplate, not by RenderTemplate.
        /// </summary>
        NSImage background;
        /// <summary>
        /// Front layer holding the controls after the first video slot; transparent wherever no
        /// control draws.
        /// </summary>
        NSImage bitmapFront;

        /// <summary>
        /// Work is queued with BeginInvokeOnMainThread, so this returns before the template,
        /// painter and controls are set. Until the queued block runs, GetSize reports 1920x1080 and
        /// the input methods ignore events.
        /// </summary>
        internal void Initialize(ClassTemplateLayout classTemplateLayout, IMouseEventListener mouseEventListener, IClassIconObjectPainter iconObjectPainter)
        {
            GalmeTo.GlobalObjects.mainDisplay.mainDisplayView.BeginInvokeOnMainThread(delegate
            {
                lock (activeTemplateLocker)
                {
                    _template = classTemplateLayout.DeepCloneXML();
                    _referenceTemplate = TemplateHandler.Instance.GetReferenceTemplate(_template);
                    _mouseEventListener = mouseEventListener;
                    _iconObjectPainter = iconObjectPainter;
                    // Reference icons are appended after the template's own, so their wrappers
                    // come later in localIconObjects and are drawn above the template's controls.
                    // The touch, icon and color fields below overwrite the template's values even
                    // when the template set its own.
                    if (_referenceTemplate != null)
                    {
                        var referenceIconObjects = _referenceTemplate.IconObjects.DeepCloneXML();
                        foreach (var item in referenceIconObjects)
                        {
                            _template.IconObjects.Add(item);
                        }
                        _template.TouchInactiveHash = _referenceTemplate.TouchInactiveHash;
                        _template.TouchActiveHash = _referenceTemplate.TouchActiveHash;
                        _template.TouchIconImageHash = _referenceTemplate.TouchIconImageHash;
                        _template.genericColorSettings = _referenceTemplate.genericColorSettings;

                        _template.IconPlusHash = _referenceTemplate.IconPlusHash;
                        _template.IconMinusHash = _referenceTemplate.IconMinusHash;
                        _template.TouchIconMultivoteAnswerHash = _referenceTemplate.TouchIconMultivoteAnswerHash;
                        _template.TouchIconVotingAnswerHash = _referenceTemplate.TouchIconVotingAnswerHash;
                    }
                    // The painter must hold the merged template before the controls are built and
                    // drawn, because every DrawIconObject call during rendering goes through it.
                    _iconObjectPainter.SetCurrentTemplate(_template);
                    CreateLocalIconObjects(_template);
                    // RenderSize is recalculated for the new template first. The size-change
                    // handler is attached only afterwards, so this first render is started
                    // explicitly.
                    TemplateHandler.Instance.RecalculateRenderSize();
                    RenderFullTemplate(TemplateHandler.Instance.RenderSize);
                    // Any earlier subscription is removed first, so initializing the same instance
                    // twice still renders once per size change. Dispose removes the handler.
                    TemplateHandler.Instance.RenderSizeChanged -= RenderFullTemplate;
                    TemplateHandler.Instance.RenderSizeChanged += RenderFullTemplate;
                }
            });
        }
        /// <summary>
        /// The background is rebuilt synchronously on the calling thread, while the control pass is
        /// only queued to the main thread and runs later. Each step reads
        /// TemplateHandler.Instance.RenderSize itself rather than the renderSize argument.
        /// </summary>
        internal void RenderFullTemplate(Size renderSize)
        {
            lock (activeTemplateLocker)
            {
                bitmap = null;
                bitmapFront = null;
                background = null;
                CreateBackground();
                DrawTemplateToBitmap();
                // The counter is static, so it counts renders across all instances; it only feeds
                // this console line.
                Console.WriteLine("Rendering now: "  + renderCounter++);
            }
        }
        static int renderCounter = 0;
        /// <summary>
        /// Positions arrive normalized to the render area. At a 1920x1080 render size, (0.5, 0.25)
        /// becomes (960, 270).
        /// </summary>
        internal void MouseDrag(PointF locationPoint, PointF previousLocationPoint)
        {
            if (_template != null)
            {
                var templateSize = TemplateHandler.Instance.RenderSize;
                var location = new Point { X = (int)(locationPoint.X * templateSize.Width), Y = (int)(locationPoint.Y * templateSize.Height) };
                var previousLocation = new Point { X = (int)(previousLocationPoint.X * templateSize.Width), Y = (int)(previousLocationPoint.Y * templateSize.Height) };
                location.ToMACOSPoint();
                previousLocation.ToMACOSPoint();
                // Drags are not hit-tested again. The control stored by the last Click or
                // MouseWheel gets every drag, even after the pointer leaves its area. With no
                // stored control the drag is dropped.
                if (lastTouchedIcon != null)
                {
                    if (lastTouchedIcon is ClassIconObjectPairHandlingInterface hasPairHandling)
                    {
                        hasPairHandling.ProcessDrag(location, previousLocation);
                    }
                    else
                    {
                        _mouseEventListener.ControlDragged(lastTouchedIcon, location, previousLocation);
                    }
                }

            }
        }

        /// <summary>
        /// False while no template is loaded.
        /// </summary>
        internal bool GetAllowGrow()
        {
            if(_template != null)
            {
                return _template.AllowGrow;
            }
            return false;
        }

        /// <summary>
        /// Returns the template's design size, not the pixel render size, and 1920x1080 before
        /// Initialize has set a template.
        /// </summary>
        internal Size GetSize() {
            if (_template != null)
            {
                return new Size(_template.Width, _template.Height);
            }

            return new Size(1920, 1080);

        }

        /// <summary>
        /// Composes the static layer from bottom to top: fill color unless the template is
        /// transparent, a stretched background image, the reference template's static icons, then
        /// the template's own. Any exception is logged and swallowed, leaving background as it was,
        /// so the control pass then draws without one.
        /// </summary>
        void CreateBackground() {
            try
            {
                if (_template == null)
                {
                    Console.WriteLine("_template == null?");
                    return;
                }
                Size size = TemplateHandler.Instance.RenderSize;

                // Four bytes per pixel at 8 bits per channel, with premultiplied alpha stored
                // first; a 1920-pixel-wide render gives 7680 bytes per row.
                using (var ctx = new CGBitmapContext(IntPtr.Zero, size.Width, size.Height, 8, size.Width * 4, NSColorSpace.GenericRGBColorSpace.ColorSpace, CGImageAlphaInfo.PremultipliedFirst))
                {
                    if (!_template.BackGroundIsTransparent)
                        ctx.OSFillRect(System.Drawing.Color.FromArgb(_template.BackgroundColor).ToOSColor(), new Rectangle(0, 0, size.Width, size.Height));

                    var imageBackGroundHash = _template.ImageBackGroundHash;
                    // The reference image is used when the template has no hash or has image
                    // backgrounds turned off. With both hashes set and UseImagebackground false,
                    // the reference image is drawn. With no reference template, no image is drawn.
                    if (imageBackGroundHash == null || !_template.UseImagebackground) {
                        imageBackGroundHash = _referenceTemplate?.ImageBackGroundHash;
                    }
                    if (imageBackGroundHash != null)
                    {
                        var bitmapImagetouched = ImageHandler.GetImageByHash(imageBackGroundHash);
                        // A hash that ImageHandler cannot resolve leaves the layer without an
                        // image and raises no error.
                        if (bitmapImagetouched != null)
                            ctx.DrawImage(new RectangleF(0, 0, size.Width, size.Height), bitmapImagetouched.CGImage);
                    }
                    // Drawn before the template's own icons, so those end up above the reference
                    // icons.
                    if (_referenceTemplate != null)
                    {
                        DrawBackgroundIcons(ctx, _referenceTemplate.IconObjects);
                    }
                    DrawBackgroundIcons(ctx, _template.IconObjects);
                    if (background != null)
                        background.Dispose();
                    using (var cgImage = ctx.ToImage())
                    {
                        background = new NSImage(cgImage, size);
                    }
                }

            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Msg: {0} : Stack: {1}", ex.Message, ex.StackTrace);
            }
        }
        /// <summary>
        /// Only Image and RectangleDrawnFromTool icons produce output in this static pass; the
        /// histogram and active-speaker cases, and every type without a case, draw nothing. Icon
        /// rectangles are scaled from the template's design size to the current render size.
        /// </summary>
        void DrawBackgroundIcons(CGContext g, List<ClassIconObject> iconObjects)
        {
            Size size = TemplateHandler.Instance.RenderSize;
            foreach (var iconobject in iconObjects)
            {
                // Icons whose visibility tags contain "manage" are skipped unless the main stream
                // channel has ShowManageButtons set.
                if (iconobject.TagVisibility.Contains("manage"))
                {
                    if (!FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.ShowManageButtons)
                        continue;
                }
                switch (iconobject.type)
                {
                    case EnumDragDropType.Image:
                        // Hashes of ten characters or fewer count as absent and draw nothing.
                        if (iconobject.IconImageHash != null && iconobject.IconImageHash.Length > 10)
                        {
                            var bitmapImagetouched = ImageHandler.GetImageByHash(iconobject.IconImageHash);
                            if (bitmapImagetouched != null)
                            {
                                var iconRectangle = iconobject.GetRectangle(_template.Width, _template.Height, size);
                                iconRectangle.ToMACOSRect();
                                g.DrawImage(iconRectangle, bitmapImagetouched.CGImage);
                            }
                        }
                        break;
                    case EnumDragDropType.ActiveSpeakerView:
                        break;
                    case EnumDragDropType.VotingHistogram:
                    case EnumDragDropType.MultiVotingHistogram:
                        break;
                    case EnumDragDropType.RectangleDrawnFromTool:
                        // The icon's label font size is reused as the stroke width and its label
                        // color as the color; only the outline is stroked, so the rectangle's
                        // interior stays as drawn below it.
                        g.SetLineWidth(iconobject.LabelFontSize);
                        var c = System.Drawing.Color.FromArgb(iconobject.LabelColor).ToOSColor();
                        g.SetFillColor(c.CGColor);
                        g.SetStrokeColor(c.CGColor);
                        var mayBeDisposedLater = iconobject.GetRectangle(_template.Width, _template.Height, size);
                        mayBeDisposedLater.ToMACOSRect();
                        g.StrokeRect(mayBeDisposedLater);
                        break;
                }
            }
        }

        /// <summary>
        /// Queued to the main thread and run later under the shared lock, so callers that hold the
        /// lock when calling this are not blocked by it. Disposes the previous two layers, then
        /// draws all controls between StartDrawing and EndDrawing on the painter.
        /// </summary>
        void DrawTemplateToBitmap()
        {

            GalmeTo.GlobalObjects.mainDisplay.mainDisplayView.BeginInvokeOnMainThread(delegate
            {
                lock (activeTemplateLocker)
                {
                    Size size = TemplateHandler.Instance.RenderSize;
                    try
                    {
                        if (bitmap != null)
                        {
                            bitmap.Dispose();
                            bitmap = null;
                        }
                        if (bitmapFront != null)
                        {
                            bitmapFront.Dispose();
                            bitmapFront = null;
                        }

                        try
                        {
                            _iconObjectPainter.StartDrawing();

                            // Counts the controls drawn into the back layer, including the video
                            // slot that stops the loop. For [Button, VideoSlot1, Label, Clock] it
                            // ends at 2, and the front pass skips those two and draws Label and
                            // Clock. Without any video slot, every control goes to the back layer
                            // and the front layer stays empty.
                            int drawThisBackgroundLater = 0;
                            using (var ctx = new CGBitmapContext(IntPtr.Zero, size.Width, size.Height, 8, size.Width * 4, NSColorSpace.GenericRGBColorSpace.ColorSpace, CGImageAlphaInfo.PremultipliedFirst))
                            {

                                // With no background (for example after CreateBackground failed),
                                // the back layer starts fully transparent.
                                if (background != null)
                                    ctx.DrawImage(new RectangleF(0, 0, size.Width, size.Height), background.CGImage);

                                foreach (var iconobjectpair in localIconObjects)
                                {
                                    drawThisBackgroundLater++;
                                    _iconObjectPainter.DrawIconObject(ctx, iconobjectpair);
  
                                    if (iconobjectpair.iconobject.type == EnumDragDropType.VideoSlot1 || iconobjectpair.iconobject.type == EnumDragDropType.VideoSlot2) //Break here. Display after...
                                    {
                                        break;
                                    }

                                }

                                using (var cgImage = ctx.ToImage())
                                {
                                    bitmap = new NSImage(cgImage, size);
                                }

                            }

                            #region New experiment with two graphic contexts
                            // This context gets no background, so the front layer is transparent
                            // except where the remaining controls draw.
                            using (var ctxsk = new CGBitmapContext(IntPtr.Zero, size.Width, size.Height, 8, size.Width * 4, NSColorSpace.GenericRGBColorSpace.ColorSpace, CGImageAlphaInfo.PremultipliedFirst))
                            {
                                foreach (var iconobjectpair in localIconObjects.Skip(drawThisBackgroundLater))
                                {
                                    // A failing control here is logged and skipped. An exception
                                    // in the back-layer loop instead reaches the outer handler, so
                                    // EndDrawing and ScreenUpdated are not reached for that
                                    // render.
                                    try
                                    {
                                        _iconObjectPainter.DrawIconObject(ctxsk, iconobjectpair);
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(ex.StackTrace);
                                    }
                                }
                                using (CGImage cgImage = ctxsk.ToImage())
                                {
                                    bitmapFront = new NSImage(cgImage, size);
                                }
                            }
                            #endregion

                            _iconObjectPainter.EndDrawing();

                            // Raised on the main thread while the shared lock is still held.
                            ScreenUpdated?.Invoke(bitmap, bitmapFront);

                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.StackTrace);
                        }
                    }
                    finally
                    {

                    }
                }
            });
        }

        /// <summary>
        /// Converts normalized coordinates to pixels, then hit-tests. The hit test also updates
        /// lastTouchedIcon and may collapse a previously touched audio control, even when the click
        /// lands on nothing. Controls with their own pair handling get the pixel position; all
        /// others go to the mouse listener.
        /// </summary>
        internal void Click(float x, float y)
        {
            var templateSize = TemplateHandler.Instance.RenderSize;
            int xInt = (int)(x * templateSize.Width);
            int yInt = (int)(y * templateSize.Height);
            var touchedControl = GetTouchedControl(new Point(xInt, yInt));
            if (touchedControl != null)
            {
                if (touchedControl is ClassIconObjectPairHandlingInterface hasPairHandling)
                {
                    hasPairHandling.ProcessClick(xInt, yInt);
                }
                else
                {
                    _mouseEventListener.ControlClicked(touchedControl);
                }
            }

        }

        /// <summary>
        /// Tears down the previous controls first, unhooking the static selection handler from
        /// delegates controls and disposing each one. Then builds a wrapper per icon object. A
        /// second pass links histogram controls to their pinned targets.
        /// </summary>
        void CreateLocalIconObjects(ClassTemplateLayout classTemplateLayout)
        {
            foreach (var item in localIconObjects)
            {
                switch (item.iconobject.type)
                {
                    case GlobalSharedDataLib.GalmeTo.Models.Enums.EnumDragDropType.AllMeetingDelegatesControl:
                        var allMeetingDelegatesControl = ((AllMeetingDelegatesControl)item);
                        // The handler is static, so it has to be removed explicitly; otherwise a
                        // discarded control could still change the shared selection.
                        allMeetingDelegatesControl.SelectedPersonChanged -= SelectedPersonChanged;
                        break;

                }
                item.Dispose();
            }
            localIconObjects.Clear();
            foreach (ClassIconObject iobj in classTemplateLayout.IconObjects)
            {
                ClassIconObjectPair foo = null;
                switch (iobj.type)
                {
                    case GlobalSharedDataLib.GalmeTo.Models.Enums.EnumDragDropType.Image:
                    case GlobalSharedDataLib.GalmeTo.Models.Enums.EnumDragDropType.CustomList:
                    case GlobalSharedDataLib.GalmeTo.Models.Enums.EnumDragDropType.CustomCallStatusDisplay:
                    case GlobalSharedDataLib.GalmeTo.Models.Enums.EnumDragDropType.PersonSelectionList:
                        // These types get no wrapper, so they are never drawn by the painter and
                        // never hit-tested; Image icons still appear through the background pass.
                        foo = null;
                        break;
                    case GlobalSharedDataLib.GalmeTo.Models.Enums.EnumDragDropType.ConnectAllAudioControl:
                        foo = new ConnectAllAudioControl(iobj);
                        break;
                    case GlobalSharedDataLib.GalmeTo.Models.Enums.EnumDragDropType.AllMeetingDelegatesControl:
                        foo = new AllMeetingDelegatesControl(iobj);
                        var delegatesControl = (AllMeetingDelegatesControl)foo;
                        delegatesControl.SelectedPersonChanged += SelectedPersonChanged;
                        break;
                    default:
                        foo = new ClassIconObjectPair(iobj);
                        break;
                }
                if (foo != null)
                    localIconObjects.Add(foo);
            }
            // Run as a separate pass after the list is complete, so a histogram can pin to a
            // control that appears later in template order.
            foreach (var item in localIconObjects)
            {
                switch (item.iconobject.type)
                {
                    case GlobalSharedDataLib.GalmeTo.Models.Enums.EnumDragDropType.MultiVotingHistogram:
                    case GlobalSharedDataLib.GalmeTo.Models.Enums.EnumDragDropType.VotingHistogram:
                        CheckPinnedItem(item);
                        break;
                }
            }



        }

        /// <summary>
        /// Static handler shared by every delegates control. It stores the participant and asks for
        /// a screen update; the cast throws if the argument is not a Participant. Only for a
        /// technician does it go on to switch the video channels, reset the one-to-one call and
        /// notify the embedded web page.
        /// </summary>
        internal static void SelectedPersonChanged(object obj)
        {
            selectedParticipant = (Participant)obj;
            TemplateHandler.Instance.UpdateScreen();
            if (FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.Istechnician)
            {
                GalmeTo.GlobalObjects.StreamCameras[4].VideoChannelDecodeNumber = selectedParticipant.VideoChannel;
                // The channel is narrowed to a byte without a range check, so channel 260 is sent
                // as 4.
                FormEasyConfConnect.MainLiveAudioVideoStream.RequestVideoChannel(5, (byte)selectedParticipant.VideoChannel);
                FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall = new OneToOneCallClass();
                FormEasyConfConnect.MainLiveAudioVideoStream.SendOneOnOneUpdate();
                var selectedChanged = new BlazorWebChat.Shared.ClientApi.ChatSelectedParticipantEvent() {
                    SelectedParticipantGuid = selectedParticipant.ID
                };
                var selected = selectedParticipant.ID.ToString();
                // The selection event is serialized to JSON and wrapped in a postMessage call, so
                // the page's parent window receives the chosen participant's ID.
                var eval = $"parent.postMessage({JsonConvert.SerializeObject(selectedChanged)}, \"*\");";
                // Callback needed.
                if (WebviewFactory.Instance != null)
                {
                    // The evaluation callback only writes the error or result to the console;
                    // failures do not affect the selection already stored.
                    WebKit.WKJavascriptEvaluationResult r = (result, err) =>
                    {
                        if (err != null)
                            Console.WriteLine(err);
                        if (result != null)
                            Console.WriteLine(result);
                    };
                    WebviewFactory.Instance.EvaluateJavaScript(eval, r);
                }


            }

        }

        /// <summary>
        /// A PinnedId of Guid.Empty means no pin. The first control with a matching
        /// UniqueIdentifier wins; if none matches, PinnedObject is left unchanged.
        /// </summary>
        void CheckPinnedItem(ClassIconObjectPair iconObject)
        {
            if (iconObject.iconobject.PinnedId != Guid.Empty)
            {
                foreach (var referencedIconObject in localIconObjects)
                {
                    if (referencedIconObject.iconobject.UniqueIdentifier == iconObject.iconobject.PinnedId)
                    {
                        iconObject.PinnedObject = referencedIconObject;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// A negative delta scrolls down, and zero or positive scrolls up, so a delta of 0 counts
        /// as up. Controls without pair handling get the raw delta through the listener.
        /// </summary>
        internal void MouseWheel(int delta, float x, float y)
        {
            if (_template != null)
            {
                var templateSize = TemplateHandler.Instance.RenderSize;
                int intX = (int)(x * templateSize.Width);
                int intY = (int)(y * templateSize.Height);
                var touchedItem = GetTouchedControl(new Point(intX, intY));
                if (touchedItem != null)
                {
                    if (touchedItem is ClassIconObjectPairHandlingInterface hasPairHandling)
                    {
                        if (delta < 0)
                            hasPairHandling.ProcessScrollDown(intX, intY);
                        else
                            hasPairHandling.ProcessScrollUp(intX, intY);
                    }
                    else
                    {
                        _mouseEventListener.ControlScrolled(touchedItem, delta);
                    }
                }
            }
        }

        /// <summary>
        /// Dispose unsubscribes RenderSizeChanged but does not dispose the local controls. A render
        /// that is already queued can still create new images after this.
        /// </summary>
        public void Dispose()
        {
            lock (activeTemplateLocker)
            {
                TemplateHandler.Instance.RenderSizeChanged -= RenderFullTemplate;
                if (bitmapFront != null)
                {
                    bitmapFront.Dispose();
                    bitmapFront = null;
                }
                if (bitmap != null)
                {
                    bitmap.Dispose();
                    bitmap = null;
                }
                if (background != null)
                {
                    background.Dispose();
                    background = null;
                }
            }
        }


        /// <summary>
        /// Controls with pair handling decide their own hit, whatever their enabled state, and the
        /// loop stops at the first one that reports it. Other controls count only when their
        /// rectangle contains the point, they are Enabled, and their type is in the list below. For
        /// those the loop keeps going, so the last such match wins: with two overlapping buttons A
        /// then B, B is returned.
        /// </summary>
        public ClassIconObjectPair GetTouchedControl(Point point) {
            ClassIconObjectPair touchedControl = null;
            Size size = TemplateHandler.Instance.RenderSize;

            {
                foreach (var foo in localIconObjects)
                {
                    if (foo is ClassIconObjectPairHandlingInterface mightBeClicked) {
                        if (mightBeClicked.IsClicked(point.X, point.Y, _template.Width, _template.Height, size))
                        {
                            touchedControl = foo;
                            break;
                        }
                    } 
                    else if (foo.iconobject.GetRectangle(_template.Width, _template.Height, size).Contains(point.X, point.Y)) {

                        if (foo.EnabledState == GalmeTo.EnumControlButtonEnabledState.Enabled) {

                            switch (foo.iconobject.type)
                            {
                                case EnumDragDropType.BackIcon:
                                case EnumDragDropType.BackToConfHostRoomControl:
                                case EnumDragDropType.Button:
                                case EnumDragDropType.CustomizedGreenClickInformationControl:
                                case EnumDragDropType.CustomizedIconControl:
                                case EnumDragDropType.CustomizedRedClickInformationControl:
                                case EnumDragDropType.CustomizedWebpageControl:
                                case EnumDragDropType.CustomizedWhiteBoardControl:
                                case EnumDragDropType.CustomizedYellowClickInformationControl:
                                case EnumDragDropType.DeskShareClientControl:
                                case EnumDragDropType.DeskShareReceipentClientControl:
                                case EnumDragDropType.EditContactControl:
                                case EnumDragDropType.EndAnnotatingIcon:
                                case EnumDragDropType.ErasePersonalIcon:
                                case EnumDragDropType.FavoritesControl:
                                case EnumDragDropType.HelpIcon:
                                case EnumDragDropType.HideInstruktionIcon:
                                case EnumDragDropType.LocalCallInfoDisplayControl:
                                case EnumDragDropType.LocalCallInfoDisplayPane:
                                case EnumDragDropType.LocalCameraShareControl:
                                case EnumDragDropType.LocalCameraShareSelectionList:
                                case EnumDragDropType.LocalCameraShareSelectionListWithPlus:
                                case EnumDragDropType.LocalCameraShareSelectionListWithWidth:
                                case EnumDragDropType.LocalNetWorkMonitoringDisplayControl:
                                case EnumDragDropType.MainParticipantButton:
                                case EnumDragDropType.MeetingMenu:
                                case EnumDragDropType.NetWorkInformationPane:
                                case EnumDragDropType.NetWorkMonitoringMenu:
                                case EnumDragDropType.NextIcon:
                                case EnumDragDropType.NextOrderedList:
                                case EnumDragDropType.NextPageIcon:
                                case EnumDragDropType.OpenFeedBackOverlay:
                                case EnumDragDropType.OppenDocument:
                                case EnumDragDropType.OrderedList:
                                case EnumDragDropType.PageBlockingControl:
                                case EnumDragDropType.PCPresenterClientControl:
                                case EnumDragDropType.PreviousOrderedList:
                                case EnumDragDropType.PrevIcon:
                                case EnumDragDropType.PrevPageIcon:
                                case EnumDragDropType.PrintContact:
                                case EnumDragDropType.PrintPersonalList:
                                case EnumDragDropType.RecordingControl:
                                case EnumDragDropType.RediretMultipointLinephonePlugIcon:
                                case EnumDragDropType.RediretMultipointLinephoneUnplugIcon:
                                case EnumDragDropType.RedirectMultipointChangeAudioControl:
                                case EnumDragDropType.Redirect_CallMenu:
                                case EnumDragDropType.Redirect_HandlingRoster:
                                case EnumDragDropType.Redirect_HandlingRosterItem:
                                case EnumDragDropType.RosterStatusPaginationList:
                                case EnumDragDropType.ScreenShareControl:
                                case EnumDragDropType.SearchBoxControl:
                                case EnumDragDropType.SelfViewControl:
                                case EnumDragDropType.ShowCallStatusDetails:
                                case EnumDragDropType.ShowFavoriteContactPages:
                                case EnumDragDropType.ShowFavoritesList:
                                case EnumDragDropType.ShowGeneralInfoOnMeeting:
                                case EnumDragDropType.ShowGlobalNetWorkMonitoringControl:
                                case EnumDragDropType.ShowHomeLayoutControl:
                                case EnumDragDropType.ShowHomeMenu:
                                case EnumDragDropType.ShowInformationBoardControl:
                                case EnumDragDropType.ShowInformationRosterList:
                                case EnumDragDropType.ShowInstruktionIcon:
                                case EnumDragDropType.ShowPapers:
                                case EnumDragDropType.ShowPrintersList:
                                case EnumDragDropType.ShowRegistedPersons:
                                case EnumDragDropType.ShowRosterList:
                                case EnumDragDropType.SpcItem:
                                case EnumDragDropType.SpeedDialList:
                                case EnumDragDropType.SpeedDialListHorizontalScroll:
                                case EnumDragDropType.SpeedDialListVerticalScroll:
                                case EnumDragDropType.StartAnnotateIcon:
                                case EnumDragDropType.StopAllAnnotatingInMeeting:
                                case EnumDragDropType.UndoPersonalIcon:
                                    touchedControl = foo;
                                    break;
                            }
                        }

                    }
                }
            }

            // When the new hit is nothing or a different control, a previously touched
            // ConnectAllAudioControl is collapsed and a screen update is requested. A repeat hit
            // on the same control keeps it open.
            if (lastTouchedIcon != null)
            {
                if (touchedControl is null || !ReferenceEquals(touchedControl, lastTouchedIcon)) {
                    switch (lastTouchedIcon.iconobject.type)
                    {
                        case EnumDragDropType.ConnectAllAudioControl:
                            ((ConnectAllAudioControl)lastTouchedIcon).ForcedCollapse();
                            TemplateHandler.Instance.UpdateScreen();
                            break;
                    }
                }
            }
            // Stored even when null, and MouseDrag sends drags only to this stored control.
            lastTouchedIcon = touchedControl;
            return touchedControl;
        }

        /// <summary>
        /// Redraws only the controls over the existing background, without rebuilding it. The lock
        /// covers only the queuing, since the drawing runs later on the main thread. Exceptions
        /// raised while queuing are logged with the time recorded.
        /// </summary>
        internal void RenderTemplate()
        {
            try
            {
                lock (activeTemplateLocker)
                {
                    DrawTemplateToBitmap();
                }
            }
            catch (Exception ex)
            {
                lastUpdateTime = DateTime.Now;
                Console.WriteLine("UpdateScreen(): " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Takes a Task so it can serve as a continuation; like RenderTemplate, it only queues a
        /// control redraw.
        /// </summary>
        void bo(System.Threading.Tasks.Task task)
        {
            lock (activeTemplateLocker)
            {
                DrawTemplateToBitmap();
            }
        }
    }
}
