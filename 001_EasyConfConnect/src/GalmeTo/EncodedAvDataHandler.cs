using System.Collections.Concurrent;
using System.Diagnostics;
using GlobalSharedDataLib.GalmeTo.Models;

namespace GalmeTo
{
    /// <summary>
    /// Passes what this client encodes on to the stream: the microphone's Opus frames through
    /// AudioEncodingEvent, and the H.264 frames queued with AddImageToQueue through
    /// VideoEncodingEvent, in order, from its own thread. A screen-share frame carries ID 63.
    /// </summary>
    public class EncodedAvDataHandler
    {
        public static event Action<PacketAndStamp> AudioEncodingEvent;
        public static event Action<PacketAndStamp> VideoEncodingEvent;

        private const byte ScreenShareVideoID = 63;

        /// <summary>
        /// True while the webcam is muted: its frames are dropped, screen-share frames still go.
        /// </summary>
        public bool Mute;

        private readonly BlockingCollection<PacketAndStamp> videoQueue = new BlockingCollection<PacketAndStamp>();
        private readonly Stopwatch clock = Stopwatch.StartNew();

        public EncodedAvDataHandler()
        {
            GlobalObjects._AudioInput?.AddEncodedHandler(OnEncodedAudio);

            Thread sender = new Thread(SendVideo);
            sender.IsBackground = true;
            sender.Start();
        }

        /// <summary>
        /// The stamp is the milliseconds since this handler was made.
        /// </summary>
        private void OnEncodedAudio(byte[] data)
        {
            AudioEncodingEvent?.Invoke(new PacketAndStamp(data, (uint)clock.ElapsedMilliseconds));
        }

        public void AddImageToQueue(byte[] frame, uint stamp, bool screenShare)
        {
            if (Mute && !screenShare)
                return;

            videoQueue.Add(new PacketAndStamp(frame, stamp, screenShare ? ScreenShareVideoID : (byte)0));
        }

        private void SendVideo()
        {
            foreach (PacketAndStamp packet in videoQueue.GetConsumingEnumerable())
            {
                if (EasyConfConnectLibV2.Net.Models.GlobalObjects.ForceClosing)
                    return;

                try
                {
                    VideoEncodingEvent?.Invoke(packet);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }
    }
}
