/*
 * Pair of 16-bit values laid out sequentially, First before Second, for native interop.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct UShortPair
{
    public ushort First;
    public ushort Second;
    public UShortPair(ushort first, ushort second)
    {
        this.First = first;
        this.Second = second;
    }
}
