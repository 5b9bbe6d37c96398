/*
 * Wraps a native OpenH264 encoder. The constructor creates it, binds its function table to
 * delegates, and initializes it with the size, bitrate, frame rate and a camera or screen profile.
 * EncodeRgb and EncodeYuv convert the caller's bytes and pass them to EncodeBuffer. Under a lock,
 * EncodeBuffer decides whether to force a key frame, fills the shared source picture and calls
 * EncodeAndNotify, which encodes and hands a copy of the bitstream to the FrameEncoded handlers.
 * At least one handler must be attached before the first encode, because the handler field is
 * invoked without a null check.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

public sealed partial class H264Encoder : IDisposable
{
	/// <summary>
	/// Supplies each frame's TimeStamp as its GetTicks() value divided by 10000.
	/// </summary>
	private readonly HighResolutionClock clock;

	/// <summary>
	/// Set at the end of Dispose2, so a second Dispose returns at once.
	/// </summary>
	private bool disposed;

	/// <summary>
	/// Passed as the first argument to every native call made here; it is set to null once it has
	/// been closed.
	/// </summary>
	private SafeNativeHandle encoderHandle;

	/// <summary>
	/// Its Address() is handed to encodeFrame, which fills it; the Layer0 bitstream pointer,
	/// FrameSizeInBytes and FrameType are then read from it.
	/// </summary>
	private Holder<SFrameBSInfo> frameInfo;

	/// <summary>
	/// Together with encodeHeight, this is the size the encoder was initialized with; it sets the
	/// destination layout in EncodeBuffer and bounds the copy into outputBuffer.
	/// </summary>
	internal int encodeWidth;

	internal int encodeHeight;

	private int bitrate;

	private float maxFrameRate;

	/// <summary>
	/// These delegates are bound once in the constructor from the native function table.
	/// </summary>
	private readonly ISVCEncoderVtbl.InitializeDelegate initialize;

	private readonly ISVCEncoderVtbl.InitializeExtDelegate initializeExt;

	private readonly ISVCEncoderVtbl.GetDefaultParamsDelegate getDefaultParams;

	private readonly ISVCEncoderVtbl.UninitializeDelegate uninitialize;

	private readonly ISVCEncoderVtbl.EncodeFrameDelegate encodeFrame;

	private readonly ISVCEncoderVtbl.EncodeParameterSetsDelegate encodeParameterSets;

	private readonly ISVCEncoderVtbl.ForceIntraFrameDelegate forceIntraFrame;

	private readonly ISVCEncoderVtbl.SetOptionDelegate setOption;

	private readonly ISVCEncoderVtbl.GetOptionDelegate getOption;

	/// <summary>
	/// Changed lock-free by Add/RemoveFrameEncodedHandler; it is null until a handler is added.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private H264Encoder.FrameEncodedHandler frameEncoded;

	/// <summary>
	/// Dispose2 frees it only when IsAllocated, so a default handle is skipped.
	/// </summary>
	private GCHandle pinnedHandle;

	/// <summary>
	/// Reused for every frame: EncodeBuffer writes pixel planes starting at Plane0, and the encoder
	/// reads them from here.
	/// </summary>
	private SourcePictureBuffer sourcePicture = null;

	/// <summary>
	/// Holds encodeWidth*encodeHeight bytes; each encoded frame is copied in up to that length.
	/// </summary>
	private ByteBuffer outputBuffer = null;

	/// <summary>
	/// Set by RequestKeyFrame, on the first frame and on every keyFrameInterval-th frame;
	/// EncodeBuffer clears it after each encode.
	/// </summary>
	internal bool forceKeyFrame = false;

	internal int frameCount = 0;

	/// <summary>
	/// With 255, frame 1 (count 0 before the increment) and frames 255, 510 and so on force a key
	/// frame.
	/// </summary>
	internal int keyFrameInterval = 255;

	private byte[] conversionBuffer = new byte[0];

	public H264Encoder(int width, int height, int iBitrate, float fMaxFrameRate, bool bCamera, HighResolutionClock clock)
	{
		this.clock = clock;
		this.encodeWidth = width;
		this.encodeHeight = height;
		this.bitrate = iBitrate;
		this.maxFrameRate = fMaxFrameRate;
		OpenH264Version version;
		OpenH264Library.WelsGetCodecVersionEx(out version);
		Console.WriteLine(string.Format("OpenH264 Video Codec Version={0}.{1}.{2}.{3}", new object[]
		{
			version.Major,
			version.Minor,
			version.Reserved,
			version.Revision
		}));
		SafeNativeHandle handle;
		// A non-zero result means no encoder was created, so construction stops here.
		int result = OpenH264Library.WelsCreateSVCEncoder(out handle);
		if (result != 0)
		{
			throw new Exception(string.Format("Err on WelsCreateSVCEncoder with code: {0}", result));
		}
		this.encoderHandle = handle;
		// The handle points to a pointer to the function table. The field order of
		// ISVCEncoderVtbl must match the native table.
		IntPtr vtable = Marshal.PtrToStructure<IntPtr>(this.encoderHandle.DangerousGetHandle());
		ISVCEncoderVtbl structure = Marshal.PtrToStructure<ISVCEncoderVtbl>(vtable);
		this.initialize = Marshal.GetDelegateForFunctionPointer<ISVCEncoderVtbl.InitializeDelegate>(structure.Initialize);
		this.initializeExt = Marshal.GetDelegateForFunctionPointer<ISVCEncoderVtbl.InitializeExtDelegate>(structure.InitializeExt);
		this.getDefaultParams = Marshal.GetDelegateForFunctionPointer<ISVCEncoderVtbl.GetDefaultParamsDelegate>(structure.GetDefaultParams);
		this.uninitialize = Marshal.GetDelegateForFunctionPointer<ISVCEncoderVtbl.UninitializeDelegate>(structure.Uninitialize);
		this.encodeFrame = Marshal.GetDelegateForFunctionPointer<ISVCEncoderVtbl.EncodeFrameDelegate>(structure.EncodeFrame);
		this.encodeParameterSets = Marshal.GetDelegateForFunctionPointer<ISVCEncoderVtbl.EncodeParameterSetsDelegate>(structure.EncodeParameterSets);
		this.forceIntraFrame = Marshal.GetDelegateForFunctionPointer<ISVCEncoderVtbl.ForceIntraFrameDelegate>(structure.ForceIntraFrame);
		this.setOption = Marshal.GetDelegateForFunctionPointer<ISVCEncoderVtbl.SetOptionDelegate>(structure.SetOption);
		this.getOption = Marshal.GetDelegateForFunctionPointer<ISVCEncoderVtbl.GetOptionDelegate>(structure.GetOption);
		// The parameters live in a Holder so initialize can be given their native address; the
		// holder is disposed once initialization is done.
		Holder<SEncParamBase> paramHolder = new Holder<SEncParamBase>(new SEncParamBase());
		try
		{
			// Camera input gets the camera real-time usage with quality rate control; other input
			// gets the screen-content usage with rate control off.
			if (bCamera)
			{
				paramHolder.Value().UsageType = H264.EUsageType.CAMERA_VIDEO_REAL_TIME;
			}
			else
			{
				paramHolder.Value().UsageType = H264.EUsageType.SCREEN_CONTENT_REAL_TIME;
			}
			paramHolder.Value().PicWidth = encodeWidth;
			paramHolder.Value().PicHeight = encodeHeight;
			paramHolder.Value().TargetBitrate = bitrate;
			if (bCamera)
			{
				paramHolder.Value().RateControlMode = H264.RC_MODES.RC_QUALITY_MODE;
			}
			else
			{
				paramHolder.Value().RateControlMode = H264.RC_MODES.RC_OFF_MODE;
			}
			paramHolder.Value().MaxFrameRate = maxFrameRate;
			// The result is checked only after the two setOption calls below, so those calls still
			// run before a failed initialization throws.
			result = initialize(encoderHandle, paramHolder.Address());
			// Each option value sits in its own Holder so setOption receives an address; the
			// holder is disposed right after the call. This passes 0 (false) for rate-control
			// frame skip.
			Holder<int> frameSkipHolder = new Holder<int>(0);
			try
			{
				setOption(encoderHandle, H264.ENCODER_OPTION.ENCODER_OPTION_RC_FRAME_SKIP, frameSkipHolder.Address());
			}
			finally
			{
				if (frameSkipHolder != null)
				{
					((IDisposable)frameSkipHolder).Dispose();
				}
			}
			Holder<int> levelHolder = new Holder<int>(52);
			try
			{
				setOption(encoderHandle, H264.ENCODER_OPTION.ENCODER_OPTION_LEVEL, levelHolder.Address());
			}
			finally
			{
				if (levelHolder != null)
				{
					((IDisposable)levelHolder).Dispose();
				}
			}
			if (result != 0)
			{
				throw new Exception(string.Format("Err on bvp.InitializeExt() with code: {0}", result));
			}
		}
		finally
		{
			if (paramHolder != null)
			{
				((IDisposable)paramHolder).Dispose();
			}
		}
		// The trace level is set only after initialization succeeded.
		Holder<int> traceHolder = new Holder<int>(2);
		try
		{
			setOption(encoderHandle, H264.ENCODER_OPTION.ENCODER_OPTION_TRACE_LEVEL, traceHolder.Address());
		}
		finally
		{
			if (traceHolder != null)
			{
				((IDisposable)traceHolder).Dispose();
			}
		}
		this.frameInfo = new Holder<SFrameBSInfo>(new SFrameBSInfo());
		this.sourcePicture = new SourcePictureBuffer(encodeWidth, encodeHeight);
		// For example, 1280x720 gives 921,600 bytes; EncodeAndNotify cuts longer frames to this
		// length.
		this.outputBuffer = new ByteBuffer(encodeWidth * encodeHeight);
	}

	/// <summary>
	/// Combines the handler with a snapshot of the field and retries CompareExchange until no other
	/// thread replaced the field in between.
	/// </summary>
	internal void AddFrameEncodedHandler(H264Encoder.FrameEncodedHandler eOnFrameEncoded)
	{
		H264Encoder.FrameEncodedHandler current = this.frameEncoded;
		for (;;)
		{
			H264Encoder.FrameEncodedHandler expected = current;
			H264Encoder.FrameEncodedHandler value = (H264Encoder.FrameEncodedHandler)Delegate.Combine(expected, eOnFrameEncoded);
			current = Interlocked.CompareExchange<H264Encoder.FrameEncodedHandler>(ref this.frameEncoded, value, expected);
			if (current == expected)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Uses the same retry loop with Delegate.Remove; removing a handler that was never added
	/// leaves the list unchanged, and removing the last one leaves null.
	/// </summary>
	internal void RemoveFrameEncodedHandler(H264Encoder.FrameEncodedHandler eOnFrameEncoded)
	{
		H264Encoder.FrameEncodedHandler current = this.frameEncoded;
		for (;;)
		{
			H264Encoder.FrameEncodedHandler expected = current;
			H264Encoder.FrameEncodedHandler value = (H264Encoder.FrameEncodedHandler)Delegate.Remove(expected, eOnFrameEncoded);
			current = Interlocked.CompareExchange<H264Encoder.FrameEncodedHandler>(ref this.frameEncoded, value, expected);
			if (current == expected)
			{
				break;
			}
		}
	}

	public void Dispose()
	{
		this.Dispose2(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Safe to call twice. Uninitialize runs before Close because it needs the live handle, and
	/// only while the handle is valid and open. The native buffers are released after that.
	/// </summary>
	protected void Dispose2(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		if (this.encoderHandle != null)
		{
			if (!this.encoderHandle.IsInvalid && !this.encoderHandle.IsClosed)
			{
				this.uninitialize(this.encoderHandle);
				this.encoderHandle.Close();
			}
			this.encoderHandle = null;
		}
		if (this.pinnedHandle.IsAllocated)
		{
			this.pinnedHandle.Free();
		}
		this.frameInfo?.Dispose();
		this.frameInfo = null;
		this.outputBuffer?.Dispose();
		this.outputBuffer = null;
		this.sourcePicture?.Dispose();
		this.sourcePicture = null;
		this.disposed = true;
	}

	/// <summary>
	/// Uses this.frameInfo and the encode size whatever buffers are passed in. A 20,000-byte frame
	/// from a 640x480 encoder is copied whole, while anything over 307,200 bytes is cut in
	/// outputBuffer. Handlers always get an untruncated managed copy.
	/// </summary>
	public unsafe void EncodeAndNotify(SourcePictureBuffer sourcePicture, ByteBuffer outputBuffer, bool forceKeyFrame)
	{
		if (forceKeyFrame)
		{
			this.forceIntraFrame(this.encoderHandle, true);
		}
		// Written just before encodeFrame so the encoder reads it with this picture.
		sourcePicture.Picture().Value().TimeStamp = clock.GetTicks() / 10000L;
		this.encodeFrame(this.encoderHandle, sourcePicture.Picture().Address(), this.frameInfo.Address());
		void* source = this.frameInfo.Value().Layer0.BitstreamBuffer.ToPointer();
		IntPtr destination = outputBuffer.GetBuffer().Address();
		long destinationSize = (long)this.encodeWidth * this.encodeHeight;
		Buffer.MemoryCopy(source, destination.ToPointer(), destinationSize, Math.Min((long)this.frameInfo.Value().FrameSizeInBytes, destinationSize));
		byte[] array = new byte[this.frameInfo.Value().FrameSizeInBytes];
		Marshal.Copy(this.frameInfo.Value().Layer0.BitstreamBuffer, array, 0, this.frameInfo.Value().FrameSizeInBytes);
		this.frameEncoded(this, new EncodedPacket(array, this.frameInfo.Value().FrameSizeInBytes, (H264.FrameType)this.frameInfo.Value().FrameType));
	}

	/// <summary>
	/// The lock keeps frame counting, the key-frame flag and the shared source picture from
	/// interleaving between threads. It returns 1 in both branches.
	/// </summary>
	public unsafe int EncodeBuffer(byte[] pixelsBGRA, int iWidth, int iHeight)
	{
		lock (this)
		{
			if (this.frameCount == 0)
			{
				this.forceKeyFrame = true;
			}
			this.frameCount++;
			if (this.frameCount % this.keyFrameInterval == 0)
			{
				this.forceKeyFrame = true;
			}
			// Same size: the whole array is copied into Plane0, so its length must not exceed the
			// picture buffer.
			if (this.encodeWidth == iWidth && this.encodeHeight == iHeight)
			{
				GCHandle gchandle = GCHandle.Alloc(pixelsBGRA, GCHandleType.Pinned);
				IntPtr intPtr = gchandle.AddrOfPinnedObject();
				Buffer.MemoryCopy(intPtr.ToPointer(), this.sourcePicture.Picture().Value().Plane0.ToPointer(), (long)pixelsBGRA.Length, (long)pixelsBGRA.Length);
				this.EncodeAndNotify(this.sourcePicture, this.outputBuffer, this.forceKeyFrame);
				this.forceKeyFrame = false;
				gchandle.Free();
			}
			else
			{
				// Other size: the input is read as one w*h plane followed by two quarter-size
				// planes, and each plane is passed with its size and stride to NativeLibrary.jty,
				// which writes into the same layout at encode size. A 640x480 input gives plane
				// offsets 0, 307,200 and 384,000.
				GCHandle gchandle2 = GCHandle.Alloc(pixelsBGRA, GCHandleType.Pinned);
				IntPtr intPtr = gchandle2.AddrOfPinnedObject();
				byte* source = (byte*)intPtr.ToPointer();
				byte* destination = (byte*)this.sourcePicture.Picture().Value().Plane0.ToPointer();
				NativeLibrary.jty(source, new Dimensions(iWidth, iHeight), iWidth, destination, new Dimensions(this.encodeWidth, this.encodeHeight), this.encodeWidth);
				NativeLibrary.jty(source + iWidth * iHeight, new Dimensions(iWidth / 2, iHeight / 2), iWidth / 2, destination + this.encodeWidth * this.encodeHeight, new Dimensions(this.encodeWidth / 2, this.encodeHeight / 2), this.encodeWidth / 2);
				NativeLibrary.jty(source + iWidth * iHeight + iWidth * iHeight / 4, new Dimensions(iWidth / 2, iHeight / 2), iWidth / 2, destination + this.encodeWidth * this.encodeHeight + this.encodeWidth * this.encodeHeight / 4, new Dimensions(this.encodeWidth / 2, this.encodeHeight / 2), this.encodeWidth / 2);
				this.EncodeAndNotify(this.sourcePicture, this.outputBuffer, this.forceKeyFrame);
				this.forceKeyFrame = false;
				gchandle2.Free();
			}
		}
		return 1;
	}

	/// <summary>
	/// Takes no lock; the flag is picked up by the next EncodeBuffer call.
	/// </summary>
	public void RequestKeyFrame()
	{
		this.forceKeyFrame = true;
	}

	public int EncodeRgb(byte[] bitmapBytes, int width, int height)
	{
		// A width of -1 means the encode size and replaces the height as well, whatever height was
		// passed.
		if (width == -1)
		{
			width = this.encodeWidth;
			height = this.encodeHeight;
		}
		byte[] pixelsBGRA = null;
		pixelsBGRA = this.ConvertRgbFrame(bitmapBytes, width, height);
		int encoded = this.EncodeBuffer(pixelsBGRA, width, height);
		return encoded;
	}

	public int EncodeYuv(byte[] rbgBitmapBytesResult, int width, int height)
	{
		// As in EncodeRgb, -1 selects the encode width and height.
		if (width == -1)
		{
			width = this.encodeWidth;
			height = this.encodeHeight;
		}
		byte[] pixelsBGRA = this.ConvertYuvFrame(rbgBitmapBytesResult, width, height);
		int encoded = this.EncodeBuffer(pixelsBGRA, width, height);
		return encoded;
	}

	internal delegate void FrameEncodedHandler(object sender, EncodedPacket packet);
}
