using System;
using System.Text;
using GalmeTo;
using GlobalSharedDataLib.GalmeTo.Models;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using GlobalSharedDataLib.Net.Encryption;
using GlobalSharedDataLib.Net.Utilities;
using Xunit;

namespace EasyConfConnect.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void ChartRoundTripsInEachModeAndModesUseDifferentKeys()
        {
            byte[] data = Encoding.UTF8.GetBytes(new string('a', 500) + "EasyConf");
            for (byte mode = 0; mode < 4; mode++)
            {
                Assert.Equal(data, Chart.Instance.DeCryptDecrompress(Chart.Instance.EncryptCompress(data, mode), mode));
                Assert.Equal(data, Chart.Instance.DeCrypt(Chart.Instance.Encrypt(data, mode), mode));
            }
            Assert.Equal(data, Chart.Instance.Decompress(Chart.Instance.Compress(data)));
            Assert.True(Chart.Instance.Compress(data).Length < data.Length);
            byte[] encrypted = Chart.Instance.EncryptCompress(data, 1);
            Assert.NotEqual(encrypted, Chart.Instance.EncryptCompress(data, 1));
            Assert.ThrowsAny<Exception>(() => Chart.Instance.DeCryptDecrompress(encrypted, 2));
        }

        [Fact]
        public void IdentifyClassTravelsAsUtf16Xml()
        {
            var identity = new IdentifyClass { Approved = true, reason = RejectedReason.ClientInWaitingQueue, HostRoomGuid = Guid.NewGuid() };
            identity.participant.ParticipantData.FirstName = "Ada";
            identity.initialMeetingConditions.requestList.Add(identity.HostRoomGuid);
            identity.initialMeetingConditions.meeting.Participants.ParticipantContainer.Add(identity.participant);

            byte[] bytes = Serialization.SerializeObject(identity);
            Assert.StartsWith("<?xml", Encoding.Unicode.GetString(bytes));

            var copy = Serialization.DeserializeObject<IdentifyClass>(Encoding.Unicode.GetString(bytes));
            Assert.True(copy.Approved);
            Assert.Equal(RejectedReason.ClientInWaitingQueue, copy.reason);
            Assert.Equal("Ada", copy.initialMeetingConditions.meeting.Participants.ParticipantContainer[0].ParticipantData.FirstName);
            Assert.Equal(identity.HostRoomGuid, copy.initialMeetingConditions.requestList[0]);
        }

        [Fact]
        public void FramesCarryTheMarkerCommandLengthAndMediaHeader()
        {
            byte[] frame = Packetization.GenerateHeaderAndRawDataTCP(new byte[] { 9, 8, 7 }, enumMviStreamingTCP.mvi_STC_Identity);
            Assert.Equal(new byte[] { 0xFF, 0xFE, 0xFD, (byte)enumMviStreamingTCP.mvi_STC_Identity, 3, 0, 0, 0, 9, 8, 7 }, frame);
            Assert.Equal(Packetization.GenerateHeaderTCP(0, enumMviStreamingTCP.ConnectHandshakeRequest), Packetization.GenerateHeaderAndRawDataTCP(new byte[0], enumMviStreamingTCP.ConnectHandshakeRequest));

            byte[] media = Packetization.GenerateHeaderAndRawDataUDP(new byte[] { 1, 2 }, 5, 0x12345, enumMviStreamingUDP.UDP_RawVideoStream);
            Assert.Equal(5, media[0]);
            Assert.Equal(enumMviStreamingUDP.UDP_RawVideoStream, (enumMviStreamingUDP)media[1]);
            Assert.Equal(0x2345, BitConverter.ToUInt16(media, 5));
            Assert.Equal(new byte[] { 1, 2 }, new[] { media[8], media[9] });
        }

        [Fact]
        public void InvitationHashIsTheInvitationFileInBase64()
        {
            var account = new HomeUserAccountData { ServerAddress = "127.0.0.1", ServerPort = 4321, HostRoomGuid = Guid.NewGuid() };
            byte[] file = Chart.Instance.EncryptCompress(Serialization.SerializeObject(account), 2);

            HomeUserAccountData read = HomeUserAccountData.FromHASH(Convert.ToBase64String(file));
            Assert.Equal(4321, read.ServerPort);
            Assert.Equal(account.HostRoomGuid, read.HostRoomGuid);
            Assert.Null(HomeUserAccountData.FromHASH("not an invitation"));
        }
    }
}
