/*
 * Hosts a plain-geometry control on the whiteboard canvas as a selectable atom, and keeps the
 * control in step with the card's location, page scale, owner and selection state. Setting
 * PagePara subscribes to its Matrix changes and feeds the inverse of the page scale to the
 * geometry. The IsSelected dependency property pushes selection into the geometry and switches the
 * card's z-index. Shape, Id, Info and Bound are derived lazily from the wrapped geometry, so most
 * members assume it was supplied through Init by one of the public constructors.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Com.Zenvelin.WhiteBoard.Tools;
using Com.Zenvelin.WhiteBoard.Enums;
using RG.WPF.PlainGeometry.Controls;
using RG.WPF.PlainGeometry.Utils;
using RG.WPF.PlainGeometry.Model;
using Com.Zenvelin.MateFiles.Shapes;
using Newtonsoft.Json;
using System.Windows.Ink;
using System.Windows.Data;
using Com.Zenvelin.WhiteBoard.Msgs;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.Utils;
using EventCore;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Attributes;

#endregion

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public partial class BasePlainGeometryCard : ClassToolBase,IPlainGeometryContainer
    {
        /// <summary>
        /// This list is compared against the brush's #AARRGGBB string. Its order defines
        /// ColorIndex.
        /// </summary>
        private static readonly List<string> sBrushes = new List<string> { "#FFFF5252", "#FFFF8B00", "#FFC4CCD8", "#FF000000", "#FF0D63B4", "#FF6A33A0" , "#FF0E6D37", "#FFFFFFFF" };

        protected WhiteBoardCanvas owner;
        protected IBasePlainGeometry geometry;
        protected Control control;
        protected Point showPoint;
        private ClassToolSyncShape shape;
        private string id;
        private object info;
        private double realWidth;
        private double realHeight;
        private readonly bool isDefaultCreate;
        private readonly bool isNeedSelected;

        public Matrix Matrix { get { return PagePara.Matrix; } }
        /// <summary>
        /// The index is 1-based: "#FF000000" sits at position 3 and yields 4. A brush that is not
        /// in the list yields 0.
        /// </summary>
        public int ColorIndex { get { return sBrushes.IndexOf(ColorBrush.ToString()) + 1; } }
        public Brush ColorBrush
        {
            get { return geometry.LineBrush; }
            set
            {
                if (geometry.LineBrush != value)
                {
                    geometry.LineBrush = value;
                }
            }
        }

        public bool LineStyle
        {
            get { return geometry.LineStyle; }
            set
            {
                if (geometry.LineStyle != value)
                {
                    geometry.LineStyle = value;
                }
            }
        }

        public int Index
        {
            get
            {
                if (Owner == null) return -1;
                return Owner.Children.IndexOf(this);
            }
        }

        private double scale = 1;
        public double Scale
        {
            get { return scale; }
            set
            {
                if (scale != value)
                {
                    scale = value;
                    if (geometry == null) return;
                    // The geometry gets the reciprocal of the page scale. A page scale of 2 gives
                    // the geometry 0.5, so strokes stay the same visual size while zooming.
                    geometry.Scale = 1 / scale;
                }
            }
        }
        public IBasePlainGeometry Geometry { get { return geometry; } }

        /// <summary>
        /// This constructor is used directly only by Clone. It leaves geometry null, so
        /// geometry-dependent members fall back to their null branches.
        /// </summary>
        private BasePlainGeometryCard()
        {
            InitializeComponent();
            SecondType = ShapeType.plaingeometry;
            Unloaded += BasePlainGeometryCard_Unloaded;
        }

        public BasePlainGeometryCard(BasePlainGeometry geometry, WhiteBoardCanvas owner, PageParameter parameter) : this()
        {
            // A freshly created shape is centred at a random spot and selected on its first load.
            isDefaultCreate = true;
            isNeedSelected = true;
            Init(geometry, owner, parameter);
            if (Owner.IsDeepColorMode)
            {
                geometry.IsDeepColorMode = true;
            }
        }

        /// <summary>
        /// A card restored from save info is neither recentred nor auto-selected. The location is
        /// applied before the saved data.
        /// </summary>
        public BasePlainGeometryCard(BasePlainGeometry geometry, BasePlainSaveInfo info, WhiteBoardCanvas owner, PageParameter parameter, Point location) : this()
        {
            Init(geometry, owner, parameter);
            Location = location;
            geometry.SetSaveInfo(info);
        }

        public BasePlainGeometryCard(BasePlainGeometry geometry, WhiteBoardCanvas owner, PageParameter parameter, Point location) : this()
        {
            Init(geometry, owner, parameter);
            Location = location;
        }

        public BasePlainGeometryCard(BasePlainGeometry geometry, WhiteBoardCanvas owner, PageParameter parameter, Point location, Brush brush) : this()
        {
            // This constructor is selected on load but not recentred, and it applies the given
            // brush as the default.
            isNeedSelected = true;
            Init(geometry, owner, parameter);
            Location = location;
            geometry.SetDefaultBrush(brush);
        }

        private void BasePlainGeometryCard_Unloaded(object sender, RoutedEventArgs e)
        {
            if (IsSelected)
            {
                IsSelected = false;
                Owner.RefleshSeletion();
            }
        }

        RectangleGeometry outline;
        public override RectangleGeometry OutLine
        {
            get
            {
                // A single RectangleGeometry is reused. Its Rect is recomputed from Location and
                // RenderSize on every read.
                if (outline == null)
                {
                    outline = new RectangleGeometry();
                }
                outline.Rect = new Rect(Location, RenderSize);
                return outline; 
            }
        }

        public override bool CheckUnion(IAtom atom)
        {
            return false;
        }

        private PageParameter pagePara;
        public override PageParameter PagePara
        {
            get { return pagePara; }
            set
            {
                if (pagePara != value)
                {
                    // The handler is moved from the old parameters to the new ones, so only the
                    // current page's matrix changes rescale the card.
                    if (pagePara != null)
                    {
                        pagePara.PropertyChanged -= PagePara_PropertyChanged;
                    }
                    pagePara = value;
                    if (pagePara != null)
                    {
                        Scale = pagePara.Scal.Width;
                        pagePara.PropertyChanged += PagePara_PropertyChanged;

                    }
                }
            }
        }

        private void PagePara_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to the Matrix property of the current page parameters re-reads the
            // scale.
            if (sender.Equals(PagePara) && e.PropertyName == "Matrix")
            {
                Scale = PagePara.Scal.Width;
            }
        }

        public override Transform PageTransform { get; set; }

        public override bool IsFirstDraw { get; set; }

        public override AtomAttribute AtomAttr { get; set; } = AtomAttribute.DefaultDrawingAttribute;

        public override Shape Shape
        {
            get
            {
                if (shape == null)
                {
                    shape = new ClassToolSyncShape(ShapeType.plaingeometry, this);
                }
                return shape;
            }
            set
            {
                shape = value as ClassToolSyncShape;
            }
        }

        public override string Id
        {
            get
            {
                if (string.IsNullOrEmpty(id))
                {
                    id = geometry?.Id;
                }
                return id;
            }
            set
            {
                id = value;
            }
        }

        public override WhiteBoardCanvas Owner
        {
            get
            {
                // When no owner has been set, the visual parent is adopted the first time it is a
                // WhiteBoardCanvas. That first lookup also attaches the geometry to the canvas and
                // binds hit testing to the canvas's IsPointer.
                if (owner == null)
                {
                    owner = VisualTreeHelper.GetParent(this) as WhiteBoardCanvas;
                    if (owner != null && geometry != null)
                    {
                        geometry.Container = owner;
                        control.SetBinding(IsHitTestVisibleProperty, new Binding("IsPointer") { Source = owner });
                    }
                }
                return owner;
            }
            set
            {
                owner = value;
                // Unlike the lazy getter, the setter also copies deep-colour mode and points the
                // shared SizeGrip at the canvas's tool layer.
                if (owner != null)
                {
                    geometry.Container = owner;
                    geometry.IsDeepColorMode = owner.IsDeepColorMode;
                    control.SetBinding(IsHitTestVisibleProperty, new Binding("IsPointer") { Source = owner });
                    SizeGrip.Instance.Owner = owner.ToolCanvas;
                }
            }
        }

        private Point location;
        public override Point Location
        {
            get
            {
                return location;
            }
            set
            {
                // The geometry receives the location first. The card's own field and its
                // Canvas.Left and Canvas.Top then follow.
                if (geometry != null)
                {
                    geometry.Location = value;
                }
                location = value;
                UpdateLocation();
            }
        }

        private void UpdateLocation()
        {
            Canvas.SetLeft(this, Location.X);
            Canvas.SetTop(this, Location.Y);
        }

        public override Rect Bound
        {
            get
            {
                if (geometry == null) return new Rect(Location, new Size(0, 0));
                // The position comes from the card and the size from the geometry. With no
                // geometry the result is an empty rect at Location.
                return new Rect(Location, geometry.Bound.Size);
            }
        }

        public PlainGeometryType Type
        {
            get
            {
                if (geometry != null)
                    return geometry.Type;
                return PlainGeometryType.None;
            }
        }

        public override bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set
            {
                SetValue(IsSelectedProperty, value);
            }
        }

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(BasePlainGeometryCard), new PropertyMetadata(false, OnIsSelectedChanged));

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var o = d as BasePlainGeometryCard;
            if (o != null)
            {
                // The shared SizeGrip adopts this card's page matrix on every selection change.
                SizeGrip.Instance.Matrix = o.PagePara.Matrix;
                o.geometry.IsSelected = (bool)e.NewValue;
                if (o.IsSelected)
                {
                    o.SetValue(Panel.ZIndexProperty, 10);
                }
                else
                {
                    // A deselected card stays at z-index 10 while its geometry is still operating,
                    // so a shape being dragged is not pushed back behind others.
                    if (!o.geometry.IsOperating)
                    {
                        o.SetValue(Panel.ZIndexProperty, 0);
                    }
                }
            }
        }
        public override MenuType MenuType { get; set; } = MenuType.Delete | MenuType.Recovery | MenuType.Undo | MenuType.Redo | MenuType.Selete | MenuType.Clear | MenuType.TopCenter | MenuType.TopLeft | MenuType.TopRight | MenuType.BottomCenter | MenuType.BottomLeft | MenuType.BottomRight | MenuType.Left | MenuType.Right | MenuType.Shade;

        public override bool Resizable { get; set; }

        public override bool KeepScale { get; set; }

        public override bool CanRotate { get; set; }

        public override bool CanTransPoint { get; set; }

        public override object Info
        {
            get
            {
                // The live geometry's save info takes priority. The stored value is used only when
                // no geometry exists or it returns null, as for a clone.
                var i = geometry?.GetSaveInfo();
                info = i ?? info;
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
                // ActualWidth is read on the UI thread through the dispatcher. A value written
                // through the setter is replaced on the next read.
                Dispatcher.Invoke(() =>
                {
                    realWidth = ActualWidth;
                });
                return realWidth; 
            }
            set
            {
                realWidth = value;
            }
        }

        public override double RealHeight
        {
            get
            {
                Dispatcher.Invoke(() =>
                {
                    realHeight = ActualHeight;
                });
                return realHeight; 
            }
            set
            {
                realHeight = value;
            }
        }

        public override Plugin.IBaseAtom Clone()
        {
            // The clone has no geometry and shares the same Shape, control and Info objects with
            // this card, rather than copies.
            return new BasePlainGeometryCard() { Rotate = Rotate, Location = Location, PagePara = PagePara, EditType = EditType, RealWidth = RealWidth, RealHeight = RealHeight, Shape = Shape, ClassToolControl = ClassToolControl, Id = Id, Info = Info };
        }

        public override void Dispose()
        {
            RemoveAllUnionAtom();
        }

        public override bool ChangeColor(Color color)
        {
            var infoCopy = Info as BasePlainSaveInfo;
            var brush = new SolidColorBrush(color);
            string s;
            // The new colour is applied only when the current line colour is the opposite default.
            // White needs the current colour to be black, and any other colour needs it to be
            // white. Otherwise the method returns false and nothing changes.
            if (color == Colors.White)
            {
                s = Colors.Black.ToString();
            }
            else
            {
                s = Colors.White.ToString();
            }
            if (infoCopy.LineBrush != s)
            {
                return false;
            }
            geometry.SetDefaultBrush(brush);
            SaveFile(control);
            return true;
        }

        public override bool EqualAtom(IAtom atom)
        {
            if (atom.Id != Id)
            {
                return false;
            }
            // Atoms must match on Id and exact runtime type. Their Info objects are then compared
            // through their JSON serializations rather than by reference.
            if (atom.GetType().FullName != GetType().FullName)
            {
                return false;
            }
            var info1 = Newtonsoft.Json.JsonConvert.SerializeObject((atom as BasePlainGeometryCard).Info);
            var info2 = Newtonsoft.Json.JsonConvert.SerializeObject(Info);
            if (info1 != info2)
            {
                return false;
            }
            return true;
        }

        public override int HitShape(Point point)
        {
            // Any point over the card counts as a hit with the fixed value 10, and -1 is returned
            // when neither the stylus nor the mouse is over it.
            if (!IsStylusOver && !IsMouseOver) return -1;
            return 10;
        }

        public override void MoveTo(Rect newRect, int index = 0)
        {
            if (!IsLoaded || newRect == Rect.Empty) return;
            var p = newRect.Location;
            // An infinite coordinate keeps the current location, so the delta becomes zero and
            // only the translate call below runs.
            if(double.IsInfinity( newRect.Location.X ) || double.IsInfinity( newRect.Location.Y ))
            {
                p = Location;
            }
            var v = p - Location;
            Location = p;
            Translate(v, 1, Bound.Center(), Bound.Center(), 5, Rotate);
        }

        public override void UpdateData(object info, bool isLocal = true, bool isRedoUndo = false)
        {
            // New data is applied only when it differs, by Equals, from the cached info field.
            // Identical data does not reset the geometry.
            if (info != null && !info.Equals(this.info))
            {
                geometry.SetSaveInfo(info as BasePlainSaveInfo);
            }
        }
    }
}
