using System.Windows;

namespace Com.Zenvelin.MateFiles.Pages
{
    /// <summary>
    /// PowerPoint页面的尺寸类型
    /// </summary>
    public enum PageSizeType
    {
        /// <summary>
        /// 宽屏16:9
        /// </summary>
        Size16_9 = 0,
        /// <summary>
        /// 全屏4:3显示
        /// </summary>
        Size4_3 = 1,
        /// <summary>
        /// 其他
        /// </summary>
        Other = 2,
    }
}
