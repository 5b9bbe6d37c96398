public sealed class ByteBuffer : System.IDisposable
{
	private bool disposed = false;
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private Holder<byte[]> buffer;
	public ByteBuffer(int number)
	{
		SetBuffer(new Holder<byte[]>(new byte[number]));
	}
	internal Holder<byte[]> GetBuffer()
	{
		 return buffer;
	}
	private void SetBuffer(Holder<byte[]> o)
    {
		buffer = o;
	}
	public void Dispose()
    {
		Dispose3(true);
		System.GC.SuppressFinalize(this);
	}
    /// <summary>
    /// Repeat calls return at once because of the disposed flag.
    /// </summary>
    protected void Dispose3(bool d)
    {
        if (disposed)
        {
            return;
        }
        // The holder is released once and then dropped, so GetBuffer returns null after disposal.
        GetBuffer()?.Dispose();
        SetBuffer(null);
        disposed = true;
    }
}
