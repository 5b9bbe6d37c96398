internal sealed class IndicatorPainter
{
    private static System.Drawing.Color disabledColor = GraphicsHelper.qt(System.Drawing.Color.FromArgb(96, 96, 96));
    private static System.Drawing.Color dotColor = GraphicsHelper.qt(System.Drawing.Color.White);
    private static System.Drawing.Color okColor = GraphicsHelper.qt(System.Drawing.Color.FromArgb(62, 181, 73));
    private static System.Drawing.Color unknownColor = GraphicsHelper.qt(System.Drawing.Color.FromArgb(200, 200, 200));
    private static System.Drawing.Color inProgressColor = GraphicsHelper.qt(System.Drawing.Color.FromArgb(211, 196, 0));
    /// <summary>
    /// A disabled indicator is grey whatever its status. The icon bounds are returned.
    /// </summary>
    internal static System.Drawing.Rectangle DrawIndicator(IndicatorState status, System.Drawing.Graphics g, System.Drawing.Rectangle targetRect, bool big, bool enabled, bool inacativ)
    {
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        System.Drawing.Color color;
        // Small indicators use a fixed 45 by 30 box, and big ones take the target size.
        int n = big ? targetRect.Width : 45;
        int maabsting = big ? targetRect.Height : 30;
        System.Drawing.Rectangle iconRect = LayoutHelper.ccp(16f, 10f, targetRect, 2f, GalmeTo.HorizontalAlignmentEnum.Center, GalmeTo.VerticalAlignmentEnum.Center, (float)n, (float)maabsting);
        // The dot is inset by a sixth of the height. Its side is the height minus both insets, so
        // height 30 gives inset 5 and side 20.
        int relval = iconRect.Height / 6;
        int dimension = iconRect.Height - 0x2 * relval;
        System.Drawing.Rectangle dotRect = new System.Drawing.Rectangle(iconRect.Left + relval, iconRect.Top + relval, dimension, dimension);
        // The horizontal travel left for the dot puts Unknown at the left, InProgress in the
        // middle and OK at the right. Width 45, side 20 and inset 5 give travel 15, so the middle
        // offset is 7.
        int absoluteTop = iconRect.Width - dimension - 2 * relval;
        switch (status)
        {
            case IndicatorState.InProgress:
            color = enabled ? inProgressColor : disabledColor;
            dotRect.Offset(absoluteTop / 2, 0);
            break;
            case IndicatorState.OK:
            color = enabled ? okColor : disabledColor;
            dotRect.Offset(absoluteTop, 0);
            break;
            case IndicatorState.Unknown:
            default:
            color = enabled ? unknownColor : disabledColor;
            dotRect.Offset(0, 0);
            break;
        }
        // This runs after the status colour is chosen, so the disabled grey is changed too.
        if (inacativ)
        {
            color = GraphicsHelper.qu(color);
        }
        GraphicsHelper.qs(g, color, new System.Drawing.Rectangle(iconRect.X, iconRect.Y, iconRect.Width, iconRect.Height), -1);
        GraphicsHelper.qr(g, dotColor, dotRect);
        return iconRect;
    }
}
