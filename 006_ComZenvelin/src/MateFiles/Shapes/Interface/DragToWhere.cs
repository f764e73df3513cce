namespace Com.Zenvelin.MateFiles.Shapes.Interface
{
    /// <summary>
    /// The selection handle a resize is dragged by, as the index MoveTo gets: 11 is the body (the
    /// hit code of Shape.HitShape), so a drag there moves the shape.
    /// </summary>
    public enum DragToWhere
    {
        RIGHT = 3,
        ROTATION = 10,
        CENTER = 11,
    }
}
