/*
 * Runs a phone-number login form, with a password path and a verification-code path, which sits
 * beside the QR-code window held in ViewModel.OpenResourceQrCodeWindow. Its MainViewModel is taken
 * from the open MainWindow's DataContext, unless one was already set, and the shared
 * LoginViewModel is read from it on first use, so both login windows act on the same state. The
 * login and code buttons call LoginViewModel methods. Register and forgot-password send
 * SendWhiteCloseResource through PipeInterfaces and then, 300 ms later, show and center
 * MainWindow, with the page chosen through CurControl. A quick click on the image switches back to
 * the QR-code window.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Login.ViewModels;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.UserControls;
using Com.Zenvelin.Utils;
using log4net;
using Window = System.Windows.Window;

namespace Com.Zenvelin.Login
{
    /// <summary>
    /// 开发资源锁的登录窗口
    /// </summary>
    public partial class OpenResourceLoginWindow : Window
    {
        /// <summary>
        /// Caches the cast of DataContext on first access. Once it is non-null it is kept, even if
        /// DataContext later changes.
        /// </summary>
        private MainViewModel viewModel = null;

        private LoginViewModel loginView = null;

        public LoginViewModel LoginView
        {
            get
            {
                // Read on first use and kept afterwards. This needs ViewModel to be non-null at
                // that point.
                if (loginView == null)
                {
                    loginView = this.ViewModel.LoginViewModel;
                }
                return loginView; ;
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

        /// <summary>
        /// Holds the last nonzero handle passed to SetOwner.
        /// </summary>
        IntPtr hwnd = IntPtr.Zero;

        /// <summary>
        /// 点击Key的时间
        /// </summary>
        private DateTime codeClickTime = DateTime.Now;


        public OpenResourceLoginWindow()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so a DataContext already set in XAML or by the
            // creator is kept.
            SetDataContext();
            DpiUtil.UpdateWindowSize(this);
            this.Loaded += OpenResourceLoginWindow_Loaded;
            this.IsVisibleChanged += OpenResourceLoginWindow_IsVisibleChanged;
        }

      
        private void OpenResourceLoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded because the HwndSource, and so the native handle that HideOnAltTab
            // needs, only exists once the window has been created.
            WindowUtil.HideOnAltTab((PresentationSource.FromVisual(this) as HwndSource).Handle);
            this.Opacity = 1;
            this.LoginView.IsEnableViewbox = true;
            this.LoginView.IsOpenResourceCodeSelect = true;
        }

        private void OpenResourceLoginWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is a boxed bool. Each time the window becomes visible the password box is
            // emptied, so a reopened form never shows an earlier password.
            if (e.NewValue.Equals(true))
            {
                password.Password = "";
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Brings the QR-code window forward through its native Handle before this window
            // hides.
            NativeMethods.SetForegroundWindow(ViewModel.OpenResourceQrCodeWindow.Handle);
            this.Hide();
        }


        private void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            LoginView.BeginLogin();
        }

        private void BtnRegister_Click(object sender, RoutedEventArgs e)
        {
            ShowMainWindow();
            // The page is set at once, while MainWindow only appears after the 300 ms delay in
            // ShowMainWindow, so the page is already chosen when it shows.
            ViewModel.CurControl = 2;
        }

        private void Img_MouseDown(object sender, MouseButtonEventArgs e)
        {
            codeClickTime = DateTime.Now;
        }

        private void Img_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The press time is stored in Img_MouseDown. A release 120 ms after the press passes
            // this check, while a release after 350 ms gives 350 > 300 and is ignored as a long
            // press.
            if ((DateTime.Now - codeClickTime).TotalMilliseconds > 300)
            {
                //如果鼠标按下的时间大于300ms，则取消点击
                return;
            }
            this.Hide();
            ViewModel.OpenResourceQrCodeWindow.Show();
            ViewModel.OpenResourceQrCodeWindow.Activate();
        }


        private void TxtPhone_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is never typed into the phone box. If text in the editable part is selected,
            // that selection is deleted and the key is then marked handled.
            if (e.Key == Key.Space)
            {
                TextBox tb;
                if (this.txtPhone.TryFindChild("PART_EditableTextBox", out tb))
                {
                    if (tb.SelectedText.Length > 0)
                        tb.SelectedText = "";
                }

                e.Handled = true;
            }
        }

        private void TxtPhone_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typing marks the entry as manual input and drops any selected history item. Each
            // character that RegularUtil.IsNumber rejects is blocked by setting Handled.
            LoginView.IsInput = true;
            txtPhone.SelectedIndex = -1;
            e.Handled = !RegularUtil.IsNumber(e.Text);
        }


        private void TxtPhone_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing a saved entry (index not -1) turns off manual input and clears the
            // password. The -1 set while typing also raises this event, but it is skipped here.
            if (txtPhone.SelectedIndex != -1)
            {
                LoginView.IsInput = false;
                password.Password = ""; ;
            }
        }

        private void TxtLoginPhone_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Same Space handling as the password-login phone box, applied to the code-login phone
            // box.
            if (e.Key == Key.Space)
            {
                TextBox tb;
                if (this.txtLoginPhone.TryFindChild("PART_EditableTextBox", out tb))
                {
                    if (tb.SelectedText.Length > 0)
                        tb.SelectedText = "";
                }

                e.Handled = true;
            }
        }

        private void TxtLoginPhone_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            LoginView.IsInput = true;
            txtLoginPhone.SelectedIndex = -1;
            e.Handled = !RegularUtil.IsNumber(e.Text);
        }


        private void TxtLoginPhone_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Unlike the password-login phone box, choosing an entry here leaves the other fields
            // untouched.
            if (txtLoginPhone.SelectedIndex != -1)
            {
                LoginView.IsInput = false;
            }
        }

        private void TxtCodeChanged(object sender, TextChangedEventArgs e)
        {
            // TextChanged can fire while the XAML is still loading. Until the window is loaded,
            // the text is not pushed into the view model.
            if (!this.IsLoaded) return;
            LoginView.Code = txtCode.Text;
        }

        private void BtnCodeLogin_Click(object sender, RoutedEventArgs e)
        {
            LoginView.BeginCodeLogin();
        }

        private void BtnForgetPwd_Click(object sender, RoutedEventArgs e)
        {
            ShowMainWindow();
            ViewModel.CurControl = 3;
            // Copies the typed phone number into the forgot-password page so that it opens already
            // filled in.
            ViewModel.PasswordView.Phone = LoginView.Phone;
        }

        private void PasswordLoaded(object sender, RoutedEventArgs e)
        {
            // Flushes pending dispatcher work so the password control's template is applied before
            // PART_PasswordShower is looked up. After that, showing this text box moves focus onto
            // it, and hiding it moves focus back to the PasswordBox.
            DispatcherHelper.DoEvents();
            var passwordTextBox = this.password.Template.FindName("PART_PasswordShower", this.password) as TextBox;
            if (passwordTextBox != null)
            {
                passwordTextBox.IsVisibleChanged += (s, te) =>
                {
                    PwdFocusTextBox(Equals(te.NewValue, true));
                };
            }
        }


        private void Pwbox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Writes the element that lost focus and the newly focused element to the console.
            Console.WriteLine(e.OriginalSource?.ToString() + " - " + Keyboard.FocusedElement?.ToString());
        }

        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password is not a dependency property, so each change is copied by hand
            // into LoginView.Password and the attached PasswordText. Any earlier error message is
            // cleared at the same time.
            this.LoginView.ErrorMsg = string.Empty;
            this.LoginView.Password = password.Password;
            ControlAttachProperty.SetPasswordText(password, password.Password);
        }


        private void txtLoginPhone_LostFocus(object sender, RoutedEventArgs e)
        {
            // The tip appears only when the field loses focus holding a value that IsPhone
            // rejects. GotFocus hides it again.
            if (!LoginView.IsPhone)
            {
                phoneTips.Visibility = Visibility.Visible;

            }
        }

        private void txtLoginPhone_GotFocus(object sender, RoutedEventArgs e)
        {
            phoneTips.Visibility = Visibility.Hidden;
        }


        private void PwdFocusTextBox(bool foucusText)
        {
            // Sleeps for 1 ms on the calling thread, then defers the focus change with BeginInvoke
            // so it runs after the current visibility change has finished.
            Thread.Sleep(1);

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (foucusText)
                {
                    var tb = this.password.Template.FindName("PART_PasswordShower", this.password) as TextBox;
                    if (tb == null)
                        return;
                    tb.Focus();

                    // Puts the caret after the last character of the visible text.
                    tb.SelectionStart = this.password.Password.Length;
                }
                else
                {
                    password.Focus();
                    // PasswordBox has no public selection API, so its non-public Select(start,
                    // length) is called by reflection. For the password "abc" this is Select(3,
                    // 0), which places the caret at the end.
                    password.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(password, new object[] { password.Password.Length, 0 });
                }
            }));
        }

        private void SetOwner(Window window, int handle)
        {
            // A null window or a zero handle leaves the owner unchanged. Otherwise the handle is
            // stored and applied, and Owner is checked afterwards only to log the result.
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


        private void ShowMainWindow()
        {
            // Sends SendWhiteCloseResource with all-false and zero arguments, then waits 300 ms.
            // The continuation runs on a pool thread, so the window work is marshaled to the
            // dispatcher.
            PipeInterfaces.Instances().SendWhiteCloseResource(false, 0, false, 0, 0, false);
            Task.Delay(300).ContinueWith(t =>
            {
                App.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Each open MainWindow is shown, restored and centered on the primary screen.
                    // For example, a screen 1920 wide and a window 800 wide give Left = (1920 -
                    // 800) / 2 = 560.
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

        private void SetDataContext()
        {
            // Does nothing if a DataContext is already set. If more than one MainWindow is open,
            // the last one in the window list wins.
            if (DataContext != null) return;
            foreach (Window loginWindow in Application.Current.Windows)
            {
                if (loginWindow is MainWindow)
                {
                    DataContext = loginWindow.DataContext;
                }
            }
        }

        private void BtnCode_Click(object sender, RoutedEventArgs e)
        {
            LoginView.GetCode();
        }
    }
}
