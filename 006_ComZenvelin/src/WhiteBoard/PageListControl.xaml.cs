/*
 * Shows a file's slide pages as a scrolling thumbnail grid, and turns taps or clicks on it into
 * page navigation, page adding, or multi-select deletion, all carried out through an IPageCanvas.
 * A press records a start point, and the release measures how far the pointer moved. The release
 * acts only when that distance is at most 10, so drags and scrolls are not taken as taps. Layout
 * math assumes rows 163 tall and columns 200 wide. It derives PagesModel's row and column counts,
 * the first visible line while scrolling, and the offset that brings the current page into view.
 * The vertical scroll bar is shown on wheel or hover and hidden again by a 400 ms timer. Init
 * creates that timer on Loaded, and UnInit drops it on Unloaded or when the host window closes.
 */
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MyMessage;
using Com.Zenvelin.WhiteBoard.Msgs;
using Com.Zenvelin.WhiteBoard.ViewModels;
using log4net;
using Com.Zenvelin.Plugin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.WhiteBoard.Utils;
using Com.Zenvelin.Utils;
using System.Windows.Threading;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// PageListControl.xaml 的交互逻辑
    /// </summary>
    public partial class PageListControl : UserControl, IUIContent, IDisposable
    {

        private readonly ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Canvas set explicitly through PageCanvas; while it is null, the getter falls back to
        /// boardCanvas.
        /// </summary>
        private IPageCanvas pageCanvas;

        /// <summary>
        /// Canvas given to SetFile(WhiteBoardCanvas); the visibility and load handlers read its
        /// SlideIndex to sync the selection and scroll position.
        /// </summary>
        private WhiteBoardCanvas boardCanvas;


        /// <summary>
        /// Created by InitTimer and cleared by UnInitTimer; each tick tries to hide the scroll bar
        /// again after wheel scrolling.
        /// </summary>
        DispatcherTimer wheelStopTimer;
        /// <summary>
        /// True after the pointer moves over the scroll grid and false after it leaves the scroll
        /// bar; while true, the timer tick leaves the bar visible.
        /// </summary>
        bool isMoveInScroll;
        private Grid gridScroll;
        /// <summary>
        /// Looks up the "GridScroll" element inside the template of the "scroll" ScrollViewer on
        /// first successful access, then caches it, so MouseMove is hooked only once. Returns null
        /// while the templates are not applied yet, and a later access retries, which is why
        /// callers check for null.
        /// </summary>
        private Grid GidScroll
        {
            get
            {
                if (gridScroll == null)
                {
                    ScrollViewer viewer = listFiles.Template.FindName("scroll", listFiles) as ScrollViewer;
                    if (viewer != null)
                    {
                        Grid grid = viewer.Template.FindName("GridScroll", viewer) as Grid;
                        if (grid != null)
                        {
                            gridScroll = grid;
                            gridScroll.MouseMove += GridScroll_MouseMove;
                        }
                        return grid;
                    }
                    return null;
                }
                return gridScroll;
            }
        }
        private ScrollBar scrollBar;
        /// <summary>
        /// Same lazy lookup for the template's vertical scroll bar; caching keeps the MouseLeave
        /// and IsVisibleChanged handlers from being attached more than once.
        /// </summary>
        private ScrollBar VerScrollBar
        {
            get
            {
                if (scrollBar == null)
                {
                    ScrollViewer viewer = listFiles.Template.FindName("scroll", listFiles) as ScrollViewer;
                    if (viewer != null)
                    {
                        ScrollBar verScrollBar = viewer.Template.FindName("PART_VerticalScrollBar", viewer) as ScrollBar;
                        if (verScrollBar != null)
                        {
                            scrollBar = verScrollBar;
                            scrollBar.MouseLeave += ScrollBar_MouseLeave;
                            scrollBar.IsVisibleChanged += ScrollBar_IsVisibleChanged;
                        }
                        return scrollBar;
                    }
                    return null;
                }
                return scrollBar;

            }
        }


        /// <summary>
        /// Raised after each vertical scroll with PagesModel.ShowIndex as the index.
        /// </summary>
        public event EventHandler<ScrollIndexEventArgs> ScrollChanged;

        bool isInit;
        public bool IsInit
        {
            get { return isInit; }
        }
        public PageListControl()
        {
            InitializeComponent();
            Loaded += UiControl_Loaded;
            Unloaded += UiControl_Unloaded;
        }

        /// <summary>
        /// The isInit guard makes repeated Loaded events harmless: there is no second timer and no
        /// second Closed subscription. If the control is not inside a Window, GetWindow returns
        /// null and the subscription throws. The error is logged, while the timer and isInit stay
        /// set.
        /// </summary>
        public void Init()
        {
            if (isInit)
            {
                return;
            }
            isInit = true;

            try
            {
                InitTimer();
                Window.GetWindow(this).Closed += WindowClosed;
            }
            catch (Exception ex)
            {
                log.Error("Init", ex);
            }
        }

        /// <summary>
        /// Stops and drops the timer; calling it again does nothing more, and a later Init starts
        /// over.
        /// </summary>
        public void UnInit()
        {
            if (isInit)
            {
                UnInitTimer();
            }
            isInit = false;
        }

        public void Dispose()
        {
            UnInit();
        }

        /// <summary>
        /// Derives the grid size from the list's actual size. A partial row counts but a partial
        /// column does not: 500 high gives ceil(500/163) = 4 rows, and 650 wide gives
        /// floor(650/200) = 3 columns. Both values stay at least 1, even when layout has not
        /// produced a size yet.
        /// </summary>
        public void UiControl_Loaded(object sender, RoutedEventArgs e)
        {
            log.Info("UiControl_Loaded");
            Init();
            pagesModel.RowItem = Math.Max(1, (int)Math.Ceiling(listFiles.ActualHeight / 163));
            pagesModel.ColItem = Math.Max(1, (int)Math.Floor(listFiles.ActualWidth / 200));
        }


        void WindowClosed(object sender, EventArgs e)
        {
            Dispose();
        }

        public void UiControl_Unloaded(object sender, RoutedEventArgs e)
        {
            log.Info("UiControl_Unloaded");
            Dispose();
        }

        

        #region 外部方法
        /// <summary>
        /// Binds the model to the canvas's current file and keeps the canvas for the PageCanvas
        /// fallback and for the scroll-into-view handlers attached here.
        /// </summary>
        public void SetFile(WhiteBoardCanvas boardCanvas)
        {
            if (boardCanvas != null)
            {
                pagesModel.FileContent = boardCanvas.CurFile;
                this.boardCanvas = boardCanvas;

                if (boardCanvas != null)
                {
                    listFiles.IsVisibleChanged += PageListControl_IsVisibleChanged;
                    listFiles.Loaded += ListFiles_Loaded;
                }
            }
        }

        /// <summary>
        /// Binds the model to a file without a canvas, and hides the select-mode checkbox when the
        /// file has no pages; a null file leaves the checkbox as it was.
        /// </summary>
        public void SetFile(FileContent file)
        {
            pagesModel.FileContent = file;
            if (file != null)
            {
                cbSel.Visibility = file.SlidePages.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Scrolls the first ScrollViewer found under listFiles to its bottom, with the work passed
        /// to UtilTools.RunCurrent.
        /// </summary>
        public void ScollToEnd()
        {
            UtilTools.RunCurrent(new Action(() =>
            {
                ScrollViewer scroll = ControlsTool.FindVisualChild<ScrollViewer>(listFiles, false);
                if (scroll != null)
                {
                    scroll.ScrollToBottom();
                }
            }));
        }

        /// <summary>
        /// Setter is public but getter private; reads return pageCanvas when set, otherwise
        /// boardCanvas, which may itself be null.
        /// </summary>
        public IPageCanvas PageCanvas
        {
            private get
            {
                if (pageCanvas == null)
                {
                    return boardCanvas;
                }
                return pageCanvas;

            }
            set { pageCanvas = value; }
        }

        /// <summary>
        /// 适配选中的页
        /// </summary>
        /// <param name="index"></param>
        public void AdjustSelectSlidePageByIndex(int index)
        {
            pagesModel.SelectIndex = index;
        }

        public PagesModel PagesModel
        {
            get
            {
                return pagesModel;
            }
        }

        public CheckBox CbSel
        {
            get { return cbSel; }
        }
        #endregion
        #region 内部方法
        /// <summary>
        /// Tap-detection state shared by the down, up and leave handlers; lastPoint is null
        /// whenever no gesture is in progress.
        /// </summary>
        Point? lastPoint = null;
        double distance = 0;
        /// <summary>
        /// Mouse events that arrive while a stylus is over the source are ignored, so a pen tap is
        /// tracked only through the stylus branch. A non-left mouse button cancels any gesture in
        /// progress.
        /// </summary>
        private void MouseStylusDown(object sender, RoutedEventArgs e)
        {
            if (e is MouseButtonEventArgs)
            {
                if ((e.OriginalSource as FrameworkElement).IsStylusOver)
                {
                    log.Info("MouseDown StylusOver Return");
                    return;
                }
                var v = e as MouseButtonEventArgs;
                log.Info($"MouseDown LeftButton: {v.LeftButton.ToString()} ChangedButton: {v.ChangedButton.ToString()}");

                if (v.ChangedButton != MouseButton.Left)
                {
                    lastPoint = null;
                    distance = 0;
                    return;
                }

                // Records a start point only when the left button is actually down.
                if (v.LeftButton == MouseButtonState.Pressed)
                {
                    lastPoint = v.GetPosition(this);
                    distance = 0;
                }
            }
            else if (e is StylusEventArgs)
            {
                var v = e as StylusEventArgs;
                lastPoint = v.GetPosition(this);
                distance = 0;
                log.Info($"StylusDown Point({lastPoint.Value.X},{lastPoint.Value.Y})");
            }
        }

        private void MouseStylusUp(object sender, RoutedEventArgs e)
        {
            if (e as MouseButtonEventArgs != null)
            {
                var v = e as MouseButtonEventArgs;
                // Same stylus filter as the down handler.
                if (v.OriginalSource != null && (v.OriginalSource as FrameworkElement).IsStylusOver)
                {
                    log.Info("MouseUp StylusOver Return");
                    return;
                }
                if (v.ChangedButton != MouseButton.Left)
                {
                    lastPoint = null;
                    distance = 0;
                    return;
                }
                // Straight-line distance from the press point. For example, (100,100) to (106,108)
                // gives 10 and still counts as a tap, while (100,100) to (112,100) gives 12 and is
                // ignored as a drag.
                if (lastPoint != null)
                {
                    Point p = v.GetPosition(this);
                    distance = (p - lastPoint.Value).Length;
                }
            }
            else if (e as StylusEventArgs != null)
            {
                var v = e as StylusEventArgs;
                if (lastPoint != null)
                {
                    Point p = v.GetPosition(this);
                    distance = (p - lastPoint.Value).Length;
                    log.Info($"StylusUp({p.X},{p.Y}) MoveX:{(p.X - lastPoint.Value.X).ToString()}  MoveY:{(p.Y - lastPoint.Value.Y).ToString()}");
                }
            }
            try
            {
                // No recorded press means the gesture began elsewhere or was cancelled by a leave
                // or another button.
                if (lastPoint == null)
                {
                    log.Info("lastPoint == null Return");
                    return;
                }
                log.Info($"MouseStylusUp distance: {distance.ToString()}");
                if (distance > 10)
                {
                    return;
                }

                // The tapped element's DataContext identifies the page thumbnail; taps on empty
                // list space carry no SlidePage and do nothing.
                FrameworkElement sourceElement = e.OriginalSource as FrameworkElement;
                SlidePage slidePage = sourceElement?.DataContext as SlidePage;
                if (slidePage == null)
                {
                    return;
                }

                // Taps on a page checkbox or its template parts are left to the checkbox itself,
                // whose change is counted by PageChecked, so selection is not toggled twice.
                if (sourceElement is CheckBox || sourceElement.TemplatedParent is CheckBox)
                {
                    return;
                }
                // In select mode, a tap toggles the page's selection. Otherwise an empty
                // placeholder page adds a new page, and a real page navigates to it.
                if (cbSel.IsChecked == true)
                {
                    slidePage.IsSelected = !slidePage.IsSelected;
                }
                else
                {
                    if (slidePage.IsEmpty)
                    {
                        log.Info("MouseStylusUp AddNewPageClick");
                        AddNewPageClick(sender, e);
                    }
                    else
                    { 
                        log.Info("MouseStylusUp GotoPage");
                        // The page's position in CurPages is used both for canvas navigation and
                        // as the model's selection, which is updated after the popup closes.
                        int selIndex = pagesModel.CurPages.IndexOf(slidePage);
                        PageCanvas.GotoPage(selIndex);
                        ClosePopup();
                        pagesModel.SelectIndex = selIndex;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("MouseStylusUp Error: ", ex);
            }
            finally
            {
                // Every release ends the gesture, including early returns and exceptions.
                lastPoint = null;
                distance = 0;
            }
        }

        /// <summary>
        /// Leaving cancels the gesture, so a press released outside the control is not taken as a
        /// tap.
        /// </summary>
        private void MouseStylusLeave(object sender, RoutedEventArgs e)
        {
            lastPoint = null;
            distance = 0;
            log.Info("MouseStylusLeave");
        }

        /// <summary>
        /// Does nothing in select mode. Otherwise it presets the selection to PageCount, one past
        /// the last existing index (5 for a five-page file), before asking the canvas to add a
        /// page.
        /// </summary>
        private void AddNewPageClick(object sender, RoutedEventArgs e)
        {
            if (cbSel.IsChecked == true)
            {
                return;
            }
            pagesModel.SelectIndex = pagesModel.FileContent.PageCount;
            PageCanvas.AddPage(-1);
            ClosePopup();
        }

        /// <summary>
        /// Any wheel movement reveals the scroll bar and starts the timer that hides it again.
        /// </summary>
        void ListFiles_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Math.Abs(e.Delta) > 0 && VerScrollBar != null)
            {

                VerScrollBar.Visibility = Visibility.Visible;
                wheelStopTimer.Start();
            }
        }
        #region 页管理
        #region 多选删除
        /// <summary>
        /// Ends multi-select mode by unchecking cbSel and resetting the selection count.
        /// </summary>
        private void BtnComplete(object sender, RoutedEventArgs e)
        {
            cbSel.IsChecked = false;
            pagesModel.SelectCount = 0;
        }

        /// <summary>
        /// Shows cbSel when unchecked and hides it when checked, clears every page's flag together
        /// with the count and SelectPages, and disables delete. The checkbox stays hidden when
        /// there are no pages.
        /// </summary>
        private void BgnSelected(object sender, RoutedEventArgs e)
        {
            if (cbSel.IsChecked == true)
            {
                cbSel.Visibility = Visibility.Collapsed;
            }
            else
            {
                cbSel.Visibility = Visibility.Visible;
            }
            foreach (SlidePage item in pagesModel.CurPages)
            {
                item.IsSelected = false;
            }
            pagesModel.SelectCount = 0;
            pagesModel.SelectPages.Clear();
            btnPageDelete.IsEnabled = pagesModel.SelectCount > 0;
            if (pagesModel.CurPages.Count == 0)
            {
                cbSel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Collects selected indices from last to first, so the array passed to DeletePages is
        /// descending: selected pages 1 and 3 of five give [3, 1]. An empty selection only shows a
        /// message.
        /// </summary>
        private void DeletePage(object sender, RoutedEventArgs e)
        {
            List<int> delIndex = new List<int>();
            bool isDeleteAll = false;
            for (int i = pagesModel.CurPages.Count - 1; i > -1; i--)
            {
                if (pagesModel.CurPages[i].IsSelected)
                {
                    delIndex.Add(i);
                }
            }
            if (delIndex.Count < 1)
            {
                MateMessageBox.Show("未选择白板页", "", MessageBoxButton.OK);
                return;
            }
            // 删除弹出蒙板钩子相关
            bool isHook = false;
            //获取白板页模块
            WhiteBoardCanvas canvas = null;
            WhiteBoardControl whiteControl = null;

            // A WhiteBoardCanvas as the parent's DataContext means the list sits inside a
            // whiteboard. In that case the dialog gets a mouse hook, and WhiteBoardControl's
            // Deactivated handler is detached while the dialog is open. This keeps the window
            // losing activation to the dialog from running that handler.
            var canvasPagelist = this.Parent as FrameworkElement;
            WhiteBoardCanvas parentCanvas = canvasPagelist?.DataContext as WhiteBoardCanvas;
            if (parentCanvas != null)
            {
                isHook = true;
                canvas = parentCanvas;
                whiteControl = ControlsTool.FindVisualParent<WhiteBoardControl>(this, true);
                if (whiteControl != null)
                {
                    Window.GetWindow(this).Deactivated -= whiteControl.WhiteBoardControl_Deactivated;
                }
            }
            MsgInfo msgInfo = new MsgInfo()
            {
                FirstMsg = SR.GetString("确定删除白板页？"),
                SecMsg = SR.GetString("将永久性删除，不能撤销"),
                Owner = Window.GetWindow(this),
                BtnType = (MessageBoxButton)6,
                BIcon = MessageBoxImage.Question,
                OkContent = SR.GetString("Delete")
            };
            if (isHook)
            {
                msgInfo.IsSetMouseHook = true;
                msgInfo.MouseHookAction = () =>
                {
                    log.Debug("窗体外点击，关闭弹窗");
                };
            }
            if (MateMessageBox.Show(msgInfo) == MessageBoxResult.OK)
            {
                // Compared before DeletePages runs, while CurPages still holds the pages being
                // deleted.
                isDeleteAll = (PagesModel.CurPages.Count == delIndex.Count);
                PageCanvas.DeletePages(delIndex.ToArray());
                pagesModel.SelectCount = 0;
                // After deletion, the selection follows the canvas's current page, matched by Id
                // in SlidePages, and is -1 when no match is found. The list scrolls to the end
                // when that is the last page, and the resulting index is published on the
                // EventBus.
                if (isHook)
                {
                    string pageId = canvas.CurPage.Id;
                    pagesModel.SelectIndex = -1;
                    for (int i = 0; i < pagesModel.FileContent.SlidePages.Count; i++)
                    {
                        if (pagesModel.FileContent.SlidePages[i].Id == pageId)
                        {
                            pagesModel.SelectIndex = i;
                            break;
                        }
                    }
                    if (pagesModel.SelectIndex == canvas.CurFile.SlidePages.Count - 1)
                    {
                        ScollToEnd();
                    }
                    EventCore.EventBus.GetInstance().AsycTriggerId(new PageEventMsg(103L, null, this, null) { PageIndex = pagesModel.SelectIndex });
                }
                pagesModel.IsSelected = false;
            }

            // The handler is reattached whether the dialog was confirmed or cancelled. When every
            // page was deleted, it is also invoked once directly with null arguments.
            if (isHook && whiteControl != null)
            {
                Window.GetWindow(this).Deactivated += whiteControl.WhiteBoardControl_Deactivated;
                if (isDeleteAll)
                {
                    whiteControl.WhiteBoardControl_Deactivated(null, null);
                }
            }
        }

        /// <summary>
        /// Runs for both checking and unchecking a page checkbox. It keeps SelectCount and
        /// SelectPages in step and enables delete only while the count is positive.
        /// </summary>
        private void PageChecked(object sender, RoutedEventArgs e)
        {
            SlidePage slide = (sender as CheckBox)?.DataContext as SlidePage;
            if ((sender as CheckBox) is CheckBox && (sender as CheckBox).IsChecked == true)
            {
                pagesModel.SelectCount++;
                pagesModel.SelectPages.Add(slide);
            }
            else
            {
                pagesModel.SelectCount--;
                pagesModel.SelectPages.Remove(slide);
            }
            btnPageDelete.IsEnabled = pagesModel.SelectCount > 0;
        }
        #endregion
        #endregion
        #endregion

        #region 滚动条相关
        #region 关联函数
        /// <summary>
        /// Creates the timer only once; ticks come every 400 ms until stopped.
        /// </summary>
        private void InitTimer()
        {
            if (wheelStopTimer == null)
            {
                wheelStopTimer = new DispatcherTimer();
                wheelStopTimer.Interval = TimeSpan.FromMilliseconds(400);
                wheelStopTimer.Tick += WheelStopTimer_Tick;
            }
        }

        private void UnInitTimer()
        {
            if (wheelStopTimer != null)
            {
                wheelStopTimer.Stop();
                wheelStopTimer = null;
            }
        }

        /// <summary>
        /// Closes the nearest Popup ancestor, if the list is shown inside one.
        /// </summary>
        private void ClosePopup()
        {
            Popup popup = ControlsTool.FindVisualParent<Popup>(this, false);
            if (popup != null)
            {
                popup.IsOpen = false;
            }
        }
        #endregion
        #region 方法
        /// <summary>
        /// Keeps the hover grid and the scroll bar mutually exclusive: a hidden bar shows the grid,
        /// and a visible bar hides it. A collapsed bar changes nothing.
        /// </summary>
        private void ScrollBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (VerScrollBar != null && GidScroll != null)
            {
                if (VerScrollBar.Visibility == Visibility.Hidden)
                {
                    GidScroll.Visibility = Visibility.Visible;
                }
                if (VerScrollBar.Visibility == Visibility.Visible)
                {
                    GidScroll.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Recomputes rows and columns the same way as on load, so the model follows resizing.
        /// </summary>
        private void ListFiles_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            pagesModel.RowItem = Math.Max(1, (int)Math.Ceiling(listFiles.ActualHeight / 163));
            pagesModel.ColItem = Math.Max(1, (int)Math.Floor(listFiles.ActualWidth / 200));
        }

        private void ListFilesScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.VerticalChange == 0)
            {
                return;
            }
            $"ListFilesScrollChanged：{e.VerticalOffset}- {e.ViewportHeight}".WriteToConsoleLine();
            ScrollViewer scrollViewer = e.OriginalSource as ScrollViewer;
            $"Height:{scrollViewer.ExtentHeight}".WriteToConsoleLine();
            int index = (int)Math.Floor(e.VerticalOffset / 163);
            pagesModel.ScrollToLine(index);
            OnScrollChanged(pagesModel.ShowIndex);
        }

        private void OnScrollChanged(int bgnIndex)
        {
            ScrollChanged?.Invoke(this, new ScrollIndexEventArgs(bgnIndex));
        }

        /// <summary>
        /// Hides the bar only while the pointer is not over the scroll grid, and stops only after
        /// hiding it. Otherwise it keeps ticking and tries again.
        /// </summary>
        private void WheelStopTimer_Tick(object sender, EventArgs e)
        {
            if (VerScrollBar == null)
            {
                return;
            }
            if (!isMoveInScroll && VerScrollBar.Visibility == Visibility.Visible)
            {
                VerScrollBar.Visibility = Visibility.Hidden;
                wheelStopTimer.Stop();
            }
        }

        /// <summary>
        /// Hovering the grid reveals the bar and blocks the timer from hiding it.
        /// </summary>
        private void GridScroll_MouseMove(object sender, MouseEventArgs e)
        {
            isMoveInScroll = true;
            if (VerScrollBar != null)
            {
                VerScrollBar.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Leaving the bar hides it at once and lets the timer hide it again after later wheel
        /// scrolling.
        /// </summary>
        private void ScrollBar_MouseLeave(object sender, MouseEventArgs e)
        {
            isMoveInScroll = false;
            if (VerScrollBar != null)
            {
                VerScrollBar.Visibility = Visibility.Hidden;
            }
        }
        #endregion
        #endregion


        #region 随主画布显示时自动滚动页列表

        /// <summary>
        /// Once the list is loaded, each visibility change syncs the selection to the canvas's
        /// page. It then scrolls so that row sits about two rows from the top. With SlideIndex 7
        /// and 3 columns, ceil(7/3) = 3 gives an offset of (3 - 2) * 163 = 163; indices up to twice
        /// the column count give 0. A ListIndex property change is then raised through
        /// BasicUtil.SetTimers.
        /// </summary>
        private void PageListControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (listFiles.IsLoaded)
            {
                pagesModel.SelectIndex = boardCanvas.SlideIndex;
                System.Console.WriteLine("PageListControl_IsVisibleChanged:" + listFiles.SelectedIndex);

                int rowIdx = (int)Math.Ceiling((double)boardCanvas.SlideIndex / pagesModel.ColItem);
                double verticalOffset = Math.Max(0, (rowIdx - 2) * 163);
                ScrollViewer scroll = ControlsTool.FindVisualChild<ScrollViewer>(listFiles, false);
                if (scroll != null)
                {
                    scroll.ScrollToVerticalOffset(verticalOffset);
                }
                BasicUtil.SetTimers(new Action(() =>
                {
                    pagesModel.SetPropretyChanged(pagesModel, "ListIndex");
                }), 1, false);
            }
        }

        /// <summary>
        /// Same selection sync and offset as the visibility handler. When Constants.IsPPT is set,
        /// the scroll waits 50 ms on a background task and then runs on the list's dispatcher;
        /// otherwise it happens immediately.
        /// </summary>
        private void ListFiles_Loaded(object sender, RoutedEventArgs e)
        {
            pagesModel.SelectIndex = boardCanvas.SlideIndex;
            System.Console.WriteLine("ListFiles_Loaded:" + listFiles.SelectedIndex);

            int rowIdx = (int)Math.Ceiling((double)boardCanvas.SlideIndex / pagesModel.ColItem);
            double verticalOffset = Math.Max(0, (rowIdx - 2) * 163);
            ScrollViewer scroll = ControlsTool.FindVisualChild<ScrollViewer>(listFiles, false);
            if (Constants.IsPPT)
            {
                Task.Run(async () =>
                {
                    await Task.Delay(50);
                    await listFiles.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (scroll != null)
                        {
                            scroll.ScrollToVerticalOffset(verticalOffset);
                        }
                    }));
                });
                return;
            }
            if (scroll != null)
            {
                scroll.ScrollToVerticalOffset(verticalOffset);
            }
        }
        #endregion
    }
}
