/*
 * Custom entry point that runs before the WPF application. When the first argument is the numeric
 * restart marker, it kills any LoginMain processes and replaces that argument with "0". Otherwise
 * it looks for a running instance. If that instance was started from a different executable path,
 * the program relaunches that path with the same arguments and ends through
 * NoStartupFormException. If the path is the same, it kills the instance unless a window with the
 * fixed caption exists. InstanceApplication is then run with the possibly changed arguments.
 */
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using Microsoft.VisualBasic.ApplicationServices;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using Application = System.Windows.Application;
using Process = System.Diagnostics.Process;

namespace Com.Zenvelin.VelriVan
{
    public class Startup
    {
        /// <summary>
        ///     Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        public static void Main(string[] args) {
            try
            {
                //重启
                if (IsRestart(args))
                {
                    KillLoginProcess();
                    // App.ParseArgs will parse this value as the enum member with value 0 rather
                    // than as RESTART.
                    args[0] = "0";
                }
                else
                {
                    Process lastProcess = BasicUtil.RunningInstance();
                    // The path check runs before the kill, because it reads the running process's
                    // MainModule and may end this launch instead.
                    OtherStartPathHandle(lastProcess, args);
                    KillClosingProcess(lastProcess);
                }

                InstanceApplication application = new InstanceApplication();
                application.Run(args);
            }
            catch (NoStartupFormException) { System.Environment.Exit(0); }
            catch (Exception ex) { LogUtil.Log.Error(ex); }
        }

        private static bool IsRestart(string[] args)
        {
            // The marker is the numeric form of StartType.RESTART, and only the first argument is
            // compared.
            return args != null && args.Length != 0 && args[0] == (((int)Constant.StartType.RESTART).ToString());
        }
        // 启动精简版 或专业版时，先关闭正在关闭的程序
        private static void KillClosingProcess(Process process)
        {
            if (process == null)
                return;
            else
            {
                // FindWindow with a null class name searches for a top-level window whose title
                // exactly matches; while such a window exists, the running process is left alive.
                IntPtr ptr = NativeMethods.FindWindow(null, "正在启动");
                if (ptr == IntPtr.Zero)
                {
                    process.Kill();
                }
            }
        }
        /// <summary>
        /// 两种不同路径启动时，按已运行程序的路径重新启动，并退出当前程序
        /// </summary>
        /// <param name="lastProcess"></param>
        /// <param name="args"></param>
        private static void OtherStartPathHandle(Process lastProcess, string[] args)
        {
            if (lastProcess == null)
            {
                return;
            }

            //两个程序路径不一致，则按正在运行中的程序路径重新启动，并退出当前程序
            string mainPath = lastProcess.MainModule.FileName;
            if (Process.GetCurrentProcess().MainModule.FileName != mainPath)
            {
                string arg = "";

                if (args != null && args.Length != 0)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (string argItem in args)
                    {
                        sb.Append(argItem + " ");
                    }

                    // The arguments are joined with single spaces and the trailing space is
                    // trimmed, so ["PPT", "x"] becomes "PPT x".
                    arg = sb.ToString().Trim();
                }

                Process parameterProcess = new Process()
                {
                    StartInfo = new System.Diagnostics.ProcessStartInfo(mainPath)
                    {
                        Arguments = arg
                    }
                };
                parameterProcess.Start();
                Thread.Sleep(100);
                // Throwing this exception ends Main without running the application; the matching
                // catch calls Environment.Exit(0).
                throw new NoStartupFormException();
            }
        }
        /// <summary>
        /// 重启课件云平台时先杀掉已经启动的登录程序
        /// </summary>
        private static void KillLoginProcess()
        {
            // GetFileNameWithoutExtension gives "LoginMain", the form used for process names.
            Process[] loginProcess = BasicUtil.RunningInstance(Path.GetFileNameWithoutExtension("LoginMain.exe"));
            if (loginProcess == null)
                return;
            foreach (Process item in loginProcess)
            {
                item.Kill();
                // Each login process is waited on before the next one is handled, so none is still
                // running when the application starts.
                item.WaitForExit();
            }
        }
    }
}
