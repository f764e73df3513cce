/*
 * Tapers pressure at the live end of a pen stroke before the base builder redraws it. Redraw sets
 * every queued point except the last RearPointCount to 0.5. From headIndex on, it lowers pressure
 * point by point by the distance travelled, clamped at 1 / DrawingAttributes.Height. base.Redraw
 * then draws the queue.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using System.Windows.Ink;

namespace Com.Zenvelin.Internal.Ink
{
    class DoubleHeadInkStrokeBuilder:InkStrokeBuilder
    {
        public DoubleHeadInkStrokeBuilder()
            : base()
        {
        }
        public override void Redraw()
        {
            int headIndex = 0;
            if (_stylusPoints.Count > InkConstants.RearPointCount)
            {
                // Example: 9 queued points and a RearPointCount of 4 give headIndex 5; with 4 or
                // fewer points, the taper starts at point 0.
                headIndex = _stylusPoints.Count - InkConstants.RearPointCount;
            }
            if (_stylusPoints.Count > 0)
            {
                #region 前置压感处理,这一段将会改变原始点的压感，因此需要在其后面的分段算法开始之前
                for (int i = 0; i < headIndex; i++)
                {
                    StylusPoint stylusPoint = _stylusPoints[i];
                    stylusPoint.PressureFactor = 0.5f;
                    _stylusPoints[i] = stylusPoint;//更改压感
                }
                double pointsLenth = StrokeNodeOperations.GetPointLength(_stylusPoints, headIndex);//头部距离
                // The step is scaled from 1 rather than from the 0.5 start, so over the reported
                // length the raw value would fall by 1 - MinHeadScal, and the clamp below sets the
                // end value.
                double tipMaxScale = ((double)1 - (double)InkConstants.MinHeadScal) / pointsLenth;//单位长度减少的压感值
                StylusPoint sp = _stylusPoints[headIndex];
                sp.PressureFactor = 0.5f;//这里与其他部分的压感设置对比，在于为了保证与其他部分的压感平滑过渡
                _stylusPoints[headIndex] = sp;

                for (int i = headIndex + 1; i < _stylusPoints.Count; i++)
                {
                    StylusPoint mystylus = _stylusPoints[i];

                    Vector vect = mystylus.ToPoint() - sp.ToPoint();
                    double vectLength = vect.Length;//点距离

                    if (vectLength == 0)
                    {
                        mystylus.PressureFactor = sp.PressureFactor;
                        _stylusPoints[i] = mystylus;
                    }
                    else
                    {
                        // Floor example: a Height of 20 keeps pressure at or above 0.05. Repeated
                        // positions copy the previous pressure and leave the reference point
                        // unchanged.
                        mystylus.PressureFactor = (float)Math.Max(sp.PressureFactor - tipMaxScale * vectLength, (double)1 / DrawingAttributes.Height);
                        _stylusPoints[i] = mystylus;
                        sp = mystylus;
                    }
                }
                #endregion
            }
            base.Redraw();
        }
    }
}
