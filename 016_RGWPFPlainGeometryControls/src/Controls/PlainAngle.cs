/*
 * Shows the angle between the two edges at one polygon vertex as a clickable label on the shape's
 * canvas. UpdateAngle measures the angle from the vertex to its two neighbours, marks the vertex
 * as a right angle when it is within half a degree of 90, and calls UpdateLocation to place the
 * label along the bisector. OnRender draws the rounded value or a question mark. A click builds a
 * ChangeAngleVisible operation, applies it through the vertex and hands it to the owner to record.
 */
using RG.WPF.PlainGeometry.Model;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RG.WPF.PlainGeometry.Controls
{
    /// <summary>
    /// The angle at a polygon's vertex, in whole degrees, shown inside the shape beside the
    /// vertex. A click hides or shows its value (one undo step).
    /// </summary>
    public class PlainAngle : PlainControl
    {
        /// <summary>
        /// Distance from the vertex to the label's centre along the bisector, in the shape's
        /// coordinates.
        /// </summary>
        private const double LabelDistance = 36;
        private readonly BasePlainGeometry owner;
        private readonly PlainPoint vertex;
        /// <summary>
        /// The user's show/hide choice, kept apart from Visibility, which starts Collapsed and
        /// decides whether the label appears at all.
        /// </summary>
        private Visibility angleVisibility = Visibility.Visible;

        public PlainAngle(BasePlainGeometry owner, PlainPoint vertex) : base(owner)
        {
            this.owner = owner;
            this.vertex = vertex;
            Width = 56;
            Height = 28;
            // No angle is worked out here; PlainPoint.InitAngleValue or UpdateAngle does that once
            // the neighbouring vertices exist.
            Visibility = Visibility.Collapsed;
            Cursor = Cursors.Hand;
        }

        /// <summary>
        /// The angle in degrees, 0 to 180.
        /// </summary>
        public double Angle { get; private set; }

        /// <summary>
        /// Whether the value is shown (the user's choice); Visibility shows the whole mark.
        /// </summary>
        public Visibility AngleVisibility
        {
            get { return angleVisibility; }
            set
            {
                angleVisibility = value;
                // Only the drawn text depends on this, so a redraw is enough.
                InvalidateVisual();
            }
        }

        public void UpdateAngle(bool refresh)
        {
            // A vertex missing a neighbour on either side keeps its previous Angle; whether an
            // index past either end wraps around is decided by TryGetPlainPoint.
            if (!owner.TryGetPlainPoint(vertex.Index - 1, out PlainPoint before) || !owner.TryGetPlainPoint(vertex.Index + 1, out PlainPoint after))
            {
                return;
            }
            // AngleBetween gives a signed value between -180 and 180, so the absolute value never
            // exceeds 180. Example: before at (10,0), vertex at (0,0), after at (0,10) gives 90.
            Angle = Math.Abs(Vector.AngleBetween(before.Point - vertex.Point, after.Point - vertex.Point));
            // The tolerance is half a degree: 89.6 counts as right (0.4 off), 89.4 does not (0.6
            // off).
            vertex.IsRightAngle = Math.Abs(Angle - 90) < 0.5;
            UpdateLocation();
            InvalidateVisual();
        }

        /// <summary>
        /// Places the label on the bisector of the angle, inside the shape.
        /// </summary>
        public void UpdateLocation()
        {
            if (!owner.TryGetPlainPoint(vertex.Index - 1, out PlainPoint before) || !owner.TryGetPlainPoint(vertex.Index + 1, out PlainPoint after))
            {
                return;
            }
            Vector a = before.Point - vertex.Point;
            Vector b = after.Point - vertex.Point;
            a.Normalize();
            b.Normalize();
            // The sum of two unit vectors points along the bisector of the angle between them.
            Vector bisector = a + b;
            // At 180 degrees the unit vectors cancel out, so the label goes along the
            // perpendicular (-a.Y, a.X) of the first edge instead.
            if (bisector.Length < 1e-6)
            {
                bisector = new Vector(-a.Y, a.X);
            }
            bisector.Normalize();
            Point center = vertex.Point + bisector * LabelDistance;
            // Canvas offsets set the top-left corner, so half the size is subtracted to centre the
            // 56 by 28 label on the bisector point.
            Canvas.SetLeft(this, center.X - Width / 2);
            Canvas.SetTop(this, center.Y - Height / 2);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The transparent fill makes the whole label hit-testable rather than only the glyphs,
            // so a click anywhere on it reaches the handlers.
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
            // A hidden value shows as "?" rather than vanishing. Math.Round rounds halves to even,
            // so 59.5 shows 60 and 60.5 also shows 60.
            string text = AngleVisibility == Visibility.Visible ? Math.Round(Angle).ToString(CultureInfo.InvariantCulture) + "°" : "?";
            FormattedText formatted = new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 18,
                new SolidColorBrush(Color.FromRgb(0x18, 0x90, 0xFF)), VisualTreeHelper.GetDpi(this).PixelsPerDip);
            drawingContext.DrawText(formatted, new Point((ActualWidth - formatted.Width) / 2, (ActualHeight - formatted.Height) / 2));
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            Toggle();
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // The press is handled as well, so it does not bubble up to the containing elements.
            e.Handled = true;
        }

        private void Toggle()
        {
            // Old is the state before the click and New its opposite; the change goes through the
            // vertex rather than setting AngleVisibility directly.
            Operation step = new Operation(OperationType.ChangeAngleVisible) { PointIndex = vertex.Index };
            step.ChangedAnlgeVisible.Old = AngleVisibility == Visibility.Visible;
            step.ChangedAnlgeVisible.New = !step.ChangedAnlgeVisible.Old;
            vertex.SwitchAngleVisible(step.ChangedAnlgeVisible.New);
            // Recorded after the change is applied, so the step describes what has already
            // happened.
            owner.RecordOperation(step);
        }
    }
}
