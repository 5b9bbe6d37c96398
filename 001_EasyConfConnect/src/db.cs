/// <summary>
/// The echo test's texts: its font, its button, and its status and result lines. They are hidden
/// strings whose table is not in this tree, so they stay blank (the font falls back to the
/// system's) until it is.
/// </summary>
internal static class db
{
    internal static readonly string aa = string.Empty;
    internal static readonly string pr = string.Empty;
    internal static readonly string ps = string.Empty;
    internal static readonly string pz = string.Empty;
    internal static readonly string qb = string.Empty;
    internal static readonly string qg = string.Empty;
}
