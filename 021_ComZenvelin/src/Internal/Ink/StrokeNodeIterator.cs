using System.Windows.Ink;
using System.Windows.Input;

namespace Com.Zenvelin.Internal.Ink
{
    /// <summary>
    /// The stroke nodes of a run of stylus points: each point's pressure scales the stylus tip
    /// (0.5 gives the full tip) that StrokeRenderer takes from its drawing attributes. The points
    /// are copied, so the caller's collection stays free to change.
    /// </summary>
    internal class StrokeNodeIterator
    {
        private StrokeNodeIterator(StylusPointCollection stylusPoints)
        {
            Stroke = stylusPoints.Count > 0 ? new Stroke(stylusPoints.Clone()) : null;
        }

        /// <summary>
        /// The nodes as a WPF stroke, or null when there are no points.
        /// </summary>
        internal Stroke Stroke { get; }

        internal static StrokeNodeIterator GetIterator(StylusPointCollection stylusPoints, DrawingAttributes drawingAttributes)
        {
            return new StrokeNodeIterator(stylusPoints);
        }
    }
}
