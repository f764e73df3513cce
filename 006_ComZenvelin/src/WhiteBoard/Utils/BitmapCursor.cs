/*
 * Turns a System.Drawing bitmap into a WPF Cursor. The bitmap becomes a temporary icon, whose icon
 * info is read and changed into a cursor with its hot spot at the picture's centre. A new cursor
 * handle is built from that info and wrapped in CursorHandle, so the Cursor owns it, while the
 * temporary icon is destroyed in every case.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;

namespace Com.Zenvelin.WhiteBoard.Utils
{
    /// <summary>
    /// A mouse cursor made from a bitmap, its hot spot in the middle of the picture.
    /// </summary>
    public static class BitmapCursor
    {
        /// <summary>
        /// Field order and sizes follow Win32 ICONINFO, which GetIconInfo fills and
        /// CreateIconIndirect reads by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct IconInfo
        {
            public bool fIcon;
            public int xHotspot;
            public int yHotspot;
            public IntPtr hbmMask;
            public IntPtr hbmColor;
        }

        [DllImport("user32.dll")]
        private static extern bool GetIconInfo(IntPtr hIcon, ref IconInfo info);

        [DllImport("user32.dll")]
        private static extern IntPtr CreateIconIndirect(ref IconInfo icon);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// ReleaseHandle destroys the cursor when the handle is disposed or finalized; a zero
        /// handle from a failed CreateIconIndirect counts as invalid and is not destroyed.
        /// </summary>
        private sealed class CursorHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            public CursorHandle(IntPtr handle) : base(true)
            {
                SetHandle(handle);
            }

            protected override bool ReleaseHandle()
            {
                return DestroyIcon(handle);
            }
        }

        public static Cursor CreateBmpCursor(System.Drawing.Bitmap bitmap)
        {
            IntPtr icon = bitmap.GetHicon();
            try
            {
                IconInfo info = new IconInfo();
                GetIconInfo(icon, ref info);
                // With fIcon false CreateIconIndirect builds a cursor, which uses the hot spot; an
                // icon would ignore it.
                info.fIcon = false;
                // Integer halves: a 33×33 bitmap gives hot spot (16,16).
                info.xHotspot = bitmap.Width / 2;
                info.yHotspot = bitmap.Height / 2;
                IntPtr cursor = CreateIconIndirect(ref info);
                // GetIconInfo hands out copies of the icon's bitmaps; the cursor holds its own.
                DeleteObject(info.hbmMask);
                DeleteObject(info.hbmColor);
                return CursorInteropHelper.Create(new CursorHandle(cursor));
            }
            finally
            {
                // The cursor is a separate handle built from the info, so destroying the GetHicon
                // icon here leaves it intact.
                DestroyIcon(icon);
            }
        }
    }
}
