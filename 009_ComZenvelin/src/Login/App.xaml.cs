using System;
using System.IO;
using System.Text;
using Com.Zenvelin.Constant;
using System.Windows;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.Login
{
    /// <summary>
    /// The sign-in program: one MainWindow (with the tray icon), opened as the start type asks
    /// (LoginShowWindow; NextWindowType, set before Run), and later start requests of second
    /// instances passed on to it.
    /// </summary>
    public partial class App : Application
    {
        private MainWindow win;

        public bool IsInited { get; private set; }

        /// <summary>
        /// The start type the window opens with; a request that comes before it is open waits here.
        /// </summary>
        public int NextWindowType { get; set; } = (int)LoginShowWindow.START_WINDOW;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // the first instance's start type: its first argument, when a number
            int startupType;
            if (e.Args.Length > 0 && int.TryParse(e.Args[0], out startupType))
            {
                NextWindowType = startupType;
            }
            LogUtil.UpdateLogFolder(Path.Combine(Constants.LocalFolder, "config", "log4net.config"), Constants.BaseFolder, "LoginMain", true, true);
            LogUtil.Log.Info("LoginMain V" + Constants.ProductVersion + " start: " + NextWindowType);
            // the name fields count GB2312 bytes
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            DispatcherUnhandledException += (s, ex) =>
            {
                LogUtil.Log.Error("DispatcherUnhandledException", ex.Exception);
                ex.Handled = true;
            };
            AppDomain.CurrentDomain.UnhandledException += (s, ex) => LogUtil.Log.Error("UnhandledException", ex.ExceptionObject as Exception);

            int type = NextWindowType;
            GlobalProperty.Instance.IsAutoStart = type == (int)LoginShowWindow.AUTO_START_WINDOW;
            win = new MainWindow
            {
                WindowType = type,
                WaitForHide = type == (int)LoginShowWindow.AUTO_START_WINDOW
            };
            MainWindow = win;
            win.ShowWindow();
            IsInited = true;
            if (NextWindowType != type)
            {
                StartWindow(NextWindowType);
            }
        }

        /// <summary>
        /// A start request of a second instance (LoginShowWindow).
        /// </summary>
        public void StartWindow(int type)
        {
            Dispatcher.BeginInvoke(new Action(() => win.StartWindow(type)));
        }
    }
}
