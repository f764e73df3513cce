/*
 * Hosts one 3D solid (cube, cone or cylinder control) and connects the window's toolbar to it:
 * mode and brush radio buttons, unfold animations, undo/redo through the solid's Steps history,
 * size text boxes, a zoom slider and drag-to-pan. The constructor must run in a fixed order:
 * storyboards and saved JSON first, then InitializeComponent, AddGeometry to build and host the
 * control, InitGeometry to hook its callbacks, InitInfo to restore brush and unfold state, and
 * finally InitViewPort3DInfo. Inserting serializes the solid and raises InsertClick, but if an
 * animation is playing it first fast-forwards it and waits on an AutoResetEvent that the
 * storyboard-completed callback signals. Closing is deferred: the first Close is cancelled while a
 * fade-out plays, and the storyboard's Completed handler calls Close again.
 */
using log4net;
using RG.WPF.SolidGeometry.Constans;
using RG.WPF.SolidGeometry.Controls;
using RG.WPF.SolidGeometry.Model;
using RG.WPF.SolidGeometry.Utils;
using RG.WPF.Toolkit.Base;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace RG.WPF.SolidGeometry
{
    /// <summary>
    /// Interaction logic for GeometryWindow.xaml
    /// </summary>
    public partial class GeometryWindow : Window, IClassToolWindow
    {
        #region Event

        /// <summary>
        /// Bubbling event raised by OnInsert; its InsertInfoEventArgs carry GeometryType and the
        /// string from GetGeometryInfoAsync, which subscribers use to insert the solid.
        /// </summary>
        public static readonly RoutedEvent InsertClickEvent = EventManager.RegisterRoutedEvent("InsertClick", RoutingStrategy.Bubble, typeof(InsertInfoEventHandler), typeof(GeometryWindow));

        public event InsertInfoEventHandler InsertClick
        {
            add { AddHandler(InsertClickEvent, value); }
            remove { RemoveHandler(InsertClickEvent, value); }
        }

        /// <summary>
        /// Raised by Cancel and by BtnClose_Click. Raising it does not call Close in this class, so
        /// closing is left to whoever handles it.
        /// </summary>
        public static readonly RoutedEvent CloseClickEvent = EventManager.RegisterRoutedEvent("CloseClick", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventHandler>), typeof(GeometryWindow));

        public event RoutedEventHandler CloseClick
        {
            add { AddHandler(CloseClickEvent, value); }
            remove { RemoveHandler(CloseClickEvent, value); }
        }

        #endregion

        #region DependencyProperties

        /// <summary>
        /// Current interaction mode, defaulting to Stretch; OnModeChanges runs on each change.
        /// </summary>
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof(GeometryMode), typeof(GeometryWindow), new PropertyMetadata(GeometryMode.Stretch, OnModeChanges));

        public GeometryMode Mode
        {
            get { return (GeometryMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        #region 变形模式变更回调

        /// <summary>
        /// Only acts when leaving Unfold for a mode other than Fill: Unfold→Rotate clears
        /// UnfoldIndex to 0 and hides spExpand, while Unfold→Fill keeps the unfold panel so a net
        /// can be painted.
        /// </summary>
        private static void OnModeChanges(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!((d is GeometryWindow self) && e.OldValue.Equals(GeometryMode.Unfold) && !e.NewValue.Equals(GeometryMode.Fill)))
                return;
            self.UnfoldIndex = default(int);
            self.spExpand.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region 选择画笔模式变更回调

        /// <summary>
        /// One-based index of the selected RadioButton named Brush1, Brush2, …; 0 (the default)
        /// means no brush chosen yet, which GeometryMode_Switch treats as 1.
        /// </summary>
        public static readonly DependencyProperty BrushIndexProperty =
          DependencyProperty.Register("BrushIndex", typeof(int), typeof(GeometryWindow));

        public int BrushIndex
        {
            get => (int)GetValue(BrushIndexProperty);
            set => SetValue(BrushIndexProperty, value);
        }

        #endregion

        #region 选择展开模式变更回调

        /// <summary>
        /// Tag of the unfold animation that is open; 0 means the solid is folded, and
        /// OnStoryboardCompleted re-enables the stretch and rotate buttons only in that state.
        /// </summary>
        public static readonly DependencyProperty UnfoldIndexProperty =
           DependencyProperty.Register("UnfoldIndex", typeof(int), typeof(GeometryWindow));

        public int UnfoldIndex
        {
            get => (int)GetValue(UnfoldIndexProperty);
            set => SetValue(UnfoldIndexProperty, value);
        }

        #endregion

        #region 展开模式

        /// <summary>
        /// Copied from Geometry.UnfoldList in InitGeometry.
        /// </summary>
        public static readonly DependencyProperty UnfoldListProperty =
           DependencyProperty.Register("UnfoldList", typeof(int), typeof(GeometryWindow));

        public int UnfoldList
        {
            get => (int)GetValue(UnfoldListProperty);
            set => SetValue(UnfoldListProperty, value);
        }

        #endregion

        #region Type

        public GeometryType GeometryType { get; set; }

        #endregion

        #region ViewModel

        public GeometryWindowViewModel ViewModel { get; set; }

        #endregion

        #endregion

        #region fields

        readonly ILog log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Anchor of the current pan drag in ScrollViewer coordinates. Press handlers set it,
        /// release handlers reset it to NaNPoint, and CalculateScroll does nothing while it is NaN.
        /// </summary>
        System.Windows.Point lastPoint = new System.Windows.Point(0, 0);

        static readonly Point NaNPoint = new Point(double.NaN, double.NaN);

        /// <summary>
        /// Null when the constructor got no usable saved info; InitInfo then returns without
        /// restoring anything.
        /// </summary>
        ISaveInfo Saveinfo;

        private IBaseGeometry Geometry;

        //展开动画
        private Storyboard showStoryboard;
        //合窗动画
        private Storyboard closeStoryboard;
        //合窗动画是否播放完毕
        private bool isCloseStoryboardCompleted = false;
        //标记内导航条是否被捕获
        private bool isInnerCaptured = false;
        //防止多次插入
        private object lockObject = new object();
        //automatic reset
        AutoResetEvent auto = new AutoResetEvent(false);

        #endregion

        #region ctor
        /// <summary>
        /// Size of grdHost in the normal window state, restored when leaving maximized.
        /// </summary>
        private const double DefaultWidth = 970;
        private const double DefaultHeight = 656;
        /// <summary>
        /// Stretch operation being recorded by UpdateGeometryState before it is pushed to
        /// Geometry.Steps.
        /// </summary>
        private Operation operation;
        private int insertCount = 0;

        /// <summary>
        /// Default window shows a cube with no saved info.
        /// </summary>
        public GeometryWindow() : this(GeometryType.Cube)
        {
        }

        public GeometryWindow(GeometryType type) : this("", type)
        {

        }

        /// <summary>
        /// info is the JSON string of a saved solid. When it deserializes to a non-null ISaveInfo,
        /// its Type overrides the type argument, so reopening a saved cone builds a cone whatever
        /// type was passed.
        /// </summary>
        public GeometryWindow(string info, GeometryType type = GeometryType.Cube)
        {
            // Any exception while loading storyboards or parsing info is logged and construction
            // carries on, leaving Saveinfo null.
            try
            {
                //加载渐显动画
                showStoryboard = (Application.Current.Resources["RG.Storyboard.Window.Show.FadeIn"] as Storyboard).Clone();
                //加载渐隐动画
                closeStoryboard = (Application.Current.Resources["RG.Storyboard.Window.Close.FadeOut"] as Storyboard).Clone();
                // The flag is set before Close so that OnClosing sees the animation as finished
                // and lets this second close proceed.
                closeStoryboard.Completed += (sender, e) =>
                {
                    //动画播放完毕
                    isCloseStoryboardCompleted = true;
                    //关闭窗口
                    Close();
                };

                //设置类型
                GeometryType = type;
                //设置数据
                Saveinfo = JsonConvert.DeserializeObject<ISaveInfo>(info);
                //设置图形基类
                if (Saveinfo != null) GeometryType = type = Saveinfo.Type;
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            // Must come before AddGeometry and InitGeometry, which use named XAML elements such as
            // GeometryGrid, ScrollViewer and SizeZ.
            InitializeComponent();

            // Null if the XAML DataContext is not a GeometryWindowViewModel;
            // UpdateViewboxCanvasSize relies on it.
            ViewModel = DataContext as GeometryWindowViewModel;


            //根据类型创建对应控件
            Geometry = AddGeometry(type) ?? new CubeViewport3D();

            Geometry.IsNotPPTPlugin = false;
            //监听内部捕获状态
            Geometry.BaseViewModel.OnCaptured = () => isInnerCaptured = true;
            // While the solid's own view model holds capture, isInnerCaptured is true and the
            // ScrollViewer pan handlers ignore input.
            Geometry.BaseViewModel.OnReleased = (b) => isInnerCaptured = false;
            //初始化元素
            InitGeometry(Geometry);
            //初始化数据
            InitInfo(Saveinfo);
            //初始化视口
            Geometry.InitViewPort3DInfo(info);

            // 延时后隐藏加载
            CommonUtil.StartTimer(1, () =>
            {
                // The loading overlay is collapsed once the timer fires, on whatever thread
                // CommonUtil.StartTimer invokes its callback.
                loading.Visibility = Visibility.Collapsed;
            });
        }


        /// <summary>
        /// UI加载
        /// </summary>
        public new void Show()
        {
            //透明
            this.Opacity = 0;
            //显示出来
            base.Show();
            //执行渐现动画
            showStoryboard.Begin(this,true);
        }

        /// <summary>
        /// 关闭时执行
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(CancelEventArgs e)
        {
            //如果动画没有播放完毕
            e.Cancel = !isCloseStoryboardCompleted;

            // The first close attempt is cancelled and starts the fade-out; the storyboard's
            // Completed handler then calls Close again with the flag set, so the window closes
            // only after the fade.
            if (!isCloseStoryboardCompleted)
            {
                //执行关闭渐隐效果
                closeStoryboard.Begin(this,true);
            }
        }

        #endregion
        #region private methods

        #region mouseDown

        /// <summary>
        /// Lets the borderless window be dragged by the left mouse button.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }

        #endregion

        /// <summary>
        /// Creates the control for the type, centres it in GeometryGrid and hooks the pan handlers
        /// on ScrollViewer. Unknown types return null before anything is added or hooked.
        /// </summary>
        public IBaseGeometry AddGeometry(GeometryType type)
        {
            //创建几何图形
            IBaseGeometry geometry = null;

            switch (type)
            {
                case GeometryType.Cube:
                    geometry = new CubeViewport3D() as IBaseGeometry;
                    break;
                case GeometryType.Cone:
                    geometry = new ConeViewport3D() as IBaseGeometry;
                    break;
                case GeometryType.Cylinder:
                    geometry = new CylinderViewport3D() as IBaseGeometry;
                    break;
                default:
                    return null;
            }

            var elem = geometry as UserControl;
            elem.VerticalAlignment = VerticalAlignment.Center;
            elem.HorizontalAlignment = HorizontalAlignment.Center;

            // Each call adds another set of subscriptions to the same ScrollViewer.
            ScrollViewer.StylusUp += ScrollViewer_StylusUp;
            ScrollViewer.StylusMove += ScrollViewer_StylusMove;
            ScrollViewer.PreviewStylusDown += ScrollViewer_PreviewStylusDown;
            ScrollViewer.MouseUp += ScrollViewer_MouseUp;
            ScrollViewer.MouseMove += ScrollViewer_MouseMove;
            ScrollViewer.PreviewMouseLeftButtonDown += ScrollViewer_PreviewMouseLeftButtonDown;

            GeometryGrid.Children.Add(elem);

            return geometry;
        }

        /// <summary>
        /// The parameter shadows the Geometry field, so the callbacks below capture this argument.
        /// </summary>
        private void InitGeometry(IBaseGeometry Geometry)
        {
            //监听画布大小变化
            GeometryGrid.SizeChanged += GeometryGrid_SizeChanged;
            //监听球体运转状态变化
            Geometry.OnSphereRotate = (b) => SphereRotateMode(b);

            //监听图形大小变更
            Geometry.On3DSizeChanged = (size) =>
            {
                // Sizes are shown as whole numbers; UpdateGeometryState reads them back as
                // integers.
                SizeX.Text = Math.Round(size.X).ToString();
                SizeY.Text = Math.Round(size.Y).ToString();
                SizeZ.Text = Math.Round(size.Z).ToString();
            };

            //动画结束回调
            Geometry.OnStoryboardCompleted = () =>
            {
                // Releases the background task in BtnInsert_Click that waits for a fast-forwarded
                // animation to end.
                if (Geometry.IsFastforward) auto.Set();

                // While an unfold animation is open, stretch and rotate stay disabled.
                if (UnfoldIndex != 0) return;

                rbnStretch.IsEnabled = rbnRotate.IsEnabled = true;
            };

            // 是否有展开动画
            UnfoldList = Geometry.UnfoldList;
            // The control's Title feeds the window title, the fold button text and the check
            // below.
            Title = Geometry.Title;
            // 设置底部按钮名
            Put_Button.Content = "收起" + Title;

            // Only the cube keeps the third size box visible; the other solids show just X and Y.
            if (!"立方体".Equals(Title))
            {
                SizeZ.Visibility = Visibility.Collapsed;
            }
        }

        private void InitInfo(ISaveInfo Saveinfo)
        {
            if (Saveinfo == null)
            {
                return;
            }

            // Restores the saved fill colour as the selected brush radio button.
            SelectBrush(Saveinfo?.DefaulFill);

            if (Saveinfo.IsUnfold)
            {
                spExpand.Visibility = Visibility.Visible;
                rbnStretch.IsEnabled = false;
                rbnRotate.IsEnabled = false;
                // A saved Animation of 0 still opens unfold index 1, since 0 would mean folded.
                UnfoldIndex = Saveinfo.Animation == default(int) ? 1 : Saveinfo.Animation;
                // Setting Unfold here leaves UnfoldIndex alone, because OnModeChanges only resets
                // it when leaving Unfold.
                Mode = GeometryMode.Unfold;
            }
            else
            {
                // Not unfolded: applies the current Mode (Stretch unless changed) without
                // animation.
                Geometry.SetMode(Mode, false);
            }
        }

        /// <summary>
        /// Compares the brush's string form with the Background of Brush1 to Brush10 and selects
        /// the first match; a solid brush of #FFFF0000 selects whichever radio button has that
        /// exact background. With no match, BrushIndex keeps its previous value.
        /// </summary>
        public void SelectBrush(Brush brush)
        {
            if (brush == null) return;

            for (int i = 1; i <= 10; i++)
            {
                String name = string.Format("Brush{0}", i);
                var radio = FindName(name) as RadioButton;
                if (radio?.Background != null && radio.Background.ToString().Equals(brush.ToString()))
                {
                    BrushIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Raises CloseClick exactly as the close button does.
        /// </summary>
        public new void Cancel()
        {
            RaiseEvent(new RoutedEventArgs(CloseClickEvent, this));
        }

        public async Task<String> GetGeometryInfoAsync()
        {
            return await Geometry.GetViewPort3DInfoAsync();
        }

        /// <summary>
        /// Callback for history undo: restores the operation's Mode and, for unfold steps, the
        /// state before it. A null OldInfo means the solid was folded, so the panel is hidden and
        /// stretch and rotate are re-enabled.
        /// </summary>
        private void Undo(Operation operation)
        {
            Mode = operation.Mode;
            Geometry?.SetMode(Mode, false);
            if (operation.Type == OperationType.Unfold)
            {
                if (operation.OldInfo != null)
                    UnfoldIndex = operation.OldInfo.Animation;
                spExpand.Visibility = (operation.OldInfo == null ? Visibility.Collapsed : Visibility.Visible);
                rbnStretch.IsEnabled = (operation.OldInfo == null);
                rbnRotate.IsEnabled = (operation.OldInfo == null);
            }
        }
        #endregion

        #region ButtonEvent

        /// <summary>
        /// While an animation plays, undo goes through UndoFast; otherwise it pops a step only when
        /// Steps has one.
        /// </summary>
        private void BtnUndo_Click(object sender, RoutedEventArgs e)
        {
            if (Geometry.Playing)
            {
                Geometry.UndoFast(Undo);
                return;
            }
            if (Geometry.Steps.HasLast())
            {
                Geometry.Steps.Undo(Undo);
            }
        }

        /// <summary>
        /// Redo is ignored while an animation plays. The callback mirrors Undo but applies NewInfo,
        /// the state after the step.
        /// </summary>
        private void BtnRedo_Click(object sender, RoutedEventArgs e)
        {
            if (Geometry.Steps.HasNext() && !Geometry.Playing)
            {
                Geometry.Steps.Recover((operation) =>
                {
                    Mode = operation.Mode;
                    Geometry?.SetMode(Mode, false);
                    if (operation.Type == Utils.OperationType.Unfold)
                    {
                        if (operation.NewInfo != null)
                            UnfoldIndex = operation.NewInfo.Animation;
                        spExpand.Visibility = (operation.NewInfo == null ? Visibility.Collapsed : Visibility.Visible);
                        rbnStretch.IsEnabled = (operation.NewInfo == null);
                        rbnRotate.IsEnabled = (operation.NewInfo == null);
                    }
                });
            }
        }

        /// <summary>
        /// Toggles maximized: the host fills the work area with square corners and no margins;
        /// restoring brings back DefaultWidth × DefaultHeight, the margins and the rounded corners.
        /// </summary>
        private void BtnMaxWindow_Button(object sender, RoutedEventArgs e)
        {
            //最大只窗口，Width=窗口宽度
            if (System.Windows.WindowState.Maximized != WindowState)
            {
                grdHost.Width = SystemParameters.WorkArea.Width;
                grdHost.Height = SystemParameters.WorkArea.Height;
                WindowUtil.MaxWindow(this);
                vbHost.Margin = new Thickness(0);
                grdHost.Margin = new Thickness(0);
                bdrTop.CornerRadius = new CornerRadius(0);
                bdrBottom.CornerRadius = new CornerRadius(0);
            }
            else //恢复
            {
                grdHost.Width = DefaultWidth;
                grdHost.Height = DefaultHeight;
                WindowState = System.Windows.WindowState.Normal;
                vbHost.Margin = new Thickness(30);
                grdHost.Margin = new Thickness(5);
                bdrTop.CornerRadius = new CornerRadius(10, 10, 0, 0);
                bdrBottom.CornerRadius = new CornerRadius(0, 0, 10, 10);
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(CloseClickEvent, this));
        }

        /// <summary>
        /// Rejects any typed text that contains a non-digit, so "12" is accepted and "1.5" or "-3"
        /// is not.
        /// </summary>
        private void Text_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        //文本框回车事件
        private void Text_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return || !(e.OriginalSource is System.Windows.Controls.TextBox))
                return;
            e.Handled = true;
            // Marking Enter as handled stops it from reaching other handlers before the typed size
            // is applied.
            UpdateGeometryState(e.OriginalSource);
        }

        //文本框失去焦点
        private void Text_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateGeometryState(e.OriginalSource);
        }

        private void BtnInitView_Click(object sender, RoutedEventArgs e)
        {
            Slider.Value = 300;//初始视图是原图的3倍大
            UpdateViewboxCanvasSize();//Viewbox视图加大
            ViewboxCanvas.Margin = new Thickness(0, 0, 0, 0);
            UpdateScale();//图形放大
        }

        /// <summary>
        /// Canvas size is the grid's actual size times slider percent: a 800×500 grid at 300 gives
        /// a 2400×1500 canvas.
        /// </summary>
        private void UpdateViewboxCanvasSize()
        {
            ViewModel.SliderValue = Slider.Value;
            ViewboxCanvas.Width = GeometryGrid.ActualWidth * (ViewModel.SliderValue / 100);//初始视图大小
            ViewboxCanvas.Height = GeometryGrid.ActualHeight * (ViewModel.SliderValue / 100);
        }

        private void BtnAddView_Click(object sender, RoutedEventArgs e)
        {
            // Snaps down to a multiple of 10 and then adds 10: 237 becomes 240 and 240 becomes
            // 250. The Slider's own Minimum and Maximum bound the result.
            Slider.Value = (((int)Slider.Value / 10) * 10) + 10;
            UpdateViewboxCanvasSize();
            UpdateScale();//放大
        }

        private void BtnSubView_Click(object sender, RoutedEventArgs e)
        {
            // Snaps down and subtracts 10, so 237 becomes 220 rather than 230.
            Slider.Value = (((int)Slider.Value / 10) * 10) - 10;
            UpdateViewboxCanvasSize();
            UpdateScale();//缩小
        }

        private void GeometryGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateViewboxCanvasSize();  //调整画布大小
        }

        private void Slider_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Rounds to the nearest multiple of 10 while dragging: 236 becomes 240 and 234 becomes
            // 230.
            Slider.Value = Math.Round(Slider.Value / 10) * 10;
            UpdateViewboxCanvasSize(); //调整画布大小
            UpdateScale();             //调整比例
        }

        private void ScrollViewer_StylusUp(object sender, StylusEventArgs e)
        {
            lastPoint = NaNPoint;
        }

        private void ScrollViewer_StylusMove(object sender, StylusEventArgs e)
        {
            // Panning is suppressed while the solid holds capture or is in sphere rotation.
            if (isInnerCaptured || Geometry.BaseViewModel.InSphereRotate) return;
            CalculateScroll(e.GetPosition(ScrollViewer));
        }

        private void ScrollViewer_PreviewStylusDown(object sender, StylusDownEventArgs e)
        {
            if (isInnerCaptured || Geometry.BaseViewModel.InSphereRotate) return;
            lastPoint = e.GetPosition(ScrollViewer);
        }

        private void ScrollViewer_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Stylus input also raises promoted mouse events, so the mouse handlers bail out while
            // a stylus is over the ScrollViewer and leave tracking to the stylus handlers.
            if (ScrollViewer.IsStylusOver) return;
            lastPoint = NaNPoint;
        }

        private void ScrollViewer_MouseMove(object sender, MouseEventArgs e)
        {
            if (ScrollViewer.IsStylusOver || isInnerCaptured || Geometry.BaseViewModel.InSphereRotate) return;
            // Mouse panning needs the left button held.
            if (e.LeftButton != MouseButtonState.Pressed) return;
            CalculateScroll(e.GetPosition(ScrollViewer));
        }

        private void ScrollViewer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ScrollViewer.IsStylusOver || isInnerCaptured || Geometry.BaseViewModel.InSphereRotate) return;
            lastPoint = e.GetPosition(ScrollViewer);
        }

        /// <summary>
        /// A visual can have only one parent, so ViewboxCanvas is removed from one container before
        /// being added to the other. During sphere rotation it sits in grdGeometry, outside the
        /// ScrollViewer.
        /// </summary>
        private void SphereRotateMode(bool isSphereRotate)
        {
            //如果在球形自动旋转状态,使图形跳出ScrollView控件
            if (isSphereRotate)
            {
                GridCanvas.Children.Remove(ViewboxCanvas);
                grdGeometry.Children.Add(ViewboxCanvas);
            }
            else
            {
                grdGeometry.Children.Remove(ViewboxCanvas);
                GridCanvas.Children.Add(ViewboxCanvas);
            }
        }

        /// <summary>
        /// Moves the view by the distance since the last point: last (100,100) and current (90,105)
        /// give deltas 10 and -5, so the margin shifts by 20 and -10 and the scroll offsets by +10
        /// and -5, after which the current point becomes the anchor.
        /// </summary>
        private void CalculateScroll(System.Windows.Point point)
        {
            if (double.IsNaN(lastPoint.X) || double.IsNaN(lastPoint.Y)) return;

            var deltaX = lastPoint.X - point.X;
            var deltaY = lastPoint.Y - point.Y;
            if (deltaX == 0 && deltaY == 0) return;

            //移动画布
            UpdateMargin(deltaX * 2, deltaY * 2, ViewboxCanvas);
            //移动滑动条
            ScrollViewer.ScrollToHorizontalOffset(ScrollViewer.HorizontalOffset + deltaX);
            ScrollViewer.ScrollToVerticalOffset(ScrollViewer.VerticalOffset + deltaY);

            //更新最后点的位置
            lastPoint = point;
        }

        /// <summary>
        /// Shifts the element by moving margin between opposite sides so that one side of each pair
        /// stays 0. With Left 30, Right 0 and x = 50, the else branch gives Left = -20, which moves
        /// to Right = 20 and Left = 0.
        /// </summary>
        private void UpdateMargin(double x, double y, FrameworkElement element)
        {
            double marginRight = element.Margin.Right;
            double marginLeft = element.Margin.Left;
            double marginTop = element.Margin.Top;
            double marginBottom = element.Margin.Bottom;

            double deltaX = Math.Abs(x);
            double deltaY = Math.Abs(y);

            if (x > 0)
            {
                //向右方拖拉
                if (element.Margin.Right >= 0 && element.Margin.Left == 0)
                {
                    //刚刚开始向右方拖拉
                    marginRight = element.Margin.Right + deltaX;
                    marginLeft = 0;
                }
                else
                {
                    //继续向右方拖拉
                    marginLeft = element.Margin.Left - deltaX;
                    if (marginLeft <= 0)
                    {
                        marginRight = -marginLeft;
                        marginLeft = 0;
                    }
                }
            }
            else if (x < 0)
            {
                //向左拖拉
                if (element.Margin.Left >= 0 && element.Margin.Right == 0)
                {
                    //刚刚向左方拖拉
                    marginLeft = element.Margin.Left + deltaX;
                    marginRight = 0;
                }
                else
                {
                    //继续向左方拖拉
                    marginRight = element.Margin.Right - deltaX;
                    if (marginRight <= 0)
                    {
                        marginLeft = -marginRight;
                        marginRight = 0;
                    }
                }
            }

            // Vertical counterpart of the horizontal logic, trading margin between Bottom and Top.
            if (y > 0)
            {
                //向上方拖拉
                if (element.Margin.Bottom >= 0 && element.Margin.Top == 0)
                {
                    //刚刚向上方拖拉
                    marginBottom = element.Margin.Bottom + deltaY;
                    marginTop = 0;
                }
                else
                {
                    //继续向上方拖拉
                    marginTop = element.Margin.Top - deltaY;
                    if (marginTop <= 0)
                    {
                        marginBottom = -marginTop;
                        marginTop = 0;
                    }
                }
            }
            else if (y < 0)
            {
                //向下方拖拉
                if (element.Margin.Top >= 0 && element.Margin.Bottom == 0)
                {
                    //刚刚向下方拖拉
                    marginTop = element.Margin.Top + deltaY;
                    marginBottom = 0;
                }
                else
                {
                    //继续向下方拖拉
                    marginBottom = element.Margin.Bottom - deltaY;
                    if (marginBottom <= 0)
                    {
                        marginTop = -marginBottom;
                        marginBottom = 0;
                    }
                }
            }

            //更新画布视图
            element.Margin = new Thickness(marginLeft, marginTop, marginRight, marginBottom);
        }

        /// <summary>
        /// The RadioButton's Tag must name a GeometryMode, or Enum.Parse throws. Every switch
        /// resets the cursors to the arrow. Entering Fill selects brush 1 if none was chosen,
        /// paints every face with it and sets the matching paint cursor.
        /// </summary>
        private void GeometryMode_Switch(object sender, RoutedEventArgs e)
        {
            var btn = e.OriginalSource as RadioButton;
            if (btn != null)
            {
                this.Mode = (GeometryMode)Enum.Parse(typeof(GeometryMode), btn.Tag.ToString());
                Geometry?.SetMode(Mode, true);
                Cursor = Cursors.Arrow;
                GeometryGrid.Cursor = Cursors.Arrow;
                ScrollViewer.Cursor = GeometryGrid.Cursor;
                if (Mode == GeometryMode.Fill)
                {
                    BrushIndex = BrushIndex == 0 ? 1 : BrushIndex;
                    Geometry?.SetBrushe((FindName(string.Format("Brush{0}", BrushIndex)) as RadioButton).Background, FillType.All);
                    UpdateFillCorosr();
                }
            }
        }

        /// <summary>
        /// The Tag is the animation index. If OpenAnimation refuses, for example while another
        /// animation runs, UnfoldIndex is set to 0 and back, which raises two change notifications
        /// so anything bound to it is refreshed to the still-open index.
        /// </summary>
        private void GeometryExpand_Click(object sender, RoutedEventArgs e)
        {
            var btn = e.OriginalSource as RadioButton;
            if (btn != null)
            {
                int animationIndex = int.Parse(btn.Tag.ToString());
                if (Geometry.OpenAnimation(animationIndex))
                {
                    spExpand.Visibility = Visibility.Visible;
                    rbnStretch.IsEnabled = false;
                    rbnRotate.IsEnabled = false;
                    UnfoldIndex = animationIndex;
                }
                else
                {
                    //解决动画未完成不能切换的问题
                    var last = UnfoldIndex;
                    UnfoldIndex = 0;
                    UnfoldIndex = last;
                }
            }
        }

        private void GeometryBrush_Click(object sender, RoutedEventArgs e)
        {
            var btn = e.OriginalSource as RadioButton;
            if (btn != null)
            {
                // Index 9 paints with BrushUtil.DefaultBrush instead of the button's background,
                // matching the no-colour cursor in UpdateFillCorosr.
                BrushIndex = int.Parse(btn.Tag.ToString());
                var brush = BrushIndex != 9 ? btn.Background : BrushUtil.DefaultBrush;
                Geometry?.SetBrushe(brush, FillType.All);
                UpdateFillCorosr();
            }
        }

        private void BtnRandomFill_Click(object sender, RoutedEventArgs e)
        {
            Geometry.RandomFill();
        }

        private void GeometryFold_Click(object sender, RoutedEventArgs e)
        {
            // Clears unfold state only when the solid accepted the fold request.
            if (Geometry.PutAnimation())
            {
                UnfoldIndex = default(int);
                spExpand.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// InInserting blocks a second insert. When an animation plays, it is fast-forwarded and a
        /// pool thread waits for OnStoryboardCompleted to signal auto before inserting; the lock
        /// covers only this synchronous part, not the waiting task.
        /// </summary>
        private void BtnInsert_Click(object sender, RoutedEventArgs e)
        {
            lock (lockObject)
            {
                if (Geometry.InInserting) return;
                if (Geometry.Playing)
                {
                    Geometry.Fastforward();
                    Task.Run(() =>
                    {
                        auto.WaitOne();//等待动画结束
                        OnInsert();
                    });
                    return;
                }
                else
                    OnInsert();

            }

        }

        /// <summary>
        /// Called from the pool thread as well as the UI thread; when off the UI thread it
        /// re-enters itself through Dispatcher.Invoke, because it reads the solid and raises a
        /// routed event.
        /// </summary>
        private async void OnInsert()
        {
            // 是否在非UI线程中调用
            if (!CheckAccess())
            {
                Dispatcher.Invoke(() => OnInsert());
                return;
            }

            //没有在播放动画
            var info = await GetGeometryInfoAsync();

            // Subscribers receive the solid type and its serialized viewport info.
            RaiseEvent(new InsertInfoEventArgs(InsertClickEvent, this)
            {
                Type = GeometryType,
                Info = info
            });
        }

        #endregion

        private void BtnResetAngle_Click(object sender, RoutedEventArgs e)
        {
            // Resets the camera, refreshes which parts are visible and restores the viewport state
            // without animation.
            Viewport3DUtil.ResetCamera(Geometry.MainViewport, 10, 0);
            Geometry.BaseViewModel.UpdateGeometryVisiblity();
            Geometry.ResetViewportState(false);
        }

        private void GeometryFastforward_Click(object sender, RoutedEventArgs e)
        {
            Geometry.Fastforward();
        }
        #region updateStatus

        /// <summary>
        /// Expects ViewboxCanvas's first visual child to be a ContainerVisual with a
        /// ScaleTransform, and hands its ScaleX to the solid's view model as the current zoom.
        /// </summary>
        private void UpdateScale()
        {
            var v = VisualTreeHelper.GetChild(ViewboxCanvas, 0) as ContainerVisual;
            ScaleTransform scaleTransform = v.Transform as ScaleTransform;
            Geometry.BaseViewModel.Scale = scaleTransform.ScaleX;
        }

        //Textbox 的元素事件会导致重复调用
        private void UpdateGeometryState(object sender)
        {
            var txtBox = sender as TextBox;
            // Empty or non-integer text is ignored. The value is in hundredths: "150" sets a
            // height of 1.5.
            if (txtBox == null || !int.TryParse(txtBox.Text, out int value)) return;
            var d = value / 100.00;
            // The old Vector is captured before the change and the new one after, so the pushed
            // operation can be undone and redone through Steps.
            operation = new Operation()
            {
                Type = OperationType.Stretch,
                Stretch = new Recode<Vector3D>() { Old = Geometry.BaseViewModel.Vector }
            };

            if (txtBox == SizeX)
            {
                Geometry.BaseViewModel.XHeight = d;
                Geometry.ResetViewportState(false);
            }
            else if (txtBox == SizeY)
            {
                Geometry.BaseViewModel.YHeight = d;
                Geometry.ResetViewportState(false);
            }
            else if (txtBox == SizeZ)
            {
                Geometry.BaseViewModel.ZHeight = d;
                Geometry.ResetViewportState(false);
            }
            operation.Stretch.New = Geometry.BaseViewModel.Vector;
            Geometry.Steps.Add(operation);
        }

        /// <summary>
        /// Chooses a paint cursor per BrushIndex 1–9 from the toolkit's mouse resources, and
        /// applies it to both GeometryGrid and ScrollViewer.
        /// </summary>
        private void UpdateFillCorosr()
        {
            string url = "pack://application:,,,/RG.WPF.Toolkit;component/Resources/mouse/";

            switch (BrushIndex)
            {
                case 1:
                    url += "mouse_paint_red.cur";
                    break;
                case 2:
                    url += "mouse_paint_orange.cur";
                    break;
                case 3:
                    url += "mouse_paint_yellow.cur";
                    break;
                case 4:
                    url += "mouse_paint_black.cur";
                    break;
                case 5:
                    url += "mouse_paint_blue.cur";
                    break;
                case 6:
                    url += "mouse_paint_purple.cur";
                    break;
                case 7:
                    url += "mouse_paint_green.cur";
                    break;
                case 8:
                    url += "mouse_paint_white.cur";
                    break;
                case 9:
                    url += "mouse_paint_nocolor.cur";
                    break;
                default:
                    break;
            }

            var resource = Application.GetResourceStream(new Uri(url, UriKind.Absolute));
            GeometryGrid.Cursor = new System.Windows.Input.Cursor(resource.Stream);
            ScrollViewer.Cursor = GeometryGrid.Cursor;
        }

        #endregion

    }
}
