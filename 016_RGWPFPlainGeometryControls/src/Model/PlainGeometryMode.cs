namespace RG.WPF.PlainGeometry.Model
{
    /// <summary>
    /// What a plane shape is doing: idle, selected (points and grip shown), or being dragged as a
    /// whole, by a point, by its grip, by its rotation point or rotation handle.
    /// </summary>
    public enum PlainGeometryMode
    {
        None,
        Selected,
        DragPoint,
        DragGeometry,
        DragSizeGrip,
        RotatePoint,
        RotateHandler,
        ActualSize
    }
}
