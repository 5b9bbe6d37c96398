using System.Globalization;

/// <summary>
/// Stand-in for the program's table of hidden strings: the real table and its decoding are not
/// part of this tree. Every lookup returns the id's decimal text, so callers get a stable, unique
/// string for each id; nothing is decoded.
/// </summary>
internal static class StringTable
{
    internal static string Get(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }

    internal static string ctw(int id)
    {
        return Get(id);
    }

    internal static string GetString(int id)
    {
        return Get(id);
    }
}
