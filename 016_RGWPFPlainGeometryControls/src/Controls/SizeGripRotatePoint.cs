/*
 * Lets the user move the selected shape's rotation centre by dragging a cross-hair. At drag start
 * it remembers the shape's RotateCenter. Each move puts the cross-hair at the pointer and stores
 * the centre on the shape twice: mapped back through the inverse of the grip's matrix, and in the
 * shape's local frame via the screen. At the end one RotatePoint step is recorded if the centre
 * moved. The rotation handler reads this control's Location as the centre it turns about.
 */
using RG.WPF.PlainGeometry.Controls.Primitives;
using RG.WPF.PlainGeometry.Model;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace RG.WPF.PlainGeometry.Controls
{
    /// <summary>
    /// The selected shape's rotation centre, shown as a cross-hair; Location is its centre on the
    /// grip's canvas. Dragging it moves the centre (one undo step).
    /// </summary>
    public class SizeGripRotatePoint : BaseSizeGripControl
    {
        private const double Size = 20;
        private BasePlainGeometry target;
        private Point oldCenter;

        public SizeGripRotatePoint()
        {
            Width = Height = Size;
            EnableDrag();
            // Shifts the drawing by half its size so Location marks the cross-hair's middle, not
            // its top-left corner.
            RenderTransform = new TranslateTransform(-Size / 2, -Size / 2);
            Cursor = Cursors.SizeAll;
        }

        /// <summary>
        /// True while the shape is turning about this point.
        /// </summary>
        public bool IsRotating { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Pen pen = new Pen(new SolidColorBrush(Color.FromRgb(0x18, 0x90, 0xFF)), 2);
            drawingContext.DrawEllipse(Brushes.White, pen, new Point(Size / 2, Size / 2), Size / 2 - 1, Size / 2 - 1);
            // The cross lines stop 3 pixels short of each edge to stay inside the ring.
            drawingContext.DrawLine(pen, new Point(Size / 2, 3), new Point(Size / 2, Size - 3));
            drawingContext.DrawLine(pen, new Point(3, Size / 2), new Point(Size - 3, Size / 2));
        }

        protected override void DragStarted(Point point)
        {
            target = SizeGrip.Instance.Target;
            oldCenter = target.RotateCenter;
            target.Mode = PlainGeometryMode.RotatePoint;
        }

        protected override void DragDelta(Point point)
        {
            Location = point;
            // Matrix is a struct, so inverting this copy leaves the grip's own matrix unchanged.
            Matrix inverse = SizeGrip.Instance.Matrix;
            // A matrix with no inverse would make Invert throw, so it is then used as it is.
            if (inverse.HasInverse)
            {
                inverse.Invert();
            }
            target.RotateCenter = inverse.Transform(point);
            target.LocalRotateCenter = target.ScreenToLocal(SizeGrip.Instance.Owner.PointToScreen(point));
            // The same flag is a field of BasePlainSaveInfo.
            target.IsRotatePointChanged = true;
        }

        protected override void DragCompleted()
        {
            target.Mode = PlainGeometryMode.Selected;
            // Point equality is exact; a click without movement records nothing.
            if (target.RotateCenter != oldCenter)
            {
                Operation step = new Operation(OperationType.RotatePoint);
                step.RotateAtPoint.Old = oldCenter;
                step.RotateAtPoint.New = target.RotateCenter;
                target.RecordOperation(step);
            }
        }
    }
}
