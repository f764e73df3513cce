using System.Windows.Ink;

namespace Com.Zenvelin.Internal.Ink
{
    public sealed class EllipseStylusShape : StylusShape
    {
        /// <summary>
        /// Without a rotation argument the ellipse tip is unrotated, rotation 0.
        /// </summary>
        public EllipseStylusShape(double width, double height) : this(width, height, 0) { }
        public EllipseStylusShape(double width, double height, double rotation) : base(StylusTip.Ellipse, width, height, rotation) { }
    }
}
