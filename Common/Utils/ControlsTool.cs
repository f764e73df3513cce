using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// Element-tree lookups.
    /// </summary>
    public static class ControlsTool
    {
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
    }
}
