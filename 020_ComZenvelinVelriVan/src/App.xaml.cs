/*
 * Starts the WPF application and handles its process-wide errors. At startup it kills and waits
 * for any process that BasicUtil.RunningInstance returns, sets the certificate policy, turns the
 * first command-line argument into a start type and uses it to set up the StartLoading window,
 * which is then shown and becomes MainWindow. For the two PPT start types the window is made
 * invisible, and for TOOLBARPPT an open-cloud request also goes out over the named pipe. Crash
 * restart is registered once the window has loaded. Unhandled UI exceptions are logged and the
 * user chooses between exiting and carrying on.
 */
using Com.Zenvelin.Class.ExtensionServiceLibrary;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.MyMessage;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.VelriVan.Windows;
using Com.Zenvelin.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Constant = Com.Zenvelin.Constant;
using LogUtil = Com.Zenvelin.Utils.LogUtil;
using Newtonsoft.Json;

namespace Com.Zenvelin.VelriVan
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The loading window is kept here so that StartWindow and OnExit can reach it; Win_Closed
        /// sets it back to null.
        /// </summary>
        private StartLoading win;
        public bool IsInited { get; set; } = false;

        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                Process last = BasicUtil.RunningInstance();
                if (last != null)
                {
                    //防止不能UI立刻结束该程序，需要进程结束后再启动程序
                    last.Kill();
                    // WaitForExit blocks until the old process has ended, so the two instances
                    // never run at the same time.
                    last.WaitForExit();
                }
                NetWorkUtil.SetCertificatePolicy();
                // The start type must be known before the window is created, because WindowType is
                // set before InitEnvironment runs.
                Constant.StartType startType = ParseArgs(e.Args);
                win = new StartLoading();
                win.WindowType = startType;
                win.InitEnvironment();
                InitEvent();
                //PPT 只能打开系统托盘，不能打开浮动栏，位置控制有问题，直接隐藏起来
                if (startType == Constant.StartType.PPT || startType == Constant.StartType.TOOLBARPPT)
                {
                    LogUtil.Log.Debug("PPT启动下不需要启动窗口!");
                    // The window is still shown but at zero opacity, so Loaded still fires and
                    // crash registration still happens.
                    win.Opacity = 0;
                    if (startType == Constant.StartType.TOOLBARPPT)
                    {
                        // 服务备授课下，PPT启动浮动栏
                        OpenCloud();
                    }
                }
                // Only the first argument is logged; with no arguments the prefix is an empty
                // string.
                string argsString = e.Args.Any() ? "args: " + e.Args[0] + " " : "";
                LogUtil.Log.Debug(argsString + "ParseArgs - " + startType.ToString());
                win.Loaded += Win_Loaded;
                win.Closed += Win_Closed;
                win.Show();
                MainWindow = win;
                // This is reached only when every step above succeeded; if anything throws, the
                // catch below leaves IsInited false.
                IsInited = true;

                GernerMethod.SendSystemInfo();
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown.
                LogUtil.Log.Error("OnStartup", ex);
            }
        }

        private static void OpenCloud() {
            // The pipe message is a JSON object with a single "type" key holding the serialized
            // PipeMsgType.REQUEST_OPENCLOUD value.
            Dictionary<string, object> tryOpenKeyValues = new Dictionary<string, object>() { { "type", PipeMsgType.REQUEST_OPENCLOUD } };
            var json = JsonConvert.SerializeObject(tryOpenKeyValues);
            PipeInterfaces.Instances().SendMsg(json, null, true);
        }

        /// <summary>
        /// Enum.TryParse accepts both enum names and numeric strings, so the "0" that Startup.Main
        /// writes into a restart's arguments parses. Any value that cannot be parsed ends the
        /// process. With no arguments, IsScreen being true gives NORMAL and anything else gives
        /// LOADING.
        /// </summary>
        public Constant.StartType ParseArgs(IEnumerable<string> args)
        {
            Constant.StartType type;
            if (args.Any())
            {
                if (!Enum.TryParse(args.First(), out type))
                {
                    Environment.Exit(0);
                }
                //自动重启不能打开启动器
                if (type == Constant.StartType.RESTART)
                    type = Constant.StartType.LOADING;
            }
            else
            {
                type = Constant.GlobalConfig.IsScreen == true ? Constant.StartType.NORMAL : Constant.StartType.LOADING;
            }
            return type;
        }

        /// <summary>
        /// 用于启动协议信息分发
        /// </summary>
        /// <param name="type"></param>
        public void StartWindow(Constant.StartType type)
        {
            // The loading window must still be open, because win becomes null once the window
            // closes.
            win.StartWindow(type);
        }

        private void Win_Loaded(object sender, RoutedEventArgs e) {
            MainWindow = win;
            // Crash restart and recovery are registered only after the loading window has loaded.
            // The restarted program gets the restart marker, which Startup.IsRestart looks for.
            ApplicationCrashRecovery.RegisterApplicationRestart(((int)Constant.StartType.RESTART).ToString(), CrashRecoveryApi.RestartFlags.NONE);
            ApplicationCrashRecovery.RegisterApplicationRecoveryCallback();
            ApplicationCrashRecovery.OnApplicationCrashed += ApplicationCrashRecovery_OnApplicationCrashed;
        }

        static async Task<bool> CheckDispatcherHangAsync(Dispatcher dispatcher)
        {
            // Issue an asynchronous call to the dispatcher with a
            // lambda expression to set a TaskCompletionSource.
            TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool>();
            // The lambda runs only when the UI thread gets to it, so if that thread is blocked the
            // task stays incomplete until the delay wins.
            dispatcher.InvokeAsync(() => { return taskCompletionSource.TrySetResult(true); });

            // Create a timeout task with a 2-second timeout.
            await Task.WhenAny(taskCompletionSource.Task, Task.Delay(TimeSpan.FromSeconds(2)));

            // The dispatcher hang exists if the task has not been completed.
            return !taskCompletionSource.Task.IsCompleted;
        }

        /// <summary>
        /// This handler only writes a log entry and does nothing to recover.
        /// </summary>
        private void ApplicationCrashRecovery_OnApplicationCrashed() {
            LogUtil.Log.Error("ApplicationCrashRecovery_OnApplicationCrashed 触发了");
        }

        private void InitEvent() {
            // The dispatcher event covers exceptions on the UI thread, and the AppDomain event
            // covers the other threads, where the exception can only be logged.
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        private void Win_Closed(object sender, EventArgs e) {
            // Clearing the field stops OnExit from closing a window that is already closed.
            win = null;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            LogUtil.Log.Error("CurrentDomain_UnhandledException");
            LogUtil.Log.Error(e.ExceptionObject);
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
            LogUtil.Log.Error("发生未处理的异常", e.Exception);
            // Marking the exception handled keeps the application running unless the user chooses
            // to exit in the dialog.
            e.Handled = true;
            try
            {
                MsgInfo info = new MsgInfo();
                info.FirstMsg = SR.GetString("亲，程序发生错误了");
                info.BtnType = (MessageBoxButton)6;
                info.BIcon = MessageBoxImage.Error;
                info.OkContent = "直接退出";
                info.CancleContent = "重试一下";
                // Only OK ends the process; any other result returns and the application carries
                // on.
                if (MateMessageBox.Show(info) == MessageBoxResult.OK)
                {
                    Environment.Exit(0);
                }
            }
            catch (Exception ex) {
                // If even the error dialog fails to show, the process exits at once.
                LogUtil.Log.Error("提示出错，应该是内存异常了", ex);
                Environment.Exit(0);
            }
        }

        protected override void OnExit(ExitEventArgs e) {
            base.OnExit(e);
            // If the window closed earlier, Win_Closed has already cleared win and nothing is done
            // here.
            if (win != null)
            {
                win.Close();
            }
        }
    }
}
