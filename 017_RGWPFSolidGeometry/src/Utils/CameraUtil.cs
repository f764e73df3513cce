using System;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Utils
{
    /// <summary>
    /// Points the solids' orthographic cameras: they look at the solid's centre (the origin, or a
    /// box's centre) from the far side of their look direction; Width is the visible width in
    /// model units (a hundredth of the view's width in pixels).
    /// </summary>
    public static class CameraUtil
    {
        /// <summary>
        /// The starting view: from the front, right and above.
        /// </summary>
        private static readonly Vector3D DefaultLook = new Vector3D(-0.55, -0.45, -1);

        public static void Reset(OrthographicCamera camera, double lookLength, Viewport3D viewport)
        {
            Reset(camera, lookLength, 0);
            UpdateWidth(camera, viewport);
        }

        /// <summary>
        /// Back to the starting view, lookLength away; a width of 0 keeps the current one.
        /// </summary>
        public static void Reset(OrthographicCamera camera, double lookLength, double width)
        {
            Vector3D look = DefaultLook;
            look.Normalize();
            Update(camera, new Vector3D(0, 1, 0), look * lookLength);
            if (width > 0)
            {
                camera.Width = width;
            }
        }

        public static void UpdateWidth(OrthographicCamera camera, Viewport3D viewport)
        {
            double width = double.IsNaN(viewport.Width) ? viewport.ActualWidth : viewport.Width;
            if (width > 0)
            {
                camera.Width = width / 100;
            }
        }

        public static void UpdateWidth(OrthographicCamera camera, double width)
        {
            if (width > 0)
            {
                camera.Width = width;
            }
        }

        /// <summary>
        /// Aims at the origin.
        /// </summary>
        public static void Target(OrthographicCamera camera)
        {
            camera.Position = new Point3D(0, 0, 0) - camera.LookDirection;
        }

        /// <summary>
        /// Aims at the box's centre.
        /// </summary>
        public static void Target(OrthographicCamera camera, Rect3D rect)
        {
            if (rect.IsEmpty)
            {
                Target(camera);
                return;
            }
            Point3D center = new Point3D(rect.X + rect.SizeX / 2, rect.Y + rect.SizeY / 2, rect.Z + rect.SizeZ / 2);
            camera.Position = center - camera.LookDirection;
        }

        /// <summary>
        /// Sets the directions and aims at the origin.
        /// </summary>
        public static void Update(OrthographicCamera camera, Vector3D up, Vector3D look)
        {
            camera.UpDirection = up;
            camera.LookDirection = look;
            Target(camera);
        }

        public static void Update(OrthographicCamera camera, Vector3D up, Vector3D look, Point3D position)
        {
            camera.UpDirection = up;
            camera.LookDirection = look;
            camera.Position = position;
        }

        /// <summary>
        /// Turns the camera round the origin by angle degrees about axis.
        /// </summary>
        public static void RotateTurntable(OrthographicCamera camera, double angle, Vector3D axis)
        {
            if (axis.Length == 0 || angle == 0)
            {
                return;
            }
            RotateTransform3D rotation = new RotateTransform3D(new AxisAngleRotation3D(axis, angle));
            Update(camera, rotation.Transform(camera.UpDirection), rotation.Transform(camera.LookDirection));
        }

        /// <summary>
        /// The camera's turn in degrees: X the tilt up or down, Y the turn round the vertical, Z
        /// the roll.
        /// </summary>
        public static Point3D GetRotateAngle(OrthographicCamera camera)
        {
            Vector3D look = camera.LookDirection;
            look.Normalize();
            double tilt = Math.Asin(Math.Max(-1, Math.Min(1, -look.Y))) * 180 / Math.PI;
            double turn = Math.Atan2(-look.X, -look.Z) * 180 / Math.PI;
            Vector3D right = Vector3D.CrossProduct(look, new Vector3D(0, 1, 0));
            double roll = right.Length < 1e-9 ? 0 : Vector3D.AngleBetween(Vector3D.CrossProduct(right, look), camera.UpDirection);
            return new Point3D(Math.Round(tilt), Math.Round(turn), Math.Round(roll));
        }
    }
}
