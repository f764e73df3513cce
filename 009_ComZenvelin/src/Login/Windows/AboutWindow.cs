/*
 * Shows one about window with the running version and, once an update package has been downloaded,
 * an update button. The static Show moves onto the WPF dispatcher thread when needed and reuses
 * the shared static myBox instead of opening a second window. CloseClick and window_Closing clear
 * myBox so the next Show builds a new one. On load the window is placed by
 * Constants.AboutWindowStartLocation and closes an open UpgradeWindow, and the update button hands
 * off to VersionCheckTask and the pipe interface.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Login.Tasks;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using log4net;

namespace Com.Zenvelin.Login.Windows
{
	public partial class AboutWindow : Window
	{
        /// <summary>
        /// 弹窗示例
        /// </summary>
        protected static Window myBox = null;

        /// <summary>
		/// 最新版本信息
		/// </summary>
        protected AppVersion versionInfo = null;

        /// <summary>
        /// 日志
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 初始化
        /// </summary>
		public AboutWindow()
        {
			this.InitializeComponent();
            // Positioning in Window_Loaded reads ActualWidth and ActualHeight, which are only
            // known after layout, so it is hooked to Loaded rather than done here.
            this.Loaded += this.Window_Loaded;
            DpiUtil.UpdateWindowSize(this);
        }

        /// <summary>
        /// 有升级版本时弹出此窗口
        /// </summary>
        /// <param name="msg"></param>
        public AboutWindow(AppVersion msg):this()
		{
			versionInfo = msg;
            // The label depends on the environment type: EnvirType 1 with ProductVersion 2.3 gives
            // "Dev V2.3", 2 gives "Test V2.3", and any other value leaves "V2.3".
            string ver = "V" + Constants.ProductVersion;
            switch (Constants.EnvirType)
            {
                case 1:
                    ver = "Dev " + ver;
                    break;
                case 2:
                    ver = "Test " + ver;
                    break;
            }
            tbVersion.Text = ver;
            // The update button appears only when VersionCheckTask reports the package as
            // downloaded; otherwise gridtb is shown in its place.
            if (VersionCheckTask.Instance().HasDownloaded)
            {
                btnUpdate.Content = "可更新至V" + msg.Version;
                gridbtn.Visibility = Visibility.Visible;
                gridtb.Visibility = Visibility.Collapsed;
            }
            else
            {
                gridbtn.Visibility = Visibility.Collapsed;
                gridtb.Visibility = Visibility.Visible;
            }
		}

        /// <summary>
        /// 显示窗口
        /// </summary>
        /// <param name="owner">新窗口持有者</param>
        /// <param name="info">版本信息对象</param>
        /// <param name="handle">升级进程窗口Handle</param>
        public static void Show(Window owner, AppVersion info, int handle = 0)
        {
            if (Application.Current == null)
            {
                return;
            }

            //非ui线程
            if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
            {
                // BeginInvoke queues the same call on the UI thread and returns at once, so the
                // caller does not wait for the window to appear.
                Application.Current.Dispatcher.BeginInvoke(new Action(() => { Show(owner, info, handle); }));
                return;
            }

            // An already open window is reused as is, so info passed on a later call is ignored
            // until that window has been closed.
            if (null == myBox)
            {
                myBox = new AboutWindow(info)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };
            }

            myBox.Owner = owner;
            myBox.Show();
            // A nonzero handle makes that native window the owner of this one, then brings the
            // native window to the foreground.
            if (handle != 0)
            {
                WindowUtil.SetOwnerHandle(WindowUtil.GetWindowHandle(myBox), new IntPtr(handle));
                myBox.Activate();
                NativeMethods.SetForegroundWindow(new IntPtr(handle));// 置为前台活动窗口
            }
        }

        /// <summary>
        /// 关闭按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void CloseClick(object sender, RoutedEventArgs e)
        {
            myBox = null;
            Close();
        }

        /// <summary>
        /// 立即升级
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateNowClick(object sender, RoutedEventArgs e)
        {
            // Only LOGON and ECLOUD are mapped; any other entry point leaves
            // StartUpdateWindowStartLocation at its previous value, which is still passed to the
            // pipe call.
            switch(Constants.AboutWindowStartLocation)
            {
                case AboutWindowStartLocation.LOGON:
                    Constants.StartUpdateWindowStartLocation = UpdateWindowStartLocation.LOGON;
                    break;
                case AboutWindowStartLocation.ECLOUD:
                    Constants.StartUpdateWindowStartLocation = UpdateWindowStartLocation.ECLOUD;
                    break;
            }

            // 关闭当前窗口
            VersionCheckTask.Instance().ShowNotyWindow(true);
            // 通知UI框架弹出升级窗口
            PipeInterfaces.Instances().ShowUpdateWindow(null, Constants.StartUpdateWindowStartLocation);
        }

        /// <summary>
        /// 页面载入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 根据入口设置开始位置
            switch (Constants.AboutWindowStartLocation)
            {
                case AboutWindowStartLocation.LOGON:
                    break;
                case AboutWindowStartLocation.ECLOUD:
                    // 底部右对齐
                    this.Left = (SystemParameters.WorkArea.Width - this.ActualWidth);
                    this.Top = (SystemParameters.WorkArea.Height - this.ActualHeight);
                    break;
            }

            // 窗口获取焦点
            this.Activate();

            // Only the first UpgradeWindow found is closed, then the loop stops.
            foreach (Window item in Application.Current.Windows)
            {
                if (item is UpgradeWindow)
                {
                    item.Close();
                    break;
                }
            }
        }

        void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            myBox = null;
        }
    }
}
