using System.Drawing;

namespace BrateNix.NetBalancer.DeskBand.Utils
{
    public static class BitmapResizer
    {
        /// <summary>
        /// Returns a new bitmap the caller must dispose; the source image is not changed.
        /// </summary>
        public static Bitmap ResizeImage(Image image, int width, int height)
        {
            return new Bitmap(image, width, height);
        }
    }
}
