using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using ConferenceServer;
using EasyConfConnectLibV2.Net.Models;
using GlobalSharedDataLib.GalmeTo.Models;
using Xunit;

namespace EasyConfConnect.Tests
{
    /// <summary>
    /// The stand-in conference server as the tests start it, on a free loopback port, and the
    /// polling the tests wait with.
    /// </summary>
    internal static class StandIn
    {
        /// <summary>
        /// Starts the stand-in with the meeting in dataFolder (null: stubs/ConferenceServer's, beside
        /// the tests); its certificate is trusted as 001 does once the user accepts it.
        /// </summary>
        internal static StandInServer Start(out int port, string dataFolder = null)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new StandInServer(port, dataFolder);
            server.Start();
            Trust(server);
            return server;
        }

        /// <summary>
        /// Trusts the stand-in's certificate once in the settings of this moment, as 001 does once
        /// the user accepts it: a test that takes it out again then meets the prompt.
        /// </summary>
        internal static void Trust(StandInServer server)
        {
            List<string> trusted = GlobalObjects.topSettings.applicationSettings.AudioSettings;
            if (!trusted.Contains(server.Certificate.Thumbprint))
            {
                trusted.Add(server.Certificate.Thumbprint);
            }
        }

        /// <summary>
        /// The account of a participant of the stand-in's meeting.
        /// </summary>
        internal static HomeUserAccountData Account(StandInServer server, int port, string firstName)
        {
            return new HomeUserAccountData
            {
                ServerAddress = "127.0.0.1",
                ServerPort = port,
                HostRoomGuid = server.Data.HostRoomGuid,
                RemoteAuthenticationID = server.Data.Participants.Single(p => p.FirstName == firstName).RemoteAuthenticationID
            };
        }

        /// <summary>
        /// Polls until the condition holds, handling the window messages of this thread meanwhile.
        /// The client's threads change what it reads, so a read that fails is tried again.
        /// </summary>
        internal static void WaitFor(Func<bool> condition, string what, int seconds = 10)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                try
                {
                    if (condition())
                    {
                        return;
                    }
                }
                catch (Exception)
                {
                }
                Assert.True(DateTime.UtcNow < end, "Timed out waiting for: " + what);
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }
    }
}
