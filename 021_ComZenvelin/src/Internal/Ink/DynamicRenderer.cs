using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Input.StylusPlugIns;
using System.Windows.Media;

namespace Com.Zenvelin.Internal.Ink
{
    /// <summary>
    /// Draws the stroke in progress under each stylus with the current PenDrawingAttributes,
    /// through the pen's stroke builder (InkRenderer), into RootVisual. The points come on the pen
    /// thread and are drawn on the UI thread once processed; a stroke's live ink goes when its
    /// stylus lifts, after the control has collected the stroke.
    /// </summary>
    public class DynamicRenderer : StylusPlugIn
    {
        private readonly ContainerVisual rootVisual = new ContainerVisual();
        private readonly InkRenderer inkRenderer = new InkRenderer();
        private readonly Dictionary<int, StrokeInfo> strokes = new Dictionary<int, StrokeInfo>();
        /// <summary>
        /// Styluses down now, as the pen thread sees them, and those Reset has stopped until they
        /// lift.
        /// </summary>
        private readonly ConcurrentDictionary<int, bool> down = new ConcurrentDictionary<int, bool>();
        private readonly HashSet<int> stopped = new HashSet<int>();

        public PenDrawingAttributes DrawingAttributes { get; set; }

        public Visual RootVisual => rootVisual;

        /// <summary>
        /// False while a recognised shape is being dragged: no live ink is drawn.
        /// </summary>
        public bool CanRender { get; set; } = true;

        /// <summary>
        /// The writing-acceleration service draws the pens it accelerates (the ones
        /// InkControl.StartTurbo sends); live ink for them is then left to it.
        /// </summary>
        public bool IsSupportTurbo { get; set; }

        /// <summary>
        /// Drops the live ink of every stylus; the strokes under way, also one whose touch-down is
        /// still being handled, draw no more. Safe from any thread.
        /// </summary>
        public void Reset()
        {
            if (!rootVisual.Dispatcher.CheckAccess())
            {
                rootVisual.Dispatcher.BeginInvoke(new Action(Reset));
                return;
            }
            stopped.UnionWith(down.Keys);
            strokes.Clear();
            rootVisual.Children.Clear();
        }

        protected override void OnStylusDown(RawStylusInput rawStylusInput)
        {
            down[rawStylusInput.StylusDeviceId] = true;
            rawStylusInput.NotifyWhenProcessed(Tuple.Create(rawStylusInput.StylusDeviceId, rawStylusInput.GetStylusPoints()));
        }

        protected override void OnStylusMove(RawStylusInput rawStylusInput)
        {
            rawStylusInput.NotifyWhenProcessed(Tuple.Create(rawStylusInput.StylusDeviceId, rawStylusInput.GetStylusPoints()));
        }

        protected override void OnStylusUp(RawStylusInput rawStylusInput)
        {
            rawStylusInput.NotifyWhenProcessed(Tuple.Create(rawStylusInput.StylusDeviceId, rawStylusInput.GetStylusPoints()));
        }

        protected override void OnStylusDownProcessed(object callbackData, bool targetVerified)
        {
            var input = (Tuple<int, StylusPointCollection>)callbackData;
            PenDrawingAttributes drawingAttributes = DrawingAttributes;
            if (!targetVerified || !CanRender || stopped.Contains(input.Item1) || drawingAttributes == null || strokes.Count >= drawingAttributes.PenCount
                || (IsSupportTurbo && IsAccelerated(drawingAttributes.PenType)))
            {
                return;
            }
            SolidColorBrush brush = new SolidColorBrush(drawingAttributes.Color);
            brush.Freeze();
            StrokeInfo si = new StrokeInfo
            {
                InkRenderInfo = new InkRendererInfo(),
                DrawingAttributes = drawingAttributes,
                FillBrush = brush,
                StrokeRTICV = new ContainerVisual { Opacity = InkConstants.Opacity }
            };
            rootVisual.Children.Add(si.StrokeRTICV);
            strokes[input.Item1] = si;
            inkRenderer.InitStrokeTipBuilder(input.Item2, si);
        }

        protected override void OnStylusMoveProcessed(object callbackData, bool targetVerified)
        {
            var input = (Tuple<int, StylusPointCollection>)callbackData;
            if (CanRender && strokes.TryGetValue(input.Item1, out StrokeInfo si))
            {
                inkRenderer.RenderPackets(input.Item2, si);
            }
        }

        protected override void OnStylusUpProcessed(object callbackData, bool targetVerified)
        {
            var input = (Tuple<int, StylusPointCollection>)callbackData;
            down.TryRemove(input.Item1, out _);
            stopped.Remove(input.Item1);
            if (strokes.TryGetValue(input.Item1, out StrokeInfo si))
            {
                strokes.Remove(input.Item1);
                rootVisual.Children.Remove(si.StrokeRTICV);
            }
        }

        private static bool IsAccelerated(PenType penType)
        {
            return penType == PenType.Normal || penType == PenType.DoubleHeadLine || penType == PenType.Translucent
                || penType == PenType.StrokePlusLine;
        }
    }
}
