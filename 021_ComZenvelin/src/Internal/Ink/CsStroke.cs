/*
 * Stroke subclass whose DrawCore fills a geometry built by InkOperation.CreateGeometry with a
 * solid brush of the attribute colour, with no outline pen. The as cast sends PenDrawingAttributes
 * instances to the CreateGeometry overload for that type; any other attributes use the base
 * overload.
 */
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;


namespace Com.Zenvelin.Internal.Ink
{
    internal class CsStroke : Stroke
    {
        public CsStroke(StylusPointCollection stylusPoints)
            : base(stylusPoints)
        { }

        protected override void DrawCore(System.Windows.Media.DrawingContext drawingContext, System.Windows.Ink.DrawingAttributes drawingAttributes)
        {
            Geometry geometry;
            Rect geoBounds;
            // 转为自定义笔的属性后，才能使用自定义笔的属性。
            var pda = drawingAttributes as PenDrawingAttributes;
            if (pda != null)
            {
                InkOperation.CreateGeometry(this.StylusPoints, pda, true, out geometry, out geoBounds);
            }
            else
            {
                InkOperation.CreateGeometry(this.StylusPoints, drawingAttributes, true, out geometry, out geoBounds);
            }

            SolidColorBrush brush = new SolidColorBrush(drawingAttributes.Color);
            // Frozen so the brush can no longer be changed once it is handed to the drawing
            // context.
            brush.Freeze();
            drawingContext.DrawGeometry(brush, null, geometry);

        }
    }
}
