using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace RG.WPF.PlainGeometry.Model
{
    /// <summary>
    /// An old and a new value.
    /// </summary>
    public class Recode<T>
    {
        public Recode(T old, T @new)
        {
            Old = old;
            New = @new;
        }

        public T Old { get; set; }

        public T New { get; set; }
    }

    /// <summary>
    /// Where a shape was: its location and rotation centre.
    /// </summary>
    public class LocationStep
    {
        public Point Location { get; set; }

        public Point RotateCenter { get; set; }
    }

    /// <summary>
    /// A shape's control points with its location and rotation centre.
    /// </summary>
    public class ControlPointsStep
    {
        public Point Location { get; set; }

        public Point RotateCenter { get; set; }

        public IList<Point> ControlPoints { get; set; } = new List<Point>();
    }

    /// <summary>
    /// One undo step of a plane shape: what changed (Type) and the old and new values of it.
    /// </summary>
    public class Operation
    {
        public Operation(OperationType type)
        {
            Type = type;
        }

        public OperationType Type { get; private set; }

        /// <summary>
        /// The point a point or angle step is about.
        /// </summary>
        public int PointIndex { get; set; }

        /// <summary>
        /// How far the shape's local frame moved in a point drag.
        /// </summary>
        public Vector DragOffset { get; set; }

        public Recode<Brush> ChangeLineColor { get; } = new Recode<Brush>(null, null);

        public Recode<bool> ChangeLineStyle { get; } = new Recode<bool>(false, false);

        public Recode<bool> ChangedAnlgeVisible { get; } = new Recode<bool>(false, false);

        public Recode<LocationStep> DragGeometry { get; } = new Recode<LocationStep>(new LocationStep(), new LocationStep());

        public Recode<Point> DragPoint { get; } = new Recode<Point>(default(Point), default(Point));

        public Recode<ControlPointsStep> ChangeControlPoints { get; } = new Recode<ControlPointsStep>(new ControlPointsStep(), new ControlPointsStep());

        public Recode<Point> RotateAtPoint { get; } = new Recode<Point>(default(Point), default(Point));
    }
}
