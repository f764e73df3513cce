using System;
using System.Windows;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// Compares coordinates allowing for rounding noise.
    /// </summary>
    public static class DoubleUtil
    {
        private const double Epsilon = 2.2204460492503131e-016;

        /// <summary>
        /// True when the two values differ only by rounding noise relative to their size.
        /// </summary>
        public static bool AreClose(double value1, double value2)
        {
            if (value1 == value2)
            {
                return true;
            }
            double tolerance = (Math.Abs(value1) + Math.Abs(value2) + 10.0) * Epsilon;
            double delta = value1 - value2;
            return -tolerance < delta && tolerance > delta;
        }

        public static bool AreClose(Point point1, Point point2)
        {
            return AreClose(point1.X, point2.X) && AreClose(point1.Y, point2.Y);
        }
    }
}
