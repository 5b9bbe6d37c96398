// Stand-in for MediaFoundation.Misc.COMBase (not served here), not the real library; only the
// members that EasyConfConnect calls: HRESULT checks and COM release for classes built on it.
using System.Runtime.InteropServices;

namespace MediaFoundation.Misc
{
    public abstract class COMBase
    {
        /// <summary>An HRESULT succeeds when it is not negative (S_OK, S_FALSE, ...).</summary>
        protected static bool Succeeded(int hr) => hr >= 0;

        /// <summary>Releases a COM object's reference; null and non-COM objects are left alone.</summary>
        protected static void SafeRelease(object o)
        {
            if (o != null && Marshal.IsComObject(o))
                Marshal.ReleaseComObject(o);
        }
    }
}
