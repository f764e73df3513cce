/*
 * Tapers pressure on the last RearPointCount queued points before the base builder redraws.
 * Earlier points are set to 0.5, and UpdateHeadPressFactor lowers pressure from 0.5 by the
 * distance travelled from headIndex onward.
 */
using System.Windows.Input;
using System.Windows;
using System.Windows.Ink;

namespace Com.Zenvelin.Internal.Ink
{
    class HeadInkStrokeBuilder : InkStrokeBuilder
    {
        public HeadInkStrokeBuilder()
            : base()
        {
        }

        /// <summary>
        /// 重绘
        /// </summary>
        public override void Redraw()
        {
            int headIndex = 0;
            if (_stylusPoints.Count > InkConstants.RearPointCount)
            {
                // With RearPointCount or fewer points, headIndex stays 0 and the whole queue is
                // tapered.
                headIndex = _stylusPoints.Count - InkConstants.RearPointCount;
            }
            if (_stylusPoints.Count > 0)
            {
                #region 前置压感处理，这一段将会改变原始点的压感，因此需要在其后面的分段算法开始之前

                for (int i = 0; i < headIndex; i++)
                {
                    StylusPoint stylusPoint = _stylusPoints[i];
                    stylusPoint.PressureFactor = 0.5f;//首压
                    _stylusPoints[i] = stylusPoint;
                }
                InkStrokeBuilder.UpdateHeadPressFactor(_stylusPoints, headIndex);
                #endregion
            }
            base.Redraw();
        }


    }
}
