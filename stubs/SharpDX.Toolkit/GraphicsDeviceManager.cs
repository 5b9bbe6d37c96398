// Stand-in for SharpDX.Toolkit's GraphicsDeviceManager, not the real library; only the members
// that EasyConfConnect calls. With no game loop it never searches for devices itself.
using System.Collections.Generic;
using SharpDX.DXGI;

namespace SharpDX.Toolkit
{
    public class GraphicsDeviceManager
    {
        public GraphicsDeviceManager(Game game)
        {
        }

        /// <summary>Orders the candidate devices, best first; this base keeps the order given.</summary>
        protected virtual void RankDevices(List<GraphicsDeviceInformation> foundDevices)
        {
        }
    }

    /// <summary>A candidate device: the adapter it would run on.</summary>
    public class GraphicsDeviceInformation
    {
        public Adapter Adapter { get; set; }
    }
}
