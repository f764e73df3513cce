using System.Windows;

namespace Com.Zenvelin.MateAddin.Windows
{
    /// <summary>
    /// Asks the user to sign in to the phone app. DataLayer closes the one it holds when the
    /// phone answers; nothing in this code opens one (BtnPhone_Click creates none).
    /// </summary>
    public partial class DownloadAppBox : Window
    {
        public DownloadAppBox()
        {
            InitializeComponent();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
