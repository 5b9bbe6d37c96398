/*
 * Reads a native record through an int pointer: four integers, a four-byte signature, then three
 * pointers to null-terminated 8-bit strings holding the name, path and description.
 */
using System;

internal sealed class ProcessHeader
{
    public int Major;

    public int Minor;

    public int Build;

    public int Revision;

    public string Signature;

    public string Name;

    public string Path;

    public string Description;

    public unsafe ProcessHeader(int* data)
    {
        this.Major = *data;
        data++;
        this.Minor = *data;
        data++;
        this.Build = *data;
        data++;
        this.Revision = *data;
        data++;
        this.Signature = new string((sbyte*)data, 0, 4);
        data++;
        // In a 64-bit process another four bytes are skipped so that the string pointers start on
        // an eight-byte boundary.
        if (8 == IntPtr.Size)
        {
            data++;
        }
        sbyte** ptr = (sbyte**)data;
        this.Name = new string(*ptr);
        ptr++;
        this.Path = new string(*ptr);
        ptr++;
        this.Description = new string(*ptr);
    }
}
