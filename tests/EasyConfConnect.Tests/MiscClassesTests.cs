using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GalmeTo;
using GlobalSharedDataLib.Net.Utilities;
using HelperClasses;
using NameSpaceSynopticEditor;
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

        [Fact]
        public void AQueuedReadTakesAllItAsksForInOrderOrNothing()
        {
            var queue = new QueueMemoryStream<byte>();
            queue.Write(new byte[] { 1, 2, 3 }, 0, 3);
            queue.Write(new byte[] { 4, 5 }, 0, 2);
            var buffer = new byte[6];
            Assert.Equal(0, queue.Read(buffer, 0, 6));
            Assert.Equal(4, queue.Read(buffer, 0, 4));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0, 0 }, buffer);
            Assert.Equal(1, queue.Length);
        }

        [Fact]
        public void ALinkGivesItsHashBeforeItsClientIdAndOtherTextIsNoLink()
        {
            Assert.True(AppLinkClass.ParseQrcodeOrURL("norrira://join?clientid=C1&hash=H1", out string hash));
            Assert.Equal("H1", hash);
            Assert.True(AppLinkClass.ParseQrcodeOrURL("https://example.org/?clientid=C1", out hash));
            Assert.Equal("C1", hash);
            Assert.False(AppLinkClass.ParseQrcodeOrURL("H2", out hash));
            Assert.Equal("H2", hash);
        }

        [Fact]
        public void TheControllerSettingsKeepTheServerAddressInXml()
        {
            var settings = new SettingsRC { PreferredServerAddress = IPAddress.Parse("10.1.2.3") };
            var copy = Serialization.DeserializeObject<SettingsRC>(Serialization.SerializeObject(settings));
            Assert.Equal(settings.PreferredServerAddress, copy.PreferredServerAddress);
        }

        [Fact]
        public void ASizeIsDrawnOnceAndTheEleventhSizeDropsTheFirst()
        {
            var sizes = new ImageMipmappingDrawGDI(new Bitmap(4, 4));
            Image first = sizes.GetImage(1, 1);
            Assert.Same(first, sizes.GetImage(1, 1));
            for (int size = 2; size <= 11; size++)
                sizes.GetImage(size, size);
            Assert.NotSame(first, sizes.GetImage(1, 1));
        }

        [Fact]
        public void ARangeCompareLooksAtLengthItemsFromTheOffset()
        {
            Assert.False(new[] { 1, 2, 3, 4 }.ArraysEqualInRange(new[] { 1, 2, 9, 9 }, 2, 2));
            Assert.True(new[] { 1, 2, 3, 4 }.ArraysEqualInRange(new[] { 9, 9, 3, 4 }, 2, 2));
        }
    }
}
