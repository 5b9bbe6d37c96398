/// <summary>
/// Owns a byte array of the requested size wrapped in a Holder. Dispose disposes that holder once
/// and drops the reference, so GetBuffer returns null afterwards; the disposed flag makes repeat
/// calls do nothing.
/// </summary>
public sealed class ByteBuffer : System.IDisposable
{
	private bool disposed = false;
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private Holder<byte[]> buffer;
	public ByteBuffer(int size)
	{
		SetBuffer(new Holder<byte[]>(new byte[size]));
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
		Dispose(true);
		System.GC.SuppressFinalize(this);
	}
    protected void Dispose(bool disposing)
    {
        if (disposed)
        {
            return;
        }
        GetBuffer()?.Dispose();
        SetBuffer(null);
        disposed = true;
    }
}
