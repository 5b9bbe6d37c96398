/// <summary>
/// Paints a status pill: a rounded bar whose colour depends on the state and the enabled flag, and
/// a white dot. The dot sits at the left for Unknown or any other value, in the centre for
/// InProgress and at the right for OK. DrawIndicator returns the bar's rectangle.
/// </summary>
internal sealed class IndicatorPainter
{
    /// <summary>
    /// Each colour passes through GraphicsHelper.GetColor once, when the static fields are
    /// initialised.
    /// </summary>
    private static System.Drawing.Color disabledColor = GraphicsHelper.GetColor(System.Drawing.Color.FromArgb(96, 96, 96));
    private static System.Drawing.Color dotColor = GraphicsHelper.GetColor(System.Drawing.Color.White);
    private static System.Drawing.Color okColor = GraphicsHelper.GetColor(System.Drawing.Color.FromArgb(62, 181, 73));
    private static System.Drawing.Color unknownColor = GraphicsHelper.GetColor(System.Drawing.Color.FromArgb(200, 200, 200));
    private static System.Drawing.Color inProgressColor = GraphicsHelper.GetColor(System.Drawing.Color.FromArgb(211, 196, 0));
    internal static System.Drawing.Rectangle DrawIndicator(IndicatorState status, System.Drawing.Graphics g, System.Drawing.Rectangle targetRect, bool big, bool enabled, bool inactive)
    {
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        System.Drawing.Color color;
        int maxWidth = big ? targetRect.Width : 45;
        int maxHeight = big ? targetRect.Height : 30;
        System.Drawing.Rectangle iconRect = LayoutHelper.GetRectangle(16f, 10f, targetRect, 2f, GalmeTo.HorizontalAlignmentEnum.Center, GalmeTo.VerticalAlignmentEnum.Center, maxWidth, maxHeight);
        // The dot is a square of the bar's height less a sixth on each side; for a 45 by 30 bar,
        // inset is 5, dimension 20 and travel 45-20-10 = 15, so InProgress shifts the dot 7 and OK
        // shifts it 15.
        int inset = iconRect.Height / 6;
        int dimension = iconRect.Height - 2 * inset;
        System.Drawing.Rectangle dotRect = new System.Drawing.Rectangle(iconRect.Left + inset, iconRect.Top + inset, dimension, dimension);
        int travel = iconRect.Width - dimension - 2 * inset;
        switch (status)
        {
            case IndicatorState.InProgress:
            color = enabled ? inProgressColor : disabledColor;
            dotRect.Offset(travel / 2, 0);
            break;
            case IndicatorState.OK:
            color = enabled ? okColor : disabledColor;
            dotRect.Offset(travel, 0);
            break;
            case IndicatorState.Unknown:
            default:
            color = enabled ? unknownColor : disabledColor;
            dotRect.Offset(0, 0);
            break;
        }
        // Dimming comes after the enabled choice, so an indicator that is both disabled and
        // inactive is drawn in a dimmed gray.
        if (inactive)
        {
            color = GraphicsHelper.Dimmed(color);
        }
        GraphicsHelper.FillRoundedRectangle(g, color, new System.Drawing.Rectangle(iconRect.X, iconRect.Y, iconRect.Width, iconRect.Height), -1);
        GraphicsHelper.FillEllipse(g, dotColor, dotRect);
        return iconRect;
    }
}
