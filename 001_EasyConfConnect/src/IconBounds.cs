/*
 * Holds an integer rectangle as a mutable value type: position X, Y plus Width and Height.
 */
using System;

public struct IconBounds
{
    public IconBounds(Int32 x, Int32 y, Int32 width, Int32 height)
    {
        this.X = x;
        this.Y = y;
        this.Width = width;
        this.Height = height;
    }

    public Int32 X;

    public Int32 Y;

    public Int32 Width;

    public Int32 Height;
}
