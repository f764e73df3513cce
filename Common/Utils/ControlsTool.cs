using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// Element-tree lookups, text measuring and control snapshots.
    /// </summary>
    public static class ControlsTool
    {
        /// <summary>
        /// Picture file kinds, in the order of their extensions .jpg, .bmp, .png, .gif, .tif
        /// (callers turn an extension's index in that list into a value).
        /// </summary>
        public enum ImageFormat
        {
            Jpeg,
            Bmp,
            PNG,
            Gif,
            Tiff,
        }

        /// <summary>
        /// The nearest element of type T above obj (obj itself first when includeSelf is set). The
        /// visual tree is followed, and the logical one where it ends (a popup's content finds its
        /// Popup).
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject obj, bool includeSelf = false) where T : DependencyObject
        {
            DependencyObject current = includeSelf ? obj : GetParent(obj);
            while (current != null)
            {
                if (current is T found)
                {
                    return found;
                }
                current = GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// The first element of type T below obj, breadth first (obj itself first when includeSelf
        /// is set).
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject obj, bool includeSelf = false) where T : DependencyObject
        {
            if (obj == null)
            {
                return null;
            }
            if (includeSelf && obj is T self)
            {
                return self;
            }
            var queue = new System.Collections.Generic.Queue<DependencyObject>();
            queue.Enqueue(obj);
            while (queue.Count > 0)
            {
                DependencyObject current = queue.Dequeue();
                if (!(current is Visual || current is Visual3D))
                {
                    continue;
                }
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is T found)
                    {
                        return found;
                    }
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        /// <summary>
        /// The width of one full-width character, the narrowest a text box may get.
        /// </summary>
        public static double GetFontWidth(double fontSize, string fontFamily)
        {
            return GetStringWidth("中", fontSize, fontFamily);
        }

        public static double GetStringWidth(string text, double fontSize, string fontFamily)
        {
            return GetStringWidth(text, fontSize, new FontFamily(string.IsNullOrEmpty(fontFamily) ? "Microsoft YaHei" : fontFamily));
        }

        public static double GetStringWidth(string text, double fontSize, FontFamily fontFamily)
        {
            var formatted = new FormattedText(text ?? "", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(fontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), fontSize, Brushes.Black, 1.0);
            return formatted.WidthIncludingTrailingWhitespace;
        }

        /// <summary>
        /// A PNG of the control, scaled to width × height; null when it cannot be drawn.
        /// </summary>
        public static MemoryStream GetImageMsFromControl(FrameworkElement control, int width, int height)
        {
            try
            {
                if (control == null || control.ActualWidth <= 0 || control.ActualHeight <= 0)
                {
                    return null;
                }
                var visual = new DrawingVisual();
                using (DrawingContext context = visual.RenderOpen())
                {
                    context.PushTransform(new ScaleTransform(width / control.ActualWidth, height / control.ActualHeight));
                    context.DrawRectangle(new VisualBrush(control), null, new Rect(0, 0, control.ActualWidth, control.ActualHeight));
                    context.Pop();
                }
                var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                bitmap.Render(visual);
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                var stream = new MemoryStream();
                encoder.Save(stream);
                stream.Position = 0;
                return stream;
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("GetImageMsFromControl", ex);
                return null;
            }
        }

        private static DependencyObject GetParent(DependencyObject obj)
        {
            if (obj == null)
            {
                return null;
            }
            DependencyObject parent = obj is Visual || obj is Visual3D ? VisualTreeHelper.GetParent(obj) : null;
            return parent ?? LogicalTreeHelper.GetParent(obj);
        }
    }
}
