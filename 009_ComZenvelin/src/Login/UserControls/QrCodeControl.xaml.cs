/*
 * Turns QR scanning on in the login view model whenever this page becomes visible, and restarts it
 * with a fresh code when the refresh button is pressed.
 */
using System.Windows;
using System.Windows.Controls;
using Com.Zenvelin.Login.ViewModels;

namespace Com.Zenvelin.Login.UserControls
{
    /// <summary>
    /// The QR code sign-in page of the main window: scans while it is shown.
    /// </summary>
    public partial class QrCodeControl : UserControl
    {
        public QrCodeControl()
        {
            InitializeComponent();
            // Only becoming visible starts scanning; hiding the page leaves it running.
            IsVisibleChanged += (s, e) =>
            {
                LoginViewModel login = LoginView;
                if (login != null && Equals(e.NewValue, true))
                {
                    login.NeedManualRefresh = false;
                    login.ScaningQrCode = true;
                }
            };
        }

        private LoginViewModel LoginView
        {
            // Null when the DataContext is not a MainViewModel, and the visibility handler then
            // does nothing.
            get { return (DataContext as MainViewModel)?.LoginViewModel; }
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            LoginView.NeedManualRefresh = false;
            // ScaningQrCode ignores a value equal to its current one, so setting it false and then
            // true is what cancels the running poll and fetches a new code.
            LoginView.ScaningQrCode = false;
            LoginView.ScaningQrCode = true;
        }
    }
}
