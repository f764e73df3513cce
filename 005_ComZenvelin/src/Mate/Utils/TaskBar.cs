using Com.Zenvelin.Utils;
using System;
using System.Windows;

namespace Com.Zenvelin.Mate.Utils
{
    /// <summary>
    /// The Windows taskbar, hidden while the whiteboard covers a big screen.
    /// </summary>
    public static class TaskBar
    {
        private const int SW_HIDE = 0;
        private const int SW_SHOW = 5;

        /// <summary>
        /// Hides the taskbar and runs action (a window going full screen); the taskbar comes back
        /// when element leaves the screen.
        /// </summary>
        public static void DoWithoutTaskBar(Action action, UIElement element)
        {
            IntPtr bar = NativeMethods.FindWindow("Shell_TrayWnd", null);
            NativeMethods.ShowWindowAsync(bar, SW_HIDE);
            action();
            DependencyPropertyChangedEventHandler restore = null;
            restore = (sender, e) =>
            {
                if (!(bool)e.NewValue)
                {
                    element.IsVisibleChanged -= restore;
                    NativeMethods.ShowWindowAsync(bar, SW_SHOW);
                }
            };
            element.IsVisibleChanged += restore;
        }
    }
}
