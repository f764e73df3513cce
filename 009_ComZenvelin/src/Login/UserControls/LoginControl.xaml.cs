/*
 * Code-behind for the login view. It offers phone-and-password login and QR-code login through the
 * LoginViewModel, which it takes from the parent MainViewModel on Loaded. QR scanning is restarted
 * by setting ScaningQrCode to false and then true, so the flag goes through a transition even when
 * it was already true. The checkbox, refresh, return-scan, Loaded and visibility handlers all
 * repeat this pattern. Showing the control starts scanning unless WaitForHide is set, and hiding
 * it stops scanning unless the QR popup is showing. The phone combo box accepts only numeric input
 * and no spaces. A show-password template part drives focus and caret placement through
 * PwdFocusTextBox.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Login.ViewModels;
using Com.Zenvelin.UserControls;
using Com.Zenvelin.Utils;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Com.Zenvelin.Login.UserControls
{
    /// <summary>
    /// Interaction logic for LoginControl.xaml
    /// </summary>
    public partial class LoginControl : UserControl
    {
        private ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Null until LoginControl_Loaded assigns it. Every handler that uses it assumes Loaded has
        /// already run.
        /// </summary>
        public LoginViewModel LoginView;
        private MainViewModel mainViewModel;
        private MainViewModel ViewModel
        {
            get
            {
                if (this.mainViewModel == null)
                {
                    mainViewModel = this.DataContext as MainViewModel;
                }
                return mainViewModel;
            }
        }

        public List<string> Phones { get; set; }
        public LoginControl()
        {
            this.InitializeComponent();
            this.Loaded += LoginControl_Loaded;
        }

        private void QrCodeChecked(object sender, RoutedEventArgs e)
        {
            if (this.IsLoaded)
            {
                // IsChecked is bool?, so comparing it to true treats null as unchecked.
                if (this.loginByQrCode.IsChecked == true)
                {
                    log.Debug("QrCodeChecked");
                    // The manual-refresh state is cleared before scanning is restarted.
                    LoginView.NeedManualRefresh = false;
                    LoginView.ScaningQrCode = false;
                    LoginView.ScaningQrCode = true;

                }
                else
                {
                    LoginView.ScaningQrCode = false;
                }
            }
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            LogUtil.Log.Info($"LoginControl BtnRefresh_Click 刷新二维码令牌");
            LoginView.NeedManualRefresh = false;
            LoginView.ScaningQrCode = false;
            LoginView.ScaningQrCode = true;
        }
        private void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            // BeginLogin reports through its return value. Only a true result clears IsInput.
            bool loginButtonEnable = LoginView.BeginLogin();
            if (loginButtonEnable)
            {
                LoginView.IsInput = false;
            } 
        }

        private void BtnRegisterExecuted(object sender, RoutedEventArgs e)
        {
            // Switches the parent's active view to 2. The forgot-password handler uses 3.
            ViewModel.CurControl = 2;
        }

        private void BtnReturnScan_Click(object sender, RoutedEventArgs e)
        {
            LoginView.QrMessage = "";
            LoginView.ScaningQrCode = false;
            LoginView.ScaningQrCode = true;
        }
        private void BtnForgetPwdClick(object sender, RoutedEventArgs e)
        {
            ViewModel.CurControl = 3;
            // Copies the entered phone into the shared PasswordView, so the reset form starts with
            // the same number.
            ViewModel.PasswordView.Phone = LoginView.Phone;
        }

        private void Pwbox_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Writes focus diagnostics to the console only; no state is changed.
            Console.WriteLine($"{e.OriginalSource?.ToString()} - {Keyboard.FocusedElement?.ToString()}");
        }


        private void PwdFocusTextBox(bool foucusText)
        {
            // Blocks the UI thread for about a millisecond. The focus work is then queued with
            // BeginInvoke, so it runs after the current visibility change has been handled.
            Thread.Sleep(1);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (foucusText)
                {
                    // In show mode, focus moves to the template's PART_PasswordShower TextBox with
                    // the caret at the end. If the template lacks that part, the method returns
                    // without doing anything.
                    TextBox txtPwd = this.password.Template.FindName("PART_PasswordShower", this.password) as TextBox;
                    if (txtPwd == null)
                    {
                        return;
                    }
                    txtPwd.Focus();

                    txtPwd.SelectionStart = password.Password.Length;
                }
                else
                {
                    password.Focus();
                    // PasswordBox exposes no public caret API, so its non-public Select(start,
                    // length) is called through reflection. For the password "abc" this is
                    // Select(3, 0): the caret goes to the end and nothing is selected.
                    MethodInfo selectMethodInfo = password.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic);

                    object[] parameters = new object[2];
                    parameters[0] = password.Password.Length;
                    parameters[1] = 0;

                    selectMethodInfo.Invoke(password, parameters);
                }
            }));
        }

        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            LoginView.ErrorMsg = string.Empty;
            LoginView.Password = password.Password;
            ControlAttachProperty.SetPasswordText(password, password.Password);
        }

        private void TxtPhone_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                // Space is always swallowed. If the editable text box has a selection, that
                // selection is deleted first, so a space is never inserted.
                if (txtPhone.TryFindChild("PART_EditableTextBox", out TextBox textBoxChild) && textBoxChild.SelectedText.Length > 0)
                {
                    textBoxChild.SelectedText = "";
                }
                e.Handled = true;
            }
        }

        private void TxtPhone_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An index of -1 means no saved entry is selected. Picking a saved phone clears the
            // password and marks the value as not typed.
            if (txtPhone.SelectedIndex != -1)
            {
                LoginView.IsInput = false;
                password.Password = "";
            }
            
        }

        private void TxtPhone_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            LoginView.IsInput = true;
            // Deselecting here does not reach the password-clearing branch in
            // TxtPhone_SelectionChanged, because that branch skips index -1.
            txtPhone.SelectedIndex = -1;
            e.Handled = !RegularUtil.IsNumber(e.Text);
        }

        private void LoginControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                log.Debug("LoginControl_Loaded");
                LoginView = ViewModel.LoginViewModel;
                this.IsVisibleChanged += LoginControl_IsVisibleChanged;
                LoginView.IsEnableViewbox = false;
                // Scanning starts on load only in QR mode, and only when the user is not logged in
                // and the window is not waiting to hide.
                if (this.loginByQrCode.IsChecked == true && !ViewModel.IsLogin && !ViewModel.WaitForHide)
                {
                    log.Debug("LoginControl_Loaded ScaningQrCode");
                    LoginView.ScaningQrCode = false;
                    LoginView.ScaningQrCode = true;
                }
            }
            catch (Exception ex)
            {
                log.Error("LoginControl_Loaded", ex);

            }
        }

        private void PasswordLoaded(object sender, RoutedEventArgs e)
        {
            Zenvelin.Utils.DispatcherHelper.DoEvents();
            TextBox txtPwd = this.password.Template.FindName("PART_PasswordShower", this.password) as TextBox;
            if (txtPwd != null)
            {
                // When the show-password text box becomes visible, focus goes to it. When it is
                // hidden, focus returns to the PasswordBox.
                txtPwd.IsVisibleChanged += (s, te) => PwdFocusTextBox(object.Equals(te.NewValue, true));
            }
        }

        private void LoginControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsLoaded)
            {
                // Restores the box from the view model on every visibility change, whether the
                // control is shown or hidden.
                password.Password = LoginView.Password;
                if (true.Equals(e.NewValue))
                {
                    if (ViewModel.WaitForHide)
                    {
                        return;
                    }
                    // When GlobalConfig.IsScreen is true, QR mode is forced each time the view is
                    // shown.
                    if (GlobalConfig.IsScreen == true)
                    {
                        log.Debug("LoginControl_IsVisibleChanged -- ScaningQrCode = true");
                        this.loginByQrCode.IsChecked = true;
                    }
                    // Scanning is restarted only if it is not already running, so an active scan
                    // is not reset.
                    if (this.loginByQrCode.IsChecked == true && !LoginView.ScaningQrCode)
                    {
                        ViewModel.LoginViewModel.NeedManualRefresh = false;
                        ViewModel.LoginViewModel.ScaningQrCode = false;
                        LoginView.ScaningQrCode = true;
                    }
                }
                else
                {
                    // The QR popup uses the same LoginViewModel, so scanning is kept alive while
                    // IsShowQrCode is true.
                    if (ViewModel.IsShowQrCode == false)
                    {
                        log.Debug("LoginControl_IsVisibleChanged -- ScaningQrCode = false");
                        LoginView.ScaningQrCode = false;
                    }
                }
            }
        }
    }
}
