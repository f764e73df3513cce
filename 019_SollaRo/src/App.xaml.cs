/*
 * Sets up process-wide state before WPF startup runs: a 1920×1080 base size for DpiUtil, two
 * native and network settings calls, and three handlers that send exceptions to LogUtil's logger.
 */
using System.Windows;
using System;
using Com.Zenvelin.Utils;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Drawing;
using Com.Zenvelin;

namespace SollaRo {
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application {
        protected override void OnStartup(StartupEventArgs e) {
            
            Com.Zenvelin.Utils.DpiUtil.BaseSize = new SizeF(1920, 1080);

            NativeMethods.SetAlignment(false);
            NetWorkUtil.SetCertificatePolicy();

            this.DispatcherUnhandledException += App_DispatcherUnhandledException;

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // FirstChanceException fires for every thrown exception, including ones that are
            // caught later, so the log also holds handled exceptions.
            AppDomain.CurrentDomain.FirstChanceException += CurrentDomain_FirstChanceException; ;

            base.OnStartup(e);
        }

        private void CurrentDomain_FirstChanceException(object sender, System.Runtime.ExceptionServices.FirstChanceExceptionEventArgs e)
        {
            LogUtil.Log.Error("CurrentDomain_FirstChanceException", e.Exception);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The as cast logs null when the thrown object is not an Exception.
            LogUtil.Log.Error("CurrentDomain_UnhandledException", e.ExceptionObject as Exception);
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // e.Handled stays false, so after logging WPF still treats the exception as unhandled.
            LogUtil.Log.Error("App_DispatcherUnhandledException", e.Exception);
        }
    }
}
