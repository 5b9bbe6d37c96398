/*
 * Holds whether a proxy applies and which URI to use.
 */
using System;

namespace ProxiedTcpClient.Models
{
    public class ProxyStatus
    {
        public bool IsEnabled { get; set; }
        public Uri Uri { get; set; }
    }
}
