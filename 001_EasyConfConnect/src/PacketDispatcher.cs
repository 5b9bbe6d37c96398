using EasyConfConnect;

/// <summary>
/// Hands a capture's encoded H.264 frames to the meeting connection.
/// </summary>
internal sealed class PacketDispatcher
{
    /// <summary>
    /// Sends one encoded frame; a screen-share frame goes on the fixed screen-share channel.
    /// </summary>
    internal void SendEchoPacket(byte[] frame, uint stamp, bool screenshare)
    {
        FormEasyConfConnect.MainLiveAudioVideoStream.SendVideoPacket(stamp, frame, screenshare);
    }
}
