using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

/// <summary>
/// The GDI+ drawing calls of the icon classes. Colours come as ARGB ints (Color.ToArgb) from the
/// templates; an alpha of -1 keeps the colour's own alpha, any other value (0..255) replaces it.
/// Several names are the same call: DrawImage = DrawTransparentImage, GetColor = GetColorWithAlpha
/// = ToColor. The 3-argument DrawRectangle is a fill.
/// </summary>
internal static class GraphicsHelper
{
    internal static Color GetColor(int argb, int alpha)
    {
        Color color = Color.FromArgb(argb);
        if (alpha < 0)
            return color;
        return Color.FromArgb(alpha, color);
    }

    internal static Color GetColor(Color color)
    {
        return color;
    }

    internal static Color GetColorWithAlpha(int argb, int alpha) => GetColor(argb, alpha);

    internal static Color ToColor(int argb, int alpha) => GetColor(argb, alpha);

    /// <summary>
    /// The dimmed form of a colour: the same colour at half its alpha.
    /// </summary>
    internal static Color Dimmed(Color color)
    {
        return Color.FromArgb(color.A / 2, color);
    }

    /// <summary>
    /// Draws the image stretched into rect, its opacity multiplied by alpha (1 = as is, 0.35 =
    /// dimmed to 35%).
    /// </summary>
    internal static void DrawTransparentImage(Graphics g, Image image, Rectangle rect, float alpha)
    {
        if (alpha >= 1f)
        {
            g.DrawImage(image, rect);
            return;
        }
        ColorMatrix matrix = new ColorMatrix();
        matrix.Matrix33 = alpha;
        using (ImageAttributes attributes = new ImageAttributes())
        {
            attributes.SetColorMatrix(matrix);
            g.DrawImage(image, rect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
        }
    }

    internal static void DrawImage(Graphics g, Image image, Rectangle rect, float alpha) => DrawTransparentImage(g, image, rect, alpha);

    /// <summary>
    /// Fills rect with color.
    /// </summary>
    internal static void DrawRectangle(Graphics g, Color color, Rectangle rect)
    {
        using (SolidBrush brush = new SolidBrush(color))
        {
            g.FillRectangle(brush, rect);
        }
    }

    /// <summary>
    /// Clips all later drawing to rect, until ResetClip.
    /// </summary>
    internal static void SetClip(Graphics g, Rectangle rect)
    {
        g.SetClip(rect);
    }

    /// <summary>
    /// Ends the clip set by SetClip.
    /// </summary>
    internal static void ResetClip(Graphics g)
    {
        g.ResetClip();
    }

    internal static void DrawLine(Graphics g, Color color, int x1, int y1, int x2, int y2, int width)
    {
        using (Pen pen = new Pen(color, width))
        {
            g.DrawLine(pen, x1, y1, x2, y2);
        }
    }

    internal static void DrawRectangleOutline(Graphics g, Color color, Rectangle rect, int width)
    {
        using (Pen pen = new Pen(color, width))
        {
            g.DrawRectangle(pen, rect);
        }
    }

    /// <summary>
    /// Fills the circle (or ellipse) inside rect: a slider knob or an indicator dot.
    /// </summary>
    internal static void FillEllipse(Graphics g, Color color, Rectangle rect)
    {
        using (SolidBrush brush = new SolidBrush(color))
        {
            g.FillEllipse(brush, rect);
        }
    }

    /// <summary>
    /// Fills rect with rounded corners: the body of an indicator. A radius of -1 rounds the ends
    /// fully (half the height), so a dot inset by a sixth of the height sits centred in either end.
    /// </summary>
    internal static void FillRoundedRectangle(Graphics g, Color color, Rectangle rect, int radius)
    {
        if (radius < 0)
            radius = rect.Height / 2;
        using (SolidBrush brush = new SolidBrush(color))
        {
            if (radius == 0)
            {
                g.FillRectangle(brush, rect);
                return;
            }
            int diameter = 2 * radius;
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddArc(rect.Left, rect.Top, diameter, diameter, 180, 90);
                path.AddArc(rect.Right - diameter, rect.Top, diameter, diameter, 270, 90);
                path.AddArc(rect.Right - diameter, rect.Bottom - diameter, diameter, diameter, 0, 90);
                path.AddArc(rect.Left, rect.Bottom - diameter, diameter, diameter, 90, 90);
                path.CloseFigure();
                g.FillPath(brush, path);
            }
        }
    }

    internal static int GetImageWidth(Image image)
    {
        return image.Width;
    }

    internal static int GetImageHeight(Image image)
    {
        return image.Height;
    }

    /// <summary>
    /// Reads an image file into a bitmap of its own, so the file is not kept open.
    /// </summary>
    internal static Image LoadIconFromFile(string path)
    {
        using (Image image = Image.FromFile(path))
        {
            return new Bitmap(image);
        }
    }
}
