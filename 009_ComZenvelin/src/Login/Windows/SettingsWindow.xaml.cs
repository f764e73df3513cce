/*
 * Edits the login settings. The constructor copies GlobalConfig values into bindable properties,
 * makes the window its own DataContext and registers it under "SetWindow"; OnClosed clears that
 * entry. Saving writes back changed values, hides the MainWindow tray icon, sends the screen
 * switch over the pipe interface, recreates the shortcut and restarts after a two-second tip. A
 * changed environment selection is stored separately and may end the process.
 */
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.Utils;
using Com.Zenvelin.MyMessage;
using Com.Zenvelin.NamedPipe;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Com.Zenvelin.Login.Windows
{
    /// <summary>
    /// SettingsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SettingsWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Starting with an empty delegate lets every setter raise PropertyChanged without a null
        /// check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        private bool isScreenChecked;
        public bool IsScreenChecked
        {
            get { return isScreenChecked; }
            set
            {
                isScreenChecked = value;
                PropertyChanged(this, new PropertyChangedEventArgs("IsScreenChecked"));
            }
        }
        private bool isPCChecked;
        public bool IsPCChecked
        {
            get { return isPCChecked; }
            set
            {
                isPCChecked = value;
                PropertyChanged(this, new PropertyChangedEventArgs("IsPCChecked"));
            }
        }
        private bool isAutoShowQrCode;
        public bool IsAutoShowQrCode
        {
            get { return isAutoShowQrCode; }
            set
            {
                isAutoShowQrCode = value;
                PropertyChanged(this, new PropertyChangedEventArgs("IsAutoShowQrCode"));
            }
        }
        private bool isAutoUpdate = true;

        public bool IsAutoUpdate
        {
            get { return isAutoUpdate; }
            set
            {
                isAutoUpdate = value;
                PropertyChanged(this, new PropertyChangedEventArgs("IsAutoUpdate"));
            }
        }

        public SettingsWindow()
        {
            InitializeComponent();
            IsScreenChecked = GlobalConfig.IsScreen.Value;
            // Screen and PC modes are exclusive, so PC is always the inverse of screen when the
            // window opens.
            IsPCChecked = !IsScreenChecked;
            IsAutoShowQrCode = GlobalConfig.IsAutoShowQrCode;
            IsAutoUpdate = GlobalConfig.IsAutoUpdate;
            this.DataContext = this;
            GlobalConfig.SetParams("SetWindow", this);

            // The combo index is the environment type number itself, so the item order must match
            // the Constants.EnvirType values.
            evnCombox.SelectedIndex = Constants.EnvirType;
        }

        private void CommandBinding_MinimizeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void CommandBinding_CloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // The save path runs only when one of the three settings differs from GlobalConfig.
            // Otherwise the window simply closes.
            if (GlobalConfig.IsAutoShowQrCode != IsAutoShowQrCode ||
                GlobalConfig.IsScreen != IsScreenChecked || GlobalConfig.IsAutoUpdate != IsAutoUpdate)
            {
                GlobalConfig.IsAutoShowQrCode = IsAutoShowQrCode;
                GlobalConfig.IsScreen = IsScreenChecked;
                GlobalConfig.IsAutoUpdate = IsAutoUpdate;
                // Only the first MainWindow found has its tray icon hidden.
                foreach (Window window in Application.Current.Windows)
                {
                    if (window is MainWindow)
                    {
                        ((MainWindow)window).NotifyIconSet.Visible = false;
                        break;
                    }
                }
                PipeInterfaces.Instances().SendIsScreenSwitch();
                UtilsTools.CreateShortcut(IsScreenChecked);
                TipWindow.Show(SR.GetString("Login.Choice.Save"), this, loacationX: 2);
                // Hiding rather than closing keeps the window alive, so its Dispatcher can still
                // run the delayed close.
                this.Hide();
                // The continuation runs on a thread-pool thread, hence Dispatcher.Invoke to close
                // and restart on the UI thread once the tip has shown for two seconds.
                Task.Delay(2000).ContinueWith((t) =>
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        this.Close();
                        UtilsTools.Restart(IsScreenChecked);
                    }));
                });
            }
            else
            {
                this.Close();
            }

            // This check runs after either branch, whether the window was hidden or closed. An
            // index of -1 means nothing is selected. The index is stored as text under the
            // "IsTest" key; for example, index 1 is saved as "1".
            if (evnCombox.SelectedIndex != -1 && Constants.EnvirType != evnCombox.SelectedIndex)
            {
                Constants.UpdateConfig("IsTest", evnCombox.SelectedIndex + "");
                if (MateMessageBox.Show("是否重启？", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // Ends the process at once with exit code 1 when the user answers Yes.
                    Environment.Exit(1);
                }
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Removes the registration made in the constructor, so GlobalConfig no longer refers
            // to a closed window.
            GlobalConfig.SetParams("SetWindow", null);
        }
    }
}
