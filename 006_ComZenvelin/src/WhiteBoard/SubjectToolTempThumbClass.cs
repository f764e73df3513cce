/*
 * Pairs a shape's JSON text with an Image, used as a thumbnail while drawing.
 */
using Com.Zenvelin.MateFiles.Shapes;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// 类：SubjectToolTempThumbClass   
    /// 功能描述： 画图操作时需要的缩略图  
    /// </summary>
    class SubjectToolTempThumbClass
    {
        public string Json;
        public Image Image;
    }
}
