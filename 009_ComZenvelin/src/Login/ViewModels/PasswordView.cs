/*
 * Runs a two-step password reset. GetCode sends a reset code, and CheckCode has the server verify
 * phone and code and sets IsCheckCode from the answer. SetNewPwd checks the length and the
 * confirmation, then sends phone, code and new password. On success it records a FORGET_TO_LOGIN
 * event and switches the main view to password sign-in with the phone number copied across. Server
 * answers arrive in continuations that update the message properties.
 */
using Com.Zenvelin.Dot;
using Com.Zenvelin.Login.WebInteraction;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.Login.ViewModels
{
    /// <summary>
    /// The forgotten password: the phone's SMS code is checked (IsCheckCode), then a new password
    /// is set and the sign-in page comes back with the phone filled in.
    /// </summary>
    public class PasswordView : CodeViewModel
    {
        /// <summary>
        /// Error text of the code step, kept apart from ErrorMsg, which the new-password step uses.
        /// </summary>
        private string codeMsg;
        private string password;
        private string confirmPassword;
        private bool isCheckCode;

        /// <summary>
        /// The main view model, whose pages this one switches.
        /// </summary>
        public MainViewModel SetMainView { get; set; }

        public string CodeMsg
        {
            get { return codeMsg; }
            set { codeMsg = value; SetPropretyChanged("CodeMsg"); }
        }

        public string Password
        {
            get { return password; }
            set { password = value; SetPropretyChanged("Password"); }
        }

        public string ConfirmPassword
        {
            get { return confirmPassword; }
            set { confirmPassword = value; SetPropretyChanged("ConfirmPassword"); }
        }

        public bool IsCheckCode
        {
            get { return isCheckCode; }
            set { isCheckCode = value; SetPropretyChanged("IsCheckCode"); }
        }

        public void GetCode()
        {
            GetCode(AuthInterfaces.CodeReset);
        }

        public void CheckCode(string operaId)
        {
            // An invalid phone number is reported first; a valid one with no code asks for the
            // code.
            if (!IsPhone || string.IsNullOrEmpty(Code))
            {
                CodeMsg = IsPhone ? "请输入验证码" : "请输入正确的手机号";
                return;
            }
            Log.Info("CheckCode " + operaId);
            AuthInterfaces.Main.CheckCode(Phone, Code, AuthInterfaces.CodeReset).ContinueWith(t =>
            {
                // Success clears the message; IsCheckCode follows the result, so a failed check
                // sets it back to false.
                CodeMsg = t.Result.Success ? string.Empty : t.Result.Message;
                IsCheckCode = t.Result.Success;
            });
        }

        public void SetNewPwd(string operaId)
        {
            // The limits include both ends: 6 and 20 characters pass, 5 and 21 fail.
            if (string.IsNullOrEmpty(Password) || Password.Length < 6 || Password.Length > 20)
            {
                ErrorMsg = "密码长度为6-20位";
                return;
            }
            if (Password != ConfirmPassword)
            {
                ErrorMsg = "两次输入的密码不一致";
                return;
            }
            // Captured before the request, so the sign-in page gets the number that was reset even
            // if Phone changes meanwhile.
            string phone = Phone;
            AuthInterfaces.Main.ResetPassword(phone, Code, Password).ContinueWith(t =>
            {
                if (!t.Result.Success)
                {
                    ErrorMsg = t.Result.Message;
                    return;
                }
                ErrorMsg = string.Empty;
                GernerMethod.SendDotModel(DotOperaType.FORGET_TO_LOGIN, operaId);
                // Without a main view the reset still succeeds, but the page does not switch.
                if (SetMainView != null)
                {
                    SetMainView.LoginViewModel.Phone = phone;
                    SetMainView.CurControl = (int)ViewControlMenu.LoginByPassword;
                }
            });
        }
    }
}
