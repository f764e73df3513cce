/*
 * Main login window of the tray app. It owns the tray icon and its popup menu, and it hides or
 * shows itself as login state changes. Login and logout arrive as LoginEventData on the event bus,
 * and LoginEventHandler uses the token to decide whether to show the window again or hide it
 * behind the tray icon. WindowType, WaitForHide and the view model's flags together decide whether
 * a show request really becomes visible. The window is never really closed: OnClosing cancels
 * every request, and the close command only hides it, or in non-screen mode when logged out also
 * hides the tray icon.
 */
using Com.Zenvelin.AppInteraction.Interaction.Net;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Login.Events;
using Com.Zenvelin.Login.Extensions;
using Com.Zenvelin.Login.Tasks;
using Com.Zenvelin.Login.UserControls;
using Com.Zenvelin.Login.Utils;
using Com.Zenvelin.Login.ViewModels;
using static Com.Zenvelin.Login.WebInteraction.WebInterfaces;
using Com.Zenvelin.Login.Windows;
using Com.Zenvelin.MyMessage;
using Com.Zenvelin.MyMessage.Msg;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.OSS;
using Com.Zenvelin.SC.Network.RDEP;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;
using EventCore;
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows.Controls;
using Application = System.Windows.Application;
using System.Windows;
using System.Windows.Input;
using System.Windows.Forms;
using Button = System.Windows.Controls.Button;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using MouseEventHandler = System.Windows.Forms.MouseEventHandler;
using System.ComponentModel;
using Com.Zenvelin.Login.Extensions.Security;
using Zenvelin.LogUpLoad.Utils;
using Zenvelin.LogUpLoad;
using System.Diagnostics;
using Com.Zenvelin.AppInteraction.Interaction;
using System.Reflection;

namespace Com.Zenvelin.Login
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        #region fields

        /// <summary>
        /// 0：normal; 1:start; 2:autostart
        /// </summary>
        public int WindowType
        {
            get
            {
                return windowType;
            }

            set
            {
                // The backing field starts at 1, and StartWindow compares against it to ignore
                // repeated requests for the same type.
                windowType = value;
                log.Info("MainWindow WindowType:" + WindowType.ToString());
            }
        }

        /// <summary>
        /// When set before ShowWindow, the window is shown fully transparent and then hidden at
        /// once, and the flag is cleared so the next show is visible.
        /// </summary>
        public bool WaitForHide { get; set; }

        /// <summary>
        /// Stays invisible until a login event with a token arrives; BtnExit_Click and the close
        /// command hide it again.
        /// </summary>
        public NotifyIcon NotifyIconSet;
        private int windowType = 1;
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Held only while the dialog is open; it is set back to null after ShowDialog returns, so
        /// each click builds a new dialog.
        /// </summary>
        private UserSetWindow userSet;
        #endregion

        #region constructor

        public MainWindow()
        {
            InitializeComponent();
            InitNotifyIcon();
            // Paired with the UnRegister in OnClosed; the handler drives all show and hide
            // decisions after login or logout.
            EventCore.EventBus.GetInstance().Register<LoginEventData>(LoginEventHandler);
            // The handler only logs the new screen size; it does not move or resize the window.
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }

        /// <summary>
        /// 解决进程唤醒问题
        /// </summary>
        public void ShowWindow()
        {
            log.Debug("LoginMain StartType: " + WindowType.ToString());
            // Opacity 0 lets Show complete without a visible flash before the window is hidden
            // again below.
            if (WaitForHide)
            {
                this.Opacity = 0;
            }

            viewModel.WhiteBoardQrCodeWindow.Init();
            viewModel.OpenResourceQrCodeWindow.Init();

            // Whiteboard detection runs before Show, and only for the auto-start type.
            if (WindowType == (int)LoginShowWindow.AUTO_START_WINDOW)
            {
                viewModel.DetectWhiteboard();
            }

            this.Show();
            // After hiding, opacity is restored and the flag cleared, so a later Show or
            // StartWindow displays the window normally.
            if (WaitForHide)
            {
                this.ShowInTaskbar = false;
                log.Debug("LoginMain Hided");
                this.Hide();
                this.Opacity = 1;
                WaitForHide = false;
            }
        }

        public void StartWindow(int newWindowType)
        {
            // A request for the type already in effect is a no-op, so none of the auto-start flags
            // are touched twice.
            if (WindowType == newWindowType)
            {
                return;
            }

            // Leaving auto-start clears the flag and raises a change for IsShowQrCode so bindings
            // re-read the QR visibility.
            if (WindowType == (int)LoginShowWindow.AUTO_START_WINDOW)
            {
                GlobalProperty.Instance.IsAutoStart = false;
                GlobalProperty.Instance.SetPropretyChanged(viewModel, "IsShowQrCode");
            }

            // A START_WINDOW request never overwrites the stored type; the branches below also do
            // nothing for it.
            if (newWindowType != (int)LoginShowWindow.START_WINDOW)
            {
                this.WindowType = newWindowType;
                this.log.Debug("第二个进程进来后，WindowType变更：" + newWindowType);
            }

            // 自动展示
            if (newWindowType == (int)LoginShowWindow.AUTO_START_WINDOW)
            {
                GlobalProperty.Instance.IsAutoStart = true;
                viewModel.DetectWhiteboard();
                this.Hide();
            }
            else if (newWindowType == (int)LoginShowWindow.NORMAL_WINDOW)
            {
                this.Show();
                this.WindowState = WindowState.Normal;
                this.ShowInTaskbar = true;
                // Normal, taskbar entry and Activate together bring back a window that may have
                // been minimized or hidden from the taskbar.
                this.Activate();
            }
        }

        #endregion

        #region methods

        private void InitNotifyIcon()
        {
            string title = "课堂小助";
            // Initial width only; MainPopup_Opened sets the width again (234 or 147) every time
            // the popup opens.
            popupGrid.Width = GlobalConfig.IsScreen == true ? 234 : 194;
            this.NotifyIconSet = new NotifyIcon
            {
                BalloonTipTitle = title,
                BalloonTipText = title,
                Text = title,
                Visible = false
            };
            this.NotifyIconSet.Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath);
            this.NotifyIconSet.DoubleClick += (sender, e) => { };
            // MouseDown is used rather than Click so the handler can tell the left button from the
            // right.
            this.NotifyIconSet.MouseDown += new MouseEventHandler(this.NotifyIcon_Click);
        }

        private void NotifyIcon_Click(object sender, MouseEventArgs e)
        {
            this.Activate();

            // Logged in: left button runs the loading call, any other button opens the menu popup.
            if (viewModel.IsLogin)
            {
                if (e.Button == MouseButtons.Left)
                {
                    UtilsTools.LoadingThreadAsync(string.Empty, true);
                    return;
                }
                mainPopup.IsOpen = true;
                return;
            }

            // In screen mode any button, left or right, resets the QR flags and opens the menu
            // when logged out.
            if (GlobalConfig.IsScreen == true)
            {
                // A 0×0 borderless transparent window is shown and closed immediately, so nothing
                // appears on screen before the popup opens.
                Window win = new Window { AllowsTransparency = true, WindowStyle = WindowStyle.None, Height = 0, Width = 0 };
                win.Show();
                win.Close();
                viewModel.IsNoShowQrCode = false;
                viewModel.IsUserCloseQrCode = false;
                viewModel.IsUserOpenQrCode = GlobalConfig.IsAutoShowQrCode;
                if (viewModel.IsShowQrCode)
                {
                    // Setting Topmost and clearing it at once raises the QR popup above other
                    // windows without leaving it pinned there.
                    this.qrCodePopup.Topmost = true;
                    this.qrCodePopup.Topmost = false;
                }
                mainPopup.IsOpen = true;
                return;
            }

            // Not logged in and not screen mode: right button opens the menu, any other button
            // runs the loading call.
            if (e.Button == MouseButtons.Right)
            {
                mainPopup.IsOpen = true;
                return;
            }
            UtilsTools.LoadingThreadAsync(string.Empty, true);
        }

        /// <summary>
        ///菜单注销
        /// </summary>
        private void BtnLogout_Click(object sender, RoutedEventArgs e)
        {
            mainPopup.IsOpen = false;
            log.Info("注销");

            // Setting the flag first means the empty-token event raised by the logout shows the
            // window again instead of only arming the flag.
            viewModel.NeedToShowWindow = true;
            viewModel.Logout();
        }

        // 弹出退出注册提示
        private bool RefleshViewModel()
        {
            // 先裁判是否需要执行下面逻辑
            // 是，执行下面逻辑
            // 否，返回true
            if (viewModel.IsRegister && !viewModel.RegViewModel.IsFirst)
            {
                if (MateMessageBox.Show(new MsgInfo()
                {
                    FirstMsg = SR.GetString("确认退出?"),
                    BtnType = (MessageBoxButton)6,
                    OkContent = SR.GetString("Exit"),
                    BIcon = MessageBoxImage.Asterisk,
                    SecMsg = SR.GetString("尚未完成注册，确认退出？")
                }) != MessageBoxResult.OK)
                {
                    return false;
                }
            }
            // Reached only when closing goes ahead; the typed login password is cleared before the
            // window hides.
            viewModel.LoginViewModel.Password = "";

            return true;
        }

        private void SetCloudSizeEnd(Task<ResultBase<StorageInfo>> obj)
        {
            // The continuation may run off the UI thread, so a dispatcher context is installed on
            // the current thread and the update is posted to the UI dispatcher.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
            SynchronizationContext.Current.Post(pl =>
            {
                try
                {
                    // Result rethrows a faulted task's error, which the catch below only logs; the
                    // user's storage info stays unchanged then.
                    ResultBase<StorageInfo> result = obj.Result;
                    if (result.Success)
                    {
                        var usermodel = viewModel.Global.CurUser;
                        usermodel.StorageInfo = result.Content;
                        // The changed user model is assigned back to CurUser rather than only
                        // changed in place.
                        viewModel.Global.CurUser = usermodel;
                    }
                }
                catch(Exception e)
                {
                    log.Error("SetCouldSizeEnd" + e.Message);
                }
            }, null);
        }

        private void EditUserClick(object sender, RoutedEventArgs e)
        {
            if (userSet == null)
            {
                userSet = new UserSetWindow
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };
            }

            userSet.ShowDialog();
            // Clearing the reference after the modal dialog closes means the null check above is
            // true on every click.
            userSet = null;
        }

        /// <summary>
        /// 主菜单popup打开
        /// </summary>
        private void MainPopup_Opened(object sender, EventArgs e)
        {
            this.Activate();
            var notifyIconRct = NotifyIconHelper.GetIconRect(this.NotifyIconSet);

            if (viewModel.IsLogin)
            {
                // Logged-in menus are wider (234) and shift the version badge and button; the
                // logged-out menu is 147 wide.
                popupGrid.Width = 234;
                bdVersion.Margin = new Thickness(-90, 0, 0, 0);
                btnVersion.Margin = new Thickness(72, 0, 12, 0);
            }
            else
            {
                popupGrid.Width = 147;
                bdVersion.Margin = new Thickness(-65, 0, 0, 0);
                btnVersion.Margin = new Thickness(0, 0, 12, 0);
            }

            if (popupGrid.TryFindPopupRoot(out DependencyObject popupRoot))
            {
                var popupContent = popupRoot as FrameworkElement;
                // The icon's screen rectangle is divided by the DPI scale to get the popup's
                // units, then the popup is centred over the icon and placed above it. For example,
                // Left 1800, scale 1.5, popup width 234 and icon width 24 give 1200 − 117 + 12 =
                // 1095.
                mainPopup.HorizontalOffset = notifyIconRct.Left / DpiUtil.GetDpiScale(null).X
                    - popupContent.ActualWidth / 2 + notifyIconRct.Width / 2;
                // Top 1040 at scale 1.5 with a 200-high popup gives about 693 − 200 = 493, so the
                // popup's bottom edge meets the icon's top.
                mainPopup.VerticalOffset = notifyIconRct.Top / DpiUtil.GetDpiScale(null).Y
                    - popupContent.ActualHeight;
            }
            else
            {
                LogUtil.Log.Error("没找到PopupRoot 控件!!!");
            }

            if (viewModel.IsLogin)
            {
                // Storage info is fetched only when logged in, each time the menu opens;
                // SetCloudSizeEnd applies the result on the UI thread.
                Main.GetStorageInfo().ContinueWith(SetCloudSizeEnd);
            }
        }

        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            Console.WriteLine("MainWindow_StateChanged : " + this.WindowState.ToString());

            // A minimized window while logged in drops out of the taskbar and stays reachable only
            // from the tray icon.
            if (this.WindowState == WindowState.Minimized && viewModel.IsLogin)
            {
                ShowInTaskbar = false;
            }
            else
            {
                ShowInTaskbar = true;
            }

            // Topmost is cleared on every state change, whatever the new state.
            Topmost = false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Centres the window on the primary screen: a 1080-high screen and a 600-high
                // window give Top = 240.
                Top = (SystemParameters.PrimaryScreenHeight - this.Height) / 2;
                Left = (SystemParameters.PrimaryScreenWidth - this.Width) / 2;
                // StateChanged is subscribed only here, so state changes before Loaded do not
                // touch the taskbar flag.
                StateChanged += MainWindow_StateChanged;
                viewModel.Init(this);
                // Start and auto-start launches come up minimized and out of the taskbar; a normal
                // launch stays visible.
                if (WindowType == (int)LoginShowWindow.START_WINDOW || WindowType == (int)LoginShowWindow.AUTO_START_WINDOW)
                {
                    this.WindowState = WindowState.Minimized;
                    this.ShowInTaskbar = false;
                }
            }
            catch (Exception ex)
            {
                // Any failure during load, including in viewModel.Init, is logged and the window
                // keeps running.
                log.Error(nameof(Window_Loaded), ex);
            }
        }
        private void LoginEventHandler(object sender, IEventData eventData)
        {
            LoginEventData loginEventData = eventData as LoginEventData;
            if (loginEventData == null)
            {
                return;
            }
            GlobalProperty.Instance.SetPropretyChanged(GlobalProperty.Instance, "IsShowMainPopupUser");
            // An empty token means logged out; a non-empty token goes to the logged-in branch
            // below.
            if (loginEventData.Token.IsEmpty())
            {
                log.Debug($"NeedToShowWindow: {viewModel.NeedToShowWindow} IsShowQrCode: {viewModel.IsShowQrCode} IsShowWhiteBoardLoginWindow: {viewModel.IsShowWhiteBoardLoginWindow} Visible: {this.Visibility} Opacity: {this.Opacity}");
                // The first empty-token event while NeedToShowWindow is false only arms the flag
                // and leaves the window as it is.
                if (!viewModel.NeedToShowWindow)
                {
                    viewModel.NeedToShowWindow = true;
                }
                else
                {
                    //Visibility为Hidden时修改Opacity仍然不会显示。
                    if (!viewModel.IsShowWhiteBoardLoginWindow && !viewModel.IsShowResourceLoginWindow
                        && (this.Visibility != Visibility.Visible || this.Opacity != 1))
                    {
                        // Window changes are marshalled onto the UI dispatcher; going minimized
                        // then normal brings the restored window to the front.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            this.Opacity = 1;
                            viewModel.CurControl = viewModel.RegisterMemory;
                            Show();
                            this.WindowState = WindowState.Minimized;
                            this.WindowState = WindowState.Normal;
                            viewModel.IsUserOpenQrCode = false;
                        }));
                    }
                }
            }
            else
            {
                // After login the window hides behind the now visible tray icon.
                NotifyIconSet.Visible = true;
                Hide();
                // 如果是弱密码提示一下
                if (!string.IsNullOrEmpty(LoginTask.Instance().LoginUser.Pwd) &&
                    UtilsTools.PasswordStrength(LoginTask.Instance().LoginUser.Pwd) < 2)
                {
                    TipWindow.Show(SR.GetString("Login.WeekPwd"), null, 3, true, 0, 0);
                    LoginTask.Instance().LoginUser.Pwd = "";
                }
                // Buffered file and control network messages from the earlier session are dropped
                // on login.
                NetMsgProcesser.InstanceFile.ClearAllData();
                NetMsgProcesser.InstanceControl.ClearAllData();
            }
        }

        private void CommandBinding_MinimizeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void CommandBinding_CloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // RefleshViewModel returning false, when the registration prompt is declined, cancels
            // the whole close.
            if (RefleshViewModel())
            {
                this.Hide();
                if (GlobalConfig.IsScreen == true)
                {
                    // In screen mode closing only hides the window, and re-arms the auto QR code
                    // when no whiteboard is visible and auto QR is on.
                    if (!GlobalProperty.Instance.IsWhiteboardsVisible
                        && GlobalConfig.IsAutoShowQrCode)
                    {
                        viewModel.IsUserCloseQrCode = false;
                        viewModel.IsUserOpenQrCode = true;
                        viewModel.IsMainWindowShowed = false;
                    }
                }
                else if (!viewModel.IsLogin)
                {
                    Close();
                    this.NotifyIconSet.Visible = false;
                }
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Undoes the constructor's event registration and tears down the view model.
            EventBus.GetInstance().UnRegister<LoginEventData>(LoginEventHandler);
            viewModel.UnInit();
        }

        // 重写OnClosing 强制不让窗口关闭
        protected override void OnClosing(CancelEventArgs e)
        {
            // Every close request is cancelled, including the Close call in the close command, so
            // the window only hides and shows.
            e.Cancel = true;
        }

        private void MainGridPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 解决进程互相抢焦点问题（ZenvelinTalk）
            this.Activate();
        }

        private void UpdateVersionClick(object sender, RoutedEventArgs e)
        {
            // The start location is set before the update window is requested, so both calls see
            // CLICK_ICON.
            Constants.StartUpdateWindowStartLocation = UpdateWindowStartLocation.CLICK_ICON;
            VersionCheckTask.Instance().ShowNotyWindow(true, 0);
            PipeInterfaces.Instances().ShowUpdateWindow(null, UpdateWindowStartLocation.CLICK_ICON,
                0);
            mainPopup.IsOpen = false;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // DragMove runs only while the left button is still down; focus then moves to
            // foucusBtn after the base handler.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
            base.OnMouseLeftButtonDown(e);

            this.foucusBtn.Focus();
        }

        private void PopupButtonClick(object sender, RoutedEventArgs e)
        {
            mainPopup.IsOpen = false;
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            log.Info("SystemEvents_DisplaySettingsChanged:" + DpiUtil.ScreenSize.ToString());
        }

        private void BtnHelpClick(object sender, RoutedEventArgs e)
        {
            mainPopup.IsOpen = false;
            NetWorkUtil.OpenUrlAndSetForeground(Constants.HelpUrl);
        }

        private void BtnAboutClick(object sender, RoutedEventArgs e)
        {
            Constants.AboutWindowStartLocation = AboutWindowStartLocation.CLICK_ICON;
            VersionCheckTask.Instance().ShowAboutWindow(0);
            // Passes whatever StartUpdateWindowStartLocation was last set to, not a fixed
            // CLICK_ICON.
            PipeInterfaces.Instances().ShowUpdateWindow(null, Constants.StartUpdateWindowStartLocation, 0);
            mainPopup.IsOpen = false;
        }

        private void BtnFeedback_Click(object sender, RoutedEventArgs e)
        {
            // Starts a feedback log upload tagged as a login issue; the menu is left open.
            LogUpLoadTask.Main.StartUploadLog((int)LogUploadSendType.FEEDBACK, (int)LogUploadIssueType.LoginIssue);
        }
        private void BtnSetting_Click(object sender, RoutedEventArgs e)
        {
            mainPopup.IsOpen = false;
            // Reuses a settings window stored under "SetWindow" when one exists, otherwise creates
            // a new one.
            Window w = GlobalConfig.GetParams("SetWindow", null) as Window;
            if (w == null)
            {
                w = new SettingsWindow();
            }
            w.Show();
        }

        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            // Exit marks the QR code as closed by the user and hides the tray icon and window;
            // nothing here ends the process.
            viewModel.IsUserCloseQrCode = true;
            viewModel.IsUserOpenQrCode = false;
            NotifyIconSet.Visible = false;
            Hide();
        }

        #endregion
    }
}
