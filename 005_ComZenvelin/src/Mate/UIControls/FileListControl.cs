/*
 * Keeps an online whiteboard file in step with the server and shows it in a separate maximized
 * window. Init runs on Loaded and starts GetFilePages in the background; that call fetches the
 * whiteboard list, takes the first file (or creates a new one) and requests its pages, and later a
 * polling timer and several events call GetPages again. Page results arrive in GetUserFileEnd,
 * which updates MateGlobal.Instance.CurrentFile and the page list, then calls
 * UpdateOfflineWhiteBoardData on the UI thread to merge server pages into the open editor and
 * publish local pages that were never uploaded. Page thumbnails are then fetched into a cache
 * folder, one file per page version. The timer, lastCheckTime, showWindow and EditControlValue
 * fields are shared by these paths, and UnInit undoes what Init set up.
 */
using EventCore;
using log4net;
using Com.Zenvelin.Mate.Dictionaries;
using Com.Zenvelin.Mate.UIControls;
using Com.Zenvelin.Mate.WebInteraction;
using Com.Zenvelin.WhiteBoard.Msgs;
using Com.Zenvelin.Web.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using Timer = System.Timers.Timer;
using CC=Com.Zenvelin.Constant.Constants;
using System.Runtime.CompilerServices;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.MateFiles.FileHelpers;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.WhiteBoard;
using System.Windows.Controls;
using Com.Zenvelin.Utils;
using System.Windows.Input;
using Com.Zenvelin.Mate.Windows;
using Com.Zenvelin.MateFiles;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Mate.Utils;
using Com.Zenvelin.Extensions;
using Size = System.Windows.Size;
using Image = Com.Zenvelin.MateFiles.Shapes.Image;

namespace Com.Zenvelin.Mate.UIControls
{
    /// <summary>
    /// FileListControl.xaml 的交互逻辑
    /// </summary>
    public partial class FileListControl : UserControl, IUIContent, IPageCanvas
    {

        #region 成员

        private  readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Polling timer whose callback calls GetPages; it is null whenever polling has been
        /// stopped through UnInitTimer, and InitTimer creates a new one on demand.
        /// </summary>
        private Timer timer = null;

        #region 这个时间言是获取最近修改的时间，不是最近查看的时间。

        /// <summary>
        /// Null until the first successful response; after that it holds the LastModifiedTime of
        /// the most recent list or page response and is passed back into GetWhiteboardList.
        /// </summary>
        private long? lastCheckTime = null;

        #endregion
        /// <summary>
        /// Backing field for the lazily created editor window; ShowWindow_Closed resets it to null
        /// so the next ShowWindow access builds a fresh window.
        /// </summary>
        private Com.Zenvelin.Mate.Windows.ShowWindows showWindow = null;
        public Com.Zenvelin.Mate.Windows.ShowWindows ShowWindow
        {
            get
            {
                // The window is created once and reused until it closes; the same instance is also
                // published under "MateWindow" in GlobalConfig, where UpdateOfflineWhiteBoardData
                // can find it.
                if (showWindow == null)
                {
                    Window wd = Window.GetWindow(this);
                    // When this control is not yet inside a window, the main window stored in
                    // GlobalConfig is used as the owner instead.
                    if(wd == null)
                    {
                        wd=GlobalConfig.GetParams("MainWindow") as Window;
                    }
                    // WPF refuses to set Owner to a window that has never been shown, so an owner
                    // that is not loaded or has no presentation source is dropped and the window
                    // opens without an owner.
                    if ((wd!=null && !wd.IsLoaded) ||
                        (wd != null && PresentationSource.FromVisual(wd)==null))
                    {
                        wd = null;
                    }
                    showWindow = new Windows.ShowWindows()
                    {
                        Owner = wd,
                        WindowState = WindowState.Maximized
                    };
                    GlobalConfig.SetParams("MateWindow", showWindow);
                    // These handlers clear the cached window when it closes and swap visibility
                    // with the host window when it shows or hides.
                    showWindow.Closed += ShowWindow_Closed;
                    showWindow.IsVisibleChanged += ShowWindow_IsVisibleChanged;
                }
                return showWindow;
            }
        }
        /// <summary>
        /// Guards Init and UnInit so that repeated Loaded, Unloaded or Closing events set up and
        /// tear down only once per cycle.
        /// </summary>
        private bool isInit = false;
        /// <summary>
        /// 是否初始化
        /// </summary>
        public bool IsInit { get { return isInit; } }

        /// <summary>
        /// 绘图控件
        /// </summary>
        public EditControl EditControlValue = null;

        
        #endregion

        #region 构造函数
        public FileListControl()
        {

            InitializeComponent();
            // Loaded starts everything through Init; Unloaded and the host window's Closing both
            // end in UnInit through Dispose.
            this.Loaded += UiControl_Loaded;
            this.Unloaded += UiControl_Unloaded;
        }
        #endregion

        public void Init()
        {
            // A second Loaded while still initialized does nothing, so the event bus handler and
            // the background fetch are not started twice.
            if (isInit)
            {
                return;
            }
            isInit = true;
            try
            {
                // GetWindow needs the control to be in a window, which is why Init runs from
                // Loaded; if it fails, the catch logs the error and the steps after it are
                // skipped.
                System.Windows.Window.GetWindow(this).Closing += WindowClosed;
                // Tag false means the first page load has not yet scrolled the list;
                // GetUserFileEnd scrolls once and then sets it to true.
                pageList.Tag = false;
                // GetFilePages blocks on its web call with Wait, so it is handed to
                // BasicUtil.SetThreads rather than run on the UI thread.
                BasicUtil.SetThreads(GetFilePages);
                // SetUserHandler is registered under the same event id that UnInit later
                // unregisters.
                EventBus.GetInstance().Register(3L, SetUserHandler);
                InitTimer();
                // The page list reaches back into this control through IPageCanvas to show, add,
                // jump to and delete pages.
                pageList.PageCanvas = this;
            }
            catch (Exception e)
            {
                log.Error("Init", e);
            }
        }




        public void UnInit()
        {
            log.Info("FileListControl UnInit:" + isInit.ToString());
            // Calls made while not initialized, such as the second of Unloaded and Closing, only
            // log.
            if (isInit)
            {
                isInit = false;
                UnInitTimer();
                // Clears the selection and the shown file so a later Init starts from an empty
                // list.
                pageList.CbSel.IsChecked = false;
                pageList.SetFile((FileContent)null);
                EventBus.GetInstance().UnRegister(3L, SetUserHandler);
            }
        }


        public void Dispose()
        {
            // Dispose only calls UnInit, so the control can be initialized again after it is
            // disposed.
            UnInit();
        }

        #region  事件
        public void UiControl_Loaded(object sender, RoutedEventArgs e)
        {
            Init();
        }

        private void WindowClosed(object sender, EventArgs e)
        {
            Dispose();
        }

        public void UiControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Dispose();
        }




        #endregion



        /// <summary>
        /// 令牌变化后重新启动定时器。
        /// </summary>
        public void StartTimerByTokenChanged()
        {
            // The timer restarts only while the control is loaded and visible, so a token change
            // while hidden does not resume polling.
            if (this.IsLoaded && this.IsVisible)
            {
                InitTimer();
            }
            
        }
        /// <summary>
        /// 显示一个空白白板
        /// </summary>
        public void ShowEmptyWhiteBoard()
        {
            // The editor is created lazily and then reused by AddPage, GotoPage and
            // ShowEmptyWhiteBoard until ResetShowWindow disposes it.
            if (EditControlValue == null)
            {
                EditControlValue = new EditControl();
            }
            ShowWindow.SetContent(EditControlValue);
            ShowWindow.Show();

            // In screen mode the window goes full screen without the taskbar and is made topmost
            // long enough to come to the front.
            if (Com.Zenvelin.Constant.GlobalConfig.IsScreen == true)
            {
                TaskBar.DoWithoutTaskBar(() =>
                {
                    FullScreenHelper.StartFullScreen(this.ShowWindow);
                },this.EditControlValue.renderCanvas);
                this.ShowWindow.Topmost = true;
                this.ShowWindow.Activate();
                this.ShowWindow.Show();
                // After 1000 ms Topmost is switched off again; the change goes through the
                // Dispatcher because the window belongs to the UI thread.
                BasicUtil.SetTimers((() =>
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.ShowWindow.Topmost = false;
                    }));

                }), 1000);
            }
            // Reports DotOperaType.OnlineWhiteBoard with 2 here, while GotoPage reports the same
            // type with 1.
            GernerMethod.SendDotModel(DotOperaType.OnlineWhiteBoard,2);
        }

        /// <summary>
        /// 显示重置
        /// </summary>
        public void ResetShowWindow()
        {
            // Nothing happens when no editor exists; otherwise the content is detached from the
            // window before the editor is disposed.
            if (EditControlValue != null)
            {

                ShowWindow.SetContent(null);
                // IsLoadAtom is turned off before Dispose, and the field is then set to null so
                // the next show creates a new EditControl.
                this.EditControlValue.renderCanvas.IsLoadAtom = false;
                this.EditControlValue.Dispose();
                this.EditControlValue = null;
            }
        }

        /// <summary>
        /// 上一页，白板就换了，就不能这么换了。
        /// </summary>
        public void Pre()
        {
        }

        /// <summary>
        /// 下一页。
        /// </summary>
        public void Next()
        {
        }



        /// <summary>
        /// 新增页面
        /// </summary>
        /// <param name="index"></param>
        public void AddPage(int index = -1)
        {
            if (EditControlValue == null)
            {
                EditControlValue = new EditControl();
            }
            // The render canvas is pointed at the global current file before the page is added, so
            // the page goes into that file.
            EditControlValue.renderCanvas.CurFile = MateGlobal.Instance.CurrentFile;
            // The index, -1 by default, is passed on unchanged; how it is read is up to the render
            // canvas.
            EditControlValue.renderCanvas.AddPage(index);
            ShowWindow.SetContent(EditControlValue);
            ShowWindow.Show();
            GernerMethod.SendDotModel(DotOperaType.OnlineWhiteBoardAddPage);

        }

        /// <summary>
        /// 跳页
        /// </summary>
        /// <param name="index"></param>
        public void GotoPage(int index)
        {
            if (EditControlValue == null)
            {
                EditControlValue = new EditControl();
            }
            // Jumping needs a current file that has pages; without one the error is logged and the
            // window is not shown, although the editor object has already been created.
            if(MateGlobal.Instance.CurrentFile==null || !MateGlobal.Instance.CurrentFile.HasPage)
            {
                log.Error("MateGlobal.Instance.CurrentFile Is Null or Zero");
                return;
            }
            EditControlValue.renderCanvas.CurFile = MateGlobal.Instance.CurrentFile;
            EditControlValue.renderCanvas.GotoPage(index);
            ShowWindow.SetContent(EditControlValue);
            ShowWindow.Show();
            GernerMethod.SendDotModel(DotOperaType.OnlineWhiteBoard, 1);
        }

        /// <summary>
        /// 删除页
        /// </summary>
        /// <param name="indexs"></param>
        public void DeletePages(params int[] indexs)
        {
            // Pages are removed from the global current file; with no current file the call does
            // nothing.
            var curfile = MateGlobal.Instance.CurrentFile;
            if (curfile == null) return;
            // The pages are looked up by index before any of them is removed, so removing one page
            // does not shift the indexes of the others. For example, with indexes 1 and 3 both
            // pages are captured first and then removed by reference. A repeated index makes
            // Dictionary.Add throw.
            Dictionary<int, SlidePage> oldItems = new Dictionary<int, SlidePage>();
            foreach (var i in indexs)
            {
                if (i >= 0 && i <= curfile.PageCount)
                {
                    oldItems.Add(i, curfile.SlidePages[i]);
                }
            }
            // All removals go out as one PagesEventMsg, one PAGE_REMOVE entry per page, each
            // carrying the page's index from before the removal.
            PagesEventMsg msg = new PagesEventMsg(this);
            foreach (var i in oldItems)
            {
                curfile.SlidePages.Remove(i.Value);
                var model = new PageEventMsg(PageUpdateType.PAGE_REMOVE, i.Value, this)
                {
                    PageIndex = i.Key,
                };
                msg.Add(model);
            }
            EventBus.GetInstance().AsycTriggerId(msg);
            GernerMethod.SendDotModel(DotOperaType.OnlineWhiteBoardDeletePage);

        }




        #region 下载缩略图

        /// <summary>
        /// 下载缩略图，白板页面的缩略图在元素变化后自己生成。
        /// </summary>
        /// <param name="oldFiles"></param>
        void DownLoadThumbnailImg(SlidePages oldFiles)
        {

            try
            {
                // Nothing is downloaded for a null page list or while the network is flagged as
                // failing.
                if (oldFiles == null || MateGlobal.Instance.IsNetError)
                {
                    return;
                }
                // Ensures the thumbnail cache folder exists before any file is written into it.
                FileUtil.CreateDirectory(CloudHelper.Instances().ThumbsFolder);
                List<int> notEqual = new List<int>();
                for (var i = 0; i < oldFiles.Count; i++)
                {

                    if (!UpdateThumbnailImg(oldFiles[i]))
                    {
                        notEqual.Add(i + 1);
                    }
                    // Pumps pending Windows Forms messages between pages while the loop runs.
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            catch (Exception e)
            {
                log.Error("DownLoadThumbnailImg", e);
            }

        }

        bool UpdateThumbnailImg(SlidePage slide)
        {
            // Cache files are named by page id and version, for example a page "p1" at version 3
            // maps to "p1_3.png", so a new page version never reuses an old image.
            string thumbsFile = Path.Combine(CloudHelper.Instances().ThumbsFolder, string.Format("{0}_{1}.png", slide.Id, slide.PageVer));
            // A cached image for this exact version is used directly and counts as success.
            if (File.Exists(thumbsFile))
            {
                slide.SnapThumbsFilePath = thumbsFile;
                return true;
            }
            // IsDownThumbsVersion equal to the current version means an earlier download for this
            // version already returned an error body, so it is not requested again and false is
            // returned.
            if (slide.IsDownThumbsVersion != null && (slide.IsDownThumbsVersion == ((slide.PageVer.ToString()) ?? "")))
            {
                return false;
            }
            // The download runs asynchronously; WriteImage receives the slide as task state, and
            // true is returned before the image is on disk.
            var data = WebInterfaces.Main.GetUrlImage(slide.Id);
            if (data != null)
            {
                data.ContinueWith(WriteImage, slide);
            }
            return true;
        }
        void WriteImage(Task<Stream> obj, object slide)
        {
            // The continuation state must be the SlidePage passed by UpdateThumbnailImg.
            SlidePage state = slide as SlidePage;
            if (state == null)
            {
                log.Error("WriteImage Error: State Not is Shapes.Image");
                return;
            }
            if (obj.IsCompleted)
            {
                string imgFile = null;
                try
                {
                    // A faulted task or a null stream is logged and nothing is written.
                    if (obj.IsFaulted || obj.Result == null)
                    {
                        log.Error("WriteImage Error: Result Is Null", obj.Exception);
                        return;
                    }
                    // The path must match the name UpdateThumbnailImg checks, so the next pass
                    // finds the file in the cache.
                    imgFile = Path.Combine(CloudHelper.Instances().ThumbsFolder, string.Format("{0}_{1}.png", state.Id, state.PageVer));

                    using (FileStream save = new FileStream(imgFile, System.IO.FileMode.OpenOrCreate))
                    {
                        obj.Result.CopyTo(save);
                    }
                    try
                    {
                        var fileInfo = new FileInfo(imgFile);
                        // A response under 2 KB may be a JSON error body rather than an image. If
                        // its text starts with "{", the message is logged, the version is marked
                        // as attempted and the file is deleted, so this version is not requested
                        // again.
                        if(fileInfo.Length<2*1024)
                        {
                            var txt = FileUtil.ReadFile(imgFile, System.Text.Encoding.UTF8);
                            if(txt.StartsWith("{"))
                            {
                                var json = JsonConvert.DeserializeObject<ResultBase<string>>(txt);
                                log.Error(json.Message);
                                state.IsDownThumbsVersion = (state.PageVer.ToString()) ?? "";
                                FileUtil.DeleteFile(imgFile);
                                return;
                            }
                        }
                    }
                    catch
                    { }
                    
                    // Any failure inside the JSON check is ignored and the file is kept as the
                    // thumbnail; the version is recorded either way.
                    state.SnapThumbsFilePath = imgFile;
                    state.IsDownThumbsVersion = (state.PageVer.ToString()) ?? "";
                }
                catch (Exception e)
                {
                    e.WriteToConsoleLine();
                    log.Error("WriteImage", e);
                    // After a write failure the partly written file is deleted so it is not picked
                    // up as a cached thumbnail.
                    if (imgFile != null)
                    {
                        FileUtil.DeleteFile(imgFile);
                    }
                }
            }
            else
            {
                // Reached only when the task had not completed; its exception is logged.
                log.Error("WriteImage", obj.Exception);
            }
        }


        #endregion



        #region 启动。
        private void InitTimer()
        {
            // The timer is created once, with Timer_Tick as callback and 10000 as interval, and
            // restarted on later calls.
            if (timer == null)
            {
                timer = BasicUtil.SetTimers(Timer_Tick, 10000, true);
            }
            timer.Start();
        }
        private void UnInitTimer()
        {
            if (timer != null)
            {
                // Setting the field to null after Stop lets the next InitTimer create a new timer
                // instead of restarting this one.
                timer.Stop();
                timer = null;
            }
        }

        #endregion

        #region 文件与页面处理

        
        public  void GetFilePages()
        {
            // The waiting box stays up while the list request blocks this thread and is closed
            // before the result is examined.
            WaitingBox.ShowTransparent(this, SR.GetString("In Loading"));
            try
            {

                log.Info("GetWhiteboardList");
                // Asks for the whiteboard list with arguments 0 and 1 and the last known
                // modification time, which is null on the first call.
                var getTask = WebInterfaces.Main.GetWhiteboardList(0, 1, lastCheckTime);
                getTask.Wait();
                log.Info("GetWhiteboardList End");
                WaitingBox.CloseMsg(true);

                var result = getTask.Result;
                if (result.Success == true)
                {
                    this.lastCheckTime = result.LastModifiedTime;
                    FileContent currentFile = null;

                    // The first returned file becomes the current file and its pages are
                    // requested; GetUserFileEnd closes the second waiting box.
                    if (result.Content.Count > 0)
                    {
                        WaitingBox.ShowTransparent(this, SR.GetString("Mate_Loading"));
                        currentFile = result.Content[0];
                        MateGlobal.Instance.CurrentFile = currentFile;
                        GetPages(currentFile.FileId);
                        
                        
                    }
                    else
                    {
                        // With no file on the server, a new local file is created and
                        // UpdateOfflineWhiteBoardData is called with a null result, so the local
                        // editor pages are kept and published under the new file id.
                        currentFile = filesModel.AddNew();
                        UpdateOfflineWhiteBoardData(null, currentFile.FileId);
                        FileHelper.Instances().CurContent = currentFile;
                    }
                    // Raises change notification for CurPages in both branches so bindings re-read
                    // the pages.
                    filesModel.SetPropretyChanged(filesModel, "CurPages");
                }
                else
                {
                    switch (result.Code)
                    {
                        // Codes 1601 and 2401 are logged at info level; every other failure code
                        // is logged as an error. In GetUserFileEnd, code 2401 also stops polling.
                        case 1601:
                        case 2401:
                            log.Info("GetFilePages:" + result.Code.ToString());
                            break;
                        default:
                            log.Error("GetFilePages:" + result);
                            break;
                    }
                }

            }
            catch (Exception e)
            {
                // A failure anywhere in the fetch still closes the waiting box.
                log.Error("RefleshFiles", e);
                WaitingBox.CloseMsg(true);
            }
        }

        bool GetPages(string fileId = null)
        {
            try
            {
                // Without an explicit id the current file's id is used; when there is no current
                // file either, false is returned and no request is made. Otherwise the method
                // returns true, even if the request could not start.
                if (string.IsNullOrEmpty(fileId))
                {
                    if (MateGlobal.Instance.CurrentFile == null)
                    {
                        return false;
                    }
                    fileId = MateGlobal.Instance.CurrentFile.FileId;
                }
                log.Info("GetUserFileById");
                UtilTools.RunCurrent(() =>
                {
                    // The continuation state 0 is the starting retry count that GetUserFileEnd
                    // reads and increments.
                    WebInterfaces.Main
                    .GetPageList(fileId)
                         .ContinueWith(GetUserFileEnd, 0);
                });
               
            }
            catch (Exception e)
            {
                log.Error("GetPages", e);
                WaitingBox.CloseMsg(true);
            }
            return true;
        }
        private void UpdateOfflineWhiteBoardData(ResultBase<FileContent> result, string fileID = "")
        {
            // Does nothing once the application is shutting down and Application.Current is gone.
            if(Application.Current==null)
            {
                return;
            }
            // Calls from other threads re-post themselves to the UI thread and return, so the body
            // below always runs on the dispatcher thread.
            if(Application.Current.Dispatcher.Thread!=Thread.CurrentThread)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => 
                {
                    UpdateOfflineWhiteBoardData(result, fileID);
                }));
                return;
            }
            try
            {
                // Prefers this control's own window and falls back to the window published in
                // GlobalConfig, then searches it for the EditControl when none is held.
                Window mateWindow = showWindow;
                if (mateWindow == null)
                {
                    mateWindow = GlobalConfig.GetParams("MateWindow") as Window;
                }
                if (mateWindow != null)
                {
                    if (EditControlValue == null)
                    {
                        EditControlValue = mateWindow.FindVisualChild<EditControl>(false);
                    }
                    if (EditControlValue != null)
                    {
                        int shapeCount = 0;
                        var wbCanvas = (WhiteBoardCanvas)EditControlValue.boardControl.DataContext;
                        // Builds the per-user, per-pen-type key under which pen settings are
                        // saved; the stored config is applied whenever the board is found to hold
                        // no strokes.
                        var saveWithKey = Constants.SavePenMode + MateGlobal.Instance.UserInfo.Id + "_" + (int)InkConstants.PenType;
                        var configColor = DataLayer.Instance.GetConfig(saveWithKey);

                        // When the editor already shows the same file with the same page count,
                        // the server result is treated as already merged and nothing changes.
                        if (result != null && (EditControlValue.renderCanvas.CurFile.FileId == result.Content.FileId) 
                            && (EditControlValue.renderCanvas.CurFile.SlidePages.Count == result.Content.SlidePages.Count))
                        {
                            log.Info("editControl.renderCanvas.CurFile.FileId == result.Content.FileId &&   editControl.renderCanvas.CurFile.SlidePages.Count == result.Content.SlidePages.Count Return!!");
                            return;
                        }
                        // The loop stops at the first page with shapes, so shapeCount only tells
                        // whether any page has shapes, not how many.
                        for (int i = 0; i < wbCanvas.CurFile.SlidePages.Count; i++)
                        {
                            shapeCount += wbCanvas.CurFile.SlidePages[i].ShapeCount;
                            if (shapeCount > 0)
                            {
                                break;
                            }
                        }
                        // An empty board: local blank pages are dropped so that the server pages
                        // inserted below take their place.
                        if (shapeCount == 0)
                        {
                            //这里可能删除不要的空白，如果白板中没有空白则删除。
                            for (int i = 0; i < wbCanvas.CurFile.SlidePages.Count; i--, i++)
                            {
                                if ((result == null && wbCanvas.CurFile.SlidePages.Count == 1) 
                                    || (result != null && result.Content.SlidePages.Count == 0 && wbCanvas.CurFile.SlidePages.Count == 1))
                                {
                                    break;
                                }
                                wbCanvas.CurFile.SlidePages.Remove(wbCanvas.CurFile.SlidePages[i]);
                                log.Info("删除一页空白");

                            }
                            wbCanvas.SetPenSizeAndColorWithConfig(configColor);
                            log.Info("白板判断未书写，替换配置属性。");
                        }
                        else
                        {
                            //这里防止白板中有显示账号的ShapeCount数，但没有书写对象，判断是否只有一个文字对象
                            var isNotOnlyFont = false;
                            // Pages with shapes but no LineShape, such as a single text object,
                            // are treated as unwritten, and the saved pen settings are applied to
                            // them.
                            foreach (var dic in wbCanvas.CurFile.SlidePages)
                            {
                                if(isNotOnlyFont)
                                {
                                    break;
                                }
                                foreach (var ink in dic.Atoms)
                                {
                                    if (ink.Shape is LineShape)
                                    {
                                        isNotOnlyFont = true;
                                        break;
                                    }
                                }
                            }
                            //如果只有一个文字对象，替换为以前保存的画笔属性。
                            if (!isNotOnlyFont)
                            {
                                wbCanvas.SetPenSizeAndColorWithConfig(configColor);
                                log.Info("白板判断未书写，替换配置属性。");
                            }
                            else
                            {
                                // When real strokes exist, the current pen settings are saved
                                // instead and become the config for later empty boards.
                                wbCanvas.SavePenKindMode();
                                log.Info("白板判断有书写，记录属性");
                            }
                            //记录用户最后打开的页面ID ，用于获取配置的数据
                            if (wbCanvas.CurPage != null)
                            {
                                wbCanvas.SetLastPageID("" + MateGlobal.Instance.UserInfo.Id, wbCanvas.CurPage.Id);
                            }
                        }
                        // The local file is owned by the signed-in user id in string form.
                        wbCanvas.CurFile.Owner = "" + MateGlobal.Instance.UserInfo.Id;
                        if (result != null)
                        {
                            // Server pages are inserted at position 0 from last to first, so they
                            // end up in server order ahead of any local pages. IsOnLineInserting
                            // stays true until the last two inserts (i = 1 and i = 0).
                            wbCanvas.CurFile.IsOnLineInserting = true;
                            for (int i = result.Content.SlidePages.Count - 1; i >= 0 ; i--)
                            {
                                if (i == 1)
                                {
                                    wbCanvas.CurFile.IsOnLineInserting = false;
                                }

                                wbCanvas.InsertPage(result.Content.SlidePages[i], 0);
                            }
                            wbCanvas.CurFile.IsOnLineInserting = false;
                        }
                        // Without a server result and with no global current file, the editor's
                        // file becomes the global current file, so the next line has a target.
                        if (result == null && MateGlobal.Instance.CurrentFile ==null )
                        {
                            MateGlobal.Instance.CurrentFile = wbCanvas.CurFile;
                        }
                        MateGlobal.Instance.CurrentFile.SlidePages = wbCanvas.CurFile.SlidePages;
                        // The explicit fileID wins; when it is empty the id comes from the server
                        // result.
                        EditControlValue.renderCanvas.CurFile.FileId = string.IsNullOrEmpty(fileID) ? result.Content.FileId : fileID;
                        //修改画图控件缺少缩略图的问题。
                        for (int i = 0; i < wbCanvas.CurFile.SlidePages.Count; i++)
                        {
                            // PageVer 0 marks a page that has never been uploaded. Its version is
                            // raised to 1 and a PAGE_ADD event is published, followed by its
                            // thumbnail if one exists on disk and then its shapes.
                            if (wbCanvas.CurFile.SlidePages[i].PageVer == 0)
                            {
                                wbCanvas.CurFile.SlidePages[i].Ext.PageMatrix = wbCanvas.CurFile.SlidePages[i].PagePara.Matrix;
                                log.Info("上传第" + (i+1).ToString()+ "页");
                                wbCanvas.CurFile.SlidePages[i].PageVer += 1;
                                EventBus.GetInstance().AsycTriggerId(new PageEventMsg(
                                    PageUpdateType.PAGE_ADD, 
                                    wbCanvas.CurFile.SlidePages[i], this) { PageIndex = i });
                                if (File.Exists(wbCanvas.CurFile.SlidePages[i].SnapThumbsFilePath))
                                {
                                    var pageEventMsg = new PageEventMsg((long)MsgType.FileUploadNotify,
                                        wbCanvas.CurFile.SlidePages[i], this) { PageIndex = i };
                                    pageEventMsg.UpFiles.Add(wbCanvas.CurFile.SlidePages[i].Id,
                                        wbCanvas.CurFile.SlidePages[i].SnapThumbsFilePath);
                                    EventBus.GetInstance().AsycTriggerId(pageEventMsg);
                                    log.Info("上传第" + (i + 1).ToString() + "页的缩略图 "+ wbCanvas.CurFile.SlidePages[i].SnapThumbsFilePath);

                                }
                                // All shapes of the page go out as one batch, sent when the loop
                                // reaches the last atom. Image shapes add their backup file from
                                // the temp images folder to the upload list, and a page without
                                // atoms sends no batch.
                                ShapesEventData shapeesMsg = new ShapesEventData(this) { PageId = wbCanvas.CurFile.SlidePages[i].Id };
                                foreach (IAtom atom in wbCanvas.CurFile.SlidePages[i].Atoms)
                                {
                                    ShapeEventData shapoMsg = new ShapeEventData((long)MsgType.ShapeAdd, atom, this)
                                    { ShapeIndex = wbCanvas.CurFile.SlidePages[i].Atoms.IndexOf(atom), PageId = wbCanvas.CurFile.SlidePages[i].Id };
                                    shapeesMsg.Add(shapoMsg);

                                    if (atom.Shape is Image)
                                    {
                                       Image im = (atom.Shape as Image);
                                        string imgFile = Path.Combine(FileConstants.TempFolder, "images", im.BakFile);
                                        shapeesMsg.UpFiles.Add(atom.Id, imgFile);
                                    }
                                    if (atom == wbCanvas.CurFile.SlidePages[i].Atoms.Last())
                                    {
                                        log.Info(string.Format("正在合并上传第{0}页的元素 {1} 个 ,图片文件数量 {2} 个：", i+1,
                                            shapeesMsg.Count, shapeesMsg.UpFiles.Count));
                                        EventBus.GetInstance().AsycTriggerId(shapeesMsg);
                                    }
                                }
                            }
                        }
                        // Only an empty board is moved. It goes to the last page id the user
                        // opened, taken from the refreshed config, and if that page is gone or no
                        // id is stored it goes to the last page.
                        if (shapeCount == 0)
                        {
                            DataLayer.Instance.RefleshConfig();
                            String lastPageID = DataLayer.Instance.GetConfig("lastPage" + MateGlobal.Instance.UserInfo.Id);
                            int pageIndex = 0;
                            if (string.IsNullOrEmpty(lastPageID))
                            {
                                log.Info(string.Format("string.IsNullOrEmpty(lastPageID)"));
                                pageIndex = wbCanvas.CurFile.SlidePages.Count - 1;
                                wbCanvas.GotoPage(pageIndex);
                            }
                            else
                            //搜索以前存在 配置表里面的页面
                            {
                                log.Info(string.Format("FileListControl 725  Get lastPageID is {0}", lastPageID));
                                var searchPage = wbCanvas.CurFile.SlidePages.FirstOrDefault((x) =>
                                {
                                    return x.Id == lastPageID;
                                });
                                //找到原有的页面，如果之前的页面不存在，就跳到最后一页。
                                if (searchPage != null)
                                {
                                    // No jump happens when the editor already shows the remembered
                                    // page.
                                    if (wbCanvas.CurPage == null)
                                    {
                                        pageIndex = wbCanvas.CurFile.SlidePages.IndexOf(searchPage);
                                        wbCanvas.GotoPage(pageIndex);
                                    }
                                    else if (wbCanvas.CurPage.Id != lastPageID)
                                    {
                                        pageIndex = wbCanvas.CurFile.SlidePages.IndexOf(searchPage);
                                        log.Info(string.Format("正在前往  " + pageIndex.ToString() + " + 1  页"));
                                        wbCanvas.GotoPage(pageIndex);
                                    }
                                    else
                                    {
                                        log.Info("页面ID一样，无需前往");
                                    }
                                }
                                else
                                {
                                    //这一页没找到，可能被删除等情况，前往最后一页。
                                    log.Info(string.Format("那一页没了，前往最后一页", 0));
                                    pageIndex = wbCanvas.CurFile.SlidePages.Count - 1;
                                    wbCanvas.GotoPage(pageIndex);
                                }
                            }
                            //第一页会获取两次
                            if (pageIndex == 0)
                            {
                                EditControlValue.GetWebCurPage();
                            }


                        }
                        else
                        {
                            log.Info("FileListControl： 不需要跳页");
                        }
                        // Forces a thumbnail of the current page now, before the properties below
                        // are set again.
                        wbCanvas.CreateThumbNow(wbCanvas.CurPage,true);
                        log.Info("生成一下临时缩略图，防止第一次生成的是白底的。");
                        wbCanvas.SlidesCount = wbCanvas.SlidesCount;
                        wbCanvas.SlideIndex = wbCanvas.SlideIndex;

                    }
                }
                else
                {
                    log.Info("MateWindow is Null");
                }
            }
            catch (Exception e)
            {
                log.Error("尝试更新mateWindow时出错 " + e);
            }
        }

        void GetUserFileEnd(Task<ResultBase<FileContent>> obj,object parma)
        {
            try
            {
                // parma carries the retry count, starting at 0 from GetPages and incremented on
                // each pass.
                int times = (int)parma;
                log.Info(string.Format("GetUserFileById End {0}",times));
                times++;
                var result = obj.Result;
                log.Info(result.ToString().Substring(0, Math.Min(400, result.ToString().Length)));
                if (result.Success == true)
                {
                    // The list selection is cleared before the file may be replaced.
                    pageList.PagesModel.SelectIndex = -1;
                    this.lastCheckTime = result.LastModifiedTime;
                    // The server file replaces the local one when there is no local file, the file
                    // versions differ, the local file has no pages, or the local file has one page
                    // while the server has more.
                    if (MateGlobal.Instance.CurrentFile == null || MateGlobal.Instance.CurrentFile.Filever != result.Content.Filever
                        || (MateGlobal.Instance.CurrentFile.PageCount == 0) || (MateGlobal.Instance.CurrentFile.PageCount == 1 && result.Content.PageCount > 1))
                    {
                        // Until user info is loaded, the method sleeps 150 ms and calls itself
                        // with the same task. It gives up once the count passes 40, which is about
                        // 40 waits or 6 seconds, and then sets IsUpdateWhiteBoard to false.
                        if(MateGlobal.Instance.UserInfo.IsEmpty())
                        {
                            if (times > 40)
                            {
                                MateGlobal.Instance.IsUpdateWhiteBoard = false;
                                log.Info("GetUserFileById End ：MateGlobal.Instance.UserInfo.IsEmpty() and times = 40  End!!");
                            }
                            else
                            {
                                System.Threading.Thread.Sleep(150);
                                log.Info("GetUserFileById End ：MateGlobal.Instance.UserInfo.IsEmpty() and times = " + times.ToString()+" Continue!!");
                                GetUserFileEnd(obj, times);

                            }                            
                            return;
                        }
                        MateGlobal.Instance.CurrentFile = result.Content;
                        // The page list and the editor merge are run through UtilTools.RunCurrent,
                        // while the current file and FileHelper are updated directly.
                        UtilTools.RunCurrent(() =>
                        {
                            pageList.SetFile(result.Content);
                            UpdateOfflineWhiteBoardData(result, "");
                        });
                        FileHelper.Instances().CurContent = result.Content;
                        filesModel.SetPropretyChanged(filesModel, "CurPages");
                    }
                    else
                    {
                        log.Info("未更新白板页面  result.Content.SlidePages.Count : " + result.Content.SlidePages.Count.ToString());

                    }

                    // Thumbnails for the current file's pages are fetched on a separate thread
                    // after every successful response, whether or not the file was replaced.
                    BasicUtil.SetThreads(()=> {
                            DownLoadThumbnailImg(MateGlobal.Instance.CurrentFile.SlidePages);
                    });
                    UtilTools.RunCurrent(()=> {
                        
                    // Scrolls to the end only on the first load after Init, then sets Tag to true
                    // so later polls keep the user's scroll position.
                    if(pageList.Tag!=null && !(bool)pageList.Tag)
                    {
                        pageList.ScollToEnd();
                        log.Info("第一次加载，滚动到末尾");

                        pageList.Tag = true;
                    }
                    
                    });


                }
                else
                {
                    switch (result.Code)
                    {
                        // Code 2401 stops polling until something calls InitTimer again; other
                        // failure codes are only logged.
                        case 2401:
                            {
                                UnInitTimer();
                                break;
                            }
                        default:
                            log.Error("GetUserFileEnd:" + result.Message );
                            break;
                    }
                }

            }
            catch
            {

            }
            finally
            {
                WaitingBox.CloseMsg(true);
            }
        }

        

        #endregion

        #region 事件监听

        private void ShowWindow_Closed(object sender, EventArgs e)
        {
            // Clears both references so the next ShowWindow access builds a new window and
            // GlobalConfig no longer points at the closed one.
            showWindow = null;
            GlobalConfig.SetParams("MateWindow", null);
        }

        private void ShowWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Visibility changes after UnInit are ignored, so a torn-down control does not restart
            // polling.
            if (!isInit)
            {
                return;
            }
            // While the editor window is visible, polling stops and the host window is hidden.
            // When it hides, the host returns, polling resumes and the pages are fetched at once.
            if (Object.Equals(e.NewValue, true))
            {
                UnInitTimer();
                Window c = System.Windows.Window.GetWindow(this);
                c.Hide();
            }
            else
            {
                InitTimer();
                Window c = System.Windows.Window.GetWindow(this);
                c.Show();
                GetPages();
            }
        }
        private void Timer_Tick()
        {
            // Each tick re-requests the current file's pages; GetUserFileEnd decides whether
            // anything changed.
            GetPages();
        }

        private void SetUserHandler(object sender, IEventData eventData)
        {
            // Only ModuleEventData with non-blank EventParams restarts polling; any other event is
            // ignored.
            var ui = eventData as ModuleEventData;
            if (ui != null)
            {
                if (string.IsNullOrWhiteSpace(ui.EventParams))
                {
                    return;
                }
                //否则刷新页面。
                InitTimer();
            }
        }
        #endregion




    }
}
