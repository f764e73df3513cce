/*
 * Handles the local side of cloud downloads and thumbnails for the file list, and answers
 * presentation-file requests from a peer process over the named pipe. PPTDownloadFileHandler
 * registers DownloadSuccessEvent on the event bus once, then decides from the cached AllModels
 * list and the database whether a requested file is present, in progress, or must be queued at the
 * front of downLoadFiles. DownloadSuccessEvent finishes each download by moving, copying and
 * thumbnailing the file, and it frees a slot in the shared FilesDownloading list. Thumbnails come
 * from the local file first and from the web second, and RefleshThread loops to restart pending
 * uploads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Cloud.WebInteraction;
using Com.Zenvelin.Web.Model;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Cloud.Events;
using EventCore;
using Newtonsoft.Json;
using Com.Zenvelin.NamedPipe;
using DownloadMode = Com.Zenvelin.Cloud.RequestMsg.DownloadMode;
using State = Com.Zenvelin.Cloud.RequestMsg.State;
using CloudFileModel = Com.Zenvelin.Cloud.ViewModels.CloudFileModel;
using HasSync = Com.Zenvelin.Cloud.ViewModels.HasSync;
using Com.Zenvelin.Cloud.RequestMsg;
using Com.Zenvelin.Cloud.ThumbsUtils;
using UserControl = System.Windows.Controls.UserControl;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// FileListContent.xaml 的交互逻辑
    /// </summary>
    public partial class FileListContent : UserControl
    {
        /// <summary>
        /// 未完成上传的文件
        /// </summary>
        public List<CloudFileModel> FilesUpLoading
		{
            // Lazily creates the list, so a caller that assigned null through the setter gets a
            // fresh empty list on the next read instead of null.
            get
            {
                if (filesUpLoading == null)
                {
                    filesUpLoading = new List<CloudFileModel>();
                }
                return filesUpLoading;
            }
		    set
		    {
		        filesUpLoading = value;
		    }
		}

        /// <summary>
        /// Completion handler for one download, raised through the event bus as
        /// DownloadSuccessEventData. The finally block runs on every path, including each early
        /// return, so the model is always taken out of FilesDownloading and the download worker is
        /// woken when fewer than three downloads remain.
        /// </summary>
        public void DownloadSuccessEvent(object sender, IEventData eventData)
        {
            log.Debug("Cloud DownloadSuccessEvent Begin");
            var model = eventData as DownloadSuccessEventData;
            if (model == null)
            {
                log.Error("DownloadSuccessEvent: model is NULL");
                return;
            }
            CloudFileModel cloudFileModel = model.FileModel;
            try
            {
                // Both nulls are checked inside the try so that the finally block still releases
                // the download slot.
                var result = model.Result;
                if (cloudFileModel == null)
                {
                    log.Debug("DownloadSuccessEvent: model is NULL");
                    return;
                }

                if (result == null)
                {
                    log.Debug("DownloadSuccessEvent: result is NULL");
                    return;
                }

                if (result.Success)
                {
                    // A model marked Delete while downloading skips all post-processing here and
                    // is handled by the Delete check below.
                    if (cloudFileModel.HasSync != HasSync.Delete)
                    {
                        // Resets the part counters to 0 of 1, the values the progress ratio in
                        // PPTDownloadFileHandler reads for a model that is no longer downloading.
                        cloudFileModel.UploadSuccessPartCount = 0;
                        cloudFileModel.UploadPartCount = 1;

                        downLoadFiles.Remove(cloudFileModel);

                        // The download lands at DownLoadPath and is moved into place only if
                        // nothing already exists at ActualPath, so an existing local file is never
                        // overwritten here.
                        if (!File.Exists(cloudFileModel.ActualPath))
                            FileUtil.MoveFile(model.DownLoadPath, cloudFileModel.ActualPath);

                        // CopyToLocalPath holds a pending copy request. It is fulfilled from the
                        // finished file and then cleared, so a later completion for the same model
                        // does not copy again.
                        if (!string.IsNullOrEmpty(cloudFileModel.CopyToLocalPath))
                        {
                            FileUtil.CopyFile(cloudFileModel.ActualPath, cloudFileModel.CopyToLocalPath, true);
                            // The ".utmp" file beside the copy target is removed once the real
                            // copy exists.
                            FileUtil.DeleteFile(Path.ChangeExtension(cloudFileModel.CopyToLocalPath, ".utmp"), true);

                            // A copy that lands inside the current user's resource folder is
                            // registered for upload. isCurrentFolder tells UploadFileInit whether
                            // the copy's parent is the folder selected in the breadcrumb bar,
                            // which means the new item belongs to the visible list.
                            if (cloudFileModel.CopyToLocalPath.Contains(Constants.GetMyResourceFolder(CloudGlobal.CloudUserModel.Id)))
                            {
                                var info = new FileInfo(cloudFileModel.CopyToLocalPath);
                                var isCurrentFolder = cloudFileModel.CopyParentModel.ActualPath == ((CrumbPaths[breadPath.SelectedIndex].BindingData) as CloudFileModel).ActualPath;
                                UploadFileInit(cloudFileModel.CopyToLocalPath, info, isCurrentFolder, cloudFileModel.CopyParentModel, false, false);
                            }
                            cloudFileModel.CopyToLocalPath = string.Empty;
                        }

                        // Models that are only thumbnails do not get a local thumbnail generated
                        // from themselves.
                        if (!cloudFileModel.IsThumbnail)
                        {
                            TryToCreatLocalThumb(cloudFileModel, cloudFileModel.ActualPath);
                        }

                        // The in-memory state and the database row are both set to Normal, so the
                        // file counts as synced after a restart as well.
                        cloudFileModel.HasSync = HasSync.Normal;
                        CloudGlobal.Bll.UpdateSync(cloudFileModel.Id, Com.Zenvelin.SQLite.Model.HasSync.Normal);
                        log.Info(string.Format("下载文件：{0}成功！", cloudFileModel.Name));

                        // IsOpen is a one-shot request to open the file once it arrives, and it is
                        // cleared after use.
                        if (cloudFileModel.IsOpen)
                        {
                            OpenFile(cloudFileModel);
                            cloudFileModel.IsOpen = false;
                        }

                        // IsPPTReq is set when the pipe peer asked for this file while it was
                        // missing or downloading. The Exist reply sent here completes that
                        // exchange, and the flag is cleared so only one reply goes out.
                        if (cloudFileModel.IsPPTReq)
                        {
                            var downloadFileMsg = new PPTDownloadFileMsg
                            {
                                Id = cloudFileModel.Id,
                                FileName = cloudFileModel.Name,
                                ActualPath = cloudFileModel.ActualPath,
                                State = State.Exist,
                                ISource = 1,
                                CurDownMode = DownloadMode.CLoud,
                                MD5 = cloudFileModel.Md5
                            };

                            var pairs = new Dictionary<string, object>
                            {
                                {"type", PipeMsgType.WPSPlusResDownloadFile},
                                {PipeMsgType.ResDownloadFile.ToString(), downloadFileMsg}
                            };
                            // ISource = 1 marks the message as sent from this side, and
                            // PPTDownloadFileHandler drops incoming messages carrying that value.
                            PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(pairs), null, true);
                            cloudFileModel.IsPPTReq = false;
                        }

                    }

                    // The non-Delete branch above ends by setting Normal, so this check can only
                    // match when the model was marked Delete during the download. The downloaded
                    // file is then removed.
                    if (cloudFileModel.HasSync == HasSync.Delete)
                    {
                        FileUtil.DeleteFile(cloudFileModel.ActualPath, true);
                        log.Info(string.Format("下载文件中用户主动删除：{0}", cloudFileModel.Name));
                        return;
                    }
                }
                else //错误消息
                {
                    // On failure any partial file at ActualPath is deleted. Code 2000 drops the
                    // model from downLoadFiles for good, while any other code leaves it in the
                    // list marked DownLoad.
                    FileUtil.DeleteFile(cloudFileModel.ActualPath, true);
                    if (result.Code == 2000)
                    {
                        downLoadFiles.Remove(cloudFileModel);
                        log.Info(string.Format("下载文件：{0}失败！原因：{1}", cloudFileModel.Name, result.Message));
                        return;
                    }

                    else
                    {
                        cloudFileModel.HasSync = HasSync.DownLoad;
                        log.Error(string.Format("下载文件：{0}失败 ！Code:{2}, 原因：{1} 重新下载", cloudFileModel.Name, result.Message, result.Code));
                        return;
                    }
                }
            }
            finally
            {
                // Removal happens under a lock on the shared list because other download code also
                // changes it.
                lock (CloudGlobal.Instance.FilesDownloading)
                {
                    CloudGlobal.Instance.FilesDownloading.Remove(cloudFileModel);
                }
                // Three is the concurrency limit. For example, removing one of three active
                // downloads leaves 2, which is below 3, so autoDownload is signalled to start the
                // next queued file.
                if (CloudGlobal.Instance.FilesDownloading.Count < 3)
                {
                    log.Debug("Cloud autoDownload Set FilesDownloading Count: " + CloudGlobal.Instance.FilesDownloading.Count);
                    autoDownload.Set();
                }
            }
        }

        /// <summary>
        /// Entry point for presentation-file requests arriving over the pipe. It is async void, so
        /// every failure must be caught inside it; the outer catch logs anything thrown, including
        /// a failed JSON parse.
        /// </summary>
        public async void PPTDownloadFileHandler(object sender, IEventData eventData)
        {
            try
            {
                Constants.IsCheckNUIDialog = true;
                log.Debug("PPTDownloadFileHandler:");
                if (!CloudGlobal.Instance.IsDownloadEventInited)
                {
                    // Registration is guarded by a global flag so the completion handler is
                    // attached only once, however many requests arrive.
                    EventBus.GetInstance()
                           .Register<DownloadSuccessEventData>(DownloadSuccessEvent);
                    CloudGlobal.Instance.IsDownloadEventInited = true;
                }

                //判断当前wps文件是否在allmodel中存在。allmodel是所有文件的model数据结合。
                //如果存在，则发出response（下载）。如果不存在，则重新从数据库查询，更新allmodel结合，并重新判断。
                var moduleEventData = eventData as ModuleEventData;
                if (moduleEventData != null)
                {
                    var requestWps = JsonConvert.DeserializeObject<PPTDownloadFileMsg>(moduleEventData.EventParams);

                    //过滤掉自己发出的信息
                    if (requestWps.ISource == 1)
                    {
                        return;
                    }

                    // An empty cache triggers one reload before any lookup, because a lookup
                    // against an empty list would report every file missing.
                    if (CloudGlobal.Instance.AllModels.Count < 1)
                    {
                        log.Debug("当前allmodel为空,重新获取一次...");
                        await AsyncGetAllMedel(false);
                    }

                    var wpsFile = CloudGlobal.Instance.AllModels.Find(f => f.Id == requestWps.Id);
                    // An info request is answered without touching downloads. The file is matched
                    // on both MD5 and local path, and when nothing matches the reply carries Id
                    // -1, an empty MD5 and the file name taken from the requested path.
                    if (requestWps.Request == RequestType.RequestFileInfo)
                    {
                        if (string.IsNullOrEmpty(requestWps.MD5) || string.IsNullOrEmpty(requestWps.ActualPath))
                            return;

                        var findFileByMd5 = CloudGlobal.Instance.AllModels.Find(f => f.Md5 == requestWps.MD5 && f.ActualPath == requestWps.ActualPath);

                        var downloadFileMsg = new PPTDownloadFileMsg
                        {
                            ActualPath = findFileByMd5 == null ? requestWps.ActualPath : findFileByMd5.ActualPath,
                            Id = findFileByMd5 == null ? -1 : findFileByMd5.Id,
                            ISource = 1,
                            Progress = 0,
                            Request = RequestType.RequestFileInfo,
                            FileName = findFileByMd5 == null ? Path.GetFileName(requestWps.ActualPath) : findFileByMd5.Name,
                            MD5 = findFileByMd5 == null ? "" : findFileByMd5.Md5
                        };

                        var pairs = new Dictionary<string, object>
                        {
                            {"type", PipeMsgType.WPSPlusResDownloadFile}
                        };
                        pairs.Add(PipeMsgType.ResDownloadFile.ToString(), downloadFileMsg);
                        PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(pairs), null, true);
                        return;
                    }

                    // A miss on Id reloads AllModels once and retries. A second miss ends the
                    // request without any reply.
                    if (wpsFile == null)
                    {
                        log.Debug("allmodel中不存在项,重新查找一次");
                        await AsyncGetAllMedel(false);
                        wpsFile = CloudGlobal.Instance.AllModels.Find(f => f.Id == requestWps.Id);
                        if (wpsFile == null)
                        {
                            log.Debug("再次查找allmodel中不存在项,不继续查找...");
                            return;
                        }
                    }

                    // In TCP mode the peer has already placed the file in the TCP temp folder
                    // under its plain name. If it is there, it is copied into the model's parent
                    // folder and the temp copy is removed; otherwise the peer is told whether
                    // ActualPath exists.
                    if (requestWps.CurDownMode == DownloadMode.TCP)
                    {
                        log.Debug("当前处于tcp传输模式");
                        //tcp传过来的文件，需要主动判断tcp传过来的本地是否有对应文件
                        var path = Path.Combine(Constants.TcpTempFileDirPath, requestWps.FileName);
                        // The name comes from the message, so the combined path is rejected unless
                        // it stays inside the temp folder. For example, a name of "..\\x.pptx"
                        // resolves to the folder's parent and is refused.
                        if (!IsPathInFolder(Constants.TcpTempFileDirPath, path))
                        {
                            log.Debug("文件名无效：" + requestWps.FileName);
                            return;
                        }
                        if (File.Exists(path))
                        {
                            log.Debug("准备复制文件：" + path);
                            var curFolderPath = wpsFile.ParentModel.ActualPath;

                            FileUtil.CreateDirectory(curFolderPath);

                            var copyPath = Path.Combine(curFolderPath, requestWps.FileName);
                            // Same containment check for the destination, since the copy is named
                            // from the message rather than from the model.
                            if (!IsPathInFolder(curFolderPath, copyPath))
                            {
                                log.Debug("文件名无效：" + requestWps.FileName);
                                return;
                            }

                            FileUtil.CopyFile(path, copyPath, true);
                            FileUtil.DeleteFile(path, true);
                            // After the copy the model is marked Normal, and the Normal check
                            // below then replies Exist if ActualPath is present.
                            wpsFile.HasSync = HasSync.Normal;
                        }
                        else
                        {
                            var downloadFileMsg = new PPTDownloadFileMsg
                            {
                                ActualPath = wpsFile.ActualPath,
                                Id = wpsFile.Id,
                                ISource = 1,
                                Progress = 0,
                                Request = RequestType.IsFileExist,
                                FileName = wpsFile.Name,
                                CurDownMode = DownloadMode.TCP,
                                MD5 = wpsFile.Md5
                            };

                            if (File.Exists(wpsFile.ActualPath))
                            {
                                log.Debug(string.Format("文件存在:{0}", wpsFile.ActualPath));
                                downloadFileMsg.State = State.Exist;
                            }
                            else
                            {
                                log.Debug(string.Format("文件不存在:{0}", wpsFile.ActualPath));
                                downloadFileMsg.State = State.NoExist;
                            }

                            var pairs = new Dictionary<string, object>
                            {
                                {"type", PipeMsgType.WPSPlusResDownloadFile}
                            };
                            pairs.Add(PipeMsgType.ResDownloadFile.ToString(), downloadFileMsg);
                            PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(pairs), null);
                            return;
                        }
                    }
                    else
                    {
                        log.Debug("当前处于Cloud下载模式");
                        // Blocks this thread, polling every 100 ms, until the database has
                        // finished initialising, because FindModel reads from it.
                        while (!CloudGlobal.IsInitSqlEnd)
                        {
                            System.Threading.Thread.Sleep(100);
                        }
                        var sqlFile = CloudGlobal.Bll.FindModel(wpsFile.Id);
                        if (sqlFile != null)
                        {
                            log.Debug("数据库中存在项：Id为 " + wpsFile.Id);
                            // A local file whose recorded MD5 matches the database row is promoted
                            // to Normal, unless a download is already queued or running for it.
                            if (File.Exists(wpsFile.ActualPath) && wpsFile.Md5 == sqlFile.Md5)
                            {
                                if (wpsFile.HasSync != HasSync.DownLoad && wpsFile.HasSync != HasSync.DownLoading)
                                {
                                    wpsFile.HasSync = HasSync.Normal;
                                }
                            }
                        }
                    }

                    // A Normal model with a file present normally gets an Exist reply. The size
                    // guard restarts the download only for an empty file whose recorded size is
                    // not zero. For example, length 0 with FileSize 2048 is deleted and requeued,
                    // while length 0 with FileSize 0 is reported as existing.
                    if (wpsFile.HasSync == HasSync.Normal && File.Exists(wpsFile.ActualPath))
                    {
                        var info = new FileInfo(wpsFile.ActualPath);
                        if (info.Length <= 0 && info.Length != wpsFile.FileSize)
                        {
                            SendToPPTFileNoExist(wpsFile);

                            log.Debug(string.Format("{0} 文件大小为0，重新下载。", wpsFile.ActualPath));
                            FileUtil.DeleteFile(wpsFile.ActualPath, true);
                            wpsFile.HasSync = HasSync.DownLoad;
                            // Insert at index 0 puts this file ahead of everything else already
                            // waiting in downLoadFiles.
                            downLoadFiles.Insert(0, wpsFile);
                            return;
                        }

                        log.Debug("文件状态为Nomral");
                        var downloadFileMsg = new PPTDownloadFileMsg
                        {
                            Id = wpsFile.Id,
                            FileName = wpsFile.Name,
                            ActualPath = wpsFile.ActualPath,
                            State = State.Exist,
                            ISource = 1,
                            CurDownMode = DownloadMode.ALL,
                            MD5 = wpsFile.Md5
                        };

                        var pairs = new Dictionary<string, object>
                        {
                            {"type", PipeMsgType.WPSPlusResDownloadFile}
                        };
                        pairs.Add(PipeMsgType.ResDownloadFile.ToString(), downloadFileMsg);
                        PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(pairs), null, true);
                        return;
                    }

                    // For a queued or running download, the peer gets the current progress and
                    // IsPPTReq is set so DownloadSuccessEvent sends Exist when it finishes. For
                    // example, 3 of 10 parts gives a progress of 0.3.
                    if (wpsFile.HasSync == HasSync.DownLoad || wpsFile.HasSync == HasSync.DownLoading)
                    {
                        log.Debug("文件在下载中...");
                        wpsFile.IsPPTReq = true;
                        var downloadFileMsg = new PPTDownloadFileMsg
                        {
                            Id = wpsFile.Id,
                            FileName = wpsFile.Name,
                            ActualPath = wpsFile.ActualPath,
                            State = State.Downloading,
                            Progress = (double)wpsFile.UploadSuccessPartCount / wpsFile.UploadPartCount,
                            ISource = 1,
                        };

                        var pairs = new Dictionary<string, object>
                        {
                            {"type", PipeMsgType.WPSPlusResDownloadFile}
                        };
                        pairs.Add(PipeMsgType.ResDownloadFile.ToString(), downloadFileMsg);
                        PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(pairs), null, true);
                        return;
                    }

                    // All remaining cases mean no usable local copy exists. The peer is told
                    // NoExist and then Downloading, and the file is queued first and handed to
                    // DownloadExternal.
                    log.Debug("文件不存在...");
                    SendToPPTFileNoExist(wpsFile);

                    wpsFile.HasSync = HasSync.DownLoad;
                    downLoadFiles.Insert(0, wpsFile);
                    DownloadExternal(wpsFile);
                }
            }
            catch (Exception ex)
            {
                log.Error("PPTDownloadFileHandler: " + ex);
            }
        }

        /// <summary>
        /// Sends two replies for one file, NoExist and then Downloading. The same message object is
        /// changed between sends, which works because each dictionary is serialized at the moment
        /// it is sent. Setting IsPPTReq makes the later download completion send the final Exist
        /// reply.
        /// </summary>
        private static void SendToPPTFileNoExist(CloudFileModel file)
        {
            file.IsPPTReq = true;
            var downloadFileMsg = new PPTDownloadFileMsg
            {
                Id = file.Id,
                FileName = file.Name,
                ActualPath = file.ActualPath,
                State = State.NoExist,
                ISource = 1,
                CurDownMode = DownloadMode.CLoud
            };

            var pairs = new Dictionary<string, object>
            {
                {"type", PipeMsgType.WPSPlusResDownloadFile},
                {PipeMsgType.ResDownloadFile.ToString(), downloadFileMsg}
            };
            PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(pairs), null, true);

            downloadFileMsg.State = State.Downloading;

            pairs = new Dictionary<string, object>
            {
                {"type", PipeMsgType.WPSPlusResDownloadFile},
                {PipeMsgType.ResDownloadFile.ToString(), downloadFileMsg}
            };
            PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(pairs), null, true);
        }

        /// <summary>
        /// Returns true only when path resolves to a location under folder; an empty folder falls
        /// back to the process working directory.
        /// </summary>
        private static bool IsPathInFolder(string folder, string path)
        {
            var baseFolder = string.IsNullOrEmpty(folder) ? Directory.GetCurrentDirectory() : folder;
            // The trailing separator keeps sibling folders with a shared prefix from matching. For
            // example, with base "C:\\Temp" the test prefix is "C:\\Temp\\", so
            // "C:\\TempOld\\a.png" fails while "C:\\Temp\\a.png" passes.
            var baseFull = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(path);
            // The comparison ignores case, following the usual Windows path rules.
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 生成本地缩略图
        /// </summary>
        /// <param name="model"></param>
        /// <param name="fullPath"></param>
        private void TryToCreatLocalThumb(CloudFileModel model, string fullPath)
        {
            // Each guard skips work that cannot or need not happen: folders, models that already
            // have a server thumbnail address, files not yet on disk, and models whose image
            // thumbnail failed before.
            if (model.IsDir)
            {
                return;
            }
            if (!string.IsNullOrEmpty(model.ThumbnailAdress))
            {
                return;
            }
            if (!File.Exists(fullPath))
            {
                return;
            }
            if (model.ExportThumbError)
            {
                return;
            }
            // Presentation files use the shell thumbnail, saved as Id_ShowName.png in the native
            // thumbs folder; for example, Id 42 with ShowName "Deck" gives "42_Deck.png". An
            // existing file is reused without regenerating it.
            if (Path.GetExtension(model.ActualPath).ToLower() == ".ppt" || Path.GetExtension(model.ActualPath).ToLower() == ".pptx")
            {
                System.Drawing.Bitmap bitmap = null;
                try
                {
                    var pptThumb = Path.Combine(Constants.NativeThumbsFolder,
                        string.Format("{0}_{1}.png", model.Id, model.ShowName));
                    if (File.Exists(pptThumb))
                    {
                        model.SnapThumbsFilePath = pptThumb;
                        return;
                    }
                    // 207 by 122 is the requested thumbnail size, and ThumbnailOnly asks the shell
                    // for a real thumbnail rather than an icon.
                    bitmap = WindowsThumbnailProvider.GetThumbnail(model.ActualPath, 207, 122, ThumbnailOptions.ThumbnailOnly);
                    if (bitmap != null)
                    {
                        bitmap.Save(pptThumb);
                    }
                    // The path is assigned only after checking that the file was written, so a
                    // null bitmap or a failed save leaves SnapThumbsFilePath unchanged.
                    if (File.Exists(pptThumb))
                    {
                        log.Debug("生成PPT缩略图成功，ThumbPath: " + pptThumb);
                        model.SnapThumbsFilePath = pptThumb;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    log.Error("生成PPT缩略图异常 \r\n" + ex + model.ActualPath);
                }
                finally
                {
                    // The bitmap is disposed in finally because it is a GDI resource, and this
                    // holds on the success, early-return and exception paths.
                    if (bitmap != null)
                    {
                        bitmap.Dispose();
                        bitmap = null;
                    }
                }
            }
            // A presentation that produced no thumbnail falls through to this image check.
            // Supported image types are reduced to 207 by 123 and saved as Id_Name.png in
            // ThumbsFolder, the same name UpdateThumbnailImg and ShowThumbnail look for.
            if (ImageUtil.IsFileofType(Path.GetExtension(fullPath).ToLower(), ImageUtil.SupportArray))
            {
                try
                {
                    var pptThumb = Path.Combine(Constants.ThumbsFolder, string.Format("{0}_{1}.png", model.Id, model.Name));
                    if (ImageUtil.SaveImage(ImageUtil.GetReducedBitmapImage(fullPath, 207, 123), pptThumb))
                    {
                        if (File.Exists(pptThumb))
                        {
                            model.SnapThumbsFilePath = pptThumb;
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only this image branch sets ExportThumbError, so a file that fails here is
                    // never retried, while presentation failures may be retried on the next call.
                    model.ExportThumbError = true;
                    log.Error("生成缩略图异常 \r\n" + ex + model.ActualPath);
                    return;
                }
            }
        }

        /// <summary>
        /// 下载文件缩略图
        /// </summary>
        /// <param name="oldFiles"></param>
        public void DownLoadThumbnailImg(CloudFileCollection oldFiles)
        {
            // Runs over a whole collection and does nothing when the network is marked as failed,
            // since the web fallback could not succeed.
            try
            {
                log.Debug("Cloud DownLoadThumbnailImg Begin: ");
                if (oldFiles == null || CloudGlobal.Instance.IsNetError)
                {
                    return;
                }
                FileUtil.CreateDirectory(Constants.ThumbsFolder);
                for (int i = 0; i < oldFiles.Count; i++)
                {
                    if (oldFiles[i].ParentModel == null)
                    {
                        // A missing ParentModel is filled in from AllModels by ParentId before the
                        // thumbnail is processed.
                        oldFiles[i].ParentModel = CloudGlobal.Instance.AllModels.FirstOrDefault(f => f.Id == oldFiles[i].ParentId);
                    }
                    UpdateThumbnailImg(oldFiles[i]);
                    // Pending window messages are pumped after each file, so a long list does not
                    // freeze the UI while thumbnails are generated.
                    System.Windows.Forms.Application.DoEvents();
                }
                log.Debug("Cloud DownLoadThumbnailImg End: ");
            }
            catch (Exception ex)
            {
                log.Error("CloudDownLoadThumbnailImg", ex);
            }
        }

        /// <summary>
        /// Three steps are tried in order: reuse an existing Id_Name.png in ThumbsFolder, generate
        /// one from the local file, or download the server thumbnail into that same path.
        /// </summary>
        private void UpdateThumbnailImg(CloudFileModel file)
        {
            var pptThumb = Path.Combine(Constants.ThumbsFolder, string.Format("{0}_{1}.png", file.Id, file.Name));

            if (File.Exists(pptThumb))
            {
                // The property is assigned only when it differs, so change notification is not
                // raised for an unchanged path.
                if (file.SnapThumbsFilePath == null || file.SnapThumbsFilePath != pptThumb)
                {
                    file.SnapThumbsFilePath = pptThumb;
                }
                return;
            }

            //首先尝试从本地缩略图
            TryToCreatLocalThumb(file, file.ActualPath);

            //本地无法生成，尝试使用web下载
            if (file.SnapThumbsFilePath != null)
            {
                return;
            }

            if (string.IsNullOrEmpty(file.ThumbnailAdress))
            {
                return;
            }

            // The download writes to the same path the cache check reads, so once it has run,
            // later calls take the early exit above.
            var downLoadWbThumbnailTask = CloudDiskWebInterfaces.Main.GetDownloadWbThumbnail(file.ThumbnailAdress, pptThumb);
            if (downLoadWbThumbnailTask != null)
            {
                // The model is passed as the continuation state, so ShowThumbnail knows which file
                // the finished download belongs to.
                downLoadWbThumbnailTask.ContinueWith(ShowThumbnail, file);
            }
        }

        /// <summary>
        /// Continuation for the web thumbnail download. It rebuilds the Id_Name.png path and sets
        /// it on the model only when the result reports success; failures are only logged.
        /// </summary>
        private void ShowThumbnail(Task<ResultBase<string>> obj, Object file)
        {
            CloudFileModel model = file as CloudFileModel;
            try
            {
                // Reading obj.Result rethrows any failure of the download task, and the catch
                // below writes that failure to the console.
                if (obj.Result == null || !obj.Result.Success)
                {
                    log.Debug("CloudDownLoadThumbnailImg下载缩略图: " + (obj.Result == null ? null : obj.Result.Message));
                }
                else
                {
                    model.SnapThumbsFilePath = Path.Combine(Constants.ThumbsFolder, string.Format("{0}_{1}.png", model.Id, model.Name));
                }
            }
            catch (Exception ex)
            {
                ex.WriteToConsoleLine();
            }
        }

        /// <summary>
        /// 重新发送未上传完毕的文件请求
        /// </summary>
        private void RefleshThread()
        {
            // The loop runs while the upload list exists. It waits up to one second on autoreflesh
            // when there is nothing marked UpLoad or when more than two uploads are active;
            // otherwise it calls UploadFile. For example, with two uploads active and one pending,
            // UploadFile is called.
            while (CloudGlobal.Instance.UploadListModels != null)
            {
                if (CloudGlobal.Instance.UploadListModels.Count < 1 || CloudGlobal.Instance.UploadListModels.Exists(u => u.HasSync == HasSync.UpLoad) == false || FilesUpLoading.Count > 2)
                {
                    autoreflesh.WaitOne(1000);
                }
                else
                {
                    UploadFile();
                }
            }
        }
    }
}
