/*
 * Handles drops onto the file list in two ways. If the drag carries shell file paths and IsEmpty
 * is true, the paths go to UploadInit inside a waiting box, aimed at the folder under the pointer
 * when there is one. If it carries a CloudFileModel and lands on a folder, the code first checks
 * for files in use and then asks the server to move the item by id. On success it moves the local
 * file or folder and updates both the dragged model and its copy in
 * CloudGlobal.Instance.AllModels. Both paths are queued on the Dispatcher, and a move ends with
 * ReflesUI.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Cloud.WebInteraction;
using Com.Zenvelin.Cloud.Windows;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.MyMessage;
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;
using System.IO;
using System.Windows.Interop;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// FileListContent.xaml 的交互逻辑
    /// </summary>
    public partial class FileListContent : UserControl
    {
        #region Drop

        /// <summary>
        /// Handles both drop kinds: local files from the shell are uploaded, and a dragged
        /// CloudFileModel is moved into the folder it is dropped on. Exceptions
        /// thrown while dispatching are swallowed here.
        /// </summary>
        private void FileListContentDrop(object sender, DragEventArgs e)
        {
            try
            {
                // Only a directory model bound to the element under the pointer counts as a
                // target. Dropping on a file row or on empty space leaves this null.
                CloudFileModel moveParentModel = (e.OriginalSource as FrameworkElement)?.DataContext is CloudFileModel target && target.IsDir ? target : null;
                var dataObject = e.Data;
                if (dataObject.GetDataPresent(DataFormats.FileDrop) && true == IsEmpty)
                {
                    object file = dataObject.GetData(DataFormats.FileDrop);
                    CloudFileModel parentModel = null;
                    // BeginInvoke queues the work to run after this handler returns, so the
                    // surrounding catch only covers the code that queues it.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // With a folder target the upload is aimed at that folder and its hover
                        // state is cleared afterwards. Otherwise the third flag is true and no
                        // parent model is passed.
                        if (null != moveParentModel)
                        {
                            // The waiting box wraps the UploadInit call and is closed as soon as
                            // that call returns.
                            WaitingBox.Show(this, "上传中...", null, null, null);
                            this.UploadInit((string[])file, false, false, moveParentModel, true);
                            WaitingBox.CloseMsg(false);
                            moveParentModel.IsHover = false;
                        }
                        else
                        {
                            WaitingBox.Show(this, "上传中...", null, null, null);
                            this.UploadInit((string[])file, false, true, parentModel, true);
                            WaitingBox.CloseMsg(false);
                            if (null != parentModel)
                            {
                                parentModel.IsHover = false;
                            }
                        }
                    }));
                }
                // A file of the list dropped beside the folders goes nowhere.
                else if (null != moveParentModel && dataObject.GetDataPresent("CloudFileModel"))
                {
                    this.Dispatcher.BeginInvoke(new Action(async () =>
                    {
                        // The dragged model is read only when the queued work runs, not at drop
                        // time.
                        var file = dataObject.GetData("CloudFileModel") as CloudFileModel;
                        // Directories and single files use different in-use checks. If either
                        // check finds something in use, a message is shown and the move stops
                        // before the list or the server is touched.
                        if (file.IsDir && WinFileMove.IsUseFileInDir(file.ActualPath, false))
                        {
                            MateMessageBox.Show(new MsgInfo
                            {
                                FirstMsg = SR.GetString("文件正在使用，请关闭该文件并重试。"),
                                Owner = Window.GetWindow(this),
                                BtnType = MessageBoxButton.OK,
                                BIcon = MessageBoxImage.None,
                                OkContent = "我知道了"
                            });
                            return;
                        }
                        else if (!file.IsDir && WinFileMove.IsFileInUse(file.ActualPath))
                        {
                            MateMessageBox.Show(new MsgInfo
                            {
                                FirstMsg = SR.GetString("文件正在使用，请关闭该文件并重试。"),
                                Owner = Window.GetWindow(this),
                                BtnType = MessageBoxButton.OK,
                                BIcon = MessageBoxImage.None,
                                OkContent = "我知道了"
                            });
                            return; 
                        }
                        // The item leaves the shown list only when the search box is empty. This
                        // happens before the same-folder check and before the server call, so it
                        // is removed even if the move then stops or fails.
                        if (string.IsNullOrEmpty(txtSearch.Text))
                        {
                            CloudGlobal.Instance.CloudFileModels.Remove(file);
                        }
                        // Dropping an item onto its own path just refreshes the view, with no
                        // server call.
                        if (file.ActualPath == moveParentModel.ActualPath)
                        {
                            this.ReflesUI();
                            return;
                        }
                        // The server move is made by ids. On success, result.Content supplies the
                        // new name and modification date.
                        var result = await CloudDiskWebInterfaces.Main.UserFileMoveTo(file.Id, moveParentModel.Id);

                        if (result.Success)
                        {
                            try
                            {
                                // If the server returns no name, the item keeps its old local
                                // name.
                                if (string.IsNullOrEmpty(result.Content.Name))
                                {
                                    result.Content.Name = file.Name;
                                }
                                // For example, parent "D:\Cloud\Docs" and name "a.txt" give
                                // "D:\Cloud\Docs\a.txt".
                                string newPath = moveParentModel.ActualPath + @"\" + result.Content.Name;
                                // The local parent folder is created if needed, so the rename or
                                // move below has somewhere to go.
                                if (!Directory.Exists(moveParentModel.ActualPath))
                                {
                                    FileUtil.CreateDirectory(moveParentModel.ActualPath);
                                }
                                // The folder is renamed when the target does not exist yet and
                                // merged into it otherwise. The source path is then deleted in both cases.
                                if (file.IsDir && Directory.Exists(file.ActualPath))
                                {
                                    DirectoryInfo dir = new DirectoryInfo(file.ActualPath);
                                    if (!Directory.Exists(newPath))
                                    {
                                        dir.MoveTo(newPath);
                                    }
                                    else
                                    {
                                        MoveUpdateDir(file.ActualPath, newPath);
                                    }
                                    FileUtil.DelectDir(file.ActualPath, deleteFile: true);
                                }
                                else if (File.Exists(file.ActualPath) && file.HasSync != HasSync.DownLoad)
                                {
                                    // A local file is moved only if it exists and its HasSync is
                                    // not DownLoad.
                                    FileUtil.MoveFile(file.ActualPath, newPath);
                                }
                                // The dragged model is updated first. Then its twin in AllModels
                                // is found by Id and given the AllModels instance of the target
                                // folder, which may be null if that id is not there.
                                file.ParentId = moveParentModel.Id;
                                file.ParentModel = moveParentModel;
                                file.Name = result.Content.Name;
                                file.LastModifiedDate = result.Content.LastModifiedDate;
                                var nodeMode = CloudGlobal.Instance.AllModels.Find(a => a.Id == file.Id);

                                if (null != nodeMode)
                                {
                                    nodeMode.ParentId = moveParentModel.Id;
                                    nodeMode.ParentModel = CloudGlobal.Instance.AllModels.Find(a => a.Id == moveParentModel.Id);
                                    nodeMode.Name = result.Content.Name;
                                    nodeMode.LastModifiedDate = result.Content.LastModifiedDate;
                                }
                            }
                            catch (Exception ex)
                            {
                                // The server move has already succeeded at this point. Any error
                                // in the local move or model update is logged and reported with
                                // the in-use message.
                                log.Error("FileListCOntentDrop_File_DropIn: " + ex.ToString());
                                MateMessageBox.Show(new MsgInfo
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
                            // A failed server move shows the server's message and changes nothing
                            // locally.
                            MateMessageBox.Show(result.Message, "", MessageBoxButton.OK);
                        }

                        // Runs after both success and failure, but not after the early in-use
                        // returns.
                        this.ReflesUI();
                    }));
                }
            }
            catch (Exception ex)
            {
            }
        }
        #endregion
    }
}
