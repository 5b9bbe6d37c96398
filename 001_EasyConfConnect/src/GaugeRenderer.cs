/// <summary>
/// Draws a vertical gauge centred in a rectangle and padded by p at top and bottom: a track in
/// colour b, then a level bar and a knob of radius r in colour e, plus a thick marker line when
/// marker is not negative.
/// </summary>
internal static class GaugeRenderer
{
    internal static void DrawGauge(System.Drawing.Graphics a, System.Drawing.Color b, System.Drawing.Color e, System.Drawing.Rectangle l, int p, int r, float level, float marker)
    {
        int s = l.Left + l.Width / 2;
        int h = l.Bottom - p;
        int i = l.Top + p;
        int j = h - i;
        GraphicsHelper.DrawLine(a, b, s, h, s, i, 2);
        // level is a fraction of the padded height, measured up from the bottom; with Top 0,
        // Height 100 and p 10, h=90, i=10 and j=80, so level 0.5 puts u at 50.
        int u = (int)(h - j * level);
        GraphicsHelper.DrawLine(a, e, s, h, s, u, 2);
        System.Drawing.Rectangle realy = new System.Drawing.Rectangle(s - r, u - r, 2 * r, 2 * r);
        GraphicsHelper.FillEllipse(a, e, realy);
        if (marker >= 0f)
        {
            int n = (int)(h - j * marker);
            GraphicsHelper.DrawLine(a, e, s, h, s, n, 10);
        }
    }
}
