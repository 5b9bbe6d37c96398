using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ImageBlurFilter
{
    public static class ExtBitmap
    {
        public enum BlurType
        {
            GaussianBlur5x5
        }

        private static readonly int[,] Gaussian5x5 =
        {
            { 1, 4, 6, 4, 1 },
            { 4, 16, 24, 16, 4 },
            { 6, 24, 36, 24, 6 },
            { 4, 16, 24, 16, 4 },
            { 1, 4, 6, 4, 1 }
        };

        /// <summary>
        /// A blurred 32-bit copy of the bitmap; pixels at the edges take the nearest pixel for
        /// the ones outside.
        /// </summary>
        public static Bitmap ImageBlurFilter(Bitmap source, BlurType blurType)
        {
            int width = source.Width;
            int height = source.Height;
            var rect = new Rectangle(0, 0, width, height);
            var input = new byte[width * height * 4];
            using (var copy = source.Clone(rect, PixelFormat.Format32bppArgb))
            {
                BitmapData data = copy.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                for (int row = 0; row < height; row++)
                {
                    Marshal.Copy(data.Scan0 + row * data.Stride, input, row * width * 4, width * 4);
                }
                copy.UnlockBits(data);
            }
            var output = new byte[input.Length];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    for (int c = 0; c < 4; c++)
                    {
                        int sum = 0;
                        for (int ky = -2; ky <= 2; ky++)
                        {
                            int sy = Math.Min(Math.Max(y + ky, 0), height - 1);
                            for (int kx = -2; kx <= 2; kx++)
                            {
                                int sx = Math.Min(Math.Max(x + kx, 0), width - 1);
                                sum += Gaussian5x5[ky + 2, kx + 2] * input[(sy * width + sx) * 4 + c];
                            }
                        }
                        output[(y * width + x) * 4 + c] = (byte)(sum / 256);
                    }
                }
            }
            var result = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            BitmapData target = result.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            for (int row = 0; row < height; row++)
            {
                Marshal.Copy(output, row * width * 4, target.Scan0 + row * target.Stride, width * 4);
            }
            result.UnlockBits(target);
            return result;
        }
    }
}
