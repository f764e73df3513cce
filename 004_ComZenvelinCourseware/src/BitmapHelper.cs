/*
 * Converts GDI+ images and raw BGRA pixel buffers into frozen WPF BitmapSource objects. The Image
 * overload narrows its argument to Bitmap and passes it to the Bitmap overload, which goes through
 * a native HBITMAP. The byte-array overload builds the image straight from memory.
 */
using Com.Zenvelin.Courseware.Dictionaries;
using Com.Zenvelin.Courseware.UIContent;
using Com.Zenvelin.Courseware.ViewModels;
using Com.Zenvelin.Courseware.WebInteraction;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Plugin;
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Com.Zenvelin.Courseware.Windows;
using Com.Zenvelin.Constant;
using EventCore;
using Com.Zenvelin.Dot;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.Courseware
{
    internal class BitmapHelper
    {
        /// <summary>
        /// 将Image转换成BitmapSource
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static BitmapSource ToBitmapSource(System.Drawing.Image image)
        {
            // An Image that is not a Bitmap, such as a metafile, becomes null here, so the call
            // returns null.
            return ToBitmapSource(image as System.Drawing.Bitmap);
        }
        /// <summary>
        /// 将Bitmap转换成BitmapSource
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static BitmapSource ToBitmapSource(System.Drawing.Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return null;
            }
            // The HBITMAP is made from this copy, and the copy is disposed on leaving the block,
            // so the caller's bitmap is left untouched.
            using (System.Drawing.Bitmap bmp = (System.Drawing.Bitmap)bitmap.Clone())
            {
                IntPtr hBitmap = bmp.GetHbitmap();
                BitmapSource bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
                     IntPtr.Zero,
                     Int32Rect.Empty,
                     BitmapSizeOptions.FromEmptyOptions());

                // GetHbitmap allocates a GDI object that the caller owns. Deleting it once the
                // pixels have been copied into the BitmapSource stops GDI handles from piling up.
                NativeMethods.DeleteObject(hBitmap);
                // Freezing makes the result read-only, so it can be used on threads other than the
                // one that created it.
                bitmapSource.Freeze();
                return bitmapSource;
            }
        }

        public static BitmapSource ToBitmapSource(byte[] bytes, int width, int height, int dpiX, int dpiY)
        {
            // Bgra32 takes 4 bytes per pixel, so the stride is width*4. A 100x50 image needs a
            // stride of 400 and at least 20000 bytes.
            var bitmapSource = BitmapSource.Create(width, height, dpiX, dpiY, PixelFormats.Bgra32, null, bytes, width * 4);
            bitmapSource.Freeze();
            return bitmapSource;

        }
    }
}
