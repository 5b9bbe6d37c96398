using System;
using System.Collections.Generic;

public class QueueMemoryStream<T> : IDisposable
{
	Queue<T[]> buffers;
	T[] leftOver = null;
	public QueueMemoryStream()
	{
		buffers = new Queue<T[]>();
	}

	public void EnableRecord()
	{
	}
	
	/// <summary>Reads a sequence of bytes from the queued buffers and removes the bytes read.</summary>
	/// <returns>The total number of bytes read into the buffer, or zero (0) if fewer bytes than requested are available.</returns>
	/// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between <paramref name="offset" /> and (<paramref name="offset" /> + <paramref name="count" /> - 1) replaced by the bytes read from the current source.</param>
	/// <param name="offset">The zero-based byte offset in <paramref name="buffer" /> at which to begin storing the data read from the current stream.</param>
	/// <param name="count">The maximum number of bytes to be read from the current stream.</param>
	/// <exception cref="T:System.ArgumentNullException">
	///   <paramref name="buffer" /> is null.</exception>
	/// <exception cref="T:System.ArgumentOutOfRangeException">
	///   <paramref name="offset" /> is negative.</exception>
	/// <exception cref="T:System.ArgumentException">The sum of <paramref name="offset" /> and <paramref name="count" /> is larger than the buffer length.</exception>
	public int Read(T[] buffer, int offset, int count)
	{ // Same contract as stream
		int bytesReadTotal = 0;
		int remainingBytesToRead = count;
		// Either all of count is read or nothing is. A short stream returns 0 and nothing is
		// consumed.
		if (count > this.Length)
			return 0;
		lock (buffers)
		{
			// The partly consumed buffer from the last read goes first, which keeps the order of
			// elements.
			if (leftOver != null)
			{
				int bytesRead = ReadFromBufferAndTrim(ref leftOver, buffer, offset, remainingBytesToRead);
				offset += bytesRead;
				remainingBytesToRead -= bytesRead;
			}
			while ((remainingBytesToRead > 0) && (buffers.Count > 0))
			{
				var newBuffer = buffers.Dequeue();

				int bytesRead = ReadFromBufferAndTrim(ref newBuffer, buffer, offset, remainingBytesToRead);
				offset += bytesRead;
				remainingBytesToRead -= bytesRead;
				// A remainder is left only when the read stopped part way through a buffer, so the
				// loop ends after it is stored.
				if (newBuffer != null)
					leftOver = newBuffer;
			}
		}
		bytesReadTotal = count - remainingBytesToRead;
		return bytesReadTotal;
	}

	private static int ReadFromBufferAndTrim(ref T[] srcBuffer, T[] destBuffer,
			int destOffset, int remainingBytesToRead)
	{
		int bytesRead = Math.Min(srcBuffer.Length, remainingBytesToRead);
		// Array.Copy counts elements, so the lengths match for any T.
		Array.Copy(srcBuffer, 0, destBuffer, destOffset, bytesRead);
		if (bytesRead < srcBuffer.Length)  // Slow/inefficient, but "simple" to write here
			srcBuffer = Trim(srcBuffer, bytesRead);
		else
			srcBuffer = null;
		return bytesRead;
	}

	private static T[] Trim(T[] buffer, int firstByteToKeep)
	{ // Trim off the beginning of the buffer
		int newCount = buffer.Length - firstByteToKeep;
		T[] newBuffer = new T[newCount];
		Array.Copy(buffer, firstByteToKeep, newBuffer, 0, newCount);
		return newBuffer;
	}
	public bool EnableDebugMessages = false;
	
	/// <summary>Queues the whole buffer; the queue is cleared first when it holds more than 20 buffers.</summary>
	/// <param name="buffer">The buffer to queue.</param>
	/// <param name="offset">Not used.</param>
	/// <param name="count">Not used.</param>
	public void Write(T[] buffer, int offset, int count)
	{
		try
		{
			lock (buffers)
			{
				// Once more than 20 buffers wait, all of them are dropped to cap latency. The new
				// buffer is still queued.
				if (buffers.Count > 20)
				{
					buffers.Clear();
					if(EnableDebugMessages)
						Console.WriteLine("Notification: Write(byte[] buffer, int offset, int count) > 20 {0}", buffers.Count);
				}
				// The caller's array is queued as it is, not copied. The caller must not reuse it
				// after writing.
				buffers.Enqueue(buffer);
			}
		}
		catch (Exception)
		{
		}
	}
	
	/// <summary>Gets the number of queued elements.</summary>
	/// <returns>A long value representing the number of queued elements.</returns>
	public long Length
	{
		get
		{
			int total = 0;
			try
			{
				lock (buffers)
				{
					foreach (var buffer in buffers)
						total += buffer.Length;
				}
				// leftOver is read outside the lock, so the total may be stale while another
				// thread reads.
				if (leftOver != null)
					total += leftOver.Length;
			}
			catch
			{
			}
			return total;
		}
	}

	void IDisposable.Dispose()
	{
		lock (buffers)
		{
			buffers.Clear();
			// After Dispose, buffers is null, so Read or Write would throw.
			buffers = null;
		}
		leftOver = null;
	}
}
