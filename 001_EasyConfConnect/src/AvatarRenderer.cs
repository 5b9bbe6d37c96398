/*
 * Draws a participant's initials avatar. An irregular six-sided outline with rounded corners is
 * filled with a diagonal gradient that runs from the given colour to a darker shade. The initials
 * are then rendered as a white text image and drawn centred in a box in the middle. The outline
 * comes from cjo, which drops repeated points with RemoveConsecutiveDuplicates and measures sides
 * with DistanceTo before building one Bezier curve per corner. GetInitials builds upper-case
 * initials from a first and last name.
 */
using GalmeTo;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

internal static partial class AvatarRenderer
{

    private static readonly System.Drawing.Size DefaultSize = new System.Drawing.Size(300, 300);

    /// <summary>
    /// The returned bitmap belongs to the caller, who must dispose it; only the pixels inside the
    /// rounded outline and the text are painted over the new bitmap.
    /// </summary>
    internal static Bitmap CreateInitialsAvatar(ParticipantContainer participant, Color color, Size size)
    {

        string text = participant.ParticipantData.GetInitials();
        Bitmap bitmap = new Bitmap(size.Width, size.Height);
        Graphics graphics = Graphics.FromImage(bitmap);
        try {
            graphics.SmoothingMode = SmoothingMode.HighSpeed;
            graphics.CompositingQuality = CompositingQuality.HighSpeed;
            // The gradient runs from the top-left corner in the given colour to the bottom-right
            // corner in ControlPaint.Dark of it.
            LinearGradientBrush linearGradientBrush = new LinearGradientBrush(new Point(0, 0), new Point(size.Width, size.Height), color, ControlPaint.Dark(color));
            try
            {
                List<PointF> list = new List<PointF>();
                // The six corners are percentages of the size, worked out in integer arithmetic
                // before the float cast, so fractions are dropped. For 300x300 they are (105,3),
                // (249,39), (294,183), (192,297), (45,264) and (0,117). For a width of 50, 35%
                // gives 17, not 17.5.
                list.Add(new PointF((float)(size.Width * 35 / 100), (float)(size.Height / 100)));
                list.Add(new PointF((float)(size.Width * 83 / 100), (float)(size.Height * 13 / 100)));
                list.Add(new PointF((float)(size.Width * 98 / 100), (float)(size.Height * 61 / 100)));
                list.Add(new PointF((float)(size.Width * 64 / 100), (float)(size.Height * 99 / 100)));
                list.Add(new PointF((float)(size.Width * 15 / 100), (float)(size.Height * 88 / 100)));
                List<PointF> list2 = list;
                float num = 0f;
                list2.Add(new PointF(num, (float)(size.Height * 39 / 100)));
                // The corner radius is 3% of the width, which is 9 for a width of 300. With loop
                // set, the figure is closed, so FillPath fills the whole shape.
                GraphicsPath graphicsPath = cjo(list, size.Width * 3 / 100, loop: true);
                graphics.FillPath(linearGradientBrush, graphicsPath);
                graphicsPath.Dispose();
            }
            finally
            {
                ((IDisposable)linearGradientBrush).Dispose();
            }
            // The text is white Arial at a third of the height (100 for 300), laid out across the
            // full width. If no image comes back, only the shape is drawn.
            Image image = TextRenderer.RenderTextImage(text, size.Width, 0, Color.White, "Arial", size.Height / 3, "Arial", EnumAllignment.Center);
            if (image != null)
            {
                // The text box covers the middle 70% of the width and 45% of the height, starting
                // 30% down. For 300x300 it is x 45, y 90, 210 wide and 135 tall.
                RectangleF rectangleF = new RectangleF((float)size.Width * 0.15f, (float)size.Height * 0.3f, (float)size.Width * 0.7f, (float)size.Height * 0.45f);
                // GetRectangle is given the image size, this box and centre alignment both ways,
                // and the image is drawn into the rectangle it returns.
                RectangleF rect = LayoutHelper.GetRectangle(image.Width, image.Height, rectangleF, 0f, HorizontalAlignmentEnum.Center, VerticalAlignmentEnum.Center, 10000f, 10000f);
                graphics.DrawImage(image, rect);
                image.Dispose();
            }
        }
        finally
        {
            if (graphics != null)
            {
                ((IDisposable)graphics).Dispose();
            }
        }
        return bitmap;
    }

    /// <summary>
    /// The outline through the points with each corner rounded: the curve starts and ends radius
    /// away from the corner along its two sides, but at most half-way along either side, so the
    /// curves of neighbouring corners never cross. Repeated points are dropped first. With loop
    /// the outline is closed. The caller disposes the path.
    /// </summary>
    private static GraphicsPath cjo(List<PointF> points, float radius, bool loop)
    {
        // Repeated points must go first: a zero-length side would make toPrevious or toNext zero,
        // and the divisions below would give no usable point.
        List<PointF> corners = RemoveConsecutiveDuplicates(points);
        GraphicsPath path = new GraphicsPath();
        int count = corners.Count;
        for (int i = 0; i < count; i++)
        {
            PointF corner = corners[i];
            // Neighbours wrap around the list. With 6 corners, i = 0 takes index 5 as its previous
            // corner, and i = 5 takes index 0 as its next.
            PointF previous = corners[(i + count - 1) % count];
            PointF next = corners[(i + 1) % count];
            float toPrevious = corner.DistanceTo(previous);
            float toNext = corner.DistanceTo(next);
            // Example: sides of 10 and 40 with radius 9 give r = min(9, 5) = 5.
            float r = Math.Min(radius, Math.Min(toPrevious, toNext) / 2f);
            // start and end each lie r along a side from the corner, found by scaling that side's
            // vector by r over its length.
            PointF start = new PointF(corner.X + (previous.X - corner.X) * r / toPrevious, corner.Y + (previous.Y - corner.Y) * r / toPrevious);
            PointF end = new PointF(corner.X + (next.X - corner.X) * r / toNext, corner.Y + (next.Y - corner.Y) * r / toNext);
            // A quadratic curve with the corner as its control point, as a cubic Bezier; the
            // path joins it to the previous curve with a straight side.
            PointF control1 = new PointF(start.X + (corner.X - start.X) * 2f / 3f, start.Y + (corner.Y - start.Y) * 2f / 3f);
            PointF control2 = new PointF(end.X + (corner.X - end.X) * 2f / 3f, end.Y + (corner.Y - end.Y) * 2f / 3f);
            path.AddBezier(start, control1, control2, end);
        }
        if (loop)
        {
            path.CloseFigure();
        }
        return path;
    }

    /// <summary>
    /// The first letters of the first and last name, in capitals: "Ada Lovelace" gives "AL". A
    /// missing name adds nothing.
    /// </summary>
    internal static string GetInitials(this GlobalSharedDataLib.GalmeTo.Models.ParticipantData participant)
    {
        string initials = string.Empty;
        if (!string.IsNullOrEmpty(participant.FirstName))
            initials += participant.FirstName.Substring(0, 1);
        if (!string.IsNullOrEmpty(participant.LastName))
            initials += participant.LastName.Substring(0, 1);
        return initials.ToUpperInvariant();
    }

    /// <summary>
    /// An item is kept only if it differs from the last kept one, and the comparison starts from
    /// the list's last item, so the list is treated as a ring: [A, A, B, A] gives [B, A]. The list
    /// needs at least one item, because the first read is at index Count - 1.
    /// </summary>
    private static List<T> RemoveConsecutiveDuplicates<T>(List<T> items)
    {
        List<T> list = new List<T>();
        T pre = items[items.Count - 1];
        foreach (T item in items)
        {
            if (!item.Equals(pre))
            {
                list.Add(item);
                pre = item;
            }
        }
        return list;
    }

    /// <summary>
    /// This is the straight-line distance: from (0,0) to (3,4) it is 5.
    /// </summary>
    public static float DistanceTo(this PointF point, PointF other)
    {
        float num = point.X - other.X;
        float num2 = point.Y - other.Y;
        return (float)Math.Sqrt(num * num + num2 * num2);
    }
}
