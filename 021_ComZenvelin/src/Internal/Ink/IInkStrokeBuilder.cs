using System.Windows.Input;
using System.Windows.Media;

namespace Com.Zenvelin.Internal.Ink
{
    internal interface IInkStrokeBuilder
    {
        DrawingVisual GetBuildingStroke();

        /// <summary>
        /// 增加笔记锚点，增加一个锚点后，当前的笔画是否需要重绘，一些笔型需要记录锚点的过程点，
        /// 需要在最终确定后，根据增加的点重新进行渲染
        /// </summary>
        /// <param name="stylusPoint"></param>
        /// <returns>新增加笔画/第一个新增加笔画（某些笔型会返回多条笔画，新增加的笔画前取一个已生成的笔画）*</returns>
        StylusPointCollection AddPoint(StylusPoint stylusPoint);
        /// <summary>
        /// 创建笔记
        /// </summary>
        /// <returns></returns>
        Visual CreateStroke();

        /// <summary>
        /// 通知重绘，可以创建
        /// </summary>
        void Redraw();
    }
}
namespace Com.Zenvelin.Internal.Ink
{
    /// <summary>
    /// Fill is 0, so it is the default value.
    /// </summary>
    public enum PaintStyle
    {
        Fill,
        Stroke,
        FillAndStroke
    }
}
namespace Com.Zenvelin.Internal.Ink
{
    /// <summary>
    /// 笔型
    /// </summary>
    public enum PenType
    {
        /// <summary>
        /// Values run 0 to 5 and ChineseBrush is fixed at 7, leaving 6 unassigned. Inserting a
        /// member before HighlightPen renumbers the members after it.
        /// </summary>
        PolyLine,

        /// <summary>
        /// 圆头直线
        /// </summary>
        StrokeLine,

        /// <summary>
        /// 尖头直线
        /// </summary>
        HeadLine,

        /// <summary>
        /// 双头直线,带一个箭头尖
        /// </summary>
        DoubleHeadLine,

        /// <summary>
        /// 十字直线
        /// </summary>
        StrokePlusLine,

        /// <summary>
        /// 荧光笔
        /// </summary>
        HighlightPen,

        /// <summary>
        /// 笔刷，圆形笔锋带绘制效果
        /// </summary>
        ChineseBrush = 7,

        /// <summary>
        /// The names the ink control and the whiteboard use for the pens above: the round-tipped
        /// default pen (drawn with a slanted nib as the brush or marker), the hard calligraphy pen
        /// (StrokePlusLine, stored as a hard-pen shape), the translucent highlighter, and the
        /// brush of the smart-brush widths.
        /// </summary>
        Normal = PolyLine,
        CIRCLE = PolyLine,
        STYLUS = PolyLine,
        Brush = PolyLine,
        Marker = PolyLine,
        HardPen = StrokePlusLine,
        Calligraphy = StrokePlusLine,
        Translucent = HighlightPen,
        Highlighter = HighlightPen,
        HighlighterPen = HighlightPen,
        SmartBrushPen = ChineseBrush,
    }
}
namespace Com.Zenvelin.Internal.Ink
{
    /// <summary>
    /// 几何图形类型
    /// </summary>
    public enum ShapeType
    {
        /// <summary>
        /// 三角形
        /// </summary>
        Triangle,
        /// <summary>
        /// 等腰三角形
        /// </summary>
        IsoscelesTriangle,
        /// <summary>
        /// 等腰直角三角形
        /// </summary>
        IsoscelesRightTriangle,
        /// <summary>
        /// 等边三角形
        /// </summary>
        EquilateralTriangle,
        /// <summary>
        /// 直角三角形
        /// </summary>
        RightTriangle,
        /// <summary>
        /// 矩形
        /// </summary>
        Rectangle,
        /// <summary>
        /// 正方形
        /// </summary>
        Square,
        /// <summary>
        /// 四边形
        /// </summary>
        Quadrilateral,
        /// <summary>
        /// 菱形
        /// </summary>
        Diamond,
        // 梯形
        Trapezoid,
        /// <summary>
        /// Values are implicit, so inserting a member anywhere renumbers every later one, up to
        /// Other.
        /// </summary>
        RightTrapezoid,
        IsoscelesTrapezoid,
        // 平行四边形
        Parallelogram,
        Pentagon,
        RegularPentagon,
        Hexagon,
        RegularHexagon,
        Heptagonal,
        RegularHeptagonal,
        Octagonal,
        RegularOctagonal,
        Enneagon,
        RegularEnneagon,
        Decagonal,
        RegularDecagonal,
        Ellipse,
        Circle,
        Line,
        Other,
        /// <summary>
        /// Not recognised.
        /// </summary>
        NoneShape,
        // The names the whiteboard's shape switch uses (WhiteBoardCanvas.InkAndLayout.cs). The
        // recogniser tells isosceles triangles from the others, not acute from obtuse: the
        // whiteboard inserts every triangle alike, so its two names cover the two kinds.
        AcuteTriangle = Triangle,
        ObtuseTriangle = IsoscelesTriangle,
        RightIsoscelesTriangle = IsoscelesRightTriangle,
        Rhombus = Diamond,
        IrRegularQuadrilateral = Quadrilateral,
        TrapeZium = Trapezoid,
        IrRegularTrapezium = IsoscelesTrapezoid,
        RectangularParallelogram = Rectangle,
        IrRegularPentagon = Pentagon,
        IrRegularHexagon = Hexagon,
        RegularHeptagon = RegularHeptagonal,
        IrRegularHeptagon = Heptagonal,
        RegularOctagon = RegularOctagonal,
        IrRegularOctagon = Octagonal,
        RegularNonagon = RegularEnneagon,
        IrRegularNonagon = Enneagon,
        RegularDecagon = RegularDecagonal,
        IrRegularDecagon = Decagonal,
    }
}
