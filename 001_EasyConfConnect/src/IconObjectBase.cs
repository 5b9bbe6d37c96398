/*
 * Base for icon objects wrapped in a ClassIconObjectPair. It supplies default hit testing and
 * picking, and leaves positioning, resizing, moving, corner setting and rendering to subclasses.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

using NameSpaceSynopticEditor;

public abstract class IconObjectBase : ClassIconObjectPair
{
    protected IconObjectBase(ClassIconObject iconObject) : base(iconObject)
    {
    }

    /// <summary>
    /// Tests the point against the rectangle iconobject.GetRectangle returns for this offset and
    /// size; Rectangle.Contains counts the left and top edges but not the right and bottom ones.
    /// </summary>
    internal virtual Boolean HitTest(Int32 x, Int32 y, Int32 offsetX, Int32 offsetY, Size size)
    {
        Rectangle rectangle = iconobject.GetRectangle(offsetX, offsetY, size);
        return rectangle.Contains(x, y);
    }

    /// <summary>
    /// By default picks this object itself, whatever the coordinates.
    /// </summary>
    internal virtual ClassIconObjectPair GetObjectAt(Int32 x, Int32 y)
    {
        return this;
    }

    internal abstract void SetLocation(Int32 x, Int32 y);

    internal abstract void SetSize(Int32 width, Int32 height);

    internal abstract void Offset(Int32 dx, Int32 dy);

    internal abstract void Render(Bitmap bitmap, GCHandle handle, RenderContext context, Graphics graphics, ClassTemplateLayout layout);

    internal abstract void SetCorners(Point topLeft, Point bottomRight);
}
