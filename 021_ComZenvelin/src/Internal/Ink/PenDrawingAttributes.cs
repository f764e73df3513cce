using System.Windows.Ink;

namespace Com.Zenvelin.Internal.Ink
{
    /// <summary>
    /// Drawing attributes with the pen they belong to. Clone (DrawingAttributes' memberwise copy)
    /// keeps the type and these values.
    /// </summary>
    public class PenDrawingAttributes : DrawingAttributes
    {
        /// <summary>
        /// Picks the pressure rule of InkOperation.CreateGeometry and the live stroke builder.
        /// </summary>
        public PenType PenType { get; set; }

        /// <summary>
        /// How many styluses may draw at once (InkControl.PenMaxCount, 1 by default).
        /// </summary>
        public int PenCount { get; set; } = 1;

        /// <summary>
        /// The slanted-nib line shape the whiteboard asks for on the brush pen.
        /// </summary>
        public bool UseQuad { get; set; }
    }
}
