using System.Windows.Ink;

namespace Com.Zenvelin.Internal.Ink
{
    public sealed class RectangleStylusShape : StylusShape
    {
        /// <summary>
        /// Without a rotation argument the rectangle tip is unrotated, rotation 0.
        /// </summary>
        public RectangleStylusShape(double width, double height) : this(width, height, 0) { }
        public RectangleStylusShape(double width, double height, double rotation) : base(StylusTip.Rectangle, width, height, rotation) { }
    }
}
