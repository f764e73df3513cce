/*
 * Pen builder that recomputes the queue's pressures with the soft formula on every Redraw, using
 * the pen Height, before the base draws the tail. AddPoint carries the pressure of each released
 * segment's last point into prePenWidth. That point stays as the queue head, so the next soft pass
 * starts from the same value.
 */
using System;
using System.Windows.Input;

namespace Com.Zenvelin.Internal.Ink
{
    class SoftInkStrokeBuilder : InkStrokeBuilder
    {
        System.Boolean isFirstPoint = true;
        float prePenWidth = 0.5f;

        public SoftInkStrokeBuilder()
            : base()
        {
        }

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
                    prePenWidth = result[result.Count - 1].PressureFactor;
                    // isFirstPoint turns false once the first segment is released, so later soft
                    // passes no longer pass it as true.
                    isFirstPoint = false;
                }
                return result;
            }
            catch (Exception ex)
            {
                // An exception is written to the console and null is returned, so the caller sees
                // no segment for this point.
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
                UpdateSoftPressFactor(this._stylusPoints, this.DrawingAttributes.Height, prePenWidth, -1,isFirstPoint);
            }
            base.Redraw();
        }
    }
}
