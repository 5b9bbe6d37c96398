using System;
using System.Runtime.InteropServices;

/// <summary>
/// The exported functions of the OpenH264 library (codec_api.h). On a machine without the library
/// the first call throws DllNotFoundException, which leaves the H264Encoder constructor.
/// </summary>
internal static class jv
{
    private const string Library = "openh264.dll";

    /// <summary>WelsCreateSVCEncoder: 0 on success; the handle then points at the encoder's function table.</summary>
    [DllImport(Library, EntryPoint = "WelsCreateSVCEncoder", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int cnr(out SafeNativeHandle encoder);

    /// <summary>WelsGetCodecVersionEx.</summary>
    [DllImport(Library, EntryPoint = "WelsGetCodecVersionEx", CallingConvention = CallingConvention.Cdecl)]
    internal static extern void cnt(out ni version);
}

/// <summary>OpenH264Version: major, minor, revision, reserved.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct ni
{
    public uint ekh;

    public uint eki;

    public uint ekj;

    public uint ekk;
}

/// <summary>
/// ISVCEncoderVtbl: the encoder's function table, one pointer per method in the library's order.
/// Each method takes the encoder itself first.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct ho
{
    public IntPtr bwv; // Initialize

    public IntPtr bww; // InitializeExt

    public IntPtr bwx; // GetDefaultParams

    public IntPtr bwy; // Uninitialize

    public IntPtr bwz; // EncodeFrame

    public IntPtr bxa; // EncodeParameterSets

    public IntPtr bxb; // ForceIntraFrame

    public IntPtr bxc; // SetOption

    public IntPtr bxd; // GetOption

    /// <summary>Initialize(const SEncParamBase*).</summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate int hx(SafeNativeHandle encoder, IntPtr param);

    /// <summary>InitializeExt(const SEncParamExt*).</summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate int ht(SafeNativeHandle encoder, IntPtr param);

    /// <summary>GetDefaultParams(SEncParamExt*).</summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate int hu(SafeNativeHandle encoder, IntPtr param);

    /// <summary>Uninitialize().</summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate int hr(SafeNativeHandle encoder);

    /// <summary>EncodeFrame(const SSourcePicture*, SFrameBSInfo*).</summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate int hw(SafeNativeHandle encoder, IntPtr sourcePicture, IntPtr frameInfo);

    /// <summary>EncodeParameterSets(SFrameBSInfo*).</summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate int hq(SafeNativeHandle encoder, IntPtr frameInfo);

    /// <summary>ForceIntraFrame(bool bIDR): a C++ bool, one byte.</summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate int hs(SafeNativeHandle encoder, [MarshalAs(UnmanagedType.I1)] bool idr);

    /// <summary>SetOption(ENCODER_OPTION, void*).</summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate int hp(SafeNativeHandle encoder, H264.ENCODER_OPTION option, IntPtr value);

    /// <summary>GetOption(ENCODER_OPTION, void*).</summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate int hv(SafeNativeHandle encoder, H264.ENCODER_OPTION option, IntPtr value);
}
