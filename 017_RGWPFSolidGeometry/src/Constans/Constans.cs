namespace RG.WPF.SolidGeometry.Constans
{
    /// <summary>
    /// 几何体模式
    /// </summary>
    public enum GeometryMode
    {
        /// <summary>
        /// 默认
        /// </summary>
        Default,
        /// <summary>
        /// 拉伸模式
        /// </summary>
        Stretch,
        /// <summary>
        /// 旋转模式
        /// </summary>
        Rotate,
        /// <summary>
        /// 填充模式
        /// </summary>
        Fill,
        /// <summary>
        /// 展开模式
        /// </summary>
        Unfold,
        /// <summary>
        /// Shown as a copy on a page: faces and edges keep the visibility pass as in Fill.
        /// </summary>
        Copy,
        /// <summary>
        /// Only shown, no editing.
        /// </summary>
        View,
        /// <summary>
        /// The whiteboard's name for Unfold.
        /// </summary>
        Expand = Unfold
    }

    /// <summary>
    /// 几何体类型
    /// </summary>
    public enum GeometryType
    {
        /// <summary>
        /// GeometryType has no explicit values, so Cube is 0, Cone 1 and Cylinder 2; reordering
        /// changes any stored number.
        /// </summary>
        Cube,
        Cone,
        Cylinder
    }

    /// <summary>
    /// 材质填充类型
    /// </summary>
    public enum FillType
    {
        /// <summary>
        /// 页
        /// </summary>
        Page,
        /// <summary>
        /// 线
        /// </summary>
        Line,
        /// <summary>
        /// 页&线
        /// </summary>
        All,
        /// <summary>
        /// Nothing is filled.
        /// </summary>
        None
    }
}
