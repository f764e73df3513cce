/*
 * Maps image formats, named by upper-case strings, to WPF bitmap encoders. FromFileName reads a
 * file's extension into one of the fixed formats, and CreateEncoder turns a format into a fresh
 * encoder. Equality and hashing go by Name alone, so separately created instances of the same
 * format compare equal.
 */
using System.IO;
using System.Windows.Media.Imaging;
using Path = System.IO.Path;

namespace Com.Zenvelin.Internal.Extensions
{
    public sealed class ImageFormat
    {
        private const string PNG = "PNG";

        private const string JPG = "JPG";

        private const string JPEG = "JPEG";

        private const string BMP = "BMP";

        private const string GIF = "GIF";

        private const string TIFF = "TIFF";

        private const string WMP = "WMP";

        /// <summary>
        /// Each access builds a new instance, so compare formats with Equals rather than ==, which
        /// has no overload here and checks references.
        /// </summary>
        public static ImageFormat Png => new ImageFormat(PNG);

        public static ImageFormat Jpg => new ImageFormat(JPG);

        public static ImageFormat Bmp => new ImageFormat(BMP);

        public static ImageFormat Gif => new ImageFormat(GIF);

        public static ImageFormat Tiff => new ImageFormat(TIFF);

        public static ImageFormat Wmp => new ImageFormat(WMP);

        public string Name { get; }

        /// <summary>
        /// Any string is accepted. A name outside the constants, or one in lower case, makes
        /// CreateEncoder return null.
        /// </summary>
        public ImageFormat(string name)
        {
            Name = name;
        }

        /// <summary>
        /// 正确的图片格式可以查看 https://msdn.microsoft.com/en-us/library/system.windows.media.imaging(v=vs.110).aspx
        /// </summary>
        /// <returns></returns>
        public BitmapEncoder CreateEncoder()
        {
            // The match is case-sensitive, and each call returns a new encoder.
            switch (Name)
            {
                case TIFF: return new TiffBitmapEncoder();
                // JPEG and JPG both get the JPEG encoder.
                case JPEG:
                case JPG: return new JpegBitmapEncoder();
                case PNG: return new PngBitmapEncoder();
                case BMP: return new BmpBitmapEncoder();
                case WMP: return new WmpBitmapEncoder();
                case GIF: return new GifBitmapEncoder();
                default: return null;
            }
        }

        public static ImageFormat FromFileName(string fileName)
        {
            // GetExtension keeps the leading dot, so "photo.jpeg" gives ".jpeg", which becomes
            // "JPEG" and maps to Jpg.
            var extension = Path.GetExtension(fileName);
            // A file name with no extension gives null.
            if (string.IsNullOrEmpty(extension)) return null;
            
            var name = extension.Substring(1).ToUpperInvariant();
            switch (name)
            {
                case TIFF: return Tiff;
                case GIF: return Gif;
                case BMP: return Bmp;
                case JPEG:
                case JPG: return Jpg;
                case WMP: return Wmp;
                case PNG: return Png;
                default: return null;
            }
        }

        private static bool EqualsInner(ImageFormat p0, ImageFormat p1)
        {
            // Two nulls count as equal, but a null compared with a non-null does not.
            return (ReferenceEquals(p0, null) && ReferenceEquals(p1, null)) ||
                   (!ReferenceEquals(p0, null) && !ReferenceEquals(p1, null) && p0.Name == p1.Name);
        }

        private static bool EqualsInner(ImageFormat p0, object p1)
        {
            return (ReferenceEquals(p0, null) && ReferenceEquals(p1, null)) ||
                   (p1 is ImageFormat && EqualsInner(p0, (ImageFormat) p1));
        }

        public override bool Equals(object obj)
        {
            return EqualsInner(this, obj);
        }

        public override int GetHashCode()
        {
            // A null Name hashes to 0, which agrees with Equals, where two null Names compare
            // equal.
            return Name?.GetHashCode() ?? 0;
        }
    }
}
