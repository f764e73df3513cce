/*
 * Shows the QR-code login panel as a window owned by the native window whose handle is passed in
 * through Handle. On first need it creates the phone login window, which shares its DataContext
 * and owner. Init shows and then hides the window once with IsInit false, so the window is created
 * while the visibility handler returns early for that pass. Afterwards, becoming visible without a
 * QR image, or pressing refresh, toggles ScaningQrCode from false to true to start a scan. While
 * loaded, the window listens on the EventBus for LoginEventData, and a quick click on the image
 * swaps it for the phone login window at the same position.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Login.Events;
using Com.Zenvelin.Login.ViewModels;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.UserControls;
using Com.Zenvelin.Utils;
using EventCore;
using log4net;
using Window = System.Windows.Window;

namespace Com.Zenvelin.Login
{
    /// <summary>
    /// 开发资源锁的登录窗口
    /// </summary>
    public partial class OpenResourceQrCodeWindow : Window
    {
        private MainViewModel viewModel = null;

        private LoginViewModel loginView = null;

        /// <summary>
        /// Created on the first read of LoginWindow. IsLoginWindowExist tells whether that has
        /// happened without creating the window.
        /// </summary>
        private OpenResourceLoginWindow loginWindow;

        public LoginViewModel LoginView
        {
            get
            {
                if (loginView == null)
                {
                    loginView = this.ViewModel.LoginViewModel;
                }
                return loginView;
            }
        }

        public bool IsLoginWindowExist
        {
            get
            {
                return (loginWindow != null);
            }
        }

        public OpenResourceLoginWindow LoginWindow
        { 
            get
            {
                if (loginWindow == null)
                {
                    // The new window gets this DataContext, so its own SetDataContext skips the
                    // MainWindow search, and it is kept off the taskbar. It is owned by the
                    // current Handle, and a Handle of 0 at this moment leaves it without an owner.
                    loginWindow = new OpenResourceLoginWindow()
                    {
                        DataContext = this.DataContext,
                        ShowInTaskbar = false
                    };

                    SetOwner(loginWindow, this.Handle);
                    // Registers the new window on the shared LoginViewModel.
                    this.ViewModel.LoginViewModel.LoginWindow = loginWindow;
                }
                return loginWindow; ;
            }
        }

        private readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private MainViewModel ViewModel
        {
            get
            {
                if (viewModel == null)
                {
                    viewModel = this.DataContext as MainViewModel;

                }
                return viewModel;
            }
        }

        private int handle;

        public int Handle
        {
            set
            {
                // Setting Handle makes this window owned by that native window straight away. A
                // value of 0 is stored but changes no owner.
                this.handle = value;
                SetOwner(this, this.handle);
            }
            get
            {
                return this.handle;
            }
        }

        private int pHandle;

        public int Phandle
        {
            set
            {
                // Only stored here. The Deactivated handler brings this window forward after the
                // Handle window.
                this.pHandle = value;
            }
            get
            {
                return this.pHandle;
            }
        }

        IntPtr hwnd = IntPtr.Zero;

        /// <summary>
        /// 点击键盘的时间
        /// </summary>
        private DateTime keyboardClickTime = DateTime.Now;


        public bool IsInit { get; set; }

        public OpenResourceQrCodeWindow()
        {
            InitializeComponent();
            SetDataContext();
            DpiUtil.UpdateWindowSize(this);
            this.Loaded += OpenResourceQrCodeWindow_Loaded;
            this.Unloaded += OpenResourceQrCodeWindow_Unloaded;
            this.IsVisibleChanged += OpenResourceQrCodeWindow_IsVisibleChanged;
        }

        public void Init()
        {
            // IsInit stays false across Show and Hide, so
            // OpenResourceQrCodeWindow_IsVisibleChanged returns early and does not start a QR scan
            // during this setup.
            IsInit = false;
            this.Show();
            this.Hide();
            IsInit = true;
        }

        /// <summary>
        /// 在此窗口显示的情况下，打开新窗口，此二维码窗口的Owner还是主窗口，在Owner的Z-Order仍然会在新窗口下方
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenResourceLoginWindow_Deactivated(object sender, EventArgs e)
        {
            // Brings the Handle window and then the Phandle window forward before hiding the phone
            // login window.
            NativeMethods.SetForegroundWindow(Handle);
            NativeMethods.SetForegroundWindow(Phandle);
            this.LoginWindow.Hide();
        }

        private void HideEventHandler(object sender, EventArgs e)
        {
            NativeMethods.SetForegroundWindow(Handle);
        }

        private void BtnRegister_Click(object sender, RoutedEventArgs e)
        {
            ShowMainWindow();
            ViewModel.CurControl = 2;
        }

        private void OpenResourceQrCodeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Registers on Loaded and unregisters on Unloaded, so the EventBus holds
            // LoginEventHandler only while the window is loaded.
            InitEvent();
            WindowUtil.HideOnAltTab((PresentationSource.FromVisual(this) as HwndSource).Handle);
        }

        private void OpenResourceQrCodeWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            UnInitEvent();
        }

        private void OpenResourceQrCodeWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsInit)
            {
                return;
            }
            // When the window becomes visible with no QR image, a scan starts. Setting
            // ScaningQrCode to false and then to true makes it change even if it was already true.
            if (e.NewValue.Equals(true) && ViewModel.LoginViewModel.QrImage == null)
            {
                ViewModel.LoginViewModel.NeedManualRefresh = false;
                ViewModel.LoginViewModel.ScaningQrCode = false;
                ViewModel.LoginViewModel.ScaningQrCode = true;

            }
            else if (!ViewModel.IsShowQrCode && !ViewModel.IsMainWindowShowed)
            {
                // Reached both on hiding and on showing with an image already present. Scanning
                // stops only when neither IsShowQrCode nor IsMainWindowShowed is set.
                ViewModel.LoginViewModel.ScaningQrCode = false;

            }
        }



        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            LogUtil.Log.Info("OpenResourceQrCodeWindow BtnRefresh_Click 刷新二维码令牌");
            // Unlike the visibility path, this runs whether or not a QR image exists.
            this.ViewModel.LoginViewModel.NeedManualRefresh = false;
            this.ViewModel.LoginViewModel.ScaningQrCode = false;
            this.ViewModel.LoginViewModel.ScaningQrCode = true;
        }

        private void BtnReturnScan_Click(object sender, RoutedEventArgs e)
        {
            // Restarts the scan but, unlike refresh, leaves NeedManualRefresh as it is.
            this.ViewModel.LoginViewModel.ScaningQrCode = false;
            this.ViewModel.LoginViewModel.ScaningQrCode = true;

        }


        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            NativeMethods.SetForegroundWindow(Handle);
            this.Hide();
        }


        private void Img_MouseDown(object sender, MouseButtonEventArgs e)
        {
            keyboardClickTime = DateTime.Now;
        }

        private void Img_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Same 300 ms rule as the phone window: a release 350 ms after the press is treated as
            // a long press and ignored.
            if ((DateTime.Now - keyboardClickTime).TotalMilliseconds > 300)
            {
                //如果鼠标按下的时间大于300ms，则取消点击
                return;
            }
            this.Hide();
            // The first click creates the phone login window through LoginWindow. Copying Left and
            // Top makes the swap look like it happens in place.
            this.LoginWindow.Left = this.Left;
            this.LoginWindow.Top = this.Top;
            this.LoginWindow.Show();
            this.LoginWindow.Activate();
        }

        private void InitEvent()
        {
            EventBus.GetInstance().Register<Events.LoginEventData>(LoginEventHandler);
        }
        private void UnInitEvent()
        {
            EventBus.GetInstance().UnRegister<Events.LoginEventData>(LoginEventHandler);
        }

        private void ShowMainWindow()
        {
            // Same sequence as in the phone login window: send SendWhiteCloseResource, wait 300
            // ms, then show and center each MainWindow on the dispatcher.
            PipeInterfaces.Instances().SendWhiteCloseResource(false, 0, false, 0, 0, false);
            Task.Delay(300).ContinueWith(t =>
            {
                App.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (Window loginWindow in Application.Current.Windows)
                    {
                        if (loginWindow is MainWindow)
                        {
                            loginWindow.Show();
                            loginWindow.WindowState = WindowState.Normal;
                            loginWindow.Opacity = 1;
                            loginWindow.Left = (SystemParameters.PrimaryScreenWidth - loginWindow.Width) / 2;
                            loginWindow.Top = (SystemParameters.PrimaryScreenHeight - loginWindow.Height) / 2;
                            loginWindow.Activate();
                        }
                    }
                }));
            });
        }

        private void SetOwner(Window window, int handle)
        {
            // A null window or a zero handle leaves the owner unchanged. Owner is checked after
            // WindowUtil.SetOwnerHandle only to log success or failure.
            if (window == null) return;
            IntPtr hc = (IntPtr)handle;

            if (hc != IntPtr.Zero)
            {
                hwnd = (IntPtr)handle;
                WindowUtil.SetOwnerHandle(window, hwnd);
                if (window.Owner == null)
                {
                    log.Info(string.Format("OpenResourceWindow SetOwner is Failed"));
                    return;
                }
                log.Info(string.Format("OpenResourceWindow SetOwner is Succus and CurOwner Handle is {0}", handle));
            }
        }


        private void LoginEventHandler(object sender, IEventData eventData)
        {
            var data = eventData as LoginEventData;
            // Events that are not LoginEventData, or that carry an empty Token, change nothing. A
            // non-empty token turns manual input off.
            if (data == null) return;

            if (!data.Token.IsEmpty())
            {
                ViewModel.LoginViewModel.IsInput = false;

            }
        }

        private void SetDataContext()
        {
            // Runs only when no DataContext was set. If more than one MainWindow is open, the last
            // one listed wins.
            if (DataContext != null) return;
            foreach (Window loginWindow in Application.Current.Windows)
            {
                if (loginWindow is MainWindow)
                {
                    DataContext = loginWindow.DataContext;
                }
            }
        }
    }
}
