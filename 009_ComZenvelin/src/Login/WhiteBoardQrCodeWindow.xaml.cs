/*
 * A borderless QR-code login panel placed next to a target point (TargetX/TargetY, scaled by
 * DpiUtil) and owned by an outside window whose handle arrives through Handle. It shares the main
 * window's MainViewModel as DataContext, and becoming visible restarts QR scanning, but only after
 * Init has run its Show/Hide pass and set IsInit. Losing focus, through this window or the lazily
 * created login window, reports the hide over the named pipe with the owner handle and handwriting
 * state. A login event carrying a token brings the owner window back to the foreground.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.ViewModels;
using Com.Zenvelin.Utils;
using log4net;
using Com.Zenvelin.Login.Events;

namespace Com.Zenvelin.Login
{
    public partial class WhiteBoardQrCodeWindow : Window
    {
        private MainViewModel viewModel;
        /// <summary>
        /// The cast is retried on every access until DataContext is a MainViewModel, because a null
        /// result is never cached.
        /// </summary>
        private MainViewModel ViewModel => viewModel ?? (viewModel = this.DataContext as MainViewModel);

        private double targetX;
        public double TargetX
        {
            get => targetX;
            set
            {
                targetX = value;
                // Example: targetX 100 at scale 1.5 gives Left 109.
                this.Left = targetX + 6 * DpiUtil.ScalSize.Width;
            }
        }
        private double targetY;
        public double TargetY
        {
            get => targetY;
            set
            {
                targetY = value;
                // The 418 offset matches the full-height layout; the WhiteboardType setter
                // recomputes Top with 369 for the handwriting layout.
                this.Top = targetY - 418 * DpiUtil.ScalSize.Height;
                log.Debug("WhiteBoardQrCodeWindow Top: " + this.Top.ToString());
            }
        }

        private WhiteboardType whiteboardType;
        public WhiteboardType WhiteboardType
        {
            get => whiteboardType;
            set
            {
                whiteboardType = value;
                // The handwriting layout drops the 49-unit row2 and hides bdRect (408 - 49 = 359).
                // Both layouts put Top 10 units above height; at scale 1.25 the height is 448.75
                // and Top is targetY - 461.25.
                if (value == WhiteboardType.HandWriting)
                {
                    this.row2.Height = new GridLength(0);
                    this.bdRect.Visibility = Visibility.Hidden;
                    GridHead.Height = 359;
                    this.Height = 359 * DpiUtil.ScalSize.Height;
                    Top = targetY - 369 * DpiUtil.ScalSize.Height;
                }
                else
                {
                    this.row2.Height = new GridLength(49);
                    this.bdRect.Visibility = Visibility.Visible;
                    GridHead.Height = 408;
                    this.Height = 408 * DpiUtil.ScalSize.Height;
                    Top = targetY - 418 * DpiUtil.ScalSize.Height;
                }
            }
        }

        private int handle;
        public int Handle
        {
            get => handle;
            set
            {
                handle = value;
                // Setting the handle at once tries to make that window the owner; Loaded applies
                // it again.
                SetOwner(this, handle);
            }
        }

        private bool handWriteStatus;
        public bool HandWriteStatus
        {
            get => handWriteStatus;
            set
            {
                // The toggle button is only written when the value actually changes.
                if (handWriteStatus != value)
                {
                    handWriteStatus = value;
                    tbMultiHandWrite.IsChecked = value;
                }
            }
        }

        private readonly log4net.ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private WhiteBoradLoginWindow loginWindow;
        public WhiteBoradLoginWindow LoginWindow
        {
            get
            {
                // The login window is built once on first access, shares this DataContext, reports
                // a hide when deactivated and refocuses the owner on HideEvent.
                if (loginWindow == null)
                {
                    loginWindow = new WhiteBoradLoginWindow();
                    loginWindow.DataContext = this.DataContext;
                    loginWindow.Deactivated += LoginWindow_Deactivated;
                    loginWindow.HideEvent += HideEventHandler;
                }
                return loginWindow;
            }
        }

        /// <summary>
        /// Reads the field first so the check itself never creates the login window through the
        /// getter.
        /// </summary>
        private bool IsLoginWindowVisible => loginWindow != null && LoginWindow.IsVisible;

        private bool isInit;
        /// <summary>
        /// 是否已经初始化
        /// </summary>
        public bool IsInit
        {
            get => isInit;
            set => isInit = value; 
        }

        private IntPtr hwnd = IntPtr.Zero;
        public WhiteBoardQrCodeWindow()
        {
            InitializeComponent();
            // Application.Current.MainWindow must already exist when this window is constructed.
            this.DataContext = Application.Current.MainWindow.DataContext;
            DpiUtil.UpdateWindowSize(this);

            Loaded += WhiteBoardQrCodeWindow_Loaded;
            IsVisibleChanged += WhiteBoardQrCodeWindow_IsVisibleChanged;
            Deactivated += QrCodeWindow_Deactivated;
            EventCore.EventBus.GetInstance().Register<LoginEventData>(LoginEventHandler);

        }

        /// <summary>
        /// 由其他地方使用WhiteBoradQrCode，在显示后立即隐藏
        /// <para>解决freeze问题</para>
        /// </summary>
        public void Init()
        {
            // IsInit stays false during Show/Hide so the visibility handler returns early and no
            // scan starts.
            IsInit = false;
            Show();
            Hide();
            IsInit = true;
        }

        public bool IsShowed()
        {
            return loginWindow != null && LoginWindow.IsVisible;
        }

        /// <summary>
        /// 仅隐藏二维码和账户窗口
        /// <para>而不发送关闭事件</para>
        /// </summary>
        public void HideWindow()
        {
            // Only one window is hidden: if this one is visible, a visible login window stays
            // open.
            if (IsVisible)
            {
                Hide();
            }
            else if (IsLoginWindowVisible)
            {
                LoginWindow.Hide();
            }
        }

        private void WhiteBoardQrCodeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Hides the window from Alt+Tab using its HWND, re-applies the owner and takes focus.
            WindowUtil.HideOnAltTab((PresentationSource.FromVisual(this as Visual) as HwndSource).Handle);
            SetOwner(this, Handle);
            Activate();
        }

        private void WhiteBoardQrCodeWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsInit)
            {
                return;
            }
            // Setting false before true makes the flag change every time, so code reacting to it
            // becoming true runs again even if it was already true.
            if (e.NewValue.Equals(true))
            {
                ViewModel.LoginViewModel.NeedManualRefresh = false;
                ViewModel.LoginViewModel.ScaningQrCode = false;
                ViewModel.LoginViewModel.ScaningQrCode = true;
            }
            else
            {
                // Scanning stops only when neither the QR view nor the main window is showing; the
                // help popup is always closed.
                if (!ViewModel.IsShowQrCode && !ViewModel.IsMainWindowShowed)
                {
                    ViewModel.LoginViewModel.ScaningQrCode = false;
                }
                PopupHelp.IsOpen = false;
            }
        }

        private void QrCodeWindow_Deactivated(object sender, EventArgs e)
        {
            // When focus moves to the visible login window, no hide is reported.
            if (!IsLoginWindowVisible)
            {
                SendHide();
            }
        }

        private void LoginWindow_Deactivated(object sender, EventArgs e)
        {
            SendHide();
        }

        private void HideEventHandler(object sender, EventArgs e)
        {
            // Brings the owner window given by Handle to the foreground.
            NativeMethods.SetForegroundWindow(Handle); 
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            LogUtil.Log.Info("WhiteBoardQrCodeWindow BtnRefresh_Click 刷新二维码令牌");
            ViewModel.LoginViewModel.NeedManualRefresh = false;
            ViewModel.LoginViewModel.ScaningQrCode = false;
            ViewModel.LoginViewModel.ScaningQrCode = true;
        }

        /// <summary>
        /// 手机账号  -> 账户窗口
        /// </summary>
        private void BtnAccount_Click(object sender, RoutedEventArgs e)
        {
            // Shows the main window, switches it to password login, then hides this panel.
            ShowMainWindow();
            ViewModel.CurControl = (int)ViewControlMenu.LoginByPassword;
            Hide();
        }

        /// <summary>
        /// 点击返回扫码
        /// </summary>
        private void BtnReturnScan_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.LoginViewModel.ScaningQrCode = false;
            ViewModel.LoginViewModel.ScaningQrCode = true;
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            this.PopupHelp.IsOpen = !this.PopupHelp.IsOpen;
        }

        private void BtnCloseHelp_Click(object sender, RoutedEventArgs e)
        {
            this.PopupHelp.IsOpen = false;
        }

        private void OpenCloud_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            SendOpenResource(true);
        }

        private void ShowMainWindow()
        {
            // Centres each MainWindow on the primary screen; a 1920-wide screen and an 800-wide
            // window give Left 560.
            foreach (Window window in Application.Current.Windows)
            {
                if (window is MainWindow)
                {
                    window.Show();
                    window.WindowState = WindowState.Normal;
                    window.Opacity = 1;
                    window.Left = (SystemParameters.PrimaryScreenWidth - window.Width) / 2;
                    window.Top = (SystemParameters.PrimaryScreenHeight - window.Height) / 2;
                    window.Activate();
                }
            }
        }

        private void SendOpenResource(bool isOpen)
        {
            // True only for the IndependentCloud and CourseCloud types.
            var cloudType = WhiteboardType == WhiteboardType.IndependentCloud || WhiteboardType == WhiteboardType.CourseCloud;
            //增加埋点数据
            if (isOpen) 
            {
                GernerMethod.SendDotModel(Com.Zenvelin.Dot.DotOperaType.WhiteboardCloud);
            }
            // Sends the stored target coordinates, not this window's Left/Top.
            NamedPipe.PipeInterfaces.Instances().SendWhiteOpenResource(isOpen, Handle, HandWriteStatus, targetX, targetY, cloudType);
        }

        private void SetOwner(Window window, int handle)
        {
            if (window == null)
            {
                return;
            }
            var ptr = new IntPtr(handle);
            // A zero handle is ignored, so the previous hwnd and owner remain.
            if (ptr != IntPtr.Zero)
            {
                this.hwnd = ptr;
                WindowUtil.SetOwnerHandle(window, ptr);
                // An Owner that is still null after the call is logged as a failure.
                if (window.Owner == null)
                {
                    log.Info($"WhiteBoradQrCodeWindow SetOwner is Failed");
                }
                else 
                {
                    log.Info($"WhiteBoradQrCodeWindow SetOwner is Succus and CurOwner Handle is {handle}");
                }
            }
        }

        private void SendHide()
        {
            NamedPipe.PipeInterfaces.Instances().SendWhiteLoginHided(Handle, HandWriteStatus);
          
        }

        /// <summary>
        /// 登录事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventData"></param>
        private void LoginEventHandler(object sender, EventCore.IEventData eventData)
        {
            // Other event types are ignored; a non-empty token turns off input and refocuses the
            // owner window.
            if (!(eventData is LoginEventData loginEvent))
            {
                return;
            }
            if (!loginEvent.Token.IsEmpty())
            {
                ViewModel.LoginViewModel.IsInput = false;
                //展台登录成功后，需要隐藏账户界面
                HideEventHandler(null, null);
            }
        }
      
    }
}
