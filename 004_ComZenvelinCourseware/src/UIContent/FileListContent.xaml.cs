/*
 * Shows a list of courseware resources and lets the user preview one, either as rendered PDF page
 * images or in an audio/video player, and then download and open it with its external parts.
 * Loaded calls Init, which subscribes to the download event and starts InitCoursewareData;
 * GetBaseDataEnd then fills the stage selector. Clicking an item runs PreviewSource, which asks
 * for the detail; ShowDetail then either starts the PDF download for ShowFileDetail or hands a
 * stream address to the player. BtnOpen_Click starts the part downloads, and
 * DownloadCoursewareFileSuccessEvent counts the finished parts before opening the file.
 * tokenSource, curSource, equalSourceTypes and curIndex are shared by all of these steps, and
 * Unloaded or closing the host window tears the control down through Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using log4net;
using Com.Zenvelin.Courseware.Dictionaries;
using Com.Zenvelin.Courseware.Events;
using Com.Zenvelin.Courseware.Interaction.DataModel;
using Com.Zenvelin.Courseware.ViewModels;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Courseware.WebInteraction;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;
using Com.Zenvelin.Courseware.Windows;
using Com.Zenvelin.MsgCore;
using EventCore;
using Com.Zenvelin.Constant;
using Com.Zenvelin.MyMessage;
using Microsoft.Win32;
using Newtonsoft.Json;
using PdfiumViewer;
using Com.Zenvelin.NamedPipe;

namespace Com.Zenvelin.Courseware.UIContent
{
    public partial class FileListContent : UserControl, IUIContent, IDisposable
    {
        /// <summary>
        /// Logger named after the declaring type, so entries from this control can be filtered by
        /// class name.
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// Replaced on every preview and on Loaded. Cancelling it stops the page-render loop of the
        /// previous PDF preview, which is why close, Dispose and each new preview cancel it first.
        /// </summary>
        private CancellationTokenSource tokenSource;
        /// <summary>
        /// Source address from the last detail accepted by ShowDetail. BtnOpen_Click downloads the
        /// main file from it, so it stays empty until a detail response has arrived for the current
        /// file.
        /// </summary>
        private string fileSourceAdress = string.Empty;
        /// <summary>
        /// The PDF being rendered for preview. It is disposed before a new one is loaded, on close
        /// of the preview and in Dispose.
        /// </summary>
        private PdfiumViewer.PdfDocument pdfDoc;
        /// <summary>
        /// Guards Init so the event-bus registration and the data load happen once per
        /// Loaded/Unloaded cycle. Init sets it and UnInit clears it.
        /// </summary>
        private bool isInit;

        public bool IsInit
        {
            get { return isInit; }
        }
        

        /// <summary>
        /// 在线阶段
        /// </summary>
        private List<StagesMsg> stagesMsg;

        /// <summary>
        /// The resource shown in the preview. ShowDetail compares each response's Id with it, so
        /// only the most recently requested file updates the view.
        /// </summary>
        private CoursewareModel curSource;
        /// <summary>
        /// Position of curSource in equalSourceTypes; the previous and next buttons index from it.
        /// FindIndex yields -1 when the Id is not in the list.
        /// </summary>
        private int curIndex;
        /// <summary>
        /// Global models that share curSource's ExtensionType, kept in global order. Previous/next
        /// and the player's IsFirst/IsLast are all computed against this list.
        /// </summary>
        private List<CoursewareModel> equalSourceTypes;
        /// <summary>
        /// External parts of the current file, taken from its detail. BtnOpen_Click downloads them
        /// before the main file.
        /// </summary>
        private List<CoursewareModel> externalResources = new List<CoursewareModel>();
        private AutoResetEvent autoDownload = new AutoResetEvent(false);

        // 在线资源的内容数据结构
        private BaseDataMsg coursewareBaseData;

        // 进度提示
        private WinCoursewareMsgBox wcMsgWin;

        /// <summary>
        /// Number of download events still expected for the current open. BtnOpen_Click sets it to
        /// the external count plus one for the main file; for example, two externals give 3, and
        /// the file opens only after the third event.
        /// </summary>
        private int downloadCount;

        /// <summary>
        /// Chooses the save button style from IsScreen. The 'as' cast leaves the style null if the
        /// resource key is not found.
        /// </summary>
        public FileListContent()
        {
            this.InitializeComponent();
            Loaded += UiControl_Loaded;
            Unloaded += UiControl_Unloaded;
            if (CoursewareGlobal.Instance.IsScreen)
            {
                btnSave.Style = System.Windows.Application.Current.TryFindResource("RG.Styles.Button.Default") as System.Windows.Style;
            }
            else
            {
                btnSave.Style = System.Windows.Application.Current.TryFindResource("RG.Styles.Button.MainButton") as System.Windows.Style;
            }
        }

        /// <summary>
        /// Cancels any preview load and releases the PDF, then detaches from the player and the
        /// event bus so the next Init does not subscribe twice. It runs from both Unloaded and the
        /// host window's Closed handler, and ends with UnInit so a later Loaded can initialise
        /// again.
        /// </summary>
        public void Dispose()
        {
            log.Debug($"Courseware Dispose:");
            if (tokenSource != null)
            {
                tokenSource.Cancel();
            }

            if (pdfDoc != null)
            {
                pdfDoc.Dispose();
            }
            
            gridview.Visibility = Visibility.Collapsed;
            player.OnNextClicked -= Player_OnNextClicked;
            player.OnPreviewousClicked -= Player_OnPreviewousClicked;
            EventBus.GetInstance().UnRegister<DownloadCoursewareFileSuccessEventData>(DownloadCoursewareFileSuccessEvent);
            // 登出清空数据
            if (CoursewareGlobal.CoursewareUserModel.IsEmpty())
            {
                ScrollViewer sv = ControlsTool.FindVisualChild<ScrollViewer>(menuMsg.treevMenu, false);
                sv?.ScrollToHome();
                menuMsg.treevMenu.ItemsSource = null;
                player.CurVolumn = 1;
                CoursewareGlobal.Instance.CoursewareModels = null;
            }
            UnInit();
        }

        /// <summary>
        /// The player handlers are attached before the net-error and isInit checks, so they are
        /// added on every call. On a network error only the error grid is shown and isInit stays
        /// false, so a later Loaded retries. GetWindow(this) is dereferenced, so the control must
        /// already be hosted in a Window.
        /// </summary>
        public void Init()
        {
            player.OnNextClicked += Player_OnNextClicked;
            player.OnPreviewousClicked += Player_OnPreviewousClicked;
            Window.GetWindow(this).Closed += WindowClosed;
            if (CoursewareGlobal.Instance.IsNetError)
            {
                gridMainNetError.Visibility = Visibility.Visible;
                gridMain.Visibility = Visibility.Collapsed;
                return;
            }
            if (isInit)
            {
                return;
            }
            EventBus.GetInstance().Register<DownloadCoursewareFileSuccessEventData>(DownloadCoursewareFileSuccessEvent);
            isInit = true;
            gridMainNetError.Visibility = Visibility.Collapsed;
            gridMain.Visibility = Visibility.Visible;
            menuMsg.Visibility = Visibility.Visible;
            largeFile.Visibility = Visibility.Visible;
            CoursewareGlobal.Instance.IsEmpty = false;
            //数据加载
            if (CoursewareGlobal.Instance.CoursewareModels.Count() <= 0)
            {
                WaitingBox.ShowTransparent(this, SR.GetString("In Loading"));
            }

            // The base-data request is handed to BasicUtil.SetThreads rather than called inline.
            BasicUtil.SetThreads(InitCoursewareData, null);
        }


        #region 初始化、反初始化

        /// <summary>
        /// Does nothing when no user is logged in or no token exists. Otherwise it requests the
        /// base data, and GetBaseDataEnd handles the result.
        /// </summary>
        public void InitCoursewareData()
        {
            if (CoursewareGlobal.CoursewareUserModel.IsEmpty() || string.IsNullOrEmpty(CoursewareWebInterfaces.Main.Token))
            {
                return;
            }

            CoursewareWebInterfaces.Main.GetBaseData().ContinueWith(GetBaseDataEnd);
        }

        private void GetBaseDataEnd(Task<ResultBase<BaseDataMsg>> obj)
        {
            // The continuation runs wherever ContinueWith schedules it, so a dispatcher-bound
            // context is installed on that thread and all control updates are posted to the
            // application dispatcher. obj.Result does not block, because the task has already
            // completed.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
            SynchronizationContext.Current.Post(pl =>
            {
                if (obj.Result.Success)
                {
                    gridMainNetError.Visibility = Visibility.Collapsed;
                    this.coursewareBaseData = obj.Result.Content;
                    stagesMsg = coursewareBaseData.Stages;
                    menuMsg.SubjectsList = coursewareBaseData.Subjects;
                    menuMsg.BooksList = coursewareBaseData.Books;
                    menuMsg.VersionsList = coursewareBaseData.Versions;

                    this.menuMsg.cbStages.ItemsSource = stagesMsg;
                    menuMsg.cbStages.DisplayMemberPath = "StageName";
                    menuMsg.cbStages.SelectedValuePath = "StageId";

                    // 上次选中的Ids
                    int index = 0;
                    long stageId;

                    // The last chosen stage is read from the config key "Stage" plus the user Id;
                    // for example, user 42 reads "Stage42", and a stored "3" selects the stage
                    // whose StageId is 3. Without a stored value, the user's first stage is used.
                    if (long.TryParse(DataLayer.Instance.GetConfig(string.Concat("Stage", CoursewareGlobal.CoursewareUserModel.Id)), out stageId))
                    {
                        index = stagesMsg.FindIndex(x => x.StageId == stageId);
                    }
                    else if (CoursewareGlobal.CoursewareUserModel.Stages != null && CoursewareGlobal.CoursewareUserModel.Stages.Count > 0)
                    {
                        index = stagesMsg.FindIndex(x => x.StageId == CoursewareGlobal.CoursewareUserModel.Stages[0].StageId);
                    }
                    // FindIndex returns -1 when the stage is missing from the list, and that case
                    // falls back to the first stage.
                    this.menuMsg.cbStages.SelectedIndex = index < 0 ? 0 : index;
                }
                else
                {
                    log.Debug($"InitCoursewareData：{obj.Result.Message}");
                    // On failure the error grid is shown only when the menu tree is empty, so a
                    // list that is already loaded stays usable.
                    if (menuMsg.treevMenu.Items.Count <= 0)
                    {
                        gridMainNetError.Visibility = Visibility.Visible;
                    }
                    WaitingBox.CloseMsg(true);
                }
            }, null);
        }
        
        #endregion

        #region 播放器中的上一个和下一个
        
        /// <summary>
        /// Moves to the previous item of the same type and tells the player whether it is now at
        /// the first one. For example, with three items at index 1, the call moves to index 0 and
        /// returns true. PreviewSource updates curIndex synchronously, so the comparison sees the
        /// new position.
        /// </summary>
        private bool Player_OnPreviewousClicked()
        {
            BtnPre_Click(null, null);
            return equalSourceTypes[curIndex].Id == equalSourceTypes.FirstOrDefault().Id;
        }

        /// <summary>
        /// Same as the previous handler, but moves forward and reports whether the item is now the
        /// last one of its type.
        /// </summary>
        private bool Player_OnNextClicked()
        {
            BtnNext_Click(null, null);
            return equalSourceTypes[curIndex].Id == equalSourceTypes.LastOrDefault().Id;
        }
        #endregion
        #region 卸载内容

        /// <summary>
        /// Only clears the flag, which lets the next Loaded run Init again. The registrations are
        /// undone in Dispose.
        /// </summary>
        public void UnInit()
        {
            if (!isInit)
            {
                return;
            }
            
            isInit = false;
        }

        #endregion

        #region 日期、季节、科目、教材版本选择框隐藏，透明度调整

        /// <summary>
        /// 日期、季节、科目、教材版本选择框隐藏，透明度调整
        /// </summary>
        /// <param name="opacity"></param>
        public void SetPopupHide(double opacity)
        {
            menuMsg.gridSelectTeachingMsg.Opacity = opacity;
        }
        #endregion

        #region 页面的加载事件与 UnLoaded 事件

        /// <summary>
        /// Skips when already initialised or when no token exists. A fresh token source is made
        /// before Init, because Dispose cancelled the previous one.
        /// </summary>
        public void UiControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (isInit || string.IsNullOrEmpty(CoursewareWebInterfaces.Main.Token))
            {
                return;
            }
            
            // 检查页面是否已加载完成
            if (!IsLoaded)
            {
                isInit = false;
                return;
            }

            // 重新创建
            tokenSource = new CancellationTokenSource();

            Init();
        }

        /// <summary>
        /// Leaving the view tears everything down, and coming back through Loaded rebuilds it.
        /// </summary>
        public void UiControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Dispose();
        }

        #endregion

        #region 关闭预览

        /// <summary>
        /// 关闭预览课件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Releases the PDF and cancels the render loop before returning to the list view. The
            // token source is not replaced here; the next PreviewSource creates a new one.
            if (pdfDoc != null)
            {
                pdfDoc.Dispose();
            }
            
            if (tokenSource != null)
            {
                tokenSource.Cancel();
            }

            gridview.Visibility = Visibility.Collapsed;
            player.gridAudio.Visibility = Visibility.Collapsed;
            menuMsg.Visibility = Visibility.Visible;
            largeFile.Visibility = Visibility.Visible;
            rectBar.Visibility = Visibility.Visible;
        }

        #endregion

        #region 预览列表的上一份和下一份共用内容项

        /// <summary>
        /// Steps back one place in the same-type list. This relies on the button being disabled at
        /// index 0, as PreviewSource does. Hit testing is off only while PreviewSource runs
        /// synchronously; the detail request itself continues afterwards.
        /// </summary>
        private void BtnPre_Click(object sender, RoutedEventArgs e)
        {
            btnPre.IsHitTestVisible = false;
            PreviewSource(equalSourceTypes[curIndex - 1]);
            btnPre.IsHitTestVisible = true;
        }

        /// <summary>
        /// Steps forward one place. This relies on the button being disabled at the last index.
        /// </summary>
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            btnNext.IsHitTestVisible = false;
            PreviewSource(equalSourceTypes[curIndex + 1]);
            btnNext.IsHitTestVisible = true;
        }

        #endregion

        /// <summary>
        /// 保存到我的资源
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // The click is reported first. The button stays unclickable until SaveToCloud handles
            // the reply, which blocks repeat saves of curSource.
            SendOperaFileDot(OperaFileType.SaveToMyFile);
            btnSave.IsHitTestVisible = false;
            WaitingBox.Show(this, "保存中...", null, null, null);
            CoursewareWebInterfaces.Main.SaveToCloud(curSource.Id, 0L)
                .ContinueWith(SaveToCloud);
        }

        #region 資源預覽列表與列表內容的事件

        /// <summary>
        /// 资源预览列表页面内容加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LargeFileList_Loaded(object sender, RoutedEventArgs e)
        {
            // Scrolls to the top, then assigns the global models after 100 ms. The Delay
            // continuation runs off the UI thread, so the assignment is marshalled back through
            // the dispatcher.
            largeFile.ScollToHome(); // 滚动条滚动到最顶端
            Task.Delay(100).ContinueWith(t =>
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        { (sender as LargeFileList).SetFiles(CoursewareGlobal.Instance.CoursewareModels); })
                    , null);
            });
        }

        /// <summary>
        /// Copies every model's hover flag from this control's IsStylusOver. ToList works on a
        /// snapshot, so the global collection is not enumerated while it is being changed.
        /// </summary>
        private void LargeFileList_SylusMove(object sender, StylusEventArgs e)
        {
            CoursewareGlobal.Instance.CoursewareModels.ToList().ForEach(f =>
            {
                f.IsStylusHover = this.IsStylusOver;
            });
        }

        /// <summary>
        /// 解决预览鼠标放上去颜色变成白色问题
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LargeFileList_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
                // Applies the same hover flag update on mouse movement as on stylus movement.
                CoursewareGlobal.Instance.CoursewareModels.ToList().ForEach(f =>
                {
                    f.IsStylusHover = this.IsStylusOver;
                });
            }


        #endregion

        #region 资源内容列表文件打开

        /// <summary>
        /// 文件打开方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOpenFile(object sender, MouseButtonEventArgs e)
        {
            // Only clicks whose original source carries a CoursewareModel as DataContext open a
            // preview; clicks elsewhere in the list are ignored.
            if (!((e.OriginalSource as FrameworkElement).DataContext is CoursewareModel model))
            {
                return;
            }
            SendOperaFileDot(OperaFileType.PreviewFile);
            PreviewSource(model);
        }

        /// <summary>
        /// 上报资源的操作类型
        /// </summary>
        /// <param name="opera"></param>
        private void SendOperaFileDot(OperaFileType opera)
        {
            // Sends a comma-joined report made of the operation's enum value and the current book,
            // stage, subject and version texts, in the order value, subject, stage, book, version.
            // For example, value 2 with subject "Math" starts as "2,Math,". Any exception is
            // swallowed, so reporting never blocks the action that caused it.
            try
            {
                var resourceType = menuMsg.cbBooks.Text;
                var cbStages = menuMsg.cbStages.Text;
                var cbSubjects = menuMsg.cbSubjects.Text;
                var cbVersions = menuMsg.cbVersions.Text;
                // 打点上报
                GernerMethod.SendDotModel(DotOperaType.CoursewareFileOpera, new object[]
                {
                    $"{(int) opera},{cbSubjects},{cbStages},{resourceType},{cbVersions}"
                });
            }
            catch (Exception)
            {
                
            }
            
        }

        #endregion

        #region 数据加载失败的一些修复方法

        /// <summary>
        /// Ignored while the network is flagged as down; otherwise it reloads the current preview
        /// from scratch.
        /// </summary>
        private void BtnTryagain_Click(object sender, RoutedEventArgs e)
        {
            if (CoursewareGlobal.Instance.IsNetError)
            {
                return;
            }

            PreviewSource(curSource);
        }

        /// <summary>
        /// Reloads the base data and re-runs the tree's selection handler with a null argument,
        /// which refreshes the resource list.
        /// </summary>
        private void BtnMainNetErrorTryagain_Click(object sender, RoutedEventArgs e)
        {
            if (CoursewareGlobal.Instance.IsNetError)
            {
                return;
            }

            gridMainNetError.Visibility = Visibility.Collapsed;
            gridMain.Visibility = Visibility.Visible;
            WaitingBox.ShowTransparent(this, SR.GetString("In Loading"));
            InitCoursewareData();
            // 触发更新预览列表
            menuMsg.TreevMenu_SelectedItemChanged(menuMsg, null);
        }

        /// <summary>
        /// Shows the menu again and re-runs the tree selection handler to reload the list.
        /// </summary>
        private void BtnNetErrorTryagain_Click(object sender, RoutedEventArgs e)
        {
            if (CoursewareGlobal.Instance.IsNetError)
            {
                return;
            }

            menuMsg.Visibility = Visibility.Visible;
            menuMsg.TreevMenu_SelectedItemChanged(menuMsg, null);
        }
        #endregion

        private void BdDisable_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Shows the sender's Tag text as a tip, so every control wired to this handler needs a
            // Tag.
            TipWindow.Show((sender as FrameworkElement).Tag.ToString(), this, 1, true, 0, 0);
        }

        /// <summary>
        /// Closing the host window disposes the control, even if Unloaded does not fire.
        /// </summary>
        private void WindowClosed(object sender, EventArgs e)
        {
            this.Dispose();
        }

        /// <summary>
        /// Posted to the dispatcher like the other continuations. It closes the waiting box and
        /// re-enables the save button. On success it also raises a module event on the event bus;
        /// on failure it shows the server's message.
        /// </summary>
        private void SaveToCloud(Task<ResultBase<string>> obj)
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
            SynchronizationContext.Current.Post(pl =>
            {
                WaitingBox.CloseMsg(true);
                btnSave.IsHitTestVisible = true;
                if (obj.Result.Success)
                {
                    TipWindow.Show("已保存到“我的资源”", this, 2, true, 0, 0);
                    var data = new ModuleEventData(19L, "保存成功，通知我的资源回到根目录");
                    EventBus.GetInstance().AsycTriggerId(data);
                }
                else
                {
                    TipWindow.Show(obj.Result.Message, this, 2, true, 0, 0);
                }
            }, null);
        }
        

        #region 最后的资源预览方法

        /// <summary>
        /// 预览列表中的各个资源选集
        /// </summary>
        /// <param name="file"></param>
        private void PreviewSource(CoursewareModel file)
        {
            // 要用到文件后缀名选择情况，所以要先获取再刷新
            btnOpen.Content = ".ppt,.pptx".Contains(file.FileExt.ToLower()) ? "放映" : "打开";
            // 重置加载图层
            if (file.ExtensionType != SourceType.NotAV)
            {
                // An audio or video file shows the player with its loading layer and reset
                // progress. The side column for related files and the button row are collapsed
                // until the detail arrives.
                player.DownLoadProgress = 0;
                player.CurProgress = 0;
                player.TotalProgress = 0.1;
                gridPlayer.Visibility = Visibility.Visible;
                player.Visibility = Visibility.Visible;
                player.gridLoading.Visibility = Visibility.Visible;
                player.tbLoadingName.Text = "加载中...";
                player.tbLoadingIcon.Text = file.ThumbnailFontIcon;
                player.btnTryagain.Visibility = Visibility.Collapsed;
                gridLoading.Visibility = Visibility.Collapsed;
                listUpdate.Visibility = Visibility.Collapsed;
                colRel.Width = new GridLength(0);
                rowBtn.Height = new GridLength(0);
            }
            else
            {
                // Any other file uses the page list with its own loading layer instead of the
                // player.
                gridPlayer.Visibility = Visibility.Collapsed;
                player.Visibility = Visibility.Collapsed;
                gridLoading.Visibility = Visibility.Visible;
                listUpdate.Visibility = Visibility.Visible;
                colRel.Width = new GridLength(0);
                rowBtn.Height = new GridLength(0);
            }


            // 终止之前的加载
            if (tokenSource != null)
            {
                // Stops a page-render loop that may still be running for the previous file before
                // a new token source is made for this one.
                tokenSource.Cancel();
            }

            // 重新创建
            tokenSource = new CancellationTokenSource();

            // curSource is set before the request, so ShowDetail can discard responses for files
            // the user has already moved away from.
            curSource = file;
            
            // For example, global models [pdf A, mp4 B, pdf C] with file C give [A, C] and
            // curIndex 1, so previous is enabled and next is disabled. ToList never returns null;
            // an empty list disables both buttons.
            equalSourceTypes = CoursewareGlobal.Instance.CoursewareModels.Where(x => x.ExtensionType == file.ExtensionType).ToList();
            if (equalSourceTypes == null || equalSourceTypes.Count <= 0)
            {
                btnNext.IsEnabled = false;
                btnPre.IsEnabled = false;
            }
            else
            {
                curIndex = equalSourceTypes.FindIndex(x => x.Id == curSource.Id);
                if (file.Id == equalSourceTypes.FirstOrDefault().Id)
                {
                    btnPre.IsEnabled = false;
                }
                else
                {
                    btnPre.IsEnabled = true;
                }

                if (file.Id == equalSourceTypes.LastOrDefault().Id)
                {
                    btnNext.IsEnabled = false;
                }
                else
                {
                    btnNext.IsEnabled = true;
                }
            }

            largeFile.Visibility = Visibility.Collapsed;
            menuMsg.Visibility = Visibility.Collapsed;
            gridview.Visibility = Visibility.Visible;

            btnTryagain.Visibility = Visibility.Collapsed;
            tbLoadingName.Text = "加载中...";
            tbLoadingIcon.Text = file.ThumbnailFontIcon;

            // ThumbnailColor must be a string that BrushConverter can parse, such as "#FF3366";
            // otherwise ConvertFromString throws.
            BrushConverter brushConverter = new BrushConverter();
            bdFileColor.Background = (Brush)brushConverter.ConvertFromString(file.ThumbnailColor);
            tbFileIcon.Text = file.ThumbnailFontIcon;
            tbLoadingIcon.Text = file.ThumbnailFontIcon;
            runSize.Text = file.ShowSize;
            runDownloadCount.Text = file.Forks.ToString();
            tbFileName.Text = file.Name;

            // With the network down, no request is made. The matching layer shows the failed
            // state, and the player is given a null path along with the file's Id.
            if (CoursewareGlobal.Instance.IsNetError)
            {
                if (file.ExtensionType != SourceType.NotAV)
                {
                    player.btnTryagain.Visibility = Visibility.Visible;
                    player.tbLoadingName.Text = "加载失败";
                    player.btnNext.IsHitTestVisible = true;
                    player.btnPre.IsHitTestVisible = true;
                    player.gridBuffer.Visibility = Visibility.Collapsed;
                    player.PlayPath = null;
                    player.FileId = file.Id;
                }
                else
                {
                    btnTryagain.Visibility = Visibility.Visible;
                    tbLoadingName.Text = "加载失败";
                }
                return;
            }

            // The file is passed as the continuation state, so the failure branch of ShowDetail
            // still knows which layer to update.
            CoursewareWebInterfaces.Main.GetCoursewareDetailById(file.Id)
                .ContinueWith(ShowDetail, file);

        }

        /// <summary>
        /// 预览列表外链资源详情展示本体
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="file"></param>
        private void ShowDetail(Task<ResultBase<CoursewareModel>> obj, object file)
        {
            // The posted lambda is async, so it can await the PDF download and resume on the
            // dispatcher to update controls.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
            SynchronizationContext.Current.Post(async pl =>
            {
                if (obj.Result.Success)
                {
                    var fileDetail = obj.Result.Content;
                    // A response for an earlier click is dropped, so a slow reply cannot overwrite
                    // the file now selected.
                    if (fileDetail.Id != curSource.Id)
                    {
                        return;
                    }

                    // The source address and the external parts are kept for BtnOpen_Click.
                    fileSourceAdress = fileDetail.SourceAddress;
                    externalResources = fileDetail.ExternalResources;

                    // Removes the authorization query placeholder from the transit address; for
                    // example, "…/file?X-Authorization=${X-Authorization}" becomes "…/file".
                    var transAddr = fileDetail.TransitAddress.Replace("?X-Authorization=${X-Authorization}", "");
                    
                    switch (fileDetail.ExtensionType)
                    {
                        case SourceType.NotAV:
                            gridPlayer.Visibility = Visibility.Hidden;
                                    // The preview is saved as "{Id}_{Name}.pdf" in the temp
                                    // folder; for example, Id 15 and Name "Lesson" give
                                    // "15_Lesson.pdf". A Name that climbs out with ".." fails the
                                    // IsInsideFolder check and shows the failed state.
                                    var filePath = Path.Combine(Constants.TempFolder,$"{fileDetail.Id}_{fileDetail.Name}.pdf");
                                    if (!IsInsideFolder(Constants.TempFolder, filePath))
                                    {
                                        log.Error($"文件路径无效：{fileDetail.Name}");
                                        btnTryagain.Visibility = Visibility.Visible;
                                        tbLoadingName.Text = "加载失败";
                                        break;
                                    }
                                    // When a download task is returned, ShowFileDetail continues
                                    // it with the local path and the detail model.
                                    var task = CoursewareWebInterfaces.Main.GetDownloadWbThumbnail(transAddr,
                                        filePath);
                                    if (task != null)
                                    {
                                        
                                        await task.ContinueWith(ShowFileDetail, new object[]{filePath,obj.Result.Content});
                                    }
                            break;
                        case SourceType.Audio:
                        case SourceType.Video:
                            // The player receives the transit address with the placeholder
                            // replaced by the current token. BeginInvoke defers setting the path
                            // until after the current dispatcher work has finished.
                            player.SourceType = fileDetail.ExtensionType;
                            gridPlayer.Visibility = Visibility.Visible;
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                player.PlayPath = fileDetail.TransitAddress.Replace("${X-Authorization}", CoursewareGlobal.Instance.Token);
                                log.Debug($"加载音视频成功！");
                            }));

                            // The player's edge flags come from the same-type list, matching the
                            // Previous/Next values that OnPreviewousClicked and OnNextClicked
                            // return.
                            player.IsFirst = fileDetail.Id == equalSourceTypes.FirstOrDefault().Id;
                            player.IsLast = fileDetail.Id == equalSourceTypes.LastOrDefault().Id;
                            gridLoading.Visibility = Visibility.Collapsed;
                            break;
                    }
                }
                else
                {
                    // On failure, the file passed as state decides whether the player or the
                    // page-list layer shows the error.
                    if ((file as CoursewareModel).ExtensionType != SourceType.NotAV)
                    {
                        player.btnTryagain.Visibility = Visibility.Visible;
                        player.tbLoadingName.Text = "加载失败";
                        player.btnNext.IsHitTestVisible = true;
                        player.btnPre.IsHitTestVisible = true;
                        player.gridBuffer.Visibility = Visibility.Collapsed;
                        player.PlayPath = null;
                        player.FileId = (file as CoursewareModel).Id;
                    }
                    else
                    {
                        btnTryagain.Visibility = Visibility.Visible;
                        tbLoadingName.Text = "加载失败";
                    }
                }

                // The related-files column opens to 127 when the detail lists associated
                // resources. Content is checked for null because this branch also runs on failure.
                if (obj.Result.Content != null && obj.Result.Content.AssociatedResources != null &&
                    obj.Result.Content.AssociatedResources.Count > 0)
                {
                    colRel.Width = new GridLength(127);
                    listFiles.ItemsSource = obj.Result.Content.AssociatedResources;
                    rectBar.Visibility = Visibility.Visible;
                }
                else
                {
                    colRel.Width = new GridLength(0);
                    rectBar.Visibility = Visibility.Collapsed;
                }
            }, null);
        }

        /// <summary>
        /// 展示pdf预览结果
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="param"></param>
        private void ShowFileDetail(Task<ResultBase<string>> obj, object param)
        {
            // Posted to the dispatcher. The related-files column is set from the model passed in
            // param[1] before the PDF at param[0] is opened.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
            SynchronizationContext.Current.Post(async pl =>
            {
                var item = ((object[])param)[1] as CoursewareModel;
                if (item.AssociatedResources != null && item.AssociatedResources.Count > 0)
                {
                    colRel.Width = new GridLength(127);
                    listFiles.ItemsSource = item.AssociatedResources;
                    rectBar.Visibility = Visibility.Visible;
                }
                else
                {
                    colRel.Width = new GridLength(0);
                    rectBar.Visibility = Visibility.Collapsed;
                }
                if (obj.Result.Success)
                {
                    int width = (int)listUpdate.ActualWidth;//图片的宽代和高都随着外层容器的改变而改变
                    int height = (int)listUpdate.ActualWidth;
                    // The previous document is released before the downloaded file replaces it.
                    if (pdfDoc != null)
                    {
                        pdfDoc.Dispose();
                    }

                    pdfDoc = PdfiumViewer.PdfDocument.Load($"{((object[])param)[0]}");
                    // This loop keeps its own document and token source, so opening another file
                    // (which replaces both fields) cancels it instead of feeding it the new ones.
                    var doc = pdfDoc;
                    var source = tokenSource;
                    // The collection is bound before any page is added, so pages appear one by one
                    // as each finishes rendering.
                    var observableObj = new System.Collections.ObjectModel.ObservableCollection<Object>();
                    listUpdate.ItemsSource = observableObj; //绑定数据源
                    try
                    {
                        // Each page renders on the thread pool, and the await resumes on the
                        // dispatcher, so Add runs on the UI thread. Once the token is cancelled,
                        // Task.Run or ThrowIfCancellationRequested throws, which ends the loop
                        // through the catch below.
                        for (int i = 0; i < doc.PageCount; i++)
                        {

                            ImageSource imgSource = await Task.Run(() =>
                            {
                                source.Token.ThrowIfCancellationRequested();
                                return RenderPageToMemDC(doc, i, width, height);
                            }, source.Token);
                            // Images are 917 wide, or 785 when the related column is shown, minus
                            // 30; for example, 785 - 30 = 755.
                            double itemWidth = 917;
                            if (item.AssociatedResources != null && item.AssociatedResources.Count > 0)
                            {
                                itemWidth = 785;
                            }
                            observableObj.Add(new
                            {
                                ImgSource = imgSource,
                                ImageWidth = itemWidth - 30
                            });
                            // The loading layer is hidden once the first page is in the list.
                            this.gridLoading.Visibility = Visibility.Collapsed;
                            //手动回收gc垃圾，防止内存溢出
                            GC.WaitForPendingFinalizers();
                            GC.Collect();

                        }
                    }
                    catch
                    {
                        // Any exception in the loop, cancellation included, also cancels this
                        // loop's own token source.
                        source.Cancel();
                    }
                }
                else
                {
                    btnTryagain.Visibility = Visibility.Visible;
                    tbLoadingName.Text = "加载失败";
                }
            }, null);
        }

        /// <summary>
        /// Renders the page at its PageSizes width and height at 96 by 96 DPI and converts it
        /// through BitmapHelper. Any exception returns null, so the caller adds an entry with a
        /// null image instead of stopping.
        /// </summary>
        private BitmapSource RenderPageToMemDC(PdfiumViewer.PdfDocument doc, int page, int width, int height)
        {
            try
            {
                return BitmapHelper.ToBitmapSource(doc.Render(page,
                    (int)doc.PageSizes[page].Width,
                    (int)doc.PageSizes[page].Height, 96, 96, PdfRenderFlags.CorrectFromDpi));
            }
            catch
            {
                return null;
            }
        }

        #endregion
        /// <summary>
        /// Marking the event handled stops WPF from moving the window when a touch scroll reaches
        /// the end of its content.
        /// </summary>
        private void SCManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Any mouse press in the control restores the selection panel's opacity to 1.
        /// </summary>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SetPopupHide(1);
        }
        
        /// <summary>
        /// Reports the action and resets the open and cancel flags of the current file and the
        /// global part counters. It then downloads the external parts and the main file.
        /// DownloadCoursewareFileSuccessEvent does the actual opening once every expected event has
        /// arrived.
        /// </summary>
        private void BtnOpen_Click(object sender, RoutedEventArgs e)
        {
            SendOperaFileDot(OperaFileType.PreviewFileOpenFile);// 上报预览课件
            btnOpen.IsHitTestVisible = false;
            curSource.IsCancel = false;
            curSource.IsOpen = true;
            CoursewareGlobal.Instance.SuccessPartCount = 0;
            CoursewareGlobal.Instance.TotalSuccessPartCount = 0;
            CoursewareGlobal.Instance.TotalPartCount = 0;
            // One expected event per external part plus one for the main file.
            downloadCount = externalResources.Count + 1;
            // The main file is stored in the temp folder under its plain Name, and IsInsideFolder
            // rejects any name that resolves outside that folder.
            var mainFilePath = Path.Combine(Constants.TempFolder, curSource.Name);
            if (!IsInsideFolder(Constants.TempFolder, mainFilePath))
            {
                log.Error($"文件路径无效：{curSource.Name}");
                MateMessageBox.Show(new MsgInfo()
                {
                    FirstMsg = SR.GetString("文件下载失败，请稍后重试！"),
                    Owner = Window.GetWindow(this),
                    BtnType = MessageBoxButton.OK,
                    BIcon = MessageBoxImage.None,
                    OkContent = SR.GetString("知道了")
                });
                btnOpen.IsHitTestVisible = true;
                return;
            }
            // For presentations, an Active request is sent through the pipe before any download
            // starts, as JSON with a "type" key and a key named after CoursewareEvent.
            if (Path.GetExtension(curSource.Name).ToLower() == ".pptx" || Path.GetExtension(curSource.Name).ToLower() == ".ppt")
            {
                var model = new PPTDownloadFileMsg()
                {
                    Id = curSource.Id,
                    ActualPath = mainFilePath,
                    FileName = curSource.Name,
                    Request = RequestType.Active,
                    MD5 = curSource.Md5, 
                    ISource = 1,
                    IType = 1
                };
                var dic = new Dictionary<string, object>
                            {   { "type", PipeMsgType.TestCoursewareEvent},
                                { PipeMsgType.CoursewareEvent.ToString(), model }
                            };
                PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(dic), null, true);
            }

            // 下载外链文件
            bool isSuccess = true;
            // Each external part is given the main file's path so the event handler can open the
            // main file from any part's event. A failed path check or a failed DownloadPart result
            // stops the loop at the first failure.
            if (externalResources.Count > 0)
            {
                foreach (var external in externalResources)
                {
                    external.MainFilePath = mainFilePath;
                    external.IsOpen = true;
                    external.IsCancel = false;
                    var filePath = Path.Combine(Constants.TempFolder, external.Name);
                    if (!IsInsideFolder(Constants.TempFolder, filePath))
                    {
                        isSuccess = false;
                        log.Info($"文件路径无效：{external.Name}");
                        break;
                    }

                    var result = CoursewareWebInterfaces.Main.DownloadPart(
                        external.SourceAddress, filePath, external);

                    if (!result.Success)
                    {
                        isSuccess = false;
                        log.Info($"文件下载失败：{result.Message}");
                        break;
                    }
                }
            }
            // After a failure, any progress box from an earlier open is closed, the error is
            // shown, and the open button is re-enabled.
            if (!isSuccess)
            {
                if (wcMsgWin != null)
                {
                    wcMsgWin.Close();
                }
                MateMessageBox.Show(new MsgInfo()
                {
                    FirstMsg = SR.GetString("文件下载失败，请稍后重试！"),
                    Owner = Window.GetWindow(this),
                    BtnType = MessageBoxButton.OK,
                    BIcon = MessageBoxImage.None,
                    OkContent = SR.GetString("知道了")
                });
                btnOpen.IsHitTestVisible = true;
                return;
            }


            // 单文件下载
            curSource.MainFilePath = mainFilePath;
            // The main file is downloaded last, from the address stored by ShowDetail.
            var resultBase = CoursewareWebInterfaces.Main.DownloadPart(
                fileSourceAdress, mainFilePath, curSource);

            if (!resultBase.Success)
            {
                if (wcMsgWin != null)
                {
                    wcMsgWin.Close();
                }
                MateMessageBox.Show(new MsgInfo()
                {
                    FirstMsg = SR.GetString("文件下载失败，请稍后重试！"),
                    Owner = Window.GetWindow(this),
                    BtnType = MessageBoxButton.OK,
                    BIcon = MessageBoxImage.None,
                    OkContent = SR.GetString("知道了")
                });
                log.Error($"文件下载失败：{resultBase.Message}");
                btnOpen.IsHitTestVisible = true;
                return;
            }
            // On success, the presentation window and the progress box are created. The progress
            // box is given the button and is owned by the presentation window.
            PPTShowDialogWindow pptShowDialogWindow = new PPTShowDialogWindow();
            wcMsgWin = new WinCoursewareMsgBox(Window.GetWindow(this), curSource, externalResources, btnOpen, pptShowDialogWindow);
            pptShowDialogWindow.Owner = Window.GetWindow(this);
            pptShowDialogWindow.Show();
            wcMsgWin.Show();
            wcMsgWin.Owner = pptShowDialogWindow;
        }
        
        /// <summary>
        /// Resolves both paths and checks that one lies under the other, ignoring case. For
        /// example, base "C:\Temp" becomes "C:\Temp\", and "C:\Temp\..\x.pdf" resolves to
        /// "C:\x.pdf", which is rejected. The added trailing separator keeps "C:\Temp2\a" from
        /// matching. An empty base means the current directory, and invalid paths return false.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            try
            {
                var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads an install root from a current-user registry key and reports whether an executable
        /// exists under it. A missing key or value gives false, and exceptions are logged and give
        /// false.
        /// </summary>
        private bool IsWpsInstall()
        {
            bool isValid = false;
            try
            {
                RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Kingsoft\Office\6.0\common");
                if (key != null && key.GetValue("InstallRoot") != null)
                {
                    return File.Exists(key.GetValue("InstallRoot").ToString() + @"\office6\wps.exe") ? true : false;
                }
                return isValid;
            }
            catch (Exception e)
            {
                log.Error("IsWpsInstall" + e);
                return false;
            }
        }
        
        /// <summary>
        /// 下载文件事件回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventData"></param>
        public async void DownloadCoursewareFileSuccessEvent(object sender, EventCore.IEventData eventData)
        {
            downloadCount--;
            log.Debug("Cloud DownloadCoursewareFileSuccessEvent Begin");
            var successEventData = eventData as DownloadCoursewareFileSuccessEventData;
            if (successEventData == null)
            {
                log.Debug("DownloadCoursewareFileSuccessEvent: data is NULL");
                btnOpen.IsHitTestVisible = true;
                return;
            }
            var model = successEventData.FileModel;
            try
            {
                var result = successEventData.Result;
                if (model == null)
                {
                    log.Debug("DownloadCoursewareFileSuccessEvent: model is NULL");
                    return;
                }
                if (result == null)
                {
                    log.Debug("DownloadCoursewareFileSuccessEvent: result is NULL");
                    return;
                }
                // A failed part that is not part of an open is only logged.
                if (!result.Success && !model.IsOpen)
                {
                    log.Error(
                        $"资源库外链文件下载文件：{model.Name}失败 ！Code:{result.Code}, 原因：{result.Message}");
                    return;
                }

                // Once the open has failed or the progress box was closed (which cancels the
                // open), the parts still coming in are dropped.
                if (curSource.IsCancel)
                {
                    return;
                }
                // When a part fails while a file is being opened, every external resource is
                // marked cancelled and the failure is shown below; the file is not opened.
                if (!result.Success && model.IsOpen)
                {
                    //is error
                    externalResources.ForEach(f => { f.IsCancel = true; });
                }
                else if (downloadCount > 0)
                {
                    return;
                }

                // The progress box is closed once the open either completes or fails.
                if (wcMsgWin != null)
                {
                    wcMsgWin.Close();
                }

                //可以打开，全部下载成功
                WinCoursewareFileOpenBox winCoursewareFileOpenBox = new WinCoursewareFileOpenBox(Window.GetWindow(this), curSource);
                winCoursewareFileOpenBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                if (result.Success)
                {
                    // The host window's Uid is parsed as a window handle and brought to the
                    // foreground, and then the host window is closed.
                    if (int.TryParse(Window.GetWindow(this).Uid, out int findHwnd))
                    {
                        NativeMethods.SetForegroundWindow(new IntPtr(findHwnd));
                    }
                    Window.GetWindow(this).Close();
                    if (Path.GetExtension(model.MainFilePath).ToLower() == ".pptx" || Path.GetExtension(model.MainFilePath).ToLower() == ".ppt")
                    {
                        // Presentation checks run in order: neither CheckOffice nor IsWpsInstall
                        // shows the no-presentation box; CheckOffice without its add-in, or
                        // CheckWPS without its add-in, shows the install prompt; an add-in that is
                        // not loaded shows a warning, and OK then calls LoadPPTAddin.
                        if (!BasicUtil.CheckOffice() && !IsWpsInstall())
                        {
                            winCoursewareFileOpenBox.Close();
                            NoPPTMsgBox.ShowMsgBox(Window.GetWindow(this).Owner);
                            btnOpen.IsHitTestVisible = true;
                            return;
                        }
                        // Office 存在，但插件未安装
                        if (BasicUtil.CheckOffice() &&
                            !Equals(BasicUtil.CheckAddInInstsall(), true))
                        {
                            winCoursewareFileOpenBox.Close();
                            InstallAddinMessageBox.ShowMessage(Window.GetWindow(this), GlobalConfig.IsScreen == true, "");
                            return;
                        }
                        if (BasicUtil.CheckWPS() && !Equals(BasicUtil.CheckWPSAddinInstall(), true))
                        {
                            InstallAddinMessageBox.ShowMessage(Window.GetWindow(this), GlobalConfig.IsScreen == true, "");
                            return;
                        }
                        if (Equals(BasicUtil.CheckAddinLoad(), false))
                        {
                            winCoursewareFileOpenBox.Close();
                            var res = MateMessageBox.Show(new MsgInfo()
                            {
                                FirstMsg = SR.GetString("课件打开失败，大屏上需要开启PPT插件 下次启动生效！"),
                                Owner = Window.GetWindow(this),
                                BtnType = MessageBoxButton.OK,
                                BIcon = MessageBoxImage.Warning,
                                OkContent = SR.GetString("确认")
                            });
                            if (res == MessageBoxResult.OK)
                            {
                                BasicUtil.LoadPPTAddin();
                            }
                            else
                            {
                                btnOpen.IsHitTestVisible = true;
                            }
                            return;
                        }
                        // When every check passes, the flag is set, a RequestPlay message for the
                        // downloaded file goes through the pipe, and the handler waits 500 ms.
                        Constants.IsCheckNUIDialog = true;
                        var data = new PPTDownloadFileMsg()
                        {
                            Id = curSource.Id,
                            ActualPath = model.MainFilePath,
                            FileName = curSource.Name,
                            Request = RequestType.RequestPlay,
                            MD5 = curSource.Md5,
                            ISource = 1,
                            IType = 1
                        };
                        winCoursewareFileOpenBox.Show();
                        var dic = new Dictionary<string, object>
            {   { "type", PipeMsgType.TestCoursewareEvent},
                { PipeMsgType.CoursewareEvent.ToString(), data }
            };
                        PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(dic), null, true);
                        await Task.Delay(500);
                    }
                    else
                    {
                        winCoursewareFileOpenBox.Show();
                        // Any other file type is passed to explorer.exe with its path quoted, so
                        // paths that contain spaces stay one argument.
                        FileUtil.StartProcess("explorer.exe", "\"" + model.MainFilePath + "\"");
                    }
                }
                else
                {
                    // 下载文件失败！
                    winCoursewareFileOpenBox.Close();
                    btnOpen.IsHitTestVisible = true;
                    MateMessageBox.Show(new MsgInfo()
                    {
                        FirstMsg = SR.GetString("文件下载失败，请稍后重试！"),
                        Owner = Window.GetWindow(this),
                        BtnType = MessageBoxButton.OK,
                        BIcon = MessageBoxImage.None,
                        OkContent = SR.GetString("知道了")
                    });
                    log.Error($"资源库下载文件：{model.Name}失败 ！Code:{result.Code}, 原因：{result.Message}");
                }
            }
            catch (Exception e)
            {
                log.Error("DownloadCoursewareFileSuccessEvent：" + e);
            }
            finally
            {
                // Every exit from the try, including the returns for a missing model, a missing
                // result, a cancelled open and parts still pending, passes through here, so the
                // button is re-enabled three seconds after each event.
                await Task.Delay(3000);
                btnOpen.IsHitTestVisible = true;
            }
        }
        
        private void StartProcessWithAdmini()
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo()
            {
                FileName = "RGAddin.exe",
                Verb = "runas",
                WorkingDirectory = Constants.LocalFolder,
                UseShellExecute = true,
                Arguments = "/S"//静默安装
            };

            try
            {
                var process = new Process()
                {
                    EnableRaisingEvents = true,
                    StartInfo = processStartInfo
                };
                if (!process.Start())
                {
                    log.Debug("启动PPT安装插件脚本失败");
                }
            }
            catch (Win32Exception e)
            {
                log.Error($"StartProcessWithAdmini:{e}");
            }
            catch (Exception e)
            {
                log.Error($"StartProcessWithAdmini:{e}");
            }
        }
    }
}
