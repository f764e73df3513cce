/*
 * HTTP client for the file service, built on HttpInterfaces with Constants.BaseUrl. It starts
 * network-status monitoring on construction and copies each status change into
 * GlobalProperty.IsNetError, which the user-config calls read before sending. Its requests return
 * a ResultBase carrying a message in place of a thrown exception. It also implements ITask, so
 * TaskManager can initialize and un-initialize it through the base class's Init and UnInit.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.VelriVan.DataCenter;
using Com.Zenvelin.VelriVan.TaskCenter;
using Com.Zenvelin.Web;
using Com.Zenvelin.Web.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Com.Zenvelin.DataModel;

namespace Com.Zenvelin.VelriVan.WebInteraction
{
    public class WebInterfaces : HttpInterfaces, ITask, IDisposable
    {
        static WebInterfaces main;

        WebInterfaces() : base(Constants.BaseUrl, 20)
        {
            // Monitoring starts as soon as the singleton is built, before any Init call.
            StartNetworkStatusMonitor();
        }

        public static WebInterfaces Instances()
        {
            if (main == null)
            {
                main = new WebInterfaces();
            }
            return main;
        }
        /// <summary>
        /// 释放资源
        /// </summary>
        public static bool UnInstances()
        {
            if (main == null)
            {
                return true;
            }

            main.Dispose();

            return true;
        }
        protected override async Task<T> PostUrlMetod<T>(string url, Dictionary<string, object> dict, string contentType = "application/json")
        {
            return await base.PostUrlMetod<T>(url, dict, contentType);
        }

        public async Task<ResultBase<StorageInfo>> GetStorageInfo()
        {
            ResultBase<StorageInfo> result = null;
            try
            {
                // An empty body is posted. On any exception the error is logged and a new result
                // holding a network-error message is returned. This call does not check IsNetError
                // first.
                result = await PostUrlMetod<ResultBase<StorageInfo>>("/service-file/userFile/getStorageInfo", new Dictionary<string, object>(), "application/json");
                return result;
            }
            catch (Exception e)
            {
                Log.Error("GetStages", e);
                result = new ResultBase<StorageInfo> { Message = "网络异常，请检查网络设置" };
            }
            return result;
        }

        public async Task<ResultBase<Dictionary<string, object>>> GetUserConfig()
        {
            ResultBase<Dictionary<string, object>> result = new ResultBase<Dictionary<string, object>>();
            Dictionary<string, object> urlParams = new Dictionary<string, object>(); ;
            try
            {
                // If the monitor last reported a network error, no request is sent and a result
                // holding only a network-error message is returned at once.
                if (GlobalProperty.Instance.IsNetError)
                {
                    result.Message = "网络异常，请检查网络设置";
                    return result;
                }
                result = await PostUrlMetod<ResultBase<Dictionary<string, object>>>("/service-file/userConf/get", urlParams, "application/json");
                return result;
            }
            catch (Exception e)
            {
                Log.Error("GetUserConfig:", e);
                // On a failure, the result created above gets a general system-error message,
                // which differs from the network message used when IsNetError is set.
                result.Message = "系统异常，请稍后重试";
            }
            return result;
        }

        public async Task<ResultBase<object>> SetUserConfig(string propertyName, object propertyValue)
        {
            ResultBase<object> result = new ResultBase<object>();
            // The setting's name and value go into the JSON body as propertyName and
            // propertyValue.
            Dictionary<string, object> urlParams = new Dictionary<string, object>{
                {"propertyName",propertyName},
                {"propertyValue",propertyValue}
            }; ;
            try
            {
                if (GlobalProperty.Instance.IsNetError)
                {
                    result.Message = "网络异常，请检查网络设置";
                    return result;
                }

                // Follows the same flow as GetUserConfig: the request is skipped on a known
                // network error, and an exception yields a system-error message.
                result = await PostUrlMetod<ResultBase<object>>("/service-file/userConf/set", urlParams, "application/json");
                return result;
            }
            catch (Exception e)
            {
                Log.Error("SetUserConfig:", e);
                result.Message = "系统异常，请稍后重试";
            }
            return result;
        }

        /// <summary>
        /// 网络状态监测事件
        /// </summary>
        /// <param name="isNetError"></param>
        protected override void OnNetChanged(bool isNetError)
        {
            // The global flag is updated before the base handler runs, so code reached through the
            // base handler already sees the new state.
            GlobalProperty.Instance.IsNetError = isNetError;
            base.OnNetChanged(isNetError);
        }

        /// <summary>
        /// These explicit ITask members forward to HttpInterfaces' own IsInit, Init and UnInit, so
        /// TaskManager's disposal reaches the base UnInit.
        /// </summary>
        bool ITask.IsInit
        {
            get
            {
                return IsInit;
            }
        }

        void ITask.Init()
        {
            base.Init();
        }

        void ITask.UnInit()
        {
            base.UnInit();
        }
    }
}
