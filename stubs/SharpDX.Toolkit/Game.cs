// Stand-in for SharpDX.Toolkit's game classes, not the real library; only the members that
// EasyConfConnect calls. There is no game loop: nothing here calls LoadContent or Draw.
using System.Drawing;
using System.Windows.Forms;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.Toolkit.Graphics;
using SharpDX.Windows;

namespace SharpDX.Toolkit
{
    public class Game
    {
        public bool IsMouseVisible { get; set; }
    }

    public class GameTime
    {
    }

    /// <summary>The window a renderer draws into: a control, or null for a new RenderForm.</summary>
    public class GameContext
    {
        public GameContext(object control, int requestedWidth, int requestedHeight)
        {
            Control = control;
            RequestedWidth = requestedWidth;
            RequestedHeight = requestedHeight;
        }

        public object Control { get; }
        public int RequestedWidth { get; }
        public int RequestedHeight { get; }
    }

    public class GameWindow
    {
        internal GameWindow(Form form)
        {
            NativeWindow = form;
        }

        public object NativeWindow { get; }

        public bool AllowUserResizing
        {
            get => ((Form)NativeWindow).FormBorderStyle == FormBorderStyle.Sizable;
            set => ((Form)NativeWindow).FormBorderStyle = value ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle;
        }
    }

    /// <summary>
    /// A second window with its own Direct3D 11 device and swap chain. The device is opened in the
    /// constructor; where Direct3D 11 is missing (no d3d11.dll, as on Linux) SharpDX throws there.
    /// </summary>
    public class GameWindowRenderer
    {
        public GameWindowRenderer(Game game, GameContext gameContext)
        {
            Game = game;
            Form form = gameContext.Control as Form ?? new RenderForm();
            if (gameContext.RequestedWidth > 0 && gameContext.RequestedHeight > 0)
                form.ClientSize = new Size(gameContext.RequestedWidth, gameContext.RequestedHeight);
            Window = new GameWindow(form);

            var description = new SwapChainDescription
            {
                BufferCount = 1,
                ModeDescription = new ModeDescription(form.ClientSize.Width, form.ClientSize.Height, new Rational(60, 1), Format.B8G8R8A8_UNorm),
                IsWindowed = true,
                OutputHandle = form.Handle,
                SampleDescription = new SampleDescription(1, 0),
                SwapEffect = SwapEffect.Discard,
                Usage = Usage.RenderTargetOutput
            };
            SharpDX.Direct3D11.Device.CreateWithSwapChain(DriverType.Hardware, DeviceCreationFlags.BgraSupport, description, out var device, out SwapChain swapChain);
            GraphicsDevice = GraphicsDevice.New(device);
            GraphicsDevice.BackBuffer = new RenderTarget2D(device, swapChain.GetBackBuffer<SharpDX.Direct3D11.Texture2D>(0));
        }

        public Game Game { get; }
        public GameWindow Window { get; }
        public GraphicsDevice GraphicsDevice { get; }
        public bool Visible { get; set; }

        protected virtual void LoadContent()
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }
    }
}
