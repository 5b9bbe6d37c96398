// Stand-in for SharpDX.Toolkit.Graphics.Texture2D, not the real library; only the members that
// EasyConfConnect calls: a real SharpDX Direct3D 11 texture with upload, read-back and views.
using System;
using System.Runtime.InteropServices;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SharpDX.Toolkit.Graphics
{
    public class Texture2D : IDisposable
    {
        private readonly GraphicsDevice device;
        private readonly SharpDX.Direct3D11.Texture2D texture;
        private ShaderResourceView shaderResourceView;

        private Texture2D(GraphicsDevice device, SharpDX.Direct3D11.Texture2D texture)
        {
            this.device = device;
            this.texture = texture;
            Description = texture.Description;
        }

        public static Texture2D New(GraphicsDevice device, Texture2DDescription description) =>
            new Texture2D(device, new SharpDX.Direct3D11.Texture2D(device, description));

        /// <summary>Wraps an existing texture; disposing the wrapper disposes it too.</summary>
        public static Texture2D New(GraphicsDevice device, SharpDX.Direct3D11.Texture2D texture) =>
            new Texture2D(device, texture);

        public Texture2DDescription Description { get; }
        public int Width => Description.Width;
        public int Height => Description.Height;

        private int RowBytes => Width * FormatHelper.SizeOfInBytes(Description.Format);

        /// <summary>Uploads tightly packed rows (Width * pixel size bytes each) to the top mip level.</summary>
        public void SetData(DataPointer data)
        {
            device.Context.UpdateSubresource(new DataBox(data.Pointer, RowBytes, 0), texture, 0);
        }

        /// <summary>Reads the top mip level back into data as tightly packed rows.</summary>
        public void GetData(byte[] data)
        {
            Texture2DDescription staging = Description;
            staging.BindFlags = BindFlags.None;
            staging.CpuAccessFlags = CpuAccessFlags.Read;
            staging.Usage = ResourceUsage.Staging;
            staging.OptionFlags = ResourceOptionFlags.None;
            using (var copy = new SharpDX.Direct3D11.Texture2D(device, staging))
            {
                device.Context.CopyResource(texture, copy);
                DataBox box = device.Context.MapSubresource(copy, 0, MapMode.Read, SharpDX.Direct3D11.MapFlags.None);
                try
                {
                    for (int y = 0; y < Height; y++)
                        Marshal.Copy(box.DataPointer + y * box.RowPitch, data, y * RowBytes, RowBytes);
                }
                finally
                {
                    device.Context.UnmapSubresource(copy, 0);
                }
            }
        }

        public static implicit operator SharpDX.Direct3D11.Resource(Texture2D t) => t?.texture;

        public static implicit operator ShaderResourceView(Texture2D t)
        {
            if (t == null)
                return null;
            return t.shaderResourceView ?? (t.shaderResourceView = new ShaderResourceView(t.device, t.texture));
        }

        public void Dispose()
        {
            shaderResourceView?.Dispose();
            texture.Dispose();
        }
    }
}
