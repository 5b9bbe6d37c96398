using System;
using EasyConfConnectLibV2;
using GlobalSharedDataLib.GalmeTo.Models;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using Xunit;

namespace EasyConfConnect.Tests
{
    public class ConnectLibOfflineTests
    {
        [Fact]
        public void AnEmptyOrUnreadableHashRefusesWithSwapFail()
        {
            var lib = new EasyConfConnectLib(ClientDeviceApp.Windows, new TopSettings());
            Assert.Equal(RejectedReason.SwapFail, lib.RejectedReason);
            RejectedReason? raised = null;
            lib.OnRejectedReasonChange += r => raised = r;

            lib.Connect("");
            Assert.False(lib.IsConnected);
            Assert.Equal(RejectedReason.SwapFail, raised);

            lib.Connect("@@@");
            Assert.False(lib.IsConnected);
        }

        [Fact]
        public void MeetingActionsNeedAConnection()
        {
            var lib = new EasyConfConnectLib(ClientDeviceApp.Windows, new TopSettings());
            Assert.Throws<NullReferenceException>(() => lib.CastVote(1));
            Assert.Throws<NullReferenceException>(() => lib.RequestMicrophone());
            Assert.Throws<InvalidOperationException>(() => lib.RequestScreenShare());
            lib.SendAudioPacket(1, new byte[] { 1 });
        }
    }
}
