/*
 * Holds one rendering of a source image at a fixed size in a managed byte array that stays pinned,
 * so its address stays fixed while a Bitmap laid over it writes pixels straight into rawImage.
 * Each constructor allocates and pins the buffer, wraps it in a temporary Bitmap, draws the source
 * and disposes the GDI+ objects, leaving only the bytes and the handle. The public fields record
 * the size and drawing options used, which CompareImageProperties matches for cache lookups, and
 * Dispose unpins the buffer.
 */
using GlobalSharedDataLib.GalmeTo.Models.Enums;

using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace NameSpaceSynopticEditor
{
    public class ImageRawHandleAndSizes
        {
            public GCHandle rawImageHandle;

            public byte[] rawImage = null;

            public int Width = 0;

            public int Height = 0;

            public int Transparency = 0;

            public int BackColor = Color.Black.ToArgb();

            public bool RetainAspectRatio = false;

            public bool ApplyBlur = false;

        public ImageRawHandleAndSizes(Image imageTocopy, int newWidth, int newHeight)
            {
                // Non-positive sizes leave rawImage null and the handle unallocated, which callers
                // can detect through rawImageHandle.IsAllocated.
                if (newWidth <= 0 || newHeight <= 0)
                    return;
                Width = newWidth;
                Height = newHeight;

                Transparency = 0;
                BackColor = Color.Black.ToArgb();
                // Four bytes per 32bpp ARGB pixel, also the row stride below: 100 by 50 gives
                // 20000 bytes with 400 bytes per row.
                rawImage = new byte[newWidth * newHeight * 4];
                rawImageHandle = GCHandle.Alloc(rawImage, GCHandleType.Pinned);
                Bitmap b = new Bitmap(newWidth, newHeight, newWidth * 4, System.Drawing.Imaging.PixelFormat.Format32bppArgb, rawImageHandle.AddrOfPinnedObject());
                Graphics g = Graphics.FromImage(b);
                g.Clear(Color.Transparent);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                ImageAttributes imageAttributes = new ImageAttributes();
                // TileFlipXY makes scaling sample mirrored source pixels at the edges instead of
                // empty space, so the border does not fade.
                imageAttributes.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                g.DrawImage(imageTocopy, new Rectangle(0, 0, newWidth, newHeight), 0, 0, imageTocopy.Width, imageTocopy.Height, GraphicsUnit.Pixel, imageAttributes);

                imageAttributes.Dispose();
                g.Dispose();
                b.Dispose();
            }

        public ImageRawHandleAndSizes(Image imageTocopy, int newWidth, int newHeight, int Argtransparancy, int backcolor, bool retainAspectRatio = false, bool applyBlur = false)
            {
                Width = newWidth;
                Height = newHeight;

                Transparency = Argtransparancy;

                BackColor = backcolor;

                RetainAspectRatio = retainAspectRatio;

                ApplyBlur = applyBlur;

                rawImage = new byte[newWidth * newHeight * 4];
                rawImageHandle = GCHandle.Alloc(rawImage, GCHandleType.Pinned);
                Bitmap b = new Bitmap((Width), (Height), newWidth * 4, System.Drawing.Imaging.PixelFormat.Format32bppArgb, rawImageHandle.AddrOfPinnedObject());
                Graphics g = Graphics.FromImage(b);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;


                System.Drawing.Imaging.ColorMatrix ptzColorMatrix = new System.Drawing.Imaging.ColorMatrix();
                ptzColorMatrix.Matrix00 = ptzColorMatrix.Matrix11 = ptzColorMatrix.Matrix22 = ptzColorMatrix.Matrix44 = 1;
                // Transparency is a percentage applied to alpha: 25 scales every pixel's alpha by
                // 0.75, 100 makes the image invisible and 0 leaves it opaque.
                float transpa = 1.0F - (float)((float)Argtransparancy / (float)(100));

                ptzColorMatrix.Matrix33 = transpa;
                System.Drawing.Imaging.ImageAttributes imAtt = new System.Drawing.Imaging.ImageAttributes();
                imAtt.SetColorMatrix(ptzColorMatrix);


                // The whole buffer is first filled with the background colour, which shows
                // wherever the drawn image does not cover.
                g.Clear(Color.FromArgb(backcolor));

                Rectangle usedRect;
                if (retainAspectRatio)
                {
                    // With the aspect ratio kept, the target rectangle comes from
                    // BoxPictureHelper.FitImageToRectangle, centred both ways.
                    usedRect = GalmeTo.BoxPictureHelper.FitImageToRectangle(imageTocopy.Width, imageTocopy.Height,
                        new Rectangle(0,0,newWidth,newHeight), 0, GalmeTo.HorizontalAlignmentEnum.Center, GalmeTo.VerticalAlignmentEnum.Center, 10000, 10000);
                    
                    if (applyBlur)
                    {
                        // The blurred background is made by shrinking the source to a sixth,
                        // blurring that and stretching it back: 600 by 300 becomes 100 by 50. It
                        // is drawn first, with the same alpha, so the fitted image lands on top;
                        // its source rectangle stops 5 pixels short of the right and bottom edges.
                        using (Bitmap smallBitmap = new(imageTocopy, newWidth / 6, newHeight / 6))
                        using (Bitmap image = ImageBlurFilter.ExtBitmap.ImageBlurFilter(smallBitmap, ImageBlurFilter.ExtBitmap.BlurType.GaussianBlur5x5))
                        using (Bitmap tempImage = new(image, newWidth, newHeight))
                            g.DrawImage(tempImage, new(0, 0, newWidth, newHeight), 0, 0, newWidth - 5, newHeight - 5, GraphicsUnit.Pixel, imAtt);
                    }
                }
                else
                {
                    usedRect = new Rectangle(0, 0, newWidth, newHeight);
                }
                g.DrawImage(imageTocopy, usedRect, 0, 0, imageTocopy.Width, imageTocopy.Height, GraphicsUnit.Pixel, imAtt);

                imAtt.Dispose();
                g.Dispose();
                b.Dispose();
            }

            public bool CompareImageProperties(int width, int height, int transparency, int backColor, bool retainAspectRatio, bool applyBlur)
            {
                return Width == width && Height == height && Transparency == transparency && BackColor == backColor && RetainAspectRatio == retainAspectRatio && ApplyBlur == applyBlur;
            }

            public void Dispose()
            {
                // Free also clears the handle, so a second call does nothing.
                if (rawImageHandle.IsAllocated)
                    rawImageHandle.Free();
            }

            public Rectangle GetRect(int posX,int posY)
            {
                return new Rectangle(posX, posY, Width, Height);
            }
        }
}
