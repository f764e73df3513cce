/*
 * Makes bitmaps from WPF elements that sit in no visual tree. An element is measured, arranged,
 * rendered to a RenderTargetBitmap, encoded to PNG in memory and decoded back as a BitmapImage.
 * GetBitmapImage uses this to tint an image: a border filled with the colour takes the image as
 * its opacity mask, so the colour shows only where the image is opaque.
 */
using Com.Zenvelin.Internal.Ink;
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Com.Zenvelin.Internal.Extensions
{
    public static class StrokeImageHelper
    {
        /// <summary>
        /// These fields form a one-entry cache. The image is rebuilt only when the uri or colour
        /// differs from the last call, or when no image exists yet; otherwise every caller gets the
        /// same instance.
        /// </summary>
        private static Uri _currentUri = null;
        private static System.Windows.Media.Color _currentColor;
        private static BitmapImage _bitmapImage = null;

        public static BitmapImage GetBitmapImage(Uri uri, System.Windows.Media.Color color)
        {
            if(false == uri.Equals(_currentUri) || false == color.Equals(_currentColor) || null == _bitmapImage)
            {
                _currentUri = uri;
                _currentColor = color;
                BitmapImage bitmapImage = new BitmapImage(uri);

                var brush = new ImageBrush(bitmapImage);
                var borderBrush = new SolidColorBrush(color);

                // The border is sized to the source's pixel size. For example, a 64×64-pixel image
                // gives a 64×64-unit border, which renders at 96 dpi to 64×64 pixels.
                Border border = new Border()
                {
                    Width = bitmapImage.PixelWidth,
                    Height = bitmapImage.PixelHeight,
                    OpacityMask = brush,
                    Background = borderBrush
                };

                _bitmapImage = border.TakeWhileNotOnVisualTree(96, 96);
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                // Freezing makes the cached image read-only, so it can be shared and used from
                // other threads.
                _bitmapImage.Freeze();
            }

            return _bitmapImage;
        }

        public static BitmapImage TakeWhileNotOnVisualTree(this UIElement element, double dpiX = 96, double dpiY = 96)
        {
            // The element has no parent to lay it out, so it is measured with unlimited space to
            // make DesiredSize its natural size. It is then arranged at that size, because
            // rendering needs a completed layout.
            element.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            
            element.Arrange(new Rect(new Point(), element.DesiredSize));

            var size = element.DesiredSize;
            var format = System.Windows.Media.PixelFormats.Pbgra32;
            // Pixel size scales with dpi. For example, an element 100 units wide rendered at 192
            // dpi gives 200 pixels.
            var bitmap = new RenderTargetBitmap((int)(size.Width * dpiX / 96), (int)(size.Height * dpiY / 96), dpiX, dpiY, format);
            bitmap.Render(element);


            BitmapImage image = new BitmapImage();
            image.BeginInit();
            var newSize = element.DesiredSize;
            // Decoding to DesiredSize in pixels brings that 200-pixel render back down to 100
            // pixels.
            image.DecodePixelWidth = (int)newSize.Width;
            image.DecodePixelHeight = (int)newSize.Height;
            var imageStream = bitmap.ToMemoryStream(ImageFormat.Png);
            image.StreamSource = imageStream;
            image.EndInit();

            return image;
        }

        /// <summary>
        /// This overload arranges at the given width and height instead of the desired size, and
        /// the render uses that size. The decode size still comes from DesiredSize after Measure.
        /// </summary>
        public static BitmapImage TakeWhileNotOnVisualTree(this UIElement element, double width, double height, double dpiX = 96, double dpiY = 96)
        {
            element.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            var size = new System.Windows.Size(width, height);
            element.Arrange(new Rect(new Point(), size));

            
            var format = System.Windows.Media.PixelFormats.Pbgra32;
            var bitmap = new RenderTargetBitmap((int)(size.Width * dpiX / 96), (int)(size.Height * dpiY / 96), dpiX, dpiY, format);
            bitmap.Render(element);


            BitmapImage image = new BitmapImage();
            image.BeginInit();
            var newSize = element.DesiredSize;
            image.DecodePixelWidth = (int)newSize.Width;
            image.DecodePixelHeight = (int)newSize.Height;
            var imageStream = bitmap.ToMemoryStream(ImageFormat.Png);
            image.StreamSource = imageStream;
            image.EndInit();

            return image;
        }

        public static System.IO.MemoryStream ToMemoryStream(this BitmapSource bitmap, ImageFormat format)
        {
            MemoryStream output = new MemoryStream();
            BitmapEncoder encoder = format.CreateEncoder();
            if (null == encoder)
                throw new NotSupportedException(format.Name + " format is not supported.");

            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            encoder.Save(output);
            // The stream is rewound so the BitmapImage reads the PNG from its first byte; after
            // Save the position sits at the end.
            output.Seek(0, SeekOrigin.Begin);

            return output;
        }
    }
}
