/*
 * Hosts the whiteboard editor as a WPF control. It links a render canvas to a board control,
 * restores the user's last viewed page, and applies page and shape messages that arrive over an
 * event bus. Images pushed from an app come in through ShowAppPicHandler and take one of three
 * routes: a queue drained by the AddImages thread, a transport-state dictionary polled by
 * LoadAppImagesThread, or direct insertion. Placeholders that never resolve become error images
 * and are removed by DeleteTimeOutAppImg after about thirty seconds. Image shapes without a loaded
 * source are downloaded and written to a temp folder by WriteImage, and canvas changes made from
 * background threads are marshalled back onto the UI dispatcher.
 */
using EventCore;
using log4net;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Event;
using Com.Zenvelin.Mate.Dictionaries;
using Com.Zenvelin.Mate.Interaction.WebInteraction.Model;
using Com.Zenvelin.Mate.Msgs;
using Com.Zenvelin.Mate.ViewModels;
using Com.Zenvelin.Mate.WebInteraction;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.MQTT.Msgs;
using Com.Zenvelin.MQTTInteraction.Model;
using Com.Zenvelin.Plugin;
using Newtonsoft.Json;
using RG.WPF.Toolkit.Controls.CommonTool;
using RG.WPF.Toolkit.Controls.Helper;
using Com.Zenvelin.SC.Network.RDEP;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.WhiteBoard;
using Com.Zenvelin.WhiteBoard.MsgModel;
using Com.Zenvelin.WhiteBoard.Msgs;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Com.Zenvelin.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Image = Com.Zenvelin.MateFiles.Shapes.Image;

namespace Com.Zenvelin.Mate.UIControls
{
    /// <summary>
    /// EditControl.xaml 的交互逻辑
    /// </summary>
    public partial class EditControl : UserControl, IUIContent, IDisposable
    {
        /// <summary>
        /// Event ids used as EventBus keys. Each id registered in InitEventBus is unregistered with
        /// the same id in UnInitEvent. DeletePageShapeEventId and UnDoEventId are only raised here
        /// through AsycTriggerId and are not handled by this class.
        /// </summary>
        private const long BoardSlideEventId = 103;
        private const long HandleImgMsgEventId = 16;
        private const long CloseMateEventId = 17;
        private const long ShowGestureEventId = 18;
        private const long MinimizeMateEventId = 21;
        private const long OneStrokeChangedEventId = 130;
        private const long DeletePageShapeEventId = 112;
        private const long UnDoEventId = 113;

        /// <summary>
        /// The logger is named after the declaring type, so log lines from every method of this
        /// control share one logger.
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Holds the popup last recorded by ClosePopup, so that the next call can close it before
        /// recording a new one.
        /// </summary>
        private Popup curOpenPopup;

        /// <summary>
        /// Read by UiControl_Unloaded and MainWindow_Closed so that teardown only runs once Init
        /// has marked the control initialized.
        /// </summary>
        public bool IsInit { get { return isInit; } }

        private bool isInit;

        /// <summary>
        /// Captured in UiControl_Loaded. It is later used to watch Closed, to minimize in
        /// MateMinimizeHandler and to re-activate after the guide window is dismissed.
        /// </summary>
        private Window show; // 框体 

        /// <summary>
        /// Set by ShowAppPicHandler after it queues new picture ids. AddImages waits on it for at
        /// most 60 seconds when the queue is empty, so a signal that arrives while the loop is busy
        /// delays the next batch by at most a minute.
        /// </summary>
        private AutoResetEvent autoResetEvent = new AutoResetEvent(false); //图片写入线程信号量

        /// <summary>
        /// Producer/consumer queue between ShowAppPicHandler, which appends, and AddImages, which
        /// copies and removes. Both guard their access with locker.
        /// </summary>
        List<string> appDownloadPics;//待下载图片ID集合

        private readonly object locker = new object();

        /// <summary>
        /// Pending app transfers. The key is the raw JSON message string, later parsed as a
        /// PhotoMsg by LoadAPPImage, and the value is a transport type where 0 selects the TCP
        /// branch. ShowAppPicHandler fills it, LoadAppImagesThread drains it, and
        /// DeleteTimeOutAppImg prunes it. Adding a key that already exists throws inside
        /// ShowAppPicHandler and is logged there.
        /// </summary>
        Dictionary<string, int> appTranStates = new Dictionary<string, int>();

        /// <summary>
        /// Counts LoadAppImagesThread iterations since the last successful load. When no
        /// placeholder matches, the pending entry is dropped once this counter passes 6.
        /// </summary>
        private int successCheckCunt = 1;
        /// <summary>
        /// Counts failed cloud-image lookups in SetAtomHref. Once it passes 5 the image is turned
        /// into an error placeholder and the counter goes back to 1. It is one field shared by
        /// every cloud image.
        /// </summary>
        private int downLoadCloudImgCount = 1;

        /// <summary>
        /// Creates the guide window on first access, hooks its KnownClickEvent and makes the window
        /// that contains this control its owner. If the control is not yet in a window, Owner stays
        /// null, and ShowGestureHandler will then never show the guide.
        /// </summary>
        public ThumbsPointWindow ThumbsWin
        {
            get {
                if (thumbsWin == null)
                {
                    thumbsWin = new ThumbsPointWindow();
                    thumbsWin.KnownClickEvent += new ThumbsPointWindow.KnownClick(ThumbsWin_KnownClickEvent);
                    thumbsWin.Owner = Window.GetWindow(this);

                }
                return thumbsWin;
            }
            // Assigning bypasses lazy creation. Assigning null makes the next read build and hook
            // a fresh window.
            set { thumbsWin = value; }
        }
        private ThumbsPointWindow thumbsWin;
        /// <summary>
        /// 界面是否关闭
        /// </summary>
        private bool isShowClose = false;

        /// <summary>
        /// InitializeComponent must run before Init because InitCanvas uses renderCanvas and
        /// boardControl, which the XAML creates. In screen mode the dock strip is collapsed.
        /// </summary>
        public EditControl()
        {
            InitializeComponent();
            Init();
            // Registers every bus handler once per constructed instance. UiControl_Unloaded
            // removes them again through UnInitEvent.
            this.InitEventBus();

            if (GlobalConfig.IsScreen == true)
            {
                dock.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Seconds counter shared by two threads. DeleteTimeOutAppImg adds one per second while
        /// placeholders are pending, and LoadAppImagesThread sets it back to 0 on each successful
        /// load, so every success pushes the next forced removal back by a full 30 seconds.
        /// </summary>
        private int timeOut = 0;
        /// <summary>
        /// Guarded by isInit, so a second call neither re-subscribes events nor starts more
        /// threads. Outside screen mode the control is capped at the desktop work area, which
        /// excludes the taskbar.
        /// </summary>
        public void Init()
        {
            if (isInit) return;
            isInit = true;
            Loaded += UiControl_Loaded;
            Unloaded += UiControl_Unloaded;
            this.InitCanvas();
            this.SizeChanged += EditControl_SizeChanged;

            if (false == GlobalConfig.IsScreen)
            {
                this.MaxWidth = SystemParameters.WorkArea.Width;
                this.MaxHeight = SystemParameters.WorkArea.Height;
            }

            appDownloadPics = new List<string>();
            // Starts the three background loops under the given thread names. AddImages loops with
            // while (true). The other two loop while renderCanvas.AppReceivePhotoDic is non-null,
            // and LoadAppImagesThread also needs appTranStates to be non-null.
            BasicUtil.SetThreads(this.AddImages, "AddImages");
            BasicUtil.SetThreads(this.DeleteTimeOutAppImg, "DeleteTimeOutAppImg");
            BasicUtil.SetThreads(this.LoadAppImagesThread, "LoadAppImagesThread");

        }

        /// <summary>
        /// Consumer loop for appDownloadPics. When the queue is empty it waits on autoResetEvent.
        /// While the canvas is mid-insert it polls every 100 ms. Otherwise it adds a snapshot of
        /// the queue on the UI thread and then removes only the snapshotted ids.
        /// </summary>
        private void AddImages()
        {
            while (true)
            {
                if (appDownloadPics.Count <= 0)
                {
                    autoResetEvent.WaitOne(60000);
                }
                else
                {
                    // Keeps a new batch from starting while the canvas is still inserting the
                    // previous one.
                    if (renderCanvas.InInserting)
                    {
                        Thread.Sleep(100);
                    }
                    else
                    {
                        // Invoke blocks this thread until the batch is on the canvas, so the loop
                        // never starts a second batch over the top of the first.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            string[] pics;
                            // The copy is taken under the lock because ShowAppPicHandler may call
                            // AddRange from another thread at the same moment.
                            lock (locker)
                            {
                                pics = new string[appDownloadPics.Count];
                                appDownloadPics.CopyTo(pics);
                            }

                            log.Debug("准备显示图片数量：" + pics.Length);
                            renderCanvas.AddImages(true, false, pics.ToArray());

                            lock (locker)
                            {
                                // Only ids from the snapshot are removed, so ids queued while
                                // AddImages ran stay for the next round. Intersect yields distinct
                                // values and Remove drops only one occurrence: a queue of [a, a,
                                // b] leaves [a] after the round.
                                var handleList = appDownloadPics.Intersect(pics).ToList();//交集  
                                log.Debug("当前已处理图片数量：" + handleList.Count());
                                for (int i = 0; i < handleList.Count(); i++)
                                {
                                    appDownloadPics.Remove(handleList[i]);//删除消息队列
                                }

                                log.Debug("appDownloadPics还剩未处理数量：" + appDownloadPics.Count);
                            }

                        }));
                    }
                }

            }
        }

        /// <summary>
        /// Returns early if Init never ran. Otherwise it detaches the size handler and disposes the
        /// editView model.
        /// </summary>
        public void UnInit()
        {
            if (!isInit) return;
            this.SizeChanged -= EditControl_SizeChanged;
            isInit = true;
            this.editView.Dispose();
        }

        /// <summary>
        /// Reached both from UiControl_Unloaded and from MainWindow_Closed.
        /// </summary>
        public void Dispose()
        {
            this.UnInit();
        }


        /// <summary>
        /// On load it captures the host window, subscribes Closed and IsVisibleChanged, adds the
        /// Altimeter tool, binds the user info and offers the gesture guide. For a logged-in user
        /// it then either starts loading a document or moves the board to the global current file
        /// and that user's remembered page.
        /// </summary>
        public void UiControl_Loaded(object sender, RoutedEventArgs e)
        {
            log.Info("EditControl: UiControl_Loaded");
            try
            {
                this.show = Window.GetWindow(this);
                this.show.Closed += MainWindow_Closed;
                this.isShowClose = false;
                this.IsVisibleChanged += EditControl_IsVisibleChanged;
                Altimeter a = new Altimeter();
                this.boardControl.AddExtTool(a, true);
                this.boardControl.SetUserBinding(new Binding("UserInfo") { Source = this.editView.Global, Mode = BindingMode.OneWay });
                Keyboard.Focus(this);

                // Replays a "gesture" event so the guide appears as soon as the editor loads,
                // subject to the checks in ShowGestureHandler.
                ModuleEventData arg = new ModuleEventData(ShowGestureEventId, "gesture");
                ShowGestureHandler(null, arg);

                if (!this.editView.Global.UserInfo.IsEmpty())
                {
                    // No document is open, so FileListControl.GetFilePages is run on a background
                    // thread to fetch one.
                    if (Com.Zenvelin.Mate.Dictionaries.MateGlobal.Instance.CurrentFile == null)
                    {
                        //手机绑定时如果没有已经打开的文档需要处理
                        BasicUtil.SetThreads((Action)new FileListControl().GetFilePages);
                    }
                    else
                    {
                        WhiteBoardCanvas board = boardControl.DataContext as WhiteBoardCanvas;
                        if (board.CurFile != Com.Zenvelin.Mate.Dictionaries.MateGlobal.Instance.CurrentFile)
                        {
                            board.CurFile = Com.Zenvelin.Mate.Dictionaries.MateGlobal.Instance.CurrentFile;
                            DataLayer.Instance.RefleshConfig();

                            // The config key is "lastPage" followed by the user id, and its value
                            // is the id of the page last viewed.
                            string lastPageID = DataLayer.Instance.GetConfig("lastPage" + this.editView.Global.UserInfo.Id.ToString());
                            int page = 0; //记忆的最后一页，只有一页也是有最后一页的
                            // No page is remembered, so the board opens on the last page: with 5
                            // pages, page = 4.
                            if (string.IsNullOrEmpty(lastPageID)) //如果最后一页为空
                            {
                                log.Info(string.Format("string.IsNullOrEmpty({0})", lastPageID));
                                page = board.CurFile.SlidePages.Count - 1; //上次浏览的最后一页索引等于总页数-1
                            }
                            else
                            {
                                log.Info(string.Format("Get lastPageID is {0}", lastPageID));
                                SlidePage curP = board.CurFile.SlidePages.FirstOrDefault(x => x.Id == lastPageID);
                                if (curP != null)
                                {
                                    //如果存在最后一页
                                    page = board.CurFile.SlidePages.IndexOf(curP); //找出当前最后一页的索引
                                }
                                else
                                {
                                    // When the remembered page no longer exists and the board has
                                    // no current page, it returns without navigating. The finally
                                    // block still sends the loaded notice.
                                    if (board.IsCurPageIsNull)
                                    {
                                        log.Error("白板curPage is null");
                                        return;
                                    }

                                    log.Info(string.Format("那一页没了，正在前往最后一页"));
                                    page = board.CurFile.SlidePages.Count - 1;
                                }
                            }
                            log.Info(string.Format("正在前往  " + page + "   页"));
                            board.GotoPage(page);//前往这一页
                            // Only when landing on index 0 is the server copy of the page fetched.
                            // The task is not awaited, so Loaded finishes before the server page
                            // arrives.
                            if (page == 0)
                                GetWebCurPage();
                        }
                        else
                        {
                            // The board already shows the global file, so only the image sources
                            // of the current page are refreshed.
                            UpdatePageShapes();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("UiControl_Loaded", ex);
            }
            finally
            {
                // Runs on every path, including the early return and exceptions, so the other end
                // of the pipe always learns the board has loaded.
                PipeInterfaces.Instances().SendWhiteBoardIsLoad(true);
            }
        }




        /// <summary>
        /// Teardown runs only after Init. The bus handlers are removed before Dispose, and the pipe
        /// is then told the board is gone.
        /// </summary>
        public void UiControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (!IsInit) return;
            this.UnInitEvent();
            log.Info("EditControl: EditControl_Unloaded");
            this.Dispose();
            PipeInterfaces.Instances().SendWhiteBoardIsLoad(false);
        }

        /// <summary>
        /// When the canvas file and the global current file share an Owner, the canvas switches to
        /// the global instance and moves to the remembered page, skipping GotoPage if it is already
        /// there. boardControl.Init, the background colour and the page list are then set on every
        /// call. Called from Init and whenever the control becomes visible.
        /// </summary>
        private void InitCanvas()
        {
            if (renderCanvas.CurFile != null && Com.Zenvelin.Mate.Dictionaries.MateGlobal.Instance.CurrentFile != null && renderCanvas.CurFile.Owner == Com.Zenvelin.Mate.Dictionaries.MateGlobal.Instance.CurrentFile.Owner) //是同一个文件 
            {
                renderCanvas.CurFile = Com.Zenvelin.Mate.Dictionaries.MateGlobal.Instance.CurrentFile;
                // Assigned to itself so the property setter runs again after CurFile has been
                // replaced.
                renderCanvas.SlidesCount = renderCanvas.SlidesCount;
                DataLayer.Instance.RefleshConfig();
                // Unlike UiControl_Loaded, which uses editView.Global, this takes the user id from
                // MateGlobal.Instance.
                string lastPageID = DataLayer.Instance.GetConfig("lastPage" + Com.Zenvelin.Mate.Dictionaries.MateGlobal.Instance.UserInfo.Id);


                if (string.IsNullOrEmpty(lastPageID)) //如果最后一页为空
                {
                    log.Info(string.Format("string.IsNullOrEmpty({0})", lastPageID));
                    // 10 pages with nothing remembered gives GotoPage(9).
                    renderCanvas.GotoPage(renderCanvas.CurFile.SlidePages.Count - 1); //定位到最后一页
                }
                else 
                {
                    log.Info(string.Format("InitCanvas Get lastPageID is {0}", lastPageID));
                    SlidePage curP = renderCanvas.CurFile.SlidePages.FirstOrDefault(x => x.Id == lastPageID);
                    if (curP != null) //如果找到最后一页
                    {
                        // Avoids a redundant GotoPage when the canvas already shows the remembered
                        // page.
                        if (renderCanvas.CurPage.Id != lastPageID)
                        {
                            log.Info(string.Format("正在前往  " + (renderCanvas.CurFile.SlidePages.IndexOf(curP)) + " + 1  页"));
                            renderCanvas.GotoPage(renderCanvas.CurFile.SlidePages.IndexOf(curP));
                        }
                        else
                        {
                            log.Info("页面ID一样，无需前往");
                        }
                    }                        
                    else
                    {
                        log.Info(string.Format("那一页没了，前往最后一页"));
                        renderCanvas.GotoPage(renderCanvas.CurFile.SlidePages.Count - 1);
                    }
                }
            }

            // Runs whether or not the file matched above, so boardControl is always bound to
            // renderCanvas and the page list always points at the canvas's current file.
            boardControl.Init(renderCanvas);
            renderCanvas.BgColor = (Color)ColorConverter.ConvertFromString("#1B2920");
            boardControl.PageList.SetFile(renderCanvas.CurFile);
        }

        /// <summary>
        /// MQTT text messages and network changes are registered by payload type, the rest by
        /// numeric id. Any handler added here must also be removed in UnInitEvent or it stays on
        /// the shared bus.
        /// </summary>
        private void InitEventBus()
        {
            EventBus.GetInstance().Register<MqttMsgEventData<TextMsg>>(CanvasHanlder);
            EventBus.GetInstance().Register(BoardSlideEventId, BoardPageHandler);
            EventBus.GetInstance().Register(HandleImgMsgEventId, this.ShowAppPicHandler);//显示app传给妙间的图片

            EventBus.GetInstance().Register(ShowGestureEventId, this.ShowGestureHandler); //弹出跳转配套指引框

            EventBus.GetInstance().Register(CloseMateEventId, this.MateCloseHandler);
            EventBus.GetInstance().Register(MinimizeMateEventId, this.MateMinimizeHandler);

            EventBus.GetInstance().Register(OneStrokeChangedEventId, this.OneStrokeSetHandler);
            EventBus.GetInstance().Register<NetChangedEventData>(this.NetChangedHandle);

        }

        /// <summary>
        /// Only a connection failure (IsError) acts. Any other network change is ignored.
        /// </summary>
        private void NetChangedHandle(object sender, IEventData eventData)
        {
            NetChangedEventData netEvent = eventData as NetChangedEventData;
            if (netEvent != null)
            {
                if (netEvent.IsError)//是否连接失败 
                {
                    DeleteAppImagNotUpdate();
                }

            }
        }

        /// <summary>
        /// On the UI thread, every pending app-photo placeholder gets a delete-shape event, and is
        /// removed from the canvas if it sits on the current page. The canvas is then redrawn once
        /// and the selection refreshed.
        /// </summary>
        private void DeleteAppImagNotUpdate()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (var item in renderCanvas.AppReceivePhotoDic)
                {
                    ShapeEventData arg = new ShapeEventData(DeletePageShapeEventId, item.Value, renderCanvas)
                    {
                        PageId = item.Key.PageId,
                        ShapeIndex = -1
                    };

                    // Raised for every placeholder whatever page it is on, with ShapeIndex -1. The
                    // canvas Delete below applies only to the current page.
                    EventBus.GetInstance().AsycTriggerId(arg);

                    if (renderCanvas.CurPage.Atoms.Contains(item.Value))
                    {
                        //服务器接受图片失败才删除图元，服务器接受成功的会通知端上传下来
                        renderCanvas.Delete(item.Value.Id, false); //这是一个操作
                    }
                }
                // A single redraw after the loop instead of one per deleted placeholder.
                renderCanvas.UpdateCanvas(false); //这是一个操作  
                renderCanvas.RefleshSeletion();
            }));

        }

        /// <summary>
        /// Mirrors InitEventBus one for one with the same handler delegates.
        /// </summary>
        private void UnInitEvent()
        {
            EventBus.GetInstance().UnRegister<MqttMsgEventData<TextMsg>>(CanvasHanlder);
            EventBus.GetInstance().UnRegister(BoardSlideEventId, BoardPageHandler);
            EventBus.GetInstance().UnRegister(HandleImgMsgEventId, this.ShowAppPicHandler);
            EventBus.GetInstance().UnRegister(ShowGestureEventId, this.ShowGestureHandler);
            EventBus.GetInstance().UnRegister(CloseMateEventId, this.MateCloseHandler);
            EventBus.GetInstance().UnRegister(MinimizeMateEventId, this.MateMinimizeHandler);
            EventBus.GetInstance().UnRegister(OneStrokeChangedEventId, this.OneStrokeSetHandler);
            EventBus.GetInstance().UnRegister<NetChangedEventData>(this.NetChangedHandle);
        }

        /// <summary>
        /// Closes the last recorded popup and records openP, if given, with StaysOpen set. Calling
        /// it with no argument just closes the current popup and leaves it recorded.
        /// </summary>
        private void ClosePopup(Popup openP = null)
        {
            if (this.curOpenPopup != null)
            {
                this.curOpenPopup.IsOpen = false;
            }

            if (openP != null)
            {
                this.curOpenPopup = openP;
                openP.StaysOpen = true;
            }
        }


        /// <summary>
        /// Applies a remote shape message only when it targets the page the canvas is showing.
        /// Messages for other pages are dropped here.
        /// </summary>
        private void UpdateShapes(ShapeMsg shapeMsg)
        {
            if (shapeMsg == null)
                return;

            if (shapeMsg.PageId != renderCanvas.CurPage.Id) //判断是当前页
                return;

            switch (shapeMsg.ActionType)
            {
                // A batch is unpacked and each inner message goes through UpdateShapes again, so
                // each is filtered by its own PageId.
                case ActionType.AddMany:
                    BatchMsg batchMsg = shapeMsg as BatchMsg;
                    if (batchMsg == null)
                    {
                        return;
                    }
                    foreach (var msg in batchMsg.Operations)
                    {

                        this.UpdateShapes(msg);
                    }
                    break;
                case ActionType.Add:
                case ActionType.Delete:
                    {
                        // Tag is serialized and read back with ShapeMsgConverter to rebuild a
                        // concrete atom from the generic object in the message.
                        IAtom atom = (JsonConvert.DeserializeObject<IAtom>(JsonConvert.SerializeObject(shapeMsg.Tag), new ShapeMsgConverter()));
                        atom.IsFirstDraw = false; //不用画
                        renderCanvas.IsCurentUpdate = false; //非当前用户是不用画的 比如画橡皮，非自己画，自己那边会收到数据，不然自己那边画完，又收到自己的数据，就会滞后现象
                        // Add and Delete pass ShapeIdx as the position. UpdateSource then starts a
                        // download if the atom is an image without a loaded bitmap.
                        renderCanvas.CloudOpera(atom, shapeMsg.ActionType, shapeMsg.ShapeIdx, false, true); 
                        this.UpdateSource(atom);
                        renderCanvas.IsCurentUpdate = true;
                        break;
                    }
                case ActionType.SetIdx:
                    {
                        IAtom atom = (JsonConvert.DeserializeObject<IAtom>(JsonConvert.SerializeObject(shapeMsg.Tag), new ShapeMsgConverter()));
                        atom.IsFirstDraw = false;
                        renderCanvas.IsCurentUpdate = false;
                        // SetIdx passes NewIdx as the target position instead of ShapeIdx.
                        renderCanvas.CloudOpera(atom, shapeMsg.ActionType, shapeMsg.NewIdx, false, true);
                        this.UpdateSource(atom);
                        renderCanvas.IsCurentUpdate = true;
                        break;
                    }
                // Eraser deletes only need the shape id, so no payload is deserialized.
                case ActionType.DeleteAsId: //如果是橡皮
                    {
                        renderCanvas.Delete(shapeMsg.Id, false); //删除这个图元
                        break;
                    }
                case ActionType.SetAll: //点击当前用户清空
                    {
                        renderCanvas.CleanPen(true); //这里不用服务器返回了，自己清
                        break;
                    }
                // These action types fall through to default and change nothing.
                case ActionType.Undo:
                case ActionType.Redo:
                case ActionType.EraserPaint:
                case ActionType.Delete_Brush:

                default:
                    break;
            }
        }


        /// <summary>
        /// Rebuilds a SlidePage from the message Tag for every action, including deletes that only
        /// use PageIdx or DeleteIds. Add passes -1 as the index, while Insert passes the message's
        /// PageIdx.
        /// </summary>
        private void UpdatePages(PageMsg pageMsg)
        {
            SlidePage page = (JsonConvert.DeserializeObject<SlidePage>(JsonConvert.SerializeObject(pageMsg.Tag), new ShapeConverter()));
            switch (pageMsg.ActionType)
            {
                case ActionType.Add://新增页
                    renderCanvas.InsertPage(page, -1);
                    break;
                case ActionType.Insert: //插入页 撤销
                    renderCanvas.InsertPage(page, pageMsg.PageIdx);
                    break;
                case ActionType.Delete: //删除当前页
                    renderCanvas.DeletePage(pageMsg.PageIdx);
                    break;
                case ActionType.DeleteSpecial: //删除特定的页
                    renderCanvas.DeletePages(pageMsg.DeleteIds);
                    break;
                case ActionType.SetAll://清空页面
                    renderCanvas.ClearAllPages(false);
                    break;
                case ActionType.Update:
                default:
                    break;
            }
        }

        /// <summary>
        /// Acts only on image shapes. It stamps the shape with the atom id, and if no bitmap is
        /// loaded it marks the image as downloading and fetches Href. If GetUrlImage returns no
        /// task, the flag is cleared at once.
        /// </summary>
        private void UpdateSource(IAtom atom)
        {
            Image img = atom.Shape as Image;
            if (img == null)
            {
                return;
            }

            img.ShapeID = atom.Id;

            if (img.ImageSource == null)
            {
                img.IsDownLoading = true;
                var task = WebInterfaces.Main.GetUrlImage(img.Href);
                if (task != null)
                {
                    // The atom goes in as the continuation state. The continuation runs off the UI
                    // thread, which is why WriteImage posts its canvas update to the Dispatcher.
                    task.ContinueWith(this.WriteImage, atom);
                }
                else
                {
                    img.IsDownLoading = false;
                }
            }
        }

        /// <summary>
        /// Saves a downloaded image stream under the temp images folder as the atom id plus ".png",
        /// records that name in BakFile, then marks the image dirty and redraws on the UI thread.
        /// Every exit that has an image clears IsDownLoading.
        /// </summary>
        private void WriteImage(Task<Stream> obj, object state)
        {
            log.Debug("WriteImage Begin…………");
            IAtom atom = state as IAtom;
            if (atom == null)
            {
                log.Error("WriteImage Error: State Not is Shapes.Image");
                return;
            }

            Image image = atom.Shape as Image;
            if (image == null)
            {
                log.Error("WriteImage Error: State Not is Shapes.Image");
                return;
            }

            if (obj.IsCompleted)
            {
                string fullName = null;

                try
                {
                    // IsFaulted is checked first because reading Result on a faulted task throws.
                    // A cancelled task also throws on Result and ends up in the catch below.
                    if (obj.IsFaulted || obj.Result == null)
                    {
                        log.Error("WriteImage Error: Result Is Null", obj.Exception);
                        image.IsDownLoading = false;
                        return;
                    }

                    Stream ist = obj.Result;

                    string tpPath = Path.Combine(FileConstants.TempFolder, "images");
                    FileUtil.CreateDirectory(tpPath);

                    image.BakFile = atom.Id + ".png";
                    // The name comes from the atom id, so downloading the same atom again targets
                    // the same file.
                    fullName = Path.Combine(tpPath, image.BakFile);
                    using (FileStream fileStream = new FileStream(fullName, FileMode.OpenOrCreate))
                    {
                        ist.CopyTo(fileStream);
                    }

                    //如果是临时下载的图片也可能只有一部分
                    try
                    {
                        // A small body starting with "{" is taken as a JSON error reply, not an
                        // image. Its Message is logged, the file is deleted and the image stays
                        // without a source. A 150-byte {"Message":...} body takes this path; a 1.5
                        // KB PNG does not, because it does not start with "{".
                        if (new FileInfo(fullName).Length < 2 * 1024)
                        {
                            string json = FileUtil.ReadFile(fullName, Encoding.UTF8);
                            if (json.StartsWith("{"))
                            {
                                ResultBase<string> result = JsonConvert.DeserializeObject<ResultBase<string>>(json);
                                log.Error(result.Message);
                                FileUtil.DeleteFile(fullName, throwError: true);
                                image.IsDownLoading = false;
                                return;
                            }
                        }
                    }
                    catch
                    {

                    }


                    // Dirty is set on this worker thread. IsDownLoading and the redraw are posted
                    // to the UI thread.
                    image.Dirty = true;
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        image.IsDownLoading = false;
                        renderCanvas.UpdateCanvas(false);
                    }));

                    return;
                }
                catch (Exception e)
                {
                    image.BakFile.WriteToConsoleLine();
                    e.WriteToConsoleLine();

                    log.Error("WriteImage", e);
                    // fullName is still null if the failure came before the path was built, so
                    // there is nothing to delete then.
                    if (fullName != null)
                    {
                        FileUtil.DeleteFile(fullName, throwError: true);
                    }
                }
                finally
                {
                    log.Debug("WriteImage End:" + fullName + "…………");
                }
            }
            else
            {
                log.Error("WriteImage", obj.Exception);
            }

            image.IsDownLoading = false;
        }

        /// <summary>
        /// If the current page has no shapes but its PageVer is above 0, the page is fetched from
        /// the server without awaiting. Otherwise each shape gets UpdateSource so missing images
        /// are downloaded.
        /// </summary>
        private void UpdatePageShapes()
        {
            //当前页为空
            if (renderCanvas.CurPage.ShapeCount < 1 && renderCanvas.CurPage.PageVer > 0)
            {
                this.GetWebCurPage();
                return;
            }

            for (int i = 0; i < renderCanvas.CurPage.ShapeCount; i++)
            {
                this.UpdateSource(renderCanvas.CurPage[i]);
            }
        }

        /// <summary>
        /// Runs on a background thread. It stores the flag locally under the key plus user id, then
        /// sends it to the server and blocks on Wait. Failures are only logged.
        /// </summary>
        private void SetUserPointConfig(string pointKey)
        {
            try
            {
                GlobalConfig.SetParams(pointKey + Com.Zenvelin.Mate.Dictionaries.MateGlobal.Instance.UserInfo.Id.ToString(), true);
                var task = WebInterfaces.Main.SetUserConfig(pointKey, true);
                task.Wait();
            }
            catch (Exception e)
            {
                this.log.Error("SetUserPointConfig:" + e);
            }


        }


        #region 界面事件  ===============================================================
        /// <summary>
        /// Marks the window as closed so ShowGestureHandler stops opening the guide, then tears
        /// down once if initialized.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            if (this.IsInit)
            {
                this.log.Info("MainWindow_Closed");

                this.isShowClose = true;
                this.Dispose();
            }
        }
        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            Point currentPoint = e.GetPosition(this);
            if (currentPoint.X <= 100 || currentPoint.Y <= 100 || currentPoint.Y > this.ActualHeight - 100 || currentPoint.X > this.ActualWidth - 100)
            {

            }
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// NewValue is a boxed bool, hence object.Equals. Each time the control becomes visible it
        /// resyncs to the global file and refreshes image sources.
        /// </summary>
        private void EditControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (object.Equals(e.NewValue, true))
            {
                this.InitCanvas();
                this.UpdatePageShapes();

            }
        }

        /// <summary>
        /// Divides by the DPI scale so the grid keeps its logical size: a 1920-pixel width at scale
        /// 1.5 gives a 1280 width.
        /// </summary>
        private void EditControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            mainGrid.Width = e.NewSize.Width / DpiUtil.ScalSize.Width;
            mainGrid.Height = e.NewSize.Height / DpiUtil.ScalSize.Height;
        }

        #endregion

        #region 白板画布事件  ===============================================================
        /// <summary>
        /// Hides the guide, saves the "gesture" flag on a background thread so the UI does not
        /// block on the web call, and re-activates the host window.
        /// </summary>
        private void ThumbsWin_KnownClickEvent(object sender, RoutedEventArgs e)
        {
            this.ThumbsWin.Hide();
            BasicUtil.SetThreads<string>(SetUserPointConfig, "gesture");

            show?.Activate();
        }
        #endregion

        #region EventBus事件 ===============================================================

        /// <summary>
        /// Dispatches MQTT text messages by CommandType to UpdatePages or UpdateShapes. Exceptions
        /// are logged so the bus does not see them.
        /// </summary>
        private void CanvasHanlder(object sender, IEventData eventData)
        {
            try
            {
                var arg = eventData as MqttMsgEventData<TextMsg>;
                if (arg == null)
                {
                    return;
                }

                switch (arg.MqttMsg.CommandType)
                {
                    case MqttType.PageMsg:
                        this.UpdatePages(arg.MqttMsg as PageMsg);
                        break;
                    case MqttType.ShapeMsg:
                        this.UpdateShapes(arg.MqttMsg as ShapeMsg);
                        // Runs after every shape message, including those UpdateShapes ignored
                        // because they target another page.
                        renderCanvas.CleanUro2UndoList();//清除掉当前页的所有撤销记录
                        break;
                    default:
                        break;

                }
            }
            catch (Exception e)
            {
                this.log.Error("CanvasHanlder: " + e.ToString());
            }

        }

        //收到页面的响应（修改页面索引）
        private async void BoardPageHandler(object sender, IEventData eventData) //浏览当前页
        {
            // As an async void handler, this try/catch is the only thing that catches failures
            // from the awaited server fetch. Events without a source are ignored, and with no
            // login token no fetch is made.
            try
            {
                if (eventData.EventSource == null) return;
                if (eventData.EventId == BoardSlideEventId)
                {

                    if (string.IsNullOrEmpty(Com.Zenvelin.Mate.Dictionaries.MateGlobal.Instance.Token))
                    {
                        log.Info("未登录使用白板，切换一页");
                        return;
                    }
                    await this.GetWebCurPage(); 
                }
            }
            catch (Exception e)
            {
                this.log.Error("BoardPageHandler: " + e.ToString());
            }
        }
        /// <summary>
        /// 获取当前服务器页面并更新本地白板当前页
        /// </summary>
        public async Task GetWebCurPage()
        {
            // Returns when the global file has a FileId and none of its pages matches the canvas's
            // current page id. With a null FileId the request goes ahead.
            if (Com.Zenvelin.Mate.Dictionaries.MateGlobal.Instance.CurrentFile.FileId != null
                && Com.Zenvelin.Mate.Dictionaries.MateGlobal.Instance.CurrentFile.SlidePages.Count(x => x.Id == renderCanvas.CurPage.Id) == 0)
                return;

            // The request uses the canvas's file id and current page id. On success the first
            // returned page replaces the current page and its images are downloaded.
            var result = await WebInterfaces.Main.GetUserFileById(renderCanvas.CurFile.FileId, renderCanvas.CurPage.Id, 1, 0);
            if (result.Success && result.Content != null)
            {
                if (result.Content.SlidePages.Count > 0)
                {
                    renderCanvas.UpdatePage(result.Content.SlidePages[0]); //页面更新
                    for (int i = 0; i < renderCanvas.CurPage.ShapeCount; i++)
                    {
                        this.UpdateSource(renderCanvas.CurPage[i]);
                    }
                }
            }
            else
                log.ErrorFormat("GetWebCurPage :{0}", result);
        }
        //显示app推送的图片，加裁剪
        private void ShowAppPicHandler(object sender, IEventData eventData)
        {

            // Parses EventParams as a JSON dictionary and acts only when "AppPicPath" is present.
            // IsOpenResourceToWb, when present, wins. Otherwise TransportType 2 queues the ids for
            // AddImages, and TransportState then decides between showing at once (0) and tracking
            // in appTranStates (1).
            try
            {
                log.Debug("ShowAppPicHandler Begin");
                ModuleEventData moduleEvent = eventData as ModuleEventData;
                if (moduleEvent != null)
                {
                    //Edit添加模块截图的接受消息后续要加类型判断
                    Dictionary<string, object> paraDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(moduleEvent.EventParams);
                    object objResult = null;
                    int transportType = 0;


                    //从PC应用传图片(兼容以前的消息)
                    if (paraDic.TryGetValue("AppPicPath", out objResult))
                    {
                        var appImagePaths = objResult;
                        if (appImagePaths != null)
                        {
                            if (paraDic.TryGetValue("IsOpenResourceToWb", out objResult))
                            {
                                //打开资源，保留的之前传本地路径
                                string[] imgPaths = JsonConvert.DeserializeObject<string[]>(appImagePaths.ToString());
                                // Json.NET gives a JSON boolean as a boxed bool here. Any other
                                // value makes the cast throw, and the catch below logs it.
                                if (!(bool)objResult)
                                {
                                    // The resource is added directly as a local image.
                                    renderCanvas.AddImages(false, true, imgPaths);
                                }
                                else
                                {
                                    //传云图片
                                    IAtom atom = renderCanvas.AddCloudImages(imgPaths[0]);
                                    // The first entry must parse as a numeric cloud id. The
                                    // placeholder atom and the paths go along as state so
                                    // SetAtomHref can fill in or retry.
                                    WebInterfaces.Main.GetImageToWhriteBoard(long.Parse(imgPaths[0])).ContinueWith(SetAtomHref, new object[] { atom, imgPaths });
                                }
                                return;
                            }
                            if (paraDic.TryGetValue("TransportType", out objResult))
                            {
                                // Json.NET boxes JSON integers as Int64, so the value goes through
                                // ToString and int.Parse. With no key, transportType stays 0.
                                transportType = int.Parse(objResult.ToString());
                            }
                            if (transportType == 2)
                            {
                                string[] imgPaths = JsonConvert.DeserializeObject<string[]>(appImagePaths.ToString());


                                lock (locker)
                                {
                                    appDownloadPics.AddRange(imgPaths);//添加到下载消息，到定时器中下载
                                    log.Debug("本次收到手机传图数量:" + imgPaths.Count() + "显示队列共有图片数量:" + appDownloadPics.Count());
                                    // Signalled inside the lock right after the append, so
                                    // AddImages wakes with the new ids already visible.
                                    autoResetEvent.Set();
                                }
                            }
                            else if (paraDic.TryGetValue("TransportState", out objResult))
                            {
                                //兼容mq断开后重新连接状态还是保持0状态
                                //主要用于处理大量缩略图正在下载
                                int transportState = int.Parse(objResult.ToString());
                                if (transportState == 0)//下载成功
                                {
                                    // Transfer already finished: the raw value is handed straight
                                    // to the canvas.
                                    renderCanvas.AddAppToWhriteBoardImages(appImagePaths.ToString());//显示图片
                                }
                                else if (transportState == 1)
                                {
                                    // Stores the raw JSON string with the current transportType,
                                    // which cannot be 2 on this branch. A value of 0 later sends
                                    // LoadAPPImage down its TCP branch.
                                    appTranStates.Add(appImagePaths.ToString(), transportType);//添加队列定时循环检测
                                }


                            }
                        }
                        else
                        {
                            log.Debug("本次收到传图数据错误...");
                        }


                    }

                }
            }
            catch (Exception e)
            {
                this.log.Error("ShowAppPicHandler: " + e.ToString());
            }


        }

        /// <summary>
        /// Polls every 100 ms and takes one pending transfer per pass. If a placeholder with a
        /// matching FileId exists, LoadAPPImage runs, and a true result removes the entry and
        /// resets the counters. Otherwise it sleeps about 1.1 s and drops the entry once
        /// successCheckCunt passes 6. After a reset to 0, that is seven misses, about 7.7 seconds.
        /// </summary>
        private void LoadAppImagesThread()
        {
            while (renderCanvas.AppReceivePhotoDic != null && appTranStates != null)
            {
                if (appTranStates.Count < 1)
                {
                    Thread.Sleep(100);
                }
                else
                {
                    successCheckCunt++;
                    var loadImg = appTranStates.FirstOrDefault();
                    // Matching is by substring, because the key is the whole JSON message
                    // containing the FileId. Without a match, FirstOrDefault returns a default
                    // pair with a null Key.
                    if (renderCanvas.AppReceivePhotoDic.FirstOrDefault(c => loadImg.Key.Contains(c.Key.FileId)).Key != null)
                    {
                        // Value 0 selects the TCP branch of LoadAPPImage. A false result leaves
                        // the entry for the next pass while successCheckCunt keeps growing.
                        if (LoadAPPImage(loadImg.Key, loadImg.Value == 0))
                        {
                            timeOut = 0;
                            successCheckCunt = 0;
                            log.Debug("加载图片成功，删除成功的队列消息");
                            appTranStates.Remove(loadImg.Key);
                        }
                        Thread.Sleep(100);
                    }
                    else
                    {
                        Thread.Sleep(1000);
                        if (successCheckCunt > 6)
                        {
                            appTranStates.Remove(loadImg.Key);
                            successCheckCunt = 0;
                        }
                        log.Debug("没有存在App上传的图片Id, 等待加载占位图后，再次获取");
                        Thread.Sleep(100);
                    }
                }
            }
        }

        /// <summary>
        /// Ticks once per second. After 30 seconds with placeholders pending and no successful
        /// load, it removes the placeholder with the earliest sortTime and drops its pending
        /// transfer. It shows an error image for 3 seconds, then deletes the shape. Three stuck
        /// placeholders are therefore cleared one at a time, about 30 seconds apart.
        /// </summary>
        private void DeleteTimeOutAppImg()
        {
            while (renderCanvas.AppReceivePhotoDic != null)
            {
                if (renderCanvas.AppReceivePhotoDic.Count < 1)
                {
                    timeOut = 0; //当前字典传图队列为空，重置计数
                    Thread.Sleep(1000 * 1);
                }
                else if (timeOut < 30) //未超出
                {
                    //当前的循环次数还不够，先睡眠1秒
                    Thread.Sleep(1000 * 1);
                    timeOut = timeOut + 1;
                }
                else
                {
                    //选出sortime最小值最早时间
                    var deleteAtom = renderCanvas.AppReceivePhotoDic.FirstOrDefault();
                    foreach (var atom in renderCanvas.AppReceivePhotoDic)
                    {
                        if (atom.Key.sortTime < deleteAtom.Key.sortTime)
                        {
                            deleteAtom = atom;
                        }
                    }
                    log.Debug($"DeleteTimeOutAppImg: FileId:{deleteAtom.Key.FileId} FileName:{deleteAtom.Key.FileName}");
                    renderCanvas.AppReceivePhotoDic.Remove(deleteAtom.Key);         //服务器下载失败后删除字典信息


                    // The transfer entry is also matched by its FileId being contained in the JSON
                    // key, so a later poll will not retry a placeholder that is already gone.
                    var appTransState = appTranStates.FirstOrDefault(f => f.Key.Contains(deleteAtom.Key.FileId));
                    if (appTransState.Key != null)
                    {
                        appTranStates.Remove(appTransState.Key);
                    }


                    // The error placeholder is drawn at once. DoEvents lets it render before the
                    // 3-second wait starts.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        (deleteAtom.Value.Shape as Image).IsErrorImage = true;
                        (deleteAtom.Value.Shape as Image).IsDownLoading = false;
                        (deleteAtom.Value.Shape as Image).ImageSource = null;
                        deleteAtom.Value.Dirty = true; //占位符错误
                        renderCanvas.UpdateCanvas(false);
                        DispatcherHelper.DoEvents();
                        // The delay continuation runs on a pool thread, so the deletion is invoked
                        // back onto the UI dispatcher.
                        Task.Delay(3000).ContinueWith(t =>
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                //为了不影响图元的撤销，这里用添加shapeevent，UpdateCanvasEvent （canvas）和edit.xml的代码里即可实现
                                ShapeEventData arg = new ShapeEventData(DeletePageShapeEventId, deleteAtom.Value, renderCanvas)
                                {
                                    PageId = deleteAtom.Key.PageId,
                                    ShapeIndex = -1
                                };

                                EventBus.GetInstance().AsycTriggerId(arg);

                                if (renderCanvas.CurPage.Atoms.Contains(deleteAtom.Value))
                                {
                                    //服务器接受图片失败才删除图元，服务器接受成功的会通知端上传下来
                                    renderCanvas.Delete(deleteAtom.Value.Id, false); //这是一个操作
                                }
                                renderCanvas.UpdateCanvas(false); //这是一个操作  
                                renderCanvas.RefleshSeletion();
                            }));
                        });
                    }));

                    timeOut = 0;
                }

            }
        }
        /// <summary>
        /// "close" stops and hides an existing guide window without creating one. "open" replays a
        /// "gesture" event so the guide is offered again. Other values are ignored.
        /// </summary>
        private void MateCloseHandler(object sender, IEventData eventData)
        {
            try
            {
                ModuleEventData arg = eventData as ModuleEventData;
                if (arg != null && !string.IsNullOrEmpty(arg.EventParams) && arg.EventParams == "close" && this.thumbsWin != null)
                {
                    this.thumbsWin.StopPlay();
                    this.thumbsWin.Visibility = Visibility.Hidden;
                }
                //重新弹出匹配成功后首先提示用户引导信息
                if (arg != null && !string.IsNullOrEmpty(arg.EventParams) && arg.EventParams == "open")
                {
                    ModuleEventData arg2 = new ModuleEventData(ShowGestureEventId, "gesture");
                    ShowGestureHandler(null, arg2);
                }

            }
            catch (Exception e)
            {
                this.log.Error("MateCloseHandler: " + e.ToString());
            }


        }
        /// <summary>
        /// On "mate", minimizes the host window only when it is visible and not already minimized.
        /// </summary>
        private void MateMinimizeHandler(object sender, IEventData eventData)
        {
            try
            {
                ModuleEventData arg = eventData as ModuleEventData;
                //接收匹配成功的事件
                if (arg != null && !string.IsNullOrEmpty(arg.EventParams) && arg.EventParams == "mate")
                {
                    if (this.show != null && this.show.IsVisible && this.show.WindowState != WindowState.Minimized)
                    {
                        this.show.WindowState = WindowState.Minimized;
                    }
                }

            }
            catch (Exception e)
            {
                this.log.Error("MateMinimizeHandler: " + e.ToString());
            }


        }


        /// <summary>
        /// 一笔成型设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventData"></param>
        private void OneStrokeSetHandler(object sender, IEventData eventData)
        {
            // With no login token nothing is sent. Otherwise the current one-stroke setting goes
            // to the other modules under the key "oneStrokeOn".
            if (string.IsNullOrEmpty(MateGlobal.Instance.Token))
            {
                return;
            }
            //同步给其他模块一笔成型状态修改
            PipeInterfaces.Instances().SendSetUserConfig("oneStrokeOn", GlobalNotifyProperty.IsEnableOneStroke);
        }

        /// <summary>
        /// Does nothing once the host window has closed. "gesture" may show the guide, "oneStroke"
        /// syncs the one-stroke flag once per user, and "oneStrokeShow" hides the guide.
        /// </summary>
        private void ShowGestureHandler(object sender, IEventData eventData)
        {
            try
            {

                if (this.isShowClose)
                {
                    return;
                }

                
                var arg = eventData as ModuleEventData;
                if (arg != null && !string.IsNullOrEmpty(arg.EventParams))
                {
                    switch (arg.EventParams)
                    {
                        case "gesture":
                            {
                                if (string.IsNullOrEmpty(MateGlobal.Instance.Token))
                                {
                                    break;
                                }
                                object cfgValue = GlobalConfig.GetParams("gesture" + MateGlobal.Instance.UserInfo.Id.ToString());
                                // A missing per-user entry counts as true, so a user with no
                                // stored value is shown the guide.
                                bool isOpen = cfgValue == null ? true : (bool)cfgValue;
                                if (isOpen && !this.ThumbsWin.IsVisible)
                                {

                                    // The guide is shown only over a visible, non-minimized owner.
                                    // Reading ThumbsWin here creates the window if it does not
                                    // exist yet.
                                    if (this.ThumbsWin.Owner != null && this.ThumbsWin.Owner.IsVisible && this.ThumbsWin.Owner.WindowState != System.Windows.WindowState.Minimized)
                                    {
                                        this.ThumbsWin.Show();
                                    }

                                }
                            }
                            break;
                        case "oneStroke":
                            {
                                //如果是手机端登录同步设置一次一笔成形状态
                                string key = "oneStroke" + MateGlobal.Instance.UserInfo.Id.ToString();
                                object cfgValue = GlobalConfig.GetParams(key);
                                // A missing entry counts as false, so the first call goes on to
                                // set it. Later calls find true and stop at the break.
                                bool isOpen = cfgValue == null ? false : (bool)cfgValue;
                                if (isOpen)
                                {
                                    break;
                                }
                                GlobalConfig.SetParams(key, true);


                                // Sent over the pipe so other modules learn of the one-stroke
                                // change; the gesture popup is hidden after that.
                                PipeInterfaces.Instances().SendSetUserConfig("oneStroke", true);

                                boardControl.HideGesturePopup();                                             //手机端登录后强制隐藏当前正在显示的手势引导框
                            }
                            break;
                        case "oneStrokeShow":
                            // Uses the field, not the property, so no window is created just to
                            // hide it.
                            this.thumbsWin?.Hide();//隐藏提示信息
                            break;
                    }
                }

            }
            catch (Exception e)
            {
                this.log.Error("ShowGestureHandler: " + e.ToString());
            }

        }

        #endregion EventBus事件

        /// <summary>
        /// Continuation of the cloud-image lookup; status is object[] holding the atom and the path
        /// array. On success, on the UI thread, it sets Href to the returned FileId, sizes the
        /// atom, raises the undo event, starts the download and reselects the atom. On failure it
        /// either retries or marks the image as an error.
        /// </summary>
        private void SetAtomHref(Task<ResultBase<CloudImgModel>> obj, object status)
        {
            Atom atom = ((object[])status)[0] as Atom;
            if (obj.Result.Success)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {

                    (atom.Shape as Image).Href = obj.Result.Content.FileId;

                    //需要获取云图片是否拥有指定宽高，列如云图片是800*600那就截取800*600(等比放大)
                    if (obj.Result.Content.Width > (int)Com.Zenvelin.MateFiles.Shapes.Image.AddOneImgSize.Width 
                        || obj.Result.Content.Height > (int)Com.Zenvelin.MateFiles.Shapes.Image.AddOneImgSize.Height)  //原图宽高比代如果大于貌似也拉伸图片
                    {
                        // The scale is the larger of the width and height ratios against
                        // AddOneImgSize, so the image fits inside that box. An image twice the
                        // limit wide and exactly the limit high gets scale 2: limit width by half
                        // the limit height.
                        double widthScal = (double)(obj.Result.Content.Width) / (int)Com.Zenvelin.MateFiles.Shapes.Image.AddOneImgSize.Width;
                        double shapeScal = Math.Max((double)(obj.Result.Content.Height) / (int)Com.Zenvelin.MateFiles.Shapes.Image.AddOneImgSize.Height, widthScal);

                        (atom.Shape as Com.Zenvelin.MateFiles.Shapes.Image).Height = System.Math.Round(obj.Result.Content.Height / shapeScal);
                        (atom.Shape as Com.Zenvelin.MateFiles.Shapes.Image).Width = System.Math.Round(obj.Result.Content.Width / shapeScal);
                        (atom.Shape as Com.Zenvelin.MateFiles.Shapes.Image).Dirty = true;
                        // Atom dimensions are divided by renderCanvas.SlideScal after rounding.
                        // The rounded value is cast to int before the division.
                        atom.Height = (int)System.Math.Round(obj.Result.Content.Height / shapeScal) / renderCanvas.SlideScal;
                        atom.Width = (int)System.Math.Round(obj.Result.Content.Width / shapeScal) / renderCanvas.SlideScal;
                    }
                    else
                    {
                        // Images within the limit keep their pixel size, divided only by
                        // SlideScal.
                        atom.Height = (int)obj.Result.Content.Height / renderCanvas.SlideScal;
                        atom.Width = (int)obj.Result.Content.Width / renderCanvas.SlideScal;
                    }

                    // ShapeIndex is taken to be the last slot on the current page, where
                    // AddCloudImages is expected to have placed the atom.
                    EventBus.GetInstance().AsycTriggerId(new ShapeEventData(UnDoEventId, atom, this)
                    {
                        ShapeIndex = renderCanvas.CurPage.ShapeCount - 1,
                        PageId = renderCanvas.CurPage.Id
                    }); //触发撤销
                    UpdateSource(atom);
                    (atom.Shape as Image).UpdateGeometry();
                    // Clearing first makes the assignment register as a selection change even if
                    // this atom was already selected.
                    renderCanvas.SelectAtom = null;
                    renderCanvas.SelectAtom = atom;
                    DispatcherHelper.DoEvents();
                    this.renderCanvas.RefleshSeletion();
                }));
            }
            else
            {
                log.Debug("打开资源添加云图片到白板失败， 重新添加：" + obj.Result.Message);
                // Retries end on a network error, on a 404, or once the shared counter passes 5.
                // From 1 that is five failed attempts, after which the counter goes back to 1.
                downLoadCloudImgCount++;
                if (WebInterfaces.Main.IsNetError || obj.Result.Code == (int)HttpStatusCode.NotFound || downLoadCloudImgCount > 5)
                {
                    downLoadCloudImgCount = 1;
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        (atom.Shape as Image).IsErrorImage = true;
                        (atom.Shape as Image).IsDownLoading = false;
                        (atom.Shape as Image).ImageSource = null;
                        atom.Dirty = true; //占位符错误
                        renderCanvas.UpdateCanvas(false);
                        DispatcherHelper.DoEvents();
                        Task.Delay(3000).ContinueWith(t =>
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                // Both the delete event and the canvas delete happen only if the
                                // atom is still on the current page.
                                if (renderCanvas.CurPage.Atoms.Contains(atom))
                                {
                                    //为了不影响图元的撤销，这里用添加shapeevent，UpdateCanvasEvent （canvas）和edit.xml的代码里即可实现
                                    ShapeEventData arg = new ShapeEventData(DeletePageShapeEventId, atom, renderCanvas)
                                    {
                                        PageId = renderCanvas.CurPage.Id,
                                        ShapeIndex = -1
                                    };
                                    EventBus.GetInstance().AsycTriggerId(arg);
                                    //服务器接受图片失败才删除图元，服务器接受成功的会通知端上传下来
                                    renderCanvas.Delete(atom.Id, false); //这是一个操作
                                }
                                renderCanvas.UpdateCanvas(false); //这是一个操作  
                                renderCanvas.RefleshSeletion();
                            }));
                        });
                    }));
                    return;
                }
                //失败重来
                object[] state = (object[])status;
                // Retries at once with the same cloud id and the same atom and path array, with no
                // delay between attempts.
                WebInterfaces.Main.GetImageToWhriteBoard(long.Parse(((string[])state[1])[0])).ContinueWith(SetAtomHref, new object[] { state[0], state[1] });
            }

        }
        /// <summary>
        /// Returns false only when no placeholder matches the message's FileId, so
        /// LoadAppImagesThread tries again. Every other outcome, including empty input and
        /// exceptions, returns true and the caller drops the entry. The TCP branch copies the local
        /// file in. The other branch downloads through UpdateSource. A failed transfer on either
        /// branch goes to DeleteAppImgTransportFale.
        /// </summary>
        public bool LoadAPPImage(string imageMsg, bool isTcp = true)
        {
            if (string.IsNullOrEmpty(imageMsg))
            {
                return true;
            }
            PhotoMsg photoMsg = JsonConvert.DeserializeObject<PhotoMsg>(imageMsg);
            KeyValuePair<ImageMsg, Atom> resultAtom = renderCanvas.AppReceivePhotoDic.FirstOrDefault(d => d.Key.FileId == photoMsg.FileId);

            if (resultAtom.Value == null || resultAtom.Key == null)
            {
                log.Debug($"未找到传递的图元占位图，重新获取");
                return false;
            }

            try
            {
                log.Debug($"LoadAPPImage fileId:{photoMsg.FileId} fileName:{photoMsg.FileName}From IsTcp {isTcp}");
                if (isTcp)
                {
                    //这里的图片处理分两种情况
                    //1 copy 图片文件到file/temp/images, 并且不会删除，删除控件时需要删除
                    //2 文件需要删除 era 外传递的文件不存在的时侯需要做异常处理

                    if (photoMsg.Success)
                    {
                        if (resultAtom.Value != null && resultAtom.Key != null)
                        {
                            // Invoke is synchronous, so the copy is finished before true is
                            // returned. An exception inside it reaches the catch below.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                Image img = resultAtom.Value.Shape as Image;
                                img.IsDownLoading = false;
                                // A fresh 32-character GUID name keeps the original extension, so
                                // repeated transfers of the same file never collide.
                                string fileName = Path.Combine(Guid.NewGuid().ToString("N") + Path.GetExtension(photoMsg.FileName));
                                string fullName = Path.Combine(FileConstants.TempFolder, "images", fileName);
                                FileUtil.CreateDirectory(Path.GetDirectoryName(fullName));
                                File.Copy(photoMsg.FileName, fullName);
                                // The MD5 is taken from the source file, which is deleted a few
                                // lines later.
                                img.FileMd5 = FileUtil.GetFileMD5(photoMsg.FileName);
                                img.BakFile = fileName; ;
                                img.Href = fullName;
                                img.Dirty = true;
                                renderCanvas.UpdateCanvas(false);
                                // The undo event carries the local temp path in UpFiles before
                                // Href is switched to the atom id, so undo can still find and
                                // remove the temp file.
                                ShapeEventData stockAdd = new ShapeEventData(UnDoEventId, resultAtom.Value, renderCanvas)
                                {
                                    PageId = resultAtom.Key.PageId,
                                    ShapeIndex = renderCanvas.CurPage.ShapeCount - 1
                                };
                                //先把要上传的文件路径添加进去，主要是为了在撤销时清除掉本地的临时文件
                                stockAdd.UpFiles.Add(resultAtom.Value.Id, img.Href);
                                //然后再把路径换成id，等上传成功服务器回复将路径替换过来
                                img.Href = resultAtom.Value.Id;
                                // The event goes out asynchronously after Href already holds the
                                // atom id.
                                EventBus.GetInstance().AsycTriggerId(stockAdd);
                                //复制完要删除
                                FileUtil.DeleteFile(photoMsg.FileName, true);
                                //获取成功的数据要移除出去
                                renderCanvas.AppReceivePhotoDic.Remove(resultAtom.Key);
                            }));
                        }
                    }
                    else
                    {
                        log.Debug("LoadAPPImage：DeleteAppImgTransportFale From Tcp");
                        DeleteAppImgTransportFale(resultAtom);
                    }
                    return true;
                }

                //下载不用验者md5没有复制图片，因临时文件路径一样要下载
                if (photoMsg.Success)
                {
                    if (resultAtom.Value != null && resultAtom.Key != null)
                    {
                        // BeginInvoke returns at once, so true is returned before UpdateSource
                        // runs and before the placeholder leaves the dictionary.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            (resultAtom.Value.Shape as Image).IsDownLoading = false;
                            UpdateSource(resultAtom.Value);
                            //获取成功的数据要移除出去
                            renderCanvas.AppReceivePhotoDic.Remove(resultAtom.Key);
                        }));
                    }
                }
                else
                {
                    log.Debug("LoadAPPImage：DeleteAppImgTransportFale From Mq");

                    DeleteAppImgTransportFale(resultAtom);
                }
                return true;
            }
            catch (Exception e)
            {
                log.Error("LoadAPPImage: " + e.ToString());
                return true;
            }
        }


        /// <summary>
        /// Removes the placeholder from the dictionary at once on the calling thread. It then shows
        /// an error image for 3 seconds, raises the delete-shape event and deletes the shape if it
        /// is on the current page.
        /// </summary>
        private void DeleteAppImgTransportFale(KeyValuePair<ImageMsg, Atom> resultAtom)
        {
            if (resultAtom.Value != null && resultAtom.Key != null)
            {
                renderCanvas.AppReceivePhotoDic.Remove(resultAtom.Key);         //服务器下载失败后删除字典信息
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    (resultAtom.Value.Shape as Image).IsErrorImage = true;
                    (resultAtom.Value.Shape as Image).IsDownLoading = false;
                    (resultAtom.Value.Shape as Image).ImageSource = null;
                    resultAtom.Value.Dirty = true; //占位符错误

                    renderCanvas.UpdateCanvas(false);
                    DispatcherHelper.DoEvents();
                    // The continuation runs on a pool thread, so the deletion is invoked on the
                    // control's dispatcher.
                    Task.Delay(3000).ContinueWith(t =>
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            //为了不影响图元的撤销，这里用添加shapeevent，UpdateCanvasEvent （canvas）和edit.xml的代码里即可实现
                            ShapeEventData arg = new ShapeEventData(DeletePageShapeEventId, resultAtom.Value, renderCanvas)
                            {
                                PageId = resultAtom.Key.PageId,
                                ShapeIndex = -1
                            };

                            EventBus.GetInstance().AsycTriggerId(arg);

                            if (renderCanvas.CurPage.Atoms.Contains(resultAtom.Value))
                            {
                                //服务器接受图片失败才删除图元，服务器接受成功的会通知端上传下来
                                renderCanvas.Delete(resultAtom.Value.Id, false); //这是一个操作
                            }
                            renderCanvas.UpdateCanvas(false); //这是一个操作  
                            renderCanvas.RefleshSeletion();
                        }));
                    });
                }));
            }
        }

        #region 画布UI层决定

        private void BoardControl_ControlToolHide(object sender, EventArgs e)
        {
        }

        #endregion

        #region 下方画布功能撤销重做清屏返回箭头

        /// <summary>
        /// DragMove throws unless the left button is down, which is why the button state is checked
        /// first.
        /// </summary>
        private void DockPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                Window.GetWindow(this).DragMove();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Invokes the user header's close button so its own click logic performs the close.
            renderCanvas.UserHead.btnClose.InvokeIt();
        }

        private void BtnMin_Click(object sender, RoutedEventArgs e)
        {
            //Edit界面窗体最小化
            Window.GetWindow(this).WindowState = System.Windows.WindowState.Minimized;
        }
        #endregion
    }

}
