using System.Windows.Controls;
using Com.Zenvelin.Login.ViewModels;
using System.Windows;

namespace Com.Zenvelin.Login.UserControls
{
    //退出
    public partial class LogoutControl
    {
        public MainViewModel ViewModel
        {
            // Null whenever DataContext is not a MainViewModel, so the Logout call below depends
            // on the data context being set first.
            get { return DataContext as MainViewModel; }
        }
        public LogoutControl()
        {
            InitializeComponent();
        }

        

        private void BtnLogoutClick(object sender, RoutedEventArgs e)
        {
            // 退出时，把窗体切换到正常模式，此时，再关闭等操作才正常。
            Window.GetWindow(this).WindowState = WindowState.Normal;
            ViewModel.Logout();
        }

        private void mainGrid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
#if DEBUG
            // MessageBox.Show blocks until the user dismisses it, so the event is posted only
            // after the notice closes.
            MessageBox.Show("准备发送事件：MsgCore.ModuleMsgType.CloudMsg");
            Com.Zenvelin.MsgCore.ModuleEventData data = new Com.Zenvelin.MsgCore.ModuleEventData
                (Com.Zenvelin.MsgCore.ModuleMsgType.CloudMsg, "调用事件");
            EventCore.EventBus.GetInstance().AsycTriggerId(data);
#endif
        }
    }
}
