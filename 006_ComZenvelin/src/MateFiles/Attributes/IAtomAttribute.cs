using Com.Zenvelin.WhiteBoard.Enums;
using System.Windows.Media;

namespace Com.Zenvelin.MateFiles.Attributes
{
    /// <summary>
    /// Style attributes of a drawn item: line, font and fill.
    /// </summary>
    public interface IAtomAttribute
    {
        #region property

        Line Line { get; set; }
        FontAttr FontAttr { get; set; }
        FillBrushes FillBrush { get; set; }
        #endregion

        #region function
        /// <summary>
        /// 用于复制构造
        /// </summary>
        /// <returns></returns>
        IAtomAttribute Clone();
        /// <summary>
        /// 获取属性中的笔刷
        /// </summary>
        /// <param name="basePath"></param>
        /// <returns></returns>
        Brush GetBrush(string basePath = null);

        /// <summary>
        /// 获取属性中的画笔
        /// </summary>
        /// <returns></returns>
        Pen GetPen();

        /// <summary>
        /// 获取属性中的转换矩阵
        /// </summary>
        /// <returns></returns>
        Transform GetTransform();
        /// <summary>
        ///是否默认
        /// </summary>
        /// <returns></returns>
        bool IsDefault();
        /// <summary>
        /// Applies the values from overrideAttr on top of this attribute.
        /// </summary>
        void OverrideAttribute(IAtomAttribute overrideAttr);

        #endregion


    }
}
