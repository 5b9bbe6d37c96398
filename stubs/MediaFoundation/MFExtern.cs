// Stand-in for the MediaFoundation interop library's functions and attribute keys (not served here),
// not the real library; only what EasyConfConnect calls, declared as the Windows SDK (mfapi.h,
// mfidl.h) declares them. Windows-only: on Linux the DLLs are missing and a call throws
// DllNotFoundException.
using System;
using System.Runtime.InteropServices;

namespace MediaFoundation
{
    public static class MFExtern
    {
        [DllImport("mfplat.dll", ExactSpelling = true)]
        public static extern int MFCreateAttributes(ref IMFAttributes ppMFAttributes, int cInitialSize);

        /// <summary>Lists the capture devices that match pAttributes; the array comes back sized by pcSourceActivate.</summary>
        [DllImport("mf.dll", ExactSpelling = true)]
        public static extern int MFEnumDeviceSources(IMFAttributes pAttributes,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 2)] ref IMFActivate[] pppSourceActivate,
            ref int pcSourceActivate);
    }

    public static class MFAttributesClsid
    {
        public static readonly Guid MF_DEVSOURCE_ATTRIBUTE_FRIENDLY_NAME = new Guid("60d0e559-52f8-4fa2-bbce-acdb34a8ec01");
        public static readonly Guid MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE = new Guid("c60ac5fe-252a-478f-a0ef-bc8fa5f7cad3");
        public static readonly Guid MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE_VIDCAP_SYMBOLIC_LINK = new Guid("58f0aad8-22bf-4f8a-bb3d-d2c4978c6e2f");
    }
}
