using System.Globalization;

/// <summary>
/// The interface texts by key, each in the languages it is translated to (language code to
/// text). A key without a translation is shown as it is.
/// </summary>
internal sealed class ResourceMap
{
    private readonly Dictionary<string, Dictionary<string, string>> tables;

    internal ResourceMap() : this(new Dictionary<string, Dictionary<string, string>>())
    {
    }

    internal ResourceMap(Dictionary<string, Dictionary<string, string>> tables)
    {
        this.tables = tables;
    }

    internal string Translate(string key, string language)
    {
        if (tables.TryGetValue(key, out Dictionary<string, string> texts) && texts.TryGetValue(language, out string text))
        {
            return text;
        }
        return key;
    }

    /// <summary>
    /// The languages of the first text: the languages the table is written in.
    /// </summary>
    internal List<string> FirstTableKeys()
    {
        return tables.Values.Select(texts => texts.Keys.ToList()).FirstOrDefault() ?? new List<string>();
    }

    /// <summary>
    /// A language code with its name, as "code,name".
    /// </summary>
    internal static string MatchPrefix(string language)
    {
        try
        {
            return language + "," + new CultureInfo(language).NativeName;
        }
        catch (CultureNotFoundException)
        {
            return language + "," + language;
        }
    }
}
