using System.Windows;

namespace Com.Zenvelin.WhiteBoard.Core
{
    /// <summary>
    /// One step of a pinch or drag: the scale (Size, as width and height factors), the turn in
    /// degrees (Roate) and the shift (Vector) to apply to the picture.
    /// </summary>
    public class TouchOpera
    {
        public Size Size { get; set; }

        public double Roate { get; set; }

        public Vector Vector { get; set; }
    }
}
