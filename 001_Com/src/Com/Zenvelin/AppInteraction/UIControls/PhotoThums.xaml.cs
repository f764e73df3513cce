/*
 * Shows the slide pages of the whiteboard's current file as a thumbnail list and turns a thumbnail
 * click or a Page step into a photo switch. SetFile(WhiteBoardCanvas) needs to run before Loaded,
 * because Init, called from the Loaded handler, reads that canvas to renumber the pages and create
 * the scroll-bar timer. The shared index field holds the position of the shown photo: Page,
 * BtnOpenFile, ScollToBottom and RestartIni set it, and DisplaySelectedPhoto passes it on to the
 * canvas, the camera window and the event bus. The vertical scroll bar stays hidden until the
 * wheel or the pointer over the template's hint grid reveals it, and a 400 ms timer or leaving the
 * bar hides it again. Unloaded and the window's Closed event both call Dispose, which clears the
 * init flag so a later Loaded runs Init again.
 */
using Com.Zenvelin.AppInteraction.Dictionaries;
using Com.Zenvelin.AppInteraction.Event;
using Com.Zenvelin.AppInteraction.Windows;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard;
using EventCore;
using log4net;
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Com.Zenvelin.AppInteraction.UIControls
{
    /// <summary>
    /// PhotoThums.xaml 的交互逻辑
    /// </summary>
    public partial class PhotoThums : UserControl, IUIContent, IDisposable
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Callers can only assign this property. Reads inside the class fall back to the
        /// whiteboard canvas from SetFile when no page canvas was assigned, so by default
        /// DisplaySelectedPhoto's GotoPage goes to boardCanvas.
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
            set
            {
                pageCanvas = value;
            }
        }

        IPageCanvas pageCanvas;

        private WhiteBoardCanvas boardCanvas;

        public int TotalPicCount { get => listFiles.Items.Count; }//图片总数

        /// <summary>
        /// 是否已经初始化
        /// </summary>
        public bool IsInit
        {
            get
            {
                return isInit;
            }
        }
        bool isInit = false;

        private DispatcherTimer wheelStopTimer; //滚动停止定时器
        private bool isMoveInScroll = false;  //鼠标是否在滚动区域
        /// <summary>
        /// Looked up lazily because the part exists only after listFiles and its ScrollViewer have
        /// applied their templates. While it is missing, the getter returns null and searches again
        /// on the next read. MouseMove is hooked only on the read that caches the grid.
        /// </summary>
        private Grid GidScroll //滑块区域
        {
            get
            {
                if (gridScroll == null)
                {
                    var scrollViewer = listFiles.Template.FindName("scroll", listFiles) as ScrollViewer;
                    if (scrollViewer != null)
                    {
                        var gd = scrollViewer.Template.FindName("GridScroll", scrollViewer) as Grid;
                        if (gd != null)
                        {
                            this.gridScroll = gd;
                            gridScroll.MouseMove += GridScroll_MouseMove;
                        }
                        return gd;
                    }
                    return null;
                }
                return gridScroll;
            }
        }
        Grid gridScroll;
        /// <summary>
        /// Found the same way, as PART_VerticalScrollBar in the template of the ScrollViewer named
        /// scroll. MouseLeave and IsVisibleChanged are hooked once, when the bar is first cached.
        /// Every handler below checks for null because the lookup fails until the templates exist.
        /// </summary>
        private System.Windows.Controls.Primitives.ScrollBar VerScrollBar //滚动条
        {
            get
            {
                if (scrollBar == null)
                {
                    var scrollViewer = listFiles.Template.FindName("scroll", listFiles) as ScrollViewer;
                    if (scrollViewer != null)
                    {
                        var sbar = scrollViewer.Template.FindName("PART_VerticalScrollBar", scrollViewer) as System.Windows.Controls.Primitives.ScrollBar;
                        if (sbar != null)
                        {
                            this.scrollBar = sbar;
                            scrollBar.MouseLeave += ScrollBar_MouseLeave;
                            scrollBar.IsVisibleChanged += ScrollBar_IsVisibleChanged;
                        }
                        return sbar;
                    }
                    return null;
                }
                return scrollBar;
            }
        }
        System.Windows.Controls.Primitives.ScrollBar scrollBar;

        /// <summary>
        /// Position of the shown photo. DisplaySelectedPhoto reads this field and does not work out
        /// the page's position itself, so callers update it before calling.
        /// </summary>
        int index = 0;

        /// <summary>
        /// Toggle for a repeated click on the thumbnail already at index: true shows that photo,
        /// false calls the window's ReturnTakePhoto instead. See BtnOpenFile.
        /// </summary>
        private bool canDisplayPhoto = true;

        public PhotoThums()
        {
            InitializeComponent();
            Loaded += UiControl_Loaded;
            Unloaded += UiControl_Unloaded;
        }

        /// <summary>
        /// 设置文档对象
        /// </summary>
        /// <param name="boardCanvas">白板画布</param>
        public void SetFile(WhiteBoardCanvas boardCanvas)
        {
            // Null is ignored and leaves the previous canvas in place.
            if (boardCanvas != null)
            {
                this.boardCanvas = boardCanvas;
                DataContext = boardCanvas.CurFile;    
                if(boardCanvas != null)
                {
                    // These handlers copy boardCanvas.SlideIndex into the list selection when the
                    // list loads or changes visibility.
                    listFiles.IsVisibleChanged += PhotoThums_IsVisibleChanged;
                    listFiles.Loaded += ListFiles_Loaded;
                }                
            }
        }

        /// <summary>
        /// 下一页/上一页
        /// </summary>
        public async Task Page(bool next)
        {
            // Works on whatever FileContent is the DataContext, which either SetFile overload may
            // have set. With no FileContent, nothing moves.
            FileContent cureentContent = DataContext as FileContent;
            if(cureentContent!=null)
            {
                if(next)
                {
                    index++;
                }
                else
                {
                    index--;
                }
                log.Debug("Page:CurGotoIndex:" + index);
                // Stepping before the first photo or past the last one restores index and does nothing.
                if (index < 0 || index >= cureentContent.SlidePages.Count)
                {
                    index = next ? index - 1 : index + 1;
                    return;
                }
                var slidePage = cureentContent.SlidePages[index];
                await DisplaySelectedPhoto(slidePage);
            }
        }

        /// <summary>
        /// Only rebinds the list. It does not set boardCanvas, which Init, the scroll helpers and
        /// DisplaySelectedPhoto still need.
        /// </summary>
        public void SetFile(FileContent file)
        {
            DataContext = file;
        }

        public void Init()
        {
            if (isInit == true)
            {
                return;
            }
            // Set before the try, so a failure is logged once and not retried. For example, if
            // SetFile(WhiteBoardCanvas) has not run, reading boardCanvas.CurFile throws, and the
            // renumbering and timer are skipped until UnInit clears the flag.
            isInit = true;
            try
            {
                Window win = Window.GetWindow(this);
                win.Closed += new EventHandler(WindowClosed);
                boardCanvas.CurFile.SlidePages.CollectionChanged += SlidePages_CollectionChanged;
                UpdatePicSn();
                InitTimer();
            }
            catch (Exception e)
            {
                log.Error("Init", e);
            }
            // Runs even when the setup above failed, so no thumbnail is selected after Init.
            listFiles.SelectedIndex = -1;
        }

        /// <summary>
        /// Renumbers every page after any change to the collection, so NO matches the page's
        /// position. IndexOf returns the first match, so a page held twice gets the lower number
        /// both times.
        /// </summary>
        private void SlidePages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (SlidePage sp in boardCanvas.CurFile.SlidePages)
            {
                sp.NO = boardCanvas.CurFile.SlidePages.IndexOf(sp);
            }
        }

        /// <summary>
        /// Same numbering as the collection handler, run once by Init for the pages that were
        /// already present.
        /// </summary>
        public void UpdatePicSn()
        {
            foreach (SlidePage sp in boardCanvas.CurFile.SlidePages)
            {
                sp.NO = boardCanvas.CurFile.SlidePages.IndexOf(sp);
            }
        }

        /// <summary>
        /// Stops the timer only if Init ran, then clears the flag so the next Loaded runs Init
        /// again.
        /// </summary>
        public void UnInit()
        {
            if (isInit == true)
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
        /// 清空当前选中
        /// </summary>
        public void ClearSelectedPhoto()
        {
            listFiles.SelectedItem = null;
        }

        public void UiControl_Loaded(object sender, RoutedEventArgs e)
        {
            Init();
        }

        //窗口关闭时，释放资源
        void WindowClosed(object sender, EventArgs e)
        {
            Dispose();
        }

        public void UiControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Dispose();
        }

        //滚动到顶部
        public void ScollToTop()
        {
            // Installs a dispatcher context on the calling thread and posts the scroll to it. The
            // scroll therefore runs later on the application's dispatcher, not inside this call.
            System.Threading.SynchronizationContext.SetSynchronizationContext(
          new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
            System.Threading.SynchronizationContext.Current.Post((l) =>
            {
                var scrollViewr = listFiles.FindVisualChild<ScrollViewer>(false);
                if (scrollViewr != null)
                {
                    scrollViewr.ScrollToTop();
                }

            }, null);
        }

        //滚动到底部
        public void ScollToBottom()
        {
            log.Debug("ScollToBottom:");
            System.Threading.SynchronizationContext.SetSynchronizationContext(
           new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
            System.Threading.SynchronizationContext.Current.Post((l) =>
            {
                var scrollViewr = listFiles.FindVisualChild<ScrollViewer>(false);
                if (scrollViewr != null)
                {
                    scrollViewr.ScrollToBottom();
                    // Needs at least one page, since the last item is read at count - 1.
                    int count = boardCanvas.CurFile.SlidePages.Count;
                    listFiles.SelectedItem = boardCanvas.CurFile.SlidePages[count - 1];
                    // Index is set one past the last page. With 5 pages it becomes 5, so a
                    // following Page(false) shows page 4 and Page(true) goes to 6 and is reverted.
                    index = count;                   
                }
            }, null);
        }
        //滚动到选中
        public void ScollToItem()
        {
            log.Debug("ScollToItem:");
            System.Threading.SynchronizationContext.SetSynchronizationContext(
          new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
            System.Threading.SynchronizationContext.Current.Post((l) =>
            {
                var scrollViewr = listFiles.FindVisualChild<ScrollViewer>(false);
                if (scrollViewr != null)
                {
                    // Scrolls to whatever is selected when the posted callback runs, which is why
                    // DisplaySelectedPhoto sets SelectedItem first.
                    this.listFiles.ScrollIntoView(listFiles.SelectedItem);
                }
            }, null);
        }
        //重置图片选择
        public void RestartIni()
        {
            // Back to the starting state: index 0, and the next click on the current page shows
            // its photo.
            index = 0;
            canDisplayPhoto = true;
        }

        private void InitTimer()
        {
            if (wheelStopTimer == null)
            {
                // Created once and not started here. The wheel handler starts it and the tick
                // stops it.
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
                // Dropped so the next Init creates a fresh timer.
                wheelStopTimer = null;
            }
        }

        /// <summary>
        /// 点击缩略图，切换显示所选图片
        /// </summary>
        private async void BtnOpenFile(object sender, MouseButtonEventArgs e)
        {
            log.Debug("BtnOpenFile");
            // Returns while the left button reports Pressed, so only an event raised with the
            // button released goes on.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }
            // Takes the page from the data context of the element hit. If that data context is not
            // a SlidePage, the event is ignored.
            SlidePage sPage = (e.OriginalSource as FrameworkElement).DataContext as SlidePage;
            if(sPage==null)
            {
                return;
            }
            // A click on the page already at index toggles the photo. A click on another page
            // always shows it.
            var indexC = boardCanvas.CurFile.IndexOf(sPage);
            if(indexC == index)
            {                
                index = indexC;
                MainWindow win = Window.GetWindow(this) as MainWindow;
                if(win!=null)
                {
                    // While the camera is playing, the photo is shown whatever the toggle held.
                    if (win.camControl.IsPlaying)
                    {
                        canDisplayPhoto = true;
                    }
                    if (canDisplayPhoto)
                    {
                        await DisplaySelectedPhoto(sPage);
                    }
                    else
                    {
                        await win.ReturnTakePhoto(false);
                        listFiles.SelectedItem = null;
                    }
                    // Trace with the camera not playing: clicking page 2 while index is 0 shows it
                    // and sets the flag false. Clicking page 2 again calls ReturnTakePhoto(false),
                    // clears the selection and sets the flag true. A third click shows the photo
                    // again. If the window is not a MainWindow, nothing happens and the flag
                    // stays.
                    canDisplayPhoto = !canDisplayPhoto;
                }                
            }
            else
            {
                index = indexC;
                await DisplaySelectedPhoto(sPage);
                // False, so a second click on this same page takes the other branch of the toggle.
                canDisplayPhoto = false;
            }            
        }

        /// <summary>
        /// 显示所选择的图片
        /// </summary>
        public async Task DisplaySelectedPhoto(SlidePage file, bool isReLoad = false)
        {   
            // The canvas and list selection are set before ScollToItem, because ScollToItem
            // scrolls to SelectedItem. The camera window's DisplayPhoto is awaited before the
            // ChangePhotoEventMsg carrying index is raised.
            boardCanvas.SlideIndex = index;
            boardCanvas.SelectAtom = null;
            PageCanvas.GotoPage(index);
            listFiles.SelectedItem = file;
            ScollToItem();
            await GlobalProperty.Instance.CameraWin.DisplayPhoto(file.SnapThumbsFilePath, index);
            EventBus.GetInstance().AsycTriggerAction<ChangePhotoEventMsg>(new ChangePhotoEventMsg() { Index = index });
            GernerMethod.SendDotModel(Com.Zenvelin.Dot.DotOperaType.PHOTO_SWITCH);
        }

        /// <summary>
        /// 关闭popup窗口
        /// </summary>
        private void ClosePopup(object sender, RoutedEventArgs e)
        {
            // Walks up the visual tree to the enclosing AltimeterWhiteBoardControl. Outside one,
            // the click does nothing.
            AltimeterWhiteBoardControl whiteboard = ControlsTool.FindVisualParent<AltimeterWhiteBoardControl>(this);
            if (whiteboard != null)
            {
                whiteboard.ShowPopup(false);
            }
        }

        private void ListFilesScrollChanged(object sender, ScrollChangedEventArgs e)
        {

        }

        int lastSlideCount;//视图可见时，上次个数变化时，列表滚动到选中位置
        /// <summary>
        /// Fires on both showing and hiding. Once the list is loaded, it selects the thumbnail at
        /// the canvas's SlideIndex.
        /// </summary>
        private void PhotoThums_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
           if(listFiles.IsLoaded)
            {
                listFiles.SelectedIndex = boardCanvas.SlideIndex;
            }
        }

        /// <summary>
        /// Syncs the selection on load, since the visibility handler skips a list that is not
        /// loaded yet.
        /// </summary>
        private void ListFiles_Loaded(object sender, RoutedEventArgs e)
        {
            listFiles.SelectedIndex = boardCanvas.SlideIndex;
            Console.WriteLine("ListFiles_Loaded:"+listFiles.SelectedIndex);
        }

        private void ListFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            log.Debug("ListFiles_SelectionChanged:");
        }


        private void WheelStopTimer_Tick(object sender, EventArgs e)
        {
            // Nothing to hide until the template parts exist.
            if (VerScrollBar == null)
            {
                return;
            }
            // While the pointer is in the scroll region, the timer keeps ticking every 400 ms. It
            // stops only after hiding a visible bar.
            if (isMoveInScroll == false)
            {
                if (VerScrollBar.Visibility == Visibility.Visible)
                {
                    VerScrollBar.Visibility = Visibility.Hidden;
                    wheelStopTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Moving over the hint grid reveals the bar. The bar's visibility handler then hides the
        /// grid.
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
        /// Leaving the bar hides it, which brings the hint grid back through
        /// ScrollBar_IsVisibleChanged.
        /// </summary>
        private void ScrollBar_MouseLeave(object sender, MouseEventArgs e)
        {
            isMoveInScroll = false;
            if (VerScrollBar != null)
            {
                VerScrollBar.Visibility = Visibility.Hidden;
            }
        }

        private void ScrollBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Keeps the hint grid and the bar from showing together. Reading GidScroll here is
            // also what first caches the grid and hooks its MouseMove.
            if (VerScrollBar != null && GidScroll != null)
            {
                if (VerScrollBar.Visibility == Visibility.Hidden)
                {
                    GidScroll.Visibility = Visibility.Visible;
                }
                if (VerScrollBar.Visibility == Visibility.Visible)
                {
                    GidScroll.Visibility = Visibility.Hidden; //滚动条提示和滚动条显示重叠，取消滚动条显示
                }
            }
        }

        private void ListFiles_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Any non-zero delta shows the bar and starts the 400 ms timer whose tick hides it
            // again.
            if (Math.Abs(e.Delta) > 0)
            {
                if (VerScrollBar != null)
                {
                    VerScrollBar.Visibility = Visibility.Visible;
                    wheelStopTimer.Start();
                }
            }
        }

        private void bdBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            // Skipped while a stylus is over the control, so pen hovering does not change the
            // thumbnail border.
            if (IsStylusOver)
            {
                return;
            }
            var border = e.Source as Border;
            if (border != null)
            {
                // Set as a resource reference, so the brush follows later changes to that
                // resource. MouseLeave puts back the other resource.
                border.SetResourceReference(Border.BorderBrushProperty, "Brushes.Brand.Main");
            }
        }

        private void bdBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            if (IsStylusOver)
            {
                return;
            }
            var border = e.Source as Border;
            if (border != null)
            {
                border.SetResourceReference(Border.BorderBrushProperty, "Brushes.Border.03");
            }
        }

        private void listFiles_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            log.Debug("listFiles_IsVisibleChanged:");
            // Only showing the list does anything. A page count above lastSlideCount returns early
            // without storing the count. Otherwise the count is stored and the selection is
            // scrolled into view.
            if (Object.Equals(e.NewValue, true))
            {
                if(boardCanvas.CurFile.SlidePages.Count > lastSlideCount)
                {
                    return;
                }
                lastSlideCount = boardCanvas.CurFile.SlidePages.Count;
                ScollToItem();
            }
        }
    }
}
