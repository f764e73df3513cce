using System.Windows.Input;
using System.Windows.Media;

namespace Com.Zenvelin.Internal.Ink
{
    /// <summary>
    /// A finished segment of live ink, drawn once from its own points.
    /// </summary>
    internal class StrokeVisual : StrokeTipVisual
    {
        private readonly StylusPointCollection stylusPoints;

        public StrokeVisual(SolidColorBrush brush, PenDrawingAttributes drawingAttributes, StylusPointCollection stylusPoints)
            : base(brush, drawingAttributes)
        {
            this.stylusPoints = stylusPoints;
        }

        public void Redraw()
        {
            Redraw(stylusPoints);
        }
    }
}
