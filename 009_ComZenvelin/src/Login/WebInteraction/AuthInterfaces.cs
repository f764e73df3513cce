using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Web;
using Com.Zenvelin.Web.Model;

namespace Com.Zenvelin.Login.WebInteraction
{
    /// <summary>
    /// The account calls: sign-in on the authorization service (OAuth token grants at
    /// /auth/v1/token, form posts), SMS codes, registration, password reset and the profile; the
    /// school stages and subjects and the user's files come from the file service
    /// (Constants.BaseUrl). A failed call comes back with Success false and a Message to show.
    /// </summary>
    public class AuthInterfaces : HttpInterfaces
    {
        private const string FormContentType = "application/x-www-form-urlencoded";
        private const string ErrorMessage = "系统异常，请稍后重试";

        private static AuthInterfaces main;

        public static AuthInterfaces Main
        {
            get { return main ?? (main = new AuthInterfaces()); }
        }

        private AuthInterfaces() : base(Constants.AuthBaseUrl, 5)
        {
        }

        /// <summary>
        /// SMS code kinds.
        /// </summary>
        public const string CodeLogin = "login";
        public const string CodeRegister = "register";
        public const string CodeReset = "reset";

        public Task<ResultBase<AccessToken>> Login(string phone, string password)
        {
            return RequestToken(new Dictionary<string, object> { { "grant_type", "password" }, { "username", phone }, { "password", password } });
        }

        public Task<ResultBase<AccessToken>> LoginByCode(string phone, string code)
        {
            return RequestToken(new Dictionary<string, object> { { "grant_type", "sms_code" }, { "username", phone }, { "code", code } });
        }

        public Task<ResultBase<AccessToken>> RefreshToken(string refreshToken)
        {
            return RequestToken(new Dictionary<string, object> { { "grant_type", "refresh_token" }, { "refresh_token", refreshToken } });
        }

        /// <summary>
        /// Sends an SMS code of a kind (CodeLogin, CodeRegister, CodeReset) to phone.
        /// </summary>
        public Task<ResultBase<object>> GetCode(string phone, string type)
        {
            return Post<object>("/auth/v1/sms/code", new Dictionary<string, object> { { "phone", phone }, { "type", type } });
        }

        public Task<ResultBase<object>> CheckCode(string phone, string code, string type)
        {
            return Post<object>("/auth/v1/sms/check", new Dictionary<string, object> { { "phone", phone }, { "code", code }, { "type", type } });
        }

        /// <summary>
        /// Registers the phone (proven by its code) under a name; the answer signs the user in.
        /// </summary>
        public Task<ResultBase<AccessToken>> Register(string phone, string code, string name)
        {
            return Post<AccessToken>("/auth/v1/register", new Dictionary<string, object> { { "phone", phone }, { "code", code }, { "name", name } });
        }

        public Task<ResultBase<object>> ResetPassword(string phone, string code, string password)
        {
            return Post<object>("/auth/v1/password/reset", new Dictionary<string, object> { { "phone", phone }, { "code", code }, { "password", password } });
        }

        /// <summary>
        /// The signed-in user (needs SetToken first).
        /// </summary>
        public async Task<ResultBase<UserModel>> GetUserInfo()
        {
            try
            {
                return await GetAsync<ResultBase<UserModel>>("/auth/v1/user").ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error("GetUserInfo", ex);
                return new ResultBase<UserModel> { Message = ErrorMessage };
            }
        }

        public Task<ResultBase<object>> Logout()
        {
            return Post<object>("/auth/v1/logout", new Dictionary<string, object>());
        }

        public Task<ResultBase<object>> EditName(string name)
        {
            return Post<object>("/auth/v1/user/edit", new Dictionary<string, object> { { "name", name } });
        }

        public Task<ResultBase<bool>> UserEdit(string name, long stageId, long subjectId)
        {
            return Post<bool>("/auth/v1/user/edit", new Dictionary<string, object> { { "name", name }, { "stageId", stageId }, { "subjectId", subjectId } });
        }

        public Task<ResultBase<List<Stage>>> GetStages()
        {
            return Post<List<Stage>>(Constants.BaseUrl + "/service-file/lib/stages", new Dictionary<string, object>());
        }

        public Task<ResultBase<List<Subject>>> GetSubjects(long stageId)
        {
            return Post<List<Subject>>(Constants.BaseUrl + "/service-file/lib/subjects", new Dictionary<string, object> { { "stageId", stageId } });
        }

        /// <summary>
        /// The first file of the user's cloud space ("my resources"): an empty list when it has none.
        /// </summary>
        public Task<ResultBase<List<object>>> GetMyResourceIsData()
        {
            return Post<List<object>>(Constants.BaseUrl + "/service-file/userFile/getUserFileList", new Dictionary<string, object> { { "pageNum", 1 }, { "pageSize", 1 } });
        }

        private async Task<ResultBase<AccessToken>> RequestToken(Dictionary<string, object> fields)
        {
            fields["client_id"] = ClientID;
            fields["client_secret"] = ClientSecret;
            try
            {
                return await PostUrlMetod<ResultBase<AccessToken>>("/auth/v1/token", fields, FormContentType).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error("RequestToken", ex);
                return new ResultBase<AccessToken> { Message = ErrorMessage };
            }
        }

        private async Task<ResultBase<T>> Post<T>(string url, Dictionary<string, object> fields)
        {
            try
            {
                return await PostUrlMetod<ResultBase<T>>(url, fields).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(url, ex);
                return new ResultBase<T> { Message = ErrorMessage };
            }
        }
    }
}
