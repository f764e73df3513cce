/*
 * Static helpers with no shared state. They register the .iwb file association, run actions on the
 * UI dispatcher now or after a delay, and capture or crop screen bitmaps. They also snap angles to
 * eight directions, do simple point math and launch VelriVan.exe. Each method that returns a
 * bitmap creates a new one and hands it to the caller.
 */
using Com.Zenvelin.AiApi;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.PenOperateLib.SecretRender;
using Com.Zenvelin.Utils;
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using RG.WPF.PlainGeometry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Bitmap = System.Drawing.Bitmap;
using Clipboard = System.Windows.Forms.Clipboard;
using Color = System.Windows.Media.Color;
using Image = Com.Zenvelin.MateFiles.Shapes.Image;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;
using SystemIcons = System.Drawing.SystemIcons;
using SystemInformation = System.Windows.Forms.SystemInformation;

namespace Com.Zenvelin.WhiteBoard.Utils
{
	public class UtilTools
	{
        /// <summary>
        /// Associates .iwb with this executable under HKEY_CLASSES_ROOT. The .iwb key's default
        /// value names the Exec class, and Exec\shell\open\command runs the quoted exe path
        /// followed by "%1". Old keys are deleted first so stale entries are replaced, and any
        /// exception is caught here.
        /// </summary>
        public static void SaveReg()
        {
            try
            {
                string exePath = System.Windows.Forms.Application.ExecutablePath;
                //文件类型注册表项 根目录为HKEY_CLASS_ROOT  
                string fileType = ".iwb";
                RegistryKey Software_zenvelin_sh = Registry.ClassesRoot.OpenSubKey("", true);//获取classes路径并设置为可写  
                if (Software_zenvelin_sh.OpenSubKey(fileType, true) != null)
                {
                    Software_zenvelin_sh.DeleteSubKey(fileType);//删除该项    
                }
                Software_zenvelin_sh.CreateSubKey(fileType);
                Software_zenvelin_sh.OpenSubKey(fileType, true).SetValue("", "Exec");


                    if (Software_zenvelin_sh.OpenSubKey("Exec", true) != null)
                    {
                        Software_zenvelin_sh.DeleteSubKeyTree("Exec"); //删除该项    
                    }

                    Software_zenvelin_sh.CreateSubKey("Exec");

                    RegistryKey fileName_zenvelin_sh = Software_zenvelin_sh.OpenSubKey("Exec", true);
                    fileName_zenvelin_sh.CreateSubKey("shell");//创建shell子项  
                    RegistryKey shell_zenvelin_sh = fileName_zenvelin_sh.OpenSubKey("shell", true);
                    shell_zenvelin_sh.CreateSubKey("open");
                    RegistryKey open_zenvelin_sh = shell_zenvelin_sh.OpenSubKey("open", true);
                    open_zenvelin_sh.CreateSubKey("command");
                    RegistryKey command_zenvelin_sh = open_zenvelin_sh.OpenSubKey("command", true);
                    string value = "\"" + exePath + "\" \"%1\"";
                    command_zenvelin_sh.SetValue("", value);

            }
            catch (Exception ex)
            {
                Console.WriteLine("", ex);
            }
        }

        /// <summary>
        /// Installs a DispatcherSynchronizationContext for the application dispatcher on the
        /// calling thread, replacing its current context, and then posts action to it. The action
        /// therefore runs later, asynchronously on the UI thread, not inside this call.
        /// </summary>
        public static void RunCurrent(Action action)
		{
			SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
			SynchronizationContext.Current.Post(delegate (object pl)
			{
				action();
			}, null);
		}

		/// <summary>
		/// Copies the screen area prc into a new 32-bit ARGB bitmap. When prc is null, it copies
		/// the whole virtual screen across all monitors.
		/// </summary>
		public static Bitmap GetScreenSnapshot(Rectangle? prc = null)
		{
			prc = prc ?? SystemInformation.VirtualScreen;
			Rectangle prc2 = prc.Value;
			Size size = new Size(prc2.Width, prc2.Height);
			Bitmap bitmap = new Bitmap(prc2.Width, prc2.Height, PixelFormat.Format32bppArgb);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				graphics.CopyFromScreen(prc2.X, prc2.Y, 0, 0, new Size(prc2.Width, prc2.Height), CopyPixelOperation.SourceCopy);
			}
			return bitmap;
		}

		/// <summary>
		/// Same capture as above. When graphicsPath is given, the capture is redrawn onto a second
		/// transparent bitmap clipped to that path, so pixels outside the path stay fully
		/// transparent, and the unclipped capture is disposed.
		/// </summary>
		public static Bitmap GetScreenSnapshot(Rectangle? prc = null, GraphicsPath graphicsPath = null)
		{
			prc = prc ?? SystemInformation.VirtualScreen;
			Rectangle prc2 = prc.Value;
			Size size = new Size(prc2.Width, prc2.Height);
			Bitmap bitmap = new Bitmap(prc2.Width, prc2.Height, PixelFormat.Format32bppArgb);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				graphics.CopyFromScreen(prc2.X, prc2.Y, 0, 0, new Size(prc2.Width, prc2.Height), CopyPixelOperation.SourceCopy);
			}
			if (graphicsPath != null)
			{
				Bitmap bitmap2 = new Bitmap(prc2.Width, prc2.Height, PixelFormat.Format32bppArgb);
				using (Graphics graphics2 = Graphics.FromImage(bitmap2))
				{
					bool flag = graphicsPath != null;
					if (flag)
					{
						using (Region region = new Region(graphicsPath))
						{
							graphics2.SetClip(region, CombineMode.Replace);
						}
					}
					graphics2.DrawImage(bitmap, 0, 0);
				}
				bitmap.Dispose();
				return bitmap2;
			}
			return bitmap;
		}

		/// <summary>
		/// Crops an existing bitmap rather than the screen. The part inside prc, in the bitmap's
		/// own pixel coordinates, is drawn at the origin of a new bitmap of prc's size.
		/// </summary>
		public static Bitmap GetScreenSnapshot(Bitmap bitmap, Rectangle? prc = null)
		{
			prc = prc ?? SystemInformation.VirtualScreen;
			Rectangle prc2 = prc.Value;
			Bitmap bitmap2 = new Bitmap(prc2.Width, prc2.Height, PixelFormat.Format32bppArgb);
			using (Graphics graphics = Graphics.FromImage(bitmap2))
			{
				graphics.DrawImage(bitmap, 0, 0, prc2, GraphicsUnit.Pixel);
			}
			return bitmap2;
		}

		/// <summary>
		/// Cuts region out of a snapshot and returns it as a WPF BitmapSource, or null when the
		/// snapshot is null.
		/// </summary>
		public static BitmapSource CopyFromScreenSnapshot(Bitmap screenSnapshot, Rect region)
		{
			Rectangle rc = region.ToRectangle();
			Rectangle rectangle2 = new Rectangle(0, 0, rc.Width, rc.Height);
			// rc keeps region's position as the source rectangle; rectangle2 is the destination at
			// the origin with the same size, so nothing is scaled.
			rc.Size = rectangle2.Size;
			bool flag = screenSnapshot != null;
			BitmapSource result;
			if (flag)
			{
				Bitmap image = new Bitmap(rc.Width, rc.Height, PixelFormat.Format32bppArgb);
				using (Graphics graphics = Graphics.FromImage(image))
				{
					graphics.DrawImage(screenSnapshot, rectangle2, rc, GraphicsUnit.Pixel);
				}
				result = image.ToBitmapSource();
			}
			else
			{
				result = null;
			}
			return result;
		}


		/// <summary>
		/// Snaps an angle in radians to one of eight 45-degree sectors numbered 0 to 7. Adding 2π
		/// before the modulo brings inputs above -2π into 0..2π, and adding π/8 before dividing by
		/// π/4 centres each sector on a multiple of 45 degrees. Example: π/2 gives (1.5708 +
		/// 0.3927) / 0.7854 = 2.5, so 2; -0.1 becomes 6.183, giving 8.37, then 8 % 8 = 0.
		/// </summary>
		public static int GetRoateValue(double angleOffset = 0.0)
		{
			angleOffset = (3.1415926535897931 * 2.0 + angleOffset) % (3.1415926535897931 * 2.0);
			return (int)Math.Floor((angleOffset + 0.39269908169872414) / 0.78539816339744828) % 8;
		}

		/// <summary>
		/// Degree version: 90 maps to 2 and 350 maps to 0.
		/// </summary>
		public static int GetAngleValue(double angleOffset = 0.0)
		{
			return GetRoateValue(angleOffset * 3.1415926535897931 / 180.0);
		}

		/// <summary>
		/// Arithmetic mean of all points; an empty list gives (0,0).
		/// </summary>
		public static Point GetCenter(List<Point> positions)
		{
			bool flag = positions.Count < 1;
			Point result;
			if (flag)
			{
				result = default(Point);
			}
			else
			{
				double x = 0.0;
				double y = 0.0;
				for (int index = 0; index < positions.Count; index++)
				{
					x += positions[index].X;
					y += positions[index].Y;
				}
				result = new Point(x / (double)positions.Count, y / (double)positions.Count);
			}
			return result;
		}

        /// <summary>
        /// Only the first two points count; fewer than two returns -1, which callers must tell
        /// apart from a real distance.
        /// </summary>
        public static double GetLength(List<Point> points)
        {
            if (points.Count < 2) return -1;

            return PointUtil.Distance(points[0], points[1]);
        }

        /// <summary>
        /// True only for finite numbers; NaN and both infinities give false.
        /// </summary>
        public static bool CheckDoubleValueIsLegal(double value)
		{
			return !double.IsNaN(value) && !double.IsInfinity(value);
		}

		/// <summary>
		/// Runs the action once after delay on the calling thread's dispatcher. The timer stops
		/// itself on its first tick so it never repeats, and a null action starts no timer.
		/// </summary>
		public static void DelayExecute(TimeSpan delay, Action actionToExecute)
		{
			bool flag = actionToExecute != null;
			if (flag)
			{
				DispatcherTimer dt = new DispatcherTimer
				{
					Interval = delay
				};
				dt.Tick += delegate (object sender, EventArgs args)
				{
					dt.Stop();
					actionToExecute();
				};
				dt.Start();
			}
		}

		/// <summary>
		/// Launches VelriVan.exe from LocalFolder, falling back to InstallMateLuncherDirectory.
		/// Without reStart it starts only when the running-instance lookup returns null. The errors
		/// thrown here are caught below and only logged.
		/// </summary>
		public static void StartMainSourceWindow(string argv = "", bool reStart = false)
		{
			Process process2 = null;
			try
			{
				Process[] processesByModuleName = null;
				bool flag = !reStart;
				if (flag)
				{
					processesByModuleName = BasicUtil.RunningInstance(Path.GetFileNameWithoutExtension("VelriVan.exe"));
				}

				// reStart skips the running-instance lookup and launches another copy regardless.
				bool flag2 = reStart || processesByModuleName == null;
				if (flag2)
				{
					string path1 = Path.Combine(Com.Zenvelin.Constant.Constants.LocalFolder, "VelriVan.exe");
					
					// The copy in LocalFolder is preferred. The install directory is tried only
					// when that copy is missing, and an empty install directory or a missing
					// second copy throws.
					bool flag3 = !File.Exists(path1);
					if (flag3)
					{
						LogUtil.Log.Error("LoadingThreadAsync LoginApp Path Not Exists: " + path1);
						string localFolder = Com.Zenvelin.Constant.Constants.InstallMateLuncherDirectory;
						bool flag4 = string.IsNullOrEmpty(localFolder);
						if (flag4)
						{
							throw new ArgumentException("白板程序不存在");
						}
						path1 = Path.Combine(localFolder, "VelriVan.exe");
						bool flag5 = !File.Exists(path1);
						if (flag5)
						{
							LogUtil.Log.Error("LoadingThreadAsync LoginApp Path From Registry Not Exists: " + path1);
							throw new ArgumentException("白板程序不存在");
						}
					}
					process2 = new Process
					{
						StartInfo = new ProcessStartInfo
						{
							FileName = path1,
							Arguments = argv,
							UseShellExecute = false
						},
						EnableRaisingEvents = true
					};

					// Start returns false when no new process was started; the method then stops
					// without touching any window.
					if(!process2.Start())
                    {
						LogUtil.Log.Info("StartMainSourceWindow Open Fail");
						return;
					}

					LogUtil.Log.Info("StartMainSourceWindow process.Handle: " + process2.Handle.ToString());

					NativeMethods.SetForegroundWindow(process2.Handle);
					NativeMethods.ShowWindow(process2.Handle, WindowState.WIN_RESTORE);
					NativeMethods.ShowWindowAsync(process2.Handle, NativeMethods.SW_SHOWNORMAL);
					NativeMethods.SetForegroundWindow(process2.Handle);
				}
			}
			catch (Exception e)
			{
				process2 = null;
				LogUtil.Log.Error("LoadingThreadAsync", e);
			}
		}
	}
}
