/*
 * Shows one shared, non-modal message window at a time. The static Show first moves itself onto
 * the application dispatcher thread. It then reuses the cached window, replacing its text and
 * owner, or creates a new one centred on the owner.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Com.Zenvelin.Login.Windows {
    /// <summary>
    /// InfoMsgWindow.xaml 的交互逻辑
    /// </summary>
    public partial class InfoMsgWindow : Window {
        private static Window myBox;

        public InfoMsgWindow() {
            InitializeComponent();
        }

        public InfoMsgWindow(string msg)
            : this() {
            this.txMsg.Text = msg;
        }

        public static void Show(Window owner, string msg) {
            if (Application.Current.Dispatcher.Thread != System.Threading.Thread.CurrentThread) {
                Application.Current.Dispatcher.BeginInvoke(
                  new Action(() => {
                      Show(owner, msg);
                  }));
                return;
            }
            if (myBox == null) {
                myBox = new InfoMsgWindow(msg);
                myBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // The cache is cleared only when the closing window is the cached one, so a newer
                // instance is never dropped. The next Show then builds a fresh window.
                myBox.Closed += (s, e) => { if (myBox == s) myBox = null; };
            }
            myBox.Owner = owner;
            (myBox as InfoMsgWindow).txMsg.Text = msg;
            myBox.Show();
        }

        private void CloseClick(object sender, RoutedEventArgs e) {
            // Clearing the cache before Close means the Closed handler's check no longer matches
            // and does nothing.
            myBox = null;
            this.Close();
        }
    }
}
