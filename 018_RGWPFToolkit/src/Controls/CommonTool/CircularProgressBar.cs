/*
 * Draws a progress ring directly in OnRender, with no template. The three properties are
 * registered with AffectsRender, so any change to Value, BorderStroke or Background redraws it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RG.WPF.Toolkit.Controls.CommonTool
{
    /// <summary>
    /// A ring: its track in BorderStroke and, over it, an arc in Background for Value percent,
    /// from twelve o'clock clockwise.
    /// </summary>
    public class CircularProgressBar : Control
    {
        /// <summary>
        /// The stroke is centred on the radius, so the radius is reduced by this thickness to keep
        /// the ring inside the control.
        /// </summary>
        private const double RingThickness = 10;

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(double), typeof(CircularProgressBar),
                new FrameworkPropertyMetadata(100.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty BorderStrokeProperty =
            DependencyProperty.Register(nameof(BorderStroke), typeof(Brush), typeof(CircularProgressBar),
                new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromRgb(0xD9, 0xD9, 0xD9)), FrameworkPropertyMetadataOptions.AffectsRender));

        static CircularProgressBar()
        {
            BackgroundProperty.OverrideMetadata(typeof(CircularProgressBar),
                new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromRgb(0x18, 0x90, 0xFF)), FrameworkPropertyMetadataOptions.AffectsRender));
        }

        /// <summary>
        /// Percent done, 0 to 100.
        /// </summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public Brush BorderStroke
        {
            get { return (Brush)GetValue(BorderStrokeProperty); }
            set { SetValue(BorderStrokeProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // For example, 100 by 80 gives (80 - 10) / 2 = 35; a control 10 or less on its short
            // side draws nothing.
            double radius = (Math.Min(ActualWidth, ActualHeight) - RingThickness) / 2;
            if (radius <= 0)
            {
                return;
            }
            Point center = new Point(ActualWidth / 2, ActualHeight / 2);
            drawingContext.DrawEllipse(null, new Pen(BorderStroke, RingThickness), center, radius, radius);
            // Values outside 0 to 100 are clamped. At 0, or with no Background, only the track is
            // drawn.
            double value = Math.Max(0, Math.Min(100, Value));
            if (value <= 0 || Background == null)
            {
                return;
            }
            Pen pen = new Pen(Background, RingThickness) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
            // A full circle is drawn as an ellipse because an arc whose start and end points
            // coincide draws nothing.
            if (value >= 100)
            {
                drawingContext.DrawEllipse(null, pen, center, radius, radius);
                return;
            }
            // For example, 25 gives an angle of π/2, so the end point is (cx + r, cy), at three
            // o'clock.
            double angle = value / 100 * 2 * Math.PI;
            Point start = new Point(center.X, center.Y - radius);
            Point end = new Point(center.X + radius * Math.Sin(angle), center.Y - radius * Math.Cos(angle));
            StreamGeometry arc = new StreamGeometry();
            using (StreamGeometryContext context = arc.Open())
            {
                context.BeginFigure(start, false, false);
                // The arc is flagged as large above 50, so values past half draw the long way
                // round.
                context.ArcTo(end, new Size(radius, radius), 0, value > 50, SweepDirection.Clockwise, true, false);
            }
            // The geometry is frozen because it is not changed after drawing.
            arc.Freeze();
            drawingContext.DrawGeometry(null, pen, arc);
        }
    }
}
