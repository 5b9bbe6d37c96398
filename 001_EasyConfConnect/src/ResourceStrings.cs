internal sealed class ResourceStrings
{
    internal static readonly string Text1;

    internal static readonly string Text2;

    internal static readonly string Text3;

    internal static readonly string Text4;

    internal static readonly string Text5;

    internal static readonly string Text6;

    internal static readonly string Text7;

    /// <summary>
    /// Runs once, on first use of the class. After that the fields are read-only.
    /// </summary>
    static ResourceStrings()
    {
        Text1 = StringTable.ctw(-1219229277);
        Text2 = StringTable.ctw(-1219229228);
        Text3 = StringTable.ctw(-1219229238);
        Text4 = StringTable.ctw(-1219229213);
        Text5 = StringTable.ctw(-1219229691);
        Text6 = StringTable.ctw(-1219229634);
        Text7 = StringTable.ctw(-1219229664);
    }
}
