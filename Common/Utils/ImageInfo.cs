namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// A picture file to load, the box it must fit in, its turn, and the size it was loaded at.
    /// </summary>
    public class ImageInfo
    {
        public ImageInfo(string filename, int maxWidth, int maxHeight)
        {
            Filename = filename;
            MaxWidth = maxWidth;
            MaxHeight = maxHeight;
        }

        public string Filename { get; }

        public int MaxWidth { get; }

        public int MaxHeight { get; }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// The clockwise turn, in degrees, applied when loading (whole quarter turns).
        /// </summary>
        public double Angle { get; set; }
    }
}
