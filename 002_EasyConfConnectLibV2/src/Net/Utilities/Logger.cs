using System;
using System.Diagnostics;

namespace EasyConfConnectLibV2.Net.Utilities
{
    /// <summary>
    /// The library's log: each line goes to the trace listeners with its level.
    /// </summary>
    public class Logger
    {
        public void Debug(string message) => Write("DEBUG", message, null);
        public void Info(string message) => Write("INFO", message, null);
        public void Warn(string message) => Write("WARN", message, null);
        public void Error(string message, Exception exception = null) => Write("ERROR", message, exception);

        private static void Write(string level, string message, Exception exception)
        {
            Trace.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} {message}{(exception == null ? "" : " " + exception)}");
        }
    }
}
