using System.Drawing;

namespace Com.Zenvelin.Extensions
{
    public static class BitmapExtension
    {
        /// <summary>
        /// A copy of the bitmap with its own pixels, so the original can be drawn over.
        /// </summary>
        public static Bitmap CopyBitmap(this Bitmap bitmap)
        {
            return new Bitmap(bitmap);
        }
    }
}
