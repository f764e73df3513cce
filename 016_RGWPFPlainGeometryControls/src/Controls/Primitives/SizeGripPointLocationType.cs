namespace RG.WPF.PlainGeometry.Controls.Primitives
{
    /// <summary>
    /// Which corner of the selection frame a grip point is.
    /// </summary>
    public enum SizeGripPointLocationType
    {
        LeftTop,
        RightTop,
        LeftBottom,
        RightBottom
    }
}
