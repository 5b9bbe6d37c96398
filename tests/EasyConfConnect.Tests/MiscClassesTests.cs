using System.Net;
using System.Net.Sockets;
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
    }
}
