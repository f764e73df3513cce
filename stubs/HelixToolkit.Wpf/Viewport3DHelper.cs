// Stands in for HelixToolkit.Wpf (Viewport3DHelper, HitResult), written from the callers in
// 017_RGWPFSolidGeometry: FindHits (BaseViewport3D.InSphere), Point3DtoPoint2D (Viewport3dUtil, the
// 2D size of the solid) and UnProject (its SphereVisual3D handle dragged along an axis).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class HitResult
    {
        public Visual3D Visual { get; set; }
    }

    public static class Viewport3DHelper
    {
        /// <summary>
        /// Every 3D visual under the point (in the viewport's coordinates), nearest first.
        /// </summary>
        public static IList<HitResult> FindHits(Viewport3D viewport, Point position)
        {
            var hits = new List<RayHitTestResult>();
            VisualTreeHelper.HitTest(viewport, null, result =>
            {
                if (result is RayHitTestResult hit)
                {
                    hits.Add(hit);
                }
                return HitTestResultBehavior.Continue;
            }, new PointHitTestParameters(position));
            return hits.OrderBy(h => h.DistanceToRayOrigin).Select(h => new HitResult { Visual = h.VisualHit }).ToList();
        }

        /// <summary>
        /// Where a world point shows in the viewport (pixels from its top left corner), through
        /// its orthographic or perspective camera; NaN when it cannot show (other cameras, or
        /// behind a perspective camera).
        /// </summary>
        public static Point Point3DtoPoint2D(Viewport3D viewport, Point3D point)
        {
            var size = GetSize(viewport);
            if (!(viewport.Camera is ProjectionCamera camera))
            {
                return new Point(double.NaN, double.NaN);
            }
            var p = GetViewMatrix(camera).Transform(point);
            double scale;
            if (camera is OrthographicCamera orthographic)
            {
                scale = size.Width / orthographic.Width;
            }
            else if (p.Z < 0)
            {
                scale = GetFocalLength((PerspectiveCamera)camera, size.Width) / -p.Z;
            }
            else
            {
                return new Point(double.NaN, double.NaN);
            }
            return new Point(size.Width / 2 + p.X * scale, size.Height / 2 - p.Y * scale);
        }

        /// <summary>
        /// The world point where the line of sight through the viewport point meets the plane
        /// through position with the given normal; null when they are parallel or the viewport
        /// has no projection camera or size.
        /// </summary>
        public static Point3D? UnProject(Viewport3D viewport, Point p, Point3D position, Vector3D normal)
        {
            var size = GetSize(viewport);
            if (!(viewport.Camera is ProjectionCamera camera) || size.Width == 0)
            {
                return null;
            }
            var toWorld = GetViewMatrix(camera);
            toWorld.Invert();
            double x = p.X - size.Width / 2, y = size.Height / 2 - p.Y;
            Point3D origin;
            Vector3D direction;
            if (camera is OrthographicCamera orthographic)
            {
                double s = orthographic.Width / size.Width;
                origin = toWorld.Transform(new Point3D(x * s, y * s, 0));
                direction = toWorld.Transform(new Vector3D(0, 0, -1));
            }
            else
            {
                double f = GetFocalLength((PerspectiveCamera)camera, size.Width);
                origin = toWorld.Transform(new Point3D(0, 0, 0));
                direction = toWorld.Transform(new Vector3D(x / f, y / f, -1));
            }
            double denominator = Vector3D.DotProduct(direction, normal);
            if (Math.Abs(denominator) < 1e-12)
            {
                return null;
            }
            return origin + direction * (Vector3D.DotProduct(position - origin, normal) / denominator);
        }

        // The size the viewport shows at: the Width/Height set on it when there are (017 sets them
        // and projects before the next layout pass), else its laid-out size.
        private static Size GetSize(Viewport3D viewport)
        {
            return new Size(double.IsNaN(viewport.Width) ? viewport.ActualWidth : viewport.Width,
                double.IsNaN(viewport.Height) ? viewport.ActualHeight : viewport.Height);
        }

        // Pixels from the view centre per unit at distance 1 (the field of view is horizontal).
        private static double GetFocalLength(PerspectiveCamera camera, double width)
        {
            return width / 2 / Math.Tan(camera.FieldOfView * Math.PI / 360);
        }

        // World to camera space: x right, y up, looking down -z from the origin.
        private static Matrix3D GetViewMatrix(ProjectionCamera camera)
        {
            var z = -camera.LookDirection;
            z.Normalize();
            var x = Vector3D.CrossProduct(camera.UpDirection, z);
            x.Normalize();
            var y = Vector3D.CrossProduct(z, x);
            var p = (Vector3D)camera.Position;
            var view = new Matrix3D(x.X, y.X, z.X, 0, x.Y, y.Y, z.Y, 0, x.Z, y.Z, z.Z, 0,
                -Vector3D.DotProduct(x, p), -Vector3D.DotProduct(y, p), -Vector3D.DotProduct(z, p), 1);
            if (camera.Transform != null && !camera.Transform.Value.IsIdentity)
            {
                var inverse = camera.Transform.Value;
                inverse.Invert();
                view = inverse * view;
            }
            return view;
        }
    }
}
