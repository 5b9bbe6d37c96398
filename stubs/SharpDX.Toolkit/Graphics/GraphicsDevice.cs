// Stand-in for SharpDX.Toolkit.Graphics.GraphicsDevice, not the real library; only the members
// that EasyConfConnect calls, each passed to the real SharpDX Direct3D 11 device it wraps.
using System;
using SharpDX.Direct3D11;

namespace SharpDX.Toolkit.Graphics
{
    public class GraphicsDevice
    {
        private readonly SharpDX.Direct3D11.Device device;
        private RenderTargetView renderTarget;

        private GraphicsDevice(SharpDX.Direct3D11.Device device)
        {
            this.device = device ?? throw new ArgumentNullException(nameof(device));
            BlendStates = new BlendStateCollection(device);
            Quad = new PrimitiveQuad();
        }

        public static GraphicsDevice New(SharpDX.Direct3D11.Device device) => new GraphicsDevice(device);

        public static implicit operator SharpDX.Direct3D11.Device(GraphicsDevice graphicsDevice) => graphicsDevice.device;

        internal DeviceContext Context => device.ImmediateContext;

        /// <summary>The device that owns the immediate context: this one.</summary>
        public GraphicsDevice MainDevice => this;

        /// <summary>The window's back buffer, for a device that draws into a window.</summary>
        public RenderTarget2D BackBuffer { get; internal set; }

        public BlendStateCollection BlendStates { get; }

        public PrimitiveQuad Quad { get; }

        public void SetRenderTargets(RenderTargetView target)
        {
            renderTarget = target;
            Context.OutputMerger.SetRenderTargets(target);
        }

        public void SetViewports(ViewportF viewport) => Context.Rasterizer.SetViewport(viewport);

        /// <summary>Clears the render target last set, else the back buffer.</summary>
        public void Clear(Color color) => Clear(renderTarget ?? BackBuffer, color);

        public void Clear(RenderTargetView target, Color color) => Context.ClearRenderTargetView(target, color);
    }

    /// <summary>A texture drawn into, with the view that binds it as a render target.</summary>
    public class RenderTarget2D
    {
        private readonly RenderTargetView view;

        internal RenderTarget2D(SharpDX.Direct3D11.Device device, SharpDX.Direct3D11.Texture2D texture)
        {
            view = new RenderTargetView(device, texture);
            Width = texture.Description.Width;
            Height = texture.Description.Height;
        }

        public int Width { get; }
        public int Height { get; }

        public static implicit operator RenderTargetView(RenderTarget2D target) => target?.view;
    }

    public class BlendStateCollection
    {
        private readonly SharpDX.Direct3D11.Device device;
        private BlendState nonPremultiplied;

        internal BlendStateCollection(SharpDX.Direct3D11.Device device)
        {
            this.device = device;
        }

        /// <summary>Blends colour by its own alpha (straight alpha): src * a + dst * (1 - a).</summary>
        public BlendState NonPremultiplied
        {
            get
            {
                if (nonPremultiplied == null)
                {
                    var description = BlendStateDescription.Default();
                    description.RenderTarget[0].IsBlendEnabled = true;
                    description.RenderTarget[0].SourceBlend = BlendOption.SourceAlpha;
                    description.RenderTarget[0].DestinationBlend = BlendOption.InverseSourceAlpha;
                    description.RenderTarget[0].SourceAlphaBlend = BlendOption.SourceAlpha;
                    description.RenderTarget[0].DestinationAlphaBlend = BlendOption.InverseSourceAlpha;
                    nonPremultiplied = new BlendState(device, description);
                }
                return nonPremultiplied;
            }
        }
    }

    /// <summary>
    /// A full-target quad drawn with an Effect. The toolkit's effect runtime is not part of this
    /// stand-in, so drawing throws.
    /// </summary>
    public class PrimitiveQuad
    {
        internal PrimitiveQuad()
        {
        }

        public void Draw(Effect effect, bool fullScreenTriangle)
        {
            throw new NotSupportedException("SharpDX.Toolkit stand-in: effects are not drawn.");
        }
    }
}
