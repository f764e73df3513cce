using RG.WPF.PlainGeometry.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RG.WPF.PlainGeometry.Controls
{
    /// <summary>
    /// A vertex of a plane shape: a round handle on the shape's canvas that drags the vertex
    /// (one undo step per drag), with the angle shown at it.
    /// </summary>
    public class PlainPoint : PlainControl
    {
        private const double HandleSize = 24;
        private readonly BasePlainGeometry owner;
        private Point point;
        private Point dragStart;
        private bool isDragging;

        public PlainPoint(BasePlainGeometry owner, int index, Point point) : base(owner)
        {
            this.owner = owner;
            Index = index;
            Width = Height = HandleSize;
            Visibility = Visibility.Collapsed;
            Cursor = Cursors.Hand;
            AngleValue = new PlainAngle(owner, this);
            Point = point;
        }

        public int Index { get; private set; }

        /// <summary>
        /// The angle at this vertex.
        /// </summary>
        public PlainAngle AngleValue { get; private set; }

        /// <summary>
        /// The vertex in the shape's coordinates; the handle is centred on it.
        /// </summary>
        public Point Point
        {
            get { return point; }
            set
            {
                point = value;
                Canvas.SetLeft(this, point.X - HandleSize / 2);
                Canvas.SetTop(this, point.Y - HandleSize / 2);
            }
        }

        public Point WorldPoint
        {
            get { return LocalToWorld(Point); }
        }

        /// <summary>
        /// Puts the angle on the shape's canvas (polygons only) and works it out.
        /// </summary>
        public void InitAngleValue()
        {
            if (AngleValue.Parent == null)
            {
                Canvas.Children.Add(AngleValue);
            }
            UpdateAngle(false);
        }

        /// <summary>
        /// Moves the vertex; with updateAngle its angle and its neighbours' are worked out again.
        /// </summary>
        public void UpdatePoint(Point newPoint, bool updateAngle)
        {
            Point = newPoint;
            if (updateAngle)
            {
                UpdateAngle(true);
            }
        }

        /// <summary>
        /// Works out the angle at this vertex; withNeighbours also at the two next to it.
        /// </summary>
        public void UpdateAngle(bool withNeighbours)
        {
            AngleValue.UpdateAngle(withNeighbours);
            if (withNeighbours && owner.TryGetPlainPoint(Index - 1, out PlainPoint before) && owner.TryGetPlainPoint(Index + 1, out PlainPoint after))
            {
                before.AngleValue.UpdateAngle(false);
                after.AngleValue.UpdateAngle(false);
            }
        }

        /// <summary>
        /// Puts the angle label back beside the vertex.
        /// </summary>
        public void AdjustPoints()
        {
            AngleValue.UpdateLocation();
        }

        public void SwitchAngleVisible(bool visible)
        {
            AngleValue.AngleVisibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawEllipse(Brushes.White, new Pen(new SolidColorBrush(Color.FromRgb(0x18, 0x90, 0xFF)), 3),
                new Point(HandleSize / 2, HandleSize / 2), HandleSize / 2 - 2, HandleSize / 2 - 2);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            StartDrag();
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (isDragging && IsMouseCaptured)
            {
                Drag(e.GetPosition(Canvas));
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
            StartDrag();
            Stylus.Capture(this);
            e.Handled = true;
        }

        protected override void OnStylusMove(StylusEventArgs e)
        {
            base.OnStylusMove(e);
            if (isDragging)
            {
                Drag(e.GetPosition(Canvas));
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

        private void StartDrag()
        {
            isDragging = true;
            dragStart = Point;
            owner.Mode = PlainGeometryMode.DragPoint;
            owner.IsOperating = true;
        }

        private void Drag(Point position)
        {
            UpdatePoint(position, true);
            owner.UpdateGeometryData(this);
        }

        /// <summary>
        /// The shape's frame is moved back to its bound's corner and the drag recorded: DragOffset
        /// is that move, DragPoint the vertex before (old frame) and after (new frame).
        /// </summary>
        private void EndDrag()
        {
            isDragging = false;
            Operation step = new Operation(OperationType.DragPoint) { PointIndex = Index };
            step.DragPoint.Old = dragStart;
            Rect bound = owner.UpdateBound();
            Vector offset = (Vector)bound.Location;
            owner.AdjustPoints(offset);
            step.DragOffset = offset;
            step.DragPoint.New = Point;
            foreach (PlainPoint plainPoint in owner.PlainPoints)
            {
                plainPoint.UpdateAngle(false);
            }
            owner.IsOperating = false;
            owner.Mode = PlainGeometryMode.Selected;
            if (step.DragPoint.New != step.DragPoint.Old || offset != default(Vector))
            {
                owner.RecordOperation(step);
            }
        }
    }
}
