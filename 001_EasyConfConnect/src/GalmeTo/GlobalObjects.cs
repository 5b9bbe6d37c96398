using EasyConfConnect;
using GlobalSharedDataLib.GalmeTo.Models;
using LibGlobalObjects = EasyConfConnectLibV2.Net.Models.GlobalObjects;

namespace GalmeTo
{
    /// <summary>
    /// The program's global state: the app controller, the log, the stored settings and what the
    /// screens share. The library's own state (settings, closing flag, paths) stays in
    /// EasyConfConnectLibV2.Net.Models.GlobalObjects.
    /// </summary>
    public static partial class GlobalObjects
    {
        private const string SettingsName = "EasyConfConnect";

        private static readonly EasyConfConnect.LoadStoreSettings settingsStore = new EasyConfConnect.LoadStoreSettings(SettingsName, SettingsName);

        public static AppUtilities utils;
        public static FormEasyConfConnect mainDisplay;
        /// <summary>
        /// Names of the audio channels as the server sends them; the floor first.
        /// </summary>
        public static string[] ChannelNames = new string[0];
        /// <summary>
        /// True while the server allows this participant to share the screen.
        /// </summary>
        public static bool MayShare;
        /// <summary>
        /// True while a dialog asked for by the server is open; the next one waits.
        /// </summary>
        public static bool DialogBusy;
        public static DateTime UIbusyNoMouseAlowedStamp = DateTime.MinValue;
        /// <summary>
        /// Unread chat messages, shown on the chat badge.
        /// </summary>
        public static int ChatNotificationCount;

        /// <summary>
        /// Seconds since the program started; cached images are stamped with it when used.
        /// </summary>
        public static long EverySecondTimeStamp => startTime.ElapsedMilliseconds / 1000;

        private static readonly System.Diagnostics.Stopwatch startTime = System.Diagnostics.Stopwatch.StartNew();

        /// <summary>
        /// Reads the stored settings from the registry; without stored settings the defaults
        /// stay.
        /// </summary>
        public static void LoadSettings()
        {
            TopSettings stored = settingsStore.LoadSettingsFromRegistry<TopSettings>();
            if (stored != null)
            {
                LibGlobalObjects.topSettings = stored;
            }
        }

        public static void SaveSettings()
        {
            settingsStore.SaveSettingsRegistry(LibGlobalObjects.topSettings);
        }
    }
}
