using System.Windows.Ink;

namespace Com.Zenvelin.Internal.Ink
{
    /// <summary>
    /// WPF's StylusShape has no constructor outside PresentationCore, so this holds WPF's own
    /// ellipse tip and converts to it wherever a StylusShape is wanted.
    /// </summary>
    public sealed class EllipseStylusShape
    {
        /// <summary>
        /// Without a rotation argument the ellipse tip is unrotated, rotation 0.
        /// </summary>
        public EllipseStylusShape(double width, double height) : this(width, height, 0) { }
        public EllipseStylusShape(double width, double height, double rotation) { Shape = new System.Windows.Ink.EllipseStylusShape(width, height, rotation); }

        public StylusShape Shape { get; }

        public static implicit operator StylusShape(EllipseStylusShape shape) => shape.Shape;
    }
}
