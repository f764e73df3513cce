/*
 * Drives the whiteboard's toolbar, page thumbnails and floating element popups around a
 * WhiteBoardCanvas that arrives as DataContext. DataContextChanged stores it in boardCanvas and
 * subscribes to its PropertyChanged, so nearly every handler below assumes it is already set.
 * Toolbar clicks become canvas calls (tools, pages, undo, element edits), and canvas property
 * changes flow back to refresh the geometry sub-menus. A window-level PreviewMouseDown and
 * Deactivated close open popups and clear the selection, with curentPop tracking the popup opened
 * last. Init starts a repeating timer that calls CheckVersion until checkTimes reaches 10, and the
 * toolbar hides or shows through chained matrix animations.
 */
using Com.Zenvelin.Dot;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using log4net;
using Com.Zenvelin.Plugin;
using System.Collections.Concurrent;
using Zenvelin.Utils;
using Com.Zenvelin.Constant;
using System.ComponentModel;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.Threading;
using RG.WPF.Toolkit.Controls;
using RG.WPF.Toolkit;
using Com.Zenvelin.Utils;
using Com.Zenvelin.MateFiles;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.WhiteBoard.Properties;
using System.Timers;
using Com.Zenvelin.Extensions;
using System.Windows.Data;
using Com.Zenvelin.AiApi;
using Com.Zenvelin.WhiteBoard.UIControls;
using System.Windows.Media.Animation;
using Com.Zenvelin.SmartClient.Util;
using RG.WPF.SolidGeometry.Constans;
using RG.WPF.SolidGeometry.Controls;
using RG.WPF.PlainGeometry.Controls;
using RG.WPF.PlainGeometry.Model;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Com.Zenvelin.WhiteBoard.Tools;
using RG.WPF.Toolkit.Controls.Helper;
using Com.Zenvelin.ModuleCommunication;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Login;
using Com.Zenvelin.DataModel;
using Zenvelin.Internal.Ink;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using System.ComponentModel.Design;
using Zenvelin.Extensions;
using EventCore;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.Constant.Events;
using SmartClientCommon.Network;
using Socket.Utils;
using static Com.Zenvelin.Internal.InkControl;
using static Com.Zenvelin.InkConstants;
using Com.Zenvelin.WhiteBoard.Utils;
using Com.Zenvelin.Internal.InkScene.InkCanvas;
using Com.Zenvelin.Internal.InkScene.Constans.Old;
using Com.Zenvelin.Internal.Ink;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// WhiteBoardControl.xaml 的交互逻辑
    /// </summary>
    public partial class WhiteBoardControl : UserControl
    {
        #region 成员
        /// <summary>
        /// Cache fields for the lazily looked-up styles and brush below; each stays null until its
        /// property is first read.
        /// </summary>
        private Style popupTopStyle = null;

        private Style popupBottomStyle = null;

        private Brush grayBrush = null;

        /// <summary>
        /// Returns Application.Current, so Application.FindResource calls later in this class
        /// resolve through the running application instance.
        /// </summary>
        private static Application Application
        {
            get { return Application.Current; }
        }

        private Style PopupTopStyle
        {
            // The ?? assignment looks the resource up on first read and reuses it afterwards; if
            // TryFindResource finds nothing it returns null, so the lookup is simply retried on
            // the next read.
            get { return popupTopStyle ?? (popupTopStyle = (Style)Application.Current.TryFindResource("RG.ContentControl.PopupContent.Top.Big")); }
        }

        private Style PopupBottomStyle
        {
            get { return popupBottomStyle ?? (popupBottomStyle = (Style)Application.Current.TryFindResource("RG.ContentControl.PopupContent.Bottom.Big")); }
        }
        private Brush GrayBrush
        {
            // Used in place of the eighth colour swatch's own background when colouring the 2D
            // line buttons, in Btn2DGeometryColor_Click and UpdatePopupStatus_PlainGeometry.
            get { return grayBrush ?? (grayBrush = (Brush)Application.Current.TryFindResource("Brushes.Border.03")); }
        }

        /// <summary>
        /// 上一次选中的图元，用于判断是否切换图元
        /// </summary>
        private object lastAtom = null;

        /// <summary>
        /// Canvas position used for the last inserted text box; default(Point), i.e. (0,0), is
        /// treated by InsertText as "no text placed yet" and triggers a reset to the centre point.
        /// </summary>
        public System.Windows.Point LastAddTextPoint;

        /// <summary>
        /// The popup most recently opened through PopupOpen. PopupClosed clears it only when that
        /// same popup closes, and PreviewDown and WhiteBoardControl_Deactivated close it.
        /// </summary>
        private Popup curentPop = null;

        // 3333个白板模块消息，是否已经被初始化 
        private bool isInit = false;

        // 显示更新提示
        private System.Timers.Timer showUpdateTipTimer = null;

        // 检查版本次数
        private int checkTimes = -1;

        private WhiteBoardCanvas boardCanvas = null;
        /// <summary>
        /// Optional navigation target; when null, PageCanvas falls back to boardCanvas.
        /// </summary>
        private IPageCanvas pageCanvas = null;

        private static readonly ILog log = LogManager.GetLogger(typeof(WhiteBoardControl).Name);

        /// <summary>
        /// Press position inside eraserMove recorded by Image_MouseDown; null means no slide drag
        /// is in progress, and Image_MouseUp resets it to null.
        /// </summary>
        private Point? eraserPt;
        #endregion

        #region 常量
        /// <summary>
        /// Container built once in WhiteBoardControl_Loaded holding the page list and its
        /// separator; PopupOpen compares thumbsPopup's content against this instance to detect that
        /// the page list is showing.
        /// </summary>
        private Grid contentGrid = new Grid();
        private PageListControl pageList = new PageListControl();
        private System.Windows.Shapes.Rectangle pageSplitLine = new System.Windows.Shapes.Rectangle();
        #endregion

        #region 公开属性
        public bool IsHideTool
        {
            get
            {
                // Only an explicit true counts as hidden; an unchecked or indeterminate (null)
                // state both return false.
                return cbHideTool.IsChecked == true;
            }
        }

        public bool IsPenSettingWindowOpened
        {
            get
            {
                // Matches by type name string, scanning every open window on each read, so callers
                // that check it repeatedly pay a linear scan each time.
                foreach (var window in Application.Current.Windows)
                {
                    if (window.GetType().Name == "PenSettingWindow")
                        return true;
                }
                return false;
            }
        }

        public bool CanRoaming
        {
            get
            {
                // With no canvas bound the getter reports false and the setter silently does
                // nothing.
                if (this.boardCanvas == null) return false;
                return boardCanvas.CanRoaming;
            }
            set
            {
                if (this.boardCanvas != null)
                {
                    boardCanvas.CanRoaming = value;
                }
            }
        }

        string lastToolBtn = "";

        public PageListControl PageList
        {
            get
            {
                // pageList is created with the control, so this is never null even before a canvas
                // is bound.
                return pageList;
            }
        }

        /// <summary>
        /// 判断缩略图是否打开
        /// </summary>
        public bool IsThumbsPopupOpen
        {
            get
            {
                // Returns false when thumbsPopup is null; otherwise IsOpen is read through a
                // synchronous Dispatcher.Invoke, so the property can be read from a non-UI thread,
                // which blocks until the UI thread answers.
                bool isThumbOpen = false;
                if (thumbsPopup != null)
                {
                    thumbsPopup.Dispatcher.Invoke(() =>
                    {
                        isThumbOpen = thumbsPopup.IsOpen;
                    }
                    );
                }
                return isThumbOpen;
            }
        }

        public IPageCanvas PageCanvas
        {
            get
            {
                // Pre and Next route through this property, so assigning a page canvas redirects
                // navigation away from boardCanvas.
                if (this.pageCanvas == null)
                    return boardCanvas;
                return this.pageCanvas;
            }
            set
            {
                // The setter also hands the same canvas to pageList so the thumbnail list and page
                // navigation act on one canvas.
                this.pageCanvas = value;
                this.pageList.PageCanvas = value;
            }
        }
        #endregion

        #region 构造方法
        public WhiteBoardControl()
        {
            // The DataContextChanged subscription here is what later fills boardCanvas; a control
            // created without a canvas has boardCanvas null until DataContext is set.
            InitializeComponent();
            this.DataContextChanged += WhiteBoardControl_DataContextChanged;
            this.Loaded += WhiteBoardControl_Loaded;
            this.IsVisibleChanged += WhiteBoardControl_IsVisibleChanged;
            Tools_GeometryTools.ReturnClickEvent += Tools_GeometryTools_ReturnButtonClick;
        }

        public WhiteBoardControl(WhiteBoardCanvas whiteBoard) : this()
        {
            // Setting DataContext after the parameterless constructor has subscribed makes
            // WhiteBoardControl_DataContextChanged run and wire the canvas.
            this.DataContext = whiteBoard;
        }
        #endregion

        #region 公开方法
        public void Init(WhiteBoardCanvas whiteBoard = null)
        {
            // One-time guard: a second call before UnInit returns without resetting the
            // DataContext or creating another timer.
            if (this.isInit) return;
            isInit = true;

            this.DataContext = whiteBoard;
            // The callback is handed to BasicUtil.SetTimers with 3000 and true; it does its work
            // only while isInit is set and marshals to the UI thread with Dispatcher.Invoke before
            // reading checkTimes or touching the timer.
            this.showUpdateTipTimer = BasicUtil.SetTimers(() =>
            {
                if (this.isInit)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        // checkTimes starts at -1 and CheckVersion adds 10 once a check reaches a
                        // definite answer, so normally one successful check ends the polling on
                        // the next tick; an empty NewVersion only adds 1 per tick, giving up to
                        // eleven attempts (from -1 up to 9) before the stop branch runs.
                        if (this.checkTimes < 10)
                        {
                            CheckVersion();
                        }
                        else
                        {
                            log.Info("showUpdateTipTimer: checkTimes > 10 ,Stop and set null");
                            if (showUpdateTipTimer != null)
                            {
                                // Once stopped and nulled, later version checks happen only
                                // through WhiteBoardControl_IsVisibleChanged.
                                showUpdateTipTimer.Stop();
                                showUpdateTipTimer = null;
                            }
                        }
                    });
                }
            }, 3000, true);
        }

        public void UnInit()
        {
            if (!this.isInit) return;
            // Only clears the flag; the timer callback then skips its work, and Init can run
            // again.
            isInit = false;
        }

        public void CanAddPage(bool flag)
        {
            // Keeps the add-page button, the page model's CanAddPage and the separator line in
            // step, so all three appear or disappear together.
            addPage.Visibility = flag ? Visibility.Visible : Visibility.Collapsed;
            pageList.pagesModel.CanAddPage = flag;
            pageSplitLine.Visibility = flag ? Visibility.Visible : Visibility.Collapsed;
        }

        public void SetThums(string fileName, int index = -1)
        {
            // An index out of range, including the default -1, is logged and replaced by the
            // current SlideIndex; e.g. with 5 pages and index 7 the thumbnail path is written to
            // the current slide instead.
            if (index < 0 || index >= boardCanvas.CurFile.SlidePages.Count)
            {
                LogUtil.Log.Fatal("WhiteBoardControl SetThums index: " + index + ";  fileName: " + fileName + ";  boardCanvas.CurFile.SlidePages.Count: " + boardCanvas.CurFile.SlidePages.Count + ";  boardCanvas.SlideIndex: " + boardCanvas.SlideIndex);
                index = boardCanvas.SlideIndex;
            }
            boardCanvas.CurFile.SlidePages[index].SnapThumbsFilePath = fileName;
        }

        public void HidePageList(bool isHide)
        {
            // Hiding swaps the page list for the canvas loading indicator; Hidden keeps the list's
            // layout space, while the indicator is Collapsed again when the list returns.
            if (isHide)
            {
                pageList.pagesModel.ListViewVisibility = Visibility.Hidden;
                boardCanvas.LoadingVisibility = Visibility.Visible;
            }
            else
            {
                pageList.pagesModel.ListViewVisibility = Visibility.Visible;
                boardCanvas.LoadingVisibility = Visibility.Collapsed;
            }
        }

        public void AddExtTool(UIElement content, bool overry = false)
        {
            // With overry true existing extra tools are removed first, so the new content replaces
            // them instead of being appended.
            if (overry) this.extTools.Children.Clear();
            this.extTools.Children.Add(content);
        }

        public void SetUserBinding(Binding binding)
        {
            // Binds the user header's own DataContext, leaving this control's DataContext (the
            // canvas) untouched.
            userHead.SetBinding(DataContextProperty, binding);
        }

        public void SetCanShowDesktop(bool flag = true)
        {
            this.userHead.btnDesktop.IsEnabled = flag;
        }

        public virtual void Pre()
        {
            // PPT后台模式下，WhiteBoardControl里面的WhiteBoardPPTCanvas的Pre()和Next()是空实现，WhiteBoardCanvas的Pre和Next才是PPT的上下页实现。
            // 但按钮的PPT下一页按钮的点击事件绑定的执行逻辑仍然是WhiteBoardPPTCanvas的Pre或Next，而实际应当执行WhiteBoardCanvas的Pre或Next来实现上下页。
            // 这里为了不影响现有逻辑的前提下，尽量改动最少的同时解决后台模式下上下页不生效的问题，在WhiteBoardControl的Pre和Next实现处，
            // 对应暂时先解除绑定，最后调用PageCanvas.pre和next，设定500毫秒后重新绑定
            if (boardCanvas.inkControl.AppType != AppTypeEnum.InkBackground)
            {
                // While the handlers are detached, clicks on either page button do nothing; Pre
                // itself still runs, so keyboard or code callers are unaffected. The detach
                // happens only outside InkBackground mode.
                prePage.Click -= BtnPrePage;
                nextPage.Click -= BtnNextPage;
                // ContinueWith runs on a thread-pool thread, so re-attaching the handlers is
                // posted back to the UI dispatcher with BeginInvoke.
                Task.Delay(500).ContinueWith(t => { Application.Current.Dispatcher.BeginInvoke((Action)(() => { prePage.Click += BtnPrePage; nextPage.Click += BtnNextPage; })); });
            }
            // Goes to pageCanvas when one was assigned, otherwise to boardCanvas, as resolved by
            // the PageCanvas property.
            PageCanvas.Pre();
        }

        public virtual void Next()
        {
            // PPT后台模式下，WhiteBoardControl里面的WhiteBoardPPTCanvas的Pre()和Next()是空实现，WhiteBoardCanvas的Pre和Next才是PPT的上下页实现。
            // 但按钮的PPT下一页按钮的点击事件绑定的执行逻辑仍然是WhiteBoardPPTCanvas的Pre或Next，而实际应当执行WhiteBoardCanvas的Pre或Next来实现上下页。
            // 这里为了不影响现有逻辑的前提下，尽量改动最少的同时解决后台模式下上下页不生效的问题，在WhiteBoardControl的Pre和Next实现处，
            // 对应暂时先解除绑定，最后调用PageCanvas.pre和next，设定500毫秒后重新绑定
            if (boardCanvas.inkControl.AppType != AppTypeEnum.InkBackground)
            {
                // Same 500 ms detach of both page buttons as in Pre, so a click on either button
                // is ignored during that window after a Next.
                prePage.Click -= BtnPrePage;
                nextPage.Click -= BtnNextPage;
                Task.Delay(500).ContinueWith(t => { Application.Current.Dispatcher.BeginInvoke((Action)(() => { prePage.Click += BtnPrePage; nextPage.Click += BtnNextPage; })); });
            }
            // Navigation target is resolved the same way as in Pre through the PageCanvas
            // property.
            PageCanvas.Next();
        }

        public void HideGesturePopup()
        {
            // Uses Hidden rather than Collapsed; StoryPopupOpen makes the guide Visible again when
            // its popup opens.
            if (GridPenGuesture.IsVisible)
                GridPenGuesture.Visibility = Visibility.Hidden;
        }

        public void CheckVersion()
        {
            // The whole check is posted asynchronously, so checkTimes changes only after the
            // posted delegate runs on the UI thread, not when CheckVersion returns.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                // While the tip is already visible the count is not advanced, so the timer keeps
                // ticking without stopping.
                if (gridUpdateTip.IsVisible) return;
                ++checkTimes;
                GlobalConfig.InitConfig();
                // On a non-screen configuration the count jumps by 10, which makes the next timer
                // tick stop the timer without showing anything.
                if (GlobalConfig.IsScreen != true)
                {
                    checkTimes += 10;
                    return;
                }
                // No known new version: the tip is hidden and, unlike the other branches, no extra
                // 10 is added, so the next tick retries.
                if (string.IsNullOrEmpty(Constants.NewVersion))
                {
                    gridUpdateTip.Visibility = Visibility.Collapsed;
                    log.Info($"WhiteBoardControl CheckVersion times {checkTimes} and string.IsNullOrEmpty(Constants.NewVersion) = true");
                    return;
                }

                var tempNewVersion = Constants.NewVersion ?? "";
                // The tip shows only when the available version differs from the one the user
                // chose to ignore and the closed-tip flag is not set; e.g. IgnoreVersion equal to
                // NewVersion takes the else branch and hides it.
                if (GlobalConfig.IgnoreVersion != tempNewVersion)
                {
                    //临时屏蔽更新弹窗
                    if (GlobalConfig.HadCloseShowTip)
                    {
                        log.Info("WhiteBoardControl CheckVersion HadCloseShowTip = true ,Return ");
                        gridUpdateTip.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        log.Info($"WhiteBoardControl CheckVersion times {checkTimes} and GlobalConfig.IgnoreVersion = {GlobalConfig.IgnoreVersion} ,Constants.NewVersion = {tempNewVersion} ");
                        gridUpdateTip.Visibility = Visibility.Visible;
                    }


                }
                else
                {
                    log.Info($"WhiteBoardControl CheckVersion times {checkTimes} and GlobalConfig.IgnoreVersion = {GlobalConfig.IgnoreVersion} ,Constants.NewVersion = {tempNewVersion} ");
                    gridUpdateTip.Visibility = Visibility.Collapsed;
                }
                // Reached after any definite decision above; pushing the count to at least 10 ends
                // timer polling, leaving later checks to the visibility handler.
                checkTimes += 10;
            }));
        }

        private void UpdateVersionClick(object sender, RoutedEventArgs e)
        {
            // The owning window's handle is passed as an int to the named-pipe interface, which is
            // asked to show the update window at the control-panel location; the tip is then
            // hidden locally.
            var hwnd = WindowUtil.GetWindowHandle(Window.GetWindow(this));
            NamedPipe.PipeInterfaces.Instances().ShowUpdateWindow(null, UpdateWindowStartLocation.ControlPanel, (int)hwnd);
            gridUpdateTip.Visibility = Visibility.Collapsed;
        }

        private void TipCloseClick(object sender, RoutedEventArgs e)
        {
            // Stores the current new version as ignored, so CheckVersion keeps the tip hidden
            // until a different version appears.
            GlobalConfig.UpdateConfig("IgnoreVersion", Constants.NewVersion);
            gridUpdateTip.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 显示popup组件气泡
        /// </summary>
        public void ShowPopAtom(IAtom atom)
        {
            // Maps the element bounds into this control: first through the element's ScaleMatrix,
            // then the page transform, then TranslatePoint from the canvas. The popup is centred
            // horizontally under the element; e.g. bounds x=100, width 200 and popup width 120
            // give X = 100 + (200-120)*0.5 = 140.
            if (atom == null) return;

            var atomBounds = atom.Bound;
            var scaleMatrix = new MatrixTransform(atom.ScaleMatrix);
            atomBounds = scaleMatrix.TransformBounds(atomBounds);
            atomBounds = boardCanvas.CurPage.PagePara.Transform.TransformBounds(atomBounds);

            // Vertically the popup sits at the bottom edge plus its own height minus 18, so the
            // value depends on gridPopupText's current ActualHeight; PopAtomSizeChanged recalls
            // this method when that size changes.
            var point = boardCanvas.TranslatePoint(atomBounds.Location, this) + new Vector((atomBounds.Width - gridPopupText.ActualWidth) * 0.5, atomBounds.Height + (gridPopupText.ActualHeight - 18));
            popAtom.HorizontalOffset = point.X;
            int offset = 0;
            // Plain-geometry cards other than the pen type get 42 extra pixels of vertical offset.
            if (boardCanvas.SelectAtom is BasePlainGeometryCard pc && pc.Type != PlainGeometryType.Pen) offset = 42;

            this.popAtom.VerticalOffset = point.Y + offset;
            // With no placement target and Relative mode, the offsets computed above in this
            // control's coordinates are applied directly.
            this.popAtom.PlacementTarget = null;
            this.popAtom.Placement = PlacementMode.Relative;

            this.UpdatePopupPosition();
        }

        public void UpdatePopupPosition()
        {
            // Clamping applies only while the popup is open, so positions set while closed are
            // adjusted on a later call.
            if (this.popAtom.IsOpen)
            {
                if (this.popAtom.HorizontalOffset < 0)
                {
                    this.popAtom.HorizontalOffset = 0;
                }
                // Keeps the right edge inside the control; e.g. ActualWidth 1000, popup width 300
                // and offset 800 becomes 700. The top edge is not clamped, only the left, right
                // and bottom.
                if (this.popAtom.HorizontalOffset + this.gridPopupText.ActualWidth > this.ActualWidth)
                {
                    this.popAtom.HorizontalOffset = this.ActualWidth - this.gridPopupText.ActualWidth;
                }
                if (this.popAtom.VerticalOffset > this.ActualHeight)
                {
                    this.popAtom.VerticalOffset = this.ActualHeight;
                }
            }
        }
        #endregion

        #region 私有事件
        private void SetForeground(Control control, string resourceName)
        {
            if (control == null) return;

            control.Foreground = this.TryFindResource(resourceName) as SolidColorBrush;
        }

        private void SetBackground(Control control, string resourceName)
        {
            if (control == null) return;

            control.Background = this.TryFindResource(resourceName) as SolidColorBrush;
        }
        #endregion

        #region 对外事件

        /// <summary>
        /// Backing delegate for ControlToolHide, raised from BtnHideClick after each toolbar hide
        /// or show toggle.
        /// </summary>
        private event EventHandler controlToolHide;

        public event EventHandler ControlToolHide
        {
            add
            {
                controlToolHide += value;
            }
            remove
            {
                controlToolHide -= value;
            }
        }
        #endregion


        #region 重载
        private void WhiteBoardControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Subscribes on the hosting Window, so every mouse press anywhere in the window
                // reaches WhiteBoardControl_PreviewMouseDown before its target.
                Window.GetWindow(this).PreviewMouseDown += new MouseButtonEventHandler(WhiteBoardControl_PreviewMouseDown);
                Window.GetWindow(this).Deactivated += WhiteBoardControl_Deactivated;
                Window.GetWindow(this).Activated += WhiteBoardControl_Activated;
                // The thumbnail content is built only when thumbsThums has none yet, so later
                // Loaded events reuse the existing grid and page list.
                if (thumbsThums.Content == null)
                {
                    //显示的页面比例规则1920：1080， 长宽比固定
                    pageList.Width = 918;
                    // Fixed list size; the separator margin top of 65-16 places it 49 pixels from
                    // the top of the grid.
                    pageList.Height = 538;
                    pageSplitLine.Height = 1;
                    pageSplitLine.Margin = new Thickness(0.5, 65 - 16, 0.5, 0);
                    pageSplitLine.VerticalAlignment = VerticalAlignment.Top;
                    pageSplitLine.Fill = this.TryFindResource("Brushes.Border.04") as SolidColorBrush;

                    // The list is pointed at the canvas's current file before being placed in the
                    // popup content.
                    pageList.SetFile(boardCanvas.CurFile);
                    pageList.listFiles.Margin = new Thickness(12, 17, 5, 0);
                    this.contentGrid.Children.Add(this.pageList);
                    this.contentGrid.Children.Add(this.pageSplitLine);
                    thumbsThums.Content = this.contentGrid;
                }

                if (Constants.IsPPT)
                {
                    // In PPT mode both the insert-shape button and its popup are collapsed.
                    insertShape.Visibility = PART_Popup.Visibility = Visibility.Collapsed;
                }

                boardCanvas.SlideIndex = boardCanvas.SlideIndex;
                boardCanvas.SlidesCount = boardCanvas.SlidesCount;
                LogUtil.Log.Info("WhiteBoardControl Loaded Success");
            }
            catch (Exception ee)
            {
                // Any failure during loading is only written to the console, so a missing canvas
                // here leaves the remaining setup steps skipped without surfacing an error.
                Console.WriteLine(ee);
            }
        }

        void WhiteBoardControl_Activated(object sender, EventArgs e)
        {
            // Configuration is reloaded on every window activation.
            RealGlobalConfig.InitConfig();
        }

        private void WhiteBoardControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Runs only when the control becomes visible; hiding it does nothing.
                if ((bool)e.NewValue) {
                    if (this.boardCanvas != null)
                    {
                        this.boardCanvas.IsShowSixiansangeEditTipShown = false;
                    }
                    // 1、首页弹出系统通知：伏久不见回来直接触发检查一次线上版本更新消息即可
                    if (this.checkTimes >= 10)
                    {
                        CheckVersion();
                    }

                    // 2. 用户登录状态变化的时候归一化参数
                    RealGlobalConfig.InitConfig();
                }
            }
            catch (Exception ex)
            {
                log.Error("WhiteBoardControl_IsVisibleChanged", ex);
            }
        }
        #endregion

        #region 事件
        public void WhiteBoardControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {

            // Resource-window cleanup runs before any popup or selection handling for every press
            // in the window.
            UserLeftPanel.OnBeforeCloseAndCloseMyResourceWindow();

            log.Debug("WhiteBoardControl_PreviewMouseDown:" + Mouse.Captured);
            Point curPoint = e.GetPosition(this);
            // Positions are taken relative to this control, matching the coordinates
            // FindPopupAndClose and the lasso tool receive.
            PreviewDown(e, curPoint);
        }

        void PreviewDown(System.Windows.Input.InputEventArgs e, Point curPoint)
        {
            // A press on or inside a CheckBox skips the popup sweep, so popups tied to toggle
            // buttons are left as they are by that press.
            var result = TreeHelper.TryFindParent<CheckBox>(e.OriginalSource as DependencyObject);
            if (result == null)
            {
                FindPopupAndClose(this, curPoint);
            }
            //检查curentPop是否依然打开，如果打开，则如果是弹出菜单，则直接略过
            //如果curentPop依然打开，则关闭（如果一个新菜单打开，curentPop关闭时会把将curentPop置为空）
            Popup subPopup = ControlsTool.FindVisualParent<Popup>(e.OriginalSource as Visual, false);
            // CustomPopup instances are left to the sweep above; other kinds of popup stored in
            // curentPop are closed here unless the press landed inside a popup.
            if (curentPop != null && !(curentPop is CustomPopup))
            {
                if (subPopup != null)
                    return;
                else
                    curentPop.IsOpen = false;
            }

            var atomVisual = e.OriginalSource as Visual;
            WhiteBoardCanvas whiteBoardCanvas;
            // The original source may be a 2D Visual or a Visual3D from 3D geometry content; other
            // sources leave whiteBoardCanvas null.
            if (atomVisual != null)
                whiteBoardCanvas = ControlsTool.FindVisualParent<WhiteBoardCanvas>(atomVisual, true);
            else
            {
                var visual3D = e.OriginalSource as Visual3D;
                if (visual3D != null)
                    whiteBoardCanvas = ControlsTool.FindVisualParent<WhiteBoardCanvas>(visual3D, true);
                else
                    whiteBoardCanvas = null;
            }

            // A press outside the canvas and outside any popup clears the selection.
            if (whiteBoardCanvas == null && subPopup == null)
            {
                boardCanvas.CleanSelect();
            }
            LassoControl curLasso;
            // Same 2D/3D ancestor search as above, this time for a LassoControl around the pressed
            // element.
            var atomVisual2 = e.OriginalSource as Visual;
            if (atomVisual2 != null)
                curLasso = ControlsTool.FindVisualParent<LassoControl>(atomVisual2, true);
            else
            {
                var visual3D = e.OriginalSource as Visual3D;
                if (visual3D != null)
                    curLasso = ControlsTool.FindVisualParent<LassoControl>(visual3D, true);
                else
                    curLasso = null;
            }
            // With a kept lasso the lasso tool gets the press first; if it consumes it, Handled
            // stops the preview event from reaching the press target.
            if (boardCanvas.CurrentLassoTool.IsKeep)
            {
                if (boardCanvas.CurrentLassoTool?.MouseDown(curPoint, true) ?? false)
                {
                    e.Handled = true;
                    return;
                }
            }
            else if (boardCanvas.IsLasso && curLasso is null)
            {
                if (boardCanvas.CurrentLassoTool?.IsPopupMouseOver() == false)
                {
                    boardCanvas.CurrentLassoTool?.Clear(true);
                }
                return;
            }
        }

        /// <summary>
        /// 【线索】
        /// 1、工具条popup
        /// </summary>
        /// <param name="myVisual"></param>
        /// <param name="point"></param>
        void FindPopupAndClose(Visual myVisual, Point point)
        {
            // Depth-first walk of the whole visual tree below myVisual on every window press. A
            // CustomPopup is closed only if it is open, has LostFocusClose set, and neither mouse
            // nor stylus is over it; the point argument is passed along unchanged.
            if (null == myVisual) return;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(myVisual); i++)
            {
                // 通过VisualTreeHelper查找到子元素，然后选中Popup进行循环查找,关键是此时已经不用你再定义popup这个变量了因为它已经是
                // 独立出来的一个WPF对象即CustomPopup,但这个对象是不能被通过后台直接创建的
                Visual child = VisualTreeHelper.GetChild(myVisual, i) as Visual;
                if (child != null)
                {
                    // 查找Popup子元素
                    CustomPopup popup = child as CustomPopup;
                    if (popup != null && popup.IsMouseOver == false && (popup as CustomPopup).IsStylusOver == false && popup.LostFocusClose && (popup != null) && popup.IsOpen)
                    {
                        popup.IsOpen = false;
                    }

                    FindPopupAndClose(child, point);
                }
            }
        }

        /// <summary>
        ///  退出工具栏
        /// </summary>
        public void WhiteBoardControl_Deactivated(object sender, EventArgs e)
        {
            // Losing window activation closes the tracked popup, closes the thumbs popup only when
            // it shows PhotoThums content, clears the selection and hides the element menu.
            if (curentPop != null)
            {
                curentPop.IsOpen = false;
            }
            if (thumbsPopup.IsOpen && (thumbsPopup.Child as ContentControl).Content?.GetType().Name == "PhotoThums")
            {
                thumbsPopup.IsOpen = false;
            }
            boardCanvas.CleanSelect();
            boardCanvas.ShowAtomMenu = false;
        }

        private void WhiteBoardControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any non-canvas DataContext sets boardCanvas to null, and the geometry tools receive
            // the same reference.
            boardCanvas = DataContext as WhiteBoardCanvas;
            this.Tools_GeometryTools.WhiteBoardCanvas = boardCanvas;
            if (boardCanvas != null)
            {
                // Turbo is enabled on the new canvas only when the corresponding global
                // configuration flag is set.
                if (GlobalConfig.IsZenvelin)
                {
                    boardCanvas.EnableTurbo = true;
                }
                // Subscribes on each new canvas; BoardCanvas_PropertyChanged then drives menu
                // updates for it.
                boardCanvas.PropertyChanged += new PropertyChangedEventHandler(BoardCanvas_PropertyChanged);
            }
            pageList.SetFile(boardCanvas);
        }

        private void BoardCanvas_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only MenuType and ShowAtomMenu changes are handled; other property names are
            // ignored.
            if (e.PropertyName == "MenuType")
            {
                UpdateMenu();
            }
            else if (e.PropertyName == "ShowAtomMenu")
            {
                // The element menu is shown or hidden according to the canvas's current
                // ShowAtomMenu value.
                if (boardCanvas.ShowAtomMenu)
                {
                    ShowSubMenu();
                }
                else
                {
                    HideSubMenu();
                }
            }
        }
        #endregion

        #region 工具栏事件
        /// <summary>
        /// 缩略图右边跟着箭头移动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ThumbsSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Shifts the thumbs popup left as the content width grows; e.g. content width 918 and
            // cbPages width 40 give 918-131-14-20 = 753, so HorizontalOffset becomes -753.
            double offset = thumbsThums.ActualWidth - 131 - 14 - cbPages.ActualWidth / 2;
            thumbsPopup.HorizontalOffset = -offset;
        }

        /// <summary>
        /// 添加一个空白页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void BtnAddPage(object sender, RoutedEventArgs e)
        {
            boardCanvas.AddPage(-1);
        }

        /// <summary>
        /// 下一页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void BtnNextPage(object sender, RoutedEventArgs e)
        {
            Next();
        }

        /// <summary>
        /// 前一页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void BtnPrePage(object sender, RoutedEventArgs e)
        {
            Pre();
        }

        /// <summary>
        /// 下一页、添加页禁止双击滚动播放图片列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnPage_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marking the double-click handled keeps it from bubbling to ancestor handlers.
            e.Handled = true;
        }

        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnUndoClick(object sender, RoutedEventArgs e)
        {
            // Handled is set after the undo so the click does not bubble further; gridUndo_MouseUp
            // raises this same click.
            boardCanvas.Undo(null);
            e.Handled = true;
        }

        /// <summary>
        /// 重做
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnReDoClick(object sender, RoutedEventArgs e)
        {
            // Same pattern as undo; gridRecover_MouseUp raises this click.
            boardCanvas.Redo(null);
            e.Handled = true;
        }

        private void GridPen_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Stops the press from bubbling out of the pen grid to its ancestors.
            e.Handled = true;
        }
        #endregion

        #region 点击事件
        #region 插入文本
        private void InsertText(object sender, RoutedEventArgs e)
        {
            // Activates the tool derived from the button name first, so the active tool is a
            // TxtTool only when that name maps to the text tool.
            SetToolsClick(sender, e);
            TxtTool tool = boardCanvas.ToolManager.ActiveTool as TxtTool;
            if (tool != null)
            {
                // Centres a 248x96 box in this control and converts it to canvas coordinates; e.g.
                // a 1920x1080 control gives (836, 492) before translation.
                Point curPoint = new Point((this.ActualWidth - 248) / 2, (this.ActualHeight - 96) / 2);
                curPoint = this.TranslatePoint(curPoint, boardCanvas);
                // The placement point resets to the centre when none is stored yet, the page
                // changed, or no page id was recorded.
                if (LastAddTextPoint == default(Point) ||
                     LastSlidePageId != boardCanvas.CurPage.Id ||
                     string.IsNullOrEmpty(LastSlidePageId))
                {
                    LastAddTextPoint = curPoint;
                    LastSlidePageId = boardCanvas.CurPage.Id;
                }
                else if (tool.IsAddNew)
                {
                    // Repeated inserts on the same page step down and right by 32 each time while
                    // IsAddNew holds; e.g. (836,492) becomes (868,524).
                    LastAddTextPoint = LastAddTextPoint + new Vector(32, 32);
                }
                tool.AddNewText(curPoint, LastAddTextPoint);
            }
        }
        #endregion

        /// <summary>
        /// Page id paired with LastAddTextPoint; InsertText compares it with the current page to
        /// restart placement on a new page.
        /// </summary>
        public string LastSlidePageId = string.Empty;

        #region 画笔、橡皮擦
        public void SetToolsClick(object sender, RoutedEventArgs e)
        {
            // When called with a null event (as InsertImage and Image_MouseUp do), the sender
            // itself is used as the element.
            FrameworkElement element = (e != null ? e.OriginalSource as FrameworkElement : sender as FrameworkElement);
            // Unnamed elements and the listed button names return before anything is recorded or
            // activated.
            if (element.Name == "" || element.Name == "btnGeometry" || element.Name == "btnZhiDing" || element.Name == "btnAltimeter") return;
            this.lastToolBtn = element.Name;
            // Remaining names must start with "btn" and be at least 4 characters, and several
            // feature buttons are excluded by name.
            if (element != null && element.Name != null && element.Name.Length >= 4 && element.Name.StartsWith("btn") && element.Name.ToLower() != "btnAddECDict".ToLower() && element.Name.ToLower() != "btnTimer".ToLower() && element.Name != "btnTakePhoto" && element.Name != "btnWhiteBoard")
            {
                // Replace removes every "btn" occurrence and lowercases the rest; e.g. "btnPen"
                // activates "pen" and "btnPointer" activates "pointer".
                string tootType = element.Name.Replace("btn", "").ToLower();
                boardCanvas.SetActiveTool(tootType);
            }
        }

        private void BtnShapeClick(object sender, RoutedEventArgs e)
        {
            // The shape popup is closed before the chosen shape tool is activated.
            PART_Popup.IsOpen = false;
            SetToolsClick(sender, e);
        }

        public void PopupOpen(object sender, EventArgs e)
        {
            Popup curPopup = sender as Popup;

            // The pen popup is refused while the pen settings window is open, closing it
            // immediately.
            if (curPopup.Name == "PART_PopupPen" && IsPenSettingWindowOpened)
            {
                (sender as Popup).IsOpen = false;
                return;
            }

            if (curPopup.Name == "thumbsPopup")
            {
                object content = (curPopup.Child as ContentControl).Content;
                // PhotoThums content returns here, before curentPop is recorded, so a photo
                // thumbnail popup is not tracked.
                if (content?.GetType().Name == "PhotoThums")
                {
                    return;
                }
                // When the page list is shown, a fresh thumbnail of the current page is made
                // before the list appears.
                if (content == contentGrid)
                {
                    WhiteBoardCanvas canvas = this.DataContext as WhiteBoardCanvas;
                    canvas.CreateThumbNow(canvas.CurPage);
                }
                // Opening the thumbs popup unchecks the insert-shape and insert-more toggles and
                // closes the user header popup.
                insertShape.IsChecked = false;
                insertMore.IsChecked = false;
                userHead.showHead.IsChecked = false;
                userHead.PopupHead.IsOpen = false;
            }
            if (curPopup.Name == "PART_Popup")
            {
                userHead.PopupHead.IsOpen = false;
            }
            if (curPopup.Name == "Tools_Popup")
            {
                userHead.PopupHead.IsOpen = false;
            }
            // Every popup reaching this line becomes the one PreviewDown and Deactivated will
            // close.
            curentPop = curPopup;
        }

        public void PopupClosed(object sender, EventArgs e)
        {
            LogUtil.Log.Debug("PopupClosed:" + sender);
            // Clears curentPop only when it is this popup, so a newer popup opened in between
            // stays tracked.
            if (object.Equals(curentPop, sender))
            {
                curentPop = null;
            }

            Popup popup = sender as Popup;
            if (popup == null) return;


            // The gesture guide branch needs a stored UserInfo that is a non-empty UserModel; the
            // per-user flag is read from the "oneStroke" key with the user id appended.
            if (popup.Name == "PART_PopupPenGuesture" && GridPenGuesture.Visibility == Visibility.Visible)
            {
                //记录用户已完成操作
                object value = GlobalConfig.GetParams("UserInfo");
                if (value == null) return;
                UserModel user = value as UserModel;
                if (user == null || user.IsEmpty()) return;
                object data = GlobalConfig.GetParams("oneStroke" + user.Id);
                if (data != null || !(bool)data)
                {
                    // Stops the pen animation, hides the guide and posts a RockerInit event
                    // carrying "oneStroke" on the event bus.
                    PenPoint.StopPlay();
                    GridPenGuesture.Visibility = Visibility.Hidden;
                    ModuleEventData eventData = new ModuleEventData((int)SysEventType.RockerInit, "oneStroke");
                    EventBus.GetInstance().AsycTriggerId(eventData);
                }
            }
        }

        public void ThumsPopupClosed(object sender, EventArgs e)
        {
            // Unchecks the page list's select checkbox before the shared close handling runs.
            pageList.CbSel.IsChecked = false;
            PopupClosed(sender, e);
        }

        public void BtnEraser_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        public void InsertImage(object sender, RoutedEventArgs e)
        {
            // WinForms file dialog with multi-select; cancelling does nothing.
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "图片文件|*.jpg;*.jpeg;*.gif;*.bmp;*.tif;*.tiff;*.png";
            openFileDialog.Multiselect = true;
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Switches to the pointer tool before adding every chosen file in one AddImages
                // call.
                SetToolsClick(btnPointer, null);
                boardCanvas.AddImages(false, false, openFileDialog.FileNames);
            }
        }

        private void StopSetToolClick(object sender, RoutedEventArgs e)
        {
            // Marks the routed event handled so ancestor click handlers do not also run.
            e.Handled = true;
        }

        public void PART_Checked(object sender, RoutedEventArgs e)
        {
            ToggleButton btn = sender as ToggleButton;
            // While the pen settings window is open, the pen popup toggle unchecks itself instead
            // of opening.
            if (IsPenSettingWindowOpened && btn.Name == "PART_BtnPen")
            {
                btn.IsChecked = false;
                return;
            }
            if (IsPenSettingWindowOpened && btn.Name == "btnPen")
            {
                var window = Application.Current.Windows.Cast<Window>().FirstOrDefault(w => w.GetType().Name == "PenSettingWindow") as PenSettingWindow;
                if (window == null) return;

                // Selects the window's pen-type radio whose Tag text equals the current
                // InkConstants.PenType value; e.g. type 2 checks the radio tagged "2".
                int tag = (int)InkConstants.PenType;
                foreach (var item in window.penSettingControl.StkPenType.Children.OfType<RadioButton>())
                {
                    if (item.Tag != null)
                    {
                        if (item.Tag.ToString() == "" + tag)
                        {
                            item.IsChecked = true;
                            break;
                        }
                    }
                }
                return;
            }

            // Other toggles open or close the popup stored in their Tag to match IsChecked, so
            // this handler serves both checking and unchecking.
            var popup = (sender as FrameworkElement).Tag as System.Windows.Controls.Primitives.Popup;
            if (popup != null)
            {
                Console.WriteLine("Popup:" + popup.IsOpen);
                popup.IsOpen = btn.IsChecked == true;
            }
        }
        #endregion

        #region 隐藏工具栏
        public void BtnHideClick(object sender, RoutedEventArgs e)
        {
            // A collapsed show button means the toolbar is visible, so this branch hides it;
            // otherwise the toolbar is brought back.
            if (cbShowTool.Visibility == Visibility.Collapsed)
            {
                HideToolByStoryboard();
                GernerMethod.SendDotModel(DotOperaType.OPEN_BTN_FLY_SET);
            }
            else
            {
                HideToolCheckBtnByStoryboard();
                GernerMethod.SendDotModel(DotOperaType.CLOSE_BTN_FLY_SET);
            }
            // Listeners are notified after either animation has only just started, not after it
            // finishes.
            controlToolHide?.Invoke(sender, e);
        }

        public void HideToolByStoryboard()
        {
            Storyboard storyboard1 = new Storyboard();
            storyboard1.FillBehavior = FillBehavior.Stop;
            // StkAllTool's transform is normalised to a MatrixTransform so its current matrix can
            // serve as the animation start.
            MatrixTransform mt = StkAllTool.RenderTransform as MatrixTransform;
            if (mt == null)
            {
                mt = new MatrixTransform(StkAllTool.RenderTransform.Value);
                StkAllTool.RenderTransform = mt;
            }
            Matrix oldMatrix = StkAllTool.RenderTransform.Value;
            // A default Matrix is the identity, so this is a pure 70-pixel downward translation.
            Matrix toMatrix = new Matrix()
            {
                OffsetY = 70
            };
            // The animation itself targets this control's RenderTransform matrix and runs for 120
            // ms with ease-in.
            MatrixAnimation animation = new MatrixAnimation(oldMatrix, toMatrix, TimeSpan.FromMilliseconds(120));
            CubicEase easeFuntion = new CubicEase();
            easeFuntion.EasingMode = EasingMode.EaseIn;
            animation.EasingFunction = easeFuntion;

            SplineDoubleKeyFrame frame1 = new SplineDoubleKeyFrame();
            frame1.KeyTime = KeyTime.FromPercent(1);
            frame1.Value = 70;
            KeySpline keySpline1 = new KeySpline();
            keySpline1.ControlPoint1 = new Point(0.4, 0);
            keySpline1.ControlPoint2 = new Point(1, 1);
            frame1.KeySpline = keySpline1;

            // FillBehavior.Stop reverts the animated value when it ends, so the handler writes the
            // final 70 offset directly onto each toolbar part and then slides the show button in.
            animation.Completed += (object s, EventArgs e) =>
            {
                this.cbShowTool.Visibility = Visibility.Visible;
                UnlockProperty(toMatrix, StkAllTool);
                UnlockProperty(toMatrix, userHead);
                UnlockProperty(toMatrix, gridRight);
                UnlockProperty(toMatrix, cbShowTool);
                ShowToolCheckBtnByStoryboard();
            };

            Storyboard.SetTargetProperty(animation, new PropertyPath("(UIElement.RenderTransform).(MatrixTransform.Matrix)"));
            Storyboard.SetTargetProperty(frame1, new PropertyPath("(UIElement.RenderTransform).(MatrixTransform.Matrix)"));
            Storyboard.SetTarget(animation, this);
            storyboard1.Children.Add(animation);
            storyboard1.Begin();
        }

        public void ShowToolByStoryboard()
        {
            // Jumps this control down by 70 and resets the toolbar parts to identity, so the whole
            // control can then slide up as a single piece.
            Matrix toMatrix = Matrix.Identity;
            toMatrix.OffsetY = 70;
            UnlockProperty(toMatrix, this);
            UnlockProperty(Matrix.Identity, StkAllTool);
            UnlockProperty(Matrix.Identity, gridRight);
            UnlockProperty(Matrix.Identity, userHead);

            Storyboard storyboard1 = new Storyboard();
            storyboard1.FillBehavior = FillBehavior.Stop;
            // The animation requires a MatrixTransform on this control; any other transform is
            // replaced by an equivalent one first.
            MatrixTransform mt = this.RenderTransform as MatrixTransform;
            if (mt == null)
            {
                mt = new MatrixTransform(this.RenderTransform.Value);
                this.RenderTransform = mt;
            }
            Matrix oldMatrix = this.RenderTransform.Value;
            Matrix toMatrix2 = new Matrix()
            {
                OffsetY = 0
            };
            // Slides from the current offset to zero over 280 ms with ease-out.
            MatrixAnimation animation = new MatrixAnimation(oldMatrix, toMatrix2, TimeSpan.FromSeconds(0.28));
            CubicEase ease1 = new CubicEase();
            ease1.EasingMode = EasingMode.EaseOut;
            animation.EasingFunction = ease1;
            SplineDoubleKeyFrame frame1 = new SplineDoubleKeyFrame();
            frame1.KeyTime = KeyTime.FromPercent(1);
            frame1.Value = 70;
            KeySpline keySpline1 = new KeySpline();
            keySpline1.ControlPoint1 = new Point(0, 0);
            keySpline1.ControlPoint2 = new Point(.2, 1);
            frame1.KeySpline = keySpline1;

            // After the slide the show button is collapsed and identity is pinned, since the Stop
            // fill would otherwise drop the animated value.
            animation.Completed += (object s, EventArgs e) =>
            {
                this.cbShowTool.Visibility = Visibility.Collapsed;
                UnlockProperty(Matrix.Identity, this);
            };

            Storyboard.SetTarget(animation, this);
            Storyboard.SetTargetProperty(animation, new PropertyPath("(UIElement.RenderTransform).(MatrixTransform.Matrix)"));
            Storyboard.SetTargetProperty(frame1, new PropertyPath("(UIElement.RenderTransform).(MatrixTransform.Matrix)"));
            storyboard1.Children.Add(animation);
            storyboard1.Begin();
        }

        public void ShowToolCheckBtnByStoryboard()
        {
            Matrix toMatrix = default(Matrix);
            // The show button slides from 68 pixels below up to 0 over 280 ms.
            toMatrix.OffsetY = 68;

            Storyboard storyboard1 = new Storyboard();
            storyboard1.FillBehavior = FillBehavior.Stop;
            Matrix oldMatrix = toMatrix;
            Matrix toMatrix2 = default(Matrix);
            toMatrix2.OffsetY = 0;
            MatrixAnimation animation = new MatrixAnimation(oldMatrix, toMatrix2, TimeSpan.FromSeconds(0.28));
            CubicEase ease1 = new CubicEase();
            ease1.EasingMode = EasingMode.EaseOut;
            animation.EasingFunction = ease1;
            SplineDoubleKeyFrame frame1 = new SplineDoubleKeyFrame();
            frame1.KeyTime = KeyTime.FromPercent(1);
            frame1.Value = 68;
            KeySpline keySpline1 = new KeySpline();
            keySpline1.ControlPoint1 = new Point(0, 0);
            keySpline1.ControlPoint2 = new Point(.2, 1);
            frame1.KeySpline = keySpline1;

            // Pins offset 0 once finished, because the Stop fill discards the animated value.
            animation.Completed += (object s, EventArgs e) =>
            {
                UnlockProperty(toMatrix2, cbShowTool);
            };

            // Targets cbShowTool's matrix; in the hide flow UnlockProperty has just given
            // cbShowTool a MatrixTransform before this runs.
            Storyboard.SetTarget(animation, cbShowTool);
            Storyboard.SetTargetProperty(animation, new PropertyPath("(UIElement.RenderTransform).(MatrixTransform.Matrix)"));
            Storyboard.SetTargetProperty(frame1, new PropertyPath("(UIElement.RenderTransform).(MatrixTransform.Matrix)"));
            storyboard1.Children.Add(animation);
            storyboard1.Begin();
        }

        public void HideToolCheckBtnByStoryboard()
        {
            // Reverse of the show-button slide: 0 down to 68 over 120 ms with ease-in.
            Matrix oldMatrix = new Matrix()
            {
                OffsetY = 0
            };

            Storyboard storyboard1 = new Storyboard();
            storyboard1.FillBehavior = FillBehavior.Stop;
            Matrix toMatrix = new Matrix()
            {
                OffsetY = 68
            };
            MatrixAnimation animation = new MatrixAnimation(oldMatrix, toMatrix, TimeSpan.FromSeconds(0.12));
            CubicEase ease1 = new CubicEase();
            ease1.EasingMode = EasingMode.EaseIn;
            animation.EasingFunction = ease1;
            SplineDoubleKeyFrame frame1 = new SplineDoubleKeyFrame();
            frame1.KeyTime = KeyTime.FromPercent(1);
            frame1.Value = 68;
            KeySpline keySpline1 = new KeySpline();
            keySpline1.ControlPoint1 = new Point(0, 0);
            keySpline1.ControlPoint2 = new Point(.2, 1);
            frame1.KeySpline = keySpline1;

            // Pins the button at 68, then raises the toolbar, so showing runs as a chain of button
            // out, then toolbar up.
            animation.Completed += (object s, EventArgs e) =>
            {
                UnlockProperty(toMatrix, cbShowTool);
                ShowToolByStoryboard();
            };

            Storyboard.SetTarget(animation, cbShowTool);
            Storyboard.SetTargetProperty(animation, new PropertyPath("(UIElement.RenderTransform).(MatrixTransform.Matrix)"));
            Storyboard.SetTargetProperty(frame1, new PropertyPath("(UIElement.RenderTransform).(MatrixTransform.Matrix)"));
            storyboard1.Children.Add(animation);

            storyboard1.Begin();
        }

        public void UnlockProperty(Matrix toMatrix, FrameworkElement element)
        {
            // Only the offsets of toMatrix are copied; scale and rotation already on the element's
            // matrix are kept.
            if (element == null) return;
            SetLocation(toMatrix.OffsetX, toMatrix.OffsetY, element);
        }

        void SetLocation(Double x, Double y, FrameworkElement element)
        {
            // Any non-matrix transform is first converted to an equivalent MatrixTransform to read
            // its matrix.
            var matrixTransform = element.RenderTransform as MatrixTransform;
            if (matrixTransform == null)
            {
                matrixTransform = new MatrixTransform(element.RenderTransform.Value);
                element.RenderTransform = matrixTransform;
            }
            Matrix m = matrixTransform.Matrix;
            m.OffsetX = x;
            m.OffsetY = y;
            // A new MatrixTransform instance is assigned instead of editing the current one, so no
            // transform object is modified in place.
            element.RenderTransform = new MatrixTransform(m);
        }
        #endregion

        #region 橡皮擦喜好设置

        private void BtnEraser_Checked(object sender, RoutedEventArgs e)
        {
            // With the pen settings window open and the control loaded, checking the eraser
            // unchecks every pen-type radio in that window.
            if (IsPenSettingWindowOpened)
            {
                if (!this.IsLoaded) return;
                var window = Application.Current.Windows.Cast<Window>().FirstOrDefault(w => w.GetType().Name == "PenSettingWindow") as PenSettingWindow;
                if (window == null) return;
                foreach (var item in window.penSettingControl.StkPenType.Children.OfType<RadioButton>())
                {
                    item.IsChecked = false;
                }
            }
        }
        #endregion
        #region 图形工具

        private void BtnGeometry_Click(object sender, RoutedEventArgs e)
        {
            //切换tools列表和图形列表
            Tools_Tools.Visibility = Visibility.Collapsed;
            // Replaces the main tool list with the geometry list; BtnReturnClick and
            // Tools_GeometryTools_ReturnButtonClick switch back.
            Tools_GeometryTools.Visibility = Visibility.Visible;
        }

        private void BtnReturnClick(object sender, RoutedEventArgs e)
        {
            //切换tools列表和图形列表
            Tools_GeometryTools.Visibility = Visibility.Collapsed;
            Tools_Tools.Visibility = Visibility.Visible;
        }

        private void ToolsPopupClosed(object sender, EventArgs e)
        {
            // When the popup closes while insertMore is pressed, the current list is kept;
            // otherwise the main list is restored for next time.
            if (this.insertMore.IsPressed) return;
            BtnReturnClick(null, null);
        }

        public void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Capturing the mouse keeps moves and the release arriving at the image even when
                // the pointer leaves it.
                img.CaptureMouse();
                eraserPt = e.GetPosition(eraserMove);
            }
        }

        public void Image_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (this.eraserPt == null) return;
                Point point = e.GetPosition(eraserMove);
                // The left margin follows the drag distance clamped to 19..133; e.g. pressed at 30
                // and moved to 150 gives 120, moved to 200 gives 170, clamped to 133.
                double pointLeft = point.X - eraserPt.Value.X;
                pointLeft = Math.Max(19, pointLeft);
                pointLeft = Math.Min(133, pointLeft);
                img.Margin = new Thickness(pointLeft, 0, 0, 0);
            }
        }

        public void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (img.IsMouseCaptured) { img.ReleaseMouseCapture(); }

            // Dragging past 120 counts as a completed slide: turbo ink and pen strokes are
            // cleared, the popup closes, the slider resets and the pen tool is reactivated.
            if (img.Margin.Left > 120)
            {
                boardCanvas.ClearTurbo();
                popEraserMove.IsOpen = false;
                img.Margin = new Thickness(19, 0, 0, 0);
                boardCanvas.CleanPen(false);
                this.SetToolsClick(btnPen, null);
            }
            else
            {
                // A shorter drag animates back to 19 over 300 ms; FillBehavior.Stop removes the
                // animation, so Completed writes the final margin locally.
                ThicknessAnimation da = new ThicknessAnimation()
                {
                    To = new Thickness(19, 0, 0, 0),
                    Duration = TimeSpan.FromMilliseconds(300),
                    FillBehavior = FillBehavior.Stop
                };
                da.Completed += (object a, EventArgs b) =>
                {
                    img.Margin = new Thickness(19, 0, 0, 0);
                };
                img.BeginAnimation(FrameworkElement.MarginProperty, da);
            }
            eraserPt = null;
        }
        #endregion

        #region 文本工具设置
        public void ToggleButton_ColorChecked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = e.Source as RadioButton;
            if (null != rb)
            {
                //判断选中的文本
                IAtom atom = boardCanvas.SelectAtom;
                // Changes only with a selected element and a colour whose string form differs, so
                // re-checking the same colour records no update; the change is recorded through
                // OperaAtom as an update before redrawing.
                if (atom != null && boardCanvas.TextColor.ToString() != rb.Background.ToString())
                {
                    boardCanvas.TextColor = rb.Background;
                    boardCanvas.OperaAtom(atom, ActionType.update);
                    atom.InvalidateVisual();
                }
            }
        }
        #endregion

        #region 气泡组件
        public void AtomPopupOpen(object sender, EventArgs e)
        {
            LogUtil.Log.Debug("AtomPopupOpen");
            // Positions the popup over the current selection, then raises a TextColor change so
            // bound colour controls refresh.
            ShowPopAtom(boardCanvas.SelectAtom);
            boardCanvas.SetPropretyChanged(boardCanvas, nameof(boardCanvas.TextColor));
        }

        public void PopAtomSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Positioning depends on the popup's ActualWidth and ActualHeight, so every size
            // change re-centres it.
            ShowPopAtom(boardCanvas.SelectAtom);
        }

        private void TextColorClick(object sender, RoutedEventArgs e)
        {
            rbText.IsChecked = false;
        }

        private void PopTextColor_PopupOpen(object sender, EventArgs e)
        {
            Console.WriteLine(BasicUtil.GetCurTime(null) + ": PopTextColor_PopupOpen");
            Atom textAtom = boardCanvas.SelectAtom as Atom;
            // The TextColor notification is raised only when the selection is a text shape;
            // registration and placement flipping run for every open.
            if (textAtom != null && textAtom.Shape is Com.Zenvelin.MateFiles.Texts.Text)
            {
                boardCanvas.SetPropretyChanged(boardCanvas, nameof(boardCanvas.TextColor));
            }
            this.PopupOpen(sender, e);
            this.PopStyleChange_PopupOpened(sender, e);
        }


        private void PopGeometry_PopupOpened(object sender, EventArgs e)
        {
            this.PopupOpen(sender, e);
            this.PopStyleChange_PopupOpened(sender, e);
        }

        private void PopGeometryColor_PopupOpened(object sender, EventArgs e)
        {
            // Registered as curentPop first, then placed; the adorner is shown by default and
            // hidden only in the low-on-screen case below.
            this.PopupOpen(sender, e);
            Popup popup = sender as Popup;
            if (popup != null)
            {
                var child = popup.Child as ContentControl;
                if (child != null)
                {
                    ControlsHelper.SetShowAdor(child, true);

                    DependencyObject popBg;
                    if (child.TryFindPopupRoot(out popBg))
                    {
                        double popHeight = (popBg as FrameworkElement).ActualHeight;
                        //屏幕的绝对高度
                        double screenHeight = SystemParameters.PrimaryScreenHeight;

                        //1、获取Popup的高度
                        LRect winRect;
                        // GetWindowRect gives screen rectangles of this popup's window and the
                        // element popup's window, used to measure free space below.
                        NativeMethods.GetWindowRect(((HwndSource)PresentationSource.FromVisual((Visual)child)).Handle, out winRect);
                        LRect winRect2;

                        NativeMethods.GetWindowRect(((HwndSource)PresentationSource.FromVisual(popAtom.Child)).Handle, out winRect2);
                        //2、计算下半部分还不满5 + 图形按钮高度 + Popup的高度 
                        int popupHeight = winRect.Bottom - winRect.Top;
                        // Fits below when element popup bottom + 5 + this popup's height stays
                        // within the screen; e.g. bottom 700 and height 300 give 1005, below a
                        // 1080 screen, so it opens under rb3DFill.
                        float bottomPos = winRect2.Bottom + 5 + popupHeight;
                        if (bottomPos < DpiUtil.ScreenSize.Height)
                        {
                            popGeometryColor.PlacementTarget = rb3DFill;
                            popGeometryColor.HorizontalOffset = -114;
                            popGeometryColor.VerticalOffset = 5;
                            popGeometryColor.Placement = PlacementMode.Bottom;
                            return;
                        }

                        //3、处理图元在屏幕下半部分的时候情况
                        float itemBottom = (winRect2.Bottom + winRect2.Top) / 2; //取中间(图形上部分显示器去掉)
                        // Uses the vertical midpoint of the element popup; when that midpoint lies
                        // lower than screen height minus popup height, the adorner is hidden.
                        if (itemBottom > (DpiUtil.ScreenSize.Height - popupHeight))
                        {
                            ControlsHelper.SetShowAdor(child, false);
                        }

                        popGeometryColor.PlacementTarget = null;
                        popGeometryColor.Placement = PlacementMode.Relative;
                        bool isNotFullScreen = false;
                        // The flag is set when MenuType with the IsFullScreen bit cleared compares
                        // below IsFullScreen; any remaining higher flag leaves the horizontal
                        // offset at 0.
                        if ((this.boardCanvas.MenuType & ~(Enums.MenuType.IsFullScreen)) < Enums.MenuType.IsFullScreen)
                        {
                            isNotFullScreen = true;
                        }
                        popGeometryColor.HorizontalOffset = isNotFullScreen ? -116 : 0;
                        // Pins the popup against the bottom: primary screen height
                        // (device-independent units) minus the height of the popup's root.
                        popGeometryColor.VerticalOffset = screenHeight - popHeight;
                    }
                }
            }
        }

        private void PopStyleChange_PopupOpened(object sender, EventArgs e)
        {
            Popup popup = sender as Popup;
            if (popup != null)
            {
                var child = popup.Child as ContentControl;
                // Only popups whose child carries a FrameworkElement in Tag are repositioned.
                if (child != null && child.Tag is FrameworkElement)
                {
                    LRect winRect;
                    NativeMethods.GetWindowRect(((HwndSource)PresentationSource.FromVisual((Visual)popup.Child)).Handle, out winRect);
                    LRect winRect2;

                    NativeMethods.GetWindowRect(((HwndSource)PresentationSource.FromVisual(popAtom.Child)).Handle, out winRect2);
                    log.Debug("Calculator Popup Location==> RECT1:" + winRect.Top + " ***** RECT2:" + winRect2.Top + " ***** VerticalOffset:" + popAtom.VerticalOffset);

                    // When the element popup's top lies below this popup's top, the popup flips
                    // above its target with a 5-pixel gap and switches to the bottom style.
                    if (winRect2.Top > winRect.Top)
                    {
                        popup.VerticalOffset = -5;
                        popup.Placement = PlacementMode.Top;
                        child.Style = PopupBottomStyle;
                    }
                }
            }
        }

        private void PopStyleChange_PopupClosed(object sender, EventArgs e)
        {
            Popup popup = sender as Popup;
            // Reverses the flip from PopStyleChange_PopupOpened for popups not already at Bottom,
            // so each opening starts from the below placement again.
            if (popup != null && popup.Placement != PlacementMode.Bottom)
            {
                var child = popup.Child as ContentControl;
                if (child != null)
                {
                    popup.VerticalOffset = 5;
                    popup.Placement = PlacementMode.Bottom;
                    child.Style = PopupTopStyle;
                }
            }
        }

        /// <summary>
        /// 随机填充
        /// </summary>
        private void BtnGeometryRandomFill_Click(object sender, RoutedEventArgs e)
        {
            // Acts only on solid geometry; any other selection makes the button do nothing.
            if (boardCanvas.SelectAtom is BaseSolidGeometryCard geometryCard)
            {

                geometryCard.RandomFill();
            }
        }
        private void BtnCanPie_Click(object sender, RoutedEventArgs e)
        {
            // Only a circle card can switch to a pie.
            if (boardCanvas.SelectAtom is CircleCard geometryCard)
            {

                geometryCard.SwitchToPie();
            }
        }
        private void Btn2DGeometryColor_Click(object sender, RoutedEventArgs e)
        {
            if (boardCanvas.SelectAtom is BasePlainGeometryCard geometryCard)
            {
                // The button's Tag must parse as an int; the card takes the button's background,
                // while swatch 8 colours the line buttons with the gray brush instead.
                if ((e.Source as Control) is Control btn && int.TryParse(btn.Tag.ToString(), out int index))
                {
                    geometryCard.ColorBrush = btn.Background as SolidColorBrush;
                    Brush brush1 = btn.Background;
                    if (index == 8) brush1 = GrayBrush;
                    this.rb2DLine.Foreground = this.rb2DDottedLine.Foreground = brush1;
                }
            }
        }
        private void Btn2DGeometryLine_Click(object sender, RoutedEventArgs e)
        {
            if (boardCanvas.SelectAtom is BasePlainGeometryCard geometryCard)
            {

                // The Tag must parse as a bool; true is the style UpdatePopupStatus_PlainGeometry
                // shows on the dotted-line button.
                if ((e.Source as Control) is Control btn && bool.TryParse(btn.Tag.ToString(), out bool lineStyle))
                {
                    geometryCard.LineStyle = lineStyle;
                }
            }
        }
        private void Btn2DLine_Unchecked(object sender, RoutedEventArgs e)
        {
            this.popPlainGeometryColor.IsOpen = false;
        }
        private void Btn2DLine_Click(object sender, RoutedEventArgs e)
        {
            if (boardCanvas.SelectAtom is BasePlainGeometryCard geometryCard)
            {

                // Toggles the colour popup only when a plain geometry card is selected.
                if (this.popPlainGeometryColor.IsOpen)
                {
                    this.popPlainGeometryColor.IsOpen = false;
                }
                else
                {
                    this.popPlainGeometryColor.IsOpen = true;//开启状态
                }
            }
        }
        private void Btn3DStretch_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Released and handled in PreviewMouseUp, so the normal click toggle never runs and
            // IsChecked is set here to mirror the card's mode.
            rb3DStretch.ReleaseMouseCapture();
            if (boardCanvas.SelectAtom is BaseSolidGeometryCard geometryCard)
            {
                if (geometryCard.IsStretchMode)
                {
                    rb3DStretch.IsChecked = false;
                    geometryCard.SetMode_Default();
                }
                else
                {
                    rb3DStretch.IsChecked = true;
                    geometryCard.SetMode_Stretch();
                }
            }
            e.Handled = true;
        }

        private void Btn3DRotate_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Same pattern as stretch: the button state follows whether the card was already in
            // rotate mode.
            rb3DRotate.ReleaseMouseCapture();
            if (boardCanvas.SelectAtom is BaseSolidGeometryCard geometryCard)
            {
                if (geometryCard.IsRotateMode)
                {
                    rb3DRotate.IsChecked = false;
                    geometryCard.SetMode_Default();
                }
                else
                {
                    rb3DRotate.IsChecked = true;
                    geometryCard.SetMode_Rotate();
                }
            }
            e.Handled = true;
        }
        private void BtnGeometryColor_Click(object sender, RoutedEventArgs e)
        {
            if (boardCanvas.SelectAtom is BaseSolidGeometryCard geometryCard)
            {
                // The Tag parses as the colour index passed to SetBrush.
                if ((e.Source as Control) is Control btn && int.TryParse(btn.Tag.ToString(), out int index))
                {
                    geometryCard.SetBrush(index);
                }
            }
        }
        private void Btn3DFill_Unchecked(object sender, RoutedEventArgs e)
        {
            this.popGeometryColor.IsOpen = false;
        }

        private void Btn3DFill_Click(object sender, RoutedEventArgs e)
        {
            if (boardCanvas.SelectAtom is BaseSolidGeometryCard geometryCard)
            {
                // Closing the colour popup returns the card to default mode; opening enters fill
                // mode and checks the radio matching its BrushIndex.
                if (this.popGeometryColor.IsOpen)
                {
                    this.popGeometryColor.IsOpen = false;
                    geometryCard.SetMode_Default();
                }
                else
                {
                    this.popGeometryColor.IsOpen = true;//开启状态
                    geometryCard.SetMode_Fill();
                    UpdatePopupStatus_Geometry_Fill(geometryCard.BrushIndex);
                }
            }
        }


        private void BtnExpand_Click(object sender, RoutedEventArgs e)
        {
            // Applies the layout number from the clicked button's Tag, closes the layout popup and
            // relabels the expand button.
            if (boardCanvas.SelectAtom is BaseSolidGeometryCard geometryCard && int.TryParse((e.Source as FrameworkElement).Tag.ToString(), out int index))
            {
                this.popGeometryExpand.IsOpen = false;
                geometryCard.SetExpand(index);
                UpdateContext_Btn3DExpand_Expand();
            }
        }

        private void Btn3DExpand_Click(object sender, RoutedEventArgs e)
        {
            if (boardCanvas.SelectAtom is BaseSolidGeometryCard geometryCard)
            {
                geometryCard.SetMode_Expand();
                // A cube toggles the layout chooser; any other solid expands straight away with
                // layout 1.
                if (boardCanvas.SelectAtom is CubeCard)
                {
                    this.popGeometryExpand.IsOpen = !this.popGeometryExpand.IsOpen;
                }
                else
                {
                    geometryCard.SetExpand(1);
                    UpdateContext_Btn3DExpand_Expand();
                }
            }
        }

        private void Btn3DExpand_Unchecked(object sender, RoutedEventArgs e)
        {
            this.popGeometryExpand.IsOpen = false;
        }

        private void Btn3DFold_Click(object sender, RoutedEventArgs e)
        {
            if (boardCanvas.SelectAtom is BaseSolidGeometryCard geometryCard)
            {
                // Unchecks the expand button, folds the card and puts the button label back.
                this.rb3DExpand.IsChecked = false;
                geometryCard.SetMode_Fold();
                this.UpdateContext_Btn3DExpand_Fold();
            }
        }

        private void BtnRotate_Click(object sender, RoutedEventArgs e)
        {
            // These button handlers forward straight to the canvas with no local checks.
            boardCanvas.RotateAtom();
        }

        private void BtnBring_Click(object sender, RoutedEventArgs e)
        {
            boardCanvas.BringtofrontAtom();
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            boardCanvas.EditAtom();
        }

        private void BtnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            boardCanvas.SelAllText();
        }

        private void BtnCopy_Click(object sender, RoutedEventArgs e)
        {
            boardCanvas.CopyAtom();
        }

        private void BtnClone_Click(object sender, RoutedEventArgs e)
        {
            boardCanvas.CloneAtom();
        }

        private void BtnPaste_Click(object sender, RoutedEventArgs e)
        {
            boardCanvas.Paste(false);
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            boardCanvas.DeleteAtom();
        }
        #endregion
        #endregion

        #region 菜单控制相关
        /// <summary>
        /// 隐藏子菜单
        /// </summary>
        private void HideSubMenu()
        {
            // Popups close only when the selection was cleared or changed since the last call, so
            // the same element keeps its sub-popups open.
            if (boardCanvas.SelectAtom == null || boardCanvas.SelectAtom != this.lastAtom)
            {
                this.lastAtom = boardCanvas.SelectAtom;
                this.popGeometryColor.IsOpen = false;
                this.popGeometryExpand.IsOpen = false;
                this.popPlainGeometryColor.IsOpen = false;
            }
        }
        /// <summary>
        /// 显示子菜单
        /// </summary>
        private void ShowSubMenu()
        {
        }

        /// <summary>
        /// 更新菜单UI状态
        /// </summary>
        private void UpdateMenuStatus()
        {
            // Solid geometry is checked first; a plain geometry card is considered only when the
            // selection is not solid.
            var geometry = boardCanvas.SelectAtom as BaseSolidGeometryCard;
            if (geometry != null)
            {
                this.UpdatePopupStatus_Geometry_Expand(geometry.ShowIndex);
                this.UpdatePopupStatus_Geometry_Fill(geometry.BrushIndex);
                UpdateMenuStatus_SolidGeometry(geometry);
            }
            else
            {
                var geometry2 = boardCanvas.SelectAtom as BasePlainGeometryCard;
                if (geometry2 != null)
                {
                    UpdatePopupStatus_PlainGeometry(geometry2);
                }
            }
        }


        /// <summary>
        /// 更新立体图形菜单UI状态
        /// </summary>
        private void UpdateMenuStatus_SolidGeometry(BaseSolidGeometryCard geometry)
        {

            //设置按钮处理 
            switch (geometry.Mode)
            {
                // Each named mode checks only its own button; the default branch unchecks all
                // four.
                case GeometryMode.Stretch:
                    rb3DStretch.IsChecked = true;
                    break;
                case GeometryMode.Rotate:
                    rb3DRotate.IsChecked = true;
                    break;
                case GeometryMode.Fill:
                    rb3DFill.IsChecked = true;
                    break;
                case GeometryMode.Expand:
                    rb3DExpand.IsChecked = true;
                    break;
                default:
                    rb3DStretch.IsChecked = false;
                    rb3DRotate.IsChecked = false;
                    rb3DFill.IsChecked = false;
                    rb3DExpand.IsChecked = false;
                    break;
            }
            // The expand button's label follows the card's expand state regardless of which mode
            // button was checked.
            if (geometry.IsExpandMode)
            {
                UpdateContext_Btn3DExpand_Expand();
            }
            else
            {
                UpdateContext_Btn3DExpand_Fold();
            }
        }

        /// <summary>
        /// 更新几何图形展开方式处理
        /// </summary>

        private void UpdatePopupStatus_Geometry_Expand(int index)
        {
            // Index 0 clears every layout radio, 1..11 check one, and any other value throws from
            // inside the PropertyChanged path.
            switch (index)
            {
                case 0:
                    this.UpdatePopupStatus_Geometry_Expand_Default();
                    break;
                case 1:
                    this.expand01.IsChecked = true;
                    break;
                case 2:
                    this.expand02.IsChecked = true;
                    break;
                case 3:
                    this.expand03.IsChecked = true;
                    break;
                case 4:
                    this.expand04.IsChecked = true;
                    break;
                case 5:
                    this.expand05.IsChecked = true;
                    break;
                case 6:
                    this.expand06.IsChecked = true;
                    break;
                case 7:
                    this.expand07.IsChecked = true;
                    break;
                case 8:
                    this.expand08.IsChecked = true;
                    break;
                case 9:
                    this.expand09.IsChecked = true;
                    break;
                case 10:
                    this.expand10.IsChecked = true;
                    break;
                case 11:
                    this.expand11.IsChecked = true;
                    break;

                default:
                    throw new Exception("立体几何的展开方式不可能超过11项");
            }
        }
        /// <summary>
        /// 立体图形菜单-展开默认-状态处理
        /// </summary>
        private void UpdatePopupStatus_Geometry_Expand_Default()
        {
            // Clears all eleven layout radios, used for the index 0 case.
            this.expand01.IsChecked = false;
            this.expand02.IsChecked = false;
            this.expand03.IsChecked = false;
            this.expand04.IsChecked = false;
            this.expand05.IsChecked = false;
            this.expand06.IsChecked = false;
            this.expand07.IsChecked = false;
            this.expand08.IsChecked = false;
            this.expand09.IsChecked = false;
            this.expand10.IsChecked = false;
            this.expand11.IsChecked = false;


        }



        /// <summary>
        /// 立体图形菜单-填充颜色选择-状态处理
        /// </summary>
        private void UpdatePopupStatus_Geometry_Fill(int index)
        {
            // Values outside 1..9 leave the current radios unchanged.
            switch (index)
            {
                case 1:
                    this.rb3dfill1.IsChecked = true;
                    break;
                case 2:
                    this.rb3dfill2.IsChecked = true;
                    break;
                case 3:
                    this.rb3dfill3.IsChecked = true;
                    break;
                case 4:
                    this.rb3dfill4.IsChecked = true;
                    break;
                case 5:
                    this.rb3dfill5.IsChecked = true;
                    break;
                case 6:
                    this.rb3dfill6.IsChecked = true;
                    break;
                case 7:
                    this.rb3dfill7.IsChecked = true;
                    break;
                case 8:
                    this.rb3dfill8.IsChecked = true;
                    break;
                case 9:
                    this.rb3dfill9.IsChecked = true;
                    break;
                default:
                    break;
            }
        }


        private void UpdatePopupStatus_PlainGeometry(BasePlainGeometryCard geometryCard)
        {
            // ColorIndex 1..8 selects a swatch; other values leave the colour radios and line
            // button colours unchanged.
            int index = geometryCard.ColorIndex;
            RadioButton btn = null;
            switch (index)
            {
                case 1: btn = this.rb2DColor1; break;
                case 2: btn = this.rb2DColor2; break;
                case 3: btn = this.rb2DColor3; break;
                case 4: btn = this.rb2DColor4; break;
                case 5: btn = this.rb2DColor5; break;
                case 6: btn = this.rb2DColor6; break;
                case 7: btn = this.rb2DColor7; break;
                case 8: btn = this.rb2DColor8; break;
                default: break;
            }
            if (btn != null)
            {
                btn.IsChecked = true;
                var brush = btn.Background;
                if (index == 8) brush = GrayBrush;
                this.rb2DDottedLine.Foreground = this.rb2DLine.Foreground = brush;
            }
            //小点为虚线
            //大点为实线
            if (geometryCard.LineStyle)
            {
                // A true LineStyle checks the dotted-line button, false the solid one.
                this.rb2DDottedLine.IsChecked = true;
            }
            else
            {
                this.rb2DLine.IsChecked = true;
            }
        }
        /// <summary>
        /// 更新-立体图形按钮文本[体积]
        /// </summary>
        private void UpdateContext_Btn3DExpand_Expand()
        {
            // FindResource throws when the key is missing, unlike the fold variant, which swallows
            // the failure.
            this.rb3DExpand.SetValue(ContentControl.ContentProperty, Application.FindResource("3DExpand.Ex"));
        }
        /// <summary>
        /// 更新-立体图形按钮文本[表面积]
        /// </summary>
        private void UpdateContext_Btn3DExpand_Fold()
        {
            try
            {
                // Any exception here is swallowed, leaving the label unchanged.
                this.rb3DExpand.SetValue(ContentControl.ContentProperty, Application.FindResource("3DExpand"));
            }
            catch
            {

            }
        }
        private void UpdateMenu()
        {
            // Null and CanAll only close sub-popups; every other menu type refreshes the button
            // states.
            if (this.boardCanvas.MenuType == Enums.MenuType.Null || this.boardCanvas.MenuType == Enums.MenuType.CanAll)
            {
                this.HideSubMenu();
                return;
            }
            this.UpdateMenuStatus();
        }
        #endregion

        #region 类图组件
        private void btnAddHanziCard_Click(object sender, RoutedEventArgs e)
        {
            // Unchecking insertMore closes its menu before the card is added and the DotOperaType
            // event is reported.
            this.insertMore.IsChecked = false;
            this.boardCanvas.AddHanziTool();

            GernerMethod.SendDotModel(DotOperaType.ADD_HANZICARD);
        }

        private void btnsixiansange_Click(object sender, RoutedEventArgs e)
        {
            this.insertMore.IsChecked = false;
            this.boardCanvas.AddSiXianSanGe();
            GernerMethod.SendDotModel(DotOperaType.ADD_SIXIANSANGE);
        }

        private void btnAddECDict_Click(object sender, RoutedEventArgs e)
        {
            ((ToggleButton)this.insertMore).IsChecked = false;
            this.boardCanvas.ShowECDict();

            GernerMethod.SendDotModel(DotOperaType.ADD_ECDICT);
        }

        private void GeometryTools_Click(object sender, RoutedEventArgs e)
        {
            // Switches to the pointer tool after a geometry tool click.
            this.SetToolsClick(this.btnPointer, null);
        }

        private void BtnAddLine_Click(object sender, RoutedEventArgs e)
        {
            this.insertMore.IsChecked = false;
            this.boardCanvas.AddLineSegment();

        }

        private void BtnAddCube_Click(object sender, RoutedEventArgs e)
        {
            this.insertMore.IsChecked = false;
            this.boardCanvas.AddCube();
            // The cube, cone and cylinder handlers report ADD_SOLIDGEOMETRY with 1, 2 and 3
            // respectively.
            GernerMethod.SendDotModel(DotOperaType.ADD_SOLIDGEOMETRY, 1);
        }

        private void BtnAddCone_Click(object sender, RoutedEventArgs e)
        {
            this.insertMore.IsChecked = false;
            this.boardCanvas.AddCone();
            GernerMethod.SendDotModel(DotOperaType.ADD_SOLIDGEOMETRY, 2);
        }

        private void BtnAddCylinder_Click(object sener, RoutedEventArgs e)
        {
            this.insertMore.IsChecked = false;
            this.boardCanvas.AddCylinder();
            GernerMethod.SendDotModel(DotOperaType.ADD_SOLIDGEOMETRY, 3);
        }
        #endregion

        #region 图形快捷键
        public void DeleteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Command handler with the same effect as BtnDelete_Click.
            boardCanvas.DeleteAtom();
        }
        #endregion

        private void BtnTimer_Click(object sender, RoutedEventArgs e)
        {
            insertMore.IsChecked = false;
            boardCanvas.ShowTimer();
        }

        private void BtnWhiteBoardClick(object sender, RoutedEventArgs e)
        {
            // In PPT mode the main source window is started with the MinFileCache type before the
            // login app starts; the login app is started in every case.
            if (boardCanvas != null && boardCanvas.IsPPT)
            {
                UtilTools.StartMainSourceWindow(StartType.MinFileCache.ToString(), true);
            }

            LoginTask.GetLoginTaskInt().StartLoginApp();
        }

        private void StoryPopupOpen(object sender, EventArgs e)
        {
            Popup pop = sender as Popup;
            if (pop == null) return;

            if (pop.Name == "PART_PopupPenGuesture")
            {
                // The gesture guide opens only for a non-empty logged-in user whose stored flag
                // exists and is false; otherwise the popup closes at once and no animation runs.
                object value = GlobalConfig.GetParams("UserInfo");
                if (value == null)
                {
                    pop.IsOpen = false;
                    return;
                }
                UserModel user = value as UserModel;
                if (user == null || user.IsEmpty())
                {
                    pop.IsOpen = false;
                    return;
                }
                object data = GlobalConfig.GetParams("oneStroke" + user.Id);
                if (data == null || (bool)data)
                {
                    pop.IsOpen = false;
                    return;
                }
                else
                {
                    GridPenGuesture.Visibility = Visibility.Visible;
                    // Showing the guide posts a RockerInit event carrying "oneStrokeShow".
                    ModuleEventData eventData = new ModuleEventData((int)SysEventType.RockerInit, "oneStrokeShow");
                    EventBus.GetInstance().AsycTriggerId(eventData);
                }
            }

            // Cloning gives a private storyboard, so the Completed handler is not attached to the
            // shared resource.
            Storyboard sb = (SR.GetValue("RG.Storyboard.MateWindow.Popup.Pop") as Storyboard).Clone();
            sb.Completed += (sender1, e1) =>
            {
                FrameworkElement ele = pop.Child as FrameworkElement;
                // Begin with controllable true allows Remove; Opacity is then set to 1 so the
                // child stays visible once the storyboard is removed.
                sb.Remove(ele);
                ele.Opacity = 1;
            };
            sb.Begin(pop.Child as FrameworkElement, true);
            // Registration as curentPop happens after the animation starts.
            PopupOpen(sender, e);
        }

        private void gridUndo_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A left-button release on the surrounding grid raises the Undo button's click only
            // while the button is enabled, then marks the event handled.
            if (e.LeftButton == MouseButtonState.Released && this.btnUndo.IsEnabled)
            {
                btnUndo.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                e.Handled = true;
            }
        }

        private void gridRecover_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Same as the undo grid, for the redo button.
            if (e.LeftButton == MouseButtonState.Released && this.btnRecover.IsEnabled)
            {
                btnRecover.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                e.Handled = true;
            }
        }

        private void Tools_GeometryTools_ReturnButtonClick()
        {
            // Reached through the geometry tools' ReturnClickEvent subscribed in the constructor;
            // same switch as BtnReturnClick.
            Tools_GeometryTools.Visibility = Visibility.Collapsed;
            Tools_Tools.Visibility = Visibility.Visible;
        }
    }
}
