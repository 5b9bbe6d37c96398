using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using HelperClasses;
using Xunit;

namespace EasyConfConnect.Tests
{
    public class MiscClassesTests
    {
        [Fact]
        public void AHostResolvesToItsFavoredFamilyElseToItsFirstAddress()
        {
            Assert.Equal(AddressFamily.InterNetwork, "localhost".ToIPAddress().AddressFamily);
            Assert.Equal(IPAddress.IPv6Loopback, "::1".ToIPAddress());
            Assert.Equal(IPAddress.Loopback, "127.0.0.1".ToIPAddress(favorIpV6: true));
        }

        [Fact]
        public void APeerIsAddedWhenFirstHeardAndAgainOnlyWhenItsTextChanges()
        {
            var discovery = new NetworkDiscovery("Tests", 20310, 50);
            var heard = new List<string>();
            discovery.AddHostAddedHandler(host => { lock (heard) heard.Add(host.sourceText); });
            discovery.StartListening();
            SpinWait.SpinUntil(() => discovery.boundAddresses.Count > 0, 5000);

            using (var peer = new UdpClient())
            {
                foreach (string text in new[] { "INSTANCE NAME: \rRoom1\r", "INSTANCE NAME: \rRoom1\r", "INSTANCE NAME: \rRoom1\rSYSTEM NAME: A" })
                {
                    peer.Send(Encoding.UTF8.GetBytes(text), Encoding.UTF8.GetByteCount(text), new IPEndPoint(discovery.boundAddresses[0], 20310));
                    Thread.Sleep(300);
                }
            }
            discovery.Shutdown();
            Assert.Equal(2, heard.Count);
            Assert.Single(discovery.FindHosts("Room1"));
        }
    }
}
