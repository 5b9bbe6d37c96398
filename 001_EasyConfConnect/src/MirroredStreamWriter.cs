/*
 * Writes lines to a file and, when Mirror is set, also to a second TextWriter, which receives each
 * line first.
 */
using System;

/// <summary>
/// Only the two WriteLine overloads are mirrored; other Write calls reach the file alone.
/// </summary>
public sealed class MirroredStreamWriter : System.IO.StreamWriter
{
    public System.IO.TextWriter Mirror = null;

    public MirroredStreamWriter(String path, bool append) : base(path, append)
    {
    }

    public override void WriteLine(string value)
    {
        if (Mirror != null)
        {
            Mirror.WriteLine(value);
        }

        base.WriteLine(value);
    }

    public override void WriteLine(string value, params object[] arg)
    {
        if (Mirror != null)
        {
            Mirror.WriteLine(value, arg);
        }

        base.WriteLine(value, arg);
    }
}
