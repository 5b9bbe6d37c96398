/// <summary>
/// Wraps a Media Foundation IMFActivate for a capture device and reads its friendly name and
/// symbolic link from the activate's attributes on first request, caching each string until
/// Dispose. EnumerateDevices builds an attribute store holding the requested source-type GUID, asks
/// MFEnumDeviceSources for the matching activates and wraps each one in a CaptureDevice. Dispose
/// releases the COM object and clears both cached strings.
/// </summary>
public sealed class CaptureDevice : System.IDisposable
{
    private MediaFoundation.IMFActivate activate;
    private string friendlyName;
    private string symbolicLink;
    public CaptureDevice(MediaFoundation.IMFActivate activate)
    {
        this.activate = activate;
        friendlyName = null;
        symbolicLink = null;
    }
    public MediaFoundation.IMFActivate GetActivate()
    {
        MediaFoundation.IMFActivate value = activate;
        return value;
    }
    public string GetFriendlyName()
    {
        if (friendlyName == null)
        {
            int commonLength = 0;
            // The length returned with the string is discarded; if no string comes back, the cache
            // stays null and the next call queries the attributes again.
            activate.GetAllocatedString(MediaFoundation.MFAttributesClsid.MF_DEVSOURCE_ATTRIBUTE_FRIENDLY_NAME, ref friendlyName, ref commonLength);
        }
        string value = friendlyName;
        return value;
    }
    public string GetSymbolicLink()
    {
        if (symbolicLink == null)
        {
            int commonLength = 0;
            activate.GetAllocatedString(MediaFoundation.MFAttributesClsid.MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE_VIDCAP_SYMBOLIC_LINK, ref symbolicLink, ref commonLength);
        }
        string value = symbolicLink;
        return value;
    }
    public static CaptureDevice[] EnumerateDevices(System.Guid guid)
    {
        MediaFoundation.IMFActivate[] moniker = null;
        CaptureDevice[] devices = null;
        int hr = 00;
        MediaFoundation.IMFAttributes attributesSource = null;
        hr = MediaFoundation.MFExtern.MFCreateAttributes(ref attributesSource, 0x14);
        if (hr >= 0)
        {
            hr = attributesSource.SetGUID(MediaFoundation.MFAttributesClsid.MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE, guid);
        }
        if (hr >= 0)
        {
            int commonNumber = 0;
            hr = MediaFoundation.MFExtern.MFEnumDeviceSources(attributesSource, ref moniker, ref commonNumber);
            // Only hr == 0 fills the result, so a failure in any earlier step returns null; an
            // empty but non-null moniker array gives a zero-length device array.
            if (hr == 0)
            {
                if (moniker == null)
                {
                    return null;
                }
                devices = new CaptureDevice[moniker.Length];
                int n = 0;
                foreach (MediaFoundation.IMFActivate m in moniker)
                {
                    // Activates are stored in enumeration order, so the first moniker becomes
                    // devices[0]; each CaptureDevice releases its activate in its own Dispose.
                    int objectCbt = n;
                    n = objectCbt + 1;
                    devices[objectCbt] = new CaptureDevice(m);
                }
            }
        }
        if (attributesSource != null)
        {
            System.Runtime.InteropServices.Marshal.ReleaseComObject(attributesSource);
        }
        return devices;
    }
    public override string ToString()
    {
        string str = GetFriendlyName();
        return str;
    }
    public void Dispose()
    {
        if (activate != null)
        {
            System.Runtime.InteropServices.Marshal.ReleaseComObject(activate);
            activate = null;
        }
        friendlyName = null;
        symbolicLink = null;
        System.GC.SuppressFinalize(this);
    }
}
