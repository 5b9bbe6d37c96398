/// <summary>
/// Holds two string fields that both start empty rather than null.
/// </summary>
public sealed class StringPair
{
    public string First;

    public string Second;

    public StringPair()
    {
        this.First = string.Empty;
        this.Second = string.Empty;
    }
}
