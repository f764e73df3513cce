/*
 * Code-behind for a popup that shows the login QR code near the bottom-right corner of the screen
 * work area. It shares the LoginViewModel scanning flag with the login view. Opening the popup
 * makes the notify icon visible, positions the popup and starts scanning. Closing it stops
 * scanning only while the main window has not been shown. The button handlers use the viewModel
 * field directly, and that field is filled only once the ViewModel property has been read, as
 * OnOpened does.
 */
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Login.ViewModels;
using Com.Zenvelin.Utils;
using System;
using System.Windows;

namespace Com.Zenvelin.Login.UserControls
{
    /// <summary>
    /// QrCodePopup.xaml 的交互逻辑
    /// </summary>
    public partial class QrCodePopup : RG.WPF.Toolkit.Controls.PopupEx
    {
        private MainViewModel viewModel;

        private MainViewModel ViewModel
        {
            get
            {
                if (this.viewModel == null)
                {
                    viewModel = this.DataContext as MainViewModel;
                }
                return viewModel;
            }
        }

        public QrCodePopup()
        {
            this.InitializeComponent();
            // Multiplies grdBorder's XAML size by the DpiUtil.ScalSize factors. For example, a
            // width of 300 with a factor of 1.25 becomes 375.
            this.grdBorder.Width *= DpiUtil.ScalSize.Width;
            this.grdBorder.Height *= DpiUtil.ScalSize.Height;
        }
        private void BtnQrCode_Click(object sender, RoutedEventArgs e)
        {
            // Records that the user closed the popup and clears the user-opened flag on
            // MainViewModel.
            viewModel.IsUserCloseQrCode = true;
            viewModel.IsUserOpenQrCode = false;
        }

        private void BtnReturnScan_Click(object sender, RoutedEventArgs e)
        {
            LogUtil.Log.Info($"BtnReturnScan_Click 刷新二维码令牌");
            viewModel.LoginViewModel.ScaningQrCode = false;
            // Setting false and then true restarts scanning even when it is already running.
            viewModel.LoginViewModel.ScaningQrCode = true;
        }

        

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            LogUtil.Log.Info($"BtnRefresh_Click 刷新二维码令牌");
            viewModel.LoginViewModel.NeedManualRefresh = false;
            viewModel.LoginViewModel.ScaningQrCode = false;
            viewModel.LoginViewModel.ScaningQrCode = true;
        }

        protected override void OnOpened(EventArgs e)
        {
            (ViewModel.OwnerWindow as MainWindow).NotifyIconSet.Visible = true;
            SetPosition();
            // Set to true without a preceding false, so this call only starts scanning.
            ViewModel.LoginViewModel.ScaningQrCode = true;
            LogUtil.Log.Debug($"QrCodePopup Opened");
            base.OnOpened(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Once the main window has been shown, closing the popup leaves scanning as it is.
            if (!ViewModel.IsMainWindowShowed)
            {
                ViewModel.LoginViewModel.ScaningQrCode = false;
            }
            LogUtil.Log.Debug($"QrCodePopup Closed");
            base.OnClosed(e);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Both the repositioning and the base call happen only while IsShowQrCode is true.
            if (ViewModel.IsShowQrCode)
            {
                SetPosition();
                base.OnRenderSizeChanged(sizeInfo);
            }
        }

        private void SetPosition()
        {
            if (this.grdContent.TryFindPopupRoot(out DependencyObject popupRoot))
            {
                FrameworkElement child = popupRoot as FrameworkElement;

                double screenWidth = SystemParameters.WorkArea.Width;
                double screenHeight = SystemParameters.WorkArea.Height;
                // Each offset is the work-area size minus the rendered size minus a 12-pixel
                // margin. A 1920x1040 work area and a 300x340 popup give offsets of 1608 and 688.
                HorizontalOffset = screenWidth - child.ActualWidth - 12;
                VerticalOffset = screenHeight - child.ActualHeight - 12;
            }
            else
            {
                // If no popup root is found, the offsets keep their previous values.
                LogUtil.Log.Error($"没找到PopupRoot 控件!!!");
            }
        }
    }
}
