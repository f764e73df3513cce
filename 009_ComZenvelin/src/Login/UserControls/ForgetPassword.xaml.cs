/*
 * Code-behind for a password-reset view. Its handlers pass user input to a PasswordView object
 * shared with the parent MainViewModel, which requests codes, checks them and sets the new
 * password. That reference is assigned only in the Loaded handler, so every other handler relies
 * on Loaded having run. Each time the control becomes visible it creates a new operation id and
 * reports it through GernerMethod.SendDotModel. The same id tags the later check, reset and
 * return-to-login calls. Hiding the control or returning to login clears the code, messages and
 * both password fields, and sets CurControl to 5.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Dot;
using Com.Zenvelin.Login.ViewModels;
using Com.Zenvelin.UserControls;
using Com.Zenvelin.Utils;
using log4net;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace Com.Zenvelin.Login.UserControls
{
    /// <summary>
    /// Interaction logic for ForgetPassword.xaml
    /// </summary>
    public partial class ForgetPassword : UserControl
    {
        /// <summary>
        /// Regenerated as a GUID string whenever the control becomes visible. Every tracking and
        /// PasswordView call receives it, so they all share one id.
        /// </summary>
        string operaId;
        private ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ForgetPassword()
        {
            this.InitializeComponent();
        }

        private MainViewModel mainViewModel;
        public MainViewModel ViewModel
        {
            get
            {
                // Cached on first access. If DataContext is not a MainViewModel at that moment,
                // the result is null and the lookup is tried again on the next access.
                if (this.mainViewModel == null)
                {
                    mainViewModel = this.DataContext as MainViewModel;
                }
                return this.mainViewModel;
            }
        }

        /// <summary>
        /// Same object as MainViewModel.PasswordView, assigned in ForgetControl_Loaded. Every
        /// button and text handler dereferences it.
        /// </summary>
        private PasswordView pwdView;

        /// <summary>
        /// 返回登录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReturnLogin(object sender, RequestNavigateEventArgs e)
        {
            // The tracking event is sent before the reset, so it carries the id of the operation
            // being left.
            GernerMethod.SendDotModel(DotOperaType.FORGET_TO_LOGIN, operaId);
            ResetPwdView();
        }

        private void BtnCodeClick(object sender, RoutedEventArgs e)
        {
            pwdView.GetCode();
        }

        /// <summary>
        /// 下一步
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnNextClick(object sender, RoutedEventArgs e)
        {
            pwdView.CheckCode(operaId);
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnResetPwdClick(object sender, RoutedEventArgs e)
        {
            pwdView.SetNewPwd(operaId);
        }
        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            pwdView.ErrorMsg = string.Empty;
            // The chained assignment clears both PasswordBoxes and both view-model fields in one
            // statement.
            pwbox.Password = pwboxConfirm.Password
                = pwdView.Password = pwdView.ConfirmPassword = string.Empty;
        }

        /// <summary>
        /// 返回登录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnBackLoginClick(object sender, RoutedEventArgs e)
        {
            // Switches the parent to view 5, the same value ResetPwdView uses. Unlike ReturnLogin,
            // it does not clear fields here.
            ViewModel.CurControl = 5;
            GernerMethod.SendDotModel(DotOperaType.FORGET_TO_LOGIN, operaId);
        }

        private void Pwbox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            pwdView.ErrorMsg = string.Empty;
            pwdView.Password = pwbox.Password;
            // PasswordBox.Password cannot be bound, so each change is pushed by hand to the view
            // model and to ControlAttachProperty's attached text.
            ControlAttachProperty.SetPasswordText(pwbox, pwbox.Password);
        }

        private void PwboxConfirm_PasswordChanged(object sender, RoutedEventArgs e)
        {
            pwdView.ErrorMsg = string.Empty;
            pwdView.ConfirmPassword = pwboxConfirm.Password;
            ControlAttachProperty.SetPasswordText(pwboxConfirm, pwboxConfirm.Password);
        }

        /// <summary>
        /// 重置
        /// </summary>
        private void ResetPwdView()
        {
            // Also runs from the visibility handler whenever the control is hidden. That sets
            // CurControl back to 5 on every hide.
            ViewModel.CurControl = 5;
            pwdView.IsCheckCode = false;
            pwdView.Code = "";
            pwdView.CodeMsg = "";
            pwbox.Password = pwboxConfirm.Password = pwdView.Password = pwdView.ConfirmPassword = string.Empty;
        }

        private void ForgetControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                pwdView = ViewModel.PasswordView;
                pwdView.SetMainView = ViewModel;
                // Subscribed only after pwdView is set, so the reset in the visibility handler can
                // use it.
                this.IsVisibleChanged += ForgetControl_IsVisibleChanged;
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, which leaves pwdView unassigned.
                log.Error("RegisterControl_Loaded", ex);
            }
        }

        private void TxtCodeChanged(object sender, TextChangedEventArgs e)
        {
            // TextChanged can fire while XAML is initialising, before pwdView exists. The IsLoaded
            // check skips those calls.
            if (this.IsLoaded)
            {
                pwdView.Code = txtCode.Text;
            }
        }

        private void TxtPhone_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.IsLoaded)
            {
                pwdView.ErrorMsg = string.Empty;
                // Editing the phone number zeroes any running CountDown, so a countdown does not
                // carry over to the edited number.
                if (pwdView.CountDown > 0)
                {
                    pwdView.CountDown = 0;
                }
            }
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled stops typed text that RegularUtil.IsNumber rejects from reaching the
            // box.
            e.Handled = !RegularUtil.IsNumber(e.Text);
        }

        private void ForgetControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is a boxed bool, so Equals(true) compares values rather than references.
            if (e.NewValue != null && e.NewValue.Equals(true))
            {
                operaId = Guid.NewGuid().ToString();
                GernerMethod.SendDotModel(DotOperaType.GOTO_FORGET_PWD, operaId);
            }
            else
            {
                ResetPwdView();
            }
        }
    }
}
