/*
 * Handles file selection, inline renaming, breadcrumb navigation and copy/paste for the cloud file
 * list. The checkbox handlers count the selected items in CloudGlobal.Instance.CloudFileModels and
 * switch the parent control's toolbar between the "more" panel and the upload panel. The rename
 * text box handlers work as a chain: enabling the box starts a tracked rename session, typing
 * validates the name and sets IsEnterSpecilWord, and losing focus commits the rename locally, then
 * on the server, rolling back on failure. Breadcrumb clicks set isLastbreadPath, which gates
 * SelectionChanged before it reloads the folder, and the size handler hides crumbs to fit. Copy
 * puts local paths or placeholder .copytmp files on the clipboard, and paste maps those
 * placeholders back to copyModel, downloading them or uploading real files.
 */
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Cloud.WebInteraction;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MyMessage;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;
using log4net;
using RG.WPF.Toolkit.Controls;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// 文件List内容
    /// </summary>
    public partial class FileListContent : UserControl
    {
        /// <summary>
        ///当文件夹被选择时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CbSelectFile_Checked(object sender, RoutedEventArgs e)
        {
            // A null sender marks a programmatic call, so the click statistic is sent only for
            // real user clicks; the rest of the refresh runs either way.
            log.Debug("Cloud CbSelectFile_Checked Begin");
            if (parentControl == null)
            {
                return;
            }

            if (sender != null)
            {
                GernerMethod.SendDotModel(DotOperaType.Click_FileList_CbSelect_Checked, SelectFileType.CheckSingle);
            }

            // Every item's checkbox is shown only while at least one item is selected and neither
            // the stylus flag nor the board flag is set, so clearing the last selection hides all
            // checkboxes again.
            CloudGlobal.Instance.CloudFileModels.ToList().ForEach(f =>
            {
                f.ShowCheck = (CloudGlobal.Instance.CloudFileModels.ToList().Exists(c => c.IsSelect) && !CloudGlobal.Instance.IsStylusOver
                && !CloudGlobal.Instance.IsBoardOpen);
            });
            // The count drives the toolbar: with one or more selected items the "more" actions
            // replace the upload button and the "已选：N" label appears; with zero the label is
            // emptied and hidden.
            int selectCount = CloudGlobal.Instance.CloudFileModels.Where(s => s.IsSelect).Count();
            if (selectCount > 0)
            {
                // UI changes are marshalled through the application dispatcher, because this
                // handler can also be called directly rather than from a WPF event.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    parentControl.wpMore.Visibility = Visibility.Visible;
                    parentControl.wpUploadNew.Visibility = Visibility.Collapsed;
                    (DataContext as CloudFileModels).SelectNum = "已选：" + selectCount.ToString();
                    this.rectSelectNum.Visibility = Visibility.Visible;
                }));
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    (DataContext as CloudFileModels).SelectNum = "";
                    parentControl.wpMore.Visibility = Visibility.Collapsed;
                    parentControl.wpUploadNew.Visibility = Visibility.Visible;
                    this.rectSelectNum.Visibility = Visibility.Collapsed;
                }));
            }
            log.Debug("Cloud CbSelectFile_Checked End");
        }

        /// <summary>
        /// Restores the operation popup to its default state when it closes: hover flags cleared,
        /// the anchor button clickable again, offsets zeroed and every action button re-enabled and
        /// visible, so the next opening starts from a clean layout.
        /// </summary>
        private void PopFileOperate_Closed(object sender, EventArgs e)
        {
            (popFileOperate.DataContext as List<CloudFileModel>).ForEach(f => { f.IsHover = false; });

            // The anchor button's hit testing is restored here, so it can reopen the popup after
            // this one has closed.
            Button btn = popFileOperate.PlacementTarget as Button;
            if (btn != null)
            {
                btn.IsHitTestVisible = true;
            }

            isFirstDown = true;
            popFileOperate.PlacementTarget = null;
            popFileOperate.HorizontalOffset = 0;
            popFileOperate.VerticalOffset = 0;

            btnDelete.IsEnabled = true;
            btnCopy.IsEnabled = true;
            btnDownLoad.IsEnabled = true;
            btnMoveTo.IsEnabled = true;

            btnCopy.Visibility = Visibility.Visible;
            btnMoveTo.Visibility = Visibility.Visible;
            btnShare.Visibility = Visibility.Visible;
            btnReName.Visibility = Visibility.Visible;
            btnEdit.Visibility = Visibility.Visible;
            isDownOnFiles = false;
            // Resetting the list's Tag and isDownOnFiles ends the press state that was recorded on
            // the file list.
            largeFile.listFiles.Tag = false;
        }

        /// <summary>
        /// Mirrors CbSelectFile_Checked without the statistic or the dispatcher call, so unchecking
        /// refreshes the checkbox visibility, the toolbar and the selection label in the same way.
        /// </summary>
        private void CbSelectFile_Unchecked(object sender, RoutedEventArgs e)
        {
            if (parentControl == null)
            {
                return;
            }

            CloudGlobal.Instance.CloudFileModels.ToList().ForEach(f =>
            {
                f.ShowCheck = (CloudGlobal.Instance.CloudFileModels.ToList().Exists(c => c.IsSelect) && !CloudGlobal.Instance.IsStylusOver
                && !CloudGlobal.Instance.IsBoardOpen);
            });
            int selectCount = CloudGlobal.Instance.CloudFileModels.Where(s => s.IsSelect).Count();
            if (selectCount > 0)
            {
                parentControl.wpMore.Visibility = Visibility.Visible;
                parentControl.wpUploadNew.Visibility = Visibility.Collapsed;
                (DataContext as CloudFileModels).SelectNum = "已选：" + selectCount.ToString();
                this.rectSelectNum.Visibility = Visibility.Visible;
            }
            else
            {
                parentControl.wpMore.Visibility = Visibility.Collapsed;
                parentControl.wpUploadNew.Visibility = Visibility.Visible;
                (DataContext as CloudFileModels).SelectNum = "";
                this.rectSelectNum.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Implements Shift range selection against an anchor, lastIndex, which a plain click
        /// records.
        /// </summary>
        private void CbSelectFile_LeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CloudFileModel file = (e.OriginalSource as FrameworkElement).DataContext as CloudFileModel;
            if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift)
            {
                // The previous selection is cleared first, so a Shift click replaces it with the
                // range instead of adding to it.
                CloudGlobal.Instance.ClearSelectModel();
                //Shift键区域选中
                int index = CloudGlobal.Instance.CloudFileModels.IndexOf(file);
                // Example: anchor 2, Shift click on 5 selects indices 2, 3 and 4; anchor 5, Shift
                // click on 2 selects 3, 4 and 5. The clicked item itself is left to its own
                // checkbox toggle.
                if (index >= lastIndex)
                {
                    for (int i = lastIndex; i < index; i++)
                    {
                        CloudGlobal.Instance.CloudFileModels[i].IsSelect = true;
                    }

                }
                else
                {
                    for (int i = index + 1; i <= lastIndex; i++)
                    {
                        CloudGlobal.Instance.CloudFileModels[i].IsSelect = true;
                    }
                }
            }
            else
            {
                //记录下选中的index
                this.lastIndex = CloudGlobal.Instance.CloudFileModels.IndexOf(file);
            }
        }

        /// <summary>
        /// 重命名文本框失去焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void TxtName_LostFocus(object sender, RoutedEventArgs e)
        {
            // Commits a rename when the text box loses focus; Enter in TxtName_KeyDown causes this
            // by moving focus away.
            CloudFileModel file = (e.OriginalSource as FrameworkElement).DataContext as CloudFileModel;

            try
            {
                if (file == null)
                {
                    log.Info("TxtName_LostFocus  File is Null");
                    return;
                }
                string newFileName;

                if (file.IsDir)
                {
                    newFileName = (sender as TextBox).Text;
                }
                else
                {
                    // For files the box holds only the base name, so the original extension is
                    // added back: text "summary" on "report.docx" gives "summary.docx". Folders
                    // use the text as it is.
                    newFileName = (sender as TextBox).Text + Path.GetExtension(file.Name);
                }

                // An unchanged name, a name marked invalid or conflicting by TxtName_TextChange,
                // or a blank box cancels the rename. The box is reset to the current name without
                // its extension and the cancel statistic is sent.
                if (file.Name == newFileName || file.IsEnterSpecilWord || string.IsNullOrWhiteSpace((sender as TextBox).Text))
                {
                    (sender as TextBox).Text = string.IsNullOrEmpty(Path.GetExtension(file.Name)) ? file.Name : file.Name.Replace(Path.GetExtension(file.Name), "");
                    newFileName = file.Name;
                    GernerMethod.SendDotModel(DotOperaType.FileListContent_FileRename_5, operaId);
                    return;
                }
                if (!file.IsDir)
                {
                    string extension = Path.GetExtension(file.Name);
                    if (!newFileName.EndsWith(extension)) // 防止名称中含有扩展名称
                    {
                        newFileName += extension;
                    }
                }

                // The folder is renamed locally first. If a folder with the new name already
                // exists, the move is skipped and the old folder is kept.
                bool movedLocally = false;
                // Folders are moved on disk only when they exist locally, and files only when they
                // exist locally and are not still waiting to download.
                if (file.IsDir && Directory.Exists(file.ActualPath))
                {
                    string dirName = Path.GetDirectoryName(file.ActualPath) + "\\" + newFileName;
                    DirectoryInfo d = new DirectoryInfo(file.ActualPath);
                    if (!Directory.Exists(dirName))
                    {
                        d.MoveTo(dirName);
                        movedLocally = true;
                        FileUtil.DelectDir(file.ActualPath, true);
                    }
                }
                else if (File.Exists(file.ActualPath) && file.HasSync != HasSync.DownLoad)
                {
                    FileUtil.MoveFile(file.ActualPath, Path.GetDirectoryName(file.ActualPath) + "\\" + newFileName);
                    movedLocally = true;
                }

                // The server rename runs after the local move, so the local change has to be
                // reversed if the server rejects it.
                UrlResult result = await CloudDiskWebInterfaces.Main.UserFileRename(file.Id, newFileName);

                // A server failure is still accepted for items in the upload or uploading state,
                // which are renamed only in local state.
                if (result.Success || file.HasSync == HasSync.UpLoad || file.HasSync == HasSync.UpLoading)
                {
                    // A pending upload entry is switched to LocalRename and given the new name, so
                    // the upload goes out under the new name.
                    if (CloudGlobal.Instance.UploadListModels.Contains(file))
                    {
                        CloudFileModel uploadModel = CloudGlobal.Instance.UploadListModels.Find(f => f.ActualPath == file.ActualPath);
                        uploadModel.HasSync = HasSync.LocalRename;
                        uploadModel.Name = newFileName;
                    }
                    // The same item is renamed in the AllModels cache and in the bound model, and
                    // the database row is updated only when a row with this id already exists.
                    CloudFileModel model = CloudGlobal.Instance.AllModels.Find(f => f.Id == file.Id);
                    if (model != null)
                    {
                        model.Name = newFileName;
                    }

                    file.Name = newFileName;
                    if (CloudGlobal.Bll.Find("id", file.Id) != null)
                    {
                        CloudGlobal.Bll.UpdateById(file.ToSqlitModel());
                    }
                    GernerMethod.SendDotModel(DotOperaType.FileListContent_FileRename_6, operaId);
                }
                else
                {
                    GernerMethod.SendDotModel(DotOperaType.FileListContent_FileRename_7, operaId);
                    // The rollback runs only if the local move above actually happened; it moves
                    // the item from the new name back to the original path.
                    if (movedLocally)
                    {
                        FileUtil.MoveFile(Path.GetDirectoryName(file.ActualPath) + "\\" + newFileName, file.ActualPath);
                    }
                    MateMessageBox.Show(new MsgInfo() { FirstMsg = SR.GetString("云端重命名失败！"), Owner = Window.GetWindow(this), BtnType = MessageBoxButton.OK, BIcon = MessageBoxImage.Exclamation, OkContent = SR.GetString("OK") });
                }
            }
            catch (Exception ex)
            {
                // Any exception, for example from moving a file that is open elsewhere, reports
                // the file as open and logs the exception.
                MateMessageBox.Show(new MsgInfo() { FirstMsg = SR.GetString("文件已打开，请关闭后再重命名！"), Owner = Window.GetWindow(this), BtnType = MessageBoxButton.OK, BIcon = MessageBoxImage.Exclamation, OkContent = SR.GetString("OK") });

                log.Error("TxtName_LostFocus重命名：" + ex.ToString());
                GernerMethod.SendDotModel(DotOperaType.FileListContent_FileRename_7, operaId);
            }
            finally
            {
                // Editing and selection flags are cleared on every path, including cancel and
                // error, so the item leaves rename mode.
                if (file != null)
                {
                    file.BshowUpdateTitle = false;
                    file.IsEnterSpecilWord = false;
                    file.IsHover = false;
                    file.IsSelect = false;
                }

                // TimerData is restarted on every path through this method, whatever the result of
                // the rename.
                if (TimerData != null)
                {
                    TimerData.Start();
                }
            }
        }

        /// <summary>
        /// Runs when the rename box is switched on: a move from disabled to enabled starts a rename
        /// session with a new operaId, which the later rename statistics share.
        /// </summary>
        private void TxtName_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox txtName = sender as TextBox;
            if (!(bool)e.OldValue)
            {
                operaId = Guid.NewGuid().ToString();
                GernerMethod.SendDotModel(DotOperaType.FileListContent_FileRename_3, operaId);
                txtName.Focus();
                txtName.SelectionStart = 0;
                // Focus goes to the box with its whole text selected, so typing replaces the name
                // at once.
                if ((sender as TextBox).DataContext is CloudFileModel)
                {
                    txtName.SelectionLength = txtName.Text.Length;
                }
            }
        }

        /// <summary>
        /// Covers a box that is created already enabled, where IsEnabledChanged never fires, by
        /// giving it the same focus and selection.
        /// </summary>
        private void TxtName_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox txtName = sender as TextBox;
            if (txtName.IsEnabled)
            {
                txtName.Focus();
                txtName.SelectionStart = 0;
                txtName.SelectionLength = txtName.Text.Length;
            }
        }

        /// <summary>
        /// 重命名文本框键盘按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtName_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits by moving focus to btnNew, which raises LostFocus. While the name is
            // marked invalid, Enter does nothing and the user stays in the box.
            if (e.Key == Key.Return && !((sender as TextBox).DataContext as CloudFileModel).IsEnterSpecilWord)
            {
                parentControl.btnNew.Focus();
            }
        }

        /// <summary>
        /// 重命名常见过滤
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtName_TextChange(object sender, TextChangedEventArgs e)
        {

            // Validates on each keystroke and stores the result on the model. IsEnterSpecilWord
            // both drives the tooltip and makes TxtName_LostFocus cancel.
            CloudFileModel file = (e.OriginalSource as Control).DataContext as CloudFileModel;
            if (file == null)
            {
                return;
            }
            // The name is checked with the original extension added back and trimmed, matching the
            // name that TxtName_LostFocus would commit.
            string curName = (sender as TextBox).Text + System.IO.Path.GetExtension(file.Name);
            if (curName != null)
            {
                curName = curName.Trim();
            }
            // Names containing characters that file names forbid are flagged first, and the
            // duplicate check is skipped for them.
            file.IsEnterSpecilWord = RegularUtil.IsFolderFileChar(curName);
            if (file.IsEnterSpecilWord)
            {
                file.TootipString = "文件名不能包含下列任何字符：\r\n \\ / : * ? “ < > |";
                return;
            }

            // Duplicates are matched case-insensitively against other items of the same kind in
            // the current list. Example: renaming "a.txt" with the text "B" conflicts when "b.txt"
            // is listed, but not when a folder named "b.txt" exists.
            IEnumerable<CloudFileModel> items = CloudGlobal.Instance.CloudFileModels.Where(w => w.Name.ToLower() == curName.ToLower() && w.IsDir == file.IsDir && w != file);
            if (items != null && items.Count() > 0)
            {
                if (file.IsDir)
                {
                    file.TootipString = "文件夹名冲突";
                }
                else
                {
                    file.TootipString = "文件名冲突";
                }

                file.IsEnterSpecilWord = true;
            }
        }

        /// <summary>
        /// 是否进入最后的bread处理
        /// </summary>
        public void PopupOpen(object sender, EventArgs e)
        {
            // Setting this flag lets the next breadcrumb SelectionChanged perform navigation.
            isLastbreadPath = true;
        }

        /// <summary>
        /// Marking the right-click as handled keeps it from bubbling to parent elements that listen
        /// for it.
        /// </summary>
        private void UploadShowList_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void BreadPath_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click on the "..." crumb does not arm navigation, so selecting the collapsed
            // placeholder does not load a folder.
            Crumb crumb = (e.OriginalSource as FrameworkElement).DataContext as Crumb;
            if (crumb != null && crumb.Address == "...")
            {
                return;
            }
            isLastbreadPath = true;
        }

        /// <summary>
        /// 面包屑点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BreadPath_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {


            // Navigation needs a preceding click or popup opening, a non-empty user model, and a
            // target other than index 1, the crumb that ContentControl_SizeChanged hides or shows
            // as a placeholder.
            if (!isLastbreadPath || CloudGlobal.CloudUserModel.IsEmpty() || (sender as BreadcrumbNavigation).SelectedIndex == 1)
            {
                return;
            }

            // The flag is consumed here and stays set only while one of the three popups is still
            // open.
            isLastbreadPath = (parentControl != null) && (parentControl.popNew.IsOpen || popFileOperate.IsOpen || popLVMouseRightDown.IsOpen);
            // At the root crumb the back button is enabled only while a search text is present;
            // for deeper crumbs it is always enabled.
            if ((sender as BreadcrumbNavigation).SelectedIndex == 0)
            {
                if (parentControl != null)
                {
                    btnBack.IsEnabled = !string.IsNullOrEmpty(txtSearch.Text);
                }
                else
                {
                    btnBack.IsEnabled = false;
                }
            }
            else
            {
                btnBack.IsEnabled = true;
            }

            if (IsLoaded)
            {
                // A null event argument means a direct call: the list is then reloaded without
                // being cleared, without the loading box and without the delay.
                if (e != null)
                {
                    largeFile.ScollToHome();
                    CloudGlobal.Instance.CloudFileModels.Clear();
                    gridEmpty.Visibility = Visibility.Collapsed;
                    WaitingBox.ShowTransparent(this, "加载中...");

                    if (GlobalConfig.IsScreen == true)
                    {
                        log.Debug("大屏点击进入目录，延迟800毫秒，防止双击误开其它文件");
                        // On large-screen devices the load waits 800 ms so that the second tap of
                        // a double tap does not open a file in the new folder.
                        await Task.Delay(800);
                    }
                }

                if ((sender as BreadcrumbNavigation).SelectedIndex != -1)
                {
                    CloudFileModel file = CrumbPaths[(sender as BreadcrumbNavigation).SelectedIndex].BindingData as CloudFileModel;
                    if (file == null && e != null)
                    {
                        e.Handled = true;
                        return;
                    }
                    // The folder bound to the selected crumb is reloaded by its id.
                    RefleshFiles(file.Id, file);
                }
            }
        }

        /// <summary>
        /// Fits the breadcrumb into the toolbar. The budget is gridTool width minus 260 minus the
        /// file-type box width, and each visible crumb costs its text width plus 15, or a flat 175
        /// when that exceeds 162.
        /// </summary>
        private void ContentControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.CrumbPaths.Count > 2)
            {
                double width = 0;
                int visible = 0;

                foreach (Crumb crumb in CrumbPaths)
                {
                    crumb.Width = gridTool.ActualWidth - 260 - cbxFileType.ActualWidth;
                    crumb.IsVisibility = true;

                }
                // Crumb 1 starts hidden, and it reappears as soon as anything has to be collapsed.
                CrumbPaths[1].IsVisibility = false;
                Typeface tf = new Typeface(breadPath.FontFamily, breadPath.FontStyle, breadPath.FontWeight, breadPath.FontStretch);
                foreach (Crumb crumb in CrumbPaths)
                {
                    if (crumb.IsVisibility)
                    {
                        FormattedText text = new FormattedText(crumb.Address, Thread.CurrentThread.CurrentCulture, breadPath.FlowDirection, tf, breadPath.FontSize, breadPath.Foreground);

                        if (text.Width + 15 <= 162)
                        {
                            width += text.Width + 15;
                        }
                        else
                        {
                            width += 175;
                        }
                        // On overflow, the crumb after the last hidden one is hidden and crumb 1
                        // is shown. Example: budget 400, crumb 0 costs 115, crumb 2 costs 175 and
                        // crumb 3 costs 175, giving 465. Crumb 2 is hidden, which subtracts 175,
                        // and crumb 1's cost is added.
                        if (width > gridTool.ActualWidth - 260 - cbxFileType.ActualWidth)
                        {
                            for (int i = 0; i < CrumbPaths.Count; i++)
                            {
                                if (!CrumbPaths[i].IsVisibility)
                                {
                                    visible = i;
                                }
                            }
                            // The loop stops when no crumb is left to hide after the last hidden
                            // one.
                            if (visible + 1 >= CrumbPaths.Count)
                            {
                                break;
                            }
                            CrumbPaths[visible + 1].IsVisibility = false;
                            FormattedText text1 = new FormattedText(CrumbPaths[visible + 1].Address, Thread.CurrentThread.CurrentCulture, this.FlowDirection, tf, this.FontSize, this.Foreground);

                            if (text1.Width + 15 <= 162)
                            {
                                width = width - text1.Width - 15;
                            }
                            else
                            {
                                width -= 175;
                            }
                            if (!CrumbPaths[1].IsVisibility)
                            {
                                FormattedText text2 = new FormattedText(CrumbPaths[1].Address, Thread.CurrentThread.CurrentCulture, this.FlowDirection, tf, this.FontSize, this.Foreground);
                                width += text2.Width + 15;
                            }

                            CrumbPaths[1].IsVisibility = true;
                        }
                    }
                }
            }
        }

        private void ListFiles_PriviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            log.Debug("Cloud ListFiles_PriviewMouseLeftButtonDown");
            // With Ctrl or Shift held and the left button down, the shared mouse-down logic is
            // skipped, so modifier clicks are left to the list's own selection handling.
            if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control ||
                System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift)
            {
                if (e.LeftButton == MouseButtonState.Pressed) // 按着ctrl或者shift并且是左键被按下
                {
                    return;
                }
            }
            FilePreviewMouseDown(sender, e);
        }

        private void CbStyleTypeChanged(object sender, RoutedEventArgs e)
        {
            // The statistic records the view style as 1 when the toggle is checked and 2
            // otherwise.
            GernerMethod.SendDotModel(DotOperaType.FileListLv_CbStyleType, cbStyleType.IsChecked == true ? 1 : 2);
        }

        /// <summary>
        /// 复制
        /// </summary>
        public void BtnCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The copy targets are the hovered item (from the operation popup) and all
                // selected items.
                var items = CloudGlobal.Instance.CloudFileModels.Where(c => c.IsHover || c.IsSelect);
                if (items.Count() > 0)
                {
                    // copyModel keeps the source models, so a later paste can map placeholders
                    // back to cloud items.
                    copyModel = new List<CloudFileModel>(items);
                    StringCollection filesList = new StringCollection();
                    items.ToList().ForEach(f =>
                    {
                        if (File.Exists(f.ActualPath) || Directory.Exists(f.ActualPath))
                        {
                            filesList.Add(f.ActualPath);
                        }
                        else
                        {
                            // An item without a local copy is represented by an empty
                            // "<name>.copytmp" file in the temp folder, and its path is stored in
                            // CopyTempPath so the paste handler can find the item again.
                            string copytempPath = Path.Combine(Constants.TempFolder, f.Name + ".copytmp");
                            f.CopyTempPath = copytempPath;
                            FileUtil.CreateFile(copytempPath);
                            filesList.Add(copytempPath);
                        }
                    });
                    // Putting the list on the clipboard as a file drop list also lets other
                    // programs receive the locally present files.
                    System.Windows.Clipboard.SetFileDropList(filesList);
                    popFileOperate.IsOpen = false;
                    CloudGlobal.Instance.ClearSelectModel();
                }

            }
            catch (Exception ex)
            {
                log.Error("Cloud BtnCopy_Click:" + ex.ToString());
            }
        }

        /// <summary>
        /// 粘贴
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnPasteLv_Click(object sender, RoutedEventArgs e)
        {

            if (System.Windows.Clipboard.ContainsFileDropList())
            {
                var items = System.Windows.Clipboard.GetFileDropList();
                List<string> fileNames = new List<string>();
                foreach (var item in items)
                {
                    fileNames.Add(item);
                }

                // The destination is the folder bound to the current breadcrumb crumb.
                CloudFileModel parentModel = CrumbPaths[breadPath.SelectedIndex].BindingData as CloudFileModel;
                // The paste runs through BasicUtil.SetThreads with a copied list of names, and its
                // exceptions are only logged.
                BasicUtil.SetThreads(new System.Action(() =>
                {
                    try
                    {
                        foreach (string filePath in fileNames)
                        {
                            // A placeholder from this control is matched back to its source model
                            // by CopyTempPath and copied by downloading it into the destination.
                            if (Path.GetExtension(filePath).Equals(".copytmp") && copyModel != null)
                            {
                                CloudFileModel item = copyModel.FirstOrDefault(f => filePath == f.CopyTempPath);

                                string fileName = item.Name;

                                if (item.IsDir)
                                {
                                    // Folders always get a " - 副本" name, while files get one only
                                    // when their name already exists in the current list, and then
                                    // the extension is kept at the end.
                                    fileName = DataLayer.GetName(item.Name + " - 副本", Path.GetExtension(item.Name), CloudGlobal.Instance.CloudFileModels.ToList(), 2, true);

                                }
                                else if (CloudGlobal.Instance.CloudFileModels.ToList().Exists(g => g.Name == item.Name))
                                {
                                    fileName = DataLayer.GetName(Path.GetFileNameWithoutExtension(item.Name) + " - 副本", Path.GetExtension(item.Name), CloudGlobal.Instance.CloudFileModels.ToList(), 2) + Path.GetExtension(item.Name);
                                }

                                // Pasting a folder into itself shows a message and returns from
                                // the whole paste, so any remaining clipboard entries are skipped.
                                if (item.Id == parentModel.Id)
                                {
                                    MateMessageBox.Show("目标文件夹是源文件夹", "", MessageBoxButton.OK);
                                    return;
                                }
                                item.CopyToLocalPath = Path.Combine(parentModel.ActualPath, fileName);
                                item.CopyParentModel = parentModel;

                                DownloadContent(new List<CloudFileModel>() { item }, true);
                            }
                            else
                            {
                                // Any other clipboard path is treated as a real local file and
                                // uploaded into the destination folder, one item at a time, with a
                                // waiting box shown during each upload.
                                WaitingBox.Show(this, "上传中...", null);
                                UploadInit(new string[] { filePath }, false, true, parentModel);
                                WaitingBox.CloseMsg(false);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("粘贴文件出错：" + ex.ToString());
                    }
                }));

                GernerMethod.SendDotModel(DotOperaType.OpenRightMenu_ListView, OperaFileType.PasteFile);
            }
            // Selection is cleared and the context menu is closed even when the clipboard held no
            // files.
            CloudGlobal.Instance.ClearSelectModel();
            popLVMouseRightDown.IsOpen = false;
        }
    }
}
