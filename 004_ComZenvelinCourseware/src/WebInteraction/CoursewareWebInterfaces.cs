/*
 * Wraps a courseware resource-library HTTP API on top of HttpInterfaces and adds a byte-range file
 * downloader that fetches a file in parts. The lookup methods post an empty body or a single
 * numeric id to /service-file/lib endpoints and deserialize a ResultBase, reporting server code
 * 2401 through PipeInterfaces.PushTokenInvalid. A download starts in DownloadPart, which probes
 * the URL and opens the destination; DownloadPartStart sizes the parts with SetPartCount and feeds
 * them to DownloadFileing under a concurrency cap, and DownloadingEnd writes each returned range
 * to a numbered file in a temporary directory. When no part is left pending or in flight, the
 * destination stream is closed, MergeFiles joins the parts and a
 * DownloadCoursewareFileSuccessEventData reports the outcome. Per-download state lives in
 * downPartTagFiles, keyed by destination path, and in the object array handed to each
 * continuation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Courseware.Dictionaries;
using Com.Zenvelin.Courseware.Events;
using Com.Zenvelin.Courseware.Interaction.DataModel;
using Com.Zenvelin.Courseware.ViewModels;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web;
using Com.Zenvelin.Web.Model;
using EventCore;

using Newtonsoft.Json;

namespace Com.Zenvelin.Courseware.WebInteraction
{
    /// <summary>
    /// The constructor is private, so instances come only from the lazily built Main client or from
    /// Create. The download bookkeeping fields below belong to the instance, so downloads started
    /// on the same instance share them.
    /// </summary>
    public class CoursewareWebInterfaces : HttpInterfaces
    {
        /// <summary>
        /// Backing field for Main; it is created on first access and reused afterwards.
        /// </summary>
        private static CoursewareWebInterfaces main;
        /// <summary>
        /// Maps a destination file path to its in-progress DownloadPartModel. An entry is added
        /// when part dispatch starts and removed on completion, failure or cancel. DownloadingEnd
        /// finds parts here by DesFilePath and drops a completion when the map is empty.
        /// </summary>
        private readonly Dictionary<string, DownloadPartModel> downPartTagFiles = new Dictionary<string, DownloadPartModel>();

        /// <summary>
        /// Base part size in bytes (102,400). SetPartCount multiplies it until a file needs at most
        /// 5000 parts.
        /// </summary>
        private int partSize = 1024 * 100;
        /// <summary>
        /// Counts part completions seen by DownloadingEnd on this instance; it is reset to zero at
        /// the start of each DownloadPartStart.
        /// </summary>
        private long successPart = 0;
        /// <summary>
        /// Part count of the most recently started download, set by DownloadPartStart; the part
        /// methods receive the count as a parameter instead of reading this field.
        /// </summary>
        private long partCount = 1;
        /// <summary>
        /// The timeout is in seconds and is passed with Constants.BaseUrl to the HttpInterfaces
        /// constructor.
        /// </summary>
        private CoursewareWebInterfaces(double timeout = 40) : base(
            Constants.BaseUrl,
            timeout)
        {
        }

        /// <summary>
        /// Shared client with the default 40-second timeout; no token is set on it here.
        /// </summary>
        public static CoursewareWebInterfaces Main
        {
            get
            {
                if (main == null)
                {
                    main = new CoursewareWebInterfaces();
                }

                return main;
            }
        }

        /// <summary>
        /// Builds a separate client whose timeout is the span in seconds (for example 2 minutes
        /// becomes 120) and calls SetToken on it, so its requests use that token and not the Main
        /// client's.
        /// </summary>
        public static CoursewareWebInterfaces Create(string token, TimeSpan timeSpan)
        {
            CoursewareWebInterfaces coursewareClient =
                new CoursewareWebInterfaces(timeSpan.TotalSeconds);
            coursewareClient.SetToken(token);
            return coursewareClient;
        }

        /// <summary>
        /// 下载缩略图接口
        /// </summary>
        /// <param name="url">缩略图链接</param>
        /// <param name="filePath">下载路径</param>
        /// <returns></returns>
        public async Task<ResultBase<string>> GetDownloadWbThumbnail(string url, string filePath)
        {
            ResultBase<string> result = new ResultBase<string>();
            try
            {
                // Any existing file at filePath, whatever its size, is reported as success and no
                // request is made.
                if (File.Exists(filePath))
                {
                    result.Success = true;
                    return result;
                }
                // The request goes through the base class's GetAsync; its result carries the HTTP
                // content together with the status, code and message used below.
                ResultBase<HttpContent> httpResult = await GetAsync(url);
                if (httpResult.IsSuccessStatusCode)
                {
                    // Only these three media types are written to disk as file bytes. Any other
                    // successful response is taken to be a JSON ResultBase<string> and returned as
                    // deserialized.
                    if (httpResult.Content.Headers.ContentType.MediaType ==
                        "application/octet-stream" ||
                        httpResult.Content.Headers.ContentType.MediaType == "application/pdf"
                        || httpResult.Content.Headers.ContentType.MediaType == "audio/mpeg")
                    {
                        Stream stream = await httpResult.Content.ReadAsStreamAsync();
                        // File.OpenWrite creates the file, because the existence check above
                        // already returned for an existing one. The using block closes it once the
                        // response stream has been copied.
                        using (FileStream fileStream = File.OpenWrite(filePath))
                        {
                            await stream.CopyToAsync(fileStream);
                        }

                        stream.Close();
                        result.Success = true;
                        return result;
                    }

                    result = JsonConvert.DeserializeObject<ResultBase<string>>(
                        await httpResult.Content.ReadAsStringAsync());
                    return result;
                }

                // On a non-success status, the code and message supplied by GetAsync are returned
                // and Success is not set.
                result.Code = httpResult.Code;
                result.Message = httpResult.Message;
            }
            catch (Exception ex)
            {
                // Any exception ends up here, including an I/O failure while writing, and the
                // caller sees only the generic retry message.
                Log.Error("", ex);
                result.Message = "系统异常，请稍后重试";
            }

            return result;
        }

        /// <summary>
        /// 获取基础数据接口
        /// </summary>
        /// <returns></returns>
        public async Task<ResultBase<BaseDataMsg>> GetBaseData()
        {
            ResultBase<BaseDataMsg> result = new ResultBase<BaseDataMsg>();
            try
            {
                // Posts an empty dictionary through the PostUrlMetod override below, which also
                // reports code 2401 to the pipe. A thrown exception is logged and turned into a
                // result that carries only the network message.
                return await
                    PostUrlMetod<ResultBase<BaseDataMsg>>(
                        "/service-file/lib/baseData"
                        , new Dictionary<string, object>());
            }
            catch (Exception e)
            {
                Log.Error("GetBaseData：", e);
                result.Message = "网络异常，请检查网络设置";
            }

            return result;
        }

        /// <summary>
        /// 获取资源库列表
        /// </summary>
        /// <returns></returns>
        public async Task<ResultBase<List<StagesMsg>>> GetStages()
        {
            ResultBase<List<StagesMsg>> result = new ResultBase<List<StagesMsg>>();
            try
            {
                // Same request shape as GetBaseData, with a different endpoint and a list payload.
                return await
                    PostUrlMetod<ResultBase<List<StagesMsg>>>(
                        "/service-file/lib/stages"
                        , new Dictionary<string, object>());
            }
            catch (Exception e)
            {
                Log.Error("GetStages：", e);
                result.Message = "网络异常，请检查网络设置";
            }

            return result;
        }
        /// <summary>
        /// 获取科目列表
        /// </summary>
        /// <returns></returns>
        public async Task<ResultBase<List<SubjectsMsg>>> GetSubjects(long stageId)
        {
            ResultBase<List<SubjectsMsg>> result = new ResultBase<List<SubjectsMsg>>();
            try
            {
                // The id is sent as a multipart form field and not as JSON, so this request goes
                // straight through MainClient and bypasses the PostUrlMetod override. That is why
                // the 2401 handling is written out again below.
                MultipartFormDataContent content = new MultipartFormDataContent
                {
                    {new StringContent(stageId.ToString()), "stageId"}
                };

                HttpResponseMessage response =
                    await MainClient.PostAsync("/service-file/lib/subjects",
                        content);
                if (response.IsSuccessStatusCode)
                {
                    result = JsonConvert.DeserializeObject<
                        ResultBase<List<SubjectsMsg>>>(
                        await response.Content.ReadAsStringAsync());
                    //修改Token失效的处理逻辑
                    if (result.Code == 2401)
                    {
                        // Code 2401 triggers two actions: the token is pushed as invalid over the
                        // named pipe, and event id 201 carrying the token is raised asynchronously
                        // on the EventBus. The deserialized result is still returned to the caller
                        // unchanged.
                        PipeInterfaces.Instances()
                            .PushTokenInvalid(Token, null);
                        EventBus.GetInstance().AsycTriggerId(
                            new EventData<string>(201,
                                Token));
                    }
                }
                else
                {
                    // For a non-2xx status only the response is logged, and the caller gets the
                    // freshly constructed result with no message.
                    Log.Error(response);
                    return result;
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetSubjects", ex);
                // A new result replaces whatever was deserialized before the failure, so the
                // caller sees only the failure message and Success false.
                result = new ResultBase<List<SubjectsMsg>>();
                result.Message = "系统异常，请稍后重试";
                result.Success = false;
            }

            return result;
        }
        /// <summary>
        /// 获取版本列表
        /// </summary>
        /// <returns></returns>
        public async Task<ResultBase<List<VersionsMsg>>> GetVersions(long subjectId)
        {
            ResultBase<List<VersionsMsg>> result = new ResultBase<List<VersionsMsg>>();
            try
            {
                // Same single-field multipart pattern and 2401 handling as GetSubjects, with the
                // field named subjectId.
                MultipartFormDataContent content = new MultipartFormDataContent
                {
                    {new StringContent(subjectId.ToString()), "subjectId"}
                };

                HttpResponseMessage response =
                    await MainClient.PostAsync("/service-file/lib/versions",
                        content);
                if (response.IsSuccessStatusCode)
                {
                    result = JsonConvert.DeserializeObject<
                        ResultBase<List<VersionsMsg>>>(
                        await response.Content.ReadAsStringAsync());
                    //修改Token失效的处理逻辑
                    if (result.Code == 2401)
                    {
                        PipeInterfaces.Instances()
                            .PushTokenInvalid(Token, null);
                        EventBus.GetInstance().AsycTriggerId(
                            new EventData<string>(201,
                                Token));
                    }
                }
                else
                {
                    Log.Error(response);
                    return result;
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetVersions", ex);
                result = new ResultBase<List<VersionsMsg>>();
                result.Message = "系统异常，请稍后重试";
                result.Success = false;
            }

            return result;
        }
        /// <summary>
        /// 获取书籍列表
        /// </summary>
        /// <returns></returns>
        public async Task<ResultBase<List<BooksMsg>>> GetBooks(long versionId)
        {
            ResultBase<List<BooksMsg>> result = new ResultBase<List<BooksMsg>>();
            try
            {
                // Same pattern as GetSubjects, with the field named versionId.
                MultipartFormDataContent content = new MultipartFormDataContent
                {
                    {new StringContent(versionId.ToString()), "versionId"}
                };

                HttpResponseMessage response =
                    await MainClient.PostAsync("/service-file/lib/books",
                        content);
                if (response.IsSuccessStatusCode)
                {
                    result = JsonConvert.DeserializeObject<
                        ResultBase<List<BooksMsg>>>(
                        await response.Content.ReadAsStringAsync());
                    //修改Token失效的处理逻辑
                    if (result.Code == 2401)
                    {
                        PipeInterfaces.Instances()
                            .PushTokenInvalid(Token, null);
                        EventBus.GetInstance().AsycTriggerId(
                            new EventData<string>(201,
                                Token));
                    }
                }
                else
                {
                    Log.Error(response);
                    return result;
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetBooks", ex);
                result = new ResultBase<List<BooksMsg>>();
                result.Message = "系统异常，请稍后重试";
                result.Success = false;
            }

            return result;
        }
        /// <summary>
        /// 获取章节列表
        /// </summary>
        /// <returns></returns>
        public async Task<ResultBase<List<ChaptersMsg>>> GetChapters(long bookId)
        {
            ResultBase<List<ChaptersMsg>> result = new ResultBase<List<ChaptersMsg>>();
            try
            {
                // Same pattern as GetSubjects, with the field named bookId.
                MultipartFormDataContent content = new MultipartFormDataContent
                {
                    {new StringContent(bookId.ToString()), "bookId"}
                };

                HttpResponseMessage response =
                    await MainClient.PostAsync("/service-file/lib/chapters", content);
                if (response.IsSuccessStatusCode)
                {
                    result =
                        JsonConvert.DeserializeObject<
                            ResultBase<List<ChaptersMsg>>>(
                            await response.Content.ReadAsStringAsync());
                    //修改Token失效的处理逻辑
                    if (result.Code == 2401)
                    {
                        PipeInterfaces.Instances()
                            .PushTokenInvalid(Token, null);
                        EventBus.GetInstance().AsycTriggerId(
                            new EventData<string>(201,
                                Token));
                    }
                }
                else
                {
                    Log.Error(response);
                    return result;
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetChapters", ex);
                result = new ResultBase<List<ChaptersMsg>>();
                result.Message = "系统异常，请稍后重试";
                result.Success = false;
            }

            return result;
        }
        /// <summary>
        /// 获取课件列表
        /// </summary>
        /// <returns></returns>
        public async Task<ResultBase<CoursewareCollection>> GetCoursewareData(long chapterId)
        {
            ResultBase<CoursewareCollection> result = new ResultBase<CoursewareCollection>();
            try
            {
                // Same pattern as GetSubjects, with the field named chapterId; the payload is a
                // CoursewareCollection instead of a list.
                MultipartFormDataContent content = new MultipartFormDataContent
                {
                    {new StringContent(chapterId.ToString()), "chapterId"}
                };

                HttpResponseMessage response =
                    await MainClient.PostAsync("/service-file/lib/items", content);
                if (response.IsSuccessStatusCode)
                {
                    result =
                        JsonConvert.DeserializeObject<
                            ResultBase<CoursewareCollection>>(
                            await response.Content.ReadAsStringAsync());
                    //修改Token失效的处理逻辑
                    if (result.Code == 2401)
                    {
                        PipeInterfaces.Instances()
                            .PushTokenInvalid(Token, null);
                        EventBus.GetInstance().AsycTriggerId(
                            new EventData<string>(201,
                                Token));
                    }
                }
                else
                {
                    Log.Error(response);
                    return result;
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetChapters", ex);
                result = new ResultBase<CoursewareCollection>();
                result.Message = "系统异常，请稍后重试";
                result.Success = false;
            }

            return result;
        }
        /// <summary>
        /// 获取课件详情列表
        /// </summary>
        /// <returns></returns>
        public async Task<ResultBase<CoursewareModel>> GetCoursewareDetailById(long fileId)
        {
            ResultBase<CoursewareModel> result = new ResultBase<CoursewareModel>();
            try
            {
                // Same pattern again, for a single CoursewareModel. That is the type
                // DownloadPartStart later casts its fileModel to when it reads the cancel flag.
                MultipartFormDataContent content = new MultipartFormDataContent
                {
                    {new StringContent(fileId.ToString()), "fileId"}
                };

                HttpResponseMessage response =
                    await MainClient.PostAsync("/service-file/lib/detail", content);
                if (response.IsSuccessStatusCode)
                {
                    result =
                        JsonConvert.DeserializeObject<
                            ResultBase<CoursewareModel>>(
                            await response.Content.ReadAsStringAsync());
                    //修改Token失效的处理逻辑
                    if (result.Code == 2401)
                    {
                        PipeInterfaces.Instances()
                            .PushTokenInvalid(Token, null);
                        EventBus.GetInstance().AsycTriggerId(
                            new EventData<string>(201,
                                Token));
                    }
                }
                else
                {
                    Log.Error(response);
                    return result;
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetChapters", ex);
                result = new ResultBase<CoursewareModel>();
                result.Message = "系统异常，请稍后重试";
                result.Success = false;
            }

            return result;
        }        
        
        /// <summary>
        /// 保存至个人云接口
        /// </summary>
        /// <param name="fileId">保存文件id</param>
        /// <param name="parentId">保存目录id</param>
        /// <returns></returns>
        public async Task<ResultBase<string>> SaveToCloud(long fileId, long parentId = 0)
        {
            ResultBase<string> result = new ResultBase<string>();
            try
            {
                // Both ids go into the JSON body; parentId is 0 when the caller gives no target
                // directory.
                Dictionary<string, object> dict = new Dictionary<string, object>()
                {
                    {"fileId", fileId},
                    {"parentId", parentId}
                };

                return await
                    PostUrlMetod<ResultBase<string>>("/service-file/lib/fork"
                        , dict);
            }
            catch (Exception e)
            {
                Log.Error("SaveToCloud：", e);
                // Failures here carry a save-specific message instead of the network message used
                // by the lookups.
                result.Message = "保存失败，请稍后再试!";
            }

            return result;
        }

        /// <summary>
        /// Blocks on the probe request and then returns. A success result means only that part
        /// downloading was handed to BasicUtil.SetThreads; the final outcome arrives later as a
        /// DownloadCoursewareFileSuccessEventData carrying fileModel. fileModel must be a
        /// CoursewareModel for the cancel check in DownloadPartStart.
        /// </summary>
        public ResultBase<string> DownloadPart(string url, string desFilePath, object fileModel)
        {
            ResultBase<string> result = new ResultBase<string>();
            Uri uri = new Uri(url);
            // A dedicated client rooted at the URL's scheme plus host and port, with a 10-minute
            // timeout. It serves only this probe; the finally disposes it on every path, and part
            // requests create their own clients.
            HttpClient httpClient = new HttpClient
            {
                BaseAddress = new Uri(uri.Scheme + "://" + uri.Authority),
                Timeout = TimeSpan.FromMinutes(10)
            };
            FileStream fileStream = null;
            try
            {
                // A non-empty file at the destination counts as already downloaded: the success
                // event is raised at once and nothing is fetched.
                if (File.Exists(desFilePath) && new FileInfo(desFilePath).Length > 0)
                {
                    result.Success = true;
                    DownloadCoursewareFileSuccessEventData eventData =
                        new DownloadCoursewareFileSuccessEventData(fileModel,
                            result, desFilePath);
                    EventBus.GetInstance()
                        .AsycTriggerAction(eventData);
                    return result;
                }

                // File.OpenWrite opens the destination with no sharing. This stream is passed on
                // to the part code and has to be closed before MergeFiles can reopen the same
                // path.
                fileStream = File.OpenWrite(desFilePath);
                // The header is removed before it is added, so it is never added twice. The token
                // travels as a header, and the placeholder query is stripped from the URL before
                // the request.
                httpClient.DefaultRequestHeaders.Remove("X-Authorization");
                httpClient.DefaultRequestHeaders.Add("X-Authorization", Token);
                // ResponseHeadersRead returns as soon as the headers arrive, so the body is not
                // downloaded here. Only Content-Type, Content-Length, Accept-Ranges and the status
                // are used.
                HttpResponseMessage response = httpClient.GetAsync(url.Replace("?X-Authorization=${X-Authorization}", ""),
                        HttpCompletionOption.ResponseHeadersRead)
                    .Result;
                // A JSON reply is read as the server's result and returned, with the destination
                // stream closed first.
                if (response.Content.Headers.ContentType.ToString() == "application/json")
                {
                    fileStream.Close();
                    result = JsonConvert.DeserializeObject<ResultBase<string>>(
                        response.Content.ReadAsStringAsync().Result);
                    return result;
                }
                // A zero length counts as an empty file and is reported as success. A missing
                // Content-Length leaves length null, which does not match here; if the later
                // checks pass, DownloadPartStart reads its Value, which throws, and its outer
                // catch reports failure.
                long? length = response.Content.Headers.ContentLength;
                if (length == 0)
                {
                    result.Success = true;
                    fileStream.Close();
                    DownloadCoursewareFileSuccessEventData eventData =
                        new DownloadCoursewareFileSuccessEventData(fileModel,
                            result, desFilePath);
                    EventBus.GetInstance()
                        .AsycTriggerAction(eventData);
                    return result;
                }

                // Chunked download needs byte-range support. Without an Accept-Ranges: bytes header
                // the call fails with code 5757.
                if (response.Headers.AcceptRanges.Contains("bytes", StringComparer.OrdinalIgnoreCase))
                {
                    length = response.Content.Headers.ContentLength;
                }
                else
                {
                    result.Success = false;
                    fileStream.Close();
                    result.Message = "服务器不支持断点";
                    result.Code = 5757;
                    return result;
                }
                // The status is checked only after the range test, so a non-2xx response without
                // Accept-Ranges returns 5757 instead of its status code.
                if (response.IsSuccessStatusCode)
                {
                    if (response.Content.Headers.ContentType.MediaType == "application/octet-stream"
                        || response.Content.Headers.ContentType.MediaType == "audio/mpeg"
                        || response.Content.Headers.ContentType.MediaType == "video/mp4"
                        || response.Content.Headers.ContentType.MediaType == "application/pdf"
                        || response.Content.Headers.ContentType.MediaType == "image/png")
                    {
                        // The open fileStream and the length go to DownloadPartStart through
                        // BasicUtil.SetThreads, and this method returns at once. From here the
                        // part code closes the stream on merge, failure or cancel.
                        BasicUtil.SetThreads(
                            () => { DownloadPartStart(url, desFilePath, fileStream, length, fileModel); });
                        result.Success = true;
                        return result;
                    }
                    fileStream.Close();
                    result = JsonConvert.DeserializeObject<ResultBase<string>>(
                        response.Content.ReadAsStringAsync().Result);
                    return result;
                }
                // For a non-2xx status, the HTTP status code is returned with the network message.
                fileStream.Close();
                result.Code = (int)response.StatusCode;
                result.Message = "网络异常，请检查网络设置";
            }
            catch (Exception e)
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
                // The full exception text becomes the message, unlike the fixed messages used
                // elsewhere.
                result.Message = e.ToString();
            }
            finally
            {
                if (httpClient != null)
                {
                    httpClient.Dispose();
                    httpClient = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Invoked through BasicUtil.SetThreads from DownloadPart. It builds the part list for one
        /// destination and dispatches parts while staying under the model's MaxActiveNum limit. Its
        /// loop ends once every part has been dispatched, not completed; completion, merge and the
        /// final event happen in DownloadingEnd. An unhandled exception closes the stream and
        /// raises a failure event.
        /// </summary>
        private void DownloadPartStart(string url, string desFilePath, FileStream fileStream, long? contentLength,
            object fileModel)
        {
            try
            {
                Log.Debug("DownloadPartStart:" + desFilePath);
                DownloadPartModel downModel = new DownloadPartModel();
                downModel.FileName = desFilePath;
                // If a download for the same path is already registered, the new model is not
                // stored. DownloadingEnd will then look up the existing entry for this path, while
                // this call dispatches parts from the new model.
                if (!downPartTagFiles.ContainsKey(desFilePath))
                {
                    downPartTagFiles.Add(desFilePath, downModel);
                }
                else
                {
                    Log.Debug("资源库 DownloadPartStart: 已存在正在下载的项....." + desFilePath);
                }

                // These instance counters are overwritten on each call; successPart is only
                // incremented later, in DownloadingEnd.
                successPart = 0;
                long partNewSize;
                // Example: 250,000 bytes gives partNewSize 102,400 and ceil(250,000 / 102,400) = 3
                // parts. Reading Value throws when the length was missing, which lands in the
                // outer catch.
                partCount = SetPartCount(contentLength.Value, out partNewSize);
                // SetPartCount returns 0 only for a zero length; at least one part is kept so the
                // loop below has work.
                if (partCount == 0)
                {
                    partCount = 1;
                }

                // The global total accumulates across downloads, so the percentage computed in
                // DownloadingEnd covers every download counted here.
                CoursewareGlobal.Instance.TotalPartCount += partCount;
                // The temp directory name is the destination file name plus a new GUID, so each
                // call gets its own directory under the Zenvelin temp path.
                string tempFilePath =
                    Path.Combine(FileUtil.GetDefTempPath("Zenvelin"), Path.GetFileName(desFilePath)+Guid.NewGuid().ToString("N"));
                if (!Directory.Exists(tempFilePath))
                {
                    FileUtil.CreateDirectory(tempFilePath);
                }

                downModel.PartDir = tempFilePath;
                // Part files already present in the directory are skipped. Parts are named by
                // their 1-based number, which MergeFiles relies on for ordering.
                List<string> partFile = Directory.GetFiles(tempFilePath).ToList();
                for (int i = 1; i < partCount + 1; i++)
                {
                    try
                    {
                        string desPathi = Path.Combine(tempFilePath, i.ToString());
                        if (partFile.Contains(desPathi))
                        {
                            continue;
                        }

                        DownChunkModel chunk = new DownChunkModel
                        {
                            PartNumber = i,
                            PartSize = partNewSize,
                            FileName = desPathi,
                            DesFilePath = desFilePath
                        };
                        downModel.Chunks.Add(chunk);
                    }
                    catch (Exception e)
                    {
                        Log.Error("资源库 DownloadPartStart", e);
                    }
                }

                // With no parts left to fetch, the destination is finished right away: the stream
                // is closed, the parts are merged, the registration is removed and success is
                // reported.
                if (downModel.Chunks.Count <= 0)
                {
                    fileStream.Close();
                    downPartTagFiles.Remove(desFilePath);
                    MergeFiles(downModel.PartDir, downModel.FileName);
                    downModel.Chunks.Clear();
                    ResultBase<string> downRes = new ResultBase<string> { Success = true };
                    DownloadCoursewareFileSuccessEventData eventData =
                        new DownloadCoursewareFileSuccessEventData(fileModel,
                            downRes, downModel.FileName);
                    EventBus.GetInstance()
                        .AsycTriggerAction(eventData);
                    Thread.Sleep(10);
                    return;
                }

                // Polls every 10 ms, or every 1 s while the network is down, until all parts have
                // been dispatched.
                do
                {
                    try
                    {
                        //切换账户操作
                        if ((long)GlobalConfig.GetParams("UserId") == -1)
                        {
                            // A UserId of -1 is treated as an account switch. All registrations
                            // are dropped, the partial destination is deleted and the method
                            // returns without raising an event.
                            downPartTagFiles.Clear();
                            downModel.Chunks.Clear();
                            if (File.Exists(desFilePath))
                            {
                                fileStream.Close();
                                File.Delete(desFilePath);
                            }

                            return;
                        }
                        // IsNetError comes from the base class. While it is set no part is
                        // dispatched, and continue re-tests the loop condition, which still holds
                        // because no part was removed.
                        if (IsNetError)
                        {
                            Thread.Sleep(1000);
                            continue;
                        }

                        // The cancel flag is read from the CoursewareModel on each pass. A
                        // cancelled download raises the event with a null result and an empty
                        // path; parts already in flight are not stopped here.
                        if ((fileModel as CoursewareModel).IsCancel)
                        {
                            downPartTagFiles.Remove(desFilePath);
                            downModel.Chunks.Clear();
                            Log.Debug("下载过程中，用户主动取消，停止剩余的分片下载！");
                            DownloadCoursewareFileSuccessEventData eventData =
                                new DownloadCoursewareFileSuccessEventData(fileModel, null, "");
                            EventBus.GetInstance()
                                .AsycTriggerAction(eventData);
                            if (File.Exists(desFilePath))
                            {
                                fileStream.Close();
                                File.Delete(desFilePath);
                            }

                            break;
                        }
                        // DownloadingEnd locks CurDownloadObjs too when a part finishes, so moving
                        // a part from pending to in flight is serialized with the completion
                        // check.
                        lock (downModel.CurDownloadObjs)
                        {
                            // A new part starts only while fewer than MaxActiveNum parts are in
                            // flight; otherwise the pass just sleeps. Parts go out in ascending
                            // order because the first pending part is always taken.
                            if (downModel.MaxActiveNum > downModel.CurDownloadObjs.Count)
                            {
                                DownChunkModel chunk = downModel.Chunks.First();
                                downModel.Chunks.Remove(chunk);
                                downModel.CurDownloadObjs.Add(chunk);
                                DownloadFileing(chunk, url, partCount, contentLength.Value, fileModel, fileStream,
                                    partNewSize);
                            }
                        }

                        Thread.Sleep(10);
                    }
                    catch (Exception exx)
                    {
                        Log.Error("资源库 DownloadPartStart: do_while" + exx.ToString());
                        Thread.Sleep(10);
                    }
                } while (downModel.Chunks.Count > 0);
            }
            catch (Exception e)
            {
                Log.Error("资源库 DownloadPartStart: " + e.ToString());
                fileStream.Close();
                downPartTagFiles.Remove(desFilePath);
                ResultBase<string> downRes = new ResultBase<string>();
                downRes.Success = false;
                DownloadCoursewareFileSuccessEventData eventData =
                    new DownloadCoursewareFileSuccessEventData(fileModel,
                        downRes, desFilePath);
                EventBus.GetInstance()
                    .AsycTriggerAction(eventData);
            }
        }

        /// <summary>
        /// 分片下载
        /// </summary>
        private void DownloadFileing(DownChunkModel model, string url, long partCount, long fileSize, object fileModel,
            object fileStream, long partNewSize)
        {
            // Starts one ranged GET for a part without waiting for it. DownloadingEnd receives the
            // response with an object array of these arguments, which it reuses to request the
            // same part again after a failure. Array slots: 0 part, 1 original URL, 2 part count,
            // 3 file size, 4 file model, 5 this part's HttpClient, 6 destination stream, 7 part
            // size.
            try
            {
                Log.Debug($"DownloadFileing:{model}");
                // The unmodified URL is kept for the continuation, so a retry repeats this same
                // rewriting.
                string baseUrl = url;
                url = url.Replace("?X-Authorization=${X-Authorization}", " ");
                Uri uri = new Uri(url);
                HttpClient httpClient = new HttpClient
                {
                    BaseAddress = new Uri(uri.Scheme + "://" + uri.Authority),
                    Timeout = TimeSpan.FromMinutes(10)
                };
                // Only the path and query are kept, resolved against the client's BaseAddress.
                url = uri.PathAndQuery.Trim('/');
                httpClient.DefaultRequestHeaders.Remove("X-Authorization");
                httpClient.DefaultRequestHeaders.Add("X-Authorization", Token);
                // Part n covers bytes (n−1)·size through n·size−1, and HTTP Range bounds are
                // inclusive. With size 102,400, part 2 covers bytes 102,400 to 204,799.
                long startRange = (model.PartNumber - 1) * partNewSize;
                long endRange = model.PartNumber * partNewSize - 1;
                int readLength = (int)partNewSize;

                // The last part ends at the final byte. For a 250,000-byte file in 3 parts, part 3
                // covers bytes 204,800 to 249,999 and reads 45,200 bytes.
                if (model.PartNumber == partCount)
                {
                    endRange = fileSize - 1;
                    readLength = (int)(fileSize - startRange);
                }

                model.ReadLength = readLength;
                // The range can go on the client's default headers because this client sends only
                // this one request.
                httpClient.DefaultRequestHeaders.Range = new RangeHeaderValue(startRange, endRange);
                // The continuation runs whether the request succeeds, faults or is cancelled. The
                // client is disposed in DownloadingEnd's finally, not here.
                httpClient.GetAsync(url)
                    .ContinueWith(DownloadingEnd, new object[]
                        {
                            model, baseUrl, partCount, fileSize, fileModel, httpClient, fileStream, partNewSize
                        });
            }
            catch (Exception ex)
            {
                // A synchronous failure while building the request fails the whole download only
                // when this was the last part left (pending plus in flight, minus this one, below
                // 1). Otherwise the method returns without logging, and the part stays in the
                // in-flight list.
                if (downPartTagFiles.Count > 0)
                {
                    DownloadPartModel downModel = downPartTagFiles.GetValue(model.DesFilePath);
                    if (downModel != null)
                    {
                        if (downModel.Chunks.Count + downModel.CurDownloadObjs.Count - 1 < 1)
                        {
                            (fileStream as Stream).Close();
                            ResultBase<string> downRes = new ResultBase<string>();
                            downRes.Success = false;
                            downPartTagFiles.Remove(downModel.FileName);
                            downModel.Chunks.Clear();
                            DownloadCoursewareFileSuccessEventData eventData =
                                new DownloadCoursewareFileSuccessEventData(fileModel,
                                    downRes, downModel.FileName);
                            EventBus.GetInstance()
                                .AsycTriggerAction(eventData);
                        }
                        else
                        {
                            return;
                        }
                    }
                }

                Log.Error("资源库 DownloadFileing Error", ex);
            }
        }

        /// <summary>
        /// Continuation for one part's request. On success the body is written to the part's
        /// numbered file; on a fault, a non-2xx status or a UserId of -1 the same part is requested
        /// again; a cancelled request is only logged. The part then leaves the in-flight list, and
        /// the completion that finds both lists empty closes the destination, merges the parts and
        /// raises the success event.
        /// </summary>
        private void DownloadingEnd(Task<HttpResponseMessage> obj, object status)
        {
            Thread.Sleep(1);
            // Slot 0 of the state array is the part this response belongs to.
            DownChunkModel chunk = ((object[])status)[0] as DownChunkModel;
            if (chunk == null)
            {
                throw new ArgumentException("资源库 DownloadingEnd fileChunk is Null");
            }
            // The response is dropped when no download is registered at all. If only this path was
            // removed while other downloads remain, the null check further down catches it
            // instead.
            if (downPartTagFiles.Count <= 0)
            {
                //被其他线程意外清空
                Log.Debug("资源库 downPartTagFiles Count is Zero");
                return;
            }

            // This lookup result is tested for null only after the part file has been handled.
            DownloadPartModel downModel = downPartTagFiles.GetValue(chunk.DesFilePath);
            try
            {
                string msg = null;
                msg = $"资源库 DownloadingEnd obj.Status:{obj.Status}";
                Log.Debug(msg);
                if (obj.IsCanceled)
                {
                    msg = $"资源库 DownloadingEnd  IsCanceled Chunks :{status}";
                    Log.Info(msg);
                }
                else
                {
                    //下载成功并且UserId!=-1
                    if (obj.Status == TaskStatus.RanToCompletion && obj.Result.IsSuccessStatusCode &&
                        (long)GlobalConfig.GetParams("UserId") != -1)
                    {
                        // FileMode.Create replaces any earlier file for this part, so a retried
                        // part overwrites a partial write.
                        using (Stream stream = obj.Result.Content.ReadAsStreamAsync().Result)
                        using (FileStream fileNew = new FileStream(chunk.FileName,
                                   FileMode.Create, FileAccess.Write))
                        {
                            // The buffer is sized to the part's expected length, so a whole part
                            // normally fits in one buffer. Reads continue until the stream returns
                            // 0.
                            byte[] buffer = new byte[chunk.ReadLength];
                            int readCount = 0;

                            while ((readCount = stream.Read(buffer, 0, chunk.ReadLength)) > 0)
                            {
                                fileNew.Write(buffer, 0, readCount);
                            }
                        }
                    }
                    else
                    {
                        msg = $"资源库 DownloadingEnd Error Chunks :{status}";
                        Log.Error(msg);
                        // The failed part is requested again with the original arguments from the
                        // state array and stays in CurDownloadObjs. This return still passes
                        // through the finally, which disposes this client and advances the
                        // progress counters.
                        DownloadFileing(chunk, ((object[])status)[1].ToString(),
                            (long)((object[])status)[2],
                            (long)((object[])status)[3],
                            ((object[])status)[4],
                            ((object[])status)[6],
                            (long)((object[])status)[7]);
                        return;
                    }
                }

                if (downModel == null)
                {
                    Log.Debug("资源库 downModel is NULL");
                    return;
                }

                bool allDone;
                lock (downModel.CurDownloadObjs)
                {
                    downModel.CurDownloadObjs.Remove(chunk);
                    // Completion is decided under the same lock the dispatcher uses. Both lists
                    // are empty only after the dispatch loop has handed out every part and no part
                    // is still in flight.
                    allDone = downModel.Chunks.Count + downModel.CurDownloadObjs.Count < 1;
                }

                // The destination stream from DownloadPart (slot 6) is closed before MergeFiles
                // reopens the same path.
                if (allDone)
                {
                    (((object[])status)[6] as FileStream).Close();
                    MergeFiles(downModel.PartDir, downModel.FileName);
                    ResultBase<string> downRes = new ResultBase<string> { Success = true };
                    downPartTagFiles.Remove(downModel.FileName);
                    downModel.Chunks.Clear();
                    DownloadCoursewareFileSuccessEventData eventData =
                        new DownloadCoursewareFileSuccessEventData(((object[])status)[4],
                            downRes, downModel.FileName);
                    EventBus.GetInstance()
                        .AsycTriggerAction(eventData);
                }

                msg = $"资源库 DownloadingEnd Chunks Count:{downModel.Chunks.Count + downModel.CurDownloadObjs.Count}";
                Log.Info(msg);
            }
            catch (Exception ex)
            {
                Log.Error("资源库 DownloadingEnd Error:" + ex.ToString());
                // In the catch, the download fails only when this was the last outstanding part;
                // otherwise the remaining parts carry on.
                if (downModel!=null && downModel.Chunks.Count + downModel.CurDownloadObjs.Count - 1 < 1)
                {
                    (((object[])status)[6] as FileStream).Close();
                    ResultBase<string> downRes = new ResultBase<string>();
                    downRes.Success = false;
                    downPartTagFiles.Remove(downModel.FileName);
                    downModel.Chunks.Clear();
                    DownloadCoursewareFileSuccessEventData eventData =
                        new DownloadCoursewareFileSuccessEventData(((object[])status)[4],
                            downRes, downModel.FileName);
                    EventBus.GetInstance()
                        .AsycTriggerAction(eventData);
                }
            }
            finally
            {
                // Runs for every completion that reaches the try, including retries. Example: 37
                // parts done out of 120 counted across downloads gives floor(30.83) = 30 percent.
                successPart++;
                CoursewareGlobal.Instance.TotalSuccessPartCount++;
                CoursewareGlobal.Instance.SuccessPartCount =
                    (int)Math.Floor(CoursewareGlobal.Instance.TotalSuccessPartCount /
                                    ((double)CoursewareGlobal.Instance.TotalPartCount) * 100);
                // This part's client is disposed once its response has been handled.
                HttpClient httpClient = ((object[])status)[5] as HttpClient;
                if (httpClient != null)
                {
                    httpClient.Dispose();
                    httpClient = null;
                }
            }
        }

        /// <summary>
        /// 合并文件
        /// </summary>
        /// <param name="strInputDirectory"></param>
        /// <param name="strMergeResultFile"></param>
        private void MergeFiles(string strInputDirectory, string strMergeResultFile)
        {
            // The directory is expected to hold only the numbered part files.
            List<string> listDirectory = Directory.GetFiles(strInputDirectory).ToList();
            int intFiles = listDirectory.Count;
            // Sorts by the numeric name after the last backslash so the parts join in order: names
            // 1, 10, 2 become 1, 2, 10. A name that is not an integer makes Convert.ToInt32 throw.
            listDirectory = listDirectory.OrderBy(n => Convert.ToInt32(n.Split('\\').ToList().LastOrDefault()))
                .ToList();

            Log.Info("开始合成下载的分片：分片总数[" + intFiles.ToString() + "] 文件名 - 【" + strMergeResultFile + "】");
            //创建合并文件
            FileStream mergeFile = new FileStream(strMergeResultFile, FileMode.OpenOrCreate);
            //创建二进制编写器
            BinaryWriter mergeFileBinaryWriter = new BinaryWriter(mergeFile);


            FileStream fileStream = null;
            BinaryReader fileReader = null;
            string tag = "";
            long addFileSize = 0;
            // Each part is read whole into memory and appended in sorted order.
            for (int i = 0; i < intFiles; i++)
            {
                Log.Info("合并第" + (i + 1).ToString() + "合并的文件名 - 【" + listDirectory[i] + "】");
                fileStream = new FileStream(listDirectory[i], FileMode.Open);
                fileReader = new BinaryReader(fileStream);
                mergeFileBinaryWriter.Write(fileReader.ReadBytes((int)fileStream.Length));
                if (addFileSize == 0)
                {
                    addFileSize = fileReader.BaseStream.Length;
                    tag = addFileSize.ToString().PadLeft(20, '0');
                }

                fileReader.Close();
                fileStream.Close();
            }

            tag = tag.Trim(',');
            mergeFileBinaryWriter.Flush();
            mergeFileBinaryWriter.Close();
            mergeFile.Close();
            fileStream = null;
            fileReader = null;
            // The part directory and everything in it is removed only after a complete merge. An
            // exception before this point leaves the directory in place and propagates to the
            // caller's catch.
            Directory.Delete(strInputDirectory, true);
        }

        /// <summary>
        /// 设置分片数
        /// </summary>
        /// <param name="length"></param>
        private long SetPartCount(long length, out long partNewSize)
        {
            // Raises the multiplier one step at a time until the part count is 5000 or less.
            // Example: 629,145,600 bytes makes 6,144 parts of 102,400; a multiplier of 2 gives
            // parts of 204,800 and 3,072 parts.
            long countNum = 1;
            long translate = (long)Math.Ceiling(length / ((double)partSize * countNum));
            while (translate > 5000)
            {
                countNum++;
                translate = (long)Math.Ceiling(length / ((double)partSize * countNum));
            }

            // The returned part size is a whole multiple of partSize; only the last part can be
            // shorter.
            partNewSize = partSize * countNum;
            return translate;
        }

        /// <summary>
        /// 针对放在POSTBODY参数中处理对应请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="dict"></param>
        /// <returns></returns>
        protected override async Task<T> PostUrlMetod<T>(string url, Dictionary<string, object> dict,
            string contentType = "application/json")
        {
            // ConfigureAwait(false) lets the rest of the method run on a pool thread. This
            // override reports 2401 through the pipe only, without the EventBus event that the
            // form-based lookups also raise.
            T result = await base.PostUrlMetod<T>(url, dict, contentType).ConfigureAwait(false);
            if (result.Code == 2401)
            {
                PipeInterfaces.Instances().PushTokenInvalid(Token, null);
            }
            return result;
        }


        /// <summary>
        /// Uploads a copy of a local file as multipart form data with savePath, the file and
        /// parentId, and returns the raw response content with the HTTP status code. Only
        /// HttpRequestException is turned into a result; other exceptions propagate after the
        /// temporary copy is deleted.
        /// </summary>
        private async Task<ResultBase<HttpContent>> PostFileAsync(string api, string fileName, string savePath,
            long parentId = 0)
        {
            string fileTemp = null;
            try
            {
                MultipartFormDataContent content = new MultipartFormDataContent()
                {
                    {new StringContent(savePath), "savePath"}
                };
                // The copy gets a GUID name with the .uptmp extension in the Zenvelin temp path
                // and is then marked hidden and temporary.
                fileTemp = System.IO.Path.Combine(FileUtil.GetDefTempPath("Zenvelin"), Guid.NewGuid().ToString("N") + ".uptmp");
                FileUtil.CopyFile(fileName, fileTemp);
                FileInfo fileInfo = new FileInfo(fileTemp);
                fileInfo.Attributes = FileAttributes.Hidden | FileAttributes.Temporary;
                // The copy is opened read-only with ReadWrite sharing. The form part is named
                // after the original file, not the copy.
                using (var fs = File.Open(fileTemp, FileMode.Open, FileAccess.Read,
                           FileShare.ReadWrite))
                {
                    StreamContent sc = new StreamContent(fs);
                    content.Add(sc, "file", System.IO.Path.GetFileName(fileName));
                    content.Add(new StringContent(parentId.ToString()), "parentId");


                    HttpResponseMessage httpResponse = await MainClient.PostAsync(
                        api
                        , content);
                    // The stream content is disposed once the post completes; the using block then
                    // closes the file before the finally deletes it.
                    sc.Dispose();
                    // The response content goes back unread, so the caller has to deserialize it;
                    // Success is not set here.
                    return new ResultBase<HttpContent>()
                    {
                        Content = httpResponse.Content,
                        Code = (int)httpResponse.StatusCode
                    };
                }
            }
            catch (HttpRequestException ex)
            {
                ResultBase<HttpContent> result = new ResultBase<HttpContent>();
                System.Net.WebException exception = ex.InnerException as System.Net.WebException;
                if (exception != null)
                {
                    // DNS failures and timeouts get the network message and other web errors the
                    // server message. An exception with no WebException inside keeps its own
                    // message.
                    if (exception.Status == System.Net.WebExceptionStatus.NameResolutionFailure ||
                        exception.Status == System.Net.WebExceptionStatus.Timeout
                       )
                    {
                        result.Message = "网络异常，请检查网络设置";
                    }
                    else
                    {
                        result.Message = "服务器异常";
                    }
                }
                else
                {
                    result.Message = ex.Message;
                }

                return result;
            }
            finally
            {
                // The temporary copy is deleted whenever a temp path was assigned, including when
                // the copy step itself failed.
                if (!string.IsNullOrEmpty(fileTemp))
                {
                    FileUtil.DeleteFile(fileTemp);
                }
            }
        }
    }
}
