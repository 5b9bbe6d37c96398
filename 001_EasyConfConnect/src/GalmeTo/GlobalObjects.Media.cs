using EasyConfConnect;
using NameSpaceMeetingPresenter;

namespace GalmeTo
{
    /// <summary>
    /// The audio and video devices the program shares.
    /// </summary>
    public static partial class GlobalObjects
    {
        /// <summary>
        /// The player of the meeting's audio, with the microphone attached.
        /// </summary>
        public static AudioStreamPlayer _NORRIRAAudio;
        /// <summary>
        /// The player of the interpretation channel.
        /// </summary>
        public static AudioStreamPlayer _NORRIRAAudioInt;
        public static MicrophoneCapture _AudioInput;
        /// <summary>
        /// The six video slots: 0 the local camera, 1 to 5 the decoded remote channels.
        /// </summary>
        public static CamerasHome[] StreamCameras = new CamerasHome[6];
        /// <summary>
        /// The echo test window, made on first use and kept.
        /// </summary>
        public static EchoTestForm EchoTest;
    }
}
