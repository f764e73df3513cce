/*
 * Pen builder that applies the soft pressure formula to each released segment and to the queued
 * tail, then tapers the last RearPointCount points. AddPoint runs UpdateSoftPressFactor on a
 * released segment, starting from prePenWidth, and stores the pressure it ends with. Redraw runs
 * the same formula on queue points before headIndex. UpdateHeadPressFactor then tapers from
 * headIndex, starting at the pressure reached, and isFirstPoint turns false after the first
 * Redraw.
 */
using System;
using System.Windows.Input;
using System.Windows;

namespace Com.Zenvelin.Internal.Ink
{
    class SoftPlusInkStrokeBuilder : InkStrokeBuilder
    {
        System.Boolean isFirstPoint = true;
        float prePenWidth = 0.5f;
        public SoftPlusInkStrokeBuilder()
            : base()
        { }

        /// <summary>
        /// 加点
        /// </summary>
        /// <param name="stylusPoint"></param>
        /// <returns></returns>
        public override StylusPointCollection AddPoint(StylusPoint stylusPoint)
        {
            try
            {
                StylusPointCollection result = base.AddPoint(stylusPoint);
                if (result != null)
                {
                    // The segment's first point is forced to the previous segment's end pressure,
                    // so released segments join without a jump in pressure.
                    prePenWidth = UpdateSoftPressFactor(result, this.DrawingAttributes.Width, prePenWidth, -1, isFirstPoint);                    
                }
                return result;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            return null;
        }

        /// <summary>
        /// 重绘
        /// </summary>
        public override void Redraw()
        {
            if (this._stylusPoints.Count > 0)
            {
                try
                {
                    int headIndex = 0;
                    if (_stylusPoints.Count > InkConstants.RearPointCount)
                    {
                        // Example: 9 queued points and a RearPointCount of 4 give headIndex 5.
                        // Points 1 to 4 get soft pressures, point 5 takes the pressure reached,
                        // and points 6 to 8 taper from it.
                        headIndex = _stylusPoints.Count - InkConstants.RearPointCount;
                    }

                    if (_stylusPoints.Count > 0)
                    {
                        #region 软性毛笔画笔

                        float preUpPressFactor = InkStrokeBuilder.UpdateSoftPressFactor(
                            this._stylusPoints, this.DrawingAttributes.Width, prePenWidth, headIndex, isFirstPoint);

                        isFirstPoint = false;

                        InkStrokeBuilder.UpdateHeadPressFactor(this._stylusPoints, headIndex, preUpPressFactor);

                        #endregion
                    }

                    // An empty queue skips drawing entirely. Inside the try, an exception from
                    // either pressure pass or from the draw is written to the console instead of
                    // propagating.
                    base.Redraw();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
        }
    }
}
