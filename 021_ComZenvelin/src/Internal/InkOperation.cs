/*
 * Builds WPF stroke geometry for the custom pen types by rewriting the PressureFactor of the given
 * stylus points in place and then handing them to StrokeNodeIterator and StrokeRenderer, which
 * turn per-point pressure into outline width. The soft pens derive pressure from how far the pen
 * moved between points, so longer jumps give thinner ink, and blend it with the previous point's
 * value. The head pens shrink pressure along the last RearPointCount points to form a tapered tip,
 * and StrokePlusLine chains the soft and head steps. All tuning values are read from InkConstants
 * at call time. EraserInfo describes an eraser sweep between two points and builds its rounded
 * outline.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Diagnostics.Contracts;
using Com.Zenvelin.Internal.Ink;
using System;
using Zenvelin.Internal.Ink.Utils;
using System.Threading;
using global::Zenvelin.Internal.Ink.Utils;
using System.Windows.Media.Media3D;

namespace Com.Zenvelin.Internal
{
    /// <summary>
    /// 墨迹计算(线宽，线长）
    /// </summary>
    public static class InkOperation
    {
        /// <summary>
        /// Forwards to StrokeNodeOperations.GetPointLength; the taper methods divide by its result
        /// for the points from bgnIndex onward.
        /// </summary>
        public static double GetPointLength(IList<StylusPoint> stylusPoints, int bgnIndex = 0)
        {
            return StrokeNodeOperations.GetPointLength(stylusPoints, bgnIndex);
        }


        public static bool CreateGeometry(StylusPointCollection stylusPoints, PenDrawingAttributes penDrawing, bool calculateBounds, out Geometry geometry, out Rect bounds)
        {
            bool blResult = false;
            // Dispatches on the pen type; the default branch builds geometry without adjusting
            // pressure here, while the named types first rewrite the caller's points.
            switch (penDrawing.PenType)
            {
                case PenType.HeadLine:
                    blResult = CreateHeadGeometry(stylusPoints, penDrawing, true, out geometry, out bounds);
                    break;
                case PenType.DoubleHeadLine:
                    blResult = CreateDouleHeadGeometry(stylusPoints, penDrawing, true, out geometry, out bounds);
                    break;
                case PenType.StrokeLine:
                    blResult = CreateStrokeGeometry(stylusPoints, penDrawing, true, out geometry, out bounds);
                    break;
                case PenType.StrokePlusLine:
                    blResult = CreateStrokePlusGeometry(stylusPoints, penDrawing, true, out geometry, out bounds);
                    break;
                default:
                    // The cast makes overload resolution pick the DrawingAttributes overload below
                    // instead of calling this method again.
                    blResult = InkOperation.CreateGeometry(stylusPoints, (DrawingAttributes)penDrawing, true, out geometry, out bounds);
                    break;
            }
            return blResult;
        }
        public static bool CreateGeometry(StylusPointCollection stylusPoints, DrawingAttributes drawingAttributes, bool calculateBounds, out Geometry geometry, out Rect bounds)
        {
            StrokeNodeIterator iterator;
            var iSize = drawingAttributes;

            // Returns true unconditionally once the renderer has produced the geometry and bounds.
            iterator = StrokeNodeIterator.GetIterator(stylusPoints, iSize);

            StrokeRenderer.CalcGeometryAndBounds(iterator, drawingAttributes, true, out geometry, out bounds);
            return true;
        }

        /// <summary>
        /// 生成枫叶笔记
        /// </summary>
        /// <param name="stylusPoints"></param>
        /// <param name="drawingAttributes"></param>
        /// <param name="calculateBounds"></param>
        /// <param name="geometry"></param>
        /// <param name="bounds"></param>
        /// <returns></returns>
        public static bool CreateHeadGeometry(StylusPointCollection stylusPoints, DrawingAttributes drawingAttributes, bool calculateBounds, out Geometry geometry, out Rect bounds)
        {
            int bgnIndex = 0;
            // Example: with 20 points and RearPointCount 8, bgnIndex is 12 and points 12–19 are
            // tapered; with 8 or fewer points bgnIndex stays 0 and the whole stroke tapers. An
            // empty collection fails at stylusPoints[bgnIndex].
            if (stylusPoints.Count > InkConstants.RearPointCount)//最后8个点用于枫叶笔尖，最低线宽为 30% ，相当于一半的0.3
            {
                bgnIndex = stylusPoints.Count - InkConstants.RearPointCount;
            }

            var totalLength = (double)InkOperation.GetPointLength(stylusPoints, bgnIndex); //算出总长度

            // Spreads half of (1 − MinHeadScal) over the tip length: with MinHeadScal 0.3 and a
            // tip length of 70, decScale is 0.35 / 70 = 0.005, so a 10-unit segment lowers
            // pressure by 0.05.
            double decScale = (1 - InkConstants.MinHeadScal) / 2 / totalLength;//算出缩放比

            //设置压感值
            var item = stylusPoints[bgnIndex];
            // The point at bgnIndex keeps its own pressure as the starting value, and points
            // before it are not touched.
            for (int i = bgnIndex + 1; i < stylusPoints.Count; i++)
            {
                //更新枫叶笔笔尖的PressureFactor的值
                StylusPoint _item = stylusPoints[i];
                var pRes = _item.ToPoint() - item.ToPoint();
                var pLen = (double)pRes.Length;

                //这是为了枫叶笔头防止当前点无平移而抛异常
                if (pLen == 0)
                {
                    // A repeated position copies the pressure and does not advance item, so the
                    // next drop is measured from the last point that moved.
                    _item.PressureFactor = item.PressureFactor;
                    // StylusPoint is a struct, so each modified copy must be written back into the
                    // collection for the change to take effect.
                    stylusPoints[i] = _item;
                    continue;
                }

                // The decrease is rounded to 9 decimals and the result is floored at 0.001 rather
                // than at MinHeadScal / 2, so a long tip can thin almost to nothing.
                _item.PressureFactor = Math.Max(0.001f, item.PressureFactor - (float)Math.Round(decScale * pLen, 9));
                stylusPoints[i] = _item;
                item = _item;
            }

            return CreateGeometry(stylusPoints, drawingAttributes, calculateBounds, out geometry, out bounds);
        }

        /// <summary>
        /// 生成卡片笔的笔迹几何体
        /// </summary>
        /// <param name="stylusPoints">触摸点数组</param>
        /// <param name="drawingAttributes">模板文件中的笔迹属性</param>
        /// <param name="calculateBounds"></param>
        /// <param name="geometry">生成的笔迹几何体</param>
        /// <param name="bounds"></param>
        public static bool CreateDouleHeadGeometry(StylusPointCollection stylusPoints, DrawingAttributes drawingAttributes, bool calculateBounds, out Geometry geometry, out Rect bounds)
        {
            int bgnIndex = 0;

            if (stylusPoints.Count > InkConstants.RearPointCount)//最后8个点用于枫叶笔尖，最低线宽为 30% ，相当于一半的0.3
                bgnIndex = stylusPoints.Count - InkConstants.RearPointCount;
            var totalLength = (double)GetPointLength(stylusPoints, bgnIndex); //算出总长度
            // Uses the CreateHeadGeometry rate scaled by 1.2: with MinHeadScal 0.3 and a tip
            // length of 70, decScale is 0.7 / 70 / 2 × 1.2 = 0.006.
            double decScale = (1 - InkConstants.MinHeadScal) / totalLength;//算出缩放比
            decScale = decScale / 2 * 1.2;

            //设置压感值
            StylusPoint item = stylusPoints[bgnIndex];
            for (int i = bgnIndex + 1; i < stylusPoints.Count; i++)
            {
                //更新枫叶笔笔尖的PressureFactor的值
                StylusPoint _item = stylusPoints[i];
                var pRes = _item.ToPoint() - item.ToPoint();
                var pLen = (double)pRes.Length;

                //这是为了枫叶笔头防止当前点无平移而抛异常
                if (pLen == 0)
                {
                    _item.PressureFactor = item.PressureFactor;
                    stylusPoints[i] = _item;
                    continue;
                }

                // The decrease is rounded to 3 decimals and the result is clamped at MinHeadScal /
                // 2 (0.15 by default), so the tip stops narrowing there.
                _item.PressureFactor = (float)Math.Max((item.PressureFactor - (float)Math.Round(decScale * pLen, 3)), InkConstants.MinHeadScal / 2);
                Console.WriteLine("PressureFactor:" + _item.PressureFactor);
                stylusPoints[i] = _item;
                item = _item;
            }

            return CreateGeometry(stylusPoints, drawingAttributes, calculateBounds, out geometry, out bounds);
        }

        /// <summary>
        /// 生成毫米笔迹几何体
        /// </summary>
        /// <param name="stylusPoints">触摸点数组</param>
        /// <param name="drawingAttributes">模板文件中的笔迹属性</param>
        /// <param name="calculateBounds"></param>
        /// <param name="geometry">生成的笔迹几何体</param>
        /// <param name="bounds"></param>
        public static bool CreateStrokeGeometry(StylusPointCollection stylusPoints, DrawingAttributes drawingAttributes, bool calculateBounds, out Geometry geometry, out Rect bounds)
        {
            if (stylusPoints == null)
                throw new ArgumentNullException(nameof(stylusPoints));

            // Starts the stroke at pressure 0.5 and sets every later point from its segment length
            // relative to the pen height.
            UpdateSoftPressFactor(stylusPoints, drawingAttributes.Height, .5f);

            return CreateGeometry(stylusPoints, drawingAttributes, calculateBounds, out geometry, out bounds);
        }

        /// <summary>
        /// 生成毫米笔+笔迹几何体
        /// </summary>
        /// <param name="stylusPoints">触摸点数组</param>
        /// <param name="drawingAttributes">模板文件中的笔迹属性</param>
        /// <param name="calculateBounds"></param>
        /// <param name="geometry">生成的笔迹几何体</param>
        /// <param name="bounds"></param>
        public static bool CreateStrokePlusGeometry(StylusPointCollection stylusPoints, DrawingAttributes drawingAttributes, bool calculateBounds, out Geometry geometry, out Rect bounds)
        {
            try
            {
                int bgnIndex = 0;

                // For StrokePlusLine, soft pressure runs up to bgnIndex, and the tail taper then
                // starts there from whatever pressure the soft part ended on.
                if (stylusPoints.Count > InkConstants.RearPointCount)//最后8个点用于枫叶笔尖，最低线宽为 30% ，相当于一半的0.3
                    bgnIndex = stylusPoints.Count - InkConstants.RearPointCount;//几何体最后8个点是枫叶笔笔尖渐细效果

                if (stylusPoints.Count > 0)
                {
                    // With 8 or fewer points bgnIndex is 0, so only the first point is set to 0.5
                    // and the taper covers the whole stroke starting from 0.5.
                    var lastPressureFactor = UpdateSoftPressFactor(stylusPoints, drawingAttributes.Width, .5f, bgnIndex);

                    UpdateHeadPressFactor(stylusPoints, bgnIndex, lastPressureFactor);
                }

                Thread.Sleep(1);
                return CreateGeometry(stylusPoints, drawingAttributes, calculateBounds, out geometry, out bounds);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            // Any exception during the pressure update or geometry building is logged and turned
            // into a false result with null geometry and empty bounds, so callers must check the
            // return value.
            geometry = null;
            bounds = Rect.Empty;
            return false;
        }

        //根据当前点与前一点直接距离计算笔迹粗细（直线最离为1倍的笔画粗度）
        public static float GetCursize(double curLenth, double width, double lastPressure, bool isFirstPoint = false)
        {
            isFirstPoint = false;
            // Longer moves relative to width give thinner ink: a jump of three quarters of the
            // width or more hits the MinWidthScal floor.
            double size = Math.Round(Math.Max(1 - curLenth / width, InkConstants.MinWidthScal), 2);
            size = Math.Min(size, InkConstants.MaxWidthScal);

            // Halving maps full width to 0.5, the same pressure the callers give to a stroke's
            // first point.
            size /= 2;
            if (isFirstPoint == false)
            {
                // Example: length 5, width 10 and last pressure 0.5 give 0.5, then 0.25 after
                // halving, then 0.25 × 0.282 + 0.5 × 0.718 = 0.4295, returned as 0.43; the blend
                // keeps pressure from jumping between neighbouring points.
                size = size * InkConstants.WeightRatio + lastPressure * InkConstants.PreWeightRatio;
            }
            else
            {
                //如果为最后没有划线玩，就开始执行销毁，那么最后的点，会突然变粗.
                //为此增加起始点比较
                size = Math.Max(size, lastPressure * InkConstants.PreWeightRatio);
            }
            return (float)Math.Round(size, 2);
        }

        /// <summary>
        /// 切割面积型橡皮笔
        /// </summary>
        /// <param name="point_list">墨水</param>
        /// <param name="eraserInfo"></param>
        /// <returns></returns>
        public static List<StylusPointCollection> SubPointForArea(StylusPointCollection point_list, EraserInfo eraserInfo, out bool bChangeFlag)
        {
            return global::Zenvelin.Internal.Ink.Utils.EraserTool.SubPointForArea(point_list, eraserInfo, out bChangeFlag);
        }

        /// <summary>
        /// 更新枫叶笔压力值
        /// </summary>
        /// <param name="stylusPoints"></param>
        /// <param name="bgnPressfure"></param>
        /// <param name="tipBgnIndex"></param>
        private static void UpdateHeadPressFactor(StylusPointCollection stylusPoints, int tipBgnIndex, float bgnPressfure = 0.5f)
        {
            // Sets the start of the tip to bgnPressfure and lowers each later point in proportion
            // to its distance from the previous point that moved.
            var totalLength = (double)StrokeNodeOperations.GetPointLength(stylusPoints, tipBgnIndex);
            var heigh = bgnPressfure - InkConstants.MinHeadScal / 2;

            // Example: a start of 0.5 and MinHeadScal 0.3 give heigh 0.35; over a tip length of 35
            // the scale is 0.01, so a 5-unit segment lowers pressure by 0.05, never below 0.15.
            var scale = heigh / totalLength;//算出缩放比

            //设置压感值
            StylusPoint item = stylusPoints[tipBgnIndex];
            item.PressureFactor = bgnPressfure;
            stylusPoints[tipBgnIndex] = item;

            for (int i = tipBgnIndex + 1; i < stylusPoints.Count; i++)
            {
                //更新枫叶笔笔尖的PressureFactor的值   
                StylusPoint _item = stylusPoints[i];
                var pRes = _item.ToPoint() - item.ToPoint();
                var pLen = (double)pRes.Length;

                //这是为了防止当前点无平移而抛异常
                if (pLen == 0)
                {
                    _item.PressureFactor = item.PressureFactor;
                    stylusPoints[i] = _item;
                    continue;
                }

                _item.PressureFactor = (float)Math.Max((item.PressureFactor - (float)Math.Round(scale * pLen, 3)), InkConstants.MinHeadScal / 2);
                stylusPoints[i] = _item;
                item = _item;
            }
        }

        /// <summary>
        /// 更新压力值
        /// </summary>
        /// <param name="stylusPoints"></param>
        /// <param name="width"></param>
        /// <param name="prePenWidth"></param>
        /// <param name="endIndex"></param>
        /// <returns></returns>
        private static float UpdateSoftPressFactor(StylusPointCollection stylusPoints, double width, float prePenWidth, float endIndex = -1)
        {
            // endIndex is exclusive, and the default −1 means all points. A value of 0 leaves the
            // loop empty, so only the first point is set and prePenWidth is returned.
            if (endIndex < 0)
                endIndex = stylusPoints.Count;

            // Needs at least one point; the first point is forced to prePenWidth.
            StylusPoint lastStylusPoint = stylusPoints[0];

            if (lastStylusPoint.PressureFactor != prePenWidth)
            {
                lastStylusPoint.PressureFactor = prePenWidth;
                stylusPoints[0] = lastStylusPoint;
            }

            for (int sIndex = 1; sIndex < endIndex; sIndex++)
            {
                StylusPoint temStylusPoint;
                temStylusPoint = stylusPoints[sIndex];

                Vector dt = temStylusPoint.ToPoint() - lastStylusPoint.ToPoint();

                var cLen = (double)dt.Length;
                // Duplicate positions copy the previous pressure, so GetCursize never sees a
                // zero-length segment.
                if (cLen == 0)
                {
                    temStylusPoint.PressureFactor = lastStylusPoint.PressureFactor;
                    stylusPoints[sIndex] = temStylusPoint;
                    lastStylusPoint = temStylusPoint;

                    continue;
                }

                // The last two points before endIndex keep the previous pressure: with endIndex
                // 12, indices 10 and 11 copy index 9's value, giving the tip a steady starting
                // width.
                if (sIndex > endIndex - 3)//毫米笔和枫叶笔连接处保持30%的线宽
                {
                    temStylusPoint.PressureFactor = lastStylusPoint.PressureFactor;
                }
                else
                {
                    float curPenWidth = InkOperation.GetCursize(cLen, width, lastStylusPoint.PressureFactor, sIndex < 2);
                    temStylusPoint.PressureFactor = curPenWidth;
                }

                stylusPoints[sIndex] = temStylusPoint;
                lastStylusPoint = temStylusPoint;
            }
            // Returns the pressure of the last point processed, which CreateStrokePlusGeometry
            // uses as the tip's starting pressure.
            return lastStylusPoint.PressureFactor;
        }
    }

    /// <summary>
    /// Value type describing one eraser sweep from _bgnPoint to _endPoint; _width and endwidth act
    /// as half-widths, or cap radii, at the start and the end.
    /// </summary>
    public struct EraserInfo
    {
        /// <summary>
        /// 橡皮初始点
        /// </summary>
        public Point _bgnPoint;
        /// <summary>
        /// 橡皮结束点
        /// </summary>
        public Point _endPoint;

        /// <summary>
        /// 橡皮宽度
        /// </summary>
        public double _width;
        /// <summary>
        /// 橡皮高度
        /// </summary>
        public double _height;
        /// <summary>
        /// 橡皮结束时宽度
        /// </summary>
        public double endwidth;
        /// <summary>
        /// 橡皮类型
        /// </summary>
        public EraserType _eraserType;

        /// <summary>
        /// 橡皮方向向量
        /// </summary>
        public Vector derectVec { get { return _endPoint - _bgnPoint; } }
        public EraserInfo(Point bgnPoint, Point endPoint, double width, double height, EraserType eraserType = EraserType.Rectangle, double endWidth = -1)
        {
            this._bgnPoint = bgnPoint;
            this._endPoint = endPoint;
            this._width = width;
            this._height = height;
            this._eraserType = eraserType;
            // A non-positive endWidth, including the default −1, makes the end as wide as the
            // start.
            this.endwidth = endWidth > 0 ? endWidth : this._width;
        }

        public override string ToString()
        {
            return string.Format("[eraserType:{0},bgnPoint:{1},endPoint:{2},width:{3},height:{4}]", this._eraserType, this._bgnPoint, this._endPoint, this._width, this._height);
        }

        /// <summary>
        /// 获取橡皮形状
        /// </summary>
        /// <returns></returns>
        public Geometry GetGeometry()
        {
            Parallelogram parl = GetParallelogram();
            var res = new StreamGeometry();
            // A zero-length sweep falls back to direction (0, 1), so the shape keeps a defined
            // orientation instead of dividing by zero.
            var direct_vec = derectVec.Length > 0 ? derectVec / derectVec.Length : new Vector(0, 1);
            var bgntop_vec = new Vector(-direct_vec.X, -direct_vec.Y);
            var endtop_vec = new Vector(direct_vec.X, direct_vec.Y);
            // Cap apexes: the start is pushed back along the direction by _width, and the end is
            // pushed forward by endwidth.
            var bgntop_p = _bgnPoint + bgntop_vec * _width;
            var endtop_p = _endPoint + endtop_vec * endwidth;
            var p = new Point[] { parl.TopLeft, parl.TopRight, endtop_p, parl.BottomRight, parl.BottomLeft, bgntop_p, parl.TopLeft };

            //繪出形状
            using (StreamGeometryContext ctx = res.Open())
            {
                // Outline: one straight side, two quarter-circle arcs of radius endwidth around
                // the end, the other straight side, then two arcs of radius _width around the
                // start, giving a capsule whose ends may differ in size.
                ctx.BeginFigure(p[0], true, true);
                ctx.LineTo(p[1], true, true);
                ctx.ArcTo(p[2], new System.Windows.Size(endwidth, endwidth), 0, false, SweepDirection.Counterclockwise, true, true);
                ctx.ArcTo(p[3], new System.Windows.Size(endwidth, endwidth), 0, false, SweepDirection.Counterclockwise, true, true);
                ctx.LineTo(p[4], true, true);
                ctx.ArcTo(p[5], new System.Windows.Size(_width, _width), 0, false, SweepDirection.Counterclockwise, true, true);
                ctx.ArcTo(p[6], new System.Windows.Size(_width, _width), 0, false, SweepDirection.Counterclockwise, true, true);
            }
            return res;
        }

        internal Parallelogram GetParallelogram()
        {
            // Corners lie on the perpendicular (−y, x) and its negative, _width from _bgnPoint and
            // endwidth from _endPoint; a sweep from (0,0) to (10,0) with width 2 gives TopLeft
            // (0,2) and BottomLeft (0,−2).
            var direct_vec = derectVec.Length > 0 ? derectVec / derectVec.Length : new Vector(0, 1);
            var res = new Parallelogram();

            res.TopLeft = _bgnPoint + new Vector(-direct_vec.Y, direct_vec.X) * _width;
            res.BottomLeft = _bgnPoint + new Vector(direct_vec.Y, -direct_vec.X) * _width;
            res.TopRight = _endPoint + new Vector(-direct_vec.Y, direct_vec.X) * endwidth;
            res.BottomRight = _endPoint + new Vector(direct_vec.Y, -direct_vec.X) * endwidth;
            return res;

        }
    }
}
