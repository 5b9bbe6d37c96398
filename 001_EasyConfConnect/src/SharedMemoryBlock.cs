/*
 * Wraps a named memory-mapped file as a raw byte pointer and offers typed reads and writes at byte
 * offsets from the start of the view. One constructor creates or opens a mapping of a given size,
 * and the other opens an existing mapping and takes its size from the view. Both record an
 * exception in hasFailed instead of throwing. Close releases the pointer, the view and the
 * mapping, then marks the block disposed.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Text;

internal sealed class SharedMemoryBlock
{
    [DllImport("msvcrt.dll", EntryPoint = "memset", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
    internal static extern IntPtr memset(IntPtr dest, int c, int byteCount);

    /// <summary>
    /// Acquired from the view handle in the constructor and zeroed by Close; every accessor offsets
    /// from it without checking capacity or disposal.
    /// </summary>
    private unsafe byte* ptr;
    MemoryMappedFile mmf;
    MemoryMappedViewAccessor accessor = null;
    internal int capacity = 0;
    internal bool isDisposed = false;
    /// <summary>
    /// Set when construction threw, in which case the pointer and capacity stay unset, so callers
    /// must check it before reading or writing.
    /// </summary>
    internal bool hasFailed = false;

    internal unsafe SharedMemoryBlock(string name, int byteLength)
    {
        try
        {
            mmf = MemoryMappedFile.CreateOrOpen(name, byteLength, MemoryMappedFileAccess.ReadWrite);
            accessor = mmf.CreateViewAccessor();
            accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr);

            capacity = byteLength;
        }
        catch
        {
            hasFailed = true;
        }
    }

    internal unsafe SharedMemoryBlock(string name)
    {
        try
        {
            mmf = MemoryMappedFile.OpenExisting(name);
            accessor = mmf.CreateViewAccessor();
            accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr);

            capacity = (int)accessor.Capacity;
        }
        catch
        {
            hasFailed = true;
        }
    }

    /// <summary>
    /// The pointer is released before the view is disposed, because AcquirePointer took a reference
    /// on the view handle that ReleasePointer must match.
    /// </summary>
    internal unsafe void Close()
    {
        accessor.SafeMemoryMappedViewHandle.ReleasePointer();
        accessor.Dispose();
        mmf.Dispose();
        mmf = null;
        accessor = null;

        ptr = (byte*)IntPtr.Zero;
        isDisposed = true;
    }

    internal unsafe IntPtr PointerAt(int position)
    {
        IntPtr x = IntPtr.Add(new IntPtr(ptr), position);

        return x;
    }

    internal void WriteByte(int position, byte value)
    {
        Marshal.WriteByte(PointerAt(position), value);
    }

    internal void WriteInt64(int position, long value)
    {
        Marshal.WriteInt64(PointerAt(position), value);
    }

    internal void WriteInt32(int position, Int32 value)
    {
        Marshal.WriteInt32(PointerAt(position), value);
    }

    internal void WriteInt16(int position, Int16 value)
    {
        Marshal.WriteInt16(PointerAt(position), value);
    }

    internal byte ReadByte(int position)
    {
        byte x = Marshal.ReadByte(PointerAt(position));

        return x;
    }

    internal long ReadInt64(int position)
    {
        long x = Marshal.ReadInt64(PointerAt(position));

        return x;
    }

    internal int ReadInt32(int position)
    {
        int x = Marshal.ReadInt32(PointerAt(position));

        return x;
    }

    internal Int16 ReadInt16(int position)
    {
        Int16 x = Marshal.ReadInt16(PointerAt(position));

        return x;
    }

    internal string ReadString(int position, int length)
    {
        string x = Marshal.PtrToStringAnsi(PointerAt(position), length);

        return x;
    }

    internal void FillRange(int position, int byteLength, byte value)
    {
        // memset takes the fill value as an int but writes only its low byte, so each of the
        // byteLength bytes gets value.
        memset(PointerAt(position), value, byteLength);                   // C# Hack 
    }

    internal void ClearBuffer()
    {
        memset(PointerAt(0), 0, capacity);      // C# Hack
    }

    internal void WriteString(int position, string value)
    {
        // The appended NUL ends the string C-style, and ASCII encoding turns any non-ASCII char
        // into '?', so value's length plus one bytes are written.
        value += "\0";
        byte[] buff = Encoding.ASCII.GetBytes(value);

        Marshal.Copy(buff, 0, PointerAt(position), buff.Length);

        Marshal.PtrToStringAnsi(PointerAt(position), 32);
    }
}
