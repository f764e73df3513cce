/*
 * A WPF window that scales its size for DPI when constructed and, once loaded, hides itself from
 * the Alt+Tab list through its native handle and binds its DataContext to itself.
 */
using Com.Zenvelin.Utils;
using System;
using System.Windows;

namespace Zenvelin.LogUpLoad
{
    /// <summary>
    /// LoadingProcess.xaml 的交互逻辑
    /// </summary>
    public partial class LoadingProcess : System.Windows.Window
    {
        public LoadingProcess()
        {
            InitializeComponent();
            DpiUtil.UpdateWindowSize(this);
            Loaded += MyMessageBox_Loaded;
        }

        private void MyMessageBox_Loaded(object sender, RoutedEventArgs e)
        {
            Com.Zenvelin.Utils.LogUtil.Log.Info("MyMessageBox_Loaded");
            // PresentationSource.FromVisual yields the window's HwndSource only once a native
            // window exists, which is why this runs in Loaded rather than in the constructor.
            Com.Zenvelin.Utils.WindowUtil.HideOnAltTab(((System.Windows.Interop.HwndSource)System.Windows.PresentationSource.FromVisual(this)).Handle);
            this.DataContext = this;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }

        private void Btn_OK(object sender, RoutedEventArgs e)
        {

        }

        private void Btn_Cancle(object sender, RoutedEventArgs e)
        {

        }

        private void Btn_Close(object sender, RoutedEventArgs e)
        {
        }
    }
}
