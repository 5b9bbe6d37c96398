using GalmeTo;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

internal static partial class AvatarRenderer
{

    private static readonly System.Drawing.Size DefaultSize = new System.Drawing.Size(300, 300);

    internal static Bitmap CreateInitialsAvatar(ParticipantContainer participant, Color color, Size size)
    {

        string text = participant.ParticipantData.GetInitials();
        Bitmap bitmap = new Bitmap(size.Width, size.Height);
        Graphics graphics = Graphics.FromImage(bitmap);
        try {
            graphics.SmoothingMode = SmoothingMode.HighSpeed;
            graphics.CompositingQuality = CompositingQuality.HighSpeed;
            // The gradient runs from the top-left to the bottom-right, from color to its darker
            // shade.
            LinearGradientBrush linearGradientBrush = new LinearGradientBrush(new Point(0, 0), new Point(size.Width, size.Height), color, ControlPaint.Dark(color));
            try
            {
                List<PointF> list = new List<PointF>();
                // Each vertex is a percentage of the size, multiplied before dividing in integer
                // math. At 300×300 the first vertex is (105, 3).
                list.Add(new PointF((float)(size.Width * 35 / 100), (float)(size.Height / 100)));
                list.Add(new PointF((float)(size.Width * 83 / 100), (float)(size.Height * 13 / 100)));
                list.Add(new PointF((float)(size.Width * 98 / 100), (float)(size.Height * 61 / 100)));
                list.Add(new PointF((float)(size.Width * 64 / 100), (float)(size.Height * 99 / 100)));
                list.Add(new PointF((float)(size.Width * 15 / 100), (float)(size.Height * 88 / 100)));
                List<PointF> list2 = list;
                float num = 0f;
                list2.Add(new PointF(num, (float)(size.Height * 39 / 100)));
                GraphicsPath graphicsPath = cjo(list, size.Width * 3 / 100, loop: true);
                graphics.FillPath(linearGradientBrush, graphicsPath);
                graphicsPath.Dispose();
            }
            finally
            {
                ((IDisposable)linearGradientBrush).Dispose();
            }
            Image image = TextRenderer.RenderTextImage(text, size.Width, 0, Color.White, "Arial", size.Height / 3, "Arial", EnumAllignment.Center);
            if (image != null)
            {
                // The initials are fitted into a box spanning 15–85% of the width and 30–75% of
                // the height. At 300×300 that is (45, 90, 210, 135).
                RectangleF rectangleF = new RectangleF((float)size.Width * 0.15f, (float)size.Height * 0.3f, (float)size.Width * 0.7f, (float)size.Height * 0.45f);
                RectangleF rect = LayoutHelper.ccp(image.Width, image.Height, rectangleF, 0f, HorizontalAlignmentEnum.Center, VerticalAlignmentEnum.Center, 10000f, 10000f);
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
        // The Graphics is already disposed. The caller owns the bitmap and must dispose it.
        return bitmap;
    }

    private static List<T> RemoveConsecutiveDuplicates<T>(List<T> items)
    {
        List<T> list = new List<T>();
        // Seeding with the last item treats the list as a closed loop, so a leading item equal to
        // the last is dropped. [A, A, B, A] gives [B, A]. An empty list throws here.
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

    public static float DistanceTo(this PointF point, PointF other)
    {
        float num = point.X - other.X;
        float num2 = point.Y - other.Y;
        // Euclidean distance, for example (0,0) to (3,4) gives 5.
        return (float)Math.Sqrt(num * num + num2 * num2);
    }
}
