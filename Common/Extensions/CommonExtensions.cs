using Com.Zenvelin.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Com.Zenvelin.Extensions
{
    /// <summary>
    /// Small helpers on framework types the parts share.
    /// </summary>
    public static class CommonExtensions
    {
        public static Point Center(this Rect rect)
        {
            // For example, Rect(10,20,100,50) gives (60,45).
            return new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
        }

        public static List<T> ConvertAll<T>(this StylusPointCollection points, Converter<StylusPoint, T> converter)
        {
            return points.Select(x => converter(x)).ToList();
        }

        /// <summary>
        /// A new list with the same items.
        /// </summary>
        public static List<T> Clone<T>(this List<T> list)
        {
            // Shallow: both lists hold the same item references.
            return new List<T>(list);
        }

        public static List<T> CloneToList<T>(this T[] array)
        {
            return new List<T>(array);
        }

        /// <summary>
        /// Every element of type T below the element.
        /// </summary>
        public static IEnumerable<T> FindChildren<T>(this DependencyObject element) where T : DependencyObject
        {
            return TreeHelper.FindChildren<T>(element);
        }

        /// <summary>
        /// The rectangle in whole pixels (the edges rounded outwards).
        /// </summary>
        public static System.Drawing.Rectangle ToRectangle(this Rect rect)
        {
            // Floor the left and top edges and ceiling the right and bottom ones so the whole area
            // stays covered. Rect(1.5, 2.2, 3, 4) gives Rectangle(1, 2, 4, 5).
            int left = (int)Math.Floor(rect.Left);
            int top = (int)Math.Floor(rect.Top);
            return new System.Drawing.Rectangle(left, top, (int)Math.Ceiling(rect.Right) - left, (int)Math.Ceiling(rect.Bottom) - top);
        }

        public static BitmapSource ToBitmapSource(this System.Drawing.Bitmap bitmap)
        {
            // GetHbitmap makes a GDI object that must be deleted, which the finally does even when
            // the conversion throws.
            IntPtr handle = bitmap.GetHbitmap();
            try
            {
                // Int32Rect.Empty takes the whole bitmap.
                BitmapSource source = Imaging.CreateBitmapSourceFromHBitmap(handle, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                // Frozen so other threads can use it.
                source.Freeze();
                return source;
            }
            finally
            {
                NativeMethods.DeleteObject(handle);
            }
        }
    }
}
