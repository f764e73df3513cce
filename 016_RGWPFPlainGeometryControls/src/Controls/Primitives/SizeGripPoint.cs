/*
 * A corner handle that scales the target uniformly. DragStarted fixes the opposite corner as the
 * anchor, measures the start distance from this corner to it, and logs the shape's control points.
 * Each DragDelta projects the pointer onto the diagonal, turns the distance into a total scale and
 * applies only the change since the last move. DragCompleted logs the points again and records the
 * ScaleGeometry step only if the scale changed.
 */
using RG.WPF.PlainGeometry.Model;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace RG.WPF.PlainGeometry.Controls.Primitives
{
    /// <summary>
    /// A corner of the selection frame. Dragging it scales the selected shape evenly about the
    /// opposite corner (DingPoint) of the shape's box; the whole drag is one undo step.
    /// </summary>
    public class SizeGripPoint : BaseSizeGripControl
    {
        /// <summary>
        /// The smallest distance from the anchor along the diagonal, in canvas units, so the shape
        /// cannot collapse or pass through the anchor.
        /// </summary>
        private const double MinSize = 20;
        private BasePlainGeometry target;
        private Operation step;
        private Point anchor;
        private double startDistance;
        /// <summary>
        /// Total scale reached so far in this drag; each move builds its matrix from the ratio to
        /// this value.
        /// </summary>
        private double lastScale;

        public SizeGripPoint()
        {
            Width = Height = 16;
            EnableDrag();
            Cursor = System.Windows.Input.Cursors.SizeNWSE;
        }

        public SizeGripPointLocationType LocationType { get; set; }

        public SizeGripBound SizeGripBound { get; set; }

        /// <summary>
        /// The opposite corner, which stays put while this one is dragged.
        /// </summary>
        public SizeGripPoint DingPoint { get; set; }

        /// <summary>
        /// The two corners next to this one.
        /// </summary>
        public List<SizeGripPoint> OtherPoints { get; } = new List<SizeGripPoint>();

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Brushes.White, new Pen(new SolidColorBrush(Color.FromRgb(0x18, 0x90, 0xFF)), 2), new Rect(1, 1, ActualWidth - 2, ActualHeight - 2));
        }

        protected override void DragStarted(Point point)
        {
            target = SizeGrip.Instance.Target;
            Rect box = ShapeBox();
            anchor = Corner(box, DingPoint.LocationType);
            // Zero when the box has no size, and then DragDelta does nothing.
            startDistance = (Corner(box, LocationType) - anchor).Length;
            lastScale = 1;
            step = new Operation(OperationType.ScaleGeometry);
            target.LogControlPoints(step.ChangeControlPoints.Old);
            target.Mode = PlainGeometryMode.DragSizeGrip;
            target.IsOperating = true;
        }

        protected override void DragDelta(Point point)
        {
            if (startDistance <= 0)
            {
                return;
            }
            // The unit diagonal from the fixed corner to this one, taken from a unit box so it is
            // always at 45 degrees whatever the shape's proportions. For the bottom-right corner
            // against the top-left one it is about (0.707, 0.707).
            Vector diagonal = Corner(new Rect(0, 0, 1, 1), LocationType) - Corner(new Rect(0, 0, 1, 1), DingPoint.LocationType);
            diagonal.Normalize();
            // Vector times Vector is the dot product, so only movement along the diagonal counts.
            // Example: anchor (0,0) and pointer (100,60) give about 113.1; with a start distance
            // of 141.4 the scale is 0.8.
            double distance = Math.Max(MinSize, (point - anchor) * diagonal);
            double scale = distance / startDistance;
            // The anchor is in the grip canvas's coordinates. Going through screen coordinates
            // gives it in the shape's own frame, where the matrix is applied.
            Point localAnchor = target.ScreenToLocal(SizeGrip.Instance.Owner.PointToScreen(anchor));
            Matrix matrix = Matrix.Identity;
            // Example: a move from scale 1.2 to 1.5 applies 1.25, since 1.2 is already in place.
            matrix.ScaleAt(scale / lastScale, scale / lastScale, localAnchor.X, localAnchor.Y);
            lastScale = scale;
            target.ScaleTo(matrix);
            SizeGrip.Instance.UpdateLayout();
        }

        protected override void DragCompleted()
        {
            target.LogControlPoints(step.ChangeControlPoints.New);
            target.IsOperating = false;
            target.Mode = PlainGeometryMode.Selected;
            // A drag that ends at exactly its starting scale records no step.
            if (lastScale != 1)
            {
                target.RecordOperation(step);
            }
            step = null;
        }

        /// <summary>
        /// The shape's box on the grip's canvas: the frame less its margin.
        /// </summary>
        private Rect ShapeBox()
        {
            Rect frame = new Rect(SizeGripBound.Location, new Size(SizeGripBound.Width, SizeGripBound.Height));
            // The frame extends 42 units past the shape's box on every side, so a 300 by 200 frame
            // gives a 216 by 116 box.
            frame.Inflate(-42, -42);
            return frame;
        }

        private static Point Corner(Rect box, SizeGripPointLocationType type)
        {
            switch (type)
            {
                case SizeGripPointLocationType.LeftTop:
                    return box.TopLeft;
                case SizeGripPointLocationType.RightTop:
                    return box.TopRight;
                case SizeGripPointLocationType.LeftBottom:
                    return box.BottomLeft;
                // Any other value, including the bottom-right corner itself, maps to BottomRight.
                default:
                    return box.BottomRight;
            }
        }
    }
}
