/*
 * Agreement prompt that reports the user's choice through RegisterAgreeEvent: Agree sends true and
 * Cancel sends false. The window does not close itself; the subscriber receives it and decides
 * what to do. Two hyperlinks open the user agreement file and the privacy text in a modal
 * ShowRtbWindow. Like LayerWindow, it hides itself from Alt+Tab once loaded.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Login.Consts;
using System.Windows.Controls;

namespace Com.Zenvelin.Login.Windows
{
    /// <summary>
    /// Interaction logic for TipsWindow.xaml
    /// </summary>
    public partial class TipsWindow : Window
    {
        /// <summary>
        /// Handlers receive the window that raised the event and the choice: true for agree, false
        /// for cancel.
        /// </summary>
        public delegate void RegisterAgree(TipsWindow obj,bool agree);

        public event RegisterAgree RegisterAgreeEvent;
        public TipsWindow()
            : base()
        {
            InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(TipsWindow_Loaded);
        }

        void TipsWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var pa = System.Windows.PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;

            WindowUtil.HideOnAltTab(pa.Handle);
        }

        private void Agree_Click(object sender, RoutedEventArgs e)
        {
            // Invoke is called directly, so a handler must be subscribed before either button is
            // clicked.
            RegisterAgreeEvent.Invoke(this,true);
          
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            RegisterAgreeEvent.Invoke(this, false);
           
        }

        private void UserAgreement(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            (sender as Hyperlink).RequestNavigate -= this.UserAgreement;
            // The handler is detached while the modal viewer is open and reattached afterwards, so
            // a repeated navigate does not open a second viewer. The agreement file is read from
            // the application base folder.
            ShowRtbWindow window = new ShowRtbWindow(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "用户协议.rtf"));
            // GetWindow on a Window returns the window itself, so the viewer is owned by this
            // prompt while ShowDialog blocks.
            window.Owner = Window.GetWindow(this);
            window.ShowDialog();
            (sender as Hyperlink).RequestNavigate += this.UserAgreement;
        }

        private void UserPrivacy(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
         
            (sender as Hyperlink).RequestNavigate -= this.UserPrivacy;
            // The privacy text comes from the ClientConstant.REMOTEPRIVACY value rather than a
            // file in the base folder. The handler swap around ShowDialog mirrors UserAgreement.
            ShowRtbWindow window = new ShowRtbWindow(@ClientConstant.REMOTEPRIVACY);
            window.Owner = Window.GetWindow(this);
            window.ShowDialog();
            (sender as Hyperlink).RequestNavigate += this.UserPrivacy;
        }
    }
}
