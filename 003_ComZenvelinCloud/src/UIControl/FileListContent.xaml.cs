/*
 * Handles deleting cloud files and downloading them, optionally copying them to a chosen local
 * folder, for the file-list control. A delete request's continuation is marshalled to the UI
 * dispatcher, which removes the entries from the delete list, the in-memory models and the SQLite
 * store. Local copies are hidden rather than removed, and folders are cleared recursively. For
 * downloads, DownloadContent seeds the shared downLoadFiles queue and expands folders through the
 * asynchronous DownLoadFlord / GetDownLoadFlordListEnd pair, which recurses per subfolder. A
 * background loop in RefleshDownloadThread drains the queue through DownloadFile, pausing while
 * more than two files sit in FilesDownloading.
 */
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Cloud.WebInteraction;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MyMessage;
using Com.Zenvelin.SQLite.Bll;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;
using RG.WPF.Toolkit.MouseHook;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Path = System.IO.Path;
using UserControl = System.Windows.Controls.UserControl;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// FileListContent.xaml 的交互逻辑
    /// </summary>
    public partial class FileListContent : UserControl
    {
        #region Private变量

        List<ViewModels.CloudFileModel> filesUpLoading = null;
        private DragDropAdorner adorner;
        private AdornerLayer _mAdornerLayer;
        private MouseHook mh;
        private WatchPasteLogManager watchManager;
        private bool isDownOnFiles = false;
        TouchPoint touchPoint;
        CloudFileModel selFile = null;
        int lastIndex; //记录点击的列表
        private static System.Windows.Point startPos;
        double distance = 0;
        Point bgnPoint;

        List<CloudFileModel> copyModel = new List<CloudFileModel>();
        public long? LastCheckTime = null;

        public System.Timers.Timer TimerData;

        bool isLastbreadPath = false;
        TextBox txtSearch = null;
        MyFileListControl parentControl = null;
        private bool isDownEdit = false;
        private string operaId = string.Empty;
        private bool isFileMouseDownHandleSelect = false;

        public Thread DownLoadFileThread;
        private Window parentWindow = null;
        #endregion
        #region 方法

        /// <summary>
        /// Continuation of a delete request; deleteListModel is the list of models that was sent.
        /// Because obj has already completed, reading obj.Result does not block. On success the
        /// models are removed from deleteFiles and cleaned up locally, and the file-type filter is
        /// reapplied. On failure only the server message is shown.
        /// </summary>
        private void DeleteFileEnd(Task<ResultBase<string>> obj, object deleteListModel)
        {
            // Installs a dispatcher context on the continuation's pool thread so the posted body
            // runs on the UI thread, where deleteFiles, the combo box and the grids may be
            // touched.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
            SynchronizationContext.Current.Post(pl =>
            {
                ResultBase<string> responseResult = obj.Result;
                List<CloudFileModel> deleteList = deleteListModel as List<CloudFileModel>;
                if (responseResult.Success)
                {
                    deleteList.ForEach(f =>
                    {
                        // Matching is by Id, so an entry is removed even when deleteFiles holds a
                        // different instance from the one in deleteList.
                        var item = this.deleteFiles.FirstOrDefault(x => x.Id == f.Id);
                        if (item != null)
                        {
                            this.deleteFiles.Remove(item);
                        }
                    });
                    DeleteLocalFile(deleteList);
                    ShowFileType(cbxFileType.SelectedIndex);
                    // Once no model is left anywhere, the global empty flag is raised; it is never
                    // cleared here.
                    if (CloudGlobal.Instance.AllModels.Count == 0)
                    {
                        Constants.IsCloudEmpty = true;
                    }
                }
                else
                {
                    MateMessageBox.Show(responseResult.Message, "", MessageBoxButton.OK);
                }
            }, null);
        }

        /// <summary>
        /// Each file is marked Delete, dropped from the download queue, deleted from SQLite and
        /// AllModels, and hidden on disk, and folders cascade to their children. The inner try lets
        /// one failing file not stop the rest, and the finally updates the view state even if the
        /// loop throws.
        /// </summary>
        private void DeleteLocalFile(List<CloudFileModel> files)
        {
            try
            {
                foreach (var file in files)
                {
                    try
                    {
                        // DownloadFile selects only DownLoad entries, so a file marked Delete is
                        // not picked up again by a running download loop.
                        file.HasSync = HasSync.Delete;
                        if (this.downLoadFiles.Contains(file))
                        {
                            this.downLoadFiles.Remove(file);
                        }
                        CloudGlobal.Bll.Delete(file.Id);
                        // If the Id is not in AllModels, Find returns null and Remove(null) just
                        // returns false, leaving the list unchanged.
                        CloudGlobal.Instance.AllModels.Remove(CloudGlobal.Instance.AllModels.Find(f => f.Id == file.Id));
                        if (!file.IsDir && File.Exists(file.ActualPath))
                        {
                            FileInfo localFile = new FileInfo(file.ActualPath);
                            // Assigning Attributes replaces every existing attribute with Hidden
                            // alone; the file's data stays on disk.
                            localFile.Attributes = FileAttributes.Hidden;
                        }
                        if (file.IsDir && Directory.Exists(file.ActualPath))
                        {
                            DirectoryInfo FolderInfo = new DirectoryInfo(file.ActualPath);
                            FolderInfo.Attributes = FileAttributes.Hidden;
                        }

                        if (file.IsDir)
                        {
                            // DeleteChild clears descendants from memory and cancels their pending
                            // uploads and downloads. DeleteChildData clears their SQLite rows by
                            // ParentId.
                            DeleteChild(file);
                            DeleteChildData(file.ToSqlitModel());
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("DeleteFileEnd_for: ", ex);
                    }
                }
                // While a search is active, the result label is recounted from the visible models
                // left after the removal.
                if (!string.IsNullOrEmpty(this.txtSearch.Text))
                {
                    this.tbSearch.Text = CloudGlobal.Instance.CloudFileModels.Where(w => w.IsVisibility).Count().ToString() + "个结果";
                }
            }
            catch (Exception ex)
            {
                log.Error("DeleteFileEnd: ", ex);
            }
            finally
            {
                // Runs the selection checkbox handler with null sender and arguments so it is
                // re-evaluated against the reduced list.
                this.CbSelectFile_Checked(null, null);
                // When the current view is empty, the empty panel replaces the main grid. The
                // toolbar is hidden only at the root, when the breadcrumb has at most one item, so
                // it stays available inside an empty subfolder.
                if (CloudGlobal.Instance.CloudFileModels.Count <= 0)
                {
                    gridEmpty.Visibility = Visibility.Visible;
                    if (breadPath.Items.Count <= 1)
                    {
                        gridTool.Visibility = Visibility.Collapsed;
                    }
                    gridMain.Visibility = Visibility.Collapsed;

                }
                // DeleteChild can lower UploadCount below UploadSuccessCount. For example, with 5
                // successful of 6 and one pending child removed, the counts become 5 of 5 and both
                // reset to 0.
                if ((this.DataContext as CloudFileModels).UploadSuccessCount >= (this.DataContext as CloudFileModels).UploadCount)
                {
                    (this.DataContext as CloudFileModels).UploadSuccessCount = 0;
                    (this.DataContext as CloudFileModels).UploadCount = 0;
                }
            }
        }


        /// <summary>
        /// Walks AllModels recursively for entries whose parent matches both the Id and the
        /// ActualPath of m. ToList takes a snapshot because the body removes items from AllModels,
        /// and removing from a list while enumerating it would throw. A subfolder is removed and
        /// then recursed into; its children still reference it as ParentModel, so the recursion
        /// finds them.
        /// </summary>
        private void DeleteChild(CloudFileModel m)
        {
            CloudGlobal.Instance.AllModels.Where(a => a.ParentModel != null
               && a.ParentModel.Id == m.Id && a.ParentModel.ActualPath.Equals(m.ActualPath)).ToList().ForEach(u =>
               {
                   if (u.IsDir)
                   {
                       CloudGlobal.Instance.AllModels.Remove(u);
                       DeleteChild(u);
                   }
                   else
                   {
                       // For a child with a pending upload, its local file is deleted unless it is
                       // already marked Delete. It is then marked Delete, taken out of the upload
                       // list, and UploadCount is lowered by one.
                       var file = CloudGlobal.Instance.UploadListModels.Find(f => f.ActualPath == u.ActualPath);
                       if (file != null)
                       {
                           if (file.HasSync != HasSync.Delete)
                           {
                               FileUtil.DeleteFile(file.ActualPath, true);
                           }
                           file.HasSync = HasSync.Delete;
                           CloudGlobal.Instance.UploadListModels.Remove(file);
                           (this.DataContext as CloudFileModels).UploadCount--;
                       }
                       // A pending download of the child is cancelled by marking it Delete and
                       // dropping it from downLoadFiles.
                       file = this.downLoadFiles.Find(f => f.ActualPath == u.ActualPath);
                       if (file != null)
                       {
                           file.HasSync = HasSync.Delete;
                           CloudGlobal.Instance.AllModels.Remove(u);
                           this.downLoadFiles.Remove(file);
                       }
                   }
                   // Every child is removed from AllModels here; for entries already removed above
                   // this Remove simply returns false.
                   CloudGlobal.Instance.AllModels.Remove(u);
               });
        }
        /// <summary>
        /// Mirrors DeleteChild on the SQLite side. It lists rows by ParentId and recurses into
        /// subfolders before deleting each row, so the deepest rows go first. A null model does
        /// nothing.
        /// </summary>
        private void DeleteChildData(Com.Zenvelin.SQLite.Model.CloudFileModel file)
        {

            if (null != file)
            {
                CloudGlobal.Bll.FindAll("ParentId", file.Id).ForEach(f =>
                    {
                        if (f.IsDir)
                        {
                            DeleteChildData(f);
                        }
                        CloudGlobal.Bll.Delete(f.Id);
                    });

            }

        }

        /// <summary>
        /// Polling loop for a background thread; it ends only when downLoadFiles is set to null. It
        /// waits up to one second on autoreDownFlesh when nothing is marked DownLoad or more than
        /// two downloads are active; a signal ends the wait early. Otherwise it calls DownloadFile,
        /// which returns only once the queue has no DownLoad entries left.
        /// </summary>
        private void RefleshDownloadThread()
        {
            while (downLoadFiles != null)
            {
                if (downLoadFiles.Count < 1 || !downLoadFiles.Exists(u => u.HasSync == HasSync.DownLoad) ||
                    CloudGlobal.Instance.FilesDownloading.Count > 2)
                {
                    autoreDownFlesh.WaitOne(1000);
                }
                else
                {
                    DownloadFile();
                }
            }
        }

        /// <summary>
        /// 多线程下载文件
        /// </summary>
        private void DownloadFile()
        {

            try
            {
                // A local function rather than a stored query, so each call rebuilds the selection
                // from a fresh copy of downLoadFiles.
                IEnumerable<CloudFileModel> files() => from u in downLoadFiles.ToList() where u.HasSync == HasSync.DownLoad select u;

                // The query is re-evaluated on every pass, so the loop ends only once no file in
                // downLoadFiles is still marked DownLoad. Each pass reads a copy, because the UI
                // thread and the folder-list continuations add to the list meanwhile.
                while (files().Count() > 0)
                {
                    var file = files().First();
                    // Makes sure a SQLite row exists for the file before the transfer starts.
                    if (CloudGlobal.Bll.Find<long>("Id", file.Id) == null)
                    {
                        CloudGlobal.Bll.Add(file.ToSqlitModel());
                    }
                    // Marking DownLoading before the request removes the file from files(), so the
                    // next pass takes another entry.
                    file.HasSync = HasSync.DownLoading;
                    if (!Directory.Exists(Path.GetDirectoryName(file.ActualPath)))
                    {
                        FileUtil.CreateDirectory(Path.GetDirectoryName(file.ActualPath));
                    }
                    ResultBase<string> responseResult = CloudDiskWebInterfaces.Main.DownloadPart(file.FileAddress, file.ActualPath, file);

                    // On failure the partial local file is deleted. The codes 5858 and 5757 revert
                    // the file to Cloud and drop it from the queue; any other code re-marks it
                    // DownLoad so it is retried.
                    if (!responseResult.Success)
                    {
                        FileUtil.DeleteFile(file.ActualPath, true);
                        if (responseResult.Code == 5858 || responseResult.Code == 5757)
                        {
                            file.HasSync = HasSync.Cloud;
                            downLoadFiles.Remove(file);
                        }
                        else
                        {
                            file.HasSync = HasSync.DownLoad;
                        }
                        if (downLoadFiles.Contains(file))
                        {
                            // Swap is called with the failed file's index and the last index,
                            // moving it toward the back so First() picks another file next. For
                            // example, if A fails in [A, B, C], the queue becomes [C, B, A].
                            downLoadFiles.Swap(downLoadFiles.IndexOf(file), downLoadFiles.Count - 1);
                        }

                        log.Info("文件下载失败：" + responseResult.Code + responseResult.Message);
                    }
                    else
                    {
                        // The add is locked because other threads use FilesDownloading; the count
                        // check below reads it without the lock.
                        lock (CloudGlobal.Instance.FilesDownloading)
                        {
                            CloudGlobal.Instance.FilesDownloading.Add(file);
                        }
                    }
                    // With more than two files in FilesDownloading the loop blocks on autoDownload
                    // and resumes only when that event is signaled.
                    if (CloudGlobal.Instance.FilesDownloading.Count > 2)
                    {
                        log.Debug("Cloud autoDownload WaitOne DownloadFile:" + CloudGlobal.Instance.FilesDownloading.Count.ToString());
                        autoDownload.WaitOne();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("DownloadFile", ex);
            }
        }

        /// <summary>
        /// Requests the folder's listing asynchronously. The continuation receives dirModel and
        /// copyParentModel packed into an object[] state, in that order.
        /// </summary>
        private void DownLoadFlord(CloudFileModel dirModel, CloudFileModel copyParentModel = null)
        {

            CloudDiskWebInterfaces.Main.GetUserFileList(dirModel.Id).ContinueWith(GetDownLoadFlordListEnd, new object[] { dirModel, copyParentModel });
        }

        /// <summary>
        /// For each child of the listed folder, the parent is set, the name is checked against the
        /// copy target, and a SQLite row is ensured. A subfolder is created locally and mirrored
        /// under CopyToLocalPath, then listed recursively through DownLoadFlord. A file is copied
        /// at once if it exists locally; otherwise it is queued for download. The whole tree is
        /// thus walked as a chain of continuations on pool threads.
        /// </summary>
        private void GetDownLoadFlordListEnd(Task<ResultBase<CloudFileCollection>> obj, object status)
        {
            ResultBase<CloudFileCollection> responseResult = obj.Result;
            try
            {
                if (responseResult.Success)
                {
                    foreach (CloudFileModel file in responseResult.Content)
                    {
                        file.ParentModel = (status as object[])[0] as CloudFileModel;
                        string parentCopyPath = ((status as object[])[0] as CloudFileModel).CopyToLocalPath;
                        // Rejects a name that resolves outside the copy target, such as "..\x".
                        // Such an entry is logged and skipped entirely, including its download.
                        if (!string.IsNullOrEmpty(parentCopyPath) && !IsInsideFolder(parentCopyPath, file.Name))
                        {
                            log.Warn("GetDownLoadFlordListEnd: invalid file name " + file.Name);
                            continue;
                        }
                        if (CloudGlobal.Bll.Find<long>("Id", file.Id) == null)
                        {
                            // Only entries not yet in SQLite are stored, with the status Normal.
                            file.HasSync = HasSync.Normal;
                            CloudGlobal.Bll.Add(file.ToSqlitModel());
                        }
                        if (file.IsDir)
                        {
                            CloudFileModel copyFileModel = null;
                            if (!Directory.Exists(file.ActualPath))
                            {
                                FileUtil.CreateDirectory(file.ActualPath);
                            }
                            if (!string.IsNullOrEmpty(((status as object[])[0] as CloudFileModel).CopyToLocalPath))
                            {
                                file.CopyToLocalPath = Path.Combine(((status as object[])[0] as CloudFileModel).CopyToLocalPath, file.Name);
                                FileUtil.CreateDirectory(file.CopyToLocalPath);
                                // When the copy target lies in the current user's resource folder,
                                // a matching cloud folder is created under the copy parent. The
                                // new model becomes the copy parent passed to the recursive
                                // listing.
                                if (file.CopyToLocalPath.Contains(Constants.GetMyResourceFolder(CloudGlobal.CloudUserModel.Id)))
                                {
                                    CloudFileModel parenModel = (status as object[])[1] as CloudFileModel;
                                    CloudFileModel model = CreateDirInit(Path.GetFileName(file.CopyToLocalPath), false, false, parenModel);
                                    model.Id = CreateDir(model, Path.GetFileName(file.CopyToLocalPath));

                                    copyFileModel = model;
                                }
                            }

                            DownLoadFlord(file, copyFileModel);

                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(((status as object[])[0] as CloudFileModel).CopyToLocalPath))
                            {
                                // If the same Id is already queued, that queued instance also gets
                                // the copy target, the copy parent and the placeholder. For
                                // example, "a.docx" yields the placeholder "a.utmp" beside it.
                                var fileModel = this.downLoadFiles.FirstOrDefault(f => f.Id == file.Id);
                                if (fileModel != null)
                                {
                                    fileModel.CopyToLocalPath = Path.Combine(((status as object[])[0] as CloudFileModel).CopyToLocalPath, file.Name);
                                    fileModel.CopyParentModel = (status as object[])[1] as CloudFileModel;
                                    FileUtil.CreateFile(Path.ChangeExtension(fileModel.CopyToLocalPath, ".utmp"));
                                }
                                file.CopyToLocalPath = Path.Combine(((status as object[])[0] as CloudFileModel).CopyToLocalPath, file.Name);
                                file.CopyParentModel = (status as object[])[1] as CloudFileModel;
                                FileUtil.CreateFile(Path.ChangeExtension(file.CopyToLocalPath, ".utmp"));
                            }
                            if (File.Exists(file.ActualPath))
                            {
                                if (!string.IsNullOrEmpty(((status as object[])[0] as CloudFileModel).CopyToLocalPath))
                                {
                                    string copyPath = Path.Combine(((status as object[])[0] as CloudFileModel).CopyToLocalPath, file.Name);
                                    // A file already queued for download is not copied here; the
                                    // copy is left to its queued entry.
                                    if (!this.downLoadFiles.Exists(e => e.Id == file.Id))
                                    {
                                        FileUtil.CopyFile(file.ActualPath, copyPath, true);
                                    }

                                    if (((status as object[])[0] as CloudFileModel).CopyToLocalPath.Contains(Constants.GetMyResourceFolder(CloudGlobal.CloudUserModel.Id)))
                                    {
                                        //右击下载文件，需要此代码，才可以在列表中及时显示
                                        FileInfo cpFile = new FileInfo(copyPath);
                                        UploadFileInit(copyPath, cpFile, false, (status as object[])[1] as CloudFileModel, false, false);

                                    }
                                }
                            }
                            else
                            {
                                // Files missing locally are queued as DownLoad for the
                                // RefleshDownloadThread loop.
                                file.HasSync = HasSync.DownLoad;
                                this.downLoadFiles.Add(file);
                            }
                        }
                    }
                    // An empty folder yields no children to create its copy target, so the folder
                    // itself is created here.
                    if (responseResult.Content.Count() == 0)
                    {
                        CloudFileModel model = (status as object[])[0] as CloudFileModel;
                        if (model.IsDir && !Directory.Exists(model.CopyToLocalPath))
                        {
                            FileUtil.CreateDirectory(model.CopyToLocalPath);
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                log.Error("GetDownLoadFlordListEnd: " + ex.ToString());
            }
        }


        /// <summary>
        /// Returns whether name, combined with folder, still lies inside folder. For example,
        /// folder "C:\Copy" with "a.txt" gives "C:\Copy\a.txt" and returns true, while "..\a.txt"
        /// gives "C:\a.txt" and returns false. The appended separator keeps a sibling such as
        /// "C:\Copy2\a.txt" from passing the prefix test. A rooted name makes Path.Combine return
        /// that name alone, so it also fails unless it is under folder. The comparison ignores
        /// case, and an empty name returns false.
        /// </summary>
        private static bool IsInsideFolder(string folder, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            string basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(folder, name));
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Entry point for a chosen list of models; isCopy requests that folders be mirrored to
        /// their CopyToLocalPath. IOException messages are shown to the user, while other
        /// exceptions are only logged.
        /// </summary>
        private void DownloadContent(List<CloudFileModel> files, bool isCopy = false)
        {
            try
            {
                foreach (CloudFileModel file in files)
                {
                    CloudFileModel parModel = file.CopyParentModel;
                    if (file.IsDir)
                    {
                        if (!Directory.Exists(file.ActualPath))
                        {
                            FileUtil.CreateDirectory(file.ActualPath);
                        }
                        // The single & evaluates both operands; with no side effects the result
                        // equals that of &&.
                        if (!string.IsNullOrEmpty(file.CopyToLocalPath) & isCopy)//复制到本地文件夹时，在资源库时创建对应文件夹
                        {
                            FileUtil.CreateDirectory(file.CopyToLocalPath);
                            if (file.CopyToLocalPath.Contains(Constants.GetMyResourceFolder(0) + "\\" + CloudGlobal.CloudUserModel.Id))
                            {
                                CloudFileModel model = CreateDirInit(Path.GetFileName(file.CopyToLocalPath), false, true, parModel);
                                model.Id = CreateDir(model, Path.GetFileName(file.CopyToLocalPath));

                                parModel = model;
                            }
                        }
                        // Lists the folder asynchronously; parModel is the new resource folder
                        // when one was created, else the file's own CopyParentModel.
                        DownLoadFlord(file, parModel);
                    }
                    else if (File.Exists(file.ActualPath))
                    {
                        // The copy is skipped while the file is queued or downloading, because the
                        // local file may not be complete yet.
                        if (!string.IsNullOrEmpty(file.CopyToLocalPath) && file.HasSync != HasSync.DownLoad && file.HasSync != HasSync.DownLoading)
                        {
                            FileUtil.CopyFile(file.ActualPath, file.CopyToLocalPath, true);
                            FileInfo inputFile = new FileInfo(file.CopyToLocalPath);
                            if (file.CopyToLocalPath.Contains(Constants.GetMyResourceFolder(0) + "\\" + CloudGlobal.CloudUserModel.Id))
                            {
                                UploadFileInit(file.CopyToLocalPath, inputFile, true, parModel, false, false);
                            }
                            // Clearing the target after copying keeps a later pass from copying
                            // the same file again.
                            file.CopyToLocalPath = string.Empty;
                        }
                    }
                    else
                    {
                        file.HasSync = HasSync.DownLoad;
                        downLoadFiles.Add(file);
                        // Related files from External are queued along with the missing file.
                        DownloadExternal(file);
                    }
                }          
            }
            catch (IOException ex)
            {
                MateMessageBox.Show(new MsgInfo()
                {
                    FirstMsg = ex.Message,
                    Owner = Window.GetWindow(this),
                    BtnType = MessageBoxButton.OK,
                    BIcon = MessageBoxImage.Exclamation,
                    OkContent = SR.GetString("我知道了")
                });
            }
            catch (Exception ex)
            {
                log.Error("DownloadContent:" + ex.ToString());
            }
        }


        /// <summary>
        /// Queues each External entry that is known in AllModels and missing on disk, creating its
        /// parent directory first. Ids not found in AllModels are skipped. ReflesUI runs once, and
        /// only when External has entries.
        /// </summary>
        private void DownloadExternal(CloudFileModel fileModel)
        {
            if (fileModel.External != null && fileModel.External.Count > 0)
            {
                fileModel.External.ForEach(fe =>
                {
                    CloudFileModel exFile = CloudGlobal.Instance.AllModels.FirstOrDefault(x => x.Id == fe.Id);
                    if (exFile != null)
                    {
                        if (!File.Exists(exFile.ActualPath))
                        {
                            exFile.HasSync = HasSync.DownLoad;
                            if (!Directory.Exists(Path.GetDirectoryName(exFile.ActualPath)))
                            {
                                FileUtil.CreateDirectory(Path.GetDirectoryName(exFile.ActualPath));
                            }

                            downLoadFiles.Add(exFile);

                        }
                    }

                });
                ReflesUI();
            }
        }       
        #endregion
    }
}
