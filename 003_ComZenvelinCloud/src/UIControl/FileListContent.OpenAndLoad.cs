/*
 * Opens, watches and refreshes files in a cloud file list control. OpenFile checks the
 * presentation software and add-ins for slide decks. It then either asks another process over a
 * named pipe to download and play the deck, or opens the file through explorer.exe and attaches
 * one FileSystemWatcher per path in dicWatch. The watcher handlers compare a fresh MD5 with the
 * stored one; on a change they replace the model, on the UI thread, with a clone queued for upload
 * in AllModels, CloudFileModels and UploadListModels. pptSaveTime is stamped on each open and lets
 * the rename handler skip one rename within ten seconds, while the other methods build
 * breadcrumbs, fill the context menu and wire up loading and refreshing.
 */
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Cloud.WebInteraction;
using Com.Zenvelin.Cloud.Windows;
using Com.Zenvelin.Component;
using Com.Zenvelin.Component.TipWindows;
using TipWindows = Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;
using log4net;
using Newtonsoft.Json;
using RG.WPF.Toolkit.Controls;
using RG.WPF.Toolkit.MouseHook;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// FileListContent.xaml 的交互逻辑
    /// </summary>
    public partial class FileListContent : UserControl
    {
        /// <summary>
        /// Runs as async void, so exceptions cannot reach a caller and the catch at the end only
        /// logs them. For slide decks, a missing or unloaded add-in ends the call early. Otherwise
        /// the file is either sent to the player over the pipe or opened by the shell and watched.
        /// </summary>
        private async void OpenFile(CloudFileModel file)
        {
            try
            {
                int hwnd;
                //先关闭大窗口
                if (CloudGlobal.Instance.IsBoardOpen && this.parentWindow != null)
                {
                    // The parent window's Uid is read as a native window handle; when it parses,
                    // that window is brought to the front before the board window is closed.
                    if (int.TryParse(this.parentWindow.Uid, out hwnd))
                    {
                        NativeMethods.SetForegroundWindow((IntPtr)hwnd);
                    }
                    this.parentWindow.Close();
                }
                
                //判断有没有安装插件以及插件是否加载上
                if(System.IO.Path.GetExtension(file.ActualPath).ToLower() == ".pptx" || System.IO.Path.GetExtension(file.ActualPath).ToLower() == ".ppt")
                {
                    // With neither Office nor WPS installed, the open stops after a notice,
                    // because the deck cannot be played by either.
                    bool isOffice = BasicUtil.CheckOffice();
                    bool isWPS = BasicUtil.CheckWPS();
                    log.Debug("office和wps的安装情况：" + isOffice.ToString() + "," + isWPS.ToString());
                    if (!isOffice &&!isWPS)
                    {
                        new NoPPTMessageBox(Window.GetWindow(this)).Show();
                        return;
                    }
                    else
                    {
                        // The add-in checks return bool?, so Object.Equals(x, true) treats both
                        // false and null as not installed. Office is tested before WPS, so with
                        // both installed a missing Office add-in alone brings up the install
                        // prompt.
                        bool? isAdd = BasicUtil.CheckAddInInstsall();
                        bool? isWPSAdd = BasicUtil.CheckWPSAddinInstall();
                        log.Debug("Office插件和WPS插件的安装情况：" + isAdd.ToString()+"," + isWPSAdd.ToString());
                        //安装插件
                        if (isOffice && !Object.Equals(isAdd, true))
                        {
                            // IsOpen is cleared on each early exit so the item is not left marked
                            // as open.
                            file.IsOpen = false;
                            InstallAddinMessageBox.ShowMessage(Window.GetWindow(this), GlobalConfig.IsScreen == true, file.ActualPath);
                            return;
                        }
                        else if (isWPS && !Object.Equals(isWPSAdd, true))
                        {
                            file.IsOpen = false;
                            InstallAddinMessageBox.ShowMessage(Window.GetWindow(this), GlobalConfig.IsScreen == true, file.ActualPath);
                            return;
                        }
                        else
                        {
                            // Only an explicit false counts as not loaded; null falls through and
                            // the deck opens by the paths below.
                            bool? isAddLoad = BasicUtil.CheckAddinLoad();
                            log.Debug("插件是否加载上：" + isAddLoad.ToString());
                            if (Object.Equals(isAddLoad, false))
                            {
                                file.IsOpen = false;
                                //大屏，未加载提示
                                if (MyMessage.MateMessageBox.Show(new MyMessage.MsgInfo()
                                {
                                    FirstMsg = SR.GetString("课件打开失败，大屏上需要开启PPT插件 下次启动生效！"),
                                    Owner = Window.GetWindow(this),
                                    BtnType = MessageBoxButton.OK,
                                    BIcon = MessageBoxImage.Exclamation,
                                    OkContent = SR.GetString("确认")
                                }) == MessageBoxResult.OK)
                                {
                                    //加载ppt插件
                                    BasicUtil.LoadPPTAddin();
                                    // Returns right after asking for the add-in load, so the deck
                                    // is not opened in this call.
                                    return;
                                }
                                else
                                {
                                    // Any result other than OK opens the file through the shell
                                    // instead.
                                    FileUtil.StartProcess("explorer.exe", "\"" + file.ActualPath + "\"");
                                    return;
                                }
                            }

                        }
                    }
                }

                // In board or large-screen mode with isDownEdit false, decks go to the player over
                // the pipe and the method returns. With isDownEdit true they fall through to the
                // shell-open path below.
                if(System.IO.Path.GetExtension(file.ActualPath).ToLower() == ".pptx" || System.IO.Path.GetExtension(file.ActualPath).ToLower() == ".ppt")
                {
                    //是在大屏打开来源和白板打开的才发送这个类型
                    if (CloudGlobal.Instance.IsBoardOpen || GlobalConfig.IsScreen == true)
                    {
                        if (!isDownEdit)
                        {
                            //提示打开课件模块
                            Constants.IsCheckNUIDialog = true;
                            CloudGlobal.Instance.OpenMsg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            CloudGlobal.Instance.OpenMsg.ShowMsg(file);
                            // pptSaveTime is stamped so File_OnRenamed ignores a rename that
                            // follows within ten seconds.
                            pptSaveTime = DateTime.Now;
                            //发送下载文件协议
                            SC.Network.RDEP.Communicator pipeCommunicator = null;
                            // Two messages for the same file go out in order, first with
                            // RequestType.Active and IType 0, then with RequestPlay. Both use the
                            // same type value and PPTDOWNLOAD key, and pipeCommunicator stays
                            // null.
                            RequestMsg.PPTDownloadFileMsg msg1 = new RequestMsg.PPTDownloadFileMsg()
                            {
                                Id = file.Id,
                                ActualPath = file.ActualPath,
                                FileName = file.Name,
                                Request = RequestMsg.RequestType.Active,
                                MD5 = file.Md5,
                                ISource = 1,
                                IType = 0
                            };

                            Dictionary<string, object> sendDic1 = new Dictionary<string, object>
                            {
                                {"type",(NamedPipe.PipeMsgType)4108},
                                {NamedPipe.PipeMsgType.PPTDOWNLOAD.ToString(),msg1},
                            };
                            NamedPipe.PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(sendDic1), pipeCommunicator);
                            RequestMsg.PPTDownloadFileMsg msg2 = new RequestMsg.PPTDownloadFileMsg()
                            {
                                Id = file.Id,
                                ActualPath = file.ActualPath,
                                FileName = file.Name,
                                Request = RequestMsg.RequestType.RequestPlay,
                                MD5 = file.Md5,
                                ISource = 1
                            };
                            Dictionary<string, object> sendDic2 = new Dictionary<string, object>
                            {
                                {"type",(NamedPipe.PipeMsgType)4108},
                                {NamedPipe.PipeMsgType.PPTDOWNLOAD.ToString(),msg2},
                            };
                            NamedPipe.PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(sendDic2), pipeCommunicator);
                            // The 500 ms wait comes before isDownEdit is cleared and the usage
                            // record is sent; no watcher is attached on this path.
                            await Task.Delay(500);
                            isDownEdit = false;
                            GernerMethod.SendDotModel(DotOperaType.OpenFile, file.ActualPath, 2);
                            return;
                        }
                    }
                }

                // Default path: the file is passed quoted to explorer.exe so a path with spaces
                // stays one argument and the shell picks the program.
                CloudGlobal.Instance.OpenMsg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                CloudGlobal.Instance.OpenMsg.ShowMsg(file);
                pptSaveTime = DateTime.Now;
                FileUtil.StartProcess("explorer.exe", "\"" + file.ActualPath + "\"");

                #region ppt实时监控事件

                // dicWatch is keyed by full path, so opening the same file again adds no second
                // watcher. Only SourceType.文档 and SourceType.课件 files get one.
                if (!dicWatch.ContainsKey(file.ActualPath))
                {
                    if (file.FileType == SourceType.文档 || file.FileType == SourceType.课件)
                    {
                        // The watcher watches the file's directory with the file name as filter,
                        // so only events for that name arrive.
                        var fsw = new FileSystemWatcher(System.IO.Path.GetDirectoryName(file.ActualPath), System.IO.Path.GetFileName(file.ActualPath))
                        {
                            EnableRaisingEvents = true
                        };
                        fsw.NotifyFilter = NotifyFilters.LastWrite;
                        // The test is a substring search in one comma-joined string, so ".ppt" and
                        // ".doc" match as well as their longer forms. Office-type editors commonly
                        // save by writing a temporary file and renaming it onto the original, so
                        // these types listen for renames of the file name rather than for writes.
                        if (".ppt,.pptx,.xlsx,.xls,.doc,.docx".Contains(System.IO.Path.GetExtension(file.ActualPath).ToLower()))
                        {
                            fsw.NotifyFilter = NotifyFilters.FileName;
                            fsw.Renamed += new RenamedEventHandler(File_OnRenamed);
                        }
                        else
                        {
                            // Every other type listens for LastWrite changes through
                            // File_OnChanged.
                            fsw.Changed += new FileSystemEventHandler(File_OnChanged);
                        }


                        log.Info("Add FileWatcher " + file.ActualPath);
                        dicWatch.Add(file.ActualPath, fsw);
                    }
                }
                #endregion

                // isDownEdit is cleared after each open, so the next deck opened from the board
                // goes through the pipe again.
                isDownEdit = false;

                GernerMethod.SendDotModel(DotOperaType.OpenFile, file.ActualPath, 2);
            }
            catch(Exception ex)
            {
                log.Error("Cloud OpenFile:" + ex.ToString());
            }
        }

        /// <summary>
        /// Sends a file to the whiteboard as its local path, or as its cloud Id when HasSync is
        /// Cloud. Example: a cloud file with Id 42 becomes "42,IsCloud" when isPPTOpen is true and
        /// "42" otherwise.
        /// </summary>
        private void AddImageToWhiteBoard(CloudFileModel file, bool isPPTOpen)
        {
            file.IsSelect = false;
            file.IsHover = false;
            string[] arrFile = new string[] { file.ActualPath };
            if (file.HasSync == HasSync.Cloud)
            {
                string isCloud = "";
                if (isPPTOpen)
                {
                    isCloud = ",IsCloud";
                }
                arrFile = new string[] { file.Id.ToString() + isCloud };
            }
            // With a deck open, only the first entry goes over the pipe. Otherwise the list and
            // flags go through the event bus as AppPhotoDisplayInWb, with IsOpenResourceToWb true
            // for cloud files.
            if (isPPTOpen)
            {
                log.Debug("Cloud Img To PPT WhirtBoard");
                NamedPipe.PipeInterfaces.Instances().SendImgResourceToWhiteBoard(arrFile[0]);
            }
            else
            {
                string value = JsonConvert.SerializeObject(new Dictionary<string, object>
                {
                    { "AppPicPath", arrFile },
                    {"IsWbVisible",false },
                    {"IsWbMin",false },
                    {"IsOpenResourceToWb",file.HasSync == HasSync.Cloud }
                });

                MsgCore.ModuleEventData eventData = new MsgCore.ModuleEventData((int)MsgCore.CustomEvent.AppPhotoDisplayInWb, value);
                EventCore.EventBus.GetInstance().AsycTriggerId(eventData);
            }
        }

        /// <summary>
        /// Handles saves of watched Office-type files, which arrive as renames onto the watched
        /// name. It runs on a watcher thread, so the shared collections are changed only inside
        /// Dispatcher.Invoke.
        /// </summary>
        private void File_OnRenamed(object sender, RenamedEventArgs e)
        {
            log.Debug("File_OnRenamed:" + e.OldFullPath + "  " + e.FullPath);
            try
            {
                //判断是不是ppt文件修改触发的，修改10s内的，以App发送修改时间为准 不通知
                if (".ppt,.pptx".Contains(System.IO.Path.GetExtension(e.FullPath).ToLower()))
                {
                    // Example: OpenFile stamps pptSaveTime at 10:00:00; a rename at 10:00:04 is
                    // ignored and resets the stamp, so a rename at 10:00:30 is handled.
                    // pptSaveTime is one field for all watchers, so one deck rename is skipped per
                    // stamp.
                    if (DateTime.Now.AddSeconds(-10) < pptSaveTime)
                    {
                        pptSaveTime = DateTime.MinValue;
                        return;
                    }
                }
                // Renames away from the watched name, such as the original moving to another name,
                // are dropped. Only a rename whose new path is exactly the watcher's path, a
                // backslash and the filter goes on.
                if (e.FullPath != ((FileSystemWatcher)sender).Path + "\\" + ((FileSystemWatcher)sender).Filter)
                {
                    return;
                }
                CloudFileModel updateModel = CloudGlobal.Instance.AllModels.FirstOrDefault(f => f.ActualPath == e.FullPath);
                CloudFileModel curUpdateModel = CloudGlobal.Instance.CloudFileModels.FirstOrDefault(f => f.ActualPath == e.FullPath);
                if (updateModel == null)
                {
                    //如果还没找到就不管了
                    return;
                }
                // An MD5 equal to the stored one means the content is unchanged, so nothing is
                // queued.
                string md5 = FileUtil.GetFileMD5(e.FullPath);

                if (md5 == updateModel.Md5)
                {
                    return;
                }
                // The clone carries the new MD5, UpLoad state, IsUpload and an empty UploadId, so
                // it starts as a fresh upload instead of continuing an earlier one.
                CloudFileModel updateCloneModel = updateModel.Clone();
                updateCloneModel.Md5 = md5;
                //修改了文件名必须用Md5判断是不是同一个文件了
                updateCloneModel.HasSync = HasSync.UpLoad;
                updateCloneModel.IsUpload = true;
                updateCloneModel.UploadId = "";

                // The stored record for the old path is deleted before the in-memory lists are
                // updated.
                CloudGlobal.Bll.Delete(updateModel.ActualPath);

                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // If the old model is still in the upload list, it is marked Delete and the
                    // count lowered, so the increment below leaves UploadCount unchanged. Example:
                    // count 3 with the old model queued goes to 2, then back to 3; without it, 3
                    // becomes 4.
                    if (CloudGlobal.Instance.UploadListModels.Contains(updateModel))
                    {
                        updateModel.HasSync = HasSync.Delete;
                        (this.DataContext as CloudFileModels).UploadCount--;
                    }
                    if (curUpdateModel != null)
                    {
                        // The list entry keeps the old MD5 before it is replaced by the clone at
                        // the top of the shown list.
                        curUpdateModel.Md5 = updateModel.Md5;
                        CloudGlobal.Instance.CloudFileModels.Remove(curUpdateModel);
                        CloudGlobal.Instance.CloudFileModels.Insert(0, updateCloneModel);
                    }
                    // The clone replaces the old model at index 0 of AllModels, and of
                    // CloudFileModels when the file is shown there, so the changed file is listed
                    // first.
                    CloudGlobal.Instance.AllModels.Remove(updateModel);
                    CloudGlobal.Instance.AllModels.Insert(0, updateCloneModel);
                    (this.DataContext as CloudFileModels).UploadCount++;
                    // UploadSuccessPartCount starts at 0 so progress counts from the first part.
                    updateCloneModel.UploadSuccessPartCount = 0;
                    CloudGlobal.Instance.UploadListModels.Add(updateCloneModel);

                });

            }
            catch (Exception ex)
            {
                log.Error("Cloud File_OnRenamed:" + ex.ToString());
            }
        }

        /// <summary>
        /// Same replacement as File_OnRenamed for watchers on LastWrite, but with no ten-second
        /// skip and no check of the name. It also runs on a watcher thread, hence
        /// Dispatcher.Invoke.
        /// </summary>
        private void File_OnChanged(object sender, FileSystemEventArgs e)
        {
            log.Debug("File_OnChanged:" + e.FullPath);

            try
            {
                CloudFileModel updateModel = CloudGlobal.Instance.AllModels.FirstOrDefault(f => f.ActualPath == e.FullPath);
                CloudFileModel curUpdateModel = CloudGlobal.Instance.CloudFileModels.FirstOrDefault(f => f.ActualPath == e.FullPath);
                if (updateModel == null)
                {
                    //如果还没找到就不管了
                    return;
                }
                string md5 = FileUtil.GetFileMD5(e.FullPath);
                // Once a first event has replaced the model, later events for the same content
                // find the clone, whose MD5 already matches, and stop here.
                if (md5 == updateModel.Md5)
                {
                    return;
                }
                CloudFileModel updateCloneModel = updateModel.Clone();
                updateCloneModel.Md5 = md5;
                updateCloneModel.HasSync = HasSync.UpLoad;
                updateCloneModel.IsUpload = true;
                updateCloneModel.UploadId = "";

                CloudGlobal.Bll.Delete(updateModel.ActualPath);

                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    if (CloudGlobal.Instance.UploadListModels.Contains(updateModel))
                    {
                        updateModel.HasSync = HasSync.Delete;
                        (this.DataContext as CloudFileModels).UploadCount--;
                    }
                    if (curUpdateModel != null)
                    {
                        // As in File_OnRenamed, the shown entry gets the old MD5 before it is
                        // swapped for the clone.
                        curUpdateModel.Md5 = updateModel.Md5;
                        CloudGlobal.Instance.CloudFileModels.Remove(curUpdateModel);
                        CloudGlobal.Instance.CloudFileModels.Insert(0, updateCloneModel);
                    }
                    CloudGlobal.Instance.AllModels.Remove(updateModel);
                    CloudGlobal.Instance.AllModels.Insert(0, updateCloneModel);
                    (this.DataContext as CloudFileModels).UploadCount++;
                    updateCloneModel.UploadSuccessPartCount = 0;
                    CloudGlobal.Instance.UploadListModels.Add(updateCloneModel);

                });
            }
            catch (Exception ex)
            {
                log.Error("Cloud File_OnChanged:" + ex.ToString());
            }

        }

        /// <summary>
        /// 打开文件夹
        /// </summary>
        /// <param name="file">打开文件模型</param>
        private void OpenFolder(CloudFileModel file)
        {

            // Opening a folder from search results leaves search mode. The search text is backed
            // up into BackSearch, and the breadcrumb bar, the New and Upload buttons and the
            // right-click menu return. Crumbs for the folder's ancestors are then rebuilt.
            if (txtSearch != null)
            {
                //备份
                BackSearch = txtSearch.Text;
                if (!string.IsNullOrEmpty(BackSearch))
                {
                    this.breadPath.SelectedIndex = 0;
                    breadPath.Visibility = Visibility.Visible;
                    parentControl.btnNew.Visibility = Visibility.Visible;
                    parentControl.btnUpload.Visibility = Visibility.Visible;
                    popLVMouseRightDown.IsEnabled = true;
                    labelEmpty.Content = SR.GetString("Add Resources");
                    this.tbSearch.Text = "";
                    //返回时不是当前文件进入的，要加面包屑
                    Action<CloudFileModel> addAction = null;
                    // addAction is declared as null first so the lambda can call itself. It
                    // recurses to the top before adding, so crumbs are added root first. Example:
                    // C under B under A, where A has ParentId 0. addAction(C) calls addAction(B),
                    // which calls addAction(A) and adds nothing; B then adds A's crumb, and C adds
                    // B's. C's own crumb is added further down.
                    addAction = (CloudFileModel m) =>
                    {
                        if (m.ParentId != 0)
                        {
                            addAction(m.ParentModel);
                            // A crumb counts as present only when both its Address and its bound
                            // model's Id match, so same-named folders with different Ids each get
                            // a crumb.
                            if (!CrumbPaths.ToList().Exists(c => c.Address == m.ParentModel.Name && (c.BindingData as CloudFileModel).Id == m.ParentModel.Id))
                            {
                                // Each crumb's width is the toolbar width minus 260 minus the type
                                // combo's width.
                                CrumbPaths.Add(new Crumb()
                                {
                                    Address = m.ParentModel.Name,
                                    BindingData = m.ParentModel,
                                    Width = gridTool.ActualWidth - 260 - this.cbxFileType.ActualWidth
                                });
                            }
                        }
                    };
                    addAction(file);

                }
                // The view model's SearchString is cleared even when the text box was empty.
                if (!string.IsNullOrEmpty((parentControl.DataContext as CloudFileModels).SearchString))
                {
                    (parentControl.DataContext as CloudFileModels).SearchString = "";
                }


            }
            // On a network error only a tip is shown, but the search-mode exit above has already
            // been applied.
            if (CloudGlobal.Instance.IsNetError)
            {
                TipWindows.TipWindow.Show(SR.GetString("网络异常，请检查网络设置"), this, 5);
                return;
            }
            TipWindows.TipWindow.CloseMsg();
            // lastIndex and the selection count are reset before the folder becomes the last
            // crumb.
            lastIndex = 0;

            //清空选中数据
            (this.DataContext as CloudFileModels).SelectNum = "";
            // The folder gets its own crumb only when none matches by name and Id, and
            // isLastbreadPath is set only in that case.
            if (!CrumbPaths.ToList().Exists(c => c.Address == file.Name && (c.BindingData as CloudFileModel).Id == file.Id))
            {
                isLastbreadPath = true;
                CrumbPaths.Add(new Crumb()
                {
                    Address = file.Name,
                    BindingData = file,
                    Width = gridTool.ActualWidth - 260 - this.cbxFileType.ActualWidth
                });
            }
            GernerMethod.SendDotModel(DotOperaType.OpenFolder, file.ActualPath);
        }

        /// <summary>
        /// Opens the file menu at the mouse. Right-clicking one of several selected files shows a
        /// reduced menu for the whole selection; otherwise the menu acts on this file alone.
        /// </summary>
        private void ShowMenu(CloudFileModel file, MouseButtonEventArgs e)
        {
            popFileOperate.Placement = PlacementMode.MousePoint;
            popFileOperate.PlacementTarget = (e.OriginalSource as FrameworkElement);

            // The query is lazy and is evaluated again by Count and by ToList.
            var selectedModels = Com.Zenvelin.Cloud.Dictionaries.CloudGlobal.Instance.CloudFileModels.Where(g => g.IsSelect);

            // Share, rename and edit act on one file, so they are hidden for a multi-selection.
            // e.Handled stops the click from going further.
            if (file.IsSelect && selectedModels.Count() > 1)
            {
                btnShare.Visibility = System.Windows.Visibility.Collapsed;
                btnReName.Visibility = System.Windows.Visibility.Collapsed;
                btnEdit.Visibility = System.Windows.Visibility.Collapsed;

                popFileOperate.DataContext = selectedModels.ToList();
                popFileOperate.IsOpen = true;
                e.Handled = true;
                return;
            }
            else
            {
                // Right-clicking an unselected file drops the current selection and marks only
                // this file as hovered.
                if (!file.IsSelect)
                {
                    Com.Zenvelin.Cloud.Dictionaries.CloudGlobal.Instance.ClearSelectModel();
                    file.IsHover = true;
                }
            }

            btnShare.Visibility = System.Windows.Visibility.Visible;
            btnReName.Visibility = System.Windows.Visibility.Visible;
            // Edit shows only for .ppt and .pptx files in large-screen or board mode.
            btnEdit.Visibility = (GlobalConfig.IsScreen == true || Com.Zenvelin.Cloud.Dictionaries.CloudGlobal.Instance.IsBoardOpen) && (System.IO.Path.GetExtension(file.ActualPath).ToLower() == ".pptx" || System.IO.Path.GetExtension(file.ActualPath).ToLower() == ".ppt") ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            // In board mode, copy, move and rename are hidden, overriding the rename visibility
            // set just above.
            if (Com.Zenvelin.Cloud.Dictionaries.CloudGlobal.Instance.IsBoardOpen)
            {
                btnCopy.Visibility = System.Windows.Visibility.Collapsed;
                btnMoveTo.Visibility = System.Windows.Visibility.Collapsed;
                btnReName.Visibility = System.Windows.Visibility.Collapsed;
            }

            List<CloudFileModel> listFileArr = new List<CloudFileModel>()
            {
                file
            };

            popFileOperate.DataContext = listFileArr;

            popFileOperate.IsOpen = true;


        }

        /// <summary>
        /// The menu is closed on scroll because it is placed at a fixed mouse point.
        /// </summary>
        private void LargeFile_ScrollChanged(object sender, ScrollIndexEventArgs e)
        {
            popFileOperate.IsOpen = false;
        }

        /// <summary>
        /// mh may be null when no mouse hook was set.
        /// </summary>
        private void FileListContent_Unloaded(object sender, RoutedEventArgs e)
        {
            gridEmpty.Visibility = System.Windows.Visibility.Collapsed;
            if (mh != null)
            {
                mh.UnHook();
            }
        }

        /// <summary>
        /// Finds the host window and parent control, binds the breadcrumbs, fills the type filter
        /// and schedules the first refresh. parentControl is null when the visual parent is not a
        /// MyFileListControl.
        /// </summary>
        private void FileListContent_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                log.Debug("FileListContent_Loaded:");
                parentWindow = Window.GetWindow(this);
                UserControl parent = ControlsTool.FindVisualParent<UserControl>(this, false);
                if (parent != null)
                {
                    txtSearch = parent.FindName("txtSearch") as TextBox;
                    parentControl = parent as MyFileListControl;
                }

                this.breadPath.ItemsSource = CrumbPaths;
                // While IsDownloadEventInited is false, deactivating the host window runs the
                // list's mouse-up handler with null arguments. Mouse downs in the "mudulesView"
                // list unhook mh when that list's selected index is 0 and the clicked element's
                // DataContext does not print as the cloud module's type name.
                if (!CloudGlobal.Instance.IsDownloadEventInited)
                {
                    Window win = Window.GetWindow(this);
                    if (win != null)
                    {
                        win.Deactivated += (object s, EventArgs ee) =>
                        {
                            ListFiles_MouseLeftButtonUp(null, null);
                        };
                        ListBox lsbModules = TreeHelper.FindChildren<ListBox>(win, false).Where(x => x.Name == "mudulesView").FirstOrDefault();
                        if (lsbModules != null)
                        {
                            lsbModules.PreviewMouseDown += (sss, eee) =>
                            {
                                if (mh == null)
                                {
                                    return;
                                }
                                if (lsbModules.SelectedIndex == 0 && eee.OriginalSource != null)
                                {
                                    FrameworkElement eleItem = eee.OriginalSource as FrameworkElement;
                                    if(eleItem.DataContext != null)
                                    {
                                        if (eleItem.DataContext.ToString() != "Com.Zenvelin.Cloud.CloudModule")
                                        {
                                            mh.UnHook();
                                        }
                                    }
                                    

                                }
                            };
                        }

                    }
                }

                #region  设置文件全部类型

                // The combo lists every SourceType value, and index 0 is the starting filter.
                cbxFileType.ItemsSource = Enum.GetValues(typeof(SourceType));

                cbxFileType.SelectedIndex = 0;
                #endregion

                // The waiting box shows only while the list has no models yet.
                if (CloudGlobal.Instance.CloudFileModels.Count <= 0)
                {
                    Com.Zenvelin.Component.Loadings.WaitingBox.ShowTransparent(this, SR.GetString("In Loading"));
                }
                //每次第一次刷新
                Task.Delay(100).ContinueWith(t =>
                {
                    // ReflesUI runs in a continuation after 100 ms; it moves its own work onto the
                    // UI dispatcher.
                    ReflesUI();
                });
                //注册PPT下载文件事件
                log.Debug("CloudGlobal.Instance.IsPPTDownloadEventInited:"+ CloudGlobal.Instance.IsPPTDownloadEventInited.ToString());
                // The download-completed handler is registered, and SendInitedMsg(true) sent, only
                // while IsPPTDownloadEventInited is false; the flag is then set.
                if (!CloudGlobal.Instance.IsPPTDownloadEventInited)
                {
                    log.Debug("注册ppt下载事件");
                    EventCore.EventBus.GetInstance().Register((long)MsgCore.ModuleEventTrigger.DownloadCompleted, PPTDownloadFileHandler);
                    SendInitedMsg(true);
                    CloudGlobal.Instance.IsPPTDownloadEventInited = true;
                }
            }
            catch (Exception ex)
            {
                log.Error("FileListContent_Loaded", ex);
            }

        }

        /// <summary>
        /// Starts fetching the list for the given id, 0 by default, and passes id and parentModel
        /// to GetListEnd as the continuation's state object. It returns without waiting for the
        /// result.
        /// </summary>
        private void RefleshFiles(long id = 0, CloudFileModel parentModel = null, long? lastCheckTime = null)
        {
            try
            {
                // Nothing is fetched without a logged-in user model.
                if (CloudGlobal.CloudUserModel.IsEmpty())
                {
                    return;
                }
                log.Debug("RefleshFiles:" + id + " parentModel" + (parentModel != null ? parentModel.Id.ToString() : ""));
                CloudDiskWebInterfaces.Main.GetUserFileList(id, lastCheckTime).ContinueWith(new Action<Task<Zenvelin.Web.Model.ResultBase<Com.Zenvelin.Cloud.ViewModels.CloudFileCollection>>, object>(GetListEnd), new object[] { id, parentModel });
                // autoDownload is signalled right after the request starts, not after the list
                // arrives.
                autoDownload.Set();
            }
            catch (Exception ex)
            {
                log.Error("RefleshFiles", ex);
            }
        }

        /// <summary>
        /// Callable from any thread: it queues onto the UI dispatcher, sets isLastbreadPath and
        /// reruns BreadPath_SelectionChanged with null event args.
        /// </summary>
        public void ReflesUI()
        {
            log.Debug("Cloud ReflesUI Begin");
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {

                isLastbreadPath = true;
                log.Debug("Cloud BreadPath_SelectionChanged Begin");
                BreadPath_SelectionChanged(this.breadPath, null);
                log.Debug("Cloud BreadPath_SelectionChanged End");
            }));
        }
    }
}
