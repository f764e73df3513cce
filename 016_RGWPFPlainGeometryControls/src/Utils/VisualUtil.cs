using RG.WPF.PlainGeometry.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RG.WPF.PlainGeometry.Utils
{
    public static class VisualUtil
    {
        /// <summary>
        /// The element's area on the screen, in pixels (the box around it when it is rotated).
        /// Empty when it is not shown.
        /// </summary>
        public static RectangleGeometry GetPixelBounds(FrameworkElement element)
        {
            if (element == null || PresentationSource.FromVisual(element) == null)
            {
                return new RectangleGeometry(Rect.Empty);
            }
            Rect bounds = new Rect(element.PointToScreen(new Point(0, 0)), element.PointToScreen(new Point(element.ActualWidth, element.ActualHeight)));
            bounds.Union(element.PointToScreen(new Point(element.ActualWidth, 0)));
            bounds.Union(element.PointToScreen(new Point(0, element.ActualHeight)));
            return new RectangleGeometry(bounds);
        }

        /// <summary>
        /// The panel a shape lies on among the other shapes: the first panel above the shape's
        /// container (card), or the first panel above the shape when it has none.
        /// </summary>
        public static bool TryFindParent(DependencyObject element, out Panel panel)
        {
            panel = null;
            Panel first = null;
            bool passedHost = false;
            DependencyObject parent = GetParent(element);
            while (parent != null)
            {
                if (parent is IPlainGeometryContainer)
                {
                    passedHost = true;
                }
                else if (parent is Panel found)
                {
                    if (passedHost)
                    {
                        panel = found;
                        return true;
                    }
                    first = first ?? found;
                }
                parent = GetParent(parent);
            }
            panel = first;
            return panel != null;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            DependencyObject parent = (element as FrameworkElement)?.Parent;
            if (parent == null && element is Visual)
            {
                parent = VisualTreeHelper.GetParent(element);
            }
            return parent;
        }
    }
}
