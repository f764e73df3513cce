/*
 * Single-instance about window that shows the product version and drives an update through an
 * IVersionTask used as its DataContext. The static Show moves onto the UI dispatcher and creates
 * the window once. It keeps the window in the shared myBox field until CloseClick or OnClosed
 * clears it, so repeat calls reuse the open window and only change its owner. One button steps the
 * update: it installs a finished download, cancels a running one, or starts one when a new version
 * exists. On load the window may move to the bottom-right corner and closes an open UpgradeWindow.
 * A timer spins a loading icon while the in-progress button is visible.
 */
using log4net;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.Tasks;
using Com.Zenvelin.Login.Tasks.VersionTask;
using Com.Zenvelin.Utils;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Timers;

namespace Com.Zenvelin.Login.Windows
{
    /// <summary>
    /// AboutWindowd.xaml 的交互逻辑
    /// </summary>
    public partial class AboutWindowd
    {
        #region 静态变量

        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// While this is non-null, Show reuses the existing window with its original IVersionTask
        /// and ignores the task passed in later.
        /// </summary>
        protected static Window myBox = null;

        #endregion

        #region 私有实例变量

        protected IVersionTask versionInfo = null;

        /// <summary>
        /// Created the first time the in-progress button becomes visible and kept afterwards. Later
        /// visibility changes only start or stop it.
        /// </summary>
        private Timer timer = null;
        #endregion

        #region 构造器

        public AboutWindowd()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(Window_Loaded);
            DpiUtil.UpdateWindowSize(this);
        }

        public AboutWindowd(IVersionTask msg)
            : this()
        {
            this.versionInfo = msg;
            string strVer = "V" + Constants.ProductVersion;
            // EnvirType 1 or 2 adds a "Dev" or "Test" prefix; for example, version 3.2 in
            // environment 2 shows "Test V3.2". Any other value leaves just "V" plus the version.
            switch (Constants.EnvirType)
            {
                case 1:
                    strVer = "Dev " + strVer;
                    break;
                case 2:
                    strVer = "Test " + strVer;
                    break;
            }

            this.tbVersion.Text = strVer;
            this.DataContext = msg;
        }
        #endregion

        #region 静态公共方法
        /// <summary>
        /// 显示指定的消息框
        /// </summary>
        /// <param name="owner">显示定窗口依赖窗口</param>
        public static void Show(Window owner, IVersionTask iTask, int handle = 0)
        {
            if (Application.Current == null)
            {
                // With no Application object there is no dispatcher to post to, so nothing is
                // shown.
                return;
            }
            else if (Application.Current.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                // A call from another thread is re-posted to the UI dispatcher and returns at
                // once, so creating and showing the window happen later on the UI thread.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Show(owner, iTask, handle);
                }));
                return;
            }
            if (myBox == null)
            {
                myBox = new AboutWindowd(iTask)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };
            }
            myBox.Owner = owner;
            myBox.Show();
            // A nonzero handle is passed to WindowUtil as a native owner handle. The box is then
            // activated, and SetForegroundWindow is called on that handle.
            if (handle != 0)
            {
                WindowUtil.SetOwnerHandle(WindowUtil.GetWindowHandle(myBox),(IntPtr)handle);
                myBox.Activate();
                NativeMethods.SetForegroundWindow((IntPtr)handle);
            }
        }
        #endregion

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            // Clearing the shared reference lets the next Show build a new window. OnClosed clears
            // it again when the window closes some other way.
            myBox = null;
            this.Close();
        }

        private void UpdateNowClick(object sender, RoutedEventArgs e)
        {
            // The checks run in this order, so a finished download wins over the other flags. When
            // none is true, the click does nothing.
            if (versionInfo.HasDownloaded)
            {
                VersionCheckTask.Instance().StartUpdate(true);
            }
            else if (versionInfo.InDownLoading)
            {
                versionInfo.StopDownLoad();
            }
            else if (versionInfo.HasNewVersion)
            {
                versionInfo.StartDownLoad();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            switch (Constants.AboutWindowStartLocation)
            {
                case AboutWindowStartLocation.Normal:
                    break;
                case AboutWindowStartLocation.BottomRight:
                    // The work area's width and height serve as the right and bottom edges, and
                    // the window's measured size is subtracted from them.
                    this.Left = SystemParameters.WorkArea.Width - this.ActualWidth;
                    this.Top = SystemParameters.WorkArea.Height - this.ActualHeight;
                    break;
                default:
                    break;
            }
            this.Activate();
            // Only the first UpgradeWindow found is closed; the loop stops there.
            foreach (Window item in Application.Current.Windows)
            {
                if (item is UpgradeWindow)
                {
                    item.Close();
                    break;
                }
            }

        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            myBox = null;
        }

        private void ProgressBar_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Treats Value as a percentage from 0 to 100 and slides the text so its right edge
            // follows the filled part. For example, a 200-wide bar at 50 with 30-wide text gives
            // 200/100*50-30 = 70, and small values clamp to 0.
            var width = Math.Max(this.proBar.ActualWidth / 100 * this.proBar.Value - this.proText.ActualWidth, 0);
            this.proText.Margin = new Thickness(width, 0, 0, 0);
        }

        /// <summary>
        /// 正在更新中按钮显示与隐藏
        /// </summary>
        private void BtnOpera1IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Equals(e.NewValue, true))
            {
                if (timer == null)
                {
                    // Each tick on the 10 period is posted through the window's Dispatcher,
                    // because the rotation belongs to the UI thread. Each tick adds 2 degrees.
                    this.timer = BasicUtil.SetTimers(() =>
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.tbLoadingRt.Angle += 2;
                        }));
                    }, 10, true);
                }
                timer.Start();
            }
            else
            {
                // Hiding the button only stops the timer, so showing it again resumes the same
                // timer.
                if (timer != null)
                {
                    timer.Stop();
                }
            }


        }
    }
}
