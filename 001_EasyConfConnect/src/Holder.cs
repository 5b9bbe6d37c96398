using System;
using System.Runtime.InteropServices;

/// <summary>
/// Keeps one value at a fixed address while native code uses it. An array is pinned as it is, so
/// Address() is the address of its first element; any other value lives in a pinned one-element array,
/// so a struct's fields set through Value() are the bytes native code reads and writes.
/// </summary>
internal sealed class Holder<T> : IDisposable
{
    private readonly T[] cell;

    private GCHandle pin;

    public Holder(T value)
    {
        cell = new T[] { value };
        pin = GCHandle.Alloc(value is Array ? (object)value : cell, GCHandleType.Pinned);
    }

    /// <summary>The held value in place.</summary>
    internal ref T Value()
    {
        return ref cell[0];
    }

    /// <summary>The pinned address handed to native code.</summary>
    internal IntPtr Address()
    {
        return pin.AddrOfPinnedObject();
    }

    public void Dispose()
    {
        if (pin.IsAllocated)
        {
            pin.Free();
        }
    }
}
