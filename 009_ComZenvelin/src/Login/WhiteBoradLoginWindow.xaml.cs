/*
 * A sign-in window that gets its state from the LoginViewModel of a MainViewModel DataContext. It
 * subscribes to LoginEventData on the event bus while loaded, hides itself when a non-empty token
 * arrives and raises HideEvent whenever it becomes hidden.
 */
using System;
using System.Windows;
using Com.Zenvelin.Login.Events;
using Com.Zenvelin.Login.ViewModels;
using EventCore;

namespace Com.Zenvelin.Login
{
    /// <summary>
    /// The account sign-in panel of the whiteboard's QR panel (WhiteBoardQrCodeWindow); it shares
    /// the main window's view model and hides itself once signed in. HideEvent tells the QR panel
    /// it went away.
    /// </summary>
    public partial class WhiteBoradLoginWindow : Window
    {
        public event EventHandler HideEvent;

        public WhiteBoradLoginWindow()
        {
            InitializeComponent();
            // Hiding raises HideEvent, and showing again clears the password box so an old
            // password is not shown.
            IsVisibleChanged += (s, e) =>
            {
                if (Equals(e.NewValue, false))
                {
                    HideEvent?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    password.Password = string.Empty;
                }
            };
            // Hide does not close the window, so the bus subscription stays active while it is
            // hidden and ends only on Closed.
            Loaded += (s, e) => EventBus.GetInstance().Register<LoginEventData>(LoginEventHandler);
            Closed += (s, e) => EventBus.GetInstance().UnRegister<LoginEventData>(LoginEventHandler);
        }

        private LoginViewModel LoginView
        {
            get { return (DataContext as MainViewModel)?.LoginViewModel; }
        }

        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Typing clears the last error and keeps the view model's password in step with the
            // box.
            LoginView.ErrorMsg = string.Empty;
            LoginView.Password = password.Password;
        }

        private void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            LoginView.BeginLogin();
        }

        private void BtnQrCode_Click(object sender, RoutedEventArgs e)
        {
            // Hands control back to the owner window instead of closing.
            Hide();
            Owner?.Show();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void LoginEventHandler(object sender, IEventData eventData)
        {
            LoginEventData data = eventData as LoginEventData;
            if (data != null && !string.IsNullOrEmpty(data.Token.Token))
            {
                // Hide goes through the Dispatcher so it runs on the window's thread, whatever
                // thread publishes the login event.
                Dispatcher.BeginInvoke(new Action(Hide));
            }
        }
    }
}
