using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Com.Zenvelin
{
    /// <summary>
    /// Uploads the collected log archive to the server: a multipart POST of the file and its
    /// fields to {BaseUrl}/service-file/log/upload (LogUploadUrl in config.ini overrides it).
    /// UpLoadFileCompleted tells whether the server took it.
    /// </summary>
    public class ServiceInteraction
    {
        private static ServiceInteraction main;

        public static ServiceInteraction Main
        {
            get { return main ?? (main = new ServiceInteraction()); }
        }

        private string token;

        public event Action<object, bool> UpLoadFileCompleted;

        /// <summary>
        /// The sign-in token sent with the uploads (X-Authorization) from now on.
        /// </summary>
        public void SetToken(string token)
        {
            this.token = token;
        }

        /// <summary>
        /// Signed out: uploads go without a token.
        /// </summary>
        public void UnInit()
        {
            token = null;
        }

        public string UploadUrl
        {
            get { return GlobalConfig.GetConfigValue("LogUploadUrl", Constants.BaseUrl + "/service-file/log/upload"); }
        }

        public void UploadLogFile(string file, Dictionary<string, object> fields)
        {
            Task.Run(async () =>
            {
                bool success = false;
                try
                {
                    using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromMinutes(5) })
                    using (MultipartFormDataContent content = new MultipartFormDataContent())
                    using (FileStream stream = File.OpenRead(file))
                    {
                        if (!string.IsNullOrEmpty(token))
                        {
                            client.DefaultRequestHeaders.TryAddWithoutValidation("X-Authorization", token);
                        }
                        foreach (var item in fields)
                        {
                            content.Add(new StringContent(item.Value?.ToString() ?? ""), item.Key);
                        }
                        content.Add(new StreamContent(stream), "file", Path.GetFileName(file));
                        using (HttpResponseMessage response = await client.PostAsync(UploadUrl, content))
                        {
                            success = response.IsSuccessStatusCode;
                            LogUtil.Log.Info("UploadLogFile " + file + ": " + (int)response.StatusCode);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Log.Error("UploadLogFile " + file, ex);
                }
                UpLoadFileCompleted?.Invoke(this, success);
            });
        }
    }
}
