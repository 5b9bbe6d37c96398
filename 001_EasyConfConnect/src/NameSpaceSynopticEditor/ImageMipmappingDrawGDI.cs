/*
 * A simpler cache of scaled Bitmap copies of one source image, keyed by width and height only. A
 * miss creates a bitmap of the requested size and, when a source exists, draws the whole source
 * stretched over it with high-quality bicubic scaling; the constructor sets the limit to 10
 * entries, dropping the oldest first.
 */
using GlobalSharedDataLib.GalmeTo.Models.Enums;


namespace NameSpaceSynopticEditor
{
    public class ImageMipmappingDrawGDI
    {
        private System.Drawing.Image image;
        private Object ImageLocker = new Object();
        private List<Image> imageList = new List<Image>();

        private int max = 20;


        public ImageMipmappingDrawGDI(System.Drawing.Image ArgImage)
        {
            image = ArgImage;
            max = 10;
        }

        public Image GetImage(int Width, int Height)
        {
            // This locks on ImageLocker, as Dispose does, so a lookup and a
            // Dispose cannot run at the same time.
            lock (ImageLocker)
            {
                int width = Width;
                int height = Height;
                foreach (Image i in imageList)
                    if (i.Width == width && i.Height == height)
                        return i;
                // Width and height must be positive, as the Bitmap constructor rejects anything
                // else; without a source the new bitmap is returned blank.
                Image newImage = new Bitmap(width, height);
                if (image != null)
                {
                    Graphics g = Graphics.FromImage(newImage);
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                    g.Clear(Color.Transparent);
                    g.DrawImage(image, new Rectangle(0, 0, width, height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
                    g.Dispose();
                }
                imageList.Add(newImage);
                while (imageList.Count > max)
                    imageList.RemoveAt(0);
                return newImage;
            }
        }

        public void Dispose()
        {
            lock (ImageLocker)
            {
                if (image != null)
                    image.Dispose();
                image = null;
                // Disposes the source and every listed bitmap, so images returned earlier become
                // unusable.
                for (int i = 0; i < imageList.Count; i++)
                    imageList[i].Dispose();
                imageList.Clear();
            }
        }

    }
}
