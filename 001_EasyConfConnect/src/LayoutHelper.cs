using GalmeTo;

/// <summary>
/// Places an image of a given size in a box: GetRectangle is the call of
/// BoxPictureHelper.FitImageToRectangle.
/// </summary>
internal static class LayoutHelper
{
    /// <summary>
    /// The largest rectangle with the image's aspect ratio inside box less margin on each side,
    /// at most maxWidth by maxHeight, placed by the alignments. The box is rounded to whole
    /// pixels first.
    /// </summary>
    internal static Rectangle GetRectangle(float imageWidth, float imageHeight, RectangleF box, float margin,
        HorizontalAlignmentEnum horizontal, VerticalAlignmentEnum vertical, float maxWidth, float maxHeight)
    {
        return BoxPictureHelper.FitImageToRectangle(imageWidth, imageHeight, Rectangle.Round(box), (int)margin,
            horizontal, vertical, (int)maxWidth, (int)maxHeight);
    }
}
