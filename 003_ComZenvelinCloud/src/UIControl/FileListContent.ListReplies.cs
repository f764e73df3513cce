/*
 * Handles the completion callbacks for listing a cloud folder and for moving several items,
 * applying each result to the shared list in CloudGlobal.Instance.CloudFileModels on the UI
 * dispatcher. GetListEnd drops a listing whose folder is no longer selected. It merges the rest in
 * order: pending uploads first, then the server's entries, then in-flight downloads swapped in,
 * and finally it prunes entries that are out of place. UpdateLoaclData then reconciles every
 * listed model with its SQLite row. It follows renames and moves on disk, sets HasSync, and
 * appends stale files to downLoadFiles. MoveUpdateDir moves or merges a folder tree, and
 * MulitMoveToEnd applies a server-confirmed move to local files and models.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Dot;
using Com.Zenvelin.MyMessage;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.SQLite.Bll;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;
using Com.Zenvelin.Extensions;
using log4net;
using Path = System.IO.Path;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    ///     FileListContent.xaml 的交互逻辑
    /// </summary>
    public partial class FileListContent : UserControl
    {
        #region 下载列表信息

        /// <summary>
        /// Continuation of the listing task; status is an object[] whose [0] is the requested
        /// folder id, compared with the selected breadcrumb, and whose [1] is the parent
        /// CloudFileModel handed to UpdateLoaclData.
        /// </summary>
        private void GetListEnd(Task<ResultBase<CloudFileCollection>> obj, object status)
        {
            log.Debug("Cloud GetListEnd Begin");
            // Notifies bindings of the CloudFileModels property; this happens before the list is
            // changed below.
            CloudGlobal.Instance.SetPropretyChanged(CloudGlobal.Instance, "CloudFileModels");
            // Installs a dispatcher context on the calling thread so that the Post below queues
            // the whole merge onto the UI thread, where the shared list and the controls are
            // touched.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
            SynchronizationContext.Current.Post(pl =>
            {
                var resultBase = obj.Result;
                // A listing for a folder other than the selected breadcrumb is discarded; because
                // this check sits outside the try, a discarded result also skips the finally that
                // closes the waiting box.
                if ((CrumbPaths[breadPath.SelectedIndex].BindingData as CloudFileModel).Id.ToString() != ((object[])status)[0].ToString())
                    return;
                try
                {
                    if (resultBase.Success)
                    {
                        // With search text present no merge happens; only the type filter view is
                        // refreshed, and the finally still closes the waiting box.
                        if (txtSearch != null && !string.IsNullOrEmpty(txtSearch.Text)) //当进行搜索时，不会保留目录
                        {
                            ShowFileType(cbxFileType.SelectedIndex);
                            return;
                        }
                        gridTool.Visibility = Visibility.Visible;
                        gridEmpty.Visibility = Visibility.Collapsed;
                        gridMain.Visibility = Visibility.Visible;
                        // Breadcrumb index 1 returns after showing the grids, so neither the merge
                        // nor the empty-state check at the end runs for it.
                        if (breadPath.SelectedIndex == 1) return;
                        var parentId = (CrumbPaths[breadPath.SelectedIndex].BindingData as CloudFileModel).Id;
                        var upLoadCount = CloudGlobal.Instance.UploadListModels.Count();
                        int upCounts = 0;
                        // Uploads in this folder whose state is neither Normal nor Delete are
                        // pulled to the front; each is inserted at 0, so the last match in
                        // UploadListModels ends up first, and upCounts records how many lead the
                        // list.
                        for (int i = 0; i < upLoadCount; i++)
                        {
                            if (CloudGlobal.Instance.UploadListModels[i].ParentId == parentId
                                && CloudGlobal.Instance.UploadListModels[i].HasSync != HasSync.Normal
                                && CloudGlobal.Instance.UploadListModels[i].HasSync != HasSync.Delete)
                            {
                                //目录已同步情况下，保证在上传文件在前端第一个位置
                                CloudGlobal.Instance.CloudFileModels.Remove(CloudGlobal.Instance.UploadListModels[i]);
                                CloudGlobal.Instance.CloudFileModels.Insert(0, CloudGlobal.Instance.UploadListModels[i]);
                                CloudGlobal.Instance.UploadListModels[i].LastModifiedDate = BasicUtil.ConvertDateTimeToLong(DateTime.Now);
                                upCounts++;
                            }
                        }

                        // Server entries are placed after the leading uploads; index grows for
                        // every server entry, even updated or skipped ones, so with 2 uploads the
                        // server's third entry goes in at position 4.
                        int index = upCounts;
                        resultBase.Content.ToList().ForEach(r =>
                        {
                            // An entry already in the list is updated in place by Id, keeping the
                            // same object that the view is bound to.
                            var client = CloudGlobal.Instance.CloudFileModels.FirstOrDefault(g => g.Id == r.Id);
                            if (client != null)
                            {
                                client.Name = r.Name;
                                client.ParentId = r.ParentId;
                                client.LastModifiedDate = r.LastModifiedDate;
                                // While an upload is pending or running, the local Md5 is kept
                                // instead of being replaced by the server's.
                                if (client.HasSync != HasSync.UpLoad && client.HasSync != HasSync.UpLoading)
                                {
                                    client.Md5 = r.Md5;
                                }
                                client.FileAddress = r.FileAddress;
                                client.ThumbnailAdress = r.ThumbnailAdress;
                                client.FileSize = r.FileSize;
                            }
                            else
                            {
                                // A new server entry is added only if no non-Normal upload with
                                // the same name sits in this folder and its Id is not in
                                // deleteFiles, so it does not duplicate those items.
                                if (!CloudGlobal.Instance.UploadListModels.Exists(ist => ist.Name == r.Name && ist.ParentId == parentId && ist.HasSync != HasSync.Normal)
                                    && !deleteFiles.Exists(x => x.Id == r.Id))
                                {
                                    "CloudGlobal.Instance.CloudFileModels.Insert 3".WriteToConsoleLine();
                                    CloudGlobal.Instance.CloudFileModels.Insert(index, r);
                                }
                            }
                            index++;
                        });

                        // downLoadFiles is locked while iterated because UpdateLoaclData appends
                        // to the same list.
                        lock (downLoadFiles)
                        {
                            downLoadFiles.ForEach(umodel =>
                            {
                                // A download model for this folder replaces the list entry with
                                // the same Id at the same position, so the view shows the instance
                                // that tracks the download.
                                var model = CloudGlobal.
                                    Instance.CloudFileModels.Find(f => f.Id == umodel.Id && umodel.ParentId == parentId);
                                if (model != null)
                                {
                                    int index2 = CloudGlobal.Instance.CloudFileModels.IndexOf(model);
                                    CloudGlobal.Instance.CloudFileModels.Remove(model);
                                    CloudGlobal.Instance.CloudFileModels.Insert(index2, umodel);
                                    "CloudGlobal.Instance.CloudFileModels.Insert 4".WriteToConsoleLine();
                                }
                            });
                        }
                        log.Debug("Cloud lock downLoadFiles End");

                        var cloudFileModel = ((object[])status)[1] as CloudFileModel;
                        BasicUtil.SetThreads(DownLoadThumbnailImg, CloudGlobal.Instance.CloudFileModels);
                        // Iterates over a copy because entries are removed from the live list
                        // inside the loop.
                        List<CloudFileModel> newCloudFileModels = new List<CloudFileModel>(CloudGlobal.Instance.CloudFileModels);
                        newCloudFileModels.ForEach(f =>
                        {
                            if (f.ParentId != parentId)
                            {
                                CloudGlobal.Instance.CloudFileModels.Remove(f);
                            }
                            // Only settled entries (Normal or the default state) that are absent
                            // from the server result are removed; uploads and downloads in
                            // progress stay even if the server does not list them yet.
                            if (f.HasSync == HasSync.Normal
                               || f.HasSync == default(HasSync))
                            {
                                if (resultBase.Content.Find(x => x.Id == f.Id) == null)
                                {
                                    CloudGlobal.Instance.CloudFileModels.Remove(f);
                                }
                            }
                        });
                        // Local reconciliation runs on the pruned list, and only then are the type
                        // filter and the selection checkbox state refreshed.
                        UpdateLoaclData(cloudFileModel);
                        ShowFileType(this.cbxFileType.SelectedIndex);
                        CbSelectFile_Checked(null, null);
                    }
                    else
                    {
                        // Code 1601 ends silently, 2401 stops the timer through UnInitTimer, and
                        // 1504 moves up the breadcrumb; any other failure shows a tip for 3 and
                        // logs.
                        if (resultBase.Code == 1601L)
                        {
                            return;
                        }

                        if (resultBase.Code == 2401L)
                        {
                            UnInitTimer();
                            return;
                        }

                        if (resultBase.Code == 1504L)
                        {
                            log.Debug("GetListEnd：目录不存在，返回上一层级");
                            // The flag is set before SelectedIndex changes so it is already set
                            // when the selection change is handled.
                            isLastbreadPath = true;
                            // An invalid index or index 2 falls back to 0; any other index steps
                            // up one level.
                            if (breadPath.SelectedIndex < 0 || breadPath.SelectedIndex == 2)
                            {
                                breadPath.SelectedIndex = 0;
                            }
                            else
                            {
                                breadPath.SelectedIndex--;
                            }
                            return;
                        }
                        else
                        {
                            TipWindow.Show(resultBase.Message, this, 3, true, 0, 0);
                            log.Error("GetListEnd:" + resultBase.Message);
                            return;
                        }
                    }
                    // Reached only on the success path without an early return; an empty list
                    // shows the empty grid, and the toolbar is hidden only when the requested
                    // folder id is "0".
                    if (CloudGlobal.Instance.CloudFileModels.Count <= 0)
                    {
                        gridTool.Visibility = ((object[])status)[0].ToString() == "0" ? Visibility.Collapsed : Visibility.Visible;
                        gridEmpty.Visibility = Visibility.Visible;
                        gridMain.Visibility = Visibility.Collapsed;
                    }
                }
                catch (Exception ex)
                {
                    log.Error("FileListContent_GetListEnd:" + ex);
                }
                finally
                {
                    // Runs on every exit from the try, including its early returns, so the waiting
                    // box is closed for each handled result.
                    WaitingBox.CloseMsg(false);
                    log.Debug("Cloud GetListEnd End");
                }
            }, null);
        }

        /// <summary>
        /// For each listed model except Id 0 and uploads, finds its SQLite row by Id, follows a
        /// path change on disk, sets HasSync and saves the row; any exception stops the remaining
        /// models.
        /// </summary>
        private void UpdateLoaclData(CloudFileModel parentModel)
        {
            try
            {
                log.Debug("Cloud UpdateLoaclData Begin");
                foreach (var model in CloudGlobal.Instance.CloudFileModels)
                {

                    if (model.Id == 0 || model.HasSync == HasSync.UpLoad || model.HasSync == HasSync.UpLoading) continue;
                    model.ParentModel = parentModel;
                    // A model with no stored row is added; a folder is marked Normal first, and
                    // the row is read back to take the LocalId assigned by the store.
                    SQLite.Model.CloudFileModel sqlModel = CloudGlobal.Bll.Find("Id", model.Id); //避免开机云端列表为空，暴力删除
                    if (sqlModel == null)
                    {
                        if (model.IsDir)
                        {
                            model.HasSync = HasSync.Normal;
                        }
                        CloudGlobal.Bll.Add(model.ToSqlitModel());
                        model.LocalId = CloudGlobal.Bll.Find("Id", model.Id).LocalId;
                        continue;
                    }
                    model.LocalId = sqlModel.LocalId;
                    // A differing ActualPath means the item was renamed or moved on the server, so
                    // the local copy is moved to match before the state checks below.
                    if (model.ActualPath != sqlModel.ActualPath)
                    {
                        string oldFilePath = sqlModel.ActualPath;
                        log.Info($"云端文件重命名/移动：{model.ActualPath}, 本地文件名：{sqlModel.ActualPath}");
                        if (sqlModel.IsDir && Directory.Exists(oldFilePath))
                        {
                            // The old folder is moved or merged into the new path, and then the
                            // old path is deleted.
                            MoveUpdateDir(oldFilePath, model.ActualPath);
                            FileUtil.DelectDir(oldFilePath, false);
                            foreach (var upmodel in CloudGlobal.Instance.UploadListModels.Where(u => u.HasSync == HasSync.UpLoad || u.HasSync == HasSync.UpLoading))
                            {
                                // In-flight uploads whose direct folder was the old path are
                                // re-parented to this model.
                                if (Path.GetDirectoryName(upmodel.ActualPath).Equals(oldFilePath))
                                    upmodel.ParentModel = model;
                            }

                            // Stored paths that are the old folder path or lie under it are
                            // rewritten, so descendants follow the folder in the database as well.
                            CloudGlobal.Bll.All().Where(a => a.ActualPath == oldFilePath || a.ActualPath.StartsWith(oldFilePath + "\\")).ToList().ForEach(f =>
                            {
                                f.ActualPath = model.ActualPath + f.ActualPath.Substring(oldFilePath.Length);
                                CloudGlobal.Bll.UpdateActualPath(f.Id, f.ActualPath);
                            });
                        }
                        else if (model.Md5 == sqlModel.Md5 && File.Exists(oldFilePath) && !File.Exists(model.ActualPath)
                                      && model.HasSync != HasSync.DownLoad && model.HasSync != HasSync.DownLoading)
                        {
                            // A file is moved only when its content hash is unchanged, the old
                            // file exists, nothing occupies the new path and no download is
                            // pending; File.Move does not create folders, so the target folder is
                            // made first.
                            FileUtil.CreateDirectory(Path.GetDirectoryName(model.ActualPath));
                            File.Move(oldFilePath, model.ActualPath);
                        }
                    }

                    // Changed content deletes the local copy at the stored path and queues the
                    // model for download; the checks below then skip it because its state is
                    // DownLoad.
                    if (model.Md5 != sqlModel.Md5)
                    {
                        FileUtil.DeleteFile(sqlModel.ActualPath, true);
                        model.HasSync = HasSync.DownLoad;
                        downLoadFiles.Add(model);
                    }
                    if (File.Exists(model.ActualPath) && model.HasSync != HasSync.DownLoad && model.HasSync != HasSync.DownLoading)
                    {
                        FileInfo fileInfo = new FileInfo(model.ActualPath);
                        // True only for an empty local file whose expected size is not zero: a
                        // 0-byte file with FileSize 1024 is re-downloaded, while one with FileSize
                        // 0 is kept.
                        if (fileInfo.Length <= 0 && fileInfo.Length != model.FileSize)
                        {
                            FileUtil.DeleteFile(sqlModel.ActualPath, true);
                            model.HasSync = HasSync.DownLoad;
                            downLoadFiles.Add(model);
                        }
                    }

                    if (model.IsDir)
                    {
                        model.HasSync = HasSync.Normal;
                    }

                    // A present file with a matching hash becomes Normal, a missing file becomes
                    // Cloud, and DownLoad or DownLoading set above is left unchanged by both
                    // checks.
                    if (File.Exists(model.ActualPath) && model.Md5 == sqlModel.Md5 &&
                        model.HasSync != HasSync.DownLoad
                        && model.HasSync != HasSync.DownLoading)
                    {
                        model.HasSync = HasSync.Normal;
                    }

                    if (!File.Exists(model.ActualPath) && model.HasSync != HasSync.DownLoad
                        && model.HasSync != HasSync.DownLoading)
                    {
                        model.HasSync = HasSync.Cloud;
                    }

                    // The final state and path are written back to the row found by Id.
                    CloudGlobal.Bll.UpdateById(model.ToSqlitModel());
                }
                log.Debug("Cloud UpdateLoaclData End");
            }
            catch (Exception ex)
            {
                log.Error("UpdateLoaclData: " + ex);
            }
        }

        /// <summary>
        /// 移动或者合并文件夹
        /// </summary>
        /// <param name="dirPath"></param>
        /// <param name="newDirPath"></param>
        private void MoveUpdateDir(string dirPath, string newDirPath)
        {
            // A missing target is handled by one Directory.Move; otherwise the source is merged
            // into the existing target.
            if (!Directory.Exists(newDirPath))
            {
                Directory.Move(dirPath, newDirPath);
                return;
            }

            //获取原文件下文件所有文件
            var files = new List<string>(Directory.GetFiles(dirPath));
            // Same-named files in the target are deleted first, so the source wins: merging A into
            // B where B\x.txt exists replaces it with A\x.txt.
            files.ForEach(c =>
            {
                string destFile = Path.Combine(newDirPath, Path.GetFileName(c));
                if (File.Exists(destFile))
                {
                    File.Delete(destFile);
                }
                File.Move(c, destFile);
            });

            //获取原文件下所有文件夹
            var dirs = new List<string>(Directory.GetDirectories(dirPath));
            // Each subfolder recurses, being moved whole if absent in the target or merged if
            // present; emptied source folders remain, and callers delete the source afterwards.
            dirs.ForEach(c =>
            {
                string destDir = Path.Combine(newDirPath, Path.GetFileName(c));
                MoveUpdateDir(c, destDir);
            });
        }

        /// <summary>
        /// Hides the drag-selection rectangle and zeroes its size, start point and first-press flag
        /// for the next selection.
        /// </summary>
        private void ResetRect()
        {
            this.rectSelect.Visibility = Visibility.Collapsed;
            isFirstDown = true;
            rectSelect.Height = 0;
            rectSelect.Width = 0;
            startPos = new Point();
        }

        /// <summary>
        /// Continuation of a multi-move request; status[0] is the list of moved models and
        /// status[1] the target folder, and the result is applied on the UI dispatcher as in
        /// GetListEnd.
        /// </summary>
        private void MulitMoveToEnd(Task<ResultBase<string>> obj, object status)
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
            SynchronizationContext.Current.Post(pl =>
            {
                var resultBase = obj.Result;
                var moveParentModel = ((object[])status)[1] as CloudFileModel;
                var movefiles = ((object[])status)[0] as List<CloudFileModel>;
                if (resultBase.Success)
                {
                    try
                    {
                        movefiles.ForEach(f =>
                        {
                            // Moved items leave the shown list before any local work, since they
                            // now belong to the target folder.
                            CloudGlobal.Instance.CloudFileModels.Remove(f);
                            string newName = f.Name;
                            // On a name clash among the target's children, DataLayer.GetName
                            // derives a free name from those siblings; for a file the base name is
                            // passed and the extension appended again.
                            if (CloudGlobal.Instance.AllModels.ToList().Exists(e => e.Name == f.Name && e.ParentId == moveParentModel.Id))
                            {
                                var canCreateCounsumeds = CloudGlobal.Instance.AllModels.ToList().Where(w => w.ParentId == moveParentModel.Id).ToList();
                                if (f.IsDir)
                                {
                                    newName = DataLayer.GetName(f.Name, Path.GetExtension(f.Name),
                                        canCreateCounsumeds, 2, true, "");
                                }
                                else
                                {
                                    newName = DataLayer.GetName(Path.GetFileNameWithoutExtension(f.Name),
                                        Path.GetExtension(f.Name), canCreateCounsumeds, 2, false, "") + Path.GetExtension(f.Name);
                                }
                            }

                            // The new local path is the target folder's path joined with the
                            // possibly renamed name.
                            var newPath = moveParentModel.ActualPath + "\\" + newName;

                            // Local moves and model updates apply only when the item's path
                            // differs from the target folder's path.
                            if (f.ActualPath != moveParentModel.ActualPath)
                            {
                                if (!Directory.Exists(moveParentModel.ActualPath))
                                {
                                    FileUtil.CreateDirectory(moveParentModel.ActualPath);
                                }
                                // A folder is moved when no folder exists at the new path, and
                                // merged into it otherwise. The source folder is removed in both cases.
                                if (f.IsDir && Directory.Exists(f.ActualPath))
                                {
                                    // Whether moved or merged, the source folder is deleted
                                    // afterwards.
                                    var dir = new DirectoryInfo(f.ActualPath + "\\");//文件移动前
                                    if (!Directory.Exists(newPath))
                                    {
                                        dir.MoveTo(newPath);
                                    }
                                    else
                                    {
                                        MoveUpdateDir(f.ActualPath, newPath);
                                    }
                                    FileUtil.DelectDir(f.ActualPath, true);
                                }
                                else if (File.Exists(f.ActualPath) && f.HasSync != HasSync.DownLoad)
                                {
                                    // A file is moved only if it exists locally and is not waiting
                                    // for download.
                                    FileUtil.MoveFile(f.ActualPath, newPath);
                                }
                                // Parent, name and time are updated on the model and on its
                                // AllModels counterpart so both lists agree.
                                f.ParentId = moveParentModel.Id;
                                f.ParentModel = moveParentModel;
                                f.Name = newName;
                                f.LastModifiedDate = BasicUtil.ConvertDateTimeToLong(DateTime.Now);
                                var client = CloudGlobal.Instance.AllModels.Find(a => a.Id == f.Id);
                                if (client != null)
                                {
                                    client.ParentId = moveParentModel.Id;
                                    client.ParentModel = moveParentModel;
                                    client.Name = f.Name;
                                    client.LastModifiedDate = f.LastModifiedDate;
                                }
                            }
                        });

                        // Refreshes the view and the selection checkbox state once every item has
                        // been handled.
                        ReflesUI();
                        CbSelectFile_Checked(null, null);
                    }
                    catch (Exception ex)
                    {
                        // Any exception while moving ends the loop and shows a file-in-use
                        // message; items already moved stay moved.
                        log.Error("FileListCOntentDrop_MulitMoveToEnd: " + ex);
                        MateMessageBox.Show(new MsgInfo()
                        {
                            FirstMsg = SR.GetString("文件正在使用，请关闭该文件并重试。"),
                            Owner = Window.GetWindow(this),
                            BtnType = MessageBoxButton.OK,
                            BIcon = MessageBoxImage.None,
                            OkContent = "我知道了"
                        });
                    }
                }
                else
                {
                    // On server failure only its message is shown, and no local file or model is
                    // changed.
                    MateMessageBox.Show(resultBase.Message, "", MessageBoxButton.OK);
                }
            }, null);

        }
        #endregion
    }
}
