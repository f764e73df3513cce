/*
 * A shape that marks a line break in text; it adds only ShapeType.tbreak as its Name.
 */
using Com.Zenvelin.MateFiles.Shapes;

namespace Com.Zenvelin.MateFiles.Texts
{
    /// <summary>
    /// 文本换行形状
    /// </summary>
    public class Tbreak : Shape
    {
        public override ShapeType Name
        {
            get { return ShapeType.tbreak; }
        }

        public Tbreak() { }
    }
}
