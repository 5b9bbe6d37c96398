/*
 * Owns a native handle and closes it with NativeMethods.CloseHandle on release; zero and -1 count
 * as invalid.
 */
using Microsoft.Win32.SafeHandles;

internal sealed class SafeNativeHandle : SafeHandleZeroOrMinusOneIsInvalid
{
    public SafeNativeHandle() : base(true)
    {
    }

    protected override bool ReleaseHandle()
    {
        NativeMethods.CloseHandle(handle);
        return true;
    }
}
