/// <summary>
/// Builds a key from Part2, Part4 and Part3 in that order. Each part is appended low byte first,
/// one char per byte, until the remaining value is zero, so 0x4241 gives two chars and 0 gives
/// none.
/// </summary>
internal ref struct PackedIdentifier
{
    public uint Part1;
    public uint Part2;
    public uint Part3;
    public uint Part4;

    public static void AppendChars(System.Text.StringBuilder builder, uint value)
    {
        uint t = value;
        while (t != 0)
        {
            builder.Append((char)(t & 0xFF));
            t >>= 8;
        }
    }

    public string ToKeyString()
    {
        System.Text.StringBuilder strFormattedValue = new System.Text.StringBuilder(16);

        AppendChars(strFormattedValue, Part2);
        AppendChars(strFormattedValue, Part4);
        AppendChars(strFormattedValue, Part3);

        string str = strFormattedValue.ToString();

        return str;
    }
}
