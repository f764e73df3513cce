using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.Internal.Utils
{
    /// <summary>
    /// Walks up the element tree.
    /// </summary>
    public static class TreeHelper
    {
        /// <summary>
        /// The nearest ancestor of child that is a T, or null. The visual parent is taken first,
        /// then the logical one (content outside the visual tree).
        /// </summary>
        public static T TryFindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = child;
            while (parent != null)
            {
                parent = (parent is Visual ? VisualTreeHelper.GetParent(parent) : null) ?? LogicalTreeHelper.GetParent(parent);
                if (parent is T found)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
