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
        /// The first element of type T below obj, breadth first (obj itself first when includeSelf
        /// is set).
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
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(obj);
            while (queue.Count > 0)
            {
                DependencyObject current = queue.Dequeue();
                int count = current is Visual ? VisualTreeHelper.GetChildrenCount(current) : 0;
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is T found)
                    {
                        return found;
                    }
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        /// <summary>
        /// Every element of type T below obj, depth first.
        /// </summary>
        public static List<T> GetChildObjects<T>(this DependencyObject obj) where T : DependencyObject
        {
            List<T> children = new List<T>();
            if (obj is FrameworkElement element)
            {
                element.ApplyTemplate();
            }
            int count = obj is Visual ? VisualTreeHelper.GetChildrenCount(obj) : 0;
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child is T found)
                {
                    children.Add(found);
                }
                children.AddRange(GetChildObjects<T>(child));
            }
            return children;
        }
    }
}
