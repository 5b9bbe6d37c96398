/// <summary>
/// Null-rejecting array helpers: both methods throw ArgumentNullException on a null array. HasItems
/// reports a non-zero length, and FirstOrDefault returns element 0, or default(T) when the array is
/// empty.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
internal static class ArrayHelpers
{
    internal static bool HasItems<T>(T[] a)
    {
        if (a == null)
            throw new System.ArgumentNullException();
        return a.Length != 0;
    }
    internal static T FirstOrDefault<T>(T[] a)
    {
        if (a == null)
            throw new System.ArgumentNullException();
        if (a.Length == 0)
            return default(T);
        return a[0];
    }
}
