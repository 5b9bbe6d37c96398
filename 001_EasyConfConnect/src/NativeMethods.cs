using System;
using System.Runtime.InteropServices;

/// <summary>kernel32 functions that the project's own handle types call.</summary>
internal static partial class NativeMethods
{
    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern bool CloseHandle(IntPtr handle);
}
