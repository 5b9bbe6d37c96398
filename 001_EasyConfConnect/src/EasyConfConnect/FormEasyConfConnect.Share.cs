using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using GraphicsDevice = SharpDX.Toolkit.Graphics.GraphicsDevice;

namespace EasyConfConnect
{
    /// <summary>
    /// Screen sharing: the sources the share picker offers, the one being shared, and the device
    /// and resources the display captures use.
    /// </summary>
    public partial class FormEasyConfConnect
    {
        /// <summary>
        /// The source being shared with the meeting, or null.
        /// </summary>
        internal CameraSource renderHook = null;

        /// <summary>
        /// The window captures the share picker offers.
        /// </summary>
        internal List<CameraSource> renderHooks = new List<CameraSource>();

        /// <summary>
        /// The display captures the share picker offers.
        /// </summary>
        internal List<CameraSource> pendingHooks = new List<CameraSource>();

        private GraphicsDevice graphicsDevice;

        /// <summary>
        /// The share picker, open while a screen share is requested; closing it withdraws the
        /// request.
        /// </summary>
        private ScreenGridForm screenGrid;

        internal void ShowScreenGrid()
        {
            if (screenGrid == null || screenGrid.IsDisposed)
            {
                screenGrid = new ScreenGridForm();
                screenGrid.StartWatcher();
            }
            screenGrid.Show(mainDisplayView);
        }

        /// <summary>
        /// The Direct3D 11 device the display captures draw with, opened on the default adapter
        /// when first asked for. Where Direct3D 11 is missing (as on Linux) opening it throws.
        /// </summary>
        internal GraphicsDevice GraphicsDevice
        {
            get
            {
                if (graphicsDevice == null)
                {
                    graphicsDevice = GraphicsDevice.New(new SharpDX.Direct3D11.Device(DriverType.Hardware, DeviceCreationFlags.BgraSupport));
                }
                return graphicsDevice;
            }
        }

        /// <summary>
        /// One of the program's embedded resources, as stored: the shaders stay encrypted and
        /// compressed for the caller to open. A missing resource has no stream, so reading it
        /// throws.
        /// </summary>
        internal byte[] ReadResource(string name)
        {
            using (Stream stream = typeof(FormEasyConfConnect).Assembly.GetManifestResourceStream(name))
            using (MemoryStream bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }
    }
}
