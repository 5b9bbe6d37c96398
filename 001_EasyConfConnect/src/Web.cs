/*
 * Turns a URI's query part into a dictionary of parameter names and values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class Web
{
    public static Dictionary<string, string> ParseQueryString(this Uri uri)
    {
        if (uri == null) throw new ArgumentNullException("uri");
        if (uri.Query.Length == 0)
            return new Dictionary<string, string>();

        // Both '&' and ';' separate parameters, and values are not unescaped. For example,
        // "?a=1&a=2&b=x=y&c" gives a → "1,2", b → "x=y" and c → "".
        return uri.Query.TrimStart('?')
                        .Split(new[] { '&', ';' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(parameter => parameter.Split(new[] { '=' }, StringSplitOptions.None))
                        .GroupBy(parts => parts[0], 
                                 parts => parts.Length > 2 ? string.Join("=", parts, 1, parts.Length - 1) 
                                                           : (parts.Length > 1 ? parts[1] : ""))
                        .ToDictionary(grouping => grouping.Key, 
                                      grouping => string.Join(",", grouping));
    }
}
