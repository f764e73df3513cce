namespace Com.Zenvelin.MateFiles.Texts
{
    /// <summary>
    /// 文字附加属性
    /// </summary>
    public enum TextAttribute
    {
        /// <summary>
        /// 字符串的字体家族
        /// </summary>
        FontNameAttribute = 0x9c45,         //40005,
        /// <summary>
        /// 字符串的字体的Size
        /// </summary>
        FontSizeAttribute = 0x9c46,         //40006,
        /// <summary>
        /// 字符串的前景色
        /// </summary>
        ForegroundColorAttribute = 0x9c48,  //40008(_WordAttr_Index_FillColorAttribute)
    }
}
