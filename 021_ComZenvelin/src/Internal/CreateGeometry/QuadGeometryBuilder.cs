/*
 * Draws a point list into a StreamGeometryContext as a chain of quadratic Béziers instead of
 * straight segments, continuing from a given last point when one is passed.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.Internal.CreateGeometry
{
    class QuadGeometryBuilder : LineGeometryBuilder
    {
        public QuadGeometryBuilder()
        {
        }

        internal override Point? PolyLine(StreamGeometryContext context, IList<Point> points, bool isStroked, bool isSmoothJoin, Point? lastPoint = null)
        {
            if (!lastPoint.HasValue)
            {
                lastPoint = points[0];
            }
            foreach (var point in points)
            {
                // Each curve uses the previous point as control and ends at the midpoint toward
                // the next one. For example, (0,0) then (4,0) ends at (2,0). The returned point
                // lets a later call continue the chain.
                context.QuadraticBezierTo(lastPoint.Value, (lastPoint + (point - lastPoint.Value) / 2d).Value, isStroked, isSmoothJoin);
                lastPoint = point;
            }
            return lastPoint;
        }
    }
}
