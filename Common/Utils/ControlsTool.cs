using System.Collections.Generic;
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

        /// <summary>
        /// Every element of type T below obj in the visual tree, in tree order (depth first), so
        /// the parts of a list's items come in the items' order.
        /// </summary>
        public static List<T> GetChildObjects<T>(DependencyObject obj) where T : DependencyObject
        {
            var list = new List<T>();
            for (int i = 0; obj != null && i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child is T found)
                {
                    list.Add(found);
                }
                list.AddRange(GetChildObjects<T>(child));
            }
            return list;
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
