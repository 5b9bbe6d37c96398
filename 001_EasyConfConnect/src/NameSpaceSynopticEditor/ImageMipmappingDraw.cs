/*
 * Caches resized raw renderings of one source image so repeated draws at the same size and options
 * reuse a buffer. Both GetImage overloads search imageList under imageLocker for an entry with
 * matching properties, otherwise build an ImageRawHandleAndSizes, append it and dispose entries
 * from the front until at most max remain. Hits do not reorder the list, so eviction goes by
 * creation order: with max 30, the 31st distinct request disposes the first entry created. Entries
 * stay owned by the cache, which frees them on eviction or Dispose.
 */
using GlobalSharedDataLib.GalmeTo.Models.Enums;


namespace NameSpaceSynopticEditor
{
    public class ImageMipmappingDraw
    {
        private System.Drawing.Image image;
        private Object imageLocker = new Object();

        private List<ImageRawHandleAndSizes> imageList = new List<ImageRawHandleAndSizes>();

        /// <summary>
        /// Set from GalmeTo.GlobalObjects.EverySecondTimeStamp when an image is requested, so it
        /// records when this image was last asked for.
        /// </summary>
        internal long TimeStamp = 0;

        internal bool DoRemove = false;
        private int max = 30;

        internal ImageMipmappingDraw(System.Drawing.Image ArgImage)
        {
            image = ArgImage;
            max = 30;
        }

        internal ImageMipmappingDraw(System.Drawing.Image ArgImage,int max)
        {
            image = ArgImage;
            this.max = max;
        }

        internal ImageRawHandleAndSizes GetImage(int Width,int Height)
        {
            if (image != null)
            {
                lock (imageLocker)
                {
                    TimeStamp = GalmeTo.GlobalObjects.EverySecondTimeStamp;
                    // Non-positive sizes return null after the timestamp is updated; the raw
                    // constructor would leave such an entry without a buffer.
                    if (Width <= 0 || Height <= 0)
                        return null;
                    int width = Width;
                    int height = Height;
                    // These fixed values match those the three-argument ImageRawHandleAndSizes
                    // constructor stores, so entries made here also answer the six-argument
                    // overload called with the same defaults.
                    int transparancy = 0;
                    int backcolor = Color.Black.ToArgb();
                    bool retainAspectRatio = false;
                    bool applyBlur = false;
                    foreach (ImageRawHandleAndSizes i in imageList)
                        if (i.CompareImageProperties(width, height, transparancy, backcolor, retainAspectRatio, applyBlur))
                            return i;

                    ImageRawHandleAndSizes img = new ImageRawHandleAndSizes(image, width, height);
                    if (!img.rawImageHandle.IsAllocated)
                        GalmeTo.GlobalObjects.utils?.LogInstanceMessage("Error alloc image ImageMipmappingDraw");
                    imageList.Add(img);
                    while (imageList.Count > max)
                    {
                        imageList[0].Dispose();
                        imageList.RemoveAt(0);
                    }
                    return img;
                }
            }
            else
                return null;
        }

        internal ImageRawHandleAndSizes GetImageSingle(int Width, int Height)
        {
            TimeStamp = GalmeTo.GlobalObjects.EverySecondTimeStamp;
            // Renders one size and then releases the source image; afterwards the two-argument
            // GetImage returns null, even for sizes already cached, because it checks the source
            // first.
            ImageRawHandleAndSizes img = GetImage(Width, Height);
            lock (imageLocker)
            {
                if (image != null)
                {
                    image.Dispose();
                    image = null;
                }
            }
            return img;
        }

        internal ImageRawHandleAndSizes GetImage(int Width, int Height, int transparancy, int color, bool retainAspectRatio = false, bool applyBlur = false)
        {
            lock (imageLocker)
            {
                TimeStamp = GalmeTo.GlobalObjects.EverySecondTimeStamp;
                int width = Width;
                int height = Height;
                foreach (ImageRawHandleAndSizes i in imageList)
                    if (i.CompareImageProperties(width, height, transparancy, color, retainAspectRatio, applyBlur))
                    {
                        return i;
                    }
                ImageRawHandleAndSizes imgr= new ImageRawHandleAndSizes(image, width, height, transparancy, color, retainAspectRatio, applyBlur);
                imageList.Add(imgr);
                while (imageList.Count > max)
                {
                    imageList[0].Dispose();
                    imageList.RemoveAt(0);
                }
                return imgr;
            }
        }

        internal void Dispose()
        {
            lock (imageLocker)
            {
                if (image != null)
                    image.Dispose();
                image = null;
                for (int i = 0; i < imageList.Count; i++)
                    imageList[i].Dispose();
                imageList.Clear();
            }
        }
    }
}
