/*
 * Places a Chinese-character card on a WhiteBoardCanvas by hosting a CharactersControl inside a
 * viewbox whose width and height are bound two-way to the ViewboxWidth and ViewboxHeight
 * dependency properties. The full constructor builds the control through Init and hides the card.
 * CharacterControl_Loaded then sets the starting location and size once, shows the card and calls
 * CloudAsync. Bound, OutLine, RealWidth, RealHeight, EqualAtom and MoveTo all read or write that
 * same bound size, while selection and edit mode switch CharacterControl.Mode. Clone uses the
 * short constructor, so a clone has no control of its own and shares the original's
 * ClassToolControl.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RG.WPF.Chinese.Controls;
using Com.Zenvelin.WhiteBoard.Enums;
using RG.WPF.Chinese.Model;
using Com.Zenvelin.WhiteBoard;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.WhiteBoard.Utils;
using System.Windows.Data;
using Newtonsoft.Json;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    [JsonObject(MemberSerialization.OptIn)]
    public partial class HanziCard : ClassToolBase
    {
        /// <summary>
        /// Starting text. Clone prefers the live CharacterControl.Text and uses this only when the
        /// control is null.
        /// </summary>
        public string Hanzi;
        public CharactersControl CharacterControl;

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            "IsSelected",
            typeof(bool),
            typeof(HanziCard),
            new PropertyMetadata(false, OnIsSelectedChanged)
        );

        public override bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Runs only on deselection: it ends hanzi editing on the owner canvas and returns the
        /// control to hand-inked mode. Selecting the card does nothing here.
        /// </summary>
        static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var card = d as HanziCard;
            if ((bool)e.NewValue == false)
            {
                card.Owner.IsHanziEditing = false;
                card.CharacterControl?.Mode = CharacterMode.HandInked;
            }
            
        }

        public static readonly DependencyProperty ViewboxWidthProperty = DependencyProperty.Register(
            "ViewboxWidth",
            typeof(double),
            typeof(HanziCard),
            new PropertyMetadata(413.0) { }
        );

        public double ViewboxWidth
        {
            get { return (double)GetValue(ViewboxWidthProperty); }
            set { SetValue(ViewboxWidthProperty, value); }
        }

        /// <summary>
        /// The default of 418 matches the height Init gives CharacterControl, so at default size
        /// the viewbox-to-control ratio used by MarginBound is 1.
        /// </summary>
        public static readonly DependencyProperty ViewboxHeightProperty = DependencyProperty.Register(
            "ViewboxHeight",
            typeof(double),
            typeof(HanziCard),
            new PropertyMetadata(418.0) { }
        );

        public double ViewboxHeight
        {
            get { return (double)GetValue(ViewboxHeightProperty); }
            set { SetValue(ViewboxHeightProperty, value); }
        }

        /// <summary>
        /// Kept in step with Canvas.Left and Canvas.Top by the Location setter.
        /// </summary>
        Point _location;
        double rotate;
        private WhiteBoardCanvas owner;

        public bool FirstSelected = true;

        private ClassToolEditMode classToolEditMode;
        private CharacterMode initMode;

        public override AtomAttribute AtomAttr { get; set; } = AtomAttribute.DefaultDrawingAttribute;
        private Point showPosition;
        private RectangleGeometry outline;
        /// <summary>
        /// CharacterControl_Loaded can run more than once, and this flag limits its placement logic
        /// to the first run.
        /// </summary>
        private bool isInitOk = false;
        private Rect showRect;
        private ClassToolSyncShape shape;
        private string id;
        /// <summary>
        /// Last known info. The Info getter falls back to it when the control is missing or returns
        /// null.
        /// </summary>
        private object info;
        private double realWidth;
        private double realHeight;
        private Thickness marginBound;
        private PageParameter pagePara;
        public override bool KeepScale { get; set; } = true;

        /// <summary>
        /// Stores only the owner and text, with no InitializeComponent or Init, so CharacterControl
        /// stays null. Clone relies on this, and the null checks in MarginBound, ClassToolEditMode
        /// and Info cover it.
        /// </summary>
        public HanziCard(string hanzi, WhiteBoardCanvas owner)
        {
            this.owner = owner;
            Hanzi = hanzi;   
        }

        /// <summary>
        /// point is the page position used when showRect is left at default(Rect). A non-default
        /// showRect supplies both position and size on first load.
        /// </summary>
        public HanziCard(string hanzi, WhiteBoardCanvas owner, PageParameter parameter, Point point, CharacterMode mode = CharacterMode.Recognize, bool isJson = false, Rect showRect = default(Rect))
            : this(hanzi, owner)
        {
            InitializeComponent();
            this.SecondType = MateFiles.Shapes.ShapeType.hanzi;
            this.showRect = showRect;
            PagePara = parameter;
            this.showPosition = point;
            Dirty = true;
            this.initMode = mode;
            Init(hanzi, mode, isJson);
            // The card stays hidden until CharacterControl_Loaded sets it visible in its finally
            // block, so it never shows at an unplaced position.
            this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Called once per full construction. The handlers attached at the end drive placement,
        /// resizing, selection and syncing for the card's lifetime.
        /// </summary>
        private void Init(string hanzi, CharacterMode mode = CharacterMode.Recognize, bool isJson = false)
        {
            CharacterControl = new CharactersControl(hanzi, mode, isJson);
            CharacterControl.Height = 418;
            this.ClassToolControl = CharacterControl;

            CharacterControl.DbAddress = Constants.HanziDbFile;
            CharacterControl.BorderThickness = new Thickness(2);
            CharacterControl.BorderBrush = Brushes.Black;
            CharacterControl.MaxLength = 7;

            viewbox.Child = CharacterControl;

            // Two-way bindings make direct writes to viewbox.Width or viewbox.Height, from MoveTo,
            // SizeChanged and Loaded, flow back into ViewboxWidth and ViewboxHeight, and from
            // there into Bound.
            viewbox.SetBinding(FrameworkElement.WidthProperty, new Binding("ViewboxWidth") { Source = this, Mode = BindingMode.TwoWay });
            viewbox.SetBinding(FrameworkElement.HeightProperty, new Binding("ViewboxHeight") { Source = this, Mode = BindingMode.TwoWay });

            CharacterControl.Mode = mode;
            CharacterControl.SizeChanged += CharacterControl_SizeChanged;
            CharacterControl.Loaded += CharacterControl_Loaded;
            CharacterControl.SpeechClick += new RoutedEventHandler(CharacterControl_SpeechClick);
            CharacterControl.TextChanged += CharacterControl_TextChanged;
        }

        void CharacterControl_TextChanged(object sender, RoutedEventArgs e)
        {
            // 汉字卡片的文字更改时，需要通知服务器
            CloudAsync(CharacterControl, true, false, true);
        }

        /// <summary>
        /// Using the speech button on a card that is not the canvas's selected atom clears the
        /// current selection.
        /// </summary>
        void CharacterControl_SpeechClick(object sender, RoutedEventArgs e)
        {
            if (Owner.SelectAtom != this)
            {
                Owner.CleanSelect();
            }
        }

        void CharacterControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!isInitOk)
                {
                    isInitOk = true;
                    // Built from the location and actual size before Location is reassigned below.
                    // It is replaced whenever showRect is set or IsCloudAsync is true.
                    Rect initRect = new Rect(Location, new Size(this.ActualWidth, this.ActualHeight));
                    if (showRect != default(Rect))
                    {
                        initRect = showRect;
                        // With IsCloudAsync, showRect.Location is used as-is. Otherwise it is
                        // mapped through PagePara.MatrixInvert, as showPosition is in the else
                        // branch.
                        Location = IsCloudAsync ? showRect.Location : this.PagePara.MatrixInvert.Transform(showRect.Location);
                        if (IsCloudAsync)
                        {
                            Owner.IsHanziEditing = false;
                        }
                    }
                    else
                    {
                        Location = this.PagePara.MatrixInvert.Transform(showPosition);
                    }
                    // Without IsCloudAsync, the rectangle is mapped through the inverse page
                    // transform before it sizes the viewbox.
                    initRect = IsCloudAsync ? showRect : this.PagePara.Transform.Inverse.TransformBounds(initRect);
                    viewbox.Width = initRect.Width;
                    viewbox.Height = initRect.Height;

                    if (CharacterControl.Items.Count != 1)
                    {
                        if (showRect == default(Rect))
                        {
                            Vector offset = new Vector((initRect.Width - viewbox.Width) / 2, (initRect.Height - viewbox.Height) / 2);
                            this.Location = this.Location + offset;
                        }
                    }

                    InvalidateVisual();
                    Owner?.RefleshSeletion();
                    Owner?.SetPropretyChanged(Owner, "IsHanziEditing");
                    // Syncs the placed card, then clears IsCloudAsync so the flag only shapes this
                    // first setup.
                    CloudAsync(CharacterControl, true, false, false);
                    IsCloudAsync = false;
                }
            }
            finally
            {
                // Runs even if setup throws, so the card always becomes visible once the control
                // loads.
                InvalidateVisual();
                this.Visibility = Visibility.Visible;
            }
        }

        void CharacterControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // r is the card's rendered height over the control's height. For example, a card 209
            // high over a control 418 high gives r = 0.5, so a control width of 600 sets the
            // viewbox width to 300.
            double r = this.ActualHeight / CharacterControl.ActualHeight;
            // r is skipped when UtilTools.CheckDoubleValueIsLegal rejects it or when it is zero,
            // which leaves the width unchanged.
            if (UtilTools.CheckDoubleValueIsLegal(r) && r != 0)
            {
                viewbox.Width = e.NewSize.Width * r;
            }
            
            // The selection display is refreshed only for a loaded, selected card.
            if (this.IsLoaded && IsSelected)
            {
                Owner.RefleshSeletion();
            }
            
        }

        #region ClassToolBase Abstract Part
        public override PageParameter PagePara
        {
            get
            {
                return pagePara;
            }
            set
            {
                if (pagePara == value) return;
                pagePara = value;
            }
        }

        public override Transform PageTransform
        {
            get;
            set;
        }

        public override bool IsFirstDraw
        {
            get;
            set;
        }

        /// <summary>
        /// Created lazily as a hanzi ClassToolSyncShape. The setter casts with as, so a value of
        /// another shape type stores null, and the next get builds a new one.
        /// </summary>
        public override MateFiles.Shapes.Shape Shape
        {
            get
            {
                if (shape == null)
                    shape = new ClassToolSyncShape(MateFiles.Shapes.ShapeType.hanzi, this);

                return shape;
            }

            set
            {
                shape = value as ClassToolSyncShape;
            }
        }

        public override MenuType MenuType
        {
            get { return MenuType.Hanzi; }
        }

        /// <summary>
        /// When unset or empty, the id is taken from the control and cached. A clone has no
        /// control, so it keeps the copied Id.
        /// </summary>
        public override string Id
        {
            get
            {
                if (string.IsNullOrEmpty(id))
                {
                    id = CharacterControl?.Id;
                }
                return id;
            }
            set
            {
                id = value;
            }
        }


        public override Point Location
        {
            get
            {
                return _location;
            }
            set
            {
                _location = value;
                Canvas.SetLeft(this, value.X);
                Canvas.SetTop(this, value.Y);
            }
        }

        /// <summary>
        /// Uses the dependency-property size rather than ActualWidth or ActualHeight, so it
        /// reflects viewbox changes through the bindings as soon as they are set.
        /// </summary>
        public override Rect Bound
        {
            get
            {
                
                return new Rect(Location.X, Location.Y, ViewboxWidth, ViewboxHeight);
            }
        }

        public override Thickness MarginBound
        {
            get
            {
                // A clone has no viewbox or control; it keeps the last margins.
                if (viewbox == null || CharacterControl == null) return marginBound;
                // scale combines the viewbox-to-control height ratio with the page zoom M11. For
                // example, a 209 viewbox over a 418 control at M11 = 2 gives scale 1, so the left
                // margin is 56 and the right margin is 38, with top and bottom at zero.
                double scale = (viewbox.Height / CharacterControl.Height) * PagePara.Matrix.M11;
                double tmpWidth = 56 * scale;
                double bottomHeight = 38 * scale;
                marginBound = new Thickness(tmpWidth, 0, bottomHeight, 0);
                return marginBound;
            }
        }

        public Point Center
        {
            get
            {
                return Bound.Center();
            }
        }


        public override bool Dirty
        {
            get;
            set;
        }

        public override Matrix ScaleMatrix
        {
            get;
            set;
        }

        public override bool Resizable
        {
            get;
            set;
        }

        public override bool CanRotate
        {
            get;
            set;
        }

        public override bool CanTransPoint
        {
            get;
            set;
        }

        public override double Rotate
        {
            get
            {
                return rotate;
            }
            set
            {
                rotate = value;
            }
        }

        public override ClassToolEditMode ClassToolEditMode
        {
            get
            {
                return classToolEditMode;
            }
            set
            {
                // Only Handwriting switches to recognition; every other listed mode uses
                // hand-inked. Values not listed, or a clone without a control, still get stored.
                if (CharacterControl != null) switch (value)
                {
                    case ClassToolEditMode.Default:
                        CharacterControl.Mode = CharacterMode.HandInked;
                        break;

                    case ClassToolEditMode.Handwriting:
                        CharacterControl.Mode = CharacterMode.Recognize;
                        break;

                    case ClassToolEditMode.Penwriting:
                        CharacterControl.Mode = CharacterMode.HandInked;
                        break;

                    case ClassToolEditMode.KeyboardInput:
                        CharacterControl.Mode = CharacterMode.HandInked;
                        break;
                }
                classToolEditMode = value;
            }
        }

        /// <summary>
        /// One geometry object is reused, and its Rect is refreshed from Bound on every read.
        /// </summary>
        public override RectangleGeometry OutLine
        {
            get
            {
                if (outline == null)
                {
                    outline = new RectangleGeometry();
                }
                outline.Rect = Bound;
                return outline;
            }
        }

        /// <summary>
        /// When no owner was given, the visual parent is used if it is a WhiteBoardCanvas, and that
        /// result is cached.
        /// </summary>
        public override WhiteBoardCanvas Owner
        {
            get
            {
                if (owner == null)
                {
                    owner = VisualTreeHelper.GetParent(this) as WhiteBoardCanvas;
                }
                return owner;
            }
            set
            {
                owner = value;
            }
        }

        public override object Info
        {
            get 
            {
                // Fresh control info wins. A null result keeps the previous value rather than
                // clearing it.
                var _info = CharacterControl == null ? null : CharacterControl.GetInfo();
                info = _info == null ? info : _info;
                return info;
            }
            set
            {
                info = value;
            }
        }

        public override double RealWidth
        {
            get
            {
                // The read goes through Dispatcher.Invoke because dependency properties belong to
                // the UI thread. The setter writes ViewboxWidth directly, so it must be called on
                // that thread.
                this.Dispatcher.Invoke((Action)(() =>
                {
                    realWidth = ViewboxWidth;
                }));
               
                return realWidth;
            }
            set
            {
                ViewboxWidth = realWidth = value;
            }
        }

        public override double RealHeight
        {
            get
            {
                // Same dispatcher pattern as RealWidth. Setting it resizes the viewbox through the
                // binding.
                this.Dispatcher.Invoke((Action)(() =>
                {
                    realHeight = ViewboxHeight;
                }));
              
                return realHeight;
            }
            set
            {
                ViewboxHeight = realHeight = value;
            }
        }

        public override IBaseAtom Clone()
        {
            // The clone gets copied size, location and attributes. It shares this card's
            // ClassToolControl and Shape objects, and its own CharacterControl stays null.
            return new HanziCard(CharacterControl?.Text ?? Hanzi, owner) { Id = Id, AtomAttr = AtomAttr.Clone(), ViewboxWidth = ViewboxWidth, ViewboxHeight = ViewboxHeight, Rotate = Rotate, Location = Location, PagePara = PagePara, EditType = EditType, Info = Info, ClassToolControl = ClassToolControl, Shape = Shape };
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// Two cards match when both size differences are under 0.1 and their locations are less
        /// than 1 apart. For example, an offset of (0.6, 0.6) has length about 0.85, so they match.
        /// A non-card argument falls back to Equals.
        /// </summary>
        public override bool EqualAtom(IAtom atom)
        {
            HanziCard card = atom as HanziCard;
            if (card != null)
            {
                var v = card.Location - Location;
                if (Math.Abs(card.ViewboxWidth - ViewboxWidth) < 0.1 && Math.Abs(card.ViewboxHeight - ViewboxHeight) < 0.1)
                {
                    return v.Length < 1;
                }

                return false;
            }
            return this.Equals(atom);
        }

        /// <summary>
        /// The point is ignored. The result is 10 whenever the mouse or stylus is over the card,
        /// and -1 otherwise.
        /// </summary>
        public override int HitShape(Point point)
        {
            if (!(IsMouseOver || IsStylusOver))
            {
                return -1;
            }
            return 10;
        }

        public override void MoveTo(Rect newRect, int index = 0)
        {
            // Does nothing before loading or for an empty rectangle. The check below also ignores
            // any side under 10.
            if (!IsLoaded || newRect == Rect.Empty)
            {
                return;
            }

            // 宽度和高度很小的时候缩放时，控件会异常，故补充代码控制。
            if (newRect.Width < 10 || newRect.Height < 10)
            {
                return;
            }

            // Index 5 keeps hanzi editing on. Any other index ends it.
            if (index != 5)
            {
                Owner.IsHanziEditing = false;
            }

            // Offset and scale are taken against the old Location and Bound before Location
            // changes. For example, widening from 200 to 300 gives scale 1.5.
            Vector offset = newRect.Location - Location;
            var previousCenter = this.Location;
            var scale = newRect.Size.Width / Bound.Width;
            Location = newRect.Location;
            // Only a size change of more than 0.1 resizes the viewbox. Otherwise the call is
            // passed to Translate as index 5 with scale 1.
            bool moved = Math.Abs(newRect.Size.Width - Bound.Size.Width) > 0.1 || Math.Abs(newRect.Size.Height - Bound.Size.Height) > 0.1;
            if (moved && newRect.Height != 0d && newRect.Width != 0)
            {
                viewbox.Height = newRect.Height;
                viewbox.Width = newRect.Width;
            }
            else
            {
                index = 5;
                scale = 1;
            }
            // Index 11 passes the old top-left Location as both centre points. Every other index
            // passes newRect's centre.
            if (index != 11)
            {
                previousCenter = newRect.Center();
            }
            Translate(offset, scale, previousCenter, previousCenter, index, 0d);
        }

        /// <summary>
        /// The update is applied only when info is non-null and differs from the stored info field.
        /// Only local updates are pushed on through CloudAsync.
        /// </summary>
        public override void UpdateData(object info, bool isLocal = true, bool isRedoUndo = false)
        {
            if (info != null && !info.Equals(this.info))
            {
                CharacterControl.SetInfo(info as SaveCharacterInfo);
                if (isLocal)
                {
                    this.CloudAsync(CharacterControl, true, false, false);
                }
            }
        }

        #endregion
    }
}
