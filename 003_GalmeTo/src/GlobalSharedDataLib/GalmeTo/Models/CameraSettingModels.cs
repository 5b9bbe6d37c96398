using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GlobalSharedDataLib.GalmeTo.Models
{
    /// <summary>
    /// One microphone input's settings. The preferred devices are tried in list order; a new input
    /// holds one empty preference, which stands for the system's default device.
    /// </summary>
    [Serializable]
    public class AudioInputs
    {
        public bool Enable;
        /// <summary>
        /// The ID of the device in use.
        /// </summary>
        public string ID = string.Empty;
        [XmlIgnore]
        public List<AudioInputPreferences> PreferredInputs = new List<AudioInputPreferences>();
        /// <summary>
        /// The entry of PreferredInputs in use.
        /// </summary>
        [XmlIgnore]
        public AudioInputPreferences CurrentPreferred;
        /// <summary>
        /// A device name given on the command line; moved to the front once, then cleared.
        /// </summary>
        [XmlIgnore]
        public string PriorityWaveName = string.Empty;
        public bool UseEchoSuppressor;
        public bool UseAGC;
        public bool UseNoiseCanceling;
        /// <summary>
        /// Opus bitrate in kbit/s.
        /// </summary>
        public int AudioBitrate2 = 32;
        /// <summary>
        /// Digital gain in percent.
        /// </summary>
        public int LinearVolume = 100;
        /// <summary>
        /// False while the input is muted: captured audio is then not passed on.
        /// </summary>
        [XmlIgnore]
        public bool Active = true;
        /// <summary>
        /// Set when the preferred volume changed, so the capture writes it to the device.
        /// </summary>
        [XmlIgnore]
        public bool ResetVolume;
        [XmlIgnore]
        public DateTime LastReceivedSampleStamp = DateTime.MinValue;

        private bool restartAudio = true;

        public AudioInputs()
        {
            CurrentPreferred = new AudioInputPreferences(string.Empty, string.Empty);
            PreferredInputs.Add(CurrentPreferred);
        }

        /// <summary>
        /// PreferredInputs as stored: XmlSerializer would add stored entries to the list the
        /// constructor made, so the stored form is an array that replaces it.
        /// </summary>
        [XmlArray("PreferredInputs")]
        public AudioInputPreferences[] StoredPreferredInputs
        {
            get { return PreferredInputs.ToArray(); }
            set
            {
                PreferredInputs = new List<AudioInputPreferences>(value);
                if (PreferredInputs.Count > 0)
                    CurrentPreferred = PreferredInputs[0];
            }
        }

        /// <summary>
        /// Echo suppression, gain control or noise canceling is on.
        /// </summary>
        public bool UsesAudioPostProcessing
        {
            get { return UseEchoSuppressor || UseAGC || UseNoiseCanceling; }
        }

        /// <summary>
        /// Asks the capture to reopen the device with the current settings.
        /// </summary>
        public void RestartAudio()
        {
            restartAudio = true;
        }

        /// <summary>
        /// True while a restart is asked for; clear takes the request.
        /// </summary>
        public bool GetRestartAudio(bool clear)
        {
            bool value = restartAudio;
            if (clear)
                restartAudio = false;
            return value;
        }

        public bool PollRestartAudio()
        {
            return GetRestartAudio(false);
        }
    }

    /// <summary>
    /// A microphone the user chose, with the volume set for it (0..100; up to 85 sets the device,
    /// above it adds gain).
    /// </summary>
    [Serializable]
    public class AudioInputPreferences
    {
        public string PreferredID = string.Empty;
        /// <summary>
        /// The device's name when it was last found, to find it again if its ID changed.
        /// </summary>
        public string FallbackFriendlyName = string.Empty;
        public int preferredVolume = 85;

        public AudioInputPreferences()
        {
        }

        public AudioInputPreferences(string preferredID, string fallbackFriendlyName)
        {
            PreferredID = preferredID;
            FallbackFriendlyName = fallbackFriendlyName;
        }
    }

    /// <summary>
    /// One speaker output's settings. The preferred device names are tried in list order.
    /// </summary>
    [Serializable]
    public class AudioOutputs
    {
        public bool Enable;
        /// <summary>
        /// The name of the device in use.
        /// </summary>
        public string Name = string.Empty;
        public List<string> PreferredIDs = new List<string>();
        /// <summary>
        /// Play the audio of a shared screen too.
        /// </summary>
        public bool IncludePresentation = true;
        [XmlIgnore]
        public bool DoRestartAudioDevice = true;
        /// <summary>
        /// A device name given on the command line; moved to the front once, then cleared.
        /// </summary>
        [XmlIgnore]
        public string PriorityWaveName = string.Empty;
        /// <summary>
        /// A device chosen by the program instead of the preferred names; null for none.
        /// </summary>
        [XmlIgnore]
        public object Device;
    }

    [Serializable]
    public class BoschHDsingleCamSettingBase
    {
        public bool IsFixedCamera { get; set; }
    }
}

namespace GlobalSharedDataLib.GalmeTo.Models.Enums
{
    /// <summary>
    /// The camera resolution the meeting allows this client: Standard is 1280x720, High
    /// 1920x1080.
    /// </summary>
    [Serializable]
    public enum EasyConfConnectSupportedResolutions
    {
        Standard,
        High
    }
}
