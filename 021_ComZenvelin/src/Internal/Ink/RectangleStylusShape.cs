using System.Windows.Ink;

namespace Com.Zenvelin.Internal.Ink
{
    /// <summary>
    /// WPF's StylusShape has no constructor outside PresentationCore, so this holds WPF's own
    /// rectangle tip and converts to it wherever a StylusShape is wanted.
    /// </summary>
    public sealed class RectangleStylusShape
    {
        /// <summary>
        /// Without a rotation argument the rectangle tip is unrotated, rotation 0.
        /// </summary>
        public RectangleStylusShape(double width, double height) : this(width, height, 0) { }
        public RectangleStylusShape(double width, double height, double rotation) { Shape = new System.Windows.Ink.RectangleStylusShape(width, height, rotation); }

        public StylusShape Shape { get; }

        public static implicit operator StylusShape(RectangleStylusShape shape) => shape.Shape;
    }
}
