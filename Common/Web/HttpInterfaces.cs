using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Event;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;
using EventCore;
using log4net;
using Newtonsoft.Json;

namespace Com.Zenvelin.Web
{
    /// <summary>
    /// Base of the parts' HTTP clients: one HttpClient on the service address, the sign-in token in
    /// the X-Authorization header of every request, POSTs of JSON or form data and GETs whose JSON
    /// answer is read into a ResultBase, and a poll of the machine's network state.
    /// A request that gets no answer, or an answer that is not 2xx, comes back as a result with
    /// Success false, Code the HTTP status (0 without answer) and a Message for the user; an
    /// answer that is not JSON throws, and the callers' catch turns that into their own message.
    /// </summary>
    public class HttpInterfaces : IDisposable
    {
        private const string TokenHeader = "X-Authorization";
        private const string FormContentType = "application/x-www-form-urlencoded";
        private const string NetErrorMessage = "网络异常，请检查网络设置";
        private const string ServerErrorMessage = "服务器异常";
        private const int NetCheckPeriod = 5000;

        private readonly double timeoutSeconds;
        private readonly object netLock = new object();
        private string baseUrl;
        private Timer netTimer;

        public HttpInterfaces(string baseUrl, double timeoutSeconds)
        {
            this.baseUrl = baseUrl;
            this.timeoutSeconds = timeoutSeconds;
            Init();
        }

        protected ILog Log
        {
            get { return LogUtil.Log; }
        }

        protected HttpClient MainClient { get; private set; }

        public string Token { get; private set; }

        /// <summary>
        /// The OAuth client of the authorization service (QR sign-in), from the settings.
        /// </summary>
        protected string ClientID { get; set; } = GlobalConfig.GetConfigValue("ClientId", "");

        protected string ClientSecret { get; set; } = GlobalConfig.GetConfigValue("ClientSecret", "");

        /// <summary>
        /// True while the last network check found no usable interface.
        /// </summary>
        public bool IsNetError { get; private set; }

        /// <summary>
        /// The IPv4 addresses of the interfaces that are up, as of the last network check.
        /// </summary>
        protected List<string> CurIPs { get; private set; } = new List<string>();

        public bool IsInit { get; private set; }

        public void Init()
        {
            if (IsInit)
            {
                return;
            }
            MainClient = CreateClient();
            IsInit = true;
        }

        /// <summary>
        /// Stops the network poll and closes the client; Init opens a new one.
        /// </summary>
        public void UnInit()
        {
            if (!IsInit)
            {
                return;
            }
            IsInit = false;
            lock (netLock)
            {
                netTimer?.Dispose();
                netTimer = null;
            }
            MainClient.Dispose();
            MainClient = null;
        }

        public void Dispose()
        {
            UnInit();
        }

        /// <summary>
        /// Sends this token in the X-Authorization header from now on (an empty one sends none).
        /// </summary>
        public void SetToken(string token)
        {
            Token = token;
            HttpClient client = MainClient;
            if (client != null)
            {
                client.DefaultRequestHeaders.Remove(TokenHeader);
                if (!string.IsNullOrEmpty(token))
                {
                    client.DefaultRequestHeaders.TryAddWithoutValidation(TokenHeader, token);
                }
            }
        }

        /// <summary>
        /// Moves the client to another service address. A new HttpClient is made, since one that
        /// has sent requests cannot change its address; requests still running on the old one
        /// finish there.
        /// </summary>
        public void SetSevice(string baseUrl)
        {
            this.baseUrl = baseUrl;
            if (IsInit)
            {
                MainClient = CreateClient();
            }
        }

        /// <summary>
        /// Checks the network now and then every 5 seconds; OnNetChanged is told whenever the
        /// state or the machine's addresses change.
        /// </summary>
        protected void StartNetworkStatusMonitor()
        {
            lock (netLock)
            {
                if (netTimer != null)
                {
                    return;
                }
                netTimer = new Timer(CheckNetworkStatus, null, 0, NetCheckPeriod);
            }
        }

        /// <summary>
        /// Records the new state and, when it changed, tells the process's modules on the event
        /// bus (NetChangedEventData); subclasses pass it on first and can still read the old one.
        /// </summary>
        protected virtual void OnNetChanged(bool isNetError)
        {
            Log.Info("网络状态变化 IsNetError:" + isNetError + " IPs:" + string.Join(",", CurIPs));
            bool changed = IsNetError != isNetError;
            IsNetError = isNetError;
            if (changed)
            {
                EventBus.GetInstance().AsycTriggerAction(new NetChangedEventData(isNetError, this));
            }
        }

        /// <summary>
        /// POSTs the fields as JSON (or as a form, see the string overload).
        /// </summary>
        protected virtual Task<T> PostUrlMetod<T>(string url, Dictionary<string, object> dict, string contentType = "application/json")
            where T : ResultBase, new()
        {
            return PostUrlMetod<T>(url, JsonConvert.SerializeObject(dict), contentType);
        }

        /// <summary>
        /// POSTs data, a JSON text. With the form content type its fields are sent as form
        /// fields; every value must then be a string.
        /// </summary>
        protected Task<T> PostUrlMetod<T>(string url, string data, string contentType)
            where T : ResultBase, new()
        {
            HttpContent content;
            if (contentType == FormContentType)
            {
                content = new FormUrlEncodedContent(JsonConvert.DeserializeObject<Dictionary<string, string>>(data));
            }
            else
            {
                content = new StringContent(data ?? string.Empty, Encoding.UTF8, contentType);
            }
            return PostUrlMetod<T>(url, content);
        }

        /// <summary>
        /// POSTs content as it is (multipart form data, say).
        /// </summary>
        protected async Task<T> PostUrlMetod<T>(string url, HttpContent content)
            where T : ResultBase, new()
        {
            HttpClient client = MainClient;
            ResultBase<HttpContent> response = await SendAsync(() => client.PostAsync(url, content)).ConfigureAwait(false);
            return await ReadResult<T>(url, response).ConfigureAwait(false);
        }

        protected async Task<T> GetAsync<T>(string url) where T : ResultBase, new()
        {
            ResultBase<HttpContent> response = await GetAsync(url).ConfigureAwait(false);
            return await ReadResult<T>(url, response).ConfigureAwait(false);
        }

        /// <summary>
        /// GETs url (relative to the service, or absolute) and hands back the raw answer: Code is
        /// the HTTP status and Content the body, or Code 0 and a Message when no answer came.
        /// </summary>
        protected Task<ResultBase<HttpContent>> GetAsync(string url)
        {
            HttpClient client = MainClient;
            return SendAsync(() => client.GetAsync(url));
        }

        private HttpClient CreateClient()
        {
            HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(timeoutSeconds) };
            Uri uri;
            if (Uri.TryCreate(baseUrl, UriKind.Absolute, out uri))
            {
                client.BaseAddress = uri;
            }
            else
            {
                Log.Warn("HttpInterfaces: 服务地址无效 " + baseUrl);
            }
            if (!string.IsNullOrEmpty(Token))
            {
                client.DefaultRequestHeaders.TryAddWithoutValidation(TokenHeader, Token);
            }
            return client;
        }

        private async Task<ResultBase<HttpContent>> SendAsync(Func<Task<HttpResponseMessage>> send)
        {
            try
            {
                HttpResponseMessage response = await send().ConfigureAwait(false);
                return new ResultBase<HttpContent>
                {
                    Success = response.IsSuccessStatusCode,
                    Code = (int)response.StatusCode,
                    Message = response.ReasonPhrase,
                    Content = response.Content
                };
            }
            catch (HttpRequestException ex)
            {
                Log.Error("HttpInterfaces", ex);
                // As the parts' own request code does: a name that does not resolve is the user's
                // network, any other failure to reach the service is the server's.
                return new ResultBase<HttpContent>
                {
                    Message = ex.HttpRequestError == HttpRequestError.NameResolutionError ? NetErrorMessage : ServerErrorMessage
                };
            }
            catch (TaskCanceledException ex) when (ex.InnerException is TimeoutException)
            {
                Log.Error("HttpInterfaces timeout", ex);
                return new ResultBase<HttpContent> { Message = NetErrorMessage };
            }
        }

        private async Task<T> ReadResult<T>(string url, ResultBase<HttpContent> response) where T : ResultBase, new()
        {
            if (response.IsSuccessStatusCode)
            {
                string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                T result = JsonConvert.DeserializeObject<T>(json);
                if (result != null)
                {
                    return result;
                }
            }
            Log.Error(url + " " + response.Code + ":" + response.Message);
            return new T
            {
                Success = false,
                Code = response.Code,
                Message = response.Code == 0 ? response.Message : response.Code + ":" + (response.IsSuccessStatusCode ? ServerErrorMessage : response.Message)
            };
        }

        private void CheckNetworkStatus(object state)
        {
            try
            {
                List<string> ips = BasicUtil.GetIP();
                bool isNetError = ips.Count == 0;
                lock (netLock)
                {
                    if (netTimer == null || (isNetError == IsNetError && ips.SequenceEqual(CurIPs)))
                    {
                        return;
                    }
                    CurIPs = ips;
                    OnNetChanged(isNetError);
                }
            }
            catch (Exception ex)
            {
                Log.Error("CheckNetworkStatus", ex);
            }
        }
    }
}
