/*
 * Builds a folder picker from the folders in CloudGlobal.Instance.AllModels under a root made
 * locally. Each chosen item is moved on the server first and on disk after. The in-memory models
 * and the local database copy are then updated. An item that is busy or fails is reported in a
 * message box and skipped; the rest go on.
 */
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Cloud.WebInteraction;
using Com.Zenvelin.MyMessage;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Com.Zenvelin.Cloud.Windows
{
    /// <summary>
    /// "Move to": the user picks a folder of the cloud and the files are moved there, on the
    /// server and on disk. A file that is open elsewhere stays where it is.
    /// </summary>
    public class WinFileMove : Window
    {
        private readonly List<CloudFileModel> files;
        private readonly TreeView tree = new TreeView { Margin = new Thickness(16) };

        public WinFileMove(List<CloudFileModel> files)
        {
            // A null list is treated as nothing to move.
            this.files = files ?? new List<CloudFileModel>();
            Title = SR.GetString("移动到");
            Width = 420;
            Height = 480;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            ResizeMode = ResizeMode.NoResize;

            // The root is made here with Id 0, so top-level folders are those with ParentId 0; it
            // is also the default target.
            CloudFileModel root = new CloudFileModel { Id = 0, ParentId = -1, Name = "我的课件", IsDir = true };
            TreeViewItem rootItem = AddFolder(tree.Items, root);
            rootItem.IsExpanded = true;
            rootItem.IsSelected = true;

            Button ok = new Button { Content = SR.GetString("确定"), Width = 96, Margin = new Thickness(8), IsDefault = true };
            Button cancel = new Button { Content = SR.GetString("取消"), Width = 96, Margin = new Thickness(8), IsCancel = true };
            ok.Click += async (s, e) =>
            {
                ok.IsEnabled = false;
                // The button is disabled at once so a second click cannot start a second move;
                // with nothing selected, the root is used. The dialog closes with true after the
                // loop, whatever each item's outcome.
                await MoveTo((tree.SelectedItem as TreeViewItem)?.Tag as CloudFileModel ?? root);
                DialogResult = true;
            };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(tree);
            Content = panel;
        }

        /// <summary>
        /// The folder and, below it, its sub-folders; the folders being moved are left out, so
        /// nothing moves into itself.
        /// </summary>
        private TreeViewItem AddFolder(ItemCollection items, CloudFileModel folder)
        {
            TreeViewItem item = new TreeViewItem { Header = folder.Name, Tag = folder };
            items.Add(item);
            // ToList takes a snapshot of the query before recursing; each child gets folder as its
            // ParentModel before its own children are added.
            foreach (CloudFileModel child in CloudGlobal.Instance.AllModels.Where(m => m.IsDir && m.ParentId == folder.Id && !files.Exists(f => f.Id == m.Id)).ToList())
            {
                child.ParentModel = folder;
                AddFolder(item.Items, child);
            }
            return item;
        }

        private async System.Threading.Tasks.Task MoveTo(CloudFileModel target)
        {
            // Items already in the target are skipped without a request.
            foreach (CloudFileModel file in files.Where(f => f.ParentId != target.Id))
            {
                // A folder counts as busy if any file anywhere below it is open; a busy item is
                // not sent to the server.
                if (file.IsDir ? IsUseFileInDir(file.ActualPath, false) : IsFileInUse(file.ActualPath))
                {
                    MateMessageBox.Show(new MsgInfo { FirstMsg = SR.GetString("文件正在使用，请关闭该文件并重试。") + file.Name, Owner = this, BtnType = MessageBoxButton.OK, OkContent = "我知道了" });
                    continue;
                }
                ResultBase<CloudFileModel> result = await CloudDiskWebInterfaces.Main.UserFileMoveTo(file.Id, target.Id);
                if (!result.Success || result.Content == null)
                {
                    MateMessageBox.Show(result.Message, "", MessageBoxButton.OK);
                    continue;
                }
                // The server's name is used because the move may rename the item; an empty name
                // keeps the old one.
                string name = string.IsNullOrEmpty(result.Content.Name) ? file.Name : result.Content.Name;
                string newPath = Path.Combine(target.ActualPath, name);
                FileUtil.CreateDirectory(target.ActualPath);
                // The disk follows the server: a folder is moved only if it exists and the new
                // path is free; a file is moved only when it is present and not in a download
                // state.
                if (file.IsDir && Directory.Exists(file.ActualPath) && !Directory.Exists(newPath))
                {
                    Directory.Move(file.ActualPath, newPath);
                }
                else if (File.Exists(file.ActualPath) && file.HasSync != HasSync.DownLoad && file.HasSync != HasSync.DownLoading)
                {
                    FileUtil.MoveFile(file.ActualPath, newPath);
                }
                // The passed model and the one in AllModels may be different objects or the same
                // one; Distinct updates each once, and null is dropped when AllModels lacks the
                // item.
                foreach (CloudFileModel model in new[] { file, CloudGlobal.Instance.AllModels.Find(a => a.Id == file.Id) }.Where(m => m != null).Distinct())
                {
                    model.ParentId = target.Id;
                    model.ParentModel = target;
                    model.Name = name;
                    model.LastModifiedDate = result.Content.LastModifiedDate;
                }
                // Only a record already in the local database is updated.
                if (CloudGlobal.Bll.FindModel(file.Id) != null)
                {
                    CloudGlobal.Bll.UpdateById(file.ToSqlitModel());
                }
            }
        }

        /// <summary>
        /// True when a file in the folder (only its own files with topDirectoryOnly) is open in
        /// another program.
        /// </summary>
        public static bool IsUseFileInDir(string dir, bool topDirectoryOnly)
        {
            // A missing folder is not busy; Any stops at the first file found in use.
            return Directory.Exists(dir) && Directory.EnumerateFiles(dir, "*", topDirectoryOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories).Any(IsFileInUse);
        }

        /// <summary>
        /// True when another program holds the file open.
        /// </summary>
        public static bool IsFileInUse(string path)
        {
            // A missing file is not in use.
            if (!File.Exists(path))
            {
                return false;
            }
            try
            {
                // Opening with FileShare.None fails with IOException while another handle is open,
                // which is read as in use.
                using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }
    }
}
