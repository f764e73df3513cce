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
    }
}
