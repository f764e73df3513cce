/*
 * Lists the kinds of shape a page element can hold, numbered from zero so that an unset ShapeType
 * field reads as none.
 */
namespace Com.Zenvelin.MateFiles.Shapes
{
    /// <summary>
    /// 图形类型
    /// </summary>
    public enum ShapeType
    {
        none = 0,
        text = 1,
        fontAtom = 2,
        tbreak = 3,
        textarea = 4,
        tspan = 5,
        image = 6,
        strokePlusLine = 7,
        highLightPen = 8,
        svg = 9,
        polyLine = 10,
        geometry = 11,
        chineseBrushPen = 12,
        hanzi = 13,
        sixiansange = 14,
        wordcard = 15,
        solidgeometry = 16,
        plaingeometry = 17,
    }
}
