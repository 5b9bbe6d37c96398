using System;
using System.Runtime.InteropServices;

// Structures of the OpenH264 C API (codec_app_def.h) that the encoder reads or fills in place, so
// each keeps the native field order and stays blittable for Holder<T>.

/// <summary>SEncParamBase: the parameters of ISVCEncoder::Initialize.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct SEncParamBase
{
    public H264.EUsageType UsageType;

    public int PicWidth;

    public int PicHeight;

    public int TargetBitrate;

    public H264.RC_MODES RateControlMode;

    public float MaxFrameRate;
}

/// <summary>SSourcePicture: one input picture, its planes given by pointer and stride.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct SourcePicture
{
    public int ColorFormat;

    public int Stride0;

    public int Stride1;

    public int Stride2;

    public int Stride3;

    public IntPtr Plane0; // pData[0], the Y plane

    public IntPtr Plane1;

    public IntPtr Plane2;

    public IntPtr Plane3;

    public int Width;

    public int Height;

    public long TimeStamp; // uiTimeStamp, milliseconds
}

/// <summary>SLayerBSInfo: one layer of an encoded frame.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct LayerInfo
{
    public byte TemporalId;

    public byte SpatialId;

    public byte QualityId;

    public int FrameType;

    public byte LayerType;

    public int SubSeqId;

    public int NalCount;

    public IntPtr NalLengths;

    /// <summary>pBsBuf. The layers of a frame lie one after another, so layer 0's buffer holds the whole frame.</summary>
    public IntPtr BitstreamBuffer;
}

/// <summary>
/// SFrameBSInfo: the output of EncodeFrame. C# has no inline arrays of structs, so
/// sLayerInfo[MAX_LAYER_NUM_OF_FRAME = 128] is Layer0 followed by 127 more in nested pairs,
/// which keeps the later fields at their native offsets on 32 and 64 bits.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct SFrameBSInfo
{
    public int LayerCount;

    public LayerInfo Layer0;

    public Layers127 MoreLayers;

    public int FrameType;

    public int FrameSizeInBytes;

    public long TimeStamp;
}

// Space the encoder writes into; nothing reads past layer 0.
#pragma warning disable CS0649
internal struct Layers2 { public LayerInfo A, B; }

internal struct Layers4 { public Layers2 A, B; }

internal struct Layers8 { public Layers4 A, B; }

internal struct Layers16 { public Layers8 A, B; }

internal struct Layers32 { public Layers16 A, B; }

internal struct Layers64 { public Layers32 A, B; }

internal struct Layers127
{
    public Layers64 A;
    public Layers32 B;
    public Layers16 C;
    public Layers8 D;
    public Layers4 E;
    public Layers2 F;
    public LayerInfo G;
}
#pragma warning restore CS0649
