using Com.Zenvelin.MateFiles.Pages;
using EventCore;
using System.Collections.Generic;
using System.Windows;

namespace Com.Zenvelin.Mate.Event
{
    /// <summary>
    /// 直尺白板数据收集
    /// </summary>
    class InfoOnAlimeterWhiteBoard : EventData
    {
        /// <summary>
        /// 白板模式
        /// </summary>
        public int Mode { get; set; }
        /// <summary>
        /// 白板是否已打开
        /// </summary>
        public bool IsWhiteBoardOn { get; set; }
        /// <summary>
        /// 当前控件被显示的矩形区域
        /// </summary>
        public List<Rect> ControlRenderRects { get; set; }
        /// <summary>
        /// 来源
        /// </summary>
        public int Source { get; set; }
        /// <summary>
        /// 请求类型
        /// </summary>
        public int WBRequestType { get; set; }
    }
}
