/*
 * Renders the current camera texture from CamerasHome stretched over a resizable SharpDX Toolkit
 * window. LoadContent creates the sprite batch and configures the native form, and closing the
 * form disposes the batch and then raises windowClosed. Each Draw clears to black and draws the
 * texture only when the main live stream reports valid video and the camera data holds a loaded
 * texture marked valid.
 */
using System;
using System.Windows.Forms;
using SharpDX;
using SharpDX.Toolkit;
using SharpDX.Toolkit.Graphics;
using SharpDX.Direct3D11;
using EasyConfConnect;
using EasyConfConnectLibV2;
using NameSpaceMeetingPresenter;
using Color = SharpDX.Color;
using RectangleF = SharpDX.RectangleF;

public sealed class CameraVideoWindow : GameWindowRenderer
{
    SpriteBatch spriteBatch;
    string title;

    internal Form renderForm;
    CamerasHome cameraData;

    private event EventHandler windowClosed;

    public CameraVideoWindow(Game game, string windowTitle, CamerasHome cameraData) : base(game, new GameContext(null, 0, 0))
    {
        title = windowTitle;
        this.cameraData = cameraData;
        Visible = true;
    }

    internal void AddWindowClosed(EventHandler handler)
    {
        windowClosed += handler;
    }

    internal void RemoveWindowClosed(EventHandler handler)
    {
        windowClosed -= handler;
    }

    protected override void LoadContent()
    {
        spriteBatch = new SpriteBatch(GraphicsDevice, 2048);
        Window.AllowUserResizing = true;
        // The cast expects the toolkit's native window to be a RenderForm; any other window type
        // throws InvalidCastException here.
        renderForm = (SharpDX.Windows.RenderForm)Window.NativeWindow;
        renderForm.Text = title;
        // The window uses the icon of the running executable.
        renderForm.Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath);

        renderForm.FormClosed += OnFormClosed;
    }

    private void OnFormClosed(object sender, FormClosedEventArgs e)
    {
        spriteBatch.Dispose();
        windowClosed?.Invoke(sender, e);
    }

    public override void Draw(GameTime gameTime)
    {
        GraphicsDevice.Clear(Color.Black);
        // NonPremultiplied blending matches textures with straight, non-premultiplied alpha.
        spriteBatch.Begin(SpriteSortMode.Deferred, GraphicsDevice.BlendStates.NonPremultiplied);

        if (FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.VideoIsValid)
        {
            if (cameraData != null)
            {
                if (cameraData.LoadedTexture != null && cameraData.VideoDataValid)
                {
                    try { 
                        // The destination equals the back buffer size, so the texture fills the
                        // window whatever its aspect ratio; a 1280x720 buffer gives the rectangle
                        // (0,0,1280,720).
                        RectangleF bd = new RectangleF(0, 0, GraphicsDevice.BackBuffer.Width, GraphicsDevice.BackBuffer.Height);
                       spriteBatch.Draw((ShaderResourceView)cameraData.LoadedTexture, bd, null, Color.White * 1f, 0, new SharpDX.Vector2(0, 0), SpriteEffects.None, 0.9f);
                    } catch(Exception ex) {  
                        Console.WriteLine(ex.Message);
                    }
                }
            }
        }
        spriteBatch.End();
    }
}
