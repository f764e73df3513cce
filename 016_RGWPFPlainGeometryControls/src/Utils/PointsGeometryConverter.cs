/*
 * Turns a shape's PointCollection into the Geometry drawn for it, with the converter parameter
 * choosing the figure. Values that are not a PointCollection, or hold fewer than two points, draw
 * nothing. The conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace RG.WPF.PlainGeometry.Utils
{
    /// <summary>
    /// Draws a shape's points for its template: "Polygon" joins them (closed from three points
    /// on), "Ellipse" draws the ellipse in their bound, "Pie" the sector of centre, arc start and
    /// arc end.
    /// </summary>
    public class PointsGeometryConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            PointCollection points = value as PointCollection;
            if (points == null || points.Count < 2)
            {
                return Geometry.Empty;
            }
            // Any other parameter, null included, takes the default joined path.
            switch (parameter as string)
            {
                case "Ellipse":
                    // Uses all the points: the ellipse fills the rectangle around them.
                    return new EllipseGeometry(GeometryUtil.GetBound(points));
                case "Pie":
                    {
                        if (points.Count < 3)
                        {
                            return Geometry.Empty;
                        }
                        // The radius is the distance from the centre points[0] to the arc start
                        // points[1]; points[2] serves only as the arc end.
                        double radius = (points[1] - points[0]).Length;
                        // Example: start (100, 0) and end (0, -100) relative to the centre give
                        // -90, which becomes 270, a clockwise sweep on the y-down screen.
                        double sweep = Vector.AngleBetween(points[1] - points[0], points[2] - points[0]);
                        if (sweep < 0)
                        {
                            sweep += 360;
                        }
                        PathFigure figure = new PathFigure { StartPoint = points[0], IsClosed = true };
                        figure.Segments.Add(new System.Windows.Media.LineSegment(points[1], true));
                        // isLargeArc picks which of the two possible arcs is drawn, so the 270
                        // example takes the long way round.
                        figure.Segments.Add(new ArcSegment(points[2], new Size(radius, radius), 0, sweep > 180, SweepDirection.Clockwise, true));
                        return new PathGeometry(new[] { figure });
                    }
                default:
                    {
                        // Two points make an open segment; from three on, the last point joins
                        // back to the first.
                        PathFigure figure = new PathFigure { StartPoint = points[0], IsClosed = points.Count > 2 };
                        for (int i = 1; i < points.Count; i++)
                        {
                            figure.Segments.Add(new System.Windows.Media.LineSegment(points[i], true));
                        }
                        return new PathGeometry(new[] { figure });
                    }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
