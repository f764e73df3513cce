/*
 * Base class for page shapes: it keeps a style (AtomAttribute), location, size, page parameters
 * and a dirty flag, and builds its Geometry lazily through the overridable UpdateGeometry. Bound,
 * Center, OutLine and hit testing derive from that geometry, with Bound read on the UI dispatcher
 * thread. A registry built by reflection maps each ShapeType to a concrete subclass, which
 * TryParse and Clone use to create the right type. OnRender draws only while dirty, under the page
 * transform and the style transform, and subclasses hook in through UpdateGeometry,
 * DrawOperaPoint, Clone and Dispose.
 */
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Media;
using System.Windows.Threading;

namespace Com.Zenvelin.MateFiles.Shapes
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Shape : CommentsFllowBase
    {
        #region 字段
        /// <summary>
        /// Filled once, on first lookup, by InitPacketTypes; maps each ShapeType to the subclass
        /// that reports it as its Name.
        /// </summary>
        private static readonly Dictionary<ShapeType, Type> allShapeTypes = new Dictionary<ShapeType, Type>();

        private static readonly Type _typeofThis = typeof(Atom);
        //宽度
        private double width = -1;

        //高度
        private double height = -1;
        private Rect mouseDownRect = Rect.Empty;
        private readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// 选中状态
        /// </summary>
        private bool select;
        private AtomAttribute parentAtomAttr;
        /// <summary>
        /// 图画基属性
        /// </summary>
        private AtomAttribute atomAttr = new AtomAttribute();

        /// <summary>
        /// 图元加锁状态
        /// </summary>
        private bool locked = false;

        /// <summary>
        /// 是否需要更新，避免轮训中进行更新
        /// </summary>
        private bool dirty = true;
        private bool resizable = true;
        private Geometry geometry;
        private PageParameter pagePara;
        private Point location;
        private RectangleGeometry outline;

        #endregion

        /// <summary>
        /// 外框
        /// </summary>
        public override RectangleGeometry OutLine
        {
            get
            {
                // One RectangleGeometry is reused and refreshed from Bound and Rotate on every
                // read, so a caller holding it sees it change on the next read of OutLine.
                if (outline == null)
                {
                    outline = new RectangleGeometry();
                }
                outline.Rect = Bound;
                Point center = Bound.Center();
                RotateTransform rt = new RotateTransform(this.Rotate, center.X, center.Y);
                outline.Transform = rt;

                return outline;
            }
        }

        /// <summary>
        /// 类型
        /// </summary>
        public virtual ShapeType Name
        {
            get
            {
                return ShapeType.none;
            }
        }

        /// <summary>
        /// 画笔基属性
        /// </summary>
        [JsonProperty("style")]
        public virtual AtomAttribute AtomAttr
        {
            get
            {
                // A style set to null is replaced by AtomAttribute.DefaultDrawingAttribute on the
                // next read.
                if (atomAttr == null)
                {
                    atomAttr = AtomAttribute.DefaultDrawingAttribute;
                }

                return atomAttr;
            }
            set
            {
                atomAttr = value;
            }
        }

        /// <summary>
        /// 画笔基属性
        /// </summary>
        public AtomAttribute ParentDrawingAttr
        {
            get
            {
                return parentAtomAttr;
            }
            set
            {
                parentAtomAttr = value;
            }
        }

        /// <summary>
        /// 图元加锁状态
        /// </summary>
        public bool Locked
        {
            get
            {
                return locked;
            }
            set
            {
                locked = value;
            }
        }

        /// <summary>
        /// 用于决定图元是否支持黑板大小
        /// </summary>
        public virtual bool Resizable
        {
            get
            {
                return resizable;
            }
            set
            {
                resizable = value;
            }
        }

        /// <summary>
        /// 是否全局不受缩放影响 比画笔大小不受缩放影响
        /// </summary>
        public virtual bool KeepScale
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 旋转
        /// </summary>
        public virtual bool CanRotate
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// 点转换，多边形类型需要处理此类型
        /// </summary>
        public virtual bool CanTransPoint
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 鼠标右键
        /// </summary>
        public virtual MenuType MenuType
        {
            get
            {
                return MenuType.CanNone;
            }
        }

        /// <summary>
        /// //保存对象是否有数据变化， 在Translate之后需要Dirty = true。
        /// 如果不Dirty 则在CreateDrawingVisualText 中直接使用 Atom.DrawingContent
        /// </summary>
        public bool Dirty
        {
            get
            {
                return dirty;
            }

            set
            {
                dirty = value;
            }
        }

        /// <summary>
        /// 获取或设置几何体
        /// </summary>
        public Geometry Geometry
        {
            get
            {
                // A cleared geometry first marks the shape dirty, because subclasses such as Image
                // rebuild only while dirty; as a side effect the next OnRender redraws. The base
                // UpdateGeometry does nothing, so a plain Shape keeps a null geometry.
                if (this.geometry == null)
                {
                    this.Dirty = true;
                    this.UpdateGeometry();
                }

                return this.geometry;
            }

            set
            {
                this.geometry = value;
            }
        }

        public string PageFilePath
        {
            get
            {
                return PagePara.FilePath;
            }
        }

        public Transform PageTransform
        {
            get
            {
                return PagePara.Transform;
            }
        }


        /// <summary>
        /// 获取或设置图元选中状态
        /// </summary>
        public virtual bool IsSelected
        {
            get
            {
                return select;
            }
            set
            {
                // Only a real change marks the shape dirty, so setting the same state causes no
                // redraw.
                if (select != value)
                {
                    select = value;
                    Dirty = true;
                }
            }
        }

        /// <summary>
        /// 获取图元中心
        /// </summary>
        public Point Center
        {
            get
            {
                // Computed from Bound, so it follows the geometry rather than Location.
                return Bound.TopLeft + new Vector(Bound.Width / 2, Bound.Height / 2);
            }
        }

        /// <summary>
        /// 获取或设置定位矩形
        /// </summary>
        public virtual Rect Bound
        {
            get
            {
                if (Application.Current == null)
                {
                    return Rect.Empty;
                }

                // Off the UI thread, the property is read again on the dispatcher thread through a
                // blocking Invoke and that result returned; the second Application.Current check
                // covers shutdown in between.
                if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
                {
                    Rect tempBounds = Rect.Empty;
                    if (Application.Current == null)
                    {
                        return Rect.Empty;
                    }

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        tempBounds = this.Bound;
                    }));
                    return tempBounds;
                }

                // Bounds come from the geometry, built on demand by the Geometry getter; no
                // geometry gives Rect.Empty.
                if (Geometry != null)
                {
                    return Geometry.Bounds;
                }
                else
                    return Rect.Empty;
            }
        }

        /// <summary>
        /// 获取或设置操作宽度
        /// </summary>
        public virtual double Width
        {
            get
            {
                return width;
            }
            set
            {
                // Unlike Location, Width and Height do not clear the geometry, so a new size shows
                // in Bound only after the geometry is rebuilt some other way.
                if (width != value)
                {
                    width = value;
                }
            }
        }

        /// <summary>
        /// 获取或设置操作高度
        /// </summary>
        public virtual double Height
        {
            get
            {
                return height;
            }
            set
            {
                if (height != value)
                {
                    height = value;
                }
            }
        }

        /// <summary>
        /// 获取或设置操作起始点坐标
        /// </summary>
        public virtual Point Location
        {
            get
            {
                return location;
            }
            set
            {
                if (location != value)
                {
                    location = value;
                    // Dropping the geometry makes the Geometry getter rebuild it from the new
                    // location on the next read.
                    geometry = null;
                }
            }
        }


        /// <summary>
        /// 获取缩放矩阵
        /// </summary>
        public virtual Matrix ScaleMatrix
        {
            get
            {
                // With an identity matrix but a nonzero angle, a rotation about the bounds'
                // center, or the origin when bounds are empty, is built and stored for later
                // reads: Rotate 90 with Bound (0, 0, 100, 50) rotates about (50, 25). Once stored,
                // it is not rebuilt when Rotate changes.
                if (AtomAttr.ShapeTransform.Matrix.IsIdentity && Rotate != 0)
                {
                    Matrix m = Matrix.Identity;
                    var g = Bound;
                    if (!Bound.IsEmpty)
                    {
                        var pnt = Bound.Center();
                        m.RotateAt(Rotate, pnt.X, pnt.Y);
                    }
                    else
                    {
                        m.Rotate(Rotate);
                    }
                    AtomAttr.ShapeTransform.Matrix = m;
                }

                return AtomAttr.ShapeTransform.Matrix;
            }

            set
            {
                AtomAttr.ShapeTransform.Matrix = value;
            }
        }

        public double Rotate
        {
            get
            {
                return this.AtomAttr.ShapeTransform.Rotate;
            }
            set
            {
                // The angle is reduced modulo 360 keeping its sign and rounded to five decimals:
                // 370 gives 10, -30 stays -30, 359.999999 rounds to 360. AngleChange gets the same
                // value.
                double d = Math.Round(value % 360, 5);
                this.AngleChange = d;
                AtomAttr.ShapeTransform.Rotate = d;
            }
        }

        /// <summary>
        /// 图元角度是否已经变换
        /// </summary>
        [JsonIgnore]
        public double AngleChange { get; set; }

        /// <summary>
        /// 线宽
        /// </summary>
        [JsonProperty("linethickness")]
        public double LineSize
        {
            get
            {
                // Images always report -1 and write -1 into their style, so serializing or cloning
                // an image resets its line width.
                if (this.Name == ShapeType.image)
                {
                    AtomAttr.Line.Width = -1;
                    return -1;
                }
                return AtomAttr.Line.Width;
            }
            set
            {
                this.AtomAttr.Line.Width = value;
            }
        }
        /// <summary>
        /// 颜色
        /// </summary>
        [JsonProperty("linecolor")]
        public System.Windows.Media.Color LineColor
        {
            get
            {
                return this.AtomAttr.Line.Stroke;
            }
            set
            {
                this.AtomAttr.Line.Stroke = value;
            }
        }


        /// <summary>
        /// 在页面中的坐标信息
        /// </summary>
        public virtual PageParameter PagePara
        {
            get
            {
                if (this.pagePara == null)
                {
                    this.pagePara = new PageParameter();
                }

                return this.pagePara;
            }
            set { this.pagePara = value; }
        }

        #region 静态构造函数、静态构造函数--页面类型图元生成方法

        /// <summary>
        /// 尝试 类名-类字典
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Shape TryParse(ShapeType name)
        {
            // GetType falls back to typeof(Shape), so an unregistered name yields a plain Shape.
            Type type = GetType(name);
            if (type != null)
            {
                return (Shape)Activator.CreateInstance(type);
            }
            return null;

        }

        /// <summary>
        /// 字典
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Type GetType(ShapeType name)
        {
            if (allShapeTypes.Count < 1)
            {
                InitPacketTypes();
            }
            if (allShapeTypes.ContainsKey(name))
            {
                return allShapeTypes[name];
            }
            return typeof(Shape);
        }

        /// <summary>
        /// 初始化内嵌图元
        /// </summary>
        private static void InitPacketTypes()
        {
            if (allShapeTypes.Count == 0)
            {
                // Checked again under the lock so that concurrent first lookups scan the assembly
                // only once.
                lock (allShapeTypes)
                {
                    if (allShapeTypes.Count == 0)
                    {
                        var pType = typeof(Shape);
                        var assembly = Assembly.GetAssembly(pType);
                        foreach (var type in assembly.GetTypes())
                        {
                            // Every concrete class in Shape's assembly deriving from Shape, Shape
                            // itself included, and lacking AtomIgnoreAttribute is instantiated to
                            // read its Name, so each needs a public parameterless constructor, and
                            // creating them also runs their static constructors. Types reporting
                            // ShapeType.none, such as Shape, are left out, and a later type with
                            // the same Name replaces an earlier one.
                            if (type.IsClass && !type.IsAbstract && pType.IsAssignableFrom(type)
                                        && !System.Attribute.IsDefined(type, typeof(AtomIgnoreAttribute), false))
                            {
                                var C = (Shape)Activator.CreateInstance(type);
                                if (C.Name != ShapeType.none)
                                {
                                    allShapeTypes[C.Name] = type;
                                }

                            }
                        }
                    }
                }
            }
        }

        #endregion 静态构造函数、静态构造函数--页面类型图元生成方法


        /// <summary>
        /// 命中图元测试
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public virtual int HitShape(Point point)
        {
            // Matrix is a struct, so appending the page matrix changes only this copy. The point
            // is mapped back through the shape matrix and then the page matrix to compare with the
            // untransformed Bound: 11 means inside, -1 outside, the same 11 that MoveTo(Rect, int)
            // checks.
            Matrix mt = this.ScaleMatrix;
            if (!this.PagePara.Matrix.IsIdentity)
            {
                mt.Append(this.PagePara.Matrix);
            }
            point = MatrixUtil.Invert(mt).Transform(point);
            if (Bound.Contains(point))
                return 11;
            return -1;
        }

        /// <summary>
        /// 复制图元
        /// </summary>
        /// <returns></returns>
        public virtual Shape Clone()
        {
            // TryParse picks the subclass from Name, so a clone has the same concrete type; the
            // style is cloned, while PagePara is the same object as the original's.
            Shape newShape = Shape.TryParse(this.Name);
            newShape.UnionAtoms = this.UnionAtoms;
            newShape.IsDisposing = this.IsDisposing;
            newShape.EditType = this.EditType;
            newShape.Owner = this.Owner;
            newShape.AtomAttr = this.AtomAttr.Clone();
            newShape.Height = this.Height;
            newShape.Width = this.Width;
            // Rotate goes through its setter, which also sets the clone's AngleChange.
            newShape.Rotate = this.Rotate;
            newShape.Location = this.Location;
            newShape.LineColor = this.LineColor;
            newShape.LineSize = this.LineSize;
            newShape.PagePara = this.PagePara;
            return newShape;
        }


        /// <summary>
        /// 根据最新鼠标点击点创建新的矩形框
        /// 对于线属性要实时显示画笔大小，问题： 1-改变文本图形大小；2-改变周边图形占比
        /// </summary>
        public virtual void MoveTo(Rect newRect, int index = 0)
        {
            // The offset is taken before Location is replaced; ratio compares the new width with
            // the stored Width, so 100 becoming 150 gives 1.5.
            var deltaPos = newRect.Location - this.Location;
            var oldLocation = this.Location;
            var center = this.Location;

            var ratio = newRect.Size.Width / this.Width;
            this.Location = newRect.Location;

            // Both flags are true when the new size differs from the current bounds by more than
            // 0.1; only then, and only for a non-zero rectangle, are Width and Height taken,
            // rounded to three decimals, otherwise ratio goes back to 1.
            bool isWidthSame = Math.Abs(newRect.Size.Width - this.Bound.Size.Width) > 0.1;
            bool isHeightSame = Math.Abs(newRect.Size.Height - this.Bound.Size.Height) > 0.1;

            if ((isWidthSame || isHeightSame) && newRect.Height != 0 && newRect.Width != 0)
            {
                Width = Math.Round(newRect.Width, 3);
                Height = Math.Round(newRect.Height, 3);
            }
            else
            {
                ratio = 1;
            }

            // For any index but 11, both the old location and the center passed to Translate
            // become the new rectangle's center; for 11 the old location is kept.
            if (index != 11)
            {
                center = newRect.Center();
                oldLocation = newRect.Center();
            }
            else
            {
                center = newRect.Center();
            }
            this.Translate(deltaPos, ratio, oldLocation, center, index, this.Rotate);
        }

        public virtual void MoveTo(Rect newRect, Matrix matrix, int index = 0)
        {
            // Only location and size are applied, the size only when it differs from the current
            // bounds, rounded to three decimals.
            this.Location = newRect.Location;
            var sizeChanged = newRect.Size;
            if (!sizeChanged.Equals(this.Bound.Size))
            {
                Width = Math.Round(newRect.Width, 3);
                Height = Math.Round(newRect.Height, 3);
            }
        }

        public virtual void MoveTo(Point newPnt)
        {
        }


        /// <summary>
        /// 绘制图元
        /// </summary> 
        public virtual void OnRender(DrawingContext drawingContext)
        {
            if (!dirty)
            {
                return;
            }
            // Odd widths get a half-pixel guideline set; Convert.ToInt32 rounds half to even, so 3
            // and 2.6 count as odd, 2.5 rounds to 2 and does not, and -1 gives -1 % 2 = -1 and
            // none.
            if (Convert.ToInt32(AtomAttr.Line.Width) % 2 == 1)
            { //奇数
                drawingContext.PushGuidelineSet(new GuidelineSet(new double[] { -0.5, 0.5 }, new double[] { 0.5, -0.5 }));
            }

            // The style is cloned so a parent's overriding attributes never change this shape's
            // stored style.
            AtomAttribute drawingAttr = this.AtomAttr.Clone();
            if (this.ParentDrawingAttr != null)
            {
                drawingAttr = AtomAttribute.OverrideAttribute(parentAtomAttr, drawingAttr);
            }
            Pen pen = drawingAttr.GetPen();
            Brush brush = drawingAttr.GetBrush(this.PageFilePath);
            Transform rotateTransform = drawingAttr.GetTransform();

            drawingContext.PushTransform(PageTransform);
            drawingContext.PushTransform(rotateTransform);
            drawingContext.DrawGeometry(brush, pen, Geometry);

            // Called inside both transforms, so subclasses draw their handles in shape
            // coordinates.
            DrawOperaPoint(drawingContext);

            drawingContext.Pop();
            drawingContext.Pop();
            // Dirty is cleared only after a complete draw, so an exception leaves the shape marked
            // for redraw.
            dirty = false;
        }

        /// <summary>
        /// 更新几何形状
        /// </summary>
        /// <returns></returns>
        public virtual void UpdateGeometry()
        {
        }

        /// <summary>
        /// 刷新面板显示
        /// </summary>
        public virtual void RefleshOpera()
        {

        }

        /// <summary>
        /// 判断图元相等
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public virtual bool ShapeEquals(Object obj)
        {
            // Equality compares JSON text, so only opted-in properties count; a null obj compares
            // an empty string with this shape's JSON.
            return string.Equals(obj?.ToString() ?? "", this?.ToString() ?? "");
        }

        public override string ToString()
        {
            // Only JsonProperty members are written because of the opt-in setting, and their
            // getters run: for an Image this fixes BakFile, may compute FileMd5 and forces
            // LineSize to -1.
            return JsonConvert.SerializeObject(this);
        }



        /// <summary>
        /// 绘制可操作的点
        /// </summary>
        /// <param name="drawingContext"></param>
        protected virtual void DrawOperaPoint(DrawingContext drawingContext)
        {

        }

        /// <summary>
        /// 创建自动化对等体
        /// </summary>
        /// <returns></returns>
        public virtual AutomationPeer OnCreateAutomationPeer(Atom atom)
        {
            return new AtomPeer(atom);
        }

        /// <summary>
        /// 释放数据
        /// </summary>
        public virtual void Dispose()
        {
            // Image calls this before saving its file on a pool thread; LineShape raises
            // DisposedEvent first.
            RemoveAllUnionAtom();
        }
    }
}
