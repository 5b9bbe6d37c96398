/*
 * Groups a rectangle, an arbitrary tag object and an enum value; bounds and tag are reached only
 * through getter and setter pairs, while kind is a plain field that the constructor sets directly.
 */
using System;
using System.Drawing;

internal sealed class RegionInfo
{
    private Rectangle _bounds;
    private object _tag;
    internal Enum kind;

    internal RegionInfo(Rectangle bounds, object tag, Enum kind)
    {
        SetBounds(bounds);
        SetTag(tag);
        this.kind = kind;
    }

    internal Rectangle GetBounds()
    {
        return _bounds;
    }

    internal void SetBounds(Rectangle bounds)
    {
        _bounds = bounds;
    }

    internal object GetTag()
    {
        return _tag;
    }

    internal void SetTag(object tag)
    {
        _tag = tag;
    }
}
