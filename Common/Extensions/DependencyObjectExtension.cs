using System.Windows;
using System.Windows.Media;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.Extensions
{
    public static class DependencyObjectExtension
    {
        /// <summary>
        /// The root of the visual tree obj is in, when that is a popup's (its PopupRoot).
        /// </summary>
        public static bool TryFindPopupRoot(this DependencyObject obj, out DependencyObject popupRoot)
        {
            popupRoot = null;
            DependencyObject current = obj;
            while (current != null)
            {
                popupRoot = current;
                current = current is Visual ? VisualTreeHelper.GetParent(current) : null;
            }
            if (popupRoot != null && popupRoot.GetType().Name == "PopupRoot")
            {
                return true;
            }
            popupRoot = null;
            return false;
        }

        /// <summary>
        /// The first element of type T named name below obj (a template part, for instance).
        /// </summary>
        public static bool TryFindChild<T>(this DependencyObject obj, string name, out T child) where T : FrameworkElement
        {
            child = ControlsTool.GetChildObjects<T>(obj).Find(c => c.Name == name);
            return child != null;
        }
    }
}
