using System.Runtime.InteropServices;

/// <summary>
/// The dynamic linker's calls (libdl), for looking up a native library's exported variables.
/// </summary>
internal static class Dlfcn
{
    [DllImport("libdl", EntryPoint = "dlopen")]
    internal static extern IntPtr dlopen(string path, int mode);

    [DllImport("libdl", EntryPoint = "dlsym")]
    private static extern IntPtr dlsym(IntPtr handle, string symbol);

    [DllImport("libdl", EntryPoint = "dlclose")]
    internal static extern int dlclose(IntPtr handle);

    /// <summary>
    /// The pointer-sized value of the exported variable, or zero when it isn't there.
    /// </summary>
    internal static IntPtr GetIntPtr(IntPtr handle, string symbol)
    {
        IntPtr address = dlsym(handle, symbol);
        return address == IntPtr.Zero ? IntPtr.Zero : Marshal.ReadIntPtr(address);
    }
}
