using GlobalSharedDataLib.GalmeTo.Models;

namespace EasyConfConnectLibV2.Net.Models
{
    /// <summary>
    /// The library's process-wide state.
    /// </summary>
    public static class GlobalObjects
    {
        public static TopSettings topSettings = new TopSettings();
        /// <summary>
        /// Set when the program closes; every connection and worker thread ends on it.
        /// </summary>
        public static bool ForceClosing;
        public static string ApplicationRootPath = "";
        /// <summary>
        /// An invitation hash given at start, or "".
        /// </summary>
        public static string StartUpHash = "";
        public static StreamSettings streamSettingsHome = new StreamSettings();
    }

    /// <summary>
    /// The size of the video this client sends.
    /// </summary>
    public class StreamSettings
    {
        public int Width;
        public int Height;
    }
}
