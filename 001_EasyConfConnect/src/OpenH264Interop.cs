using System;
using System.Runtime.InteropServices;

/// <summary>
/// The exported functions of the OpenH264 library (codec_api.h). On a machine without the library
/// the first call throws DllNotFoundException, which leaves the H264Encoder constructor.
/// </summary>
internal static class OpenH264Library
{
    private const string Library = "openh264.dll";

    /// <summary>WelsCreateSVCEncoder: 0 on success; the handle then points at the encoder's function table.</summary>
    [DllImport(Library, EntryPoint = "WelsCreateSVCEncoder", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int WelsCreateSVCEncoder(out SafeNativeHandle encoder);

    /// <summary>WelsGetCodecVersionEx.</summary>
    [DllImport(Library, EntryPoint = "WelsGetCodecVersionEx", CallingConvention = CallingConvention.Cdecl)]
    internal static extern void WelsGetCodecVersionEx(out OpenH264Version version);
}

/// <summary>OpenH264Version: major, minor, revision, reserved.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct OpenH264Version
{
    public uint Major;

    public uint Minor;

    public uint Revision;

    public uint Reserved;
}

/// <summary>
/// ISVCEncoderVtbl: the encoder's function table, one pointer per method in the library's order.
/// Each method takes the encoder itself first.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct ISVCEncoderVtbl
{
    public IntPtr Initialize;

    public IntPtr InitializeExt;

    public IntPtr GetDefaultParams;

    public IntPtr Uninitialize;

    public IntPtr EncodeFrame;

    public IntPtr EncodeParameterSets;

    public IntPtr ForceIntraFrame;

    public IntPtr SetOption;

    public IntPtr GetOption;

    /// <summary>Initialize(const SEncParamBase*).</summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate int InitializeDelegate(SafeNativeHandle encoder, IntPtr param);

    /// <summary>InitializeExt(const SEncParamExt*).</summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate int InitializeExtDelegate(SafeNativeHandle encoder, IntPtr param);

    /// <summary>GetDefaultParams(SEncParamExt*).</summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate int GetDefaultParamsDelegate(SafeNativeHandle encoder, IntPtr param);

    /// <summary>Uninitialize().</summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate int UninitializeDelegate(SafeNativeHandle encoder);

    /// <summary>EncodeFrame(const SSourcePicture*, SFrameBSInfo*).</summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate int EncodeFrameDelegate(SafeNativeHandle encoder, IntPtr sourcePicture, IntPtr frameInfo);

    /// <summary>EncodeParameterSets(SFrameBSInfo*).</summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate int EncodeParameterSetsDelegate(SafeNativeHandle encoder, IntPtr frameInfo);

    /// <summary>ForceIntraFrame(bool bIDR): a C++ bool, one byte.</summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate int ForceIntraFrameDelegate(SafeNativeHandle encoder, [MarshalAs(UnmanagedType.I1)] bool idr);

    /// <summary>SetOption(ENCODER_OPTION, void*).</summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate int SetOptionDelegate(SafeNativeHandle encoder, H264.ENCODER_OPTION option, IntPtr value);

    /// <summary>GetOption(ENCODER_OPTION, void*).</summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate int GetOptionDelegate(SafeNativeHandle encoder, H264.ENCODER_OPTION option, IntPtr value);
}
