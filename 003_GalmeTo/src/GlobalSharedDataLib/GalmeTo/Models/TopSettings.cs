using System;
using System.Collections.Generic;

namespace GlobalSharedDataLib.GalmeTo.Models
{
    /// <summary>
    /// The client's settings, stored as one object.
    /// </summary>
    [Serializable]
    public class TopSettings
    {
        private ProxySettings proxySettings = new ProxySettings();

        public HomeUserAccountData homeUserAccountData;
        public ApplicationSettings applicationSettings = new ApplicationSettings();
        public bool InstantJoin;
        public bool InstantMic;
        public bool AutoListenToFloorWhenSpeaking;
        public bool UseAlternativePort;
        public int VersionUpper;
        public int VersionLower;
        public int VersionBuild;
        /// <summary>
        /// This client system's identity; a new one is made once and then stored.
        /// </summary>
        public Guid SystemGuid = Guid.NewGuid();
        public string SystemName = Environment.MachineName;
        /// <summary>
        /// Opens the control window by itself for a participant with manage rights.
        /// </summary>
        public bool AutoOpenControlWindow;
        /// <summary>
        /// The interface language's code; empty until chosen.
        /// </summary>
        public string LanguageSelection = "";
        /// <summary>
        /// The name of the camera to capture; empty for the first one found.
        /// </summary>
        public string MainCameraInputName = "";

        /// <summary>
        /// Never null: assigning null keeps an empty proxy setting.
        /// </summary>
        public ProxySettings ProxySettings
        {
            get { return proxySettings; }
            set { proxySettings = value ?? new ProxySettings(); }
        }

        /// <summary>
        /// This installation's own id towards the meeting's control tunnel; made once and stored
        /// with the settings.
        /// </summary>
        public Guid ControlGuid = Guid.NewGuid();
        // The choices of the settings screen (MediaSettingsForm).
        public bool MainWindowTopMost;
        /// <summary>
        /// Open at start the window of the local camera, of the first and of the second extra video.
        /// </summary>
        public bool ShowVideoWindowLocal;
        public bool ShowVideoWindow_1;
        public bool ShowVideoWindow_2;
    }

    [Serializable]
    public class ApplicationSettings
    {
        /// <summary>
        /// The audio channel listened to; 0 is the floor.
        /// </summary>
        public byte ChannelNumber;
        /// <summary>
        /// Thumbprints of the server certificates the user trusts.
        /// </summary>
        public List<string> AudioSettings = new List<string>();
        /// <summary>
        /// The microphones and speakers to use; the program keeps eight of each, the first one
        /// in use.
        /// </summary>
        public List<AudioInputs> audioInputs = new List<AudioInputs>();
        public List<AudioOutputs> audioOutputs = new List<AudioOutputs>();
    }

    [Serializable]
    public class ProxySettings
    {
        public bool UsePreferedProxyAddress;
        public string ProxyAddress = "";
        public int ProxyPort;
        public string Username = "";
        public string Password = "";
    }
}
