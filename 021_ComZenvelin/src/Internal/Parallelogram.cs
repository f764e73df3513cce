using System.Windows;

namespace Com.Zenvelin.Internal
{
    /// <summary>
    /// The four corners of the straight part of an eraser sweep (EraserInfo.GetParallelogram).
    /// </summary>
    internal class Parallelogram
    {
        public Point TopLeft { get; set; }

        public Point TopRight { get; set; }

        public Point BottomLeft { get; set; }

        public Point BottomRight { get; set; }
    }
}
