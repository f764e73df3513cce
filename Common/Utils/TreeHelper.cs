using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// Walks the element tree: up to the nearest parent of a type, down to all children of a type.
    /// </summary>
    public static class TreeHelper
    {
        /// <summary>
        /// The nearest parent of type T, or null. An element's logical parent comes first (so a
        /// popup's child finds its Popup); template parts, which have none, go up the visual tree.
        /// </summary>
        public static T TryFindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = GetParentObject(child);
            while (parent != null)
            {
                if (parent is T found)
                {
                    return found;
                }
                parent = GetParentObject(parent);
            }
            return null;
        }

        /// <summary>
        /// Every descendant of type T, parents before their children. The visual tree is walked;
        /// unless forceUsingTheVisualTreeHelper is set, an element with no visual children (not
        /// yet templated, or not a Visual) is walked through its logical children.
        /// </summary>
        public static IEnumerable<T> FindChildren<T>(DependencyObject source, bool forceUsingTheVisualTreeHelper = false) where T : DependencyObject
        {
            if (source == null)
            {
                yield break;
            }
            foreach (DependencyObject child in GetChildObjects(source, forceUsingTheVisualTreeHelper))
            {
                if (child is T found)
                {
                    yield return found;
                }
                foreach (T descendant in FindChildren<T>(child, forceUsingTheVisualTreeHelper))
                {
                    yield return descendant;
                }
            }
        }

        private static IEnumerable<DependencyObject> GetChildObjects(DependencyObject parent, bool forceUsingTheVisualTreeHelper)
        {
            int count = parent is Visual || parent is Visual3D ? VisualTreeHelper.GetChildrenCount(parent) : 0;
            if (count > 0 || forceUsingTheVisualTreeHelper)
            {
                for (int i = 0; i < count; i++)
                {
                    yield return VisualTreeHelper.GetChild(parent, i);
                }
                yield break;
            }
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                if (child is DependencyObject dependencyObject)
                {
                    yield return dependencyObject;
                }
            }
        }

        private static DependencyObject GetParentObject(DependencyObject child)
        {
            if (child == null)
            {
                return null;
            }
            if (child is ContentElement contentElement)
            {
                DependencyObject parent = ContentOperations.GetParent(contentElement);
                if (parent != null)
                {
                    return parent;
                }
                return (contentElement as FrameworkContentElement)?.Parent;
            }
            DependencyObject logicalParent = LogicalTreeHelper.GetParent(child);
            if (logicalParent != null)
            {
                return logicalParent;
            }
            if (child is Visual || child is Visual3D)
            {
                return VisualTreeHelper.GetParent(child);
            }
            return null;
        }
    }
}
