using Com.Zenvelin.Constant;
using Com.Zenvelin.Mate.Interaction.WebInteraction.Model;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Web;
using Com.Zenvelin.Web.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Com.Zenvelin.Mate.WebInteraction
{
    /// <summary>
    /// The whiteboard's client of the file service (/service-file/whiteboard/...): the user's
    /// whiteboard files, their pages, the files (page thumbnails, pictures) by id, up and down,
    /// and the user settings. Pages are read with their shapes (ShapeConverter).
    /// </summary>
    public class WebInterfaces : HttpInterfaces
    {
        private static WebInterfaces main;

        private WebInterfaces() : base(Constants.BaseUrl, 20)
        {
            StartNetworkStatusMonitor();
        }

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

        /// <summary>
        /// The user's whiteboard files, newest first (pageSize of them from page pageIndex);
        /// lastModifiedTime, when given, is passed on to the service.
        /// </summary>
        public Task<ResultBase<FileCollection>> GetWhiteboardList(int pageIndex, int pageSize, long? lastModifiedTime)
        {
            string url = string.Format("/service-file/whiteboard/list?pageIndex={0}&pageSize={1}", pageIndex, pageSize);
            if (lastModifiedTime != null)
            {
                url += "&lastModifiedTime=" + lastModifiedTime;
            }
            return GetFile<FileCollection>(url);
        }

        /// <summary>
        /// The file with all its pages.
        /// </summary>
        public Task<ResultBase<FileContent>> GetPageList(string fileId)
        {
            return GetFile<FileContent>("/service-file/whiteboard/pages?fileId=" + Uri.EscapeDataString(fileId));
        }

        /// <summary>
        /// The file with pageSize of its pages, from pageIndex pages after the page pageId on.
        /// </summary>
        public Task<ResultBase<FileContent>> GetUserFileById(string fileId, string pageId, int pageSize, int pageIndex)
        {
            return GetFile<FileContent>(string.Format("/service-file/whiteboard/get?fileId={0}&pageId={1}&pageSize={2}&pageIndex={3}",
                Uri.EscapeDataString(fileId), Uri.EscapeDataString(pageId), pageSize, pageIndex));
        }

        public Task<ResultBase<object>> CreateFile(FileContent file)
        {
            return PostUrlMetod<ResultBase<object>>("/service-file/whiteboard/create", JsonConvert.SerializeObject(file), "application/json");
        }

        /// <summary>
        /// The body of the file id (a page's thumbnail, a picture): the picture, or the service's
        /// JSON error; null when no answer came.
        /// </summary>
        public async Task<Stream> GetUrlImage(string id)
        {
            ResultBase<HttpContent> response = await GetAsync("/service-file/whiteboard/download?id=" + Uri.EscapeDataString(id ?? "")).ConfigureAwait(false);
            if (response.Content == null)
            {
                Log.Error("GetUrlImage " + id + ": " + response.Message);
                return null;
            }
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Puts the cloud drive's picture cloudFileId on the whiteboard: the answer is its size and
        /// the id of the whiteboard's copy.
        /// </summary>
        public Task<ResultBase<CloudImgModel>> GetImageToWhriteBoard(long cloudFileId)
        {
            return PostUrlMetod<ResultBase<CloudImgModel>>("/service-file/whiteboard/cloudImage", new Dictionary<string, object> { { "fileId", cloudFileId } });
        }

        /// <summary>
        /// Uploads the local file (a page thumbnail, a picture) under id, the id download?id=
        /// then serves it by. Code 0 means the service was not reached.
        /// </summary>
        public async Task<ResultBase<object>> UploadFile(string id, string file)
        {
            using (FileStream stream = File.OpenRead(file))
            using (MultipartFormDataContent content = new MultipartFormDataContent
            {
                { new StringContent(id), "id" },
                { new StreamContent(stream), "file", Path.GetFileName(file) },
            })
            {
                return await PostUrlMetod<ResultBase<object>>("/service-file/whiteboard/upload", content).ConfigureAwait(false);
            }
        }

        public Task<ResultBase<object>> SetUserConfig(string propertyName, bool propertyValue)
        {
            return PostUrlMetod<ResultBase<object>>("/service-file/userConf/set", new Dictionary<string, object>
            {
                { "propertyName", propertyName },
                { "propertyValue", propertyValue }
            });
        }

        private async Task<ResultBase<T>> GetFile<T>(string url)
        {
            ResultBase<HttpContent> response = await GetAsync(url).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                Log.Error(url + " " + response.Code + ":" + response.Message);
                return new ResultBase<T> { Code = response.Code, Message = response.Message };
            }
            string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return JsonConvert.DeserializeObject<ResultBase<T>>(json, new ShapeConverter());
        }
    }
}
