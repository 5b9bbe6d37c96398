using System.Collections.Generic;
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
        /// <summary>
        /// The interface languages, the chosen one, and its texts by identifier.
        /// </summary>
        public static List<LanguageClass> Languages = new List<LanguageClass>();
        public static string LanguageName = "";
        public static Dictionary<string, string> Language2 = new Dictionary<string, string>();
        /// <summary>
        /// The interpretation channels besides the floor (channel 0): EasyConfConnectLib's audio
        /// channels 1 to 5.
        /// </summary>
        public static int AmountOfTranslationChannels = 5;
        /// <summary>
        /// Set on a machine too slow for echo suppression and the microphone meter.
        /// </summary>
        public static bool IsSlowMachine;
        public static ClientIdentify identify = new ClientIdentify();
        /// <summary>
        /// The folder of the load test's account and video files (StreamTestForm); "" for none.
        /// </summary>
        public static string ManualTestPath = "";
    }

    /// <summary>
    /// What the meeting tells this client about the stream it sends.
    /// </summary>
    public class ClientIdentify
    {
        public HomeStreamInfo homeStreamInfo = new HomeStreamInfo();
    }

    public class HomeStreamInfo
    {
        public GlobalSharedDataLib.GalmeTo.Models.Enums.EasyConfConnectSupportedResolutions clientResolution;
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
