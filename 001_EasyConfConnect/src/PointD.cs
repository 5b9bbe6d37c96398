/// <summary>
/// Mutable pair of double coordinates, X and Y.
/// </summary>
public struct PointD
{
    public double X;
    public double Y;

    public PointD(double x, double y)
    {
        X = x;
        Y = y;
    }
}
