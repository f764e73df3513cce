using System.Windows.Media;

namespace Com.Zenvelin.Internal.Ink
{
    /// <summary>
    /// One live stroke: its pen, brush, the container its segments go into, and its builder.
    /// </summary>
    internal class StrokeInfo
    {
        public InkRendererInfo InkRenderInfo { get; set; }

        public PenDrawingAttributes DrawingAttributes { get; set; }

        public ContainerVisual StrokeRTICV { get; set; }

        public SolidColorBrush FillBrush { get; set; }
    }
}
