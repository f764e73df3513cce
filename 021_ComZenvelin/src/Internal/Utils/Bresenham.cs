using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Com.Zenvelin.Internal.Utils
{
    /// <summary>
    /// Turns a recognised shape into evenly spaced stylus points, so it can be kept as ink. Lines
    /// and polygons are stepped by distance, circles and ellipses by angle (radians); closed
    /// outlines end on their first point.
    /// </summary>
    public static class Bresenham
    {
        /// <summary>
        /// From a to b, at most step apart, both ends included.
        /// </summary>
        public static StylusPointCollection GetLineDiscreteStylusPoints(Point a, Point b, double step)
        {
            StylusPointCollection stylusPoints = new StylusPointCollection();
            AddLine(stylusPoints, a, b, step);
            stylusPoints.Add(new StylusPoint(b.X, b.Y));
            return stylusPoints;
        }

        /// <summary>
        /// Around the polygon through points and back to the first one, at most step apart.
        /// </summary>
        public static StylusPointCollection GetPolygonDiscreteStylusPoints(List<Point> points, double step)
        {
            StylusPointCollection stylusPoints = new StylusPointCollection();
            for (int i = 0; i < points.Count; i++)
            {
                AddLine(stylusPoints, points[i], points[(i + 1) % points.Count], step);
            }
            stylusPoints.Add(new StylusPoint(points[0].X, points[0].Y));
            return stylusPoints;
        }

        public static StylusPointCollection GetCircleDiscreteStylusPoints(Point center, double radius, double step)
        {
            return GetEllipseDiscreteStylusPoints(center, 0, radius, radius, step);
        }

        /// <summary>
        /// Around the ellipse with radii radiusX and radiusY, turned by angle degrees about
        /// center, one point every step radians.
        /// </summary>
        public static StylusPointCollection GetEllipseDiscreteStylusPoints(Point center, double angle, double radiusX, double radiusY, double step)
        {
            StylusPointCollection stylusPoints = new StylusPointCollection();
            double rotation = angle * Math.PI / 180;
            double cos = Math.Cos(rotation);
            double sin = Math.Sin(rotation);
            int count = (int)Math.Ceiling(2 * Math.PI / step);
            for (int i = 0; i <= count; i++)
            {
                double t = 2 * Math.PI * i / count;
                double x = radiusX * Math.Cos(t);
                double y = radiusY * Math.Sin(t);
                stylusPoints.Add(new StylusPoint(center.X + x * cos - y * sin, center.Y + x * sin + y * cos));
            }
            return stylusPoints;
        }

        /// <summary>
        /// Adds the points from a towards b, a included and b left for the next piece.
        /// </summary>
        private static void AddLine(StylusPointCollection stylusPoints, Point a, Point b, double step)
        {
            int count = Math.Max(1, (int)Math.Ceiling((b - a).Length / step));
            for (int i = 0; i < count; i++)
            {
                Point point = a + (b - a) * i / count;
                stylusPoints.Add(new StylusPoint(point.X, point.Y));
            }
        }
    }
}
