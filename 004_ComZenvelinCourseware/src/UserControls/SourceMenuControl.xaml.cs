/*
 * Lets the user pick a stage, subject, textbook version and book from cascading combo boxes in a
 * popup, then shows that book's chapter tree and loads the courseware for the chosen chapter. Each
 * combo's SelectionChanged handler filters the next list by the chosen parent id and restores the
 * user's saved choice, so one change ripples down to CbBooks_SelectionChanged and GetChaptersList.
 * Selecting a chapter leaf clears the shared CoursewareGlobal collection and requests that
 * chapter's courseware. GetCoursewareDataEnd then fills the LargeFileList, which is found by name
 * in the enclosing Grid. Thumbnails are then fetched item by item into Constants.ThumbsFolder and
 * linked through SnapThumbsFilePath.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Courseware.Dictionaries;
using Com.Zenvelin.Courseware.Interaction.DataModel;
using Com.Zenvelin.Courseware.UIContent;
using Com.Zenvelin.Courseware.ViewModels;
using Com.Zenvelin.Courseware.WebInteraction;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Com.Zenvelin.Courseware.UserControls
{
    public partial class SourceMenuControl : UserControl
    {
        #region 数据定义
        /// <summary>
        /// Subjects are filtered by StageId, so the subject handler expects this list to be filled
        /// before a stage is selected.
        /// </summary>
        public List<SubjectsMsg> SubjectsList;
        /// <summary>
        /// Versions are filtered by ParentId against the selected subject id.
        /// </summary>
        public List<VersionsMsg> VersionsList;
        /// <summary>
        /// Books are filtered by ParentId against the selected version id.
        /// </summary>
        public List<BooksMsg> BooksList;
        /// <summary>
        /// Replaced by each successful GetChapters response and used as the tree's ItemsSource.
        /// </summary>
        public List<ChaptersMsg> ChaptersLists;

        /// <summary>
        /// One logger for the class, named after the declaring type.
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion
        public SourceMenuControl()
        {
            InitializeComponent();
            this.Unloaded += SourceMenuControl_Unloaded;
        }
        private void SourceMenuControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Restores the select button, which BtnSelect_Click disables while the popup is open,
            // so it still responds if the control is loaded again.
            this.btnSelect.IsHitTestVisible = true;
        }
        private void CbStages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox cbx = sender as System.Windows.Controls.ComboBox;
            // Replacing ItemsSource clears the selection and raises this event with SelectedIndex
            // -1, so that case is ignored here, as is a missing subject list. SelectedValue is
            // unboxed as long, so the stage value path must hold a long.
            if (cbx.SelectedIndex < 0 || SubjectsList.Count <= 0) { return; }
            //显示科目列表
            List<SubjectsMsg> subjs = new List<SubjectsMsg>(SubjectsList.Where(w => w.StageId == (long)cbx.SelectedValue));
            cbSubjects.ItemsSource = subjs;
            cbSubjects.DisplayMemberPath = "SubjectName";
            cbSubjects.SelectedValuePath = "SubjectId";

            int index = 0;
            // The saved choice is stored under the key "Subject" plus the user id, for example
            // "Subject42" for user 42. Without a saved choice, the first subject on the user's
            // profile is used instead.
            if (long.TryParse(DataLayer.Instance.GetConfig("Subject" + CoursewareGlobal.CoursewareUserModel.Id.ToString()), out long subjectId))
            {
                index = subjs.FindIndex(x => x.SubjectId == subjectId);
            }
            else if (CoursewareGlobal.CoursewareUserModel.Subjects != null && CoursewareGlobal.CoursewareUserModel.Subjects.Count > 0)
            {
                index = subjs.FindIndex(x => x.SubjectId == CoursewareGlobal.CoursewareUserModel.Subjects[0].SubjectId);
            }
            // FindIndex returns -1 when the saved id is not under this stage, so the first item is
            // chosen. Setting the index raises CbSubjects_SelectionChanged and continues the
            // cascade.
            cbSubjects.SelectedIndex = index < 0 ? 0 : index;
        }

        private void CbSubjects_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbx = sender as System.Windows.Controls.ComboBox;
            // Same -1 guard as the stage handler. Versions are looked up only by the saved
            // "Version" key and fall back to the first entry.
            if (cbx.SelectedIndex < 0 || VersionsList.Count <= 0) { return; }
            //显示版本列表
            List<VersionsMsg> versionsmsgs = new List<VersionsMsg>(VersionsList.Where(w => w.ParentId == (long)cbx.SelectedValue));
            cbVersions.ItemsSource = versionsmsgs;
            cbVersions.DisplayMemberPath = "Name";
            cbVersions.SelectedValuePath = "Id";
            int index = 0;
            if (long.TryParse(DataLayer.Instance.GetConfig("Version" + CoursewareGlobal.CoursewareUserModel.Id.ToString()), out long versionId))
            {
                index = versionsmsgs.FindIndex(x => x.Id == versionId);
            }
            cbVersions.SelectedIndex = index < 0 ? 0 : index;
        }

        private void CbVersions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox cbx = sender as System.Windows.Controls.ComboBox;
            // Same guard. Setting cbBooks.SelectedIndex below raises CbBooks_SelectionChanged,
            // which loads the chapters.
            if (cbx.SelectedIndex < 0 || BooksList.Count <= 0) { return; }
            //显示册目列表
            List<BooksMsg> booksmsgs = new List<BooksMsg>(BooksList.Where(w => w.ParentId == (long)cbx.SelectedValue));
            cbBooks.ItemsSource = booksmsgs;
            cbBooks.DisplayMemberPath = "Name";
            cbBooks.SelectedValuePath = "Id";
            int index = 0;
            if (long.TryParse(DataLayer.Instance.GetConfig("Book" + CoursewareGlobal.CoursewareUserModel.Id.ToString()), out long bookId))
            {
                index = booksmsgs.FindIndex(x => x.Id == bookId);
            }
            cbBooks.SelectedIndex = index < 0 ? 0 : index;
        }
        /// <summary>
        /// 选择教材版本确认按钮
        /// </summary>
        private void BtnEnter_Click(object sender, RoutedEventArgs e)
        {
            // With no book selected there is nothing to confirm, and the popup stays open.
            if (cbBooks.SelectedIndex < 0)
            {
                log.Info("未选择年级册别，确认无效。");
                return;
            }
            this.popupSelectTeachingMsg.IsOpen = false;
            // Compares the shown texts with the concatenated combo texts. For example, "Grade
            // 7"+"Math" and "V1"+"Book A" equal "Grade 7MathV1Book A", so nothing changed and the
            // method returns with the popup closed.
            bool teachChange = !(txtStageSubject.Text + txtVersionBook.Text).Equals(cbStages.Text + cbSubjects.Text + cbVersions.Text + cbBooks.Text);
            if (teachChange == false) { return; }

            // The old book's courseware must not stay visible while the new chapters load.
            CoursewareGlobal.Instance.CoursewareModels.Clear();              //清空列表中课件
            CoursewareGlobal.Instance.IsEmpty = false;                       //设置列表状态，否则进入列表时无数据
            this.txtStageSubject.Text = cbStages.Text + cbSubjects.Text;     //显示新的年级科目
            this.txtVersionBook.Text = cbVersions.Text + cbBooks.Text;       //显示新的教材版本册别
            // isUserCheck is true here, so GetChaptersList rebinds the tree and selects the first
            // leaf even though the tree already has items.
            GetChaptersList((long)cbBooks.SelectedValue, teachChange);       //显示章节列表
            //滚动到顶部
            ScrollViewer ScrollInfo = ControlsTool.FindVisualChild<ScrollViewer>(treevMenu, false);
            ScrollInfo?.ScrollToHome();

            // Binds whatever chapter list is held now. GetChaptersList binds the fetched list
            // again after its await completes.
            treevMenu.ItemsSource = ChaptersLists;
            //保存本地文件
            string userId = CoursewareGlobal.CoursewareUserModel.Id.ToString();
            // These keys are read back by the combo handlers to preselect the same choices the
            // next time.
            DataLayer.Instance.SetConfig("Stage" + userId, cbStages.SelectedValue.ToString());
            DataLayer.Instance.SetConfig("Subject" + userId, cbSubjects.SelectedValue.ToString());
            DataLayer.Instance.SetConfig("Version" + userId, cbVersions.SelectedValue.ToString());
            DataLayer.Instance.SetConfig("Book" + userId, cbBooks.SelectedValue.ToString());
        }
        private void CbBooks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox cbx = sender as System.Windows.Controls.ComboBox;
            if (cbx.SelectedIndex < 0) { return; }
            // Loads the chapters as soon as a book is picked. Without isUserCheck, the tree is
            // bound only if it has no items yet.
            long bookId = (long)cbx.SelectedValue;
            GetChaptersList(bookId);
        }

        /// <summary>
        /// Runs asynchronously, so callers continue before the chapters arrive. Either outcome
        /// closes the waiting box.
        /// </summary>
        private async void GetChaptersList(long bookId, bool isUserCheck = false)
        {
            var r = await CoursewareWebInterfaces.Main.GetChapters(bookId);
            if (r.Success)
            {
                this.ChaptersLists = r.Content;
                // On first load, or after a confirmed change, the header texts are refreshed and
                // the first leaf is selected. Otherwise only the empty flag may be set.
                if (treevMenu.ItemsSource == null || isUserCheck)
                {
                    CoursewareGlobal.Instance.IsEmpty = false;
                    this.txtStageSubject.Text = cbStages.Text + cbSubjects.Text;     //显示新的年级科目
                    this.txtVersionBook.Text = cbVersions.Text + cbBooks.Text;       //显示新的教材版本册别
                    // Selecting the first leaf raises SelectedItemChanged, which then loads that
                    // chapter's courseware. An empty chapter list has no leaf to select.
                    ChaptersMsg first = GetChapterListsFirst(this.ChaptersLists);
                    if (first != null) { first.IsSelected = true; }
                    treevMenu.ItemsSource = ChaptersLists;
                }
                else if (CoursewareGlobal.Instance.CoursewareModels.Count <= 0) { CoursewareGlobal.Instance.IsEmpty = true; }
                WaitingBox.CloseMsg(true);
            }
            else
            {
                log.Debug($"GetChapters: {r.Message}");
                WaitingBox.CloseMsg(true);
            }
        }
        //获取章节列表中第一章节
        private ChaptersMsg GetChapterListsFirst(List<ChaptersMsg> msgs)
        {
            // Descends through the first child at each level. For [A{A1{}}, B] it returns A1. An
            // empty list returns null from FirstOrDefault.
            if (msgs.Count > 0 && msgs.FirstOrDefault().Childs.Count > 0)
            {
                return GetChapterListsFirst(msgs.FirstOrDefault().Childs);
            }
            else { return msgs.FirstOrDefault(); }
        }

        public void TreevMenu_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Expanded parent nodes and non-chapter items are skipped, so only leaves load
            // courseware.
            ChaptersMsg item = treevMenu.SelectedItem as ChaptersMsg;

            //单击父项章节不获取数据
            if (item == null || item.IsExpanded) { return; }
            // largeFile, gridview and the error grids are looked up by name in the nearest Grid
            // ancestor, so this control must sit inside a Grid that defines them.
            Grid parentGrid = ControlsTool.FindVisualParent<Grid>(this, false);
            object largeFile = parentGrid.FindName("largeFile");

            CoursewareGlobal.Instance.CoursewareModels.Clear();       //清空课件
            // After a 100 ms delay, the LargeFileList is given the emptied collection on the UI
            // dispatcher.
            CoursewareGlobal.Instance.IsEmpty = false;

            //大文件List设置DataContext
            Task.Delay(100).ContinueWith(t => Application.Current.Dispatcher.BeginInvoke(new Action(() => ((LargeFileList)largeFile).SetFiles(CoursewareGlobal.Instance.CoursewareModels))));

            object gridDataNetError = parentGrid.FindName("gridDataNetError");
            object gridMainNetError = parentGrid.FindName("gridMainNetError");
            object gridVersion = parentGrid.FindName("gridview");

            // The waiting box and the network-error checks apply only while the gridview element
            // is not visible.
            if ((gridVersion as FrameworkElement).Visibility != Visibility.Visible)  //非sourceMent主界面不添加等待动画
            {
                // When the courseware request's network has failed, the data-error layer is shown
                // in place of the list.
                if (CoursewareGlobal.Instance.IsNetError) //仅判断获取课件数据接口网络，不判断等待动画接口
                {
                    (largeFile as FrameworkElement).Visibility = Visibility.Hidden;
                    (gridDataNetError as FrameworkElement).Visibility = Visibility.Visible;

                    // Returns without requesting the data.
                    return;
                }
                //添加等待动画加载课件数据
                WaitingBox.Show((LargeFileList)largeFile, "加载中...", null, "#01FFFFFF", "Brushes.Text.Normal");
                (largeFile as FrameworkElement).Visibility = Visibility.Visible;
                (gridMainNetError as FrameworkElement).Visibility = Visibility.Hidden;
                (gridDataNetError as FrameworkElement).Visibility = Visibility.Hidden;
            }
            // The continuation runs off the UI thread, so GetCoursewareDataEnd marshals its work
            // to the dispatcher.
            CoursewareWebInterfaces.Main.GetCoursewareData(item.Id).ContinueWith(GetCoursewareDataEnd);

        }
        private void GetCoursewareDataEnd(Task<ResultBase<CoursewareCollection>> obj)
        {
            // Installs a dispatcher context on the continuation's thread so that the Post below
            // runs the UI updates on the WPF UI thread.
            SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(Application.Current.Dispatcher));
            SynchronizationContext.Current.Post((pl) =>
            {
                if (obj.Result.Success)
                {
                    CoursewareGlobal.Instance.CoursewareModels = obj.Result.Content;
                    // An empty result marks the list empty and stops before thumbnails are
                    // fetched.
                    if (obj.Result.Content.Count <= 0)
                    {
                        CoursewareGlobal.Instance.IsEmpty = true;
                        WaitingBox.CloseMsg(true);
                        return;
                    }
                    CoursewareGlobal.Instance.IsEmpty = false;
                    Grid parentGrid = ControlsTool.FindVisualParent<Grid>(this, false);
                    object largeFile = parentGrid.FindName("largeFile");

                    (largeFile as LargeFileList).SetFiles(CoursewareGlobal.Instance.CoursewareModels); //重新设置DataContext
                    (largeFile as LargeFileList).ScollToHome();
                    WaitingBox.CloseMsg(true);
                    // Hands the loaded collection to DownLoadThumbnailImg through
                    // BasicUtil.SetThreads.
                    BasicUtil.SetThreads(DownLoadThumbnailImg, CoursewareGlobal.Instance.CoursewareModels);
                }
                else
                {
                    // The list failed to load: the retry layer replaces the waiting box.
                    WaitingBox.CloseMsg(true);
                    Grid parentGrid = ControlsTool.FindVisualParent<Grid>(this, false);
                    (parentGrid.FindName("gridDataNetError") as FrameworkElement).Visibility = Visibility.Visible;
                }
            }, null);
        }
        /// <summary>
        /// 从服务端下载课件缩略图
        /// </summary>
        /// <param name="oldFiles"></param>
        void DownLoadThumbnailImg(CoursewareCollection oldFiles)
        {
            try
            {
                // Skips thumbnails when there is no collection or the network is flagged as
                // failing. Any exception is logged, not thrown.
                if (oldFiles == null || CoursewareGlobal.Instance.IsNetError) { return; }
                FileUtil.CreateDirectory(Constants.ThumbsFolder);
                for (int i = 0; i < oldFiles.Count; i++)
                {
                    UpdateThumbnailImg(oldFiles[i]);
                    // Pumps the Windows Forms message queue between items.
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            catch (Exception ex)
            {
                log.Error("CoursewareDownLoadThumbnailImg", ex);
            }
        }

        /// <summary>
        /// 更新课件的缩略图
        /// </summary>
        /// <param name="file">本地课件对象</param>
        private void UpdateThumbnailImg(CoursewareModel file)
        {
            // A thumbnail already on disk is reused and only linked, with no download.
            var path = GetThumbnailPath(file);
            //判断本地是否有缩略图，有则不从服务端下载
            if (File.Exists(path))
            {
                // Assigns the path only when it differs, so an unchanged value is not written
                // again.
                if (file.SnapThumbsFilePath == null || file.SnapThumbsFilePath != path)
                {
                    file.SnapThumbsFilePath = path;
                }
                return;
            }
            // Items without a server address keep no thumbnail.
            if (String.IsNullOrEmpty(file.ThumbnailAddress)) { return; }
            var task = CoursewareWebInterfaces.Main.GetDownloadWbThumbnail(file.ThumbnailAddress ?? "", path);
            if (task != null)
            {
                // The item is passed as the continuation state, so ShowThumbnail knows which model
                // to update.
                task.ContinueWith(ShowThumbnail, file);
            }
        }

        /// <summary>
        /// 下载缩略图
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="file"></param>
        private void ShowThumbnail(Task<ResultBase<string>> obj, object file)
        {
            var coursewareItem = file as CoursewareModel;
            try
            {
                // A null or failed result is only logged. The path is set only after a successful
                // download.
                if (obj.Result == null || obj.Result.Success == false)
                {
                    log.Debug($"CoursewareDownLoadThumbnailImg下载缩略图: {obj.Result?.Message}");
                }
                else
                {
                    coursewareItem.SnapThumbsFilePath = GetThumbnailPath(coursewareItem);
                }
            }
            catch (Exception ex)
            {
                log.Debug($"CoursewareDownLoadThumbnailImg下载缩略图: {ex.ToString()}");
            }
        }

        /// <summary>
        /// 获取课件缩略图的本地路径
        /// </summary>
        /// <param name="file">本地课件对象</param>
        private static string GetThumbnailPath(CoursewareModel file)
        {
            // Invalid file-name characters become '_'. For example, Id 12 and Name "a/b:c" give
            // "12_a_b_c.png" in ThumbsFolder.
            string fileName = $"{file.Id}_{file.Name}.png";
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(c, '_');
            }
            return Path.Combine(Constants.ThumbsFolder, fileName);
        }

        private void PopupSelectTeachingMsg_Closed(object sender, EventArgs e)
        {
            btnSelect.IsHitTestVisible = true;
        }
        private void BtnSelect_Click(object sender, RoutedEventArgs e)
        {
            // Disabled while the popup is open. PopupSelectTeachingMsg_Closed and the Unloaded
            // handler enable it again.
            btnSelect.IsHitTestVisible = false;
            popupSelectTeachingMsg.IsOpen = true;
        }

        private void SCManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the event handled keeps the window from moving when touch scrolling reaches
            // the edge.
            e.Handled = true; // 防止边界反馈被触发
        }
    }
}
