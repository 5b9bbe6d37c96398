using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Resources;

namespace EasyConfConnect
{
    public class AppLinkClass
    {
        public static void Link()
        { }
        private static void UnLink()
        {

        }
        public const string Scheme = "norrira";
        private const string Name = "NORRIRA Protocol";
        /// <summary>
        /// Returns true only for a norrira, http or https link with a hash or clientid query
        /// parameter, and hash wins when both are present. Other input returns false with hash set
        /// to the whole string. A known link missing both keys returns false with hash left empty.
        /// </summary>
        public static bool ParseQrcodeOrURL(string aString, out string hash)
        {
            Uri uri = null;
            hash = "";
            if (Uri.TryCreate(aString, UriKind.Absolute, out uri))
            {
                if (uri != null)
                {
                    if (string.Equals(uri.Scheme, Scheme, StringComparison.OrdinalIgnoreCase) || string.Equals(uri.Scheme, "http", StringComparison.OrdinalIgnoreCase))
                    {
                        System.Collections.Generic.Dictionary<string, string> x = Web.ParseQueryString(uri);
                        if (x.ContainsKey("hash"))
                        {
                            hash = x["hash"];
                            return true;
                        }
                        if (x.ContainsKey("clientid"))
                        {
                            hash = x["clientid"];
                            return true;
                        }
                        return false;
                    }
                    else if (string.Equals(uri.Scheme, "https", StringComparison.OrdinalIgnoreCase))
                    {
                        System.Collections.Generic.Dictionary<string, string> x = Web.ParseQueryString(uri);
                        if (x.ContainsKey("hash"))
                        {
                            hash = x["hash"];
                            return true;
                        }
                        if (x.ContainsKey("clientid"))
                        {
                            hash = x["clientid"];
                            return true;
                        }
                        return false;
                    }
                    else
                    {
                        hash = aString;
                        return false;
                    }
                }
            }
            hash = aString;
            return false;
        }
    }
}
