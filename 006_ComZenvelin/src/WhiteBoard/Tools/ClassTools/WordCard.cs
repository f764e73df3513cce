/*
 * WordCard wraps a WordControl dictionary tool as an atom on a WhiteBoardCanvas, keeping its
 * on-canvas box in page coordinates and mapping it to the screen through the page matrix. The
 * constructor subscribes to the control's tab and size events. Loaded puts the control into the
 * grid and binds Mode two-way. The control's own Loaded then fixes the starting geometry once.
 * After that, canvas edits arrive through MoveTo, resizes from the control come back through the
 * size event, and mode, tab and UpdateData changes call CloudAsync. The isRedoUndo and
 * isNeedRefleshSeletion flags are shared between these handlers to control when syncing and
 * selection refresh happen.
 */
using log4net;
using Newtonsoft.Json;
using RG.WPF.English.Controls;
using RG.WPF.English.Model;
using Com.Zenvelin.Component.JsonSerializer.FieldName;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.WhiteBoard.Utils;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools.ToolSync;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// 词典卡片
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class WordCard : ClassToolBase, IAtom
    {

        private readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Changing the selection re-enables selection refresh and clears the undo/redo marker.
        /// This happens only once classTool is set, so instances built by the parameterless
        /// constructor are left alone.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(WordCard), new PropertyMetadata(false, OnIsSelectedChanged));
        public override bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WordCard wordCard = d as WordCard;
            if (wordCard != null && wordCard.classTool != null)
            {
                wordCard.isNeedRefleshSeletion = true;
                wordCard.isRedoUndo = false;
            }
        }
        /// <summary>
        /// The default is Electronic. A change is pushed with CloudAsync unless UpdateData has just
        /// flagged it as coming from undo/redo.
        /// </summary>
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register("Mode", typeof(ECDictControl.ECDictMode), typeof(WordCard), new PropertyMetadata(ECDictControl.ECDictMode.Electronic, OnModeChanged));
        public ECDictControl.ECDictMode Mode { get => (ECDictControl.ECDictMode)GetValue(ModeProperty); set => SetValue(ModeProperty, value); }
        private static void OnModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WordCard wordCard = d as WordCard;
            if (wordCard != null && wordCard.classTool != null && !wordCard.isRedoUndo)
            {
                wordCard.CloudAsync(wordCard.classTool, true, false, true);
                // Selection moves to this card only when some other atom is already selected; an
                // empty selection stays empty.
                if (wordCard.Owner.SelectAtom != null && wordCard.Owner.SelectAtom != wordCard)
                {
                    wordCard.Owner.SelectAtom = wordCard;
                    wordCard.Owner.RefleshSeletion();
                }
            }
        }
        /// <summary>
        /// 属性
        /// </summary>
        public override AtomAttribute AtomAttr { get; set; } = AtomAttribute.DefaultDrawingAttribute;
        private Thickness margin = new Thickness(3);
        /// <summary>
        /// 词典工具
        /// </summary>
        private WordControl classTool;
        /// <summary>
        /// MoveTo clears this flag while a resize is driven from the canvas, so the control's size
        /// echo does not refresh the selection mid-drag. SizeChangeEnd and a selection change set
        /// it back.
        /// </summary>
        private bool isNeedRefleshSeletion = true;
        public override bool KeepScale { get; set; } = true;
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="control"></param>
        /// <param name="owner"></param>
        /// <param name="parameter"></param>
        /// <param name="rect"></param>
        /// <param name="isPPT"></param>
        public WordCard()
        {
            // Clone uses this constructor, so such instances have no classTool and skip
            // InitializeComponent.
            SecondType = ShapeType.wordcard;
        }
        public WordCard(WordControl control, WhiteBoardCanvas owner, PageParameter parameter, Rect rect = default(Rect), bool isPPT = false) : this()
        {
            InitializeComponent();
            this.isPPT = isPPT;
            showRect = rect;
            // Width and Height must be set before GetRandomLocation, which places a box of that
            // size.
            Width = 760;
            Height = 429;
            this.owner = owner;
            if (this.owner != null)
            {
                showPosition = this.owner.GetRandomLocation(Width, Height);
            }
            classTool = control;
            PagePara = parameter;
            classTool.TabChangedEvent += ClassTool_TabChangedEvent;
            ClassToolControl = classTool;
            if (parameter != null)
            {
                // showPosition is in screen space; MatrixInvert turns it into page coordinates.
                // Location stays at its default when parameter is null.
                Location = PagePara.MatrixInvert.Transform(showPosition);
            }
            Loaded += WordCard_Loaded;
            classTool.ECDictSizeChangedEvent += ClassTool_ECDictSizeChangedEvent;
            PreviewMouseDown += WordCard_PreviewMouseDown;
            timer = new DispatcherTimer();
            // Timer_Tick stops the timer after it selects the card, so each Start gives a single
            // selection pass about 3 ms later.
            timer.Interval = TimeSpan.FromMilliseconds(3);
            timer.Tick += Timer_Tick;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            Owner.SelectAtom = this;
            Owner.RefleshSeletion();
            timer.Stop();
        }

        /// <summary>
        /// 鼠标点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WordCard_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// 切换到电子词典,网络
        /// </summary>
        /// <param name="isLocal"></param>
        private void ClassTool_TabChangedEvent(bool isLocal)
        {
            // A card opened from a PPT uses up its first tab change by clearing isPPT without
            // syncing. Later changes sync, and only a switch to the network tab (isLocal false)
            // also takes the selection.
            if (!isPPT)
            {
                CloudAsync(classTool, true, false, !isLocal);
                if (Owner.SelectAtom != null && Owner.SelectAtom != this && !isLocal)
                {
                    Owner.SelectAtom = this;
                    Owner.RefleshSeletion();
                }
            }
            else
            {
                isPPT = false;
            }
        }

        /// <summary>
        /// 控件加载完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WordCard_Loaded(object sender, RoutedEventArgs e)
        {
            // The grid check keeps a repeated Loaded from adding the control twice. Removing the
            // handler before adding it prevents a double subscription.
            if (!isInitOk && grid.Children.Count == 0)
            {
                grid.Children.Add(classTool);
                classTool.Loaded -= ClassTool_Loaded;
                classTool.Loaded += ClassTool_Loaded;
                //远程的mode 会和本地不一致，所以本地初始化的时候，重新绑定mode
                SetBinding(ModeProperty, new Binding("Mode") { Source = classTool, Mode = System.Windows.Data.BindingMode.TwoWay });
            }
            // This calls the class's own InvalidateVisual, which applies the page matrix and then
            // clears Dirty.
            InvalidateVisual();
            classTool?.InvalidateVisual();
        }

        /// <summary>
        /// 子控件加载完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClassTool_Loaded(object sender, RoutedEventArgs e)
        {
            // isInitOk makes this geometry setup run only on the first load of the control.
            if (!isInitOk)
            {
                isInitOk = true;

                Rect rect = new Rect(Location, new Size(Width, Height));
                // A cloud-created card's showRect is already in page coordinates. A local one is
                // in screen coordinates and goes through MatrixInvert.
                if (showRect != default(Rect))
                {
                    rect = showRect;
                    Location = IsCloudAsync ? showRect.Location : PagePara.MatrixInvert.Transform(rect.Location);
                }
                // For local cards the size goes through the inverse page transform. For example,
                // if the page transform scales by 2, a 760×429 box becomes 380×214.5.
                rect = IsCloudAsync? showRect : PagePara.Transform.Inverse.TransformBounds(rect);
                Width = rect.Width;
                Height = rect.Height;
                if (showRect == default(Rect))
                {
                    var delta = new Vector((rect.Width - Width) / 2, (rect.Height - Height) / 2);
                    Location += delta;
                }
                // With NaN width and height, only the location is passed to the control.
                classTool.MoveTo(new Rect(Location, new Size(double.NaN, double.NaN)));
                //计算工具放大倍数
                classTool.UpdateZoomScale();
                InvalidateVisual();
                Owner.RefleshSeletion();
                // Clearing IsCloudAsync makes later rect handling treat the card as local.
                IsCloudAsync = false;
            }
        }
        private int sizeChangedCount;
        private bool isPPT;
        private DispatcherTimer timer;
        private bool isRedoUndo = false;

        /// <summary>
        /// 工具改变大小
        /// </summary>
        /// <param name="e"></param>
        private void ClassTool_ECDictSizeChangedEvent(Size e)
        {
            sizeChangedCount++;
            double height = e.Height;
            double width = e.Width;
            // An echo of the current size is ignored, and only sizes that pass
            // UtilTools.CheckDoubleValueIsLegal are applied.
            if (Height != height || Width != width)
            {
                if (UtilTools.CheckDoubleValueIsLegal(e.Width) && UtilTools.CheckDoubleValueIsLegal(e.Height))
                {
                    Height = height;
                    Width = width;
                    // The selection outline is refreshed only after load and while no
                    // canvas-driven resize is in progress.
                    if (IsLoaded && isNeedRefleshSeletion)
                    {
                        Owner.RefleshSeletion();
                    }
                }
            }
        }
        /// <summary>
        /// Update runs before Dirty is cleared, so the RenderTransform is rebuilt only on calls
        /// that follow a Dirty set, such as the one in MoveTo.
        /// </summary>
        public void InvalidateVisual()
        {
            Update();
            if (classTool != null)
            {
                classTool.ScaleMatrix = PagePara.Matrix;
            }
            Dirty = false;
        }
        public void Update()
        {
            if (PagePara != null && Dirty)
            {
                // ScaleMatrix is applied first and the page matrix after it. The translations
                // around Bound.TopLeft make the scale act about the canvas origin. With an
                // identity ScaleMatrix, a 2× page matrix and top-left (100,50), local (0,0) maps
                // to 2·100−100 = 100. Added to Canvas.Left 100, that gives 200, where the page
                // scale puts canvas x 100.
                Matrix matrix = ScaleMatrix;
                matrix.Append(PagePara.Matrix);
                if (!matrix.IsIdentity)
                {
                    Point point = Bound.TopLeft;
                    matrix.TranslatePrepend(point.X, point.Y);
                    matrix.Translate(-point.X, -point.Y);
                }
                RenderTransform = new MatrixTransform(matrix);
            }
        }
        private PageParameter pagePara;
        public override PageParameter PagePara
        {
            get => pagePara;
            set
            {
                // Assigning the same parameter object again leaves the field unchanged.
                if (pagePara == value)
                {
                    return;
                }
                pagePara = value;
            }
        }
        public override Transform PageTransform { get; set; }
        public override bool IsFirstDraw { get; set; }
        /// <summary>
        /// 词典工具的shape
        /// </summary>
        private ClassToolSyncShape shape;
        public override Shape Shape
        {
            get
            {
                // The sync shape is created on first read. The setter's as-cast stores null for
                // other shape types, so the next read creates a fresh one.
                if (shape == null)
                {
                    shape = new ClassToolSyncShape(ShapeType.wordcard, this);
                }
                return shape;
            }

            set
            {
                shape = value as ClassToolSyncShape;
            }
        }
        public override MenuType MenuType
        {
            get
            {
                // The context menu offers only select, delete and reset.
                return MenuType.Select | MenuType.Delete | MenuType.Reset;
            }
        }
        private string id;
        public override string Id
        {
            get
            {
                // When no id was set, it falls back to the control's Id. An instance made by the
                // parameterless constructor therefore needs Id set before it is read.
                if (string.IsNullOrEmpty(id))
                {
                    id = classTool.Id;
                }
                return id;
            }

            set
            {
                id = value;
            }
        }
        private Point _location;
        /// <summary>
        /// Setting Location also writes Canvas.Left and Canvas.Top, so the element moves
        /// immediately.
        /// </summary>
        public override Point Location { get => _location; set { _location = value; Canvas.SetLeft(this, value.X); Canvas.SetTop(this, value.Y); } }
        public override Rect Bound
        {
            get
            {
                return new Rect(Location.X, Location.Y, Width, Height);
            }
        }

        /// <summary>
        /// The selection bound extends 3 units outward on every side.
        /// </summary>
        public override Thickness MarginBound { get => new Thickness(-3, -3, -3, -3); }

        public Point Center
        {
            get
            {
                return Bound.Center();
            }
        }

        public override bool Dirty { get; set; }

        public override Matrix ScaleMatrix { get; set; }

        private double rotate;
        public override bool Resizable { get; set; }

        public override bool CanRotate { get; set; }

        public override bool CanTransPoint { get; set; }

        public override double Rotate { get => rotate; set => rotate = value; }
        private RectangleGeometry outline;
        private WhiteBoardCanvas owner;
        private Point showPosition;

        public override RectangleGeometry OutLine
        {
            get
            {
                // One geometry instance is reused, and its Rect is refreshed from Bound on each
                // read.
                if (outline == null)
                {
                    outline = new RectangleGeometry();
                }
                outline.Rect = Bound;
                return outline;
            }
        }

        private bool isInitOk;
        private Rect showRect;

        public override WhiteBoardCanvas Owner {
            get
            {
                // When no owner was given, the direct visual parent is used if it is a
                // WhiteBoardCanvas; otherwise Owner is null.
                if (owner == null)
                {
                    owner = VisualTreeHelper.GetParent(this) as WhiteBoardCanvas;
                }
                return owner;
            }
            set => owner = value;
        }

        public override object Info { get{
                object toolInfo = null;
                // The control is read on the UI thread through Dispatcher.Invoke. If it returns
                // null or is absent, the last cached info is kept and returned.
                Dispatcher.Invoke(() =>
                {
                    toolInfo = classTool?.GetInfo();
                });
                info = toolInfo == null? info : toolInfo;
                return info;
            } set => info = value; }
        private object info;

        private double realWidth;
        public override double RealWidth { get {
                // The size is read through the dispatcher so other threads can call this. The
                // setter writes Width directly, so it must run on the UI thread.
                Dispatcher.Invoke(() =>
                {
                    realWidth = Width;
                });
                return realWidth;
            } set => Width = realWidth = value; }

        private double realHeight;
        public override double RealHeight { get {
                Dispatcher.Invoke(() =>
                {
                    realHeight = Height;
                });
                return realHeight;
            } set => Height = realHeight = value; }

        /// <summary>
        /// The copy has no control of its own. Info is taken from the current control at clone
        /// time, and the Shape setter stores this card's shape instance rather than a new one.
        /// </summary>
        public override IBaseAtom Clone()
        {
            WordCard card = new WordCard()
            {
                Id = Id,
                Width = Width,
                Height = Height,
                Mode = Mode,
                AtomAttr = AtomAttr.Clone(),
                Rotate = Rotate,
                Location = Location,
                PagePara = PagePara,
                EditType = EditType,
                Info = classTool?.GetInfo(),
                Shape = Shape,
                ClassToolControl = ClassToolControl
            };
            return card;
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// Two cards are equal when both carry SaveECDictInfo with the same Mode and
        /// TabSelectedIndex and their size and location differ by under 1 unit. For example, widths
        /// 760 and 760.6 pass, but a location offset of (0.8,0.8), length about 1.13, fails.
        /// </summary>
        public override bool EqualAtom(IAtom atom)
        {
            WordCard wordCard = atom as WordCard;
            if (wordCard != null)
            {
                double distance = (wordCard.Location - Location).Length;
                SaveECDictInfo info = wordCard.Info as SaveECDictInfo;
                SaveECDictInfo remoteInfo = Info as SaveECDictInfo;
                if (info == null || remoteInfo == null)
                {
                    return false;
                }
                bool mode = info.Mode == remoteInfo.Mode && info.TabSelectedIndex == remoteInfo.TabSelectedIndex;
                return Math.Abs(wordCard.Width - Width) < 1 && Math.Abs(wordCard.Height - Height) < 1 && (wordCard.Location - Location).Length < 1 && mode;
            }
            return false;
        }

        /// <summary>
        /// 擦除时根据鼠标位置，hit不同部分，true表示击中实体，false 击中削除
        /// </summary>
        /// <param name="point"></param>
        public override int HitShape(Point point)
        {
            // It returns 10 when the mouse or stylus is over the card or its control, and −1
            // otherwise.
            return classTool.IsMouseOver || classTool.IsStylusOver || IsMouseOver || IsStylusOver ? 10 : -1;
        }

        /// <summary>
        /// 设置属性
        /// </summary>
        /// <param name="newRect"></param>
        public override void MoveTo(Rect newRect, int index = 0)
        {
            // The call is ignored before load and for Rect.Empty. An infinite location keeps the
            // current Location while the size can still change.
            if (!IsLoaded || newRect == Rect.Empty)
            {
                return;
            }
            Dirty = true;
            Point newLocation = newRect.Location;
            if (double.IsInfinity(newRect.Location.X) || double.IsInfinity(newRect.Location.Y))
            {
                newLocation = Location;
            }
            Vector delta = newLocation - Location;
            Point oldCenter = Location;
            // This is the scale ratio between the new width and the current Bound width. For
            // example, Bound width 760 and new width 380 give 0.5.
            double locationChangedDelta = newRect.Size.Width / Bound.Width;
            Location = newLocation;
            var follow = Math.Abs(newRect.Size.Width - Bound.Size.Width) > 0.1;
            var follow1 = Math.Abs(newRect.Size.Height - Bound.Size.Height) > 0.1;
            // The card resizes only when width or height differs by more than 0.1 and neither new
            // dimension is zero. The control then gets a rect at origin (0,0) of the new size.
            if (follow | follow1 && newRect.Height!=0 && newRect.Width != 0)
            {
                Height = newRect.Height;
                this.Width = newRect.Width;
                var newRect1 = new Rect(0, 0,newRect.Width, newRect.Height);
                isNeedRefleshSeletion = false;
                classTool.MoveTo(newRect1, index);
            }
            else
            {
                // A pure move keeps the scale at 1 and forces index 5.
                locationChangedDelta = 1;
                index = 5;
            }
            // Index 11 keeps the old Location as the pivot passed to Translate; every other index
            // uses the new rect's center.
            if (index != 11)
            {
                oldCenter = newRect.Center();
            }
            Translate(delta, locationChangedDelta, oldCenter, oldCenter, index);
        }

        public override void UpdateData(object info, bool isLocal = true, bool isRedoUndo = false)
        {
            // Info equal to the cached field is skipped, so re-applying the same data does
            // nothing.
            if (info != null && !info.Equals(this.info))
            {
                SaveECDictInfo toolInfo = info as SaveECDictInfo;
                if (toolInfo.Id == Id)
                {
                    // The undo/redo marker is set only when the mode actually changes. The Mode
                    // change that follows through the binding then skips CloudAsync in
                    // OnModeChanged.
                    if (toolInfo.Mode != Mode)
                    {
                        this.isRedoUndo = isRedoUndo;
                    }
                    else
                    {
                        this.isRedoUndo = false;
                    }
                    classTool.SetInfo(info as SaveECDictInfo, isLocal);
                    // Only local updates are synced again, with the last CloudAsync flag false.
                    if (isLocal)
                    {
                        CloudAsync(classTool, true, false, false);
                    }
                }
            }
        }


        /// <summary>
        /// This ends a canvas-driven resize. It refreshes the selection, re-enables refresh on
        /// control size changes, and recomputes the control's zoom.
        /// </summary>
        public override void SizeChangeEnd()
        {
            Owner.RefleshSeletion();
            isNeedRefleshSeletion = true;
            classTool?.UpdateZoomScale();
        }

        /// <summary>
        /// The IAtom visibility is forwarded to the element's own Visibility.
        /// </summary>
        Visibility IAtom.Visibility
        {
            get
            {
                return Visibility;
            }
            set
            {
                Visibility = value;
            }
        }
    }
}
