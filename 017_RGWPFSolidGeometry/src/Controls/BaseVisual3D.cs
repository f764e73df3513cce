/*
 * Base for clickable 3D elements that turns mouse and stylus input into calls on delegate hooks
 * the owner assigns. A press calls DownAction and then asks DownFunc whether to start a drag; if
 * it returns true, the element captures the device and sets ActionMove. While ActionMove holds,
 * each move calls DragAction and OffsetAction with the step since the last event. Release frees
 * the capture, calls UpAction and clears the flag. Mouse handlers return early while a stylus is
 * over the element, so a pen press goes only through the stylus path. Brush and geometry property
 * callbacks forward to the abstract BrushChanged and GeometryChanged.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace RG.WPF.SolidGeometry.Controls
{
    public abstract class BaseVisual3D : UIElement3D
    {
        /// <summary>
        /// 记录鼠标按下位置
        /// </summary>
        protected Point pressPoint;

        /// <summary>
        /// 移动触发
        /// </summary>
        private bool ActionMove;

        /// <summary>
        /// Derived classes rebuild their materials here. This method is also reached from this
        /// constructor when MainBrush is first set, before the derived constructor body runs.
        /// </summary>
        public abstract void BrushChanged();

        public abstract void GeometryChanged();

        /// <summary>
        /// 画刷
        /// </summary>
        public virtual Brush MainBrush
        {
            get => (Brush)GetValue(MainBrushProperty);
            set => SetValue(MainBrushProperty, value);
        }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get => (string)GetValue(NameProperty);
            set => SetValue(NameProperty, value);
        }

        /// <summary>
        /// 鼠标悬浮事件
        /// </summary>
        public Action<object, bool> MoveAction
        {
            // Called with true on every mouse or stylus move over the element, and with false on
            // mouse leave unless PitchOn is set.
            get;
            set;
        }

        /// <summary>
        /// 鼠标点下判断
        /// </summary>
        public Func<object, bool> DownFunc
        {
            // Returning true starts a drag: the device is captured, and move events feed
            // DragAction and OffsetAction until release.
            get;
            set;
        }

        /// <summary>
        /// 鼠标点击事件
        /// </summary>
        public Action<object, Point?> DownAction
        {
            // Gets the press position relative to the Viewport3D for a stylus, but null for a
            // mouse.
            get;
            set;
        }

        /// <summary>
        /// 鼠标抬起事件
        /// </summary>
        public Action<object> UpAction
        {
            get;
            set;
        }

        /// <summary>
        /// 鼠标移动事件
        /// </summary>
        public Action<object, Vector> OffsetAction
        {
            // Gets the movement since the previous move event in window coordinates. Steps whose
            // |dx| + |dy| is below 1 are dropped.
            get;
            set;
        }

        /// <summary>
        /// 鼠标拖拽事件
        /// </summary>
        public Action<object, Point?> DragAction
        {
            // Stylus drags pass the viewport position, while mouse drags pass null.
            get;
            set;
        }

        /// <summary>
        /// 悬浮状态
        /// </summary>
        public bool PitchOn
        {
            get;
            set;
        }
        /// <summary>
        /// 默认颜色
        /// </summary>
        public Brush DefaultFill { get; set; } = Brushes.Transparent;

        /// <summary>
        /// The default Black differs from the Transparent DefaultFill assigned in the constructor,
        /// so that assignment raises the change callback.
        /// </summary>
        public static readonly DependencyProperty MainBrushProperty = DependencyPropertyEx.Register
            <Brush, BaseVisual3D>("MainBrush", Brushes.Black, OnBrushChanged);

        public static readonly DependencyProperty NameProperty = DependencyPropertyEx.Register
            <string, BaseVisual3D>("Name", string.Empty);

        /// <summary>
        /// 几何模型
        /// </summary>
        protected readonly GeometryModel3D MainBands = new GeometryModel3D();

        public BaseVisual3D()
        {
            // DefaultFill's initializer has already run, so this sets Transparent and, through
            // OnBrushChanged, builds the first materials.
            MainBrush = DefaultFill;

            MouseLeave += Visual3D_MouseLeave;
            PreviewMouseUp += Visual3D_PreviewMouseUp;
            PreviewMouseDown += Visual3D_PreviewMouseDown;
            PreviewMouseMove += Visual3D_PreviewMouseMove;

            PreviewStylusDown += Visual3D_PreviewStylusDown;
            PreviewStylusUp += Visual3D_PreviewStylusUp;
            PreviewStylusMove += Visual3D_PreviewStylusMove;
            
            // Turns off the press-and-hold gesture, so holding the pen down does not turn into a
            // right-click.
            SetValue(Stylus.IsPressAndHoldEnabledProperty, false);
        }

        private void Visual3D_PreviewStylusUp(object sender, StylusEventArgs e)
        {
            // Acts only while a drag is in progress; otherwise a stylus release is ignored.
            if (ActionMove)
            {
                ((UIElement3D)e.Source).ReleaseStylusCapture();
                UpAction?.Invoke(this);
                ActionMove = false;
            }
        }
        
        /// <summary>Called before the <see cref="E:System.Windows.Input.Stylus.StylusDown" />, <see cref="E:System.Windows.Input.Stylus.StylusMove" />, <see cref="E:System.Windows.Input.Stylus.StylusUp" />, or <see cref="E:System.Windows.Input.Stylus.MouseMove" /> event is raised when the captured <see cref="P:System.Windows.Input.Stylus.StylusDevice" /> is no longer captured to this element.</summary>
        /// <param name="e">Event data for the <see cref="E:System.Windows.Input.Stylus.StylusDown" />, <see cref="E:System.Windows.Input.Stylus.StylusMove" />, <see cref="E:System.Windows.Input.Stylus.StylusUp" />, or <see cref="E:System.Windows.Input.Stylus.MouseMove" /> event.</param>
        /// <filterpriority>1</filterpriority>
        protected override void OnLostStylusCapture(StylusEventArgs e)
        {
            // If capture is lost while the first stylus button is not up, the drag is ended
            // through the up handler, which still calls UpAction and clears ActionMove.
            if (e.StylusDevice.StylusButtons[0].StylusButtonState != StylusButtonState.Up)
            {
                Visual3D_PreviewStylusUp(this,e);
            }
            
            base.OnLostStylusCapture(e);
        }

        private void Visual3D_PreviewStylusMove(object sender, StylusEventArgs e)
        {
            // Hover is reported on every stylus move, whether or not a drag is in progress.
            MoveAction?.Invoke(this, true);
                
            if (ActionMove)
            {
                if (DragAction != null)
                {
                    // Position relative to the enclosing Viewport3D, found by GetViewport3D.
                    Point p = e.StylusDevice.GetPosition(this.GetViewport3D());
                    DragAction.Invoke(this,p);
                }

                if (OffsetAction != null)
                {
                    Window window = Window.GetWindow(this);
                    Point tempP = e.GetPosition(window);
                    // pressPoint moves to the current point before the size check, so a step below
                    // 1 is discarded, not carried over. For example, a move of (0.4, 0.3) sums to
                    // 0.7 and is dropped, and the early return leaves the event unhandled.
                    Vector offset = tempP - pressPoint;
                    pressPoint = tempP;
                    //移动量
                    if (Math.Abs(offset.X) + Math.Abs(offset.Y) < 1) { return; }
                                            
                    OffsetAction.Invoke(this, offset);
                }

                e.Handled = true;
            }
        }

        private void Visual3D_PreviewStylusDown(object sender, StylusDownEventArgs e)
        {
            Window window = Window.GetWindow(this);
                
            // Start point, in window coordinates, for the first offset.
            pressPoint = e.GetPosition(window);
                
            Point p = e.StylusDevice.GetPosition(this.GetViewport3D());
            DownAction?.Invoke(this, p);

                
            // DownAction runs before DownFunc, so it fires even for presses that start no drag.
            if (DownFunc != null && DownFunc.Invoke(sender))
            {
                ((UIElement3D)e.Source).CaptureStylus();
                ActionMove = true;
            }
        }

        /// <summary>
        /// 鼠标抬起
        /// </summary>
        private void Visual3D_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            //铅笔点击判定
            if (IsStylusOver) return;

            // Ends only a drag that is in progress, releasing the mouse capture taken on the
            // press.
            if (ActionMove)
            {
                ((UIElement3D)e.Source).ReleaseMouseCapture();
                UpAction?.Invoke(this);
                ActionMove = false;
            }
        }

        private void Visual3D_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            //铅笔点击判定
            if (IsStylusOver || e.LeftButton != MouseButtonState.Pressed) return;
                
            Window window = Window.GetWindow(this);
                
            pressPoint = e.LeftButton == MouseButtonState.Pressed ? Mouse.GetPosition(window) : default;

            // Mouse presses pass null because no viewport position is computed here.
            DownAction?.Invoke(this, null);
            
            if (DownFunc != null && DownFunc.Invoke(sender))
            {
                ((UIElement3D)e.Source).CaptureMouse();
                // The press is marked handled only when a drag starts, so other presses keep
                // routing.
                e.Handled = true;
                ActionMove = true;
            }
        }

        /// <summary>
        /// 鼠标移动
        /// </summary>
        private void Visual3D_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            //铅笔点击判定
            if (IsStylusOver) return;

            MoveAction?.Invoke(this, true);

            // A drag continues only while the left button is still down.
            if (ActionMove && e.LeftButton == MouseButtonState.Pressed)
            {
                DragAction?.Invoke(this, null);

                if (OffsetAction != null)
                {
                    Window window = Window.GetWindow(this);
                    Point p = Mouse.GetPosition(window);
                    // Same incremental offset as the stylus path: pressPoint follows each move, so
                    // the values passed on are per-step deltas.
                    Vector offset = p - pressPoint;
                    pressPoint = p;
                    //移动量
                    if (Math.Abs(offset.X) + Math.Abs(offset.Y) < 1) { return; }
                    
                    OffsetAction.Invoke(this, offset);
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// 鼠标离开
        /// </summary>
        private void Visual3D_MouseLeave(object sender, MouseEventArgs e)
        {
            // When PitchOn is set, the element keeps its hover state after the mouse leaves.
            if (!PitchOn)
            {
                MoveAction?.Invoke(this, false);
            }
        }

        /// <summary>
        /// DependencyProperty 变化
        /// </summary>
        protected static void OnBrushChanged(BaseVisual3D visual, DependencyPropertyChangedEventArgs e)
        {
            // Registered as the change callback of MainBrushProperty, while derived classes use
            // OnGeometryDataChanged for their own properties.
            visual.BrushChanged();
        }

        /// <summary>
        /// DependencyProperty 变化
        /// </summary>
        protected static void OnGeometryDataChanged(BaseVisual3D visual, DependencyPropertyChangedEventArgs e)
        {
            visual.GeometryChanged();
        }
    }
}
