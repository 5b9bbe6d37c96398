using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

public sealed partial class H264Encoder : IDisposable
{
	/// <summary>
	/// Wraps a native OpenH264 encoder and calls it only through function pointers read from its
	/// table.
	/// </summary>
	private readonly HighResolutionClock clock;

	private bool disposed;

	private SafeNativeHandle encoderHandle;

	private Holder<kl> frameInfo;

	internal int encodeWidth;

	internal int encodeHeight;

	private int bitrate;

	private float maxFrameRate;

	private readonly ho.hx initialize;

	private readonly ho.ht initializeExt;

	private readonly ho.hu getDefaultParams;

	private readonly ho.hr uninitialize;

	private readonly ho.hw encodeFrame;

	private readonly ho.hq encodeParameterSets;

	private readonly ho.hs forceIntraFrame;

	private readonly ho.hp setOption;

	private readonly ho.hv getOption;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private H264Encoder.FrameEncodedHandler frameEncoded;

	private GCHandle pinnedHandle;

	private kk sourcePicture = null;

	private ByteBuffer outputBuffer = null;

	internal bool forceKeyFrame = false;

	internal int frameCount = 0;

	internal int keyFrameInterval = 255;

	private byte[] conversionBuffer = new byte[0];

	public H264Encoder(int width, int height, int iBitrate, float fMaxFrameRate, bool bCamera, HighResolutionClock clock)
	{
		this.clock = clock;
		this.encodeWidth = width;
		this.encodeHeight = height;
		this.bitrate = iBitrate;
		this.maxFrameRate = fMaxFrameRate;
		ni version;
		jv.cnt(out version);
		Console.WriteLine(string.Format("OpenH264 Video Codec Version={0}.{1}.{2}.{3}", new object[]
		{
			version.ekh,
			version.eki,
			version.ekk,
			version.ekj
		}));
		SafeNativeHandle handle;
		int result = jv.cnr(out handle);
		if (result != 0)
		{
			throw new Exception(string.Format("Err on WelsCreateSVCEncoder with code: {0}", result));
		}
		this.encoderHandle = handle;
		// The handle points to a pointer to the function table. The field order of ho must match
		// the native table.
		IntPtr vtable = Marshal.PtrToStructure<IntPtr>(this.encoderHandle.DangerousGetHandle());
		ho structure = Marshal.PtrToStructure<ho>(vtable);
		this.initialize = Marshal.GetDelegateForFunctionPointer<ho.hx>(structure.bwv);
		this.initializeExt = Marshal.GetDelegateForFunctionPointer<ho.ht>(structure.bww);
		this.getDefaultParams = Marshal.GetDelegateForFunctionPointer<ho.hu>(structure.bwx);
		this.uninitialize = Marshal.GetDelegateForFunctionPointer<ho.hr>(structure.bwy);
		this.encodeFrame = Marshal.GetDelegateForFunctionPointer<ho.hw>(structure.bwz);
		this.encodeParameterSets = Marshal.GetDelegateForFunctionPointer<ho.hq>(structure.bxa);
		this.forceIntraFrame = Marshal.GetDelegateForFunctionPointer<ho.hs>(structure.bxb);
		this.setOption = Marshal.GetDelegateForFunctionPointer<ho.hp>(structure.bxc);
		this.getOption = Marshal.GetDelegateForFunctionPointer<ho.hv>(structure.bxd);
		Holder<ff> paramHolder = new Holder<ff>(new ff());
		try
		{
			if (bCamera)
			{
				paramHolder.axq().ber = H264.EUsageType.CAMERA_VIDEO_REAL_TIME;
			}
			else
			{
				paramHolder.axq().ber = H264.EUsageType.SCREEN_CONTENT_REAL_TIME;
			}
			paramHolder.axq().bes = encodeWidth;
			paramHolder.axq().bet = encodeHeight;
			paramHolder.axq().beu = bitrate;
			if (bCamera)
			{
				paramHolder.axq().bev = H264.RC_MODES.RC_QUALITY_MODE;
			}
			else
			{
				paramHolder.axq().bev = H264.RC_MODES.RC_OFF_MODE;
			}
			paramHolder.axq().bew = maxFrameRate;
			result = initialize(encoderHandle, paramHolder.axr());
			Holder<int> frameSkipHolder = new Holder<int>(0);
			try
			{
				// Zero turns off rate-control frame skipping.
				setOption(encoderHandle, H264.ENCODER_OPTION.ENCODER_OPTION_RC_FRAME_SKIP, frameSkipHolder.axr());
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
				setOption(encoderHandle, H264.ENCODER_OPTION.ENCODER_OPTION_LEVEL, levelHolder.axr());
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
		Holder<int> traceHolder = new Holder<int>(2);
		try
		{
			setOption(encoderHandle, H264.ENCODER_OPTION.ENCODER_OPTION_TRACE_LEVEL, traceHolder.axr());
		}
		finally
		{
			if (traceHolder != null)
			{
				((IDisposable)traceHolder).Dispose();
			}
		}
		this.frameInfo = new Holder<kl>(new kl());
		this.sourcePicture = new kk(encodeWidth, encodeHeight);
		this.outputBuffer = new ByteBuffer(encodeWidth * encodeHeight);
	}

	/// <summary>
	/// Lock-free add. If another thread replaced the delegate between the read and the swap, the
	/// loop retries, so no subscription is lost.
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
	/// Same retry loop as the add, so concurrent removals are kept.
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
	/// Repeated calls do nothing. Uninitialize runs before Close while the native object still
	/// exists.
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
	/// frameEncoded is invoked without a null check, so a handler must be registered first.
	/// </summary>
	public unsafe void EncodeAndNotify(kk kSrcPic, ByteBuffer kIdsYUV420P, bool bForceIFrame)
	{
		if (bForceIFrame)
		{
			this.forceIntraFrame(this.encoderHandle, true);
		}
		kSrcPic.cux().axq().jxs = clock.GetTicks() / 10000L;
		this.encodeFrame(this.encoderHandle, kSrcPic.cux().axr(), this.frameInfo.axr());
		void* source = this.frameInfo.axq().cva.cut.ToPointer();
		IntPtr destination = kIdsYUV420P.GetBuffer().axr();
		long destinationSize = (long)this.encodeWidth * this.encodeHeight;
		Buffer.MemoryCopy(source, destination.ToPointer(), destinationSize, Math.Min((long)this.frameInfo.axq().czz, destinationSize));
		// The packet gets its own array, separate from the native output memory.
		byte[] array = new byte[this.frameInfo.axq().czz];
		Marshal.Copy(this.frameInfo.axq().cva.cut, array, 0, this.frameInfo.axq().czz);
		this.frameEncoded(this, new EncodedPacket(array, this.frameInfo.axq().czz, (H264.FrameType)this.frameInfo.axq().czy));
	}

	public unsafe int EncodeBuffer(byte[] pixelsBGRA, int iWidth, int iHeight)
	{
		// Locking serializes frames so frameCount and forceKeyFrame change together.
		lock (this)
		{
			// The first frame and every keyFrameInterval-th frame are key frames: with 255 these
			// are frames 1, 255, 510 and so on.
			if (this.frameCount == 0)
			{
				this.forceKeyFrame = true;
			}
			this.frameCount++;
			if (this.frameCount % this.keyFrameInterval == 0)
			{
				this.forceKeyFrame = true;
			}
			// On this path the whole array is copied, so it must not exceed the source picture
			// buffer.
			if (this.encodeWidth == iWidth && this.encodeHeight == iHeight)
			{
				GCHandle gchandle = GCHandle.Alloc(pixelsBGRA, GCHandleType.Pinned);
				IntPtr intPtr = gchandle.AddrOfPinnedObject();
				Buffer.MemoryCopy(intPtr.ToPointer(), this.sourcePicture.cux().axq().jxm.ToPointer(), (long)pixelsBGRA.Length, (long)pixelsBGRA.Length);
				this.EncodeAndNotify(this.sourcePicture, this.outputBuffer, this.forceKeyFrame);
				this.forceKeyFrame = false;
				gchandle.Free();
			}
			else
			{
				// Planar 4:2:0 layout: the Y plane is w*h, then U and V are w*h/4 each. At
				// 640x480, U starts at 307200, V at 384000, and the frame ends at 460800. Each
				// plane is scaled separately.
				GCHandle gchandle2 = GCHandle.Alloc(pixelsBGRA, GCHandleType.Pinned);
				IntPtr intPtr = gchandle2.AddrOfPinnedObject();
				byte* source = (byte*)intPtr.ToPointer();
				byte* destination = (byte*)this.sourcePicture.cux().axq().jxm.ToPointer();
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
	/// Sets the flag without the lock. The next encoded frame takes it and clears it.
	/// </summary>
	public void RequestKeyFrame()
	{
		this.forceKeyFrame = true;
	}

	/// <summary>
	/// A width of -1 means the encoder's own size.
	/// </summary>
	public int EncodeRgb(byte[] bitmapBytes, int width, int height)
	{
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
