using System.Collections.Generic;
using System.Windows;

namespace RG.WPF.PlainGeometry.Utils
{
    public static class GeometryUtil
    {
        /// <summary>
        /// The smallest rectangle holding every point; Rect.Empty for none.
        /// </summary>
        public static Rect GetBound(IEnumerable<Point> points)
        {
            Rect bound = Rect.Empty;
            if (points == null)
            {
                return bound;
            }
            foreach (Point point in points)
            {
                bound.Union(point);
            }
            return bound;
        }

        /// <summary>
        /// Whether the point lies in the rectangle, edges included.
        /// </summary>
        public static bool InRegion(Point point, Rect rect)
        {
            return point.X >= rect.Left && point.X <= rect.Right && point.Y >= rect.Top && point.Y <= rect.Bottom;
        }
    }
}
