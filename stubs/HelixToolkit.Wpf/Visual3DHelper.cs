// Stands in for HelixToolkit.Wpf (Visual3DHelper), written from the callers in 017_RGWPFSolidGeometry:
// FindBounds (Cube/Cone/Cylinder views, BaseViewport3D), GetTransform (Visual3dUtil.ToWorld/ToLocal),
// GetViewport (ConeViewport3D) and GetViewport3D (BaseVisual3D, its SphereVisual3D handle).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public static class Visual3DHelper
    {
        /// <summary>
        /// The box around the content of the visuals and all their descendants, with the
        /// transforms of the visuals applied (in the space of the collection's owner).
        /// </summary>
        public static Rect3D FindBounds(Visual3DCollection children)
        {
            var bounds = Rect3D.Empty;
            foreach (Visual3D child in children)
            {
                AddBounds(child, Matrix3D.Identity, ref bounds);
            }
            return bounds;
        }

        /// <summary>
        /// The transform from the visual's own space to the space of its Viewport3D: its own
        /// Transform followed by those of its ancestors.
        /// </summary>
        public static Matrix3D GetTransform(this Visual3D visual)
        {
            var matrix = Matrix3D.Identity;
            DependencyObject current = visual;
            while (current is Visual3D v)
            {
                matrix *= v.Transform?.Value ?? Matrix3D.Identity;
                current = VisualTreeHelper.GetParent(v);
            }
            return matrix;
        }

        /// <summary>
        /// The Viewport3D that holds the visual, or null while it is in none.
        /// </summary>
        public static Viewport3D GetViewport3D(this Visual3D visual)
        {
            DependencyObject current = visual;
            while (current != null && !(current is Viewport3D))
            {
                current = VisualTreeHelper.GetParent(current);
            }
            return current as Viewport3D;
        }

        public static Viewport3D GetViewport(this Visual3D visual)
        {
            return GetViewport3D(visual);
        }

        private static void AddBounds(Visual3D visual, Matrix3D outer, ref Rect3D bounds)
        {
            var matrix = (visual.Transform?.Value ?? Matrix3D.Identity) * outer;
            var content = VisualTreeHelper.GetContentBounds(visual);
            if (!content.IsEmpty)
            {
                bounds.Union(new MatrixTransform3D(matrix).TransformBounds(content));
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                if (VisualTreeHelper.GetChild(visual, i) is Visual3D child)
                {
                    AddBounds(child, matrix, ref bounds);
                }
            }
        }
    }
}
