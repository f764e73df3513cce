/*
 * A WPF base control that shows a 3D solid in three Helix viewports and folds or unfolds it by
 * animating the AnimationFrame dependency property between 0 and MaxFrame. Subclasses build the
 * geometry and supply bounds, colours and save records through the abstract members. Every frame
 * change reaches Unfold: frames up to 1 move the model, frames above 1 swing the camera, and the
 * viewport is then resized to the new bounds. Opening, closing, sphere rotation and random fill
 * each build an Operation holding before and after snapshots and push it onto Steps for undo and
 * redo. View state round-trips as JSON through GetSaveInfo and InitViewPort3DInfo, and
 * GetViewPort3DInfoAsync also writes a PNG of the control.
 */
using HelixToolkit.Wpf;
using log4net;
using Newtonsoft.Json;
using RG.WPF.SolidGeometry.Constans;
using RG.WPF.SolidGeometry.Model;
using RG.WPF.SolidGeometry.Utils;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Application = System.Windows.Application;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using DragEventArgs = System.Windows.DragEventArgs;
using IDataObject = System.Windows.IDataObject;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;
using Rect3D = System.Windows.Media.Media3D.Rect3D;
using Size = System.Windows.Size;
using StackPanel = System.Windows.Controls.StackPanel;
using TextAlignment = System.Windows.TextAlignment;
using UserControl = System.Windows.Controls.UserControl;
using Viewport3D = System.Windows.Controls.Viewport3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;

namespace RG.WPF.SolidGeometry.Controls
{
    public abstract partial class BaseViewport3D : UserControl, IBaseGeometry
    {
        #region Abstract Members

        /// <summary>
        /// Subclass hooks for sizing: GetRect3D gives the starting bounds that CalculateRect3D
        /// adjusts while animating, and CalculateRange and CalculateRect3D fill a four-element
        /// array that UpdateViewportSize reads as two pairs, width from index 1 minus index 0 and
        /// height from index 3 minus index 2.
        /// </summary>
        protected abstract Rect3D GetRect3D();
        protected abstract void CalculateRange(double[] range);
        protected abstract void CalculateRect3D(ref Rect3D rect, double[] range);
        /// <summary>
        /// Called with true before an unfold is shown (open, redo, restore) and with false once the
        /// solid is flat again (fold finished, stop, redo to flat).
        /// </summary>
        protected abstract void GetReadyFor_VisibleObject(bool isExpand = true);
        /// <summary>
        /// Runs in the constructor after the cameras are found and before the view model is given
        /// this control, so the geometry exists before any camera or size work.
        /// </summary>
        protected abstract void AddContent();
        protected abstract void OnModeSetToFill();
        protected abstract void OnModeSetToUnfold();
        protected abstract void SetDefaultBrush_Line(Brush brush, Brush halfBrush, Brush limitBrush = null);
        protected abstract void ResetGeometryColor();
        /// <summary>
        /// CreateInfo supplies the empty record that GetInfo fills, and AppendInfo adds the
        /// subclass's own fields. DeserializeJson parses a record back and may return null, which
        /// InitViewPort3DInfo treats as nothing to restore.
        /// </summary>
        protected abstract ISaveInfo CreateInfo();
        protected abstract void AppendInfo(ISaveInfo info);
        protected abstract ISaveInfo DeserializeJson(string json);
        /// <summary>
        /// InitViewPort3DInfo calls this with only the record, leaving isAll null.
        /// </summary>
        public abstract void InitGeometryColor(ISaveInfo info, bool? isAll = null);

        #endregion
        /// <summary>
        /// 定义展开动作完成的时长（秒）
        /// </summary>
        protected const int AnimatingDuration = 4;

        /// <summary>
        /// 定义展开或折叠动画的帧数
        /// </summary>
        protected const double MaxFrame = 2.0d;

        /// <summary>
        /// 定义默认镜头的远近
        /// </summary>
        protected const double DefaultLookLength = 10.0d;

        /// <summary>
        /// 视图的ViewModel
        /// </summary>
        public BaseGeometryViewModel ViewModel;

        /// <summary>
        /// 当前视图区的尺寸
        /// </summary>
        protected Point ViewportSize;

        /// <summary>
        /// 动画帧频的属性定义
        /// </summary>
        public static readonly DependencyProperty AnimationFrameProperty = DependencyProperty.Register("AnimationFrame", typeof(double), typeof(BaseViewport3D), new PropertyMetadata(0.0d, AnimationFrameChanges));

        /// <summary>
        /// 动画帧数属性
        /// </summary>
        public double AnimationFrame
        {
            get
            {
                return (double)this.GetValue(AnimationFrameProperty);
            }
            set
            {
                this.SetValue(AnimationFrameProperty, value);
            }
        }

        /// <summary>
        /// 动画帧属性发性变化事件
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void AnimationFrameChanges(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The private field mirrors the property so SetMode and RefreshView can read the last
            // frame without going through GetValue.
            if (d is BaseViewport3D view3d)
            {
                view3d.animationFrame = view3d.AnimationFrame;
                // SetViewPortUnfold raises this flag before it assigns MaxFrame, so that one
                // change is absorbed here and Unfold does not run over the state it has just
                // restored.
                if (view3d.justUpdateData && view3d.AnimationFrame == MaxFrame)
                {
                    view3d.justUpdateData = false;
                    return;
                }
                view3d.Unfold(view3d.AnimationFrame);
                // During fast-forward each frame change signals the event that the completion
                // handlers wait on before raising OnStoryboardCompleted.
                if (view3d.IsFastforward)
                    view3d.auto.Set();
            }
        }

        public int UnfoldList { get; protected set; }

        /// <summary>
        /// 视图的标题
        /// </summary>
        public string Title { get; protected set; }

        /// <summary>
        /// 视图的唯一标识
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 获取视图的操作记录
        /// </summary>
        public OperationSteps Steps
        {
            get
            {
                // Created on first use and bound to this control, so every operation of the view
                // goes to one history.
                if (steps == null)
                    steps = new OperationSteps(this);
                return steps;
            }
        }

        /// <summary>
        /// 视图的ViewModel
        /// </summary>
        public BaseGeometryViewModel BaseViewModel => ViewModel;

        /// <summary>
        /// 需要在视图中实例化<see cref="Viewport3D"/>并赋值该属性
        /// </summary>
        public Viewport3D MainViewport { get; }
        
        /// <summary>
        /// 是否正在进行折叠动画
        /// </summary>
        public bool Playing => IsExpandAnimation != null;
        
        /// <summary>
        /// 日志记录器
        /// </summary>
        protected readonly ILog log =log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// 当前是否正在插入图元文档
        /// </summary>
        public bool InInserting { get; private set; }

        /// <summary>
        /// 是否由动画播放器模式调用
        /// </summary>
        public bool IsNotPPTPlugin { get; set; } = true;

        /// <summary>
        /// 视图的按线着色事件
        /// </summary>
        public event ColorChangedHandler LineColorChangedEvent;
        
        /// <summary>
        /// 视图的按面着色事件
        /// </summary>
        public event ColorChangedHandler PageColorChangedEvent;

        /// <summary>
        /// 是否快进播放折叠动画
        /// </summary>
        public bool IsFastforward { get; set; }

        /// <summary>
        /// Playing为true时，此属性表明是否是在播放展开动画
        /// </summary>
        public bool? IsExpandAnimation { get; set; }

        /// <summary>
        /// 当前是否允许镜面及平面图之间的切换按钮
        /// </summary>
        public Action<bool> OnSphereRotate { get; set; }
       
        /// <summary>
        /// Receives CameraUtil.GetRotateAngle for the main camera after a reset or a non-animated
        /// resize.
        /// </summary>
        public Action<Point3D> OnRotateChanged { get; set; }
      
        /// <summary>
        /// Receives ViewModel.Size3D after resets, non-animated resizes and most mode changes.
        /// </summary>
        public Action<Point3D> On3DSizeChanged { get; set; }
      
        /// <summary>
        /// Receives the padded width and height each time the viewport is resized from a range.
        /// </summary>
        public Action<double, double> On2DSizeChanged { get; set; }

        /// <summary>
        /// 当操作完成后执行
        /// </summary>
        public Action OnStoryboardCompleted { get; set; }
        
        /// <summary>
        /// 当前视图的展开动作
        /// </summary>
        public int Animation { get; set; }
        
        /// <summary>
        /// 获取或设置视图的显示模式
        /// </summary>
        public GeometryMode Mode { get => ViewModel.Mode; set => ViewModel.Mode = value; }

        /// <summary>
        /// 保留折叠前的观看镜头
        /// </summary>
        protected Vector3D EndLookDirection = new Vector3D(0, 0, -10);
        
        /// <summary>
        /// 保留折叠前的头顶指向
        /// </summary>
        protected Vector3D EndUpDirection = new Vector3D(0, 1, 0);
       
        /// <summary>
        /// 保留初始镜头的观看方向
        /// </summary>
        protected Vector3D LookDirection;
        
        /// <summary>
        /// 保留初始镜头的头顶指向
        /// </summary>
        protected Vector3D UpDirection;

        /// <summary>
        /// 每次点击按面的递增值
        /// </summary>
        protected int ExpandAppend = 10;
        
        /// <summary>
        /// 每次点击按线的递增值
        /// </summary>
        protected int DefaultAppend = 5;

        /// <summary>
        /// 默认设置的递增值，用于折叠播放完成后再调整至正确的大小
        /// </summary>
        protected int ExpandFinalAppend = 5;

        /// <summary>
        /// 用于通知播放完成的对象锁定
        /// </summary>
        protected AutoResetEvent auto = new AutoResetEvent(false);

        /// <summary>
        /// 保留旋转操作所用的视图区
        /// </summary>
        protected Viewport3D RotateViewport;
        
        /// <summary>
        /// 保留旋转操作所用的相机对象
        /// </summary>
        protected OrthographicCamera RotateCamera;
        
        /// <summary>
        /// 保留当前视图区构建的相机对象
        /// </summary>
        protected OrthographicCamera MainCamera;

        /// <summary>
        /// 保留当前最大的宽度
        /// </summary>
        private double RealWidth;
        
        /// <summary>
        /// 保留当前最大的高度
        /// </summary>
        private double RealHeight;

        /// <summary>
        /// One-shot flag that makes AnimationFrameChanges skip the next change to MaxFrame.
        /// </summary>
        private bool justUpdateData;
      
        /// <summary>
        /// 是否添加了旋转事件
        /// </summary>
        private bool isRotateEventAdded;
      
        /// <summary>
        /// Created by InitailCameraController once the base viewport's camera controller exists; it
        /// performs the drag rotation of the sphere.
        /// </summary>
        private RotateHandler rotateHandler;

        /// <summary>
        /// 保留当前折叠图形的帧数
        /// </summary>
        private double animationFrame;

        /// <summary>
        /// 记录当前视图的操作记录
        /// </summary>
        private OperationSteps steps;

        /// <summary>
        /// 鼠标按下后，用于区分是按压还是拖动
        /// </summary>
        private Point lastPoint = new Point(double.NaN, double.NaN);

        protected const double Deviation = 5;

        /// <summary>
        /// 保留当前正在进行动画的变量
        /// </summary>
        protected Storyboard storyboard;

        public BaseViewport3D(BaseGeometryViewModel viewModel)
        {
            // The data context and view model are set before InitializeComponent so the XAML
            // bindings resolve against them from the start.
            DataContext = viewModel;
            ViewModel = viewModel;
            InitializeComponent();
            MainViewport = viewport.Viewport;
            RotateViewport = rotateViewport.Viewport;
            // Both the rotate viewport and the main viewport must hold orthographic cameras;
            // otherwise construction fails with an exception.
            if (!Viewport3DUtil.TryGetOrthographicCamera(RotateViewport, out RotateCamera) || !Viewport3DUtil.TryGetOrthographicCamera(MainViewport, out MainCamera))
            {
                throw new Exception("没有定义正确的相机对象");
            }
            //在这个方法中构建相关的3维图形
            AddContent();
            //绑定视图模型
            viewModel.IGeometry = this;
            //初始化相机
            InitailCameraController();
            // Turntable rotation from the view model: rotate the main camera, re-fit the viewport,
            // then refresh which faces are visible.
            ViewModel.RotateAction= new Action<double, Vector3D>((angle, right) =>
              {
                  CameraUtil.RotateTurntable(MainCamera, angle, right);
                  ResetViewportState();
                  ViewModel.UpdateGeometryVisiblity();
              });
            ViewModel.SizeChangeAction = new Action(() => {
                //尺寸改变后，调整镜头
                CameraUtil.Target(MainCamera);
                ResetViewportState();
            });
            ViewModel.LineColorChangeAction = new Action<Brush, Brush>((oldBrush, newBrush) => {
                if(!Equals(oldBrush, newBrush))
                    LineColorChangedEvent?.Invoke(oldBrush, newBrush);
            });
            // Unlike the line action, this also raises the event when both brushes are null;
            // RandomFill relies on that by invoking it with (null, null).
            ViewModel.PageColorChangeAction = new Action<Brush, Brush>((oldBrush, newBrush) => {
                if((oldBrush == null && newBrush == null )||!Equals(oldBrush, newBrush))
                    PageColorChangedEvent?.Invoke(oldBrush, newBrush);
            });
            Viewport3DUtil.ViewportBinding(new HelixViewport3D[] { viewport, baseViewport, rotateViewport });
            //将镜头调整至合适的远近
            CameraUtil.Reset(MainCamera, DefaultLookLength, MainViewport);
            CameraUtil.UpdateWidth(RotateCamera, MainViewport);
            // A fresh identifier per control; InitViewPort3DInfo can replace it from a saved
            // record, and SaveImage uses it as the PNG file name.
            Id = Guid.NewGuid().ToString();
            // Turning off press-and-hold keeps WPF from converting a held stylus into a
            // right-click, which leaves the hold free to start sphere rotation through
            // StylusTimer.
            SetValue(Stylus.IsPressAndHoldEnabledProperty, false);
        }
        
        private void Animate(double frame)
        {
            // The frame is stored in ViewModel.Duration so Unfold can tell whether the model
            // already reached frame 1 before it starts moving the camera.
            ViewModel.Duration = frame;
            RotaiondTemp(frame,Animation);
        }

        /// <summary>
        /// 折叠或者展开图像 
        /// </summary>
        /// <param name="frame"></param>
        public void Unfold(double frame)
        {
            // Fraction of the camera phase: frame 1.5 gives 0.5, placing the camera halfway from
            // the start directions to EndUpDirection and EndLookDirection.
            var dframe = frame - 1;

            if (1 >= frame)
            {
                //第二章最后那部分的迭代动画是从1开始的,并且此时为自动播放时的时间轴
                Animate(frame);
            }
            else
            {
                // A storyboard tick can jump from below 1 to above 1 (say 0.97 to 1.03); the model
                // is first snapped to 1 on that tick and the camera only starts moving on the next
                // one.
                if (ViewModel.Duration != 1)
                    Animate(1);
                else
                {
                    //这里是为了有出现抖动,在播放第三章最后的文本动画出现的,播放时间为3.333333333333333等问题
                    var dp = EndUpDirection - UpDirection;
                    var dl = EndLookDirection - LookDirection;
                    CameraUtil.Update(MainCamera, UpDirection + dp * dframe, LookDirection + dl * dframe);
                }
            }
            // Any non-zero frame sizes from the animated bounds and skips the rotate and size
            // callbacks; frame 0 uses the flat sizing and raises them.
            ResetViewportState(frame != 0);
            // At frame 0 with no animation running the visible faces are recomputed; while an
            // animation is still marked as playing this is left to its completion.
            if (frame == 0 && !Playing)
            {
                ViewModel.UpdateGeometryVisiblity();
            }
        }
        
        /// <summary>
        /// Empty hook; subclasses override it to position the model for the frame and animation
        /// index passed by Animate.
        /// </summary>
        protected virtual void RotaiondTemp(double frame, int animation)
        { 
        }

        private void RefreshView()
        {
            ResetViewportState();
            if (animationFrame == 0)
            {
                ViewModel.UpdateGeometryVisiblity();
            }
        }

        /// <summary>
        /// The control stays invisible while a Render-priority timer polls every 0.2 s, up to 15
        /// ticks (about 3 s), for a camera controller and a non-zero viewport width. On success it
        /// disables built-in manipulation, names the sphere for InSphere hit tests, creates
        /// rotateHandler and fits the camera. If the 15 ticks pass first, the control is simply
        /// shown without that setup.
        /// </summary>
        private void InitailCameraController()
        {
            Opacity = 0;
            DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Render);
            timer.Interval = TimeSpan.FromSeconds(0.2);
            timer.Tag = 0;
            timer.Tick += delegate
            {
                // Tag holds the number of ticks so far.
                var c = (int)timer.Tag;
                if (c >= 15)
                {
                    Opacity = 1;
                    timer.Stop();
                    return;
                }
                timer.Tag = c + 1;
                if (viewport.CameraController != null && MainViewport.ActualWidth!=0)
                {
                    viewport.CameraController.IsManipulationEnabled = false;
                    baseViewport.CameraController.IsManipulationEnabled = false;
                    AttachedProperties.SetName(Sphere, "Sphere");
                    rotateHandler = new RotateHandler(baseViewport.CameraController, false);
                    Opacity = 1;
                    timer.Stop();
                    CameraUtil.Target(MainCamera);
                    RefreshView();
                }
            };
            timer.Start();
        }

        /// <summary>
        /// isAsync adds 10 to each saved size. The unfold fields are filled only when the frame is
        /// not 0, so a flat view saves just the sizes, fill and camera.
        /// </summary>
        private ISaveInfo GetInfo(bool isAsync = false)
        {
            var info = CreateInfo();
            info.XHeight = ViewModel.XHeight;
            info.YHeight = ViewModel.YHeight;
            info.ZHeight = ViewModel.ZHeight;
            info.DefaulFill = ViewModel.FillBrush;
            info.IsUnfold = AnimationFrame != 0;
            info.UpDirection = MainCamera.UpDirection;
            info.LookDirection = MainCamera.LookDirection;
            info.Position = MainCamera.Position;
            if (info.IsUnfold)
            {
                info.UnfoldUpDirection = UpDirection;
                info.UnfoldLookDirection = LookDirection;
                info.Animation = Animation;
                info.Width = ViewportSize.X + (isAsync? 10:0);
                info.Height = ViewportSize.Y + (isAsync ? 10:0);
            }
            AppendInfo(info);
            
            return info;
        }

        private string SaveImage()
        {
            // The bitmap is sized to RenderSize rounded up, at 96 DPI, and the control is arranged
            // to that exact size before rendering so the layout matches the bitmap.
            var width = Math.Ceiling(this.RenderSize.Width);
            var height = Math.Ceiling(this.RenderSize.Height);
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)width, (int)height, 96, 96, PixelFormats.Default);

            this.Arrange(new Rect(new Size(width, height)));

            bmp.Render(this);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bmp));
            // Images go to a "mirror" subfolder of the base folder, created if missing, one file
            // per control Id; the full path is returned.
            var folder = System.IO.Path.Combine(Com.Zenvelin.Constant.Constants.BaseFolder, "mirror");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            using (FileStream fs = System.IO.File.Open(System.IO.Path.Combine(folder,$"{Id}.png"), System.IO.FileMode.OpenOrCreate))
            {
                encoder.Save(fs);
                return fs.Name;
            }
        }

        private void SetDefaultBrush_Page(Brush brush, Brush halfBrush, Brush limitBrush = null)
        {
            // With no limit brush every cached visual takes the brush, and a non-transparent brush
            // also moves the visual to the front of Animations. With a limit brush only visuals
            // whose current brush has the same ToString text are recoloured, and they are always
            // moved to the front.
            if (limitBrush == null)
            {
                foreach (BaseVisual3D ob in ViewModel.CacheAnimations)
                {
                    if (ob != null)
                    {
                        ob.MainBrush = ob.DefaultFill = brush;
                        if(BrushUtil.IsNotTransparent(brush))
                        {
                            ViewModel.Animations.Remove(ob);
                            ViewModel.Animations.Insert(0, ob);
                        }
                    }
                }
            }
            else
            {
                foreach (BaseVisual3D ob in ViewModel.CacheAnimations)
                {
                    if (ob != null && ob.MainBrush.ToString() == limitBrush.ToString())
                    {
                        ob.MainBrush = ob.DefaultFill = brush;
                        ViewModel.Animations.Remove(ob);
                        ViewModel.Animations.Insert(0, ob);
                    }
                }
            }
        }

        protected void UpdateViewportSize(double width, double height)
        {
            Viewport3DUtil.RefreshViewportSize(width, height, viewport, baseViewport, rotateViewport);
            // The camera width is the viewport size divided by 100, so a width of 300 gives a
            // camera width of 3.
            CameraUtil.UpdateWidth(MainCamera, width / 100);
            CameraUtil.UpdateWidth(RotateCamera, width / 100);
            On2DSizeChanged?.Invoke(width, height);
            ViewportSize = new Point(width, height);
        }


        protected void UpdateViewportSize(double[] range, double append)
        {
            // For example range {-1, 2, 0, 4} with append 5 gives extents 3 and 4, padded to 8 by
            // 9.
            var rangeSize = new Point(range[1] - range[0], range[3] - range[2]);
            var realWidth = rangeSize.X + append;
            var realHeight = rangeSize.Y + append;
            RealWidth = realWidth;
            RealHeight = realHeight;
            UpdateViewportSize(realWidth, realHeight);
        }

        protected void UpdateViewportSize(Rect3D rect, double[] range, double append)
        {
            // The camera is aimed at the given bounds before the size is applied.
            CameraUtil.Target(MainCamera, rect);
            UpdateViewportSize(range, append);
        }

        private void UpdateViewportSize_InAnimating()
        {
            // The range starts as NaN and is filled by CalculateRect3D along with the adjusted
            // bounds.
            var range = new double[] { double.NaN, double.NaN, double.NaN, double.NaN };

            var rect = GetRect3D();
            CalculateRect3D(ref rect, range);
            // The last frame or a fast-forward uses the tighter ExpandFinalAppend padding;
            // intermediate frames get ExpandAppend.
            UpdateViewportSize(rect, range, AnimationFrame == MaxFrame || IsFastforward ? ExpandFinalAppend : ExpandAppend);
        }

        private void UpdateViewportSize_InNotAnimating()
        {
            CameraUtil.Target(MainCamera);
            //非动画状态时
            var range = new double[] { double.NaN, double.NaN, double.NaN, double.NaN };
            CalculateRange(range);
            // In rotate mode the range is widened to include the bounds of the rotation circles,
            // so the sphere rings fit in the viewport.
            if (ViewModel.Mode == GeometryMode.Rotate)
            {
                Viewport3DUtil.UpdateRectSize(MainViewport, range, Visual3DHelper.FindBounds(Circles.Children));
            }
            UpdateViewportSize(range, DefaultAppend);
        }

        #region 记录操作

        private void GetReadyFor_Operation()
        {
            operation = new Operation()
            {
                Type = OperationType.Unfold,
                OldInfo = ViewModel.IsExpand ? GetViewPortUnfold() : null
            };
        }

        protected virtual void GetReadyFor_AdjustCamera()
        {
            // Taken at the start of an unfold; it becomes the starting point of the camera blend
            // and the pose restored by folds and stops.
            LookDirection = MainCamera.LookDirection;
            UpDirection = MainCamera.UpDirection;
        }

        /// <summary>
        /// The operation currently being built; each new open, close, rotation or fill replaces it,
        /// and the completion handlers push whichever is current.
        /// </summary>
        protected Operation operation;

        private void GetReadyFor_Storyboard(bool isExpand = true)
        {
            // Expanding runs 0 to 2 and folding 2 to 0, each over AnimatingDuration seconds; every
            // tick sets the dependency property and so runs AnimationFrameChanges.
            var AnimationFrameAnimation = new DoubleAnimation()
            {
                From = isExpand ? 0 : 2,
                To = isExpand ? 2 : 0,
                Duration = TimeSpan.FromSeconds(AnimatingDuration)
            };
            Storyboard.SetTarget(AnimationFrameAnimation, this);
            Storyboard.SetTargetProperty(AnimationFrameAnimation, new PropertyPath(AnimationFrameProperty));
            storyboard = new Storyboard();
            storyboard.Children.Add(AnimationFrameAnimation);
            if (isExpand)
            {
                storyboard.Completed += ExpandStoryboard_Completed;
            }
            else
            {
                storyboard.Completed += FoldStoryboard_Completed;
            }
            storyboard.Begin();
        }

        private void ExpandStoryboard_Completed(object sender, EventArgs args)
        {
            // A 0.1 s Render-priority delay lets the final frame lay out before the unfolded state
            // is captured as NewInfo.
            DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Render);
            timer.Interval = TimeSpan.FromSeconds(0.1);
            timer.Tick += delegate
            {
                timer.Stop();
                // 在此处添加一个事件，用于记录展开后的操作信息。
                IsExpandAnimation = null;
                if (ViewModel.IsExpand)
                {
                    operation.NewInfo = GetViewPortUnfold();
                }
                Steps.Add(operation);
                if (IsFastforward)
                {
                    // Fastforward assigns the frame before calling this handler, which sets the
                    // event if the value changed; the background task waits for that signal and
                    // then raises the callback on the dispatcher.
                    Task.Run(() =>
                    {
                        auto.WaitOne();
                        Dispatcher.Invoke(() =>
                        {
                            OnStoryboardCompleted?.Invoke();
                        });
                    });
                }
                else
                {
                    OnStoryboardCompleted?.Invoke();
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Runs directly on completion without the delay used for expanding; the flat state needs
        /// no snapshot, so the operation is pushed with the NewInfo it already has.
        /// </summary>
        private void FoldStoryboard_Completed(object sender, EventArgs args)
        {
            //此处有一个问题，翻到某一面，ModelVisual3D 的Content会懒加载,SetVisible(false)可能会空指针
            ViewModel.UpdateGeometryVisiblity();
            //“撤销”时错误
            GetReadyFor_VisibleObject(false);
            //结束动画 
            IsExpandAnimation = null;
            // 在此处添加一个事件，用于记录展开后的操作信息
            Steps.Add(operation);
            //调用下帧字符
            if (IsFastforward)
            {
                Task.Run(() =>
                {
                    auto.WaitOne();
                    Dispatcher.Invoke(() =>
                    {
                        OnStoryboardCompleted?.Invoke();
                    });
                });
            }
            else
            {
                OnStoryboardCompleted?.Invoke();
            }
        }

        #endregion

        #region 自由旋转

        private void AddRotateEvent()
        {
            // The flag makes adding and removing idempotent, so handlers are never attached twice.
            if (!isRotateEventAdded)
            {
                isRotateEventAdded = true;
                Sphere.Visible = true;
                rotateViewport.Visibility = Visibility.Visible;
                baseViewport.IsManipulationEnabled = false;
                baseViewport.CameraChanged += BaseViewport_CameraChanged;
                baseViewport.MouseUp += BaseViewport_MouseUp;
                baseViewport.MouseDown += BaseViewport_MouseDown;
                baseViewport.StylusUp += BaseViewport_StylusUp;
                baseViewport.StylusDown += BaseViewport_StylusDown;
                baseViewport.LostStylusCapture += BaseViewport_LostStylusCapture;
            }
        }

        /// <summary>
        /// Mirrors AddRotateEvent: the sphere and rotate viewport are hidden and every handler it
        /// attached is detached.
        /// </summary>
        private void RemoveRotateEvent()
        {
            if (isRotateEventAdded)
            {
                isRotateEventAdded = false;
                Sphere.Visible = false;
                rotateViewport.Visibility = Visibility.Collapsed;
                baseViewport.IsManipulationEnabled = false;
                baseViewport.CameraChanged -= BaseViewport_CameraChanged;
                baseViewport.MouseUp -= BaseViewport_MouseUp;
                baseViewport.MouseDown -= BaseViewport_MouseDown;
                baseViewport.StylusUp -= BaseViewport_StylusUp;
                baseViewport.StylusDown -= BaseViewport_StylusDown;
                baseViewport.LostStylusCapture -= BaseViewport_LostStylusCapture;
            }
        }

        /// <summary>
        /// Lazily created 50 ms timer used to detect a stylus hold on the sphere; its Tick handler
        /// is added on each stylus down and removed by CloseTimer.
        /// </summary>
        private DispatcherTimer StylusTimer
        {
            get
            {
                if (_stylusTimer == null)
                {
                    _stylusTimer = new DispatcherTimer();
                    _stylusTimer.Interval = TimeSpan.FromSeconds(0.05);
                }
                return _stylusTimer;
            }
        }

        private DispatcherTimer _stylusTimer;

        private void BaseViewport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Stylus input is also promoted to mouse events, so mouse handling is skipped while a
            // stylus is over the control and the stylus handlers do the work.
            if (IsStylusOver)
                return;
            lastPoint = new Point(double.NaN, double.NaN);
            baseViewport.MouseMove -= BaseViewport_MouseMove;
            if (ViewModel.InSphereRotate)
            {
                CompleteSphereRotate();
            }
        }

        private void BaseViewport_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsStylusOver)
                return;
            // Only a press that hits the sphere first is tracked; marking it handled keeps the
            // camera controller from acting on the same press.
            if (InSphere(e.GetPosition(this)))
            {
                lastPoint = e.GetPosition(baseViewport);
                baseViewport.MouseMove += BaseViewport_MouseMove;
                e.Handled = true;
            }
        }

        private void BaseViewport_MouseMove(object sender, MouseEventArgs e)
        {
            var point = e.GetPosition(baseViewport);
            Console.WriteLine($"LastPoint:{lastPoint} CurPoint:{point}");
            // The first move to a point other than the press point starts the rotation, and the
            // handler unhooks itself so rotation starts once per press.
            if (point != lastPoint)
            {
                baseViewport.MouseMove -= BaseViewport_MouseMove;
                StartSphereRotate();
                rotateHandler.DeltaCount = 2;
                rotateHandler.Execute();
            }
        }

        /// <summary>
        /// Id of the stylus device driving the sphere, or -1 when none.
        /// </summary>
        private int touchId = -1;

        private void BaseViewport_StylusDown(object sender, StylusDownEventArgs e)
        {
            // A second, different stylus while one is active is blocked: during a rotation the
            // handler's move tracking is detached, otherwise the pending hold timer is cancelled.
            if (touchId != -1 && touchId != e.StylusDevice.Id)
            {
                //当已经触发了一个触摸，则马上阻止另一个触摸
                log.Debug($"BaseViewport_PreviewStylusDown:{touchId}");
                if (ViewModel.InSphereRotate)
                {
                    if (baseViewport.CameraController != null)
                    {
                        baseViewport.CameraController.MouseMove -= rotateHandler.OnMouseMove;
                    }
                }
                else
                {
                    StylusTimer.Stop();
                    StylusTimer.Tick -= Timer_Tick;
                }
                e.Handled = true;
            }
            else if (InSphere(e.GetPosition(this)))
            {
                log.Debug($"BaseViewport_PreviewStylusDown:InSphere");
                StylusTimer.Tick += Timer_Tick;
                StylusTimer.Start();
                touchId = e.StylusDevice.Id;
                rotateHandler.StylusId = touchId;
            }
        }

        private void BaseViewport_LostStylusCapture(object sender, StylusEventArgs e)
        {
            Console.WriteLine($"BaseViewport3D - OnLostStylusCapture:{e.StylusDevice.StylusButtons[0].StylusButtonState.ToString()}");
            // State 0 is StylusButtonState.Up, so the rotation is finished only when capture is
            // lost while the first button is not up.
            if (e.StylusDevice.StylusButtons[0].StylusButtonState != 0)
            {
                Console.WriteLine($"BaseViewport3D - OnLostStylusCapture");
                CompleteSphereRotate_Stylus();
                StylusTimer.Stop();
            }
            base.OnLostStylusCapture(e);
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Stopping and unhooking first makes the tick fire once per hold.
            CloseTimer(sender as DispatcherTimer);
            StartSphereRotate();
            rotateHandler.DeltaCount = 2;
            rotateHandler.Execute();
        }

        private void CloseTimer(DispatcherTimer timer)
        {
            if (timer == null)
                return;
            timer.Stop();
            timer.IsEnabled = false;
            timer.Tick -= Timer_Tick;
        }

        private void BaseViewport_StylusUp(object sender, StylusEventArgs e)
        {
            // A pending hold is cancelled; CompleteSphereRotate does nothing unless a rotation
            // started, but the stylus ids are reset either way.
            CloseTimer(StylusTimer);
            CompleteSphereRotate_Stylus();
        }

        private void BaseViewport_CameraChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.UpdateGeometryVisiblity();
        }

        private void StartSphereRotate()
        {
            // Records the camera up and look directions at the start so CompleteSphereRotate can
            // tell whether the rotation changed anything.
            operation = new Operation()
            {
                Type = OperationType.Rotate,
                Rotate = new Recode<Vector3D[]>()
                {
                    Old = new Vector3D[] { MainCamera.UpDirection,MainCamera.LookDirection }
                },
                OldInfo = ViewModel.IsExpand ? GetViewPortUnfold() : null
            };
            // The viewport becomes a square 1.5 times the larger padded extent, e.g. 8 by 9
            // becomes 13.5 by 13.5, giving the model room to turn. RealWidth and RealHeight are
            // left as they were.
            var bound = Math.Max(RealWidth, RealHeight) * 1.5;
            UpdateViewportSize(bound, bound);
            OnSphereRotate?.Invoke(true);
            ViewModel.InSphereRotate = true;
            rotateHandler.LastPoint = new Point(double.NaN, double.NaN);
            ViewModel.InRotating = true;

            ViewModel.OnCaptured?.Invoke();
        }

        /// <summary>
        /// Blocks the calling thread until the control's rendered and actual width equal RealWidth.
        /// It sleeps between checks, so it is run inside a background task; the sizes are read on
        /// the dispatcher.
        /// </summary>
        private void AwaitForChange()
        {
            // Both sides are rounded to five decimals through the same format string, so tiny
            // floating-point differences do not block a match.
            double width = Double.Parse(RealWidth.ToString("0.00000"));
            int index = 0;
            // At most 160 checks with 50 ms sleeps, roughly 8 s, before giving up.
            int maxIndex = 160;
            while (true)
            {
                index++;
                if (index > maxIndex)
                {
                    log.Debug($"AwaitForChange 已经等待了{maxIndex}次了，不等了!!!!");
                    break;
                }

                // Sizes are read through the dispatcher because this method runs on a background
                // thread.
                double renderWidth = Double.Parse(Dispatcher.Invoke(() => RenderSize.Width).ToString("0.00000"));
                double actualWidth = Double.Parse(Dispatcher.Invoke(() => ActualWidth).ToString("0.00000"));

                log.Debug($"AwaitForChange 当前的RenderWidth: {renderWidth} 当前的ActualWidth:{actualWidth} 要生成的大小: {width}");

                if (width == renderWidth && renderWidth == actualWidth)
                {
                    break;
                }
                Thread.Sleep(50);
            }
            log.Debug($"AwaitForChange 等待了{index - 1}次了，终于获得了正确的大小了!!!!");
        }

        private async void CompleteSphereRotate()
        {
            // The flag is cleared first, so a second completion from mouse up or stylus up, or
            // from lost capture, finds it false and returns.
            if (ViewModel.InSphereRotate)
            {
                ViewModel.InSphereRotate = false;
                OnSphereRotate?.Invoke(false);
                // The flat sizing is restored before waiting, and the await resumes on the UI
                // thread once layout has caught up.
                UpdateViewportSize_InNotAnimating();

                await Task.Run(() =>
                {
                    AwaitForChange();
                });

                ViewModel.InRotating = false;
                // A step is recorded when the up or the look direction differs from the values
                // captured at the start.
                if (MainCamera.UpDirection != operation.Rotate.Old[0] || MainCamera.LookDirection != operation.Rotate.Old[1])
                {
                    operation.Rotate.New = new Vector3D[] { MainCamera.UpDirection, MainCamera.LookDirection };
                    operation.NewInfo = ViewModel.IsExpand ? GetViewPortUnfold() : null;
                    Steps.Add(operation);

                    ViewModel.OnReleased?.Invoke(true);
                }
                else
                {
                    ViewModel.OnReleased?.Invoke(false);
                }
            }
        }

        /// <summary>
        /// Detaches the handler's move tracking, finishes the rotation and frees the stylus id for
        /// the next touch.
        /// </summary>
        private void CompleteSphereRotate_Stylus()
        {
            if (baseViewport.CameraController != null)
            {
                baseViewport.CameraController.MouseMove -= rotateHandler.OnMouseMove;
            }
            CompleteSphereRotate();
            rotateHandler.StylusId = touchId = -1;
        }

        //判断指定位置是否点中了Sphere
        private bool InSphere(Point position)
        {
            //获取所有被选中的对象
            var results = Viewport3DHelper.FindHits(baseViewport.Viewport, position);
            if (results == null || results.Count == 0)
            {
                return false;
            }
            // Only the first hit is checked, so a point counts only when the visual named "Sphere"
            // is the first result.
            var first = results[0].Visual;
            if (AttachedProperties.GetName(first) == "Sphere")
                return true;
            return false;
        }

        #endregion

        #region 快速操作

        public void UndoFast(Action<Operation> action)
        {
            // Only acts while an open or close is running: the animation is stopped where it
            // stands, recorded and immediately undone.
            if (IsExpandAnimation == null)
                return;
            CommonUtil.StopStoryboard(ref storyboard);
            operation.IsUndoFast = true;
            // While opening, NewInfo carries just the index being played; from flat the model is
            // snapped back to frame 0 with index 0, otherwise the previous index is restored.
            // While closing, NewInfo has index 0 and the previous index comes back from OldInfo.
            if (IsExpandAnimation == true)
            {
                operation.NewInfo = new ISaveInfo()
                {
                    Animation = Animation
                };
                if (operation.OldInfo == null)
                {
                    Animate(0);
                    Animation = 0;
                }
                else
                {
                    Animation = operation.OldInfo.Animation;
                }
            }
            else
            {
                operation.NewInfo = new ISaveInfo()
                {
                    Animation = 0
                };
                Animation = operation.OldInfo.Animation;
            }
            IsExpandAnimation = null;
            Steps.Add(operation);
            Steps.Undo(action);
        }

        /// <summary>
        /// Reapplies an operation's result at once, without playing the storyboard.
        /// </summary>
        public void RedoFast(Operation operation)
        {
            Animation = operation.NewInfo.Animation;
            operation.IsUndoFast = false;
            // A non-zero index shows the unfold objects, puts the camera at the end pose and sets
            // frame 1; after a 0.1 s render delay the resulting state is taken as the new NewInfo.
            // Index 0 returns to flat with NewInfo cleared.
            if (operation.NewInfo.Animation != 0)
            {
                GetReadyFor_VisibleObject();
                CameraUtil.Update(MainCamera, EndUpDirection, EndLookDirection);
                AnimationFrame = 1;

                DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Render);
                timer.Interval = TimeSpan.FromSeconds(0.1);
                timer.Tick += delegate
                {
                    timer.Stop();
                    operation.NewInfo = GetViewPortUnfold();
                };
                timer.Start();
            }
            else
            {
                operation.NewInfo = null;
                GetReadyFor_VisibleObject(false);
                CameraUtil.Update(MainCamera, UpDirection, LookDirection);
                AnimationFrame = 0;
            }
        }

        #endregion

        #region 外部 操作方法

        /// <summary>
        /// 即刻重置动画，将图像状态恢复到平面状态，同时视图状态会在此处调回到起始视图
        /// </summary>
        public void StopAnimation(bool refresh = false)
        {
            // The camera is retargeted even when nothing is unfolded.
            CameraUtil.Target(MainCamera);
            if (AnimationFrame != 0)
            {
                CommonUtil.StopStoryboard(ref storyboard);
                CameraUtil.Update(MainCamera, UpDirection, LookDirection);
                // Assigning 0 runs AnimationFrameChanges, so Unfold(0) returns the model to flat
                // before the unfold objects are hidden and playback is cleared.
                animationFrame = AnimationFrame = 0;
                GetReadyFor_VisibleObject(false);
                IsExpandAnimation = null;
            }
            else if (refresh)
            {
                RefreshView();
            }
        }

        /// <summary>
        /// 外部打开图像方法
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool OpenAnimation(int index)
        {
            // Refused while an animation runs. The operation snapshot is taken before
            // StopAnimation so OldInfo still holds any previous unfold, and the camera is captured
            // after the stop so the blend starts from the flat pose.
            if (Playing)
                return false;
            GetReadyFor_Operation();
            StopAnimation();
            Animation = index;
            IsExpandAnimation = true;
            IsFastforward = false;
            GetReadyFor_AdjustCamera();
            GetReadyFor_VisibleObject();
            GetReadyFor_Storyboard();
            return true;
        }

        /// <summary>
        /// 外部关闭图像方法
        /// </summary>
        /// <returns></returns>
        public bool PutAnimation()
        {
            // Refused while playing or when already flat. The camera is not recaptured: folding
            // returns to the start pose kept when the unfold began.
            if (Playing || AnimationFrame == 0)
                return false;


            IsExpandAnimation = false;
            IsFastforward = false;
            GetReadyFor_Operation();
            GetReadyFor_Storyboard(false);
            return true;
        }

        /// <summary>
        /// 立即完成动画操作
        /// </summary>
        public void Fastforward()
        {
            if (IsExpandAnimation == null)
                return;
            // The running storyboard is stopped so its Completed event does not fire; the
            // completion handler is called directly after jumping the camera and frame to the
            // target end.
            CommonUtil.StopStoryboard(ref storyboard);
            IsFastforward = true;
            if (IsExpandAnimation == true)
            {
                CameraUtil.Update(MainCamera, EndUpDirection, EndLookDirection);
                AnimationFrame = 1;
                ExpandStoryboard_Completed(null, null);
            }
            else
            {
                CameraUtil.Update(MainCamera, UpDirection, LookDirection);
                AnimationFrame = 0;
                FoldStoryboard_Completed(null, null);
            }
        }

        /// <summary>
        /// 将视图所在的Grid的Width和Height与视图所在的Viewport3D对象的相关的长度绑定在一起
        /// </summary>
        /// <param name="element"></param>
        public void BindingLength(FrameworkElement element)
        {
            // One-way bindings, so the element follows the viewport's size but never drives it.
            element.SetBinding(WidthProperty, new Binding("Width") { Source = viewport, Mode = BindingMode.OneWay });
            element.SetBinding(HeightProperty, new Binding("Height") { Source = viewport, Mode = BindingMode.OneWay });
        }

        /// <summary>
        /// 视图重置，模型恢复至平面图状态，视线也指向平面图中心
        /// </summary>
        public void ResetViewPort()
        {
            // Flattens and refreshes first, then clears history and heights, resets the camera and
            // colours, and finally reports the new rotation and size.
            StopAnimation(refresh: true);
            Steps.Reset();
            ViewModel.ResetHeight();
            CameraUtil.Reset(MainCamera, DefaultLookLength, MainViewport);
            ResetGeometryColor();
            OnRotateChanged?.Invoke(CameraUtil.GetRotateAngle(MainCamera));
            On3DSizeChanged?.Invoke(ViewModel.Size3D);
        }

        /// <summary>
        /// Unfold passes true for every non-zero frame; then the animated bounds are used and the
        /// rotate and size callbacks are skipped.
        /// </summary>
        public void ResetViewportState(bool animation = false)
        {
            if (animation || AnimationFrame != 0)
                this.UpdateViewportSize_InAnimating();
            else
            {
                this.UpdateViewportSize_InNotAnimating();
            }

            if (!animation)
            {
                OnRotateChanged?.Invoke(CameraUtil.GetRotateAngle(MainCamera));
                On3DSizeChanged?.Invoke(ViewModel.Size3D);
            }
        }

        public void SetMode(GeometryMode mode, bool refreshView = true)
        {
            Console.WriteLine("SetMode:" + mode.ToString());
            ViewModel.Mode = mode;

            // Only rotate mode attaches the sphere handlers; every other mode detaches them.
            if (mode == GeometryMode.Rotate)
            {
                AddRotateEvent();
            }
            else
            {
                RemoveRotateEvent();
            }

            // Leaving rotation for Default cancels any pending stylus hold and detaches the
            // handler's move tracking.
            if (mode == GeometryMode.Default)
            {
                StylusTimer.Stop();
                if (rotateHandler != null && baseViewport.CameraController != null)
                {
                    baseViewport.CameraController.MouseMove -= rotateHandler.OnMouseMove;
                }
            }
            // Default mode on an unfolded view keeps the unfold and returns before any resize.
            if (mode == GeometryMode.Default && animationFrame != 0)
                return;

            // Fill hides the base viewport and calls the subclass hook only when flat; it returns
            // without the size callback.
            if (mode == GeometryMode.Fill)
            {
                baseViewport.Visibility = Visibility.Collapsed;
                if (AnimationFrame == 0)
                {
                    OnModeSetToFill();
                }
                return;
            }
            else
            {
                // Unfold mode on an already unfolded view defers to the subclass; any other case
                // flattens the view and shows the base viewport again.
                if (mode == GeometryMode.Unfold && animationFrame != 0)
                {
                    //animation 从避免有多次操作animation的时候，视图在停留在中途
                    OnModeSetToUnfold();
                }
                else
                {
                    StopAnimation(refreshView);
                    baseViewport.Visibility = Visibility.Visible;
                }
            }
            On3DSizeChanged?.Invoke(ViewModel.Size3D);



        }

        public void RandomFill()
        {
            // Both snapshots come from GetSaveInfo, which serialises the current record and parses
            // it back into a separate object.
            operation = new Operation()
            {
                Type = OperationType.Fill,
                OldInfo = GetSaveInfo()
            };
            ViewModel.RandomFill();
            operation.NewInfo = GetSaveInfo();
            Steps.Add(operation);
            // Passing two nulls makes the page colour event fire, because that action also raises
            // the event when both brushes are null.
            ViewModel.PageColorChangeAction?.Invoke(null, null);
        }

        public void SetBrushe(Brush brush, FillType type = FillType.All)
        {
            ViewModel.FillBrush = brush;
            ViewModel.FillType = type;
        }

        /// <summary>
        /// 内部返回设置完成后，需要手动在视图中更改属性，以避免调整至平面图时颜色错误的问题
        /// </summary>
        /// <param name="brush"></param>
        /// <param name="isPage"></param>
        /// <param name="limitBrush"></param>
        /// <returns></returns>
        public void SetDefaultBrush(Brush brush, bool isPage, Brush limitBrush = null)
        {
            var halfBrush = GetHalfBrush(brush);
            // Only solid colour brushes produce a half brush; any other brush leaves colours
            // unchanged.
            if (halfBrush == null)
                return;
            if (isPage)
                SetDefaultBrush_Page(brush, halfBrush, limitBrush);
            else
                SetDefaultBrush_Line(brush, halfBrush, limitBrush);
        }

        public void SetDefaultBrush(Brush brush, Brush oldBrush, bool isPage)
        {
            GetHalfBrush(brush);
        }

        public SolidColorBrush GetHalfBrush(Brush brush)
        {
            if (brush is SolidColorBrush brush1)
            {
                var color = brush1.Color;
                // A fully opaque colour keeps its RGB and gets alpha 0x7F (127 of 255), so opaque
                // red becomes half-transparent red; any other alpha is kept.
                if (color.ScA == 1)
                {
                    
                    color.ScA = 0.5f;
                    color = Color.FromArgb(0x7F, color.R, color.G, color.B);
                }
                return new SolidColorBrush(color);
            }
            return null;
        }

        /// <summary>
        /// 设置视图的状态 3维图形只体现视图展开后的状态
        /// </summary>
        /// <param name="json"></param>
        public void InitViewPort3DInfo(string json)
        {
            // Any exception while restoring is logged and swallowed, so a bad record leaves the
            // view partly restored rather than failing.
            try
            {
                var info = DeserializeJson(json);
                if (info == null)
                    return;
                // A record is applied only when this control's class name contains the record's
                // type name.
                if (!GetType().Name.Contains(info.Type.ToString()))
                {
                    return;
                }
                // An empty Id in the record keeps the control's own Id.
                if (!string.IsNullOrEmpty(info.Id))
                    Id = info.Id;
                ViewModel.SetHeight(info.XHeight, info.YHeight, info.ZHeight);
                InitGeometryColor(info);
                ViewModel.FillBrush = info.DefaulFill;
                CameraUtil.Update(MainCamera, info.UpDirection, info.LookDirection, info.Position);

                // For an unfolded record the mode is set before the unfold is applied.
                if (info.IsUnfold)
                {
                    ViewModel.Mode = GeometryMode.Unfold;
                    SetViewPortUnfold(info);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        public ISaveInfo GetSaveInfo()
        {
            // Built on the dispatcher so this can be called from any thread.
            var jsontext = Dispatcher.Invoke(() =>
            {
                return JsonConvert.SerializeObject(GetInfo());
            });
            return DeserializeJson(jsontext);
        }

        /// <summary>
        /// 将模型及视图同时设置为展开状态，此处的展开状态有可能是折叠动画中途的一种状态
        /// </summary>
        /// <param name="info"></param>
        public void SetViewPortUnfold(ISaveInfo info)
        {
            CommonUtil.StopStoryboard(ref storyboard);
            // The saved camera pose is applied first, and the saved start pose is kept as
            // UpDirection and LookDirection for a later fold.
            CameraUtil.Update(MainCamera, info.UpDirection, info.LookDirection, info.Position);
            GetReadyFor_VisibleObject();
            UpDirection = info.UnfoldUpDirection;
            LookDirection = info.UnfoldLookDirection;
            Animation = info.Animation; 
            // The model is put at frame 1, and the viewport is sized straight from the saved width
            // and height rather than from the bounds.
            Animate(1);
            Viewport3DUtil.RefreshViewportSize(info.Width, info.Height, viewport, baseViewport, rotateViewport);
            ViewportSize = new Point(info.Width, info.Height);
            CameraUtil.UpdateWidth(MainCamera, info.Width / 100);
            CameraUtil.UpdateWidth(RotateCamera, info.Width / 100);
            // Without the flag, setting frame 2 would run Unfold(2), which with Duration already 1
            // would move the camera to the end pose and undo the restored camera.
            justUpdateData = true;
            animationFrame = AnimationFrame = 2;
        }

        public virtual ISaveInfo GetViewPortUnfold()
        {
            // IsUnfold here follows the animation index, whereas GetInfo uses the current frame.
            return new ISaveInfo()
            {
                UnfoldUpDirection = UpDirection,
                UnfoldLookDirection = LookDirection,
                Width = ViewportSize.X,
                Height = ViewportSize.Y,
                Animation = Animation,
                UpDirection = MainCamera.UpDirection,
                LookDirection = MainCamera.LookDirection,
                Position = MainCamera.Position,
                IsUnfold = Animation != 0
            };
        }

        /// <summary>
        /// 保存视图的图片，并返回视图信息的Json文本
        /// </summary>
        public async Task<string> GetViewPort3DInfoAsync()
        {
            // InInserting stays true for the whole capture. Switching to Default keeps an unfolded
            // view as it is or flattens a flat one, and the background wait lets layout settle
            // before the image is taken.
            InInserting = true;
            SetMode(GeometryMode.Default);
            await Task.Run(() =>
            {
                AwaitForChange();
            });

            // The record, the PNG and the JSON are all produced on the application dispatcher; the
            // record's Path holds the file written.
            var result = Application.Current.Dispatcher.Invoke<string>(() =>
            {
                var info = GetInfo();
                info.Path = SaveImage();
                return JsonConvert.SerializeObject(info);
            });

            log.Debug($"After Reset: {RenderSize} {RealWidth} {RealHeight}");

            InInserting = false;

            return result;
        }

        #endregion
    }
}
