using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Com.Zenvelin
{
    /// <summary>
    /// Draws an element centred on the pointer over the adorner layer: a dragged item, or a tool
    /// cursor. The pointer is InputDevice when it is a stylus, else the mouse (read from Windows,
    /// so it is right during a drag). Call the layer's Update when the pointer moves.
    /// </summary>
    public class DragDropAdorner : Adorner
    {
        private readonly FrameworkElement draggedElement;

        public DragDropAdorner(UIElement parent) : base(parent)
        {
            draggedElement = parent as FrameworkElement;
            IsHitTestVisible = false;
        }

        public InputDevice InputDevice { get; set; }

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT point);

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (draggedElement == null)
            {
                return;
            }
            Point position;
            if (InputDevice is StylusDevice stylus)
            {
                position = stylus.GetPosition(this);
            }
            else if (GetCursorPos(out POINT screen) && PresentationSource.FromVisual(this) != null)
            {
                position = PointFromScreen(new Point(screen.X, screen.Y));
            }
            else
            {
                return;
            }
            double width = draggedElement.ActualWidth;
            double height = draggedElement.ActualHeight;
            drawingContext.DrawRectangle(new VisualBrush(draggedElement), null, new Rect(position.X - width / 2, position.Y - height / 2, width, height));
        }
    }
}
