/*
 * Keeps a pen stroke as points with per-point widths and turns it into a filled outline geometry
 * with eraser shapes cut out. When the point cache is built, the widths become stylus pressure
 * factors capped at 0.5. After each outline build they are read back from those factors, so the
 * list always holds one value per point. The pen tip is sheared by a fixed matrix and turned to
 * follow the page matrix. The first build after IsFirstDraw is set uses a different builder from
 * later builds.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Internal;
using Com.Zenvelin.MateFiles.Attributes;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

namespace Com.Zenvelin.MateFiles.Shapes
{
    public class GeometryShape : LineShape
    {
        #region field
        /// <summary>
        /// 线的点集
        /// </summary>
        [JsonProperty("points")]
        private List<Point> points = new List<Point>();
        /// <summary>
        /// 宽的集合
        /// </summary>
        [JsonProperty("widths")]
        private List<float> widths = new List<float>();
        /// <summary>
        /// 橡皮擦集合
        /// </summary>
        [JsonProperty("erases", NullValueHandling = NullValueHandling.Ignore)]
        private List<EraserShape> erasers = new List<EraserShape>();
        //加重校正系数
        private Matrix matrix = new Matrix(1, 0.7, 0, 1, 0, 0);
        //橡皮擦（几何图形组合）
        private Geometry eraserGeo = Geometry.Empty;
        /// <summary>
        /// Cache built from points and widths on demand; null or empty means the next read rebuilds
        /// it.
        /// </summary>
        protected StylusPointCollection stylusPoints;
        /// <summary>
        /// 是否首次绘制
        /// </summary>
        private bool isFirstDraw;
        #endregion
        #region property
        /// <summary>
        /// 中间类型
        /// </summary>
        public override ShapeType Name
        {
            get { return ShapeType.geometry; }
        }
        /// <summary>
        /// 构成Rect路径的点集
        /// </summary>
        public override List<Point> Points
        {
            get
            {
                // Returns a new list made from the cache, not the points field.
                return StylusPoints.ConvertAll(x => x.ToPoint()).ToList();
            }
            set
            {
                points = value;
                stylusPoints = null;
            }
        }
        /// <summary>
        /// 画笔宽度的集合（可变画笔使用，需和Points长度一致，不然Jason序列化会失败）
        /// </summary>
        public List<float> Widths
        {
            get { return widths; }
            // Clearing the cache makes new widths take effect on the next StylusPoints read.
            set { widths = value; stylusPoints = null; }
        }
        public override StylusPointCollection StylusPoints
        {
            get
            {
                if (stylusPoints == null || stylusPoints.Count == 0)
                {
                    stylusPoints = new StylusPointCollection();
                    for (int k = 0; k < points.Count; ++k)
                    {
                        // A missing width falls back to 0.5 and larger ones are capped at 0.5:
                        // widths {0.8, 0.3} for three points give pressures 0.5, 0.3, 0.5.
                        double v = k < widths.Count ? widths[k] : 0.5;
                        v = v > 0.5 ? 0.5f : v;
                        StylusPoint point = new StylusPoint(points[k].X, points[k].Y, (float)v);
                        stylusPoints.Add(point);
                    }
                }
                return stylusPoints;
            }
            set
            {
                stylusPoints = value;
                if (value != null)
                {
                    // Only positions are mirrored here; widths are refreshed from the pressure
                    // factors in UpdateGeometry.
                    points = new List<Point>(stylusPoints.ConvertAll(x => x.ToPoint()));
                }
            }
        }
        /// <summary>
        /// 是否首次绘制
        /// </summary>
        public bool IsFirstDraw
        {
            get { return isFirstDraw; }
            set { isFirstDraw = value; }
        }
        /// <summary>
        /// 橡皮擦集合
        /// </summary>
        public override List<EraserShape> Erasers
        {
            get { return erasers; }
            set { erasers = value; }
        }

        #endregion
        #region constructor
        public GeometryShape()
        {
        }
        #endregion

        /// <summary>
        /// 判断此配套类型图形是否响应了某点
        /// </summary>
        /// <param name="point">点，需要换算到本地坐标系</param>
        public override int HitShape(Point point)
        {
            // No hit test is done; every point gives -1.
            return -1;
        }
        /// <summary>
        /// 更新不同算法的图形
        /// </summary>
        public override void UpdateGeometry()
        {
            Geometry groupGeo = null;
            Rect bound;
            if (StylusPoints.Count > 0)
            {
                DrawingAttributes drawingAttr = AtomAttr.Line.GetDrawingAttributes();
                // The tip is turned by the angle the page matrix gives the x axis; a page matrix
                // that rotates by 30 degrees turns the tip 30 degrees.
                if (PagePara.Matrix != Matrix.Identity)
                {
                    //以16:9为理论倾斜状态，计算笔尖方向
                    Vector vX = new Vector(1, 0);
                    Vector v = Vector.Multiply(vX, PagePara.Matrix);
                    double angle = Vector.AngleBetween(vX, v);
                    // Matrix is a value type, so rotating mat leaves the field unchanged between
                    // calls.
                    Matrix mat = matrix;
                    mat.Rotate(angle);
                    drawingAttr.StylusTipTransform = mat;
                }
                else
                {
                    drawingAttr.StylusTipTransform = matrix;
                }
                // The first build uses CreateStrokeGeometry and clears the flag; every later build
                // uses CreateGeometry.
                if (IsFirstDraw)
                {
                    InkOperation.CreateStrokeGeometry(StylusPoints, drawingAttr, true, out groupGeo, out bound);
                    // Rewritten from the pressure factors so the saved widths match the point
                    // count.
                    widths = StylusPoints.ConvertAll(x => x.PressureFactor).ToList();
                    IsFirstDraw = false;
                }
                else
                {
                    InkOperation.CreateGeometry(StylusPoints, drawingAttr, true, out groupGeo, out bound);
                    widths = StylusPoints.ConvertAll(x => x.PressureFactor).ToList();
                }
            }
            // Rebuilt on each call, so erasers removed from the list stop cutting the outline.
            eraserGeo = Geometry.Empty;
            if (erasers != null)
            {
                foreach (var item in erasers)
                {
                    eraserGeo = Geometry.Combine(eraserGeo, item.GetGemoetry(), GeometryCombineMode.Union, null);
                }
            }

            // With no points, Geometry is left as it was instead of being cleared.
            if (groupGeo != null)
                Geometry = Geometry.Combine(groupGeo, eraserGeo, GeometryCombineMode.Exclude, null);
        }

        /// <summary>
        /// 克隆一个本对象
        /// </summary>
        public override Shape Clone()
        {
            // Copies the built geometry, angles, attributes, size and location but not the point
            // list; the as-casts need TryParse to return this type for Name.
            Shape result = Shape.TryParse(Name);
            (result as GeometryShape).Geometry = Geometry;
            (result as GeometryShape).BaseAngle = BaseAngle;
            (result as GeometryShape).CurrentAngle = CurrentAngle;
            result.AtomAttr = AtomAttr.Clone();
            result.Height = Height;
            result.Width = Width;
            result.Location = Location;
            return result;
        }
    }
}
