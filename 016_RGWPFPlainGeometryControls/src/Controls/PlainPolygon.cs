/*
 * Builds the polygon shapes: a polygon through any points, plus triangle, right triangle,
 * rectangle, pentagon and hexagon classes that each set their Type and pass their corners to
 * AddPoints. Their default constructors divide a size of 150 by the scale, so the shape comes out
 * the same size on the board at any zoom. Regular spaces the corners of the triangle, pentagon and
 * hexagon evenly on a circle.
 */
using RG.WPF.PlainGeometry.Model;
using System;
using System.Collections.Generic;
using System.Windows;

namespace RG.WPF.PlainGeometry.Controls
{
    /// <summary>
    /// A polygon through the given points.
    /// </summary>
    public class PlainPolygon : BasePlainGeometry
    {
        public PlainPolygon()
        {
            Type = PlainGeometryType.Polygon;
        }

        public PlainPolygon(Point[] points) : this()
        {
            AddPoints(points);
        }

        /// <summary>
        /// The corners of a regular polygon with n sides whose circle is size across, the first
        /// at the top.
        /// </summary>
        internal static Point[] Regular(int sides, double size)
        {
            Point[] points = new Point[sides];
            for (int i = 0; i < sides; i++)
            {
                // Corners go clockwise from the top. x uses sin and y uses minus cos because
                // screen y grows downward. Example: 4 sides at size 100 give (50,0), (100,50),
                // (50,100), (0,50). Zero sides give an empty array.
                double angle = 2 * Math.PI * i / sides;
                points[i] = new Point(size / 2 + size / 2 * Math.Sin(angle), size / 2 - size / 2 * Math.Cos(angle));
            }
            return points;
        }
    }

    public class Triangle : BasePlainGeometry
    {
        public Triangle(double scale = 1)
        {
            Type = PlainGeometryType.Triangle;
            // A regular triangle does not fill its box. At size 150 the top corner is at (75,0)
            // and the other two sit at y 112.5.
            AddPoints(PlainPolygon.Regular(3, 150 / scale));
        }

        public Triangle(Point point1, Point point2, Point point3)
        {
            Type = PlainGeometryType.Triangle;
            AddPoints(point1, point2, point3);
        }
    }

    /// <summary>
    /// A right triangle, the right angle at its second point.
    /// </summary>
    public class RightTriangle : BasePlainGeometry
    {
        public RightTriangle(double scale = 1)
        {
            Type = PlainGeometryType.RightTriangle;
            // The legs are in a 3:4 ratio, 150 down and 200 across at scale 1, so the hypotenuse
            // is 250.
            double size = 150 / scale;
            AddPoints(new Point(0, 0), new Point(0, size), new Point(size * 4 / 3, size));
        }
    }

    public class Rectangle : BasePlainGeometry
    {
        public Rectangle()
        {
            Type = PlainGeometryType.Rectangle;
        }

        /// <summary>
        /// A square 150 across on the screen at the given scale.
        /// </summary>
        public Rectangle(double scale) : this()
        {
            double size = 150 / scale;
            // The corners run clockwise from the top-left.
            AddPoints(new Point(0, 0), new Point(size, 0), new Point(size, size), new Point(0, size));
        }

        public Rectangle(Point point1, Point point2, Point point3, Point point4) : this()
        {
            AddPoints(point1, point2, point3, point4);
        }
    }

    public class Pentagon : BasePlainGeometry
    {
        public Pentagon(double scale = 1)
        {
            Type = PlainGeometryType.Pentagon;
            AddPoints(PlainPolygon.Regular(5, 150 / scale));
        }

        public Pentagon(Point point1, Point point2, Point point3, Point point4, Point point5)
        {
            Type = PlainGeometryType.Pentagon;
            AddPoints(point1, point2, point3, point4, point5);
        }
    }

    public class Hexagon : BasePlainGeometry
    {
        public Hexagon(double scale = 1)
        {
            Type = PlainGeometryType.Hexagon;
            AddPoints(PlainPolygon.Regular(6, 150 / scale));
        }

        public Hexagon(Point point1, Point point2, Point point3, Point point4, Point point5, Point point6)
        {
            Type = PlainGeometryType.Hexagon;
            AddPoints(point1, point2, point3, point4, point5, point6);
        }
    }
}
