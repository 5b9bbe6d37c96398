using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Diagnostics;
using System.Drawing.Imaging;
using EasyConfConnect;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using NameSpaceMeetingPresenter;
using SharpDX.Toolkit;

public sealed class VideoStreamRenderer : SharpDX.Toolkit.GameWindowRenderer
{
    private SharpDX.Toolkit.Graphics.SpriteBatch spriteBatch = null;

    private string title = "";

    internal Form RenderForm = null;

    private CamerasHome cas = null;

    internal StreamSession TouchInput = new StreamSession();

    private int MouseX = 0;
    private int MouseY = 0;

    internal byte[] CursorData = null;
    internal bool CursorDirty = false;
    internal byte[] FrameData = null;
    internal bool FrameDirty = false;
    internal SharpDX.Rectangle FrameRegion = default(SharpDX.Rectangle);
    internal SharpDX.Rectangle ContentRegion = default(SharpDX.Rectangle);

    private System.Drawing.Bitmap texture = null;
    private byte[] data = null;
    private GCHandle gch;
    private int textureW = 0;
    private int textureH = 0;
    private object textureLock = new object();
    private bool refreshTexture = false;

    private bool enableShowCursor = false;

    internal object CursorLock = new object();

    public VideoStreamRenderer(Game game, string t, CamerasHome c) : base(game, new GameContext((object)null, 0, 0))
    {
        title = t;
        cas = c;
        Visible = true;
    }

    [field: System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private EventHandler? closedHandlers;

    internal void SubscribeClosed(EventHandler a)
    {
        global::System.EventHandler @r = closedHandlers;
        EventHandler r2;
        // This is a lock-free add. If another thread changed the handler list between the read and
        // the exchange, the loop retries with the newer list.
        do
        {
            r2 = @r;
            EventHandler value = (EventHandler)global::System.Delegate.Combine(r2, a);
            @r = global::System.Threading.Interlocked.CompareExchange(ref closedHandlers, value, r2);
        } while (@r != r2);
    }

    internal void UnsubscribeClosed(EventHandler a)
    {
        global::System.EventHandler @r = closedHandlers;
        EventHandler r2;
        do
        {
            r2 = @r;
            EventHandler value = (EventHandler)global::System.Delegate.Remove(r2, a);
            @r = global::System.Threading.Interlocked.CompareExchange(ref closedHandlers, value, r2);
        } while (@r != r2);
    }

    protected override void LoadContent()
    {
        Game.IsMouseVisible = true;
        spriteBatch = new SharpDX.Toolkit.Graphics.SpriteBatch(GraphicsDevice, 2048);


        Window.AllowUserResizing = true;
        RenderForm = (SharpDX.Windows.RenderForm)Window.NativeWindow;
        RenderForm.Text = title;
        RenderForm.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        RenderForm.FormClosed += Form_FormClosed;

        RenderForm.MouseDown += Form_MouseDown;
        RenderForm.MouseMove += Form_MouseMove;
        RenderForm.MouseUp += Form_Mouseup;
        RenderForm.MouseWheel += Form_MouseWheel;
    }

    /// <summary>
    /// Subscribers are notified after the sprite batch is gone and before touch input stops.
    /// </summary>
    private void Form_FormClosed(object? sender, FormClosedEventArgs e)
    {
        this.spriteBatch.Dispose();
        this.closedHandlers?.Invoke(sender, e);
        TouchInput.Stop();
    }



    private void Form_MouseDown(object? sender, MouseEventArgs e)
    {
        MouseX = e.X;
        MouseY = e.Y;
        // This maps client pixels to frame pixels. A click at 480 in a 960-wide client over a
        // 1920-wide frame sends 960. Before any frame arrives, textureW is 0, so every touch is
        // sent at 0.
        int x = e.X * textureW / RenderForm.ClientSize.Width;
        int y = e.Y * textureH / RenderForm.ClientSize.Height;

        Console.WriteLine($"点击：X:{x},Y:{y}");
        StreamSession.QueueTouch(x, y, enumTouchMethod.enumTouchMethod_DOWN);
    }

    private void Form_MouseMove(object sender, MouseEventArgs e)
    {
        // The position is tracked only while the cursor is shown. MouseDown still records where a
        // press happened.
        if (enableShowCursor)
        {
            MouseX = e.X;
            MouseY = e.Y;
        }
    }

    private void Form_Mouseup(object sender, MouseEventArgs e)
    {
        int x = e.X * textureW / RenderForm.ClientSize.Width;
        int y = e.Y * textureH / RenderForm.ClientSize.Height;
        StreamSession.QueueTouch(x, y, enumTouchMethod.enumTouchMethod_UP);
        enableShowCursor = false;
    }

    private void Form_MouseWheel(object sender, MouseEventArgs e)
    {
        int x = e.X * textureW / RenderForm.ClientSize.Width;
        int y = e.Y * textureH / RenderForm.ClientSize.Height;
        if (e.Delta > 0)
        {
            StreamSession.QueueTouch(x, y, enumTouchMethod.enumTouchMethod_WHEELUP);
        }
        else
        {
            StreamSession.QueueTouch(x, y, enumTouchMethod.enumTouchMethod_WHEELDOWN);
        }
        enableShowCursor = false;
    }

    internal void LoadFrameBitmap(byte[] bts, bool rand)
    {
        try
        {
            lock (textureLock)
            {
                using (MemoryStream m = new MemoryStream(bts))
                {
                    if (texture != null)
                    {
                        texture.Dispose();
                    }
                    texture = null;

                    texture = (System.Drawing.Bitmap)Image.FromStream(m);
                    textureW = texture.Width;
                    textureH = texture.Height;
                    // The buffer stays pinned so that AddrOfPinnedObject stays valid for the GPU
                    // upload in UpdateTexture. It is replaced, and the old handle freed, only when
                    // the pixel count changes.
                    if (data == null || texture.Width * texture.Height * 4 != data.Length)
                    {
                        if (gch.IsAllocated)
                        {
                            gch.Free();
                        }
                        data = null;
                        data = new byte[texture.Width * texture.Height * 4];
                        gch = GCHandle.Alloc(data, GCHandleType.Pinned);
                    }
                    var result_ = texture.LockBits(new System.Drawing.Rectangle(0, 0, texture.Width, texture.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    // Format32bppArgb is stored as B, G, R, A bytes in memory, which is the
                    // B8G8R8A8_UNorm layout of the GPU texture.
                    System.Runtime.InteropServices.Marshal.Copy(result_.Scan0, data, 0, 4 * texture.Width * texture.Height);
                    texture.UnlockBits(result_);
                    refreshTexture = true;
                }

            }

        }
        catch
        {

        }
    }

    internal static float ScaleX = 1;
    internal static float ScaleY = 1;
    internal void ApplyPartialFrame(byte[] bts)
    {

        if (bts == null || bts.Length < 8)
        {
            return;
        }

        // Strips are dropped until a full frame has set the texture size they are patched into.
        if (texture != null)
        {
            using (MemoryStream m = new MemoryStream(bts, 8, bts.Length - 8))
            {
                using (Bitmap tempBitmap = (System.Drawing.Bitmap)Image.FromStream(m))
                {
                    lock (textureLock)
                    {
                        // Bytes 2 and 3 hold the strip's first row, low byte first: 0x10, 0x01
                        // gives 16 + 256 = 272. The encoded image starts at byte 8. FrameRegion.Y
                        // keeps this value even if the strip is rejected below.
                        FrameRegion.Y = bts[2] + bts[3] * 256;
                        if (data == null || texture.Width * texture.Height * 4 != data.Length)
                        {
                            if (gch.IsAllocated)
                            {
                                gch.Free();
                            }
                            data = null;
                            data = new byte[texture.Width * texture.Height * 4];
                            gch = GCHandle.Alloc(data, GCHandleType.Pinned);
                        }

                        // A strip must span the full frame width and fit below its row offset.
                        // This lets it be copied as one contiguous block of whole rows.
                        if (tempBitmap.Width != texture.Width
                            || (long)FrameRegion.Y + tempBitmap.Height > texture.Height)
                        {
                            return;
                        }

                        var resultBitmap_ = tempBitmap.LockBits(new System.Drawing.Rectangle(0, 0, tempBitmap.Width, tempBitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                        // Each row is 4 * width bytes, so a strip at row 272 of a 1920-wide frame
                        // lands at byte 4 * 1920 * 272 = 2,088,960.
                        System.Runtime.InteropServices.Marshal.Copy(resultBitmap_.Scan0, data, 4 * texture.Width * FrameRegion.Y, 4 * texture.Width * tempBitmap.Height);
                        tempBitmap.UnlockBits(resultBitmap_);

                        refreshTexture = true;
                    }
                }
            }

        }
    }

    SharpDX.Toolkit.Graphics.Texture2D cursorTexture = null;

    GCHandle cursorhandle;

    int cursorSizeX = 0;
    int cursorSizeY = 0;

    byte[] cursordata = null;

    SharpDX.Toolkit.Graphics.Texture2D ctexture = null;
    private void UpdateTexture()
    {
        //渲染主页面
        //render home
        if (refreshTexture == true)
        {
            lock (textureLock)
            {
                // The GPU texture is recreated only when the frame size changes. Otherwise, the
                // pinned pixels are uploaded into the existing one.
                if (ctexture == null || ctexture.Width != textureW || ctexture.Height != textureH)
                {
                    if (ctexture != null)
                    {
                        ctexture.Dispose();
                    }

                    ctexture = SharpDX.Toolkit.Graphics.Texture2D.New(GraphicsDevice,
                        new SharpDX.Direct3D11.Texture2DDescription()
                        {
                            Width = textureW,
                            Height = textureH,
                            ArraySize = 1,
                            BindFlags = SharpDX.Direct3D11.BindFlags.ShaderResource,
                            Usage = SharpDX.Direct3D11.ResourceUsage.Default,
                            CpuAccessFlags = SharpDX.Direct3D11.CpuAccessFlags.None,
                            Format = SharpDX.DXGI.Format.B8G8R8A8_UNorm,
                            MipLevels = 1,
                            OptionFlags = SharpDX.Direct3D11.ResourceOptionFlags.None,
                            SampleDescription = new SharpDX.DXGI.SampleDescription(1, 0)
                        });
                }

                ctexture.SetData(new SharpDX.DataPointer(gch.AddrOfPinnedObject(), data.Length));


                // The flag is cleared under the same lock the producers set it under, so a new
                // frame or strip raises it again for the next Draw.
                refreshTexture = false;
            }

        }


        bool cursorLoaded = false;


        if (CursorDirty == true)
        {
            // The flag is cleared before decoding, so a cursor image that fails to decode is not
            // retried every frame.
            CursorDirty = false;
            // An empty cursor payload hides the cursor instead of loading an image.
            if (CursorData.Length != 0)
            {
                lock (CursorLock)
                {
                    using (MemoryStream m = new MemoryStream(CursorData))
                    {
                        using (Bitmap cursorBitmap = (System.Drawing.Bitmap)Image.FromStream(m))
                        {
                            cursorSizeX = cursorBitmap.Width;
                            cursorSizeY = cursorBitmap.Height;
                            if (cursordata == null || cursorBitmap.Width * cursorBitmap.Height * 4 != cursordata.Length)
                            {
                                if (cursorhandle.IsAllocated)
                                {
                                    cursorhandle.Free();
                                }
                                cursordata = null;
                                cursordata = new byte[cursorBitmap.Width * cursorBitmap.Height * 4];
                                cursorhandle = GCHandle.Alloc(cursordata, GCHandleType.Pinned);
                            }
                            var result_ = cursorBitmap.LockBits(new System.Drawing.Rectangle(0, 0, cursorBitmap.Width, cursorBitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                            System.Runtime.InteropServices.Marshal.Copy(result_.Scan0, cursordata, 0, 4 * cursorBitmap.Width * cursorBitmap.Height);
                            cursorBitmap.UnlockBits(result_);
                            cursorLoaded = true;
                        }
                    }
                }

                if (cursorLoaded)
                {
                    if (cursorTexture == null || cursorTexture.Width != cursorSizeX || cursorTexture.Height != cursorSizeY)
                    {
                        if (cursorTexture != null)
                        {
                            cursorTexture.Dispose();
                        }

                        cursorTexture = SharpDX.Toolkit.Graphics.Texture2D.New(GraphicsDevice,
                            new SharpDX.Direct3D11.Texture2DDescription()
                            {
                                Width = cursorSizeX,
                                Height = cursorSizeY,
                                ArraySize = 1,
                                BindFlags = SharpDX.Direct3D11.BindFlags.ShaderResource,
                                Usage = SharpDX.Direct3D11.ResourceUsage.Default,
                                CpuAccessFlags = SharpDX.Direct3D11.CpuAccessFlags.None,
                                Format = SharpDX.DXGI.Format.B8G8R8A8_UNorm,
                                MipLevels = 1,
                                OptionFlags = SharpDX.Direct3D11.ResourceOptionFlags.None,
                                SampleDescription = new SharpDX.DXGI.SampleDescription(1, 0)
                            });
                    }
                    cursorTexture.SetData(new SharpDX.DataPointer(cursorhandle.AddrOfPinnedObject(), cursordata.Length));
                    // Showing the cursor is turned on only here. A mouse release or wheel turn
                    // turns it off until the next cursor image arrives.
                    enableShowCursor = true;
                }
            }
            else
            {
                enableShowCursor = false;
            }
        }

    }




    public override void Draw(SharpDX.Toolkit.GameTime gameTime)
    {
        GraphicsDevice.MainDevice.SetRenderTargets(GraphicsDevice.BackBuffer);
        GraphicsDevice.SetViewports(new SharpDX.ViewportF(0, 0, GraphicsDevice.BackBuffer.Width, GraphicsDevice.BackBuffer.Height));
        GraphicsDevice.Clear(SharpDX.Color.Black);

        UpdateTexture();

        // NonPremultiplied blending matches the straight alpha that Format32bppArgb pixels carry,
        // which the cursor relies on for its transparency.
        spriteBatch.Begin(
        SharpDX.Toolkit.Graphics.SpriteSortMode.Deferred,
        GraphicsDevice.BlendStates.NonPremultiplied,
        null,
        null,
        null,
        null
        );
        // With Deferred sorting, sprites are drawn in call order and the 0.9 layer depth below has
        // no effect. The frame goes first, then the cursor, and the camera overlay ends up on top.
        if (ctexture != null)
        {
            spriteBatch.Draw(ctexture, new SharpDX.RectangleF(0, 0,
                GraphicsDevice.BackBuffer.Width,
                GraphicsDevice.BackBuffer.Height), SharpDX.Color.White);
        }

        // 渲染 Cursor

        if (enableShowCursor && cursorTexture != null)
        {
            // The cursor image is centred horizontally on the mouse, and its bottom edge sits at
            // the mouse Y.
            spriteBatch.Draw(cursorTexture, new SharpDX.RectangleF((float)(MouseX - cursorSizeX / 2), (float)(MouseY - cursorSizeY), (float)cursorSizeX, (float)cursorSizeY), SharpDX.Color.White);
        }

        // ScaleX and ScaleY are static, so every renderer instance overwrites the same factors
        // each Draw.
        ScaleX = (float)GraphicsDevice.BackBuffer.Width / (float)1920;
        ScaleY = (float)GraphicsDevice.BackBuffer.Height / (float)1080;

        if (textureW != 0)
        {
            // This makes ScaleX equal BackBuffer.Width / textureW. A 1280-wide window over a
            // 1920-wide frame gives 0.667, so ContentRegion, given in frame pixels, maps to window
            // pixels. Before the first frame the factor stays BackBuffer.Width / 1920.
            ScaleX = ScaleX * (float)1920 / textureW;
        }
        if (textureH != 0)
        {
            ScaleY = ScaleY * (float)1080 / textureH;
        }



        int _x = ContentRegion.X;
        int _y = ContentRegion.Y;
        int _w = ContentRegion.Width;
        int _h = ContentRegion.Height;


        _x = (int)(_x * ScaleX);
        _w = (int)(_w * ScaleX);
        _y = (int)(_y * ScaleY);
        _h = (int)(_h * ScaleY);

        if (FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.VideoIsValid)
        {
            if (cas != null)
            {
                if (cas.LoadedTexture != null)
                {
                    // The camera overlay is drawn only while the stream's video is valid, a camera
                    // texture is loaded and the scaled region is not empty.
                    if (_w != 0 && _h != 0)
                    {
                        try
                        {
                            SharpDX.RectangleF re = new SharpDX.RectangleF((float)_x, (float)_y, (float)_w, (float)_h);
                            spriteBatch.Draw(cas.LoadedTexture, re, null, SharpDX.Color.White * 1.0f, 0.0f, new SharpDX.Vector2(0, 0), SharpDX.Toolkit.Graphics.SpriteEffects.None, 0.9f);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }
                    }

                }
            }
        }

        var opt = StreamSession.isStreaming;

        spriteBatch.End();
    }
}
