namespace Com.Zenvelin.Internal
{
    /// <summary>
    /// Elicse is 0, so a default EraserType is the ellipse.
    /// </summary>
    public enum EraserType
    {
        /// <summary>
        /// 椭圆橡皮
        /// </summary>
        Elicse,
        /// <summary>
        /// 矩形橡皮
        /// </summary>
        Rectangle,
        /// <summary>
        /// The whiteboard's eraser: a sweep from the last point to this one whose width follows
        /// the eraser's size (EraserInfo's width and end width).
        /// </summary>
        RGSmart,
    }
}
