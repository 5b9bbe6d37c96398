/// <summary>
/// Plain mutable pair of 64-bit values, both set by the constructor.
/// </summary>
public struct LongPair
{
    public long First;
    public long Second;

    public LongPair(long alfa, long delta)
    {
        First = alfa;
        Second = delta;
    }
}
