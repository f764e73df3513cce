using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.Internal.CreateGeometry
{
    /// <summary>
    /// Joins points with straight segments; QuadGeometryBuilder curves them instead.
    /// </summary>
    class LineGeometryBuilder
    {
        public LineGeometryBuilder()
        {
        }

        /// <summary>
        /// Draws a line to each point and returns the last point (lastPoint when there are none),
        /// so the next call goes on from it.
        /// </summary>
        internal virtual Point? PolyLine(StreamGeometryContext context, IList<Point> points, bool isStroked, bool isSmoothJoin, Point? lastPoint = null)
        {
            foreach (var point in points)
            {
                context.LineTo(point, isStroked, isSmoothJoin);
                lastPoint = point;
            }
            return lastPoint;
        }
    }
}
