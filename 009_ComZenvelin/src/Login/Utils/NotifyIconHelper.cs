using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Com.Zenvelin.Login.Utils
{
    /// <summary>
    /// Where a tray icon is on the screen (in pixels).
    /// </summary>
    public static class NotifyIconHelper
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct NOTIFYICONIDENTIFIER
        {
            public int cbSize;
            public IntPtr hWnd;
            public int uID;
            public Guid guidItem;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        [DllImport("shell32.dll")]
        private static extern int Shell_NotifyIconGetRect(ref NOTIFYICONIDENTIFIER identifier, out RECT iconLocation);

        /// <summary>
        /// The icon's rectangle; when the shell cannot tell, a 24-pixel square around the mouse
        /// (the icon was just clicked).
        /// </summary>
        public static Rectangle GetIconRect(NotifyIcon icon)
        {
            try
            {
                // NotifyIcon keeps its window and id to itself
                BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
                NativeWindow window = typeof(NotifyIcon).GetField("_window", flags)?.GetValue(icon) as NativeWindow;
                object id = typeof(NotifyIcon).GetField("_id", flags)?.GetValue(icon);
                if (window != null && id != null)
                {
                    NOTIFYICONIDENTIFIER identifier = new NOTIFYICONIDENTIFIER { hWnd = window.Handle, uID = Convert.ToInt32(id) };
                    identifier.cbSize = Marshal.SizeOf(identifier);
                    if (Shell_NotifyIconGetRect(ref identifier, out RECT rect) == 0)
                    {
                        return Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom);
                    }
                }
            }
            catch (Exception ex)
            {
                Com.Zenvelin.Utils.LogUtil.Log.Error("GetIconRect", ex);
            }
            Point mouse = Cursor.Position;
            return new Rectangle(mouse.X - 12, mouse.Y - 12, 24, 24);
        }
    }
}
