using System;
using System.Drawing;

namespace Com.Zenvelin.AppInteraction.Extension
{
    public static class ImageExtension
    {
        /// <summary>
        /// A copy of the picture scaled by ratio (0.1 gives a tenth of its width and height), at
        /// least one pixel each way.
        /// </summary>
        public static Bitmap GetReducedImage(this Bitmap bitmap, double ratio)
        {
            int width = Math.Max(1, (int)Math.Round(bitmap.Width * ratio));
            int height = Math.Max(1, (int)Math.Round(bitmap.Height * ratio));
            return new Bitmap(bitmap, width, height);
        }
    }
}
