using System.Runtime.InteropServices;

/// <summary>
/// A width and height passed by value to the image library (its IppiSize).
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct Dimensions
{
    public int Width;

    public int Height;

    public Dimensions(int width, int height)
    {
        Width = width;
        Height = height;
    }
}
