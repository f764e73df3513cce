/*
 * Holds the whiteboard canvas's drawing, paging, gesture, selection and thumbnail state, and ties
 * it to its host window. The constructor sets the stylus behaviour and runs Init, which prepares
 * ink, the first file and the tools once per isInit cycle. Loaded runs Init again, joins the
 * window to the clipboard viewer chain through user32, hooks window events and loads the page's
 * atoms. Unloaded undoes those registrations and ends in Dispose, which calls UnInit. The
 * tool-mode properties read the ToolManager's active tool, and SlideIndex runs hooks before and
 * after a page change. In PPT mode, touch paths recorded in MovePointsLists are turned into ink
 * strokes, recognized as gestures and mapped to previous or next page.
 */
using Com.Zenvelin.Component.Atoms;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Internal;
using Com.Zenvelin.Internal.Event;
using Com.Zenvelin.Internal.Ink;
using Com.Zenvelin.MateFiles.Extensions;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Adorners;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.WhiteBoard.Ink;
using Com.Zenvelin.WhiteBoard.MsgModel;
using Com.Zenvelin.WhiteBoard.MsgModel.IM;
using Com.Zenvelin.WhiteBoard.Properties;
using Com.Zenvelin.WhiteBoard.Tools;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Com.Zenvelin.WhiteBoard.Utils;
using RG.WPF.Toolkit.Controls.Helper;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel.FileEx;
using Com.Zenvelin.DataModel.SlideEntities;
using Com.Zenvelin.DataModel.SMSFile;
using Com.Zenvelin.Dot;
using Com.Zenvelin.Interaction;
using Com.Zenvelin.Login;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.WhiteBoard._2D;
using Com.Zenvelin.WhiteBoard.Cells;
using System.Windows.Markup;
using Com.Zenvelin.WhiteBoard.CustomControls;


namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// WhiteBoardCanvas.xaml 的交互逻辑
    /// </summary>
    public partial class WhiteBoardCanvas : Canvas, INotifyPropertyChanged, IDisposable, IPageCanvas
    {
        private log4net.ILog log;
        /// <summary>
        /// Count of children that are not IBaseAtom, recomputed on every Loaded event by walking
        /// Children.
        /// </summary>
        private int baseCount;
        /// <summary>
        /// ScaleTransform taken from the enclosing Viewbox's first visual child; once it is
        /// non-null, GridCM_Loaded does no further work.
        /// </summary>
        private ScaleTransform contextMenuTransfrom;
        /// <summary>
        /// Popup that hosts gridCM; it receives the borrowed scale transform and has its opening
        /// animation turned off on the first open.
        /// </summary>
        private Popup popup;
        /// <summary>
        /// Set true when an enabled PPT gesture fires, and cleared by a delayed task 500 ms later.
        /// </summary>
        private bool isChangingPage;

        #region 刷新显示

        /// <summary>
        /// Window found on Loaded and kept so that Unloaded can detach the same KeyDown, Activated,
        /// Deactivated and IsVisibleChanged handlers.
        /// </summary>
        private Window ownerWindow;
        /// <summary>
        /// Win32 source of the owning window; its handle joins the clipboard viewer chain and
        /// carries the WndProc hook, and both are removed on Unloaded.
        /// </summary>
        private HwndSource hwndSource;
        /// <summary>
        /// Handle returned by SetClipboardViewer, naming the viewer that followed this window in
        /// the chain; it must be passed back to ChangeClipboardChain on Unloaded so the chain stays
        /// linked.
        /// </summary>
        private IntPtr nextClipboardViewer;

        /// <summary>
        /// Alias of user32 SetClipboardViewer: it adds the given window to the clipboard viewer
        /// chain and returns the handle of the next viewer, which is zero when no other viewer was
        /// registered.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetClipboardViewer")]
        private static extern IntPtr RegisterClipboardViewer(IntPtr hWndNewViewer);

        /// <summary>
        /// Alias of user32 ChangeClipboardChain: it removes the first handle from the chain and
        /// links the second handle in its place.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "ChangeClipboardChain")]
        private static extern bool UnregisterClipboardViewer(IntPtr hWndRemove, IntPtr hWndNewNext);

        #endregion

        #region  关于擦除
        
        /// <summary>
        /// Backing field for LastClipObject; ResetWhiteBoard sets it back to null.
        /// </summary>
        private object lastClipObject;
        public const double MinEraserTouchSize = 35;
        #endregion



        #region 汉字编辑

        private bool isHanziEditing;
        #endregion

        #region 六线三格

        public bool IsShowSixiansangeEditTipShown;
        private bool isShowSixiansangeEditTip;
        #endregion

        public bool IsGettingPenSizeAndColor;//标记是否获取画笔的尺寸和颜色--工具栏显示 

        private MenuType menuType;

        /// <summary>
        /// 配置当前的工具按钮
        /// </summary>
        private ToolManager toolManager;

        /// <summary>
        /// 当前选中的图元
        /// </summary>
        private IAtom selectAtom;

        /// <summary>
        /// 图元调整大小用到的上下文
        /// </summary>
        private SizeGripContext resizingContext;

        private IBaseAtom curAtomClone;

        /// <summary>
        /// While true, the SelectAtom setter deselects the current atom but refuses to store a new
        /// non-null one.
        /// </summary>
        private bool isAddImgScaling;

        /// <summary>
        /// 记录V键的按下时间
        /// </summary>
        private int lastKeyVTime;

        /// <summary>
        /// 启用MultiTouc的时候,若为touch-to-mouse，此属性为null
        /// </summary>
        private StylusDevice inputDevice;

        private Nullable<Point> downPoint;//记录第一个触控点。
        private double downSlideScale;
        private double lastLen;
        private Point lastPoint;
        private System.Timers.Timer timer;//PPT手势模拟定时器
        private bool showScal;
        /// <summary>
        /// Reset to 0, together with a new readyToScaleKList, when a PPT touch ends with at most
        /// one recorded path.
        /// </summary>
        private int readyToScaleNum = 0;
        private bool readyToScale;//标记是否准备好识别缩放手势
        private bool inRoaming;//判定膝盖漫游与笔搬移的标识
        private double distance;//识别漫游距离
        private double primaryScreenWidth;//获取平板大小
        private double primaryScreenHeight;
        private EraserTool tempEraTool;//多笔操作时候临时使用
        /// <summary>
        /// Starts at 10000 so that the first sampled value is smaller and replaces it; minVecX
        /// works the same way, while the two max fields start at 0.
        /// </summary>
        private double minVecY = 10000;
        private double maxVecY;//需要重构，这4个值暂时是判断 四根手指然后处理漫游
        private double minVecX = 10000;
        private double maxVecX;
        private bool allowLeft;
        private bool allowRight;
        private bool allowTop;
        private bool allowBottom;//记录四个方向判定状态
        //记录画笔类型
        private Enums.ToolType toolType;
        private System.Windows.Media.Color bgColor;//记录背景颜色
        /// <summary>
        /// Filled lazily by IsLasso from ToolManager.Tools, and also set as the lasso control's
        /// DataContext.
        /// </summary>
        private LassoTool currentLassoTool;

        /// <summary>
        /// 是否是深色模式
        /// </summary>
        private bool isDeepColorMode;

        #region Ink

        /// <summary>
        /// 用来识别手势.
        /// </summary>
        protected System.Windows.Ink.GestureRecognizer Recognizer { get; set; } = new System.Windows.Ink.GestureRecognizer();//手势识别器

        #endregion

        #region PluginCanvasTool


        #region LastCloudImgPoint
        /// <summary>
        /// 记录点
        /// </summary>
        public Point LastCloudImgPoint;
        #endregion

        #region LastInsertImgPoint
        /// <summary>
        /// 记录点
        /// </summary>
        public Point LastInsertImgPoint;
        #endregion


        #region LastInsertImgCount
        /// <summary>
        /// 记录当前插入图片的数量
        /// </summary>
        public int LastInsertImgCount;
        #endregion

        #region LastAppImgPoint
        /// <summary>
        /// 记录app的点
        /// </summary>
        public Point LastAppImgPoint;
        #endregion

        #region LastAppImgCount
        /// <summary>
        /// 记录当前app插入图片的数量
        /// </summary>
        public int LastAppImgCount;
        #endregion

        #region CurPage
        private SlidePage curPage;

        /// <summary>
        /// 当前文件
        /// </summary>
        private FileContent curFile;
        #endregion

        #region 图片缩略图
        /// <summary>
        /// 标记是否正在生成缩略图 
        /// </summary>
        private bool isCreatingThumb;
        /// <summary>
        /// 标记是否已初始化
        /// </summary>
        private bool isInit;
        #endregion

        #region IsDeletePagesFromHttp
        /// <summary>
        /// 当前是否正在删除http下载的页
        /// </summary>
        private bool isDeletePagesFromHttp = false;

        #endregion

        #endregion

        #region 笔

        /// <summary>
        /// 画笔属性
        /// </summary>
        private PenDrawingAttributes inkDA;

        #endregion

        /// <summary>
        /// 笔类型
        /// </summary>
        private InkType penType;

        #region 缩略图

        /// <summary>
        /// Thumbnail canvas that is added to, or removed from, the nearest Grid ancestor according
        /// to NeedUpdateThums; Loaded adds it when it is needed and not yet parented.
        /// </summary>
        private Canvas thumbCanvas;

        private bool isSlideChanged;//标记是否正在播动

        #endregion

        #region  智能生成

        private bool isKeyboardInput;//标记是否正在键盘输入状态 文本中时，智能生成不能图元不能移动位置
        private RecognizedShape recognizedShape;
        private System.Windows.Shapes.Path currentPath;
        private Zenvelin.MateFiles.Pages.Atom currentAtom;
        #endregion

        #region  加载模板文件
        public bool IsLoadAtom;

        #endregion


        private const int MaxUndoListCount = 20;//设置撤销，预防卡顿。
        private bool enableTurbo;

        #region 布局

        /// <summary>
        /// Named layout elements: canvas loses its ContextMenu in DisableMenuItem, ToolCanvas is
        /// emptied by UnInit, inkControl supplies the PPT gesture and stylus plug-in events, and
        /// lasso is bound to the lasso tool.
        /// </summary>
        internal WhiteBoardCanvas canvas;
        internal ContextMenu gridCM;
        internal Border rectangle;
        internal Border bdCanvas;
        internal Canvas ToolCanvas;
        public InkControl inkControl;
        internal LassoControl lasso;

        #endregion

        /// <summary>
        /// Backed by IsPPTProperty; while it is true, CanPrev and CanNext both report true whatever
        /// the slide position.
        /// </summary>
        public bool IsPPT
        {
            get { return (bool)GetValue(IsPPTProperty); }
            set { SetValue(IsPPTProperty, value); }
        }
        /// <summary>
        /// Property-changed callback for IsPPT; it raises notifications for CanPrev and CanNext
        /// because both getters read IsPPT.
        /// </summary>
        private static void OnIsPPTChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as WhiteBoardCanvas;
            control.SetPropretyChanged(control, "CanPrev");
            control.SetPropretyChanged(control, "CanNext");
        }
        #region 触摸事件

        public event EventHandler<TouchEventArgs> BoardTouchDownEvent;

        /// <summary>
        /// Raises BoardTouchDownEvent with this canvas as the sender, and does nothing when no
        /// handler is attached; the move and up invokers below follow the same pattern.
        /// </summary>
        private void InvokeBoardTouchDown(TouchEventArgs e)
        {
            if (BoardTouchDownEvent != null) BoardTouchDownEvent.Invoke(this, e);
        }

        public event EventHandler<TouchEventArgs> BoardTouchMoveEvent;

        private void InvokeBoardTouchMove(TouchEventArgs e)
        {
            if (BoardTouchMoveEvent != null) BoardTouchMoveEvent.Invoke(this, e);
        }

        public event EventHandler<TouchEventArgs> BoardTouchUpEvent;

        private void InvokeBoardTouchUp(TouchEventArgs e)
        {
            if (BoardTouchUpEvent != null) BoardTouchUpEvent.Invoke(this, e);
        }
        #endregion

        #region 翻页事件

        /// <summary>
        /// Page-change requests offered to subscribers: previous, next, or a specific page number
        /// carried as an int.
        /// </summary>
        public event EventHandler WhiteBoardChangePreEvent;

        public event EventHandler WhiteBoardChangeNextEvent;

        public event EventHandler<int> WhiteBoardChangeGotoPageEvent;

        #endregion


        #region public WhiteBoardCanvas

        /// <summary>
        /// Turns off flicks and the touch and tap visual feedback, keeps press-and-hold, creates a
        /// logger named after the runtime type, subscribes the lifecycle events, runs Init and sets
        /// DpiUtil's reference size to 1920×1080. Any exception is logged and swallowed, so
        /// construction itself does not fail.
        /// </summary>
        public WhiteBoardCanvas()
        {
            InitializeComponent();
            try
            {

                #region ink

                // With flicks disabled, quick stylus strokes stay ordinary input rather than being
                // turned into flick commands.
                Stylus.SetIsFlicksEnabled(this, false);
                Stylus.SetIsPressAndHoldEnabled(this, true);
                Stylus.SetIsTouchFeedbackEnabled(this, false);
                Stylus.SetIsTapFeedbackEnabled(this, false);

                #endregion


                this.log = log4net.LogManager.GetLogger(this.GetType().Name);

                this.InitEvent();

                this.Init();

                DpiUtil.BaseSize = new System.Drawing.SizeF(1920, 1080);
            }
            catch (Exception ex)
            {
                log.Error("WhiteBoardCanvas Constructors", ex);
            }

        }

        #endregion

        #region Init / UnInit

        /// <summary>
        /// Runs InitInk, then InitFile(0), then InitTools. isInit is set before these steps, so if
        /// one of them throws, the error is logged and later calls still return early until UnInit
        /// clears the flag.
        /// </summary>
        public void Init()
        {
            if (isInit)
                return;
            try
            {
                isInit = true;
                InitInk();
                InitFile(0);
                InitTools();
            }
            catch (Exception ex)
            {
                log.Error("WhiteBoardCanvas Init", ex);
            }
        }

        /// <summary>
        /// Reverses Init: clears the atoms, releases the tools and empties ToolCanvas. It returns
        /// at once when the canvas is not initialized, so Dispose and Unloaded can both reach it
        /// without doing the work twice.
        /// </summary>
        public void UnInit()
        {
            if (!isInit)
                return;
            isInit = false;
            OnCleanAtoms();
            UnInitTool();
            ToolCanvas.Children.Clear();
        }

        /// <summary>
        /// Same as UnInit; because Unloaded calls it, a canvas that is unloaded and then loaded
        /// again is torn down and rebuilt by the next Init.
        /// </summary>
        public void Dispose()
        {
            UnInit();
        }

        #endregion

        /// <summary>
        /// Supplies a UICanvasPeer so that UI Automation can see this canvas.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new UICanvasPeer(this);
        }

        public void SetInkControlType(InkControl.AppTypeEnum appType = default(InkControl.AppTypeEnum))
        {
            inkControl.AppType = appType;
        }

        public void DisableMenuItem()
        {
            canvas.ContextMenu = null;
        }

        #region ResetWhiteBoard

        /// <summary>
        /// Returns the board to a blank pen state. It clears the atoms and the selection, then
        /// selects the pen through the WhiteBoardControl's button handler when such a control is
        /// found, and otherwise clears the active tool directly. Finally it calls CleanUro2UndoList
        /// and resets the clip object and the slide-changed flag.
        /// </summary>
        public void ResetWhiteBoard()
        {
            OnCleanAtoms();
            CleanSelect();
            // A fresh search of the visual tree, starting from the owning window.
            WhiteBoardControl control = ControlsTool.FindVisualChild<WhiteBoardControl>(Window.GetWindow(this), false);
            if (control != null)
            {
                control.SetToolsClick(control.btnPen, null);
            }
            else
            {
                SetActiveTool(null);
            }
            CleanUro2UndoList();
            LastClipObject = null;
            isSlideChanged = false;
        }

        #endregion

        private void InitEvent()
        {
            this.Loaded += WhiteBoardCanvas_Loaded;
            this.Unloaded += WhiteBoardCanvas_Unloaded;
            this.DataContextChanged += WhiteBoardCanvas_DataContextChanged;
        }

        private void RbPasteClick(object sender, RoutedEventArgs e)
        {
            Paste(false, null);
        }

        #region private void UpdateCursor

        /// <summary>
        /// Chooses the cursor for handle index idx of an atom rotated by rotate. While a stylus is
        /// over the canvas the cursor is hidden. Index 0 uses a bitmap rotate cursor and falls back
        /// to ScrollWE if that cursor cannot be built; 5 gives SizeAll, 10 Hand and 13 Pen. Any
        /// other index above 9 keeps the SizeAll cursor set first.
        /// </summary>
        private void UpdateCursor(int idx, double rotate)
        {
            if (IsStylusOver)
            {
                Cursor = Cursors.None;
                return;
            }
            Cursor = Cursors.SizeAll;
            switch (idx)
            {
                case 0:
                    try
                    {
                        //旋转光标
                        Cursor cur = BitmapCursor.CreateBmpCursor(new System.Drawing.Bitmap(Properties.Resources.rotate));
                        Cursor = cur;
                    }
                    catch (Exception ex)
                    {
                        log.Error("Create Cursor Exception", ex);
                        Cursor = Cursors.ScrollWE;
                    }
                    return;
                case 5:
                    Cursor = Cursors.SizeAll;
                    return;
                case 10:
                    //DirectivIndex为10走橡皮。
                    Cursor = Cursors.Hand;
                    return;
                case 13:
                    //DirectivIndex为13走笔。
                    Cursor = Cursors.Pen;
                    return;
                default:
                    // Indices 9 and below are resize handles whose cursor shifts with rotation.
                    if (idx > 9)
                        return;
                    //scale 
                    idx = idx + UtilTools.GetAngleValue(rotate);
                    // Example: idx 1 with an angle value of 1 gives 2, and (2-1)%9+1 = 2, which
                    // gives SizeNS; idx 9 plus 1 gives 10, which wraps to 1 and gives SizeNWSE.
                    // The C# remainder keeps the sign, so a sum of 0 becomes 0 and reaches
                    // default, and a sum of -1 stays -1 and keeps SizeAll.
                    idx = (idx - 1) % 9 + 1;
                    // Indices whose sum is 10 share a cursor: 1 and 9, 3 and 7 take the two
                    // diagonals, 2 and 8 the vertical cursor, and 4 and 6 the horizontal one.
                    switch (idx)
                    {
                        case 1:
                        case 9:
                            Cursor = Cursors.SizeNWSE;
                            break;
                        case 2:
                        case 8:
                            Cursor = Cursors.SizeNS;
                            break;
                        case 3:
                        case 7:
                            Cursor = Cursors.SizeNESW;
                            break;
                        case 4:
                        case 6:
                            Cursor = Cursors.SizeWE;
                            break;
                        case -1:
                            break;
                        default:
                            Cursor = Cursors.SizeAll;
                            break;
                    }
                    break;
            }
        }
        #endregion

        #region Loaded / Unloaded

        /// <summary>
        /// Runs Init again after an unload, counts the non-atom children into baseCount, joins the
        /// clipboard viewer chain and installs WndProc on the window's HwndSource. It then
        /// subscribes the window's key, activation and visibility events, loads the atoms with
        /// OnLoadAtoms(true) and attaches thumbCanvas when thumbnails are on. All of this runs in
        /// one try block, so a failure at any step is logged and the steps after it are skipped.
        /// </summary>
        private void WhiteBoardCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Init();
                baseCount = 0;
                foreach (object child in Children)
                {
                    if (!(child is IBaseAtom))
                        baseCount++;
                }
                hwndSource = PresentationSource.FromVisual(this) as HwndSource;
                // The returned handle is the next viewer in the chain and is needed again by
                // ChangeClipboardChain on Unloaded.
                nextClipboardViewer = RegisterClipboardViewer(hwndSource.Handle);
                hwndSource.AddHook(WndProc);
                ownerWindow = Window.GetWindow(this);
                ownerWindow.KeyDown += WhiteBoardCanvas_KeyDown;
                ownerWindow.Activated += WhiteBoardCanvas_DeactivatedOrActivated;
                ownerWindow.Deactivated += WhiteBoardCanvas_DeactivatedOrActivated;
                ownerWindow.IsVisibleChanged += WhiteBoardCanvas_IsVisibleChanged;
                OnLoadAtoms(true);
                //缩略图可见
                if (NeedUpdateThums && thumbCanvas.Parent == null)
                {
                    // thumbCanvas goes into the nearest Grid ancestor, not into this canvas, with
                    // its margin cleared.
                    ControlsTool.FindVisualParent<Grid>(this, false).Children.Add(thumbCanvas);
                    thumbCanvas.Margin = new Thickness(0);
                }
            }
            catch (Exception ex)
            {
                log.Error("WhiteBoardCanvas_Loaded", ex);
            }
        }

        /// <summary>
        /// Mirrors Loaded: it detaches the window handlers and leaves the clipboard chain using the
        /// saved next handle before removing the hook. hwndSource is then set to null, so a second
        /// Unloaded does not unregister again. Dispose runs last and calls UnInit.
        /// </summary>
        private void WhiteBoardCanvas_Unloaded(object sender, RoutedEventArgs e)
        {
            if (ownerWindow != null)
            {
                ownerWindow.KeyDown -= WhiteBoardCanvas_KeyDown;
                ownerWindow.Activated -= WhiteBoardCanvas_DeactivatedOrActivated;
                ownerWindow.Deactivated -= WhiteBoardCanvas_DeactivatedOrActivated;
                ownerWindow.IsVisibleChanged -= WhiteBoardCanvas_IsVisibleChanged;
            }
            if (hwndSource != null)
            {
                UnregisterClipboardViewer(hwndSource.Handle, nextClipboardViewer);
                hwndSource.RemoveHook(WndProc);
                hwndSource = null;
            }
            Dispose();
        }

        #endregion

        #region GridCM_Loaded -- ContextMenu加载时，初始化一些东西
        /// <summary>
        /// On the first load of the context menu, this takes the ScaleTransform of the Viewbox's
        /// root ContainerVisual and applies it to the menu's Popup, so the menu scales like the
        /// Viewbox content. Once both objects are found, the handler detaches itself and the menu
        /// is closed and reopened so it shows with the new transform. With no Viewbox ancestor it
        /// returns and tries again on the next load.
        /// </summary>
        private void GridCM_Loaded(object sender, RoutedEventArgs e)
        {
            if (contextMenuTransfrom == null)
            {
                var viewbox = ControlsTool.FindVisualParent<Viewbox>(this, true);
                if (viewbox == null)
                    return;
                var r = VisualTreeHelper.GetChild(viewbox, 0) as ContainerVisual;
                // Null when the Viewbox child's transform is not a ScaleTransform; the popup is
                // then left unchanged.
                contextMenuTransfrom = r.Transform as ScaleTransform;
                popup = ControlsTool.FindVisualParent<Popup>(gridCM, true);
                if (popup != null && contextMenuTransfrom != null)
                {
                    popup.RenderTransform = contextMenuTransfrom;
                    gridCM.Loaded -= GridCM_Loaded;
                    gridCM.IsOpen = false;
                    gridCM.IsOpen = true;
                }
            }
        }
        #endregion

        #region GridCM_Opened -- ContextMenu打开时，关闭动画
        /// <summary>
        /// Runs once: it detaches itself and turns off the popup animation for later openings.
        /// </summary>
        private void GridCM_Opened(object sender, RoutedEventArgs e)
        {
            gridCM.Opened -= GridCM_Opened;
            if (popup != null)
            {
                popup.PopupAnimation = PopupAnimation.None;
            }
        }
        #endregion

        #region Ink Event

        /// <summary>
        /// Turns a finished touch in PPT mode into page navigation, but only when the event reports
        /// exactly one touch over the canvas. With at most one recorded path, it only resets the
        /// path and scale-tracking state. Otherwise, when inkControl is ready for a gesture, each
        /// path with at least two points becomes a stroke for the GestureRecognizer, and the first
        /// path that produces a result decides the gesture. All paths are cleared before the
        /// gesture is applied.
        /// </summary>
        private void inkControl_PPTModeDeviceUpEvent(object sender, PPTModeDeviceUpEventArgs e)
        {
            if (inkControl.AppType == InkControl.AppTypeEnum.PPT)
            {
                if (e.TouchOverCount == 1)
                {
                    // Zero or one recorded paths end here with no gesture, and readyToScaleKList
                    // is replaced by a new empty list.
                    if (MovePointsLists.Count <= 1)
                    {
                        MovePointsLists.Clear();
                        readyToScaleNum = 0;
                        readyToScaleKList = new List<double>();
                        return;
                    }
                    if (e.TouchOverCount == 1)
                    {
                        ApplicationGesture gesture = ApplicationGesture.NoGesture;
                        if (ReadyToGesture)
                        {
                            inkControl.ReadyToGetsure = false;  //当获取到手势时,赋值false,然后重新接收触屏事件
                            inkControl.FirstTimestamp = 0;
                            foreach (var movePoints in MovePointsLists.Values.ToList())
                            {
                                StrokeCollection strokes = new StrokeCollection();
                                if (movePoints.Count >= 2)
                                {
                                    StylusPointCollection stylusPoints = new StylusPointCollection();
                                    foreach (var point in movePoints)
                                    {
                                        // Every point gets a pressure factor of 1, so the stroke
                                        // carries only its geometry.
                                        stylusPoints.Add(new StylusPoint(point.X, point.Y, 1));
                                    }
                                    System.Windows.Ink.Stroke line = new System.Windows.Ink.Stroke(stylusPoints);
                                    strokes.Add(line);
                                    var result = Recognizer.Recognize(strokes).ToList();
                                    if (result.Count >= 1)
                                    {
                                        // When the recognizer finds no gesture, a fallback reads
                                        // the direction from the path's endpoints. A path is
                                        // skipped, and the next one tried, when its endpoints are
                                        // less than 15 units apart or when
                                        // PointUtil.IsPointCanBeLine rejects it.
                                        if (result.First().ApplicationGesture == ApplicationGesture.NoGesture)
                                        {
                                            var vec = movePoints.First() - movePoints.Last();
                                            if (Math.Abs(vec.Length) < 15) continue;
                                            var pts = movePoints.ToArray();
                                            if (!PointUtil.IsPointCanBeLine(pts))
                                            {
                                                continue;
                                            }
                                            // GetGesture maps the start and end points to an
                                            // ApplicationGesture, and the loop stops at the first
                                            // path that reaches this point.
                                            gesture = GetGesture(pts.First(), pts.Last());
                                            break;
                                        }
                                        else
                                        {
                                            gesture = result.First().ApplicationGesture;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // Cleared even when ReadyToGesture was false, so paths from this touch
                        // never carry over to the next one.
                        MovePointsLists.Clear();
                        switch (gesture)
                        {
                            // Vertical swipes change the page only when
                            // Constants.IsMicrosoftOpenPPT is false, with Down going back and Up
                            // going forward; horizontal swipes always act, with Left going forward
                            // and Right going back.
                            case ApplicationGesture.Down:
                                if (Constants.IsMicrosoftOpenPPT == false)
                                {
                                    AutomationPeerHelper.InvokeIt(OwnerControl.prePage);
                                }
                                break;
                            case ApplicationGesture.Up:
                                if (Constants.IsMicrosoftOpenPPT == false)
                                {
                                    AutomationPeerHelper.InvokeIt(OwnerControl.nextPage);
                                }
                                break;
                            case ApplicationGesture.Left:
                                AutomationPeerHelper.InvokeIt(OwnerControl.nextPage);
                                break;
                            case ApplicationGesture.Right:
                                AutomationPeerHelper.InvokeIt(OwnerControl.prePage);
                                break;
                            case ApplicationGesture.NoGesture:
                                break;
                        }
                        // Navigation above does not depend on this list; only the SendDotModel
                        // report and the 500 ms isChangingPage window do.
                        if (Constants.GestureEnableList.Contains(gesture))
                        {
                            GernerMethod.SendDotModel(DotOperaType.PinjiePPTOpen);
                            isChangingPage = true;
                            Task.Delay(500).ContinueWith(_ => { isChangingPage = false; });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts on the object left in InkConstants.StylusPlugInObject and queues the work on the
        /// dispatcher by type. A StylusPlugInButton runs its InvokeAction and releases touch and
        /// stylus capture. A ListBoxItem is selected and capture is released. A
        /// StylusPlugInToggleButton captures the stylus and is invoked through automation. The
        /// static slot is then cleared, so each object is handled only once.
        /// </summary>
        private void inkControl_StylusPluginObjectEvent(object sender, StylusPluginObjectEventArgs e)
        {
            if (InkConstants.StylusPlugInObject != null)
            {
                object tmp = InkConstants.StylusPlugInObject;
                if (tmp is RG.WPF.Toolkit.Controls.StylusPlugInButton)
                {
                    RG.WPF.Toolkit.Controls.StylusPlugInButton btn = tmp as RG.WPF.Toolkit.Controls.StylusPlugInButton;
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        var action = btn.InvokeAction;
                        if (action != null)
                        {
                            action();
                            this.ReleaseAllTouchCaptures();
                            this.ReleaseStylusCapture();
                        }
                    }));
                }

                // The static is read again before each type test; the queued actions keep their
                // own references, so clearing the slot below does not affect them.
                tmp = InkConstants.StylusPlugInObject;
                if (tmp is ListBoxItem)
                {
                    ListBoxItem item = tmp as ListBoxItem;
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        item.IsSelected = true;
                        this.ReleaseAllTouchCaptures();
                        this.ReleaseStylusCapture();
                    }));
                }

                tmp = InkConstants.StylusPlugInObject;
                if (tmp is RG.WPF.Toolkit.Controls.StylusPlugInToggleButton)
                {
                    RG.WPF.Toolkit.Controls.StylusPlugInToggleButton toggleButton = tmp as RG.WPF.Toolkit.Controls.StylusPlugInToggleButton;
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        Stylus.Capture(toggleButton);
                        RG.WPF.Toolkit.Controls.Helper.AutomationPeerHelper.InvokeIt(toggleButton);
                    }));
                }

                InkConstants.StylusPlugInObject = null;
            }
        }
        #endregion

        #region ToolManager

        public ToolManager ToolManager
        {
            get { return toolManager; }
            set { toolManager = value; }
        }
        #endregion

        #region HasSelect

        public bool HasSelect
        {
            get { return SelectAtom != null; }
        }
        #endregion

        #region ReadyToGesture

        /// <summary>
        /// Mirrors inkControl.ReadyToGetsure, which the PPT handler sets to false once it consumes
        /// a gesture.
        /// </summary>
        public bool ReadyToGesture
        {
            get { return inkControl.ReadyToGetsure; }
        }
        #endregion

        #region OwnerControl

        /// <summary>
        /// Not cached: every read searches the window's visual tree again, so repeated use costs
        /// one search per access.
        /// </summary>
        public WhiteBoardControl OwnerControl
        {
            get { return ControlsTool.FindVisualChild<WhiteBoardControl>(Window.GetWindow(this), false); }
        }

        /// <summary>
        /// Null when no WhiteBoardControl is found, through the null-conditional access.
        /// </summary>
        public UserLeftPanel UserHead
        {
            get { return OwnerControl?.userHead; }
        }
        #endregion

        #region SelectAtom

        /// <summary>
        /// Setting a value deselects the current atom, stores the new one, marks it selected and
        /// raises the ShowAtomMenu and MenuType notifications. While isAddImgScaling is true, a
        /// non-null value only deselects the old atom: the field keeps the old reference and no
        /// notification is raised. Setting null always clears the selection.
        /// </summary>
        public IAtom SelectAtom
        {
            get { return selectAtom; }
            set
            {
                if (selectAtom != null)
                {
                    selectAtom.IsSelected = false;
                }
                if (value != null && isAddImgScaling)
                    return;
                selectAtom = value;
                if (selectAtom != null)
                {
                    selectAtom.IsSelected = true;
                }
                SetPropretyChanged(this, "ShowAtomMenu");
                SetPropretyChanged(this, "MenuType");
            }
        }
        #endregion

        #region LastClipObject

        public object LastClipObject
        {
            get { return lastClipObject; }
            set { lastClipObject = value; }
        }
        #endregion


        #region bool CanRoaming

        private bool canRoaming = true;
        /// <summary>
        /// True only when the canRoaming flag is set, the board is in pointer or multi-pen mode,
        /// the lasso tool's IsKeep is false and the active tool is not the lasso.
        /// </summary>
        public bool CanRoaming
        {
            get
            {
                if (canRoaming)
                {
                    if (IsPointer || IsMultiPen)
                    {
                        return !CurrentLassoTool.IsKeep && ActiveTool.InkType != Tools.InkType.lasso;
                    }
                }
                return false;
            }
            set { canRoaming = value; }
        }
        #endregion

        #region NeedUpdateThums


        private bool needUpdateThums = true;//是否需要刷新缩略图 根据尺寸处理 一般默认为True
        /// <summary>
        /// Before the canvas is loaded, only the flag changes, and Loaded attaches thumbCanvas
        /// later. Once the canvas is loaded, turning the flag on adds thumbCanvas to the nearest
        /// Grid ancestor, and turning it off removes thumbCanvas from its current parent, which
        /// must be a Grid for the cast to succeed.
        /// </summary>
        public bool NeedUpdateThums
        {
            get
            {
                return needUpdateThums;
            }
            set
            {
                needUpdateThums = value;
                if (IsLoaded)
                {
                    //缩略图可见
                    if (needUpdateThums && thumbCanvas.Parent == null)
                    {
                        ControlsTool.FindVisualParent<Grid>(this, false).Children.Add(thumbCanvas);
                        thumbCanvas.Margin = new Thickness(0);
                    }
                    //缩略图不可见
                    if (!needUpdateThums && thumbCanvas.Parent != null)
                    {
                        ((Grid)thumbCanvas.Parent).Children.Remove(thumbCanvas);
                    }
                }
            }
        }
        #endregion

        #region 触屏多手指相关
        //是否是单笔操作
        public bool IsPointer
        {
            get
            {
                // Pointer mode is defined by exclusion: any state that is not pen, eraser or
                // lasso, including having no active tool.
                return !IsPen && !IsEraser && !IsLasso;
            }
        }
        //是否是画笔笔工具。
        public bool IsPen
        {
            get
            {
                // Every read also writes Constants.IsPen, which keeps that shared flag matched to
                // the active tool.
                if (ToolManager == null || ToolManager.ActiveTool == null)
                {
                    Constants.IsPen = false;
                    return false;
                }

                Constants.IsPen = ToolManager.ActiveTool.InkType == InkType.pen;
                return ToolManager.ActiveTool.InkType == InkType.pen;
            }
        }
        //是否是多笔操作
        public bool IsMultiPen
        {
            // True for the pen tool with more than one touch over the canvas and no temporary
            // eraser in use.
            get { return IsPen && TouchesOver.Count() > 1 && tempEraTool == null; }
        }
        //是否是橡皮
        public bool IsEraser
        {
            get
            {
                if (ToolManager == null || ToolManager.ActiveTool == null)
                    return false;
                return ToolManager.ActiveTool.InkType == InkType.eraser;
            }
        }

        //是否是锁定
        public bool IsLasso
        {
            get
            {
                if (ToolManager == null || ToolManager.ActiveTool == null) return false;
                // The first read that finds an active tool caches the tool stored under the key
                // "lasso" in ToolManager.Tools and binds the lasso control to it.
                if (currentLassoTool == null)
                {
                    CurrentLassoTool = ToolManager.Tools[InkType.lasso.ToString()] as LassoTool;
                    lasso.DataContext = CurrentLassoTool;
                }

                return ToolManager.ActiveTool.InkType == InkType.lasso;
            }
        }

        #endregion

        #region SlideIndex

        /// <summary>
        /// 当前幻灯片的索引。
        /// </summary>
        public int SlideIndex
        {
            get { return curIndex; }
            // A real change runs OnBeforeSlideChanged while curIndex still holds the old page,
            // then stores the new index and calls OnSlideChanged. UpdatePageAtom(false) and the
            // SlideIndex notification run even when the value is unchanged, so assigning the same
            // index refreshes the page.
            set
            {
                if (curIndex != value)  //延迟当前页的变更
                {
                    OnBeforeSlideChanged();

                    curIndex = value;

                    OnSlideChanged(curIndex);
                }
                UpdatePageAtom(false);
                SetPropretyChanged(this, "SlideIndex");

            }
        }
        //只改变页号
        public int OnlyChangeSlideIndexForPPT
        {
            // Changes the index and raises the notification without running the slide-change hooks
            // or UpdatePageAtom.
            set
            {
                curIndex = value;
                SetPropretyChanged(this, "SlideIndex");
            }
        }
        #endregion

        #region SlidesCount

        public int SlidesCount
        {
            get
            {
                if (CurFile == null) return 0;
                return CurFile.PageCount;
            }
            // The setter ignores its value and only raises a notification, so assigning any number
            // makes bindings re-read the count taken from CurFile; with no file the count is 0.
            set
            {
                SetPropretyChanged(this, "SlidesCount");
            }
        }
        #endregion

        #region CanUndo
        private ObservableCollection<UndoRedoObject> undoList = new ObservableCollection<UndoRedoObject>();

        public bool CanUndo
        {
            get
            {
                return undoList.Count > 0;
            }
            // Like SlidesCount, the value is ignored: assigning anything only refreshes bindings,
            // which then read whether undoList has entries. CanRedo, CanPrev and CanNext work the
            // same way.
            set
            {
                SetPropretyChanged(this, "CanUndo");
            }
        }
        #endregion

        #region CanRedo
        private ObservableCollection<UndoRedoObject> redoList = new ObservableCollection<UndoRedoObject>();


        public bool CanRedo
        {
            get
            {
                return redoList.Count > 0;
            }
            set
            {
                SetPropretyChanged(this, "CanRedo");
            }
        }
        #endregion

        #region CanPrev

        /// <summary>
        /// False on the first page outside PPT mode; because curIndex starts at -1, it is also
        /// false before any page is set.
        /// </summary>
        public bool CanPrev
        {
            get
            {
                return SlideIndex > 0 || IsPPT;
            }
            set
            {
                SetPropretyChanged(this, "CanPrev");
            }
        }
        #endregion

        #region CanNext

        /// <summary>
        /// Example: with 5 pages, index 3 gives 3 &lt; 4, which is true, and index 4 gives false.
        /// With no file SlidesCount is 0, so index -1 or higher gives false unless IsPPT is set.
        /// </summary>
        public bool CanNext
        {
            get
            {
                return SlideIndex < SlidesCount - 1 || IsPPT;
            }
            set
            {
                SetPropretyChanged(this, "CanNext");
            }
        }

        #endregion

        #region PenSize

        /// <summary>
        /// Converts between the toolbar size and inkDA's width and height. The smart brush is
        /// linear, width = 2·size + 12, so size 3 gives 18 and a width of 18 reads back as 3. Other
        /// pens map sizes 1, 2 and 3 to widths 3, 4 and 5, and larger sizes to 2·(size-1): size 5
        /// gives 8, which reads back as 8/2+1 = 5. A width none of these produce, such as 7, reads
        /// as 4.5.
        /// </summary>
        public double PenSize
        {
            get
            {
                if (inkDA.PenType == PenType.SmartBrushPen)
                {
                    return ((inkDA.Width - 12) / 2);
                }
                else
                {
                    if (inkDA.Width == 3)
                    {
                        return 1;
                    }
                    else if (inkDA.Width == 4)
                    {
                        return 2;
                    }
                    else if (inkDA.Width == 5)
                    {
                        return 3;
                    }
                    else
                        return (inkDA.Width / 2 + 1);
                }
            }
            set
            {
                if (inkDA.PenType == PenType.SmartBrushPen)
                {
                    inkDA.Width = value * 2 + 12;
                    inkDA.Height = value * 2 + 12;
                }
                else
                {
                    if (value == 1)
                    {
                        inkDA.Width = inkDA.Height = 3;
                    }
                    else if (value == 2)
                    {
                        inkDA.Width = inkDA.Height = 4;
                    }
                    else if (value == 3)
                    {
                        inkDA.Width = inkDA.Height = 5;
                    }
                    else
                    {
                        inkDA.Width = inkDA.Height = 2 * (value - 1);
                    }
                }
                // After the change a notification is raised, and the new size is reported through
                // SendDotModel unless IsGettingPenSizeAndColor is set.
                SetPropretyChanged(this, "PenSize");
                if (!IsGettingPenSizeAndColor)
                {
                    GernerMethod.SendDotModel(DotOperaType.ToolbarPenSize, PenSize);
                }
            }
        }
        #endregion

        #region MovePointsLists
        /// <summary>
        /// 记录每个触点移动经过的点
        /// </summary>
        public Dictionary<int, List<Point>> MovePointsLists = new Dictionary<int, List<Point>>();

        private double minOffset = 20;//默认手指移动最小距离
        private object lockObject = new object();

        private Matrix downMatrix = Matrix.Identity;

        private Dictionary<int, Point> movePoints = new Dictionary<int, Point>();

        //记录每个move到下一个的线段值
        private Dictionary<int, List<double>> moveLenLists = new Dictionary<int, List<double>>();
        private double slideScal = 1;//记录页面的比例,绑定使用

        private Visibility loadingVisibility = Visibility.Collapsed;
        private bool readyToUpdateCanvas = true;//每次是否刷新控件所有图元。

        private List<double> readyToScaleKList = new List<double>();//存储缩放的大小。

        private double backgroundSpace = 22;//定义常规线之间的距离


        #endregion

        private string lastSavePenMode = ""; // PenModel保存的上一个model
        private string lastSavePenModeValue = "";
        public string LastSlidePageId = String.Empty;

        public string LastAppSlidePageId = String.Empty;

        public Dictionary<MsgModel.ImageMsg, Zenvelin.MateFiles.Pages.Atom> AppReceivePhotoDic
            = new Dictionary<MsgModel.ImageMsg, Zenvelin.MateFiles.Pages.Atom>();
        #region 存储当前点的Index值
        /// <summary>
        /// -1 differs from every valid page index, so the first SlideIndex assignment of a real
        /// page counts as a change and runs the slide hooks.
        /// </summary>
        private int curIndex = -1;//标记当前的索引值。
        /// <summary>
        /// 显示工具栏标记
        /// </summary>
        private bool showAtomMenu = true;//---工具栏
        #endregion

        private bool isPenWriting = true;//默认可以书写

        private bool isCurentUpdate = true;

        private Dictionary<string, SubjectToolTempThumbClass> tempSubjectThumbDic = new Dictionary<string, SubjectToolTempThumbClass>();//存储的文件类型--
        private Dictionary<string, string> tempSubjectInfoDic = new Dictionary<string, string>();//存储的文件类型--
        private Random random = new Random();//为了点名功能生成随机数
    }
}
