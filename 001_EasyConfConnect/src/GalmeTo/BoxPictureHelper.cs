namespace GalmeTo
{
    public static class BoxPictureHelper
    {
        /// <summary>
        /// The largest rectangle with the image's aspect ratio that fits in the box less the
        /// margin on each side, at most maxWidth by maxHeight, placed by the alignments.
        /// </summary>
        public static Rectangle FitImageToRectangle(float imageWidth, float imageHeight, Rectangle box, int margin,
            HorizontalAlignmentEnum horizontal, VerticalAlignmentEnum vertical, int maxWidth, int maxHeight)
        {
            float width = Math.Min(box.Width - 2 * margin, maxWidth);
            float height = Math.Min(box.Height - 2 * margin, maxHeight);
            float scale = Math.Min(width / imageWidth, height / imageHeight);
            int w = (int)(imageWidth * scale);
            int h = (int)(imageHeight * scale);
            int x = box.X + margin;
            int y = box.Y + margin;
            int freeX = box.Width - 2 * margin - w;
            int freeY = box.Height - 2 * margin - h;
            if (horizontal == HorizontalAlignmentEnum.Center) x += freeX / 2;
            else if (horizontal == HorizontalAlignmentEnum.Right) x += freeX;
            if (vertical == VerticalAlignmentEnum.Center) y += freeY / 2;
            else if (vertical == VerticalAlignmentEnum.Bottom) y += freeY;
            return new Rectangle(x, y, w, h);
        }
    }
}
