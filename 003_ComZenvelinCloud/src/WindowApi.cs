using Com.Zenvelin.Utils;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Com.Zenvelin.Cloud
{
    /// <summary>
    /// Windows of other programs: finding one by class and title, bringing it forward, and the
    /// folder the Explorer window in front shows.
    /// </summary>
    public static class WindowApi
    {
        public static IntPtr FindWindow(string lpClassName, string lpWindowName)
        {
            return NativeMethods.FindWindow(lpClassName, lpWindowName);
        }

        public static bool SetForegroundWindow(IntPtr hWnd)
        {
            return NativeMethods.SetForegroundWindow(hWnd);
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        /// <summary>
        /// The folder of the Explorer window in front (the desktop folder when the desktop is in
        /// front), or null when another program is.
        /// </summary>
        public static string GetForegroundWindowPath()
        {
            IntPtr foreground = NativeMethods.GetForegroundWindow();
            StringBuilder className = new StringBuilder(256);
            GetClassName(foreground, className, className.Capacity);
            if (className.ToString() == "Progman" || className.ToString() == "WorkerW")
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            }
            Type shellType = Type.GetTypeFromProgID("Shell.Application");
            if (shellType == null)
            {
                return null;
            }
            dynamic shell = Activator.CreateInstance(shellType);
            try
            {
                foreach (dynamic window in shell.Windows())
                {
                    if (new IntPtr((long)window.HWND) == foreground)
                    {
                        return window.Document.Folder.Self.Path;
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("GetForegroundWindowPath", ex);
            }
            finally
            {
                Marshal.FinalReleaseComObject(shell);
            }
            return null;
        }
    }
}
