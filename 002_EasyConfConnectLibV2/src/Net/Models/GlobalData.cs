using System;

namespace EasyConfConnectLibV2.Net.Models
{
    public static class GlobalData
    {
        /// <summary>
        /// Seconds without a frame from the server before the connection counts as lost.
        /// </summary>
        public static int C_HOME_TCP_TIMEOUT = 3;

        public static DateTime GetDateTimeNow()
        {
            return DateTime.Now;
        }
    }
}
