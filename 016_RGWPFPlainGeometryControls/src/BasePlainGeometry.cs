/*
 * Implements the shared behaviour of an editable plane-geometry shape in a WPF panel. It builds
 * PlainPoint and PlainLine children from the Points collection and keeps those points in a local
 * coordinate system whose bound starts at (0,0), shifting Location whenever that system is
 * re-based. Stylus or mouse input runs Start, Move and End to drag the whole shape; during Move,
 * other shapes in the same Container are tested, and the shape snaps to their points, axis-aligned
 * lines, circle centres or circle tangents within SmallHitGap. Each edit becomes an Operation in
 * Steps, which Undo and Redo replay with recording paused by StopRecord/ResumeRecord. Mode changes
 * decide whether the points, the angles and the shared SizeGrip.Instance are shown.
 */
using Com.Zenvelin.Utils;
using Newtonsoft.Json;
using RG.WPF.PlainGeometry.Model;
using RG.WPF.PlainGeometry.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static RG.WPF.PlainGeometry.Utils.GeometryUtil;
using static RG.WPF.PlainGeometry.Utils.VectorUtil;
using static RG.WPF.PlainGeometry.Utils.VisualUtil;

namespace RG.WPF.PlainGeometry.Controls
{
    /// <summary>
    /// 平面几何图形基类
    /// </summary>
    public abstract class BasePlainGeometry : NotifyControl, IPlainGeometryDataTool, IBasePlainGeometry
    {
        #region 事件
        /// <summary>
        /// Both events start with an empty handler, so IsOperating can raise them without a null
        /// check. OnOperating is raised when IsOperating is set to true, and OnOperated when it is
        /// set to false.
        /// </summary>
        public event EventHandler OnOperating = (sender, e) => { };
        public event EventHandler OnOperated = (sender, e) => { };
        #endregion

        /// <summary>
        /// Names of the template parts that OnApplyTemplate looks up. If either part is missing,
        /// OnApplyTemplate throws.
        /// </summary>
        private const string PartGrid = "PART_Grid";
        private const string PartCanvas = "PART_Canvas";

        /// <summary>
        /// Base sizes at Scale 1. OnScaleChanged multiplies each of them by Scale to get LineWidth,
        /// BackLineWidth and BorderMargin.
        /// </summary>
        protected static readonly double DefaultLineWidth = 4;
        protected static readonly double DefaultBackLineWidth = 32;
        protected static readonly double DefaultBorderMargin = -42;
        /// <summary>
        /// Snap distance in container units. HitPoint, GeometryAbsorbLineByParallel and
        /// HitContactCircle only snap when the gap is at most SmallHitGap.
        /// </summary>
        public static readonly double SmallHitGap = 14;
        public static readonly double BigHitGap = 20;

        /// <summary>
        /// Unit axis vectors. GeometryAbsorbLineByParallel uses them to accept only target lines
        /// that are exactly horizontal or vertical, tested with a cross product of zero.
        /// </summary>
        protected static readonly Vector HorizontalVector = new Vector(1, 0);
        protected static readonly Vector VerticalVector = new Vector(0, 1);

        /// <summary>
        /// Default brush for the wide back line, parsed once from the colour string and shared by
        /// every instance.
        /// </summary>
        protected static readonly Brush DefaultBackLineBrush = new SolidColorBrush
            ((Color)ColorConverter.ConvertFromString("#01000000"));

        /// <summary>
        /// Changing IsSelected goes through OnIsSelectedChanged, which switches Mode between
        /// Selected and None.
        /// </summary>
        public static DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(BasePlainGeometry),
         new UIPropertyMetadata(false, OnIsSelectedPropertyChanged));

        /// <summary>
        /// Changing LineBrush goes through OnLineBrushChanged, which records a ChangeColor step
        /// unless recording has been paused with StopRecord.
        /// </summary>
        public static DependencyProperty LineBrushProperty = DependencyProperty.Register("LineBrush", typeof(Brush), typeof(BasePlainGeometry),
            new UIPropertyMetadata(Brushes.Black, OnLineBrushPropertyChanged));

        /// <summary>
        /// LineStyle is a bool, so each change is a toggle, and OnLineStyleChanged records the old
        /// value as the negation of the new one.
        /// </summary>
        public static readonly DependencyProperty LineStyleProperty
            = DependencyProperty.Register(nameof(LineStyle), typeof(bool), typeof(BasePlainGeometry),
                new UIPropertyMetadata(false, OnLineStylePropertyChanged));

        /// <summary>
        /// These have no change callback. OnScaleChanged sets them from the default widths times
        /// Scale.
        /// </summary>
        public static readonly DependencyProperty LineWidthProperty = DependencyProperty.Register(nameof(LineWidth), typeof(double), typeof(BasePlainGeometry),
                new UIPropertyMetadata(DefaultLineWidth));

        public static readonly DependencyProperty BackLineWidthProperty = DependencyProperty.Register(nameof(BackLineWidth), typeof(double), typeof(BasePlainGeometry),
            new UIPropertyMetadata(DefaultBackLineWidth));

        public static readonly DependencyProperty BackLineBrushProperty = DependencyProperty.Register(nameof(BackLineBrush), typeof(Brush), typeof(BasePlainGeometry),
            new UIPropertyMetadata(DefaultBackLineBrush));

        /// <summary>
        /// Every Mode change runs OnModeChanged, which shows or hides points, angles and the shared
        /// SizeGrip for the new mode.
        /// </summary>
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(nameof(Mode), typeof(PlainGeometryMode), typeof(BasePlainGeometry),
            new UIPropertyMetadata(PlainGeometryMode.None, OnModePropertyChanged));

        /// <summary>
        /// Local-coordinate vertices of the shape. UpdatePolygon re-assigns this property so that
        /// anything bound to it refreshes after the collection is changed in place.
        /// </summary>
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register("Points", typeof(PointCollection), typeof(BasePlainGeometry));

        /// <summary>
        /// The default margin is negative, so the border extends outward. OnScaleChanged replaces
        /// it with DefaultBorderMargin times Scale.
        /// </summary>
        public static readonly DependencyProperty BorderMarginProperty = DependencyProperty.Register("BorderMargin", typeof(Thickness), typeof(BasePlainGeometry),
            new UIPropertyMetadata(new Thickness(DefaultBorderMargin)));

        /// <summary>
        /// Cached parent panel, found lazily by the Container getter. Its coordinate space is the
        /// "world" space in the conversion methods.
        /// </summary>
        private Panel container;
        private Point location;
        private bool isOperating;
        private bool isDeepColorMode;
        private Point lastPoint;
        /// <summary>
        /// The Operation being built by a drag, from Start or the lazy start in Move, until End
        /// records it. OnLineStyleChanged and OnLineBrushChanged also assign it.
        /// </summary>
        private Operation step;
        /// <summary>
        /// Snapshot of Matrix, taken when the control loads and again at each drag start.
        /// </summary>
        private Matrix lastMatrix;
        /// <summary>
        /// lastMovePoint is the previous pointer position, so Move can compute an incremental
        /// delta. lastPoint (above) moves only through AdjustLocation, so it trails the pointer
        /// while a snap holds.
        /// </summary>
        private Point lastMovePoint;
        /// <summary>
        /// Pointer delta between the last two Move calls.
        /// </summary>
        protected Vector lastMoveOffset;
        /// <summary>
        /// Offset from lastPoint to the current pointer. Snap tests add it to world points to
        /// predict where the shape would land if the move were applied.
        /// </summary>
        protected Vector dragGeometryOffset;

        /// <summary>
        /// Stored in save info and restored by SetSaveInfo together with RotateCenter.
        /// </summary>
        public bool IsRotatePointChanged { get; set; }

        /// <summary>
        /// The getter searches once for a parent Panel while the cache is empty. The setter also
        /// decides hasHost: false when the panel is this element's direct Parent, true when
        /// something sits between them.
        /// </summary>
        public Panel Container
        {
            get
            {
                if (container == null)
                {
                    var success = TryFindParent(this, out container);
                    LogUtil.Log.Debug($"BasePlainGeometry TryFindParent Result: {success}");
                }
                return container;
            }
            // When the geometry is a direct child of the panel there is no wrapper, so Index,
            // Matrix and Host use the panel and the private matrix instead of a host.
            set
            {
                container = value;
                if (Parent == container)
                {
                    hasHost = false;
                    return;
                }
                hasHost = true;
            }
        }

        /// <summary>
        /// Writing Location also sets the Canvas.Left/Top attached properties, which positions the
        /// control when its parent is a Canvas.
        /// </summary>
        public Point Location
        {
            get => location; set
            {
                location = value;
                SetValue(Canvas.LeftProperty, location.X);
                SetValue(Canvas.TopProperty, location.Y);
            }
        }

        /// <summary>
        /// 虚实线
        /// </summary>
        public bool LineStyle { get => (bool)GetValue(LineStyleProperty); set => SetValue(LineStyleProperty, value); }

        /// <summary>
        /// 颜色
        /// </summary>
        public Brush LineBrush { get => GetValue(LineBrushProperty) as Brush; set => SetValue(LineBrushProperty, value); }

        /// <summary>
        /// 被选中属性
        /// </summary>
        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }

        /// <summary>
        /// 正在操作
        /// </summary>
        public bool IsOperating
        {
            // The setter raises OnOperating or OnOperated on every assignment, even when the value
            // does not change.
            get => isOperating;
            set
            {
                isOperating = value;
                if (value)
                {
                    OnOperating(this, null);
                }
                else
                {
                    OnOperated(this, null);
                }
            }
        }

        /// <summary>
        /// Scale only reacts to a real change. For example, setting 2 makes LineWidth 8,
        /// BackLineWidth 64 and BorderMargin -84, and then raises PropertyChanged.
        /// </summary>
        private double scale = 1;
        /// <summary>
        /// 缩放比例
        /// </summary>
        public double Scale
        {
            get => scale;
            set
            {
                if (scale != value)
                {
                    scale = value;
                    OnScaleChanged();
                    OnPropertyChanged(nameof(Scale));
                }
            }
        }

        /// <summary>
        /// Generated as a new GUID in the constructor. SetSaveInfo replaces it with the saved Id,
        /// or a new GUID when the saved one is empty.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Holds the save info passed to SetSaveInfo. While it is set, GetSaveInfo serializes it
        /// instead of reading the live state. OnApplyTemplate clears it.
        /// </summary>
        public BasePlainSaveInfo Info { get; protected set; }

        /// <summary>
        /// Only black and white brushes are swapped; any other colour is left as it is. The swap
        /// goes through LineBrush, so it records a ChangeColor step unless recording is paused.
        /// </summary>
        public bool IsDeepColorMode
        {
            get => isDeepColorMode; set
            {
                isDeepColorMode = value;
                if (value)
                {
                    if (LineBrush.Equals(Brushes.Black))
                    {
                        LineBrush = Brushes.White;
                    }
                }
                else
                {
                    if (LineBrush.Equals(Brushes.White))
                    {
                        LineBrush = Brushes.Black;
                    }
                }
            }
        }

        /// <summary>
        /// 边界大小
        /// </summary>
        public virtual Rect Bound { get; protected set; }

        /// <summary>
        /// 图形线
        /// </summary>
        public List<PlainLine> PlainLines { get; private set; } = new List<PlainLine>();
        /// <summary>
        /// 图形点
        /// </summary>
        public List<PlainPoint> PlainPoints { get; private set; } = new List<PlainPoint>();

        /// <summary>
        /// 当前模式
        /// </summary>
        public PlainGeometryMode Mode { get => (PlainGeometryMode)GetValue(ModeProperty); set => SetValue(ModeProperty, value); }

        /// <summary>
        /// Set by derived classes. GetSaveInfo, CreatePlainPointsAngle and the snap tests branch on
        /// it.
        /// </summary>
        public PlainGeometryType Type { get; protected set; }

        /// <summary>
        /// Called with the offset, cast to Point, whenever AdjustLocation or AdjustPoints(Vector)
        /// moves Location.
        /// </summary>
        public Action<Point> AdjustLocationAction { get; set; }

        /// <summary>
        /// Called after each operation is added to Steps by RecordOperation.
        /// </summary>
        public Action OnModified { get; set; }

        /// <summary>
        /// 获取元素在组件中的位置
        /// </summary>
        public int Index => hasHost ? Host.Index : Container.Children.IndexOf(this);

        /// <summary>
        /// 获取元素操作元素
        /// </summary>
        public IInputElement InputElement => this;

        /// <summary>
        /// Created on first access to Steps and owned by this geometry.
        /// </summary>
        private OperationSteps _steps;

        /// <summary>
        /// 操作步骤
        /// </summary>
        public OperationSteps Steps
        {
            get
            {
                if (_steps == null)
                {
                    _steps = new OperationSteps(this);
                }
                return _steps;
            }
        }

        /// <summary>
        /// 多边形点集合
        /// </summary>
        public List<Point> HitPoints { get; protected set; } = new List<Point>();

        public PointCollection Points
        {
            get
            {
                return GetValue(PointsProperty) as PointCollection;
            }
            set
            {
                SetValue(PointsProperty, value);
            }
        }

        /// <summary>
        /// A single instance that WorldBound rewrites on every read, so each caller receives the
        /// same object.
        /// </summary>
        private readonly RectangleGeometry worldBound = new RectangleGeometry();

        /// <summary>
        /// Maps the local Bound corners through screen coordinates into Container coordinates, so
        /// the control must be connected to a presentation source. A degenerate axis is widened by
        /// 1: a horizontal line from (0,50) to (100,50) gets the rectangle (0,50)-(100,51).
        /// </summary>
        public RectangleGeometry WorldBound
        {
            get
            {
                var topleft = LocalToWorld(Bound.TopLeft);
                var bottomRight = LocalToWorld(Bound.BottomRight);
                // 保证 矩形区域有大小，不会导致实际区域比设置的小而是因为点导致不可见
                if (topleft.Y == bottomRight.Y)
                {
                    bottomRight.Y += 1;
                }
                if (topleft.X == bottomRight.X)
                {
                    bottomRight.X += 1;
                }
                worldBound.Rect = new Rect(topleft, bottomRight);
                return worldBound;
            }
        }

        private Canvas canvas;
        public Canvas Canvas => canvas;

        private Grid grid;
        public Grid Grid => grid;

        public Thickness BorderMargin
        {
            get => (Thickness)GetValue(BorderMarginProperty);
            set => SetValue(BorderMarginProperty, value);
        }

        /// <summary>
        /// Reused by HitBound, which rewrites it on each read in the same way WorldBound reuses
        /// worldBound.
        /// </summary>
        private readonly RectangleGeometry hitBound = new RectangleGeometry();

        /// <summary>
        /// 旋转中心
        /// </summary>
        public Point RotateCenter { get; set; }

        /// <summary>
        /// 几何图形的中心
        /// </summary>
        public Point GeometryScreenCeneter => LocalToScreen(GeometryLocalCenter);


        /// <summary>
        /// 几何图形的中心
        /// </summary>
        public Point GeometryLocalCenter => new Point(Bound.Width / 2, Bound.Height / 2);

        public double LineWidth { get => (double)GetValue(LineWidthProperty); set => SetValue(LineWidthProperty, value); }
        public double BackLineWidth { get => (double)GetValue(BackLineWidthProperty); set => SetValue(BackLineWidthProperty, value); }

        /// <summary>
        /// 颜色
        /// </summary>
        public Brush BackLineBrush { get => GetValue(BackLineBrushProperty) as Brush; set => SetValue(BackLineBrushProperty, value); }

        /// <summary>
        /// WorldBound grown by 20 units on each side. For example, (100,100)-(200,150) becomes
        /// (80,80)-(220,170). HitGeometry uses it as a cheap first test before the precise snap
        /// checks.
        /// </summary>
        protected RectangleGeometry HitBound
        {
            get
            {
                var worldBound = WorldBound;
                var pointOne = new Point(worldBound.Rect.TopLeft.X - 20, worldBound.Rect.TopLeft.Y - 20);
                var pointTwo = new Point(worldBound.Rect.BottomRight.X + 20, worldBound.Rect.BottomRight.Y + 20);
                hitBound.Rect = new Rect(pointOne, pointTwo);
                return hitBound;
            }
        }

        /// <summary>
        /// True until the Container setter finds that the panel is the direct parent. The Host
        /// search, Index and Matrix depend on it.
        /// </summary>
        private bool hasHost = true;
        private IPlainGeometryContainer host;
        /// <summary>
        /// Makes the Host walk run at most once. A failed search leaves host null and is not
        /// repeated.
        /// </summary>
        private bool isSearched = false;

        /// <summary>
        /// 父元素
        /// </summary>
        private IPlainGeometryContainer Host
        {
            // Walks up the logical Parent chain, stopping at Container or null, and keeps the
            // first ancestor that implements IPlainGeometryContainer.
            get
            {
                if (hasHost && !isSearched && host == null)
                {
                    isSearched = true;
                    var parent = Parent;
                    while (parent != Container && parent != null)
                    {
                        if (parent is IPlainGeometryContainer canContainerGeometry)
                        {
                            host = canContainerGeometry;
                            break;
                        }
                        else if (parent is FrameworkElement frameworkElement)
                        {
                            parent = frameworkElement.Parent;
                        }
                    }
                }
                return host;
            }
        }

        /// <summary>
        /// 矩阵
        /// </summary>
        public Matrix Matrix
        {
            // A hosted geometry reports its host's matrix. The private field is used only when the
            // geometry sits directly in the panel.
            get => hasHost ? Host.Matrix : matrix;
            set => matrix = value;
        }
        /// <summary>
        /// Cleared by StopRecord and set again by ResumeRecord. While false, brush and line-style
        /// changes do not create undo steps.
        /// </summary>
        private bool keepRecord = true;
        /// <summary>
        /// Device id of the stylus that owns the current gesture, or -1 when none does. End resets
        /// it.
        /// </summary>
        private int stylusId = -1;

        /// <summary>
        /// 与其他区域可以合并的区域
        /// </summary>
        protected List<IPlainGeometryDataTool> orderGeometries;
        /// <summary>
        /// Snap candidates collected by UpdateOrderGeometries at the start of a drag and scanned in
        /// list order by HitGeometry.
        /// </summary>
        protected List<IPlainGeometryDataTool> OrderGeometries
        {
            get
            {
                return orderGeometries ?? (orderGeometries = new List<IPlainGeometryDataTool>());
            }
        }
        /// <summary>
        /// Point the shape is currently snapped to; NaN means no point snap. HitPoint compares
        /// against it to avoid re-snapping to the same target on every move.
        /// </summary>
        protected Point hitedPointTarget = new Point(double.NaN, double.NaN);

        /// <summary>
        /// Snap state from the last HitGeometry pass. When no candidate hits, it is reset together
        /// with hitedPointTarget and hitedPlainLineTarget.
        /// </summary>
        protected bool isHited = false;
        protected IPlainGeometryDataTool hitedGeometry;
        /// <summary>
        /// Own edge currently snapped tangent to a circle. HitContactCircle gives this edge a
        /// 5-unit preference so the snap does not flicker between edges.
        /// </summary>
        protected PlainLine hitedPlainLineTarget;

        /// <summary>
        /// NaN marks an unknown local rotate centre. ScaleTo then derives it from the SizeGrip
        /// rotate point.
        /// </summary>
        public Point LocalRotateCenter { get; set; } = new Point(double.NaN, double.NaN);

        /// <summary>
        /// 是否需要修正 LocalRotateCenter （图形的数据会影响修正）
        /// </summary>
        protected bool needOffsetLocalRotateCenter = false;
        /// <summary>
        /// Predicted world positions of this shape's points (current world point plus
        /// dragGeometryOffset), rebuilt by UpdateDragGeometryOffset on each move.
        /// </summary>
        public List<Point> WorldPoints { get; set; } = new List<Point>();
        /// <summary>
        /// Set when a drag starts lazily in Move rather than in Start. While it is set,
        /// OnLostStylusCapture ignores lost capture, and End clears it.
        /// </summary>
        private bool isPlainAngleChangeToMove = false;

        /// <summary>
        /// Points the default style key at this type, so the theme style with PART_Grid and
        /// PART_Canvas is applied.
        /// </summary>
        static BasePlainGeometry()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BasePlainGeometry),
                new FrameworkPropertyMetadata(typeof(BasePlainGeometry)));
        }

        /// <summary>
        /// Turns off the stylus press-and-hold gesture for this element, so a held pen is not
        /// turned into another gesture while dragging.
        /// </summary>
        public BasePlainGeometry()
        {
            Id = Guid.NewGuid().ToString();
            SetValue(Stylus.IsPressAndHoldEnabledProperty, false);
            // The matrix snapshot is deferred to Loaded, because Matrix may come from a host that
            // can only be found once the element is in the tree.
            Loaded += BasePlainGeometry_Loaded;
        }

        private void BasePlainGeometry_Loaded(object sender, RoutedEventArgs e)
        {
            lastMatrix = Matrix;
        }

        /// <summary>
        /// Points must come before lines, because CreatePlainLines pairs up entries of PlainPoints.
        /// </summary>
        private void InitGeometryData()
        {
            CreatePlainPoints();
            CreatePlainLines();
        }

        /// <summary>
        /// Creates one PlainPoint per entry of Points, with the same index, so PlainPoints[i]
        /// always mirrors Points[i]. A null Points produces no points.
        /// </summary>
        protected virtual void CreatePlainPoints()
        {
            if (Points == null)
            {
                return;
            }
            for (int i = 0; i < Points.Count; i++)
            {
                Point point = Points[i];
                PlainPoint newPlainPoint = new PlainPoint(this, i, point);
                PlainPoints.Add(newPlainPoint);
            }
        }

        /// <summary>
        /// 创建线
        /// </summary>
        private void CreatePlainLines()
        {
            if (Points == null)
            {
                return;
            }
            // Joins each point to the next. With three points this gives the edges 0-1 and 1-2,
            // and the block below adds the closing edge 2-0. Two points give a single open
            // segment.
            for (int i = 1; i < PlainPoints.Count; i++)
            {
                PlainPoint plainPoint1 = PlainPoints[i - 1];
                PlainPoint plainPoint2 = PlainPoints[i];
                PlainLine plainLine = new PlainLine(this, plainPoint1, plainPoint2);
                PlainLines.Add(plainLine);
            }

            // Only shapes with more than two points are closed, so a two-point line gets no
            // duplicate edge back to its start.
            if (Points.Count > 2)
            {
                int i = Points.Count - 1;
                int j = 0;
                PlainPoint plainPoint1 = PlainPoints[i];
                PlainPoint plainPoint2 = PlainPoints[j];
                PlainLine plainLine = new PlainLine(this, plainPoint1, plainPoint2);
                PlainLines.Add(plainLine);
            }
        }

        private void LoadGeometryData()
        {
            LoadPlainPoints();
            UpdateBound();
        }

        /// <summary>
        /// Places the point controls on the template canvas, so they are drawn inside this
        /// control's local coordinates.
        /// </summary>
        private void LoadPlainPoints()
        {
            foreach (var plainPoint in PlainPoints)
            {
                Canvas.Children.Add(plainPoint);
            }
        }

        /// <summary>
        /// Runs in order: find the template parts, build points and lines, add them to the canvas,
        /// move the points so the bound starts at (0,0), create angles, add derived-class bindings,
        /// and finally drop any cached save info so later saves read the live state.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The parts are cached, so the lookup runs only while they are still null.
            if (canvas == null)
            {
                canvas = Template.FindName(PartCanvas, this) as Canvas;
            }

            if (grid == null)
            {
                grid = Template.FindName(PartGrid, this) as Grid;
                grid.SetValue(NameProperty, "PlainGeometryGrid");
            }

            if (canvas == null || grid == null)
            {
                throw new Exception("BasePlainGeometry 不能没有 Part_Canvas 或者 Part_Grid");
            }

            InitGeometryData();

            LoadGeometryData();

            // Runs after LoadGeometryData has computed Bound, so the re-basing offset is the
            // bound's top-left.
            AdjustInitPoints();

            CreatePlainPointsAngle();

            AddBindings();

            Info = null;
        }

        /// <summary>
        /// Hook for derived classes. The default re-bases the points to a bound at (0,0).
        /// </summary>
        protected virtual void AdjustInitPoints()
        {
            AdjustPoints();
        }

        /// <summary>
        /// Hook called near the end of OnApplyTemplate, after points, lines and angles exist. The
        /// base adds nothing.
        /// </summary>
        protected virtual void AddBindings()
        {
        }

        #region 属性监听

        /// <summary>
        /// The static callbacks forward each change to the instance handler of the same property.
        /// </summary>
        private static void OnIsSelectedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BasePlainGeometry)?.OnIsSelectedChanged();
        }

        private static void OnLineStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BasePlainGeometry)?.OnLineStyleChanged();
        }

        private static void OnLineBrushPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BasePlainGeometry)?.OnLineBrushChanged(e.OldValue as Brush);
        }

        private static void OnModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BasePlainGeometry)?.OnModeChanged();
        }

        #endregion

        #region 公用方法

        /// <summary>
        /// Changes the brush without creating a ChangeColor undo step.
        /// </summary>
        public void SetDefaultBrush(Brush brush)
        {
            StopRecord();
            LineBrush = brush;
            ResumeRecord();
        }

        /// <summary>
        /// 获取保存信息
        /// </summary>
        public virtual BasePlainSaveInfo GetSaveInfo()
        {
            // Built on the dispatcher thread, because it reads dependency properties and child
            // controls. The info is turned into a JSON string inside the invoke and parsed back
            // outside it, so the caller receives a separate copy.
            string json = Dispatcher.Invoke(() =>
            {
                if (Info == null)
                {
                    BasePlainSaveInfo newInfo = new BasePlainSaveInfo()
                    {
                        Id = Id,
                        Type = Type,
                        LineBrush = LineBrush.ToString(),
                        LineStyle = LineStyle,
                        RotateCenter = RotateCenter,
                        IsRotatePointChanged = IsRotatePointChanged,
                    };
                    if (Points != null)
                    {
                        newInfo.Points = Points.Clone();
                    }

                    // Line, Circle, Pie and Ellipse save no angle flags. Other types save one flag
                    // for each point whose AngleValue is a PlainAngle.
                    switch (Type)
                    {
                        case PlainGeometryType.Line:
                        case PlainGeometryType.Circle:
                        case PlainGeometryType.Pie:
                        case PlainGeometryType.Ellipse:
                            break;
                        default:
                            newInfo.AngleVisibles = new List<bool>();
                            foreach (var i in PlainPoints)
                            {
                                if (i.AngleValue is PlainAngle angle)
                                {
                                    newInfo.AngleVisibles.Add(angle.AngleVisibility == Visibility.Visible);
                                }
                            }
                            break;
                    }
                    return JsonConvert.SerializeObject(newInfo);
                }
                else
                {
                    return JsonConvert.SerializeObject(Info);
                }
            });
            Console.WriteLine(json);
            // Deserializing gives a new object each time, even when the cached Info was
            // serialized.
            return JsonConvert.DeserializeObject<BasePlainSaveInfo>(json);
        }

        /// <summary>
        /// 设置保存
        /// </summary>
        /// <param name="info"></param>
        public virtual void SetSaveInfo(BasePlainSaveInfo info)
        {
            // A null info leaves the geometry unchanged.
            if (info == null)
            {
                return;
            }
            Id = string.IsNullOrEmpty(info.Id) ? Guid.NewGuid().ToString() : info.Id;

            // The rotate centre is restored only when both coordinates are numbers. Otherwise the
            // current RotateCenter and IsRotatePointChanged are kept.
            if (!double.IsNaN(info.RotateCenter.X))
            {
                if (!double.IsNaN(info.RotateCenter.Y))
                {
                    RotateCenter = info.RotateCenter;
                    IsRotatePointChanged = info.IsRotatePointChanged;
                }
            }

            // Restoring the saved brush and line style must not appear as user edits, so recording
            // is paused around them.
            StopRecord();
            LineBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(info.LineBrush));
            LineStyle = info.LineStyle;
            ResumeRecord();

            Points = info.Points;
            // Kept until UpdateAnglesVisible runs and applies them by point index. It is cleared
            // there after use.
            angleVisibles = info.AngleVisibles;
            // UpdatePoints only runs once the template has built the lines. Before that,
            // OnApplyTemplate builds the points from the new Points itself.
            UpdatePoints();
            AdjustPoints();

            // Cached so that GetSaveInfo returns this info unchanged until OnApplyTemplate clears
            // it.
            Info = info;
        }

        /// <summary>
        /// Undo and Redo only forward to Steps with the callback. The single-operation overloads
        /// further down do the actual replay.
        /// </summary>
        public void Undo(Action<Operation> action)
        {
            Steps.Undo(action);
        }

        public void Redo(Action<Operation> action)
        {
            Steps.Redo(action);
        }

        public void ShowPoints()
        {
            UpdatePointsVisibility(Visibility.Visible);
        }

        public void HidePoints()
        {
            UpdatePointsVisibility(Visibility.Collapsed);
        }

        /// <summary>
        /// 重置本地的中心点
        /// </summary>
        public void ResetLocalRotateCenter()
        {
            LocalRotateCenter = new Point(double.NaN, double.NaN);
        }

        /// <summary>
        /// 尝试获取某下标的点
        /// </summary>
        /// <param name="index"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public virtual bool TryGetPlainPoint(int index, out PlainPoint point)
        {
            point = null;
            if (PlainPoints == null || PlainPoints.Count == 0)
            {
                return false;
            }
            // Wraps any index, negative included. With 4 points, -1 gives -1, then 3, then 3, and
            // 5 gives 1, then 5, then 1. Only an empty or null list returns false.
            index %= PlainPoints.Count;
            index += PlainPoints.Count;
            index %= PlainPoints.Count;
            point = PlainPoints[index];
            return true;
        }

        /// <summary>
        /// 记录控制点的步骤
        /// </summary>
        /// <param name="step"></param>
        public virtual void LogControlPoints(ControlPointsStep step)
        {
            // Copies Location, RotateCenter and every current point into the step, so a scale or
            // rotate can later be restored by UndoRedoControlPoints.
            if (step == null)
            {
                return;
            }
            step.Location = Location;
            step.RotateCenter = RotateCenter;
            foreach (var point in Points)
            {
                step.ControlPoints.Add(point);
            }
        }

        /// <summary>
        /// 判断是否是当前区域
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public virtual bool IsInRegion(Point point)
        {
            return IsInRegion(PlainPoints, point);
        }

        public bool IsInRegion(IList<PlainPoint> points, Point point)
        {
            //保存图形的PathGeometry
            PathGeometry path = new PathGeometry();

            //第一步，指定起点
            PathFigure pathFigure = new PathFigure();
            // The figure runs through every point in order. FillContains tests the filled area
            // with zero tolerance, so a point counts only if it lies inside that area.
            path.Figures.Add(pathFigure);
            //图形起点
            pathFigure.StartPoint = points[0].Point;

            //第几部，绘制点坐标
            for (int i = 1; i < points.Count; i++)
            {
                pathFigure.Segments.Add(new System.Windows.Media.LineSegment(points[i].Point, true));
            }

            //判断前景色区域是否包含鼠标位置点
            return path.FillContains(point, 0, ToleranceType.Absolute);
        }

        /// <summary>
        /// 判断是否是镂空的图形点击
        /// </summary>
        /// <param name="plainPoint"></param>
        /// <returns></returns>
        public bool IsHollowPoint(PlainPoint plainPoint)
        {
            // Tests whether the point lies inside the polygon formed by all the other points.
            var result = PlainPoints.Except(new PlainPoint[] { plainPoint });
            if (result == null)
            {
                return false;
            }
            return IsInRegion(result.ToList(), plainPoint.Point);
        }

        /// <summary>
        /// 尝试获取点共线的PlainLine
        /// </summary>
        /// <param name="point"></param>
        /// <param name="lines"></param>
        /// <returns></returns>
        public bool TryGetLines(PlainPoint point, out PlainLine[] lines)
        {
            // Collects every edge whose InLine check accepts the point. The array is empty when
            // none does.
            lines = null;
            var lineList = new List<PlainLine>();
            foreach (PlainLine line in PlainLines)
            {
                if (line.InLine(point))
                {
                    lineList.Add(line);
                }
            }
            lines = lineList.ToArray();
            return lines != null;
        }

        /// <summary>
        /// 指定某个下标修改的时候数据更新
        /// </summary>
        /// <param name="point"></param>
        public virtual void UpdateGeometryData(PlainPoint point)
        {
            // Writes one moved point back into Points, then refreshes the bound polygon and Bound.
            // Unlike AdjustPoints, it does not re-base to (0,0).
            Points[point.Index] = point.Point;
            UpdatePolygon();
            UpdateBound();
        }

        /// <summary>
        /// Recomputes Bound from the local Points and returns it.
        /// </summary>
        public virtual Rect UpdateBound()
        {
            return Bound = Utils.GeometryUtil.GetBound(Points);
        }

        /// <summary>
        /// 调整各个点的偏移量，用于平移本地坐标系
        /// </summary>
        /// <param name="offset"></param>
        public void AdjustPoints(Vector offset)
        {
            // A zero offset means the points are already based at (0,0), so nothing moves.
            if (offset.X == 0 && offset.Y == 0)
            {
                return;
            }
            // Moves every point by -offset and Location by +offset, so the shape stays put on
            // screen while its local origin moves. Example: with the bound at (10,5) and Location
            // (100,100), the point (10,5) becomes (0,0) and Location becomes (110,105).
            foreach (var point in PlainPoints)
            {
                Point plainPointPoint = point.Point;
                point.Point = new Point(plainPointPoint.X - offset.X, plainPointPoint.Y - offset.Y);
                Points[point.Index] = point.Point;
                point.AngleValue?.UpdateLocation();
            }
            UpdatePolygon();
            Location = new Point(Location.X + offset.X, Location.Y + offset.Y);
            // The size is kept and only the origin is reset, because every point was just moved by
            // exactly the bound's old location.
            AdjustLocationAction?.Invoke((Point)offset);
            Bound = new Rect(new Point(0, 0), Bound.Size);
        }

        /// <summary>
        /// Every recorded operation also triggers OnModified.
        /// </summary>
        public void RecordOperation(Operation step)
        {
            Steps.Add(step);
            OnModified?.Invoke();
        }

        /// <summary>
        /// Replays one operation backwards with recording paused, so the restored values do not
        /// create new steps.
        /// </summary>
        public void Undo(Operation operation)
        {
            StopRecord();
            switch (operation.Type)
            {
                case OperationType.ChangeColor:
                    {
                        LineBrush = operation.ChangeLineColor.Old;
                        break;
                    }

                case OperationType.ChangeLineStyle:
                    {
                        LineStyle = operation.ChangeLineStyle.Old;
                        break;
                    }

                case OperationType.ChangeAngleVisible:
                    {
                        PlainPoints[operation.PointIndex].SwitchAngleVisible(operation.ChangedAnlgeVisible.Old);
                        break;
                    }

                case OperationType.DragGeometry:
                    {
                        RotateCenter = operation.DragGeometry.Old.RotateCenter;
                        // The rotate centre has just been restored directly, so AdjustLocation
                        // must not shift it again by the offset.
                        AdjustLocation(operation.DragGeometry.Old.Location - Location, false);
                        break;
                    }

                case OperationType.DragPoint:
                    {
                        // Applies the drag's re-basing offset in reverse before putting the point
                        // back at its old position.
                        UndoRedoDragPoint(-operation.DragOffset, operation.PointIndex, operation.DragPoint.Old);
                        break;
                    }

                case OperationType.ScaleGeometry:
                case OperationType.RotateGeometry:
                    {
                        // Restoring the control points re-bases the shape. Location is then set
                        // from the snapshot by moving the difference to the current Location.
                        UndoRedoControlPoints(operation.ChangeControlPoints.Old.ControlPoints);
                        RotateCenter = operation.ChangeControlPoints.Old.RotateCenter;
                        ResetLocalRotateCenter();
                        AdjustLocation(operation.ChangeControlPoints.Old.Location - Location, false);
                        break;
                    }

                case OperationType.RotatePoint:
                    {
                        // Undo clears LocalRotateCenter, while Redo below recomputes it from the
                        // restored world centre.
                        RotateCenter = operation.RotateAtPoint.Old;
                        ResetLocalRotateCenter();
                        break;
                    }
            }
            ResumeRecord();
        }

        /// <summary>
        /// Replaces the contents of the existing collection instead of assigning a new one.
        /// UpdatePoints then copies Points[i] to PlainPoints[i] for each point, so the list must
        /// hold one entry per PlainPoint.
        /// </summary>
        protected virtual void UndoRedoControlPoints(IList<Point> points)
        {
            Points.Clear();
            foreach (var point in points)
            {
                Points.Add(point);
            }
            UpdatePoints();
            AdjustPoints();
        }

        /// <summary>
        /// Mirror of Undo, using the New side of each recorded pair with recording paused.
        /// </summary>
        public void Redo(Operation operation)
        {
            StopRecord();
            switch (operation.Type)
            {
                case OperationType.ChangeColor:
                    {
                        LineBrush = operation.ChangeLineColor.New;
                        break;
                    }

                case OperationType.ChangeLineStyle:
                    {
                        LineStyle = operation.ChangeLineStyle.New;
                        break;
                    }
                case OperationType.ChangeAngleVisible:
                    {
                        PlainPoints[operation.PointIndex].SwitchAngleVisible(operation.ChangedAnlgeVisible.New);
                        break;
                    }
                case OperationType.DragGeometry:
                    {
                        RotateCenter = operation.DragGeometry.New.RotateCenter;
                        AdjustLocation(operation.DragGeometry.New.Location - Location, false);
                        break;
                    }

                case OperationType.DragPoint:
                    {
                        UndoRedoDragPoint(operation.DragOffset, operation.PointIndex, operation.DragPoint.New);
                        break;
                    }

                case OperationType.ScaleGeometry:
                case OperationType.RotateGeometry:
                    {
                        UndoRedoControlPoints(operation.ChangeControlPoints.New.ControlPoints);
                        RotateCenter = operation.ChangeControlPoints.New.RotateCenter;
                        LocalRotateCenter = new Point(double.NaN, double.NaN);
                        AdjustLocation(operation.ChangeControlPoints.New.Location - Location, false);
                        break;
                    }

                case OperationType.RotatePoint:
                    {
                        RotateCenter = operation.RotateAtPoint.New;
                        // Recomputed from the world centre, so it depends on the current Location.
                        LocalRotateCenter = WorldToLocal(RotateCenter);
                        break;
                    }
            }
            ResumeRecord();
        }

        /// <summary>
        /// 判断是否命中特定区域
        /// </summary>
        /// <param name="geometry"></param>
        /// <returns></returns>
        public bool HitArea(RectangleGeometry geometry)
        {
            // True when this shape's world rectangle intersects the given geometry in any way.
            return WorldBound.FillContainsWithDetail(geometry) != IntersectionDetail.Empty;
        }

        /// <summary>
        /// Both overloads refresh every edge's slope data. The second passes a drag offset through.
        /// </summary>
        public void UpdateLineSlope()
        {
            foreach (var line in PlainLines)
            {
                line.UpdateSlope();
            }
        }

        public void UpdateLineSlope(Vector vector)
        {
            foreach (var line in PlainLines)
            {
                line.UpdateSlope(vector);
            }
        }

        #endregion

        #region 坐标转换
        /// <summary>
        /// "Local" is this control's coordinate space and "world" is Container's. Every conversion
        /// goes through screen coordinates, so both elements must be connected to a presentation
        /// source.
        /// </summary>
        public Point ScreenToLocal(Point screenPoint)
        {
            return PointFromScreen(screenPoint);
        }

        public Point ScreenToWorld(Point screenPoint)
        {
            return Container.PointFromScreen(screenPoint);
        }

        public Point LocalToScreen(Point localPoint)
        {
            return PointToScreen(localPoint);
        }

        public Point LocalToWorld(Point localPoint)
        {
            return ScreenToWorld(LocalToScreen(localPoint));
        }

        public Point WorldToScreen(Point worldPoint)
        {
            return Container.PointToScreen(worldPoint);
        }

        public Point WorldToLocal(Point worldPoint)
        {
            return ScreenToLocal(WorldToScreen(worldPoint));
        }

        #endregion

        #region 事件处理

        protected override void OnStylusDown(StylusDownEventArgs e)
        {
            LogUtil.Log.Debug($"PlainGeometry - StylusDown {e.StylusDevice.Id} {stylusId}");
            Console.WriteLine($"PlainGeometry - StylusDown {e.StylusDevice.Id} {stylusId}");
            // In DragPoint mode a point is being dragged, so the shape does not start its own
            // drag.
            if (Mode == PlainGeometryMode.DragPoint)
            {
                return;
            }
            // A press on one of the child controls only records the pen and the start position.
            // The whole-shape drag then starts lazily in Move if the pen moves.
            if (e.OriginalSource is PlainControl)
            {
                stylusId = e.StylusDevice.Id;
                lastMovePoint = lastPoint = e.GetPosition(Container);
                return;
            }
            // During a drag, a second pen with a different id is swallowed, so it cannot take over
            // the gesture.
            if (Mode == PlainGeometryMode.DragGeometry)
            {
                // 当其他笔操作时，应该不生效
                if (stylusId != -1 && stylusId != e.StylusDevice.Id)
                {
                    e.Handled = true;
                    return;
                }
            }
            Console.WriteLine("PlainGeometry - StylusDown StylusDevice");
            // Capturing the stylus keeps Move events coming even when the pen leaves the shape's
            // bounds.
            stylusId = e.StylusDevice.Id;
            Stylus.Capture(this);
            var point = e.GetPosition(Container);
            Start(point);
        }

        /// <summary>
        /// Runs when capture is lost while a pen was tracked and its first button is not reported
        /// as up. It is skipped for drags started lazily in Move.
        /// </summary>
        protected override void OnLostStylusCapture(StylusEventArgs e)
        {
            if (isPlainAngleChangeToMove)
            {
                return;
            }
            if (stylusId != -1)
            {
                // 按着 如果是笔按下，就抬起
                if (e.StylusDevice.StylusButtons[0].StylusButtonState != StylusButtonState.Up)
                {
                    // Setting Selected and then None runs OnModeChanged twice: the grip is first
                    // targeted at this shape, then released, and the points are hidden.
                    Mode = PlainGeometryMode.Selected;
                    Mode = PlainGeometryMode.None;
                    OnStylusUp(e);
                }
                // 如果是鼠标按下，就不做处理
            }
            base.OnLostStylusCapture(e);
        }

        protected override void OnStylusMove(StylusEventArgs e)
        {
            LogUtil.Log.Debug($"PlainGeometry - StylusMove {Mode} {e.StylusDevice.Id} {stylusId}");
            Console.WriteLine($"PlainGeometry - StylusMove {Mode} {e.StylusDevice.Id} {stylusId}");
            // Only the pen that started the gesture moves the shape. Its events are marked
            // handled.
            if (e.StylusDevice.Id == stylusId)
            {
                Move(e.GetPosition(Container));
                e.Handled = true;
            }
        }

        protected override void OnStylusUp(StylusEventArgs e)
        {
            LogUtil.Log.Debug($"PlainGeometry - StylusUp {e.StylusDevice.Id} {stylusId}");
            Console.WriteLine($"PlainGeometry - StylusUp {e.StylusDevice.Id} {stylusId}");
            // The drag ends only when the tracked pen lifts during DragGeometry. Other pens and
            // other modes are ignored.
            if (Mode == PlainGeometryMode.DragGeometry && e.StylusDevice.Id == stylusId)
            {
                Console.WriteLine("PlainGeometry - StylusUp");
                End();
            }
        }

        // Mouse
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // 屏蔽鼠标
            if (IsStylusOver)
            {
                // Stylus input also arrives as promoted mouse events, so returning here keeps a
                // pen gesture from being handled a second time.
                return;
            }
            if (Mode == PlainGeometryMode.DragPoint)
            {
                return;
            }
            // As with the stylus, a press on a child control only records positions, and the drag
            // starts lazily in Move. Marking the event handled stops it from bubbling.
            if (e.OriginalSource is PlainControl)
            {
                lastMovePoint = lastPoint = e.GetPosition(Container);
                e.Handled = true;
                return;
            }
            Mouse.Capture(this);
            var point = e.GetPosition(Container);
            Start(point);
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // 屏蔽鼠标
            if (IsStylusOver)
            {
                return;
            }
            // 过滤鼠标操作
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                // Only a drag with the left button held moves the shape.
                return;
            }
            if (Mode == PlainGeometryMode.DragGeometry)
            {
                Move(e.GetPosition(Container));
                e.Handled = true;
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            // 屏蔽鼠标
            if (IsStylusOver)
            {
                return;
            }
            if (Mode == PlainGeometryMode.DragGeometry)
            {
                End();
                e.Handled = true;
            }
        }
        #endregion

        #region 事件函数

        /// <summary>
        /// Switching to DragGeometry hides the points, angles and grip through OnModeChanged. The
        /// operation stores the old Location and RotateCenter so End can record the drag.
        /// </summary>
        private void Start(Point point)
        {
            Mode = PlainGeometryMode.DragGeometry;
            lastMovePoint = lastPoint = point;
            LogUtil.Log.Debug($"LastPoint:{point}");
            IsOperating = true;
            step = new Operation(OperationType.DragGeometry);
            step.DragGeometry.Old.Location = Location;
            step.DragGeometry.Old.RotateCenter = RotateCenter;

            var limit = DateTime.Now;
            // Snap candidates are collected once per drag, not on every move.
            UpdateOrderGeometries();
            lastMatrix = Matrix;

            LogUtil.Log.Debug($"Cost Time: {(DateTime.Now - limit).TotalSeconds} s");
        }

        /// <summary>
        /// Moves the shape by the pointer offset from lastPoint, unless a snap takes over.
        /// </summary>
        private void Move(Point point)
        {
            LogUtil.Log.Debug($"LastPoint:{lastPoint} CurPoint:{point}");
            // Repeated positions are skipped, so a stationary pointer produces no movement and no
            // snap work.
            if (point == lastPoint || point == lastMovePoint)
            {
                return;
            }
            // The drag started on a child control, so this first move sets up what Start would
            // have done: capture, the operation snapshot, snap candidates and the matrix.
            if (!IsOperating)
            {
                IsOperating = true;
                isPlainAngleChangeToMove = true;
                if (IsStylusOver)
                {
                    Stylus.Capture(this);
                }
                else
                {
                    Mouse.Capture(this);
                }
                step = new Operation(OperationType.DragGeometry);
                step.DragGeometry.Old.Location = Location;
                step.DragGeometry.Old.RotateCenter = RotateCenter;
                UpdateOrderGeometries();
                lastMatrix = Matrix;
            }
            Console.WriteLine($"IsHited:{isHited} LastPoint:{lastPoint} LastMovePoint:{lastMovePoint} CurPoint:{point}");
            lastMoveOffset = point - lastMovePoint;
            lastMovePoint = point;
            // lastPoint only moves inside AdjustLocation. Without a snap it catches up with the
            // pointer, so the offset is the step since the last move: from (0,0) to (5,3) gives
            // (5,3). While a snap holds and AdjustLocation is not called, the offset keeps growing
            // until the predicted points leave SmallHitGap and the snap releases.
            var offSet = point - lastPoint;
            // The predicted world points must be refreshed before the snap tests, because those
            // tests read WorldPoints and dragGeometryOffset.
            UpdateDragGeometryOffset(offSet);
            Console.WriteLine($"BasePlainGeometry Move:{point}:{offSet}");
            // A snap moves the shape itself, or holds it in place, so the plain move is skipped.
            if (OrderGeometries.Count > 0)
            {
                if (HitGeometry())
                {
                    return;
                }
            }
            AdjustLocation(offSet);
        }

        /// <summary>
        /// Ends the drag and raises OnOperated. An undo step is recorded only if Location actually
        /// changed, so a simple tap adds nothing to Steps.
        /// </summary>
        private void End()
        {
            IsOperating = false;
            isPlainAngleChangeToMove = false;
            if (step != null)
            {
                if (step.DragGeometry.Old.Location != Location)
                {
                    step.DragGeometry.New.RotateCenter = RotateCenter;
                    step.DragGeometry.New.Location = Location;
                    RecordOperation(step);
                }
                step = null;
            }
            // Clears the tracked pen, so the next press from any device can start a gesture.
            stylusId = -1;
            ReleaseMouseCapture();
        }
        #endregion

        /// <summary>
        /// 调整位置
        /// </summary>
        /// <param name="offset"></param>
        public void AdjustLocation(Vector offset, bool updateRotateCenter = true)
        {
            // Also advances lastPoint by the same amount, which keeps the next Move's offset
            // relative to where the shape now is.
            lastPoint += offset;
            Location += offset;
            if (updateRotateCenter)
            {
                // The rotate centre is moved by the offset times Scale. For example, an offset of
                // (10,0) at Scale 2 moves it by (20,0).
                RotateCenter += new Vector(offset.X * Scale, offset.Y * Scale);
            }
            AdjustLocationAction?.Invoke((Point)offset);
        }

        /// <summary>
        /// 更新命中点
        /// </summary>
        public virtual void UpdateHitPoints()
        {
            // Publishes this shape's world-space vertices, which other shapes use as snap targets
            // in HitPoint.
            HitPoints.Clear();
            foreach (var point in PlainPoints)
            {
                HitPoints.Add(point.WorldPoint);
            }
        }

        /// <summary>
        /// Collects the other shapes in the container whose pixel bounds overlap the container's
        /// bounds, and refreshes their slopes and hit points for snap tests.
        /// </summary>
        private void UpdateOrderGeometries()
        {
            OrderGeometries.Clear();
            var geometries = Container.Children.OfType<IPlainGeometryContainer>();
            // The container list includes this shape's own wrapper, so with one entry or fewer
            // there is nothing to snap to.
            if (geometries.Count() <= 1)
            {
                return;
            }
            RectangleGeometry containerBounds = GetPixelBounds(Container);

            // 由于最外层时放在最前面，为了不影响其他内层选中，吸附时选中的排序应该逆序
            int selectIndex = int.MaxValue;

            foreach (IPlainGeometryContainer containerGeometry in geometries)
            {
                var geometry = containerGeometry.Geometry as IPlainGeometryDataTool;
                if (geometry == this)
                {
                    continue;
                }
                // Shapes whose bounds do not overlap the container's are skipped and are never
                // snap targets.
                RectangleGeometry bounds = GetPixelBounds(geometry as FrameworkElement);
                var visible = containerBounds.FillContainsWithDetail(bounds);
                if (visible == IntersectionDetail.Empty)
                {
                    continue;
                }
                geometry.UpdateLineSlope();
                geometry.UpdateHitPoints();

                // A shape with a lower Index than any seen so far is appended; any other is put at
                // the front. Indices met in the order 3, 1, 5 give [3], then [3,1], then [5,3,1].
                if (geometry.Index < selectIndex)
                {
                    selectIndex = geometry.Index;
                    OrderGeometries.Add(geometry);
                }
                else
                {
                    OrderGeometries.Insert(0, geometry);
                }
            }
        }

        /// <summary>
        /// Stores the pending offset and computes where every vertex would be after it. Line shapes
        /// also pass the offset to their edges' slope update.
        /// </summary>
        protected void UpdateDragGeometryOffset(Vector offset)
        {
            dragGeometryOffset = offset;

            if (Type == PlainGeometryType.Line)
            {
                foreach (var line in PlainLines)
                {
                    line.UpdateSlope(offset);
                }
            }

            WorldPoints.Clear();
            foreach (PlainPoint point in PlainPoints)
            {
                WorldPoints.Add(point.WorldPoint + offset);
            }
        }

        /// <summary>
        /// Tries candidates in list order and stops at the first one that snaps. When none does,
        /// all snap state is cleared, so the next hit is treated as new.
        /// </summary>
        protected virtual bool HitGeometry()
        {
            if (OrderGeometries.Count == 0)
            {
                return false;
            }
            foreach (IPlainGeometryDataTool geometry in OrderGeometries)
            {
                if (HitGeometry(geometry))
                {
                    isHited = true;
                    hitedGeometry = geometry;
                    return true;
                }
            }
            isHited = false;
            hitedPointTarget = new Point(double.NaN, double.NaN);
            hitedPlainLineTarget = null;
            hitedGeometry = null;
            return false;
        }

        /// <summary>
        /// Rejects quickly when the candidate's world bound does not meet this shape's 20-unit
        /// padded bound. Otherwise it picks the snap rules by the candidate's type.
        /// </summary>
        protected bool HitGeometry(IPlainGeometryDataTool geometry)
        {
            if (geometry == null)
            {
                return false;
            }
            if (!geometry.HitArea(HitBound))
            {
                return false;
            }
            switch (geometry.Type)
            {
                case PlainGeometryType.Line:
                    {
                        return
                            // 1.判断图形是否吸附目标线上，这里没有用线段因为旋转线段没有意义而且不方便判断
                            (GeometryAbsorbLineByParallel(geometry as LineSegment))

                            // 2.判断图形的点是否吸附线上的端点
                            || HitPoint(geometry);
                    }
                case PlainGeometryType.Circle:
                case PlainGeometryType.Pie:
                case PlainGeometryType.Ellipse:
                    {
                        return
                            // 1.判断中心点是否在中心点上
                            (HitCentreCircle(geometry))

                            // 2.判断是否与直线相切
                            || (HitContactCircle(geometry));
                    }

                default:
                    return HitPoint(geometry);
            }
        }

        /// <summary>
        /// Snaps an edge of this shape onto a target line that is parallel to it. Round shapes are
        /// excluded, and the target must be axis-aligned.
        /// </summary>
        private bool GeometryAbsorbLineByParallel(LineSegment lineSegment)
        {
            if (Type == PlainGeometryType.Circle ||
                Type == PlainGeometryType.Ellipse ||
                Type == PlainGeometryType.Pie)
            {
                return false;
            }

            if (lineSegment == null)
            {
                return false;
            }

            double hitLength = double.MaxValue;
            bool hited = false;
            Vector hitOffset = default;

            // Direction of the target segment, from its end point to its start point, in world
            // space.
            Vector orderGeometryLine = lineSegment.Line.BgnPlainPoint.WorldPoint - lineSegment.Line.EndPlainPoint.WorldPoint;
            Vector orderGeometryLineNormalize = orderGeometryLine;
            orderGeometryLineNormalize.Normalize();

            // A non-zero cross product with both axes means the target is neither horizontal nor
            // vertical, so it is not used.
            if (Vector.CrossProduct(HorizontalVector, orderGeometryLineNormalize) != 0 && Vector.CrossProduct(VerticalVector, orderGeometryLineNormalize) != 0)
            {
                return false;
            }

            // Uses each edge's predicted position, its current world points plus
            // dragGeometryOffset, and measures from the edge's start point.
            foreach (PlainLine plainLine in PlainLines)
            {
                Point bgnPoint = plainLine.BgnPlainPoint.WorldPoint + dragGeometryOffset;
                Point endPoint = plainLine.EndPlainPoint.WorldPoint + dragGeometryOffset;
                Point curPoint = bgnPoint;

                // Only edges exactly parallel to the target (cross product zero) are tested.
                if (Vector.CrossProduct(bgnPoint - endPoint, orderGeometryLine) == 0)
                {
                    //目标线上的点
                    Vector vectorPlainPointToOrderGeometryLine = lineSegment.Line.BgnPlainPoint.WorldPoint - bgnPoint;
                    // Projects the edge start onto the target line. For a target from (0,100) to
                    // (200,100) and an edge start at (50,90): the direction is (-200,0), the
                    // vector is (-50,10), length = 10000/200 = 50, the foot is (50,100), and the
                    // gap is 10, which is within SmallHitGap.
                    double length = orderGeometryLine * vectorPlainPointToOrderGeometryLine / orderGeometryLine.Length;
                    Point hitPointCurrent = lineSegment.Line.BgnPlainPoint.WorldPoint - orderGeometryLineNormalize * length;
                    Rect plainLineBound = GetBound(new[] { lineSegment.Line.BgnPlainPoint.WorldPoint, lineSegment.Line.EndPlainPoint.WorldPoint });
                    double plainLineToCurrentLine = (curPoint - hitPointCurrent).Length;
                    // Keeps the closest parallel edge within SmallHitGap. Its hit offset is the
                    // vector from the edge start to the foot, (0,10) in the example above.
                    if (plainLineToCurrentLine <= SmallHitGap && plainLineToCurrentLine < hitLength)
                    {
                        hitLength = plainLineToCurrentLine;
                        hited = true;
                        hitOffset = hitPointCurrent - curPoint;
                    }
                }
            }

            // The drag offset is added because the shape has not yet moved by it, so the total
            // move is the drag plus the remaining gap.
            if (hited)
            {
                hitOffset += dragGeometryOffset;
                AdjustLocation(hitOffset);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Delegates the centre test to the arc geometry, using the predicted world points. The
        /// shape moves only when the circle is not already the snapped target; a held snap still
        /// returns true so Move does not apply the plain offset.
        /// </summary>
        protected virtual bool HitCentreCircle(IPlainGeometryDataTool geometry)
        {
            if (geometry is PlainArcGeometry arcGeometry &&
                           arcGeometry.GeometryAbsorbArcGeometryByCentre(WorldPoints, out Vector hitOffset))
            {
                if (hitedGeometry != geometry)
                {
                    hitOffset += dragGeometryOffset;
                    AdjustLocation(hitOffset);
                    Console.WriteLine("吸附圆心");
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Snaps an edge tangent to a circle: it finds the closest point of each edge's line to the
        /// centre, and moves that point onto the circle when it lies within SmallHitGap.
        /// </summary>
        protected virtual bool HitContactCircle(IPlainGeometryDataTool geometry)
        {
            if (geometry is Circle circle)
            {
                PlainLine hitPlainLine = null;
                Point hitPoint = default;
                double minLength = double.MaxValue;
                Vector hitOffset = default;
                bool hited = false;

                foreach (PlainLine plainLine in PlainLines)
                {
                    Point bgnPoint = plainLine.BgnPlainPoint.WorldPoint + dragGeometryOffset;
                    Point endPoint = plainLine.EndPlainPoint.WorldPoint + dragGeometryOffset;

                    // The perpendicular foot is found by projecting the vector to the centre onto
                    // the edge direction, measured from the edge start.
                    Vector vectorA = bgnPoint - endPoint;
                    Vector vectorB = circle.GetWorldVectorToCenter(bgnPoint);
                    double lengthA = vectorA * vectorB / vectorA.Length;
                    vectorA.Normalize();
                    Point hitPointCurrent = bgnPoint - vectorA * lengthA;
                    Rect rectBgnEnd = GetBound(new[] { bgnPoint, endPoint });
                    // Feet that fall outside the edge's bounding box lie beyond the segment, so
                    // that edge is skipped.
                    if (hitPointCurrent.X < rectBgnEnd.Left
                        || hitPointCurrent.X > rectBgnEnd.Right
                        || hitPointCurrent.Y < rectBgnEnd.Top
                        || hitPointCurrent.Y > rectBgnEnd.Bottom)
                    {
                        continue;
                    }

                    // Point on the circle in the direction of the foot: the centre minus the unit
                    // vector toward the foot times RadiusX / Scale.
                    Vector vectorOrig = circle.WorldCenter - hitPointCurrent;
                    vectorOrig.Normalize();
                    Point hitPointOrig = circle.WorldCenter - vectorOrig * circle.RadiusX / Scale;

                    double lengthOrig = (hitPointCurrent - hitPointOrig).Length;

                    Console.WriteLine($"Index: {PlainLines.IndexOf(plainLine)} Length: {lengthOrig}");

                    // Gap between the foot and the circle. Edges farther than SmallHitGap are
                    // ignored.
                    if (lengthOrig > SmallHitGap)
                    {
                        continue;
                    }
                    // The currently snapped edge gets a 5-unit preference. With gaps of 8 for the
                    // current edge and 6 for another, the current one scores 3 and is kept.
                    if (hitedPlainLineTarget == plainLine)
                    {
                        lengthOrig -= 5;
                    }
                    if (lengthOrig >= minLength)
                    {
                        continue;
                    }
                    hited = true;
                    hitPlainLine = plainLine;
                    hitPoint = hitPointOrig;
                    hitOffset = hitPointOrig - hitPointCurrent;
                    hitOffset += dragGeometryOffset;
                    minLength = lengthOrig;
                }

                if (hited)
                {
                    // Already tangent on the same edge to the same circle, so the shape stays
                    // where it is, and true still blocks the plain move.
                    if (hitedGeometry == circle && hitedPlainLineTarget == hitPlainLine)
                    {
                        Console.WriteLine($"BgnPoint: {hitPlainLine.BgnPlainPoint.WorldPoint} EndPoint: {hitPlainLine.EndPlainPoint.WorldPoint}");
                        Console.WriteLine($"已经吸附不要移动 {PlainLines.IndexOf(hitPlainLine)} Offset{hitOffset}");
                        Console.WriteLine("--------------*****------------\n");
                        return true;
                    }

                    // Remembers the chosen edge and circle point, then moves by the gap plus the
                    // pending drag offset.
                    hitedPlainLineTarget = hitPlainLine;
                    hitedPointTarget = hitPoint;
                    AdjustLocation(hitOffset);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Compares every predicted vertex with every target hit point and snaps to the closest
        /// pair within SmallHitGap.
        /// </summary>
        protected virtual bool HitPoint(IPlainGeometryDataTool geometry)
        {
            double hitLength = double.MaxValue;
            bool hited = false;
            Vector hitOffset = default;
            Point hitPoint = default;

            foreach (var pointCurret in WorldPoints)
            {
                foreach (var point in geometry.HitPoints)
                {
                    Vector vectorPoint = point - pointCurret;
                    double lengthPoint = vectorPoint.Length;
                    // Example: a predicted vertex at (95,50) and a target at (100,50) are 5 apart,
                    // which is within the gap, so the hit offset is (5,0).
                    if (lengthPoint <= SmallHitGap && hitLength > lengthPoint)
                    {
                        hited = true;
                        hitLength = lengthPoint;
                        hitPoint = point;
                        hitOffset = vectorPoint;
                    }
                }
            }

            if (hited)
            {
                // The same target point on the same geometry means the snap already holds, so
                // nothing moves and the pointer offset keeps accumulating in Move.
                if (hitedGeometry == geometry && hitedPointTarget == hitPoint)
                {
                    return true;
                }
                hitedPointTarget = hitPoint;
                // With a drag offset of (3,0), the example above moves the shape by (8,0), since
                // the predicted positions already included the drag.
                hitOffset += dragGeometryOffset;
                AdjustLocation(hitOffset);
                Console.WriteLine("吸附端点");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Angle markers are toggled through UpdateAnglesVisibility, which ignores Line shapes.
        /// </summary>
        protected void ShowAngles()
        {
            UpdateAnglesVisibility(Visibility.Visible);
        }

        protected void HideAngles()
        {
            UpdateAnglesVisibility(Visibility.Collapsed);
        }

        /// <summary>
        /// Transforms every local vertex by the matrix and then re-bases, so the bound returns to
        /// (0,0) and Location absorbs the shift. An identity matrix does nothing.
        /// </summary>
        public virtual void RotateTo(Matrix matrix)
        {
            if (matrix.IsIdentity)
            {
                return;
            }
            foreach (var point in PlainPoints)
            {
                Point plainPointPoint = matrix.Transform(point.Point);
                point.UpdatePoint(plainPointPoint, false);
            }

            // A second pass writes the points back into Points and refreshes angles, so the angles
            // are only updated after every point has its new position.
            foreach (var point in PlainPoints)
            {
                Points[point.Index] = point.Point;
                point.UpdateAngle(false);
            }

            AdjustPoints();
            UpdatePolygon();
        }

        /// <summary>
        /// Like RotateTo, but the local rotate centre is carried through the same transform and the
        /// re-base, and RotateCenter is then recomputed from it in the SizeGrip's space.
        /// </summary>
        public virtual void ScaleTo(Matrix matrix)
        {
            if (matrix.IsIdentity)
            {
                return;
            }

            foreach (var point in PlainPoints)
            {
                Point plainPointPoint = matrix.Transform(point.Point);
                point.UpdatePoint(plainPointPoint, false);
            }

            Point curLocalRotatePoint;
            // Without a stored local centre, the SizeGrip rotate point is converted through screen
            // coordinates into this control's space.
            if (IsNaNPoint(LocalRotateCenter))
            {
                Point screenSizeGripRotateCenter = SizeGrip.Instance.Owner.PointToScreen(SizeGrip.Instance.SizeGripRotatePoint.Location);
                curLocalRotatePoint = ScreenToLocal(screenSizeGripRotateCenter);
            }
            else
            {
                curLocalRotatePoint = LocalRotateCenter;
            }
            LocalRotateCenter = matrix.Transform(curLocalRotatePoint);

            foreach (var point in PlainPoints)
            {
                Points[point.Index] = point.Point;
                point.UpdateAngle(false);
            }
            // While this flag is set, AdjustPoints subtracts the re-basing offset from
            // LocalRotateCenter. If the bound starts at (-20,-10), the points and the centre both
            // shift by (20,10), so they stay aligned.
            needOffsetLocalRotateCenter = true;
            AdjustPoints();

            // The local centre goes through screen coordinates into the grip owner's space, and
            // then through the inverse of the grip matrix to give RotateCenter.
            var matrixTransform = new MatrixTransform(SizeGrip.Instance.Matrix);
            Point localRotateScreenPoint = LocalToScreen(LocalRotateCenter);
            Point localRotateOwnerPoint = SizeGrip.Instance.Owner.PointFromScreen(localRotateScreenPoint);
            RotateCenter = matrixTransform.Inverse.Transform(localRotateOwnerPoint);
            needOffsetLocalRotateCenter = false;
            UpdatePolygon();
        }

        /// <summary>
        /// Asks each point control to run its own AdjustPoints step.
        /// </summary>
        public void MoveToMouseUp()
        {
            foreach (var point in PlainPoints)
            {
                point.AdjustPoints();
            }
        }

        /// <summary>
        /// Keeps the stroke widths and border margin proportional to Scale, using the default sizes
        /// at Scale 1.
        /// </summary>
        protected virtual void OnScaleChanged()
        {
            LineWidth = DefaultLineWidth * Scale;
            BackLineWidth = DefaultBackLineWidth * Scale;
            BorderMargin = new Thickness(DefaultBorderMargin * Scale);
        }

        private void OnIsSelectedChanged()
        {
            if (IsSelected)
            {
                Mode = PlainGeometryMode.Selected;
            }
            else
            {
                // Deselecting resets Mode only when it is still Selected, so a drag or rotate mode
                // in progress is not cut off.
                if (Mode == PlainGeometryMode.Selected)
                {
                    Mode = PlainGeometryMode.None;
                }
            }
        }

        private void OnLineStyleChanged()
        {
            if (keepRecord)
            {
                step = new Operation(OperationType.ChangeLineStyle);
                // The property is a bool that changed, so the old value is the negation of the new
                // one.
                step.ChangeLineStyle.Old = !LineStyle;
                step.ChangeLineStyle.New = LineStyle;
                RecordOperation(step);
            }
        }

        /// <summary>
        /// Uses the old value from the property change, so undo can restore the exact previous
        /// brush.
        /// </summary>
        private void OnLineBrushChanged(Brush oldBrush)
        {
            if (keepRecord)
            {
                step = new Operation(OperationType.ChangeColor);
                step.ChangeLineColor.Old = oldBrush;
                step.ChangeLineColor.New = LineBrush;
                RecordOperation(step);
            }
        }

        private void OnModeChanged()
        {
            switch (Mode)
            {
                // None releases the shared grip only if it still targets this shape, so another
                // shape's selection is not cleared.
                case PlainGeometryMode.None:
                    if (Equals(SizeGrip.Instance.Target))
                    {
                        SizeGrip.Instance.Target = null;
                    }
                    HidePoints();
                    break;

                // Selecting moves the single shared grip to this shape and shows points and
                // angles.
                case PlainGeometryMode.Selected:
                    SizeGrip.Instance.Target = this;
                    SizeGrip.Instance.UpdateLayout();
                    SizeGrip.Instance.Show();
                    ShowPoints();
                    ShowAngles();
                    break;

                // While a point is dragged, only the grip is hidden; points and angles stay
                // visible.
                case PlainGeometryMode.DragPoint:
                    SizeGrip.Instance.Hide();
                    break;

                case PlainGeometryMode.DragGeometry:
                    HidePoints();
                    HideAngles();
                    SizeGrip.Instance.Hide();
                    break;

                // During grip resizing the grip shows only its bound; during rotation, only its
                // rotate point.
                case PlainGeometryMode.DragSizeGrip:
                    HidePoints();
                    HideAngles();
                    SizeGrip.Instance.OnlyShowBound();
                    break;

                // A rotate-point drag hides the points but keeps the angle markers, while
                // RotateHandler hides both.
                case PlainGeometryMode.RotatePoint:
                    HidePoints();
                    SizeGrip.Instance.OnlyShowRotatePoint();
                    break;

                case PlainGeometryMode.RotateHandler:
                    HidePoints();
                    HideAngles();
                    SizeGrip.Instance.OnlyShowRotatePoint();
                    break;
            }
        }

        /// <summary>
        /// StopRecord and ResumeRecord do not nest: a single ResumeRecord turns recording back on
        /// after any number of StopRecord calls.
        /// </summary>
        protected void StopRecord()
        {
            keepRecord = false;
        }

        protected void ResumeRecord()
        {
            keepRecord = true;
        }

        protected virtual void UpdatePointsVisibility(Visibility visibility)
        {
            foreach (var point in PlainPoints)
            {
                // Right-angle points stay collapsed even when the others are shown.
                var newVisibility = point.IsRightAngle ? Visibility.Collapsed : visibility;
                point.Visibility = newVisibility;
            }
        }

        protected virtual void UpdateAnglesVisibility(Visibility visibility)
        {
            // Line shapes are skipped. Every other type sets the visibility of each point's
            // AngleValue.
            if (Type == PlainGeometryType.Line)
            {
                return;
            }
            foreach (var plainPoint in PlainPoints)
            {
                plainPoint.AngleValue.Visibility = visibility;
            }
        }

        /// <summary>
        /// 为了防止图形在刷新的时候抖动
        /// </summary>
        private void UpdatePolygon()
        {
            // Assigning null and then the same collection forces a property change, because
            // re-setting an identical value raises none. This makes bindings redraw after Points
            // was changed in place.
            PointCollection tempPoints = Points;
            Points = null;
            Points = tempPoints;
        }

        private void UpdatePoints()
        {
            // PlainLines is empty until OnApplyTemplate has built the shape, so before that no
            // point controls are updated.
            if (PlainLines.Count > 0)
            {
                for (int i = 0; i < PlainPoints.Count; i++)
                {
                    PlainPoints[i].Point = Points[i];
                }

                foreach (var plainPoint in PlainPoints)
                {
                    plainPoint.AngleValue?.UpdateAngle(true);
                }

                UpdatePolygon();
            }
        }

        /// <summary>
        /// Only polygon-like types get angle markers. Lines, round shapes and None are skipped.
        /// </summary>
        private void CreatePlainPointsAngle()
        {
            switch (Type)
            {
                case PlainGeometryType.Line:
                case PlainGeometryType.Circle:
                case PlainGeometryType.Pie:
                case PlainGeometryType.Ellipse:
                case PlainGeometryType.None:
                    break;
                default:
                    UpdateAnglesVisible();
                    break;
            }
        }

        /// <summary>
        /// Saved angle flags waiting to be applied. UpdateAnglesVisible reads them by PlainPoints
        /// index and then clears them.
        /// </summary>
        private IList<bool> angleVisibles;

        /// <summary>
        /// Own transform, used by Matrix only when the geometry has no host.
        /// </summary>
        private Matrix matrix;

        /// <summary>
        /// Creates each point's angle value, then applies any pending saved flags once.
        /// </summary>
        private void UpdateAnglesVisible()
        {
            foreach (var point in PlainPoints)
            {
                point.InitAngleValue();
            }
            if (angleVisibles != null)
            {
                for (int i = 0; i < PlainPoints.Count; i++)
                {
                    if (PlainPoints[i].AngleValue is PlainAngle angle)
                    {
                        angle.AngleVisibility = angleVisibles[i] ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
                angleVisibles = null;
            }
        }

        /// <summary>
        /// Re-bases by the drag's offset first, then puts the dragged point back. Bound, angles and
        /// the local rotate centre are refreshed afterwards, because the shape's extent may have
        /// changed.
        /// </summary>
        private void UndoRedoDragPoint(Vector offset, int index, Point point)
        {
            AdjustPoints(offset);
            PlainPoints[index].Point = point;
            Points[index] = point;

            UpdatePolygon();

            UpdateBound();
            UpdateAngles();
            ResetLocalRotateCenter();
        }

        private void UpdateAngles()
        {
            foreach (var point in PlainPoints)
            {
                point.UpdateAngle(true);
            }
        }

        /// <summary>
        /// 用于创建的时候添加点
        /// </summary>
        /// <param name="points"></param>
        protected void AddPoints(params Point[] points)
        {
            // A null or empty argument leaves Points unchanged.
            if (points == null || points.Length == 0)
            {
                return;
            }
            PointCollection pointCollection = new PointCollection();
            foreach (Point point in points)
            {
                pointCollection.Add(point);
            }
            // The new points are re-based at once, so a derived class may give them in any
            // coordinates; Location absorbs the offset.
            Points = pointCollection;
            AdjustPoints();
        }

        /// <summary>
        /// Moves the shape's local origin to its bound's top-left. Example: points (10,20), (40,20)
        /// and (10,60) give the bound (10,20,30,40), so the points become (0,0), (30,0) and (0,40),
        /// and Location moves by (10,20).
        /// </summary>
        private void AdjustPoints()
        {
            UpdateBound();
            // Already based at (0,0), so no shift and no rotate-centre change.
            if (Bound.Left == 0 && Bound.Top == 0)
            {
                return;
            }
            var offset = (Vector)Bound.Location;
            AdjustPoints(offset);
            // During ScaleTo the local rotate centre is moved together with the points.
            if (needOffsetLocalRotateCenter)
            {
                LocalRotateCenter -= offset;
            }
        }
    }
}
