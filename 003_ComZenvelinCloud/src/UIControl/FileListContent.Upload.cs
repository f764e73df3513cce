using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.Events;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Cloud.WebInteraction;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;
using EventCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using UserControl = System.Windows.Controls.UserControl;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// Uploads and new folders. A file to upload is first placed in the folder's local copy under
    /// a free name, then queued (UploadListModels); RefleshThread hands the queue to UploadFile,
    /// three at a time, and UploadSuccessEvent settles each one.
    /// </summary>
    public partial class FileListContent : UserControl
    {
        /// <summary>
        /// Uploads files and folders (with all they hold) from anywhere into parentModel, the
        /// current folder when null.
        /// </summary>
        /// <param name="isShowTip">tell the user how many files were queued</param>
        /// <param name="isCurrentFolder">parentModel is the folder on show, so the new items appear</param>
        /// <param name="isScrollHome">scroll the list to the top, where the new items are</param>
        public void UploadInit(string[] files, bool isShowTip, bool isCurrentFolder, CloudFileModel parentModel, bool isScrollHome = false)
        {
            parentModel = parentModel ?? RunOnUI(() => CrumbPaths.ElementAtOrDefault(breadPath.SelectedIndex)?.BindingData as CloudFileModel);
            if (parentModel == null)
            {
                // no folder is on show yet (not signed in)
                log.Info("UploadInit: 没有目标文件夹");
                return;
            }
            int count = 0;
            foreach (string path in files)
            {
                try
                {
                    List<CloudFileModel> siblings = RunOnUI(() => CloudGlobal.Instance.AllModels.Where(m => m.ParentId == parentModel.Id)
                        .Concat(CloudGlobal.Instance.UploadListModels.Where(m => m.ParentId == parentModel.Id && m.HasSync != HasSync.Delete))
                        .Concat(isCurrentFolder ? CloudGlobal.Instance.CloudFileModels : Enumerable.Empty<CloudFileModel>()).ToList());
                    string name = Path.GetFileName(path.TrimEnd('\\', '/'));
                    if (Directory.Exists(path))
                    {
                        name = DataLayer.GetName(name, Path.GetExtension(name), siblings, 2, true);
                        CloudFileModel dir = CreateDirInit(name, false, isCurrentFolder, parentModel);
                        if (CreateDir(dir, name) != 0)
                        {
                            UploadInit(Directory.GetFileSystemEntries(path), false, false, dir);
                        }
                    }
                    else if (File.Exists(path))
                    {
                        name = DataLayer.GetName(Path.GetFileNameWithoutExtension(name), Path.GetExtension(name), siblings, 2) + Path.GetExtension(name);
                        string target = Path.Combine(parentModel.ActualPath, name);
                        if (!string.Equals(Path.GetFullPath(path), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase))
                        {
                            FileUtil.CopyFile(path, target, true);
                        }
                        UploadFileInit(target, new FileInfo(target), isCurrentFolder, parentModel, false, false);
                        count++;
                    }
                }
                catch (Exception ex)
                {
                    log.Error("UploadInit " + path, ex);
                }
            }
            RunOnUI(() =>
            {
                if (isShowTip && count > 0)
                {
                    TipWindow.Show(string.Format(SR.GetString("{0}个文件已加入上传"), count), this);
                }
                if (isScrollHome)
                {
                    largeFile.ScollToHome();
                }
                return true;
            });
        }

        /// <summary>
        /// Queues the file at path, already in parentModel's local folder, for upload.
        /// </summary>
        /// <param name="isCurrentFolder">parentModel is the folder on show, so the file appears at the top</param>
        /// <param name="isRename">a new file: its name is opened for editing</param>
        /// <param name="isEmptyAllowed">an empty file is uploaded too (a new, blank presentation)</param>
        public void UploadFileInit(string path, FileInfo info, bool isCurrentFolder, CloudFileModel parentModel, bool isRename, bool isEmptyAllowed)
        {
            if (!info.Exists || (info.Length == 0 && !isEmptyAllowed))
            {
                log.Info("UploadFileInit: 空文件不上传 " + path);
                return;
            }
            CloudFileModel model = new CloudFileModel
            {
                Name = info.Name,
                ParentId = parentModel.Id,
                ParentModel = parentModel,
                Md5 = FileUtil.GetFileMD5(path),
                FileSize = info.Length,
                LastModifiedDate = BasicUtil.ConvertDateTimeToLong(DateTime.Now),
                HasSync = HasSync.UpLoad,
                IsUpload = true,
            };
            RunOnUI(() =>
            {
                CloudGlobal.Instance.UploadListModels.Add(model);
                CloudGlobal.Instance.AllModels.Insert(0, model);
                (DataContext as CloudFileModels).UploadCount++;
                if (isCurrentFolder)
                {
                    CloudGlobal.Instance.CloudFileModels.Insert(0, model);
                    ShowFileType(cbxFileType.SelectedIndex);
                    gridTool.Visibility = Visibility.Visible;
                    gridEmpty.Visibility = Visibility.Collapsed;
                    gridMain.Visibility = Visibility.Visible;
                }
                model.BshowUpdateTitle = isRename;
                return true;
            });
            autoreflesh.Set();
        }

        /// <summary>
        /// Takes the first queued upload (see RefleshThread) and sends a copy of it, so the file
        /// stays free to open and edit meanwhile; the end is reported by UploadSuccessEventData.
        /// </summary>
        private void UploadFile()
        {
            CloudFileModel model = CloudGlobal.Instance.UploadListModels.ToList().FirstOrDefault(u => u.HasSync == HasSync.UpLoad);
            if (model == null)
            {
                return;
            }
            model.HasSync = HasSync.UpLoading;
            lock (FilesUpLoading)
            {
                FilesUpLoading.Add(model);
            }
            string temp = Path.Combine(FileUtil.GetDefTempPath("Zenvelin"), Guid.NewGuid().ToString("N") + Path.GetExtension(model.Name));
            Task.Run(async () =>
            {
                ResultBase<CloudFileModel> result;
                if (!File.Exists(model.ActualPath))
                {
                    // the file is gone: nothing to send, now or later
                    result = new ResultBase<CloudFileModel> { Code = 2000, Message = "文件不存在" };
                }
                else
                {
                    try
                    {
                        FileUtil.CopyFile(model.ActualPath, temp, true);
                        result = await CloudDiskWebInterfaces.Main.UploadFile(model, temp);
                    }
                    catch (Exception ex)
                    {
                        log.Error("UploadFile " + model.ActualPath, ex);
                        result = new ResultBase<CloudFileModel> { Message = ex.Message };
                    }
                    if (!result.Success)
                    {
                        // tried again after a pause, not at once
                        await Task.Delay(3000);
                    }
                }
                EventBus.GetInstance().AsycTriggerAction(new UploadSuccessEventData(result, model, temp));
            });
        }

        /// <summary>
        /// The end of an upload: the file gets its server id and address and is recorded locally;
        /// a failed one is queued again (a missing file is dropped), and one deleted meanwhile is
        /// deleted on the server too.
        /// </summary>
        public void UploadSuccessEvent(object sender, IEventData eventData)
        {
            UploadSuccessEventData data = eventData as UploadSuccessEventData;
            CloudFileModel model = data?.FileModel;
            if (model == null)
            {
                return;
            }
            try
            {
                FileUtil.DeleteFile(data.FileTempPath);
                ResultBase<CloudFileModel> result = data.Result;
                if (model.HasSync == HasSync.Delete)
                {
                    CloudGlobal.Instance.UploadListModels.Remove(model);
                    if (result.Success && result.Content != null)
                    {
                        CloudDiskWebInterfaces.Main.UserFileDelete(new List<long> { result.Content.Id });
                    }
                    return;
                }
                if (!result.Success || result.Content == null)
                {
                    log.Error("上传文件失败：" + model.Name + " " + result.Code + result.Message);
                    if (result.Code == 2000)
                    {
                        model.HasSync = HasSync.Delete;
                        CloudGlobal.Instance.UploadListModels.Remove(model);
                        CloudGlobal.Instance.AllModels.Remove(model);
                        CloudGlobal.Instance.CloudFileModels.Remove(model);
                        (DataContext as CloudFileModels).UploadCount--;
                    }
                    else
                    {
                        model.HasSync = HasSync.UpLoad;
                    }
                    return;
                }
                bool isRenamed = model.HasSync == HasSync.LocalRename;
                model.Id = result.Content.Id;
                model.FileAddress = result.Content.FileAddress;
                model.ThumbnailAdress = result.Content.ThumbnailAdress;
                model.LastModifiedDate = result.Content.LastModifiedDate;
                model.UploadId = "";
                model.IsUpload = false;
                model.HasSync = HasSync.Normal;
                CloudGlobal.Instance.UploadListModels.Remove(model);
                (DataContext as CloudFileModels).UploadSuccessCount++;
                CloudGlobal.Bll.Delete(model.ActualPath);
                CloudGlobal.Bll.Add(model.ToSqlitModel());
                Constants.IsCloudEmpty = false;
                if (isRenamed)
                {
                    // renamed while it was sent: the server still has the old name
                    CloudDiskWebInterfaces.Main.UserFileRename(model.Id, model.Name);
                }
                if (!model.IsThumbnail)
                {
                    TryToCreatLocalThumb(model, model.ActualPath);
                }
                log.Info("上传文件成功：" + model.Name);
            }
            catch (Exception ex)
            {
                log.Error("UploadSuccessEvent", ex);
            }
            finally
            {
                lock (FilesUpLoading)
                {
                    FilesUpLoading.Remove(model);
                    // one renamed while it waited for a free slot (LocalRename, see TxtName_LostFocus)
                    // is queued again, to be sent under its new name
                    CloudGlobal.Instance.UploadListModels.Where(u => u.HasSync == HasSync.LocalRename && !FilesUpLoading.Contains(u)).ToList().ForEach(u => u.HasSync = HasSync.UpLoad);
                }
                autoreflesh.Set();
            }
        }

        /// <summary>
        /// PowerPoint saved a presentation to the cloud (its path in EventParams): a file of the
        /// cloud is uploaded again when it changed, any other is uploaded into the root.
        /// </summary>
        public void UploadPPTSaveToCloud(object sender, IEventData eventData)
        {
            string path = (eventData as ModuleEventData)?.EventParams;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                log.Info("UploadPPTSaveToCloud: 文件不存在 " + path);
                return;
            }
            if (CloudGlobal.Instance.AllModels.Any(f => string.Equals(f.ActualPath, path, StringComparison.OrdinalIgnoreCase)))
            {
                File_OnChanged(this, new FileSystemEventArgs(WatcherChangeTypes.Changed, Path.GetDirectoryName(path), Path.GetFileName(path)));
                return;
            }
            UploadInit(new[] { path }, true, breadPath.SelectedIndex == 0, CrumbPaths.FirstOrDefault()?.BindingData as CloudFileModel);
        }

        /// <summary>
        /// A new folder in parentModel (the root when null), made on disk and shown at once; its
        /// server id comes from CreateDir.
        /// </summary>
        /// <param name="isRename">its name is opened for editing</param>
        /// <param name="isCurrentFolder">parentModel is the folder on show</param>
        public CloudFileModel CreateDirInit(string name, bool isRename, bool isCurrentFolder, CloudFileModel parentModel)
        {
            parentModel = parentModel ?? RunOnUI(() => CrumbPaths.FirstOrDefault()?.BindingData as CloudFileModel);
            CloudFileModel model = new CloudFileModel
            {
                Name = name,
                IsDir = true,
                ParentId = parentModel.Id,
                ParentModel = parentModel,
                HasSync = HasSync.Normal,
                LastModifiedDate = BasicUtil.ConvertDateTimeToLong(DateTime.Now),
            };
            FileUtil.CreateDirectory(model.ActualPath);
            RunOnUI(() =>
            {
                CloudGlobal.Instance.AllModels.Insert(0, model);
                if (isCurrentFolder)
                {
                    CloudGlobal.Instance.CloudFileModels.Insert(0, model);
                    ShowFileType(cbxFileType.SelectedIndex);
                    gridEmpty.Visibility = Visibility.Collapsed;
                    gridMain.Visibility = Visibility.Visible;
                }
                model.BshowUpdateTitle = isRename;
                return true;
            });
            return model;
        }

        /// <summary>
        /// Makes the folder on the server (waiting for the answer) and returns its id; on failure
        /// the folder leaves the lists, the user is told, and 0 is returned.
        /// </summary>
        public long CreateDir(CloudFileModel model, string name)
        {
            ResultBase<CloudFileModel> result = CloudDiskWebInterfaces.Main.CreateDir(name, model.ParentModel != null ? model.ParentModel.Id : model.ParentId).Result;
            if (result.Success && result.Content != null)
            {
                model.Id = result.Content.Id;
                model.LastModifiedDate = result.Content.LastModifiedDate;
                CloudGlobal.Bll.Add(model.ToSqlitModel());
                Constants.IsCloudEmpty = false;
                return model.Id;
            }
            log.Error("CreateDir " + name + ":" + result.Code + result.Message);
            RunOnUI(() =>
            {
                CloudGlobal.Instance.AllModels.Remove(model);
                CloudGlobal.Instance.CloudFileModels.Remove(model);
                TipWindow.Show(result.Message, this);
                return true;
            });
            return 0;
        }

        private T RunOnUI<T>(Func<T> action)
        {
            return Dispatcher.CheckAccess() ? action() : Dispatcher.Invoke(action);
        }
    }
}
