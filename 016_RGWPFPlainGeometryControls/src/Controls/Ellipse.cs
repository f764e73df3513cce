using RG.WPF.PlainGeometry.Model;
using System.Windows;

namespace RG.WPF.PlainGeometry.Controls
{
    /// <summary>
    /// An ellipse given by its four extreme points (top, right, bottom, left); their bound is
    /// the ellipse's box.
    /// </summary>
    public class Ellipse : PlainArcGeometry
    {
        /// <summary>
        /// Where the points this shape was made from started, before they were moved to the origin.
        /// </summary>
        protected Point initOffset;

        static Ellipse()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Ellipse), new FrameworkPropertyMetadata(typeof(Ellipse)));
        }

        public Ellipse()
        {
            Type = PlainGeometryType.Ellipse;
        }

        public Ellipse(Point top, Point right, Point bottom, Point left) : this()
        {
            Create(top, right, bottom, left);
        }

        /// <summary>
        /// The horizontal radius as drawn, in the units of the board (local radius times Scale).
        /// </summary>
        public double RadiusX
        {
            get { return Bound.Width / 2 * Scale; }
        }

        /// <summary>
        /// The vector from the centre to the point (world coordinates).
        /// </summary>
        public Vector GetWorldVectorToCenter(Point worldPoint)
        {
            return worldPoint - WorldCenter;
        }

        protected void Create(double width, double height)
        {
            AddPoints(new Point(width / 2, 0), new Point(width, height / 2), new Point(width / 2, height), new Point(0, height / 2));
        }

        protected void Create(Point top, Point right, Point bottom, Point left)
        {
            AddPoints(top, right, bottom, left);
        }
    }
}
