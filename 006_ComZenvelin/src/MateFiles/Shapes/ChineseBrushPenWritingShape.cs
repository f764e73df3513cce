/*
 * Draws a brush-style stroke by stamping a brush bitmap along its points instead of filling an
 * outline, while still keeping an outline geometry with eraser areas cut out. Points are kept as a
 * plain list for JSON and cached as a StylusPointCollection. The Points, Widths and StylusPoints
 * setters keep the two in step by clearing or rebuilding that cache. UpdateGeometry builds the
 * outline and the eraser union, and OnRender reads that union to clip its stamps. OnRender draws
 * only while Dirty is set and then clears it, so each change must set Dirty again to repaint.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Internal;
using Com.Zenvelin.Internal.Extensions;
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
    /// With opt-in serialization only the erasers, points and widths fields are saved; the point
    /// cache, eraser geometry, brush image and first-draw flag are not.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ChineseBrushPenWritingShape : LineShape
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
        /// Replaced on every render that gets past the Dirty check.
        /// </summary>
        private ImageSource brushImg;
        /// <summary>
        /// 线的点集
        /// </summary>
        [JsonProperty("points")]
        private List<Point> points = new List<Point>();

        [JsonProperty("widths")]
        private List<float> widths = new List<float>();
        /// <summary>
        /// Cache built from points on demand; null or empty means the next StylusPoints read
        /// rebuilds it.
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
            get { return ShapeType.chineseBrushPen; }
        }

        /// <summary>
        /// 构成Rect路径的点集
        /// </summary>
        public override List<Point> Points
        {
            get
            {
                // Reads through StylusPoints, so it returns a new list made from the cache
                // (rebuilding it first if needed) rather than the points field.
                return StylusPoints.ConvertAll(x => x.ToPoint()).ToList();
            }
            set
            {
                points = value;
                // Dropping the cache makes the next StylusPoints read rebuild from the new list.
                stylusPoints = null;
            }
        }

        /// <summary>
        /// 画笔宽度的集合（可变画笔使用，需和Points长度一致，不然Jason序列化会失败）
        /// </summary>
        public List<float> Widths
        {
            get { return widths; }
            set { widths = value; stylusPoints = null; }
        }

        /// <summary>
        /// 转换点的历史记录并返回点的列表。
        /// </summary>
        public override StylusPointCollection StylusPoints
        {
            get
            {
                // An empty cache is treated like a missing one and rebuilt from points.
                if (stylusPoints == null || stylusPoints.Count == 0)
                {
                    stylusPoints = new StylusPointCollection();
                    for (int k = 0; k < points.Count; ++k)
                    {
                        // The two-argument StylusPoint takes the default pressure factor of 0.5,
                        // so these points carry no per-point pressure.
                        StylusPoint point = new StylusPoint(points[k].X, points[k].Y);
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
                    // Mirrors the new collection into points so the saved list matches what is
                    // drawn; a null value leaves points as it was.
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
        public ChineseBrushPenWritingShape()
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
                // The outline geometry is built even though OnRender stamps images.
                InkOperation.CreateGeometry(StylusPoints, drawingAttr, true, out groupGeo, out bound);
            }
            // Rebuilt from scratch each call so erasers removed from the list stop cutting the
            // stroke. Erased areas are subtracted from the outline, and OnRender clips them out of
            // the stamps.
            eraserGeo = EraserUnion();
            Geometry = groupGeo != null && !eraserGeo.IsEmpty() ? Geometry.Combine(groupGeo, eraserGeo, GeometryCombineMode.Exclude, null) : groupGeo;
        }

        //用毛笔PNG画点的方式，代替绘制：几何图像模式
        public override void OnRender(DrawingContext drawingContext)
        {
            // Clearing Dirty turns later calls into no-ops until the shape is marked dirty again.
            if (!Dirty)
            {
                return;
            }
            Dirty = false;

            int count = 0;

            DrawingAttributes drawingAttr = AtomAttr.Line.GetChineseBrushDrawingAttributes();
            // The stroke is drawn with stamps of this image, requested in the Chinese brush color,
            // not with the pen.
            var image = StrokeImageHelper.GetBitmapImage(new Uri("pack://application:,,,/Zenvelin.Internal.Ink;component/Source/ChineseBrushImg/ChineseBrush.png"), drawingAttr.Color);
            this.brushImg = image;
            this.brushImg.Freeze();
            // Cloned so that merging in the parent's attributes does not change this shape's own
            // AtomAttr.
            AtomAttribute atomAttr = AtomAttr.Clone();
            if (ParentDrawingAttr != null)
            {
                atomAttr = AtomAttribute.OverrideAttribute(this.ParentDrawingAttr, atomAttr);
            }
            Pen pen = atomAttr.GetPen();
            Transform trans = atomAttr.GetTransform();
            // A zero-thickness pen falls back to 5, and the same value is written back to the
            // shape's own line width.
            if (pen.Thickness == 0)
            {
                pen.Thickness = 5;
                AtomAttr.Line.Width = 5;
            }
            // Wraps every stamp; it is popped last, after the clip.
            drawingContext.PushTransform(trans);

            //第一个点的负坐标
            Point lastPt = new Point(double.NegativeInfinity, double.NegativeInfinity);

            //初始大小
            double width = drawingAttr.Width;

            //单次笔划目标大小
            double targetWidth = width + 10;

            //动态大小
            double dynamicWidth = width;

            //落笔坐标
            double _x = 0;
            double _y = 0; 

            // Erased areas are clipped out of the stamps: the clip is the points' page-space bounds,
            // grown by the largest stamp, minus the erasers mapped to page space as the points are.
            // Reading Geometry builds eraserGeo when the outline has not been built yet.
            bool erased = Geometry != null && !eraserGeo.IsEmpty() && StylusPoints.Count > 0;
            if (erased)
            {
                Rect area = Rect.Empty;
                foreach (StylusPoint sp in StylusPoints)
                {
                    area.Union(PageTransform.Transform(sp.ToPoint()));
                }
                area.Inflate(targetWidth, targetWidth);
                Geometry erasedArea = eraserGeo.Clone();
                erasedArea.Transform = PageTransform;
                drawingContext.PushClip(Geometry.Combine(new RectangleGeometry(area), erasedArea, GeometryCombineMode.Exclude, null));
            }

            // For each point, choose the stamp size from the segment since the previous stamp,
            // then lay stamps along that segment one unit apart.
            for (int i = 0; i < StylusPoints.Count; ++i)
            {
                Point nextPt = (Point)StylusPoints[i];
                // Uses the same PageTransform mapping as the clip, so stamps and eraser areas line
                // up.
                nextPt = PageTransform.Transform(nextPt);

                // Only the length of v is used. For the first point lastPt is at negative
                // infinity, so the length is infinite and the direction factors below come out
                // NaN; that point gets one stamp and then the loop breaks.
                Vector v = Point.Subtract(lastPt, nextPt);
                double yF = (nextPt.Y - lastPt.Y) / v.Length;
                double xF = (nextPt.X - lastPt.X) / v.Length;
                double v2 = 1; //大小渐变的变化率
                //单划限制
                if ((targetWidth - v.Length) < width)
                {
                    // Taken when the segment is longer than 10, because targetWidth - L < width is
                    // the same as L > 10. This includes the first point's infinite length. The
                    // first point uses the base width; later long segments ease back toward it by
                    // 1 per point.
                    if (i == 0)
                    {
                        dynamicWidth = width;
                    }
                    else if (dynamicWidth - width >= v2)
                    {
                        dynamicWidth -= v2;
                    }
                    else
                    {
                        dynamicWidth = width;
                    }
                }
                //总划限制
                else if (i == 1)
                {
                    // The second point jumps straight to targetWidth minus the rounded length; a
                    // base width of 4 and a length of 3 give 11.
                    dynamicWidth = targetWidth - System.Convert.ToInt32(v.Length);
                }
                else if (dynamicWidth > (targetWidth - (int)v.Length))
                {
                    // Later short segments move toward the goal targetWidth - (int)length by 1 per
                    // point and snap to it once within 1. At width 13, a length of 4 gives a goal
                    // of 10, and the width drops to 12.
                    if (dynamicWidth - (targetWidth - (int)v.Length) >= v2)
                    {
                        dynamicWidth -= v2;
                    }
                    else
                    {
                        dynamicWidth = targetWidth - (int)v.Length;
                    }
                }
                else if (dynamicWidth - (targetWidth - (int)v.Length) <= -v2)
                {
                    // Below the goal by 1 or more, the width grows by 1: width 8 with length 3
                    // (goal 11) becomes 9. Slow, short segments therefore thicken up to width +
                    // 10.
                    dynamicWidth += v2;
                }
                else
                {
                    dynamicWidth = targetWidth - (int)v.Length;
                }
                // Lays ceil(length) stamps, so a length of 2.5 gives 3. A zero-length segment lays
                // none, and the infinite first segment is cut to one stamp by the break.
                for (var j = 0.0; j < v.Length; ++j)
                {
                    _y = 0;
                    _x = 0;
                    // An infinite previous position means nothing has been stamped yet, so the
                    // stamp goes exactly on this point.
                    if (lastPt.X != double.NegativeInfinity && lastPt.Y != double.NegativeInfinity && lastPt.X != double.PositiveInfinity && lastPt.Y != double.PositiveInfinity)
                    {
                        // Steps one unit from the previous stamp. Since lastPt moves with every
                        // stamp, the last stamp can land a fraction past this point (0.5 past for
                        // length 2.5), and the next segment starts there.
                        _y = lastPt.Y + yF;
                        _x = lastPt.X + xF;
                    }
                    else
                    {
                        _y = nextPt.Y;
                        _x = nextPt.X;
                    }

                    count++;
                    Rect ellipseGeo = new Rect(_x - dynamicWidth / 2, _y - dynamicWidth / 2, dynamicWidth, dynamicWidth);
                    drawingContext.DrawImage(brushImg, ellipseGeo);
                    lastPt = new Point(_x, _y);

                    if (double.IsNegativeInfinity(v.Length) || double.IsPositiveInfinity(v.Length))
                    {
                        break;
                    }

                }
            }
            // Pops the clip and the transform pushed above so they do not leak into later drawing.
            if (erased)
            {
                drawingContext.Pop();
            }
            drawingContext.Pop();
            // Writes the number of stamps drawn in this call to the console.
            Console.WriteLine(count.ToString() + "+++++++++++++++++++++++");
        }


        /// <summary>
        /// 克隆一个本对象
        /// </summary>
        public override Shape Clone()
        {
            // The as-casts need TryParse to return this type for Name. Points is set first and
            // then replaced by the StylusPoints setter, which rebuilds points from the cloned
            // collection.
            Shape result = Shape.TryParse(Name);
            (result as ChineseBrushPenWritingShape).Points = Points.Clone();
            (result as ChineseBrushPenWritingShape).StylusPoints = StylusPoints.Clone();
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
