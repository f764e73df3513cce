// Stands in for HelixToolkit.Wpf (Ray3D, Point3DExtensions, Vector3DExtensions), written from the
// callers in 017_RGWPFSolidGeometry: its SphereVisual3D handle (the nearest point on its drag axis),
// IntervalLineVisual3D, AnnulusVisual3D and CubeViewport3D (point/vector conversions).
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    /// <summary>
    /// The line through Origin along Direction.
    /// </summary>
    public class Ray3D
    {
        private readonly Point3D origin;
        private readonly Vector3D direction;

        public Ray3D(Point3D origin, Vector3D direction)
        {
            this.origin = origin;
            this.direction = direction;
        }

        /// <summary>
        /// The point of the line nearest to p (the origin when the direction is zero).
        /// </summary>
        public Point3D GetNearest(Point3D p)
        {
            double length2 = direction.LengthSquared;
            return length2 == 0 ? origin : origin + direction * (Vector3D.DotProduct(p - origin, direction) / length2);
        }
    }

    public static class Point3DExtensions
    {
        public static Vector3D ToVector3D(this Point3D point)
        {
            return new Vector3D(point.X, point.Y, point.Z);
        }
    }

    public static class Vector3DExtensions
    {
        public static Point3D ToPoint3D(this Vector3D vector)
        {
            return new Point3D(vector.X, vector.Y, vector.Z);
        }
    }
}
