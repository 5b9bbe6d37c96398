// Stand-in for SharpDX.Toolkit.Graphics.SpriteBatch, not the real library; only the members that
// EasyConfConnect calls. The toolkit's sprite shaders are not part of this stand-in, so Draw throws.
using System;
using SharpDX.Direct3D11;

namespace SharpDX.Toolkit.Graphics
{
    public enum SpriteSortMode
    {
        Deferred
    }

    public enum SpriteEffects
    {
        None
    }

    public class SpriteBatch : IDisposable
    {
        public SpriteBatch(GraphicsDevice graphicsDevice, int batchCapacity)
        {
        }

        public void Begin(SpriteSortMode sortMode, BlendState blendState, SamplerState samplerState = null,
            DepthStencilState depthStencilState = null, RasterizerState rasterizerState = null, Effect effect = null)
        {
        }

        public void Draw(ShaderResourceView texture, RectangleF destinationRectangle, Color color) =>
            throw new NotSupportedException("SharpDX.Toolkit stand-in: sprites are not drawn.");

        public void Draw(ShaderResourceView texture, RectangleF destinationRectangle, Rectangle? sourceRectangle, Color color,
            float rotation, Vector2 origin, SpriteEffects effects, float layerDepth) =>
            throw new NotSupportedException("SharpDX.Toolkit stand-in: sprites are not drawn.");

        public void End()
        {
        }

        public void Dispose()
        {
        }
    }
}
