/*
 * Wraps one Shape in a WPF UIElement and forwards nearly all geometry, selection, styling,
 * hit-testing and rendering members to it. The shape holds the state, while the element requests
 * redraws and draws through OnRender. Atoms are built by TryParse, which maps a type name to a
 * ShapeType and asks Shape for a matching shape, or by Clone, which reparses Name and then takes a
 * copy of the shape. CreateClassTools rebuilds a ClassToolBase card from a JSON token, choosing
 * the card class from its secondType and its nested data.info payload, and then links card and
 * ClassToolSyncShape to each other. AtomPeer presents an atom to UI automation, and AtomCollection
 * lets a list of atoms act as one IAtom by aggregating bounds, flags and visibility.
 */
using Com.Zenvelin.Component.Enums;
using Com.Zenvelin.DataModel.Bases;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Controls;
using Com.Zenvelin.MateFiles.Interfaces;
using Com.Zenvelin.MateFiles.Manager;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.MateFiles.Texts;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.WhiteBoard.Manager;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Com.Zenvelin.WhiteBoard.Tools.DetailTools;
using log4net;
using Newtonsoft.Json;
using RG.WPF.Chinese.Controls;
using RG.WPF.English.Controls;
using RG.WPF.PlainGeometry.Model;
using RG.WPF.SolidGeometry.Constans;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Media;

namespace Com.Zenvelin.MateFiles.Pages
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [AtomIgnore]
    public class Atom : UIElement, IAtom
    {

        /// <summary>
        /// Logger for this type; MoveTo uses it to record the call stack when a target rectangle
        /// contains NaN.
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Starts as an empty Shape so the forwarding members have a target before a real shape is
        /// assigned.
        /// </summary>
        private Shape shape = new Shape();
        /// <summary>
        /// Backing field for Id, filled lazily with a new GUID on first read.
        /// </summary>
        private string id;
        /// <summary>
        /// One-shot flag read through IsFirstDraw; it stays true until the first read or until
        /// OnRender clears it.
        /// </summary>
        private bool isFirstDraw = true;
        /// <summary>
        /// By default the element uses high-quality bitmap scaling; the Shape setter switches this
        /// back to Unspecified for Chinese brush-pen shapes.
        /// </summary>
        public Atom()
        {
            //文字需要高精度的渲染POSS7477 聊天文字都需要特殊处理
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
        }

        /// <summary>
        /// 初始化atom
        /// </summary>
        /// <param name="shape">shape</param>
        public Atom(Shape shape)
            : this()
        {
            // Assigns the field directly, so the width/height carry-over and the scaling-mode
            // switch done by the Shape setter do not apply here.
            this.shape = shape;
        }

        /// <summary>
        /// 获取Atom类型
        /// </summary>
        [JsonProperty("type")]
        public virtual string Name
        {
            get
            {
                // Serialized as "type"; TryParse and Clone feed this string back into
                // Enum.TryParse, so it must stay a ShapeType member name.
                return shape == null ? ShapeType.none.ToString() : shape.Name.ToString();
            }
        }

        /// <summary>
        /// 获取或设置Atom的图形属性
        /// </summary>
        public virtual AtomAttribute AtomAttr
        {
            get
            {
                // Lazily installs the default drawing attribute on the shape, so the getter never
                // returns null and the first read changes the shape.
                if (shape.AtomAttr == null)
                {
                    shape.AtomAttr = AtomAttribute.DefaultDrawingAttribute;
                }
                return shape.AtomAttr;
            }

            set
            {
                shape.AtomAttr = value;
            }
        }

        public AtomAttribute ParentDrawingAttr
        {
            get { return shape.ParentDrawingAttr; }
            set { shape.ParentDrawingAttr = value; }
        }
        /// <summary>
        /// Reading Id on an atom that has none generates a GUID in "N" format (32 hex digits, no
        /// hyphens) and keeps it; setting null makes the next read create a fresh one.
        /// </summary>
        [JsonProperty("shapeId")]
        public string Id
        {
            get
            {
                if (id == null)
                {
                    id = Guid.NewGuid().ToString("N");
                }
                return id;
            }

            set
            {
                id = value;
            }
        }

        public virtual bool Resizable
        {
            get
            {
                return shape.Resizable;
            }
        }

        public virtual bool KeepScale
        {
            get
            {
                return shape.KeepScale;
            }
        }

        public virtual bool CanRotate
        {
            get { return shape.CanRotate; }
        }

        public virtual bool CanTransPoint
        {
            get { return shape.CanTransPoint; }
        }

        public bool Dirty
        {
            get
            {
                return shape.Dirty;
            }

            set
            {
                shape.Dirty = value;
            }
        }

        public Geometry PathClip
        {
            get;
            set;
        }

        public Transform PageTransform
        {
            // Reads through PagePara, so the shape's page parameter must be set before this is
            // used.
            get { return PagePara.Transform;}
        }

        public virtual bool IsSelected
        {
            get
            {
                return shape.IsSelected;
            }

            set
            {
                // Compares against the current shape state so a redraw is requested only on an
                // actual change.
                if (IsSelected != value)
                {
                    shape.IsSelected = value;
                    InvalidateVisual();
                }
            }
        }
        public virtual bool IsFirstDraw
        {
            set { isFirstDraw = value; }
            get
            {
                // Reading is destructive: a get returns the stored value and clears it, so a
                // second get returns false until the setter sets the flag again.
                var bl = isFirstDraw;
                isFirstDraw = false;
                return bl;
            }
        }

        public Point Center
        {
            get
            {
                return shape.Center;
            }
        }

        [JsonProperty("boundSize")]
        public virtual Rect Bound
        {
            get
            {
                // Serialized as "boundSize"; AtomPeer and AtomCollection build their rectangles
                // from this value.
                return Shape.Bound;
            }
        }

        [JsonProperty("data")]
        public Shape Shape
        {
            get
            {
                return shape;
            }

            set
            {
                // Carry-over applies only when a shape already exists; the incoming value must not
                // be null here, because its Width and Height are read.
                if (shape != null)
                {
                    // A width or height of -1 marks a size the new shape does not give, so it
                    // inherits the old shape's size; e.g. old 200x100 and new -1x50 gives 200x50.
                    if (value.Width == -1)
                    {
                        value.Width = shape.Width;
                    }

                    if (value.Height == -1)
                    {
                        value.Height = shape.Height;
                    }

                    // Brush-pen writing drops the high-quality scaling set in the constructor back
                    // to Unspecified.
                    if(value is ChineseBrushPenWritingShape){
                        RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.Unspecified);
                    }
                }

                shape = value;
            }
        }

        [JsonProperty("width")]
        public virtual double Width
        {
            get
            {
                if (shape == null)
                {
                    // -1 matches the value the Shape setter treats as an unset size.
                    return -1;
                }

                return shape.Width;
            }

            set
            {
                // Assigns only on change, so setting an equal value leaves the shape untouched.
                if (shape.Width != value)
                {
                    shape.Width = value;
                }
            }
        }

        [JsonProperty("height")]
        public virtual double Height
        {
            get
            {
                if (shape == null)
                {
                    return -1;
                }

                return shape.Height;
            }

            set
            {
                if (shape.Height != value)
                {
                    shape.Height = value;
                }
            }
        }

        [JsonProperty("location")]
        public virtual Point Location
        {
            get
            {
                return shape.Location;
            }

            set
            {
                // The scale transform is reset to identity before the location changes, so the new
                // location applies to an unscaled shape.
                ScaleMatrix = Matrix.Identity;
                shape.Location = value;
            }

        }

        public virtual Matrix ScaleMatrix
        {
            set { shape.ScaleMatrix = value; }
            get
            {
                return shape.ScaleMatrix;
            }
        }

        [JsonProperty("rotate")]
        public double Rotate
        {
            // Normalizes by remainder and then rounds to 5 decimals: 450 becomes 90 and
            // 89.9999999998 becomes 90; C# % keeps the sign, so -90 stays -90 rather than becoming
            // 270.
            set
            {
                // 一个精确的旋转， 修复每次由 90度到90度的偏差, 通过5位截取解决问题
                shape.Rotate = Math.Round(value % 360, 5);
            }

            get
            {
                return shape.Rotate;
            }
        }

        /// <summary>
        /// line size
        /// </summary>
        public double LineSize
        {
            set
            {
                shape.LineSize = value;
            }

            get
            {
                return shape.LineSize;
            }
        }

        public Color LineColor
        {
            set
            {
                shape.LineColor = value;
            }

            get
            {
                return shape.LineColor;
            }
        }

        public virtual PageParameter PagePara
        {
            get
            {
                // Reads the Shape property rather than the field; both return the same object.
                return Shape.PagePara;
            }
            set
            {
                Shape.PagePara = value;
            }
        }
        public virtual MenuType MenuType
        {
            get { return Shape.MenuType; }
        }

        public Thickness MarginBound
        {
            // Always a zero margin; AtomCollection returns the same.
            get { return new Thickness(0); }
        }

        /// <summary>
        /// 解析shapetype
        /// </summary>
        /// <param name="name">type string</param>
        /// <returns>atom</returns>
        public static Atom TryParse(string name)
        {
            ShapeType type;

            // Names that are not ShapeType members fall back to ShapeType.none, and the result
            // then depends on what Shape.TryParse returns for none.
            if (!Enum.TryParse(name, out type))
            {
                type = ShapeType.none;
            }

            Shape shape = Shape.TryParse(type);

            // Returns null when Shape has no shape for the type; Clone relies on this and returns
            // null as well.
            if (shape == null)
            {
                return null;
            }
            else
            {
                return new Atom(shape);
            }
        }

        /// <summary>
        /// return the type by name
        /// </summary>
        /// <param name="name">type name</param>
        /// <returns>type</returns>
        public static Type GetType(string name)
        {
            // Uses the same name-to-ShapeType fallback as TryParse, but yields the type that Shape
            // associates with it instead of an instance.
            ShapeType type;

            if (!Enum.TryParse(name, out type))
            {
                type = ShapeType.none;
            }

            return Shape.GetType(type);
        }

        /// <summary>
        /// 将反序列化后的Atom生成为对应的工具
        /// </summary>
        /// <param name="item"></param>
        /// <returns>生成后的工具</returns>
        public static ClassToolBase CreateClassTools(Newtonsoft.Json.Linq.JToken item)
        {
            // The token is read twice: once as ClassToolBase for the common fields (location, real
            // size, owner, page parameter, id, rotation, union atom) and once, through its data
            // object, as ClassToolSyncShape.
            var ctb = item.ToObject<ClassToolBase>();
            // data.info is turned back into a JSON string; a missing or null info serializes as
            // the text "null".
            var sInfo = Newtonsoft.Json.JsonConvert.SerializeObject(item["data"]["info"]);
            var shape = item["data"].ToObject(typeof(ClassToolSyncShape)) as ClassToolSyncShape;
            bool mNewClassTool = true;
            // Without an info payload the card is built from empty info with mNewClassTool false;
            // otherwise the info string is passed on and the flag stays true.
            if (sInfo == null || sInfo == "null")
            {
                sInfo = "";
                mNewClassTool = false;
            }
            // NaN coordinates become 0, e.g. (NaN, 40) becomes (0, 40), and the cleaned point is
            // written back to ctb so that nBound and the final Location use it.
            var moveX = double.IsNaN(ctb.Location.X) ? 0 : ctb.Location.X;
            var moveY = double.IsNaN(ctb.Location.Y) ? 0 : ctb.Location.Y;
            ctb.Location = new Point(moveX, moveY);
            var nBound = new Rect(ctb.Location.X, ctb.Location.Y, ctb.RealWidth, ctb.RealHeight);
            ClassToolBase cardTools = null;
            // The card class is chosen by secondType; a value not listed here leaves cardTools
            // null, and the property copy after the switch then throws NullReferenceException.
            switch (item["secondType"].ToString())
            {
                case "hanzi":
                    cardTools = new HanziCard(sInfo, ctb.Owner, ctb.PagePara, ctb.Location, CharacterMode.CloudAsync, mNewClassTool, nBound);
                    break;
                case "sixiansange":
                    cardTools = new Letter(sInfo, ctb.Owner, ctb.PagePara, ctb.Location, mNewClassTool, nBound);
                    break;
                case "wordcard":
                     cardTools = new WordCard(new WordControl(sInfo, mNewClassTool), ctb.Owner, ctb.PagePara, nBound, false);
                    break;
                case "solidgeometry":
                    // Solid-geometry info is parsed once to learn the geometry type and again with
                    // that type to get the mode the card receives; Cube also serves as the default
                    // for any other type.
                    var solidMode = BaseSolidGeometryCard.GetSaveInfo(sInfo);
                    switch (solidMode.Type)
                    {
                        case GeometryType.Cube:
                        default:
                            solidMode = BaseSolidGeometryCard.GetSaveInfo(sInfo, solidMode.Type);
                            cardTools = new CubeCard(sInfo, solidMode, ctb.Owner, ctb.PagePara, nBound);
                            break;
                        case GeometryType.Cylinder:
                            solidMode = BaseSolidGeometryCard.GetSaveInfo(sInfo, solidMode.Type);
                            cardTools = new CylinderCard(sInfo, solidMode, ctb.Owner, ctb.PagePara, nBound);
                            break;
                        case GeometryType.Cone:
                            solidMode = BaseSolidGeometryCard.GetSaveInfo(sInfo, solidMode.Type);
                            cardTools = new ConeCard(sInfo, solidMode, ctb.Owner, ctb.PagePara, nBound);
                            break;
                    }
                    break;
                case "plaingeometry":
                    // Plain geometry uses the same two-pass parse but places cards only by the
                    // cleaned point, without nBound; a type outside the eight cases leaves
                    // cardTools null.
                    var planeMode = BasePlainGeometryCard.GetSaveInfo(sInfo);
                    var point = new Point(moveX, moveY);
                    switch (planeMode.Type)
                    {
                        case PlainGeometryType.Line:
                            planeMode = BasePlainGeometryCard.GetSaveInfo(sInfo, planeMode.Type);
                            cardTools = new LineCard(planeMode, ctb.Owner, ctb.PagePara, point);
                            break;
                        case PlainGeometryType.Triangle:
                            planeMode = BasePlainGeometryCard.GetSaveInfo(sInfo, planeMode.Type);
                            cardTools = new TriangleCard(planeMode, ctb.Owner, ctb.PagePara, point);
                            break;
                        case PlainGeometryType.RightTriangle:
                            planeMode = BasePlainGeometryCard.GetSaveInfo(sInfo, planeMode.Type);
                            cardTools = new RightTriangleCard(planeMode, ctb.Owner, ctb.PagePara, point);
                            break;
                        case PlainGeometryType.Rectangle:
                            planeMode = BasePlainGeometryCard.GetSaveInfo(sInfo, planeMode.Type);
                            cardTools = new RectangleCard(planeMode, ctb.Owner, ctb.PagePara, point);
                            break;
                        case PlainGeometryType.Pentagon:
                            planeMode = BasePlainGeometryCard.GetSaveInfo(sInfo, planeMode.Type);
                            cardTools = new PentagonCard(planeMode, ctb.Owner, ctb.PagePara, point);
                            break;
                        case PlainGeometryType.Hexagon:
                            planeMode = BasePlainGeometryCard.GetSaveInfo(sInfo, planeMode.Type);
                            cardTools = new HexagonCard(planeMode, ctb.Owner, ctb.PagePara, point);
                            break;
                        case PlainGeometryType.Circle:
                            planeMode = BasePlainGeometryCard.GetSaveInfo(sInfo, planeMode.Type);
                            cardTools = new CircleCard(planeMode, ctb.Owner, ctb.PagePara, point);
                            break;
                        case PlainGeometryType.Ellipse:
                            planeMode = BasePlainGeometryCard.GetSaveInfo(sInfo, planeMode.Type);
                            cardTools = new EllipseCard(planeMode, ctb.Owner, ctb.PagePara, point);
                            break;
                    }
                    break;
            }

            // Id, union atom, size, rotation and location from the stored token override whatever
            // the card constructor set, and IsCloudAsync is set on every rebuilt card.
            cardTools.Id = ctb.Id;
            cardTools.IsCloudAsync = true;
            cardTools.UnionAtom = ctb.UnionAtom;

            cardTools.RealWidth = ctb.RealWidth;
            cardTools.Rotate = ctb.Rotate;
            cardTools.Location = ctb.Location;
            cardTools.RealHeight = ctb.RealHeight;
            // Links shape and card both ways: the shape records the card under its SecondType, and
            // the card takes the shape as its Shape.
            shape.SetClassToolBase(cardTools.SecondType, cardTools);
            cardTools.Shape = shape;
            return cardTools;
        }

        /// <summary>
        /// Public wrapper over UIElement.InvalidateVisual so IAtom callers can request a redraw.
        /// </summary>
        public void InvalidateVisual()
        {
            base.InvalidateVisual();
        }

        /// <param name="point">point</param>
        /// <returns>shape</returns>
        public virtual int HitShape(Point point)
        {
            // Hit testing is left entirely to the shape, which defines the meaning of the returned
            // int.
            return shape.HitShape(point);
        }

        /// <returns>atom</returns>
        public virtual IBaseAtom Clone()
        {
            // Builds a fresh atom of the same type by reparsing Name; returns null when no shape
            // exists for that type.
            Atom atom = TryParse(Name);
            if (atom == null)
            {
                return null;
            }

            atom.AtomAttr = AtomAttr.Clone();
            atom.Height = Height;
            atom.Width = Width;
            atom.Rotate = Rotate;
            atom.Location = Location; // 修复复制的的时候代理的放大和缩小没有复制
            // The shape field is replaced by a copy of this atom's shape, bypassing the Shape
            // setter; PagePara is assigned after this so it lands on the copied shape.
            atom.shape = shape.Clone();
            atom.PagePara = PagePara;

            return atom;
        }

        /// <summary>
        /// MoveTo
        /// </summary>
        /// <param name="newRect">dest rect</param>
        /// <param name="index">index</param>
        public virtual void MoveTo(Rect newRect, int index = 0)
        {
            // Any NaN component stops the move and logs the current stack as an error, leaving the
            // shape and Dirty unchanged.
            if (double.IsNaN(newRect.Width) || double.IsNaN(newRect.Height) || double.IsNaN(newRect.X) || double.IsNaN(newRect.Y))
            {
                log.ErrorFormat("Atom MoveTo:{0}", new StackTrace().ToString());
                return;
            }
            shape.MoveTo(newRect, index);
            // Sets the shape's Dirty flag once the shape has moved.
            Dirty = true;
        }

        /// <summary>
        /// MoveTo
        /// </summary>
        /// <param name="newPnt">dest rect</param>
        public virtual void MoveTo(Point newPnt)
        {
        }

        /// <summary>
        /// OnRender图形的绘制函数
        /// </summary>
        /// <param name="drawingContext">WPF画图的容器</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Drawing is left to the shape; the first-draw flag is cleared afterwards, so later
            // reads report false.
            Shape.OnRender(drawingContext);
            IsFirstDraw = false;
        }

        /// <summary>
        /// 获取Shape的几何外形的函数
        /// </summary>
        public virtual void UpdateGeometry()
        {
            if (Dirty)
            {
            }
        }

        /// <summary>
        /// DrawOperaPoint
        /// </summary>
        /// <param name="drawingContext">WPF图形接口</param>
        protected virtual void DrawOperaPoint(DrawingContext drawingContext)
        {
        }

        /// <param name="panel">页面容器</param>
        internal virtual void OnLoaded(Panel panel)
        {
        }

        /// <param name="panel">页面容器</param>
        internal virtual void OnUnloaded(Panel panel)
        {
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            this.Equals("abcdkjd");
            // The automation peer comes from the shape, which receives this atom as its owner.
            return shape.OnCreateAutomationPeer(this);
        }

        bool IAtom.EqualAtom(IAtom atom)
        {
            // Atoms with different Ids are never equal; with matching Ids, the shapes are compared
            // when the other atom has one, and otherwise the JSON from ToString on both sides is
            // compared.
            if (this.Id != atom.Id) return false;
            if ( atom!=null&&atom.Shape!=null)
            {
                return atom.Shape.ShapeEquals(this.Shape);
            }
            else
            {
                return object.Equals(this.ToString() ?? "", atom.ToString() ?? "");
            }
        }

        /// <returns>json string</returns>
        public override string ToString()
        {
            // Newtonsoft serialization with OptIn, so only members marked JsonProperty appear,
            // under their given names such as type, shapeId, data and rotate; AtomPeer.Value and
            // EqualAtom use this string.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// 改变changecolor
        /// </summary>
        /// <param name="color">目标颜色</param>
        /// <returns>是否成功改变</returns>
        public virtual bool ChangeColor(Color color)
        {
            // The brush is built from the target color; colorStr is then overwritten below, so it
            // never holds the target color.
            SolidColorBrush solidColorBrush = new SolidColorBrush(color);
            string colorStr = color.ToString();
            // colorStr becomes the opposite of the target: black when recoloring to white, and
            // white for any other color. Only a shape whose current color equals that string is
            // changed; e.g. ChangeColor(Colors.Red) recolors white text or lines, leaves black
            // ones alone and returns false for them.
            if (color == Colors.White)
            {
                colorStr = Colors.Black.ToString();
            }
            else
            {
                colorStr = Colors.White.ToString();
            }

            Text text = shape as Text;

            // Text is matched on the string form of its font brush; on a match it takes the new
            // brush and returns true without reaching the line checks.
            if (text != null && text.FontAttr.Color.ToString() == colorStr)
            {
                text.FontAttr.Color = solidColorBrush;

                Dirty = true;
                InvalidateVisual();
                return true;
            }

            LineShape lineShape = shape as LineShape; //shape对应于line和polyline，我们对其进行特殊处理
            if (lineShape != null)
            {
                // For highlight-pen strokes the compared string is swapped for the translucent
                // highlight variant, and the alpha of the new color is reduced.
                if (shape is HighLightPenWritingShape) //将高亮工具的rgb和透明度分离
                {
                    if (colorStr == Colors.White.ToString())
                    {
                        colorStr = "#65FFFFFF";
                    }
                    else if (colorStr == Colors.Black.ToString())
                    {
                        colorStr = "#65000000";
                    }

                    // The alpha reduction is (1 - InkConstants.Opacity) * 256 rounded to an int;
                    // e.g. if Opacity were 0.6 the reduction would be 102, taking alpha 255 to
                    // 153.
                    int opacity = (int)Convert.ToInt32((1 - InkConstants.Opacity) * 256);
                    color.A = color.A -= (byte)opacity;
                }

                // Lines are compared by the string form of LineColor; a line that does not match,
                // or any other kind of shape, falls through to false.
                if (lineShape.LineColor.ToString() == colorStr)
                {
                    lineShape.LineColor = color;
                    Dirty = true;
                    InvalidateVisual();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// dispose
        /// </summary>
        public virtual void Dispose()
        {
            // Disposal is passed on to the shape.
            Shape.Dispose();
        }

        /// <summary>
        /// Explicit IAtom member mapped onto UIElement.Visibility, which AtomCollection reads and
        /// writes for each item.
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

    /// <summary>
    /// UI automation peer that presents an atom as a Custom control with a value whose text is the
    /// atom's JSON; SetValue ignores its input while IsReadOnly reports false.
    /// </summary>
    internal class AtomPeer : UIElementAutomationPeer, IValueProvider
    {
        private readonly Atom atom;

        public virtual string Value
        {
            // Owner is the atom passed to the constructor, so the value is the JSON from
            // Atom.ToString.
            get { return Owner.ToString(); }
        }

        public virtual bool IsReadOnly
        {
            get { return false; }
        }

        public AtomPeer(Atom owner)
            : base(owner)
        {
            atom = owner;
        }

        protected override string GetClassNameCore()
        {
            return "Atom";
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            // This peer itself is returned for Invoke, Value and Text requests; every other
            // pattern falls back to the base peer.
            if (patternInterface == PatternInterface.Invoke || patternInterface == PatternInterface.Value || patternInterface == PatternInterface.Text)
            {
                return this;
            }

            return base.GetPattern(patternInterface);

        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Custom;
        }


        protected override Rect GetBoundingRectangleCore()
        {
            // Bound is in page coordinates, so it is mapped through the page transform and then
            // its two corners are converted to screen points; e.g. bound (10,10,50,20) under a
            // scale of 2 becomes (20,20,100,40) before the screen conversion.
            Rect r = atom.PageTransform.TransformBounds(atom.Bound);
            Rect rr = new Rect(atom.PointToScreen(r.TopLeft), atom.PointToScreen(r.BottomRight));
            // A diagnostic string with the three rectangles is passed to the WriteToConsoleLine
            // extension.
            string.Format("[{0}] - [{1}] - [{2}]", atom.Bound, r, rr).WriteToConsoleLine();
            return rr;
        }
        public void SetValue(string value)
        {
        }
    }

    /// <summary>
    /// Lets a list of atoms act as one IAtom for group operations: bounds, capability flags and
    /// visibility are aggregated from the items, while the members that are not aggregated throw
    /// NotImplementedException or ignore assignments.
    /// </summary>
    [Serializable]
    public class AtomCollection : List<IAtom>, IAtom
    {
        public Rect Bound
        {
            get
            {
                // Starts from Rect.Empty so the first Union adopts the first item's bound; an
                // empty collection returns Rect.Empty.
                Rect rect = Rect.Empty;
                foreach (var item in this)
                {
                    rect.Union(item.Bound);
                }

                return rect;
            }
        }

        public Thickness MarginBound { get { return new Thickness(0); } }

        public bool CanRotate
        {
            get
            {
                // Every item must allow rotation (empty gives true), whereas CanTransPoint and
                // KeepScale below need just one item (empty gives false).
                bool canRotate = true; ;
                foreach (var item in this)
                {
                    canRotate = canRotate && item.CanRotate;
                }
                return canRotate;
            }
        }

        public bool CanTransPoint
        {
            get
            {
                bool canTransPoint = false; ;
                foreach (var item in this)
                {
                    canTransPoint = canTransPoint || item.CanTransPoint;
                }
                return canTransPoint;
            }
        }

        public bool Dirty
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public double Height
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public bool KeepScale
        {
            get
            {
                bool keepScale = false; ;
                foreach (var item in this)
                {
                    keepScale = keepScale || item.KeepScale;
                }
                return keepScale;
            }
        }

        public System.Windows.Point Location
        {
            get
            {
                // Derived from the union bound, so an empty collection reports the location of
                // Rect.Empty, which is positive infinity; assignments are ignored.
                return this.Bound.Location;
            }
            set
            {
            }
        }

        public string Name
        {
            get { throw new NotImplementedException(); }
        }

        public Com.Zenvelin.MateFiles.Pages.PageParameter PagePara
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public Transform PageTransform
        {
            get { throw new NotImplementedException(); }
        }

        public bool Resizable
        {
            get
            {
                // Resizable only when every item is; an empty collection counts as resizable.
                bool resizable = true;
                foreach (var item in this)
                {
                    resizable = resizable && item.Resizable;
                }
                return resizable;
            }
            set
            {

            }
        }

        #region IAtom 成员


        public string Id
        {
            get
            {
                // Constant id shared by every collection; assignments are discarded.
                return "atomcollection";
            }
            set
            {

            }
        }

        public bool IsSelected
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public Matrix ScaleMatrix
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }
        /// <summary>
        /// 不支持
        /// </summary>
        public double Width
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }


        public Com.Zenvelin.MateFiles.Attributes.AtomAttribute AtomAttr
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        public Com.Zenvelin.MateFiles.Shapes.Shape Shape
        {
            get
            {
                return null;
            }
            set
            {

            }
        }

        public double Rotate
        {
            get
            {
                return 0;
            }
            set
            {

            }
        }

        public Visibility Visibility
        {
            get
            {
                // Reports the first item, in list order, that is not Visible, and otherwise
                // Visible, which an empty list also reports; setting applies the value to every
                // item.
                foreach (var item in this)
                {
                    if (item.Visibility != Visibility.Visible)
                    {
                        return item.Visibility;
                    }
                }
                return Visibility.Visible;
            }
            set
            {
                foreach (var item in this)
                {
                    item.Visibility = value;
                }
            }
        }

        public virtual MenuType MenuType
        {
            get { return MenuType.CanNone; }
        }

        public bool IsFirstDraw
        {
            get;
            set;
        }

        public virtual bool ChangeColor(Color color)
        {
            return false;
        }


        public AtomCollection()
        {
        }

        public void Add(IAtom shape, int index = -1)
        {
            // Inserts only for an index inside 0..Count-1; -1, Count, or any other value outside
            // that range appends, e.g. Add(a, 5) on three items appends at index 3.
            if (index > -1 && index < Count)
            {
                Insert(index, shape);
            }
            else
            {
                base.Add(shape);
            }
        }

        public IBaseAtom Clone()
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Works like List.FindAll but returns an AtomCollection, so the result keeps the
        /// aggregated IAtom behavior; the items are shared, not copied.
        /// </summary>
        public AtomCollection FindAll(Predicate<IAtom> match)
        {
            if (match == null)
            {
                throw new ArgumentNullException("match");
            }

            AtomCollection ret = new AtomCollection();
            for (int i = 0; i < Count; i++)
            {
                if (match(this[i]))
                {
                    ret.Add(this[i]);
                }
            }
            return ret;
        }

        public int HitShape(Point point)
        {
            // Any point inside the union of the item bounds counts as a hit and yields 11;
            // otherwise the result is -1.
            if (Bound.Contains(point)) return 11;
            return -1;
        }

        public void InvalidateVisual()
        {
        }

        public void MoveTo(Point newPnt)
        {
        }

        public void MoveTo(Rect newRect, int index = 0)
        {
        }

        bool IAtom.EqualAtom(IAtom atom)
        {
            // Explicit IAtom equality always reports false for a collection.
            return false;
        }
    }
}
