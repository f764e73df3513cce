using System;
using System.Windows;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// Geometry of touch and stylus tracks.
    /// </summary>
    public static class PointUtil
    {
        /// <summary>
        /// How far points may stray from the line between the first and the last point, as a
        /// share of that line's length, for the track to count as straight.
        /// </summary>
        private const double LineTolerance = 0.2;

        public static double Distance(Point point1, Point point2)
        {
            return (point2 - point1).Length;
        }

        public static double GetDistance(Point point1, Point point2)
        {
            return Distance(point1, point2);
        }

        /// <summary>
        /// True when every point lies near the line from the first point to the last.
        /// </summary>
        public static bool IsPointCanBeLine(Point[] points)
        {
            if (points == null || points.Length < 2)
            {
                return false;
            }
            Vector chord = points[points.Length - 1] - points[0];
            double length = chord.Length;
            if (length == 0)
            {
                return false;
            }
            foreach (Point point in points)
            {
                // the distance from the chord: |cross product| / length
                double offset = Math.Abs(Vector.CrossProduct(chord, point - points[0])) / length;
                if (offset > length * LineTolerance)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The direction from point1 to point2 against the X axis in degrees, -180 to 180, with Y
        /// pointing down: right is 0, down 90, up -90.
        /// </summary>
        public static double TwoPointIncludedAngleX(Point point1, Point point2)
        {
            return Math.Atan2(point2.Y - point1.Y, point2.X - point1.X) * 180 / Math.PI;
        }
    }
}
