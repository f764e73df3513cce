using System.Windows;

namespace RG.WPF.PlainGeometry.Controls
{
    /// <summary>
    /// An edge of a plane shape, between two of its points.
    /// </summary>
    public class PlainLine
    {
        private readonly BasePlainGeometry owner;

        public PlainLine(BasePlainGeometry owner, PlainPoint bgnPlainPoint, PlainPoint endPlainPoint)
        {
            this.owner = owner;
            BgnPlainPoint = bgnPlainPoint;
            EndPlainPoint = endPlainPoint;
        }

        public PlainPoint BgnPlainPoint { get; private set; }

        public PlainPoint EndPlainPoint { get; private set; }

        /// <summary>
        /// The edge's direction in world coordinates, from its first to its second point, as of
        /// the last UpdateSlope.
        /// </summary>
        public Vector Slope { get; private set; }

        /// <summary>
        /// Whether the point is one of the edge's ends.
        /// </summary>
        public bool InLine(PlainPoint point)
        {
            return point == BgnPlainPoint || point == EndPlainPoint;
        }

        public void UpdateSlope()
        {
            Slope = EndPlainPoint.WorldPoint - BgnPlainPoint.WorldPoint;
        }

        /// <summary>
        /// The direction while the shape is dragged by offset (a drag does not turn it, so this
        /// only keeps it current).
        /// </summary>
        public void UpdateSlope(Vector offset)
        {
            Slope = (EndPlainPoint.WorldPoint + offset) - (BgnPlainPoint.WorldPoint + offset);
        }
    }
}
