using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// Finds elements around a control in the element tree.
    /// </summary>
    public static class ControlsTool
    {
        /// <summary>
        /// The nearest ancestor of type T, or null. The visual parent is followed, and the logical
        /// one where there is none (a popup's content finds its Popup). With includeSelf the
        /// element itself may be the one.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject obj, bool includeSelf = false) where T : DependencyObject
        {
            DependencyObject current = includeSelf ? obj : GetParent(obj);
            while (current != null)
            {
                if (current is T found)
                {
                    return found;
                }
                current = GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// The first descendant of type T in the visual tree, depth first, or null. With
        /// includeSelf the element itself may be the one.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject obj, bool includeSelf = false) where T : DependencyObject
        {
            if (obj == null)
            {
                return null;
            }
            if (includeSelf && obj is T self)
            {
                return self;
            }
            if (!(obj is Visual || obj is Visual3D))
            {
                return null;
            }
            int count = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < count; i++)
            {
                T found = FindVisualChild<T>(VisualTreeHelper.GetChild(obj, i), true);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static DependencyObject GetParent(DependencyObject obj)
        {
            if (obj == null)
            {
                return null;
            }
            DependencyObject parent = obj is Visual || obj is Visual3D ? VisualTreeHelper.GetParent(obj) : null;
            return parent ?? LogicalTreeHelper.GetParent(obj);
        }
    }
}
