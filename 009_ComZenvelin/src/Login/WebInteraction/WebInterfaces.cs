/*
 * Wraps the program's HTTP calls to the file service in a singleton built on HttpInterfaces with
 * Constants.BaseUrl. Each request method posts to or gets a JSON endpoint and turns any exception
 * into a ResultBase that carries only a Message, so callers inspect the result rather than catch.
 * The two user-config methods also return early, without a request, while GlobalProperty reports a
 * network error. Network monitoring starts in the constructor, and OnNetChanged copies each status
 * into GlobalProperty and raises OnNetChangedHandle when the state changes.
 * MyProgressChangedEventArgs converts a byte count into a whole-number percentage.
 */
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Login.FileModel;
using Com.Zenvelin.Login.Model;
using Com.Zenvelin.Web;
using Com.Zenvelin.Web.Model;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Com.Zenvelin.Web.HttpHandle;

namespace Com.Zenvelin.Login.WebInteraction
{
    public class WebInterfaces : HttpInterfaces
    {
        private static WebInterfaces main;

        /// <summary>
        /// Raised with the new error state and the current IP list, but only when the state differs
        /// from the one the base class holds.
        /// </summary>
        public event Action<bool, List<string>> OnNetChangedHandle;

        public static WebInterfaces Main
        {
            get
            {
                if (main == null)
                {
                    main = new WebInterfaces();
                }
                return main;
            }
        }

        private WebInterfaces()
            : base(Constants.BaseUrl, 5d)
        {
            // Monitoring begins as soon as the singleton is built, so the first Main access also
            // starts it.
            StartNetworkStatusMonitor();
        }

        /// <summary>
        /// UnInit runs on the old instance before the field is cleared. The next Main access builds
        /// a new instance and restarts monitoring.
        /// </summary>
        public static void UnMain()
        {
            if (main != null)
            {
                main.UnInit();
                main = null;
            }
        }

        #region 客户端-接口化


        /// <summary>
        /// 升级-分页，最新
        /// </summary>
        /// <param name="appType"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public async Task<ResultBase<AppVersion>> GetAppFilePage(string appType, string version)
        {
            ResultBase<AppVersion> result = null;
            // Always asks for page 1 with isLatest false. The caller controls only the app type
            // and version.
            Dictionary<string, object> dict = new Dictionary<string, object>()
            {
                {"appType",appType },
                {"appVersion",version },
                {"pageNum",1 },
                {"isLatest",false }
            };
            try
            {
                result = await PostUrlMetod<ResultBase<AppVersion>>("/service-file/appFile/getLatestVersion", dict, "application/json");
                return result;
            }
            catch (Exception ex)
            {
                Log.Error("", ex);
                // Any exception is logged and becomes a result with only Message set.
                return new ResultBase<AppVersion>() { Message = "系统异常，请稍后重试" };
            }
        }

        /// <summary>
        /// 获取系统公告
        /// </summary>
        /// <returns></returns>
        public async Task<ResultBase<string>> GetSystemNotice()
        {
            ResultBase<string> result = null;
            try
            {
                // A parameterless GET. Unlike the config calls, it is attempted even while a
                // network error is flagged.
                result = await GetAsync<ResultBase<string>>("/service-file/sysNotice/getSysNotice");
            }
            catch (Exception ex)
            {
                Log.Error("", ex);
                return new ResultBase<string>() { Message = "系统异常，请稍后重试" };
            }

            return result;
        }

        /// <summary>
        /// 获取用户云空间
        /// </summary>
        /// <returns></returns>
        public async Task<ResultBase<StorageInfo>> GetStorageInfo()
        {
            ResultBase<StorageInfo> result = null;
            try
            {
                // Posts an empty JSON body. The user is not named in the request.
                result = await base.PostUrlMetod<ResultBase<StorageInfo>>("/service-file/userFile/getStorageInfo", new Dictionary<string, object>(), "application/json");
                return result;
            }
            catch (Exception ex)
            {
                Log.Error("GetStages", ex);
                return new ResultBase<StorageInfo>() { Message = "网络异常，请检查网络设置" };
            }
        }

        /// <summary>
        /// 获取用户配置
        /// </summary>
        /// <returns></returns>
        public async Task<ResultBase<Dictionary<string, object>>> GetUserConfig()
        {
            // Created up front so that the early network-error return and the catch block both
            // have an object on which to set Message.
            ResultBase<Dictionary<string, object>> result = new ResultBase<Dictionary<string, object>>();
            Dictionary<string, object> dict = new Dictionary<string, object>();
            try
            {
                // While the last network check reported an error, this returns without sending
                // anything.
                if (GlobalProperty.Instance.IsNetError)
                {
                    result.Message = "网络异常，请检查网络设置";
                    return result;
                }

                result = await PostUrlMetod<ResultBase<Dictionary<string, object>>>("/service-file/userConf/get", dict, "application/json");
                return result;
            }
            catch (Exception ex)
            {
                Log.Error("GetUserConfig:", ex);
                // If the await threw, result is still the instance created at the top, because the
                // assignment never happened.
                result.Message = "系统异常，请稍后重试";
            }

            return result;
        }

        /// <summary>
        /// 修改用户配置
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="propertyValue"></param>
        /// <returns></returns>
        public async Task<ResultBase<Object>> SetUserConfig(string propertyName, Object propertyValue)
        {
            ResultBase<Object> result = new ResultBase<object>();
            // The server receives a single name and value pair per call, so setting several
            // options takes several requests.
            Dictionary<string, object> dict = new Dictionary<string, object>()
            {
                 { "propertyName", propertyName},
                 { "propertyValue", propertyValue},
            };
            try
            {
                if (GlobalProperty.Instance.IsNetError)
                {
                    result.Message = "网络异常，请检查网络设置";
                    return result;
                }

                result = await PostUrlMetod<ResultBase<Object>>("/service-file/userConf/set", dict, "application/json");
                return result;
            }
            catch (Exception ex)
            {
                Log.Error("SetUserConfig:", ex);
                result.Message = "系统异常，请稍后重试";
            }

            return result;
        }
        #endregion

        /// <summary>
        /// The comparison reads the base class's IsNetError before base.OnNetChanged runs. For
        /// example, a stored false with an incoming true raises the event with true. GlobalProperty
        /// is updated on every call, changed or not.
        /// </summary>
        protected override void OnNetChanged(bool isNetError)
        {
            GlobalProperty.Instance.IsNetError = isNetError;
            if (IsNetError != isNetError && OnNetChangedHandle != null)
            {
                OnNetChangedHandle(isNetError, CurIPs);
            }
            base.OnNetChanged(isNetError);
        }
    }


    /// <summary>
    /// Progress event arguments that keep the raw byte counts next to the percentage that
    /// ProgressChangedEventArgs exposes.
    /// </summary>
    public class MyProgressChangedEventArgs : ProgressChangedEventArgs
    {
        public static readonly MyProgressChangedEventArgs Empty;

        private long bytes;
        private long totalBytes;

        /// <summary>
        /// The percentage is bytes*100/totalBytes, computed in double and then truncated by the int
        /// cast. For example, 512 of 2048 gives 25, and 2047 of 2048 gives 99, not 100.
        /// </summary>
        public MyProgressChangedEventArgs(long bytes, long totalBytes)
            : base((int)(bytes * 100d / totalBytes), null)
        {
            this.bytes = bytes;
            this.totalBytes = totalBytes;
        }

        public long Bytes
        {
            get
            {
                return bytes;
            }
        }

        public long TotalBytes
        {
            get
            {
                return totalBytes;
            }
        }
    }
}
