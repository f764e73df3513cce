using System.Collections.Generic;
using System.Windows;

namespace RG.WPF.PlainGeometry.Controls
{
    /// <summary>
    /// A round shape (ellipse, circle, pie): it has a centre, and other shapes snap a vertex onto
    /// it.
    /// </summary>
    public abstract class PlainArcGeometry : BasePlainGeometry
    {
        /// <summary>
        /// The centre in the shape's coordinates.
        /// </summary>
        protected virtual Point LocalCenter
        {
            get { return new Point(Bound.Width / 2, Bound.Height / 2); }
        }

        /// <summary>
        /// The centre in world (container) coordinates.
        /// </summary>
        public Point WorldCenter
        {
            get { return LocalToWorld(LocalCenter); }
        }

        /// <summary>
        /// Whether one of the points (world coordinates) lies within SmallHitGap of the centre;
        /// hitOffset then moves the nearest of them onto it.
        /// </summary>
        public bool GeometryAbsorbArcGeometryByCentre(List<Point> points, out Vector hitOffset)
        {
            hitOffset = default(Vector);
            Point center = WorldCenter;
            double nearest = double.MaxValue;
            foreach (Point point in points)
            {
                Vector toCenter = center - point;
                if (toCenter.Length <= SmallHitGap && toCenter.Length < nearest)
                {
                    nearest = toCenter.Length;
                    hitOffset = toCenter;
                }
            }
            return nearest != double.MaxValue;
        }
    }
}
