/*
 * Screen capture helpers and small Windows utilities. GetScreenSnapshot grabs the whole virtual
 * desktop, or a given rectangle, into a 32-bit ARGB bitmap. CopyFromScreenSnapshot crops a region
 * from such a snapshot into a WPF BitmapSource. UtilTools registers the .iwb extension under
 * HKEY_CLASSES_ROOT so opening such a file launches this executable, and RunCurrent posts an
 * action to the WPF dispatcher.
 */
using Com.Zenvelin.Mate.UIControls;
using Com.Zenvelin.Mate.Windows;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Com.Zenvelin.Mate.Utils
{
    public static class Other
    {
        /// <summary>
        /// 获得屏幕截图
        /// </summary>
        /// <param name="prc">null就是整个屏幕</param>
        public static Bitmap GetScreenSnapshot(Rectangle? prc = null)
        {
            if (!prc.HasValue)
            {
                // VirtualScreen spans all monitors and can have negative X or Y when a monitor
                // sits left of or above the primary one; those values become the copy's source
                // origin.
                prc = System.Windows.Forms.SystemInformation.VirtualScreen;
            }
            var rc = prc.Value;

            // The caller owns the returned bitmap and should dispose it.
            Bitmap bitmap = new Bitmap(rc.Width, rc.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (var ff = System.Drawing.Graphics.FromImage(bitmap))
            {
                ff.CopyFromScreen(rc.X, rc.Y, 0, 0, new System.Drawing.Size(rc.Width, rc.Height), System.Drawing.CopyPixelOperation.SourceCopy);
            }

            return bitmap;
        }

        /// <summary>
        /// 从屏幕快照中Copy指定区域的图
        /// </summary>
        public static BitmapSource CopyFromScreenSnapshot(Bitmap screenSnapshot, Rect region)
        {
            var rc = region.ToRectangle();
            System.Drawing.Rectangle dest = new System.Drawing.Rectangle(0, 0, rc.Width, rc.Height);

            // Source and destination now have the same size, so DrawImage copies pixels 1:1
            // without scaling.
            rc.Size = dest.Size;

            if (screenSnapshot != null)
            {
                Bitmap bitmap = new Bitmap(rc.Width, rc.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (var ff = System.Drawing.Graphics.FromImage(bitmap))
                {
                    // For region (100, 50, 200, 80), snapshot pixels 100–299 by 50–129 land at 0,0
                    // of a 200×80 image.
                    ff.DrawImage(screenSnapshot, dest, rc, System.Drawing.GraphicsUnit.Pixel);
                }

                return bitmap.ToBitmapSource();
            }
            // A null snapshot gives null rather than an empty image.
            return null;
        }
    }


    public class UtilTools
    {

        public UtilTools()
        {

        }

        public static void SaveReg()
        {
            try
            {
                string excuteFilePath = System.Windows.Forms.Application.ExecutablePath;
                string extension = ".iwb";

                // Opening an empty subkey name writable gives HKEY_CLASSES_ROOT itself; without
                // write rights the calls throw and reach the catch.
                Microsoft.Win32.RegistryKey aimPath = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("", true);
                // Any existing .iwb key is deleted and recreated so its default value points to
                // the "Exec" class.
                if (aimPath.OpenSubKey(extension, true) != null)
                {
                    aimPath.DeleteSubKey(extension, true);
                }
                aimPath.CreateSubKey(extension);
                aimPath.OpenSubKey(extension, true).SetValue("", "Exec");
                // The "Exec" tree is rebuilt each time as shell\open\command.
                if (aimPath.OpenSubKey("Exec", true) != null)
                {
                    aimPath.DeleteSubKeyTree("Exec");
                }

                aimPath.CreateSubKey("Exec");

                Microsoft.Win32.RegistryKey tempPath = aimPath.OpenSubKey("Exec", true);
                tempPath.CreateSubKey("shell");
                Microsoft.Win32.RegistryKey tempPath2 = tempPath.OpenSubKey("shell", true);
                tempPath2.CreateSubKey("open");
                Microsoft.Win32.RegistryKey tempPath3 = tempPath2.OpenSubKey("open", true);
                tempPath3.CreateSubKey("command");
                Microsoft.Win32.RegistryKey tempPath4 = tempPath3.OpenSubKey("command", true);
                // The command is the quoted executable path then "%1" in quotes, which Windows
                // replaces with the opened file's path, so paths with spaces stay one argument.
                string Temp = "\"" + excuteFilePath + "\" " + "\"" + "%1" + "\"";
                tempPath4.SetValue("", Temp);
            }
            catch (Exception e)
            {
                Console.WriteLine("", e);
            }
        }
        public static void RunCurrent(Action action)
        {
            // With no WPF application the action is silently dropped.
            if (Application.Current == null)
                return;
            // This replaces the calling thread's SynchronizationContext for good. Post then queues
            // the action and returns before it runs.
            System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(Application.Current.Dispatcher));
            System.Threading.SynchronizationContext.Current.Post(pl => { action(); }, null);
        }
    }
}
