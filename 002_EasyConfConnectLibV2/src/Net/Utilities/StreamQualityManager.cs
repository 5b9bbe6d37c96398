using System;
using EasyConfConnectLibV2.Net.Models;
using EasyConfConnectLibV2.Net.Models.Api;

namespace EasyConfConnectLibV2.Net.Utilities
{
    /// <summary>
    /// The video quality a connection asks for: the size set in the stream settings.
    /// </summary>
    public class StreamQualityManager
    {
        private readonly EasyConfConnectLib lib;

        public event Action<StreamQuality> OnStreamQualityChanged;

        public StreamQualityManager(EasyConfConnectLib lib)
        {
            this.lib = lib;
        }

        public StreamQuality PreferredStreamQuality => new StreamQuality
        {
            Width = GlobalObjects.streamSettingsHome.Width,
            Height = GlobalObjects.streamSettingsHome.Height
        };
    }
}
