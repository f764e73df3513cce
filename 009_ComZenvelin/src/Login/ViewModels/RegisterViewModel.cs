/*
 * Walks a phone registration through two steps and signs the new user in. IsFirst selects the
 * step. On the first step RegisterUser checks the phone, the code and the agreement, then asks the
 * server to verify the code. On the second step it sends the phone, the code and the trimmed name,
 * and RegisterEnd turns the returned token into a sign-in. The server calls are not awaited, so
 * RegisterUser returns at once and ErrorMsg or IsFirst changes when an answer arrives.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Login.Tasks;
using Com.Zenvelin.Login.WebInteraction;
using Com.Zenvelin.Web.Model;

namespace Com.Zenvelin.Login.ViewModels
{
    /// <summary>
    /// Registration in two steps: the phone and its SMS code (with the agreement accepted), then
    /// the user's name; a registered user is signed in.
    /// </summary>
    public class RegisterViewModel : CodeViewModel
    {
        private bool isFirst = true;
        private bool isAgree;
        private string userName;

        /// <summary>
        /// On the first step (phone and code).
        /// </summary>
        public bool IsFirst
        {
            get { return isFirst; }
            set { isFirst = value; SetPropretyChanged("IsFirst"); }
        }

        public bool IsAgree
        {
            get { return isAgree; }
            set { isAgree = value; SetPropretyChanged("IsAgree"); }
        }

        public string UserName
        {
            get { return userName; }
            set { userName = value; SetPropretyChanged("UserName"); }
        }

        public List<Stage> Stages
        {
            // The list is not copied, so this exposes the shared GlobalProperty list.
            get { return GlobalProperty.Instance.Stages; }
        }

        public void GetCode()
        {
            // The register kind must match the kind CheckCode and Register send later.
            GetCode(AuthInterfaces.CodeRegister);
        }

        /// <summary>
        /// On the first step checks the code and goes on to the name; on the second registers.
        /// </summary>
        public void RegisterUser(string operaId)
        {
            Log.Info("RegisterUser " + operaId + " first:" + IsFirst);
            // The checks run in order (phone, code, then agreement or name), and the first failure
            // sets ErrorMsg and stops the call.
            if (!IsPhone)
            {
                ErrorMsg = "请输入正确的手机号";
                return;
            }
            if (string.IsNullOrEmpty(Code))
            {
                ErrorMsg = "请输入验证码";
                return;
            }
            if (IsFirst)
            {
                if (!IsAgree)
                {
                    ErrorMsg = "请先同意用户协议和隐私政策";
                    return;
                }
                // The code is not consumed here: on success IsFirst turns false but Code stays,
                // because Register sends the same code again.
                AuthInterfaces.Main.CheckCode(Phone, Code, AuthInterfaces.CodeRegister).ContinueWith(t =>
                {
                    if (t.Result.Success)
                    {
                        ErrorMsg = string.Empty;
                        IsFirst = false;
                    }
                    else
                    {
                        ErrorMsg = t.Result.Message;
                    }
                });
                // Without this return, the first step would fall through and register before a
                // name is entered.
                return;
            }
            if (string.IsNullOrWhiteSpace(UserName))
            {
                ErrorMsg = "请输入姓名";
                return;
            }
            // The phone is captured now, so an edit of Phone while Register is running does not
            // change the account RegisterEnd signs in.
            string phone = Phone;
            AuthInterfaces.Main.Register(phone, Code, UserName.Trim()).ContinueWith(t => RegisterEnd(t, phone));
        }

        /// <summary>
        /// Returns to the first step and clears the agreement, the name, the code, the message and
        /// the countdown.
        /// </summary>
        public void Reset()
        {
            IsFirst = true;
            IsAgree = false;
            UserName = string.Empty;
            Code = string.Empty;
            ErrorMsg = string.Empty;
            CountDown = 0;
        }

        /// <summary>
        /// If registration succeeds with a token, TokenLogin's result replaces the registration
        /// result, so a failed sign-in shows its own message. If it succeeds without content,
        /// ErrorMsg is cleared and no sign-in happens.
        /// </summary>
        private async Task RegisterEnd(Task<ResultBase<AccessToken>> task, string phone)
        {
            // Reading Result does not throw for request errors, because AuthInterfaces.Register
            // catches them and returns Success false.
            ResultBase<AccessToken> result = task.Result;
            if (result.Success && result.Content != null)
            {
                result = await LoginTask.Instance().TokenLogin(result.Content, phone).ConfigureAwait(false);
            }
            ErrorMsg = result.Success ? string.Empty : result.Message;
        }
    }
}
