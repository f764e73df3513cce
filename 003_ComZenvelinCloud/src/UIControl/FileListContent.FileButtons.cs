/*
 * Handles clicks on the file list and its popup buttons. A click on a file puts an image onto the
 * whiteboard, opens a folder, or downloads or opens a file. Ctrl, Shift and long-press clicks
 * toggle multi-selection, with lastIndex as the range anchor. MouseDownClick records
 * fileClickTime, selFile and isFileMouseDownHandleSelect, and MouseUpClick reads them, so each
 * release is judged against the press before it. Popup buttons take their target files from the
 * DataContext list, or for the "...More" buttons from the selected items in
 * CloudGlobal.Instance.CloudFileModels. Several handlers stop TimerData while they change the
 * list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using log4net;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Cloud.WebInteraction;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.Windows;
using Com.Zenvelin.Web;
using Com.Zenvelin.Web.Model;

using System.Windows.Media.Animation;

using RG.WPF.Toolkit.Controls;


using Com.Zenvelin.Constant;
using Newtonsoft.Json;
using System.Windows.Threading;
using Com.Zenvelin.Dot;
using Com.Zenvelin.MyMessage;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// FileListContent.xaml 的交互逻辑
    /// </summary>
    public partial class FileListContent : UserControl
    {
        /// <summary>
        /// Clicking the status icon inserts an image into the whiteboard when the board is open;
        /// otherwise it starts a download with isOpen false, so the model's IsOpen is set to false
        /// instead of the default true.
        /// </summary>
        private void BtnStatusIcon_Click(object sender, RoutedEventArgs e)
        {
            // The file is read from the DataContext of the element actually hit (OriginalSource),
            // not from sender; a hit on anything without a CloudFileModel context ends the handler
            // silently.
            CloudFileModel file = ((FrameworkElement)e.OriginalSource).DataContext as CloudFileModel;
            if (file == null)
            {
                return;
            }
            if (CloudGlobal.Instance.IsBoardOpen && file.FileType == SourceType.图片)
            {

                // IsPPT is read before the parent window is closed and then handed to
                // AddImageToWhiteBoard.
                bool is_ppt = CloudGlobal.Instance.IsPPT;
                if (parentWindow != null)
                {
                    int handle;
                    // The window's Uid text is parsed as a handle number and brought to the
                    // foreground; if it does not parse, that step is skipped but the window is
                    // still closed.
                    if (int.TryParse(parentWindow.Uid, out handle))
                    {
                        NativeMethods.SetForegroundWindow((IntPtr)handle);
                    }
                    parentWindow.Close();
                }
                this.AddImageToWhiteBoard(file, is_ppt);
            }
            else
            {
                DownLoadFile(file, false);
            }
        }

        /// <summary>
        /// Records the press time for every button, before the left-button check, so MouseUpClick
        /// measures from the latest press of any button.
        /// </summary>
        private void MouseDownClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                fileClickTime = DateTime.Now;
                if (e.ChangedButton != MouseButton.Left)
                {
                    return;
                }
                CloudFileModel file = ((FrameworkElement)e.OriginalSource).DataContext as CloudFileModel;
                if (file == null)
                {
                    return;
                }
                // ModifierKeys is compared by equality, so Ctrl alone toggles one item, while
                // Ctrl+Shift matches neither this branch nor the Shift one and falls through to
                // the plain-press branch.
                if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control && e.LeftButton == MouseButtonState.Pressed && parentControl != null)
                {
                    GernerMethod.SendDotModel(DotOperaType.右键菜单_文件列表, SelectFileType.选择);
                    file.IsSelect = !file.IsSelect;
                    // The toggled item becomes the anchor for a later Shift range selection.
                    lastIndex = CloudGlobal.Instance.CloudFileModels.IndexOf(file);
                }
                else if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift && e.LeftButton == MouseButtonState.Pressed && parentControl != null)
                {
                    GernerMethod.SendDotModel(DotOperaType.右键菜单_文件列表, SelectFileType.选择);
                    CloudGlobal.Instance.ClearSelectModel();
                    int index = CloudGlobal.Instance.CloudFileModels.IndexOf(file);
                    if (index >= lastIndex)
                    {
                        for (int i = lastIndex; i <= index; i++)
                        {
                            CloudGlobal.Instance.CloudFileModels[i].IsSelect = true;
                        }
                    }
                    else
                    {
                        for (int i = index; i <= lastIndex; i++)
                        {
                            CloudGlobal.Instance.CloudFileModels[i].IsSelect = true;
                        }
                    }
                }
                else if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // A plain press only remembers the file and arms the flag; MouseUpClick
                    // decides later whether this was a long press, a toggle or an open.
                    selFile = file;
                    isFileMouseDownHandleSelect = true;
                }
            }
            catch (Exception ex)
            {
                log.Error("FilistContent_MouseDownClick:" + ex.ToString());
            }
            finally
            {
                // Set in finally so the event is marked handled even on the early returns above.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Decides what a release means from the button, modifier keys, press duration and the
        /// state left by MouseDownClick.
        /// </summary>
        private void MouseUpClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var mouseTime = DateTime.Now - fileClickTime;
                CloudFileModel file = ((FrameworkElement)e.OriginalSource).DataContext as CloudFileModel;
                if (file == null)
                {
                    return;
                }
                // A long press selects instead of opening: left release, no Ctrl or Shift, held
                // over 700 ms, press started on a file, whiteboard closed. Held 800 ms, the item
                // toggles and becomes the anchor; held 300 ms, it falls to the open path below.
                if (e.ChangedButton == MouseButton.Left && System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Control && System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Shift && mouseTime.TotalMilliseconds > 700 && isFileMouseDownHandleSelect && !CloudGlobal.Instance.IsBoardOpen)
                {
                    GernerMethod.SendDotModel(DotOperaType.右键菜单_文件列表, SelectFileType.选择); 
                    file.IsSelect = !file.IsSelect;
                    lastIndex = CloudGlobal.Instance.CloudFileModels.IndexOf(file);
                }
                else if (e.RightButton != MouseButtonState.Pressed && e.ChangedButton == MouseButton.Right && parentControl != null)
                {///右键菜单
                    ShowMenu(file, e);
                }
                else if (e.ChangedButton == MouseButton.Left)
                {
                    // While any item is already selected, a short click toggles this item instead
                    // of opening it, so selection mode persists until cleared.
                    if (CloudGlobal.Instance.CloudFileModels.Where(s => s.IsSelect).Count() > 0 && isFileMouseDownHandleSelect)
                    {
                        GernerMethod.SendDotModel(DotOperaType.右键菜单_文件列表, SelectFileType.选择); 
                        file.IsSelect = !file.IsSelect;
                        return;
                    }
                    if (parentControl != null)
                    {
                        parentControl.btnNew.Focus();//避免搜索框内标志一直闪动
                    }
                    // Opening needs release on the same file that was pressed; pressing on one
                    // item and releasing on another opens nothing and only clears selFile.
                    if (file == selFile)
                    {
                        if (CloudGlobal.Instance.IsBoardOpen && file.FileType == SourceType.图片)
                        {

                            bool is_ppt = CloudGlobal.Instance.IsPPT;
                            if (parentWindow != null)
                            {
                                int handle;
                                if (int.TryParse(parentWindow.Uid, out handle))
                                {
                                    NativeMethods.SetForegroundWindow((IntPtr)handle);
                                }
                                parentWindow.Close();
                            }
                            this.AddImageToWhiteBoard(file, is_ppt);
                            return;
                        }
                        else
                        {
                            if (file.IsDir)
                            {
                                this.OpenFolder(file);
                            }
                            else
                            {
                                // HasSync.Not starts a download, which opens afterwards because
                                // DownLoadFile defaults isOpen to true. HasSync.DownLoad does
                                // nothing while the download runs. The remaining listed states
                                // open the file, with IsOpen as a guard so repeated clicks do not
                                // open it again while it stays true.
                                switch (file.HasSync)
                                {
                                    case HasSync.Not:
                                        this.DownLoadFile(file);
                                        break;
                                    case HasSync.DownLoad:
                                        break;
                                    case HasSync.Normal:
                                    case HasSync.UpLoad:
                                    case HasSync.UpLoading:
                                        if (!file.IsOpen)
                                        {
                                            file.IsOpen = true;
                                            this.OpenFile(file);
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                            // Selection and hover are cleared after the item is acted on, so the
                            // opened file does not stay highlighted.
                            file.IsSelect = false;
                            file.IsHover = false;
                        }
                    }
                    selFile = null;
                }
            }
            catch (Exception ex)
            {
                log.Error("FilistContent_MouseDownClick:" + ex.ToString());
            }
            finally
            {
                e.Handled = true;
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    // Called with null sender and args whenever the left button is not held,
                    // including after right-button releases, so that handler must accept nulls.
                    ListFiles_MouseLeftButtonUp(null, null);
                }
                if (e.ChangedButton == MouseButton.Left)
                {
                    isFileMouseDownHandleSelect = false;//避免拉动滚动条
                }
            }
        }

        #region 父类操作文件
        /// <summary>
        /// After the confirmation box returns OK, removes the files from the list at once and sends
        /// the server delete afterwards; DeleteFileEnd receives cloudExistModel as the continuation
        /// state.
        /// </summary>
        public void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MsgInfo msgInfo = new MsgInfo
                {
                    FirstMsg = SR.GetString("确定删除该文件?"),
                    SecMsg = SR.GetString("将永久删除，不能撤销"),
                    Owner = Window.GetWindow(this),
                    BtnType = (MessageBoxButton)6,
                    BIcon = MessageBoxImage.Question,
                    OkContent = SR.GetString("Delete")
                };
                if (MateMessageBox.Show(msgInfo) == MessageBoxResult.OK)
                {
                    // The popup's DataContext is the list set by BtnMore_Click; the btnDeleteMore
                    // button replaces it with the current selection.
                    List<CloudFileModel> fileModels = (e.OriginalSource as Control).DataContext as List<CloudFileModel>;
                    if ((sender as Button).Name == "btnDeleteMore")
                    {
                        fileModels = CloudGlobal.Instance.CloudFileModels.Where(g => g.IsSelect).ToList();
                    }
                    List<long> deleteIds = new List<long>();
                    List<CloudFileModel> cloudExistModel = new List<CloudFileModel>();
                    fileModels.ForEach(f =>
                    {
                        // Items still waiting to upload are also dropped from AllModels and the
                        // upload queue, UploadCount is decremented, and their local file is
                        // deleted.
                        if (f.HasSync == HasSync.UpLoad || f.HasSync == HasSync.UpLoading)
                        {
                            CloudGlobal.Instance.AllModels.Remove(f);
                            CloudGlobal.Instance.UploadListModels.Remove(f);
                            (this.DataContext as CloudFileModels).UploadCount--;
                            FileUtil.DeleteFile(f.ActualPath, true);
                        }
                        f.HasSync = HasSync.Delete;
                        // Only items with a nonzero Id go into the server request and the
                        // continuation state; items with Id 0 are removed locally only.
                        if (f.Id != 0)
                        {
                            deleteIds.Add(f.Id);
                            cloudExistModel.Add(f);
                        }
                        CloudGlobal.Instance.CloudFileModels.Remove(f);

                        // Every deleted item is recorded in deleteFiles, and each access here is
                        // made under a lock on the list itself.
                        lock (deleteFiles)
                        {
                            deleteFiles.Add(f);
                        }
                    });
                    CloudDiskWebInterfaces.Main.UserFileDelete(deleteIds)
                    .ContinueWith(DeleteFileEnd, cloudExistModel);//删除更新，体验优先 
                    popFileOperate.IsOpen = false;
                }
            }
            catch (Exception ex)
            {
                log.Error("BtnDelete_Click: ", ex);
            }
        }

        /// <summary>
        /// Downloads the target files into a folder the user picks; if the dialog is cancelled
        /// nothing changes and the popup stays open.
        /// </summary>
        public void BtnDownLoad_Click(object sender, RoutedEventArgs e)
        {
            List<CloudFileModel> fileModels = (e.OriginalSource as Control).DataContext as List<CloudFileModel>;
            if ((sender as Button).Name == "btnDownLoadMore")
            {
                fileModels = CloudGlobal.Instance.CloudFileModels.Where(g => g.IsSelect).ToList();
            }
            var folderPath = new System.Windows.Forms.FolderBrowserDialog();
            folderPath.Description = "选择保存路径";
            folderPath.RootFolder = Environment.SpecialFolder.Desktop;
            if (folderPath.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string savePath = folderPath.SelectedPath;
                fileModels.ForEach(f =>
                {
                    // The target path starts as the chosen folder plus the cloud name and is then
                    // passed through DataLayer.GetLocalName with that folder before
                    // DownloadContent uses it.
                    f.CopyToLocalPath = System.IO.Path.Combine(savePath, f.Name);
                    f.CopyToLocalPath = DataLayer.GetLocalName(savePath, f.CopyToLocalPath, 2, "");
                });
                this.DownloadContent(fileModels, true);
                popFileOperate.IsOpen = false;
                fileModels.ForEach(r => r.IsSelect = false);
                // Re-run with null arguments after the selection is cleared, so that handler must
                // accept nulls.
                this.CbSelectFile_Checked(null, null);
            }
        }

        /// <summary>
        /// Shows the move dialog modally with TimerData paused, then reloads the view.
        /// </summary>
        public void BtnMoveTo_Click(object sender, RoutedEventArgs e)
        {
            if (TimerData != null)
            {
                TimerData.Stop();
            }
            List<CloudFileModel> fileModels = (e.OriginalSource as Control).DataContext as List<CloudFileModel>;
            if ((sender as Button).Name == "btnMoveToMore")
            {
                fileModels = CloudGlobal.Instance.CloudFileModels.Where(g => g.IsSelect).ToList();
            }
            WinFileMove win = new WinFileMove(fileModels)
            {
                Owner = Window.GetWindow(this)
            };
            win.ShowDialog();
            if (TimerData != null)
            {
                TimerData.Start();
            }
            // With no search text the normal view is refreshed; during a search, LastCheckTime is
            // cleared before GetAllModel reloads the results.
            if (string.IsNullOrEmpty(txtSearch.Text))
            {
                ReflesUI();
            }
            else
            {
                this.LastCheckTime = null;
                GetAllModel();
                //搜索界面
            }
            this.CbSelectFile_Checked(null, null);
        }

        /// <summary>
        /// Blocks renaming while the item or, for a folder, anything inside it is downloading, or
        /// while anything inside a folder is uploading; otherwise switches the item into
        /// title-editing mode.
        /// </summary>
        private void BtnReName_Click(object sender, RoutedEventArgs e)
        {
            TimerData.Stop();
            CloudFileModel model = ((e.OriginalSource as Control).DataContext as List<CloudFileModel>).FirstOrDefault();
            if (model == null)
            {
                return;
            }
            // A folder gets a trailing backslash so the substring test matches only its contents:
            // with "D:\A\" a download at "D:\AB\x.pptx" does not block renaming folder "D:\A".
            string comparePath = model.IsDir ? model.ActualPath + "\\" : model.ActualPath;
            if (downLoadFiles.Exists(ge => ge.ActualPath.Contains(comparePath)))
            {
                MsgInfo msgInfo = new MsgInfo
                {
                    FirstMsg = SR.GetString("文件正在下载，不允许修改文件名！"),
                    Owner = Window.GetWindow(this),
                    BtnType = MessageBoxButton.OK,
                    BIcon = MessageBoxImage.Exclamation,
                    OkContent = SR.GetString("OK")
                };
                MateMessageBox.Show(msgInfo);
                return;
            }
            // The upload check applies only to folders; a file that is itself uploading can still
            // be renamed.
            if (CloudGlobal.Instance.UploadListModels.Exists(ge => ge.ActualPath.Contains(comparePath)) && model.IsDir)
            {
                MsgInfo msgInfo = new MsgInfo
                {
                    FirstMsg = SR.GetString("存在子文件正在上传，不允许修改文件夹！"),
                    Owner = Window.GetWindow(this),
                    BtnType = MessageBoxButton.OK,
                    BIcon = MessageBoxImage.Exclamation,
                    OkContent = SR.GetString("OK")
                };
                MateMessageBox.Show(msgInfo);
                return;
            }
            model.BshowUpdateTitle = true;
            popFileOperate.IsOpen = false;
        }

        #endregion

        #region 缩略面板操作
        /// <summary>
        /// Opens the operation popup for one item by wrapping it in a one-element list, so the same
        /// popup buttons serve both single items and the "...More" selection buttons.
        /// </summary>
        private void BtnMore_Click(object sender, RoutedEventArgs e)
        {
            Button btnMore = sender as Button;
            List<CloudFileModel> modesl = new List<CloudFileModel>();
            CloudFileModel model = (e.OriginalSource as Control).DataContext as CloudFileModel;
            modesl.Add(model);
            popFileOperate.DataContext = modesl;
            popFileOperate.HorizontalOffset = -70;
            CloudGlobal.Instance.ClearSelectModel();
            model.IsHover = true;

            // Edit is shown only in screen mode or with the whiteboard open, and only for .ppt or
            // .pptx files; the extension test ignores case.
            btnEdit.Visibility = (GlobalConfig.IsScreen == true || CloudGlobal.Instance.IsBoardOpen) && (Path.GetExtension(model.ActualPath).ToLower() == ".pptx" || Path.GetExtension(model.ActualPath).ToLower() == ".ppt") ? Visibility.Visible : Visibility.Collapsed;
            if (CloudGlobal.Instance.IsBoardOpen)
            {
                // With the whiteboard open, copy, move and rename are hidden; this handler does
                // not make them visible again.
                btnCopy.Visibility = btnMoveTo.Visibility = btnReName.Visibility = Visibility.Collapsed;
            }

            popFileOperate.PlacementTarget = btnMore;
            popFileOperate.Placement = PlacementMode.Bottom;
            // Clicking the same button again closes an open popup instead of reopening it.
            popFileOperate.IsOpen = popFileOperate.IsOpen == false ? true : false;

            // The button stops receiving mouse hits after opening the popup.
            btnMore.IsHitTestVisible = false;
            isLastbreadPath = true;//避免右键菜单关闭之后重新拉取数据
            e.Handled = true;
        }
        #endregion
        #region 控件面板操作
        /// <summary>
        /// Creates a folder named from DataLayer.GetName with base name "新建文件夹", checked against
        /// the current list, inside the folder chosen in the breadcrumb.
        /// </summary>
        public void BtnNewDirLv_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.TimerData != null)
                {
                    this.TimerData.Stop();
                }
                popLVMouseRightDown.IsOpen = false;
                parentControl.popNew.IsOpen = false;
                string dirName = DataLayer.GetName("新建文件夹", "", CloudGlobal.Instance.CloudFileModels.ToList(), 2, true, "");
                var model = CreateDirInit(dirName, true, true, this.CrumbPaths[breadPath.SelectedIndex].BindingData as CloudFileModel);
                // CreateDir is handed to BasicUtil.SetThreads with the model already built, so the
                // UI steps below do not wait for it.
                BasicUtil.SetThreads(() =>
                {
                    CreateDir(model, dirName);
                }, null);
                this.gridTool.Visibility = Visibility.Visible;
                this.largeFile.ScollToHome();
                CloudGlobal.Instance.ClearSelectModel();
            }
            catch (Exception ex)
            {
                log.Error("BtnNewDirLv_Click: " + ex.ToString());
            }
        }
        /// <summary>
        /// Creates an empty .pptx in the breadcrumb folder and queues it for upload. The name is
        /// chosen against the siblings in AllModels with the same ParentId, not only the visible
        /// list.
        /// </summary>
        public void BtnNewFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.TimerData != null)
                {
                    this.TimerData.Stop();
                }
                popLVMouseRightDown.IsOpen = false;
                parentControl.popNew.IsOpen = false;
                CloudFileModel parentModel = this.CrumbPaths[breadPath.SelectedIndex].BindingData as CloudFileModel;
                List<CloudFileModel> allModels = CloudGlobal.Instance.AllModels.ToList().Where(w => w.ParentId == parentModel.Id).ToList();
                // The name from GetName gets ".pptx" appended and is joined to the parent's
                // ActualPath with a backslash.
                string path = (this.CrumbPaths[breadPath.SelectedIndex].BindingData as CloudFileModel).ActualPath + "\\" + DataLayer.GetName("未命名课件", ".pptx", allModels, 2, false, "") + ".pptx";
                // A file already at that path is deleted, then OpenWrite followed by Close leaves
                // a zero-length file for UploadFileInit to read.
                if (File.Exists(path))
                {
                    FileUtil.DeleteFile(path, true);
                }
                File.OpenWrite(path).Close();
                UploadFileInit(path, new FileInfo(path), true, parentModel, true, true);
                this.gridTool.Visibility = Visibility.Visible;
                this.largeFile.ScollToHome();
                CloudGlobal.Instance.ClearSelectModel();
            }
            catch (Exception ex)
            {
                log.Error("BtnNewFile_Click: " + ex.ToString());
            }
        }
        #endregion

        /// <summary>
        /// isDownEdit is set before the switch and cleared only when no file is found.
        /// </summary>
        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            this.isDownEdit = true;
            this.popFileOperate.IsOpen = false;
            CloudFileModel file = ((e.OriginalSource as Control).DataContext as List<CloudFileModel>).FirstOrDefault();
            if (file == null)
            {
                this.isDownEdit = false;
                return;
            }
            // Same states as the click-to-open path in MouseUpClick, but without the IsOpen guard,
            // so Edit opens the file even when it is flagged open.
            switch (file.HasSync)
            {
                case HasSync.Not:
                    DownLoadFile(file);
                    break;
                case HasSync.DownLoad:
                    break;
                case HasSync.Normal:
                case HasSync.UpLoad:
                case HasSync.UpLoading:
                    this.OpenFile(file);
                    break;
                default:
                    break;
            }
        }

        //下载文件
        private void DownLoadFile(CloudFileModel file, bool isOpen = true)
        {
            file.HasSync = HasSync.DownLoad;
            if (!Directory.Exists(Path.GetDirectoryName(file.ActualPath)))
            {
                FileUtil.CreateDirectory(Path.GetDirectoryName(file.ActualPath));
            }
            file.IsOpen = isOpen;
            this.DownloadExternal(file);
            this.downLoadFiles.Add(file);
            file.IsHover = false;
            GernerMethod.SendDotModel(DotOperaType.文件选中操作_编辑, file.ActualPath);
        }

        /// <summary>
        /// Starts the executable from Constants.LocalFolder with the "runas" verb, which asks
        /// Windows for elevation and needs UseShellExecute set to true.
        /// </summary>
        private void StartProcessWithAdmini()
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            processStartInfo.FileName = "RGAddin.exe";
            processStartInfo.Verb = "runas";
            processStartInfo.WorkingDirectory = Constants.LocalFolder;
            processStartInfo.UseShellExecute = true;
            processStartInfo.Arguments = "/S";

            try
            {
                Process process = new Process
                {
                    EnableRaisingEvents = true,
                    StartInfo = processStartInfo
                };
                if (process.Start() == false)
                {
                    log.Debug("启动PPT安装插件脚本失败");
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                log.Error("StartProcessWithAdmini:" + ex);
            }
            catch (Exception ex)
            {
                log.Error("StartProcessWithAdmini:" + ex);
            }
        }
    }
}
