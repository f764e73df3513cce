namespace RG.WPF.PlainGeometry.Model
{
    /// <summary>
    /// What an undo step of a plane shape changed. Move, Rotate, Scale and Trans name the
    /// geometric steps as the whiteboard reads them.
    /// </summary>
    public enum OperationType
    {
        ChangeAngleVisible,
        ChangeColor,
        ChangeLineStyle,
        DragGeometry,
        DragPoint,
        RotateGeometry,
        RotatePoint,
        ScaleGeometry,
        Move = DragGeometry,
        Rotate = RotateGeometry,
        Scale = ScaleGeometry,
        Trans = DragPoint
    }
}
