/*
 * Keeps a single shared update window in myBox and opens it on the UI thread from any caller
 * thread. Each Show reuses or creates the window, sets the version and shows it. Closing clears
 * myBox so the next Show builds a new window. Ignoring stores the version in GlobalConfig under
 * "IgnoreVersion".
 */
using System;
using System.Threading;
using System.Windows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Login.Tasks;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.Login.Windows
{
    /// <summary>
    /// The notice of a newer version: update now, ignore this version, or close. Without a
    /// version it says the program is up to date.
    /// </summary>
    public partial class UpgradeWindow : Window
    {
        /// <summary>
        /// The one update window (ForcedUpgrade is one too).
        /// </summary>
        protected static Window myBox;

        /// <summary>
        /// Null means the program is up to date.
        /// </summary>
        protected AppVersion versionInfo;

        public UpgradeWindow()
        {
            InitializeComponent();
            Loaded += (s, e) => ShowVersion();
        }

        /// <summary>
        /// A nonzero handle is a native window that becomes the box's owner.
        /// </summary>
        public static void Show(Window owner, AppVersion info, int handle = 0)
        {
            if (Application.Current == null)
            {
                return;
            }
            // A call from another thread is posted again with the same arguments and returns, so
            // the rest always runs on the UI thread.
            if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => Show(owner, info, handle)));
                return;
            }
            if (myBox == null)
            {
                myBox = new UpgradeWindow { WindowStartupLocation = WindowStartupLocation.CenterScreen };
            }
            (myBox as UpgradeWindow)?.SetVersion(info);
            // A WPF window cannot own another until it has been shown, so an owner that is not
            // loaded, or the box itself, is skipped.
            if (owner != null && owner != myBox && owner.IsLoaded)
            {
                myBox.Owner = owner;
            }
            myBox.Show();
            // For a native owner the box is activated, and then the owner handle's window is
            // brought to the foreground.
            if (handle != 0)
            {
                WindowUtil.SetOwnerHandle(WindowUtil.GetWindowHandle(myBox), new IntPtr(handle));
                myBox.Activate();
                NativeMethods.SetForegroundWindow(new IntPtr(handle));
            }
        }

        public static void CloseWindow()
        {
            if (Application.Current == null)
            {
                return;
            }
            // Always posted asynchronously, so the window may still be open when this returns.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => myBox?.Close()));
        }

        private void SetVersion(AppVersion info)
        {
            versionInfo = info;
            ShowVersion();
        }

        private void ShowVersion()
        {
            if (versionInfo == null)
            {
                tbVersion.Text = "当前已是最新版本 V" + Constants.ProductVersion;
                // With no newer version there is nothing to update or ignore, so both buttons are
                // hidden.
                btnUpdate.Visibility = Visibility.Collapsed;
                btnCancel.Visibility = Visibility.Collapsed;
            }
            else
            {
                tbVersion.Text = "发现新版本 V" + versionInfo.Version;
                btnUpdate.Visibility = Visibility.Visible;
            }
        }

        private void UpdateClick(object sender, RoutedEventArgs e)
        {
            // Disabled so that repeated clicks do not start the update more than once.
            btnUpdate.IsEnabled = false;
            VersionCheckTask.Instance().StartUpdate(true);
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            // Only a known version can be ignored; otherwise this just closes.
            if (versionInfo != null)
            {
                GlobalConfig.UpdateConfig("IgnoreVersion", versionInfo.Version);
            }
            Close();
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // myBox may hold another window, so it is cleared only when it is this one. A closed
            // WPF window cannot be shown again.
            if (myBox == this)
            {
                myBox = null;
            }
        }
    }
}
