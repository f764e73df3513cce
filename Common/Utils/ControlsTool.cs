using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.Windows;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// Finds elements around a control in the element tree.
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
        /// The nearest ancestor of type T, or null. The visual parent is followed, and the logical
        /// one where there is none (a popup's content finds its Popup). With includeSelf the
        /// element itself may be the one.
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
        /// The first descendant of type T in the visual tree, depth first, or null. With
        /// includeSelf the element itself may be the one.
        /// </summary>
        public static T FindVisualChild<T>(this DependencyObject obj, bool includeSelf = false) where T : DependencyObject
        {
            if (obj == null)
            {
                return null;
            }
            if (includeSelf && obj is T self)
            {
                return self;
            }
            if (!(obj is Visual || obj is Visual3D))
            {
                return null;
            }
            int count = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < count; i++)
            {
                T found = FindVisualChild<T>(VisualTreeHelper.GetChild(obj, i), true);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Every element of type T below obj in the visual tree, in tree order (depth first), so
        /// the parts of a list's items come in the items' order.
        /// </summary>
        public static List<T> GetChildObjects<T>(this DependencyObject obj) where T : DependencyObject
        {
            var list = new List<T>();
            for (int i = 0; obj != null && i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child is T found)
                {
                    list.Add(found);
                }
                list.AddRange(GetChildObjects<T>(child));
            }
            return list;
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

        /// <summary>
        /// Merges the dictionary at source (a pack URI) into Application.Resources unless the
        /// program already defines every one of keys: the parts' windows and cards look up their
        /// brushes, styles and storyboards there.
        /// </summary>
        public static void MergeResourcesWhenMissing(string source, params string[] keys)
        {
            ResourceDictionary resources = Application.Current?.Resources;
            if (resources == null || Array.TrueForAll(keys, resources.Contains))
            {
                return;
            }
            resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(source, UriKind.Absolute) });
        }
    }
}
