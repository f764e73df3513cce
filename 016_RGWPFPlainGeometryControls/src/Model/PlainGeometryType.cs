namespace RG.WPF.PlainGeometry.Model
{
    /// <summary>
    /// The kind of a plane shape (saved as its number).
    /// </summary>
    public enum PlainGeometryType
    {
        None,
        Point,
        Segment,
        Line,
        Ray,
        Triangle,
        RightTriangle,
        Rectangle,
        Pentagon,
        Hexagon,
        Polygon,
        Circle,
        Ellipse,
        Arc,
        Pie,
        Pen
    }
}
