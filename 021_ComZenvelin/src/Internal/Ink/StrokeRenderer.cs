using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;

namespace Com.Zenvelin.Internal.Ink
{
    /// <summary>
    /// Builds the filled outline of stroke nodes.
    /// </summary>
    internal static class StrokeRenderer
    {
        /// <summary>
        /// The outline WPF draws for the nodes with drawingAttributes' tip, size and tip transform,
        /// and its bounds when calculateBounds is set (else Rect.Empty). No nodes give an empty
        /// geometry.
        /// </summary>
        internal static void CalcGeometryAndBounds(StrokeNodeIterator iterator, DrawingAttributes drawingAttributes, bool calculateBounds, out Geometry geometry, out Rect bounds)
        {
            geometry = iterator.Stroke != null ? iterator.Stroke.GetGeometry(drawingAttributes) : new StreamGeometry();
            bounds = calculateBounds ? geometry.Bounds : Rect.Empty;
        }
    }
}
