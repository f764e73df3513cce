/*
 * Requests a device-code QR code and then polls for the authorization token, through one lazily
 * created shared instance built on HttpInterfaces. GetQrCode posts the client id to the
 * device-code endpoint. GetToken posts the client id, secret, scanned code and last code to the
 * token endpoint through GetTokenPostAsync. Each GetToken call installs a fresh
 * CancellationTokenSource, so callers can cancel the pending request through TokenSource; a
 * cancelled call returns null. Errors come back as an Auth2QrCode with a message rather than as
 * exceptions, and a 2401 reply also reports the current token as invalid.
 */
using Com.Zenvelin.Dot;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web;
using Com.Zenvelin.Web.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using EventCore;
using Com.Zenvelin.Login.Interaction;
using Com.Zenvelin.SC.Network.RDEP;


namespace Com.Zenvelin.Login.WebInteraction
{
    /// <summary>
    /// 登录接口实现
    /// </summary>
    public class QRCodeAuthInterfaces : HttpInterfaces
    {
        private static QRCodeAuthInterfaces main = null;
        private const string clientid = "YOUR_CLIENT_ID";
        private const string clientSecret = "YOUR_CLIENT_SECRET";
        /// <summary>
        /// Replaced on every GetToken call; callers use the public TokenSource to cancel the
        /// pending token request.
        /// </summary>
        private CancellationTokenSource tokenSource;
        /// <summary>
        /// Set by GetToken before GetTokenPostAsync runs and read there, so the two calls must stay
        /// in that order.
        /// </summary>
        private CancellationToken cancellationToken;

        /// <summary>
        /// Created on first access without locking; every caller shares this one instance and its
        /// cancellation state.
        /// </summary>
        public static QRCodeAuthInterfaces Main
        {
            get
            {
                if (null == main)
                {
                    main = new QRCodeAuthInterfaces();
                }
                return main;
            }
        }
        public CancellationTokenSource TokenSource
        {
            get { return tokenSource; }
            private set
            {
                // Replacing the source disposes the previous one, so only the newest GetToken call
                // can be cancelled.
                if (tokenSource != null) tokenSource.Dispose();
                tokenSource = value;
            }
        }
        private QRCodeAuthInterfaces() : base(Constants.AuthBaseUrl, 25)
        {

        }
        public async Task<Auth2QrCode> GetQrCode()
        {
            try
            {
                //获取获取二维码
                Dictionary<string, object> dict = new Dictionary<string, object>() {
                    {"client_id", this.ClientID},
                    {"response_type", "device_code"},
                };

                return await PostUrlMetod<Auth2QrCode>("/auth/v1/device/code", dict).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error("", ex);
                // Exceptions never escape; the caller gets a failed model carrying a generic
                // message.
                return new Auth2QrCode() { Message = "系统异常，请稍后重试", Success = false };
            }
        }

        public async Task<Auth2QrCode> GetToken(string url, string drive_code, string lastCode)
        {
            Auth2QrCode tokenModel;
            try
            {
                TokenSource = new CancellationTokenSource();
                cancellationToken = TokenSource.Token;
                Dictionary<string, object> dicts = new Dictionary<string, object>();
                dicts.Add("client_id", this.ClientID);
                dicts.Add("client_secret", this.ClientSecret);
                dicts.Add("grant_type", "authorization_device_code");
                dicts.Add("code", drive_code);
                dicts.Add("last", lastCode);
                // The dictionary is sent as JSON text and turned back into string pairs for form
                // encoding in GetTokenPostAsync.
                string data = JsonConvert.SerializeObject(dicts);
                ResultBase<HttpContent> result = await GetTokenPostAsync(data).ConfigureAwait(false);
                if (null == result)
                {
                    // Null only comes from GetTokenPostAsync when the request was cancelled
                    // through the token, so callers can tell a cancel apart from a failure.
                    return null;
                }
                if (result.IsSuccessStatusCode)
                {
                    string resultContent = await result.Content.ReadAsStringAsync();
                    tokenModel = JsonConvert.DeserializeObject<Auth2QrCode>(resultContent);
                    // The url parameter is used only for this log filter: the body is logged
                    // unless the reply is 1601 or the url contains "getUserFileList".
                    if (tokenModel.Code != 1601 && !url.Contains("getUserFileList"))//1601 未扫描 
                    {
                        Log.Debug(resultContent);
                    }

                    // On 2401 the current Token is pushed to PipeInterfaces and an AccountRemoved
                    // event is raised, and the model is still returned to the caller.
                    if (tokenModel.Code == 2401)//授权码失效
                    {
                        PipeInterfaces.Instances().PushTokenInvalid(this.Token, null);
                        EventBus.GetInstance().AsycTriggerId(new EventData<string>((long)LoginInfo4Dll.AccountRemoved, this.Token));
                    }
                }
                else
                {
                    // For a failed HTTP status the model carries that status as Code and
                    // "status:message" as Message; for example, 503 gives Code 503 and a Message
                    // beginning "503:".
                    Log.Error(result);
                    tokenModel = (Auth2QrCode)Activator.CreateInstance(typeof(Auth2QrCode));
                    tokenModel.Code = result.Code;
                    tokenModel.Message = result.Code.ToString() + ":" + result.Message;
                    tokenModel.Success = false;
                }
            }
            catch (Exception ex)
            {
                Log.Error("", ex);
                // Success is left at its default here, unlike the failure model built in
                // GetQrCode.
                return new Auth2QrCode() { Message = "系统异常，请稍后重试" };
            }
            return tokenModel;
        }

        /// <summary>
        /// Converts the dictionary to JSON and passes it to the base class's string overload with
        /// the same url and content type.
        /// </summary>
        protected override async Task<T> PostUrlMetod<T>(string url, Dictionary<string, object> dict, string contentType = "application/x-www-form-urlencoded")
        {
            string data = JsonConvert.SerializeObject(dict);
            return await PostUrlMetod<T>(url, data, contentType);
        }

        private async Task<ResultBase<HttpContent>> GetTokenPostAsync(string data)
        {
            try
            {
                HttpContent httpContent = null;
                string url = "/auth/v1/token";
                string contentTypeStr = "application/x-www-form-urlencoded";
                var dictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(data);
                httpContent = new FormUrlEncodedContent(dictionary);
                httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentTypeStr);
                // MainClient comes from the base class, and the shared cancellationToken lets a
                // TokenSource cancel end this request.
                HttpResponseMessage response = await (MainClient.PostAsync(url, httpContent, cancellationToken)).ConfigureAwait(false);
                // The content is handed back unread; GetToken reads it only when the status code
                // is a success.
                ResultBase<HttpContent> result = new ResultBase<HttpContent>
                {
                    Content = response.Content,
                    Code = (int)response.StatusCode
                };
                return result;
            }
            catch (TaskCanceledException ex)
            {
                // A cancel through the token returns null. Any other TaskCanceledException, such
                // as a client timeout, is logged and rethrown into GetToken's catch, which returns
                // the generic error model.
                if (cancellationToken.IsCancellationRequested)
                {
                    return null;
                }
                else
                {
                    Log.Error("GetTokenPostAsync", ex);
                    throw ex;
                }
            }
            catch (HttpRequestException ex)
            {
                Log.Error("GetTokenPostAsync", ex);
                ResultBase<HttpContent> result = new ResultBase<HttpContent>();
                var webex = ex.InnerException as WebException;
                // Only name-resolution failures and timeouts get the network message; when the
                // inner exception is not a WebException, Message stays unset and the result is
                // returned as is.
                if (null != webex)
                {
                    if (webex.Status == WebExceptionStatus.NameResolutionFailure ||
                        webex.Status == WebExceptionStatus.Timeout)
                    {
                        result.Message = "网络异常，请检查网络设置";
                    }
                    else
                    {
                        result.Message = "服务器异常";
                    }
                }
                return result;
            }
        }
    }
}
