using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Screen = System.Windows.Forms.Screen;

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

        private const int CURSOR_SHOWING = 0x1;

        [StructLayout(LayoutKind.Sequential)]
        private struct CURSORINFO
        {
            public int cbSize;
            public int flags;
            public IntPtr hCursor;
            public int x;
            public int y;
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorInfo(ref CURSORINFO pci);

        [DllImport("user32.dll")]
        private static extern bool DrawIcon(IntPtr hDC, int x, int y, IntPtr hIcon);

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

        /// <summary>
        /// The picture of a screen, copied into reuse when that has the screen's size (else into a
        /// new bitmap); with drawCursor the mouse pointer is drawn in where it is.
        /// </summary>
        public static Bitmap CaptureScreen(Screen screen, Bitmap reuse, bool drawCursor)
        {
            System.Drawing.Rectangle bounds = screen.Bounds;
            Bitmap image = reuse != null && reuse.Size == bounds.Size ? reuse : new Bitmap(bounds.Width, bounds.Height);
            using (Graphics graphics = Graphics.FromImage(image))
            {
                graphics.CopyFromScreen(bounds.Location, System.Drawing.Point.Empty, bounds.Size);
                var cursor = new CURSORINFO { cbSize = Marshal.SizeOf<CURSORINFO>() };
                if (drawCursor && GetCursorInfo(ref cursor) && (cursor.flags & CURSOR_SHOWING) != 0)
                {
                    IntPtr hdc = graphics.GetHdc();
                    DrawIcon(hdc, cursor.x - bounds.X, cursor.y - bounds.Y, cursor.hCursor);
                    graphics.ReleaseHdc(hdc);
                }
            }
            return image;
        }
    }
}
