using System.Collections.Generic;
using System.Windows.Input;

namespace Com.Zenvelin.Internal.Ink
{
    /// <summary>
    /// Lengths along stylus points.
    /// </summary>
    public static class StrokeNodeOperations
    {
        /// <summary>
        /// The length of the polyline from point bgnIndex to the last point.
        /// </summary>
        public static double GetPointLength(IList<StylusPoint> stylusPoints, int bgnIndex = 0)
        {
            double length = 0;
            for (int i = bgnIndex + 1; i < stylusPoints.Count; i++)
            {
                length += (stylusPoints[i].ToPoint() - stylusPoints[i - 1].ToPoint()).Length;
            }
            return length;
        }

        public static double GetPointLength(StylusPointQueue stylusPoints, int bgnIndex = 0)
        {
            double length = 0;
            for (int i = bgnIndex + 1; i < stylusPoints.Count; i++)
            {
                length += (stylusPoints[i].ToPoint() - stylusPoints[i - 1].ToPoint()).Length;
            }
            return length;
        }
    }
}
