/*
 * A slide page model that Newtonsoft serializes on an opt-in basis: the id, size, version,
 * background, shapes and extra properties. It owns an AtomCollection of shapes and shows them
 * inside a WPF Panel. Assigning Parent detaches the page from the old panel, recomputes the view
 * scale, adds each atom as a child, hooks resizing and forces a full redraw. Shapes drawn for the
 * first time are converted from screen into page coordinates through the inverse of the PagePara
 * transform, so they are stored independent of the current zoom. The page also loads thumbnails
 * with a placeholder fallback, hit-tests shapes from the top down, clones itself and tracks the
 * outer bounds of all shapes.
 */
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Plugin;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Ink;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using log4net;
using Com.Zenvelin.MateFiles.Texts;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Com.Zenvelin.Constant;

namespace Com.Zenvelin.MateFiles.Pages
{
    [JsonObject(MemberSerialization.OptIn)]
    public class SlidePage:NotifyProperty ,IDisposable
    {
        /// <summary>
        /// Sentinel page recognised only by its Id of "-1", so any page given that id also reports
        /// IsEmpty.
        /// </summary>
        public static SlidePage Empty = new SlidePage
        {
            Id = "-1"
        };
        public bool IsEmpty
        {
            get
            {
                return Id == "-1";
            }
        }

        /// <summary>
        /// Outer edges of all shapes on the page, recomputed by UpdateMostBound and copied by both
        /// clone methods.
        /// </summary>
        public double AtomMostTop { get; set; }
        public double AtomMostLeft { get; set; }
        public double AtomMostRight { get; set; }
        public double AtomMostBottom { get; set; }

        #region Properties
       
        private string snapThumbsFilePath;
        public string SnapThumbsFilePath
        {
            get
            {
                return snapThumbsFilePath;
                
            }
            set
            {
                // Changing the path drops the cached bitmap, so the next SnapThumbsLocal read
                // loads the new file.
                if (snapThumbsFilePath != value)
                {
                    snapThumbsFilePath = value;
                    SnapThumbsLocal = null;
                    SetPropretyChanged(this, "SnapThumbsLocal");
                }
            }
        }

        private static BitmapImage defaultImage = null;

        public static BitmapImage DefaultImage
        {
            get
            {
                return defaultImage;
            }
            set
            {
                defaultImage = value;
            }
        }
        /// <summary>
        /// The player side gets the gray placeholder and the teacher side gets the empty one; if
        /// loading fails, DefaultImage stays null.
        /// </summary>
        static SlidePage()
        {
            #region 初始化默认图片表达
            try
            {
                //播放端默认灰色，教师端默认空图

                if (Constants.IsPPT)
                {
                    DefaultImage = new BitmapImage(new Uri("pack://application:,,,/Com.Zenvelin.WhiteBoard;component/Images/graythumbs.png"));
                }
                else
                {
                    DefaultImage = new BitmapImage(new Uri("pack://application:,,,/Com.Zenvelin.WhiteBoard;component/Images/defaultThumbs.png"));
                }
            }
            catch
            {

            }
            #endregion
        }

        private System.Windows.Media.Imaging.BitmapImage snapThumbsImage;
        public BitmapImage SnapThumbsLocal
        {
            get
            {
                // A missing file returns the placeholder without caching anything, so the check
                // runs again on each read until the thumbnail exists; a log entry is written only
                // when a path has been set.
                if (SnapThumbsFilePath == null||!File.Exists(SnapThumbsFilePath))//避免文件未下载PPT缩略图未生成
                {
                    if (snapThumbsFilePath!=null)
                    {
						Log.Info(string.Format("SnapThumbsFilePath: {0} IS Not Exists", SnapThumbsFilePath));
                    }
                  
                    return DefaultImage;
                }
                if (snapThumbsImage == null)
                {
                    try
                    {
                        snapThumbsImage = new BitmapImage();
                        snapThumbsImage.BeginInit();
                        // OnLoad reads the whole file during EndInit so the file is not kept open,
                        // and Freeze lets the bitmap be used from other threads.
                        snapThumbsImage.CacheOption = BitmapCacheOption.OnLoad;
                        snapThumbsImage.UriSource = new Uri(SnapThumbsFilePath);
                        snapThumbsImage.EndInit();
                        snapThumbsImage.Freeze();
                        snapThumbsImage.WriteToConsoleLine();
                    }
                    catch (Exception)
                    {
                        // A load failure returns null rather than the placeholder, and the load is
                        // tried again on the next read.
                        snapThumbsImage = null;
                    }
                }
                return snapThumbsImage;
            }
            set
            {  snapThumbsImage = value;
                SetPropretyChanged(this, "SnapThumbsLocal");
            }
        }
        /// <summary>
        /// PPT左侧缩略图列的高亮变量
        /// </summary>
        private bool isSelected = false;

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }

            set
            {
                isSelected = value;
                SetPropretyChanged(this, "IsSelected");
            }
        }

        public bool IsScreen
        {
            get
            {
                return GlobalConfig.IsScreen == true;
            }
        }

        public string IsDownThumbsVersion { get; set; }

        [JsonProperty("pageid")]
        public string Id { get; set; }


        private ExtProp ext = new ExtProp();

        [JsonProperty("extProp")]
        public ExtProp Ext
        {
            get { return ext; }
            set { ext = value; }
        }

        /// <summary>
        /// Width and Height are stored in PagePara, which every atom added to this page also
        /// references.
        /// </summary>
        [JsonProperty("height")]
        public double Height
        {
            get
            {
                return PagePara.Height;
            }
            set
            {
                PagePara.Height=value;
            }
        }

        [JsonProperty("width")]
        public double Width
        {
            get
            {
                return PagePara.Width;
            }
            set
            {
                PagePara.Width = value;
            }
        }

        /// <summary>
        /// Private fields marked with JsonProperty are still serialized because the class uses
        /// opt-in serialization.
        /// </summary>
        [JsonProperty("pageVer")]
        private int pageVer;

        public int PageVer
        {
            get { return pageVer; }
            set { pageVer = value; }
        }

        [JsonProperty("bgType")]
        private string bgType = null;

        public string BgType
        {
            get { return bgType; }
            set { bgType = value; }
        }

        [JsonProperty("bgImg")]
        private string bgImg = null;

        public string BgImg
        {
            get { return bgImg; }
            set { bgImg = value; }
        }

        /// <summary>
        /// Serialized under the key "bgBrush" although it holds a Color.
        /// </summary>
        [JsonProperty("bgBrush")]
        private System.Windows.Media.Color bgColor;

        public System.Windows.Media.Color BgColor
        {
            get { return bgColor; }
            set { bgColor = value; }
        }

        [JsonProperty("shapes")]
        private readonly AtomCollection atoms = new AtomCollection();

        public AtomCollection Atoms
        {
            get { return atoms; }
        }

        internal System.Windows.Media.Brush Background
        {
            get
            {
                // A background image takes priority over the color, and a transparent color gives
                // null; each read creates a new brush.
                if (!string.IsNullOrEmpty(BgImg))
                {
                    return new ImageBrush(ImageUtil.GetSource(BgImg));
                }
                if (bgColor == System.Windows.Media.Colors.Transparent)
                {
                    return null;
                }

                return new SolidColorBrush(BgColor);
            }
        }

        private System.Windows.Controls.Panel parent = null;

        public System.Windows.Controls.Panel Parent
        {
            get { return parent; }
            // Order matters: the page is detached from the old panel first, then scaling is
            // computed from the new panel's actual size before the atoms are added and a full
            // redraw is forced.
            set
            {
                if (parent != null)
                {
                    Clear(parent);
                }
                parent = value;
                if (parent != null)
                {
                    UpdatePage();
                    LoadToPanel(parent);
                    Render(true);
                }
            }
        }

        /// <summary>
        /// Stays empty until UpdatePage first fills it with the panel's size.
        /// </summary>
        private System.Windows.Rect viewBox = System.Windows.Rect.Empty;

        public System.Windows.Rect ViewBox
        {
            get { return viewBox; }
            set { viewBox = value; }
        }

        private PageParameter pagePara = null;

        public PageParameter PagePara
        {
            get
            {
                // Created on first use, so Width and Height can be set before any PagePara is
                // assigned.
                if (pagePara == null)
                {
                    pagePara = new PageParameter();
                }
                return pagePara;
            }
            set { pagePara = value; }
        }
        /// <summary>
        /// 获取形状数量
        /// </summary>

        public int ShapeCount
        {
            get
            {
                return Atoms.Count;
            }
        }

        /// <summary>
        /// 获取指定索引的形状对象
        /// </summary>
        /// <param name="index">索引</param>
        /// <returns>索引对象</returns>
        public IAtom this[int index]
        {
            get
            {
                // Out-of-range indexes return null instead of throwing.
                if (index >= ShapeCount || index < 0)
                {
                    return null;
                }
                return Atoms[index];
            }
        }

        public bool ShapesUpdated { get; set; }

        #endregion

        private int no = 1;
        public int NO
        {
            get
            {
                return no;
            }
            set
            {
                // Notifies only on a real change of the page number.
                if (no != value)
                {
                    no = value;
                    SetPropretyChanged(this, "NO");
                }
            }
        }
        #region methods

        readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 构造函数
        /// </summary>
        public SlidePage()
        {
            // Each new page gets a 32-character hexadecimal GUID id and a light gray background.
            Id = System.Guid.NewGuid().ToString("N");
            BgColor = (Color)ColorConverter.ConvertFromString("#FFF6F6F6");
        }

        /// <summary>
        /// 重绘形状
        /// </summary>
        public void Render(bool flag = false)
        {
            // Passing true marks every atom dirty and redraws all of them; otherwise only atoms
            // already marked dirty are invalidated.
            for (int i = 0; i < Atoms.Count; i++)
            {
                var v = Atoms[i];
                v.Dirty = v.Dirty || flag;
                if (v.Dirty)
                {
                    v.InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// 被 shapeType 命中的形状
        /// </summary>
        public IAtom Hit(Point point, ShapeType shapeType = ShapeType.none)
        {
            //从最上面开始遍历
            for (int i = ShapeCount - 1; i > -1; i--)
            {
                var atom = this[i];
                if (shapeType == ShapeType.none || atom.Shape.Name == shapeType)
                {
                    // HitShape returns -1 for a miss and any other value for a hit.
                    if (atom.HitShape(point) > -1)
                    {
                        return atom;
                    }
                }
            }
            return null;
        }

        public void Dispose()
        {
            // Iterates over a snapshot so the collection can change while atoms are disposed.
            foreach (IAtom atom in Atoms.ToArray())
            {
                atom.Dispose();
            }
            this.Atoms.Clear();
            //缩略图资源释放，置空
            SnapThumbsFilePath = "";
            this.SnapThumbsLocal = null;
        }

        /// <summary>
        /// 克隆页
        /// </summary>
        public SlidePage Clone()
        {
            // The clone gets a new id and the default background; BgImg, BgColor, Ext and ViewBox
            // are not copied. Each atom is re-added through AddShape, so the cloned atoms point at
            // the clone's PagePara.
            SlidePage page = new SlidePage
            {
                PagePara = this.PagePara.Clone(),
                AtomMostBottom = this.AtomMostBottom,
                AtomMostLeft = this.AtomMostLeft,
                AtomMostRight = this.AtomMostRight,
                AtomMostTop = this.AtomMostTop
            };
            foreach (IAtom atom in this.Atoms.ToArray())
            {
                page.AddShape(atom.Clone() as IAtom);
            }
            return page;
        }
        
        /// <summary>
        /// 克隆页(为生成PPT缩略图使用,主要是为了解决在克隆的过程中文字图层会在文字出场后发生白屏问题)
        /// </summary>
        public SlidePage CloneUsedByCreatThumb()
        {
            SlidePage page = new SlidePage
            {
                PagePara = this.PagePara.Clone(),
                AtomMostBottom = this.AtomMostBottom,
                AtomMostLeft = this.AtomMostLeft,
                AtomMostRight = this.AtomMostRight,
                AtomMostTop = this.AtomMostTop
            };
            foreach (IAtom atom in this.Atoms.ToArray())
            {
                var clone = atom.Clone();
                // Null clones are skipped, and a cloned line takes the original's Geometry, per
                // the comment below.
                if (clone != null) {
                    //直线在克隆时会导致参考点错误，需要重新设置直线Geometry值
                    if (clone is IAtom && (clone as IAtom).Shape is LineShape)
                    {
                        (clone as IAtom).Shape.Geometry = atom.Shape.Geometry;
                    }

                    page.AddShape((IAtom)clone);
                }
            }
            return page;
        }

        /// <summary>
        /// 清空所有atom
        /// </summary>
        private void Clear(System.Windows.Controls.Panel canvas)
        {
            // Only this page's atoms are removed from the panel. Unsubscribing with a new delegate
            // instance still works because delegates compare by target and method.
            foreach (IAtom atom in Atoms.ToArray())
            {
                canvas.Children.Remove(atom as UIElement);
            }
            canvas.SizeChanged -= new SizeChangedEventHandler(Canvas_SizeChanged);
        }

        /// <summary>
        /// 页加入到Panel,该面板作为放形状的容器
        /// </summary>
        private void LoadToPanel(System.Windows.Controls.Panel canvas)
        {
            // A zero size means the size is still unset, and the panel's current size is adopted.
            if (Height == 0)
            {
                Height = canvas.ActualHeight;
            }
            if (Width == 0)
            {
                Width = canvas.ActualWidth;
            }

            Brush brush = null;
            if (Background != null)
            {
                brush = Background;
            }
            else
            {
                // A nearly invisible white brush is used instead of null because WPF does not
                // hit-test a panel with a null background, so pen and mouse input would pass
                // through.
                brush = new SolidColorBrush(Colors.White) { Opacity = 0.01 };
            }
            canvas.Background = brush;
            // The surrounding Grid gets the same brush so the area around the canvas matches the
            // page.
            if (canvas.Parent != null)
            {
                (canvas.Parent as Grid).Background = brush;
            }

            foreach (IAtom atom in Atoms.ToArray())
            {
                canvas.Children.Add(atom as UIElement);
            }
            canvas.SizeChanged += new SizeChangedEventHandler(Canvas_SizeChanged);
        }

        /// <summary>
        /// 更新页背景计算
        /// </summary>
        private void UpdatePage()
        {
            // Worked example: BaseFileSize 1920x1080 with a 960x540 panel and an empty ViewBox
            // sets ViewBox to 960x540, realRate to 0.5 and scaleX and scaleY to 2, giving a scale
            // of 1. A zero ViewBox side leaves that axis at 1.
            if (ViewBox.IsEmpty)
            {
                ViewBox = new System.Windows.Rect(new System.Windows.Size(this.parent.ActualWidth, this.parent.ActualHeight));
            }
            double realRate = parent.ActualHeight / SlidePages.BaseFileSize.Height;
            Matrix matrix = Matrix.Identity;
            double scaleX = 1;
            double scaleY = 1;
            if (ViewBox.Width > 0)
            {
                scaleX = SlidePages.BaseFileSize.Width / ViewBox.Width;
            }
            if (ViewBox.Height > 0)
            {
                scaleY = SlidePages.BaseFileSize.Height / ViewBox.Height;
            }
            var scale = Math.Min(scaleX, scaleY) * realRate;
            matrix.Scale(scale, scale);
        }

        /// <summary>
        /// Panel大小发生改变
        /// </summary>
        private void Canvas_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // A resize recomputes the scaling and forces every atom to redraw.
            UpdatePage();
            Render(true);
        }

        /// <summary>
        /// 从页删除形状
        /// </summary>
        internal void Clear()
        {
            this.Atoms.Clear();
        }
        /// <summary>
        /// 从页查找Shape
        /// </summary>
        internal IAtom Find(Predicate<IAtom> match)
        {
            return this.Atoms.Find(match);
        }
        /// <summary>
        /// 从页查找多个Shape
        /// </summary>
        internal AtomCollection Finds(Predicate<IAtom> match)
        {
            return this.Atoms.FindAll(match);
        }
        /// <summary>
        /// 转换为页上的坐标
        /// </summary>
        public Point ToSlidePage(Point point)
        {
            // With a matrix that scales by 2, the screen point (100, 50) becomes (50, 25) on the
            // page.
            return PagePara.MatrixInvert.Transform(point);
        }

        public int IndexOf(IAtom atom)
        {
            return this.Atoms.IndexOf(atom);
        }

        /// <summary>
        /// 添加形状到页
        /// </summary>
        public void AddShape(IAtom atom)
        {
            // Null atoms are ignored.
            if (atom == null)
            {
                return;
            }
            // Only freshly drawn atoms are in screen coordinates; atoms that are cloned or loaded
            // are assumed to be in page units already.
            if (atom.IsFirstDraw)
            {
                if (atom.AtomAttr.Line.Width > 0)
                {
                    // Under a scale of 2, a stroke width of 4 is stored as 2, and the inverse
                    // matrix's M11 (0.5) is kept with it.
                    Size size = new Size(atom.AtomAttr.Line.Width, atom.AtomAttr.Line.Width);
                    Rect rect = new Rect(size);
                    rect = PagePara.Transform.Inverse.TransformBounds(rect);
                    atom.AtomAttr.Line.Width = rect.Width;
                    atom.AtomAttr.Line.MatrixM11Value = ((MatrixTransform)(PagePara.Transform.Inverse)).Value.M11;
                }

                if (atom.Shape is LineShape)
                {
                    LineShape line = atom.Shape as LineShape;
                    if (line.StylusPoints != null)
                    {
                        for (int i = 0; i < line.StylusPoints.Count; i++)
                        {
                            // Each stylus point is mapped into page space and keeps its pressure;
                            // assigning the collection to itself afterwards runs the setter so the
                            // endpoints are refreshed.
                            Point p = PagePara.MatrixInvert.Transform(line.StylusPoints[i].ToPoint());
                            line.StylusPoints[i] = new StylusPoint(p.X, p.Y, line.StylusPoints[i].PressureFactor);
                        }
                        line.StylusPoints = line.StylusPoints;   //通知更换直线两端点
                    }
                    else if (atom.Shape is GeometryShape)
                    {
                        return;
                    }
                }
                else if (!(atom.Shape is Text))
                {
                    // Other non-text shapes have their location mapped and their size replaced by
                    // the transformed bounds; text keeps its coordinates.
                    Rect rect = new Rect(atom.Location, new Size(atom.Width, atom.Height));
                    rect = PagePara.Transform.Inverse.TransformBounds(rect);
                    atom.Location = PagePara.MatrixInvert.Transform(atom.Location);
                    atom.Width = rect.Width;
                    atom.Height = rect.Height;
                    Vector vector = new Vector((rect.Width - atom.Width) / 2, (rect.Height - atom.Height) / 2);
                    atom.Location += vector;
                }
            }

            // The atom shares this page's PagePara, so later matrix changes affect it directly.
            atom.PagePara = PagePara;
            ShapesUpdated = true;
            Atoms.Add(atom, -1);
            atom.Dirty = true;
        }
        /// <summary>
        /// 从页删除形状
        /// </summary>
        public void RemoveShape(IAtom atom)
        {
            // The atom is removed and disposed, its linked comment atoms are removed when the atom
            // or its shape implements ICommentsFollow, and then the page bounds are recomputed.
            ShapesUpdated = true;
            Atoms.Remove(atom);
            atom.Dispose();

            if (atom is ICommentsFollow)
            {
                (atom as ICommentsFollow).RemoveAllUnionAtom();
            }

            ICommentsFollow geom = atom.Shape as ICommentsFollow;
            if (geom != null)
                geom.RemoveAllUnionAtom();
            
            UpdateMostBound();
        }

        public void UpdateMostBound()
        {
            // Zero means unset for Left and Top, so the first edge seen replaces it. The flags
            // remember a real zero edge: with Left values 0 and then 10, Left ends at 10 before
            // the check below resets it to 0.
            AtomMostBottom = 0;
            AtomMostLeft = 0;
            AtomMostRight = 0;
            AtomMostTop = 0;

            bool isMostTop = false;
            bool isMostLeft = false;
            foreach (var atom in Atoms.ToArray())
            {
                Rect rect = atom.Bound;
                // Atoms with NaN bounds are logged and left out of the extents.
                if (double.IsNaN(rect.Left) || double.IsNaN(rect.Right) || double.IsNaN(rect.Top) || double.IsNaN(rect.Bottom))
                {
                    log.Error(string.Format("atom.Bound Had NaN Error and atom is {0}", atom));
                    continue;
                }
                // A non-identity ScaleMatrix is applied to the bounds first, so a scaled atom
                // counts with its displayed size.
                if (atom.ScaleMatrix != Matrix.Identity)
                {
                    MatrixTransform tf = new MatrixTransform(atom.ScaleMatrix);
                    Rect scaleRect = tf.TransformBounds(rect);
                    AtomMostBottom = scaleRect.Bottom > AtomMostBottom ? scaleRect.Bottom : AtomMostBottom;
                    AtomMostLeft = scaleRect.Left < AtomMostLeft || AtomMostLeft == 0 ? scaleRect.Left : AtomMostLeft;
                    AtomMostRight = scaleRect.Right > AtomMostRight ? scaleRect.Right : AtomMostRight;
                    AtomMostTop = scaleRect.Top < AtomMostTop || AtomMostTop == 0 ? scaleRect.Top : AtomMostTop;

                    if (isMostTop == false && scaleRect.Top == 0)
                        isMostTop = true;
                    if (isMostLeft == false && scaleRect.Left == 0)
                        isMostLeft = true;
                }
                else
                {
                    
                    // Right and Bottom start at 0, so when every atom lies at negative coordinates
                    // they stay 0.
                    AtomMostBottom = rect.Bottom > AtomMostBottom ? rect.Bottom : AtomMostBottom;
                    AtomMostLeft = rect.Left < AtomMostLeft || AtomMostLeft == 0 ? rect.Left : AtomMostLeft;
                    AtomMostRight = rect.Right > AtomMostRight ? rect.Right : AtomMostRight;
                    AtomMostTop = rect.Top < AtomMostTop || AtomMostTop == 0 ? rect.Top : AtomMostTop;
                    if (isMostTop == false && rect.Top == 0)
                        isMostTop = true;
                    if (isMostLeft == false && rect.Left == 0)
                        isMostLeft = true;
                }

            }

            if (isMostLeft == true && AtomMostLeft > 0)
            {
                AtomMostLeft = 0;
            }

            if (isMostTop == true && AtomMostTop > 0)
            {
                AtomMostTop = 0;
            }
        }
        /// <summary>
        /// 更新形状
        /// </summary>
        public void UpdateShape(IAtom atom)
        {
            // Only flags the atom; it is redrawn on the next Render call.
            ShapesUpdated = true;
            atom.Dirty = true;
        }
        /// <summary>
        /// 向指定位置插入形状
        /// </summary>
        /// <param name="atom">需要插入到新页的形状</param>
        /// <param name="index">要插入的指定索引位置</param>
        public void InsertShape(IAtom atom, int index)
        {
            // Unlike AddShape, there is no null check and no screen-to-page conversion, so the
            // atom must already be in page coordinates.
            ShapesUpdated = true;
            atom.PagePara = PagePara;
            Atoms.Add(atom, index);
            atom.Dirty = true;
        }
        #endregion


        /// <summary>
        /// Extra serialized page data: a thumbnail path and a page matrix that defaults to
        /// identity.
        /// </summary>
        public class ExtProp
        {
            private string thumPath = "";

            [JsonProperty("ThumPath")]
            public string ThumPath
            {
                get { return thumPath; }
                set { thumPath = value; }
            }

            private System.Windows.Media.Matrix pageMatrix = System.Windows.Media.Matrix.Identity;

            [JsonProperty("PageMatrix")]
            public System.Windows.Media.Matrix PageMatrix
            {
                get { return pageMatrix; }
                set { pageMatrix = value; }
            }
        }
    }
}
