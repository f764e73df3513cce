using System;
using System.Windows;

namespace Com.Zenvelin.MateAddin.Windows
{
    /// <summary>
    /// Asks the user to sign in to the phone app; shown while no phone is online and closed when
    /// the phone answers that it is signed in.
    /// </summary>
    public partial class DownloadAppBox : Window
    {
        private bool closed;

        public DownloadAppBox()
        {
            InitializeComponent();
            Closed += (s, e) => closed = true;
        }

        /// <summary>
        /// Closes the box from any thread; once closed this does nothing.
        /// </summary>
        public new void Close()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!closed)
                {
                    base.Close();
                }
            }));
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
