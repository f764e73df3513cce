/*
 * Builder that keeps the base InkStrokeBuilder behaviour: both overrides only forward to the base,
 * so points are segmented and redrawn with the pressures they already carry.
 */
using System.Windows.Input;

namespace Com.Zenvelin.Internal.Ink
{
    class HighlightPenInkStrokeBuilder : InkStrokeBuilder
    {
        public HighlightPenInkStrokeBuilder():base()
        {}

        /// <summary>
        /// 加点
        /// </summary>
        /// <param name="stylusPoint"></param>
        /// <returns></returns>
        public override StylusPointCollection AddPoint(StylusPoint stylusPoint)
        {
            return base.AddPoint(stylusPoint);
        }
        /// <summary>
        /// 重绘
        /// </summary>
        public override void Redraw()
        {
            base.Redraw();
        }
    }
}
