/*
 * Static helpers that launch and restart the main desktop program, keep its desktop shortcuts and
 * startup registry value in step with the install type, and launch and supervise a separate add-in
 * process. LoadingThreadAsync performs each launch of the main program and shows an error box when
 * it fails. StartMateAddin shares the class-wide timer and stopwatch between its calls and the
 * timer callback. It relaunches the add-in through LunchMateAddin when the add-in's pipe has not
 * connected within 10 seconds. CreateShortcut also switches automatic start on or off through
 * SetAutoRunExe.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Constant;
using Com.Zenvelin.MyMessage;
using Com.Zenvelin.NamedPipe;
using static Com.Zenvelin.Utils.NativeMethods;

namespace Com.Zenvelin.Login.Utils
{
    public class UtilsTools
    {
        /// <summary>
        /// PPT播放状态timer
        /// </summary>
        private static System.Timers.Timer mateTimer;

        /// <summary>
        /// MateAddin管道等待计时
        /// </summary>
        private static readonly Stopwatch mateTimerWatch = new Stopwatch();

        public static int PasswordStrength(string password)
        {
            return Converters.PwdConverter.PasswordStrength(password);
        }

        /// <summary>
        /// IsPPTStart is cleared before its launch, so the next call takes the plain path. The
        /// plain launch without arguments happens only while IsWhiteboardsVisible is false. Both
        /// launches skip the running-process check.
        /// </summary>
        public static void ShowWhiteMainWindow()
        {
            if (GlobalProperty.Instance.IsPPTStart)
            {
                GlobalProperty.Instance.IsPPTStart = false;
                LoadingThreadAsync(((int)StartType.PPTPlayIsOpen).ToString("d"), true);
                return;
            }
            if (!GlobalProperty.Instance.IsWhiteboardsVisible)
            {
                LoadingThreadAsync("", true);
            }
        }

        /// <summary>
        /// 加载主界面,并且传参
        /// </summary>
        /// <param name="argv"></param>
        /// <param name="reStart">不做进程检查</param>
        public static Process LoadingThreadAsync(string argv = "", bool reStart = false)
        {
            // Returns the started process, or null when an existing instance was found or the
            // launch failed; failures are logged and reported with the error box below.
            Process pro = null;
            try
            {
                Process[] procs = null;
                // Without reStart, a new process starts only if the running-instance lookup
                // returns null; any non-null result counts as already running.
                if (!reStart)
                {
                    procs = BasicUtil.RunningInstance(Path.GetFileNameWithoutExtension("VelriVan.exe"));
                }
                if (reStart || procs == null)
                {
                    // The executable is looked for in LocalFolder, then in
                    // InstallMateLuncherDirectory. An empty directory value or a second miss
                    // throws, and that exception lands in the catch below.
                    string mainApp = Path.Combine(Constants.LocalFolder, "VelriVan.exe");
                    if (!File.Exists(mainApp))
                    {
                        LogUtil.Log.Error("LoadingThreadAsync LoginApp Path Not Exists: " + mainApp);
                        string path = Constants.InstallMateLuncherDirectory;
                        if (string.IsNullOrEmpty(path))
                        {
                            throw new ArgumentException("白板程序不存在");
                        }

                        mainApp = Path.Combine(path, "VelriVan.exe");
                        if (!File.Exists(mainApp))
                        {
                            LogUtil.Log.Error("LoadingThreadAsync LoginApp Path From Registry Not Exists: " + Path.Combine(path, "VelriVan.exe"));
                            throw new ArgumentException("白板程序不存在");
                        }
                    }

                    pro = new Process()
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            FileName = mainApp,
                            Arguments = argv,
                            UseShellExecute = true,
                        }
                    };
                    pro.Exited += MainApp_Exited;
                    pro.EnableRaisingEvents = true;
                    pro.Start();
                }
            }
            catch (Exception e)
            {
                pro = null;
                LogUtil.Log.Error("LoadingThreadAsync", e);
                MateMessageBox.Show("主程序启动失败，请检查软件的完整性，或重新安装", "", System.Windows.MessageBoxButton.OK);
            }
            return pro;
        }

        private static void MainApp_Exited(object sender, EventArgs e)
        {
            LogUtil.Log.ErrorFormat("MainApp_Exited:{0}", e);
        }

        /// <summary>
        /// The target folder is LocalFolder unless the desktop shortcut exists and resolves to an
        /// existing file; in that case the file's folder is used, with the executable name cut off.
        /// Every occurrence of ProductVersion is then removed from the folder before the executable
        /// name is appended, so a versioned folder resolves to its version-free path.
        /// </summary>
        public static void CreateShortcut(bool isScreen = true)
        {
            //获取桌面路径
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            string lnk = Path.Combine(path, "课堂小助.lnk");
            string matePath = Constants.LocalFolder;
            if (File.Exists(lnk))
            {
                matePath = FileUtil.GetLinkPath(lnk);
                if (File.Exists(matePath))
                {
                    matePath = matePath.Replace("\\RGMate.exe", "");
                }
                else
                {
                    matePath = Constants.LocalFolder;
                }
            }
            string value = Path.Combine(matePath.Replace(Constants.ProductVersion, ""), "RGMate.exe");
            //创建桌面快捷方式
            if (isScreen)
            {
                //展台              
                FileUtil.CreateDesktopShortcut("展台", value, ((int)StartAppType.ScreenTogo).ToString("d"), Path.Combine(Constants.LocalFolder, @"altimeter.ico"));
                // A screen install gets both shortcuts, each passing its start type as the numeric
                // argument, and automatic start is turned on.
                FileUtil.CreateDesktopShortcut("课堂小助", value, ((int)StartAppType.MateClient).ToString("d"), null);
                SetAutoRunExe(true);
                return;
            }
            // Otherwise shortcuts change only if the screen shortcut exists: it is deleted, the
            // shell is told associations changed so desktop icons refresh, and the main shortcut
            // is recreated. Automatic start is turned off either way.
            string pathScreen = Path.Combine(path, "展台.lnk");
            if (File.Exists(pathScreen))
            {
                FileUtil.DeleteFile(pathScreen, true);
                SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
                FileUtil.CreateDesktopShortcut("课堂小助", value, ((int)StartAppType.MateClient).ToString("d"), null);
            }
            SetAutoRunExe(false);
            return;
        }

        /// <summary>
        /// Running instances are killed and awaited before logout is sent and the PcDeskTop launch
        /// runs. This way the new instance, which skips the running check, does not overlap the old
        /// one.
        /// </summary>
        public static void Restart(bool isScreen)
        {
            //关闭白板进程
            Process[] procs = BasicUtil.RunningInstance(Path.GetFileNameWithoutExtension("VelriVan.exe"));
            if (procs != null)
            {
                foreach (Process process in procs)
                {
                    process.Kill();
                    process.WaitForExit();
                }
            }
            PipeInterfaces.Instances().SendLogout(null, false);
            LoadingThreadAsync(((int)StartType.PcDeskTop).ToString(), true);
        }

        /// <summary>
        /// 启动白板插件
        /// </summary>
        public static void StartMateAddin()
        {
            // A running add-in with a connected pipe returns at once, and a running but
            // unconnected one arms the watchdog timer. A missing process is launched, and a
            // background thread then only logs how long it took to appear.
            try
            {
                Stopwatch sw = new Stopwatch();
                Process[] addins = Process.GetProcessesByName(Path.GetFileNameWithoutExtension("MateAddin.exe"));
                if (addins.Length >= 1)
                {
                    if (GlobalProperty.Instance.MateAddinPipeConnected)
                    {
                        return;
                    }
                    //已启动检查是否上课了
                    LogUtil.Log.Debug("等待MateAddin管道连接上...");
                    // The timer is built once and reused. Its callback logs the time and stops the
                    // stopwatch once the pipe connects. With no connection after 10,000 ms it
                    // stops the timer, restarts the stopwatch and relaunches: a connection at
                    // 3,200 ms logs 3,200, while none by 10,001 ms triggers a relaunch.
                    if (mateTimer == null)
                    {
                        mateTimerWatch.Restart();
                        mateTimer = BasicUtil.SetTimers(() =>
                        {
                            if (GlobalProperty.Instance.MateAddinPipeConnected)
                            {
                                LogUtil.Log.Debug("MateAddin 管道连接上了，耗时：" + mateTimerWatch.ElapsedMilliseconds);
                                mateTimerWatch.Stop();
                            }
                            else if (mateTimerWatch.ElapsedMilliseconds > 10000)
                            {
                                LogUtil.Log.Debug("MateAddin管道10s未连接上，重新启动MateAddin程序...");
                                mateTimer.Stop();
                                mateTimerWatch.Restart();
                                LunchMateAddin();
                                return;
                            }
                        }, 100, true);
                    }
                    // Each call restarts the stopwatch and the timer, so the 10-second window
                    // counts from the latest call.
                    mateTimerWatch.Restart();
                    mateTimer.Start();
                    return;
                }
                if (!File.Exists(Constants.MateAddinFile))
                {
                    LogUtil.Log.Debug("启动白板插件失败: MateAddinFile is Null:" + Path.GetFullPath(Constants.MateAddinFile));
                    return;
                }
                if (!LunchMateAddin())
                {
                    return;
                }
                // Polls every 500 ms and stops at the first sighting or after 10,000 ms; finding
                // the process on the third poll logs about 1,500 ms. Nothing here changes the
                // outcome.
                BasicUtil.SetThreads(() =>
                {
                    sw.Restart();
                    while (true)
                    {
                        Thread.Sleep(500);
                        addins = Process.GetProcessesByName(Path.GetFileNameWithoutExtension("MateAddin.exe"));
                        if (addins.Length >= 1)
                        {
                            LogUtil.Log.Debug("MateAddin 启动起来了.耗时：" + sw.ElapsedMilliseconds);
                            sw.Stop();
                            break;
                        }
                        if (sw.ElapsedMilliseconds > 10000)
                        {
                            LogUtil.Log.Debug("MateAddin 启动10s超时...");
                            sw.Stop();
                            break;
                        }
                    }
                });
            }
            catch (Exception e)
            {
                LogUtil.Log.Error("StartMateAddin:" + e);
            }
        }

        /// <summary>
        /// 拉起白板插
        /// </summary>
        /// <returns></returns>
        static bool LunchMateAddin()
        {
            // Kills all running add-in instances and waits 500 ms if any existed, then starts the
            // file through the shell. True comes back only when Start reports a new process; a
            // missing file, a false Start or an exception gives false.
            try
            {
                //杀死进程
                Process[] addins = Process.GetProcessesByName(Path.GetFileNameWithoutExtension("MateAddin.exe"));
                if (addins != null && addins.Length != 0)
                {
                    foreach (Process process in addins)
                    {
                        process.Kill();
                    }
                    Thread.Sleep(500);
                }
                if (!File.Exists(Constants.MateAddinFile))
                {
                    LogUtil.Log.Debug("启动白板插件失败: MateAddinFile is Null:" + Path.GetFullPath(Constants.MateAddinFile));
                    return false;
                }
                else
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo()
                    {
                        FileName = Constants.MateAddinFile,
                        UseShellExecute = true,
                    };
                    Process proc = new Process();
                    proc.StartInfo = startInfo;
                    LogUtil.Log.Debug("StartMateAddin:");
                    if (proc.Start())
                    {
                        return true;
                    }
                    else
                    {
                        LogUtil.Log.Debug("启动白板插件失败");
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Log.Error("LunchMateAddin", e);
            }
            return false;
        }

        /// <summary>
        /// 设置开机自启动
        /// </summary>
        /// <param name="isAutoRun"></param>
        static void SetAutoRunExe(bool isAutoRun)
        {
            // The value is the quoted executable path from the version-free folder, followed by
            // the numeric AutoRun start type; quoting keeps a path with spaces as one argument.
            // Disabling deletes the same named value.
            string mateFile = Constants.LocalFolder.Replace(Constants.ProductVersion, "");
            mateFile = Path.Combine(mateFile, "RGMate.exe");
            string exeName = "VelriVan";
            if (isAutoRun)
            {
                string pathname = string.Format("\"{0}\" {1}", mateFile, ((int)StartAppType.AutoRun).ToString("d"));
                RegistryKeyUtil.AddValue(RegistryKeyUtil.PRODUCT_AUTORUN_KEY, exeName, pathname, RegistryValueKind.String);
                return;
            }
            RegistryKeyUtil.DeleteValue(RegistryKeyUtil.PRODUCT_AUTORUN_KEY, exeName);
        }
    }
}
