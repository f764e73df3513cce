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

        public event Action<object, bool> UpLoadFileCompleted;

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
