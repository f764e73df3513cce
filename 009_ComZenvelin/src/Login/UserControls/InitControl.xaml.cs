/*
 * Login startup view. On load it either shows a choice panel for PC or screen mode, when
 * GlobalConfig.IsScreen is unset, or starts CheckLogin. CheckLogin first tries a refresh-token
 * login, then an automatic login; each starts a Task whose continuation logs the outcome and ends
 * in MiniMized, and MiniMized runs at once when neither task starts. MiniMized chooses the next
 * view in MainViewModel, minimizes the window when already logged in, and then either hides the
 * window and listens for a whiteboard on the screen side, or shows the tray icon on the PC side.
 */
using log4net;
using System.Reflection;
using Com.Zenvelin.Component;
using System;
using System.Windows;
using System.Windows.Controls;
using Com.Zenvelin.Constant;
using System.Threading.Tasks;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Login.ViewModels;
using System.Threading;
using Com.Zenvelin.Login.Tasks;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.NamedPipe;
using System.Windows.Input;
using Com.Zenvelin.Login.Utils;

namespace Com.Zenvelin.Login.UserControls
{
    /// <summary>
    /// InitControl.xaml 的交互逻辑
    /// </summary>
    public partial class InitControl : UserControl
    {
        private readonly ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private MainViewModel viewModel;
        /// <summary>
        /// Caches DataContext on the first read that finds a MainViewModel; a null DataContext is
        /// retried on the next read, and a later DataContext change is not picked up.
        /// </summary>
        public MainViewModel ViewModel {
            get
            {
                if (this.viewModel == null)
                {
                    viewModel = this.DataContext as MainViewModel;
                }
                return this.viewModel;
            }
        }

        /// <summary>
        /// 投屏方式选择哪个画面
        /// </summary>
        private object tag = "";

        public InitControl()
        {
            this.InitializeComponent();
            // Login work waits for Loaded so that the configuration is read before the mode is
            // decided.
            this.Loaded += InitControl_Loaded;

        }

        #region 登录功能
        /// <summary>
        /// 检查登录
        /// </summary>
        public void CheckLogin(int windowType = 0)
        {
            // An exception from either attempt is swallowed and falls through to MiniMized.
            try
            {
                // A started refresh task owns the rest of the flow, since AgainLoginEnd calls
                // MiniMized itself.
                if (AgainLogin(windowType))
                {
                    return;
                }

                if (AutoLogin())
                {
                    return;
                }
            }
            catch
            { }
            // Reached when no login task was started or an exception occurred.
            MiniMized();
        }

        private bool AutoLogin()
        {
            Task<AccessToken> result = LoginTask.Instance().AutoLogin();
            // A null task means automatic login could not start; the view model's ErrorMsg is
            // logged instead.
            if (result != null)
            {
                // The continuation may run off the UI thread, which is why MiniMized checks its
                // thread first.
                result.ContinueWith(AutoLoginEnd);
                return true;
            }

            this.log.Error(string.Format("自动登录获取token失败，失败原因：{0}", this.ViewModel.ErrorMsg));
            return false;
        }

        private bool AgainLogin(int windowType = 0)
        {
            // With no stored token there is nothing to refresh, so the automatic login is tried
            // next.
            if (this.ViewModel.TokenModel.IsEmpty())
            {
                return false;
            }

            string refreshToken = this.ViewModel.TokenModel.RefreshToken;
            Task<AccessToken> result = LoginTask.Instance().AsyncRefleshToken(refreshToken, windowType);
            if (result != null)
            {
                result.ContinueWith(AgainLoginEnd);
                return true;
            }
            this.log.Error(string.Format("自动登录获取token失败，失败原因：{0}", this.ViewModel.ErrorMsg));
            return false;
        }
        #endregion

        private void MiniMized()
        {
            // Without a running application there is no window to change.
            if (Application.Current == null)
                return;

            // Continuations arrive here from task threads, so the method re-runs itself
            // synchronously on the UI thread.
            if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.Invoke(this.MiniMized);
                return;
            }

            // IsScreen is a nullable bool, so both null and false take the PC branch, which also
            // stores the choice in RegisterMemory.
            if (GlobalConfig.IsScreen == true)
            {
                ViewModel.CurControl = Login.Operate.OnlineSelect;
            }
            else
            {
                ViewModel.RegisterMemory = Login.Operate.OnlineSelect;
                ViewModel.CurControl = ViewModel.RegisterMemory;
            }

            // A logged-in user overrides the view chosen above.
            if (ViewModel.IsLogin)
            {
                ViewModel.CurControl = Login.Operate.ScreencastAndDotInit;
                //主页面直接最小化
                Window.GetWindow(this).WindowState = WindowState.Minimized;
            }
            if (GlobalConfig.IsScreen == true)
            {
                ViewModel.OwnerWindow.Hide();
                //屏幕端 点击用户名登录页面 开始侦听PC端白板
                ViewModel.DetectWhiteboard();
            }
            else
            {
                // The viewModel field is already filled here, because the ViewModel reads above
                // populated it.
                if (!viewModel.IsNoShowQrCode)
                {
                    log.Debug("MiniMized：托盘图标显示");
                    (this.ViewModel.OwnerWindow as MainWindow).NotifyIconSet.Visible = true;
                }
            }
        }


        private void ChoiceCheck(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if (rb != null)
            {
                this.tag = rb.Tag;
                // OK stays disabled until a mode has been picked.
                btnOK.IsEnabled = true;
            }
        }

        private void ChoiceMouseDown(object sender, MouseButtonEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if (rb != null)
            {
                // Pressing the mouse anywhere on the button checks it, which then raises
                // ChoiceCheck.
                rb.IsChecked = true;
            }
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Only a tag equal to the string "1" selects screen mode; any other tag, including the
            // initial empty string, selects PC mode.
            GlobalConfig.IsScreen = Equals(this.tag, "1");
            // The new mode is sent over the named-pipe interface before login starts.
            PipeInterfaces.Instances().SendIsScreenSwitch();
            CheckLogin();
            if (GlobalConfig.IsScreen == false)
            {
                TipWindow.Show(SR.GetString("Login.Choice.PC"), this, 3, true);
            }
            else
            {
                TipWindow.Show(SR.GetString("Login.Choice.Screen"), this, 3, true);
                // A shortcut is created only when screen mode is chosen.
                UtilsTools.CreateShortcut(true);
            }

        }

        /// <summary>
        /// 控件的载入事件(优化控件载入时间，避免未读取配置前载入)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InitControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null IsScreen means no mode has been chosen yet, so the choice panel is shown
                // and the tray icon hidden.
                if (GlobalConfig.IsScreen == null)
                {
                    this.choice.Visibility = Visibility.Visible;
                    (this.ViewModel.OwnerWindow as MainWindow).NotifyIconSet.Visible = false;
                }
                else
                {
                    if (GlobalConfig.IsScreen == true)
                    {
                        // Screen mode keeps the window hidden and drops the stored token model
                        // before login is checked.
                        ViewModel.NeedToShowWindow = false;
                        ViewModel.TokenModel = null;
                    }

                    // The owner window's WindowType is passed on to the refresh-token request.
                    this.CheckLogin((this.ViewModel.OwnerWindow as MainWindow).WindowType);
                }
            }
            catch (Exception ex)
            {
                this.log.Error("InitControl_Loaded", ex);
            }
        }

        /// <summary>
        /// 自动登录后的处理
        /// </summary>
        /// <param name="obj"></param>
        private void AutoLoginEnd(Task<AccessToken> obj)
        {
            // A faulted task and a null token are both logged as failures, and MiniMized runs in
            // every case.
            if (obj.IsCompleted && !obj.IsFaulted)
            {
                if (obj.Result != null)
                {
                    log.Info("自动登录获取token成功");
                }
                else
                {
                    log.Error("obj.IsCompleted自动登录获取token失败：" + obj.Result);
                }
            }
            else
            {
                log.Error("obj.IsNotCompleted自动登录获取token失败：" + obj.Exception);
            }
            this.MiniMized();
        }

        /// <summary>
        /// 再次登录
        /// </summary>
        /// <param name="obj"></param>
        private void AgainLoginEnd(Task<AccessToken> obj)
        {
            if (!obj.IsCompleted)
                return;
            // A cancelled or faulted task, or a null token, takes the failure branch.
            if (obj.Status == TaskStatus.RanToCompletion && obj.Result != null)
            {
                log.Info("自动登录获取token成功");
            }
            else
            {
                //再登录不成功。清空token。可以走token为空的场景
                this.ViewModel.TokenModel.Token = null;
                // Notifying IsLogin makes bindings re-read the login state after the token was
                // cleared.
                this.ViewModel.SetPropretyChanged(this.ViewModel, "IsLogin");
                // A started automatic login ends in AutoLoginEnd, which calls MiniMized, so
                // returning here avoids running it twice.
                if (this.AutoLogin())
                {
                    return;
                }
            }

            this.MiniMized();
        }
    }
}
