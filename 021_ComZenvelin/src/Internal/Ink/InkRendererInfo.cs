/*
 * Per live stroke, picks the builder class that matches the pen type and gives it the stroke's
 * drawing attributes and fill brush. It adds the builder's stroke visual to the stroke's container
 * and keeps the builder in StrokeTipBuilder for the calls that follow.
 */
namespace Com.Zenvelin.Internal.Ink
{
    /// <summary>
    /// Holds the stroke builder of one live stroke.
    /// </summary>
    internal class InkRendererInfo
    {
        /// <summary>
        /// Null until RenderBegin runs. It is set last there, after the tip visual is already in
        /// the container.
        /// </summary>
        public IInkStrokeBuilder StrokeTipBuilder { get; private set; }

        /// <summary>
        /// Picks the builder of the stroke's pen and puts its tip visual into the stroke's
        /// container.
        /// </summary>
        public void RenderBegin(StrokeInfo si)
        {
            InkStrokeBuilder builder;
            // Pen types without a case here, such as Normal or Translucent, fall to the plain
            // InkStrokeBuilder.
            switch (si.DrawingAttributes.PenType)
            {
                case PenType.StrokeLine:
                    builder = new SoftInkStrokeBuilder();
                    break;
                case PenType.StrokePlusLine:
                    builder = new SoftPlusInkStrokeBuilder();
                    break;
                case PenType.HeadLine:
                    builder = new HeadInkStrokeBuilder();
                    break;
                case PenType.DoubleHeadLine:
                    builder = new DoubleHeadInkStrokeBuilder();
                    break;
                case PenType.HighlightPen:
                    builder = new HighlightPenInkStrokeBuilder();
                    break;
                case PenType.ChineseBrush:
                    builder = new ChineseBrushPenInkStrokeBuilder();
                    break;
                default:
                    builder = new InkStrokeBuilder();
                    break;
            }
            // Attributes and brush are assigned before CreateStroke is called.
            builder.DrawingAttributes = si.DrawingAttributes;
            builder.Brush = si.FillBrush;
            si.StrokeRTICV.Children.Add(builder.CreateStroke());
            StrokeTipBuilder = builder;
        }
    }
}
