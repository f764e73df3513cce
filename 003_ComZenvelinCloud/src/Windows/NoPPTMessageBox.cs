using Com.Zenvelin.MyMessage;
using System.Windows;

namespace Com.Zenvelin.Cloud.Windows
{
    /// <summary>
    /// Tells the user that a presentation cannot be opened: neither PowerPoint nor WPS is
    /// installed.
    /// </summary>
    public class NoPPTMessageBox
    {
        private readonly Window owner;

        public NoPPTMessageBox(Window owner)
        {
            this.owner = owner;
        }

        public void Show()
        {
            MateMessageBox.Show(new MsgInfo
            {
                FirstMsg = SR.GetString("未检测到PowerPoint或WPS，无法打开课件"),
                SecMsg = SR.GetString("请安装后重试"),
                Owner = owner,
                BtnType = MessageBoxButton.OK,
                BIcon = MessageBoxImage.Warning,
                OkContent = SR.GetString("我知道了"),
            });
        }
    }
}
