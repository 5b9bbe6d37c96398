using System;

namespace EasyConfConnectLibV2.Net.Models
{
    public static class GlobalData
    {
        /// <summary>
        /// Seconds without a frame from the server before the connection counts as lost.
        /// </summary>
        public static int C_HOME_TCP_TIMEOUT = 3;

        /// <summary>
        /// The audio sample rate used while echo suppression, gain control or noise canceling
        /// runs; one Opus supports.
        /// </summary>
        public static int C_AUDIO_FREQUENCY_LOW = 16000;

        /// <summary>
        /// The clock as read now.
        /// </summary>
        public static DateTime LastReadDateTime
        {
            get { return GetDateTimeNow(); }
        }

        public static DateTime GetDateTimeNow()
        {
            return DateTime.Now;
        }
    }
}
