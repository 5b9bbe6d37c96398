using System;
using System.Linq;

public static class GraphicsExtensions
{
    /// <summary>
    /// Pivots on the centre of dRect and draws the source rectangle (x, y, w, h in unit) into it.
    /// Errors are logged, not thrown.
    /// </summary>
    public static void DrawRotatedImage(this System.Drawing.Graphics target, System.Drawing.Image image, System.Drawing.Rectangle dRect, int x, int y, int w, int h, System.Drawing.GraphicsUnit unit, int angle)
    {
        bool restoreTransform = false;
        try
        {
            restoreTransform = angle != 0;
            if (restoreTransform)
            {
                // C# % keeps the sign, so -450 % 360 is -90, and adding 360 below gives 270.
                var a = angle % 360;
                angle = a;
                var neg = angle < 0;
                if (neg) angle += 360;

                var dCenter = new System.Drawing.PointF(dRect.X + dRect.Width / 2f, dRect.Y + dRect.Height / 2f);
                // Translate, rotate and translate back so the turn pivots on dRect's centre, e.g.
                // dRect (10,20,100,50) turns about (60,45).
                target.TranslateTransform(dCenter.X, dCenter.Y);
                target.RotateTransform(angle);
                target.TranslateTransform(-dCenter.X, -dCenter.Y);
            }

            target.DrawImage(image, dRect, x, y, w, h, unit);
        }
        catch (Exception exc)
        {
            AppUtilities.LogMessage(string.Format(StringTable.ctw(-1219229629), image.Width, image.Height, dRect.Width, dRect.Height, angle, exc));
        }
        finally
        {
            // Runs even when angle is 0, so any transform the caller had set on target is replaced
            // by identity.
            target.ResetTransform();
        }
    }


    /// <summary>
    /// The radius is capped at half the shorter side, so opposite corner arcs never overlap. For
    /// example, 100x30 with radius 20 uses 15. The caller disposes the returned path.
    /// </summary>
    public static System.Drawing.Drawing2D.GraphicsPath CreateRoundedRectanglePath(System.Drawing.Rectangle rect, int radius)
    {
        radius = Math.Min(radius, rect.Height / 2);
        radius = Math.Min(radius, rect.Width / 2);


        var diameter = radius * 2;
        var size = new System.Drawing.Size(diameter, diameter);
        var arc = new System.Drawing.Rectangle(rect.Location, size);
        var path = new System.Drawing.Drawing2D.GraphicsPath();

        // With radius 0 the arcs would have zero size, so a plain rectangle is added instead.
        var noRounding = radius == 0;
        if (noRounding)
        {
            path.AddRectangle(rect);
            return path;
        }


        // top left arc 
        path.AddArc(arc, 180, 90);

        // top right arc 
        arc.X = rect.Right - diameter;
        // Corners go clockwise from top-left, so each arc starts where the previous edge ends and
        // CloseFigure joins bottom-left back to top-left.
        path.AddArc(arc, 270, 90);

        // bottom right arc 
        arc.Y = rect.Bottom - diameter;
        path.AddArc(arc, 0, 90);

        // bottom left arc
        arc.X = rect.Left;
        path.AddArc(arc, 90, 90);

        path.CloseFigure();

        return path;
    }




    /// <summary>
    /// Draws a rounded-corner rectangle.
    /// </summary>
    /// <param name="g">Graphics surface.May not be null.</param>
    /// <param name="p">Pen that draws the border.May not be null.</param>
    /// <param name="rect">Rectangle representing the bounds of the shape.</param>
    /// <param name="radius">Radius of the corners.</param>
    public static void DrawRoundedRectangle(this System.Drawing.Graphics g, System.Drawing.Pen p, System.Drawing.Rectangle rect, int radius)
    {
        var prot = g == null;
        if (prot)
            throw new ArgumentNullException(StringTable.ctw(-1219229567));

        var prot2 = p == null;
        if (prot2)
            throw new ArgumentNullException(StringTable.ctw(-1219229514));

        using (var path = GraphicsExtensions.CreateRoundedRectanglePath(rect, radius))
        {
            // AntiAlias stays set on g after this returns.
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.DrawPath(p, path);
        }
    }




    /// <summary>
    /// Fills a rounded-corner rectangle.
    /// </summary>
    /// <param name="g">Graphics surface.May not be null.</param>
    /// <param name="b">Brush used to fill the rectangle.May not be null.</param>
    /// <param name="rect">Rectangle representing the bounds of the shape.</param>
    /// <param name="radius">Radius of the corners.</param>
    public static void FillRoundedRectangle(this System.Drawing.Graphics g, System.Drawing.Brush b, System.Drawing.Rectangle rect, int radius)
    {
        var prot = g == null;
        if (prot)
            throw new ArgumentNullException(StringTable.ctw(-1219229509));

        var prot2 = b == null;
        if (prot2)
            throw new ArgumentNullException(StringTable.ctw(-1219229536));

        using (var path = GraphicsExtensions.CreateRoundedRectanglePath(rect, radius))
        {
            // AntiAlias stays set on g after this returns.
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.FillPath(b, path);
        }
    }


    /// <summary>
    /// Draws a segment of a ring around a point.
    /// </summary>
    /// <param name="g">The <see cref="System.Drawing.Graphics"/> to draw onto.</param>
    /// <param name="p">Point the arc shall circulate.</param>
    /// <param name="r">Outer radius of the ring.</param>
    /// <param name="rr">Inner radius of the ring.</param>
    /// <param name="sa">The starting angle of the arc.</param>
    /// <param name="sp">The angle that spans between the start and the end of the arc.</param>
    /// <param name="f">A Brush to fill the ring.</param>
    /// <param name="drawPen">A Pen to draw the border of the ring.</param>
    public static void DrawDonutSegment(this System.Drawing.Graphics g, System.Drawing.Point p,
        int rr, int r, int sa, int sp, System.Drawing.Brush f, System.Drawing.Pen drawPen)
    {
        // Adjust due to the startangle correlation
        sa -= 90;

        // These are bounding squares of the two circles, e.g. p (50,50) with r 20 gives
        // (30,30,40,40). Note that rr, the inner radius, comes before r in the signature.
        var rect = new System.Drawing.Rectangle(p.X - r, p.Y - r, 2 * r, 2 * r);
        var rectIn = new System.Drawing.Rectangle(p.X - rr, p.Y - rr, 2 * rr, 2 * rr);

        // A zero inner radius becomes a solid pie, which is only filled; drawPen is not used on
        // this path.
        var inner = rr == 0;
        if (inner)
        {
            g.FillPie(f, rect, sa, sp);
        }
        else
        {
            using (var path = new System.Drawing.Drawing2D.GraphicsPath())
            {
                path.AddArc(rect, sa, sp);
                // The inner arc runs backwards from the end angle, so both arcs trace one closed
                // outline.
                path.AddArc(rectIn, sa + sp, -sp);
                path.CloseFigure();
                if (f != null)
                {
                    g.FillPath(f, path);

                }
                if (drawPen != null)
                {
                    g.DrawPath(drawPen, path);

                }
            }
        }
    }




    /// <summary>
    /// Calculates foreground color (black or white) based on background color
    /// </summary>
    /// <param name="background">The background color</param>
    /// <returns>Foreground color</returns>
    public static System.Drawing.Color ContrastingTextColor(this System.Drawing.Color background)
    {
        var color = background.IsDarkColor() ? System.Drawing.Color.White : System.Drawing.Color.Black;
        return color;
    }

    /// <summary>
    /// Calculates whether the specified color is dark.
    /// </summary>
    /// <param name="color">The color.</param>
    /// <returns><c>true</c> if the specified color is dark; otherwise, <c>false</c>.</returns>
    public static bool IsDarkColor(this System.Drawing.Color color)
    {
        // Rec. 709 luma weights, with 127.5 as the midpoint of 0..255. Pure green gives 182.4 (not
        // dark) and pure blue 18.4 (dark). Alpha is ignored.
        var whiteness = 0.2126 * color.R + 0.7152 * color.G + 0.0722 * color.B;
        var color2 = whiteness < 127.5;
        return color2;
    }
}
