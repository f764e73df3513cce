using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// Window handles, owners and the Alt+Tab list.
    /// </summary>
    public static class WindowUtil
    {
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TOOLWINDOW = 0x00000080;
        private const int WS_EX_APPWINDOW = 0x00040000;

        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtr")]
        private static extern IntPtr GetWindowLongPtr(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
        private static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        public static IntPtr GetWindowHandle(Window window)
        {
            return window == null ? IntPtr.Zero : new WindowInteropHelper(window).EnsureHandle();
        }

        /// <summary>
        /// Keeps a window out of the Alt+Tab list.
        /// </summary>
        public static void HideOnAltTab(IntPtr handle)
        {
            long style = GetWindowLongPtr(handle, GWL_EXSTYLE).ToInt64();
            style = (style | WS_EX_TOOLWINDOW) & ~WS_EX_APPWINDOW;
            SetWindowLongPtr(handle, GWL_EXSTYLE, new IntPtr(style));
        }

        /// <summary>
        /// Makes a native window (e.g. another program's) the owner of a WPF window.
        /// </summary>
        public static void SetOwnerHandle(Window window, IntPtr owner)
        {
            new WindowInteropHelper(window).Owner = owner;
        }

        /// <summary>
        /// Makes one native window the owner of another.
        /// </summary>
        public static void SetOwnerHandle(IntPtr window, IntPtr owner)
        {
            SetWindowLongPtr(window, -8, owner);
        }
    }
}
