using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Login.WebInteraction;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.SQLite.Bll;
using Com.Zenvelin.SQLite.Model;
using Com.Zenvelin.Web.Model;

// In Com.Zenvelin.Login, not .Tasks: the files that call LoginTask.Instance() are in
// Com.Zenvelin.Login.* namespaces, where Common's client-side Com.Zenvelin.Login.LoginTask
// (GetLoginTaskInt, for the programs LoginMain serves) would be found before their usings; this
// source type takes precedence over Common's within LoginMain (warning CS0436).
namespace Com.Zenvelin.Login
{
    /// <summary>
    /// Signs in and out: by password, SMS code, QR code (the tokens given), the saved refresh
    /// token or the remembered password. A sign-in fetches the user, remembers the account, and
    /// sets GlobalProperty's Phone, TokenModel and CurUser, which tell the rest of the program.
    /// </summary>
    public class LoginTask : NotifyProperty
    {
        private static readonly object locker = new object();
        private static LoginTask instance;

        private readonly BLLUserInfo users = new BLLUserInfo();
        private UserInfo loginUser;

        private LoginTask()
        {
        }

        public static LoginTask Instance()
        {
            lock (locker)
            {
                return instance ?? (instance = new LoginTask());
            }
        }

        /// <summary>
        /// The account of the last sign-in; Pwd is set after a password sign-in only.
        /// </summary>
        public UserInfo LoginUser
        {
            get { return loginUser ?? (loginUser = new UserInfo { Phone = GlobalProperty.Instance.Phone, Pwd = "" }); }
        }

        /// <summary>
        /// The accounts signed in here before, the one signed in longest ago first.
        /// </summary>
        public List<UserInfo> GetOldUserInfo()
        {
            try
            {
                return users.All();
            }
            catch (Exception ex)
            {
                Log.Error("GetOldUserInfo", ex);
                return new List<UserInfo>();
            }
        }

        public async Task<ResultBase<AccessToken>> Login(string phone, string password)
        {
            ResultBase<AccessToken> result = await AuthInterfaces.Main.Login(phone, password).ConfigureAwait(false);
            return await SignIn(result, phone, password).ConfigureAwait(false);
        }

        public async Task<ResultBase<AccessToken>> CodeLogin(string phone, string code)
        {
            ResultBase<AccessToken> result = await AuthInterfaces.Main.LoginByCode(phone, code).ConfigureAwait(false);
            return await SignIn(result, phone, "").ConfigureAwait(false);
        }

        /// <summary>
        /// Signs in with tokens got elsewhere (the QR code, a registration).
        /// </summary>
        public Task<ResultBase<AccessToken>> TokenLogin(AccessToken token, string phone)
        {
            return SignIn(new ResultBase<AccessToken> { Success = true, Content = token }, phone, "");
        }

        /// <summary>
        /// Signs in again with the password remembered for the last account; null when there is
        /// none. The task's result is null when the sign-in failed.
        /// </summary>
        public Task<AccessToken> AutoLogin()
        {
            string phone = GlobalProperty.Instance.Phone;
            UserInfo user = GetOldUserInfo().FirstOrDefault(u => u.Phone == phone);
            if (string.IsNullOrEmpty(phone) || user == null || string.IsNullOrEmpty(user.Pwd))
            {
                return null;
            }
            return Login(user.Phone, user.Pwd).ContinueWith(t => t.Result.Success ? t.Result.Content : null);
        }

        /// <summary>
        /// Gets new tokens with a refresh token and signs in with them; the result is null when
        /// the service refused (the refresh token has expired, for instance).
        /// </summary>
        public async Task<AccessToken> AsyncRefleshToken(string refreshToken, int windowType)
        {
            Log.Info("AsyncRefleshToken windowType:" + windowType);
            if (string.IsNullOrEmpty(refreshToken))
            {
                return null;
            }
            ResultBase<AccessToken> result = await AuthInterfaces.Main.RefreshToken(refreshToken).ConfigureAwait(false);
            result = await SignIn(result, GlobalProperty.Instance.Phone, LoginUser.Pwd).ConfigureAwait(false);
            if (!result.Success)
            {
                Log.Error("刷新token失败:" + result.Message);
                return null;
            }
            return result.Content;
        }

        /// <summary>
        /// Renews the current tokens; when that fails the user is signed out.
        /// </summary>
        public void RefleshToken()
        {
            AsyncRefleshToken(GlobalProperty.Instance.TokenModel.RefreshToken, 0).ContinueWith(t =>
            {
                if (t.IsFaulted || t.Result == null)
                {
                    GlobalProperty.Instance.TokenModel = null;
                }
            });
        }

        /// <summary>
        /// Signs out on the service and here; the password is forgotten, so the next start does
        /// not sign in again.
        /// </summary>
        public void Logout()
        {
            AuthInterfaces.Main.Logout();
            AuthInterfaces.Main.SetToken("");
            WebInterfaces.Main.SetToken("");
            if (!string.IsNullOrEmpty(LoginUser.Phone) && !string.IsNullOrEmpty(LoginUser.Pwd))
            {
                LoginUser.Pwd = "";
                Remember(LoginUser);
            }
            GlobalProperty.Instance.CurUser = UserModel.Empty;
        }

        /// <summary>
        /// After the service gave tokens: the user is fetched with them, then set everywhere. A
        /// failed step gives a failed result and changes nothing.
        /// </summary>
        private async Task<ResultBase<AccessToken>> SignIn(ResultBase<AccessToken> result, string phone, string password)
        {
            if (!result.Success || result.Content == null || string.IsNullOrEmpty(result.Content.Token))
            {
                result.Success = false;
                return result;
            }
            AuthInterfaces.Main.SetToken(result.Content.Token);
            ResultBase<UserModel> user = await AuthInterfaces.Main.GetUserInfo().ConfigureAwait(false);
            if (!user.Success || user.Content == null)
            {
                AuthInterfaces.Main.SetToken(GlobalProperty.Instance.TokenModel.Token);
                return new ResultBase<AccessToken> { Success = false, Code = user.Code, Message = user.Message };
            }
            if (!string.IsNullOrEmpty(user.Content.Phone))
            {
                phone = user.Content.Phone;
            }
            loginUser = new UserInfo { Phone = phone, Pwd = password ?? "" };
            Remember(loginUser);
            WebInterfaces.Main.SetToken(result.Content.Token);
            GlobalProperty global = GlobalProperty.Instance;
            global.LoginTime = DateTime.Now;
            global.Phone = phone;
            global.TokenModel = result.Content;
            global.CurUser = user.Content;
            // the other programs keep the token and user they were given: they get the new ones,
            // the user as an answer to SEND_USER_INFO gives it (with whether the cloud space is empty)
            PipeInterfaces.Instances().SendToken(result.Content.Token);
            if (Constants.IsCloudEmpty == null)
            {
                ResultBase<List<object>> files = await AuthInterfaces.Main.GetMyResourceIsData().ConfigureAwait(false);
                Constants.IsCloudEmpty = !files.Success || files.Content.Count <= 0;
            }
            user.Content.IsCloudDataEmpty = Constants.IsCloudEmpty;
            PipeInterfaces.Instances().SendUserInfo(user.Content.ToString());
            return result;
        }

        private void Remember(UserInfo user)
        {
            try
            {
                users.Save(user);
            }
            catch (Exception ex)
            {
                Log.Error("Remember", ex);
            }
        }
    }
}
