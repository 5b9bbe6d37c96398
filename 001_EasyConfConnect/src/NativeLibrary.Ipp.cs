using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// The image functions taken from the same Intel IPP library as ippiGetLibVersion. A negative
/// IppStatus is an error and is thrown; a missing library throws DllNotFoundException.
/// </summary>
internal sealed partial class NativeLibrary
{
    private const string Library = "libs.dll";

    // IppiInterpolationType ippLinear and IppiBorderType ippBorderRepl.
    private const int IppLinear = 2;

    private const int IppBorderRepl = 1;

    /// <summary>
    /// ippiSwapChannels_8u_C4R: channel i of each destination pixel is channel dstOrder[i] of the
    /// source pixel, so {2, 1, 0, 3} swaps red and blue.
    /// </summary>
    [DllImport(Library, EntryPoint = "ippiSwapChannels_8u_C4R")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int rgb2bgr(byte* src, int srcStep, byte* dst, int dstStep, Dimensions roi, int* dstOrder);

    [DllImport(Library, EntryPoint = "ippiResizeGetSize_8u")]
    [SuppressUnmanagedCodeSecurity]
    private static extern int ResizeGetSize(Dimensions srcSize, Dimensions dstSize, int interpolation, uint antialiasing, out int specSize, out int initBufferSize);

    [DllImport(Library, EntryPoint = "ippiResizeLinearInit_8u")]
    [SuppressUnmanagedCodeSecurity]
    private static extern int ResizeLinearInit(Dimensions srcSize, Dimensions dstSize, IntPtr spec);

    [DllImport(Library, EntryPoint = "ippiResizeGetBufferSize_8u")]
    [SuppressUnmanagedCodeSecurity]
    private static extern int ResizeGetBufferSize(IntPtr spec, Dimensions dstSize, uint channels, out int bufferSize);

    [DllImport(Library, EntryPoint = "ippiResizeLinear_8u_C1R")]
    [SuppressUnmanagedCodeSecurity]
    private static extern unsafe int ResizeLinearC1(byte* src, int srcStep, byte* dst, int dstStep, Point dstOffset, Dimensions dstSize, int border, byte* borderValue, IntPtr spec, IntPtr buffer);

    [DllImport(Library, EntryPoint = "ippiResizeLinear_8u_C4R")]
    [SuppressUnmanagedCodeSecurity]
    private static extern unsafe int ResizeLinearC4(byte* src, int srcStep, byte* dst, int dstStep, Point dstOffset, Dimensions dstSize, int border, byte* borderValue, IntPtr spec, IntPtr buffer);

    /// <summary>Scales one 8-bit plane (a Y, U or V plane) to dstSize, bilinear.</summary>
    internal static unsafe void jty(byte* src, Dimensions srcSize, int srcStep, byte* dst, Dimensions dstSize, int dstStep)
    {
        Resize(src, srcSize, srcStep, dst, dstSize, dstStep, 1);
    }

    /// <summary>Scales 32-bit four-channel pixels to dstSize, bilinear.</summary>
    internal static unsafe void ResizeSSE(byte* src, Dimensions srcSize, int srcStep, byte* dst, Dimensions dstSize, int dstStep)
    {
        Resize(src, srcSize, srcStep, dst, dstSize, dstStep, 4);
    }

    /// <summary>
    /// The library's resize sequence: size the spec, initialise it for linear interpolation, size the
    /// work buffer for the channel count, then resize the whole destination.
    /// </summary>
    private static unsafe void Resize(byte* src, Dimensions srcSize, int srcStep, byte* dst, Dimensions dstSize, int dstStep, int channels)
    {
        Check(ResizeGetSize(srcSize, dstSize, IppLinear, 0, out int specSize, out int initBufferSize));
        IntPtr spec = Marshal.AllocHGlobal(specSize);
        IntPtr buffer = IntPtr.Zero;
        try
        {
            Check(ResizeLinearInit(srcSize, dstSize, spec));
            Check(ResizeGetBufferSize(spec, dstSize, (uint)channels, out int bufferSize));
            buffer = Marshal.AllocHGlobal(bufferSize);
            if (channels == 1)
            {
                Check(ResizeLinearC1(src, srcStep, dst, dstStep, Point.Empty, dstSize, IppBorderRepl, null, spec, buffer));
            }
            else
            {
                Check(ResizeLinearC4(src, srcStep, dst, dstStep, Point.Empty, dstSize, IppBorderRepl, null, spec, buffer));
            }
        }
        finally
        {
            if (buffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(buffer);
            }
            Marshal.FreeHGlobal(spec);
        }
    }

    private static void Check(int status)
    {
        if (status < 0)
        {
            throw new InvalidOperationException(string.Format("IPP error {0}", status));
        }
    }
}
