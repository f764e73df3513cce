/*
 * Measures how a 3D box projects onto a Viewport3D's 2D surface, keeps HelixViewport3D hosts and
 * their inner viewports the same size, and drives an orthographic camera. The bounding pass runs
 * from UpdateRectSize to UpdateRangeWithPoints to CompareLocationRange, and each step folds
 * projected points into one shared four-slot range array. The camera helpers act only when the
 * viewport's camera is an OrthographicCamera; otherwise they do nothing or return a fallback.
 */
using HelixToolkit.Wpf;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;


namespace RG.WPF.SolidGeometry.Utils
{
    public static class Viewport3DUtil
    {
        /// <summary>
        /// 根据3D视图重新设置2D图片的大小.
        /// </summary>
        /// <param name="viewport"></param>
        /// <param name="range">2D图片大小</param>
        /// <param name="rect">3D视图大小</param>
        public static void UpdateRectSize(Viewport3D viewport, double[] range, Rect3D rect)
        {
            // These are the eight corners of the box, and projecting all of them bounds its
            // outline on screen from any camera angle.
            var points = new List<Point3D>
            {
                new Point3D(rect.X, rect.Y, rect.Z),
                new Point3D(rect.X + rect.Size.X, rect.Y, rect.Z),
                new Point3D(rect.X, rect.Y+rect.Size.Y, rect.Z),
                new Point3D(rect.X, rect.Y, rect.Z + rect.Size.Z),
                new Point3D(rect.X+rect.Size.X, rect.Y+rect.SizeY, rect.Z),
                new Point3D(rect.X + rect.Size.X, rect.Y, rect.Z + rect.Size.Z),
                new Point3D(rect.X, rect.Y + rect.Size.Y, rect.Z+rect.Size.Z),
                new Point3D(rect.X + rect.Size.X, rect.Y + rect.Size.Y, rect.Z + rect.Size.Z),
            };
            UpdateRangeWithPoints(viewport, range, points);
        }

        /// <summary>
        /// 计算对角坐标的最大值和最小值.
        /// </summary>
        /// <param name="viewport"></param>
        /// <param name="range"></param>
        /// <param name="points"></param>
        public static void UpdateRangeWithPoints(Viewport3D viewport, double[] range, IEnumerable<Point3D> points)
        {
            // The range is only widened, never reset, so a caller can reuse it across calls to
            // bound several objects. An empty sequence leaves it unchanged.
            foreach (Point3D point in points)
            {
                CompareLocationRange(viewport, range, point);
            }
        }

        /// <summary>
        /// 比较2位点大小，确定对角坐标
        /// </summary>
        /// <param name="viewport"></param>
        /// <param name="range"></param>
        /// <param name="point"></param>
        public static void CompareLocationRange(Viewport3D viewport, double[] range, Point3D point)
        {
            // range holds minX, maxX, minY and maxY at indexes 0 to 3 and needs at least four
            // slots. A NaN slot counts as unset and takes the first value it sees. Example: seeded
            // with NaNs, projected x values 40, 10 and 70 give range[0]=10 and range[1]=70.
            Point pos = Viewport3DHelper.Point3DtoPoint2D(viewport, point);
            if (double.IsNaN(range[1]) || pos.X > range[1])
            {
                range[1] = pos.X;
            }
            if (double.IsNaN(range[0]) || pos.X < range[0])
            {
                range[0] = pos.X;
            }
            if (double.IsNaN(range[3]) || pos.Y > range[3])
            {
                range[3] = pos.Y;
            }
            if (double.IsNaN(range[2]) || pos.Y < range[2])
            {
                range[2] = pos.Y;
            }
        }

        /// <summary>
        /// Helix和其内部的Viewport3D双向绑定大小属性.
        /// </summary>
        /// <param name="helixs"></param>
        public static void ViewportBinding(params HelixViewport3D[] helixs)
        {
            // A null params array, as from passing an explicit null, makes this do nothing.
            if (helixs == null)
            {
                return;
            }
            foreach (HelixViewport3D item in helixs)
            {
                // Through these bindings the inner Viewport's Width and Height follow the host's,
                // so RefreshViewportSize on the host resizes the viewport too.
                item.Viewport.SetBinding(FrameworkElement.WidthProperty, new System.Windows.Data.Binding(nameof(FrameworkElement.Width)) { Source = item });
                item.Viewport.SetBinding(FrameworkElement.HeightProperty, new System.Windows.Data.Binding(nameof(FrameworkElement.Height)) { Source = item });
            }
        }
        /// <summary>
        /// 重新设置Helix的大小.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="helixs"></param>
        public static void RefreshViewportSize(double width, double height, params HelixViewport3D[] helixs)
        {
            foreach (HelixViewport3D item in helixs)
            {
                FrameworkElement fe = item;
                fe.Width = width;
                fe.Height = height;
            }
        }
        /// <summary>
        /// 是否能有正交投影相机.
        /// </summary>
        /// <param name="viewport"></param>
        /// <param name="camera"></param>
        /// <returns></returns>
        public static bool TryGetOrthographicCamera(this Viewport3D viewport, out OrthographicCamera camera)
        {
            // A null viewport and a camera that is not orthographic both give false, with camera
            // set to null.
            if (viewport != null)
            {
                var cam1 = viewport.Camera as OrthographicCamera;
                if (cam1 != null)
                {
                    camera = cam1;
                    return true;
                }
            }
            camera = null;
            return false;
        }
        /// <summary>
        /// 更新viewport的相机.
        /// </summary>
        /// <param name="viewport"></param>
        /// <param name="up"></param>
        /// <param name="look"></param>
        public static void SetCameraInfo(this Viewport3D viewport, Vector3D up, Vector3D look)
        {
            // Without an orthographic camera the update is skipped silently.
            if (viewport.TryGetOrthographicCamera(out OrthographicCamera camera))
            {
                CameraUtil.Update(camera, up, look);
            }
        }

        public static Point3D GetCameraPosition(this Viewport3D viewport)
        {
            if (TryGetOrthographicCamera(viewport, out OrthographicCamera camera))
            {
                return camera.Position;
            }
            // The origin is returned when there is no orthographic camera, which cannot be told
            // apart from a camera really placed at the origin.
            return new Point3D(0, 0, 0);
        }

        public static void ResetCamera(this Viewport3D viewport, double lookLength, double width)
        {
            // Like SetCameraInfo, this does nothing unless the camera is orthographic.
            if (viewport.TryGetOrthographicCamera(out OrthographicCamera camera))
            {
                CameraUtil.Reset(camera, lookLength, width);
            }
        }
    }
}
