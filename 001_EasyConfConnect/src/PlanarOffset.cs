/// <summary>
/// Two-float planar offset; the constructor assigns its arguments to X then Y.
/// </summary>
public struct PlanarOffset
{
    public float X, Y;

    public PlanarOffset(float a, float b)
    {
        X = a;
        Y = b;
    }
}
