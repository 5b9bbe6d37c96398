using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GalmeTo;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using GlobalSharedDataLib.Net.Encryption;
using GlobalSharedDataLib.Net.Utilities;
using Xunit;

namespace EasyConfConnect.Tests
{
    public class ServerConnectionTests
    {
        private static byte[] Read(NetworkStream stream, int count)
        {
            var data = new byte[count];
            for (int done = 0; done < count; )
                done += stream.Read(data, done, count - done);
            return data;
        }

        [Fact]
        public void TheVideoServerConnectionIdentifiesItselfAndReportsALiveStart()
        {
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            var connection = new ServerConnection2 { Port = ((IPEndPoint)server.LocalEndpoint).Port };
            var live = new ManualResetEventSlim();
            connection.AddLiveStarted(live.Set);
            connection.Start();
            using (TcpClient peer = server.AcceptTcpClient())
            {
                NetworkStream stream = peer.GetStream();
                byte[] header = Read(stream, 12);
                Assert.Equal(EnumServerCommandType.MUIP_CLIENT_INFO, (EnumServerCommandType)BitConverter.ToInt32(header, 0));
                byte[] info = Chart.Instance.DeCryptDecrompress(Read(stream, BitConverter.ToInt32(header, 8)), 0);
                Assert.Equal(ApiClientSlaveType.MUI_PRESENTER, Serialization.DeserializeObject<ClientInfo>(info).SlaveType);

                header = Read(stream, 12);
                Assert.Equal(EnumServerCommandType.WELCOME, (EnumServerCommandType)BitConverter.ToInt32(header, 0));
                string welcome = Encoding.UTF8.GetString(Read(stream, BitConverter.ToInt32(header, 8)));
                Assert.EndsWith("Controller" + GlobalObjects.CurrentController.Name, welcome);

                stream.Write(BitConverter.GetBytes((int)EnumServerCommandType.RECORDING_START), 0, 4);
                stream.Write(new byte[8], 0, 8);
                Assert.True(live.Wait(5000));
                Assert.Equal(ApiThreadConnectionStatus.Connected, connection.ConnectionStatus);
            }
            connection.Stop();
            server.Stop();
        }
    }
}
