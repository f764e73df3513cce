using RG.WPF.PlainGeometry.Model;
using System.Windows;

namespace RG.WPF.PlainGeometry.Controls
{
    /// <summary>
    /// A line segment between two points.
    /// </summary>
    public class LineSegment : BasePlainGeometry
    {
        /// <summary>
        /// A horizontal segment 200 long on the screen at the given scale.
        /// </summary>
        public LineSegment(double scale = 1)
        {
            Type = PlainGeometryType.Line;
            AddPoints(new Point(0, 0), new Point(200 / scale, 0));
        }

        public LineSegment(Point point1, Point point2)
        {
            Type = PlainGeometryType.Line;
            AddPoints(point1, point2);
        }

        public PlainLine Line
        {
            get { return PlainLines.Count > 0 ? PlainLines[0] : null; }
        }

        public Point Point1
        {
            get { return Points[0]; }
        }

        public Point Point2
        {
            get { return Points[1]; }
        }
    }
}
