/*
 * Wraps the server's file endpoints in one shared client reached through Main. JSON calls go
 * through Post, which turns a thrown exception into a failed result of the expected type, and
 * Convert rewraps an answer when its content is mapped to CloudFileModel. An upload runs init,
 * then sends its parts under a semaphore, then calls complete with the collected part tags. A
 * download first checks the URL synchronously, then hands the ranged fetch to a background task
 * that writes one temp file per range, joins them and reports through the EventBus. Per-transfer
 * state such as tags and progress counters is changed under locks because parts finish
 * concurrently.
 */
using Com.Zenvelin.Cloud.Events;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Cloud.WebInteraction.Model;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web;
using Com.Zenvelin.Web.Model;
using EventCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace Com.Zenvelin.Cloud.WebInteraction
{
    /// <summary>
    /// The client of the user's cloud drive (/service-file/userFile/...): lists, folder and file
    /// operations, uploads in parts and downloads in ranges. Every call answers a ResultBase; a
    /// request that fails comes back with Success false and a message, never as an exception.
    /// </summary>
    public class CloudDiskWebInterfaces : HttpInterfaces
    {
        /// <summary>
        /// Message given to every result built here from a caught exception, so callers get one
        /// text instead of exception details.
        /// </summary>
        private const string SystemError = "系统异常，请稍后重试";
        /// <summary>
        /// Placeholder query that callers' URLs may carry; DownloadPart and GetDownloadWbThumbnail
        /// cut it out before requesting.
        /// </summary>
        private const string TokenQuery = "?X-Authorization=${X-Authorization}";

        /// <summary>
        /// Uploads go in parts of 1 MB; downloads in ranges of 100 KB times k, k the least that
        /// keeps a file within 5000 ranges.
        /// </summary>
        private const int UploadPartSize = 1024 * 1024;
        private const int DownloadPartSize = 1024 * 100;
        /// <summary>
        /// With 100 KB ranges, files up to 102,400 × 5000 = 512,000,000 bytes use the base size;
        /// past that, the range grows in steps of 100 KB.
        /// </summary>
        private const int MaxDownloadParts = 5000;

        /// <summary>
        /// Created lazily on the first read of Main and then shared by every caller.
        /// </summary>
        private static CloudDiskWebInterfaces main;

        /// <summary>
        /// Private, so instances come only from Main.
        /// </summary>
        private CloudDiskWebInterfaces() : base(Constants.BaseUrl, 40)
        {
        }

        public static CloudDiskWebInterfaces Main
        {
            get
            {
                // The first call creates the instance; later calls return the same one.
                if (main == null)
                {
                    main = new CloudDiskWebInterfaces();
                }
                return main;
            }
        }

        /// <summary>
        /// The files of a folder (id; null asks for every file of the user), only those changed
        /// after lastCheckTime when it is given. LastModifiedTime of the answer is the time to
        /// ask from next.
        /// </summary>
        public async Task<ResultBase<CloudFileCollection>> GetUserFileList(long? id, long? lastCheckTime = null)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            // Keys are added only for given values, so a missing id or time is left out of the
            // body rather than sent as null.
            if (id != null)
            {
                dict.Add("parentId", id);
            }
            if (lastCheckTime != null)
            {
                dict.Add("lastModifiedTime", lastCheckTime);
            }
            ResultBase<List<CloudFileInfo>> result = await Post<ResultBase<List<CloudFileInfo>>>("/service-file/userFile/list", dict).ConfigureAwait(false);
            // A failed or empty answer has null Content, which is replaced by an empty list so the
            // collection is always built; Convert keeps Success, Code, Message and
            // LastModifiedTime from the raw answer.
            return Convert(result, new CloudFileCollection((result.Content ?? new List<CloudFileInfo>()).Select(f => f.ToModel())));
        }

        public Task<ResultBase<string>> UserFileDelete(List<long> ids)
        {
            return Post<ResultBase<string>>("/service-file/userFile/delete", new Dictionary<string, object> { { "ids", ids } });
        }

        public Task<UrlResult> UserFileRename(long id, string name)
        {
            return Post<UrlResult>("/service-file/userFile/rename", new Dictionary<string, object> { { "id", id }, { "name", name } });
        }

        /// <summary>
        /// Moves the file into folder parentId; the answer is the file as it now is (its name
        /// may have changed to avoid a clash).
        /// </summary>
        public async Task<ResultBase<CloudFileModel>> UserFileMoveTo(long id, long parentId)
        {
            ResultBase<CloudFileInfo> result = await Post<ResultBase<CloudFileInfo>>("/service-file/userFile/move", new Dictionary<string, object> { { "id", id }, { "parentId", parentId } }).ConfigureAwait(false);
            // Content may be null on failure, hence the ?.; the status fields pass through Convert
            // unchanged.
            return Convert(result, result.Content?.ToModel());
        }

        public async Task<ResultBase<CloudFileModel>> CreateDir(string name, long parentId)
        {
            ResultBase<CloudFileInfo> result = await Post<ResultBase<CloudFileInfo>>("/service-file/userFile/createDir", new Dictionary<string, object> { { "name", name }, { "parentId", parentId } }).ConfigureAwait(false);
            return Convert(result, result.Content?.ToModel());
        }

        /// <summary>
        /// Uploads the file at filePath as model (its Name, Md5 and parent folder): the upload is
        /// opened, the parts sent two at a time, each with its MD5, and the upload closed with
        /// the list of parts. model counts the parts sent; the answer is the file as stored.
        /// </summary>
        public async Task<ResultBase<CloudFileModel>> UploadFile(CloudFileModel model, string filePath)
        {
            try
            {
                FileInfo info = new FileInfo(filePath);
                // A linked parent model wins over the stored ParentId, so the file goes to the
                // folder it is attached to in memory.
                long parentId = model.ParentModel != null ? model.ParentModel.Id : model.ParentId;
                ResultBase<FileInitModel> init = await Post<ResultBase<FileInitModel>>("/service-file/userFile/upload/init", new Dictionary<string, object>
                {
                    { "fileName", model.Name }, { "md5", model.Md5 }, { "size", info.Length }, { "parentId", parentId }
                }).ConfigureAwait(false);
                // Init failed (Post has already logged any exception), so that failure is returned
                // retyped with no file.
                if (!init.Success || init.Content == null)
                {
                    return Convert<FileInitModel, CloudFileModel>(init, null);
                }
                FileInitModel upload = init.Content;
                // The init answer is reused as the upload's state: local path, parent, the part
                // list filled below and Tags filled as parts succeed.
                upload.ParentId = parentId;
                upload.FilePathTemp = filePath;
                model.UploadId = upload.UploadId;
                // One chunk per 1 MB step, the last one shorter. A 2,621,440-byte file gives parts
                // 1–3 of 1,048,576, 1,048,576 and 524,288 bytes. An empty file gives no parts and
                // goes straight to complete with no tags.
                for (long start = 0; start < info.Length; start += UploadPartSize)
                {
                    upload.Chunks.Add(new ChunkModel
                    {
                        PartNumber = upload.Chunks.Count + 1,
                        PartSize = UploadPartSize,
                        PartNewSize = Math.Min(UploadPartSize, info.Length - start),
                        UploadId = upload.UploadId,
                        FileName = model.Name,
                        FileFullName = info,
                    });
                }
                // Progress counters live on model so a view bound to it can follow;
                // UploadSuccessPartCount rises as each part is accepted.
                model.UploadPartCount = upload.Chunks.Count;
                model.UploadSuccessPartCount = 0;
                ResultBase<string>[] parts;
                // At most MaxActiveNum parts (a value from the init answer) are in flight. All
                // part tasks are created at once, but each waits for a slot first. The semaphore
                // is disposed only after WhenAll, once every task has released it.
                using (SemaphoreSlim slots = new SemaphoreSlim(upload.MaxActiveNum))
                {
                    parts = await Task.WhenAll(upload.Chunks.Select(async chunk =>
                    {
                        await slots.WaitAsync().ConfigureAwait(false);
                        try
                        {
                            return await UploadPart(chunk, model, upload).ConfigureAwait(false);
                        }
                        finally
                        {
                            slots.Release();
                        }
                    })).ConfigureAwait(false);
                }
                // Every part is attempted even if one fails; WhenAll keeps input order, so the
                // first failure by part number is returned and complete is not called.
                ResultBase<string> failed = parts.FirstOrDefault(p => !p.Success);
                if (failed != null)
                {
                    return Convert<string, CloudFileModel>(failed, null);
                }
                // Tags arrive in finishing order, so they are sorted by partNumber before the
                // server is asked to assemble the file.
                ResultBase<CloudFileInfo> done = await Post<ResultBase<CloudFileInfo>>("/service-file/userFile/upload/complete", new Dictionary<string, object>
                {
                    { "uploadId", upload.UploadId }, { "uploadKey", upload.UploadKey }, { "fileName", model.Name },
                    { "md5", model.Md5 }, { "parentId", parentId }, { "tags", upload.Tags.OrderBy(t => t.partNumber).ToList() }
                }).ConfigureAwait(false);
                return Convert(done, done.Content?.ToModel());
            }
            catch (Exception ex)
            {
                Log.Error("UploadFile " + filePath, ex);
                return new ResultBase<CloudFileModel> { Message = SystemError };
            }
        }

        /// <summary>
        /// Sends one part: hashes its exact byte range, then posts it as a multipart form with
        /// uploadId, partNumber, md5 and the bytes.
        /// </summary>
        private async Task<ResultBase<string>> UploadPart(ChunkModel chunk, CloudFileModel model, FileInitModel upload)
        {
            using (PartialStream stream = new PartialStream(chunk.FileFullName.FullName, FileMode.Open, FileAccess.Read))
            using (MD5 md5 = MD5.Create())
            {
                stream.PartSize = chunk.PartNewSize;
                // PartSize is always the full 1 MB step, so part 3 starts at 2 × 1,048,576 =
                // 2,097,152; PartNewSize limits how much is read.
                stream.BgnPosition = (chunk.PartNumber - 1) * chunk.PartSize;
                // The MD5 is sent as lower-case hex without dashes, in the same form for the form
                // field and the tag.
                chunk.Md5 = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
                // Hashing read the stream to its end; it is set back so the upload sends the same
                // bytes.
                stream.Position = 0;
                chunk.Stream = stream;
                MultipartFormDataContent content = new MultipartFormDataContent
                {
                    { new StringContent(chunk.UploadId ?? ""), "uploadId" },
                    { new StringContent(chunk.PartNumber.ToString()), "partNumber" },
                    { new StringContent(chunk.Md5), "md5" },
                    { new StreamContent(stream), "file", chunk.FileName },
                };
                // Posted straight on MainClient rather than through Post, so that a multipart body
                // can be sent. An exception here is not caught in this method; it surfaces through
                // WhenAll to UploadFile's catch.
                HttpResponseMessage response = await MainClient.PostAsync("/service-file/userFile/upload/part", content).ConfigureAwait(false);
                // A 2xx answer is read as the server's JSON result. Any other status becomes a
                // result carrying the status code and "code:reason" text.
                ResultBase<string> result = response.IsSuccessStatusCode
                    ? JsonConvert.DeserializeObject<ResultBase<string>>(await response.Content.ReadAsStringAsync().ConfigureAwait(false))
                    : new ResultBase<string> { Code = (int)response.StatusCode, Message = (int)response.StatusCode + ":" + response.ReasonPhrase };
                if (result.Success)
                {
                    // Parts finish on different threads; the lock keeps the shared tag list and
                    // the counter consistent.
                    lock (upload.Tags)
                    {
                        upload.Tags.Add(new PartTagModel { partNumber = chunk.PartNumber, partSize = chunk.PartNewSize, md5 = chunk.Md5 });
                        model.UploadSuccessPartCount++;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Starts downloading url for the file model (a CloudFileModel) and answers at once:
        /// Success means the download runs, and DownloadSuccessEventData tells how it ended, with
        /// the downloaded file beside path's name in a temp folder. Code 5757: the server does
        /// not serve the file in ranges; 5858: it answers no file. model counts the ranges done.
        /// </summary>
        public ResultBase<string> DownloadPart(string url, string path, object model)
        {
            try
            {
                url = url.Replace(TokenQuery, "");
                // ResponseHeadersRead completes once headers arrive, so the checks below do not
                // wait for the body. The call blocks the calling thread until then.
                using (HttpResponseMessage response = MainClient.SendAsync(new HttpRequestMessage(HttpMethod.Get, url), HttpCompletionOption.ResponseHeadersRead).Result)
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        return new ResultBase<string> { Code = (int)response.StatusCode, Message = response.ReasonPhrase };
                    }
                    // A JSON body here is an error answer rather than file data; its message is
                    // passed on under code 5858.
                    if (response.Content.Headers.ContentType?.MediaType == "application/json")
                    {
                        ResultBase<string> answer = JsonConvert.DeserializeObject<ResultBase<string>>(response.Content.ReadAsStringAsync().Result);
                        return new ResultBase<string> { Code = 5858, Message = answer?.Message };
                    }
                    long? length = response.Content.Headers.ContentLength;
                    // A ranged download needs both the total length and Accept-Ranges: bytes.
                    // Without either, the method answers 5757 and no download starts.
                    if (length == null || !response.Headers.AcceptRanges.Contains("bytes"))
                    {
                        return new ResultBase<string> { Code = 5757, Message = "文件不支持分段下载" };
                    }
                    // This task is not awaited: the ranges run in the background and their outcome
                    // arrives only through DownloadSuccessEventData. The probe response is
                    // disposed when the using ends, without its body being read.
                    Task.Run(() => DownloadRanges(url, path, length.Value, model));
                    return new ResultBase<string> { Success = true };
                }
            }
            catch (Exception ex)
            {
                Log.Error("DownloadPart " + url, ex);
                return new ResultBase<string> { Message = SystemError };
            }
        }

        /// <summary>
        /// Fetches the ranges six at a time into a folder of their own (%temp%\Zenvelin\name+guid,
        /// one file per range), joins them and reports the end. A range the server refuses ends
        /// the download for good (code 2000); a lost connection ends it to be tried again.
        /// </summary>
        private async Task DownloadRanges(string url, string path, long length, object model)
        {
            // model may be any object. Progress is counted only when it is a CloudFileModel, but
            // the event always carries model as given.
            CloudFileModel fileModel = model as CloudFileModel;
            // A GUID in the folder name keeps two downloads of the same name apart; the joined
            // file is also written inside that folder, under path's file name.
            DownloadPartModel download = new DownloadPartModel
            {
                PartDir = Path.Combine(Path.GetTempPath(), "Zenvelin", Path.GetFileName(path) + Guid.NewGuid().ToString("N")),
            };
            download.FileName = Path.Combine(download.PartDir, Path.GetFileName(path));
            ResultBase<string> result = new ResultBase<string>();
            try
            {
                Directory.CreateDirectory(download.PartDir);
                // The range size is 100 KB times the ceiling of length / 512,000,000. For
                // 1,000,000,000 bytes, (1,000,000,000 + 511,999,999) / 512,000,000 = 2, giving
                // 204,800-byte ranges, 4,883 of them. A length of 0 gives 0, which the next line
                // raises to 100 KB.
                long partSize = DownloadPartSize * ((length + (long)DownloadPartSize * MaxDownloadParts - 1) / ((long)DownloadPartSize * MaxDownloadParts));
                partSize = Math.Max(partSize, DownloadPartSize);
                // A length of 0 makes no chunks; the joined file is then created empty and the
                // download reports success.
                for (long start = 0; start < length; start += partSize)
                {
                    download.Chunks.Add(new DownChunkModel
                    {
                        PartNumber = download.Chunks.Count + 1,
                        PartSize = partSize,
                        ReadLength = (int)Math.Min(partSize, length - start),
                        FileName = Path.Combine(download.PartDir, (download.Chunks.Count + 1).ToString()),
                        DesFilePath = path,
                    });
                }
                if (fileModel != null)
                {
                    // The upload counters are reused here as download progress.
                    fileModel.UploadPartCount = download.Chunks.Count;
                    fileModel.UploadSuccessPartCount = 0;
                }
                HttpStatusCode[] statuses;
                // Uses the same bounded fan-out as the upload, with the limit taken from
                // DownloadPartModel.MaxActiveNum.
                using (SemaphoreSlim slots = new SemaphoreSlim(download.MaxActiveNum))
                {
                    statuses = await Task.WhenAll(download.Chunks.Select(async chunk =>
                    {
                        await slots.WaitAsync().ConfigureAwait(false);
                        try
                        {
                            return await DownloadRange(url, chunk, fileModel).ConfigureAwait(false);
                        }
                        finally
                        {
                            slots.Release();
                        }
                    })).ConfigureAwait(false);
                }
                // Only 206 and 200 count as done; any other status fails the whole download with
                // code 2000, and nothing is joined.
                if (statuses.Any(s => s != HttpStatusCode.PartialContent && s != HttpStatusCode.OK))
                {
                    result.Code = 2000;
                    result.Message = "文件下载失败";
                }
                else
                {
                    // Chunks are in part-number order, so copying them in list order rebuilds the
                    // file; each range file is deleted once copied.
                    using (FileStream target = new FileStream(download.FileName, FileMode.Create, FileAccess.Write))
                    {
                        foreach (DownChunkModel chunk in download.Chunks)
                        {
                            using (FileStream part = File.OpenRead(chunk.FileName))
                            {
                                part.CopyTo(target);
                            }
                            File.Delete(chunk.FileName);
                        }
                    }
                    result.Success = true;
                }
            }
            catch (Exception ex)
            {
                // A thrown exception, such as a lost connection during a range or a disk error,
                // leaves Code unset and sets only the system message.
                Log.Error("DownloadRanges " + url, ex);
                result.Message = SystemError;
            }
            // Raised on every path, success or not; FileName names the joined file even when it
            // was never written.
            EventBus.GetInstance().AsycTriggerAction(new DownloadSuccessEventData(model, result, download.FileName));
        }

        private async Task<HttpStatusCode> DownloadRange(string url, DownChunkModel chunk, CloudFileModel fileModel)
        {
            // The offset uses the full range size. With 102,400-byte ranges, part 3 asks for bytes
            // 204,800–307,199; the Range end is inclusive, hence the −1.
            long start = (chunk.PartNumber - 1) * chunk.PartSize;
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Range = new RangeHeaderValue(start, start + chunk.ReadLength - 1);
            using (HttpResponseMessage response = await MainClient.SendAsync(request).ConfigureAwait(false))
            {
                // Only a 2xx body is saved and counted; the status is returned either way, so that
                // DownloadRanges decides the outcome.
                if (response.IsSuccessStatusCode)
                {
                    using (FileStream part = new FileStream(chunk.FileName, FileMode.Create, FileAccess.Write))
                    {
                        await response.Content.CopyToAsync(part).ConfigureAwait(false);
                    }
                    if (fileModel != null)
                    {
                        // Ranges finish concurrently, so the counter is incremented under a lock
                        // on the model.
                        lock (fileModel)
                        {
                            fileModel.UploadSuccessPartCount++;
                        }
                    }
                }
                return response.StatusCode;
            }
        }

        /// <summary>
        /// Saves the thumbnail at url to path (a file already there counts as done). The server
        /// answers an error as JSON, any other answer is the picture.
        /// </summary>
        public async Task<ResultBase<string>> GetDownloadWbThumbnail(string url, string path)
        {
            try
            {
                // An existing file is taken as the thumbnail, and no request is made.
                if (File.Exists(path))
                {
                    return new ResultBase<string> { Success = true };
                }
                ResultBase<HttpContent> response = await GetAsync(url.Replace(TokenQuery, "")).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    return new ResultBase<string> { Code = response.Code, Message = response.Message };
                }
                // JSON means an error answer; its Code is passed on (0 when the body does not
                // parse to a result), together with its Message.
                if (response.Content.Headers.ContentType?.MediaType == "application/json")
                {
                    ResultBase<string> answer = JsonConvert.DeserializeObject<ResultBase<string>>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                    return new ResultBase<string> { Code = answer?.Code ?? 0, Message = answer?.Message };
                }
                // The folder is made first so the file can be created at a new path.
                FileUtil.CreateDirectory(Path.GetDirectoryName(path));
                using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    await response.Content.CopyToAsync(file).ConfigureAwait(false);
                }
                return new ResultBase<string> { Success = true };
            }
            catch (Exception ex)
            {
                Log.Error("GetDownloadWbThumbnail " + url, ex);
                return new ResultBase<string> { Message = SystemError };
            }
        }

        /// <summary>
        /// Every JSON post goes through here. T needs new() so that a thrown exception can be
        /// logged under the URL and become a T carrying SystemError.
        /// </summary>
        private async Task<T> Post<T>(string url, Dictionary<string, object> dict) where T : ResultBase, new()
        {
            try
            {
                return await PostUrlMetod<T>(url, dict).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(url, ex);
                return new T { Message = SystemError };
            }
        }

        /// <summary>
        /// Changes the content type while carrying the status fields over. LastModifiedTime must
        /// pass through so that GetUserFileList's caller can make the next incremental call.
        /// </summary>
        private static ResultBase<TOut> Convert<TIn, TOut>(ResultBase<TIn> result, TOut content)
        {
            return new ResultBase<TOut>
            {
                Success = result.Success,
                Code = result.Code,
                Message = result.Message,
                LastModifiedTime = result.LastModifiedTime,
                Content = content,
            };
        }
    }
}
