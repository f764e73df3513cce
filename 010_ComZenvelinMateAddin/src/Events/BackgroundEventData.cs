/*
 * Carries a background colour string as an event payload, set either through the constructor or
 * later through the settable BackColor property.
 */
using Com.Zenvelin.DataModel;
using EventCore;

namespace Com.Zenvelin.MateAddin.Events
{
    /// <summary>
    ///  显示背景图片
    /// </summary>
    public class BackgroundEventData : EventData
    {
        private UserModel userinfo = UserModel.Empty;
        public string BackColor { get; set; }

        public BackgroundEventData() { }

        public BackgroundEventData(string backColor)
        {
            BackColor = backColor;
        }
    }
}
