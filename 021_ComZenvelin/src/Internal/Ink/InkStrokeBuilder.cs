/*
 * Base pen stroke builder: it queues input points, releases the older half of the queue as
 * finished segments, and redraws the remaining tail on a live StrokeTipVisual. Once 2 *
 * RearPointCount points are queued, AddPoint returns a segment of RearPointCount + 1 points. The
 * last returned point stays as the new queue head, so consecutive segments share one point. Redraw
 * copies the queue into a cached collection and draws it on BuildingStroke, which CreateStroke
 * must create first. Subclasses rewrite queue pressures before calling Redraw, using the static
 * helpers UpdateHeadPressFactor and UpdateSoftPressFactor.
 */
using System;
using System.Linq;

using System.Windows.Input;
using System.Windows.Media;
using System.Windows;

namespace Com.Zenvelin.Internal.Ink
{
    class InkStrokeBuilder : IInkStrokeBuilder
    {


        /// <summary>
        /// Live visual for the queued tail; it is null until CreateStroke runs.
        /// </summary>
        protected StrokeTipVisual BuildingStroke { get; set; }

        public virtual PenDrawingAttributes DrawingAttributes { get; set; }

        public virtual SolidColorBrush Brush { get; set; }


        /// <summary>
        /// Reused target for StrokeTipCollection. It is built on the first read with capacity 18
        /// and passed to CopyToStylusPointCollection on every read, so each read returns this same
        /// instance.
        /// </summary>
        private StylusPointCollection _stylusPointCollection;

        public virtual StylusPointCollection StrokeTipCollection
        {
            get
            {
                // Null before the first AddPoint or when the queue is empty; the assert in Redraw
                // expects a non-empty queue.
                if (_stylusPoints != null && _stylusPoints.Count != 0)
                {
                    if (_stylusPointCollection == null)
                    {
                        _stylusPointCollection = new StylusPointCollection(_stylusPoints[0].Description, 2 * 9);
                    }

                    var tips = _stylusPointCollection;
                    _stylusPoints.CopyToStylusPointCollection(tips);

                    return tips;
                }
                return null;
            }
        }

        /// <summary>
        /// Null until the first AddPoint. The Redraw overrides in subclasses read its Count, so
        /// AddPoint must come first.
        /// </summary>
        protected StylusPointQueue _stylusPoints;
        private readonly object lockTipQueue = new object();

        public InkStrokeBuilder()
            : base()
        {
        }

        public DrawingVisual GetBuildingStroke()
        {
            return BuildingStroke;
        }
        /// <summary>
        /// 加点
        /// </summary>
        /// <param name="stylusPoint"></param>
        /// <returns>返回值为StylusPointCollection类型</returns>
        public virtual StylusPointCollection AddPoint(StylusPoint stylusPoint)
        {
            if (_stylusPoints == null)
            {
                // The first point only creates the queue, with room for two segments plus two, and
                // returns no segment.
                _stylusPoints = new StylusPointQueue(InkConstants.RearPointCount * 2 + 2);
                _stylusPoints.Enqueue(stylusPoint);
                return null;
            }
            StylusPointCollection result = null;
            // Trace with RearPointCount N: the call that finds 2N queued points dequeues N into
            // the result and appends the new head without removing it, giving N + 1 points. It
            // then enqueues the incoming point, leaving N + 1 queued, so the next segment comes
            // out N calls later.
            if (_stylusPoints.Count >= InkConstants.RearPointCount * 2)
            {
                result = new StylusPointCollection(stylusPoint.Description);
                for (int i = 0; i < InkConstants.RearPointCount; i++)
                {
                    result.Add(_stylusPoints.Dequeue());
                }
                result.Add(_stylusPoints[0]);//加上其后端的第一个点，为了线条过渡光滑
            }
            _stylusPoints.Enqueue(stylusPoint);

            return result;

        }

        /// <summary>
        /// 把前部的点的压感设置为0.5
        /// </summary>
        /// <param name="stylusPoints"></param>
        /// <param name="tipBgnIndex"></param>
        /// <param name="bgnPressfure"></param>
        protected static void UpdateHeadPressFactor(StylusPointQueue stylusPoints, int tipBgnIndex, float bgnPressfure = 0.5f)
        {
            double pointsLenth = StrokeNodeOperations.GetPointLength(stylusPoints, tipBgnIndex);
            // The per-unit drop makes pressure reach MinHeadScal / 2 after the length
            // GetPointLength reports from tipBgnIndex. For example, a start of 0.5, a floor of 0.1
            // and a length of 100 give 0.004 per unit.
            double tipMaxScale = ((double)bgnPressfure - (double)InkConstants.MinHeadScal / 2) / pointsLenth;
            var sp = stylusPoints[tipBgnIndex]; // 首点
            // The start point is forced to bgnPressfure whatever it held, so the taper continues
            // from the value the caller passes; SoftPlusInkStrokeBuilder passes the pressure its
            // soft pass reached.
            sp.PressureFactor = bgnPressfure;
            stylusPoints[tipBgnIndex] = sp;
            for (int i = tipBgnIndex + 1; i < stylusPoints.Count; i++)
            {
                var mystylus = stylusPoints[i];
                Vector vect = mystylus.ToPoint() - sp.ToPoint();
                double vectLength = vect.Length;
                // A repeated position copies the previous pressure and does not move the reference
                // point.
                if (vectLength == 0)
                {
                    mystylus.PressureFactor = sp.PressureFactor;
                    stylusPoints[i] = mystylus;
                }
                else
                {
                    // Each drop is rounded to three decimals, and the result is never below
                    // MinHeadScal / 2. Continuing the example, a gap of 5 lowers 0.5 to 0.48.
                    mystylus.PressureFactor = (float)Math.Max(sp.PressureFactor -
                        (float)Math.Round(tipMaxScale * vectLength, 3), InkConstants.MinHeadScal / 2d);
                    stylusPoints[i] = mystylus;
                    sp = mystylus;
                }
            }
        }

        /// <summary>
        /// 按软性毛笔压感公式计算中间点压感
        /// </summary>
        /// <param name="stylusPoints">坐标点集合</param>
        /// <param name="width">压感宽度</param>
        /// <param name="prePenWidth">压感</param>
        /// <param name="endIndex">结尾<0则直接赋值集合总数</param>
        /// <param name="isFirstPoint">是否是第一个点</param>
        /// <returns></returns>
        protected static float UpdateSoftPressFactor(StylusPointCollection stylusPoints, double width, float prePenWidth, float endIndex = -1,
            System.Boolean isFirstPoint = false)
        {
            //默认参数，处理结尾坐标点应该是集合长度
            if (endIndex < 0)
            {
                // endIndex is exclusive: points 1 to endIndex - 1 are recalculated, and a negative
                // value means the whole collection.
                endIndex = stylusPoints.Count;
            }

            StylusPoint sp = stylusPoints[0];

            //若当前初始点压感与所需压感不一致，则设置初始点压感为所需压感
            if (sp.PressureFactor != prePenWidth)
            {
                // Point 0 is forced to prePenWidth, so a segment starts at the pressure the
                // previous one ended with.
                sp.PressureFactor = prePenWidth;
                stylusPoints[0] = sp;
            }

            //循环读取点，动态改变压感
            for (int i = 1; i < endIndex; i++)
            {
                //当前点
                StylusPoint stylus = stylusPoints[i];
                //线段长度
                Vector vect = stylus.ToPoint() - sp.ToPoint();

                if (vect.Length == 0)
                {
                    stylus.PressureFactor = sp.PressureFactor;
                    stylusPoints[i] = stylus;
                }
                else
                {
                    // GetCursize derives the new pressure from the step length, the width and the
                    // previous pressure. Its first-point flag is true only while isFirstPoint is
                    // true and i is 1.
                    float pressureFactor = InkOperation.GetCursize(vect.Length, width, sp.PressureFactor, isFirstPoint && i < 2);
                    stylus.PressureFactor = pressureFactor;
                    stylusPoints[i] = stylus;
                }
                
                // The reference advances even on a repeated position, so the return value is the
                // pressure of point endIndex - 1, or prePenWidth when endIndex is 1 or less.
                sp = stylus;
            }
            return sp.PressureFactor;
        }

        /// <summary>
        /// 按软性毛笔压感公式计算中间点压感
        /// </summary>
        /// <param name="stylusPoints">坐标点集合</param>
        /// <param name="width">压感宽度</param>
        /// <param name="prePenWidth">压感</param>
        /// <param name="endIndex">结尾<0则直接赋值集合总数,循环读取点，动态改变压感</param>
        /// <param name="isFirstPoint">是否是第一个点</param>
        /// <returns></returns>
        protected static float UpdateSoftPressFactor(StylusPointQueue stylusPoints, double width, float prePenWidth, float endIndex = -1,
            System.Boolean isFirstPoint = false)
        {
            //默认参数，处理结尾坐标点应该是集合长度
            if (endIndex < 0)
            {
                endIndex = stylusPoints.Count;
            }
            // A prePenWidth of 0 is replaced by the width itself; for example, width 4 starts the
            // run at pressure 4.
            if (prePenWidth == 0)
            {
                prePenWidth = (float)width;
            }
            StylusPoint sp = stylusPoints[0];

            //若当前初始点压感与所需压感不一致，则设置初始点压感为所需压感
            if (sp.PressureFactor != prePenWidth)
            {
                sp.PressureFactor = prePenWidth;
                stylusPoints[0] = sp;
            }

            //循环读取点，动态改变压感
            for (int i = 1; i < endIndex; i++)
            {
                //当前点
                StylusPoint stylus = stylusPoints[i];                //线段长度
                Vector vect = stylus.ToPoint() - sp.ToPoint();
                if (vect.Length == 0)
                {
                    stylus.PressureFactor = sp.PressureFactor;
                    stylusPoints[i] = stylus;
                }
                else
                {
                    // The flag passed to GetCursize is true for i == 1 and false for every later
                    // point.
                    float pressureFactor = InkOperation.GetCursize(vect.Length, width, sp.PressureFactor, i < 2);
                    stylus.PressureFactor = pressureFactor;
                    stylusPoints[i] = stylus;
                    // Repeated positions leave the reference unchanged, so the return value is the
                    // pressure of the last distinct point before endIndex, or point 0's pressure
                    // when there is none.
                    sp = stylus;
                }
            }
            return sp.PressureFactor;
        }

        /// <summary>
        /// 重绘
        /// </summary>
        public virtual void Redraw()
        {
            // Draws whatever pressures the subclass left in the queue. BuildingStroke must already
            // exist, and a null or empty queue fails the debug assert.
            System.Diagnostics.Debug.Assert(StrokeTipCollection != null);
            BuildingStroke.Redraw(StrokeTipCollection);
        }

        /// <summary>
        /// 创建笔画
        /// </summary>
        /// <returns></returns>
        public virtual Visual CreateStroke()
        {
            // Each call replaces BuildingStroke, so later Redraw calls draw only on the newest
            // visual.
            BuildingStroke = new StrokeTipVisual(Brush, DrawingAttributes);

            return BuildingStroke;
        }
    }
}
