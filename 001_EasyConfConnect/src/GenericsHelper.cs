/// <summary>
/// Pixel conversions for the encoder's input.
/// </summary>
internal static class GenericsHelper
{
    /// <summary>
    /// Converts R,G,B,A pixels to NV12 with the BT.601 studio-range matrix: a Y byte per pixel
    /// (16 to 235), then one interleaved U,V pair per 2x2 block (16 to 240), taken from the
    /// block's average colour. Width and height are even.
    /// </summary>
    internal static unsafe void Rgba2NV12(byte* rgba, int rgbaStride, byte* y, int yStride, byte* uv, int uvStride, Dimensions size)
    {
        for (int row = 0; row < size.Height; row += 2)
        {
            byte* uvRow = uv + (row / 2) * uvStride;
            for (int column = 0; column < size.Width; column += 2)
            {
                int r = 0, g = 0, b = 0;
                for (int dy = 0; dy < 2; dy++)
                {
                    for (int dx = 0; dx < 2; dx++)
                    {
                        byte* pixel = rgba + (row + dy) * rgbaStride + (column + dx) * 4;
                        y[(row + dy) * yStride + column + dx] = (byte)(((66 * pixel[0] + 129 * pixel[1] + 25 * pixel[2] + 128) >> 8) + 16);
                        r += pixel[0];
                        g += pixel[1];
                        b += pixel[2];
                    }
                }
                r = (r + 2) >> 2;
                g = (g + 2) >> 2;
                b = (b + 2) >> 2;
                uvRow[column] = (byte)(((-38 * r - 74 * g + 112 * b + 128) >> 8) + 128);
                uvRow[column + 1] = (byte)(((112 * r - 94 * g - 18 * b + 128) >> 8) + 128);
            }
        }
    }
}
