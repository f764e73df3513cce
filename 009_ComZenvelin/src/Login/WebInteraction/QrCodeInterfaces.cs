/*
 * Requests a device-code QR code from the authorization service through one lazily created shared
 * instance built on HttpInterfaces. The dictionary of fields is serialized to JSON and passed to
 * the base class's string overload of PostUrlMetod. Any exception becomes a failed Auth2QrCode
 * with a generic message. This class has no token polling and passes 5 to the base constructor.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Collections.Generic;
using Com.Zenvelin.Web.Model;
using System.Net.Http;
using EventCore;

namespace Com.Zenvelin.Login.WebInteraction
{
    public class QrCodeInterfaces : HttpInterfaces
    {
        private static QrCodeInterfaces main = null;
        private const string clientid = "YOUR_CLIENT_ID";
        private const string clientSecret = "YOUR_CLIENT_SECRET";
        public static QrCodeInterfaces Main
        {
            get
            {
                if (null == main)
                {
                    main = new QrCodeInterfaces();
                }
                return main;
            }
        }
        private QrCodeInterfaces() : base(Constants.AuthBaseUrl, 5)
        {

        }
        /// <summary>
        /// Sends client_id with response_type "device_code"; callers never see an exception, only a
        /// model whose Success is false.
        /// </summary>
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
                return new Auth2QrCode() { Message = "系统异常，请稍后重试", Success = false };
            }
        }

        /// <summary>
        /// Serializes the dictionary to JSON so the base string overload receives the same url and
        /// content type.
        /// </summary>
        protected override async Task<T> PostUrlMetod<T>(string url, Dictionary<string, object> dict, string contentType = "application/x-www-form-urlencoded")
        {
            string data = JsonConvert.SerializeObject(dict);
            return await PostUrlMetod<T>(url, data, contentType);
        }
    }
}
