/*
 * Builds a GDI+ Bitmap of a file's shell thumbnail. The shell parses the full path into an item
 * and gets its image factory, and the factory hands back an HBITMAP of the requested size. Each
 * failing HRESULT becomes an exception. The bitmap handle and the COM object are let go in finally
 * blocks, whether or not the copy succeeds.
 */
using Com.Zenvelin.Utils;
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace Com.Zenvelin.Cloud.ThumbsUtils
{
    /// <summary>
    /// The picture Explorer shows for a file (its shell thumbnail, e.g. a presentation's first
    /// slide), at most width by height.
    /// </summary>
    public static class WindowsThumbnailProvider
    {
        private static Guid shellItemImageFactory = new Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b");

        [StructLayout(LayoutKind.Sequential)]
        private struct NativeSize
        {
            public int Width;
            public int Height;
        }

        [ComImport, Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItemImageFactory
        {
            /// <summary>
            /// PreserveSig hands back the HRESULT rather than throwing, so GetThumbnail turns it
            /// into an exception itself.
            /// </summary>
            [PreserveSig]
            int GetImage(NativeSize size, ThumbnailOptions flags, out IntPtr phbm);
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHCreateItemFromParsingName(string pszPath, IntPtr pbc, ref Guid riid, out IShellItemImageFactory ppv);

        public static Bitmap GetThumbnail(string fileName, int width, int height, ThumbnailOptions options)
        {
            // Path.GetFullPath makes a relative name absolute before the shell parses it, and the
            // riid asks for the image factory interface directly.
            int hr = SHCreateItemFromParsingName(Path.GetFullPath(fileName), IntPtr.Zero, ref shellItemImageFactory, out IShellItemImageFactory factory);
            Marshal.ThrowExceptionForHR(hr);
            try
            {
                IntPtr hBitmap;
                Marshal.ThrowExceptionForHR(factory.GetImage(new NativeSize { Width = width, Height = height }, options, out hBitmap));
                try
                {
                    // FromHbitmap copies the pixels into a new Bitmap, so the handle can be
                    // deleted right after the copy.
                    return Image.FromHbitmap(hBitmap);
                }
                finally
                {
                    NativeMethods.DeleteObject(hBitmap);
                }
            }
            finally
            {
                Marshal.ReleaseComObject(factory);
            }
        }
    }
}
