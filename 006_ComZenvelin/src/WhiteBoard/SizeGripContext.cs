using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// The frame and handles around the canvas's selected atom (plain geometry cards have the
    /// SizeGrip of RG.WPF.PlainGeometry instead). Handles are numbered as the canvas's cursors
    /// are: 0 turns the atom, 1-9 are the cells of a 3x3 grid over its bounds (1 top left, 2 top,
    /// 3 top right, 4 left, 6 right, 7 bottom left, 8 bottom, 9 bottom right; no 5). Resize
    /// handles show for Resizable atoms (corners only for KeepScale ones), the turn handle for
    /// CanRotate ones. A drag changes the atom as it goes and is stored as one update (undo and
    /// sync) when it ends. The frame lives in the canvas's ToolCanvas and follows the atom every
    /// frame, so moves, zoom, undo and remote updates carry it along.
    /// </summary>
    public class SizeGripContext
    {
        private const double GripSize = 10;
        private const double RotateGripDistance = 24;
        private const double MinSize = 10;

        private readonly Polygon frame = new Polygon { IsHitTestVisible = false, StrokeThickness = 1 };
        private readonly Border[] grips = new Border[10];
        private IAtom atom;
        private bool tracking;

        // the drag in progress
        private int dragIndex = -1;
        private Rect dragBound;
        private Matrix dragInverse;
        private Point dragCenter;
        private double dragAngle;
        private double dragRotate;
        private bool dragChanged;

        public SizeGripContext()
        {
            for (int i = 0; i < grips.Length; i++)
            {
                if (i == 5)
                {
                    continue;
                }
                var grip = new Border
                {
                    Width = GripSize,
                    Height = GripSize,
                    Background = Brushes.White,
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(i == 0 ? GripSize / 2 : 0),
                    Tag = i,
                    Cursor = GripCursor(i)
                };
                grip.StylusDown += Grip_StylusDown;
                grip.StylusMove += Grip_StylusMove;
                grip.StylusUp += Grip_StylusUp;
                grip.MouseLeftButtonDown += Grip_MouseLeftButtonDown;
                grip.MouseMove += Grip_MouseMove;
                grip.MouseLeftButtonUp += Grip_MouseLeftButtonUp;
                grips[i] = grip;
            }
        }

        public WhiteBoardCanvas OwnerCanvas { get; set; }

        /// <summary>
        /// Shows the frame around the canvas's SelectAtom, or hides it when there is none.
        /// </summary>
        public void OnSelectionChanged()
        {
            IAtom selected = OwnerCanvas?.SelectAtom;
            // An atom hidden while it is edited (the text tool) gets no frame either.
            if (selected == null || selected is BasePlainGeometryCard || selected.Visibility != Visibility.Visible)
            {
                Hide();
                return;
            }
            atom = selected;
            if (frame.Parent != OwnerCanvas.ToolCanvas)
            {
                (frame.Parent as Panel)?.Children.Remove(frame);
                OwnerCanvas.AddToolControl(frame);
                foreach (var grip in grips)
                {
                    if (grip != null)
                    {
                        (grip.Parent as Panel)?.Children.Remove(grip);
                        OwnerCanvas.AddToolControl(grip);
                    }
                }
            }
            // The tool layer is put above the atoms, or an atom would cover the handles on it.
            Panel.SetZIndex(OwnerCanvas.ToolCanvas, short.MaxValue);
            Brush brush = SR.GetValue("Brushes.Brand.Main") as Brush;
            frame.Stroke = brush;
            foreach (var grip in grips)
            {
                if (grip != null)
                {
                    grip.BorderBrush = brush;
                    grip.Visibility = ShowsGrip((int)grip.Tag) ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            frame.Visibility = Visibility.Visible;
            Layout();
            if (!tracking)
            {
                tracking = true;
                CompositionTarget.Rendering += OnRendering;
            }
        }

        private void Hide()
        {
            atom = null;
            frame.Visibility = Visibility.Collapsed;
            foreach (var grip in grips)
            {
                if (grip != null)
                {
                    grip.Visibility = Visibility.Collapsed;
                }
            }
            if (tracking)
            {
                tracking = false;
                CompositionTarget.Rendering -= OnRendering;
            }
        }

        private bool ShowsGrip(int index)
        {
            if (index == 0)
            {
                return atom.CanRotate;
            }
            if (!atom.Resizable)
            {
                return false;
            }
            return !atom.KeepScale || index == 1 || index == 3 || index == 7 || index == 9;
        }

        private static Cursor GripCursor(int index)
        {
            switch (index)
            {
                case 0:
                    return Cursors.Hand;
                case 1:
                case 9:
                    return Cursors.SizeNWSE;
                case 2:
                case 8:
                    return Cursors.SizeNS;
                case 3:
                case 7:
                    return Cursors.SizeNESW;
                default:
                    return Cursors.SizeWE;
            }
        }

        /// <summary>
        /// Atom (page) space to canvas: the atom's own matrix, then the page's.
        /// </summary>
        private Matrix AtomToCanvas()
        {
            Matrix m = atom.ScaleMatrix;
            if (atom.PagePara != null)
            {
                m.Append(atom.PagePara.Matrix);
            }
            return m;
        }

        private static Point Cell(Rect bound, int index)
        {
            int col = (index - 1) % 3;
            int row = (index - 1) / 3;
            return new Point(bound.X + bound.Width * col / 2, bound.Y + bound.Height * row / 2);
        }

        private void OnRendering(object sender, EventArgs e)
        {
            if (OwnerCanvas == null || OwnerCanvas.SelectAtom != atom || atom.Visibility != Visibility.Visible)
            {
                OnSelectionChanged();
                return;
            }
            Layout();
        }

        private void Layout()
        {
            Rect bound = atom.Bound;
            if (bound.IsEmpty)
            {
                return;
            }
            Matrix m = AtomToCanvas();
            var points = new PointCollection { m.Transform(Cell(bound, 1)), m.Transform(Cell(bound, 3)), m.Transform(Cell(bound, 9)), m.Transform(Cell(bound, 7)) };
            if (!PointsEqual(frame.Points, points))
            {
                frame.Points = points;
            }
            for (int i = 1; i < grips.Length; i++)
            {
                if (grips[i] != null)
                {
                    Place(grips[i], m.Transform(Cell(bound, i)));
                }
            }
            // The turn handle sits outside the top edge, on the line from the centre through it.
            Point top = m.Transform(Cell(bound, 2));
            Vector up = top - m.Transform(new Point(bound.X + bound.Width / 2, bound.Y + bound.Height / 2));
            if (up.Length > 0)
            {
                up.Normalize();
            }
            Place(grips[0], top + up * RotateGripDistance);
        }

        private static bool PointsEqual(PointCollection a, PointCollection b)
        {
            if (a == null || a.Count != b.Count)
            {
                return false;
            }
            for (int i = 0; i < a.Count; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }
            return true;
        }

        private static void Place(Border grip, Point center)
        {
            Canvas.SetLeft(grip, center.X - GripSize / 2);
            Canvas.SetTop(grip, center.Y - GripSize / 2);
        }

        #region drag

        private void BeginDrag(Border grip, Point pt)
        {
            if (atom == null)
            {
                return;
            }
            dragIndex = (int)grip.Tag;
            dragBound = atom.Bound;
            Matrix m = AtomToCanvas();
            dragCenter = m.Transform(new Point(dragBound.X + dragBound.Width / 2, dragBound.Y + dragBound.Height / 2));
            m.Invert();
            dragInverse = m;
            dragAngle = Angle(pt);
            dragRotate = atom.Rotate;
            dragChanged = false;
        }

        private double Angle(Point pt)
        {
            return Math.Atan2(pt.Y - dragCenter.Y, pt.X - dragCenter.X) * 180 / Math.PI;
        }

        private void Drag(Point pt)
        {
            if (dragIndex < 0 || atom == null)
            {
                return;
            }
            if (dragIndex == 0)
            {
                atom.Rotate = dragRotate + Angle(pt) - dragAngle;
                atom.ScaleMatrix = Matrix.Identity;
                OwnerCanvas.RotateAtomUnionAtoms(atom);
            }
            else
            {
                atom.MoveTo(Resize(dragBound, dragIndex, dragInverse.Transform(pt), atom.KeepScale), dragIndex);
                if (atom.Rotate != 0)
                {
                    // A turned atom turns about its new centre.
                    atom.ScaleMatrix = Matrix.Identity;
                }
            }
            dragChanged = true;
            atom.Dirty = true;
            atom.InvalidateVisual();
        }

        /// <summary>
        /// The bounds after handle index is dragged to pt (in the atom's unturned page space): the
        /// handle's edges follow pt and the opposite edges stay, the size never below MinSize.
        /// With keepScale both sides grow by the larger of the two ratios.
        /// </summary>
        internal static Rect Resize(Rect bound, int index, Point pt, bool keepScale)
        {
            int col = (index - 1) % 3;
            int row = (index - 1) / 3;
            double left = bound.Left, top = bound.Top, right = bound.Right, bottom = bound.Bottom;
            if (col == 0)
            {
                left = Math.Min(pt.X, right - MinSize);
            }
            else if (col == 2)
            {
                right = Math.Max(pt.X, left + MinSize);
            }
            if (row == 0)
            {
                top = Math.Min(pt.Y, bottom - MinSize);
            }
            else if (row == 2)
            {
                bottom = Math.Max(pt.Y, top + MinSize);
            }
            if (keepScale && col != 1 && row != 1 && bound.Width > 0 && bound.Height > 0)
            {
                double scale = Math.Max((right - left) / bound.Width, (bottom - top) / bound.Height);
                double width = bound.Width * scale;
                double height = bound.Height * scale;
                if (col == 0)
                {
                    left = right - width;
                }
                else
                {
                    right = left + width;
                }
                if (row == 0)
                {
                    top = bottom - height;
                }
                else
                {
                    bottom = top + height;
                }
            }
            return new Rect(left, top, right - left, bottom - top);
        }

        private void EndDrag()
        {
            if (dragIndex < 0)
            {
                return;
            }
            dragIndex = -1;
            if (dragChanged && atom != null)
            {
                OwnerCanvas.OperaAtom(atom, ActionType.update);
                OwnerCanvas.RefleshSeletion();
            }
        }

        private void Grip_StylusDown(object sender, StylusDownEventArgs e)
        {
            // Handled, so the canvas does not take the press for its active tool.
            e.Handled = true;
            var grip = (Border)sender;
            BeginDrag(grip, e.GetPosition(OwnerCanvas));
            grip.CaptureStylus();
        }

        private void Grip_StylusMove(object sender, StylusEventArgs e)
        {
            if (((Border)sender).IsStylusCaptured)
            {
                e.Handled = true;
                Drag(e.GetPosition(OwnerCanvas));
            }
        }

        private void Grip_StylusUp(object sender, StylusEventArgs e)
        {
            var grip = (Border)sender;
            if (grip.IsStylusCaptured)
            {
                e.Handled = true;
                grip.ReleaseStylusCapture();
                EndDrag();
            }
        }

        private void Grip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // A stylus press is already handled by the stylus events.
            if (e.StylusDevice != null)
            {
                return;
            }
            var grip = (Border)sender;
            BeginDrag(grip, e.GetPosition(OwnerCanvas));
            grip.CaptureMouse();
        }

        private void Grip_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.StylusDevice == null && ((Border)sender).IsMouseCaptured)
            {
                e.Handled = true;
                Drag(e.GetPosition(OwnerCanvas));
            }
        }

        private void Grip_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var grip = (Border)sender;
            if (e.StylusDevice == null && grip.IsMouseCaptured)
            {
                e.Handled = true;
                grip.ReleaseMouseCapture();
                EndDrag();
            }
        }

        #endregion
    }
}
