/// <summary>
/// Each field holds -128 to 127.
/// </summary>
public struct SbytePair
{
    public sbyte X;
    public sbyte Y;

    public SbytePair(sbyte x, sbyte y)
    {
        X = x;
        Y = y;
    }
}
