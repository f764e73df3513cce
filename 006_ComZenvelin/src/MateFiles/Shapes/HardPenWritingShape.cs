/*
 * Keeps a thick pen stroke as points with per-point widths and builds a filled outline geometry
 * with eraser areas cut out. The widths become pressure factors capped at 0.5 when the point cache
 * is built, and they are read back after each build so there is one per point. The tip is sheared
 * by a fixed matrix and turned to follow the page matrix. The first build after IsFirstDraw is set
 * uses CreateStrokePlusGeometry, and later builds use CreateGeometry. A failed build is logged,
 * and Geometry is still reassigned afterwards.
 */
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Internal;
using Com.Zenvelin.MateFiles.Attributes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

namespace Com.Zenvelin.MateFiles.Shapes
{
    /// <summary>
    /// 粗笔类型笔迹（几何图形）
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class HardPenWritingShape : LineShape
    {
        #region field
        /// <summary>
        /// 橡皮擦集合
        /// </summary>
        [JsonProperty("erases", NullValueHandling = NullValueHandling.Ignore)]
        private List<EraserShape> erasers = new List<EraserShape>();
        //橡皮擦（几何图形组合）
        private Geometry eraserGeo = Geometry.Empty;
        /// <summary>
        /// 线的点集
        /// </summary>
        [JsonProperty("points")]
        private List<Point> points = new List<Point>();

        /// <summary>
        /// Saved beside points; used as pressure factors, one per point.
        /// </summary>
        [JsonProperty("widths")]
        private List<float> widths = new List<float>();
        //加重校正系数
        private Matrix matrix = new Matrix(1, 0.7, 0, 1, 0, 0);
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
            get { return ShapeType.strokePlusLine; }
        }

        /// <summary>
        /// 构成Rect路径的点集
        /// </summary>
        public override List<Point> Points
        {
            get
            {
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
            set { widths = value; stylusPoints = null;
            }
        }

        /// <summary>
        /// 转换点的历史记录并返回点的列表。
        /// </summary>
        public override StylusPointCollection StylusPoints
        {
            get
            {
                // An empty cache is treated like a missing one and rebuilt.
                if (stylusPoints == null || stylusPoints.Count == 0)
                {
                    stylusPoints = new StylusPointCollection();
                    for (int k = 0; k < points.Count; ++k)
                    {
                        // A missing width falls back to 0.5 and larger ones are capped at 0.5; a
                        // width of 0.9 gives 0.5 and 0.2 stays 0.2.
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
                    // Only positions are mirrored; widths are refreshed in UpdateGeometry.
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
        public HardPenWritingShape()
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
                // A failure here is logged and the method goes on to the eraser step. If the
                // failure came during the first build, IsFirstDraw stays true and the next call
                // tries CreateStrokePlusGeometry again.
                try
                {
                    DrawingAttributes drawingAttr = AtomAttr.Line.GetDrawingAttributes();
                    if (PagePara.Matrix != Matrix.Identity)
                    {
                        //以16:9为理论倾斜状态，计算笔尖方向
                        Vector vX = new Vector(1, 0);
                        Vector v = Vector.Multiply(vX, PagePara.Matrix);
                        // The angle the page matrix gives the x axis; a page matrix that rotates
                        // by 30 degrees turns the tip 30 degrees.
                        double angle = Vector.AngleBetween(vX, v);
                        // Matrix is a value type, so rotating mat leaves the field unchanged
                        // between calls.
                        Matrix mat = matrix;
                        mat.Rotate(angle);
                        drawingAttr.StylusTipTransform = mat;
                    }
                    else
                    {
                        drawingAttr.StylusTipTransform = matrix;
                    }
                    if (IsFirstDraw)
                    {
                        InkOperation.CreateStrokePlusGeometry(StylusPoints, drawingAttr, true, out groupGeo, out bound);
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
                catch (Exception ex)
                {
                    Com.Zenvelin.Utils.LogUtil.Log.Error("UpdateGeometry", ex);
                }
            }
            // Rebuilt on each call, so erasers removed from the list stop cutting the outline.
            eraserGeo = EraserUnion();
            // Set even on failure or with no points, which replaces any earlier outline with null.
            // Erased areas are subtracted from the outline.
            Geometry = groupGeo != null && !eraserGeo.IsEmpty() ? Geometry.Combine(groupGeo, eraserGeo, GeometryCombineMode.Exclude, null) : groupGeo;
        }
       
        /// <summary>
        /// 克隆一个本对象
        /// </summary>
        public override Shape Clone()
        {
            // The as-casts need TryParse to return this type for Name. The StylusPoints setter
            // replaces the points set just before it with positions from the cloned collection.
            Shape result = Shape.TryParse(Name);
            (result as HardPenWritingShape).Points = Points.Clone();
            (result as HardPenWritingShape).StylusPoints = StylusPoints.Clone();
            result.AtomAttr = AtomAttr.Clone();
            result.Height = Height;
            result.Width = Width;
            result.Rotate = Rotate;
            result.Location = Location;
            result.LineColor = LineColor;
            result.LineSize = LineSize;
            return result;
        }
    }
}
