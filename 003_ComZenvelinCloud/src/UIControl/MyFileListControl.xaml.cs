/*
 * A WPF user control for the cloud file panel: it wraps an inner fileListContent panel and the
 * toolbar around it, and most toolbar clicks are forwarded to that panel. Loaded runs Init and
 * Unloaded runs Dispose, which calls UnInit. Init needs a non-empty token and a loaded control; it
 * starts model loading and the timer, and on the first pass after sign-in it seeds the breadcrumb
 * and registers event-bus handlers. LoginOut clears the shared CloudGlobal collections,
 * unregisters those handlers and resets the flag, so the next Init registers them again.
 * SearchModel filters all known models by name and switches the panel into a flat result view.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Plugin;
using Microsoft.Win32;
using System.Windows.Interop;
using Com.Zenvelin.Cloud.Events;
using Com.Zenvelin.Constant;
using RG.WPF.Toolkit.Controls;
using Com.Zenvelin.Cloud.RequestMsg;
using Newtonsoft.Json;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using System.Diagnostics;
using EventCore;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// MyFileListControl.xaml 的交互逻辑
    /// </summary>
    public partial class MyFileListControl : UserControl, IUIContent, IDisposable
    {
        // ILog是接口，
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// True while the event-bus handlers and the window Closing hook are not attached by this
        /// instance. It starts true so the first successful Init attaches them, and only LoginOut
        /// sets it back to true.
        /// </summary>
        private bool isUnsetEvent = true;

        /// <summary>
        ///判断是否界面初始化
        /// </summary>
        private bool isInit = false;

        /// <summary>
        ///判断是否界面初始化标识
        /// </summary>
        public bool IsInit
        {
            // Set to true only by Init once the control is loaded and a token exists. Cleared by
            // UnInit, so a later Init runs the setup again.
            get { return isInit; }
        }

        /// <summary>
        /// 关闭主界面
        /// </summary>
        public bool IsCloseMain { get; set; }


        /// <summary>
        ///构造函数初始化
        /// </summary>
        public MyFileListControl()
        {
            // The control can load and unload repeatedly, so Init and UnInit can run many times.
            // The isInit flag keeps a second Loaded without an Unloaded between them from starting
            // the work twice.
            InitializeComponent();
            Loaded += UiControl_Loaded;
            Unloaded += UiControl_Unloaded;
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="inited"></param>
        private void SendInitedMsg(bool inited)
        {
            // Builds an IsCloudOpened request with the given flag. It goes into a dictionary under
            // the string form of PipeMsgType.PPT_REQUEST, next to a "type" entry.
            PPTDownloadFileMsg isCloudOpenedMsg = new PPTDownloadFileMsg()
            {
                Request = RequestType.IsCloudOpened,
                CloudInitialied = inited,
            };
            Dictionary<string, object> infoMsg = new Dictionary<string, object>
            {
                { "type", Com.Zenvelin.NamedPipe.PipeMsgType.PPT_REQUEST },
                { PipeMsgType.PPT_REQUEST.ToString(), isCloudOpenedMsg },

            };
            // The whole dictionary is serialized to JSON and sent as one pipe message.
            PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(infoMsg), null, true);
        }

        /// <summary>
        /// 重新登录启动定时器集合
        /// </summary>
        public void StartTimerByTokenChanged()
        {
            // A timer is started only for a panel that is both loaded and visible. Otherwise no
            // timer is started here, and a hidden or unloaded panel waits for Init to start it.
            if ((this.IsLoaded) && (this.IsVisible))
            {
                // The null check keeps a second timer from being created when one already exists
                // after the token change.
                if (fileListContent.TimerData==null)
                {
                    fileListContent.InitTimer();
                }
            }
        }

        /// <summary>
        /// 设置弹框的遮罩层的显示和隐藏
        /// </summary>
        /// <param name="opacity">0.1或者1</param>
        public void SetPopupHide(double opacity)
        {
            try
            {
                // Only an exact 0 moves focus to btnNew. The callers in this class pass 1, and the
                // summary mentions 0.1 or 1.
                if (opacity == 0)
                {
                    btnNew.Focus();
                }
                fileListContent.gridPopupText.Opacity = opacity;//修订文件名的弹框层 

                // When the rename layer is bound to a list of files, every item's IsHover is
                // cleared, so no row stays highlighted while the opacity changes.
                if (fileListContent.gridPopupText.DataContext is List<CloudFileModel>)
                {
                    (fileListContent.gridPopupText.DataContext as List<CloudFileModel>).ForEach(f => { f.IsHover = false; });
                }
                fileListContent.gridLVRightDown.Opacity = opacity;
                gridPopNew.Opacity = opacity; // 新建弹出框半透
                          //存储位置的半透
                var gridMain1 = ControlsTool.FindVisualChild<Grid>(fileListContent.cbxFileType, false);
                if (gridMain1 == null) return;
                var popupMain1 = ControlsTool.FindVisualChild<Popup>(gridMain1);
                if (popupMain1 == null) return;
                popupMain1.Child.Opacity = opacity;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so a failed lookup never reaches the
                // caller.
                log.Error("捕获SetPopupHide异常：" + ex);
            }

        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        public void Init()
        {
            log.Debug("Init:");
            // These returns sit before the try block, so the finally block does not run for them
            // and DataLayer.CloudIsLoaded is left unchanged.
            if (isInit || string.IsNullOrEmpty(WebInteraction.CloudDiskWebInterfaces.Main.Token)) return;
            try
            {
                this.IsCloseMain = false;
                // If the control is not loaded yet, isInit stays false so the next Loaded event
                // retries. This return is inside the try, so the finally block still marks the
                // cloud as loaded.
                if (!this.IsLoaded)
                {
                    this.isInit = false;
                    return;
                }
                // The flag is set before the load and timer start, so an exception later in the
                // block still leaves isInit true until UnInit.
                this.isInit = true;
                // GetAllModel is handed to BasicUtil.SetThreads instead of being called directly
                // on this path.
                BasicUtil.SetThreads(fileListContent.GetAllModel);
                fileListContent.InitTimer();
                // Events are registered only once per sign-in (the crumbs once); LoginOut sets
                // isUnsetEvent back to true so the next Init registers them again, and skipping
                // that reset would leave the panel without event handlers.
                if (isUnsetEvent)
                {
                    // After a sign-out the two crumbs are still there (LoginOut goes back to the root).
                    if (fileListContent.CrumbPaths.Count == 0)
                    {
                        // Crumb width is the tool grid width minus 260 minus the type combo width.
                        // For example, 800 − 260 − 120 gives 420. The root crumb's model uses
                        // ParentId −1 and is a directory.
                        fileListContent.CrumbPaths.Add(new Crumb() { Address = "我的课件", BindingData = new CloudFileModel() { ParentId = -1, Name = "我的课件", IsDir = true, HasSync = HasSync.Normal }, Width = fileListContent.gridTool.ActualWidth - 260 - fileListContent.cbxFileType.ActualWidth });
                        fileListContent.CrumbPaths.Add(new Crumb() { Address = "...", BindingData = null, IsVisibility = false, Width = fileListContent.gridTool.ActualWidth - 260 - fileListContent.cbxFileType.ActualWidth });//文件面板属于隐藏，用于代替Path上个list路径上的文件夹名，在点击单个文件夹和重命名时出现
                    }
                    EventBus.GetInstance().Register<UploadSuccessEventData>(fileListContent.UploadSuccessEvent);
                    EventBus.GetInstance().Register((long)EventTypes.EVENT_CLOUD_FILE_SHOW, fileListContent.GoToMyResource);//课件云窗口可见事件
                    EventBus.GetInstance().Register((long)EventTypes.EVENT_CLOUD_UPLOAD_PPT, fileListContent.UploadPPTSaveToCloud);//上传PPT到课件云 
                    // The download handler is guarded by a flag on the shared CloudGlobal instance
                    // rather than by isUnsetEvent. LoginOut clears that flag, so the handler is
                    // attached once per sign-in however many times Init runs.
                    if (!CloudGlobal.Instance.IsDownloadEventInited)
                    {
                        EventBus.GetInstance().Register<DownloadSuccessEventData>(fileListContent.DownloadSuccessEvent);//加载下载事件
                        CloudGlobal.Instance.IsDownloadEventInited = true;
                    }
                    // Hooks the host window's Closing event so IsCloseMain turns true when it
                    // closes. Init sets it back to false on each call that gets this far.
                    Window.GetWindow(this).Closing += MyFileListControl_Closing;  //主界面关闭
                    (fileListContent.DataContext as CloudFileModels).UploadSuccessCount = 0;
                    (fileListContent.DataContext as CloudFileModels).UploadCount = 0;
                    (fileListContent.DataContext as CloudFileModels).SelectNum = "";
                    // Cleared only after every registration above succeeded. An exception before
                    // this line leaves it true, so the next Init repeats the registrations.
                    isUnsetEvent = false;
                }
                // The back-reference to this control is set on every successful pass, not only the
                // first one after sign-in.
                if (this.DataContext != null)
                    (this.DataContext as CloudFileModels).Control = this;
            }
            catch (Exception ex)
            {

                log.Error("Init", ex);
            }
            finally
            {
                // This runs whenever the try block was entered, including the not-loaded return
                // and the exception path.
                DataLayer.CloudIsLoaded = true;
            }
        }

        /// <summary>
        /// 主界面关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MyFileListControl_Closing(object sender, CancelEventArgs e)
        {
            this.IsCloseMain = true;
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void UnInit()
        {
            // The timer is stopped only if Init got past its loaded check. isInit is cleared
            // either way.
            if (isInit)
            {
                fileListContent.UnInitTimer();
            }
            isInit = false;
        }


        /// <summary>
        ///释放资源
        /// </summary>
        public void Dispose()
        {
            // Dispose only stops the timer. Event-bus handlers stay registered until LoginOut
            // removes them.
            UnInit();
        }

        /// <summary>
        ///控件加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void UiControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Init runs on every load, and its isInit and token checks make repeated calls return
            // early.
            this.Init();
        }

        /// <summary>
        /// 控件卸载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void UiControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloading stops the timer through Dispose, so the next load starts it again through
            // Init.
            this.Dispose();
        }


        /// <summary>
        /// 点击空白处时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking empty space moves focus to the style combo box and sets all popup layers
            // back to full opacity.
            fileListContent.cbStyleType.Focus();
            this.SetPopupHide(1);
        }

        /// <summary>
        /// 搜索
        /// </summary>
        public void SearchModel()
        {
            // The selection is cleared first in both paths.
            log.Debug("SearchModel Begin:");
            CloudGlobal.Instance.ClearSelectModel();
            // With empty search text, the normal folder view comes back. The list is cleared, a
            // waiting box is shown, the breadcrumb and the New and Upload buttons reappear, the
            // context menu is enabled again, and ReflesUI reloads the list. The waiting box is not
            // closed in this method.
            if (string.IsNullOrEmpty(txtSearch.Text))
            {
                CloudGlobal.Instance.CloudFileModels.Clear();
                WaitingBox.ShowTransparent(this, "加载中...");
                CloudGlobal.Instance.ClearSelectModel();
                fileListContent.breadPath.Visibility = Visibility.Visible;
                btnNew.Visibility = Visibility.Visible;
                btnUpload.Visibility = Visibility.Visible;
                fileListContent.popLVMouseRightDown.IsEnabled = true;
                fileListContent.tbSearch.Text = "";
                fileListContent.ReflesUI();
                return;
            }
            CloudGlobal.Instance.CloudFileModels.Clear();
            CloudFileCollection fileModels = new CloudFileCollection();
            // Matching is a case-sensitive substring test over AllModels, not just the current
            // folder. For example, "课件" matches "我的课件1", and the result replaces CloudFileModels
            // with a new collection.
            CloudGlobal.Instance.AllModels.Where(w => w.Name.Contains(txtSearch.Text)).ToList().ForEach(f =>
            {
                fileModels.Add(f);
            });
            CloudGlobal.Instance.CloudFileModels = fileModels;
            foreach (var c in CloudGlobal.Instance.CloudFileModels)
            {
                // Items with no stored record keep their current HasSync state.
                var cloud = CloudGlobal.Bll.FindModel(c.Id);
                if (cloud == null) continue;
                // Directories are always shown as in sync.
                if (c.IsDir)
                {
                    c.HasSync = HasSync.Normal;
                }
                // A file counts as in sync when its local copy exists, its Md5 equals the stored
                // one, and no download is queued or running for it.
                if (File.Exists(c.ActualPath) && c.Md5 == cloud.Md5
                    && c.HasSync != HasSync.DownLoad && c.HasSync != HasSync.DownLoading)
                {
                    c.HasSync = HasSync.Normal;
                }
            }
            // Sets up the view for the results. When there are none, the toolbar and list are
            // hidden and the empty label shows the no-results text.
            if (CloudGlobal.Instance.CloudFileModels.Count() > 0)
            {
                fileListContent.gridTool.Visibility = Visibility.Visible;
                fileListContent.gridEmpty.Visibility = Visibility.Collapsed;
                fileListContent.gridMain.Visibility = Visibility.Visible;
            }
            else
            {
                fileListContent.gridTool.Visibility = Visibility.Collapsed;
                fileListContent.gridEmpty.Visibility = Visibility.Visible;
                fileListContent.labelEmpty.Content = "暂无搜索结果";
                fileListContent.gridMain.Visibility = Visibility.Collapsed;
            }
            // Thumbnails are fetched for the results only, and the current type filter index is
            // applied to them.
            BasicUtil.SetThreads(fileListContent.DownLoadThumbnailImg, CloudGlobal.Instance.CloudFileModels);
            fileListContent.ShowFileType(fileListContent.cbxFileType.SelectedIndex);
            // Results can come from different folders, so the breadcrumb, Upload, New and the
            // right-click menu are turned off until the search text is empty again.
            fileListContent.breadPath.Visibility = Visibility.Collapsed;
            btnUpload.Visibility = Visibility.Collapsed;
            btnNew.Visibility = Visibility.Collapsed;
            fileListContent.popLVMouseRightDown.IsEnabled = false;
            fileListContent.ReflesUI();
            log.Debug("SearchModel End:");
        }


        /// <summary>
        /// 搜索栏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            // With text present, both the view model's SearchString and the panel's BackSearch are
            // set to empty. With empty text, the click does nothing.
            if (!string.IsNullOrEmpty(txtSearch.Text))
            {
                ((CloudFileModels)this.DataContext).SearchString = "";
                fileListContent.BackSearch = "";
            }
        }
        /// <summary>
        /// 退出重新给数据赋值
        /// </summary>
        public void LoginOut()
        {
            // Clears the shared CloudGlobal data and both download-event flags before
            // unregistering, so Init can register the handlers again.
            CloudGlobal.Instance.AllModels.Clear();
            CloudGlobal.Instance.CloudFileModels.Clear();
            CloudGlobal.Instance.UploadListModels.Clear();
            CloudGlobal.Instance.IsDownloadEventInited = false;
            CloudGlobal.Instance.IsPPTDownloadEventInited = false;
            EventBus.GetInstance().UnRegister<UploadSuccessEventData>(fileListContent.UploadSuccessEvent);//上传成功事件注销
            EventBus.GetInstance().UnRegister<DownloadSuccessEventData>(fileListContent.DownloadSuccessEvent);//下载事件注销
            EventBus.GetInstance().UnRegister((long)EventTypes.EVENT_CLOUD_FILE_SHOW, fileListContent.GoToMyResource);//课件云窗口可见事件注销
            EventBus.GetInstance().UnRegister((long)EventTypes.EVENT_CLOUD_UPLOAD_PPT, fileListContent.UploadPPTSaveToCloud);//上传PPT到课件云 
            // Resetting this flag lets the next Init register the events again after they were
            // unregistered above; the crumbs stay, back at the root.
            isUnsetEvent = true;
            // Mirrors the flag Init sets in its finally block.
            DataLayer.CloudIsLoaded = false;
            // Dispose stops the timer before the inner panel runs its own sign-out.
            this.Dispose();
            fileListContent.LoginOut();
        }
        #region ppt工具栏click事件

        /// <summary>
        /// 上传
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnUpload_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog open = new System.Windows.Forms.OpenFileDialog();
            // The first filter entry combines all the supported extensions, and the later entries
            // narrow them by category. Multiselect lets several files go to UploadInit together.
            open.Filter = "所有类型(*.*)|*.ppt;*.pptx;*.pdf;*.txt;*.doc;*.docx;*.xls;*.xlsx;*.xlsm;*.bmp;*.jpg;*.jpeg;*.png;*.gif;*.tif;*.svg;*.mp3;*.wav;*.wma;*.ogg;*.aac;*.mp4;*.rmvb;*.avi;*.rm;*.3gp;*.mkv;*.mov;*.flv;*.wmv;*.swf;*.mpg;*.rar;*.zip|课件(*.ppt,*.pptx)|*.ppt;*.pptx|文档(*.pdf,*.txt,*.doc,*.docx,*.xls,*.xlsx,*.xlsm;)|*.pdf;*.txt;*.doc;*.docx;*.xls;*.xlsx;*.xlsm;|图片(*.bmp,*.jpg,*.jpeg,*.png,*.gif,*.svg,*.tif)|*.bmp;*.jpg;*.jpeg;*.png;*.gif;*.svg;*.tif|音频(*.mp3,*.wav,*.wma,*.ogg,*.aac)|*.mp3;*.wav;*.wma;*.ogg;*.aac|视频(*.mp4,*.rmvb,*.avi,*.rm,*.3gp,*.mkv,*.flv,.mov,.wmv,.mpg,.swf)|*.mp4;*.rmvb;*.avi;*.rm;*.3gp;*.mkv;*.flv;*.mov;*.wmv;*.swf;*.mpg|压缩文件(*.rar,*.zip)|*.rar;*.zip";
            open.Multiselect = true;
            if (open.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The upload click is reported only after the dialog returns OK.
                GernerMethod.SendDotModel(DotOperaType.UPLOAD_BUTTON_CLICK, OperaFileType.DOCUMENT);
                WaitingBox.Show(this, "上传中...");
                // The target folder is the BindingData of the breadcrumb selected in breadPath. If
                // the selected crumb is the hidden "..." one, whose BindingData is null, null is
                // passed.
                fileListContent.UploadInit(open.FileNames, true, true, fileListContent.CrumbPaths[fileListContent.breadPath.SelectedIndex].BindingData as CloudFileModel, true);
                // The waiting box shown above is closed once UploadInit returns.
                WaitingBox.CloseMsg(false);
            }
        }

        /// <summary>
        /// 新建
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the New popup, anchored to the clicked button. btnNew stops taking hits
            // until popNew_Closed turns hit testing back on.
            Button bt = sender as Button;
            popNew.PlacementTarget = bt;
            popNew.IsOpen = popNew.IsOpen == false ? true : false;
            btnNew.IsHitTestVisible = false;
            e.Handled = true;
        }


        /// <summary>
        ///下载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnDownLoad_Click(object sender, RoutedEventArgs e)
        {
            // Download is handled entirely by the inner panel.
            this.fileListContent.BtnDownLoad_Click(sender, e);
        }


        /// <summary>
        /// 复制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCopy_Click(object sender, RoutedEventArgs e)
        {
            // Copy is handled entirely by the inner panel.
            this.fileListContent.BtnCopy_Click(sender, e);
        }


        /// <summary>
        /// 移动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnMoveTo_Click(object sender, RoutedEventArgs e)
        {
            // Move is handled entirely by the inner panel.
            this.fileListContent.BtnMoveTo_Click(sender, e);
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The delete action is reported after the panel's handler returns.
            this.fileListContent.BtnDelete_Click(sender, e);
            GernerMethod.SendDotModel(DotOperaType.DELETE_BUTTON_CLICK);
        }

        #endregion ppt工具栏click事件

        #region 弹出框的
        /// <summary>
        /// 新建文件夹
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnNewDirLv_Click(object sender, RoutedEventArgs e)
        {
            fileListContent.BtnNewDirLv_Click(sender, e);
            // Reports NEW_FLODER_BUTTON_CLICK after the panel creates the folder.
            GernerMethod.SendDotModel(DotOperaType.NEW_FLODER_BUTTON_CLICK);
        }

        /// <summary>
        /// 新建文稿
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnNewFile_Click(object sender, RoutedEventArgs e)
        {
            fileListContent.BtnNewFile_Click(sender, e);
            // Reports UPLOAD_BUTTON_CLICK after the panel's new-file handler returns.
            GernerMethod.SendDotModel(DotOperaType.UPLOAD_BUTTON_CLICK);
        }

        #endregion 弹出框的Click事件
        /// <summary>
        /// 弹框打开时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PopupOpen(object sender, EventArgs e)
        {
            // Opening behaviour for the popup is handled by the inner panel.
            fileListContent.PopupOpen(sender, e);
        }

        /// <summary>
        /// 弹框关闭时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void popNew_Closed(object sender, EventArgs e)
        {
            // Lets btnNew take clicks again once the New popup has closed, whatever closed it.
            btnNew.IsHitTestVisible = true;
        }

        private void TxtSearchFocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reports ACTIVE_SEARCH only when the change leaves the search box focused, not when
            // focus leaves it.
            if (txtSearch.IsFocused)
            {
                GernerMethod.SendDotModel(DotOperaType.ACTIVE_SEARCH);
            }
        }

        /// <summary>
        /// 监听全局Delete事件 批量删除 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only the Delete key is handled here. Every other key passes through untouched.
            if (e.Key == Key.Delete)
            {
                // Delete acts only while the bulk action bar is visible and no text box has the
                // key, and then the key is not passed on to other handlers.
                if (this.wpMore.Visibility == System.Windows.Visibility.Visible && !(e.OriginalSource is TextBoxBase))
                {
                    // Raising Click on btnDeleteMore runs the same handler as clicking the bulk
                    // delete button.
                    this.btnDeleteMore.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    e.Handled = true;//是否经过此事件阻断该键盘的其他事件
                }
            }
        }
    }
}
