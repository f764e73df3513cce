using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Com.Zenvelin.Constant;
using Com.Zenvelin.MateAddin.Interaction.WebInteraction.Model;
using Com.Zenvelin.Web;
using Com.Zenvelin.Web.Model;

namespace Com.Zenvelin.MateAddin.Interaction.WebInteraction
{
    /// <summary>
    /// MateAddin's client of the file service: the user's settings (the same calls as 020's
    /// Com.Zenvelin.VelriVan.WebInteraction.WebInterfaces GetUserConfig/SetUserConfig) and the
    /// cloud pictures the whiteboard adds (those of 005's Com.Zenvelin.Mate.WebInteraction
    /// .WebInterfaces GetImageToWhriteBoard/GetUrlImage). Failures come back as results, never as
    /// exceptions.
    /// </summary>
    public class MateWebInterfaces : HttpInterfaces
    {
        private const string NetErrorMessage = "网络异常，请检查网络设置";
        private const string SystemError = "系统异常，请稍后重试";

        private static MateWebInterfaces main;

        private MateWebInterfaces() : base(Constants.BaseUrl, 20)
        {
            StartNetworkStatusMonitor();
        }

        public static MateWebInterfaces Main
        {
            get
            {
                if (main == null)
                {
                    main = new MateWebInterfaces();
                }
                return main;
            }
        }

        /// <summary>
        /// The token comes with the service address (GET_TOKEN's "service"), so the client moves
        /// to Constants.BaseUrl as well.
        /// </summary>
        public new void SetToken(string token)
        {
            SetSevice(Constants.BaseUrl);
            base.SetToken(token);
        }

        public Task<ResultBase<Dictionary<string, object>>> GetUserConfig()
        {
            return Post<ResultBase<Dictionary<string, object>>>("/service-file/userConf/get", new Dictionary<string, object>());
        }

        public Task<ResultBase<object>> SetUserConfig(string propertyName, object propertyValue)
        {
            return Post<ResultBase<object>>("/service-file/userConf/set", new Dictionary<string, object>
            {
                { "propertyName", propertyName },
                { "propertyValue", propertyValue }
            });
        }

        /// <summary>
        /// Puts the cloud drive's picture cloudFileId on the whiteboard: the answer is its size.
        /// </summary>
        public Task<ResultBase<CloudImgModel>> GetImageToWhriteBoard(long cloudFileId)
        {
            return Post<ResultBase<CloudImgModel>>("/service-file/whiteboard/cloudImage", new Dictionary<string, object> { { "fileId", cloudFileId } });
        }

        /// <summary>
        /// The body of the file id: the picture, or the service's JSON error. A failed request
        /// gives null.
        /// </summary>
        public async Task<Stream> GetUrlImage(string id)
        {
            ResultBase<HttpContent> response = await GetAsync("/service-file/whiteboard/download?id=" + Uri.EscapeDataString(id ?? "")).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                Log.Error("GetUrlImage " + id + " " + response.Code + ":" + response.Message);
                return null;
            }
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        private async Task<T> Post<T>(string url, Dictionary<string, object> dict) where T : ResultBase, new()
        {
            if (IsNetError)
            {
                return new T { Message = NetErrorMessage };
            }
            try
            {
                return await PostUrlMetod<T>(url, dict).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error(url, e);
                return new T { Message = SystemError };
            }
        }
    }
}
