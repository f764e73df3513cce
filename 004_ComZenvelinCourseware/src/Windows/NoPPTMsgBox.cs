using System.Windows;
using Com.Zenvelin.MyMessage;

namespace Com.Zenvelin.Courseware.Windows
{
    /// <summary>
    /// Tells the user that a slide deck cannot be shown: neither PowerPoint nor WPS is installed.
    /// </summary>
    public static class NoPPTMsgBox
    {
        public static void ShowMsgBox(Window owner)
        {
            MateMessageBox.Show(new MsgInfo
            {
                FirstMsg = SR.GetString("未检测到PowerPoint或WPS，无法放映课件"),
                SecMsg = SR.GetString("请安装后重试"),
                Owner = owner,
                BtnType = MessageBoxButton.OK,
                BIcon = MessageBoxImage.Warning,
                OkContent = SR.GetString("知道了"),
            });
        }
    }
}
