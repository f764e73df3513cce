/*
 * Passes the SMS page's button clicks to the login view model taken from the MainViewModel
 * DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Com.Zenvelin.Login.ViewModels;

namespace Com.Zenvelin.Login.UserControls
{
    /// <summary>
    /// The SMS code sign-in page of the main window.
    /// </summary>
    public partial class VrCodeControl : UserControl
    {
        public VrCodeControl()
        {
            InitializeComponent();
        }

        private LoginViewModel LoginView
        {
            get { return (DataContext as MainViewModel).LoginViewModel; }
        }

        /// <summary>
        /// The view model checks the phone number and the countdown itself.
        /// </summary>
        private void BtnCode_Click(object sender, RoutedEventArgs e)
        {
            LoginView.GetCode();
        }

        private void BtnCodeLogin_Click(object sender, RoutedEventArgs e)
        {
            LoginView.BeginCodeLogin();
        }
    }
}
