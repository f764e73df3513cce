using Com.Zenvelin.WhiteBoard.Tools;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// Shows the lasso (its DataContext is the canvas's LassoTool): the loop while it is drawn,
    /// and for a kept loop a dashed outline that can be dragged to move the selected strokes,
    /// with a popup holding the delete button.
    /// </summary>
    public class LassoControl : Canvas
    {
        private readonly Path outline;
        private readonly Popup popup;

        public LassoControl()
        {
            outline = new Path
            {
                StrokeThickness = 1.5,
                StrokeDashArray = new DoubleCollection { 4, 3 },
                Stroke = SR.GetValue("Brushes.Brand.Main") as Brush,
                Fill = Brushes.Transparent,
                Cursor = Cursors.SizeAll
            };
            outline.SetBinding(Path.DataProperty, new Binding(nameof(LassoTool.Outline)));
            // Only a kept loop takes presses; while one is drawn the presses go to the board.
            outline.SetBinding(IsHitTestVisibleProperty, new Binding(nameof(LassoTool.IsKeep)));
            outline.MouseLeftButtonDown += Outline_MouseLeftButtonDown;
            outline.MouseMove += Outline_MouseMove;
            outline.MouseLeftButtonUp += Outline_MouseLeftButtonUp;
            Children.Add(outline);

            var delete = new Button { Content = SR.GetString("删除"), Padding = new Thickness(12, 4, 12, 4) };
            delete.Click += (s, e) => (DataContext as LassoTool)?.DeleteSelection();
            popup = new Popup
            {
                PlacementTarget = outline,
                Placement = PlacementMode.Bottom,
                AllowsTransparency = true,
                StaysOpen = true,
                Child = delete
            };
            popup.SetBinding(Popup.IsOpenProperty, new Binding(nameof(LassoTool.IsKeep)));
            Children.Add(popup);
        }

        internal bool IsPopupMouseOver
        {
            get { return popup.IsOpen && (popup.Child.IsMouseOver || popup.Child.IsStylusOver); }
        }

        private void Outline_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handled, so the board does not start a new loop under the kept one.
            e.Handled = true;
            (DataContext as LassoTool)?.BeginMove(e.GetPosition(this));
            outline.CaptureMouse();
        }

        private void Outline_MouseMove(object sender, MouseEventArgs e)
        {
            if (outline.IsMouseCaptured)
            {
                e.Handled = true;
                (DataContext as LassoTool)?.MoveSelection(e.GetPosition(this));
            }
        }

        private void Outline_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (outline.IsMouseCaptured)
            {
                e.Handled = true;
                outline.ReleaseMouseCapture();
                (DataContext as LassoTool)?.EndMove();
            }
        }
    }
}
