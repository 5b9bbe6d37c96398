/*
 * Keeps scaled copies of one source image, reusing a copy whose size matches exactly and otherwise
 * drawing a new bicubic-scaled bitmap. Copies are kept in insertion order, and the oldest are
 * dropped once their count passes the cap. ReleaseImages disposes the source and every cached
 * copy; later requests get blank bitmaps of the requested size.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

public sealed class ThumbnailCache
{
    private Image _sourceImage;
    private object _lockObject = new object();
    private List<Image> _scaledImages = new List<Image>();
    /// <summary>
    /// The constructor overwrites this with 10.
    /// </summary>
    private int _maxImages = 20;

    public ThumbnailCache(Image sourceImage)
    {
        _sourceImage = sourceImage;
        _maxImages = 10;
    }

    public Image GetThumbnail(int width, int height)
    {
        lock (_lockObject)
        {
            // Linear search by exact width and height; a hit returns the same instance to every
            // caller.
            foreach (Image image in _scaledImages)
            {
                if (image.Width == width && image.Height == height)
                    return image;
            }

            // Bitmap throws ArgumentException for a width or height of zero or less.
            Image scaled = new Bitmap(width, height);
            if (_sourceImage != null)
            {
                using (Graphics graphics = Graphics.FromImage(scaled))
                {
                    graphics.SmoothingMode = SmoothingMode.HighQuality;
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.Clear(Color.Transparent);
                    graphics.DrawImage(_sourceImage, new Rectangle(0, 0, width, height), 0, 0, _sourceImage.Width, _sourceImage.Height, GraphicsUnit.Pixel);
                }
            }

            _scaledImages.Add(scaled);
            // With the cap at 10, adding an 11th copy removes index 0, the oldest.
            while (_scaledImages.Count > _maxImages)
            {
                _scaledImages.RemoveAt(0);
            }

            return scaled;
        }
    }

    public void ReleaseImages()
    {
        lock (_lockObject)
        {
            if (_sourceImage != null)
            {
                _sourceImage.Dispose();
            }
            _sourceImage = null;

            // Both the source and every cached copy are disposed, so images handed out earlier can
            // no longer be drawn.
            for (int i = 0; i < _scaledImages.Count; i++)
            {
                _scaledImages[i].Dispose();
            }
            _scaledImages.Clear();
        }
    }
}
