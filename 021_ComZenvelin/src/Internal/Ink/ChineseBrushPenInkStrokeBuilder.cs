/*
 * Buffers brush-pen input points in a queue, hands back finished segments for permanent drawing,
 * and redraws the unfinished tail as one live brush visual. AddPoint fills _strokeTipQueue and,
 * once it holds twice ChineseBrushSegmentPointCount points, releases the oldest half plus one
 * overlap point. Redraw first rewrites pressures in the queue through ModifyStroke, which tapers
 * the last ChineseBrushTipPointCount points. It then copies the queue into the cached
 * StrokeTipCollection and draws it on TipStroke. CreateStroke must run before Redraw, because
 * Redraw draws on TipStroke.
 */
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.Internal.Ink
{
    class ChineseBrushPenInkStrokeBuilder : InkStrokeBuilder
    {
        /// <summary>
        /// Cached target for StrokeTipCollection. It is created once from the first queued point's
        /// description, then passed to CopyToStylusPointCollection on every read, so each read
        /// returns this same instance.
        /// </summary>
        private StylusPointCollection _stylusPointCollection;
        /// <summary>
        /// 记录当前点
        /// </summary>
        protected StylusPointQueue _strokeTipQueue;
        private readonly object lockTipQueue = new object();

        public override StylusPointCollection StrokeTipCollection
        {
            get
            {
                // Null before the first AddPoint or when the queue is empty; TipStroke's Redraw
                // draws nothing for a null collection.
                if (_strokeTipQueue == null || _strokeTipQueue.Count == 0) return null;
                //初始化线笔集合
                if (this._stylusPointCollection == null)
                {
                    this._stylusPointCollection = new StylusPointCollection(_strokeTipQueue[0].Description,
                        (InkConstants.ChineseBrushSegmentPointCount) * 2 + 2);
                }

                StylusPointCollection result = this._stylusPointCollection;
                //复制对象
                _strokeTipQueue.CopyToStylusPointCollection(result);
                return result;
            }
        }

        protected ChineseBrushStrokeVisual TipStroke { get; set; }
        public override PenDrawingAttributes DrawingAttributes { get; set; }
        public override SolidColorBrush Brush { get; set; }

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public ChineseBrushPenInkStrokeBuilder()
            : base()
        { }

        /// <summary>
        /// 修改线条压感
        /// </summary>
        /// <param name="spc"></param>
        private void ModifyStroke(StylusPointQueue spc)
        {
            // Example: 10 queued points and a ChineseBrushTipPointCount of 4 give headIndex 6, so
            // points 0 to 5 get 0.5 and points 6 to 9 taper. With 4 or fewer points, headIndex
            // stays 0 and the whole queue tapers. Redraw passes _strokeTipQueue itself as spc, so
            // the count and the indexes refer to the same queue.
            int headIndex = 0;//默认从第一个点开始计算压感

            //计算压感需要前后的点，当起笔尚未能保持接下来需要的点个数时，需要计算现有的点压感
            if (_strokeTipQueue.Count > InkConstants.ChineseBrushTipPointCount)
            {
                headIndex = _strokeTipQueue.Count - (int)InkConstants.ChineseBrushTipPointCount;
            }

            if (_strokeTipQueue.Count > 0)
            {
                //循序渐进地改变压感
                for (int i = 0; i < headIndex; i++)
                {
                    StylusPoint stylusPoint = spc[i];
                    stylusPoint.PressureFactor = 0.5f;//首压
                    spc[i] = stylusPoint;
                }

                // The per-unit step makes pressure fall from 0.5 to ChineseBrushMinHeadScal / 2
                // over the length GetPointLength reports from headIndex. No lower clamp is applied
                // here.
                double pointsLenth = StrokeNodeOperations.GetPointLength(spc, headIndex);//未计算的坐标点做个线段的长度
                double tipMaxScale = (0.5 - InkConstants.ChineseBrushMinHeadScal / 2d) / pointsLenth;//单位长度减少的压感值
                StylusPoint sp = spc[headIndex];//这里与其他部分的压感设置对比，在于为了保证与其他部分的压感平滑过渡
                sp.PressureFactor = 0.5f;//首压
                spc[headIndex] = sp;

                //接下来的点同样需要逐渐地减小。
                for (int i = headIndex + 1; i < spc.Count; i++)
                {
                    StylusPoint mystylus = spc[i];
                    //连续的两个坐标点的线段距离
                    Vector vect = mystylus.ToPoint() - sp.ToPoint();
                    double vectLength = vect.Length;

                    //两个点相同，则压感取相同
                    if (vectLength == 0)
                    {
                        // A repeated position keeps the previous pressure and does not become the
                        // new reference, so each distance is measured from the last distinct
                        // point.
                        mystylus.PressureFactor = sp.PressureFactor;
                        spc[i] = mystylus;
                    }
                    else
                    {
                        // Pressure drops by the distance times the step; for example, a step of
                        // 0.004 and a gap of 5 lower 0.5 to 0.48.
                        mystylus.PressureFactor = sp.PressureFactor - (float)(tipMaxScale * vectLength);
                        spc[i] = mystylus;
                        sp = mystylus;
                    }
                }
            }
        }

        /// <summary>
        /// 创建笔画
        /// </summary>
        /// <returns></returns>
        public override Visual CreateStroke()
        {
            TipStroke = new ChineseBrushStrokeVisual(DrawingAttributes);
            return TipStroke;
        }
        /// <summary>
        /// 加点
        /// </summary>
        /// <param name="stylusPoint"></param>
        /// <returns></returns>
        public override StylusPointCollection AddPoint(StylusPoint stylusPoint)
        {
            if (_strokeTipQueue == null)
            {
                // The first point only creates the queue, sized for two segments plus two spare
                // slots, and yields no segment.
                _strokeTipQueue = new StylusPointQueue(InkConstants.ChineseBrushSegmentPointCount * 2 + 2);
                _strokeTipQueue.Enqueue(stylusPoint);
                return null;
            }

            StylusPointCollection spc = null;
            // Trace with ChineseBrushSegmentPointCount N: the call that finds 2N queued points
            // removes the oldest N and returns them plus the new head, N + 1 points in all. After
            // the incoming point is enqueued, N + 1 points remain queued.
            if (_strokeTipQueue.Count >= InkConstants.ChineseBrushSegmentPointCount * 2)
            {
                spc = new StylusPointCollection(stylusPoint.Description);
                for (int i = 0; i < InkConstants.ChineseBrushSegmentPointCount; i++)
                {
                    spc.Add(_strokeTipQueue.Dequeue());
                }
                //加上其后端的第一个点，为了线条过渡光滑
                spc.Add(_strokeTipQueue[0]);
            }
            _strokeTipQueue.Enqueue(stylusPoint);
            return spc;
        }
        /// <summary>
        /// 重绘
        /// </summary>
        public override void Redraw()
        {
            // Pressures are rewritten in the queue itself before the copy, so both the tip drawn
            // here and the points AddPoint releases later carry the modified values.
            ModifyStroke(this._strokeTipQueue);
            TipStroke.Redraw(StrokeTipCollection);
        }
    }
}
