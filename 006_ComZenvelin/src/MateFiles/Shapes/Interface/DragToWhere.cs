namespace Com.Zenvelin.MateFiles.Shapes.Interface
{
    /// <summary>
    /// The index MoveTo gets, in the board's handle numbering (SizeGripContext, the canvas's
    /// cursors): 6 is the right-hand handle; 11 is the body (the hit code of Shape.HitShape), so a
    /// drag there moves the shape. ROTATION is no handle: the turn handle (0) turns the atom
    /// without MoveTo.
    /// </summary>
    public enum DragToWhere
    {
        RIGHT = 6,
        ROTATION = 10,
        CENTER = 11,
    }
}
