using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Com.Zenvelin.Internal.Ink
{
    /// <summary>
    /// Live ink: the outline of a run of points, filled with the stroke's brush. The points keep
    /// the pressures their builder gave them.
    /// </summary>
    internal class StrokeTipVisual : DrawingVisual
    {
        private readonly SolidColorBrush brush;
        private readonly PenDrawingAttributes drawingAttributes;

        public StrokeTipVisual(SolidColorBrush brush, PenDrawingAttributes drawingAttributes)
        {
            this.brush = brush;
            this.drawingAttributes = drawingAttributes;
        }

        /// <summary>
        /// Draws stylusPoints in place of what was drawn before; none clear the visual.
        /// </summary>
        public void Redraw(StylusPointCollection stylusPoints)
        {
            using (DrawingContext drawingContext = RenderOpen())
            {
                if (stylusPoints != null && stylusPoints.Count > 0)
                {
                    InkOperation.CreateGeometry(stylusPoints, (System.Windows.Ink.DrawingAttributes)drawingAttributes, false, out Geometry geometry, out Rect bounds);
                    drawingContext.DrawGeometry(brush, null, geometry);
                }
            }
        }
    }
}
