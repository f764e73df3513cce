/*
 * Turns the selected shape while its rotation handle is dragged. DragStarted takes the shape and
 * the rotation centre from the shared SizeGrip, logs the shape's control points into a new
 * RotateGeometry step and marks the shape as operating. Each DragDelta turns the shape by the
 * signed angle the pointer swept about that centre since the last point that turned it.
 * DragCompleted logs the new control points and records the step only when the summed turn is not
 * zero, so DragStarted must run first to set target and step.
 */
using RG.WPF.PlainGeometry.Controls.Primitives;
using RG.WPF.PlainGeometry.Model;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace RG.WPF.PlainGeometry.Controls
{
    /// <summary>
    /// The rotation handle above the selection frame. Dragging it turns the selected shape about
    /// its rotation centre; the whole drag is one undo step.
    /// </summary>
    public class SizeGripRotateHandler : BaseSizeGripControl
    {
        private BasePlainGeometry target;
        /// <summary>
        /// The pending undo step, made at drag start and recorded or dropped at the end.
        /// </summary>
        private Operation step;
        private Point center;
        private Point lastPoint;
        /// <summary>
        /// Sum of the signed increments; turning 30 degrees one way and back 30 degrees sums to 0,
        /// and no step is recorded.
        /// </summary>
        private double turned;

        public SizeGripRotateHandler()
        {
            Width = 24;
            Height = 40;
            EnableDrag();
            Cursor = Cursors.Hand;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Brush blue = new SolidColorBrush(Color.FromRgb(0x18, 0x90, 0xFF));
            // The circle's diameter is the width, so the stem starts at y = ActualWidth; at 24 x
            // 40 that is a 24-pixel circle over a 16-pixel line.
            drawingContext.DrawLine(new Pen(blue, 2), new Point(ActualWidth / 2, ActualWidth), new Point(ActualWidth / 2, ActualHeight));
            drawingContext.DrawEllipse(Brushes.White, new Pen(blue, 2), new Point(ActualWidth / 2, ActualWidth / 2), ActualWidth / 2 - 1, ActualWidth / 2 - 1);
        }

        protected override void DragStarted(Point point)
        {
            target = SizeGrip.Instance.Target;
            // Read once per drag; it is in the same coordinates as the drag points, since both are
            // subtracted from each other below.
            center = SizeGrip.Instance.SizeGripRotatePoint.Location;
            lastPoint = point;
            turned = 0;
            step = new Operation(OperationType.RotateGeometry);
            target.LogControlPoints(step.ChangeControlPoints.Old);
            target.Mode = PlainGeometryMode.RotateHandler;
            target.IsOperating = true;
        }

        protected override void DragDelta(Point point)
        {
            // Signed degrees in -180..180 from the last point to this one; a pointer on the centre
            // gives 0 and is skipped.
            double angle = Vector.AngleBetween(lastPoint - center, point - center);
            if (double.IsNaN(angle) || angle == 0)
            {
                return;
            }
            lastPoint = point;
            turned += angle;
            // The centre is taken through the screen into the shape's local frame, because the
            // matrix is applied in local coordinates.
            Point localCenter = target.ScreenToLocal(SizeGrip.Instance.Owner.PointToScreen(center));
            Matrix matrix = Matrix.Identity;
            // Example: angle 15 at local centre (50, 50) maps (100, 50) to about (98.3, 62.9); the
            // matrix holds only this increment, not the total turned.
            matrix.RotateAt(angle, localCenter.X, localCenter.Y);
            target.RotateTo(matrix);
            SizeGrip.Instance.UpdateLayout();
        }

        protected override void DragCompleted()
        {
            // New points are logged for every drag, but the step is kept only when the shape
            // turned.
            target.LogControlPoints(step.ChangeControlPoints.New);
            target.IsOperating = false;
            target.Mode = PlainGeometryMode.Selected;
            if (turned != 0)
            {
                target.RecordOperation(step);
            }
            step = null;
        }
    }
}
