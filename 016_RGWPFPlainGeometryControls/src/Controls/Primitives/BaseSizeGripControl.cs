/*
 * The mouse and stylus handlers share StartDrag and EndDrag, so both inputs feed the same three
 * hooks. isDragging stops a second press from restarting a drag that is already under way. A drag
 * can start only while SizeGrip.Instance has both a Target and an Owner. Pointer capture keeps
 * moves arriving after the pointer leaves the small part.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RG.WPF.PlainGeometry.Controls.Primitives
{
    /// <summary>
    /// A part of the selection grip on the grip's canvas (SizeGrip.Instance.Owner). Location is
    /// its top-left there. On a part that called EnableDrag, a drag (mouse or pen) is reported in
    /// the canvas's coordinates through DragStarted, DragDelta and DragCompleted.
    /// </summary>
    public class BaseSizeGripControl : Control
    {
        private Point location;
        /// <summary>
        /// True from StartDrag until EndDrag.
        /// </summary>
        private bool isDragging;
        private bool dragEnabled;

        public Point Location
        {
            get { return location; }
            set
            {
                location = value;
                // Canvas.Left and Canvas.Top take effect only while the part sits directly on a
                // Canvas.
                Canvas.SetLeft(this, value.X);
                Canvas.SetTop(this, value.Y);
            }
        }

        protected void EnableDrag()
        {
            dragEnabled = true;
        }

        /// <summary>
        /// The hooks are empty here; a part overrides only the ones it needs.
        /// </summary>
        protected virtual void DragStarted(Point point)
        {
        }

        protected virtual void DragDelta(Point point)
        {
        }

        protected virtual void DragCompleted()
        {
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (StartDrag(e.GetPosition(SizeGrip.Instance.Owner)))
            {
                CaptureMouse();
                e.Handled = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Moves count only while this part still holds the mouse capture.
            if (isDragging && IsMouseCaptured)
            {
                DragDelta(e.GetPosition(SizeGrip.Instance.Owner));
                e.Handled = true;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (isDragging)
            {
                ReleaseMouseCapture();
                EndDrag();
                e.Handled = true;
            }
        }

        protected override void OnStylusDown(StylusDownEventArgs e)
        {
            base.OnStylusDown(e);
            if (StartDrag(e.GetPosition(SizeGrip.Instance.Owner)))
            {
                Stylus.Capture(this);
                e.Handled = true;
            }
        }

        protected override void OnStylusMove(StylusEventArgs e)
        {
            base.OnStylusMove(e);
            if (isDragging)
            {
                DragDelta(e.GetPosition(SizeGrip.Instance.Owner));
                e.Handled = true;
            }
        }

        protected override void OnStylusUp(StylusEventArgs e)
        {
            base.OnStylusUp(e);
            if (isDragging)
            {
                Stylus.Capture(null);
                EndDrag();
                e.Handled = true;
            }
        }

        private bool StartDrag(Point point)
        {
            // Refusing here leaves the event unhandled, so a press on a part that cannot drag
            // bubbles on to its containers.
            if (!dragEnabled || isDragging || SizeGrip.Instance.Target == null || SizeGrip.Instance.Owner == null)
            {
                return false;
            }
            isDragging = true;
            // The press position is the drag's start, in the owner canvas's coordinates, the same
            // space DragDelta receives.
            DragStarted(point);
            return true;
        }

        private void EndDrag()
        {
            // The flag is cleared before DragCompleted runs, so the drag counts as over even if
            // that hook throws.
            isDragging = false;
            DragCompleted();
        }
    }
}
