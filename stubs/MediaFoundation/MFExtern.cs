// Stand-in for the MediaFoundation interop library's functions and attribute keys (not served here),
// not the real library; only what EasyConfConnect calls, declared as the Windows SDK (mfapi.h,
// mfidl.h, mfreadwrite.h) declares them. Windows-only: on Linux the DLLs are missing and a call throws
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

        /// <summary>Starts Media Foundation; Version is MF_VERSION, dwFlags MFSTARTUP_FULL (0).</summary>
        [DllImport("mfplat.dll", ExactSpelling = true)]
        public static extern int MFStartup(int Version, int dwFlags);

        [DllImport("mfreadwrite.dll", ExactSpelling = true)]
        public static extern int MFCreateSourceReaderFromMediaSource([MarshalAs(UnmanagedType.IUnknown)] object pMediaSource,
            IMFAttributes pAttributes, out IMFSourceReader ppSourceReader);
    }

    public static class MFAttributesClsid
    {
        public static readonly Guid MF_DEVSOURCE_ATTRIBUTE_FRIENDLY_NAME = new Guid("60d0e559-52f8-4fa2-bbce-acdb34a8ec01");
        public static readonly Guid MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE = new Guid("c60ac5fe-252a-478f-a0ef-bc8fa5f7cad3");
        public static readonly Guid MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE_VIDCAP_SYMBOLIC_LINK = new Guid("58f0aad8-22bf-4f8a-bb3d-d2c4978c6e2f");
        public static readonly Guid MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE_VIDCAP_GUID = new Guid("8ac3587a-4ae7-42d8-99e0-0a6013eef90f");
        public static readonly Guid MF_MT_SUBTYPE = new Guid("f7e34c9a-42e8-4714-b74b-cb29d72c35e5");
        /// <summary>UINT64: width in the high 32 bits, height in the low.</summary>
        public static readonly Guid MF_MT_FRAME_SIZE = new Guid("1652c33d-d6b2-4012-b834-72030849a37d");
        public static readonly Guid MFVideoFormat_NV12 = new Guid("3231564e-0000-0010-8000-00aa00389b71");
        public static readonly Guid MFVideoFormat_YUY2 = new Guid("32595559-0000-0010-8000-00aa00389b71");
        public static readonly Guid MFVideoFormat_RGB24 = new Guid("00000014-0000-0010-8000-00aa00389b71");
        public static readonly Guid MFVideoFormat_RGB32 = new Guid("00000016-0000-0010-8000-00aa00389b71");
        public static readonly Guid IID_IMFMediaSource = new Guid("279a808d-aec7-40c8-9c6b-a6b492c78a66");
    }
}
